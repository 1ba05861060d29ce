/*
 * Flattened view of a shared target: ids and ownership, sky position and catalog facts, owner
 * setup names, exposure totals, mosaic layout, counts, min/max ranges of camera and optics values,
 * and flags computed for the current viewer. Each range is a nullable pair, so an unknown side
 * stays null rather than zero. Counts, totals and flags are plain values the producer fills in,
 * and nothing in the class derives one from another.
 */
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.ATarget;

public class CommunityTargetDto
{
    public Guid Id { get; set; }
    /// <summary>
    /// TargetListItemId, ScheduledTargetId and DeepSkyObjectId are optional links. CreatedByUserId
    /// and OwnerUserId are separate non-null Guids.
    /// </summary>
    public Guid? TargetListItemId { get; set; }
    public Guid? ScheduledTargetId { get; set; }
    public Guid CreatedByUserId { get; set; }
    public Guid OwnerUserId { get; set; }
    public Guid? DeepSkyObjectId { get; set; }
    public string Name { get; set; } = string.Empty;
    public CommunityTargetVisibilityState VisibilityState { get; set; }
    public CommunityTargetCollaborationMode CollaborationMode { get; set; }
    public CommunityTargetDsoCoverageState LinkedDsoCoverageState { get; set; }
    public string? OwnerDisplayName { get; set; }
    public string? OwnerUserName { get; set; }
    public string? OwnerObservatoryName { get; set; }
    public string? OwnerEquipmentName { get; set; }
    public string? OwnerCameraName { get; set; }
    public bool OwnerCameraIsCatalogEntry { get; set; }
    public string? OwnerTelescopeName { get; set; }
    public string? DeepSkyObjectIdentifier { get; set; }
    public string? Constellation { get; set; }
    /// <summary>
    /// Unlike TargetDto, this class puts no Range attributes on the coordinates.
    /// </summary>
    public double RightAscension { get; set; }
    public double Declination { get; set; }
    /// <summary>
    /// RelevantFilters and RelevantFilterDisplayNames are separate lists. The class does not keep
    /// them in step, so any pairing by index relies on the producer.
    /// </summary>
    public List<ECameraFilter> RelevantFilters { get; set; } = new();
    public List<string> RelevantFilterDisplayNames { get; set; } = new();
    /// <summary>
    /// Both totals are in seconds. Progress such as 7200 of 14400 must be computed by the reader.
    /// </summary>
    public double PlannedExposureTotalSeconds { get; set; }
    public double CurrentExposureTotalSeconds { get; set; }
    public string? Description { get; set; }
    public string? PublicDescriptionOverride { get; set; }
    public string? ObjectType { get; set; }
    public double? MagnitudeV { get; set; }
    public double? Distance { get; set; }
    public double? SizeMinArcmin { get; set; }
    public double? SizeMaxArcmin { get; set; }
    public double? PA { get; set; }
    public bool IsMosaic { get; set; }
    /// <summary>
    /// Panel counts default to 0, so a target carries 0 by 0 unless the producer sets them.
    /// MosaicOverlapPercent is an unbounded double.
    /// </summary>
    public int MosaicPanelsX { get; set; }
    public int MosaicPanelsY { get; set; }
    public bool MosaicUseRotator { get; set; }
    public double MosaicOverlapPercent { get; set; }
    /// <summary>
    /// These counts default to 0 and are not computed from the lists in this class.
    /// </summary>
    public int CommentCount { get; set; }
    public int EquipmentProfileCount { get; set; }
    public int ObservatoryProfileCount { get; set; }
    public int AstroBinLinkCount { get; set; }
    public bool HasPreviewableImageLink { get; set; }
    /// <summary>
    /// Each Min/Max pair is nullable on both sides, so a target with no known camera leaves both
    /// null. The class does not check that Min is at most Max.
    /// </summary>
    public int? MinCameraPixelWidth { get; set; }
    public int? MaxCameraPixelWidth { get; set; }
    public int? MinCameraPixelHeight { get; set; }
    public int? MaxCameraPixelHeight { get; set; }
    public double? MinPixelSizeMicrons { get; set; }
    public double? MaxPixelSizeMicrons { get; set; }
    public double? MinPixelScaleArcsecPerPixel { get; set; }
    public double? MaxPixelScaleArcsecPerPixel { get; set; }
    public double? MinFocalLengthMm { get; set; }
    public double? MaxFocalLengthMm { get; set; }
    public double? MinApertureMm { get; set; }
    public double? MaxApertureMm { get; set; }
    public double? MinSkyPADegrees { get; set; }
    public double? MaxSkyPADegrees { get; set; }
    public double? MinFovWidthArcmin { get; set; }
    public double? MaxFovWidthArcmin { get; set; }
    public double? MinFovHeightArcmin { get; set; }
    public double? MaxFovHeightArcmin { get; set; }
    /// <summary>
    /// Viewer-specific values. The same target yields different flags for different requesting
    /// users.
    /// </summary>
    public int UpvoteCount { get; set; }
    public bool IsUpvotedByCurrentUser { get; set; }
    public bool IsOwnedByCurrentUser { get; set; }
    public bool IsFollowedByCurrentUser { get; set; }
    public bool IsCollaborationMemberForCurrentUser { get; set; }
    public bool HasMyActiveCollaborationProject { get; set; }
    public bool IsPrivacyLocked { get; set; }
    public bool HasActiveCollaborationProject { get; set; }
    public bool HasOpenCollaborationProject { get; set; }
    public int AcceptedCollaborationPartnerCount { get; set; }
    /// <summary>
    /// Starts as an empty list, not null.
    /// </summary>
    public List<CommunityTargetCollaborationUserDto> CollaborationMembers { get; set; } = new();
    public Guid? OwnerObservatoryId { get; set; }
    public Guid? OwnerEquipmentId { get; set; }
    /// <summary>
    /// Nullable, so a target can omit its approximate location entirely.
    /// </summary>
    public double? ApproxLatitude { get; set; }
    public double? ApproxLongitude { get; set; }
    public int? OwnerObservatoryBortleClass { get; set; }
    public double? OwnerObservatorySkyQualityMpsas { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    /// <summary>
    /// CreatedAt is always set, while UpdatedAt and LastCommunityActivityAt are null until they
    /// apply.
    /// </summary>
    public DateTime? LastCommunityActivityAt { get; set; }
}
