/*
 * Renders the sign-in page as a hand-built render tree and drives the sign-in flow. On
 * initialization it reads the current path and query. Unless the query carries loggedOut=1, it
 * first tries a silent session restore through IAuthService and reloads the root when that
 * succeeds. If restore does not happen on one of the two explicit login paths,
 * IPlatformAuthService decides whether interactive sign-in starts at once or waits for a click.
 * SignIn toggles isLoading and errorMessage, which BuildRenderTree reads to disable the button,
 * show the spinner overlay and show the error box.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Auth;
using Blazor.UI.RCL.Services.Diagnostics;
using Blazor.UI.RCL.Components.Common;

namespace Blazor.UI.RCL.Components.Authentication
{
    /// <summary>
    /// OnInitializedAsync treats both account/login and authentication/login as explicit login
    /// paths, but this attribute declares only the first.
    /// </summary>
    [Route("/Account/Login")]
    public class Login : ApplicationComponentBase
    {
        /// <summary>
        /// Set once in OnInitializedAsync from the loggedOut=1 query flag. When true it switches
        /// the intro text and suppresses both the silent restore and the automatic sign-in.
        /// </summary>
        private bool _showSignedOutMessage;
        /// <summary>
        /// Used only to look up an optional IStartupDiagnosticsSink on each log call, so logging
        /// works whether or not a sink is registered.
        /// </summary>
        [Inject]
        private IServiceProvider ServiceProvider { get; set; } = default!;

        [Inject]
        private ILogger<Login> Logger { get; set; } = default!;

        [Inject]
        private Blazor.UI.RCL.Services.Auth.IPlatformAuthService PlatformAuthService { get; set; } = default!;

        [Inject]
        private IAuthService AuthService { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        /// <summary>
        /// True while SignIn runs. It disables the button and adds the full-screen spinner overlay,
        /// and SignIn's finally block resets it.
        /// </summary>
        private bool isLoading = false;
        /// <summary>
        /// Null hides the error box. SignIn clears it at the start and sets it to the exception
        /// message on failure.
        /// </summary>
        private string? errorMessage;
        private const string authLoadingText = "Waiting for sign-in...";

        private const string authLoadingSubText = "Please log in via the opened browser tab to start AstroManager.";

        /// <summary>
        /// Inserted raw through AddMarkupContent, so it is not HTML-encoded and must stay
        /// well-formed markup.
        /// </summary>
        private const string LogoMarkup =
            "<div class=\"mx-auto mb-5 flex h-20 w-20 items-center justify-center rounded-3xl bg-gradient-to-br from-indigo-500 via-indigo-600 to-indigo-800 shadow-lg shadow-indigo-950/40\">"
            + "<svg class=\"h-11 w-11\" viewBox=\"0 0 456 456\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\" aria-hidden=\"true\">"
            + "<g transform=\"translate(72 60) scale(13)\" fill=\"#FFFFFF\" stroke=\"#FFFFFF\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\">"
            + "<path d=\"M19 4l0.588 1.81H21.9l-1.524 1.11L21.012 9 19 7.6 16.988 9l0.636-2.08L16.1 5.81h2.312L19 4z\" fill=\"#FFFFFF\" stroke=\"none\"></path>"
            + "<rect x=\"4\" y=\"13\" width=\"10\" height=\"3\" rx=\"1\" transform=\"rotate(-25 4 13)\" fill=\"#FFFFFF\" stroke=\"none\"></rect>"
            + "<circle cx=\"9\" cy=\"16\" r=\"1.4\" fill=\"#FFFFFF\" stroke=\"none\"></circle>"
            + "<path d=\"M8 17l-2 5\" fill=\"none\"></path>"
            + "<path d=\"M10 17l2 5\" fill=\"none\"></path>"
            + "</g></svg></div>";

        /// <summary>
        /// Same raw-markup rule as LogoMarkup; it is used only inside the error box.
        /// </summary>
        private const string ErrorIconMarkup =
            "<div class=\"flex-shrink-0\"><svg class=\"h-5 w-5 text-red-500\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 20\" fill=\"currentColor\">"
            + "<path fill-rule=\"evenodd\" d=\"M10 18a8 8 0 100-16 8 8 0 000 16zM8.707 7.293a1 1 0 00-1.414 1.414L8.586 10l-1.293 1.293a1 1 0 101.414 1.414L10 11.414l1.293 1.293a1 1 0 001.414-1.414L11.414 10l1.293-1.293a1 1 0 00-1.414-1.414L10 8.586 8.707 7.293z\" clip-rule=\"evenodd\"></path>"
            + "</svg></div>";

        /// <summary>
        /// Sequence numbers are fixed literals that rise in source order, and each conditional
        /// branch has its own numbers, for example 13 versus 14 for the intro text. The diffing
        /// uses these numbers to match frames across renders, so added frames need fresh numbers
        /// rather than reused ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "min-h-screen flex items-center justify-center px-4 py-10 sm:px-6 lg:px-8");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "w-full max-w-md overflow-hidden rounded-[28px] border border-indigo-300/20 bg-slate-950/70 shadow-2xl backdrop-blur-md");

            // Header with logo, title and intro text
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "px-8 pt-8 pb-6 text-center");
            builder.AddMarkupContent(6, LogoMarkup);
            builder.AddMarkupContent(7, "<p class=\"text-xs font-semibold uppercase tracking-[0.28em] text-indigo-300/80\">AstroManager</p>");

            builder.OpenElement(8, "h2");
            builder.AddAttribute(9, "class", "mt-3 text-3xl font-bold text-white");
            builder.AddContent(10, localizer["SignInToYourAccount"].Value);
            builder.CloseElement();

            builder.OpenElement(11, "p");
            builder.AddAttribute(12, "class", "mt-3 text-sm leading-6 text-slate-300");
            // After an explicit sign-out the intro text confirms the sign-out instead of
            // describing the account.
            if (_showSignedOutMessage)
            {
                builder.AddMarkupContent(13, "<span>You are signed out. Sign in again to continue with AstroManager.</span>");
            }
            else
            {
                builder.AddMarkupContent(14, "<span>Continue with your AstroManager account to access your observatories, targets, and imaging plans.</span>");
            }
            builder.CloseElement();
            builder.CloseElement();

            // Body with error box, sign-in button and hint
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "px-8 pb-8 pt-2");

            // The box is built only for a non-null message, so an empty string would still produce
            // an empty red box.
            if (errorMessage != null)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "mb-5 rounded-2xl border border-red-400/30 bg-red-950/40 p-4");
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "flex");
                builder.AddMarkupContent(21, ErrorIconMarkup);
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "ml-3");
                builder.OpenElement(24, "p");
                builder.AddAttribute(25, "class", "text-sm text-red-700 dark:text-red-300");
                // AddContent writes text, so the exception message is HTML-encoded, unlike the
                // markup constants.
                builder.AddContent(26, errorMessage);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(27, "button");
            // Creating the callback with this component as receiver lets the component re-render
            // after the handler runs, which is how changes to isLoading and errorMessage reach the
            // screen.
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SignIn));
            // Disabling while loading keeps a second click from starting a parallel SignIn.
            builder.AddAttribute(29, "disabled", isLoading);
            builder.AddAttribute(30, "class", "group relative flex w-full items-center justify-center rounded-2xl border border-indigo-300/20 bg-gradient-to-r from-indigo-500 via-blue-600 to-indigo-700 px-4 py-3 text-base font-semibold text-white shadow-lg shadow-indigo-950/40 transition hover:from-indigo-400 hover:via-blue-500 hover:to-indigo-600 focus:outline-none focus:ring-2 focus:ring-indigo-300/70 focus:ring-offset-0 disabled:cursor-not-allowed disabled:opacity-50");
            builder.OpenElement(31, "span");
            builder.AddContent(32, isLoading ? "Preparing sign-in..." : localizer["SignIn"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(33, "<p class=\"mt-4 text-center text-xs leading-5 text-slate-400\">\r\n                The browser-based sign-in flow will open to authenticate your account.\r\n            </p>");

            // These three closes end the body, the card and the outer container, opened at
            // sequences 15, 2 and 0.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The overlay sits outside the card as a fixed, full-viewport layer, so it covers the
            // whole page while the external sign-in runs.
            if (isLoading)
            {
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "fixed inset-0 z-[2000] flex items-center justify-center bg-slate-950/55 backdrop-blur-sm");
                builder.OpenComponent<LoadingSpinner>(36);
                builder.AddComponentParameter(37, "IsOverlay", true);
                builder.AddComponentParameter(38, "LoadingText", authLoadingText);
                builder.AddComponentParameter(39, "SubText", authLoadingSubText);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            LogStartup("Login.OnInitializedAsync entered");

            var currentPath = Navigation.ToBaseRelativePath(Navigation.Uri).Split(new[] { '?', '#' })[0].Trim('/');
            var isExplicitLoginRoute = string.Equals(currentPath, "authentication/login", StringComparison.OrdinalIgnoreCase)
                || string.Equals(currentPath, "account/login", StringComparison.OrdinalIgnoreCase);

            var queryText = Navigation.ToAbsoluteUri(Navigation.Uri).Query;
            // This is a case-insensitive substring test on the whole query string, not a parsed
            // parameter lookup.
            _showSignedOutMessage = queryText.Contains("loggedOut=1", StringComparison.OrdinalIgnoreCase);

            LogStartup($"Login.OnInitializedAsync currentPath='{currentPath}' explicitLoginRoute={isExplicitLoginRoute} showSignedOutMessage={_showSignedOutMessage}");

            // After an explicit sign-out the silent restore is skipped, so the user is not signed
            // straight back in.
            if (!_showSignedOutMessage)
            {
                LogStartup("Login.OnInitializedAsync attempting silent session restore");
                var sessionRestored = await AuthService.TryRestoreSessionAsync();
                LogStartup($"Login.OnInitializedAsync silent session restore result={sessionRestored}");

                if (sessionRestored)
                {
                    LogStartup("Login.OnInitializedAsync navigating to root after successful silent restore");
                    // forceLoad reloads the app from the server instead of routing on the client,
                    // and the return skips any interactive sign-in.
                    Navigation.NavigateTo("/", true);
                    return;
                }
            }

            // Offer a visible, explicit sign-in entry in both browser and
            // desktop hosts so the login page never appears as a blank/modal
            // shell while waiting for interactive authentication.
            if (isExplicitLoginRoute && !_showSignedOutMessage && PlatformAuthService.ShouldAutoStartInteractiveSignIn())
            {
                // This takes the same path as a button click, so loading state, error display and
                // navigation behave the same way.
                LogStartup("Login.OnInitializedAsync auto-invoking SignIn()");
                await SignIn();
            }
            else if (isExplicitLoginRoute && !_showSignedOutMessage)
            {
                // Neither branch runs on other routes or after sign-out, and the page then only
                // renders the button.
                LogStartup("Login.OnInitializedAsync waiting for explicit user click before interactive sign-in");
            }
        }

        /// <summary>
        /// Marks the page as loading, awaits interactive sign-in and reloads the root on success.
        /// Any exception becomes errorMessage and is logged, and the page is never left in the
        /// loading state.
        /// </summary>
        private async Task SignIn()
        {
            try
            {
                isLoading = true;
                errorMessage = null;
                LogStartup("Login.SignIn entered");
                Logger.LogInformation("Initiating sign in...");
                
                await AuthService.SignInAsync();

                LogStartup("Login.SignIn AuthService.SignInAsync completed");

                // Navigate to index after successful authentication
                LogStartup("Login.SignIn navigating to root");
                // This call is inside the try, so a failure while navigating is also reported in
                // the error box.
                Navigation.NavigateTo("/", forceLoad: true);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                Logger.LogError(ex, "Error during sign in");
                LogStartup(ex, "Login.SignIn failed");
            }
            finally
            {
                // This runs on both paths, so after a failure the button is re-enabled and the
                // overlay is removed.
                isLoading = false;
                LogStartup("Login.SignIn finally set isLoading=false");
            }
        }

        /// <summary>
        /// Writes the message through a structured-logging template. When a sink is registered it
        /// also goes to the sink, which is resolved again on every call.
        /// </summary>
        private void LogStartup(string message)
        {
            Logger.LogInformation("{StartupDiagnosticMessage}", message);

            if (ServiceProvider.GetService(typeof(IStartupDiagnosticsSink)) is IStartupDiagnosticsSink sink)
            {
                sink.Log(message);
            }
        }

        /// <summary>
        /// Same as the other overload, but logs at error level with the exception attached and
        /// passes the exception to the sink.
        /// </summary>
        private void LogStartup(Exception ex, string message)
        {
            Logger.LogError(ex, "{StartupDiagnosticMessage}", message);

            if (ServiceProvider.GetService(typeof(IStartupDiagnosticsSink)) is IStartupDiagnosticsSink sink)
            {
                sink.Log(ex, message);
            }
        }
    }
}
