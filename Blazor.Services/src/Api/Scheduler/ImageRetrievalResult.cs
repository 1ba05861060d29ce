namespace Blazor.Services.Api.Scheduler;

/// <summary>
/// Outcome of one image fetch: the bytes and their media type, or why there are none.
/// </summary>
public class ImageRetrievalResult
{
    public bool Success { get; set; }
    public byte[]? Data { get; set; }
    public string? ContentType { get; set; }
    public string? Message { get; set; }
    /// <summary>
    /// The server accepted the request but the generated preview is not ready yet.
    /// </summary>
    public bool GeneratedNotReady { get; set; }
    /// <summary>
    /// The server has no separate preview and answered with the captured image bytes instead.
    /// </summary>
    public bool PreviewReplacementIsCaptureBytes { get; set; }
}
