using Blazor.Model.AImage;
using Blazor.Services.Core.AImage.Interfaces;
using Microsoft.Extensions.Logging;

namespace Blazor.Services.Core.AImage;

/// <summary>
/// Star detection and image statistics on 16-bit frames.
/// </summary>
/// <remarks>
/// <para>
/// Background and noise are a sigma-clipped mean and standard deviation of the pixels. Stars are
/// the 8-connected groups of pixels above background + sigma × noise with at least
/// <see cref="MinimumStarPixels"/> pixels (fewer are hot pixels or noise). Each star is then
/// measured in a circular aperture around its flux-weighted centroid, against the median of an
/// annulus around it:
/// HFD is twice the radius holding half the aperture flux; FWHM is the diameter of a disc whose
/// area equals the pixels at or above half the peak; axes, orientation and eccentricity
/// (sqrt(1 − b²/a²)) come from the second moments of the pixels above a tenth of the peak.
/// Stars whose peak reaches <see cref="SaturationLevel"/> count as stars but are left out of the
/// shape averages, since their flattened cores widen FWHM and HFD.
/// </para>
/// </remarks>
public sealed class AstroImageAnalyzerService : IAstroImageAnalyzerService
{
    private const int MinimumStarPixels = 3;
    private const double SaturationLevel = 65000d;
    private const int SignatureColumns = 4;
    private const int SignatureRows = 3;
    /// <summary>
    /// The review analysis measures at most this many stars (the brightest), and estimates the
    /// background from at most ReviewBackgroundSamples pixels.
    /// </summary>
    private const int ReviewMaxMeasuredStars = 400;
    private const int FullBackgroundSamples = 1_000_000;
    private const int ReviewBackgroundSamples = 200_000;

    private readonly ILogger<AstroImageAnalyzerService> _logger;

    public AstroImageAnalyzerService(ILogger<AstroImageAnalyzerService> logger)
    {
        _logger = logger;
    }

    public Task<ImageAnalysisResult> AnalyzeImageAsync(
        ushort[] imageData,
        int width,
        int height,
        double sigma = 3.0,
        ImageRegion? region = null)
    {
        return Task.Run(() => Analyze(imageData, width, height, sigma, region, FullBackgroundSamples, int.MaxValue));
    }

    public Task<ImageAnalysisResult> AnalyzeImageForReviewAsync(
        ushort[] imageData,
        int width,
        int height,
        double sigma = 3.0)
    {
        return Task.Run(() => Analyze(imageData, width, height, sigma, null, ReviewBackgroundSamples, ReviewMaxMeasuredStars));
    }

    private ImageAnalysisResult Analyze(
        ushort[] imageData,
        int width,
        int height,
        double sigma,
        ImageRegion? region,
        int maxBackgroundSamples,
        int maxMeasuredStars)
    {
        ArgumentNullException.ThrowIfNull(imageData);
        if (width <= 0 || height <= 0 || imageData.Length < (long)width * height)
            throw new ArgumentException($"Pixel data of length {imageData.Length} does not hold a {width}x{height} image.", nameof(imageData));
        if (sigma <= 0)
            sigma = 3.0;

        // The region is clipped to the image; an empty clip analyses nothing.
        var x0 = Math.Clamp(region?.X ?? 0, 0, width);
        var y0 = Math.Clamp(region?.Y ?? 0, 0, height);
        var x1 = region == null ? width : Math.Clamp(region.X + region.Width, x0, width);
        var y1 = region == null ? height : Math.Clamp(region.Y + region.Height, y0, height);
        var bounds = new Bounds(x0, y0, x1, y1);

        var result = new ImageAnalysisResult();
        if (bounds.Width == 0 || bounds.Height == 0)
            return result;

        var (background, noise, median) = EstimateBackground(imageData, width, bounds, maxBackgroundSamples);
        result.BackgroundLevel = background;
        result.NoiseLevel = noise;
        result.MedianAdu = median;

        FillBackgroundSignature(result, imageData, width, bounds);

        // With no noise at all (a flat synthetic frame) one ADU stands in, so a threshold exists.
        var threshold = background + sigma * Math.Max(noise, 1d);
        var blobs = FindBlobs(imageData, width, bounds, threshold);
        result.StarCount = blobs.Count;

        var stars = new List<StarInfo>();
        foreach (var blob in blobs.OrderByDescending(b => b.Peak).Take(maxMeasuredStars))
        {
            var star = MeasureStar(imageData, width, height, blob, background, noise);
            if (star != null)
                stars.Add(star);
        }

        result.DetectedStars = stars.OrderByDescending(s => s.Flux).ToList();

        var shapeStars = stars.Where(s => s.PeakIntensity < SaturationLevel && s.Hfd > 0 && s.Fwhm > 0).ToList();
        if (shapeStars.Count == 0)
            shapeStars = stars.Where(s => s.Hfd > 0 && s.Fwhm > 0).ToList();

        if (shapeStars.Count > 0)
        {
            result.AverageFwhm = shapeStars.Average(s => s.Fwhm);
            result.AverageHfd = shapeStars.Average(s => s.Hfd);
            result.AverageEccentricity = shapeStars.Average(s => s.Eccentricity);
        }

        // The image SNR is the median of the stars' own SNR; without stars it is 0.
        result.SignalToNoiseRatio = stars.Count == 0 ? 0 : Median(stars.Select(s => s.SignalToNoiseRatio).ToList());

        _logger.LogDebug(
            "Analyzed {Width}x{Height}: background {Background:F1}, noise {Noise:F2}, {StarCount} stars, HFD {Hfd:F2}",
            bounds.Width, bounds.Height, background, noise, result.StarCount, result.AverageHfd);

        return result;
    }

    private readonly record struct Bounds(int X0, int Y0, int X1, int Y1)
    {
        public int Width => X1 - X0;
        public int Height => Y1 - Y0;
    }

    private sealed class Blob
    {
        public int PixelCount;
        public double Peak;
        public int PeakX;
        public int PeakY;
    }

    #region Background

    /// <summary>
    /// Sigma-clipped (3σ, up to five passes, σ from the MAD) mean and standard deviation of an
    /// evenly strided sample of the region, and the plain median of that sample.
    /// </summary>
    private static (double Background, double Noise, double Median) EstimateBackground(ushort[] data, int width, Bounds bounds, int maxSamples)
    {
        var samples = SampleRegion(data, width, bounds, maxSamples);
        var median = MedianOfUShorts(samples);

        var values = samples.Select(v => (double)v).ToArray();
        var center = (double)median;
        var spread = 1.4826 * MedianAbsoluteDeviation(values, center);
        var kept = values;

        for (var pass = 0; pass < 5 && spread > 0; pass++)
        {
            var low = center - 3 * spread;
            var high = center + 3 * spread;
            var next = kept.Where(v => v >= low && v <= high).ToArray();
            if (next.Length == 0 || next.Length == kept.Length)
            {
                kept = next.Length == 0 ? kept : next;
                break;
            }

            kept = next;
            center = Median(kept.ToList());
            spread = 1.4826 * MedianAbsoluteDeviation(kept, center);
        }

        var mean = kept.Average();
        var variance = kept.Length > 1 ? kept.Sum(v => (v - mean) * (v - mean)) / (kept.Length - 1) : 0;
        return (mean, Math.Sqrt(variance), median);
    }

    private static ushort[] SampleRegion(ushort[] data, int width, Bounds bounds, int maxSamples)
    {
        var total = (long)bounds.Width * bounds.Height;
        var step = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(total / (double)maxSamples)));
        var samples = new List<ushort>((int)Math.Min(total, maxSamples + 2L * (bounds.Width + bounds.Height)));
        for (var y = bounds.Y0; y < bounds.Y1; y += step)
        {
            var row = y * width;
            for (var x = bounds.X0; x < bounds.X1; x += step)
                samples.Add(data[row + x]);
        }

        return samples.ToArray();
    }

    /// <summary>
    /// Median of each tile of a 4 × 3 grid, row by row from the top left; the gradient strength is
    /// the spread of the tile medians (highest − lowest) over the overall background noise, so 0
    /// means an even sky.
    /// </summary>
    private static void FillBackgroundSignature(ImageAnalysisResult result, ushort[] data, int width, Bounds bounds)
    {
        var columns = Math.Min(SignatureColumns, bounds.Width);
        var rows = Math.Min(SignatureRows, bounds.Height);
        var tiles = new List<double>(columns * rows);

        for (var row = 0; row < rows; row++)
        {
            var ty0 = bounds.Y0 + bounds.Height * row / rows;
            var ty1 = bounds.Y0 + bounds.Height * (row + 1) / rows;
            for (var column = 0; column < columns; column++)
            {
                var tx0 = bounds.X0 + bounds.Width * column / columns;
                var tx1 = bounds.X0 + bounds.Width * (column + 1) / columns;
                tiles.Add(MedianOfUShorts(SampleRegion(data, width, new Bounds(tx0, ty0, tx1, ty1), 50_000)));
            }
        }

        result.BackgroundSignatureColumns = columns;
        result.BackgroundSignatureRows = rows;
        result.BackgroundSignatureTiles = tiles;
        result.BackgroundGradientStrength = tiles.Count == 0
            ? 0
            : (tiles.Max() - tiles.Min()) / Math.Max(result.NoiseLevel, 1d);
    }

    #endregion

    #region Detection

    private static List<Blob> FindBlobs(ushort[] data, int width, Bounds bounds, double threshold)
    {
        var blobs = new List<Blob>();
        var visited = new bool[bounds.Width * bounds.Height];
        var stack = new Stack<int>();

        for (var y = bounds.Y0; y < bounds.Y1; y++)
        {
            for (var x = bounds.X0; x < bounds.X1; x++)
            {
                var local = (y - bounds.Y0) * bounds.Width + (x - bounds.X0);
                if (visited[local] || data[y * width + x] <= threshold)
                    continue;

                var blob = new Blob();
                visited[local] = true;
                stack.Push(local);
                while (stack.Count > 0)
                {
                    var current = stack.Pop();
                    var cx = current % bounds.Width + bounds.X0;
                    var cy = current / bounds.Width + bounds.Y0;
                    var value = data[cy * width + cx];
                    blob.PixelCount++;
                    if (value > blob.Peak)
                    {
                        blob.Peak = value;
                        blob.PeakX = cx;
                        blob.PeakY = cy;
                    }

                    for (var ny = Math.Max(cy - 1, bounds.Y0); ny <= Math.Min(cy + 1, bounds.Y1 - 1); ny++)
                    {
                        for (var nx = Math.Max(cx - 1, bounds.X0); nx <= Math.Min(cx + 1, bounds.X1 - 1); nx++)
                        {
                            var neighbour = (ny - bounds.Y0) * bounds.Width + (nx - bounds.X0);
                            if (visited[neighbour] || data[ny * width + nx] <= threshold)
                                continue;
                            visited[neighbour] = true;
                            stack.Push(neighbour);
                        }
                    }
                }

                if (blob.PixelCount >= MinimumStarPixels)
                    blobs.Add(blob);
            }
        }

        return blobs;
    }

    #endregion

    #region Measurement

    /// <summary>
    /// Null when the aperture holds no positive flux above the local background.
    /// </summary>
    private static StarInfo? MeasureStar(ushort[] data, int width, int height, Blob blob, double globalBackground, double globalNoise)
    {
        var detectedRadius = Math.Sqrt(blob.PixelCount / Math.PI);
        var apertureRadius = Math.Clamp(1.5 * detectedRadius + 2, 4, 30);

        // Local background: median and MAD noise of an annulus from aperture + 2 to aperture + 6.
        var innerRadius = apertureRadius + 2;
        var outerRadius = apertureRadius + 6;
        var annulus = new List<double>();
        ForEachPixel(width, height, blob.PeakX, blob.PeakY, outerRadius, (x, y, distance) =>
        {
            if (distance >= innerRadius)
                annulus.Add(data[y * width + x]);
        });

        var localBackground = annulus.Count >= 8 ? Median(annulus) : globalBackground;
        var localNoise = annulus.Count >= 8 ? 1.4826 * MedianAbsoluteDeviation(annulus.ToArray(), localBackground) : globalNoise;
        if (localNoise <= 0)
            localNoise = Math.Max(globalNoise, 1d);

        // Flux-weighted centroid, refined once around the first estimate.
        double centerX = blob.PeakX, centerY = blob.PeakY;
        for (var pass = 0; pass < 2; pass++)
        {
            double sum = 0, sumX = 0, sumY = 0;
            ForEachPixel(width, height, centerX, centerY, apertureRadius, (x, y, _) =>
            {
                var signal = data[y * width + x] - localBackground;
                if (signal <= 0)
                    return;
                sum += signal;
                sumX += signal * x;
                sumY += signal * y;
            });

            if (sum <= 0)
                return null;
            centerX = sumX / sum;
            centerY = sumY / sum;
        }

        var peak = blob.Peak - localBackground;
        if (peak <= 0)
            return null;

        // Aperture flux, half-maximum area and thresholded second moments.
        double flux = 0;
        var pixelCount = 0;
        var halfMaximumPixels = 0;
        double momentSum = 0, mxx = 0, myy = 0, mxy = 0;
        var samples = new List<(double Radius, double Signal)>();
        const int subSteps = 4;
        ForEachPixel(width, height, centerX, centerY, apertureRadius, (x, y, _) =>
        {
            var signal = data[y * width + x] - localBackground;
            flux += signal;
            pixelCount++;
            if (signal >= peak / 2)
                halfMaximumPixels++;

            if (signal >= peak * 0.1)
            {
                var dx = x - centerX;
                var dy = y - centerY;
                momentSum += signal;
                mxx += signal * dx * dx;
                myy += signal * dy * dy;
                mxy += signal * dx * dy;
            }

            // Each pixel is split into 4 × 4 parts so the half-flux radius is not stepped by whole
            // pixels.
            for (var sy = 0; sy < subSteps; sy++)
            {
                for (var sx = 0; sx < subSteps; sx++)
                {
                    var px = x - 0.5 + (sx + 0.5) / subSteps - centerX;
                    var py = y - 0.5 + (sy + 0.5) / subSteps - centerY;
                    samples.Add((Math.Sqrt(px * px + py * py), signal / (subSteps * subSteps)));
                }
            }
        });

        if (flux <= 0 || momentSum <= 0)
            return null;

        var hfd = 2 * HalfFluxRadius(samples, flux);
        var fwhm = 2 * Math.Sqrt(halfMaximumPixels / Math.PI);

        mxx /= momentSum;
        myy /= momentSum;
        mxy /= momentSum;
        var trace = (mxx + myy) / 2;
        var root = Math.Sqrt(Math.Max(0, (mxx - myy) * (mxx - myy) / 4 + mxy * mxy));
        var majorVariance = trace + root;
        var minorVariance = Math.Max(0, trace - root);
        var semiMajor = Math.Sqrt(majorVariance);
        var semiMinor = Math.Sqrt(minorVariance);
        var eccentricity = majorVariance > 0 ? Math.Sqrt(Math.Max(0, 1 - minorVariance / majorVariance)) : 0;
        var theta = 0.5 * Math.Atan2(2 * mxy, mxx - myy) * 180 / Math.PI;

        return new StarInfo
        {
            X = centerX,
            Y = centerY,
            PeakIntensity = blob.Peak,
            Flux = flux,
            PixelCount = blob.PixelCount,
            Fwhm = fwhm,
            Hfd = hfd,
            Eccentricity = eccentricity,
            SemiMajorAxis = semiMajor,
            SemiMinorAxis = semiMinor,
            Theta = theta,
            DetectedRadius = detectedRadius,
            LocalBackground = localBackground,
            LocalNoise = localNoise,
            BackgroundSampleCount = annulus.Count,
            // Background-limited: the aperture's summed noise is noise × sqrt(pixels).
            SignalToNoiseRatio = flux / (localNoise * Math.Sqrt(Math.Max(pixelCount, 1)))
        };
    }

    /// <summary>
    /// The radius where the cumulative signal, taken outward from the centroid, reaches half the
    /// aperture flux, interpolated between samples.
    /// </summary>
    private static double HalfFluxRadius(List<(double Radius, double Signal)> samples, double totalFlux)
    {
        samples.Sort((a, b) => a.Radius.CompareTo(b.Radius));
        var half = totalFlux / 2;
        double cumulative = 0;
        double previousRadius = 0;
        foreach (var (radius, signal) in samples)
        {
            var next = cumulative + signal;
            if (next >= half && signal > 0)
            {
                var fraction = (half - cumulative) / signal;
                return previousRadius + (radius - previousRadius) * fraction;
            }

            cumulative = next;
            previousRadius = radius;
        }

        return previousRadius;
    }

    private static void ForEachPixel(int width, int height, double centerX, double centerY, double radius, Action<int, int, double> action)
    {
        var minX = Math.Max(0, (int)Math.Floor(centerX - radius));
        var maxX = Math.Min(width - 1, (int)Math.Ceiling(centerX + radius));
        var minY = Math.Max(0, (int)Math.Floor(centerY - radius));
        var maxY = Math.Min(height - 1, (int)Math.Ceiling(centerY + radius));
        for (var y = minY; y <= maxY; y++)
        {
            for (var x = minX; x <= maxX; x++)
            {
                var dx = x - centerX;
                var dy = y - centerY;
                var distance = Math.Sqrt(dx * dx + dy * dy);
                if (distance <= radius)
                    action(x, y, distance);
            }
        }
    }

    #endregion

    #region Statistics

    private static ushort MedianOfUShorts(ushort[] values)
    {
        if (values.Length == 0)
            return 0;

        // A histogram median: exact for 16-bit data and linear in the sample count.
        var histogram = new int[65536];
        foreach (var value in values)
            histogram[value]++;

        var target = (values.Length - 1) / 2;
        var seen = 0;
        for (var i = 0; i < histogram.Length; i++)
        {
            seen += histogram[i];
            if (seen > target)
                return (ushort)i;
        }

        return ushort.MaxValue;
    }

    private static double Median(List<double> values)
    {
        if (values.Count == 0)
            return 0;

        var sorted = values.OrderBy(v => v).ToList();
        var middle = sorted.Count / 2;
        return sorted.Count % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2;
    }

    private static double MedianAbsoluteDeviation(double[] values, double center)
    {
        return Median(values.Select(v => Math.Abs(v - center)).ToList());
    }

    #endregion
}
