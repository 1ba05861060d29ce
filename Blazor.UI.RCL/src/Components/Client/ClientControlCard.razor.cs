/*
 * Backs a Blazor card that switches one client between automatic and manual scheduling and, in
 * manual mode, lets the user build and work through an ordered queue of scheduled targets.
 * Parameter changes drive loading: when a new non-empty client id arrives, the queue and a
 * filtered list of scheduled targets are fetched from the API services. Queue actions call the
 * queue service first and then patch the local list. Mode changes keep a local flag in step with
 * the parent's SchedulerMode parameter and report back through a callback. The remaining helpers
 * turn statuses and coordinates into CSS classes and display text.
 */
namespace Blazor.UI.RCL.Components.Client;

using Blazor.Services.Api.Client.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;
using Syncfusion.Blazor.Buttons;

public partial class ClientControlCard : ApplicationComponentBase
{
    [Inject] private ILogger<ClientControlCard> Logger { get; set; } = null!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;
    [Inject] private IScheduledTargetApiService TargetService { get; set; } = null!;
    [Inject] private IClientTargetQueueApiService QueueService { get; set; } = null!;

    [Parameter] public Guid ClientLicenseId { get; set; }
    [Parameter] public string ClientName { get; set; } = "";
    [Parameter] public SchedulerMode SchedulerMode { get; set; } = SchedulerMode.Automatic;
    [Parameter] public Guid? ObservatoryId { get; set; }
    [Parameter] public Guid? EquipmentId { get; set; }
    [Parameter] public EventCallback<SchedulerMode> OnSchedulerModeChanged { get; set; }
    [Parameter] public EventCallback<ClientTargetQueueDto> OnStartImaging { get; set; }
    [Parameter] public bool HideModeHeader { get; set; }
    [Parameter] public bool ForceQueueExpanded { get; set; }

    private bool _queueSectionExpanded = true;
    private List<ClientTargetQueueDto> _queue = new();
    private List<ScheduledTargetDto> _allScheduledTargets = new();
    private bool _loading = false;
    /// <summary>
    /// Local copy of the mode that drives the UI. It is overwritten from the parameter on every
    /// parameter pass, so it only diverges briefly after a mode change.
    /// </summary>
    private bool _localIsManualMode;
    /// <summary>
    /// Fingerprint of the last applied queue, built as id:status:order joined by commas, for
    /// example "a:Pending:1,b:Active:2". It lets LoadQueue skip replacing the list and re-rendering
    /// when nothing changed.
    /// </summary>
    private string _lastQueueHash = "";
    /// <summary>
    /// Remembers which client was last loaded, so repeated parameter passes for the same client do
    /// not refetch data.
    /// </summary>
    private Guid _lastLoadedClientId = Guid.Empty;

    /// <summary>
    /// Derived from the parameter, unlike _localIsManualMode, which can differ while a mode change
    /// is in flight.
    /// </summary>
    private bool _isManualMode => SchedulerMode == SchedulerMode.Manual;

    protected override async Task OnParametersSetAsync()
    {
        _localIsManualMode = SchedulerMode == SchedulerMode.Manual;
        // An empty id never triggers a load. The two loads run one after the other, queue first.
        if (ClientLicenseId != Guid.Empty && ClientLicenseId != _lastLoadedClientId)
        {
            Console.WriteLine($"[ClientControlCard] Loading data for client {ClientLicenseId} (was {_lastLoadedClientId})");
            // The id is recorded before the awaits, so a parameter pass that arrives during
            // loading sees this client as already loaded. A failed load is not retried for the
            // same client.
            _lastLoadedClientId = ClientLicenseId;
            await LoadQueue();
            await LoadAllScheduledTargets();
        }

    }

    private string GetContainerClass()
    {
        return HideModeHeader
            ? string.Empty
            : "client-control-card am-settings-surface rounded-[1.15rem] border border-slate-200/80 bg-white/78 p-3 shadow-sm dark:border-slate-700/80 dark:bg-slate-900/62";
    }

    private bool IsQueueBodyVisible()
    {
        // ForceQueueExpanded overrides the collapse toggle but not the mode. In automatic mode the
        // body stays hidden either way.
        return (ForceQueueExpanded || _queueSectionExpanded) && _localIsManualMode;
    }

    private async Task LoadQueue()
    {
        try
        {
            var newQueue = await QueueService.GetQueueAsync(ClientLicenseId);
            // Only id, status and order are compared, so changes to any other field of an item do
            // not replace the list.
            var newHash = string.Join(",", newQueue.Select(q => $"{q.Id}:{q.Status}:{q.QueueOrder}"));
            if (newHash != _lastQueueHash)
            {
                _queue = newQueue;
                _lastQueueHash = newHash;
                StateHasChanged();
            }
        }
        catch (Exception ex)
        {
            // On failure the error is logged and swallowed, and the previous queue and hash stay
            // in place.
            Logger.LogError(ex, "Failed to load queue");
        }
    }

    private async Task LoadAllScheduledTargets()
    {
        try
        {
            var allTargets = await TargetService.GetScheduledTargetsAsync();
            // A null ObservatoryId or EquipmentId disables filtering on that field. The result is
            // sorted by name.
            _allScheduledTargets = allTargets
                .Where(t => !ObservatoryId.HasValue || t.ObservatoryId == ObservatoryId.Value)
                .Where(t => !EquipmentId.HasValue || t.EquipmentId == EquipmentId.Value)
                .OrderBy(t => t.Name)
                .ToList();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to load scheduled targets");
        }
    }

    private async Task SetModeAsync(bool manualMode)
    {
        // Asking for the mode that is already active does nothing and makes no service call.
        if (_localIsManualMode == manualMode) return;

        var newMode = manualMode ? SchedulerMode.Manual : SchedulerMode.Automatic;
        var success = await QueueService.SetSchedulerModeAsync(new UpdateSchedulerModeDto
        {
            ClientLicenseId = ClientLicenseId,
            Mode = newMode
        });
        // Data is reloaded only when switching into manual mode. Switching to automatic keeps the
        // lists as they are.
        if (success)
        {
            _localIsManualMode = manualMode;
            await OnSchedulerModeChanged.InvokeAsync(newMode);
            if (newMode == SchedulerMode.Manual)
            {
                await LoadQueue();
                await LoadAllScheduledTargets();
            }
        }
        else
        {
            // On failure the flag is reset to the parent's mode and the card re-renders, so the
            // toggle snaps back.
            _localIsManualMode = SchedulerMode == SchedulerMode.Manual;
            StateHasChanged();
        }
    }

    private async Task AddToQueue(ScheduledTargetDto target)
    {
        var dto = new AddToQueueDto
        {
            ClientLicenseId = ClientLicenseId,
            ScheduledTargetId = target.Id
        };
        var item = await QueueService.AddToQueueAsync(dto);
        if (item != null)
        {
            // The server's item is appended as returned. A null result leaves the queue unchanged.
            _queue.Add(item);
            StateHasChanged();
        }
    }

    private async Task MoveUp(ClientTargetQueueDto item)
    {
        // Orders are treated as 1-based, so the item at order 1 cannot move up. A neighbour with
        // exactly the preceding order must exist, or the move is dropped.
        if (item.QueueOrder <= 1) return;
        var other = _queue.FirstOrDefault(q => q.QueueOrder == item.QueueOrder - 1);
        if (other == null) return;

        // Works on the ids sorted by order. For A1, B2, C3, moving C up gives index 2, and the
        // list becomes A, C, B.
        var currentOrder = _queue.OrderBy(q => q.QueueOrder).Select(q => q.Id).ToList();
        var index = currentOrder.IndexOf(item.Id);
        if (index > 0)
        {
            currentOrder.RemoveAt(index);
            currentOrder.Insert(index - 1, item.Id);

            // The reorder result is not checked. Local orders are renumbered whatever the service
            // does.
            await QueueService.ReorderQueueAsync(new ReorderQueueDto
            {
                ClientLicenseId = ClientLicenseId,
                QueueItemIds = currentOrder
            });

            // Renumbers every item 1..n in the new sequence, so the example ends as A1, C2, B3.
            // This also closes any gaps in the numbering.
            for (int i = 0; i < currentOrder.Count; i++)
            {
                _queue.First(q => q.Id == currentOrder[i]).QueueOrder = i + 1;
            }
            StateHasChanged();
        }
    }

    private async Task MoveDown(ClientTargetQueueDto item)
    {
        // An item whose order is at or above the queue count counts as last and cannot move down.
        if (item.QueueOrder >= _queue.Count) return;

        var currentOrder = _queue.OrderBy(q => q.QueueOrder).Select(q => q.Id).ToList();
        var index = currentOrder.IndexOf(item.Id);
        if (index < currentOrder.Count - 1)
        {
            currentOrder.RemoveAt(index);
            currentOrder.Insert(index + 1, item.Id);

            await QueueService.ReorderQueueAsync(new ReorderQueueDto
            {
                ClientLicenseId = ClientLicenseId,
                QueueItemIds = currentOrder
            });

            for (int i = 0; i < currentOrder.Count; i++)
            {
                _queue.First(q => q.Id == currentOrder[i]).QueueOrder = i + 1;
            }
            StateHasChanged();
        }
    }

    private async Task RemoveFromQueue(ClientTargetQueueDto item)
    {
        var success = await QueueService.RemoveFromQueueAsync(item.Id);
        if (success)
        {
            // Removal is by reference. The orders of the remaining items are not renumbered
            // locally.
            _queue.Remove(item);
            StateHasChanged();
        }
    }

    private async Task ClearQueue()
    {
        var success = await QueueService.ClearQueueAsync(ClientLicenseId);
        if (success)
        {
            _queue.Clear();
            StateHasChanged();
        }
    }

    private async Task StartImaging(ClientTargetQueueDto item)
    {
        // The returned value is ignored. The item is marked Active locally and handed to the
        // parent in any case.
        await QueueService.UpdateQueueItemStatusAsync(item.Id, QueueItemStatus.Active);
        item.Status = QueueItemStatus.Active;
        await OnStartImaging.InvokeAsync(item);
        StateHasChanged();
    }

    private async Task SkipItem(ClientTargetQueueDto item)
    {
        await QueueService.UpdateQueueItemStatusAsync(item.Id, QueueItemStatus.Skipped);
        item.Status = QueueItemStatus.Skipped;
        StateHasChanged();
    }

    private string GetModeOptionClass(bool manualMode)
    {
        var isActive = _localIsManualMode == manualMode;
        var modeSpecificClass = manualMode
            ? "client-control-card__mode-option--manual"
            : "client-control-card__mode-option--auto";

        // When the option is inactive, the empty middle part leaves a double space inside the
        // string. Trim only removes spaces at the ends.
        return $"client-control-card__mode-option {(isActive ? "client-control-card__mode-option--active" : string.Empty)} {modeSpecificClass}".Trim();
    }

    private string GetQueueItemClass(ClientTargetQueueDto item)
    {
        // Pending items and any unlisted status get no extra class.
        return item.Status switch
        {
            QueueItemStatus.Active => "border-l-4 border-green-500",
            QueueItemStatus.Completed => "opacity-50",
            QueueItemStatus.Skipped => "opacity-50",
            QueueItemStatus.Failed => "border-l-4 border-red-500",
            _ => ""
        };
    }

    private string GetStatusClass(QueueItemStatus status)
    {
        return status switch
        {
            QueueItemStatus.Pending => "bg-gray-100 dark:bg-gray-700 text-gray-600 dark:text-gray-400",
            QueueItemStatus.Active => "bg-green-100 dark:bg-green-900 text-green-700 dark:text-green-300",
            QueueItemStatus.Completed => "bg-blue-100 dark:bg-blue-900 text-blue-700 dark:text-blue-300",
            QueueItemStatus.Skipped => "bg-yellow-100 dark:bg-yellow-900 text-yellow-700 dark:text-yellow-300",
            QueueItemStatus.Failed => "bg-red-100 dark:bg-red-900 text-red-700 dark:text-red-300",
            _ => ""
        };
    }

    private string GetStatusText(QueueItemStatus status)
    {
        // The localization keys match the status names. An unlisted status shows empty text.
        return status switch
        {
            QueueItemStatus.Pending => localizer["Pending"].Value,
            QueueItemStatus.Active => localizer["Active"].Value,
            QueueItemStatus.Completed => localizer["Completed"].Value,
            QueueItemStatus.Skipped => localizer["Skipped"].Value,
            QueueItemStatus.Failed => localizer["Failed"].Value,
            _ => ""
        };
    }

    private string FormatRaDec(double? ra, double? dec)
    {
        if (!ra.HasValue || !dec.HasValue) return "";
        // RA is shown in hours with two decimals and Dec with one decimal, with an explicit plus
        // sign when it is not negative. For example, 5.5 and 22.01 give "5.50h +22.0°". A missing
        // coordinate yields an empty string.
        return $"{ra.Value:F2}h {(dec.Value >= 0 ? "+" : "")}{dec.Value:F1}°";
    }

    private string GetScheduledTargetStatusClass(ScheduledTargetStatus status)
    {
        // Any status not listed falls back to a neutral gray badge.
        return status switch
        {
            ScheduledTargetStatus.Active => "bg-green-100 dark:bg-green-900 text-green-600 dark:text-green-400",
            ScheduledTargetStatus.Expiring => "bg-yellow-100 dark:bg-yellow-900 text-yellow-600 dark:text-yellow-400",
            ScheduledTargetStatus.Inactive => "bg-blue-100 dark:bg-blue-900 text-blue-600 dark:text-blue-400",
            ScheduledTargetStatus.Completed => "bg-gray-200 dark:bg-gray-700 text-gray-500",
            _ => "bg-gray-100 dark:bg-gray-700 text-gray-500"
        };
    }
}
