/*
 * Loads scheduler target templates from the template API service into _templates for display, and
 * reloads that list after each add, edit, copy or delete. Editing happens in a separate dialog
 * component, which this page opens with either null for a new template or an existing one, and
 * whose save callback triggers a reload. Deletion is two-step: DeleteConfirm stores the chosen
 * template in _currentTemplate and shows the yes/no dialog, and OnYesNoDialogClose later reads
 * that field to know what to delete.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Scheduler;
using Blazor.Services.View.Logic.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Settings;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Scheduler;
using SchedulerTargetTemplateDto = Shared.Model.DTO.Scheduler.SchedulerTargetTemplateDto;
using SchedulerTargetTemplateDialog = Blazor.UI.RCL.Components.Settings.SchedulerTargetTemplateDialog;
using SchedulerTargetTemplateListView = Blazor.UI.RCL.Components.Settings.SchedulerTargetTemplateListView;

namespace Blazor.UI.RCL.Components.Pages.Settings;

/// <summary>
/// Defines the SchedulerTargetTemplatesPage type.
/// </summary>
public partial class SchedulerTargetTemplatesPage : ApplicationComponentBase {
    [Inject]
    private SessionData _sessionData { get; set; } = default!;

    [Inject]
    private IErrorHandlerService _errorHandler { get; set; } = default!;

    [Inject]
    private ISchedulerTargetTemplateApiService TemplateService { get; set; } = default!;

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// Starts empty so the page can render before the first load finishes.
    /// </summary>
    private List<SchedulerTargetTemplateDto> _templates = new();
    private SchedulerTargetTemplateDto? _currentTemplate;
    private SchedulerTargetTemplateDialog? _dialog;
    private string yesNoContent = "";
    private DialogYesNo? dialogYesNo;

    /// <summary>
    /// Starts true so the first render shows the loading state before OnInitializedAsync completes.
    /// </summary>
    private bool _loading = true;

    protected override async Task OnInitializedAsync() {
        await base.OnInitializedAsync();
        await LoadTemplates();
    }

    /// <summary>
    /// StateHasChanged runs before the await so the loading state is visible during the request. On
    /// failure the previous _templates list is kept.
    /// </summary>
    private async Task LoadTemplates() {
        try {
            _loading = true;
            StateHasChanged();

            var templates = await TemplateService.GetTemplatesAsync();
            _templates = templates;

            _loading = false;
            StateHasChanged();
        } catch (Exception ex) {
            _loading = false;
            await _errorHandler.HandleErrorAsync($"{localizer["Error"]} {localizer["Loading"]} {localizer["SchedulerTargetTemplates"]}", string.Empty, ex);
        }
    }

    /// <summary>
    /// _dialog is a component reference and may still be null before the first render, in which
    /// case nothing opens.
    /// </summary>
    private void AddTemplate() {
        _currentTemplate = null;
        _dialog?.Open(null);
    }

    private void EditTemplate(SchedulerTargetTemplateDto template) {
        _currentTemplate = template;
        _dialog?.Open(template);
    }

    /// <summary>
    /// Builds a create request from the template's fields with " (Copy)" appended to the name, so
    /// "Deep Sky" becomes "Deep Sky (Copy)". The Id is not set, and DisplayOrder is copied
    /// unchanged.
    /// </summary>
    private async Task CopyTemplate(SchedulerTargetTemplateDto template) {
        try {
            var copy = new CreateSchedulerTargetTemplateDto {
                Name = template.Name + " (Copy)",
                Description = template.Description,
                EquipmentId = template.EquipmentId,
                FilterShootingPattern = template.FilterShootingPattern,
                MinSessionDurationMinutes = template.MinSessionDurationMinutes,
                MinAltitude = template.MinAltitude,
                MaxHoursPerNight = template.MaxHoursPerNight,
                MaxSequenceTimeMinutes = template.MaxSequenceTimeMinutes,
                GoalCompletionBehaviour = template.GoalCompletionBehaviour,
                LowerPriorityTo = template.LowerPriorityTo,
                UseMoonAvoidance = template.UseMoonAvoidance,
                MoonAvoidanceProfilesJson = template.MoonAvoidanceProfilesJson,
                MinStartTime = template.MinStartTime,
                MaxStartTime = template.MaxStartTime,
                MinMoonPhasePercent = template.MinMoonPhasePercent,
                MaxMoonPhasePercent = template.MaxMoonPhasePercent,
                DisplayOrder = template.DisplayOrder
            };

            var result = await TemplateService.CreateTemplateAsync(copy);
            // A null result skips both the reload and the dialog.
            if (result != null) {
                await LoadTemplates();
                // Opens the dialog on the newly created copy after the list is refreshed, so the
                // user can edit it straight away.
                _dialog?.Open(result);
            }
        } catch (Exception ex) {
            await _errorHandler.HandleErrorAsync($"{localizer["Error"]} copying template", string.Empty, ex);
        }
    }

    private void DeleteConfirm(SchedulerTargetTemplateDto template) {
        // Stored so OnYesNoDialogClose knows which template to delete once the user answers.
        _currentTemplate = template;
        yesNoContent = localizer["DeleteConfirmQuestionWithParam", localizer["SchedulerTargetTemplates"]].Value;
        dialogYesNo?.Show();
    }

    private async Task OnYesNoDialogClose(bool result) {
        // A "no" answer, or no remembered template, leaves everything unchanged.
        if (result && _currentTemplate != null) {
            try {
                await TemplateService.DeleteTemplateAsync(_currentTemplate.Id);
                await LoadTemplates();
            } catch (Exception ex) {
                await _errorHandler.HandleErrorAsync($"{localizer["Error"]} {localizer["Deleting"]} {localizer["SchedulerTargetTemplates"]}", string.Empty, ex);
            }
        }
    }

    /// <summary>
    /// Save callback from the dialog; the list is reloaded from the service, not patched locally.
    /// </summary>
    private async Task OnTemplateSaved() {
        await LoadTemplates();
    }
}
