/*
 * Declares an empty internal class that holds no state and no behavior.
 */
namespace Blazor.UI.RCL.Components.Scheduler
{
    internal class ScheduledTargetTreeView_TemplateBackup
    {
    }
}
