/*
 * Carries one calibration library entry. It holds identifiers linking the entry to an image
 * record, a storage object and, optionally, equipment. It also holds the frame's capture metadata,
 * an optional validity window, and details of the stored object.
 */
namespace Shared.Model.DTO.CloudStorage
{
    public class CalibrationLibraryAssetDto
    {
        public Guid Id { get; set; }
        public Guid AstroImageId { get; set; }
        public Guid StorageObjectId { get; set; }
        /// <summary>
        /// Nullable, so an asset can exist with no equipment link.
        /// </summary>
        public Guid? EquipmentId { get; set; }

        public string DisplayName { get; set; } = string.Empty;
        public CloudCaptureFrameTypeDto FrameType { get; set; }
        public bool IsMaster { get; set; }
        public bool IsEnabled { get; set; }

        /// <summary>
        /// These strings have no defaults and stay null until set, unlike DisplayName, which starts
        /// empty.
        /// </summary>
        public string FilterName { get; set; }
        public string CameraName { get; set; }
        public string TelescopeName { get; set; }
        public double? ExposureTimeSeconds { get; set; }
        public int? Gain { get; set; }
        public int? Offset { get; set; }
        public int? Binning { get; set; }
        public double? SensorTemperature { get; set; }
        public int? ImageWidth { get; set; }
        public int? ImageHeight { get; set; }
        public int? BitDepth { get; set; }

        /// <summary>
        /// Both ends of the window are nullable, and the DTO itself does not check that
        /// EffectiveFromUtc comes before EffectiveToUtc.
        /// </summary>
        public DateTime? EffectiveFromUtc { get; set; }
        public DateTime? EffectiveToUtc { get; set; }
        public string Notes { get; set; }

        public long ByteSize { get; set; }
        public string ContentType { get; set; }
        public string ObjectKey { get; set; }
        public int MatchUsageCount { get; set; }

        public DateTime CreatedUtc { get; set; }
        public DateTime? UpdatedUtc { get; set; }
    }
}
