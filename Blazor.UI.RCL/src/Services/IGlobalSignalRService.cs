/*
 * Declares a SignalR client for target searches: it joins a search's group by id, then receives
 * progress and completion events.
 */
using Shared.Model.DTO.ATarget;

namespace Blazor.UI.RCL.Services;

public interface IGlobalSignalRService
{
    Task InitializeAsync();
    Task JoinSearchGroupAsync(string searchId);
    Task LeaveSearchGroupAsync(string searchId);
    Task DisposeAsync();
    bool IsConnected { get; }

    event Action<SearchProgressUpdateDto> OnSearchProgress;
    event Action<SearchCompletionUpdateDto> OnSearchCompleted;
}
