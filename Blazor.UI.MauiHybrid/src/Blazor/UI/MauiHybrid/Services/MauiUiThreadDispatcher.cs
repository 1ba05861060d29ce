/*
 * Queues async work on the MAUI main thread and returns at once with a task. That task completes
 * with the work's result or exception through a TaskCompletionSource.
 */
using Blazor.Services.Interfaces;

namespace Blazor.UI.MauiHybrid.Services;

public sealed class MauiUiThreadDispatcher : IUiThreadDispatcher
{
    public Task RunAsync(Func<Task> action)
    {
        // RunContinuationsAsynchronously keeps the caller's continuation from running inline on
        // the main thread when the result or exception is set.
        var completionSource = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                await action();
                completionSource.TrySetResult(null);
            }
            catch (Exception ex)
            {
                completionSource.TrySetException(ex);
            }
        });

        return completionSource.Task;
    }

    public Task<T> RunAsync<T>(Func<Task<T>> action)
    {
        var completionSource = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                var result = await action();
                completionSource.TrySetResult(result);
            }
            catch (Exception ex)
            {
                completionSource.TrySetException(ex);
            }
        });

        return completionSource.Task;
    }
}
