/*
 * Loads the exposure templates for the given observatory and equipment from the template API
 * service when the component initializes, and keeps them in a local list alongside a loading flag.
 * Create, edit and copy hand a template, or null, to the child template dialog. Delete calls the
 * service directly. After a delete or a save, the list is reloaded from the service, so the view
 * shows server state rather than local edits. Load and delete failures are written to the console
 * instead of being rethrown.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.Components.Settings;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Body of <see cref="ExposureTemplatesDialog"/> — owns the
/// template list + CRUD flow.
/// </summary>
public partial class ExposureTemplatesContent : ApplicationComponentBase
{
    [Parameter]
    public Guid? EquipmentId { get; set; }

    [Parameter]
    public Guid? ObservatoryId { get; set; }

    [Inject]
    private SessionData SessionData { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    [Inject]
    private IExposureTemplateApiService TemplateService { get; set; } = null!;

    private List<ExposureTemplateDto> _templates = new();
    private bool _loading = true;
    /// <summary>
    /// Every action uses null-conditional calls on this reference, so create, edit and copy do
    /// nothing while it is unset.
    /// </summary>
    private ExposureTemplateDialog? _dialog;

    protected override async Task OnInitializedAsync()
    {
        await LoadTemplates();
    }

    private async Task LoadTemplates()
    {
        // Set before the fetch and cleared in the finally block, so the flag resets on both
        // success and failure.
        _loading = true;
        try
        {
            var templates = await TemplateService.GetTemplatesAsync(ObservatoryId, EquipmentId);
            // A null result from the service is treated as an empty list.
            _templates = templates ?? new List<ExposureTemplateDto>();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading exposure templates: {ex.Message}");
            // On failure the list is emptied rather than left holding earlier entries.
            _templates = new List<ExposureTemplateDto>();
        }
        finally
        {
            _loading = false;
        }
    }

    private void CreateNew()
    {
        _dialog?.Open(null);
    }

    private void EditTemplate(ExposureTemplateDto template)
    {
        _dialog?.Open(template);
    }

    private void CopyTemplate(ExposureTemplateDto template)
    {
        // An empty Id marks the copy as new, and IsActive is forced to true whatever the source's
        // value. For example, a template named "Ha 300s" opens as "Ha 300s (Copy)".
        var copy = new ExposureTemplateDto
        {
            Id = Guid.Empty,
            Name = template.Name + " (Copy)",
            EquipmentId = template.EquipmentId,
            ObservatoryId = template.ObservatoryId,
            Filter = template.Filter,
            FilterDefinitionId = template.FilterDefinitionId,
            FilterName = template.FilterName,
            StandardFilter = template.StandardFilter,
            ExposureTimeSeconds = template.ExposureTimeSeconds,
            Binning = template.Binning,
            Gain = template.Gain,
            Offset = template.Offset,
            DefaultFilterPriority = template.DefaultFilterPriority,
            AcceptableTwilight = template.AcceptableTwilight,
            ReadoutMode = template.ReadoutMode,
            DitherEveryX = template.DitherEveryX,
            MinAltitude = template.MinAltitude,
            MinGradeBand = template.MinGradeBand,
            MoonAvoidanceProfileId = template.MoonAvoidanceProfileId,
            IsActive = true
        };
        _dialog?.Open(copy, duplicateAsNew: true);
    }

    private async Task DeleteTemplate(ExposureTemplateDto template)
    {
        try
        {
            await TemplateService.DeleteTemplateAsync(template.Id);
            // Runs only if the delete did not throw, so a failed delete leaves the current list
            // unchanged.
            await LoadTemplates();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error deleting exposure template: {ex.Message}");
        }
    }

    private async Task OnTemplateSaved()
    {
        await LoadTemplates();
    }

    private static string GetFilterCssKey(ExposureTemplateDto template)
    {
        // Uses StandardFilter first, then Filter, then the enum default, and returns that name
        // lowercased. The null-conditionals also let a null template return the default's name.
        return (template?.StandardFilter ?? template?.Filter ?? default(ECameraFilter)).ToString().ToLowerInvariant();
    }
}
