using System.Security.Claims;
using Blazor.Model.SessionData;
using Blazor.Services.Api.AppInitialization.Interfaces;
using Blazor.Services.Api.Astronomy.Interfaces;
using Blazor.Services.Api.Settings;
using Blazor.Services.View.Logic.Interfaces;
using Blazor.UI.RCL.Services.Auth;
using Blazor.UI.RCL.Services.Diagnostics;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Blazor.UI.RCL.Authentication;

/// <summary>
/// The authentication state of the app, taken from the signed-in user of the auth service. Every
/// sign-in, restore, refresh or sign-out of that service is passed on to the components.
/// </summary>
public class CustomAuthenticationStateProvider : AuthenticationStateProvider, IDisposable
{
    private static readonly AuthenticationState Anonymous = new(new ClaimsPrincipal(new ClaimsIdentity()));

    private readonly IAuthService _authService;
    private readonly SessionData _sessionData;
    private readonly ILogger<CustomAuthenticationStateProvider> _logger;
    private readonly IServiceProvider _serviceProvider;
    private Task? _initializationLoad;

    public CustomAuthenticationStateProvider(
        IAuthService authService,
        SessionData sessionData,
        ILogger<CustomAuthenticationStateProvider> logger,
        IServiceProvider serviceProvider)
    {
        _authService = authService ?? throw new ArgumentNullException(nameof(authService));
        _sessionData = sessionData ?? throw new ArgumentNullException(nameof(sessionData));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        _authService.AuthenticationStateChanged += OnAuthServiceStateChanged;
    }

    /// <summary>
    /// Restores a cached session once (silently), then reads the user's claims. A failure reads as
    /// signed out. The first signed-in answer starts loading the session's startup data (once per
    /// sign-in: a signed-out answer lets the next sign-in load it again).
    /// </summary>
    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        try
        {
            if (!_authService.IsAuthenticated)
            {
                await _authService.TryRestoreSessionAsync();
            }

            var user = await _authService.GetUserClaimsAsync();
            LogStartup($"CustomAuthenticationStateProvider resolved authenticated={user?.Identity?.IsAuthenticated ?? false}");
            _initializationLoad = user?.Identity?.IsAuthenticated == true ? _initializationLoad ?? LoadInitializationDataAsync() : null;
            return user is null ? Anonymous : new AuthenticationState(user);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Reading the authentication state failed; treating the user as signed out");
            return Anonymous;
        }
    }

    /// <summary>
    /// Signs the user out of the auth service, drops the user's cached subscription and tells the
    /// components that nobody is signed in.
    /// </summary>
    public async Task LogoutAsync()
    {
        LogStartup("CustomAuthenticationStateProvider.LogoutAsync entered");
        await _authService.SignOutAsync();
        _sessionData.SetCurrentUserSubscription(null);
        NotifyAuthenticationStateChanged(Task.FromResult(Anonymous));
    }

    /// <summary>
    /// Copies the bulk startup data into the session, loads the selected observatory's night of the
    /// session's date with its filter moon profiles into it and hands the user preferences to the
    /// preference service (theme, culture, accent colours); a failure shows the service's readable
    /// message through the error handler.
    /// </summary>
    private async Task LoadInitializationDataAsync()
    {
        try
        {
            var data = await _serviceProvider.GetRequiredService<IAppInitializationApiService>().GetBulkInitializationDataAsync();
            if (data is null)
            {
                return;
            }

            _sessionData.DSOCatalogs = data.DSOCatalogs;
            _sessionData.DSOConstellationsDisplay = data.DSOConstellationsDisplay;
            _sessionData.DSOObjectTypesBaseOnly = data.DSOObjectTypesBaseOnly;
            _sessionData.Constellations = data.Constellations;
            _sessionData.TargetTypes = data.TargetTypes;
            _sessionData.Placeholders = data.Placeholders;
            _sessionData.WorkingDirectories = data.WorkingDirectories;
            _sessionData.Equipments = data.Equipments;
            _sessionData.UpdateObservatories(data.Observatories);
            await _serviceProvider.GetRequiredService<IAstronomyApiService>().LoadSingleAstronomicalDataPointForCurrentObservatoryAndSessionDate(_sessionData.CurrentAstronomicalData.Date);
            await _serviceProvider.GetRequiredService<UserPreferenceService>().InitializeFromBulkDataAsync(data.UserPreferences);
        }
        catch (Exception ex)
        {
            LogStartup($"CustomAuthenticationStateProvider loading initialization data failed: {ex.Message}");
            await _serviceProvider.GetRequiredService<IErrorHandlerService>().HandleErrorAsync("Error loading initialization data", ex.Message);
        }
    }

    private void OnAuthServiceStateChanged(object? sender, AuthStateChangedEventArgs e)
    {
        NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
    }

    private void LogStartup(string message)
    {
        _logger.LogInformation("{StartupDiagnosticMessage}", message);
        if (_serviceProvider.GetService(typeof(IStartupDiagnosticsSink)) is IStartupDiagnosticsSink sink)
        {
            sink.Log(message);
        }
    }

    public void Dispose()
    {
        _authService.AuthenticationStateChanged -= OnAuthServiceStateChanged;
    }
}
