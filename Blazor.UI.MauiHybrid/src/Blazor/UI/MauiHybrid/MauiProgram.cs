/*
 * Builds the app host. It layers a packaged JSON settings file over in-memory defaults, registers
 * UI, platform, authentication, session, offline database and HTTP services, and returns the built
 * app. All of this runs inside a try block. Its catch logs a failure through the startup
 * diagnostics and then rethrows, and its finally disposes the memory streams that hold settings
 * content. Global exception logging is switched on first, so anything that fails later in startup
 * is captured. Several registrations use factories that log before and after constructing their
 * service, so the startup log shows which dependency resolution stalled or threw.
 */
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Cropper.Blazor.Extensions;
using CommunityToolkit.Maui;
using Blazor.UI.MauiHybrid.Services;
using Blazor.UI.RCL.Extensions;
using Blazor.UI.RCL.Authentication;
using Blazor.UI.RCL.Services;
using Blazor.Services.Core.Astrometry;
using Syncfusion.Blazor;
using Syncfusion.Licensing;
using Microsoft.AspNetCore.Components.Authorization;
using Blazor.UI.RCL.Services.Auth;
using Syncfusion.Blazor.Grids;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Subscription;
using Blazor.UI.RCL.Services.Diagnostics;
using Blazor.Services.Interfaces;
using Microsoft.Extensions.Configuration;
using System.IO;

namespace Blazor.UI.MauiHybrid;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		// Collects the in-memory copies of settings files. They must stay open until the
		// configuration is built from them, and the finally block disposes them whether startup
		// succeeds or fails.
		var retainedConfigurationStreams = new List<Stream>();

		try
		{
			StartupDiagnostics.InitializeGlobalExceptionLogging();
			StartupDiagnostics.Log(nameof(MauiProgram) + "." + nameof(CreateMauiApp) + " starting");

			var builder = MauiApp.CreateBuilder();

			// Registers the component library license before any of its services are added.
			SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

			// Add in-memory default configuration
			var configBuilder = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
			{
				["Keycloak:ClientId"] = "astromanager-maui",
				["Keycloak:ClientIdAndroid"] = "astromanager-maui-android",
				["Keycloak:Authority"] = "https://auth.astromanager.example/realms/astromanager",
				["Keycloak:Scope"] = "astromanager-api",
				["BackendUrl"] = "https://api.astromanager.example/",
				["AstroSiteUrl"] = "https://astromanager.example/",
				["OfflineDatabase:EnableOfflineDatabase"] = "true",
				["OfflineDatabase:EnableOfflineDatabaseAndroid"] = "true",
				["OfflineDatabase:PreferOnlineSearchAndroid"] = "false",
				["OfflineDatabase:AsyncInitialization"] = "true"
			});

			// A failure opening or reading the packaged file leaves only the in-memory defaults.
			// When the file does load, its keys override the defaults, because a later
			// configuration source wins.
			try
			{
				AddPackageJsonStream(configBuilder, retainedConfigurationStreams, "appsettings.json");
			}
			catch (Exception)
			{
				// The packaged settings file is optional.
			}

			// Building reads the JSON stream at this point, so the retained stream is no longer
			// needed afterwards. The result is also merged into the host configuration, which the
			// HTTP client setup below reads.
			var configuration = configBuilder.Build();
			builder.Configuration.AddConfiguration(configuration);

			builder
				.UseMauiApp<App>()
				.UseMauiCommunityToolkit()
				.ConfigureFonts(fonts =>
				{
					fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				});

			builder.Services.AddMauiBlazorWebView();

			// Add Syncfusion Blazor services
			builder.Services.AddSyncfusionBlazor();

			// Add cropper service
			builder.Services.AddCropper();
			builder.Services.AddSingleton<Syncfusion.Blazor.ISyncfusionStringLocalizer, SyncfusionLocalizer>();

			// Add custom services from MauiHybrid
			builder.Services.AddSingleton<IPlatformAuthService, MauiPlatformAuthService>();
			builder.Services.AddSingleton<IStartupDiagnosticsSink, MauiStartupDiagnosticsSink>();
			// Constructed by hand so construction can be logged. The instance also receives the
			// root service provider.
			builder.Services.AddSingleton<IAuthService>(sp =>
			{
				StartupDiagnostics.Log("DI resolving IAuthService");
				var authService = new AuthService(
					sp.GetRequiredService<IConfiguration>(),
					sp.GetRequiredService<IPlatformAuthService>(),
					sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<AuthService>>(),
					sp);
				StartupDiagnostics.Log("DI resolved IAuthService");
				return authService;
			});
			// Localization services required by RCL components using IStringLocalizer<T>
			builder.Services.AddLocalization();
			builder.Services.AddMemoryCache();
			AstrometryServiceFactory.AddAstrometryServices(builder.Services);

			// Add HttpClient services using the shared RCL extensions
			builder.Services.AddHttpClientServices();
			builder.Services.AddLocalServices();
			builder.Services.AddValidationServices();
			builder.Services.AddMiscServices();

			builder.Services.AddSingleton<ISidebarStateService, SidebarStateService>();

			// Offline database management services
			builder.Services.AddSingleton<OfflineDatabaseConfigService>();
			builder.Services.AddScoped<BackgroundDatabaseInitializationService>();
			builder.Services.AddScoped<ISkyAtlasService, SkyAtlasService>();
			builder.Services.AddScoped<IFovOverlayService, FovOverlayService>();

			builder.Services.AddSingleton<IUiThreadDispatcher, MauiUiThreadDispatcher>();
			builder.Services.AddSingleton<IUrlLauncherService, MauiUrlLauncherService>();
			builder.Services.AddSingleton<IFileDownloadService, MauiFileDownloadService>();
			builder.Services.AddSingleton<IStartupDiagnosticsFileService, MauiStartupDiagnosticsFileService>();
			builder.Services.AddSingleton<IClipboardService, MauiClipboardService>();
			builder.Services.AddScoped<Blazor.Services.View.Logic.Interfaces.IFileInteropService, MauiFileInteropService>();
			builder.Services.AddSingleton<IPlatformDetectionService, MauiPlatformDetectionService>();
			builder.Services.AddSingleton<IAppWindowService, MauiAppWindowService>();
			builder.Services.AddSingleton<IAppUpdatePlatformInfo, MauiAppUpdatePlatformInfo>();
			builder.Services.AddSingleton<AppUpdateService>();
			builder.Services.AddSingleton<IClientRequestMetadataProvider, MauiClientRequestMetadataProvider>();
			builder.Services.AddSingleton<PushRegistrationCoordinator>();
			// Forwards the interface to the concrete singleton, so both resolve to one shared
			// instance rather than two.
			builder.Services.AddSingleton<IPushRegistrationCoordinator>(sp => sp.GetRequiredService<PushRegistrationCoordinator>());
			builder.Services.AddSingleton<IPushTokenProvider, NullPushTokenProvider>();
			builder.Services.AddSingleton<IPushNotificationPermissionService, DefaultPushNotificationPermissionService>();

			// Add configuration as a service
			builder.Services.AddSingleton<IConfiguration>(configuration);

			// Add custom authentication state provider
			builder.Services.AddScoped<AuthenticationStateProvider>(sp =>
			{
				StartupDiagnostics.Log("DI resolving AuthenticationStateProvider");
				// Scoped, so each scope gets its own provider, while all of them share the
				// singleton auth service and session data.
				var provider = new CustomAuthenticationStateProvider(
					sp.GetRequiredService<IAuthService>(),
					sp.GetRequiredService<SessionData>(),
					sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<CustomAuthenticationStateProvider>>(),
					sp);
				StartupDiagnostics.Log("DI resolved AuthenticationStateProvider");
				return provider;
			});

			// Add authorization services
			builder.Services.AddAuthorizationCore();

			// Add SessionData as a Singleton
			builder.Services.AddSingleton<SessionData>(sp =>
			{
				StartupDiagnostics.Log("DI resolving SessionData");
				var sessionData = new SessionData();
				// The session reloads the night of a date through the astronomy service.
				sessionData.AstronomicalDataLoader = async (observatory, date) =>
				{
					// Each load opens and disposes its own scope. This lets the singleton session
					// use the astronomy service without holding one instance of it for the life of
					// the app.
					using var scope = sp.CreateScope();
					return await scope.ServiceProvider.GetRequiredService<Shared.Services.Astronomy.Interfaces.IAstronomyService>().GetAstronomicalDataAsync(observatory, date);
				};
				StartupDiagnostics.Log("DI resolved SessionData");
				return sessionData;
			});

			// Add subscription API service
			builder.Services.AddScoped<ISubscriptionApiService>(sp =>
			{
				StartupDiagnostics.Log("DI resolving ISubscriptionApiService");
				// Uses the WebAPI named client registered below, so these requests carry the
				// metadata and auth headers.
				var httpClient = sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI");
				var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<SubscriptionApiService>>();
				var service = new SubscriptionApiService(httpClient, logger);
				StartupDiagnostics.Log("DI resolved ISubscriptionApiService");
				return service;
			});

			// Add HTTP message handlers and named clients
			builder.Services.AddTransient<AuthHeaderHandler>();
			builder.Services.AddTransient<ClientMetadataHeaderHandler>();
			// The configure delegate runs when a client is created, not now, so a missing
			// BackendUrl throws at the first use of the client rather than at startup.
			// ClientMetadataHeaderHandler is added first, which makes it the outer handler; it
			// runs before AuthHeaderHandler on each request.
			builder.Services.AddHttpClient("WebAPI", client =>
			{
				client.BaseAddress = new Uri(builder.Configuration["BackendUrl"] ?? throw new InvalidOperationException("BackendUrl is not configured"));
				client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
			})
			.AddHttpMessageHandler<ClientMetadataHeaderHandler>()
			.AddHttpMessageHandler<AuthHeaderHandler>();
			builder.Services.AddHttpClient("CloudObjectStorageUpload", client =>
			{
				// Removes the default 100 second client timeout so long uploads are not cancelled
				// partway. Any limit must come from the caller's own cancellation.
				client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
			});
			// Same base address and Accept header as WebAPI, but only the metadata handler is
			// attached, so requests through it get no auth header from this pipeline.
			builder.Services.AddHttpClient("PublicAPI", client =>
			{
				client.BaseAddress = new Uri(builder.Configuration["BackendUrl"] ?? throw new InvalidOperationException("BackendUrl is not configured"));
				client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
			})
			.AddHttpMessageHandler<ClientMetadataHeaderHandler>();
			// Named client for fetching the astro website data
			builder.Services.AddHttpClient("AstroSiteUpdates", client =>
			{
				// Falls back to the built-in site address when the setting is absent, unlike the
				// backend clients, which throw instead.
				client.BaseAddress = new Uri(builder.Configuration["AstroSiteUrl"] ?? "https://astromanager.example/");
				client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
			});
			builder.Services.AddHttpClient("SimbadClient", client =>
			{
				// Allows up to five minutes per request and sends a fixed user agent on each one.
				client.Timeout = TimeSpan.FromMinutes(5);
				client.DefaultRequestHeaders.UserAgent.ParseAdd("AstroManagerV2/1.0");
			});

			// Finalizes the service container. The factory delegates above run later, when their
			// services are first resolved, so their log lines appear after this point.
			var mauiApp = builder.Build();
			StartupDiagnostics.Log(nameof(MauiProgram) + "." + nameof(CreateMauiApp) + " completed");
			return mauiApp;
		}
		catch (Exception ex)
		{
			// Logs the exception with the failing step, then rethrows it unchanged so the caller
			// still sees the original failure and stack.
			StartupDiagnostics.Log(ex, nameof(MauiProgram) + "." + nameof(CreateMauiApp) + " failed");
			throw;
		}
		finally
		{
			// Runs after both success and failure. If startup reached the configuration build, the
			// streams have already been read by then.
			foreach (Stream retainedStream in retainedConfigurationStreams)
			{
				retainedStream.Dispose();
			}
		}
	}

	/// <summary>
	/// Opens a packaged app file, blocking on the async open, and copies it into a seekable memory
	/// stream that is added as a JSON source. The package stream closes when the method returns,
	/// while the memory copy goes into the caller's list for later disposal. Errors such as a
	/// missing file propagate to the caller.
	/// </summary>
	private static void AddPackageJsonStream(IConfigurationBuilder configBuilder, ICollection<Stream> retainedStreams, string fileName)
	{
		using Stream packageStream = FileSystem.OpenAppPackageFileAsync(fileName).GetAwaiter().GetResult();
		var memoryStream = new MemoryStream();
		packageStream.CopyTo(memoryStream);
		// Rewinds after the copy. Without this, the JSON source would read from the end of the
		// stream and find no content.
		memoryStream.Position = 0;
		configBuilder.AddJsonStream(memoryStream);
		retainedStreams.Add(memoryStream);
	}
}
