using System.Globalization;

namespace Ixveto.Culture.English.US;

/// <summary>
/// For en-US culture
/// </summary>
public static class CultureEnUsCache
{
    /// <summary>
    /// GetCultureInfo returns a cached read-only instance, so edits throw.
    /// </summary>
    public static readonly CultureInfo Instance = CultureInfo.GetCultureInfo("en-US");
}
