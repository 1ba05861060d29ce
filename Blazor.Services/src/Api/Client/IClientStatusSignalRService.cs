using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Client;

/// <summary>
/// Service for SignalR-based real-time client status updates.
/// </summary>
public interface IClientStatusSignalRService : IAsyncDisposable
{
    /// <summary>
    /// Event raised when a client status update is received.
    /// </summary>
    event Action<ClientStatusDto>? OnClientStatusUpdated;

    /// <summary>
    /// Event raised when all client statuses are refreshed.
    /// </summary>
    event Action<List<ClientStatusDto>>? OnAllClientStatusesUpdated;

    /// <summary>
    /// Event raised when a command status changes.
    /// </summary>
    event Action<Guid, CommandStatusUpdateDto>? OnCommandStatusUpdated;

    /// <summary>
    /// Event raised when real-time equipment/sequence data arrives.
    /// </summary>
    event Action<Guid, EquipmentStatusUpdateDto>? OnEquipmentStatusUpdated;

    /// <summary>
    /// Connects to the SignalR hub.
    /// </summary>
    Task ConnectAsync();

    /// <summary>
    /// Disconnects from the SignalR hub.
    /// </summary>
    Task DisconnectAsync();

    /// <summary>
    /// Gets whether the service is connected.
    /// </summary>
    bool IsConnected { get; }
}
