/*
 * Holds the detail page's supporting members and builds its markup directly with RenderTreeBuilder
 * calls. Helpers work out the next opposition once per object, find a constellation from the
 * nearest catalogued object, load the moon's distance and illumination for the session's night,
 * and switch the observatory session. Small wrappers expose the altitude chart refresh and the
 * planned night's date as objects with RefreshAsync, Chart and SelectedDate members.
 * BuildRenderTree writes the breadcrumb, a header with views and add menus, a context bar of
 * observatory, night and equipment pickers, and the optional card settings and view dialogs. It
 * then renders one of four bodies (spinner, no data, modern workspace sections or the classic card
 * layout), followed by the dialogs.
 */
using Blazor.Model.ViewModel;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Library.Cards;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.DropDowns;

namespace Blazor.UI.RCL.Components.DeepSkyObjects;

public partial class DeepSkyObjectDetailCore : ApplicationComponentBase, IDisposable
{
    #region Month range of the imaging possibilities

    /// <summary>
    /// False once the observation date changed, until the month range is built again.
    /// </summary>
    private bool IsMonthInitialized { get; set; }

    /// <summary>
    /// Only SetMonthRangeRequested writes it, and only to true.
    /// </summary>
    private bool _monthRangeRequested;

    private void SetMonthRangeRequested() => _monthRangeRequested = true;

    /// <summary>
    /// A day picked in the imaging possibilities becomes the observation date.
    /// </summary>
    private Task OnDateSelected(DateTime date)
        => OnDetailDateSelected(new ChangedEventArgs<DateTime> { Value = date });

    #endregion

    #region Opposition date and coordinates

    /// <summary>
    /// Works out the next opposition from the session's night when the server gave none. A failure
    /// counts as calculated too, so "N/A" shows instead of "Calculating..." forever.
    /// </summary>
    private async Task EnsureOppositionDateAsync()
    {
        // Does nothing before the object is loaded, and runs at most once while
        // _oppositionDateCalculated stays set.
        if (deepSkyObject is null || _oppositionDateCalculated)
        {
            return;
        }

        try
        {
            // The search starts from the session night's date; without astronomical data it starts
            // from the current local time.
            var fromDate = SessionData.CurrentAstronomicalData?.Date ?? DateTime.Now;
            _calculatedOppositionDate = await AstronomyService.CalculateNextOppositionDateAsync(
                deepSkyObject.RightAscension,
                deepSkyObject.Declination,
                fromDate);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Error calculating the next opposition date for DSO {ObjectId}", ObjectId);
            _calculatedOppositionDate = null;
        }

        // Set after success and failure alike, then a re-render through InvokeAsync shows the
        // outcome.
        _oppositionDateCalculated = true;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The constellation of the nearest catalogued object within one degree of the position;
    /// null when none is found or the search fails.
    /// </summary>
    private async Task<string?> GetConstellationFromCoordinates(double rightAscension, double declination)
    {
        try
        {
            // An empty search term with an active nearby filter, a one-degree radius,
            // distance-ascending sort and page size 1 returns at most the nearest object, without
            // chart or image data. CenterRA gets the RA divided by 15, degrees to hours, so 83.82
            // becomes 83.82 / 15 = 5.588.
            var response = await DSOSearchService.SearchDeepSkyObjectsAsync(new DeepSkyObjectSearchFilterDto
            {
                SearchTerm = "",
                PageSize = 1,
                Page = 1,
                RequireTotalCount = false,
                SearchNearby = new SearchNearbyDto
                {
                    IsActive = true,
                    CenterRA = rightAscension / 15.0,
                    CenterDec = declination,
                    SearchRadiusDegrees = 1.0,
                    SortByDistanceAscending = true
                },
                IncludeChartData = false,
                IncludeImageData = false
            });

            // Only the single returned object is checked. If it has no constellation, the result
            // is null rather than a farther object's.
            return response?.Results?
                .Select(r => r.Object?.Constellation)
                .FirstOrDefault(c => !string.IsNullOrWhiteSpace(c));
        }
        catch (Exception ex)
        {
            // Any failure of the search is logged at debug level and reads as no constellation.
            Logger.LogDebug(ex, "No constellation found for RA {Ra}, Dec {Dec}", rightAscension, declination);
            return null;
        }
    }

    #endregion

    #region Capture date and observation session

    /// <summary>
    /// Told the capture date picked through HandleCaptureDateChanged.
    /// </summary>
    [Parameter] public EventCallback<DateTime> CaptureDateChanged { get; set; }

    // The detail page opens no capture preview or panorama of its own; these stay false unless set.
    private bool isPreviewMode;
    private bool showObjectPanorama;
    private bool isLoadingPanorama;

    /// <summary>
    /// Moon values for the selected night. They are null until the loaders below run and stay
    /// unchanged when a loader returns early.
    /// </summary>
    private double? _captureMoonDistanceDegrees;
    private double? _captureMoonIllumination;

    /// <summary>
    /// Angular distance between the moon and the object at the selected night's date.
    /// </summary>
    private async Task LoadMoonAngleAsync()
    {
        // Needs both the object and an observatory. The moon's position is taken for the
        // observatory's latitude, longitude and elevation at the selected night's date, and
        // exceptions from either call reach the caller.
        var observatory = SessionData.SelectedObservatory;
        if (deepSkyObject is null || observatory is null)
        {
            return;
        }

        var moon = await AstronomyService.GetMoonPositionAsync(
            observatory.Latitude, observatory.Longitude, observatory.SiteElevationMeters, GetSelectedAstronomicalDate());
        _captureMoonDistanceDegrees = await AstronomyService.CalculateAngularDistanceAsync(
            deepSkyObject.RightAscension, deepSkyObject.Declination, moon.RightAscension, moon.Declination);
    }

    private async Task LoadMoonPhaseAsync()
    {
        var observatory = SessionData.SelectedObservatory;
        if (observatory is null)
        {
            return;
        }

        var moon = await AstronomyService.GetMoonPositionAsync(
            observatory.Latitude, observatory.Longitude, observatory.SiteElevationMeters, GetSelectedAstronomicalDate());
        // Only the observatory is needed here, because the illuminated fraction does not depend on
        // the object.
        _captureMoonIllumination = moon.IlluminatedFraction;
    }

    /// <summary>
    /// The object's image comes with its detail, so both image loads reload the detail.
    /// </summary>
    private Task LoadSymbolImageAsync() => LoadDeferredObjectDetailsAsync();

    /// <summary>
    /// The flag is cleared in finally, so a failed detail reload does not leave isLoadingPanorama
    /// set.
    /// </summary>
    private async Task LoadPanorama()
    {
        isLoadingPanorama = true;
        try
        {
            await LoadDeferredObjectDetailsAsync();
        }
        finally
        {
            isLoadingPanorama = false;
        }
    }

    private Task RefreshAltitudeChartAsync() => RefreshAltitudeChart();

    /// <summary>
    /// The altitude chart of the page, refreshed by reloading its chart data.
    /// </summary>
    private AltitudeChartHandle? altitudeChart =>
        _altitudeChartComponent is null ? null : new AltitudeChartHandle(RefreshAltitudeChart);

    /// <summary>
    /// Chart returns the handle itself, so both altitudeChart.RefreshAsync() and
    /// altitudeChart.Chart.RefreshAsync() end in RefreshAltitudeChart. The altitudeChart property
    /// is null until _altitudeChartComponent is set and builds a new handle on every read.
    /// </summary>
    private sealed class AltitudeChartHandle(Func<Task> refresh)
    {
        public AltitudeChartHandle Chart => this;
        public Task RefreshAsync() => refresh();
    }

    /// <summary>
    /// The night being planned: its date is the session's night.
    /// </summary>
    private PlannedNight timelinePlanner => new(GetSelectedAstronomicalDate());

    /// <summary>
    /// A value type holding only the date. timelinePlanner builds a new one on every read, so
    /// SelectedDate follows the session's current night.
    /// </summary>
    private readonly record struct PlannedNight(DateTime SelectedDate);

    /// <summary>
    /// Switches the session to the observatory and loads its night for the date.
    /// </summary>
    private async Task ChangeObservatorySession(ObservatoryDto observatory, DateTime date)
    {
        // The observatory and its elevation are set before UpdateAstronomicalDataAsync recomputes
        // the night for the date. The equipment context is synced after that, then the page
        // re-renders.
        SessionData.SetSelectedObservatory(observatory);
        SessionData.ObservatorySiteElevationMeters = observatory.SiteElevationMeters;
        await SessionData.UpdateAstronomicalDataAsync(date);
        SyncSelectedEquipmentContext();
        await InvokeAsync(StateHasChanged);
    }

    #endregion

    #region Markup

    /// <summary>
    /// False when neither an id, an object nor both coordinates were given (e.g. a coordinate
    /// route whose values do not parse), so the page says there is no data instead of loading.
    /// </summary>
    private bool HasSomethingToLoad =>
        !string.IsNullOrEmpty(ObjectId) || OverwriteDSO is not null || (RightAscension.HasValue && Declination.HasValue);

    /// <summary>
    /// Each frame's sequence number is a constant tied to its call site, and the renderer's diff
    /// uses it to pair frames between renders. The helper methods number their own frames from 0
    /// and use SetKey on repeated entries, so those entries are matched by id.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", IsModernViewMode ? "am-dso-detail am-dso-detail--modern" : "am-dso-detail");
        // tabindex 0 makes the root focusable, so its keydown handler receives key presses.
        __builder.AddAttribute(2, "tabindex", "0");
        __builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        // Whether the browser's default key action is suppressed follows _preventKeyDefault as of
        // the latest render, not the key press being handled.
        __builder.AddEventPreventDefaultAttribute(4, "onkeydown", _preventKeyDefault);

        // Breadcrumb
        __builder.OpenElement(5, "nav");
        __builder.AddAttribute(6, "class", "am-dso-detail-breadcrumb text-sm text-slate-500");
        __builder.OpenElement(7, "a");
        __builder.AddAttribute(8, "href", GetDetailParentBreadcrumbUrl());
        // Only when the parent is the objects list does a click run BackToSearch with the link's
        // own navigation prevented; other parents navigate through href.
        if (GetDetailParentBreadcrumbUrl() == "/objects-list")
        {
            __builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToSearch));
            __builder.AddEventPreventDefaultAttribute(117, "onclick", true);
        }
        __builder.AddContent(9, GetDetailParentBreadcrumbText());
        __builder.CloseElement();
        __builder.AddMarkupContent(10, "<span class=\"mx-1\">/</span>");
        __builder.OpenElement(11, "span");
        __builder.AddContent(12, GetDetailBreadcrumbText());
        __builder.CloseElement();
        __builder.CloseElement();

        // Header
        __builder.OpenElement(13, "header");
        __builder.AddAttribute(14, "class", "am-dso-detail-header flex flex-wrap items-center gap-3");
        __builder.OpenElement(15, "button");
        __builder.AddAttribute(16, "type", "button");
        __builder.AddAttribute(17, "class", "am-action-btn");
        __builder.AddAttribute(18, "title", "Back");
        __builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
        __builder.AddMarkupContent(20, "<i class=\"fas fa-arrow-left\"></i>");
        __builder.CloseElement();

        __builder.OpenElement(21, "div");
        __builder.AddAttribute(22, "class", "min-w-0 flex-1");
        __builder.OpenElement(23, "h1");
        __builder.AddAttribute(24, "class", GetDetailPageTitleClass());
        // Before the object has loaded, the heading falls back to the breadcrumb text.
        __builder.AddContent(25, deepSkyObject?.GetDisplayNameWithMatchingName() ?? GetDetailBreadcrumbText());
        __builder.CloseElement();
        if (deepSkyObject is not null)
        {
            __builder.OpenElement(26, "div");
            __builder.AddAttribute(27, "class", "am-dso-detail-coordinates text-sm text-slate-500");
            // Coordinates and constellation appear only once the object is loaded. The copy button
            // puts the RA and Dec strings, separated by a space, on the clipboard.
            __builder.AddContent(28, $"RA {GetRightAscensionDisplay()} · Dec {GetDeclinationDisplay()} · {GetFullConstellationName()}");
            __builder.OpenElement(118, "button");
            __builder.AddAttribute(119, "type", "button");
            __builder.AddAttribute(120, "class", "am-action-btn ml-2");
            __builder.AddAttribute(121, "title", localizer["Copy"].Value);
            __builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => CopyToClipboard($"{GetRightAscensionDisplay()} {GetDeclinationDisplay()}")));
            __builder.AddMarkupContent(123, "<i class=\"e-icons e-copy\"></i>");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();

        __builder.OpenElement(29, "div");
        __builder.AddAttribute(30, "class", "am-dso-header-actions relative flex items-center gap-2");
        __builder.OpenElement(31, "button");
        __builder.AddAttribute(32, "type", "button");
        __builder.AddAttribute(33, "class", "am-action-btn");
        __builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleHeaderViewsMenu));
        __builder.AddContent(35, $"Views ({CurrentViewDeviceIcon})");
        __builder.CloseElement();
        __builder.OpenElement(124, "button");
        __builder.AddAttribute(125, "type", "button");
        __builder.AddAttribute(126, "class", "am-action-btn");
        __builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCardSettings));
        __builder.AddContent(128, localizer["Cards"].Value);
        __builder.CloseElement();
        __builder.OpenElement(36, "button");
        __builder.AddAttribute(37, "type", "button");
        __builder.AddAttribute(38, "class", "am-action-btn am-action-btn--primary");
        __builder.AddAttribute(39, "title", GetHeaderAddTooltip());
        // Add is disabled while CanUseDetailTargetActions is false, and its menu offers only
        // bookmarks and the scheduler.
        __builder.AddAttribute(40, "disabled", !CanUseDetailTargetActions);
        __builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleHeaderAddMenu));
        __builder.AddContent(42, "Add");
        __builder.CloseElement();

        // The built-in view actions come first, each marked active by its own condition. One entry
        // per custom view follows, marked active when it is the current platform's default.
        if (_showHeaderViewsMenu)
        {
            __builder.OpenElement(43, "div");
            __builder.AddAttribute(44, "class", "am-dso-header-menu");
            RenderHeaderMenuItem(__builder, "presentation-classic", "Classic view", !IsModernViewMode, isView: true);
            RenderHeaderMenuItem(__builder, "presentation-modern", "Modern view", IsModernViewMode, isView: true);
            RenderHeaderMenuItem(__builder, "save-current", "Save current view", false, isView: true);
            RenderHeaderMenuItem(__builder, "manage-views", "Manage views", _showManageViewsDialog, isView: true);
            // The lock entry's text and active mark both follow _isLayoutLocked: an unlocked
            // layout shows Lock layout, marked active.
            RenderHeaderMenuItem(__builder, "toggle-lock-layout", _isLayoutLocked ? "Unlock layout" : "Lock layout", !_isLayoutLocked, isView: true);
            RenderHeaderMenuItem(__builder, "toggle-reorder-mode", "Reorder cards", false, isView: true);
            RenderHeaderMenuItem(__builder, "reset-layout", "Reset layout", false, isView: true);
            RenderHeaderMenuItem(__builder, "export-layout", "Export layout", false, isView: true);
            foreach (var view in FilteredCustomViews)
            {
                RenderHeaderMenuItem(__builder, view.Id, view.Name, IsCurrentPlatformDefaultView(view.Id), isView: true);
            }
            __builder.CloseElement();
        }

        if (_showHeaderAddMenu)
        {
            __builder.OpenElement(45, "div");
            __builder.AddAttribute(46, "class", "am-dso-header-menu");
            RenderHeaderMenuItem(__builder, "add-to-target-list", "Add to bookmarks", false, isView: false);
            RenderHeaderMenuItem(__builder, "add-to-scheduler", "Add to scheduler", false, isView: false);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();

        // Planning context: observatory, night and equipment the computed cards use.
        __builder.OpenElement(47, "div");
        __builder.AddAttribute(48, "class", "am-dso-detail-context flex flex-wrap items-center gap-3");
        __builder.OpenComponent<SfDropDownList<Guid?, ObservatoryDto>>(49);
        // A missing observatory list renders as an empty list. The value is the selected
        // observatory's id, or null when none is selected.
        __builder.AddComponentParameter(50, "DataSource", (IEnumerable<ObservatoryDto>)(SessionData.Observatories ?? new List<ObservatoryDto>()));
        __builder.AddComponentParameter(51, "Value", SessionData.SelectedObservatory?.Id);
        __builder.AddComponentParameter(52, "Placeholder", localizer["Observatory"].Value);
        __builder.AddComponentParameter(53, "CssClass", "e-outline e-small");
        __builder.AddAttribute(54, "ChildContent", (RenderFragment)(child =>
        {
            child.OpenComponent<DropDownListFieldSettings>(55);
            child.AddComponentParameter(56, "Text", nameof(ObservatoryDto.Name));
            child.AddComponentParameter(57, "Value", nameof(ObservatoryDto.Id));
            child.CloseComponent();
            child.OpenComponent<DropDownListEvents<Guid?, ObservatoryDto>>(58);
            // Selecting an observatory runs the dropdown handler and then the detail handler, each
            // awaited in turn.
            child.AddComponentParameter(59, "OnValueSelect", EventCallback.Factory.Create<SelectEventArgs<ObservatoryDto>>(this, async args =>
            {
                await OnObservatoryDropdownSelectionChanged(args);
                await OnDetailObservatorySelected(args);
            }));
            child.CloseComponent();
        }));
        __builder.CloseComponent();

        __builder.OpenComponent<SfDatePicker<DateTime>>(60);
        // The picker shows the session night's date, and a change runs OnDetailDateSelected before
        // HandleDateChange.
        __builder.AddComponentParameter(61, "Value", GetSelectedAstronomicalDate());
        __builder.AddComponentParameter(62, "CssClass", "e-outline e-small");
        __builder.AddAttribute(63, "ChildContent", (RenderFragment)(child =>
        {
            child.OpenComponent<DatePickerEvents<DateTime>>(64);
            child.AddComponentParameter(65, "ValueChange", EventCallback.Factory.Create<ChangedEventArgs<DateTime>>(this, async args =>
            {
                await OnDetailDateSelected(args);
                await HandleDateChange(args);
            }));
            child.CloseComponent();
        }));
        __builder.CloseComponent();

        __builder.OpenComponent<SfDropDownList<Guid?, EquipmentDto>>(66);
        // The equipment list comes from the selected observatory. The dropdown binds by Id and
        // shows NameOfEquipment.
        __builder.AddComponentParameter(67, "DataSource", (IEnumerable<EquipmentDto>)GetAvailableEquipmentForSelectedObservatory());
        __builder.AddComponentParameter(68, "Value", _selectedObservatoryEquipmentId);
        __builder.AddComponentParameter(69, "Placeholder", "Equipment");
        __builder.AddComponentParameter(70, "CssClass", "e-outline e-small");
        __builder.AddComponentParameter(71, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, EquipmentDto>>(this, OnDetailEquipmentSelected));
        __builder.AddAttribute(72, "ChildContent", (RenderFragment)(child =>
        {
            child.OpenComponent<DropDownListFieldSettings>(73);
            child.AddComponentParameter(74, "Text", nameof(EquipmentDto.NameOfEquipment));
            child.AddComponentParameter(75, "Value", nameof(EquipmentDto.Id));
            child.CloseComponent();
        }));
        __builder.CloseComponent();

        __builder.OpenElement(76, "span");
        __builder.AddAttribute(77, "class", "text-sm text-slate-500");
        __builder.AddContent(78, $"Next opposition: {GetOppositionDateDisplay()}");
        __builder.CloseElement();
        __builder.CloseElement();

        // Card settings render only while showCardSettings is set; the two view dialogs decide for
        // themselves whether to render.
        if (showCardSettings)
        {
            RenderCardSettings(__builder);
        }
        RenderSaveViewDialog(__builder);
        RenderManageViewsDialog(__builder);

        // Body
        if (isLoading && deepSkyObject is null && HasSomethingToLoad)
        {
            // The spinner shows only while loading with no object yet and something to load. With
            // nothing to load, the page falls through to the no-data message even while isLoading
            // is set.
            __builder.OpenComponent<LoadingSpinner>(79);
            __builder.CloseComponent();
        }
        else if (deepSkyObject is null)
        {
            __builder.OpenElement(80, "div");
            __builder.AddAttribute(81, "class", "text-center py-8 text-gray-500");
            __builder.AddContent(82, localizer["NoDataAvailable"].Value);
            __builder.CloseElement();
        }
        else if (IsModernViewMode)
        {
            __builder.OpenElement(83, "div");
            // Changing _presentationRenderKey makes the renderer discard and rebuild this subtree
            // instead of diffing it; the classic layout uses the same key.
            __builder.SetKey(_presentationRenderKey);
            __builder.AddAttribute(84, "class", "am-modern-workspace");
            __builder.OpenElement(85, "div");
            __builder.AddAttribute(86, "class", "am-modern-tabs flex gap-2");
            RenderWorkspaceTab(__builder, ModernWorkspaceOverview, "Overview");
            RenderWorkspaceTab(__builder, ModernWorkspacePlanning, "Planning");
            RenderWorkspaceTab(__builder, ModernWorkspaceAtlas, "Atlas");
            __builder.CloseElement();

            // Only visible cards that belong to the current workspace are shown, in
            // GetVisibleModernCards order. A card with no registered content is skipped.
            foreach (var card in GetVisibleModernCards().Where(c => ShouldShowModernSection(c.CardId)))
            {
                if (!_cardContents.TryGetValue(card.CardId, out var content))
                {
                    continue;
                }

                var (title, iconClass) = GetCardDisplayInfo(card.CardId);
                // Only the altitude chart and imaging possibilities sections get a fullscreen
                // action; other headers receive null.
                Func<Task>? fullscreen = card.CardId switch
                {
                    "AltitudeChartCard" => OpenAltitudeChartFullscreen,
                    "ImagingPossibilitiesCard" => OpenImagingPossibilitiesFullscreen,
                    _ => null
                };
                __builder.OpenElement(87, "section");
                // Keyed by card id so a reordered card keeps its own section and content, rather
                // than the renderer reusing sections by position.
                __builder.SetKey(card.CardId);
                __builder.AddAttribute(88, "id", GetModernCardAnchor(card.CardId));
                __builder.AddAttribute(89, "class", GetModernSectionClass(card.CardId));
                __builder.AddContent(90, RenderModernSectionHeader(title, iconClass, fullscreen));
                __builder.AddContent(91, content);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        else
        {
            // The classic view hands the card definitions and contents to GenericDynamicCardLayout
            // together with the lock state and platform flag. It forces a single column on mobile
            // and captures the instance in _genericDynamicLayout.
            __builder.OpenComponent<GenericDynamicCardLayout>(92);
            __builder.SetKey(_presentationRenderKey);
            __builder.AddComponentParameter(93, "PageId", DsoDetailPageId);
            __builder.AddComponentParameter(94, "CardDefinitions", _cardDefinitions);
            __builder.AddComponentParameter(95, "CardContents", _cardContents);
            __builder.AddComponentParameter(96, "IsLocked", _isLayoutLocked);
            __builder.AddComponentParameter(97, "IsMobilePlatform", (bool?)_isMobilePlatform);
            __builder.AddComponentParameter(98, "ForceSingleColumnOnMobile", true);
            __builder.AddComponentReferenceCapture(99, component => _genericDynamicLayout = (GenericDynamicCardLayout)component);
            __builder.CloseComponent();
        }
        __builder.CloseElement();

        // Dialogs
        __builder.OpenComponent<EditTargetListItemDialog>(100);
        // This dialog is always rendered. Its visibility is two-way bound through IsVisible and
        // IsVisibleChanged, and the page reaches it through editTargetDialog.
        __builder.AddComponentParameter(101, "OnCancel", EventCallback.Factory.Create(this, HandleDialogCancel));
        __builder.AddComponentParameter(102, "IsVisible", isEditTargetDialogVisible);
        __builder.AddComponentParameter(103, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => isEditTargetDialogVisible = value));
        __builder.AddComponentReferenceCapture(104, component => editTargetDialog = (EditTargetListItemDialog)component);
        __builder.CloseComponent();

        // The nearby bookmark dialog exists only while an item is selected for editing. It takes
        // its item and its update, copy and cancel handlers directly.
        if (selectedNearbyBookmarkForEdit is not null)
        {
            __builder.OpenComponent<EditTargetListItemDialog>(105);
            __builder.AddComponentParameter(106, "IsVisible", isNearbyBookmarkDialogVisible);
            __builder.AddComponentParameter(107, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => isNearbyBookmarkDialogVisible = value));
            __builder.AddComponentParameter(108, "TargetListItem", selectedNearbyBookmarkForEdit);
            __builder.AddComponentParameter(109, "OnUpdateItem", EventCallback.Factory.Create<UpdateTargetListItemRequest>(this, HandleNearbyBookmarkUpdate));
            __builder.AddComponentParameter(110, "OnCreateCopy", EventCallback.Factory.Create<UpdateTargetListItemRequest>(this, HandleNearbyBookmarkCreateCopy));
            __builder.AddComponentParameter(111, "OnCancel", EventCallback.Factory.Create(this, HandleNearbyBookmarkDialogCancel));
            __builder.CloseComponent();
        }

        __builder.OpenComponent<CreateScheduledTargetDialog>(112);
        // The close and created callbacks do nothing here; the dialog is driven through the
        // captured _createScheduledTargetDialog.
        __builder.AddComponentParameter(113, "OnClose", EventCallback.Factory.Create(this, () => { }));
        __builder.AddComponentParameter(114, "OnTargetCreated", EventCallback.Factory.Create<ScheduledTargetDto>(this, (ScheduledTargetDto _) => { }));
        __builder.AddComponentReferenceCapture(115, component => _createScheduledTargetDialog = (CreateScheduledTargetDialog)component);
        __builder.CloseComponent();
    }

    /// <summary>
    /// Each menu button is keyed by its id. With isView the id and label go to the view-menu
    /// handler; otherwise only the id goes to the add-menu handler.
    /// </summary>
    private void RenderHeaderMenuItem(RenderTreeBuilder __builder, string itemId, string text, bool isActive, bool isView)
    {
        __builder.OpenElement(0, "button");
        __builder.SetKey(itemId);
        __builder.AddAttribute(1, "type", "button");
        __builder.AddAttribute(2, "class", GetHeaderMenuItemClass(isActive));
        __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => isView
            ? HandleHeaderViewMenuActionAsync(itemId, text)
            : HandleHeaderAddMenuActionAsync(itemId)));
        __builder.AddContent(4, text);
        __builder.CloseElement();
    }

    /// <summary>
    /// The card settings' visibility flags by card id; what the page shows is the layout's.
    /// </summary>
    private static readonly Dictionary<string, string> CardVisibilityFlags = new()
    {
        ["DsoImageCard"] = "showImageCard", ["ObjectDetailsCard"] = "showDetailsCard",
        ["AlternativeNamesCard"] = "showAlternativeNamesCard", ["AltitudeChartCard"] = "showAltitudeChartCard",
        ["SkyAtlasCard"] = "showSkyAtlasCard", ["ObservationNotesCard"] = "showObservationNotesCard",
        ["CurrentPositionCard"] = "showCurrentPositionCard", ["ImagingPossibilitiesCard"] = "showImagingPossibilitiesCard",
        ["NearbyObjectsCard"] = "showNearbyObjectsCard"
    };

    /// <summary>
    /// Known cards flip their local settings flag first. The layout service is asked to toggle the
    /// card in every case, including ids missing from CardVisibilityFlags.
    /// </summary>
    private async Task ToggleCardInLayoutAsync(string cardId)
    {
        if (CardVisibilityFlags.TryGetValue(cardId, out var flag))
        {
            ToggleCardVisibility(flag);
        }
        await PageCardLayoutService.ToggleCardVisibilityAsync(DsoDetailPageId, cardId);
    }

    /// <summary>
    /// Shows or hides each card, and moves the shown ones between columns and up or down.
    /// </summary>
    private void RenderCardSettings(RenderTreeBuilder __builder)
    {
        // Lists a checkbox for every defined card, then an ordering row for each visible card in
        // GetOrderedVisibleCards order. Row keys carry an order- prefix so they cannot collide
        // with the checkbox labels, which are keyed by the bare card id under the same parent.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "am-dso-card-settings flex flex-col gap-1 p-2 border rounded");
        foreach (var card in _cardDefinitions)
        {
            var cardId = card.CardId;
            __builder.OpenElement(2, "label");
            __builder.SetKey(cardId);
            __builder.AddAttribute(3, "class", "flex items-center gap-2");
            __builder.OpenElement(4, "input");
            __builder.AddAttribute(5, "type", "checkbox");
            // The checkbox shows IsCardCurrentlyVisible, and a change toggles through
            // ToggleCardInLayoutAsync without reading the new checked value.
            __builder.AddAttribute(6, "checked", IsCardCurrentlyVisible(cardId));
            __builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleCardInLayoutAsync(cardId)));
            __builder.CloseElement();
            __builder.AddContent(8, GetCardDisplayInfo(cardId).Title);
            __builder.CloseElement();
        }
        foreach (var card in GetOrderedVisibleCards())
        {
            var cardId = card.CardId;
            __builder.OpenElement(9, "div");
            __builder.SetKey("order-" + cardId);
            __builder.AddAttribute(10, "class", "am-dso-card-order flex items-center gap-2");
            __builder.OpenElement(11, "button");
            __builder.AddAttribute(12, "type", "button");
            __builder.AddAttribute(13, "class", "am-link-btn");
            // The scroll target depends on the view mode: the modern section anchor, or a card-
            // prefixed id in the classic layout.
            __builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ScrollToCard(IsModernViewMode ? GetModernCardAnchor(cardId) : "card-" + cardId)));
            __builder.AddContent(15, GetCardDisplayInfo(cardId).Title);
            __builder.CloseElement();
            __builder.OpenElement(16, "select");
            __builder.AddAttribute(17, "value", card.Column.ToString());
            // The select sends the chosen option's value, one of 1 to 6; a null value is read as
            // column 1.
            __builder.AddAttribute(18, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => MoveCardToColumn(cardId, int.Parse(e.Value?.ToString() ?? "1"))));
            // Options run from 1 to 6 inclusive, each labelled with the localized Column text.
            for (var column = 1; column <= 6; column++)
            {
                __builder.OpenElement(19, "option");
                __builder.AddAttribute(20, "value", column.ToString());
                __builder.AddContent(21, $"{localizer["Column"].Value} {column}");
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.OpenElement(22, "button");
            __builder.AddAttribute(23, "type", "button");
            __builder.AddAttribute(24, "class", "am-action-btn");
            __builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveCardUp(cardId)));
            __builder.AddContent(26, "↑");
            __builder.CloseElement();
            __builder.OpenElement(27, "button");
            __builder.AddAttribute(28, "type", "button");
            __builder.AddAttribute(29, "class", "am-action-btn");
            __builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveCardDown(cardId)));
            __builder.AddContent(31, "↓");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    private void RenderWorkspaceTab(RenderTreeBuilder __builder, string workspace, string text)
    {
        __builder.OpenElement(0, "button");
        __builder.SetKey(workspace);
        __builder.AddAttribute(1, "type", "button");
        __builder.AddAttribute(2, "class", GetModernWorkspaceButtonClass(workspace));
        __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetModernWorkspace(workspace)));
        __builder.AddContent(4, text);
        __builder.CloseElement();
    }

    /// <summary>
    /// Renders nothing unless _showSaveViewDialog is set. The name field writes _newViewName on
    /// every input, key presses go to OnSaveViewKeyPress, and a non-empty _saveViewError shows
    /// below the field.
    /// </summary>
    private void RenderSaveViewDialog(RenderTreeBuilder __builder)
    {
        if (!_showSaveViewDialog)
        {
            return;
        }

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "am-dso-view-dialog");
        __builder.OpenElement(2, "input");
        __builder.AddAttribute(3, "type", "text");
        __builder.AddAttribute(4, "class", "e-input");
        __builder.AddAttribute(5, "placeholder", "View name");
        __builder.AddAttribute(6, "value", _newViewName);
        __builder.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _newViewName = e.Value?.ToString() ?? string.Empty));
        __builder.AddAttribute(8, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSaveViewKeyPress));
        __builder.CloseElement();
        if (!string.IsNullOrEmpty(_saveViewError))
        {
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "text-sm text-red-600");
            __builder.AddContent(11, _saveViewError);
            __builder.CloseElement();
        }
        __builder.OpenElement(12, "button");
        __builder.AddAttribute(13, "type", "button");
        __builder.AddAttribute(14, "class", "am-action-btn am-action-btn--primary");
        __builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveCurrentView));
        __builder.AddContent(16, "Save");
        __builder.CloseElement();
        __builder.OpenElement(17, "button");
        __builder.AddAttribute(18, "type", "button");
        __builder.AddAttribute(19, "class", "am-action-btn");
        __builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelSaveView));
        __builder.AddContent(21, "Cancel");
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Renders nothing unless _showManageViewsDialog is set. Each custom view gets a row keyed by
    /// its id, with buttons to make it the default for the current device type or the global
    /// default, a shortcut select and a delete button. One close button follows the rows.
    /// </summary>
    private void RenderManageViewsDialog(RenderTreeBuilder __builder)
    {
        if (!_showManageViewsDialog)
        {
            return;
        }

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "am-dso-view-dialog");
        foreach (var view in FilteredCustomViews)
        {
            var viewId = view.Id;
            __builder.OpenElement(2, "div");
            __builder.SetKey(viewId);
            __builder.AddAttribute(3, "class", "flex items-center gap-2");
            __builder.OpenElement(4, "span");
            __builder.AddAttribute(5, "class", "flex-1");
            __builder.AddContent(6, view.Name);
            __builder.CloseElement();
            __builder.OpenElement(7, "button");
            __builder.AddAttribute(8, "type", "button");
            __builder.AddAttribute(9, "class", GetPlatformDefaultViewButtonCssClass(viewId));
            __builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAsDefaultView(viewId, CurrentViewDeviceType)));
            __builder.AddContent(11, "Default");
            __builder.CloseElement();
            __builder.OpenElement(12, "button");
            __builder.AddAttribute(13, "type", "button");
            __builder.AddAttribute(14, "class", GetGlobalDefaultViewButtonCssClass(viewId));
            __builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAsGlobalDefaultView(viewId, CurrentViewDeviceType)));
            __builder.AddContent(16, "Global default");
            __builder.CloseElement();
            __builder.OpenElement(17, "select");
            __builder.AddAttribute(18, "class", "e-input");
            // Choosing an option passes its value, the menu item's id, to
            // OnViewShortcutMenuSelected; a null value becomes an empty string.
            __builder.AddAttribute(19, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnViewShortcutMenuSelected(viewId, e.Value?.ToString() ?? string.Empty)));
            // The first option has an empty value and shows the view's shortcut button text as the
            // select's label.
            __builder.OpenElement(20, "option");
            __builder.AddAttribute(21, "value", "");
            __builder.AddContent(22, GetViewShortcutButtonText(view));
            __builder.CloseElement();
            // Separators are left out of the select; disabled items are listed but cannot be
            // chosen.
            foreach (var item in GetViewShortcutMenuItems(view).Where(i => !i.IsSeparator))
            {
                __builder.OpenElement(23, "option");
                __builder.AddAttribute(24, "value", item.Id);
                __builder.AddAttribute(25, "disabled", item.Disabled);
                __builder.AddContent(26, item.Text);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.OpenElement(27, "button");
            __builder.AddAttribute(28, "type", "button");
            __builder.AddAttribute(29, "class", "am-action-btn");
            __builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCustomView(viewId)));
            __builder.AddContent(31, "Delete");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.OpenElement(32, "button");
        __builder.AddAttribute(33, "type", "button");
        __builder.AddAttribute(34, "class", "am-action-btn");
        __builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseManageViews));
        __builder.AddContent(36, "Close");
        __builder.CloseElement();
        __builder.CloseElement();
    }

    #endregion
}
