namespace Blazor.Model.SessionData;

/// <summary>
/// Represents a navigation context that can be restored when returning to a page.
/// </summary>
public class NavigationContext
{
    /// <summary>
    /// Name of the target/object being viewed (optional)
    /// </summary>
    public string? TargetName { get; set; }

    /// <summary>
    /// The source page identifier (e.g., "skyatlas", "alltargets")
    /// </summary>
    public string SourcePage { get; set; } = string.Empty;

    /// <summary>
    /// Display title for the source page
    /// </summary>
    public string SourceTitle { get; set; } = string.Empty;

    /// <summary>
    /// The URL to return to when clicking "Back to [Page]"
    /// Includes query parameters needed to restore context
    /// </summary>
    public string SourceUrl { get; set; } = string.Empty;

    /// <summary>
    /// Optional parameters to restore when returning to source
    /// </summary>
    public Dictionary<string, string> Parameters { get; set; } = new();

    /// <summary>
    /// Timestamp when this context was created
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
