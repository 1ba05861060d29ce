/*
 * Edits, in place, a list of imaging goals owned by the parent component: adding, removing and
 * template or count changes all mutate the `Goals` list, then raise `GoalsChanged` with that same
 * list instance. Completion edits on base goals raise `BaseGoalsChanged` with `BaseGoals` instead.
 * Custom goals and base goals are paired by normalized filter identity plus exposure seconds, so
 * the UI can flag overrides from either side. The nested `EditableImagingGoal` derives filter,
 * priority, exposure length and hour totals from its attached template, with fixed fallbacks when
 * none is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class ImagingGoalsEditor : ApplicationComponentBase
{
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; }

    [Parameter, EditorRequired]
    public List<EditableImagingGoal> Goals { get; set; } = new();

    [Parameter]
    public List<EditableImagingGoal> BaseGoals { get; set; } = new();

    [Parameter]
    public List<ExposureTemplateDto> AvailableTemplates { get; set; } = new();

    [Parameter]
    public string Title { get; set; } = "Imaging Goals";

    [Parameter]
    public string EmptyMessage { get; set; } = "No imaging goals defined";

    [Parameter]
    public string AddButtonText { get; set; } = "";

    [Parameter]
    public string MinHeight { get; set; } = "min-h-[400px]";

    [Parameter]
    public EventCallback<List<EditableImagingGoal>> GoalsChanged { get; set; }

    [Parameter]
    public EventCallback<List<EditableImagingGoal>> BaseGoalsChanged { get; set; }

    [Parameter]
    public bool AddButtonDisabled { get; set; }

    [Parameter]
    public bool AllowBaseGoalCompletionEdit { get; set; } = true;

    [Parameter]
    public int TargetRepeatCount { get; set; } = 1;

    [Parameter]
    public bool ShowBaseGoals { get; set; }

    [Parameter]
    public bool HideCompletionTracking { get; set; }

    // When true, this editor edits user-defined custom goals (they override matching base goals).
    [Parameter]
    public bool IsCustomGoalEditor { get; set; }

    private void AddNewGoal()
    {
        // Template choice prefers one that no current goal uses yet. If every template is taken,
        // it reuses the first one. If `AvailableTemplates` is empty, no goal is added.
        var usedTemplateIds = Goals.Select(g => g.ExposureTemplateId).ToHashSet();
        var template = AvailableTemplates.FirstOrDefault(t => !usedTemplateIds.Contains(t.Id));

        if (template == null && AvailableTemplates.Any())
        {
            template = AvailableTemplates.First();
        }

        if (template == null)
        {
            return;
        }

        // New goals carry `Guid.Empty` with `IsNew` set, start at 24 exposures with none
        // completed, take their repeat count from `TargetRepeatCount`, and are marked custom only
        // in custom-goal editor mode.
        Goals.Add(new EditableImagingGoal
        {
            Id = Guid.Empty,
            ExposureTemplateId = template.Id,
            ExposureTemplate = template,
            GoalExposureCount = 24,
            CompletedExposures = 0,
            RepeatCount = TargetRepeatCount,
            IsNew = true,
            IsCustomGoal = IsCustomGoalEditor
        });

        GoalsChanged.InvokeAsync(Goals);
    }

    private void RemoveGoal(EditableImagingGoal goal)
    {
        Goals.Remove(goal);
        // The callback receives the same mutated list rather than a copy, so the parent sees the
        // removal through its own reference too.
        GoalsChanged.InvokeAsync(Goals);
    }

    private async Task OnTemplateChanged(EditableImagingGoal goal, Guid templateId)
    {
        goal.ExposureTemplateId = templateId;
        // When no template has this id, `ExposureTemplate` becomes null, and the derived
        // properties fall back to Luminance, 300 seconds and priority 50.
        goal.ExposureTemplate = AvailableTemplates.FirstOrDefault(t => t.Id == templateId);
        await GoalsChanged.InvokeAsync(Goals);
    }

    private async Task OnGoalChanged()
    {
        await GoalsChanged.InvokeAsync(Goals);
    }

    private async Task OnBaseGoalCompletionChanged()
    {
        await BaseGoalsChanged.InvokeAsync(BaseGoals);
    }

    private async Task OnCompletedExposuresChanged()
    {
        await GoalsChanged.InvokeAsync(Goals);
    }

    /// <summary>
    /// Checks if a custom goal overrides a base goal (same filter and exposure time).
    /// </summary>
    private bool OverridesBaseGoal(EditableImagingGoal customGoal)
    {
        // A goal not marked custom, or an empty or null base list, never counts as an override.
        if (!customGoal.IsCustomGoal || BaseGoals == null || !BaseGoals.Any())
        {
            return false;
        }

        // Both the filter identity and the exposure seconds must be equal. For example, a custom
        // filter name " ha " at 300 s and a base name "Ha" at 300 s both normalize to "HA" and
        // match.
        return BaseGoals.Any(baseGoal =>
            baseGoal.EffectiveFilterIdentity == customGoal.EffectiveFilterIdentity &&
            baseGoal.ExposureTimeSeconds == customGoal.ExposureTimeSeconds);
    }

    /// <summary>
    /// Checks if this base goal has been overridden by a custom goal.
    /// </summary>
    private bool BaseGoalIsOverridden(EditableImagingGoal baseGoal)
    {
        // Mirrors `OverridesBaseGoal` from the base side: only goals flagged custom in `Goals` can
        // hide a base goal.
        if (baseGoal.IsCustomGoal || Goals == null || !Goals.Any())
        {
            return false;
        }

        return Goals.Any(customGoal =>
            customGoal.IsCustomGoal &&
            customGoal.EffectiveFilterIdentity == baseGoal.EffectiveFilterIdentity &&
            customGoal.ExposureTimeSeconds == baseGoal.ExposureTimeSeconds);
    }

    /// <summary>
    /// Editable imaging goal model for form binding.
    /// </summary>
    public class EditableImagingGoal
    {
        public Guid Id { get; set; }
        public Guid ExposureTemplateId { get; set; }
        public ExposureTemplateDto ExposureTemplate { get; set; }
        public int GoalExposureCount { get; set; }
        public int CompletedExposures { get; set; }
        public int RepeatCount { get; set; } = 1;
        public bool IsEnabled { get; set; } = true;
        public bool IsNew { get; set; }
        public bool IsCustomGoal { get; set; }

        /// <summary>
        /// Without a template, the filter is reported as Luminance.
        /// </summary>
        public Shared.Model.DTO.Settings.ECameraFilter Filter => ExposureTemplate?.Filter ?? Shared.Model.DTO.Settings.ECameraFilter.Luminance;
        /// <summary>
        /// A non-blank template filter name wins. Otherwise the enum name is used, so two templates
        /// can share an enum value yet differ in identity.
        /// </summary>
        public string FilterLabel => string.IsNullOrWhiteSpace(ExposureTemplate?.FilterName) ? Filter.ToString() : ExposureTemplate!.FilterName!;
        public string EffectiveFilterIdentity => (FilterLabel ?? Filter.ToString()).Trim().ToUpperInvariant();
        public int FilterPriority => ExposureTemplate?.DefaultFilterPriority ?? 50;
        public int ExposureTimeSeconds => ExposureTemplate?.ExposureTimeSeconds ?? 300;

        /// <summary>
        /// Goal hours include `RepeatCount`, but completed hours do not. For example, 24 × 300 s ×
        /// 2 repeats / 3600 = 4 h of goal, while 12 completed × 300 s / 3600 = 1 h, which is 25%.
        /// </summary>
        public double GoalTimeHours => GoalExposureCount * ExposureTimeSeconds * RepeatCount / 3600.0;
        public double CompletedTimeHours => CompletedExposures * ExposureTimeSeconds / 3600.0;
        /// <summary>
        /// A zero-hour goal reports 0% instead of dividing by zero.
        /// </summary>
        public double CompletionPercentage => GoalTimeHours > 0 ? (CompletedTimeHours / GoalTimeHours) * 100 : 0;
    }
}
