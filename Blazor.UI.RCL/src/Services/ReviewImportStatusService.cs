namespace Blazor.UI.RCL.Services;

/// <summary>
/// Holds the state of the running image review/import pass for the current scope.
/// </summary>
public class ReviewImportStatusService
{
    public bool IsRunning { get; private set; }

    public string Status { get; private set; } = string.Empty;

    public int TotalCount { get; private set; }

    /// <summary>
    /// Starts (or restarts, once the real total is known) a pass.
    /// </summary>
    public void Start(string status, int totalCount)
    {
        IsRunning = true;
        Status = status;
        TotalCount = totalCount;
    }

    public void Complete(string status)
    {
        IsRunning = false;
        Status = status;
        TotalCount = 0;
    }
}
