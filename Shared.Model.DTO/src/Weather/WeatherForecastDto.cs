/*
 * Holds one dated forecast entry and maps its ObservingQuality score onto a label and a hex color
 * through matching bands.
 */
namespace Shared.Model.DTO.Weather
{
    public class WeatherForecastDto
    {
        public DateTime Date { get; set; }
        public double CloudCoverPercent { get; set; }
        public double SeeingQuality { get; set; }
        public double PrecipitationProbability { get; set; }
        public double Humidity { get; set; }
        public double WindSpeed { get; set; }
        public double Temperature { get; set; }
        public double ObservingQuality { get; set; }
        /// <summary>
        /// Bands are tested top-down with inclusive lower bounds, so 80 gives Excellent, 79.9 gives
        /// Good, and anything under 20, including negatives and NaN, gives Very Poor.
        /// </summary>
        public string QualityDescription => ObservingQuality switch
        {
            >= 80 => "Excellent",
            >= 60 => "Good",
            >= 40 => "Fair",
            >= 20 => "Poor",
            _ => "Very Poor"
        };
        /// <summary>
        /// Uses the same thresholds as QualityDescription, so the label and color only stay paired
        /// if both switches are changed together.
        /// </summary>
        public string QualityColor => ObservingQuality switch
        {
            >= 80 => "#10b981", // green
            >= 60 => "#eab308", // yellow
            >= 40 => "#f97316", // orange
            >= 20 => "#ef4444", // red
            _ => "#991b1b" // dark red
        };
    }
}
