/*
 * Gives the Blazor client typed calls to the notifications API, backed by an injected HttpClient.
 * The calls list, fetch, create, create-for-user, mark read, mark all read, delete and count
 * unread. Every response body is read as a string and deserialized with one shared options
 * instance. Transport or status failures (HttpRequestException) and malformed bodies
 * (JsonException) are logged and rethrown as ApplicationException with a user-facing message and
 * the original as inner exception. A 404 is handled apart from other failures in the by-id fetch,
 * mark-as-read and delete calls.
 */
using System.Net.Http.Json;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using Blazor.Services.Api.AUser.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Users;

namespace Blazor.Services.Api.AUser;

public class NotificationApiService : INotificationApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<NotificationApiService> _logger;
    /// <summary>
    /// These options are built once per instance and reused for every response. Case-insensitive
    /// matching and string enum conversion let the client accept enum values sent as names as well
    /// as numbers.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    public NotificationApiService(HttpClient httpClient, ILogger<NotificationApiService> logger)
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

    /// <inheritdoc />
    public async Task<IEnumerable<NotificationDto>> GetUserNotificationsAsync(bool unreadOnly = false)
    {
        try
        {
            _logger.LogDebug("Fetching notifications from API, unreadOnly: {UnreadOnly}", unreadOnly);

            // Only the unread filter changes the query. The default call omits the parameter and
            // leaves filtering to the server's default.
            var endpoint = unreadOnly
                ? "api/notifications?unreadOnly=true"
                : "api/notifications";

            var response = await _httpClient.GetAsync(endpoint);
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            // A body of JSON null becomes an empty sequence, so callers never get null on success.
            var notifications = JsonSerializer.Deserialize<IEnumerable<NotificationDto>>(content, _jsonOptions)
                ?? Array.Empty<NotificationDto>();

            _logger.LogInformation("Successfully retrieved notifications from API");
            return notifications;
        }
        catch (HttpRequestException ex)
        {
            // Only these two exception types are wrapped. Others, such as a TaskCanceledException
            // from a timeout, propagate unwrapped and unlogged.
            _logger.LogError(ex, "Error retrieving notifications from API");
            throw new ApplicationException("Failed to retrieve notifications. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing notifications from API response");
            throw new ApplicationException("Error processing notification data. Please try again later.", ex);
        }
    }

    /// <inheritdoc />
    public async Task<NotificationDto?> GetNotificationByIdAsync(Guid id)
    {
        try
        {
            _logger.LogDebug("Fetching notification with ID: {NotificationId} from API", id);

            var response = await _httpClient.GetAsync($"api/notifications/{id}");

            // The 404 check comes before EnsureSuccessStatusCode, so a missing notification
            // returns null instead of throwing. Other error statuses still throw and are wrapped.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _logger.LogWarning("Notification with ID {NotificationId} not found", id);
                return null;
            }

            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            var notification = JsonSerializer.Deserialize<NotificationDto>(content, _jsonOptions);

            _logger.LogInformation("Successfully retrieved notification with ID: {NotificationId} from API", id);
            return notification;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving notification with ID: {NotificationId} from API", id);
            throw new ApplicationException($"Failed to retrieve notification with ID {id}. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing notification with ID: {NotificationId} from API response", id);
            throw new ApplicationException("Error processing notification data. Please try again later.", ex);
        }
    }

    /// <inheritdoc />
    public async Task<NotificationDto?> CreateNotificationAsync(NotificationDto notificationDto)
    {
        try
        {
            // This check sits inside the try, but ArgumentNullException matches neither catch
            // clause, so it reaches the caller as is and without a log entry.
            if (notificationDto == null)
            {
                throw new ArgumentNullException(nameof(notificationDto));
            }

            _logger.LogDebug("Creating new notification via API");

            // The outgoing body uses HttpClient's default JSON settings, not _jsonOptions. Only
            // the response is read with the shared options.
            var response = await _httpClient.PostAsJsonAsync("api/notifications", notificationDto);
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            var createdNotification = JsonSerializer.Deserialize<NotificationDto>(content, _jsonOptions);

            // The id is read with ?. because a JSON null body deserializes to null and is returned
            // as null.
            _logger.LogInformation("Successfully created new notification with ID: {NotificationId} via API", createdNotification?.Id);
            return createdNotification;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error creating notification via API");
            throw new ApplicationException("Failed to create notification. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing created notification from API response");
            throw new ApplicationException("Error processing notification data. Please try again later.", ex);
        }
    }

    /// <inheritdoc />
    public async Task<NotificationDto?> CreateNotificationForUserAsync(NotificationDto notificationDto, Guid userId)
    {
        try
        {
            if (notificationDto == null)
            {
                throw new ArgumentNullException(nameof(notificationDto));
            }

            _logger.LogDebug("Creating new notification for user {UserId} via API", userId);

            // The target user id is part of the route. The notification body is sent unchanged.
            var response = await _httpClient.PostAsJsonAsync($"api/notifications/for-user/{userId}", notificationDto);
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            var createdNotification = JsonSerializer.Deserialize<NotificationDto>(content, _jsonOptions);

            _logger.LogInformation(
                "Successfully created new notification with ID: {NotificationId} for user {UserId} via API",
                createdNotification?.Id,
                userId);
            return createdNotification;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error creating notification for user {UserId} via API", userId);
            throw new ApplicationException($"Failed to create notification for user {userId}. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing created notification from API response");
            throw new ApplicationException("Error processing notification data. Please try again later.", ex);
        }
    }

    /// <inheritdoc />
    public async Task<NotificationDto?> MarkAsReadAsync(Guid id)
    {
        try
        {
            _logger.LogDebug("Marking notification with ID: {NotificationId} as read via API", id);

            // The PUT carries no content. The route alone identifies the notification.
            var response = await _httpClient.PutAsync($"api/notifications/{id}/read", null);

            // As with the fetch by id, a 404 returns null before the status check, so callers must
            // treat null as "not found".
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _logger.LogWarning("Notification with ID {NotificationId} not found during mark as read", id);
                return null;
            }

            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            var updatedNotification = JsonSerializer.Deserialize<NotificationDto>(content, _jsonOptions);

            _logger.LogInformation("Successfully marked notification with ID: {NotificationId} as read via API", id);
            return updatedNotification;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error marking notification with ID: {NotificationId} as read via API", id);
            throw new ApplicationException($"Failed to mark notification with ID {id} as read. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing updated notification from API response");
            throw new ApplicationException("Error processing notification data. Please try again later.", ex);
        }
    }

    /// <inheritdoc />
    public async Task<int> MarkAllAsReadAsync()
    {
        try
        {
            _logger.LogDebug("Marking all notifications as read via API");

            var response = await _httpClient.PutAsync("api/notifications/mark-all-read", null);
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            // The body is expected to be a bare JSON number. For example, "3" yields 3, while an
            // object or null raises JsonException and is wrapped.
            var count = JsonSerializer.Deserialize<int>(content, _jsonOptions);

            _logger.LogInformation("Successfully marked {Count} notifications as read via API", count);
            return count;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error marking all notifications as read via API");
            throw new ApplicationException("Failed to mark all notifications as read. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing result from API response");
            throw new ApplicationException("Error processing result. Please try again later.", ex);
        }
    }

    /// <inheritdoc />
    public async Task<bool> DeleteNotificationAsync(Guid id)
    {
        try
        {
            _logger.LogDebug("Deleting notification with ID: {NotificationId} via API", id);

            // No body is read here, so there is no JsonException catch. Success is known from the
            // status alone.
            var response = await _httpClient.DeleteAsync($"api/notifications/{id}");

            // A 404 maps to false and any other success to true. Other failing statuses throw
            // through EnsureSuccessStatusCode and are wrapped.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _logger.LogWarning("Notification with ID {NotificationId} not found during deletion", id);
                return false;
            }

            response.EnsureSuccessStatusCode();

            _logger.LogInformation("Successfully deleted notification with ID: {NotificationId} via API", id);
            return true;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error deleting notification with ID: {NotificationId} via API", id);
            throw new ApplicationException($"Failed to delete notification with ID {id}. Please try again later.", ex);
        }
    }

    /// <inheritdoc />
    public async Task<int> GetUnreadCountAsync()
    {
        try
        {
            _logger.LogDebug("Getting unread notification count via API");

            var response = await _httpClient.GetAsync("api/notifications/unread-count");
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            // As with the mark-all count, the unread count is deserialized from a bare numeric
            // body.
            var count = JsonSerializer.Deserialize<int>(content, _jsonOptions);

            _logger.LogInformation("Successfully retrieved unread notification count: {Count} via API", count);
            return count;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error getting unread notification count via API");
            throw new ApplicationException("Failed to get unread notification count. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing unread count from API response");
            throw new ApplicationException("Error processing unread count. Please try again later.", ex);
        }
    }
}
