/*
 * Builds the mobile remote-control shell of the scheduler dashboard by hand with a
 * RenderTreeBuilder: a sticky header followed by a body that scrolls beneath it. The header always
 * shows the selected client's name, a state dot and a menu. Its other contents depend on
 * _mobileRemoteViewMode: "control" adds alert chips, an action strip and tab buttons, and any
 * other value adds a views menu and chips that scroll to cards. _mobileControlShellCollapsed,
 * flipped by the header's toggle button, hides the status chips, alerts and action strip in
 * control mode and compacts the tabs. The body then renders the control content or the cards view
 * to match the header's mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Shared.Model.DTO.Client;

namespace Blazor.UI.RCL.Components.Pages.Scheduler
{
    public partial class SchedulerDashboardV2 : ApplicationComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Every sequence number is a fixed literal, so the renderer can match frames between
        /// renders; the loops reuse the same numbers on each pass and set no keys, so their buttons
        /// are matched by position.
        /// </summary>
        private void RenderMobileRemoteShell(RenderTreeBuilder builder)
        {
            // This is an exact, case-sensitive comparison, so null or any other string selects the
            // cards layout.
            var controlView = _mobileRemoteViewMode == "control";

            // Alerts are fetched only when control view is expanded, because the alert row is
            // shown only then. The empty list makes the Any() check below skip the row, and ToList
            // keeps Any() and the foreach from enumerating twice.
            var mobileAlerts = controlView && !_mobileControlShellCollapsed
                ? GetUnreadMobileAlerts().ToList()
                : new List<MobileDashboardAlert>();

            // The night preview host is added before the sticky wrapper, as its sibling, so it is
            // not part of the sticky header.
            builder.AddContent(0, RenderSharedControlNightPreviewHost());

            // Mobile Remote Control Center (sticky, visible only below lg)
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "id", "scheduler-mobile-remote-shell");
            // lg:hidden hides the whole shell at the large breakpoint and up, and sticky top-0
            // with z-30 keeps it pinned above the scrolling body.
            builder.AddAttribute(3, "class", "lg:hidden sticky top-0 z-30 mb-3");

            // In control view with the shell collapsed the class string becomes "mobile-rc-shell
            // mobile-rc-shell-compact rounded-..."; in every other case the empty value leaves
            // only a doubled space.
            var compactClass = controlView && _mobileControlShellCollapsed ? "mobile-rc-shell-compact" : string.Empty;
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", $"mobile-rc-shell {compactClass} rounded-[26px] border border-slate-700/80 bg-slate-950/90 p-3 shadow-xl backdrop-blur");

            // The header row holds a flexible left column (name and status) and a fixed right
            // column (menu and toggle).
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "flex items-start justify-between gap-3");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "min-w-0 flex-1");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "flex items-center gap-2 min-w-0");
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", $"h-2.5 w-2.5 rounded-full {GetMobileClientStateDotClass()}");
            builder.CloseElement();
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "truncate text-base font-semibold text-white");
            // Falls back to "Client" when no client is selected or its name is null.
            builder.AddContent(16, _selectedClient?.ClientName ?? "Client");
            builder.CloseElement();
            builder.CloseElement();

            // Status chips are hidden only in control view while collapsed; in the cards view they
            // always show, whatever the collapse flag says.
            if (!(controlView && _mobileControlShellCollapsed))
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "mt-2 flex flex-wrap gap-1.5 text-[11px]");

                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", GetMobileClientStateChipClass());
                builder.AddContent(21, GetMobileClientStateLabel());
                builder.CloseElement();

                if (!string.IsNullOrWhiteSpace(_selectedClient?.CurrentTarget))
                {
                    builder.OpenElement(22, "span");
                    builder.AddAttribute(23, "class", "mobile-rc-chip");
                    builder.AddContent(24, "Target: ");
                    // Reaching this line means the IsNullOrWhiteSpace check passed, so
                    // _selectedClient and CurrentTarget are both non-null here.
                    builder.AddContent(25, _selectedClient.CurrentTarget);
                    builder.CloseElement();
                }

                // The { } pattern matches only a non-null heartbeat and binds that value, so a
                // client with no heartbeat gets no chip.
                if (_selectedClient?.LastHeartbeat is { } mobileHeartbeat)
                {
                    builder.OpenElement(26, "span");
                    builder.AddAttribute(27, "class", "mobile-rc-chip");
                    builder.AddContent(28, GetMobileHeartbeatLabel(mobileHeartbeat));
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // Closes the left column opened with sequence 8.
            builder.CloseElement();

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "flex items-center gap-2 shrink-0");

            // The shell menu appears in both modes; its items and handler come from other members
            // of this class.
            builder.OpenComponent<AmDropdownMenu>(31);
            builder.AddComponentParameter(32, "IconCss", "e-icons e-menu");
            builder.AddComponentParameter(33, "ButtonCssClass", "am-dropdown-btn mobile-rc-shell-menu");
            builder.AddComponentParameter(34, "ShowCaret", false);
            builder.AddComponentParameter(35, "Items", GetMobileRemoteShellMenuItems());
            builder.AddComponentParameter(36, "OnItemSelected", EventCallback.Factory.Create<string>(this, OnMobileRemoteShellActionSelected));
            builder.CloseComponent();

            // The collapse toggle exists only in control view. When the shell is collapsed it
            // shows a down chevron titled "Expand sticky header"; when expanded, an up chevron
            // titled "Collapse sticky header".
            if (controlView)
            {
                builder.OpenElement(37, "button");
                builder.AddAttribute(38, "type", "button");
                builder.AddAttribute(39, "class", "mobile-rc-shell-toggle");
                builder.AddAttribute(40, "title", _mobileControlShellCollapsed ? "Expand sticky header" : "Collapse sticky header");
                builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMobileControlShellCollapsed));
                builder.OpenElement(42, "i");
                builder.AddAttribute(43, "class", $"e-icons {(_mobileControlShellCollapsed ? "e-chevron-down" : "e-chevron-up")}");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            // Together with the line above, closes the right column and then the header row.
            builder.CloseElement();

            if (mobileAlerts.Any())
            {
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "mt-3 flex flex-wrap gap-2");
                foreach (var alert in mobileAlerts)
                {
                    builder.OpenElement(46, "button");
                    builder.AddAttribute(47, "type", "button");
                    builder.AddAttribute(48, "class", GetMobileAlertChipClass(alert.Tone));
                    builder.AddAttribute(49, "title", alert.Message);
                    // A foreach loop variable is new on each pass, so each chip's lambda opens its
                    // own alert rather than the last one.
                    builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ShowMobileAlertAsync(alert)));
                    builder.AddContent(51, alert.ChipLabel);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // The action strip shows under the same condition as the alerts: control view, not
            // collapsed.
            if (controlView && !_mobileControlShellCollapsed)
            {
                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "mt-3 mobile-rc-action-strip");

                builder.OpenComponent<AmDropdownMenu>(54);
                builder.AddComponentParameter(55, "Content", "Sequence");
                builder.AddComponentParameter(56, "ButtonCssClass", "am-dropdown-btn mobile-rc-action-menu mobile-rc-action-menu-sequence");
                builder.AddComponentParameter(57, "Items", GetSequenceActionMenuItems());
                builder.AddComponentParameter(58, "OnItemSelected", EventCallback.Factory.Create<string>(this, OnMobileSequenceActionSelected));
                builder.CloseComponent();

                builder.OpenComponent<AmDropdownMenu>(59);
                builder.AddComponentParameter(60, "Content", "Actions");
                builder.AddComponentParameter(61, "ButtonCssClass", "am-dropdown-btn mobile-rc-action-menu mobile-rc-action-menu-quick");
                builder.AddComponentParameter(62, "IconCss", "e-icons e-lightning");
                builder.AddComponentParameter(63, "Items", GetQuickActionMenuItems());
                builder.AddComponentParameter(64, "OnItemSelected", EventCallback.Factory.Create<string>(this, OnMobileQuickActionSelected));
                builder.CloseComponent();

                builder.OpenElement(65, "button");
                builder.AddAttribute(66, "type", "button");
                builder.AddAttribute(67, "class", GetMobileQuickActionButtonClass("rose", false));
                // "Stop All" sends EmergencyStop as soon as it is clicked. No other step runs in
                // this method first.
                builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendRemoteCommandAsync(RemoteCommandType.EmergencyStop)));
                builder.AddContent(69, "Stop All");
                builder.CloseElement();

                builder.OpenElement(70, "button");
                builder.AddAttribute(71, "type", "button");
                builder.AddAttribute(72, "class", GetMobileQuickActionButtonClass("blue", false));
                builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMobileConnectAllAsync));
                // The label is computed on each render, so it follows whatever state
                // ToggleMobileConnectAllAsync changes.
                builder.AddContent(74, GetMobileConnectAllButtonLabel());
                builder.CloseElement();

                builder.CloseElement();
            }

            if (controlView)
            {
                // Array order sets button order. When expanded, the grid-cols-3 layout puts these
                // six tabs in two rows of three.
                var tabs = new[]
                {
                    (Tab: MobileControlTabOverview, Title: "Overview"),
                    (Tab: MobileControlTabSequence, Title: "Sequence"),
                    (Tab: MobileControlTabMount, Title: "Mount"),
                    (Tab: MobileControlTabCamera, Title: "Camera"),
                    (Tab: MobileControlTabTargets, Title: "Targets"),
                    (Tab: MobileControlTabMore, Title: "More")
                };

                builder.OpenElement(75, "div");
                // The collapsed flag changes both the strip's layout class and, below, each
                // button's class and label, so the compact strip can show shorter labels.
                builder.AddAttribute(76, "class", _mobileControlShellCollapsed ? "mt-3 mobile-rc-tab-strip-compact" : "mt-3 grid grid-cols-3 gap-2");
                foreach (var (tab, title) in tabs)
                {
                    builder.OpenElement(77, "button");
                    builder.AddAttribute(78, "type", "button");
                    builder.AddAttribute(79, "class", GetMobileControlTabButtonClass(tab, _mobileControlShellCollapsed));
                    builder.AddAttribute(80, "title", title);
                    // tab comes from deconstructing the current element, so each button's lambda
                    // switches to its own tab.
                    builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetMobileControlTabAsync(tab)));
                    builder.AddContent(82, GetMobileControlTabLabel(tab, _mobileControlShellCollapsed));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                // The cards view swaps the tabs for a views menu and a row of jump chips.
                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "mt-3 flex flex-wrap gap-2 text-xs");

                builder.OpenComponent<AmDropdownMenu>(85);
                // The localized string is cast to string because the parameter is passed as an
                // object and the menu receives the text.
                builder.AddComponentParameter(86, "Content", (string)localizer["Views"]);
                builder.AddComponentParameter(87, "ButtonCssClass", "am-dropdown-btn");
                builder.AddComponentParameter(88, "IconCss", "e-icons e-cell");
                builder.AddComponentParameter(89, "Items", GetCustomViewMenuItems());
                builder.AddComponentParameter(90, "OnItemSelected", EventCallback.Factory.Create<string>(this, OnCustomViewSelected));
                builder.CloseComponent();

                builder.OpenElement(91, "button");
                builder.AddAttribute(92, "type", "button");
                builder.AddAttribute(93, "class", "mobile-rc-chip");
                // The "Top" chip scrolls to the element with id "sched-dialog-container".
                builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ScrollToCardAsync("sched-dialog-container")));
                builder.AddMarkupContent(95, "<i class=\"e-icons e-chevron-up mr-1\"></i> Top");
                builder.CloseElement();

                // One chip is added for each visible card, in the order GetOrderedVisibleCards
                // returns.
                foreach (var card in GetOrderedVisibleCards())
                {
                    var (cardTitle, cardIcon) = GetCardDisplayInfo(card.CardId);
                    // The target id is built outside the lambda so each closure holds its own
                    // string. A card whose CardId is 5 scrolls to "card-5".
                    var targetCardId = $"card-{card.CardId}";

                    builder.OpenElement(96, "button");
                    builder.AddAttribute(97, "type", "button");
                    builder.AddAttribute(98, "class", "mobile-rc-chip");
                    builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ScrollToCardAsync(targetCardId)));
                    builder.OpenElement(100, "i");
                    builder.AddAttribute(101, "class", $"{cardIcon} mr-1");
                    builder.CloseElement();
                    // The space is added as markup so it separates the icon from the title text.
                    builder.AddMarkupContent(102, " ");
                    builder.AddContent(103, cardTitle);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
            // Together with the line above, closes the shell card and then the sticky wrapper, so
            // the body below sits outside the sticky area.
            builder.CloseElement();

            // Mobile Remote Control Center body
            builder.OpenElement(104, "div");
            // The body is a sibling of the sticky wrapper, so it scrolls under the pinned header.
            builder.AddAttribute(105, "class", "space-y-3");
            if (controlView)
            {
                // The two branches use different sequence numbers, 106 and 107, so switching modes
                // replaces the content instead of diffing one view against the other.
                builder.AddContent(106, RenderMobileRemoteControlContent());
            }
            else
            {
                builder.AddContent(107, RenderMobileRemoteCardsView());
            }
            builder.CloseElement();
        }
    }
}
