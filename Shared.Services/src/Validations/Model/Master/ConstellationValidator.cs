/*
 * Declares the FluentValidation rules for a constellation DTO. Name, abbreviation and genitive
 * form are required and length-limited, and the family is optional. The rules also cover the
 * centre position, area and main-star count. Unlike the boundary rules, right ascension here is
 * measured in hours, not degrees.
 */
using FluentValidation;
using Shared.Model.DTO.Master;

namespace Shared.Services.Validations.Model.Master
{
    public class ConstellationValidator : AbstractValidator<ConstellationDto>
    {
        public ConstellationValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty().WithMessage("Constellation name is required")
                .MaximumLength(20).WithMessage("Constellation name cannot exceed 20 characters");

            // The regex demands exactly three ASCII letters, so "Or" or "Or1" fail it, while a
            // four-letter value breaks both the length rule and the regex.
            RuleFor(x => x.Abbreviation)
                .NotEmpty().WithMessage("Constellation abbreviation is required")
                .MaximumLength(3).WithMessage("Constellation abbreviation cannot exceed 3 characters")
                .Matches(@"^[A-Za-z]{3}$").WithMessage("Constellation abbreviation must be exactly 3 letters");

            RuleFor(x => x.GenitiveForm)
                .NotEmpty().WithMessage("Genitive form is required")
                .MaximumLength(20).WithMessage("Genitive form cannot exceed 20 characters");

            // Family is optional: a null or empty value skips the length check entirely.
            When(x => !string.IsNullOrEmpty(x.Family), () =>
            {
                RuleFor(x => x.Family)
                    .MaximumLength(20).WithMessage("Family cannot exceed 20 characters");
            });

            RuleFor(x => x.RightAscension)
                .InclusiveBetween(0, 24).WithMessage("Right ascension must be between 0 and 24 hours");

            RuleFor(x => x.Declination)
                .InclusiveBetween(-90, 90).WithMessage("Declination must be between -90 and 90 degrees");

            // Zero is rejected here, whereas MainStars below accepts zero.
            RuleFor(x => x.Area)
                .GreaterThan(0).WithMessage("Area must be greater than 0 square degrees");

            RuleFor(x => x.MainStars)
                .GreaterThanOrEqualTo(0).WithMessage("Main stars count must be non-negative");
        }
    }
}
