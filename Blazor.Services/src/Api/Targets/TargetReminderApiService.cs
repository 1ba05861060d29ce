using System.Net.Http.Json;
using Blazor.Services.Api.Targets.Interfaces;
using Shared.Model.DTO.ATarget;

namespace Blazor.Services.Api.Targets;

/// <summary>
/// API service for managing target reminders via HTTP requests.
/// Provides methods to interact with the TargetReminder controller endpoints.
/// </summary>
public class TargetReminderApiService : ITargetReminderApiService
{
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Relative path, resolved against the injected HttpClient's BaseAddress.
    /// </summary>
    private const string BaseUrl = "api/targetreminder";

    /// <summary>
    /// Initializes a new instance of the <see cref="TargetReminderApiService"/> class.
    /// </summary>
    /// <param name="httpClient">The HTTP client for making API requests.</param>
    public TargetReminderApiService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// Retrieves all reminders for the current user.
    /// </summary>
    /// <returns>An enumerable collection of target reminder DTOs.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<IEnumerable<TargetReminderDto>> GetUserRemindersAsync()
    {
        var response = await _httpClient.GetAsync(BaseUrl);
        response.EnsureSuccessStatusCode();

        var reminders = await response.Content.ReadFromJsonAsync<IEnumerable<TargetReminderDto>>();
        return reminders ?? Enumerable.Empty<TargetReminderDto>();
    }

    /// <summary>
    /// Retrieves reminders for a specific target list item.
    /// </summary>
    /// <param name="targetListItemId">The target list item identifier.</param>
    /// <returns>The reminder DTO if found; otherwise, null.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<TargetReminderDto?> GetReminderForTargetAsync(Guid targetListItemId)
    {
        var response = await _httpClient.GetAsync($"{BaseUrl}/target/{targetListItemId}");

        // A target with no reminder comes back as 404 and is returned as null instead of thrown.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<TargetReminderDto>();
    }

    /// <summary>
    /// Creates or updates a reminder for a target.
    /// </summary>
    /// <param name="reminderDto">The reminder DTO.</param>
    /// <returns>The created or updated reminder DTO.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<TargetReminderDto> SaveReminderAsync(TargetReminderDto reminderDto)
    {
        // The same POST handles both create and update; which one happens is decided from the
        // DTO's contents, not by the HTTP verb.
        var response = await _httpClient.PostAsJsonAsync(BaseUrl, reminderDto);
        response.EnsureSuccessStatusCode();

        // A success response whose body is JSON "null" throws, so the non-nullable result type
        // always holds.
        return await response.Content.ReadFromJsonAsync<TargetReminderDto>()
            ?? throw new InvalidOperationException("Failed to save reminder");
    }

    /// <summary>
    /// Deletes a reminder.
    /// </summary>
    /// <param name="reminderId">The reminder identifier.</param>
    /// <returns>True if the reminder was successfully deleted; otherwise, false.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<bool> DeleteReminderAsync(Guid reminderId)
    {
        var response = await _httpClient.DeleteAsync($"{BaseUrl}/{reminderId}");
        // Any failure status, including 404, becomes false; no exception is thrown for an HTTP
        // error.
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Gets all reminders that have been triggered (endDateTime has passed).
    /// These are reminders that should appear in "My Current Targets" section.
    /// </summary>
    /// <returns>An enumerable collection of triggered reminder DTOs.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<IEnumerable<TargetReminderDto>> GetTriggeredRemindersAsync()
    {
        var response = await _httpClient.GetAsync($"{BaseUrl}/triggered");
        response.EnsureSuccessStatusCode();

        var reminders = await response.Content.ReadFromJsonAsync<IEnumerable<TargetReminderDto>>();
        // A null body is returned as an empty sequence, so callers never get null from this call.
        return reminders ?? Enumerable.Empty<TargetReminderDto>();
    }
}
