/*
 * Renders an editor for an angle in degrees, from -180 to 180. A Syncfusion slider and a numeric
 * text box are both bound to CurrentRotation, and a check button sits beside them. Either input
 * writes the new value into CurrentRotation and then forwards it through OnRotationChanged; the
 * text box path first wraps the value into range. The check button raises OnRotationFinished so
 * the parent can act on the final angle. The markup is built by hand in BuildRenderTree, followed
 * by an inline style block that resizes the slider parts under the compact-rotation-control class.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;

namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// Compact rotation control with slider and direct input.
/// </summary>
public class CompactRotationControl : Blazor.UI.RCL.Services.ApplicationComponentBase
{
    /// <summary>
    /// The selectors start with compact-rotation-control and compact-slider, so these !important
    /// overrides apply only to this control's slider and buttons. The media query enlarges the
    /// handle and button targets on screens 640px wide or narrower.
    /// </summary>
    private const string ControlStyles = @"<style>
    .compact-rotation-control .compact-slider .e-slider-track {
        height: 8px !important;
    }

    .compact-rotation-control .compact-slider .e-handle {
        width: 20px !important;
        height: 20px !important;
        margin-top: -6px !important;
    }

    .compact-rotation-control .compact-slider .e-tick {
        height: 6px !important;
    }

    .compact-rotation-control .compact-slider .e-tick-value {
        font-size: 10px !important;
    }

    /* Make buttons more touch-friendly on small screens */
    @media (max-width: 640px) {
        .compact-rotation-control .e-btn {
            min-height: 32px !important;
            min-width: 32px !important;
        }

        .compact-rotation-control .compact-slider .e-handle {
            width: 24px !important;
            height: 24px !important;
            margin-top: -8px !important;
        }
    }
</style>";

    /// <summary>
    /// The angle in degrees shown in the label and bound to both inputs. The component also assigns
    /// it when the user edits, so a parent re-render that passes its own value replaces the local
    /// edit.
    /// </summary>
    [Parameter] public double CurrentRotation { get; set; } = 0;
    [Parameter] public string Label { get; set; } = "Rotation";
    [Parameter] public string CssClass { get; set; } = "";
    [Parameter] public EventCallback<double> OnRotationChanged { get; set; }
    [Parameter] public EventCallback OnRotationStarted { get; set; }
    [Parameter] public EventCallback OnRotationFinished { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The caller's CssClass is appended after the fixed classes, so the empty default leaves
        // only the built-in styling.
        builder.AddAttribute(1, "class", "compact-rotation-control bg-white/90 dark:bg-gray-800/90 rounded-lg border border-gray-200 dark:border-gray-600 p-3 " + CssClass);

        // Slider section
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mb-3");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "text-xs text-gray-600 dark:text-gray-400 mb-2 text-center");
        builder.AddContent(6, Label);
        builder.AddContent(7, ": ");
        // F0 rounds for display only, so 44.6 shows as 45 while the stored value keeps its
        // fraction.
        builder.AddContent(8, CurrentRotation.ToString("F0"));
        builder.AddMarkupContent(9, "°");
        builder.CloseElement();

        // Sequence numbers are fixed per call site and need not be contiguous. Blazor diffs
        // renders by them, so they must stay constant literals rather than computed values.
        builder.OpenComponent<SfSlider<double>>(11);
        builder.AddComponentParameter(12, "Min", -180d);
        builder.AddComponentParameter(13, "Max", 180d);
        builder.AddComponentParameter(14, "Step", 1d);
        builder.AddComponentParameter(15, "Type", SliderType.MinRange);
        builder.AddComponentParameter(16, "CssClass", "w-full compact-slider");
        builder.AddComponentParameter(17, "Value", CurrentRotation);
        // The callback assigns CurrentRotation itself before notifying, because passing Value
        // alone would not update the field. The step of 1 keeps slider values whole.
        builder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<double>(this, async value =>
        {
            CurrentRotation = value;
            await OnSliderValueChanged();
        }));
        // ValueExpression identifies the bound property to the Syncfusion input, the same way
        // @bind-Value would.
        builder.AddComponentParameter(19, "ValueExpression", (Expression<Func<double>>)(() => CurrentRotation));
        // Large ticks every 90 degrees give labelled marks at -180, -90, 0, 90 and 180. The
        // 45-degree small ticks are configured but hidden.
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(ticks =>
        {
            ticks.OpenComponent<SliderTicks>(21);
            ticks.AddComponentParameter(22, "Placement", Placement.After);
            ticks.AddComponentParameter(23, "LargeStep", 90d);
            ticks.AddComponentParameter(24, "SmallStep", 45d);
            ticks.AddComponentParameter(25, "ShowSmallTicks", false);
            ticks.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // Direct input and finish button
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "flex items-center gap-3");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "flex-1");
        builder.AddMarkupContent(31, "<label class=\"block text-xs text-gray-600 dark:text-gray-400 mb-1\">Direct Input</label>");
        builder.OpenComponent<SfNumericTextBox<double>>(32);
        builder.AddComponentParameter(33, "Min", -180d);
        builder.AddComponentParameter(34, "Max", 180d);
        builder.AddComponentParameter(35, "Step", 1d);
        builder.AddComponentParameter(36, "Format", "F0");
        builder.AddComponentParameter(37, "CssClass", "w-full text-sm");
        builder.AddComponentParameter(38, "Placeholder", "Enter rotation angle");
        builder.AddComponentParameter(39, "ShowSpinButton", true);
        builder.AddComponentParameter(40, "Value", CurrentRotation);
        // Uses the same write-then-notify pattern as the slider, but routes through
        // OnDirectInputChanged, which wraps the value first.
        builder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<double>(this, async value =>
        {
            CurrentRotation = value;
            await OnDirectInputChanged();
        }));
        builder.AddComponentParameter(42, "ValueExpression", (Expression<Func<double>>)(() => CurrentRotation));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "flex-shrink-0");
        builder.OpenComponent<SfButton>(46);
        builder.AddComponentParameter(47, "CssClass", "e-success e-round !p-2 !min-w-0 w-16 h-10 mt-5");
        builder.AddComponentParameter(48, "IconCss", "e-icons e-check");
        // The check button raises only OnRotationFinished and sends no angle, so the parent relies
        // on the last value it received from OnRotationChanged.
        builder.AddComponentParameter(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FinishRotation));
        builder.AddComponentParameter(50, "Title", "Finish rotation");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // The style block is emitted on every render as a sibling after the root div, not inside
        // it.
        builder.AddMarkupContent(52, ControlStyles);
    }

    /// <summary>
    /// Forwards the slider value unchanged, relying on the slider's own Min and Max of -180 and
    /// 180.
    /// </summary>
    private async Task OnSliderValueChanged()
    {
        if (OnRotationChanged.HasDelegate)
        {
            await OnRotationChanged.InvokeAsync(CurrentRotation);
        }
    }

    /// <summary>
    /// Wraps by whole turns instead of clamping. For example, 190 becomes -170 and -200 becomes
    /// 160, while exactly 180 and -180 stay as they are. The loops repeat for values several turns
    /// out, so 725 becomes 5. The wrapped value is then forwarded just as the slider's is.
    /// </summary>
    private async Task OnDirectInputChanged()
    {
        // Ensure rotation is within bounds
        while (CurrentRotation > 180) CurrentRotation -= 360;
        while (CurrentRotation < -180) CurrentRotation += 360;
        
        if (OnRotationChanged.HasDelegate)
        {
            await OnRotationChanged.InvokeAsync(CurrentRotation);
        }
    }

    /// <summary>
    /// Does nothing when no parent has bound OnRotationFinished.
    /// </summary>
    private async Task FinishRotation()
    {
        if (OnRotationFinished.HasDelegate)
        {
            await OnRotationFinished.InvokeAsync();
        }
    }

    [Inject] private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = default!;
}
