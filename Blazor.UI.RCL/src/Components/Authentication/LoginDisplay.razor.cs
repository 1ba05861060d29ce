/*
 * Shows a greeting and a logout button to authenticated users and a login button to everyone else,
 * with AuthorizeView choosing which fragment renders. Login starts sign-in through IAuthService
 * without navigating. Logout signs out through CustomAuthenticationStateProvider when that is the
 * injected type, else through IAuthService, and then navigates to the root only outside the
 * browser. Exceptions whose message mentions an interaction are logged as warnings and all others
 * as errors; none is rethrown or shown to the user. Each step is also written to an optional
 * startup diagnostics sink.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Blazor.UI.RCL.Authentication;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Auth;
using Blazor.UI.RCL.Services.Diagnostics;

namespace Blazor.UI.RCL.Components.Authentication
{
    public class LoginDisplay : ApplicationComponentBase
    {
        [Inject]
        private IServiceProvider ServiceProvider { get; set; } = default!;

        [Inject]
        private ILogger<LoginDisplay> Logger { get; set; } = default!;

        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = default!;

        [Inject]
        private IAuthService AuthService { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // AuthorizeView picks a fragment from the cascaded authentication state, so it needs
            // that state provided above it in the tree.
            builder.OpenComponent<AuthorizeView>(0);

            // In this fragment, context is the current AuthenticationState and supplies the user's
            // name.
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder =>
            {
                authorizedBuilder.OpenElement(2, "div");
                authorizedBuilder.AddAttribute(3, "class", "user-info");
                authorizedBuilder.OpenElement(4, "span");
                authorizedBuilder.AddAttribute(5, "class", "username");
                authorizedBuilder.AddContent(6, "Hello, ");
                // Identity or Name may be null, and null content renders nothing, leaving only the
                // "Hello, " text.
                authorizedBuilder.AddContent(7, context.User.Identity?.Name);
                authorizedBuilder.CloseElement();
                authorizedBuilder.AddMarkupContent(8, " ");
                authorizedBuilder.OpenElement(9, "button");
                authorizedBuilder.AddAttribute(10, "class", "btn btn-link");
                // Binding to this component lets it re-render after Logout, once AuthorizeView
                // sees the changed state.
                authorizedBuilder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Logout));
                authorizedBuilder.AddContent(12, "Logout");
                authorizedBuilder.CloseElement();
                authorizedBuilder.CloseElement();
            }));

            builder.AddAttribute(13, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorizedBuilder =>
            {
                notAuthorizedBuilder.OpenElement(14, "button");
                notAuthorizedBuilder.AddAttribute(15, "class", "btn btn-primary");
                // The NotAuthorized fragment ignores its context and only offers the login action.
                notAuthorizedBuilder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Login));
                notAuthorizedBuilder.AddContent(17, "Login");
                notAuthorizedBuilder.CloseElement();
            }));

            builder.CloseComponent();
        }

        /// <summary>
        /// Awaits interactive sign-in and swallows every exception after logging it, so a failed
        /// click leaves the button in place with no error shown.
        /// </summary>
        private async Task Login()
        {
            try
            {
                Logger.LogInformation("Login button clicked");
                LogStartup("LoginDisplay.Login entered");
                await AuthService.SignInAsync();
                LogStartup("LoginDisplay.Login completed");
                // Don't navigate here - let the Login page handle it after successful auth
            }
            catch (InvalidOperationException ex) when (ex.Message.Contains("interaction"))
            {
                // The filter catches only an InvalidOperationException whose message contains
                // "interaction", using a case-sensitive match. A concurrent sign-in is therefore
                // logged as a warning rather than an error.
                Logger.LogWarning("Authentication interaction already in progress: {Message}", ex.Message);
                // User will be redirected after the current interaction completes
                LogStartup(ex, "LoginDisplay.Login detected interaction already in progress");
            }
            catch (Exception ex)
            {
                // Log error but don't navigate to avoid error page
                Logger.LogError(ex, "Error during login");
                // No error text is shown to the user; the failure exists only in the logs and the
                // sink.
                LogStartup(ex, "LoginDisplay.Login failed");
            }
        }

        /// <summary>
        /// Signs out, then navigates to the root only on non-browser hosts. Failures are logged the
        /// same way Login logs them.
        /// </summary>
        private async Task Logout()
        {
            try
            {
                Logger.LogInformation("Logout button clicked");
                LogStartup("LoginDisplay.Logout entered");

                await SignOutCurrentUserAsync();
                LogStartup("LoginDisplay.Logout SignOutCurrentUserAsync completed");
                // OperatingSystem.IsBrowser is true when running on WebAssembly, and in that case
                // no navigation happens here.
                if (!OperatingSystem.IsBrowser())
                {
                    // Native hosts should return the user to the shell after
                    // revoking cached Entra credentials.
                    Navigation.NavigateTo("/", forceLoad: false);
                    LogStartup("LoginDisplay.Logout navigated to root");
                }
            }
            catch (InvalidOperationException ex) when (ex.Message.Contains("interaction"))
            {
                // Same message filter as in Login, applied to an interaction that is still running
                // during sign-out.
                Logger.LogWarning("Authentication interaction already in progress during logout: {Message}", ex.Message);
                LogStartup(ex, "LoginDisplay.Logout detected interaction already in progress");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error during logout");
                LogStartup(ex, "LoginDisplay.Logout failed");
            }
        }

        /// <summary>
        /// When the injected provider is CustomAuthenticationStateProvider, its LogoutAsync is used
        /// and the method returns, so IAuthService.SignOutAsync is not also called.
        /// </summary>
        private async Task SignOutCurrentUserAsync()
        {
            if (AuthenticationStateProvider is CustomAuthenticationStateProvider customAuthenticationStateProvider)
            {
                LogStartup("LoginDisplay.SignOutCurrentUserAsync using CustomAuthenticationStateProvider");
                await customAuthenticationStateProvider.LogoutAsync();
                return;
            }

            // Fallback keeps logout working if the concrete provider is
            // swapped or wrapped before Blazor resolves authentication.
            LogStartup("LoginDisplay.SignOutCurrentUserAsync using IAuthService.SignOutAsync fallback");
            // Reached only when the injected provider is some other type.
            await AuthService.SignOutAsync();
        }

        /// <summary>
        /// Writes to the logger and, when a sink is registered, to the sink, which is resolved
        /// again on every call.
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
        /// Error-level counterpart that attaches the exception for both the logger and the sink.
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
