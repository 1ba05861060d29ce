namespace Blazor.Services.View.Logic;

/// <summary>
/// What the validation of one image found; validation only collects warnings.
/// </summary>
public class ImageValidationResult
{
    public List<string> Warnings { get; } = new();
}
