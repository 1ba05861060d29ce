/*
 * Holds the shared settings and statistics helpers for astrometry services. Subclasses implement
 * AnalyzeImageAsync and can turn their detected sources into metrics with CalculateQualityMetrics,
 * which uses the median and standard-deviation helpers. GetImageQualityMetrics returns whatever
 * _lastQualityMetrics holds, which is an empty instance until a subclass assigns it. The detection
 * settings are exposed through properties that clamp each value on assignment.
 */
using Blazor.Model.Astrometry;
using Blazor.Services.Core.Astrometry.Interfaces;
using Microsoft.Extensions.Logging;

namespace Blazor.Services.Core.Astrometry
{
    /// <summary>
    /// Abstract base class for astrometry services with shared functionality
    /// </summary>
    public abstract class BaseAstrometryService : IAstrometryService, IDisposable
    {
        #region Protected Fields

        protected readonly ILogger<BaseAstrometryService> _logger;
        protected bool _disposed;
        /// <summary>
        /// Nothing in this class sets this, so it stays 0 unless a subclass assigns it, and then no
        /// seeing value is computed.
        /// </summary>
        protected double _pixelScale;
        protected double _saturationLevel;
        protected ImageQualityMetrics _lastQualityMetrics = new ImageQualityMetrics();
        protected double _minStarSize = 1.5; // Minimum FWHM in pixels
        protected double _maxStarSize = 20.0; // Maximum FWHM in pixels
        protected double _detectionThreshold = 2.5; // Sigma above background

        #endregion

        protected BaseAstrometryService(ILogger<BaseAstrometryService> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #region IAstrometryService Implementation

        public abstract Task<AstrometryResult> AnalyzeImageAsync(
            ushort[] imageData,
            int width,
            int height,
            double? pixelSize = null,
            double? focalLength = null);

        public ImageQualityMetrics GetImageQualityMetrics()
        {
            // Returns the stored instance itself rather than a copy.
            return _lastQualityMetrics;
        }

        public double MinStarSize
        {
            get => _minStarSize;
            // Clamped to the range 0.5 to 10, so 12 becomes 10 and 0.2 becomes 0.5.
            set => _minStarSize = Math.Max(0.5, Math.Min(10.0, value));
        }

        public double MaxStarSize
        {
            get => _maxStarSize;
            // The lower bound comes from the current MinStarSize. With a minimum of 1.5, setting 2
            // gives 2.5. Raising MinStarSize later does not adjust this value, so set the minimum
            // first.
            set => _maxStarSize = Math.Max(MinStarSize + 1, Math.Min(100.0, value));
        }

        public double DetectionThreshold
        {
            get => _detectionThreshold;
            // Clamped to the range 0.1 to 10 sigma.
            set => _detectionThreshold = Math.Max(0.1, Math.Min(10.0, value));
        }

        public double SaturationLevel
        {
            get => _saturationLevel;
            // Negative values become 0. There is no upper bound.
            set => _saturationLevel = Math.Max(0, value);
        }

        #endregion

        #region Protected Helper Methods

        /// <summary>
        /// Calculate image quality metrics from detected sources
        /// </summary>
        protected ImageQualityMetrics CalculateQualityMetrics(
            IReadOnlyList<DetectedSource> sources,
            double backgroundLevel,
            double backgroundNoise)
        {
            var metrics = new ImageQualityMetrics
            {
                BackgroundLevel = backgroundLevel,
                BackgroundNoise = backgroundNoise,
                SourceCount = sources.Count,
                SaturatedSources = sources.Count(s => s.IsSaturated)
            };

            // Average throws on an empty sequence, so with no sources the averages, medians and
            // seeing keep their defaults.
            if (sources.Count > 0)
            {
                // Calculate statistics
                var fwhmValues = sources.Select(s => s.Fwhm).ToList();
                metrics.AverageFwhm = fwhmValues.Average();
                metrics.MedianFwhm = CalculateMedian(fwhmValues);
                metrics.FwhmStdDev = CalculateStandardDeviation(fwhmValues);

                var ellipticities = sources.Select(s => s.Ellipticity).ToList();
                metrics.AverageEllipticity = ellipticities.Average();
                metrics.MedianEllipticity = CalculateMedian(ellipticities);

                var snrValues = sources.Select(s => s.SignalToNoise).ToList();
                metrics.AverageSignalToNoise = snrValues.Average();
                metrics.MedianSignalToNoise = CalculateMedian(snrValues);

                // Convert FWHM to arcseconds if pixel scale is known
                if (_pixelScale > 0)
                {
                    // Uses the median rather than the average, so a few outlier sources shift it
                    // less. For example, 3 px at 1.2 arcsec per pixel gives 3.6.
                    metrics.SeeingArcseconds = metrics.MedianFwhm * _pixelScale;
                }
            }

            return metrics;
        }

        /// <summary>
        /// Calculate median of a list of values
        /// </summary>
        protected double CalculateMedian(IList<double> values)
        {
            if (values == null || values.Count == 0)
                return 0;

            var sorted = values.OrderBy(v => v).ToList();
            // For [4,1,3,2], the sorted list is [1,2,3,4] and mid is 2, so the result is (2+3)/2 =
            // 2.5. For three values, mid is 1, which is the middle element.
            var mid = sorted.Count / 2;

            if (sorted.Count % 2 == 0)
                return (sorted[mid - 1] + sorted[mid]) / 2.0;
            else
                return sorted[mid];
        }

        /// <summary>
        /// Calculate standard deviation
        /// </summary>
        protected double CalculateStandardDeviation(IList<double> values)
        {
            if (values == null || values.Count < 2)
                return 0;

            var avg = values.Average();
            var sum = values.Sum(v => Math.Pow(v - avg, 2));
            // Divides by n-1, giving the sample deviation. For [2,4], the average is 3, the
            // squared sum is 2, and the result is sqrt(2) ≈ 1.414.
            return Math.Sqrt(sum / (values.Count - 1));
        }

        #endregion

        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Only sets the flag. Subclasses override this to release their own resources.
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
