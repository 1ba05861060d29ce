using System;
using System.Collections.Generic;
using System.Linq;
using Blazor.Services.View.Logic.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.AImage;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.View.Logic;

/// <summary>
/// Service for validating scanned images against scheduled targets and equipment settings
/// </summary>
public class ImageValidationService(ILogger<ImageValidationService> logger) : IImageValidationService
{
    /// <summary>
    /// Validates an image against all available context (target, observatory, equipment)
    /// </summary>
    public ImageValidationResult ValidateImage(
        AstroImageDto image,
        ScheduledTargetDto? scheduledTarget = null,
        ObservatoryDto? observatory = null,
        EquipmentDto? equipment = null,
        ScheduledSessionDto? session = null)
    {
        // Validation only collects warnings; nothing here rejects an image.
        var result = new ImageValidationResult();

        if (image == null)
        {
            result.Warnings.Add("Image is null");
            return result;
        }

        // Validate against target
        if (scheduledTarget != null)
        {
            result.Warnings.AddRange(ValidateAgainstTarget(image, scheduledTarget));
        }
        else if (image.ScheduledTargetId != null && image.ScheduledTargetId != Guid.Empty)
        {
            // A target id that cannot be resolved is reported rather than silently ignored.
            result.Warnings.Add("Target not found in scheduled targets");
        }

        // Validate against observatory
        if (observatory != null)
        {
            result.Warnings.AddRange(ValidateAgainstObservatory(image, observatory));
        }

        // Validate against equipment
        if (equipment != null)
        {
            result.Warnings.AddRange(ValidateAgainstEquipment(image, equipment));
        }

        // Validate filter matches session
        if (session != null && !string.IsNullOrEmpty(image.Filter))
        {
            // Compared case-insensitively against the enum name, as in session matching; no filter
            // on the image means no check.
            if (!image.Filter.Equals(session.Filter.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                result.Warnings.Add($"Filter mismatch: Image={image.Filter}, Session={session.Filter}");
            }
        }

        return result;
    }

    /// <summary>
    /// Validates image target coordinates against scheduled target
    /// </summary>
    public List<string> ValidateAgainstTarget(
        AstroImageDto image,
        ScheduledTargetDto target)
    {
        var warnings = new List<string>();

        if (image.RightAscension.HasValue && image.Declination.HasValue)
        {
            // Differences are plain absolute values, with no wrap-around at 0h/24h or 0°/360°, so
            // targets near the wrap can be flagged even when close.
            var raDiff = Math.Abs(target.RightAscension - image.RightAscension.Value);
            var decDiff = Math.Abs(target.Declination - image.Declination.Value);

            // RA is in hours and Dec in degrees, so the same 1.0 limit spans very different angles
            // on the sky.
            if (raDiff > 1.0 || decDiff > 1.0) // More than 1 hour/degree off
            {
                warnings.Add($"⚠️ Coordinates mismatch: Target RA/Dec ({target.RightAscension:F2}h, {target.Declination:F2}°) vs Image ({image.RightAscension:F2}h, {image.Declination:F2}°)");
            }
        }

        return warnings;
    }

    /// <summary>
    /// Validates image against observatory location
    /// </summary>
    public List<string> ValidateAgainstObservatory(
        AstroImageDto image,
        ObservatoryDto observatory)
    {
        var warnings = new List<string>();

        if (image.SiteLatitude.HasValue && image.SiteLongitude.HasValue)
        {
            var latDiff = Math.Abs(observatory.Latitude - image.SiteLatitude.Value);
            var lonDiff = Math.Abs(observatory.Longitude - image.SiteLongitude.Value);

            // 0.1° of latitude is about 11 km; a 0.1° longitude gap is shorter away from the
            // equator.
            if (latDiff > 0.1 || lonDiff > 0.1) // More than ~11km off
            {
                warnings.Add($"⚠️ Observatory location mismatch: Expected {observatory.Name} ({observatory.Latitude:F2}°, {observatory.Longitude:F2}°) vs Image ({image.SiteLatitude:F2}°, {image.SiteLongitude:F2}°)");
            }
        }

        return warnings;
    }

    /// <summary>
    /// Validates image equipment settings against scheduled equipment
    /// </summary>
    public List<string> ValidateAgainstEquipment(
        AstroImageDto image,
        EquipmentDto equipment)
    {
        var warnings = new List<string>();

        // Validate focal length
        if (equipment.Telescope?.FocalLength > 0)
        {
            if (image.FocalLength.HasValue)
            {
                var focalLengthDiff = Math.Abs(equipment.Telescope.FocalLength - image.FocalLength.Value);
                if (focalLengthDiff > 10) // More than 10mm off
                {
                    warnings.Add($"⚠️ Focal length mismatch: Expected {equipment.Telescope.FocalLength:F0}mm vs Image {image.FocalLength:F0}mm");
                }
            }
        }

        // Validate camera name against the configured camera model/device
        var expectedCamera = equipment.GetDisplayCameraName();
        // Missing names on either side skip the camera check instead of producing a warning.
        if (!string.IsNullOrWhiteSpace(expectedCamera) &&
            !string.IsNullOrWhiteSpace(image.Camera))
        {
            if (!AreCameraNamesMatching(expectedCamera, image.Camera))
            {
                warnings.Add($"⚠️ Camera mismatch: Expected {expectedCamera} vs Image {image.Camera}");
            }
        }

        return warnings;
    }

    /// <summary>
    /// Checks if a capture would be a duplicate
    /// </summary>
    public bool IsDuplicate(
        AstroImageDto image,
        IEnumerable<AstroImageDto> existingImages)
    {
        // Duplicates are judged by target and capture time within one second; filter and file name
        // are not compared.
        var duplicate = existingImages.FirstOrDefault(img =>
            img.ScheduledTargetId == image.ScheduledTargetId &&
            Math.Abs((img.CaptureDate - image.CaptureDate).TotalSeconds) < 1.0
        );

        if (duplicate != null)
        {
            logger.LogWarning("Duplicate image found: {FileName} already exists for target {TargetId} at {CaptureDate}",
                image.FileName, image.ScheduledTargetId, image.CaptureDate);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Normalizes camera names by removing common serial number patterns and extra spaces
    /// </summary>
    private string NormalizeCameraName(string? cameraName)
    {
        if (string.IsNullOrWhiteSpace(cameraName))
            return string.Empty;

        // Remove spaces and convert to uppercase for comparison
        var normalized = cameraName.Replace(" ", "").ToUpperInvariant();

        // Remove common serial number patterns: -ABC123DEF456 or similar alphanumeric at the end
        // This handles cases like "ZWO ASI183MC Pro-ABCD12345678" -> "ZWOASI183MCPRO"
        var lastDashIndex = normalized.LastIndexOf('-');
        // A dash at index 0 is not treated as a serial separator.
        if (lastDashIndex > 0)
        {
            // Only text after the last dash is considered, and only if longer than 8 letters or
            // digits; e.g. "ASI183-ABCD12345678" becomes "ASI183".
            var possibleSerial = normalized.Substring(lastDashIndex + 1);
            // If it looks like a serial number (alphanumeric and long), remove it
            if (possibleSerial.Length > 8 && possibleSerial.All(c => char.IsLetterOrDigit(c)))
            {
                normalized = normalized.Substring(0, lastDashIndex);
            }
        }

        return normalized;
    }

    /// <summary>
    /// Checks if camera names match, accounting for serial numbers and different formats
    /// </summary>
    private bool AreCameraNamesMatching(string expectedCamera, string imageCamera)
    {
        // Both names go through the same normalisation so spacing, case and serial suffixes do not
        // matter.
        var normalized1 = NormalizeCameraName(expectedCamera);
        var normalized2 = NormalizeCameraName(imageCamera);

        // Compare normalized names (typically just "ZWOASI183MCPRO")
        return normalized1.Equals(normalized2, StringComparison.OrdinalIgnoreCase) ||
               normalized1.Contains(normalized2, StringComparison.OrdinalIgnoreCase) ||
               normalized2.Contains(normalized1, StringComparison.OrdinalIgnoreCase);
    }
}
