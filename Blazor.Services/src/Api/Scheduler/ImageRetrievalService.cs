/*
 * Downloads image bytes for captured images: a server-generated preview, or the capture in a
 * chosen variant. Both public methods pass the byte limit to the server and also keep it for
 * FetchAsync's own checks. FetchAsync turns every outcome into an ImageRetrievalResult and never
 * throws. The outcomes are a pending preview (202), an error status, an announced size over the
 * limit, an empty body, a thrown exception, or bytes with their media type and a flag for capture
 * bytes sent in place of a preview.
 */
using System.Net;
using Blazor.Services.Api.Scheduler.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.Enums;

namespace Blazor.Services.Api.Scheduler;

public class ImageRetrievalService : IImageRetrievalService
{
    /// <summary>
    /// Set by the backend when a generated preview is answered with the capture's own bytes.
    /// </summary>
    private const string PreviewSourceHeader = "X-Preview-Source";

    private readonly HttpClient _httpClient;
    private readonly ILogger<ImageRetrievalService> _logger;

    public ImageRetrievalService(HttpClient httpClient, ILogger<ImageRetrievalService> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public Task<ImageRetrievalResult> GetGeneratedImageAsync(Guid imageId, int maxPayloadBytes)
    {
        return FetchAsync($"api/scheduler/captured-images/{imageId}/generated-preview?maxBytes={maxPayloadBytes}", maxPayloadBytes);
    }

    public Task<ImageRetrievalResult> GetCapturedImageAsync(Guid imageId, ImageHistoryVariant variant, int maxPayloadBytes)
    {
        return FetchAsync($"api/scheduler/captured-images/{imageId}/image?variant={variant}&maxBytes={maxPayloadBytes}", maxPayloadBytes);
    }

    private async Task<ImageRetrievalResult> FetchAsync(string url, int maxPayloadBytes)
    {
        try
        {
            // Only the headers are awaited here, so the size check below can refuse an oversized
            // image before its body is read.
            using var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
            // 202 means the preview is still being generated.
            if (response.StatusCode == HttpStatusCode.Accepted)
            {
                return new ImageRetrievalResult { GeneratedNotReady = true, Message = "Preview is still generating." };
            }

            if (!response.IsSuccessStatusCode)
            {
                return new ImageRetrievalResult { Message = $"Image unavailable ({(int)response.StatusCode})." };
            }

            // With a limit of 1000000 and a Content-Length of 1500000, the image is refused. When
            // no length is announced, the lifted comparison with null is false and the body is
            // read.
            if (response.Content.Headers.ContentLength > maxPayloadBytes)
            {
                return new ImageRetrievalResult { Message = "Image exceeds the client size limit." };
            }

            var data = await response.Content.ReadAsByteArrayAsync();
            // The flag is set only when some value of the header equals "capture", compared
            // ignoring case; a missing header means false.
            var replacedByCapture = response.Headers.TryGetValues(PreviewSourceHeader, out var values) &&
                values.Any(v => string.Equals(v, "capture", StringComparison.OrdinalIgnoreCase));

            // A 200 with an empty body is not a success. Success is false and the message is
            // "Image is empty."
            return new ImageRetrievalResult
            {
                Success = data.Length > 0,
                Data = data,
                ContentType = response.Content.Headers.ContentType?.MediaType,
                PreviewReplacementIsCaptureBytes = replacedByCapture,
                Message = data.Length > 0 ? null : "Image is empty."
            };
        }
        catch (Exception ex)
        {
            // Any exception, network or otherwise, becomes a failed result with a generic message,
            // so callers only ever inspect the result.
            _logger.LogError(ex, "Error retrieving image from {Url}", url);
            return new ImageRetrievalResult { Message = "Unable to load image." };
        }
    }
}
