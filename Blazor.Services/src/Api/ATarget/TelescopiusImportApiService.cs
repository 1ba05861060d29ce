/*
 * Sends Telescopius target imports to the server over HTTP through one injected HttpClient.
 * ImportAsync posts a request DTO and reports any failure inside its returned DTO, while
 * PreviewAsync posts raw CSV text and lets failures throw to the caller.
 */
using System.Net.Http.Json;
using Shared.Model.DTO.ATarget;

namespace Blazor.Services.Api.ATarget;

public class TelescopiusImportApiService : ITelescopiusImportApiService
{
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Relative path, so it is resolved against the HttpClient's base address.
    /// </summary>
    private const string BaseUrl = "api/TargetListItem/import/telescopius";

    public TelescopiusImportApiService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<TelescopiusImportResponseDto> ImportAsync(TelescopiusImportRequestDto request)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync(BaseUrl, request);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<TelescopiusImportResponseDto>();
                return result!;
            }

            // On a non-success status, the raw response text becomes the error message unchanged.
            var error = await response.Content.ReadAsStringAsync();
            return new TelescopiusImportResponseDto { Success = false, ErrorMessage = error };
        }
        catch (Exception ex)
        {
            return new TelescopiusImportResponseDto { Success = false, ErrorMessage = $"Import failed: {ex.Message}" };
        }
    }

    /// <summary>
    /// Throws on a network error, a non-success status or an unreadable body, so the caller shows
    /// the failure instead of an empty preview.
    /// </summary>
    public async Task<List<TelescopiusImportRowDto>?> PreviewAsync(string csvContent)
    {
        // Serializes as a JSON object with a single csvContent property.
        var request = new { csvContent };
        var response = await _httpClient.PostAsJsonAsync("api/TargetListItem/import/telescopius/preview", request);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<List<TelescopiusImportRowDto>>();
    }
}
