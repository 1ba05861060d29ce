/*
 * Sets up the app root. The constructor applies a stored UI culture before the XAML loads, then
 * asks Android to resize the window when the soft keyboard opens. CreateWindow builds the single
 * main-page window and hooks the page's first Appearing event. That handler unsubscribes itself
 * and runs one-time startup work, guarded by a flag. On Android it starts push registration, on
 * iOS and Mac Catalyst it starts nothing, and on other platforms it starts a background token
 * fetch; exceptions there are logged rather than thrown.
 */
using System.Globalization;
using Blazor.UI.MauiHybrid.Services;
using Blazor.UI.RCL.Services.Auth;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Storage;
using static Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.Application;

namespace Blazor.UI.MauiHybrid;

public partial class App : Application
{
    private readonly IServiceProvider _services;
    /// <summary>
    /// Set before any startup work runs, so a repeated call returns at once even if the first
    /// attempt threw.
    /// </summary>
    private bool _startupServicesInitialized;

    public App(IServiceProvider services)
    {
        StartupDiagnostics.Log("App constructor entered");
        _services = services;
        // Runs before InitializeComponent, so the culture defaults are in place before any XAML is
        // loaded.
        ApplyStartupCulture();
        StartupDiagnostics.Log("Startup culture applied");
        InitializeComponent();
        StartupDiagnostics.Log("App.InitializeComponent completed");

        Application.Current?.On<Microsoft.Maui.Controls.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
        StartupDiagnostics.Log("App constructor completed");
    }
    protected override Microsoft.Maui.Controls.Window CreateWindow(IActivationState? activationState)
    {
        StartupDiagnostics.Log("App.CreateWindow entered");
        var mainPage = new MainPage();
        mainPage.Appearing += OnMainPageAppearing;

        var window = new Microsoft.Maui.Controls.Window(mainPage)
        {
            Title = "AstroManager"
        };

        StartupDiagnostics.Log("App.CreateWindow completed");
        return window;
    }

    private void OnMainPageAppearing(object? sender, EventArgs e)
    {
        if (sender is Page page)
        {
            // Unsubscribing keeps later appearances of the page, such as navigating back to it,
            // from re-entering startup; the flag covers any remaining repeat.
            page.Appearing -= OnMainPageAppearing;
        }

        InitializeStartupServicesSafely();
    }

    private void InitializeStartupServicesSafely()
    {
        if (_startupServicesInitialized)
        {
            return;
        }

        _startupServicesInitialized = true;

        try
        {
            StartupDiagnostics.Log("InitializeStartupServicesSafely starting");
            StartupDiagnostics.Log($"InitializeStartupServicesSafely platform={Microsoft.Maui.Devices.DeviceInfo.Platform}");
            if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS
                || Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.MacCatalyst)
            {
                StartupDiagnostics.Log($"PushRegistrationCoordinator startup skipped on {Microsoft.Maui.Devices.DeviceInfo.Platform}");
            }
            else if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.Android)
            {
                // GetService returns null when the coordinator isn't registered, and the ?. then
                // skips initialization while the following log line still runs.
                _services.GetService<PushRegistrationCoordinator>()?.Initialize(true);
                StartupDiagnostics.Log("PushRegistrationCoordinator initialized");
            }
            else
            {
                QueueSilentAuthWarmup();
                StartupDiagnostics.Log($"Silent auth warmup queued on {Microsoft.Maui.Devices.DeviceInfo.Platform}");
            }

            StartupDiagnostics.Log("InitializeStartupServicesSafely completed");
        }
        catch (Exception exception)
        {
            StartupDiagnostics.Log(exception, "Startup service initialization failed");
        }
    }

    private void QueueSilentAuthWarmup()
    {
        var authService = _services.GetService<IAuthService>();
        if (authService is null)
        {
            StartupDiagnostics.Log("Silent auth warmup skipped: IAuthService unavailable");
            return;
        }

        // Fire-and-forget: nothing awaits or observes this task, so window startup doesn't wait
        // for token retrieval, and its exceptions must be caught inside.
        _ = Task.Run(async () =>
        {
            try
            {
                var token = await authService.GetValidAccessTokenAsync();
                StartupDiagnostics.Log(string.IsNullOrWhiteSpace(token)
                    ? "Silent auth warmup found no cached token"
                    : "Silent auth warmup acquired cached token");
            }
            catch (Exception exception)
            {
                StartupDiagnostics.Log(exception, "Silent auth warmup failed");
            }
        });
    }

    private static void ApplyStartupCulture()
    {
        var culture = ResolveStartupCulture();
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }

    private static CultureInfo ResolveStartupCulture()
    {
        // "app-culture" takes priority over "language", and a blank or unresolvable value falls
        // through to the next key and finally to en-GB. For example, app-culture stored as an
        // empty string with language set to "fr-FR" yields fr-FR.
        foreach (var key in new[] { "app-culture", "language" })
        {
            if (Preferences.ContainsKey(key) && TryCreateCulture(Preferences.Get(key, string.Empty), out var culture))
            {
                return culture;
            }
        }

        return CultureInfo.GetCultureInfo("en-GB");
    }

    private static bool TryCreateCulture(string cultureName, out CultureInfo culture)
    {
        if (string.IsNullOrWhiteSpace(cultureName))
        {
            // Invariant culture only fills the out parameter; the caller ignores it when false is
            // returned.
            culture = CultureInfo.InvariantCulture;
            return false;
        }

        try
        {
            culture = CultureInfo.GetCultureInfo(cultureName);
            return true;
        }
        catch (CultureNotFoundException)
        {
            culture = CultureInfo.InvariantCulture;
            return false;
        }
    }
}
