/*
 * Hosts one Syncfusion toast container at the bottom right of the #x-toast-target element and
 * shows styled cards in it whenever the injected notification service raises OnShow. OnInitialized
 * subscribes ShowNewMessage to that event and Dispose removes the handler, so later messages no
 * longer reach a removed instance. ShowNewMessage turns type, title and message into a card
 * fragment and hands it to ShowToast, which calls the toast instance captured during rendering.
 */
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using System;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Notifications;
using Blazor.UI.RCL.Services;
using Shared.Model.Common;

namespace Blazor.UI.RCL.Components.Common;

public partial class ToastMessage : ApplicationComponentBase, IDisposable
{
    #region Injections

    [Inject]
    private INotificationEventService notificationEventService { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    #endregion

    [Parameter]
    public EventCallback<string> OnOpenNotifications { get; set; }

    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so ShowToast needs the component to have
    /// rendered first.
    /// </summary>
    private SfToast? ToastInstance { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfToast>(0);
        builder.AddComponentParameter(1, "CssClass", "am-toast-host !w-full");
        builder.AddComponentParameter(2, "Width", "100%");
        // Each toast shown through ShowNewMessage carries its own Timeout in its ToastModel.
        builder.AddComponentParameter(3, "Timeout", 0);
        builder.AddComponentParameter(4, "Target", "#x-toast-target");
        builder.AddComponentParameter(5, "NewestOnTop", true);
        builder.AddComponentParameter(6, "ShowCloseButton", false);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(toast =>
        {
            // Stacks toasts at the bottom right, with the newest on top as set above.
            toast.OpenComponent<ToastPosition>(8);
            toast.AddComponentParameter(9, "X", "Right");
            toast.AddComponentParameter(10, "Y", "Bottom");
            toast.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(11, component => ToastInstance = (SfToast)component);
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        notificationEventService.OnShow += ShowNewMessage;
    }

    public async Task ShowToast(ToastModel toast)
    {
	    await ToastInstance!.ShowAsync(toast);
    }

    /// <summary>
    /// Any type other than Success, Error or Warning falls back to the info styling; the icon and
    /// title helpers use the same fallback.
    /// </summary>
    private static string GetToastToneClass(EToastType type)
    {
        return type switch
        {
            EToastType.Success => "am-toast-card--success",
            EToastType.Error => "am-toast-card--danger",
            EToastType.Warning => "am-toast-card--warning",
            _ => "am-toast-card--info"
        };
    }

    private static string GetToastIconClass(EToastType type)
    {
        return type switch
        {
            EToastType.Success => "e-check",
            EToastType.Error => "e-close",
            EToastType.Warning => "e-warning",
            _ => "e-circle-info"
        };
    }

    private static string GetDefaultTitle(EToastType type)
    {
        return type switch
        {
            EToastType.Success => "Success",
            EToastType.Error => "Error",
            EToastType.Warning => "Warning",
            _ => "Info"
        };
    }

    /// <summary>
    /// Returns a fragment rather than rendering directly, because the toast renders it later as its
    /// ContentTemplate.
    /// </summary>
    private static RenderFragment GetToastContent(EToastType type, string title, string message)
    {
        return builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"am-card am-card--soft am-toast-card {GetToastToneClass(type)}");
            builder.AddAttribute(2, "role", "alert");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "am-toast-card__icon");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", $"e-icons {GetToastIconClass(type)}");
            builder.AddAttribute(7, "aria-hidden", "true");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "am-toast-card__body");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "am-toast-card__title");
            // A null, empty or whitespace title is replaced by the type's name, such as "Warning".
            builder.AddContent(12, string.IsNullOrWhiteSpace(title) ? GetDefaultTitle(type) : title);
            builder.CloseElement();
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "am-toast-card__message");
            builder.AddContent(15, message);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        };
    }

    /// <summary>
    /// Shows a new toast built from the given type, message, title and timeout
    /// </summary>
    public void ShowNewMessage(EToastType type, string message, string title, int timeout)
    {
        // Non-positive timeouts become 5000 ms. For example, 0 or -1 shows the toast for 5
        // seconds, while 3000 is kept.
        var effectiveTimeout = timeout > 0 ? timeout : 5000;

        // The task is discarded because the event handler returns void, so the raiser does not
        // wait for the toast to appear.
        _ = ShowToast(new ToastModel
        {
            ContentTemplate = GetToastContent(type, title, message),
            Timeout = effectiveTimeout,
            Target = "#x-toast-target",
        });
    }

    public void Dispose()
    {
        // Must use the same method group that was added, so the delegate is matched and removed.
        notificationEventService.OnShow -= ShowNewMessage;
    }
}
