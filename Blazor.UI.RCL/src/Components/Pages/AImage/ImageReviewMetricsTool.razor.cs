/*
 * Renders a metrics panel with three parts: a title row with an optional recalculate button, a
 * spinner banner while work is running, and a grid with one label/value row for each entry in
 * Metrics. The component keeps no state of its own. It only passes button clicks on to
 * OnRecalculate, so the parent must update IsWorking, CanRecalculate and Metrics to show progress
 * and results.
 */
using System;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using System.Collections.Generic;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Pages.AImage;

public class ImageReviewMetricsTool : ApplicationComponentBase
{
    /// <summary>
    /// IsWorking does two things: it changes the button caption to "Working" and it adds the
    /// spinner banner below the header row.
    /// </summary>
    [Parameter] public bool IsWorking { get; set; }
    /// <summary>
    /// Defaults to an empty array, so a parent that never sets this parameter gets an empty grid
    /// container.
    /// </summary>
    [Parameter] public IReadOnlyList<ImageReviewMetricValue> Metrics { get; set; } = Array.Empty<ImageReviewMetricValue>();
    /// <summary>
    /// Feeds only the button's disabled attribute. IsWorking does not disable the button, so the
    /// parent alone decides whether a click is allowed during work.
    /// </summary>
    [Parameter] public bool CanRecalculate { get; set; }
    [Parameter] public EventCallback OnRecalculate { get; set; }
    [Parameter] public string Title { get; set; } = "Metrics";
    [Parameter] public bool ShowRecalculate { get; set; } = true;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; }

    /// <summary>
    /// Each sequence number is a fixed literal tied to one source position, so Blazor's diff can
    /// match elements across renders. New output needs its own unique numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "border-t border-slate-200/70 pt-3 dark:border-slate-700/70");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex flex-wrap items-center justify-between gap-3");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "text-sm font-semibold text-slate-900 dark:text-white");
        builder.AddContent(6, Title);
        builder.CloseElement();

        // With the button hidden, the header row holds only the title.
        if (ShowRecalculate)
        {
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "image-import-section-toggle");
            builder.AddAttribute(10, "disabled", !CanRecalculate);
            // The MouseEventArgs is discarded because OnRecalculate takes no argument, so the
            // parent learns only that a click happened.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRecalculate));
            builder.AddMarkupContent(12, "<i class=\"e-icons e-refresh\" aria-hidden=\"true\"></i>\n                ");
            builder.OpenElement(13, "span");
            builder.AddContent(14, IsWorking ? "Working" : "Recalculate");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the header row opened at sequence 2, so the banner and grid stack below it.
        builder.CloseElement();

        if (IsWorking)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "mt-3 flex items-center gap-3 text-sm font-semibold text-sky-900 dark:text-sky-100");
            builder.OpenComponent<AstroSpinner>(17);
            builder.AddComponentParameter(18, "Size", AstroSpinner.SpinnerSize.Small);
            builder.AddComponentParameter(19, "ShowTitle", false);
            builder.AddComponentParameter(20, "Message", "");
            builder.CloseComponent();
            builder.AddMarkupContent(21, "\n            ");
            builder.AddMarkupContent(22, "<span>Recalculating review metrics in the background...</span>");
            builder.CloseElement();
        }

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "mt-3 image-import-metric-comparison-grid text-xs");
        // Each metric becomes one grid item, in list order, with its label span first and its
        // value span second.
        foreach (var metric in Metrics)
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "image-import-metric-comparison-item");
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "image-import-metric-comparison-label");
            builder.AddContent(29, metric.Label);
            builder.CloseElement();
            builder.AddMarkupContent(30, "\n                ");
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "image-import-metric-comparison-values");
            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "class", "image-import-metric-comparison-unchanged-value");
            // Only the "unchanged" value span is emitted, so each row shows a single value rather
            // than a comparison pair.
            builder.AddContent(35, metric.Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }
}
