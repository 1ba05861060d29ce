/*
 * Wraps the imaging-goal endpoints under api/scheduler/imaging-goals. Listing by target maps 404
 * to an empty list and throws on other failures. The single-goal calls start their request and
 * pass the pending task to ReadAsync, which maps 404 and every other failure to null, logging only
 * the latter. No call takes a cancellation token.
 */
using System.Net;
using System.Net.Http.Json;
using Blazor.Services.Api.Scheduler.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.Scheduler;

/// <summary>
/// API service for the imaging goals of scheduled targets on the "WebAPI" client.
/// </summary>
public class ImagingGoalApiService : IImagingGoalApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ImagingGoalApiService> _logger;
    private const string BaseUrl = "api/scheduler/imaging-goals";

    public ImagingGoalApiService(HttpClient httpClient, ILogger<ImagingGoalApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public async Task<List<ImagingGoalDto>> GetByTargetAsync(Guid targetId)
    {
        var response = await _httpClient.GetAsync($"{BaseUrl}/target/{targetId}");
        // A target with no goals, or an unknown target, both read as an empty list.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return new List<ImagingGoalDto>();
        }

        // Any other failure throws HttpRequestException; a JSON body of null still becomes an
        // empty list.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<List<ImagingGoalDto>>() ?? new List<ImagingGoalDto>();
    }

    /// <inheritdoc/>
    public Task<ImagingGoalDto?> GetByIdAsync(Guid goalId) => ReadAsync(_httpClient.GetAsync($"{BaseUrl}/{goalId}"), "get");

    /// <inheritdoc/>
    public Task<ImagingGoalDto?> UpdateAsync(ImagingGoalDto goal) => ReadAsync(_httpClient.PutAsJsonAsync($"{BaseUrl}/{goal.Id}", goal), "update");

    /// <inheritdoc/>
    public Task<ImagingGoalDto?> AddAsync(Guid targetId, ImagingGoalDto goal) => ReadAsync(_httpClient.PostAsJsonAsync($"{BaseUrl}/target/{targetId}", goal), "add");

    /// <summary>
    /// Both 404 and other failed statuses give null, so get, update and add cannot tell "not found"
    /// from "failed" by the result.
    /// </summary>
    private async Task<ImagingGoalDto?> ReadAsync(Task<HttpResponseMessage> call, string action)
    {
        var response = await call;
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Imaging goal {Action} failed with {StatusCode}", action, response.StatusCode);
            return null;
        }

        // A JSON body of null also gives null.
        return await response.Content.ReadFromJsonAsync<ImagingGoalDto>();
    }
}
