/*
 * Builds the whole Collaboration Hub page by hand on a RenderTreeBuilder instead of Razor markup.
 * BuildRenderTree emits a root div holding the header, an optional free-plan notice, and either a
 * loading placeholder or the tab strip with the active tab's section. After that root come the
 * style and script blocks, whichever overlays their flags turn on, and the target dialog, which is
 * present on every pass. The Render helpers read the state the component's loading and selection
 * code keeps in fields such as _hub, _activeWorkspaceTab and the selection keys, and they wire
 * clicks through ClickCallback so the component re-renders after each handler. Element references
 * captured here are what OnAfterRenderAsync uses to open the native dialogs with showDialog and to
 * scroll the message panes once they exist in the DOM.
 */
using System;
using System.Threading.Tasks;
using Blazor.UI.RCL.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Shared.Model.DTO.ATarget;
using System.Linq;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityCollaborationHub : Blazor.UI.RCL.Services.ApplicationComponentBase
{
    /// <summary>
    /// Shared badge and dialog class strings are kept in one place so that repeated elements render
    /// with identical styling.
    /// </summary>
    private const string BadgeAmberClass = "rounded-full bg-amber-100 px-2 py-0.5 text-[11px] font-semibold text-amber-800 dark:bg-amber-950/50 dark:text-amber-200";
    /// <summary>
    /// Slate marks neutral totals on tabs that pass alwaysShowCount, which are Groups and Network,
    /// so a count of zero is still visible there. BadgeAmberClass above is kept for counts that
    /// signal something to act on, and it appears only above zero.
    /// </summary>
    private const string BadgeSlateClass = "rounded-full bg-slate-100 px-2 py-0.5 text-[11px] font-semibold text-slate-700 dark:bg-slate-800 dark:text-slate-200";
    /// <summary>
    /// The community-message-menu-btn class is the hook the HubStyleMarkup rules pair with
    /// Syncfusion's e-dropdown-btn to shrink the menu button to a 1.75rem round icon button. Thread
    /// cards, room cards and individual messages all pass this constant, so changing it restyles
    /// all three menus at once.
    /// </summary>
    private const string MessageMenuButtonClass = "am-dropdown-btn am-dropdown-btn--icon community-message-menu-btn";
    /// <summary>
    /// Passed as IconCss to every AmDropdownMenu in the messages pane. Those menus also set
    /// ShowCaret to false, so this icon is the only thing drawn inside the round button.
    /// </summary>
    private const string MessageMenuIconCss = "e-icons e-more-vertical-1";
    /// <summary>
    /// Fixed HTML with no user data in it, which is why it can be added through AddMarkupContent.
    /// Direct-thread cards and room cards both emit it when the isUnread flag their caller computed
    /// is set.
    /// </summary>
    private const string UnreadDotMarkup = "<span class=\"h-2.5 w-2.5 rounded-full bg-sky-500 shadow-[0_0_0_4px_rgba(14,165,233,0.14)] dark:shadow-[0_0_0_4px_rgba(56,189,248,0.18)]\"></span>";
    /// <summary>
    /// Shared by the recipient field of the new-chat composer and by the name fields of the create
    /// and edit group dialogs, so those three inputs look the same.
    /// </summary>
    private const string DialogInputClass = "w-full rounded-2xl border border-slate-300 bg-white px-4 py-3 text-sm text-slate-800 dark:border-slate-700 dark:bg-slate-900 dark:text-slate-100";
    /// <summary>
    /// Used by the description textareas of the create and edit group dialogs. The new-chat message
    /// box and the two reply boxes carry their own inline classes with different minimum heights.
    /// </summary>
    private const string DialogTextareaClass = "min-h-[120px] w-full rounded-2xl border border-slate-300 bg-white px-4 py-3 text-sm text-slate-800 dark:border-slate-700 dark:bg-slate-900 dark:text-slate-100";
    /// <summary>
    /// Cancel buttons in the new-chat composer, the create and edit group dialogs and the delete
    /// confirmation all use this class.
    /// </summary>
    private const string DialogSecondaryButtonClass = "rounded-xl border border-slate-300 px-4 py-2 text-sm font-medium text-slate-700 hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900";
    /// <summary>
    /// Styles the Close button in the header row of the composer and of the create and edit group
    /// dialogs.
    /// </summary>
    private const string DialogCloseButtonClass = "rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900";
    /// <summary>
    /// The disabled:cursor-not-allowed variant matters because every button that uses this class
    /// (Send Message, Start Chat, Create Group, Save Group) also gets a disabled attribute tied to
    /// a validation check.
    /// </summary>
    private const string DialogPrimaryButtonClass = "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium disabled:cursor-not-allowed";
    /// <summary>
    /// Used both as an attribute value and spliced directly into a raw markup string for the room
    /// placeholder, so the value must stay free of double quotes or that markup would break.
    /// </summary>
    private const string EmptyDetailClass = "flex h-full min-h-[24rem] items-center justify-center sm:rounded-[28px] sm:border sm:border-dashed sm:border-slate-300 sm:bg-white/70 px-3 py-10 text-center text-sm text-slate-500 dark:sm:border-slate-700 dark:sm:bg-slate-950/60 dark:text-slate-400 sm:px-6";
    /// <summary>
    /// Shared by the Select visible/Clear selection button and the Mark read button in the
    /// bulk-action row. Mark unread and Delete use their own amber and rose classes.
    /// </summary>
    private const string SelectionButtonClass = "rounded-full border border-slate-300 px-3 py-1.5 font-medium text-slate-700 hover:bg-white dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900";

    /// <summary>
    /// Tailwind classes alone cannot express the toolbar scroll behaviour, the Syncfusion dropdown
    /// overrides or the dialog backdrop, so these rules are injected with the page. The !important
    /// flags are needed to beat Syncfusion's own button styles.
    /// </summary>
    private const string HubStyleMarkup = """
<style>
    .community-message-layout {
        display: grid;
        gap: 0;
    }

    .community-message-toolbar-row {
        display: flex;
        gap: 0.5rem;
        align-items: center;
        flex-wrap: nowrap;
        overflow-x: auto;
        overflow-y: hidden;
        padding-bottom: 0.15rem;
        scrollbar-width: none;
        -ms-overflow-style: none;
    }

    .community-message-toolbar-row::-webkit-scrollbar {
        display: none;
    }

    .community-message-toolbar-row > * {
        flex: 0 0 auto;
    }

    .community-message-list-scroll {
        max-height: min(58dvh, 42rem);
    }

    .community-message-thread-scroll {
        max-height: min(52dvh, 32rem);
    }

    .community-message-group-scroll {
        max-height: min(48dvh, 26rem);
    }

    @media (min-width: 640px) {
        .community-message-toolbar-row {
            flex-wrap: wrap;
            overflow: visible;
        }
    }

    @media (min-width: 1280px) {
        .community-message-layout {
            grid-template-columns: 24rem minmax(0, 1fr);
        }

        .community-message-list-scroll {
            max-height: 46rem;
        }

        .community-message-thread-scroll {
            max-height: 36rem;
        }

        .community-message-group-scroll {
            max-height: 26rem;
        }
    }

    .community-message-menu-btn.e-dropdown-btn {
        min-width: 1.75rem !important;
        width: 1.75rem !important;
        height: 1.75rem !important;
        padding: 0 !important;
        border-radius: 9999px !important;
        border-color: rgb(203 213 225 / 1) !important;
        background: rgb(255 255 255 / 0.9) !important;
        color: rgb(71 85 105 / 1) !important;
        transition: border-color 0.18s ease, background-color 0.18s ease, color 0.18s ease, transform 0.18s ease !important;
    }

    .community-message-menu-btn.e-dropdown-btn:hover,
    .community-message-menu-btn.e-dropdown-btn:focus {
        border-color: rgb(148 163 184 / 1) !important;
        background: rgb(255 255 255 / 1) !important;
        transform: translateY(-1px);
    }

    .community-message-menu-btn.e-dropdown-btn .e-btn-content {
        display: inline-flex !important;
        align-items: center !important;
        justify-content: center !important;
        width: 100% !important;
    }

    .community-message-menu-btn.e-dropdown-btn .e-btn-icon,
    .community-message-menu-btn.e-dropdown-btn .e-caret {
        margin: 0 !important;
        font-size: 0.72rem !important;
        line-height: 1 !important;
    }

    .dark .community-message-menu-btn.e-dropdown-btn {
        border-color: rgb(51 65 85 / 1) !important;
        background: rgb(15 23 42 / 0.9) !important;
        color: rgb(226 232 240 / 1) !important;
    }

    .dark .community-message-menu-btn.e-dropdown-btn:hover,
    .dark .community-message-menu-btn.e-dropdown-btn:focus {
        border-color: rgb(71 85 105 / 1) !important;
        background: rgb(15 23 42 / 1) !important;
    }

    .community-message-recipient-list {
        overflow: hidden;
        border-radius: 1.25rem;
        border: 1px solid rgb(226 232 240 / 1);
        background: rgb(255 255 255 / 0.96);
        box-shadow: 0 16px 32px rgba(15, 23, 42, 0.1);
    }

    .dark .community-message-recipient-list {
        border-color: rgb(51 65 85 / 1);
        background: rgb(15 23 42 / 0.96);
        box-shadow: 0 18px 40px rgba(2, 6, 23, 0.34);
    }

    .community-message-recipient-option {
        display: flex;
        width: 100%;
        align-items: center;
        gap: 0.875rem;
        padding: 0.875rem 1rem;
        text-align: left;
        transition: background-color 0.15s ease;
    }

    .community-message-recipient-option + .community-message-recipient-option {
        border-top: 1px solid rgb(226 232 240 / 0.85);
    }

    .community-message-recipient-option:hover {
        background: rgb(248 250 252 / 1);
    }

    .dark .community-message-recipient-option + .community-message-recipient-option {
        border-top-color: rgb(51 65 85 / 0.9);
    }

    .dark .community-message-recipient-option:hover {
        background: rgb(30 41 59 / 1);
    }

    .community-message-recipient-avatar {
        height: 2.25rem;
        width: 2.25rem;
        flex-shrink: 0;
        border-radius: 9999px;
        object-fit: cover;
    }

    .community-message-recipient-avatar--fallback {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        background: rgb(226 232 240 / 1);
        color: rgb(51 65 85 / 1);
        font-size: 0.8rem;
        font-weight: 700;
    }

    .dark .community-message-recipient-avatar--fallback {
        background: rgb(51 65 85 / 1);
        color: rgb(226 232 240 / 1);
    }

    .community-message-recipient-option-primary {
        display: block;
        overflow: hidden;
        text-overflow: ellipsis;
        white-space: nowrap;
        color: rgb(15 23 42 / 0.98);
        font-size: 0.95rem;
        font-weight: 600;
    }

    .dark .community-message-recipient-option-primary {
        color: rgb(248 250 252 / 0.98);
    }

    .community-message-recipient-option-secondary {
        display: block;
        overflow: hidden;
        text-overflow: ellipsis;
        white-space: nowrap;
        color: rgb(100 116 139 / 1);
        font-size: 0.8rem;
        margin-top: 0.1rem;
    }

    .dark .community-message-recipient-option-secondary {
        color: rgb(148 163 184 / 1);
    }

    .community-group-dialog {
        position: fixed;
        inset: 0;
        margin: 0;
        padding: 1rem;
        width: 100vw;
        height: 100vh;
        max-width: 100vw;
        max-height: 100vh;
        border: none;
        background: transparent;
        z-index: 60;
    }

    .community-group-dialog::backdrop {
        background: rgb(2 6 23 / 0.6);
        backdrop-filter: blur(4px);
    }

    .community-group-dialog[open] {
        display: flex;
        align-items: center;
        justify-content: center;
    }

    .community-group-dialog__panel {
        width: min(100%, 42rem);
    }

    .community-collaboration-target-dialog .e-dlg-content {
        padding: 0 !important;
        overflow: hidden !important;
    }

    .community-collaboration-target-dialog .e-dlg-header-content {
        border-bottom: 1px solid rgb(226 232 240 / 1);
    }

    .community-collaboration-target-dialog .e-dlg-header {
        font-weight: 600;
    }

    .dark .community-collaboration-target-dialog .e-dlg-header-content {
        border-bottom-color: rgb(30 41 59 / 1);
    }
</style>

""";

    /// <summary>
    /// These two globals are called through JS interop with element references captured in the
    /// message panes. Both return early on a missing element or selector, so a call made before the
    /// pane exists does nothing instead of throwing.
    /// </summary>
    private const string HubScriptMarkup = """
<script>
    window.communityMessagesScrollToBottom = function (element) {
        if (!element) {
            return;
        }

        element.scrollTop = element.scrollHeight;
    };

    window.communityMessagesScrollChildIntoView = function (container, selector) {
        if (!container || !selector) {
            return;
        }

        const searchRoot = typeof container.querySelector === "function"
            ? container
            : document;
        const target = typeof searchRoot.querySelector === "function"
            ? searchRoot.querySelector(selector)
            : null;
        if (!target) {
            return;
        }

        if (typeof target.scrollIntoView === "function") {
            target.scrollIntoView({ block: "start", inline: "nearest" });
        }
    };
</script>
""";

    /// <summary>
    /// Sequence numbers in this render tree are written by hand and must stay fixed for each source
    /// position. Blazor diffs frames by sequence, so renumbering one branch, or reusing a number
    /// for a different element in the same region, can make the diff patch the wrong nodes. Helpers
    /// that render inside loops reuse the same numbers on every iteration, and that is expected.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The root div opened here encloses the header, the plan notice and the workspace. It is
        // closed before the style block, the script block and the overlays are added, so those
        // follow it as siblings rather than as children.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "community-collaboration-hub");
        builder.AddAttribute(2, "class", "am-page-shell mx-auto max-w-[96rem] space-y-4 p-3 sm:p-4");

        // RenderHubHeader uses sequence numbers 3 to 17, which fall between the root's attribute
        // numbers and the notice's 18, so numbers keep ascending through this region of the tree.
        RenderHubHeader(builder);

        // This notice depends only on the plan, so it appears even while the hub is still loading.
        if (!HasPaidAccess)
        {
            // The notice text is constant, so it goes in as a single markup frame with no bound
            // values to diff.
            builder.AddMarkupContent(18, "<section class=\"rounded-2xl border border-sky-200 bg-sky-50/70 p-4 text-sm text-sky-900 shadow-sm dark:border-sky-900/50 dark:bg-sky-950/30 dark:text-sky-100\">\n            Direct messages, group chats, and collaborator networking are available in the free tier. Collaboration project participation stays part of the paid plan.\n        </section>");
        }

        // The hub DTO is read without null checks by every section below, so nothing past this
        // point may render while loading or while _hub is null.
        if (_isLoading || _hub is null)
        {
            // LoadAsync assigns _hub only after the fetch returns, so when the first load throws,
            // _hub stays null and this placeholder remains on screen after _isLoading is cleared,
            // while the error appears as a toast.
            builder.AddMarkupContent(19, "<div class=\"am-empty-state rounded-xl border border-gray-200 bg-white p-8 text-sm text-gray-500 dark:border-gray-700 dark:bg-gray-900 dark:text-gray-400\">Loading collaboration hub...</div>");
        }
        else
        {
            // The tab strip is sticky at top-2 with z-20. The new-chat overlay uses z-50 and the
            // group dialogs z-60, so those overlays cover the strip when open.
            builder.OpenElement(20, "section");
            builder.AddAttribute(21, "class", "am-card am-card--soft am-tab-strip sticky top-2 z-20 rounded-2xl border border-slate-200 bg-white/95 p-2 shadow-sm backdrop-blur dark:border-slate-800 dark:bg-slate-950/95");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "am-tab-strip__items grid grid-cols-2 gap-2 sm:flex sm:flex-wrap");
            // The Overview badge shows CollaborationAttentionCount, and only when it is above
            // zero. For example, 2 pending invites, 3 pending applications on a project the user
            // owns and 1 unread project chat message give an amber badge of 6.
            RenderWorkspaceTabButton(builder, CollaborationWorkspaceTab.Overview, "Overview", CollaborationAttentionCount, false);
            // Messages shows TotalUnreadCommunicationCount, the sum of unread direct threads and
            // TotalUnreadGroupChatCount. It ignores the inbox mode and filters, so the badge can
            // differ from what the Messages list currently shows.
            RenderWorkspaceTabButton(builder, CollaborationWorkspaceTab.Messages, "Messages", TotalUnreadCommunicationCount, false);
            // AllGroups merges owned and member circles and drops duplicate ids, so a circle that
            // appears in both lists adds 1 to this count, not 2.
            RenderWorkspaceTabButton(builder, CollaborationWorkspaceTab.Groups, "Groups", AllGroups.Count, true);
            // The Network count is the sum of trusted and not-yet-trusted collaborators, which
            // matches the two lists in the Network section.
            RenderWorkspaceTabButton(builder, CollaborationWorkspaceTab.Network, "Network", _hub.TrustedCollaborators.Count + _hub.OtherCollaborators.Count, true);
            builder.CloseElement();
            builder.CloseElement();

            // The active tab is read once into these four flags so the invites block, both
            // wrappers and the sections inside them all agree within this render.
            var showsOverview = _activeWorkspaceTab == CollaborationWorkspaceTab.Overview;
            var showsGroups = _activeWorkspaceTab == CollaborationWorkspaceTab.Groups;
            var showsNetwork = _activeWorkspaceTab == CollaborationWorkspaceTab.Network;
            var showsMessages = _activeWorkspaceTab == CollaborationWorkspaceTab.Messages;

            // The invites block shows only on the Overview and Groups tabs, and only when there is
            // at least one invite. It never shows on the Messages or Network tab.
            if (_hub.PendingInvites.Count > 0 && (showsOverview || showsGroups))
            {
                // RenderPendingInvites reads _hub.PendingInvites directly. It is reached only past
                // the loading and null guard above, which is what lets it skip a null check.
                RenderPendingInvites(builder);
            }

            // This grid section contains whichever tab section renders. Both inner wrappers span
            // two columns at xl, so the two-column template does not split a single section across
            // columns.
            builder.OpenElement(99, "section");
            builder.AddAttribute(100, "class", "grid gap-4 xl:grid-cols-[1.35fr_1fr]");
            // Overview and Groups share one wrapper, and Network and Messages share another. Only
            // one tab is active at a time, so exactly one wrapper renders and at most one section
            // inside it.
            if (showsGroups || showsOverview)
            {
                // This wrapper and the Network/Messages wrapper use different sequence numbers,
                // 101 and 345. Moving between the two tab pairs therefore makes the diff remove
                // one wrapper and insert the other, rather than patch it in place.
                builder.OpenElement(101, "div");
                builder.AddAttribute(102, "class", "space-y-4 xl:col-span-2");
                if (showsGroups)
                {
                    // RenderGroupsSection uses sequences from 103 up, just above this wrapper's
                    // own 101 and 102.
                    RenderGroupsSection(builder);
                }
                if (showsOverview)
                {
                    // RenderOverviewSection continues the ascending range at 247, after the last
                    // number the group card helper uses.
                    RenderOverviewSection(builder);
                }
                builder.CloseElement();
            }
            if (showsNetwork || showsMessages)
            {
                // Network and Messages share this wrapper, so switching between just those two
                // tabs keeps the wrapper element and replaces only the section inside it.
                builder.OpenElement(345, "div");
                builder.AddAttribute(346, "class", "space-y-4 xl:col-span-2");
                if (showsNetwork)
                {
                    RenderNetworkSection(builder);
                }
                if (showsMessages)
                {
                    RenderMessagesSection(builder);
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // Closes the root div opened at the top of BuildRenderTree. Everything added after this
        // point lives outside the hub's root element.
        builder.CloseElement();

        builder.AddMarkupContent(904, "\n\n");
        // The style and script blocks are emitted as raw markup on every render. A script in
        // rendered markup does not run, so the scroll helpers the hub calls come from
        // wwwroot/js/app.js, which defines the same two globals.
        builder.AddMarkupContent(905, HubStyleMarkup);
        builder.AddMarkupContent(906, HubScriptMarkup);

        // Overlays are appended in a fixed order. When the edit dialog and the delete confirmation
        // both render, the confirmation comes later in the document.
        if (_showNewChatComposer)
        {
            // The composer is a plain fixed-position div, so rendering it is enough to show it.
            // Unlike the group dialogs, it needs no showDialog call after render.
            RenderNewChatComposer(builder);
        }
        if (_showCreateGroup)
        {
            // The <dialog> element has to be in the tree before OnAfterRenderAsync can open it.
            // _showCreateGroup must therefore hold through a full render before the dialog
            // appears, and clearing the flag removes the element entirely.
            RenderCreateGroupDialog(builder);
        }
        if (_showEditCircleDialog)
        {
            // Opened the same way through _editGroupDialogRef. The typed name and description live
            // in _editingCircle, not in the element, so they remain in that field after the dialog
            // is removed until something else changes them.
            RenderEditGroupDialog(builder);
        }
        if (_showDeleteCircleConfirmDialog)
        {
            // The confirmation has its own flag and its own _isDeleteCircleConfirmDialogOpen
            // marker, so it can render and open while the edit dialog is still shown.
            RenderDeleteGroupConfirmDialog(builder);
        }
        // The target dialog is rendered on every pass, not only when it is open, because its
        // visibility is driven by the Visible parameter rather than by adding or removing the
        // component.
        RenderCommunityTargetDetailDialog(builder);
    }

    /// <summary>
    /// These two overloads wrap both sync and async handlers as click callbacks bound to this
    /// component. Blazor re-renders the component after each handler runs, or after the returned
    /// task completes.
    /// </summary>
    private EventCallback<MouseEventArgs> ClickCallback(Action handler)
        => EventCallback.Factory.Create<MouseEventArgs>(this, handler);

    /// <summary>
    /// A lambda such as () =&gt; SelectWorkspaceTabAsync(tab) fits both overloads. C# prefers this
    /// one because the lambda's Task result matches the delegate's return type, and Task-returning
    /// method groups such as ToggleUnreadOnlyAsync land here for the same reason.
    /// </summary>
    private EventCallback<MouseEventArgs> ClickCallback(Func<Task> handler)
        => EventCallback.Factory.Create<MouseEventArgs>(this, handler);

    /// <summary>
    /// Header card: an optional back button, the page title and subtitle, and a Browse targets
    /// link. Its frames take sequences 3 to 17.
    /// </summary>
    private void RenderHubHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "am-card am-card--hero overflow-hidden rounded-2xl border border-slate-200 bg-white shadow-sm dark:border-slate-800 dark:bg-slate-950");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "am-card__header flex items-start justify-between gap-3 border-b border-slate-100 p-4 dark:border-slate-800");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "min-w-0");
        // The back button appears for any non-blank returnUrl query value. Its text comes from
        // GetBackLabel and its click runs NavigateBack.
        if (HasReturnDestination)
        {
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "class", "am-primary-link mb-2 text-sm font-medium");
            builder.AddAttribute(12, "onclick", ClickCallback(NavigateBack));
            builder.AddContent(13, GetBackLabel());
            builder.CloseElement();
        }
        builder.AddMarkupContent(14, "<h1 class=\"am-card__title text-2xl font-semibold tracking-tight text-slate-950 dark:text-white\">Collaboration Hub</h1>\n");
        builder.AddMarkupContent(15, "<p class=\"am-card__subtitle\">Manage groups, messages, invites, and shared target work from one collaboration workspace.</p>");
        builder.CloseElement();
        builder.AddMarkupContent(16, "\n");
        // The link's text span is hidden below the sm breakpoint, leaving only the search icon, so
        // the aria-label and title keep an accessible name on narrow screens.
        builder.AddMarkupContent(17, "<a href=\"/targets/community\" class=\"am-primary-btn inline-flex shrink-0 items-center justify-center gap-2 rounded-xl px-3 py-2 text-sm font-medium shadow-sm\" aria-label=\"Browse targets\" title=\"Browse targets\"><span class=\"e-icons e-search text-sm\" aria-hidden=\"true\"></span>\n<span class=\"hidden sm:inline\">Browse targets</span></a>");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Count badges use two styles. alwaysShowCount tabs show a slate badge even at zero, while
    /// attention tabs show an amber badge only when the count is above zero.
    /// </summary>
    private void RenderWorkspaceTabButton(RenderTreeBuilder builder, CollaborationWorkspaceTab tab, string label, int count, bool alwaysShowCount)
    {
        // The button class comes from GetWorkspaceTabClass, which receives the tab being drawn.
        // The four tab buttons share sequences 24 to 31 and are told apart by position.
        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "type", "button");
        builder.AddAttribute(26, "class", GetWorkspaceTabClass(tab));
        // The tab is captured by value for each button, so every tab button selects its own tab.
        builder.AddAttribute(27, "onclick", ClickCallback(() => SelectWorkspaceTabAsync(tab)));
        // The newlines around the label are text content and collapse to spaces in normal HTML
        // flow.
        builder.AddContent(28, $"\n{label}\n");
        if (alwaysShowCount || count > 0)
        {
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", alwaysShowCount ? BadgeSlateClass : BadgeAmberClass);
            // The int count goes in as content, so a zero renders as the text 0 on the Groups and
            // Network tabs, where alwaysShowCount is true.
            builder.AddContent(31, count);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Shows a header with the invite total, then one card per pending invite with Accept and
    /// Decline buttons. Its frames take sequences 59 to 98.
    /// </summary>
    private void RenderPendingInvites(RenderTreeBuilder builder)
    {
        builder.OpenElement(59, "section");
        builder.AddAttribute(60, "class", "am-card am-card--attention rounded-2xl border border-amber-200 bg-amber-50/60 p-4 shadow-sm dark:border-amber-900 dark:bg-amber-950/20");
        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "flex flex-col gap-2 sm:flex-row sm:items-center sm:justify-between");
        builder.AddMarkupContent(63, "<div><div class=\"text-base font-semibold text-gray-900 dark:text-white\">Pending group invites</div></div>\n");
        builder.OpenElement(64, "span");
        builder.AddAttribute(65, "class", "rounded-full bg-amber-100 px-2.5 py-1 text-xs font-semibold text-amber-800 dark:bg-amber-950/50 dark:text-amber-200");
        // Renders the count followed by fixed text, for example 3 invite(s).
        builder.AddContent(66, _hub.PendingInvites.Count);
        builder.AddContent(67, " invite(s)");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(68, "\n");
        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "mt-3 grid gap-3 md:grid-cols-2");
        // Each foreach iteration has its own invite variable, so the Accept and Decline lambdas
        // capture that card's invite and not the last one in the list.
        foreach (var invite in _hub.PendingInvites)
        {
            builder.OpenElement(71, "article");
            builder.AddAttribute(72, "class", "rounded-2xl border border-amber-200 bg-white p-4 dark:border-amber-900 dark:bg-gray-900");
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "flex flex-col gap-3 md:flex-row md:items-start md:justify-between");
            builder.OpenElement(75, "div");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "font-semibold text-gray-900 dark:text-white");
            // AddContent writes the name as a text node, so markup characters in a group name are
            // displayed as typed, not interpreted.
            builder.AddContent(78, invite.Name);
            builder.CloseElement();
            builder.AddMarkupContent(79, "\n");
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "text-sm text-gray-500 dark:text-gray-400");
            builder.AddContent(82, "Admin: ");
            // An invite with no owner display name shows "Admin: Unknown".
            builder.AddContent(83, invite.OwnerDisplayName ?? "Unknown");
            builder.CloseElement();
            if (!string.IsNullOrWhiteSpace(invite.Description))
            {
                builder.OpenElement(84, "p");
                builder.AddAttribute(85, "class", "mt-2 text-sm text-gray-600 dark:text-gray-300");
                builder.AddContent(86, invite.Description);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(87, "\n");
            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "flex flex-wrap gap-2");
            builder.OpenElement(90, "button");
            builder.AddAttribute(91, "class", "rounded-xl border border-emerald-300 px-3 py-2 text-sm font-medium text-emerald-700 dark:border-emerald-900 dark:text-emerald-300");
            // Accept and Decline send the invite id together with the chosen membership status to
            // the same handler.
            builder.AddAttribute(92, "onclick", ClickCallback(() => RespondToInviteAsync(invite.Id, CommunityTargetCollaborationCircleMembershipStatus.Accepted)));
            builder.AddMarkupContent(93, "\nAccept\n");
            builder.CloseElement();
            builder.AddMarkupContent(94, "\n");
            builder.OpenElement(95, "button");
            builder.AddAttribute(96, "class", "rounded-xl border border-red-300 px-3 py-2 text-sm font-medium text-red-700 dark:border-red-900 dark:text-red-300");
            builder.AddAttribute(97, "onclick", ClickCallback(() => RespondToInviteAsync(invite.Id, CommunityTargetCollaborationCircleMembershipStatus.Declined)));
            builder.AddMarkupContent(98, "\nDecline\n");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the Your groups card: a header with the invite-link badge and the Create new group
    /// button, then either a guidance line or one card per group.
    /// </summary>
    private void RenderGroupsSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(103, "section");
        builder.AddAttribute(104, "class", "am-card rounded-2xl border border-slate-200 bg-white p-4 shadow-sm dark:border-slate-800 dark:bg-slate-950");
        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "flex flex-col gap-2 sm:flex-row sm:items-center sm:justify-between");
        builder.AddMarkupContent(107, "<div class=\"text-base font-semibold text-slate-950 dark:text-white\">Your groups</div>\n");
        builder.OpenElement(108, "div");
        builder.AddAttribute(109, "class", "flex flex-wrap items-center gap-2");
        // The badge reflects only that an invite code is present on the page. Nothing here
        // validates or redeems the code.
        if (!string.IsNullOrWhiteSpace(InviteCode))
        {
            builder.AddMarkupContent(110, "<div class=\"rounded-full bg-emerald-50 px-3 py-1 text-xs font-medium text-emerald-700 dark:bg-emerald-950/40 dark:text-emerald-300\">Invite link detected</div>");
        }
        builder.OpenElement(111, "button");
        builder.AddAttribute(112, "class", "inline-flex items-center gap-2 rounded-lg border border-slate-300 px-3 py-2 text-sm font-medium text-slate-700 hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-800");
        // Create new group hands off to OpenCreateGroupDialog. The dialog element itself is added
        // by RenderCreateGroupDialog while _showCreateGroup is true.
        builder.AddAttribute(113, "onclick", ClickCallback(OpenCreateGroupDialog));
        builder.AddMarkupContent(114, "<svg class=\"h-4 w-4\" viewBox=\"0 0 20 20\" fill=\"currentColor\" aria-hidden=\"true\"><path fill-rule=\"evenodd\" d=\"M10 3.25a.75.75 0 0 1 .75.75v5.25H16a.75.75 0 0 1 0 1.5h-5.25V16a.75.75 0 0 1-1.5 0v-5.25H4a.75.75 0 0 1 0-1.5h5.25V4a.75.75 0 0 1 .75-.75Z\" clip-rule=\"evenodd\"></path></svg>\n");
        builder.AddMarkupContent(115, "<span>Create new group</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // An empty group list shows guidance instead of cards.
        if (AllGroups.Count == 0)
        {
            builder.AddMarkupContent(116, "<div class=\"mt-4 text-sm text-gray-500 dark:text-gray-400\">No groups yet. Use “Create new group” above when you want a recurring collaborator set.</div>");
        }
        else
        {
            // AllGroups is rebuilt on each access, so this section sorts and deduplicates the
            // group list twice per render, once for the count check and once for the loop. The
            // Groups tab badge does it a third time.
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "mt-4 space-y-4");
            foreach (var circle in AllGroups)
            {
                // Cards follow AllGroups order: groups the user owns first, then by name.
                RenderGroupCard(builder, circle);
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one group card. The header toggles expansion, and the invite and member sections
    /// appear only when the card is expanded.
    /// </summary>
    private void RenderGroupCard(RenderTreeBuilder builder, CommunityTargetCollaborationCircleDto circle)
    {
        // The current user's membership row, if any, decides whether "Leave Group" is offered. If
        // there is no row, no leave button is shown.
        var currentUserMembership = circle.Members.FirstOrDefault(m => m.IsCurrentUser);
        // Expansion comes from _expandedGroupIds. After a load, SyncExpandedGroups adds every
        // group id when there is at most one group, so a single group renders expanded without a
        // click.
        var isExpanded = IsGroupExpanded(circle.Id);
        // The role check drives the Admin/Member badge. Combined with the invite permission on the
        // next statement, it also decides whether the invite controls appear.
        var isAdmin = circle.CurrentUserRole == CommunityTargetCollaborationCircleRole.Admin;
        // Inviting requires both the server's CurrentUserCanInviteMembers permission and the Admin
        // role. A member who has the permission without being an admin sees no invite controls.
        var canInvite = circle.CurrentUserCanInviteMembers && isAdmin;

        builder.OpenElement(119, "article");
        builder.AddAttribute(120, "class", "rounded-xl border border-slate-200 p-3 dark:border-slate-800");
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "mb-4 flex flex-col gap-3 sm:flex-row sm:items-start sm:justify-between");
        builder.OpenElement(123, "div");
        builder.OpenElement(124, "button");
        builder.AddAttribute(125, "type", "button");
        builder.AddAttribute(126, "class", "flex flex-wrap items-center gap-2 text-left");
        // The header button flips this circle's id in and out of _expandedGroupIds.
        // SyncExpandedGroups keeps the id across reloads as long as the group still exists.
        builder.AddAttribute(127, "onclick", ClickCallback(() => ToggleGroupExpanded(circle.Id)));
        builder.OpenElement(128, "div");
        builder.AddAttribute(129, "class", "text-base font-semibold text-gray-900 dark:text-white");
        builder.AddContent(130, circle.Name);
        builder.CloseElement();
        builder.AddMarkupContent(131, "\n");
        builder.OpenElement(132, "span");
        // Admins get the soft primary badge with a border, and everyone else gets the grey Member
        // badge.
        builder.AddAttribute(133, "class", "rounded-full px-2.5 py-1 text-xs font-medium " + (isAdmin ? "am-primary-soft-badge border" : "bg-gray-100 text-gray-700 dark:bg-gray-800 dark:text-gray-200"));
        builder.AddContent(134, isAdmin ? "Admin" : "Member");
        builder.CloseElement();
        builder.AddMarkupContent(135, "\n");
        builder.OpenElement(136, "span");
        // The chevron turns upside down through rotate-180 when the card is expanded, and
        // transition-transform animates the change.
        builder.AddAttribute(137, "class", "inline-flex h-7 w-7 items-center justify-center rounded-full border border-slate-300 text-slate-500 transition-transform dark:border-slate-700 dark:text-slate-300 " + (isExpanded ? "rotate-180" : string.Empty));
        builder.AddMarkupContent(138, "<svg class=\"h-3.5 w-3.5\" viewBox=\"0 0 20 20\" fill=\"currentColor\" aria-hidden=\"true\"><path fill-rule=\"evenodd\" d=\"M5.23 7.21a.75.75 0 0 1 1.06.02L10 11.168l3.71-3.938a.75.75 0 1 1 1.08 1.04l-4.25 4.5a.75.75 0 0 1-1.08 0l-4.25-4.5a.75.75 0 0 1 .02-1.06Z\" clip-rule=\"evenodd\"></path></svg>");
        builder.CloseElement();
        builder.CloseElement();
        // The owner link is skipped for groups the current user owns, and whenever either the
        // display name or the username is missing.
        if (!string.IsNullOrWhiteSpace(circle.OwnerDisplayName) && !circle.IsOwnedByCurrentUser && !string.IsNullOrWhiteSpace(circle.OwnerUserName))
        {
            // Shown only for groups owned by someone else where both owner names are present. The
            // click opens the owner's profile by username.
            builder.OpenElement(139, "button");
            builder.AddAttribute(140, "class", "am-primary-hover-text mt-1 text-sm text-gray-500 dark:text-gray-400");
            builder.AddAttribute(141, "onclick", ClickCallback(() => OpenUserProfile(circle.OwnerUserName)));
            builder.AddMarkupContent(142, "\nAdmin: ");
            builder.AddContent(143, circle.OwnerDisplayName);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(circle.Description))
        {
            builder.OpenElement(144, "p");
            builder.AddAttribute(145, "class", "mt-1 text-sm text-gray-500 dark:text-gray-400");
            builder.AddContent(146, circle.Description);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(147, "\n");
        builder.OpenElement(148, "div");
        builder.AddAttribute(149, "class", "flex flex-wrap gap-2");
        // Edit Group is gated by CurrentUserCanManageMembers alone, independent of the Admin role
        // check used for the invite controls.
        if (circle.CurrentUserCanManageMembers)
        {
            builder.OpenElement(150, "button");
            builder.AddAttribute(151, "class", "rounded-xl border border-slate-300 px-3 py-1.5 text-xs font-medium text-slate-700 hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-800");
            // The whole circle DTO is passed, which gives OpenEditCircleDialog the group's current
            // values to put into the edit form.
            builder.AddAttribute(152, "onclick", ClickCallback(() => OpenEditCircleDialog(circle)));
            builder.AddMarkupContent(153, "<span class=\"inline-flex items-center gap-1.5\"><svg class=\"h-3.5 w-3.5\" viewBox=\"0 0 20 20\" fill=\"currentColor\" aria-hidden=\"true\"><path d=\"M4 13.5V16h2.5l7.37-7.37-2.5-2.5L4 13.5Zm11.71-6.79a1 1 0 0 0 0-1.42l-1-1a1 1 0 0 0-1.42 0l-1.17 1.17 2.5 2.5 1.09-1.25Z\"></path></svg>\n<span>Edit Group</span></span>");
            builder.CloseElement();
        }
        if (currentUserMembership?.CanLeave == true)
        {
            builder.OpenElement(154, "button");
            builder.AddAttribute(155, "class", "rounded-xl border border-amber-300 px-3 py-1.5 text-xs font-medium text-amber-700 dark:border-amber-900 dark:text-amber-300");
            // currentUserMembership is known to be non-null here, because CanLeave == true was
            // checked on a non-null value. Leaving reuses the remove-member call with the current
            // user's own id.
            builder.AddAttribute(156, "onclick", ClickCallback(() => RemoveMemberAsync(circle.Id, currentUserMembership.UserId)));
            builder.AddMarkupContent(157, "\nLeave Group\n");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // The invite controls render only when the card is expanded, in addition to the permission
        // check. Collapsed cards never show them.
        if (isExpanded && canInvite)
        {
            // The invite area holds the username box, the Invite and Share Invite buttons, and a
            // suggestion list when suggestions exist.
            builder.OpenElement(158, "div");
            builder.AddAttribute(159, "class", "mt-4 flex flex-col gap-2");
            builder.OpenElement(160, "div");
            builder.AddAttribute(161, "class", "flex flex-col gap-2 sm:flex-row sm:flex-wrap sm:items-center");
            builder.OpenElement(162, "input");
            builder.AddAttribute(163, "class", "flex-1 rounded-xl border border-gray-300 bg-white px-3 py-2 text-sm dark:border-gray-700 dark:bg-gray-800 dark:text-white");
            builder.AddAttribute(164, "placeholder", "Invite by username");
            // The box value is read from the per-circle invite dictionary. SyncEditors resets
            // every entry to null on each load, so a typed name is cleared after a reload.
            builder.AddAttribute(165, "value", GetInviteUserName(circle.Id));
            // Input is tracked per circle id, so typing in one group's invite box does not change
            // another's value or suggestions.
            builder.AddAttribute(166, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, args => OnCircleInviteInputAsync(circle.Id, args)));
            builder.CloseElement();
            builder.AddMarkupContent(167, "\n");
            builder.OpenElement(168, "button");
            builder.AddAttribute(169, "class", "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium sm:min-w-[7rem]");
            // InviteToCircleAsync receives only the circle id, not the typed text.
            builder.AddAttribute(170, "onclick", ClickCallback(() => InviteToCircleAsync(circle.Id)));
            builder.AddMarkupContent(171, "\nInvite\n");
            builder.CloseElement();
            // Share Invite appears only when the group has a non-blank InviteCode.
            // ShareInviteLinkAsync receives the whole circle.
            if (!string.IsNullOrWhiteSpace(circle.InviteCode))
            {
                builder.OpenElement(172, "button");
                builder.AddAttribute(173, "class", "inline-flex items-center justify-center gap-2 rounded-xl border border-gray-300 px-4 py-2 text-sm font-medium text-gray-700 hover:bg-gray-50 dark:border-gray-700 dark:text-gray-200 dark:hover:bg-gray-800");
                builder.AddAttribute(174, "onclick", ClickCallback(() => ShareInviteLinkAsync(circle)));
                builder.AddMarkupContent(175, "<span class=\"e-icons e-link text-xs\" aria-hidden=\"true\"></span>\n");
                builder.AddMarkupContent(176, "<span>Share Invite</span>");
                builder.CloseElement();
            }
            builder.CloseElement();

            // GetCircleInviteSuggestions is called once for the count check and again for the
            // loop. Both calls must return the same list within a single render.
            if (GetCircleInviteSuggestions(circle.Id).Count > 0)
            {
                builder.OpenElement(177, "div");
                builder.AddAttribute(178, "class", "community-message-recipient-list");
                foreach (var suggestion in GetCircleInviteSuggestions(circle.Id))
                {
                    builder.OpenElement(179, "button");
                    builder.AddAttribute(180, "type", "button");
                    builder.AddAttribute(181, "class", "community-message-recipient-option");
                    // Choosing a suggestion calls ApplyCircleInviteSuggestion with this circle's
                    // id and the picked suggestion.
                    builder.AddAttribute(182, "onclick", ClickCallback(() => ApplyCircleInviteSuggestion(circle.Id, suggestion)));
                    // A non-blank ProfileImageUrl gives a lazily loaded image with the username as
                    // alt text. Otherwise a round text avatar from GetCommunityUserAvatarText is
                    // drawn in its place.
                    if (!string.IsNullOrWhiteSpace(suggestion.ProfileImageUrl))
                    {
                        builder.OpenElement(183, "img");
                        builder.AddAttribute(184, "src", suggestion.ProfileImageUrl);
                        builder.AddAttribute(185, "loading", "lazy");
                        builder.AddAttribute(186, "alt", suggestion.UserName);
                        builder.AddAttribute(187, "class", "community-message-recipient-avatar");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(188, "span");
                        builder.AddAttribute(189, "class", "community-message-recipient-avatar community-message-recipient-avatar--fallback");
                        builder.AddContent(190, GetCommunityUserAvatarText(suggestion));
                        builder.CloseElement();
                    }
                    builder.OpenElement(191, "span");
                    builder.AddAttribute(192, "class", "min-w-0 flex-1");
                    builder.OpenElement(193, "span");
                    builder.AddAttribute(194, "class", "community-message-recipient-option-primary");
                    // The username is shown with an @ prefix. The public label, when present and
                    // different, goes on the line below.
                    builder.AddContent(195, "@" + suggestion.UserName);
                    builder.CloseElement();
                    // The secondary label is dropped when it only repeats the username, compared
                    // case-insensitively. For example, a label of "Alice" next to the username
                    // "alice" is not shown.
                    if (!string.IsNullOrWhiteSpace(suggestion.PublicLabel)
                        && !string.Equals(suggestion.PublicLabel, suggestion.UserName, StringComparison.OrdinalIgnoreCase))
                    {
                        builder.OpenElement(196, "span");
                        builder.AddAttribute(197, "class", "community-message-recipient-option-secondary");
                        builder.AddContent(198, suggestion.PublicLabel);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The member list renders for every expanded card, whatever the user's invite permission.
        if (isExpanded)
        {
            builder.OpenElement(199, "div");
            builder.AddAttribute(200, "class", "mt-4");
            builder.OpenElement(201, "div");
            builder.AddAttribute(202, "class", "mb-2 flex flex-wrap items-center justify-between gap-2");
            builder.AddMarkupContent(203, "<div class=\"text-sm font-semibold text-slate-950 dark:text-white\">Members</div>\n");
            builder.OpenElement(204, "span");
            builder.AddAttribute(205, "class", "am-primary-soft-badge rounded-full border px-2.5 py-1 text-xs font-medium");
            // This number comes from the DTO's ActiveMemberCount, not from the rows below, which
            // list every member whatever their Status.
            builder.AddContent(206, circle.ActiveMemberCount);
            builder.AddContent(207, " active member(s)");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(208, "\n");
            builder.OpenElement(209, "div");
            builder.AddAttribute(210, "class", "space-y-2");
            foreach (var member in circle.Members)
            {
                builder.OpenElement(211, "div");
                builder.AddAttribute(212, "class", "flex flex-col gap-3 rounded-xl border border-gray-200 px-3 py-3 text-sm dark:border-gray-700 lg:flex-row lg:items-center lg:justify-between");
                builder.OpenElement(213, "div");
                builder.OpenElement(214, "div");
                builder.AddAttribute(215, "class", "flex flex-wrap items-center gap-2");
                // A member name becomes a profile link only when both the display name and the
                // username are present. Otherwise the member is shown as "Unknown".
                if (!string.IsNullOrWhiteSpace(member.UserDisplayName) && !string.IsNullOrWhiteSpace(member.UserName))
                {
                    builder.OpenElement(216, "button");
                    builder.AddAttribute(217, "class", "am-primary-hover-text font-medium text-gray-900 dark:text-white");
                    builder.AddAttribute(218, "onclick", ClickCallback(() => OpenUserProfile(member.UserName)));
                    builder.AddContent(219, member.UserDisplayName);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(220, "<div class=\"font-medium text-gray-900 dark:text-white\">Unknown</div>");
                }
                builder.OpenElement(221, "span");
                // Both the role badge class and its text come from helpers that receive the whole
                // member.
                builder.AddAttribute(222, "class", GetGroupMemberRoleBadgeClass(member));
                builder.AddContent(223, GetGroupMemberRoleLabel(member));
                builder.CloseElement();
                builder.AddMarkupContent(224, "\n");
                builder.OpenElement(225, "span");
                builder.AddAttribute(226, "class", "rounded-full bg-gray-100 px-2.5 py-1 text-xs font-medium text-gray-700 dark:bg-gray-800 dark:text-gray-200");
                // Status is added as an object, so the badge shows its ToString text.
                builder.AddContent(227, member.Status);
                builder.CloseElement();
                builder.CloseElement();
                // The invited-by line appears only when InvitedByDisplayName is non-blank.
                if (!string.IsNullOrWhiteSpace(member.InvitedByDisplayName))
                {
                    builder.OpenElement(228, "div");
                    builder.AddAttribute(229, "class", "mt-1 text-xs text-gray-500 dark:text-gray-400");
                    builder.AddContent(230, "Invited by ");
                    builder.AddContent(231, member.InvitedByDisplayName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(232, "\n");
                builder.OpenElement(233, "div");
                builder.AddAttribute(234, "class", "flex flex-wrap gap-2");
                // Members can be messaged only when they are not the current user and have a
                // username.
                if (!member.IsCurrentUser && !string.IsNullOrWhiteSpace(member.UserName))
                {
                    builder.OpenElement(235, "button");
                    builder.AddAttribute(236, "class", "am-primary-outline rounded-xl border px-3 py-1.5 text-xs font-medium");
                    // Message pre-fills the direct-message recipient with this member's username
                    // and display name.
                    builder.AddAttribute(237, "onclick", ClickCallback(() => PrefillDirectMessageRecipient(member.UserName, member.UserDisplayName)));
                    builder.AddMarkupContent(238, "\nMessage\n");
                    builder.CloseElement();
                }
                if (member.CanChangeRole)
                {
                    builder.OpenElement(239, "button");
                    builder.AddAttribute(240, "class", "rounded-xl border border-violet-300 px-3 py-1.5 text-xs font-medium text-violet-700 dark:border-violet-900 dark:text-violet-300");
                    // The role button flips the role: an admin becomes a member and a member
                    // becomes an admin. Its label is derived from the same IsAdmin flag.
                    builder.AddAttribute(241, "onclick", ClickCallback(() => UpdateMemberRoleAsync(
                        circle.Id,
                        member.UserId,
                        member.IsAdmin ? CommunityTargetCollaborationCircleRole.Member : CommunityTargetCollaborationCircleRole.Admin)));
                    builder.AddContent(242, member.IsAdmin ? "Make Member" : "Make Admin");
                    builder.CloseElement();
                }
                // Remove calls the same RemoveMemberAsync as Leave Group, here with the listed
                // member's id rather than the current user's.
                if (member.CanRemove)
                {
                    builder.OpenElement(243, "button");
                    builder.AddAttribute(244, "class", "rounded-xl border border-red-300 px-3 py-1.5 text-xs font-medium text-red-700 dark:border-red-900 dark:text-red-300");
                    builder.AddAttribute(245, "onclick", ClickCallback(() => RemoveMemberAsync(circle.Id, member.UserId)));
                    builder.AddMarkupContent(246, "\nRemove\n");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Overview card: a plan-dependent subtitle, then either an empty notice or one card per
    /// RelevantProjects entry, in the order the hub returned them.
    /// </summary>
    private void RenderOverviewSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(247, "section");
        builder.AddAttribute(248, "class", "rounded-2xl border border-slate-200 bg-white p-4 shadow-sm dark:border-slate-800 dark:bg-slate-950");
        builder.OpenElement(249, "div");
        builder.AddAttribute(250, "class", "flex flex-col gap-2 sm:flex-row sm:items-center sm:justify-between");
        builder.OpenElement(251, "div");
        builder.AddMarkupContent(252, "<div class=\"text-base font-semibold text-slate-950 dark:text-white\">Overview</div>\n");
        builder.OpenElement(253, "div");
        builder.AddAttribute(254, "class", "mt-0.5 text-sm text-slate-500 dark:text-slate-400");
        // Paid plans see wording about targets and projects, and free plans see wording about
        // invites, messages and contacts.
        builder.AddContent(255, HasPaidAccess
            ? "Your active collaboration targets, invites, and projects that currently need attention."
            : "Your group invites, messages, and collaboration contacts in one place.");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // An overview with no projects shows a notice instead of an empty grid. Free-plan users
        // reach this branch whenever no projects are returned for them.
        if (_hub.RelevantProjects.Count == 0)
        {
            builder.AddMarkupContent(256, "<div class=\"mt-4 text-sm text-gray-500 dark:text-gray-400\">No collaboration projects are currently tied to you.</div>");
        }
        else
        {
            builder.OpenElement(257, "div");
            builder.AddAttribute(258, "class", "mt-4 grid gap-3 xl:grid-cols-2");
            foreach (var project in _hub.RelevantProjects)
            {
                RenderOverviewProjectCard(builder, project);
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Renders a project card with badges, owner, partner progress and up to four contributor rows.
    /// The Open button shows the target in the modal dialog.
    /// </summary>
    private void RenderOverviewProjectCard(RenderTreeBuilder builder, CommunityTargetCollaborationProjectListItemDto project)
    {
        builder.OpenElement(259, "article");
        // GetOverviewProjectCardClass picks one border style, but the badges below are decided
        // separately. An owned project with 2 pending applications and 1 unread chat message gets
        // the sky card style and still shows both the amber and the sky badge.
        builder.AddAttribute(260, "class", GetOverviewProjectCardClass(project));
        builder.OpenElement(261, "div");
        builder.AddAttribute(262, "class", "flex flex-col gap-3 md:flex-row md:items-start md:justify-between");
        builder.OpenElement(263, "div");
        builder.AddAttribute(264, "class", "min-w-0");
        builder.OpenElement(265, "div");
        builder.AddAttribute(266, "class", "flex flex-wrap items-center gap-2");
        builder.OpenElement(267, "div");
        builder.AddAttribute(268, "class", "font-semibold text-gray-900 dark:text-white");
        builder.AddContent(269, project.CommunityTargetName);
        builder.CloseElement();
        builder.AddMarkupContent(270, "\n");
        builder.OpenElement(271, "span");
        builder.AddAttribute(272, "class", "rounded-full bg-slate-200/80 px-2.5 py-1 text-[11px] font-medium text-slate-700 dark:bg-slate-800 dark:text-slate-200");
        // RoleLabel is displayed as the DTO provides it.
        builder.AddContent(273, project.RoleLabel);
        builder.CloseElement();
        // Pending applications are shown only to the owner. Counts of exactly 1 use the singular
        // wording.
        if (project.IsOwnedByCurrentUser && project.PendingApplicationCount > 0)
        {
            builder.OpenElement(274, "span");
            builder.AddAttribute(275, "class", "rounded-full bg-amber-100 px-2.5 py-1 text-[11px] font-semibold text-amber-800 dark:bg-amber-950/40 dark:text-amber-200");
            // For example, a count of 4 reads 4 pending applications.
            builder.AddContent(276, project.PendingApplicationCount == 1
                ? "1 pending application"
                : $"{project.PendingApplicationCount} pending applications");
            builder.CloseElement();
        }
        if (project.UnreadProjectChatCount > 0)
        {
            builder.OpenElement(277, "span");
            builder.AddAttribute(278, "class", "rounded-full bg-sky-100 px-2.5 py-1 text-[11px] font-semibold text-sky-800 dark:bg-sky-950/40 dark:text-sky-200");
            // Likewise, 1 reads 1 unread chat message and 5 reads 5 unread chat messages.
            builder.AddContent(279, project.UnreadProjectChatCount == 1
                ? "1 unread chat message"
                : $"{project.UnreadProjectChatCount} unread chat messages");
            builder.CloseElement();
        }
        builder.CloseElement();

        // The owner name becomes a profile link only when a username exists. It falls back to the
        // username and then to "Unknown" for display.
        if (!string.IsNullOrWhiteSpace(project.OwnerUserName))
        {
            builder.OpenElement(280, "button");
            builder.AddAttribute(281, "class", "am-primary-hover-text text-sm text-gray-500 dark:text-gray-400");
            builder.AddAttribute(282, "onclick", ClickCallback(() => OpenUserProfile(project.OwnerUserName)));
            builder.AddMarkupContent(283, "\nOwner: ");
            // The ?? falls back to the username only when the display name is null.
            builder.AddContent(284, project.OwnerDisplayName ?? project.OwnerUserName);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(285, "div");
            builder.AddAttribute(286, "class", "text-sm text-gray-500 dark:text-gray-400");
            builder.AddContent(287, "Owner: ");
            builder.AddContent(288, project.OwnerDisplayName ?? "Unknown");
            builder.CloseElement();
        }

        // The access label is hidden when it equals the owner phrase "You own this project.",
        // compared case-insensitively, so owners do not see a line that repeats their role. Any
        // other wording is shown.
        if (!string.Equals(project.AccessLabel, "You own this project.", StringComparison.OrdinalIgnoreCase))
        {
            builder.OpenElement(289, "div");
            builder.AddAttribute(290, "class", "mt-2 text-sm text-gray-600 dark:text-gray-300");
            builder.AddContent(291, project.AccessLabel);
            builder.CloseElement();
        }

        builder.OpenElement(292, "div");
        builder.AddAttribute(293, "class", "mt-2 flex flex-wrap items-center gap-x-3 gap-y-1 text-xs text-slate-500 dark:text-slate-400");
        // Only a "Closed" status is displayed. Other statuses produce no text here, and the
        // comparison is against the exact label string.
        if (string.Equals(GetProjectStatusLabel(project.Status), "Closed", StringComparison.Ordinal))
        {
            builder.OpenElement(294, "span");
            builder.AddContent(295, GetProjectStatusLabel(project.Status));
            builder.CloseElement();
        }
        // Shows accepted against desired partners, for example 2 / 5 partners.
        builder.OpenElement(296, "span");
        builder.AddContent(297, project.AcceptedPartnerCount);
        builder.AddContent(298, " / ");
        builder.AddContent(299, project.DesiredPartnerCount);
        builder.AddContent(300, " partners");
        builder.CloseElement();
        // The Updated entry is left out when UpdatedAt has no value. FormatLocalizedDate gives a
        // date without a time.
        if (project.UpdatedAt.HasValue)
        {
            builder.OpenElement(301, "span");
            builder.AddContent(302, "Updated ");
            builder.AddContent(303, FormatLocalizedDate(project.UpdatedAt.Value));
            builder.CloseElement();
        }
        builder.CloseElement();

        // The Contribution panel renders only when the summary has at least one entry.
        if (project.ContributionSummary.Count > 0)
        {
            builder.OpenElement(304, "div");
            builder.AddAttribute(305, "class", "mt-3 rounded-xl border border-slate-200/80 bg-white/70 p-2.5 dark:border-slate-800 dark:bg-slate-950/40");
            builder.AddMarkupContent(306, "<div class=\"mb-2 text-[11px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Contribution</div>\n");
            builder.OpenElement(307, "div");
            builder.AddAttribute(308, "class", "grid gap-2");
            // At most four contributors are listed. The rest are summarised as a count, so with
            // seven contributors the card shows four rows and "+3 more contributor(s)".
            foreach (var contribution in project.ContributionSummary.Take(4))
            {
                builder.OpenElement(309, "div");
                builder.AddAttribute(310, "class", "flex items-center gap-2.5 rounded-lg px-1 py-1");
                // ProgressCircle gets the raw completion percentage, with a fixed size of 38px and
                // a stroke width of 4.
                builder.OpenComponent<ProgressCircle>(311);
                builder.AddComponentParameter(312, "Percentage", contribution.AssignedGoalCompletionPercent);
                builder.AddComponentParameter(313, "SizePx", 38);
                builder.AddComponentParameter(314, "StrokeWidth", 4);
                // The label rounds the percentage to a whole number. For example, 66.6 becomes
                // "67%", while the progress circle receives the unrounded value.
                builder.AddComponentParameter(315, "Label", $"{Math.Round(contribution.AssignedGoalCompletionPercent):0}%");
                builder.AddComponentParameter(316, "LabelClass", "!text-[10px]");
                builder.CloseComponent();
                builder.AddMarkupContent(317, "\n");
                builder.OpenElement(318, "div");
                builder.AddAttribute(319, "class", "min-w-0 flex-1");
                builder.OpenElement(320, "div");
                builder.AddAttribute(321, "class", "truncate text-sm font-medium text-slate-800 dark:text-slate-100");
                builder.AddContent(322, GetProjectContributorLabel(contribution));
                builder.CloseElement();
                builder.AddMarkupContent(323, "\n");
                builder.OpenElement(324, "div");
                builder.AddAttribute(325, "class", "text-xs text-slate-500 dark:text-slate-400");
                // Both sides go through FormatExposureTotal: accepted exposure seconds on the left
                // and assigned goal seconds on the right.
                builder.AddContent(326, FormatExposureTotal(contribution.AcceptedExposureSeconds));
                builder.AddContent(327, " / ");
                builder.AddContent(328, FormatExposureTotal(contribution.AssignedGoalSeconds));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            if (project.ContributionSummary.Count > 4)
            {
                builder.OpenElement(329, "div");
                builder.AddAttribute(330, "class", "px-1 text-xs text-slate-500 dark:text-slate-400");
                builder.AddMarkupContent(331, "\n+");
                builder.AddContent(332, project.ContributionSummary.Count - 4);
                builder.AddMarkupContent(333, " more contributor(s)\n");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(334, "\n");
        builder.OpenElement(335, "div");
        builder.AddAttribute(336, "class", "flex flex-wrap gap-2");
        builder.OpenElement(337, "button");
        builder.AddAttribute(338, "class", "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium");
        // Open uses the same in-page target dialog call as the review project labels, passing the
        // target id, its name and true.
        builder.AddAttribute(339, "onclick", ClickCallback(() => OpenCommunityTargetDialogFromHub(project.CommunityTargetId, project.CommunityTargetName, true)));
        builder.AddMarkupContent(340, "\nOpen\n");
        builder.CloseElement();
        // Messaging the owner is offered only to non-owners, and only when the owner has a
        // username.
        if (!project.IsOwnedByCurrentUser && !string.IsNullOrWhiteSpace(project.OwnerUserName))
        {
            builder.OpenElement(341, "button");
            builder.AddAttribute(342, "class", "rounded-xl border border-gray-300 px-4 py-2 text-sm font-medium text-gray-700 hover:bg-gray-50 dark:border-gray-700 dark:text-gray-200 dark:hover:bg-gray-800");
            // Message Owner pre-fills the owner's username and display name into the
            // direct-message flow.
            builder.AddAttribute(343, "onclick", ClickCallback(() => PrefillDirectMessageRecipient(project.OwnerUserName, project.OwnerDisplayName)));
            builder.AddMarkupContent(344, "\nMessage Owner\n");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Network tab: trusted and not-yet-trusted collaborator lists, side by side at xl, each with a
    /// count and an empty-state hint, followed by the received reviews when there are any.
    /// </summary>
    private void RenderNetworkSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(347, "section");
        builder.AddAttribute(348, "class", "rounded-2xl border border-slate-200 bg-white p-4 shadow-sm dark:border-slate-800 dark:bg-slate-950");
        builder.AddMarkupContent(349, "<div class=\"text-base font-semibold text-slate-950 dark:text-white\">Collaborator network</div>\n");
        builder.OpenElement(350, "div");
        builder.AddAttribute(351, "class", "mt-4 grid gap-3 xl:grid-cols-2");

        builder.OpenElement(352, "div");
        builder.AddAttribute(353, "class", "rounded-xl border border-slate-200 p-3 dark:border-slate-800");
        builder.OpenElement(354, "div");
        builder.AddAttribute(355, "class", "flex items-center justify-between gap-3");
        builder.AddMarkupContent(356, "<div class=\"font-semibold text-gray-900 dark:text-white\">Trusted Collaborators</div>\n");
        builder.OpenElement(357, "span");
        builder.AddAttribute(358, "class", "rounded-full bg-emerald-50 px-2.5 py-1 text-xs font-medium text-emerald-700 dark:bg-emerald-950/40 dark:text-emerald-300");
        // This count and the one on the Not Yet Trusted list add up to the Network tab badge.
        builder.AddContent(359, _hub.TrustedCollaborators.Count);
        builder.CloseElement();
        builder.CloseElement();
        if (_hub.TrustedCollaborators.Count == 0)
        {
            builder.AddMarkupContent(360, "<div class=\"mt-3 text-sm text-gray-500 dark:text-gray-400\">Trusted collaborators will appear here after you mark good partners as trusted.</div>");
        }
        else
        {
            builder.OpenElement(361, "div");
            builder.AddAttribute(362, "class", "mt-3 space-y-3");
            foreach (var collaborator in _hub.TrustedCollaborators)
            {
                builder.OpenElement(363, "article");
                builder.AddAttribute(364, "class", "rounded-xl border border-slate-200 p-3 dark:border-slate-800");
                builder.OpenElement(365, "div");
                builder.AddAttribute(366, "class", "flex items-start justify-between gap-3");
                builder.OpenElement(367, "div");
                // A trusted collaborator's name links to their profile only when both the display
                // name and the username exist. Removal is always offered, since it works by user
                // id.
                if (!string.IsNullOrWhiteSpace(collaborator.UserDisplayName) && !string.IsNullOrWhiteSpace(collaborator.UserName))
                {
                    builder.OpenElement(368, "button");
                    builder.AddAttribute(369, "class", "am-primary-hover-text font-semibold text-gray-900 dark:text-white");
                    builder.AddAttribute(370, "onclick", ClickCallback(() => OpenUserProfile(collaborator.UserName)));
                    builder.AddContent(371, collaborator.UserDisplayName);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(372, "div");
                    builder.AddAttribute(373, "class", "font-semibold text-gray-900 dark:text-white");
                    // This branch also covers a display name with no username. The name is shown
                    // as plain text, and Unknown appears only when the display name is null.
                    builder.AddContent(374, collaborator.UserDisplayName ?? "Unknown");
                    builder.CloseElement();
                }
                // The source target line appears only with a non-blank
                // AddedFromCommunityTargetName.
                if (!string.IsNullOrWhiteSpace(collaborator.AddedFromCommunityTargetName))
                {
                    builder.OpenElement(375, "div");
                    builder.AddAttribute(376, "class", "text-sm text-gray-500 dark:text-gray-400");
                    builder.AddContent(377, "Added from ");
                    builder.AddContent(378, collaborator.AddedFromCommunityTargetName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(379, "\n");
                builder.OpenElement(380, "div");
                builder.AddAttribute(381, "class", "flex flex-wrap gap-2");
                // Message needs a username because PrefillDirectMessageRecipient is given one.
                if (!string.IsNullOrWhiteSpace(collaborator.UserName))
                {
                    builder.OpenElement(382, "button");
                    builder.AddAttribute(383, "class", "am-primary-outline rounded-xl border px-3 py-1.5 text-xs font-medium");
                    builder.AddAttribute(384, "onclick", ClickCallback(() => PrefillDirectMessageRecipient(collaborator.UserName, collaborator.UserDisplayName)));
                    builder.AddMarkupContent(385, "\nMessage\n");
                    builder.CloseElement();
                }
                builder.OpenElement(386, "button");
                builder.AddAttribute(387, "class", "rounded-xl border border-red-300 px-3 py-1.5 text-xs font-medium text-red-700 dark:border-red-900 dark:text-red-300");
                builder.AddAttribute(388, "onclick", ClickCallback(() => RemoveTrustedCollaboratorAsync(collaborator.UserId)));
                builder.AddMarkupContent(389, "\nRemove\n");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(390, "\n\n");
        builder.OpenElement(391, "div");
        builder.AddAttribute(392, "class", "rounded-xl border border-slate-200 p-3 dark:border-slate-800");
        builder.OpenElement(393, "div");
        builder.AddAttribute(394, "class", "flex items-center justify-between gap-3");
        builder.AddMarkupContent(395, "<div class=\"font-semibold text-gray-900 dark:text-white\">Not Yet Trusted</div>\n");
        builder.OpenElement(396, "span");
        builder.AddAttribute(397, "class", "rounded-full bg-gray-100 px-2.5 py-1 text-xs font-medium text-gray-700 dark:bg-gray-800 dark:text-gray-200");
        builder.AddContent(398, _hub.OtherCollaborators.Count);
        builder.CloseElement();
        builder.CloseElement();
        if (_hub.OtherCollaborators.Count == 0)
        {
            builder.AddMarkupContent(399, "<div class=\"mt-3 text-sm text-gray-500 dark:text-gray-400\">Recent accepted collaborators that are not trusted yet will show up here.</div>");
        }
        else
        {
            builder.OpenElement(400, "div");
            builder.AddAttribute(401, "class", "mt-3 space-y-3");
            // Same card layout as the trusted list, with the last project and last collaboration
            // date in place of the source target, and Mark Trusted in place of Remove.
            foreach (var collaborator in _hub.OtherCollaborators)
            {
                builder.OpenElement(402, "article");
                builder.AddAttribute(403, "class", "rounded-xl border border-slate-200 p-3 dark:border-slate-800");
                builder.OpenElement(404, "div");
                builder.AddAttribute(405, "class", "flex items-start justify-between gap-3");
                builder.OpenElement(406, "div");
                if (!string.IsNullOrWhiteSpace(collaborator.UserDisplayName) && !string.IsNullOrWhiteSpace(collaborator.UserName))
                {
                    builder.OpenElement(407, "button");
                    builder.AddAttribute(408, "class", "am-primary-hover-text font-semibold text-gray-900 dark:text-white");
                    builder.AddAttribute(409, "onclick", ClickCallback(() => OpenUserProfile(collaborator.UserName)));
                    builder.AddContent(410, collaborator.UserDisplayName);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(411, "div");
                    builder.AddAttribute(412, "class", "font-semibold text-gray-900 dark:text-white");
                    builder.AddContent(413, collaborator.UserDisplayName ?? "Unknown");
                    builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(collaborator.LastCommunityTargetName))
                {
                    builder.OpenElement(414, "div");
                    builder.AddAttribute(415, "class", "text-sm text-gray-500 dark:text-gray-400");
                    builder.AddContent(416, "Last accepted project: ");
                    builder.AddContent(417, collaborator.LastCommunityTargetName);
                    builder.CloseElement();
                }
                builder.OpenElement(418, "div");
                builder.AddAttribute(419, "class", "mt-1 text-xs text-gray-500 dark:text-gray-400");
                // LastCollaboratedAt is formatted without a null check, so this value is treated
                // as always present.
                builder.AddContent(420, "Last collaboration ");
                builder.AddContent(421, FormatLocalizedDate(collaborator.LastCollaboratedAt));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(422, "\n");
                builder.OpenElement(423, "div");
                builder.AddAttribute(424, "class", "flex flex-wrap gap-2");
                if (!string.IsNullOrWhiteSpace(collaborator.UserName))
                {
                    builder.OpenElement(425, "button");
                    builder.AddAttribute(426, "class", "am-primary-outline rounded-xl border px-3 py-1.5 text-xs font-medium");
                    builder.AddAttribute(427, "onclick", ClickCallback(() => PrefillDirectMessageRecipient(collaborator.UserName, collaborator.UserDisplayName)));
                    builder.AddMarkupContent(428, "\nMessage\n");
                    builder.CloseElement();
                }
                builder.OpenElement(429, "button");
                builder.AddAttribute(430, "class", "rounded-xl border border-emerald-300 px-3 py-1.5 text-xs font-medium text-emerald-700 dark:border-emerald-900 dark:text-emerald-300");
                // Marking someone as trusted uses only their user id, so the button appears even
                // when they have no username.
                builder.AddAttribute(431, "onclick", ClickCallback(() => AddTrustedCollaboratorByUserAsync(collaborator.UserId)));
                builder.AddMarkupContent(432, "\nMark Trusted\n");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // The reviews block is omitted entirely when no reviews have been received.
        if (_hub.ReceivedCollaborationReviews.Count > 0)
        {
            builder.OpenElement(433, "div");
            builder.AddAttribute(434, "class", "mt-4 rounded-xl border border-slate-200 p-3 dark:border-slate-800");
            builder.OpenElement(435, "div");
            builder.AddAttribute(436, "class", "flex items-center justify-between gap-3");
            builder.AddMarkupContent(437, "<div class=\"font-semibold text-gray-900 dark:text-white\">Reviews You Received</div>\n");
            builder.OpenElement(438, "span");
            builder.AddAttribute(439, "class", "rounded-full bg-amber-50 px-2.5 py-1 text-xs font-medium text-amber-700 dark:bg-amber-950/40 dark:text-amber-300");
            builder.AddContent(440, _hub.ReceivedCollaborationReviews.Count);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(441, "\n");
            builder.OpenElement(442, "div");
            builder.AddAttribute(443, "class", "mt-3 space-y-3");
            // Each review card is built by RenderReceivedReview, in the order the hub returned the
            // reviews.
            foreach (var review in _hub.ReceivedCollaborationReviews)
            {
                RenderReceivedReview(builder, review);
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Review card: the reviewer as a link or plain name, an optional project label, the creation
    /// time, a five-star rating with report state, and the optional note.
    /// </summary>
    private void RenderReceivedReview(RenderTreeBuilder builder, CommunityTargetCollaborationReviewDto review)
    {
        builder.OpenElement(444, "article");
        builder.AddAttribute(445, "class", "rounded-xl border border-gray-200 p-4 dark:border-gray-700");
        builder.OpenElement(446, "div");
        builder.AddAttribute(447, "class", "flex flex-col gap-3 sm:flex-row sm:items-start sm:justify-between");
        builder.OpenElement(448, "div");
        builder.AddAttribute(449, "class", "min-w-0");
        builder.OpenElement(450, "div");
        builder.AddAttribute(451, "class", "text-sm font-semibold text-gray-900 dark:text-white");
        builder.AddMarkupContent(452, "<span>By </span>");
        // The reviewer becomes a profile button only with a username. The label prefers the
        // display name and falls back to the username when it is null.
        if (!string.IsNullOrWhiteSpace(review.ReviewerUserName))
        {
            builder.OpenElement(453, "button");
            builder.AddAttribute(454, "type", "button");
            builder.AddAttribute(455, "class", "am-primary-hover-text");
            builder.AddAttribute(456, "onclick", ClickCallback(() => OpenUserProfile(review.ReviewerUserName)));
            builder.AddContent(457, review.ReviewerDisplayName ?? review.ReviewerUserName);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(458, "span");
            builder.AddContent(459, review.ReviewerDisplayName ?? "Unknown");
            builder.CloseElement();
        }
        builder.CloseElement();

        // The label is computed once and reused by both branches below. A blank label renders no
        // project line at all.
        var projectLabel = GetReviewProjectLabel(review);
        // The project label is clickable only when the review has a non-empty target id. An empty
        // Guid leaves the label as plain text.
        if (review.CommunityTargetId != Guid.Empty && !string.IsNullOrWhiteSpace(projectLabel))
        {
            builder.OpenElement(460, "button");
            builder.AddAttribute(461, "type", "button");
            builder.AddAttribute(462, "class", "mt-1 text-left text-xs text-gray-500 hover:text-cyan-700 dark:text-gray-400 dark:hover:text-cyan-300");
            builder.AddAttribute(463, "onclick", ClickCallback(() => OpenCommunityTargetDialogFromHub(review.CommunityTargetId, review.CommunityTargetName, true)));
            builder.AddContent(464, projectLabel);
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(projectLabel))
        {
            builder.OpenElement(465, "div");
            builder.AddAttribute(466, "class", "mt-1 text-xs text-gray-500 dark:text-gray-400");
            builder.AddContent(467, projectLabel);
            builder.CloseElement();
        }
        builder.OpenElement(468, "div");
        builder.AddAttribute(469, "class", "mt-1 text-xs text-gray-500 dark:text-gray-400");
        // Reviews show date and time through FormatLocalizedDateTime, while project cards show
        // only a date.
        builder.AddContent(470, FormatLocalizedDateTime(review.CreatedAt));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(471, "\n");
        builder.OpenElement(472, "div");
        builder.AddAttribute(473, "class", "flex flex-wrap items-center gap-2 text-xs");
        builder.OpenElement(474, "div");
        builder.AddAttribute(475, "class", "flex items-center gap-1 text-base text-amber-500 dark:text-amber-300");
        // The aria-label states the numeric rating, for example 4 stars. The star glyphs are
        // aria-hidden, so screen readers announce the rating once.
        builder.AddAttribute(476, "aria-label", $"{review.CollaborationRating} stars");
        // Five stars are always drawn. Stars above the rating are dimmed, so a rating of 3 shows
        // three full stars and two faded ones, and any rating of 5 or more shows all five at full
        // strength.
        for (var star = 1; star <= 5; star++)
        {
            builder.OpenElement(477, "span");
            builder.AddAttribute(478, "aria-hidden", "true");
            // A rating of 0 or below dims all five stars.
            builder.AddAttribute(479, "class", star <= review.CollaborationRating ? string.Empty : "opacity-25");
            builder.AddMarkupContent(480, "★");
            builder.CloseElement();
        }
        builder.CloseElement();
        // "Reported" takes precedence over the Report button, so a review the user has already
        // reported cannot be reported again from here.
        if (review.IsReportedByCurrentUser)
        {
            builder.AddMarkupContent(481, "<span class=\"rounded-full bg-amber-50 px-2.5 py-1 text-amber-700 dark:bg-amber-950/40 dark:text-amber-300\">Reported</span>");
        }
        else if (review.CanReport)
        {
            builder.OpenElement(482, "button");
            builder.AddAttribute(483, "type", "button");
            builder.AddAttribute(484, "class", "rounded-full border border-rose-200 px-2.5 py-1 text-rose-700 dark:border-rose-900 dark:text-rose-300");
            // Report passes the review id to ReportCollaborationReviewAsync.
            builder.AddAttribute(485, "onclick", ClickCallback(() => ReportCollaborationReviewAsync(review.Id)));
            builder.AddMarkupContent(486, "\nReport\n");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(review.ReviewNote))
        {
            builder.OpenElement(487, "p");
            builder.AddAttribute(488, "class", "mt-3 whitespace-pre-wrap text-sm text-gray-700 dark:text-gray-300");
            // whitespace-pre-wrap keeps the note's line breaks, while AddContent keeps it as plain
            // text.
            builder.AddContent(489, review.ReviewNote);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The messages workspace is built from toolbar rows, the inbox list and a detail pane. Pane
    /// visibility on narrow screens comes from the pane class helpers.
    /// </summary>
    private void RenderMessagesSection(RenderTreeBuilder builder)
    {
        // Messages section: a header with the visible chat count, the mode toolbar, an optional
        // scope row and a bulk-action row. Then come the archive notice in archive mode, and
        // finally the inbox list and detail pane inside the layout grid.
        builder.OpenElement(490, "section");
        builder.AddAttribute(491, "class", "overflow-hidden sm:rounded-[28px] sm:border sm:border-slate-200 sm:bg-gradient-to-br sm:from-white sm:via-slate-50 sm:to-slate-100 sm:shadow-sm dark:sm:border-slate-800 dark:sm:from-slate-950 dark:sm:via-slate-950 dark:sm:to-slate-900");
        builder.OpenElement(492, "div");
        builder.AddAttribute(493, "class", "border-b border-slate-200/80 px-3 py-4 dark:border-slate-800/80 sm:p-4");
        builder.OpenElement(494, "div");
        builder.AddAttribute(495, "class", "flex flex-col gap-3");

        builder.OpenElement(496, "div");
        builder.AddAttribute(497, "class", "flex items-center justify-between gap-3");
        builder.OpenElement(498, "div");
        builder.AddMarkupContent(499, "<div class=\"text-base font-semibold text-slate-950 dark:text-white\">Messages</div>\n");
        builder.OpenElement(500, "div");
        builder.AddAttribute(501, "class", "mt-0.5 text-xs text-slate-500 dark:text-slate-400");
        // Free plans are told only about private and group rooms, which matches the Projects scope
        // button being hidden for them.
        builder.AddContent(502, HasPaidAccess ? "Private chats, groups, and project rooms." : "Private chats and group rooms.");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(503, "\n");
        builder.OpenElement(504, "div");
        builder.AddAttribute(505, "class", "text-[11px] font-medium uppercase tracking-[0.18em] text-slate-400 dark:text-slate-500");
        // The header count is the number of items currently visible after filtering, not the
        // total.
        builder.AddContent(506, VisibleMessageInboxItems.Count);
        builder.AddMarkupContent(507, " chat(s)\n");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(508, "\n\n");
        builder.OpenElement(509, "div");
        builder.AddAttribute(510, "class", "community-message-toolbar-row");
        builder.OpenElement(511, "button");
        builder.AddAttribute(512, "type", "button");
        builder.AddAttribute(513, "class", "am-primary-btn inline-flex items-center rounded-xl px-4 py-2 text-sm font-semibold shadow-sm");
        // New Chat calls OpenNewChatComposer. The overlay itself is added near the end of
        // BuildRenderTree while _showNewChatComposer is true.
        builder.AddAttribute(514, "onclick", ClickCallback(OpenNewChatComposer));
        builder.AddMarkupContent(515, "\nNew Chat\n");
        builder.CloseElement();
        builder.AddMarkupContent(516, "\n");
        builder.OpenElement(517, "button");
        builder.AddAttribute(518, "type", "button");
        // Inbox and Archive both call SetArchiveModeAsync and differ only in the flag they pass.
        // GetMessagesModeButtonClass receives the same flag to style them.
        builder.AddAttribute(519, "class", GetMessagesModeButtonClass(false));
        builder.AddAttribute(520, "onclick", ClickCallback(() => SetArchiveModeAsync(false)));
        builder.AddContent(521, "Inbox");
        builder.CloseElement();
        builder.AddMarkupContent(522, "\n");
        builder.OpenElement(523, "button");
        builder.AddAttribute(524, "type", "button");
        builder.AddAttribute(525, "class", GetMessagesModeButtonClass(true));
        builder.AddAttribute(526, "onclick", ClickCallback(() => SetArchiveModeAsync(true)));
        builder.AddContent(527, "Archive");
        builder.CloseElement();
        builder.AddMarkupContent(528, "\n");
        builder.OpenElement(529, "button");
        builder.AddAttribute(530, "type", "button");
        builder.AddAttribute(531, "class", GetUnreadFilterButtonClass());
        // Unread only calls ToggleUnreadOnlyAsync. While _showUnreadOnly is set,
        // VisibleDirectMessageThreads keeps only unread threads and FilteredGroupChats keeps only
        // rooms whose UnreadCount is above zero.
        builder.AddAttribute(532, "onclick", ClickCallback(ToggleUnreadOnlyAsync));
        builder.AddContent(533, "Unread only");
        builder.CloseElement();
        builder.CloseElement();

        // Scope filters are hidden in archive mode. The Projects scope is offered only on a paid
        // plan.
        if (!_showArchivedDirectMessages)
        {
            builder.OpenElement(534, "div");
            builder.AddAttribute(535, "class", "community-message-toolbar-row community-message-toolbar-row--filters");
            builder.OpenElement(536, "button");
            builder.AddAttribute(537, "type", "button");
            // Hiding this row in archive mode does not reset _messageInboxScope.
            // FilteredGroupChats still applies the scope to archived rooms, while
            // VisibleDirectMessageThreads ignores scope in archive mode.
            builder.AddAttribute(538, "class", GetMessageInboxScopeButtonClass(MessageInboxScope.All));
            builder.AddAttribute(539, "onclick", ClickCallback(() => SetMessageInboxScopeAsync(MessageInboxScope.All)));
            builder.AddContent(540, "All");
            builder.CloseElement();
            builder.AddMarkupContent(541, "\n");
            builder.OpenElement(542, "button");
            builder.AddAttribute(543, "type", "button");
            // Private shows only direct threads, because FilteredGroupChats returns no rooms for
            // the PrivateMessages scope.
            builder.AddAttribute(544, "class", GetMessageInboxScopeButtonClass(MessageInboxScope.PrivateMessages));
            builder.AddAttribute(545, "onclick", ClickCallback(() => SetMessageInboxScopeAsync(MessageInboxScope.PrivateMessages)));
            builder.AddContent(546, "Private");
            builder.CloseElement();
            builder.AddMarkupContent(547, "\n");
            builder.OpenElement(548, "button");
            builder.AddAttribute(549, "type", "button");
            // Groups shows only circle rooms. Outside archive mode, VisibleDirectMessageThreads
            // returns no threads for this scope.
            builder.AddAttribute(550, "class", GetMessageInboxScopeButtonClass(MessageInboxScope.Groups));
            builder.AddAttribute(551, "onclick", ClickCallback(() => SetMessageInboxScopeAsync(MessageInboxScope.Groups)));
            builder.AddContent(552, "Groups");
            builder.CloseElement();
            if (HasPaidAccess)
            {
                builder.OpenElement(553, "button");
                builder.AddAttribute(554, "type", "button");
                builder.AddAttribute(555, "class", GetMessageInboxScopeButtonClass(MessageInboxScope.Projects));
                // Projects shows only project rooms, and direct threads drop out just as they do
                // for Groups.
                builder.AddAttribute(556, "onclick", ClickCallback(() => SetMessageInboxScopeAsync(MessageInboxScope.Projects)));
                builder.AddContent(557, "Projects");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(558, "div");
        builder.AddAttribute(559, "class", "community-message-toolbar-row text-xs text-slate-500 dark:text-slate-400");
        // "Select visible" appears only when direct threads are in view. Once any thread is
        // selected, the bulk actions appear, even if filters have since hidden the selected
        // threads.
        if (VisibleDirectMessageThreads.Count > 0)
        {
            builder.OpenElement(560, "button");
            builder.AddAttribute(561, "type", "button");
            builder.AddAttribute(562, "class", SelectionButtonClass);
            builder.AddAttribute(563, "onclick", ClickCallback(ToggleSelectAllVisibleThreads));
            // With 3 visible threads of which 2 are selected, the label reads Select visible. Once
            // all 3 are selected it reads Clear selection. Both labels call
            // ToggleSelectAllVisibleThreads.
            builder.AddContent(564, AreAllVisibleThreadsSelected ? "Clear selection" : "Select visible");
            builder.CloseElement();
        }
        if (SelectedDirectMessageThreadIds.Count > 0)
        {
            builder.OpenElement(565, "button");
            builder.AddAttribute(566, "type", "button");
            builder.AddAttribute(567, "class", SelectionButtonClass);
            // Mark read and Mark unread call handlers that take no arguments, so the threads they
            // act on are not fixed at render time.
            builder.AddAttribute(568, "onclick", ClickCallback(MarkSelectedThreadsReadAsync));
            builder.AddContent(569, "Mark read");
            builder.CloseElement();
            builder.AddMarkupContent(570, "\n");
            builder.OpenElement(571, "button");
            builder.AddAttribute(572, "type", "button");
            builder.AddAttribute(573, "class", "rounded-full border border-amber-300 px-3 py-1.5 font-medium text-amber-700 hover:bg-amber-50 dark:border-amber-900 dark:text-amber-300 dark:hover:bg-amber-950/20");
            builder.AddAttribute(574, "onclick", ClickCallback(MarkSelectedThreadsUnreadAsync));
            builder.AddContent(575, "Mark unread");
            builder.CloseElement();
            builder.AddMarkupContent(576, "\n");
            builder.OpenElement(577, "button");
            builder.AddAttribute(578, "type", "button");
            builder.AddAttribute(579, "class", "inline-flex items-center gap-1.5 rounded-full border border-rose-300 px-3 py-1.5 font-medium text-rose-700 hover:bg-rose-50 dark:border-rose-900 dark:text-rose-300 dark:hover:bg-rose-950/20");
            // The Delete button calls ArchiveSelectedThreadsAsync, and the archive notice
            // describes deleted private chats as stored in Archive.
            builder.AddAttribute(580, "onclick", ClickCallback(ArchiveSelectedThreadsAsync));
            builder.AddMarkupContent(581, "<i class=\"e-icons e-trash text-xs\" aria-hidden=\"true\"></i>\n");
            builder.AddMarkupContent(582, "<span>Delete</span>");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        if (_showArchivedDirectMessages)
        {
            // The archive notice sits between the toolbar block and the list, and only in archive
            // mode.
            builder.AddMarkupContent(583, "<div class=\"border-b border-slate-200 bg-white/60 px-4 py-3 text-sm text-slate-600 dark:border-slate-800 dark:bg-slate-950/50 dark:text-slate-300\">\nArchive stores deleted private chats plus group or project rooms that closed or that you no longer have access to.\n</div>");
        }

        builder.OpenElement(584, "div");
        builder.AddAttribute(585, "class", "community-message-layout");

        builder.OpenElement(586, "div");
        // GetMessageInboxPaneClass decides whether the list pane shows on narrow screens. At xl
        // and above, the layout CSS places the list and detail in two columns.
        builder.AddAttribute(587, "class", GetMessageInboxPaneClass());
        // The empty-state text comes from GetMessagesEmptyStateMessage, which can vary with the
        // current mode and filters.
        if (VisibleMessageInboxItems.Count == 0)
        {
            // When nothing is visible, the empty state replaces the scrolling list, and no list
            // container is rendered.
            builder.OpenElement(588, "div");
            builder.AddAttribute(589, "class", "rounded-3xl border border-dashed border-slate-300 bg-white/70 px-5 py-12 text-center text-sm text-slate-500 dark:border-slate-700 dark:bg-slate-950/60 dark:text-slate-400");
            builder.AddContent(590, GetMessagesEmptyStateMessage());
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(591, "div");
            builder.AddAttribute(592, "class", "community-message-list-scroll space-y-3 overflow-y-auto pr-1");
            // Items arrive sorted unread first, then by latest activity, then by label, and this
            // loop keeps that order.
            foreach (var item in VisibleMessageInboxItems)
            {
                // Selection is matched by a string key, compared ordinally, so the key function
                // must produce identical keys for the same item on every render.
                var isSelected = string.Equals(GetMessageInboxItemKey(item), _selectedMessageInboxItemKey, StringComparison.Ordinal);
                var isUnread = IsMessageInboxItemUnread(item);
                // Inbox items carry either a direct thread or a group summary. An item with
                // neither is skipped and renders nothing.
                if (item.DirectMessageThread is not null)
                {
                    // The card highlight compares against _selectedMessageInboxItemKey directly.
                    // The detail pane uses SelectedMessageInboxItem, which falls back to the first
                    // visible item when the key matches nothing.
                    RenderDirectMessageInboxCard(builder, item, isSelected, isUnread);
                }
                else if (item.GroupChatSummary is not null)
                {
                    RenderGroupChatInboxCard(builder, item, isSelected, isUnread);
                }
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(706, "\n\n");
        builder.OpenElement(707, "div");
        // GetMessageDetailPaneClass is the counterpart that decides whether the detail pane shows
        // on narrow screens.
        builder.AddAttribute(708, "class", GetMessageDetailPaneClass());
        // The "Chats" back button is hidden at xl and above, where the inbox and detail panes sit
        // side by side. It shows only in the narrow single-pane layout, and only while the detail
        // is the visible pane.
        if (ShouldShowMobileMessageDetail)
        {
            builder.OpenElement(709, "div");
            builder.AddAttribute(710, "class", "mb-3 xl:hidden");
            builder.OpenElement(711, "button");
            builder.AddAttribute(712, "type", "button");
            builder.AddAttribute(713, "class", "inline-flex items-center gap-2 rounded-full border border-slate-300 bg-white px-3 py-1.5 text-xs font-medium text-slate-700 shadow-sm hover:bg-slate-50 dark:border-slate-700 dark:bg-slate-900 dark:text-slate-200 dark:hover:bg-slate-800");
            // Chats calls ShowMobileMessageInbox to go back to the list.
            builder.AddAttribute(714, "onclick", ClickCallback(ShowMobileMessageInbox));
            builder.AddMarkupContent(715, "<span class=\"e-icons e-arrow-left text-[11px]\" aria-hidden=\"true\"></span>\n");
            builder.AddMarkupContent(716, "<span>Chats</span>");
            builder.CloseElement();
            builder.CloseElement();
        }

        // A direct thread needs both the inbox entry and the resolved thread before it can render.
        // If the entry exists but the thread is not loaded yet, control falls to the final else,
        // which shows "Loading conversation..." while a selection is pending.
        if (SelectedMessageInboxItem?.DirectMessageThread is not null && SelectedDirectMessageThread is not null)
        {
            // RenderDirectMessageDetail reads SelectedDirectMessageThread again itself, relying on
            // the null check made here.
            RenderDirectMessageDetail(builder);
        }
        else if (SelectedMessageInboxItem?.GroupChatSummary is not null)
        {
            // Group rooms load separately from their inbox summary. Until _selectedGroupChat is
            // filled, a placeholder is shown in place of the detail.
            if (_selectedGroupChat is not null)
            {
                // RenderGroupChatDetail draws from _selectedGroupChat rather than from the inbox
                // summary.
                RenderGroupChatDetail(builder);
            }
            else
            {
                // EmptyDetailClass is a compile-time constant, so concatenating it into raw markup
                // here adds no user-supplied text.
                builder.AddMarkupContent(900, "<div class=\"" + EmptyDetailClass + "\">\nLoading room...\n</div>");
            }
        }
        else
        {
            builder.OpenElement(901, "div");
            builder.AddAttribute(902, "class", EmptyDetailClass);
            // HasPendingMessageSelection is true on the Messages tab while the selected item key,
            // the thread id or the group chat key is set. That is the case where a detail is
            // expected but cannot yet be drawn.
            builder.AddContent(903, HasPendingMessageSelection ? "Loading conversation..." : "Select a conversation to read and reply.");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// A direct-thread card has a selection checkbox, an open button and an actions menu, each
    /// wired to separate handlers.
    /// </summary>
    private void RenderDirectMessageInboxCard(RenderTreeBuilder builder, MessageInboxItem item, bool isSelected, bool isUnread)
    {
        // The caller routes only items with a DirectMessageThread here, so thread is non-null.
        var thread = item.DirectMessageThread;
        // Bulk selection exists only for direct threads. Group and project room cards have no
        // checkbox.
        var isChecked = SelectedDirectMessageThreadIds.Contains(thread.Id);

        builder.OpenElement(593, "article");
        // GetThreadCardClass is shared with room cards and takes only the selected and unread
        // flags.
        builder.AddAttribute(594, "class", GetThreadCardClass(isSelected, isUnread));
        builder.OpenElement(595, "div");
        builder.AddAttribute(596, "class", "flex items-start gap-3");
        builder.OpenElement(597, "input");
        builder.AddAttribute(598, "type", "checkbox");
        builder.AddAttribute(599, "class", "mt-1 h-4 w-4 rounded border-slate-300 text-sky-600 focus:ring-sky-500");
        // checked reflects the bulk-selection set, independent of which thread is open.
        builder.AddAttribute(600, "checked", isChecked);
        // The checkbox toggles membership in the bulk-selection set by thread id. This is separate
        // from the card's click, which opens the thread.
        builder.AddAttribute(601, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, _ => ToggleDirectMessageThreadSelection(thread.Id)));
        builder.CloseElement();
        builder.AddMarkupContent(602, "\n");
        builder.OpenElement(603, "button");
        builder.AddAttribute(604, "type", "button");
        builder.AddAttribute(605, "class", "flex min-w-0 flex-1 items-start gap-3 text-left");
        // The open button covers the avatar and text. The checkbox and the menu sit outside it, so
        // using them does not open the thread.
        builder.AddAttribute(606, "onclick", ClickCallback(() => SelectMessageInboxItemAsync(item)));
        builder.OpenElement(607, "div");
        builder.AddAttribute(608, "class", "shrink-0");
        if (!string.IsNullOrWhiteSpace(thread.OtherUserProfileImageUrl))
        {
            builder.OpenElement(609, "img");
            builder.AddAttribute(610, "src", thread.OtherUserProfileImageUrl);
            // Alt text prefers the username, then the display name, then User.
            builder.AddAttribute(611, "alt", thread.OtherUserName ?? thread.OtherUserDisplayName ?? "User");
            builder.AddAttribute(612, "class", "h-12 w-12 rounded-2xl object-cover shadow-sm");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(613, "div");
            // Threads without a picture use the shared item avatar helpers, the same ones room
            // cards use.
            builder.AddAttribute(614, "class", GetMessageInboxItemAvatarClass(item));
            builder.AddContent(615, GetMessageInboxItemAvatarText(item));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(616, "\n");
        builder.OpenElement(617, "div");
        builder.AddAttribute(618, "class", "min-w-0 flex-1");
        builder.OpenElement(619, "div");
        builder.AddAttribute(620, "class", "flex items-start justify-between gap-3");
        builder.OpenElement(621, "div");
        builder.AddAttribute(622, "class", "min-w-0");
        builder.OpenElement(623, "div");
        builder.AddAttribute(624, "class", "pt-1 text-sm font-semibold text-slate-950 dark:text-white");
        builder.AddContent(625, GetMessageInboxItemPrimaryLabel(item));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(626, "\n");
        builder.OpenElement(627, "div");
        builder.AddAttribute(628, "class", "flex flex-col items-end gap-2 pl-2");
        builder.OpenElement(629, "span");
        builder.AddAttribute(630, "class", "text-[11px] font-medium text-slate-500 dark:text-slate-400");
        // Direct threads pass LastMessageAt straight to FormatThreadTimestamp.
        builder.AddContent(631, FormatThreadTimestamp(thread.LastMessageAt));
        builder.CloseElement();
        if (isUnread)
        {
            builder.AddMarkupContent(632, UnreadDotMarkup);
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(633, "\n");
        builder.OpenElement(634, "div");
        builder.AddAttribute(635, "class", "mt-2 flex flex-wrap gap-2");
        builder.OpenElement(636, "span");
        builder.AddAttribute(637, "class", GetMessageInboxItemTypeBadgeClass(item));
        builder.AddContent(638, GetMessageInboxItemTypeLabel(item));
        builder.CloseElement();
        // GetThreadContextLabel and GetMessageInboxItemPreview are each called twice, once for the
        // blank check and once for the text, so each must give the same value within one render.
        if (!string.IsNullOrWhiteSpace(GetThreadContextLabel(thread)))
        {
            builder.OpenElement(639, "div");
            builder.AddAttribute(640, "class", "inline-flex rounded-full bg-white/90 px-2.5 py-1 text-[11px] font-medium text-slate-600 shadow-sm dark:bg-slate-900 dark:text-slate-300");
            builder.AddContent(641, GetThreadContextLabel(thread));
            builder.CloseElement();
        }
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(GetMessageInboxItemPreview(item)))
        {
            builder.OpenElement(642, "div");
            builder.AddAttribute(643, "class", "mt-2 line-clamp-2 break-words text-sm text-slate-600 [overflow-wrap:anywhere] dark:text-slate-300");
            builder.AddContent(644, GetMessageInboxItemPreview(item));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(645, "\n");
        builder.OpenComponent<AmDropdownMenu>(646);
        builder.AddComponentParameter(647, "ButtonCssClass", MessageMenuButtonClass);
        builder.AddComponentParameter(648, "IconCss", MessageMenuIconCss);
        builder.AddComponentParameter(649, "Title", "Chat actions");
        builder.AddComponentParameter(650, "ShowCaret", false);
        // Menu items are built from isUnread, so they can differ between read and unread cards.
        builder.AddComponentParameter(651, "Items", GetThreadActionMenuItems(isUnread));
        // The menu handler captures the thread DTO from this render and passes it along with the
        // chosen item id.
        builder.AddComponentParameter(652, "OnItemSelected", EventCallback.Factory.Create<string>(this, itemId => HandleThreadActionSelected(thread, itemId)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Room card with the same layout as a direct-thread card, minus the checkbox and the profile
    /// image, plus an archive reason badge.
    /// </summary>
    private void RenderGroupChatInboxCard(RenderTreeBuilder builder, MessageInboxItem item, bool isSelected, bool isUnread)
    {
        // The caller routes only items with a GroupChatSummary here.
        var groupChat = item.GroupChatSummary;

        builder.OpenElement(653, "article");
        builder.AddAttribute(654, "class", GetThreadCardClass(isSelected, isUnread));
        builder.OpenElement(655, "div");
        builder.AddAttribute(656, "class", "flex items-start gap-3");
        builder.OpenElement(657, "button");
        builder.AddAttribute(658, "type", "button");
        builder.AddAttribute(659, "class", "flex min-w-0 flex-1 items-start gap-3 text-left");
        builder.AddAttribute(660, "onclick", ClickCallback(() => SelectMessageInboxItemAsync(item)));
        builder.OpenElement(661, "div");
        builder.AddAttribute(662, "class", "shrink-0");
        builder.OpenElement(663, "div");
        builder.AddAttribute(664, "class", GetMessageInboxItemAvatarClass(item));
        builder.AddContent(665, GetMessageInboxItemAvatarText(item));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(666, "\n");
        builder.OpenElement(667, "div");
        builder.AddAttribute(668, "class", "min-w-0 flex-1");
        builder.OpenElement(669, "div");
        builder.AddAttribute(670, "class", "flex items-start justify-between gap-3");
        builder.OpenElement(671, "div");
        builder.AddAttribute(672, "class", "min-w-0");
        builder.OpenElement(673, "div");
        builder.AddAttribute(674, "class", "pt-1 text-sm font-semibold text-slate-950 dark:text-white");
        builder.AddContent(675, GetMessageInboxItemPrimaryLabel(item));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(676, "\n");
        builder.OpenElement(677, "div");
        builder.AddAttribute(678, "class", "flex flex-col items-end gap-2 pl-2");
        builder.OpenElement(679, "span");
        builder.AddAttribute(680, "class", "text-[11px] font-medium text-slate-500 dark:text-slate-400");
        // Group rooms may have no messages yet, in which case the card shows "No messages" in
        // place of a timestamp. Direct threads always have a last-message time.
        builder.AddContent(681, groupChat.LastMessageAt.HasValue ? FormatThreadTimestamp(groupChat.LastMessageAt.Value) : "No messages");
        builder.CloseElement();
        if (isUnread)
        {
            builder.AddMarkupContent(682, UnreadDotMarkup);
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(683, "\n");
        builder.OpenElement(684, "div");
        builder.AddAttribute(685, "class", "mt-2 flex flex-wrap gap-2");
        builder.OpenElement(686, "span");
        builder.AddAttribute(687, "class", GetMessageInboxItemTypeBadgeClass(item));
        builder.AddContent(688, GetMessageInboxItemTypeLabel(item));
        builder.CloseElement();
        // Rooms use GetMessageInboxItemSecondaryLabel where threads use GetThreadContextLabel, and
        // it is likewise evaluated twice.
        if (!string.IsNullOrWhiteSpace(GetMessageInboxItemSecondaryLabel(item)))
        {
            builder.OpenElement(689, "div");
            builder.AddAttribute(690, "class", "inline-flex rounded-full bg-white/90 px-2.5 py-1 text-[11px] font-medium text-slate-600 shadow-sm dark:bg-slate-900 dark:text-slate-300");
            builder.AddContent(691, GetMessageInboxItemSecondaryLabel(item));
            builder.CloseElement();
        }
        // The archive reason badge shows only for archived rooms that have a non-blank reason.
        if (groupChat.IsArchived && !string.IsNullOrWhiteSpace(groupChat.ArchiveReason))
        {
            builder.OpenElement(692, "div");
            builder.AddAttribute(693, "class", "inline-flex rounded-full bg-amber-50 px-2.5 py-1 text-[11px] font-medium text-amber-800 dark:bg-amber-950/40 dark:text-amber-200");
            builder.AddContent(694, groupChat.ArchiveReason);
            builder.CloseElement();
        }
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(GetMessageInboxItemPreview(item)))
        {
            builder.OpenElement(695, "div");
            builder.AddAttribute(696, "class", "mt-2 line-clamp-2 break-words text-sm text-slate-600 [overflow-wrap:anywhere] dark:text-slate-300");
            builder.AddContent(697, GetMessageInboxItemPreview(item));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(698, "\n");
        builder.OpenComponent<AmDropdownMenu>(699);
        builder.AddComponentParameter(700, "ButtonCssClass", MessageMenuButtonClass);
        builder.AddComponentParameter(701, "IconCss", MessageMenuIconCss);
        builder.AddComponentParameter(702, "Title", "Chat actions");
        builder.AddComponentParameter(703, "ShowCaret", false);
        // Room menus come from GetGroupChatActionMenuItems, built from the same unread flag the
        // card uses.
        builder.AddComponentParameter(704, "Items", GetGroupChatActionMenuItems(isUnread));
        // The selection goes to HandleGroupChatActionSelected with the room summary captured in
        // this render.
        builder.AddComponentParameter(705, "OnItemSelected", EventCallback.Factory.Create<string>(this, itemId => HandleGroupChatActionSelected(groupChat, itemId)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the selected direct thread. The caller guarantees SelectedDirectMessageThread is
    /// non-null.
    /// </summary>
    private void RenderDirectMessageDetail(RenderTreeBuilder builder)
    {
        // The thread is resolved once into a local. Each SelectedDirectMessageThread access
        // re-sorts AllDirectMessageThreads, so reading it once avoids repeating that work for
        // every field below.
        var selectedThread = SelectedDirectMessageThread;

        builder.OpenElement(717, "div");
        builder.AddAttribute(718, "class", "flex h-full flex-col");
        builder.OpenElement(719, "div");
        builder.AddAttribute(720, "class", "flex flex-col gap-4 border-b border-slate-200 pb-4 dark:border-slate-800 sm:flex-row sm:items-start sm:justify-between");
        builder.OpenElement(721, "div");
        builder.AddAttribute(722, "class", "flex min-w-0 items-center gap-3");
        if (!string.IsNullOrWhiteSpace(selectedThread.OtherUserProfileImageUrl))
        {
            builder.OpenElement(723, "img");
            builder.AddAttribute(724, "src", selectedThread.OtherUserProfileImageUrl);
            builder.AddAttribute(725, "alt", selectedThread.OtherUserName ?? selectedThread.OtherUserDisplayName ?? "User");
            builder.AddAttribute(726, "class", "h-14 w-14 rounded-3xl object-cover shadow-sm");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(727, "div");
            builder.AddAttribute(728, "class", "flex h-14 w-14 items-center justify-center rounded-3xl bg-slate-200 text-base font-semibold text-slate-700 dark:bg-slate-800 dark:text-slate-100");
            // Without a picture, GetDirectMessageAvatarText builds the text from the display name
            // and the username.
            builder.AddContent(729, GetDirectMessageAvatarText(selectedThread.OtherUserDisplayName, selectedThread.OtherUserName));
            builder.CloseElement();
        }
        builder.OpenElement(730, "div");
        builder.AddAttribute(731, "class", "min-w-0 self-center");
        if (!string.IsNullOrWhiteSpace(selectedThread.OtherUserName))
        {
            builder.OpenElement(732, "button");
            builder.AddAttribute(733, "type", "button");
            builder.AddAttribute(734, "class", "text-left text-base font-semibold text-slate-950 hover:text-sky-700 dark:text-white dark:hover:text-sky-300");
            // The click handler reads SelectedDirectMessageThread again when it fires, not the
            // local variable captured at render time. If the selection changes before the click,
            // the profile opened is the current thread's.
            builder.AddAttribute(735, "onclick", ClickCallback(() => OpenUserProfile(SelectedDirectMessageThread.OtherUserName)));
            // The heading prefers the display name and falls back to the username only when it is
            // null.
            builder.AddContent(736, selectedThread.OtherUserDisplayName ?? selectedThread.OtherUserName);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(737, "div");
            builder.AddAttribute(738, "class", "truncate text-base font-semibold text-slate-950 dark:text-white");
            builder.AddContent(739, selectedThread.OtherUserDisplayName ?? "Unknown");
            builder.CloseElement();
        }
        builder.OpenElement(740, "div");
        builder.AddAttribute(741, "class", "mt-2 flex flex-wrap gap-2 text-xs");
        // The Target and Project badges are decided independently, so a thread can show both,
        // either or neither.
        if (!string.IsNullOrWhiteSpace(selectedThread.CommunityTargetName))
        {
            builder.OpenElement(742, "span");
            builder.AddAttribute(743, "class", "am-primary-soft-badge rounded-full border px-2.5 py-1");
            builder.AddContent(744, "Target: ");
            builder.AddContent(745, selectedThread.CommunityTargetName);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(selectedThread.CollaborationProjectTitle))
        {
            builder.OpenElement(746, "span");
            builder.AddAttribute(747, "class", "rounded-full bg-teal-50 px-2.5 py-1 text-teal-700 dark:bg-teal-950/40 dark:text-teal-300");
            builder.AddContent(748, "Project: ");
            builder.AddContent(749, selectedThread.CollaborationProjectTitle);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(750, "\n");
        builder.OpenElement(751, "div");
        builder.AddAttribute(752, "class", "flex flex-wrap items-center gap-2");
        builder.OpenElement(753, "span");
        builder.AddAttribute(754, "class", "text-xs font-medium text-slate-500 dark:text-slate-400");
        // The header time uses FormatDateTime with true, while each message uses
        // FormatMessageTimestamp and the Seen time passes false.
        builder.AddContent(755, FormatDateTime(selectedThread.LastMessageAt, true));
        builder.CloseElement();
        if (selectedThread.CommunityTargetId.HasValue)
        {
            builder.OpenElement(756, "a");
            builder.AddAttribute(757, "class", "rounded-xl border border-slate-300 px-3 py-1.5 text-xs font-medium text-slate-700 hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
            builder.AddAttribute(758, "href", GetCommunityTargetDetailUrl(selectedThread.CommunityTargetId.Value, null));
            builder.AddMarkupContent(759, "\nOpen Target\n");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(760, "\n\n");
        builder.OpenElement(761, "div");
        builder.AddAttribute(762, "class", "community-message-thread-scroll mt-4 flex-1 space-y-4 overflow-y-auto pr-1");
        // Captures the scroll container so interop can scroll the thread to the bottom. The
        // reference is replaced on each render that includes this pane and goes stale once the
        // pane is removed.
        builder.AddElementReferenceCapture(763, reference => _directMessageScrollContainer = reference);
        // Messages render in the order the DTO holds them, and nothing here re-sorts them.
        foreach (var message in selectedThread.Messages)
        {
            // The alignment class is reused for the outer row, the name line and the time line,
            // which keeps all three on the sender's side.
            var alignment = message.IsSentByCurrentUser ? "justify-end" : "justify-start";
            builder.OpenElement(764, "div");
            builder.AddAttribute(765, "class", "flex " + alignment);
            builder.OpenElement(766, "div");
            builder.AddAttribute(767, "class", "max-w-[96%] sm:max-w-[88%]");
            builder.OpenElement(768, "div");
            builder.AddAttribute(769, "class", "mb-1 flex items-start justify-between gap-3");
            builder.OpenElement(770, "div");
            builder.AddAttribute(771, "class", "min-w-0 text-xs text-slate-500 dark:text-slate-400");
            builder.OpenElement(772, "div");
            builder.AddAttribute(773, "class", "flex " + alignment);
            // A sender name becomes a profile link only for other people's messages that carry a
            // username. The user's own messages always read "You".
            if (!message.IsSentByCurrentUser && !string.IsNullOrWhiteSpace(message.SenderUserName))
            {
                builder.OpenElement(774, "button");
                builder.AddAttribute(775, "type", "button");
                builder.AddAttribute(776, "class", "font-semibold text-slate-700 hover:text-sky-700 dark:text-slate-200 dark:hover:text-sky-300");
                builder.AddAttribute(777, "onclick", ClickCallback(() => OpenUserProfile(message.SenderUserName)));
                builder.AddContent(778, message.SenderDisplayName ?? message.SenderUserName);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(779, "span");
                builder.AddAttribute(780, "class", "font-semibold text-slate-700 dark:text-slate-200");
                // The conditional binds more loosely than ??, so this reads as You for the user's
                // own messages, and otherwise as the display name or Unknown.
                builder.AddContent(781, message.IsSentByCurrentUser ? "You" : message.SenderDisplayName ?? "Unknown");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(782, "\n");
            builder.OpenElement(783, "div");
            builder.AddAttribute(784, "class", "mt-1 flex flex-wrap items-center gap-x-2 gap-y-1 " + alignment);
            builder.OpenElement(785, "span");
            builder.AddContent(786, FormatMessageTimestamp(message.CreatedAt));
            builder.CloseElement();
            // The read time is shown only on the user's own messages, and only after the recipient
            // has read them.
            if (message.IsSentByCurrentUser && message.ReadAt.HasValue)
            {
                builder.OpenElement(787, "span");
                builder.AddContent(788, "Seen ");
                builder.AddContent(789, FormatDateTime(message.ReadAt.Value, false));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            // The message menu appears only when the message can be reported or has already been
            // reported by the user. Otherwise no menu is rendered.
            if (message.CanReport || message.IsReportedByCurrentUser)
            {
                builder.OpenComponent<AmDropdownMenu>(790);
                builder.AddComponentParameter(791, "ButtonCssClass", MessageMenuButtonClass);
                builder.AddComponentParameter(792, "IconCss", MessageMenuIconCss);
                builder.AddComponentParameter(793, "Title", "Message actions");
                builder.AddComponentParameter(794, "ShowCaret", false);
                // GetDirectMessageActionMenuItems receives the message, and the chosen item is
                // handled with that same captured message.
                builder.AddComponentParameter(795, "Items", GetDirectMessageActionMenuItems(message));
                builder.AddComponentParameter(796, "OnItemSelected", EventCallback.Factory.Create<string>(this, itemId => HandleDirectMessageActionSelected(message, itemId)));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(797, "\n");
            builder.OpenElement(798, "div");
            // GetMessageBubbleClass styles both direct messages and room messages.
            builder.AddAttribute(799, "class", GetMessageBubbleClass(message));
            builder.OpenElement(800, "div");
            builder.AddAttribute(801, "class", "whitespace-pre-wrap break-words [overflow-wrap:anywhere]");
            // The body is text content. The pre-wrap and overflow-wrap classes keep line breaks
            // and wrap long unbroken strings.
            builder.AddContent(802, message.Body);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Archived direct threads render without a composer, so no reply can be started from this
        // view.
        if (IsSelectedDirectMessageThreadArchived)
        {
            // Whether the thread counts as archived comes from the _archivedDirectMessageThreadIds
            // set, not from a field on the thread DTO.
            builder.AddMarkupContent(803, "<div class=\"mt-4 rounded-[24px] border border-slate-200 bg-slate-50/80 px-4 py-5 text-sm text-slate-500 dark:border-slate-800 dark:bg-slate-900/60 dark:text-slate-400\">\nArchived chats are read-only.\n</div>");
        }
        else
        {
            builder.OpenElement(804, "div");
            builder.AddAttribute(805, "class", "mt-4 rounded-[24px] border border-slate-200 bg-slate-50/80 p-2 sm:p-3 dark:border-slate-800 dark:bg-slate-900/60");
            builder.OpenElement(806, "textarea");
            builder.AddAttribute(807, "class", "min-h-[96px] w-full rounded-2xl border border-slate-300 bg-white px-4 py-3 text-sm text-slate-800 dark:border-slate-700 dark:bg-slate-950 dark:text-slate-100");
            builder.AddAttribute(808, "placeholder", "Write a message");
            // The textarea shows _directMessageReplyBody. The binder on oninput writes each
            // keystroke back to that field, which the disabled check below reads.
            builder.AddAttribute(809, "value", BindConverter.FormatValue(_directMessageReplyBody));
            builder.AddAttribute(810, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _directMessageReplyBody = value, _directMessageReplyBody));
            // Paired with the CreateBinder on oninput, this keeps the field's value in sync during
            // diffing so typed text is not overwritten by a stale value. It must immediately
            // follow the element whose value it tracks.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(811, "\n");
            builder.OpenElement(812, "div");
            builder.AddAttribute(813, "class", "mt-3 flex items-center justify-end");
            builder.OpenElement(814, "button");
            builder.AddAttribute(815, "class", DialogPrimaryButtonClass);
            // Sending is disabled for an empty or whitespace-only body. This check lives only in
            // the rendered markup, so a handler reached some other way must validate the body
            // itself.
            builder.AddAttribute(816, "disabled", string.IsNullOrWhiteSpace(_directMessageReplyBody));
            // The thread id is read when the click fires, so the reply goes to whichever thread is
            // selected at that moment.
            builder.AddAttribute(817, "onclick", ClickCallback(() => ReplyInThreadAsync(SelectedDirectMessageThread.Id)));
            builder.AddMarkupContent(818, "\nSend Message\n");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the selected group or project room. The caller guarantees _selectedGroupChat is
    /// non-null.
    /// </summary>
    private void RenderGroupChatDetail(RenderTreeBuilder builder)
    {
        // Room detail: a header with the label, kind badge, last activity, archive reason and
        // target link. Below it come the scrollable messages with an optional Load older button
        // and unread divider, then a composer or a read-only notice.
        builder.OpenElement(819, "div");
        builder.AddAttribute(820, "class", "rounded-xl border border-slate-200 p-3 dark:border-slate-800");
        builder.OpenElement(821, "div");
        builder.AddAttribute(822, "class", "flex flex-col gap-3 sm:flex-row sm:items-start sm:justify-between");
        builder.OpenElement(823, "div");
        builder.OpenElement(824, "div");
        builder.AddAttribute(825, "class", "text-sm font-semibold text-gray-900 dark:text-white");
        builder.AddContent(826, GetGroupChatPrimaryLabel(_selectedGroupChat));
        builder.CloseElement();
        builder.AddMarkupContent(827, "\n");
        builder.OpenElement(828, "div");
        builder.AddAttribute(829, "class", "mt-2 flex flex-wrap gap-2 text-xs");
        // Circle rooms get a fixed "Group room" badge. Every other kind is labelled as a project
        // chat using the target name.
        if (_selectedGroupChat.Kind == CommunityGroupChatKind.Circle)
        {
            builder.AddMarkupContent(830, "<span class=\"am-primary-soft-badge rounded-full border px-2.5 py-1\">Group room</span>");
        }
        else
        {
            builder.OpenElement(831, "span");
            builder.AddAttribute(832, "class", "rounded-full bg-teal-50 px-2.5 py-1 text-teal-700 dark:bg-teal-950/40 dark:text-teal-300");
            // GetProjectChatBadgeLabel builds the badge text from the room's target name.
            builder.AddContent(833, GetProjectChatBadgeLabel(_selectedGroupChat.CommunityTargetName));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(834, "\n");
        builder.OpenElement(835, "div");
        builder.AddAttribute(836, "class", "flex flex-wrap items-center gap-2");
        builder.OpenElement(837, "div");
        builder.AddAttribute(838, "class", "text-xs text-gray-500 dark:text-gray-400");
        // Rooms without a LastMessageAt show No messages yet here.
        builder.AddContent(839, _selectedGroupChat.LastMessageAt.HasValue
            ? FormatDateTime(_selectedGroupChat.LastMessageAt.Value, true)
            : "No messages yet");
        builder.CloseElement();
        if (_selectedGroupChat.IsArchived && !string.IsNullOrWhiteSpace(_selectedGroupChat.ArchiveReason))
        {
            builder.OpenElement(840, "span");
            builder.AddAttribute(841, "class", "rounded-full bg-amber-50 px-2.5 py-1 text-[11px] font-medium text-amber-800 dark:bg-amber-950/40 dark:text-amber-200");
            builder.AddContent(842, _selectedGroupChat.ArchiveReason);
            builder.CloseElement();
        }
        // Both detail panes navigate to the full target page with a plain link, while overview
        // cards and reviews open the target in the modal dialog.
        if (_selectedGroupChat.CommunityTargetId.HasValue)
        {
            builder.OpenElement(843, "a");
            builder.AddAttribute(844, "class", "rounded-xl border border-gray-300 px-3 py-1.5 text-xs font-medium text-gray-700 hover:bg-gray-50 dark:border-gray-700 dark:text-gray-200 dark:hover:bg-gray-800");
            builder.AddAttribute(845, "href", GetCommunityTargetDetailUrl(_selectedGroupChat.CommunityTargetId.Value, null));
            builder.AddMarkupContent(846, "\nOpen Target\n");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(847, "\n\n");
        builder.OpenElement(848, "div");
        builder.AddAttribute(849, "class", "community-message-group-scroll mt-4 space-y-3 overflow-y-auto pr-1");
        // Captures the group message container. The unread divider below carries the
        // data-group-chat-unread-anchor attribute, which lets communityMessagesScrollChildIntoView
        // find it inside this element.
        builder.AddElementReferenceCapture(850, reference => _groupChatScrollContainer = reference);
        // An empty Messages list shows a dashed placeholder in place of the list.
        if (_selectedGroupChat.Messages.Count == 0)
        {
            builder.AddMarkupContent(851, "<div class=\"rounded-xl border border-dashed border-gray-300 px-4 py-8 text-sm text-gray-500 dark:border-gray-700 dark:text-gray-400\">\nNo messages yet.\n</div>");
        }
        else
        {
            // "Load older" appears only when the room already has messages. An empty room never
            // offers it, even if HasOlderMessages is set.
            if (_selectedGroupChat.HasOlderMessages)
            {
                builder.OpenElement(852, "div");
                builder.AddAttribute(853, "class", "flex justify-center");
                builder.OpenElement(854, "button");
                builder.AddAttribute(855, "type", "button");
                builder.AddAttribute(856, "class", "rounded-full border border-slate-300 bg-white px-4 py-2 text-xs font-medium text-slate-700 hover:bg-slate-50 dark:border-slate-700 dark:bg-slate-900 dark:text-slate-200 dark:hover:bg-slate-800");
                // LoadOlderSelectedGroupChatMessagesAsync takes no arguments, so the room it works
                // on is not fixed when the button renders.
                builder.AddAttribute(857, "onclick", ClickCallback(LoadOlderSelectedGroupChatMessagesAsync));
                builder.AddMarkupContent(858, "\nLoad older messages\n");
                builder.CloseElement();
                builder.CloseElement();
            }
            foreach (var groupMessage in _selectedGroupChat.Messages)
            {
                // At most one divider is expected per room. The decision rests entirely on
                // ShouldRenderGroupChatUnreadDivider for each message, so that predicate must
                // return true for only one message in the list.
                if (ShouldRenderGroupChatUnreadDivider(_selectedGroupChat, groupMessage))
                {
                    // The divider goes just before the message the predicate picks. Because the
                    // scroll helper aligns it with block start, that unread message ends up
                    // directly below it at the top of the pane.
                    builder.AddMarkupContent(859, "<div class=\"flex items-center gap-3 py-1\" data-group-chat-unread-anchor=\"true\"><div class=\"h-px flex-1 bg-sky-200 dark:bg-sky-900\"></div>\n<div class=\"rounded-full bg-sky-50 px-3 py-1 text-[11px] font-semibold uppercase tracking-wide text-sky-700 dark:bg-sky-950/40 dark:text-sky-200\">Unread messages</div>\n<div class=\"h-px flex-1 bg-sky-200 dark:bg-sky-900\"></div></div>");
                }
                var alignment = groupMessage.IsSentByCurrentUser ? "justify-end" : "justify-start";
                builder.OpenElement(860, "div");
                builder.AddAttribute(861, "class", "flex " + alignment);
                builder.OpenElement(862, "div");
                builder.AddAttribute(863, "class", "max-w-[96%] sm:max-w-[88%]");
                builder.OpenElement(864, "div");
                builder.AddAttribute(865, "class", "mb-1 flex items-start justify-between gap-3");
                builder.OpenElement(866, "div");
                builder.AddAttribute(867, "class", "min-w-0 text-xs text-slate-500 dark:text-slate-400");
                builder.OpenElement(868, "div");
                builder.AddAttribute(869, "class", "flex " + alignment);
                builder.OpenElement(870, "span");
                builder.AddAttribute(871, "class", "font-semibold text-slate-700 dark:text-slate-200");
                // Room messages show only a display name, and unlike direct messages there is no
                // profile button for the sender.
                builder.AddContent(872, groupMessage.IsSentByCurrentUser ? "You" : groupMessage.SenderDisplayName ?? "Unknown");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(873, "\n");
                builder.OpenElement(874, "div");
                builder.AddAttribute(875, "class", "mt-1 flex flex-wrap items-center gap-x-2 gap-y-1 " + alignment);
                builder.OpenElement(876, "span");
                builder.AddContent(877, FormatMessageTimestamp(groupMessage.CreatedAt));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(878, "\n");
                builder.OpenElement(879, "div");
                builder.AddAttribute(880, "class", GetMessageBubbleClass(groupMessage));
                builder.OpenElement(881, "div");
                builder.AddAttribute(882, "class", "whitespace-pre-wrap break-words [overflow-wrap:anywhere]");
                builder.AddContent(883, groupMessage.Body);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        // Posting depends only on the room's CanPost flag. When posting is not allowed, the
        // archive reason is shown if there is one, and a generic read-only notice otherwise.
        if (_selectedGroupChat.CanPost)
        {
            builder.OpenElement(884, "div");
            builder.AddAttribute(885, "class", "mt-4 rounded-xl bg-slate-50 p-3 dark:bg-slate-900/60");
            builder.OpenElement(886, "textarea");
            builder.AddAttribute(887, "class", "min-h-[90px] w-full rounded-xl border border-gray-300 bg-white px-3 py-2 text-sm dark:border-gray-700 dark:bg-gray-800 dark:text-white");
            builder.AddAttribute(888, "placeholder", "Write a message");
            builder.AddAttribute(889, "value", BindConverter.FormatValue(_groupChatReplyBody));
            // Bound to _groupChatReplyBody in the same way the direct reply box is bound.
            builder.AddAttribute(890, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _groupChatReplyBody = value, _groupChatReplyBody));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(891, "\n");
            builder.OpenElement(892, "button");
            builder.AddAttribute(893, "class", "am-primary-btn mt-3 rounded-xl px-4 py-2 text-sm font-medium disabled:cursor-not-allowed");
            // As with direct replies, the button is disabled for blank text. Only the UI enforces
            // this.
            builder.AddAttribute(894, "disabled", string.IsNullOrWhiteSpace(_groupChatReplyBody));
            // ReplyInSelectedGroupChatAsync takes no arguments, so the room is not fixed when the
            // button renders.
            builder.AddAttribute(895, "onclick", ClickCallback(ReplyInSelectedGroupChatAsync));
            builder.AddMarkupContent(896, "\nSend Message\n");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(897, "div");
            builder.AddAttribute(898, "class", "mt-4 rounded-xl border border-dashed border-gray-300 px-4 py-6 text-sm text-gray-500 dark:border-gray-700 dark:text-gray-400");
            // For example, an archived room with reason text shows that text here. A room that is
            // not archived, or one with a blank reason, shows the generic notice.
            builder.AddContent(899, _selectedGroupChat.IsArchived && !string.IsNullOrWhiteSpace(_selectedGroupChat.ArchiveReason)
                ? _selectedGroupChat.ArchiveReason
                : "You can read this room, but only active members of the room can post.");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The composer is a fixed overlay rendered only while _showNewChatComposer is true.
    /// </summary>
    private void RenderNewChatComposer(RenderTreeBuilder builder)
    {
        // Close and Cancel both call CloseNewChatComposer. The backdrop has no click handler of
        // its own in this tree.
        builder.OpenElement(907, "div");
        builder.AddAttribute(908, "class", "fixed inset-0 z-50 flex items-center justify-center bg-slate-950/60 p-4 backdrop-blur-sm");
        builder.OpenElement(909, "div");
        builder.AddAttribute(910, "class", "w-full max-w-xl rounded-[28px] border border-slate-200 bg-white p-5 shadow-2xl dark:border-slate-800 dark:bg-slate-950");
        // Stopping click propagation at the panel keeps clicks inside the composer from reaching
        // the backdrop div.
        builder.AddEventStopPropagationAttribute(911, "onclick", true);
        builder.OpenElement(912, "div");
        builder.AddAttribute(913, "class", "flex items-start justify-between gap-4");
        builder.AddMarkupContent(914, "<div><h2 class=\"text-lg font-semibold text-slate-950 dark:text-white\">Start chat</h2></div>\n");
        builder.OpenElement(915, "button");
        builder.AddAttribute(916, "type", "button");
        builder.AddAttribute(917, "class", DialogCloseButtonClass);
        builder.AddAttribute(918, "onclick", ClickCallback(CloseNewChatComposer));
        builder.AddContent(919, "Close");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(920, "\n\n");
        builder.OpenElement(921, "div");
        builder.AddAttribute(922, "class", "mt-4 space-y-3");
        builder.OpenElement(923, "input");
        builder.AddAttribute(924, "class", DialogInputClass);
        builder.AddAttribute(925, "placeholder", "Recipient username");
        // The recipient input is not bound with CreateBinder. Its value reads
        // _newMessageRecipientUserName, and its input events go to
        // OnNewMessageRecipientInputAsync.
        builder.AddAttribute(926, "value", _newMessageRecipientUserName);
        // Each keystroke in the recipient field triggers an async handler that refreshes
        // _newMessageRecipientSuggestions. The list below renders only when that handler has
        // returned at least one suggestion.
        builder.AddAttribute(927, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnNewMessageRecipientInputAsync));
        builder.CloseElement();
        if (_newMessageRecipientSuggestions.Count > 0)
        {
            builder.OpenElement(928, "div");
            builder.AddAttribute(929, "class", "community-message-recipient-list");
            foreach (var suggestion in _newMessageRecipientSuggestions)
            {
                builder.OpenElement(930, "button");
                builder.AddAttribute(931, "type", "button");
                builder.AddAttribute(932, "class", "community-message-recipient-option");
                // Choosing a suggestion calls ApplyRecipientSuggestion with the picked entry.
                builder.AddAttribute(933, "onclick", ClickCallback(() => ApplyRecipientSuggestion(suggestion)));
                if (!string.IsNullOrWhiteSpace(suggestion.ProfileImageUrl))
                {
                    builder.OpenElement(934, "img");
                    builder.AddAttribute(935, "src", suggestion.ProfileImageUrl);
                    builder.AddAttribute(936, "loading", "lazy");
                    builder.AddAttribute(937, "alt", suggestion.UserName);
                    builder.AddAttribute(938, "class", "community-message-recipient-avatar");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(939, "span");
                    builder.AddAttribute(940, "class", "community-message-recipient-avatar community-message-recipient-avatar--fallback");
                    // When there is no profile image, the fallback avatar text is built from the
                    // public label first and then the username.
                    builder.AddContent(941, GetDirectMessageAvatarText(suggestion.PublicLabel, suggestion.UserName));
                    builder.CloseElement();
                }
                builder.OpenElement(942, "span");
                builder.AddAttribute(943, "class", "min-w-0 flex-1");
                builder.OpenElement(944, "span");
                builder.AddAttribute(945, "class", "community-message-recipient-option-primary");
                builder.AddContent(946, "@" + suggestion.UserName);
                builder.CloseElement();
                // Unlike the group invite list, the label here is shown even when it equals the
                // username.
                if (!string.IsNullOrWhiteSpace(suggestion.PublicLabel))
                {
                    builder.OpenElement(947, "span");
                    builder.AddAttribute(948, "class", "community-message-recipient-option-secondary");
                    builder.AddContent(949, suggestion.PublicLabel);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.OpenElement(950, "textarea");
        builder.AddAttribute(951, "class", "min-h-[140px] w-full rounded-2xl border border-slate-300 bg-white px-4 py-3 text-sm text-slate-800 dark:border-slate-700 dark:bg-slate-900 dark:text-slate-100");
        builder.AddAttribute(952, "placeholder", "Write your first message");
        builder.AddAttribute(953, "value", BindConverter.FormatValue(_newMessageBody));
        // The first message is bound to _newMessageBody, one of the two fields CanStartNewChat
        // checks.
        builder.AddAttribute(954, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _newMessageBody = value, _newMessageBody));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(955, "\n\n");
        builder.OpenElement(956, "div");
        builder.AddAttribute(957, "class", "mt-4 flex items-center justify-end gap-2");
        builder.OpenElement(958, "button");
        builder.AddAttribute(959, "type", "button");
        builder.AddAttribute(960, "class", DialogSecondaryButtonClass);
        builder.AddAttribute(961, "onclick", ClickCallback(CloseNewChatComposer));
        builder.AddContent(962, "Cancel");
        builder.CloseElement();
        builder.AddMarkupContent(963, "\n");
        builder.OpenElement(964, "button");
        builder.AddAttribute(965, "type", "button");
        builder.AddAttribute(966, "class", DialogPrimaryButtonClass);
        // Start is enabled only when CanStartNewChat is true.
        builder.AddAttribute(967, "disabled", !CanStartNewChat);
        // CanStartNewChat needs a recipient that is non-blank after NormalizeRecipientUserName and
        // a body that is non-blank after trimming, so a body of only spaces keeps Start Chat
        // disabled.
        builder.AddAttribute(968, "onclick", ClickCallback(StartConversationAsync));
        builder.AddMarkupContent(969, "\nStart Chat\n");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Native &lt;dialog&gt; for creating a group. It is added while _showCreateGroup is true and
    /// opened by OnAfterRenderAsync through the reference captured inside it.
    /// </summary>
    private void RenderCreateGroupDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(970, "dialog");
        builder.AddAttribute(971, "class", "community-group-dialog");
        // Escape's cancel event is prevented, so the dialog closes only through its own buttons.
        builder.AddEventPreventDefaultAttribute(972, "oncancel", true);
        // The reference to the native dialog element is captured for interop.
        builder.AddElementReferenceCapture(973, reference => _createGroupDialogRef = reference);
        builder.OpenElement(974, "div");
        builder.AddAttribute(975, "class", "community-group-dialog__panel w-full rounded-[28px] border border-slate-200 bg-white p-5 shadow-2xl dark:border-slate-800 dark:bg-slate-950");
        builder.AddEventStopPropagationAttribute(976, "onclick", true);
        builder.OpenElement(977, "div");
        builder.AddAttribute(978, "class", "flex items-start justify-between gap-4");
        builder.AddMarkupContent(979, "<div><h2 class=\"text-lg font-semibold text-slate-950 dark:text-white\">Create group</h2>\n<p class=\"mt-1 text-sm text-slate-500 dark:text-slate-400\">Set up a reusable collaborator group for future projects.</p></div>\n");
        builder.OpenElement(980, "button");
        builder.AddAttribute(981, "type", "button");
        builder.AddAttribute(982, "class", DialogCloseButtonClass);
        builder.AddAttribute(983, "onclick", ClickCallback(CloseCreateGroupDialog));
        builder.AddContent(984, "Close");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(985, "\n\n");
        builder.OpenElement(986, "div");
        builder.AddAttribute(987, "class", "mt-4 space-y-3");
        builder.OpenElement(988, "input");
        builder.AddAttribute(989, "class", DialogInputClass);
        builder.AddAttribute(990, "placeholder", "Group name");
        builder.AddAttribute(991, "value", BindConverter.FormatValue(_newCircle.Name));
        // The name box is bound to _newCircle.Name, which CanCreateGroup checks after trimming.
        builder.AddAttribute(992, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _newCircle.Name = value, _newCircle.Name));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(993, "\n");
        builder.OpenElement(994, "textarea");
        builder.AddAttribute(995, "class", DialogTextareaClass);
        builder.AddAttribute(996, "placeholder", "Short description for what this group is for");
        builder.AddAttribute(997, "value", BindConverter.FormatValue(_newCircle.Description));
        builder.AddAttribute(998, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _newCircle.Description = value, _newCircle.Description));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(999, "\n\n");
        builder.OpenElement(1000, "div");
        builder.AddAttribute(1001, "class", "mt-4 flex items-center justify-end gap-2");
        builder.OpenElement(1002, "button");
        builder.AddAttribute(1003, "type", "button");
        builder.AddAttribute(1004, "class", DialogSecondaryButtonClass);
        builder.AddAttribute(1005, "onclick", ClickCallback(CloseCreateGroupDialog));
        builder.AddContent(1006, "Cancel");
        builder.CloseElement();
        builder.AddMarkupContent(1007, "\n");
        builder.OpenElement(1008, "button");
        builder.AddAttribute(1009, "type", "button");
        builder.AddAttribute(1010, "class", DialogPrimaryButtonClass);
        // Creating a group is gated by CanCreateGroup, and saving an edit by CanSaveEditedGroup.
        // Both buttons stay disabled until their condition holds.
        builder.AddAttribute(1011, "disabled", !CanCreateGroup);
        // For example, a name of three spaces trims to empty, which keeps Create Group disabled.
        builder.AddAttribute(1012, "onclick", ClickCallback(CreateCircleAsync));
        builder.AddMarkupContent(1013, "\nCreate Group\n");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The edit dialog binds directly to _editingCircle, so typed changes are applied only when
    /// Save is pressed.
    /// </summary>
    private void RenderEditGroupDialog(RenderTreeBuilder builder)
    {
        // Same dialog shape as the create dialog, with its reference stored in _editGroupDialogRef
        // for OnAfterRenderAsync.
        builder.OpenElement(1014, "dialog");
        builder.AddAttribute(1015, "class", "community-group-dialog");
        builder.AddEventPreventDefaultAttribute(1016, "oncancel", true);
        builder.AddElementReferenceCapture(1017, reference => _editGroupDialogRef = reference);
        builder.OpenElement(1018, "div");
        builder.AddAttribute(1019, "class", "community-group-dialog__panel w-full rounded-[28px] border border-slate-200 bg-white p-5 shadow-2xl dark:border-slate-800 dark:bg-slate-950");
        builder.AddEventStopPropagationAttribute(1020, "onclick", true);
        builder.OpenElement(1021, "div");
        builder.AddAttribute(1022, "class", "flex items-start justify-between gap-4");
        builder.AddMarkupContent(1023, "<div><h2 class=\"text-lg font-semibold text-slate-950 dark:text-white\">Edit group</h2>\n<p class=\"mt-1 text-sm text-slate-500 dark:text-slate-400\">Update the group name and description without expanding the main card.</p></div>\n");
        builder.OpenElement(1024, "button");
        builder.AddAttribute(1025, "type", "button");
        builder.AddAttribute(1026, "class", DialogCloseButtonClass);
        builder.AddAttribute(1027, "onclick", ClickCallback(CloseEditCircleDialog));
        builder.AddContent(1028, "Close");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(1029, "\n\n");
        builder.OpenElement(1030, "div");
        builder.AddAttribute(1031, "class", "mt-4 space-y-3");
        builder.OpenElement(1032, "input");
        builder.AddAttribute(1033, "class", DialogInputClass);
        builder.AddAttribute(1034, "placeholder", "Group name");
        builder.AddAttribute(1035, "value", BindConverter.FormatValue(_editingCircle.Name));
        builder.AddAttribute(1036, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _editingCircle.Name = value, _editingCircle.Name));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(1037, "\n");
        builder.OpenElement(1038, "textarea");
        builder.AddAttribute(1039, "class", DialogTextareaClass);
        builder.AddAttribute(1040, "placeholder", "Short description for what this group is for");
        builder.AddAttribute(1041, "value", BindConverter.FormatValue(_editingCircle.Description));
        builder.AddAttribute(1042, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _editingCircle.Description = value, _editingCircle.Description));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(1043, "\n\n");
        builder.OpenElement(1044, "div");
        builder.AddAttribute(1045, "class", "mt-4 flex flex-col gap-3 sm:flex-row sm:items-center sm:justify-between");
        builder.OpenElement(1046, "button");
        builder.AddAttribute(1047, "type", "button");
        builder.AddAttribute(1048, "class", "rounded-xl border border-red-300 px-4 py-2 text-sm font-medium text-red-700 hover:bg-red-50 dark:border-red-900 dark:text-red-300 dark:hover:bg-red-950/20");
        // Delete Group in the edit dialog calls DeleteCircleAsync. The separate confirmation
        // dialog then settles the outcome through HandleDeleteCircleConfirmAsync(true) or
        // HandleDeleteCircleConfirmAsync(false).
        builder.AddAttribute(1049, "onclick", ClickCallback(DeleteCircleAsync));
        builder.AddMarkupContent(1050, "\nDelete Group\n");
        builder.CloseElement();
        builder.AddMarkupContent(1051, "\n");
        builder.OpenElement(1052, "div");
        builder.AddAttribute(1053, "class", "flex items-center justify-end gap-2");
        builder.OpenElement(1054, "button");
        builder.AddAttribute(1055, "type", "button");
        builder.AddAttribute(1056, "class", DialogSecondaryButtonClass);
        builder.AddAttribute(1057, "onclick", ClickCallback(CloseEditCircleDialog));
        builder.AddContent(1058, "Cancel");
        builder.CloseElement();
        builder.AddMarkupContent(1059, "\n");
        builder.OpenElement(1060, "button");
        builder.AddAttribute(1061, "type", "button");
        builder.AddAttribute(1062, "class", DialogPrimaryButtonClass);
        // CanSaveEditedGroup also needs _editingCircleId to hold a value, so Save stays disabled
        // when no group is being edited.
        builder.AddAttribute(1063, "disabled", !CanSaveEditedGroup);
        builder.AddAttribute(1064, "onclick", ClickCallback(SaveCircleAsync));
        builder.AddMarkupContent(1065, "\nSave Group\n");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderDeleteGroupConfirmDialog(RenderTreeBuilder builder)
    {
        // The confirmation's reference goes to _deleteCircleConfirmDialogRef, which
        // OnAfterRenderAsync opens while _showDeleteCircleConfirmDialog is set.
        builder.OpenElement(1066, "dialog");
        builder.AddAttribute(1067, "class", "community-group-dialog");
        builder.AddEventPreventDefaultAttribute(1068, "oncancel", true);
        builder.AddElementReferenceCapture(1069, reference => _deleteCircleConfirmDialogRef = reference);
        builder.OpenElement(1070, "div");
        // max-w-md makes this panel narrower than the create and edit panels.
        builder.AddAttribute(1071, "class", "community-group-dialog__panel w-full max-w-md rounded-[28px] border border-slate-200 bg-white p-5 shadow-2xl dark:border-slate-800 dark:bg-slate-950");
        builder.AddEventStopPropagationAttribute(1072, "onclick", true);
        builder.OpenElement(1073, "div");
        builder.AddAttribute(1074, "class", "flex items-start justify-between gap-4");
        builder.OpenElement(1075, "div");
        builder.AddMarkupContent(1076, "<h2 class=\"text-lg font-semibold text-slate-950 dark:text-white\">Delete group</h2>\n");
        builder.OpenElement(1077, "p");
        builder.AddAttribute(1078, "class", "mt-2 text-sm text-slate-600 dark:text-slate-300");
        // The confirmation text is the caller-prepared _deleteCircleConfirmMessage, rendered as
        // text content, not as markup.
        builder.AddContent(1079, _deleteCircleConfirmMessage);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(1080, "\n\n");
        builder.OpenElement(1081, "div");
        builder.AddAttribute(1082, "class", "mt-5 flex items-center justify-end gap-2");
        builder.OpenElement(1083, "button");
        builder.AddAttribute(1084, "type", "button");
        builder.AddAttribute(1085, "class", DialogSecondaryButtonClass);
        // Cancel and Delete Group both call HandleDeleteCircleConfirmAsync and differ only in the
        // flag they pass.
        builder.AddAttribute(1086, "onclick", ClickCallback(() => HandleDeleteCircleConfirmAsync(false)));
        builder.AddMarkupContent(1087, "\nCancel\n");
        builder.CloseElement();
        builder.AddMarkupContent(1088, "\n");
        builder.OpenElement(1089, "button");
        builder.AddAttribute(1090, "type", "button");
        builder.AddAttribute(1091, "class", "rounded-xl border border-red-300 bg-red-600 px-4 py-2 text-sm font-medium text-white hover:bg-red-700 dark:border-red-900 dark:bg-red-700 dark:hover:bg-red-600");
        builder.AddAttribute(1092, "onclick", ClickCallback(() => HandleDeleteCircleConfirmAsync(true)));
        builder.AddMarkupContent(1093, "\nDelete Group\n");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The Syncfusion dialog hosts the community target detail inside the hub, so viewing a target
    /// does not navigate away from the page.
    /// </summary>
    private void RenderCommunityTargetDetailDialog(RenderTreeBuilder builder)
    {
        // Target dialog settings: up to 96vw or 1400px wide, 90vh tall, modal, draggable, with a
        // close icon.
        builder.OpenComponent<SfDialog>(1094);
        builder.AddComponentParameter(1095, "Width", "min(96vw, 1400px)");
        builder.AddComponentParameter(1096, "Height", "90vh");
        // Targeting the hub root by id confines the modal to this page's element. The root div in
        // BuildRenderTree must keep the id "community-collaboration-hub" for this selector to
        // match.
        builder.AddComponentParameter(1097, "Target", "#community-collaboration-hub");
        builder.AddComponentParameter(1098, "CssClass", "community-collaboration-target-dialog");
        builder.AddComponentParameter(1099, "IsModal", true);
        builder.AddComponentParameter(1100, "ShowCloseIcon", true);
        builder.AddComponentParameter(1101, "AllowDragging", true);
        builder.AddComponentParameter(1102, "Visible", _communityTargetDetailDialogVisible);
        // Writes the visibility back when the dialog closes itself, through the close icon or the
        // modal overlay. Without this, the field would stay true and the next render would reopen
        // the dialog.
        builder.AddComponentParameter(1103, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool visible) => _communityTargetDetailDialogVisible = visible));
        builder.AddComponentParameter(1104, "ChildContent", (RenderFragment)(dialogContent =>
        {
            dialogContent.OpenComponent<DialogEvents>(1105);
            // The open handler sets MaxHeight to "100%" so the 90vh dialog height, not a default
            // cap, bounds the embedded detail view.
            dialogContent.AddComponentParameter(1106, "OnOpen", EventCallback.Factory.Create<BeforeOpenEventArgs>(this, args => args.MaxHeight = "100%"));
            // PreventFocus stops the dialog from moving focus into its content when it opens.
            dialogContent.AddComponentParameter(1107, "Opened", EventCallback.Factory.Create<OpenEventArgs>(this, args => args.PreventFocus = true));
            dialogContent.CloseComponent();
            dialogContent.AddMarkupContent(1108, "\n");
            dialogContent.OpenComponent<DialogTemplates>(1109);
            dialogContent.AddComponentParameter(1110, "Header", (RenderFragment)(header =>
            {
                // The header shows the title stored in _communityTargetDetailDialogTitle.
                header.AddContent(1111, _communityTargetDetailDialogTitle);
            }));
            dialogContent.AddComponentParameter(1112, "Content", (RenderFragment)(content =>
            {
                // The dialog shell is always rendered, so its content must tolerate having no
                // target. Until a target id is set, the body stays empty and no
                // CommunityTargetDetail is created.
                if (_communityTargetDetailDialogTargetId.HasValue)
                {
                    content.OpenComponent<CommunityTargetDetail>(1113);
                    content.AddComponentParameter(1114, "CommunityTargetId", _communityTargetDetailDialogTargetId.Value);
                    content.AddComponentParameter(1115, "IsModalMode", true);
                    // The detail receives the target id, modal mode and the stored workspace
                    // value.
                    content.AddComponentParameter(1116, "Workspace", _communityTargetDetailDialogWorkspace);
                    // OnClose lets the embedded detail view close the dialog through
                    // CloseCommunityTargetDetailDialogAsync.
                    content.AddComponentParameter(1117, "OnClose", EventCallback.Factory.Create(this, CloseCommunityTargetDetailDialogAsync));
                    // Keying the detail component on the target id makes Blazor dispose it and
                    // build a new instance when another target is opened, rather than reusing one
                    // instance and its state from the previous target.
                    content.SetKey(_communityTargetDetailDialogTargetId.Value);
                    content.CloseComponent();
                }
            }));
            dialogContent.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
