/*
 * Builds its hub connection lazily in ConnectAsync, with automatic reconnect. The hub URL comes
 * from the explicit hubUrl or from the token provider's backend address. Four hub handlers forward
 * each message to the matching public event; with no subscriber, the message is dropped.
 * DisconnectAsync only stops the connection and keeps the object, so a later ConnectAsync disposes
 * it and builds a fresh one. DisposeAsync releases the connection and clears it.
 */
using Blazor.Model.SessionData;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Client;

/// <summary>
/// Holds one connection to the backend's client-status hub and raises an event for each message
/// the hub sends. Connecting twice keeps the first connection; a failed start is logged and leaves
/// the service disconnected.
/// </summary>
public class ClientStatusSignalRService : IClientStatusSignalRService
{
    /// <summary>
    /// Hub path relative to the backend address.
    /// </summary>
    public const string HubPath = "hubs/clientstatus";

    private readonly ILogger<ClientStatusSignalRService> _logger;
    private readonly SessionData _sessionData;
    private readonly ISignalRAccessTokenProvider? _accessTokenProvider;
    private readonly Uri? _hubUrl;
    private HubConnection? _hubConnection;

    public event Action<ClientStatusDto>? OnClientStatusUpdated;
    public event Action<List<ClientStatusDto>>? OnAllClientStatusesUpdated;
    public event Action<Guid, CommandStatusUpdateDto>? OnCommandStatusUpdated;
    public event Action<Guid, EquipmentStatusUpdateDto>? OnEquipmentStatusUpdated;

    /// <summary>
    /// False with no connection and also while connecting or reconnecting.
    /// </summary>
    public bool IsConnected => _hubConnection?.State == HubConnectionState.Connected;

    /// <summary>
    /// Without a hub URL the hub is found under the backend address of the token provider's
    /// "WebAPI" client.
    /// </summary>
    public ClientStatusSignalRService(
        ILogger<ClientStatusSignalRService> logger,
        SessionData sessionData,
        ISignalRAccessTokenProvider? accessTokenProvider,
        Uri? hubUrl = null)
    {
        _logger = logger;
        _sessionData = sessionData;
        _accessTokenProvider = accessTokenProvider;
        _hubUrl = hubUrl;
    }

    public async Task ConnectAsync()
    {
        // Connecting, Connected and Reconnecting all return here. Only a missing or Disconnected
        // connection is rebuilt, so a stopped or failed connection is retried by calling again.
        if (_hubConnection != null && _hubConnection.State != HubConnectionState.Disconnected)
        {
            return;
        }

        var hubUrl = _hubUrl ?? ((_accessTokenProvider as SignalRAccessTokenProvider)?.BackendAddress is { } backend
            ? new Uri(backend, HubPath)
            : null);
        if (hubUrl == null)
        {
            _logger.LogWarning("Client status hub not connected: no backend address is known");
            return;
        }

        // Reached after DisconnectAsync or a failed start; the old connection is disposed before
        // it is replaced.
        if (_hubConnection != null)
        {
            await _hubConnection.DisposeAsync();
        }

        // Registering the handlers before StartAsync means no message can arrive unhandled.
        _hubConnection = new HubConnectionBuilder()
            .WithUrl(hubUrl, options =>
            {
                if (_accessTokenProvider != null)
                {
                    // Without a provider, the hub is reached with no token.
                    options.AccessTokenProvider = _accessTokenProvider.GetAccessTokenAsync;
                }
            })
            .WithAutomaticReconnect()
            .Build();

        // The hub's method names are the event names without their "On".
        _hubConnection.On<ClientStatusDto>("ClientStatusUpdated", HandleClientStatusUpdated);
        // Each On call binds a hub method name and its argument types; a mismatch with what the
        // hub sends breaks delivery of that message.
        _hubConnection.On<List<ClientStatusDto>>("AllClientStatusesUpdated", HandleAllClientStatusesUpdated);
        _hubConnection.On<Guid, CommandStatusUpdateDto>("CommandStatusUpdated", HandleCommandStatusUpdated);
        _hubConnection.On<Guid, EquipmentStatusUpdateDto>("EquipmentStatusUpdated", HandleEquipmentStatusUpdated);

        try
        {
            // On failure the state stays Disconnected, so the next ConnectAsync rebuilds and tries
            // again.
            await _hubConnection.StartAsync();
            _logger.LogInformation("Connected to client status hub {HubUrl}", hubUrl);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to connect to client status hub {HubUrl}", hubUrl);
        }
    }

    public async Task DisconnectAsync()
    {
        if (_hubConnection == null)
        {
            return;
        }

        try
        {
            // Stopping leaves _hubConnection set. A stopped connection is disposed and replaced
            // only by the next ConnectAsync or by DisposeAsync.
            await _hubConnection.StopAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error disconnecting from client status hub");
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_hubConnection != null)
        {
            try
            {
                await _hubConnection.DisposeAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error disposing client status hub connection");
            }
            finally
            {
                // Cleared even when disposal throws, so the service never holds a disposed
                // connection.
                _hubConnection = null;
            }
        }

        // Tells the runtime that no finalizer needs to run for this object.
        GC.SuppressFinalize(this);
    }

    private void HandleClientStatusUpdated(ClientStatusDto status) => OnClientStatusUpdated?.Invoke(status);

    private void HandleAllClientStatusesUpdated(List<ClientStatusDto> statuses) => OnAllClientStatusesUpdated?.Invoke(statuses);

    private void HandleCommandStatusUpdated(Guid clientLicenseId, CommandStatusUpdateDto update) => OnCommandStatusUpdated?.Invoke(clientLicenseId, update);

    private void HandleEquipmentStatusUpdated(Guid clientLicenseId, EquipmentStatusUpdateDto update) => OnEquipmentStatusUpdated?.Invoke(clientLicenseId, update);
}
