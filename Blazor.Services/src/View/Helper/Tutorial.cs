namespace Blazor.Services.View.Helper;

/// <summary>
/// One tutorial: what it shows, how it is shown and what makes it appear.
/// </summary>
public class Tutorial
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public TutorialType Type { get; set; }
    public TutorialTrigger Trigger { get; set; }

    /// <summary>
    /// Lower numbers come first.
    /// </summary>
    public int Priority { get; set; }

    /// <summary>
    /// Registered tutorials are active unless switched off.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Id of a tutorial that must be completed first; null or empty for none.
    /// </summary>
    public string? PrerequisiteTutorial { get; set; }

    public List<string> RequiredFeatures { get; set; } = new();

    /// <summary>
    /// When a scheduled tutorial becomes due.
    /// </summary>
    public DateTime? ScheduledDate { get; set; }

    public List<TutorialStep> Steps { get; set; } = new();
}

/// <summary>
/// One step of a tutorial; Element is the CSS selector of what the step points at, if anything.
/// </summary>
public class TutorialStep
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public string? Element { get; set; }
}
