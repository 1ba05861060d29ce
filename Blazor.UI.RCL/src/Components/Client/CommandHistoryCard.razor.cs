/*
 * Renders a client's remote command history as a list of cards, each with a display name, creation
 * time, run time, status badge, action buttons and an expandable result message. A null Commands
 * list shows a loading line and an empty one shows a placeholder. GetVisibleCommands drops
 * commands whose Note matches HiddenAutomaticCommandNotes, and the result is then cut to
 * InitialVisibleCount unless all commands are to be shown. The component keeps no state of its
 * own: the expanded message and the show-all flag come in as parameters, and each click only
 * raises an EventCallback with a command id or the new flag. The parent must handle those
 * callbacks and pass back updated values, or nothing visibly changes.
 */
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Client;
using Shared.Services.Helper;
using Syncfusion.Blazor.Buttons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Components.Client
{
    /// <summary>
    /// Everything shown is read from parameters on each render, so a re-render with new parameter
    /// values fully reflects them.
    /// </summary>
    public class CommandHistoryCard : ApplicationComponentBase
    {
        /// <summary>
        /// Note values that mark commands as automatic. Matching commands are left out of both the
        /// list and the count on the show-all button, and the match is exact apart from letter
        /// case.
        /// </summary>
        private static readonly string[] HiddenAutomaticCommandNotes = new[] { "auto-sequence-tree-refresh" };
        [Inject] private IStringLocalizer<AppRes>? localizer { get; set; }

        /// <summary>
        /// Null means not yet loaded and renders "Loading..."; an empty list renders the "No
        /// commands sent yet" placeholder instead.
        /// </summary>
        [Parameter] public List<RemoteCommandDto>? Commands { get; set; }
        /// <summary>
        /// When false, at most InitialVisibleCount commands are listed. The component never flips
        /// this value itself; it only asks the parent through OnShowAllChanged.
        /// </summary>
        [Parameter] public bool ShowAllCommands { get; set; }
        /// <summary>
        /// Id of the one command whose result message is shown in full. Null, or an id that is not
        /// in the list, leaves every message clipped to one line.
        /// </summary>
        [Parameter] public Guid? ExpandedCommandId { get; set; }
        [Parameter] public EventCallback<Guid> OnCancelCommand { get; set; }
        [Parameter] public EventCallback<Guid> OnDeleteCommand { get; set; }
        [Parameter] public EventCallback<Guid> OnDeleteCommandAndBelow { get; set; }
        /// <summary>
        /// Raised with a command id when its result message is clicked; the parent decides whether
        /// to set or clear ExpandedCommandId.
        /// </summary>
        [Parameter] public EventCallback<Guid> OnToggleCommandExpand { get; set; }
        [Parameter] public EventCallback<bool> OnShowAllChanged { get; set; }
        /// <summary>
        /// Time zone passed to TimezoneHelper when each command's CreatedAt is formatted.
        /// </summary>
        [Parameter] public string ObservatoryTimezone { get; set; }
        /// <summary>
        /// With the default of 20 and 25 visible commands, 20 cards render plus a "Show all 25
        /// commands" button. A value of zero or less lists no cards while collapsed, because Take
        /// then returns nothing, but the show-all button still appears.
        /// </summary>
        [Parameter] public int InitialVisibleCount { get; set; } = 20;
        /// <summary>
        /// Adds full-height classes to the root and lets the list scroll vertically inside it, so
        /// the card fills a sized parent instead of growing with its content.
        /// </summary>
        [Parameter] public bool UseAvailableHeight { get; set; }

        /// <summary>
        /// Each sequence number passed to the builder identifies a source position, not an item, so
        /// every loop iteration reuses the same numbers and diffing matches cards by their order.
        /// Keep these numbers as fixed literals when editing, because computed or reshuffled values
        /// defeat the diff.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // On devices with hover and a fine pointer, the action group sits absolutely over the
            // status badge and stays hidden until the card is hovered or focused, when the badge
            // fades out. On touch devices both stay visible in normal flow. Below 360px wide, the
            // header collapses to a single column.
            __builder.AddMarkupContent(0, "<style>\n    .command-history-card {\n        width: 100%;\n        min-width: 0;\n    }\n\n    .command-history-card__list {\n        width: 100%;\n        min-width: 0;\n        overflow-x: hidden;\n    }\n\n    .command-history-card__item {\n        width: 100%;\n        min-width: 0;\n        border-radius: 1rem;\n        border: 1px solid rgba(226, 232, 240, 0.9);\n        background: linear-gradient(180deg, rgba(255, 255, 255, 0.95), rgba(248, 250, 252, 0.92));\n        padding: 0.55rem 0.65rem;\n    }\n\n    .dark .command-history-card__item,\n    .e-dark .command-history-card__item {\n        border-color: rgba(51, 65, 85, 0.88);\n        background: linear-gradient(180deg, rgba(15, 23, 42, 0.92), rgba(2, 6, 23, 0.88));\n    }\n\n    .command-history-card__header {\n        display: grid;\n        grid-template-columns: minmax(0, 1fr) auto;\n        gap: 0.45rem 0.65rem;\n        align-items: start;\n    }\n\n    .command-history-card__meta {\n        display: flex;\n        flex-wrap: wrap;\n        align-items: center;\n        gap: 0.3rem 0.5rem;\n        margin-top: 0.18rem;\n        color: rgb(100 116 139);\n        font-size: 0.64rem;\n    }\n\n    .dark .command-history-card__meta,\n    .e-dark .command-history-card__meta {\n        color: rgb(148 163 184);\n    }\n\n    .command-history-card__right {\n        display: flex;\n        flex-direction: column;\n        align-items: flex-end;\n        gap: 0.28rem;\n        min-width: 0;\n        min-height: 1.55rem;\n        position: relative;\n    }\n\n    .command-history-card__status {\n        transition: opacity 150ms ease;\n    }\n\n    .command-history-card__action-group {\n        display: inline-flex;\n        align-items: center;\n        gap: 0.25rem;\n    }\n\n    @media (hover: hover) and (pointer: fine) {\n        .command-history-card__action-group {\n            position: absolute;\n            top: 0;\n            right: 0;\n            opacity: 0;\n            visibility: hidden;\n            pointer-events: none;\n            transform: translateY(-0.1rem);\n            transition: opacity 150ms ease, transform 150ms ease, visibility 150ms ease;\n        }\n\n        .group:hover .command-history-card__action-group,\n        .group:focus-within .command-history-card__action-group {\n            opacity: 1;\n            visibility: visible;\n            pointer-events: auto;\n            transform: translateY(0);\n        }\n\n        .group:hover .command-history-card__status,\n        .group:focus-within .command-history-card__status {\n            opacity: 0;\n        }\n    }\n\n    .command-history-card__action-btn,\n    .command-history-card__action-btn.e-btn {\n        min-width: 1.55rem !important;\n        width: 1.55rem;\n        height: 1.55rem;\n        padding: 0 !important;\n    }\n\n    .command-history-card__action-btn--wide,\n    .command-history-card__action-btn--wide.e-btn {\n        min-width: auto !important;\n        width: auto;\n        padding: 0 0.35rem !important;\n    }\n\n    .command-history-card__action-btn .e-btn-icon,\n    .command-history-card__action-btn .e-icons {\n        font-size: 0.7rem !important;\n    }\n\n    @media (max-width: 360px) {\n        .command-history-card__header {\n            grid-template-columns: 1fr;\n        }\n\n        .command-history-card__right {\n            align-items: flex-start;\n        }\n    }\n</style>\n\n");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "command-history-card " + (UseAvailableHeight ? "h-full min-h-0" : ""));
            if (Commands != null)
            {
                __builder.OpenElement(3, "div");
                // Class fragments are joined with spaces, so when UseAvailableHeight is false the
                // string simply holds a double space, which browsers ignore.
                __builder.AddAttribute(4, "class", "command-history-card__list " + (UseAvailableHeight ? "h-full min-h-0 overflow-y-auto" : string.Empty) + " space-y-1.5");
                // Emptiness is tested here on the raw list, before any hidden automatic commands
                // are removed.
                if (!Commands.Any())
                {
                    __builder.AddMarkupContent(5, "<div class=\"text-xs text-gray-500 dark:text-gray-400 py-4 text-center\">No commands sent yet</div>");
                }
                else
                {
                    // Filtered once per render and reused both for the slice and for the count, so
                    // the cards and the button text agree.
                    var visibleCommands = GetVisibleCommands();

                    // ToList gives a fixed snapshot to iterate. Because foreach declares a fresh
                    // cmd for each iteration, each button lambda below captures its own command's
                    // id rather than the last one.
                    foreach (var cmd in ShowAllCommands ? visibleCommands.ToList() : visibleCommands.Take(InitialVisibleCount).ToList())
                    {
                        __builder.OpenElement(6, "div");
                        __builder.AddAttribute(7, "class", "command-history-card__item text-xs group");
                        __builder.OpenElement(8, "div");
                        __builder.AddAttribute(9, "class", "command-history-card__header");
                        __builder.OpenElement(10, "div");
                        __builder.AddAttribute(11, "class", "min-w-0");
                        __builder.OpenElement(12, "div");
                        __builder.AddAttribute(13, "class", "truncate font-semibold text-gray-900 dark:text-white text-[11px]");
                        __builder.AddContent(14, FormatCommandType(cmd.CommandType));
                        __builder.CloseElement();
                        __builder.AddMarkupContent(15, "\n                                ");
                        __builder.OpenElement(16, "div");
                        __builder.AddAttribute(17, "class", "command-history-card__meta");
                        __builder.OpenElement(18, "span");
                        // Shown to the minute, without seconds, in ObservatoryTimezone.
                        __builder.AddContent(19, TimezoneHelper.FormatForDisplay(cmd.CreatedAt, ObservatoryTimezone, includeSeconds: false));
                        __builder.CloseElement();
                        if (cmd.CompletedAt.HasValue)
                        {
                            __builder.OpenElement(20, "span");
                            // Time from creation to completion, with one decimal. For example,
                            // created at 10:00:00.0 and completed at 10:00:12.34 gives 12.34
                            // seconds, rendered as "12.3s". ToString without a culture uses the
                            // current culture, so the decimal separator may be a comma. A command
                            // with no CompletedAt shows no duration.
                            __builder.AddContent(21, (cmd.CompletedAt.Value - cmd.CreatedAt).TotalSeconds.ToString("F1"));
                            __builder.AddContent(22, "s");
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(23, "\n                            ");
                        __builder.OpenElement(24, "div");
                        __builder.AddAttribute(25, "class", "command-history-card__right");
                        __builder.OpenElement(26, "span");
                        // The badge colour comes from GetCommandStatusClass, while the badge text
                        // is the status enum member's name.
                        __builder.AddAttribute(27, "class", "command-history-card__status px-1.5 py-0.5 rounded text-[10px] " + GetCommandStatusClass(cmd.Status));
                        __builder.AddContent(28, cmd.Status);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(29, "\n                                ");
                        __builder.OpenElement(30, "div");
                        __builder.AddAttribute(31, "class", "command-history-card__action-group");
                        // Cancel is offered only while a command is still Pending; both delete
                        // buttons below render for every status.
                        if (cmd.Status == RemoteCommandStatus.Pending)
                        {
                            __builder.OpenComponent<SfButton>(32);
                            __builder.AddComponentParameter(33, "CssClass", "am-action-btn am-action-btn--icon command-history-card__action-btn");
                            __builder.AddComponentParameter(34, "IconCss", "e-icons e-close");
                            // The handler ignores the mouse arguments and forwards only the
                            // command id. The component does not remove or change the command
                            // itself.
                            __builder.AddComponentParameter(35, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>((object)this, (Func<Task>)(() => OnCancelCommand.InvokeAsync(cmd.Id)))));
                            __builder.AddComponentParameter(36, "Title", "Cancel");
                            __builder.CloseComponent();
                        }
                        // Single delete, which raises OnDeleteCommand with this card's id.
                        __builder.OpenComponent<SfButton>(37);
                        __builder.AddComponentParameter(38, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--danger command-history-card__action-btn");
                        __builder.AddComponentParameter(39, "IconCss", "e-icons e-trash");
                        __builder.AddComponentParameter(40, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>((object)this, (Func<Task>)(() => OnDeleteCommand.InvokeAsync(cmd.Id)))));
                        __builder.AddComponentParameter(41, "Title", "Delete");
                        __builder.CloseComponent();
                        __builder.AddMarkupContent(42, "\n                                    ");
                        // This wider button raises OnDeleteCommandAndBelow with only this
                        // command's id; which commands count as "below" is up to the handler.
                        __builder.OpenComponent<SfButton>(43);
                        __builder.AddComponentParameter(44, "CssClass", "am-action-btn am-action-btn--danger command-history-card__action-btn command-history-card__action-btn--wide");
                        __builder.AddComponentParameter(45, "IconCss", "e-icons e-trash");
                        __builder.AddComponentParameter(46, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>((object)this, (Func<Task>)(() => OnDeleteCommandAndBelow.InvokeAsync(cmd.Id)))));
                        __builder.AddComponentParameter(47, "Title", "Delete this and all commands below");
                        // The child content adds a down-arrow icon beside the trash icon, which
                        // sets this button apart from the single delete.
                        __builder.AddAttribute(48, "ChildContent", (RenderFragment)(__builder2 =>
                        {
                            __builder2.OpenComponent<UiIcon>(49);
                            __builder2.AddComponentParameter(50, "Name", "arrow-down");
                            __builder2.AddComponentParameter(51, "CssClass", "h-3 w-3");
                            __builder2.CloseComponent();
                        }));
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        // Null and empty messages skip this block, but a whitespace-only message
                        // still renders.
                        if (!string.IsNullOrEmpty(cmd.ResultMessage))
                        {
                            __builder.OpenElement(52, "div");
                            // Truncation is dropped only for the expanded command, so its full
                            // text wraps while every other message stays on one clipped line.
                            __builder.AddAttribute(53, "class", "mt-1 text-gray-600 dark:text-gray-400 text-[10px] cursor-pointer hover:text-gray-800 dark:hover:text-gray-200 " + (ExpandedCommandId == cmd.Id ? "" : "truncate"));
                            __builder.AddAttribute(54, "title", ExpandedCommandId == cmd.Id ? "Click to collapse" : "Click to expand");
                            // The click handler sits on the message div itself, so the whole
                            // message area acts as the expand and collapse toggle.
                            __builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggleCommandExpand.InvokeAsync(cmd.Id)));
                            __builder.AddContent(56, cmd.ResultMessage);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }

                    // A toggle appears only when there are more visible commands than
                    // InitialVisibleCount. For example, with the default of 20 and exactly 20
                    // visible commands, neither button shows. Hidden automatic commands are not
                    // counted.
                    if (!ShowAllCommands && visibleCommands.Count > InitialVisibleCount)
                    {
                        __builder.OpenElement(57, "button");
                        __builder.AddAttribute(58, "type", "button");
                        __builder.AddAttribute(59, "class", "w-full text-xs text-blue-600 dark:text-blue-400 hover:underline py-2");
                        // Raises OnShowAllChanged with true; the list expands only once the parent
                        // sets ShowAllCommands.
                        __builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnShowAllChanged.InvokeAsync(true)));
                        __builder.AddMarkupContent(61, "\r\n                        Show all ");
                        __builder.AddContent(62, visibleCommands.Count);
                        __builder.AddMarkupContent(63, " commands\r\n                    ");
                        __builder.CloseElement();
                    }
                    else if (ShowAllCommands && visibleCommands.Count > InitialVisibleCount)
                    {
                        __builder.OpenElement(64, "button");
                        __builder.AddAttribute(65, "type", "button");
                        __builder.AddAttribute(66, "class", "w-full text-xs text-blue-600 dark:text-blue-400 hover:underline py-2");
                        // Asks the parent to collapse the list back to the first
                        // InitialVisibleCount commands.
                        __builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnShowAllChanged.InvokeAsync(false)));
                        __builder.AddMarkupContent(68, "\r\n                        Show less\r\n                    ");
                        __builder.CloseElement();
                    }
                }

                __builder.CloseElement();
            }
            else
            {
                // A null Commands list is treated as not yet loaded, which is distinct from an
                // empty list.
                __builder.AddMarkupContent(69, "<div class=\"text-xs text-gray-500 dark:text-gray-400 py-2 text-center\">Loading...</div>");
            }

            __builder.CloseElement();
        }

        /// <summary>
        /// Maps each command type to a short label. Any member without its own arm falls back to
        /// its enum identifier through ToString, so new types still show something readable.
        /// </summary>
        private string FormatCommandType(RemoteCommandType type)
        {
            return type switch
            {
                RemoteCommandType.EmergencyStop => "Emergency Stop",
                RemoteCommandType.StopAll => "Stop All",
                RemoteCommandType.StopSequence => "Stop Sequence",
                RemoteCommandType.PauseSequence => "Pause Sequence",
                RemoteCommandType.ResumeSequence => "Resume Sequence",
                RemoteCommandType.SkipTarget => "Skip Target",
                RemoteCommandType.Park => "Park",
                RemoteCommandType.Unpark => "Unpark",
                RemoteCommandType.Home => "Home",
                RemoteCommandType.SlewToCoordinates => "Slew",
                RemoteCommandType.SlewToCoordinatesAsync => "Slew+Center",
                RemoteCommandType.CenterTarget => "Center",
                RemoteCommandType.SetTracking => "Set Tracking",
                RemoteCommandType.SetTrackingRate => "Set Tracking Rate",
                RemoteCommandType.StopMount => "Stop Mount",
                RemoteCommandType.StartGuiding => "Start Guiding",
                RemoteCommandType.StopGuiding => "Stop Guiding",
                RemoteCommandType.CalibrateGuider => "Calibrate Guider",
                RemoteCommandType.StartAutofocus => "Autofocus",
                RemoteCommandType.StopAutofocus => "Stop Autofocus",
                RemoteCommandType.CoolCamera => "Cool Camera",
                RemoteCommandType.WarmCamera => "Warm Camera",
                RemoteCommandType.CoolerOff => "Cooler Off",
                RemoteCommandType.TakeExposure => "Exposure",
                RemoteCommandType.StopExposure => "Stop Exposure",
                RemoteCommandType.ChangeFilter => "Filter",
                RemoteCommandType.Solve => "Plate Solve",
                RemoteCommandType.SolveAndSync => "Plate Solve + Sync",
                RemoteCommandType.MoveFocuser => "Move Focuser",
                RemoteCommandType.StopFocuser => "Stop Focuser",
                RemoteCommandType.MoveRotator => "Move Rotator",
                RemoteCommandType.StopRotator => "Stop Rotator",
                RemoteCommandType.ReverseRotator => "Reverse Rotator",
                RemoteCommandType.ConnectDevice => "Connect",
                RemoteCommandType.DisconnectDevice => "Disconnect",
                RemoteCommandType.ReconnectDevice => "Reconnect",
                RemoteCommandType.RefreshConfiguration => "Refresh Config",
                RemoteCommandType.ToggleLight => "Toggle Light",
                RemoteCommandType.SetBrightness => "Set Brightness",
                RemoteCommandType.ToggleDustCover => "Open/Close Cover",
                RemoteCommandType.TriggerMeridianFlip => "Meridian Flip",
                RemoteCommandType.RestartSession => "Restart Session",
                RemoteCommandType.GetSequence => "Get Sequence",
                RemoteCommandType.StartSequence => "Start Sequence",
                RemoteCommandType.ResetAndStartSequence => "Reset & Start",
                RemoteCommandType.LoadSequence => "Load Sequence",
                RemoteCommandType.ListSequenceFiles => "List Sequence Files",
                RemoteCommandType.ConnectAllDevices => "Connect All",
                RemoteCommandType.DisconnectAllDevices => "Disconnect All",
                _ => type.ToString()
            };
        }

        /// <summary>
        /// Utility classes for the status badge, with light and dark variants. A status not listed
        /// gets a neutral gray with no dark-mode override.
        /// </summary>
        private string GetCommandStatusClass(RemoteCommandStatus status)
        {
            return status switch
            {
                RemoteCommandStatus.Pending => "bg-yellow-100 text-yellow-800 dark:bg-yellow-900/50 dark:text-yellow-200",
                RemoteCommandStatus.InProgress => "bg-blue-100 text-blue-800 dark:bg-blue-900/50 dark:text-blue-200",
                RemoteCommandStatus.Success => "bg-green-100 text-green-800 dark:bg-green-900/50 dark:text-green-200",
                RemoteCommandStatus.Failed => "bg-red-100 text-red-800 dark:bg-red-900/50 dark:text-red-200",
                RemoteCommandStatus.Cancelled => "bg-gray-100 text-gray-800 dark:bg-gray-700 dark:text-gray-200",
                _ => "bg-gray-100 text-gray-600"
            };
        }

        private List<RemoteCommandDto> GetVisibleCommands()
        {
            // Returns a new list on each call, or an empty one when Commands is null, so callers
            // can count and slice it without touching the parameter.
            return Commands?.Where(cmd => !IsHiddenAutomaticCommand(cmd)).ToList() ?? new List<RemoteCommandDto>();
        }

        private static bool IsHiddenAutomaticCommand(RemoteCommandDto command)
        {
            // A null, empty or whitespace note never hides a command. Otherwise the note must
            // equal a listed value, ignoring case. For example, "Auto-Sequence-Tree-Refresh" is
            // hidden, but " auto-sequence-tree-refresh" with a leading space is not, since nothing
            // trims the note.
            return !string.IsNullOrWhiteSpace(command.Note) &&
                   HiddenAutomaticCommandNotes.Any(hiddenNote => string.Equals(command.Note, hiddenNote, StringComparison.OrdinalIgnoreCase));
        }

        private DateTime ToDisplayTime(DateTime inputTime)
        {
            // Converts a time through TimezoneHelper to the observatory's zone, the same zone used
            // for the creation times in the list.
            return TimezoneHelper.ToDisplayTime(inputTime, ObservatoryTimezone);
        }
    }
}
