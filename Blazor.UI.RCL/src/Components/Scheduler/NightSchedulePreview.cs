/*
 * Builds a what-if schedule for one night for the chosen observatory and equipment by running
 * SchedulingAlgorithm.GeneratePreviewAsync over the schedulable targets, then turns the result
 * into timeline and chart data. GeneratePreview is the central path. It is reached from parameter
 * changes and from the date, configuration and start-time pickers. It loads the observatory and
 * equipment, resolves a scheduler configuration and checks a per-component cache keyed by a
 * signature string, then loads targets and moon avoidance assignments before generating. Each run
 * cancels the previous one through a shared CancellationTokenSource and a version counter, so an
 * overtaken run stops at its next check. Times are worked in the observatory's time zone, and
 * hours before noon count as the previous night.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.DropDowns;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Services.Scheduler;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Components.Scheduler
{
    /// <summary>
    /// Component that displays a "what-if" preview of tonight's schedule
    /// </summary>
    public partial class NightSchedulePreview : ApplicationComponentBase, IDisposable
    {
        /// <summary>
        /// ObservatoryId and EquipmentId must both have values before any preview is generated.
        /// OnParametersSetAsync compares them against the last pair that produced a successful
        /// preview.
        /// </summary>
        [Parameter] public Guid? ObservatoryId { get; set; }
        [Parameter] public Guid? EquipmentId { get; set; }
        /// <summary>
        /// When set, ConfigurationId wins over the default in LoadConfigurations. Otherwise the
        /// configuration flagged IsDefault is selected, or else the first one in the list.
        /// </summary>
        [Parameter] public Guid? ConfigurationId { get; set; }
        /// <summary>
        /// When true, the first parameter pass does not generate anything. A preview then comes
        /// only from a picker event, an external GeneratePreview call, or an id change while
        /// ShowWithoutAccordion is set.
        /// </summary>
        [Parameter] public bool CollapsedByDefault { get; set; } = false;

        /// <summary>
        /// When true, renders the preview content directly without the Accordion wrapper.
        /// Used for embedding in SchedulerPreviewPage where the content is always visible.
        /// </summary>
        [Parameter] public bool ShowWithoutAccordion { get; set; } = false;

        /// <summary>
        /// Raised both when a preview is served from the signature cache and after a fresh
        /// successful generation, but not when a run fails, is skipped or is cancelled.
        /// </summary>
        [Parameter] public EventCallback<SchedulerPreviewDto> OnPreviewGenerated { get; set; }


        /// <summary>
        /// The config-change subscription comes first, so changes during the later awaits still
        /// reach the handler; Dispose removes it. The starting date uses the machine clock, so at
        /// 09:30 on 10 March it is 9 March; SyncPreviewDateForNowSelection corrects it to the
        /// observatory clock later. Any theme string other than the exact dark value gives the
        /// light chart theme. No preview is generated here; that is left to OnParametersSetAsync.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Subscribe to configuration changes
            ConfigStateService.ConfigurationsChanged += OnConfigurationsChanged;

            _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
            await EnsureMoonAvoidanceAssignmentsLoadedAsync();

            // If it's before noon, we're likely looking at the night that just ended
            _previewDate = DateTime.Now.Hour < 12 ? DateTime.Today.AddDays(-1) : DateTime.Today;

            // Set chart theme based on user preference
            var theme = await UserPreferenceService.GetCurrentThemeAsync();
            _chartTheme = theme == "tailwind3-dark"
                ? Syncfusion.Blazor.Theme.Tailwind3Dark
                : Syncfusion.Blazor.Theme.Tailwind3;

            await LoadConfigurations();
        }

        /// <summary>
        /// Only reloads the list and re-renders, through InvokeAsync, since the event may be raised
        /// outside the renderer's context. The current preview is not regenerated, and
        /// LoadConfigurations resets the selection to ConfigurationId or the default.
        /// </summary>
        private async Task OnConfigurationsChanged()
        {
            await LoadConfigurations();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Cancelling first makes an in-flight GeneratePreview fail its next cancellation check, or
        /// throw OperationCanceledException into its handled catch, before the token source is
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            _previewCts?.Cancel();
            _previewCts?.Dispose();
            ConfigStateService.ConfigurationsChanged -= OnConfigurationsChanged;
        }

        /// <summary>
        /// The first branch uses forceReload false, so a cached signature can be reused. The second
        /// forces regeneration, but only when content is already shown. Example: collapsed with no
        /// preview yet, a new equipment id regenerates only if ShowWithoutAccordion is set. Failed
        /// runs leave the last-loaded ids unchanged, so a later parameter pass tries again.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Only reload if observatory/equipment actually changed
            bool observatoryChanged = ObservatoryId != _lastLoadedObservatoryId;
            bool equipmentChanged = EquipmentId != _lastLoadedEquipmentId;

            if (ObservatoryId.HasValue && EquipmentId.HasValue)
            {
                if (_preview == null && !CollapsedByDefault)
                {
                    // First load, or not collapsed — generate
                    await GeneratePreview(forceReload: false);
                }
                else if (observatoryChanged || equipmentChanged)
                {
                    // Params changed — regenerate if content is already visible
                    if (_preview != null || ShowWithoutAccordion)
                    {
                        await GeneratePreview(forceReload: true);
                    }
                }
            }
        }

        /// <summary>
        /// Joins the inputs with '|' in the order observatory, equipment, date, configuration,
        /// start choice and time bucket. A missing id becomes "none" and a missing configuration
        /// "default". Example: in "Now" mode at 21:13 UTC the bucket is 21:10, so requests in the
        /// same five minutes share one cache entry; fixed start times use "static".
        /// </summary>
        private string BuildPreviewSignature()
        {
            var configId = _configuration?.Id ?? _selectedConfigId;
            var configKey = configId?.ToString() ?? "default";
            var observatoryKey = ObservatoryId?.ToString() ?? "none";
            var equipmentKey = EquipmentId?.ToString() ?? "none";
            var dateKey = GetEffectivePreviewDate().ToString("yyyy-MM-dd");
            var nowBucketKey = _selectedStartTime == "Now" ? GetNowSignatureBucketUtc().ToString("yyyy-MM-ddTHH:mm") : "static";

            return string.Join('|',
                observatoryKey,
                equipmentKey,
                dateKey,
                configKey,
                _selectedStartTime,
                nowBucketKey);
        }

        /// <summary>
        /// Fixed start choices keep the picker date. "Now" derives the night from the observatory
        /// clock, so the signature follows the real night even before _previewDate is synced.
        /// </summary>
        private DateTime GetEffectivePreviewDate()
        {
            if (_selectedStartTime != "Now")
            {
                return _previewDate.Date;
            }

            return GetNowPreviewDate();
        }

        /// <summary>
        /// Example: 02:40 on 11 March observatory time gives 10 March, and 14:00 on 11 March gives
        /// 11 March.
        /// </summary>
        private DateTime GetNowPreviewDate()
        {
            var observatoryNow = GetObservatoryNow();
            // Before noon belongs to the previous night
            return observatoryNow.Hour < 12 ? observatoryNow.Date.AddDays(-1) : observatoryNow.Date;
        }

        /// <summary>
        /// Falls back to the machine's local clock when no observatory is loaded or when the
        /// time-zone conversion throws.
        /// </summary>
        private DateTime GetObservatoryNow()
        {
            if (_observatory == null)
                return DateTime.Now;

            try
            {
                return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, _observatory.ObservatoryTimeZoneInfo);
            }
            catch
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Floors the minute to a multiple of five and drops the seconds, so 21:13:47 UTC becomes
        /// 21:10:00 UTC.
        /// </summary>
        private DateTime GetNowSignatureBucketUtc()
        {
            var utcNow = DateTime.UtcNow;
            var minuteBucket = utcNow.Minute - (utcNow.Minute % 5);
            return new DateTime(utcNow.Year, utcNow.Month, utcNow.Day, utcNow.Hour, minuteBucket, 0, DateTimeKind.Utc);
        }

        /// <summary>
        /// Called once the observatory has loaded, so the date passed to the algorithm matches the
        /// observatory's night and not the machine-clock estimate made at initialization.
        /// </summary>
        private void SyncPreviewDateForNowSelection()
        {
            if (_selectedStartTime != "Now")
                return;

            var nowPreviewDate = GetNowPreviewDate();
            if (_previewDate.Date != nowPreviewDate)
            {
                _previewDate = nowPreviewDate;
            }
        }

        /// <summary>
        /// The session cache is shared; a null or empty cache triggers an API fetch whose result is
        /// written back. On failure the error is only logged, and the previous list and selection
        /// stay; GeneratePreview loads the list again if it is still empty.
        /// </summary>
        private async Task LoadConfigurations()
        {
            try
            {
                // Use cached configurations from SessionData.
                // Only call the API if nothing is cached.
                var cached = SessionData.CachedSchedulerConfigurations;
                if (cached != null && cached.Any())
                {
                    _configurations = cached;
                }
                else
                {
                    _configurations = await ConfigurationService.GetConfigurationsAsync();
                    SessionData.CachedSchedulerConfigurations = _configurations;
                }

                // Set initial selection to default or specified ID
                var defaultConfig = _configurations.FirstOrDefault(c => c.IsDefault) ?? _configurations.FirstOrDefault();
                _selectedConfigId = ConfigurationId ?? defaultConfig?.Id;
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to load configurations");
            }
        }

        private string PreviewToolbarClass => "mb-4 night-preview-toolbar";

        /// <summary>
        /// Null unless the camera is flagged for manual filter changes. Any
        /// ManualFilterChangeSource other than AstroManager gets the N.I.N.A. wording.
        /// </summary>
        private string? ManualFilterPreviewHint
        {
            get
            {
                if (_equipment?.Camera?.ManualFilterChanges != true)
                {
                    return null;
                }

                return _equipment.Camera.ManualFilterChangeSource != EManualFilterChangeSource.AstroManager
                    ? "Manual filter mode: N.I.N.A. is the runtime source of truth for the active filter. This preview uses the configured equipment filters, but it cannot simulate every manual filter change during the night."
                    : "Manual filter mode: AstroManager is the runtime source of truth for the active filter. This preview uses the configured equipment filters, but it cannot simulate every manual filter change during the night.";
            }
        }

        private string PreviewControlGroupClass => "night-preview-toolbar__controls";
        private string PreviewStatsClass => "night-preview-toolbar__stats";
        /// <summary>
        /// On mobile platforms the pickers stretch to full width and the chart is shorter.
        /// </summary>
        private string ConfigurationWidth => _isMobilePlatform ? "100%" : "160px";
        private string DateWidth => _isMobilePlatform ? "100%" : "120px";
        private string StartWidth => _isMobilePlatform ? "100%" : "80px";
        private string ChartHeight => _isMobilePlatform ? "230px" : "280px";

        private string GetChartWrapperClass()
        {
            return _isMobilePlatform
                ? "chart-wrapper mb-6 w-full"
                : "chart-wrapper mb-6 w-full";
        }

        /// <summary>
        /// Picker handlers store the new value and call GeneratePreview without forceReload, so
        /// returning to an earlier combination is served from the signature cache.
        /// </summary>
        private async Task OnDateChanged(ChangedEventArgs<DateTime> args)
        {
            _previewDate = args.Value;
            await GeneratePreview();
        }

        private async Task OnConfigChanged(ChangeEventArgs<Guid?, SchedulerConfigurationDto> args)
        {
            _selectedConfigId = args.Value;
            await GeneratePreview();
        }

        private async Task OnStartTimeChanged(ChangeEventArgs<string, StartTimeOption> args)
        {
            // Handle null (e.g. when ClearButton is clicked or value is cleared)
            _selectedStartTime = args.Value ?? "Now";
            await GeneratePreview();
        }

        /// <summary>
        /// Returns a UTC instant, or null for no override. "Now" gives the current UTC time. Any
        /// other value is parsed as a time of day; hours below 12 go on the following calendar day.
        /// Example: preview date 10 March with "01:30" gives 11 March 01:30 observatory time, and
        /// "22:00" gives 10 March 22:00, before conversion to UTC. Unparseable text gives null.
        /// </summary>
        private DateTime? GetStartTimeOverride()
        {
            if (_selectedStartTime == "Now")
            {
                return DateTime.UtcNow;
            }

            if (TimeSpan.TryParse(_selectedStartTime, out var time))
            {
                var year = _previewDate.Year;
                var month = _previewDate.Month;
                var day = _previewDate.Day;

                if (time.Hours < 12)
                {
                    // After midnight belongs to the next civil morning.
                    var nextDate = _previewDate.Date.AddDays(1);
                    year = nextDate.Year;
                    month = nextDate.Month;
                    day = nextDate.Day;
                }

                var preferredObservatoryTime = new DateTime(
                    year,
                    month,
                    day,
                    time.Hours,
                    time.Minutes,
                    0,
                    DateTimeKind.Unspecified);

                return ToUtcFromObservatoryTime(preferredObservatoryTime);
            }
            return null;
        }

        /// <summary>
        /// The kind is forced to Unspecified because TimeZoneInfo.ConvertTimeToUtc with an explicit
        /// source zone throws when a Local or Utc kind does not match that zone. Times the zone
        /// rejects, such as one inside a daylight-saving gap, also throw and fall to the catch.
        /// Without an observatory, or on any exception, the input is returned unchanged.
        /// </summary>
        private DateTime ToUtcFromObservatoryTime(DateTime observatoryLocalTime)
        {
            if (_observatory == null)
            {
                return observatoryLocalTime;
            }

            try
            {
                var unspecifiedTime = observatoryLocalTime.Kind == DateTimeKind.Unspecified
                    ? observatoryLocalTime
                    : DateTime.SpecifyKind(observatoryLocalTime, DateTimeKind.Unspecified);

                return TimeZoneInfo.ConvertTimeToUtc(unspecifiedTime, _observatory.ObservatoryTimeZoneInfo);
            }
            catch
            {
                return observatoryLocalTime;
            }
        }

        /// <summary>
        /// Returns the chart's left edge in observatory time. In "Now" mode it is null when there
        /// is no dusk. It is the current time when that lies between dusk and dawn, and dusk
        /// otherwise. Example: dusk 20:00 and dawn 05:00 give 23:15 at 23:15, but dusk at 06:00. A
        /// fixed start before dusk or after dawn also falls back to dusk.
        /// </summary>
        private DateTime? GetChartStartTime()
        {
            var duskLocal = _preview?.AstronomicalDusk.HasValue == true
                ? ToObservatoryTime(_preview!.AstronomicalDusk!.Value)
                : (DateTime?)null;
            var dawnLocal = _preview?.AstronomicalDawn.HasValue == true
                ? ToObservatoryTime(_preview!.AstronomicalDawn!.Value)
                : (DateTime?)null;

            if (_selectedStartTime == "Now")
            {
                if (!duskLocal.HasValue)
                {
                    return null;
                }

                var nowLocal = ToObservatoryTime(DateTime.UtcNow);
                if (dawnLocal.HasValue && nowLocal > duskLocal.Value)
                {
                    return nowLocal < dawnLocal.Value ? nowLocal : duskLocal.Value;
                }

                return duskLocal;
            }

            var startTimeUtc = GetStartTimeOverride();
            if (startTimeUtc.HasValue)
            {
                var chartStart = ToObservatoryTime(startTimeUtc.Value);
                if (duskLocal.HasValue && chartStart < duskLocal.Value)
                {
                    return duskLocal;
                }

                if (dawnLocal.HasValue && chartStart > dawnLocal.Value)
                {
                    return duskLocal;
                }

                return chartStart;
            }

            return duskLocal;
        }

        /// <summary>
        /// Typed cases are tried first. Invariant-culture parsing comes before current-culture
        /// parsing, so ISO-style strings read the same under any browser culture. FromOADate throws
        /// for out-of-range doubles, which becomes null; a DateTimeOffset yields its clock time
        /// without the offset.
        /// </summary>
        private static DateTime? ResolveTooltipPointTime(object? pointX)
        {
            // Syncfusion can pass DateTime, DateTimeOffset, OLE Automation double, or string
            if (pointX == null)
                return null;

            // DateTime is the most common case for our date/time x-axis
            if (pointX is DateTime dt)
                return dt;

            if (pointX is DateTimeOffset dto)
                return dto.DateTime;

            // Double could be an OLE Automation date or other double-based value
            if (pointX is double d)
            {
                try
                {
                    return DateTime.FromOADate(d);
                }
                catch
                {
                    return null;
                }
            }

            var raw = pointX.ToString();
            if (string.IsNullOrWhiteSpace(raw))
                return null;

            if (DateTime.TryParse(raw, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AllowWhiteSpaces, out var parsed))
                return parsed;

            if (DateTime.TryParse(raw, out parsed))
                return parsed;

            return null;
        }

        /// <summary>
        /// Public, so a parent can also trigger or force generation. A signature cache hit returns
        /// early without running the algorithm.
        /// </summary>
        public async Task GeneratePreview(bool forceReload = false)
        {
            // Returns before the token source and loading flag are touched, so an earlier run
            // already in progress is not cancelled.
            if (!ObservatoryId.HasValue || !EquipmentId.HasValue)
            {
                _error = localizer["SelectObservatoryAndEquipment"];
                return;
            }

            // Computed against the previous successful run before anything changes, so
            // already-loaded observatory and equipment objects can be reused.
            var sameObsEquip = _lastLoadedObservatoryId == ObservatoryId &&
                _lastLoadedEquipmentId == EquipmentId;
            // The token stops the previous run's awaited work. The version number also lets an
            // older run notice, at the checks below, that a newer run has started.
            _previewCts?.Cancel();
            _previewCts?.Dispose();
            _previewCts = new CancellationTokenSource();
            CancellationToken cancellationToken = _previewCts.Token;
            var generationVersion = Interlocked.Increment(ref _previewGenerationVersion);

            _loading = true;
            _error = null;
            _loadingMessage = localizer["GeneratingPreview"];
            // Renders the loading state before the first await.
            StateHasChanged();

            try
            {
                // PHASE 1: Load data in parallel if needed
                var observatoryTask = (!sameObsEquip || _observatory == null)
                    ? this.RetryAsync(() => ObservatoryService.GetObservatoryByIdAsync(ObservatoryId.Value), maxRetries: 3, delayMs: 500)
                    : Task.FromResult(_observatory);

                var equipmentTask = (!sameObsEquip || _equipment == null)
                    ? this.RetryAsync(() => EquipmentService.GetEquipmentByIdAsync(EquipmentId.Value), maxRetries: 3, delayMs: 500)
                    : Task.FromResult(_equipment);

                // Both fetches run in parallel; an exception from either one reaches the general
                // catch below.
                await Task.WhenAll(observatoryTask, equipmentTask);
                _observatory = await observatoryTask;
                _equipment = await equipmentTask;
                SyncPreviewDateForNowSelection();

                // Stale-run check after the first awaits: a cancelled or superseded run returns
                // with no further changes.
                if (cancellationToken.IsCancellationRequested || generationVersion != _previewGenerationVersion)
                {
                    return;
                }

                _loadingMessage = localizer["GeneratingPreview"];

                // PHASE 2: Resolve configuration
                if (_configurations.Count == 0)
                {
                    // Covers a failed or empty LoadConfigurations. Unlike that method, this path
                    // does not write the fetched list back to the session cache.
                    var cached = SessionData.CachedSchedulerConfigurations;
                    var configs = cached != null && cached.Any()
                        ? cached
                        : await ConfigurationService.GetConfigurationsAsync();
                    _configurations = configs;
                }
                // A selected id that is not in the list gives null and the NoConfigurationFound
                // error; it does not fall back to the default.
                _configuration = _selectedConfigId.HasValue
                    ? _configurations.FirstOrDefault(c => c.Id == _selectedConfigId.Value)
                    : _configurations.FirstOrDefault(c => c.IsDefault) ?? _configurations.FirstOrDefault();

                if (_configuration == null)
                {
                    _error = localizer["NoConfigurationFound"];
                    return;
                }

                // Computed after the configuration is resolved and the date synced, so the key
                // reflects the inputs actually used.
                var requestSignature = BuildPreviewSignature();
                if (!forceReload && _previewCache.TryGetValue(requestSignature, out var cachedPreview))
                {
                    _preview = cachedPreview;
                    _lastGeneratedPreviewSignature = requestSignature;
                    BuildTimelineItems();
                    BuildChartData();
                    await OnPreviewGenerated.InvokeAsync(_preview);
                    await InvokeAsync(StateHasChanged);
                    return;
                }

                // If it's cached and no refresh is forced, we can skip heavy computation.
                if (!forceReload && sameObsEquip && _preview != null)
                {
                    if (_lastGeneratedPreviewSignature == requestSignature)
                    {
                        Console.WriteLine($"[PERF] NightSchedulePreview.GeneratePreview SKIPPED - already loaded for Obs={ObservatoryId}, Equip={EquipmentId}");
                        return;
                    }
                }

                // PHASE 3: Load targets + moon avoidance in parallel
                _loadingMessage = localizer["GeneratingPreview"];
                // Targets and moon assignments are fetched on every run that misses the cache,
                // whether or not the observatory and equipment changed.
                var targetsTask = TargetService.GetTargetsForSchedulingAsync(ObservatoryId.Value, EquipmentId.Value);
                var moonProfilesTask = MoonAvoidanceService.GetUserFilterAssignmentsAsync();
                await Task.WhenAll(targetsTask, moonProfilesTask);
                _targets = targetsTask.Result;
                _moonAvoidanceProfiles = moonProfilesTask.Result;

                // With no targets the run ends with an error; the previous _preview object is left
                // as it was.
                if (!_targets.Any())
                {
                    _error = localizer["NoTargetsAvailable"];
                    return;
                }

                if (cancellationToken.IsCancellationRequested || generationVersion != _previewGenerationVersion)
                {
                    return;
                }

                // PHASE 4: Generate preview
                _loadingMessage = localizer["GeneratingPreview"];
                StateHasChanged();
                // Progress<T> posts each report to the context captured here, and every report
                // triggers a re-render.
                IProgress<SchedulerProgress> progress = new Progress<SchedulerProgress>(p =>
                {
                    _loadingMessage = localizer["GeneratingPreview"];
                    StateHasChanged();
                });

                // Receives forceReload, so a forced regeneration passes the same flag on to the
                // meridian flip settings lookup.
                var meridianFlipSettings = await GetMeridianFlipSettingsAsync(forceReload);
                // Computed once and reused unchanged for the next-night call below.
                var startTimeOverride = GetStartTimeOverride();
                // Runs with a 5-minute time step and with both weather forecast and moon avoidance
                // enabled.
                _preview = await SchedulingAlgorithm.GeneratePreviewAsync(
                    _targets,
                    _configuration,
                    _observatory,
                    _moonAvoidanceProfiles,
                    _previewDate,
                    meridianFlipSettings,
                    useWeatherForecast: true,
                    useMoonAvoidance: true,
                    timeStepMinutes: 5,
                    startTimeOverride: startTimeOverride,
                    progress: progress,
                    cancellationToken: cancellationToken);

                // In "Now" mode, if the preview succeeded but we are already past dawn,
                // regenerate for the next night.
                if (_selectedStartTime == "Now" && _preview.Success)
                {
                    if (_preview.AstronomicalDawn.HasValue)
                    {
                        var observatoryNow = ToObservatoryTime(DateTime.UtcNow);
                        var observatoryDawn = ToObservatoryTime(_preview.AstronomicalDawn.Value);

                        // Example: preview date 10 March with dawn at 05:10 on 11 March and the
                        // observatory clock at 06:00 regenerates for 11 March. _previewDate
                        // advances only if that second run succeeds, and the result is cached
                        // under the signature computed before the switch.
                        if (observatoryNow > observatoryDawn)
                        {
                            var nextPreviewDate = _previewDate.AddDays(1);
                            _preview = await SchedulingAlgorithm.GeneratePreviewAsync(
                                _targets,
                                _configuration,
                                _observatory,
                                _moonAvoidanceProfiles,
                                nextPreviewDate,
                                meridianFlipSettings,
                                useWeatherForecast: true,
                                useMoonAvoidance: true,
                                timeStepMinutes: 5,
                                startTimeOverride: startTimeOverride,
                                progress: progress,
                                cancellationToken: cancellationToken);

                            if (_preview.Success)
                            {
                                _previewDate = nextPreviewDate;
                            }
                        }
                    }
                }

                // On failure the ids are not recorded as loaded, so the next parameter pass tries
                // again.
                if (!_preview.Success)
                {
                    _error = _preview.ErrorMessage ?? localizer["PreviewGenerationFailed"];
                    return;
                }

                // Bookkeeping for a successful run: the ids and signature are recorded and the
                // preview is cached under its signature.
                _lastLoadedObservatoryId = ObservatoryId;
                _lastLoadedEquipmentId = EquipmentId;
                _lastGeneratedPreviewSignature = requestSignature;
                _previewCache[requestSignature] = _preview;
                BuildTimelineItems();
                BuildChartData();

                await OnPreviewGenerated.InvokeAsync(_preview);
            }
            catch (OperationCanceledException)
            {
                // Expected: rapid user changes supersede stale generations.
            }
            catch (Exception ex)
            {
                // Every exception except cancellation is logged. When IsAuthError reports it as
                // auth-related, no error message is shown.
                Logger.LogError(ex, "Error generating night schedule preview");
                // Auth errors are transient while the user is not authenticated yet
                if (IsAuthError(ex))
                {
                    _error = null;
                    Logger.LogWarning("NightSchedulePreview: Auth error during load, user may not be authenticated yet");
                }
                else
                {
                    _error = ex.Message;
                }
            }
            finally
            {
                // Runs on every exit from the try, including the early returns and cancellation,
                // so the loading state always ends with a re-render.
                _loading = false;
                StateHasChanged();
            }
        }
    }
}
