/*
 * Shows one deep-sky object, which can come from a host-supplied DTO, a target held in the
 * session, an id string, or raw RA/Dec coordinates. It loads the object's details and
 * altitude-chart window, then starts background loads and a one-minute position timer.
 * OnInitializedAsync subscribes to session and layout events and then runs InitializeComponent.
 * OnParametersSetAsync runs InitializeComponent again only when the object's identity changes,
 * which it tracks through ObjectId_Prev, RA_Prev and Dec_Prev. Mobile renders skeletons first and
 * loads details and UI state in the background, while desktop loads UI state before its first full
 * render. Session observatory and date events reset and reload the data that depends on them.
 */
using System.Collections.Concurrent;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Astronomy.Interfaces;
using Blazor.Services.Api.DSO.Interfaces;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;
using Shared.Services.Astronomy.Interfaces;
using Syncfusion.Blazor.Schedule;

namespace Blazor.UI.RCL.Components.DeepSkyObjects;

public partial class DeepSkyObjectDetailCore : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Id string that ObjectGuid parses; when non-empty, InitializeComponent loads the object by id
    /// and ignores RightAscension and Declination.
    /// </summary>
    [Parameter] 
    public string? ObjectId { get; set; }

    // Optional parameters for RA/DEC coordinates
    [Parameter] 
    public double? RightAscension { get; set; }

    [Parameter] 
    public double? Declination { get; set; }

    [Parameter] 
    public EventCallback<DeepSkyObjectDto?> OnObjectLoaded { get; set; }

    [Parameter] public DeepSkyObjectDto? OverwriteDSO { get; set; }

    /// <summary>
    /// Empty or null ObjectId gives Guid.Empty, while non-empty text that is not a Guid makes
    /// Guid.Parse throw a FormatException.
    /// </summary>
    public Guid ObjectGuid 
    { 
        get 
        { 
            return !string.IsNullOrEmpty(ObjectId) ? Guid.Parse(ObjectId) : Guid.Empty; 
        }
    }
    
    /// <summary>
    /// Last object identity this component acted on, set from ObjectId or from OverwriteDSO.Id as a
    /// string; OnParametersSetAsync compares against it to decide whether to reinitialize.
    /// </summary>
    public string? ObjectId_Prev { get; set; } = null;
    /// <summary>
    /// Both start at -1, so the first coordinate pair triggers initialization unless both values
    /// are exactly -1.
    /// </summary>
    public double RA_Prev { get; set; } = -1;
    public double Dec_Prev { get; set; } = -1; 

    private IEnumerable<ObjectNameDto>? alternativeNames => deepSkyObjectDetail?.DSO.Names;

    /// <summary>
    /// Mobile platforms load heavy cards only when asked, and in the browser imaging possibilities
    /// are likewise loaded only on request.
    /// </summary>
    private bool UseManualHeavyCardLoading => _isMobilePlatform;
    private bool UseManualImagingLoad => OperatingSystem.IsBrowser();

    /// <summary>
    /// Each feature flag is read fresh from the current user's subscription, so a subscription
    /// change takes effect on the next evaluation.
    /// </summary>
    private bool CanUseDetailTargetActions =>
        Blazor.UI.RCL.Services.SubscriptionFeatureAccess.CanUseTargets(SessionData.CurrentUserSubscription);
    private bool CanUseDetailImagingPossibilities =>
        Blazor.UI.RCL.Services.SubscriptionFeatureAccess.CanUseImagingPossibilities(SessionData.CurrentUserSubscription);
    private bool CanUseDetailObservationNotes =>
        Blazor.UI.RCL.Services.SubscriptionFeatureAccess.CanUseObservationNotes(SessionData.CurrentUserSubscription);
    private bool CanUseDetailBookmarks =>
        Blazor.UI.RCL.Services.SubscriptionFeatureAccess.CanUseBookmarks(SessionData.CurrentUserSubscription);

    /// <summary>
    /// The add button stays visible without target access; only its tooltip text changes.
    /// </summary>
    private string GetHeaderAddTooltip()
    {
        if (!CanUseDetailTargetActions)
        {
            return "This action is part of the paid plan.";
        }

        return "Add to bookmarks or scheduler";
    }

    private bool UseManualNearbyLoad => UseManualHeavyCardLoading;

    /// <summary>
    /// ObjectId_Prev is seeded before anything else so the OnParametersSetAsync pass that follows
    /// can tell whether the id has changed.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        ObjectId_Prev = ObjectId;
        _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();

        // Marks the document body while the detail view is active, so page-level styling can react
        // to it.
        await JSRuntime.InvokeVoidAsync("document.body.classList.add", "dso-detail-active");

        // These handlers are async void, so exceptions they throw are not awaited by the session
        // service that raises the events.
        SessionData.OnObservatoryChanged += OnObservatoryChanged;
        SessionData.OnDateChanged += OnDateChanged;
        SessionData.OnObservatoryOrDateChanged += OnObservatoryOrDateChanged;
        PageCardLayoutService.LayoutChanged += OnPageCardLayoutChanged;

        await SetupResizeListener();

        // Fast-path: if the host already has the DSO loaded, use it directly
        // instead of waiting for the API lookup.
        var preloadedDso = OverwriteDSO ?? SessionData.CurrentTargetDso;
        // A preloaded object skips the API lookup; the session's CurrentTargetDso is cleared
        // afterwards, so it is used only once.
        if (preloadedDso is not null)
        {
            ObjectId_Prev = preloadedDso.Id.ToString();
            deepSkyObject = preloadedDso;
            if (SessionData.CurrentTargetDso is not null)
                SessionData.CurrentTargetDso = null;
            if (OnObjectLoaded.HasDelegate)
                await OnObjectLoaded.InvokeAsync(deepSkyObject);
        }

        // Moon-avoidance assignments and the equipment context are set before InitializeComponent,
        // because the loads it starts read them.
        await EnsureMoonAvoidanceAssignmentsLoadedAsync();
        SyncSelectedEquipmentContext();
        await InitializeComponent();
    }
    
    /// <summary>
    /// The branches are checked in priority order: a new OverwriteDSO, then an id change when there
    /// is no overwrite, then coordinates only when there is neither an id nor an overwrite. For
    /// example, ObjectId going from null to a Guid string with no overwrite hits the second branch.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Handle OverwriteDSO changes
        if (OverwriteDSO != null && ObjectId_Prev != OverwriteDSO.Id.ToString())
        {
            // When OverwriteDSO changes, update the displayed object
            deepSkyObject = OverwriteDSO;
            ObjectId_Prev = OverwriteDSO.Id.ToString();
            
            // Notify parent about the new object if parameter is set
            if (OnObjectLoaded.HasDelegate)
                await OnObjectLoaded.InvokeAsync(deepSkyObject);
            
            // Re-initialize component with the new object
            await InitializeComponent();
        }
        else if (OverwriteDSO == null && ObjectId != ObjectId_Prev)
        {
            // Records the new id first, so a further parameter pass with the same id does not
            // trigger another reload.
            ObjectId_Prev = ObjectId;
            await InitializeComponent();
        }
        else if (string.IsNullOrEmpty(ObjectId) && OverwriteDSO == null)
        {
            // Only handle RA/DEC if we don't have an ObjectId and no OverwriteDSO
            if (RightAscension.HasValue && Declination.HasValue && 
                (RightAscension.Value != RA_Prev || Declination.Value != Dec_Prev))
            {
                // Stores the coordinates just handled; for example, a second pass with the same RA
                // 5.5 and Dec -5.4 does nothing.
                RA_Prev = RightAscension.Value;
                Dec_Prev = Declination.Value;
                await InitializeComponent();
            }
        }

    }

    /// <summary>
    /// Reinterprets a DateTime as observatory wall-clock time without shifting its numeric
    /// value, so chart start/end times are sent to the API as Unspecified.
    /// </summary>
    private static DateTime ToWallClockUnspecified(DateTime value)
        => DateTime.SpecifyKind(value, DateTimeKind.Unspecified);

    /// <summary>
    /// Nullable overload: null stays null, and a value only has its Kind replaced.
    /// </summary>
    private static DateTime? ToWallClockUnspecified(DateTime? value)
        => value.HasValue ? DateTime.SpecifyKind(value.Value, DateTimeKind.Unspecified) : (DateTime?)null;

    /// <summary>
    /// Clears the previous object's imaging, nearby and opposition state before loading, so stale
    /// data from another object never shows.
    /// </summary>
    private async Task InitializeComponent()
    {
        SyncSelectedEquipmentContext();
        ResetImagingPossibilitiesState();
        ResetOppositionDateState();

        // Initialize card definitions early; layout load follows user settings and should settle quickly.
        InitializeCardDefinitions();
        BuildCardContents();

        // Initialize chart time. All chart-related DateTimes are stored Unspecified
        // (see ToWallClockUnspecified) so they are not shifted when sent to the API.
        if (SessionData.CurrentAstronomicalData != null)
        {
            var observingDate = SessionData.CurrentAstronomicalData.Date.Date;
            var desiredStart = ToWallClockUnspecified(observingDate.AddHours(16));
            var desiredEnd = ToWallClockUnspecified(observingDate.AddHours(34));

            if (!_chartStartTime.HasValue || _chartStartTime.Value.Date != observingDate || !_chartStartTime.HasValue)
            {
                _chartStartTime = desiredStart;
                _chartEndTime = desiredEnd;
            }
        }
        
        // Load data based on the provided parameters
        if (!string.IsNullOrEmpty(ObjectId))
        {
            if (ShouldUseDeferredMobileDetailLoad())
            {
                await LoadObjectSummaryAsync();
            }
            else
            {
                await LoadObjectDetails();
            }
        }
        else if (deepSkyObject != null)
        {
            // If we have a target DSO but no ObjectId, load chart data directly
            await LoadChartDataForTargetDso();
        }
        else if (RightAscension.HasValue && Declination.HasValue)
        {
            await CreateDummyObjectFromCoordinates();
        }

        if (deepSkyObject is not null)
        {
            await EnsureOppositionDateAsync();
        }
        
        if (_isMobilePlatform)
        {
            // Mobile: render the layout state first; the UI state and the heavy
            // loads follow in the background once the first render lands.
            await InvokeAsync(StateHasChanged);
            _ = InvokeAsync(LoadDeferredUiStateAsync);
        }
        else
        {
            await LoadInitialUiStateAsync();
            await InvokeAsync(StateHasChanged);
            StartDeferredSecondaryLoads();
        }
        
        // Start position updates LAST - allow chart/card render to paint before long-running async work
        StartPositionUpdates();
    }

    /// <summary>
    /// True only on mobile, with an id and no object yet, which means the summary fast path is
    /// needed.
    /// </summary>
    private bool ShouldUseDeferredMobileDetailLoad()
        => _isMobilePlatform && !string.IsNullOrEmpty(ObjectId) && deepSkyObject is null;

    /// <summary>
    /// Runs the four settings loads at once; if one throws, the awaited Task.WhenAll throws too and
    /// the error goes to the caller.
    /// </summary>
    private async Task LoadInitialUiStateAsync()
    {
        await Task.WhenAll(
            LoadCardVisibilitySettings(),
            LoadCustomViews(),
            LoadCardLayout(),
            LoadPresentationModePreferenceAsync()
        );
    }

    /// <summary>
    /// Started fire-and-forget from InitializeComponent on mobile, so every failure is caught and
    /// logged here.
    /// </summary>
    private async Task LoadDeferredUiStateAsync()
    {
        try
        {
            await LoadInitialUiStateAsync();
            await InvokeAsync(StateHasChanged);

            // The mobile fast-path only renders the header and card skeletons
            // first; the full object details follow in the background.
            if (ShouldUseDeferredMobileDetailLoad() ||
                (deepSkyObjectDetail?.ChartData is null && !string.IsNullOrEmpty(ObjectId)))
            {
                // Give the first paint a moment to complete before loading details.
                await Task.Delay(150);
                await LoadDeferredObjectDetailsAsync();
            }

            StartDeferredSecondaryLoads();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading deferred DSO detail UI state");
        }
    }

    /// <summary>
    /// Nearby objects and imaging start here only when they are not left to a manual trigger. On
    /// mobile these wait 250 ms and nearby user references wait 350 ms; on desktop they wait 0 ms
    /// and 150 ms.
    /// </summary>
    private void StartDeferredSecondaryLoads()
    {
        if (!UseManualNearbyLoad)
        {
            _ = RunDeferredLoadAsync(ShouldDelayNearbyObjectsLoad ? 250 : 0, LoadNearbyObjectsAsync);
        }

        if (!UseManualImagingLoad)
        {
            _ = RunDeferredLoadAsync(ShouldDelayImagingLoad ? 250 : 0, LoadImagingPossibilities);
        }

        _ = RunDeferredLoadAsync(_isMobilePlatform ? 350 : 150, LoadNearbyUserReferences);
    }

    /// <summary>
    /// Swallows and logs every failure at Debug level, so these fire-and-forget tasks never leave
    /// an unobserved exception.
    /// </summary>
    private async Task RunDeferredLoadAsync(int delayMs, Func<Task> loadAction)
    {
        try
        {
            if (delayMs > 0)
            {
                await Task.Delay(delayMs);
            }

            await loadAction();
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Deferred load failed");
        }
    }

    private bool ShouldDelayNearbyObjectsLoad => _isMobilePlatform;
    private bool ShouldDelayImagingLoad => _isMobilePlatform;
    
    private async Task GoBack()
    {
        await JSRuntime.InvokeVoidAsync("history.back");
    }

    /// <summary>
    /// ResetImagingPossibilitiesState clears the request flags, so they are saved and restored
    /// around it. That way a manual load the user already asked for, or nearby objects already
    /// shown, are loaded again for the new observatory.
    /// </summary>
    private async void OnObservatoryChanged()
    {
        if (deepSkyObject is not null)
        {
            SyncSelectedEquipmentContext();
            var imagingRequested = _imagingLoadRequested;
            var nearbyRequested = _nearbyLoadRequested;
            var hadNearbyObjects = nearbyObjects.Any();
            ResetImagingPossibilitiesState();
            _imagingLoadRequested = imagingRequested;
            _nearbyLoadRequested = nearbyRequested;
            if (!UseManualImagingLoad || _imagingLoadRequested)
            {
                // Run on the thread pool; the loads call InvokeAsync(StateHasChanged) to return to
                // the renderer.
                _ = Task.Run(async () => await LoadImagingPossibilities());
            }
            if (!UseManualNearbyLoad || _nearbyLoadRequested || hadNearbyObjects)
            {
                _ = Task.Run(async () => await LoadNearbyObjectsAsync());
            }
            _ = Task.Run(async () => await LoadNearbyUserReferences());
            _ = Task.Run(async () => await RefreshCurrentPosition());
        }
    }
    /// <summary>
    /// Only the opposition date depends on the date alone here; the chart is refreshed by the
    /// combined observatory-or-date event.
    /// </summary>
    private async void OnDateChanged()
    {
        if (deepSkyObject is not null)
        {
            ResetOppositionDateState();
            _ = Task.Run(EnsureOppositionDateAsync);
        }
    }

    /// <summary>
    /// Skipped until an object exists, because the chart request needs its coordinates or id.
    /// </summary>
    private async void OnObservatoryOrDateChanged()
    {
        if (deepSkyObject is not null)
        {
            await RefreshAltitudeChart();
        }
    }

    /// <summary>
    /// Resets the chart window to the new observing date. Coordinate-only objects, which have no
    /// ObjectId, use the batch chart endpoint with a 5-minute step and need an observatory; objects
    /// with an id reload their detail. In both cases only ChartData is replaced and the rest of the
    /// detail is kept.
    /// </summary>
    private async Task RefreshAltitudeChart()
    {
        // OverwriteDSO is detail data already supplied by the host. Do not hit
        // the heavy per-object chart endpoint again; keep the existing detail.
        if (OverwriteDSO is not null) return;

        try
        {
            if (SessionData.CurrentAstronomicalData != null && deepSkyObject != null)
            {
                // Update chart time to new date — unspecified, see ToWallClockUnspecified
                var observingDate = SessionData.CurrentAstronomicalData.Date.Date;
                var startTime = ToWallClockUnspecified(observingDate.AddHours(16));
                var endTime = ToWallClockUnspecified(observingDate.AddHours(34));
                _chartStartTime = startTime;
                _chartEndTime = endTime;

                // Reload object detail with updated chart data.
                var chartRequestDto = SessionData.GetChartDataRequestDto();
                chartRequestDto.StartTime = ToWallClockUnspecified(startTime);
                chartRequestDto.EndTime = ToWallClockUnspecified(endTime);
                if (string.IsNullOrEmpty(ObjectId))
                {
                    if (SessionData.SelectedObservatory == null) return;
                    var chartData = await AstronomyApiService.GetBatchChartDataAsync(new BatchChartDataRequestDto
                    {
                        RightAscension = deepSkyObject.RightAscension,
                        Declination = deepSkyObject.Declination,
                        Observatory = SessionData.SelectedObservatory,
                        StartTime = startTime,
                        EndTime = endTime,
                        TimeStep = TimeSpan.FromMinutes(5)
                    });
                    if (chartData != null)
                    {
                        // A null result leaves the existing chart in place.
                        deepSkyObjectDetail.ChartData = chartData;
                        await InvokeAsync(StateHasChanged);
                    }
                    return;
                }
                var updatedDetail = await DeepSkyObjectService.GetDeepSkyObjectDetailByIdAsync(ObjectGuid, chartRequestDto);

                if (updatedDetail?.ChartData != null)
                {
                    deepSkyObjectDetail.ChartData = updatedDetail.ChartData;
                    await InvokeAsync(StateHasChanged);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error refreshing altitude chart for DSO {ObjectId}", ObjectId);
        }
    }

    private async Task RefreshCurrentPosition()
    {
        try
        {
            if (SessionData.SelectedObservatory != null && deepSkyObject != null)
            {
                await UpdateCurrentPosition();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error refreshing current position for DSO {ObjectId}", ObjectId);
        }
    }
    
    /// <summary>
    /// Builds a detail DTO from the coordinates plus a looked-up constellation; the object lives
    /// only in component state and is never saved.
    /// </summary>
    private async Task CreateDummyObjectFromCoordinates()
    {
        try
        {
            isLoading = true;

            var detectedConstellation = await GetConstellationFromCoordinates(RightAscension!.Value, Declination!.Value);
            
            deepSkyObjectDetail = DeepSkyObjectDtoExtensions.CreateDetailFromCoordinates(
                RightAscension!.Value, Declination!.Value, detectedConstellation);
            
            // Create a basic display object from the coordinates
            deepSkyObject = deepSkyObjectDetail.DSO;
            
            // Notify parent with the dummy object
            if (OnObjectLoaded.HasDelegate)
                await OnObjectLoaded.InvokeAsync(deepSkyObject);
            
            // DON'T auto-save to database - keep this as a temporary "dummy" object
            // User can navigate away without creating database entries
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error creating dummy object from coordinates RA: {RA}, Dec: {Dec}", RightAscension, Declination);
        }
        finally
        {
            isLoading = false;
        }
    }
    
    /// <summary>
    /// Expects _chartStartTime and _chartEndTime to be set. Without them .Value throws, and the
    /// catch writes the message to the console and leaves the previous state.
    /// </summary>
    private async Task LoadObjectDetails()
    {
        try
        {
            isLoading = true;
            
            // Ensure chart dates remain unspecified kind — they cross the HTTP pipeline
            // and must not be re-shifted as local/UTC.
            chartDataRequestDto = SessionData.GetChartDataRequestDto();
            chartDataRequestDto.StartTime = ToWallClockUnspecified(_chartStartTime!.Value);
            chartDataRequestDto.EndTime = ToWallClockUnspecified(_chartEndTime!.Value);
            
            // The request window is the one set in InitializeComponent, sent with its Kind set to
            // Unspecified.
            deepSkyObjectDetail = await DeepSkyObjectService.GetDeepSkyObjectDetailByIdAsync(ObjectGuid, chartDataRequestDto);
            deepSkyObject = deepSkyObjectDetail.DSO;
            
            // Notify parent component
            if (OnObjectLoaded.HasDelegate && deepSkyObject != null)
                await OnObjectLoaded.InvokeAsync(deepSkyObject);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading object details: {ex.Message}");
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>
    /// When the service returns null, the object stays null and the parent is not notified.
    /// </summary>
    private async Task LoadObjectSummaryAsync()
    {
        // Mobile-only first-paint path: loads the DSO without chart data so the
        // header and card skeletons render quickly. LoadDeferredUiStateAsync
        // follows up with the full details.
        try
        {
            isLoading = true;

            deepSkyObject = await DeepSkyObjectService.GetDeepSkyObjectByIdAsync(ObjectGuid);

            if (deepSkyObject is not null)
            {
                deepSkyObjectDetail = new DeepSkyObjectDetailDto { DSO = deepSkyObject };

                if (OnObjectLoaded.HasDelegate)
                    await OnObjectLoaded.InvokeAsync(deepSkyObject);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading DSO summary for mobile fast-path");
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>
    /// A null result keeps the summary object already shown.
    /// </summary>
    private async Task LoadDeferredObjectDetailsAsync()
    {
        // Loads the full object details after the mobile skeleton has rendered.
        try
        {
            chartDataRequestDto = SessionData.GetChartDataRequestDto();
            chartDataRequestDto.StartTime = ToWallClockUnspecified(_chartStartTime!.Value);
            chartDataRequestDto.EndTime = ToWallClockUnspecified(_chartEndTime!.Value);

            var detailed = await DeepSkyObjectService.GetDeepSkyObjectDetailByIdAsync(ObjectGuid, chartDataRequestDto);
            if (detailed is not null)
            {
                deepSkyObjectDetail = detailed;
                deepSkyObject = detailed.DSO;
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading deferred DSO details");
        }
    }
    
    /// <summary>
    /// When no chart window was set, for example because astronomical data was missing, it falls
    /// back to today's local date from 16:00 to 10:00 the next day. The finally block always
    /// re-renders, whether or not the fetch succeeded.
    /// </summary>
    private async Task LoadChartDataForTargetDso()
    {
        try
        {
            try
            {
                isLoading = true;
                
                // Create a DTO wrapper around the target DSO for consistent handling
                deepSkyObjectDetail = new DeepSkyObjectDetailDto
                {
                    DSO = deepSkyObject!
                };
                
                // Ensure chart time is set
                if (!_chartStartTime.HasValue || !_chartEndTime.HasValue)
                {
                    // Set chart time. Unspecified kind — no shifting when serialized
                    // across Blazor → API, local TZ never hits the chart request.
                    var today = DateTime.Today;
                    _chartStartTime = ToWallClockUnspecified(today.AddHours(16));
                    _chartEndTime = ToWallClockUnspecified(today.AddHours(34));
                }
                
                // Load chart data for the target DSO
                if (SessionData?.SelectedObservatory != null)
                {
                    var chartRequest = new BatchChartDataRequestDto
                    {
                        RightAscension = deepSkyObject.RightAscension,
                        Declination = deepSkyObject.Declination,
                        Observatory = SessionData.SelectedObservatory,
                        StartTime = ToWallClockUnspecified(_chartStartTime!.Value),
                        EndTime = ToWallClockUnspecified(_chartEndTime!.Value),
                        TimeStep = TimeSpan.FromMinutes(5)
                    };

                    Logger.LogInformation("Fetching chart data for Target DSO: RA={Ra}, Dec={Dec}, Start={Start}, End={End}", 
                        deepSkyObject.RightAscension, deepSkyObject.Declination, _chartStartTime, _chartEndTime);

                    // Fetch chart data from API
                    var chartData = await AstronomyApiService.GetBatchChartDataAsync(chartRequest);
                    
                    if (chartData != null)
                    {
                        deepSkyObjectDetail.ChartData = chartData;
                        Logger.LogInformation("Chart data loaded with {Count} data points", chartData.DataPoints?.Count ?? 0);
                    }
                    else
                    {
                        Logger.LogWarning("No chart data returned from API for Target DSO");
                    }
                }
                else
                {
                    Logger.LogWarning("Cannot load chart data: SelectedObservatory is null");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error loading chart data for Target DSO");
            }
        }
        finally
        {
            isLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }
    
    private async Task BackToSearch()
    {
        // Navigate back to objects page
        NavigationManager.NavigateTo("/objects-list");
    }
    
    /// <summary>
    /// Takes RA in hours; for example, 5.5 gives hours 5 and minutes 30, shown as "5h 30.0m".
    /// </summary>
    private string FormatRa(double ra)
    {
        var hours = (int)ra;
        var minutes = (ra - hours) * 60;
        return $"{hours}h {minutes:00.0}m";
    }
    
    /// <summary>
    /// The sign is taken before Math.Abs so that values between -1 and 0 keep their minus sign. For
    /// example, -0.5 gives "-0° 30.0'", and -12.25 gives "-12° 15.0'".
    /// </summary>
    private string FormatDec(double dec)
    {
        var sign = dec >= 0 ? "+" : "-";
        dec = Math.Abs(dec);
        var degrees = (int)dec;
        var arcminutes = (dec - degrees) * 60;
        return $"{sign}{degrees}° {arcminutes:00.0}'";
    }
    
    /// <summary>
    /// Returns early when the subscription lacks the feature or when the object or observatory is
    /// missing.
    /// </summary>
    private async Task LoadImagingPossibilities()
    {
        if (!CanUseDetailImagingPossibilities) return;
        if (deepSkyObject == null || SessionData?.SelectedObservatory == null)
        {
            return;
        }

        try
        {
            isLoadingImaging = true;
            await InvokeAsync(StateHasChanged);
            // Yields after the render request so the loading indicator can paint before the
            // calculation starts.
            await Task.Yield();

            // The window starts on the first of the current local month and runs one year; a call
            // in any day of a month covers that month through the same month next year.
            var startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            var endDate = startDate.AddYears(1);
            var result = await ImagingPossibilitiesExecutionService.CalculateAsync(
                new Blazor.UI.RCL.Services.Interfaces.ImagingPossibilitiesCalculationRequest(
                    deepSkyObject,
                    SessionData.SelectedObservatory,
                    startDate,
                    endDate,
                    SessionData.FilterMoonAvoidanceProfiles ?? new Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto>(),
                    SessionData.AvailableMoonAvoidanceProfiles ?? new List<MoonAvoidanceProfileDto>(),
                    GetSelectedEquipmentMappedMoonProfiles()));

            imagingPossibilities = result;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading imaging possibilities: {ex.Message}");
            // On failure the list is set to empty rather than null, so the UI shows no results
            // instead of staying in an unloaded state.
            imagingPossibilities = new List<DailyImagingPossibility>();
        }
        finally
        {
            isLoadingImaging = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Clears imaging, nearby-object and nearby-user-reference state together, including the manual
    /// request flags, which callers that want to keep them must save first.
    /// </summary>
    private void ResetImagingPossibilitiesState()
    {
        imagingPossibilities = null;
        selectedMonth = null;
        expandedTooltipDate = null;
        isLoadingImaging = false;
        _imagingLoadRequested = false;
        nearbyObjects = new List<NearbyObjectInfo>();
        isLoadingNearby = false;
        showAllNearbyObjects = false;
        _nearbyLoadRequested = false;
        nearbyUserReferences = new List<NearbyUserReferenceInfo>();
        isLoadingNearbyUserReferences = false;
        showAllNearbyUserReferences = false;
    }

    /// <summary>
    /// The previous timer is disposed first, so re-initializing never stacks timers. The timer
    /// fires every 60 000 ms on a thread-pool thread.
    /// </summary>
    private void StartPositionUpdates()
    {
        if (deepSkyObject == null || SessionData?.SelectedObservatory == null)
        {
            return;
        }

        // Start 1-minute timer for position updates
        _positionUpdateTimer?.Dispose();
        _positionUpdateTimer = new System.Timers.Timer(60000); // 60 seconds
        _positionUpdateTimer.Elapsed += async (sender, e) => await UpdateCurrentPosition();
        _positionUpdateTimer.AutoReset = true;
        _positionUpdateTimer.Start();

        // Initial position update — runs off the UI thread so the card paint is not delayed.
        _ = Task.Run(async () => await UpdateCurrentPosition());
    }
    
    /// <summary>
    /// Uses local DateTime.Now with the observatory's coordinates; Item1 is the altitude and Item2
    /// the azimuth.
    /// </summary>
    private async Task UpdateCurrentPosition()
    {
        if (deepSkyObject == null || SessionData?.SelectedObservatory == null)
        {
            return;
        }

        try
        {
            var result = await AstronomyService.CalculateAltitudeAzimuthAsync(
                deepSkyObject.RightAscension,
                deepSkyObject.Declination,
                SessionData.SelectedObservatory.Latitude,
                SessionData.SelectedObservatory.Longitude,
                DateTime.Now);
            
            currentAltitude = result.Item1;
            currentAzimuth = result.Item2;
            
            // Horizon-aware visibility: compares against the observatory's horizon at the current azimuth.
            currentObservableStatus = currentAltitude > SessionData.SelectedObservatory.GetHorizonAltitudeForAzimuth(currentAzimuth);
            
            lastUpdateTime = DateTime.Now;

            // Marshals to the renderer, because this runs from the timer thread or from Task.Run.
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error updating current position: {ex.Message}");
        }
    }
}
