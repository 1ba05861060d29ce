/*
 * Signs the user out when the logout route is visited, showing a localized spinner while the
 * attempt runs. OnInitializedAsync uses the logout method of CustomAuthenticationStateProvider
 * when that is the registered provider, and otherwise falls back to IAuthService. Whether sign-out
 * succeeds or throws, it then clears the loading flag, writes a logged-out marker to browser
 * session storage and, outside the browser, navigates to the root. Each step is sent through the
 * LogStartup overloads to the logger and, when one is registered, to an IStartupDiagnosticsSink.
 */
using Blazor.UI.RCL.Authentication;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Auth;
using Blazor.UI.RCL.Services.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Components.Authentication
{
    /// <summary>
    /// Logout page component for handling user sign out
    /// </summary>
    [Route("/Account/Logout")]
    public class Logout : ApplicationComponentBase
    {
        /// <summary>
        /// The service provider is injected so the optional diagnostics sink can be looked up on
        /// each LogStartup call; GetService returns null when no sink is registered, and logging
        /// then goes only to the logger.
        /// </summary>
        [Inject]
        private IServiceProvider ServiceProvider { get; set; } = default!;

        [Inject]
        private ILogger<Logout> Logger { get; set; } = default!;

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = default!;

        [Inject]
        private IAuthService AuthService { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        [Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = default!;

        /// <summary>
        /// Starts true so the first render shows the spinner; it is cleared only in the finally
        /// block of OnInitializedAsync.
        /// </summary>
        private bool isLoading = true;

        /// <summary>
        /// Shows a loading spinner while signing out
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Once isLoading is false nothing is rendered, so the page stays empty until
            // navigation happens.
            if (isLoading)
            {
                builder.OpenComponent<LoadingSpinner>(0);
                // The indexer returns a LocalizedString, and the explicit cast takes its text
                // value for the string parameter.
                builder.AddComponentParameter(1, "LoadingText", (string)localizer["SigningOut"]);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Perform the sign out operation
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                Logger.LogInformation("Initiating sign out...");
                LogStartup("Logout.OnInitializedAsync entered");

                // Get the CustomAuthenticationStateProvider to access Logout method
                if (AuthenticationStateProvider is CustomAuthenticationStateProvider customProvider)
                {
                    LogStartup("Logout.OnInitializedAsync using CustomAuthenticationStateProvider");
                    await customProvider.LogoutAsync();
                }
                else
                {
                    LogStartup("Logout.OnInitializedAsync using IAuthService.SignOutAsync fallback");
                    await AuthService.SignOutAsync();
                }

                Logger.LogInformation("Sign out completed successfully");
                LogStartup("Logout.OnInitializedAsync completed sign-out");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error during sign out");
                LogStartup(ex, "Logout.OnInitializedAsync failed");
            }
            finally
            {
                isLoading = false;
                LogStartup("Logout.OnInitializedAsync finally set isLoading=false");

                try
                {
                    // JS interop can throw when no JavaScript runtime is available. Its failure is
                    // caught and logged only at debug level, so the navigation below still runs.
                    await JSRuntime.InvokeVoidAsync("sessionStorage.setItem", "am:loggedOut", "1");
                    LogStartup("Logout.OnInitializedAsync persisted logged-out session flag");
                }
                catch (Exception ex)
                {
                    Logger.LogDebug(ex, "Unable to persist logged-out session flag");
                    LogStartup(ex, "Logout.OnInitializedAsync failed to persist logged-out session flag");
                }
                // In the browser no navigation is done here. On other hosts NavigateTo with
                // forceLoad and replace both false does a client-side move to "/" that adds a
                // history entry.
                if (!OperatingSystem.IsBrowser())
                {
                    Navigation.NavigateTo("/", false, false);
                    LogStartup("Logout.OnInitializedAsync navigated to root");
                }
            }
        }

        private void LogStartup(string message)
        {
            Logger.LogInformation("{StartupDiagnosticMessage}", message);
            if (ServiceProvider.GetService(typeof(IStartupDiagnosticsSink)) is IStartupDiagnosticsSink sink)
            {
                sink.Log(message);
            }
        }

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
