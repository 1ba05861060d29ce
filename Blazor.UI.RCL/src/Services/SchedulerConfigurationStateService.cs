namespace Blazor.UI.RCL.Services;

/// <summary>
/// Tells the open scheduler views that the saved scheduler configurations changed.
/// </summary>
public class SchedulerConfigurationStateService : ISchedulerConfigurationStateService
{
    public event Func<Task>? ConfigurationsChanged;

    /// <summary>
    /// Awaits every subscriber in turn; with none subscribed nothing happens.
    /// </summary>
    public async Task NotifyConfigurationsChangedAsync()
    {
        var handlers = ConfigurationsChanged;
        if (handlers == null)
        {
            return;
        }

        foreach (Func<Task> handler in handlers.GetInvocationList())
        {
            await handler();
        }
    }
}
