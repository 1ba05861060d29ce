/*
 * Builds one stacked preview image from a target's local FITS frames. Frames are filtered by
 * target, goal, acceptance and grade, taken newest first up to a cap, then each readable file is
 * downsampled to at most 1024 pixels on its longer side and analyzed for stars to choose an anchor
 * star. The frame with the most stars becomes the reference; frames of a different size are
 * dropped, and the rest are shifted by their anchor-star offset and averaged pixel by pixel. The
 * averaged image is stretched and returned as a JPEG data URL, and each early exit returns an
 * unsuccessful result carrying the counts gathered so far.
 */
using System.IO;
using Blazor.Model.AImage;
using Blazor.Services.Core.AImage.Interfaces;
using Blazor.Services.Core.FITS.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Core.AImage;

public sealed class LocalIntegrationPreviewService(
    IFitsImageService fitsImageService,
    IAstroImageAnalyzerService astroImageAnalyzerService,
    ILogger<LocalIntegrationPreviewService> logger) : ILocalIntegrationPreviewService
{
    // Frames are downsampled to at most 1024px on the longer side so offline integration stays responsive.
    private const int MaxPreviewDimension = 1024;

    public async Task<LocalIntegrationPreviewResult> GeneratePreviewAsync(
        LocalIntegrationPreviewRequest request,
        IReadOnlyList<CapturedImageDto> frames,
        CancellationToken cancellationToken = default)
    {
        // Newest frames win the cap; for example a MaxFrameCount of 0 still takes 1 frame, and 500
        // takes at most 128.
        var eligibleFrames = frames
            .Where(frame => IsEligibleFrame(frame, request))
            .OrderByDescending(frame => frame.CapturedAt)
            .Take(Math.Clamp(request.MaxFrameCount, 1, 128))
            .ToList();

        // Success stays false by default, and SkippedFrameCount is 0 because no frame was tried
        // yet.
        if (eligibleFrames.Count == 0)
        {
            return new LocalIntegrationPreviewResult
            {
                ScheduledTargetId = request.ScheduledTargetId,
                ImagingGoalId = request.ImagingGoalId,
                Message = "No eligible local frames were available for offline integration preview."
            };
        }

        var preparedFrames = new List<PreparedFrame>();
        var skipped = 0;
        foreach (var frame in eligibleFrames)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A missing path or file is counted as skipped instead of stopping the whole preview.
            if (string.IsNullOrWhiteSpace(frame.FilePath) || !File.Exists(frame.FilePath))
            {
                skipped++;
                continue;
            }

            var (pixelData, width, height) = await fitsImageService.ReadRawPixelDataAsync(frame.FilePath);
            // Empty pixel data or a non-positive size is also treated as an unreadable frame and
            // skipped.
            if (pixelData.Length == 0 || width <= 0 || height <= 0)
            {
                skipped++;
                continue;
            }

            // Star analysis below runs on the downsampled pixels, so anchor positions share the
            // coordinates of the pixels being stacked.
            var (preparedPixels, preparedWidth, preparedHeight) = DownsampleIfNeeded(pixelData, width, height);

            // Detect stars on the downsampled pixel data so detection runs on a small image.
            var starResult = await astroImageAnalyzerService.AnalyzeImageAsync(
                preparedPixels, preparedWidth, preparedHeight, 3.5, null);

            preparedFrames.Add(new PreparedFrame
            {
                Frame      = frame,
                PixelData  = preparedPixels,
                Width      = preparedWidth,
                Height     = preparedHeight,
                AnchorStar = SelectAnchorStar(starResult.DetectedStars, preparedWidth, preparedHeight),
                StarScore  = starResult.StarCount
            });
        }

        if (preparedFrames.Count == 0)
        {
            return new LocalIntegrationPreviewResult
            {
                ScheduledTargetId = request.ScheduledTargetId,
                ImagingGoalId = request.ImagingGoalId,
                SkippedFrameCount = skipped,
                Message = "No readable local FITS files were available for offline integration preview."
            };
        }

        // The reference is the frame with the most detected stars, with ties broken by grade,
        // where a missing grade counts as 0.
        var referenceFrame = preparedFrames
            .OrderByDescending(frame => frame.StarScore)
            .ThenByDescending(frame => frame.Frame.GradeScore ?? 0)
            .First();

        // Skip frames whose dimensions don't match the reference after any
        // per-frame downscaling.  They are silently dropped and counted in
        // skipped.
        var sameGeometryFrames = preparedFrames
            .Where(frame => frame.Width == referenceFrame.Width &&
                            frame.Height == referenceFrame.Height)
            .ToList();
        // Frames dropped for size mismatch are added to the same skipped count as unreadable
        // files.
        skipped += preparedFrames.Count - sameGeometryFrames.Count;

        if (sameGeometryFrames.Count == 0)
        {
            return new LocalIntegrationPreviewResult
            {
                ScheduledTargetId = request.ScheduledTargetId,
                ImagingGoalId = request.ImagingGoalId,
                SkippedFrameCount = skipped,
                Message = "Offline integration preview could not start because no frames shared the same geometry."
            };
        }

        // Both buffers have the reference's width times height, which every frame that passed the
        // size check also has, so indexes line up.
        var accumulator = new double[referenceFrame.PixelData.Length];
        var sampleCounts = new int[referenceFrame.PixelData.Length];
        var usedFrameIds = new List<Guid>();

        // The reference frame is stacked too; its shift against itself is (0, 0) when it has an
        // anchor star.
        foreach (var frame in sameGeometryFrames)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Estimate the integer x/y shift that best aligns this frame onto
            // the reference using the anchor-star position delta.
            var (dx, dy) = EstimateShift(referenceFrame.AnchorStar, frame.AnchorStar);
            // A frame whose anchor is missing, or stacked against a reference without one, is
            // added unshifted.
            AccumulateShiftedFrame(accumulator, sampleCounts, frame.PixelData, frame.Width, frame.Height, dx, dy);
            usedFrameIds.Add(frame.Frame.Id);
        }

        var compositePixels = BuildCompositeFrame(accumulator, sampleCounts);
        // The composite is passed with the reference's size as both its source and output size,
        // and only the image bytes from the returned tuple are kept.
        var previewBytes = (await fitsImageService.GenerateStretchedPreviewFromRawAsync(
            compositePixels,
            referenceFrame.Width,
            referenceFrame.Height,
            referenceFrame.Width,
            referenceFrame.Height,
            0.3,
            0.1,
            99.95,
            false,
            null,
            null,
            null)).Item1;

        // Even when rendering yields no bytes, the result still reports which frames were stacked.
        if (previewBytes.Length == 0)
        {
            return new LocalIntegrationPreviewResult
            {
                ScheduledTargetId = request.ScheduledTargetId,
                ImagingGoalId = request.ImagingGoalId,
                UsedFrameCount = usedFrameIds.Count,
                SkippedFrameCount = skipped,
                UsedCapturedImageIds = usedFrameIds,
                Message = "Offline integration preview failed during preview rendering."
            };
        }

        return new LocalIntegrationPreviewResult
        {
            Success = true,
            ScheduledTargetId = request.ScheduledTargetId,
            ImagingGoalId = request.ImagingGoalId,
            UsedFrameCount = usedFrameIds.Count,
            SkippedFrameCount = skipped,
            UsedCapturedImageIds = usedFrameIds,
            PreviewDataUrl = $"data:image/jpeg;base64,{Convert.ToBase64String(previewBytes)}",
            Message = $"Offline integration preview generated from {usedFrameIds.Count} local frame(s)."
        };
    }

    /// <summary>
    /// A goal matches on either the frame's own goal or its panel goal; with a minimum grade set,
    /// an ungraded frame counts as grade 0, so a minimum of 1 excludes it.
    /// </summary>
    private static bool IsEligibleFrame(CapturedImageDto frame, LocalIntegrationPreviewRequest request)
    {
        if (frame.ScheduledTargetId != request.ScheduledTargetId)
        {
            return false;
        }

        if (request.ImagingGoalId.HasValue &&
            frame.ImagingGoalId != request.ImagingGoalId &&
            frame.PanelImagingGoalId != request.ImagingGoalId)
        {
            return false;
        }

        if (request.AcceptedOnly && !frame.IsAccepted)
        {
            return false;
        }

        if (request.MinimumGradeScore.HasValue && (frame.GradeScore ?? 0) < request.MinimumGradeScore.Value)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Box-averages blocks of source pixels into a smaller image with the same aspect ratio. For
    /// example, 4000 by 3000 gives scale 3.90625 and output 1024 by 768; output column 0 averages
    /// source columns 0 to 3, and column 1 averages columns 3 to 7, so neighboring blocks can share
    /// an edge column. Images already within 1024 are returned as they are.
    /// </summary>
    private static (ushort[] Pixels, int Width, int Height) DownsampleIfNeeded(ushort[] sourcePixels, int width, int height)
    {
        var maxDimension = Math.Max(width, height);
        if (maxDimension <= MaxPreviewDimension)
        {
            return (sourcePixels, width, height);
        }

        var scale = maxDimension / (double)MaxPreviewDimension;
        var outWidth  = Math.Max(1, (int)Math.Round(width / scale));
        var outHeight = Math.Max(1, (int)Math.Round(height / scale));
        var output = new ushort[outWidth * outHeight];

        for (var outY = 0; outY < outHeight; outY++)
        {
            var srcYStart = (int)Math.Floor(outY * scale);
            // Each block covers at least one source row and never reads past the last one; the
            // column bounds below follow the same rule.
            var srcYEnd   = Math.Min(height, Math.Max(srcYStart + 1, (int)Math.Ceiling((outY + 1) * scale)));

            for (var outX = 0; outX < outWidth; outX++)
            {
                var srcXStart = (int)Math.Floor(outX * scale);
                var srcXEnd   = Math.Min(width, Math.Max(srcXStart + 1, (int)Math.Ceiling((outX + 1) * scale)));

                long sum = 0;
                var sampleCount = 0;
                for (var srcY = srcYStart; srcY < srcYEnd; srcY++)
                {
                    var rowBase = srcY * width;
                    for (var srcX = srcXStart; srcX < srcXEnd; srcX++)
                    {
                        sum += sourcePixels[rowBase + srcX];
                        sampleCount++;
                    }
                }

                // The average is rounded and clamped into the ushort range, and a block with no
                // samples writes 0.
                output[outY * outWidth + outX] = sampleCount == 0
                    ? (ushort)0
                    : (ushort)Math.Clamp((int)Math.Round(sum / (double)sampleCount), 0, ushort.MaxValue);
            }
        }

        return (output, outWidth, outHeight);
    }

    /// <summary>
    /// Holds a frame's downsampled pixels and size, its anchor star (null when no star was
    /// detected) and its star count, used to pick the reference.
    /// </summary>
    private sealed class PreparedFrame
    {
        public required CapturedImageDto Frame { get; init; }
        public required ushort[] PixelData { get; init; }
        public int Width { get; init; }
        public int Height { get; init; }
        public StarInfo? AnchorStar { get; init; }
        public int StarScore { get; init; }
    }

    /// <summary>
    /// Prefers stars with a signal-to-noise ratio above 4 and positive flux, choosing the one
    /// nearest the image center by summed x and y distance, with brighter flux breaking ties. For a
    /// 1024 by 768 image, a star at (520, 380) scores 8 + 4 = 12 from center (512, 384). If no star
    /// passes the filter, the brightest star overall is used.
    /// </summary>
    private static StarInfo? SelectAnchorStar(IReadOnlyList<StarInfo> stars, int width, int height)
    {
        if (stars.Count == 0)
        {
            return null;
        }

        var centerX = width / 2d;
        var centerY = height / 2d;

        return stars
            .Where(star => star.SignalToNoiseRatio > 4 && star.Flux > 0)
            .OrderBy(star => Math.Abs(star.X - centerX) + Math.Abs(star.Y - centerY))
            .ThenByDescending(star => star.Flux)
            .FirstOrDefault()
            ?? stars.OrderByDescending(star => star.Flux).FirstOrDefault();
    }

    /// <summary>
    /// Returns the rounded offset from the current anchor to the reference anchor. For example,
    /// reference (500.4, 300.0) and current (497.8, 302.6) give (3, -3).
    /// </summary>
    private static (int Dx, int Dy) EstimateShift(StarInfo? referenceStar, StarInfo? currentStar)
    {
        if (referenceStar is null || currentStar is null)
        {
            return (0, 0);
        }

        return (
            (int)Math.Round(referenceStar.X - currentStar.X),
            (int)Math.Round(referenceStar.Y - currentStar.Y));
    }

    /// <summary>
    /// Destination pixel (x, y) takes the source pixel at (x - dx, y - dy); pixels that would come
    /// from outside the frame are skipped, so edges near a shift receive fewer samples, which
    /// sampleCounts records for averaging.
    /// </summary>
    private static void AccumulateShiftedFrame(
        double[] accumulator,
        int[] sampleCounts,
        ushort[] frame,
        int width,
        int height,
        int dx,
        int dy)
    {
        for (var y = 0; y < height; y++)
        {
            var sourceY = y - dy;
            if (sourceY < 0 || sourceY >= height)
            {
                continue;
            }

            for (var x = 0; x < width; x++)
            {
                var sourceX = x - dx;
                if (sourceX < 0 || sourceX >= width)
                {
                    continue;
                }

                var destinationIndex = y * width + x;
                var sourceIndex = sourceY * width + sourceX;
                accumulator[destinationIndex] += frame[sourceIndex];
                sampleCounts[destinationIndex]++;
            }
        }
    }

    /// <summary>
    /// Divides each pixel's sum by the number of frames that covered it, for example 3000 over 3
    /// samples gives 1000; pixels no frame covered stay 0.
    /// </summary>
    private static ushort[] BuildCompositeFrame(double[] accumulator, int[] sampleCounts)
    {
        var composite = new ushort[accumulator.Length];
        for (var i = 0; i < accumulator.Length; i++)
        {
            if (sampleCounts[i] <= 0)
            {
                composite[i] = 0;
                continue;
            }

            composite[i] = (ushort)Math.Clamp((int)Math.Round(accumulator[i] / sampleCounts[i]), 0, ushort.MaxValue);
        }

        return composite;
    }
}
