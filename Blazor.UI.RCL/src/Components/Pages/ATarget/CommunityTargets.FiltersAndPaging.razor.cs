/*
 * Drives search, sorting, paging and filter syncing for the community target list. The sort,
 * page-size and page handlers each update _sortField, _pageSize or _currentPage before calling
 * SearchAsync. Text inputs are parsed into _targetFilter by SyncTargetFilterFromInputs, and
 * SyncCommunityRequestFromInputs then copies _targetFilter and the paging state into
 * _communityRequest. Because the request reads from _targetFilter, the target filter sync has to
 * run first for new text to reach the request. ApplyClientFiltersAndSortingAsync rebuilds
 * _visibleTargets from _allTargets, and ReplaceTarget swaps an updated target into every list that
 * holds it.
 */
using Blazor.Services.Interfaces;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.DropDowns;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargets : ApplicationComponentBase, IDisposable
{
    private async Task HandleSearchKeyDown(KeyboardEventArgs args)
    {
        // Only Enter starts a search, so other keystrokes in the box never send a request; the key
        // is compared ordinally.
        if (string.Equals(args.Key, "Enter", StringComparison.Ordinal))
        {
            await SearchAsync();
        }
    }

    private async Task OnMobileSearchSubmit()
    {
        await SearchAsync();
    }

    private async Task OnSortFieldChanged(ChangeEventArgs<CommunityTargetSortField, CommunityTargetSortField> args)
    {
        _sortField = args.Value;
        // A new sort order makes the old page offset meaningless, so results restart at the first
        // page.
        _currentPage = 1;
        await SearchAsync();
    }

    private async Task OnPageSizeDropdownChanged(ChangeEventArgs<int, int> args)
    {
        _pageSize = args.Value;
        // Skip is derived from page times size, so keeping the old page after a size change would
        // jump far ahead: page 5 at size 20 skips 80, but page 5 at size 100 would skip 400.
        _currentPage = 1;
        await SearchAsync();
        QueueScrollResultsToTop();
        // The new page size is saved after the search completes.
        PersistState();
    }

    private async Task GoToPage(int pageNumber)
    {
        // Clamps the requested page into 1..TotalPages. For example, 0 becomes 1, and 12 becomes
        // 10 when there are 10 pages.
        _currentPage = Math.Min(Math.Max(pageNumber, 1), TotalPages);
        await SearchAsync();
        QueueScrollResultsToTop();
    }

    private void QueueScrollResultsToTop()
    {
        // Only records the request in a flag; no scrolling is done in this method.
        _pendingScrollResultsToTop = true;
    }

    private async Task ApplyClientFiltersAndSortingAsync()
    {
        // Works on a copy, so grouping cannot reorder or change _allTargets. The count is taken
        // before grouping and therefore includes targets that grouping later collapses.
        var filtered = _allTargets.ToList();
        _ungroupedVisibleTargetCount = filtered.Count;

        var ordered = _communityRequest.GroupNearbyDuplicates
            ? GroupNearbyDuplicateTargets(filtered)
            : filtered;

        // With grouping off, the group lookups are emptied so groups from an earlier grouped pass
        // do not linger and get used again.
        if (!_communityRequest.GroupNearbyDuplicates)
        {
            _groupedDuplicateTargetsByLeadId.Clear();
            _groupedDuplicateActiveIndexByLeadId.Clear();
            _openedAllNearbyLeadIds.Clear();
        }

        // The existing list is cleared and refilled rather than replaced, so the same instance
        // stays in place for ReplaceTarget and other code that writes into it.
        _visibleTargets.Clear();
        foreach (var item in ordered)
        {
            _visibleTargets.Add(item);
        }

        // The visible set may have shrunk, so the current page is clamped again before the state
        // is saved and a re-render is requested.
        _currentPage = Math.Min(Math.Max(_currentPage, 1), TotalPages);
        PersistState();
        StateHasChanged();
    }

    private void SyncCommunityRequestFromInputs()
    {
        // Blank text becomes null, so no owner filter is sent instead of an empty one; other text
        // is trimmed.
        _communityRequest.OwnerUserName = string.IsNullOrWhiteSpace(_ownerUserNameText) ? null : _ownerUserNameText.Trim();
        _communityRequest.MinUpvotes = ParseNullableInt(_minUpvotesText);
        _communityRequest.MinComments = ParseNullableInt(_minCommentsText);
        _communityRequest.MinAstroBinLinks = ParseNullableInt(_minAstroBinLinksText);
        // Both of these flags are forced to false on every sync, whatever they held before.
        _communityRequest.OnlyTargetsWithoutDsoLink = false;
        _communityRequest.SearchText = string.IsNullOrWhiteSpace(_targetFilter.SearchTerm) ? null : _targetFilter.SearchTerm.Trim();
        // Blank entries are dropped, and a null selection becomes an empty list.
        _communityRequest.ObjectTypes = _targetFilter.ObjectTypes?.Where(v => !string.IsNullOrWhiteSpace(v)).ToList() ?? [];
        _communityRequest.Catalogs = _targetFilter.Catalogs?.Where(v => !string.IsNullOrWhiteSpace(v)).ToList() ?? [];
        _communityRequest.CameraFilters = _targetFilter.CameraFilters.ToList();
        _communityRequest.CustomCameraFilterText = string.IsNullOrWhiteSpace(_targetFilter.CommunityCustomFilterText) ? null : _targetFilter.CommunityCustomFilterText.Trim();
        _communityRequest.ExcludeTargetsLikelyCoveredByDsoCatalog = false;
        _communityRequest.MinMagnitude = _targetFilter.MinMagnitude;
        _communityRequest.MaxMagnitude = _targetFilter.MaxMagnitude;
        _communityRequest.IncludeUnknownMagnitude = _targetFilter.IncludeUnknownMagnitude;
        _communityRequest.MinSize = _targetFilter.MinSize;
        _communityRequest.MaxSize = _targetFilter.MaxSize;
        _communityRequest.IncludeUnknownSize = _targetFilter.IncludeUnknownSize;
        // The first element of RaRange is the minimum and the second is the maximum. A null range
        // gives null for both, and a missing second element gives the element type's default.
        _communityRequest.MinRaHours = _targetFilter.RaRange?.FirstOrDefault();
        _communityRequest.MaxRaHours = _targetFilter.RaRange?.Skip(1).FirstOrDefault();
        _communityRequest.MinDecDegrees = _targetFilter.DecRange?.FirstOrDefault();
        _communityRequest.MaxDecDegrees = _targetFilter.DecRange?.Skip(1).FirstOrDefault();
        _communityRequest.MinPixelSizeMicrons = _targetFilter.MinCommunityPixelSizeMicrons;
        _communityRequest.MaxPixelSizeMicrons = _targetFilter.MaxCommunityPixelSizeMicrons;
        _communityRequest.MinPixelScaleArcsecPerPixel = _targetFilter.MinCommunityPixelScaleArcsecPerPixel;
        _communityRequest.MaxPixelScaleArcsecPerPixel = _targetFilter.MaxCommunityPixelScaleArcsecPerPixel;
        _communityRequest.MinFocalLengthMm = _targetFilter.MinCommunityFocalLengthMm;
        _communityRequest.MaxFocalLengthMm = _targetFilter.MaxCommunityFocalLengthMm;
        _communityRequest.MinApertureMm = _targetFilter.MinCommunityApertureMm;
        _communityRequest.MaxApertureMm = _targetFilter.MaxCommunityApertureMm;
        _communityRequest.MinSkyPADegrees = _targetFilter.MinCommunitySkyPADegrees;
        _communityRequest.MaxSkyPADegrees = _targetFilter.MaxCommunitySkyPADegrees;
        _communityRequest.MinFovWidthArcmin = _targetFilter.MinCommunityFovWidthArcmin;
        _communityRequest.MaxFovWidthArcmin = _targetFilter.MaxCommunityFovWidthArcmin;
        _communityRequest.MinApproxLatitude = _targetFilter.MinCommunityApproxLatitude;
        _communityRequest.MaxApproxLatitude = _targetFilter.MaxCommunityApproxLatitude;
        _communityRequest.MinApproxLongitude = _targetFilter.MinCommunityApproxLongitude;
        _communityRequest.MaxApproxLongitude = _targetFilter.MaxCommunityApproxLongitude;
        // The sort field is sent as the enum member's name.
        _communityRequest.SortField = _sortField.ToString();
        _communityRequest.SortAscending = _sortAscending;
        // Gives the zero-based offset of the current page. For example, page 3 at size 25 gives
        // (3-1)*25 = 50; Max keeps a page of 0 or below from producing a negative skip.
        _communityRequest.Skip = Math.Max(0, (_currentPage - 1) * _pageSize);
        _communityRequest.Take = _pageSize;
        // OnlyOwnTargets takes precedence, because showing only your own targets while also hiding
        // them would return nothing.
        if (_communityRequest.OnlyOwnTargets)
        {
            _communityRequest.ExcludeOwnTargets = false;
        }
    }

    private void SyncTargetFilterFromInputs()
    {
        // Each numeric text is parsed into a nullable value, so a field that does not parse clears
        // that bound.
        _targetFilter.MinMagnitude = ParseNullableDouble(_minMagnitudeText);
        _targetFilter.MaxMagnitude = ParseNullableDouble(_maxMagnitudeText);
        _targetFilter.MinSize = ParseNullableDouble(_minSizeText);
        _targetFilter.MaxSize = ParseNullableDouble(_maxSizeText);
        // RA defaults to the full 0–24 range and Dec to −90..90, but only when no range is set;
        // existing ranges are kept.
        _targetFilter.RaRange ??= [0, 24];
        _targetFilter.DecRange ??= [-90, 90];
        _targetFilter.MinCommunityFocalLengthMm = ParseNullableDouble(_minFocalLengthText);
        _targetFilter.MaxCommunityFocalLengthMm = ParseNullableDouble(_maxFocalLengthText);
        _targetFilter.MinCommunityApertureMm = ParseNullableDouble(_minApertureText);
        _targetFilter.MaxCommunityApertureMm = ParseNullableDouble(_maxApertureText);
        _targetFilter.MinCommunityPixelSizeMicrons = ParseNullableDouble(_minPixelSizeText);
        _targetFilter.MaxCommunityPixelSizeMicrons = ParseNullableDouble(_maxPixelSizeText);
        _targetFilter.MinCommunityPixelScaleArcsecPerPixel = ParseNullableDouble(_minPixelScaleText);
        _targetFilter.MaxCommunityPixelScaleArcsecPerPixel = ParseNullableDouble(_maxPixelScaleText);
        // Unlike the other metrics, the FOV width texts pass through DegreesToArcminutes before
        // being stored in the Arcmin properties.
        _targetFilter.MinCommunityFovWidthArcmin = DegreesToArcminutes(ParseNullableDouble(_minFovWidthText));
        _targetFilter.MaxCommunityFovWidthArcmin = DegreesToArcminutes(ParseNullableDouble(_maxFovWidthText));
        _targetFilter.MinCommunitySkyPADegrees = ParseNullableDouble(_minSkyPAText);
        _targetFilter.MaxCommunitySkyPADegrees = ParseNullableDouble(_maxSkyPAText);
        _targetFilter.MinCommunityApproxLatitude = ParseNullableDouble(_minApproxLatitudeText);
        _targetFilter.MaxCommunityApproxLatitude = ParseNullableDouble(_maxApproxLatitudeText);
        _targetFilter.MinCommunityApproxLongitude = ParseNullableDouble(_minApproxLongitudeText);
        _targetFilter.MaxCommunityApproxLongitude = ParseNullableDouble(_maxApproxLongitudeText);
        // Writes the coordinate texts back from the filter so that defaulted RA/Dec ranges show up
        // in the inputs.
        SyncCoordinateRangeTextsFromFilter();
    }

    private void RefreshAvailableFilterOptions(IEnumerable<CommunityTargetDto> targets)
    {
        _availableObjectTypeOptions = BuildObjectTypeOptions(targets);
    }

    private List<ObjectTypeDisplayDto> BuildObjectTypeOptions(IEnumerable<CommunityTargetDto> targets)
    {
        // Builds the options from the session's base object types rather than from the targets
        // passed in. Blank values are dropped, duplicates that differ only by case keep the first
        // entry (so "Galaxy" and "galaxy" collapse into one), and the result is ordered by label.
        return (SessionData.DSOObjectTypesBaseOnly ?? [])
            .Where(t => !string.IsNullOrWhiteSpace(t.Value))
            .GroupBy(t => t.Value, StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .ToDictionary(t => t.Value, StringComparer.OrdinalIgnoreCase)
            .Values
            .OrderBy(t => t.Label)
            .ToList();
    }

    private void SyncCoordinateRangeTextsFromFilter()
    {
        // Refreshes the RA/Dec and approximate location texts from the filter's current values, so
        // the inputs match what will be sent.
        _raMinText = FilterToText(_targetFilter.RaRange?.FirstOrDefault());
        _raMaxText = FilterToText(_targetFilter.RaRange?.Skip(1).FirstOrDefault());
        _decMinText = FilterToText(_targetFilter.DecRange?.FirstOrDefault());
        _decMaxText = FilterToText(_targetFilter.DecRange?.Skip(1).FirstOrDefault());
        _minApproxLatitudeText = FilterToText(_targetFilter.MinCommunityApproxLatitude);
        _maxApproxLatitudeText = FilterToText(_targetFilter.MaxCommunityApproxLatitude);
        _minApproxLongitudeText = FilterToText(_targetFilter.MinCommunityApproxLongitude);
        _maxApproxLongitudeText = FilterToText(_targetFilter.MaxCommunityApproxLongitude);
    }

    private List<string> GetActiveFilterLabels()
    {
        // Labels appear in the order they are added here, so this order sets the order in which
        // active filters are shown.
        var labels = new List<string>();
        if (!string.IsNullOrWhiteSpace(_targetFilter.SearchTerm))
        {
            labels.Add($"Search: {_targetFilter.SearchTerm}");
        }
        if (_communityRequest.MinUpvotes.HasValue)
        {
            labels.Add($"Upvotes >= {_communityRequest.MinUpvotes.Value}");
        }
        if (!string.IsNullOrWhiteSpace(_communityRequest.OwnerUserName))
        {
            labels.Add($"User: {_communityRequest.OwnerUserName}");
        }
        if (_communityRequest.MinComments.HasValue)
        {
            labels.Add($"Comments >= {_communityRequest.MinComments.Value}");
        }
        if (_communityRequest.MinAstroBinLinks.HasValue)
        {
            labels.Add($"Image links >= {_communityRequest.MinAstroBinLinks.Value}");
        }
        if (_communityRequest.MosaicOnly)
        {
            labels.Add("Mosaic only");
        }
        if (_communityRequest.OnlyOwnTargets)
        {
            labels.Add("Only my targets");
        }
        if (_communityRequest.ExcludeOwnTargets)
        {
            labels.Add("Hide my targets");
        }
        if (_communityRequest.FollowedCreatorsOnly)
        {
            labels.Add("Followed users");
        }
        if (_communityRequest.FollowedTargetsOnly)
        {
            labels.Add("Followed targets");
        }
        if (_communityRequest.OpenCollaborationOnly)
        {
            labels.Add("Looking for collab");
        }
        if (_communityRequest.ActiveCollaborationProjectsOnly)
        {
            labels.Add("Active collab projects");
        }
        if (_communityRequest.GroupNearbyDuplicates)
        {
            labels.Add("Group nearby targets");
        }
        // The null-safe count guards against a null selection before Count is read in the label.
        if ((_targetFilter.ObjectTypes?.Count ?? 0) > 0)
        {
            labels.Add($"{_targetFilter.ObjectTypes.Count} object type(s)");
        }
        if ((_targetFilter.Catalogs?.Count ?? 0) > 0)
        {
            labels.Add($"{_targetFilter.Catalogs.Count} catalog(s)");
        }
        if (_targetFilter.MinMagnitude.HasValue || _targetFilter.MaxMagnitude.HasValue)
        {
            labels.Add("Magnitude range");
        }
        if (_targetFilter.MinSize.HasValue || _targetFilter.MaxSize.HasValue)
        {
            labels.Add("Size range");
        }
        // These labels appear when unknown values are excluded, that is, when either include flag
        // is false.
        if (!_targetFilter.IncludeUnknownMagnitude)
        {
            labels.Add("Known magnitude only");
        }
        if (!_targetFilter.IncludeUnknownSize)
        {
            labels.Add("Known size only");
        }
        // Each coordinate and planning-metric bound folds into one summary label rather than one
        // label per bound.
        if (HasActiveObjectCoordinateFilters())
        {
            labels.Add("Coordinate range");
        }
        if (HasActivePlanningMetricFilters())
        {
            labels.Add("Equipment & planning");
        }
        if (_targetFilter.CameraFilters.Count > 0)
        {
            labels.Add($"{_targetFilter.CameraFilters.Count} camera filter(s)");
        }
        return labels;
    }

    private IEnumerable<int> GetVisiblePageNumbers()
    {
        // Yields a window of up to five page numbers around the current page, shifted so it stays
        // within 1..TotalPages. With 10 pages and page 9 current: start 7, end min(10, 11) = 10,
        // start becomes max(1, 6) = 6, giving 6–10. With page 1 current: 1–5. With 3 pages: 1–3.
        var start = Math.Max(1, _currentPage - 2);
        var end = Math.Min(TotalPages, start + 4);
        start = Math.Max(1, end - 4);
        for (var page = start; page <= end; page++)
        {
            yield return page;
        }
    }

    private TargetListItemDto MapToSearchProjection(CommunityTargetDto target)
    {
        // A nested DSO is built only when the target has an identifier or a constellation. Its Id
        // falls back to Guid.Empty when there is no DeepSkyObjectId.
        DeepSkyObjectDto? dso = string.IsNullOrWhiteSpace(target.DeepSkyObjectIdentifier)
            && string.IsNullOrWhiteSpace(target.Constellation)
            ? null
            : new DeepSkyObjectDto
            {
                Id = target.DeepSkyObjectId ?? Guid.Empty,
                Identifier = target.DeepSkyObjectIdentifier,
                RightAscension = target.RightAscension,
                Declination = target.Declination,
                MagnitudeV = target.MagnitudeV,
                SizeMinArcmin = target.SizeMinArcmin,
                SizeMaxArcmin = target.SizeMaxArcmin,
                Constellation = target.Constellation
            };

        // TargetListId prefers the scheduled target id, then the list item id, then the target's
        // own id.
        return new TargetListItemDto
        {
            Id = target.Id,
            TargetListId = target.ScheduledTargetId ?? target.TargetListItemId ?? target.Id,
            Name = target.Name,
            Description = target.Description,
            ObjectType = target.ObjectType,
            MagnitudeV = target.MagnitudeV,
            Distance = target.Distance,
            RightAscension = target.RightAscension,
            Declination = target.Declination,
            SizeMinArcmin = target.SizeMinArcmin,
            SizeMaxArcmin = target.SizeMaxArcmin,
            PA = target.PA,
            IsMosaic = target.IsMosaic,
            MosaicPanelsX = target.MosaicPanelsX,
            MosaicPanelsY = target.MosaicPanelsY,
            MosaicUseRotator = target.MosaicUseRotator,
            MosaicOverlapPercent = target.MosaicOverlapPercent,
            RelevantFilters = new List<ECameraFilter>(target.RelevantFilters),
            DeepSkyObject = dso
        };
    }

    private void ReplaceTarget(CommunityTargetDto updated)
    {
        // An updated target is written into all, visible and grouped lists so every view shows the
        // same object. An id that is not found leaves that list unchanged.
        var index = _allTargets.FindIndex(t => t.Id == updated.Id);
        if (index >= 0)
        {
            _allTargets[index] = updated;
        }

        var visibleIndex = _visibleTargets.FindIndex(t => t.Id == updated.Id);
        if (visibleIndex >= 0)
        {
            _visibleTargets[visibleIndex] = updated;
        }

        // Iterates over a snapshot of the group entries. Only elements inside each group list are
        // replaced; the dictionary's keys and lists stay the same.
        foreach (var (_, duplicateGroup) in _groupedDuplicateTargetsByLeadId.ToList())
        {
            var replacementIndex = duplicateGroup.FindIndex(t => t.Id == updated.Id);
            if (replacementIndex >= 0)
            {
                duplicateGroup[replacementIndex] = updated;
            }
        }
    }
}
