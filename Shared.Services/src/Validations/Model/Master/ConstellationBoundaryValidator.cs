/*
 * Declares the FluentValidation rules for a constellation boundary DTO; running it returns any
 * failures carrying the messages set here. Name and abbreviation must be non-empty and
 * length-limited. Right ascension limits are degrees within 0–360 and declination limits lie
 * within −90 to 90. Each maximum must be no smaller than its matching minimum.
 */
using FluentValidation;
using Shared.Model.DTO.Master;

namespace Shared.Services.Validations.Model.Master
{
    public class ConstellationBoundaryValidator : AbstractValidator<ConstellationBoundaryDto>
    {
        public ConstellationBoundaryValidator()
        {
            RuleFor(x => x.Abbreviation)
                .NotEmpty().WithMessage("Constellation abbreviation is required")
                .MaximumLength(10).WithMessage("Constellation abbreviation cannot exceed 10 characters");

            RuleFor(x => x.Name)
                .NotEmpty().WithMessage("Constellation name is required")
                .MaximumLength(50).WithMessage("Constellation name cannot exceed 50 characters");

            RuleFor(x => x.MinRightAscension)
                .InclusiveBetween(0, 360).WithMessage("Minimum right ascension must be between 0 and 360 degrees");

            // The comparison reads MinRightAscension from the same instance, so a box that crosses
            // 0°, such as Min 350 and Max 10, fails this rule even though both values are within
            // range.
            RuleFor(x => x.MaxRightAscension)
                .InclusiveBetween(0, 360).WithMessage("Maximum right ascension must be between 0 and 360 degrees")
                .GreaterThanOrEqualTo(x => x.MinRightAscension).WithMessage("Maximum right ascension must be greater than or equal to minimum right ascension");

            RuleFor(x => x.MinDeclination)
                .InclusiveBetween(-90, 90).WithMessage("Minimum declination must be between -90 and 90 degrees");

            // As with right ascension, equal minimum and maximum values pass, so a zero-height
            // band is accepted.
            RuleFor(x => x.MaxDeclination)
                .InclusiveBetween(-90, 90).WithMessage("Maximum declination must be between -90 and 90 degrees")
                .GreaterThanOrEqualTo(x => x.MinDeclination).WithMessage("Maximum declination must be greater than or equal to minimum declination");
        }
    }
}
