/*
 * Loads a target's captured images and prepares integration preview sources for this dialog.
 * LoadImagesAsync resolves the display timezone and fetches images, a summary and
 * micro-thumbnails. It rebuilds the image history, keeps a valid selection and reapplies filters,
 * holding `_isLoading` true throughout. EnsureSelectedIntegrationPreviewReadyAsync settles which
 * preview is selected and which is the comparison, then either keeps already-loaded source data or
 * fetches it again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Logging;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class CapturedImagesDialog : IntegrationPreviewDialogBase
{
    private async Task LoadImagesAsync()
    {
        // The flag is set and a render requested before the first await, so the loading state can
        // show while the fetches run.
        _isLoading = true;
        StateHasChanged();

        try
        {
            var swLoad = System.Diagnostics.Stopwatch.StartNew();
            Logger.LogDebug("[PERF] Starting LoadImagesAsync for target {TargetId}", TargetId);

            // Cleared first so a timezone from an earlier load cannot carry over when the target
            // has no observatory match.
            _resolvedTimezone = null;

            var target = await ScheduledTargetService.GetScheduledTargetByIdAsync(TargetId);

            // Resolve the timezone for display: target's observatory timezone takes
            // priority over the app-startup ObservatoryTimezone parameter.
            // This ensures images are shown in the local time of the capturing observatory.
            if (target?.ObservatoryId is { } targetObsId)
            {
                // Yields null when the observatory list is null or holds no matching id.
                var targetObs = SessionData.Observatories?.FirstOrDefault(o => o.Id == targetObsId);
                _resolvedTimezone = targetObs?.Timezone;
                Logger.LogDebug("Resolved timezone from target's observatory: {Timezone}", _resolvedTimezone);
            }

            // Falls back to the ObservatoryTimezone parameter when the target has no observatory,
            // the observatory is not found, or its timezone is empty.
            if (string.IsNullOrEmpty(_resolvedTimezone))
            {
                _resolvedTimezone = ObservatoryTimezone;
            }

            // Load lightweight images without FileData (includes MicroThumbnailBase64 for strip)
            var images = await CapturedImageService.GetByTargetAsync(TargetId, includeThumbnails: false);
            Logger.LogDebug("[PERF] GetByTargetAsync took {Ms}ms, returned {Count} images",
                swLoad.ElapsedMilliseconds, images?.Count() ?? 0);
            // Reset for reuse
            swLoad.Restart();

            // The summary is fetched even when the image list is null.
            _summary = await CapturedImageService.GetCapturedImageSummaryAsync(TargetId);
            Logger.LogDebug("[PERF] GetCapturedImageSummaryAsync took {Ms}ms", swLoad.ElapsedMilliseconds);

            // Batch load micro-thumbnails for any images that didn't include them
            if (images is not null)
            {
                // Only images with an empty MicroThumbnailBase64 take a value from this map, so
                // thumbnails already present are kept. The image objects are changed before
                // SetCapturedImages receives them.
                var thumbnails = await CapturedImageService.GetMicroThumbnailsForTargetAsync(TargetId);
                if (thumbnails is not null)
                {
                    foreach (var img in images)
                    {
                        if (string.IsNullOrEmpty(img.MicroThumbnailBase64) &&
                            thumbnails.TryGetValue(img.Id, out var thumb))
                        {
                            img.MicroThumbnailBase64 = thumb;
                        }
                    }
                }

                SetCapturedImages(images, true);
                // The stopwatch is not restarted after the summary call, so this time also
                // includes the thumbnail fetch.
                Logger.LogDebug("[PERF] ToImageHistoryItem conversion took {Ms}ms for {Count} images",
                    swLoad.ElapsedMilliseconds, _imageHistory.Count);
            }

            await TryPrefillRegradeCriteriaSetAsync();

            // If the previously-selected ID is missing or no longer exists, default to the first image.
            if (_selectedImageId is not null && !_imageHistory.Any(i => i.Id == _selectedImageId.Value))
            {
                // Example: if image 7 was selected but the reload no longer contains it, the
                // selection is cleared here and the next step picks the first history item.
                _selectedImageId = null;
            }

            if (_selectedImageId is null && _imageHistory.Any())
            {
                _selectedImageId = _imageHistory.First().Id;
            }

            // Runs after the selection is settled.
            ApplyFilters();
            Logger.LogInformation("Loaded {Count} captured images for target {TargetId}",
                _imageHistory.Count, TargetId);
        }
        catch (Exception ex)
        {
            // The exception is logged rather than rethrown, so any fields set before the failure
            // stay as they are; the finally block still clears the loading flag.
            Logger.LogError(ex, "Error loading captured images for target {TargetId}", TargetId);
        }
        finally
        {
            _isLoading = false;
            StateHasChanged();
        }
    }

    private async Task EnsureSelectedIntegrationPreviewReadyAsync(Guid? preferredPreviewId = null, bool preserveCurrentSource = false)
    {
        var previousSelectedPreviewId = _selectedIntegrationPreviewId;
        var previousComparisonPreviewId = _comparisonIntegrationPreviewId;

        // A preferred id is used only if it exists among the previews; otherwise
        // GetSelectedIntegrationPreview supplies the selection.
        if (preferredPreviewId.HasValue &&
            _integrationPreviews.Any(p => p.Id == preferredPreviewId.Value))
        {
            _selectedIntegrationPreviewId = preferredPreviewId.Value;
        }
        else
        {
            _selectedIntegrationPreviewId = GetSelectedIntegrationPreview()?.Id;
        }

        // The comparison preview may not be the same as the selected one.
        if (_comparisonIntegrationPreviewId == _selectedIntegrationPreviewId)
        {
            _comparisonIntegrationPreviewId = null;
        }

        var selectedPreview = GetSelectedIntegrationPreview();

        // Current data is kept only when the caller asks for it, the selection is unchanged, and
        // either linear data or a non-blank data URL is already loaded.
        var hasPreservedSelectedPreview = preserveCurrentSource &&
            previousSelectedPreviewId == _selectedIntegrationPreviewId &&
            (_integrationPreviewLinearData is not null || !string.IsNullOrWhiteSpace(_integrationPreviewImageDataUrl));

        var hasPreservedComparisonPreview = preserveCurrentSource &&
            previousComparisonPreviewId == _comparisonIntegrationPreviewId &&
            _integrationPreviewComparisonLinearData is not null;

        if (!hasPreservedSelectedPreview)
        {
            _integrationPreviewImageDataUrl = null;
            _integrationPreviewLinearData = null;
        }

        if (!hasPreservedComparisonPreview)
        {
            _integrationPreviewComparisonLinearData = null;
        }

        if (hasPreservedSelectedPreview)
        {
            _loadingIntegrationPreviewSource = false;
            // This early return skips the final StateHasChanged.
            return;
        }

        // A source is fetched only for a preview that has a storage object and a status of
        // "Succeeded", compared case-insensitively; any other preview is left with no data.
        if (selectedPreview?.StorageObjectId is not null &&
            string.Equals(selectedPreview.Status, "Succeeded", StringComparison.OrdinalIgnoreCase))
        {
            _loadingIntegrationPreviewSource = true;
            StateHasChanged();
            try
            {
                var preview = await EnsureIntegrationPreviewSourceLoadedAsync(selectedPreview);
                ApplySelectedIntegrationPreviewSource(selectedPreview, preview);

                // The comparison source loads only after the selected source is applied, and only
                // when it was not kept.
                if (!hasPreservedComparisonPreview)
                {
                    await LoadIntegrationPreviewComparisonSourceAsync();
                }
            }
            catch (Exception ex)
            {
                // The failure is shown through the status text instead of being thrown.
                _integrationPreviewStatus = $"Integration preview load failed: {ex.Message}";
            }
            finally
            {
                _loadingIntegrationPreviewSource = false;
            }
        }
        else
        {
            _loadingIntegrationPreviewSource = false;
        }

        StateHasChanged();
    }
}
