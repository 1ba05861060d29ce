using FluentValidation;
using Shared.Model.DTO.Users;

namespace Shared.Services.Validations.Model.Users
{
    /// <summary>
    /// Checks each UserAddressDTO that UserBaseValidator hands on; no rule is given for it yet, so every value passes.
    /// </summary>
    public class UserAddressValidator : AbstractValidator<UserAddressDTO>
    {
    }
}
