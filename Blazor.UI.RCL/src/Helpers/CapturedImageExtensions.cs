/*
 * Maps captured-image records to rows of the image-history grid. The list method runs the
 * single-image mapping over each element in input order and collects the rows. The mapping copies
 * fields across one to one, except for a fallback on the filter name and int casts of offset,
 * focuser position and image size.
 */
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Helpers
{
    /// <summary>
    /// Turns a target's captured images into the rows the image-history grid shows.
    /// </summary>
    public static class CapturedImageExtensions
    {
        /// <summary>
        /// Select is lazy, but ToList runs it at once. The result is a new list with one row per
        /// input image, in the same order. An empty input gives an empty list, and a null input
        /// throws ArgumentNullException from Select.
        /// </summary>
        public static List<ImageHistoryItemDto> ToImageHistoryItems(this IEnumerable<CapturedImageDto> images)
            => images.Select(ToImageHistoryItem).ToList();

        /// <summary>
        /// Filter uses FilterName and falls back to Filter only when FilterName is null; an empty
        /// FilterName is kept. A null FocuserPosition becomes 0 before the cast, so the row cannot
        /// tell a missing position from position 0.
        /// </summary>
        public static ImageHistoryItemDto ToImageHistoryItem(this CapturedImageDto image)
            => new ImageHistoryItemDto
            {
                Id = image.Id,
                FileName = image.FileName,
                CapturedAt = image.CapturedAt,
                Filter = image.FilterName ?? image.Filter,
                ExposureTime = image.ExposureTimeSeconds,
                HFR = image.HfdPixels,
                DetectedStars = image.StarCount,
                GradeScore = image.GradeScore,
                GradeBand = image.GradeBand,
                Gain = image.Gain,
                Offset = (int)image.Offset,
                CameraTemp = image.CameraTemperature,
                Median = image.MedianAdu,
                GuidingRmsTotal = image.GuidingRmsArcsec,
                GuidingRmsRA = image.GuidingRmsRa,
                GuidingRmsDec = image.GuidingRmsDec,
                FocuserPosition = (int)(image.FocuserPosition ?? 0),
                Altitude = image.AltitudeDegrees,
                Azimuth = image.AzimuthDegrees,
                RightAscension = image.RightAscension,
                Declination = image.Declination,
                FocalLength = image.FocalLength,
                PixelScale = image.PixelScale,
                ImageWidth = (int)image.ImageWidth,
                ImageHeight = (int)image.ImageHeight,
                TargetName = image.TargetName,
                PanelNumber = image.PanelNumber,
                CameraName = image.CameraName,
                TelescopeName = image.TelescopeName,
                ThumbnailBase64 = image.ThumbnailBase64,
                MicroThumbnailBase64 = image.MicroThumbnailBase64,
                WeatherTemperature = image.WeatherTemperature,
                IsAccepted = image.IsAccepted,
                IsCloudAvailable = image.IsCloudAvailable
            };
    }
}
