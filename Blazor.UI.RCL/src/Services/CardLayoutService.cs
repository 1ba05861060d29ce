using Blazor.Model.ViewModel;
using Blazor.Services.Api.Settings;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Services
{
    /// <summary>
    /// Implementation of card layout service using user preferences for persistence
    /// </summary>
    public class CardLayoutService : ICardLayoutService
    {
        private readonly UserPreferenceService _userPreferenceService;
        private readonly ILogger<CardLayoutService> _logger;
        private readonly IJSRuntime _jsRuntime;

        /// <summary>
        /// These keys name data already stored for users. Renaming them makes existing layouts and
        /// views unreachable.
        /// </summary>
        private const string LAYOUT_PREFERENCE_KEY = "dsoDetailCardLayout";
        private const string CUSTOM_VIEWS_PREFERENCE_KEY = "dsoDetailCustomViews";

        private CardLayoutSettings? _currentLayout;
        private CustomViewPreferences? _customViewPreferences;
        private bool _customViewPreferencesLoadFailed;
        private DeviceType? _currentDeviceType;

        /// <summary>
        /// Event fired when the layout changes
        /// </summary>
        public event Func<Task>? LayoutChanged;

        public CardLayoutService(UserPreferenceService userPreferenceService, ILogger<CardLayoutService> logger, IJSRuntime jsRuntime)
        {
            _userPreferenceService = userPreferenceService;
            _logger = logger;
            _jsRuntime = jsRuntime;
        }

        /// <summary>
        /// Get the current card layout settings
        /// </summary>
        /// <param name="deviceType">Optional device type override for testing/QA (null = auto-detect)</param>
        /// <returns>Current layout settings or default if none saved</returns>
        public async Task<CardLayoutSettings> GetLayoutAsync(DeviceType? deviceType = null)
        {
            if (_currentLayout == null)
            {
                // Use provided device type, or detect if not provided
                await LoadLayoutAsync(deviceType ?? DetectDeviceType());
            }

            // Loading can leave the cache null, for example when the stored JSON is the literal
            // null, so the device default covers that case. Once a layout is cached, the
            // deviceType argument is ignored.
            return _currentLayout ?? GetDefaultLayoutForDevice(deviceType ?? DetectDeviceType());
        }

        /// <summary>
        /// Save card layout settings
        /// </summary>
        /// <param name="layout">Layout settings to save</param>
        public async Task SaveLayoutAsync(CardLayoutSettings layout)
        {
            try
            {
                // The cache is updated before persisting, so if storage throws, the in-memory
                // layout keeps the new arrangement while storage keeps the old one.
                _currentLayout = layout;
                
                var layoutJson = JsonSerializer.Serialize(layout, new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                    WriteIndented = false
                });
                
                await _userPreferenceService.SetPreferenceAsync(LAYOUT_PREFERENCE_KEY, layoutJson);
                await NotifyLayoutChangedAsync();
                
                _logger.LogDebug("Card layout settings saved successfully");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to save card layout settings");
                // Save failures are logged and rethrown so that callers can report them.
                throw;
            }
        }

        /// <summary>
        /// Toggle card visibility
        /// </summary>
        /// <param name="cardId">Card identifier</param>
        public async Task ToggleCardVisibilityAsync(string cardId)
        {
            var layout = await GetLayoutAsync();
            layout.ToggleCardVisibility(cardId);
            await SaveLayoutAsync(layout);
        }

        /// <summary>
        /// Move card to a different column
        /// </summary>
        /// <param name="cardId">Card identifier</param>
        /// <param name="newColumn">Target column (0-indexed)</param>
        public async Task MoveCardToColumnAsync(string cardId, int newColumn)
        {
            var layout = await GetLayoutAsync();
            // Unknown cards and moves to the card's current column are ignored without saving.
            if (layout.Cards.ContainsKey(cardId) && layout.Cards[cardId].Column != newColumn)
            {
                // Find the highest order in the target column
                var maxOrderInColumn = layout.Cards.Values
                    .Where(c => c.Column == newColumn)
                    .DefaultIfEmpty()
                    .Max(c => c?.Order ?? -1);
                
                layout.MoveCard(cardId, newColumn, maxOrderInColumn + 1);
                await SaveLayoutAsync(layout);
            }
        }

        /// <summary>
        /// Move card to a specific position within a column
        /// </summary>
        /// <param name="cardId">Card identifier</param>
        /// <param name="targetColumn">Target column (0-indexed)</param>
        /// <param name="targetPosition">Target position within column (0-indexed)</param>
        public async Task MoveCardToPositionAsync(string cardId, int targetColumn, int targetPosition)
        {
            var layout = await GetLayoutAsync();
            // Unknown card ids are ignored and nothing is saved.
            if (!layout.Cards.ContainsKey(cardId))
                return;

            var card = layout.Cards[cardId];
            var currentColumn = card.Column;
            var currentOrder = card.Order;

            // Get all cards in target column (excluding the one being moved)
            var cardsInTargetColumn = layout.Cards.Values
                .Where(c => c.Column == targetColumn && c.CardId != cardId)
                .OrderBy(c => c.Order)
                .ToList();

            // If moving within same column
            if (currentColumn == targetColumn)
            {
                // Don't move if it's already in the target position
                if (currentOrder == targetPosition)
                    return;
                
                // Re-sort by order for proper insertion
                cardsInTargetColumn = layout.Cards.Values
                    .Where(c => c.Column == targetColumn && c.CardId != cardId)
                    .OrderBy(c => c.Order)
                    .ToList();
            }

            // Insert card at target position
            cardsInTargetColumn.Insert(Math.Min(targetPosition, cardsInTargetColumn.Count), card);

            // Update orders for all cards in target column
            for (int i = 0; i < cardsInTargetColumn.Count; i++)
            {
                // The target column is renumbered from 0 with no gaps, whatever orders it held
                // before.
                cardsInTargetColumn[i].Order = i;
                cardsInTargetColumn[i].Column = targetColumn;
            }

            // If moving between columns, compact the source column
            if (currentColumn != targetColumn)
            {
                // The moved card now reports the target column, so this picks only the cards left
                // behind and closes the gap they leave.
                var cardsInSourceColumn = layout.Cards.Values
                    .Where(c => c.Column == currentColumn && c.CardId != cardId)
                    .OrderBy(c => c.Order)
                    .ToList();

                for (int i = 0; i < cardsInSourceColumn.Count; i++)
                {
                    cardsInSourceColumn[i].Order = i;
                }
            }

            await SaveLayoutAsync(layout);
        }

        /// <summary>
        /// Move card up within its column
        /// </summary>
        /// <param name="cardId">Card identifier</param>
        public async Task MoveCardUpAsync(string cardId)
        {
            var layout = await GetLayoutAsync();
            layout.MoveCardUp(cardId);
            await SaveLayoutAsync(layout);
        }

        /// <summary>
        /// Move card down within its column
        /// </summary>
        /// <param name="cardId">Card identifier</param>
        public async Task MoveCardDownAsync(string cardId)
        {
            var layout = await GetLayoutAsync();
            layout.MoveCardDown(cardId);
            await SaveLayoutAsync(layout);
        }

        /// <summary>
        /// Reset layout to default
        /// </summary>
        public async Task ResetToDefaultAsync()
        {
            var defaultLayout = CardLayoutSettings.GetDefault();
            await SaveLayoutAsync(defaultLayout);
        }

        /// <summary>
        /// Notify subscribers that layout has changed
        /// </summary>
        public async Task NotifyLayoutChangedAsync()
        {
            if (LayoutChanged != null)
            {
                // This handler runs after every save and device change, so subscribers see each
                // layout update.
                await LayoutChanged();
            }
        }

        /// <summary>
        /// Load layout from preferences, with device-specific defaults
        /// </summary>
        private async Task LoadLayoutAsync(DeviceType? deviceType = null)
        {
            try
            {
                var detectedDeviceType = deviceType ?? DetectDeviceType();
                // The type is recorded on first load so that later calls to UpdateDeviceTypeAsync
                // can tell whether it really changed.
                _currentDeviceType = detectedDeviceType;
                
                // Check if there's a default view for this device type
                var defaultViewId = await GetDefaultViewIdAsync(detectedDeviceType);
                if (!string.IsNullOrEmpty(defaultViewId))
                {
                    var customViewLayout = await LoadCustomViewAsync(defaultViewId);
                    // A stored default id whose view no longer exists yields null here, so loading
                    // falls through to the saved layout instead of failing.
                    if (customViewLayout != null)
                    {
                        _currentLayout = customViewLayout;
                        _logger.LogDebug($"Loaded default {detectedDeviceType} view: {defaultViewId}");
                        return;
                    }
                }

                // Fallback to device-based layout logic
                var layoutJson = await _userPreferenceService.GetPreferenceAsync<string>(LAYOUT_PREFERENCE_KEY);
                
                if (!string.IsNullOrEmpty(layoutJson))
                {
                    // The layout is written with camelCase names, so it is read back
                    // case-insensitively to match the model's property names.
                    _currentLayout = JsonSerializer.Deserialize<CardLayoutSettings>(layoutJson, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });
                    _logger.LogDebug("Loaded card layout from preferences");
                }
                else
                {
                    // The device default is used only when no layout has been saved and no default
                    // view applies.
                    _currentLayout = GetDefaultLayoutForDevice(detectedDeviceType);
                    _logger.LogDebug($"No saved layout found, using {detectedDeviceType} default");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading card layout, using default");
                // Any load failure, including malformed JSON, falls back to the device default
                // instead of surfacing an error.
                _currentLayout = GetDefaultLayoutForDevice(deviceType ?? DetectDeviceType());
            }
        }

        /// <summary>
        /// Handle device type changes (e.g., rotation on mobile) and switch to default view
        /// </summary>
        public async Task HandleDeviceTypeChangeAsync()
        {
            try
            {
                // Detect current device type using JavaScript (accurate)
                var newDeviceType = await DetectDeviceTypeAsync();
                
                // Update device type and layout accordingly
                await UpdateDeviceTypeAsync(newDeviceType);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error handling device type change");
            }
        }

        /// <summary>
        /// Update current device type and apply appropriate default layout
        /// </summary>
        public async Task UpdateDeviceTypeAsync(DeviceType deviceType)
        {
            try
            {
                // Nothing is reloaded or announced when the type is unchanged, so repeated resize
                // events with the same width class cost nothing.
                if (_currentDeviceType != deviceType)
                {
                    _logger.LogDebug($"Device type changed from {_currentDeviceType} to {deviceType}");
                    
                    // Get default view for new device type
                    var defaultViewId = await GetDefaultViewIdAsync(deviceType);
                    if (!string.IsNullOrEmpty(defaultViewId))
                    {
                        var customViewLayout = await LoadCustomViewAsync(defaultViewId);
                        if (customViewLayout != null)
                        {
                            _currentLayout = customViewLayout;
                            // The device type is recorded only after a layout has been chosen for
                            // it, so a failure leaves the previous type in place and the next call
                            // tries again.
                            _currentDeviceType = deviceType;
                            await NotifyLayoutChangedAsync();
                            _logger.LogDebug($"Applied default {deviceType} view: {defaultViewId}");
                            return;
                        }
                    }
                    
                    // Fallback to built-in default layout for device type
                    _currentLayout = GetDefaultLayoutForDevice(deviceType);
                    _currentDeviceType = deviceType;
                    await NotifyLayoutChangedAsync();
                    _logger.LogDebug($"Applied default {deviceType} layout (no custom default view)");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating device type");
            }
        }

        /// <summary>
        /// Get all saved custom views
        /// </summary>
        public async Task<List<CustomView>> GetSavedViewsAsync()
        {
            await LoadCustomViewPreferencesAsync();
            return _customViewPreferences?.SavedViews ?? new List<CustomView>();
        }

        /// <summary>
        /// Save current layout as a custom view
        /// </summary>
        public async Task<CustomView> SaveCustomViewAsync(string name, CardLayoutSettings layout)
        {
            await LoadCustomViewPreferencesAsync();
            
            // The limit of five is checked against the freshly loaded list, so views already
            // stored count toward it.
            if (_customViewPreferences.SavedViews.Count >= 5)
            {
                throw new InvalidOperationException($"Maximum number of saved views ({5}) reached");
            }

            var customView = new CustomView
            {
                Id = Guid.NewGuid().ToString(),
                Name = name,
                CreatedAt = DateTime.UtcNow,
                ModifiedAt = DateTime.UtcNow,
                Layout = layout.DeepCopy()
            };

            _customViewPreferences.SavedViews.Add(customView);
            await SaveCustomViewPreferencesAsync();
            
            _logger.LogDebug($"Saved custom view: {name} (ID: {customView.Id})");
            return customView;
        }

        /// <summary>
        /// Update an existing custom view
        /// </summary>
        public async Task UpdateCustomViewAsync(string viewId, string name, CardLayoutSettings layout)
        {
            await LoadCustomViewPreferencesAsync();
            
            var view = _customViewPreferences.SavedViews.FirstOrDefault(v => v.Id == viewId);
            if (view == null)
            {
                throw new ArgumentException($"Custom view with ID {viewId} not found");
            }

            view.Name = name;
            view.Layout = layout.DeepCopy();
            view.ModifiedAt = DateTime.UtcNow;
            
            await SaveCustomViewPreferencesAsync();
            _logger.LogDebug($"Updated custom view: {name} (ID: {viewId})");
        }

        /// <summary>
        /// Delete a custom view
        /// </summary>
        public async Task DeleteCustomViewAsync(string viewId)
        {
            await LoadCustomViewPreferencesAsync();
            
            var viewToRemove = _customViewPreferences.SavedViews.FirstOrDefault(v => v.Id == viewId);
            // Deleting an unknown id does nothing and writes nothing.
            if (viewToRemove != null)
            {
                _customViewPreferences.SavedViews.Remove(viewToRemove);
                
                // Clear default view if it was the deleted one
                if (_customViewPreferences.DefaultDesktopViewId == viewId)
                {
                    _customViewPreferences.DefaultDesktopViewId = null;
                }
                if (_customViewPreferences.DefaultMobileViewId == viewId)
                {
                    _customViewPreferences.DefaultMobileViewId = null;
                }
                
                await SaveCustomViewPreferencesAsync();
                _logger.LogDebug($"Deleted custom view: {viewToRemove.Name} (ID: {viewId})");
            }
        }

        /// <summary>
        /// Load a custom view as the current layout
        /// </summary>
        public async Task<CardLayoutSettings?> LoadCustomViewAsync(string viewId)
        {
            await LoadCustomViewPreferencesAsync();
            
            var view = _customViewPreferences?.SavedViews.FirstOrDefault(v => v.Id == viewId);
            // A copy is returned so that moving cards in the current layout does not alter the
            // stored view until it is explicitly updated. An unknown id returns null.
            return view?.Layout.DeepCopy();
        }

        /// <summary>
        /// Set a view as the default for a specific device type
        /// </summary>
        public async Task SetDefaultViewAsync(DeviceType deviceType, string? viewId)
        {
            await LoadCustomViewPreferencesAsync();
            
            // Every device type other than Desktop is treated as mobile, here and when reading the
            // default.
            if (deviceType == DeviceType.Desktop)
            {
                _customViewPreferences.DefaultDesktopViewId = viewId;
            }
            else
            {
                _customViewPreferences.DefaultMobileViewId = viewId;
            }
            
            await SaveCustomViewPreferencesAsync();
            _logger.LogDebug($"Set default {deviceType} view to: {viewId ?? "none"}");
        }

        /// <summary>
        /// Get the default view ID for a device type
        /// </summary>
        public async Task<string?> GetDefaultViewIdAsync(DeviceType deviceType)
        {
            await LoadCustomViewPreferencesAsync();
            
            // Any type other than Desktop reads the mobile default.
            return deviceType == DeviceType.Desktop 
                ? _customViewPreferences?.DefaultDesktopViewId 
                : _customViewPreferences?.DefaultMobileViewId;
        }

        /// <summary>
        /// Detect device type using JavaScript (accurate)
        /// </summary>
        private async Task<DeviceType> DetectDeviceTypeAsync()
        {
            try
            {
                if (_jsRuntime == null)
                {
                    return DeviceType.Desktop;
                }

                var width = await _jsRuntime.InvokeAsync<int>("eval", "window.innerWidth");
                // The breakpoint is 768 pixels. A width of 767 gives Mobile and 768 gives Desktop.
                return width < 768 ? DeviceType.Mobile : DeviceType.Desktop;
            }
            catch (InvalidOperationException)
            {
                // JS interop throws InvalidOperationException while prerendering, when no browser
                // is connected, so Desktop is returned there without logging.
                return DeviceType.Desktop;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error detecting device type via JavaScript, falling back to Desktop");
                return DeviceType.Desktop;
            }
        }

        /// <summary>
        /// Synchronous fallback for device type detection
        /// </summary>
        private DeviceType DetectDeviceType()
        {
            // For SSR or when JS is not available, return Desktop as safe default
            return DeviceType.Desktop;
        }

        /// <summary>
        /// Get default layout based on device type
        /// </summary>
        private CardLayoutSettings GetDefaultLayoutForDevice(DeviceType deviceType)
        {
            return deviceType == DeviceType.Mobile 
                ? CardLayoutSettings.GetDefaultMobile() 
                : CardLayoutSettings.GetDefaultDesktop();
        }

        /// <summary>
        /// Load custom view preferences from user preferences
        /// </summary>
        private async Task LoadCustomViewPreferencesAsync()
        {
            try
            {
                // Every custom-view operation reloads from storage first, so the in-memory copy
                // never outlives one call. Edits made elsewhere are picked up, and unsaved local
                // changes are overwritten.
                _customViewPreferencesLoadFailed = false;
                var customViewsJson = await _userPreferenceService.GetPreferenceAsync<string>(CUSTOM_VIEWS_PREFERENCE_KEY);
                
                if (!string.IsNullOrEmpty(customViewsJson))
                {
                    // Custom views are written and read with default serializer options on both
                    // sides. Changing one side alone would stop the stored views from matching the
                    // model.
                    _customViewPreferences = JsonSerializer.Deserialize<CustomViewPreferences>(customViewsJson);
                    _logger.LogDebug("Loaded custom view preferences");
                }
                else
                {
                    _customViewPreferences = new CustomViewPreferences();
                    _logger.LogDebug("No custom view preferences found, creating new");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading custom view preferences, creating new");
                _customViewPreferences = new CustomViewPreferences();
                _customViewPreferencesLoadFailed = true;
            }
        }

        /// <summary>
        /// Save custom view preferences to user preferences
        /// </summary>
        private async Task SaveCustomViewPreferencesAsync()
        {
            try
            {
                if (_customViewPreferencesLoadFailed)
                {
                    throw new InvalidOperationException("Stored custom view preferences could not be loaded, so they were not overwritten");
                }
                var customViewsJson = JsonSerializer.Serialize(_customViewPreferences);
                await _userPreferenceService.SetPreferenceAsync(CUSTOM_VIEWS_PREFERENCE_KEY, customViewsJson);
                _logger.LogDebug("Saved custom view preferences");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving custom view preferences");
                // At this point the in-memory preferences already hold the change that failed to
                // persist.
                throw;
            }
        }
    }
}
