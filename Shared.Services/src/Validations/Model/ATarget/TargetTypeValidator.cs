/*
 * FluentValidation rules for a target type: the Id must be non-empty, and the Name must be
 * non-empty and no longer than 50 characters.
 */
using FluentValidation;
using Shared.Model.DTO.ATarget;

namespace Shared.Services.Validations.Model.ATarget
{
    public class TargetTypeValidator : AbstractValidator<TargetTypeDto>
    {
        public TargetTypeValidator()
        {
            RuleFor(x => x.Id)
                .NotEmpty().WithMessage("Target type ID is required");

            RuleFor(x => x.Name)
                .NotEmpty().WithMessage("Target type name is required")
                .MaximumLength(50).WithMessage("Target type name cannot exceed 50 characters");
        }
    }
}
