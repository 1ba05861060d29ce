namespace Blazor.UI.RCL.Components.Pages.Scheduler;

public partial class SchedulerDashboardV2
{
    /// <summary>
    /// An unread alert of the selected client, shown as a chip above the control view.
    /// </summary>
    private sealed class MobileDashboardAlert
    {
        public string Tone { get; init; } = "amber";
        public string ChipLabel { get; init; } = string.Empty;
        public string Message { get; init; } = string.Empty;
    }
}
