namespace Blazor.UI.RCL.Services.Interfaces;

/// <summary>
/// Executes an operation on the host UI thread and asynchronously waits for its result.
/// </summary>
public interface IUiThreadDispatcher
{
    /// <summary>
    /// Runs an operation with no return value on the UI thread.
    /// </summary>
    Task RunAsync(Func<Task> action);

    /// <summary>
    /// Runs an operation on the UI thread and returns its result.
    /// </summary>
    Task<T> RunAsync<T>(Func<Task<T>> action);
}
