/*
 * Resolves time zone ids across the IANA and Windows naming schemes, using the TimeZoneConverter
 * library alongside the runtime's system zone list. Lookups fall through a chain: a system lookup
 * by id, then TZConvert, then name matching against system zones. Public methods catch failures
 * and return a default (the input id, null, "Unknown" or UTC) instead of throwing. GetAllTimeZones
 * builds a list from IANA names, while ConvertToIanaId and NormalizeTimeZoneId map whatever id a
 * caller holds to IANA form where they can.
 */
using Blazor.Services.View.Helper.Interfaces;
using TimeZoneConverter;

namespace Blazor.Services.View.Helper;

public class TimeZoneService: ITimeZoneService
{
    /// <summary>
    /// Returns zones sorted by base offset and then IANA id. If the IANA pass fails as a whole,
    /// system zones sorted by offset and display name are returned instead.
    /// </summary>
    public List<TimeZoneInfo> GetAllTimeZones()
    {
        var timeZones = new List<TimeZoneInfo>();

        try
        {
            // Get all IANA timezone names and convert them
            foreach (var ianaId in TZConvert.KnownIanaTimeZoneNames)
            {
                try
                {
                    var timeZoneInfo = TZConvert.GetTimeZoneInfo(ianaId);
                    if (timeZoneInfo != null)
                    {
                        timeZones.Add(timeZoneInfo);
                    }
                }
                catch (Exception ex)
                {
                    // One unconvertible name is logged and skipped, so a single bad entry does not
                    // empty the list.
                    Console.WriteLine($"Failed to convert IANA timezone {ianaId}: {ex.Message}");
                }
            }

            // Sort by UTC offset and then by IANA id for consistent ordering
            timeZones = timeZones
                .GroupBy(tz => GetIanaId(tz)) // Remove duplicates
                .Select(group => group.First())
                .OrderBy(tz => tz.BaseUtcOffset)
                .ThenBy(tz => GetIanaId(tz))
                .ToList();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading IANA timezones: {ex.Message}");
            // Fallback to system timezones if IANA loading fails
            timeZones = TimeZoneInfo.GetSystemTimeZones()
                .OrderBy(tz => tz.BaseUtcOffset)
                .ThenBy(tz => tz.DisplayName)
                .ToList();
        }

        return timeZones;
    }

    public string GetTimeZoneDisplayName(string timeZoneId)
    {
        try
        {
            var timeZone = FindTimeZoneById(timeZoneId);
            // A null id yields "Unknown", while an empty or unresolved id is returned as given.
            if (timeZone == null)
                return timeZoneId ?? "Unknown";

            return $"{timeZone.DisplayName}";
        }
        catch
        {
            return timeZoneId ?? "Unknown";
        }
    }

    public string GetTimeZoneStandardName(string timeZoneId)
    {
        try
        {
            var timeZone = FindTimeZoneById(timeZoneId);
            return timeZone?.StandardName ?? timeZoneId;
        }
        catch
        {
            return timeZoneId;
        }
    }

    /// <summary>
    /// Tries the runtime lookup first, then TZConvert and fuzzy matching through
    /// TryTimeZoneConverter. Returns null for null or empty input, or when nothing matches.
    /// </summary>
    public TimeZoneInfo FindTimeZoneById(string timeZoneId)
    {
        if (string.IsNullOrEmpty(timeZoneId))
            return null;

        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
        }
        catch
        {
            return TryTimeZoneConverter(timeZoneId);
        }
    }

    public string NormalizeTimeZoneId(string timeZoneId)
    {
        if (string.IsNullOrEmpty(timeZoneId))
        {
            // Falls back to "UTC" only when ConvertToIanaId returns null for the local zone's id.
            return ConvertToIanaId(TimeZoneInfo.Local.Id) ?? "UTC";
        }

        return ConvertToIanaId(timeZoneId) ?? timeZoneId;
    }

    /// <summary>
    /// Tries, in order: the id already being a known IANA name, a Windows-to-IANA mapping, and then
    /// resolving the zone with FindTimeZoneById and mapping its Id. If that resolved Id has no
    /// mapping, it is returned as is, so a display name found by fuzzy matching comes back as the
    /// matched zone's Id.
    /// </summary>
    public string ConvertToIanaId(string timeZoneId)
    {
        if (string.IsNullOrEmpty(timeZoneId))
            return null;

        try
        {
            // If it's already an IANA ID, return it
            if (TZConvert.KnownIanaTimeZoneNames.Contains(timeZoneId))
            {
                return timeZoneId;
            }

            // Try to convert Windows ID to IANA
            if (TZConvert.TryWindowsToIana(timeZoneId, out var ianaId))
            {
                return ianaId;
            }

            // If conversion fails, try to find the timezone and convert its ID
            var timeZone = FindTimeZoneById(timeZoneId);
            if (timeZone != null)
            {
                if (TZConvert.TryWindowsToIana(timeZone.Id, out var convertedId))
                {
                    return convertedId;
                }

                return timeZone.Id; // Fallback to original ID
            }

            return null;
        }
        catch
        {
            return null;
        }
    }

    private TimeZoneInfo TryTimeZoneConverter(string timeZoneId)
    {
        try
        {
            // Try direct TimeZoneConverter approach
            return TZConvert.GetTimeZoneInfo(timeZoneId);
        }
        catch
        {
            // If that fails, try fuzzy matching
            return TryFuzzyMatching(timeZoneId);
        }
    }

    /// <summary>
    /// Exact case-insensitive matches on StandardName or DisplayName win over partial ones. The
    /// partial pass takes the first zone, in GetSystemTimeZones order, whose Id or StandardName
    /// contains the input, so a short input can match several zones and only the first is used.
    /// </summary>
    private TimeZoneInfo TryFuzzyMatching(string timeZoneId)
    {
        try
        {
            var systemTimeZones = TimeZoneInfo.GetSystemTimeZones();
            var match = systemTimeZones.FirstOrDefault(tz =>
                string.Equals(tz.StandardName, timeZoneId, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(tz.DisplayName, timeZoneId, StringComparison.OrdinalIgnoreCase));

            if (match != null)
                return match;

            // Try partial matching
            match = systemTimeZones.FirstOrDefault(tz =>
                tz.Id.Contains(timeZoneId, StringComparison.OrdinalIgnoreCase) ||
                tz.StandardName.Contains(timeZoneId, StringComparison.OrdinalIgnoreCase));

            return match;
        }
        catch
        {
            return null;
        }
    }

    public string GetIanaId(TimeZoneInfo timeZoneInfo)
    {
        try
        {
            // When the mapping throws, the zone's own Id is returned, so every zone still gets a
            // key for grouping in GetAllTimeZones.
            return TZConvert.WindowsToIana(timeZoneInfo.Id);
        }
        catch (Exception)
        {
            // If that fails, keep the original ID
            return timeZoneInfo.Id;
        }
    }

    /// <summary>
    /// Never returns null: empty input, and ids that neither TZConvert nor the system can resolve,
    /// both yield TimeZoneInfo.Utc.
    /// </summary>
    public TimeZoneInfo GetTimeZoneFromIanaId(string ianaId)
    {
        if (string.IsNullOrEmpty(ianaId))
            return TimeZoneInfo.Utc;

        try
        {
            // Try direct conversion first
            return TZConvert.GetTimeZoneInfo(ianaId);
        }
        catch (Exception)
        {
            // If conversion fails, try to find in system timezones
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(ianaId);
            }
            catch (Exception)
            {
                Console.WriteLine($"Could not resolve timezone '{ianaId}', falling back to UTC");
                return TimeZoneInfo.Utc;
            }
        }
    }
}
