using Blazor.Model.ViewModel;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Executes target-level scheduler projection using merged card-backed inputs.
/// </summary>
public interface ISchedulerTargetProjectionExecutionService
{
    /// <summary>
    /// Computes projected night windows, composition, and observable target ranking.
    /// </summary>
    /// <param name="request">Optional analysis request metadata for cancellation.</param>
    /// <param name="cancellationToken">Operation cancellation token.</param>
    /// <returns>Projection result with target ranking and mixed-frame outputs.</returns>
    Task<SchedulerTargetProjectionResult> ExecuteAsync(
        SchedulerTargetProjectionRequest request,
        CancellationToken cancellationToken);
}
