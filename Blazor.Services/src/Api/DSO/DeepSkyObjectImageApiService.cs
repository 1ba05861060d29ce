using System;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Blazor.Services.Api.DSO.Interfaces;
using Microsoft.Extensions.Logging;

namespace Blazor.Services.Api.DSO;

/// <summary>
/// Unlike the object service, this client does not throw: failures come back as a failed response
/// object or as false.
/// </summary>
public class DeepSkyObjectImageApiService : IDeepSkyObjectImageApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<DeepSkyObjectImageApiService> _logger;

    public DeepSkyObjectImageApiService(HttpClient httpClient, ILogger<DeepSkyObjectImageApiService> logger)
    {
        // The client is not null-checked, so a null client fails at first use, not at
        // construction.
        _httpClient = httpClient;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Saves catalog images for DSOs.
    /// </summary>
    /// <param name="catalog">The catalog name (e.g., "Messier", "NGC", or null for all).</param>
    /// <param name="batchSize">The batch size for processing.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The response indicating success and count of images found/saved.</returns>
    public async Task<SaveCatalogImagesResponse> SaveCatalogImagesAsync(string? catalog, int batchSize, CancellationToken cancellationToken = default)
    {
        try
        {
            // The anonymous request is serialized with default options, so the property names go
            // out in PascalCase as Catalog and BatchSize.
            var request = new { Catalog = catalog, BatchSize = batchSize };
            var json = JsonSerializer.Serialize(request);
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            
            var response = await _httpClient.PostAsync("api/DeepSkyObjectImage/save-catalog-images", content, cancellationToken);
            
            if (response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync(cancellationToken);
                // Case-insensitive matching is needed here because the request side uses no naming
                // policy and the response may arrive in camelCase.
                var result = JsonSerializer.Deserialize<SaveCatalogImagesResponse>(responseContent, new JsonSerializerOptions { PropertyNameCaseInsensitive = true, Converters = { new JsonStringEnumConverter() } });
                return result ?? new SaveCatalogImagesResponse { Success = false, Message = "Failed to deserialize response" };
            }
            
            var errorContent = await response.Content.ReadAsStringAsync(cancellationToken);
            // The status and raw body are put into the message so the caller can show why the
            // server refused.
            return new SaveCatalogImagesResponse { Success = false, Message = $"HTTP {response.StatusCode}: {errorContent}" };
        }
        catch (Exception ex)
        {
            // Every exception ends up here, cancellation included, and is returned as a failed
            // response, so a cancelled call cannot be told apart from a server error by exception
            // type.
            return new SaveCatalogImagesResponse { Success = false, Message = $"Error: {ex.Message}" };
        }
    }

    /// <summary>
    /// Gets the API URL for an image.
    /// </summary>
    /// <param name="deepSkyObjectId">The DSO ID.</param>
    /// <returns>The full URL to the image endpoint.</returns>
    public string GetImageUrl(Guid deepSkyObjectId)
    {
        // No separator is added before "api". This relies on BaseAddress ending in a slash, and a
        // null BaseAddress yields a relative path starting with "api/".
        return $"{_httpClient.BaseAddress}api/DeepSkyObjectImage/{deepSkyObjectId}/image";
    }

    /// <summary>
    /// Checks if an image exists.
    /// </summary>
    /// <param name="deepSkyObjectId">The DSO ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if the image exists, false otherwise.</returns>
    public async Task<bool> HasImageAsync(Guid deepSkyObjectId, CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await _httpClient.GetAsync($"api/DeepSkyObjectImage/{deepSkyObjectId}/has-image", cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync(cancellationToken);
                // The body must be a bare JSON true or false; anything else throws and is caught
                // as false.
                return JsonSerializer.Deserialize<bool>(content);
            }
            return false;
        }
        catch
        {
            return false;
        }
    }
}
