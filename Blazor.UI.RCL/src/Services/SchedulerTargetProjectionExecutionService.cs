using System.Threading;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Application service for scheduler target projection work that can run off the UI thread.
/// </summary>
public sealed class SchedulerTargetProjectionExecutionService : Blazor.UI.RCL.Services.ISchedulerTargetProjectionExecutionService
{
    /// <inheritdoc />
    public Task<SchedulerTargetProjectionResult> ExecuteAsync(
        SchedulerTargetProjectionRequest request,
        CancellationToken cancellationToken)
    {
        // The token only stops the work if it is cancelled before the delegate starts; once
        // BuildProjectionStatic is running it finishes, and the task then completes normally.
        return Task.Run(() => SchedulerTargetProjectionService.BuildProjectionStatic(request), cancellationToken);
    }
}
