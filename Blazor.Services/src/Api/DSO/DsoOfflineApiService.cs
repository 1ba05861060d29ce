/*
 * Calls the admin offline deep sky object endpoints to fetch database info, download the object
 * list for offline use, and ask the server to publish a static data file. The two read methods
 * swallow failures, writing them to the console and returning null. Publishing turns failures into
 * ApplicationException.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Shared.Model.DTO.DSO;
using Shared.Model.Offline;

namespace Blazor.Services.Api.DSO;

public class DsoOfflineApiService : IDsoOfflineApiService
{
    private readonly HttpClient _httpClient;

    public DsoOfflineApiService(HttpClient httpClient)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
    }

    public async Task<DsoOfflineDatabaseInfoDto?> GetDatabaseInfoAsync()
    {
        try
        {
            var response = await _httpClient.GetAsync("api/admin/dso-offline/info");
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<DsoOfflineDatabaseInfoDto>();
            }
            // A non-success status returns null without any console message.
            return null;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to load DSO info: {ex.Message}");
            return null;
        }
    }

    public async Task<List<OfflineDeepSkyObject>?> GetOfflineDataAsync()
    {
        try
        {
            // First try to get the static JSON file
            var staticResponse = await _httpClient.GetAsync("api/admin/dso-static/dso-data.json");
            
            // A successful static file read returns immediately. Any non-success status falls
            // through to the dynamically generated endpoint.
            if (staticResponse.IsSuccessStatusCode)
            {
                return await staticResponse.Content.ReadFromJsonAsync<List<OfflineDeepSkyObject>>();
            }
            
            // Fallback to dynamic generation if static file not available
            Console.WriteLine("Static file not available, falling back to dynamic generation");
            var response = await _httpClient.GetAsync("api/admin/dso-offline/data");
            
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<List<OfflineDeepSkyObject>>();
            }
            
            // null here means both endpoints failed. Callers cannot tell this apart from a thrown
            // error, which also ends in null.
            return null;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to get offline data: {ex.Message}");
            return null;
        }
    }

    public async Task<DsoStaticPublishResultDto> PublishStaticDatabaseAsync(DsoStaticPublishRequestDto request)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/admin/dso-static/generate-static-file", request);
            
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<DsoStaticPublishResultDto>();
            }
            else
            {
                var errorContent = await response.Content.ReadAsStringAsync();
                // This exception is caught by the catch below and wrapped again, so the final
                // message repeats the prefix before the status code and body.
                throw new ApplicationException($"Failed to publish DSO database: {response.StatusCode} - {errorContent}");
            }
        }
        catch (Exception ex)
        {
            throw new ApplicationException($"Failed to publish DSO database: {ex.Message}", ex);
        }
    }
}
