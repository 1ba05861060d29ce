/*
 * Turns an IntegrationPreviewDto and its parts into display text and Tailwind CSS class strings.
 * Status checks compare the Status text, ignoring case, against fixed words. IsInProgress decides
 * whether cancel or delete is offered and whether the live message shows. Calibration names are
 * read by parsing CalibrationSummaryJson again on every call. The class holds no state, so the
 * helpers can be called in any order.
 */
using System.Globalization;
using System.Text.Json;
using Shared.Model.DTO.CloudStorage;
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// The labels, badges and calibration details of an integration preview that both captured-image
/// dialogs (CapturedImagesDialog and ViewCapturedImagesDialog) show.
/// </summary>
internal static class IntegrationPreviewLabels
{
    /// <summary>
    /// FilterName wins when it is not blank; otherwise the Filter value's ToString is used. The
    /// exposure is appended only when positive: a 300 s goal gives "Ha 300s", while 0 gives just
    /// "Ha".
    /// </summary>
    internal static string GetGoalLabel(ImagingGoalDto goal)
    {
        var filter = string.IsNullOrWhiteSpace(goal.FilterName) ? goal.Filter.ToString() : goal.FilterName;
        return goal.ExposureTimeSeconds > 0 ? $"{filter} {goal.ExposureTimeSeconds}s" : filter;
    }

    /// <summary>
    /// Only "Succeeded" counts, in any casing; a null Status gives false.
    /// </summary>
    internal static bool IsSucceeded(IntegrationPreviewDto preview) => string.Equals(preview.Status, "Succeeded", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Three states count as in progress; null, "Failed", "Succeeded" or any other text give false.
    /// </summary>
    internal static bool IsInProgress(IntegrationPreviewDto preview)
        => string.Equals(preview.Status, "Queued", StringComparison.OrdinalIgnoreCase)
           || string.Equals(preview.Status, "Running", StringComparison.OrdinalIgnoreCase)
           || string.Equals(preview.Status, "Processing", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Cancel and delete are complements, so exactly one of them is offered for any preview.
    /// </summary>
    internal static bool CanCancelIntegrationPreview(IntegrationPreviewDto preview) => IsInProgress(preview);

    internal static bool CanDeleteIntegrationPreview(IntegrationPreviewDto preview) => !IsInProgress(preview);

    internal static string GetIntegrationPreviewCardClass(IntegrationPreviewDto preview)
        => "w-full text-left rounded-lg p-1 transition hover:bg-white/80 dark:hover:bg-slate-800/60";

    /// <summary>
    /// A null status becomes empty before lowering. Both spellings of cancelled share one badge,
    /// and anything unmatched (queued, running, empty) gets the sky badge.
    /// </summary>
    internal static string GetIntegrationPreviewStatusBadgeClass(string? status) => (status ?? string.Empty).ToLowerInvariant() switch
    {
        "succeeded" => "inline-flex rounded-full bg-green-100 px-2 py-1 text-[11px] font-semibold text-green-700 dark:bg-green-900/40 dark:text-green-300",
        "failed" => "inline-flex rounded-full bg-red-100 px-2 py-1 text-[11px] font-semibold text-red-700 dark:bg-red-900/40 dark:text-red-300",
        "cancelled" or "canceled" => "inline-flex rounded-full bg-slate-200 px-2 py-1 text-[11px] font-semibold text-slate-700 dark:bg-slate-800 dark:text-slate-300",
        _ => "inline-flex rounded-full bg-sky-100 px-2 py-1 text-[11px] font-semibold text-sky-700 dark:bg-sky-900/40 dark:text-sky-300",
    };

    /// <summary>
    /// For example, 12 used of 20 source captures gives "12 / 20".
    /// </summary>
    internal static string GetIntegrationPreviewFrameProgressLabel(IntegrationPreviewDto preview)
        => $"{preview.UsedCaptureCount} / {preview.SourceCaptureCount}";

    internal static string GetIntegrationPreviewRuntimeLabel(IntegrationPreviewDto preview)
    {
        // A preview that never started shows "-" whatever its CompletedUtc holds.
        if (!preview.StartedUtc.HasValue)
        {
            return "-";
        }

        // While the run is unfinished, the clock is the current UTC time, so the label grows on
        // each render.
        var end = preview.CompletedUtc ?? DateTime.UtcNow;
        var runtime = end - preview.StartedUtc.Value;
        // 125 s gives TotalMinutes 2.08, so "2m 5s". 45 s gives "45s". A negative span, with the
        // start after the end, is clamped to "0s" by Math.Max.
        return runtime.TotalMinutes >= 1 ? $"{(int)runtime.TotalMinutes}m {runtime.Seconds}s" : $"{Math.Max(0, runtime.Seconds)}s";
    }

    internal static string FormatIntegrationPreviewScale(int scalePercent) => $"{scalePercent}% scale";

    /// <summary>
    /// A missing score means no lower bound and shows as "any"; a present score is formatted in the
    /// current culture.
    /// </summary>
    internal static string GetIntegrationPreviewMinimumGradeLabel(IntegrationPreviewDto preview)
        => preview.MinimumGradeScore.HasValue ? preview.MinimumGradeScore.Value.ToString(CultureInfo.CurrentCulture) : "any";

    /// <summary>
    /// Only "none", in any casing, reads as uncalibrated; null or any other mode shows "Auto
    /// calibration".
    /// </summary>
    internal static string GetIntegrationPreviewCalibrationModeChip(IntegrationPreviewDto preview)
        => string.Equals(preview.CalibrationMode, "none", StringComparison.OrdinalIgnoreCase) ? "Uncalibrated" : "Auto calibration";

    /// <summary>
    /// Returns the first property in document order whose name contains kind, ignoring case, and
    /// whose value is a non-blank string. Because the match is by substring, "masterDark" matches
    /// "dark". Blank JSON, a non-object root or malformed JSON all give null.
    /// </summary>
    internal static string? ReadCalibrationName(IntegrationPreviewDto preview, string kind)
    {
        if (string.IsNullOrWhiteSpace(preview.CalibrationSummaryJson))
        {
            return null;
        }

        try
        {
            // The using disposes the JsonDocument, which returns its pooled buffers.
            using var document = JsonDocument.Parse(preview.CalibrationSummaryJson);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            foreach (var property in document.RootElement.EnumerateObject())
            {
                // Properties whose values are numbers, objects or null are skipped even when their
                // names match.
                if (property.Name.Contains(kind, StringComparison.OrdinalIgnoreCase)
                    && property.Value.ValueKind == JsonValueKind.String
                    && !string.IsNullOrWhiteSpace(property.Value.GetString()))
                {
                    return property.Value.GetString();
                }
            }
        }
        catch (JsonException)
        {
        }

        return null;
    }

    /// <summary>
    /// Each Has/Get call parses the JSON again; nothing is cached between them.
    /// </summary>
    internal static bool HasIntegrationPreviewDarkCalibration(IntegrationPreviewDto preview) => ReadCalibrationName(preview, "dark") != null;

    internal static string? GetIntegrationPreviewDarkCalibrationName(IntegrationPreviewDto preview) => ReadCalibrationName(preview, "dark");

    internal static bool HasIntegrationPreviewFlatCalibration(IntegrationPreviewDto preview) => ReadCalibrationName(preview, "flat") != null;

    internal static string? GetIntegrationPreviewFlatCalibrationName(IntegrationPreviewDto preview) => ReadCalibrationName(preview, "flat");

    /// <summary>
    /// Shown only after a successful run in which calibration was requested yet neither a dark nor
    /// a flat name was found.
    /// </summary>
    internal static bool ShouldShowIntegrationPreviewNoCalibrationMatch(IntegrationPreviewDto preview)
        => IsSucceeded(preview)
           && !string.Equals(preview.CalibrationMode, "none", StringComparison.OrdinalIgnoreCase)
           && !HasIntegrationPreviewDarkCalibration(preview)
           && !HasIntegrationPreviewFlatCalibration(preview);

    /// <summary>
    /// The sigmaClip check ignores case. A missing sigma defaults to 3.0 with one decimal, so 2.5
    /// gives "Sigma clip 2.5"; a null or other method gives "No rejection".
    /// </summary>
    internal static string FormatIntegrationPreviewRejection(string? rejectionMethod, double? sigma)
        => string.Equals(rejectionMethod, "sigmaClip", StringComparison.OrdinalIgnoreCase)
            ? $"Sigma clip {(sigma ?? 3.0).ToString("0.0", CultureInfo.CurrentCulture)}"
            : "No rejection";

    /// <summary>
    /// A noise percent is preferred. Otherwise EstimatedNoiseSigma must have a value, since .Value
    /// throws when both are null. "0.##" turns 1.234 into "1.23" and 2 into "2".
    /// </summary>
    internal static string FormatIntegrationPreviewNoise(IntegrationPreviewDto preview)
        => preview.EstimatedNoisePercent.HasValue
            ? $"Noise {preview.EstimatedNoisePercent.Value.ToString("0.##", CultureInfo.CurrentCulture)}%"
            : $"Noise σ {preview.EstimatedNoiseSigma!.Value.ToString("0.##", CultureInfo.CurrentCulture)}";

    /// <summary>
    /// The message is shown only while the preview is in progress; finished previews give null.
    /// </summary>
    internal static string? GetIntegrationPreviewLiveStatusDetail(IntegrationPreviewDto preview)
        => IsInProgress(preview) ? preview.Message : null;
}
