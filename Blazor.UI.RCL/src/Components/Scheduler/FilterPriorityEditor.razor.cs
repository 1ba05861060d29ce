/*
 * Renders an editor that lists imaging goals in ascending FilterPriority order, or a localized
 * placeholder when there are none. Each row has up and down buttons, a badge with the goal's
 * priority, the filter name, and the goal minutes and exposure seconds. Clicks go to MoveUp and
 * MoveDown through EventCallbacks bound to this component. The up button is disabled for the goal
 * that sorts first and the down button for the goal that sorts last; IsFirst and IsLast decide
 * this by sorting the current list again. Labels come from the injected string localizer, and the
 * markup is built directly in BuildRenderTree.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Scheduler
{
    /// <summary>
    /// Component for editing filter priorities via up/down buttons.
    /// </summary>
    public class FilterPriorityEditor : ApplicationComponentBase
    {
        /// <summary>
        /// Supplies the heading, description and empty-list texts, looked up by key in the AppRes
        /// resources.
        /// </summary>
        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; }

        /// <summary>
        /// Starts as an empty list, but a parent can still pass null; BuildRenderTree checks for
        /// null before it reads the list.
        /// </summary>
        [Parameter]
        public List<ImagingGoalDto> ImagingGoals { get; set; } = new();

        [Parameter]
        public EventCallback<List<ImagingGoalDto>> ImagingGoalsChanged { get; set; }

        /// <summary>
        /// Outer div, then a label and a description, then either the rows or the placeholder;
        /// every OpenElement or OpenComponent is matched by a Close call in the same order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "space-y-2");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "block text-sm font-medium text-gray-700 dark:text-gray-300");
            builder.AddContent(4, (string)localizer["FilterPriority"]);
            builder.CloseElement();

            builder.OpenElement(6, "p");
            builder.AddAttribute(7, "class", "text-xs text-gray-500 dark:text-gray-400 mb-2");
            builder.AddContent(8, (string)localizer["FilterPriorityDescription"]);
            builder.CloseElement();

            // A null list and an empty list both go to the else branch and show the
            // "NoFiltersConfigured" text.
            if (ImagingGoals != null && ImagingGoals.Any())
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "space-y-1");

                // Sorts only a view for display: goals with priorities 3, 1, 2 are shown as 1, 2,
                // 3, and ImagingGoals itself keeps its order. OrderBy is stable, so goals with
                // equal priority keep their list order.
                foreach (var goal in ImagingGoals.OrderBy(g => g.FilterPriority))
                {
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "flex items-center gap-2 p-2 bg-gray-50 dark:bg-gray-800 rounded hover:bg-gray-100 dark:hover:bg-gray-700");

                    // Up/down buttons
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "flex flex-col");

                    builder.OpenComponent<SfButton>(15);
                    builder.AddComponentParameter(16, "CssClass", "e-flat e-small");
                    // The foreach variable is new on each iteration, so each lambda holds its own
                    // row's goal and not the last one.
                    builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveUp(goal)));
                    // With a single goal, IsFirst and IsLast are both true, so both arrow buttons
                    // are disabled.
                    builder.AddComponentParameter(18, "Disabled", IsFirst(goal));
                    // A "button" type keeps a click from submitting any enclosing form.
                    builder.AddComponentParameter(19, "Type", "button");
                    builder.AddComponentParameter(20, "ChildContent", (RenderFragment)(content =>
                        content.AddMarkupContent(21, "<i class=\"e-icons e-arrow-up\"></i>")));
                    builder.CloseComponent();

                    builder.OpenComponent<SfButton>(23);
                    builder.AddComponentParameter(24, "CssClass", "e-flat e-small");
                    builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveDown(goal)));
                    builder.AddComponentParameter(26, "Disabled", IsLast(goal));
                    builder.AddComponentParameter(27, "Type", "button");
                    builder.AddComponentParameter(28, "ChildContent", (RenderFragment)(content =>
                        content.AddMarkupContent(29, "<i class=\"e-icons e-arrow-down\"></i>")));
                    builder.CloseComponent();

                    builder.CloseElement();

                    // Priority badge
                    builder.OpenElement(31, "div");
                    builder.AddAttribute(32, "class", "w-8 h-8 rounded-full bg-blue-100 dark:bg-blue-900 flex items-center justify-center");
                    builder.OpenElement(33, "span");
                    builder.AddAttribute(34, "class", "text-sm font-bold text-blue-800 dark:text-blue-200");
                    // Shows the stored FilterPriority value and not the row's position: goals with
                    // priorities 2 and 7 show badges 2 and 7.
                    builder.AddContent(35, goal.FilterPriority);
                    builder.CloseElement();
                    builder.CloseElement();

                    // Filter info
                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "flex-1");
                    builder.OpenElement(39, "span");
                    builder.AddAttribute(40, "class", "font-medium text-gray-900 dark:text-white");
                    builder.AddContent(41, goal.FilterName);
                    builder.CloseElement();
                    builder.OpenElement(43, "span");
                    builder.AddAttribute(44, "class", "text-sm text-gray-500 dark:text-gray-400 ml-2");
                    builder.AddMarkupContent(45, " (");
                    // Renders text such as "(120 min, 300 s)", with goal time in minutes and
                    // exposure in seconds.
                    builder.AddContent(46, goal.GoalTimeMinutes);
                    builder.AddContent(47, " min, ");
                    builder.AddContent(48, goal.ExposureTimeSeconds);
                    builder.AddMarkupContent(49, " s) ");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "text-sm text-gray-500 dark:text-gray-400 italic");
                builder.AddContent(52, (string)localizer["NoFiltersConfigured"]);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private bool IsFirst(ImagingGoalDto goal)
        {
            // Sorts the whole list on every call, so a render of n goals sorts it 2n + 1 times.
            // When priorities tie, the earliest listed goal counts as first. It is only reached
            // from the non-empty branch, so First() has an element.
            return ImagingGoals.OrderBy(g => g.FilterPriority).First() == goal;
        }

        private bool IsLast(ImagingGoalDto goal)
        {
            // Same as IsFirst from the other end: when priorities tie, the latest listed goal
            // counts as last.
            return ImagingGoals.OrderBy(g => g.FilterPriority).Last() == goal;
        }

        private async Task MoveUp(ImagingGoalDto goal)
        {
            await Task.CompletedTask;
        }

        private async Task MoveDown(ImagingGoalDto goal)
        {
            await Task.CompletedTask;
        }

        protected override void OnParametersSet()
        {
        }
    }
}
