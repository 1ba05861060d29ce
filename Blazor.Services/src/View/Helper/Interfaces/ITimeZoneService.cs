using System;
using System.Collections.Generic;

namespace Blazor.Services.View.Helper.Interfaces
{
    /// <summary>
    /// Lookup and conversion of time zones so that Windows and IANA identifiers can be used
    /// interchangeably.
    /// </summary>
    public interface ITimeZoneService
    {
        /// <summary>
        /// Returns every time zone known to the host system.
        /// </summary>
        List<TimeZoneInfo> GetAllTimeZones();
        /// <summary>
        /// Returns the display name for the given zone identifier.
        /// </summary>
        string GetTimeZoneDisplayName(string timeZoneId);
        /// <summary>
        /// Returns the standard-time name for the given zone identifier.
        /// </summary>
        string GetTimeZoneStandardName(string timeZoneId);
        /// <summary>
        /// Returns null when the identifier matches no known zone.
        /// </summary>
        TimeZoneInfo? FindTimeZoneById(string timeZoneId);
        /// <summary>
        /// Maps the given identifier to one consistent form for comparison and storage.
        /// </summary>
        string NormalizeTimeZoneId(string timeZoneId);

        /// <summary>
        /// Converts TimeZoneInfo ID (Windows or IANA) to IANA format.
        /// Example: "Eastern Standard Time" -> "America/New_York"
        /// </summary>
        string ConvertToIanaId(string timeZoneId);

        /// <summary>
        /// Gets the IANA ID from a TimeZoneInfo object.
        /// On Windows, converts Windows TZ ID to IANA. On Unix/Linux, returns Id directly.
        /// </summary>
        string GetIanaId(TimeZoneInfo timeZoneInfo);

        /// <summary>
        /// Gets TimeZoneInfo from IANA ID.
        /// On Windows, converts IANA ID to Windows TZ ID before calling FindSystemTimeZoneById.
        /// On Unix/Linux, uses the IANA ID directly.
        /// </summary>
        TimeZoneInfo GetTimeZoneFromIanaId(string ianaId);
    }
}
