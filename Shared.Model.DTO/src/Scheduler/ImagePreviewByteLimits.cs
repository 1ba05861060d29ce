namespace Shared.Model.DTO.Scheduler;

/// <summary>
/// Size limit for image payloads the client shows inline as a data URL.
/// </summary>
public static class ImagePreviewByteLimits
{
    public const int ClientPreviewMaxPayloadBytes = 16 * 1024 * 1024;

    /// <summary>
    /// Builds a base64 data URL for the bytes; false (and null) when there are none or they are
    /// larger than the client limit.
    /// </summary>
    public static bool TryCreateDataUrl(byte[]? data, string? contentType, out string? dataUrl)
    {
        dataUrl = null;
        if (data == null || data.Length == 0 || data.Length > ClientPreviewMaxPayloadBytes)
        {
            return false;
        }

        var mediaType = string.IsNullOrWhiteSpace(contentType) ? "application/octet-stream" : contentType;
        dataUrl = $"data:{mediaType};base64,{Convert.ToBase64String(data)}";
        return true;
    }
}
