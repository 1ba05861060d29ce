/*
 * Renders a compact rotator card by building its render tree directly in code. The card has a
 * header with a connection badge, the current angle and a reverse indicator, followed by a connect
 * or disconnect button. While connected, it also shows an angle input with Move, Stop and an
 * optional reverse toggle. The card holds no device logic: every button raises one of the
 * EventCallback parameters, and the display changes only when the parent passes new parameter
 * values back. The only state the card owns is TargetAngle, which is typed into the input and
 * handed to OnMoveToAngle by the Move button.
 */
using System.Globalization;

using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Client.Equipment;

/// <summary>
/// Compact rotator equipment card.
/// </summary>
public class RotatorEquipmentCard : ApplicationComponentBase
{
    /// <summary>
    /// Raw SVG for the disconnect button, passed to AddMarkupContent so it is inserted as HTML
    /// rather than escaped as text.
    /// </summary>
    private const string DisconnectIconMarkup = "<svg viewBox=\"0 0 24 24\" aria-hidden=\"true\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M8 3v4\"></path><path d=\"M16 3v4\"></path><path d=\"M7 7h10v2a5 5 0 0 1-5 5 5 5 0 0 1-5-5Z\"></path><path d=\"M12 12v5\"></path><path d=\"M10 17h4\"></path><path d=\"M4 4l16 16\"></path></svg>";

    /// <summary>
    /// SVG for the connect button, emitted the same way as the disconnect markup.
    /// </summary>
    private const string ConnectIconMarkup = "<svg viewBox=\"0 0 24 24\" aria-hidden=\"true\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M9 3v6\"></path><path d=\"M15 3v6\"></path><path d=\"M12 12v9\"></path><path d=\"M8 9h8\"></path><path d=\"M8 9v2a4 4 0 0 0 8 0V9\"></path></svg>";

    /// <summary>
    /// The connection state of the rotator.
    /// </summary>
    [Parameter]
    public bool IsConnected
    {
        get; set;
    }

    /// <summary>
    /// Current rotator angle in degrees.
    /// </summary>
    [Parameter]
    public double? Angle
    {
        get; set;
    }

    /// <summary>
    /// Whether reverse is enabled.
    /// </summary>
    [Parameter]
    public bool? Reverse
    {
        get; set;
    }

    /// <summary>
    /// Whether the rotator can reverse.
    /// </summary>
    [Parameter]
    public bool? CanReverse
    {
        get; set;
    }

    /// <summary>
    /// Callback invoked to connect the rotator.
    /// </summary>
    [Parameter]
    public EventCallback OnConnect
    {
        get; set;
    }

    /// <summary>
    /// Callback invoked to disconnect the rotator.
    /// </summary>
    [Parameter]
    public EventCallback OnDisconnect
    {
        get; set;
    }

    /// <summary>
    /// Callback invoked to move to an angle.
    /// </summary>
    [Parameter]
    public EventCallback<double> OnMoveToAngle
    {
        get; set;
    }

    /// <summary>
    /// Callback invoked to stop movement.
    /// </summary>
    [Parameter]
    public EventCallback OnStop
    {
        get; set;
    }

    /// <summary>
    /// Callback invoked to toggle reverse.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OnToggleReverse
    {
        get; set;
    }

    /// <summary>
    /// Backs the angle input. It starts at the default 0, so pressing Move before typing anything
    /// sends 0. As component state rather than a parameter, it keeps its value across re-renders.
    /// </summary>
    private double TargetAngle
    {
        get; set;
    }

    [Inject]
    private IStringLocalizer<AppRes> localizer
    {
        get; set;
    }

    /// <summary>
    /// Only an explicit true adds e-warning to the toggle's classes; false and null both give the
    /// plain small outline style.
    /// </summary>
    private string GetReverseCssClass()
    {
        return Reverse == true
            ? "e-small e-outline e-warning"
            : "e-small e-outline";
    }

    /// <summary>
    /// Each builder call site has a fixed sequence number, not a running counter. Blazor's diff
    /// matches frames by these numbers, so branches use disjoint ranges, and renumbering or reusing
    /// them would misalign elements between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The outer border turns green while connected and gray while offline.
        builder.AddAttribute(1, "class", "bg-white dark:bg-gray-800 rounded p-2 border "
            + (IsConnected ? "border-green-300 dark:border-green-700" : "border-gray-200 dark:border-gray-700"));

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex flex-wrap items-center justify-between gap-1 mb-1");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "flex flex-wrap items-center gap-2");
        // The static header label is emitted as one markup block because it never changes between
        // renders.
        builder.AddMarkupContent(6, "<span class=\"inline-flex items-center gap-1 text-sm\"><i class=\"e-icons e-refresh text-xs\" aria-hidden=\"true\"></i> Rotator</span>\n            ");

        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "inline-flex items-center px-1.5 py-0.5 rounded text-xs "
            + (IsConnected
                ? "bg-green-100 text-green-800 dark:bg-green-900/30 dark:text-green-400"
                : "bg-gray-100 text-gray-500 dark:bg-gray-800 dark:text-gray-500"));
        builder.AddContent(9, IsConnected ? "Connected" : "Offline");
        builder.CloseElement();

        // A null Angle hides this span. Otherwise F1 formats with the current culture, so 123.456
        // becomes 123.5, or 123,5 under a comma-decimal culture.
        if (Angle.HasValue)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "font-semibold text-sm");
            builder.AddContent(12, Angle.Value.ToString("F1"));
            builder.AddMarkupContent(13, "°");
            builder.CloseElement();
        }

        // The indicator is considered only when connected and Reverse is known. When Reverse is
        // false, the span is still rendered, but with empty text.
        if (IsConnected && Reverse.HasValue)
        {
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "text-xs " + (Reverse.Value ? "text-orange-600 dark:text-orange-400" : "text-gray-500"));
            builder.AddContent(16, Reverse.Value ? "Rev" : "");
            builder.CloseElement();
        }

        // Closes the left header group; the following whitespace markup separates it from the
        // button group.
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n        ");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "flex flex-wrap gap-1");

        // Exactly one connection button is rendered. The two branches use separate sequence ranges
        // (20–26 and 27–33) so switching between them replaces the frame.
        if (IsConnected)
        {
            RenderFragment disconnectIcon = content => content.AddMarkupContent(26, DisconnectIconMarkup);

            builder.OpenComponent<SfButton>(20);
            builder.AddComponentParameter(21, "CssClass", "am-action-btn am-action-btn--icon-sm am-action-btn--danger equipment-connection-btn");
            builder.AddComponentParameter(22, "Title", "Disconnect rotator");
            builder.AddComponentParameter(23, "aria-label", "Disconnect rotator");
            // The lambda reads OnDisconnect at click time and adapts the parameterless callback to
            // the MouseEventArgs callback SfButton expects; the mouse arguments are discarded.
            builder.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDisconnect.InvokeAsync()));
            builder.AddAttribute(25, "ChildContent", disconnectIcon);
            builder.CloseComponent();
        }
        else
        {
            RenderFragment connectIcon = content => content.AddMarkupContent(33, ConnectIconMarkup);

            builder.OpenComponent<SfButton>(27);
            builder.AddComponentParameter(28, "CssClass", "am-action-btn am-action-btn--icon-sm equipment-connection-btn");
            builder.AddComponentParameter(29, "Title", "Connect rotator");
            builder.AddComponentParameter(30, "aria-label", "Connect rotator");
            builder.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnConnect.InvokeAsync()));
            builder.AddAttribute(32, "ChildContent", connectIcon);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();

        // The controls row exists only while connected. Disconnecting removes it, but TargetAngle
        // keeps its last value for the next connection.
        if (IsConnected)
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "flex items-center gap-1 flex-wrap");

            builder.OpenElement(36, "input");
            builder.AddAttribute(37, "type", "number");
            builder.AddAttribute(38, "step", "0.1");
            builder.AddAttribute(39, "class", "w-16 px-1 py-0.5 text-xs border rounded dark:bg-gray-700 dark:border-gray-600");
            builder.AddAttribute(40, "placeholder", "Angle");
            // Formatting with the invariant culture matches the dot decimal separator a number
            // input's value uses. For example, 12.5 round-trips as 12.5 whatever the UI culture
            // is.
            builder.AddAttribute(41, "value", BindConverter.FormatValue(TargetAngle, CultureInfo.InvariantCulture));
            // The change event fires when the field commits or loses focus, not on each keystroke,
            // so TargetAngle only updates then. SetUpdatesAttributeName lets the renderer track
            // the value attribute this handler writes.
            builder.AddAttribute(42, "onchange", EventCallback.Factory.CreateBinder(this, (double value) => TargetAngle = value, TargetAngle, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(43, "\r\n            ");
            builder.AddMarkupContent(44, "<span class=\"text-xs\">°</span>\r\n            ");

            RenderFragment moveContent = content => content.AddContent(49, "Move");

            builder.OpenComponent<SfButton>(45);
            builder.AddComponentParameter(46, "CssClass", "e-small e-outline");
            // TargetAngle is read when Move is clicked and passed on unchanged. The card applies
            // no range check, so a negative value or one above 360 reaches the parent as typed.
            builder.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnMoveToAngle.InvokeAsync(TargetAngle)));
            builder.AddAttribute(48, "ChildContent", moveContent);
            builder.CloseComponent();

            builder.AddMarkupContent(50, "\r\n            ");

            RenderFragment stopContent = content => content.AddContent(55, "Stop");

            builder.OpenComponent<SfButton>(51);
            builder.AddComponentParameter(52, "CssClass", "e-small e-outline e-warning");
            builder.AddComponentParameter(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStop.InvokeAsync()));
            builder.AddAttribute(54, "ChildContent", stopContent);
            builder.CloseComponent();

            // The reverse toggle appears only when CanReverse is explicitly true; both null and
            // false hide it.
            if (CanReverse == true)
            {
                RenderFragment reverseContent = content => content.AddContent(60, Reverse == true ? "Reverse: ON" : "Reverse: OFF");

                builder.OpenComponent<SfButton>(56);
                builder.AddComponentParameter(57, "CssClass", GetReverseCssClass());
                // Requests the opposite of the current state, with null counting as off, so a
                // click while Reverse is null asks for true. The card never flips Reverse itself;
                // the label changes when the parent supplies the new value.
                builder.AddComponentParameter(58, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggleReverse.InvokeAsync(Reverse != true)));
                builder.AddAttribute(59, "ChildContent", reverseContent);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        // Closes the outer card div opened at the start.
        builder.CloseElement();
    }
}
