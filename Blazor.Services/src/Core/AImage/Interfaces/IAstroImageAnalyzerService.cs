using Blazor.Model.AImage;

namespace Blazor.Services.Core.AImage.Interfaces;

/// <summary>
/// Interface for astrophotography image analysis, including noise assessment,
/// saturation detection, and star shape analysis without using OpenCV.
/// </summary>
public interface IAstroImageAnalyzerService
{
    /// <summary>
    /// Performs comprehensive image analysis on 16-bit ADU data.
    /// </summary>
    /// <param name="imageData">Array of 16-bit image data</param>
    /// <param name="width">Image width in pixels</param>
    /// <param name="height">Image height in pixels</param>
    /// <param name="sigma">Threshold multiplier for star detection (default: 3 sigma)</param>
    /// <param name="region">Optional region to analyze (null = entire image)</param>
    /// <returns>Complete image analysis results</returns>
    Task<ImageAnalysisResult> AnalyzeImageAsync(
        ushort[] imageData,
        int width,
        int height,
        double sigma = 3.0,
        ImageRegion? region = null);

    /// <summary>
    /// Performs a lighter-weight analysis tuned for image review/session metrics.
    /// </summary>
    Task<ImageAnalysisResult> AnalyzeImageForReviewAsync(
        ushort[] imageData,
        int width,
        int height,
        double sigma = 3.0);
}
