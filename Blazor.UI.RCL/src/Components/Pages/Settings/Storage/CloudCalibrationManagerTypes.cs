namespace Blazor.UI.RCL.Components.Pages.Settings.Storage
{
    /// <summary>
    /// The tabs of the cloud service admin area of the calibration manager. Uploads holds the
    /// calibration masters (the workspace's "Masters").
    /// </summary>
    public enum CloudServiceAdminTab
    {
        Uploads,
        Calibration,
        Storage,
        Exports
    }

    /// <summary>
    /// A cloud storage scope waiting for the user to confirm its deletion.
    /// </summary>
    public sealed class PendingCloudScopeDelete
    {
        public Guid ScheduledTargetId { get; init; }
        public Guid? ImagingGoalId { get; init; }
        public string Label { get; init; } = string.Empty;
    }
}
