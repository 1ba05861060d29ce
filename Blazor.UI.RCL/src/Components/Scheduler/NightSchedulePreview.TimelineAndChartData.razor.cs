/*
 * Turns a night schedule preview into the data the component renders: timeline rows with gap rows
 * between sessions, and chart series for target altitude, moon altitude, horizon altitude and a
 * "now" marker, all shown in observatory local time. BuildTimelineItems and BuildChartData each
 * clear their own collections and rebuild them from _preview, so both can run again after a new
 * preview arrives. Gap rows take their reason text from the preview's unscheduled slots through
 * GetGapReason and FormatGapReason. The selection handlers keep the session and skipped-target
 * selections exclusive and request a repaint.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Syncfusion.Blazor.Navigations;

namespace Blazor.UI.RCL.Components.Scheduler
{
    /// <summary>
    /// Component for displaying a comprehensive night schedule preview timeline.
    /// Shows scheduled sessions, gaps, and overall statistics.
    /// </summary>
    public partial class NightSchedulePreview : ApplicationComponentBase, IDisposable
    {
        #region Data Building

        /// <summary>
        /// Sessions are sorted by start time, and a gap row goes before any session that starts
        /// more than one minute after the previous end. For the first session, astronomical dusk
        /// counts as the previous end. Example: dusk at 20:10 UTC and a first session at 20:40 give
        /// a "30m" gap row ahead of it.
        /// </summary>
        private void BuildTimelineItems()
        {
            // Cleared before the empty check so a null or empty preview leaves an empty timeline
            // instead of stale rows.
            _timelineItems.Clear();

            if (_preview?.Sessions == null || !_preview.Sessions.Any())
            {
                return;
            }

            var orderedSessions = _preview.Sessions.OrderBy(s => s.StartTimeUtc).ToList();
            // When dusk is null, the HasValue check skips the leading gap. From the first session
            // on, the value is always set.
            DateTime? previousEndUtc = _preview.AstronomicalDusk;
            foreach (var session in orderedSessions)
            {
                // Add gap if there's time between previous end and this start (> 1 minute)
                if (previousEndUtc.HasValue && session.StartTimeUtc > previousEndUtc.Value.AddMinutes(1))
                {
                    // The F0 format rounds, so a 29.6 minute gap shows as "30m".
                    var gapMinutes = (session.StartTimeUtc - previousEndUtc.Value).TotalMinutes;
                    // Falls back to the localized "Gap" text when no unscheduled slot overlaps the
                    // gap or none has a reason.
                    var gapReason = GetGapReason(previousEndUtc.Value, session.StartTimeUtc) ?? localizer["Gap"];
                    _timelineItems.Add(new TimelineItem
                    {
                        IsGap = true,
                        StartTime = ToObservatoryTime(previousEndUtc.Value).ToString("HH:mm"),
                        EndTime = ToObservatoryTime(session.StartTimeUtc).ToString("HH:mm"),
                        Title = gapReason,
                        Duration = $"{gapMinutes:F0}m",
                        Tooltip = $"{ToObservatoryTime(previousEndUtc.Value):HH:mm} - {ToObservatoryTime(session.StartTimeUtc):HH:mm}: {gapReason}"
                    });
                }

                // The summary falls back to the filter name when empty, but the border colour and
                // badge class are chosen from the filter name alone.
                var filterName = session.EffectiveFilterName;
                var overlaySummary = !string.IsNullOrEmpty(session.FilterSummary)
                    ? session.FilterSummary
                    : filterName;

                // Add session
                _timelineItems.Add(new TimelineItem
                {
                    IsGap = false,
                    Session = session,
                    StartTime = ToObservatoryTime(session.StartTimeUtc).ToString("HH:mm"),
                    EndTime = ToObservatoryTime(session.EndTimeUtc).ToString("HH:mm"),
                    Title = session.TargetName + (session.PanelNumber.HasValue ? $" P{session.PanelNumber}" : ""),
                    Filter = filterName,
                    FilterSummary = overlaySummary,
                    Duration = $"{session.PlannedImagingMinutes:F0}m",
                    Exposures = $"{session.EstimatedExposures}",
                    MoonDistance = $"{session.MoonDistance:F0}",
                    BorderColor = GetSessionBorderColor(filterName),
                    FilterBadgeClass = GetFilterBadgeClass(filterName),
                    Tooltip = $"{session.TargetName}\n{ToObservatoryTime(session.StartTimeUtc):HH:mm} - {ToObservatoryTime(session.EndTimeUtc):HH:mm}\n{filterName}: ~{session.EstimatedExposures} exposures"
                });
                // Becomes the reference point for the next gap check and for the dawn gap after
                // the loop.
                previousEndUtc = session.EndTimeUtc;
            }

            // Check if there's dawn gap
            if (previousEndUtc.HasValue && _preview.AstronomicalDawn.HasValue)
            {
                // Reached only when sessions exist, because previousEndUtc is then a session end.
                // The row title is always the localized end-of-night text; the reason, or the
                // literal "Unused", appears only in the tooltip.
                if (_preview.AstronomicalDawn.Value > previousEndUtc.Value.AddMinutes(1))
                {
                    var gapMinutes = (_preview.AstronomicalDawn.Value - previousEndUtc.Value).TotalMinutes;
                    var gapReason = GetGapReason(previousEndUtc.Value, _preview.AstronomicalDawn.Value) ?? "Unused";
                    _timelineItems.Add(new TimelineItem
                    {
                        IsGap = true,
                        StartTime = ToObservatoryTime(previousEndUtc.Value).ToString("HH:mm"),
                        EndTime = ToObservatoryTime(_preview.AstronomicalDawn.Value).ToString("HH:mm"),
                        Title = localizer["EndOfNight"],
                        Duration = $"{gapMinutes:F0}m",
                        Tooltip = $"{ToObservatoryTime(previousEndUtc.Value):HH:mm} - {ToObservatoryTime(_preview.AstronomicalDawn.Value):HH:mm}: {gapReason}"
                    });
                }
            }
        }

        /// <summary>
        /// The minimum altitude and the now line are set before the empty-sessions return, so the
        /// chart still shows the marker and the threshold when nothing is scheduled. Series are
        /// then built per panel or per target, and moon and horizon points are merged across all of
        /// them.
        /// </summary>
        private void BuildChartData()
        {
            _chartData.Clear();
            _moonData.Clear();
            _horizonData.Clear();
            // Observatory minimum first, then the configured minimum, then 15 degrees.
            _minAltitude = _observatory?.MinAltitude ?? _configuration?.MinAltitudeDegrees ?? 15;
            
            // Update current time
            _nowTime = GetObservatoryNow();
            
            // Check if Now time is within night bounds
            _showNowLine = _preview?.AstronomicalDusk.HasValue == true 
                && _preview?.AstronomicalDawn.HasValue == true
                && _nowTime >= ToObservatoryTime(_preview!.AstronomicalDusk!.Value)
                && _nowTime <= ToObservatoryTime(_preview!.AstronomicalDawn!.Value);
            
            // Build now line data (vertical line from 0 to 90°)
            _nowLineData = _showNowLine
                ? new List<ChartDataPoint>
                {
                    new ChartDataPoint { Time = _nowTime, Altitude = 0 },
                    new ChartDataPoint { Time = _nowTime, Altitude = 90 }
                }
                : new List<ChartDataPoint>();

            // Series, moon and horizon lists stay empty here because they were cleared above.
            if (_preview?.Sessions == null || !_preview.Sessions.Any())
            {
                return;
            }

            var colorIndex = 0;
            // Colours are keyed by TargetId while series are keyed by panel, so panels of the same
            // target share a colour. The index wraps with modulo: with an 8-colour palette, the
            // 9th distinct target reuses the first colour.
            var targetColors = new Dictionary<Guid, string>();

            // GroupBy keeps the order in which each key first appears, so series follow the start
            // time of their earliest session.
            foreach (var sessionGroup in _preview.Sessions.OrderBy(s => s.StartTimeUtc).GroupBy(GetChartSeriesKey))
            {
                // The earliest session in the group supplies the target id and series name.
                var session = sessionGroup.First();
                // Merges the samples of every session in the group, keeps the first sample for
                // each timestamp and sorts them. This set feeds only the moon and horizon series;
                // the target line comes from BuildScheduledChartDataPoints.
                var groupedSessionData = sessionGroup
                    .SelectMany(GetPreferredChartAltitudeData)
                    .GroupBy(dp => dp.TimeUtc)
                    .Select(g => g.First())
                    .OrderBy(dp => dp.TimeUtc)
                    .ToList();
                var sessionChartPoints = BuildScheduledChartDataPoints(sessionGroup);

                // A group with no samples inside its session windows adds no series, and its
                // samples add no moon or horizon points either.
                if (sessionChartPoints.Any())
                {
                    if (!targetColors.ContainsKey(session.TargetId))
                    {
                        targetColors[session.TargetId] = _colorPalette[colorIndex % _colorPalette.Length];
                        colorIndex++;
                    }

                    _chartData.Add(new SessionChartData
                    {
                        TargetId = session.TargetId,
                        TargetName = GetChartSeriesName(session),
                        Color = targetColors[session.TargetId],
                        DataPoints = sessionChartPoints
                    });

                    // Collect moon data
                    foreach (var dp in groupedSessionData
                        .Where(d => d.MoonAltitude.HasValue && d.MoonAltitude > 0))
                    {
                        // Moon points are thinned across all series: a sample is skipped when any
                        // stored point lies within 10 minutes of it.
                        if (!_moonData.Any(m => Math.Abs((m.Time - ToObservatoryTime(dp.TimeUtc)).TotalMinutes) < 10))
                        {
                            _moonData.Add(new ChartDataPoint
                            {
                                Time = ToObservatoryTime(dp.TimeUtc),
                                Altitude = dp.MoonAltitude!.Value
                            });
                        }
                    }

                    // Collect horizon data
                    foreach (var dp in groupedSessionData)
                    {
                        var time = ToObservatoryTime(dp.TimeUtc);
                        // Horizon points are thinned the same way, with a 5 minute window.
                        if (!_horizonData.Any(h => Math.Abs((h.Time - time).TotalMinutes) < 5))
                        {
                            // Calculate horizon altitude from observatory profile or use min altitude
                            var horizonAlt = _observatory?.GetHorizonAltitudeForAzimuth(dp.Azimuth) ?? _minAltitude;
                            // Uses the observatory horizon profile at the sample's azimuth, or the
                            // minimum altitude when no observatory is loaded.
                            _horizonData.Add(new ChartDataPoint
                            {
                                Time = time,
                                Altitude = horizonAlt
                            });
                        }
                    }
                }
            }

            // Sort shared datasets
            _moonData = _moonData.OrderBy(m => m.Time).ToList();
            // Sorting is needed because points arrive series by series, not in time order.
            _horizonData = _horizonData.OrderBy(h => h.Time).ToList();
        }

        /// <summary>
        /// Prefers full-night samples when the list is non-empty, then the session's own samples,
        /// then an empty sequence. This lets moon and horizon curves span the whole night when that
        /// data exists.
        /// </summary>
        private IEnumerable<AltitudeDataPoint> GetPreferredChartAltitudeData(SchedulerPreviewSessionDto session)
        {
            return session.FullNightAltitudeData is { Count: > 0 }
                ? session.FullNightAltitudeData
                : session.AltitudeData ?? Enumerable.Empty<AltitudeDataPoint>();
        }

        /// <summary>
        /// Sessions of the same panel share one series. Sessions without a panel share their
        /// target's series.
        /// </summary>
        private string GetChartSeriesKey(SchedulerPreviewSessionDto session)
        {
            return session.PanelId?.ToString() ?? session.TargetId.ToString();
        }

        /// <summary>
        /// Builds the same title text as the timeline rows.
        /// </summary>
        private string GetChartSeriesName(SchedulerPreviewSessionDto session)
        {
            return session.TargetName + (session.PanelNumber.HasValue ? $" P{session.PanelNumber}" : "");
        }

        /// <summary>
        /// Concatenates each session's altitude samples that fall within its start and end, both
        /// inclusive. When the next session starts more than one minute after the previous one
        /// ends, a NaN point is placed one second after that end so the line breaks instead of
        /// bridging the idle time. Example: A ends 22:00 UTC and B starts 23:30 UTC, giving a NaN
        /// point at 22:00:01 converted to local time.
        /// </summary>
        private List<ChartDataPoint> BuildScheduledChartDataPoints(IEnumerable<SchedulerPreviewSessionDto> sessions)
        {
            var points = new List<ChartDataPoint>();
            var orderedSessions = sessions.OrderBy(s => s.StartTimeUtc).ToList();

            for (var sessionIndex = 0; sessionIndex < orderedSessions.Count; sessionIndex++)
            {
                var session = orderedSessions[sessionIndex];
                var scheduledPoints = (session.AltitudeData ?? new List<AltitudeDataPoint>())
                    .Where(dp => dp.TimeUtc >= session.StartTimeUtc && dp.TimeUtc <= session.EndTimeUtc)
                    .OrderBy(dp => dp.TimeUtc)
                    .Select(dp => new ChartDataPoint
                    {
                        Time = ToObservatoryTime(dp.TimeUtc),
                        Altitude = dp.Altitude
                    })
                    .ToList();

                // A session with no samples in its window adds nothing, not even a break point.
                if (!scheduledPoints.Any())
                {
                    continue;
                }

                // No break is added before the first plotted point. The comparison uses the
                // session immediately before in order, even if that one plotted nothing.
                if (points.Count > 0 && sessionIndex > 0)
                {
                    var previousSession = orderedSessions[sessionIndex - 1];
                    if (session.StartTimeUtc > previousSession.EndTimeUtc.AddMinutes(1))
                    {
                        points.Add(new ChartDataPoint
                        {
                            Time = ToObservatoryTime(previousSession.EndTimeUtc.AddSeconds(1)),
                            Altitude = double.NaN
                        });
                    }
                }

                points.AddRange(scheduledPoints);
            }

            return points;
        }

        #endregion

        #region UI Event Handlers

        /// <summary>
        /// Mutates the row in place; no repaint is requested here.
        /// </summary>
        private void ToggleSessionExpand(TimelineItem item)
        {
            item.IsExpanded = !item.IsExpanded;
        }

        private void OnAccordionExpanded(ExpandedEventArgs args)
        {
            // Stored so the component knows whether the accordion is currently open.
            _accordionExpanded = args.IsExpanded;
            
            // Auto-generate preview when accordion is expanded
            if (_accordionExpanded && _preview == null && ObservatoryId.HasValue && EquipmentId.HasValue)
            {
                // The preview is generated only on an expand while none exists and both ids are
                // set, so later expands reuse the existing preview.
                GeneratePreview(false);
            }
        }

        /// <summary>
        /// Clicking the selected session again deselects it. Selecting a different one clears any
        /// skipped-target selection.
        /// </summary>
        private void SelectSession(SchedulerPreviewSessionDto session)
        {
            // Toggle selection for session
            if (_selectedSessionTargetId == session.TargetId)
            {
                _selectedSessionTargetId = null;
            }
            else
            {
                _selectedSessionTargetId = session.TargetId;
                _selectedSkippedTargetId = null; // Clear skipped selection
                // Cleared so the curve of a previously selected skipped target does not linger.
                _selectedTargetAltitudeData.Clear(); // Clear altitude data for session selection
            }
            StateHasChanged();
        }

        /// <summary>
        /// Clicking the same skipped target again clears its selection and its curve. Otherwise its
        /// samples become the selected curve, converted to local time and sorted.
        /// </summary>
        private void SelectSkippedTarget(SchedulerPreviewSkippedTargetDto skipped)
        {
            // Toggle selection for skipped target
            if (_selectedSkippedTargetId == skipped.TargetId)
            {
                _selectedSkippedTargetId = null;
                _selectedTargetAltitudeData.Clear();
            }
            else
            {
                _selectedSkippedTargetId = skipped.TargetId;
                _selectedSessionTargetId = null; // Clear session selection
                
                // Set altitude data for skipped target
                if (skipped.AltitudeData != null && skipped.AltitudeData.Any())
                {
                    // Replaces the list with a new one instead of filling the existing one.
                    _selectedTargetAltitudeData = skipped.AltitudeData
                        .Select(dp => new ChartDataPoint
                        {
                            Time = ToObservatoryTime(dp.TimeUtc),
                            Altitude = dp.Altitude
                        })
                        .OrderBy(p => p.Time)
                        .ToList();
                }
                else
                {
                    _selectedTargetAltitudeData.Clear();
                }
            }
            StateHasChanged();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// 80 and above is green, 50 up to below 80 is yellow, anything lower is red. For example,
        /// 65 gives yellow.
        /// </summary>
        private string GetUtilizationColor(double percent)
        {
            return percent >= 80 ? "text-green-600 dark:text-green-400" :
                   percent >= 50 ? "text-yellow-600 dark:text-yellow-400" :
                   "text-red-600 dark:text-red-400";
        }

        /// <summary>
        /// A best candidate is appended only in weighted mode and only when both a name and a score
        /// exist, for example "&lt;reason&gt; Best: &lt;name&gt; (72.4)". The score is shown with
        /// one decimal.
        /// </summary>
        private string? FormatGapReason(UnscheduledSlotDto? slot)
        {
            if (slot == null)
            {
                return null;
            }

            var reason = slot.Reason;
            if (ShouldShowWeightedScores() && !string.IsNullOrWhiteSpace(slot.BestCandidateTargetName))
            {
                if (slot.BestCandidateScore.HasValue)
                {
                    reason = $"{reason} Best: {slot.BestCandidateTargetName} ({slot.BestCandidateScore.Value:F1})";
                }
            }

            return reason;
        }

        private string? GetGapReason(DateTime gapStartUtc, DateTime gapEndUtc)
        {
            if (_preview?.UnscheduledSlots == null || !_preview.UnscheduledSlots.Any())
            {
                return null;
            }

            // Keeps slots that overlap the gap; slots that only touch its edges are excluded.
            // Blank reasons are dropped, duplicates are removed case-insensitively, and at most
            // three reasons are kept, joined with " | ".
            var reasons = _preview.UnscheduledSlots
                .Where(s => s.StartTimeUtc < gapEndUtc && s.EndTimeUtc > gapStartUtc)
                .Select(FormatGapReason)
                .Where(r => !string.IsNullOrWhiteSpace(r))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(3)
                .ToList();

            if (reasons.Count <= 0)
            {
                return null;
            }

            return string.Join(" | ", reasons);
        }

        private string GetScoreContributionLabel(SchedulerScoreContributionDto contribution)
        {
            // Any metric not listed falls back to its enum name. These labels are fixed English
            // text, not localized.
            var metricLabel = contribution.Metric switch
            {
                SchedulerWeightedMetric.Priority => "Priority",
                SchedulerWeightedMetric.Altitude => "Altitude",
                SchedulerWeightedMetric.Observable => "Observable",
                SchedulerWeightedMetric.ToEndRatio => "Remaining",
                SchedulerWeightedMetric.MoonDistance => "Moon",
                SchedulerWeightedMetric.Completion => "Completion",
                _ => contribution.Metric.ToString()
            };

            return $"{metricLabel} {contribution.WeightedScore:F1}";
        }

        private bool ShouldShowWeightedScores()
        {
            // Returns false when no configuration is loaded.
            return _configuration?.PrioritizationMode == PrioritizationMode.Weighted;
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so "ha" or "H-alpha" gets the indigo
        /// default.
        /// </summary>
        private string GetSessionBorderColor(string filter)
        {
            return filter switch
            {
                "Ha" => "border-l-red-600",
                "OIII" => "border-l-cyan-500",
                "SII" => "border-l-amber-500",
                "R" => "border-l-red-500",
                "G" => "border-l-green-500",
                "B" => "border-l-blue-500",
                "L" => "border-l-gray-400",
                _ => "border-l-indigo-500"
            };
        }

        /// <summary>
        /// Matches the same filter names as GetSessionBorderColor, with indigo for anything else.
        /// </summary>
        private string GetFilterBadgeClass(string filter)
        {
            return filter switch
            {
                "Ha" => "bg-red-100 dark:bg-red-900 text-red-800 dark:text-red-200",
                "OIII" => "bg-cyan-100 dark:bg-cyan-900 text-cyan-800 dark:text-cyan-200",
                "SII" => "bg-amber-100 dark:bg-amber-900 text-amber-800 dark:text-amber-200",
                "R" => "bg-red-100 dark:bg-red-900 text-red-800 dark:text-red-200",
                "G" => "bg-green-100 dark:bg-green-900 text-green-800 dark:text-green-200",
                "B" => "bg-blue-100 dark:bg-blue-900 text-blue-800 dark:text-blue-200",
                "L" => "bg-gray-100 dark:bg-gray-700 text-gray-800 dark:text-gray-200",
                _ => "bg-indigo-100 dark:bg-indigo-900 text-indigo-800 dark:text-indigo-200"
            };
        }

        #endregion

        #region Sky Atlas Navigation

        /// <summary>
        /// A null session is ignored; otherwise the target card for that session's target is
        /// opened.
        /// </summary>
        private async Task ViewSessionTargetInSkyAtlas(SchedulerPreviewSessionDto session)
        {
            if (session == null)
                return;

            await OpenTargetCardAsync(session.TargetId, session.TargetName);
        }

        /// <summary>
        /// Opens the same target card as for scheduled sessions, using the skipped target's id and
        /// name.
        /// </summary>
        private async Task ViewSkippedTargetInSkyAtlas(SchedulerPreviewSkippedTargetDto skipped)
        {
            await OpenTargetCardAsync(skipped.TargetId, skipped.TargetName);
        }

        #endregion
    }
}
