/*
 * Recalculates image-quality metrics for the selected captures and deletes selected captures,
 * keeping the grid's in-memory lists in step with the server. For each capture, metric
 * recalculation finds a readable file. That is either the local file or a cloud original
 * downloaded to a temporary path. The code then reads raw pixels, runs the analyzer and writes the
 * computed values into the file's embedded headers. It re-uploads the file when the capture is
 * cloud-backed, saves the metrics through the API and copies the server's answer onto the grid's
 * DTO. Progress and outcome are reported through the shared `_metricRecalculationStatus` string,
 * with a re-render after each change. The rest of the file declares the injected services, the
 * parameters and the list and filter state the grid works from.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Blazor.Model.AImage;
using Blazor.Services.Api.CloudStorage.Interfaces;
using Blazor.Services.Api.Client;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Core.AImage.Interfaces;
using Blazor.Services.Core.FITS.Interfaces;
using Blazor.Services.Api.AImage.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Microsoft.JSInterop;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class CapturedImagesGridView : ApplicationComponentBase
{
    /// <summary>
    /// Captures are processed strictly one after another, so the status can show a running
    /// "[n/total]" position. When nothing is selected the method returns without setting any
    /// message.
    /// </summary>
    private async Task RecalculateMetricsForSelectedAsync()
    {
        // `ToList` copies the selection into a new list, so the loop works on a fixed snapshot
        // even if `_selectedImages` is reassigned while the awaits below are pending.
        var candidates = _selectedImages.ToList();
        if (!candidates.Any())
        {
            return;
        }

        // Captures rejected by `CanRecalculateMetricsForImage` are dropped here and are not
        // counted as "skipped" in the final summary.
        var resolvableCandidates = candidates.Where(CanRecalculateMetricsForImage).ToList();
        if (!resolvableCandidates.Any())
        {
            _metricRecalculationStatus = "No supported selected captures are currently available for metric recalculation.";
            StateHasChanged();
            return;
        }

        _recalculatingMetrics = true;
        // The delete confirmation is closed so the two long-running actions are not offered at the
        // same time.
        _showDeleteConfirm = false;
        _metricRecalculationStatus = $"Recalculating metrics for {resolvableCandidates.Count} selected capture(s)...";
        StateHasChanged();

        var refreshed = 0;
        var skipped = 0;

        try
        {
            // With three resolvable captures the per-image messages run "[1/3]", "[2/3]", "[3/3]".
            // Any false result counts as skipped, including failures that were caught and reported
            // inside the per-image method.
            for (var index = 0; index < resolvableCandidates.Count; index++)
            {
                var image = resolvableCandidates[index];
                var result = await RecalculateMetricsForImageAsync(image, index + 1, resolvableCandidates.Count);
                if (result)
                {
                    refreshed++;
                }
                else
                {
                    skipped++;
                }
            }

            // This summary overwrites the last per-image message. Grades are not recomputed here,
            // which is why the message points the user to the regrade actions.
            _metricRecalculationStatus = $"Metric recalculation finished. Refreshed {refreshed}, skipped {skipped}. Run Regrade selected or Regrade all captures to refresh grading.";
            ApplyFilters();
        }
        finally
        {
            // The flag is cleared in `finally`, so the busy state ends even if an exception
            // escapes the loop.
            _recalculatingMetrics = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Returns true only when every step succeeds, and any step that fails sets a status message
    /// and returns false. The order is: resolve the file, read pixels, analyze, write headers,
    /// upload (cloud captures only), save through the API, then update the DTO. Headers are written
    /// before the upload so the uploaded original carries the new values. Exceptions from these
    /// steps are caught and shown in the status rather than propagated.
    /// </summary>
    private async Task<bool> RecalculateMetricsForImageAsync(CapturedImageDto image, int processed, int total)
    {
        // Declared outside the `try` so the `finally` block can still reach a temporary download
        // after an early return or an exception.
        CaptureMetricAnalysisSource analysisSource = null;
        CapturedImageOriginalDownloadResult cloudDownloadResult = null;

        try
        {
            _metricRecalculationStatus = $"[{processed}/{total}] Preparing {image.FileName}...";
            await InvokeAsync(StateHasChanged);

            analysisSource = await ResolveCaptureMetricAnalysisSourceAsync(image, processed, total);
            if (analysisSource is null)
            {
                return false;
            }

            cloudDownloadResult = analysisSource.CloudDownloadResult;

            _metricRecalculationStatus = $"[{processed}/{total}] Analyzing {image.FileName}...";
            await InvokeAsync(StateHasChanged);

            var (raw, width, height) = await FitsImageService.ReadRawPixelDataAsync(analysisSource.FilePath);
            // An empty buffer or a non-positive dimension means there is nothing to analyze, so
            // the capture is skipped before the analyzer is called.
            if (raw is null || raw.Length == 0 || width <= 0 || height <= 0)
            {
                _metricRecalculationStatus = $"[{processed}/{total}] Could not read raw pixel data for {image.FileName}.";
                await InvokeAsync(StateHasChanged);
                return false;
            }

            var analysis = await AstroImageAnalyzerService.AnalyzeImageForReviewAsync(raw, width, height, 3d);
            var updatedHeaders = BuildComputedMetricHeaders(image, analysis);

            // The header values are re-boxed as objects with case-insensitive keys. The file at
            // `FilePath` is changed in place, and for a local source that is the capture's own
            // file.
            var headersUpdated = await FitsMetadataService.UpdateEmbeddedHeadersAsync(analysisSource.FilePath, updatedHeaders.ToDictionary(pair => pair.Key, pair => (object)pair.Value, StringComparer.OrdinalIgnoreCase));
            if (!headersUpdated)
            {
                _metricRecalculationStatus = $"[{processed}/{total}] Could not update embedded headers for {image.FileName}.";
                await InvokeAsync(StateHasChanged);
                return false;
            }

            // Local-only captures stop at the header update. Cloud-backed ones have their stored
            // original replaced. The content type comes from the download result when one exists;
            // otherwise it is guessed from the extension.
            if (image.IsCloudAvailable)
            {
                _metricRecalculationStatus = cloudDownloadResult is null
                    ? $"[{processed}/{total}] Uploading refreshed original for {image.FileName}..."
                    : $"[{processed}/{total}] Uploading refreshed original for {image.FileName} ({FormatByteSize(cloudDownloadResult.BytesDownloaded)})...";
                await InvokeAsync(StateHasChanged);

                var replaceResult = await CloudStorageApiService.ReplaceCapturedImageOriginalAsync(
                    image.Id,
                    analysisSource.FilePath,
                    cloudDownloadResult?.ContentType ?? GuessContentType(analysisSource.FilePath));
                if (!replaceResult)
                {
                    _metricRecalculationStatus = $"[{processed}/{total}] Could not upload refreshed original for {image.FileName}.";
                    await InvokeAsync(StateHasChanged);
                    return false;
                }
            }

            _metricRecalculationStatus = $"[{processed}/{total}] Saving refreshed metrics for {image.FileName}...";
            await InvokeAsync(StateHasChanged);

            // `AverageFwhm` and `HfdPixels` come from the analysis, while altitude and airmass are
            // passed through unchanged from the existing DTO.
            var updatedImage = await CapturedImageService.RecalculateMetricsAsync(image.Id, new RecalculateCapturedImageMetricsRequestDto
            {
                AverageFwhm = analysis.AverageFwhm,
                HfdPixels = analysis.AverageHfd,
                StarCount = analysis.StarCount,
                Snr = analysis.SignalToNoiseRatio,
                Eccentricity = analysis.AverageEccentricity,
                MedianAdu = analysis.MedianAdu,
                BackgroundMean = analysis.BackgroundLevel,
                BackgroundNoise = analysis.NoiseLevel,
                AltitudeDegrees = image.AltitudeDegrees,
                Airmass = image.Airmass,
                AnalyzedAtUtc = DateTime.UtcNow
            });

            // When the save returns null, the file and any cloud copy already hold the new
            // headers, but the grid row keeps its old metric values.
            if (updatedImage is null)
            {
                _metricRecalculationStatus = $"[{processed}/{total}] Could not save refreshed metrics for {image.FileName}.";
                await InvokeAsync(StateHasChanged);
                return false;
            }

            // Copies the server's values onto the same DTO instance the grid holds, so the row
            // shows them without reloading.
            ApplyUpdatedCaptureMetrics(image, updatedImage);

            _metricRecalculationStatus = $"[{processed}/{total}] Recalculated metrics for {image.FileName}.";
            await InvokeAsync(StateHasChanged);
            return true;
        }
        catch (Exception ex)
        {
            _metricRecalculationStatus = $"[{processed}/{total}] Metric recalculation failed for {image.FileName}: {ex.Message}";
            await InvokeAsync(StateHasChanged);
            return false;
        }
        finally
        {
            // Only temporary downloads flagged with `DeleteWhenDone` are removed; local source
            // files are left in place. Deletion errors are swallowed so cleanup cannot change the
            // returned result.
            if (analysisSource?.DeleteWhenDone == true && File.Exists(analysisSource.FilePath))
            {
                try
                {
                    File.Delete(analysisSource.FilePath);
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// A local file is preferred. Failing that, a cloud-backed capture is downloaded to a unique
    /// temporary path. The method returns null, after setting a status message, when neither route
    /// yields a file on disk.
    /// </summary>
    private async Task<CaptureMetricAnalysisSource> ResolveCaptureMetricAnalysisSourceAsync(CapturedImageDto image, int processed, int total)
    {
        if (HasLocalMetricSource(image))
        {
            return new CaptureMetricAnalysisSource(image.FilePath, false, null);
        }

        if (!image.IsCloudAvailable)
        {
            _metricRecalculationStatus = $"[{processed}/{total}] {image.FileName} is not available locally or in cloud storage.";
            await InvokeAsync(StateHasChanged);
            return null;
        }

        var tempPath = BuildMetricRecalculationTempPath(image);
        // Each progress report rewrites the status text. The callback is synchronous, so the
        // render request is started without being awaited.
        var progress = new Progress<CloudDownloadProgressInfo>(info =>
        {
            _metricRecalculationStatus = BuildCloudMetricDownloadStatus(image, processed, total, info);
            InvokeAsync(StateHasChanged);
        });

        var downloadResult = await CloudStorageApiService.DownloadCapturedImageOriginalAsync(image.Id, tempPath, progress);
        // The result is checked against the disk as well as for null, so a reported path that does
        // not exist still counts as a failed download.
        if (downloadResult is null || string.IsNullOrWhiteSpace(downloadResult.FilePath) || !File.Exists(downloadResult.FilePath))
        {
            _metricRecalculationStatus = $"[{processed}/{total}] Could not download the cloud original for {image.FileName}.";
            await InvokeAsync(StateHasChanged);
            return null;
        }

        return new CaptureMetricAnalysisSource(downloadResult.FilePath, true, downloadResult);
    }

    /// <summary>
    /// Maps header keywords to invariant-culture strings. A null or blank value produces no entry
    /// at all. HFR is filled from the average HFD. GRDSCORE and GRADE copy the capture's current
    /// grade, which this flow does not recompute.
    /// </summary>
    private static Dictionary<string, string> BuildComputedMetricHeaders(CapturedImageDto image, ImageAnalysisResult analysis)
    {
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        AddMetricHeader(headers, "HFR", analysis.AverageHfd, "F2");
        AddMetricHeader(headers, "STARS", analysis.StarCount);
        AddMetricHeader(headers, "SNR", analysis.SignalToNoiseRatio, "F2");
        AddMetricHeader(headers, "ECCENT", analysis.AverageEccentricity, "F3");
        AddMetricHeader(headers, "MEDIAN", analysis.MedianAdu, "F0");
        AddMetricHeader(headers, "BKGMEAN", analysis.BackgroundLevel, "F2");
        AddMetricHeader(headers, "BKGSTD", analysis.NoiseLevel, "F2");
        AddMetricHeader(headers, "OBJCTALT", image.AltitudeDegrees, "F2");
        AddMetricHeader(headers, "AIRMASS", image.Airmass, "F3");
        AddMetricHeader(headers, "GRDSCORE", image.GradeScore);
        AddMetricHeader(headers, "GRADE", image.GradeBand);

        return headers;
    }

    /// <summary>
    /// `InvariantCulture` keeps the decimal separator a period. For example, 2.456 with "F2"
    /// becomes "2.46" even under a locale that uses commas.
    /// </summary>
    private static void AddMetricHeader(Dictionary<string, string> headers, string keyword, double? value, string format)
    {
        if (!value.HasValue)
        {
            return;
        }

        headers[keyword] = value.Value.ToString(format, CultureInfo.InvariantCulture);
    }

    private static void AddMetricHeader(Dictionary<string, string> headers, string keyword, int? value)
    {
        if (!value.HasValue)
        {
            return;
        }

        headers[keyword] = value.Value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Blank strings are skipped and the rest are trimmed, so padding never reaches the header.
    /// </summary>
    private static void AddMetricHeader(Dictionary<string, string> headers, string keyword, string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        headers[keyword] = value.Trim();
    }

    /// <summary>
    /// The name combines the capture Id in "N" form (32 hex digits, no hyphens) with a fresh Guid,
    /// so repeated downloads of one capture never share a path. Falling back to ".fits" keeps
    /// extension-based content-type guessing working.
    /// </summary>
    private static string BuildMetricRecalculationTempPath(CapturedImageDto image)
    {
        var extension = Path.GetExtension(image.FileName);
        if (string.IsNullOrWhiteSpace(extension))
        {
            extension = ".fits";
        }

        return Path.Combine(Path.GetTempPath(), $"astromanager-capture-metrics-{image.Id:N}-{Guid.NewGuid():N}{extension}");
    }

    /// <summary>
    /// The total is shown only when it is known and positive, and the percentage only when
    /// reported. For example: "[2/5] Downloading cloud original for x.fits: 1.5 MB / 3.0 MB (50%)".
    /// </summary>
    private static string BuildCloudMetricDownloadStatus(CapturedImageDto image, int processed, int total, CloudDownloadProgressInfo info)
    {
        var downloaded = FormatByteSize(info.BytesTransferred);
        if (info.TotalBytes.HasValue && info.TotalBytes.Value > 0)
        {
            var totalSize = FormatByteSize(info.TotalBytes.Value);
            var percent = info.Percent.HasValue ? $" ({info.Percent.Value:F0}%)" : string.Empty;
            return $"[{processed}/{total}] Downloading cloud original for {image.FileName}: {downloaded} / {totalSize}{percent}";
        }

        return $"[{processed}/{total}] Downloading cloud original for {image.FileName}: {downloaded}";
    }

    private static string GuessContentType(string filePath)
    {
        // Lower-casing makes the match case-insensitive, so ".FITS" maps to "image/fits". Unknown
        // extensions fall back to "application/octet-stream".
        return Path.GetExtension(filePath).ToLowerInvariant() switch
        {
            ".fit" or ".fits" or ".fts" => "image/fits",
            ".xisf" => "application/octet-stream",
            ".tif" or ".tiff" => "image/tiff",
            _ => "application/octet-stream"
        };
    }

    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or the TB suffix is reached. Bytes are
    /// shown whole and larger units with one decimal: 500 gives "500 B", 1536 gives "1.5 KB",
    /// 5242880 gives "5.0 MB".
    /// </summary>
    private static string FormatByteSize(long bytes)
    {
        string[] suffixes = { "B", "KB", "MB", "GB", "TB" };
        double size = bytes;
        var suffixIndex = 0;

        while (size >= 1024 && suffixIndex < suffixes.Length - 1)
        {
            size /= 1024;
            suffixIndex++;
        }

        var format = suffixIndex == 0 ? "F0" : "F1";
        return size.ToString(format, CultureInfo.InvariantCulture) + " " + suffixes[suffixIndex];
    }

    /// <summary>
    /// Copies only the metric fields, the cloud flag and `UpdatedAt`. Grade fields on the target
    /// keep their existing values.
    /// </summary>
    private static void ApplyUpdatedCaptureMetrics(CapturedImageDto target, CapturedImageDto source)
    {
        target.IsCloudAvailable = source.IsCloudAvailable;
        target.HfdPixels = source.HfdPixels;
        target.StarCount = source.StarCount;
        target.BackgroundMean = source.BackgroundMean;
        target.BackgroundNoise = source.BackgroundNoise;
        target.Snr = source.Snr;
        target.Eccentricity = source.Eccentricity;
        target.AltitudeDegrees = source.AltitudeDegrees;
        target.Airmass = source.Airmass;
        target.MedianAdu = source.MedianAdu;
        target.UpdatedAt = source.UpdatedAt;
    }

    /// <summary>
    /// Captures are deleted one at a time, and a false result simply leaves that capture in place.
    /// Only when none succeed does the method report failure; it returns early, but `finally` still
    /// clears the busy flag and re-renders.
    /// </summary>
    private async Task DeleteSelectedCaptureAsync()
    {
        var selectedImages = _selectedImages.ToList();
        if (!selectedImages.Any())
        {
            return;
        }

        _deletingCapture = true;
        _manualActionStatus = "Deleting capture...";
        StateHasChanged();

        try
        {
            var deletedCount = 0;
            var deletedIds = new HashSet<Guid>();
            foreach (var image in selectedImages)
            {
                var result = await CapturedImageService.DeleteCapturedImageAsync(image.Id);
                if (result)
                {
                    deletedCount++;
                    deletedIds.Add(image.Id);
                }
            }

            if (deletedCount == 0)
            {
                _manualActionStatus = "Failed to delete selected captures.";
                return;
            }

            // Only confirmed deletions are removed from both lists, so captures whose deletion
            // failed stay visible and selected.
            _images = _images.Where(i => !deletedIds.Contains(i.Id)).ToList();
            _selectedImages = _selectedImages.Where(i => !deletedIds.Contains(i.Id)).ToList();
            _showDeleteConfirm = false;
            // For example, two successes out of three selected produce "Deleted 2/3 selected
            // capture(s)."
            _manualActionStatus = $"Deleted {deletedCount}/{selectedImages.Count} selected capture(s).";
            ApplyFilters();
            await NotifySelectionChanged();
        }
        catch (Exception ex)
        {
            _manualActionStatus = "Delete error: " + ex.Message;
        }
        finally
        {
            _deletingCapture = false;
            StateHasChanged();
        }
    }

    [Inject] private IPlatformDetectionService PlatformDetectionService { get; set; }
    [Inject] private ILocalCalibrationService LocalCalibrationService { get; set; }
    [Inject] private IFitsMetadataService FitsMetadataService { get; set; }
    [Inject] private IFitsImageService FitsImageService { get; set; }
    [Inject] private IAstroImageAnalyzerService AstroImageAnalyzerService { get; set; }
    [Inject] private IClientLicenseApiService ClientLicenseApiService { get; set; }
    [Inject] private IImageGradingCriteriaSetApiService ImageGradingCriteriaSetApiService { get; set; }
    [Inject] private IImagingGoalApiService ImagingGoalService { get; set; }
    [Inject] private ICapturedImageApiService CapturedImageService { get; set; }
    [Inject] private ICloudStorageApiService CloudStorageApiService { get; set; }
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; }
    [Parameter] public bool LoadOnRender { get; set; } = true;
    [Parameter] public bool ShowClientActiveRegradeButton { get; set; } = true;
    [Parameter] public bool ShowRegradeActions { get; set; } = true;
    [Parameter] public bool ShowAssignActions { get; set; } = true;

    private List<CapturedImageDto> _images = [];
    private List<CapturedImageDto> _filteredImages = [];
    private readonly HashSet<Guid> _thumbnailBackfillInProgress = [];
    private readonly HashSet<Guid> _fullThumbnailBackfillInProgress = [];
    private readonly HashSet<Guid> _fullThumbnailBackfilledThisSession = [];
    private List<ImagingGoalDto> _goals = [];
    private List<CapturedImageDto> _selectedImages = [];
    private List<ImageGradingCriteriaSetDto> _criteriaSets = [];
    private bool _keepOriginalVariantDuringCalibration = true;
    /// <summary>
    /// The default matches the first entry of `_filterOptions`.
    /// </summary>
    private string _selectedFilter = "All";
    private string _selectedGoalId = "all";
    private string _assignToGoalId = "";

    private readonly List<string> _filterOptions =
    [
        "All",
        "L",
        "R",
        "G",
        "B",
        "Ha",
        "Oiii",
        "Sii"
    ];

    private readonly List<string> _gradeBands =
    [
        "A",
        "B",
        "C",
        "D",
        "E"
    ];

    private List<GoalOption> _goalOptions = [];
    private List<GoalOption> _assignableGoals = [];
    private List<PanelOption> _panelOptions = [];

    private class GoalOption
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
    }

    private class PanelOption
    {
        public int Number { get; set; }
        public string DisplayName { get; set; } = "";
    }

    /// <summary>
    /// `DeleteWhenDone` is true only for temporary cloud downloads. `CloudDownloadResult` is null
    /// for local sources; when present, it supplies the upload content type and the downloaded size
    /// shown in the status.
    /// </summary>
    private sealed record CaptureMetricAnalysisSource(
        string FilePath,
        bool DeleteWhenDone,
        CapturedImageOriginalDownloadResult CloudDownloadResult);
}
