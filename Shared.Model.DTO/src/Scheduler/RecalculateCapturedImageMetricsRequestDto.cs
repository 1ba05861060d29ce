/*
 * Optional quality and position metrics for one captured image. Every field is nullable, so any
 * metric can be left unset without a placeholder number.
 */
using System;

namespace Shared.Model.DTO.Scheduler
{
    public class RecalculateCapturedImageMetricsRequestDto
    {
        public double? AverageFwhm { get; set; }
        public double? HfdPixels { get; set; }
        public int? StarCount { get; set; }
        public double? Snr { get; set; }
        public double? Eccentricity { get; set; }
        public double? MedianAdu { get; set; }
        public double? BackgroundMean { get; set; }
        public double? BackgroundNoise { get; set; }
        public double? AltitudeDegrees { get; set; }
        public double? Airmass { get; set; }
        /// <summary>
        /// Nullable like the metrics, so a request can carry values with no analysis time.
        /// </summary>
        public DateTime? AnalyzedAtUtc { get; set; }
    }
}
