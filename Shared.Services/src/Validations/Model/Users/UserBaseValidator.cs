/*
 * Validates the base user DTO. It sets a required flag, a length limit and a custom message for
 * each text field, requires a non-null Roles collection, and hands each role and the address to
 * their own child validators.
 */
namespace Shared.Services.Validations.Model.Users
{
    using FluentValidation;
    using Shared. Model.DTO.Users;
    using System. Threading.Tasks;

    public class UserBaseValidator : AbstractValidator<UserBaseDTO>
    {
        public UserBaseValidator()
        {  
        	RuleFor(x => x.Email) 
        		.NotEmpty().WithMessage("Email is required")
        		.EmailAddress().WithMessage("A valid email address is required")
        		.MaximumLength(100).WithMessage("Email cannot exceed 100 characters"); 
        	// The display name must be 6 to 50 characters, so a 6-character name passes and a
        	// 5-character name fails.
        	RuleFor(x => x.DisplayName) 
        		.NotEmpty().WithMessage("Display name is required") 
        		.MinimumLength(6).WithMessage("Display name must be at least 6 characters")
        		.MaximumLength(50).WithMessage("Display name cannot exceed 50 characters"); 
        	RuleFor(x => x.FirstName) 
        		.NotEmpty().WithMessage("First name is required")
        		.MaximumLength(50).WithMessage("First name cannot exceed 50 characters"); 
        	RuleFor(x => x.LastName) 
        		.NotEmpty().WithMessage("Last name is required")
        		.MaximumLength(50).WithMessage("Last name cannot exceed 50 characters");
        	RuleFor(x => x.MainRole) 
        		.NotEmpty().WithMessage("Main role is required")
				.MaximumLength(50).WithMessage("Main role cannot exceed 50 characters");
			RuleFor(x => x.Roles)
				.NotNull().WithMessage("Roles collection cannot be null");

			// Each element of Roles goes through RoleValidator.
			RuleForEach(x => x.Roles)
				.SetValidator(new RoleValidator());

			// The address goes through UserAddressValidator.
			RuleFor(x => x.Address)
				.SetValidator(new UserAddressValidator());

		}
	}
}
