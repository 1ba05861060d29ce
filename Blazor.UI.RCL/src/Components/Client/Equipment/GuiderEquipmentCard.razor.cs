/*
 * Renders the guider's status card by building the Blazor render tree by hand. The parent owns all
 * state through the parameters and gets every click back through the five EventCallbacks, so the
 * card holds no state of its own and only reflects what it is given. The border colour, the status
 * badge and which of the two connection buttons appears all come from EffectiveConnected rather
 * than from IsConnected alone. An RMS grid, coloured by RmsColorClass, shows only when both axis
 * values are present. A fixed row of Start, Stop and Calibrate buttons ends the card.
 */
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Client.Equipment;

/// <summary>
/// Compact card for guide camera (PHD2) on the Equipment page.
/// Shows RMS, connect/disconnect, start/stop/calibrate.
/// </summary>
public class GuiderEquipmentCard : ApplicationComponentBase
{
    /// <summary>
    /// Raw SVG markup, injected as the disconnect button's child content through AddMarkupContent,
    /// so it is emitted unescaped.
    /// </summary>
    private const string DisconnectIconSvg =
        "<svg class=\"h-4 w-4 shrink-0\" viewBox=\"0 0 24 24\" aria-hidden=\"true\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M8 3v5\"></path><path d=\"M14 3v5\"></path><path d=\"M6 8h10v1a5 5 0 0 1-5 5h0a5 5 0 0 1-5-5Z\"></path><path d=\"M11 14v4\"></path><path d=\"M8.5 18h5\"></path><path d=\"M4 4l16 16\"></path></svg>";

    /// <summary>
    /// Raw SVG markup used as the connect button's child content, also emitted unescaped.
    /// </summary>
    private const string ConnectIconSvg =
        "<svg class=\"h-4 w-4 shrink-0\" viewBox=\"0 0 24 24\" aria-hidden=\"true\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M9 3v6\"></path><path d=\"M15 3v6\"></path><path d=\"M12 12v9\"></path><path d=\"M8 9h8\"></path><path d=\"M8 9v2a4 4 0 0 0 8 0V9\"></path></svg>";

    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// The parent supplies these flags. IsCalibrating and IsGuiding pick the activity label, and
    /// all three feed EffectiveConnected.
    /// </summary>
    [Parameter] public bool IsConnected { get; set; }
    [Parameter] public bool IsGuiding { get; set; }
    [Parameter] public bool IsCalibrating { get; set; }
    /// <summary>
    /// Null means no sample. RA and Dec together gate the RMS grid, while TotalRms is only
    /// formatted inside it.
    /// </summary>
    [Parameter] public double? RaRms { get; set; }
    [Parameter] public double? DecRms { get; set; }
    [Parameter] public double? TotalRms { get; set; }
    /// <summary>
    /// Each callback is forwarded from one button's click. One left unset by the parent is a
    /// default EventCallback, and invoking it completes without doing anything.
    /// </summary>
    [Parameter] public EventCallback OnConnect { get; set; }
    [Parameter] public EventCallback OnDisconnect { get; set; }
    [Parameter] public EventCallback OnStartGuiding { get; set; }
    [Parameter] public EventCallback OnStopGuiding { get; set; }
    [Parameter] public EventCallback OnCalibrate { get; set; }

    // Mirrors GuiderStatusControl: a live RMS sample is definitive proof of
    // connection, even if the repository lagged in marking IsConnected.
    private bool EffectiveConnected => GuiderStatusHelper.IsEffectivelyConnected(
        IsConnected, IsGuiding, TotalRms, RaRms, DecRms);

    // Below 1" is good, below 2" is acceptable, anything else (or no value) is poor.
    private static string RmsColorClass(double? rms)
    {
        // Lifted comparisons on a null rms are false, so null skips both branches and returns red.
        // Worked values: 0.85 gives green, 1.0 fails the first test and gives yellow, and 2.0
        // fails both and gives red.
        if (rms < 1d)
            return "text-green-600";
        return rms < 2d ? "text-yellow-600" : "text-red-600";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The root card, whose border turns green only while EffectiveConnected is true.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bg-white dark:bg-gray-800 rounded p-2 border "
            + (EffectiveConnected ? "border-green-300 dark:border-green-700" : "border-gray-200 dark:border-gray-700"));

        // Header: title, status badge and connect/disconnect button
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex flex-wrap items-center justify-between gap-1 mb-1");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "flex flex-wrap items-center gap-2");
        // The title is static markup, so the differ never has to compare it.
        builder.AddMarkupContent(6, "<span class=\"text-sm font-medium\">⭐ Guider</span>\n            ");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "inline-flex items-center px-1.5 py-0.5 rounded text-xs "
            + (EffectiveConnected
                ? "bg-green-100 text-green-800 dark:bg-green-900/30 dark:text-green-400"
                : "bg-gray-100 text-gray-500 dark:bg-gray-800 dark:text-gray-500"));
        builder.AddContent(9, EffectiveConnected ? "Connected" : "Offline");
        builder.CloseElement();
        // Calibration takes precedence: if both flags are true only "Calibrating..." shows, and if
        // neither is true no activity label appears.
        if (IsCalibrating)
        {
            builder.AddMarkupContent(10, "<span class=\"text-xs font-medium text-yellow-600 animate-pulse\">Calibrating...</span>");
        }
        else if (IsGuiding)
        {
            builder.AddMarkupContent(11, "<span class=\"text-xs font-medium text-green-600\">Guiding</span>");
        }
        builder.CloseElement();

        builder.AddMarkupContent(12, "\n        ");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "flex flex-wrap gap-1");
        // The two branches use separate sequence-number ranges (15–21 and 22–28). Switching state
        // therefore replaces the button rather than patching one button's parameters into the
        // other.
        if (EffectiveConnected)
        {
            builder.OpenComponent<SfButton>(15);
            builder.AddComponentParameter(16, "CssClass", "am-action-btn am-action-btn--icon-sm am-action-btn--danger equipment-connection-btn");
            builder.AddComponentParameter(17, "Title", "Disconnect guider");
            builder.AddComponentParameter(18, "aria-label", "Disconnect guider");
            // The MouseEventArgs is dropped and the parent's parameterless OnDisconnect is
            // invoked, with this component passed as the callback receiver.
            builder.AddComponentParameter(19, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDisconnect.InvokeAsync()));
            // ChildContent is set through AddAttribute here but reaches SfButton as its content
            // parameter all the same; the inner sequence numbers belong to the fragment's own
            // frame list.
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(21, DisconnectIconSvg)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<SfButton>(22);
            builder.AddComponentParameter(23, "CssClass", "am-action-btn am-action-btn--icon-sm equipment-connection-btn");
            builder.AddComponentParameter(24, "Title", "Connect guider");
            builder.AddComponentParameter(25, "aria-label", "Connect guider");
            // The same forwarding pattern as the disconnect button, but routed to OnConnect.
            builder.AddComponentParameter(26, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnConnect.InvokeAsync()));
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(28, ConnectIconSvg)));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();

        // RMS grid, only when both axes have a sample
        if (RaRms.HasValue && DecRms.HasValue)
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "grid grid-cols-3 gap-2 text-xs mb-2 bg-gray-50 dark:bg-gray-900/50 rounded p-1.5");

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "text-center");
            builder.AddMarkupContent(33, "<div class=\"text-gray-500\">RA RMS</div>\r\n                ");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "font-mono font-medium " + RmsColorClass(RaRms));
            // Value is safe here because of the HasValue guard above. "F2" rounds to two decimals
            // in the current culture, so 0.856 shows as "0.86".
            builder.AddContent(36, RaRms.Value.ToString("F2"));
            // The double-quote suffix, shown here as "0.86\"", is a separate text frame after the
            // number.
            builder.AddContent(37, "\"");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(38, "\r\n            ");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "text-center");
            builder.AddMarkupContent(41, "<div class=\"text-gray-500\">Dec RMS</div>\r\n                ");
            builder.OpenElement(42, "div");
            // The Dec column mirrors the RA column, with its colour decided on its own from
            // DecRms.
            builder.AddAttribute(43, "class", "font-mono font-medium " + RmsColorClass(DecRms));
            builder.AddContent(44, DecRms.Value.ToString("F2"));
            builder.AddContent(45, "\"");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(46, "\r\n            ");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "text-center");
            builder.AddMarkupContent(49, "<div class=\"text-gray-500\">Total</div>\r\n                ");
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "font-mono font-bold " + RmsColorClass(TotalRms));
            // With a null total, the null-conditional yields null, so no number renders, the inch
            // mark below still appears, and RmsColorClass has already chosen red.
            builder.AddContent(52, TotalRms?.ToString("F2"));
            builder.AddContent(53, "\"");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        // Guiding actions
        builder.OpenElement(54, "div");
        // These action buttons render in every state, connected or not, and each only forwards the
        // click to the parent.
        builder.AddAttribute(55, "class", "flex gap-1");

        builder.OpenComponent<SfButton>(56);
        builder.AddComponentParameter(57, "CssClass", "e-small e-outline e-success");
        // The MouseEventArgs is dropped and the click forwarded to OnStartGuiding.
        builder.AddComponentParameter(58, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStartGuiding.InvokeAsync()));
        builder.AddAttribute(59, "ChildContent", (RenderFragment)(content =>
            content.AddContent(60, "Start")));
        builder.CloseComponent();

        builder.AddMarkupContent(61, "\r\n        ");
        builder.OpenComponent<SfButton>(62);
        builder.AddComponentParameter(63, "CssClass", "e-small e-outline e-warning");
        // Stop forwards to OnStopGuiding the same way and gets warning styling.
        builder.AddComponentParameter(64, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStopGuiding.InvokeAsync()));
        builder.AddAttribute(65, "ChildContent", (RenderFragment)(content =>
            content.AddContent(66, "Stop")));
        builder.CloseComponent();

        builder.AddMarkupContent(67, "\r\n        ");
        builder.OpenComponent<SfButton>(68);
        builder.AddComponentParameter(69, "CssClass", "e-small e-outline");
        // Calibrate forwards to OnCalibrate and carries only the outline style, with no success or
        // warning colour.
        builder.AddComponentParameter(70, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCalibrate.InvokeAsync()));
        builder.AddAttribute(71, "ChildContent", (RenderFragment)(content =>
            content.AddContent(72, "Calibrate")));
        builder.CloseComponent();

        // This closes the action row, and the next call closes the root card div opened at
        // sequence 0; the Open and Close calls must stay balanced.
        builder.CloseElement();
        builder.CloseElement();
    }
}
