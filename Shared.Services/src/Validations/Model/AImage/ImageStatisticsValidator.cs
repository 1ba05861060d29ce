/*
 * Checks an image statistics summary with FluentValidation, requiring each count, average, total
 * and byte figure to be zero or more.
 */
using FluentValidation;
using Shared.Model.DTO;
using Shared.Model.DTO.AImage;

namespace Shared.Services.Validations.Model.AImage;

/// <summary>
/// Validator for ImageStatisticsDto objects
/// </summary>
public class ImageStatisticsValidator : AbstractValidator<ImageStatisticsDto>
{
    public ImageStatisticsValidator()
    {
        // Zero passes throughout, so a summary built over no images, with every field at zero, is
        // valid.
        RuleFor(x => x.TotalImages)
            .GreaterThanOrEqualTo(0).WithMessage("Total images count must be non-negative");

        // Each field is checked on its own and no rule compares fields, so a distinct-target count
        // above the total image count is not rejected.
        RuleFor(x => x.DistinctTargets)
            .GreaterThanOrEqualTo(0).WithMessage("Distinct targets count must be non-negative");

        RuleFor(x => x.DistinctFilters)
            .GreaterThanOrEqualTo(0).WithMessage("Distinct filters count must be non-negative");

        RuleFor(x => x.DistinctInstruments)
            .GreaterThanOrEqualTo(0).WithMessage("Distinct instruments count must be non-negative");

        RuleFor(x => x.DistinctCameras)
            .GreaterThanOrEqualTo(0).WithMessage("Distinct cameras count must be non-negative");

        RuleFor(x => x.DistinctTelescopes)
            .GreaterThanOrEqualTo(0).WithMessage("Distinct telescopes count must be non-negative");

        RuleFor(x => x.DistinctObservers)
            .GreaterThanOrEqualTo(0).WithMessage("Distinct observers count must be non-negative");

        RuleFor(x => x.AverageExposureTime)
            .GreaterThanOrEqualTo(0).WithMessage("Average exposure time must be non-negative");

        RuleFor(x => x.TotalExposureHours)
            .GreaterThanOrEqualTo(0).WithMessage("Total exposure hours must be non-negative");

        // Storage bytes have the same floor of zero and no upper bound, so any non-negative total
        // passes.
        RuleFor(x => x.TotalStorageBytes)
            .GreaterThanOrEqualTo(0).WithMessage("Total storage bytes must be non-negative");
    }
}
