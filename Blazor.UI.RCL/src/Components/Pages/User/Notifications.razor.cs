/*
 * Renders a notification dialog with four filtered list tabs and a preferences tab, and keeps an
 * unread count in step with the notification API. Data flows from the API into
 * NotificationsListAll. DisplayNotificationsOfTab then filters it into NotificationsList according
 * to SelectedTabIndex, and the Build methods render that result. Loads happen on initialization,
 * when the event service raises OnNotificationsChanged, after each user action, and on a 60-second
 * PeriodicTimer loop; each one reports the count to the UnreadCountChanged callback through
 * UpdateUnreadCountAsync. Delivery preferences are read and written as one object under a fixed
 * preference key, and Dispose unsubscribes and cancels the polling loop.
 */
using System.Runtime.InteropServices;
using System.Threading;
using Blazor.Model.SessionData;
using Blazor.Services.Api.AUser.Interfaces;
using Blazor.Services.Api.Settings;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.Common;
using Shared.Model.DTO.Notifications;
using Shared.Model.DTO.Users;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Pages.User;

/// <summary>
/// Implements IDisposable so that the event subscription, timer and token source created in
/// OnInitializedAsync are released when the component leaves the render tree.
/// </summary>
public class Notifications : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Invoked with the count every time UpdateUnreadCountAsync runs, even when the value is
    /// unchanged, and only if a parent has bound a delegate.
    /// </summary>
    [Parameter] public EventCallback<int> UnreadCountChanged { get; set; }

    [Inject] private SessionData _sessionData { get; set; }
    [Inject] private INotificationEventService _notificationEventService { get; set; }
    /// <summary>
    /// Used only by OpenNotificationLinkAsync; any exception from its OpenAsync call is turned into
    /// a warning toast instead of propagating.
    /// </summary>
    [Inject] private IAstroManagerLinkService AstroManagerLinkService { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    /// <summary>
    /// Reads and writes the whole DeliveryPreferences object under
    /// NotificationDeliveryPreferenceKey.
    /// </summary>
    [Inject] private UserPreferenceService UserPreferenceService { get; set; }
    /// <summary>
    /// Every fetch, count, mark, delete and create goes through this service; its exceptions
    /// propagate to the caller unless a try block around the call catches them.
    /// </summary>
    [Inject] private INotificationApiService _notificationService { get; set; }

    /// <summary>
    /// Assigned by the reference capture in BuildRenderTree once the dialog has rendered;
    /// ResizeHandler checks it for null because a resize call can arrive before that.
    /// </summary>
    public SfDialog Dialog;
    /// <summary>
    /// Holds the count last reported by the API, or 0 right after mark-all. Any value above zero
    /// shows the header pill, the Unread tab pill and the "Mark all as read" button.
    /// </summary>
    public int UnreadCount { get; set; } = 0;

    /// <summary>
    /// Unfiltered result of the last fetch; the list never renders it directly, only through
    /// NotificationsList.
    /// </summary>
    private List<NotificationDto> NotificationsListAll { get; set; } = new();
    /// <summary>
    /// Tab-filtered view of NotificationsListAll. For tab 3 and the fallback branch it is the same
    /// list instance, not a copy.
    /// </summary>
    private List<NotificationDto> NotificationsList { get; set; } = new();
    /// <summary>
    /// Passed to SfDialog's Visible parameter on each render. While true, every polling tick also
    /// refetches the lists, even when the count has not changed.
    /// </summary>
    public bool IsDialogVisible = false;
    /// <summary>
    /// 0 is Unread, 1 Events, 2 News, 3 All and 4 Preferences; any other value takes the default
    /// branches, which show all notifications and the generic empty-state text.
    /// </summary>
    public int SelectedTabIndex = 0;
    /// <summary>
    /// Switched between two widths by ResizeHandler and passed to the dialog's Width parameter on
    /// the next render.
    /// </summary>
    public string DialogWidth = "448px";
    private const int PreferencesTabIndex = 4;

    /// <summary>
    /// Every read and save of DeliveryPreferences uses this key, so changing it would stop
    /// previously stored preferences from being found.
    /// </summary>
    private const string NotificationDeliveryPreferenceKey = "notifications.delivery.v1";
    /// <summary>
    /// Added as a bare attribute to every element built here; the same token is also written
    /// literally inside the markup strings, so both places must change together.
    /// </summary>
    private const string ScopeId = "b-gkhtg52qh2";

    /// <summary>
    /// Starts from defaults so the preferences tab can render before
    /// LoadNotificationPreferencesAsync completes, or if that load throws.
    /// </summary>
    private NotificationDeliveryPreferencesDto DeliveryPreferences { get; set; } = NotificationDeliveryPreferenceDefaults.Create();

    /// <summary>
    /// PeriodicTimer does not tick immediately, so the first poll runs one full interval after
    /// initialization.
    /// </summary>
    private static readonly TimeSpan NotificationPollingInterval = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Each entry renders one preferences card, in this order. Key is looked up in
    /// DeliveryPreferences.Types during render, so each key must be one that
    /// EnsurePreferenceDefaults fills in from NotificationTypeKeys.All.
    /// </summary>
    private static readonly List<(string Key, string Title, string Description)> NotificationPreferenceRows = new()
    {
        ("admin_or_system_message", "Admin or system message", "Important AstroManager account or system-wide updates."),
        ("runtime_safety_violation", "Runtime safety violation", "Safety alerts from active client runtime monitoring."),
        ("target_completed", "Target completed", "Triggers when a scheduled target is automatically marked completed."),
        ("client_license_status_changed", "Client license status changed", "Triggers when a client license is enabled or disabled."),
        ("community_target_new_comment", "Comment", "Notifies when followed community targets receive new comments."),
        ("community_target_comment_reply", "Comment reply", "Notifies when another user replies to one of your comments."),
        ("community_target_new_astrobin_link", "Community target AstroBin link", "Notifies when followed community targets receive new AstroBin attachments."),
        ("community_direct_message_received", "Community direct message", "Notifies when another user sends you a direct community message."),
        ("community_project_chat_message_received", "Project chat message", "Notifies when a collaboration project room gets a new message."),
        ("community_target_collaboration_review_received", "Collaboration review", "Notifies when another collaborator leaves review feedback for you.")
    };

    /// <summary>
    /// Created in OnInitializedAsync and disposed in Dispose; RunPollingAsync returns at once if
    /// the timer is still null.
    /// </summary>
    private System.Threading.PeriodicTimer _pollingTimer;
    /// <summary>
    /// Cancelling this token makes the pending WaitForNextTickAsync throw
    /// OperationCanceledException, which ends the polling loop.
    /// </summary>
    private System.Threading.CancellationTokenSource _pollingCancellationTokenSource;
    /// <summary>
    /// Holds the background polling loop that OnInitializedAsync starts.
    /// </summary>
    private Task _pollingTask;

    /// <summary>
    /// Builds the root section and the SfDialog. Blazor's diffing matches frames between renders by
    /// these sequence numbers, so each one must stay unique and tied to its position; the helper
    /// methods share one numbering range, which is why the reference capture uses 258.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, ScopeId);
        builder.OpenComponent<SfDialog>(2);
        // The Target selector makes the dialog position itself relative to that page element
        // rather than the whole viewport.
        builder.AddComponentParameter(3, "Target", "#x-main-page");
        builder.AddComponentParameter(4, "ID", "notification");
        builder.AddComponentParameter(5, "CssClass", "notification-dialog am-dialog");
        builder.AddComponentParameter(6, "Visible", IsDialogVisible);
        builder.AddComponentParameter(7, "Width", DialogWidth);
        builder.AddComponentParameter(8, "aria-label", "notification");
        builder.AddComponentParameter(9, "role", "dialog");
        // Passing the method as a RenderFragment means BuildDialogContent runs inside the dialog's
        // own render, reading the current field values each time.
        builder.AddAttribute(10, "ChildContent", (RenderFragment)BuildDialogContent);
        // The capture runs after the dialog is built and stores its instance for ResizeHandler's
        // RefreshPositionAsync call.
        builder.AddComponentReferenceCapture(258, value => Dialog = (SfDialog)value);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Supplies the dialog's position, header and body templates, and an Opened handler, as child
    /// components of SfDialog.
    /// </summary>
    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DialogPositionData>(11);
        builder.AddComponentParameter(12, "X", "right");
        builder.AddComponentParameter(13, "Y", "top");
        builder.CloseComponent();
        builder.AddMarkupContent(14, "\n        ");

        builder.OpenComponent<DialogTemplates>(15);
        builder.AddAttribute(16, "Header", (RenderFragment)BuildDialogHeader);
        builder.AddAttribute(53, "Content", (RenderFragment)BuildDialogBody);
        builder.CloseComponent();
        builder.AddMarkupContent(255, "\n        ");

        builder.OpenComponent<DialogEvents>(256);
        builder.AddComponentParameter(257, "Opened", EventCallback.Factory.Create<OpenEventArgs>(this, args =>
        {
            // Stops the dialog from moving keyboard focus into itself when it opens.
            args.PreventFocus = true;
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the title row and the actions row. Both the unread pill and the mark-all button
    /// depend on UnreadCount &gt; 0, so they disappear as soon as the count reaches zero.
    /// </summary>
    private void BuildDialogHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "notification-dialog__header");
        builder.AddAttribute(19, ScopeId);

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "notification-dialog__header-top");
        builder.AddAttribute(22, ScopeId);

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "notification-dialog__header-title");
        builder.AddAttribute(25, ScopeId);
        builder.OpenElement(26, "h2");
        builder.AddAttribute(27, "class", "am-dialog-title notification-dialog__title");
        builder.AddAttribute(28, ScopeId);
        builder.AddContent(29, localizer["Notifications"].Value);
        builder.CloseElement();
        if (UnreadCount > 0)
        {
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "am-pill am-pill--primary notification-dialog__unread-pill");
            builder.AddAttribute(32, ScopeId);
            // For example, an UnreadCount of 3 renders "3 unread". Unlike the title, this text is
            // not passed through the localizer.
            builder.AddContent(33, $"{UnreadCount} unread");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(34, "\n\n                        ");

        builder.OpenElement(35, "button");
        builder.AddAttribute(36, "type", "button");
        builder.AddAttribute(37, "class", "am-action-btn am-action-btn--icon notification-dialog__close");
        // Closing only hides the dialog; lists and count stay as they are until the next open,
        // poll or event.
        builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseNotificationsAsync));
        builder.AddAttribute(39, "aria-label", "Close notifications");
        builder.AddAttribute(40, ScopeId);
        builder.AddMarkupContent(41, "<span class=\"e-icons e-close\" aria-hidden=\"true\" b-gkhtg52qh2></span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(42, "\n\n                    ");

        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "notification-dialog__header-actions");
        builder.AddAttribute(45, ScopeId);
        if (UnreadCount > 0)
        {
            builder.OpenElement(46, "button");
            builder.AddAttribute(47, "type", "button");
            builder.AddAttribute(48, "class", "am-btn-secondary notification-dialog__mark-all");
            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MarkAllAsRead));
            builder.AddAttribute(50, ScopeId);
            builder.AddMarkupContent(51, "<span class=\"e-icons e-check\" aria-hidden=\"true\" b-gkhtg52qh2></span>\n                                ");
            builder.AddMarkupContent(52, "<span b-gkhtg52qh2>Mark all as read</span>");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders a strip of five tab buttons, then exactly one of three regions: the preferences
    /// cards, an empty state, or the notification list.
    /// </summary>
    private void BuildDialogBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "notification-dialog__body");
        builder.AddAttribute(56, ScopeId);

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "am-tab-strip notification-dialog__tabs");
        builder.AddAttribute(59, ScopeId);
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "am-tab-strip__items notification-dialog__tab-items");
        builder.AddAttribute(62, ScopeId);

        builder.OpenElement(63, "button");
        builder.AddAttribute(64, "type", "button");
        builder.AddAttribute(65, "class", GetTabButtonClass(0));
        // Each lambda captures its literal index. SelectTabAsync refilters the cached list and
        // calls the API only for the preferences tab.
        builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectTabAsync(0)));
        builder.AddAttribute(67, ScopeId);
        builder.AddMarkupContent(68, "<span b-gkhtg52qh2>Unread</span>");
        if (UnreadCount > 0)
        {
            builder.OpenElement(69, "span");
            builder.AddAttribute(70, "class", "am-pill am-pill--primary notification-dialog__tab-pill");
            builder.AddAttribute(71, ScopeId);
            builder.AddContent(72, UnreadCount);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(73, "\n                            ");

        builder.OpenElement(74, "button");
        builder.AddAttribute(75, "type", "button");
        builder.AddAttribute(76, "class", GetTabButtonClass(1));
        builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectTabAsync(1)));
        builder.AddAttribute(78, ScopeId);
        builder.AddMarkupContent(79, "<span b-gkhtg52qh2>Events</span>");
        builder.CloseElement();
        builder.AddMarkupContent(80, "\n                            ");

        builder.OpenElement(81, "button");
        builder.AddAttribute(82, "type", "button");
        builder.AddAttribute(83, "class", GetTabButtonClass(2));
        builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectTabAsync(2)));
        builder.AddAttribute(85, ScopeId);
        builder.AddMarkupContent(86, "<span b-gkhtg52qh2>News</span>");
        builder.CloseElement();
        builder.AddMarkupContent(87, "\n                            ");

        builder.OpenElement(88, "button");
        builder.AddAttribute(89, "type", "button");
        builder.AddAttribute(90, "class", GetTabButtonClass(3));
        builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectTabAsync(3)));
        builder.AddAttribute(92, ScopeId);
        builder.AddMarkupContent(93, "<span b-gkhtg52qh2>All</span>");
        builder.CloseElement();
        builder.AddMarkupContent(94, "\n                            ");

        builder.OpenElement(95, "button");
        builder.AddAttribute(96, "type", "button");
        builder.AddAttribute(97, "class", GetTabButtonClass(PreferencesTabIndex));
        builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectTabAsync(PreferencesTabIndex)));
        builder.AddAttribute(99, "aria-label", "Preferences");
        builder.AddAttribute(100, "title", "Preferences");
        builder.AddAttribute(101, ScopeId);
        builder.AddMarkupContent(102, "<span class=\"e-icons e-settings\" aria-hidden=\"true\" b-gkhtg52qh2></span>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // The preferences check must come first, because DisplayNotificationsOfTab empties
        // NotificationsList for that tab and the empty-state branch would otherwise win.
        if (SelectedTabIndex == PreferencesTabIndex)
        {
            BuildPreferences(builder);
        }
        else if (NotificationsList.Count == 0)
        {
            builder.OpenElement(163, "div");
            builder.AddAttribute(164, "class", "am-empty-state notification-dialog__empty-state");
            builder.AddAttribute(165, ScopeId);
            builder.OpenElement(166, "h3");
            builder.AddAttribute(167, "class", "am-section-title");
            builder.AddAttribute(168, ScopeId);
            builder.AddContent(169, GetEmptyStateTitle());
            builder.CloseElement();
            builder.AddMarkupContent(170, "\n                            ");
            builder.OpenElement(171, "p");
            builder.AddAttribute(172, "class", "am-section-subtitle");
            builder.AddAttribute(173, ScopeId);
            builder.AddContent(174, GetEmptyStateMessage());
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(175, "div");
            builder.AddAttribute(176, "class", "notification-dialog__list");
            builder.AddAttribute(177, "role", "list");
            builder.AddAttribute(178, "aria-label", "Notifications");
            builder.AddAttribute(179, ScopeId);
            // Items render in the order the API returned them, after filtering.
            foreach (var notification in NotificationsList)
            {
                BuildNotificationItem(builder, notification);
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders a master push card followed by one card per NotificationPreferenceRows entry, each
    /// with an in-app switch and a push switch.
    /// </summary>
    private void BuildPreferences(RenderTreeBuilder builder)
    {
        builder.OpenElement(103, "div");
        builder.AddAttribute(104, "class", "notification-dialog__preferences");
        builder.AddAttribute(105, ScopeId);

        builder.OpenElement(106, "section");
        builder.AddAttribute(107, "class", "am-card am-card--soft notification-preference-card");
        builder.AddAttribute(108, ScopeId);
        builder.OpenElement(109, "div");
        builder.AddAttribute(110, "class", "notification-preference-card__header");
        builder.AddAttribute(111, ScopeId);
        builder.AddMarkupContent(112, "<div b-gkhtg52qh2><h3 class=\"am-section-title\" b-gkhtg52qh2>Push notifications</h3>\n                                        <p class=\"am-section-subtitle\" b-gkhtg52qh2>Master switch for Android push delivery on this account.</p></div>\n                                    ");
        builder.OpenElement(113, "button");
        builder.AddAttribute(114, "type", "button");
        // When the switch is off, concatenating null adds nothing, which leaves only the base
        // class string.
        builder.AddAttribute(115, "class", "am-switch " + (DeliveryPreferences.MasterPushEnabled ? "is-active" : null));
        builder.AddAttribute(116, "role", "switch");
        builder.AddAttribute(117, "aria-checked", DeliveryPreferences.MasterPushEnabled);
        builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMasterPushAsync));
        builder.AddAttribute(119, ScopeId);
        builder.AddMarkupContent(120, "<span class=\"am-switch__track\" aria-hidden=\"true\" b-gkhtg52qh2><span class=\"am-switch__thumb\" b-gkhtg52qh2></span></span>\n                                        ");
        builder.AddMarkupContent(121, "<span class=\"am-switch__label\" b-gkhtg52qh2>Enabled</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        foreach (var row in NotificationPreferenceRows)
        {
            // Read once per row so both switches in a card show the same entry. The call also
            // fills any missing defaults while rendering.
            var typePreference = GetTypePreference(row.Key);

            builder.OpenElement(122, "section");
            builder.AddAttribute(123, "class", "am-card am-card--soft notification-preference-card");
            builder.AddAttribute(124, ScopeId);
            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "class", "notification-preference-card__header notification-preference-card__header--stacked");
            builder.AddAttribute(127, ScopeId);

            builder.OpenElement(128, "div");
            builder.AddAttribute(129, ScopeId);
            builder.OpenElement(130, "h3");
            builder.AddAttribute(131, "class", "am-section-title");
            builder.AddAttribute(132, ScopeId);
            builder.AddContent(133, row.Title);
            builder.CloseElement();
            builder.AddMarkupContent(134, "\n                                            ");
            builder.OpenElement(135, "p");
            builder.AddAttribute(136, "class", "am-section-subtitle");
            builder.AddAttribute(137, ScopeId);
            builder.AddContent(138, row.Description);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(139, "\n                                        ");

            builder.OpenElement(140, "div");
            builder.AddAttribute(141, "class", "notification-preference-card__channels");
            builder.AddAttribute(142, ScopeId);

            builder.OpenElement(143, "button");
            builder.AddAttribute(144, "type", "button");
            builder.AddAttribute(145, "class", "am-switch am-switch--compact " + (typePreference.InApp ? "is-active" : null));
            builder.AddAttribute(146, "role", "switch");
            builder.AddAttribute(147, "aria-checked", typePreference.InApp);
            // row is the foreach variable, which C# captures fresh per iteration, so each button
            // toggles its own key.
            builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTypeInAppAsync(row.Key)));
            builder.AddAttribute(149, ScopeId);
            builder.AddMarkupContent(150, "<span class=\"am-switch__track\" aria-hidden=\"true\" b-gkhtg52qh2><span class=\"am-switch__thumb\" b-gkhtg52qh2></span></span>\n                                                ");
            builder.AddMarkupContent(151, "<span class=\"am-switch__label\" b-gkhtg52qh2>In-app</span>");
            builder.CloseElement();
            builder.AddMarkupContent(152, "\n                                            ");

            builder.OpenElement(153, "button");
            builder.AddAttribute(154, "type", "button");
            builder.AddAttribute(155, "class", "am-switch am-switch--compact " + (typePreference.Push ? "is-active" : null));
            builder.AddAttribute(156, "role", "switch");
            builder.AddAttribute(157, "aria-checked", typePreference.Push);
            // The push switch is disabled while master push is off. ToggleTypePushAsync repeats
            // that check, so a click that still arrives changes nothing.
            builder.AddAttribute(158, "disabled", !DeliveryPreferences.MasterPushEnabled);
            builder.AddAttribute(159, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTypePushAsync(row.Key)));
            builder.AddAttribute(160, ScopeId);
            builder.AddMarkupContent(161, "<span class=\"am-switch__track\" aria-hidden=\"true\" b-gkhtg52qh2><span class=\"am-switch__thumb\" b-gkhtg52qh2></span></span>\n                                                ");
            builder.AddMarkupContent(162, "<span class=\"am-switch__label\" b-gkhtg52qh2>Push</span>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds one notification card. The unread styling, icon tone, category pill, preview text and
    /// which action buttons appear are all derived from the notification's fields through the
    /// static helpers below.
    /// </summary>
    private void BuildNotificationItem(RenderTreeBuilder builder, NotificationDto notification)
    {
        builder.OpenElement(180, "article");
        // Read notifications keep only the base card classes; unread ones also get the unread
        // modifier.
        builder.AddAttribute(181, "class", "am-card am-card--soft am-notification-item " + (notification.Read ? null : "am-notification-item--unread"));
        builder.AddAttribute(182, "role", "listitem");
        builder.AddAttribute(183, ScopeId);

        builder.OpenElement(184, "div");
        builder.AddAttribute(185, "class", "am-notification-item__top");
        builder.AddAttribute(186, ScopeId);
        builder.OpenElement(187, "div");
        builder.AddAttribute(188, "class", "am-notification-item__identity");
        builder.AddAttribute(189, ScopeId);

        builder.OpenElement(190, "span");
        builder.AddAttribute(191, "class", "am-notification-item__icon " + GetNotificationIconToneClass(notification));
        builder.AddAttribute(192, ScopeId);
        builder.OpenElement(193, "span");
        builder.AddAttribute(194, "class", "e-icons " + GetCategoryIconCss(notification));
        builder.AddAttribute(195, "aria-hidden", "true");
        builder.AddAttribute(196, ScopeId);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(197, "\n                                            ");

        builder.OpenElement(198, "div");
        builder.AddAttribute(199, "class", "am-notification-item__text");
        builder.AddAttribute(200, ScopeId);
        builder.OpenElement(201, "div");
        builder.AddAttribute(202, "class", "am-notification-item__headline");
        builder.AddAttribute(203, ScopeId);
        builder.OpenElement(204, "h3");
        builder.AddAttribute(205, "class", "am-notification-item__title");
        builder.AddAttribute(206, ScopeId);
        builder.AddContent(207, notification.Title);
        builder.CloseElement();
        if (!notification.Read)
        {
            builder.AddMarkupContent(208, "<span class=\"am-pill am-pill--primary am-notification-item__new-pill\" b-gkhtg52qh2>New</span>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(209, "\n                                                ");

        builder.OpenElement(210, "div");
        builder.AddAttribute(211, "class", "am-notification-item__meta");
        builder.AddAttribute(212, ScopeId);
        builder.OpenElement(213, "span");
        builder.AddAttribute(214, ScopeId);
        // Converts CreationDate to the local time of the running code, then formats it as a
        // two-digit day, abbreviated month, four-digit year and 24-hour time.
        builder.AddContent(215, notification.CreationDate.ToLocalTime().ToString("dd MMM yyyy HH:mm"));
        builder.CloseElement();
        builder.AddMarkupContent(216, "\n                                                    ");
        builder.OpenElement(217, "span");
        builder.AddAttribute(218, "class", GetNotificationPillClass(notification));
        builder.AddAttribute(219, ScopeId);
        builder.AddContent(220, GetCategoryLabel(notification));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(221, "\n\n                                    ");

        builder.OpenElement(222, "p");
        builder.AddAttribute(223, "class", "am-notification-item__message");
        builder.AddAttribute(224, ScopeId);
        // GetPreviewContent cuts long messages to 180 characters plus an ellipsis.
        builder.AddContent(225, GetPreviewContent(notification.Content));
        builder.CloseElement();
        builder.AddMarkupContent(226, "\n\n                                    ");

        builder.OpenElement(227, "div");
        builder.AddAttribute(228, "class", "am-notification-item__actions");
        builder.AddAttribute(229, ScopeId);
        // Only unread notifications get a Mark-as-read button; read ones show just the link and
        // delete actions.
        if (!notification.Read)
        {
            builder.OpenElement(230, "button");
            builder.AddAttribute(231, "type", "button");
            builder.AddAttribute(232, "class", "am-action-btn am-action-btn--primary");
            // The lambda captures this method's notification parameter, so each button acts on its
            // own Id.
            builder.AddAttribute(233, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MarkAsRead(notification.Id)));
            builder.AddAttribute(234, ScopeId);
            builder.AddMarkupContent(235, "<span class=\"e-icons e-check\" aria-hidden=\"true\" b-gkhtg52qh2></span>\n                                                ");
            builder.OpenElement(236, "span");
            builder.AddAttribute(237, ScopeId);
            builder.AddContent(238, localizer["MarkAsRead"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        // The link button appears only when LinkUrl has non-whitespace text, and
        // GetNotificationLinkLabel supplies its label.
        if (!string.IsNullOrWhiteSpace(notification.LinkUrl))
        {
            builder.OpenElement(239, "button");
            builder.AddAttribute(240, "type", "button");
            builder.AddAttribute(241, "class", "am-btn-secondary am-notification-item__link");
            builder.AddAttribute(242, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenNotificationLinkAsync(notification)));
            builder.AddAttribute(243, ScopeId);
            builder.AddMarkupContent(244, "<span class=\"e-icons e-link\" aria-hidden=\"true\" b-gkhtg52qh2></span>\n                                                ");
            builder.OpenElement(245, "span");
            builder.AddAttribute(246, ScopeId);
            builder.AddContent(247, GetNotificationLinkLabel(notification));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(248, "button");
        builder.AddAttribute(249, "type", "button");
        builder.AddAttribute(250, "class", "am-action-btn am-action-btn--icon am-action-btn--danger");
        // Calls the delete API, then reloads the list and count from the server.
        builder.AddAttribute(251, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteNotification(notification.Id)));
        builder.AddAttribute(252, "aria-label", "Delete notification");
        builder.AddAttribute(253, ScopeId);
        builder.AddMarkupContent(254, "<span class=\"e-icons e-trash\" aria-hidden=\"true\" b-gkhtg52qh2></span>");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Subscribes and starts polling before the first loads, so both are active even if a load
    /// throws. Notifications load before preferences; if the first load throws, the preferences
    /// load is skipped, the exception is swallowed, and the defaults and empty lists stay in place.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _notificationEventService.OnNotificationsChanged += HandleNotificationsChanged;
        _pollingCancellationTokenSource = new CancellationTokenSource();
        _pollingTimer = new PeriodicTimer(NotificationPollingInterval);
        // The task is not awaited, so the loop runs in the background for the component's
        // lifetime.
        _pollingTask = RunPollingAsync(_pollingCancellationTokenSource.Token);
        try
        {
            await LoadNotifications();
            await LoadNotificationPreferencesAsync();
        }
        catch
        {
            // Notifications are non-critical; don't break the UI on error
        }
    }

    /// <summary>
    /// Public reload. InvokeAsync lets callers outside the renderer's context trigger the
    /// re-render.
    /// </summary>
    public async Task Refresh()
    {
        await LoadNotifications();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The event can be raised from any context, so both the reload and the re-render run through
    /// InvokeAsync on the component's dispatcher.
    /// </summary>
    private async Task HandleNotificationsChanged()
    {
        await InvokeAsync(async () =>
        {
            await LoadNotifications();
            StateHasChanged();
        });
    }

    /// <summary>
    /// Unsubscribes first, so no event can start a reload mid-teardown. It then cancels the token,
    /// which ends the pending tick wait, and disposes the timer and token source. Every step
    /// tolerates null fields, so Dispose also works if initialization never ran.
    /// </summary>
    public void Dispose()
    {
        if (_notificationEventService != null)
        {
            _notificationEventService.OnNotificationsChanged -= HandleNotificationsChanged;
        }

        _pollingCancellationTokenSource?.Cancel();
        _pollingTimer?.Dispose();
        _pollingCancellationTokenSource?.Dispose();
    }


    /// <summary>
    /// Makes three steps in sequence: fetch the full list, fetch the unread count separately, then
    /// refilter for the current tab. The count shown therefore comes from the count call, not from
    /// the fetched list. Exceptions propagate to the caller.
    /// </summary>
    private async Task LoadNotifications()
    {
        NotificationsListAll = (await _notificationService.GetUserNotificationsAsync(false)).ToList();
        var unreadCount = await _notificationService.GetUnreadCountAsync();
        await UpdateUnreadCountAsync(unreadCount);
        await DisplayNotificationsOfTab();
    }

    /// <summary>
    /// Runs synchronously and returns a completed task. For example, five fetched notifications
    /// with two unread give two items on tab 0 and all five on tab 3.
    /// </summary>
    private Task DisplayNotificationsOfTab()
    {
        switch (SelectedTabIndex)
        {
            case 0: // Unread
                // Filters on the Read flag alone, whatever the category.
                NotificationsList = NotificationsListAll.Where(not => not.Read == false).ToList();
                break;
            case 1: // Events
                // A notification with a blank category lands in exactly one of Events or News,
                // according to IsEvent. One whose category is something other than Events or News
                // lands in neither, only in Unread or All.
                NotificationsList = NotificationsListAll.Where(IsEventNotification).ToList();
                break;
            case 2: // News
                NotificationsList = NotificationsListAll.Where(IsNewsNotification).ToList();
                break;
            case 3: // All
                // This is the same reference, not a copy, so NotificationsList and
                // NotificationsListAll are one list until the next fetch replaces it.
                NotificationsList = NotificationsListAll;
                break;
            case PreferencesTabIndex:
                // Emptied so the list region holds nothing while the preferences cards are shown.
                NotificationsList = new List<NotificationDto>();
                break;
            default: // Fallback
                NotificationsList = NotificationsListAll;
                break;
        }

        return Task.CompletedTask;
    }

    [Microsoft.AspNetCore.Components.Inject]
    private IStringLocalizer<AppRes> localizer { get; set; }


    /// <summary>
    /// Opening resets to the Unread tab and reloads in the background; closing only hides the
    /// dialog. StateHasChanged runs at once, so the dialog shows current data before the reload
    /// finishes.
    /// </summary>
    public void ToggleNotifications()
    {
        IsDialogVisible = !IsDialogVisible;
        if (IsDialogVisible)
        {
            _ = InvokeAsync(OpenNotificationsAsync);
        }
        StateHasChanged();
    }

    /// <summary>
    /// Always resets to the Unread tab and reloads, even when the dialog is already open.
    /// </summary>
    public void ShowNotifications()
    {
        IsDialogVisible = true;
        _ = InvokeAsync(OpenNotificationsAsync);
        StateHasChanged();
    }

    /// <summary>
    /// The reset comes first, so the dialog first shows the Unread filter over cached data, and
    /// Refresh then replaces that data with fresh results.
    /// </summary>
    private async Task OpenNotificationsAsync()
    {
        await ResetToUnreadAsync();
        await Refresh();
    }

    private async Task ResetToUnreadAsync()
    {
        SelectedTabIndex = 0; // "Unread" tab
        await DisplayNotificationsOfTab();
    }

    private async Task CloseNotificationsAsync()
    {
        IsDialogVisible = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Preferences are reloaded from storage each time their tab is selected. Every other tab only
    /// refilters the cached list.
    /// </summary>
    private async Task SelectTabAsync(int index)
    {
        SelectedTabIndex = index;
        if (SelectedTabIndex == PreferencesTabIndex)
        {
            await LoadNotificationPreferencesAsync();
        }
        await DisplayNotificationsOfTab();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Does nothing when the count is already zero. The count is reported as 0 right away, so the
    /// parent updates before the reload, which then sets whatever count the API returns.
    /// </summary>
    private async Task MarkAllAsRead()
    {
        if (UnreadCount > 0)
        {
            await _notificationService.MarkAllAsReadAsync();
            await UpdateUnreadCountAsync(0);
            await LoadNotifications();
        }
    }

    /// <summary>
    /// After the delete, a full reload updates both the list and the count.
    /// </summary>
    private async Task DeleteNotification(Guid notificationId)
    {
        await _notificationService.DeleteNotificationAsync(notificationId);
        await LoadNotifications();
    }

    /// <summary>
    /// Repeats the LinkUrl check the renderer already applies, so calls from elsewhere with no link
    /// return quietly.
    /// </summary>
    private async Task OpenNotificationLinkAsync(NotificationDto notification)
    {
        if (string.IsNullOrWhiteSpace(notification.LinkUrl))
        {
            return;
        }

        try
        {
            await AstroManagerLinkService.OpenAsync(notification.LinkUrl, false);
        }
        catch
        {
            // Any failure to open the link shows a warning toast with a fixed duration argument
            // instead of an error.
            _notificationEventService.ShowToast(
                EToastType.Warning,
                "Unable to open the notification link.",
                "Notification Link",
                5000);
        }
    }

    /// <summary>
    /// A full reload follows the mark, which also removes the item from the Unread tab.
    /// </summary>
    private async Task MarkAsRead(Guid notificationId)
    {
        await _notificationService.MarkAsReadAsync(notificationId);
        await LoadNotifications();
    }

    /// <summary>
    /// Creates the notification through the API, then updates only the unread count. The lists are
    /// not refetched, so the new item appears after the next load, such as a poll tick while the
    /// dialog is visible.
    /// </summary>
    public async Task Notify(NotificationDto notification)
    {
        await _notificationService.CreateNotificationAsync(notification);

        var unreadCount = await _notificationService.GetUnreadCountAsync();
        await UpdateUnreadCountAsync(unreadCount);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// On each tick it fetches the count, reports it, and refetches the list only if the dialog is
    /// open or the count changed. For example, with the dialog closed, a count going from 2 to 2
    /// skips the fetch, while 2 to 3 fetches. A failed tick is swallowed so the loop continues;
    /// only cancellation ends it.
    /// </summary>
    private async Task RunPollingAsync(CancellationToken cancellationToken)
    {
        if (_pollingTimer is null)
        {
            return;
        }

        try
        {
            while (await _pollingTimer.WaitForNextTickAsync(cancellationToken))
            {
                // Each tick runs through InvokeAsync, so its field changes and render do not run
                // at the same time as UI handlers that use the same fields.
                await InvokeAsync(async () =>
                {
                    try
                    {
                        // Captured before UpdateUnreadCountAsync overwrites UnreadCount, so the
                        // change check compares old and new values.
                        var previousUnreadCount = UnreadCount;
                        var latestUnreadCount = await _notificationService.GetUnreadCountAsync();
                        await UpdateUnreadCountAsync(latestUnreadCount);

                        var shouldRefreshLists = IsDialogVisible || latestUnreadCount != previousUnreadCount;

                        if (shouldRefreshLists)
                        {
                            NotificationsListAll = (await _notificationService.GetUserNotificationsAsync(false)).ToList();
                            await DisplayNotificationsOfTab();
                        }

                        StateHasChanged();
                    }
                    catch
                    {
                        // Keep polling resilient for short-lived network/api failures.
                    }
                });
            }
        }
        catch (OperationCanceledException)
        {
            // Page disposing; stop polling.
        }
    }

    /// <summary>
    /// Every change to the count in this component goes through here, so the parent callback always
    /// receives the value that was just stored.
    /// </summary>
    private async Task UpdateUnreadCountAsync(int unreadCount)
    {
        UnreadCount = unreadCount;

        if (UnreadCountChanged.HasDelegate)
        {
            await UnreadCountChanged.InvokeAsync(UnreadCount);
        }
    }

    /// <summary>
    /// Takes the stored object, or defaults when none is stored, and then fills in any type keys
    /// the stored object lacks.
    /// </summary>
    private async Task LoadNotificationPreferencesAsync()
    {
        DeliveryPreferences = await UserPreferenceService.GetPreferenceAsync(
            NotificationDeliveryPreferenceKey,
            NotificationDeliveryPreferenceDefaults.Create());
        EnsurePreferenceDefaults();
    }

    /// <summary>
    /// Fills in defaults before saving, so the stored object always contains every key in
    /// NotificationTypeKeys.All.
    /// </summary>
    private async Task SaveNotificationPreferencesAsync()
    {
        EnsurePreferenceDefaults();
        await UserPreferenceService.SetPreferenceAsync(NotificationDeliveryPreferenceKey, DeliveryPreferences, true);
    }

    /// <summary>
    /// Flipping the master switch leaves each type's Push value untouched; those values become
    /// editable again when master push is turned back on.
    /// </summary>
    private async Task ToggleMasterPushAsync()
    {
        DeliveryPreferences.MasterPushEnabled = !DeliveryPreferences.MasterPushEnabled;
        await SaveNotificationPreferencesAsync();
    }

    private async Task ToggleTypeInAppAsync(string typeKey)
    {
        var typePreference = GetTypePreference(typeKey);
        typePreference.InApp = !typePreference.InApp;
        await SaveNotificationPreferencesAsync();
    }

    private async Task ToggleTypePushAsync(string typeKey)
    {
        // Ignores the toggle while master push is off, so per-type push values cannot change then.
        if (DeliveryPreferences.MasterPushEnabled == false)
        {
            return;
        }

        var typePreference = GetTypePreference(typeKey);
        typePreference.Push = !typePreference.Push;

        await SaveNotificationPreferencesAsync();
    }

    /// <summary>
    /// Fills in defaults first, so any key in NotificationTypeKeys.All has an entry before the
    /// lookup.
    /// </summary>
    private NotificationDeliveryChannelPreferenceDto GetTypePreference(string typeKey)
    {
        EnsurePreferenceDefaults();
        return DeliveryPreferences.Types[typeKey];
    }

    /// <summary>
    /// Replaces a null DeliveryPreferences with fresh defaults, then copies the default entry for
    /// each missing key. Create() is called once per missing key, so two missing keys mean two
    /// calls.
    /// </summary>
    private void EnsurePreferenceDefaults()
    {
        if (DeliveryPreferences is null)
        {
            DeliveryPreferences = NotificationDeliveryPreferenceDefaults.Create();
        }

        foreach (var key in NotificationTypeKeys.All)
        {
            if (!DeliveryPreferences.Types.ContainsKey(key))
            {
                DeliveryPreferences.Types[key] = NotificationDeliveryPreferenceDefaults.Create().Types[key];
            }
        }
    }

    /// <summary>
    /// Only the button whose index matches SelectedTabIndex gets the active modifier.
    /// </summary>
    private string GetTabButtonClass(int index)
    {
        return index == SelectedTabIndex
            ? "am-tab-button am-tab-button--active notification-dialog__tab-button"
            : "am-tab-button notification-dialog__tab-button";
    }

    /// <summary>
    /// The default arm covers tab 3 and any unknown index. Tab 4 never reaches here, because the
    /// body renders preferences before the empty-state check.
    /// </summary>
    private string GetEmptyStateTitle()
    {
        return SelectedTabIndex switch
        {
            0 => "No unread notifications",
            1 => "No events right now",
            2 => "No news right now",
            _ => "No notifications yet"
        };
    }

    /// <summary>
    /// Uses the same index mapping as GetEmptyStateTitle, so each title and message pair comes from
    /// the same arm.
    /// </summary>
    private string GetEmptyStateMessage()
    {
        return SelectedTabIndex switch
        {
            0 => "Everything is caught up for now.",
            1 => "Event notifications will appear here as soon as they arrive.",
            2 => "News notifications will appear here as soon as they arrive.",
            _ => "New activity will show up here when AstroManager has something to tell you."
        };
    }

    /// <summary>
    /// A non-blank Category always wins. Otherwise the label is "Events" or "Unread" by IsEvent, so
    /// a read, non-event notification with no category is still labelled "Unread".
    /// </summary>
    private static string GetCategoryLabel(NotificationDto notification)
    {
        if (!string.IsNullOrWhiteSpace(notification.Category))
        {
            return notification.Category!;
        }

        return notification.IsEvent ? "Events" : "Unread";
    }

    /// <summary>
    /// Matching ignores case, so "warning" still selects the warning icon. Only Success, Warning
    /// and Error change the icon; Events, News and everything else get the info icon.
    /// </summary>
    private static string GetCategoryIconCss(NotificationDto notification)
    {
        var category = GetCategoryLabel(notification);

        if (string.Equals(category, "Success", StringComparison.OrdinalIgnoreCase))
        {
            return "e-check";
        }

        if (string.Equals(category, "Warning", StringComparison.OrdinalIgnoreCase))
        {
            return "e-warning";
        }

        if (string.Equals(category, "Error", StringComparison.OrdinalIgnoreCase))
        {
            return "e-close";
        }

        if (string.Equals(category, "Events", StringComparison.OrdinalIgnoreCase))
        {
            return "e-circle-info";
        }

        if (string.Equals(category, "News", StringComparison.OrdinalIgnoreCase))
        {
            return "e-circle-info";
        }

        return "e-circle-info";
    }

    /// <summary>
    /// Maps the same label to one of six tone classes. A fallback "Unread" label gets the neutral
    /// tone.
    /// </summary>
    private static string GetNotificationIconToneClass(NotificationDto notification)
    {
        var category = GetCategoryLabel(notification);

        if (string.Equals(category, "Success", StringComparison.OrdinalIgnoreCase))
        {
            return "am-notification-item__icon--success";
        }

        if (string.Equals(category, "Warning", StringComparison.OrdinalIgnoreCase))
        {
            return "am-notification-item__icon--warning";
        }

        if (string.Equals(category, "Error", StringComparison.OrdinalIgnoreCase))
        {
            return "am-notification-item__icon--danger";
        }

        if (string.Equals(category, "Events", StringComparison.OrdinalIgnoreCase))
        {
            return "am-notification-item__icon--primary";
        }

        if (string.Equals(category, "News", StringComparison.OrdinalIgnoreCase))
        {
            return "am-notification-item__icon--info";
        }

        return "am-notification-item__icon--neutral";
    }

    /// <summary>
    /// Uses the same category matching as the icon methods. Unmatched labels, including the
    /// "Unread" fallback, get only the base pill class.
    /// </summary>
    private static string GetNotificationPillClass(NotificationDto notification)
    {
        var category = GetCategoryLabel(notification);

        if (string.Equals(category, "Success", StringComparison.OrdinalIgnoreCase))
        {
            return "am-pill am-pill--success";
        }

        if (string.Equals(category, "Warning", StringComparison.OrdinalIgnoreCase))
        {
            return "am-pill am-pill--warning";
        }

        if (string.Equals(category, "Error", StringComparison.OrdinalIgnoreCase))
        {
            return "am-pill am-pill--danger";
        }

        if (string.Equals(category, "Events", StringComparison.OrdinalIgnoreCase))
        {
            return "am-pill am-pill--primary";
        }

        if (string.Equals(category, "News", StringComparison.OrdinalIgnoreCase))
        {
            return "am-pill am-pill--info";
        }

        return "am-pill";
    }

    /// <summary>
    /// An explicit category decides on its own, and IsEvent counts only when the category is blank.
    /// For example, Category "Success" with IsEvent true is not an event.
    /// </summary>
    private static bool IsEventNotification(NotificationDto notification)
    {
        if (!string.IsNullOrWhiteSpace(notification.Category))
        {
            return string.Equals(notification.Category, "Events", StringComparison.OrdinalIgnoreCase);
        }

        return notification.IsEvent;
    }

    /// <summary>
    /// The mirror of IsEventNotification: a blank-category item is news exactly when it is not an
    /// event.
    /// </summary>
    private static bool IsNewsNotification(NotificationDto notification)
    {
        if (!string.IsNullOrWhiteSpace(notification.Category))
        {
            return string.Equals(notification.Category, "News", StringComparison.OrdinalIgnoreCase);
        }

        return !notification.IsEvent;
    }

    /// <summary>
    /// Whitespace-only or null content returns empty text, and content of up to 180 characters is
    /// returned unchanged. Longer content, say 200 characters, becomes its first 180 characters
    /// plus "...", 183 in total.
    /// </summary>
    private static string GetPreviewContent(string content)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return string.Empty;
        }

        const int maxPreviewLength = 180;

        if (content.Length <= maxPreviewLength)
        {
            return content;
        }

        return content[..maxPreviewLength] + "...";
    }

    /// <summary>
    /// Uses "Open link" when LinkText is blank or whitespace.
    /// </summary>
    private string GetNotificationLinkLabel(NotificationDto notification)
    {
        return string.IsNullOrWhiteSpace(notification.LinkText)
            ? "Open link"
            : notification.LinkText!;
    }

    /// <summary>
    /// Called from JavaScript through JS interop, and acts only when the message is "resizeAction"
    /// and the dialog reference exists. Widths under 480 give the narrow dialog: 400 yields 328px,
    /// while 480 yields 448px. The dialog position is then recomputed and a render is requested so
    /// the new width is passed to it.
    /// </summary>
    [JSInvokable]
    public async Task ResizeHandler(string message, int windowWidth)
    {
        if (message == "resizeAction" && Dialog != null)
        {
            DialogWidth = windowWidth < 480 ? "328px" : "448px";
            await Dialog.RefreshPositionAsync();
            StateHasChanged();
        }
    }
}
