/*
 * Validates a deep-sky object with FluentValidation. Identifier and coordinates are always
 * checked, with right ascension in degrees. Each optional text or numeric field is checked only
 * when it has a value. Every entry of Names is handed to ObjectNameValidator.
 */
using FluentValidation;
using Shared.Model.DTO.DSO;

namespace Shared.Services.Validations.Model.DSO
{
    public class DeepSkyObjectValidator : AbstractValidator<DeepSkyObjectDto>
    {
        public DeepSkyObjectValidator()
        {
            RuleFor(x => x.Identifier)
                .NotEmpty().WithMessage("Object identifier is required")
                .MaximumLength(100).WithMessage("Identifier cannot exceed 100 characters");

            RuleFor(x => x.RightAscension)
                .InclusiveBetween(0, 360).WithMessage("Right ascension must be between 0 and 360 degrees");

            RuleFor(x => x.Declination)
                .InclusiveBetween(-90, 90).WithMessage("Declination must be between -90 and 90 degrees");

            When(x => !string.IsNullOrEmpty(x.Constellation), () =>
            {
                // A four-letter value such as "Ursa" fails both rules and reports both messages
                // unless the cascade mode is set to stop. "UM" fails only the pattern, which needs
                // exactly three ASCII letters.
                RuleFor(x => x.Constellation)
                    .MaximumLength(3).WithMessage("Constellation code should be 3 characters")
                    .Matches("^[A-Za-z]{3}$").WithMessage("Constellation should be a 3-letter code");
            });

            When(x => x.MagnitudeV.HasValue, () =>
            {
                // A null magnitude skips this rule. The bounds are inclusive, so -30 and 30 both
                // pass.
                RuleFor(x => x.MagnitudeV)
                    .InclusiveBetween(-30, 30).WithMessage("Visual magnitude must be between -30 and 30");
            });

            When(x => x.MagnitudeP.HasValue, () =>
            {
                RuleFor(x => x.MagnitudeP)
                    .InclusiveBetween(-30, 30).WithMessage("Photographic magnitude must be between -30 and 30");
            });

            When(x => x.SizeMaxArcmin.HasValue, () =>
            {
                // GreaterThan(0) rejects 0, so a size that is present must be strictly positive.
                // Maximum and minimum sizes are not compared with each other.
                RuleFor(x => x.SizeMaxArcmin)
                    .GreaterThan(0).WithMessage("Maximum size must be greater than 0 arcminutes");
            });

            When(x => x.SizeMinArcmin.HasValue, () =>
            {
                RuleFor(x => x.SizeMinArcmin)
                    .GreaterThan(0).WithMessage("Minimum size must be greater than 0 arcminutes");
            });

            When(x => !string.IsNullOrEmpty(x.Notes), () =>
            {
                RuleFor(x => x.Notes)
                    .MaximumLength(2000).WithMessage("Notes cannot exceed 2000 characters");
            });

            When(x => !string.IsNullOrEmpty(x.MorphType), () =>
            {
                RuleFor(x => x.MorphType)
                    .MaximumLength(50).WithMessage("Morphological type cannot exceed 50 characters");
            });

            RuleFor(x => x.Names)
                .NotNull().WithMessage("Object names collection cannot be null");

            // A null Names collection is reported by the rule above and yields no per-entry errors
            // here.
            RuleForEach(x => x.Names)
                .SetValidator(new ObjectNameValidator());
        }
    }
}
