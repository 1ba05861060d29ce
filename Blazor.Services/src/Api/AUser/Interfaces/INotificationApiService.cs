/*
 * Declares calls on the current user's notifications: listing, reading one, creating, marking as
 * read, deleting and counting unread ones.
 */
using Shared.Model.DTO.Users;

namespace Blazor.Services.Api.AUser.Interfaces;

public interface INotificationApiService
{
    /// <summary>
    /// The unreadOnly flag defaults to false. The result is nullable, so a null result and an empty
    /// list are different outcomes.
    /// </summary>
    Task<IEnumerable<NotificationDto>?> GetUserNotificationsAsync(bool unreadOnly = false);
    Task<NotificationDto?> GetNotificationByIdAsync(Guid id);
    Task<NotificationDto?> CreateNotificationAsync(NotificationDto notificationDto);
    /// <summary>
    /// Unlike CreateNotificationAsync, this takes the target user id as a separate argument.
    /// </summary>
    Task<NotificationDto?> CreateNotificationForUserAsync(NotificationDto notificationDto, Guid userId);
    Task<NotificationDto?> MarkAsReadAsync(Guid id);
    Task<int> MarkAllAsReadAsync();
    Task<bool> DeleteNotificationAsync(Guid id);
    Task<int> GetUnreadCountAsync();
}
