/*
 * Runs a settings page that fetches exposure templates from an API, narrows them by an optional
 * observatory and equipment selection, and shows them one page at a time. Every change to the data
 * goes through LoadTemplates, which refetches the full list and reapplies the filters: create,
 * copy, delete, a dialog save and an outside refresh. ApplyFilters alone recomputes the filtered
 * list and the equipment choices; the paging properties derive from that list each time they are
 * read. Deleting takes two steps: DeleteTemplate stores the target and asks for confirmation, then
 * OnDeleteDialogClose acts on the answer.
 */
using System.Linq.Expressions;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Settings;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Pages.Settings.General;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using dia=Syncfusion.Blazor.DataForm;
using grd = Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;

namespace Blazor.UI.RCL.Components.Settings;

/// <summary>
/// Component for managing exposure templates.
/// </summary>
public partial class ExposureTemplates : ApplicationComponentBase
{
    [Inject] private UserPreferenceService UserPreferenceService { get; set; } = null!;
    [Inject] private Blazor.Model.SessionData.SessionData SessionData { get; set; } = null!;
    [Inject] private IPlatformDetectionService PlatformDetectionService { get; set; } = null!;
    [Inject] private IExposureTemplateApiService ExposureTemplateService { get; set; } = null!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    private List<ExposureTemplateDto> _templates = new();
    private List<ExposureTemplateDto> _filteredTemplates = new();
    private List<ObservatoryDto> _observatories = new();
    private List<EquipmentDto> _allEquipment = new();
    /// <summary>
    /// Equipment offered in the equipment filter: either the same list instance as _allEquipment,
    /// or the selected observatory's assigned equipment.
    /// </summary>
    private List<EquipmentDto> _filteredEquipmentForFilter = new();
    private bool _loading = true;
    private bool _isGridView = true;
    private bool _isMobilePlatform;
    private Guid? _filterObservatoryId;
    private Guid? _filterEquipmentId;

    // Pagination state
    private int _currentPage = 1;
    /// <summary>
    /// Used by both _totalPages and _pagedTemplates. The total is the ceiling of count over size
    /// and never below 1, so 23 templates at size 10 give 3 pages, and an empty list still gives 1.
    /// </summary>
    private int _pageSize = 10;

    // Dialogs
    private ExposureTemplateDialog? _dialog;
    private DialogYesNo? _deleteDialog;
    private ExposureTemplateDto? _templateToDelete;
    private string? _deleteDialogContent = string.Empty;

    private bool AllowMobileSafeFiltering => !_isMobilePlatform;

    /// <summary>
    /// Total pages calculated from filtered templates and page size.
    /// </summary>
    private int _totalPages => Math.Max(1, (int)Math.Ceiling((double)_filteredTemplates.Count / _pageSize));

    /// <summary>
    /// Paged templates for display.
    /// </summary>
    private List<ExposureTemplateDto> _pagedTemplates => 
        _filteredTemplates.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();

    /// <summary>
    /// Reads the platform and the saved grid-view preference, which defaults to true, and copies
    /// the session's observatories and equipment. It falls back to empty lists when the session has
    /// none.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
        _isGridView = await UserPreferenceService.GetPreferenceAsync("ExposureTemplatesGridView", true);
        _observatories = SessionData.Observatories?.ToList() ?? new List<ObservatoryDto>();
        _allEquipment = SessionData.Equipments?.ToList() ?? new List<EquipmentDto>();
        // No observatory is selected at start, so every equipment item is offered.
        _filteredEquipmentForFilter = _allEquipment;
        await LoadTemplates();
    }

    /// <summary>
    /// Loads exposure templates from the API.
    /// </summary>
    private async Task LoadTemplates()
    {
        _loading = true;
        // Rendering here lets the loading state show while the API call is pending.
        StateHasChanged();

        _templates = await ExposureTemplateService.GetTemplatesAsync();
        // Reapplying the filters keeps the current selection across a reload.
        ApplyFilters();
        // Pagination totals updated by property getters

        _loading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Applies filters to templates.
    /// </summary>
    private void ApplyFilters()
    {
        IEnumerable<ExposureTemplateDto> filtered = _templates.AsEnumerable();

        if (_filterObservatoryId.HasValue)
        {
            filtered = filtered.Where(t => t.ObservatoryId == _filterObservatoryId.Value);
            // Update equipment filter dropdown
            var observatory = _observatories.FirstOrDefault(o => o.Id == _filterObservatoryId.Value);
            // If no observatory matches, or it has no assigned equipment, the equipment choices
            // become empty.
            _filteredEquipmentForFilter = observatory?.AssignedEquipment?.ToList() ?? new List<EquipmentDto>();
        }
        else
        {
            _filteredEquipmentForFilter = _allEquipment;
        }

        // Applied on top of the observatory filter, so a template must match both.
        if (_filterEquipmentId.HasValue)
        {
            filtered = filtered.Where(t => t.EquipmentId == _filterEquipmentId.Value);
        }

        _filteredTemplates = filtered.ToList();
        // Reset to page 1 when the current page is out of range
        if (_currentPage > _totalPages)
        {
            // If a reload or filter shrinks the list, for example from 3 pages to 2 while page 3
            // is shown, the view returns to page 1 rather than the last page.
            _currentPage = 1;
        }
    }

    private async Task OnFilterChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, ObservatoryDto> args)
    {
        // After an observatory change, a selected equipment item that isn't assigned to the new
        // observatory is cleared, so the two filters can't contradict each other. If the
        // observatory has no equipment list, or none is selected, the equipment selection stays.
        if (_filterObservatoryId.HasValue)
        {
            var observatory = _observatories.FirstOrDefault(o => o.Id == _filterObservatoryId.Value);
            if (observatory?.AssignedEquipment != null && _filterEquipmentId.HasValue)
            {
                if (!observatory.AssignedEquipment.Any(e => e.Id == _filterEquipmentId.Value))
                {
                    _filterEquipmentId = null;
                }
            }
        }
        ApplyFilters();
        StateHasChanged();
    }

    private async Task OnFilterChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, EquipmentDto> args)
    {
        ApplyFilters();
        StateHasChanged();
    }

    private void OpenCreateDialog()
    {
        _dialog?.Open();
    }

    private void OpenEditDialog(ExposureTemplateDto template)
    {
        _dialog?.Open(template);
    }

    private async Task CopyTemplate(ExposureTemplateDto template)
    {
        // The copy carries every listed setting of the source and adds a suffix to the name. A
        // blank MinGradeBand becomes "E".
        var copyDto = new CreateExposureTemplateDto
        {
            Name = template.Name + " (Copy)",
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
            MinGradeBand = string.IsNullOrWhiteSpace(template.MinGradeBand) ? "E" : template.MinGradeBand,
            MoonAvoidanceProfileId = template.MoonAvoidanceProfileId,
            ObservatoryId = template.ObservatoryId,
            EquipmentId = template.EquipmentId
        };

        var result = await ExposureTemplateService.CreateTemplateAsync(copyDto);
        if (result != null)
        {
            await LoadTemplates();
            // After the reload, the new copy opens in the dialog for editing. Nothing happens when
            // creation returns null.
            _dialog?.Open(result); // Open in edit mode for the copy
        }
    }

    /// <summary>
    /// Only records the target and shows the confirmation; the delete itself runs in
    /// OnDeleteDialogClose.
    /// </summary>
    private void DeleteTemplate(ExposureTemplateDto template)
    {
        _templateToDelete = template;
        _deleteDialogContent = $"Are you sure you want to delete the exposure template '{template.Name}'?";
        _deleteDialog?.Show();
    }

    private async Task OnDeleteDialogClose(bool confirmed)
    {
        Console.WriteLine($"OnDeleteDialogClose called: confirmed={confirmed}, templateToDelete={_templateToDelete?.Name ?? "null"}");
        if (confirmed && _templateToDelete != null)
        {
            Console.WriteLine($"Attempting to delete template: {_templateToDelete.Id}");
            var success = await ExposureTemplateService.DeleteTemplateAsync(_templateToDelete.Id);
            Console.WriteLine($"Delete result: {success}");
            if (success)
            {
                await LoadTemplates();
            }
        }
        // Cleared whether or not the user confirmed or the delete succeeded, so a later close
        // can't act on an old target.
        _templateToDelete = null;
    }

    private async Task OnTemplateSaved()
    {
        await LoadTemplates();
    }

    /// <summary>
    /// Lets a parent component force a refetch.
    /// </summary>
    public async Task RefreshTemplates()
    {
        await LoadTemplates();
    }

    /// <summary>
    /// Handles page changed event from the pagination component.
    /// </summary>
    private Task OnPageChanged((int page, int pageSize) args)
    {
        // The page number is taken as given; ApplyFilters only corrects it on the next filter
        // change or reload.
        _currentPage = args.page;
        _pageSize = args.pageSize;
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Gets the CSS class for the filter badge.
    /// </summary>
    private static string GetFilterCssKey(ExposureTemplateDto? template)
    {
        // Prefers StandardFilter, then Filter, then L, and lowercases the enum name, so a template
        // with neither set gives the key "l".
        return (template?.StandardFilter ?? template?.Filter ?? ECameraFilter.L).ToString().ToLowerInvariant();
    }
}
