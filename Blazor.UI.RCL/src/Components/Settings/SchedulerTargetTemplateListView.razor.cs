/*
 * Renders a list of scheduler target templates, each item as a card whose copy, edit and delete
 * buttons hand that item back to the parent through event callbacks. BuildRenderTree picks one of
 * three states in order: a spinner while IsLoading is true, an empty-state message when Templates
 * is null or empty, and otherwise a Syncfusion list bound to Templates. For each item the list
 * calls RenderTemplateCard, which lays out a header (name, default badge, action buttons) and a
 * body (description, four stat boxes and feature pills). Missing or unset template values turn
 * into "-" or hide their element rather than failing.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Lists;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Settings
{
    /// <summary>
    /// List view component for displaying scheduler target templates using Syncfusion ListView.
    /// Shows templates with copy, edit and delete actions.
    /// </summary>
    public class SchedulerTargetTemplateListView : ApplicationComponentBase
    {
        /// <summary>
        /// Shared by all four stat boxes in the card body so they look the same.
        /// </summary>
        private const string StatBoxClass = "rounded-xl border border-slate-200 bg-slate-50 p-3 dark:border-slate-800 dark:bg-slate-900/60";

        /// <summary>
        /// Defaults to an empty list, but a parent can still pass null, which BuildRenderTree
        /// treats like an empty list.
        /// </summary>
        [Parameter] public List<SchedulerTargetTemplateDto> Templates { get; set; } = new();
        /// <summary>
        /// Each of the three callbacks receives the template from the card whose button was
        /// clicked.
        /// </summary>
        [Parameter] public EventCallback<SchedulerTargetTemplateDto> OnEdit { get; set; }
        [Parameter] public EventCallback<SchedulerTargetTemplateDto> OnDelete { get; set; }
        [Parameter] public EventCallback<SchedulerTargetTemplateDto> OnCopy { get; set; }
        /// <summary>
        /// Checked before Templates, so the spinner replaces the list even when templates are
        /// already present.
        /// </summary>
        [Parameter] public bool IsLoading { get; set; }

        [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; }

        /// <summary>
        /// The outer div is always emitted and closed at the end; only its content depends on the
        /// loading and data state.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "x-responsive-list1-2xl am-settings-surface am-settings-collection");

            if (IsLoading)
            {
                builder.AddMarkupContent(2, "<div class=\"flex justify-center items-center py-12\"><div class=\"spinner spinner-lg\"></div></div>");
            }
            else if (Templates == null || Templates.Count == 0)
            {
                // Reached when loading is false and there is nothing to show, for example when
                // Templates is null or has a count of zero.
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "am-empty-state p-8 text-center");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "text-gray-500 dark:text-gray-400");
                builder.AddMarkupContent(7, "<i class=\"e-icons e-timeline-work-week text-4xl mb-3\"></i>");
                builder.OpenElement(8, "p");
                builder.AddAttribute(9, "class", "text-lg font-medium");
                builder.AddContent(10, localizer["NoTemplatesYet"].Value);
                builder.CloseElement();
                builder.OpenElement(12, "p");
                builder.AddAttribute(13, "class", "text-sm mt-2");
                builder.AddContent(14, localizer["CreateFirstTemplateHint"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // The list is given the Templates list itself as its data source.
                builder.OpenComponent<SfListView<SchedulerTargetTemplateDto>>(15);
                builder.AddComponentParameter(16, "CssClass", "!border-0 e-list-template");
                builder.AddComponentParameter(17, "DataSource", Templates);
                // The child content carries two pieces of configuration: the field mapping and the
                // per-item template.
                builder.AddComponentParameter(18, "ChildContent", (RenderFragment)(listBuilder =>
                {
                    listBuilder.OpenComponent<ListViewFieldSettings<SchedulerTargetTemplateDto>>(19);
                    // The mapped names are plain strings, so they must match the Id and Name
                    // properties of SchedulerTargetTemplateDto; renaming those properties would
                    // break the mapping without a compile error.
                    listBuilder.AddComponentParameter(20, "Id", "Id");
                    listBuilder.AddComponentParameter(21, "Text", "Name");
                    listBuilder.CloseComponent();

                    listBuilder.OpenComponent<ListViewTemplates<SchedulerTargetTemplateDto>>(23);
                    // Each item is rendered by passing its own builder and the item to
                    // RenderTemplateCard. That builder is separate from the outer one, so the
                    // card's sequence numbers start at 25 independently of this method's.
                    listBuilder.AddAttribute(24, "Template", (RenderFragment<SchedulerTargetTemplateDto>)(template => cardBuilder => RenderTemplateCard(cardBuilder, template)));
                    listBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Every access to template is null-conditional, so a null item still renders: the name is
        /// empty, the badge and pills are hidden, and each stat reads "-".
        /// </summary>
        private void RenderTemplateCard(RenderTreeBuilder builder, SchedulerTargetTemplateDto template)
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "am-card am-card--soft overflow-hidden");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "p-4 md:p-5");

            // Header: name, default badge and actions
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "flex flex-col gap-3 border-b border-slate-200 pb-4 dark:border-slate-700 sm:flex-row sm:items-center");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "flex min-w-0 flex-wrap items-center gap-2");
            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "class", "block break-words text-xl font-semibold leading-tight text-slate-950 dark:text-white");
            builder.AddContent(35, template?.Name);
            builder.CloseElement();
            // A null template gives null here, which "?? false" turns into no badge.
            if (template?.IsSystemDefault ?? false)
            {
                builder.OpenElement(36, "span");
                builder.AddAttribute(37, "class", "am-settings-pill am-settings-pill--primary");
                builder.AddContent(38, localizer["Default"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            // The action group is pushed to the right on small screens and wider, and aligned to
            // the end in the stacked layout.
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "flex shrink-0 gap-2 self-end sm:ml-auto sm:self-auto");

            builder.OpenComponent<SfButton>(42);
            builder.AddComponentParameter(43, "IconCss", "e-icons e-copy");
            builder.AddComponentParameter(44, "CssClass", "am-action-btn am-action-btn--icon");
            builder.AddComponentParameter(45, "Type", "button");
            builder.AddComponentParameter(46, "title", localizer["Copy"].Value);
            // The lambda captures this card's template, so a click on a given card reports that
            // item and not another one.
            builder.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnCopy.InvokeAsync(template)));
            builder.CloseComponent();

            builder.OpenComponent<SfButton>(49);
            builder.AddComponentParameter(50, "IconCss", "e-icons e-edit");
            builder.AddComponentParameter(51, "CssClass", "am-action-btn am-action-btn--icon");
            builder.AddComponentParameter(52, "Type", "button");
            builder.AddComponentParameter(53, "title", localizer["Edit"].Value);
            builder.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnEdit.InvokeAsync(template)));
            builder.CloseComponent();

            builder.OpenComponent<SfButton>(56);
            builder.AddComponentParameter(57, "IconCss", "e-icons e-trash");
            builder.AddComponentParameter(58, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--danger");
            builder.AddComponentParameter(59, "Type", "button");
            builder.AddComponentParameter(60, "title", localizer["Delete"].Value);
            // Delete only raises OnDelete with the item; any confirmation or removal is left to
            // the parent.
            builder.AddComponentParameter(61, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnDelete.InvokeAsync(template)));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            // Body: description, limits and feature pills
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "mt-4 space-y-3");
            // This check also rules out a null template, so the dereference of
            // template.Description inside it is reached only with a non-null template.
            if (!string.IsNullOrEmpty(template?.Description))
            {
                builder.OpenElement(65, "p");
                builder.AddAttribute(66, "class", "text-sm text-gray-600 dark:text-gray-400");
                builder.AddContent(67, template.Description);
                builder.CloseElement();
            }

            builder.OpenElement(68, "div");
            // The four stat boxes are arranged as one column, then two from the sm breakpoint,
            // then four from lg.
            builder.AddAttribute(69, "class", "grid grid-cols-1 gap-3 sm:grid-cols-2 lg:grid-cols-4");

            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", StatBoxClass);
            builder.OpenComponent<CardLabelValue>(72);
            builder.AddComponentParameter(73, "Label", localizer["MinAltitude"].Value);
            // With a MinAltitude of 30 the box shows "30°"; when no value is set it shows "-".
            builder.AddComponentParameter(74, "Value", template?.MinAltitude.HasValue == true ? $"{template.MinAltitude}°" : "-");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", StatBoxClass);
            builder.OpenComponent<CardLabelValue>(78);
            builder.AddComponentParameter(79, "Label", localizer["MaxHoursPerNight"].Value);
            // With a MaxHoursPerNight of 6 the box shows "6h".
            builder.AddComponentParameter(80, "Value", template?.MaxHoursPerNight.HasValue == true ? $"{template.MaxHoursPerNight}h" : "-");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", StatBoxClass);
            builder.OpenComponent<CardLabelValue>(84);
            builder.AddComponentParameter(85, "Label", localizer["MinSessionDuration"].Value);
            // The value is shown in minutes as stored, without conversion: 90 is shown as "90m",
            // not as hours.
            builder.AddComponentParameter(86, "Value", template?.MinSessionDurationMinutes.HasValue == true ? $"{template.MinSessionDurationMinutes}m" : "-");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", StatBoxClass);
            builder.OpenComponent<CardLabelValue>(90);
            builder.AddComponentParameter(91, "Label", localizer["GoalCompletionBehaviour"].Value);
            // The stored value is shown as it is, without localization; only null falls back to
            // "-".
            builder.AddComponentParameter(92, "Value", template?.GoalCompletionBehaviour ?? "-");
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "flex flex-wrap gap-2");
            if (template?.UseMoonAvoidance == true)
            {
                builder.OpenElement(96, "span");
                builder.AddAttribute(97, "class", "am-settings-pill am-settings-pill--primary");
                builder.AddMarkupContent(98, "<i class=\"e-icons e-eye mr-1\" aria-hidden=\"true\"></i>");
                builder.AddContent(99, localizer["MoonAvoidance"].Value);
                builder.CloseElement();
            }
            // A single pill appears if either start-time bound is set, for example only
            // MinStartTime. The times themselves are not shown.
            if (template?.MinStartTime.HasValue == true || template?.MaxStartTime.HasValue == true)
            {
                builder.OpenElement(100, "span");
                builder.AddAttribute(101, "class", "am-settings-pill");
                builder.AddMarkupContent(102, "⏰ ");
                builder.AddContent(103, localizer["TimeRestrictions"].Value);
                builder.CloseElement();
            }
            // Only null hides this pill, so an empty pattern string still renders a pill with just
            // the icon.
            if (template?.FilterShootingPattern != null)
            {
                builder.OpenElement(104, "span");
                builder.AddAttribute(105, "class", "am-settings-pill");
                builder.AddMarkupContent(106, "<i class=\"e-icons e-target mr-1\" aria-hidden=\"true\"></i>");
                builder.AddContent(107, template.FilterShootingPattern);
                builder.CloseElement();
            }
            builder.CloseElement();

            // Closes the body, then the padding wrapper, then the outer card opened at the top of
            // the method.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
