/*
 * Sets up app routing. Authentication state cascades to a Router that looks for routable pages in
 * this app's assembly and in the shared library's assembly. A matched route shows either the
 * inherited SubscriptionGateView or an authorization-checked page in MainLayout. In both cases
 * focus then moves to the first h1. An unmatched address gets a not-found alert in the same
 * layout. The base class's logging hooks write to StartupDiagnostics.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Blazor.UI.MauiHybrid.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.MauiHybrid.Components;

public class Routes : SubscriptionGatedRoutesBase
{
    [Inject] IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// These entries are logged at construction, before injected properties such as the localizer
    /// are set.
    /// </summary>
    public Routes()
    {
        StartupDiagnostics.Log("Routes constructor entered");
        StartupDiagnostics.Log("Routes constructor completed");
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<CascadingAuthenticationState>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
            __builder2.OpenComponent<Microsoft.AspNetCore.Components.Routing.Router>(2);
            __builder2.AddComponentParameter(3, "AppAssembly", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Reflection.Assembly>(typeof(MauiProgram).Assembly));
            // Pages defined in the shared component library can be routed to only because its
            // assembly is listed here next to the app's own.
            __builder2.AddComponentParameter(4, "AdditionalAssemblies", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Reflection.Assembly>>(new[] { typeof(Blazor.UI.RCL.Components.Layout.MainLayout).Assembly }));
            __builder2.AddAttribute(5, "Found", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.RouteData>)((routeData) => (__builder3) => {
                // When the inherited SubscriptionGateView is non-null, it is rendered instead of
                // the matched page. The page's authorization check is then skipped, but
                // FocusOnNavigate below still runs.
                if (SubscriptionGateView is { } gateView)
                {
                    __builder3.AddContent(6, gateView);
                }
                else
                {
                    // Shows the matched page only if its authorization requirements are met.
                    // MainLayout wraps any page that declares no layout of its own.
                    __builder3.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeRouteView>(33);
                    __builder3.AddComponentParameter(34, "RouteData", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RouteData>(routeData));
                    __builder3.AddComponentParameter(35, "DefaultLayout", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Type>(typeof(Blazor.UI.RCL.Components.Layout.MainLayout)));
                    __builder3.AddAttribute(36, "NotAuthorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder4) => {
                        // A null identity makes the comparison true, just like an unauthenticated
                        // one, so both get the Login component. A signed-in user who still fails
                        // the policy sees the alert instead.
                        if (context.User.Identity?.IsAuthenticated != true)
                        {
                            __builder4.OpenComponent<Blazor.UI.RCL.Components.Authentication.Login>(37);
                            __builder4.CloseComponent();
                        }
                        else
                        {
                            __builder4.AddMarkupContent(38, "<p role=\"alert\">You are not authorized to access this resource.</p>");
                        }
                    }
                    ));
                    __builder3.CloseComponent();
                }
                // Added after both the gate and page branches, so focus moves to the first h1
                // element after every matched navigation.
                __builder3.OpenComponent<Microsoft.AspNetCore.Components.Routing.FocusOnNavigate>(39);
                __builder3.AddComponentParameter(40, "RouteData", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RouteData>(routeData));
                __builder3.AddComponentParameter(41, "Selector", (object)"h1");
                __builder3.CloseComponent();
            }
            ));
            // Rendered when no component in either scanned assembly claims the current address. It
            // sets the page title and shows the alert inside MainLayout.
            __builder2.AddAttribute(42, "NotFound", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(43);
                __builder3.AddAttribute(44, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(45, "Not found");
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(46, "\r\n            ");
                __builder3.OpenComponent<Microsoft.AspNetCore.Components.LayoutView>(47);
                __builder3.AddComponentParameter(48, "Layout", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Type>(typeof(Blazor.UI.RCL.Components.Layout.MainLayout)));
                __builder3.AddAttribute(49, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddMarkupContent(50, "<p role=\"alert\">Sorry, there\'s nothing at this address.</p>");
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Both overloads send the base class's diagnostics, with or without an exception, to
    /// StartupDiagnostics.
    /// </summary>
    protected override void Log(string message) => StartupDiagnostics.Log(message);

    protected override void Log(Exception exception, string message) => StartupDiagnostics.Log(exception, message);
}
