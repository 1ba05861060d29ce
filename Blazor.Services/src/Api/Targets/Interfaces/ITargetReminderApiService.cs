/*
 * Declares the operations for listing, fetching, saving and deleting target reminders, and for
 * querying triggered reminders.
 */
using Shared.Model.DTO.ATarget;

namespace Blazor.Services.Api.Targets.Interfaces;

/// <summary>
/// Interface for target reminder API service operations.
/// </summary>
public interface ITargetReminderApiService
{
    Task<IEnumerable<TargetReminderDto>> GetUserRemindersAsync();
    /// <summary>
    /// Looks up a reminder by target list item id, not by reminder id.
    /// </summary>
    Task<TargetReminderDto?> GetReminderForTargetAsync(Guid targetListItemId);
    Task<TargetReminderDto> SaveReminderAsync(TargetReminderDto reminderDto);
    Task<bool> DeleteReminderAsync(Guid reminderId);
    Task<IEnumerable<TargetReminderDto>> GetTriggeredRemindersAsync();
}
