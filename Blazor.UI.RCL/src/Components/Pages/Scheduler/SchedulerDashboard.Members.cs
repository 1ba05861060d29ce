namespace Blazor.UI.RCL.Components.Pages.Scheduler;

public partial class SchedulerDashboard
{
    /// <summary>
    /// Loads the targets of the observatory and equipment the selected client reports, in the
    /// background after a client change; runs on the renderer so the lists it fills are not
    /// written from another thread.
    /// </summary>
    private Task LoadTargetSafetyDataAsync()
    {
        return InvokeAsync(async () =>
        {
            await LoadTargetsAsync();
            StateHasChanged();
        });
    }

    /// <summary>
    /// Loads the targets of the default client's observatory and equipment in the background
    /// during the first load; like LoadTargetSafetyDataAsync it runs on the renderer, since the
    /// target load filters the lists and asks for a render.
    /// </summary>
    private Task LoadScheduledTargetsAsync() => LoadTargetSafetyDataAsync();
}
