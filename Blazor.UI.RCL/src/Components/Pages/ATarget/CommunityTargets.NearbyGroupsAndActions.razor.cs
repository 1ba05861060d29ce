/*
 * Works out which community targets are near duplicates by sky position, reports which filters are
 * active, matches targets against planning-metric ranges, and handles the owner's visibility and
 * collaboration actions for the community target page, along with the CSS class and label helpers
 * it uses. GroupNearbyDuplicateTargets rebuilds _groupedDuplicateTargetsByLeadId on every pass.
 * The read helpers and the previous/next carousel methods only look at that dictionary, so they
 * reflect the most recent grouping. Carousel positions (_groupedDuplicateActiveIndexByLeadId) and
 * expanded leads (_openedAllNearbyLeadIds) carry over between passes and are only pruned. A
 * carousel position of 0 means the lead itself, and k means the k-th duplicate.
 */
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.DSO;

namespace Blazor.UI.RCL.Components.Pages.ATarget
{
    public partial class CommunityTargets : ApplicationComponentBase, IDisposable
    {

        /// <summary>
        /// Groups greedily in list order, so the first target of a cluster becomes its lead. Only
        /// distance to the lead counts. For targets A, B, C where B is near A and C is near B but
        /// not A, the result is A with B grouped under it, and C stays a lead of its own.
        /// </summary>
        private List<CommunityTargetDto> GroupNearbyDuplicateTargets(List<CommunityTargetDto> orderedTargets)
        {
            // The collapsed groups are rebuilt from scratch on each call. Carousel positions and
            // expanded flags are only pruned further down, so a user's place in a carousel
            // survives re-filtering while the lead still has a collapsed group.
            _groupedDuplicateTargetsByLeadId.Clear();
            // Zero or one target can form no group, so all per-lead state is dropped and the list
            // is returned unchanged.
            if (orderedTargets.Count <= 1)
            {
                _groupedDuplicateActiveIndexByLeadId.Clear();
                _openedAllNearbyLeadIds.Clear();
                return orderedTargets;
            }

            var grouped = new List<CommunityTargetDto>(orderedTargets.Count);
            var consumedTargets = new HashSet<Guid>();
            var retainedLeadIds = new HashSet<Guid>();

            foreach (var target in orderedTargets)
            {
                // Add fails when the Id was already taken as a duplicate of an earlier lead, or
                // already seen in the list, so each target lands in at most one group.
                if (!consumedTargets.Add(target.Id))
                {
                    continue;
                }

                var duplicatesForLead = new List<CommunityTargetDto>();
                // Scans the whole list for every lead, which makes grouping quadratic in the
                // number of targets. Earlier entries are already consumed and drop out at the
                // check below.
                foreach (var candidate in orderedTargets)
                {
                    // The consumed check stops a target from being claimed by a second lead. The
                    // distance test uses the inclusive threshold in AreNearbyDuplicateTargets.
                    if (candidate.Id == target.Id ||
                        consumedTargets.Contains(candidate.Id) ||
                        !AreNearbyDuplicateTargets(target, candidate))
                    {
                        continue;
                    }

                    duplicatesForLead.Add(candidate);
                    consumedTargets.Add(candidate.Id);
                }

                // The lead always keeps its own position in the ordering, whether or not it
                // gathered duplicates.
                grouped.Add(target);
                if (duplicatesForLead.Count > 0)
                {
                    // A lead is recorded as retained whether it is expanded or collapsed, so its
                    // expanded flag survives the pruning at the end.
                    retainedLeadIds.Add(target.Id);
                    // For an expanded lead, the duplicates follow it directly as standalone
                    // entries and are not put in the dictionary. HasGroupedDuplicateTargets
                    // therefore returns false for that lead.
                    if (_openedAllNearbyLeadIds.Contains(target.Id))
                    {
                        grouped.AddRange(duplicatesForLead);
                    }
                    else
                    {
                        _groupedDuplicateTargetsByLeadId[target.Id] = duplicatesForLead;
                    }
                }
            }

            // Removes carousel positions for leads that no longer own a collapsed group. ToList
            // copies the keys first, because removing from the dictionary while enumerating its
            // live key collection would throw.
            foreach (var staleLeadId in _groupedDuplicateActiveIndexByLeadId.Keys
                         .Except(_groupedDuplicateTargetsByLeadId.Keys)
                         .ToList())
            {
                _groupedDuplicateActiveIndexByLeadId.Remove(staleLeadId);
            }

            // Clears the expanded flag for leads that no longer have any nearby duplicates, so a
            // lead that regains some later starts collapsed again.
            _openedAllNearbyLeadIds.RemoveWhere(leadId => !retainedLeadIds.Contains(leadId));

            return grouped;
        }

        private static bool AreNearbyDuplicateTargets(CommunityTargetDto left, CommunityTargetDto right)
        {
            // The comparison is inclusive: a separation exactly at the threshold still counts as a
            // duplicate.
            return CalculateApproximateSkySeparationDegrees(left, right) <= NearbyDuplicateGroupingThresholdDegrees;
        }

        /// <summary>
        /// A flat-sky approximation of angular distance in degrees. It is closest to the
        /// great-circle value when separations are small. Right ascension is in hours, so it is
        /// multiplied by 15. For example, (10.0h, +60°) against (10.1h, +60°) gives an RA
        /// difference of 1.5°, scaled by cos 60° to 0.75°, and with no declination difference the
        /// result is 0.75°.
        /// </summary>
        private static double CalculateApproximateSkySeparationDegrees(CommunityTargetDto left, CommunityTargetDto right)
        {
            var deltaRa = Math.Abs((left.RightAscension - right.RightAscension) * 15.0);
            // Wraps across 0h/24h: 23.9h against 0.1h differ by 357°, which becomes 3°.
            if (deltaRa > 180.0)
            {
                deltaRa = 360.0 - deltaRa;
            }

            // Takes the cosine at the mean declination, because an RA difference spans less sky
            // towards the poles.
            var avgDecRad = ((left.Declination + right.Declination) * 0.5) * Math.PI / 180.0;
            var raDeltaDegrees = deltaRa * Math.Cos(avgDecRad);
            var decDelta = left.Declination - right.Declination;
            return Math.Sqrt((raDeltaDegrees * raDeltaDegrees) + (decDelta * decDelta));
        }

        /// <summary>
        /// True only for collapsed groups. Expanded leads and leads without duplicates have no
        /// dictionary entry.
        /// </summary>
        private bool HasGroupedDuplicateTargets(Guid leadTargetId)
        {
            return _groupedDuplicateTargetsByLeadId.TryGetValue(leadTargetId, out var duplicates) &&
                   duplicates.Count > 0;
        }

        private int GetGroupedDuplicateCount(Guid leadTargetId)
        {
            return _groupedDuplicateTargetsByLeadId.TryGetValue(leadTargetId, out var duplicates)
                ? duplicates.Count
                : 0;
        }

        /// <summary>
        /// Picks the target the lead's card should show from the carousel position: position 0, or
        /// no group, shows the lead, and position k shows duplicates[k-1].
        /// </summary>
        private CommunityTargetDto GetDisplayedGroupedTarget(CommunityTargetDto leadTarget)
        {
            if (!_groupedDuplicateTargetsByLeadId.TryGetValue(leadTarget.Id, out var duplicates) ||
                duplicates.Count == 0)
            {
                return leadTarget;
            }

            var activeIndex = GetGroupedDuplicateActiveIndex(leadTarget.Id);
            if (activeIndex <= 0)
            {
                return leadTarget;
            }

            var duplicateIndex = activeIndex - 1;
            // Keeps the list lookup within bounds, falling back to the lead otherwise.
            if (duplicateIndex < 0 || duplicateIndex >= duplicates.Count)
            {
                return leadTarget;
            }

            return duplicates[duplicateIndex];
        }

        /// <summary>
        /// Valid positions run from 0 to the duplicate count, one for the lead plus one per
        /// duplicate. The clamp covers a stored position that outlived a smaller regrouping: a
        /// stored 3 with only 2 duplicates left reads as 2.
        /// </summary>
        private int GetGroupedDuplicateActiveIndex(Guid leadTargetId)
        {
            if (!_groupedDuplicateTargetsByLeadId.TryGetValue(leadTargetId, out var duplicates) ||
                duplicates.Count == 0)
            {
                return 0;
            }

            if (!_groupedDuplicateActiveIndexByLeadId.TryGetValue(leadTargetId, out var currentIndex))
            {
                return 0;
            }

            var totalVersions = duplicates.Count;
            return Math.Clamp(currentIndex, 0, totalVersions);
        }

        /// <summary>
        /// Steps backwards with wrap-around. With 2 duplicates the cycle is 0 → 2 → 1 → 0, so going
        /// back from the lead lands on the last duplicate.
        /// </summary>
        private void ShowPreviousGroupedDuplicate(Guid leadTargetId)
        {
            if (!_groupedDuplicateTargetsByLeadId.TryGetValue(leadTargetId, out var duplicates) ||
                duplicates.Count == 0)
            {
                return;
            }

            var totalVersions = duplicates.Count;
            var currentIndex = GetGroupedDuplicateActiveIndex(leadTargetId);
            var previousIndex = currentIndex - 1;
            if (previousIndex < 0)
            {
                previousIndex = totalVersions;
            }

            _groupedDuplicateActiveIndexByLeadId[leadTargetId] = previousIndex;
        }

        /// <summary>
        /// Steps forwards with wrap-around. With 2 duplicates the cycle is 0 → 1 → 2 → 0, returning
        /// to the lead after the last duplicate.
        /// </summary>
        private void ShowNextGroupedDuplicate(Guid leadTargetId)
        {
            if (!_groupedDuplicateTargetsByLeadId.TryGetValue(leadTargetId, out var duplicates) ||
                duplicates.Count == 0)
            {
                return;
            }

            var totalVersions = duplicates.Count;
            var currentIndex = GetGroupedDuplicateActiveIndex(leadTargetId);
            var nextIndex = currentIndex + 1;
            if (nextIndex > totalVersions)
            {
                nextIndex = 0;
            }

            _groupedDuplicateActiveIndexByLeadId[leadTargetId] = nextIndex;
        }

        /// <summary>
        /// Acts only on a lead that currently has a collapsed group. It marks the lead as expanded,
        /// discards its carousel position, and then awaits ApplyClientFiltersAndSortingAsync. The
        /// next grouping pass, which reads _openedAllNearbyLeadIds, can then lay the duplicates out
        /// inline.
        /// </summary>
        private async Task OpenAllNearbyAsStandaloneAsync(Guid leadTargetId)
        {
            if (!_groupedDuplicateTargetsByLeadId.ContainsKey(leadTargetId))
            {
                return;
            }

            _openedAllNearbyLeadIds.Add(leadTargetId);
            _groupedDuplicateActiveIndexByLeadId.Remove(leadTargetId);
            await ApplyClientFiltersAndSortingAsync();
        }

        /// <summary>
        /// Uses the same separation as the grouping and formats it to two decimals in the current
        /// culture, for example "0.75° away".
        /// </summary>
        private static string GetNearbyDuplicateOffsetLabel(CommunityTargetDto lead, CommunityTargetDto nearbyTarget)
        {
            var separationDegrees = CalculateApproximateSkySeparationDegrees(lead, nearbyTarget);
            return $"{separationDegrees:0.00}° away";
        }

        /// <summary>
        /// Restores only the coordinate and location ranges and the include-unknown flags. These
        /// are exactly the values that HasActiveObjectCoordinateFilters,
        /// IsDefaultApproxLatitudeRange, IsDefaultApproxLongitudeRange and HasActiveObjectFilters
        /// treat as inactive.
        /// </summary>
        private void ResetTargetFilterRanges()
        {
            _targetFilter.RaRange = new[] { 0.0, 24.0 };
            _targetFilter.DecRange = new[] { -90.0, 90.0 };
            _targetFilter.MinCommunityApproxLatitude = -90.0;
            _targetFilter.MaxCommunityApproxLatitude = 90.0;
            _targetFilter.MinCommunityApproxLongitude = -180.0;
            _targetFilter.MaxCommunityApproxLongitude = 180.0;
            _targetFilter.IncludeUnknownMagnitude = true;
            _targetFilter.IncludeUnknownSize = true;
        }

        private bool HasActiveCommunityFilters()
        {
            // Turning on GroupNearbyDuplicates also counts as an active community filter, so it
            // alone switches the filter button to its active style.
            return !string.IsNullOrWhiteSpace(_communityRequest.OwnerUserName)
                   || _communityRequest.MinUpvotes.HasValue
                   || _communityRequest.MinComments.HasValue
                   || _communityRequest.MinAstroBinLinks.HasValue
                   || _communityRequest.OnlyOwnTargets
                   || _communityRequest.ExcludeOwnTargets
                   || _communityRequest.FollowedCreatorsOnly
                   || _communityRequest.FollowedTargetsOnly
                   || _communityRequest.OpenCollaborationOnly
                   || _communityRequest.ActiveCollaborationProjectsOnly
                   || _communityRequest.GroupNearbyDuplicates;
        }

        private bool HasActiveObjectFilters()
        {
            // Null type or catalog lists count as empty. The include-unknown flags are active when
            // false, because their reset value is true.
            return (_targetFilter.ObjectTypes?.Count ?? 0) > 0
                   || (_targetFilter.Catalogs?.Count ?? 0) > 0
                   || _targetFilter.MinMagnitude.HasValue
                   || _targetFilter.MaxMagnitude.HasValue
                   || _targetFilter.MinSize.HasValue
                   || _targetFilter.MaxSize.HasValue
                   || HasActiveObjectCoordinateFilters()
                   || !_targetFilter.IncludeUnknownMagnitude
                   || !_targetFilter.IncludeUnknownSize;
        }

        private bool HasActiveObjectCoordinateFilters()
        {
            // A null range is treated as the full default. The comparison is exact, so moving
            // either slider end even slightly off 0/24 or -90/90 marks the filter active. Both
            // arrays are read at index 0 and 1.
            var raRange = _targetFilter.RaRange ?? new[] { 0d, 24d };
            var decRange = _targetFilter.DecRange ?? new[] { -90d, 90d };
            return raRange[0] != 0 || raRange[1] != 24 || decRange[0] != -90 || decRange[1] != 90;
        }

        private bool HasActivePlanningMetricFilters()
        {
            // Latitude and longitude count as active only when they differ from the full -90..90
            // and -180..180 ranges set by ResetTargetFilterRanges.
            return _communityRequest.MosaicOnly ||
                   _targetFilter.CameraFilters.Count > 0 ||
                   !string.IsNullOrWhiteSpace(_targetFilter.CommunityCustomFilterText) ||
                   _targetFilter.MinCommunityFocalLengthMm.HasValue ||
                   _targetFilter.MaxCommunityFocalLengthMm.HasValue ||
                   _targetFilter.MinCommunityApertureMm.HasValue ||
                   _targetFilter.MaxCommunityApertureMm.HasValue ||
                   _targetFilter.MinCommunityPixelSizeMicrons.HasValue ||
                   _targetFilter.MaxCommunityPixelSizeMicrons.HasValue ||
                   _targetFilter.MinCommunityPixelScaleArcsecPerPixel.HasValue ||
                   _targetFilter.MaxCommunityPixelScaleArcsecPerPixel.HasValue ||
                   _targetFilter.MinCommunityFovWidthArcmin.HasValue ||
                   _targetFilter.MaxCommunityFovWidthArcmin.HasValue ||
                   _targetFilter.MinCommunitySkyPADegrees.HasValue ||
                   _targetFilter.MaxCommunitySkyPADegrees.HasValue ||
                   !IsDefaultApproxLatitudeRange() ||
                   !IsDefaultApproxLongitudeRange();
        }

        private bool IsDefaultApproxLatitudeRange()
        {
            return _targetFilter.MinCommunityApproxLatitude == -90.0 &&
                   _targetFilter.MaxCommunityApproxLatitude == 90.0;
        }

        private bool IsDefaultApproxLongitudeRange()
        {
            return _targetFilter.MinCommunityApproxLongitude == -180.0 &&
                   _targetFilter.MaxCommunityApproxLongitude == 180.0;
        }

        /// <summary>
        /// Every bound must pass. Each filter is compared with the target's aggregated Max* value
        /// for that metric, while approximate latitude and longitude are compared directly.
        /// </summary>
        private bool MatchesPlanningMetricFilters(CommunityTargetDto target)
        {
            return MatchesMinMax(target.MaxFocalLengthMm, _targetFilter.MinCommunityFocalLengthMm, _targetFilter.MaxCommunityFocalLengthMm) &&
                   MatchesMinMax(target.MaxApertureMm, _targetFilter.MinCommunityApertureMm, _targetFilter.MaxCommunityApertureMm) &&
                   MatchesMinMax(target.MaxPixelSizeMicrons, _targetFilter.MinCommunityPixelSizeMicrons, _targetFilter.MaxCommunityPixelSizeMicrons) &&
                   MatchesMinMax(target.MaxPixelScaleArcsecPerPixel, _targetFilter.MinCommunityPixelScaleArcsecPerPixel, _targetFilter.MaxCommunityPixelScaleArcsecPerPixel) &&
                   MatchesMinMax(target.MaxFovWidthArcmin, _targetFilter.MinCommunityFovWidthArcmin, _targetFilter.MaxCommunityFovWidthArcmin) &&
                   MatchesMinMax(target.MaxSkyPADegrees, _targetFilter.MinCommunitySkyPADegrees, _targetFilter.MaxCommunitySkyPADegrees) &&
                   MatchesMinMax(target.ApproxLatitude, _targetFilter.MinCommunityApproxLatitude, _targetFilter.MaxCommunityApproxLatitude) &&
                   MatchesMinMax(target.ApproxLongitude, _targetFilter.MinCommunityApproxLongitude, _targetFilter.MaxCommunityApproxLongitude);
        }

        /// <summary>
        /// Unparsable or empty text becomes null, which MatchesMinMax treats as no bound. Both
        /// parsing and IntToText use the current culture, so displayed values parse back.
        /// </summary>
        private static int? ParseNullableInt(string raw)
        {
            return int.TryParse(raw, out var value) ? value : null;
        }

        private static string? IntToText(int? value)
        {
            return value?.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Same contract as ParseNullableInt, for doubles. Parsing uses the current culture, like
        /// DoubleToText.
        /// </summary>
        private static double? ParseNullableDouble(string raw)
        {
            return double.TryParse(raw, out var value) ? value : null;
        }

        private static string? DoubleToText(double? value)
        {
            return value?.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Used where a value is required: unparsable text yields the caller's default instead of
        /// null.
        /// </summary>
        private static double ParseDoubleOrDefault(string raw, double defaultValue)
        {
            return double.TryParse(raw, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// With no bounds every target passes, even one with no value. Once any bound is set, a
        /// missing value fails. Both bounds are inclusive. With min 400 and max 800, a value of 800
        /// passes, 399.9 fails and null fails.
        /// </summary>
        private static bool MatchesMinMax(double? value, double? min, double? max)
        {
            if (!min.HasValue && !max.HasValue)
            {
                return true;
            }

            if (!value.HasValue)
            {
                return false;
            }

            if (min.HasValue && value.Value < min.Value)
            {
                return false;
            }

            return !max.HasValue || value.Value <= max.Value;
        }

        /// <summary>
        /// When both sizes are present the result reads like "12.5' x 8'". Otherwise only the max
        /// size is shown, as "20'", and a missing max prints as "0'".
        /// </summary>
        private static string FormatSize(CommunityTargetDto target)
        {
            return target.SizeMinArcmin.HasValue && target.SizeMaxArcmin.HasValue
                ? $"{target.SizeMinArcmin.Value:0.#}' x {target.SizeMaxArcmin.Value:0.#}'"
                : $"{target.SizeMaxArcmin.GetValueOrDefault():0.#}'";
        }

        /// <summary>
        /// Any enum value not listed falls back to its enum name.
        /// </summary>
        private static string GetSortFieldLabel(CommunityTargetSortField field)
        {
            return field switch
            {
                CommunityTargetSortField.Activity => "Recent activity",
                CommunityTargetSortField.Upvotes => "Upvotes",
                CommunityTargetSortField.Comments => "Comments",
                CommunityTargetSortField.Name => "Name",
                CommunityTargetSortField.ObjectType => "Object type",
                CommunityTargetSortField.Magnitude => "Magnitude",
                CommunityTargetSortField.RightAscension => "Right ascension",
                CommunityTargetSortField.Declination => "Declination",
                CommunityTargetSortField.FocalLength => "Focal length",
                CommunityTargetSortField.PixelSize => "Pixel size",
                CommunityTargetSortField.PixelScale => "Pixel scale",
                CommunityTargetSortField.FovWidth => "FOV",
                CommunityTargetSortField.Aperture => "Aperture",
                CommunityTargetSortField.SkyPA => "Sky PA",
                _ => field.ToString()
            };
        }

        /// <summary>
        /// Both states share the base pill classes. Only the active one gets the primary button
        /// style.
        /// </summary>
        private static string GetCommunityScopeButtonClass(bool isActive)
        {
            const string baseClass = "whitespace-nowrap rounded-full px-3 py-1.5 text-sm font-semibold transition";
            return isActive
                ? $"{baseClass} am-primary-btn shadow-sm"
                : $"{baseClass} bg-slate-100 text-slate-700 hover:bg-slate-200 dark:bg-slate-900 dark:text-slate-200 dark:hover:bg-slate-800";
        }

        private static string GetSectionNavButtonClass(bool isActive)
        {
            return isActive
                ? "rounded px-2 py-1 text-xs transition bg-blue-100 text-blue-800 dark:bg-blue-900 dark:text-blue-200"
                : "rounded px-2 py-1 text-xs transition bg-gray-100 text-gray-600 hover:bg-gray-200 dark:bg-gray-700 dark:text-gray-300 dark:hover:bg-gray-600";
        }

        /// <summary>
        /// While the mobile filter is open, the panel is a full-screen fixed overlay that is hidden
        /// at lg widths. Otherwise it is hidden on small screens and acts as a sticky sidebar on
        /// large ones.
        /// </summary>
        private string GetFilterPanelClass()
        {
            return _showMobileFilter
                ? "community-filter-panel fixed inset-0 z-50 flex flex-col overflow-hidden bg-white dark:bg-gray-900 lg:hidden"
                : "community-filter-panel hidden lg:block lg:sticky lg:top-2 lg:self-start";
        }

        private string GetFilterShellClass()
        {
            return _showMobileFilter
                ? "community-filter-shell flex-1 overflow-hidden bg-white dark:bg-slate-950 lg:hidden"
                : "community-filter-shell overflow-hidden rounded-2xl border border-slate-200 bg-white shadow-sm dark:border-slate-800 dark:bg-slate-950";
        }

        /// <summary>
        /// A non-blank search term also counts, alongside the community, object and planning-metric
        /// groups.
        /// </summary>
        private bool HasAnyActiveFilters()
        {
            return !string.IsNullOrWhiteSpace(_targetFilter.SearchTerm)
                   || HasActiveCommunityFilters()
                   || HasActiveObjectFilters()
                   || HasActivePlanningMetricFilters();
        }

        /// <summary>
        /// The filled primary style signals that some filter is active, and the outline style that
        /// none is.
        /// </summary>
        private string GetFilterButtonCssClass()
        {
            const string baseClass = "e-round";
            return HasAnyActiveFilters() ? $"{baseClass} e-primary" : $"{baseClass} e-outline";
        }

        /// <summary>
        /// Descending order gets the filled primary style and ascending the outline style.
        /// </summary>
        private string GetSortDirectionButtonCssClass()
        {
            return _sortAscending ? "e-outline" : "e-primary";
        }

        private string GetSortDirectionText()
        {
            return _sortAscending ? "Ascending" : "Descending";
        }

        private string GetSortDirectionIconClass()
        {
            return _sortAscending ? "e-icons e-sorting-2" : "e-icons e-sorting-3";
        }

        /// <summary>
        /// Each scope shortcut sets its own flag and clears the flags it conflicts with. It then
        /// returns to page 1 before searching, so the new result set starts at its first page. This
        /// one clears every other scope flag.
        /// </summary>
        private async Task ShowMyTargetsOnlyAsync()
        {
            _communityRequest.OnlyOwnTargets = true;
            _communityRequest.ExcludeOwnTargets = false;
            _communityRequest.OpenCollaborationOnly = false;
            _communityRequest.ActiveCollaborationProjectsOnly = false;
            _communityRequest.FollowedCreatorsOnly = false;
            _communityRequest.FollowedTargetsOnly = false;
            _currentPage = 1;
            await SearchAsync();
        }

        /// <summary>
        /// Clears the own-target and followed-target flags and the active-projects flag, and leaves
        /// FollowedCreatorsOnly as it is.
        /// </summary>
        private async Task ShowOpenCollaborationOnlyAsync()
        {
            _communityRequest.OpenCollaborationOnly = true;
            _communityRequest.ActiveCollaborationProjectsOnly = false;
            _communityRequest.OnlyOwnTargets = false;
            _communityRequest.ExcludeOwnTargets = false;
            _communityRequest.FollowedTargetsOnly = false;
            _currentPage = 1;
            await SearchAsync();
        }

        /// <summary>
        /// Clears the own-target and followed-target flags, and leaves both collaboration flags as
        /// they are.
        /// </summary>
        private async Task ShowFollowedUsersOnlyAsync()
        {
            _communityRequest.FollowedCreatorsOnly = true;
            _communityRequest.OnlyOwnTargets = false;
            _communityRequest.ExcludeOwnTargets = false;
            _communityRequest.FollowedTargetsOnly = false;
            _currentPage = 1;
            await SearchAsync();
        }

        /// <summary>
        /// Clears OnlyOwnTargets and FollowedTargetsOnly only. The other scope flags stay as they
        /// are and combine with this one.
        /// </summary>
        private async Task ShowWithoutOwnTargetsAsync()
        {
            _communityRequest.ExcludeOwnTargets = true;
            _communityRequest.OnlyOwnTargets = false;
            _communityRequest.FollowedTargetsOnly = false;
            _currentPage = 1;
            await SearchAsync();
        }

        /// <summary>
        /// Private becomes Public, and any other state becomes Private. The current collaboration
        /// mode and description are copied into the payload so they are sent along unchanged. Any
        /// failure, including the guard below, is caught and shown through _error.
        /// </summary>
        private async Task ToggleVisibilityAsync(CommunityTargetDto target)
        {
            try
            {
                var nextVisibilityState = target.VisibilityState == CommunityTargetVisibilityState.Private
                    ? CommunityTargetVisibilityState.Public
                    : CommunityTargetVisibilityState.Private;

                var payload = new CommunityTargetUpsertDto
                {
                    VisibilityState = nextVisibilityState,
                    CollaborationMode = target.CollaborationMode,
                    PublicDescriptionOverride = target.PublicDescriptionOverride
                };

                // A target without a scheduler link cannot be upserted. The throw lands in the
                // catch below and surfaces as the page error.
                if (!target.ScheduledTargetId.HasValue)
                {
                    throw new InvalidOperationException("This community target is not linked to a scheduler target yet.");
                }

                // The local copy is replaced with the server's result before searching again, so
                // the list reflects the saved state.
                var updated = await CommunityTargetService.UpsertCommunityTargetByScheduledTargetAsync(target.ScheduledTargetId.Value, payload);
                ReplaceTarget(updated);
                await SearchAsync();
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
        }

        private async Task ToggleCollaborationSearchAsync(CommunityTargetDto target)
        {
            try
            {
                // Targets currently looking for collaborators are closed. Every other
                // collaboration mode is opened.
                var updated = target.CollaborationMode == CommunityTargetCollaborationMode.LookingForCollaborators
                    ? await StopCollaborationSearchAsync(target)
                    : await StartCollaborationSearchAsync(target);

                ReplaceTarget(updated);
                await SearchAsync();
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
        }

        /// <summary>
        /// A null reply becomes an exception, which the caller's catch turns into the page error.
        /// </summary>
        private async Task<CommunityTargetDto> StartCollaborationSearchAsync(CommunityTargetDto target)
        {
            var updated = await CommunityTargetService.SetCollaborationSearchStatusAsync(target.Id, true);
            return updated ?? throw new InvalidOperationException("Community target could not be reloaded after opening collaboration.");
        }

        private async Task<CommunityTargetDto> StopCollaborationSearchAsync(CommunityTargetDto target)
        {
            var updated = await CommunityTargetService.SetCollaborationSearchStatusAsync(target.Id, false);
            return updated ?? throw new InvalidOperationException("Community target could not be reloaded after closing collaboration.");
        }

        /// <summary>
        /// The badge appears only on non-private targets that have an open collaboration project
        /// the current user is not yet a member of.
        /// </summary>
        private static bool ShouldShowLookingForPartners(CommunityTargetDto target)
        {
            return target.VisibilityState != CommunityTargetVisibilityState.Private
                && !target.IsCollaborationMemberForCurrentUser
                && target.HasOpenCollaborationProject;
        }

        /// <summary>
        /// Project admins come first, because true sorts ahead of false when descending. Members
        /// are then ordered case-insensitively by display name, or by user name when the display
        /// name is blank.
        /// </summary>
        private static IEnumerable<CommunityTargetCollaborationUserDto> GetSortedCollaborationMembers(CommunityTargetDto target)
        {
            return target.CollaborationMembers
                .OrderByDescending(member => member.IsProjectAdmin)
                .ThenBy(member => string.IsNullOrWhiteSpace(member.UserDisplayName) ? member.UserName : member.UserDisplayName, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Falls back from display name to user name to a fixed placeholder, skipping blank strings
        /// at each step.
        /// </summary>
        private static string GetCollaborationMemberLabel(CommunityTargetCollaborationUserDto member)
        {
            if (!string.IsNullOrWhiteSpace(member.UserDisplayName))
            {
                return member.UserDisplayName!;
            }

            if (!string.IsNullOrWhiteSpace(member.UserName))
            {
                return member.UserName!;
            }

            return "Unknown user";
        }

        /// <summary>
        /// Panel counts below 1 are shown as 1. For example, 0 x 3 panels with 15.4% overlap prints
        /// "1 x 3 @ 15%".
        /// </summary>
        private static string FormatMosaicSummary(CommunityTargetDto target)
        {
            return $"{Math.Max(1, target.MosaicPanelsX)} x {Math.Max(1, target.MosaicPanelsY)} @ {target.MosaicOverlapPercent:0}%";
        }

        /// <summary>
        /// Always starts with a disabled status item and a separator. A privacy-locked target then
        /// gets a disabled locked item and nothing more. Any other target gets the toggle item,
        /// whose Id HandleOwnerTargetActionSelected acts on.
        /// </summary>
        private IEnumerable<AmDropdownItem> GetOwnerTargetActionMenuItems(CommunityTargetDto target)
        {
            yield return new AmDropdownItem
            {
                Id = "visibility-state",
                Text = target.VisibilityState == CommunityTargetVisibilityState.Private ? "Private" : "Public",
                Disabled = true
            };
            yield return new AmDropdownItem
            {
                IsSeparator = true
            };

            if (target.IsPrivacyLocked)
            {
                yield return new AmDropdownItem
                {
                    Id = "toggle-visibility-locked",
                    Text = "Visibility locked",
                    Disabled = true
                };
                yield break;
            }

            yield return new AmDropdownItem
            {
                Id = "toggle-visibility",
                Text = target.VisibilityState == CommunityTargetVisibilityState.Private ? "Make public" : "Make private"
            };
        }

        /// <summary>
        /// Only the toggle item triggers an action. The disabled status and locked items, and any
        /// other Id, are ignored.
        /// </summary>
        private async Task HandleOwnerTargetActionSelected(CommunityTargetDto target, string itemId)
        {
            if (itemId == "toggle-visibility")
            {
                await ToggleVisibilityAsync(target);
            }
        }
    }
}
