/*
 * Renders the panels of a mosaic around a target as cards, and lets the user inspect, rank and
 * export them. After the first render it reads two toggle preferences and picks the first
 * available equipment. It then asks a JavaScript function to split the target into panels using
 * that equipment's field of view, and the resulting panel list drives the toolbar and the card
 * grid. Opening a card loads imaging possibilities for that panel on demand into caches keyed by
 * panel number, and each successful recalculation clears those caches. With HideEquipmentSelector
 * set, a compact mode hides the equipment picker, can select the observatory from ObservatoryId,
 * and reloads astronomical data when the date changes.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Astronomy.Interfaces;
using Blazor.Services.Api.Settings;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;
using Blazor.UI.RCL.Components.Pages.Settings.Observatories;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Services;
using Shared.Services.Astronomy;
using Shared.Services.Astronomy.Interfaces;
using Shared.Services.Helper;
using Syncfusion.Blazor.Popups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// Handlers that run as fire-and-forget tasks call StateHasChanged themselves, because Blazor
/// re-renders automatically only after event callbacks and lifecycle methods it awaits.
/// </summary>
public class MosaicPanelCoordinatesList : ApplicationComponentBase
{
    #region Perameters

    /// <summary>
    /// Right ascension of the mosaic centre in hours; it is multiplied by 15 before reaching the
    /// panel calculation, so 5.5 h becomes 82.5°.
    /// </summary>
    [Parameter]
    public double TargetRA { get; set; }

    /// <summary>
    /// Declination of the mosaic centre, passed unchanged to the panel calculation.
    /// </summary>
    [Parameter]
    public double TargetDec { get; set; }

    /// <summary>
    /// Position angle passed to the panel calculation; each panel's own PA comes back from that
    /// calculation as its rotation.
    /// </summary>
    [Parameter]
    public double TargetPA { get; set; }

    /// <summary>
    /// Panels per row for the calculation; the CSV export also uses it as the row width when
    /// deriving X and Y indices from panel numbers.
    /// </summary>
    [Parameter]
    public int MosaicPanelsX { get; set; }

    /// <summary>
    /// Number of panel rows passed to the calculation; the export derives Y indices from panel
    /// numbers rather than reading this value.
    /// </summary>
    [Parameter]
    public int MosaicPanelsY { get; set; }

    /// <summary>
    /// Overlap between neighbouring panels, forwarded as is to the panel calculation.
    /// </summary>
    [Parameter]
    public double MosaicOverlapPercent { get; set; }

    /// <summary>
    /// Forwarded to the panel calculation together with TargetPA.
    /// </summary>
    [Parameter]
    public bool MosaicUseRotator { get; set; }

    /// <summary>
    /// Restricts the equipment offered; null or an empty list means all session equipment is
    /// offered.
    /// </summary>
    [Parameter]
    public List<Guid>? AssignedEquipmentIds { get; set; }

    /// <summary>
    /// Used only in the CSV file name, with spaces replaced by underscores; null becomes "Target".
    /// </summary>
    [Parameter]
    public string? TargetName { get; set; }

    /// <summary>
    /// Switches to compact mode: no equipment picker or conditions panel, toggles default to off,
    /// an observatory may be picked from ObservatoryId, and date changes reload astronomical data.
    /// </summary>
    [Parameter]
    public bool HideEquipmentSelector { get; set; }

    /// <summary>
    /// Read only in compact mode on the first render; an id that matches no observatory is ignored.
    /// </summary>
    [Parameter]
    public Guid? ObservatoryId { get; set; }

    /// <summary>
    /// Placed before the root element's own class.
    /// </summary>
    [Parameter]
    public string CssClass { get; set; } = "";

    #endregion Perameters

    #region Injected Services

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    /// <summary>
    /// Stores the two toggle states under the keys declared below.
    /// </summary>
    [Inject]
    private UserPreferenceService UserPreferenceService { get; set; } = default!;

    /// <summary>
    /// Loads astronomical data for a chosen date in compact mode.
    /// </summary>
    [Inject]
    private IAstronomyApiService AstronomyApiService { get; set; } = default!;

    /// <summary>
    /// Supplies the altitude used in the best-panels ranking.
    /// </summary>
    [Inject]
    private IAstronomyService AstronomyService { get; set; } = default!;

    /// <summary>
    /// Computes per-day imaging possibilities for the card details and for the best-panels ranking.
    /// </summary>
    [Inject]
    private IImagingPossibilitiesService ImagingPossibilitiesService { get; set; } = default!;

    /// <summary>
    /// Runs calculateMosaicPanels and downloadFile in the browser.
    /// </summary>
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    /// <summary>
    /// Source of equipment, observatories, the selected observatory, moon avoidance profiles,
    /// coordinate format and the current astronomical data read throughout this component.
    /// </summary>
    [Inject]
    private Blazor.Model.SessionData.SessionData SessionData { get; set; } = default!;

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    #endregion Injected Services

    #region privte Variables

    /// <summary>
    /// Panel numbers whose cards are open; cleared by each recalculation that returns panels.
    /// </summary>
    private HashSet<int> expandedPanels = new HashSet<int>();
    /// <summary>
    /// Imaging possibilities per panel number, holding either the three-month range or, after a
    /// full-year load, the one-year range.
    /// </summary>
    private Dictionary<int, List<DailyImagingPossibility>> panelImagingData = new Dictionary<int, List<DailyImagingPossibility>>();
    /// <summary>
    /// Panel numbers with a request in flight; it prevents duplicate loads and switches the card to
    /// a spinner.
    /// </summary>
    private HashSet<int> loadingPanels = new HashSet<int>();
    /// <summary>
    /// Panels whose three-month load succeeded. A failed load stores an empty list but stays out of
    /// this set, so the next expansion tries again.
    /// </summary>
    private HashSet<int> loadedPanels = new HashSet<int>();
    /// <summary>
    /// Panels whose one-year load succeeded, which hides the load-full-year button.
    /// </summary>
    private HashSet<int> fullYearLoadedPanels = new HashSet<int>();
    /// <summary>
    /// Bound two-way to the dropdown; on the first render it is set to the first available
    /// equipment if still empty.
    /// </summary>
    private Guid? selectedEquipmentId;
    /// <summary>
    /// Null until the first calculation; a non-empty list switches on the toolbar and the card
    /// grid.
    /// </summary>
    private List<MosaicPanelInfo>? calculatedPanels;
    /// <summary>
    /// Both initial values are replaced by stored preferences after the first render.
    /// </summary>
    private bool showAltitudeChart = true;
    private bool showImagingPossibilities = true;
    /// <summary>
    /// True while the best-panels ranking runs; it disables the ranking button.
    /// </summary>
    private bool isExpandingRow = false;
    /// <summary>
    /// Null hides the best-panels box; an empty list shows the "no useful time" message instead.
    /// </summary>
    private List<PanelScore>? bestPanelsResults = null;
    /// <summary>
    /// Date chosen in the toolbar. The chart window and the ranking read
    /// SessionData.CurrentAstronomicalData instead, so this field only feeds the compact-mode data
    /// load.
    /// </summary>
    private DateTime selectedDate = DateTime.Today;
    /// <summary>
    /// Shows the loading note in compact mode while astronomical data for selectedDate is being
    /// fetched.
    /// </summary>
    private bool isDateDataLoading = false;
    /// <summary>
    /// Preference keys under which UserPreferenceService stores the two toggles.
    /// </summary>
    private const string ShowAltitudeChartKey = "mosaic-show-altitude-chart";
    private const string ShowImagingPossibilitiesKey = "mosaic-show-imaging-possibilities";

    /// <summary>
    /// Recomputed on each access. With no assigned ids it returns the session list itself;
    /// otherwise it returns a new filtered list. Ids that match no equipment drop out, and if none
    /// match, the dropdown is empty and no automatic selection happens.
    /// </summary>
    private List<EquipmentDto> AvailableEquipments
    {
        get
        {
            if (AssignedEquipmentIds?.Any() != true)
            {
                return SessionData.Equipments;
            }

            return SessionData.Equipments.Where(e => AssignedEquipmentIds.Contains(e.Id))
                                        .ToList();
        }
    }

    #endregion

    /// <summary>
    /// Builds the markup in three layers. First comes a scoped style block. Next is a header:
    /// either the equipment picker with conditions, or the compact loading note. Last is one of
    /// three bodies chosen by state: the toolbar and card grid when panels exist, a spinner when
    /// equipment is chosen but no panels are available yet, or a prompt to select equipment.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The styles are emitted with every render and only apply inside the mosaic-panels-view
        // root.
        __builder.AddMarkupContent(0, "<style>\n    .mosaic-panels-view .am-select-control.e-control-wrapper,\n    .mosaic-panels-view .am-select-control.e-date-wrapper,\n    .mosaic-panels-view .am-select-control.e-dropdownbase {\n        min-height: 2.2rem;\n    }\n\n    .mosaic-panels-toolbar {\n        display: flex;\n        flex-wrap: wrap;\n        align-items: flex-end;\n        gap: 0.75rem;\n        border: 1px solid rgba(148, 163, 184, 0.16);\n        background: rgba(15, 23, 42, 0.3);\n        border-radius: 1rem;\n        padding: 0.75rem 0.9rem;\n    }\n\n    .mosaic-panels-grid {\n        display: grid;\n        gap: 0.9rem;\n        grid-template-columns: repeat(auto-fit, minmax(280px, 1fr));\n    }\n\n    .mosaic-panels-toggle {\n        display: inline-flex;\n        align-items: center;\n        gap: 0.55rem;\n        min-height: 2.15rem;\n        min-width: 10.75rem;\n        border-radius: 999px;\n        padding-inline: 0.95rem;\n    }\n\n    .mosaic-panels-toggle__label {\n        display: inline-flex;\n        align-items: center;\n        gap: 0.5rem;\n        font-size: 0.82rem;\n        font-weight: 600;\n        letter-spacing: 0.01em;\n        min-width: 0;\n    }\n\n    .mosaic-panels-toggle__state {\n        margin-left: auto;\n        display: inline-flex;\n        align-items: center;\n        justify-content: center;\n        min-width: 2.5rem;\n        min-height: 1.35rem;\n        padding: 0.1rem 0.5rem;\n        border-radius: 999px;\n        font-size: 0.66rem;\n        font-weight: 700;\n        text-transform: uppercase;\n        letter-spacing: 0.16em;\n        color: rgb(100 116 139);\n        background: rgba(148, 163, 184, 0.14);\n    }\n\n    .mosaic-panels-toggle.mosaic-panels-toggle--active .mosaic-panels-toggle__state {\n        color: var(--color-sf-primary);\n        background: color-mix(in srgb, var(--color-sf-primary) 14%, transparent);\n    }\n\n    .mosaic-panels-switches {\n        display: flex;\n        flex-wrap: wrap;\n        gap: 0.5rem;\n    }\n\n    .mosaic-panels-card {\n        overflow: hidden;\n        border-radius: 1rem;\n        border: 1px solid rgba(148, 163, 184, 0.16);\n        background: rgba(15, 23, 42, 0.18);\n        box-shadow: 0 12px 28px rgba(15, 23, 42, 0.12);\n    }\n\n    .mosaic-panels-card__header {\n        border-bottom: 1px solid rgba(148, 163, 184, 0.12);\n        background: linear-gradient(135deg, rgba(59, 130, 246, 0.14), rgba(99, 102, 241, 0.12));\n    }\n\n    .mosaic-panels-toolbar__field {\n        min-width: min(100%, 15rem);\n    }\n\n    .mosaic-panels-toolbar__meta {\n        display: flex;\n        flex-wrap: wrap;\n        align-items: center;\n        gap: 0.65rem;\n    }\n\n    .mosaic-panels-card__stats {\n        display: grid;\n        gap: 0.65rem;\n        grid-template-columns: repeat(3, minmax(0, 1fr));\n    }\n\n    .mosaic-panels-card__stat {\n        border-radius: 0.9rem;\n        border: 1px solid rgba(148, 163, 184, 0.14);\n        background: rgba(15, 23, 42, 0.18);\n        padding: 0.65rem 0.8rem;\n    }\n\n    @media (max-width: 767.98px) {\n        .mosaic-panels-toolbar {\n            padding: 0.8rem;\n        }\n\n        .mosaic-panels-toolbar__field,\n        .mosaic-panels-toolbar__meta {\n            width: 100%;\n        }\n\n        .mosaic-panels-toolbar__meta > * {\n            flex: 1 1 auto;\n        }\n\n        .mosaic-panels-card__stats {\n            grid-template-columns: 1fr;\n        }\n    }\n</style>\n\n");
        __builder.OpenElement(1, "div");
        // The caller's classes come first, followed by the class the styles above are scoped to.
        __builder.AddAttribute(2, "class", CssClass + " mosaic-panels-view");
        if (!HideEquipmentSelector)
        {
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "mb-4 space-y-3");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "rounded-[1.2rem] border border-slate-200/80 bg-white/90 p-3 shadow-sm dark:border-slate-700/80 dark:bg-slate-900/60");
            __builder.OpenElement(7, "label");
            __builder.AddAttribute(8, "class", "mb-1 block text-[11px] font-semibold uppercase tracking-[0.18em] text-slate-500 dark:text-slate-400");
            __builder.AddContent(9, localizer["SelectEquipment"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\n                ");
            __builder.OpenComponent<Syncfusion.Blazor.DropDowns.SfDropDownList<Guid?, EquipmentDto>>(11);
            __builder.AddComponentParameter(12, "CssClass", "am-select-control am-select-control--dialog max-w-80");
            // The list comes from AvailableEquipments, so assigned ids limit the choice.
            __builder.AddComponentParameter(13, "DataSource", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IEnumerable<Shared.Model.DTO.Settings.EquipmentDto>>(AvailableEquipments));
            __builder.AddComponentParameter(14, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Guid?>(selectedEquipmentId));
            // The two-way binding only stores the new id; the recalculation happens in
            // OnEquipmentChanged through the ValueChange event below.
            __builder.AddComponentParameter(15, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Guid?>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Guid?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => selectedEquipmentId = __value, selectedEquipmentId))));
            __builder.AddComponentParameter(16, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<Func<Guid?>>>(() => selectedEquipmentId));
            __builder.AddAttribute(17, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListFieldSettings>(18);
                __builder2.AddComponentParameter(19, "Value", "Id");
                __builder2.AddComponentParameter(20, "Text", "NameOfEquipment");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(21, "\n                    ");
                __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListEvents<Guid?, EquipmentDto>>(22);
                // The change event triggers the panel recalculation for the newly chosen
                // equipment.
                __builder2.AddComponentParameter(23, "ValueChange", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, EquipmentDto>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, EquipmentDto>>(this, OnEquipmentChanged)));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
            if (selectedEquipmentId.HasValue)
            {
                // Searches the full session list rather than AvailableEquipments, so the size line
                // shows for any known id.
                EquipmentDto selectedEquipment = System.Linq.Enumerable.FirstOrDefault<EquipmentDto>((System.Collections.Generic.IEnumerable<EquipmentDto>)SessionData.Equipments, (Func<EquipmentDto, bool>)(e => e.Id == selectedEquipmentId.Value));
                if (selectedEquipment != null)
                {
                    __builder.OpenElement(24, "div");
                    __builder.AddAttribute(25, "class", "mt-2 text-xs text-slate-600 dark:text-slate-400");
                    __builder.AddContent(26, selectedEquipment.DisplayStringSizeDataCompact);
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\n            \r\n            \r\n            ");
            __builder.OpenElement(28, "div");
            // Conditions are shown only in the full layout, not in compact mode.
            __builder.OpenComponent<AstroConditions>(29);
            __builder.AddComponentParameter(30, "ShowAdditionalData", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(31, "div");
            __builder.AddAttribute(32, "class", "mb-4 space-y-2");
            // Compact mode has no picker, so this note is its only header content and appears only
            // while the date data is loading.
            if (isDateDataLoading)
            {
                __builder.OpenElement(33, "div");
                __builder.AddAttribute(34, "class", "text-xs text-gray-500 dark:text-gray-400");
                // The Loading text takes the localized "AstronomicalData" string as its format
                // argument.
                __builder.AddContent(35, localizer["Loading", localizer["AstronomicalData"]]);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        // The toolbar and grid appear only once at least one panel has been calculated.
        if (calculatedPanels != null && System.Linq.Enumerable.Any<MosaicPanelInfo>((System.Collections.Generic.IEnumerable<MosaicPanelInfo>)calculatedPanels))
        {
            __builder.OpenElement(36, "div");
            __builder.AddAttribute(37, "class", "mosaic-panels-toolbar mb-3");
            __builder.OpenElement(38, "div");
            __builder.AddAttribute(39, "class", "mosaic-panels-toolbar__field");
            __builder.OpenElement(40, "label");
            __builder.AddAttribute(41, "class", "mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400");
            __builder.AddContent(42, localizer["Date"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(43, "\n                ");
            // The picker shows selectedDate and reports changes; OnCompactDateChanged decides
            // whether data are reloaded.
            __builder.OpenComponent<Syncfusion.Blazor.Calendars.SfDatePicker<DateTime>>(44);
            __builder.AddComponentParameter(45, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<DateTime>(selectedDate));
            __builder.AddComponentParameter(46, "AllowEdit", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder.AddComponentParameter(47, "CssClass", "am-select-control am-select-control--dialog !mt-0 w-full");
            __builder.AddAttribute(48, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Syncfusion.Blazor.Calendars.DatePickerEvents<DateTime>>(49);
                __builder2.AddComponentParameter(50, "ValueChange", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Syncfusion.Blazor.Calendars.ChangedEventArgs<DateTime>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Calendars.ChangedEventArgs<DateTime>>(this, OnCompactDateChanged)));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(51, "\n\n            ");
            __builder.OpenElement(52, "div");
            __builder.AddAttribute(53, "class", "mosaic-panels-toolbar__meta");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(54);
            __builder.AddComponentParameter(55, "CssClass", "am-action-btn");
            __builder.AddComponentParameter(56, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, GetBestPanelsForToday)));
            // Disabled while a ranking runs, so only one ranking is in progress at a time.
            __builder.AddComponentParameter(57, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(isExpandingRow));
            __builder.AddAttribute(58, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(59, "<i class=\"e-icons e-star\"></i> ");
                __builder2.AddContent(60, localizer["BestPanelsForDate"]);
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(61, "\n                ");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(62);
            __builder.AddComponentParameter(63, "CssClass", "am-action-btn am-action-btn--primary");
            __builder.AddComponentParameter(64, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, ExportToCSV)));
            __builder.AddComponentParameter(65, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(calculatedPanels == null || !System.Linq.Enumerable.Any<MosaicPanelInfo>((System.Collections.Generic.IEnumerable<MosaicPanelInfo>)calculatedPanels)));
            __builder.AddAttribute(66, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(67, "<i class=\"e-icons e-export\"></i> ");
                __builder2.AddContent(68, localizer["ExportCSV"]);
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(69, "\n                ");
            __builder.OpenElement(70, "button");
            __builder.AddAttribute(71, "type", "button");
            // Plain buttons serve as toggles; the class, aria-pressed and the On/Off label all
            // follow the same flag.
            __builder.AddAttribute(72, "class", GetFeatureToggleButtonClass(showAltitudeChart));
            __builder.AddAttribute(73, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAltitudeChart));
            __builder.AddAttribute(74, "aria-pressed", showAltitudeChart);
            __builder.OpenElement(75, "span");
            __builder.AddAttribute(76, "class", "mosaic-panels-toggle__label");
            __builder.AddMarkupContent(77, "<i class=\"e-icons e-chart-2d-line\"></i>\n                        ");
            __builder.OpenElement(78, "span");
            __builder.AddContent(79, localizer["AltitudeChart"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(80, "\n                    ");
            __builder.OpenElement(81, "span");
            __builder.AddAttribute(82, "class", "mosaic-panels-toggle__state");
            __builder.AddContent(83, showAltitudeChart ? "On" : "Off");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(84, "\n                ");
            __builder.OpenElement(85, "button");
            __builder.AddAttribute(86, "type", "button");
            __builder.AddAttribute(87, "class", GetFeatureToggleButtonClass(showImagingPossibilities));
            __builder.AddAttribute(88, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, ToggleImagingPossibilities));
            __builder.AddAttribute(89, "aria-pressed", showImagingPossibilities);
            __builder.OpenElement(90, "span");
            __builder.AddAttribute(91, "class", "mosaic-panels-toggle__label");
            __builder.AddMarkupContent(92, "<i class=\"e-icons e-camera\"></i>\n                        ");
            __builder.OpenElement(93, "span");
            __builder.AddContent(94, localizer["ImagingPossibilities"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(95, "\n                    ");
            __builder.OpenElement(96, "span");
            __builder.AddAttribute(97, "class", "mosaic-panels-toggle__state");
            __builder.AddContent(98, showImagingPossibilities ? "On" : "Off");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // The result box renders whenever a ranking has completed, even when it found nothing.
            if (bestPanelsResults != null)
            {
                __builder.OpenElement(99, "div");
                __builder.AddAttribute(100, "class", "mb-4 rounded-[1.1rem] border border-green-200/80 bg-green-50/85 p-4 dark:border-green-800/70 dark:bg-green-950/20");
                __builder.OpenElement(101, "div");
                __builder.AddAttribute(102, "class", "flex items-center justify-between mb-2");
                __builder.OpenElement(103, "h3");
                __builder.AddAttribute(104, "class", "text-sm font-semibold text-green-800 dark:text-green-200");
                __builder.AddMarkupContent(105, "<i class=\"e-icons e-star\"></i> ");
                __builder.AddContent(106, localizer["BestPanelsForDate"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(107, "\n                    ");
                __builder.OpenElement(108, "button");
                __builder.AddAttribute(109, "class", "text-xs text-green-600 hover:text-green-800 dark:text-green-300");
                // Closing sets the list back to null, which hides the box until the next ranking.
                __builder.AddAttribute(110, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => bestPanelsResults = null));
                __builder.AddMarkupContent(111, "<i class=\"e-icons e-close\"></i>");
                __builder.CloseElement();
                __builder.CloseElement();
                if (System.Linq.Enumerable.Any<PanelScore>((System.Collections.Generic.IEnumerable<PanelScore>)bestPanelsResults))
                {
                    __builder.OpenElement(112, "div");
                    __builder.AddAttribute(113, "class", "text-sm space-y-2");
                    // Shows at most the five highest scores, highest first; ties keep their list
                    // order because OrderByDescending is stable.
                    foreach (PanelScore item in System.Linq.Enumerable.Take<PanelScore>((System.Collections.Generic.IEnumerable<PanelScore>)System.Linq.Enumerable.OrderByDescending<PanelScore, double>((System.Collections.Generic.IEnumerable<PanelScore>)bestPanelsResults, (Func<PanelScore, double>)(r => r.Score)), 5))
                    {
                        __builder.OpenElement(114, "div");
                        __builder.AddAttribute(115, "class", "rounded-xl border border-green-200/70 bg-white/65 px-3 py-2 dark:border-green-900/60 dark:bg-slate-950/35");
                        __builder.OpenElement(116, "div");
                        __builder.AddAttribute(117, "class", "font-semibold text-slate-900 dark:text-slate-100");
                        __builder.AddContent(118, "Panel ");
                        __builder.AddContent(119, item.PanelNumber);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(120, "\n                                ");
                        __builder.OpenElement(121, "div");
                        __builder.AddAttribute(122, "class", "mt-1 text-xs text-slate-600 dark:text-slate-300");
                        // Score holds observable hours, shown with one decimal.
                        __builder.AddContent(123, item.Score.ToString("F1"));
                        __builder.AddContent(124, "h observable, ");
                        __builder.AddContent(125, item.MaxAltitude.ToString("F0"));
                        __builder.AddMarkupContent(126, "° max altitude");
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                else
                {
                    // Shown when a ranking finished but every panel had zero minutes, no entry or
                    // an error.
                    __builder.AddMarkupContent(127, "<div class=\"text-sm text-slate-600 dark:text-slate-300\">\n                        No panels have useful observable time for the selected date.\n                    </div>");
                }
                __builder.CloseElement();
            }
            __builder.OpenElement(128, "div");
            __builder.AddAttribute(129, "class", "mosaic-panels-grid");
            // Cards appear in ascending panel number, whatever order the JavaScript returned them
            // in.
            foreach (MosaicPanelInfo panel in GetPanelsInMosaicOrder())
            {
                __builder.OpenElement(130, "div");
                __builder.AddAttribute(131, "class", "mosaic-panels-card transition-shadow hover:shadow-lg");
                __builder.OpenElement(132, "div");
                __builder.AddAttribute(133, "class", "mosaic-panels-card__header cursor-pointer p-3");
                // The lambda captures this iteration's panel, so each header toggles its own card.
                __builder.AddAttribute(134, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => TogglePanelExpansion(panel.PanelNumber)));
                __builder.OpenElement(135, "div");
                __builder.AddAttribute(136, "class", "flex items-center justify-between gap-3");
                __builder.OpenElement(137, "div");
                __builder.AddAttribute(138, "class", "min-w-0");
                __builder.OpenElement(139, "div");
                __builder.AddAttribute(140, "class", "text-sm font-semibold text-slate-900 dark:text-white");
                __builder.AddContent(141, "Panel ");
                __builder.AddContent(142, panel.PanelNumber);
                __builder.CloseElement();
                __builder.AddMarkupContent(143, "\n                                ");
                __builder.OpenElement(144, "div");
                __builder.AddAttribute(145, "class", "mt-1 text-xs text-slate-600 dark:text-slate-300");
                __builder.AddContent(146, "Tap to ");
                __builder.AddContent(147, expandedPanels.Contains(panel.PanelNumber) ? "collapse" : "expand");
                __builder.AddContent(148, " details");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(149, "\n                            ");
                __builder.OpenElement(150, "i");
                __builder.AddAttribute(151, "class", "e-icons " + (expandedPanels.Contains(panel.PanelNumber) ? "e-chevron-up" : "e-chevron-down"));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(152, "\n                        ");
                __builder.OpenElement(153, "div");
                __builder.AddAttribute(154, "class", "mosaic-panels-card__stats mt-3");
                // Stops clicks on the coordinate stats from reaching the header, so selecting
                // values there does not toggle the card.
                __builder.AddEventStopPropagationAttribute(155, "onclick", true);
                __builder.OpenElement(156, "div");
                __builder.AddAttribute(157, "class", "mosaic-panels-card__stat");
                __builder.AddMarkupContent(158, "<div class=\"text-[10px] font-semibold uppercase tracking-[0.14em] text-slate-500 dark:text-slate-400\">RA</div>\n                                ");
                __builder.OpenElement(159, "div");
                __builder.AddAttribute(160, "class", "mt-1 text-sm font-medium text-slate-900 dark:text-white");
                __builder.AddContent(161, panel.DisplayRa);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(162, "\n                            ");
                __builder.OpenElement(163, "div");
                __builder.AddAttribute(164, "class", "mosaic-panels-card__stat");
                __builder.AddMarkupContent(165, "<div class=\"text-[10px] font-semibold uppercase tracking-[0.14em] text-slate-500 dark:text-slate-400\">Dec</div>\n                                ");
                __builder.OpenElement(166, "div");
                __builder.AddAttribute(167, "class", "mt-1 text-sm font-medium text-slate-900 dark:text-white");
                __builder.AddContent(168, panel.DisplayDec);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(169, "\n                            ");
                __builder.OpenElement(170, "div");
                __builder.AddAttribute(171, "class", "mosaic-panels-card__stat");
                __builder.AddMarkupContent(172, "<div class=\"text-[10px] font-semibold uppercase tracking-[0.14em] text-slate-500 dark:text-slate-400\">PA</div>\n                                ");
                __builder.OpenElement(173, "div");
                __builder.AddAttribute(174, "class", "mt-1 text-sm font-medium text-slate-900 dark:text-white");
                __builder.AddContent(175, panel.PA.ToString("F2"));
                __builder.AddMarkupContent(176, "°");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                // Details are built only for open cards, so closed cards create no chart or
                // imaging components.
                if (expandedPanels.Contains(panel.PanelNumber))
                {
                    __builder.OpenElement(177, "div");
                    __builder.AddAttribute(178, "class", "space-y-3 p-3");
                    // Both the chart and the imaging data need an observatory; without one, an
                    // open card only shows a prompt.
                    if (SessionData.SelectedObservatory != null)
                    {
                        if (showAltitudeChart)
                        {
                            __builder.OpenElement(179, "div");
                            __builder.OpenElement(180, "h4");
                            __builder.AddAttribute(181, "class", "mb-2 text-xs font-semibold uppercase tracking-[0.14em] text-slate-500 dark:text-slate-400");
                            __builder.AddContent(182, localizer["AltitudeChart"]);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(183, "\n                                        ");
                            __builder.OpenComponent<LightweightAltitudeChart>(184);
                            // CreateDsoFromPanel returns the same cached object on every render,
                            // so the chart receives a stable parameter.
                            __builder.AddComponentParameter(185, "DeepSkyObject", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<DeepSkyObjectDto>(CreateDsoFromPanel(panel)));
                            // The chart window runs from noon to noon around the session's
                            // astronomical date.
                            __builder.AddComponentParameter(186, "StartTime", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<DateTime?>(GetChartStartTime()));
                            __builder.AddComponentParameter(187, "EndTime", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<DateTime?>(GetChartEndTime()));
                            __builder.AddComponentParameter(188, "Height", "220px");
                            __builder.AddComponentParameter(189, "ShowMoonDistance", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                            // Keying by panel number keeps each chart's component instance tied to
                            // its panel as cards open and close.
                            __builder.SetKey($"panel-{panel.PanelNumber}-chart");
                            __builder.CloseComponent();
                            __builder.CloseElement();
                        }
                        if (showImagingPossibilities)
                        {
                            __builder.OpenElement(190, "div");
                            __builder.OpenElement(191, "h4");
                            __builder.AddAttribute(192, "class", "mb-2 text-xs font-semibold uppercase tracking-[0.14em] text-slate-500 dark:text-slate-400");
                            __builder.AddContent(193, localizer["ImagingPossibilities"]);
                            __builder.CloseElement();
                            // A spinner replaces the card while either the three-month or the
                            // full-year load is running.
                            if (IsPanelImagingDataLoading(panel.PanelNumber))
                            {
                                __builder.OpenElement(194, "div");
                                __builder.AddAttribute(195, "class", "text-center py-4");
                                __builder.OpenElement(196, "div");
                                __builder.AddAttribute(197, "class", "spinner-border spinner-border-sm");
                                __builder.AddAttribute(198, "role", "status");
                                __builder.OpenElement(199, "span");
                                __builder.AddAttribute(200, "class", "sr-only");
                                __builder.AddContent(201, localizer["Loading"]);
                                __builder.AddContent(202, "...");
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.AddMarkupContent(203, "\n                                                ");
                                __builder.OpenElement(204, "div");
                                __builder.AddAttribute(205, "class", "mt-2 text-xs text-slate-500 dark:text-slate-400");
                                __builder.AddContent(206, localizer["LoadingPanelData"]);
                                __builder.CloseElement();
                                __builder.CloseElement();
                            }
                            else
                            {
                                // IsLoading is fixed to false because the spinner branch above
                                // already covers loading.
                                __builder.OpenComponent<ImagingPossibilitiesCard>(207);
                                // May be null when nothing has been stored for this panel yet, for
                                // example when the card was opened before an observatory was
                                // selected.
                                __builder.AddComponentParameter(208, "ImagingPossibilities", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<List<DailyImagingPossibility>>(GetPanelImagingPossibilities(panel)));
                                __builder.AddComponentParameter(209, "IsLoading", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                                // The button disappears once a one-year load has succeeded for
                                // this panel.
                                __builder.AddComponentParameter(210, "ShowLoadFullYearButton", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!IsFullYearLoaded(panel.PanelNumber)));
                                // The lambda captures this panel, so the button loads the full
                                // year for its own card.
                                __builder.AddComponentParameter(211, "OnLoadFullYear", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => LoadFullYearForPanel(panel))));
                                __builder.CloseComponent();
                            }
                            __builder.CloseElement();
                        }
                    }
                    else
                    {
                        __builder.OpenElement(212, "div");
                        __builder.AddAttribute(213, "class", "text-xs text-gray-500 dark:text-gray-400");
                        __builder.AddContent(214, localizer["SelectObservatoryToViewData"]);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        else if (selectedEquipmentId.HasValue)
        {
            // Equipment is selected but no panels exist yet, as while CalculatePanelsForEquipment
            // awaits the JavaScript; a calculation that returns nothing leaves this spinner
            // showing.
            __builder.OpenElement(215, "div");
            __builder.AddAttribute(216, "class", "text-center py-4");
            __builder.OpenElement(217, "div");
            __builder.AddAttribute(218, "class", "spinner-border");
            __builder.AddAttribute(219, "role", "status");
            __builder.OpenElement(220, "span");
            __builder.AddAttribute(221, "class", "sr-only");
            __builder.AddContent(222, localizer["Loading"]);
            __builder.AddContent(223, "...");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            // Reached when no equipment is selected, for example when the available equipment list
            // is empty.
            __builder.OpenElement(224, "div");
            __builder.AddAttribute(225, "class", "text-xs text-gray-500 dark:text-gray-400 text-center py-2");
            __builder.AddContent(226, localizer["SelectEquipmentToCalculatePanels"]);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// Setup runs after the first render because it needs JavaScript interop and preference
    /// storage. Both preference reads start before either is awaited, so they run concurrently
    /// while the observatory and date are set. Equipment selection and the first panel calculation
    /// happen only when nothing is selected yet.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Compact mode starts with both sections off unless a stored preference says
            // otherwise; the full layout defaults to on.
            bool defaultToggleState = !HideEquipmentSelector;
            Task<bool> altitudePreferenceTask = UserPreferenceService.GetPreferenceAsync(
                ShowAltitudeChartKey,
                defaultToggleState);
            Task<bool> imagingPreferenceTask = UserPreferenceService.GetPreferenceAsync(
                ShowImagingPossibilitiesKey,
                defaultToggleState);

            // Writes the observatory into the injected SessionData rather than keeping it locally,
            // so it becomes the observatory the chart and imaging loads read.
            if (HideEquipmentSelector && ObservatoryId.HasValue)
            {
                var observatory = SessionData.Observatories?.FirstOrDefault(o => o.Id == ObservatoryId.Value);
                if (observatory != null)
                {
                    SessionData.SetSelectedObservatory(observatory);
                }
            }

            // Seeds the toolbar date from the current astronomical data, falling back to today's
            // local date.
            selectedDate = SessionData.CurrentAstronomicalData?.Date ?? DateTime.Today;
            showAltitudeChart = await altitudePreferenceTask;
            showImagingPossibilities = await imagingPreferenceTask;

            if (!selectedEquipmentId.HasValue && AvailableEquipments.Any())
            {
                selectedEquipmentId = AvailableEquipments.First().Id;
                // Awaited, so the JavaScript calculation finishes before the explicit render
                // below.
                await CalculatePanelsForEquipment(selectedEquipmentId.Value);
            }

            if (HideEquipmentSelector)
            {
                // Not awaited. With forceReload false it returns at once when the loaded data
                // already match the date and observatory; if it is still fetching, the render
                // below shows the loading note.
                _ = EnsureCompactAstronomicalDataLoadedAsync(false);
            }

            // State changed after the first render is not rendered automatically, so one explicit
            // render shows the preferences, selection and panels.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Sets the flag before persisting, so the re-render after the click already reflects it.
    /// </summary>
    private async Task OnShowAltitudeChartChanged(bool value)
    {
        showAltitudeChart = value;
        await UserPreferenceService.SetPreferenceAsync(ShowAltitudeChartKey, value, true);
    }

    /// <summary>
    /// Persists the new state. When the section is turned on, it starts loads for open cards that
    /// have neither data nor a request in flight, such as cards expanded while the section was off.
    /// </summary>
    private async Task OnShowImagingPossibilitiesChanged(bool value)
    {
        showImagingPossibilities = value;
        await UserPreferenceService.SetPreferenceAsync(ShowImagingPossibilitiesKey, value, true);

        if (value && calculatedPanels != null)
        {
            // Iterates a copy of the set, so the loop is unaffected if the set changes during it.
            foreach (var panelNumber in expandedPanels.ToList())
            {
                var panel = calculatedPanels.FirstOrDefault(p => p.PanelNumber == panelNumber);
                if (panel != null && !loadedPanels.Contains(panelNumber) && !loadingPanels.Contains(panelNumber))
                {
                    // Fire-and-forget: each load renders its spinner and its result by itself.
                    _ = LoadPanelImagingPossibilities(panel);
                }
            }
        }
    }

    /// <summary>
    /// Adds the active modifier when the feature is on; both variants keep the toggle layout class.
    /// </summary>
    private string GetFeatureToggleButtonClass(bool isEnabled)
    {
        return isEnabled
            ? "am-action-btn am-action-btn--active mosaic-panels-toggle"
            : "am-action-btn mosaic-panels-toggle";
    }

    /// <summary>
    /// Both toggles go through the persisting handlers, so clicks and stored preferences stay in
    /// step.
    /// </summary>
    private Task ToggleAltitudeChart() => OnShowAltitudeChartChanged(!showAltitudeChart);

    private Task ToggleImagingPossibilities() => OnShowImagingPossibilitiesChanged(!showImagingPossibilities);

    /// <summary>
    /// A cleared selection (null) keeps the current panels in place.
    /// </summary>
    private async Task OnEquipmentChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, EquipmentDto> args)
    {
        if (args.Value.HasValue)
        {
            await CalculatePanelsForEquipment(args.Value.Value);
        }
    }

    /// <summary>
    /// Derives the field of view from the equipment and hands it, with the target and mosaic
    /// parameters, to the JavaScript calculateMosaicPanels. Each returned element becomes a
    /// MosaicPanelInfo with formatted coordinates and a DSO. An unknown id returns before any
    /// render. A null or empty result leaves the previous panels and caches untouched. A missing
    /// property makes GetProperty throw, and the exception reaches the caller.
    /// </summary>
    private async Task CalculatePanelsForEquipment(Guid equipmentId)
    {
        // Get equipment FOV
        var equipment = SessionData.Equipments.FirstOrDefault(e => e.Id == equipmentId);
        if (equipment == null) return;

        // The width and height of the field of view are forwarded in that order.
        var fovInfo = equipment.CalculateEquipmentFOV();
        double fovWidth = fovInfo.Width;
        double fovHeight = fovInfo.Height;

        // Calculate panel coordinates using existing JS function
        var jsResult = await JSRuntime.InvokeAsync<object[]>(
            "calculateMosaicPanels",
            TargetRA * 15, // Convert RA from hours to degrees
            TargetDec,
            fovWidth,
            fovHeight,
            MosaicPanelsX,
            MosaicPanelsY,
            MosaicOverlapPercent,
            TargetPA,
            MosaicUseRotator
        );

        // All of the clearing and rebuilding below runs only for a non-empty result, so an empty
        // calculation keeps the previous layout on screen.
        if (jsResult != null && jsResult.Length > 0)
        {
            // Per-panel caches are keyed only by panel number, so they are cleared here. After
            // recomputing, each panel loads its data again for the new layout.
            expandedPanels.Clear();
            panelImagingData.Clear();
            loadedPanels.Clear();
            fullYearLoadedPanels.Clear();
            // Old rankings refer to the previous layout, so they are dropped as well.
            bestPanelsResults = null;
            calculatedPanels = new List<MosaicPanelInfo>();

            foreach (var item in jsResult)
            {
                // JS interop deserialises untyped results as JsonElement, so properties are read
                // by name; elements of any other type are skipped.
                if (item is System.Text.Json.JsonElement element)
                {
                    var panel = new MosaicPanelInfo
                    {
                        PanelNumber = element.GetProperty("index").GetInt32() + 1, // Convert from 0-indexed to 1-indexed
                        RA = element.GetProperty("ra").GetDouble(),
                        Dec = element.GetProperty("dec").GetDouble(),
                        PA = element.GetProperty("rotation").GetDouble()
                    };
                    // Coordinates are formatted once here in the session's coordinate format; a
                    // later format change shows only after the panels are recalculated.
                    panel.DisplayRa = Shared.Services.Helper.CoordinateHelper.FormatRa(
                        panel.RA,
                        SessionData.CurrentCoordinateFormat,
                        0);
                    panel.DisplayDec = Shared.Services.Helper.CoordinateHelper.FormatDec(
                        panel.Dec,
                        SessionData.CurrentCoordinateFormat,
                        0);
                    // A fresh Guid per panel and per calculation gives each panel its own DSO
                    // identity for the chart and imaging services.
                    panel.DeepSkyObject = new DeepSkyObjectDto
                    {
                        Id = Guid.NewGuid(),
                        RightAscension = panel.RA,
                        Declination = panel.Dec,
                        Identifier = $"Panel {panel.PanelNumber}"
                    };

                    calculatedPanels.Add(panel);
                }
            }
        }

        // Also reached with an empty result, so the spinner or prompt is evaluated again.
        StateHasChanged();
    }

    /// <summary>
    /// Returns 12:00 on the session's astronomical date, or on today's UTC date when none is
    /// loaded. With GetChartEndTime, a session date D gives a window from D 12:00 to D+1 12:00. The
    /// local variable shadows the selectedDate field, which is not read here.
    /// </summary>
    private DateTime GetChartStartTime()
    {
        var selectedDate = SessionData.CurrentAstronomicalData?.Date ?? DateTime.UtcNow.Date;
        return selectedDate.Date.AddHours(12);
    }

    private DateTime GetChartEndTime()
    {
        // Exactly 24 hours after the start, so the chart spans one night from noon to noon.
        return GetChartStartTime().AddHours(24);
    }

    /// <summary>
    /// Returns the panel's cached DSO, creating and storing one on first use, so repeated renders
    /// pass the same object and Id to the chart and the imaging calls.
    /// </summary>
    private DeepSkyObjectDto CreateDsoFromPanel(MosaicPanelInfo panel)
    {
        return panel.DeepSkyObject ?? (panel.DeepSkyObject = new DeepSkyObjectDto
        {
            Id = Guid.NewGuid(),
            RightAscension = panel.RA,
            Declination = panel.Dec,
            Identifier = $"Panel {panel.PanelNumber}"
        });
    }

    /// <summary>
    /// Loads three months of daily imaging possibilities for one panel, starting from today's UTC
    /// date. The panel is marked as loading and rendered before the await, so the card shows a
    /// spinner. On success the list is stored and the panel marked loaded; on failure an empty list
    /// is stored but the panel stays unloaded, so reopening the card retries.
    /// </summary>
    private async Task LoadPanelImagingPossibilities(MosaicPanelInfo panel)
    {
        // Without an observatory nothing is stored or marked, and the card shows the observatory
        // prompt instead.
        if (SessionData.SelectedObservatory == null) return;

        loadingPanels.Add(panel.PanelNumber);
        StateHasChanged();

        try
        {
            var startDate = DateTime.UtcNow.Date;
            // Three calendar months ahead, e.g. from the 15th of one month to the 15th of the
            // month three later.
            var endDate = startDate.AddMonths(3);
            var targetDso = CreateDsoFromPanel(panel);

            var possibilities = await ImagingPossibilitiesService.CalculateImagingPossibilitiesAsync(
                targetDso,
                SessionData.SelectedObservatory,
                startDate,
                endDate,
                SessionData.FilterMoonAvoidanceProfiles,
                SessionData.AvailableMoonAvoidanceProfiles);

            // A null result is stored as an empty list, so the card receives data instead of null.
            panelImagingData[panel.PanelNumber] = possibilities?.ToList() ?? new List<DailyImagingPossibility>();
            loadedPanels.Add(panel.PanelNumber);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading imaging possibilities for panel {panel.PanelNumber}: {ex.Message}");
            panelImagingData[panel.PanelNumber] = new List<DailyImagingPossibility>();
        }
        finally
        {
            // Runs after success or failure, so the spinner always gives way to the card.
            loadingPanels.Remove(panel.PanelNumber);
            StateHasChanged();
        }
    }

    /// <summary>
    /// Read by the grid to choose between the spinner and the imaging card.
    /// </summary>
    private bool IsPanelImagingDataLoading(int panelNumber)
    {
        return loadingPanels.Contains(panelNumber);
    }

    /// <summary>
    /// Collapsing only removes the number; loaded data stay cached, so reopening shows them without
    /// another request. Expanding starts a load only when the imaging section is visible and the
    /// panel has neither data nor a request in flight. Otherwise OnShowImagingPossibilitiesChanged
    /// starts the load once the section is turned on.
    /// </summary>
    private async Task TogglePanelExpansion(int panelNumber)
    {
        if (expandedPanels.Contains(panelNumber))
        {
            expandedPanels.Remove(panelNumber);
            StateHasChanged();
        }
        else
        {
            expandedPanels.Add(panelNumber);

            if (showImagingPossibilities)
            {
                var panel = calculatedPanels?.FirstOrDefault(p => p.PanelNumber == panelNumber);
                if (panel != null && !loadedPanels.Contains(panelNumber) && !loadingPanels.Contains(panelNumber))
                {
                    // Not awaited, so the card opens at once while the load renders its spinner
                    // and result by itself.
                    _ = LoadPanelImagingPossibilities(panel);
                }
            }

            StateHasChanged();
        }
    }

    /// <summary>
    /// One ranked panel: Score holds observable hours and MaxAltitude holds the single altitude
    /// sample taken in GetBestPanelsForToday.
    /// </summary>
    private class PanelScore
    {
        public int PanelNumber { get; set; }
        public double Score { get; set; }
        public double MaxAltitude { get; set; }
    }

    /// <summary>
    /// Ignores a null argument; otherwise it always forces a reload, which
    /// EnsureCompactAstronomicalDataLoadedAsync performs only in compact mode.
    /// </summary>
    private async Task OnCompactDateChanged(Syncfusion.Blazor.Calendars.ChangedEventArgs<DateTime> args)
    {
        if (args == null)
            return;

        selectedDate = args.Value;
        await EnsureCompactAstronomicalDataLoadedAsync(true);
    }

    /// <summary>
    /// Fetches one astronomical data point for selectedDate and the current observatory, in compact
    /// mode only. Without forceReload it first asks SessionData whether the loaded data differ from
    /// that date and observatory, and skips the request if they match. The loading flag surrounds
    /// the awaited call so the compact header shows its note.
    /// </summary>
    private async Task EnsureCompactAstronomicalDataLoadedAsync(bool forceReload)
    {
        if (!HideEquipmentSelector)
        {
            return;
        }

        if (!forceReload &&
            !SessionData.HasDifferentAstroData(selectedDate, SessionData.CurrentObservatoryId))
        {
            return;
        }

        isDateDataLoading = true;
        await AstronomyApiService.LoadSingleAstronomicalDataPointForCurrentObservatoryAndSessionDate(selectedDate);
        isDateDataLoading = false;
        // Renders the cleared flag and the new data, since the call may have been started without
        // being awaited.
        StateHasChanged();
    }

    /// <summary>
    /// One panel as produced by the panel calculation: a 1-based number, centre coordinates and
    /// rotation, display strings and a DSO cached on first use. PanelNumber is the key of every
    /// per-panel cache in the component.
    /// </summary>
    public class MosaicPanelInfo
    {
        public int PanelNumber { get; set; }
        public double RA { get; set; }
        public double Dec { get; set; }
        public double PA { get; set; }
        public DeepSkyObjectDto? DeepSkyObject { get; set; }
        public string DisplayRa { get; set; } = "";
        public string DisplayDec { get; set; } = "";
    }

    /// <summary>
    /// Returns the panels ordered by number without reordering the stored list; null yields an
    /// empty sequence.
    /// </summary>
    private IEnumerable<MosaicPanelInfo> GetPanelsInMosaicOrder()
    {
        if (calculatedPanels == null) return Enumerable.Empty<MosaicPanelInfo>();
        return calculatedPanels.OrderBy(p => p.PanelNumber);
    }

    private bool IsFullYearLoaded(int panelNumber)
    {
        return fullYearLoadedPanels.Contains(panelNumber);
    }

    /// <summary>
    /// Replaces the panel's data with one year of possibilities from today's UTC date, reusing the
    /// loading set for the spinner. Success marks the panel as full-year loaded, which hides the
    /// button. Failure only logs, so the earlier three-month data stay and the button remains for
    /// another try.
    /// </summary>
    private async Task LoadFullYearForPanel(MosaicPanelInfo panel)
    {
        if (SessionData.SelectedObservatory == null)
            return;

        loadingPanels.Add(panel.PanelNumber);
        StateHasChanged();

        try
        {
            var startDate = DateTime.UtcNow.Date;
            // One calendar year from today's UTC date, four times the default three-month range.
            var endDate = startDate.AddYears(1);
            var targetDso = CreateDsoFromPanel(panel);

            var possibilities = await ImagingPossibilitiesService.CalculateImagingPossibilitiesAsync(
                targetDso,
                SessionData.SelectedObservatory,
                startDate,
                endDate,
                SessionData.FilterMoonAvoidanceProfiles,
                SessionData.AvailableMoonAvoidanceProfiles);

            panelImagingData[panel.PanelNumber] = possibilities?.ToList() ?? new List<DailyImagingPossibility>();
            fullYearLoadedPanels.Add(panel.PanelNumber);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading full year for panel {panel.PanelNumber}: {ex.Message}");
        }
        finally
        {
            loadingPanels.Remove(panel.PanelNumber);
            StateHasChanged();
        }
    }

    /// <summary>
    /// Ranks panels for the session's astronomical date, or today's UTC date. For each panel in
    /// turn, one day of imaging possibilities is requested, and the first entry's imaging minutes
    /// become the score in hours; e.g. 270 minutes gives 4.5. Panels with no entry or zero minutes
    /// are left out. An error on one panel is logged and the loop continues, while an error outside
    /// the loop keeps the previous results.
    /// </summary>
    private async Task GetBestPanelsForToday()
    {
        if (calculatedPanels == null || SessionData.SelectedObservatory == null)
        {
            System.Console.WriteLine("Cannot calculate best panels: missing panels or observatory");
            return;
        }

        // Disables the ranking button and renders before the sequential awaits start.
        isExpandingRow = true;
        StateHasChanged();

        try
        {
            var panelScores = new List<PanelScore>();
            // Truncated to midnight so the one-day request starts at the beginning of the date.
            var now = SessionData.CurrentAstronomicalData?.Date.Date ?? DateTime.UtcNow.Date;

            System.Console.WriteLine($"Calculating best panels for {calculatedPanels.Count} panels");

            foreach (var panel in calculatedPanels)
            {
                try
                {
                    var targetDso = CreateDsoFromPanel(panel);
                    var possibilities = await ImagingPossibilitiesService.CalculateImagingPossibilitiesAsync(
                        targetDso,
                        SessionData.SelectedObservatory,
                        now,
                        now.AddDays(1),
                        SessionData.FilterMoonAvoidanceProfiles,
                        SessionData.AvailableMoonAvoidanceProfiles);

                    // The request covers one day, so its first entry is taken as that date's
                    // result; a null or empty result counts as zero minutes.
                    var todayPossibility = possibilities?.FirstOrDefault();
                    System.Console.WriteLine($"Panel {panel.PanelNumber}: {todayPossibility?.TotalImagingMinutes ?? 0} minutes");

                    if (todayPossibility != null && todayPossibility.TotalImagingMinutes > 0)
                    {
                        double totalHours = todayPossibility.TotalImagingMinutes / 60.0;

                        // now is midnight at the start of the date, so adding 24 hours samples the
                        // altitude at the midnight that ends it; that one sample is what the box
                        // shows as max altitude.
                        var midnight = now.AddHours(24);
                        var altAzResult = await AstronomyService.CalculateAltitudeAzimuthAsync(
                            panel.RA,
                            panel.Dec,
                            SessionData.SelectedObservatory.Latitude,
                            SessionData.SelectedObservatory.Longitude,
                            midnight);

                        double maxAltitude = altAzResult.altitude;

                        panelScores.Add(new PanelScore
                        {
                            PanelNumber = panel.PanelNumber,
                            Score = totalHours,
                            MaxAltitude = maxAltitude
                        });
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine($"Error calculating panel {panel.PanelNumber}: {ex.Message}");
                }
            }

            System.Console.WriteLine($"Found {panelScores.Count} panels with imaging time");

            // Both branches yield a list; an empty one makes the box show its message instead of
            // staying hidden.
            bestPanelsResults = panelScores.Any() ? panelScores : new List<PanelScore>();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Error calculating best panels: {ex.Message}");
            System.Console.WriteLine($"Stack trace: {ex.StackTrace}");
        }
        finally
        {
            // Runs even after an error, so the ranking button is always enabled again.
            isExpandingRow = false;
            StateHasChanged();
        }
    }

    private List<DailyImagingPossibility> GetPanelImagingPossibilities(MosaicPanelInfo panel)
    {
        // Returns null when no data have been stored for the panel.
        return panelImagingData.GetValueOrDefault(panel.PanelNumber);
    }

    /// <summary>
    /// Writes one semicolon-separated row per panel in panel-number order and passes the UTF-8
    /// text, base64-encoded, to the JavaScript downloadFile function. It needs panels and a
    /// selected equipment; otherwise it returns without output. Any failure, including in the
    /// download call, is only logged.
    /// </summary>
    private async Task ExportToCSV()
    {
        if (calculatedPanels == null || !calculatedPanels.Any() || !selectedEquipmentId.HasValue)
            return;

        try
        {
            var equipment = SessionData.Equipments?.FirstOrDefault(e => e.Id == selectedEquipmentId.Value);
            // An id missing from the session list still exports, with "Equipment" in the file
            // name.
            var equipmentName = equipment?.NameOfEquipment ?? "Equipment";

            // Build CSV content
            var sb = new System.Text.StringBuilder();
            // Semicolons separate the fields, so commas inside formatted coordinates do not split
            // a field.
            sb.AppendLine("Panel;X_Index;Y_Index;RA;Dec;Rotation_Degrees");

            foreach (var panel in calculatedPanels.OrderBy(p => p.PanelNumber))
            {
                // Calculate X and Y indices from panel number
                var xIndex = ((panel.PanelNumber - 1) % MosaicPanelsX) + 1;
                // Treats the numbering as row-major with MosaicPanelsX panels per row: with 3
                // columns, panel 5 gives (5-1)%3+1 = 2 and (5-1)/3+1 = 2. A MosaicPanelsX of 0
                // throws here and ends in the catch below.
                var yIndex = ((panel.PanelNumber - 1) / MosaicPanelsX) + 1;

                var raFormatted = Shared.Services.Helper.CoordinateHelper.FormatRa(
                    panel.RA,
                    SessionData.CurrentCoordinateFormat,
                    0);
                var decFormatted = Shared.Services.Helper.CoordinateHelper.FormatDec(
                    panel.Dec,
                    SessionData.CurrentCoordinateFormat,
                    0);

                // PA is written with two decimals; coordinates use the session's coordinate format
                // at the time of export.
                sb.AppendLine($"{panel.PanelNumber};{xIndex};{yIndex};{raFormatted};{decFormatted};{panel.PA:F2}");
            }

            var targetNameStr = TargetName?.Replace(" ", "_") ?? "Target";
            var equipmentStr = equipmentName.Replace(" ", "_");
            // The date in the file name is local time, while imaging ranges elsewhere start from
            // UTC dates.
            var filename = $"mosaic_{targetNameStr}_{equipmentStr}_{DateTime.Now:yyyy-MM-dd}.csv";

            // Save file using JS
            var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(sb.ToString()));
            // The file content travels as base64 text, so the JavaScript side decodes it before
            // the download.
            await JSRuntime.InvokeVoidAsync("downloadFile", filename, base64, "text/csv");
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Error exporting CSV: {ex.Message}");
        }
    }
}
