/*
 * Sends the user to the login page on first render, unless the browser's session storage marks
 * that they have just signed out. In that case it stays on the page and shows a signed-out card
 * with a sign-in link. OnAfterRenderAsync makes the decision and stores it in
 * _suppressAutoRedirect, which BuildRenderTree then reads. BuildLoginUrl supplies the same target
 * for both the redirect and the link, and each step is reported through an optional diagnostics
 * sink.
 */
using System;
using System.Threading.Tasks;
using Blazor.UI.RCL.Services.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Blazor.UI.RCL.Components.Authentication
{
    public class RedirectToLogin : Blazor.UI.RCL.Services.ApplicationComponentBase
    {
        /// <summary>
        /// Session-storage key read on first render; only the exact string "1" suppresses the
        /// redirect.
        /// </summary>
        private const string LoggedOutSessionKey = "am:loggedOut";
        /// <summary>
        /// Starts false, so the first render outputs nothing; it is set once, in
        /// OnAfterRenderAsync.
        /// </summary>
        private bool _suppressAutoRedirect;

        [Microsoft.AspNetCore.Components.Inject]
        private IServiceProvider ServiceProvider { get; set; }

        [Microsoft.AspNetCore.Components.Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Microsoft.AspNetCore.Components.Inject]
        private NavigationManager Navigation { get; set; }

        [Microsoft.AspNetCore.Components.Inject]
        private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Until the flag is set the component renders no markup at all, because it is about to
            // navigate away.
            if (_suppressAutoRedirect)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "min-h-screen flex items-center justify-center px-4");
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "max-w-md w-full rounded-lg border border-gray-200 dark:border-gray-700 bg-white dark:bg-gray-900 p-6 text-center");
                __builder.OpenElement(4, "h2");
                __builder.AddAttribute(5, "class", "text-xl font-semibold mb-2");
                __builder.AddContent(6, localizer["SignOut"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(7, "\n            ");
                __builder.AddMarkupContent(8, "<p class=\"text-sm text-gray-600 dark:text-gray-300 mb-4\">You are signed out.</p>\n            ");
                __builder.OpenElement(9, "a");
                __builder.AddAttribute(10, "class", "inline-flex items-center justify-center rounded-md bg-blue-600 px-4 py-2 text-white hover:bg-blue-700");
                __builder.AddAttribute(11, "href", BuildLoginUrl());
                __builder.AddContent(12, localizer["SignIn"]);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// The sessionStorage check runs here because JS interop is only usable once the component
        /// has rendered; later renders return at once, so the check and redirect happen a single
        /// time.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender)
            {
                return;
            }

            LogStartup("RedirectToLogin.OnAfterRenderAsync firstRender entered");

            try
            {
                // A missing key comes back as null, which is not equal to "1" and so leads to the
                // redirect.
                var loggedOutFlag = await JSRuntime.InvokeAsync<string>("sessionStorage.getItem", LoggedOutSessionKey);
                _suppressAutoRedirect = string.Equals(loggedOutFlag, "1", StringComparison.Ordinal);
                LogStartup($"RedirectToLogin sessionStorage check completed suppressAutoRedirect={_suppressAutoRedirect}");
            }
            catch
            {
                // Any interop failure falls back to redirecting, so a failed check never leaves
                // the user on a blank page.
                _suppressAutoRedirect = false;
                LogStartup("RedirectToLogin sessionStorage check failed; suppressAutoRedirect=false");
            }

            if (_suppressAutoRedirect)
            {
                // Needed because changing a field inside OnAfterRenderAsync does not re-render by
                // itself; without it the empty first output would stay.
                StateHasChanged();
                LogStartup("RedirectToLogin suppressing auto redirect and calling StateHasChanged");
                return;
            }

            LogStartup("RedirectToLogin navigating to login");
            // forceLoad bypasses client-side routing and performs a full page load of the login
            // URL.
            Navigation.NavigateTo(BuildLoginUrl(), forceLoad: true);
        }

        private string BuildLoginUrl()
        {
            // OperatingSystem.IsBrowser() is true under WebAssembly, which picks the
            // authentication route; other hosts use the account route. Both are relative, so they
            // resolve against the app's base URI.
            var loginPath = OperatingSystem.IsBrowser()
                ? "authentication/login"
                : "account/login";

            // The current absolute URI is percent-encoded so that its own ':', '/', '?' and '&'
            // stay inside the single returnUrl value; for example a query "?a=1&b=2" becomes
            // "%3Fa%3D1%26b%3D2".
            return $"{loginPath}?returnUrl={Uri.EscapeDataString(Navigation.Uri)}";
        }

        private void LogStartup(string message)
        {
            // The sink is looked up on every call and is optional; when none is registered, the
            // message is dropped.
            if (ServiceProvider.GetService(typeof(IStartupDiagnosticsSink)) is IStartupDiagnosticsSink sink)
            {
                sink.Log(message);
            }
        }
    }
}
