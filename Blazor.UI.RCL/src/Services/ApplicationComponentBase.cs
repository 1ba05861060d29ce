namespace Blazor.UI.RCL.Services;

/// <summary>
/// Base class of the application's components (set for every .razor file by _Imports.razor).
/// A component overrides the hooks it needs; the base does nothing in them.
/// </summary>
public abstract class ApplicationComponentBase : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Receives an app notification by its type name, with the payload as JSON and as name/value pairs.
    /// </summary>
    public virtual Task HandleNotificationAsync(string typeName, string? jsonValue, Dictionary<string, string> values)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called when the component's image cache has no room left.
    /// </summary>
    protected virtual Task OnCacheLimitReached()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// The renderer calls only this on an IAsyncDisposable component, so it runs the component's own
    /// Dispose(); a component's own DisposeAsync overrides it or re-declares IAsyncDisposable.
    /// </summary>
    public virtual ValueTask DisposeAsync()
    {
        (this as IDisposable)?.Dispose();
        return ValueTask.CompletedTask;
    }
}
