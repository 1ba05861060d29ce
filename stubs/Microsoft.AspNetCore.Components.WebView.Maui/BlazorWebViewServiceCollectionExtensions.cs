// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package, which no registry serves: only the members this program calls.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.JSInterop;
using Microsoft.JSInterop.Infrastructure;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public static class BlazorWebViewServiceCollectionExtensions
{
    /// <summary>
    /// Registers the services that components rendered in a <see cref="BlazorWebView"/> inject:
    /// navigation, navigation interception, scrolling to a location hash and the JS runtime.
    /// Each web view renders in its own scope, so they are scoped.
    /// </summary>
    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
    {
        services.TryAddScoped<NavigationManager, WebViewNavigationManager>();
        services.TryAddScoped<INavigationInterception, WebViewNavigationInterception>();
        services.TryAddScoped<IScrollToLocationHash, WebViewScrollToLocationHash>();
        services.TryAddScoped<IJSRuntime, WebViewJSRuntime>();
        return services;
    }
}

/// <summary>
/// Navigation inside the web view: the app's pages live under one base address and a
/// navigation changes the current address and tells the listeners.
/// </summary>
internal sealed class WebViewNavigationManager : NavigationManager
{
    internal const string AppBaseUri = "app://localhost/";

    public WebViewNavigationManager()
    {
        Initialize(AppBaseUri, AppBaseUri);
    }

    protected override void NavigateToCore(string uri, NavigationOptions options)
    {
        Uri = ToAbsoluteUri(uri).ToString();
        NotifyLocationChanged(isInterceptedLink: false);
    }
}

/// <summary>Links inside the web view are always handled by the router, so there is nothing to switch on.</summary>
internal sealed class WebViewNavigationInterception : INavigationInterception
{
    public Task EnableNavigationInterceptionAsync() => Task.CompletedTask;
}

/// <summary>
/// Scrolling to the element a hash names happens in the page the platform web view shows; with no
/// platform web view attached, an address with a hash fails with that reason.
/// </summary>
internal sealed class WebViewScrollToLocationHash : IScrollToLocationHash
{
    public Task RefreshScrollPositionForHash(string locationAbsolute)
    {
        var hashIndex = locationAbsolute.IndexOf('#');
        if (hashIndex < 0 || hashIndex == locationAbsolute.Length - 1)
        {
            return Task.CompletedTask;
        }

        return Task.FromException(new InvalidOperationException($"Cannot scroll to '{locationAbsolute[(hashIndex + 1)..]}': no platform web view is attached."));
    }
}

/// <summary>
/// The JS runtime of a web view. Calls go to the script of the page the platform web view shows;
/// with no platform web view attached, every call fails with that reason.
/// </summary>
internal sealed class WebViewJSRuntime : JSRuntime
{
    protected override void BeginInvokeJS(long taskId, string identifier, string? argsJson, JSCallResultType resultType, long targetInstanceId)
    {
        throw new InvalidOperationException($"Cannot call JavaScript '{identifier}': no platform web view is attached.");
    }

    protected override void EndInvokeDotNet(DotNetInvocationInfo invocationInfo, in DotNetInvocationResult invocationResult)
    {
        throw new InvalidOperationException("Cannot return a .NET call result to JavaScript: no platform web view is attached.");
    }
}
