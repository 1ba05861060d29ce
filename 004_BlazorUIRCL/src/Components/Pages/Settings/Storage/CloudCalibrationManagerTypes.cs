namespace Blazor.UI.RCL.Components.Pages.Settings.Storage
{
    /// <summary>
    /// The tabs of the cloud service admin area of the calibration manager.
    /// </summary>
    public enum CloudServiceAdminTab
    {
        Uploads
    }

    /// <summary>
    /// A cloud storage scope waiting for the user to confirm its deletion.
    /// </summary>
    public sealed class PendingCloudScopeDelete
    {
    }
}
