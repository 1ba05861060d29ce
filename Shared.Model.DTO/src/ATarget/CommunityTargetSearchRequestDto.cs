/*
 * Query parameters for searching community targets: text and owner filters, type, catalog and
 * filter lists, numeric min/max bounds, paging, sorting and boolean narrowing switches. Each bound
 * is nullable, so an unset side can be told apart from zero. The lists start empty rather than
 * null.
 */
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.ATarget;

public class CommunityTargetSearchRequestDto
{
    public string? SearchText { get; set; }
    public string? OwnerUserName { get; set; }
    public List<string> ObjectTypes { get; set; } = new();
    public List<string> Catalogs { get; set; } = new();
    public List<ECameraFilter> CameraFilters { get; set; } = new();
    public double? MinMagnitude { get; set; }
    public double? MaxMagnitude { get; set; }
    public double? MinSize { get; set; }
    public double? MaxSize { get; set; }
    public double? MinRaHours { get; set; }
    public double? MaxRaHours { get; set; }
    public double? MinDecDegrees { get; set; }
    public double? MaxDecDegrees { get; set; }
    /// <summary>
    /// Skip 0 with Take 50 addresses the first 50 results. Skip 100 with Take 50 would address the
    /// third page of that size.
    /// </summary>
    public int Skip { get; set; } = 0;
    public int Take { get; set; } = 50;
    /// <summary>
    /// PageSize has no storage of its own: reading returns Take and writing sets Take. After
    /// PageSize = 20 and then Take = 30, both read 30.
    /// </summary>
    public int PageSize { get => Take; set => Take = value; }
    public EUserTargetListMode Mode { get; set; }
    public string? SortField { get; set; }
    public bool SortAscending { get; set; }
    public int? MinUpvotes { get; set; }
    public int? MinComments { get; set; }
    public int? MinAstroBinLinks { get; set; }
    public bool MosaicOnly { get; set; }
    /// <summary>
    /// OnlyOwnTargets and ExcludeOwnTargets are independent booleans, and nothing here stops both
    /// from being true.
    /// </summary>
    public bool OnlyOwnTargets { get; set; }
    public bool ExcludeOwnTargets { get; set; }
    public bool FollowedCreatorsOnly { get; set; }
    public bool FollowedTargetsOnly { get; set; }
    public bool ExcludeTargetsLikelyCoveredByDsoCatalog { get; set; }
    public bool OnlyTargetsWithoutDsoLink { get; set; }
    public bool OpenCollaborationOnly { get; set; }
    public bool ActiveCollaborationProjectsOnly { get; set; }
    public bool GroupNearbyDuplicates { get; set; }
    /// <summary>
    /// Defaults to true, as does IncludeUnknownSize. Every other boolean in this class defaults to
    /// false.
    /// </summary>
    public bool IncludeUnknownMagnitude { get; set; } = true;
    public bool IncludeUnknownSize { get; set; } = true;
    public string? CustomCameraFilterText { get; set; }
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
    /// <summary>
    /// Latitude and longitude bounds follow the same nullable min/max pattern as the other ranges.
    /// </summary>
    public double? MinApproxLatitude { get; set; }
    public double? MaxApproxLatitude { get; set; }
    public double? MinApproxLongitude { get; set; }
    public double? MaxApproxLongitude { get; set; }
}
