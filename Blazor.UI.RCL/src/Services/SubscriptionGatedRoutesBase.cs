/*
 * Keeps two flags, checked and blocked, which SubscriptionGateView turns into a checking panel, a
 * locked panel or nothing. EvaluateSubscriptionGateAsync runs at component start, on every
 * LocationChanged event and on every AuthenticationStateChanged event. It reads the signed-in
 * state and the route path, sets the flags and then asks for a re-render. Subscription reads go
 * through TryGetSubscriptionAsync, which stores each fetched value in the shared SessionData and
 * falls back to its earlier copy when the fetch throws. OnInitializedAsync attaches both event
 * handlers, and Dispose must detach them.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Subscription;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Routing;
using System.Globalization;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Base of each head's router component: for a signed-in user it loads the subscription into
/// SessionData (after each sign-in, and on an open route when none is loaded yet) and, on each
/// navigation to a route that SubscriptionFeatureAccess does not allow without paid access, shows
/// the locked panel inside MainLayout instead of the page. Anonymous users and allowed routes pass;
/// a failed check fails open.
/// </summary>
public abstract class SubscriptionGatedRoutesBase : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Shared session state that open pages also read. The gate checks HasLoadedSubscription and
    /// CurrentUserSubscription and writes each freshly fetched subscription into it.
    /// </summary>
    [Inject] SessionData SessionData { get; set; } = default!;
    /// <summary>
    /// Gives the current URI for the path check and raises LocationChanged. OpenProfile also uses
    /// it to navigate.
    /// </summary>
    [Inject] NavigationManager NavigationManager { get; set; } = default!;
    [Inject] ISubscriptionApiService SubscriptionService { get; set; } = default!;
    /// <summary>
    /// Read for the signed-in state on each evaluation; its change event triggers a forced reload
    /// of the subscription.
    /// </summary>
    [Inject] AuthenticationStateProvider AuthenticationStateProvider { get; set; } = default!;

    /// <summary>
    /// False from the start of a navigation check until that check ends, and while false
    /// SubscriptionGateView shows the checking panel. A reload after sign-in leaves it unchanged,
    /// so the current view stays on screen.
    /// </summary>
    private bool _subscriptionGateChecked;
    /// <summary>
    /// Set only where a gated route was checked against the loaded subscription. Cleared by each
    /// navigation reset, by the anonymous branch and by the catch block.
    /// </summary>
    private bool _routeBlockedBySubscription;

    /// <summary>
    /// What the route shows inside MainLayout in place of its page while the gate is checked or
    /// while it holds the route; null when the page shows.
    /// </summary>
    protected RenderFragment? SubscriptionGateView
    {
        get
        {
            // Until the first evaluation ends, and again during each navigation check, the route
            // shows a neutral panel inside MainLayout. A gated page therefore does not render
            // before its check finishes.
            if (!_subscriptionGateChecked)
            {
                return __builder3 => {
                    __builder3.OpenComponent<Microsoft.AspNetCore.Components.LayoutView>(6);
                    __builder3.AddComponentParameter(7, "Layout", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Type>(typeof(Blazor.UI.RCL.Components.Layout.MainLayout)));
                    __builder3.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(9, "<div class=\"min-h-[40vh] flex items-center justify-center text-sm text-gray-500\">\n                        Checking subscription...\n                    </div>");
                    }
                    ));
                    __builder3.CloseComponent();
                };
            }

            // The locked panel takes its title, text and button label from
            // SubscriptionFeatureAccess for the current path and UI language.
            if (_routeBlockedBySubscription)
            {
                return __builder3 => {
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
                        // Each of the three texts calls GetLockedRouteContent again. The path and
                        // culture do not change within one render, so the title, description and
                        // label come from the same rule.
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
                        // The click runs OpenProfile on this component. The navigation it causes
                        // raises LocationChanged, which checks the gate again, this time for the
                        // profile route.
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
                };
            }

            return null;
        }
    }

    /// <summary>The gate's steps, for a head that keeps a startup log.</summary>
    protected virtual void Log(string message)
    {
    }

    /// <summary>
    /// Exception overload used by both catch blocks; like the message overload, it does nothing
    /// unless a head overrides it.
    /// </summary>
    protected virtual void Log(Exception exception, string message)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        Log("Routes.OnInitializedAsync entered");
        // Both handlers are attached before the first evaluation awaits anything. A navigation or
        // sign-in that lands during the first check still gets its own evaluation.
        NavigationManager.LocationChanged += OnLocationChanged;
        AuthenticationStateProvider.AuthenticationStateChanged += OnAuthenticationStateChanged;
        Log("Routes.OnInitializedAsync subscribed to NavigationManager.LocationChanged");
        // The first run passes reloadSubscription as false. The flags reset, and the subscription
        // loads on an open route only if SessionData has none yet.
        await EvaluateSubscriptionGateAsync();
        Log("Routes.OnInitializedAsync completed");
    }

    private async void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        Log($"Routes.OnLocationChanged triggered uri={e.Location}");
        // Event handlers must return void, so this method awaits the evaluation itself.
        // InvokeAsync runs it on the renderer's dispatcher, because the event may be raised
        // outside it. A navigation always resets the flags, so the checking panel shows until the
        // new path is judged.
        await InvokeAsync(() => EvaluateSubscriptionGateAsync());
    }

    /// <summary>
    /// A sign-in (also a renewed one) loads the subscription again and checks the route with it;
    /// the page stays while that runs.
    /// </summary>
    private async void OnAuthenticationStateChanged(Task<AuthenticationState> state)
    {
        Log("Routes.OnAuthenticationStateChanged triggered");
        // The passed task is not awaited; the evaluation asks the provider for the state itself.
        await InvokeAsync(() => EvaluateSubscriptionGateAsync(reloadSubscription: true));
    }

    /// <summary>
    /// Judges the current path in three branches. Anonymous users pass. Routes open without paid
    /// access pass once SessionData holds a subscription. Any other route is blocked unless the
    /// fetched subscription has paid access. Every branch, including the early returns and the
    /// catch, ends in the re-render in the finally block.
    /// </summary>
    private async Task EvaluateSubscriptionGateAsync(bool reloadSubscription = false)
    {
        try
        {
            // The path is read once, at the start; a later navigation starts its own evaluation
            // with its own path.
            var currentPath = GetCurrentPath();
            Log($"Routes.EvaluateSubscriptionGateAsync entered path='{currentPath}'");
            // Only a navigation or the first run resets the flags. After a sign-in they keep their
            // values, so the page shown stays until the new result replaces them.
            if (!reloadSubscription)
            {
                _subscriptionGateChecked = false;
                _routeBlockedBySubscription = false;
                Log("Routes subscription gate reset");
            }

            Log("Routes awaiting AuthenticationStateProvider.GetAuthenticationStateAsync()");
            var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            Log($"Routes auth state resolved authenticated={authState.User.Identity?.IsAuthenticated ?? false} user={authState.User.Identity?.Name ?? "(anonymous)"}");
            // A null identity and IsAuthenticated false both count as anonymous, and no
            // subscription is loaded for them.
            if (authState.User.Identity?.IsAuthenticated != true)
            {
                _routeBlockedBySubscription = false;
                _subscriptionGateChecked = true;
                Log("Routes subscription gate opened for anonymous user");
                return;
            }

            if (SubscriptionFeatureAccess.IsAllowedWithoutPaidAccess(currentPath, false))
            {
                // The open pages that show by the subscription (Home) read the session's copy.
                if (reloadSubscription || !SessionData.HasLoadedSubscription)
                {
                    // The result is not used here; the call only fills SessionData for the open
                    // pages. This branch does not touch the blocked flag, which a navigation reset
                    // has already cleared.
                    await TryGetSubscriptionAsync();
                }

                _subscriptionGateChecked = true;
                Log($"Routes path '{currentPath}' allowed without paid subscription");
                return;
            }

            Log($"Routes requesting subscription for path '{currentPath}'");
            // When the fetch fails, this holds the earlier session copy, or null when none was
            // loaded. What a null subscription means for access is decided by HasPaidAccess.
            var subscription = await TryGetSubscriptionAsync();
            _routeBlockedBySubscription = !SubscriptionFeatureAccess.HasPaidAccess(subscription);
            _subscriptionGateChecked = true;
            Log($"Routes subscription gate completed blocked={_routeBlockedBySubscription} subscriptionLoaded={subscription != null}");
        }
        catch (Exception ex)
        {
            // Errors from the auth provider or the access rules end up here. Fetch errors are
            // already absorbed inside TryGetSubscriptionAsync.
            Log(ex, "Routes subscription gate failed");
            _subscriptionGateChecked = true;
            _routeBlockedBySubscription = false;
            Log("Routes fail-open executed after subscription gate exception");
        }
        finally
        {
            // Runs after every branch so the new flags reach the screen; InvokeAsync keeps
            // StateHasChanged on the renderer's dispatcher.
            await InvokeAsync(StateHasChanged);
            Log("Routes StateHasChanged invoked after subscription gate");
        }
    }

    /// <summary>
    /// Example: the base-relative "targets/42/?tab=x#top" splits to "targets/42/" and then trims to
    /// "targets/42", and the app root gives an empty string. Query and fragment never change which
    /// access rule applies.
    /// </summary>
    private string GetCurrentPath()
    {
        return NavigationManager.ToBaseRelativePath(NavigationManager.Uri)
            .Split(['?', '#'])[0]
            .Trim('/');
    }

    private async Task<Shared.Model.DTO.Users.UserSubscriptionDto?> TryGetSubscriptionAsync()
    {
        // The earlier copy is taken before the fetch, and only if SessionData reports one was
        // loaded, so a failed fetch has something to fall back to.
        var cachedSubscription = SessionData.HasLoadedSubscription
            ? SessionData.CurrentUserSubscription
            : null;

        Log($"Routes.TryGetSubscriptionAsync entered hasCachedSubscription={cachedSubscription != null} hasLoadedSubscription={SessionData.HasLoadedSubscription}");
        try
        {
            Log("Routes awaiting SubscriptionService.GetSubscriptionAsync()");
            var subscription = await SubscriptionService.GetSubscriptionAsync();
            // A successful fetch replaces the session copy, even when the service returns null.
            SessionData.SetCurrentUserSubscription(subscription);
            Log("Routes subscription fetched successfully and cached in SessionData");
            return subscription;
        }
        catch (Exception ex)
        {
            Log(ex, "Routes subscription fetch failed; falling back to cached subscription");
            // On failure, SessionData is left as it was, and the caller gets the earlier copy or
            // null.
            return cachedSubscription;
        }
    }

    private void OpenProfile()
    {
        // Client-side navigation: no forced page reload, and a new history entry rather than
        // replacing the current one.
        NavigationManager.NavigateTo("/profile", false, false);
    }

    private (string Title, string Description, string PrimaryActionText) GetLockedRouteContent()
    {
        // Any culture whose two-letter code is "de", such as de-AT or de-CH, passes true; every
        // other culture passes false.
        var isGerman = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de";
        return SubscriptionFeatureAccess.GetLockedRouteContent(GetCurrentPath(), isGerman);
    }

    public void Dispose()
    {
        Log("Routes.Dispose unsubscribing NavigationManager.LocationChanged");
        // Detaching keeps the navigation manager and the auth provider from calling this
        // component's handlers after it is gone.
        NavigationManager.LocationChanged -= OnLocationChanged;
        AuthenticationStateProvider.AuthenticationStateChanged -= OnAuthenticationStateChanged;
    }
}
