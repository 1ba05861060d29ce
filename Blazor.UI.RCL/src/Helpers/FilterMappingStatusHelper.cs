/*
 * Builds the list of filter names a setup is known to use and reports which of them still lack a
 * mapping. GetKnownNinaFilters merges the ninaFilters argument, the equipment's
 * NinaReportedFilterNames, and the selected and current filters. It returns them trimmed,
 * case-insensitively distinct and sorted. GetMissingMappings walks that list, for mono cameras
 * only, and keeps names that have neither a non-blank explicit mapping nor a standard-name match.
 */
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Helpers;

public static class FilterMappingStatusHelper
{
    /// <summary>
    /// These names never need a mapping, and they are compared ignoring case, so "ha" or "oiii"
    /// also count.
    /// </summary>
    private static readonly string[] StandardFilterNames = ["L", "R", "G", "B", "Ha", "OIII", "SII"];

    public static IReadOnlyList<string> GetKnownNinaFilters(
        EquipmentDto? equipment,
        IEnumerable<string>? ninaFilters,
        string? selectedFilter = null,
        string? currentFilter = null)
    {
        var filters = new List<string>();

        if (ninaFilters is not null)
        {
            filters.AddRange(ninaFilters);
        }

        if (equipment?.NinaReportedFilterNames?.Any() == true)
        {
            filters.AddRange(equipment.NinaReportedFilterNames);
        }

        if (!string.IsNullOrWhiteSpace(selectedFilter))
        {
            filters.Add(selectedFilter);
        }

        if (!string.IsNullOrWhiteSpace(currentFilter))
        {
            filters.Add(currentFilter);
        }

        // Blank or null entries are dropped before Trim runs; " Ha" and "HA" collapse to one
        // entry, and the first one seen ("Ha") is kept.
        return filters
            .Where(filter => !string.IsNullOrWhiteSpace(filter))
            .Select(filter => filter.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(filter => filter, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public static IReadOnlyList<string> GetMissingMappings(
        EquipmentDto? equipment,
        IEnumerable<string>? ninaFilters,
        string? selectedFilter = null,
        string? currentFilter = null)
    {
        // A null equipment or camera, or IsMono being false or null, gives an empty list without
        // checking any names.
        if (equipment?.Camera?.IsMono != true)
        {
            return Array.Empty<string>();
        }

        var missing = new List<string>();
        foreach (var filter in GetKnownNinaFilters(equipment, ninaFilters, selectedFilter, currentFilter))
        {
            if (HasExplicitMapping(equipment, filter) || MatchesStandardFilter(filter))
            {
                continue;
            }

            missing.Add(filter);
        }

        missing.Sort(StringComparer.OrdinalIgnoreCase);
        return missing;
    }

    public static bool HasAnyMappings(EquipmentDto? equipment)
    {
        // Only a non-blank mapping value counts, the same rule HasExplicitMapping applies.
        return equipment?.FilterNameMappings?.Any(mapping => !string.IsNullOrWhiteSpace(mapping.Value)) == true;
    }

    private static bool HasExplicitMapping(EquipmentDto equipment, string ninaFilter)
    {
        if (equipment.FilterNameMappings is null || equipment.FilterNameMappings.Count == 0)
        {
            return false;
        }

        foreach (var mapping in equipment.FilterNameMappings)
        {
            // The key match ignores case, so a mapping under "lum" covers a reported "LUM"; a
            // blank value leaves the filter unmapped.
            if (string.Equals(mapping.Key, ninaFilter, StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrWhiteSpace(mapping.Value))
            {
                return true;
            }
        }

        return false;
    }

    private static bool MatchesStandardFilter(string ninaFilter)
    {
        return StandardFilterNames.Any(filter =>
            filter.Equals(ninaFilter, StringComparison.OrdinalIgnoreCase));
    }
}
