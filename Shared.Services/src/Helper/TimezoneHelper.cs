using NodaTime;

namespace Shared.Services.Helper;

public static class TimezoneHelper
{
    private static readonly IDateTimeZoneProvider TzdbProvider = DateTimeZoneProviders.Tzdb;

    /// <summary>
    /// Converts a UTC DateTime to a specific timezone.
    /// If timezone ID is invalid, attempts to find by standard name.
    /// </summary>
    /// <param name="utcTime">UTC time to convert</param>
    /// <param name="timezoneId">IANA timezone ID (e.g., "America/New_York")</param>
    /// <returns>Time in specified timezone, or null if timezone not found</returns>
    public static DateTime? ConvertUtcToTimezone(DateTime utcTime, string timezoneId)
    {
        // A null or empty id returns null before any lookup, so callers get the same result as for
        // an unknown zone.
        if (string.IsNullOrEmpty(timezoneId))
            return null;

        // Ensure the input is treated as UTC
        if (utcTime.Kind != DateTimeKind.Utc)
            utcTime = DateTime.SpecifyKind(utcTime, DateTimeKind.Utc);

        // An Unspecified or Local input has been relabelled as UTC without shifting its clock
        // value, so a local time passed here is read as if it were already UTC.
        try
        {
            // Try NodaTime first for better IANA support
            var noda_zone = TzdbProvider.GetZoneOrNull(timezoneId);
            // GetZoneOrNull returns null rather than throwing for an unknown id, so non-IANA ids
            // such as Windows names reach the TimeZoneConverter fallback through this check, not
            // through the catch.
            if (noda_zone != null)
            {
                var instant = Instant.FromDateTimeUtc(utcTime);
                var zonedTime = instant.InZone(noda_zone);
                // The result has Kind Unspecified, while the TimeZoneInfo branches below return
                // their own Kind, so callers should not rely on Kind to tell which zone a value is
                // in.
                return zonedTime.ToDateTimeUnspecified();
            }
        }
        catch
        {
            // Fall through to TimeZoneConverter
        }

        try
        {
            // Fall back to TimeZoneConverter for Windows/IANA conversions
            var tzone = TimeZoneConverter.TZConvert.GetTimeZoneInfo(timezoneId);
            // TZConvert accepts both IANA and Windows ids and throws when it finds neither, which
            // moves on to the system lookup.
            return TimeZoneInfo.ConvertTimeFromUtc(utcTime, tzone);
        }
        catch
        {
            try
            {
                // Last resort: try direct TimeZoneInfo lookup
                var direct_tzone = TimeZoneInfo.FindSystemTimeZoneById(timezoneId);
                return TimeZoneInfo.ConvertTimeFromUtc(utcTime, direct_tzone);
            }
            catch
            {
                // Every lookup has failed; null is the only signal of an unrecognised id.
                return null;
            }
        }
    }

    /// <summary>
    /// Converts a UTC time to the local timezone of the observatory.
    /// </summary>
    /// <param name="inputTime">Input DateTime (should be UTC)</param>
    /// <param name="observatoryTimezone">Observatory's timezone ID</param>
    /// <returns>DateTime in observatory's timezone</returns>
    public static DateTime ToDisplayTime(DateTime inputTime, string observatoryTimezone)
    {
        // Ensure we're working with UTC
        var utcTime = inputTime.Kind == DateTimeKind.Local 
            ? inputTime.ToUniversalTime() 
            : DateTime.SpecifyKind(inputTime, DateTimeKind.Utc);

        // Try to convert to observatory timezone
        if (!string.IsNullOrEmpty(observatoryTimezone))
        {
            // A null result means the id was not recognised. The method then falls back to the
            // host machine's zone, so the displayed time quietly depends on where the program
            // runs.
            var convertedTime = ConvertUtcToTimezone(utcTime, observatoryTimezone);
            if (convertedTime.HasValue)
                return convertedTime.Value;
        }

        // Fallback to system local time
        return utcTime.ToLocalTime();
    }

    /// <summary>
    /// Gets the current time in the specified timezone.
    /// </summary>
    /// <param name="timezoneId">IANA timezone ID</param>
    /// <returns>Current time in timezone, or null if timezone not found</returns>
    public static DateTime? GetCurrentTimeInTimezone(string timezoneId)
    {
        // The result is the current time in the zone, or null under the same rules as
        // ConvertUtcToTimezone.
        return ConvertUtcToTimezone(DateTime.UtcNow, timezoneId);
    }

    /// <summary>
    /// Formats a time with seconds (long time pattern).
    /// </summary>
    public static string FormatTime(DateTime time)
    {
        // "T", "t", "d", "g" and "G" are standard patterns resolved against the current culture,
        // so the output layout changes with the UI culture.
        return time.ToString("T");
    }

    /// <summary>
    /// Formats a time for UI components or short displays.
    /// </summary>
    public static string FormatTimeShort(DateTime time)
    {
        return time.ToString("t");
    }

    /// <summary>
    /// Formats a date for technical records.
    /// </summary>
    public static string FormatDate(DateTime date)
    {
        return date.ToString("d");
    }

    /// <summary>
    /// Formats a full date and time for records.
    /// </summary>
    public static string FormatDateTime(DateTime dateTime)
    {
        return dateTime.ToString("g");
    }

    /// <summary>
    /// Formats a full date and time with seconds.
    /// </summary>
    public static string FormatDateTimeLong(DateTime dateTime)
    {
        return dateTime.ToString("G");
    }

    /// <summary>
    /// Formats a UTC time into observatory local time with optional date.
    /// </summary>
    /// <param name="utcTime">The time in UTC</param>
    /// <param name="observatoryTimezone">IANA timezone ID (e.g., "Europe/Berlin")</param>
    /// <param name="includeDate">If true, includes the date portion (default: true)</param>
    /// <param name="includeSeconds">If true, includes seconds (default: false)</param>
    public static string FormatForDisplay(DateTime utcTime, string observatoryTimezone,
        bool includeDate = true, bool includeSeconds = false)
    {
        var displayTime = ToDisplayTime(utcTime, observatoryTimezone);

        if (includeDate)
        {
            return includeSeconds
                ? FormatDateTimeLong(displayTime)
                : FormatDateTime(displayTime);
        }

        return includeSeconds
            ? FormatTime(displayTime)
            : FormatTimeShort(displayTime);
    }

    /// <summary>
    /// Formats a UTC time into observatory local time (nullable version).
    /// </summary>
    public static string FormatForDisplay(DateTime? utcTime, string observatoryTimezone,
        bool includeDate = true, bool includeSeconds = false, string fallback = "N/A")
    {
        // A missing time returns the fallback text without any zone lookup.
        if (!utcTime.HasValue)
            return fallback;

        return FormatForDisplay(utcTime.Value, observatoryTimezone, includeDate, includeSeconds);
    }
}
