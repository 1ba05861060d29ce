using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Shared.Model.Common;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using AstronomicalData = Shared.Model.DTO.Astro.AstronomicalData;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Shared.Services.Astronomy.Interfaces;

namespace Shared.Services.Astronomy
{
    /// <summary>
    /// Service for calculating imaging possibilities based on DSO, observatory, and filter settings
    /// </summary>
    public class ImagingPossibilitiesService : IImagingPossibilitiesService
    {
        private readonly IAstronomyService _astronomyService;
        private readonly ILogger<ImagingPossibilitiesService> _logger;

        // Cache for moon avoidance calculations
        private readonly ConcurrentDictionary<(Guid profileId, double illumination), double> _moonAvoidanceDistanceCache = new();
        private readonly ConcurrentDictionary<DateTime, MoonPositionDto> _moonPositionCache = new();

        /// <summary>
        /// Each call to the string-keyed overload replaces these two fields. The per-day
        /// calculations read filterAssignmentsByName from here rather than from a parameter.
        /// </summary>
        public Dictionary<string, MoonAvoidanceProfileDto> filterAssignmentsByName = new(StringComparer.OrdinalIgnoreCase);
        public List<MoonAvoidanceProfileDto> moonAvoidanceProfiles = new();
        public ImagingPossibilitiesService(
            IAstronomyService astronomyService,
            ILogger<ImagingPossibilitiesService> logger)
        {
            _astronomyService = astronomyService ?? throw new ArgumentNullException(nameof(astronomyService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<List<DailyImagingPossibility>> CalculateImagingPossibilitiesAsync(
            DeepSkyObjectDto dso,
            ObservatoryDto observatory,
            DateTime startDate,
            DateTime endDate,
            Dictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto>? filterAssignments,
            List<MoonAvoidanceProfileDto> moonAvoidanceProfiles)
        {
            // Convert to new signature with string keys
            var filterAssignmentsByName = filterAssignments?
                .Where(kvp => kvp.Value?.MoonAvoidanceProfile != null)
                .GroupBy(kvp => kvp.Key.ToString(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().Value.MoonAvoidanceProfile, StringComparer.OrdinalIgnoreCase)
                ?? new Dictionary<string, MoonAvoidanceProfileDto>(StringComparer.OrdinalIgnoreCase);

            return await CalculateImagingPossibilitiesAsync(dso, observatory, startDate, endDate, filterAssignmentsByName);
        }

        public async Task<List<DailyImagingPossibility>> CalculateImagingPossibilitiesAsync(
            DeepSkyObjectDto dso,
            ObservatoryDto observatory,
            DateTime startDate,
            DateTime endDate,
            Dictionary<string, MoonAvoidanceProfileDto> filterAssignmentsByName)
        {
            this.filterAssignmentsByName = filterAssignmentsByName ?? new Dictionary<string, MoonAvoidanceProfileDto>(StringComparer.OrdinalIgnoreCase);
            // These are the distinct non-null profiles by Id, so two filters sharing one profile
            // appear once.
            moonAvoidanceProfiles = this.filterAssignmentsByName.Values
                                        .Where(profile => profile != null)
                                        .Cast<MoonAvoidanceProfileDto>()
                                        .DistinctBy(profile => profile.Id)
                                        .ToList();


            // Generate list of dates
            var dates = new List<DateTime>();
            // Only the date parts are used and the end date is included. An end before the start
            // gives no dates and an empty result.
            for (var date = startDate.Date; date <= endDate.Date; date = date.AddDays(1))
            {
                dates.Add(date);
            }

            // Process dates in parallel with controlled concurrency
            var resultsBag = new ConcurrentBag<DailyImagingPossibility>();

            // Use SemaphoreSlim for better control than Parallel.ForEachAsync
            var maxConcurrency = Environment.ProcessorCount;
            // At most four nights run at once, whatever the core count, which limits concurrent
            // calls into the astronomy service.
            maxConcurrency = Math.Min(maxConcurrency, 4); // Cap at 4 for astronomy calculations
            var semaphore = new SemaphoreSlim(maxConcurrency);

            var tasks = dates.Select(async date =>
            {
                await semaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    var result = await CalculateDailyImagingPossibility(date, dso, observatory)
                        .ConfigureAwait(false);
                    resultsBag.Add(result);
                }
                finally
                {
                    semaphore.Release();
                }
            });

            await Task.WhenAll(tasks).ConfigureAwait(false);

            // ConcurrentBag keeps no insertion order, so the results are sorted by date here.
            return resultsBag.OrderBy(r => r.Date).ToList();
        }

        private async Task<DailyImagingPossibility> CalculateDailyImagingPossibility(
            DateTime date,
            DeepSkyObjectDto dso,
            ObservatoryDto observatory)
        {
            var result = new DailyImagingPossibility { Date = date };

            try
            {
                // Get astronomical data
                var astroData = await _astronomyService.GetAstronomicalDataAsync(observatory, date.AddHours(16)).ConfigureAwait(false);
                // If the service returns no astronomical twilight, reading .Value on a null throws
                // InvalidOperationException; the catch below then leaves the day with zero minutes
                // instead of failing the whole range.
                result.AstronomicalTwilightStart = astroData.AstronomicalBegin!.Value;
                result.AstronomicalTwilightEnd = astroData.AstronomicalEnd!.Value;
                result.MoonIllumination = astroData.MoonIlluminatedFraction;
                // Both flags come from the single illuminated fraction for the night. Values from
                // 0.10 to 0.90 inclusive are neither new nor full.
                result.IsNewMoon = result.MoonIllumination < 0.10;
                result.IsFullMoon = result.MoonIllumination > 0.90;

                // Calculate average moon angular distance during observation period
                result.AvgMoonDistance = await CalculateAverageMoonDistance(
                    result.AstronomicalTwilightStart,
                    result.AstronomicalTwilightEnd,
                    dso,
                    observatory).ConfigureAwait(false);

                // Build filter data dictionary with imaging window tracking
                var (namedFilterData, imagingWindowStart, imagingWindowEnd) = await CalculateFilterObservableMinutes(
                    result.AstronomicalTwilightStart,
                    result.AstronomicalTwilightEnd,
                    result.MoonIllumination,
                    dso,
                    observatory).ConfigureAwait(false);

                result.NamedFilterData = namedFilterData;

                // Convert string keys back to ECameraFilter keys
                result.FilterData = namedFilterData
                    .Where(kvp => Enum.TryParse<ECameraFilter>(kvp.Key, ignoreCase: true, out _))
                    .ToDictionary(
                        kvp => Enum.Parse<ECameraFilter>(kvp.Key, ignoreCase: true),
                        kvp => kvp.Value);

                // Calculate max imaging minutes across all filters
                result.TotalImagingMinutes = namedFilterData.Any()
                    ? namedFilterData.Values.Max(f => f.ImagingMinutes)
                    : 0;

                // Set max imaging window
                if (imagingWindowStart.HasValue && imagingWindowEnd.HasValue)
                {
                    // The window from CalculateFilterObservableMinutes is still in UTC. The
                    // per-filter windows are converted inside that method, so this is the only
                    // conversion for the overall window.
                    result.ImagingWindowStart = observatory.ConvertUtcToObservatoryTime(imagingWindowStart.Value);
                    result.ImagingWindowEnd = observatory.ConvertUtcToObservatoryTime(imagingWindowEnd.Value);
                }
            }
            catch (Exception ex)
            {
                // On any failure the result keeps its Date and any fields already set, and reports
                // zero minutes, so one bad night still yields an entry for every date.
                _logger?.LogWarning(ex, "Error calculating daily imaging possibility on {Date}", date);
                result.TotalImagingMinutes = 0;
            }

            return result;
        }

        /// <summary>
        /// Calculate observable minutes and imaging windows for all named filters.
        /// </summary>
        private async Task<(Dictionary<string, FilterImagingData>, DateTime?, DateTime?)> CalculateFilterObservableMinutes(
            DateTime observationStart,
            DateTime observationEnd,
            double avgMoonIllumination,
            DeepSkyObjectDto dso,
            ObservatoryDto observatory)
        {
            var filterDataDict = new Dictionary<string, FilterImagingData>(StringComparer.OrdinalIgnoreCase);

            try
            {
                // Group filters by Moon Avoidance Profile to avoid redundant calculations
                var profileResults = new Dictionary<Guid, int>();
                var profileWindows = new Dictionary<Guid, (DateTime?, DateTime?)>();

                // Filters are grouped by profile Id so each distinct profile is evaluated once per
                // night, however many filters share it.
                var profileGroups = filterAssignmentsByName
                    .Where(f => f.Value != null)
                    .GroupBy(f => f.Value!.Id)
                    .ToList();

                // Unmapped filters are those with a null profile. They get one shared calculation
                // with no moon check.
                var unmappedFilters = filterAssignmentsByName
                    .Where(f => f.Value == null)
                    .Select(f => f.Key)
                    .ToList();

                if (profileGroups.Count > 0)
                {
                    // Calculate observable minutes and windows for all mapped profiles in one pass
                    var filterAssignmentsByProfile = profileGroups.Select(g => g.First().Value!).ToList();
                    (profileResults, profileWindows) = await CalculateObservableMinutesAndWindowsMultipleProfiles(
                        observationStart,
                        observationEnd,
                        TimeSpan.FromMinutes(10), // Use 10-minute intervals for better granularity
                        filterAssignmentsByProfile,
                        null,
                        dso.RightAscension,
                        dso.Declination,
                        observatory
                    ).ConfigureAwait(false);
                }

                // Calculate for unmapped filters (no moon avoidance) if any exist
                var unmappedMinutes = 0;
                DateTime? unmappedWindowStart = null;
                DateTime? unmappedWindowEnd = null;

                if (unmappedFilters.Count > 0)
                {
                    // An empty profile list makes the core method key its single result under
                    // Guid.Empty, which is why the lookups below use Guid.Empty.
                    var (unmappedProfileResults, unmappedProfileWindows) = await CalculateObservableMinutesAndWindowsMultipleProfiles(
                        observationStart,
                        observationEnd,
                        TimeSpan.FromMinutes(10),
                        new List<MoonAvoidanceProfileDto>(), // No filter assignments = calculate for all minutes
                        null,
                        dso.RightAscension,
                        dso.Declination,
                        observatory
                    ).ConfigureAwait(false);
                    unmappedProfileResults.TryGetValue(Guid.Empty, out unmappedMinutes);

                    if (unmappedProfileWindows.TryGetValue(Guid.Empty, out var unmappedWindow))
                    {
                        unmappedWindowStart = unmappedWindow.Item1;
                        unmappedWindowEnd = unmappedWindow.Item2;
                    }
                }

                // Calculate window for the filters with max imaging minutes
                // Find which profile has the maximum imaging minutes
                DateTime? maxImagingWindowStart = null;
                DateTime? maxImagingWindowEnd = null;
                var maxImagingMinutes = 0;

                // Check mapped profiles
                foreach (var group in profileGroups)
                {
                    var profile = group.First().Value!;
                    var profileId = profile.Id;
                    var profileMinutes = 0;

                    // Get observable minutes for this profile
                    if (profileResults.Keys.Contains(profileId))
                    {
                        profileResults.TryGetValue(profileId, out profileMinutes);
                    }

                    // The comparison is strict, so on a tie the profile met first keeps the
                    // overall window. A profile with zero minutes never sets it.
                    if (profileMinutes > maxImagingMinutes && profileWindows.ContainsKey(profileId))
                    {
                        maxImagingMinutes = profileMinutes;
                        var (start, end) = profileWindows[profileId];
                        maxImagingWindowStart = start;
                        maxImagingWindowEnd = end;
                    }

                    // Add all filters in this group with the same window
                    foreach (var kvp in group)
                    {
                        DateTime? imagingWindowStart = null;
                        DateTime? imagingWindowEnd = null;

                        if (profileWindows.ContainsKey(profileId))
                        {
                            var (start, end) = profileWindows[profileId];
                            if (start.HasValue && end.HasValue)
                            {
                                imagingWindowStart = observatory.ConvertUtcToObservatoryTime(start.Value);
                                imagingWindowEnd = observatory.ConvertUtcToObservatoryTime(end.Value);
                            }
                        }

                        var filterImagingData = new FilterImagingData
                        {
                            RequiredMinMoonDistance = profile.CalculateAvoidanceDistance(avgMoonIllumination),
                            ImagingMinutes = profileMinutes,
                            ImagingWindowStart = imagingWindowStart,
                            ImagingWindowEnd = imagingWindowEnd
                        };

                        filterDataDict[kvp.Key] = filterImagingData;
                    }
                }

                // Handle unmapped filters
                if (unmappedFilters.Count > 0)
                {
                    // Check if unmapped filters have higher imaging time than mapped filters
                    if (unmappedMinutes > maxImagingMinutes)
                    {
                        maxImagingMinutes = unmappedMinutes;
                        maxImagingWindowStart = unmappedWindowStart;
                        maxImagingWindowEnd = unmappedWindowEnd;
                    }

                    foreach (var filterName in unmappedFilters)
                    {
                        filterDataDict[filterName] = new FilterImagingData
                        {
                            RequiredMinMoonDistance = 0,
                            ImagingMinutes = unmappedMinutes,
                            ImagingWindowStart = unmappedWindowStart != null ? observatory.ConvertUtcToObservatoryTime(unmappedWindowStart.Value) : null,
                            ImagingWindowEnd = unmappedWindowEnd != null ? observatory.ConvertUtcToObservatoryTime(unmappedWindowEnd.Value) : null
                        };
                    }
                }

                return (filterDataDict, maxImagingWindowStart, maxImagingWindowEnd);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Error calculating filter imaging data");

                // Fallback: return 0 minutes and no window for all filters
                foreach (var kvp in filterAssignmentsByName)
                {
                    filterDataDict[kvp.Key] = new FilterImagingData
                    {
                        RequiredMinMoonDistance = 0,
                        ImagingMinutes = 0
                    };
                }
                return (filterDataDict, null, null);
            }
        }

        /// <summary>
        /// Calculate total observable minutes within a time range, checking moon avoidance constraints at regular intervals.
        /// Returns the total number of minutes that satisfy the moon avoidance criteria.
        /// </summary>
        public async Task<int> CalculateObservableMinutes(
            DateTime observationStart,
            DateTime observationEnd,
            TimeSpan timeStep,
            MoonAvoidanceProfileDto? moonAvoidanceProfile,
            int? stopAtObservableMinutes,
            DeepSkyObjectDto dso,
            ObservatoryDto observatory,
            CancellationToken cancellationToken = default
        )
        {
            return await CalculateObservableMinutes(
                observationStart,
                observationEnd,
                timeStep,
                moonAvoidanceProfile,
                stopAtObservableMinutes,
                dso.RightAscension,
                dso.Declination,
                observatory,
                cancellationToken);
        }

        /// <summary>
        /// Calculate total observable minutes within a time range using DSO coordinates directly.
        /// This is optimized for plugin usage where DSO positions are pre-calculated for the entire period.
        /// </summary>
        public async Task<int> CalculateObservableMinutes(
            DateTime observationStart,
            DateTime observationEnd,
            TimeSpan timeStep,
            MoonAvoidanceProfileDto? moonAvoidanceProfile,
            int? stopAtObservableMinutes,
            double dsoRA,
            double dsoDEC,
            ObservatoryDto observatory,
            CancellationToken cancellationToken = default,
            double? precisionDegrees = null
        )
        {
            try
            {
                // Convert single profile to list for consistent processing
                var profiles = new List<MoonAvoidanceProfileDto>();
                if (moonAvoidanceProfile != null)
                {
                    profiles.Add(moonAvoidanceProfile);
                }

                // With no profile, the core method stores its result under Guid.Empty, so that key
                // is used for the lookup.
                var profileId = moonAvoidanceProfile?.Id ?? Guid.Empty;

                // Call the optimized multiple profiles method
                var results = await CalculateObservableMinutesMultipleProfiles(
                    observationStart,
                    observationEnd,
                    timeStep,
                    profiles,
                    stopAtObservableMinutes,
                    dsoRA,
                    dsoDEC,
                    observatory,
                    cancellationToken,
                    precisionDegrees);

                // Return the result for this specific profile (or Guid.Empty if no profiles)
                var result = 0;
                // A missing key, for example after the core method's own failure returns empty
                // dictionaries, yields 0.
                if (results.Keys.Contains(profileId)) results.TryGetValue(profileId, out result);
                return result;
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Error calculating observable minutes");
                return 0;
            }
        }

        /// <summary>
        /// Calculate observable minutes for multiple moon avoidance profiles in a single optimized pass.
        /// This method efficiently handles multiple filter assignments where each has its own moon avoidance settings.
        /// </summary>
        /// <param name="observationStart">Start time of observation window (UTC)</param>
        /// <param name="observationEnd">End time of observation window (UTC)</param>
        /// <param name="timeStep">Time interval between checks (e.g., 10 minutes)</param>
        /// <param name="moonAvoidanceProfiles">List of moon avoidance profiles to check simultaneously</param>
        /// <param name="stopAtObservableMinutes">Optional early exit when reaching this minute count</param>
        /// <param name="dsoRA">DSO Right Ascension in degrees</param>
        /// <param name="dsoDEC">DSO Declination in degrees</param>
        /// <param name="observatory">Observatory information</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <param name="precisionDegrees">Optional precision settings</param>
        /// <returns>Dictionary mapping profile IDs to their observable minutes</returns>
        public async Task<Dictionary<Guid, int>> CalculateObservableMinutesMultipleProfiles(
            DateTime observationStart,
            DateTime observationEnd,
            TimeSpan timeStep,
            List<MoonAvoidanceProfileDto> moonAvoidanceProfiles,
            int? stopAtObservableMinutes,
            double dsoRA,
            double dsoDEC,
            ObservatoryDto observatory,
            CancellationToken cancellationToken = default,
            double? precisionDegrees = null)
        {
            return (await CalculateObservableMinutesAndWindowsMultipleProfiles(
                observationStart, observationEnd, timeStep, moonAvoidanceProfiles,
                stopAtObservableMinutes, dsoRA, dsoDEC, observatory, cancellationToken, precisionDegrees)).Item1;
        }

        /// <summary>
        /// Core implementation that calculates both observable minutes and imaging windows for multiple profiles.
        /// </summary>
        public async Task<(Dictionary<Guid, int>, Dictionary<Guid, (DateTime?, DateTime?)>)> CalculateObservableMinutesAndWindowsMultipleProfiles(
            DateTime observationStart,
            DateTime observationEnd,
            TimeSpan timeStep,
            List<MoonAvoidanceProfileDto> moonAvoidanceProfiles,
            int? stopAtObservableMinutes,
            double dsoRA,
            double dsoDEC,
            ObservatoryDto observatory,
            CancellationToken cancellationToken = default,
            double? precisionDegrees = null)
        {
            try
            {
                var observableMinutes = new Dictionary<Guid, int>();
                var imagingWindows = new Dictionary<Guid, (DateTime?, DateTime?)>();
                // For each profile this holds the run in progress (its start, and its end as the
                // last sample plus one step) and the longest finished run in minutes.
                var windowTracking = new Dictionary<Guid, (DateTime? CurrentStart, DateTime? CurrentEnd, int MaxWindowMinutes)>();

                // Initialize observable minutes and windows for all profiles
                if (moonAvoidanceProfiles.Count > 0)
                {
                    foreach (var profile in moonAvoidanceProfiles)
                    {
                        observableMinutes[profile.Id] = 0;
                        imagingWindows[profile.Id] = (null, null);
                        windowTracking[profile.Id] = (null, null, 0);
                    }
                }
                else
                {
                    // Add empty Guid for cases where no moon avoidance is needed
                    observableMinutes[Guid.Empty] = 0;
                    imagingWindows[Guid.Empty] = (null, null);
                    windowTracking[Guid.Empty] = (null, null, 0);
                }

                // Closes the profile's open run and keeps it as its window when it is the longest
                // so far. The comparison is strict, so among runs of equal length the earliest one
                // is kept.
                void EndObservablePeriod(Guid profileId)
                {
                    var tracking = windowTracking[profileId];
                    if (tracking.CurrentStart.HasValue && tracking.CurrentEnd.HasValue)
                    {
                        var windowDuration = tracking.CurrentEnd.Value - tracking.CurrentStart.Value;
                        var windowMinutes = (int)windowDuration.TotalMinutes;

                        if (windowMinutes > tracking.MaxWindowMinutes)
                        {
                            imagingWindows[profileId] = (tracking.CurrentStart, tracking.CurrentEnd);
                            windowTracking[profileId] = (null, null, windowMinutes);
                        }
                        else
                        {
                            windowTracking[profileId] = (null, null, tracking.MaxWindowMinutes);
                        }
                    }
                }

                var currentTime = observationStart;
                // Moon data is requested from the chart service only when at least one profile
                // needs a distance check.
                var moonDistanceCheckRequired = moonAvoidanceProfiles.Count > 0;

                // Determine direction: forward if observationStart < observationEnd, backward if >
                var direction = observationStart < observationEnd ? 1 : -1;

                // Process time points to gather altitude and moon distance data
                while (true)
                {
                    // Get chart data for single time point with specified precision
                    var chartData = await _astronomyService.LoadChartDataForSpecificTimes(
                        dsoRA,
                        dsoDEC,
                        observatory,
                        new[] { currentTime },
                        moonDistanceCheckRequired,
                        cancellationToken,
                        precisionDegrees);

                    // An empty chart result stops the walk early. Minutes counted so far are kept
                    // and any open window is still closed off below.
                    if (!chartData.Any())
                        break;

                    // Only the first point is used, since exactly one time is requested per call.
                    var dataPoint = chartData.First();
                    var dsoAltitude = dataPoint.DsoPosition.Altitude;
                    var observatoryHorizonAltitude = dataPoint.ObservatoryHorizonAltitude;

                    // Check if DSO is observable (above horizon)
                    if (dsoAltitude >= observatoryHorizonAltitude)
                    {
                        // Accumulate observable minutes for each profile based on its moon avoidance settings
                        if (moonAvoidanceProfiles.Count > 0)
                        {
                            foreach (var profile in moonAvoidanceProfiles)
                            {
                                var profileIsObservable = true;

                                // Check moon avoidance if applicable
                                if (dataPoint.MoonPosition.Altitude > profile.MinMoonAltitudeDegrees)
                                {
                                    var requiredDistance = GetCachedAvoidanceDistance(
                                        profile.Id,
                                        dataPoint.MoonPosition.IlluminatedFraction,
                                        profile);
                                    profileIsObservable = (dataPoint.AngularDistanceToMoon >= requiredDistance);
                                }

                                // Count this minute if the profile considers it observable
                                if (profileIsObservable)
                                {
                                    // Each passing sample adds the whole step, truncated to whole
                                    // minutes. For example, a 90-second step adds 1 minute per
                                    // sample.
                                    observableMinutes[profile.Id] += (int)timeStep.TotalMinutes;

                                    // Track imaging window
                                    var tracking = windowTracking[profile.Id];
                                    if (!tracking.CurrentStart.HasValue)
                                    {
                                        // Start of a new observable period
                                        windowTracking[profile.Id] = (currentTime, currentTime.Add(timeStep), tracking.MaxWindowMinutes);
                                    }
                                    else
                                    {
                                        // Extend current observable period
                                        windowTracking[profile.Id] = (tracking.CurrentStart, currentTime.Add(timeStep), tracking.MaxWindowMinutes);
                                    }
                                }
                                else
                                {
                                    // End of observable period - finalize window if it's the longest so far
                                    EndObservablePeriod(profile.Id);
                                }
                            }
                        }
                        else
                        {
                            // No moon avoidance required - all observable time counts
                            observableMinutes[Guid.Empty] += (int)timeStep.TotalMinutes;

                            // Track imaging window
                            var tracking = windowTracking[Guid.Empty];
                            if (!tracking.CurrentStart.HasValue)
                            {
                                windowTracking[Guid.Empty] = (currentTime, currentTime.Add(timeStep), tracking.MaxWindowMinutes);
                            }
                            else
                            {
                                windowTracking[Guid.Empty] = (tracking.CurrentStart, currentTime.Add(timeStep), tracking.MaxWindowMinutes);
                            }
                        }

                        // Check early exit condition
                        if (stopAtObservableMinutes.HasValue)
                        {
                            // The early exit is only used with zero or one profile, because with
                            // several profiles the first dictionary entry would stand for just one
                            // of them.
                            if (moonAvoidanceProfiles.Count == 0 || moonAvoidanceProfiles.Count == 1)
                            {
                                // This is the time left until the observation end, not the time
                                // elapsed. For example, with 60 minutes counted, 30 left and a
                                // target of 120, 60 + 30 < 120 means the target cannot be reached,
                                // so the method returns at once.
                                var elapsedObservableMinutes = Math.Abs((observationEnd - currentTime).TotalMinutes);
                                if (stopAtObservableMinutes.HasValue && observableMinutes.First().Value + elapsedObservableMinutes < stopAtObservableMinutes)
                                {
                                    // This return skips the finalizing pass below, so a run still
                                    // open at this point is not written to imagingWindows.
                                    return (observableMinutes, imagingWindows);
                                }
                            }

                        }
                    }
                    else
                    {
                        // DSO below the horizon ends any observable period for every profile
                        foreach (var profileId in windowTracking.Keys.ToList())
                        {
                            EndObservablePeriod(profileId);
                        }
                    }

                    // Move to next time step
                    currentTime = currentTime.Add(TimeSpan.FromTicks(timeStep.Ticks * direction));

                    // Check loop termination
                    if (direction > 0 && currentTime > observationEnd)
                        break;
                    if (direction < 0 && currentTime < observationEnd)
                        break;
                }

                // Finalize any ongoing windows at the end of processing
                foreach (var profileId in windowTracking.Keys.ToList())
                {
                    // A run still open when the walk finishes is compared against the longest one,
                    // so a window lasting until dawn is not lost.
                    EndObservablePeriod(profileId);
                }

                return (observableMinutes, imagingWindows);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Error calculating observable minutes for multiple profiles");
                // On failure both dictionaries are empty rather than zero-filled, so callers must
                // read them with TryGetValue.
                return (new Dictionary<Guid, int>(), new Dictionary<Guid, (DateTime?, DateTime?)>());
            }
        }

        private async Task<double> CalculateAverageMoonDistance(DateTime observationStart, DateTime observationEnd, DeepSkyObjectDto dso, ObservatoryDto observatory)
        {
            try
            {
                // Calculate average moon position over the observation period
                var timeSpan = observationEnd - observationStart;
                // The moon is sampled once, at the middle of twilight-to-twilight. For example,
                // 20:00 to 04:00 gives 00:00.
                var midTime = observationStart.Add(timeSpan / 2);

                // Longitude is passed to this call with its sign reversed. The chart-data calls
                // elsewhere pass the observatory itself.
                var moonPosition = await _astronomyService.GetMoonPositionAsync(observatory.Latitude, observatory.Longitude * -1, observatory.Elevation, midTime).ConfigureAwait(false);

                // Calculate angular distance to DSO
                return await _astronomyService.CalculateAngularDistanceAsync(
                    dso.RightAscension, dso.Declination,
                    moonPosition.RightAscension, moonPosition.Declination).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Error calculating minimum moon distance for DSO {DsoId}", dso.Id);
                return 0;
            }
        }

        #region Caching Methods

        /// <summary>
        /// Entries are keyed by profile Id and never expire until ClearCaches runs, so a changed
        /// profile reusing an Id keeps its old distances until then.
        /// </summary>
        private double GetCachedAvoidanceDistance(Guid profileId, double illumination, MoonAvoidanceProfileDto profile)
        {
            // Illumination is rounded to two decimals for the key. For example, 0.456 and 0.4551
            // both map to 0.46, and whichever reaches this line first sets the cached distance for
            // both.
            var key = (profileId, Math.Round(illumination, 2));
            if (!_moonAvoidanceDistanceCache.TryGetValue(key, out var distance))
            {
                distance = profile.CalculateAvoidanceDistance(illumination);
                // Two threads may compute the same key at once. Both results come from the same
                // profile and illumination, so either write gives the same distance.
                _moonAvoidanceDistanceCache[key] = distance;
            }
            return distance;
        }
        public void ClearCaches()
        {
            _moonAvoidanceDistanceCache.Clear();
            _moonPositionCache.Clear();
        }

        #endregion
    }
}
