/*
 * Loads the target's captures, narrows them through the grid's filters, and backfills missing
 * thumbnails from local files. It also prepares the paths, match requests and summaries used by
 * local and cloud calibration. Parameters drive loading: a new target resets panel and selection,
 * a changed InitialImages list replaces the captures, and LoadOnRender triggers at most one
 * service load per target. LoadImages fills goal options, the target's licence, licence lookups,
 * filter options and panel options in that order before the filter pass. Cloud calibration
 * downloads an original, matches local masters, writes a calibrated copy and uploads it, recording
 * every temporary path in a list the caller owns.
 */
using System.Text.Json;
using Blazor.Model.AImage;
using Blazor.UI.RCL.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Loading, filtering and the local/cloud calibration steps of the captured-images grid.
/// </summary>
public partial class CapturedImagesGridView
{
    private static readonly string[] GradeBands = ["A", "B", "C", "D", "E"];

    [Inject] private ILogger<CapturedImagesGridView> Logger { get; set; } = default!;

    [Parameter] public Guid TargetId { get; set; }
    [Parameter] public List<CapturedImageDto>? InitialImages { get; set; }
    [Parameter] public bool IsMosaic { get; set; }
    [Parameter] public int? InitialPanelNumber { get; set; }
    [Parameter] public string? ObservatoryTimezone { get; set; }
    [Parameter] public bool EnableManualActions { get; set; }
    [Parameter] public EventCallback<CapturedImageDto> OnCapturedImageClick { get; set; }
    [Parameter] public EventCallback<ImageHistoryItemDto> OnImageClick { get; set; }
    [Parameter] public EventCallback<List<Guid>> SelectedImageIdsChanged { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        // Nothing loads or resets until a target id is set.
        if (TargetId == Guid.Empty)
        {
            return;
        }

        // A new target resets the panel filter to the one the caller opened with.
        var targetChanged = _lastLoadedTargetId != TargetId;
        // The signature is seeded with the count and folds in each id in order. A list with the
        // same ids in a different order, or with one more or one fewer, therefore counts as
        // changed; a null list gives 0.
        var signature = InitialImages == null ? 0 : InitialImages.Aggregate(InitialImages.Count, (hash, image) => HashCode.Combine(hash, image.Id));
        if (targetChanged)
        {
            _lastLoadedTargetId = TargetId;
            // Clearing the flag lets LoadOnRender load the new target once.
            _hasAttemptedLoadForTarget = false;
            _selectedPanelNumber = InitialPanelNumber;
            _selectedImages = [];
        }

        // Captures passed in replace the current list only when the target or the list signature
        // changed. Re-rendering the parent with the same list keeps the current captures.
        if (InitialImages != null && (targetChanged || signature != _lastInitialImageSignature))
        {
            _lastInitialImageSignature = signature;
            // Captures are kept newest first, the same order LoadImages uses.
            _images = InitialImages.OrderByDescending(image => image.CapturedAt).ToList();
            ApplyFilters();
        }

        // The flag is set before the await, so a parameter update arriving during the load does
        // not start a second one.
        if (LoadOnRender && !_hasAttemptedLoadForTarget)
        {
            _hasAttemptedLoadForTarget = true;
            await LoadImages();
        }
    }

    private async Task LoadImages()
    {
        _loading = true;
        try
        {
            // A null reply counts as no captures, and thumbnails are requested along with the
            // list.
            _images = (await CapturedImageService.GetByTargetAsync(TargetId, includeThumbnails: true) ?? [])
                .OrderByDescending(image => image.CapturedAt)
                .ToList();
            // Licence lookups must follow the licence taken from the captures, because they may
            // clear it.
            await LoadImagingGoalOptionsAsync();
            // The target's licence is the first non-empty client licence id among the captures,
            // newest first; with none, it is null.
            _clientLicenseIdForTarget = _images.Select(image => image.ClientLicenseId).FirstOrDefault(id => id != Guid.Empty) is var id && id != Guid.Empty ? id : null;
            await LoadFilterLicenseLookupsAsync();
            await LoadAvailableFilters();
            // Each distinct panel number is listed once in ascending order; panels 3, 1 and 3 give
            // "Panel 1" and "Panel 3".
            _panelOptions = _images.Where(image => image.PanelNumber.HasValue)
                .Select(image => image.PanelNumber!.Value)
                .Distinct()
                .OrderBy(number => number)
                .Select(number => new PanelOption { Number = number, DisplayName = $"Panel {number}" })
                .ToList();

            // Images without a local thumbnail get one from their file, a bounded number per load.
            var backfilled = 0;
            // Only captures lacking a micro thumbnail are tried, and only successful backfills
            // count toward the per-load cap. Skipped or failed captures therefore do not use it
            // up.
            foreach (var image in _images.Where(image => string.IsNullOrEmpty(image.MicroThumbnailBase64)))
            {
                if (backfilled >= MaxLocalThumbnailBackfillPerLoad)
                {
                    break;
                }

                if (await EnsureLocalThumbnailsAsync(image, false, false))
                {
                    backfilled++;
                }
            }

            ApplyFilters();
        }
        catch (Exception ex)
        {
            // Any failure empties both lists so the grid shows nothing stale, and _loading is
            // reset in finally either way.
            Logger.LogError(ex, "Failed to load captured images for target {TargetId}", TargetId);
            _images = [];
            _filteredImages = [];
        }
        finally
        {
            _loading = false;
        }
    }

    private void ApplyFilters()
    {
        IEnumerable<CapturedImageDto> images = _images;
        // "All" or a blank choice skips the filter match. Otherwise the capture's filter name, or
        // its raw filter when it has none, must match ignoring case.
        if (!string.IsNullOrWhiteSpace(_selectedFilter) && _selectedFilter != "All")
        {
            images = images.Where(image => string.Equals(image.FilterName ?? image.Filter, _selectedFilter, StringComparison.OrdinalIgnoreCase));
        }

        // Only a Guid-shaped goal id filters, so "all" keeps every goal.
        if (Guid.TryParse(_selectedGoalId, out var goalId))
        {
            images = images.Where(image => image.ImagingGoalId == goalId);
        }

        if (_selectedPanelNumber.HasValue)
        {
            images = images.Where(image => image.PanelNumber == _selectedPanelNumber.Value);
        }

        if (_dateFrom.HasValue)
        {
            // Dates compare by calendar day in display time, so both bounds are inclusive. From 1
            // June to 1 June keeps every capture shown as taken on 1 June.
            images = images.Where(image => ToDisplayTime(image.CapturedAt).Date >= _dateFrom.Value.Date);
        }

        if (_dateTo.HasValue)
        {
            images = images.Where(image => ToDisplayTime(image.CapturedAt).Date <= _dateTo.Value.Date);
        }

        // The filters are deferred LINQ steps, and ToList runs them once to fix the result.
        _filteredImages = images.ToList();
    }

    /// <summary>
    /// Makes the thumbnails of a capture from its local file and stores them with the capture.
    /// False when there is no readable local file or nothing needed doing.
    /// </summary>
    private async Task<bool> EnsureLocalThumbnailsAsync(CapturedImageDto image, bool includeFullThumbnail, bool force)
    {
        // The in-progress set stops two callers from making thumbnails for the same capture at
        // once. The check sits before the try, so a refused caller does not remove the other
        // caller's marker.
        if (!HasLocalMetricSource(image) || !_thumbnailBackfillInProgress.Add(image.Id))
        {
            return false;
        }

        try
        {
            // Force remakes the micro thumbnail even when it is present. The full thumbnail is
            // considered only when asked for.
            var needMicro = force || string.IsNullOrEmpty(image.MicroThumbnailBase64);
            var needFull = includeFullThumbnail && (force || string.IsNullOrEmpty(image.ThumbnailBase64));
            if (!needMicro && !needFull)
            {
                return false;
            }

            // A thumbnail that is not being remade keeps its current value, so the update below
            // always sends both.
            var micro = needMicro ? await GeneratePreviewBase64Async(image.FilePath!, LocalCaptureMicroThumbnailSize) : image.MicroThumbnailBase64;
            var full = needFull ? await GeneratePreviewBase64Async(image.FilePath!, LocalCaptureThumbnailSize) : image.ThumbnailBase64;
            // If neither thumbnail was generated, nothing is stored.
            if (string.IsNullOrEmpty(micro) && string.IsNullOrEmpty(full))
            {
                return false;
            }

            // A null thumbnail is sent to the service as an empty string.
            var updated = await CapturedImageService.UpdateThumbnailsAsync(image.Id, new CapturedImageThumbnailUpdateDto
            {
                ThumbnailBase64 = full ?? string.Empty,
                MicroThumbnailBase64 = micro ?? string.Empty
            });
            // Values returned by the service win, and a null reply keeps the locally made ones on
            // the capture.
            image.MicroThumbnailBase64 = updated?.MicroThumbnailBase64 ?? micro;
            image.ThumbnailBase64 = updated?.ThumbnailBase64 ?? full;
            return true;
        }
        catch (Exception ex)
        {
            // Failures are logged and reported as false, so a bulk backfill carries on with the
            // next capture.
            Logger.LogWarning(ex, "Could not make thumbnails for capture {ImageId}", image.Id);
            return false;
        }
        finally
        {
            _thumbnailBackfillInProgress.Remove(image.Id);
        }
    }

    private async Task<string?> GeneratePreviewBase64Async(string filePath, int size)
    {
        var preview = await FitsImageService.GenerateRawPreviewAsync(filePath, size, 0);
        // An empty or missing preview gives null rather than an empty Base64 string.
        return preview.ImageData is { Length: > 0 } data ? Convert.ToBase64String(data) : null;
    }

    /// <summary>
    /// The file to calibrate: a kept local original comes first (calibrating an already calibrated
    /// file twice is wrong), else the capture's own file.
    /// </summary>
    private static string? GetPreferredLocalCalibrationSourcePath(CapturedImageDto image, CapturedImageCalibrationVariantInfoDto? variantInfo)
    {
        if (variantInfo?.OriginalVariantIsLocalFile == true && !string.IsNullOrWhiteSpace(variantInfo.OriginalFilePath))
        {
            return variantInfo.OriginalFilePath;
        }

        return string.IsNullOrWhiteSpace(image.FilePath) ? null : image.FilePath;
    }

    /// <summary>
    /// A source is usable only when the preferred path exists on disk at the time of the call.
    /// </summary>
    private static bool HasUsableLocalCalibrationSource(CapturedImageDto image, CapturedImageCalibrationVariantInfoDto? variantInfo)
        => GetPreferredLocalCalibrationSourcePath(image, variantInfo) is { } path && File.Exists(path);

    /// <summary>
    /// Binning parses only a plain integer, so "2" gives 2 while "2x2" gives null. A width or
    /// height of zero or less becomes null, and the offset is truncated to an int.
    /// </summary>
    private static LocalCalibrationMatchRequest BuildLocalCalibrationMatchRequest(CapturedImageDto image, string sourcePath) => new()
    {
        SourceFilePath = sourcePath,
        FilterName = image.FilterName ?? image.Filter,
        CameraName = image.CameraName,
        TelescopeName = image.TelescopeName,
        ExposureTimeSeconds = image.ExposureTimeSeconds,
        Gain = image.Gain,
        Offset = (int)image.Offset,
        Binning = int.TryParse(image.Binning, out var binning) ? binning : null,
        SensorTemperature = image.CameraTemperature,
        ImageWidth = image.ImageWidth > 0 ? (int)image.ImageWidth : null,
        ImageHeight = image.ImageHeight > 0 ? (int)image.ImageHeight : null,
        CapturedAtUtc = image.CapturedAt
    };

    /// <summary>
    /// Keeping the original writes "name_calibrated.ext" beside it; otherwise the calibrated file
    /// takes the source's place.
    /// </summary>
    private static string BuildLocalCalibratedOutputPath(string sourcePath, CapturedImageDto image, CapturedImageCalibrationVariantInfoDto? variantInfo, bool keepOriginal)
    {
        // Without keeping the original, the output path equals the source and the calibrated data
        // overwrites it. With it, /data/M31_001.fits becomes /data/M31_001_calibrated.fits.
        if (!keepOriginal)
        {
            return sourcePath;
        }

        var directory = Path.GetDirectoryName(sourcePath) ?? string.Empty;
        var name = Path.GetFileNameWithoutExtension(sourcePath);
        return Path.Combine(directory, $"{name}_calibrated{Path.GetExtension(sourcePath)}");
    }

    /// <summary>
    /// Records the source label, the matcher's summary, the capture id, its filter (name or raw
    /// value) and the time of application in UTC.
    /// </summary>
    private static string BuildCalibrationSummaryJson(string source, string summary, CapturedImageDto image)
        => JsonSerializer.Serialize(new Dictionary<string, object?>
        {
            ["source"] = source,
            ["summary"] = summary,
            ["capturedImageId"] = image.Id,
            ["filter"] = image.FilterName ?? image.Filter,
            ["appliedAtUtc"] = DateTime.UtcNow
        });

    /// <summary>
    /// Blank or null on either side is never equal, even when both are blank. Paths are made full
    /// first and compared ignoring case only on Windows.
    /// </summary>
    private static bool PathsEqual(string? left, string? right)
        => !string.IsNullOrWhiteSpace(left) && !string.IsNullOrWhiteSpace(right)
           && string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);

    /// <summary>
    /// Downloads the cloud original, calibrates it with the local masters and hands the result
    /// back to cloud storage. The downloaded and written files are temporary.
    /// </summary>
    private async Task<bool> CalibrateCloudCapturedImageAsync(
        CapturedImageDto image,
        CapturedImageCalibrationVariantInfoDto? variantInfo,
        int processed,
        int total,
        List<string> tempPaths)
    {
        // Status lines carry the batch position, such as "[2/5]", and each is rendered as soon as
        // it is set.
        var name = image.FileName ?? image.Id.ToString();
        _calibrationStatus = $"[{processed}/{total}] Downloading the cloud original of {name}...";
        await InvokeAsync(StateHasChanged);

        // The extension comes from the file name, or from the path when the name is blank, so the
        // temp copy keeps the capture's format.
        var extension = Path.GetExtension(!string.IsNullOrWhiteSpace(image.FileName) ? image.FileName : image.FilePath);
        // The temp name uses the capture id without hyphens, so repeat runs for one capture reuse
        // the same path.
        var downloadPath = Path.Combine(Path.GetTempPath(), $"capture-{image.Id:N}{extension}");
        // Each path goes into the caller's list before its file exists. The caller can then remove
        // whatever was written, even after a failure or exception here.
        tempPaths.Add(downloadPath);
        // When the original variant is a cloud backup, the variant download is used; otherwise the
        // capture's original is downloaded.
        var download = variantInfo?.OriginalVariantIsCloudBackup == true
            ? await CloudStorageApiService.DownloadCapturedImageOriginalVariantAsync(image.Id, downloadPath)
            : await CloudStorageApiService.DownloadCapturedImageOriginalAsync(image.Id, downloadPath);
        if (download is null || string.IsNullOrWhiteSpace(download.FilePath) || !File.Exists(download.FilePath))
        {
            _calibrationStatus = $"[{processed}/{total}] Could not download the cloud original of {name}.";
            await InvokeAsync(StateHasChanged);
            return false;
        }

        // The service may save somewhere other than the requested path, so its reported path is
        // recorded too.
        tempPaths.Add(download.FilePath);
        // Masters are matched against the downloaded file together with the capture's camera,
        // exposure, gain, temperature and size fields.
        var calibrationSet = await LocalCalibrationService.ResolveBestMatchAsync(BuildLocalCalibrationMatchRequest(image, download.FilePath));
        if (!calibrationSet.HasAnyMatch)
        {
            _calibrationStatus = $"[{processed}/{total}] No matching local masters were found for {name}.";
            await InvokeAsync(StateHasChanged);
            return false;
        }

        var outputPath = Path.Combine(Path.GetTempPath(), $"capture-{image.Id:N}_calibrated{extension}");
        tempPaths.Add(outputPath);
        // The calibrated output goes to its own temp file, so the downloaded original is not
        // overwritten.
        var writeResult = await LocalCalibrationService.WriteCalibratedImageAsync(download.FilePath, outputPath, calibrationSet);
        if (!writeResult.Success || string.IsNullOrWhiteSpace(writeResult.OutputPath) || !File.Exists(writeResult.OutputPath))
        {
            _calibrationStatus = $"[{processed}/{total}] Could not write the calibrated image for {name}.";
            await InvokeAsync(StateHasChanged);
            return false;
        }

        tempPaths.Add(writeResult.OutputPath);
        _calibrationStatus = $"[{processed}/{total}] Uploading calibrated image for {name}...";
        await InvokeAsync(StateHasChanged);

        // The upload sends the keep-original choice, a preview at the local thumbnail size, a
        // second preview at size 256, and the summary JSON. Either preview may be null.
        var applied = await CloudStorageApiService.ApplyCloudCapturedImageCalibrationAsync(
            image.Id,
            writeResult.OutputPath,
            _keepOriginalVariantDuringCalibration,
            await GeneratePreviewBase64Async(writeResult.OutputPath, LocalCaptureThumbnailSize),
            await GeneratePreviewBase64Async(writeResult.OutputPath, 256),
            BuildCalibrationSummaryJson("local-library", calibrationSet.Summary, image));
        // Each failed step sets its own status and returns false. Exceptions from the services are
        // not caught here and reach the caller.
        if (applied is null)
        {
            _calibrationStatus = $"[{processed}/{total}] Could not save the calibrated cloud capture {name}.";
            await InvokeAsync(StateHasChanged);
            return false;
        }

        _calibrationStatus = $"[{processed}/{total}] Calibrated {name} with local masters.";
        await InvokeAsync(StateHasChanged);
        return true;
    }
}
