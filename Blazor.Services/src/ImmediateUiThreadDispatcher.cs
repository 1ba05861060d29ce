using System;
using System.Threading.Tasks;
using Blazor.Services.Interfaces;

namespace Blazor.Services
{
    /// <summary>
    /// Dispatcher that never marshals: each action starts synchronously on the caller's thread and
    /// its task is handed back unchanged.
    /// </summary>
    public sealed class ImmediateUiThreadDispatcher : IUiThreadDispatcher
    {
        public Task RunAsync(Func<Task> action)
        {
            // Runs the provided asynchronous function immediately on the current thread
            return action();
        }

        public Task<T> RunAsync<T>(Func<Task<T>> action)
        {
            // Runs the provided asynchronous function immediately on the current thread and returns its task
            return action();
        }
    }
}
