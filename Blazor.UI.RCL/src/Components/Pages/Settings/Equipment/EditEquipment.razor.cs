/*
 * Provides the edit dialog for one equipment record. It fills any null camera, telescope and
 * filter members of the bound EquipmentDto, keeps the standard-filter list in step with the
 * assigned-filter list, and can copy camera specs from a camera catalog. Show must run first: it
 * loads other equipment, moon-avoidance assignments and the catalog, each falling back to an empty
 * list on failure, then makes the dialog visible. Filter edits all end in
 * NormalizeAssignedFilters. Submitting validates through the EditContext, sets the touched flags,
 * hands the DTO to OnSave and closes through IsVisibleChanged.
 */
using Blazor.Services.Api.Settings.Interfaces;
using System.Linq;
using Shared.Model.DTO.Settings;
using Blazor.UI.RCL.Services;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Pages.Settings.Equipment;

public partial class EditEquipment : ApplicationComponentBase
    {
        [Inject] private IEquipmentApiService EquipmentApiService { get; set; }
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; }

    [Parameter] public EquipmentDto Equipment { get; set; } = new EquipmentDto();
    [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }
    [Parameter] public EventCallback<EquipmentDto> OnSave { get; set; }

    private IValidator _validator { get; set; }
    private bool IsVisible { get; set; }
    private EditContext? _editContext;
    /// <summary>
    /// Holds the DTO instance the current EditContext was built for, so a new context is made only
    /// when the parameter becomes a different object.
    /// </summary>
    private EquipmentDto? _editContextModel;
    private string? _selectedManufacturerFilter;
    private int _cameraFieldRenderKey;

    private string _newCustomFilterName = string.Empty;

    /// <summary>
    /// Filling nulls here lets the markup and the filter methods use Equipment, its Camera and its
    /// collections without null checks.
    /// </summary>
    protected override void OnParametersSet()
    {
        Equipment ??= new EquipmentDto();
        Equipment.Camera ??= new CameraDto();
        Equipment.Telescope ??= new TelescopeDto();
        Equipment.Filters ??= [];
        Equipment.AssignedFilters ??= [];
        Equipment.FilterNameMappings ??= new Dictionary<string, string>();
        Equipment.NinaReportedFilterNames ??= [];
        NormalizeAssignedFilters();

        // Rebuilding the EditContext on every parameter pass would drop validation state on each
        // parent render, so it is only replaced when a different DTO instance arrives.
        if (!ReferenceEquals(_editContextModel, Equipment))
        {
            _editContextModel = Equipment;
            _editContext = new EditContext(Equipment);
        }
    }

    private List<EquipmentDto> _allEquipments = new();
    private List<UserFilterMoonAvoidanceAssignmentDto> _moonAvoidanceAssignmentsV2 = [];
    [Inject] private IMoonAvoidanceProfileApiService MoonAvoidanceProfileApiService { get; set; } = null!;
    [Inject] private ICameraCatalogApiService CameraCatalogApiService { get; set; } = null!;

    private List<CameraCatalogEntryDto> _cameraCatalogEntries = new();

    private sealed record ManufacturerFilterOption(string Text, string Value);

    /// <summary>
    /// Recomputed on every read. Manufacturers are deduplicated case-insensitively, and the first
    /// spelling seen is kept. The leading entry has an empty value, which
    /// FilteredCameraCatalogEntries treats as no filter.
    /// </summary>
    private IReadOnlyList<ManufacturerFilterOption> ManufacturerOptions => _cameraCatalogEntries
        .Select(c => c.Manufacturer)
        .Where(m => !string.IsNullOrWhiteSpace(m))
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .OrderBy(m => m)
        .Select(m => new ManufacturerFilterOption(m, m))
        .Prepend(new ManufacturerFilterOption("All manufacturers", string.Empty))
        .ToList();

    /// <summary>
    /// A blank filter returns the loaded catalog list itself rather than a copy.
    /// </summary>
    private List<CameraCatalogEntryDto> FilteredCameraCatalogEntries => string.IsNullOrWhiteSpace(_selectedManufacturerFilter)
        ? _cameraCatalogEntries
        : _cameraCatalogEntries
            .Where(c => string.Equals(c.Manufacturer, _selectedManufacturerFilter, StringComparison.OrdinalIgnoreCase))
            .ToList();

    /// <summary>
    /// Bridges the enum to a string-bound dropdown. A value that does not parse is ignored, so the
    /// previous enum value stays.
    /// </summary>
    private string? SelectedManualFilterChangeSource
    {
        get => Equipment.Camera.ManualFilterChangeSource.ToString();
        set
        {
            if (Enum.TryParse<EManualFilterChangeSource>(value, out var parsedValue))
            {
                Equipment.Camera.ManualFilterChangeSource = parsedValue;
            }
        }
    }
    private string ErrorMessage { get; set; }

    /// <summary>
    /// If OnSave throws, Close is never reached, so the dialog stays open and shows the exception
    /// message.
    /// </summary>
    private async Task SaveEquipment()
    {
        try
        {
            // Saving always marks the camera metadata as touched. The catalog selection is marked
            // touched only when a catalog camera is set.
            Equipment.Camera.CameraMetadataTouched = true;
            if (Equipment.CatalogCameraId.HasValue)
            {
                Equipment.CatalogCameraSelectionTouched = true;
            }
            NormalizeAssignedFilters();
            await OnSave.InvokeAsync(Equipment);
            await Close();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    private async Task SubmitEquipmentAsync()
    {
        // With no EditContext or with failed validation, nothing is saved and the dialog stays
        // open.
        if (_editContext?.Validate() == true)
        {
            await SaveEquipment();
        }
    }

    public async Task Show()
    {
        await LoadReferenceDataAsync();
        // An existing record (non-empty Id) counts as having touched camera metadata. These two
        // lines can only turn the flags on, never clear them.
        Equipment.Camera.CameraMetadataTouched = Equipment.Id != Guid.Empty || Equipment.Camera.CameraMetadataTouched;
        Equipment.CatalogCameraSelectionTouched = Equipment.CatalogCameraId.HasValue || Equipment.CatalogCameraSelectionTouched;
        IsVisible = true;
        StateHasChanged();
    }

    private async Task Close()
    {
        IsVisible = false;
        await IsVisibleChanged.InvokeAsync(false);
        // The error text is cleared only after the parent has been told the dialog closed.
        ErrorMessage = string.Empty;
    }

    /// <summary>
    /// Presence is decided from AssignedFilters, not Filters. A new filter is appended with
    /// SortOrder equal to the current count, and normalization then renumbers the entries and
    /// rebuilds Filters.
    /// </summary>
    private void ToggleFilter(ECameraFilter filter)
    {
        var existingAssignment = Equipment.AssignedFilters.FirstOrDefault(f => f.StandardFilter == filter);

        if (existingAssignment != null)
        {
            Equipment.Filters.Remove(filter);
            Equipment.AssignedFilters.Remove(existingAssignment);
        }
        else
        {
            Equipment.Filters.Add(filter);
            Equipment.AssignedFilters.Add(new EquipmentFilterAssignmentDto
            {
                Id = Guid.NewGuid(),
                FilterName = filter.ToString(),
                StandardFilter = filter,
                SortOrder = Equipment.AssignedFilters.Count
            });
        }

        NormalizeAssignedFilters();
    }

    /// <summary>
    /// Custom filters are assignments with no StandardFilter, shown in their normalized SortOrder.
    /// </summary>
    private List<EquipmentFilterAssignmentDto> CustomFilterAssignments => Equipment.AssignedFilters
        .Where(f => !f.StandardFilter.HasValue)
        .OrderBy(f => f.SortOrder)
        .ToList();

    /// <summary>
    /// Recomputed on every read from this equipment and the loaded V2 assignments, so it follows
    /// filter edits immediately.
    /// </summary>
    private IReadOnlyList<string> MissingMoonAvoidanceFilters
        => Blazor.UI.RCL.Helpers.EquipmentFilterContextHelper.GetMissingMoonAvoidanceFilters(
            Equipment,
            _moonAvoidanceAssignmentsV2, null);

    /// <summary>
    /// Suggests custom filter names used on the user's other equipment, preferring the linked
    /// definition name and dropping names this equipment already has. For example, "Ha 7nm" and "ha
    /// 7nm" on two other rigs give one suggestion, and typing "7n" keeps it.
    /// </summary>
    private IReadOnlyList<string> SuggestedCustomFilters
    {
        get
        {
            var currentInput = _newCustomFilterName?.Trim();
            var suggestions = _allEquipments
                .Where(e => e.Id != Equipment.Id)
                .SelectMany(e => e.AssignedFilters ?? [])
                .Where(f => !f.StandardFilter.HasValue)
                .Select(f => f.FilterDefinition?.Name ?? f.FilterName)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(name => Equipment.AssignedFilters.All(existing => !string.Equals(existing.FilterName, name, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(name => name)
                .ToList();

            if (string.IsNullOrWhiteSpace(currentInput))
            {
                return suggestions;
            }

            return suggestions
                .Where(name => name.Contains(currentInput, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }
    }

    private void AddCustomFilter()
    {
        var name = _newCustomFilterName?.Trim();
        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        // The name check covers standard filters too, so typing an existing enum name just clears
        // the input.
        if (Equipment.AssignedFilters.Any(f => string.Equals(f.FilterName, name, StringComparison.OrdinalIgnoreCase)))
        {
            _newCustomFilterName = string.Empty;
            return;
        }

        Equipment.AssignedFilters.Add(new EquipmentFilterAssignmentDto
        {
            Id = Guid.NewGuid(),
            FilterName = name,
            StandardFilter = null,
            SortOrder = Equipment.AssignedFilters.Count
        });

        _newCustomFilterName = string.Empty;
        NormalizeAssignedFilters();
    }

    /// <summary>
    /// Puts the suggestion into the input box so it goes through the same trimming and duplicate
    /// checks as typed text.
    /// </summary>
    private void UseSuggestedCustomFilter(string filterName)
    {
        _newCustomFilterName = filterName;
        AddCustomFilter();
    }

    private void RemoveCustomFilter(Guid assignmentId)
    {
        // Only custom assignments can be removed here. Standard filters are removed through
        // ToggleFilter, so Filters stays in step.
        var assignment = Equipment.AssignedFilters.FirstOrDefault(f => f.Id == assignmentId && !f.StandardFilter.HasValue);
        if (assignment == null)
        {
            return;
        }

        Equipment.AssignedFilters.Remove(assignment);
        NormalizeAssignedFilters();
    }

    /// <summary>
    /// Keeps the invariants the rest of the component relies on: AssignedFilters has no blank
    /// custom names or duplicates, its SortOrder runs 0..n-1 in list order, and Filters lists
    /// exactly its standard filters.
    /// </summary>
    private void NormalizeAssignedFilters()
    {
        // When only the older enum list is populated, assignments are seeded from it in its order.
        if (!Equipment.AssignedFilters.Any() && Equipment.Filters.Any())
        {
            Equipment.AssignedFilters = Equipment.Filters
                .Distinct()
                .Select((filter, index) => new EquipmentFilterAssignmentDto
                {
                    Id = Guid.NewGuid(),
                    FilterName = filter.ToString(),
                    StandardFilter = filter,
                    SortOrder = index
                })
                .ToList();
        }

        // Standard filters are deduplicated by enum value, and custom filters by trimmed,
        // upper-cased name, keeping the first entry. For example, [Ha, " oiii ", "OIII"] becomes
        // [Ha (0), "oiii" (1)].
        Equipment.AssignedFilters = Equipment.AssignedFilters
            .Where(f => !string.IsNullOrWhiteSpace(f.FilterName) || f.StandardFilter.HasValue)
            .GroupBy(f => f.StandardFilter.HasValue
                ? $"std:{f.StandardFilter}"
                : $"custom:{f.FilterName?.Trim().ToUpperInvariant()}")
            .Select(g => g.First())
            .Select((filter, index) =>
            {
                // This changes the existing assignment objects in place, and a standard filter's
                // name is reset to its enum name.
                filter.FilterName = filter.StandardFilter?.ToString() ?? filter.FilterName?.Trim() ?? string.Empty;
                filter.SortOrder = index;
                return filter;
            })
            .ToList();

        // Filters is rebuilt last, from the cleaned assignments, so both lists agree before
        // saving.
        Equipment.Filters = Equipment.AssignedFilters
            .Where(f => f.StandardFilter.HasValue)
            .Select(f => f.StandardFilter!.Value)
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// Each of the three loads is independent, so a failed call only empties its own list.
    /// Suggestions, the missing moon-avoidance list or the catalog dropdown then show nothing.
    /// </summary>
    private async Task LoadReferenceDataAsync()
    {
        try
        {
            _allEquipments = (await EquipmentApiService.GetAllEquipmentAsync()).ToList();
        }
        catch
        {
            _allEquipments = new List<EquipmentDto>();
        }

        try
        {
            _moonAvoidanceAssignmentsV2 = await MoonAvoidanceProfileApiService.GetUserFilterAssignmentsV2Async();
        }
        catch
        {
            _moonAvoidanceAssignmentsV2 = [];
        }

        try
        {
            var entries = await CameraCatalogApiService.GetCameraCatalogAsync();
            _cameraCatalogEntries = entries.ToList();
        }
        catch
        {
            _cameraCatalogEntries = new List<CameraCatalogEntryDto>();
        }
    }

    /// <summary>
    /// Clearing the selection or choosing an unknown id clears only the catalog name. Camera fields
    /// already copied stay as they are, and an unknown id stays stored in CatalogCameraId.
    /// </summary>
    private async Task OnCatalogCameraChanged(ChangeEventArgs<Guid?, CameraCatalogEntryDto> args)
    {
        Equipment.CatalogCameraId = args.Value;
        Equipment.CatalogCameraSelectionTouched = true;

        if (!args.Value.HasValue)
        {
            Equipment.CatalogCameraName = null;
            await InvokeAsync(StateHasChanged);
            return;
        }

        // The dropdown's own item data is preferred. When it is absent, the id is looked up in the
        // catalog loaded by Show.
        var selected = args.ItemData ?? _cameraCatalogEntries.FirstOrDefault(c => c.Id == args.Value.Value);
        if (selected == null)
        {
            Equipment.CatalogCameraName = null;
            await InvokeAsync(StateHasChanged);
            return;
        }

        Equipment.CatalogCameraName = selected.Name;
        ApplyCatalogCamera(selected);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Overwrites the camera fields with the catalog values, marks the metadata as touched, and
    /// increments _cameraFieldRenderKey.
    /// </summary>
    private void ApplyCatalogCamera(CameraCatalogEntryDto camera)
    {
        Equipment.Camera.Name = camera.Name;
        Equipment.Camera.Manufacturer = camera.Manufacturer;
        Equipment.Camera.IsMono = camera.IsMono;
        Equipment.Camera.IsCooled = camera.IsCooled;
        Equipment.Camera.PixelX = camera.PixelX;
        Equipment.Camera.PixelY = camera.PixelY;
        Equipment.Camera.PixelSize = camera.PixelSize;
        Equipment.Camera.QuantumEfficiencyPercent = camera.QuantumEfficiencyPercent;
        Equipment.Camera.CameraMetadataTouched = true;
        _cameraFieldRenderKey++;
    }
}
