/*
 * Works out which equipment and camera filters apply to a session, and maps each filter's display
 * name to a moon avoidance profile. Equipment comes from an explicit id or a session fallback.
 * Filter assignments come from the equipment's assigned filters or are built from its plain filter
 * list, then can be narrowed to a set of standard filters. The multi-equipment overloads merge
 * assignments across equipment, keeping one per key. Profile lookup tries V2 assignments by
 * definition id, then by name, then the legacy dictionary; the mapping methods fall back to the
 * whole legacy dictionary when no assignment yields an entry.
 */
using Shared.Model.DTO.Settings;
using Blazor.Model.SessionData;
namespace Blazor.UI.RCL.Helpers;

public static class EquipmentFilterContextHelper
{
    /// <summary>
    /// A non-empty explicit id is looked up in Observatories, and an id that matches nothing gives
    /// an empty list rather than falling back to SelectedObservatory. Null or Guid.Empty uses the
    /// selected observatory. Null entries are dropped and the rest are ordered by NameOfEquipment.
    /// </summary>
    public static IReadOnlyList<EquipmentDto> ResolveObservatoryContextEquipment(SessionData sessionData, Guid? observatoryId = null)
    {
        var observatory = observatoryId is Guid explicitId && explicitId != Guid.Empty
            ? sessionData.Observatories?.FirstOrDefault(o => o.Id == explicitId)
            : sessionData.SelectedObservatory;

        var assignments = observatory?.AssignedEquipment?
            .Where(e => e is not null)
            .OrderBy(e => e.NameOfEquipment)
            .ToList();

        // The property pattern is false for a null list as well as an empty one, so callers always
        // get a non-null list.
        return assignments is { Count: > 0 }
            ? assignments
            : Array.Empty<EquipmentDto>();
    }

    /// <summary>
    /// Unlike the observatory lookup, an explicit id that is not found still falls back. For
    /// example, an unknown id in a session with equipment A and B returns A; with no equipment, or
    /// a null Equipments list, it returns null.
    /// </summary>
    public static EquipmentDto? ResolveEquipment(SessionData sessionData, Guid? equipmentId)
    {
        if (equipmentId is Guid explicitId && explicitId != Guid.Empty)
        {
            var equipment = sessionData.Equipments?.FirstOrDefault(e => e.Id == explicitId);
            if (equipment is not null)
                return equipment;
        }

        return sessionData.Equipments?.FirstOrDefault();
    }

    /// <summary>
    /// A null or empty relevantFilters returns every assignment. Otherwise only assignments whose
    /// StandardFilter is in the set survive, so custom filters without a standard filter are always
    /// dropped when a filter list is given.
    /// </summary>
    public static List<EquipmentFilterAssignmentDto> GetRelevantAssignments(
        EquipmentDto? equipment,
        List<ECameraFilter>? relevantFilters = null)
    {
        var assignments = GetAssignments(equipment);

        if (relevantFilters is null || !relevantFilters.Any())
            return assignments;

        var relevantSet = relevantFilters.ToHashSet();

        return assignments
            .Where(a => a.StandardFilter.HasValue && relevantSet.Contains(a.StandardFilter.Value))
            .ToList();
    }

    /// <summary>
    /// Distinct keeps the first spelling in sort order and compares ignoring case. The whitespace
    /// check matters because GetDisplayName can return an empty name: ?? passes over nulls but not
    /// over empty strings.
    /// </summary>
    public static IReadOnlyList<string> GetAllowedFilterNames(
        EquipmentDto? equipment,
        List<ECameraFilter>? relevantFilters = null)
    {
        return GetRelevantAssignments(equipment, relevantFilters)
            .Select(GetDisplayName)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Same as the single-equipment version, but over the merged and deduplicated assignments of
    /// all equipment.
    /// </summary>
    public static IReadOnlyList<string> GetAllowedFilterNames(
        IEnumerable<EquipmentDto>? equipment,
        List<ECameraFilter>? relevantFilters = null)
    {
        return GetRelevantAssignments(equipment, relevantFilters)
            .Select(GetDisplayName)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Only resolved assignments get an entry, and a later assignment with the same display name
    /// (ignoring case) overwrites an earlier one. If none resolve, including when the equipment has
    /// no filters, the result is rebuilt from the legacy dictionary. For example, legacy {Ha:
    /// profile} with no equipment gives {"Ha": profile}.
    /// </summary>
    public static Dictionary<string, MoonAvoidanceProfileDto?> GetMappedProfilesByName(
        EquipmentDto? equipment,
        IEnumerable<UserFilterMoonAvoidanceAssignmentDto>? assignmentsV2,
        IDictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto>? legacyAssignments,
        List<ECameraFilter>? relevantFilters = null)
    {
        var result = new Dictionary<string, MoonAvoidanceProfileDto?>(StringComparer.OrdinalIgnoreCase);
        foreach (var assignment in GetRelevantAssignments(equipment, relevantFilters))
        {
            if (TryResolveMoonAvoidanceProfile(assignment, assignmentsV2, legacyAssignments, out var profile) && profile is not null)
            {
                result[GetDisplayName(assignment)] = profile;
            }
        }

        if (result.Count > 0)
            return result;

        // Fallback keys are the enum names from ToString, which can differ from display names
        // taken from filter definitions. Entries with a null profile are skipped.
        return legacyAssignments?
            .Where(kvp => kvp.Value?.MoonAvoidanceProfile is not null)
            .Where(kvp => relevantFilters is null || !relevantFilters.Any() || relevantFilters.Contains(kvp.Key))
            .ToDictionary(kvp => kvp.Key.ToString(), kvp => kvp.Value.MoonAvoidanceProfile, StringComparer.OrdinalIgnoreCase)
            ?? new Dictionary<string, MoonAvoidanceProfileDto?>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Identical to the single-equipment overload apart from taking the merged assignments from
    /// every piece of equipment.
    /// </summary>
    public static Dictionary<string, MoonAvoidanceProfileDto?> GetMappedProfilesByName(
        IEnumerable<EquipmentDto>? equipment,
        IEnumerable<UserFilterMoonAvoidanceAssignmentDto>? assignmentsV2,
        IDictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto>? legacyAssignments,
        List<ECameraFilter>? relevantFilters = null)
    {
        var result = new Dictionary<string, MoonAvoidanceProfileDto?>(StringComparer.OrdinalIgnoreCase);
        foreach (var assignment in GetRelevantAssignments(equipment, relevantFilters))
        {
            if (TryResolveMoonAvoidanceProfile(assignment, assignmentsV2, legacyAssignments, out var profile) && profile is not null)
            {
                result[GetDisplayName(assignment)] = profile;
            }
        }

        if (result.Count > 0)
            return result;

        return legacyAssignments?
            .Where(kvp => kvp.Value?.MoonAvoidanceProfile is not null)
            .Where(kvp => relevantFilters is null || !relevantFilters.Any() || relevantFilters.Contains(kvp.Key))
            .ToDictionary(kvp => kvp.Key.ToString(), kvp => kvp.Value.MoonAvoidanceProfile, StringComparer.OrdinalIgnoreCase)
            ?? new Dictionary<string, MoonAvoidanceProfileDto?>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Every relevant assignment gets an entry, with null for filters that resolve no profile, so
    /// callers can list unmapped filters next to mapped ones.
    /// </summary>
    public static Dictionary<string, MoonAvoidanceProfileDto?> GetMappedProfilesByNameIncludingUnmapped(
        IEnumerable<EquipmentDto>? equipment,
        IEnumerable<UserFilterMoonAvoidanceAssignmentDto>? assignmentsV2,
        IDictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto>? legacyAssignments,
        List<ECameraFilter>? relevantFilters = null)
    {
        var result = new Dictionary<string, MoonAvoidanceProfileDto?>(StringComparer.OrdinalIgnoreCase);
        foreach (var assignment in GetRelevantAssignments(equipment, relevantFilters))
        {
            var resolved = TryResolveMoonAvoidanceProfile(assignment, assignmentsV2, legacyAssignments, out var profile)
                ? profile
                : null;
            result[GetDisplayName(assignment)] = resolved;
        }

        if (result.Count > 0)
            return result;

        // Unlike the other mapping fallbacks, legacy entries with a null profile are kept as null
        // values here.
        return legacyAssignments?
            .Where(kvp => relevantFilters is null || !relevantFilters.Any() || relevantFilters.Contains(kvp.Key))
            .ToDictionary(kvp => kvp.Key.ToString(), kvp => kvp.Value?.MoonAvoidanceProfile, StringComparer.OrdinalIgnoreCase)
            ?? new Dictionary<string, MoonAvoidanceProfileDto?>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Lists display names of relevant filters with no resolvable profile. There is no legacy
    /// fallback here, so equipment without filters yields an empty list.
    /// </summary>
    public static IReadOnlyList<string> GetMissingMoonAvoidanceFilters(
        EquipmentDto? equipment,
        IEnumerable<UserFilterMoonAvoidanceAssignmentDto>? assignmentsV2,
        IDictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto>? legacyAssignments,
        List<ECameraFilter>? relevantFilters = null)
    {
        return GetRelevantAssignments(equipment, relevantFilters)
            .Where(a => !TryResolveMoonAvoidanceProfile(a, assignmentsV2, legacyAssignments, out _))
            .Select(GetDisplayName)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public static IReadOnlyList<string> GetMissingMoonAvoidanceFilters(
        IEnumerable<EquipmentDto>? equipment,
        IEnumerable<UserFilterMoonAvoidanceAssignmentDto>? assignmentsV2,
        IDictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto>? legacyAssignments,
        List<ECameraFilter>? relevantFilters = null)
    {
        return GetRelevantAssignments(equipment, relevantFilters)
            .Where(a => !TryResolveMoonAvoidanceProfile(a, assignmentsV2, legacyAssignments, out _))
            .Select(GetDisplayName)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Each equipment is filtered separately, then assignments are grouped by GetAssignmentKey.
    /// Each group keeps its lowest SortOrder, then its first display name, and the survivors are
    /// sorted the same way. For example, two cameras that both list FilterName "Ha" with no
    /// definition id give one entry.
    /// </summary>
    public static List<EquipmentFilterAssignmentDto> GetRelevantAssignments(
        IEnumerable<EquipmentDto>? equipment,
        List<ECameraFilter>? relevantFilters = null)
    {
        if (equipment is null)
            return new List<EquipmentFilterAssignmentDto>();

        return equipment
            .SelectMany(e => GetRelevantAssignments(e, relevantFilters))
            .GroupBy(a => GetAssignmentKey(a), StringComparer.OrdinalIgnoreCase)
            .Select(group => group
                .OrderBy(a => a.SortOrder)
                .ThenBy(a => GetDisplayName(a), StringComparer.OrdinalIgnoreCase)
                .First())
            .OrderBy(a => a.SortOrder)
            .ThenBy(a => GetDisplayName(a), StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// AssignedFilters wins whenever it has any entry, and the plain Filters list is used only
    /// otherwise.
    /// </summary>
    private static List<EquipmentFilterAssignmentDto> GetAssignments(EquipmentDto? equipment)
    {
        if (equipment?.AssignedFilters?.Any() == true)
        {
            return equipment.AssignedFilters
                .OrderBy(a => a.SortOrder)
                .ThenBy(a => GetDisplayName(a))
                .ToList();
        }

        if (equipment?.Filters?.Any() == true)
        {
            // Built assignments get their list position as SortOrder and no FilterDefinitionId, so
            // only the name and legacy lookups can resolve a profile for them.
            return equipment.Filters.Select((filter, index) => new EquipmentFilterAssignmentDto
            {
                Id = Guid.Empty,
                StandardFilter = filter,
                FilterName = filter.ToString(),
                SortOrder = index
            }).ToList();
        }

        return new List<EquipmentFilterAssignmentDto>();
    }

    /// <summary>
    /// Precedence is an exact FilterDefinitionId match, then a case-insensitive name match on
    /// FilterName or the definition name, then the legacy entry for StandardFilter. A match without
    /// a profile falls through to the next step. True is returned only with a non-null profile.
    /// </summary>
    private static bool TryResolveMoonAvoidanceProfile(
        EquipmentFilterAssignmentDto assignment,
        IEnumerable<UserFilterMoonAvoidanceAssignmentDto>? assignmentsV2,
        IDictionary<ECameraFilter, UserFilterMoonAvoidanceProfileDto>? legacyAssignments,
        out MoonAvoidanceProfileDto? profile)
    {
        profile = null;

        if (assignment.FilterDefinitionId.HasValue && assignmentsV2 is not null)
        {
            // Only the first V2 entry with this id is checked; a later duplicate with a profile is
            // not reached.
            var exact = assignmentsV2.FirstOrDefault(a => a.FilterDefinitionId == assignment.FilterDefinitionId.Value);
            if (exact?.MoonAvoidanceProfile is not null)
            {
                profile = exact.MoonAvoidanceProfile;
                return true;
            }
        }

        var filterName = GetDisplayName(assignment);
        if (!string.IsNullOrWhiteSpace(filterName) && assignmentsV2 is not null)
        {
            var byName = assignmentsV2.FirstOrDefault(a =>
                string.Equals(a.FilterName, filterName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(a.FilterDefinition?.Name, filterName, StringComparison.OrdinalIgnoreCase));

            if (byName?.MoonAvoidanceProfile is not null)
            {
                profile = byName.MoonAvoidanceProfile;
                return true;
            }
        }

        if (assignment.StandardFilter is ECameraFilter standardFilter &&
            legacyAssignments is not null &&
            legacyAssignments.TryGetValue(standardFilter, out var legacy) &&
            legacy?.MoonAvoidanceProfile is not null)
        {
            profile = legacy.MoonAvoidanceProfile;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Prefers the definition name, then the stored name, then the enum name. An empty but non-null
    /// name stops the chain.
    /// </summary>
    private static string GetDisplayName(EquipmentFilterAssignmentDto assignment)
    {
        return assignment.FilterDefinition?.Name
               ?? assignment.FilterName
               ?? assignment.StandardFilter?.ToString()
               ?? "Unnamed filter";
    }

    /// <summary>
    /// Key priority differs from GetDisplayName: assignments sharing a definition id merge even
    /// with different names, and names are trimmed but compared ignoring case by the caller.
    /// </summary>
    private static string GetAssignmentKey(EquipmentFilterAssignmentDto assignment)
    {
        // When id, name and standard filter are all null, a fresh GUID puts the assignment in a
        // group of its own, so it is never merged.
        return assignment.FilterDefinitionId?.ToString()
               ?? assignment.FilterName?.Trim()
               ?? assignment.StandardFilter?.ToString()
               ?? Guid.NewGuid().ToString();
    }
}
