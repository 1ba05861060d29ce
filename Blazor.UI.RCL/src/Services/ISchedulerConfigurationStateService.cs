/*
 * Declares an event and a notify call for scheduler configuration changes.
 */
namespace Blazor.UI.RCL.Services;

public interface ISchedulerConfigurationStateService
{
    event Func<Task>? ConfigurationsChanged;

    Task NotifyConfigurationsChangedAsync();
}
