namespace Blazor.UI.RCL.Helpers;

/// <summary>
/// Semantic color bands for imaging progress so panels, mosaics, and session glance all match.
/// Fill bars stay brighter; accent text is darker in light mode for WCAG on pale fills.
/// </summary>
public static class ProgressDisplayHelper
{
    /// <summary>Progress bar fill (saturated, used on tracks and strips).</summary>
    public static string GetProgressFillClass(double percentage)
    {
        // Bands are checked top-down, so each threshold is a lower bound: 100+ green, 66 to under
        // 100 yellow, 33 to under 66 orange, anything lower (including negatives) red. Keep the
        // three methods' thresholds identical.
        if (percentage >= 100)
            return "bg-green-500 dark:bg-green-600";
        if (percentage >= 66)
            return "bg-yellow-500 dark:bg-yellow-600";
        if (percentage >= 33)
            return "bg-orange-500 dark:bg-orange-600";
        return "bg-red-500 dark:bg-red-600";
    }

    /// <summary>Progress % text and status icon color (AA-friendly in light + dark).</summary>
    public static string GetProgressAccentTextClass(double percentage)
    {
        // Same bands as the fill class; only the shades differ, darker in light mode so text stays
        // readable on the pale fills.
        if (percentage >= 100)
            return "text-green-600 dark:text-green-400";
        if (percentage >= 66)
            return "text-yellow-600 dark:text-yellow-400";
        if (percentage >= 33)
            return "text-orange-600 dark:text-orange-400";
        return "text-red-600 dark:text-red-400";
    }

    /// <summary>
    /// Soft border + tint for inline status summaries (readable in light + dark).
    /// </summary>
    public static string GetProgressSoftPanelClass(double percentage)
    {
        // Same bands again; values above 100 stay green rather than falling through.
        if (percentage >= 100)
            return "border-green-200 bg-green-50/80 dark:border-green-900/50 dark:bg-green-950/20";
        if (percentage >= 66)
            return "border-yellow-200 bg-yellow-50/80 dark:border-yellow-900/50 dark:bg-yellow-950/20";
        if (percentage >= 33)
            return "border-orange-200 bg-orange-50/80 dark:border-orange-900/50 dark:bg-orange-950/20";
        return "border-red-200 bg-red-50/80 dark:border-red-900/50 dark:bg-red-950/20";
    }
}
