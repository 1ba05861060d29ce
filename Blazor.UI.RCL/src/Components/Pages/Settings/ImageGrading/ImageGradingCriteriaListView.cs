/*
 * Renders a collection of image grading criteria sets as cards inside a Syncfusion list view,
 * building the markup by hand with RenderTreeBuilder. BuildRenderTree hosts the list and hands it
 * BuildListContent, which maps the item fields and supplies a per-item template that calls
 * BuildCard. Each card shows the set's name, description, four minimum-score pills and a metric
 * summary parsed from its auto-score profile JSON. Its edit, copy and delete buttons raise the
 * parent's callbacks with that card's set.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Shared.Model.DTO.Settings;
using Shared.Services.ImageGrading;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Lists;
using System.Collections.Generic;
using System.Linq;

namespace Blazor.UI.RCL.Components.Pages.Settings.ImageGrading;

public class ImageGradingCriteriaListView : ApplicationComponentBase
{
    /// <summary>
    /// Starts as an empty list, so the list view still gets a non-null DataSource when the parent
    /// never sets this parameter.
    /// </summary>
    [Parameter]
    public List<ImageGradingCriteriaSetDto> CriteriaSets { get; set; } = new();

    /// <summary>
    /// Each action callback receives the set of the card whose button was clicked; an unassigned
    /// EventCallback does nothing when invoked.
    /// </summary>
    [Parameter]
    public EventCallback<ImageGradingCriteriaSetDto> OnEdit { get; set; }

    [Parameter]
    public EventCallback<ImageGradingCriteriaSetDto> OnCopy { get; set; }

    [Parameter]
    public EventCallback<ImageGradingCriteriaSetDto> OnDelete { get; set; }

    [Inject]
    private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "x-responsive-list1-2xl am-settings-surface am-settings-collection");
        builder.OpenComponent<SfListView<ImageGradingCriteriaSetDto>>(2);
        builder.AddComponentParameter(3, "CssClass", "!border-0 e-list-template");
        builder.AddComponentParameter(4, "DataSource", CriteriaSets);
        // The method group is cast to RenderFragment so the list view receives the field settings
        // and templates as its child components.
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildListContent);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildListContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListViewFieldSettings<ImageGradingCriteriaSetDto>>(0);
        // The values are DTO property names that tell the list view which properties identify and
        // label each item.
        builder.AddComponentParameter(1, "Id", "Id");
        builder.AddComponentParameter(2, "Text", "Name");
        builder.CloseComponent();

        builder.OpenComponent<ListViewTemplates<ImageGradingCriteriaSetDto>>(3);
        // For each item the list view calls this RenderFragment<T> with the set, and the returned
        // fragment draws that item's card.
        builder.AddAttribute(4, "Template", (RenderFragment<ImageGradingCriteriaSetDto>)(set => cardBuilder => BuildCard(cardBuilder, set)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers here are fixed literals that must stay unique and constant per source
    /// position for Blazor's diffing. The helpers open regions, so their inner numbering can
    /// restart at 0.
    /// </summary>
    private void BuildCard(RenderTreeBuilder builder, ImageGradingCriteriaSetDto set)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "am-card am-card--soft overflow-hidden");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "p-4 md:p-5");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "flex flex-col gap-3 border-b border-slate-200 pb-4 dark:border-slate-700 md:flex-row md:items-center");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "min-w-0 flex-1");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "text-lg font-semibold text-slate-950 dark:text-white");
        builder.AddContent(10, set?.Name);
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "mt-1 text-sm text-gray-600 dark:text-gray-400");
        // Only a null description is replaced; an empty string renders as an empty line.
        builder.AddContent(13, set?.Description ?? "No description");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "flex gap-2 md:ml-auto");
        // Each button gets its own outer sequence number, which AddActionButton turns into a
        // region.
        AddActionButton(builder, 16, "e-icons e-edit", "am-action-btn am-action-btn--icon", OnEdit, set, "Edit");
        AddActionButton(builder, 17, "e-icons e-copy", "am-action-btn am-action-btn--icon", OnCopy, set, "Copy");
        AddActionButton(builder, 18, "e-icons e-trash", "am-action-btn am-action-btn--icon am-action-btn--danger", OnDelete, set, "Delete");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "mt-4 space-y-3");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "flex flex-wrap gap-2");
        // Scores are passed boxed as object, so a null score, or a null set, leaves the pill
        // showing only its label.
        AddScorePill(builder, 23, "A >= ", set?.MinScoreForA);
        AddScorePill(builder, 24, "B >= ", set?.MinScoreForB);
        AddScorePill(builder, 25, "C >= ", set?.MinScoreForC);
        AddScorePill(builder, 26, "D >= ", set?.MinScoreForD);
        builder.CloseElement();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "rounded-xl border border-slate-200 bg-slate-50 p-3 dark:border-slate-800 dark:bg-slate-900/60");
        builder.AddMarkupContent(29, "<div class=\"text-[11px] font-semibold uppercase tracking-[0.12em] text-gray-500 dark:text-gray-400\">Metrics</div>");
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "mt-2 text-sm text-slate-700 dark:text-slate-200");
        builder.AddContent(32, GetMetricSummary(set));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void AddActionButton(RenderTreeBuilder builder, int sequence, string iconCss, string cssClass, EventCallback<ImageGradingCriteriaSetDto> callback, ImageGradingCriteriaSetDto set, string title)
    {
        // The region gives each call its own sequence space, so the inner numbers 0–5 can repeat
        // across the three buttons.
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfButton>(0);
        builder.AddComponentParameter(1, "IconCss", iconCss);
        builder.AddComponentParameter(2, "CssClass", cssClass);
        builder.AddComponentParameter(3, "Type", "button");
        // The lambda captures this call's callback and set, so each button reports its own card.
        // Passing this as receiver lets the component re-render after the handler runs.
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => callback.InvokeAsync(set)));
        builder.AddComponentParameter(5, "title", title);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void AddScorePill(RenderTreeBuilder builder, int sequence, string label, object value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "am-settings-pill");
        // The label goes in as raw markup and the value as text.
        builder.AddMarkupContent(2, label);
        builder.AddContent(3, value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Keeps metrics with a non-blank key, takes at most the first four and joins them with " | ".
    /// For key "K" with HigherIsBetter and good 2.5, bad 4, weight 1.23456, the summary is "K:
    /// higher better, good 2.5, bad 4, weight 1.235". Any trend other than HigherIsBetter reads
    /// "lower better".
    /// </summary>
    private static string GetMetricSummary(ImageGradingCriteriaSetDto set)
    {
        var metrics = ParseProfile(set).Metrics
            .Where(metric => !string.IsNullOrWhiteSpace(metric.MetricKey))
            .Take(4)
            .ToList();

        // This branch is reached when the profile has no metrics or only metrics with blank keys.
        if (metrics.Count == 0)
        {
            return "No metrics configured yet.";
        }

        return string.Join(" | ", metrics.Select(metric =>
            $"{metric.MetricKey}: {(metric.Trend == Shared.Model.DTO.Scheduler.ImageMetricTrend.HigherIsBetter ? "higher better" : "lower better")}, good {metric.GoodThreshold:0.###}, bad {metric.BadThreshold:0.###}, weight {metric.Weight:0.###}"));
    }

    private static AstroImageAutoScoreProfile ParseProfile(ImageGradingCriteriaSetDto set)
    {
        // A null set sends a null JSON string to the shared parser. GetMetricSummary reads Metrics
        // directly on the result.
        return AstroManagerImageGrading.ParseProfile(set?.AutoScoreProfileJson);
    }
}
