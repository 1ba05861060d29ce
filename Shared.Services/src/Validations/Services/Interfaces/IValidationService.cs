/*
 * Generic FluentValidation entry points, sync and async; two return a ValidationResult, two return
 * nothing.
 */
using FluentValidation.Results;

namespace Shared.Services.Validations.Services.Interfaces;

public interface IValidationService
{
    ValidationResult Validate<T>(T obj);
    
    Task<ValidationResult> ValidateAsync<T>(T obj);
    
    void ValidateAndThrow<T>(T obj);
    
    Task ValidateAndThrowAsync<T>(T obj);
}
