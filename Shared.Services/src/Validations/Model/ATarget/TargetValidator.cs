/*
 * Validates a target with FluentValidation. Name and user ID are required, and both coordinates
 * are range-checked. Description, Type and WorkingDirectory are checked only when present, and the
 * last two are passed to their own validators.
 */
using FluentValidation;
using Shared.Model.DTO.ATarget;

namespace Shared.Services.Validations.Model.ATarget
{
    public class TargetValidator : AbstractValidator<TargetDto>
    {
        public TargetValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty().WithMessage("Target name is required")
                .MaximumLength(100).WithMessage("Target name cannot exceed 100 characters");

            RuleFor(x => x.UserId)
                .NotEmpty().WithMessage("User ID is required");

            // Right ascension is bounded in hours here, 0 to 24 inclusive. The deep-sky object
            // validator bounds its right ascension in degrees (0 to 360).
            RuleFor(x => x.RightAscension)
                .InclusiveBetween(0, 24).WithMessage("Right Ascension must be between 0 and 24 hours");

            RuleFor(x => x.Declination)
                .InclusiveBetween(-90, 90).WithMessage("Declination must be between -90 and 90 degrees");

            When(x => !string.IsNullOrEmpty(x.Description), () =>
            {
                RuleFor(x => x.Description)
                    .MaximumLength(500).WithMessage("Description cannot exceed 500 characters");
            });

            // Validate Type if not null
            When(x => x.Type != null, () =>
            {
                // The nested validator's rules, such as the 50-character name limit, are applied
                // only when Type is non-null. A null Type passes.
                RuleFor(x => x.Type)
                    .SetValidator(new TargetTypeValidator());
            });

            When(x => x.WorkingDirectory != null, () =>
            {
                RuleFor(x => x.WorkingDirectory)
                    .SetValidator(new Settings.WorkingDirectoryValidator());
            });
        }
    }
}
