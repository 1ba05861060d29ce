/*
 * Saves and restores the community target search page's state in session data, manages saved quick
 * filters through FilterService, and formats ranges, coordinates and exposure times for display.
 * PersistState builds a new CommunityTargetSearchState from CloneRequest, CloneFilter, the sort
 * and paging fields and the raw input texts. RestoreState reverses this by calling
 * ApplyStateRequest and then ApplyStateFilter. The order matters because ApplyStateFilter
 * overwrites several _communityRequest fields that ApplyStateRequest has just set. Applying a
 * quick filter reuses ApplyStateFilter, then resets paging, persists the state and searches again,
 * so a restored page and a quick filter end up in the same field state.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Common.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.Services;
using Shared.Model.Common;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.DSO;
using Shared.Model.Enums;
using Shared.Services.Helper;
using System.Text.Json;
using System.Linq;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargets : ApplicationComponentBase
{
    /// <summary>
    /// Does nothing when no state has been saved. Later steps overwrite earlier ones. The request
    /// is applied first, then the filter's community fields replace the request's owner, vote and
    /// flag values. After that, the saved raw texts replace the texts that ApplyStateFilter
    /// derived. The saved sort also replaces any sort the filter set.
    /// </summary>
    private void RestoreState()
    {
        var state = SessionData.CommunityTargetSearchState;
        if (state is null)
        {
            return;
        }

        ApplyStateRequest(state.Request);
        ApplyStateFilter(state.Filter);
        _sortAscending = state.SortAscending;
        // An unparsable or null sort name falls back to the enum's default member rather than
        // keeping the current sort.
        _sortField = Enum.TryParse<CommunityTargetSortField>(state.SortField, out var sortField) ? sortField : default;
        // A stored page or page size of zero or less falls back to page 1 and a size of 12.
        _currentPage = state.CurrentPage > 0 ? state.CurrentPage : 1;
        _pageSize = state.PageSize > 0 ? state.PageSize : 12;
        _ownerUserNameText = state.OwnerUserNameText;
        _minUpvotesText = state.MinUpvotesText;
        _minCommentsText = state.MinCommentsText;
        _minAstroBinLinksText = state.MinAstroBinLinksText;
        _minMagnitudeText = state.MinMagnitudeText;
        _maxMagnitudeText = state.MaxMagnitudeText;
        _minSizeText = state.MinSizeText;
        _maxSizeText = state.MaxSizeText;
        // ApplyStateFilter has already set this value from state.Filter, so the stand-alone
        // CustomFilterText is used only when the filter's own text is null.
        _targetFilter.CommunityCustomFilterText ??= state.CustomFilterText;
        SyncCoordinateRangeTextsFromFilter();
        // The equipment range boxes are rebuilt from the restored numeric filter values rather
        // than stored as text. A null bound gives an empty box.
        _minFocalLengthText = FilterToText(_targetFilter.MinCommunityFocalLengthMm);
        _maxFocalLengthText = FilterToText(_targetFilter.MaxCommunityFocalLengthMm);
        _minApertureText = FilterToText(_targetFilter.MinCommunityApertureMm);
        _maxApertureText = FilterToText(_targetFilter.MaxCommunityApertureMm);
        _minPixelSizeText = FilterToText(_targetFilter.MinCommunityPixelSizeMicrons);
        _maxPixelSizeText = FilterToText(_targetFilter.MaxCommunityPixelSizeMicrons);
        _minPixelScaleText = FilterToText(_targetFilter.MinCommunityPixelScaleArcsecPerPixel);
        _maxPixelScaleText = FilterToText(_targetFilter.MaxCommunityPixelScaleArcsecPerPixel);
        // FOV width is held in arcminutes in the filter but shown in degrees. For example, 90
        // arcmin becomes 1.5 and shows as "1.5".
        _minFovWidthText = FilterToText(ArcminutesToDegrees(_targetFilter.MinCommunityFovWidthArcmin));
        _maxFovWidthText = FilterToText(ArcminutesToDegrees(_targetFilter.MaxCommunityFovWidthArcmin));
        _minSkyPAText = FilterToText(_targetFilter.MinCommunitySkyPADegrees);
        _maxSkyPAText = FilterToText(_targetFilter.MaxCommunitySkyPADegrees);
        _minApproxLatitudeText = FilterToText(_targetFilter.MinCommunityApproxLatitude);
        _maxApproxLatitudeText = FilterToText(_targetFilter.MaxCommunityApproxLatitude);
        _minApproxLongitudeText = FilterToText(_targetFilter.MinCommunityApproxLongitude);
        _maxApproxLongitudeText = FilterToText(_targetFilter.MaxCommunityApproxLongitude);
    }

    /// <summary>
    /// Replaces the whole session state object on every call instead of editing it. HasSearched
    /// stays true whenever targets are loaded, even if the caller passes false. When no scroll
    /// position is given, the previously stored one is kept, so calls that are not about scrolling
    /// do not reset it.
    /// </summary>
    private void PersistState(bool hasSearched = false, double? scrollPosition = null)
    {
        var sessionData = SessionData;
        sessionData.CommunityTargetSearchState = new CommunityTargetSearchState
        {
            Request = CloneRequest(),
            Filter = CloneFilter(),
            HasSearched = hasSearched || _allTargets.Count > 0,
            SortField = _sortField.ToString(),
            SortAscending = _sortAscending,
            CurrentPage = _currentPage,
            PageSize = _pageSize,
            OwnerUserNameText = _ownerUserNameText,
            MinUpvotesText = _minUpvotesText,
            MinCommentsText = _minCommentsText,
            MinAstroBinLinksText = _minAstroBinLinksText,
            MinMagnitudeText = _minMagnitudeText,
            MaxMagnitudeText = _maxMagnitudeText,
            MinSizeText = _minSizeText,
            MaxSizeText = _maxSizeText,
            RaMinText = FilterToText(_targetFilter.RaRange?.FirstOrDefault()),
            RaMaxText = FilterToText(_targetFilter.RaRange?.Skip(1).FirstOrDefault()),
            DecMinText = FilterToText(_targetFilter.DecRange?.FirstOrDefault()),
            DecMaxText = FilterToText(_targetFilter.DecRange?.Skip(1).FirstOrDefault()),
            CustomFilterText = _targetFilter.CommunityCustomFilterText,
            ScrollPosition = scrollPosition ?? SessionData.CommunityTargetSearchState?.ScrollPosition,
            LastUpdated = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Builds a new DTO instead of storing _communityRequest itself, so later edits on the page do
    /// not change the saved snapshot. The two DSO-related flags are written as false whatever the
    /// current request holds.
    /// </summary>
    private CommunityTargetSearchRequestDto CloneRequest()
    {
        return new CommunityTargetSearchRequestDto
        {
            SearchText = _communityRequest.SearchText,
            OwnerUserName = _communityRequest.OwnerUserName,
            Skip = _communityRequest.Skip,
            Take = _communityRequest.Take,
            MinUpvotes = _communityRequest.MinUpvotes,
            MinComments = _communityRequest.MinComments,
            MinAstroBinLinks = _communityRequest.MinAstroBinLinks,
            MosaicOnly = _communityRequest.MosaicOnly,
            OnlyOwnTargets = _communityRequest.OnlyOwnTargets,
            ExcludeOwnTargets = _communityRequest.ExcludeOwnTargets,
            FollowedCreatorsOnly = _communityRequest.FollowedCreatorsOnly,
            FollowedTargetsOnly = _communityRequest.FollowedTargetsOnly,
            ExcludeTargetsLikelyCoveredByDsoCatalog = false,
            OnlyTargetsWithoutDsoLink = false,
            OpenCollaborationOnly = _communityRequest.OpenCollaborationOnly,
            ActiveCollaborationProjectsOnly = _communityRequest.ActiveCollaborationProjectsOnly,
            GroupNearbyDuplicates = _communityRequest.GroupNearbyDuplicates,
            CustomCameraFilterText = _communityRequest.CustomCameraFilterText
        };
    }

    /// <summary>
    /// The list fields are copied with ToList, so the snapshot holds its own lists. These calls
    /// expect ObjectTypes, Catalogs and CameraFilters to be non-null, and ApplyStateFilter keeps
    /// them so by substituting empty lists. All Community* fields except the custom filter text are
    /// read from _communityRequest, so that request must be synced from the inputs before cloning.
    /// Constellations is always saved empty.
    /// </summary>
    private TargetSearchFilterDto CloneFilter()
    {
        return new TargetSearchFilterDto
        {
            SearchTerm = _targetFilter.SearchTerm,
            ObjectTypes = _targetFilter.ObjectTypes.ToList(),
            Catalogs = _targetFilter.Catalogs.ToList(),
            Constellations = [],
            CameraFilters = _targetFilter.CameraFilters.ToList(),
            MinMagnitude = _targetFilter.MinMagnitude,
            MaxMagnitude = _targetFilter.MaxMagnitude,
            IncludeUnknownMagnitude = _targetFilter.IncludeUnknownMagnitude,
            MinSize = _targetFilter.MinSize,
            MaxSize = _targetFilter.MaxSize,
            IncludeUnknownSize = _targetFilter.IncludeUnknownSize,
            RaRange = _targetFilter.RaRange?.ToArray(),
            DecRange = _targetFilter.DecRange?.ToArray(),
            CommunityOwnerUserName = _communityRequest.OwnerUserName,
            CommunityMinUpvotes = _communityRequest.MinUpvotes,
            CommunityMinComments = _communityRequest.MinComments,
            CommunityMinAstroBinLinks = _communityRequest.MinAstroBinLinks,
            CommunityMosaicOnly = _communityRequest.MosaicOnly,
            CommunityOnlyOwnTargets = _communityRequest.OnlyOwnTargets,
            CommunityExcludeOwnTargets = _communityRequest.ExcludeOwnTargets,
            CommunityFollowedUsersOnly = _communityRequest.FollowedCreatorsOnly,
            CommunityFollowedTargetsOnly = _communityRequest.FollowedTargetsOnly,
            CommunityExcludeTargetsLikelyCoveredByDsoCatalog = false,
            CommunityOnlyTargetsWithoutDsoLink = false,
            CommunityOpenCollaborationOnly = _communityRequest.OpenCollaborationOnly,
            CommunityActiveCollaborationProjectsOnly = _communityRequest.ActiveCollaborationProjectsOnly,
            CommunityGroupNearbyDuplicates = _communityRequest.GroupNearbyDuplicates,
            CommunityCustomFilterText = _targetFilter.CommunityCustomFilterText,
            CommunitySortField = _sortField.ToString(),
            CommunitySortAscending = _sortAscending,
            MinCommunityFocalLengthMm = _targetFilter.MinCommunityFocalLengthMm,
            MaxCommunityFocalLengthMm = _targetFilter.MaxCommunityFocalLengthMm,
            MinCommunityApertureMm = _targetFilter.MinCommunityApertureMm,
            MaxCommunityApertureMm = _targetFilter.MaxCommunityApertureMm,
            MinCommunityPixelSizeMicrons = _targetFilter.MinCommunityPixelSizeMicrons,
            MaxCommunityPixelSizeMicrons = _targetFilter.MaxCommunityPixelSizeMicrons,
            MinCommunityPixelScaleArcsecPerPixel = _targetFilter.MinCommunityPixelScaleArcsecPerPixel,
            MaxCommunityPixelScaleArcsecPerPixel = _targetFilter.MaxCommunityPixelScaleArcsecPerPixel,
            MinCommunityFovWidthArcmin = _targetFilter.MinCommunityFovWidthArcmin,
            MaxCommunityFovWidthArcmin = _targetFilter.MaxCommunityFovWidthArcmin,
            MinCommunitySkyPADegrees = _targetFilter.MinCommunitySkyPADegrees,
            MaxCommunitySkyPADegrees = _targetFilter.MaxCommunitySkyPADegrees,
            MinCommunityApproxLatitude = _targetFilter.MinCommunityApproxLatitude,
            MaxCommunityApproxLatitude = _targetFilter.MaxCommunityApproxLatitude,
            MinCommunityApproxLongitude = _targetFilter.MinCommunityApproxLongitude,
            MaxCommunityApproxLongitude = _targetFilter.MaxCommunityApproxLongitude
        };
    }

    /// <summary>
    /// Take falls back to 1000 when the stored value is zero or negative. For example, a saved Take
    /// of 0 restores as 1000. The DSO-related flags are forced to false, matching CloneRequest.
    /// </summary>
    private void ApplyStateRequest(CommunityTargetSearchRequestDto request)
    {
        _communityRequest.SearchText = request.SearchText;
        _communityRequest.OwnerUserName = request.OwnerUserName;
        _communityRequest.Skip = request.Skip;
        _communityRequest.Take = request.Take <= 0 ? 1000 : request.Take;
        _communityRequest.MinUpvotes = request.MinUpvotes;
        _communityRequest.MinComments = request.MinComments;
        _communityRequest.MinAstroBinLinks = request.MinAstroBinLinks;
        _communityRequest.MosaicOnly = request.MosaicOnly;
        _communityRequest.OnlyOwnTargets = request.OnlyOwnTargets;
        _communityRequest.ExcludeOwnTargets = request.ExcludeOwnTargets;
        _communityRequest.FollowedCreatorsOnly = request.FollowedCreatorsOnly;
        _communityRequest.FollowedTargetsOnly = request.FollowedTargetsOnly;
        _communityRequest.ExcludeTargetsLikelyCoveredByDsoCatalog = false;
        _communityRequest.OnlyTargetsWithoutDsoLink = false;
        _communityRequest.OpenCollaborationOnly = request.OpenCollaborationOnly;
        _communityRequest.ActiveCollaborationProjectsOnly = request.ActiveCollaborationProjectsOnly;
        _communityRequest.GroupNearbyDuplicates = request.GroupNearbyDuplicates;
        _communityRequest.CustomCameraFilterText = request.CustomCameraFilterText;
    }

    /// <summary>
    /// Writes into _targetFilter, _communityRequest and the input text fields at once, so one saved
    /// filter fully sets up the page. Missing lists become empty. A missing RA range becomes 0–24
    /// hours and a missing Dec range becomes -90 to 90 degrees. Missing latitude and longitude
    /// bounds widen to the full -90..90 and -180..180 ranges.
    /// </summary>
    private void ApplyStateFilter(TargetSearchFilterDto filter)
    {
        _targetFilter.SearchTerm = filter.SearchTerm;
        _targetFilter.ObjectTypes = filter.ObjectTypes?.ToList() ?? [];
        _targetFilter.Catalogs = filter.Catalogs?.ToList() ?? [];
        _targetFilter.Constellations = [];
        _targetFilter.CameraFilters = filter.CameraFilters?.ToList() ?? [];
        _targetFilter.MinMagnitude = filter.MinMagnitude;
        _targetFilter.MaxMagnitude = filter.MaxMagnitude;
        _targetFilter.IncludeUnknownMagnitude = filter.IncludeUnknownMagnitude;
        _targetFilter.MinSize = filter.MinSize;
        _targetFilter.MaxSize = filter.MaxSize;
        _targetFilter.IncludeUnknownSize = filter.IncludeUnknownSize;
        _targetFilter.RaRange = filter.RaRange?.ToArray() ?? [0, 24];
        _targetFilter.DecRange = filter.DecRange?.ToArray() ?? [-90, 90];
        _targetFilter.CommunityCustomFilterText = filter.CommunityCustomFilterText;
        _targetFilter.MinCommunityFocalLengthMm = filter.MinCommunityFocalLengthMm;
        _targetFilter.MaxCommunityFocalLengthMm = filter.MaxCommunityFocalLengthMm;
        _targetFilter.MinCommunityApertureMm = filter.MinCommunityApertureMm;
        _targetFilter.MaxCommunityApertureMm = filter.MaxCommunityApertureMm;
        _targetFilter.MinCommunityPixelSizeMicrons = filter.MinCommunityPixelSizeMicrons;
        _targetFilter.MaxCommunityPixelSizeMicrons = filter.MaxCommunityPixelSizeMicrons;
        _targetFilter.MinCommunityPixelScaleArcsecPerPixel = filter.MinCommunityPixelScaleArcsecPerPixel;
        _targetFilter.MaxCommunityPixelScaleArcsecPerPixel = filter.MaxCommunityPixelScaleArcsecPerPixel;
        _targetFilter.MinCommunityFovWidthArcmin = filter.MinCommunityFovWidthArcmin;
        _targetFilter.MaxCommunityFovWidthArcmin = filter.MaxCommunityFovWidthArcmin;
        _targetFilter.MinCommunitySkyPADegrees = filter.MinCommunitySkyPADegrees;
        _targetFilter.MaxCommunitySkyPADegrees = filter.MaxCommunitySkyPADegrees;
        _targetFilter.MinCommunityApproxLatitude = filter.MinCommunityApproxLatitude ?? -90d;
        _targetFilter.MaxCommunityApproxLatitude = filter.MaxCommunityApproxLatitude ?? 90d;
        _targetFilter.MinCommunityApproxLongitude = filter.MinCommunityApproxLongitude ?? -180d;
        _targetFilter.MaxCommunityApproxLongitude = filter.MaxCommunityApproxLongitude ?? 180d;
        // The filter's community fields override whatever ApplyStateRequest set. This is why
        // RestoreState applies the request before the filter.
        _communityRequest.OwnerUserName = filter.CommunityOwnerUserName;
        _communityRequest.MinUpvotes = filter.CommunityMinUpvotes;
        _communityRequest.MinComments = filter.CommunityMinComments;
        _communityRequest.MinAstroBinLinks = filter.CommunityMinAstroBinLinks;
        _communityRequest.MosaicOnly = filter.CommunityMosaicOnly;
        _communityRequest.OnlyOwnTargets = filter.CommunityOnlyOwnTargets;
        _communityRequest.ExcludeOwnTargets = filter.CommunityExcludeOwnTargets;
        _communityRequest.FollowedCreatorsOnly = filter.CommunityFollowedUsersOnly;
        _communityRequest.FollowedTargetsOnly = filter.CommunityFollowedTargetsOnly;
        _communityRequest.ExcludeTargetsLikelyCoveredByDsoCatalog = false;
        _communityRequest.OnlyTargetsWithoutDsoLink = false;
        _communityRequest.OpenCollaborationOnly = filter.CommunityOpenCollaborationOnly;
        _communityRequest.ActiveCollaborationProjectsOnly = filter.CommunityActiveCollaborationProjectsOnly;
        _communityRequest.GroupNearbyDuplicates = filter.CommunityGroupNearbyDuplicates;
        // Numeric text boxes are filled from the nullable values. A null value leaves the box null
        // rather than "0".
        _ownerUserNameText = filter.CommunityOwnerUserName;
        _minUpvotesText = filter.CommunityMinUpvotes?.ToString();
        _minCommentsText = filter.CommunityMinComments?.ToString();
        _minAstroBinLinksText = filter.CommunityMinAstroBinLinks?.ToString();
        // Sort field and direction change only when the filter carries a parsable name or a value.
        // Otherwise the current sort stays in place.
        if (Enum.TryParse<CommunityTargetSortField>(filter.CommunitySortField, out var sortField))
        {
            _sortField = sortField;
        }

        if (filter.CommunitySortAscending.HasValue)
        {
            _sortAscending = filter.CommunitySortAscending.Value;
        }

        SyncCoordinateRangeTextsFromFilter();
    }

    /// <summary>
    /// Never throws. A null result or any exception leaves an empty list, and a failure also sets
    /// the page error message.
    /// </summary>
    private async Task LoadSavedFiltersAsync()
    {
        try
        {
            var filters = await FilterService.GetSavedFiltersAsync(QuickFilterType.CommunityTargets);
            _savedFilters = filters ?? [];
        }
        catch (Exception ex)
        {
            _savedFilters = [];
            _error = $"Quick filters could not be loaded: {ex.Message}";
        }
    }

    /// <summary>
    /// Inputs are pushed into the request and filter first, so CloneFilter captures what the user
    /// has typed and not the last searched values. The list is reloaded only after a successful
    /// create. On failure, only _error is set.
    /// </summary>
    private async Task OnSaveQuickFilterAsync(string filterName)
    {
        try
        {
            SyncCommunityRequestFromInputs();
            SyncTargetFilterFromInputs();
            var createFilter = new CreateSavedFilterDto
            {
                Name = filterName.Trim(),
                Filter = CloneFilter(),
                FilterType = QuickFilterType.CommunityTargets
            };

            await FilterService.CreateSavedFilterAsync(createFilter);
            await LoadSavedFiltersAsync();
        }
        catch (Exception ex)
        {
            _error = $"Quick filter could not be saved: {ex.Message}";
        }
    }

    /// <summary>
    /// The saved filter may arrive as a raw JsonElement or as an already typed DTO, and both are
    /// handled. Any other shape leaves filter null and reports that it could not be read, without
    /// changing the page.
    /// </summary>
    private async Task OnApplyQuickFilterAsync(SavedFilterDto savedFilter)
    {
        try
        {
            // Case-insensitive camel-case options let the JSON's property names map onto the DTO's
            // properties.
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            };

            TargetSearchFilterDto filter = null;
            if (savedFilter.Filter is JsonElement jsonElement)
            {
                filter = JsonSerializer.Deserialize<TargetSearchFilterDto>(jsonElement.GetRawText(), options);
            }
            else if (savedFilter.Filter is TargetSearchFilterDto dtoFilter)
            {
                filter = dtoFilter.DeepCopy();
            }

            if (filter is null)
            {
                _error = $"Quick filter '{savedFilter.Name}' could not be read.";
                return;
            }

            ApplyStateFilter(filter);
            // Going back to the first page is needed because the new filter changes the result
            // set, and the old page number could fall past its end.
            _currentPage = 1;
            // State is persisted before searching, so the session holds the applied filter even if
            // the search fails.
            PersistState();
            await SearchAsync();
        }
        catch (Exception ex)
        {
            _error = $"Quick filter '{savedFilter.Name}' could not be applied: {ex.Message}";
        }
    }

    /// <summary>
    /// Reloads the list after deleting so the removed entry disappears. If the delete throws, the
    /// list is left untouched and only the error is set.
    /// </summary>
    private async Task OnDeleteQuickFilterAsync(Guid filterId)
    {
        try
        {
            await FilterService.DeleteSavedFilterAsync(filterId);
            await LoadSavedFiltersAsync();
        }
        catch (Exception ex)
        {
            _error = $"Quick filter could not be deleted: {ex.Message}";
        }
    }

    /// <summary>
    /// Formats with at most two decimals and no trailing zeros, using the current culture. For
    /// example, 3.14159 gives "3.14", 5 gives "5" and null gives an empty string.
    /// </summary>
    private static string FilterToText(double? value) => value?.ToString("0.##") ?? string.Empty;

    /// <summary>
    /// Divides by 60 because one degree has 60 arcminutes. For example, 90 gives 1.5 and null stays
    /// null.
    /// </summary>
    private static double? ArcminutesToDegrees(double? arcminutes) => arcminutes is null ? null : arcminutes.Value / 60d;

    /// <summary>
    /// Inverse of ArcminutesToDegrees. For example, 1.5 gives 90.
    /// </summary>
    private static double? DegreesToArcminutes(double? degrees) => degrees is null ? null : degrees.Value * 60d;

    /// <summary>
    /// The degree sign is attached directly and other units get a space. Bounds within 0.001 of
    /// each other collapse to one value: (10, 10.0005, "mm") gives "10 mm", while (10, 20, "°")
    /// gives "10-20°". A single bound shows that bound alone, and no bound gives "-".
    /// </summary>
    private static string FormatRange(double? min, double? max, string unit)
    {
        var unitPrefix = unit == "°" ? string.Empty : " ";

        if (min.HasValue && max.HasValue)
        {
            return Math.Abs(min.Value - max.Value) < 0.001
                ? $"{min.Value:0.##}{unitPrefix}{unit}"
                : $"{min.Value:0.##}-{max.Value:0.##}{unitPrefix}{unit}";
        }

        if (max.HasValue)
        {
            return $"{max.Value:0.##}{unitPrefix}{unit}";
        }

        if (min.HasValue)
        {
            return $"{min.Value:0.##}{unitPrefix}{unit}";
        }

        return "-";
    }

    /// <summary>
    /// The format is held in session data, so changing it affects every RA and Dec rendered through
    /// the two formatters below.
    /// </summary>
    private void ToggleCoordinateFormat()
    {
        SessionData.ToggleFormat();
    }

    /// <summary>
    /// A clipboard failure is shown as a danger toast carrying the exception message instead of
    /// being rethrown.
    /// </summary>
    private async Task CopyCoordinateAsync(string value, string label)
    {
        try
        {
            await ClipboardService.SetTextAsync(value);
            NotificationService.ShowToast(EToastType.Success, $"{label} copied to clipboard.", $"Copy {label}", 5000);
        }
        catch (Exception ex)
        {
            NotificationService.ShowToast(EToastType.Danger, ex.Message, $"Copy {label}", 5000);
        }
    }

    /// <summary>
    /// Right ascension arrives in hours and is multiplied by 15 because 24 hours span 360 degrees.
    /// For example, 2.5 h becomes 37.5 before formatting.
    /// </summary>
    private string FormatCommunityTargetRa(double rightAscensionHours)
    {
        return CoordinateHelper.FormatRa(rightAscensionHours * 15, SessionData.CurrentCoordinateFormat);
    }

    private string FormatCommunityTargetDec(double declinationDegrees)
    {
        return CoordinateHelper.FormatDec(declinationDegrees, SessionData.CurrentCoordinateFormat);
    }

    /// <summary>
    /// Zero or negative totals give "0h" when zeroAsHours is set, otherwise "n/a". Hours and
    /// minutes are truncated, not rounded: 5430 s gives "1h 30m" and 150 s gives "2m". Only totals
    /// under a minute round the seconds, so 42.6 s gives "43s".
    /// </summary>
    private static string FormatExposureTotal(double totalSeconds, bool zeroAsHours = false)
    {
        if (totalSeconds <= 0)
        {
            return zeroAsHours ? "0h" : "n/a";
        }

        var time = TimeSpan.FromSeconds(totalSeconds);
        if (time.TotalHours >= 1)
        {
            return $"{(int)time.TotalHours}h {time.Minutes}m";
        }

        if (time.TotalMinutes >= 1)
        {
            return $"{(int)time.TotalMinutes}m";
        }

        return $"{Math.Round(totalSeconds):0}s";
    }

    /// <summary>
    /// With no planned time, a positive current time shows as, for example, "1h 0m / n/a", and a
    /// zero current time shows just "n/a". Otherwise the current part uses zeroAsHours, so nothing
    /// captured against 7200 s planned reads "0h / 2h 0m".
    /// </summary>
    private static string FormatExposureProgress(double currentSeconds, double plannedSeconds)
    {
        if (plannedSeconds <= 0)
        {
            return currentSeconds > 0 ? $"{FormatExposureTotal(currentSeconds, true)} / n/a" : "n/a";
        }

        return $"{FormatExposureTotal(currentSeconds, true)} / {FormatExposureTotal(plannedSeconds)}";
    }
}
