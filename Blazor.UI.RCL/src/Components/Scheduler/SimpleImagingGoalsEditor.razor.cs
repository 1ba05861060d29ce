/*
 * Edits the caller's list of imaging goals in place and sends that same list instance back through
 * GoalsChanged after each change. A new goal prefers an exposure template that no goal uses yet,
 * and falls back to the first template.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class SimpleImagingGoalsEditor : ApplicationComponentBase
{
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    [Parameter]
    [EditorRequired]
    public List<CreateImagingGoalDto> Goals { get; set; } = [];

    [Parameter]
    public List<ExposureTemplateDto> AvailableTemplates { get; set; } = [];

    [Parameter]
    public EventCallback<List<CreateImagingGoalDto>> GoalsChanged { get; set; }

    [Parameter]
    public bool ShowHeader { get; set; } = true;

    [Parameter]
    public RenderFragment? HeaderActions { get; set; }

    private void AddNewGoal()
    {
        var usedTemplateIds = Goals.Select(g => g.ExposureTemplateId).ToHashSet();
        // Example: with templates A, B and C and goals already on A and C, this picks B. If every
        // template is in use it picks A below.
        var unusedTemplate = AvailableTemplates.FirstOrDefault(t => !usedTemplateIds.Contains(t.Id));

        if (unusedTemplate == null && AvailableTemplates.Any())
        {
            unusedTemplate = AvailableTemplates.First();
        }

        if (unusedTemplate == null)
        {
            // With no templates at all, no goal is added and no change is reported.
            return;
        }

        Goals.Add(new CreateImagingGoalDto
        {
            ExposureTemplateId = unusedTemplate.Id,
            GoalExposureCount = 24,
            CompletedExposures = 0,
            IsEnabled = true
        });
        // The callback is started but not awaited, unlike in OnTemplateChanged.
        _ = GoalsChanged.InvokeAsync(Goals);
    }

    private void RemoveGoal(CreateImagingGoalDto goal)
    {
        Goals.Remove(goal);
        _ = GoalsChanged.InvokeAsync(Goals);
    }

    private async Task OnTemplateChanged(CreateImagingGoalDto goal, Guid templateId)
    {
        // The goal object is changed directly, so the parent sees the new template through the
        // shared list.
        goal.ExposureTemplateId = templateId;
        await GoalsChanged.InvokeAsync(Goals);
    }

    private async Task OnGoalChanged()
    {
        await GoalsChanged.InvokeAsync(Goals);
    }
}
