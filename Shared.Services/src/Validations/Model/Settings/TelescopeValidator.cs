/*
 * FluentValidation rules for a telescope DTO: a required name, plus aperture and focal length each
 * kept inside an open numeric range.
 */
using FluentValidation;
using Shared.Model.DTO.Settings;

namespace Shared.Services.Validations.Model.Settings;

public class TelescopeValidator : AbstractValidator<TelescopeDto>
{
    public TelescopeValidator()
    {
        RuleFor(x => x.NameTelescope)
            .NotEmpty()
            .WithName(ValidationLoc.Name)
            .MaximumLength(100)
            .WithName(ValidationLoc.Name);

        RuleFor(x => x.Aperture)
            .GreaterThan( 0 )
            .WithName(ValidationLoc.Aperture)
            .LessThan( 10_000 )
            .WithName(ValidationLoc.Aperture);

        RuleFor(x => x.FocalLength)
            .GreaterThan( 0 )
            .WithName(ValidationLoc.FocalLength)
            .LessThan( 100_000 )
            .WithName(ValidationLoc.FocalLength);
    }
}
