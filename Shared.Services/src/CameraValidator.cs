/*
 * Validates a camera settings object with FluentValidation rules that the constructor sets up
 * once. The name is required, text fields have length limits, pixel values must be positive, and
 * optional fields are checked only when they are set or switched on.
 */
namespace Shared. Services.Validations.Model.Settings
{
    using FluentValidation;
    using Shared.Model.DTO. Settings;

    public class CameraValidator : AbstractValidator<CameraDto>
    {
        public CameraValidator()
        {
            RuleFor(x => x.Name)
                            .NotEmpty().WithName(ValidationLoc.Name)
                            .MaximumLength(100).WithName(ValidationLoc.Name);

            RuleFor(x => x.Manufacturer)
                .MaximumLength(100).WithName("Manufacturer");

            // Both bounds are exclusive, so 0 and 100 fail and 3.76 passes.
            RuleFor(x => x.PixelSize)
                .GreaterThan(0).WithName(ValidationLoc.PixelSize).LessThan(100).WithName(ValidationLoc.PixelSize);

            RuleFor(x => x.PixelX)
                .GreaterThan(0).WithName(ValidationLoc.PixelCount);

            RuleFor(x => x.PixelY)
                .GreaterThan(0).WithName(ValidationLoc.PixelCount);

            // The enum check runs only when ManualFilterChanges is true, so any source value is
            // accepted while manual changes are off.
            RuleFor(x => x.ManualFilterChangeSource)
                .IsInEnum()
                .When(x => x.ManualFilterChanges);

            RuleFor(x => x.QuantumEfficiencyPercent)
                .InclusiveBetween(0, 100)
                .When(x => x.QuantumEfficiencyPercent.HasValue)
                .WithName("QE");
        }
    }
}
