/*
 * Defines the transfer shapes for cloud storage of captured images. These cover usage reports,
 * scoped deletion, upload sessions with finalize metadata, calibration asset edits, integration
 * previews, job results and export archives. Several requests pair with a result that echoes their
 * filters. The delete-scope request maps to a result with the same target, goal, accepted-only,
 * grade and date fields, and the export request maps to an archive DTO that carries them back. A
 * finalize request can nest a CloudCaptureMetadataDto, and target usage nests per-goal usage rows.
 */
using System.ComponentModel.DataAnnotations;

namespace Shared.Model.DTO.CloudStorage;

public class CloudStorageUsageDto
{
    public bool HasPaidCloudAccess { get; set; }
    /// <summary>
    /// The limit and the remainder are nullable, so a usage report can leave both unset while the
    /// byte totals stay plain longs.
    /// </summary>
    public long? ConfiguredLimitBytes { get; set; }
    public long TotalReadyBytes { get; set; }
    public long OriginalReadyBytes { get; set; }
    public long DerivedReadyBytes { get; set; }
    public long CalibrationReadyBytes { get; set; }
    public long? RemainingBytes { get; set; }
    public bool IsOverLimit { get; set; }
    public bool CanUpload { get; set; }
    public int ReadyObjectCount { get; set; }
    public int CalibrationReadyObjectCount { get; set; }
    public int PendingUploadSessionCount { get; set; }
    public int VerifiedUploadSessionCount { get; set; }
    public int QueuedJobCount { get; set; }
    public DateTime GeneratedUtc { get; set; }
}

public class CloudStorageTargetUsageDto
{
    public Guid ScheduledTargetId { get; set; }
    public string ScheduledTargetName { get; set; } = string.Empty;
    public string? TargetTypeName { get; set; }
    /// <summary>
    /// ClientNames and ImagingGoals start as empty arrays, so neither is null after construction;
    /// ImagingGoals holds the per-goal breakdown of this target.
    /// </summary>
    public IReadOnlyList<string> ClientNames { get; set; } = Array.Empty<string>();
    public long OriginalBytes { get; set; }
    public long DerivedBytes { get; set; }
    public long TotalBytes { get; set; }
    public int CaptureCount { get; set; }
    public int AcceptedCaptureCount { get; set; }
    public int CalibratedCaptureCount { get; set; }
    public int UncalibratedCaptureCount { get; set; }
    public DateTime? LastCapturedUtc { get; set; }
    public IReadOnlyList<CloudStorageImagingGoalUsageDto> ImagingGoals { get; set; } = Array.Empty<CloudStorageImagingGoalUsageDto>();
}

public class CloudStorageImagingGoalUsageDto
{
    /// <summary>
    /// ImagingGoalId is nullable while ImagingGoalLabel stays a non-null string, so a row can carry
    /// a label without a goal id.
    /// </summary>
    public Guid? ImagingGoalId { get; set; }
    public string ImagingGoalLabel { get; set; } = string.Empty;
    public string? FilterName { get; set; }
    public long OriginalBytes { get; set; }
    public long DerivedBytes { get; set; }
    public long TotalBytes { get; set; }
    public int CaptureCount { get; set; }
    public int AcceptedCaptureCount { get; set; }
    public int CalibratedCaptureCount { get; set; }
    public int UncalibratedCaptureCount { get; set; }
    public DateTime? LastCapturedUtc { get; set; }
}

public class DeleteCloudStorageScopeRequestDto
{
    [Required]
    public Guid ScheduledTargetId { get; set; }

    public Guid? ImagingGoalId { get; set; }

    public bool UnassignedImagingGoalOnly { get; set; }

    /// <summary>
    /// All four delete categories and AcceptedOnly default to true. A body that sends only
    /// ScheduledTargetId therefore asks for originals, derived previews, integration previews and
    /// export archives of accepted captures, with no grade or date bound.
    /// </summary>
    public bool DeleteOriginals { get; set; } = true;

    public bool DeleteDerivedPreviews { get; set; } = true;

    public bool DeleteIntegrationPreviews { get; set; } = true;

    public bool DeleteExportArchives { get; set; } = true;

    public bool AcceptedOnly { get; set; } = true;

    /// <summary>
    /// Range is inclusive and lets null through, so 0, 100 and an omitted value pass, while -1 or
    /// 101 fail.
    /// </summary>
    [Range(0, 100)]
    public int? MinimumGradeScore { get; set; }

    /// <summary>
    /// Both capture-time bounds are optional and independent, so either side of the window can stay
    /// open.
    /// </summary>
    public DateTime? CapturedAfterUtc { get; set; }

    public DateTime? CapturedBeforeUtc { get; set; }
}

public class CloudStorageScopeDeleteResultDto
{
    public Guid ScheduledTargetId { get; set; }
    public Guid? ImagingGoalId { get; set; }
    public int AffectedCaptureCount { get; set; }
    public int DeletedOriginalObjectCount { get; set; }
    public int DeletedDerivedObjectCount { get; set; }
    public int DeletedIntegrationPreviewCount { get; set; }
    public int DeletedExportArchiveCount { get; set; }
    public long DeletedBytes { get; set; }
    public bool AcceptedOnly { get; set; }
    public int? MinimumGradeScore { get; set; }
    public DateTime? CapturedAfterUtc { get; set; }
    public DateTime? CapturedBeforeUtc { get; set; }
}

public class CreateCloudUploadSessionRequestDto
{
    /// <summary>
    /// FileName must be non-blank and at most 255 characters; ContentType, the expected size and
    /// the checksum are all optional.
    /// </summary>
    [Required]
    [MaxLength(255)]
    public string FileName { get; set; } = string.Empty;

    [MaxLength(200)]
    public string? ContentType { get; set; }

    public long? ExpectedSize { get; set; }

    [MaxLength(128)]
    public string? ExpectedChecksumSha256 { get; set; }

    /// <summary>
    /// No initializer or attribute, so an omitted SourceSystem takes the enum's zero value.
    /// </summary>
    public StorageSourceSystemDto SourceSystem { get; set; }

    /// <summary>
    /// Every link id is optional, so a session can be created without tying it to a target, goal,
    /// license or existing image.
    /// </summary>
    public Guid? ScheduledTargetId { get; set; }

    public Guid? ImagingGoalId { get; set; }

    public Guid? ClientLicenseId { get; set; }

    public Guid? ExistingAstroImageId { get; set; }

    public Guid? ExistingCapturedImageId { get; set; }
}

public class FinalizeCloudUploadSessionRequestDto
{
    /// <summary>
    /// The token, the observed size and the checksum are all optional here, and the token is capped
    /// at 64 characters.
    /// </summary>
    [MaxLength(64)]
    public string? FinalizeToken { get; set; }

    public long? ObservedSize { get; set; }

    [MaxLength(128)]
    public string? ChecksumSha256 { get; set; }

    public bool ReplaceOlderCalibrationMastersForSameSetup { get; set; }

    public DateTime? EffectiveFromUtc { get; set; }

    public DateTime? EffectiveToUtc { get; set; }

    /// <summary>
    /// Optional; when present it is the nested capture metadata defined below.
    /// </summary>
    public CloudCaptureMetadataDto? CaptureMetadata { get; set; }
}

public class CloudCaptureMetadataDto
{
    public DateTime? CapturedAt { get; set; }

    /// <summary>
    /// FrameType defaults to Light when omitted, unlike the calibration update request, whose
    /// FrameType has no initializer.
    /// </summary>
    public CloudCaptureFrameTypeDto FrameType { get; set; } = CloudCaptureFrameTypeDto.Light;

    [MaxLength(500)]
    public string? StatsSummary { get; set; }

    [MaxLength(200)]
    public string? TargetName { get; set; }

    [MaxLength(120)]
    public string? FilterName { get; set; }

    /// <summary>
    /// Every measurement is nullable and has no Range attribute, so each can be omitted or sent
    /// with any value independently.
    /// </summary>
    public double? ExposureTimeSeconds { get; set; }
    public int? Gain { get; set; }
    public int? Offset { get; set; }
    public int? Binning { get; set; }
    public double? CameraTemperature { get; set; }
    public double? HfdPixels { get; set; }
    public int? StarCount { get; set; }
    public double? Eccentricity { get; set; }
    public double? BackgroundMean { get; set; }
    public double? MedianAdu { get; set; }
    public double? BackgroundNoise { get; set; }
    public double? RightAscension { get; set; }
    public double? Declination { get; set; }
    public double? AltitudeDegrees { get; set; }
    public double? AzimuthDegrees { get; set; }

    [MaxLength(200)]
    public string? CameraName { get; set; }

    [MaxLength(200)]
    public string? TelescopeName { get; set; }

    public Guid? EquipmentId { get; set; }
    public double? FocalLength { get; set; }
    public double? PixelScale { get; set; }
    public int? ImageWidth { get; set; }
    public int? ImageHeight { get; set; }
    public int? BitDepth { get; set; }
    public int? FocuserPosition { get; set; }
    public double? WeatherTemperature { get; set; }
    public double? WeatherHumidity { get; set; }
    public double? WeatherDewPoint { get; set; }
    public double? WeatherPressure { get; set; }
    public double? WeatherCloudCover { get; set; }
    public double? WeatherWindSpeed { get; set; }
    public double? WeatherSkyQuality { get; set; }
    /// <summary>
    /// The two base64 thumbnail strings have no MaxLength, unlike the text fields above.
    /// </summary>
    public string? ThumbnailBase64 { get; set; }
    public string? MicroThumbnailBase64 { get; set; }
}

public class UpdateCalibrationAssetMetadataRequestDto
{
    [MaxLength(255)]
    public string? DisplayName { get; set; }

    /// <summary>
    /// No initializer, so an omitted FrameType takes the enum's zero value rather than Light.
    /// </summary>
    public CloudCaptureFrameTypeDto FrameType { get; set; }

    [MaxLength(120)]
    public string? FilterName { get; set; }

    [MaxLength(200)]
    public string? CameraName { get; set; }

    [MaxLength(200)]
    public string? TelescopeName { get; set; }

    public Guid? EquipmentId { get; set; }

    public double? ExposureTimeSeconds { get; set; }
    public int? Gain { get; set; }
    public int? Offset { get; set; }
    public int? Binning { get; set; }
    public double? SensorTemperature { get; set; }
    public int? ImageWidth { get; set; }
    public int? ImageHeight { get; set; }
    public int? BitDepth { get; set; }
    /// <summary>
    /// IsMaster and IsEnabled both bind as true when the request leaves them out.
    /// </summary>
    public bool IsMaster { get; set; } = true;
    public bool IsEnabled { get; set; } = true;
    public DateTime? EffectiveFromUtc { get; set; }
    public DateTime? EffectiveToUtc { get; set; }

    [MaxLength(1000)]
    public string? Notes { get; set; }
}

public class SetCalibrationAssetEnabledRequestDto
{
    public bool IsEnabled { get; set; }
}

public class OverrideCalibrationMatchRequestDto
{
    /// <summary>
    /// Both ids are nullable, so either can be sent alone or both left null.
    /// </summary>
    public Guid? DarkAssetId { get; set; }
    public Guid? FlatAssetId { get; set; }
}

public class RequestCalibrationRematchBulkDto
{
    /// <summary>
    /// Starts as an empty list, so the list is not null unless a caller sets it to null.
    /// </summary>
    public List<Guid> CapturedImageIds { get; set; } = new();
}

public class RequestIntegrationPreviewDto
{
    public Guid ScheduledTargetId { get; set; }

    public Guid? ImagingGoalId { get; set; }

    /// <summary>
    /// The defaults are accepted captures only, a 25 percent scale, sigmaClip rejection and auto
    /// calibration; the grade, frame cap and sigma stay null unless sent.
    /// </summary>
    public bool AcceptedOnly { get; set; } = true;

    public int? MinimumGradeScore { get; set; }

    public int? MaxFrameCount { get; set; }

    public int PreviewScalePercent { get; set; } = 25;

    /// <summary>
    /// RejectionMethod and CalibrationMode are plain strings, so nothing here limits them to
    /// particular values.
    /// </summary>
    public string RejectionMethod { get; set; } = "sigmaClip";

    public double? SigmaClipSigma { get; set; }

    /// <summary>
    /// Nullable, unlike CapturedImageIds in the rematch request, so leaving it out yields null
    /// rather than an empty list.
    /// </summary>
    public List<Guid>? IncludedCapturedImageIds { get; set; }

    public string CalibrationMode { get; set; } = "auto";
}

/// <summary>
/// The preview defaults RejectionMethod to none while the request defaults it to sigmaClip, so a
/// preview built without copying the value reports none.
/// </summary>
public class IntegrationPreviewDto
{
    public Guid Id { get; set; }
    public Guid ScheduledTargetId { get; set; }
    public string? ScheduledTargetName { get; set; }
    public Guid? ImagingGoalId { get; set; }
    public string? ImagingGoalLabel { get; set; }
    public Guid? StorageObjectId { get; set; }
    public string Status { get; set; } = string.Empty;
    public bool AcceptedOnly { get; set; }
    public int? MinimumGradeScore { get; set; }
    public int? MaxFrameCount { get; set; }
    public int SourceCaptureCount { get; set; }
    public int UsedCaptureCount { get; set; }
    public int PreviewScalePercent { get; set; } = 25;
    public double TotalExposureSeconds { get; set; }
    public string RejectionMethod { get; set; } = "none";
    public double? SigmaClipSigma { get; set; }
    public double? EstimatedNoiseSigma { get; set; }
    public double? EstimatedNoisePercent { get; set; }
    public double? AverageGradeScore { get; set; }
    public string? FilterName { get; set; }
    public string? Message { get; set; }
    /// <summary>
    /// Both summaries are JSON text and are not parsed into types here.
    /// </summary>
    public string? CalibrationSummaryJson { get; set; }
    public string? ProcessingSummaryJson { get; set; }
    public string CalibrationMode { get; set; } = "auto";
    public DateTime RequestedUtc { get; set; }
    public DateTime? StartedUtc { get; set; }
    public DateTime? CompletedUtc { get; set; }
}

/// <summary>
/// Carries the preview's samples as a flat ushort array, each value in 0 to 65535, with Width,
/// Height and the scale and rejection settings alongside.
/// </summary>
public sealed class IntegrationPreviewLinearDataDto
{
    public Guid IntegrationPreviewId { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public int PreviewScalePercent { get; set; } = 25;
    public string RejectionMethod { get; set; } = "none";
    public double? SigmaClipSigma { get; set; }
    public ushort[] PixelData { get; set; } = Array.Empty<ushort>();
}

public class CloudUploadSessionDto
{
    public Guid Id { get; set; }
    public Guid StorageObjectId { get; set; }
    public Guid? AstroImageId { get; set; }
    public Guid? CapturedImageId { get; set; }
    public string Status { get; set; } = string.Empty;
    public string Bucket { get; set; } = string.Empty;
    public string ObjectKey { get; set; } = string.Empty;
    public string LocalFileName { get; set; } = string.Empty;
    public string? ContentType { get; set; }
    public long? ExpectedSize { get; set; }
    public long? VerifiedSize { get; set; }
    /// <summary>
    /// FinalizeToken is a non-null string here, while the finalize request's token is optional and
    /// capped at 64 characters.
    /// </summary>
    public string FinalizeToken { get; set; } = string.Empty;
    public string? UploadUrl { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime? CompletedUtc { get; set; }
    /// <summary>
    /// The expiry is always present, while UploadUrl and CompletedUtc may be null.
    /// </summary>
    public DateTime PresignedUrlExpiresUtc { get; set; }
    public string? FailureReason { get; set; }
}

public class CloudJobEnqueueResultDto
{
    public Guid JobId { get; set; }
    public Guid AstroImageId { get; set; }
    /// <summary>
    /// JobId and AstroImageId are required Guids, while the captured image, preview and archive ids
    /// are nullable and may each be unset.
    /// </summary>
    public Guid? CapturedImageId { get; set; }
    public Guid? IntegrationPreviewId { get; set; }
    public Guid? ExportArchiveId { get; set; }
    public string JobType { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTime CreatedUtc { get; set; }
    public string Message { get; set; } = string.Empty;
}

public class CloudPreviewRegenerationRequestDto
{
    public bool OverwriteExistingPreviews { get; set; } = true;
}

public class RequestCloudExportDto
{
    [Required]
    public Guid ScheduledTargetId { get; set; }
    /// <summary>
    /// ArchiveFormat and CalibrationFilter have no initializer, so an omitted value takes each
    /// enum's zero value.
    /// </summary>
    public CloudExportArchiveFormatDto ArchiveFormat { get; set; }
    /// <summary>
    /// A single ImagingGoalId and a list ImagingGoalIds both exist, and both are optional.
    /// </summary>
    public Guid? ImagingGoalId { get; set; }
    public List<Guid>? ImagingGoalIds { get; set; }
    public CloudCaptureCalibrationFilterDto CalibrationFilter { get; set; }
    public bool AcceptedOnly { get; set; } = true;

    /// <summary>
    /// As on the delete request, the inclusive 0 to 100 range accepts null.
    /// </summary>
    [Range(0, 100)]
    public int? MinimumGradeScore { get; set; }

    public DateTime? CapturedAfterUtc { get; set; }
    public DateTime? CapturedBeforeUtc { get; set; }
}

public class CloudExportArchiveDto
{
    public Guid Id { get; set; }
    public Guid ScheduledTargetId { get; set; }
    public string? ScheduledTargetName { get; set; }
    public Guid? ImagingGoalId { get; set; }
    public string ImagingGoalLabel { get; set; } = string.Empty;
    public Guid? StorageObjectId { get; set; }
    public Guid? CloudJobId { get; set; }
    public CloudExportArchiveFormatDto ArchiveFormat { get; set; }
    public string Status { get; set; } = string.Empty;
    public bool AcceptedOnly { get; set; }
    public int? MinimumGradeScore { get; set; }
    public DateTime? CapturedAfterUtc { get; set; }
    public DateTime? CapturedBeforeUtc { get; set; }
    public int CaptureCount { get; set; }
    public long ByteSize { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string? ContentType { get; set; }
    public string? Message { get; set; }
    public DateTime RequestedUtc { get; set; }
    public DateTime? StartedUtc { get; set; }
    public DateTime? CompletedUtc { get; set; }
    public DateTime? ExpiresUtc { get; set; }
    /// <summary>
    /// Defaults to true.
    /// </summary>
    public bool CanDelete { get; set; } = true;
}

public class CloudExportDownloadUrlDto
{
    public string Url { get; set; } = string.Empty;
    public DateTime ExpiresUtc { get; set; }
    public string FileName { get; set; } = string.Empty;
}

/// <summary>
/// Holds only the capture count and the original bytes, without derived sizes.
/// </summary>
public class CloudExportEstimateDto
{
    public int CaptureCount { get; set; }
    public long OriginalBytes { get; set; }
}
