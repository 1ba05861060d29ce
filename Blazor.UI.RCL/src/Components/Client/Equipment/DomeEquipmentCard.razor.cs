/*
 * Renders a Dome equipment card as one fixed block of HTML, and only while the IsConnected
 * parameter is true. The card holds a home icon, the label "Dome" and a green "Connected" badge,
 * with dark-mode variants of each colour class.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Inputs;

namespace Blazor.UI.RCL.Components.Client.Equipment;

/// <summary>
/// Card component for Dome.
/// Shows a connected status badge while the dome is connected.
/// </summary>
public class DomeEquipmentCard : ApplicationComponentBase
{
    // ==================== INJECTED SERVICES ====================
    [Inject] private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = default!;

    // ==================== PARAMETERS ====================
    [Parameter] public bool IsConnected { get; set; }

    // ==================== RENDERING ====================
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When IsConnected is false, nothing is added to the builder, so the component renders
        // empty output rather than a disconnected card.
        if (IsConnected)
        {
            // The whole card is a single markup frame at sequence 0, so Blazor diffs it as one
            // static block and only adds or removes it as IsConnected changes.
            builder.AddMarkupContent(0,
                "<div class=\"bg-white dark:bg-gray-800 rounded p-2 border border-green-300 dark:border-green-700\">" +
                "<div class=\"flex flex-wrap items-center justify-between gap-1 mb-1\">" +
                "<div class=\"flex flex-wrap items-center gap-2\">" +
                "<span class=\"inline-flex items-center gap-1 text-sm\"><i class=\"e-icons e-home text-xs\" aria-hidden=\"true\"></i> Dome</span>\n                " +
                "<span class=\"inline-flex items-center px-1.5 py-0.5 rounded text-xs bg-green-100 text-green-800 dark:bg-green-900/30 dark:text-green-400\">\r\n                    Connected\r\n                </span>" +
                "</div></div></div>");
        }
    }
}
