using System;

namespace Blazor.Services.Interfaces
{
    /// <summary>
    /// Marshalls work items onto the Blazor rendering synchronization context.
    /// Useful for background event handlers that need to mutate component state.
    /// </summary>
    public interface IUiThreadDispatcher
    {
        /// <summary>
        /// Runs the asynchronous action on the rendering context and completes when that action
        /// completes.
        /// </summary>
        Task RunAsync(Func<Task> action);

        /// <summary>
        /// Same as the other overload, but returns the action's result to the caller.
        /// </summary>
        Task<T> RunAsync<T>(Func<Task<T>> action);
    }
}
