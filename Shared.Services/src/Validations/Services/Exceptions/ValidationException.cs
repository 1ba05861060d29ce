using FluentValidation.Results;

namespace Shared.Services.Validations.Services.Exceptions;

/// <summary>
/// Raised by the Throw variants of IValidationService when an object fails validation; carries
/// every failure.
/// </summary>
public class ValidationException : Exception
{
    public ValidationException(IEnumerable<ValidationFailure> errors)
        : base("Validation failed")
    {
        Errors = errors.ToList();
    }

    public IReadOnlyList<ValidationFailure> Errors { get; }
}
