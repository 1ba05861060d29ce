/*
 * Extends the deep-sky-object search filter with target-list, observatory, equipment, priority,
 * camera filter and community criteria, and keeps two operations in step with those fields. Reset
 * first runs the base reset, then empties the lists in place and returns each added field to its
 * starting value. DeepCopy builds a new instance from an explicit list of base and added
 * properties, giving every list and array its own copy. It then copies the seasonal observability
 * properties by name through reflection. A property added to this class or its base must be
 * handled in both Reset and DeepCopy, or it will be left unchanged or uncopied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.ATarget
{
    /// <summary>
    /// DTO class for target search filtering, extends DeepSkyObjectSearchFilterDto with target-specific properties
    /// </summary>
    public class TargetSearchFilterDto : DeepSkyObjectSearchFilterDto
    {
        // Target-specific filter properties
        /// <summary>
        /// Selected target list identifiers to include in the search.
        /// </summary>
        public List<Guid> TargetListIds { get; set; } = new();

        /// <summary>
        /// Selected observatory identifiers to include in the search.
        /// </summary>
        public List<Guid> ObservatoryIds { get; set; } = new();

        /// <summary>
        /// Selected equipment identifiers to include in the search.
        /// </summary>
        public List<Guid> EquipmentIds { get; set; } = new();
        /// <summary>
        /// Nullable priority bounds; null is their default and reset state, and nothing here checks
        /// that MinPriority does not exceed MaxPriority.
        /// </summary>
        public int? MinPriority { get; set; }
        public int? MaxPriority { get; set; }
        /// <summary>
        /// Holds enum values, so copying the list into a new one in DeepCopy is enough to make the
        /// copy independent.
        /// </summary>
        public List<ECameraFilter> CameraFilters { get; set; } = new();
        /// <summary>
        /// Reset sets both flags back to true, unlike the community flags, which go back to false.
        /// </summary>
        public bool IncludeUnknownMagnitude { get; set; } = true; // Default to include unknown
        public bool IncludeUnknownSize { get; set; } = true; // Default to include unknown

        /// <summary>
        /// Community criteria: the text, count and sort fields are nullable and return to null on
        /// Reset, while every boolean flag returns to false.
        /// </summary>
        public string? CommunityOwnerUserName { get; set; }
        public int? CommunityMinUpvotes { get; set; }
        public int? CommunityMinComments { get; set; }
        public int? CommunityMinAstroBinLinks { get; set; }
        public bool CommunityMosaicOnly { get; set; }
        public bool CommunityOnlyOwnTargets { get; set; }
        public bool CommunityExcludeOwnTargets { get; set; }
        public bool CommunityFollowedUsersOnly { get; set; }
        public bool CommunityFollowedTargetsOnly { get; set; }
        public bool CommunityExcludeTargetsLikelyCoveredByDsoCatalog { get; set; }
        public bool CommunityOnlyTargetsWithoutDsoLink { get; set; }
        public bool CommunityOpenCollaborationOnly { get; set; }
        public bool CommunityActiveCollaborationProjectsOnly { get; set; }
        public bool CommunityGroupNearbyDuplicates { get; set; }
        public string? CommunityCustomFilterText { get; set; }
        public string? CommunitySortField { get; set; }
        public bool? CommunitySortAscending { get; set; }
        /// <summary>
        /// Each numeric community range is a nullable Min/Max pair; a fresh instance and Reset both
        /// leave both ends null, and no check orders the two.
        /// </summary>
        public double? MinCommunityPixelSizeMicrons { get; set; }
        public double? MaxCommunityPixelSizeMicrons { get; set; }
        public double? MinCommunityPixelScaleArcsecPerPixel { get; set; }
        public double? MaxCommunityPixelScaleArcsecPerPixel { get; set; }
        public double? MinCommunityFocalLengthMm { get; set; }
        public double? MaxCommunityFocalLengthMm { get; set; }
        public double? MinCommunityApertureMm { get; set; }
        public double? MaxCommunityApertureMm { get; set; }
        public double? MinCommunitySkyPADegrees { get; set; }
        public double? MaxCommunitySkyPADegrees { get; set; }
        public double? MinCommunityFovWidthArcmin { get; set; }
        public double? MaxCommunityFovWidthArcmin { get; set; }
        public double? MinCommunityFovHeightArcmin { get; set; }
        public double? MaxCommunityFovHeightArcmin { get; set; }
        public double? MinCommunityApproxLatitude { get; set; }
        public double? MaxCommunityApproxLatitude { get; set; }
        public double? MinCommunityApproxLongitude { get; set; }
        public double? MaxCommunityApproxLongitude { get; set; }

        /// <summary>
        /// Reset all filter properties to their default values
        /// </summary>
        public new void Reset()
        {
            // The base reset runs first, so the values set below take effect after the base ones.
            // Because this method hides the base Reset with new rather than overriding it, a call
            // made through a DeepSkyObjectSearchFilterDto reference runs only the base reset and
            // leaves the fields below untouched.
            base.Reset();
            
            // Reset target-specific filter properties
            TargetListIds.Clear();
            // Lists are emptied with Clear rather than replaced, so each must be non-null here,
            // and any other holder of the same list object also sees it empty.
            ObservatoryIds.Clear();
            EquipmentIds.Clear();
            MinPriority = null;
            MaxPriority = null;
            CameraFilters.Clear();
            // Restored to true, matching the property initializers.
            IncludeUnknownMagnitude = true;
            IncludeUnknownSize = true;

            // Community fields return to the same values a new instance has: null for strings,
            // counts, sort settings and bounds, false for flags.
            CommunityOwnerUserName = null;
            CommunityMinUpvotes = null;
            CommunityMinComments = null;
            CommunityMinAstroBinLinks = null;
            CommunityMosaicOnly = false;
            CommunityOnlyOwnTargets = false;
            CommunityExcludeOwnTargets = false;
            CommunityFollowedUsersOnly = false;
            CommunityFollowedTargetsOnly = false;
            CommunityExcludeTargetsLikelyCoveredByDsoCatalog = false;
            CommunityOnlyTargetsWithoutDsoLink = false;
            CommunityOpenCollaborationOnly = false;
            CommunityActiveCollaborationProjectsOnly = false;
            CommunityGroupNearbyDuplicates = false;
            CommunityCustomFilterText = null;
            CommunitySortField = null;
            CommunitySortAscending = null;
            MinCommunityPixelSizeMicrons = null;
            MaxCommunityPixelSizeMicrons = null;
            MinCommunityPixelScaleArcsecPerPixel = null;
            MaxCommunityPixelScaleArcsecPerPixel = null;
            MinCommunityFocalLengthMm = null;
            MaxCommunityFocalLengthMm = null;
            MinCommunityApertureMm = null;
            MaxCommunityApertureMm = null;
            MinCommunitySkyPADegrees = null;
            MaxCommunitySkyPADegrees = null;
            MinCommunityFovWidthArcmin = null;
            MaxCommunityFovWidthArcmin = null;
            MinCommunityFovHeightArcmin = null;
            MaxCommunityFovHeightArcmin = null;
            MinCommunityApproxLatitude = null;
            MaxCommunityApproxLatitude = null;
            MinCommunityApproxLongitude = null;
            MaxCommunityApproxLongitude = null;
        }

        /// <summary>
        /// Create a deep copy of this TargetSearchFilterDto
        /// </summary>
        /// <returns>A new TargetSearchFilterDto with the same filter values</returns>
        public TargetSearchFilterDto DeepCopy()
        {
            // Each base and added property is named here one by one; a property not listed keeps
            // the default of a new instance rather than the source value. Lists are rebuilt so
            // edits to the copy never reach the source, and a null list becomes an empty one: a
            // null Catalogs gives an empty Catalogs, while a CameraFilters list holding two
            // filters gives a separate list with the same two. RaRange and DecRange are copied
            // with ToArray, so null stays null, and ObservationWindow uses its own DeepCopy.
            // Strings and value types are assigned directly.
            var copy = new TargetSearchFilterDto
            {
                SearchTerm = this.SearchTerm,
                Catalogs = this.Catalogs != null ? new List<string>(this.Catalogs) : new List<string>(),
                ObjectTypes = this.ObjectTypes != null ? new List<string>(this.ObjectTypes) : new List<string>(),
                Constellations = this.Constellations != null ? new List<string>(this.Constellations) : new List<string>(),
                RaRange = this.RaRange?.ToArray(),
                DecRange = this.DecRange?.ToArray(),
                MinMagnitude = this.MinMagnitude,
                MaxMagnitude = this.MaxMagnitude,
                MinSize = this.MinSize,
                MaxSize = this.MaxSize,
                IncludeUnknownMagnitude = this.IncludeUnknownMagnitude,
                IncludeUnknownSize = this.IncludeUnknownSize,
                MinDistanceFromMoon = this.MinDistanceFromMoon,
                MaxDistanceFromMoon = this.MaxDistanceFromMoon,
                OrderByPopularity = this.OrderByPopularity,
                RequiredObservabilityFilters = this.RequiredObservabilityFilters != null ? new List<string>(this.RequiredObservabilityFilters) : new List<string>(),
                MinObservabilityDurationMinutes = this.MinObservabilityDurationMinutes,
                ObservationWindow = this.ObservationWindow?.DeepCopy(),
                UseFastObservabilitySearch = this.UseFastObservabilitySearch,
                SortBy = this.SortBy,
                SortAscending = this.SortAscending,
                // Target-specific properties
                TargetListIds = this.TargetListIds != null ? new List<Guid>(this.TargetListIds) : new List<Guid>(),
                ObservatoryIds = this.ObservatoryIds != null ? new List<Guid>(this.ObservatoryIds) : new List<Guid>(),
                EquipmentIds = this.EquipmentIds != null ? new List<Guid>(this.EquipmentIds) : new List<Guid>(),
                MinPriority = this.MinPriority,
                MaxPriority = this.MaxPriority,
                CameraFilters = this.CameraFilters != null ? new List<ECameraFilter>(this.CameraFilters) : new List<ECameraFilter>(),
                CommunityOwnerUserName = this.CommunityOwnerUserName,
                CommunityMinUpvotes = this.CommunityMinUpvotes,
                CommunityMinComments = this.CommunityMinComments,
                CommunityMinAstroBinLinks = this.CommunityMinAstroBinLinks,
                CommunityMosaicOnly = this.CommunityMosaicOnly,
                CommunityOnlyOwnTargets = this.CommunityOnlyOwnTargets,
                CommunityExcludeOwnTargets = this.CommunityExcludeOwnTargets,
                CommunityFollowedUsersOnly = this.CommunityFollowedUsersOnly,
                CommunityFollowedTargetsOnly = this.CommunityFollowedTargetsOnly,
                CommunityExcludeTargetsLikelyCoveredByDsoCatalog = this.CommunityExcludeTargetsLikelyCoveredByDsoCatalog,
                CommunityOnlyTargetsWithoutDsoLink = this.CommunityOnlyTargetsWithoutDsoLink,
                CommunityOpenCollaborationOnly = this.CommunityOpenCollaborationOnly,
                CommunityActiveCollaborationProjectsOnly = this.CommunityActiveCollaborationProjectsOnly,
                CommunityGroupNearbyDuplicates = this.CommunityGroupNearbyDuplicates,
                CommunityCustomFilterText = this.CommunityCustomFilterText,
                CommunitySortField = this.CommunitySortField,
                CommunitySortAscending = this.CommunitySortAscending,
                MinCommunityPixelSizeMicrons = this.MinCommunityPixelSizeMicrons,
                MaxCommunityPixelSizeMicrons = this.MaxCommunityPixelSizeMicrons,
                MinCommunityPixelScaleArcsecPerPixel = this.MinCommunityPixelScaleArcsecPerPixel,
                MaxCommunityPixelScaleArcsecPerPixel = this.MaxCommunityPixelScaleArcsecPerPixel,
                MinCommunityFocalLengthMm = this.MinCommunityFocalLengthMm,
                MaxCommunityFocalLengthMm = this.MaxCommunityFocalLengthMm,
                MinCommunityApertureMm = this.MinCommunityApertureMm,
                MaxCommunityApertureMm = this.MaxCommunityApertureMm,
                MinCommunitySkyPADegrees = this.MinCommunitySkyPADegrees,
                MaxCommunitySkyPADegrees = this.MaxCommunitySkyPADegrees,
                MinCommunityFovWidthArcmin = this.MinCommunityFovWidthArcmin,
                MaxCommunityFovWidthArcmin = this.MaxCommunityFovWidthArcmin,
                MinCommunityFovHeightArcmin = this.MinCommunityFovHeightArcmin,
                MaxCommunityFovHeightArcmin = this.MaxCommunityFovHeightArcmin,
                MinCommunityApproxLatitude = this.MinCommunityApproxLatitude,
                MaxCommunityApproxLatitude = this.MaxCommunityApproxLatitude,
                MinCommunityApproxLongitude = this.MinCommunityApproxLongitude,
                MaxCommunityApproxLongitude = this.MaxCommunityApproxLongitude
            };

            // The seasonal observability properties are copied by name after the initializer, so
            // this step works whether or not the runtime type declares them; absent ones are
            // skipped.
            CopyOptionalSeasonalObservabilityProperties(this, copy);

            return copy;
        }

        /// <summary>
        /// Applies CopyOptionalProperty to five seasonal property names in turn; each is copied or
        /// skipped on its own, so a missing one does not stop the rest.
        /// </summary>
        private static void CopyOptionalSeasonalObservabilityProperties(DeepSkyObjectSearchFilterDto source, DeepSkyObjectSearchFilterDto target)
        {
            CopyOptionalProperty(source, target, "SeasonalObservabilityPeriod");
            CopyOptionalProperty(source, target, "SeasonalObservabilityDays");
            CopyOptionalProperty(source, target, "MinSeasonalObservabilityHours");
            CopyOptionalProperty(source, target, "SeasonalObservabilityStartDate");
            CopyOptionalProperty(source, target, "SeasonalObservabilityEndDate");
        }

        /// <summary>
        /// Copies one public instance property by name from source to target, looked up on each
        /// object's runtime type rather than a declared type. It returns without change when either
        /// object lacks the property or the target's is read-only. The value is assigned as it is,
        /// so a reference-type value ends up shared by both objects.
        /// </summary>
        private static void CopyOptionalProperty(object source, object target, string propertyName)
        {
            var sourceProperty = source.GetType().GetProperty(propertyName,
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            var targetProperty = target.GetType().GetProperty(propertyName,
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

            // A missing property on either side is treated as nothing to copy, not as an error.
            if (sourceProperty is null || targetProperty is null || !targetProperty.CanWrite)
            {
                return;
            }

            var value = sourceProperty.GetValue(source);
            // A null source value is written through as null, so the target matches the source
            // even when it held something else.
            targetProperty.SetValue(target, value);
        }
    }
}
