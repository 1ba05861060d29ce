/*
 * Runs each delegate at once on the calling thread, with no switch to a UI thread, and returns its
 * task unchanged.
 */
using System;
using System.Threading.Tasks;
using Blazor.UI.RCL.Services.Interfaces;

namespace Blazor.UI.RCL.Services {
    public sealed class ImmediateUiThreadDispatcher : IUiThreadDispatcher {
        public Task RunAsync(Func<Task> action) {
            return action();
        }

        public Task<T> RunAsync<T>(Func<Task<T>> action) {
            return action();
        }
    }
}
