using Blazor.Model.ViewModel;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Service for managing card layout preferences and state for generic pages.
/// Layouts are cached in memory and persisted on Save button click only.
/// </summary>
public interface IPageCardLayoutService
{
    /// <summary>
    /// Gets the current card layout settings for a specific page.
    /// Returns default layout if custom layout not set.
    /// </summary>
    Task<CardLayoutSettings> GetLayoutAsync(string pageId, Func<CardLayoutSettings> defaultLayoutFactory, DeviceType? deviceType = null);

    /// <summary>
    /// Saves the card layout settings for a specific page.
    /// Also updates in-memory cache.
    /// </summary>
    Task SaveLayoutAsync(string pageId, CardLayoutSettings layout);

    /// <summary>
    /// Toggles visibility of a card.
    /// </summary>
    Task ToggleCardVisibilityAsync(string pageId, string cardId);

    /// <summary>
    /// Moves a card to a different column.
    /// </summary>
    Task MoveCardToColumnAsync(string pageId, string cardId, int newColumn);

    /// <summary>
    /// Moves a card to a specific position within a column (used for drag and drop).
    /// </summary>
    Task MoveCardToPositionAsync(string pageId, string cardId, int targetColumn, int targetPosition);

    /// <summary>
    /// Moves a card up within its column.
    /// </summary>
    Task MoveCardUpAsync(string pageId, string cardId);

    /// <summary>
    /// Moves a card down within its column.
    /// </summary>
    Task MoveCardDownAsync(string pageId, string cardId);

    /// <summary>
    /// Resets layout to default (all cards visible in original order).
    /// </summary>
    Task ResetToDefaultAsync(string pageId, Func<CardLayoutSettings> defaultLayoutFactory);

    /// <summary>
    /// Notifies subscribers that the layout for a specific page has changed.
    /// </summary>
    Task NotifyLayoutChangedAsync(string pageId);

    /// <summary>
    /// Clears the cached layout for a specific page.
    /// </summary>
    void ClearCache(string pageId);

    /// <summary>
    /// Sets a card-specific option value.
    /// </summary>
    Task SetCardOptionAsync(string pageId, string cardId, string optionKey, object value);

    /// <summary>
    /// Gets a card-specific option value.
    /// </summary>
    T? GetCardOption<T>(CardLayoutSettings layout, string cardId, string optionKey, T? defaultValue = default);

    /// <summary>
    /// Gets all saved views for a specific page.
    /// </summary>
    Task<List<CustomView>> GetSavedViewsAsync(string pageId);

    /// <summary>
    /// Saves the current layout as a named view for a specific page.
    /// </summary>
    Task<CustomView> SaveCustomViewAsync(string pageId, string name, CardLayoutSettings layout);

    /// <summary>
    /// Updates an existing view with new layout and optionally a new name.
    /// </summary>
    Task UpdateCustomViewAsync(string pageId, string viewId, string name, CardLayoutSettings layout);

    /// <summary>
    /// Deletes a saved view.
    /// </summary>
    Task DeleteCustomViewAsync(string pageId, string viewId);

    /// <summary>
    /// Loads the layout from a saved view.
    /// </summary>
    Task<CardLayoutSettings> LoadCustomViewAsync(string pageId, string viewId);

    /// <summary>
    /// Sets the default view for a device type.
    /// </summary>
    Task SetDefaultViewAsync(string pageId, DeviceType deviceType, string viewId);

    /// <summary>
    /// Gets the default view ID for a device type.
    /// </summary>
    Task<string?> GetDefaultViewIdAsync(string pageId, DeviceType deviceType);

    /// <summary>
    /// Sets a keyboard shortcut for a view (1-5 for number keys 1-5).
    /// </summary>
    Task SetViewShortcutAsync(string pageId, string viewId, int? shortcutKey);

    /// <summary>
    /// Gets the view ID associated with a keyboard shortcut.
    /// </summary>
    Task<string?> GetViewIdByShortcutAsync(string pageId, int shortcutKey);

    /// <summary>
    /// Event fired when layout has been successfully saved. Used by generic pages to sync cache.
    /// </summary>
    event Func<string, Task>? LayoutChanged;
}
