/*
 * Validates an equipment profile. It checks the name, hands the nested camera and telescope to
 * their own validators, and requires at least one filter.
 */
namespace Shared.Services.Validations.Model.Settings
{
    using FluentValidation;
    using Shared.Model.DTO.Settings;
    using System.Linq;

    public class EquipmentValidator : AbstractValidator<EquipmentDto>
    {
        public EquipmentValidator()
        {
            RuleFor(x => x.NameOfEquipment)
                .NotEmpty().WithName(ValidationLoc.Name)
                .MaximumLength(100).WithName(ValidationLoc.Name);

            // Each child validator is created once here and reused for every validation run.
            RuleFor(x => x.Camera)
                .SetValidator(new CameraValidator());

            RuleFor(x => x.Telescope)
                .SetValidator(new TelescopeValidator());

            RuleFor(x => x.Filters)
                .NotNull().WithName(ValidationLoc.FilterList);

            // This rule targets the whole object because it compares two lists. An empty Filters
            // list passes the NotNull rule above but fails here unless AssignedFilters has an
            // entry.
            RuleFor(x => x)
                .Must(x => (x.AssignedFilters != null && x.AssignedFilters.Any()) ||
                           (x.Filters != null && x.Filters.Any()))
                .WithMessage("At least one filter must be assigned.")
                .WithName(ValidationLoc.FilterList);
        }
    }
}
