/*
 * Renders a wrapping row of image actions by building the Blazor render tree by hand: an optional
 * link, up to seven buttons and a dropdown menu. A button appears only when the parent wires its
 * callback, and three also need their Show flag. The Disabled parameters only grey buttons out.
 * AddTriggerButton gives every button the shared trigger class and routes its click to the given
 * callback, while menu picks go to OnMenuItemSelected with the chosen item's string.
 */
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Linq;

namespace Blazor.UI.RCL.Components.Pages.AImage;

public class ImageReviewActionBar : ApplicationComponentBase
{
    /// <summary>
    /// Shared by the link and every button so they look alike; the link adds no-underline to it.
    /// </summary>
    private const string TriggerCssClass = "image-library-menu-trigger";

    [Inject]
    private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = default!;

    [Parameter]
    public string? PrimaryLinkHref { get; set; }

    [Parameter]
    public string? PrimaryLinkText { get; set; }

    [Parameter]
    public string FrameCompareText { get; set; } = "Frame compare";

    [Parameter]
    public bool ShowFrameCompare { get; set; }

    [Parameter]
    public bool RefreshDisabled { get; set; }

    [Parameter]
    public bool FrameCompareDisabled { get; set; }

    [Parameter]
    public bool RecalculateMetricsDisabled { get; set; }

    [Parameter]
    public bool PlateSolveDisabled { get; set; }

    [Parameter]
    public bool ShowBlink { get; set; }

    [Parameter]
    public bool BlinkDisabled { get; set; }

    [Parameter]
    public bool ShowFullscreen { get; set; }

    [Parameter]
    public bool FullscreenDisabled { get; set; }

    [Parameter]
    public string FullscreenText { get; set; } = "Fullscreen";

    [Parameter]
    public string MenuTitle { get; set; } = "Image actions";

    [Parameter]
    public IEnumerable<AmDropdownItem>? MenuItems { get; set; }

    [Parameter]
    public EventCallback OnRefreshDiagnostics { get; set; }

    [Parameter]
    public EventCallback OnFrameCompare { get; set; }

    [Parameter]
    public EventCallback OnRecalculateMetrics { get; set; }

    [Parameter]
    public EventCallback OnPlateSolve { get; set; }

    [Parameter]
    public EventCallback OnBlink { get; set; }

    [Parameter]
    public EventCallback OnOpenFullscreen { get; set; }

    [Parameter]
    public EventCallback<string> OnMenuItemSelected { get; set; }

    [Parameter]
    public EventCallback OnClearFocus { get; set; }

    /// <summary>
    /// Sequence numbers stay fixed per source position so Blazor's diff can match elements across
    /// renders. Button blocks sit six apart because AddTriggerButton uses up to six numbers, e.g.
    /// 6..11 for refresh and 12 onward for frame compare.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-wrap gap-2");

        // Both a target and a label are required; a blank or whitespace value for either drops the
        // link rather than rendering an empty anchor.
        if (!string.IsNullOrWhiteSpace(PrimaryLinkHref) && !string.IsNullOrWhiteSpace(PrimaryLinkText))
        {
            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "class", TriggerCssClass + " no-underline");
            builder.AddAttribute(4, "href", PrimaryLinkHref);
            builder.AddContent(5, PrimaryLinkText);
            builder.CloseElement();
        }

        if (OnRefreshDiagnostics.HasDelegate)
        {
            // Fixed labels go in as markup, so their newlines and spaces reach the DOM as written;
            // parameter-supplied labels use text content, which Blazor HTML-encodes.
            AddTriggerButton(builder, 6, RefreshDisabled, OnRefreshDiagnostics, "\n            Refresh diagnostics\n        ", isMarkup: true);
        }

        if (ShowFrameCompare && OnFrameCompare.HasDelegate)
        {
            AddTriggerButton(builder, 12, FrameCompareDisabled, OnFrameCompare, FrameCompareText, isMarkup: false);
        }

        if (OnRecalculateMetrics.HasDelegate)
        {
            AddTriggerButton(builder, 18, RecalculateMetricsDisabled, OnRecalculateMetrics, "\n            Recalculate metrics\n        ", isMarkup: true);
        }

        if (OnPlateSolve.HasDelegate)
        {
            AddTriggerButton(builder, 24, PlateSolveDisabled, OnPlateSolve, "\n            Plate solve\n        ", isMarkup: true);
        }

        if (ShowBlink && OnBlink.HasDelegate)
        {
            AddTriggerButton(builder, 30, BlinkDisabled, OnBlink, "\n            Blink\n        ", isMarkup: true);
        }

        if (ShowFullscreen && OnOpenFullscreen.HasDelegate)
        {
            AddTriggerButton(builder, 36, FullscreenDisabled, OnOpenFullscreen, FullscreenText, isMarkup: false);
        }

        // Needs a non-null, non-empty item list and a selection handler; Any() enumerates the
        // sequence here, and the same sequence is then passed to the menu.
        if (MenuItems != null && MenuItems.Any() && OnMenuItemSelected.HasDelegate)
        {
            builder.OpenComponent<AmDropdownMenu>(42);
            builder.AddComponentParameter(43, "ButtonCssClass", "am-dropdown-btn am-dropdown-btn--icon");
            builder.AddComponentParameter(44, "IconCss", "e-icons e-menu");
            builder.AddComponentParameter(45, "Title", MenuTitle);
            builder.AddComponentParameter(46, "AriaLabel", MenuTitle);
            builder.AddComponentParameter(47, "ShowCaret", false);
            builder.AddComponentParameter(48, "Items", MenuItems);
            builder.AddComponentParameter(49, "OnItemSelected", EventCallback.Factory.Create<string>(this, OnMenuItemSelected));
            builder.CloseComponent();
        }

        if (OnClearFocus.HasDelegate)
        {
            // Null writes no disabled attribute, so this button cannot be greyed out; its block is
            // 50..54, one number shorter than the others.
            AddTriggerButton(builder, 50, null, OnClearFocus, "\n            Clear focus\n        ", isMarkup: true);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Writes the open tag, type, class, optional disabled, onclick and content, in that order,
    /// using sequence through at most sequence+5. type=button keeps it from submitting an enclosing
    /// form.
    /// </summary>
    private void AddTriggerButton(RenderTreeBuilder builder, int sequence, bool? disabled, EventCallback onClick, string label, bool isMarkup)
    {
        builder.OpenElement(sequence, "button");
        builder.AddAttribute(sequence + 1, "type", "button");
        builder.AddAttribute(sequence + 2, "class", TriggerCssClass);

        var next = sequence + 3;
        if (disabled.HasValue)
        {
            // With a bool value, Blazor emits the attribute when true and drops it when false.
            builder.AddAttribute(next++, "disabled", disabled.Value);
        }

        // Adapts the parameterless callback to the MouseEventArgs signature that onclick expects.
        builder.AddAttribute(next++, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));

        if (isMarkup)
        {
            builder.AddMarkupContent(next, label);
        }
        else
        {
            builder.AddContent(next, label);
        }

        builder.CloseElement();
    }
}
