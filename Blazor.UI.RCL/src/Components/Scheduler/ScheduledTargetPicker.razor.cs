/*
 * Renders a searchable dropdown of scheduled targets. It can add a filter bar above it that
 * narrows the list by free-text search, status and client before the list reaches the dropdown.
 * Filter state lives in private fields that the bound inputs update. Every render recomputes the
 * filtered, sorted list from Targets and keeps the selected target in it even when the filters
 * exclude it. Client names and keys come from SessionData.CachedClientStatuses, matched on
 * observatory and equipment ids. A new selection leaves only through ValueChanged, so the parent
 * must feed Value back in.
 */
using Blazor.Model.SessionData;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.DropDowns;
using System.Linq;

namespace Blazor.UI.RCL.Components.Scheduler;

public class ScheduledTargetPicker : ApplicationComponentBase
{
    /// <summary>
    /// Serves as both the displayed text and the key meaning "no filter" for the status and client
    /// selectors, and is always compared ordinally.
    /// </summary>
    private const string AllFilterLabel = "All";
    private const string FilterInputCssClass = "w-full min-w-0 max-w-full rounded-xl border border-slate-200 bg-white px-3 py-2 text-sm text-slate-700 outline-none transition-colors focus:border-sky-400 dark:border-slate-700 dark:bg-slate-900 dark:text-slate-100";
    /// <summary>
    /// Flipped by ToggleFilterPanel and closed by ClearFilters; it only controls whether the
    /// search/status/client inputs are rendered, not whether filters apply.
    /// </summary>
    private bool _showFilterPanel;
    /// <summary>
    /// Last signature of preferred ids and target count for which the client filter was
    /// initialized. It is reset to null when initialization is off, so switching it back on applies
    /// the preferred client again.
    /// </summary>
    private string? _clientFilterInitSignature;

    /// <summary>
    /// Selected target id, passed straight to the dropdown; this component never assigns it, only
    /// reports changes via ValueChanged.
    /// </summary>
    [Parameter]
    public Guid? Value { get; set; }

    [Parameter]
    public EventCallback<Guid?> ValueChanged { get; set; }

    /// <summary>
    /// Full, unfiltered target source; every filter, option list and the selected-target lookup
    /// derive from it on each render.
    /// </summary>
    [Parameter]
    public IReadOnlyList<ScheduledTargetDto> Targets { get; set; } = Array.Empty<ScheduledTargetDto>();

    [Parameter]
    public string Placeholder { get; set; } = "Select scheduled target";

    [Parameter]
    public string ContainerCssClass { get; set; } = string.Empty;

    [Parameter]
    public string DropdownCssClass { get; set; } = "am-select-control w-full";

    [Parameter]
    public bool AllowClearing { get; set; } = true;

    [Parameter]
    public bool ShowAdvancedFilters { get; set; } = true;

    [Parameter]
    public bool ShowActiveFilterSummary { get; set; } = true;

    [Parameter]
    public Guid? PreferredObservatoryId { get; set; }

    [Parameter]
    public Guid? PreferredEquipmentId { get; set; }

    /// <summary>
    /// When true, GetFilteredTargets keeps only targets whose observatory/equipment match the
    /// preferred ids; a null or empty Guid counts as "no preference".
    /// </summary>
    [Parameter]
    public bool RestrictToPreferredSetup { get; set; }

    /// <summary>
    /// When true, OnParametersSet preselects the client filter whose targets match the preferred
    /// setup.
    /// </summary>
    [Parameter]
    public bool InitializeClientFilterFromPreferredSetup { get; set; }


    /// <summary>
    /// Bound on oninput, so the list is refiltered on every keystroke; blank or whitespace-only
    /// text counts as no search.
    /// </summary>
    private string _searchText = string.Empty;
    /// <summary>
    /// Both selectors start equal to AllFilterLabel, so no filter is active until the user or
    /// OnParametersSet changes them.
    /// </summary>
    private string _selectedStatusFilter = "All";
    private string _selectedClientFilter = "All";
    [Inject]
    private SessionData SessionData { get; set; }

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; }

    /// <summary>
    /// Builds the tree by hand with fixed sequence numbers per source position, which the renderer
    /// uses to diff between renders. With ShowAdvancedFilters off, only the dropdown is emitted
    /// inside the container; the style block follows the container in both cases.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "am-scheduled-target-picker " + ContainerCssClass);
        if (ShowAdvancedFilters)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "mb-2.5 space-y-2.5");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex flex-col gap-2 sm:flex-row sm:items-start");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "min-w-0 flex-1");
            builder.AddContent(8, RenderTargetDropdown());
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "flex flex-wrap items-center gap-2 sm:shrink-0");
            // Reset appears only when at least one of the three filters is active.
            if (HasActiveFilters)
            {
                builder.OpenElement(11, "button");
                builder.AddAttribute(12, "type", "button");
                builder.AddAttribute(13, "class", "am-action-btn");
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilters));
                builder.AddMarkupContent(15, "<span class=\"e-icons e-close\" aria-hidden=\"true\"></span>\n    Reset\n");
                builder.CloseElement();
            }

            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "type", "button");
            builder.AddAttribute(18, "class", "am-action-btn");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFilterPanel));
            builder.AddMarkupContent(20, "<span class=\"e-icons e-filter\" aria-hidden=\"true\"></span>\n");
            builder.AddMarkupContent(21, "<span>Filters</span>");
            // The badge shows how many of the three filters are active (1–3) and is omitted at 0.
            if (GetActiveFilterCount() > 0)
            {
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "inline-flex min-w-[1.25rem] items-center justify-center rounded-full bg-sky-100 px-1.5 py-0.5 text-[11px] font-semibold text-sky-700 dark:bg-sky-500/20 dark:text-sky-200");
                builder.AddContent(24, GetActiveFilterCount());
                builder.CloseElement();
            }

            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "aria-hidden", "true");
            builder.AddContent(27, _showFilterPanel ? "▴" : "▾");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            if (ShowActiveFilterSummary)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "flex flex-wrap items-center gap-2 text-[11px]");
                if (!string.IsNullOrWhiteSpace(_searchText))
                {
                    builder.OpenElement(30, "span");
                    builder.AddAttribute(31, "class", "inline-flex items-center gap-2 rounded-full border border-violet-200 bg-violet-50 px-3 py-1 font-medium text-violet-700 dark:border-violet-500/20 dark:bg-violet-500/10 dark:text-violet-200");
                    builder.AddMarkupContent(32, "Search: ");
                    builder.AddContent(33, _searchText);
                    builder.CloseElement();
                }

                if (!string.Equals(_selectedStatusFilter, AllFilterLabel, StringComparison.Ordinal))
                {
                    builder.OpenElement(34, "span");
                    builder.AddAttribute(35, "class", "inline-flex items-center gap-2 rounded-full border border-sky-200 bg-sky-50 px-3 py-1 font-medium text-sky-700 dark:border-sky-500/20 dark:bg-sky-500/10 dark:text-sky-200");
                    builder.AddMarkupContent(36, "Status: ");
                    builder.AddContent(37, _selectedStatusFilter);
                    builder.CloseElement();
                }

                if (!string.Equals(_selectedClientFilter, AllFilterLabel, StringComparison.Ordinal))
                {
                    builder.OpenElement(38, "span");
                    builder.AddAttribute(39, "class", "inline-flex items-center gap-2 rounded-full border border-emerald-200 bg-emerald-50 px-3 py-1 font-medium text-emerald-700 dark:border-emerald-500/20 dark:bg-emerald-500/10 dark:text-emerald-200");
                    builder.AddMarkupContent(40, "Client: ");
                    // Shows the client's name rather than its key. If the selected key no longer
                    // appears among the current options, the lookup yields null and the chip shows
                    // only the prefix.
                    builder.AddContent(41, GetClientFilterOptions().FirstOrDefault(option => option.Key == _selectedClientFilter)?.Label);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            if (_showFilterPanel)
            {
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "overflow-hidden rounded-2xl border border-slate-200/80 bg-slate-50/80 p-3 dark:border-slate-700/70 dark:bg-slate-800/55");
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "grid grid-cols-1 gap-3 sm:grid-cols-2");

                builder.OpenElement(46, "label");
                builder.AddAttribute(47, "class", "block min-w-0 overflow-hidden sm:col-span-2");
                builder.AddMarkupContent(48, "<span class=\"mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Search</span>\n");
                builder.OpenElement(49, "input");
                builder.AddAttribute(50, "type", "text");
                builder.AddAttribute(51, "class", FilterInputCssClass);
                builder.AddAttribute(52, "placeholder", "Target, setup, coordinates");
                builder.AddAttribute(53, "value", BindConverter.FormatValue(_searchText));
                // The binder writes the typed text into _searchText, and SetUpdatesAttributeName
                // tells the renderer this event updates "value", so it stays in sync with the
                // input.
                builder.AddAttribute(54, "oninput", EventCallback.Factory.CreateBinder(this, value => _searchText = value, _searchText));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(55, "label");
                builder.AddAttribute(56, "class", "block min-w-0 overflow-hidden");
                builder.AddMarkupContent(57, "<span class=\"mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Status</span>\n");
                builder.OpenElement(58, "select");
                builder.AddAttribute(59, "class", FilterInputCssClass);
                builder.AddAttribute(60, "value", BindConverter.FormatValue(_selectedStatusFilter));
                builder.AddAttribute(61, "onchange", EventCallback.Factory.CreateBinder(this, value => _selectedStatusFilter = value, _selectedStatusFilter));
                builder.SetUpdatesAttributeName("value");
                // Options come from GetStatusFilterOptions, which puts AllFilterLabel first and
                // then each distinct status present in Targets.
                foreach (var status in GetStatusFilterOptions())
                {
                    builder.OpenElement(62, "option");
                    builder.AddAttribute(63, "value", status);
                    builder.AddContent(64, status);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                // One option is always the prepended "All", so the client selector appears only
                // when at least one target has a named client.
                if (GetClientFilterOptions().Count > 1)
                {
                    builder.OpenElement(65, "label");
                    builder.AddAttribute(66, "class", "block min-w-0 overflow-hidden");
                    builder.AddMarkupContent(67, "<span class=\"mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Client</span>\n");
                    builder.OpenElement(68, "select");
                    builder.AddAttribute(69, "class", FilterInputCssClass);
                    builder.AddAttribute(70, "value", BindConverter.FormatValue(_selectedClientFilter));
                    builder.AddAttribute(71, "onchange", EventCallback.Factory.CreateBinder(this, value => _selectedClientFilter = value, _selectedClientFilter));
                    builder.SetUpdatesAttributeName("value");
                    foreach (var option in GetClientFilterOptions())
                    {
                        builder.OpenElement(72, "option");
                        builder.AddAttribute(73, "value", option.Key);
                        builder.AddContent(74, option.Label);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        else
        {
            builder.AddContent(75, RenderTargetDropdown());
        }

        builder.CloseElement();
        // Styles the item layout used by RenderTargetItem inside the dropdown popup.
        builder.AddMarkupContent(76, "<style>\n    .am-scheduled-target-picker__item {\n        display: flex;\n        align-items: flex-start;\n        gap: 0.65rem;\n        padding: 0.35rem 0.1rem;\n    }\n</style>");
    }

    /// <summary>
    /// Returns a fragment rather than rendering directly so it can be placed inside the filter
    /// layout or alone. The DataSource is recomputed from the panel filters on each render. The
    /// dropdown's own Contains filtering then works on the Name text field on top of that.
    /// </summary>
    private RenderFragment RenderTargetDropdown() => builder =>
    {
        builder.OpenComponent<SfDropDownList<Guid?, ScheduledTargetDto>>(0);
        builder.AddComponentParameter(1, "Value", Value);
        builder.AddComponentParameter(2, "DataSource", (IEnumerable<ScheduledTargetDto>)GetDropdownTargets());
        builder.AddComponentParameter(3, "Placeholder", Placeholder);
        builder.AddComponentParameter(4, "CssClass", DropdownCssClass);
        builder.AddComponentParameter(5, "AllowFiltering", true);
        builder.AddComponentParameter(6, "FilterType", FilterType.Contains);
        builder.AddComponentParameter(7, "ShowClearButton", AllowClearing);
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(content =>
        {
            // Maps the dropdown's value to Id and its display text to Name; the ItemTemplate below
            // only changes how popup items look.
            content.OpenComponent<DropDownListFieldSettings>(0);
            content.AddComponentParameter(1, "Value", "Id");
            content.AddComponentParameter(2, "Text", "Name");
            content.CloseComponent();
            // Selection changes go through HandleValueChanged so they reach the parent's
            // ValueChanged callback.
            content.OpenComponent<DropDownListEvents<Guid?, ScheduledTargetDto>>(3);
            content.AddComponentParameter(4, "ValueChange",
                EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, ScheduledTargetDto>>(this, HandleValueChanged));
            content.CloseComponent();
        }));
        // Each popup item is drawn by RenderTargetItem with the target bound to that item.
        builder.AddComponentParameter(9, "ItemTemplate",
            (RenderFragment<ScheduledTargetDto>)(target => item => RenderTargetItem(item, target)));
        builder.CloseComponent();
    };

    /// <summary>
    /// Draws the target name plus, when available, a truncated metadata line whose full text is
    /// also in the title tooltip; a null target renders nothing.
    /// </summary>
    private void RenderTargetItem(RenderTreeBuilder builder, ScheduledTargetDto? target)
    {
        if (target is null)
        {
            return;
        }

        var summary = GetTargetMetadataSummary(target);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "am-scheduled-target-picker__item");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "min-w-0 flex-1");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "truncate text-[13px] font-semibold text-slate-900 dark:text-white");
        builder.AddContent(6, target.Name);
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(summary))
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "mt-1 truncate text-[11px] text-slate-500 dark:text-slate-400");
            builder.AddAttribute(9, "title", summary);
            builder.AddContent(10, summary);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Applies the preferred client only when the signature changes, so a client the user picks by
    /// hand survives re-renders with the same parameters. Example: no observatory, some equipment
    /// id and 12 targets give "-:" + the 32-hex id + ":12". Replacing targets with the same count
    /// does not re-run it. If no client matches, the filter falls back to "All".
    /// </summary>
    protected override void OnParametersSet()
    {
        if (!InitializeClientFilterFromPreferredSetup)
        {
            _clientFilterInitSignature = null;
            return;
        }

        var signature = $"{PreferredObservatoryId?.ToString("N") ?? "-"}:{PreferredEquipmentId?.ToString("N") ?? "-"}:{Targets?.Count ?? 0}";
        if (string.Equals(signature, _clientFilterInitSignature, StringComparison.Ordinal))
        {
            return;
        }

        _clientFilterInitSignature = signature;
        _selectedClientFilter = ResolvePreferredClientFilterKey() ?? AllFilterLabel;
    }

    /// <summary>
    /// True if any one filter is active; uses the same three tests as GetActiveFilterCount.
    /// </summary>
    private bool HasActiveFilters =>
        !string.IsNullOrWhiteSpace(_searchText) ||
        !string.Equals(_selectedStatusFilter, AllFilterLabel, StringComparison.Ordinal) ||
        !string.Equals(_selectedClientFilter, AllFilterLabel, StringComparison.Ordinal);

    private int GetActiveFilterCount()
    {
        var count = 0;
        if (!string.IsNullOrWhiteSpace(_searchText))
        {
            count++;
        }

        if (!string.Equals(_selectedStatusFilter, AllFilterLabel, StringComparison.Ordinal))
        {
            count++;
        }

        if (!string.Equals(_selectedClientFilter, AllFilterLabel, StringComparison.Ordinal))
        {
            count++;
        }

        return count;
    }

    /// <summary>
    /// Inserts the selected target at the top when the panel filters remove it, so the dropdown can
    /// still show the current selection's text. Example: Value points to a target with status Done
    /// while the status filter is Active; that target becomes item 0. An id not found in Targets
    /// adds nothing.
    /// </summary>
    private IReadOnlyList<ScheduledTargetDto> GetDropdownTargets()
    {
        var filteredTargets = GetFilteredTargets().ToList();


        if (Value.HasValue)
        {
            var selectedTarget = Targets.FirstOrDefault(target => target.Id == Value.Value);
            if (selectedTarget is not null && filteredTargets.All(target => target.Id != selectedTarget.Id))
            {
                filteredTargets.Insert(0, selectedTarget);
            }
        }

        return filteredTargets;
    }

    /// <summary>
    /// Applies the filters in order (preferred setup, search, status, client) as deferred Where
    /// clauses over a null-guarded source. It sorts by Name, then by status text. Status is
    /// compared case-insensitively against the selected option.
    /// </summary>
    private IEnumerable<ScheduledTargetDto> GetFilteredTargets()
    {
        IEnumerable<ScheduledTargetDto> filtered = Targets ?? Array.Empty<ScheduledTargetDto>();

        if (RestrictToPreferredSetup)
        {
            filtered = filtered.Where(MatchesPreferredSetup);
        }

        if (!string.IsNullOrWhiteSpace(_searchText))
        {
            filtered = filtered.Where(MatchesSearch);
        }

        if (!string.Equals(_selectedStatusFilter, AllFilterLabel, StringComparison.Ordinal))
        {
            filtered = filtered.Where(target =>
                string.Equals(target.Status.ToString(), _selectedStatusFilter, StringComparison.OrdinalIgnoreCase));
        }

        if (!string.Equals(_selectedClientFilter, AllFilterLabel, StringComparison.Ordinal))
        {
            filtered = filtered.Where(target =>
                string.Equals(GetTargetClientFilterKey(target), _selectedClientFilter, StringComparison.Ordinal));
        }

        return filtered.OrderBy(target => target.Name).ThenBy(target => target.Status.ToString());
    }

    /// <summary>
    /// A preference that is null or Guid.Empty is ignored. Example: observatory A given, equipment
    /// empty, so only ObservatoryId == A is checked. With neither set, every target passes.
    /// </summary>
    private bool MatchesPreferredSetup(ScheduledTargetDto target)
    {
        var hasPreferredObservatory = PreferredObservatoryId.HasValue && PreferredObservatoryId.Value != Guid.Empty;
        var hasPreferredEquipment = PreferredEquipmentId.HasValue && PreferredEquipmentId.Value != Guid.Empty;
        if (!hasPreferredObservatory && !hasPreferredEquipment)
        {
            return true;
        }

        var observatoryMatches = !hasPreferredObservatory || target.ObservatoryId == PreferredObservatoryId!.Value;
        var equipmentMatches = !hasPreferredEquipment || target.EquipmentId == PreferredEquipmentId!.Value;
        return observatoryMatches && equipmentMatches;
    }

    /// <summary>
    /// Enumerates the full filtered and sorted sequence to count it.
    /// </summary>
    private int GetFilteredTargetCount()
    {
        return GetFilteredTargets().Count();
    }

    /// <summary>
    /// Joins the name, object type, client name and coordinates into one space-separated string and
    /// checks for a case-insensitive substring. Because fields are joined, a search can span
    /// neighbouring fields. Example: RA 5.5 becomes "5.50", so "5.5" matches.
    /// </summary>
    private bool MatchesSearch(ScheduledTargetDto target)
    {
        var search = _searchText.Trim();
        if (string.IsNullOrEmpty(search))
        {
            return true;
        }

        var candidates = new[]
        {
            target.Name,
            target.ObjectType,
            GetAssignedClientName(target),
            target.RightAscension.ToString("F2"),
            target.Declination.ToString("F2")
        };

        return string.Join(" ", candidates.Where(value => !string.IsNullOrWhiteSpace(value)))
            .Contains(search, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Yields "All" and then each status that occurs in Targets, de-duplicated case-insensitively
    /// and sorted, so only statuses present can be chosen.
    /// </summary>
    private IEnumerable<string> GetStatusFilterOptions()
    {
        yield return AllFilterLabel;
        foreach (var status in Targets.Select(target => target.Status.ToString()).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(status => status))
        {
            yield return status;
        }
    }

    /// <summary>
    /// Builds one option per client key, dropping targets with no client name. DistinctBy keeps the
    /// first label per key. Options are sorted by label, with "All" prepended as the first entry.
    /// </summary>
    private IReadOnlyList<ClientFilterOption> GetClientFilterOptions()
    {
        return Targets
            .Select(target => new ClientFilterOption(GetTargetClientFilterKey(target), GetAssignedClientName(target)))
            .Where(option => !string.IsNullOrWhiteSpace(option.Label))
            .DistinctBy(option => option.Key)
            .OrderBy(option => option.Label)
            .Prepend(new ClientFilterOption(AllFilterLabel, AllFilterLabel))
            .ToList();
    }

    /// <summary>
    /// Uses the matched client's license id when a cached client with a non-blank name shares the
    /// target's observatory and equipment. Otherwise it falls back to "observatoryId:equipmentId".
    /// Such fallback keys never become options, because those targets have no label.
    /// </summary>
    private string GetTargetClientFilterKey(ScheduledTargetDto target)
    {
        if (SessionData.CachedClientStatuses?.Any() == true)
        {
            var client = SessionData.CachedClientStatuses
                .FirstOrDefault(client => client.ObservatoryId == target.ObservatoryId && client.EquipmentId == target.EquipmentId);

            if (!string.IsNullOrWhiteSpace(client?.ClientName))
            {
                return client.ClientLicenseId.ToString();
            }
        }

        return $"{target.ObservatoryId}:{target.EquipmentId}";
    }

    /// <summary>
    /// Returns the first client option, in label order, that owns at least one target matching the
    /// preferred ids, or null when no preference is set or nothing matches.
    /// </summary>
    private string? ResolvePreferredClientFilterKey()
    {
        var preferredObservatoryId = PreferredObservatoryId;
        var preferredEquipmentId = PreferredEquipmentId;
        var hasPreferredObservatory = preferredObservatoryId.HasValue && preferredObservatoryId.Value != Guid.Empty;
        var hasPreferredEquipment = preferredEquipmentId.HasValue && preferredEquipmentId.Value != Guid.Empty;

        if (!hasPreferredObservatory && !hasPreferredEquipment)
        {
            return null;
        }

        // The "All" entry is skipped so a real client key is chosen; each candidate rescans
        // Targets and the client cache.
        var option = GetClientFilterOptions()
            .Where(option => !string.Equals(option.Key, AllFilterLabel, StringComparison.Ordinal))
            .FirstOrDefault(option => Targets.Any(target =>
                string.Equals(GetTargetClientFilterKey(target), option.Key, StringComparison.Ordinal) &&
                (!hasPreferredObservatory || target.ObservatoryId == preferredObservatoryId!.Value) &&
                (!hasPreferredEquipment || target.EquipmentId == preferredEquipmentId!.Value)));

        return string.IsNullOrWhiteSpace(option?.Key) ? null : option.Key;
    }

    /// <summary>
    /// Takes the first cached client matching both ids; if its name is blank, or the cache is null
    /// or empty, the target counts as unassigned.
    /// </summary>
    private string? GetAssignedClientName(ScheduledTargetDto target)
    {
        if (SessionData.CachedClientStatuses?.Any() == true)
        {
            var client = SessionData.CachedClientStatuses
                .FirstOrDefault(client => client.ObservatoryId == target.ObservatoryId && client.EquipmentId == target.EquipmentId);
            
            if (!string.IsNullOrWhiteSpace(client?.ClientName))
            {
                return client.ClientName;
            }
        }
        return null;
    }

    /// <summary>
    /// Joins object type, coordinates and client name with bullets, skipping blanks and
    /// case-insensitive duplicates. Example: "Galaxy", RA 10.684, Dec 41.269 and no client give
    /// "Galaxy • RA 10.68 • Dec 41.3".
    /// </summary>
    private string GetTargetMetadataSummary(ScheduledTargetDto target)
    {

        var parts = new[]
        {
            target.ObjectType,
            GetCoordinateSummary(target),
            GetAssignedClientName(target)
        }
        .Where(value => !string.IsNullOrWhiteSpace(value))
        .Distinct(StringComparer.OrdinalIgnoreCase);

        return string.Join(" • ", parts);
    }

    /// <summary>
    /// RA is formatted with two decimals and Dec with one, so the summary can differ from the
    /// two-decimal text used by MatchesSearch.
    /// </summary>
    private static string GetCoordinateSummary(ScheduledTargetDto target)
    {
        return $"RA {target.RightAscension:F2} • Dec {target.Declination:F1}";
    }

    /// <summary>
    /// Only forwards the new id, which may be null when cleared; the displayed selection changes
    /// when the parent passes the new Value back.
    /// </summary>
    private async Task HandleValueChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, ScheduledTargetDto> args)
    {
        await ValueChanged.InvokeAsync(args.Value);
    }

    private void ToggleFilterPanel()
    {
        _showFilterPanel = !_showFilterPanel;
    }

    /// <summary>
    /// Resets all three filters and closes the panel. The stored signature is left unchanged, so
    /// OnParametersSet does not re-apply the preferred client until the ids or target count change.
    /// </summary>
    private void ClearFilters()
    {
        _searchText = string.Empty;
        _selectedStatusFilter = AllFilterLabel;
        _selectedClientFilter = AllFilterLabel;
        _showFilterPanel = false;
    }

    /// <summary>
    /// Key identifies the client for filtering (license id or composite ids); Label is the shown
    /// name.
    /// </summary>
    private sealed record ClientFilterOption(string Key, string Label);
}
