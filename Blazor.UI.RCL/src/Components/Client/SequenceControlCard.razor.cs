/*
 * Renders the sequence-control card for one remote client: a status pill, Start/Restart/Skip
 * AM/Stop actions, a sequence-file picker, and a sequence tree shown inline and in a modal dialog.
 * Parameter values are merged into private fields on each parameter set, and each client's view is
 * cached by ClientLicenseId so switching clients restores what was last shown. A stored snapshot
 * is read when data is missing. Actions send remote commands and then poll command history every
 * 500 ms, up to 20 times, for an Acknowledged or Failed result. A background loop refreshes the
 * tree every 30 s, and local changes are reported back through OnSequenceSnapshotChanged.
 */
using Blazor.Services.Api.Client.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.Common;
using Shared.Model.DTO.Client;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Popups;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Components.Client
{
    /// <summary>
    /// Implements IDisposable so the background tree-refresh loop started by
    /// RestartSequenceTreeAutoRefresh is cancelled when the component is removed. Without that, the
    /// loop would keep sending GetSequenceTree commands every 30 seconds after the card is gone.
    /// </summary>
    public class SequenceControlCard : ApplicationComponentBase, IDisposable
    {
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;
        [Inject] private INotificationEventService NotificationService { get; set; } = default!;
        /// <summary>
        /// Used for three things: sending commands, reading command history to poll for results,
        /// and reading the stored per-client sequence snapshot.
        /// </summary>
        [Inject] private IRemoteCommandApiService RemoteCommandService { get; set; } = default!;

        /// <summary>
        /// Guid.Empty means no client. In that case the stored-snapshot load, the auto-refresh
        /// loop, auto-hydration and tree refreshes are all skipped. A change of value triggers the
        /// cache/restore swap in OnParametersSet.
        /// </summary>
        [Parameter] public Guid ClientLicenseId { get; set; }
        /// <summary>
        /// Only the value true counts as running for the pill and for clearing the stopped state;
        /// null and false behave the same there. The raw nullable value is passed unchanged into
        /// the ClientStatusDto raised by NotifySequenceSnapshotChangedAsync.
        /// </summary>
        [Parameter] public bool? IsSequenceRunning { get; set; }
        /// <summary>
        /// When this is non-blank it wins over the locally remembered _loadedSequenceNameOverride
        /// in DisplayedSequenceName. It is also copied into that override, so the name survives a
        /// later blank parameter.
        /// </summary>
        [Parameter] public string? SequenceName { get; set; }
        [Parameter] public string? SequenceFilesFolder { get; set; }
        /// <summary>
        /// Copied into _sequenceFiles only while that field is null and no live list has arrived
        /// for the current client. A parameter update therefore never replaces a list already
        /// shown.
        /// </summary>
        [Parameter] public List<SequenceFileEntryDto>? AvailableSequenceFiles { get; set; }
        /// <summary>
        /// A non-null value replaces _sequenceTree on every parameter set. A null value leaves the
        /// previously known tree in place rather than clearing it.
        /// </summary>
        [Parameter] public SequenceTreeDto? SequenceTree { get; set; }
        [Parameter] public bool UseMobileActionButtons { get; set; }
        /// <summary>
        /// Only takes effect when the client id changes. It arms _pendingAutoHydrate, which
        /// OnAfterRenderAsync consumes once to request fresh files and a fresh tree.
        /// </summary>
        [Parameter] public bool AutoHydrateOnInit { get; set; }
        [Parameter] public bool UseCompactLayout { get; set; }
        /// <summary>
        /// Raised after a stored snapshot is merged, after a sequence load is acknowledged and
        /// after a tree refresh is parsed. The parent receives the card's current view as a
        /// ClientStatusDto.
        /// </summary>
        [Parameter] public EventCallback<ClientStatusDto> OnSequenceSnapshotChanged { get; set; }
        /// <summary>
        /// When false, only the inline tree body is dropped. The "Sequence Tree" header with its
        /// refresh button and the dialog markup are still rendered.
        /// </summary>
        [Parameter] public bool RenderInlineSequenceTree { get; set; } = true;

        /// <summary>
        /// Three meaningful states: null means no snapshot is available, an empty list means the
        /// client reported no files, and otherwise the list is sorted newest first by
        /// MapSequenceFiles. Each state renders a different block in the files section.
        /// </summary>
        private List<SequenceFileInfo>? _sequenceFiles;
        /// <summary>
        /// Holds a FullPath value from the dropdown. It is matched by exact string equality against
        /// SequenceFileInfo.FullPath in the lookup helpers.
        /// </summary>
        private string? _selectedSequenceFilePath;
        private string? _sequenceFolder;
        private bool _isLoadingSequenceFiles;
        private string? _sequenceStatusMessage;
        private bool _sequenceStatusIsError;
        private bool _isLoadingSelectedSequence;
        /// <summary>
        /// Fallback sequence name used when the SequenceName parameter is blank. It is filled from
        /// parameters, the stored snapshot, or the selected file's display path after a successful
        /// load.
        /// </summary>
        private string? _loadedSequenceNameOverride;
        /// <summary>
        /// Set by a successful Stop send, together with _stoppedSequenceName. OnParametersSet
        /// clears the pair when the client runs again, the name disappears, or a different name is
        /// shown.
        /// </summary>
        private bool _showStoppedState;
        private string? _stoppedSequenceName;
        private bool _showRestartWarningDetails;
        /// <summary>
        /// Per-client view state, keyed by ClientLicenseId. It is written after every merge or
        /// result and read back when the card switches to a client again.
        /// </summary>
        private readonly Dictionary<Guid, SequenceSnapshotState> _sequenceSnapshotCache = new();
        /// <summary>
        /// Holds the clients whose stored-snapshot load is in flight or has returned data. An id is
        /// removed again when the snapshot is null, empty or the call throws, which allows a retry
        /// on the next parameter set.
        /// </summary>
        private readonly HashSet<Guid> _dbSnapshotLoadAttemptedClients = new();
        /// <summary>
        /// Starts as Guid.Empty so the first real client id counts as a change. Its empty value
        /// also prevents caching state under the empty id when switching away from "no client".
        /// </summary>
        private Guid _lastClientLicenseId = Guid.Empty;
        /// <summary>
        /// Owned by the card. It is replaced on every client change and cancelled and disposed both
        /// there and in Dispose.
        /// </summary>
        private CancellationTokenSource? _sequenceTreeAutoRefreshCts;
        /// <summary>
        /// Single-flight guard for tree refreshes from any source: the button, auto-hydration and
        /// the background loop. It stays set until polling finishes.
        /// </summary>
        private bool _isRefreshingSequenceTree;
        private bool _pendingAutoHydrate;
        /// <summary>
        /// Set once a file list parsed from the client's own response has been stored. From then
        /// on, parameter and snapshot lists may no longer fill _sequenceFiles. It is reset on every
        /// client change.
        /// </summary>
        private bool _hasLiveSequenceFiles;
        private SequenceTreeDto? _sequenceTree;
        /// <summary>
        /// Drives the spinner and the "Loading sequence tree..." placeholders. Only user-initiated
        /// refreshes set it, so background refreshes update the tree without flashing a loading
        /// state.
        /// </summary>
        private bool _isLoadingSequenceTree;
        private bool _isSequenceTreeDialogVisible;

        /// <summary>
        /// Emitted as raw markup at the end of every render. Pill, warning and mobile-button
        /// colours switch when any ancestor carries the dark or e-dark class, and at widths of
        /// 360px or less the two-column action grid collapses to one column.
        /// </summary>
        private const string SequenceControlStyles = """
            <style>
                .am-rc-sequence-control__sequence-pill {
                    display: flex;
                    align-items: center;
                    flex-wrap: wrap;
                    min-width: 0;
                    gap: 0.5rem;
                    max-width: 100%;
                    border-radius: 999px;
                    border: 1px solid transparent;
                    padding: 0.38rem 0.7rem;
                    font-size: 0.78rem;
                    line-height: 1.2;
                }

                .am-rc-sequence-control__sequence-value {
                    min-width: 0;
                    max-width: 100%;
                    white-space: normal;
                    overflow-wrap: anywhere;
                    word-break: break-word;
                }

                .am-rc-sequence-control__sequence-pill--running {
                    border-color: rgba(16, 185, 129, 0.24);
                    background: rgba(16, 185, 129, 0.1);
                    color: rgb(6 95 70);
                }

                .am-rc-sequence-control__sequence-pill--loading {
                    border-color: rgba(14, 165, 233, 0.24);
                    background: rgba(14, 165, 233, 0.1);
                    color: rgb(7 89 133);
                }

                .am-rc-sequence-control__sequence-pill--stopped {
                    border-color: rgba(244, 63, 94, 0.24);
                    background: rgba(244, 63, 94, 0.1);
                    color: rgb(159 18 57);
                }

                .am-rc-sequence-control__sequence-pill--loaded {
                    border-color: rgba(6, 182, 212, 0.24);
                    background: rgba(6, 182, 212, 0.1);
                    color: rgb(14 116 144);
                }

                .am-rc-sequence-control__sequence-pill--empty {
                    border-color: rgba(148, 163, 184, 0.35);
                    background: rgba(248, 250, 252, 0.9);
                    color: rgb(100 116 139);
                }

                .dark .am-rc-sequence-control__sequence-pill--running,
                .e-dark .am-rc-sequence-control__sequence-pill--running {
                    color: rgb(167 243 208);
                    background: rgba(16, 185, 129, 0.14);
                }

                .dark .am-rc-sequence-control__sequence-pill--loading,
                .e-dark .am-rc-sequence-control__sequence-pill--loading {
                    color: rgb(186 230 253);
                    background: rgba(14, 165, 233, 0.14);
                }

                .dark .am-rc-sequence-control__sequence-pill--stopped,
                .e-dark .am-rc-sequence-control__sequence-pill--stopped {
                    color: rgb(254 205 211);
                    background: rgba(244, 63, 94, 0.14);
                }

                .dark .am-rc-sequence-control__sequence-pill--loaded,
                .e-dark .am-rc-sequence-control__sequence-pill--loaded {
                    color: rgb(165 243 252);
                    background: rgba(6, 182, 212, 0.14);
                }

                .dark .am-rc-sequence-control__sequence-pill--empty,
                .e-dark .am-rc-sequence-control__sequence-pill--empty {
                    border-color: rgba(71, 85, 105, 0.68);
                    background: rgba(15, 23, 42, 0.7);
                    color: rgb(148 163 184);
                }

                .am-rc-sequence-control__actions {
                    display: grid;
                    width: 100%;
                    flex: 1 0 100%;
                    gap: 0.5rem;
                    grid-template-columns: repeat(2, minmax(0, 1fr));
                }

                .am-rc-sequence-control__actions .am-action-btn,
                .am-rc-sequence-control__actions .am-action-btn.e-btn,
                .am-rc-sequence-control__actions .sequence-control-mobile-action {
                    width: 100%;
                    min-width: 0 !important;
                    justify-content: center;
                    text-align: center;
                    white-space: normal;
                    line-height: 1.15;
                }

                .am-rc-sequence-control__actions .am-action-btn .e-btn-content,
                .am-rc-sequence-control__actions .am-action-btn.e-btn .e-btn-content {
                    display: inline-flex;
                    flex-wrap: wrap;
                    align-items: center;
                    justify-content: center;
                    gap: 0.35rem;
                    width: 100%;
                    min-width: 0;
                    white-space: normal;
                    text-align: center;
                }

                .am-rc-sequence-control__actions .am-action-btn .e-btn-icon,
                .am-rc-sequence-control__actions .am-action-btn .e-icons,
                .am-rc-sequence-control__actions .am-action-btn svg {
                    flex: 0 0 auto;
                }

                .am-rc-sequence-control__warning-toggle {
                    display: inline-flex;
                    align-items: center;
                    justify-content: center;
                    width: 2rem;
                    height: 2rem;
                    border-radius: 999px;
                    border: 1px solid rgba(245, 158, 11, 0.32);
                    background: rgba(245, 158, 11, 0.08);
                    color: rgb(180 83 9);
                    transition: border-color 150ms ease, background 150ms ease, color 150ms ease, transform 150ms ease;
                }

                .am-rc-sequence-control__warning-toggle:hover {
                    border-color: rgba(245, 158, 11, 0.5);
                    background: rgba(245, 158, 11, 0.14);
                    transform: translateY(-1px);
                }

                .am-rc-sequence-control__warning-toggle--active {
                    background: rgba(245, 158, 11, 0.18);
                }

                .dark .am-rc-sequence-control__warning-toggle,
                .e-dark .am-rc-sequence-control__warning-toggle {
                    color: rgb(253 230 138);
                    border-color: rgba(245, 158, 11, 0.4);
                    background: rgba(120, 53, 15, 0.32);
                }

                .sequence-control-mobile-action {
                    display: inline-flex;
                    flex-direction: column;
                    align-items: center;
                    justify-content: center;
                    gap: 0.28rem;
                    width: 100%;
                    min-height: 4.15rem;
                    border-radius: 1.15rem;
                    padding: 0.6rem 0.4rem;
                    font-size: 0.69rem;
                    font-weight: 600;
                    line-height: 1.05;
                    text-align: center;
                    overflow: hidden;
                    transition: border-color 150ms ease, background 150ms ease, color 150ms ease;
                }

                .sequence-control-mobile-action__icon {
                    width: 0.95rem;
                    height: 0.95rem;
                    font-size: 0.95rem;
                    flex: 0 0 auto;
                }

                .sequence-control-mobile-action__label {
                    display: block;
                    max-width: 100%;
                    white-space: normal;
                    overflow-wrap: anywhere;
                    word-break: break-word;
                }

                .sequence-control-file-picker {
                    display: flex;
                    flex-wrap: wrap;
                    align-items: flex-end;
                    gap: 0.5rem;
                }

                .sequence-control-file-picker > :first-child {
                    min-width: 0;
                }

                .sequence-files-dropdown.e-control-wrapper,
                .sequence-files-dropdown.e-input-group,
                .sequence-files-dropdown.e-ddl.e-input-group {
                    min-height: 2.15rem !important;
                    height: 2.15rem !important;
                }

                .sequence-files-dropdown .e-input,
                .sequence-files-dropdown input.e-input,
                .sequence-files-dropdown .e-input-value {
                    min-height: calc(2.15rem - 2px) !important;
                    height: calc(2.15rem - 2px) !important;
                    line-height: calc(2.15rem - 2px) !important;
                    font-size: 0.8rem !important;
                    padding-top: 0 !important;
                    padding-bottom: 0 !important;
                }

                .sequence-files-dropdown .e-input-group-icon,
                .sequence-files-dropdown .e-ddl-icon {
                    min-height: calc(2.15rem - 2px) !important;
                    display: inline-flex !important;
                    align-items: center !important;
                }

                .sequence-control-load-btn,
                .sequence-control-load-btn.e-btn {
                    min-height: 2.15rem !important;
                    height: 2.15rem !important;
                    padding-top: 0 !important;
                    padding-bottom: 0 !important;
                    line-height: 2.15rem !important;
                }

                .sequence-file-option {
                    display: flex;
                    flex-direction: column;
                    gap: 0.1rem;
                    min-width: 0;
                }

                .sequence-file-option__path {
                    white-space: normal;
                    overflow-wrap: anywhere;
                    word-break: break-word;
                    font-weight: 600;
                }

                .sequence-file-option__meta {
                    font-size: 0.68rem;
                    color: rgb(100 116 139);
                }

                .sequence-file-value {
                    min-width: 0;
                    width: 100%;
                }

                .sequence-file-value__name {
                    display: block;
                    min-width: 0;
                    overflow: hidden;
                    text-overflow: ellipsis;
                    white-space: nowrap;
                }

                .sequence-control-path {
                    overflow-wrap: anywhere;
                    line-height: 1.35;
                }

                @media (max-width: 360px) {
                    .am-rc-sequence-control__actions {
                        grid-template-columns: minmax(0, 1fr);
                    }

                    .sequence-control-mobile-action {
                        min-height: 3.4rem;
                        flex-direction: row;
                        justify-content: center;
                        gap: 0.45rem;
                    }
                }
            </style>
            """;

        /// <summary>
        /// Enables the Start and Restart buttons and is checked again inside their handlers. The
        /// decision is made by SequenceControlHelper from the displayed name and the current tree.
        /// </summary>
        private bool HasLoadedSequence
        {
            get
            {
                return SequenceControlHelper.HasLoadedSequence(DisplayedSequenceName, _sequenceTree);
            }
        }

        /// <summary>
        /// Controls both the amber warning toggle and the expandable warning text.
        /// SequenceControlHelper decides this from the displayed name, the current tree and the
        /// running flag.
        /// </summary>
        private bool ShouldWarnToRestartForAmScheduler
        {
            get
            {
                return SequenceControlHelper.ShouldWarnToRestartForAmScheduler(
                    DisplayedSequenceName,
                    _sequenceTree,
                    IsSequenceRunning);
            }
        }

        /// <summary>
        /// The compact layout drops the settings-surface styling and uses tighter vertical spacing
        /// between sections.
        /// </summary>
        private string SequenceControlRootClass => UseCompactLayout
            ? "space-y-3 am-rc-sequence-control"
            : "space-y-4 am-settings-surface am-rc-sequence-control";

        /// <summary>
        /// Falls back to the local override when the parameter is null or whitespace. For example,
        /// SequenceName "  " with override "Night.json" yields "Night.json", while SequenceName
        /// "Flats" yields "Flats" whatever the override holds.
        /// </summary>
        private string? DisplayedSequenceName => string.IsNullOrWhiteSpace(SequenceName)
            ? _loadedSequenceNameOverride
            : SequenceName;

        /// <summary>
        /// The withSeparator flag only matters in compact mode. Non-compact mode always returns the
        /// bordered card style. The lower sections pass UseCompactLayout as the flag, so a top
        /// border separates them only in compact mode.
        /// </summary>
        private string GetSectionClass(bool withSeparator = false)
        {
            return UseCompactLayout
                ? withSeparator
                    ? "space-y-2 border-t border-slate-200/80 pt-3 dark:border-slate-800/80"
                    : "space-y-2"
                : "rounded-[1.15rem] border border-slate-200/80 bg-white/75 p-3 shadow-sm dark:border-slate-700/80 dark:bg-slate-900/60";
        }

        /// <summary>
        /// Built by hand with RenderTreeBuilder. Each sequence number must stay fixed to its code
        /// location so the diffing algorithm can match elements between renders. New nodes need
        /// their own unused numbers rather than renumbering existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", SequenceControlRootClass);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", GetSectionClass());
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex flex-col gap-3");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "flex flex-wrap items-start justify-between gap-3");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "min-w-0 flex flex-1 flex-wrap items-center gap-2");

            // The pill shows exactly one of five states, in priority order: running, loading a
            // selected file, stopped (only if a name is known), loaded with a name, or "Not
            // loaded".
            if (IsSequenceRunning == true)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "am-rc-sequence-control__sequence-pill am-rc-sequence-control__sequence-pill--running");
                builder.AddMarkupContent(12, "<span class=\"h-2 w-2 rounded-full bg-emerald-500 animate-pulse\"></span>");
                builder.AddMarkupContent(13, "<span class=\"font-semibold\">Running:</span>");
                if (!string.IsNullOrWhiteSpace(DisplayedSequenceName))
                {
                    builder.OpenElement(14, "span");
                    builder.AddAttribute(15, "class", "am-rc-sequence-control__sequence-value");
                    builder.AddAttribute(16, "title", DisplayedSequenceName);
                    builder.AddContent(17, DisplayedSequenceName);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else if (_isLoadingSelectedSequence)
            {
                // While a load command is pending, the pill names the file picked in the dropdown
                // rather than the currently loaded sequence. Loading therefore shows the target
                // before it is acknowledged.
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "am-rc-sequence-control__sequence-pill am-rc-sequence-control__sequence-pill--loading");
                builder.AddMarkupContent(20, "<span class=\"inline-block h-3 w-3 rounded-full border-2 border-sky-200 border-t-sky-500 animate-spin\"></span>");
                builder.AddMarkupContent(21, "<span class=\"font-semibold\">Loading:</span>");
                if (!string.IsNullOrWhiteSpace(GetSelectedSequenceDisplayName()))
                {
                    builder.OpenElement(22, "span");
                    builder.AddAttribute(23, "class", "am-rc-sequence-control__sequence-value");
                    builder.AddAttribute(24, "title", GetSelectedSequenceDisplayName());
                    builder.AddContent(25, GetSelectedSequenceDisplayName());
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else if (_showStoppedState && !string.IsNullOrWhiteSpace(DisplayedSequenceName))
            {
                // Reached only when the client is not running and no load is pending, so a stopped
                // marker never hides a live Running state.
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "am-rc-sequence-control__sequence-pill am-rc-sequence-control__sequence-pill--stopped");
                builder.AddMarkupContent(28, "<span class=\"h-2 w-2 rounded-full bg-rose-500\"></span>");
                builder.AddMarkupContent(29, "<span class=\"font-semibold\">Stopped:</span>");
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "am-rc-sequence-control__sequence-value");
                builder.AddAttribute(32, "title", DisplayedSequenceName);
                builder.AddContent(33, DisplayedSequenceName);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (!string.IsNullOrEmpty(DisplayedSequenceName))
            {
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "am-rc-sequence-control__sequence-pill am-rc-sequence-control__sequence-pill--loaded");
                builder.AddMarkupContent(36, "<span class=\"font-semibold\">Loaded:</span>");
                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "am-rc-sequence-control__sequence-value");
                builder.AddAttribute(39, "title", DisplayedSequenceName);
                builder.AddContent(40, DisplayedSequenceName);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Static markup is used because the empty state has no dynamic content.
                builder.AddMarkupContent(41, "<div class=\"am-rc-sequence-control__sequence-pill am-rc-sequence-control__sequence-pill--empty\"><span class=\"font-semibold\">Loaded:</span> <span class=\"font-medium\">Not loaded</span></div>");
            }

            // The toggle's title carries the full warning text, so hovering shows it without
            // expanding. aria-expanded mirrors _showRestartWarningDetails for assistive
            // technology.
            if (ShouldWarnToRestartForAmScheduler)
            {
                builder.OpenElement(42, "button");
                builder.AddAttribute(43, "type", "button");
                builder.AddAttribute(44, "class", GetRestartWarningToggleClass());
                builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleRestartWarningDetails));
                builder.AddAttribute(46, "title", GetRestartWarningMessage());
                builder.AddAttribute(47, "aria-label", "Show AstroManager sequence restart warning");
                builder.AddAttribute(48, "aria-expanded", _showRestartWarningDetails);
                builder.AddMarkupContent(49, "<i class=\"e-icons e-warning\"></i>");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "am-rc-sequence-control__actions");
            // Two renderings of the same four actions: plain buttons with tone classes for mobile,
            // or Syncfusion SfButtons otherwise. In both, only Start and Restart are disabled
            // without a loaded sequence; Skip AM and Stop stay clickable.
            if (UseMobileActionButtons)
            {
                builder.OpenElement(53, "button");
                builder.AddAttribute(54, "type", "button");
                // The disabled flag is passed to the class builder as well as to the disabled
                // attribute, so the greyed styling and the actual disabled state always agree.
                builder.AddAttribute(55, "class", GetActionButtonClass("emerald", !HasLoadedSequence));
                builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartSequence));
                builder.AddAttribute(57, "disabled", !HasLoadedSequence);
                builder.AddAttribute(58, "title", "Start sequence");
                builder.AddMarkupContent(59, "<i class=\"e-icons e-play sequence-control-mobile-action__icon\" aria-hidden=\"true\"></i>");
                builder.AddMarkupContent(60, "<span class=\"sequence-control-mobile-action__label\">Start</span>");
                builder.CloseElement();

                builder.OpenElement(62, "button");
                builder.AddAttribute(63, "type", "button");
                builder.AddAttribute(64, "class", GetActionButtonClass("sky", !HasLoadedSequence));
                builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RestartSequence));
                builder.AddAttribute(66, "disabled", !HasLoadedSequence);
                builder.AddAttribute(67, "title", "Restart sequence from the beginning");
                builder.AddMarkupContent(68, "<i class=\"e-icons e-refresh sequence-control-mobile-action__icon\" aria-hidden=\"true\"></i>");
                builder.AddMarkupContent(69, "<span class=\"sequence-control-mobile-action__label\">Restart</span>");
                builder.CloseElement();

                builder.OpenElement(71, "button");
                builder.AddAttribute(72, "type", "button");
                builder.AddAttribute(73, "class", GetActionButtonClass("amber"));
                builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StopAmScheduler));
                builder.AddAttribute(75, "title", "Skip AM scheduler and continue remaining sequence");
                builder.AddMarkupContent(76, "<i class=\"e-icons e-pause sequence-control-mobile-action__icon\" aria-hidden=\"true\"></i>");
                builder.AddMarkupContent(77, "<span class=\"sequence-control-mobile-action__label\">Skip AM</span>");
                builder.CloseElement();

                builder.OpenElement(79, "button");
                builder.AddAttribute(80, "type", "button");
                builder.AddAttribute(81, "class", GetActionButtonClass("rose"));
                builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StopSequence));
                builder.AddAttribute(83, "title", "Stop sequence");
                builder.AddMarkupContent(84, "<i class=\"e-icons e-stop sequence-control-mobile-action__icon\" aria-hidden=\"true\"></i>");
                builder.AddMarkupContent(85, "<span class=\"sequence-control-mobile-action__label\">Stop</span>");
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<SfButton>(86);
                builder.AddComponentParameter(87, "CssClass", "am-action-btn am-action-btn--primary");
                builder.AddComponentParameter(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StartSequence));
                builder.AddComponentParameter(89, "Disabled", !HasLoadedSequence);
                builder.AddComponentParameter(90, "Title", "Start sequence");
                builder.AddAttribute(91, "ChildContent", (RenderFragment)(childBuilder =>
                    childBuilder.AddMarkupContent(92, "<i class=\"e-icons e-play mr-1\"></i> Start")));
                builder.CloseComponent();

                builder.OpenComponent<SfButton>(94);
                builder.AddComponentParameter(95, "CssClass", "am-action-btn");
                builder.AddComponentParameter(96, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RestartSequence));
                builder.AddComponentParameter(97, "Disabled", !HasLoadedSequence);
                builder.AddComponentParameter(98, "Title", "Reset sequence progress and start from the beginning");
                builder.AddAttribute(99, "ChildContent", (RenderFragment)(childBuilder =>
                    childBuilder.AddMarkupContent(100, "<i class=\"e-icons e-refresh mr-1\"></i> Restart")));
                builder.CloseComponent();

                builder.OpenComponent<SfButton>(102);
                builder.AddComponentParameter(103, "CssClass", "am-action-btn");
                builder.AddComponentParameter(104, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StopAmScheduler));
                builder.AddComponentParameter(105, "Title", "Skip AM scheduler and continue remaining sequence");
                builder.AddAttribute(106, "ChildContent", (RenderFragment)(childBuilder =>
                    childBuilder.AddMarkupContent(107, "<i class=\"e-icons e-pause mr-1\"></i> Skip AM")));
                builder.CloseComponent();

                builder.OpenComponent<SfButton>(109);
                builder.AddComponentParameter(110, "CssClass", "am-action-btn am-action-btn--danger");
                builder.AddComponentParameter(111, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StopSequence));
                builder.AddComponentParameter(112, "Title", "Stop sequence");
                builder.AddAttribute(113, "ChildContent", (RenderFragment)(childBuilder =>
                    childBuilder.AddMarkupContent(114, "<i class=\"e-icons e-stop mr-1\"></i> Stop")));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();

            // The details panel needs both conditions: the warning must still apply and the user
            // must have expanded it. If the warning stops applying, the panel disappears even
            // while the toggle flag stays true.
            if (ShouldWarnToRestartForAmScheduler && _showRestartWarningDetails)
            {
                builder.OpenElement(115, "div");
                builder.AddAttribute(116, "class", "rounded-2xl border border-amber-300/75 bg-amber-50/90 px-3 py-2 text-xs text-amber-900 dark:border-amber-700/70 dark:bg-amber-950/40 dark:text-amber-200");
                builder.OpenElement(117, "div");
                builder.AddAttribute(118, "class", "flex items-start gap-2");
                builder.AddMarkupContent(119, "<i class=\"e-icons e-warning mt-0.5\"></i>");
                builder.OpenElement(120, "span");
                builder.AddContent(121, GetRestartWarningMessage());
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Compact mode passes true here, so this section gets a top border separating it from
            // the status and actions block above.
            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", GetSectionClass(UseCompactLayout));
            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "class", "mb-3 flex items-center gap-2");
            builder.AddMarkupContent(127, "<span class=\"text-[11px] font-semibold uppercase tracking-[0.22em] text-slate-500 dark:text-slate-400\">Sequence Files</span>");
            // The spinner replaces the refresh button while a file request is in progress, so the
            // UI cannot start a second GetSequenceFiles request before polling ends.
            if (_isLoadingSequenceFiles)
            {
                builder.AddMarkupContent(128, "<span class=\"inline-block h-4 w-4 rounded-full border-2 border-slate-300 border-t-sky-500 animate-spin\"></span>");
            }
            else
            {
                builder.OpenComponent<SfButton>(129);
                builder.AddComponentParameter(130, "IconCss", "e-icons e-refresh");
                builder.AddComponentParameter(131, "CssClass", "am-action-btn am-action-btn--icon-sm");
                builder.AddComponentParameter(132, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshSequenceFiles));
                builder.AddComponentParameter(133, "Title", "Refresh sequence file list");
                builder.CloseComponent();
            }
            builder.CloseElement();

            // Distinguishes a non-empty list (picker), an empty list ("No sequence files found")
            // and a null list ("No sequence file snapshot available").
            if (_sequenceFiles != null && _sequenceFiles.Any())
            {
                builder.OpenElement(134, "div");
                builder.AddAttribute(135, "class", "sequence-control-file-picker");
                builder.OpenElement(136, "div");
                builder.AddAttribute(137, "class", "min-w-0 w-full flex-1 sm:min-w-[220px]");
                // The dropdown's value is the file's FullPath and its text is DisplayName, as
                // configured by the field settings below. Its data source is the already sorted
                // _sequenceFiles list, so the newest file appears first.
                builder.OpenComponent<SfDropDownList<string, SequenceFileInfo>>(138);
                builder.AddComponentParameter(139, "DataSource", _sequenceFiles);
                builder.AddComponentParameter(140, "CssClass", "w-full am-select-control am-select-control--compact sequence-files-dropdown");
                builder.AddComponentParameter(141, "PopupWidth", "900px");
                builder.AddComponentParameter(142, "Placeholder", "Select a sequence file...");
                builder.AddComponentParameter(143, "Value", _selectedSequenceFilePath);
                // Choosing an item only records the path. Nothing is sent to the client until the
                // Load button runs LoadSelectedSequence.
                builder.AddComponentParameter(144, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _selectedSequenceFilePath = value; }));
                // The dropdown reads this expression for its binding metadata. It must point at
                // the same field that Value and ValueChanged use.
                builder.AddComponentParameter(145, "ValueExpression", (Expression<Func<string>>)(() => _selectedSequenceFilePath!));
                builder.AddAttribute(146, "ChildContent", (RenderFragment)(dropDownBuilder =>
                {
                    dropDownBuilder.OpenComponent<DropDownListFieldSettings>(147);
                    dropDownBuilder.AddComponentParameter(148, "Value", "FullPath");
                    dropDownBuilder.AddComponentParameter(149, "Text", "DisplayName");
                    dropDownBuilder.CloseComponent();

                    dropDownBuilder.OpenComponent<DropDownListTemplates<SequenceFileInfo>>(151);
                    // Each option shows its display path and, below it, LastModified in the "g"
                    // format, which is the short date plus short time of the current culture.
                    dropDownBuilder.AddAttribute(152, "ItemTemplate", (RenderFragment<SequenceFileInfo>)(context => itemBuilder =>
                    {
                        itemBuilder.OpenElement(153, "div");
                        itemBuilder.AddAttribute(154, "class", "sequence-file-option");
                        itemBuilder.OpenElement(155, "div");
                        itemBuilder.AddAttribute(156, "class", "sequence-file-option__path");
                        itemBuilder.AddContent(157, context.DisplayPath);
                        itemBuilder.CloseElement();
                        itemBuilder.OpenElement(159, "div");
                        itemBuilder.AddAttribute(160, "class", "sequence-file-option__meta");
                        itemBuilder.AddContent(161, context.LastModified.ToString("g"));
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                    }));
                    dropDownBuilder.AddAttribute(163, "ValueTemplate", (RenderFragment<SequenceFileInfo>)(context => valueBuilder =>
                    {
                        // The template guards against a null item so that an empty selection
                        // renders nothing instead of throwing.
                        if (context != null)
                        {
                            valueBuilder.OpenElement(164, "div");
                            valueBuilder.AddAttribute(165, "class", "sequence-file-value");
                            valueBuilder.AddAttribute(166, "title", context.DisplayPath);
                            valueBuilder.OpenElement(167, "span");
                            valueBuilder.AddAttribute(168, "class", "sequence-file-value__name");
                            valueBuilder.AddContent(169, context.FileNameOrDisplayPath);
                            valueBuilder.CloseElement();
                            valueBuilder.CloseElement();
                        }
                    }));
                    dropDownBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenComponent<SfButton>(171);
                builder.AddComponentParameter(172, "CssClass", "am-action-btn am-action-btn--primary sequence-control-load-btn");
                builder.AddComponentParameter(173, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadSelectedSequence));
                // Load is disabled when nothing is selected or when any file-list or sequence load
                // is still in progress. This keeps one load command in flight from this card at a
                // time.
                builder.AddComponentParameter(174, "Disabled", string.IsNullOrEmpty(_selectedSequenceFilePath) || _isLoadingSequenceFiles || _isLoadingSelectedSequence);
                builder.AddComponentParameter(175, "Title", "Load selected sequence");
                builder.AddAttribute(176, "ChildContent", (RenderFragment)(childBuilder =>
                    childBuilder.AddMarkupContent(177, "Load")));
                builder.CloseComponent();
                builder.CloseElement();

                // Looked up again on each render so the path footer follows the dropdown
                // selection. It stays blank when the stored path no longer matches any file in the
                // current list.
                var selectedFile = GetSelectedSequenceFile();
                if (selectedFile != null)
                {
                    builder.OpenElement(178, "div");
                    builder.AddAttribute(179, "class", "sequence-control-path mt-2 text-[10px] text-slate-500 dark:text-slate-400");
                    builder.AddAttribute(180, "title", selectedFile.DisplayPath);
                    builder.AddContent(181, selectedFile.DisplayPath);
                    builder.AddMarkupContent(182, " ");
                    builder.OpenElement(183, "span");
                    builder.AddAttribute(184, "class", "ml-1 opacity-75");
                    builder.AddMarkupContent(185, "· ");
                    builder.AddContent(186, selectedFile.LastModified.ToString("g"));
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // The folder line comes from the parameter, the stored snapshot or the client's
                // file-list response, whichever set _sequenceFolder last.
                if (!string.IsNullOrWhiteSpace(_sequenceFolder))
                {
                    builder.OpenElement(188, "div");
                    builder.AddAttribute(189, "class", "sequence-control-path mt-1 text-[10px] text-slate-400 dark:text-slate-500");
                    builder.AddAttribute(190, "title", _sequenceFolder);
                    builder.AddContent(191, _sequenceFolder);
                    builder.CloseElement();
                }
            }
            else if (_sequenceFiles != null)
            {
                // An empty list means the client answered but reported no files. The null case
                // below means no list has been obtained at all.
                builder.AddMarkupContent(192, "<div class=\"rounded-xl border border-dashed border-slate-300 bg-slate-50/75 px-3 py-3 text-xs text-slate-500 dark:border-slate-700 dark:bg-slate-900/40 dark:text-slate-400\">No sequence files found</div>");
            }
            else
            {
                builder.AddMarkupContent(193, "<div class=\"rounded-xl border border-dashed border-slate-300 bg-slate-50/75 px-3 py-3 text-xs text-slate-500 dark:border-slate-700 dark:bg-slate-900/40 dark:text-slate-400\">No sequence file snapshot available</div>");
            }

            // Only error statuses are displayed. Progress texts such as "Requesting sequence
            // files..." and "Sequence loaded" are assigned to _sequenceStatusMessage but never
            // rendered by this block.
            if (_sequenceStatusIsError && !string.IsNullOrEmpty(_sequenceStatusMessage))
            {
                builder.OpenElement(194, "div");
                builder.AddAttribute(195, "class", "mt-2 rounded-xl border border-rose-200 bg-rose-50/90 px-3 py-2 text-xs text-rose-700 dark:border-rose-900/70 dark:bg-rose-950/40 dark:text-rose-300");
                builder.AddContent(196, _sequenceStatusMessage);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(198, "div");
            builder.AddAttribute(199, "class", GetSectionClass(UseCompactLayout));
            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "flex items-center gap-2");
            builder.AddMarkupContent(202, "<span class=\"text-[11px] font-semibold uppercase tracking-[0.22em] text-slate-500 dark:text-slate-400\">Sequence Tree</span>");
            // As with files, the spinner replaces the refresh button during a user-initiated tree
            // refresh. Background refreshes leave the button visible, but
            // _isRefreshingSequenceTree makes a click during them return immediately.
            if (_isLoadingSequenceTree)
            {
                builder.AddMarkupContent(203, "<span class=\"inline-block h-4 w-4 rounded-full border-2 border-slate-300 border-t-sky-500 animate-spin\"></span>");
            }
            else
            {
                builder.OpenComponent<SfButton>(204);
                builder.AddComponentParameter(205, "IconCss", "e-icons e-refresh");
                builder.AddComponentParameter(206, "CssClass", "am-action-btn am-action-btn--icon-sm");
                builder.AddComponentParameter(207, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshSequenceTree));
                builder.AddComponentParameter(208, "OnClick:stopPropagation", "true");
                builder.AddComponentParameter(209, "Title", "Refresh sequence tree");
                builder.CloseComponent();
            }
            builder.CloseElement();

            if (RenderInlineSequenceTree)
            {
                builder.OpenElement(210, "div");
                builder.AddAttribute(211, "class", "mt-3");
                if (_isLoadingSequenceTree)
                {
                    builder.AddMarkupContent(212, "<div class=\"rounded-xl border border-slate-200 bg-slate-50/85 px-3 py-6 text-center text-sm text-slate-500 dark:border-slate-700 dark:bg-slate-950/55 dark:text-slate-400\">Loading sequence tree...</div>");
                }
                else if (_sequenceTree != null)
                {
                    builder.OpenComponent<SequenceTreeView>(213);
                    builder.AddComponentParameter(214, "Tree", _sequenceTree);
                    // Inline, the tree scrolls with the page. The dialog instance below leaves
                    // UseInternalScroll at the component default.
                    builder.AddComponentParameter(215, "UseInternalScroll", false);
                    builder.CloseComponent();
                }
                else
                {
                    builder.AddMarkupContent(216, "<div class=\"rounded-xl border border-dashed border-slate-300 bg-slate-50/85 px-3 py-5 text-center text-sm text-slate-500 dark:border-slate-700 dark:bg-slate-950/55 dark:text-slate-500\">No sequence tree available</div>");
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // The dialog is modal and sized 1100px by 80vh. Its built-in close icon is hidden, so
            // the header's Close button and VisibleChanged are the only ways to change
            // _isSequenceTreeDialogVisible.
            builder.OpenComponent<SfDialog>(218);
            builder.AddComponentParameter(219, "Width", "1100px");
            builder.AddComponentParameter(220, "Height", "80vh");
            builder.AddComponentParameter(221, "IsModal", true);
            builder.AddComponentParameter(222, "ShowCloseIcon", false);
            builder.AddComponentParameter(223, "CssClass", "x-form-dialog am-dialog am-settings-dialog");
            builder.AddComponentParameter(224, "Visible", _isSequenceTreeDialogVisible);
            // Two-way binding: when the dialog closes itself, for example through an overlay
            // action, the field is updated so the next render does not reopen it.
            builder.AddComponentParameter(225, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => { _isSequenceTreeDialogVisible = visible; }));
            builder.AddAttribute(226, "ChildContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<DialogTemplates>(227);
                dialogBuilder.AddAttribute(228, "Header", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenElement(229, "div");
                    headerBuilder.AddAttribute(230, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
                    headerBuilder.AddMarkupContent(231, "<div class=\"min-w-0\"><h2 class=\"am-dialog-title am-settings-dialog__title mb-0\">Sequence Tree</h2></div>");
                    headerBuilder.OpenElement(232, "button");
                    headerBuilder.AddAttribute(233, "type", "button");
                    headerBuilder.AddAttribute(234, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
                    headerBuilder.AddAttribute(235, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _isSequenceTreeDialogVisible = false; }));
                    headerBuilder.AddMarkupContent(236, "Close");
                    headerBuilder.CloseElement();
                    headerBuilder.CloseElement();
                }));
                dialogBuilder.AddAttribute(237, "Content", (RenderFragment)(contentBuilder =>
                {
                    // The dialog content mirrors the inline tree states (loading, tree, empty),
                    // using early returns instead of an else chain.
                    if (_isLoadingSequenceTree)
                    {
                        contentBuilder.AddMarkupContent(238, "<div class=\"rounded-xl border border-slate-200 bg-slate-50/80 py-6 text-center text-sm text-slate-500 dark:border-slate-700 dark:bg-slate-900/60 dark:text-slate-400\">Loading sequence tree...</div>");
                        return;
                    }

                    if (_sequenceTree != null)
                    {
                        contentBuilder.OpenComponent<SequenceTreeView>(239);
                        contentBuilder.AddComponentParameter(240, "Tree", _sequenceTree);
                        contentBuilder.CloseComponent();
                        return;
                    }

                    contentBuilder.AddMarkupContent(241, "<div class=\"rounded-xl border border-dashed border-slate-300 bg-slate-50/80 py-6 text-center text-sm text-slate-500 dark:border-slate-700 dark:bg-slate-900/60 dark:text-slate-400\">No sequence tree available</div>");
                }));
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // The style block is added last, after the dialog component, inside the same render
            // tree.
            builder.AddMarkupContent(243, SequenceControlStyles);
        }

        /// <summary>
        /// Runs on every parameter update. First, on a client change, it swaps per-client state.
        /// Then it merges incoming parameters, possibly starts a stored-snapshot load, and finally
        /// reconciles the stopped marker against the running flag and the displayed name.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (_lastClientLicenseId != ClientLicenseId)
            {
                if (_lastClientLicenseId != Guid.Empty)
                {
                    // The outgoing client's fields must be cached before
                    // RestoreClientSequenceState overwrites them; reversing the order would store
                    // the incoming client's state under the old id.
                    CacheCurrentClientSequenceState(_lastClientLicenseId);
                }

                _lastClientLicenseId = ClientLicenseId;
                RestoreClientSequenceState(ClientLicenseId);
                // Status messages, the warning expansion and the live-files flag belong to the
                // previous client and are cleared instead of restored.
                _sequenceStatusMessage = null;
                _sequenceStatusIsError = false;
                _showRestartWarningDetails = false;
                _hasLiveSequenceFiles = false;
                // Cancels the previous client's loop and starts a new one bound to the new id.
                // Changing clients therefore never leaves two loops polling at once.
                RestartSequenceTreeAutoRefresh();
                // The flag is consumed after the next render, so the card first paints cached or
                // parameter data before fresh requests go out.
                _pendingAutoHydrate = AutoHydrateOnInit && ClientLicenseId != Guid.Empty;
            }

            // Runs after the restore, so non-empty parameter values take precedence over the
            // cached state for the same client.
            SyncSequenceSnapshotsFromStatus();

            // A stored-snapshot load is wanted when any of the three pieces (file list, sequence
            // name, tree) is missing both locally and from parameters.
            var needsSequenceFilesReload = _sequenceFiles == null && AvailableSequenceFiles == null;
            var needsSelectedSequenceReload = string.IsNullOrWhiteSpace(DisplayedSequenceName) && string.IsNullOrWhiteSpace(SequenceName);
            var needsTreeReload = _sequenceTree == null && SequenceTree == null;
            // Each client gets at most one in-flight or successful stored-snapshot load. The task
            // is started without awaiting, and it re-renders itself through InvokeAsync when it
            // finishes.
            if (ClientLicenseId != Guid.Empty
                && !_dbSnapshotLoadAttemptedClients.Contains(ClientLicenseId)
                && (needsSequenceFilesReload || needsSelectedSequenceReload || needsTreeReload))
            {
                _dbSnapshotLoadAttemptedClients.Add(ClientLicenseId);
                _ = LoadSnapshotFromDbAsync(ClientLicenseId);
            }

            // Stopped-state reconciliation: a running client always clears the marker. So does
            // having no displayed name at all.
            if (IsSequenceRunning == true)
            {
                _showStoppedState = false;
                _stoppedSequenceName = null;
                return;
            }

            if (string.IsNullOrWhiteSpace(DisplayedSequenceName))
            {
                _showStoppedState = false;
                _stoppedSequenceName = null;
                return;
            }

            // The marker is kept only for the sequence that was stopped. For example, after
            // stopping "A" and then seeing "B" displayed, the marker is cleared and the pill shows
            // "Loaded: B".
            if (_showStoppedState && !string.Equals(_stoppedSequenceName, DisplayedSequenceName, StringComparison.Ordinal))
            {
                _showStoppedState = false;
                _stoppedSequenceName = null;
            }
        }

        /// <summary>
        /// Consumes the auto-hydrate request once. The flag is cleared before the fire-and-forget
        /// call starts, so renders triggered while hydration runs do not start it again.
        /// </summary>
        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            if (_pendingAutoHydrate && ClientLicenseId != Guid.Empty)
            {
                _pendingAutoHydrate = false;
                _ = AutoHydrateSequenceDataAsync();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only non-blank or non-null parameter values overwrite the fields, so a parent sending a
        /// partial status never erases what the card already knows. The sequence name prefers
        /// SequenceName and falls back to the tree's own SequenceName.
        /// </summary>
        private void SyncSequenceSnapshotsFromStatus()
        {
            if (!string.IsNullOrWhiteSpace(SequenceName))
            {
                _loadedSequenceNameOverride = SequenceName;
            }
            else if (!string.IsNullOrWhiteSpace(SequenceTree?.SequenceName))
            {
                _loadedSequenceNameOverride = SequenceTree.SequenceName;
            }

            if (!string.IsNullOrWhiteSpace(SequenceFilesFolder))
            {
                _sequenceFolder = SequenceFilesFolder;
            }

            if (!_hasLiveSequenceFiles && _sequenceFiles == null && AvailableSequenceFiles != null)
            {
                _sequenceFiles = MapSequenceFiles(AvailableSequenceFiles);
            }

            if (SequenceTree != null)
            {
                _sequenceTree = SequenceTree;
            }

            // Each merge refreshes the cache entry, so switching away and back restores at least
            // what the parameters last supplied.
            if (ClientLicenseId != Guid.Empty)
            {
                CacheCurrentClientSequenceState(ClientLicenseId);
            }
        }

        /// <summary>
        /// Reads the stored sequence snapshot for a client and merges it with the same rules as the
        /// parameter merge. Any exception is swallowed and simply re-enables a later attempt.
        /// </summary>
        private async Task LoadSnapshotFromDbAsync(Guid clientId)
        {
            try
            {
                var snapshot = await RemoteCommandService.GetClientSequenceSnapshotAsync(clientId);
                // A null snapshot removes the client from the attempted set, so the next
                // OnParametersSet may try again.
                if (snapshot is null)
                {
                    _dbSnapshotLoadAttemptedClients.Remove(clientId);
                    return;
                }

                // Computed from the snapshot before merging. If nothing in it is usable, the
                // client id is released at the end so a later parameter set can retry the load.
                var hasAnySequenceSnapshot =
                    !string.IsNullOrWhiteSpace(snapshot.SequenceName)
                    || !string.IsNullOrWhiteSpace(snapshot.SequenceTree?.SequenceName)
                    || !string.IsNullOrWhiteSpace(snapshot.SequenceFilesFolder)
                    || snapshot.AvailableSequenceFiles?.Any() == true
                    || snapshot.SequenceTree != null;

                // The name is taken from the snapshot's SequenceName, falling back to the snapshot
                // tree's SequenceName, with the same precedence the parameter merge uses.
                if (!string.IsNullOrWhiteSpace(snapshot.SequenceName))
                {
                    _loadedSequenceNameOverride = snapshot.SequenceName;
                }
                else if (!string.IsNullOrWhiteSpace(snapshot.SequenceTree?.SequenceName))
                {
                    _loadedSequenceNameOverride = snapshot.SequenceTree.SequenceName;
                }

                if (!string.IsNullOrWhiteSpace(snapshot.SequenceFilesFolder))
                {
                    _sequenceFolder = snapshot.SequenceFilesFolder;
                }

                // Like the parameter path, a stored file list only fills an empty list and never
                // replaces a live one from the client.
                if (!_hasLiveSequenceFiles && _sequenceFiles == null && snapshot.AvailableSequenceFiles != null)
                {
                    _sequenceFiles = MapSequenceFiles(snapshot.AvailableSequenceFiles);
                }

                if (snapshot.SequenceTree != null)
                {
                    _sequenceTree = snapshot.SequenceTree;
                }

                // The fields above are assigned first. Caching, notifying the parent and
                // re-rendering happen only when the snapshot's client is still the current
                // ClientLicenseId. InvokeAsync is used because this method is not awaited by the
                // caller.
                if (snapshot.ClientLicenseId == ClientLicenseId)
                {
                    CacheCurrentClientSequenceState(clientId);
                    await NotifySequenceSnapshotChangedAsync();
                    await InvokeAsync(StateHasChanged);
                }

                if (!hasAnySequenceSnapshot)
                {
                    _dbSnapshotLoadAttemptedClients.Remove(clientId);
                }
            }
            catch
            {
                // Any failure, whether from the service call or the parent callback, frees the id
                // for a retry on the next parameter set.
                _dbSnapshotLoadAttemptedClients.Remove(clientId);
            }
        }

        /// <summary>
        /// Sends the card's current view to the parent as a ClientStatusDto: the displayed name,
        /// folder, files converted back to DTOs, tree and running flag. It does nothing when the
        /// parent supplied no callback.
        /// </summary>
        private async Task NotifySequenceSnapshotChangedAsync()
        {
            if (!OnSequenceSnapshotChanged.HasDelegate)
            {
                return;
            }

            await OnSequenceSnapshotChanged.InvokeAsync(new ClientStatusDto
            {
                ClientLicenseId = ClientLicenseId,
                SequenceName = DisplayedSequenceName,
                SequenceFilesFolder = _sequenceFolder,
                AvailableSequenceFiles = MapSequenceFileEntries(_sequenceFiles),
                SequenceTree = _sequenceTree,
                IsSequenceRunning = IsSequenceRunning
            });
        }

        /// <summary>
        /// Converts DTOs to view items and fills blank names. With FullPath "/seq/deep/night.json"
        /// and both names blank, FileName and RelativePath both become "night.json". A blank
        /// RelativePath with FileName "a.json" becomes "a.json". The result is ordered newest first
        /// by LastModified.
        /// </summary>
        private static List<SequenceFileInfo> MapSequenceFiles(IEnumerable<SequenceFileEntryDto> files)
        {
            return files.Select(file => new SequenceFileInfo
            {
                FullPath = file.FullPath,
                FileName = !string.IsNullOrWhiteSpace(file.FileName)
                    ? file.FileName
                    : !string.IsNullOrWhiteSpace(file.FullPath)
                        ? Path.GetFileName(file.FullPath)
                        : string.Empty,
                RelativePath = !string.IsNullOrWhiteSpace(file.RelativePath)
                    ? file.RelativePath
                    : !string.IsNullOrWhiteSpace(file.FileName)
                        ? file.FileName
                        : !string.IsNullOrWhiteSpace(file.FullPath)
                            ? Path.GetFileName(file.FullPath)
                            : string.Empty,
                LastModified = file.LastModified
            })
            .OrderByDescending(x => x.LastModified)
            .ToList();
        }

        /// <summary>
        /// The inverse mapping used for parent notifications. A null input yields null, so "no
        /// snapshot" stays distinct from an empty list.
        /// </summary>
        private static List<SequenceFileEntryDto>? MapSequenceFileEntries(IEnumerable<SequenceFileInfo>? files)
        {
            if (files is null)
            {
                return null;
            }

            return files.Select(file => new SequenceFileEntryDto
            {
                FullPath = file.FullPath,
                FileName = file.FileName,
                RelativePath = file.RelativePath,
                LastModified = file.LastModified
            }).ToList();
        }

        /// <summary>
        /// Overwrites any earlier entry for the client. Files are copied into new SequenceFileInfo
        /// objects, while the tree is stored by reference.
        /// </summary>
        private void CacheCurrentClientSequenceState(Guid clientId)
        {
            _sequenceSnapshotCache[clientId] = new SequenceSnapshotState
            {
                SequenceFolder = _sequenceFolder,
                SequenceFiles = CloneSequenceFiles(_sequenceFiles),
                SequenceTree = _sequenceTree,
                SelectedSequenceFilePath = _selectedSequenceFilePath,
                LoadedSequenceNameOverride = _loadedSequenceNameOverride,
                ShowStoppedState = _showStoppedState,
                StoppedSequenceName = _stoppedSequenceName
            };
        }

        /// <summary>
        /// Returns whether a cache entry existed. Without an entry, every per-client field is reset
        /// to empty. With one, all fields are restored except the file list, which stays null so
        /// the parameter merge, stored snapshot or a live refresh fills it.
        /// </summary>
        private bool RestoreClientSequenceState(Guid clientId)
        {
            if (!_sequenceSnapshotCache.TryGetValue(clientId, out var state))
            {
                _sequenceFolder = null;
                _sequenceFiles = null;
                _sequenceTree = null;
                _selectedSequenceFilePath = null;
                _loadedSequenceNameOverride = null;
                _showStoppedState = false;
                _stoppedSequenceName = null;
                return false;
            }

            _sequenceFolder = state.SequenceFolder;
            _sequenceFiles = null;
            _sequenceTree = state.SequenceTree;
            _selectedSequenceFilePath = state.SelectedSequenceFilePath;
            _loadedSequenceNameOverride = state.LoadedSequenceNameOverride;
            _showStoppedState = state.ShowStoppedState;
            _stoppedSequenceName = state.StoppedSequenceName;
            return true;
        }

        /// <summary>
        /// Produces new SequenceFileInfo instances with the same four values, so the cache and the
        /// live list never share item objects. A null source yields null.
        /// </summary>
        private static List<SequenceFileInfo>? CloneSequenceFiles(List<SequenceFileInfo>? source)
        {
            if (source is null)
            {
                return null;
            }

            return source.Select(file => new SequenceFileInfo
            {
                FullPath = file.FullPath,
                FileName = file.FileName,
                RelativePath = file.RelativePath,
                LastModified = file.LastModified
            }).ToList();
        }

        /// <summary>
        /// Shows the dialog and, when no tree is known and none is loading, starts a user-initiated
        /// fetch without awaiting it. The dialog then shows "Loading sequence tree..." until the
        /// poll ends.
        /// </summary>
        private void OpenSequenceTreeDialog()
        {
            _isSequenceTreeDialogVisible = true;

            if (_sequenceTree is null && !_isLoadingSequenceTree)
            {
                _ = RefreshSequenceTreeInternal(userInitiated: true);
            }
        }

        /// <summary>
        /// Cancels and disposes the previous loop's token source before creating a new one. With no
        /// client, no loop runs and the field is left null.
        /// </summary>
        private void RestartSequenceTreeAutoRefresh()
        {
            _sequenceTreeAutoRefreshCts?.Cancel();
            _sequenceTreeAutoRefreshCts?.Dispose();

            if (ClientLicenseId == Guid.Empty)
            {
                _sequenceTreeAutoRefreshCts = null;
                return;
            }

            var cts = new CancellationTokenSource();
            _sequenceTreeAutoRefreshCts = cts;
            // The loop captures the local cts and the current client id. It keeps its own token
            // even after the field is replaced, and it skips refreshes once ClientLicenseId no
            // longer matches.
            _ = Task.Run(async () => await AutoRefreshSequenceTreeLoopAsync(ClientLicenseId, cts.Token));
        }

        /// <summary>
        /// The first automatic refresh comes 20 seconds after start. After that, each refresh is
        /// followed by a 30-second wait, so the period is 30 s plus the poll time of up to about 10
        /// s.
        /// </summary>
        private async Task AutoRefreshSequenceTreeLoopAsync(Guid clientId, CancellationToken token)
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(20), token);

                while (!token.IsCancellationRequested)
                {
                    // A refresh is skipped when the card has moved to another client or when a
                    // user or hydration refresh is already running. The loop still sleeps and
                    // tries again.
                    if (ClientLicenseId == clientId && !_isRefreshingSequenceTree)
                    {
                        await RefreshSequenceTreeInternal(userInitiated: false);
                    }

                    await Task.Delay(TimeSpan.FromSeconds(30), token);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Sends a GetSequenceFiles command that expires after 2 minutes and returns once it has
        /// been sent. Polling runs detached, and _isLoadingSequenceFiles stays true until the poll
        /// ends. If the send returns null, the error is shown at once.
        /// </summary>
        private async Task RefreshSequenceFiles()
        {
            _isLoadingSequenceFiles = true;
            _sequenceStatusMessage = "Requesting sequence files...";
            _sequenceStatusIsError = false;
            StateHasChanged();

            var commandDto = new CreateRemoteCommandDto
            {
                ClientLicenseId = ClientLicenseId,
                CommandType = RemoteCommandType.GetSequenceFiles,
                ExpiresInMinutes = 2
            };

            var command = await RemoteCommandService.SendCommandAsync(commandDto);
            if (command != null)
            {
                _ = PollForSequenceFilesResult(command.Id);
            }
            else
            {
                _isLoadingSequenceFiles = false;
                _sequenceStatusMessage = "Failed to send command";
                _sequenceStatusIsError = true;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Requests files first, then the tree. RefreshSequenceFiles returns as soon as its command
        /// is sent, so the tree request starts while the file poll is still running. Each step is
        /// skipped when its own refresh is already in progress.
        /// </summary>
        private async Task AutoHydrateSequenceDataAsync()
        {
            if (ClientLicenseId == Guid.Empty)
            {
                return;
            }

            if (!_isLoadingSequenceFiles)
            {
                await RefreshSequenceFiles();
            }

            if (!_isRefreshingSequenceTree)
            {
                await RefreshSequenceTreeInternal(userInitiated: false);
            }
        }

        /// <summary>
        /// Polls every 500 ms, up to 20 times (about 10 seconds), looking for the command in the
        /// client's 50 most recent history entries. A command that is not found or still pending
        /// just continues the loop.
        /// </summary>
        private async Task PollForSequenceFilesResult(Guid commandId)
        {
            for (int i = 0; i < 20; i++)
            {
                await Task.Delay(500);
                var history = await RemoteCommandService.GetCommandHistoryAsync(ClientLicenseId, 50);
                var cmd = history?.FirstOrDefault(c => c.Id == commandId);
                if (cmd?.Status == RemoteCommandStatus.Acknowledged)
                {
                    // Only a result starting with '{' is parsed. Any other acknowledged result,
                    // including an empty one, just ends loading and leaves the current list
                    // untouched.
                    if (!string.IsNullOrEmpty(cmd.ResultMessage) && cmd.ResultMessage.TrimStart().StartsWith("{"))
                    {
                        try
                        {
                            using var doc = System.Text.Json.JsonDocument.Parse(cmd.ResultMessage);
                            var root = doc.RootElement;

                            if (root.TryGetProperty("SequenceFolder", out var folderProp))
                            {
                                _sequenceFolder = folderProp.GetString();
                            }

                            // The Files array must hold objects with FullPath, FileName,
                            // RelativePath and LastModified. GetProperty throws when one is
                            // missing, which lands in the catch as "Failed to parse file list". By
                            // then SequenceFolder may already have been updated.
                            if (root.TryGetProperty("Files", out var filesProp))
                            {
                                var files = new List<SequenceFileEntryDto>();
                                foreach (var file in filesProp.EnumerateArray())
                                {
                                    files.Add(new SequenceFileEntryDto
                                    {
                                        FullPath = file.GetProperty("FullPath").GetString() ?? "",
                                        FileName = file.GetProperty("FileName").GetString() ?? "",
                                        RelativePath = file.GetProperty("RelativePath").GetString() ?? "",
                                        LastModified = file.GetProperty("LastModified").GetDateTime()
                                    });
                                }
                                // Marks the list as live, so later parameter or stored-snapshot
                                // merges cannot fill over it for this client.
                                _sequenceFiles = MapSequenceFiles(files);
                                _hasLiveSequenceFiles = true;
                            }

                            // The cache is updated only after a successful parse, so a failed
                            // parse keeps the previous cache entry.
                            CacheCurrentClientSequenceState(ClientLicenseId);
                            _sequenceStatusMessage = null;
                            _sequenceStatusIsError = false;
                        }
                        catch
                        {
                            _sequenceStatusMessage = "Failed to parse file list";
                            _sequenceStatusIsError = true;
                        }
                    }
                    _isLoadingSequenceFiles = false;
                    StateHasChanged();
                    return;
                }
                // A Failed command shows the client's result message when one exists, otherwise
                // "Command failed".
                if (cmd?.Status == RemoteCommandStatus.Failed)
                {
                    _sequenceStatusMessage = cmd.ResultMessage ?? "Command failed";
                    _sequenceStatusIsError = true;
                    _isLoadingSequenceFiles = false;
                    StateHasChanged();
                    return;
                }
            }
            // Reached after 20 polls with no Acknowledged or Failed status. The command itself is
            // not cancelled; only the wait ends.
            _sequenceStatusMessage = "Timeout waiting for response";
            _sequenceStatusIsError = true;
            _isLoadingSequenceFiles = false;
            StateHasChanged();
        }

        /// <summary>
        /// Sends a LoadSequence command whose Parameters are JSON of the form
        /// {"FilePath":"&lt;selected FullPath&gt;"}, expiring after 2 minutes. The pill switches to
        /// Loading until PollForLoadSequenceResult sees Acknowledged, Failed or a timeout.
        /// </summary>
        private async Task LoadSelectedSequence()
        {
            if (string.IsNullOrEmpty(_selectedSequenceFilePath))
            {
                return;
            }

            _isLoadingSelectedSequence = true;
            _sequenceStatusMessage = "Loading sequence...";
            _sequenceStatusIsError = false;
            StateHasChanged();

            var commandDto = new CreateRemoteCommandDto
            {
                ClientLicenseId = ClientLicenseId,
                CommandType = RemoteCommandType.LoadSequence,
                Parameters = System.Text.Json.JsonSerializer.Serialize(new { FilePath = _selectedSequenceFilePath }),
                ExpiresInMinutes = 2
            };

            var command = await RemoteCommandService.SendCommandAsync(commandDto);
            if (command != null)
            {
                _sequenceStatusMessage = null;
                _sequenceStatusIsError = false;
                // The poll runs detached, so this handler returns right away.
                // _isLoadingSelectedSequence keeps the Load button disabled until the poll clears
                // it.
                _ = PollForLoadSequenceResult(command.Id);
            }
            else
            {
                _isLoadingSelectedSequence = false;
                _sequenceStatusMessage = "Failed to send load command";
                _sequenceStatusIsError = true;
                // A failed send leaves the loaded name unchanged and reports the error both in the
                // inline status and as a 5-second toast.
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Error, "Failed to send Load Sequence command", "Error", 5000);
            }
            StateHasChanged();
        }

        /// <summary>
        /// Uses the same 20 × 500 ms polling over the 50 most recent history entries as the file
        /// poll. Only the command status is checked; the result message is read only on failure.
        /// </summary>
        private async Task PollForLoadSequenceResult(Guid commandId)
        {
            for (int i = 0; i < 20; i++)
            {
                await Task.Delay(500);
                var history = await RemoteCommandService.GetCommandHistoryAsync(ClientLicenseId, 50);
                var cmd = history?.FirstOrDefault(c => c.Id == commandId);
                if (cmd?.Status == RemoteCommandStatus.Acknowledged)
                {
                    // The loaded name becomes the selected file's display path. For example,
                    // picking a file with RelativePath "deep/night.json" shows "Loaded:
                    // deep/night.json" until a SequenceName parameter takes precedence.
                    _loadedSequenceNameOverride = GetSelectedSequenceDisplayName();
                    _showStoppedState = false;
                    _stoppedSequenceName = null;
                    _isLoadingSelectedSequence = false;
                    _sequenceStatusMessage = "Sequence loaded";
                    _sequenceStatusIsError = false;
                    // The cache is refreshed and the parent notified before the toast, so the
                    // parent sees the new name in the same step.
                    CacheCurrentClientSequenceState(ClientLicenseId);
                    await NotifySequenceSnapshotChangedAsync();
                    NotificationService.ShowToast(Shared.Model.Common.EToastType.Success, "Sequence loaded", "Success", 5000);
                    StateHasChanged();
                    return;
                }
                if (cmd?.Status == RemoteCommandStatus.Failed)
                {
                    _isLoadingSelectedSequence = false;
                    _sequenceStatusMessage = cmd.ResultMessage ?? "Failed to load sequence";
                    _sequenceStatusIsError = true;
                    NotificationService.ShowToast(Shared.Model.Common.EToastType.Error, "Failed to load sequence", "Error", 5000);
                    StateHasChanged();
                    return;
                }
            }
            // Timeout clears the loading state without changing the loaded name. The pill returns
            // to the previous state.
            _isLoadingSelectedSequence = false;
            _sequenceStatusMessage = "Timeout waiting for load result";
            _sequenceStatusIsError = true;
            StateHasChanged();
        }

        /// <summary>
        /// Returns null when nothing is selected, no list exists, or the stored path is no longer
        /// in the list. Otherwise it returns the file's DisplayPath, which always contains text.
        /// </summary>
        private string? GetSelectedSequenceDisplayName()
        {
            if (string.IsNullOrWhiteSpace(_selectedSequenceFilePath) || _sequenceFiles == null)
            {
                return null;
            }

            var selected = _sequenceFiles.FirstOrDefault(x => x.FullPath == _selectedSequenceFilePath);
            return selected?.DisplayPath ?? selected?.FileName;
        }

        /// <summary>
        /// Same exact FullPath match as GetSelectedSequenceDisplayName, but it returns the whole
        /// item for the path footer.
        /// </summary>
        private SequenceFileInfo? GetSelectedSequenceFile()
        {
            if (string.IsNullOrWhiteSpace(_selectedSequenceFilePath) || _sequenceFiles == null)
            {
                return null;
            }

            return _sequenceFiles.FirstOrDefault(x => x.FullPath == _selectedSequenceFilePath);
        }

        /// <summary>
        /// The refresh button's handler. Being user-initiated, it shows the spinner and sends the
        /// command without the automatic-refresh note.
        /// </summary>
        private Task RefreshSequenceTree() => RefreshSequenceTreeInternal(userInitiated: true);

        /// <summary>
        /// Sends GetSequenceTree and, unlike the file refresh, awaits the whole poll.
        /// _isRefreshingSequenceTree therefore stays set for the full round trip and blocks
        /// overlapping refreshes from any caller.
        /// </summary>
        private async Task RefreshSequenceTreeInternal(bool userInitiated)
        {
            if (_isRefreshingSequenceTree || ClientLicenseId == Guid.Empty)
            {
                return;
            }

            _isRefreshingSequenceTree = true;
            // Only user requests show the loading spinner. Background and hydration refreshes swap
            // the tree in without flashing a placeholder.
            if (userInitiated)
            {
                _isLoadingSequenceTree = true;
                StateHasChanged();
            }

            var commandDto = new CreateRemoteCommandDto
            {
                ClientLicenseId = ClientLicenseId,
                CommandType = RemoteCommandType.GetSequenceTree,
                ExpiresInMinutes = 2,
                Note = userInitiated ? null : "auto-sequence-tree-refresh"
            };

            var command = await RemoteCommandService.SendCommandAsync(commandDto);
            if (command != null)
            {
                await PollForSequenceTreeResult(command.Id, userInitiated);
            }
            else
            {
                // When the send fails, both flags are reset so a later refresh can run. No error
                // message is shown for tree requests.
                if (userInitiated)
                {
                    _isLoadingSequenceTree = false;
                    StateHasChanged();
                }
                _isRefreshingSequenceTree = false;
            }
        }

        /// <summary>
        /// An acknowledged non-empty result is deserialized case-insensitively into a
        /// SequenceTreeDto. An empty result leaves the tree unchanged, and a result that does not
        /// parse sets it to null, which shows "No sequence tree available".
        /// </summary>
        private async Task PollForSequenceTreeResult(Guid commandId, bool userInitiated)
        {
            for (int i = 0; i < 20; i++)
            {
                await Task.Delay(500);
                var history = await RemoteCommandService.GetCommandHistoryAsync(ClientLicenseId, 50);
                var cmd = history?.FirstOrDefault(c => c.Id == commandId);
                if (cmd?.Status == RemoteCommandStatus.Acknowledged)
                {
                    if (!string.IsNullOrEmpty(cmd.ResultMessage))
                    {
                        try
                        {
                            _sequenceTree = System.Text.Json.JsonSerializer.Deserialize<SequenceTreeDto>(cmd.ResultMessage,
                                new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                            // The cache and parent are updated only after a successful
                            // deserialize; the catch skips both.
                            CacheCurrentClientSequenceState(ClientLicenseId);
                            await NotifySequenceSnapshotChangedAsync();
                        }
                        catch { _sequenceTree = null; }
                    }

                    // Both flags are cleared before the re-render so the refresh button reappears
                    // and the next refresh is allowed.
                    _isLoadingSequenceTree = false;
                    _isRefreshingSequenceTree = false;
                    if (userInitiated)
                    {
                        StateHasChanged();
                    }
                    else
                    {
                        // Background calls come from the Task.Run loop, outside the renderer's
                        // dispatcher, so the re-render is marshalled through InvokeAsync.
                        // User-initiated calls come from event handlers and call StateHasChanged
                        // directly.
                        await InvokeAsync(StateHasChanged);
                    }
                    return;
                }
                if (cmd?.Status == RemoteCommandStatus.Failed)
                {
                    // A Failed tree command keeps the old tree and shows no message; it only
                    // clears the flags.
                    _isLoadingSequenceTree = false;
                    _isRefreshingSequenceTree = false;
                    if (userInitiated)
                    {
                        StateHasChanged();
                    }
                    else
                    {
                        await InvokeAsync(StateHasChanged);
                    }
                    return;
                }
            }

            // After 20 polls without a result, the flags are cleared so the next refresh, manual
            // or automatic, is not blocked forever.
            _isLoadingSequenceTree = false;
            _isRefreshingSequenceTree = false;
            if (userInitiated)
            {
                StateHasChanged();
            }
            else
            {
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Stops the background loop. Polls already in flight are not tied to this token and run to
        /// their own end.
        /// </summary>
        public void Dispose()
        {
            _sequenceTreeAutoRefreshCts?.Cancel();
            _sequenceTreeAutoRefreshCts?.Dispose();
        }

        /// <summary>
        /// The HasLoadedSequence check repeats the button's disabled rule, so the handler stays
        /// guarded even if it is invoked while the button is enabled by stale render state. Success
        /// means only that the service returned a command, not that the client executed it.
        /// </summary>
        private async Task StartSequence()
        {
            if (!HasLoadedSequence)
            {
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Warning, "Load a sequence first before starting it.", "No Sequence Loaded", 5000);
                return;
            }

            if (await SendSequenceCommandAsync(RemoteCommandType.StartSequence))
            {
                // Starting clears any stopped marker at once instead of waiting for
                // IsSequenceRunning to arrive from the parent.
                _showStoppedState = false;
                _stoppedSequenceName = null;
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Success, "Start Sequence command sent", "Command Sent", 5000);
            }
            else
            {
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Error, "Failed to send Start Sequence command", "Error", 5000);
            }
        }

        private async Task RestartSequence()
        {
            if (!HasLoadedSequence)
            {
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Warning, "Load a sequence first before restarting it.", "No Sequence Loaded", 5000);
                return;
            }

            if (await SendSequenceCommandAsync(RemoteCommandType.RestartSequence))
            {
                _showStoppedState = false;
                _stoppedSequenceName = null;
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Success, "Restart Sequence command sent", "Command Sent", 5000);
            }
            else
            {
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Error, "Failed to send Restart Sequence command", "Error", 5000);
            }
        }

        /// <summary>
        /// Stop is always allowed. A successful send marks the currently displayed name as stopped,
        /// and OnParametersSet keeps that marker only while the same name stays displayed and the
        /// client is not running.
        /// </summary>
        private async Task StopSequence()
        {
            if (await SendSequenceCommandAsync(RemoteCommandType.StopSequence))
            {
                _showStoppedState = true;
                _stoppedSequenceName = DisplayedSequenceName;
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Success, "Stop Sequence command sent", "Command Sent", 5000);
            }
            else
            {
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Error, "Failed to send Stop Sequence command", "Error", 5000);
            }
        }

        /// <summary>
        /// Sends the command behind the "Skip AM" button. Only the send result is reported; no
        /// stopped or running state changes here.
        /// </summary>
        private async Task StopAmScheduler()
        {
            if (await SendSequenceCommandAsync(RemoteCommandType.StopAstroManagerShutdown))
            {
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Success, "Skip AM scheduler command sent", "Command Sent", 5000);
            }
            else
            {
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Error, "Failed to send skip AM scheduler command", "Error", 5000);
            }
        }

        /// <summary>
        /// Shared by the four action buttons. It sends a command with no parameters and no expiry,
        /// and it never polls for the result. It returns true exactly when the service returned a
        /// command.
        /// </summary>
        private async Task<bool> SendSequenceCommandAsync(RemoteCommandType commandType)
        {
            var commandDto = new CreateRemoteCommandDto { ClientLicenseId = ClientLicenseId, CommandType = commandType };
            var command = await RemoteCommandService.SendCommandAsync(commandDto);
            return command != null;
        }

        private void ToggleRestartWarningDetails()
        {
            _showRestartWarningDetails = !_showRestartWarningDetails;
        }

        private string GetRestartWarningToggleClass()
        {
            return _showRestartWarningDetails
                ? "am-rc-sequence-control__warning-toggle am-rc-sequence-control__warning-toggle--active"
                : "am-rc-sequence-control__warning-toggle";
        }

        /// <summary>
        /// When the helper finds no AM scheduler node, the text says "finished". Otherwise it
        /// inserts the node's Status enum name in lower case, so a status named Completed would
        /// read "already completed".
        /// </summary>
        private string GetRestartWarningMessage()
        {
            if (!SequenceControlHelper.TryGetAstroManagerSchedulerNode(_sequenceTree, out var node) || node is null)
            {
                return "The AstroManager Scheduler item is already finished in this loaded sequence. Use Restart if you want AM to run again.";
            }

            return $"The AstroManager Scheduler item is already {node.Status.ToString().ToLowerInvariant()} in this loaded sequence. Use Restart if you want AM to run again.";
        }

        /// <summary>
        /// Maps a tone name to Tailwind border, background and text colours. An unknown tone falls
        /// back to slate, and the disabled flag replaces the tone's colours entirely.
        /// </summary>
        private string GetActionButtonClass(string tone, bool disable = false)
        {
            return tone switch
            {
                "emerald" => GetMobileActionButtonClass("border-emerald-400/35 bg-emerald-500/10 text-emerald-100", disable),
                "sky" => GetMobileActionButtonClass("border-sky-400/35 bg-sky-500/10 text-sky-100", disable),
                "amber" => GetMobileActionButtonClass("border-amber-400/35 bg-amber-500/10 text-amber-100", disable),
                "rose" => GetMobileActionButtonClass("border-rose-400/35 bg-rose-500/10 text-rose-100", disable),
                _ => GetMobileActionButtonClass("border-slate-600 bg-slate-900/80 text-slate-100", disable)
            };
        }

        /// <summary>
        /// A disabled button drops enabledClasses completely and always gets the same muted slate
        /// look with cursor-not-allowed.
        /// </summary>
        private static string GetMobileActionButtonClass(string enabledClasses, bool disable)
        {
            return disable
                ? "sequence-control-mobile-action border border-slate-700/70 bg-slate-900/50 text-slate-500 opacity-60 cursor-not-allowed"
                : $"sequence-control-mobile-action {enabledClasses}";
        }

        /// <summary>
        /// View model for one sequence file in the dropdown. Its three computed names are derived
        /// from the stored fields, and values never need to be null because each defaults to an
        /// empty string.
        /// </summary>
        private class SequenceFileInfo
        {
            public string FullPath { get; set; } = "";
            public string FileName { get; set; } = "";
            public string RelativePath { get; set; } = "";
            public DateTime LastModified { get; set; }

            /// <summary>
            /// Fallback chain: RelativePath, then FileName, then the file name part of FullPath,
            /// then "(Unnamed sequence)". For example, RelativePath "" with FileName "night.json"
            /// gives "night.json".
            /// </summary>
            public string DisplayPath => string.IsNullOrWhiteSpace(RelativePath)
                ? string.IsNullOrWhiteSpace(FileName)
                    ? string.IsNullOrWhiteSpace(FullPath)
                        ? "(Unnamed sequence)"
                        : Path.GetFileName(FullPath)
                    : FileName
                : RelativePath;

            /// <summary>
            /// Used as the dropdown's Text field. The "g" timestamp keeps files with the same name
            /// but different save times distinguishable.
            /// </summary>
            public string DisplayName => $"{DisplayPath} ({LastModified:g})";

            /// <summary>
            /// Shown in the closed dropdown; the full DisplayPath goes into its title tooltip.
            /// </summary>
            public string FileNameOrDisplayPath => string.IsNullOrWhiteSpace(FileName)
                ? DisplayPath
                : FileName;
        }

        /// <summary>
        /// One client's cached view, written by CacheCurrentClientSequenceState and read by
        /// RestoreClientSequenceState. RestoreClientSequenceState does not copy SequenceFiles back
        /// into the live list.
        /// </summary>
        private sealed class SequenceSnapshotState
        {
            public string? SequenceFolder { get; set; }
            public List<SequenceFileInfo>? SequenceFiles { get; set; }
            public SequenceTreeDto? SequenceTree { get; set; }
            public string? SelectedSequenceFilePath { get; set; }
            public string? LoadedSequenceNameOverride { get; set; }
            public bool ShowStoppedState { get; set; }
            public string? StoppedSequenceName { get; set; }
        }
    }
}
