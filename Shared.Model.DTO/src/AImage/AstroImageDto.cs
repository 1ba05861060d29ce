/*
 * Describes one captured astronomy image: file identity, capture settings, sky position,
 * equipment, optional links to scheduled work, and image analysis metrics. Validation attributes
 * set required fields and maximum string lengths. Two read-only properties build display text from
 * the stored values, so they are computed on each read and never set. FormatFileSize is the only
 * logic and is used only by FileSizeDisplay.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Model.DTO.AImage;

public class AstroImageDto
{
    public Guid Id { get; set; }
    
    public Guid UserId { get; set; }

    public Guid? ScheduledTargetId { get; set; } // Optional reference to ScheduledTargetItem

    public Guid? ScheduledSessionId { get; set; } // Optional reference to ScheduledSession
    
    [Required]
    [MaxLength(255)]
    public string FileName { get; set; } = string.Empty;
    
    [Required]
    public string FilePath { get; set; } = string.Empty;
    
    [Required]
    public long FileSize { get; set; }
    
    [Required]
    public DateTime CaptureDate { get; set; }
    
    public float? SensorTemperature { get; set; }
    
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
    
    public bool IsCalibrationFrame { get; set; }
    
    [Required]
    [MaxLength(64)]
    public string Checksum { get; set; } = string.Empty;
    
    [MaxLength(1000)]
    public string? Notes { get; set; }
    
    public DateTime ImportDate { get; set; }

    public bool IsCloudAvailable { get; set; }


    /// <summary>
    /// Only a null ObjectName becomes "Unnamed"; an empty string is kept, which gives a name part
    /// that is empty before the " - " separator.
    /// </summary>
    public string DisplayName => $"{ObjectName ?? "Unnamed"} - {CaptureDate:yyyy-MM-dd HH:mm}";
    public string FileSizeDisplay => FormatFileSize(FileSize);
    
    // Image analysis metrics
    public double? MeanValue { get; set; }
    public double? MedianValue { get; set; }
    public int? StarCount { get; set; }
    public double? AverageFwhm { get; set; }
    public double? AverageEccentricity { get; set; }
    public double? BackgroundLevel { get; set; }
    public double? NoiseLevel { get; set; }
    public double? SignalToNoiseRatio { get; set; }
    public DateTime? LastAnalyzedDate { get; set; }

    public string? AdditionalFitsHeaders { get; set; }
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

    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or the largest suffix is reached, then
    /// prints up to two decimals. For example, 1536 gives 1.5 after one division, so the result is
    /// "1.5 KB". 500 skips the loop and gives "500 B". Values past the TB range stay in TB, and
    /// zero or negative input skips the loop and is printed with "B". The interpolation uses the
    /// current culture, so the decimal separator can vary.
    /// </summary>
    private static string FormatFileSize(long bytes)
    {
        string[] suffixes = { "B", "KB", "MB", "GB", "TB" };
        double size = bytes;
        int counter = 0;
        // The bound on counter keeps the index within the five suffixes, so very large sizes
        // cannot run past the array.
        while (size >= 1024 && counter < suffixes.Length - 1)
        {
            counter++;
            size /= 1024;
        }
        return $"{size:0.##} {suffixes[counter]}";
    }
}
