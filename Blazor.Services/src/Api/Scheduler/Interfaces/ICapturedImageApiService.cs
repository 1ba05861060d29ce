/*
 * Declares the captured image client contract: paged and per-target listings, summaries, add, bulk
 * upsert, update, delete, assignment to astro images and imaging goals, grading, thumbnails,
 * metrics, goal progress and calibration variants. Thumbnails are opt-in on most list calls
 * through includeThumbnails, though the defaults differ between methods. Goal assignment exists as
 * a single-image call and a batch call.
 */
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.Scheduler.Interfaces;

public interface ICapturedImageApiService
{
    /// <summary>
    /// skip and take page through a target's images, 50 at a time by default; thumbnails are off
    /// unless requested.
    /// </summary>
    Task<List<CapturedImageDto>> GetCapturedImagesAsync(
        Guid targetId, int skip = 0, int take = 50, bool includeThumbnails = false);

    Task<CapturedImageSummaryDto> GetCapturedImageSummaryAsync(Guid targetId);

    Task<CapturedImageDto?> AddCapturedImageAsync(CapturedImageDto image);

    /// <summary>
    /// recalculateGoalProgress defaults to true, so callers must pass false to skip goal progress
    /// recalculation.
    /// </summary>
    Task<CapturedImageBulkUpsertResultDto?> BulkUpsertCapturedImagesAsync(
        IEnumerable<CapturedImageDto> images, bool recalculateGoalProgress = true);

    Task<CapturedImageDto?> UpdateCapturedImageAsync(CapturedImageDto image);

    Task<bool> DeleteCapturedImageAsync(Guid imageId);

    Task<CapturedImageDto?> AssignAstroImageAsync(Guid capturedImageId, Guid astroImageId);

    Task<List<CapturedImageDto>> GetByTargetAsync(Guid targetId, bool includeThumbnails = false);

    Task<List<CapturedImageDto>> GetLibraryCapturedImagesAsync(bool includeThumbnails = false);

    Task<Dictionary<Guid, string>> GetMicroThumbnailsForTargetAsync(Guid targetId);

    /// <summary>
    /// Defaults differ from the other lists: 12 images with thumbnails on.
    /// </summary>
    Task<List<CapturedImageDto>> GetRecentGoalAssignedImagesAsync(int count = 12, bool includeThumbnails = true);

    /// <summary>
    /// Returns a paged result type rather than a List; take defaults to 24 with thumbnails on, and
    /// searchText, scheduledTargetId and acceptedOnly narrow the page.
    /// </summary>
    Task<PagedCapturedImagesResultDto> GetCloudCapturedImagesAsync(
        int skip = 0,
        int take = 24,
        bool includeThumbnails = true,
        string? searchText = null,
        Guid? scheduledTargetId = null,
        bool acceptedOnly = false);

    Task<bool> AssignToGoalAsync(Guid capturedImageId, Guid imagingGoalId);

    /// <summary>
    /// Takes the goal id as a string, unlike AssignToGoalAsync, which takes a Guid, plus an array
    /// of image ids.
    /// </summary>
    Task<int> AssignImagesToGoalAsync(string imagingGoalId, Guid[] capturedImageIds);

    Task<CapturedImageDto> ApplyManualImageGradeOverrideAsync(Guid capturedImageId, bool accepted, string? gradeBand);

    Task<int> BackfillLicenseThumbnailsAsync();

    Task<string?> GetThumbnailAsync(Guid imageId);

    Task<CapturedImageDto> UpdateThumbnailsAsync(Guid imageId, CapturedImageThumbnailUpdateDto request);

    Task<RegradeCapturedImagesResultDto?> RegradeCapturedImagesAsync(RegradeCapturedImagesRequestDto request);

    Task<bool> RecalculateGoalProgressAsync(Guid targetId);

    Task<CapturedImageDto?> RecalculateMetricsAsync(Guid capturedImageId, RecalculateCapturedImageMetricsRequestDto request);

    Task<CapturedImageCalibrationVariantInfoDto?> GetCalibrationVariantInfoAsync(Guid capturedImageId);

    /// <summary>
    /// Batch form of GetCalibrationVariantInfoAsync; it returns a non-nullable list.
    /// </summary>
    Task<List<CapturedImageCalibrationVariantInfoDto>> GetCalibrationVariantInfosAsync(
        IEnumerable<Guid> capturedImageIds);

    Task<CapturedImageCalibrationVariantInfoDto?> ApplyLocalCalibrationAsync(Guid capturedImageId, ApplyLocalCapturedImageCalibrationRequestDto request);
}
