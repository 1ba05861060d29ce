/*
 * Lists the scheduler target templates for an optional equipment id and lets the user create,
 * edit, copy or delete them. OnInitializedAsync calls LoadTemplates, which fetches the templates
 * and fills _templates and _loading. BuildRenderTree reads those two fields to show a spinner, an
 * empty-state message or the list view. Create, edit and copy all open one shared dialog through
 * the _dialog reference. The dialog's OnSaved callback and every successful delete call
 * LoadTemplates again, so the list is always refetched from the service rather than patched in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Scheduler;
using Blazor.UI.RCL.Components.Settings;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Scheduler;

public class SchedulerTargetTemplatesContent : ApplicationComponentBase
{
    [Inject]
    private SessionData SessionData { get; set; } = default!;

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    [Inject]
    private ISchedulerTargetTemplateApiService TemplateService { get; set; } = default!;

    [Parameter]
    public Guid? EquipmentId { get; set; }

    /// <summary>
    /// Replaced as a whole on each load and never left null, because LoadTemplates puts an empty
    /// list in its place when the service returns null or throws.
    /// </summary>
    private List<SchedulerTargetTemplateDto> _templates = new();
    /// <summary>
    /// Starts true so that a render during the first, still-pending load shows the spinner rather
    /// than the empty-state message.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Filled by the reference capture in BuildRenderTree and null until the dialog has rendered,
    /// so every call on it uses ?. and does nothing before then.
    /// </summary>
    private SchedulerTargetTemplateDialog? _dialog;

    /// <summary>
    /// The sequence numbers are fixed literals tied to each source position, which Blazor's diffing
    /// depends on. Keep them constant and unique when adding elements.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "am-settings-surface space-y-4");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex justify-between items-center gap-3");
        builder.OpenElement(4, "h5");
        builder.AddAttribute(5, "class", "text-lg font-semibold text-gray-900 dark:text-white");
        builder.AddContent(6, localizer["TargetTemplates"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n        ");
        builder.OpenComponent<SfButton>(8);
        builder.AddComponentParameter(9, "IconCss", "e-icons e-plus");
        builder.AddComponentParameter(10, "CssClass", "am-action-btn am-action-btn--primary");
        builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNew));
        builder.AddComponentParameter(12, "Content", localizer["AddNew"].Value);
        builder.CloseComponent();
        builder.CloseElement();

        // Exactly one of three states renders: the spinner while loading, the empty state when a
        // load returned nothing, and otherwise the list.
        if (_loading)
        {
            builder.AddMarkupContent(13, "<div class=\"flex justify-center py-8\"><div class=\"spinner spinner-lg\"></div></div>");
        }
        else if (_templates.Count == 0)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "am-empty-state text-center text-gray-500 dark:text-gray-400");
            builder.AddMarkupContent(16, "<i class=\"e-icons e-timeline-work-week text-4xl mb-3\"></i>\n            ");
            builder.OpenElement(17, "p");
            builder.AddAttribute(18, "class", "text-lg font-medium");
            builder.AddContent(19, localizer["NoTemplatesYet"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(20, "\n            ");
            builder.OpenElement(21, "p");
            builder.AddAttribute(22, "class", "text-sm mt-2");
            builder.AddContent(23, localizer["CreateFirstTemplateHint"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<SchedulerTargetTemplateListView>(24);
            builder.AddComponentParameter(25, "Templates", _templates);
            // Always false here, because this branch only runs once _loading is false.
            builder.AddComponentParameter(26, "IsLoading", _loading);
            builder.AddComponentParameter(27, "OnEdit", EventCallback.Factory.Create<SchedulerTargetTemplateDto>(this, EditTemplate));
            builder.AddComponentParameter(28, "OnDelete", EventCallback.Factory.Create<SchedulerTargetTemplateDto>(this, DeleteTemplate));
            builder.AddComponentParameter(29, "OnCopy", EventCallback.Factory.Create<SchedulerTargetTemplateDto>(this, CopyTemplate));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.AddMarkupContent(30, "\r\n\r\n\r\n");

        // The dialog is rendered outside the surface div and the loading branches, so its
        // reference exists in every state and the Add button works even from the empty state.
        builder.OpenComponent<SchedulerTargetTemplateDialog>(31);
        builder.AddComponentParameter(32, "OnSaved", EventCallback.Factory.Create(this, OnTemplateSaved));
        builder.AddComponentReferenceCapture(33, value => _dialog = (SchedulerTargetTemplateDialog)value);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadTemplates();
    }

    /// <summary>
    /// Does not call StateHasChanged itself. The re-render comes from the lifecycle or event
    /// callback that awaited it.
    /// </summary>
    private async Task LoadTemplates()
    {
        _loading = true;
        try
        {
            var templates = await TemplateService.GetTemplatesAsync(EquipmentId);
            // A null result from the service is treated the same as no templates.
            _templates = templates ?? new List<SchedulerTargetTemplateDto>();
        }
        catch (Exception ex)
        {
            // The error is only written to the console, and the list is cleared so the empty state
            // shows instead of stale rows.
            Console.WriteLine($"Error loading templates: {ex.Message}");
            _templates = new List<SchedulerTargetTemplateDto>();
        }
        finally
        {
            // Runs on both the success and the failure path, so the spinner cannot stay on after a
            // failed fetch.
            _loading = false;
        }
    }

    private void CreateNew()
    {
        // Passing null asks the dialog for a blank template.
        _dialog?.Open(null);
    }

    private void EditTemplate(SchedulerTargetTemplateDto template)
    {
        _dialog?.Open(template);
    }

    private void CopyTemplate(SchedulerTargetTemplateDto template)
    {
        // Builds a new, unsaved object so the dialog never edits the source row. Id is set to
        // Guid.Empty instead of the source's id, and the name gets a suffix, for example "Deep
        // Sky" becomes "Deep Sky (Copy)". The other listed fields are assigned directly from the
        // source.
        var newTemplate = new SchedulerTargetTemplateDto
        {
            Id = Guid.Empty,
            Name = template.Name + " (Copy)",
            Description = template.Description,
            EquipmentId = template.EquipmentId,
            MinAltitude = template.MinAltitude,
            MaxHoursPerNight = template.MaxHoursPerNight,
            MinSessionDurationMinutes = template.MinSessionDurationMinutes,
            UseMoonAvoidance = template.UseMoonAvoidance,
            GoalCompletionBehaviour = template.GoalCompletionBehaviour,
            MinStartTime = template.MinStartTime,
            MaxStartTime = template.MaxStartTime,
            FilterShootingPattern = template.FilterShootingPattern,
            FilterBatchSize = template.FilterBatchSize,
            DitherEveryX = template.DitherEveryX,
            MaxSequenceTimeMinutes = template.MaxSequenceTimeMinutes,
            LowerPriorityTo = template.LowerPriorityTo,
            MoonAvoidanceProfilesJson = template.MoonAvoidanceProfilesJson,
            MinMoonPhasePercent = template.MinMoonPhasePercent,
            MaxMoonPhasePercent = template.MaxMoonPhasePercent
        };
        _dialog?.Open(newTemplate);
    }

    private async Task DeleteTemplate(SchedulerTargetTemplateDto template)
    {
        try
        {
            // The list is reloaded only after the delete succeeds. A failed delete is logged and
            // leaves the displayed list unchanged.
            await TemplateService.DeleteTemplateAsync(template.Id);
            await LoadTemplates();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error deleting template: {ex.Message}");
        }
    }

    /// <summary>
    /// Refetches after a save so new or edited templates come from the service.
    /// </summary>
    private async Task OnTemplateSaved()
    {
        await LoadTemplates();
    }
}
