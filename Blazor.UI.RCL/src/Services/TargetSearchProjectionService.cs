/*
 * Narrows a list of target items by a search filter and turns items into sorted search results.
 * FilterTargetsStatic chains one lazy Where clause for each criterion that is set, so an item must
 * pass every active criterion, and builds the list once at the end. ProjectTargetsStatic copies
 * each item field by field into a TargetSearchResult and orders the sequence through ApplySorting.
 * Catalog membership is decided from the identifier's text prefix by MatchesCatalogFilter and
 * IdentifierMatchesCatalog. Filtering keeps the input order; only projection sorts.
 */
using Blazor.Model.ViewModel;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Services;

public static class TargetSearchProjectionService
{
    /// <summary>
    /// A null or empty list gives a new empty list, and a null filter gives a new list holding the
    /// same items. Criteria are combined with AND, but within a set-valued criterion such as ids or
    /// catalogs one match is enough.
    /// </summary>
    public static List<TargetListItemDto> FilterTargetsStatic(
        List<TargetListItemDto> targets,
        TargetSearchFilterDto? searchFilter)
    {
        if (targets == null || targets.Count == 0)
        {
            return new List<TargetListItemDto>();
        }

        if (searchFilter == null)
        {
            return targets.ToList();
        }

        IEnumerable<TargetListItemDto> results = targets;

        if (!string.IsNullOrWhiteSpace(searchFilter.SearchTerm))
        {
            // The comparisons use OrdinalIgnoreCase, so the case of the term never matters. A null
            // Name, Description or identifier counts as no match rather than throwing.
            string searchLower = searchFilter.SearchTerm.ToLowerInvariant();
            results = results.Where(item =>
                (item.Name?.Contains(searchLower, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (item.Description?.Contains(searchLower, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (item.DeepSkyObject?.Identifier?.Contains(searchLower, StringComparison.OrdinalIgnoreCase) ?? false));
        }

        // `?.Any() == true` treats a null or empty collection as no criterion, so an empty
        // selection does not filter everything out. The HashSet gives a constant-time lookup for
        // each item.
        if (searchFilter.TargetListIds?.Any() == true)
        {
            HashSet<Guid> targetListIds = searchFilter.TargetListIds.ToHashSet();
            results = results.Where(item => targetListIds.Contains(item.TargetListId));
        }

        if (searchFilter.ObservatoryIds?.Any() == true)
        {
            HashSet<Guid> observatoryIds = searchFilter.ObservatoryIds.ToHashSet();
            // When this criterion is active, an item whose ObservatoryIds is null is excluded.
            results = results.Where(item => item.ObservatoryIds?.Any(id => observatoryIds.Contains(id)) == true);
        }

        if (searchFilter.EquipmentIds?.Any() == true)
        {
            HashSet<Guid> equipmentIds = searchFilter.EquipmentIds.ToHashSet();
            results = results.Where(item => item.EquipmentIds?.Any(id => equipmentIds.Contains(id)) == true);
        }

        if (searchFilter.MinPriority.HasValue)
        {
            // The lambda reads searchFilter when ToList enumerates at the end of the method, not
            // here. Bounds are inclusive: MinPriority 2 with MaxPriority 4 keeps priorities 2, 3
            // and 4.
            results = results.Where(item => item.Priority >= searchFilter.MinPriority.Value);
        }

        if (searchFilter.MaxPriority.HasValue)
        {
            results = results.Where(item => item.Priority <= searchFilter.MaxPriority.Value);
        }

        if (searchFilter.ObjectTypes?.Any() == true)
        {
            // Object types are compared case-insensitively, so "galaxy" selects "Galaxy". Items
            // with a blank ObjectType never match.
            HashSet<string> objectTypes = searchFilter.ObjectTypes.ToHashSet(StringComparer.OrdinalIgnoreCase);
            results = results.Where(item =>
                !string.IsNullOrWhiteSpace(item.ObjectType) &&
                objectTypes.Contains(item.ObjectType!));
        }

        if (searchFilter.Catalogs?.Any() == true)
        {
            HashSet<string> catalogs = searchFilter.Catalogs.ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Matching is by identifier prefix, not by an explicit catalog field.
            results = results.Where(item => MatchesCatalogFilter(item, catalogs));
        }

        if (searchFilter.Constellations?.Any() == true)
        {
            HashSet<string> constellations = searchFilter.Constellations.ToHashSet(StringComparer.OrdinalIgnoreCase);
            results = results.Where(item =>
                !string.IsNullOrWhiteSpace(item.DeepSkyObject?.Constellation) &&
                constellations.Contains(item.DeepSkyObject!.Constellation!));
        }

        if (searchFilter.CameraFilters?.Any() == true)
        {
            HashSet<ECameraFilter> cameraFilters = searchFilter.CameraFilters.ToHashSet();
            results = results.Where(item =>
                item.RelevantFilters?.Any(filter => cameraFilters.Contains(filter)) == true);
        }

        if (searchFilter.MinMagnitude.HasValue)
        {
            results = results.Where(item =>
            {
                // An item without MagnitudeV is kept only when IncludeUnknownMagnitude is set. The
                // same flag guards both bounds, so an unknown item passes both or fails both.
                if (!item.MagnitudeV.HasValue)
                {
                    return searchFilter.IncludeUnknownMagnitude;
                }

                return item.MagnitudeV.Value >= searchFilter.MinMagnitude.Value;
            });
        }

        if (searchFilter.MaxMagnitude.HasValue)
        {
            results = results.Where(item =>
            {
                if (!item.MagnitudeV.HasValue)
                {
                    return searchFilter.IncludeUnknownMagnitude;
                }

                return item.MagnitudeV.Value <= searchFilter.MaxMagnitude.Value;
            });
        }

        if (searchFilter.MinSize.HasValue)
        {
            // Size is tested against the larger dimension SizeMaxArcmin only, and unknown sizes
            // follow IncludeUnknownSize.
            results = results.Where(item =>
            {
                if (!item.SizeMaxArcmin.HasValue)
                {
                    return searchFilter.IncludeUnknownSize;
                }

                return item.SizeMaxArcmin.Value >= searchFilter.MinSize.Value;
            });
        }

        if (searchFilter.MaxSize.HasValue)
        {
            results = results.Where(item =>
            {
                if (!item.SizeMaxArcmin.HasValue)
                {
                    return searchFilter.IncludeUnknownSize;
                }

                return item.SizeMaxArcmin.Value <= searchFilter.MaxSize.Value;
            });
        }

        // The range applies only when the array has exactly two elements, read as [lower, upper]
        // and inclusive. A range whose first value exceeds its second matches no item.
        if (searchFilter.RaRange?.Length == 2)
        {
            double minRa = searchFilter.RaRange[0];
            double maxRa = searchFilter.RaRange[1];
            results = results.Where(item => item.RightAscension >= minRa && item.RightAscension <= maxRa);
        }

        if (searchFilter.DecRange?.Length == 2)
        {
            double minDec = searchFilter.DecRange[0];
            double maxDec = searchFilter.DecRange[1];
            results = results.Where(item => item.Declination >= minDec && item.Declination <= maxDec);
        }

        return results.ToList();
    }

    /// <summary>
    /// A null or empty list gives an empty result. A null Name or TargetListName becomes an empty
    /// string and a null PA becomes 0. Other fields, including collections and DeepSkyObject, are
    /// assigned by reference.
    /// </summary>
    public static List<TargetSearchResult> ProjectTargetsStatic(
        List<TargetListItemDto> targets,
        TargetSortField sortField,
        bool sortAscending)
    {
        if (targets == null || targets.Count == 0)
        {
            return new List<TargetSearchResult>();
        }

        IEnumerable<TargetSearchResult> projected = targets.Select(item => new TargetSearchResult
        {
            Id = item.Id,
            Name = item.Name ?? string.Empty,
            Description = item.Description,
            ObjectType = item.ObjectType,
            TargetListName = item.TargetListName ?? string.Empty,
            Priority = item.Priority,
            MagnitudeV = item.MagnitudeV,
            RightAscension = item.RightAscension,
            Declination = item.Declination,
            SizeMinArcmin = item.SizeMinArcmin,
            SizeMaxArcmin = item.SizeMaxArcmin,
            PA = item.PA ?? 0,
            IsMosaic = item.IsMosaic,
            MosaicPanelsX = item.MosaicPanelsX,
            MosaicPanelsY = item.MosaicPanelsY,
            MosaicUseRotator = item.MosaicUseRotator,
            MosaicOverlapPercent = item.MosaicOverlapPercent,
            RelevantFilters = item.RelevantFilters,
            ObservatoryIds = item.ObservatoryIds,
            EquipmentIds = item.EquipmentIds,
            TargetListId = item.TargetListId,
            DeepSkyObject = item.DeepSkyObject,
            HipsImageDataBase64 = item.HipsImageDataBase64,
            HipsImageContentType = item.HipsImageContentType,
            AstroBinImageId = item.AstroBinImageId,
            AstroBinImageUrl = item.AstroBinImageUrl,
            AstroBinCachedImageContentType = item.AstroBinCachedImageContentType,
            AstroBinCachedImageDataBase64 = item.AstroBinCachedImageDataBase64,
            ActiveReminder = item.ActiveReminder,
            Notes = item.Notes,
            Distance = item.Distance,
            ShowImage = item.ShowImage
        });

        // Select and ordering are lazy, so ToList runs the projection and the sort once, here.
        return ApplySorting(projected, sortField, sortAscending).ToList();
    }

    private static IOrderedEnumerable<TargetSearchResult> ApplySorting(
        IEnumerable<TargetSearchResult> results,
        TargetSortField sortField,
        bool sortAscending)
    {
        // OrderBy is stable, so ties keep input order. Name and ObjectType use the default string
        // comparer, which puts null first when ascending. A missing magnitude maps to MaxValue
        // when ascending and MinValue when descending, so unknowns sort last either way: for 5.2,
        // null, 8.1 ascending gives 5.2, 8.1, null and descending gives 8.1, 5.2, null. An
        // unlisted sort field falls back to ascending priority and ignores sortAscending.
        return sortField switch
        {
            TargetSortField.Priority => sortAscending
                ? results.OrderBy(t => t.Priority)
                : results.OrderByDescending(t => t.Priority),
            TargetSortField.Name => sortAscending
                ? results.OrderBy(t => t.Name)
                : results.OrderByDescending(t => t.Name),
            TargetSortField.ObjectType => sortAscending
                ? results.OrderBy(t => t.ObjectType)
                : results.OrderByDescending(t => t.ObjectType),
            TargetSortField.Magnitude => sortAscending
                ? results.OrderBy(t => t.MagnitudeV ?? double.MaxValue)
                : results.OrderByDescending(t => t.MagnitudeV ?? double.MinValue),
            TargetSortField.RightAscension => sortAscending
                ? results.OrderBy(t => t.RightAscension)
                : results.OrderByDescending(t => t.RightAscension),
            TargetSortField.Declination => sortAscending
                ? results.OrderBy(t => t.Declination)
                : results.OrderByDescending(t => t.Declination),
            _ => results.OrderBy(t => t.Priority)
        };
    }

    private static bool MatchesCatalogFilter(TargetListItemDto item, HashSet<string> catalogs)
    {
        // The DeepSkyObject identifier is preferred, and Name is used when the object or its
        // identifier is null. A blank result excludes the item.
        string? identifier = item.DeepSkyObject?.Identifier ?? item.Name;
        if (string.IsNullOrWhiteSpace(identifier))
        {
            return false;
        }

        return catalogs.Any(catalog => IdentifierMatchesCatalog(identifier!, catalog));
    }

    private static bool IdentifierMatchesCatalog(string identifier, string catalog)
    {
        // Both sides are trimmed and uppercased invariantly, so "messier" and " m31" compare as
        // "MESSIER" and "M31".
        string normalizedIdentifier = identifier.Trim().ToUpperInvariant();
        string normalizedCatalog = catalog.Trim().ToUpperInvariant();

        // All tests are prefix checks. Messier accepts any M-prefix except MEL, so "M 31" passes
        // and "Mel 111" fails. Caldwell excludes CR and COLLINDER prefixes. Sharpless accepts
        // "SH2-155" or "SH 2-155". An unlisted catalog name is used as a raw prefix, so "Abell"
        // matches "ABELL 39".
        return normalizedCatalog switch
        {
            "MESSIER" => normalizedIdentifier.StartsWith("M") && !normalizedIdentifier.StartsWith("MEL"),
            "NGC" => normalizedIdentifier.StartsWith("NGC"),
            "IC" => normalizedIdentifier.StartsWith("IC"),
            "UGC" => normalizedIdentifier.StartsWith("UGC"),
            "PGC" => normalizedIdentifier.StartsWith("PGC"),
            "LBN" => normalizedIdentifier.StartsWith("LBN"),
            "LDN" => normalizedIdentifier.StartsWith("LDN"),
            "SHARPLESS" => normalizedIdentifier.StartsWith("SH2") || normalizedIdentifier.StartsWith("SH "),
            "CALDWELL" => normalizedIdentifier.StartsWith("C") && !normalizedIdentifier.StartsWith("CR") && !normalizedIdentifier.StartsWith("COLLINDER"),
            "BARNARD" => normalizedIdentifier.StartsWith("B"),
            "MELOTTE" => normalizedIdentifier.StartsWith("MEL"),
            "COLLINDER" => normalizedIdentifier.StartsWith("CR"),
            _ => normalizedIdentifier.StartsWith(normalizedCatalog)
        };
    }
}
