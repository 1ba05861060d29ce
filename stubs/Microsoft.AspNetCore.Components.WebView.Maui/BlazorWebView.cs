// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package, which no registry serves: only the members this program calls.
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Maui.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>
/// A view that hosts Blazor root components in the page named by <see cref="HostPage"/>.
/// The web view itself belongs to the platform handler; when a handler attaches, the view
/// raises <see cref="BlazorWebViewInitializing"/> and then <see cref="BlazorWebViewInitialized"/>.
/// </summary>
public class BlazorWebView : View
{
    public static readonly BindableProperty HostPageProperty =
        BindableProperty.Create(nameof(HostPage), typeof(string), typeof(BlazorWebView));

    /// <summary>The HTML page, relative to the app package, the root components are rendered into.</summary>
    public string? HostPage
    {
        get => (string?)GetValue(HostPageProperty);
        set => SetValue(HostPageProperty, value);
    }

    /// <summary>The components rendered into the host page, each at its selector.</summary>
    public RootComponentsCollection RootComponents { get; } = new();

    public event EventHandler<BlazorWebViewInitializingEventArgs>? BlazorWebViewInitializing;

    public event EventHandler<BlazorWebViewInitializedEventArgs>? BlazorWebViewInitialized;

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
        if (Handler is null)
        {
            return;
        }

        BlazorWebViewInitializing?.Invoke(this, new BlazorWebViewInitializingEventArgs());
        BlazorWebViewInitialized?.Invoke(this, new BlazorWebViewInitializedEventArgs());
    }
}
