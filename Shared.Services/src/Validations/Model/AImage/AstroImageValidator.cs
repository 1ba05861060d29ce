/*
 * Declares the acceptance rules for an astro image record with FluentValidation: the constructor
 * registers the rules once, and each validation run checks one AstroImageDto against them, giving
 * one message per failed check. Core file and capture fields are checked on every run. The
 * optional metadata, sensor and quality fields are checked only when they carry a value.
 */
using FluentValidation;
using Shared.Model.DTO;
using Shared.Model.DTO.AImage;

namespace Shared.Services.Validations.Model.AImage;

/// <summary>
/// Validator for AstroImageDto objects
/// </summary>
public class AstroImageValidator : AbstractValidator<AstroImageDto>
{
    public AstroImageValidator()
    {
        // Required fields
        RuleFor(x => x.UserId)
            .NotEmpty().WithMessage("User ID is required");

        RuleFor(x => x.ScheduledTargetId)
            .NotEmpty().WithMessage("Scheduled Target ID is required");

        // Both checks on this rule run by default, but an empty name fails only NotEmpty;
        // MaximumLength is inclusive, so 255 characters pass and 256 fail.
        RuleFor(x => x.FileName)
            .NotEmpty().WithMessage("File name is required")
            .MaximumLength(255).WithMessage("File name cannot exceed 255 characters");

        RuleFor(x => x.FilePath)
            .NotEmpty().WithMessage("File path is required")
            .MaximumLength(500).WithMessage("File path cannot exceed 500 characters");

        // The size must be strictly positive, so a zero-byte file fails, as does a negative size.
        RuleFor(x => x.FileSize)
            .GreaterThan(0).WithMessage("File size must be greater than 0");

        RuleFor(x => x.CaptureDate)
            .NotEmpty().WithMessage("Capture date is required");

        // A zero exposure fails along with negative ones; any positive duration passes.
        RuleFor(x => x.ExposureTime)
            .GreaterThan(0).WithMessage("Exposure time must be greater than 0");

        RuleFor(x => x.Checksum)
            .NotEmpty().WithMessage("Checksum is required")
            .MaximumLength(64).WithMessage("Checksum cannot exceed 64 characters");

        // Optional validations
        When(x => x.SensorTemperature.HasValue, () =>
        {
            // The enclosing When skips this rule when the temperature is null; a present value
            // passes from -100 to 100 inclusive, so -100 passes and -100.5 fails.
            RuleFor(x => x.SensorTemperature)
                .InclusiveBetween(-100, 100).WithMessage("Sensor temperature must be between -100 and 100 degrees");
        });

        // Each string metadata field follows this pattern: a null or empty value leaves the field
        // unchecked, otherwise only its length is capped and its content is not inspected.
        When(x => !string.IsNullOrEmpty(x.Filter), () =>
        {
            RuleFor(x => x.Filter)
                .MaximumLength(50).WithMessage("Filter cannot exceed 50 characters");
        });

        When(x => !string.IsNullOrEmpty(x.ReadoutMode), () =>
        {
            RuleFor(x => x.ReadoutMode)
                .MaximumLength(50).WithMessage("Readout mode cannot exceed 50 characters");
        });

        When(x => !string.IsNullOrEmpty(x.Instrument), () =>
        {
            RuleFor(x => x.Instrument)
                .MaximumLength(100).WithMessage("Instrument cannot exceed 100 characters");
        });

        When(x => !string.IsNullOrEmpty(x.Observer), () =>
        {
            RuleFor(x => x.Observer)
                .MaximumLength(100).WithMessage("Observer cannot exceed 100 characters");
        });

        When(x => !string.IsNullOrEmpty(x.Telescope), () =>
        {
            RuleFor(x => x.Telescope)
                .MaximumLength(100).WithMessage("Telescope cannot exceed 100 characters");
        });

        When(x => !string.IsNullOrEmpty(x.Camera), () =>
        {
            RuleFor(x => x.Camera)
                .MaximumLength(100).WithMessage("Camera cannot exceed 100 characters");
        });

        When(x => !string.IsNullOrEmpty(x.ObjectName), () =>
        {
            RuleFor(x => x.ObjectName)
                .MaximumLength(100).WithMessage("Object name cannot exceed 100 characters");
        });

        When(x => !string.IsNullOrEmpty(x.Notes), () =>
        {
            RuleFor(x => x.Notes)
                .MaximumLength(1000).WithMessage("Notes cannot exceed 1000 characters");
        });

        When(x => x.StarCount.HasValue, () =>
        {
            // Zero stars is accepted, unlike the FWHM rule below, which needs a value above zero.
            RuleFor(x => x.StarCount)
                .GreaterThanOrEqualTo(0).WithMessage("Star count must be non-negative");
        });

        When(x => x.AverageFwhm.HasValue, () =>
        {
            RuleFor(x => x.AverageFwhm)
                .GreaterThan(0).WithMessage("Average FWHM must be greater than 0");
        });

        When(x => x.AverageEccentricity.HasValue, () =>
        {
            // Both ends of the range count as valid, so 0 and 1 pass while 1.01 fails.
            RuleFor(x => x.AverageEccentricity)
                .InclusiveBetween(0, 1).WithMessage("Average eccentricity must be between 0 and 1");
        });

        // Background, noise and signal to noise values only need to be non-negative, so a present
        // zero passes.
        When(x => x.BackgroundLevel.HasValue, () =>
        {
            RuleFor(x => x.BackgroundLevel)
                .GreaterThanOrEqualTo(0).WithMessage("Background level must be non-negative");
        });

        When(x => x.NoiseLevel.HasValue, () =>
        {
            RuleFor(x => x.NoiseLevel)
                .GreaterThanOrEqualTo(0).WithMessage("Noise level must be non-negative");
        });

        When(x => x.SignalToNoiseRatio.HasValue, () =>
        {
            RuleFor(x => x.SignalToNoiseRatio)
                .GreaterThanOrEqualTo(0).WithMessage("Signal to noise ratio must be non-negative");
        });
    }
}
