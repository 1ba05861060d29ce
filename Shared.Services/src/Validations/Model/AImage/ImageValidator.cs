/*
 * FluentValidation rules for two image DTOs: each constructor registers a single NotNull rule on
 * its collection, so only a null collection fails, with the given message, while an empty one
 * passes.
 */
using FluentValidation;
using Shared.Model.DTO.AImage;

namespace Shared.Services.Validations.Model.AImage
{
    /// <summary>
    /// Validator for FilterValueSummaryDto
    /// </summary>
    public class FilterValueSummaryValidator : AbstractValidator<FilterValueSummaryDto>
    {
        public FilterValueSummaryValidator()
        {
            RuleFor(x => x.FilterValues)
                .NotNull()
                .WithMessage("Filter values dictionary cannot be null");
        }
    }

    /// <summary>
    /// Validator for UniqueValuesDto
    /// </summary>
    public class UniqueValuesValidator : AbstractValidator<UniqueValuesDto>
    {
        public UniqueValuesValidator()
        {
            // Only nullness is checked; the list's entries are not examined.
            RuleFor(x => x.Values)
                .NotNull()
                .WithMessage("Values list cannot be null");
        }
    }
}
