using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.Scheduler.Interfaces;

/// <summary>
/// API service for managing scheduled target panels and per-panel goal tracking.
/// </summary>
public interface IScheduledTargetPanelApiService
{
    /// <summary>
    /// Gets all panels for a scheduled target.
    /// </summary>
    /// <param name="targetId">The scheduled target ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of panels with merged goal details.</returns>
    Task<List<ScheduledTargetPanelDto>> GetPanelsAsync(Guid targetId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a single panel by ID.
    /// </summary>
    /// <param name="panelId">The panel ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The panel with goals.</returns>
    Task<ScheduledTargetPanelDto> GetPanelByIdAsync(Guid panelId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Enables custom per-panel goals for a scheduled target.
    /// </summary>
    /// <param name="targetId">The scheduled target ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task EnableCustomPanelGoalsAsync(Guid targetId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Disables custom per-panel goals and removes all panel-specific configurations.
    /// </summary>
    /// <param name="targetId">The scheduled target ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task DisableCustomPanelGoalsAsync(Guid targetId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates base goal values for a panel.
    /// </summary>
    /// <param name="panelId">The panel ID.</param>
    /// <param name="goals">The updated goals.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task UpdatePanelGoalsAsync(Guid panelId, List<PanelImagingGoalDto> goals, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates custom panel goal configurations.
    /// </summary>
    /// <param name="panelId">The panel ID.</param>
    /// <param name="customGoals">The updated custom goals.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task UpdatePanelCustomGoalsAsync(Guid panelId, List<PanelImagingGoalDto> customGoals, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates base goal completion values only (for use with sequence editing).
    /// </summary>
    /// <param name="panelId">The panel ID.</param>
    /// <param name="baseGoalUpdates">Goals with only completion values populated.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task UpdateBaseGoalCompletionAsync(Guid panelId, List<PanelImagingGoalDto> baseGoalUpdates, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates base goal completion values for all panels in a scheduled target in a single batch operation.
    /// This is more efficient than calling UpdateBaseGoalCompletionAsync for each panel individually.
    /// </summary>
    /// <param name="targetId">The scheduled target ID.</param>
    /// <param name="panelGoalUpdates">Dictionary of panel IDs to their updated base goal lists.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task UpdateAllPanelsBaseGoalCompletionAsync(Guid targetId, Dictionary<Guid, List<PanelImagingGoalDto>> panelGoalUpdates, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates panel properties (cost/weight, enabled status).
    /// </summary>
    /// <param name="panelId">The panel ID.</param>
    /// <param name="updateDto">The property updates.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task UpdatePanelPropertiesAsync(Guid panelId, UpdatePanelPropertiesDto updateDto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates properties for all panels in a scheduled target in a single batch operation.
    /// This is more efficient than calling UpdatePanelPropertiesAsync for each panel individually.
    /// </summary>
    /// <param name="targetId">The scheduled target ID.</param>
    /// <param name="panelUpdates">Dictionary of panel IDs to their updated properties.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task UpdateAllPanelsPropertiesAsync(Guid targetId, Dictionary<Guid, UpdatePanelPropertiesDto> panelUpdates, CancellationToken cancellationToken = default);

    /// <summary>
    /// Bulk updates all panels in a target with the same property values.
    /// </summary>
    /// <param name="targetId">The scheduled target ID.</param>
    /// <param name="bulkUpdate">The bulk update to apply to all panels.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task BulkUpdatePanelsAsync(Guid targetId, BulkPanelUpdateDto bulkUpdate, CancellationToken cancellationToken = default);

    /// <summary>
    /// Regenerates panels based on current target coordinates and settings.
    /// Useful after updating target selection parameters.
    /// </summary>
    /// <param name="targetId">The scheduled target ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task RegeneratePanelsAsync(Guid targetId, CancellationToken cancellationToken = default);
}
