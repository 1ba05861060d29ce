/*
 * Maps weather readings to display colors, CSS classes and labels through threshold bands checked
 * from top to bottom, where the first matching arm wins.
 */
namespace Blazor.Services.View.Helper;

public static class WeatherQualityHelper
{
    /// <summary>
    /// Null matches no relational pattern, so it shares the fallback color with values below 20.
    /// For example, 75 fails &gt;= 80 and takes the second band.
    /// </summary>
    public static string GetQualityColor(double? quality) => quality switch
    {
        >= 80 => "#059669",
        >= 60 => "#ca8a04",
        >= 40 => "#ea580c",
        >= 20 => "#dc2626",
        _ => "#6b7280"
    };

    /// <summary>
    /// Null is matched first so it reads N/A instead of Very Poor; 19.9 gives Very Poor.
    /// </summary>
    public static string GetQualityDescription(double? quality) => quality switch
    {
        null => "N/A",
        >= 80 => "Excellent",
        >= 60 => "Good",
        >= 40 => "Fair",
        >= 20 => "Poor",
        _ => "Very Poor"
    };

    /// <summary>
    /// Lower is better here, so the bands use &lt;= and each boundary belongs to the better class.
    /// For example, 20 gets emerald and 20.1 gets yellow.
    /// </summary>
    public static string GetCloudColorClass(double cloudCover) => cloudCover switch
    {
        <= 20 => "text-emerald-700 dark:text-emerald-300",
        <= 50 => "text-yellow-700 dark:text-yellow-300",
        <= 75 => "text-orange-700 dark:text-orange-300",
        _ => "text-red-700 dark:text-red-300"
    };

    public static string GetRainColorClass(double precipProbability) => precipProbability switch
    {
        <= 10 => "text-emerald-700 dark:text-emerald-300",
        <= 30 => "text-yellow-700 dark:text-yellow-300",
        <= 60 => "text-orange-700 dark:text-orange-300",
        _ => "text-red-700 dark:text-red-300"
    };

    /// <summary>
    /// The bands are uneven: 20.5 and 25 both give orange, while anything above 25, or NaN, gives
    /// red.
    /// </summary>
    public static string GetWindColorClass(double windSpeed) => windSpeed switch
    {
        <= 10 => "text-emerald-700 dark:text-emerald-300",
        <= 20 => "text-yellow-700 dark:text-yellow-300",
        <= 25 => "text-orange-700 dark:text-orange-300",
        _ => "text-red-700 dark:text-red-300"
    };

    public static string GetHumidityColorClass(double humidity) => humidity switch
    {
        <= 50 => "text-emerald-700 dark:text-emerald-300",
        <= 70 => "text-yellow-700 dark:text-yellow-300",
        <= 85 => "text-orange-700 dark:text-orange-300",
        _ => "text-red-700 dark:text-red-300"
    };
}
