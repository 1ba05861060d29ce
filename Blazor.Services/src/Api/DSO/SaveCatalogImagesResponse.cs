namespace Blazor.Services.Api.DSO;

/// <summary>
/// The backend's answer to saving the images of a catalogue batch.
/// </summary>
public class SaveCatalogImagesResponse
{
    public bool Success { get; set; }
    public string? Message { get; set; }
    public int SavedCount { get; set; }
}
