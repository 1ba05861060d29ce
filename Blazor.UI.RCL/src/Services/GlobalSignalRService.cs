/*
 * Wraps a SignalR hub connection for joining and leaving search groups, for showing a localized
 * toast when a background search finishes, and for disposing the connection. Group calls are sent
 * only while the connection is connected, and failures are logged instead of thrown. The public
 * and interface DisposeAsync paths both dispose the connection and null the field, so later calls
 * do nothing.
 */
using Blazor.Model.SessionData;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.Common;
using System;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Services {

    public class GlobalSignalRService : IGlobalSignalRService, IAsyncDisposable {
        private readonly ILogger<GlobalSignalRService> _logger;
        private readonly SessionData _sessionData;
        private readonly INotificationEventService _notificationEventService;
        /// <summary>
        /// Null until assigned and null again after disposal.
        /// </summary>
        private HubConnection? _hubConnection;
        private readonly IStringLocalizer<AppRes> _localizer;

        // Events for search progress updates
        public event Action<SearchProgressUpdateDto>? OnSearchProgress;
        public event Action<SearchCompletionUpdateDto>? OnSearchCompleted;

        /// <summary>
        /// Reports false when no connection exists and in the connecting, reconnecting and
        /// disconnected states.
        /// </summary>
        public bool IsConnected => _hubConnection?.State == HubConnectionState.Connected;

        public GlobalSignalRService(
            ILogger<GlobalSignalRService> logger,
            SessionData sessionData,
            INotificationEventService notificationEventService,
            IStringLocalizer<AppRes> localizer) {
            _logger = logger;
            _sessionData = sessionData;
            _notificationEventService = notificationEventService;
            _localizer = localizer;
        }

        /// <summary>
        /// Any existing connection is disposed first, which leaves the field null.
        /// </summary>
        public async Task InitializeAsync() {
            if (_hubConnection != null) {
                await DisposeAsync();
            }
        }

        public async Task JoinSearchGroupAsync(string searchId) {
            // When not connected, the call is skipped silently and nothing is logged.
            if (_hubConnection?.State == HubConnectionState.Connected) {
                try {
                    // The method name must match the hub method on the server. SendAsync does not
                    // wait for any result from the server.
                    await _hubConnection.SendAsync("JoinSearchGroup", searchId);
                    _logger.LogDebug("Joined SignalR search group: {SearchId}", searchId);
                } catch (Exception ex) {
                    _logger.LogError(ex, "Failed to join SignalR search group: {SearchId}", searchId);
                }
            }
        }

        public async Task LeaveSearchGroupAsync(string searchId) {
            if (_hubConnection?.State == HubConnectionState.Connected) {
                try {
                    await _hubConnection.SendAsync("LeaveSearchGroup", searchId);
                    _logger.LogDebug("Left SignalR search group: {SearchId}", searchId);
                } catch (Exception ex) {
                    _logger.LogError(ex, "Failed to leave SignalR search group: {SearchId}", searchId);
                }
            }
        }

        /// <summary>
        /// The message text takes the count and the localized word for objects as format arguments.
        /// Exceptions are logged, so a toast failure never reaches the caller.
        /// </summary>
        private async Task ShowCompletionToastAsync(int totalCount) {
            try {
                // Show success toast notification
                _notificationEventService.ShowToast(EToastType.Success, $"{_localizer["BackgroundSearchCompleted", totalCount, _localizer["Objects"]]}", _localizer["SearchComplete"], 5000);
            } catch (Exception ex) {
                _logger.LogError(ex, "Failed to show completion toast notification");
            }
        }

        public async Task DisposeAsync() {
            if (_hubConnection != null) {
                try {
                    await _hubConnection.DisposeAsync();
                    _logger.LogInformation("Global SignalR service disposed");
                } catch (Exception ex) {
                    _logger.LogError(ex, "Error disposing SignalR connection");
                } finally {
                    // Clearing the field in finally means a failed dispose is not retried on the
                    // next call.
                    _hubConnection = null;
                }
            }
        }

        /// <summary>
        /// Explicit implementation used by await using. It repeats the public DisposeAsync logic
        /// through InternalDisposeAsync.
        /// </summary>
        ValueTask IAsyncDisposable.DisposeAsync() {
            return new ValueTask(InternalDisposeAsync());
        }

        private async Task InternalDisposeAsync() {
            if (_hubConnection != null) {
                try {
                    await _hubConnection.DisposeAsync();
                    _logger.LogInformation("Global SignalR service disposed");
                } catch (Exception ex) {
                    _logger.LogError(ex, "Error disposing SignalR connection");
                } finally {
                    _hubConnection = null;
                }
            }
        }
    }

    // Helper classes for SignalR updates
    public class SearchProgressUpdateDto {
        public string SearchId { get; set; } = string.Empty;
        public int CurrentCount { get; set; }
        public bool IsCompleted { get; set; }
        public string? ProgressMessage { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class SearchCompletionUpdateDto {
        public string SearchId { get; set; } = string.Empty;
        public int TotalCount { get; set; }
        public bool IsCompleted { get; set; }
        public string? ErrorMessage { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
