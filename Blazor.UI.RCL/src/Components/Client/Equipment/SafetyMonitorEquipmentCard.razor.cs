/*
 * Renders a compact safety monitor card by building its render tree in code. It shows a header
 * with a connection badge, a connect or disconnect button, and, while connected, a status line.
 * IsSafe is three-valued: true, false and null each select a different status text, and null shows
 * no tag in the header. The card owns no state; its two buttons only raise OnConnect or
 * OnDisconnect, and the parent must update IsConnected and IsSafe for the display to change.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Client.Equipment;

/// <summary>
/// Compact safety monitor equipment card.
/// </summary>
public class SafetyMonitorEquipmentCard : ApplicationComponentBase
{
    /// <summary>
    /// Same raw SVG as the rotator card's disconnect icon, emitted through AddMarkupContent as
    /// HTML.
    /// </summary>
    private const string DisconnectIconMarkup = "<svg viewBox=\"0 0 24 24\" aria-hidden=\"true\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M8 3v4\"></path><path d=\"M16 3v4\"></path><path d=\"M7 7h10v2a5 5 0 0 1-5 5 5 5 0 0 1-5-5Z\"></path><path d=\"M12 12v5\"></path><path d=\"M10 17h4\"></path><path d=\"M4 4l16 16\"></path></svg>";

    private const string ConnectIconMarkup = "<svg viewBox=\"0 0 24 24\" aria-hidden=\"true\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M9 3v6\"></path><path d=\"M15 3v6\"></path><path d=\"M12 12v9\"></path><path d=\"M8 9h8\"></path><path d=\"M8 9v2a4 4 0 0 0 8 0V9\"></path></svg>";

    /// <summary>
    /// The connection state of the safety monitor.
    /// </summary>
    [Parameter]
    public bool IsConnected
    {
        get; set;
    }

    /// <summary>
    /// Whether the safety monitor reports safe conditions.
    /// </summary>
    [Parameter]
    public bool? IsSafe
    {
        get; set;
    }

    /// <summary>
    /// Callback invoked to connect the safety monitor.
    /// </summary>
    [Parameter]
    public EventCallback OnConnect
    {
        get; set;
    }

    /// <summary>
    /// Callback invoked to disconnect the safety monitor.
    /// </summary>
    [Parameter]
    public EventCallback OnDisconnect
    {
        get; set;
    }

    [Inject]
    private IStringLocalizer<AppRes> localizer
    {
        get; set;
    }

    /// <summary>
    /// Sequence numbers are fixed per call site, and the branches use disjoint ranges. Blazor's
    /// diff relies on this to match frames across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The border is green while connected and gray while offline.
        builder.AddAttribute(1, "class", "bg-white dark:bg-gray-800 rounded p-2 border "
            + (IsConnected ? "border-green-300 dark:border-green-700" : "border-gray-200 dark:border-gray-700"));

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex flex-wrap items-center justify-between gap-1 mb-1");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "flex flex-wrap items-center gap-2");
        builder.AddMarkupContent(6, "<span class=\"inline-flex items-center gap-1 text-sm\"><i class=\"e-icons e-warning text-xs\" aria-hidden=\"true\"></i> Safety Monitor</span>\n            ");

        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "inline-flex items-center px-1.5 py-0.5 rounded text-xs "
            + (IsConnected
                ? "bg-green-100 text-green-800 dark:bg-green-900/30 dark:text-green-400"
                : "bg-gray-100 text-gray-500 dark:bg-gray-800 dark:text-gray-500"));
        builder.AddContent(9, IsConnected ? "Connected" : "Offline");
        builder.CloseElement();

        // The header tag needs both a connection and a known IsSafe, so an unknown state leaves
        // the header without a tag.
        if (IsConnected && IsSafe.HasValue)
        {
            if (IsSafe.Value)
            {
                // Safe and unsafe tags carry different sequence numbers (10 and 11), so a change
                // in state replaces the frame instead of patching it.
                builder.AddMarkupContent(10, "<span class=\"inline-flex items-center gap-1 text-xs font-medium text-green-600 dark:text-green-400\"><i class=\"e-icons e-check\" aria-hidden=\"true\"></i>Safe</span>");
            }
            else
            {
                builder.AddMarkupContent(11, "<span class=\"inline-flex items-center gap-1 text-xs font-medium text-red-600 dark:text-red-400 animate-pulse\"><i class=\"e-icons e-warning\" aria-hidden=\"true\"></i>UNSAFE</span>");
            }
        }

        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n        ");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "flex flex-wrap gap-1");

        // Exactly one button is rendered, and its callback is chosen by IsConnected.
        if (IsConnected)
        {
            RenderFragment disconnectIcon = content => content.AddMarkupContent(21, DisconnectIconMarkup);

            builder.OpenComponent<SfButton>(15);
            builder.AddComponentParameter(16, "CssClass", "am-action-btn am-action-btn--icon-sm am-action-btn--danger equipment-connection-btn");
            builder.AddComponentParameter(17, "Title", "Disconnect safety monitor");
            builder.AddComponentParameter(18, "aria-label", "Disconnect safety monitor");
            // OnDisconnect is read at click time and wrapped as the MouseEventArgs callback
            // SfButton expects; the mouse arguments are dropped.
            builder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDisconnect.InvokeAsync()));
            builder.AddAttribute(20, "ChildContent", disconnectIcon);
            builder.CloseComponent();
        }
        else
        {
            RenderFragment connectIcon = content => content.AddMarkupContent(28, ConnectIconMarkup);

            builder.OpenComponent<SfButton>(22);
            builder.AddComponentParameter(23, "CssClass", "am-action-btn am-action-btn--icon-sm equipment-connection-btn");
            builder.AddComponentParameter(24, "Title", "Connect safety monitor");
            builder.AddComponentParameter(25, "aria-label", "Connect safety monitor");
            builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnConnect.InvokeAsync()));
            builder.AddAttribute(27, "ChildContent", connectIcon);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();

        // The status line appears only while connected, even when IsSafe has a value.
        if (IsConnected)
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "text-xs text-gray-600 dark:text-gray-400");

            // Comparing with == true and == false sends null to the last branch. A connected
            // monitor with IsSafe null therefore shows "Safety status unknown" here, while the
            // header shows no tag.
            if (IsSafe == true)
            {
                builder.AddMarkupContent(31, "<span class=\"text-green-600\">Conditions are safe for observing</span>");
            }
            else if (IsSafe == false)
            {
                builder.AddMarkupContent(32, "<span class=\"text-red-600 font-medium\">Warning: Unsafe conditions detected!</span>");
            }
            else
            {
                builder.AddMarkupContent(33, "<span>Safety status unknown</span>");
            }

            builder.CloseElement();
        }

        // Closes the outer card div.
        builder.CloseElement();
    }
}
