/*
 * Loads FITS, XISF and TIFF images as 16-bit grayscale pixel arrays and renders them as 8-bit JPEG
 * or PNG previews, either scaled linearly from zero to the brightest pixel or after a midtones
 * stretch. Path-based calls go through ReadImageDataAsync, which checks a raw-pixel cache keyed by
 * path, size and write time before choosing a reader by extension. Stats, stretch ranges and
 * encoded previews are kept in further static caches that all instances share; entries expire when
 * idle and the caches are trimmed on insert. FromRaw calls work on pixels the caller already holds
 * and skip these caches. Async public methods log failures and return empty results.
 */
using Blazor.Services.Core.FITS.Interfaces;
using FitsLibrary;
using System;
using System.Numerics;
using FitsLibrary.DocumentParts;
using Microsoft.Extensions.Logging;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using XisfSharp;
using Image = SixLabors.ImageSharp.Image;
using SampleFormat = XisfSharp.SampleFormat;

namespace Blazor.Services.Core.FITS
{
    /// <summary>
    /// Service for reading and processing image files in AstroManager.
    /// </summary>
    public class FitsImageService : IFitsImageService, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// When a caller passes a non-positive target size, the longer side is scaled down to this
        /// many pixels and never up. A 6000x4000 frame becomes 4096x2731, while a 2000x1500 frame
        /// keeps its size.
        /// </summary>
        private const int DefaultPreviewMaxDimension = 4096;
        /// <summary>
        /// Quality used by every JPEG this class writes, both full previews from GenerateImage and
        /// re-encoded crops from GeneratePreviewCropAsync.
        /// </summary>
        private const int PreviewJpegQuality = 98;
        /// <summary>
        /// Upper entry counts for the static caches. After an insert, expired entries are dropped
        /// first, then the least recently accessed ones until the count fits. The raw cache is the
        /// smallest because each entry holds a full-resolution pixel array.
        /// </summary>
        private const int MaxRawCacheEntries = 10;
        private const int MaxPreviewCacheEntries = 180;
        private const int MaxMetadataCacheEntries = 240;
        /// <summary>
        /// Raw keys compare ignoring case, so paths that differ only in letter case share one pixel
        /// array; the other caches compare exactly. Keys embed file length and last-write ticks, so
        /// rewriting a file yields new keys. The stale entries are removed only by expiry or
        /// trimming.
        /// </summary>
        private static readonly ConcurrentDictionary<string, CachedFitsImageData> RawImageCache = new(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, CachedPreviewBytes> PreviewBytesCache = new(StringComparer.Ordinal);
        private static readonly ConcurrentDictionary<string, CachedImageStats> ImageStatsCache = new(StringComparer.Ordinal);
        private static readonly ConcurrentDictionary<string, CachedStretchRange> StretchRangeCache = new(StringComparer.Ordinal);
        /// <summary>
        /// These are sliding windows: every cache hit resets the entry's LastAccessUtc, so an entry
        /// survives as long as it keeps being read within this span.
        /// </summary>
        private static readonly TimeSpan RawCacheSlidingExpiration = TimeSpan.FromMinutes(15);
        private static readonly TimeSpan PreviewCacheSlidingExpiration = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan MetadataCacheSlidingExpiration = TimeSpan.FromMinutes(20);
        private readonly ILogger<FitsImageService> _logger;
        /// <summary>
        /// The only state that disposal touches. The class holds no disposable resources, and
        /// disposal leaves the static caches as they are.
        /// </summary>
        private bool _disposed;

        public FitsImageService(ILogger<FitsImageService> logger)
        {
            _logger = logger;
        }

        #region Public Methods

        /// <summary>
        /// Generates a raw preview image from a supported astronomical image file asynchronously
        /// </summary>
        public async Task<(byte[] ImageData, double Mean, double Median)> GenerateRawPreviewAsync(
            string filePath,
            int width,
            int height,
            bool preferLosslessOutput = false)
        {
            // A missing file is logged and answered with an empty byte array and zero mean and
            // median, so callers check the array length instead of catching.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                _logger.LogWarning("File not found or path is empty: {FilePath}", filePath);
                return (Array.Empty<byte>(), 0, 0);
            }

            try
            {
                // This stamp builds the stats and preview keys; ReadImageDataAsync takes its own
                // stamp for the raw-cache key.
                var cacheStamp = GetFileCacheStamp(filePath);

                // Read the raw pixel data from the image file asynchronously
                var (imageData, originalWidth, originalHeight) = await ReadImageDataAsync(filePath).ConfigureAwait(false);

                // Readers answer with an empty array for unknown extensions, unreadable files and
                // unsupported sample types, so this one check covers all of them.
                if (imageData == null || imageData.Length == 0)
                {
                    _logger.LogWarning("No image data read from file: {FilePath}", filePath);
                    return (Array.Empty<byte>(), 0, 0);
                }

                // The caller's size is used only when both sides are positive; otherwise a default
                // preview size is derived from the source dimensions.
                var (resolvedWidth, resolvedHeight) = ResolveTargetDimensions(originalWidth, originalHeight, width, height);
                // Raw previews carry no stretch parameters, so those key segments become "-" and
                // cannot collide with a stretched preview of the same file and size.
                var previewCacheKey = BuildPreviewCacheKey(cacheStamp, "raw", resolvedWidth, resolvedHeight, null, null, null, preferLosslessOutput);
                // Stats are resolved before the preview lookup, so a cached preview still comes
                // back with the full-image mean and median.
                var stats = GetOrCreateImageStats(cacheStamp, imageData);

                if (TryGetPreviewBytes(previewCacheKey, out var cachedPreviewBytes))
                {
                    return (cachedPreviewBytes, stats.Mean, stats.Median);
                }

                // Scaling and encoding are CPU-bound, so they run on the thread pool rather than
                // on the caller's context.
                var imageBytes = await Task.Run(() =>
                {
                    // The linear range runs from 0 to the brightest pixel. With a maximum of
                    // 12000, a pixel of 6000 scales to 127.5 and is truncated to byte 127.
                    var previewRange = CalculateRawLinearRange(imageData);
                    var min = previewRange.Min;
                    var max = previewRange.Max;

                    return GenerateImage(imageData, resolvedWidth, resolvedHeight, min, max, originalWidth, originalHeight, preferLosslessOutput);
                }).ConfigureAwait(false);

                // The key includes the write-time stamp, so the next request for the same file
                // version, size and output format skips decoding and encoding.
                CachePreview(previewCacheKey, imageBytes);
                return (imageBytes, stats.Mean, stats.Median);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error generating raw preview for {FilePath}", filePath);
                return (Array.Empty<byte>(), 0, 0);
            }
        }

        /// <summary>
        /// Generates a stretched preview image from a supported astronomical image file asynchronously
        /// </summary>
        public async Task<(byte[] ImageData, double Mean, double Median)> GenerateStretchedPreviewAsync(
            string filePath,
            int targetWidth,
            int targetHeight,
            double targetMedian = 0.25,
            double blackPointPercentile = 0.1,
            double whitePointPercentile = 99.95,
            bool preferLosslessOutput = false)
        {
            // Unlike the raw variant, a missing file returns silently without a log entry.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return (Array.Empty<byte>(), 0, 0);
            }

            try
            {
                // Passing the stamp on turns on caching of stats, stretch range and preview bytes
                // inside ProcessAndGenerateStretchedPreview.
                var cacheStamp = GetFileCacheStamp(filePath);

                // Read the raw pixel data from the image file
                var (imageData, originalWidth, originalHeight) = await ReadImageDataAsync(filePath).ConfigureAwait(false);

                if (imageData == null || imageData.Length == 0)
                {
                    return (Array.Empty<byte>(), 0, 0);
                }

                // The defaults aim for a stretched median of 0.25, with black and white points at
                // the 0.1th and 99.95th percentiles of a sampled histogram.
                return await ProcessAndGenerateStretchedPreview(
                    cacheStamp,
                    imageData,
                    originalWidth,
                    originalHeight,
                    targetWidth,
                    targetHeight,
                    targetMedian,
                    blackPointPercentile,
                    whitePointPercentile,
                    preferLosslessOutput).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error generating stretched preview for {FilePath}", filePath);
                return (Array.Empty<byte>(), 0, 0);
            }
        }

        /// <summary>
        /// Generates a stretched preview image from raw pixel data asynchronously
        /// Used when raw data is already available (e.g., from cache) to avoid re-reading from FITS file
        /// </summary>
        /// <param name="rawPixelData">The raw 16-bit pixel data</param>
        /// <param name="originalWidth">Original image width</param>
        /// <param name="originalHeight">Original image height</param>
        /// <param name="targetWidth">Target width for output image</param>
        /// <param name="targetHeight">Target height for output image</param>
        /// <param name="targetMedian">Target median for stretch (0-1)</param>
        /// <param name="blackPointPercentile">Percentile for black point (0-100)</param>
        /// <param name="whitePointPercentile">Percentile for white point (0-100)</param>
        /// <returns>Tuple containing stretched image data and statistics</returns>
        public async Task<(byte[] ImageData, double Mean, double Median)> GenerateStretchedPreviewFromRawAsync(
            ushort[] rawPixelData,
            int originalWidth,
            int originalHeight,
            int targetWidth,
            int targetHeight,
            double targetMedian = 0.25,
            double blackPointPercentile = 0.1,
            double whitePointPercentile = 99.95,
            bool preferLosslessOutput = false,
            ushort? stretchBlackPoint = null,
            ushort? stretchMedian = null,
            ushort? stretchWhitePoint = null)
        {
            // Null or empty input returns empty bytes and zero stats without going to the thread
            // pool.
            if (rawPixelData == null || rawPixelData.Length == 0)
            {
                return (Array.Empty<byte>(), 0, 0);
            }

            try
            {
                // A null stamp disables all caching, so stats, stretch range and image are
                // recomputed on every call. The explicit stretch values replace the
                // histogram-derived range only when all three are supplied.
                return await ProcessAndGenerateStretchedPreview(
                    cacheStamp: null,
                    rawPixelData,
                    originalWidth,
                    originalHeight,
                    targetWidth,
                    targetHeight,
                    targetMedian,
                    blackPointPercentile,
                    whitePointPercentile,
                    preferLosslessOutput,
                    TryBuildExplicitStretchRange(stretchBlackPoint, stretchMedian, stretchWhitePoint)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error generating stretched preview from raw data");
                return (Array.Empty<byte>(), 0, 0);
            }
        }

        /// <summary>
        /// Generates a raw preview image from raw pixel data asynchronously
        /// Used when raw data is already available (e.g., from cache) to avoid re-reading from FITS file
        /// </summary>
        /// <param name="rawPixelData">The raw 16-bit pixel data</param>
        /// <param name="originalWidth">Original image width</param>
        /// <param name="originalHeight">Original image height</param>
        /// <param name="targetWidth">Target width for output image</param>
        /// <param name="targetHeight">Target height for output image</param>
        /// <returns>Tuple containing raw image data and statistics</returns>
        public async Task<(byte[] ImageData, double Mean, double Median)> GenerateRawPreviewFromRawAsync(
            ushort[] rawPixelData,
            int originalWidth,
            int originalHeight,
            int targetWidth,
            int targetHeight,
            bool preferLosslessOutput = false)
        {
            if (rawPixelData == null || rawPixelData.Length == 0)
            {
                return (Array.Empty<byte>(), 0, 0);
            }

            try
            {
                // Nothing here is cached: stats, range and encoding are recomputed on each call.
                // Non-positive target sizes fall back to default dimensions inside GenerateImage.
                return await Task.Run(() =>
                {
                    // Calculate statistics
                    var (mean, median) = CalculateImageStats(rawPixelData);

                    // Calculate raw preview range (min/max)
                    var previewRange = CalculateRawLinearRange(rawPixelData);
                    var min = previewRange.Min;
                    var max = previewRange.Max;

                    // Generate final image with specified dimensions
                    var imageBytes = GenerateImage(rawPixelData, targetWidth, targetHeight, min, max, originalWidth, originalHeight, preferLosslessOutput);
                    return (imageBytes, mean, median);
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error generating raw preview from raw data");
                return (Array.Empty<byte>(), 0, 0);
            }
        }

        /// <summary>
        /// The returned array may be the same instance held in the raw cache. Writing to it changes
        /// what later previews of that file render until the entry expires.
        /// </summary>
        public async Task<(ushort[] PixelData, int Width, int Height)> ReadRawPixelDataAsync(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return (Array.Empty<ushort>(), 0, 0);
            }

            try
            {
                var (rawPixelData, originalWidth, originalHeight) = await ReadImageDataAsync(filePath).ConfigureAwait(false);
                // Replaces a null array from the reader so callers always receive an array.
                return (rawPixelData ?? Array.Empty<ushort>(), originalWidth, originalHeight);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error reading raw pixel data from {FilePath}", filePath);
                return (Array.Empty<ushort>(), 0, 0);
            }
        }

        /// <summary>
        /// Works on an already encoded preview rather than on source pixels. It decodes the preview
        /// to 8-bit luminance, cuts a window around the centre, optionally resizes it and
        /// re-encodes it as JPEG. The preview size arguments are only checked for being positive;
        /// the decoded image's own size drives the crop.
        /// </summary>
        public async Task<byte[]> GeneratePreviewCropAsync(
            byte[] previewImageData,
            int previewWidth,
            int previewHeight,
            int centerX,
            int centerY,
            int cropWidth,
            int cropHeight,
            int targetWidth,
            int targetHeight)
        {
            if (previewImageData == null || previewImageData.Length == 0 || previewWidth <= 0 || previewHeight <= 0)
            {
                return Array.Empty<byte>();
            }

            try
            {
                return await Task.Run(() =>
                {
                    // Loading as L8 turns any colour preview into single-channel 8-bit luminance,
                    // so the output is always grayscale.
                    using var sourceImage = Image.Load<L8>(previewImageData);
                    if (sourceImage.Width <= 0 || sourceImage.Height <= 0)
                    {
                        return Array.Empty<byte>();
                    }

                    // The centre is clamped inside the image before the window is placed, so a
                    // centre outside the image yields an edge crop.
                    var clampedCenterX = Math.Clamp(centerX, 0, sourceImage.Width - 1);
                    var clampedCenterY = Math.Clamp(centerY, 0, sourceImage.Height - 1);
                    // The crop size is limited to between 1 and the image size on each axis; a
                    // zero or negative request becomes a single pixel.
                    var actualCropWidth = Math.Clamp(cropWidth, 1, sourceImage.Width);
                    var actualCropHeight = Math.Clamp(cropHeight, 1, sourceImage.Height);
                    // The window is shifted to stay inside the image instead of shrinking. With
                    // width 1000, centre 980 and crop 200, left is 880, clamped to 800, so the
                    // crop spans 800 to 999 and the centre sits off-middle.
                    var left = Math.Clamp(clampedCenterX - (actualCropWidth / 2), 0, Math.Max(0, sourceImage.Width - actualCropWidth));
                    var top = Math.Clamp(clampedCenterY - (actualCropHeight / 2), 0, Math.Max(0, sourceImage.Height - actualCropHeight));

                    sourceImage.Mutate(context =>
                    {
                        context.Crop(new Rectangle(left, top, actualCropWidth, actualCropHeight));
                        // Resizes only when both targets are positive and differ from the crop
                        // size. Max mode keeps the aspect ratio and fits within the target box,
                        // and nearest-neighbour sampling keeps enlarged pixels as hard blocks.
                        if (targetWidth > 0 && targetHeight > 0 &&
                            (actualCropWidth != targetWidth || actualCropHeight != targetHeight))
                        {
                            context.Resize(new ResizeOptions
                            {
                                Size = new Size(targetWidth, targetHeight),
                                Sampler = KnownResamplers.NearestNeighbor,
                                Mode = ResizeMode.Max
                            });
                        }
                    });

                    using var memoryStream = new MemoryStream();
                    // Always writes JPEG, even when the source preview was a PNG.
                    sourceImage.SaveAsJpeg(memoryStream, new JpegEncoder { Quality = PreviewJpegQuality });
                    return memoryStream.ToArray();
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error generating preview crop");
                return Array.Empty<byte>();
            }
        }

        /// <summary>
        /// Crops directly from the 16-bit source pixels, so detail is not limited by a previously
        /// encoded preview. The output is always a lossless PNG, resized with nearest-neighbour
        /// sampling.
        /// </summary>
        public async Task<byte[]> GeneratePreviewCropFromRawAsync(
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
            double targetMedian = 0.30,
            double blackPointPercentile = 0.1,
            double whitePointPercentile = 99.95,
            ushort? stretchBlackPoint = null,
            ushort? stretchMedian = null,
            ushort? stretchWhitePoint = null,
            float? displayMin = null,
            float? displayMax = null)
        {
            // Dimensions are required here because the window placement and row copying depend on
            // them.
            if (rawPixelData == null || rawPixelData.Length == 0 || originalWidth <= 0 || originalHeight <= 0)
            {
                return Array.Empty<byte>();
            }

            try
            {
                return await Task.Run(() =>
                {
                    // Window placement matches the encoded-preview crop, except that the centre is
                    // not clamped first; clamping left and top alone keeps the window inside the
                    // source. A 200x200 crop centred at (-50, 40) in a 1000x800 frame gives left 0
                    // and top 0.
                    var actualCropWidth = Math.Clamp(cropWidth, 1, originalWidth);
                    var actualCropHeight = Math.Clamp(cropHeight, 1, originalHeight);
                    var left = Math.Clamp(centerX - (actualCropWidth / 2), 0, Math.Max(0, originalWidth - actualCropWidth));
                    var top = Math.Clamp(centerY - (actualCropHeight / 2), 0, Math.Max(0, originalHeight - actualCropHeight));
                    // Rows are copied out so the crop can be stretched and encoded at its own size
                    // without touching the source.
                    var cropPixels = ExtractRawCrop(rawPixelData, originalWidth, originalHeight, left, top, actualCropWidth, actualCropHeight);
                    if (cropPixels.Length == 0)
                    {
                        return Array.Empty<byte>();
                    }

                    // The stretch is skipped when it is not requested or when targetMedian is zero
                    // or negative, and the call falls through to the linear path.
                    if (applyStretch && targetMedian > 0)
                    {
                        // The range and transfer parameters come from the full image, not from the
                        // crop. Every crop is therefore tone-mapped exactly like the full
                        // stretched preview, and neighbouring crops match.
                        var stretchRange = TryBuildExplicitStretchRange(stretchBlackPoint, stretchMedian, stretchWhitePoint)
                            ?? CalculateStretchRange(rawPixelData, blackPointPercentile, whitePointPercentile);
                        var cropTransfer = BuildSTFTransferParameters(rawPixelData, stretchRange, targetMedian);
                        // Only the crop's pixels are transformed; the full frame is read only to
                        // derive the range and parameters.
                        var stretched = Array.ConvertAll(cropPixels, pixel => ApplySTFTransfer(pixel, cropTransfer));
                        // Caller-supplied display bounds win only when both are present and max
                        // exceeds min. The full-image fallback is evaluated lazily, so its extra
                        // scans run only when needed.
                        var displayRange = ResolveDisplayRange(
                            displayMin,
                            displayMax,
                            () => CalculateStretchedDisplayRange(rawPixelData, stretchRange, targetMedian));
                        // The 8-bit scale uses the full-image stretched extremes, so a dark crop
                        // stays dark instead of being expanded to full contrast.
                        return GenerateImage(stretched, targetWidth, targetHeight, displayRange.Min, displayRange.Max, actualCropWidth, actualCropHeight, preferLosslessOutput: true, useNearestNeighborResize: true);
                    }

                    // The linear path likewise scales from 0 to the full image's brightest pixel,
                    // keeping crop brightness consistent with the raw preview.
                    var cropRange = CalculateRawLinearRange(rawPixelData);
                    var min = cropRange.Min;
                    var max = cropRange.Max;
                    return GenerateImage(cropPixels, targetWidth, targetHeight, min, max, actualCropWidth, actualCropHeight, preferLosslessOutput: true, useNearestNeighborResize: true);
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error generating raw-backed preview crop");
                return Array.Empty<byte>();
            }
        }

        /// <summary>
        /// The result can be passed back as the stretchBlackPoint, stretchMedian and
        /// stretchWhitePoint arguments of the stretch and crop methods. Empty input or an error
        /// yields all zeros.
        /// </summary>
        public async Task<(ushort BlackPoint, ushort Median, ushort WhitePoint)> GetStretchRangeFromRawAsync(
            ushort[] rawPixelData,
            double blackPointPercentile = 0.1,
            double whitePointPercentile = 99.95)
        {
            if (rawPixelData == null || rawPixelData.Length == 0)
            {
                return default;
            }

            try
            {
                return await Task.Run(() => CalculateStretchRange(rawPixelData, blackPointPercentile, whitePointPercentile)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error calculating stretch range from raw data");
                return default;
            }
        }

        /// <summary>
        /// Gives the 8-bit scaling bounds that a stretched render would use; these can be passed to
        /// the crop method as displayMin and displayMax. Empty input or a failure returns the full
        /// 16-bit range.
        /// </summary>
        public async Task<(float Min, float Max)> GetStretchedDisplayRangeFromRawAsync(
            ushort[] rawPixelData,
            double targetMedian = 0.30,
            double blackPointPercentile = 0.1,
            double whitePointPercentile = 99.95,
            ushort? stretchBlackPoint = null,
            ushort? stretchMedian = null,
            ushort? stretchWhitePoint = null)
        {
            if (rawPixelData == null || rawPixelData.Length == 0)
            {
                return (0, 65535);
            }

            try
            {
                return await Task.Run(() =>
                {
                    var stretchRange = TryBuildExplicitStretchRange(stretchBlackPoint, stretchMedian, stretchWhitePoint)
                        ?? CalculateStretchRange(rawPixelData, blackPointPercentile, whitePointPercentile);
                    return CalculateStretchedDisplayRange(rawPixelData, stretchRange, targetMedian);
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error calculating stretched display range from raw data");
                return (0, 65535);
            }
        }

        #endregion

        /// <summary>
        /// Stretch path shared by file-based and raw calls. With a stamp, stats, stretch range and
        /// encoded image are read from or written to the static caches; without one, each is
        /// computed fresh. An explicit range, when given, replaces the histogram lookup entirely.
        /// </summary>
        private async Task<(byte[] ImageData, double Mean, double Median)> ProcessAndGenerateStretchedPreview(
            FitsFileCacheStamp? cacheStamp,
            ushort[] imageData,
            int originalWidth,
            int originalHeight,
            int targetWidth,
            int targetHeight,
            double targetMedian,
            double blackPointPercentile,
            double whitePointPercentile,
            bool preferLosslessOutput,
            (ushort BlackPoint, ushort Median, ushort WhitePoint)? explicitStretchRange = null)
        {
            if (imageData == null || imageData.Length == 0)
            {
                return (Array.Empty<byte>(), 0, 0);
            }

            try
            {
                // Process the pixel data in background thread
                return await Task.Run(() =>
                {
                    // Calculate statistics
                    var (mean, median) = cacheStamp.HasValue
                        ? GetOrCreateImageStats(cacheStamp.Value, imageData)
                        : CalculateImageStats(imageData);

                    // Calculate target dimensions
                    var (resultWidth, resultHeight) = ResolveTargetDimensions(originalWidth, originalHeight, targetWidth, targetHeight);

                    // The key records mode, output size, target median to four decimals,
                    // percentiles to three decimals and output format. Percentiles that differ
                    // only beyond the third decimal therefore share a cached image.
                    var previewCacheKey = cacheStamp.HasValue
                        ? BuildPreviewCacheKey(cacheStamp.Value, "stretched", resultWidth, resultHeight, targetMedian, blackPointPercentile, whitePointPercentile, preferLosslessOutput)
                        : null;

                    // Stats were resolved before this lookup, so a cached image still comes back
                    // with its mean and median.
                    if (previewCacheKey != null && TryGetPreviewBytes(previewCacheKey, out var cachedPreviewBytes))
                    {
                        return (cachedPreviewBytes, mean, median);
                    }

                    // Apply STF stretch
                    var stretchRange = explicitStretchRange
                        ?? (cacheStamp.HasValue
                            ? GetOrCreateStretchRange(cacheStamp.Value, imageData, blackPointPercentile, whitePointPercentile)
                            : CalculateStretchRange(imageData, blackPointPercentile, whitePointPercentile));
                    // Produces a stretched copy of the whole frame and leaves the input unchanged,
                    // which matters because the input can be the cached raw array.
                    var stretchedData = ApplySTFStretchWithRange(imageData, stretchRange, targetMedian);
                    // The bounds are the stretched values of the darkest and brightest source
                    // pixels. Every transfer step is non-decreasing, so these are the extremes of
                    // stretchedData, and the 8-bit output spans exactly that range.
                    var displayRange = CalculateStretchedDisplayRange(imageData, stretchRange, targetMedian);

                    // Generate final image with specified dimensions
                    var imageBytes = GenerateImage(stretchedData, resultWidth, resultHeight, displayRange.Min, displayRange.Max, originalWidth, originalHeight, preferLosslessOutput);
                    // Only file-backed calls store the result, because raw arrays have no stamp to
                    // key on.
                    if (previewCacheKey != null)
                    {
                        CachePreview(previewCacheKey, imageBytes);
                    }

                    return (imageBytes, mean, median);
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing image data");
                return (Array.Empty<byte>(), 0, 0);
            }
        }

        #region Private Helper Methods

        /// <summary>
        /// Applies an STF-style non-linear stretch for preview visibility.
        /// It derives black point and midtones directly in the normalized 16-bit data,
        /// then applies a smooth roll-off to reduce clipping in bright cores.
        /// </summary>
        private static ushort[] ApplyStretch(ushort[] imageData)
        {
            // Null or empty input gives an empty array. Otherwise the result is a new array
            // stretched with target median 0.25 and percentiles 0.1 and 99.95, and the input is
            // left unchanged.
            if (imageData == null || imageData.Length == 0)
            {
                return Array.Empty<ushort>();
            }

            // Create a copy of the image data
            var stretchedData = new ushort[imageData.Length];
            Array.Copy(imageData, stretchedData, imageData.Length);

            // Apply STF stretch for optimal visibility
            // Target median = 0.25 is a good value for emphasizing faint details
            stretchedData = ApplySTFStretch(stretchedData, targetMedian: 0.25, blackPointPercentile: 0.1, whitePointPercentile: 99.95);

            return stretchedData;
        }
        
        /// <summary>
        /// Calculate background level as the median of randomly sampled pixel values.
        /// Keep for informational purposes.
        /// </summary>
        private static double CalculateBackgroundLevel(ushort[] data)
        {
            // Sample the array to avoid processing millions of pixels
            var sampleSize = Math.Min(1000, data.Length / 100);
            // The sample size is a hundredth of the pixels, capped at 1000, with a floor of 10 or
            // the whole array if it is smaller. 50,000 pixels give 500 samples; 500 pixels give 5,
            // raised to 10. The array must be non-empty, because with no samples the final index
            // throws.
            if (sampleSize < 10)
            {
                sampleSize = Math.Min(10, data.Length);
            }
            
            var samples = new List<ushort>(sampleSize);
            // Indexes are drawn with replacement from an unseeded generator, so repeated calls on
            // the same data can return different levels.
            var random = new Random();
            
            for (int i = 0; i < sampleSize; i++)
            {
                var index = random.Next(data.Length);
                samples.Add(data[index]);
            }
            
            // Sort samples and get the median
            samples.Sort();
            // Count / 2 picks the upper middle for even counts: 10 sorted samples yield index 5.
            return samples[samples.Count / 2];
        }
        
        /// <summary>
        /// Calculate background level from histogram.
        /// Keep for informational purposes.
        /// </summary>
        private static int CalculateBackgroundLevel(int[] histogram)
        {
            // Find the peak in the histogram and use that as the background level
            var maxCount = histogram.Max();
            // Returns the index of the first highest bin, so ties resolve to the lowest pixel
            // value. An empty histogram makes Max throw.
            return Array.IndexOf(histogram, maxCount);
        }
        
        /// <summary>
        /// Neutralize background by subtracting background level.
        /// Keep for informational purposes.
        /// </summary>
        private static void NeutralizeBackground(ushort[] data, double backgroundLevel)
        {
            // Subtract the background level and rescale the data
            var adjustedRange = 65535 - backgroundLevel;
            
            // Works in place. Values at or below the background become 0 and the rest are
            // stretched to fill 0..65535. With background 1000, 33768 maps to 32768 / 64535 ×
            // 65535 ≈ 33275.7, truncated to 33275.
            for (int i = 0; i < data.Length; i++)
            {
                // Subtract background level and ensure we don't go below 0
                var adjusted = Math.Max(0, data[i] - backgroundLevel);
                // Rescale to fill the full 16-bit range
                data[i] = (ushort)Math.Min(65535, (adjusted / adjustedRange) * 65535);
            }
        }

        /// <summary>
        /// Calculate mean and median for the image data
        /// </summary>
        public static (double Mean, double Median) CalculateImageStats(ushort[] imageData)
        {
            if (imageData == null || imageData.Length == 0)
            {
                return (0, 0);
            }

            // Calculate mean
            long sum = 0;
            // The sum is a long, so adding 16-bit values for any array length an int can index
            // cannot overflow it.
            foreach (var pixel in imageData)
            {
                sum += pixel;
            }
            double mean = (double)sum / imageData.Length;

            // Calculate median using sampling to save memory and computation time
            int sampleSize = Math.Min(imageData.Length, 100000);
            // The median comes from at most 100,000 samples taken at an integer stride. 24,000,000
            // pixels use every 240th value.
            ushort[] samples;
            
            if (imageData.Length <= sampleSize)
            {
                // Arrays at or under the limit are used directly; OrderBy sorts a copy, so the
                // caller's array is not reordered.
                samples = imageData;
            }
            else
            {
                // Take subset of pixels
                samples = new ushort[sampleSize];
                int step = imageData.Length / sampleSize;
                for (int i = 0; i < sampleSize; i++)
                {
                    samples[i] = imageData[i * step];
                }
            }
            
            // Sort the samples
            var sortedSamples = samples.OrderBy(x => x).ToArray();
            
            // Calculate median
            double median = sortedSamples.Length % 2 == 0
                ? (sortedSamples[sortedSamples.Length / 2 - 1] + sortedSamples[sortedSamples.Length / 2]) / 2.0
                : sortedSamples[sortedSamples.Length / 2];
                
            // For an even count the median averages the two middle samples, so samples 10, 20, 30
            // and 40 give 25.
            return (mean, median);
        }
        
        /// <summary>
        /// Apply STF-style midtones stretch to pixel data.
        /// Uses a percentile-based black point, median anchor and white point.
        /// </summary>
        private static ushort[] ApplySTFStretch(
            ushort[] imageData, 
            double targetMedian = 0.25,
            double blackPointPercentile = 0.1,
            double whitePointPercentile = 99.95)
        {
            // Calculate the stretch range from the percentiles.
            var stretchRange = CalculateStretchRange(imageData, blackPointPercentile, whitePointPercentile);
            // Here the percentile range is computed from a sampled histogram on every call; the
            // cached path uses GetOrCreateStretchRange instead.
            return ApplySTFStretchWithRange(imageData, stretchRange, targetMedian);
        }

        /// <summary>
        /// Maps every pixel through one precomputed transfer and returns a new array. A
        /// non-positive target median returns an unchanged copy, and CalculateStretchedDisplayRange
        /// matches this by reporting the raw min and max.
        /// </summary>
        private static ushort[] ApplySTFStretchWithRange(
            ushort[] imageData,
            (ushort BlackPoint, ushort Median, ushort WhitePoint) stretchRange,
            double targetMedian)
        {
            if (targetMedian <= 0)
            {
                var unstretched = new ushort[imageData.Length];
                Array.Copy(imageData, unstretched, imageData.Length);
                return unstretched;
            }

            var stretched = new ushort[imageData.Length];
            // The parameters are built once, including a full min/max scan, and then shared
            // read-only by all parallel iterations.
            var transfer = BuildSTFTransferParameters(imageData, stretchRange, targetMedian);

            // Use parallel processing for large arrays
            Parallel.For(0, imageData.Length, i =>
            {
                // Each iteration writes only its own index, so the parallel loop needs no locking.
                stretched[i] = ApplySTFTransfer(imageData[i], transfer);
            });
            
            return stretched;
        }

        /// <summary>
        /// Per-image constants for ApplySTFTransfer. BlackPoint and HighlightKnee are fractions
        /// within 0..1. NormalizedRange is the width of the input window above the black point.
        /// ShoulderExponent shapes the compression above the knee, and MidtonesBalance is the
        /// parameter of the midtones function.
        /// </summary>
        private readonly record struct StfTransferParameters(
            double BlackPoint,
            double NormalizedRange,
            double HighlightKnee,
            double ShoulderExponent,
            double MidtonesBalance);

        /// <summary>
        /// Turns a 16-bit black point, median and white point into normalized transfer constants.
        /// Trace with black 1000, median 2000, white 30000, brightest pixel 65535 and target 0.25:
        /// black ≈ 0.0153 and range ≈ 0.9847. The knee, 0.4425 / 0.9847 ≈ 0.449, is clamped to
        /// 0.55, giving exponent 3.61. The normalized median is ≈ 0.0155 and the balance ≈ 0.0451.
        /// </summary>
        private static StfTransferParameters BuildSTFTransferParameters(
            ushort[] imageData,
            (ushort BlackPoint, ushort Median, ushort WhitePoint) stretchRange,
            double targetMedian)
        {
            var blackPoint = stretchRange.BlackPoint / 65535.0;
            var whitePoint = stretchRange.WhitePoint / 65535.0;
            var inputMedian = Math.Clamp(stretchRange.Median / 65535.0, 0.0, 1.0);
            // The range runs to the larger of the brightest pixel and the white point plus a small
            // margin. Pixels above the white point are therefore compressed by the shoulder rather
            // than clipped.
            var observedMax = Math.Clamp(CalculateMinMax(imageData).Max / 65535f, 0.0, 1.0);

            var normalizedRange = Math.Max(
                Math.Max(observedMax, Math.Min(1.0, whitePoint + 0.0025)) - blackPoint,
                1e-6);

            // Large bright cores need compression above the highlight knee,
            // otherwise they latch onto the display max.
            var highlightKnee = Math.Clamp((whitePoint - blackPoint) / normalizedRange, 0.55, 0.995);
            // Lower knees get steeper shoulders: knee 0.995 gives 1.207 and knee 0.55 gives 3.61.
            var shoulderExponent = Math.Clamp(1.18 + ((1.0 - highlightKnee) * 5.4), 1.18, 3.8);
            // The median goes through the same clamp and shoulder as pixels do in
            // ApplySTFTransfer. The balance is therefore solved in the domain the midtones
            // function actually receives.
            var inputMedianNormalized = ApplySoftHighlightShoulder(
                Math.Clamp((inputMedian - blackPoint) / normalizedRange, 0.0001, 0.999),
                highlightKnee,
                shoulderExponent);
            // The target is limited to 0.01..0.48, so a request for 0.6 is treated as 0.48.
            targetMedian = Math.Clamp(targetMedian, 0.01, 0.48);
            // The balance is chosen so the midtones function maps the normalized median exactly
            // onto the target.
            var midtonesBalance = SolvePixInsightMidtonesBalance(inputMedianNormalized, targetMedian);

            return new StfTransferParameters(
                blackPoint,
                normalizedRange,
                highlightKnee,
                shoulderExponent,
                midtonesBalance);
        }

        /// <summary>
        /// Per-pixel transfer: subtract the black point, divide by the range, clamp, pass through
        /// the shoulder and then the midtones function, and scale back to 16 bits. With the
        /// parameters traced in BuildSTFTransferParameters, median 2000 lands at 0.25 and becomes
        /// about 16383, while 1000 and anything darker become 0.
        /// </summary>
        private static ushort ApplySTFTransfer(ushort pixelValue, StfTransferParameters transfer)
        {
            var normalized = Math.Max(0.0, (pixelValue / 65535.0) - transfer.BlackPoint) / transfer.NormalizedRange;
            normalized = Math.Clamp(normalized, 0.0, 1.0);

            var rolledOff = Math.Clamp(
                ApplySoftHighlightShoulder(normalized, transfer.HighlightKnee, transfer.ShoulderExponent),
                0.0,
                1.0);
            var stretchedValue = ApplyPixInsightMidtonesTransfer(rolledOff, transfer.MidtonesBalance);

            // The cast truncates, so 16383.75 becomes 16383.
            return (ushort)Math.Min(65535.0, stretchedValue * 65535.0);
        }

        private static (float Min, float Max) CalculateStretchedDisplayRange(
            ushort[] imageData,
            (ushort BlackPoint, ushort Median, ushort WhitePoint) stretchRange,
            double targetMedian)
        {
            // The observed min and max of the source drive both branches.
            var observedRange = CalculateMinMax(imageData);

            // Matches ApplySTFStretchWithRange, which leaves data unstretched for non-positive
            // targets.
            if (targetMedian <= 0)
            {
                return (observedRange.Min, observedRange.Max);
            }

            var transfer = BuildSTFTransferParameters(imageData, stretchRange, targetMedian);
            var stretchedMin = ApplySTFTransfer((ushort)Math.Clamp(Math.Round(observedRange.Min), 0, 65535), transfer);
            var stretchedMax = ApplySTFTransfer((ushort)Math.Clamp(Math.Round(observedRange.Max), 0, 65535), transfer);
            // Min and Max return the pair in ascending order whatever the transfer produced.
            return ((float)Math.Min(stretchedMin, stretchedMax), (float)Math.Max(stretchedMin, stretchedMax));
        }

        /// <summary>
        /// Explicit bounds are used as given when both exist and max exceeds min. Otherwise the
        /// fallback runs, and if that range is also empty or inverted, the full 0..65535 range is
        /// used. GenerateImage therefore never receives a zero-width range from here.
        /// </summary>
        private static (float Min, float Max) ResolveDisplayRange(
            float? displayMin,
            float? displayMax,
            Func<(float Min, float Max)> fallback)
        {
            if (displayMin.HasValue && displayMax.HasValue && displayMax.Value > displayMin.Value)
            {
                return (displayMin.Value, displayMax.Value);
            }

            var fallbackRange = fallback();
            return fallbackRange.Max > fallbackRange.Min
                ? fallbackRange
                : (Min: 0F, Max: 65535F);
        }

        /// <summary>
        /// The identity up to the knee, then a power curve over the remaining span that still
        /// reaches 1 at 1. With knee 0.55 and exponent 3.61, input 0.8 gives progress 0.556, which
        /// raised to the exponent is 0.120, so the output is about 0.604. Bright values are pulled
        /// toward the knee.
        /// </summary>
        private static double ApplySoftHighlightShoulder(double normalizedValue, double highlightKnee, double shoulderExponent)
        {
            if (normalizedValue <= 0)
            {
                return 0;
            }

            if (normalizedValue >= 1)
            {
                return 1;
            }

            if (normalizedValue <= highlightKnee)
            {
                return normalizedValue;
            }

            // Preserve the midtones exactly up to the highlight knee, then apply a
            // power shoulder so bright cores keep more structure before the display limit.
            var shoulderRange = Math.Max(1e-6, 1.0 - highlightKnee);
            var shoulderProgress = Math.Clamp((normalizedValue - highlightKnee) / shoulderRange, 0.0, 1.0);
            var compressedProgress = Math.Pow(shoulderProgress, shoulderExponent);
            return highlightKnee + (shoulderRange * compressedProgress);
        }

        /// <summary>
        /// Midtones transfer (m - 1)x / ((2m - 1)x - m). Balance 0.5 is the identity, and smaller
        /// balances brighten. With balance 0.25, input 0.1 maps to -0.075 / -0.3 = 0.25. The
        /// endpoints 0 and 1 stay fixed.
        /// </summary>
        private static double ApplyPixInsightMidtonesTransfer(double value, double midtonesBalance)
        {
            value = Math.Clamp(value, 0.0, 1.0);
            midtonesBalance = Math.Clamp(midtonesBalance, 0.0001, 0.9999);

            if (value <= 0.0)
            {
                return 0.0;
            }

            if (value >= 1.0)
            {
                return 1.0;
            }

            var denominator = ((2.0 * midtonesBalance) - 1.0) * value - midtonesBalance;
            if (Math.Abs(denominator) < 1e-8)
            {
                return value;
            }

            var result = ((midtonesBalance - 1.0) * value) / denominator;
            return Math.Clamp(result, 0.0, 1.0);
        }

        /// <summary>
        /// Inverse of the midtones function: returns the balance that maps inputMedian to
        /// targetMedian. Input 0.1 and target 0.25 give 0.1 × -0.75 / (0.05 - 0.25 - 0.1) = 0.25.
        /// Equal input and target give 0.5.
        /// </summary>
        private static double SolvePixInsightMidtonesBalance(double inputMedian, double targetMedian)
        {
            inputMedian = Math.Clamp(inputMedian, 0.0001, 0.9999);
            targetMedian = Math.Clamp(targetMedian, 0.0001, 0.9999);

            var denominator = (2.0 * inputMedian * targetMedian) - targetMedian - inputMedian;
            if (Math.Abs(denominator) < 1e-8)
            {
                return 0.5;
            }

            var balance = (inputMedian * (targetMedian - 1.0)) / denominator;
            return Math.Clamp(balance, 0.0001, 0.9999);
        }
        
        /// <summary>
        /// Calculate stretch range from cumulative distribution function for STF-style stretch.
        /// Returns black point, median anchor, and white point using percentile-based calculation.
        /// </summary>
        private static (ushort BlackPoint, ushort Median, ushort WhitePoint) CalculateStretchRange(
            ushort[] imageData,
            double blackPointPercentile = 0.1,
            double whitePointPercentile = 99.95)
        {
            // Empty input gives black 0, median 0 and white 65535.
            if (imageData.Length == 0)
            {
                return (0, 0, 65535);
            }
            
            // Keep the black point close to the observed minimum so faint wide-field maps
            // do not lose their dim background and structure before stretching starts.
            blackPointPercentile = Math.Clamp(blackPointPercentile, 0.0, 60.0);
            // The black percentile is limited to 0..60 and the white percentile to 75..100, so 150
            // becomes 100 and 50 becomes 75.
            whitePointPercentile = Math.Clamp(whitePointPercentile, 75.0, 100.0);

            if (whitePointPercentile <= blackPointPercentile)
            {
                whitePointPercentile = Math.Min(100.0, blackPointPercentile + 0.5);
            }
            
            // Build histogram for CDF calculation
            var histogram = new int[65536];
            // The histogram reads every step-th pixel, so about 250,000 samples are counted.
            // 24,000,000 pixels give step 96, while anything under 500,000 pixels is read in full.
            var sampleStep = Math.Max(1, imageData.Length / 250_000);
            var sampleCount = 0;
            
            for (int i = 0; i < imageData.Length; i += sampleStep)
            {
                histogram[imageData[i]]++;
                sampleCount++;
            }

            // Targets are sample counts. With 250,000 samples and percentiles 0.1 and 99.95, they
            // are 250, 125,000 and 249,875. The white target is forced to at least one past the
            // median target.
            var blackPointTarget = Math.Max(1, (int)Math.Round(sampleCount * (blackPointPercentile / 100.0)));
            var medianTarget = Math.Max(1, sampleCount / 2);
            var whitePointTarget = Math.Max(
                medianTarget + 1,
                (int)Math.Round(sampleCount * (whitePointPercentile / 100.0)));

            var cumulative = 0;
            var blackPoint = (ushort)0;
            var median = (ushort)0;
            var whitePoint = (ushort)65535;
            var hasBlackPoint = false;
            var hasMedian = false;

            // Each point is the first value whose cumulative count reaches its target, and the
            // scan stops at the white point. With a single sample the white target exceeds the
            // count, so white stays 65535.
            for (int i = 0; i < histogram.Length; i++)
            {
                cumulative += histogram[i];

                if (!hasBlackPoint && cumulative >= blackPointTarget)
                {
                    blackPoint = (ushort)i;
                    hasBlackPoint = true;
                }

                if (!hasMedian && cumulative >= medianTarget)
                {
                    median = (ushort)i;
                    hasMedian = true;
                }

                if (cumulative >= whitePointTarget)
                {
                    whitePoint = (ushort)i;
                    break;
                }
            }
            
            // When the white point is not above black, the points fall back to the full observed
            // min and max.
            if (whitePoint <= blackPoint)
            {
                var observedRange = CalculateMinMax(imageData);
                blackPoint = (ushort)Math.Clamp((int)observedRange.Min, 0, 65535);
                whitePoint = (ushort)Math.Clamp((int)observedRange.Max, 0, 65535);
            }

            // A median at or below black is moved to the midpoint: a lone pixel of 300 gives black
            // 300, white 65535 and median 32917.
            if (median <= blackPoint)
            {
                median = (ushort)Math.Clamp((int)((blackPoint + whitePoint) / 2), 0, 65535);
            }

            // A flat frame still has equal points after the min/max fallback, so white is moved
            // one above black: all pixels at 500 give (500, 500, 501).
            if (whitePoint <= blackPoint)
            {
                whitePoint = (ushort)Math.Min(65535, blackPoint + 1);
            }
            
            return (blackPoint, median, whitePoint);
        }

        /// <summary>
        /// All-or-nothing: any missing value returns null, so callers fall back to histogram
        /// percentiles. The values are not checked for order.
        /// </summary>
        private static (ushort BlackPoint, ushort Median, ushort WhitePoint)? TryBuildExplicitStretchRange(
            ushort? stretchBlackPoint,
            ushort? stretchMedian,
            ushort? stretchWhitePoint)
        {
            if (!stretchBlackPoint.HasValue || !stretchMedian.HasValue || !stretchWhitePoint.HasValue)
            {
                return null;
            }

            return (stretchBlackPoint.Value, stretchMedian.Value, stretchWhitePoint.Value);
        }
        
        /// <summary>
        /// Calculate min and max values from pixel data
        /// </summary>
        private static (float Min, float Max) CalculateMinMax(ushort[] imageData)
        {
            // Starting from the float extremes means an empty array returns (float.MaxValue,
            // float.MinValue).
            float min = float.MaxValue;
            float max = float.MinValue;
            
            // Find min and max
            for (int i = 0; i < imageData.Length; i++)
            {
                float pixel = imageData[i];
                if (pixel < min) min = pixel;
                if (pixel > max) max = pixel;
            }
            
            return (min, max);
        }

        /// <summary>
        /// Generate image bytes from pixel data
        /// </summary>
        private static byte[] GenerateImage(
            ushort[] imageData,
            int targetWidth,
            int targetHeight,
            float min,
            float max,
            int originalWidth = 0,
            int originalHeight = 0,
            bool preferLosslessOutput = false,
            bool useNearestNeighborResize = false)
        {
            if (imageData == null || imageData.Length == 0)
            {
                return Array.Empty<byte>();
            }

            // Determine dimensions
            if (originalWidth <= 0 || originalHeight <= 0)
            {
                // Without dimensions the frame is treated as square. 1,000,000 pixels give
                // 1000x1000, and 1,000,500 pixels also give 1000x1000 with the remainder unused.
                originalWidth = (int)Math.Sqrt(imageData.Length);
                if (originalWidth == 0) originalWidth = 1;
                originalHeight = imageData.Length / originalWidth;
            }

            // Non-positive target sizes use the default preview size, so passing 0x0 means "fit
            // within 4096".
            if (targetWidth <= 0 || targetHeight <= 0)
            {
                var defaultDimensions = GetDefaultPreviewDimensions(originalWidth, originalHeight);
                targetWidth = defaultDimensions.Width;
                targetHeight = defaultDimensions.Height;
            }

            // Create image data buffer
            using var image = new Image<L8>(originalWidth, originalHeight);

            // Calculate scale factor for converting 16-bit to 8-bit
            float range = max - min;
            // A flat or inverted range is widened to 1 so the scale stays finite; pixels equal to
            // min then become 0 and any brighter pixel becomes 255.
            if (range <= 0) range = 1;
            float scale = 255f / range;

            // Convert 16-bit data to 8-bit for standard image
            image.ProcessPixelRows(accessor =>
            {
                for (int y = 0; y < accessor.Height; y++)
                {
                    var row = accessor.GetRowSpan(y);
                    int rowOffset = y * originalWidth;

                    for (int x = 0; x < accessor.Width; x++)
                    {
                        int dataIndex = rowOffset + x;
                        // Pixels beyond the end of a shorter array are skipped rather than read,
                        // so the image is filled only as far as the data goes.
                        if (dataIndex < imageData.Length)
                        {
                            // Values are offset by min, scaled, clamped to 0..255, and truncated
                            // by the cast. With min 1000 and max 3000 the scale is 0.1275, so 2000
                            // maps to 127.5 and becomes 127.
                            byte pixelValue = (byte)Math.Clamp((imageData[dataIndex] - min) * scale, 0, 255);
                            row[x] = new L8(pixelValue);
                        }
                    }
                }
            });

            // Resize image if needed
            if (targetWidth != originalWidth || targetHeight != originalHeight)
            {
                // Max mode keeps the source aspect ratio inside the requested box, so a 6000x4000
                // frame asked for 800x800 comes out 800x533. Bicubic sampling smooths full
                // previews; crops request nearest-neighbour.
                image.Mutate(x => x.Resize(new ResizeOptions
                {
                    Size = new Size(targetWidth, targetHeight),
                    Sampler = useNearestNeighborResize
                        ? KnownResamplers.NearestNeighbor
                        : KnownResamplers.Bicubic,
                    Mode = ResizeMode.Max
                }));
            }

            // Save image to memory stream
            using var ms = new MemoryStream();
            // Lossless output is an 8-bit grayscale PNG; otherwise a JPEG at quality 98 is
            // written. Both hold only the 8-bit values computed above.
            var writeLosslessPng = preferLosslessOutput;
            if (writeLosslessPng)
            {
                image.SaveAsPng(ms, new PngEncoder
                {
                    BitDepth = PngBitDepth.Bit8,
                    ColorType = PngColorType.Grayscale
                });
            }
            else
            {
                image.SaveAsJpeg(ms, new JpegEncoder { Quality = PreviewJpegQuality });
            }

            return ms.ToArray();
        }

        /// <summary>
        /// Raw-cache front for file reads. A miss reads and decodes the file, and only results with
        /// pixels and positive dimensions are stored, so a failed read is retried on the next call
        /// rather than cached.
        /// </summary>
        private async Task<(ushort[] PixelData, int Width, int Height)> ReadImageDataAsync(string filePath)
        {
            var cacheStamp = GetFileCacheStamp(filePath);
            var cacheKey = BuildRawCacheKey(cacheStamp);

            // The cached array itself is returned, not a copy.
            if (TryGetRawImage(cacheKey, out var cachedImage))
            {
                return (cachedImage.PixelData, cachedImage.Width, cachedImage.Height);
            }

            var imageData = await ReadImageDataCoreAsync(filePath).ConfigureAwait(false);
            if (imageData.PixelData.Length > 0 && imageData.Width > 0 && imageData.Height > 0)
            {
                SetRawImage(cacheKey, new CachedFitsImageData
                {
                    PixelData = imageData.PixelData,
                    Width = imageData.Width,
                    Height = imageData.Height
                });
            }

            return imageData;
        }

        /// <summary>
        /// The format is chosen from the extension alone and the contents are not inspected, so a
        /// FITS file named .tif goes to the TIFF loader.
        /// </summary>
        private async Task<(ushort[] PixelData, int Width, int Height)> ReadImageDataCoreAsync(string filePath)
        {
            var format = GetSupportedImageFormat(filePath);

            switch (format)
            {
                case SupportedImageFormat.Fits:
                    return await ReadFitsImageDataCoreAsync(filePath).ConfigureAwait(false);
                case SupportedImageFormat.Xisf:
                    return await ReadXisfImageDataCoreAsync(filePath).ConfigureAwait(false);
                case SupportedImageFormat.Tiff:
                    return await ReadTiffImageDataCoreAsync(filePath).ConfigureAwait(false);
                default:
                    return (Array.Empty<ushort>(), 0, 0);
            }
        }

        /// <summary>
        /// Only the first HDU is decoded, and only when it is an image of one of the six listed
        /// element types; anything else, including an empty document, gives empty pixels. ReadWrite
        /// sharing lets the file be read while another process still has it open for writing.
        /// </summary>
        private async Task<(ushort[] PixelData, int Width, int Height)> ReadFitsImageDataCoreAsync(string filePath)
        {
            try
            {
                // Open the FITS file
                await using var fileStream = new FileStream(
                    filePath,
                    new FileStreamOptions
                    {
                        Access = FileAccess.Read,
                        Mode = FileMode.Open,
                        Share = FileShare.ReadWrite,
                        Options = FileOptions.Asynchronous | FileOptions.SequentialScan
                    });
                FitsDocumentReader fitsReader = new FitsDocumentReader();
                FitsDocument? document = await fitsReader.ReadAsync(fileStream).ConfigureAwait(false);

                if (document?.HeaderDataUnits == null || document.HeaderDataUnits.Count == 0)
                {
                    _logger.LogWarning("No FITS HDU data read from file: {FilePath}", filePath);
                    return (Array.Empty<ushort>(), 0, 0);
                }

                // The per-pixel conversion runs on the thread pool after the asynchronous read.
                return await Task.Run(() =>
                {
                    switch (document.HeaderDataUnits[0])
                    {
                        case ImageHeaderDataUnit<byte> byteHdu:
                            return ReadFitsImageData(byteHdu);

                        case ImageHeaderDataUnit<short> shortHdu:
                            return ReadFitsImageData(shortHdu);

                        case ImageHeaderDataUnit<int> intHdu:
                            return ReadFitsImageData(intHdu);

                        case ImageHeaderDataUnit<long> longHdu:
                            return ReadFitsImageData(longHdu);

                        case ImageHeaderDataUnit<float> floatHdu:
                            return ReadFitsImageData(floatHdu);

                        case ImageHeaderDataUnit<double> doubleHdu:
                            return ReadFitsImageData(doubleHdu);

                        default:
                            return (Array.Empty<ushort>(), 0, 0);
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error reading FITS image data from {FilePath}", filePath);
                return (Array.Empty<ushort>(), 0, 0);
            }
        }

        /// <summary>
        /// Width is the first axis and height the second. With fewer than two axes both are 0 and
        /// ReadImageData returns an empty array, so the raw cache does not store the result.
        /// </summary>
        private static (ushort[] PixelData, int Width, int Height) ReadFitsImageData<T>(ImageHeaderDataUnit<T> hdu) where T : struct, INumber<T>
        {
            var pixelData = ReadImageData(hdu);
            var axisSizes = hdu.Header.AxisSizes;
            var width = axisSizes != null && axisSizes.Length >= 2 ? axisSizes[0] : 0;
            var height = axisSizes != null && axisSizes.Length >= 2 ? axisSizes[1] : 0;
            return (pixelData, width, height);
        }

        /// <summary>
        /// Decoding has two stages: bytes are reduced to one double per pixel, then converted to 16
        /// bits by rules that depend on the sample format. ThrowOnParsingFailure sends header and
        /// layout errors to the catch block, which logs them and returns empty pixels.
        /// </summary>
        private async Task<(ushort[] PixelData, int Width, int Height)> ReadXisfImageDataCoreAsync(string filePath)
        {
            try
            {
                await using var fileStream = new FileStream(
                    filePath,
                    new FileStreamOptions
                    {
                        Access = FileAccess.Read,
                        Mode = FileMode.Open,
                        Share = FileShare.ReadWrite,
                        Options = FileOptions.Asynchronous | FileOptions.SequentialScan
                    });
                await using var reader = new XisfReader(fileStream, false)
                {
                    ThrowOnParsingFailure = true
                };
                XisfImage? image = await reader.ReadImageAsync().ConfigureAwait(false);

                if (image == null)
                {
                    _logger.LogWarning("No XISF image data read from file: {FilePath}", filePath);
                    return (Array.Empty<ushort>(), 0, 0);
                }

                // Both conversion stages run on the thread pool. A null or empty result is logged
                // together with the reason the converter returned.
                var (pixels, failureReason) = await Task.Run(() => TryConvertXisfImageToPixels(image)).ConfigureAwait(false);
                if (pixels == null || pixels.Length == 0)
                {
                    _logger.LogWarning("Unable to convert XISF pixels for {FilePath}: {Reason}", filePath, failureReason ?? "Unknown reason");
                    return (Array.Empty<ushort>(), 0, 0);
                }

                var imageData = await Task.Run(() => ConvertXisfPixelValuesToUInt16(pixels, image.SampleFormat)).ConfigureAwait(false);
                return (imageData, image.Width, image.Height);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error reading XISF image data from {FilePath}", filePath);
                return (Array.Empty<ushort>(), 0, 0);
            }
        }

        /// <summary>
        /// ImageSharp detects the format from the file contents, so any format it can decode works
        /// here, not only TIFF. The image is widened to 16-bit RGBA before the grayscale values are
        /// taken.
        /// </summary>
        private async Task<(ushort[] PixelData, int Width, int Height)> ReadTiffImageDataCoreAsync(string filePath)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    using var image = await Image.LoadAsync(filePath).ConfigureAwait(false);
                    using var processingImage = image.CloneAs<Rgba64>();

                    var width = processingImage.Width;
                    var height = processingImage.Height;
                    if (width <= 0 || height <= 0)
                    {
                        return (Array.Empty<ushort>(), 0, 0);
                    }

                    // Row length equals width, so the row offsets fill this array exactly.
                    var pixelData = new ushort[width * height];
                    processingImage.ProcessPixelRows(accessor =>
                    {
                        for (var y = 0; y < accessor.Height; y++)
                        {
                            var row = accessor.GetRowSpan(y);
                            var rowOffset = y * width;
                            for (var x = 0; x < row.Length; x++)
                            {
                                var pixel = row[x];
                                // Integer mean of red, green and blue, ignoring alpha: (30000,
                                // 20000, 10000) gives 20000.
                                pixelData[rowOffset + x] = (ushort)((pixel.R + pixel.G + pixel.B) / 3);
                            }
                        }
                    });

                    return (pixelData, width, height);
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error reading TIFF image data from {FilePath}", filePath);
                return (Array.Empty<ushort>(), 0, 0);
            }
        }

        /// <summary>
        /// The extension match ignores case, so ".FITS" and ".Fit" are both recognised.
        /// </summary>
        private static SupportedImageFormat GetSupportedImageFormat(string filePath)
        {
            var extension = Path.GetExtension(filePath).ToLowerInvariant();
            return extension switch
            {
                ".fit" or ".fits" or ".fts" => SupportedImageFormat.Fits,
                ".xisf" => SupportedImageFormat.Xisf,
                ".tif" or ".tiff" => SupportedImageFormat.Tiff,
                _ => SupportedImageFormat.Unknown
            };
        }

        /// <summary>
        /// Length and last-write ticks make the stamp change whenever the file is rewritten; a
        /// missing file yields zero for both.
        /// </summary>
        private static FitsFileCacheStamp GetFileCacheStamp(string filePath)
        {
            var fileInfo = new FileInfo(filePath);
            return new FitsFileCacheStamp(
                filePath,
                fileInfo.Exists ? fileInfo.Length : 0L,
                fileInfo.Exists ? fileInfo.LastWriteTimeUtc.Ticks : 0L);
        }

        /// <summary>
        /// Both sides must be positive to be used as given; a request for 800x0 gets the default
        /// dimensions, not a width-only fit.
        /// </summary>
        private static (int Width, int Height) ResolveTargetDimensions(
            int originalWidth,
            int originalHeight,
            int targetWidth,
            int targetHeight)
        {
            if (targetWidth > 0 && targetHeight > 0)
            {
                return (targetWidth, targetHeight);
            }

            return GetDefaultPreviewDimensions(originalWidth, originalHeight);
        }

        /// <summary>
        /// Validates dimensions, channels and data, then dispatches on sample format with the
        /// element size and an identity projection to double. The multiplications are checked, so
        /// sizes that overflow int throw OverflowException, which the caller's catch logs. A
        /// missing offset counts as 0; the offset is subtracted from every output value.
        /// </summary>
        private static (double[]? Pixels, string? FailureReason) TryConvertXisfImageToPixels(XisfImage image)
        {
            if (image.Width <= 0 || image.Height <= 0)
            {
                return (null, $"Invalid XISF image dimensions {image.Width}x{image.Height}.");
            }

            if (image.Channels <= 0)
            {
                return (null, $"Invalid XISF channel count {image.Channels}.");
            }

            if (image.Data.IsEmpty)
            {
                return (null, "XISF image data block is empty.");
            }

            var pixelCount = checked(image.Width * image.Height);
            var sampleCount = checked(pixelCount * image.Channels);
            var offset = image.Offset ?? 0f;
            var data = image.Data.Span;

            switch (image.SampleFormat)
            {
                case SampleFormat.UInt8:
                    return TryBuildXisfGrayscalePixels<byte>(image, data, pixelCount, sampleCount, offset, 1, static value => value);
                case SampleFormat.UInt16:
                    return TryBuildXisfGrayscalePixels<ushort>(image, data, pixelCount, sampleCount, offset, 2, static value => value);
                case SampleFormat.UInt32:
                    return TryBuildXisfGrayscalePixels<uint>(image, data, pixelCount, sampleCount, offset, 4, static value => value);
                case SampleFormat.UInt64:
                    return TryBuildXisfGrayscalePixels<ulong>(image, data, pixelCount, sampleCount, offset, 8, static value => value);
                case SampleFormat.Float32:
                    return TryBuildXisfGrayscalePixels<float>(image, data, pixelCount, sampleCount, offset, 4, static value => value);
                case SampleFormat.Float64:
                    return TryBuildXisfGrayscalePixels<double>(image, data, pixelCount, sampleCount, offset, 8, static value => value);
                default:
                    return (null, $"Unsupported XISF sample format {image.SampleFormat}.");
            }
        }

        /// <summary>
        /// Reinterprets the byte block as samples of T in the host's byte order and reduces the
        /// channels to one value per pixel. A Gray colour space takes the first channel; other
        /// colour spaces average all channels, so an RGB pixel (100, 200, 300) becomes 200 before
        /// the offset is subtracted.
        /// </summary>
        private static (double[]? Pixels, string? FailureReason) TryBuildXisfGrayscalePixels<T>(
            XisfImage image,
            ReadOnlySpan<byte> data,
            int pixelCount,
            int sampleCount,
            float offset,
            int bytesPerSample,
            Func<T, double> projector) where T : struct
        {
            var requiredBytes = checked(sampleCount * bytesPerSample);
            // Only the bytes needed for width × height × channels are read; extra trailing bytes
            // are ignored, and too few bytes are reported as truncation.
            if (data.Length < requiredBytes)
            {
                return (null, $"XISF image data is truncated. Needed {requiredBytes} bytes, found {data.Length}.");
            }

            var samples = MemoryMarshal.Cast<byte, T>(data[..requiredBytes]);
            if (samples.Length < sampleCount)
            {
                return (null, $"XISF converter produced {samples.Length} samples, expected {sampleCount}.");
            }

            var pixels = new double[pixelCount];

            // Single-channel data is copied straight across with the offset removed.
            if (image.Channels == 1)
            {
                for (var index = 0; index < pixelCount; index++)
                {
                    pixels[index] = projector(samples[index]) - offset;
                }

                return (pixels, null);
            }

            var isGrayscaleProjection = image.ColorSpace == ColorSpace.Gray;
            switch (image.PixelStorage)
            {
                // Planar storage keeps each channel as a full plane: for gray data the first plane
                // supplies the value, and otherwise the planes are averaged.
                case PixelStorage.Planar:
                    for (var pixelIndex = 0; pixelIndex < pixelCount; pixelIndex++)
                    {
                        pixels[pixelIndex] = isGrayscaleProjection
                            ? projector(samples[pixelIndex]) - offset
                            : AveragePlanarChannels(samples, projector, image.Channels, pixelCount, pixelIndex) - offset;
                    }
                    break;

                // Normal storage interleaves channels within each pixel: for gray data the first
                // sample of each group is used, and otherwise the group is averaged.
                case PixelStorage.Normal:
                    for (var pixelIndex = 0; pixelIndex < pixelCount; pixelIndex++)
                    {
                        pixels[pixelIndex] = isGrayscaleProjection
                            ? projector(samples[pixelIndex * image.Channels]) - offset
                            : AverageInterleavedChannels(samples, projector, image.Channels, pixelIndex) - offset;
                    }
                    break;

                default:
                    return (null, $"Unsupported XISF pixel storage {image.PixelStorage}.");
            }

            return (pixels, null);
        }

        /// <summary>
        /// In planar layout, channel c of pixel i sits at c × pixelCount + i. With 3 channels and
        /// 100 pixels, pixel 5 reads indexes 5, 105 and 205.
        /// </summary>
        private static double AveragePlanarChannels<T>(
            ReadOnlySpan<T> samples,
            Func<T, double> projector,
            int channels,
            int pixelCount,
            int pixelIndex)
        {
            double sum = 0d;
            for (var channel = 0; channel < channels; channel++)
            {
                sum += projector(samples[(channel * pixelCount) + pixelIndex]);
            }

            return sum / channels;
        }

        /// <summary>
        /// In interleaved layout, pixel i starts at index i × channels. With 3 channels, pixel 5
        /// reads 15, 16 and 17.
        /// </summary>
        private static double AverageInterleavedChannels<T>(
            ReadOnlySpan<T> samples,
            Func<T, double> projector,
            int channels,
            int pixelIndex)
        {
            var sampleIndex = pixelIndex * channels;
            double sum = 0d;
            for (var channel = 0; channel < channels; channel++)
            {
                sum += projector(samples[sampleIndex + channel]);
            }

            return sum / channels;
        }

        private static ushort[] ConvertXisfPixelValuesToUInt16(IReadOnlyList<double> sourcePixels, SampleFormat sampleFormat)
        {
            // Integer formats keep their values and clamp to 0..65535, so a UInt32 value of 100000
            // becomes 65535. Floating formats are rescaled when their finite values lie mostly in
            // [0, 1].
            return sampleFormat switch
            {
                SampleFormat.UInt8 => ConvertClampedPixelsToUInt16(sourcePixels, 1d),
                SampleFormat.UInt16 => ConvertClampedPixelsToUInt16(sourcePixels, 1d),
                SampleFormat.Float32 or SampleFormat.Float64 => ConvertFloatingXisfPixelsToUInt16(sourcePixels),
                _ => ConvertClampedPixelsToUInt16(sourcePixels, 1d)
            };
        }

        /// <summary>
        /// Non-finite values become 0. Others are multiplied, rounded to nearest with ties to even,
        /// and clamped: 0.5 with multiplier 65535 gives 32767.5, which rounds to 32768.
        /// </summary>
        private static ushort[] ConvertClampedPixelsToUInt16(IReadOnlyList<double> sourcePixels, double multiplier)
        {
            if (sourcePixels.Count == 0)
            {
                return Array.Empty<ushort>();
            }

            var pixelData = new ushort[sourcePixels.Count];
            for (var i = 0; i < sourcePixels.Count; i++)
            {
                var value = sourcePixels[i];
                pixelData[i] = double.IsNaN(value) || double.IsInfinity(value)
                    ? (ushort)0
                    : (ushort)Math.Clamp(Math.Round(value * multiplier), 0d, 65535d);
            }

            return pixelData;
        }

        /// <summary>
        /// Non-finite values are ignored when finding the range, and if none is finite every pixel
        /// becomes 0. Data lying fully inside 0..1, or with more fractional values than values
        /// above one, is scaled by 65535, so stray values above 1 saturate. Otherwise values are
        /// kept as they are and clamped to 0..65535.
        /// </summary>
        private static ushort[] ConvertFloatingXisfPixelsToUInt16(IReadOnlyList<double> sourcePixels)
        {
            var finiteRange = TryGetFiniteRange(sourcePixels);
            if (!finiteRange.HasValue)
            {
                return new ushort[sourcePixels.Count];
            }

            var (min, max) = finiteRange.Value;

            if (min >= 0d && max <= 1d)
            {
                return ConvertClampedPixelsToUInt16(sourcePixels, 65535d);
            }

            if (IsMostlyNormalized(sourcePixels))
            {
                return ConvertClampedPixelsToUInt16(sourcePixels, 65535d);
            }

            if (min >= 0d)
            {
                return ConvertClampedPixelsToUInt16(sourcePixels, 1d);
            }

            return ConvertClampedPixelsToUInt16(sourcePixels, 1d);
        }

        /// <summary>
        /// Counts finite values strictly between 0 and 1 against those above 1; exact 0, exact 1
        /// and negatives count toward neither. 600 values of 0.2 and 400 of 1500 return true.
        /// </summary>
        private static bool IsMostlyNormalized(IReadOnlyList<double> sourcePixels)
        {
            var fractionalCount = 0;
            var aboveOneCount = 0;
            foreach (var value in sourcePixels)
            {
                if (double.IsNaN(value) || double.IsInfinity(value))
                {
                    continue;
                }

                if (value > 0d && value < 1d)
                {
                    fractionalCount++;
                }
                else if (value > 1d)
                {
                    aboveOneCount++;
                }
            }

            return fractionalCount > aboveOneCount;
        }

        /// <summary>
        /// Scans finite values only. Null means the list is empty or holds only NaN and infinities.
        /// </summary>
        private static (double Min, double Max)? TryGetFiniteRange(IReadOnlyList<double> sourcePixels)
        {
            if (sourcePixels.Count == 0)
            {
                return null;
            }

            var min = double.MaxValue;
            var max = double.MinValue;
            foreach (var value in sourcePixels)
            {
                if (double.IsNaN(value) || double.IsInfinity(value))
                {
                    continue;
                }

                if (value < min)
                {
                    min = value;
                }

                if (value > max)
                {
                    max = value;
                }
            }

            if (min == double.MaxValue || max == double.MinValue)
            {
                return null;
            }

            return (min, max);
        }

        /// <summary>
        /// The check and the compute are not one atomic step: two callers that miss at once both
        /// compute, and the later write replaces the earlier with the same values.
        /// </summary>
        private static (double Mean, double Median) GetOrCreateImageStats(FitsFileCacheStamp cacheStamp, ushort[] imageData)
        {
            var cacheKey = BuildStatsCacheKey(cacheStamp);
            if (TryGetImageStats(cacheKey, out var cachedStats))
            {
                return cachedStats;
            }

            var stats = CalculateImageStats(imageData);
            SetImageStats(cacheKey, stats);
            return stats;
        }

        /// <summary>
        /// Same pattern for stretch ranges, with the key also including both percentiles.
        /// </summary>
        private static (ushort BlackPoint, ushort Median, ushort WhitePoint) GetOrCreateStretchRange(
            FitsFileCacheStamp cacheStamp,
            ushort[] imageData,
            double blackPointPercentile,
            double whitePointPercentile)
        {
            var cacheKey = BuildStretchRangeCacheKey(cacheStamp, blackPointPercentile, whitePointPercentile);
            if (TryGetStretchRange(cacheKey, out var cachedRange))
            {
                return cachedRange;
            }

            var stretchRange = CalculateStretchRange(imageData, blackPointPercentile, whitePointPercentile);
            SetStretchRange(cacheKey, stretchRange);
            return stretchRange;
        }

        private static void CachePreview(string cacheKey, byte[] previewBytes)
        {
            SetPreviewBytes(cacheKey, previewBytes);
        }

        /// <summary>
        /// Path, length and write ticks identify one file version; the same path after a rewrite
        /// gets a different key.
        /// </summary>
        private static string BuildRawCacheKey(FitsFileCacheStamp cacheStamp)
        {
            return $"fits:raw:{cacheStamp.Path}|{cacheStamp.Length}|{cacheStamp.LastWriteTimeUtcTicks}";
        }

        private static string BuildStatsCacheKey(FitsFileCacheStamp cacheStamp)
        {
            return $"fits:stats:{cacheStamp.Path}|{cacheStamp.Length}|{cacheStamp.LastWriteTimeUtcTicks}";
        }

        /// <summary>
        /// Percentiles are formatted to three decimals, so 99.95 and 99.9504 share one cached
        /// range.
        /// </summary>
        private static string BuildStretchRangeCacheKey(
            FitsFileCacheStamp cacheStamp,
            double blackPointPercentile,
            double whitePointPercentile)
        {
            return $"fits:stretch-range:{cacheStamp.Path}|{cacheStamp.Length}|{cacheStamp.LastWriteTimeUtcTicks}|{blackPointPercentile:F3}|{whitePointPercentile:F3}";
        }

        private static string BuildPreviewCacheKey(
            FitsFileCacheStamp cacheStamp,
            string mode,
            int width,
            int height,
            double? targetMedian,
            double? blackPointPercentile,
            double? whitePointPercentile,
            bool preferLosslessOutput)
        {
            return $"fits:preview:{mode}:{cacheStamp.Path}|{cacheStamp.Length}|{cacheStamp.LastWriteTimeUtcTicks}|{width}x{height}|{targetMedian?.ToString("F4") ?? "-"}|{blackPointPercentile?.ToString("F3") ?? "-"}|{whitePointPercentile?.ToString("F3") ?? "-"}|{(preferLosslessOutput ? "lossless" : "jpeg")}";
        }

        /// <summary>
        /// A hit requires an entry that has not expired; on a hit the access time is refreshed. On
        /// a miss or expiry the key is removed, which does nothing when the key is absent.
        /// </summary>
        private static bool TryGetRawImage(string cacheKey, out CachedFitsImageData cached)
        {
            if (RawImageCache.TryGetValue(cacheKey, out cached!) &&
                !IsExpired(cached.LastAccessUtc, RawCacheSlidingExpiration))
            {
                cached.LastAccessUtc = DateTime.UtcNow;
                return true;
            }

            RawImageCache.TryRemove(cacheKey, out _);
            cached = null!;
            return false;
        }

        /// <summary>
        /// Stamps the entry, stores it (replacing any entry with the same key) and trims, so the
        /// cache can briefly exceed its cap between the store and the trim.
        /// </summary>
        private static void SetRawImage(string cacheKey, CachedFitsImageData cached)
        {
            cached.LastAccessUtc = DateTime.UtcNow;
            RawImageCache[cacheKey] = cached;
            TrimCache(RawImageCache, MaxRawCacheEntries, RawCacheSlidingExpiration, entry => entry.LastAccessUtc);
        }

        /// <summary>
        /// Same sliding-expiry lookup as the raw cache; a miss returns an empty array, not null.
        /// </summary>
        private static bool TryGetPreviewBytes(string cacheKey, out byte[] previewBytes)
        {
            if (PreviewBytesCache.TryGetValue(cacheKey, out var cached) &&
                !IsExpired(cached.LastAccessUtc, PreviewCacheSlidingExpiration))
            {
                cached.LastAccessUtc = DateTime.UtcNow;
                previewBytes = cached.PreviewBytes;
                return true;
            }

            PreviewBytesCache.TryRemove(cacheKey, out _);
            previewBytes = Array.Empty<byte>();
            return false;
        }

        /// <summary>
        /// Always stores a new entry object, so inserting the same key again resets its access
        /// time.
        /// </summary>
        private static void SetPreviewBytes(string cacheKey, byte[] previewBytes)
        {
            PreviewBytesCache[cacheKey] = new CachedPreviewBytes
            {
                PreviewBytes = previewBytes,
                LastAccessUtc = DateTime.UtcNow
            };
            TrimCache(PreviewBytesCache, MaxPreviewCacheEntries, PreviewCacheSlidingExpiration, entry => entry.LastAccessUtc);
        }

        /// <summary>
        /// A miss yields default (0, 0), so callers must rely on the bool result rather than on the
        /// stats.
        /// </summary>
        private static bool TryGetImageStats(string cacheKey, out (double Mean, double Median) stats)
        {
            if (ImageStatsCache.TryGetValue(cacheKey, out var cached) &&
                !IsExpired(cached.LastAccessUtc, MetadataCacheSlidingExpiration))
            {
                cached.LastAccessUtc = DateTime.UtcNow;
                stats = (cached.Mean, cached.Median);
                return true;
            }

            ImageStatsCache.TryRemove(cacheKey, out _);
            stats = default;
            return false;
        }

        private static void SetImageStats(string cacheKey, (double Mean, double Median) stats)
        {
            ImageStatsCache[cacheKey] = new CachedImageStats
            {
                Mean = stats.Mean,
                Median = stats.Median,
                LastAccessUtc = DateTime.UtcNow
            };
            TrimCache(ImageStatsCache, MaxMetadataCacheEntries, MetadataCacheSlidingExpiration, entry => entry.LastAccessUtc);
        }

        /// <summary>
        /// A miss yields (0, 0, 0) through default.
        /// </summary>
        private static bool TryGetStretchRange(string cacheKey, out (ushort BlackPoint, ushort Median, ushort WhitePoint) stretchRange)
        {
            if (StretchRangeCache.TryGetValue(cacheKey, out var cached) &&
                !IsExpired(cached.LastAccessUtc, MetadataCacheSlidingExpiration))
            {
                cached.LastAccessUtc = DateTime.UtcNow;
                stretchRange = (cached.BlackPoint, cached.Median, cached.WhitePoint);
                return true;
            }

            StretchRangeCache.TryRemove(cacheKey, out _);
            stretchRange = default;
            return false;
        }

        private static void SetStretchRange(string cacheKey, (ushort BlackPoint, ushort Median, ushort WhitePoint) stretchRange)
        {
            StretchRangeCache[cacheKey] = new CachedStretchRange
            {
                BlackPoint = stretchRange.BlackPoint,
                Median = stretchRange.Median,
                WhitePoint = stretchRange.WhitePoint,
                LastAccessUtc = DateTime.UtcNow
            };
            TrimCache(StretchRangeCache, MaxMetadataCacheEntries, MetadataCacheSlidingExpiration, entry => entry.LastAccessUtc);
        }

        /// <summary>
        /// The comparison is strictly greater, so an entry exactly at the window length still
        /// counts as live.
        /// </summary>
        private static bool IsExpired(DateTime lastAccessUtc, TimeSpan slidingExpiration)
        {
            return DateTime.UtcNow - lastAccessUtc > slidingExpiration;
        }

        /// <summary>
        /// Works in two passes: first every expired entry is dropped; then, if the cache is still
        /// over the cap, the oldest by access time are dropped until it fits. Twelve live entries
        /// with a cap of 10 lose the two least recently used. ConcurrentDictionary allows removal
        /// while it is being enumerated.
        /// </summary>
        private static void TrimCache<TValue>(
            ConcurrentDictionary<string, TValue> cache,
            int maxEntries,
            TimeSpan slidingExpiration,
            Func<TValue, DateTime> lastAccessSelector)
        {
            foreach (var pair in cache)
            {
                if (DateTime.UtcNow - lastAccessSelector(pair.Value) > slidingExpiration)
                {
                    cache.TryRemove(pair.Key, out _);
                }
            }

            if (cache.Count <= maxEntries)
            {
                return;
            }

            var keysToRemove = cache
                .OrderBy(pair => lastAccessSelector(pair.Value))
                .Take(cache.Count - maxEntries)
                .Select(pair => pair.Key)
                .ToList();

            foreach (var key in keysToRemove)
            {
                cache.TryRemove(key, out _);
            }
        }
        
        /// <summary>
        /// Extracts pixel data with proper FITS scaling applied.
        /// </summary>
        private static ushort[] ReadImageData<T>(ImageHeaderDataUnit<T> hdu) where T : struct, INumber<T>
        {
            // Needs at least two axes. Width is the first axis and height the second, and pixels
            // are stored row by row with x along the first axis.
            var axisSizes = hdu.Header.AxisSizes;
            if (axisSizes == null || axisSizes.Length < 2)
            {
                return Array.Empty<ushort>();
            }

            var width = axisSizes[0];
            var height = axisSizes[1];
            var pixelData = new ushort[width * height];

            // A missing or unparsable BSCALE or BZERO defaults to 1 or 0, so unscaled data passes
            // through unchanged.
            var bscale = TryGetHeaderDouble(hdu, "BSCALE") ?? 1.0;
            var bzero = TryGetHeaderDouble(hdu, "BZERO") ?? 0.0;

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    try
                    {
                        var rawValue = Convert.ToDouble(hdu.Data.GetValueAt([x, y]));
                        // Physical value = BZERO + BSCALE × stored value. For 16-bit signed data
                        // with BZERO 32768, -32768 maps to 0 and 32767 maps to 65535.
                        var scaledValue = bzero + (bscale * rawValue);

                        if (double.IsNaN(scaledValue) || double.IsInfinity(scaledValue))
                        {
                            pixelData[(y * width) + x] = 0;
                            continue;
                        }

                        // Values are rounded and clamped into 0..65535: -12.3 becomes 0, 70000
                        // becomes 65535, and 1234.5 becomes 1234 because Math.Round rounds ties to
                        // even.
                        var clampedValue = (ushort)Math.Round(Math.Max(0d, Math.Min(65535d, scaledValue)));
                        pixelData[y * width + x] = clampedValue;
                    }
                    catch (Exception ex)
                    {
                        // A pixel that fails to read is reported on the console and set to 0, and
                        // the loop carries on, so one bad value does not abort the frame.
                        Console.WriteLine($"Error processing pixel at ({x}, {y}): {ex.Message}");
                        pixelData[y * width + x] = 0; // Default value on error
                    }
                }
            }

            return pixelData;
        }

        /// <summary>
        /// Takes the first header entry whose key matches ignoring case, turns its value into a
        /// string and parses it with double.TryParse under the current culture. Any failure yields
        /// null.
        /// </summary>
        private static double? TryGetHeaderDouble<T>(
            ImageHeaderDataUnit<T> hdu,
            string key) where T : struct, INumber<T>
        {
            var entry = hdu.Header.Entries.FirstOrDefault(e =>
                string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));

            if (entry == null)
            {
                return null;
            }

            var value = entry.Value?.ToString();

            return double.TryParse(value, out var parsed)
                ? parsed
                : null;
        }

        /// <summary>
        /// Calculates a more robust display range for preview images.
        /// </summary>
        private static (float Min, float Max) CalculatePreviewRange(ushort[] imageData)
        {
            // Empty input returns 0..1, so callers always get a positive range.
            if (imageData.Length == 0)
            {
                return (0, 1);
            }

            // General preview ranges should keep more of the faint background and fine
            // structure visible than tight planet/star-focused crops do.
            var histogram = new int[65536];
            var sampleStep = Math.Max(1, imageData.Length / 250_000);
            var sampleCount = 0;

            for (int i = 0; i < imageData.Length; i += sampleStep)
            {
                histogram[imageData[i]]++;
                sampleCount++;
            }

            // 0.15% black point and 99.85% white point
            var blackPointTarget = Math.Max(1, (int)(sampleCount * 0.0015));
            // Targets are truncated counts: 250,000 samples give 375 and 249,625. The white target
            // stays at least one past the black target.
            var whitePointTarget = Math.Max(blackPointTarget + 1, (int)(sampleCount * 0.9985));
            
            var cumulative = 0;
            var min = 0;
            var max = 65535;
            
            // Two separate cumulative scans, each stopping at the first value that reaches its
            // target.
            for (int i = 0; i < histogram.Length; i++)
            {
                cumulative += histogram[i];
                if (cumulative >= blackPointTarget)
                {
                    min = i;
                    break;
                }
            }

            cumulative = 0;
            for (int i = 0; i < histogram.Length; i++)
            {
                cumulative += histogram[i];
                if (cumulative >= whitePointTarget)
                {
                    max = i;
                    break;
                }
            }
            
            // Allow falling back to min/max if percentiles would create a too small range
            if (max <= min)
            {
                // A collapsed range, as when most samples share one value, falls back to the full
                // observed min and max.
                return CalculateMinMax(imageData);
            }
            
            return (min, max);
        }

        /// <summary>
        /// The linear preview scales from 0, not from the darkest pixel, up to the brightest pixel.
        /// An all-zero frame yields 0..1, so the scale stays finite.
        /// </summary>
        private static (float Min, float Max) CalculateRawLinearRange(ushort[] imageData)
        {
            if (imageData.Length == 0)
            {
                return (0, 1);
            }

            // Linear preview defaults:
            // linear preview black point = 0, linear preview white point = observed max.
            var (_, max) = CalculateMinMax(imageData);
            return (0f, Math.Max(1f, max));
        }

        /// <summary>
        /// Copies the window row by row. The caller must already have placed the window inside the
        /// source, because no clamping happens here. With source width 1000, left 800 and top 10,
        /// row y starts at (10 + y) × 1000 + 800.
        /// </summary>
        private static ushort[] ExtractRawCrop(
            ushort[] sourcePixels,
            int sourceWidth,
            int sourceHeight,
            int left,
            int top,
            int cropWidth,
            int cropHeight)
        {
            if (sourcePixels.Length == 0 || sourceWidth <= 0 || sourceHeight <= 0 || cropWidth <= 0 || cropHeight <= 0)
            {
                return Array.Empty<ushort>();
            }

            var cropPixels = new ushort[cropWidth * cropHeight];
            for (var y = 0; y < cropHeight; y++)
            {
                var sourceOffset = ((top + y) * sourceWidth) + left;
                var destinationOffset = y * cropWidth;
                Array.Copy(sourcePixels, sourceOffset, cropPixels, destinationOffset, cropWidth);
            }

            return cropPixels;
        }

        /// <summary>
        /// Fits the frame within 4096 on its longer side without enlarging it: scale = min(1, 4096
        /// / longer side), and each side is rounded and kept at least 1. Unknown dimensions give
        /// 4096x4096.
        /// </summary>
        private static (int Width, int Height) GetDefaultPreviewDimensions(int originalWidth, int originalHeight)
        {
            if (originalWidth <= 0 || originalHeight <= 0)
            {
                return (DefaultPreviewMaxDimension, DefaultPreviewMaxDimension);
            }

            var scale = Math.Min(1.0, (double)DefaultPreviewMaxDimension / Math.Max(originalWidth, originalHeight));
            return (
                Math.Max(1, (int)Math.Round(originalWidth * scale)),
                Math.Max(1, (int)Math.Round(originalHeight * scale)));
        }

        #endregion

        /// <summary>
        /// Dispose managed resources
        /// </summary>
        /// <param name="disposing">True if called from Dispose(), false if called from destructor</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls return early. Disposal only records the flag and never clears the
            // static caches shared with other instances.
            if (_disposed)
            {
                return;
            }

            _disposed = true;

        }

        /// <summary>
        /// Runs the virtual overload and suppresses finalization; the class declares no finalizer
        /// of its own.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Async disposal mirrors the sync path. Both set the same flag, so calling both does the
        /// work once.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await DisposeAsync(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Async dispose managed resources
        /// </summary>
        /// <param name="disposing">True if called from DisposeAsync(), false if called from destructor</param>
        protected virtual ValueTask DisposeAsync(bool disposing)
        {
            if (_disposed)
            {
                return ValueTask.CompletedTask;
            }

            _disposed = true;

            return ValueTask.CompletedTask;
        }

        /// <summary>
        /// Identifies one file version. As a record struct it compares by path, length and ticks,
        /// and its values are embedded in every cache key.
        /// </summary>
        private readonly record struct FitsFileCacheStamp(string Path, long Length, long LastWriteTimeUtcTicks);

        /// <summary>
        /// Unknown makes ReadImageDataCoreAsync return its empty result.
        /// </summary>
        private enum SupportedImageFormat
        {
            Unknown,
            Fits,
            Xisf,
            Tiff
        }

        /// <summary>
        /// Raw cache entry. LastAccessUtc is mutable so that hits can refresh it in place without
        /// replacing the entry.
        /// </summary>
        private sealed class CachedFitsImageData
        {
            public ushort[] PixelData { get; set; } = Array.Empty<ushort>();
            public int Width { get; set; }
            public int Height { get; set; }
            public DateTime LastAccessUtc { get; set; } = DateTime.UtcNow;
        }

        /// <summary>
        /// Encoded preview entry, with its own access time for sliding expiry.
        /// </summary>
        private sealed class CachedPreviewBytes
        {
            public byte[] PreviewBytes { get; set; } = Array.Empty<byte>();
            public DateTime LastAccessUtc { get; set; } = DateTime.UtcNow;
        }

        /// <summary>
        /// Cached mean and median for one file version.
        /// </summary>
        private sealed class CachedImageStats
        {
            public double Mean { get; set; }
            public double Median { get; set; }
            public DateTime LastAccessUtc { get; set; } = DateTime.UtcNow;
        }

        /// <summary>
        /// Cached black point, median and white point for one file version and percentile pair.
        /// </summary>
        private sealed class CachedStretchRange
        {
            public ushort BlackPoint { get; set; }
            public ushort Median { get; set; }
            public ushort WhitePoint { get; set; }
            public DateTime LastAccessUtc { get; set; } = DateTime.UtcNow;
        }
    }
}
