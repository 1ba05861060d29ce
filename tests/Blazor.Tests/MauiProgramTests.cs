using Blazor.Model.SessionData;
using Blazor.Services.Api.Subscription;
using Blazor.Services.Interfaces;
using Blazor.UI.MauiHybrid;
using Blazor.UI.MauiHybrid.Services;
using Blazor.UI.RCL.Authentication;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Auth;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Blazor.Tests;

/// <summary>
/// The MAUI head's start on plain net10.0. Left unresolved here, because the MAUI storage APIs
/// (Preferences, FileSystem) throw on plain net10.0 and these services need them while being built:
/// IApplication (App reads its start culture from Preferences in its constructor) and
/// Blazor.Services.View.Logic.Interfaces.IFileInteropService (MauiFileInteropService keeps its
/// picked files under FileSystem.CacheDirectory in a static field).
/// </summary>
public class MauiProgramTests
{
    [Fact]
    public void CreateMauiApp_resolves_the_services_the_pages_need()
    {
        using var app = MauiProgram.CreateMauiApp();
        using var scope = app.Services.CreateScope();
        var services = scope.ServiceProvider;

        // What the head's own components (RootApp, Routes) inject.
        Assert.NotNull(services.GetRequiredService<SessionData>());
        Assert.NotNull(services.GetRequiredService<NavigationManager>());
        Assert.NotNull(services.GetRequiredService<ISubscriptionApiService>());
        Assert.IsType<CustomAuthenticationStateProvider>(services.GetRequiredService<AuthenticationStateProvider>());
        Assert.NotNull(services.GetRequiredService<IStringLocalizer<AppRes>>());
        Assert.NotNull(services.GetRequiredService<IJSRuntime>());

        // The platform services of this head win over the browser ones the RCL registers first.
        Assert.IsType<MauiFileDownloadService>(services.GetRequiredService<IFileDownloadService>());
        Assert.IsType<MauiUrlLauncherService>(services.GetRequiredService<IUrlLauncherService>());
        Assert.IsType<MauiClipboardService>(services.GetRequiredService<IClipboardService>());
        Assert.IsType<MauiPlatformDetectionService>(services.GetRequiredService<IPlatformDetectionService>());
        Assert.IsType<MauiStartupDiagnosticsFileService>(services.GetRequiredService<IStartupDiagnosticsFileService>());
        Assert.IsType<MauiUiThreadDispatcher>(services.GetRequiredService<IUiThreadDispatcher>());

        Assert.IsType<AuthService>(services.GetRequiredService<IAuthService>());
        Assert.NotNull(services.GetRequiredService<AppUpdateService>());
        Assert.NotNull(services.GetRequiredService<ISkyAtlasService>());
        Assert.NotNull(services.GetRequiredService<IFovOverlayService>());
        Assert.NotNull(services.GetRequiredService<ISidebarStateService>());
        Assert.NotNull(services.GetRequiredService<BackgroundDatabaseInitializationService>());
        Assert.Same(
            services.GetRequiredService<PushRegistrationCoordinator>(),
            services.GetRequiredService<IPushRegistrationCoordinator>());
    }

    [Fact]
    public void CreateMauiApp_without_a_packaged_settings_file_keeps_the_built_in_addresses()
    {
        // appsettings.json cannot be opened from an app package here, so only the defaults remain.
        using var app = MauiProgram.CreateMauiApp();
        var configuration = app.Services.GetRequiredService<IConfiguration>();
        var clients = app.Services.GetRequiredService<IHttpClientFactory>();

        Assert.Equal("astromanager-maui", configuration["Keycloak:ClientId"]);
        Assert.Equal(new Uri("https://api.astromanager.example/"), clients.CreateClient("WebAPI").BaseAddress);
        Assert.Equal(new Uri("https://api.astromanager.example/"), clients.CreateClient("PublicAPI").BaseAddress);
        Assert.Equal(new Uri("https://astromanager.example/"), clients.CreateClient("AstroSiteUpdates").BaseAddress);
    }
}
