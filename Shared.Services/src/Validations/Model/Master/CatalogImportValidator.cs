/*
 * Validates the summary of a catalog import: the pattern must be present and at most 50
 * characters, and the imported, updated and skipped counts may be zero but never negative.
 */
using FluentValidation;

using Shared.Services;
using Shared.Model.DTO.Master;


namespace Shared.Services.Validations.Model.Master
{
    public class CatalogImportValidator : AbstractValidator<CatalogImportDto>
    {
        public CatalogImportValidator()
        {
            // NotEmpty fails on null, empty and whitespace-only strings, so a pattern of only
            // spaces fails even though it is well under 50 characters.
            RuleFor(x => x.CatalogPattern)
                .NotEmpty().WithMessage("Catalog pattern is required")
                .MaximumLength(50).WithMessage("Catalog pattern cannot exceed 50 characters");

            RuleFor(x => x.ImportedCount)
                .GreaterThanOrEqualTo(0).WithMessage("Imported count must be non-negative");

            RuleFor(x => x.UpdatedCount)
                .GreaterThanOrEqualTo(0).WithMessage("Updated count must be non-negative");

            RuleFor(x => x.SkippedCount)
                .GreaterThanOrEqualTo(0).WithMessage("Skipped count must be non-negative");
        }
    }
}
