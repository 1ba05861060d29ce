/*
 * Starts the Linux desktop app by building a Photino Blazor host, layering configuration,
 * registering the services the UI needs, mounting the root component and opening the main window.
 * Main calls BuildConfiguration and passes the result to AddServices. It then adds App, builds the
 * host, sizes the window, hooks the crash dialog and calls Run. AddServices maps the shared UI's
 * platform interfaces to the Linux implementations in this project. It also defines named HTTP
 * clients whose base addresses come from that same configuration, which is itself registered as a
 * singleton so every consumer reads the same values.
 */
using System;
using System.Collections.Generic;
using Blazor.Services.Core.Astrometry;
using Blazor.UI.RCL.Extensions;
using Blazor.UI.LinuxDesktop.Services;
using Blazor.UI.RCL.Authentication;
using Blazor.UI.RCL.Components.Authentication;
using Blazor.UI.RCL.Components.Layout;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Auth;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Photino.Blazor;
using Photino.NET;
using Syncfusion.Licensing;
using Syncfusion.Blazor;
using Cropper.Blazor.Extensions;

namespace Blazor.UI.LinuxDesktop;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var appBuilder = PhotinoBlazorAppBuilder.CreateDefault(args);
        var configuration = BuildConfiguration();
        AddServices(appBuilder, configuration);

        appBuilder.RootComponents.Add<App>("app");

        var app = appBuilder.Build();

        // Turning off the OS default size lets SetSize apply a fixed 1280×820 starting size, and
        // the window stays resizable.
        app.MainWindow.SetTitle("AstroManager").SetUseOsDefaultSize(false).SetSize(1280, 820).SetResizable(true);

        // The handler is subscribed only after Build, so exceptions during configuration or
        // service registration are not shown through this dialog. After that, an unhandled
        // exception's full text is displayed to the user.
        AppDomain.CurrentDomain.UnhandledException += (_, error) =>
        {
            app.MainWindow.ShowMessage("Fatal exception", error.ExceptionObject.ToString(), PhotinoDialogButtons.Ok, PhotinoDialogIcon.Info);
        };

        app.Run();
    }

    /// <summary>
    /// The app's services; the startup tests build their container from these same registrations.
    /// </summary>
    internal static void AddServices(PhotinoBlazorAppBuilder appBuilder, IConfiguration configuration)
    {
        // Registers the exact IConfiguration instance passed in, so services resolving it see the
        // same values used below for HTTP client base addresses.
        appBuilder.Services.AddSingleton(configuration);
        SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
         
        // Configure logging
        appBuilder.Services.AddLogging(logging =>
        {
            logging.AddConsole();
            logging.AddDebug();
            
            // Reduce logging verbosity for noisy astronomy services
            logging.AddFilter("Shared.Services.Astronomy", Microsoft.Extensions.Logging.LogLevel.Warning);
            logging.AddFilter("Shared.Services.Astronomy.AASharpAstronomyService", Microsoft.Extensions.Logging.LogLevel.Warning);
        });

        appBuilder.Services.AddSyncfusionBlazor();

        // Configure Cropper.Blazor JS interop options (optional: customize path/options)
        appBuilder.Services.AddCropper();

        appBuilder.Services.AddSingleton<Syncfusion.Blazor.ISyncfusionStringLocalizer, SyncfusionLocalizer>();
        appBuilder.Services.AddLocalization();
        appBuilder.Services.AddMemoryCache();

        appBuilder.Services.AddAstrometryServices();
        appBuilder.Services.AddHttpClientServices();
        appBuilder.Services.AddLocalServices();
        appBuilder.Services.AddValidationServices();
        appBuilder.Services.AddMiscServices();
        appBuilder.Services.AddSingleton<ISidebarStateService, SidebarStateService>();
        appBuilder.Services.AddSingleton<OfflineDatabaseConfigService>();
        appBuilder.Services.AddScoped<BackgroundDatabaseInitializationService>();

        
        appBuilder.Services.AddScoped<ISkyAtlasService, Blazor.UI.RCL.Services.SkyAtlasService>();
        appBuilder.Services.AddScoped<IFovOverlayService, FovOverlayService>();

        appBuilder.Services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        appBuilder.Services.AddSingleton<Blazor.UI.RCL.Services.Interfaces.IUiThreadDispatcher, Blazor.UI.RCL.Services.ImmediateUiThreadDispatcher>();

        appBuilder.Services.AddSingleton<IPlatformAuthService, LinuxPlatformAuthService>();
        appBuilder.Services.AddSingleton<IClientRequestMetadataProvider, LinuxClientRequestMetadataProvider>();
        appBuilder.Services.AddSingleton<IAppUpdatePlatformInfo, LinuxAppUpdatePlatformInfo>();
        appBuilder.Services.AddSingleton<IAppWindowService, UnsupportedAppWindowService>();
        appBuilder.Services.AddSingleton<IStartupDiagnosticsFileService, LinuxStartupDiagnosticsFileService>();
        appBuilder.Services.AddScoped<IPlatformDetectionService, LinuxPlatformDetectionService>();
        appBuilder.Services.AddScoped<IUrlLauncherService, LinuxUrlLauncherService>();
        appBuilder.Services.AddScoped<IClipboardService, LinuxClipboardService>();
        appBuilder.Services.AddScoped<IFileDownloadService, LinuxFileDownloadService>();
        appBuilder.Services.AddScoped<Blazor.Services.View.Logic.Interfaces.IFileInteropService, LinuxFileInteropService>();

        appBuilder.Services.AddSingleton<AppUpdateService>();

        // The session reloads the night of a date through the astronomy service.
        appBuilder.Services.AddSingleton(sp => new Model.SessionData.SessionData
        {
            AstronomicalDataLoader = async (observatory, date) =>
            {
                // Each load opens its own scope because the loader lives in a singleton, so scoped
                // dependencies are not captured for the app's lifetime. The scope is disposed once
                // the awaited call completes.
                using var scope = sp.CreateScope();
                return await scope.ServiceProvider.GetRequiredService<Shared.Services.Astronomy.Interfaces.IAstronomyService>().GetAstronomicalDataAsync(observatory, date);
            }
        });
        // Built by a factory so AuthService also receives the root provider. As a singleton it is
        // shared by every scoped CustomAuthenticationStateProvider.
        appBuilder.Services.AddSingleton<IAuthService>(sp =>
            new AuthService(
                sp.GetRequiredService<IConfiguration>(),
                sp.GetRequiredService<IPlatformAuthService>(),
                sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<AuthService>>(),
                sp));

        // The provider is scoped but takes the singleton IAuthService and SessionData, so sign-in
        // and session state are shared app-wide.
        appBuilder.Services.AddScoped<Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider>(sp =>
            new CustomAuthenticationStateProvider(
                sp.GetRequiredService<IAuthService>(),
                sp.GetRequiredService<Model.SessionData.SessionData>(),
                sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<CustomAuthenticationStateProvider>>(),
                sp));
        appBuilder.Services.AddAuthorizationCore();

        appBuilder.Services.AddTransient<AuthHeaderHandler>();
        appBuilder.Services.AddTransient<ClientMetadataHeaderHandler>();

        // The configure delegate runs when a WebAPI client is created, so a missing BackendUrl
        // throws InvalidOperationException at that point, not at startup. Handlers run in the
        // order added, so ClientMetadataHeaderHandler sees each request before AuthHeaderHandler.
        appBuilder.Services.AddHttpClient("WebAPI", client =>
        {
            client.BaseAddress = new Uri(configuration["BackendUrl"] ?? throw new InvalidOperationException("BackendUrl is not configured"));
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        }).AddHttpMessageHandler<ClientMetadataHeaderHandler>()
          .AddHttpMessageHandler<AuthHeaderHandler>();

        // This client has no base address, so callers pass absolute URLs. With an infinite
        // timeout, only a caller's cancellation token limits an upload.
        appBuilder.Services.AddHttpClient("CloudObjectStorageUpload", client =>
        {
            client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
        });

        // Uses the same base address and metadata header as WebAPI but without AuthHeaderHandler.
        appBuilder.Services.AddHttpClient("PublicAPI", client =>
        {
            client.BaseAddress = new Uri(configuration["BackendUrl"] ?? throw new InvalidOperationException("BackendUrl is not configured"));
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        }).AddHttpMessageHandler<ClientMetadataHeaderHandler>();

        // Falls back to a built-in address when AstroSiteUrl is absent, so unlike the backend
        // clients it never throws for missing configuration.
        appBuilder.Services.AddHttpClient("AstroSiteUpdates", client =>
        {
            client.BaseAddress = new Uri(configuration["AstroSiteUrl"] ?? "https://astro.example/");
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        });

        // Sets a five-minute timeout in place of the 100-second default and adds a fixed
        // User-Agent to every request.
        appBuilder.Services.AddHttpClient("SimbadClient", client =>
        {
            client.Timeout = TimeSpan.FromMinutes(5);
            client.DefaultRequestHeaders.UserAgent.ParseAdd("AstroManagerV2/1.0");
        });
    }

    internal static IConfiguration BuildConfiguration()
    {
        // The in-memory defaults are added first. Values from appsettings.json, which is added
        // later, override matching keys, and a missing file is ignored.
        return new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Keycloak:ClientId"] = "astromanager-maui",
                ["Keycloak:Authority"] = "https://auth.astro.example/realms/astromanager",
                ["Keycloak:Scope"] = "astromanager-api",
                ["BackendUrl"] = "https://api.astro.example/",
                ["AstroSiteUrl"] = "https://astro.example/",
                ["OfflineDatabase:EnableOfflineDatabase"] = "true",
                ["OfflineDatabase:AsyncInitialization"] = "true"
            })
            .AddJsonFile("appsettings.json", optional: true)
            .Build();
    }
}
