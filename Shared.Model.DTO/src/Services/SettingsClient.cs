using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Shared.Model.DTO.Settings;

namespace Shared.Model.Services;

/// <summary>
/// Reads and writes per-user settings as JSON values stored under their key in the user key storage
/// of the backend ("api/userkeystorage/key/{key}").
/// </summary>
public class SettingsClient
{
    private const string BaseUrl = "api/userkeystorage";
    private readonly HttpClient _httpClient;

    public SettingsClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>The JSON answer of a GET of a backend route, or default when the route is not found.</summary>
    public async Task<T?> GetRouteAsync<T>(string route)
    {
        var response = await _httpClient.GetAsync(route);
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return default;
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>();
    }

    public async Task SetValueAsync<T>(string key, T value)
    {
        var response = await _httpClient.PutAsJsonAsync(
            $"{BaseUrl}/key/{Uri.EscapeDataString(key)}",
            new UserKeyStorageDTO { Key = key, Value = JsonSerializer.Serialize(value) });
        response.EnsureSuccessStatusCode();
    }

    /// <summary>Forgets the imaging-goal date range the user last picked (stored per client).</summary>
    public Task ClearImagingGoalDateRangeKeyAsync(Guid clientId)
        => SetValueAsync<string?>($"ImagingGoalDateRangeKey:{clientId}", null);

    public async Task SaveSettingsAsync(Dictionary<string, object?> settings)
    {
        foreach (var (key, value) in settings)
        {
            await SetValueAsync(key, value);
        }
    }
}
