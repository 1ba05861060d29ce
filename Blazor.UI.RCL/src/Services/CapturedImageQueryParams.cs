namespace Blazor.UI.RCL.Services;

/// <summary>
/// Which captures a captured-images view lists: one target, optionally one filter and sessions.
/// </summary>
public class CapturedImageQueryParams
{
    public string? TargetName { get; set; }
    public string? FilterName { get; set; }
    public List<Guid>? ImagingSessionIds { get; set; }
}
