/*
 * Wraps the constellation endpoints under api/constellations. Every list call builds a URL and
 * passes it to ReadListAsync, which logs a failed status and returns null. The lookup by id throws
 * on failure instead. Search terms and family names are escaped, with null sent as an empty
 * string. The visibility query formats its numbers and its round-trip ISO 8601 time with the
 * invariant culture, so the URL does not depend on the client's locale.
 */
using System.Globalization;
using System.Net.Http.Json;
using Blazor.Services.Api.Master.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Master;

namespace Blazor.Services.Api.Master;

/// <summary>
/// API service for the constellation master data on the "WebAPI" client.
/// </summary>
public class ConstellationApiService : IConstellationApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ConstellationApiService> _logger;
    private const string BaseUrl = "api/constellations";

    public ConstellationApiService(HttpClient httpClient, ILogger<ConstellationApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public Task<IEnumerable<ConstellationDto>?> GetAllConstellationsAsync() => ReadListAsync(BaseUrl);

    /// <inheritdoc/>
    public async Task<ConstellationDto> GetConstellationByIdAsync(Guid id)
    {
        var response = await _httpClient.GetAsync($"{BaseUrl}/{id}");
        // Unlike the list calls, a failed status throws HttpRequestException here.
        response.EnsureSuccessStatusCode();
        // A JSON body of null becomes InvalidOperationException, so a caller gets either a
        // constellation or an exception.
        return await response.Content.ReadFromJsonAsync<ConstellationDto>()
            ?? throw new InvalidOperationException($"Constellation {id} was not returned");
    }

    /// <inheritdoc/>
    public Task<IEnumerable<ConstellationDto>?> SearchConstellationsAsync(string searchTerm) =>
        ReadListAsync($"{BaseUrl}/search?searchTerm={Uri.EscapeDataString(searchTerm ?? string.Empty)}");

    /// <inheritdoc/>
    public Task<IEnumerable<ConstellationDto>?> GetConstellationsByFamilyAsync(string family) =>
        ReadListAsync($"{BaseUrl}/family/{Uri.EscapeDataString(family ?? string.Empty)}");

    /// <inheritdoc/>
    public Task<IEnumerable<ConstellationDto>?> GetVisibleConstellationsAsync(double latitude, double longitude, DateTime dateTime) =>
        ReadListAsync(string.Create(CultureInfo.InvariantCulture,
            $"{BaseUrl}/visible?latitude={latitude}&longitude={longitude}&dateTime={Uri.EscapeDataString(dateTime.ToString("o", CultureInfo.InvariantCulture))}"));

    /// <summary>
    /// Shared by every list call, so a failure on any of them reads the same way to the caller.
    /// </summary>
    private async Task<IEnumerable<ConstellationDto>?> ReadListAsync(string url)
    {
        var response = await _httpClient.GetAsync(url);
        // A failed status is logged with its URL and turned into null, so callers must tell null
        // (failure) apart from an empty list (no matches).
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Loading constellations from {Url} failed with {StatusCode}", url, response.StatusCode);
            return null;
        }

        // A body of JSON null also yields null; network errors and malformed JSON are not caught
        // here and reach the caller.
        return await response.Content.ReadFromJsonAsync<IEnumerable<ConstellationDto>>();
    }
}
