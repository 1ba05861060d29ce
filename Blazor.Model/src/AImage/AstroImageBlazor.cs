/*
 * Holds one captured image's file details, capture settings, instrument names, analysis statistics
 * and site and optics details for the Blazor client, with data-annotation limits on string lengths
 * and required fields. Both date properties send every assignment through a setter that stores
 * UTC, so stored dates compare consistently whatever DateTimeKind the caller used.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Blazor.Model.AImage
{
    // Model specific to the Blazor client side
    public class AstroImageBlazor
    {


        public Guid Id { get; set; }
        public Guid UserId { get; set; }


        public Guid ScheduledTargetId { get; set; } // FK to ClientScheduledTarget (parent)


        // File Information
        [Required]
        [MaxLength(255)]
        public string FileName { get; set; } = string.Empty;

        [Required]
        public string FilePath { get; set; } = string.Empty;

        [Required]
        public long FileSize { get; set; }

        /// <summary>
        /// Backing field for CaptureDate; it holds default(DateTime) with Kind Unspecified until
        /// the setter first runs.
        /// </summary>
        private DateTime _captureDate;

        [Required]
        public DateTime CaptureDate
        {
            get => _captureDate;
            // Unspecified values are relabelled as UTC without moving the clock time, while Local
            // values are converted; an Unspecified 22:00 stays 22:00 UTC, but a Local 22:00 at
            // UTC+2 becomes 20:00 UTC.
            set => _captureDate = value.Kind == DateTimeKind.Unspecified ?
                DateTime.SpecifyKind(value, DateTimeKind.Utc) : value.ToUniversalTime();
        }

        public float? SensorTemperature { get; set; }

        // Imaging Parameters
        [MaxLength(50)]
        public string? Filter { get; set; }

        public float Gain { get; set; }

        public int Offset { get; set; }

        [MaxLength(50)]
        public string? ReadoutMode { get; set; }

        [Required]
        public float ExposureTime { get; set; }

        public float PositionAngle { get; set; }

        public double? RightAscension { get; set; }

        public double? Declination { get; set; }

        // Instrument Information
        [MaxLength(100)]
        public string? Instrument { get; set; }
        [MaxLength(100)]
        public string? Observer { get; set; }
        [MaxLength(100)]
        public string? Telescope { get; set; }
        [MaxLength(100)]
        public string? Camera { get; set; }
        [MaxLength(100)]
        public string? ObjectName { get; set; }

        // Calibration Information
        public bool IsCalibrationFrame { get; set; }


        // Metadata
        [MaxLength(64)]
        [Required]
        public String Checksum { get; set; } = string.Empty;

        [MaxLength(1000)]
        public string? Notes { get; set; }

        /// <summary>
        /// Set to the UTC construction time, so an instance that never has its import date assigned
        /// still carries one.
        /// </summary>
        private DateTime _importDate = DateTime.UtcNow;

      

        public DateTime ImportDate
        {
            get => _importDate;
            // Same rule as CaptureDate: Unspecified is taken as UTC and Local is converted.
            set => _importDate = value.Kind == DateTimeKind.Unspecified ?
                DateTime.SpecifyKind(value, DateTimeKind.Utc) : value.ToUniversalTime();
        }

        // Analysis results
        public double? MeanValue { get; set; }
        public double? MedianValue { get; set; }
        public int? StarCount { get; set; }
        public double? AverageFwhm { get; set; }
        public double? AverageEccentricity { get; set; }
        public double? BackgroundLevel { get; set; }
        public double? NoiseLevel { get; set; }
        public double? SignalToNoiseRatio { get; set; }
        /// <summary>
        /// Unlike CaptureDate and ImportDate, this date keeps whatever Kind the caller supplies.
        /// </summary>
        public DateTime? LastAnalyzedDate { get; set; }

        /// <summary>
        /// Holds raw JSON text; the Column attribute asks the database mapping for a jsonb column
        /// instead of plain text.
        /// </summary>
        [Column(TypeName = "jsonb")]
        public string? AdditionalFitsHeaders { get; set; }

        // Image details
        public double? SiteLatitude { get; set; }
        public double? SiteLongitude { get; set; }
        public double? FocalLength { get; set; }
        public double? Aperture { get; set; }
        public string? Mount { get; set; }
        public double? Equinox { get; set; }
        public double? PixelScaleX { get; set; }
        public double? PixelScaleY { get; set; }
        public double? RotationAngle { get; set; }
        public float? SetTemperature { get; set; }
        public int? FocusPosition { get; set; }
        public string? SoftwareCreator { get; set; }
    }
}
