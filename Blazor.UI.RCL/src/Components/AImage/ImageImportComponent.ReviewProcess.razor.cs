/*
 * Runs the review import for the image import component in ordered phases, tracking and reporting
 * progress through the review status fields and ReviewImportStatusService. Each pending item
 * marked for import is prepared in turn: optional calibration master header write-back, optional
 * local calibration, optional storage move, checksum, metric headers, session assignment, and
 * either an immediate sync of an existing library image or a deferred create. Deferred creates are
 * then sent in batches, and every saved image gets a target capture link, a FITS header write-back
 * and, where linked, a thumbnail backfill and goal progress refresh. Calibration masters are
 * registered separately, source files marked for delete are removed, and handled items leave the
 * pending list. A final toast reports the counters gathered across all phases.
 */
using System.Runtime.CompilerServices;
using System.Web;
using Blazor.Model.AImage;
using Blazor.Services;
using Blazor.UI.RCL.Services;
using Cropper.Blazor.Extensions;
using Cropper.Blazor.Models;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Shared.Model.Common;
using Shared.Model.DTO.AImage;
using Shared.Model.DTO.Scheduler;
using Shared.Services;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Notifications;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.RichTextEditor;
using Syncfusion.Blazor.Schedule;
using Syncfusion.Blazor.SplitButtons;

namespace Blazor.UI.RCL.Components.AImage
{
    public partial class ImageImportComponent : ApplicationComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Works through review phases in a fixed order: per-item preparation, batched image
        /// creates, capture links, header write-backs, master registration, goal progress refresh,
        /// deletes, then list cleanup and reload. Items that fail stay in _pendingImports with
        /// warnings so they can be retried; only items recorded as handled are removed.
        /// </summary>
        private async Task PerformReviewProcessAsync()
        {
            // Re-entry guard. The flag is set below before the first await, so a second call made
            // while a run is in progress sees it and leaves with a warning instead of processing
            // the same items twice.
            if (_isProcessingReview)
            {
                ShowImportToast(EToastType.Warning, "Review processing is already running.", "Image Import");
                return;
            }

            _isProcessingReview = true;
            _reviewProcessProgress = 0;
            _reviewProcessedCount = 0;
            _reviewTotalCount = 0;
            _reviewCurrentFileName = null;
            _reviewProcessStatus = "Preparing review...";
            // Resets the last-yield timestamp that YieldReviewProcessUiAsync works with, so timing
            // from a previous run does not carry into this one.
            _reviewProcessLastUiYieldUtc = DateTime.MinValue;
            // The status service is started with a total of zero because the counts are not known
            // yet; it is restarted with the real total once the lists are partitioned.
            ReviewImportStatusService.Start(_reviewProcessStatus, _reviewTotalCount);
            await InvokeAsync(StateHasChanged);
            try
            {
                // Normalizes review state first so the three predicates below see consistent
                // flags. The lists are built independently, and an item matching none of them is
                // left untouched in _pendingImports.
                NormalizePendingReviewState();
                var pendingToProcess = _pendingImports.Where(IsPendingMarkedForImport).ToList();
                var pendingSkipped = _pendingImports.Where(IsPendingIgnored).ToList();
                var pendingToDelete = _pendingImports.Where(IsPendingMarkedForDelete).ToList();
                // Progress total counts imports and deletes only; ignored items need no work, so
                // they add nothing. Example: 8 to import, 2 to delete and 3 ignored gives a total
                // of 10.
                _reviewTotalCount = pendingToProcess.Count + pendingToDelete.Count;
                ReviewImportStatusService.Start("Review checks", _reviewTotalCount);
                UpdateReviewProcessProgress("Review checks");
                await YieldReviewProcessUiAsync(force: true);

                // Returning here still runs the outer finally, which clears the processing flag
                // and resets the status.
                if (pendingToProcess.Count == 0 && pendingSkipped.Count == 0 && pendingToDelete.Count == 0)
                {
                    ShowImportToast(EToastType.Warning, "There is nothing left to process in review.", "Image Import");
                    return;
                }

                // Checked before any file is touched: a single import-marked item that needs a
                // target but has none aborts the whole run rather than importing part of the set.
                var missingTargetAssignments = pendingToProcess
                    .Where(p => RequiresTargetAssignment(p) && !p.TargetId.HasValue)
                    .ToList();

                if (missingTargetAssignments.Any())
                {
                    ShowImportToast(EToastType.Warning,
                        $"Cannot import images: {missingTargetAssignments.Count} image(s) marked for import don't have a scheduled target assigned yet.",
                        "Image Import");
                    return;
                }

                // Creates missing imaging goals for the import set before the loop, so goal
                // contexts resolved per item later can find them.
                await EnsureMissingImagingGoalsForReviewImportsAsync(pendingToProcess);

                // Counters and work lists shared by every later phase; the final toast and the
                // success or warning choice are built from them.
                var savedCount = 0;
                var duplicateCount = 0;
                var sessionCount = 0;
                var createdSessionCount = 0;
                var syncedExistingCount = 0;
                var storageMoveFailures = 0;
                var masterRegisteredCount = 0;
                var masterRegistrationFailures = 0;
                var capturedImageLinksSavedCount = 0;
                var capturedImageLinkFailures = 0;
                var progressRefreshFailures = 0;
                var fitsHeaderWriteBackFailures = 0;
                var deletedCount = 0;
                var deleteFailures = new List<string>();
                var failedFiles = new List<string>();
                var touchedTargetIds = new HashSet<Guid>();
                // Collects every item that counts as handled (saved, synced, duplicate or
                // registered); their review keys decide what is removed from the pending list at
                // the end.
                var procssedPendings = new List<PendingImageImport>();
                var processedForPersistence = new List<PendingImageImport>();
                var pendingHeaderWriteBacks = new List<ReviewFitsHeaderWriteBackItem>();
                var pendingImageCreates = new List<PendingAstroImageCreateItem>();
                var pendingCapturedLinks = new List<PendingCapturedImageLinkItem>();
                var backfillQueue = new List<ImportedCaptureThumbnailBackfillItem>();

                // Per-item preparation. New images are not created here but queued in
                // pendingImageCreates for batch creation; existing ones are synced immediately.
                foreach (var pending in pendingToProcess)
                {
                    try
                    {
                        UpdateReviewProcessProgress("Saving image", pending.FileName);
                        await YieldReviewProcessUiAsync();

                        // The target is looked up by id in the loaded scheduled targets; a
                        // TargetId that is set but no longer loaded yields null here.
                        var target = pending.TargetId is { } targetId
                            ? _scheduledTargets.FirstOrDefault(t => t.Id == targetId)
                            : null;

                        // Only fails this one item, unlike the earlier up-front check, which
                        // aborted when the id itself was missing.
                        if (RequiresTargetAssignment(pending) && target == null)
                        {
                            var failureReason = $"Scheduled target {pending.TargetId} was not found.";
                            Logger.LogWarning("{Reason} Image: {FileName}", failureReason, pending.FileName);
                            failedFiles.Add($"{pending.FileName}: {failureReason}");
                            continue;
                        }

                        // Master headers are written before calibration and storage moves, while
                        // FilePath still points at the source file; a failure only adds a warning
                        // and processing continues.
                        if (pending.IsCalibrationMaster)
                        {
                            UpdateReviewProcessProgress("Saving master metadata", pending.FileName);
                            await YieldReviewProcessUiAsync();
                            var headerWriteBackSaved = await SaveCalibrationMasterHeadersCoreAsync(pending, saveTemplate: false);
                            if (!headerWriteBackSaved)
                            {
                                pending.Warnings.Add("Calibration master metadata could not be written back to the source file header.");
                            }
                        }

                        // Both conditions must hold. When matching masters exist and the
                        // calibrated output is written, the pending item is repointed at the
                        // calibrated file; otherwise a warning is set and the original frame
                        // continues through the rest of the pipeline.
                        if (ShouldSaveCalibratedResultOnImport(pending) && ShouldOfferLocalCalibration(pending))
                        {
                            UpdateReviewProcessProgress("Writing calibrated result", pending.FileName);
                            await YieldReviewProcessUiAsync(force: true);
                            var matches = await EnsureLocalCalibrationSetAsync(pending);

                            if (matches.HasAnyMatch)
                            {
                                // Source path and name are captured before the pending fields are
                                // overwritten, so the original-file fields and the calibration
                                // summary still describe the source frame.
                                var processingPathForCalibration = pending.FilePath;
                                var processingFileNameForCalibration = pending.FileName;
                                var calibratedOutputPath = BuildLocalCalibratedImportPathForReview(pending);
                                var calibrationWriteResult = await LocalCalibrationService.WriteCalibratedImageAsync(
                                    pending.FilePath,
                                    calibratedOutputPath,
                                    matches);

                                // The result is accepted only when it reports success, has an
                                // output path and that file exists on disk; any other outcome
                                // falls back to the original frame.
                                if (calibrationWriteResult.Success &&
                                    !string.IsNullOrWhiteSpace(calibrationWriteResult.OutputPath) &&
                                    File.Exists(calibrationWriteResult.OutputPath))
                                {
                                    pending.FilePath = calibrationWriteResult.OutputPath;
                                    pending.FileName = Path.GetFileName(calibrationWriteResult.OutputPath);
                                    // Prefers the size reported by the calibration service and
                                    // reads the file length from disk only when the reported size
                                    // is zero or less.
                                    pending.FileSize = calibrationWriteResult.OutputBytes > 0
                                        ? calibrationWriteResult.OutputBytes
                                        : new FileInfo(calibrationWriteResult.OutputPath).Length;
                                    // Clearing the checksum makes the checksum step below
                                    // recompute it for the calibrated file instead of keeping the
                                    // source file's value.
                                    pending.Checksum = null;
                                    pending.AutoCalibrationAppliedOnImport = true;
                                    pending.AutoCalibrationOriginalFilePath = processingPathForCalibration;
                                    pending.AutoCalibrationOriginalFileName = processingFileNameForCalibration;
                                    pending.AutoCalibrationSummaryJson = BuildImportCalibrationSummaryJson(
                                        "import-auto-calibration",
                                        matches.Summary,
                                        pending,
                                        processingPathForCalibration);
                                    ClearCalibrationImportWarnings(pending);
                                }
                                else
                                {
                                    ReplaceCalibrationImportWarning(
                                        pending,
                                        "Calibrated output could not be written, so the original frame will be saved instead. " + calibrationWriteResult.Message);
                                }
                            }
                            else
                            {
                                ReplaceCalibrationImportWarning(
                                    pending,
                                    "Auto-Calibration was requested, but no matching local masters were found. The original source file will be saved instead.");
                            }
                        }

                        // Runs after calibration, which may already have repointed
                        // pending.FilePath at the calibrated output. A failed move is not fatal:
                        // it is counted and warned about, and the item is still imported.
                        if (_copyToStorage)
                        {
                            UpdateReviewProcessProgress("Moving file to storage", pending.FileName);
                            await YieldReviewProcessUiAsync();
                            var (moveSucceeded, moveWarning) = await MovePendingImportToStorageForReviewAsync(pending);
                            if (!moveSucceeded)
                            {
                                storageMoveFailures++;
                                pending.Warnings.Add(string.IsNullOrWhiteSpace(moveWarning)
                                    ? "Could not move this file to storage during review processing. It was imported from the source folder instead."
                                    : $"Could not move this file to storage during review processing: {moveWarning}");
                            }
                        }

                        // Calibration masters leave the loop here and are registered as a group
                        // after all images are handled; they get no image library entry, session
                        // or capture link.
                        if (pending.IsCalibrationMaster)
                        {
                            processedForPersistence.Add(pending);
                            continue;
                        }

                        SanitizePendingImportForApi(pending);

                        // If the checksum service returns null, a fresh GUID in "N" form (32 hex
                        // digits, no dashes) is used, so the DTO always carries a non-empty
                        // checksum value.
                        if (string.IsNullOrWhiteSpace(pending.Checksum))
                        {
                            UpdateReviewProcessProgress("Calculating checksum", pending.FileName);
                            await YieldReviewProcessUiAsync();
                            pending.Checksum = await FitsMetadataService.CalculateChecksumAsync(pending.FilePath) ?? Guid.NewGuid().ToString("N");
                        }

                        // Computed metric values are merged into the item's extra FITS headers and
                        // stored back on the pending item, so the DTO and the later header
                        // write-back see the same merged set.
                        var reviewMetricValues = BuildComputedMetricHeaderValues(pending);
                        var mergedHeaders = MergeAdditionalFitsHeaders(pending.AdditionalFitsHeaders, reviewMetricValues);
                        pending.AdditionalFitsHeaders = mergedHeaders;

                        // The image id is generated here on the client; batch create results are
                        // matched back to their pending items through this id. FilePath holds only
                        // the directory, with the name kept in FileName.
                        var dto = new AstroImageDto
                        {
                            Id = Guid.NewGuid(),
                            UserId = Guid.Empty,
                            ScheduledTargetId = pending.TargetId,
                            FileName = pending.FileName,
                            FilePath = Path.GetDirectoryName(pending.FilePath) ?? string.Empty,
                            FileSize = pending.FileSize,
                            CaptureDate = pending.CaptureDate,
                            Filter = pending.Filter,
                            ExposureTime = pending.ExposureTime,
                            Gain = pending.Gain ?? 0,
                            Offset = pending.Offset,
                            ReadoutMode = pending.ReadoutMode,
                            SensorTemperature = pending.SensorTemperature,
                            Camera = pending.Camera,
                            Telescope = pending.Telescope,
                            ObjectName = pending.ObjectName,
                            Checksum = pending.Checksum,
                            IsCalibrationFrame = pending.IsCalibrationFrame,

                            PositionAngle = pending.PositionAngle ?? 0,

                            RightAscension = pending.RightAscension,
                            Declination = pending.Declination,
                            SiteLatitude = pending.SiteLatitude,
                            SiteLongitude = pending.SiteLongitude,
                            FocalLength = pending.FocalLength,
                            Aperture = pending.Aperture,
                            Mount = pending.Mount,
                            Equinox = pending.Equinox,

                            // Platesolved / advanced metadata
                            PixelScaleX = pending.PixelScaleX,
                            PixelScaleY = pending.PixelScaleY,
                            RotationAngle = pending.RotationAngle,
                            SetTemperature = pending.SetTemperature,
                            FocusPosition = pending.FocusPosition,

                            SoftwareCreator = pending.SoftwareCreator,
                            AdditionalFitsHeaders = mergedHeaders,

                            ImportDate = DateTime.UtcNow

                        };

                        // Panel assignment and goal context are resolved once and carried in the
                        // create and link items, so later phases do not have to resolve them
                        // again.
                        var panelAssignment = ResolvePanelAssignment(pending, target);
                        var imagingGoalContext = ResolveImagingGoalContext(target, pending);

                        // Sessions are only assigned when a target was found; images without a
                        // target are saved without a session.
                        if (target != null)
                        {
                            var session = await FindOrCreateSession(dto, target, panelAssignment?.Panel);
                            if (session != null)
                            {
                                // Newly found or created sessions are added to the local session
                                // list once, so later items in this run can reuse them.
                                if (!_allSessions.Any(s => s.Id == session.Id))
                                    _allSessions.Add(session);
                                dto.ScheduledSessionId = session.Id;
                                sessionCount++;
                                // A session counts as newly created when its CreatedAt lies within
                                // the last five seconds; an older session is treated as one that
                                // already existed.
                                if (session.CreatedAt >= DateTime.UtcNow.AddSeconds(-5))
                                    createdSessionCount++;
                            }
                        }

                        AstroImageDto? updated;
                        // Items that point at an existing library image are synced immediately and
                        // counted as both synced and saved; new items are queued and skip the
                        // remaining loop steps, which run after batch creation.
                        if (pending.ExistingAstroImageId.HasValue)
                        {
                            UpdateReviewProcessProgress("Syncing image library", pending.FileName);
                            await YieldReviewProcessUiAsync();
                            updated = await SyncExistingAstroImageAsync(pending, dto);
                            if (updated != null)
                            {
                                syncedExistingCount++;
                            }
                        }
                        else
                        {
                            pendingImageCreates.Add(new PendingAstroImageCreateItem(
                                pending,
                                dto,
                                panelAssignment,
                                imagingGoalContext,
                                reviewMetricValues));
                            continue;
                        }

                        // A null result from the sync leaves the item pending and lists it as
                        // failed.
                        if (updated == null)
                        {
                            failedFiles.Add($"{pending.FileName}: API did not return a saved image.");
                            continue;
                        }

                        savedCount++;
                        pendingCapturedLinks.Add(new PendingCapturedImageLinkItem(
                            updated,
                            pending,
                            panelAssignment,
                            imagingGoalContext));
                        QueueFitsHeaderWriteBackForReviewImage(
                            pending,
                            updated,
                            imagingGoalContext,
                            reviewMetricValues,
                            pendingHeaderWriteBacks);
                        // Only synced items reach this point; created items are added to the
                        // handled list after the batch phase.
                        procssedPendings.Add(pending);
                    }
                    catch (InvalidOperationException ex)
                    {
                        // Duplicate detected
                        Logger.LogInformation("Duplicate image skipped: {FileName} - {Message}", pending.FileName, ex.Message);
                        duplicateCount++;
                        procssedPendings.Add(pending);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, "Failed to process reviewed import {FileName}", pending.FileName);
                        failedFiles.Add($"{pending.FileName}: {ex.Message}");
                        pending.Warnings.Add($"Review processing failed: {ex.Message}");
                    }
                    finally
                    {
                        // Progress advances for every item, including ones that failed or
                        // continued early, so the count always reaches the number of imports
                        // processed.
                        _reviewProcessedCount++;
                        UpdateReviewProcessProgress("Importing reviewed images");
                        await YieldReviewProcessUiAsync();
                    }
                }

                // New images are created in batches of ReviewImageCreateBatchSize; each batch
                // shows its own range, e.g. with a size of 20 and 45 items the labels are 1-20,
                // 21-40 and 41-45 of 45.
                if (pendingImageCreates.Count > 0)
                {
                    for (var batchStart = 0; batchStart < pendingImageCreates.Count; batchStart += ReviewImageCreateBatchSize)
                    {
                        var batch = pendingImageCreates
                            .Skip(batchStart)
                            .Take(ReviewImageCreateBatchSize)
                            .ToList();
                        var batchEnd = Math.Min(batchStart + batch.Count, pendingImageCreates.Count);

                        try
                        {
                            UpdateReviewProcessProgress(
                                "Saving image library entries",
                                $"{batchStart + 1}-{batchEnd} of {pendingImageCreates.Count} image(s)");
                            await YieldReviewProcessUiAsync(force: true);

                            var batchResult = await AstroImageApiService.CreateImagesAsync(
                                batch.Select(item => item.ImageDto));
                            // Results are mapped back to their items through the client-generated
                            // image ids set on each DTO.
                            var batchByImageId = batch.ToDictionary(item => item.ImageDto.Id);

                            // A failure without an image id cannot be tied to an item, so the file
                            // name falls back to the one in the failure and then to "Unknown
                            // file".
                            foreach (var failure in batchResult.Failures)
                            {
                                PendingAstroImageCreateItem? failedItem = null;
                                if (failure.ImageId.HasValue)
                                {
                                    batchByImageId.TryGetValue(failure.ImageId.Value, out failedItem);
                                }

                                // A duplicate is counted and, when its item is known, the existing
                                // library image is looked up; if found it is treated like a synced
                                // image and still gets a capture link and header write-back.
                                if (failure.IsDuplicate)
                                {
                                    duplicateCount++;
                                    if (failedItem != null)
                                    {
                                        var existingImage = await ResolveDuplicateAstroImageForImportAsync(
                                            failedItem.Pending,
                                            failedItem.ImageDto,
                                            failure.Error);

                                        if (existingImage != null)
                                        {
                                            syncedExistingCount++;
                                            pendingCapturedLinks.Add(new PendingCapturedImageLinkItem(
                                                existingImage,
                                                failedItem.Pending,
                                                failedItem.PanelAssignment,
                                                failedItem.ImagingGoalContext));
                                            QueueFitsHeaderWriteBackForReviewImage(
                                                failedItem.Pending,
                                                existingImage,
                                                failedItem.ImagingGoalContext,
                                                failedItem.ComputedMetricHeaders,
                                                pendingHeaderWriteBacks);
                                        }

                                        // The item counts as handled whether or not the existing
                                        // image was resolved; a duplicate failure with no image id
                                        // leaves its item pending.
                                        procssedPendings.Add(failedItem.Pending);
                                    }
                                }
                                else
                                {
                                    var failedFileName = failedItem?.Pending.FileName ?? failure.FileName ?? "Unknown file";
                                    failedFiles.Add($"{failedFileName}: {failure.Error}");
                                    if (failedItem != null)
                                    {
                                        failedItem.Pending.Warnings.Add($"Review processing failed: {failure.Error}");
                                    }
                                }
                            }

                            // Created images returned with an id that is not in this batch are
                            // logged and ignored.
                            foreach (var createdDto in batchResult.CreatedImages)
                            {
                                if (!batchByImageId.TryGetValue(createdDto.Id, out var createdItem))
                                {
                                    Logger.LogWarning(
                                        "Batch image create returned unknown image ID {ImageId}",
                                        createdDto.Id);
                                    continue;
                                }

                                savedCount++;
                                pendingCapturedLinks.Add(new PendingCapturedImageLinkItem(
                                    createdDto,
                                    createdItem.Pending,
                                    createdItem.PanelAssignment,
                                    createdItem.ImagingGoalContext));
                                QueueFitsHeaderWriteBackForReviewImage(
                                    createdItem.Pending,
                                    createdDto,
                                    createdItem.ImagingGoalContext,
                                    createdItem.ComputedMetricHeaders,
                                    pendingHeaderWriteBacks);
                                procssedPendings.Add(createdItem.Pending);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex,
                                "Failed to batch-create reviewed image imports {BatchStart}-{BatchEnd} of {TotalCount}",
                                batchStart + 1,
                                batchEnd,
                                pendingImageCreates.Count);

                            foreach (var item in batch)
                            {
                                failedFiles.Add($"{item.Pending.FileName}: {ex.Message}");
                                item.Pending.Warnings.Add($"Review processing failed: {ex.Message}");
                            }
                        }
                    }
                }

                // Capture links are built for every saved, synced or duplicate-resolved image,
                // then sent in batches of five.
                if (pendingCapturedLinks.Count > 0)
                {
                    var capturedLinkRequests = new List<(PendingCapturedImageLinkItem Pending, CapturedImageDto RequestDto)>();

                    UpdateReviewProcessProgress(
                        "Preparing target capture links",
                        $"{pendingCapturedLinks.Count} image(s)");
                    await YieldReviewProcessUiAsync(force: true);
                    foreach (var pendingLink in pendingCapturedLinks)
                    {
                        try
                        {
                            var requestDto = await BuildCapturedImageForImportAsync(
                                pendingLink.AstroImage,
                                pendingLink.Pending,
                                pendingLink.PanelAssignment,
                                pendingLink.ImagingGoalContext);

                            // A null request only counts as a failure for items that need a
                            // target; items without one are skipped without a warning.
                            if (requestDto == null)
                            {
                                if (RequiresTargetAssignment(pendingLink.Pending))
                                {
                                    capturedImageLinkFailures++;
                                    var missing = "Image was saved, but the target capture record could not be created.";
                                    failedFiles.Add($"{pendingLink.Pending.FileName}: {missing}");
                                    pendingLink.Pending.Warnings.Add(missing);
                                }
                                continue;
                            }

                            capturedLinkRequests.Add((pendingLink, requestDto));
                        }
                        catch (Exception ex)
                        {
                            Logger.LogWarning(ex,
                                "Failed to prepare target capture link for {FileName}",
                                pendingLink.Pending.FileName);
                            capturedImageLinkFailures++;
                            failedFiles.Add($"{pendingLink.Pending.FileName}: {ex.Message}");
                            pendingLink.Pending.Warnings.Add($"Capture link failed: {ex.Message}");
                        }
                    }

                    // Batches of five; 12 requests are sent as 1-5, 6-10 and 11-12.
                    for (var batchStart = 0; batchStart < capturedLinkRequests.Count; batchStart += 5)
                    {
                        var batch = capturedLinkRequests
                            .Skip(batchStart)
                            .Take(5)
                            .ToList();
                        var batchEnd = Math.Min(batchStart + batch.Count, capturedLinkRequests.Count);

                        UpdateReviewProcessProgress(
                            "Saving target capture links",
                            $"{batchStart + 1}-{batchEnd} of {capturedLinkRequests.Count} image(s)");
                        await YieldReviewProcessUiAsync(force: true);

                        var batchResult = await CapturedImageApiService.BulkUpsertCapturedImagesAsync(
                            batch.Select(item => item.RequestDto));
                        // A null batch result means nothing in the batch was linked, so all its
                        // items are reported and the loop moves to the next batch.
                        if (batchResult == null)
                        {
                            capturedImageLinkFailures += batch.Count;
                            foreach (var item in batch)
                            {
                                var failure = "Image was saved, but the target capture record could not be created.";
                                failedFiles.Add($"{item.Pending.Pending.FileName}: {failure}");
                                item.Pending.Pending.Warnings.Add(failure);
                            }
                            continue;
                        }

                        // Ids that already have an explicit failure are collected so the closing
                        // check below does not report them twice.
                        var failedImageIds = batchResult.Failures
                            .Where(failure => failure.ImageId.HasValue)
                            .Select(failure => failure.ImageId!.Value)
                            .ToHashSet();

                        foreach (var failure in batchResult.Failures)
                        {
                            capturedImageLinkFailures++;
                            // When no request matches, FirstOrDefault returns a default tuple
                            // whose Pending is null, so failedItem is null and the file name comes
                            // from the failure instead.
                            var failedItem = failure.ImageId.HasValue
                                ? batch.FirstOrDefault(item => item.Pending.AstroImage.Id == failure.ImageId.Value).Pending
                                : null;
                            var failedFileName = failedItem?.Pending.FileName ?? failure.FileName ?? "Unknown file";
                            failedFiles.Add($"{failedFileName}: {failure.Error}");
                            failedItem?.Pending.Warnings.Add($"Capture link failed: {failure.Error}");
                        }

                        // Each saved capture updates the local cache, queues a thumbnail backfill
                        // and the calibrated mark for its source item, and records its target for
                        // the goal progress refresh.
                        foreach (var savedCapture in batchResult.SavedImages)
                        {
                            capturedImageLinksSavedCount++;
                            UpdateCapturedImageCache(savedCapture);

                            if (savedCapture.AstroImageId.HasValue)
                            {
                                var request = batch.FirstOrDefault(item => item.Pending.AstroImage.Id == savedCapture.AstroImageId.Value).Pending;
                                QueueImportedCaptureThumbnailBackfill(backfillQueue, savedCapture, request?.Pending);
                                await MarkImportedCaptureCalibratedAsync(savedCapture, request?.Pending);
                            }

                            if (savedCapture.ScheduledTargetId.HasValue)
                            {
                                touchedTargetIds.Add(savedCapture.ScheduledTargetId.Value);
                            }
                        }

                        var savedImageIds = batchResult.SavedImages
                            .Where(image => image.AstroImageId.HasValue)
                            .Select(image => image.AstroImageId!.Value)
                            .ToHashSet();

                        // Every request must be accounted for: one that is neither in the saved
                        // nor in the failed set is reported with the generic message. Example: 5
                        // sent, 2 saved and 1 failure listed leaves 2 reported this way.
                        foreach (var request in batch)
                        {
                            if (savedImageIds.Contains(request.Pending.AstroImage.Id) ||
                                failedImageIds.Contains(request.Pending.AstroImage.Id))
                            {
                                continue;
                            }

                            capturedImageLinkFailures++;
                            var failure = "Image was saved, but the target capture record could not be created.";
                            failedFiles.Add($"{request.Pending.Pending.FileName}: {failure}");
                            request.Pending.Pending.Warnings.Add(failure);
                        }
                    }
                }

                // The backfill starts only after all link batches, using the queue filled from
                // every batch.
                StartImportedCaptureThumbnailBackfill(backfillQueue);

                // Header write-backs run after the links and return how many failed.
                fitsHeaderWriteBackFailures = await WriteReviewFitsHeadersAsync(pendingHeaderWriteBacks);

                // Masters are registered with one call for all paths, then matched back to their
                // pending items by normalized path, compared without regard to case.
                if (processedForPersistence.Count > 0)
                {
                    try
                    {
                        UpdateReviewProcessProgress("Registering calibration masters", $"{processedForPersistence.Count} file(s)");
                        await YieldReviewProcessUiAsync(force: true);
                        var registrationResult = await LocalCalibrationService.RegisterMasterFilesAsync(
                            processedForPersistence.Select(pending => pending.FilePath));

                        var registeredReviewKeys = new HashSet<Guid>();
                        var registeredPendingImports = new List<(LocalCalibrationLibraryEntry RegisteredEntry, LocalCalibrationLibraryEntry UpdatedEntry, PendingImageImport Pending)>();
                        foreach (var registeredEntry in registrationResult.RegisteredEntries.ToList())
                        {
                            var matchingPending = processedForPersistence.FirstOrDefault(pending =>
                                string.Equals(
                                    NormalizeComparisonPath(pending.FilePath),
                                    NormalizeComparisonPath(registeredEntry.FilePath),
                                    StringComparison.OrdinalIgnoreCase));

                            // Registered entries that match no pending master are ignored.
                            if (matchingPending == null)
                            {
                                continue;
                            }

                            // Each matched entry gets a metadata override from its pending item;
                            // all overrides are then sent in a single update call.
                            var metadataAwareEntry = BuildCalibrationEntryMetadataOverride(registeredEntry, matchingPending);
                            registeredPendingImports.Add((registeredEntry, metadataAwareEntry, matchingPending));
                        }

                        var updatedEntries = await LocalCalibrationService.UpdateEntriesMetadataAsync(
                            registeredPendingImports.Select(item => item.UpdatedEntry));
                        var updatedEntriesById = updatedEntries.ToDictionary(entry => entry.Id);

                        foreach (var registeredImport in registeredPendingImports)
                        {
                            // An updated entry replaces its registered entry at the same position
                            // in the registration result; the master counts as registered even if
                            // no updated entry came back.
                            if (updatedEntriesById.TryGetValue(registeredImport.RegisteredEntry.Id, out var updatedEntry))
                            {
                                registrationResult.RegisteredEntries[registrationResult.RegisteredEntries.IndexOf(registeredImport.RegisteredEntry)] = updatedEntry;
                            }

                            masterRegisteredCount++;
                            registeredReviewKeys.Add(registeredImport.Pending.ReviewKey);
                            procssedPendings.Add(registeredImport.Pending);
                        }

                        // A master with no registered entry is a failure; its reason is a skipped
                        // message that names the file, else the first skipped message, else a
                        // generic text.
                        foreach (var pending in processedForPersistence.Where(pending => !registeredReviewKeys.Contains(pending.ReviewKey)))
                        {
                            masterRegistrationFailures++;
                            var reason =
                                registrationResult.SkippedMessages.FirstOrDefault(message => message.Contains(pending.FileName, StringComparison.OrdinalIgnoreCase))
                                ?? registrationResult.SkippedMessages.FirstOrDefault()
                                ?? "Calibration master could not be registered.";

                            pending.Warnings.Add(reason);
                            failedFiles.Add($"{pending.FileName}: {reason}");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, "Failed to register calibration masters during review processing");

                        foreach (var pending in processedForPersistence)
                        {
                            masterRegistrationFailures++;
                            failedFiles.Add($"{pending.FileName}: {ex.Message}");
                            pending.Warnings.Add($"Calibration master registration failed: {ex.Message}");
                        }
                    }
                }

                // Goal progress is recalculated once per target that received a saved capture; a
                // false result or an exception only adds to the failure counter.
                if (touchedTargetIds.Count > 0)
                {
                    UpdateReviewProcessProgress("Refreshing goal progress", $"{touchedTargetIds.Count} target(s)");
                    await YieldReviewProcessUiAsync(force: true);
                    foreach (var targetId in touchedTargetIds)
                    {
                        try
                        {
                            var recalculated = await CapturedImageApiService.RecalculateGoalProgressAsync(targetId);
                            if (!recalculated)
                            {
                                progressRefreshFailures++;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogWarning(ex,
                                "Failed to refresh imaging goal progress for imported target {TargetId}",
                                targetId);
                            progressRefreshFailures++;
                        }
                    }
                }

                var importedImageCount = savedCount;
                Logger.LogInformation(
                    "Imported or synced {Count} images ({Duplicates} duplicates skipped, {Synced} existing synced), {SessionCount} assigned to sessions ({Created} created)",
                    importedImageCount,
                    duplicateCount,
                    syncedExistingCount,
                    sessionCount,
                    createdSessionCount);

                // Source files are deleted only when not running as a browser client. A missing
                // file still counts as deleted, so its item leaves the list.
                var deleteSucceededKeys = new HashSet<Guid>();
                if (!_isBrowserClient)
                {
                    foreach (var pending in pendingToDelete)
                    {
                        try
                        {
                            UpdateReviewProcessProgress("Deleting source file", pending.FileName);
                            await YieldReviewProcessUiAsync();

                            if (File.Exists(pending.FilePath))
                            {
                                File.Delete(pending.FilePath);
                            }

                            deletedCount++;
                            deleteSucceededKeys.Add(pending.ReviewKey);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogWarning(ex, "Failed to delete pending import source file {FilePath}", pending.FilePath);
                            deleteFailures.Add(pending.FileName);
                        }
                        finally
                        {
                            _reviewProcessedCount++;
                            UpdateReviewProcessProgress("Importing reviewed images");
                            await YieldReviewProcessUiAsync();
                        }
                    }
                }
                else if (pendingToDelete.Count > 0)
                {
                    deleteFailures.AddRange(pendingToDelete.Select(pending => pending.FileName));
                }

                // Handled keys are the processed items, all ignored items and the successful
                // deletes; ignored items leave the list without any file work, while failed items
                // remain for another run.
                var handledKeys = procssedPendings.Select(item => item.ReviewKey).ToHashSet();
                handledKeys.UnionWith(pendingSkipped.Select(item => item.ReviewKey));
                handledKeys.UnionWith(deleteSucceededKeys);
                RemovePendingImportsByReviewKeys(handledKeys);

                // Group selections and expansion states are cleared only once the pending list is
                // empty.
                if (!_pendingImports.Any())
                {
                    _groupSelectedTargets.Clear();
                    _groupTargetAssignmentStates.Clear();
                    _groupIntegrationExpansionStates.Clear();
                    _groupReviewImageSectionExpansionStates.Clear();
                    _showReviewGradingSettings = false;
                }

                // Data is reloaded after the list is updated; the calibration library is reloaded
                // and cached matches invalidated only when masters were registered, so later
                // matching sees them.
                SaveImportPreferences();
                await YieldReviewProcessUiAsync(force: true);
                await LoadData();
                if (masterRegisteredCount > 0)
                {
                    await LoadLocalCalibrationLibraryAsync();
                    InvalidateAllLocalCalibrationMatches();
                }
                await OnImportCompleted.InvokeAsync();

                // Example: 3 saved, 1 duplicate, 2 deleted and nothing else gives "Review
                // processed. 3 saved, 0 synced, 1 duplicate(s) skipped, 2 deleted." plus what
                // FormatReviewProcessFailureSummary appends, shown as a warning because duplicates
                // are present.
                var toastParts = new List<string>();
                if (savedCount > 0 || syncedExistingCount > 0 || duplicateCount > 0)
                    toastParts.Add(duplicateCount > 0 || syncedExistingCount > 0
                        ? $"{savedCount} saved, {syncedExistingCount} synced, {duplicateCount} duplicate(s) skipped"
                        : $"{savedCount} saved");
                if (deletedCount > 0)
                    toastParts.Add($"{deletedCount} deleted");
                if (pendingSkipped.Count > 0)
                    toastParts.Add($"{pendingSkipped.Count} left on disk");
                if (deleteFailures.Count > 0)
                    toastParts.Add($"{deleteFailures.Count} delete(s) failed");
                if (storageMoveFailures > 0)
                    toastParts.Add($"{storageMoveFailures} storage move(s) failed");
                if (capturedImageLinksSavedCount > 0)
                    toastParts.Add($"{capturedImageLinksSavedCount} target capture(s) linked");
                if (capturedImageLinkFailures > 0)
                    toastParts.Add($"{capturedImageLinkFailures} capture link(s) failed");
                if (progressRefreshFailures > 0)
                    toastParts.Add($"{progressRefreshFailures} progress refresh(es) failed");
                if (masterRegisteredCount > 0 || masterRegistrationFailures > 0)
                    toastParts.Add($"{masterRegisteredCount} calibration master(s) registered");
                if (failedFiles.Count > 0)
                    toastParts.Add($"{failedFiles.Count} import(s) failed");
                if (fitsHeaderWriteBackFailures > 0)
                    toastParts.Add($"{fitsHeaderWriteBackFailures} FITS header write-back(s) failed");

                // Any failure counter or any duplicate turns the toast into a warning; success is
                // shown only when all of them are zero.
                ShowImportToast(
                    deleteFailures.Count > 0 ||
                    duplicateCount > 0 ||
                    storageMoveFailures > 0 ||
                    capturedImageLinkFailures > 0 ||
                    progressRefreshFailures > 0 ||
                    failedFiles.Count > 0 ||
                    masterRegistrationFailures > 0 ||
                    fitsHeaderWriteBackFailures > 0
                        ? EToastType.Warning
                        : EToastType.Success,
                    toastParts.Count > 0
                        ? "Review processed. " + string.Join(", ", toastParts) + "." + FormatReviewProcessFailureSummary(failedFiles, deleteFailures)
                        : "Review processed.",
                    "Image Import");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error saving pending imports");
                ShowImportToast(EToastType.Error, "Error saving images: " + ex.Message, "Image Import");
            }
            finally
            {
                _isProcessingReview = false;
                _reviewCurrentFileName = null;
                _reviewProcessStatus = "Idle";
                _reviewProcessProgress = 0;
                ReviewImportStatusService.Complete("Idle");
                if (!_isDisposed)
                {
                    await InvokeAsync(StateHasChanged);
                }
            }
        }
    }
}
