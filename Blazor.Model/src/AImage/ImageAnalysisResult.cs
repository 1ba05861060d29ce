using System;
using System.Collections.Generic;

namespace Blazor.Model.AImage
{
    /// <summary>
    /// Represents a rectangular region within an image for targeted analysis
    /// </summary>
    public class ImageRegion
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public ImageRegion() { }

        /// <summary>
        /// Values are not checked: zero or negative sizes, or a region extending past the image
        /// edge, are accepted here.
        /// </summary>
        public ImageRegion(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// Individual star/object detection result
    /// </summary>
    public class StarInfo
    {
        public double X { get; set; }                    // X coordinate in image
        public double Y { get; set; }                    // Y coordinate in image
        public double PeakIntensity { get; set; }        // Maximum pixel value
        public double Flux { get; set; }                 // Total intensity above background
        public int PixelCount { get; set; }             // Number of pixels in detection
        public double Fwhm { get; set; }                // Full Width at Half Maximum
        /// <summary>
        /// For an ideal Gaussian profile HFD equals FWHM. The two drift apart as the profile
        /// departs from Gaussian.
        /// </summary>
        public double Hfd { get; set; }                 // Half Flux Diameter
        /// <summary>
        /// Unlike ellipticity, eccentricity is sqrt(1 − b²/a²): axes of 4 and 3 give sqrt(7/16) ≈
        /// 0.66.
        /// </summary>
        public double Eccentricity { get; set; }        // Star roundness (0=perfect circle)
        public double SemiMajorAxis { get; set; }       // ACP: semimajor
        public double SemiMinorAxis { get; set; }       // ACP: semiminor
        public double Theta { get; set; }               // ACP: orientation
        public double DetectedRadius { get; set; }      // ACP-style blob radius in pixels
        public double LocalBackground { get; set; }     // Background in star's neighborhood
        public double LocalNoise { get; set; }          // Noise in star's neighborhood
        /// <summary>
        /// A small count makes LocalNoise, and so this star's SNR, less reliable.
        /// </summary>
        public int BackgroundSampleCount { get; set; }  // Local annulus sample count
        public double SignalToNoiseRatio { get; set; }  // Star's individual SNR
    }

    /// <summary>
    /// Complete analysis result for an astronomical image
    /// </summary>
    public class ImageAnalysisResult
    {
        // Basic Star Statistics
        public int StarCount { get; set; }
        public double AverageFwhm { get; set; }
        public double AverageHfd { get; set; }
        public double AverageEccentricity { get; set; }

        // Image-Level Background/Noise
        public double BackgroundLevel { get; set; }
        public double NoiseLevel { get; set; }
        public double SignalToNoiseRatio { get; set; }

        // Gradient / tile-median background signature.
        public int BackgroundSignatureColumns { get; set; }
        public int BackgroundSignatureRows { get; set; }
        public double BackgroundGradientStrength { get; set; }
        /// <summary>
        /// Expected to hold Columns × Rows values, e.g. 4 × 3 = 12 tiles, but nothing here enforces
        /// the count.
        /// </summary>
        public List<double> BackgroundSignatureTiles { get; set; } = new();

        // Direct measurements (not in metadata)
        public double MedianAdu { get; set; }
        /// <summary>
        /// StarCount is stored separately, so this class does not keep it equal to
        /// DetectedStars.Count.
        /// </summary>
        public List<StarInfo> DetectedStars { get; set; } = new();
    }
}
