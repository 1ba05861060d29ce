/*
 * Drives a dialog that maps nina filter names onto a fixed list of standard filter names for one
 * piece of equipment and saves the result. ShowAsync opens the dialog, builds a candidate list
 * from the caller's names right away, then loads the equipment and rebuilds that list with its
 * stored reported names and existing mapping keys. Edits go to a working copy in _mappings through
 * SetMapping, while GetAvailableFilters offers only standard names not already taken by another
 * nina filter. SaveMappings writes the working copy onto the loaded equipment, sends the update
 * and raises OnSaved with the equipment id before hiding the dialog.
 */
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Components.Client.Equipment;

public partial class FilterMappingDialog : ApplicationComponentBase
{
    [Parameter] public EventCallback<Guid> OnSaved { get; set; }

    [Inject] private IEquipmentApiService EquipmentService { get; set; } = null!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    private static readonly List<string> StandardFilters = new()
    {
        "L", "R", "G", "B", "Ha", "OIII", "SII"
    };

    private bool _isVisible;
    private bool _isLoading;
    private bool _isSaving;
    private bool _saveSuccess;
    private string? _errorMessage;

    private List<string> _ninaFilters = new();
    private List<string> _amFilters = new();
    private Dictionary<string, string> _mappings = new();
    private EquipmentDto? _equipment;

    public async Task ShowAsync(Guid equipmentId, List<string>? ninaFilters, List<string>? fallbackNinaFilters, string? selectedFilter = null, string? currentFilter = null)
    {
        _isLoading = true;
        _isVisible = true;
        _errorMessage = null;
        _saveSuccess = false;
        // Built before the load so the dialog has rows while loading; stored names and mapping
        // keys are not known yet, so they are passed as null.
        _ninaFilters = BuildNinaFilterCandidates(ninaFilters, fallbackNinaFilters, selectedFilter, currentFilter, null, null);
        _amFilters = StandardFilters.ToList();
        StateHasChanged();

        try
        {
            _equipment = await EquipmentService.GetEquipmentByIdAsync(equipmentId);

            if (_equipment != null)
            {
                // A copy, so edits stay off the loaded equipment until SaveMappings assigns them
                // back.
                _mappings = new Dictionary<string, string>(_equipment.FilterNameMappings ?? new Dictionary<string, string>());
                _ninaFilters = BuildNinaFilterCandidates(ninaFilters, fallbackNinaFilters, selectedFilter, currentFilter, _equipment.NinaReportedFilterNames, _equipment.FilterNameMappings?.Keys);
            }
        }
        catch (Exception ex)
        {
            _errorMessage = "Failed to load equipment: " + ex.Message;
        }
        finally
        {
            _isLoading = false;
            StateHasChanged();
        }
    }

    private static List<string> BuildNinaFilterCandidates(IEnumerable<string>? ninaFilters, IEnumerable<string>? fallbackNinaFilters, string? selectedFilter, string? currentFilter, IEnumerable<string>? storedReportedFilters = null, IEnumerable<string>? existingMappingKeys = null)
    {
        // The temporary EquipmentDto only carries the stored reported names into the helper; the
        // fallback list is used there only when ninaFilters is null.
        var candidateSource = FilterMappingStatusHelper.GetKnownNinaFilters(new EquipmentDto
        {
            NinaReportedFilterNames = storedReportedFilters?.ToList() ?? new List<string>()
        }, ninaFilters ?? fallbackNinaFilters, selectedFilter, currentFilter);

        var merged = candidateSource.ToList();
        if (fallbackNinaFilters != null)
        {
            merged.AddRange(fallbackNinaFilters);
        }

        if (existingMappingKeys != null)
        {
            merged.AddRange(existingMappingKeys);
        }

        // Blank names are dropped, the rest trimmed, and case-insensitive duplicates collapsed to
        // the first one seen. For example, "Red ", "red", "" and "Blue" give "Blue", "Red".
        return merged
            .Where(filter => !string.IsNullOrWhiteSpace(filter))
            .Select(filter => filter.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(filter => filter, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private string? GetMapping(string ninaFilter) =>
        _mappings.TryGetValue(ninaFilter, out var value) ? value : null;

    private List<string> GetAvailableFilters(string currentNinaFilter)
    {
        // Values used by every other nina filter are excluded, but the current filter's own value
        // stays. For example, with Red→R and Green→G, the options for Red include R but not G.
        var usedFilters = _mappings
            .Where(kvp => kvp.Key != currentNinaFilter && !string.IsNullOrEmpty(kvp.Value))
            .Select(kvp => kvp.Value!)
            .ToHashSet();

        return _amFilters
            .Where(f => !usedFilters.Contains(f))
            .ToList();
    }

    private void SetMapping(string ninaFilter, string? amFilter)
    {
        // An empty choice means "unmapped", so the key is removed rather than stored with an empty
        // value.
        if (string.IsNullOrEmpty(amFilter))
        {
            _mappings.Remove(ninaFilter);
        }
        else
        {
            _mappings[ninaFilter] = amFilter;
        }
        // Any edit clears the success flag from an earlier save.
        _saveSuccess = false;
    }

    private async Task SaveMappings()
    {
        // Nothing to save when the load failed or found no equipment.
        if (_equipment == null) return;

        _isSaving = true;
        _errorMessage = null;
        _saveSuccess = false;
        StateHasChanged();

        try
        {
            _equipment.FilterNameMappings = new Dictionary<string, string>(_mappings);
            var result = await EquipmentService.UpdateEquipmentAsync(_equipment);

            if (result != null)
            {
                _saveSuccess = true;
                // Awaited before hiding, so if the callback throws, the catch sets the error and
                // the dialog stays open.
                await OnSaved.InvokeAsync(_equipment.Id);
                _isVisible = false;
            }
            else
            {
                // A null result from the update counts as failure and keeps the dialog open with
                // its edits.
                _errorMessage = "Failed to save filter mappings.";
            }
        }
        catch (Exception ex)
        {
            _errorMessage = "Error saving: " + ex.Message;
        }
        finally
        {
            _isSaving = false;
            StateHasChanged();
        }
    }

    private void Close()
    {
        // Only hides the dialog; the working mappings and equipment stay in the fields until the
        // next ShowAsync.
        _isVisible = false;
    }
}
