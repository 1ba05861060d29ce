using Blazor.Model.Astrometry;

namespace Blazor.Services.Core.Astrometry.Interfaces;

/// <summary>
/// Interface for astrometry service to enable loose coupling and proper dependency injection
/// </summary>
public interface IAstrometryService : IDisposable
{
    /// <summary>
    /// Analyzes an astronomical image to detect and measure stars
    /// </summary>
    /// <param name="imageData">16-bit grayscale image where higher values = brighter pixels</param>
    /// <param name="width">Width of the image in pixels</param>
    /// <param name="height">Height of the image in pixels</param>
    /// <param name="pixelSize">Physical pixel size in micrometers (optional, enables arcsec measurements)</param>
    /// <param name="focalLength">Telescope focal length in millimeters (optional, enables arcsec measurements)</param>
    /// <returns>Analysis results containing detected stars and measurements</returns>
    Task<AstrometryResult> AnalyzeImageAsync(ushort[] imageData, int width, int height, 
                                             double? pixelSize = null, double? focalLength = null);
    
    /// <summary>
    /// Gets quality metrics from the latest analysis
    /// </summary>
    ImageQualityMetrics GetImageQualityMetrics();
    
    /// <summary>
    /// Configuration properties for fine-tuning star detection
    /// </summary>
    double MinStarSize { get; set; }
    /// <summary>
    /// Together with MinStarSize, this bounds which detected blobs count as stars.
    /// </summary>
    double MaxStarSize { get; set; }
    /// <summary>
    /// Multiplier used to decide which pixels are star candidates, so higher values give fewer
    /// detections.
    /// </summary>
    double DetectionThreshold { get; set; }
    /// <summary>
    /// Pixels at or above this level are treated as saturated, in the same 16-bit units as the
    /// image data.
    /// </summary>
    double SaturationLevel { get; set; }
}
