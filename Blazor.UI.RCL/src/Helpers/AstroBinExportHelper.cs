/*
 * Builds an acquisition CSV and a file name for a scheduled target. Rows come first from accepted
 * captured images, grouped by date, filter, duration, gain and rounded camera temperature. If no
 * image qualifies, rows come instead from the completed exposure counts of enabled imaging goals,
 * merged by filter and duration. The date, gain and sensorCooling columns appear only when at
 * least one row has a value for them. All numbers are written with invariant culture, so the
 * decimal separator is a dot.
 */
using System.Globalization;
using System.Text;

using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Helpers;

public static class AstroBinExportHelper
{
    public static string BuildCsv(ScheduledTargetDto target, IEnumerable<CapturedImageDto> capturedImages)
    {
        // Goal-based rows carry no date, gain or temperature, so when this fallback is used those
        // three columns drop out of the header.
        List<CsvRow> rows = BuildRowsFromCapturedImages(capturedImages).ToList();
        if (rows.Count == 0)
        {
            rows = BuildRowsFromCompletedGoals(target).ToList();
        }

        // Each optional column is decided across all rows, and a row without a value gets an empty
        // cell, so every line keeps the header's column count.
        bool includeDate = rows.Any(r => !string.IsNullOrWhiteSpace(r.Date));
        bool includeGain = rows.Any(r => r.Gain.HasValue);
        bool includeSensorCooling = rows.Any(r => r.SensorCooling.HasValue);

        List<string> header = new();
        if (includeDate)
        {
            header.Add("date");
        }
        header.Add("number");
        header.Add("duration");
        if (includeGain)
        {
            header.Add("gain");
        }
        if (includeSensorCooling)
        {
            header.Add("sensorCooling");
        }

        StringBuilder csv = new();
        csv.AppendLine(string.Join(",", header));

        foreach (CsvRow row in rows)
        {
            List<string> values = new();
            if (includeDate)
            {
                values.Add(Escape(row.Date ?? string.Empty));
            }
            values.Add(row.Number.ToString(CultureInfo.InvariantCulture));
            // Up to four decimals with trailing zeros dropped: 300 becomes "300" and 2.5 becomes
            // "2.5".
            values.Add(FormatDecimal(row.DurationSeconds, 4));
            if (includeGain)
            {
                values.Add(row.Gain.HasValue ? FormatDecimal(row.Gain.Value, 2) : string.Empty);
            }
            if (includeSensorCooling)
            {
                values.Add(row.SensorCooling?.ToString(CultureInfo.InvariantCulture) ?? string.Empty);
            }

            csv.AppendLine(string.Join(",", values));
        }

        // TrimEnd removes the last line break from AppendLine. With no rows at all, the result is
        // only the header "number,duration".
        return csv.ToString().TrimEnd();
    }

    public static string BuildFileName(ScheduledTargetDto target)
    {
        // Every character invalid in a file name becomes an underscore, and a null name becomes
        // "target". A name that is empty after trimming, such as all spaces, also falls back to
        // "target".
        string safeName = new((target.Name ?? "target").Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch).ToArray());
        safeName = safeName.Trim();
        if (string.IsNullOrWhiteSpace(safeName))
        {
            safeName = "target";
        }

        return $"{safeName}_astrobin_acquisitions.csv";
    }

    private static IEnumerable<CsvRow> BuildRowsFromCapturedImages(IEnumerable<CapturedImageDto>? capturedImages)
    {
        if (capturedImages is null)
        {
            return Enumerable.Empty<CsvRow>();
        }

        // Only accepted images with a positive exposure are counted. Rejected or zero-length
        // frames never reach a group.
        return capturedImages
            .Where(i => i.IsAccepted && i.ExposureTimeSeconds > 0)
            .GroupBy(i =>
            {
                string date = i.CapturedAt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                string filter = i.Filter.ToString();
                decimal duration = NormalizeDecimal(i.ExposureTimeSeconds, 4);
                // A gain of zero or below counts as absent. Such frames get no gain value and do
                // not by themselves add the gain column.
                decimal? gain = i.Gain > 0 ? NormalizeDecimal(i.Gain, 2) : null;
                // Rounds half away from zero to whole degrees: -10.5 gives -11, and -10.4 and
                // -10.2 both give -10, so those frames share a row.
                int? sensorCooling = i.CameraTemperature.HasValue
                    ? (int)Math.Round(i.CameraTemperature.Value, MidpointRounding.AwayFromZero)
                    : null;
                return (date, filter, duration, gain, sensorCooling);
            })
            .OrderBy(g => g.Key.date, StringComparer.Ordinal)
            .ThenBy(g => g.Key.filter, StringComparer.OrdinalIgnoreCase)
            .ThenBy(g => g.Key.duration)
            .Select(g => new CsvRow
            {
                Date = g.Key.date,
                FilterKey = g.Key.filter,
                DurationSeconds = g.Key.duration,
                Number = g.Count(),
                Gain = g.Key.gain,
                SensorCooling = g.Key.sensorCooling
            });
    }

    private static IEnumerable<CsvRow> BuildRowsFromCompletedGoals(ScheduledTargetDto? target)
    {
        // Goals with the same filter and duration, possibly from different panels, merge into one
        // row. The first row seen is kept and its Number grows: two panels with 20 × 300 s Ha each
        // give one row of 40.
        Dictionary<(string FilterKey, decimal DurationSeconds), CsvRow> aggregated = new();
        foreach (CsvRow row in BuildCompletedGoalRows(target))
        {
            var key = (row.FilterKey, row.DurationSeconds);
            if (!aggregated.TryGetValue(key, out CsvRow? existing))
            {
                aggregated[key] = row;
                continue;
            }

            existing.Number += row.Number;
        }

        return aggregated.Values
            .Where(r => r.Number > 0)
            .OrderBy(r => r.FilterKey, StringComparer.OrdinalIgnoreCase)
            .ThenBy(r => r.DurationSeconds);
    }

    private static IEnumerable<CsvRow> BuildCompletedGoalRows(ScheduledTargetDto? target)
    {
        // Uses the goals of enabled panels for a mosaic that has panels, and the target's own
        // goals otherwise.
        if (target!.IsMosaic && target.Panels is { Count: > 0 })
        {
            List<ScheduledTargetPanelDto> enabledPanels = target.Panels.Where(p => p.IsEnabled).ToList();
            if (target.UseCustomPanelGoals)
            {
                // With custom panel goals, both custom and template goals on enabled panels are
                // counted. Only goals that are enabled and have completed exposures are included.
                foreach (PanelImagingGoalDto goal in enabledPanels
                             .SelectMany(p => p.ImagingGoals)
                             .Where(g => g.IsCustomGoal && g.IsEnabled && g.CompletedExposures > 0))
                {
                    yield return CreateCompletedGoalRow(goal.Filter.ToString(), goal.ExposureTimeSeconds, goal.CompletedExposures);
                }

                foreach (PanelImagingGoalDto templateGoal in enabledPanels
                             .SelectMany(p => p.ImagingGoals)
                             .Where(g => !g.IsCustomGoal && g.IsEnabled && g.CompletedExposures > 0))
                {
                    yield return CreateCompletedGoalRow(templateGoal.Filter.ToString(), templateGoal.ExposureTimeSeconds, templateGoal.CompletedExposures);
                }
            }
            else
            {
                foreach (PanelImagingGoalDto goal in enabledPanels
                             .SelectMany(p => p.ImagingGoals)
                             .Where(g => g.IsEnabled && g.CompletedExposures > 0))
                {
                    yield return CreateCompletedGoalRow(goal.Filter.ToString(), goal.ExposureTimeSeconds, goal.CompletedExposures);
                }
            }
        }
        else
        {
            foreach (ImagingGoalDto goal in target.ImagingGoals.Where(g => g.IsEnabled && g.CompletedExposures > 0))
            {
                yield return CreateCompletedGoalRow(goal.Filter.ToString(), goal.ExposureTimeSeconds, goal.CompletedExposures);
            }
        }
    }

    private static CsvRow CreateCompletedGoalRow(string? filterKey, int exposureTimeSeconds, int completedExposures) => new()
    {
        FilterKey = filterKey,
        DurationSeconds = NormalizeDecimal(exposureTimeSeconds, 4),
        Number = completedExposures
    };

    /// <summary>
    /// Rounds in decimal, half away from zero, so the grouping keys compare exactly. Durations that
    /// differ only beyond the fourth decimal fall into the same row.
    /// </summary>
    private static decimal NormalizeDecimal(double value, int decimals)
        => Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), decimals, MidpointRounding.AwayFromZero);

    private static decimal NormalizeDecimal(int value, int decimals)
        => Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), decimals, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Builds the pattern "0.####" for four decimals, so trailing zeros and a bare point never
    /// appear.
    /// </summary>
    private static string FormatDecimal(decimal value, int maxDecimals)
        => value.ToString("0." + new string('#', maxDecimals), CultureInfo.InvariantCulture);

    /// <summary>
    /// A value containing a comma, quote, CR or LF is wrapped in quotes with inner quotes doubled,
    /// so a"b becomes "a""b".
    /// </summary>
    private static string Escape(string value)
    {
        if (!value.Contains(',') && !value.Contains('"') && !value.Contains('\n') && !value.Contains('\r'))
        {
            return value;
        }

        return '"' + value.Replace("\"", "\"\"", StringComparison.Ordinal) + '"';
    }

    /// <summary>
    /// Number, Gain and SensorCooling are settable so rows can be aggregated in place. FilterKey is
    /// used only to group and sort and is never written to the CSV.
    /// </summary>
    private sealed class CsvRow
    {
        public string? Date { get; init; }
        public required string? FilterKey { get; init; }
        public required decimal DurationSeconds { get; init; }
        public int Number { get; set; }
        public decimal? Gain { get; set; }
        public int? SensorCooling { get; set; }
    }
}
