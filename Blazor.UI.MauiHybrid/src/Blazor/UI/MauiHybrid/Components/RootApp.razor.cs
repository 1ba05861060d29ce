/*
 * Renders the app's root: the Routes component inside an error boundary that sends any exception
 * it catches during rendering to StartupDiagnostics. It also logs lifecycle points to trace
 * startup.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Blazor.UI.MauiHybrid.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.MauiHybrid.Components;

public class StartupLoggingErrorBoundary : ErrorBoundary
{
    /// <summary>
    /// Overriding this replaces the base boundary's own error logging. The boundary still shows its
    /// error content after the returned task completes.
    /// </summary>
    protected override Task OnErrorAsync(Exception exception)
    {
        StartupDiagnostics.Log(exception, "StartupLoggingErrorBoundary captured an exception during Blazor root rendering");
        return Task.CompletedTask;
    }
}

public class RootApp : ApplicationComponentBase
{
    [Inject] IStringLocalizer<AppRes> localizer { get; set; } = default!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<StartupLoggingErrorBoundary>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.OpenComponent<Routes>(2);
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        StartupDiagnostics.Log("RootApp.OnInitialized entered");
        StartupDiagnostics.Log("RootApp.OnInitialized completed");
    }

    /// <summary>
    /// Runs after every render of the root; firstRender is true only the first time.
    /// </summary>
    protected override Task OnAfterRenderAsync(bool firstRender)
    {
        StartupDiagnostics.Log($"RootApp.OnAfterRenderAsync firstRender={firstRender}");
        return Task.CompletedTask;
    }
}
