/*
 * Validates a filter exposure summary with a single FluentValidation rule: only a null
 * FilterExposures dictionary fails, so an empty one passes and its entries are not inspected.
 */
using FluentValidation;
using Shared.Model.DTO;
using Shared.Model.DTO.AImage;

namespace Shared.Services.Validations.Model.AImage;

/// <summary>
/// Validator for FilterExposureSummaryDto objects
/// </summary>
public class FilterExposureSummaryValidator : AbstractValidator<FilterExposureSummaryDto>
{
    public FilterExposureSummaryValidator()
    {
        RuleFor(x => x.FilterExposures)
            .NotNull().WithMessage("Filter exposures dictionary cannot be null");
    }
}
