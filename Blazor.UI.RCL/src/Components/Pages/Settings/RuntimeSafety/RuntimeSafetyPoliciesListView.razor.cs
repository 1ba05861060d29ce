/*
 * Renders runtime stop safety policies as cards inside a Syncfusion list view. Each card shows the
 * policy's name and description, up to four enabled rule names, and counts of active rules,
 * distinct metrics and actions, with edit, copy and delete buttons. The parent supplies Policies
 * and the three callbacks. Each button only invokes its callback with that card's policy; saving,
 * copying and deleting happen elsewhere. BuildRenderTree sets up the list, its Template calls
 * RenderPolicyCard for every item, and GetRuleNames fills the Rules box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Lists;

namespace Blazor.UI.RCL.Components.Pages.Settings.RuntimeSafety;

public class RuntimeSafetyPoliciesListView : ApplicationComponentBase
{
    /// <summary>
    /// Shared styling for the Rules box and the three stat boxes, so they all look the same.
    /// </summary>
    private const string StatBoxCss = "rounded-xl border border-slate-200 bg-slate-50 p-3 dark:border-slate-800 dark:bg-slate-900/60";

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; }

    [Parameter]
    public List<RuntimeStopSafetyPolicyDto> Policies { get; set; } = new();

    [Parameter]
    public EventCallback<RuntimeStopSafetyPolicyDto> OnEdit { get; set; }

    [Parameter]
    public EventCallback<RuntimeStopSafetyPolicyDto> OnCopy { get; set; }

    [Parameter]
    public EventCallback<RuntimeStopSafetyPolicyDto> OnDelete { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "x-responsive-list1-2xl am-settings-surface am-settings-collection");
        builder.OpenComponent<SfListView<RuntimeStopSafetyPolicyDto>>(2);
        builder.AddComponentParameter(3, "CssClass", "!border-0 e-list-template");
        builder.AddComponentParameter(4, "DataSource", Policies);
        // The child content maps the item's Id and Name properties to the list fields and supplies
        // the per-item template.
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(listBuilder =>
        {
            listBuilder.OpenComponent<ListViewFieldSettings<RuntimeStopSafetyPolicyDto>>(6);
            listBuilder.AddComponentParameter(7, "Id", "Id");
            listBuilder.AddComponentParameter(8, "Text", "Name");
            listBuilder.CloseComponent();
            listBuilder.OpenComponent<ListViewTemplates<RuntimeStopSafetyPolicyDto>>(9);
            // Each item is rendered into the list view's own builder by RenderPolicyCard. Its
            // sequence numbers continue from 11 inside that fragment, and they must stay fixed per
            // call site so Blazor can diff each card between renders.
            listBuilder.AddAttribute(10, "Template", (RenderFragment<RuntimeStopSafetyPolicyDto>)(policy => cardBuilder => RenderPolicyCard(cardBuilder, policy)));
            listBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Every access to policy goes through ?., so a null item renders an empty card rather than
    /// throwing.
    /// </summary>
    private void RenderPolicyCard(RenderTreeBuilder builder, RuntimeStopSafetyPolicyDto policy)
    {
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "am-card am-card--soft overflow-hidden");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "p-4 md:p-5");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "flex flex-col gap-3 border-b border-slate-200 pb-4 dark:border-slate-700 md:flex-row md:items-center");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "min-w-0 flex-1");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "text-lg font-semibold text-slate-950 dark:text-white");
        builder.AddContent(21, policy?.Name);
        builder.CloseElement();
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "mt-1 text-sm text-gray-600 dark:text-gray-400");
        // Only a null description gets the fallback text; an empty string is rendered as is.
        builder.AddContent(24, policy?.Description ?? "No description");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "flex gap-2 md:ml-auto");
        builder.OpenComponent<SfButton>(27);
        builder.AddComponentParameter(28, "IconCss", "e-icons e-edit");
        builder.AddComponentParameter(29, "CssClass", "am-action-btn am-action-btn--icon");
        builder.AddComponentParameter(30, "Type", "button");
        // The lambda captures this card's policy, so a click reports the item it belongs to. The
        // same holds for the copy and delete buttons below.
        builder.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdit.InvokeAsync(policy)));
        builder.AddComponentParameter(32, "title", "Edit");
        builder.CloseComponent();
        builder.OpenComponent<SfButton>(33);
        builder.AddComponentParameter(34, "IconCss", "e-icons e-copy");
        builder.AddComponentParameter(35, "CssClass", "am-action-btn am-action-btn--icon");
        builder.AddComponentParameter(36, "Type", "button");
        builder.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCopy.InvokeAsync(policy)));
        builder.AddComponentParameter(38, "title", "Copy");
        builder.CloseComponent();
        builder.OpenComponent<SfButton>(39);
        builder.AddComponentParameter(40, "IconCss", "e-icons e-trash");
        builder.AddComponentParameter(41, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--danger");
        builder.AddComponentParameter(42, "Type", "button");
        builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDelete.InvokeAsync(policy)));
        builder.AddComponentParameter(44, "title", "Delete");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "mt-4 space-y-3");
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", StatBoxCss);
        builder.AddMarkupContent(49, "<div class=\"text-[11px] font-semibold uppercase tracking-[0.12em] text-gray-500 dark:text-gray-400\">Rules</div>");
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "mt-2 text-sm text-slate-700 dark:text-slate-200");
        // The Rules box shows the same filtered list of rule names that GetRuleNames builds.
        builder.AddContent(52, GetRuleNames(policy));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "grid sm:grid-cols-3 grid-cols-1 gap-2 text-xs");

        // Only enabled rules count toward the stats; a null policy or null Rules gives an empty
        // list.
        var rules = policy?.Rules?.Where(r => r.IsEnabled).ToList() ?? new List<RuntimeSafetyRuleDto>();
        // A rule with conditions contributes its conditions' metric keys, otherwise its own
        // MetricKey. Blank keys are dropped and the rest are counted once, ignoring case. Example:
        // rule A with conditions "cpu" and "CPU" plus rule B with no conditions and key "mem"
        // gives 2.
        int metricCount = rules.SelectMany(r => (r.Conditions?.Count > 0)
                ? r.Conditions.Select(c => c.MetricKey)
                : new[] { r.MetricKey })
            .Where(k => !string.IsNullOrWhiteSpace(k))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Count();
        // Actions are summed across enabled rules without removing duplicates; a rule with null
        // Actions adds 0.
        int actionCount = rules.Sum(r => r.Actions?.Count ?? 0);

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", StatBoxCss);
        builder.OpenComponent<CardLabelValue>(57);
        builder.AddComponentParameter(58, "Label", "Active rules");
        // With no enabled rules, all three boxes show "None" instead of 0, even if disabled rules
        // exist.
        builder.AddComponentParameter(59, "Value", rules.Count == 0 ? "None" : rules.Count.ToString());
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", StatBoxCss);
        builder.OpenComponent<CardLabelValue>(62);
        builder.AddComponentParameter(63, "Label", "Metrics");
        builder.AddComponentParameter(64, "Value", rules.Count == 0 ? "None" : metricCount.ToString());
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", StatBoxCss);
        builder.OpenComponent<CardLabelValue>(67);
        builder.AddComponentParameter(68, "Label", "Actions");
        builder.AddComponentParameter(69, "Value", rules.Count == 0 ? "None" : actionCount.ToString());
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Keeps enabled rules with non-blank names, in their list order, takes at most the first four
    /// and joins them with ", ". A null policy or Rules makes the ?. chain null, which fails the
    /// pattern, as does an empty result, so the fallback text is returned. Example: six qualifying
    /// rules show only the first four, with no hint that more exist.
    /// </summary>
    private static string GetRuleNames(RuntimeStopSafetyPolicyDto policy)
        => policy?.Rules?
            .Where(rule => rule.IsEnabled && !string.IsNullOrWhiteSpace(rule.Name))
            .Select(rule => rule.Name)
            .Take(4)
            .ToList()
            is { Count: > 0 } names
                ? string.Join(", ", names)
                : "No active rule names configured yet.";
}
