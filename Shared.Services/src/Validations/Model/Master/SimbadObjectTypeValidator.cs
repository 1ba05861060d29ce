/*
 * Declares the FluentValidation rules for a SIMBAD object-type DTO. Type code, label and base type
 * are required and length-limited, and the base type must also be accepted by DSOBaseType.IsValid.
 * Description, comment and path are optional and are length-checked only when non-empty.
 */
using FluentValidation;
using Shared.Model.DTO.Master;

namespace Shared.Services.Validations.Model.Master
{
    public class SimbadObjectTypeValidator : AbstractValidator<SimbadObjectTypeDto>
    {
        public SimbadObjectTypeValidator()
        {
            RuleFor(x => x.OType)
                .NotEmpty().WithMessage("Object type is required")
                .MaximumLength(50).WithMessage("Object type cannot exceed 50 characters");

            RuleFor(x => x.Label)
                .NotEmpty().WithMessage("Label is required")
                .MaximumLength(100).WithMessage("Label cannot exceed 100 characters");

            // Must passes the BaseType value to BeValidBaseType, and what counts as a predefined
            // type is decided entirely by DSOBaseType.IsValid.
            RuleFor(x => x.BaseType)
                .NotEmpty().WithMessage("Base type is required")
                .MaximumLength(100).WithMessage("Base type cannot exceed 100 characters")
                .Must(BeValidBaseType).WithMessage("Base type must be one of the predefined types");

            // Null or empty descriptions pass untouched; the same guard pattern applies to Comment
            // and Path below.
            When(x => !string.IsNullOrEmpty(x.Description), () =>
            {
                RuleFor(x => x.Description)
                    .MaximumLength(500).WithMessage("Description cannot exceed 500 characters");
            });

            When(x => !string.IsNullOrEmpty(x.Comment), () =>
            {
                RuleFor(x => x.Comment)
                    .MaximumLength(1000).WithMessage("Comment cannot exceed 1000 characters");
            });

            When(x => !string.IsNullOrEmpty(x.Path), () =>
            {
                RuleFor(x => x.Path)
                    .MaximumLength(200).WithMessage("Path cannot exceed 200 characters");
            });
        }

        /// <summary>
        /// Receives only the property value, not the whole DTO, so the check cannot depend on other
        /// fields.
        /// </summary>
        private bool BeValidBaseType(string baseType)
        {
            return Shared.Model.DTO.Master.DSOBaseType.IsValid(baseType);
        }
    }
}
