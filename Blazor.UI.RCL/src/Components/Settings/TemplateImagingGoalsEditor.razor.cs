/*
 * Edits an imaging-goal list in place, where each goal copies its filter, exposure time and
 * priority from a chosen exposure template. Adding, removing or retargeting a goal changes the
 * shared `Goals` list directly, then raises `GoalsChanged` with that same list instance so the
 * parent can react.
 */
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Inputs;

namespace Blazor.UI.RCL.Components.Settings;

public partial class TemplateImagingGoalsEditor : ApplicationComponentBase
{
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;
    /// <summary>
    /// Mutated in place, so the parent's list reference sees every add and remove.
    /// </summary>
    [Parameter, EditorRequired] public List<CreateImagingGoalTemplateItemDto> Goals { get; set; } = [];
    [Parameter] public List<ExposureTemplateDto> AvailableTemplates { get; set; } = [];
    [Parameter] public bool ShowHeader { get; set; } = true;
    [Parameter] public EventCallback<List<CreateImagingGoalTemplateItemDto>> GoalsChanged { get; set; }

    private void AddNewGoal()
    {
        // Find first template not already used as a goal
        var usedTemplateIds = Goals.Select(g => g.ExposureTemplateId).ToHashSet();
        // Prefers the first template not already used by a goal, in `AvailableTemplates` order.
        var templateToUse = AvailableTemplates.FirstOrDefault(t => !usedTemplateIds.Contains(t.Id));
        
        // If all templates used, allow duplicate selection (user can change)
        if (templateToUse is null && AvailableTemplates.Any())
            templateToUse = AvailableTemplates.First();
        
        if (templateToUse is null)
            return; // No templates available
        
        // Fallback priority sits above the current maximum, for example goals at 10 and 30 give
        // 40, and an empty list gives 10. It is used only when the template's default priority is
        // not positive.
        var maxPriority = Goals.Any() ? Goals.Max(g => g.FilterPriority) + 10 : 10;
        
        Goals.Add(new CreateImagingGoalTemplateItemDto
        {
            ExposureTemplateId = templateToUse.Id,
            Filter = templateToUse.Filter,
            FilterPriority = templateToUse.DefaultFilterPriority > 0 ? templateToUse.DefaultFilterPriority : maxPriority,
            GoalExposureCount = 24,
            ExposureTimeSeconds = templateToUse.ExposureTimeSeconds,
            IsEnabled = true
        });
        
        // Not awaited, so an exception from the callback is not observed here.
        _ = GoalsChanged.InvokeAsync(Goals);
    }

    private void RemoveGoal(CreateImagingGoalTemplateItemDto goal)
    {
        Goals.Remove(goal);
        _ = GoalsChanged.InvokeAsync(Goals);
    }

    private async Task OnTemplateChanged(CreateImagingGoalTemplateItemDto goal, Guid templateId)
    {
        // The id is stored even when no matching template exists, leaving filter, exposure and
        // priority at their old values.
        goal.ExposureTemplateId = templateId;
        var template = AvailableTemplates.FirstOrDefault(t => t.Id == templateId);
        if (template is not null)
        {
            goal.Filter = template.Filter;
            goal.ExposureTimeSeconds = template.ExposureTimeSeconds;
            goal.FilterPriority = template.DefaultFilterPriority > 0 ? template.DefaultFilterPriority : goal.FilterPriority;
        }
        await GoalsChanged.InvokeAsync(Goals);
    }

    private async Task OnGoalChanged()
    {
        await GoalsChanged.InvokeAsync(Goals);
    }
}
