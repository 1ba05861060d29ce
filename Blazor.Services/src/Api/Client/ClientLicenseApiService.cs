/*
 * Wraps two route bases, user routes under api/ClientLicense and admin routes under
 * api/admin/ClientLicense. Reads go through ReadListAsync or ReadAsync, and revoke and delete go
 * through SucceedsAsync; these helpers log and degrade to an empty list, null or false. The
 * methods that return nothing call EnsureSuccessStatusCode instead, so their failures reach the
 * caller as an HttpRequestException. None of the helpers catch exceptions, so a transport failure
 * also propagates.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Admin;
using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Client;

/// <summary>
/// API service for client licences on the "WebAPI" client. The server decides every licence
/// state; a refused call gives null (or false, or an exception for the calls returning nothing).
/// </summary>
public class ClientLicenseApiService : IClientLicenseApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ClientLicenseApiService> _logger;
    private const string BaseUrl = "api/ClientLicense";
    /// <summary>
    /// The admin routes mirror the user routes but act across all licences, so every admin call is
    /// built on this base.
    /// </summary>
    private const string AdminUrl = "api/admin/ClientLicense";

    public ClientLicenseApiService(HttpClient httpClient, ILogger<ClientLicenseApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public Task<List<ClientLicenseDto>> GetLicensesAsync() => ReadListAsync(BaseUrl);

    /// <inheritdoc/>
    public Task<List<ClientLicenseDto>> GetAllLicensesAdminAsync() => ReadListAsync(AdminUrl);

    /// <inheritdoc/>
    public Task<ClientLicenseDto?> GetLicenseByIdAsync(Guid id) => ReadAsync(_httpClient.GetAsync($"{BaseUrl}/{id}"), $"get licence {id}");

    /// <inheritdoc/>
    public Task<ClientLicenseDto?> CreateLicenseAsync(CreateClientLicenseDto dto) => ReadAsync(_httpClient.PostAsJsonAsync(BaseUrl, dto), "create licence");

    /// <inheritdoc/>
    public Task<ClientLicenseDto?> CreateLicenseAdminAsync(AdminCreateClientLicenseDto dto) => ReadAsync(_httpClient.PostAsJsonAsync(AdminUrl, dto), "create licence (admin)");

    /// <inheritdoc/>
    public Task<ClientLicenseDto?> UpdateLicenseAsync(Guid id, UpdateClientLicenseDto dto) => ReadAsync(_httpClient.PutAsJsonAsync($"{BaseUrl}/{id}", dto), $"update licence {id}");

    /// <inheritdoc/>
    public Task<ClientLicenseDto?> UpdateLicenseAdminAsync(Guid id, UpdateClientLicenseDto dto) => ReadAsync(_httpClient.PutAsJsonAsync($"{AdminUrl}/{id}", dto), $"update licence {id} (admin)");

    /// <inheritdoc/>
    public Task<ClientLicenseDto?> ActivateLicenseAsync(Guid id, ActivateClientLicenseDto dto) => ReadAsync(_httpClient.PostAsJsonAsync($"{BaseUrl}/{id}/activate", dto), $"activate licence {id}");

    /// <inheritdoc/>
    public Task<ClientLicenseDto?> DeactivateLicenseAsync(Guid id) => ReadAsync(_httpClient.PostAsync($"{BaseUrl}/{id}/deactivate", null), $"deactivate licence {id}");

    /// <inheritdoc/>
    public async Task DeactivateLicenseAdminAsync(Guid id, AdminDeactivateClientLicenseDto dto)
    {
        // Admin deactivation is sent as PATCH with a body, unlike the user deactivation, which is
        // a POST with no content.
        var response = await _httpClient.PatchAsJsonAsync($"{AdminUrl}/{id}/deactivate", dto);
        // On a non-success status this throws HttpRequestException and no log entry is written.
        response.EnsureSuccessStatusCode();
    }

    /// <inheritdoc/>
    public async Task ReactivateLicenseAdminAsync(Guid id)
    {
        // Reactivation sends no body; the id in the path is all the server gets.
        var response = await _httpClient.PatchAsync($"{AdminUrl}/{id}/reactivate", null);
        response.EnsureSuccessStatusCode();
    }

    /// <inheritdoc/>
    public Task<bool> RevokeLicenseAsync(Guid id) => SucceedsAsync(_httpClient.PostAsync($"{BaseUrl}/{id}/revoke", null), $"revoke licence {id}");

    /// <inheritdoc/>
    public Task<bool> DeleteLicenseAsync(Guid id) => SucceedsAsync(_httpClient.DeleteAsync($"{BaseUrl}/{id}"), $"delete licence {id}");

    /// <inheritdoc/>
    public async Task DeleteLicenseAdminAsync(Guid id)
    {
        var response = await _httpClient.DeleteAsync($"{AdminUrl}/{id}");
        response.EnsureSuccessStatusCode();
    }

    /// <inheritdoc/>
    public async Task ResetMachineIdAsync(Guid id)
    {
        // Resetting the machine id follows the same throw-on-failure rule as the admin calls.
        var response = await _httpClient.PostAsync($"{BaseUrl}/{id}/reset-machine-id", null);
        response.EnsureSuccessStatusCode();
    }

    private async Task<List<ClientLicenseDto>> ReadListAsync(string url)
    {
        var response = await _httpClient.GetAsync(url);
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Loading client licences from {Url} failed with {StatusCode}", url, response.StatusCode);
            // A failed list load is logged as an error with its URL, so a user failure and an
            // admin failure can be told apart.
            return new List<ClientLicenseDto>();
        }

        // A body of JSON null also becomes an empty list.
        return await response.Content.ReadFromJsonAsync<List<ClientLicenseDto>>() ?? new List<ClientLicenseDto>();
    }

    /// <summary>
    /// The action is a plain value logged through {Action}, not a template. Interpolated ids such
    /// as "get licence 42…" therefore end up inside that one field.
    /// </summary>
    private async Task<ClientLicenseDto?> ReadAsync(Task<HttpResponseMessage> call, string action)
    {
        var response = await call;
        // A missing licence gives null without any log entry. For example, DeactivateLicenseAsync
        // on an unknown id returns null silently, while a 403 logs a warning and then also returns
        // null.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning("Client licence call '{Action}' failed with {StatusCode}", action, response.StatusCode);
            return null;
        }

        // Can still be null when the body is JSON null.
        return await response.Content.ReadFromJsonAsync<ClientLicenseDto>();
    }

    /// <summary>
    /// Any non-success status, including 404, logs a warning and gives false.
    /// </summary>
    private async Task<bool> SucceedsAsync(Task<HttpResponseMessage> call, string action)
    {
        var response = await call;
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning("Client licence call '{Action}' failed with {StatusCode}", action, response.StatusCode);
        }

        return response.IsSuccessStatusCode;
    }
}
