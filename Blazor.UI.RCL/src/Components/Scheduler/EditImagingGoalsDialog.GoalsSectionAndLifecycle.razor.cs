/*
 * Renders the goals section of the imaging-goals dialog as a hand-built render tree and loads
 * exposure templates when the component initializes. BuildGoalsSection writes a statistics line,
 * with a base/custom hour breakdown for mosaics that use custom panel goals, then Cancel and Save
 * buttons. The button labels come from BuildCancelContent and BuildSaveContent, and the Save label
 * changes while _isSaving is set. OnInitializedAsync detects the platform, then fills
 * _availableTemplates, leaving it as an empty list when there is no equipment, the service returns
 * null or loading throws.
 */
using System.Linq;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Shared.Model.Enums;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Modal dialog for editing imaging goals.
/// </summary>
public partial class EditImagingGoalsDialog : ApplicationComponentBase
{
    /// <summary>
    /// Pairs a mosaic panel ordering value with the text shown for it.
    /// </summary>
    public class OrderingMethodItem
    {
        public MosaicPanelOrderingMethod Value { get; set; }
        public string Text { get; set; } = string.Empty;
    }

    #region Rendering

    private void BuildGoalsSection(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals, as Blazor's diffing needs, and skip 543 and
        // 550–554, which the label fragments use.
        builder.OpenElement(502, "div");
        builder.AddAttribute(503, "class", "flex w-full flex-col gap-3");

        // Statistics Section - totals across all panels (incl. custom panel goals)
        builder.OpenElement(504, "div");
        builder.AddAttribute(505, "class", "w-full text-sm text-gray-600 dark:text-gray-400");
        // Statistics show only when there is at least one base goal, or when custom panel goals
        // are on and some panel has them. Otherwise the div renders empty.
        if (_editableGoals.Any() || (_useCustomPanelGoals && _panelCustomGoalsDict.Any()))
        {
            builder.OpenElement(506, "span");
            builder.AddContent(507, (string)localizer["Total"]);
            builder.AddContent(508, ": ");
            // "F1" formats to one decimal place in the current culture, e.g. 12.345 becomes 12.3.
            builder.AddContent(509, TotalGoalHours.ToString("F1"));
            builder.AddContent(510, " ");
            builder.AddContent(511, (string)localizer["hours"]);
            builder.CloseElement();

            // Per-panel breakdown when custom mosaic goals are active
            if (_useCustomPanelGoals && _isMosaic && _panelCustomGoalsDict.Any())
            {
                // A panel number with no matching panel counts as included, as does any number
                // when the target or its Panels list is null. Only a panel that is found and
                // disabled is excluded.
                bool IsPanelIncluded(int panelNumber)
                {
                    var panel = _target?.Panels?.FirstOrDefault(p => p.PanelNumber == panelNumber);
                    return panel == null || panel.IsEnabled;
                }

                // Counts enabled panels. If the target or Panels is null, it falls back to the
                // grid size, e.g. 3 × 2 = 6.
                var panelCount = _target?.Panels?.Count(p => p.IsEnabled) ?? (_mosaicPanelsX * _mosaicPanelsY);

                // Each enabled base goal is counted once per panel that does not override its
                // template. Example: a 2.0 h goal, 6 panels, and 2 included panels holding a
                // custom goal with the same template id gives 2.0 × (6 − 2) = 8.0 h. An override
                // counts even if that custom goal is disabled.
                var baseHours = _editableGoals
                    .Where(g => g.IsEnabled)
                    .Sum(baseGoal => baseGoal.GoalTimeHours * (panelCount - _panelCustomGoalsDict.Count(kvp =>
                        IsPanelIncluded(kvp.Key) &&
                        kvp.Value.Any(cg => cg.ExposureTemplateId == baseGoal.ExposureTemplateId))));

                // Adds only enabled custom goals, and only for included panels.
                var customHours = _panelCustomGoalsDict
                    .Where(kvp => IsPanelIncluded(kvp.Key))
                    .Sum(kvp => kvp.Value.Where(g => g.IsEnabled).Sum(g => g.GoalTimeHours));

                builder.OpenElement(512, "span");
                builder.AddAttribute(513, "class", "text-xs text-gray-500 dark:text-gray-500 ml-1");
                builder.AddMarkupContent(514, " (");
                builder.AddContent(515, baseHours.ToString("F1"));
                builder.AddContent(516, "h base + ");
                builder.AddContent(517, customHours.ToString("F1"));
                builder.AddMarkupContent(518, "h custom) ");
                builder.CloseElement();
            }

            builder.OpenElement(519, "span");
            builder.AddAttribute(520, "class", "text-gray-600 dark:text-gray-400 ml-4");
            builder.AddContent(521, (string)localizer["Completed"]);
            builder.AddContent(522, ": ");
            builder.AddContent(523, TotalCompletedHours.ToString("F1"));
            builder.AddContent(524, " ");
            builder.AddContent(525, (string)localizer["hours"]);
            builder.CloseElement();
            builder.AddMarkupContent(526, " ");
            builder.OpenElement(527, "span");
            builder.AddAttribute(528, "class", "text-gray-600 dark:text-gray-400 ml-4");
            builder.AddContent(529, (string)localizer["OverallProgress"]);
            builder.AddContent(530, ":");
            builder.CloseElement();
            builder.AddMarkupContent(531, " ");
            builder.OpenElement(532, "span");
            builder.AddAttribute(533, "class", "font-medium ml-2");
            builder.AddContent(534, CurrentOverallProgress.ToString("F1"));
            builder.AddContent(535, "%");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(536, " ");

        // Action Buttons
        builder.OpenElement(537, "div");
        builder.AddAttribute(538, "class", "flex w-full justify-end gap-2");

        builder.OpenComponent<SfButton>(539);
        builder.AddComponentParameter(540, "CssClass", "am-action-btn");
        // Creating the callback with this as receiver makes the component re-render after Cancel
        // runs.
        builder.AddComponentParameter(541, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(542, "ChildContent", (RenderFragment)BuildCancelContent);
        builder.CloseComponent();
        builder.AddMarkupContent(544, " ");

        builder.OpenComponent<SfButton>(545);
        builder.AddComponentParameter(546, "CssClass", "am-action-btn am-action-btn--primary");
        builder.AddComponentParameter(547, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveChanges));
        // Disabling the button during a save stops a second click from starting another
        // SaveChanges.
        builder.AddComponentParameter(548, "Disabled", _isSaving);
        builder.AddAttribute(549, "ChildContent", (RenderFragment)BuildSaveContent);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildCancelContent(RenderTreeBuilder builder)
    {
        builder.AddContent(543, (string)localizer["Cancel"]);
    }

    private void BuildSaveContent(RenderTreeBuilder builder)
    {
        // While saving, only the "Saving..." label is rendered; the early return keeps the normal
        // label out.
        if (_isSaving)
        {
            builder.OpenElement(550, "span");
            builder.AddContent(551, (string)localizer["Saving"]);
            builder.AddContent(552, "...");
            builder.CloseElement();
            return;
        }

        builder.OpenElement(553, "span");
        builder.AddContent(554, (string)localizer["SaveChanges"]);
        builder.CloseElement();
    }

    #endregion Rendering

    #region Lifecycle

    protected override async Task OnInitializedAsync()
    {
        // This call sits outside the try, so a failure here is not caught below and ends
        // initialization with an exception.
        _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
        try
        {
            // Exposure templates are scoped to the target's equipment; none without equipment.
            if (_target?.EquipmentId != null && _target.EquipmentId != Guid.Empty)
            {
                _availableTemplates = await ExposureTemplateService.GetTemplatesAsync(
                    _target.ObservatoryId,
                    _target.EquipmentId);
                // A null result from the service becomes an empty list.
                _availableTemplates ??= [];
            }
            else
            {
                _availableTemplates = [];
            }
        }
        catch (Exception ex)
        {
            // The error is logged and the dialog carries on with no templates.
            Logger.LogError(ex, "Error loading exposure templates");
            _availableTemplates = [];
        }
    }
    #endregion Lifecycle
}
