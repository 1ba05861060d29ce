/*
 * Renders an editor for a list of per-panel imaging goals by building the render tree by hand.
 * Each goal is drawn as a card with a filter badge, its minutes, and a progress bar, and unless
 * ReadOnly is set it also gets minute editors and a delete button. Edits convert minutes into
 * exposure counts using the exposure length in seconds, change the goal objects in place, and then
 * report the same list through GoalsChanged. An add dialog, driven by three private fields, picks
 * a template and a goal time, and then either creates a goal or retimes the one already tied to
 * that template.
 */
using System.Linq.Expressions;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Draws all of its markup in BuildRenderTree and keeps only the add dialog's state between
/// renders; the goal data itself lives in the parent's list.
/// </summary>
public class PanelImagingGoalsEditor : ApplicationComponentBase
{
    /// <summary>
    /// Supplies every visible label through resource keys such as "GoalTime" and "Complete"; the
    /// unit suffixes "(min)" and "(minutes)" are fixed strings.
    /// </summary>
    [Inject]
    private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = null!;

    /// <summary>
    /// Null and empty are treated alike and show the empty-state prompt. AddGoal, RemoveGoal and
    /// the two update handlers change this list and its items directly, then hand the same instance
    /// to GoalsChanged.
    /// </summary>
    [Parameter]
    public List<PanelImagingGoalDto>? Goals { get; set; }

    [Parameter]
    public EventCallback<List<PanelImagingGoalDto>> GoalsChanged { get; set; }

    /// <summary>
    /// Feeds the dialog's template selector and is searched by AddGoal; an empty list leaves the
    /// dialog with Guid.Empty selected, so Add does nothing.
    /// </summary>
    [Parameter]
    public List<ExposureTemplateDto> AvailableTemplates { get; set; } = new();

    /// <summary>
    /// Hides the delete buttons, the minute editors and both add buttons, while the badges, times
    /// and progress bars stay visible.
    /// </summary>
    [Parameter]
    public bool ReadOnly { get; set; }

    /// <summary>
    /// Controls whether the modal is drawn at the end of BuildRenderTree; it is set only by
    /// ShowAddGoalDialog and HideAddGoalDialog.
    /// </summary>
    private bool showAddDialog;
    /// <summary>
    /// Bound to the selector in the dialog; AddGoal reads it to find both the template and any
    /// existing goal for that template.
    /// </summary>
    private Guid selectedTemplateId = Guid.Empty;
    /// <summary>
    /// Reset to 180 on every opening of the dialog, so a value typed earlier and then cancelled
    /// does not carry over.
    /// </summary>
    private double newGoalTime = 180; // minutes

    /// <summary>
    /// Sequence numbers are literal constants, so each source position always emits the same
    /// number, and Blazor's diffing depends on that. Inside the foreach every card reuses the same
    /// numbers with no key set, so cards are matched by position; removing one goal shifts the
    /// later cards onto the earlier slots.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "panel-goals-editor");

        // Picks between the card list with a trailing add button and the empty-state block, whose
        // add button has a different label and style.
        if (Goals != null && Goals.Any())
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "goals-list space-y-3");

            foreach (var goal in Goals)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "goal-item p-3 border rounded bg-gray-50 dark:bg-gray-800");

                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "flex items-center justify-between mb-2");

                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "flex items-center gap-2");
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "filter-badge px-2 py-1 rounded text-sm font-semibold");
                // The badge color comes from GetFilterColor, so any filter value without a case
                // there shows the gray fallback.
                builder.AddAttribute(12, "style", $"background-color: {GetFilterColor(goal.Filter)}; color: white;");
                builder.AddContent(13, goal.FilterName);
                builder.CloseElement();
                if (!ReadOnly)
                {
                    builder.OpenComponent<SfButton>(14);
                    builder.AddComponentParameter(15, "CssClass", "e-small e-danger e-icon-btn");
                    // The lambda captures this iteration's goal, because a foreach variable is
                    // fresh on each pass, so each delete button removes its own card's goal.
                    builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveGoal(goal)));
                    builder.AddComponentParameter(17, "IconCss", "e-icons e-delete");
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "text-sm text-gray-600 dark:text-gray-400");
                // Chooses between two formats: with any completed time, for example 40 and 120, it
                // shows "40m / 120m" in green; with none it shows just "120m". F0 rounds to whole
                // minutes.
                if (goal.CompletedTimeMinutes > 0)
                {
                    builder.OpenElement(21, "span");
                    builder.AddAttribute(22, "class", "text-green-600 dark:text-green-400 font-semibold");
                    builder.AddContent(23, goal.CompletedTimeMinutes.ToString("F0"));
                    builder.AddContent(24, "m / ");
                    builder.AddContent(25, goal.GoalTimeMinutes.ToString("F0"));
                    builder.AddContent(26, "m");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(27, "span");
                    builder.AddContent(28, goal.GoalTimeMinutes.ToString("F0"));
                    builder.AddContent(29, "m");
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();

                // The editors only display the DTO's minute values, through Value with no
                // ValueChanged; every change goes through the handlers below, which store an
                // exposure count rather than minutes.
                if (!ReadOnly)
                {
                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "grid grid-cols-2 gap-2");

                    builder.OpenElement(32, "div");
                    builder.OpenElement(33, "label");
                    builder.AddAttribute(34, "class", "text-xs text-gray-600 dark:text-gray-400");
                    builder.AddContent(35, localizer["GoalTime"].Value);
                    builder.AddContent(36, " (min)");
                    builder.CloseElement();
                    builder.OpenComponent<SfNumericTextBox<double>>(38);
                    builder.AddComponentParameter(39, "Value", goal.GoalTimeMinutes);
                    builder.AddComponentParameter(40, "Min", 0d);
                    builder.AddComponentParameter(41, "Max", 10000d);
                    builder.AddComponentParameter(42, "Step", 30d);
                    builder.AddComponentParameter(43, "CssClass", "e-small");
                    // Syncfusion reports changes through a NumericTextBoxEvents child placed in
                    // ChildContent, so ValueChange is wired there to UpdateGoalTime for this
                    // card's goal.
                    builder.AddAttribute(44, "ChildContent", (RenderFragment)(eventsBuilder =>
                    {
                        eventsBuilder.OpenComponent<NumericTextBoxEvents<double>>(45);
                        eventsBuilder.AddComponentParameter(46, "ValueChange",
                            EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.ChangeEventArgs<double>>(this, args => UpdateGoalTime(goal, args.Value)));
                        eventsBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.OpenElement(48, "div");
                    builder.OpenElement(49, "label");
                    builder.AddAttribute(50, "class", "text-xs text-gray-600 dark:text-gray-400");
                    builder.AddContent(51, localizer["Completed"].Value);
                    builder.AddContent(52, " (min)");
                    builder.CloseElement();
                    // Mirrors the goal-time editor, but steps by 10 and routes changes to
                    // UpdateCompletedTime, which rounds down rather than up.
                    builder.OpenComponent<SfNumericTextBox<double>>(54);
                    builder.AddComponentParameter(55, "Value", goal.CompletedTimeMinutes);
                    builder.AddComponentParameter(56, "Min", 0d);
                    builder.AddComponentParameter(57, "Max", 10000d);
                    builder.AddComponentParameter(58, "Step", 10d);
                    builder.AddComponentParameter(59, "CssClass", "e-small");
                    builder.AddAttribute(60, "ChildContent", (RenderFragment)(eventsBuilder =>
                    {
                        eventsBuilder.OpenComponent<NumericTextBoxEvents<double>>(61);
                        eventsBuilder.AddComponentParameter(62, "ValueChange",
                            EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.ChangeEventArgs<double>>(this, args => UpdateCompletedTime(goal, args.Value)));
                        eventsBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "mt-2");
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "w-full bg-gray-200 dark:bg-gray-700 rounded-full h-2");
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "bg-green-500 h-2 rounded-full transition-all");
                // GetProgressPercentage caps the value at 100, so the bar never overflows its
                // track even when more exposures are done than planned.
                builder.AddAttribute(69, "style", $"width: {GetProgressPercentage(goal).ToString()}%");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "text-xs text-gray-500 dark:text-gray-400 mt-1 text-right");
                // Uses the same capped percentage as the bar, rounded by F0; for example, 14 done
                // of 26 gives 53.8, shown as "54% Complete".
                builder.AddContent(73, GetProgressPercentage(goal).ToString("F0"));
                builder.AddContent(74, "% ");
                builder.AddContent(75, localizer["Complete"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();

            // Drawn after the list has closed, so the add button sits below all cards instead of
            // inside the last one.
            if (!ReadOnly)
            {
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "mt-3");
                builder.OpenComponent<SfButton>(78);
                builder.AddComponentParameter(79, "CssClass", "e-small e-outline");
                builder.AddComponentParameter(80, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddGoalDialog));
                builder.AddAttribute(81, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.AddMarkupContent(82, "<i class=\"e-icons e-plus\"></i> ");
                    contentBuilder.AddContent(83, localizer["AddFilter"].Value);
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        else
        {
            // Shown for a null or empty Goals list; in ReadOnly mode only the message remains.
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "text-center py-4 text-gray-500 dark:text-gray-400");
            builder.OpenElement(86, "p");
            builder.AddContent(87, localizer["NoImagingGoals"].Value);
            builder.CloseElement();
            if (!ReadOnly)
            {
                builder.OpenComponent<SfButton>(88);
                builder.AddComponentParameter(89, "CssClass", "e-small e-primary mt-2");
                builder.AddComponentParameter(90, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddGoalDialog));
                builder.AddAttribute(91, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.AddMarkupContent(92, "<i class=\"e-icons e-plus\"></i> ");
                    contentBuilder.AddContent(93, localizer["AddFirstGoal"].Value);
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        builder.CloseElement();

        // The modal is emitted after the root div has closed, so it is a sibling of the editor
        // rather than nested in it.
        if (showAddDialog)
        {
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "modal-overlay");
            // Clicking the dimmed overlay closes the dialog and discards the current choice.
            builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideAddGoalDialog));

            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "modal-content");
            // Stops clicks inside the dialog from bubbling up to the overlay's handler; without
            // this, any click in the form would close it.
            builder.AddEventStopPropagationAttribute(99, "onclick", true);

            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "modal-header");
            builder.OpenElement(102, "h3");
            builder.AddContent(103, localizer["AddImagingGoal"].Value);
            builder.CloseElement();
            builder.OpenElement(105, "button");
            builder.AddAttribute(106, "class", "close-btn");
            builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideAddGoalDialog));
            builder.AddContent(108, "×");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "modal-body");
            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "space-y-3");

            builder.OpenElement(114, "div");
            builder.OpenElement(115, "label");
            builder.AddContent(116, localizer["ExposureTemplates"].Value);
            builder.CloseElement();
            builder.OpenComponent<ExposureTemplateSelector>(118);
            builder.AddComponentParameter(119, "Templates", AvailableTemplates);
            builder.AddComponentParameter(120, "Value", selectedTemplateId);
            // Only stores the chosen id; nothing is reported to the parent until Add is pressed.
            builder.AddComponentParameter(121, "ValueChanged", EventCallback.Factory.Create<Guid>(this, id => selectedTemplateId = id));
            builder.AddComponentParameter(122, "ShowDetailsButton", true);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(124, "div");
            builder.OpenElement(125, "label");
            builder.AddContent(126, localizer["GoalTime"].Value);
            builder.AddContent(127, " (minutes)");
            builder.CloseElement();
            builder.OpenComponent<SfNumericTextBox<double>>(129);
            builder.AddComponentParameter(130, "Min", 0d);
            builder.AddComponentParameter(131, "Max", 10000d);
            builder.AddComponentParameter(132, "Step", 30d);
            builder.AddComponentParameter(133, "Value", newGoalTime);
            builder.AddComponentParameter(134, "ValueChanged", EventCallback.Factory.Create<double>(this, value => newGoalTime = value));
            // ValueChanged together with ValueExpression is the same pairing that @bind-Value
            // produces, keeping newGoalTime in sync while the dialog is open.
            builder.AddComponentParameter(135, "ValueExpression", (Expression<Func<double>>)(() => newGoalTime));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "modal-footer");
            builder.OpenComponent<SfButton>(139);
            builder.AddComponentParameter(140, "CssClass", "e-secondary");
            builder.AddComponentParameter(141, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HideAddGoalDialog));
            builder.AddAttribute(142, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.AddContent(143, localizer["Cancel"].Value);
            }));
            builder.CloseComponent();
            builder.OpenComponent<SfButton>(145);
            builder.AddComponentParameter(146, "CssClass", "e-primary");
            // Add runs AddGoal, which closes the dialog only when the selected template is found.
            builder.AddComponentParameter(147, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddGoal));
            builder.AddAttribute(148, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.AddContent(149, localizer["Add"].Value);
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Opens the dialog with the first available template preselected, or Guid.Empty when there are
    /// none, and a 180-minute goal.
    /// </summary>
    private void ShowAddGoalDialog()
    {
        showAddDialog = true;
        selectedTemplateId = AvailableTemplates.FirstOrDefault()?.Id ?? Guid.Empty;
        newGoalTime = 180;
    }

    private void HideAddGoalDialog()
    {
        showAddDialog = false;
    }

    /// <summary>
    /// Turns the dialog's minutes into a whole exposure count by rounding up, so the goal is never
    /// short. For 180 minutes with 300-second exposures, 10800/300 gives 36; with 420-second
    /// exposures, 25.7 becomes 26. A template with zero seconds gives 0. A second add for the same
    /// template only recomputes the existing goal's count, keeping its completed exposures and
    /// adding no duplicate.
    /// </summary>
    private async Task AddGoal()
    {
        // Runs before the template check, so a null Goals is replaced by an empty list even when
        // the add then stops early.
        if (Goals == null)
        {
            Goals = new List<PanelImagingGoalDto>();
        }

        var selectedTemplate = AvailableTemplates.FirstOrDefault(t => t.Id == selectedTemplateId);
        // An unmatched id, such as Guid.Empty when there are no templates, returns quietly with
        // the dialog still open and no callback raised.
        if (selectedTemplate == null)
        {
            return;
        }

        // Check if goal for this template already exists
        var existingGoal = Goals.FirstOrDefault(g => g.ExposureTemplateId == selectedTemplateId);
        if (existingGoal != null)
        {
            // Update existing goal
            existingGoal.GoalExposureCount = selectedTemplate.ExposureTimeSeconds > 0
                ? (int)Math.Ceiling(newGoalTime * 60 / selectedTemplate.ExposureTimeSeconds)
                : 0;
        }
        else
        {
            // Create new goal
            var newGoal = new PanelImagingGoalDto
            {
                ExposureTemplateId = selectedTemplateId,
                ExposureTemplate = selectedTemplate,
                GoalExposureCount = selectedTemplate.ExposureTimeSeconds > 0
                    ? (int)Math.Ceiling(newGoalTime * 60 / selectedTemplate.ExposureTimeSeconds)
                    : 0,
                CompletedExposures = 0
            };
            Goals.Add(newGoal);
        }

        // The parent is notified before the dialog is hidden; the dialog flag changes only after
        // the callback has finished.
        await GoalsChanged.InvokeAsync(Goals);
        HideAddGoalDialog();
    }

    /// <summary>
    /// Removes by reference, so only the exact goal object from this card goes. When Goals is null,
    /// the callback still fires with null.
    /// </summary>
    private async Task RemoveGoal(PanelImagingGoalDto goal)
    {
        Goals?.Remove(goal);
        await GoalsChanged.InvokeAsync(Goals);
    }

    /// <summary>
    /// Rounds up, like AddGoal, using the exposure seconds on the goal: 100 minutes at 420 seconds
    /// gives 14.3, stored as 15. Zero seconds stores 0.
    /// </summary>
    private async Task UpdateGoalTime(PanelImagingGoalDto goal, double newValue)
    {
        goal.GoalExposureCount = goal.ExposureTimeSeconds > 0
            ? (int)Math.Ceiling(newValue * 60 / goal.ExposureTimeSeconds)
            : 0;
        await GoalsChanged.InvokeAsync(Goals);
    }

    /// <summary>
    /// Rounds down, so only full exposures count as done: 100 minutes at 420 seconds gives 14.3,
    /// stored as 14. Zero seconds stores 0.
    /// </summary>
    private async Task UpdateCompletedTime(PanelImagingGoalDto goal, double newValue)
    {
        goal.CompletedExposures = goal.ExposureTimeSeconds > 0
            ? (int)Math.Floor(newValue * 60 / goal.ExposureTimeSeconds)
            : 0;
        await GoalsChanged.InvokeAsync(Goals);
    }

    /// <summary>
    /// Works from exposure counts rather than minutes. It returns 0 when there is no positive goal,
    /// which avoids dividing by zero, and caps at 100 when completed exposures exceed the goal.
    /// </summary>
    private double GetProgressPercentage(PanelImagingGoalDto goal)
    {
        if (goal.GoalExposureCount <= 0) return 0;
        return Math.Min(100, ((double)goal.CompletedExposures / goal.GoalExposureCount) * 100);
    }

    /// <summary>
    /// Maps the listed filters to fixed badge colors; any other value falls through to a neutral
    /// gray.
    /// </summary>
    private string GetFilterColor(ECameraFilter filter)
    {
        return filter switch
        {
            ECameraFilter.Luminance => "#808080",
            ECameraFilter.Red => "#ff0000",
            ECameraFilter.Green => "#00ff00",
            ECameraFilter.Blue => "#0000ff",
            ECameraFilter._7_nm_Ha => "#ff6b6b",
            ECameraFilter._8_nm_OIII => "#6bffff",
            ECameraFilter._8_nm_SII => "#ffff6b",
            _ => "#666666"
        };
    }
}
