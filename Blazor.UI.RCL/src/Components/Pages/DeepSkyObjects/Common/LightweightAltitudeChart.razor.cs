/*
 * Draws an altitude-over-time chart for one deep-sky object on an HTML canvas through a global
 * JavaScript chart function, with an optional fullscreen copy in an overlay dialog. Chart data
 * comes from the ChartData parameter, then the per-object cache in SessionData, then the astronomy
 * API. BuildChartDataJson turns that data into one JSON payload: object, moon and horizon series,
 * twilight and moon-blocking bands, and now, midnight, session and set-time markers. Loads go
 * through QueuePrimaryChartLoad, which cancels the previous load and tags each new one with a
 * request number so that only the newest draws. Opening fullscreen renders the overlay, moves it
 * under the document body and draws into a second canvas; closing reverses those steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Astronomy.Interfaces;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.LocalizationResources;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Common;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;

public class LightweightAltitudeChart : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Emitted as raw markup on every render, even when no object is set, so the overlay and dialog
    /// classes exist before fullscreen opens. The Android rule gives the overlay at least 24px of
    /// top padding when the safe-area inset reports less.
    /// </summary>
    private const string FullscreenDialogStyles = @"<style>
    .am-dso-chart-dialog-overlay {
        position: fixed;
        inset: 0;
        z-index: 10050;
        display: grid;
        place-items: center;
        background: rgba(2, 6, 23, 0.8);
        backdrop-filter: blur(8px);
        -webkit-backdrop-filter: blur(8px);
        padding-top: max(env(safe-area-inset-top, 0px), 0.75rem);
        padding-right: max(env(safe-area-inset-right, 0px), 0.75rem);
        padding-bottom: max(env(safe-area-inset-bottom, 0px), 0.75rem);
        padding-left: max(env(safe-area-inset-left, 0px), 0.75rem);
    }

    .am-dso-chart-dialog {
        width: min(96vw, 78rem);
        height: min(88dvh, 56rem);
        max-width: 100%;
        max-height: 100%;
        display: flex;
        flex-direction: column;
        overflow: hidden;
    }

    .am-dso-chart-dialog__body {
        flex: 1;
        display: flex;
        min-height: 0;
        padding: 0.8rem;
    }

    .am-dso-chart-dialog__canvas-shell {
        flex: 1;
        min-height: 0;
        overflow: hidden;
        border-radius: calc(var(--am-card-radius-md) + 0.15rem);
        border: 1px solid rgba(148, 163, 184, 0.16);
        background: #000;
        padding: 0.55rem;
    }

    html.maui-android .am-dso-chart-dialog-overlay {
        padding-top: calc(max(env(safe-area-inset-top, 0px), 24px) + 0.35rem);
        padding-right: max(env(safe-area-inset-right, 0px), 0.75rem);
        padding-bottom: max(env(safe-area-inset-bottom, 0px), 1rem);
        padding-left: max(env(safe-area-inset-left, 0px), 0.75rem);
    }

    @media (min-width: 640px) {
        .am-dso-chart-dialog-overlay {
            padding: 1.5rem;
        }
    }
</style>";

    /// <summary>
    /// Set only after a chart has been drawn on the inline canvas; OnParametersSetAsync reloads
    /// only once this is true, so parameter sets before the first draw cause no extra load.
    /// </summary>
    private bool _isInitialized = false;
    /// <summary>
    /// Checked by deferred loads and by OpenFullscreenChart so that no work starts after Dispose.
    /// </summary>
    private bool _isDisposed = false;
    /// <summary>
    /// Each instance gets its own id from a new Guid, so several charts on one page never share a
    /// canvas id in the JavaScript create and destroy calls, which take the id.
    /// </summary>
    private string _canvasId = $"chart_{Guid.NewGuid():N}";
    private string _fullscreenCanvasId = $"chart_fullscreen_{Guid.NewGuid():N}";
    private readonly string _fullscreenHostId = $"chart-fullscreen-host-{Guid.NewGuid():N}";
    private readonly string _fullscreenOverlayId = $"chart-fullscreen-overlay-{Guid.NewGuid():N}";
    /// <summary>
    /// Controls whether BuildRenderTree emits the overlay with the second canvas;
    /// OpenFullscreenChart and CloseFullscreenChart toggle it.
    /// </summary>
    private bool _showFullscreenChart = false;
    private bool _isMobilePlatform = false;
    /// <summary>
    /// Raised with Interlocked on each queued load; a deferred load whose number is no longer the
    /// latest returns without drawing.
    /// </summary>
    private int _chartLoadRequestId = 0;
    /// <summary>
    /// Owned by the most recent queued load; replaced, cancelled and disposed on each new queue and
    /// in Dispose.
    /// </summary>
    private System.Threading.CancellationTokenSource? _chartLoadCts;

    [Inject] private IPlatformDetectionService PlatformDetectionService { get; set; } = default!;
    [Inject] private IAstronomyApiService AstronomyApiService { get; set; } = default!;
    [Inject] private ILogger<LightweightAltitudeChart> Logger { get; set; } = default!;
    [Inject] private SessionData SessionData { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// Shown in the fullscreen header and written into the JSON payload as the chart title.
    /// </summary>
    [Parameter] public string ChartTitle { get; set; } = "Object Visibility";
    /// <summary>
    /// Ignored when FitToContainer is true, because the container then takes 100% of its parent's
    /// height.
    /// </summary>
    [Parameter] public string Height { get; set; } = "400px";
    [Parameter] public bool FitToContainer { get; set; } = false;
    [Parameter] public bool ShowMoonData { get; set; } = true;
    [Parameter] public bool ShowMoonDistance { get; set; } = false;
    [Parameter] public DeepSkyObjectDto? DeepSkyObject { get; set; }
    /// <summary>
    /// When null, the API fallback starts at noon of the base date and the chart range starts at
    /// the first data point; EndTime works the same way for the end.
    /// </summary>
    [Parameter] public DateTime? StartTime { get; set; }
    [Parameter] public DateTime? EndTime { get; set; }
    /// <summary>
    /// Sampling interval sent to the API; it has no effect on data that comes from ChartData or the
    /// cache.
    /// </summary>
    [Parameter] public TimeSpan TimeStep { get; set; } = TimeSpan.FromMinutes(5);
    [Parameter] public ObservatoryDto? Observatory { get; set; }
    /// <summary>
    /// When set, the chart uses this data directly instead of fetching from the API.
    /// Use this when the caller has already loaded the data (e.g., project overview).
    /// </summary>
    [Parameter] public BatchChartDataResponseDto? ChartData { get; set; }

    /// <summary>
    /// Per-filter moon avoidance profiles for multi-color observability segments.
    /// Key = filter name, Value = profile. When set, observability calculations
    /// use these profiles instead of the legacy aggregated SessionData.FilterMoonAvoidanceProfiles.
    /// </summary>
    [Parameter] public Dictionary<string, MoonAvoidanceProfileDto>? FilterProfilesByName { get; set; }

    /// <summary>
    /// Passed unchanged to ChartObservabilityHelper.CalculateDetailedObservability for every data
    /// point.
    /// </summary>
    [Parameter] public bool ExcludeUnmappedFiltersFromObservability { get; set; } = false;

    /// <summary>
    /// Optional session start time for chart markers.
    /// </summary>
    [Parameter] public DateTime? SessionStartTime { get; set; }

    /// <summary>
    /// Optional session end time for chart markers.
    /// </summary>
    [Parameter] public DateTime? SessionEndTime { get; set; }

    /// <summary>
    /// When false, no fullscreen button is rendered, though OpenFullscreenAsync can still open the
    /// dialog.
    /// </summary>
    [Parameter] public bool AllowFullscreen { get; set; } = true;

    /// <summary>
    /// Its hour decides which night the chart covers: an hour up to 12 makes the API fallback move
    /// its base date back a day and places the set-time marker on the morning after the reference
    /// date.
    /// </summary>
    [Parameter] public DateTime? SetTime { get; set; }

    [Parameter] public string SetTimeLabel { get; set; } = "Set Time";

    /// <summary>
    /// In fit mode the classes add full height and min-h-0 so the chart can shrink inside a flex
    /// parent.
    /// </summary>
    private string ContainerClass => FitToContainer
        ? "lightweight-chart-container am-bordered h-full min-h-0 w-full"
        : "lightweight-chart-container am-bordered w-full";

    private string ContainerStyle => FitToContainer
        ? "height: 100%; width: 100%; background-color: #000000;"
        : $"height: {Height}; width: 100%; background-color: #000000;";

    private string CanvasClass => FitToContainer ? "h-full w-full" : string.Empty;

    /// <summary>
    /// Builds the markup by hand with fixed sequence numbers, which Blazor uses to match elements
    /// between renders; a new element needs its own unused number rather than a shifted one. With
    /// no object set, only the style block is emitted, so no canvas exists and no chart can be
    /// drawn.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (DeepSkyObject != null)
        {
            // Inline chart container
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "relative " + ContainerClass);
            builder.AddAttribute(2, "style", ContainerStyle);

            // The button sits over the top-right corner of the canvas and calls
            // OpenFullscreenChart.
            if (AllowFullscreen)
            {
                builder.OpenElement(3, "button");
                builder.AddAttribute(4, "type", "button");
                builder.AddAttribute(5, "class", "am-action-btn am-action-btn--icon absolute right-2 top-2 z-10 border-white/20 bg-slate-950/70 text-slate-50 shadow-lg backdrop-blur-sm");
                builder.AddAttribute(6, "title", "Open chart fullscreen");
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFullscreenChart));
                builder.AddMarkupContent(8, "<i class=\"e-icons e-full-screen text-sm\" style=\"color: inherit;\"></i>");
                builder.CloseElement();
            }

            builder.OpenElement(9, "canvas");
            builder.AddAttribute(10, "id", _canvasId);
            builder.AddAttribute(11, "class", CanvasClass);
            builder.AddAttribute(12, "style", "background-color: #000000;");
            builder.CloseElement();
            builder.CloseElement();

            // Host for the fullscreen overlay
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "id", _fullscreenHostId);

            if (_showFullscreenChart)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "id", _fullscreenOverlayId);
                builder.AddAttribute(17, "class", "am-dso-chart-dialog-overlay");
                // A click on the dimmed backdrop closes the dialog.
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseFullscreenChart));

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "am-modal-shell am-dso-chart-dialog");
                // Stops clicks inside the dialog from reaching the overlay's close handler, so
                // only the backdrop and the close button close it.
                builder.AddEventStopPropagationAttribute(21, "onclick", true);

                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "am-modal-shell__header");

                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "min-w-0");
                builder.OpenElement(26, "h3");
                builder.AddAttribute(27, "class", "am-modal-shell__title truncate");
                builder.AddContent(28, ChartTitle);
                builder.CloseElement();
                builder.AddMarkupContent(29, "<p class=\"am-modal-shell__subtitle\">Fullscreen altitude chart</p>");
                builder.CloseElement();

                builder.OpenElement(30, "button");
                builder.AddAttribute(31, "type", "button");
                builder.AddAttribute(32, "class", "am-action-btn am-action-btn--icon-sm shrink-0");
                builder.AddAttribute(33, "title", "Close fullscreen chart");
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseFullscreenChart));
                builder.AddMarkupContent(35, "<i class=\"e-icons e-close\"></i>");
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "am-modal-shell__body am-dso-chart-dialog__body");
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "am-dso-chart-dialog__canvas-shell");
                builder.OpenElement(40, "canvas");
                builder.AddAttribute(41, "id", _fullscreenCanvasId);
                builder.AddAttribute(42, "class", "h-full w-full");
                builder.AddAttribute(43, "style", "background-color: #000000;");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.AddMarkupContent(44, FullscreenDialogStyles);
    }

    /// <summary>
    /// Runs the first load only after the first render, because the inline canvas must exist in the
    /// DOM before the chart script can draw into it.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only create chart on first render AFTER component is fully rendered and DSO is set
        if (firstRender && DeepSkyObject != null && !_isDisposed)
        {
            QueuePrimaryChartLoad();
        }
    }

    /// <summary>
    /// Stores the platform check once per instance.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Initialize mobile platform detection once
        _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
    }

    /// <summary>
    /// Returns the observatory's offset from UTC in whole minutes at the given local time, found by
    /// converting that time to UTC and subtracting. A local time of 22:00 that maps to 20:00 UTC
    /// gives 120. Returns null when neither the parameter nor the session has an observatory.
    /// </summary>
    private int? GetObservatoryOffsetMinutes(DateTime observatoryLocalTime)
    {
        var observatory = Observatory ?? SessionData.SelectedObservatory;
        if (observatory == null)
        {
            return null;
        }

        var utc = observatory.ConvertObservatoryTimeToUtc(observatoryLocalTime);
        return (int)Math.Round((observatoryLocalTime - utc).TotalMinutes);
    }

    /// <summary>
    /// Drops the Kind flag without moving the clock time, so the "o" format writes no zone suffix
    /// and the times in the payload stay observatory wall-clock values.
    /// </summary>
    private static DateTime ToWallClockUnspecified(DateTime value) =>
        DateTime.SpecifyKind(value, DateTimeKind.Unspecified);

    /// <summary>
    /// Each parameter set after the first successful draw queues a fresh load, even if the values
    /// are the same, and QueuePrimaryChartLoad cancels any load still running.
    /// </summary>
    protected override Task OnParametersSetAsync()
    {
        // Only reload chart when component has already been initialized and parameters have changed
        // Do NOT call OnInitializedAsync here - that runs once per component instance
        if (_isInitialized && DeepSkyObject != null && !_isDisposed)
        {
            QueuePrimaryChartLoad();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Order matters: the old token is cancelled before the new source takes its place, so an
    /// earlier load stops at its next cancellation check instead of overwriting the newer chart.
    /// </summary>
    private void QueuePrimaryChartLoad()
    {
        _chartLoadCts?.Cancel();
        _chartLoadCts?.Dispose();
        _chartLoadCts = new System.Threading.CancellationTokenSource();

        var requestId = Interlocked.Increment(ref _chartLoadRequestId);
        // Fire-and-forget; LoadPrimaryChartDeferredAsync handles cancellation and LoadChartAsync
        // logs its own errors.
        _ = LoadPrimaryChartDeferredAsync(requestId, _chartLoadCts.Token);
    }

    /// <summary>
    /// Yields first so the caller's render or parameter cycle finishes, then draws only if the
    /// token is still live, the component is not disposed and no newer request has been queued
    /// since.
    /// </summary>
    private async Task LoadPrimaryChartDeferredAsync(int requestId, System.Threading.CancellationToken cancellationToken)
    {
        try
        {
            await Task.Yield();
            cancellationToken.ThrowIfCancellationRequested();

            if (_isDisposed || requestId != _chartLoadRequestId)
            {
                return;
            }

            await LoadChartAsync(cancellationToken: cancellationToken);
        }
        catch (OperationCanceledException)
        {
            return;
        }
    }

    /// <summary>
    /// Draws into the given canvas id, or into the inline canvas when none is given; the fullscreen
    /// dialog passes its own id. Returns quietly after logging when there is no observatory, no
    /// object or no API data, so the canvas is left as it was.
    /// </summary>
    private async Task LoadChartAsync(string? canvasId = null, System.Threading.CancellationToken cancellationToken = default)
    {
        try
        {
            cancellationToken.ThrowIfCancellationRequested();

            var chartCanvasId = string.IsNullOrWhiteSpace(canvasId) ? _canvasId : canvasId;

            // Priority 1: Use chart data passed as parameter
            // Priority 2: Use chart data from SessionData cache
            // Priority 3: Fetch from API (complete chart data)
            BatchChartDataResponseDto? chartDataDto = ChartData;

            // If no data passed as parameter, check SessionData cache
            if (chartDataDto == null && DeepSkyObject != null)
            {
                // The cache is keyed by object Id; when nothing is found the out value is null and
                // the API fallback runs.
                SessionData.DSOChartData.TryGetValue(DeepSkyObject.Id, out chartDataDto);
            }

            // Fallback: Generate chart data in real-time via API
            if (chartDataDto?.DataPoints == null || !chartDataDto.DataPoints.Any())
            {
                var observatory = Observatory ?? SessionData.SelectedObservatory;
                if (observatory == null || DeepSkyObject == null)
                {
                    Logger.LogWarning("Cannot load chart: no observatory or DSO available");
                    return;
                }

                // Use current astronomical data or fall back to the current UTC date
                var baseDate = SessionData.CurrentAstronomicalData?.Date.Date ?? DateTime.UtcNow.Date;
                // Shift baseDate back if the set time is at or before noon (morning hours belong to previous night)
                if (SetTime.HasValue && SetTime.Value.Hour <= 12)
                {
                    baseDate = baseDate.AddDays(-1);
                }

                // Default window runs from noon to noon. With base date D and a SetTime of 03:00,
                // the base date becomes D-1, so the window runs from 12:00 on D-1 to 12:00 on D
                // and covers the whole night that holds the set time.
                var startTime = StartTime ?? baseDate.AddHours(12);
                var endTime = EndTime ?? startTime.AddHours(24);

                // Call backend API (complete chart data)
                try
                {
                    var chartRequest = new BatchChartDataRequestDto
                    {
                        Id = DeepSkyObject.Id,
                        RightAscension = DeepSkyObject.RightAscension,
                        Declination = DeepSkyObject.Declination,
                        Observatory = observatory,
                        StartTime = startTime,
                        EndTime = endTime,
                        TimeStep = TimeStep
                    };

                    var apiChartData = await AstronomyApiService.GetBatchChartDataAsync(chartRequest);

                    // A response with no points is logged and ends the load, leaving the canvas
                    // empty.
                    if (apiChartData != null && apiChartData.DataPoints.Any())
                    {
                        chartDataDto = apiChartData;
                    }
                    else
                    {
                        Logger.LogWarning("No chart data returned from API for DSO {Id}", DeepSkyObject.Id);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Failed to fetch chart data from API for DSO {Id}", DeepSkyObject.Id);
                    return;
                }
            }

            // Convert ChartDataPointDto to format expected by lightweight-chart.js
            cancellationToken.ThrowIfCancellationRequested();
            // Builds the JSON off the calling thread because it runs the observability helper for
            // every point; the token only stops the work before it starts.
            var chartDataJson = await Task.Run(() => BuildChartDataJson(chartDataDto), cancellationToken);

            // Create chart using lightweight JavaScript - ensure module is loaded first
            await EnsureLightweightChartModuleLoaded();

            cancellationToken.ThrowIfCancellationRequested();
            await JSRuntime.InvokeVoidAsync("createLightweightAltitudeChart", chartCanvasId, chartDataJson);

            // Only a draw on the inline canvas marks the component initialized; fullscreen draws
            // do not enable reloads on parameter changes.
            if (chartCanvasId == _canvasId)
            {
                _isInitialized = true; // Tell the system that the component is initialized
            }
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to create lightweight chart for DSO {Id}", DeepSkyObject?.Id);
        }
    }

    /// <summary>
    /// Produces the whole payload for the chart script. Every point gives an object entry, an
    /// optional moon entry and a horizon entry with the same ISO time. Range markers follow: "now"
    /// only when the observatory's current time falls inside the range, the reference time at the
    /// first midnight after the range start, session start and end, and the set time moved into the
    /// window.
    /// </summary>
    private string BuildChartDataJson(BatchChartDataResponseDto chartDataDto)
    {
        var dataPoints = new List<object>();
        var moonData = new List<object>();
        var horizonData = new List<object>();
        var observatory = Observatory ?? SessionData.SelectedObservatory;
        var customHorizon = observatory?.CustomHorizonPoints;

        // Build horizon data per point
        foreach (var point in chartDataDto.DataPoints)
        {
            // Missing object positions count as altitude and azimuth 0 and a missing moon as
            // altitude -90, so the observability check treats the moon as below the horizon.
            var dsoAltitude = point.DsoPosition?.Altitude ?? 0;
            var dsoAzimuth = point.DsoPosition?.Azimuth ?? 0;
            var angularDistToMoon = point.AngularDistanceToMoon;
            var moonAltitude = point.MoonPosition?.Altitude ?? -90;
            var moonIllumination = point.MoonPosition?.IlluminatedFraction ?? 0;

            // FilterProfilesByName wins; otherwise the session profiles are re-keyed by the key's
            // string form with case-insensitive lookup. This dictionary is rebuilt for each point.
            var resolvedFilterProfiles = FilterProfilesByName ?? SessionData.FilterMoonAvoidanceProfiles
                ?.ToDictionary(kvp => kvp.Key.ToString(), kvp => kvp.Value?.MoonAvoidanceProfile, StringComparer.OrdinalIgnoreCase);

            var observability = ChartObservabilityHelper.CalculateDetailedObservability(
                dsoAltitude, dsoAzimuth, angularDistToMoon, moonAltitude, moonIllumination,
                point.Time, observatory, SessionData.CurrentAstronomicalData,
                resolvedFilterProfiles, ExcludeUnmappedFiltersFromObservability);

            var pointsColor = ChartObservabilityHelper.GetFilterBasedColor(observability, point.Time);

            // altitude is clamped at 0 for the filled area while altitudeRaw keeps negative
            // values, so an object at -8 degrees plots on the baseline but still reports -8.
            dataPoints.Add(new
            {
                time = point.Time.ToString("o"), // ISO 8601 format
                altitude = Math.Max(0, point.DsoPosition?.Altitude ?? 0), // For fill (min 0)
                altitudeRaw = point.DsoPosition?.Altitude ?? 0, // Actual altitude
                azimuth = point.DsoPosition?.Azimuth ?? 0,
                color = pointsColor,
                distanceToMoon = point.AngularDistanceToMoon,
                isObservable = observability.IsOverallObservable,
                observableFilters = observability.ObservableFilters,
                blockedFilters = observability.BlockedFilters
            });

            if (ShowMoonData && point.MoonPosition != null)
            {
                moonData.Add(new
                {
                    time = point.Time.ToString("o"),
                    altitude = Math.Max(0, point.MoonPosition.Altitude), // For fill (min 0)
                    altitudeRaw = point.MoonPosition.Altitude, // Actual altitude
                    illuminatedFraction = point.MoonPosition.IlluminatedFraction
                });
            }

            // Get horizon altitude at this point's azimuth
            var horizon = observatory?.GetHorizonAltitudeForAzimuth(point.DsoPosition?.Azimuth ?? 0)
                          ?? observatory?.MinAltitude ?? 0;
            horizonData.Add(new
            {
                time = point.Time.ToString("o"),
                altitude = horizon
            });
        }

        // Define visible time range for twilight striplines
        var chartStart = StartTime ?? chartDataDto.DataPoints.First().Time;
        var chartEnd = EndTime ?? chartDataDto.DataPoints.Last().Time;

        // Build twilight striplines
        var twilightStriplines = ChartObservabilityHelper.BuildTwilightStriplines(
            SessionData.CurrentAstronomicalData,
            observatory,
            chartStart,
            chartEnd)
            .Select(s => new
            {
                start = s.Start.ToString("o"),
                end = s.End.ToString("o"),
                color = s.Color
            }).ToList();

        // Build filter-blocking striplines (where the moon blocks at least one filter)
        var filterBlockingStriplines = BuildFilterBlockingStriplines(chartDataDto);

        // Every value compared below is a wall-clock time, so the comparisons ignore the Kind of
        // the inputs.
        var observatoryNow = ToWallClockUnspecified(GetObservatoryNow());
        var chartRangeStart = ToWallClockUnspecified(StartTime ?? chartDataDto.DataPoints.First().Time);
        var chartRangeEnd = ToWallClockUnspecified(EndTime ?? chartDataDto.DataPoints.Last().Time);
        // Midnight after the range start. For a range from 12:00 on D to 12:00 on D+1,
        // referenceTimeEnd is 00:00 on D+1 and falls inside the range, so the midnight marker is
        // drawn.
        var referenceDate = chartRangeStart.Date;
        var referenceTimeEnd = ToWallClockUnspecified(referenceDate.AddDays(1));
        var referenceOffsetMinutes = GetObservatoryOffsetMinutes(chartRangeStart);
        DateTime? setTimeInWindow = null;

        // Only the time of day of SetTime is used. Hours before 12 land on the day after
        // referenceDate and later hours on referenceDate itself; with the range above, 02:30
        // becomes 02:30 on D+1 and 21:00 becomes 21:00 on D.
        if (SetTime.HasValue)
        {
            var adjSet = ToWallClockUnspecified(SetTime.Value);
            if (adjSet.Hour < 12)
            {
                setTimeInWindow = referenceDate.AddDays(1).Add(adjSet.TimeOfDay);
            }
            else
            {
                setTimeInWindow = referenceDate.Add(adjSet.TimeOfDay);
            }
        }

        // Only the label date comes from this value: a SetTime hour up to 12 moves it back to
        // referenceDate, otherwise it shows the midnight's own date, formatted as day and month.
        var referenceTime = (SetTime.HasValue && SetTime.Value.Hour <= 12) ? referenceTimeEnd.AddDays(-1) : referenceTimeEnd;
        var sessionStart = SessionStartTime.HasValue ? ToWallClockUnspecified(SessionStartTime.Value) : (DateTime?)null;
        var sessionEnd = SessionEndTime.HasValue ? ToWallClockUnspecified(SessionEndTime.Value) : (DateTime?)null;

        // Markers outside the chart range are sent as null so the script can leave them out;
        // session times are sent without a range check.
        return JsonSerializer.Serialize(new
        {
            title = ChartTitle,
            observatoryOffsetMinutes = referenceOffsetMinutes,
            chartRangeStart = chartRangeStart.ToString("o"),
            chartRangeEnd = chartRangeEnd.ToString("o"),
            dataPoints = dataPoints,
            dsoLabel = "DSO",
            moonData = moonData,
            moonLabel = "Moon",
            showMoon = ShowMoonData,
            horizonData = horizonData,
            horizonLabel = "Horizon",
            twilightStriplines = twilightStriplines,
            filterBlockingStriplines = filterBlockingStriplines,
            currentTime = observatoryNow >= chartRangeStart && observatoryNow <= chartRangeEnd ? observatoryNow.ToString("o") : (string?)null,
            currentTimeLabel = "Now",
            referenceTime = referenceTimeEnd >= chartRangeStart && referenceTimeEnd <= chartRangeEnd ? referenceTimeEnd.ToString("o") : (string?)null,
            referenceTimeLabel = referenceTime.ToString("dd.MM."),
            sessionStartTime = sessionStart?.ToString("o"),
            sessionEndTime = sessionEnd?.ToString("o"),
            sessionMarkerLabel = "Session",
            setTime = setTimeInWindow.HasValue && setTimeInWindow.Value >= chartRangeStart && setTimeInWindow.Value <= chartRangeEnd ? setTimeInWindow.Value.ToString("o") : (string?)null,
            setTimeLabel = SetTimeLabel
        });
    }

    private double GetHorizonAltitudeAtAzimuth(double azimuth, List<AltAzCoordDto>? customHorizon)
    {
        if (customHorizon == null || !customHorizon.Any())
            return 0;

        var sortedHorizon = customHorizon.OrderBy(h => h.Azimuth).ToList();

        for (int i = 0; i < sortedHorizon.Count - 1; i++)
        {
            if (azimuth >= sortedHorizon[i].Azimuth && azimuth <= sortedHorizon[i + 1].Azimuth)
            {
                // Linear interpolation
                var ratio = (azimuth - sortedHorizon[i].Azimuth) / (sortedHorizon[i + 1].Azimuth - sortedHorizon[i].Azimuth);
                return sortedHorizon[i].Altitude + ratio * (sortedHorizon[i + 1].Altitude - sortedHorizon[i].Altitude);
            }
        }

        return sortedHorizon.Any() ? sortedHorizon.First().Altitude : 0;
    }

    /// <summary>
    /// Merges consecutive blocked points into red time bands. A band starts at the first blocked
    /// point and ends at the first following unblocked point, so blocked points at 20:00 and 20:05
    /// followed by a clear point at 20:10 give a band from 20:00 to 20:10. A band still open after
    /// the last point ends at that point's time.
    /// </summary>
    private List<object> BuildFilterBlockingStriplines(BatchChartDataResponseDto chartData)
    {
        // Build striplines for time ranges where the moon blocks at least one filter
        // Blocked time regions get red background
        var striplines = new List<object>();
        DateTime? blockedStart = null;

        foreach (var point in chartData.DataPoints)
        {
            // Determine if this point is blocked by the moon for at least one filter
            bool isBlocked = false;
            // Points with no moon position or a distance of zero or less are never counted as
            // blocked.
            if (point.MoonPosition != null && point.AngularDistanceToMoon > 0)
            {
                var moonIllumination = point.MoonPosition.IlluminatedFraction;
                var angularDist = point.AngularDistanceToMoon;

                // We don't have per-filter granular data here anymore, so approximate using the aggregated SessionData profiles
                // This shows where AT LEAST one primary filter is blocked.
                var profiles = FilterProfilesByName;
                // The parameter profiles are used only when they hold at least one entry;
                // otherwise the session profiles are re-keyed the same way as in
                // BuildChartDataJson.
                if (profiles == null || !profiles.Any())
                {
                    if (SessionData.FilterMoonAvoidanceProfiles?.Any() == true)
                    {
                        profiles = SessionData.FilterMoonAvoidanceProfiles
                            .ToDictionary(kvp => kvp.Key.ToString(), kvp => kvp.Value?.MoonAvoidanceProfile, StringComparer.OrdinalIgnoreCase);
                    }
                }

                if (profiles != null && profiles.Any())
                {
                    foreach (var profile in profiles.Values)
                    {
                        if (profile is null) continue;
                        // The required distance depends on the moon's illuminated fraction, so one
                        // profile can block a point at full moon and allow the same distance at a
                        // thin crescent.
                        var requiredAvoidanceDistance = profile.CalculateAvoidanceDistance(moonIllumination);

                        // A point is blocked only while the object is above 0 degrees and closer
                        // to the moon than any one profile requires; the first such profile ends
                        // the search.
                        if (angularDist < requiredAvoidanceDistance && point.DsoPosition?.Altitude > 0)
                        {
                            isBlocked = true;
                            break;
                        }
                    }
                }
            }

            // Track blocked time range start
            if (isBlocked && !blockedStart.HasValue)
            {
                blockedStart = point.Time;
            }
            // Track blocked time range end
            else if (!isBlocked && blockedStart.HasValue)
            {
                striplines.Add(new
                {
                    start = blockedStart.Value.ToString("o"),
                    end = point.Time.ToString("o"),
                    color = "rgba(239, 68, 68, 0.2)" // Red with transparency
                });
                blockedStart = null;
            }
        }

        // Handle case where chart ends with blocked region
        if (blockedStart.HasValue && chartData.DataPoints.Any())
        {
            striplines.Add(new
            {
                start = blockedStart.Value.ToString("o"),
                end = chartData.DataPoints.Last().Time.ToString("o"),
                color = "rgba(239, 68, 68, 0.2)"
            });
        }

        return striplines;
    }

    /// <summary>
    /// Makes sure the global chart function exists before drawing. When it is missing, a script tag
    /// is added with a timestamp query that forces a fresh download, then the function is checked
    /// up to 20 times at 100 ms intervals, about two seconds in all. A failure is only logged; the
    /// draw call in LoadChartAsync then fails and is logged there.
    /// </summary>
    private async Task EnsureLightweightChartModuleLoaded()
    {
        try
        {
            // Check if function is available, if not, trigger load (which should already be done by ApplicationComponentBase)
            var isLoaded = await JSRuntime.InvokeAsync<bool>("eval", new object[] { "typeof window.createLightweightAltitudeChart === 'function'" });

            if (!isLoaded)
            {
                // Fallback: try to load it manually
                await JSRuntime.InvokeVoidAsync("eval", new object[] { @"
                (function() {
                    return new Promise((resolve, reject) => {
                        const script = document.createElement('script');
                        script.src = '_content/Blazor.UI.RCL/js/lightweight-chart.js?' + Date.now();
                        script.onload = resolve;
                        script.onerror = reject;
                        document.head.appendChild(script);
                    });
                })()
            " });

                // Wait a bit and check again
                for (int i = 0; i < 20; i++)
                {
                    await Task.Delay(100);
                    isLoaded = await JSRuntime.InvokeAsync<bool>("eval", new object[] { "typeof window.createLightweightAltitudeChart === 'function'" });
                    if (isLoaded) break;
                }

                if (!isLoaded)
                {
                    Logger.LogError("Failed to load lightweight chart module after retries");
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error ensuring lightweight chart module is loaded");
        }
    }

    /// <summary>
    /// Returns the current time in the observatory's time zone, taken from the parameter or the
    /// session observatory. An empty zone name, or one that FindSystemTimeZoneById rejects with an
    /// exception, falls back to the device's local time.
    /// </summary>
    private DateTime GetObservatoryNow()
    {
        var timezone = Observatory?.Timezone ?? SessionData.SelectedObservatory?.Timezone;
        if (string.IsNullOrEmpty(timezone))
        {
            return DateTime.Now;
        }

        try
        {
            var tz = TimeZoneInfo.FindSystemTimeZoneById(timezone);
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, tz);
        }
        catch
        {
            return DateTime.Now;
        }
    }

    /// <summary>
    /// Sets the disposed flag and cancels the running load first, so pending loads stop at their
    /// next check. The JavaScript cleanup calls are started without being awaited: the page styles
    /// are reset, the overlay is moved back under its host, and both canvases are destroyed by id.
    /// </summary>
    public void Dispose()
    {
        _isDisposed = true;

        _chartLoadCts?.Cancel();
        _chartLoadCts?.Dispose();
        _chartLoadCts = null;

        try
        {
            _ = SetFullscreenChromeAsync(false);
            _ = RestoreFullscreenOverlayAsync();
            _ = JSRuntime.InvokeVoidAsync("destroyLightweightChart", _canvasId);
            _ = JSRuntime.InvokeVoidAsync("destroyLightweightChart", _fullscreenCanvasId);
        }
        catch
        {
            // Ignore cleanup errors (circuit may be disconnected)
        }
    }

    /// <summary>
    /// Ignores the call while the dialog is already open. The order is needed: the page is locked,
    /// a re-render creates the overlay and its canvas, and a short delay gives the DOM time to
    /// update. The overlay is then moved under the body, and after a second delay the chart is
    /// drawn into the fullscreen canvas.
    /// </summary>
    private async Task OpenFullscreenChart()
    {
        if (_showFullscreenChart || _isDisposed)
        {
            return;
        }

        _showFullscreenChart = true;
        await SetFullscreenChromeAsync(true);
        await InvokeAsync(StateHasChanged);
        await Task.Delay(50);
        await MoveFullscreenOverlayToBodyAsync();
        await Task.Delay(20);
        await LoadChartAsync(_fullscreenCanvasId);
    }

    /// <summary>
    /// Public way in for parents that hold a reference to this component; it follows the same guard
    /// as the button.
    /// </summary>
    public Task OpenFullscreenAsync() => OpenFullscreenChart();

    /// <summary>
    /// Puts the overlay back under its host and destroys the fullscreen chart before the flag is
    /// cleared. The re-render that follows then removes the element from the place Blazor's render
    /// tree expects. The finally block resets the flag and page styles even if the JavaScript
    /// cleanup throws.
    /// </summary>
    private async Task CloseFullscreenChart()
    {
        try
        {
            try
            {
                await RestoreFullscreenOverlayAsync();
                await JSRuntime.InvokeVoidAsync("destroyLightweightChart", _fullscreenCanvasId);
            }
            catch
            {
                // Ignore cleanup errors (circuit may be disconnected)
            }
        }
        finally
        {
            _showFullscreenChart = false;
            await SetFullscreenChromeAsync(false);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Uses the global moveElementToBody helper; the host id is passed so the element can be
    /// returned to that host later.
    /// </summary>
    private Task MoveFullscreenOverlayToBodyAsync() =>
        JSRuntime.InvokeVoidAsync("moveElementToBody", _fullscreenOverlayId, _fullscreenHostId).AsTask();

    private Task RestoreFullscreenOverlayAsync() =>
        JSRuntime.InvokeVoidAsync("restoreElementToParent", _fullscreenOverlayId, _fullscreenHostId).AsTask();

    /// <summary>
    /// Adds or removes one page class on both the html and body elements and sets or clears their
    /// overflow. Opening locks page scrolling behind the dialog, and closing restores the earlier
    /// style by setting overflow back to empty.
    /// </summary>
    private Task SetFullscreenChromeAsync(bool active)
    {
        var script = active
            ? "document.documentElement.classList.add('am-card-fullscreen-active');document.body.classList.add('am-card-fullscreen-active');document.documentElement.style.overflow='hidden';document.body.style.overflow='hidden';"
            : "document.documentElement.classList.remove('am-card-fullscreen-active');document.body.classList.remove('am-card-fullscreen-active');document.documentElement.style.overflow='';document.body.style.overflow='';";

        return JSRuntime.InvokeVoidAsync("eval", script).AsTask();
    }
}
