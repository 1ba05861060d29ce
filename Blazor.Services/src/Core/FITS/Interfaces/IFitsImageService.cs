using System;

namespace Blazor.Services.Core.FITS.Interfaces
{
    /// <summary>
    /// Service for generating PNG previews from FITS image files.
    /// Uses FitsLibrary to read FITS files (works with cfitsio-saved files with embedded checksums).
    /// </summary>
    public interface IFitsImageService
    {
        /// <summary>
        /// Generates a PNG preview from a FITS file with raw pixel data.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <param name="width">Target width for the preview (0 = original width)</param>
        /// <param name="height">Target height for the preview (0 = original height)</param>
        /// <returns>PNG image data as byte array, and pixel size in mm and arcsec/pixel</returns>
        Task<(byte[] ImageData, double Mean, double Median)> GenerateRawPreviewAsync(
            string filePath,
            int width,
            int height,
            bool preferLosslessOutput = false);

        /// <summary>
        /// Generates a PNG preview from raw pixel data (decoded and resized without FITS I/O).
        /// Raw ushort pixels are converted directly to PNG, preserving the full 16-bit dynamic range.
        /// </summary>
        /// <param name="rawPixelData">Raw pixel data as ushort array</param>
        /// <param name="originalWidth">Width of the original image</param>
        /// <param name="originalHeight">Height of the original image</param>
        /// <param name="targetWidth">Target width for the preview (0 = original width)</param>
        /// <param name="targetHeight">Target height for the preview (0 = original height)</param>
        /// <param name="preferLosslessOutput">True if the output PNG should be stored losslessly</param>
        /// <returns>PNG image data as byte array, and pixel size in mm and arcsec/pixel</returns>
        Task<(byte[] ImageData, double Mean, double Median)> GenerateRawPreviewFromRawAsync(
            ushort[] rawPixelData, int originalWidth, int originalHeight, int targetWidth, int targetHeight,
            bool preferLosslessOutput = false);

        /// <summary>
        /// Reads raw pixel data from a FITS file without any processing.
        /// Returns ushort[] of raw pixels preserving the original dynamic range; not meant for direct display, as such images appear very dark.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <returns>Raw pixel data as ushort[], width, and height</returns>
        Task<(ushort[] PixelData, int Width, int Height)> ReadRawPixelDataAsync(string filePath);

        /// <summary>
        /// Generates a stretched PNG preview from a FITS file.
        /// Reads raw 16-bit pixels, applies histogram stretch for display, and encodes the result as PNG.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <param name="width">Target width for the preview (0 = original width)</param>
        /// <param name="height">Target height for the preview (0 = original height)</param>
        /// <param name="targetMedian">Target median value for stretching (0.0-1.0, default 0.3 for astro images)</param>
        /// <param name="blackPointPercentile">Percentile for black point (0-100, default 0.1)</param>
        /// <param name="whitePointPercentile">Percentile for white point (0-100, default 99.95)</param>
        /// <returns>PNG image data as byte array</returns>
        Task<(byte[] ImageData, double Mean, double Median)> GenerateStretchedPreviewAsync(
            string filePath,
            int width,
            int height,
            double targetMedian = 0.3,
            double blackPointPercentile = 0.1,
            double whitePointPercentile = 99.95,
            bool preferLosslessOutput = false);

        /// <summary>
        /// Generates a stretched PNG preview from raw pixel data (decoded and resized without FITS I/O).
        /// </summary>
        /// <param name="rawPixelData">Raw pixel data as ushort array</param>
        /// <param name="originalWidth">Width of the original image</param>
        /// <param name="originalHeight">Height of the original image</param>
        /// <param name="targetWidth">Target width for the preview (0 = original width)</param>
        /// <param name="targetHeight">Target height for the preview (0 = original height)</param>
        /// <param name="targetMedian">Target median value for stretching (0.0-1.0, default 0.3)</param>
        /// <param name="blackPointPercentile">Percentile for black point (0-100, default 0.1)</param>
        /// <param name="whitePointPercentile">Percentile for white point (0-100, default 99.95)</param>
        /// <param name="preferLosslessOutput">True if the output PNG should be stored losslessly</param>
        /// <returns>PNG image data as byte array</returns>
        Task<(byte[] ImageData, double Mean, double Median)> GenerateStretchedPreviewFromRawAsync(
            ushort[] rawPixelData, int originalWidth, int originalHeight, int targetWidth, int targetHeight,
            double targetMedian = 0.3, double blackPointPercentile = 0.1, double whitePointPercentile = 99.95,
            bool preferLosslessOutput = false, ushort? stretchBlackPoint = null, ushort? stretchMedian = null,
            ushort? stretchWhitePoint = null);

        /// <summary>
        /// Generates a preview crop from already-generated preview image data.
        /// Extracts a region of interest and resizes it to the target dimensions.
        /// </summary>
        /// <param name="previewImageData">Byte array of the preview image (PNG format)</param>
        /// <param name="previewWidth">Width of the preview image</param>
        /// <param name="previewHeight">Height of the preview image</param>
        /// <param name="centerX">X coordinate of the crop center (in pixels)</param>
        /// <param name="centerY">Y coordinate of the crop center (in pixels)</param>
        /// <param name="cropWidth">Width of the crop region in pixels</param>
        /// <param name="cropHeight">Height of the crop region in pixels</param>
        /// <param name="targetWidth">Target width of the output crop</param>
        /// <param name="targetHeight">Target height of the output crop</param>
        /// <returns>Cropped and resized PNG image data</returns>
        Task<byte[]> GeneratePreviewCropAsync(
            byte[] previewImageData,
            int previewWidth,
            int previewHeight,
            int centerX,
            int centerY,
            int cropWidth,
            int cropHeight,
            int targetWidth,
            int targetHeight);

        /// <summary>
        /// Generates a preview crop directly from raw 16-bit pixel data without intermediate downsampling.
        /// Performs cropping, optional stretching, and resizing in a single pass from original pixel data.
        /// This avoids the quality loss of crop-after-downsample workflows by preserving original stretch values
        /// and eliminating double resizing.
        /// </summary>
        /// <param name="rawPixelData">Raw 16-bit pixel data from FITS file</param>
        /// <param name="originalWidth">Original image width</param>
        /// <param name="originalHeight">Original image height</param>
        /// <param name="centerX">X coordinate of crop center in original image coordinates</param>
        /// <param name="centerY">Y coordinate of crop center in original image coordinates</param>
        /// <param name="cropWidth">Crop width in original image coordinates</param>
        /// <param name="cropHeight">Crop height in original image coordinates</param>
        /// <param name="targetWidth">Output preview width in pixels</param>
        /// <param name="targetHeight">Output preview height in pixels</param>
        /// <param name="applyStretch">Whether to apply histogram stretch during preview (true = stretched, false = raw)</param>
        /// <param name="targetMedian">Target median value for stretch (0.0-1.0, default 0.3)</param>
        /// <param name="blackPointPercentile">Percentile for black point calculation (0-100, default 0.1)</param>
        /// <param name="whitePointPercentile">Percentile for white point calculation (0-100, default 99.95)</param>
        /// <returns>PNG image data as byte array at target resolution</returns>
        Task<byte[]> GeneratePreviewCropFromRawAsync(
            ushort[] rawPixelData,
            int originalWidth,
            int originalHeight,
            int centerX,
            int centerY,
            int cropWidth,
            int cropHeight,
            int targetWidth,
            int targetHeight,
            bool applyStretch,
            double targetMedian = 0.3,
            double blackPointPercentile = 0.1,
            double whitePointPercentile = 99.95,
            ushort? stretchBlackPoint = null,
            ushort? stretchMedian = null,
            ushort? stretchWhitePoint = null,
            float? displayMin = null,
            float? displayMax = null);

        /// <summary>
        /// Computes stretch range (black/median/white) from raw 16-bit pixel data using the same
        /// percentile logic as <see cref="GenerateStretchedPreviewFromRawAsync"/>.
        /// This enables reusing the exact display normalization for other projections (e.g., interactive crops).
        /// </summary>
        Task<(ushort BlackPoint, ushort Median, ushort WhitePoint)> GetStretchRangeFromRawAsync(
            ushort[] rawPixelData,
            double blackPointPercentile = 0.1,
            double whitePointPercentile = 99.95);

        /// <summary>
        /// Computes the normalized display range used to convert stretched ushort pixels into the float display values.
        /// 
        /// Note: Matching PixInsight's *exact* display limits requires computing the stretched median directly.
        /// This method samples pixels, applies the histogram transfer function, and then takes percentiles of the
        /// stretched values to reproduce the correct display range.
        /// </summary>
        Task<(float Min, float Max)> GetStretchedDisplayRangeFromRawAsync(
            ushort[] rawPixelData,
            double targetMedian = 0.3,
            double blackPointPercentile = 0.1,
            double whitePointPercentile = 99.95,
            ushort? stretchBlackPoint = null,
            ushort? stretchMedian = null,
            ushort? stretchWhitePoint = null);
    }
}
