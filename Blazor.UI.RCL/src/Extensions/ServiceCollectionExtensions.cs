/*
 * Registers the UI library's services with the dependency injection container in four groups:
 * HTTP-backed API clients, local UI and computation services, shared validators, and a facts
 * loader. Most API clients are built by factory lambdas that ask IHttpClientFactory for the named
 * client "WebAPI" and pass it, usually with a typed logger, to the constructor. The lambdas run
 * when a service is first resolved, not when it is registered. Some clients also resolve the
 * SessionData singleton that AddLocalServices registers, so a host must call both methods before
 * building the provider, though their order does not matter.
 */
using System.Net.Http;
using Blazor.Model.SessionData;
using Blazor.Services.Api;
using Blazor.Services.Api.ATarget;
using Blazor.Services.Api.AUser.Interfaces;
using Blazor.Services.Api.AUser;
using Blazor.Services.Api.Admin;
using Blazor.Services.Api.Admin.Interfaces;
using Blazor.Services.Api.AImage;
using Blazor.Services.Api.AImage.Interfaces;
using Blazor.Services.Api.Astronomy;
using Blazor.Services.Api.Astronomy.Interfaces;
using Blazor.Services.Api.AppInitialization;
using Blazor.Services.Api.AppInitialization.Interfaces;
using Blazor.Services.Api.AstroBin;
using Blazor.Services.Api.Client;
using Blazor.Services.Api.Client.Interfaces;
using Blazor.Services.Api.DSO;
using Blazor.Services.Api.DSO.Interfaces;
using Blazor.Services.Api.Master;
using Blazor.Services.Api.Master.Interfaces;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Api.Targets;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.Services.Api.Users;
using Blazor.Services.Core.FITS.Interfaces;
using Blazor.Services.TelescopeSync;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Shared.Services.Validations.Services.Extensions;
using Shared.Services.TelescopeSync.Interfaces;
using Ixveto.Blazor.Masonry.Registrars;
using Blazor.Services.Core.AImage;
using Blazor.Services.Core.AImage.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Scheduler;
using Blazor.Services.Api.Subscription;
using Blazor.Services.View.Logic;
using Shared.Services.Scheduler;
using Blazor.Services.Core.FITS;
using Blazor.Services.Core.Scheduler;
using Blazor.Services.View.Logic.Interfaces;
using Blazor.Services.View.Helper;
using Blazor.Services.View.Helper.Interfaces;
using Blazor.Services.Api.Common.Interfaces;
using Blazor.Services.Api.Common;
using Blazor.Services.View.Events.Interfaces;
using Blazor.Services.View.Events;
using Shared.Services.Astronomy;
using Shared.Services.Astronomy.Interfaces;
using Blazor.UI.RCL.Authentication;
using Blazor.UI.RCL.Services.Interfaces;
using Microsoft.AspNetCore.SignalR.Client;
using Blazor.UI.RCL.Extensions;
using Blazor.UI.RCL.Services;
using Blazor.Services;
using Blazor.Services.AstroFacts;
using Blazor.Services.Api.Weather.Interfaces;
using Blazor.Services.Api.Weather;
using Blazor.Services.Api.CloudStorage.Interfaces;
using Blazor.Services.Api.CloudStorage;

namespace Blazor.UI.RCL.Extensions
{
    /// <summary>
    /// Provides extension methods for registering services in the dependency injection container.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers HTTP client services for local API controllers.
        /// </summary>
        /// <param name="services">The service collection to add services to.</param>
        /// <returns>The updated service collection.</returns>
        public static IServiceCollection AddHttpClientServices(this IServiceCollection services)
        {
            // Admin Services
            services.AddScoped<IDeepSkyObjectCatalogImportApiService>(sp =>
                new DeepSkyObjectCatalogImportApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<DeepSkyObjectCatalogImportApiService>>()));

            // Every client in this method follows the same pattern:
            // IHttpClientFactory.CreateClient hands out a new HttpClient each time a lambda runs,
            // while the factory pools the underlying handlers, so a scoped client gets a fresh
            // HttpClient per scope. The host must register IHttpClientFactory and configure the
            // "WebAPI" name. GetRequiredService throws InvalidOperationException if the factory is
            // missing, and an unconfigured name yields a client with default settings, such as no
            // base address.
            services.AddScoped<IDeepSkyObjectImageApiService>(sp =>
                new DeepSkyObjectImageApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<DeepSkyObjectImageApiService>>()));

            // Each registration calls the constructor by hand instead of letting the container
            // pick one. Adding, removing or reordering a constructor parameter on any of these
            // classes therefore means editing its lambda too, or this call stops compiling.
            services.AddScoped<IEmailConfigurationApiService>(sp =>
                new EmailConfigurationApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<EmailConfigurationApiService>>()));

            services.AddScoped<IAdminUserApiService>(sp =>
                new AdminUserApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<AdminUserApiService>>()));

            services.AddScoped<IErrorLogApiService>(sp =>
                new ErrorLogApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<ErrorLogApiService>>()));

            // Image Services
            services.AddScoped<INasaApodApiService>(sp =>
                new NasaApodApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<NasaApodApiService>>()));

            // Astronomy Services
            services.AddScoped<IAstronomyApiService>(sp =>
                new AstronomyApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<AstronomyApiService>>(),
                    sp.GetRequiredService<Blazor.Model.SessionData.SessionData>()));

            // DSO Services
            services.AddScoped<IDsoOfflineApiService>(sp =>
                new DsoOfflineApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI")));

            // DSO Services
            services.AddScoped<IDeepSkyObjectApiService>(sp =>
                new DeepSkyObjectApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<DeepSkyObjectApiService>>()));

            services.AddScoped<IObservationNoteApiService>(sp =>
                new ObservationNoteApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<ObservationNoteApiService>>()));

            // AImage Services
            services.AddScoped<IAstroImageApiService>(sp =>
                new AstroImageApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<AstroImageApiService>>()));

            services.AddScoped<IImageStatisticsApiService>(sp =>
                new ImageStatisticsApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<ImageStatisticsApiService>>()));

            // Master Services
            services.AddSingleton<IConstellationApiService>(sp =>
                new ConstellationApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<ConstellationApiService>>()));

            // The ConstellationApiService above is a singleton, so it holds one HttpClient and one
            // logger for the whole life of the provider. This Simbad object type client is scoped
            // and gets a new HttpClient in each scope. Changing either lifetime changes how long
            // that client, and anything the instance keeps, is shared.
            services.AddScoped<ISimbadObjectTypeApiService>(sp =>
                new SimbadObjectTypeApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<SimbadObjectTypeApiService>>()));

            // Settings Services
            services.AddScoped<IEquipmentApiService>(sp =>
                new EquipmentApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<EquipmentApiService>>()));

            // The equipment and camera catalog clients, and the settings clients that follow, are
            // all scoped. Each scope constructs its own instance the first time it is requested
            // and reuses it for the rest of that scope.
            services.AddScoped<ICameraCatalogApiService>(sp =>
                new CameraCatalogApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<CameraCatalogApiService>>()));

            services.AddScoped<IObservatoryApiService>(sp =>
                new ObservatoryApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<ObservatoryApiService>>()));

            services.AddScoped<IMoonAvoidanceProfileApiService>(sp =>
                new MoonAvoidanceProfileApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<MoonAvoidanceProfileApiService>>()));

            services.AddScoped<IImageGradingCriteriaSetApiService>(sp =>
                new ImageGradingCriteriaSetApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<ImageGradingCriteriaSetApiService>>()));

            services.AddScoped<IRuntimeStopSafetyPolicyApiService>(sp =>
                new RuntimeStopSafetyPolicyApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<RuntimeStopSafetyPolicyApiService>>()));

            services.AddScoped<IWorkingDirectoryApiService>(sp =>
                new WorkingDirectoryApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<WorkingDirectoryApiService>>()));

            services.AddScoped<IUserKeyStorageApiService>(sp =>
                new UserKeyStorageApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<UserKeyStorageApiService>>()));

            services.AddScoped<IGlobalPageDefaultViewApiService>(sp =>
                new GlobalPageDefaultViewApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<GlobalPageDefaultViewApiService>>()));

            // User Management API Services
            services.AddScoped<IUserProfileApiService>(sp =>
                new UserProfileApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<UserProfileApiService>>()));

            services.AddScoped<ISubscriptionApiService>(sp =>
                new SubscriptionApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<SubscriptionApiService>>()));

            // The imaging goal template client's constructor takes only the HttpClient, so no
            // logger is resolved for it. The same reduced shape recurs for the DSO offline client
            // above and for several target, session monitor and session execution clients below.
            services.AddScoped<IImagingGoalTemplateApiService>(sp =>
                new ImagingGoalTemplateApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI")));

            
            // Telescope Sync - Singleton
            services.AddSingleton<ITelescopeStatusMonitorService>(sp =>
                new TelescopeStatusMonitorService(
                    sp.GetRequiredService<ILogger<TelescopeStatusMonitorService>>(),
                    sp.GetRequiredService<IHttpClientFactory>()));

            

            // Target Services
            services.AddScoped<ITargetApiService>(sp =>
                new TargetApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<TargetApiService>>()));

            // From here through the reminder client, the target clients take only the WebAPI
            // HttpClient, with no logger. The telescope status monitor registered just above
            // differs: it receives the IHttpClientFactory itself instead of a created client, and
            // as a singleton it keeps that factory for the life of the provider.
            services.AddScoped<ITargetListApiService>(sp =>
                new TargetListApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI")));

            services.AddScoped<ITargetListItemApiService>(sp =>
                new TargetListItemApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI")));

            services.AddScoped<ICommunityTargetApiService>(sp =>
                new CommunityTargetApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI")));

            services.AddScoped<ITelescopiusImportApiService>(sp =>
                new TelescopiusImportApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI")));

            services.AddScoped<ITargetReminderApiService>(sp =>
                new TargetReminderApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI")));

            // Target Search UI Services
            services.AddScoped<ITargetSearchService, TargetSearchService>();
            // The search service is scoped but the execution service is a singleton. One execution
            // instance is therefore shared by every scope, and anything passed to its constructor
            // lives as long as the provider. State kept there is visible across scopes, while each
            // scope gets its own TargetSearchService.
            services.AddSingleton<ITargetSearchExecutionService, TargetSearchExecutionService>();

            // Scheduler Services
            services.AddScoped<IScheduledTargetApiService>(sp =>
                new ScheduledTargetApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<ScheduledTargetApiService>>()));

            services.AddScoped<ISchedulerConfigurationApiService>(sp =>
                new SchedulerConfigurationApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<SchedulerConfigurationApiService>>()));

            services.AddScoped<IScheduledSessionApiService>(sp =>
                new ScheduledSessionApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<ScheduledSessionApiService>>()));

            services.AddScoped<IScheduledTargetPanelApiService>(sp =>
                new ScheduledTargetPanelApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<ScheduledTargetPanelApiService>>()));

            services.AddScoped<IExposureTemplateApiService>(sp =>
                new ExposureTemplateApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<ExposureTemplateApiService>>()));

            // The interface is written with its full namespace. Consumers must inject this exact
            // type, because a same-named interface in another namespace would be a different
            // service key with no registration.
            services.AddScoped<Blazor.Services.Api.Scheduler.ISchedulerTargetTemplateApiService>(sp =>
                new SchedulerTargetTemplateApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<SchedulerTargetTemplateApiService>>()));

            services.AddScoped<ISchedulerPreviewApiService>(sp =>
                new SchedulerPreviewApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<SchedulerPreviewApiService>>()));

            services.AddScoped<ICapturedImageApiService>(sp =>
                new CapturedImageApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<CapturedImageApiService>>()));

            services.AddScoped<IImageRetrievalService>(sp =>
                new ImageRetrievalService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<ImageRetrievalService>>()));

            services.AddScoped<IImagingGoalApiService>(sp =>
                new ImagingGoalApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<ImagingGoalApiService>>()));

            services.AddScoped<ISessionMonitorApiService>(sp =>
                new SessionMonitorApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI")));

            // Client Services
            services.AddScoped<IRemoteCommandApiService>(sp =>
                new RemoteCommandApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<RemoteCommandApiService>>()));

            services.AddScoped<ISequencerLogApiService>(sp =>
                new SequencerLogApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<SequencerLogApiService>>()));

            // Night Report API Service
            services.AddScoped<INightReportApiService>(sp =>
                new NightReportApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<NightReportApiService>>()));

            // Client-status SignalR
            services.AddScoped<ISignalRAccessTokenProvider, SignalRAccessTokenProvider>();
            // The token provider is fetched with GetService, which returns null instead of
            // throwing when no registration exists. It is registered on the line above, so
            // removing that line would pass null to the constructor rather than fail at
            // resolution. SessionData, by contrast, is required and comes from the singleton
            // registered in AddLocalServices, so this scoped SignalR service sees the same session
            // object in every scope.
            services.AddScoped<IClientStatusSignalRService>(sp =>
                new ClientStatusSignalRService(
                    sp.GetRequiredService<ILogger<ClientStatusSignalRService>>(),
                    sp.GetRequiredService<Blazor.Model.SessionData.SessionData>(),
                    sp.GetService<ISignalRAccessTokenProvider>()));

            // User API Services
            services.AddScoped<IUserApiService>(sp =>
                new UserApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<UserApiService>>()));

            // The notification, push device and bug report clients share the scoped WebAPI
            // pattern. Because each resolution builds its own HttpClient, default request headers
            // set on one of them do not carry over to the others.
            services.AddScoped<INotificationApiService>(sp =>
                new NotificationApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<NotificationApiService>>()));

            services.AddScoped<IPushDeviceApiService>(sp =>
                new PushDeviceApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<PushDeviceApiService>>()));

            services.AddScoped<IBugReportApiService>(sp =>
                new BugReportApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<BugReportApiService>>()));

            // App Initialization Services
            services.AddScoped<IAppInitializationApiService>(sp =>
                new AppInitializationApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<AppInitializationApiService>>()));


            // AstroBin Services
            services.AddScoped<IAstroBinApiService>(sp =>
                new AstroBinApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<AstroBinApiService>>()));

            // Weather Services
            services.AddScoped<IWeatherApiService>(sp =>
                new WeatherApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<WeatherApiService>>()));

            // Client Management API Services
            services.AddScoped<IClientLicenseApiService>(sp =>
                new ClientLicenseApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<ClientLicenseApiService>>()));

            services.AddScoped<IClientConfigurationApiService>(sp =>
                new ClientConfigurationApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<ClientConfigurationApiService>>()));

            // Cloud Storage API Service
            services.AddScoped<ICloudStorageApiService>(sp =>
                new CloudStorageApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<IHttpClientFactory>(),
                    sp.GetRequiredService<ILogger<CloudStorageApiService>>()));


            // Session Execution API Service
            services.AddScoped<ISessionExecutionApiService>(sp =>
                new SessionExecutionApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI")));


            // Client Target Queue API Service
            services.AddScoped<IClientTargetQueueApiService>(sp =>
                new ClientTargetQueueApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<ClientTargetQueueApiService>>()));

            // Returning the same collection lets a host chain this call with the other Add
            // methods. Calling any of these methods twice adds a second descriptor for each
            // service: plain resolution then returns the last one, while an IEnumerable of that
            // service yields both.
            return services;
        }

        /// <summary>
        /// Registers local service classes required by the BlazorUi components.
        /// </summary>
        /// <param name="services">The service collection to add services to.</param>
        /// <returns>The updated service collection.</returns>
        public static IServiceCollection AddLocalServices(this IServiceCollection services)
        {
            // Register UserPreferenceService
            services.AddScoped<Blazor.Services.Api.Settings.UserPreferenceService>();

            // Register ReviewImportStatusService
            services.AddScoped<Blazor.UI.RCL.Services.ReviewImportStatusService>();
            // As a singleton, SessionData is one instance shared for the life of the provider by
            // every scope and by every scoped client that resolves it, such as AstronomyApiService
            // and ClientStatusSignalRService. Making it scoped would give each scope its own
            // instance. It is registered in this method even though AddHttpClientServices depends
            // on it, which is why both methods must be called.
            services.AddSingleton<Blazor.Model.SessionData.SessionData>();

            // UI Layout Services
            services.AddScoped<IPageCardLayoutService, PageCardLayoutService>();
            // Page card layout stays per scope, while scheduler configuration state is a
            // singleton. That means one instance is shared across scopes, and any values it holds
            // persist until the provider is disposed.
            services.AddSingleton<ISchedulerConfigurationStateService, SchedulerConfigurationStateService>();

            // Masonry Layout Services
            services.AddMasonryInteropAsScoped();

            // Image Analysis Services
            services.AddScoped<IAstroImageAnalyzerService, AstroImageAnalyzerService>();
            services.AddScoped<ILocalCalibrationService, LocalCalibrationService>();
            services.AddScoped<ILocalIntegrationPreviewService, LocalIntegrationPreviewService>();

            // Astronomy Calculation Services (using AA+ engine)
            services.AddScoped<IAstronomyService, AASharpAstronomyService>();
            // Consumers depend on IAstronomyService, so the implementation mapped on the line
            // above can be swapped here without touching them. ImagingPossibilitiesService is
            // scoped like it.
            services.AddScoped<IImagingPossibilitiesService, ImagingPossibilitiesService>();

            // Scheduler Services
            services.AddScoped<ISchedulingAlgorithmService, SchedulingAlgorithmService>();
            // SchedulerDashboardStateService is registered by its class type with no interface, so
            // components must inject that concrete class. Being scoped, any state it holds lasts
            // only as long as the scope.
            services.AddScoped<SchedulerDashboardStateService>();
            // The projection service is a singleton registered by class type, shared by every
            // scope.
            services.AddSingleton<SchedulerTargetProjectionService>();
            // This is also a singleton, so it and everything injected into it are created once and
            // shared across scopes.
            services.AddSingleton<ISchedulerTargetProjectionExecutionService, SchedulerTargetProjectionExecutionService>();
            // Chart generation, by contrast, is scoped and gets a new instance per scope.
            services.AddScoped<ISchedulerChartGenerationService, SchedulerChartGenerationService>();

            //FITS file Services
            services.AddScoped<IFitsService, FitsService>();
            // Like IFitsService above, this and the next two FITS services are scoped and
            // registered only by interface. Consumers must request the interface, not the class.
            services.AddScoped<IFitsImageService, FitsImageService>();
            services.AddScoped<IFitsImportService, FitsImportService>();
            services.AddScoped<IFitsMetadataService, FitsMetadataService>();

            // Events
            services.AddScoped<INotificationEventService, NotificationEventService>();

            // Helper Services
            services.AddScoped<ITimeZoneService, TimeZoneService>();
            services.AddScoped<IGeolocationService, GeolocationService>();
            services.AddScoped<ITutorialService, TutorialService>();

            // Error Handler
            services.AddScoped<IErrorHandlerService, ErrorHandlerService>();

            // File Interop
            services.AddScoped<IFileInteropService, FileInteropService>();

            // URL launching
            services.AddScoped<IUrlLauncherService, BlazorUrlLauncherService>();
            services.AddScoped<IAstroManagerLinkService, AstroManagerLinkService>();
            services.AddScoped<IFileDownloadService, BrowserFileDownloadService>();
            // In this library the startup diagnostics file interface maps to
            // UnsupportedStartupDiagnosticsFileService. A host needing another implementation can
            // register one after calling AddLocalServices, since single resolution returns the
            // last registration for a service type.
            services.AddScoped<IStartupDiagnosticsFileService, UnsupportedStartupDiagnosticsFileService>();
            services.AddScoped<IClipboardService, BrowserClipboardService>();
            services.AddScoped<IPlatformDetectionService, PlatformDetectionService>();
            services.AddScoped<IImageWindowService, ImageWindowService>();
            // The browser and platform services in this block are all scoped. For any of their
            // interfaces, a host registration made after this method takes precedence by the same
            // last-registration rule.
            services.AddScoped<IAppEventService, AppEventService>();

            // Push notification open handoff
            services.AddSingleton<PushNotificationOpenService>();

            // Weather Data Service
            services.AddScoped<WeatherDataService>();

            // Image Services
            services.AddScoped<IImageSessionMatchingService, ImageSessionMatchingService>();
            services.AddScoped<IImageValidationService, ImageValidationService>();
            services.AddScoped<IImagingGoalProgressService, ImagingGoalProgressService>();

            // Filter API Service
            services.AddScoped<IFilterApiService>(sp =>
                new FilterApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<FilterApiService>>()));

            // DSO Search and Preview Services
            services.AddScoped<DeepSkyObjectSearchApiService>(sp =>
                new DeepSkyObjectSearchApiService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                    sp.GetRequiredService<ILogger<DeepSkyObjectSearchApiService>>()));

            // Hybrid DSO Search Service
            services.AddScoped<IDeepSkyObjectSearchApiService, HybridDsoSearchService>();

            // Indexed DB DSO Search Service
            services.AddScoped<IIndexedDbDsoService, IndexedDbDsoService>();

            // Chart Loading Queue (Singleton for global queue management)
            services.AddSingleton<IChartLoadingQueueService, ChartLoadingQueueService>();

            // Imaging Possibilities Execution Service
            services.AddScoped<IImagingPossibilitiesExecutionService, ImagingPossibilitiesExecutionService>();

            // IDeepSkyObjectSearchApiService resolves to HybridDsoSearchService, while the
            // concrete DeepSkyObjectSearchApiService is reachable only by its class type.
            // FilterApiService and that search client are built from the "WebAPI" client in this
            // method rather than in AddHttpClientServices. A host calling only
            // AddHttpClientServices would therefore lack them.
            return services;
        }

        /// <summary>
        /// Registers FluentValidation services and validators.
        /// </summary>
        /// <param name="services">The service collection to add services to.</param>
        /// <returns>The updated service collection.</returns>
        public static IServiceCollection AddValidationServices(this IServiceCollection services)
        {
            // Register FluentValidation
            services.AddSharedValidationServices();

            // Validation registration is delegated entirely to AddSharedValidationServices. This
            // wrapper only returns the collection so it can be chained like the other methods.
            return services;
        }

        /// <summary>
        /// Registers miscellaneous services.
        /// </summary>
        /// <param name="services">The service collection to add services to.</param>
        /// <returns>The updated service collection.</returns>
        public static IServiceCollection AddMiscServices(this IServiceCollection services)
        {
            // Astro Facts Loader
            services.AddSingleton<IAstroFactsService, AstroFactsService>();

            // The facts service is a singleton, so one instance, and anything it holds, is shared
            // by every scope for the life of the provider.
            return services;
        }
    }


}
