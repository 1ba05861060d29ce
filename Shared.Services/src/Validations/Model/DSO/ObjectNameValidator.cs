/*
 * FluentValidation rules for one name of a deep-sky object, applied to each entry of
 * DeepSkyObjectDto.Names. Name and the owning object ID are required, and priority may be zero but
 * not negative.
 */
using FluentValidation;
using Shared.Model.DTO.DSO;

namespace Shared.Services.Validations.Model.DSO
{
    public class ObjectNameValidator : AbstractValidator<ObjectNameDto>
    {
        public ObjectNameValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty().WithMessage("Object name is required")
                .MaximumLength(200).WithMessage("Object name cannot exceed 200 characters");

            RuleFor(x => x.Priority)
                .GreaterThanOrEqualTo(0).WithMessage("Priority must be a non-negative number");

            RuleFor(x => x.DeepSkyObjectId)
                .NotEmpty().WithMessage("Deep sky object ID is required");

            // The catalog name is length-checked only when it is non-empty, so a null or empty
            // catalog passes.
            When(x => !string.IsNullOrEmpty(x.Catalog), () =>
            {
                RuleFor(x => x.Catalog)
                    .MaximumLength(50).WithMessage("Catalog name cannot exceed 50 characters");
            });
        }
    }
}
