using Blazor.Model.ViewModel;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Service for managing card layout preferences and state.
/// Uses GlobalSettings API: global_settings (category: layout, key: user_card_layout).
/// </summary>
public interface ICardLayoutService
{
    /// <summary>
    /// Gets the current card layout settings.
    /// Returns default layout if custom layout not set.
    /// </summary>
    Task<CardLayoutSettings> GetLayoutAsync(DeviceType? deviceType = null);

    /// <summary>
    /// Saves the card layout settings.
    /// </summary>
    Task SaveLayoutAsync(CardLayoutSettings layout);

    /// <summary>
    /// Toggles visibility of a card.
    /// </summary>
    Task ToggleCardVisibilityAsync(string cardId);

    /// <summary>
    /// Moves a card to a different column.
    /// </summary>
    Task MoveCardToColumnAsync(string cardId, int newColumn);

    /// <summary>
    /// Moves a card to a specific position within a column.
    /// </summary>
    Task MoveCardToPositionAsync(string cardId, int targetColumn, int targetPosition);

    /// <summary>
    /// Moves a card up within its column.
    /// </summary>
    Task MoveCardUpAsync(string cardId);

    /// <summary>
    /// Moves a card down within its column.
    /// </summary>
    Task MoveCardDownAsync(string cardId);

    /// <summary>
    /// Resets layout to default (all cards visible in original order).
    /// </summary>
    Task ResetToDefaultAsync();

    /// <summary>
    /// Notifies subscribers that the layout has changed.
    /// </summary>
    Task NotifyLayoutChangedAsync();

    /// <summary>
    /// Gets all saved custom views.
    /// </summary>
    Task<List<CustomView>> GetSavedViewsAsync();

    /// <summary>
    /// Saves the current layout as a named view.
    /// </summary>
    Task<CustomView> SaveCustomViewAsync(string name, CardLayoutSettings layout);

    /// <summary>
    /// Updates an existing view with new layout and optionally a new name.
    /// </summary>
    Task UpdateCustomViewAsync(string viewId, string name, CardLayoutSettings layout);

    /// <summary>
    /// Deletes a saved view.
    /// </summary>
    Task DeleteCustomViewAsync(string viewId);

    /// <summary>
    /// Loads the layout from a saved view.
    /// </summary>
    Task<CardLayoutSettings> LoadCustomViewAsync(string viewId);

    /// <summary>
    /// Sets the default view for a device type.
    /// </summary>
    Task SetDefaultViewAsync(DeviceType deviceType, string viewId);

    /// <summary>
    /// Gets the default view ID for a device type.
    /// </summary>
    Task<string?> GetDefaultViewIdAsync(DeviceType deviceType);

    /// <summary>
    /// Detects device type change and loads appropriate default view.
    /// </summary>
    Task HandleDeviceTypeChangeAsync();

    /// <summary>
    /// Updates the current device type and applies appropriate layout.
    /// </summary>
    Task UpdateDeviceTypeAsync(DeviceType deviceType);

    /// <summary>
    /// Event fired when layout has been successfully saved. Used by generic pages to sync cache.
    /// </summary>
    event Func<Task>? LayoutChanged;
}
