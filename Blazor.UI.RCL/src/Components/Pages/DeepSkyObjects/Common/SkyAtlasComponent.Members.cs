/*
 * Hosts an interactive sky atlas built on a JavaScript viewer module. The component picks the
 * starting centre and field of view, starts the viewer after the first render with a bounded
 * number of retries, and keeps its own centre in step with the viewer through a JS-invokable
 * callback. Equipment frames, mosaic panels and bookmark markers are computed here from the
 * session's equipment and the visible results, then pushed to the viewer, which receives them only
 * once it has reported ready. A side panel lists scheduled targets with local filters and sorting,
 * and calculates their imaging possibilities on request; results from an outdated load are dropped
 * by a version counter.
 */
using System.Globalization;
using Blazor.Model.ViewModel;
using Blazor.Services.Api.Client;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Search;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;

public partial class SkyAtlasComponent : ApplicationComponentBase, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// The module is imported from this path once and reused for the component's lifetime,
    /// including across retries.
    /// </summary>
    private const string SkyAtlasModulePath = "./_content/Blazor.UI.RCL/js/sky-atlas.js";

    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private Blazor.Model.SessionData.SessionData SessionData { get; set; } = default!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;
    [Inject] private ISkyAtlasService SkyAtlasService { get; set; } = default!;
    [Inject] private IFovOverlayService FovOverlayService { get; set; } = default!;
    [Inject] private IScheduledTargetApiService ScheduledTargetApiService { get; set; } = default!;
    [Inject] private IObservatoryApiService ObservatoryApiService { get; set; } = default!;
    [Inject] private IClientLicenseApiService ClientLicenseApiService { get; set; } = default!;
    [Inject] private IImagingPossibilitiesExecutionService ImagingPossibilitiesExecutionService { get; set; } = default!;
    [Inject] private IEquipmentApiService EquipmentApiService { get; set; } = default!;

    /// <summary>
    /// Field of view of the atlas in degrees when it opens.
    /// </summary>
    [Parameter]
    public double FieldOfViewDegrees { get; set; } = 3d;

    /// <summary>
    /// Turns the grid on at start. A stored setting can also turn it on, but this parameter cannot
    /// turn a stored grid off.
    /// </summary>
    [Parameter]
    public bool ShowGrid { get; set; }

    /// <summary>
    /// CSS height of the atlas; empty leaves the height to the surrounding layout.
    /// </summary>
    [Parameter]
    public string? Height { get; set; }

    /// <summary>
    /// Position of the atlas view centre in degrees (right ascension and declination).
    /// </summary>
    public class CoordinateData
    {
        public double Ra { get; set; }
        public double Dec { get; set; }
    }

    private sealed class FillGapEquipmentOverlaySnapshot
    {
    }

    private enum CommunityBrowseOwnerOverlayState
    {
        Idle
    }

    private enum SkyAtlasBrowseMode
    {
        Bookmarks
    }

    /// <summary>
    /// A unique id per instance, so that several atlases on one page each get their own viewer
    /// element. Every call into the module passes this id to address its instance.
    /// </summary>
    private readonly string _aladinDivId = $"sky-atlas-{Guid.NewGuid():N}";
    private string? _targetName;
    /// <summary>
    /// The default survey. A stored setting with the CDS/ prefix replaces it with the part after
    /// the prefix.
    /// </summary>
    private string _survey = "P/DSS2/color";

    private List<ObservatoryDto> _skyAtlasObservatories = new();
    private List<EquipmentDto> _skyAtlasFilteredEquipment = new();
    private List<ClientLicenseDto> _skyAtlasClientLicenses = new();
    /// <summary>
    /// Holds the full loaded list. ApplySchedTargetFilters rebuilds the filtered list and its first
    /// page from it.
    /// </summary>
    private List<ScheduledTargetDto> _skyAtlasScheduledTargets = new();
    private List<ScheduledTargetDto> _filteredScheduledTargetsForSkyAtlas = new();
    private List<ScheduledTargetDto> _pagedScheduledTargetsForSkyAtlas = new();
    private string _schedTargetSearchText = string.Empty;
    private bool _schedTargetSortDescending;
    /// <summary>
    /// Every value of the sort enum, offered as the sort choices.
    /// </summary>
    private readonly List<SchedTargetSortField> _schedTargetSortOptions = Enum.GetValues<SchedTargetSortField>().ToList();
    /// <summary>
    /// The bookmark results now visible in the target search, which become the map markers. It
    /// starts empty so that markers can be set before any results arrive.
    /// </summary>
    private IReadOnlyList<TargetSearchResult> _visibleBookmarkResults = Array.Empty<TargetSearchResult>();

    /// <summary>
    /// Imaging possibilities per target id, then the ids being calculated now, then the ids whose
    /// full year is loaded. All three are cleared whenever the target list reloads.
    /// </summary>
    private readonly Dictionary<Guid, List<DailyImagingPossibility>> _skyAtlasImagingPossibilities = new();
    private readonly HashSet<Guid> _skyAtlasImagingLoading = new();
    private readonly HashSet<Guid> _skyAtlasImagingFullYear = new();

    #region Lifecycle

    protected override async Task OnInitializedAsync()
    {
        var settings = await SkyAtlasService.LoadSkyAtlasSettingsAsync();
        // A stored field of view is used only when it is positive. A missing or zero value falls
        // back to the parameter, so a stored 0 with the default parameter gives 3 degrees.
        currentFov = settings?.CurrentFovDegrees > 0 ? settings.CurrentFovDegrees : FieldOfViewDegrees;
        showGrid = ShowGrid || settings?.ShowGrid == true;
        showConstellations = ShowConstellations;
        if (!string.IsNullOrWhiteSpace(settings?.SelectedSurvey) && settings.SelectedSurvey.StartsWith("CDS/", StringComparison.OrdinalIgnoreCase))
        {
            // Only surveys stored with the CDS/ prefix are taken, without the prefix. Any other
            // stored survey leaves the default in place.
            _survey = settings.SelectedSurvey.Substring(4);
        }

        if (SessionMode)
        {
            // In session mode the stored field of view is ignored and the parameter's value is
            // used.
            currentFov = FieldOfViewDegrees;
        }

        if (CenterRa.HasValue && CenterDec.HasValue)
        {
            // The centre given by the host wins over stored settings and the address.
            _currentRA = CenterRa.Value;
            _currentDec = CenterDec.Value;
            // The field of view also resets to the parameter, so the host's centre opens at the
            // host's zoom rather than at a stored one.
            currentFov = FieldOfViewDegrees;
        }
        else if (TryReadCenterFromAddress(out var ra, out var dec))
        {
            _currentRA = ra;
            _currentDec = dec;
        }
        else if (settings != null)
        {
            // The last resort is the stored centre. With no settings at all, the centre keeps the
            // value its fields already hold.
            _currentRA = settings.CenterRa;
            _currentDec = settings.CenterDec;
        }

        // A target handed over by the page that navigated here is applied once the atlas is up.
        if (SessionData.PendingScheduledTarget != null && !SessionMode)
        {
            // The session's pending target is taken and cleared, so it is applied only once and
            // not again when another atlas initializes.
            _pendingScheduledTargetToApply = SessionData.PendingScheduledTarget;
            _pendingScheduledTargetPreserveCurrentView = false;
            SessionData.PendingScheduledTarget = null;
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Mount coordinates are checked against the last values, so a re-render that carries the
        // same position does not pull the view back while the user is panning.
        if (SessionMode && MountRaHours.HasValue && MountDec.HasValue &&
            (_lastMountRa != MountRaHours || _lastMountDec != MountDec))
        {
            _lastMountRa = MountRaHours;
            _lastMountDec = MountDec;
            // Converts hours to degrees: 5.5 h × 15 = 82.5°.
            _currentRA = MountRaHours.Value * 15d;
            _currentDec = MountDec.Value;
            // Before the viewer is ready only the stored centre changes; InitializeAtlasAsync
            // starts the viewer at that centre later.
            if (_atlasReady)
            {
                await GotoAsync(_currentRA, _currentDec, null);
            }
        }

        if (SessionMode && RotatorAngle != _lastRotatorAngle)
        {
            _lastRotatorAngle = RotatorAngle;
        }

        if (SessionMode && SessionEquipmentId != _lastSessionEquipmentId)
        {
            _lastSessionEquipmentId = SessionEquipmentId;
            // A new session equipment id becomes the selected equipment.
            _selectedEquipmentId = SessionEquipmentId;
        }

        if (SessionMode && SessionObservatoryId != _lastSessionObservatoryId)
        {
            _lastSessionObservatoryId = SessionObservatoryId;
            // Null when the id is not among the session's observatories; imaging calculations then
            // fall back to the session's selected observatory.
            _resolvedSessionObservatory = SessionData.Observatories?.FirstOrDefault(o => o.Id == SessionObservatoryId);
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Prevents the viewer from being started again after the component has been disposed.
        if (_isDisposed)
        {
            return;
        }

        // The first render creates the viewer's element. Later renders start the viewer only when
        // a failed start has requested a retry.
        if (firstRender || _pendingAladinInitializationRetry)
        {
            _pendingAladinInitializationRetry = false;
            await InitializeAtlasAsync();
        }
    }

    private bool TryReadCenterFromAddress(out double ra, out double dec)
    {
        ra = 0;
        dec = 0;
        // Reads the target name as a side effect, which sets the label whenever this runs. This
        // happens only when the host gave no centre.
        var uri = new Uri(NavigationManager.Uri);
        var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
        _targetName = query["name"];
        // The address carries right ascension in degrees, as the pages that link here write it.
        return double.TryParse(query["ra"], NumberStyles.Float, CultureInfo.InvariantCulture, out ra)
            && double.TryParse(query["dec"], NumberStyles.Float, CultureInfo.InvariantCulture, out dec);
    }

    /// <summary>
    /// Loads the viewer module and starts the viewer at the current centre; a failed start is
    /// tried again after the next render, at most <see cref="MaxAladinInitializationRetries"/> times.
    /// </summary>
    private async Task InitializeAtlasAsync()
    {
        try
        {
            // The module import and the .NET reference are created once and reused, so a retry
            // only repeats the viewer start.
            module ??= await JSRuntime.InvokeAsync<IJSObjectReference>("import", SkyAtlasModulePath);
            dotNetHelper ??= DotNetObjectReference.Create(this);
            // The module answers whether the viewer started. A false answer and a JavaScript error
            // both count as a failed start.
            _atlasReady = await module.InvokeAsync<bool>(
                "initializeSkyAtlas",
                _aladinDivId,
                new
                {
                    ra = _currentRA,
                    dec = _currentDec,
                    fov = currentFov,
                    showGrid,
                    showReticle = true,
                    survey = _survey,
                    liveCenter = EnableLiveCenterCoordinatesDuringInteraction
                },
                dotNetHelper);
        }
        catch (JSException ex)
        {
            Console.WriteLine($"Sky atlas could not start: {ex.Message}");
            _atlasReady = false;
        }

        if (!_atlasReady)
        {
            // A failed start re-renders with a retry pending, which OnAfterRenderAsync picks up.
            // Once the limit is reached, the error message is shown instead.
            if (_aladinInitializationRetryCount < MaxAladinInitializationRetries)
            {
                _aladinInitializationRetryCount++;
                _pendingAladinInitializationRetry = true;
                StateHasChanged();
            }
            else
            {
                showError = true;
                StateHasChanged();
            }

            return;
        }

        // A successful start resets the count, so a later restart through
        // EnsureJsAladinActiveAsync gets the full number of retries again.
        _aladinInitializationRetryCount = 0;
        showError = false;
        _atlasInteractiveReady = true;

        // A target queued before the viewer was ready is applied now. Applying it also draws the
        // overlays, which is why the plain overlay update runs only in the other branch.
        if (_pendingScheduledTargetToApply != null)
        {
            var pending = _pendingScheduledTargetToApply;
            // Cleared before applying, so the target is applied only once.
            _pendingScheduledTargetToApply = null;
            await ApplyScheduledTargetSettings(pending, _pendingScheduledTargetPreserveCurrentView);
        }
        else
        {
            await UpdateEquipmentOverlaysOnMap();
        }

        // Markers set while the viewer was not ready were skipped, so they are pushed now.
        await UpdateBookmarkMarkersAsync();
        await OnInteractiveReady.InvokeAsync();
        StateHasChanged();
    }

    public void Dispose()
    {
        // The flag stops later renders from restarting the viewer. Cancelling stops the pending
        // search and any running imaging calculations.
        _isDisposed = true;
        searchCts?.Cancel();
        _skyAtlasImagingLoadCts?.Cancel();
        // Disposing the .NET reference means the viewer can no longer call back into this
        // component.
        dotNetHelper?.Dispose();
    }

    async ValueTask IAsyncDisposable.DisposeAsync()
    {
        // The synchronous cleanup runs first, and then the viewer is destroyed and the module
        // released. A lost circuit makes those calls throw JSDisconnectedException, which is
        // ignored.
        Dispose();
        if (module != null)
        {
            try
            {
                await module.InvokeVoidAsync("destroySkyAtlas", _aladinDivId);
                await module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }
    }

    #endregion

    #region Markup

    /// <summary>
    /// Each sequence number stays tied to its position in the markup, so the renderer can match
    /// elements across renders whichever conditional blocks are shown.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", _isFullscreen
            ? "sky-atlas fixed inset-0 z-50 flex bg-slate-950"
            : Compact ? "sky-atlas sky-atlas--compact flex w-full" : "sky-atlas flex w-full");
        // No inline height is set in fullscreen or when Height is empty; in fullscreen the classes
        // size the atlas.
        __builder.AddAttribute(2, "style", string.IsNullOrWhiteSpace(Height) || _isFullscreen ? null : $"height: {Height};");

        if (ShouldShowSidePanel())
        {
            __builder.OpenElement(3, "aside");
            __builder.AddAttribute(4, "class", "sky-atlas__side-panel flex-shrink-0 min-h-0 border-r border-gray-200 dark:border-gray-700");
            // Invariant culture keeps a decimal point in the CSS width under any UI culture.
            __builder.AddAttribute(5, "style", $"width: {DefaultDesktopSidePanelWidthRem.ToString(CultureInfo.InvariantCulture)}rem;");
            __builder.AddContent(6, RenderSidePanel());
            __builder.CloseElement();
        }

        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "sky-atlas__viewer relative flex-1 min-h-0");
        // The name comes from the address's name query value.
        if (!string.IsNullOrWhiteSpace(_targetName))
        {
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "sky-atlas__target-name absolute left-3 top-3 z-10 text-sm font-semibold");
            __builder.AddContent(11, _targetName);
            __builder.CloseElement();
        }
        // Shown only after every start retry has failed.
        if (showError)
        {
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "sky-atlas__error absolute inset-x-3 top-12 z-10 text-sm text-amber-400");
            __builder.AddContent(14, L("SkyAtlasCouldNotBeLoaded"));
            __builder.CloseElement();
        }
        __builder.OpenElement(15, "button");
        __builder.AddAttribute(16, "type", "button");
        __builder.AddAttribute(17, "class", "sky-atlas__fullscreen absolute right-3 bottom-3 z-10 e-btn e-small");
        __builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFullscreenAsync));
        __builder.AddContent(19, _isFullscreen ? L("ExitFullscreen") : L("Fullscreen"));
        __builder.CloseElement();
        // The slew button appears only in session mode, and only when the host handles slew
        // requests.
        if (SessionMode && OnSlewRequested.HasDelegate)
        {
            __builder.OpenElement(24, "button");
            __builder.AddAttribute(25, "type", "button");
            __builder.AddAttribute(26, "class", "sky-atlas__slew absolute left-3 bottom-3 z-10 e-btn e-small e-primary");
            __builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestSlewToCenterAsync));
            __builder.AddContent(28, L("SlewToCenter"));
            __builder.CloseElement();
        }
        __builder.AddContent(29, RenderToolbarAndPanels());
        __builder.OpenElement(20, "div");
        __builder.AddAttribute(21, "id", _aladinDivId);
        __builder.AddAttribute(22, "class", "sky-atlas__aladin w-full h-full");
        __builder.AddAttribute(23, "style", "min-height: 300px;");
        // Keying the viewer element by its id keeps the renderer from replacing it, because the
        // JavaScript viewer lives inside that element.
        __builder.SetKey(_aladinDivId);
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.CloseElement();
    }

    private string L(string key) => localizer[key];

    /// <summary>
    /// Evaluated on each use against the session's current subscription.
    /// </summary>
    private bool CanUseAdvancedFeatures => SubscriptionFeatureAccess.CanUseSkyAtlasAdvancedFeatures(SessionData.CurrentUserSubscription);

    /// <summary>
    /// The side panel's tabs: the targets panel and the DSO search.
    /// </summary>
    private RenderFragment RenderSidePanel() => __builder =>
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "flex h-full min-h-0 flex-col");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "flex flex-shrink-0 gap-1 p-2 border-b border-gray-200 dark:border-gray-700");
        // Tab 0 shows the targets panel and tab 1 the DSO search. The labels are resource keys.
        foreach (var (index, label) in new[] { (0, "Targets"), (1, "DSOSearch") })
        {
            __builder.OpenElement(4, "button");
            __builder.AddAttribute(5, "type", "button");
            __builder.AddAttribute(6, "class", GetSkyAtlasTabClass(index));
            __builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _skyAtlasTabIndex = index));
            __builder.AddContent(8, L(label));
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.OpenElement(9, "div");
        __builder.AddAttribute(10, "class", "flex-1 min-h-0");
        // The search reference is captured separately for the side panel and for the popup,
        // because both can be rendered at once.
        __builder.AddContent(11, _skyAtlasTabIndex == 0
            ? RenderTargetsPanel()
            : RenderDsoSearch(search => _sidePanelDsoSearchComponent = search));
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>
    /// Both a click and the centre action move the view to the object. The details action opens the
    /// object's page.
    /// </summary>
    private RenderFragment RenderDsoSearch(Action<DeepSkyObjectsSearch> capture) => __builder =>
    {
        __builder.OpenComponent<DeepSkyObjectsSearch>(0);
        __builder.AddComponentParameter(1, "SkyAtlasIntegration", true);
        __builder.AddComponentParameter(2, "HideFilterSidebar", true);
        __builder.AddComponentParameter(3, "SingleColumnView", true);
        __builder.AddComponentParameter(4, "OnClickDSO", EventCallback.Factory.Create<DeepSkyObjectDto>(this, CenterInViewer));
        __builder.AddComponentParameter(5, "OnCenterDSO", EventCallback.Factory.Create<DeepSkyObjectDto>(this, CenterInViewer));
        __builder.AddComponentParameter(6, "OnDetailsDSO", EventCallback.Factory.Create<DeepSkyObjectDto>(this, ViewObjectDetails));
        __builder.AddComponentReferenceCapture(7, value => capture((DeepSkyObjectsSearch)value));
        __builder.CloseComponent();
    };

    /// <summary>
    /// The toolbar over the viewer that opens and closes the search popup and the layer panels,
    /// and the panels it opened.
    /// </summary>
    private RenderFragment RenderToolbarAndPanels() => __builder =>
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "sky-atlas__toolbar absolute left-3 top-10 z-20 flex flex-wrap gap-2");
        // Each toggle flips its own popup flag, and the click's callback re-renders.
        RenderToggle(__builder, 2, "search", "SearchDSO", _showSearchPopup, () => _showSearchPopup = !_showSearchPopup);
        RenderToggle(__builder, 3, "equipment", "EquipmentFov", _showEquipmentFovLayerPopup, () => _showEquipmentFovLayerPopup = !_showEquipmentFovLayerPopup);
        // This toggle is disabled without advanced features. Its panel also checks those features,
        // so a flag left set stays hidden after access is lost.
        RenderToggle(__builder, 4, "astrobin", "AstroBin", _showAstroBinLayerPopup, () => _showAstroBinLayerPopup = !_showAstroBinLayerPopup, !CanUseAdvancedFeatures);
        RenderToggle(__builder, 5, "position", "CurrentPosition", _showCurrentPositionPopup, () => _showCurrentPositionPopup = !_showCurrentPositionPopup);
        __builder.CloseElement();

        if (_showSearchPopup)
        {
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "sky-atlas__search-popup absolute inset-x-3 top-20 bottom-12 z-30 flex flex-col rounded-lg border border-gray-200 bg-white shadow-lg dark:border-gray-700 dark:bg-slate-900");
            __builder.AddContent(8, RenderDsoSearch(search => _popupDsoSearchComponent = search));
            __builder.CloseElement();
        }

        // When no layer panel is open, the layer container is not rendered at all.
        if (!_showEquipmentFovLayerPopup && !(_showAstroBinLayerPopup && CanUseAdvancedFeatures) && !_showCurrentPositionPopup)
        {
            return;
        }

        __builder.OpenElement(9, "div");
        __builder.AddAttribute(10, "class", "sky-atlas__layers absolute right-3 top-10 bottom-12 z-20 flex w-96 max-w-[90%] flex-col gap-2 overflow-y-auto rounded-lg border border-gray-200 bg-white/95 shadow-lg dark:border-gray-700 dark:bg-slate-900/95");
        if (_showEquipmentFovLayerPopup)
        {
            __builder.OpenComponent<EquipmentFovComponent>(11);
            // Only equipment marked as an overlay is handed to the editor, as a new list on each
            // render.
            __builder.AddComponentParameter(12, "EquipmentOverlays", (SessionData.Equipments ?? new List<EquipmentDto>()).Where(e => e.ShowAsOverlay).ToList());
            __builder.AddComponentParameter(13, "AllowPaidActions", CanUseAdvancedFeatures);
            // Add makes the equipment an overlay and visible. Remove clears both. Toggle keeps it
            // an overlay and flips only its visibility.
            __builder.AddComponentParameter(14, "OnAddEquipmentAsOverlay", EventCallback.Factory.Create<EquipmentDto>(this, e => SetEquipmentOverlayAsync(e, true, true)));
            __builder.AddComponentParameter(15, "OnRemoveEquipmentOverlay", EventCallback.Factory.Create<EquipmentDto>(this, e => SetEquipmentOverlayAsync(e, false, false)));
            __builder.AddComponentParameter(16, "OnToggleEquipmentOverlayVisibility", EventCallback.Factory.Create<EquipmentDto>(this, e => SetEquipmentOverlayAsync(e, true, !e.IsOverlayVisible)));
            __builder.AddComponentParameter(17, "OnUpdateEquipmentOverlaysOnMap", EventCallback.Factory.Create(this, UpdateEquipmentOverlaysOnMap));
            __builder.AddComponentParameter(18, "OnGetCurrentCoordinates", (Func<CoordinateData>)(() => new CoordinateData { Ra = _currentRA, Dec = _currentDec }));
            __builder.AddComponentParameter(19, "OnUpdateEquipmentAsync", EventCallback.Factory.Create<EquipmentDto>(this, UpdateEquipmentAsync));
            __builder.AddComponentParameter(20, "OnCopyEquipmentOverlay", EventCallback.Factory.Create<EquipmentDto>(this, CopyEquipmentOverlayAsync));
            __builder.AddComponentParameter(21, "OnRepositionEquipmentOverlay", EventCallback.Factory.Create<EquipmentDto>(this, _ => UpdateEquipmentOverlaysOnMap()));
            // The editor gives the field of view in arcminutes; dividing by 60 gives degrees, so
            // 90′ becomes 1.5°.
            __builder.AddComponentParameter(22, "OnGoToCoordinatesWithFov", EventCallback.Factory.Create<(double ra, double dec, double fovArcmin)>(this,
                target => GotoAsync(target.ra, target.dec, target.fovArcmin / 60d)));
            __builder.AddComponentParameter(23, "OnExportMosaicCSV", EventCallback.Factory.Create<EquipmentDto>(this, ExportMosaicCsvAsync));
            __builder.AddComponentReferenceCapture(24, value => EquipmentFovComponentRef = (EquipmentFovComponent)value);
            __builder.CloseComponent();
        }

        if (_showAstroBinLayerPopup && CanUseAdvancedFeatures)
        {
            __builder.OpenComponent<AstroBinLayerComponent>(25);
            __builder.AddComponentParameter(26, "AladinDivId", _aladinDivId);
            __builder.AddComponentParameter(27, "OnUpdateEquipmentOverlays", EventCallback.Factory.Create(this, UpdateEquipmentOverlaysOnMap));
            __builder.AddComponentReferenceCapture(28, value => _astroBinLayerComponent = (AstroBinLayerComponent)value);
            __builder.CloseComponent();
        }

        if (_showCurrentPositionPopup)
        {
            __builder.OpenComponent<CurrentPositionTimeComponent>(29);
            __builder.AddComponentParameter(30, "CurrentRA", _currentRA);
            __builder.AddComponentParameter(31, "CurrentDec", _currentDec);
            __builder.AddComponentParameter(32, "CurrentPosDSO", new DeepSkyObjectDto { Identifier = L("CurrentPosition"), RightAscension = _currentRA, Declination = _currentDec });
            __builder.AddComponentParameter(33, "CurrentPosChartRequest", SessionData.GetChartDataRequestDto());
            __builder.AddComponentParameter(34, "AllowPaidActions", CanUseAdvancedFeatures);
            // The coordinate editor gives right ascension in hours.
            __builder.AddComponentParameter(35, "OnPositionChanged", EventCallback.Factory.Create<(double RA, double Dec)>(this,
                position => GotoAsync(position.RA * 15d, position.Dec, null)));
            __builder.AddComponentReferenceCapture(36, value => currentPositionTimeComponent = (CurrentPositionTimeComponent)value);
            __builder.CloseComponent();
        }

        __builder.CloseElement();
    };

    private void RenderToggle(RenderTreeBuilder __builder, int sequence, string name, string label, bool active, Action toggle, bool disabled = false)
    {
        // A region gives the button its own sequence numbering, so each toggle can reuse 0 to 6
        // within one builder.
        __builder.OpenRegion(sequence);
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        __builder.AddAttribute(2, "class", $"sky-atlas__toggle sky-atlas__toggle--{name} e-btn e-small{(active ? " e-active" : string.Empty)}");
        __builder.AddAttribute(3, "disabled", disabled);
        // A disabled toggle shows the reason in its tooltip.
        __builder.AddAttribute(4, "title", disabled ? SubscriptionFeatureAccess.SkyAtlasAdvancedHint : null);
        __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggle));
        __builder.AddContent(6, L(label));
        __builder.CloseElement();
        __builder.CloseRegion();
    }

    #endregion

    #region Atlas position

    /// <summary>
    /// Called by the viewer when the view moves, with the centre in degrees. A field of view that
    /// is not positive leaves the stored one unchanged.
    /// </summary>
    [JSInvokable]
    public async Task OnAtlasCenterChanged(double ra, double dec, double fov)
    {
        _currentRA = ra;
        _currentDec = dec;
        if (fov > 0)
        {
            currentFov = fov;
        }

        // The host is told of the new centre before the overlays are redrawn.
        await OnCenterCoordinatesChanged.InvokeAsync((ra, dec));
        // Frames that are not locked follow the view, and so does the current-position panel.
        if (SessionData.Equipments?.Any(e => e.ShowAsOverlay && e.IsOverlayVisible && !e.IsPositionLocked) == true)
        {
            // Redrawing is skipped when every visible frame is locked, since none of them moves
            // with the view.
            await UpdateEquipmentOverlaysOnMap();
        }

        if (_showCurrentPositionPopup)
        {
            StateHasChanged();
        }
    }

    /// <summary>
    /// Stores the centre even when the viewer is not ready, so a later start opens there. A null
    /// field of view keeps the current zoom.
    /// </summary>
    private async Task GotoAsync(double raDegrees, double decDegrees, double? fovDegrees)
    {
        _currentRA = raDegrees;
        _currentDec = decDegrees;
        if (fovDegrees.HasValue)
        {
            currentFov = fovDegrees.Value;
        }

        if (module != null && _atlasReady)
        {
            await module.InvokeVoidAsync("gotoSkyAtlasPosition", _aladinDivId, raDegrees, decDegrees, fovDegrees);
        }
    }

    /// <summary>
    /// Centre of the view: right ascension in hours, declination in degrees.
    /// </summary>
    public async Task<(double RightAscension, double Declination)> GetCurrentCenterCoordinatesAsync()
    {
        if (module != null && _atlasReady)
        {
            // The viewer's live centre replaces the stored one only when it returns exactly two
            // numbers; otherwise the stored centre is used.
            var center = await module.InvokeAsync<double[]?>("getSkyAtlasCenter", _aladinDivId);
            if (center is { Length: 2 })
            {
                _currentRA = center[0];
                _currentDec = center[1];
            }
        }

        // Converts degrees to hours: 82.5° / 15 = 5.5 h.
        return (_currentRA / 15d, _currentDec);
    }

    /// <summary>
    /// Locked position of an equipment overlay (right ascension in hours, declination in degrees),
    /// or null when the overlay is unknown or follows the view.
    /// </summary>
    public Task<(double RightAscension, double Declination)?> GetEquipmentOverlayCoordinatesAsync(Guid equipmentId)
    {
        // The locked right ascension is stored in degrees and returned in hours.
        var equipment = SessionData.Equipments?.FirstOrDefault(e => e.Id == equipmentId);
        (double RightAscension, double Declination)? result = equipment is { IsPositionLocked: true }
            ? (equipment.LockedRA / 15d, equipment.LockedDec)
            : null;
        return Task.FromResult(result);
    }

    /// <summary>
    /// Asks the host to slew the mount to the centre of the view (right ascension in hours).
    /// </summary>
    private async Task RequestSlewToCenterAsync()
    {
        var (raHours, decDegrees) = await GetCurrentCenterCoordinatesAsync();
        await OnSlewRequested.InvokeAsync((raHours, decDegrees, false));
    }

    public async Task EnsureJsAladinActiveAsync()
    {
        // Starts the viewer when it is not running. This does not reset the retry count.
        if (!_atlasReady && !_isDisposed)
        {
            await InitializeAtlasAsync();
        }
    }

    public Task ToggleFullscreenAsync()
    {
        _isFullscreen = !_isFullscreen;
        StateHasChanged();
        return Task.CompletedTask;
    }

    #endregion

    #region Targets and overlays

    /// <summary>
    /// Shows a scheduled target on the atlas: its equipment frame is placed on the target with the
    /// target's position angle and mosaic, and the view moves to it unless the view is kept.
    /// </summary>
    public async Task ApplyScheduledTargetSettings(
        ScheduledTargetDto target,
        bool preserveCurrentView = false,
        bool centerOnTarget = true,
        bool refreshTargets = true,
        bool forceFramingSync = false)
    {
        if (target == null)
        {
            return;
        }

        _currentScheduledTarget = target;
        // Before the viewer is ready the target is queued, and only the latest queued target is
        // kept. forceFramingSync still updates the equipment's frame settings and the stored
        // centre now, even though nothing can be drawn yet.
        if (!_atlasReady && !forceFramingSync)
        {
            _pendingScheduledTargetToApply = target;
            _pendingScheduledTargetPreserveCurrentView = preserveCurrentView;
            return;
        }

        // Scheduled targets give right ascension in hours, while the frame and the view use
        // degrees.
        var raDegrees = target.RightAscension * 15d;
        var equipment = SessionData.Equipments?.FirstOrDefault(e => e.Id == target.EquipmentId);
        if (equipment != null)
        {
            // The target's equipment becomes a visible overlay locked on the target, so later
            // panning does not move it. A missing PA gives a rotation of 0.
            equipment.ShowAsOverlay = true;
            equipment.IsOverlayVisible = true;
            equipment.OverlayRotationDegrees = target.PA ?? 0;
            equipment.IsPositionLocked = true;
            equipment.LockedRA = raDegrees;
            equipment.LockedDec = target.Declination;
            equipment.EnableMosaic = target.IsMosaic;
            // Panel counts below 1 are raised to 1. A 1 × 1 mosaic then has a single panel and is
            // drawn as a plain frame.
            equipment.MosaicPanelsX = Math.Max(1, target.MosaicPanelsX);
            equipment.MosaicPanelsY = Math.Max(1, target.MosaicPanelsY);
            equipment.MosaicOverlapPercent = target.MosaicOverlapPercent;
            equipment.MosaicUseRotator = target.MosaicUseRotator;
            _selectedEquipmentId = equipment.Id;
        }

        // Either flag keeps the view where it is; the frame is still placed on the target.
        if (!preserveCurrentView && centerOnTarget)
        {
            await GotoAsync(raDegrees, target.Declination, null);
        }

        // The list is re-filtered only while it is shown, because the filters read the loaded
        // targets.
        if (refreshTargets && _showScheduledTargets)
        {
            ApplySchedTargetFilters();
        }

        await UpdateEquipmentOverlaysOnMap();
        StateHasChanged();
    }

    /// <summary>
    /// Draws the frames of the equipment shown as overlays; locked frames stay at their position.
    /// </summary>
    public async Task UpdateEquipmentOverlaysOnMap()
    {
        if (module == null || !_atlasReady)
        {
            return;
        }

        // Works on a new list on every call. Mosaics with more than one panel are split off and
        // drawn as panels, and the rest go through the overlay service.
        var equipment = (SessionData.Equipments ?? new List<EquipmentDto>()).Where(e => e.ShowAsOverlay && e.IsOverlayVisible).ToList();
        var mosaics = equipment.Where(e => e.EnableMosaic && e.MosaicPanelsX * e.MosaicPanelsY > 1).ToList();
        var overlays = FovOverlayService.PrepareEquipmentOverlaysForJavaScript(equipment.Except(mosaics).ToList()).ToList();
        // Locked frames get a fixed position keyed by equipment id. Frames without an entry are
        // the ones that follow the view.
        var positions = equipment
            .Where(e => e.IsPositionLocked)
            .ToDictionary(e => e.Id.ToString(), e => new[] { e.LockedRA, e.LockedDec });

        // A mosaic is drawn as its panels, each a frame at its own centre and rotation.
        foreach (var mosaic in mosaics)
        {
            var fov = mosaic.CalculateEquipmentFOV();
            var panels = await CalculateMosaicPanelsAsync(mosaic);
            foreach (var panel in panels)
            {
                // A panel's id appends its index to the equipment id, so the panels of one mosaic
                // get distinct keys in the same position map.
                var id = $"{mosaic.Id}-{panel.Index}";
                // Every panel shares the equipment's frame size and colour and is always visible;
                // only its centre and rotation differ.
                overlays.Add(new { id, width = fov.Width, height = fov.Height, color = mosaic.OverlayColor, isVisible = true, rotation = panel.Rotation });
                positions[id] = new[] { panel.Ra, panel.Dec };
            }

            if (EquipmentFovComponentRef != null)
            {
                // The editor's panel list is numbered from 1, while the module's indexes start at
                // 0.
                await EquipmentFovComponentRef.UpdateMosaicPanelsData(panels.Select(p => new EquipmentFovComponent.MosaicPanelInfo
                {
                    PanelNumber = p.Index + 1, RA = p.Ra, Dec = p.Dec, PA = p.Rotation
                }).ToList(), mosaic.Id);
            }
        }

        await module.InvokeAsync<int>("setSkyAtlasEquipmentOverlays", _aladinDivId, overlays, positions);
    }

    /// <summary>
    /// A mosaic panel as calculateMosaicPanels (app.js) answers it: centre and rotation in degrees.
    /// </summary>
    private sealed record MosaicPanel(int Index, double Ra, double Dec, double Rotation);

    /// <summary>
    /// The panels of a mosaic frame, at its locked position or else at the view's centre.
    /// </summary>
    private async Task<List<MosaicPanel>> CalculateMosaicPanelsAsync(EquipmentDto mosaic)
    {
        var fov = mosaic.CalculateEquipmentFOV();
        // An unlocked mosaic is centred on the view. The rotation passed is the overlay rotation
        // plus the camera's sky position angle, so 30° + 10° gives 40°.
        return await JSRuntime.InvokeAsync<List<MosaicPanel>>("calculateMosaicPanels",
            mosaic.IsPositionLocked ? mosaic.LockedRA : _currentRA, mosaic.IsPositionLocked ? mosaic.LockedDec : _currentDec,
            fov.Width, fov.Height, mosaic.MosaicPanelsX, mosaic.MosaicPanelsY, mosaic.MosaicOverlapPercent,
            mosaic.OverlayRotationDegrees + mosaic.Camera.SkyPA, mosaic.MosaicUseRotator);
    }

    /// <summary>
    /// The frame editor's "Export CSV": the edited frame's panels, as the map draws them, written
    /// as the mosaic panel list's CSV.
    /// </summary>
    private async Task ExportMosaicCsvAsync(EquipmentDto equipment)
    {
        var panels = await CalculateMosaicPanelsAsync(equipment);
        // Uses the same panel calculation as the map, so the CSV matches what is drawn. Panels are
        // numbered from 1.
        await SimpleMosaicPanelList.ExportToCSV(JSRuntime, panels.Select(p => new SimpleMosaicPanelList.MosaicPanelInfo
        {
            PanelNumber = p.Index + 1, RA = p.Ra, Dec = p.Dec, PA = p.Rotation
        }).ToList(), equipment.MosaicPanelsX, SessionData.CurrentCoordinateFormat, null, equipment.NameOfEquipment);
    }

    private Task SetEquipmentOverlayAsync(EquipmentDto equipment, bool showAsOverlay, bool visible)
    {
        equipment.ShowAsOverlay = showAsOverlay;
        equipment.IsOverlayVisible = visible;
        return UpdateEquipmentOverlaysOnMap();
    }

    /// <summary>
    /// A copied frame joins the session's equipment, which the map draws from.
    /// </summary>
    private Task CopyEquipmentOverlayAsync(EquipmentDto copy)
    {
        (SessionData.Equipments ??= new List<EquipmentDto>()).Add(copy);
        return UpdateEquipmentOverlaysOnMap();
    }

    private async Task UpdateEquipmentAsync(EquipmentDto equipment)
    {
        try
        {
            // Errors are only logged, so the caller sees no failure.
            await EquipmentApiService.UpdateEquipmentAsync(equipment);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error saving the equipment of a sky atlas frame: {ex.Message}");
        }
    }

    private async Task CenterInViewer(DeepSkyObjectDto dso)
    {
        if (dso == null)
        {
            return;
        }

        selectedObject = dso;
        // A DSO's right ascension is already in degrees here, unlike that of a scheduled target.
        await GotoAsync(dso.RightAscension, dso.Declination, null);
        // The host is notified after the view has moved.
        await OnObjectSelected.InvokeAsync(dso);
    }

    private void ViewObjectDetails(DeepSkyObjectDto dso)
    {
        if (dso != null)
        {
            NavigationManager.NavigateTo($"/object/{dso.Id}");
        }
    }

    /// <summary>
    /// Moves the view to a saved target (right ascension in hours).
    /// </summary>
    private async Task ApplyTargetSettings(TargetSearchResult target)
    {
        if (target == null)
        {
            return;
        }

        _activeAtlasBrowseBookmark = target;
        // Saved targets store hours, so the value is multiplied by 15 for the view.
        await GotoAsync(target.RightAscension * 15d, target.Declination, null);
        // Redrawing lets unlocked frames follow the new centre.
        await UpdateEquipmentOverlaysOnMap();
    }

    // TargetSearch reports the new page's results just before the page change.
    private Task HandleBookmarkPaginationChanged() => UpdateBookmarkMarkersAsync();

    private async Task HandleBookmarkVisibleResultsChanged(IReadOnlyList<TargetSearchResult> results)
    {
        // A null list clears the markers.
        _visibleBookmarkResults = results ?? Array.Empty<TargetSearchResult>();
        await UpdateBookmarkMarkersAsync();
    }

    private async Task UpdateBookmarkMarkersAsync()
    {
        if (module == null || !_atlasReady)
        {
            return;
        }

        // Each marker's right ascension goes to the viewer in degrees.
        var markers = _visibleBookmarkResults
            .Select(r => new { name = r.Name, ra = r.RightAscension * 15d, dec = r.Declination })
            .ToArray();
        await module.InvokeVoidAsync("setSkyAtlasMarkers", _aladinDivId, markers);
    }

    #endregion

    #region Scheduled targets panel

    private async Task OnTargetModeChanged(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
    {
        _showScheduledTargets = args.Checked;
        // Targets load the first time the list is shown. An empty list loads again each time it is
        // shown.
        if (_showScheduledTargets && _skyAtlasScheduledTargets.Count == 0)
        {
            await LoadScheduledTargetsAsync();
        }
    }

    private async Task RefreshScheduledTargetsAsync()
    {
        await LoadScheduledTargetsAsync();
    }

    private async Task LoadScheduledTargetsAsync()
    {
        // The flag is rendered before the awaits, so the loading state is visible during the load.
        _loadingScheduledTargets = true;
        StateHasChanged();
        try
        {
            // Observatories and licenses load once per component. The session's observatories are
            // used when the session has them.
            if (_skyAtlasObservatories.Count == 0)
            {
                _skyAtlasObservatories = SessionData.Observatories?.ToList()
                    ?? (await ObservatoryApiService.GetUserObservatoriesAsync()).ToList();
            }

            if (_skyAtlasClientLicenses.Count == 0)
            {
                _skyAtlasClientLicenses = await ClientLicenseApiService.GetLicensesAsync() ?? new List<ClientLicenseDto>();
            }

            _skyAtlasScheduledTargets = await ScheduledTargetApiService.GetScheduledTargetsAsync() ?? new List<ScheduledTargetDto>();
            // A new target list invalidates running imaging calculations. The old token is
            // cancelled, a new one is created, and the version is bumped so late results are
            // dropped; the per-target caches are then cleared.
            _skyAtlasImagingLoadCts?.Cancel();
            _skyAtlasImagingLoadCts = new CancellationTokenSource();
            _skyAtlasImagingLoadVersion++;
            _skyAtlasImagingPossibilities.Clear();
            _skyAtlasImagingLoading.Clear();
            _skyAtlasImagingFullYear.Clear();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading scheduled targets for the sky atlas: {ex.Message}");
            // On failure the list is emptied. The filtering below still runs, so the panel shows
            // no targets.
            _skyAtlasScheduledTargets = new List<ScheduledTargetDto>();
        }
        finally
        {
            _loadingScheduledTargets = false;
        }

        UpdateFilteredEquipment();
        ApplySchedTargetFilters();
        StateHasChanged();
    }

    private void UpdateFilteredEquipment()
    {
        // With an observatory filter, only that observatory's equipment is offered; otherwise all
        // of the session's equipment is.
        _skyAtlasFilteredEquipment = _schedTargetObservatoryFilter.HasValue
            ? EquipmentFilterContextHelper.ResolveObservatoryContextEquipment(SessionData, _schedTargetObservatoryFilter).ToList()
            : (SessionData.Equipments ?? new List<EquipmentDto>()).ToList();
    }

    private void OnSchedTargetObservatoryFilterChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, ObservatoryDto> args)
    {
        _schedTargetObservatoryFilter = args.Value;
        UpdateFilteredEquipment();
        // An equipment filter that lies outside the new observatory's equipment is cleared, so the
        // two filters cannot combine into an empty list.
        if (_schedTargetEquipmentFilter.HasValue && _skyAtlasFilteredEquipment.All(e => e.Id != _schedTargetEquipmentFilter))
        {
            _schedTargetEquipmentFilter = null;
        }

        ApplySchedTargetFilters();
    }

    private void OnSchedTargetEquipmentFilterChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, EquipmentDto> args)
    {
        _schedTargetEquipmentFilter = args.Value;
        ApplySchedTargetFilters();
    }

    private void OnSchedTargetClientFilterChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, ClientLicenseDto> args)
    {
        _schedTargetClientFilter = args.Value;
        ApplySchedTargetFilters();
    }

    private void OnSchedTargetSearchInput(InputEventArgs args)
    {
        // A null input counts as empty text, which turns the name filter off.
        _schedTargetSearchText = args.Value ?? string.Empty;
        ApplySchedTargetFilters();
    }

    private void OnSchedTargetSortChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<SchedTargetSortField, SchedTargetSortField> args)
    {
        _schedTargetSortField = args.Value;
        ApplySchedTargetFilters();
    }

    private void ToggleSchedTargetSortDirection()
    {
        _schedTargetSortDescending = !_schedTargetSortDescending;
        ApplySchedTargetFilters();
    }

    private string GetSchedTargetSortDirectionClass() =>
        _schedTargetSortDescending ? "e-outline e-small e-active" : "e-outline e-small";

    private string GetSchedTargetSortDirectionIcon() =>
        _schedTargetSortDescending ? "e-icons e-sort-descending" : "e-icons e-sort-ascending";

    private string GetSchedTargetSortDisplayName(SchedTargetSortField field) => field switch
    {
        SchedTargetSortField.Target => L("SortByTarget"),
        SchedTargetSortField.Catalog => L("SortByCatalog"),
        SchedTargetSortField.Date => L("SortByDate"),
        SchedTargetSortField.Imaging => L("SortByImaging"),
        _ => L("SortNone")
    };

    /// <summary>
    /// Filters the loaded targets by observatory, equipment, client (its observatory and equipment)
    /// and name, sorts them and keeps the first page.
    /// </summary>
    private void ApplySchedTargetFilters()
    {
        // Every active filter narrows the same query, so they all have to match.
        IEnumerable<ScheduledTargetDto> query = _skyAtlasScheduledTargets;
        if (_schedTargetObservatoryFilter.HasValue)
        {
            query = query.Where(t => t.ObservatoryId == _schedTargetObservatoryFilter.Value);
        }

        if (_schedTargetEquipmentFilter.HasValue)
        {
            query = query.Where(t => t.EquipmentId == _schedTargetEquipmentFilter.Value);
        }

        // A client id with no loaded license filters nothing.
        var client = _schedTargetClientFilter.HasValue
            ? _skyAtlasClientLicenses.FirstOrDefault(c => c.Id == _schedTargetClientFilter.Value)
            : null;
        if (client != null)
        {
            // A client without an observatory or without equipment does not restrict by that
            // field.
            query = query.Where(t =>
                (!client.ObservatoryId.HasValue || t.ObservatoryId == client.ObservatoryId.Value) &&
                (!client.EquipmentId.HasValue || t.EquipmentId == client.EquipmentId.Value));
        }

        if (!string.IsNullOrWhiteSpace(_schedTargetSearchText))
        {
            // The trimmed text is matched case-insensitively against the name or the object type.
            // A null field never matches.
            var text = _schedTargetSearchText.Trim();
            query = query.Where(t =>
                (t.Name?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (t.ObjectType?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false));
        }

        // Null keys sort as empty text or the earliest date, so they come first in ascending
        // order. With no sort field the loaded order is kept.
        query = _schedTargetSortField switch
        {
            SchedTargetSortField.Target => Sort(query, t => t.Name ?? string.Empty),
            SchedTargetSortField.Catalog => Sort(query, t => t.ObjectType ?? string.Empty),
            SchedTargetSortField.Date => Sort(query, t => t.CreatedAt ?? DateTime.MinValue),
            SchedTargetSortField.Imaging => Sort(query, t => t.CompletionPercentage),
            _ => query
        };

        _filteredScheduledTargetsForSkyAtlas = query.ToList();
        // Only the first SkyAtlasBrowsePageSize filtered targets are kept for display.
        _pagedScheduledTargetsForSkyAtlas = _filteredScheduledTargetsForSkyAtlas.Take(SkyAtlasBrowsePageSize).ToList();
    }

    /// <summary>
    /// The direction comes from the panel's toggle.
    /// </summary>
    private IEnumerable<ScheduledTargetDto> Sort<TKey>(IEnumerable<ScheduledTargetDto> query, Func<ScheduledTargetDto, TKey> key) =>
        _schedTargetSortDescending ? query.OrderByDescending(key) : query.OrderBy(key);

    private async Task HandleSchedTargetViewInSkyAtlas(ScheduledTargetDto target)
    {
        // refreshTargets is false, so the list and its filters stay as they are while the clicked
        // target is shown.
        await ApplyScheduledTargetSettings(target, preserveCurrentView: false, centerOnTarget: true, refreshTargets: false);
    }

    private async Task HandleSkyAtlasImagingDateSelected((ScheduledTargetDto Target, DateTime Date) selection)
    {
        await ApplyScheduledTargetSettings(selection.Target, preserveCurrentView: false, centerOnTarget: true, refreshTargets: false);
    }

    #endregion

    #region Imaging possibilities of the listed targets

    private Func<ScheduledTargetDto, DeepSkyObjectDto?> GetSkyAtlasDsoForTargetFunc => BuildDeepSkyObjectFromTarget;

    /// <summary>
    /// Returns null when the target has not been calculated yet.
    /// </summary>
    private Func<ScheduledTargetDto, List<DailyImagingPossibility>?> GetSkyAtlasImagingPossibilitiesForTargetFunc =>
        target => _skyAtlasImagingPossibilities.TryGetValue(target.Id, out var possibilities) ? possibilities : null;

    private Func<Guid, bool> IsSkyAtlasImagingPossibilitiesLoadingFunc => _skyAtlasImagingLoading.Contains;

    /// <summary>
    /// The full-year button appears only after a first result, before the full year is loaded, and
    /// while no calculation is running.
    /// </summary>
    private Func<Guid, bool> ShouldShowSkyAtlasLoadFullYearButtonFunc =>
        id => _skyAtlasImagingPossibilities.ContainsKey(id) && !_skyAtlasImagingFullYear.Contains(id) && !_skyAtlasImagingLoading.Contains(id);

    /// <summary>
    /// Converts the target's hours to degrees for the DSO, so 5.5 h becomes 82.5°.
    /// </summary>
    private static DeepSkyObjectDto BuildDeepSkyObjectFromTarget(ScheduledTargetDto target) => new()
    {
        Id = target.Id,
        Identifier = target.Name,
        RightAscension = target.RightAscension * 15d,
        Declination = target.Declination
    };

    /// <summary>
    /// Moon avoidance profiles of the target's filters, keyed by filter name.
    /// </summary>
    private Dictionary<string, MoonAvoidanceProfileDto> GetSkyAtlasChartFilterProfilesForTargetFunc(ScheduledTargetDto target)
    {
        // A missing or empty filter list takes every filter that has a profile. The keys are
        // compared case-insensitively.
        return SessionData.FilterMoonAvoidanceProfiles
            .Where(a => a.Value?.MoonAvoidanceProfile != null &&
                        (target.RelevantFilters == null || target.RelevantFilters.Count == 0 || target.RelevantFilters.Contains(a.Key)))
            .ToDictionary(a => a.Key.ToString(), a => a.Value.MoonAvoidanceProfile!, StringComparer.OrdinalIgnoreCase);
    }

    private Task HandleSkyAtlasLoadInitialImaging(Guid targetId) => LoadSkyAtlasImagingAsync(targetId, fullYear: false);

    private Task HandleSkyAtlasLoadFullYear(Guid targetId) => LoadSkyAtlasImagingAsync(targetId, fullYear: true);

    /// <summary>
    /// Calculates the imaging possibilities of a listed target at the selected observatory: the
    /// current month first, the year from this month on request.
    /// </summary>
    private async Task LoadSkyAtlasImagingAsync(Guid targetId, bool fullYear)
    {
        var target = _skyAtlasScheduledTargets.FirstOrDefault(t => t.Id == targetId);
        var observatory = _resolvedSessionObservatory ?? SessionData.SelectedObservatory;
        // Add fails when this target is already being calculated, so a second click starts
        // nothing. Without a target or an observatory nothing is calculated.
        if (target == null || observatory == null || !_skyAtlasImagingLoading.Add(targetId))
        {
            return;
        }

        // The version and token are captured before awaiting, so a list reload in between can be
        // detected.
        var version = _skyAtlasImagingLoadVersion;
        var token = _skyAtlasImagingLoadCts?.Token ?? CancellationToken.None;
        StateHasChanged();
        try
        {
            // The range starts on the 1st of the current month. It spans one month, or twelve for
            // the full year, so starting from 1 March it ends on 1 April or on 1 March of the next
            // year.
            var start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            var end = fullYear ? start.AddYears(1) : start.AddMonths(1);
            var possibilities = await ImagingPossibilitiesExecutionService.CalculateAsync(
                new ImagingPossibilitiesCalculationRequest(
                    BuildDeepSkyObjectFromTarget(target),
                    observatory,
                    start,
                    end,
                    SessionData.FilterMoonAvoidanceProfiles,
                    SessionData.AvailableMoonAvoidanceProfiles ?? new List<MoonAvoidanceProfileDto>(),
                    GetSkyAtlasChartFilterProfilesForTargetFunc(target)),
                token);
            // Results of a calculation started before the list reloaded are dropped.
            if (version == _skyAtlasImagingLoadVersion)
            {
                _skyAtlasImagingPossibilities[targetId] = possibilities;
                if (fullYear)
                {
                    _skyAtlasImagingFullYear.Add(targetId);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error calculating imaging possibilities for target {targetId}: {ex.Message}");
            // A failed calculation stores an empty list, so the target shows as calculated with no
            // possibilities instead of loading indefinitely.
            _skyAtlasImagingPossibilities[targetId] = new List<DailyImagingPossibility>();
        }
        finally
        {
            // Always released, including on cancellation, so the target can be calculated again.
            _skyAtlasImagingLoading.Remove(targetId);
            await InvokeAsync(StateHasChanged);
        }
    }

    #endregion
}
