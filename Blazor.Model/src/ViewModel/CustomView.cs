namespace Blazor.Model.ViewModel;

/// <summary>
/// A user-saved layout view.
/// Wraps the existing CardLayoutSettings with a name and timestamps.
/// </summary>
public class CustomView
{
    /// <summary>
    /// Matched against DefaultDesktopViewId and DefaultMobileViewId; an empty id never matches a
    /// stored default.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Both timestamps default to UTC at construction, so a deserialized view keeps its stored
    /// values only when the payload carries them.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime ModifiedAt { get; set; } = DateTime.UtcNow;
    public CardLayoutSettings Layout { get; set; } = new();

    /// <summary>
    /// Keyboard shortcut key (1-5) for quick view selection on desktop.
    /// Null if no shortcut is assigned.
    /// </summary>
    public int? ShortcutKey { get; set; }
}

/// <summary>
/// Persists the saved custom views and the optional default view
/// for desktop and mobile.
/// </summary>
public class CustomViewPreferences
{
    /// <summary>
    /// Nothing here enforces MaxSavedViews or unique ids, so callers must check the count and
    /// reject duplicates before adding.
    /// </summary>
    public List<CustomView> SavedViews { get; set; } = new();

    /// <summary>Maximum number of custom views allowed.</summary>
    public const int MaxSavedViews = 5;

    /// <summary>
    /// Optional default desktop view ID. If set, this view will be loaded
    /// when starting in desktop mode, overriding all other desktop preferences.
    /// </summary>
    public string? DefaultDesktopViewId { get; set; }

    /// <summary>
    /// Optional default mobile view ID. If set, this view will be loaded
    /// when starting in mobile/tablet mode, overriding all other mobile preferences.
    /// </summary>
    public string? DefaultMobileViewId { get; set; }
}
