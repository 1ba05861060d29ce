using Shared.Model.DTO.Settings;
using Shared.Services.Validations.Services.Interfaces;

namespace Shared.Services.Validations.Examples;

/// <summary>
/// Example demonstrating how to use the ValidationService
/// </summary>
public class ValidationServiceExample
{
    private readonly IValidationService _validationService;

    /// <summary>
    /// The example holds no validators itself; all rules come from whatever the injected service
    /// resolves for each DTO type.
    /// </summary>
    public ValidationServiceExample(IValidationService validationService)
    {
        _validationService = validationService;
    }

    /// <summary>
    /// Example of validating a DTO in a UI component
    /// </summary>
    public bool ValidateEquipmentInUI(EquipmentDto equipmentDto)
    {
        // Get validation results without throwing
        var result = _validationService.Validate(equipmentDto);
        
        // Every error is reported before returning, so the user sees all failing properties at
        // once, not just the first.
        if (!result.IsValid)
        {
            // Handle validation errors in UI
            foreach (var error in result.Errors)
            {
                // Display error to user
                Console.WriteLine($"Property: {error.PropertyName}, Error: {error.ErrorMessage}");
            }
            
            // Returning false instead of throwing lets UI code keep the form open for correction.
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Example of validating a DTO in a REST API endpoint
    /// </summary>
    public void ValidateEquipmentInAPI(EquipmentDto equipmentDto)
    {
        // The catch only rethrows; it marks where an API layer would map this exception type to a
        // bad request, and nothing after validation runs on failure.
        try
        {
            // This will throw a ValidationException if validation fails
            _validationService.ValidateAndThrow(equipmentDto);
            
            // If we reach here, validation passed
            // Proceed with creating the equipment...
        }
        catch (Services.Exceptions.ValidationException)
        {
            // In API controller, this exception would be converted to an HTTP 400 response
            throw;
        }
    }

    /// <summary>
    /// Example of asynchronous validation
    /// </summary>
    public async Task ValidateEquipmentAsyncExample(EquipmentDto equipmentDto)
    {
        try
        {
            // The async path must be awaited inside the try, or a failed validation would escape
            // the catch and skip the error logging.
            await _validationService.ValidateAndThrowAsync(equipmentDto);
            // Proceed with operation...
        }
        catch (Services.Exceptions.ValidationException ex)
        {
            // Handle validation errors
            foreach (var error in ex.Errors)
            {
                // Log or display error
                Console.WriteLine($"Property: {error.PropertyName}, Error: {error.ErrorMessage}");
            }
            
            // Rethrowing with a bare throw keeps the original stack trace and the error list for
            // the caller.
            throw; // Re-throw to let the caller handle it
        }
    }
}
