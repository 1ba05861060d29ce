/*
 * Validates observatory settings. Latitude and longitude are checked twice: once as the typed
 * display text, parsed through CoordinateHelper, and once as numeric fields. Other rules cover
 * name and timezone lengths, altitude range, and optional sky-quality figures that are checked
 * only when present. Notes are checked only when they contain text.
 */
namespace Shared.Services.Validations.Model.Settings
{
    using FluentValidation;
    using Shared.Model.DTO.Settings;
    using Shared.Services.Helper;

    public class ObservatoryValidator : AbstractValidator<ObservatoryDto>
    {
        public ObservatoryValidator()
        {
            // The Must lambda parses the text to decimal degrees and also checks the range. A
            // string that fails to parse gets the same range message as a parsed value such as 91,
            // which fails because it exceeds 90.
            RuleFor(x => x.LatitudeDisplay)
                .NotEmpty().WithName(ValidationLoc.Latitude)
                .Must((dto, value) =>
                {
                    if (string.IsNullOrEmpty(value)) return false;
                    return CoordinateHelper.TryParseCoordinate(value, out var decimalDeg, isLatitude: true) && (decimalDeg >= -90 && decimalDeg <= 90);
                })
                .WithMessage($"{ValidationLoc.Latitude} " + ValidationLoc.MustBeBetween + " -90° " + ValidationLoc.and + " 90°");

            // This works the same way as the latitude rule, but parses with isLatitude false and
            // allows -180 to 180 degrees.
            RuleFor(x => x.LongitudeDisplay)
                .NotEmpty().WithName(ValidationLoc.Longitude)
                .Must((dto, value) =>
                {
                    if (string.IsNullOrEmpty(value)) return false;
                    return CoordinateHelper.TryParseCoordinate(value, out var decimalDeg, isLatitude: false) && (decimalDeg >= -180 && decimalDeg <= 180);
                })
                .WithMessage($"{ValidationLoc.Longitude} " + ValidationLoc.MustBeBetween + " -180° " + ValidationLoc.and + " 180°");

            RuleFor(x => x.Name)
                .NotEmpty().WithName(ValidationLoc.Name)
                .MaximumLength(100).WithName(ValidationLoc.Name);

            // These numeric bounds are inclusive, so exactly -90 or 90 passes.
            RuleFor(x => x.Latitude)
                .InclusiveBetween(-90, 90).WithName(ValidationLoc.Latitude);

            RuleFor(x => x.Longitude)
                .InclusiveBetween(-180, 180).WithName(ValidationLoc.Longitude);

            RuleFor(x => x.Timezone)
                .NotEmpty().WithName(ValidationLoc.Timezone)
                .MaximumLength(100).WithName(ValidationLoc.Timezone);

            RuleFor(x => x.MinAltitude)
                .InclusiveBetween(0, 90).WithName(ValidationLoc.MinAltitude);

            // A null BortleClass skips the check. Values 1 through 9 pass, and 0 or 10 produce the
            // custom message.
            RuleFor(x => x.BortleClass)
                .InclusiveBetween(1, 9)
                .When(x => x.BortleClass.HasValue)
                .WithMessage("Bortle class must be between 1 and 9.");

            RuleFor(x => x.SkyQualityMpsas)
                .InclusiveBetween(0, 30)
                .When(x => x.SkyQualityMpsas.HasValue)
                .WithMessage("Sky brightness must be between 0 and 30 mag/arcsec2.");

            // The whole Notes rule is skipped for null or empty text. Only non-empty notes longer
            // than 1000 characters fail.
            When(x => !string.IsNullOrEmpty(x.Notes), () =>
            {
                RuleFor(x => x.Notes)
                    .MaximumLength(1000).WithName(ValidationLoc.Notes);
            });
        }
    }
}
