/*
 * Supplies the deep-sky object detail view with two things: the user's saved bookmarks and targets
 * that lie near the current object, and the observatory, date and equipment context used for
 * imaging calculations. Nearby references come from two service calls started together. Each item
 * is filtered by its great-circle distance to the current object and merged into one list sorted
 * by distance. The observatory, date and equipment handlers write to the shared SessionData and
 * reset state. Unless imaging load is manual and not yet requested, they then start
 * LoadImagingPossibilities in the background without awaiting it. Equipment and filter lookups are
 * recomputed from SessionData on every call rather than cached.
 */
using Blazor.Model.SessionData;
using Shared.Model.DTO.ATarget;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.DropDowns;
using Shared.Model.DTO.DSO;

namespace Blazor.UI.RCL.Components.DeepSkyObjects;

public partial class DeepSkyObjectDetailCore : ApplicationComponentBase
{
    /// <summary>
    /// Rebuilds nearbyUserReferences for the current object, or does nothing when bookmarks are
    /// unavailable or no object is loaded.
    /// </summary>
    private async Task LoadNearbyUserReferences()
    {
        if (!CanUseDetailBookmarks || deepSkyObject is null)
        {
            return;
        }

        try
        {
            // The list is cleared and the loading flag raised with a render before the fetch, so
            // stale entries from a previous object are not shown while loading.
            isLoadingNearbyUserReferences = true;
            nearbyUserReferences = new List<NearbyUserReferenceInfo>();
            showAllNearbyUserReferences = false;
            await InvokeAsync(StateHasChanged);

            // Both requests are started before awaiting, so they run concurrently; reading Result
            // afterwards does not block because WhenAll has completed.
            var bookmarkTask = TargetListItemService.GetAllUserTargetListItemsAsync();
            var targetTask = TargetService.GetAllTargetsAsync();
            await Task.WhenAll(bookmarkTask, targetTask);

            var currentRaDegrees = deepSkyObject.RightAscension;
            var currentDecDegrees = deepSkyObject.Declination;

            // Radius in degrees: items farther than this from the current object are skipped, so
            // for example an item 4.9° away is kept and one 5.1° away is dropped.
            const double sacCenterAndJ2000SacTolerance = 5;
            var combinedNearbyReferences = new List<NearbyUserReferenceInfo>();

            foreach (var item in bookmarkTask.Result.Where(HasValidCoordinates))
            {
                // Item right ascension is converted from hours to degrees (15° per hour), while
                // the current object's coordinates are passed on unchanged.
                var raDegrees = item.RightAscension * 15d;
                var decDegrees = item.Declination;
                var angularDistance =
                    CalculateAngularDistanceDegrees(
                        currentRaDegrees,
                        currentDecDegrees,
                        raDegrees,
                        decDegrees);

                if (angularDistance > sacCenterAndJ2000SacTolerance)
                {
                    continue;
                }

                // Bookmarks are marked as not scheduled and carry their list id, so the UI can
                // link back to the list they belong to.
                combinedNearbyReferences.Add(
                    new NearbyUserReferenceInfo
                    {
                        Id = item.Id,
                        Name = item.Name,
                        BadgeText = "Bookmark",
                        BadgeCssClass =
                            "inline-flex items-center text-[10px] font-medium uppercase " +
                            "tracking-[0.12em] text-slate-500 dark:text-slate-400",
                        SecondaryText =
                            string.IsNullOrWhiteSpace(item.TargetListName)
                                ? "Bookmark"
                                : $"Bookmark list: {item.TargetListName}",
                        DistanceDegrees = angularDistance,
                        IsScheduledTarget = false,
                        TargetListId = item.TargetListId,
                        DeepSkyObjectId = item.DeepSkyObject?.Id,
                        RightAscensionDegrees = raDegrees,
                        DeclinationDegrees = decDegrees
                    });
            }

            foreach (var item in targetTask.Result.Where(HasValidCoordinates))
            {
                var raDegrees = item.RightAscension * 15d;
                var decDegrees = item.Declination;
                var angularDistance =
                    CalculateAngularDistanceDegrees(
                        currentRaDegrees,
                        currentDecDegrees,
                        raDegrees,
                        decDegrees);

                if (angularDistance > sacCenterAndJ2000SacTolerance)
                {
                    continue;
                }

                // Saved targets are flagged as scheduled and have no TargetListId, unlike
                // bookmarks.
                combinedNearbyReferences.Add(
                    new NearbyUserReferenceInfo
                    {
                        Id = item.Id,
                        Name = item.Name,
                        BadgeText = "Target",
                        BadgeCssClass =
                            "inline-flex items-center text-[10px] font-medium uppercase " +
                            "tracking-[0.12em] text-slate-500 dark:text-slate-400",
                        SecondaryText =
                            string.IsNullOrWhiteSpace(item.Type?.Name)
                                ? "Saved target"
                                : $"Saved target: {item.Type.Name}",
                        DistanceDegrees = angularDistance,
                        IsScheduledTarget = true,
                        DeepSkyObjectId = item.DeepSkyObject?.Id,
                        RightAscensionDegrees = raDegrees,
                        DeclinationDegrees = decDegrees
                    });
            }

            // Ties on distance, for example a bookmark and a target for the same object, are
            // ordered by name so the output order is stable.
            nearbyUserReferences = combinedNearbyReferences
                .OrderBy(static item => item.DistanceDegrees)
                .ThenBy(static item => item.Name)
                .ToList();
        }
        catch (Exception ex)
        {
            // Any failure in either fetch or in the loops is logged, and the result becomes an
            // empty list rather than a partial one.
            Logger.LogError(
                ex,
                "Error loading nearby user references for DSO {DsoId}",
                deepSkyObject.Id);
            nearbyUserReferences = new List<NearbyUserReferenceInfo>();
        }
        finally
        {
            // Runs on success and on failure, so the loading indicator is always cleared and a
            // final render is requested.
            isLoadingNearbyUserReferences = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Right ascension is expected in hours (0 to 24) and declination in degrees (-90 to 90). The
    /// exact pair (0, 0) is also rejected.
    /// </summary>
    private static bool HasValidCoordinates(TargetListItemDto item) =>
        item.RightAscension >= 0 &&
        item.RightAscension <= 24 &&
        item.Declination >= -90 &&
        item.Declination <= 90 &&
        !(item.RightAscension == 0 && item.Declination == 0);

    /// <summary>
    /// Applies the same checks as the bookmark overload, for saved targets.
    /// </summary>
    private static bool HasValidCoordinates(TargetDto item) =>
        item.RightAscension >= 0 &&
        item.RightAscension <= 24 &&
        item.Declination >= -90 &&
        item.Declination <= 90 &&
        !(item.RightAscension == 0 && item.Declination == 0);

    /// <summary>
    /// Returns the great-circle separation in degrees using the spherical law of cosines. For two
    /// points on the equator at RA 10° and 13°, cosine = cos(3°), so the result is 3°.
    /// </summary>
    private static double CalculateAngularDistanceDegrees(
        double ra1Degrees,
        double dec1Degrees,
        double ra2Degrees,
        double dec2Degrees)
    {
        var ra1 = DegreesToRadians(ra1Degrees);
        var dec1 = DegreesToRadians(dec1Degrees);
        var ra2 = DegreesToRadians(ra2Degrees);
        var dec2 = DegreesToRadians(dec2Degrees);

        var cosine =
            (Math.Sin(dec1) * Math.Sin(dec2)) +
            (Math.Cos(dec1) * Math.Cos(dec2) * Math.Cos(ra1 - ra2));

        // Rounding can push the cosine slightly past ±1 for nearly identical or opposite points,
        // and Acos would then return NaN. Clamping avoids that.
        return RadiansToDegrees(Math.Acos(Math.Clamp(cosine, -1d, 1d)));
    }

    private static double DegreesToRadians(double degrees) =>
        degrees * Math.PI / 180.0;

    private static double RadiansToDegrees(double radians) =>
        radians * 180.0 / Math.PI;

    private DateTime GetSelectedAstronomicalDate()
    {
        // Falls back to the local current date when no astronomical data has been loaded into the
        // session yet.
        return SessionData.CurrentAstronomicalData?.Date ?? DateTime.Today;
    }

    /// <summary>
    /// Ignores events that carry no observatory, so clearing the dropdown leaves the current
    /// selection in place.
    /// </summary>
    private async Task OnDetailObservatorySelected(
        SelectEventArgs<ObservatoryDto> args)
    {
        var observatory = args.ItemData;
        if (observatory is null)
        {
            return;
        }

        // The selected observatory and its elevation are written to the shared session so that
        // other components see them, and the choice is persisted for later sessions.
        SessionData.SelectedObservatory = observatory;
        SessionData.ObservatorySiteElevationMeters =
            observatory.SiteElevationMeters;

        await SessionData.ConfigUserService.SaveLastSelectedObservatoryAsync(
            observatory.Id);
        await InvokeAsync(StateHasChanged);

        if (!UseManualImagingLoad || _imagingLoadRequested)
        {
            // Started without awaiting so the handler returns quickly; LoadImagingPossibilities
            // runs separately and handles its own rendering.
            _ = Task.Run(async () =>
            {
                await LoadImagingPossibilities();
            });
        }
    }

    private async Task OnDetailDateSelected(
        ChangedEventArgs<DateTime> args)
    {
        // Re-selecting the same date returns early, skipping the data reloads and the imaging
        // reset below.
        if (SessionData.ConfigUserService.DateOfObservering == args.Value)
        {
            return;
        }

        SessionData.ConfigUserService.DateOfObservering = args.Value;
        // Astronomical data is fetched before the night start, after DateOfObservering has been
        // updated, so both reflect the new date.
        SessionData.CurrentAstronomicalData =
            await SessionData.ConfigUserService.GetAstronomicalDataForDate();
        SessionData.AstroNightStart =
            await SessionData.ConfigUserService.GetAstroNightStart();
        // Marks the month view for rebuild and clears the previous date's imaging results before
        // any reload is started.
        IsMonthInitialized = false;
        SetMonthRangeRequested();
        ResetImagingPossibilitiesState();

        await InvokeAsync(StateHasChanged);
        if (!UseManualImagingLoad || _imagingLoadRequested)
        {
            _ = Task.Run(async () =>
            {
                await LoadImagingPossibilities();
            });
        }
    }

    private async Task OnDetailEquipmentSelected(
        ChangeEventArgs<Guid?, EquipmentDto> args)
    {
        // A null argument or value clears the equipment selection; imaging state is reset because
        // it depended on the previous equipment.
        _selectedObservatoryEquipmentId = args?.Value;
        ResetImagingPossibilitiesState();

        if (!UseManualImagingLoad || _imagingLoadRequested)
        {
            _ = Task.Run(async () =>
            {
                await LoadImagingPossibilities();
            });
        }

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Prefers equipment assigned to the selected observatory. If it has none, falls back to all
    /// session equipment. Both are sorted by name, and the result is an empty list when neither
    /// source exists.
    /// </summary>
    private List<EquipmentDto> GetAvailableEquipmentForSelectedObservatory()
    {
        var observatoryAssigned =
            SessionData.SelectedObservatory?.AssignedEquipment?
                .Where(e => e is not null)
                .OrderBy(e => e.NameOfEquipment)
                .ToList();
        if (observatoryAssigned is not null && observatoryAssigned.Any())
        {
            return observatoryAssigned;
        }

        return SessionData.Equipments?
            .Where(e => e is not null)
            .OrderBy(e => e.NameOfEquipment)
            .ToList()
            ?? new List<EquipmentDto>();
    }

    /// <summary>
    /// Keeps the selected equipment id valid for the current observatory. It is cleared when
    /// nothing is available, and reset to the first item by name when it is unset or not in the
    /// list.
    /// </summary>
    private void SyncSelectedEquipmentContext()
    {
        var available = GetAvailableEquipmentForSelectedObservatory();
        if (!available.Any())
        {
            _selectedObservatoryEquipmentId = null;
            return;
        }

        if (_selectedObservatoryEquipmentId is null ||
            !available.Any(e => e.Id == _selectedObservatoryEquipmentId.Value))
        {
            _selectedObservatoryEquipmentId = available.First().Id;
        }
    }

    private EquipmentDto? GetSelectedObservatoryEquipment()
    {
        if (_selectedObservatoryEquipmentId is null)
        {
            return null;
        }

        // Resolves against the current available list, so an id that belonged to another
        // observatory's equipment yields null.
        return GetAvailableEquipmentForSelectedObservatory()
            .FirstOrDefault(e => e.Id == _selectedObservatoryEquipmentId.Value);
    }

    /// <summary>
    /// Explicit filter assignments take priority: those with a name or a standard filter, in their
    /// SortOrder. Otherwise the plain Filters list is converted to assignments with an empty id and
    /// sort order by position after de-duplication. Otherwise the result is empty.
    /// </summary>
    private List<EquipmentFilterAssignmentDto> GetSelectedEquipmentAssignments()
    {
        var equipment = GetSelectedObservatoryEquipment();
        if (equipment?.AssignedFilters?.Any() == true)
        {
            return equipment.AssignedFilters
                .Where(a => a is not null &&
                    (!string.IsNullOrWhiteSpace(a.FilterName) ||
                     a.StandardFilter is not null))
                .OrderBy(a => a.SortOrder)
                .ToList();
        }

        if (equipment?.Filters?.Any() == true)
        {
            return equipment.Filters
                .Distinct()
                .Select((filter, index) => new EquipmentFilterAssignmentDto
                {
                    Id = Guid.Empty,
                    StandardFilter = filter,
                    FilterName = filter.ToString(),
                    SortOrder = index
                })
                .ToList();
        }

        return new List<EquipmentFilterAssignmentDto>();
    }

    private IEnumerable<string> GetSelectedEquipmentFilterNames()
    {
        // Display names are de-duplicated without regard to case and sorted, so "Ha" and "HA"
        // appear once.
        var assignments = GetSelectedEquipmentAssignments();
        if (!assignments.Any())
        {
            return Enumerable.Empty<string>();
        }

        return assignments
            .Select(GetEquipmentFilterDisplayName)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(name => name)
            .ToList()!;
    }

    /// <summary>
    /// Lists display names of the selected equipment's filters that have no resolvable moon
    /// avoidance profile, de-duplicated without regard to case and sorted.
    /// </summary>
    private IEnumerable<string> GetSelectedEquipmentMissingMoonAvoidanceFilters()
    {
        return GetSelectedEquipmentAssignments()
            .Where(assignment =>
                !TryResolveMoonAvoidanceProfile(
                    assignment,
                    out _))
            .Select(GetEquipmentFilterDisplayName)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(name => name)
            .ToList()!;
    }

    /// <summary>
    /// Maps display names to resolved profiles, dropping unresolved or null ones. When two
    /// assignments share a name ignoring case, the later one wins.
    /// </summary>
    private Dictionary<string, MoonAvoidanceProfileDto?> GetSelectedEquipmentMappedMoonProfiles()
    {
        var assignments = GetSelectedEquipmentAssignments();
        var result = new Dictionary<string, MoonAvoidanceProfileDto?>(
            StringComparer.OrdinalIgnoreCase);

        foreach (var assignment in assignments)
        {
            if (TryResolveMoonAvoidanceProfile(
                    assignment,
                    out MoonAvoidanceProfileDto? profile) &&
                profile is not null)
            {
                result[GetEquipmentFilterDisplayName(assignment)] = profile;
            }
        }

        // If no assignment resolved, falls back to the session-wide filter profiles keyed by the
        // key's string form, keeping only entries that have a profile.
        return result.Any()
            ? result
            : SessionData.FilterMoonAvoidanceProfiles?
                .Where(kvp => kvp.Value?.MoonAvoidanceProfile is not null)
                .ToDictionary(
                    kvp => kvp.Key.ToString(),
                    kvp => kvp.Value.MoonAvoidanceProfile,
                    StringComparer.OrdinalIgnoreCase)
                ?? new Dictionary<string, MoonAvoidanceProfileDto?>(
                    StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Unlike the mapped variant, unresolved filters stay in the map with a null profile, so
    /// callers can show them as unassigned.
    /// </summary>
    private Dictionary<string, MoonAvoidanceProfileDto?> GetSelectedEquipmentMoonProfilesIncludingUnmapped()
    {
        var assignments = GetSelectedEquipmentAssignments();
        var result = new Dictionary<string, MoonAvoidanceProfileDto?>(
            StringComparer.OrdinalIgnoreCase);

        foreach (var assignment in assignments)
        {
            result[GetEquipmentFilterDisplayName(assignment)] =
                TryResolveMoonAvoidanceProfile(
                    assignment,
                    out MoonAvoidanceProfileDto? profile)
                    ? profile
                    : null;
        }

        // The fallback here also keeps session entries whose profile is null, matching the
        // include-unmapped behaviour above.
        return result.Any()
            ? result
            : SessionData.FilterMoonAvoidanceProfiles?
                .ToDictionary(
                    kvp => kvp.Key.ToString(),
                    kvp => kvp.Value?.MoonAvoidanceProfile,
                    StringComparer.OrdinalIgnoreCase)
                ?? new Dictionary<string, MoonAvoidanceProfileDto?>(
                    StringComparer.OrdinalIgnoreCase);
    }
}
