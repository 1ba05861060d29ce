/*
 * Renders the root page as a title card, then a section whose content depends on sign-in and
 * subscription state, then a closing section with a library component. Signed-out users, and
 * signed-in users whose subscription has not loaded yet, see only the fact widget. Paid users get
 * the dashboard widgets, and everyone else gets a free-plan notice with a button to the profile
 * page. Subscription state is read from the injected SessionData on each render. The page
 * re-renders when SessionData raises OnSubscriptionUpdated; the handler is attached in
 * OnInitialized and removed in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Blazor.Model.SessionData;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Dashboard;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Pages
{
    [Route("/")]
    public class Home : Blazor.UI.RCL.Services.ApplicationComponentBase, System.IDisposable
    {
        /// <summary>
        /// Used only by the free-plan button to move to the profile page.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.AspNetCore.Components.NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Gets the injected SessionData instance.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private Blazor.Model.SessionData.SessionData SessionData { get; set; }

        /// <summary>
        /// Gets the string localizer for this component.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; }
                
        /// <summary>
        /// Read on every render rather than cached, so a re-render after a subscription update
        /// picks up the new value.
        /// </summary>
        private bool HasLoadedSubscription => SessionData.HasLoadedSubscription;

        /// <summary>
        /// SubscriptionFeatureAccess decides paid access from the current subscription; it is only
        /// consulted once HasLoadedSubscription is true.
        /// </summary>
        private bool HasPaidAccess => SubscriptionFeatureAccess.HasPaidAccess(SessionData.CurrentUserSubscription);

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "am-page-shell space-y-5");
            __builder.AddMarkupContent(2, "<section class=\"am-card am-card--hero overflow-hidden\"><div class=\"am-card__header justify-center text-center\"><div><h1 class=\"am-card__title\">AstroManager</h1></div></div></section>\n\n    ");
            __builder.OpenElement(3, "section");
            __builder.OpenComponent<AuthorizeView>(4);
            // AuthorizeView invokes this fragment for an authorized user; its context argument is
            // not used, and the branch depends only on SessionData.
            __builder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder =>
            {
                // Load state is checked before paid access so that the free-plan notice never
                // appears while the subscription is still unknown; the fact widget serves as a
                // neutral placeholder.
                if (!HasLoadedSubscription)
                {
                    authorizedBuilder.OpenElement(6, "div");
                    authorizedBuilder.AddAttribute(7, "class", "grid grid-cols-1 gap-4 lg:grid-cols-2");
                    authorizedBuilder.OpenComponent<AstroFactWidget>(8);
                    authorizedBuilder.CloseComponent();
                    authorizedBuilder.CloseElement();
                }
                else if (HasPaidAccess)
                {
                    // Paid layout: client status and client overview share a row, three columns
                    // wide on extra-large screens, then saved filters and the fact widget sit two
                    // across on large screens.
                    authorizedBuilder.OpenElement(9, "div");
                    authorizedBuilder.AddAttribute(10, "class", "space-y-4");
                    authorizedBuilder.OpenElement(11, "div");
                    authorizedBuilder.AddAttribute(12, "class", "grid grid-cols-1 gap-4 xl:grid-cols-3");
                    authorizedBuilder.OpenComponent<ClientStatusWidget>(13);
                    authorizedBuilder.CloseComponent();
                    authorizedBuilder.AddMarkupContent(14, "\n                            ");
                    authorizedBuilder.OpenComponent<HomeClientOverviewSection>(15);
                    authorizedBuilder.CloseComponent();
                    authorizedBuilder.CloseElement();
                    authorizedBuilder.AddMarkupContent(16, "\n                        ");
                    authorizedBuilder.OpenElement(17, "div");
                    authorizedBuilder.AddAttribute(18, "class", "grid grid-cols-1 gap-4 lg:grid-cols-2");
                    authorizedBuilder.OpenComponent<SavedFiltersWidget>(19);
                    authorizedBuilder.CloseComponent();
                    authorizedBuilder.AddMarkupContent(20, "\n                            ");
                    authorizedBuilder.OpenComponent<AstroFactWidget>(21);
                    authorizedBuilder.CloseComponent();
                    authorizedBuilder.CloseElement();
                    authorizedBuilder.CloseElement();
                }
                else
                {
                    // Free layout: the notice card on one side and the fact widget on the other,
                    // two across on large screens.
                    authorizedBuilder.OpenElement(22, "div");
                    authorizedBuilder.AddAttribute(23, "class", "grid grid-cols-1 gap-4 lg:grid-cols-2");
                    authorizedBuilder.OpenElement(24, "div");
                    authorizedBuilder.AddAttribute(25, "class", "rounded-2xl border border-sky-200 bg-sky-50/80 px-5 py-4 text-sm text-sky-900 dark:border-sky-900/40 dark:bg-sky-950/30 dark:text-sky-100");
                    authorizedBuilder.OpenElement(26, "div");
                    authorizedBuilder.AddAttribute(27, "class", "space-y-3");
                    authorizedBuilder.AddMarkupContent(28, "<p>Your free access includes DSO search, Sky Atlas and community target research. Upgrade any time to unlock all features of AstroManager.</p>\n                                ");
                    authorizedBuilder.OpenElement(29, "button");
                    authorizedBuilder.AddAttribute(30, "type", "button");
                    authorizedBuilder.AddAttribute(31, "class", "inline-flex items-center rounded-xl border border-sky-300 bg-white px-3 py-2 text-sm font-medium text-sky-800 shadow-sm transition hover:bg-sky-100 dark:border-sky-700 dark:bg-sky-900/40 dark:text-sky-100 dark:hover:bg-sky-900/60");
                    // Client-side navigation to the profile page; the callback is bound to this
                    // component, so the page re-renders after the click like any other event
                    // handler.
                    authorizedBuilder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/profile")));
                    authorizedBuilder.AddMarkupContent(33, "\n                                    Open Profile & Plans\n                                ");
                    authorizedBuilder.CloseElement();
                    authorizedBuilder.CloseElement();
                    authorizedBuilder.CloseElement();
                    authorizedBuilder.AddMarkupContent(34, "\n                        ");
                    authorizedBuilder.OpenElement(35, "div");
                    authorizedBuilder.OpenComponent<AstroFactWidget>(36);
                    authorizedBuilder.CloseComponent();
                    authorizedBuilder.CloseElement();
                    authorizedBuilder.CloseElement();
                }
            }));
            // Shown to unauthorized users, with the same single fact widget as the not-yet-loaded
            // branch.
            __builder.AddAttribute(37, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorizedBuilder =>
            {
                notAuthorizedBuilder.OpenElement(38, "div");
                notAuthorizedBuilder.AddAttribute(39, "class", "grid grid-cols-1 gap-4 lg:grid-cols-2");
                notAuthorizedBuilder.OpenComponent<AstroFactWidget>(40);
                notAuthorizedBuilder.CloseComponent();
                notAuthorizedBuilder.CloseElement();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(41, "\n\n    ");
            __builder.OpenElement(42, "section");
            // Rendered for every visitor, outside the AuthorizeView.
            __builder.OpenComponent<Blazor.UI.RCL.Components.Library.Common.NasaApodDiashow>(43);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // Attached before the first render, so an update that arrives while the subscription
            // is loading still refreshes the page; it pairs with the removal in Dispose.
            SessionData.OnSubscriptionUpdated += HandleSubscriptionUpdated;
        }

        private void HandleSubscriptionUpdated()
        {
            // InvokeAsync moves the re-render onto the renderer's context, because the event may
            // be raised from another thread; the returned task is deliberately discarded.
            _ = InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            // Detaching the handler means SessionData no longer references or calls this page once
            // it is disposed.
            SessionData.OnSubscriptionUpdated -= HandleSubscriptionUpdated;
        }
    }
}
