/*
 * Initialize attaches the auth handler once, guarded by a lock, and can also queue a first
 * registration. Each sign-in event or queued start then runs RegisterIfSignedInAsync on the thread
 * pool. That method checks the sign-in, fetches the push token, resolves the device API in a fresh
 * scope and sends one request. The request carries a device id that is kept in the app
 * preferences, so a later start of this installation reuses it.
 */
using Blazor.Services.Api.AUser.Interfaces;
using Blazor.UI.RCL.Services.Auth;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Notifications;

namespace Blazor.UI.MauiHybrid.Services;

/// <summary>
/// Registers this device for push notifications with the backend while a user is signed in:
/// once when initialized with a queued startup registration, and again whenever the
/// authentication state changes to signed in. Without a push token nothing is registered.
/// Registration runs off the UI thread and a failure is only logged.
/// </summary>
public sealed class PushRegistrationCoordinator : IPushRegistrationCoordinator
{
    /// <summary>
    /// Preferences key that GetDeviceId reads and writes; changing it makes the next run register
    /// under a freshly made id.
    /// </summary>
    private const string DeviceIdPreferenceKey = "push-device-id";

    private readonly IServiceProvider _services;
    private readonly IAuthService _authService;
    private readonly IPushTokenProvider _pushTokenProvider;
    private readonly IPushNotificationPermissionService _permissionService;
    private readonly ILogger<PushRegistrationCoordinator> _logger;
    /// <summary>
    /// Guards _subscribed so that Initialize calls racing each other attach the handler once; a
    /// second attachment would run every registration twice per auth change.
    /// </summary>
    private readonly object _gate = new();
    private bool _subscribed;

    public PushRegistrationCoordinator(
        IServiceProvider services,
        IAuthService authService,
        IPushTokenProvider pushTokenProvider,
        IPushNotificationPermissionService permissionService,
        ILogger<PushRegistrationCoordinator> logger)
    {
        _services = services;
        _authService = authService;
        _pushTokenProvider = pushTokenProvider;
        _permissionService = permissionService;
        _logger = logger;
    }

    public void Initialize(bool queueStartupRegistration = true)
    {
        lock (_gate)
        {
            // Only the first call subscribes; later calls can still queue a startup registration.
            if (!_subscribed)
            {
                _authService.AuthenticationStateChanged += OnAuthenticationStateChanged;
                _subscribed = true;
            }
        }

        if (queueStartupRegistration)
        {
            // Runs on the thread pool and is not awaited, so Initialize returns at once;
            // RegisterIfSignedInAsync catches its own exceptions, so the discarded task does not
            // fault.
            _ = Task.Run(RegisterIfSignedInAsync);
        }
    }

    private void OnAuthenticationStateChanged(object? sender, EventArgs e)
    {
        // Also fires on sign-out; the IsAuthenticated check then ends the run before any backend
        // call.
        _ = Task.Run(RegisterIfSignedInAsync);
    }

    private async Task RegisterIfSignedInAsync()
    {
        try
        {
            if (!_authService.IsAuthenticated)
            {
                return;
            }

            var token = await _pushTokenProvider.GetTokenAsync();
            // An empty or blank token ends the run with an info log and no backend call.
            if (string.IsNullOrWhiteSpace(token))
            {
                _logger.LogInformation("Push registration skipped: no push token on {Platform}", DeviceInfo.Platform);
                return;
            }

            // A new scope per run ties the API service's lifetime to this one request and disposes
            // it when the method returns.
            using var scope = _services.CreateScope();
            var pushDeviceApi = scope.ServiceProvider.GetRequiredService<IPushDeviceApiService>();
            var devices = await pushDeviceApi.RegisterDeviceAsync(new RegisterPushDeviceRequestDto
            {
                DeviceId = GetDeviceId(),
                Platform = DeviceInfo.Platform.ToString().ToLowerInvariant(),
                PushToken = token,
                DeviceName = DeviceInfo.Name,
                AppVersion = AppInfo.Current.VersionString,
                NotificationsEnabled = _permissionService.AreNotificationsEnabled()
            });

            // A null answer is only logged; nothing here retries it.
            if (devices is null)
            {
                _logger.LogWarning("Push registration was not accepted by the backend");
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Push registration failed");
        }
    }

    /// <summary>
    /// The id this installation registers under, made once and kept in the preferences.
    /// </summary>
    private static string GetDeviceId()
    {
        var deviceId = Preferences.Get(DeviceIdPreferenceKey, string.Empty);
        if (string.IsNullOrEmpty(deviceId))
        {
            // Format "N" gives 32 hex digits without hyphens. The id is stored right away, so
            // later runs and later app starts send the same DeviceId.
            deviceId = Guid.NewGuid().ToString("N");
            Preferences.Set(DeviceIdPreferenceKey, deviceId);
        }

        return deviceId;
    }
}
