/*
 * Maps guiding RMS and grade bands to badge classes, tracks the grid selection, opens previews
 * with a background thumbnail repair, and calibrates the selected captures. Calibration runs in a
 * fixed order. CalibrateSelectedAsync filters the selection with CanCalibrateImage and passes each
 * candidate in turn to CalibrateSelectedImageAsync. That method picks the local or cloud route and
 * deletes any temp files. The local route matches masters, writes the output, builds previews,
 * saves metadata and may then delete the old original. All steps share _selectedImages and
 * _calibrationStatus, and the status is re-rendered through InvokeAsync after each step.
 */
namespace Blazor.UI.RCL.Components.Scheduler;

using global::Shared.Model.DTO.Client;
using global::Shared.Model.DTO.Scheduler;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using System.Text.Json;
using Shared.Services.Helper;
using Blazor.Services.Api.Scheduler.Interfaces;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Blazor.Services.Core.AImage.Interfaces;
using Blazor.Services.Core.FITS.Interfaces;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Helpers;

/// <summary>
/// Renders a visual grid of captured images with thumbnails, metadata preview, and actions.
/// Features filtering by night/target/prefix, thumbnail caching, selection, and export.
/// </summary>
public partial class CapturedImagesGridView : ApplicationComponentBase
{
    #region Component State Badge Helpers

    /// <summary>
    /// Returns a traffic-light Tailwind class for guiding RMS value.
    /// Green ≤ 0.6", Yellow ≤ 1.0", Orange ≤ 1.5", Red > 1.5".
    /// Empty string for null.
    /// </summary>
    private static string GetGuidingRmsClass(double? rms) => rms switch
    {
        null => string.Empty,
        <= 0.6 => "text-green-600",
        <= 1.0 => "text-yellow-600",
        <= 1.5 => "text-orange-500",
        _ => "text-red-600",
    };

    /// <summary>
    /// Returns a light/dark mode Tailwind badge class for a grade band letter (A–E).
    /// Empty string for unknown/null values.
    /// </summary>
    private static string GetGradeBadgeClass(string? gradeBand) => (gradeBand ?? string.Empty).Trim().ToUpperInvariant() switch
    {
        "A" => "bg-green-100 text-green-800 dark:bg-green-900/40 dark:text-green-300",
        "B" => "bg-emerald-100 text-emerald-800 dark:bg-emerald-900/40 dark:text-emerald-300",
        "C" => "bg-yellow-100 text-yellow-800 dark:bg-yellow-900/40 dark:text-yellow-300",
        "D" => "bg-orange-100 text-orange-800 dark:bg-orange-900/40 dark:text-orange-300",
        "E" => "bg-red-100 text-red-800 dark:bg-red-900/40 dark:text-red-300",
        _   => "bg-gray-100 text-gray-700 dark:bg-gray-800 dark:text-gray-300",
    };

    #endregion

    #region Timezone Methods

    /// <summary>Convert a UTC DateTime to observatory display time.</summary>
    private DateTime ToDisplayTime(DateTime inputTime)
    {
        // Converts only for display, using the component's ObservatoryTimezone.
        return TimezoneHelper.ToDisplayTime(inputTime, ObservatoryTimezone);
    }

    #endregion

    #region Grid Event Handlers

    /// <summary>
    /// Copies the grid's current selection into _selectedImages and hides any pending delete
    /// confirmation, so a confirmation opened for an earlier selection is not carried over.
    /// </summary>
    private async Task RefreshSelectedRowsFromGrid()
    {
        // Until the grid reference is set there is nothing to read, so the previous selection
        // stays as it was.
        if (_grid == null)
            return;

        var selectedRecords = await _grid.GetSelectedRecordsAsync();
        _selectedImages = selectedRecords.ToList();
        _showDeleteConfirm = false;
        // The parent is told before the re-render, and the CanXxxSelection checks read
        // _selectedImages, so they see the new selection on this render.
        await NotifySelectionChanged();
        StateHasChanged();
    }

    /// <summary>
    /// Sends only the ids, as a new list, and does nothing when no parent bound the callback.
    /// </summary>
    private async Task NotifySelectionChanged()
    {
        if (SelectedImageIdsChanged.HasDelegate)
        {
            await SelectedImageIdsChanged.InvokeAsync(
                _selectedImages.Select(i => i.Id).ToList());
        }
    }

    private async Task HandleThumbnailClick(CapturedImageDto image)
    {
        if (image == null)
            return;

        // Records which image is open, so a later backfill can tell whether this image is still
        // the one being previewed.
        _lastOpenedPreviewImageId = image.Id;

        // If both callbacks are bound, both fire: first with the DTO, then with the history-item
        // projection.
        if (OnCapturedImageClick.HasDelegate)
        {
            await OnCapturedImageClick.InvokeAsync(image);
        }

        if (OnImageClick.HasDelegate)
        {
            await OnImageClick.InvokeAsync(image.ToImageHistoryItem());
        }

        // The click does not wait for the thumbnail repair. The backfill catches its own
        // exceptions, so the discarded task does not fault unobserved.
        _ = BackfillOpenedFullThumbnailAsync(image.Id);
    }

    /// <summary>
    /// Regenerates local thumbnails for an opened image at most once per component session. Add
    /// returning false stops a second run for an id already in progress. The backfilled set blocks
    /// repeats only after a success, so a failed attempt can be retried on a later click.
    /// </summary>
    private async Task BackfillOpenedFullThumbnailAsync(Guid imageId)
    {
        try
        {
            // Looks the image up again in the current _images by id instead of using the clicked
            // instance. A null list or a removed image ends the attempt.
            var image = _images?.FirstOrDefault(item => item.Id == imageId);
            if (image is null ||
                _fullThumbnailBackfilledThisSession.Contains(imageId) ||
                !_fullThumbnailBackfillInProgress.Add(imageId))
            {
                return;
            }

            // The two true flags are passed through as they stand. A false result means nothing
            // changed, so filters and the preview are left alone.
            var updated = await EnsureLocalThumbnailsAsync(image, true, true);
            if (!updated)
                return;

            _fullThumbnailBackfilledThisSession.Add(imageId);
            ApplyFilters();

            // This code runs after awaits the click handler never waited for, so UI work is
            // marshalled back through InvokeAsync.
            await InvokeAsync(async () =>
            {
                // The preview is re-sent only if no other image was opened in the meantime. For
                // example, click A, then B before A's backfill ends: A is marked done, but the
                // preview stays on B.
                if (_lastOpenedPreviewImageId == imageId && OnImageClick.HasDelegate)
                {
                    await OnImageClick.InvokeAsync(image.ToImageHistoryItem());
                }

                StateHasChanged();
            });
        }
        catch
        {
            // Opening the current image is the priority; failed cache repair can retry later.
        }
        finally
        {
            // Clears the in-progress mark once the attempt has finished or failed, so the image
            // can be tried again on a later click.
            _fullThumbnailBackfillInProgress.Remove(imageId);
            await InvokeAsync(StateHasChanged);
        }
    }

    private bool CanRecalculateMetricsForSelection()
    {
        // True if at least one selected image qualifies; an empty selection gives false.
        return _selectedImages.Any(CanRecalculateMetricsForImage);
    }

    private bool CanRecalculateMetricsForImage(CapturedImageDto image)
    {
        // The file type is checked first. After that, a local file on disk is enough, and cloud
        // availability is the fallback.
        if (!SupportsMetricRecalculation(image))
            return false;

        if (HasLocalMetricSource(image))
            return true;

        return image.IsCloudAvailable;
    }

    private bool SupportsMetricRecalculation(CapturedImageDto image)
    {
        // Both checks use FileName, not FilePath, so a blank name disqualifies the image even when
        // a path exists.
        if (string.IsNullOrWhiteSpace(image.FileName))
            return false;

        return SupportsReviewAutoGrading(image.FileName) && FitsMetadataService.SupportsEmbeddedHeaderWriteback(image.FileName);
    }

    /// <summary>
    /// Case-insensitive match against six extensions. For example, "M31_L.FITS" passes, "frame.jpg"
    /// fails, and a name with no extension gives an empty string and fails.
    /// </summary>
    private static bool SupportsReviewAutoGrading(string filePath)
    {
        var extension = Path.GetExtension(filePath);
        return extension.Equals(".fit", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".fits", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".fts", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".xisf", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".tif", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".tiff", StringComparison.OrdinalIgnoreCase);
    }

    private static bool HasLocalMetricSource(CapturedImageDto image)
    {
        // Hits the file system on every call, once for each selected image that reaches this
        // check.
        return !string.IsNullOrWhiteSpace(image.FilePath) && File.Exists(image.FilePath);
    }

    private bool CanCalibrateSelection()
    {
        return _selectedImages.Any(CanCalibrateImage);
    }

    private bool CanCalibrateImage(CapturedImageDto image)
    {
        if (!SupportsCalibrationFileType(image))
            return false;

        // Passing null variant info means only the image's own fields decide the local source;
        // cloud availability is the fallback.
        return !string.IsNullOrWhiteSpace(GetPreferredLocalCalibrationSourcePath(image, null)) || image.IsCloudAvailable;
    }

    private static bool SupportsCalibrationFileType(CapturedImageDto image)
    {
        // Takes the extension from FileName, or from FilePath when the name is blank. The ??
        // covers Path.GetExtension returning null for null input.
        var extension = Path.GetExtension(!string.IsNullOrWhiteSpace(image.FileName) ? image.FileName : image.FilePath) ?? string.Empty;
        return extension.Equals(".fit", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".fits", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".fts", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".xisf", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".tif", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".tiff", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Processes candidates one at a time, so _calibrationStatus shows each image's progress in
    /// turn. The loop works on a copy of _selectedImages, so changing the selection mid-run does
    /// not change it.
    /// </summary>
    private async Task CalibrateSelectedAsync()
    {
        var selected = _selectedImages.ToList();
        if (selected.Count == 0)
            return;

        // Images that fail CanCalibrateImage are dropped here and are not counted as skipped. For
        // example, 5 selected, 3 candidates, 1 failure gives "Updated 2, skipped 1".
        var candidates = selected.Where(CanCalibrateImage).ToList();
        if (candidates.Count == 0)
        {
            _calibrationStatus = "No supported captures are currently available for calibration.";
            StateHasChanged();
            return;
        }

        // The busy flag is set and the confirm and options panels are closed before the first
        // await.
        _calibratingCaptures = true;
        _showDeleteConfirm = false;
        _showCalibrationOptions = false;
        _calibrationStatus = $"Calibrating {candidates.Count} selected capture(s)...";
        StateHasChanged();

        var refreshed = 0;
        var skipped = 0;

        try
        {
            for (var index = 0; index < candidates.Count; index++)
            {
                if (!await CalibrateSelectedImageAsync(candidates[index], index + 1, candidates.Count))
                {
                    skipped++;
                    continue;
                }

                refreshed++;
            }

            _calibrationStatus = $"Calibration finished. Updated {refreshed}, skipped {skipped}.";
            // Reloads the list so new file names and thumbnails show. If the reload throws, the
            // finally block still clears the busy flag.
            await LoadImages();
        }
        finally
        {
            _calibratingCaptures = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Returns true only when the chosen route succeeds. A usable local source wins over the cloud.
    /// Exceptions become a status message and false, so one bad capture does not stop the batch.
    /// </summary>
    private async Task<bool> CalibrateSelectedImageAsync(CapturedImageDto image, int processed, int total)
    {
        // The route helpers add any temporary files they create to this list, and the finally
        // block removes them.
        var tempPaths = new List<string>();

        try
        {
            _calibrationStatus = $"[{processed}/{total}] Preparing {image.FileName ?? image.Id.ToString()}...";
            await InvokeAsync(StateHasChanged);

            // Variant info is fetched for each image and passed to whichever route runs; it may be
            // null.
            var variantInfo = await CapturedImageService.GetCalibrationVariantInfoAsync(image.Id);
            if (HasUsableLocalCalibrationSource(image, variantInfo))
            {
                return await CalibrateLocalCapturedImageAsync(image, variantInfo, processed, total, tempPaths);
            }

            if (image.IsCloudAvailable)
            {
                return await CalibrateCloudCapturedImageAsync(image, variantInfo, processed, total, tempPaths);
            }

            _calibrationStatus = $"[{processed}/{total}] {image.FileName ?? image.Id.ToString()} is no longer available for calibration.";
            await InvokeAsync(StateHasChanged);
            return false;
        }
        catch (Exception ex)
        {
            _calibrationStatus = $"[{processed}/{total}] Calibration failed for {image.FileName ?? image.Id.ToString()}: {ex.Message}";
            await InvokeAsync(StateHasChanged);
            return false;
        }
        finally
        {
            // Each path is deleted once, ignoring case in duplicates. Deletion errors are
            // swallowed, so cleanup cannot replace the method's result.
            foreach (var path in tempPaths.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// The metadata is saved before the old original is deleted, so a failed save leaves that file
    /// in place.
    /// </summary>
    private async Task<bool> CalibrateLocalCapturedImageAsync(
        CapturedImageDto image,
        CapturedImageCalibrationVariantInfoDto? variantInfo,
        int processed,
        int total,
        List<string> tempPaths)
    {
        var sourcePath = GetPreferredLocalCalibrationSourcePath(image, variantInfo);
        // Checked again because the file can disappear between the selection check and this step.
        if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
        {
            _calibrationStatus = $"[{processed}/{total}] The local source file for {image.FileName ?? image.Id.ToString()} is missing.";
            await InvokeAsync(StateHasChanged);
            return false;
        }

        _calibrationStatus = $"[{processed}/{total}] Matching local masters for {image.FileName ?? image.Id.ToString()}...";
        await InvokeAsync(StateHasChanged);

        var matchRequest = BuildLocalCalibrationMatchRequest(image, sourcePath);
        var calibrationSet = await LocalCalibrationService.ResolveBestMatchAsync(matchRequest);
        // HasAnyMatch false means no master of any kind matched, so nothing is written.
        if (!calibrationSet.HasAnyMatch)
        {
            _calibrationStatus = $"[{processed}/{total}] No matching local masters were found for {image.FileName ?? image.Id.ToString()}.";
            await InvokeAsync(StateHasChanged);
            return false;
        }

        // The destination depends on whether the original variant is kept.
        var destinationPath = BuildLocalCalibratedOutputPath(sourcePath, image, variantInfo, _keepOriginalVariantDuringCalibration);

        _calibrationStatus = $"[{processed}/{total}] Writing calibrated image for {image.FileName ?? image.Id.ToString()}...";
        await InvokeAsync(StateHasChanged);

        var writeResult = await LocalCalibrationService.WriteCalibratedImageAsync(sourcePath, destinationPath, calibrationSet);
        // The Success flag is not taken alone: the returned path must be non-blank and the file
        // must exist.
        if (!writeResult.Success || string.IsNullOrWhiteSpace(writeResult.OutputPath) || !File.Exists(writeResult.OutputPath))
        {
            _calibrationStatus = $"[{processed}/{total}] Could not write the calibrated image for {image.FileName ?? image.Id.ToString()}.";
            await InvokeAsync(StateHasChanged);
            return false;
        }

        // Two previews are built from the calibrated output: one at LocalCaptureThumbnailSize and
        // a micro one at 256.
        var thumbnailBase64 = await GeneratePreviewBase64Async(writeResult.OutputPath, LocalCaptureThumbnailSize);
        var microThumbnailBase64 = await GeneratePreviewBase64Async(writeResult.OutputPath, 256);

        // If variant info already names a local original file, that file stays the original.
        // Otherwise the source calibrated here becomes the original. For example, recalibrating
        // keeps the first kept original, not the intermediate file.
        var preservedOriginalPath = variantInfo?.OriginalVariantIsLocalFile == true && !string.IsNullOrWhiteSpace(variantInfo.OriginalFilePath)
            ? variantInfo.OriginalFilePath
            : sourcePath;
        var preservedOriginalName = variantInfo?.OriginalVariantIsLocalFile == true && !string.IsNullOrWhiteSpace(variantInfo.OriginalFileName)
            ? variantInfo.OriginalFileName
            : Path.GetFileName(preservedOriginalPath);

        // Original path and name are sent only when keeping the original, otherwise null. The
        // summary JSON is tagged "local-library".
        var updated = await CapturedImageService.ApplyLocalCalibrationAsync(image.Id, new ApplyLocalCapturedImageCalibrationRequestDto
        {
            CurrentFilePath = writeResult.OutputPath,
            CurrentFileName = Path.GetFileName(writeResult.OutputPath),
            ThumbnailBase64 = thumbnailBase64,
            MicroThumbnailBase64 = microThumbnailBase64,
            KeepOriginalVariant = _keepOriginalVariantDuringCalibration,
            OriginalFilePath = _keepOriginalVariantDuringCalibration ? preservedOriginalPath : null,
            OriginalFileName = _keepOriginalVariantDuringCalibration ? preservedOriginalName : null,
            CalibrationSummaryJson = BuildCalibrationSummaryJson("local-library", calibrationSet.Summary, image)
        });

        // On a null result the written output is not in tempPaths, so it stays on disk.
        if (updated is null)
        {
            _calibrationStatus = $"[{processed}/{total}] Could not save the calibrated capture metadata for {image.FileName ?? image.Id.ToString()}.";
            await InvokeAsync(StateHasChanged);
            return false;
        }

        // Deletes the earlier original only when it is not being kept, is a local file, and is not
        // the same path as the new output, so the fresh result is never deleted. Deletion errors
        // are ignored.
        if (!_keepOriginalVariantDuringCalibration
            && variantInfo?.OriginalVariantIsLocalFile == true
            && !string.IsNullOrWhiteSpace(variantInfo.OriginalFilePath)
            && !PathsEqual(variantInfo.OriginalFilePath, writeResult.OutputPath))
        {
            try
            {
                if (File.Exists(variantInfo.OriginalFilePath))
                {
                    File.Delete(variantInfo.OriginalFilePath);
                }
            }
            catch
            {
            }
        }

        _calibrationStatus = $"[{processed}/{total}] Calibrated {image.FileName ?? image.Id.ToString()} with local masters.";
        await InvokeAsync(StateHasChanged);
        return true;
    }

    #endregion
}
