/*
 * Fetches the app's startup data from the backend in one GET request and turns it into an
 * AppInitializationDataDto. The response body is read as text first, so the same string can be
 * deserialized on success or mined for a readable message on failure. A failed status is logged
 * and rethrown as an ApplicationException carrying that message. ExtractApiErrorMessage tries, in
 * order, a bare JSON string, a validation "errors" map, then "detail", then "title", and finally
 * falls back to the raw text.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Master;
using Blazor.Services.Api.AppInitialization.Interfaces;

namespace Blazor.Services.Api.AppInitialization;

public class AppInitializationApiService : IAppInitializationApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<AppInitializationApiService> _logger;
    /// <summary>
    /// Used only to deserialize the success payload: property names match regardless of case, and
    /// enums are read from their string names.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    public AppInitializationApiService(HttpClient httpClient, ILogger<AppInitializationApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters = { new JsonStringEnumConverter() }
        };
    }

    /// <summary>
    /// Fetches all essential initialization data in a single API call
    /// </summary>
    public async Task<AppInitializationDataDto> GetBulkInitializationDataAsync()
    {
        var response = await _httpClient.GetAsync("api/AppInitialization/bulk-data");
        // The body is read before the status check because both branches below need the same text.
        var content = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            var errorMessage = ExtractApiErrorMessage(content, "Failed to load initialization data.");
            _logger.LogError(
                "Error loading bulk initialization data. Status: {StatusCode} {ReasonPhrase}. Response: {ResponseContent}",
                (int)response.StatusCode,
                response.ReasonPhrase ?? "Unknown",
                errorMessage);
            // Callers get the extracted message, not the raw body, in the exception.
            throw new ApplicationException(errorMessage);
        }

        // A body that deserializes to null, such as the literal null, yields an empty DTO rather
        // than a null result.
        return JsonSerializer.Deserialize<AppInitializationDataDto>(content, _jsonOptions)
               ?? new AppInitializationDataDto();
    }

    /// <summary>
    /// Returns fallbackMessage only for blank content or an empty JSON string; otherwise it always
    /// returns some text taken from the body.
    /// </summary>
    private static string ExtractApiErrorMessage(string content, string fallbackMessage)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return fallbackMessage;
        }

        try
        {
            using var document = JsonDocument.Parse(content);
            var root = document.RootElement;

            // A body like "Not ready" in quotes parses as a JSON string and is returned unquoted.
            if (root.ValueKind == JsonValueKind.String)
            {
                var rawString = root.GetString();
                return string.IsNullOrWhiteSpace(rawString) ? fallbackMessage : rawString;
            }

            // For {"errors":{"Name":["Required."],"Id":["Bad."]}}, every non-blank entry across
            // all properties is joined with spaces, giving "Required. Bad.".
            if (root.TryGetProperty("errors", out var errors) && errors.ValueKind == JsonValueKind.Object)
            {
                var messages = new List<string>();
                foreach (var errorProperty in errors.EnumerateObject())
                {
                    foreach (var item in errorProperty.Value.EnumerateArray())
                    {
                        var message = item.GetString();
                        if (!string.IsNullOrWhiteSpace(message))
                        {
                            messages.Add(message);
                        }
                    }
                }

                if (messages.Count > 0)
                {
                    return string.Join(" ", messages);
                }
            }

            // Checked only when no error messages were collected, so a validation list takes
            // priority over detail, and detail over title.
            if (root.TryGetProperty("detail", out var detail))
            {
                var detailString = detail.GetString();
                if (!string.IsNullOrWhiteSpace(detailString))
                {
                    return detailString;
                }
            }

            if (root.TryGetProperty("title", out var title))
            {
                var titleString = title.GetString();
                if (!string.IsNullOrWhiteSpace(titleString))
                {
                    return titleString;
                }
            }
        }
        catch (JsonException)
        {
            // Fallback to raw response when the API does not return JSON.
        }

        // Reached for non-JSON bodies and for JSON that matched none of the shapes above;
        // surrounding whitespace and then quote characters are stripped.
        return content.Trim().Trim('"');
    }
}
