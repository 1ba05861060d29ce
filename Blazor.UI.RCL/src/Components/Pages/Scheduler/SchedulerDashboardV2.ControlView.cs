/*
 * Turns the selected client's live status into the labels, CSS classes, menus and render fragments
 * of the remote-control layout. The label and class helpers read _selectedClient and fall back to
 * grey or "unknown" text when it is null or offline. The tab, menu and card helpers decide what
 * RenderMobileRemoteControlContent and RenderMobileRemoteCardsView draw, and command menu ids are
 * parsed back into RemoteCommandType values before SendRemoteCommandAsync sends them. The night
 * preview host passes each generated SchedulerPreviewDto to HandleControlNightPreviewGenerated,
 * which stores it, and the tonight-plan disclosure renders that stored preview. The alert, command
 * and log panels are drawn inline above the active tab while their visibility flags are set.
 */
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Model;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Blazor.UI.RCL.Components.Scheduler;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Components.Pages.Scheduler;

public partial class SchedulerDashboardV2
{
    #region Labels and classes

    /// <summary>
    /// No client and an offline client are both grey. An online client maps error states to red, a
    /// warning to amber and the ready states to green. Any other state gets sky blue.
    /// </summary>
    private string GetMobileClientStateDotClass()
    {
        if (_selectedClient == null || !_selectedClient.IsOnline)
            return "bg-gray-400";
        return _selectedClient.State switch
        {
            ClientState.Error or ClientState.Faulted => "bg-red-500",
            ClientState.Warning => "bg-amber-400",
            ClientState.Available or ClientState.Idle or ClientState.Online => "bg-emerald-500",
            _ => "bg-sky-400"
        };
    }

    /// <summary>
    /// Uses the same checks as the dot but only three tones. An online client that is in neither an
    /// error nor a warning state gets the green chip, including the states the dot shows in sky
    /// blue.
    /// </summary>
    private string GetMobileClientStateChipClass()
    {
        if (_selectedClient == null || !_selectedClient.IsOnline)
            return "mobile-rc-chip text-slate-400";
        return _selectedClient.State switch
        {
            ClientState.Error or ClientState.Faulted => "mobile-rc-chip border-rose-400/40 text-rose-100",
            ClientState.Warning => "mobile-rc-chip border-amber-400/40 text-amber-100",
            _ => "mobile-rc-chip border-emerald-400/40 text-emerald-100"
        };
    }

    private string GetMobileClientStateLabel()
    {
        if (_selectedClient == null)
            return "No client";
        // An online client shows the name of its state enum as text. An offline client shows
        // "Offline", whatever its last state was.
        return _selectedClient.IsOnline ? _selectedClient.State.ToString() : "Offline";
    }

    /// <summary>
    /// _selectedClient?.IsSafe yields null when there is no client or no safety value, and the
    /// discard arm shows that case as a grey chip.
    /// </summary>
    private string GetMobileSafetyBadgeClass() => _selectedClient?.IsSafe switch
    {
        true => "mobile-rc-chip border-emerald-400/40 text-emerald-100",
        false => "mobile-rc-chip border-rose-400/40 text-rose-100",
        _ => "mobile-rc-chip text-slate-400"
    };

    private string GetMobileSafetyLabel() => _selectedClient?.IsSafe switch
    {
        true => "Safe",
        false => "Unsafe",
        _ => "Safety unknown"
    };

    /// <summary>
    /// The loaded sequence name is appended only while the sequence runs and the name is not blank.
    /// For example, it reads "Sequence running: M31", or just "Sequence running" without a name.
    /// </summary>
    private string GetMobileSequenceStateLabel() => _selectedClient?.IsSequenceRunning switch
    {
        true => $"Sequence running{(string.IsNullOrWhiteSpace(GetLoadedSequenceName()) ? string.Empty : ": " + GetLoadedSequenceName())}",
        false => "Sequence stopped",
        _ => "Sequence unknown"
    };

    /// <summary>
    /// The name from the last sequence snapshot (set by HandleSequenceSnapshotChanged and cleared
    /// on a client switch) takes precedence over the name in the pushed client status.
    /// </summary>
    private string? GetLoadedSequenceName() => _selectedClientLoadedSequenceNameOverride ?? _selectedClient?.SequenceName;

    private static string GetMobileHeartbeatLabel(DateTime heartbeat)
    {
        // The heartbeat is treated as UTC whatever its Kind, so it can be subtracted from UtcNow
        // directly. A heartbeat 90 seconds old gives "Seen 1 min ago". One two hours old falls
        // through to the local short date and time.
        var age = DateTime.UtcNow - DateTime.SpecifyKind(heartbeat, DateTimeKind.Utc);
        if (age < TimeSpan.FromMinutes(1))
            return "Seen just now";
        if (age < TimeSpan.FromHours(1))
            return $"Seen {(int)age.TotalMinutes} min ago";
        return $"Seen {heartbeat.ToLocalTime():g}";
    }

    /// <summary>
    /// A parsed wait status comes first. For example, until "22:30" with reason "clouds" becomes
    /// "Waiting until 22:30 • clouds". Otherwise the raw CurrentOperation is shown, or "Idle" when
    /// there is none.
    /// </summary>
    private string GetMobileCurrentActionLabel() =>
        GetMobileParsedWaitDetails() is { } wait
            ? $"Waiting{(wait.UntilLabel is null ? string.Empty : " until " + wait.UntilLabel)}{(wait.Reason is null ? string.Empty : " • " + wait.Reason)}"
            : _selectedClient?.CurrentOperation ?? "Idle";

    /// <summary>
    /// tone is a colour family name, so "rose" gives border-rose-400/40 bg-rose-500/12
    /// text-rose-100. GetUnreadMobileAlerts supplies "rose" or "amber".
    /// </summary>
    private static string GetMobileAlertChipClass(string tone) =>
        $"mobile-rc-chip border-{tone}-400/40 bg-{tone}-500/12 text-{tone}-100";

    /// <summary>
    /// Builds the same tone-based classes as the alert chip with button padding, and appends w-full
    /// when fullWidth is set.
    /// </summary>
    private static string GetMobileQuickActionButtonClass(string tone, bool fullWidth) =>
        $"rounded-full border border-{tone}-400/40 bg-{tone}-500/12 px-4 py-2 text-sm font-medium text-{tone}-100{(fullWidth ? " w-full" : string.Empty)}";

    private static string GetMobileSequenceChipClass(string colorClasses) =>
        $"rounded-full border px-2.5 py-1 text-xs font-medium {colorClasses}";

    /// <summary>
    /// Returns null, not a chip, when the running state is unknown, which covers both no client and
    /// no value.
    /// </summary>
    private MobileSequenceStatusSummary? GetMobileSequenceStatusSummary() => _selectedClient?.IsSequenceRunning switch
    {
        true => new MobileSequenceStatusSummary { Label = "Running", CssClass = GetMobileSequenceChipClass("border-emerald-400/40 bg-emerald-500/12 text-emerald-100") },
        false => new MobileSequenceStatusSummary { Label = "Stopped", CssClass = GetMobileSequenceChipClass("border-slate-600 bg-slate-900/80 text-slate-300") },
        _ => null
    };

    private string? GetMobileSequenceProgressLabel()
    {
        var tree = _selectedClient?.SequenceTree;
        // Only a tree with at least one item gets a label: 3 of 10 completed reads "3/10 done". A
        // missing tree or a total of zero gives null.
        return tree is { TotalItems: > 0 } ? $"{tree.CompletedItems}/{tree.TotalItems} done" : null;
    }

    private int GetMobileSequenceFailedCount()
    {
        // Counts Failed and Error nodes at every depth by recursing into Children. A null list at
        // any level counts as zero, so nodes with null children end the recursion.
        static int Count(IEnumerable<SequenceTreeNodeDto>? nodes) =>
            nodes?.Sum(n => (n.Status is SequenceItemStatus.Failed or SequenceItemStatus.Error ? 1 : 0) + Count(n.Children)) ?? 0;
        return Count(_selectedClient?.SequenceTree?.RootNodes);
    }

    private MobileWaitDetails? GetMobileParsedWaitDetails()
    {
        var operation = _selectedClient?.CurrentOperation?.Trim();
        if (string.IsNullOrEmpty(operation))
            return null;

        // Tries the "until" pattern first, then the wait-reason pattern, then the safety-pause
        // pattern, and the first match decides the result.
        var until = MobileWaitUntilRegex.Match(operation);
        if (until.Success)
            return new MobileWaitDetails { UntilLabel = until.Groups["until"].Value };

        var reason = MobileWaitReasonRegex.Match(operation);
        // Both minute-based patterns use the same group names, so one block builds the result for
        // either of them.
        if (!reason.Success)
            reason = MobileSafetyPauseRegex.Match(operation);
        if (reason.Success)
        {
            // The minutes group becomes a label such as "15 min". The reason group is optional and
            // becomes null when it took no part in the match.
            return new MobileWaitDetails
            {
                UntilLabel = $"{reason.Groups["minutes"].Value} min",
                Reason = reason.Groups["reason"].Success ? reason.Groups["reason"].Value : null
            };
        }

        // Any other operation text is not a wait, and GetMobileCurrentActionLabel then shows it
        // verbatim.
        return null;
    }

    #endregion

    #region Tabs and menus

    /// <summary>
    /// Sets the fixed order of the control tabs; these are the values _mobileControlTab is compared
    /// against.
    /// </summary>
    private IEnumerable<string> GetRemoteControlTabs() => new[]
    {
        MobileControlTabOverview,
        MobileControlTabSequence,
        MobileControlTabMount,
        MobileControlTabCamera,
        MobileControlTabTargets,
        MobileControlTabMore
    };

    /// <summary>
    /// The active tab is highlighted by comparing the tab id with _mobileControlTab.
    /// </summary>
    private string GetDesktopControlTabButtonClass(string tab) =>
        _mobileControlTab == tab
            ? "rounded-xl border border-cyan-400/50 bg-cyan-500/15 px-3 py-2 text-sm font-medium text-white"
            : "rounded-xl border border-slate-700 bg-slate-900/60 px-3 py-2 text-sm text-slate-300 hover:text-white";

    private string GetDesktopControlTabLabel(string tab) => GetMobileControlTabLabel(tab, false);

    /// <summary>
    /// The compact variant appends smaller padding and text size after the desktop classes.
    /// </summary>
    private string GetMobileControlTabButtonClass(string tab, bool compact) =>
        GetDesktopControlTabButtonClass(tab) + (compact ? " px-2 py-1 text-xs" : string.Empty);

    private static string GetMobileControlTabLabel(string tab, bool compact)
    {
        var label = tab switch
        {
            MobileControlTabOverview => "Overview",
            MobileControlTabSequence => "Sequence",
            MobileControlTabMount => "Mount",
            MobileControlTabCamera => "Camera",
            MobileControlTabTargets => "Targets",
            MobileControlTabMore => "More",
            _ => tab
        };
        // An unknown tab id is shown as its raw id. Compact labels keep the first three
        // characters, so "Overview" becomes "Ove". A label shorter than three characters stays
        // whole, so the slice never runs past its end.
        return compact ? label[..Math.Min(3, label.Length)] : label;
    }

    private async Task SetMobileControlTabAsync(string tab)
    {
        _mobileControlTab = tab;
        // The targets tab reloads only when the loaded list belongs to equipment other than the
        // one now selected, so returning to the tab does not fetch again.
        if (tab == MobileControlTabTargets && _targetsLoadedEquipmentId != _selectedEquipment?.Id)
            await LoadTargetsAsync();
    }

    private void ToggleMobileControlShellCollapsed() => _mobileControlShellCollapsed = !_mobileControlShellCollapsed;

    /// <summary>
    /// The menu item id is the enum name, which SendMenuCommandAsync parses back into the command
    /// type.
    /// </summary>
    private static AmDropdownItem CommandItem(RemoteCommandType type, string text, string icon) =>
        new() { Id = type.ToString(), Text = text, IconCss = icon };

    private IEnumerable<AmDropdownItem> GetSequenceActionMenuItems() => new[]
    {
        CommandItem(RemoteCommandType.StartSequence, "Start", "e-icons e-play"),
        CommandItem(RemoteCommandType.PauseSequence, "Pause", "e-icons e-pause"),
        CommandItem(RemoteCommandType.ResumeSequence, "Resume", "e-icons e-play"),
        CommandItem(RemoteCommandType.SkipTarget, "Skip Target", "e-icons e-chevron-right-double"),
        CommandItem(RemoteCommandType.RestartSequence, "Restart", "e-icons e-refresh"),
        CommandItem(RemoteCommandType.StopSequence, "Stop", "e-icons e-stop")
    };

    private IEnumerable<AmDropdownItem> GetQuickActionMenuItems() => new[]
    {
        CommandItem(RemoteCommandType.RunAutofocus, "Autofocus", "e-icons e-zoom-in"),
        CommandItem(RemoteCommandType.PlateSolveSync, "Plate Solve", "e-icons e-location"),
        CommandItem(RemoteCommandType.CenterTarget, "Center Target", "e-icons e-target"),
        CommandItem(RemoteCommandType.StartGuiding, "Start Guiding", "e-icons e-play"),
        CommandItem(RemoteCommandType.StopGuiding, "Stop Guiding", "e-icons e-stop"),
        CommandItem(RemoteCommandType.ParkMount, "Park Mount", "e-icons e-home"),
        CommandItem(RemoteCommandType.CoolCamera, "Cool Camera", "e-icons e-temperature"),
        CommandItem(RemoteCommandType.CoolerOff, "Cooler Off", "e-icons e-close")
    };

    private Task OnMobileSequenceActionSelected(string id) => SendMenuCommandAsync(id);

    private Task OnMobileQuickActionSelected(string id) => SendMenuCommandAsync(id);

    /// <summary>
    /// An id that does not parse as a RemoteCommandType name is ignored and yields a completed
    /// task.
    /// </summary>
    private Task SendMenuCommandAsync(string id) =>
        Enum.TryParse<RemoteCommandType>(id, out var type) ? SendRemoteCommandAsync(type) : Task.CompletedTask;

    /// <summary>
    /// These ids are not command names. OnMobileRemoteShellActionSelected routes them: the two view
    /// ids set the view mode, and the three fixed strings open a panel or refresh.
    /// </summary>
    private IEnumerable<AmDropdownItem> GetMobileRemoteShellMenuItems() => new[]
    {
        new AmDropdownItem { Id = MobileRemoteViewControl, Text = "Control view", IconCss = "e-icons e-settings" },
        new AmDropdownItem { Id = MobileRemoteViewCards, Text = "Cards view", IconCss = "e-icons e-cell" },
        new AmDropdownItem { IsSeparator = true },
        new AmDropdownItem { Id = "commands", Text = "Show Commands", IconCss = "e-icons e-list-unordered" },
        new AmDropdownItem { Id = "logs", Text = "Show NINA Logs", IconCss = "e-icons e-file" },
        new AmDropdownItem { Id = "refresh", Text = "Refresh", IconCss = "e-icons e-refresh" }
    };

    private async Task OnMobileRemoteShellActionSelected(string id)
    {
        switch (id)
        {
            // Both view ids fall through to one case that stores the id as the new view mode. Any
            // unlisted id, such as the separator's, does nothing.
            case MobileRemoteViewControl:
            case MobileRemoteViewCards:
                _mobileRemoteViewMode = id;
                break;
            case "commands":
                await OpenCommandHistoryDialog();
                break;
            case "logs":
                await OpenMobileNinaLogsDialog();
                break;
            case "refresh":
                await RefreshData();
                break;
        }
    }

    /// <summary>
    /// Each saved custom view becomes a menu item keyed by its id.
    /// </summary>
    private IEnumerable<AmDropdownItem> GetCustomViewMenuItems() =>
        _customViews.Select(v => new AmDropdownItem { Id = v.Id, Text = v.Name });

    /// <summary>
    /// Selecting a view only logs its name, and an unknown id is ignored.
    /// </summary>
    private Task OnCustomViewSelected(string viewId)
    {
        var view = _customViews.FirstOrDefault(v => v.Id == viewId);
        if (view != null)
            Logger.LogDebug("View {View} selected", view.Name);
        return Task.CompletedTask;
    }

    private async Task ScrollToCardAsync(string elementId)
    {
        try
        {
            // Calls the page's "scrollToElement" JS function. Interop errors, invalid-operation
            // errors and cancellation are logged at debug level and swallowed, so a failed scroll
            // never breaks the calling handler.
            await JS.InvokeVoidAsync("scrollToElement", elementId);
        }
        catch (Exception ex) when (ex is JSException or InvalidOperationException or TaskCanceledException)
        {
            Logger.LogDebug(ex, "Scrolling to {ElementId} failed", elementId);
        }
    }

    #endregion

    #region Cards

    private IEnumerable<CardDefinition> GetOrderedVisibleCards()
    {
        // The built-in card list is created the first time it is needed, when no definitions exist
        // yet. After that the same list is reused, so changes made to _cardDefinitions persist.
        if (_cardDefinitions.Count == 0)
        {
            _cardDefinitions = new List<CardDefinition>
            {
                new() { CardId = "session-status", Title = "Session Status", IconClass = "e-icons e-eye", DefaultOrder = 0 },
                new() { CardId = "sequence", Title = "Sequence", IconClass = "e-icons e-list-unordered", DefaultOrder = 1 },
                new() { CardId = "scheduler-mode", Title = "Scheduler", IconClass = "e-icons e-settings", DefaultOrder = 2 },
                new() { CardId = "equipment", Title = "Equipment", IconClass = "e-icons e-plug", DefaultOrder = 3 },
                new() { CardId = "targets", Title = "Scheduled Targets", IconClass = "e-icons e-target", DefaultOrder = 4 },
                new() { CardId = "tonight", Title = "Tonight's Plan", IconClass = "e-icons e-month", DefaultOrder = 5 }
            };
        }

        // Drops hidden cards (DefaultVisible false) and sorts the rest by DefaultOrder.
        return _cardDefinitions.Where(c => c.DefaultVisible).OrderBy(c => c.DefaultOrder);
    }

    private (string Title, string Icon) GetCardDisplayInfo(string cardId)
    {
        // Looks only among visible cards. A hidden or unknown id falls back to the raw id as its
        // title and a generic square icon.
        var card = GetOrderedVisibleCards().FirstOrDefault(c => c.CardId == cardId);
        return card == null ? (cardId, "e-icons e-square") : (card.Title, card.IconClass);
    }

    /// <summary>
    /// Built-in ids map to their render methods, and "tonight" wraps the builder-taking method in a
    /// fragment. Any other id is looked up in _cardContents, and an id with no content renders
    /// nothing rather than throwing.
    /// </summary>
    private RenderFragment GetCardContent(string cardId) => cardId switch
    {
        "session-status" => RenderSessionStatus(),
        "sequence" => RenderSequenceControl(),
        "scheduler-mode" => RenderSchedulerMode(),
        "equipment" => RenderEquipment(),
        "targets" => RenderScheduledTargets(),
        "tonight" => builder => RenderControlTonightPlanSection(builder),
        _ => _cardContents.GetValueOrDefault(cardId) ?? (_ => { })
    };

    #endregion

    #region Night preview

    private void HandleControlNightPreviewGenerated(SchedulerPreviewDto preview)
    {
        // Stores the preview together with the client, configuration, observatory and equipment it
        // was generated for, plus the time it arrived. Clearing the loading flag lets the tonight
        // disclosure show the result.
        _controlNightPreview = preview;
        _lastControlNightPreviewClientId = _selectedClientId;
        _lastControlNightPreviewConfigId = _selectedSchedulerConfigId;
        _lastControlNightPreviewObservatoryId = _selectedObservatory?.Id;
        _lastControlNightPreviewEquipmentId = _selectedEquipment?.Id;
        _lastControlNightPreviewRefreshUtc = DateTime.UtcNow;
        _controlNightPreviewLoading = false;
    }

    /// <summary>
    /// The one night preview of the selected client's observatory, equipment and scheduler
    /// configuration; both control views show what it generates (see the tonight plan).
    /// </summary>
    private RenderFragment RenderSharedControlNightPreviewHost() => builder =>
    {
        // Renders nothing until an observatory, equipment and a scheduler configuration are all
        // selected, because the preview is given all three ids.
        if (_selectedObservatory == null || _selectedEquipment == null || !_selectedSchedulerConfigId.HasValue)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "control-night-preview-host");
        builder.AddAttribute(2, "class", "mb-3");
        builder.OpenComponent<NightSchedulePreview>(3);
        builder.AddComponentParameter(4, "ObservatoryId", (Guid?)_selectedObservatory.Id);
        builder.AddComponentParameter(5, "EquipmentId", (Guid?)_selectedEquipment.Id);
        builder.AddComponentParameter(6, "ConfigurationId", _selectedSchedulerConfigId);
        builder.AddComponentParameter(7, "CollapsedByDefault", true);
        // The callback is created with this page as its receiver, so Blazor re-renders the page
        // after the handler runs and the tonight plan updates without an explicit StateHasChanged.
        builder.AddComponentParameter(8, "OnPreviewGenerated", EventCallback.Factory.Create<SchedulerPreviewDto>(this, HandleControlNightPreviewGenerated));
        builder.CloseComponent();
        builder.CloseElement();
    };

    /// <summary>
    /// A null title falls back to "Tonight's Plan", and expanded sets the details element's open
    /// attribute.
    /// </summary>
    private RenderFragment RenderControlTonightPlanDisclosure(bool expanded, string? title) => builder =>
    {
        builder.OpenElement(0, "details");
        builder.AddAttribute(1, "class", "rounded-xl border border-slate-700 bg-slate-950/50 p-3");
        builder.AddAttribute(2, "open", expanded);
        builder.OpenElement(3, "summary");
        builder.AddAttribute(4, "class", "cursor-pointer text-sm font-semibold text-white");
        builder.AddContent(5, title ?? "Tonight's Plan");
        builder.CloseElement();

        // Shows exactly one of four states, in order: loading, no preview, a failed preview with
        // its error message, or the session list.
        if (_controlNightPreviewLoading)
        {
            builder.AddMarkupContent(6, "<div class=\"py-4 text-sm text-slate-400\">Loading tonight's plan...</div>");
        }
        else if (_controlNightPreview == null)
        {
            builder.AddMarkupContent(7, "<div class=\"py-4 text-sm text-slate-400\">No plan for tonight yet: generate it in the night preview above.</div>");
        }
        else if (!_controlNightPreview.Success)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "py-4 text-sm text-rose-200");
            builder.AddContent(10, _controlNightPreview.ErrorMessage);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(11, "ul");
            builder.AddAttribute(12, "class", "mt-2 space-y-1 text-sm text-slate-200");
            // Sessions are sorted by local start time. Each line reads start–end, the target in
            // bold, then the filter summary in parentheses when there is one, for example
            // "21:00–23:30 M42 (L, R)".
            foreach (var session in _controlNightPreview.Sessions.OrderBy(s => s.StartTimeLocal))
            {
                builder.OpenElement(13, "li");
                builder.AddContent(14, $"{session.StartTimeLocal:HH:mm}–{session.EndTimeLocal:HH:mm} ");
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "font-medium text-white");
                builder.AddContent(17, session.TargetName);
                builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(session.FilterSummary))
                    builder.AddContent(18, $" ({session.FilterSummary})");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    };

    #endregion

    #region Control content

    /// <summary>The body of the control view: the open panels, then the active tab's content.</summary>
    private RenderFragment RenderMobileRemoteControlContent() => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "space-y-3");

        // Open panels come before the tab content in a fixed order: alert, commands, logs. Each
        // panel's close action clears only its own visibility flag.
        if (_mobileAlertDialogVisible && _activeMobileAlert != null)
        {
            builder.AddContent(2, RenderPanel("Alert", _activeMobileAlert.Message, () => _mobileAlertDialogVisible = false));
        }

        if (_commandHistoryDialogVisible)
        {
            // Each command line shows the local creation time, the type and the status, plus ":
            // message" when the result message is not blank.
            var lines = _commandHistory.Select(c => $"{c.CreatedAt.ToLocalTime():g} {c.CommandType} – {c.Status}{(string.IsNullOrWhiteSpace(c.ResultMessage) ? string.Empty : ": " + c.ResultMessage)}");
            builder.AddContent(3, RenderPanel("Commands", lines, () => _commandHistoryDialogVisible = false));
        }

        if (_mobileNinaLogsDialogVisible)
        {
            // Log entries are listed newest first, each with its level in brackets.
            var lines = _mobileAlertLogEntries.OrderByDescending(e => e.Timestamp).Select(e => $"{e.Timestamp.ToLocalTime():g} [{e.Level}] {e.Message}");
            builder.AddContent(4, RenderPanel("NINA Logs", lines, () => _mobileNinaLogsDialogVisible = false));
        }

        // Mount and Camera share the equipment view. Any tab value not listed, including Overview,
        // shows the session status.
        switch (_mobileControlTab)
        {
            case MobileControlTabSequence:
                // The sequence overview writes straight into this builder before the sequence
                // control fragment is added.
                RenderMobileSequenceOverview(builder);
                builder.AddContent(5, RenderSequenceControl());
                break;
            case MobileControlTabMount:
            case MobileControlTabCamera:
                builder.AddContent(6, RenderEquipment());
                break;
            case MobileControlTabTargets:
                builder.AddContent(7, RenderScheduledTargets());
                break;
            case MobileControlTabMore:
                builder.AddContent(8, RenderSchedulerMode());
                RenderControlTonightPlanSection(builder);
                break;
            default:
                builder.AddContent(9, RenderSessionStatus());
                break;
        }

        builder.CloseElement();
    };

    /// <summary>
    /// A single message becomes a one-line panel through the list overload.
    /// </summary>
    private RenderFragment RenderPanel(string title, string message, Action close) => RenderPanel(title, new[] { message }, close);

    private RenderFragment RenderPanel(string title, IEnumerable<string> lines, Action close) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rounded-xl border border-slate-700 bg-slate-950/80 p-3 text-sm text-slate-200");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex items-center justify-between");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "font-semibold text-white");
        builder.AddContent(6, title);
        builder.CloseElement();
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", "mobile-rc-chip");
        // The close callback has this page as its receiver, so hiding the panel also re-renders
        // the page.
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, close));
        builder.AddContent(11, "Close");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(12, "ul");
        // The list has a capped height and scrolls, so a long history does not push the tab
        // content down.
        builder.AddAttribute(13, "class", "mt-2 max-h-80 space-y-1 overflow-y-auto");
        foreach (var line in lines)
        {
            builder.OpenElement(14, "li");
            builder.AddContent(15, line);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>The cards view: every visible card one below the other, each under its title.</summary>
    private RenderFragment RenderMobileRemoteCardsView() => builder =>
    {
        foreach (var card in GetOrderedVisibleCards())
        {
            builder.OpenElement(0, "section");
            // Every card in the loop reuses the same sequence numbers. SetKey lets the renderer
            // match sections by card id rather than by position when the order or visibility
            // changes.
            builder.SetKey(card.CardId);
            builder.AddAttribute(1, "id", $"card-{card.CardId}");
            builder.AddAttribute(2, "class", "rounded-xl border border-slate-700 bg-slate-950/50 p-3");
            builder.OpenElement(3, "h6");
            builder.AddAttribute(4, "class", "mb-2 text-sm font-semibold text-white");
            builder.OpenElement(5, "i");
            builder.AddAttribute(6, "class", $"{card.IconClass} mr-1");
            builder.CloseElement();
            builder.AddContent(7, card.Title);
            builder.CloseElement();
            builder.AddContent(8, GetCardContent(card.CardId));
            builder.CloseElement();
        }
    };

    #endregion
}
