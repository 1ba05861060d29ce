/*
 * Runs the image-preview dialog of the scheduler targets section, which offers a stretched preview
 * of a capture's retained uncalibrated original and a full-resolution view of either that original
 * or the imported file. Each view takes its source from a local file that still exists, and
 * otherwise from a cloud download written to a uniquely named temporary file. Component fields
 * hold the shared state: show and loading flags, the status text the dialog displays, rendered
 * data URLs, the cancellation source of the running full-resolution download, and the temporary
 * file paths that the reset methods delete. Full-resolution cloud downloads run without being
 * awaited, and closing the preview cancels them before the temporary files are removed. The rest
 * of the file holds small handlers for the imaging-goals and AstroBin dialogs, sky-atlas
 * navigation, the chart time window and clearing per-context caches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Blazor.Services.Api.CloudStorage.Interfaces;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Notifications;
using Shared.Services.Helper;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class SchedulerTargetsSection : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Clears the selected capture and its variant info first, so that a cloud original-variant
    /// download still running sees a capture-id mismatch when it finishes and deletes its file
    /// instead of showing it.
    /// </summary>
    private Task CloseImagePreview()
    {
        _showImagePreview = false;
        _previewImageHistoryItem = null;
        _previewCapturedImage = null;
        _previewCalibrationVariantInfo = null;
        ResetGeneratedPreviewImageState();
        // Cancelling before the reset matters: once the field is null, the running download's
        // finally block no longer matches its own token source and so does not dispose it a second
        // time.
        CancelAndDisposeFullResolutionDownload();
        ResetOriginalVariantPreviewState(deleteTempFile: true);
        ResetFullResolutionPreviewState(deleteTempFile: true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// An empty id skips the service call. A failed lookup is logged at debug level and treated as
    /// "no variant info", which makes CanToggleOriginalVariantPreview return false rather than
    /// surfacing an error in the dialog.
    /// </summary>
    private async Task LoadCalibrationVariantInfoAsync(Guid capturedImageId)
    {
        if (capturedImageId == Guid.Empty)
        {
            _previewCalibrationVariantInfo = null;
            return;
        }

        try
        {
            _previewCalibrationVariantInfo = await CapturedImageService.GetCalibrationVariantInfoAsync(capturedImageId);
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Could not load calibration variant info for captured image {CapturedImageId}", capturedImageId);
            _previewCalibrationVariantInfo = null;
        }
    }

    private async Task HandlePreviewVariantModeChangeRequested(bool showOriginal)
    {
        // Turning original mode off keeps the rendered data URL and any downloaded temp file, so
        // switching back can reuse the cloud download without fetching it again.
        if (!showOriginal)
        {
            _showOriginalVariantPreview = false;
            _originalVariantPreviewStatus = null;

            // The full-resolution view shows the original variant while original mode is on and
            // the imported file otherwise, so it is reset on every mode switch to avoid showing
            // the other variant's pixels.
            if (_showFullResolutionPreview)
            {
                ResetFullResolutionPreviewState(deleteTempFile: true);
            }

            await InvokeAsync(StateHasChanged);
            return;
        }

        // Ignores requests while an original preview is already loading, so repeated clicks cannot
        // start overlapping loads.
        if (_isLoadingOriginalVariantPreview || _previewCapturedImage == null)
        {
            return;
        }

        if (_showFullResolutionPreview)
        {
            ResetFullResolutionPreviewState(deleteTempFile: true);
        }

        // A local original file is preferred over the cloud copy. The path is re-read and
        // rechecked on the next line, and a file removed in between leaves it empty, which falls
        // through to the cloud branch.
        if (HasLocalOriginalVariantSource())
        {
            var originalPath = GetAvailableLocalOriginalVariantPath();
            if (!string.IsNullOrWhiteSpace(originalPath))
            {
                _isLoadingOriginalVariantPreview = true;
                _originalVariantPreviewStatus = "Preparing retained uncalibrated original preview...";
                await InvokeAsync(StateHasChanged);

                try
                {
                    _originalVariantPreviewImageDataUrl = await GeneratePreviewDataUrlAsync(originalPath);
                    _showOriginalVariantPreview = !string.IsNullOrWhiteSpace(_originalVariantPreviewImageDataUrl);
                    _originalVariantPreviewStatus = _showOriginalVariantPreview
                        ? "Showing the retained uncalibrated original preview."
                        : "The retained uncalibrated original could not be previewed.";
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex, "Failed to prepare local original variant preview for captured image {CapturedImageId}", _previewCapturedImage.Id);
                    _showOriginalVariantPreview = false;
                    _originalVariantPreviewStatus = $"Failed to load the retained uncalibrated original: {ex.Message}";
                }
                finally
                {
                    _isLoadingOriginalVariantPreview = false;
                    await InvokeAsync(StateHasChanged);
                }

                return;
            }
        }

        // When neither a local nor a cloud original exists, nothing changes and no render is
        // requested.
        if (HasCloudOriginalVariantSource())
        {
            await DownloadCloudOriginalVariantPreviewAsync(_previewCapturedImage);
        }
    }

    private async Task HandleFullResolutionModeChangeRequested(bool showFullResolution)
    {
        // Hiding the full-resolution view keeps its data URL and rendered source path, so turning
        // it back on for the same file skips the expensive re-render in
        // ShowFullResolutionPreviewFromFileAsync.
        if (!showFullResolution)
        {
            _showFullResolutionPreview = false;
            _fullResolutionPreviewStatus = null;
            await InvokeAsync(StateHasChanged);
            return;
        }

        // Prevents overlapping full-resolution loads, whether local rendering or a cloud download
        // is in progress.
        if (_isLoadingFullResolutionPreview || _previewCapturedImage == null)
        {
            return;
        }

        // In original mode the full-resolution source is the original variant: first a local file,
        // then the cloud backup. The cloud download method itself reuses an original already
        // downloaded for the preview.
        if (_showOriginalVariantPreview)
        {
            var originalLocalPath = GetAvailableLocalOriginalVariantPath();
            if (!string.IsNullOrWhiteSpace(originalLocalPath))
            {
                _isLoadingFullResolutionPreview = true;
                _fullResolutionPreviewStatus = "Preparing retained uncalibrated original for full resolution viewing...";
                await InvokeAsync(StateHasChanged);

                try
                {
                    await ShowFullResolutionPreviewFromFileAsync(
                        originalLocalPath,
                        "Showing the retained uncalibrated original file.");
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex, "Failed to prepare local full resolution original variant preview for captured image {CapturedImageId}", _previewCapturedImage.Id);
                    _showFullResolutionPreview = false;
                    _fullResolutionPreviewStatus = $"Failed to load the retained uncalibrated original: {ex.Message}";
                }
                finally
                {
                    _isLoadingFullResolutionPreview = false;
                    await InvokeAsync(StateHasChanged);
                }

                return;
            }

            if (HasCloudOriginalVariantSource())
            {
                StartCloudFullResolutionDownload(_previewCapturedImage, useOriginalVariant: true);
            }

            return;
        }

        // Outside original mode the imported file at its last known path is used when it still
        // exists; otherwise the cloud copy is downloaded.
        var localFilePath = GetAvailableLocalFullResolutionFilePath();
        if (!string.IsNullOrWhiteSpace(localFilePath))
        {
            _isLoadingFullResolutionPreview = true;
            _fullResolutionPreviewStatus = "Preparing full resolution image...";
            await InvokeAsync(StateHasChanged);

            try
            {
                await ShowFullResolutionPreviewFromFileAsync(
                    localFilePath,
                    "Showing original file from the last known import path.");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to prepare local full resolution preview for captured image {CapturedImageId}", _previewCapturedImage.Id);
                _showFullResolutionPreview = false;
                _fullResolutionPreviewStatus = $"Failed to load full resolution image: {ex.Message}";
            }
            finally
            {
                _isLoadingFullResolutionPreview = false;
                await InvokeAsync(StateHasChanged);
            }

            return;
        }

        if (HasCloudFullResolutionSource())
        {
            StartCloudFullResolutionDownload(_previewCapturedImage, useOriginalVariant: false);
        }
    }

    /// <summary>
    /// Replaces any running download, stores a fresh token source in the field and starts the
    /// download without awaiting it, so the toggle handler returns at once. Progress, completion
    /// and failure reach the UI through the status field and re-render requests.
    /// </summary>
    private void StartCloudFullResolutionDownload(CapturedImageDto capture, bool useOriginalVariant)
    {
        CancelAndDisposeFullResolutionDownload();

        _fullResolutionDownloadUsesOriginalVariant = useOriginalVariant;
        _isLoadingFullResolutionPreview = true;
        _fullResolutionPreviewStatus = useOriginalVariant
            ? "Preparing retained uncalibrated original download..."
            : "Preparing full resolution download...";

        var cts = new CancellationTokenSource();
        _fullResolutionDownloadCts = cts;

        _ = InvokeAsync(StateHasChanged);
        // The token source is passed explicitly so the download's finally block can tell whether
        // the field still refers to its own run or to a newer one.
        _ = DownloadCloudFullResolutionPreviewAsync(capture, useOriginalVariant, cts);
    }

    /// <summary>
    /// Only signals cancellation. The download's catch block sets the "canceled" status, and its
    /// finally block clears the loading flag and disposes the token source. Nothing happens when no
    /// cloud download is active.
    /// </summary>
    private Task CancelFullResolutionDownloadAsync()
    {
        if (!_isLoadingFullResolutionPreview || _fullResolutionDownloadCts == null)
        {
            return Task.CompletedTask;
        }

        _fullResolutionPreviewStatus = _fullResolutionDownloadUsesOriginalVariant
            ? "Canceling retained uncalibrated original download..."
            : "Canceling full resolution download...";
        _fullResolutionDownloadCts.Cancel();
        return InvokeAsync(StateHasChanged);
    }

    private bool CanToggleFullResolutionPreview()
    {
        // Also returns true while a full-resolution image is shown, so the user can always turn it
        // off even if its source file has since disappeared.
        return (_showOriginalVariantPreview
            ? HasLocalOriginalVariantSource() || HasCloudOriginalVariantSource()
            : HasImportedLocalFullResolutionSource() || HasCloudFullResolutionSource()) || (_showFullResolutionPreview && !string.IsNullOrWhiteSpace(_fullResolutionPreviewFilePath));
    }

    /// <summary>
    /// Picks the first failing condition, checked in the same order as the availability tests, to
    /// explain why the full-resolution toggle is unavailable. For example, in normal mode with no
    /// cloud copy and a FilePath pointing to a deleted file, the result is the "no longer available
    /// at the last known path" message.
    /// </summary>
    private string GetFullResolutionUnavailableReason()
    {
        if (_previewCapturedImage == null)
        {
            return "No full-resolution source is available for this capture.";
        }

        if (_showOriginalVariantPreview)
        {
            if (_previewCalibrationVariantInfo?.HasOriginalVariant != true)
            {
                return "No retained uncalibrated original is available for this capture.";
            }

            if (_previewCalibrationVariantInfo.OriginalVariantIsLocalFile)
            {
                if (string.IsNullOrWhiteSpace(_previewCalibrationVariantInfo.OriginalFilePath))
                {
                    return "The retained uncalibrated original has no saved local path.";
                }

                if (!File.Exists(_previewCalibrationVariantInfo.OriginalFilePath))
                {
                    return "The retained uncalibrated original is no longer available at the saved local path.";
                }
            }

            if (HasCloudOriginalVariantSource())
            {
                return "The retained uncalibrated original is not currently available in full resolution.";
            }

            return "The retained uncalibrated original is not currently available in full resolution.";
        }

        // The local-path explanations apply only when there is no cloud copy to fall back on.
        if (!HasCloudFullResolutionSource())
        {
            if (string.IsNullOrWhiteSpace(_previewCapturedImage.FilePath))
            {
                return "This capture has no saved original file path.";
            }

            if (!File.Exists(_previewCapturedImage.FilePath))
            {
                return "The original file is no longer available at the last known path.";
            }

            return "Full resolution is only available for cloud-backed captures or local files that still exist.";
        }

        return "The full-resolution original is not currently available.";
    }

    /// <summary>
    /// Returns the path only when the file exists at the moment of the call, otherwise null.
    /// Callers must still expect the file to vanish before they read it.
    /// </summary>
    private string? GetAvailableLocalFullResolutionFilePath()
    {
        var localPath = _previewCapturedImage?.FilePath;
        if (!HasImportedLocalFullResolutionSource() || string.IsNullOrWhiteSpace(localPath) || !File.Exists(localPath))
        {
            return null;
        }

        return localPath;
    }

    private bool HasCloudFullResolutionSource()
    {
        return _previewCapturedImage?.IsCloudAvailable == true;
    }

    /// <summary>
    /// A local-file original requires its saved path to exist now. If that file is gone, the method
    /// returns false even when the cloud-backup flag is set. Only non-local originals rely on the
    /// cloud-backup flag.
    /// </summary>
    private bool CanToggleOriginalVariantPreview()
    {
        if (_previewCalibrationVariantInfo?.HasOriginalVariant != true)
        {
            return false;
        }

        if (_previewCalibrationVariantInfo.OriginalVariantIsLocalFile)
        {
            return !string.IsNullOrWhiteSpace(_previewCalibrationVariantInfo.OriginalFilePath) &&
                   File.Exists(_previewCalibrationVariantInfo.OriginalFilePath);
        }

        return _previewCalibrationVariantInfo.OriginalVariantIsCloudBackup;
    }

    /// <summary>
    /// Mirrors the checks in CanToggleOriginalVariantPreview and returns the message for the first
    /// one that fails, ending with a generic text.
    /// </summary>
    private string GetOriginalVariantPreviewUnavailableReason()
    {
        if (_previewCalibrationVariantInfo?.HasOriginalVariant != true)
        {
            return "No retained uncalibrated original is available for this capture.";
        }

        if (_previewCalibrationVariantInfo.OriginalVariantIsLocalFile)
        {
            if (string.IsNullOrWhiteSpace(_previewCalibrationVariantInfo.OriginalFilePath))
            {
                return "The retained uncalibrated original has no saved local path.";
            }

            if (!File.Exists(_previewCalibrationVariantInfo.OriginalFilePath))
            {
                return "The retained uncalibrated original is no longer available at the saved local path.";
            }
        }

        return "The retained uncalibrated original preview is not currently available.";
    }

    private bool HasCloudOriginalVariantSource()
    {
        return _previewCalibrationVariantInfo?.OriginalVariantIsCloudBackup == true;
    }

    /// <summary>
    /// Unlike CanToggleOriginalVariantPreview, this method only checks whether the saved original
    /// path exists. It does not consult HasOriginalVariant or OriginalVariantIsLocalFile.
    /// </summary>
    private bool HasLocalOriginalVariantSource()
    {
        return !string.IsNullOrWhiteSpace(GetAvailableLocalOriginalVariantPath());
    }

    private string? GetAvailableLocalOriginalVariantPath()
    {
        var originalPath = _previewCalibrationVariantInfo?.OriginalFilePath;
        if (string.IsNullOrWhiteSpace(originalPath) || !File.Exists(originalPath))
        {
            return null;
        }

        return originalPath;
    }

    private bool HasImportedLocalFullResolutionSource()
    {
        return _previewCapturedImage != null &&
               !string.IsNullOrWhiteSpace(_previewCapturedImage.FilePath) &&
               File.Exists(_previewCapturedImage.FilePath);
    }

    /// <summary>
    /// Loads the original variant from the cloud for the stretched preview. An earlier downloaded
    /// temp file is reused when it still exists. This download takes no cancellation token, so
    /// closing the preview cannot stop it; the capture-id check below discards its result instead.
    /// </summary>
    private async Task DownloadCloudOriginalVariantPreviewAsync(CapturedImageDto capture)
    {
        _isLoadingOriginalVariantPreview = true;
        _originalVariantPreviewStatus = "Preparing retained uncalibrated original preview...";
        await InvokeAsync(StateHasChanged);

        try
        {
            string filePath;

            if (!string.IsNullOrWhiteSpace(_downloadedOriginalVariantTempFilePath) && File.Exists(_downloadedOriginalVariantTempFilePath))
            {
                filePath = _downloadedOriginalVariantTempFilePath;
            }
            else
            {
                var tempFilePath = BuildTempFullResolutionPath(capture);
                // Each throttled progress report rewrites the original-variant status with bytes
                // transferred and requests a render.
                var progress = CreateThrottledDownloadProgress(info =>
                {
                    _originalVariantPreviewStatus = BuildOriginalVariantDownloadStatus(info);
                    return InvokeAsync(StateHasChanged);
                });

                var result = await CloudStorageApiService.DownloadCapturedImageOriginalVariantAsync(
                    capture.Id,
                    tempFilePath,
                    progress);

                // A null result means the service found no original variant in cloud storage. The
                // status says so and the preview stays hidden.
                if (result == null)
                {
                    _originalVariantPreviewStatus = "The retained uncalibrated original is not available in cloud storage.";
                    return;
                }

                // A download that finishes after the preview closed or moved to another capture is
                // discarded, so its file is never shown for a different capture.
                if (_previewCapturedImage?.Id != capture.Id)
                {
                    try
                    {
                        File.Delete(result.FilePath);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogDebug(ex, "Unable to delete temporary original variant preview file {TempFilePath}", result.FilePath);
                    }

                    return;
                }

                // Deletes any previously tracked original-variant temp file before the new path is
                // stored, so at most one such file is tracked at a time. The reset also clears the
                // status, which is set again right after.
                ResetOriginalVariantPreviewState(deleteTempFile: true);
                _downloadedOriginalVariantTempFilePath = result.FilePath;
                filePath = result.FilePath;
                _originalVariantPreviewStatus = $"Downloaded {FormatByteSize(result.BytesDownloaded)} retained uncalibrated original.";
            }

            // The same preview generation is used for both local and downloaded originals. A null
            // data URL means the file could not be previewed.
            _originalVariantPreviewImageDataUrl = await GeneratePreviewDataUrlAsync(filePath);
            _showOriginalVariantPreview = !string.IsNullOrWhiteSpace(_originalVariantPreviewImageDataUrl);
            if (_showOriginalVariantPreview)
            {
                _originalVariantPreviewStatus = "Showing the retained uncalibrated original preview.";
            }
            else
            {
                _originalVariantPreviewStatus = "The retained uncalibrated original could not be previewed.";
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to load original variant preview for captured image {CapturedImageId}", capture.Id);
            _originalVariantPreviewStatus = $"Failed to load the retained uncalibrated original: {ex.Message}";
        }
        finally
        {
            _isLoadingOriginalVariantPreview = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Gets the full-resolution source in up to three steps. It first reuses a cached
    /// full-resolution download only if the file exists and both the capture id and the variant
    /// flag match. In original mode it next reuses a temp file already downloaded for the original
    /// preview. Only then does it download, passing the cancellation token.
    /// </summary>
    private async Task DownloadCloudFullResolutionPreviewAsync(CapturedImageDto capture, bool useOriginalVariant, CancellationTokenSource cts)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(_downloadedFullResolutionTempFilePath) &&
                File.Exists(_downloadedFullResolutionTempFilePath) &&
                _downloadedFullResolutionCapturedImageId == capture.Id &&
                _downloadedFullResolutionIsOriginalVariant == useOriginalVariant)
            {
                await ShowFullResolutionPreviewFromFileAsync(
                    _downloadedFullResolutionTempFilePath,
                    useOriginalVariant
                        ? "Showing the retained uncalibrated original file from temporary storage."
                        : "Showing the cached full resolution image.");
                return;
            }

            if (useOriginalVariant &&
                !string.IsNullOrWhiteSpace(_downloadedOriginalVariantTempFilePath) &&
                File.Exists(_downloadedOriginalVariantTempFilePath))
            {
                await ShowFullResolutionPreviewFromFileAsync(
                    _downloadedOriginalVariantTempFilePath,
                    "Showing the retained uncalibrated original file.");
                return;
            }

            var tempFilePath = BuildTempFullResolutionPath(capture);
            var progress = CreateThrottledDownloadProgress(info =>
            {
                _fullResolutionPreviewStatus = useOriginalVariant
                    ? BuildOriginalVariantDownloadStatus(info)
                    : BuildFullResolutionDownloadStatus(info);
                return InvokeAsync(StateHasChanged);
            });

            var result = useOriginalVariant
                ? await CloudStorageApiService.DownloadCapturedImageOriginalVariantAsync(
                    capture.Id,
                    tempFilePath,
                    progress,
                    cts.Token)
                : await CloudStorageApiService.DownloadCapturedImageOriginalAsync(
                    capture.Id,
                    tempFilePath,
                    progress,
                    cts.Token);

            if (result == null)
            {
                _fullResolutionPreviewStatus = useOriginalVariant
                    ? "The retained uncalibrated original is not available in cloud storage."
                    : "Full resolution image is not available in cloud storage.";
                return;
            }

            // Deletes the previous full-resolution temp file and clears its cache key, then
            // records the new file, capture id and variant flag, which the reuse check at the top
            // of this method compares.
            ResetFullResolutionPreviewState(deleteTempFile: true);
            _downloadedFullResolutionTempFilePath = result.FilePath;
            _downloadedFullResolutionCapturedImageId = capture.Id;
            _downloadedFullResolutionIsOriginalVariant = useOriginalVariant;
            _fullResolutionPreviewStatus = useOriginalVariant
                ? $"Downloaded {FormatByteSize(result.BytesDownloaded)} retained uncalibrated original."
                : $"Downloaded {FormatByteSize(result.BytesDownloaded)} full resolution image.";

            await ShowFullResolutionPreviewFromFileAsync(
                result.FilePath,
                useOriginalVariant
                    ? $"Downloaded {FormatByteSize(result.BytesDownloaded)} retained uncalibrated original."
                    : $"Downloaded {FormatByteSize(result.BytesDownloaded)} full resolution image.");
        }
        catch (OperationCanceledException)
        {
            _fullResolutionPreviewStatus = useOriginalVariant
                ? "Retained uncalibrated original download canceled."
                : "Full resolution download canceled.";
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to download full resolution preview for captured image {CapturedImageId}", capture.Id);
            _fullResolutionPreviewStatus = useOriginalVariant
                ? $"Failed to load the retained uncalibrated original: {ex.Message}"
                : $"Failed to load full resolution image: {ex.Message}";
        }
        finally
        {
            _isLoadingFullResolutionPreview = false;

            // A newer download may have replaced the field after cancelling and disposing this
            // run's source. Disposing only when the field still refers to this run keeps the newer
            // token source intact.
            if (ReferenceEquals(_fullResolutionDownloadCts, cts))
            {
                _fullResolutionDownloadCts.Dispose();
                _fullResolutionDownloadCts = null;
            }

            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Both cloud download paths report progress through this wrapper. The callback updates a
    /// status string and requests a render through InvokeAsync.
    /// </summary>
    private static IProgress<CloudDownloadProgressInfo> CreateThrottledDownloadProgress(Func<CloudDownloadProgressInfo, Task> onProgressAsync)
    {
        return new ThrottledDownloadProgressReporter(onProgressAsync);
    }

    /// <summary>
    /// Takes the extension from the capture's file name, or uses ".fits" when there is none. For
    /// example, "M31_L.fit" gives ".fit", while "frame" or an empty name gives ".fits". The file
    /// name combines the capture id with a new GUID, so repeated downloads of the same capture
    /// never overwrite each other.
    /// </summary>
    private string BuildTempFullResolutionPath(CapturedImageDto capture)
    {
        var extension = Path.GetExtension(!string.IsNullOrWhiteSpace(capture.FileName)
            ? Path.GetFileName(capture.FileName)
            : $"{capture.Id:N}.fits");

        if (string.IsNullOrWhiteSpace(extension))
        {
            extension = ".fits";
        }

        string tempDirectory = Path.Combine(Path.GetTempPath(), "AstroManager", "ImageViewer");
        // Creating a directory that already exists succeeds without error, so calling this on
        // every download is harmless.
        Directory.CreateDirectory(tempDirectory);
        return Path.Combine(tempDirectory, $"{capture.Id:N}-{Guid.NewGuid():N}{extension}");
    }

    private static string BuildFullResolutionDownloadStatus(CloudDownloadProgressInfo info)
    {
        // Shows a total only when it is known and positive. A missing percentage prints as 0. For
        // example, 5,242,880 of 20,971,520 bytes at 25 percent reads "5 MB / 20 MB (25%)".
        if (info.TotalBytes.HasValue && info.TotalBytes.Value > 0)
        {
            return $"Downloading full resolution image: {FormatByteSize(info.BytesTransferred)} / {FormatByteSize(info.TotalBytes.Value)} ({info.Percent ?? 0:F0}%)";
        }

        return $"Downloading full resolution image: {FormatByteSize(info.BytesTransferred)}";
    }

    private static string BuildOriginalVariantDownloadStatus(CloudDownloadProgressInfo info)
    {
        if (info.TotalBytes.HasValue && info.TotalBytes.Value > 0)
        {
            return $"Downloading retained uncalibrated original: {FormatByteSize(info.BytesTransferred)} / {FormatByteSize(info.TotalBytes.Value)} ({info.Percent ?? 0:F0}%)";
        }

        return $"Downloading retained uncalibrated original: {FormatByteSize(info.BytesTransferred)}";
    }

    /// <summary>
    /// Divides by 1024 until the value is below 1024 or the unit reaches TB, then prints at most
    /// one decimal. For example, 1536 gives "1.5 KB", 1023 gives "1023 B", and 0 or negative values
    /// stay in bytes.
    /// </summary>
    private static string FormatByteSize(long bytes)
    {
        string[] units = ["B", "KB", "MB", "GB", "TB"];
        double size = bytes;
        int unitIndex = 0;

        while (size >= 1024 && unitIndex < units.Length - 1)
        {
            size /= 1024;
            unitIndex++;
        }

        return $"{size:0.#} {units[unitIndex]}";
    }

    /// <summary>
    /// Produces a size-bounded stretched preview from the file. The fixed stretch arguments match
    /// those of the full-resolution path; only the size limits and the final flag differ.
    /// </summary>
    private async Task<string?> GeneratePreviewDataUrlAsync(string filePath)
    {
        var (imageBytes, _, _) = await FitsImageService.GenerateStretchedPreviewAsync(
            filePath,
            1600,
            1600,
            0.30,
            0.10,
            99.95,
            false);

        return BuildImageDataUrl(imageBytes);
    }

    private async Task<string?> GenerateFullResolutionDataUrlAsync(string filePath)
    {
        // The raw tuple holds the pixels, the width and the height in that order. Empty pixel data
        // or a non-positive dimension yields null, which callers report as "could not be
        // rendered".
        var raw = await FitsImageService.ReadRawPixelDataAsync(filePath);
        var pixels = raw.Item1;
        var width = raw.Item2;
        var height = raw.Item3;

        if (pixels.Length == 0 || width <= 0 || height <= 0)
        {
            return null;
        }

        // No upscaling — send the image at native resolution so zoom is
        // the user's explicit intent, not an invisible change.
        var (imageBytes, _, _) = await FitsImageService.GenerateStretchedPreviewFromRawAsync(
            pixels,
            width,
            height,
            width,
            height,
            0.30,
            0.10,
            99.95,
            true);

        return BuildImageDataUrl(imageBytes);
    }

    /// <summary>
    /// Records the file path first, because CanToggleFullResolutionPreview uses it to keep the
    /// toggle enabled. The image is re-rendered only when the source path differs (compared
    /// case-insensitively) or no data URL exists. A failed render leaves the URL empty, so the next
    /// call tries again.
    /// </summary>
    private async Task ShowFullResolutionPreviewFromFileAsync(string filePath, string successStatus)
    {
        _fullResolutionPreviewFilePath = filePath;

        if (!string.Equals(_fullResolutionPreviewRenderedSourcePath, filePath, StringComparison.OrdinalIgnoreCase) ||
            string.IsNullOrWhiteSpace(_fullResolutionPreviewImageDataUrl))
        {
            _fullResolutionPreviewStatus = "Rendering full resolution image...";
            await InvokeAsync(StateHasChanged);

            _fullResolutionPreviewImageDataUrl = await GenerateFullResolutionDataUrlAsync(filePath);
        }

        _fullResolutionPreviewRenderedSourcePath = filePath;
        _showFullResolutionPreview = !string.IsNullOrWhiteSpace(_fullResolutionPreviewImageDataUrl);
        _fullResolutionPreviewStatus = _showFullResolutionPreview
            ? successStatus
            : "The full-resolution image could not be rendered for fullscreen viewing.";
    }

    /// <summary>
    /// Returns null for empty output, which hides the view. The MIME type is PNG when the length is
    /// at least 8 and the first four bytes match the tested values; any other output, including
    /// short buffers, is labeled JPEG.
    /// </summary>
    private static string? BuildImageDataUrl(byte[] imageBytes)
    {
        if (imageBytes.Length == 0)
        {
            return null;
        }

        var mimeType = imageBytes.Length >= 8 &&
                       imageBytes[0] == 0x89 &&
                       imageBytes[1] == 0x50 &&
                       imageBytes[2] == 0x4E &&
                       imageBytes[3] == 0x47
            ? "image/png"
            : "image/jpeg";

        return $"data:{mimeType};base64,{Convert.ToBase64String(imageBytes)}";
    }

    /// <summary>
    /// Always clears the display and loading state. With deleteTempFile set, it also deletes the
    /// downloaded file and forgets its capture id and variant, so the reuse check cannot match a
    /// deleted file. A failed delete is only logged, and the path is forgotten anyway. It does not
    /// touch the download token source.
    /// </summary>
    private void ResetFullResolutionPreviewState(bool deleteTempFile)
    {
        _showFullResolutionPreview = false;
        _isLoadingFullResolutionPreview = false;
        _fullResolutionDownloadUsesOriginalVariant = false;
        _fullResolutionPreviewFilePath = null;
        _fullResolutionPreviewImageDataUrl = null;
        _fullResolutionPreviewStatus = null;
        _fullResolutionPreviewRenderedSourcePath = null;

        if (deleteTempFile && !string.IsNullOrWhiteSpace(_downloadedFullResolutionTempFilePath))
        {
            try
            {
                if (File.Exists(_downloadedFullResolutionTempFilePath))
                {
                    File.Delete(_downloadedFullResolutionTempFilePath);
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex, "Unable to delete temporary full resolution preview file {TempFilePath}", _downloadedFullResolutionTempFilePath);
            }

            _downloadedFullResolutionTempFilePath = null;
            _downloadedFullResolutionCapturedImageId = null;
            _downloadedFullResolutionIsOriginalVariant = false;
        }
    }

    /// <summary>
    /// Cancel can throw ObjectDisposedException if the source was already disposed; that case is
    /// ignored. Disposing a CancellationTokenSource twice has no effect, and nulling the field
    /// stops the running download's finally block from disposing it again.
    /// </summary>
    private void CancelAndDisposeFullResolutionDownload()
    {
        if (_fullResolutionDownloadCts == null)
        {
            return;
        }

        try
        {
            _fullResolutionDownloadCts.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }

        _fullResolutionDownloadCts.Dispose();
        _fullResolutionDownloadCts = null;
    }

    /// <summary>
    /// Same pattern as the full-resolution reset, for the original-variant preview. The loading
    /// flag is cleared too, so calling this during a load also re-enables the toggle.
    /// </summary>
    private void ResetOriginalVariantPreviewState(bool deleteTempFile)
    {
        _showOriginalVariantPreview = false;
        _isLoadingOriginalVariantPreview = false;
        _originalVariantPreviewImageDataUrl = null;
        _originalVariantPreviewStatus = null;

        if (deleteTempFile && !string.IsNullOrWhiteSpace(_downloadedOriginalVariantTempFilePath))
        {
            try
            {
                if (File.Exists(_downloadedOriginalVariantTempFilePath))
                {
                    File.Delete(_downloadedOriginalVariantTempFilePath);
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex, "Unable to delete temporary original variant preview file {TempFilePath}", _downloadedOriginalVariantTempFilePath);
            }

            _downloadedOriginalVariantTempFilePath = null;
        }
    }

    /// <summary>
    /// Searches only the per-target captured-image caches and returns the first match with the id,
    /// or null. It never fetches from a service, and an empty id returns null immediately.
    /// </summary>
    private CapturedImageDto? FindCapturedImage(Guid imageId)
    {
        if (imageId == Guid.Empty)
        {
            return null;
        }

        foreach (var cachedImages in _capturedImagesByTargetCache.Values)
        {
            var capture = cachedImages.FirstOrDefault(candidate => candidate.Id == imageId);
            if (capture != null)
            {
                return capture;
            }
        }

        return null;
    }

    private Task HandleImagingDateSelected((ScheduledTargetDto target, DateTime selectedDate) args)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Does nothing when the dialog reference has not been set yet. The two extra arguments are
    /// passed as null.
    /// </summary>
    private async Task HandleEditImagingGoals(ScheduledTargetDto target)
    {
        if (_editImagingGoalsDialog != null)
        {
            await _editImagingGoalsDialog.ShowAsync(target, null, null);
        }
    }

    /// <summary>
    /// Ignores the updated target and reloads the whole list, so every row picks up server-side
    /// changes.
    /// </summary>
    private async Task HandleImagingGoalsUpdated(ScheduledTargetDto updatedTarget)
    {
        await RefreshTargets(forceReload: true);
    }

    /// <summary>
    /// The target is stored even when the dialog reference is null; the assignment callback reads
    /// it afterwards.
    /// </summary>
    private void HandleAssignAstroBinImage(ScheduledTargetDto target)
    {
        _targetForAstroBinAssignment = target;
        _astroBinDialog?.Show();
    }

    /// <summary>
    /// A callback with no stored target is ignored. The finally block clears the target even on
    /// failure or an exception, so a stale target cannot be reused by a later callback. Targets
    /// reload only when the assignment succeeds.
    /// </summary>
    private async Task HandleAstroBinImageAssigned(string astroBinImageId)
    {
        if (_targetForAstroBinAssignment == null)
        {
            return;
        }

        try
        {
            var targetId = _targetForAstroBinAssignment.Id;
            var (success, push, _) = await TargetService.AssignAstroBinImageAsync(targetId, astroBinImageId);
            if (success)
            {
                await RefreshTargets(forceReload: true);
            }
        }
        finally
        {
            _targetForAstroBinAssignment = null;
        }
    }

    private void HandleViewInSkyAtlas(ScheduledTargetDto target)
    {
        // Set navigation context for back button
        SessionData.NavigationSource = "Scheduler";
        SessionData.PendingScheduledTarget = target;

        // Navigate to sky atlas with RA/Dec parameters
        // RA in Scheduler is in hours (0-24), need to convert to 0-360 degrees
        double raInDegrees = target.RightAscension * 15.0;
        // FormattableString.Invariant formats the numbers with a '.' decimal separator whatever
        // the current culture. For example, RA 5.5 hours becomes 82.5 degrees. The name is
        // URI-escaped so spaces and ampersands cannot break the query.
        string url = FormattableString.Invariant($"/sky-atlas?ra={raInDegrees}&dec={target.Declination}&name={Uri.EscapeDataString(target.Name)}");

        // Add equipment ID if equipment is selected (not Guid.Empty)
        if (target.EquipmentId != Guid.Empty)
        {
            // The same equipment id is passed under two query parameter names.
            url += $"&selectedEquipmentId={target.EquipmentId}&equipmentId={target.EquipmentId}";
        }

        // Add mosaic parameters if this is a mosaic target
        if (target.IsMosaic)
        {
            // Mosaic layout, overlap, rotator use and position angle are appended only for mosaic
            // targets, together with a flag to display the mosaic.
            url += $"&mosaicPanelsX={target.MosaicPanelsX}&mosaicPanelsY={target.MosaicPanelsY}" +
                   $"&mosaicOverlap={target.MosaicOverlapPercent}&mosaicUseRotator={target.MosaicUseRotator}" +
                   $"&mosaicPA={target.PA}&showMosaic=true";
        }

        Navigation.NavigateTo(url);
    }

    /// <summary>
    /// The current time comes from the selected observatory's timezone, or from local machine time
    /// when that lookup returns null. The start is always noon of that date, even when that is
    /// still ahead: at 09:30 and at 22:00 the start is 12:00 of the same day.
    /// </summary>
    private DateTime GetChartStartTime()
    {
        // Get current time from observatory or use local time
        var timezone = SelectedObservatory?.Timezone;
        var nowNullable = TimezoneHelper.GetCurrentTimeInTimezone(timezone);
        DateTime now = nowNullable ?? DateTime.Now;
        
        // Get noon of current day (12:00)
        var chartStart = now.Date.AddHours(12);
        
        return chartStart;
    }

    /// <summary>
    /// Computes the start again and adds 24 hours, giving noon of the following day.
    /// </summary>
    private DateTime GetChartEndTime()
    {
        // End time is start time + 24 hours (next day noon)
        return GetChartStartTime().AddHours(24);
    }

    /// <summary>
    /// Empties every per-context selection, loading-state and data cache. _pagedTargets gets a new
    /// list instead of being cleared, so anything still holding the old list keeps its contents.
    /// </summary>
    private void ResetContextState()
    {
        _selectedTargets.Clear();
        _yearOverviewLoadingTargets.Clear();
        _yearOverviewReadyTargets.Clear();
        _loadingImagingPossibilities.Clear();
        _showLoadFullYearButtons.Clear();
        _imagingLoadingStates.Clear();
        _capturedImagesByTargetCache.Clear();
        _capturedImagesSummaries.Clear();
        _imageHistoryCache.Clear();
        _dsoData.Clear();
        _imagingPossibilitiesData.Clear();
        _pagedTargets = new List<ScheduledTargetDto>();
        _chartDataByTarget.Clear();
    }
}
