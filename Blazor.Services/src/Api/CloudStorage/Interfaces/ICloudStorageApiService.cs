/*
 * Declares the client contract for cloud storage: usage totals, the calibration asset library,
 * calibration matches for captured images, integration previews, captured image originals, export
 * archives, scope deletion and two kinds of upload. The download methods take a destination path,
 * an optional IProgress<CloudDownloadProgressInfo> and a cancellation token. The upload methods
 * take a Stream with its declared size and an optional IProgress<CloudUploadProgressInfo>. Preview
 * regeneration, single calibration rematch, integration preview requests and export archive
 * requests share the CloudJobEnqueueResultDto result type.
 */
using Shared.Model.DTO.CloudStorage;
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.CloudStorage.Interfaces;

public interface ICloudStorageApiService
{
    Task<CloudStorageUsageDto> GetUsageAsync();
    Task<IReadOnlyList<CloudStorageTargetUsageDto>> GetStorageBreakdownAsync();
    /// <summary>
    /// Defaults are mastersOnly false and enabledOnly true, so a call with no arguments asks for
    /// every asset kind but only enabled ones; pass enabledOnly false to include assets turned off
    /// through SetCalibrationAssetEnabledAsync.
    /// </summary>
    Task<IReadOnlyList<CalibrationLibraryAssetDto>> GetCalibrationAssetsAsync(bool mastersOnly = false, bool enabledOnly = true);
    Task<CalibrationLibraryAssetDto> SetCalibrationAssetEnabledAsync(Guid assetId, bool isEnabled);
    Task<CalibrationLibraryAssetDto> UpdateCalibrationAssetMetadataAsync(Guid assetId, UpdateCalibrationAssetMetadataRequestDto request, CancellationToken cancellationToken = default);
    /// <summary>
    /// The caller chooses destinationPath; progress may be left null, and the token lets a long
    /// download be stopped.
    /// </summary>
    Task<CalibrationAssetDownloadResult> DownloadCalibrationAssetAsync(Guid assetId, string destinationPath, IProgress<CloudDownloadProgressInfo>? progress = null, CancellationToken cancellationToken = default);
    Task<string?> GetCalibrationAssetPreviewImageDataUrlAsync(Guid assetId, CancellationToken cancellationToken = default);
    Task<CloudJobEnqueueResultDto> RequestPreviewRegenerationAsync(Guid astroImageId, bool overwriteExistingPreviews = false, CancellationToken cancellationToken = default);
    Task DeleteCalibrationAssetAsync(Guid assetId, CancellationToken cancellationToken = default);
    /// <summary>
    /// take defaults to 100 and manualOnly to false; the single-match lookup and the override both
    /// return nullable DTOs, so callers must handle a missing match.
    /// </summary>
    Task<IReadOnlyList<CapturedImageCalibrationMatchDto>> GetCalibrationMatchesAsync(int take = 100, bool manualOnly = false);
    Task<CapturedImageCalibrationMatchDto?> GetCalibrationMatchAsync(Guid capturedImageId);
    Task<CapturedImageCalibrationMatchDto?> OverrideCalibrationMatchAsync(Guid capturedImageId, OverrideCalibrationMatchRequestDto request);
    Task<CloudJobEnqueueResultDto> RematchCalibrationAsync(Guid capturedImageId);
    /// <summary>
    /// Bulk form of RematchCalibrationAsync: it takes a collection of ids and returns one aggregate
    /// result type instead of a CloudJobEnqueueResultDto per image.
    /// </summary>
    Task<CloudCalibrationRematchBulkResultDto> RematchCalibrationBulkAsync(IReadOnlyCollection<Guid> capturedImageIds);

    /// <summary>
    /// Previews are listed per scheduled target, optionally narrowed to one imaging goal, five by
    /// default; the image itself can be fetched as a nullable CloudImageContentResult or as a
    /// nullable data URL string.
    /// </summary>
    Task<IReadOnlyList<IntegrationPreviewDto>> GetIntegrationPreviewsAsync(Guid scheduledTargetId, Guid? imagingGoalId = null, int take = 5);
    Task<CloudJobEnqueueResultDto> RequestIntegrationPreviewAsync(RequestIntegrationPreviewDto request);
    Task<IntegrationPreviewDto?> CancelIntegrationPreviewAsync(Guid integrationPreviewId);
    Task DeleteIntegrationPreviewAsync(Guid integrationPreviewId);
    Task<CloudImageContentResult?> GetIntegrationPreviewImageAsync(Guid integrationPreviewId);
    Task<string?> GetIntegrationPreviewImageDataUrlAsync(Guid integrationPreviewId);
    Task<IntegrationPreviewLinearDataDto?> GetIntegrationPreviewLinearDataAsync(Guid integrationPreviewId);

    /// <summary>
    /// Both original-download methods share one signature and a nullable result; the second targets
    /// the stored variant rather than the original.
    /// </summary>
    Task<CapturedImageOriginalDownloadResult?> DownloadCapturedImageOriginalAsync(Guid capturedImageId, string destinationPath, IProgress<CloudDownloadProgressInfo>? progress = null, CancellationToken cancellationToken = default);
    Task<CapturedImageOriginalDownloadResult?> DownloadCapturedImageOriginalVariantAsync(Guid capturedImageId, string destinationPath, IProgress<CloudDownloadProgressInfo>? progress = null, CancellationToken cancellationToken = default);

    Task DeleteCloudCapturedImageAsync(Guid capturedImageId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reports its outcome as a bool rather than a DTO; contentType is optional.
    /// </summary>
    Task<bool> ReplaceCapturedImageOriginalAsync(
        Guid capturedImageId,
        string sourceFilePath,
        string? contentType = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The three string payloads may be null, but keepOriginalVariant must always be given; the
    /// result type is the same CapturedImageCalibrationVariantInfoDto that ICapturedImageApiService
    /// returns from its calibration-variant calls.
    /// </summary>
    Task<CapturedImageCalibrationVariantInfoDto?> ApplyCloudCapturedImageCalibrationAsync(
        Guid capturedImageId,
        string calibratedFilePath,
        bool keepOriginalVariant,
        string? thumbnailBase64,
        string? microThumbnailBase64,
        string? calibrationSummaryJson,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// take defaults to 20. Estimate and request take the same RequestCloudExportDto, so one
    /// request object can be checked with the estimate call and then submitted unchanged.
    /// </summary>
    Task<IReadOnlyList<CloudExportArchiveDto>> GetExportArchivesAsync(int take = 20);
    Task<CloudExportEstimateDto?> GetExportArchiveEstimateAsync(RequestCloudExportDto request);
    Task<CloudJobEnqueueResultDto> RequestExportArchiveAsync(RequestCloudExportDto request);
    /// <summary>
    /// An archive can be obtained either as a download URL or by a direct download to
    /// destinationPath with progress reporting.
    /// </summary>
    Task<CloudExportDownloadUrlDto?> GetExportArchiveDownloadUrlAsync(Guid exportArchiveId);
    Task<CloudExportArchiveDownloadResult?> DownloadExportArchiveAsync(Guid exportArchiveId, string destinationPath, IProgress<CloudDownloadProgressInfo>? progress = null, CancellationToken cancellationToken = default);
    Task DeleteExportArchiveAsync(Guid exportArchiveId, CancellationToken cancellationToken = default);

    Task<CloudStorageScopeDeleteResultDto?> DeleteStorageScopeAsync(DeleteCloudStorageScopeRequestDto request);

    /// <summary>
    /// size is passed separately from content, so callers state the stream length up front;
    /// replaceOlderCalibrationMastersForSameSetup defaults to false and both effective dates are
    /// optional.
    /// </summary>
    Task<CloudUploadSessionDto?> UploadCalibrationMasterAsync(
        string fileName,
        string contentType,
        long size,
        Stream content,
        CloudCaptureMetadataDto metadata,
        bool replaceOlderCalibrationMastersForSameSetup = false,
        DateTime? effectiveFromUtc = null,
        DateTime? effectiveToUtc = null,
        IProgress<CloudUploadProgressInfo>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the calibration master upload, the caller must supply the scheduled target, astro
    /// image and captured image ids, with only imagingGoalId optional.
    /// </summary>
    Task<CloudUploadSessionDto?> UploadImportedCaptureAsync(
        Guid scheduledTargetId,
        Guid? imagingGoalId,
        Guid astroImageId,
        Guid capturedImageId,
        string fileName,
        string contentType,
        long size,
        Stream content,
        CloudCaptureMetadataDto metadata,
        IProgress<CloudUploadProgressInfo>? progress = null,
        CancellationToken cancellationToken = default);
}
