using Blazor.Model.SessionData;
using Blazor.Services.Api.Subscription;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Blazor.UI.MauiHybrid.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Globalization;

namespace Blazor.UI.MauiHybrid.Components;

public class Routes : ApplicationComponentBase, IDisposable
{
    [Inject] SessionData SessionData { get; set; } = default!;
    [Inject] NavigationManager NavigationManager { get; set; } = default!;
    [Inject] ISubscriptionApiService SubscriptionService { get; set; } = default!;
    [Inject] AuthenticationStateProvider AuthenticationStateProvider { get; set; } = default!;
    [Inject] IStringLocalizer<AppRes> localizer { get; set; } = default!;

    private bool _subscriptionGateChecked;
    private bool _routeBlockedBySubscription;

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
            __builder2.AddComponentParameter(4, "AdditionalAssemblies", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Reflection.Assembly>>(new[] { typeof(Blazor.UI.RCL.Components.Layout.MainLayout).Assembly }));
            __builder2.AddAttribute(5, "Found", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.RouteData>)((routeData) => (__builder3) => {
                if (!_subscriptionGateChecked)
                {
                    __builder3.OpenComponent<Microsoft.AspNetCore.Components.LayoutView>(6);
                    __builder3.AddComponentParameter(7, "Layout", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Type>(typeof(Blazor.UI.RCL.Components.Layout.MainLayout)));
                    __builder3.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(9, "<div class=\"min-h-[40vh] flex items-center justify-center text-sm text-gray-500\">\n                        Checking subscription...\n                    </div>");
                    }
                    ));
                    __builder3.CloseComponent();
                }
                else if (_routeBlockedBySubscription)
                {
                    __builder3.OpenComponent<Microsoft.AspNetCore.Components.LayoutView>(10);
                    __builder3.AddComponentParameter(11, "Layout", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Type>(typeof(Blazor.UI.RCL.Components.Layout.MainLayout)));
                    __builder3.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenElement(13, "div");
                        __builder4.AddAttribute(14, "class", "rounded-3xl border border-rose-300/45 bg-white/95 p-6 shadow-lg dark:border-rose-400/25 dark:bg-slate-900/95");
                        __builder4.OpenElement(15, "div");
                        __builder4.AddAttribute(16, "class", "max-w-2xl space-y-4");
                        __builder4.OpenElement(17, "div");
                        __builder4.OpenElement(18, "h2");
                        __builder4.AddAttribute(19, "class", "text-xl font-semibold text-slate-900 dark:text-slate-50");
                        __builder4.AddContent(20, 
                                                                    GetLockedRouteContent().Title
                        );
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(21, "\n                                ");
                        __builder4.OpenElement(22, "p");
                        __builder4.AddAttribute(23, "class", "mt-2 text-sm text-slate-600 dark:text-slate-300");
                        __builder4.AddContent(24, 
                                                                     GetLockedRouteContent().Description
                        );
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(25, "\n                            ");
                        __builder4.OpenElement(26, "div");
                        __builder4.AddAttribute(27, "class", "flex flex-wrap items-center gap-3");
                        __builder4.OpenElement(28, "button");
                        __builder4.AddAttribute(29, "type", "button");
                        __builder4.AddAttribute(30, "class", "inline-flex items-center rounded-full bg-rose-600 px-4 py-2 text-sm font-semibold text-white transition hover:bg-rose-700");
                        __builder4.AddAttribute(31, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                         OpenProfile
                        ));
                        __builder4.AddContent(32, 
                                                  GetLockedRouteContent().PrimaryActionText
                        );
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                    }
                    ));
                    __builder3.CloseComponent();
                }
                else
                {
                    __builder3.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeRouteView>(33);
                    __builder3.AddComponentParameter(34, "RouteData", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RouteData>(routeData));
                    __builder3.AddComponentParameter(35, "DefaultLayout", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Type>(typeof(Blazor.UI.RCL.Components.Layout.MainLayout)));
                    __builder3.AddAttribute(36, "NotAuthorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder4) => {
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
                __builder3.OpenComponent<Microsoft.AspNetCore.Components.Routing.FocusOnNavigate>(39);
                __builder3.AddComponentParameter(40, "RouteData", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RouteData>(routeData));
                __builder3.AddComponentParameter(41, "Selector", (object)"h1");
                __builder3.CloseComponent();
            }
            ));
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

    protected override async Task OnInitializedAsync()
    {
        StartupDiagnostics.Log("Routes.OnInitializedAsync entered");
        NavigationManager.LocationChanged += OnLocationChanged;
        StartupDiagnostics.Log("Routes.OnInitializedAsync subscribed to NavigationManager.LocationChanged");
        await EvaluateSubscriptionGateAsync();
        StartupDiagnostics.Log("Routes.OnInitializedAsync completed");
    }

    private async void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        StartupDiagnostics.Log($"Routes.OnLocationChanged triggered uri={e.Location}");
        await InvokeAsync(EvaluateSubscriptionGateAsync);
    }

    private async Task EvaluateSubscriptionGateAsync()
    {
        try
        {
            var currentPath = GetCurrentPath();
            StartupDiagnostics.Log($"Routes.EvaluateSubscriptionGateAsync entered path='{currentPath}'");
            _subscriptionGateChecked = false;
            _routeBlockedBySubscription = false;
            StartupDiagnostics.Log("Routes subscription gate reset");

            StartupDiagnostics.Log("Routes awaiting AuthenticationStateProvider.GetAuthenticationStateAsync()");
            var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            StartupDiagnostics.Log($"Routes auth state resolved authenticated={authState.User.Identity?.IsAuthenticated ?? false} user={authState.User.Identity?.Name ?? "(anonymous)"}");
            if (authState.User.Identity?.IsAuthenticated != true)
            {
                _subscriptionGateChecked = true;
                StartupDiagnostics.Log("Routes subscription gate opened for anonymous user");
                return;
            }

            if (SubscriptionFeatureAccess.IsAllowedWithoutPaidAccess(currentPath, false))
            {
                _subscriptionGateChecked = true;
                StartupDiagnostics.Log($"Routes path '{currentPath}' allowed without paid subscription");
                return;
            }

            StartupDiagnostics.Log($"Routes requesting subscription for path '{currentPath}'");
            var subscription = await TryGetSubscriptionAsync();
            _routeBlockedBySubscription = !SubscriptionFeatureAccess.HasPaidAccess(subscription);
            _subscriptionGateChecked = true;
            StartupDiagnostics.Log($"Routes subscription gate completed blocked={_routeBlockedBySubscription} subscriptionLoaded={subscription != null}");
        }
        catch (Exception ex)
        {
            StartupDiagnostics.Log(ex, "Routes subscription gate failed");
            _subscriptionGateChecked = true;
            _routeBlockedBySubscription = false;
            StartupDiagnostics.Log("Routes fail-open executed after subscription gate exception");
        }
        finally
        {
            await InvokeAsync(StateHasChanged);
            StartupDiagnostics.Log("Routes StateHasChanged invoked after subscription gate");
        }
    }

    private string GetCurrentPath()
    {
        return NavigationManager.ToBaseRelativePath(NavigationManager.Uri)
            .Split(['?', '#'])[0]
            .Trim('/');
    }

    private async Task<Shared.Model.DTO.Users.UserSubscriptionDto?> TryGetSubscriptionAsync()
    {
        var cachedSubscription = SessionData.HasLoadedSubscription
            ? SessionData.CurrentUserSubscription
            : null;

        StartupDiagnostics.Log($"Routes.TryGetSubscriptionAsync entered hasCachedSubscription={cachedSubscription != null} hasLoadedSubscription={SessionData.HasLoadedSubscription}");
        try
        {
            StartupDiagnostics.Log("Routes awaiting SubscriptionService.GetSubscriptionAsync()");
            var subscription = await SubscriptionService.GetSubscriptionAsync();
            SessionData.SetCurrentUserSubscription(subscription);
            StartupDiagnostics.Log("Routes subscription fetched successfully and cached in SessionData");
            return subscription;
        }
        catch (Exception ex)
        {
            StartupDiagnostics.Log(ex, "Routes subscription fetch failed; falling back to cached subscription");
            return cachedSubscription;
        }
    }

    private void OpenProfile()
    {
        NavigationManager.NavigateTo("/profile", false, false);
    }

    private (string Title, string Description, string PrimaryActionText) GetLockedRouteContent()
    {
        var isGerman = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de";
        return SubscriptionFeatureAccess.GetLockedRouteContent(GetCurrentPath(), isGerman);
    }

    public void Dispose()
    {
        StartupDiagnostics.Log("Routes.Dispose unsubscribing NavigationManager.LocationChanged");
        NavigationManager.LocationChanged -= OnLocationChanged;
    }
}
