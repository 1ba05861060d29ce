/*
 * Calls a REST endpoint for imaging goal templates over an injected HttpClient and maps JSON
 * bodies to DTOs. List reads, create, update and seeding throw HttpRequestException on a
 * non-success status, while fetching one template returns null and delete returns false instead.
 * Paths are relative, so the client needs a BaseAddress.
 */
using System.Net.Http;
using System.Net.Http.Json;
using Blazor.Services.Api.Settings.Interfaces;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings;

public class ImagingGoalTemplateApiService : IImagingGoalTemplateApiService
{
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Item routes append the id, e.g. api/ImagingGoalTemplate/{id}; the seed call spells this
    /// prefix out literally.
    /// </summary>
    private const string BaseUrl = "api/ImagingGoalTemplate";

    public ImagingGoalTemplateApiService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<IEnumerable<ImagingGoalTemplateDto>> GetUserTemplatesAsync()
    {
        var response = await _httpClient.GetAsync(BaseUrl);
        response.EnsureSuccessStatusCode();
        
        var result = await response.Content.ReadFromJsonAsync<IEnumerable<ImagingGoalTemplateDto>>();
        // A JSON null body becomes an empty sequence, so callers can enumerate without a null
        // check.
        return result ?? Array.Empty<ImagingGoalTemplateDto>();
    }

    public async Task<IEnumerable<ImagingGoalTemplateDto>> GetTemplatesByEquipmentAsync(Guid equipmentId)
    {
        var response = await _httpClient.GetAsync($"{BaseUrl}/by-equipment/{equipmentId}");
        response.EnsureSuccessStatusCode();
        
        var result = await response.Content.ReadFromJsonAsync<IEnumerable<ImagingGoalTemplateDto>>();
        return result ?? Array.Empty<ImagingGoalTemplateDto>();
    }

    public async Task<ImagingGoalTemplateDto?> GetTemplateByIdAsync(Guid id)
    {
        var response = await _httpClient.GetAsync($"{BaseUrl}/{id}");
        
        // Any non-success status, not only a missing record, yields null, so callers can't tell
        // not-found from a server error.
        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        return await response.Content.ReadFromJsonAsync<ImagingGoalTemplateDto>();
    }

    public async Task<ImagingGoalTemplateDto> CreateTemplateAsync(CreateImagingGoalTemplateDto createDto)
    {
        var response = await _httpClient.PostAsJsonAsync(BaseUrl, createDto);
        response.EnsureSuccessStatusCode();
        
        var result = await response.Content.ReadFromJsonAsync<ImagingGoalTemplateDto>();
        // A success status with a null body is still treated as a failure.
        return result ?? throw new InvalidOperationException("Failed to create template");
    }

    public async Task<ImagingGoalTemplateDto> UpdateTemplateAsync(Guid id, UpdateImagingGoalTemplateDto updateDto)
    {
        var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/{id}", updateDto);
        response.EnsureSuccessStatusCode();
        
        var result = await response.Content.ReadFromJsonAsync<ImagingGoalTemplateDto>();
        return result ?? throw new InvalidOperationException("Failed to update template");
    }

    public async Task<bool> DeleteTemplateAsync(Guid id)
    {
        var response = await _httpClient.DeleteAsync($"{BaseUrl}/{id}");
        // Failure comes back as false rather than an exception, unlike the other writes.
        return response.IsSuccessStatusCode;
    }

    public async Task SeedDefaultTemplatesAsync()
    {
        // Sends no request body; only the status is checked.
        var response = await _httpClient.PostAsync("api/ImagingGoalTemplate/seed-defaults", null);
        response.EnsureSuccessStatusCode();
    }
}
