/*
 * Manages the deep-sky object detail page's choice between a classic and a modern presentation,
 * the tabs of the modern workspace, and the user's saved card-layout views. The presentation mode
 * is read from and written to the user preference service. Saved views, the per-device defaults
 * and the global defaults are fetched from PageCardLayoutService and
 * GlobalPageDefaultViewApiService and cached in fields. Views are filtered so that mobile lists
 * only single-column layouts and desktop only multi-column ones. Loading a view, from a menu or a
 * Ctrl+1–9 shortcut, saves it as the page's current layout and then refreshes
 * _genericDynamicLayout. Dispose detaches the session and layout event handlers and runs
 * JavaScript cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Notifications;
using Syncfusion.Blazor.SplitButtons;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Library.Cards;
using Shared.Model.DTO.Settings;
using Blazor.Model.SessionData;
using Blazor.Model.ViewModel;
using Blazor.Model.Enums;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Api.Settings;

namespace Blazor.UI.RCL.Components.DeepSkyObjects
{
    public partial class DeepSkyObjectDetailCore : ApplicationComponentBase, IDisposable
    {
        /// <summary>
        /// Tries PresentationModePreferenceKey first, then DsoDetailPresentationModePreferenceKey.
        /// Any stored value is reduced to one of the two mode constants: "MODERN" becomes
        /// DetailPresentationModeModern, and an unrecognised value such as "grid" becomes classic.
        /// Any exception falls back to the platform default.
        /// </summary>
        private async Task LoadPresentationModePreferenceAsync()
        {
            try
            {
                // Mobile defaults to modern and desktop to classic; this is only passed as the
                // default of the second lookup.
                var defaultMode = _isMobilePlatform
                    ? DetailPresentationModeModern
                    : DetailPresentationModeClassic;
                // The first lookup passes null as its default so that `??` can tell a missing
                // value apart and move on to the second key.
                var storedMode = await userPreferenceService.GetPreferenceAsync<string>(PresentationModePreferenceKey, null)
                    ?? await userPreferenceService.GetPreferenceAsync<string>(DsoDetailPresentationModePreferenceKey, defaultMode);
                // Stores the constant rather than the raw value, so later exact comparisons
                // against the constants see canonical casing.
                _detailPresentationMode = string.Equals(storedMode, DetailPresentationModeModern, StringComparison.OrdinalIgnoreCase)
                    ? DetailPresentationModeModern
                    : DetailPresentationModeClassic;
            }
            catch (Exception ex)
            {
                // Logged at debug level because a missing or unreadable preference is not an error
                // for the page.
                Logger.LogDebug(ex, "Falling back to default DSO detail presentation mode");
                _detailPresentationMode = _isMobilePlatform
                    ? DetailPresentationModeModern
                    : DetailPresentationModeClassic;
            }
        }

        /// <summary>
        /// Accepts only the two mode names, compared case-insensitively; any other input returns
        /// without changing state or preferences.
        /// </summary>
        private async Task SetDetailPresentationModeAsync(string mode)
        {
            if (!string.Equals(mode, DetailPresentationModeClassic, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(mode, DetailPresentationModeModern, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Normalises to the constant so that "Modern" and "modern" store the same value.
            _detailPresentationMode = string.Equals(mode, DetailPresentationModeModern, StringComparison.OrdinalIgnoreCase)
                ? DetailPresentationModeModern
                : DetailPresentationModeClassic;
            // A fresh GUID on every switch, even a switch to the same mode, so anything keyed on
            // this value sees a change.
            _presentationRenderKey = Guid.NewGuid().ToString();
            // Leaving the modern view resets the workspace, so the next switch to modern starts on
            // the overview tab.
            if (!IsModernViewMode)
            {
                _modernWorkspace = ModernWorkspaceOverview;
            }
            // Persists only under PresentationModePreferenceKey. The next load therefore finds
            // this key first and does not consult the second key.
            await userPreferenceService.SetPreferenceAsync(PresentationModePreferenceKey, _detailPresentationMode, true);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The switch uses constant patterns and compares exactly, so an unknown or differently
        /// cased name falls through to the overview.
        /// </summary>
        private void SetModernWorkspace(string workspace)
        {
            _modernWorkspace = workspace switch
            {
                ModernWorkspacePlanning => ModernWorkspacePlanning,
                ModernWorkspaceAtlas => ModernWorkspaceAtlas,
                _ => ModernWorkspaceOverview
            };
        }

        /// <summary>
        /// Compares case-insensitively, so the active tab is still marked if the stored workspace
        /// differs in case from the argument.
        /// </summary>
        private string GetModernWorkspaceButtonClass(string workspace)
        {
            return string.Equals(_modernWorkspace, workspace, StringComparison.OrdinalIgnoreCase)
                ? "am-modern-tab-button active"
                : "am-modern-tab-button";
        }

        /// <summary>
        /// The modern view adds a modifier class on top of the base title class.
        /// </summary>
        private string GetDetailPageTitleClass()
            => IsModernViewMode
                ? "am-dso-detail-page-title am-dso-detail-page-title--modern"
                : "am-dso-detail-page-title";

        
        // Layout-related properties
        private IEnumerable<CustomView> FilteredCustomViews =>
            _customViews.Where(MatchesCurrentViewMode);

        private DeviceType CurrentViewDeviceType =>
            _isMobilePlatform ? DeviceType.Mobile : DeviceType.Desktop;

        private string CurrentViewDeviceIcon =>
            _isMobilePlatform ? "Mobile" : "Desktop";

        /// <summary>
        /// A view with ShortcutKey 3 shows "Ctrl+3"; a view with no key shows the generic label.
        /// </summary>
        private string GetViewShortcutButtonText(CustomView view) => view.ShortcutKey is int shortcutKey
            ? $"Ctrl+{shortcutKey}"
            : "Shortcut";

        /// <summary>
        /// Excludes the view being edited, so its own current key is not reported as taken.
        /// </summary>
        private bool IsShortcutInUse(string viewId, int shortcutKey) =>
            _customViews.Any(v => v.ShortcutKey == shortcutKey && v.Id != viewId);

        /// <summary>
        /// Compares with the user's default view for the current platform, not the global one.
        /// </summary>
        private bool IsCurrentPlatformDefaultView(string viewId) =>
            (_isMobilePlatform ? _defaultMobileViewId : _defaultDesktopViewId) == viewId;

        /// <summary>
        /// Compares with the global default view for the current platform, as cached by
        /// LoadCustomViews or SetAsGlobalDefaultView.
        /// </summary>
        private bool IsCurrentPlatformGlobalDefaultView(string viewId) =>
            (_isMobilePlatform ? _globalMobileViewId : _globalDesktopViewId) == viewId;

        /// <summary>
        /// Mobile lists only single-column views and desktop only the rest, so each view appears on
        /// exactly one platform.
        /// </summary>
        private bool MatchesCurrentViewMode(CustomView view)
        {
            var isSingleColumnView = IsSingleColumnView(view);
            return _isMobilePlatform ? isSingleColumnView : !isSingleColumnView;
        }

        private static bool IsSingleColumnView(CustomView view)
            => IsSingleColumnLayout(view.Layout);

        /// <summary>
        /// Checks in this order. A layout with no cards is multi-column. Any card with the
        /// single-column order option makes it single-column. Otherwise the first non-blank saved
        /// mode decides. Otherwise one or no visible columns means single-column. Last, visible
        /// cards in at most one distinct column mean single-column. Example: ColumnVisibility {0:
        /// true, 1: true} with every visible card in column 0 gives true.
        /// </summary>
        private static bool IsSingleColumnLayout(CardLayoutSettings? layout)
        {
            if (layout?.Cards == null || layout.Cards.Count == 0)
            {
                return false;
            }

            var cards = layout.Cards.Values.ToList();
            // The presence of the single-column order option alone decides; its value is not
            // inspected.
            if (cards.Any(card => card.Options?.ContainsKey(SingleColumnOrderOptionKey) == true))
            {
                return true;
            }

            // Only the first card with a usable mode counts, in dictionary value order; later
            // cards that disagree are ignored.
            var savedMode = cards
                .Select(card => TryGetSavedLayoutMode(card, out var savedMode) ? savedMode : null)
                .FirstOrDefault(mode => !string.IsNullOrWhiteSpace(mode));
            if (!string.IsNullOrWhiteSpace(savedMode))
            {
                return string.Equals(savedMode, SavedLayoutModeSingleColumn, StringComparison.OrdinalIgnoreCase);
            }

            // Null ColumnVisibility becomes an empty list, whose count of 0 satisfies the check
            // below and yields single-column.
            var occupiedVisibleColumns = layout.ColumnVisibility
                ?.Where(kvp => kvp.Value)
                .Select(kvp => kvp.Key)
                .Distinct()
                .ToList()
                ?? new List<int>();

            if (occupiedVisibleColumns.Count <= 1)
            {
                return true;
            }

            // Reached only when two or more columns are marked visible; hidden cards do not count
            // toward the distinct columns.
            return cards
                .Where(card => card.IsVisible)
                .Select(card => card.Column)
                .Distinct()
                .Count() <= 1;
        }

        /// <summary>
        /// Reports false when the option is absent, null or blank, so the caller moves on to the
        /// next card.
        /// </summary>
        private static bool TryGetSavedLayoutMode(CardConfig card, out string? savedMode)
        {
            savedMode = null;
            if (card.Options == null || !card.Options.TryGetValue(SavedLayoutModeOptionKey, out var rawValue) || rawValue is null)
            {
                return false;
            }

            // Option values can be plain strings or JsonElement instances, since System.Text.Json
            // deserialises object-typed dictionary values as JsonElement. Other kinds fall back to
            // ToString, which for a non-string JsonElement gives its raw JSON text.
            savedMode = rawValue switch
            {
                string directValue => directValue,
                JsonElement { ValueKind: JsonValueKind.String } jsonElement => jsonElement.GetString(),
                _ => rawValue.ToString()
            };

            return !string.IsNullOrWhiteSpace(savedMode);
        }

        /// <summary>
        /// Writes the current platform's mode into every card and overwrites any earlier value.
        /// IsSingleColumnLayout then classifies the saved view by the platform it was saved on,
        /// rather than by its columns.
        /// </summary>
        private void StampCurrentLayoutMode(CardLayoutSettings layout)
        {
            var savedMode = _isMobilePlatform ? SavedLayoutModeSingleColumn : SavedLayoutModeMasonry;
            foreach (var card in layout.Cards.Values)
            {
                // Cards without an options dictionary get one here, so the assignment below cannot
                // hit null.
                card.Options ??= new Dictionary<string, object>();
                card.Options[SavedLayoutModeOptionKey] = savedMode;
            }
        }
        
        /// <summary>
        /// Starts all five requests before awaiting any of them, so they run concurrently.
        /// </summary>
        private async Task LoadCustomViews()
        {
            try
            {
                var savedViewsTask = PageCardLayoutService.GetSavedViewsAsync(DsoDetailPageId);
                var defaultDesktopTask = PageCardLayoutService.GetDefaultViewIdAsync(DsoDetailPageId, DeviceType.Desktop);
                var defaultMobileTask = PageCardLayoutService.GetDefaultViewIdAsync(DsoDetailPageId, DeviceType.Mobile);
                var globalDesktopTask = GlobalPageDefaultViewApiService.GetAsync(DsoDetailPageId, DeviceType.Desktop.ToString());
                var globalMobileTask = GlobalPageDefaultViewApiService.GetAsync(DsoDetailPageId, DeviceType.Mobile.ToString());
                // If any request faults, WhenAll throws and the catch runs. The view list is
                // cleared, but the four default-view id fields keep their previous values.
                await Task.WhenAll(savedViewsTask, defaultDesktopTask, defaultMobileTask, globalDesktopTask, globalMobileTask);

                // The tasks have already completed, so these awaits only unwrap their results.
                _customViews = await savedViewsTask;
                _defaultDesktopViewId = await defaultDesktopTask;
                _defaultMobileViewId = await defaultMobileTask;

                var globalDesktop = await globalDesktopTask;
                var globalMobile = await globalMobileTask;
                
                // A null response from the global service leaves the matching id null.
                _globalDesktopViewId = globalDesktop?.ViewId;
                _globalMobileViewId = globalMobile?.ViewId;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error loading custom views");
                _customViews = new List<CustomView>();
            }
        }
        
        /// <summary>
        /// Passes the menu item's Id and Text to the shared dispatcher.
        /// </summary>
        private async Task OnCustomViewSelected(MenuEventArgs args)
        {
            await HandleCustomViewSelectionAsync(args.Item.Id, args.Item.Text);
        }

        /// <summary>
        /// Yields "No shortcut", a separator, then Ctrl+1 to Ctrl+9. Keys held by other views are
        /// disabled and labelled "(used)". The ids produced here are parsed back in
        /// OnViewShortcutMenuSelected.
        /// </summary>
        private IEnumerable<AmDropdownItem> GetViewShortcutMenuItems(CustomView view)
        {
            yield return new AmDropdownItem { Id = "shortcut-clear", Text = "No shortcut" };
            yield return new AmDropdownItem { IsSeparator = true };

            for (var shortcutNumber = 1; shortcutNumber <= 9; shortcutNumber++)
            {
                // The sequence is lazy, so usage is checked against _customViews at the time the
                // menu enumerates it.
                var isUsed = IsShortcutInUse(view.Id, shortcutNumber);
                yield return new AmDropdownItem
                {
                    Id = $"shortcut-{shortcutNumber}",
                    Text = $"Ctrl+{shortcutNumber}{(isUsed ? " (used)" : string.Empty)}",
                    Disabled = isUsed
                };
            }
        }

        /// <summary>
        /// Fixed ids trigger actions; any other id is treated as a custom view id. Every exception
        /// is logged and swallowed, so a failed action leaves the page as it was.
        /// </summary>
        private async Task HandleCustomViewSelectionAsync(string itemId, string itemText)
        {
            try
            {
                Logger.LogInformation("Custom view selected: {ItemId} - {ItemText}", itemId, itemText);
                
                switch (itemId)
                {
                    case "presentation-classic":
                        await SetDetailPresentationModeAsync(DetailPresentationModeClassic);
                        StateHasChanged();
                        break;
                    case "presentation-modern":
                        await SetDetailPresentationModeAsync(DetailPresentationModeModern);
                        StateHasChanged();
                        break;
                    case "save-current":
                        Logger.LogInformation("Opening save view dialog");
                        // Toggles visibility and clears the name and error each time, so reopening
                        // the dialog starts empty.
                        _showSaveViewDialog = !_showSaveViewDialog;
                        _newViewName = string.Empty;
                        _saveViewError = string.Empty;
                        StateHasChanged();
                        break;
                        
                    case "manage-views":
                        Logger.LogInformation("Opening manage views dialog");
                        // Toggles, so choosing the item while the dialog is open closes it.
                        _showManageViewsDialog = !_showManageViewsDialog;
                        StateHasChanged();
                        break;

                    case "toggle-lock-layout":
                        ToggleLockLayout();
                        StateHasChanged();
                        break;

                    case "toggle-reorder-mode":
                        await ToggleReorderMode();
                        StateHasChanged();
                        break;

                    case "reset-layout":
                        await ResetLayout();
                        StateHasChanged();
                        break;

                    case "export-layout":
                        await ExportLayoutCode();
                        break;

                    default:
                        // Check if it's a custom view to load
                        Logger.LogInformation("Loading custom view: {ViewId}", itemId);
                        // The view is loaded, its card heights are made sure of, and it is saved
                        // as the page's current layout before the layout component is refreshed.
                        var layout = await PageCardLayoutService.LoadCustomViewAsync(DsoDetailPageId, itemId);
                        if (layout != null)
                        {
                            await EnsureDefaultCardHeightsAsync(layout);
                            await PageCardLayoutService.SaveLayoutAsync(DsoDetailPageId, layout);
                            // Refresh the DynamicCardLayout to show the loaded layout
                            if (_genericDynamicLayout != null)
                            {
                                await _genericDynamicLayout.RefreshLayout();
                            }
                            await InvokeAsync(StateHasChanged);
                            Logger.LogInformation("Loaded custom view: {ViewName}", itemText);
                        }
                        else
                        {
                            // A null layout is only logged; nothing on the page changes.
                            Logger.LogWarning("Failed to load custom view: {ViewId}", itemId);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error handling custom view selection");
            }
        }
        
        /// <summary>
        /// Validates in order: blank name, five or more existing views, then a name already taken
        /// (case-insensitive). Each failure sets _saveViewError and returns without closing the
        /// dialog. Example: with five views saved, a new unique name still gets "Maximum 5 views
        /// allowed".
        /// </summary>
        private async Task SaveCurrentView()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_newViewName))
                {
                    _saveViewError = "View name is required";
                    return;
                }
                
                // The limit counts every saved view, mobile and desktop alike, not just those
                // shown for this platform.
                if (_customViews.Count >= 5)
                {
                    _saveViewError = $"Maximum {5} views allowed";
                    return;
                }
                
                if (_customViews.Any(v => v.Name.Equals(_newViewName, StringComparison.OrdinalIgnoreCase)))
                {
                    _saveViewError = "A view with this name already exists";
                    return;
                }
                
                var currentLayout = await PageCardLayoutService.GetLayoutAsync(DsoDetailPageId, GetDefaultLayout);
                // Stamping before saving ties the new view to the platform that saved it, so later
                // filtering shows it only there.
                StampCurrentLayoutMode(currentLayout);
                // Reloading the list afterwards keeps the count and duplicate checks current for
                // the next save.
                var savedView = await PageCardLayoutService.SaveCustomViewAsync(DsoDetailPageId, _newViewName, currentLayout);
                
                // Refresh the views list
                await LoadCustomViews();
                
                // Close dialog and reset state
                _showSaveViewDialog = false;
                _newViewName = string.Empty;
                _saveViewError = string.Empty;
                StateHasChanged();
                
                Logger.LogInformation("Saved custom view: {ViewName}", savedView.Name);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error saving custom view");
                // The dialog stays open with this message, so the user can retry with the same
                // name.
                _saveViewError = "Failed to save view. Please try again.";
            }
        }
        
        /// <summary>
        /// After deleting, the list is reloaded from the service rather than edited locally.
        /// </summary>
        private async Task DeleteCustomView(string viewId)
        {
            try
            {
                await PageCardLayoutService.DeleteCustomViewAsync(DsoDetailPageId, viewId);
                await LoadCustomViews();
                StateHasChanged();
                Logger.LogInformation("Deleted custom view: {ViewId}", viewId);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error deleting custom view: {ViewId}", viewId);
            }
        }
        
        /// <summary>
        /// Reads back both device defaults after the write, so both fields match the service's
        /// state.
        /// </summary>
        private async Task SetAsDefaultView(string viewId, DeviceType deviceType)
        {
            try
            {
                await PageCardLayoutService.SetDefaultViewAsync(DsoDetailPageId, deviceType, viewId);
                _defaultDesktopViewId = await PageCardLayoutService.GetDefaultViewIdAsync(DsoDetailPageId, DeviceType.Desktop);
                _defaultMobileViewId = await PageCardLayoutService.GetDefaultViewIdAsync(DsoDetailPageId, DeviceType.Mobile);
                StateHasChanged();
                Logger.LogInformation($"Set view {viewId} as default for {deviceType}");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Error setting default view for {deviceType}");
            }
        }
        
        /// <summary>
        /// Serialises the layout of the locally cached view. An unknown id, or a view without a
        /// layout, returns without any call or message.
        /// </summary>
        private async Task SetAsGlobalDefaultView(string viewId, DeviceType deviceType)
        {
            try
            {
                // Get the view's layout to serialize
                var customView = _customViews.FirstOrDefault(v => v.Id == viewId);
                if (customView?.Layout == null) return;
                
                var dto = new GlobalPageDefaultViewDto
                {
                    PageId = DsoDetailPageId,
                    DeviceType = deviceType.ToString(),
                    ViewId = viewId,
                    LayoutJson = JsonSerializer.Serialize(customView.Layout)
                };
                
                var result = await GlobalPageDefaultViewApiService.SetAsync(dto);
                // The cached global id changes only when the service returns a result; a null
                // result leaves it unchanged.
                if (result != null)
                {
                    // Any device type other than Desktop updates the mobile id.
                    if (deviceType == DeviceType.Desktop)
                        _globalDesktopViewId = viewId;
                    else
                        _globalMobileViewId = viewId;
                    
                    StateHasChanged();
                    Logger.LogInformation("Set global default view {ViewId} for {DeviceType}", viewId, deviceType);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error setting global default view");
            }
        }
        
        /// <summary>
        /// Clears the name and error along with hiding the dialog, so the next open starts fresh.
        /// </summary>
        private void CancelSaveView()
        {
            _showSaveViewDialog = false;
            _newViewName = string.Empty;
            _saveViewError = string.Empty;
            StateHasChanged();
        }
        
        private void CloseManageViews()
        {
            _showManageViewsDialog = false;
            StateHasChanged();
        }

        /// <summary>
        /// "shortcut-clear" maps to an empty string, "shortcut-4" to "4", and any other id to null;
        /// empty and null both clear the shortcut. The clear case is listed before the prefix
        /// pattern so that "clear" never reaches int.Parse.
        /// </summary>
        private Task OnViewShortcutMenuSelected(string viewId, string itemId)
        {
            string? shortcutValue = itemId switch
            {
                "shortcut-clear" => string.Empty,
                _ when itemId.StartsWith("shortcut-", StringComparison.OrdinalIgnoreCase) => itemId["shortcut-".Length..],
                _ => null
            };

            return SetViewShortcut(viewId, shortcutValue);
        }
        
        private async Task OnSaveViewKeyPress(KeyboardEventArgs e)
        {
            // Only Enter submits; other keys are ignored here.
            if (e.Key == "Enter")
            {
                await SaveCurrentView();
            }
        }
        
        private async Task SetViewShortcut(string viewId, string? shortcutValue)
        {
            try
            {
                // A non-numeric value makes int.Parse throw a FormatException, which is logged by
                // the catch below.
                int? newShortcut = !string.IsNullOrEmpty(shortcutValue) ? int.Parse(shortcutValue) : null;
                await PageCardLayoutService.SetViewShortcutAsync(DsoDetailPageId, viewId, newShortcut);
                await LoadCustomViews();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error setting view shortcut");
            }
        }
        
        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            // Reset on every key, so the flag reflects only the current keystroke.
            _preventKeyDefault = false;
            
            // Check for Ctrl + number combinations (1-9)
            if (e.CtrlKey && !e.AltKey && !e.ShiftKey && !string.IsNullOrEmpty(e.Key) && e.Key.Length == 1 && Char.IsDigit(e.Key[0]))
            {
                var shortcutKey = int.Parse(e.Key);
                // Ctrl+0 passes the digit test but is rejected here, because shortcuts run from 1
                // to 9.
                if (shortcutKey >= 1 && shortcutKey <= 9)
                {
                    // Set before the lookup, so the key's default action is flagged even when no
                    // view holds that shortcut.
                    _preventKeyDefault = true;
                    // The view id comes from the service; the local list supplies only the display
                    // name, with "Shortcut 3" used if the view isn't cached.
                    var viewId = await PageCardLayoutService.GetViewIdByShortcutAsync(DsoDetailPageId, shortcutKey);
                    if (!string.IsNullOrEmpty(viewId))
                    {
                        var view = _customViews.FirstOrDefault(v => v.Id == viewId);
                        await LoadSelectedView(viewId, view?.Name ?? $"Shortcut {shortcutKey}");
                    }
                }
            }

        }

        /// <summary>
        /// A value set during this component's lifetime takes precedence. Otherwise the card option
        /// from the current layout is used, and false is returned when there is no layout.
        /// </summary>
        private bool GetSkyAtlasShowSidePanel()
        {
            if (_skyAtlasShowSidePanelOverride.HasValue)
            {
                return _skyAtlasShowSidePanelOverride.Value;
            }

            return _genericDynamicLayout?.CurrentLayout != null &&
                   PageCardLayoutService.GetCardOption(
                       _genericDynamicLayout.CurrentLayout,
                       "SkyAtlasCard",
                       "ShowSidePanel",
                       false);
        }

        private async Task SetSkyAtlasShowSidePanel(bool value)
        {
            // The override is set before the await, so the UI reflects the choice even while
            // persisting is pending.
            _skyAtlasShowSidePanelOverride = value;
            await PageCardLayoutService.SetCardOptionAsync(
                DsoDetailPageId,
                "SkyAtlasCard",
                "ShowSidePanel",
                value);
            StateHasChanged();
        }

        /// <summary>
        /// Passes the switch's checked state on as the side-panel setting.
        /// </summary>
        private async Task OnSkyAtlasShowTabsChanged(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
        {
            await SetSkyAtlasShowSidePanel(args.Checked);
        }
        
        /// <summary>
        /// Like the default branch of HandleCustomViewSelectionAsync, but without
        /// EnsureDefaultCardHeightsAsync. A null layout is ignored without logging.
        /// </summary>
        private async Task LoadSelectedView(string viewId, string viewName)
        {
            try
            {
                var viewLayout = await PageCardLayoutService.LoadCustomViewAsync(DsoDetailPageId, viewId);
                if (viewLayout != null)
                {
                    // The layout is saved as the current page layout before the layout component
                    // is refreshed.
                    await PageCardLayoutService.SaveLayoutAsync(DsoDetailPageId, viewLayout);
                    // Refresh the DynamicCardLayout to show the loaded layout
                    if (_genericDynamicLayout != null)
                    {
                        await _genericDynamicLayout.RefreshLayout();
                    }
                    await InvokeAsync(StateHasChanged);
                    Logger.LogInformation("Loaded custom view: {ViewName}", viewName);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error loading custom view: {ViewName}", viewName);
            }
        }
        
        /// <summary>
        /// Detaching the handlers stops the session data and layout service from calling into this
        /// component after disposal.
        /// </summary>
        public void Dispose()
        {
            _positionUpdateTimer?.Dispose();
            SessionData.OnObservatoryChanged -= OnObservatoryChanged;
            SessionData.OnDateChanged -= OnDateChanged;
            PageCardLayoutService.LayoutChanged -= OnPageCardLayoutChanged;

            // Cleanup JavaScript resize listener
            try
            {
                // These calls are discarded rather than awaited, so the catch below covers only
                // exceptions thrown synchronously, not failures of the JavaScript calls
                // themselves.
                _ = JSRuntime.InvokeVoidAsync("cleanupResizeListener");

                // Remove body class
                _ = JSRuntime.InvokeVoidAsync("document.body.classList.remove", "dso-detail-active");

                // Dispose .NET object reference
                _dotNetRef?.Dispose();
                // Both object references are disposed inside the try, so a throw from the first
                // skips the second.
                _nearbyWorkerRef?.Dispose();
            }
            catch
            {
                // Ignore errors during disposal
            }
        }
    }
}
