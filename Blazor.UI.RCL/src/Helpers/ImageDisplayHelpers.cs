namespace Blazor.UI.RCL.Helpers;

/// <summary>
/// Shared helper methods for rendering astro image thumbnails with consistent
/// filter name colors and metric score color coding across all UI components.
/// </summary>
public static class ImageDisplayHelpers
{
    /// <summary>
    /// Returns Tailwind CSS classes for a filter badge color (background + text).
    /// </summary>
    public static string GetFilterBadgeClass(string? filter)
    {
        // Matching is case-insensitive through ToUpper, so "ha" and "Ha" share a colour; a null
        // filter falls to the grey default.
        return filter?.ToUpper() switch
        {
            "L" => "bg-gray-200 text-gray-800 dark:bg-gray-600 dark:text-gray-200",
            "R" => "bg-red-200 text-red-800 dark:bg-red-900 dark:text-red-200",
            "G" => "bg-green-200 text-green-800 dark:bg-green-900 dark:text-green-200",
            "B" => "bg-blue-200 text-blue-800 dark:bg-blue-900 dark:text-blue-200",
            "HA" or "H" => "bg-rose-300 text-rose-900 dark:bg-rose-800 dark:text-rose-200",
            "O3" or "OIII" => "bg-cyan-200 text-cyan-800 dark:bg-cyan-800 dark:text-cyan-200",
            "S2" or "SII" => "bg-amber-200 text-amber-800 dark:bg-amber-800 dark:text-amber-200",
            _ => "bg-gray-200 text-gray-700 dark:bg-gray-600 dark:text-gray-300"
        };
    }

    /// <summary>
    /// HFR color coding. Lower is better.
    /// </summary>
    public static string GetHfrClass(double? hfr) => hfr switch
    {
        < 2.5 => "text-green-600 dark:text-green-400",
        < 4.0 => "text-yellow-600 dark:text-yellow-400",
        >= 4.0 => "text-red-600 dark:text-red-400",
        _ => ""
    };

    /// <summary>
    /// Guiding RMS color coding in arcsec. Lower is better.
    /// </summary>
    public static string GetRmsClass(double? rms) => rms switch
    {
        <= 0.6 => "text-green-600 dark:text-green-400",
        <= 1.0 => "text-yellow-600 dark:text-yellow-400",
        <= 1.5 => "text-orange-500 dark:text-orange-400",
        > 1.5 => "text-red-600 dark:text-red-400",
        _ => ""
    };

    /// <summary>
    /// SNR color coding. Higher is better.
    /// </summary>
    public static string GetSnrClass(double? snr) => snr switch
    {
        > 20 => "text-green-600 dark:text-green-400",
        > 10 => "text-yellow-600 dark:text-yellow-400",
        <= 10 => "text-red-600 dark:text-red-400",
        _ => ""
    };

    /// <summary>
    /// Eccentricity color coding. Lower is better (round stars).
    /// </summary>
    public static string GetEccentricityClass(double? ecc) => ecc switch
    {
        < 0.5 => "text-green-600 dark:text-green-400",
        < 0.7 => "text-yellow-600 dark:text-yellow-400",
        >= 0.7 => "text-red-600 dark:text-red-400",
        _ => ""
    };

    /// <summary>
    /// Format exposure time from seconds into a human-readable string.
    /// e.g. 300 -> "5.0m", 45 -> "45s"
    /// </summary>
    public static string FormatExposureTime(double seconds)
    {
        // 300 gives "5.0m" and 90 gives "1.5m"; below 60, 45.6 rounds to "46s".
        if (seconds >= 60)
            return $"{seconds / 60:F1}m";
        return $"{seconds:F0}s";
    }

    public static string FormatIntegrationTime(double totalSeconds)
    {
        // Both parts are truncated, so any remaining seconds are dropped: 5430 gives "1h 30m" and
        // 59 gives "0m".
        var hours = (int)(totalSeconds / 3600);
        var minutes = (int)((totalSeconds % 3600) / 60);
        if (hours > 0)
            return minutes > 0 ? $"{hours}h {minutes}m" : $"{hours}h";
        return $"{minutes}m";
    }

    /// <summary>
    /// Splits decimal hours into sexagesimal form, e.g. 5.5 gives "05h 30m 00.0s"; seconds are
    /// rounded for display, so a value just under 60 can print as "60.0".
    /// </summary>
    public static string FormatRA(double raHours)
    {
        var h = (int)raHours;
        var m = (int)((raHours - h) * 60);
        var s = ((raHours - h) * 60 - m) * 60;
        return $"{h:D2}h {m:D2}m {s:00.0}s";
    }

    public static string FormatDec(double decDegrees)
    {
        // The sign is taken before Math.Abs so that values between -1 and 0 keep their minus, e.g.
        // -0.5 gives "-0° 30' 00.0\"".
        var sign = decDegrees >= 0 ? "+" : "-";
        var abs = Math.Abs(decDegrees);
        var d = (int)abs;
        var m = (int)((abs - d) * 60);
        var s = ((abs - d) * 60 - m) * 60;
        return $"{sign}{d}° {m:D2}' {s:00.0}\"";
    }

    /// <summary>
    /// Returns the thumbnail to display in the UI.
    /// By default the higher resolution thumbnail is preferred.
    /// </summary>
    public static string? GetPreferredThumbnail(
        string? thumbnailBase64,
        string? microThumbnailBase64,
        bool preferFullThumbnail = true)
    {
        // Both payloads are normalised first, so a blank full thumbnail falls back to the micro
        // one instead of winning the ?? test.
        thumbnailBase64 = NormalizeThumbnailPayload(thumbnailBase64);
        microThumbnailBase64 = NormalizeThumbnailPayload(microThumbnailBase64);

        return preferFullThumbnail
            ? thumbnailBase64 ?? microThumbnailBase64
            : microThumbnailBase64 ?? thumbnailBase64;
    }

    /// <summary>True when either full or micro thumbnail is available.</summary>
    public static bool HasDisplayableThumbnail(string? thumbnailBase64, string? microThumbnailBase64)
        => !string.IsNullOrWhiteSpace(GetPreferredThumbnail(thumbnailBase64, microThumbnailBase64));

    /// <summary>
    /// Removes a leading "data:...," prefix so that only the raw base64 remains; blank input
    /// becomes null.
    /// </summary>
    private static string? NormalizeThumbnailPayload(string? base64)
    {
        if (string.IsNullOrWhiteSpace(base64))
            return null;

        var value = base64.Trim();
        var commaIndex = value.IndexOf(',');
        // The prefix is cut only when the value starts with "data:" and a comma exists; otherwise
        // the trimmed value is kept as is.
        if (value.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && commaIndex >= 0)
            return value[(commaIndex + 1)..].Trim();

        return value;
    }
}
