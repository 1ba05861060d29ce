/*
 * Builds in code a panel listing the equipment field-of-view overlays a parent passes in, and lets
 * the user show, hide, lock, rotate, copy, remove and edit each one, or turn its sky position into
 * a bookmark or a scheduled target. Most actions are handed back to the parent through
 * EventCallback parameters, usually followed by a call to OnUpdateEquipmentOverlaysOnMap so the
 * map redraws. Editing works on a deep copy in _editingEquipment, with a second copy kept as a
 * backup. Edited values are written into the live list entry for preview, then either saved
 * through OnUpdateEquipmentAsync or rolled back from the backup. The edited row, the open menu and
 * the row showing compact rotation are each held in one id field, so at most one of each exists at
 * a time.
 */
using System.Linq.Expressions;
using Blazor.Model.SessionData;
using Blazor.Model.ViewModel;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Master;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;

/// <summary>
/// All markup comes from BuildRenderTree and its helpers; the private fields declared next to each
/// group of methods hold the UI state those helpers read while rendering.
/// </summary>
public class EquipmentFovComponent : ApplicationComponentBase
{
    /// <summary>
    /// Used only by HandleOldCreateTargetListFromDialog, which creates a target list item from the
    /// coordinates of the selected overlay.
    /// </summary>
    [Inject] private ITargetListItemApiService TargetListItemService { get; set; } = null!;
    [Inject] private ITargetApiService TargetService { get; set; } = null!;
    /// <summary>
    /// Source of the user's equipment for the selection dialog, which offers only the entries whose
    /// ShowAsOverlay is false.
    /// </summary>
    [Inject] private Blazor.Model.SessionData.SessionData SessionData { get; set; } = null!;
    /// <summary>
    /// Used by the selection dialog's link button to leave this panel and open the equipment
    /// settings route.
    /// </summary>
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    /// <summary>
    /// Localizes the text of the equipment selection dialog; the list rows and the editor use fixed
    /// English strings.
    /// </summary>
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;
    // Parameters for equipment management
    [Parameter] public List<EquipmentDto> EquipmentOverlays { get; set; } = new();
    /// <summary>
    /// When false, the bookmark button renders disabled, its tooltip explains the paid plan, and
    /// ToggleEquipmentBookmarkMenu and both Show…Dialog methods return early, so the action is
    /// blocked in more than one place.
    /// </summary>
    [Parameter] public bool AllowPaidActions { get; set; } = true;
    /// <summary>
    /// Raised by the eye button on a list row; the component itself does not flip IsOverlayVisible
    /// for rows outside the editor.
    /// </summary>
    [Parameter] public EventCallback<EquipmentDto> OnToggleEquipmentOverlayVisibility { get; set; }
    [Parameter] public EventCallback<EquipmentDto> OnRemoveEquipmentOverlay { get; set; }
    [Parameter] public EventCallback<EquipmentDto> OnAddEquipmentAsOverlay { get; set; }
    /// <summary>
    /// Parameterless redraw request. It is raised after nearly every change to an overlay's
    /// geometry, colour, lock or mosaic settings, often right after the live EquipmentDto has been
    /// mutated in place.
    /// </summary>
    [Parameter] public EventCallback OnUpdateEquipmentOverlaysOnMap { get; set; }
    /// <summary>
    /// Synchronous provider of the map's current coordinates. It may be absent or return null. It
    /// is called while rendering each row (HasOverlayCoordinates) as well as when locking and when
    /// building bookmark targets.
    /// </summary>
    [Parameter] public Func<SkyAtlasComponent.CoordinateData>? OnGetCurrentCoordinates { get; set; }
    /// <summary>
    /// Persists one EquipmentDto. The editor passes its working copy; lock toggles and compact
    /// rotation pass the live list entry itself.
    /// </summary>
    [Parameter] public EventCallback<EquipmentDto> OnUpdateEquipmentAsync { get; set; }
    /// <summary>
    /// Raised by the Export CSV button in the editor's mosaic card, with the working copy of the
    /// equipment.
    /// </summary>
    [Parameter] public EventCallback<EquipmentDto> OnExportMosaicCSV { get; set; }
    /// <summary>
    /// Receives a freshly built EquipmentDto with new ids, produced by CopyEquipmentOverlay; it is
    /// raised only when a handler is attached.
    /// </summary>
    [Parameter] public EventCallback<EquipmentDto> OnCopyEquipmentOverlay { get; set; }

    // Navigation event for going to coordinates
    [Parameter] public EventCallback<(double ra, double dec)> OnGoToCoordinates { get; set; }
    /// <summary>
    /// The third tuple value is computed in GoToLockedPosition as the larger side of the overlay,
    /// or of the whole mosaic, times 1.5.
    /// </summary>
    [Parameter] public EventCallback<(double ra, double dec, double fovArcmin)> OnGoToCoordinatesWithFov { get; set; }

    // New parameter for repositioning equipment overlay
    [Parameter] public EventCallback<EquipmentDto> OnRepositionEquipmentOverlay { get; set; }

    // Rotation and Mosaic mode events
    [Parameter] public EventCallback<(bool isActive, EquipmentDto? equipment)> OnRotationModeChanged { get; set; }
    /// <summary>
    /// Raised with true when a row's mosaic mode is turned on from the actions menu and with false
    /// when it is turned off. ResetMosaicState clears the mode without raising it.
    /// </summary>
    [Parameter] public EventCallback<(bool isActive, EquipmentDto? equipment)> OnMosaicModeChanged { get; set; }

    // Parameter to control rotation control visibility
    [Parameter] public bool HideRotationControls { get; set; }

    // Local state for equipment selection dialog
    private bool ShowEquipmentSelectionDialog { get; set; } = false;

    // Dialog state and references
    private bool isEditTargetDialogVisible;
    /// <summary>
    /// Captured by reference so ShowAddEquipmentOverlayDialog can call ShowForNewCoordinatesAsync
    /// on the dialog instance rendered at the bottom of the tree.
    /// </summary>
    private EditTargetListItemDialog? editTargetDialog;
    /// <summary>
    /// Captured the same way, for ShowAddEquipmentOverlaySchedulerDialog to call ShowAsync.
    /// </summary>
    private CreateScheduledTargetDialog? _createScheduledTargetDialog;
    /// <summary>
    /// Synthetic object built from an overlay's position by CreateEquipmentOverlayDso;
    /// HandleOldCreateTargetListFromDialog reads its RA and Dec, and HandleDialogCancel clears it.
    /// </summary>
    private DeepSkyObjectDto? selectedEquipmentDso;
    /// <summary>
    /// The overlay whose bookmark or target dialog was last opened; its name is appended to the
    /// notes in HandleOldCreateTargetListFromDialog.
    /// </summary>
    private EquipmentDto? selectedEquipment;

    /// <summary>
    /// Emitted as raw markup at the end of every render. A plain style element is not scoped to
    /// this component, so these class names apply to the whole page.
    /// </summary>
    private const string ComponentStyles = """
        <style>
            .equipment-fov-add-dropdown {
                min-width: 2.25rem !important;
                width: 2.25rem !important;
                padding-left: 0.15rem !important;
                padding-right: 0.15rem !important;
            }

            .equipment-fov-add-dropdown-btn {
                gap: 0.08rem;
                min-height: 1.6rem;
            }

            .equipment-fov-advanced-header {
                display: flex;
                width: 100%;
                align-items: center;
                justify-content: space-between;
                gap: 0.75rem;
                border: 0;
                background: transparent;
                padding: 0.9rem 1rem;
                text-align: left;
                cursor: pointer;
            }

            .equipment-fov-inline-collapse {
                padding: 0.65rem 0.85rem;
            }

            .equipment-fov-compact-slider {
                min-width: 0;
            }

            .equipment-fov-list-item {
                border: 1px solid rgba(148, 163, 184, 0.18);
            }

            .equipment-fov-action-cluster {
                display: flex;
                flex-wrap: wrap;
                align-items: center;
                justify-content: flex-end;
                gap: 0.45rem;
            }

            .equipment-fov-add-menu {
                position: absolute;
                top: calc(100% + 0.35rem);
                right: 0;
                min-width: 10.5rem;
                padding: 0.35rem;
                z-index: 40;
            }

            .equipment-fov-add-menu-item {
                min-height: 2.1rem;
            }

            .equipment-fov-add-menu-item:hover,
            .equipment-fov-add-menu-item:focus-visible {
                outline: none;
            }
        </style>
        """;

    /// <summary>
    /// Renders the overlay rows, the Add Overlay button, the optional selection card, and the two
    /// dialogs that stay mounted so their references can be captured. The dialogs are children of
    /// the component, not of the scrollable div.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-4 h-full overflow-auto");
        // A click anywhere in the panel closes both row menus. The menu wrappers in
        // RenderEquipmentListItem stop propagation, so clicks inside a menu or on its toggle
        // button do not reach this handler.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEquipmentMenus));
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "space-y-3");

        // Rows follow the order of EquipmentOverlays. The row being edited is matched by Id, so a
        // copied overlay, which has a new Id, is never swapped for the editor of its source.
        foreach (var equipment in EquipmentOverlays)
        {
            // Editor and list item use different sequence numbers, and each opens its own region.
            // The diff therefore tells the two row kinds apart, and numbering inside each helper
            // can restart at 0.
            if (_editingEquipment != null && _editingEquipment.Id == equipment.Id)
            {
                RenderEquipmentEditor(builder, 5);
            }
            else
            {
                RenderEquipmentListItem(builder, 6, equipment);
            }
        }

        // Add overlay button
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", "am-action-btn am-action-btn--primary px-3");
        // Only opens the inline selection card; equipment is added later by AddEquipmentAsOverlay,
        // which also closes the card.
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddEquipmentDialog));
        builder.AddAttribute(11, "title", "Add Equipment as Overlay");
        RenderIcon(builder, 12, "e-plus");
        builder.AddMarkupContent(13, "<span>Add Overlay</span>");
        builder.CloseElement();

        // The card appears below the Add Overlay button inside the same list container, and only
        // while ShowEquipmentSelectionDialog is true.
        if (ShowEquipmentSelectionDialog)
        {
            RenderEquipmentSelectionDialog(builder, 14);
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<EditTargetListItemDialog>(15);
        builder.AddAttribute(16, "OnCancel", EventCallback.Factory.Create(this, HandleDialogCancel));
        // Visibility is driven by isEditTargetDialogVisible, and IsVisibleChanged writes back into
        // it. When the dialog closes itself, the next ShowAddEquipmentOverlayDialog still sees a
        // consistent flag.
        builder.AddAttribute(17, "IsVisible", isEditTargetDialogVisible);
        builder.AddAttribute(18, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => isEditTargetDialogVisible = value));
        // The reference is null until the first render completes. ShowAddEquipmentOverlayDialog
        // checks for null before using it.
        builder.AddComponentReferenceCapture(19, component => editTargetDialog = (EditTargetListItemDialog)component);
        builder.CloseComponent();

        builder.OpenComponent<CreateScheduledTargetDialog>(20);
        // Both handlers are empty. The scheduler dialog's close and creation events change nothing
        // in this component.
        builder.AddAttribute(21, "OnClose", EventCallback.Factory.Create(this, () => { }));
        builder.AddAttribute(22, "OnTargetCreated", EventCallback.Factory.Create<ScheduledTargetDto>(this, (ScheduledTargetDto dto) => { }));
        builder.AddComponentReferenceCapture(23, component => _createScheduledTargetDialog = (CreateScheduledTargetDialog)component);
        builder.CloseComponent();

        builder.AddMarkupContent(24, ComponentStyles);
    }

    /// <summary>
    /// Assumes _editingEquipment is set; BuildRenderTree calls it only inside the branch that
    /// checked for non-null. All controls in the editor bind to that working copy, never to the
    /// list entry.
    /// </summary>
    private void RenderEquipmentEditor(RenderTreeBuilder builder, int sequence)
    {
        var editing = _editingEquipment!;

        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "w-full bg-gray-50 dark:bg-gray-900/20 border border-gray-200 dark:border-gray-700 rounded-lg p-3");

        // Header with name and optics summary
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mb-2");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "min-w-0");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "text-sm font-semibold text-gray-900 dark:text-white");
        builder.AddContent(8, editing.NameOfEquipment);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "mt-1 text-xs text-gray-800 dark:text-gray-200");
        // FOV is printed as the DTO formats it. Scale and focal ratio use one decimal, so a pixel
        // scale of 1.234 shows as 1.2"/px and a ratio of 5.55 as f/5.5 or f/5.6, depending on the
        // double's exact value.
        builder.AddContent(11, $"FOV: {editing.FOV} | Scale: {editing.PixelScale:F1}\"/px | f/{editing.FocalRatio:F1}");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "grid grid-cols-1 gap-2.5");
        // The three cards are stacked in one column, in the order rotation, mosaic, advanced. Each
        // opens its own region at sequences 14, 15 and 16.
        RenderRotationCard(builder, 14, editing);
        RenderMosaicCard(builder, 15, editing);
        RenderAdvancedSettingsCard(builder, 16, editing);
        builder.CloseElement();

        // Cancel / save buttons
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "mt-4 flex justify-end space-x-2");
        builder.OpenComponent<SfButton>(19);
        builder.AddAttribute(20, "IconCss", "e-icons e-close");
        builder.AddAttribute(21, "CssClass", "e-round !p-0");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEquipmentChanges));
        builder.AddAttribute(23, "Type", "Button");
        builder.CloseComponent();
        builder.OpenComponent<SfButton>(24);
        builder.AddAttribute(25, "IconCss", "e-icons e-bullet-5");
        builder.AddAttribute(26, "CssClass", "e-primary e-round !p-0");
        builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEquipmentChanges));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Slider and numeric box both write OverlayRotationDegrees on the working copy and call
    /// OnEquipmentFieldChangedInternal, so the map previews each step while the list entry keeps
    /// its old angle afterwards.
    /// </summary>
    private void RenderRotationCard(RenderTreeBuilder builder, int sequence, EquipmentDto editing)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-span-1 rounded-lg border border-sky-200 bg-white/70 p-2.5 dark:border-sky-800 dark:bg-gray-800/60");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex items-center justify-between gap-2 mb-2");
        builder.AddMarkupContent(4, "<div class=\"text-sm font-semibold text-gray-900 dark:text-white\">Rotation</div>");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "rounded-full bg-sky-100 px-2 py-1 text-xs font-medium text-sky-800 dark:bg-sky-900/50 dark:text-sky-200");
        // The badge rounds to whole degrees, for example 37.6 shows as 38°.
        builder.AddContent(7, $"{editing.OverlayRotationDegrees:F0}°");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "grid grid-cols-[minmax(0,1fr)_6.5rem] items-center gap-2");
        // Range −180 to 180 in 1° steps. MinRange renders a single-thumb slider with the span from
        // the minimum to the value highlighted.
        builder.OpenComponent<SfSlider<double>>(10);
        builder.AddAttribute(11, "Min", -180d);
        builder.AddAttribute(12, "Max", 180d);
        builder.AddAttribute(13, "Step", 1d);
        builder.AddAttribute(14, "Type", SliderType.MinRange);
        builder.AddAttribute(15, "CssClass", "w-full equipment-fov-compact-slider");
        builder.AddAttribute(16, "Value", editing.OverlayRotationDegrees);
        builder.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<double>(this, async value =>
        {
            editing.OverlayRotationDegrees = value;
            await OnEquipmentFieldChangedInternal();
        }));
        // Value, ValueChanged and ValueExpression are the three attributes a two-way binding to
        // editing.OverlayRotationDegrees supplies; the expression identifies the bound property to
        // the input component.
        builder.AddAttribute(18, "ValueExpression", (Expression<Func<double>>)(() => editing.OverlayRotationDegrees));
        builder.CloseComponent();
        // Bound to the same property as the slider, so after the rerender each control shows the
        // value the other one set.
        RenderNumericTextBox(builder, 19, -180d, 180d, 1d, "F0", "Rotation", editing.OverlayRotationDegrees,
            v => editing.OverlayRotationDegrees = v, () => editing.OverlayRotationDegrees, OnEquipmentFieldChangedInternal);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Unlike the other editor fields, mosaic changes go through OnMosaicSettingsChangedInternal,
    /// which keeps them on the live list entry instead of restoring them after the preview.
    /// </summary>
    private void RenderMosaicCard(RenderTreeBuilder builder, int sequence, EquipmentDto editing)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-span-1 rounded-lg border border-indigo-200 bg-white/70 p-2.5 dark:border-indigo-800 dark:bg-gray-800/60");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex items-center justify-between gap-2");
        builder.AddMarkupContent(4, "<div class=\"text-sm font-semibold text-gray-900 dark:text-white\">Mosaic</div>");
        // The switch flips EnableMosaic on the working copy and toggles whether the rest of this
        // card is rendered.
        RenderSwitch(builder, 5, "am-switch", editing.EnableMosaic, "Enabled", null, ToggleEditingEnableMosaicAsync);
        builder.CloseElement();

        // Panel fields, the rotator switch, export and the coordinate list exist only while mosaic
        // is enabled. Turning it off removes them and forces the overlay visible in
        // OnMosaicSettingsChangedInternal.
        if (editing.EnableMosaic)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "mt-2 grid grid-cols-2 md:grid-cols-4 gap-2");
            // TValue is inferred from the bounds and the bound property, here a whole number from
            // 1 to 30 shown with format n0. Panels Y below uses the same range.
            RenderLabeledNumericField(builder, 8, "Panels X", 1, 30, 1, "n0", editing.MosaicPanelsX,
                v => editing.MosaicPanelsX = v, () => editing.MosaicPanelsX, OnMosaicSettingsChangedInternal);
            RenderLabeledNumericField(builder, 9, "Panels Y", 1, 30, 1, "n0", editing.MosaicPanelsY,
                v => editing.MosaicPanelsY = v, () => editing.MosaicPanelsY, OnMosaicSettingsChangedInternal);
            // Overlap is limited to 0–80 percent in steps of 1, shown without decimals.
            RenderLabeledNumericField(builder, 10, "Overlap %", 0d, 80d, 1d, "n0", editing.MosaicOverlapPercent,
                v => editing.MosaicOverlapPercent = v, () => editing.MosaicOverlapPercent, OnMosaicSettingsChangedInternal);
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col-span-1 flex items-end pt-5");
            RenderSwitch(builder, 13, "am-switch am-switch--compact", editing.MosaicUseRotator, "Rotate Panels",
                "Rotate panel layout for optimal sky alignment", ToggleEditingMosaicUseRotatorAsync);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "flex gap-2 mt-2");
            builder.OpenComponent<SfButton>(16);
            builder.AddAttribute(17, "CssClass", "e-small e-outline");
            builder.AddAttribute(18, "IconCss", "e-icons e-download");
            // The lambda captures the working copy, so the export receives the values currently in
            // the editor, including unsaved ones.
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExportMosaicCSV(editing)));
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Export CSV")));
            builder.CloseComponent();
            builder.CloseElement();

            // Collapsible panel coordinates
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "mt-2 rounded-lg border border-indigo-100 bg-gray-50/80 dark:border-indigo-900/40 dark:bg-gray-800/55");
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "type", "button");
            builder.AddAttribute(25, "class", "equipment-fov-advanced-header equipment-fov-inline-collapse");
            // Rendered as the boolean, so the attribute reads true or false to assistive
            // technology, matching the chevron direction below.
            builder.AddAttribute(26, "aria-expanded", _showMosaicPanelCoordinates);
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMosaicPanelCoordinates));
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "text-xs font-semibold text-gray-900 dark:text-white");
            // Shows the product of the panel counts, for example 3 by 2 gives "(6 panels)",
            // whether or not coordinates for them have been stored yet.
            builder.AddContent(30, $"Panel Coordinates ({editing.MosaicPanelsX * editing.MosaicPanelsY} panels)");
            builder.CloseElement();
            builder.OpenElement(31, "i");
            builder.AddAttribute(32, "class", "e-icons " + (_showMosaicPanelCoordinates ? "e-chevron-up" : "e-chevron-down") + " text-sm text-gray-500 dark:text-gray-300");
            builder.CloseElement();
            builder.CloseElement();

            if (_showMosaicPanelCoordinates)
            {
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "border-t border-indigo-100 p-2 dark:border-indigo-900/40");
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "max-h-60 overflow-y-auto");
                builder.OpenComponent<SimpleMosaicPanelList>(37);
                // Reads coordinates stored by UpdateMosaicPanelsData under the working copy's Id.
                // The list is null when none have been stored, and the child component receives
                // null.
                builder.AddAttribute(38, "PanelCoordinates", ConvertToSimpleMosaicPanelInfoList(editing));
                builder.AddAttribute(39, "MosaicPanelsX", editing.MosaicPanelsX);
                builder.AddAttribute(40, "EquipmentName", editing.NameOfEquipment);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Collapsed by default; EditEquipment resets _showAdvancedEditSettings each time a row is
    /// opened for editing.
    /// </summary>
    private void RenderAdvancedSettingsCard(RenderTreeBuilder builder, int sequence, EquipmentDto editing)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-span-1 rounded-lg border border-gray-200 bg-white/70 dark:border-gray-700 dark:bg-gray-800/40");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "equipment-fov-advanced-header");
        builder.AddAttribute(5, "aria-expanded", _showAdvancedEditSettings);
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAdvancedEditSettings));
        builder.AddMarkupContent(7, "<div class=\"text-sm font-semibold text-gray-900 dark:text-white\">Advanced equipment settings</div>");
        builder.OpenElement(8, "i");
        builder.AddAttribute(9, "class", "e-icons " + (_showAdvancedEditSettings ? "e-chevron-up" : "e-chevron-down") + " text-sm text-gray-500 dark:text-gray-300");
        builder.CloseElement();
        builder.CloseElement();

        if (_showAdvancedEditSettings)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "border-t border-gray-200 p-3 dark:border-gray-700");
            // The notice is static text. Fields here only touch the working copy until
            // SaveEquipmentChanges passes it to OnUpdateEquipmentAsync.
            builder.AddMarkupContent(12, "<div class=\"mb-3 rounded-lg border border-yellow-200 bg-yellow-50 px-3 py-2 text-xs text-yellow-800 dark:border-yellow-800 dark:bg-yellow-900/20 dark:text-yellow-200\"><span class=\"font-medium\">Note:</span> Changes made here will update the equipment data globally across all components and sessions.</div>");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "grid grid-cols-1 gap-3");

            // Equipment name
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "col-span-1");
            builder.AddMarkupContent(17, "<label class=\"block text-xs text-gray-600 dark:text-gray-400 mb-1\">Equipment Name</label>");
            builder.OpenComponent<SfTextBox>(18);
            builder.AddAttribute(19, "CssClass", "w-full text-sm font-medium");
            builder.AddAttribute(20, "Placeholder", "Enter equipment name");
            builder.AddAttribute(21, "Value", editing.NameOfEquipment);
            // The new name is copied into the live entry by OnEquipmentFieldChangedInternal and is
            // not restored there, so the list shows it until save or cancel.
            builder.AddAttribute(22, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
            {
                editing.NameOfEquipment = value;
                await OnEquipmentFieldChangedInternal();
            }));
            builder.AddAttribute(23, "ValueExpression", (Expression<Func<string>>)(() => editing.NameOfEquipment));
            builder.CloseComponent();
            builder.CloseElement();

            // Camera settings
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "col-span-1 grid grid-cols-1 md:grid-cols-2 gap-2");
            // Sensor size in pixels is limited to 1–20000 on both axes. Pixel Size allows 0.1–50
            // with one decimal.
            RenderLabeledNumericField(builder, 26, "Pixels X", 1, 20000, 1, "n0", editing.Camera.PixelX,
                v => editing.Camera.PixelX = v, () => editing.Camera.PixelX, OnEquipmentFieldChangedInternal);
            RenderLabeledNumericField(builder, 27, "Pixels Y", 1, 20000, 1, "n0", editing.Camera.PixelY,
                v => editing.Camera.PixelY = v, () => editing.Camera.PixelY, OnEquipmentFieldChangedInternal);
            RenderLabeledNumericField(builder, 28, "Pixel Size", 0.1, 50d, 0.1, "n1", editing.Camera.PixelSize,
                v => editing.Camera.PixelSize = v, () => editing.Camera.PixelSize, OnEquipmentFieldChangedInternal);
            // Sky position angle uses the same −180 to 180 range as the rotation card. It is
            // restored after each preview like the other camera values.
            RenderLabeledNumericField(builder, 29, "Sky PA", -180d, 180d, 1d, "n0", editing.Camera.SkyPA,
                v => editing.Camera.SkyPA = v, () => editing.Camera.SkyPA, OnEquipmentFieldChangedInternal);
            builder.CloseElement();

            // Telescope settings and overlay appearance
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "col-span-1 grid grid-cols-1 md:grid-cols-2 gap-2");
            RenderLabeledNumericField(builder, 32, "Focal Length", 1d, 10000d, 1d, "n0", editing.Telescope.FocalLength,
                v => editing.Telescope.FocalLength = v, () => editing.Telescope.FocalLength, OnEquipmentFieldChangedInternal);
            // The Barlow or reducer factor allows 0.1–10 with two decimals, for example 0.85.
            RenderLabeledNumericField(builder, 33, "Barlow/Reducer", 0.1, 10d, 0.1, "n2", editing.Telescope.BarlowReducer,
                v => editing.Telescope.BarlowReducer = v, () => editing.Telescope.BarlowReducer, OnEquipmentFieldChangedInternal);
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "col-span-1 md:col-span-2 flex flex-wrap items-center gap-3 rounded-lg border border-gray-200 bg-gray-50 px-3 py-2 dark:border-gray-600 dark:bg-gray-700/60");
            builder.OpenElement(36, "label");
            builder.AddAttribute(37, "class", "flex items-center gap-2 text-xs text-gray-700 dark:text-gray-200");
            builder.AddMarkupContent(38, "<span>Overlay Color</span>");
            builder.OpenElement(39, "input");
            builder.AddAttribute(40, "type", "color");
            builder.AddAttribute(41, "class", "h-7 w-8 border border-gray-300 dark:border-gray-600 rounded cursor-pointer bg-transparent");
            // The color input gets the formatted current colour. The change binder writes the
            // picked value into the working copy and then runs the normal preview path.
            builder.AddAttribute(42, "value", BindConverter.FormatValue(editing.OverlayColor));
            builder.AddAttribute(43, "onchange", EventCallback.Factory.CreateBinder(this, async (string? value) =>
            {
                editing.OverlayColor = value!;
                await OnColorChangedInternal();
            }, editing.OverlayColor));
            // Tells the renderer that the onchange handler updates the element's value attribute,
            // so a later diff does not treat the browser-side value as stale.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            // Flips IsOverlayVisible on the working copy. The live entry's visibility is restored
            // after the preview, so the list row's dimming does not change until save.
            RenderSwitch(builder, 44, "am-switch am-switch--compact", editing.IsOverlayVisible, "Show overlay", null, ToggleEditingOverlayVisibilityAsync);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds one read-only row: swatch, name, FOV text, action buttons with their menus, and
    /// optionally the locked coordinates and the compact rotation control. Every action works on
    /// the live list entry passed in.
    /// </summary>
    private void RenderEquipmentListItem(RenderTreeBuilder builder, int sequence, EquipmentDto equipment)
    {
        // Computed on every render of the row; only its DisplayString is used here.
        var fov = equipment.CalculateEquipmentFOV();

        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        // Hidden overlays stay listed but are dimmed to half opacity.
        builder.AddAttribute(1, "class", "equipment-fov-list-item bg-gray-50 dark:bg-gray-700 rounded-lg px-3 py-2 text-xs " + (!equipment.IsOverlayVisible ? "opacity-50" : ""));
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex flex-wrap items-center justify-between gap-2");

        // Color swatch, name and FOV
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "flex min-w-0 items-center space-x-2");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "w-3 h-3 rounded border");
        // The colour string goes into inline CSS unchanged, so it must be a valid CSS colour for
        // the swatch to show.
        builder.AddAttribute(8, "style", $"background-color: {equipment.OverlayColor}; border-color: {equipment.OverlayColor}");
        builder.CloseElement();
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "min-w-0");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "truncate text-gray-900 dark:text-white font-medium");
        builder.AddContent(13, equipment.NameOfEquipment);
        builder.CloseElement();
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "text-[11px] text-gray-500 dark:text-gray-400");
        builder.AddContent(16, fov.DisplayString);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Action buttons
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "equipment-fov-action-cluster");

        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "type", "button");
        // A null concatenates as an empty string, so an inactive button just carries the base
        // classes.
        builder.AddAttribute(21, "class", "am-action-btn am-action-btn--icon " + (equipment.IsOverlayVisible ? "am-action-btn--active" : null));
        builder.AddAttribute(22, "title", equipment.IsOverlayVisible ? "Hide overlay" : "Show overlay");
        // The callback captures the row's own EquipmentDto. Each row's handlers act on that
        // instance, not on an index.
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleEquipmentOverlayVisibility(equipment)));
        RenderIcon(builder, 24, equipment.IsOverlayVisible ? "e-eye" : "e-eye-slash");
        builder.CloseElement();

        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "type", "button");
        builder.AddAttribute(27, "class", "am-action-btn am-action-btn--icon " + (equipment.IsPositionLocked ? "am-action-btn--active" : null));
        builder.AddAttribute(28, "title", equipment.IsPositionLocked ? "Unlock position" : "Lock position at current coordinates");
        // Locking stores the current map coordinates and unlocking zeroes them.
        // TogglePositionLockForEquipment persists either change at once.
        builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TogglePositionLockForEquipment(equipment)));
        RenderIcon(builder, 30, equipment.IsPositionLocked ? "e-lock" : "e-unlock");
        builder.CloseElement();

        // The bookmark button appears only when there is a position to save: a lock with non-zero
        // RA and Dec, or current coordinates that are not both zero.
        if (HasOverlayCoordinates(equipment))
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "relative");
            // Stopping propagation here keeps the root div's CloseEquipmentMenus from closing the
            // menu in the same click that opened it.
            builder.AddEventStopPropagationAttribute(33, "onclick", true);
            builder.OpenElement(34, "button");
            builder.AddAttribute(35, "type", "button");
            builder.AddAttribute(36, "class", "am-action-btn am-action-btn--icon am-action-btn--primary");
            builder.AddAttribute(37, "title", GetOverlayAddTooltip());
            builder.AddAttribute(38, "disabled", !AllowPaidActions);
            // Toggling by Id means a second click on the same row's button closes its menu, and
            // opening it closes any actions menu.
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleEquipmentBookmarkMenu(equipment.Id)));
            RenderIcon(builder, 40, "e-bookmark");
            builder.CloseElement();

            if (IsEquipmentBookmarkMenuOpen(equipment.Id))
            {
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "am-menu equipment-fov-add-menu");
                builder.AddAttribute(43, "role", "menu");
                // These items call the dialog methods directly; both methods close the menus and
                // check AllowPaidActions themselves.
                RenderMenuItem(builder, 44, "Add to Bookmarks", () => ShowAddEquipmentOverlayDialog(equipment));
                RenderMenuItem(builder, 45, "Add to Targets", () => ShowAddEquipmentOverlaySchedulerDialog(equipment));
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(46, "button");
        builder.AddAttribute(47, "type", "button");
        builder.AddAttribute(48, "class", "am-action-btn am-action-btn--icon am-action-btn--primary");
        builder.AddAttribute(49, "title", "Edit overlay");
        // Replaces this row with the editor on the next render, working on fresh copies of the
        // equipment.
        builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditEquipment(equipment)));
        RenderIcon(builder, 51, "e-edit");
        builder.CloseElement();

        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "relative");
        // Same propagation guard as the bookmark menu, so the actions menu stays open until an
        // item is chosen or the user clicks elsewhere in the panel.
        builder.AddEventStopPropagationAttribute(54, "onclick", true);
        builder.OpenElement(55, "button");
        builder.AddAttribute(56, "type", "button");
        builder.AddAttribute(57, "class", "am-action-btn am-action-btn--icon");
        builder.AddAttribute(58, "title", "More actions");
        builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleEquipmentActionsMenu(equipment.Id)));
        RenderIcon(builder, 60, "e-more-horizontal-1");
        builder.CloseElement();

        if (IsEquipmentActionsMenuOpen(equipment.Id))
        {
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "am-menu equipment-fov-add-menu");
            builder.AddAttribute(63, "role", "menu");
            // Rotation and mosaic entries are left out when the parent hides rotation controls.
            // Copy and remove are always offered.
            if (!HideRotationControls)
            {
                RenderMenuItem(builder, 64, "Quick rotation", () => HandleEquipmentActionsMenuSelected("quick-rotation", equipment));
                RenderMenuItem(builder, 65, "Mosaic settings", () => HandleEquipmentActionsMenuSelected("mosaic-settings", equipment));
            }
            RenderMenuItem(builder, 66, "Copy overlay", () => HandleEquipmentActionsMenuSelected("copy-overlay", equipment));
            // The optional extra class only recolours this item; removal is delegated to the
            // parent through OnRemoveEquipmentOverlay.
            RenderMenuItem(builder, 67, "Remove overlay", () => HandleEquipmentActionsMenuSelected("remove-overlay", equipment), "text-rose-600 dark:text-rose-300");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Locked position coordinates
        if (equipment.IsPositionLocked && equipment.LockedRA != 0 && equipment.LockedDec != 0)
        {
            // Shown only for a lock with both coordinates non-zero, so a lock whose RA or Dec is
            // exactly 0 shows no coordinate editor and no go-to button.
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "mt-2 pt-2 border-t border-gray-200 dark:border-gray-600");
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "flex flex-wrap items-center justify-between gap-2");
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "flex");
            builder.OpenComponent<MaskedEditableCoordinates>(74);
            // LockedRA is kept in degrees and the coordinate editor works in hours, so it is
            // divided by 15, for example 180° becomes 12h.
            builder.AddAttribute(75, "RA", equipment.LockedRA / 15.0);
            builder.AddAttribute(76, "Dec", equipment.LockedDec);
            builder.AddAttribute(77, "ShowFormatToggle", false);
            builder.AddAttribute(78, "AlwaysUpdateOnCoordChange", true);
            // Edits come back in hours and are converted to degrees in
            // CreateCoordinatesChangedCallback before being stored.
            builder.AddAttribute(79, "OnCoordinatesChanged", CreateCoordinatesChangedCallback(equipment));
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenComponent<SfButton>(80);
            builder.AddAttribute(81, "CssClass", "e-small e-round !p-0 !min-w-0 w-4 h-4 mt-4");
            builder.AddAttribute(82, "IconCss", "e-icons e-location");
            // Navigates the map to the locked position with a zoom derived from the overlay size.
            builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToLockedPosition(equipment)));
            builder.AddAttribute(84, "Title", "Go to locked position");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Compact rotation control
        if (_compactRotationEquipmentId == equipment.Id && !HideRotationControls)
        {
            // Appears only on the row whose Id matches _compactRotationEquipmentId, and never
            // while HideRotationControls is set.
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "mt-2 pt-2 border-t border-gray-200 dark:border-gray-600");
            builder.OpenComponent<CompactRotationControl>(87);
            builder.AddAttribute(88, "CurrentRotation", equipment.OverlayRotationDegrees);
            // Each value from the control is persisted and redrawn right away, with no editor,
            // backup or cancel step.
            builder.AddAttribute(89, "OnRotationChanged", CreateRotationChangedCallback(equipment));
            builder.AddAttribute(90, "OnRotationStarted", EventCallback.Factory.Create(this, () => OnRotationModeStarted(equipment)));
            builder.AddAttribute(91, "OnRotationFinished", EventCallback.Factory.Create(this, () => OnRotationModeFinished(equipment)));
            // The label changes with the mode; the same OverlayRotationDegrees value rotates a
            // single frame or the whole mosaic.
            builder.AddAttribute(92, "Label", equipment.EnableMosaic ? "Mosaic Rotation" : "FOV Rotation");
            builder.AddAttribute(93, "CssClass", "w-full");
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Lists the session's equipment that is not yet an overlay, each with an Add button, followed
    /// by an empty-state note and a link to the equipment settings page.
    /// </summary>
    private void RenderEquipmentSelectionDialog(RenderTreeBuilder builder, int sequence)
    {
        // A deferred query, evaluated once by the foreach and again by Any below, each time
        // against SessionData.Equipments as it is at that moment.
        var availableEquipments = SessionData.Equipments.Where(e => !e.ShowAsOverlay);

        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "am-card am-card--soft mt-2 mb-4 p-3");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex items-center justify-between mb-3");
        builder.OpenElement(4, "h4");
        builder.AddAttribute(5, "class", "text-sm font-semibold text-gray-900 dark:text-white");
        // Each word is looked up separately and joined with spaces, so word order stays fixed
        // whatever the language.
        builder.AddContent(6, $"{localizer["Add"]} {localizer["Equipment"]} {localizer["FOVOverlay"]}");
        builder.CloseElement();
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", "am-action-btn am-action-btn--icon");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowEquipmentSelectionDialog = false));
        builder.AddAttribute(11, "title", "Close");
        RenderIcon(builder, 12, "e-close");
        builder.CloseElement();
        builder.CloseElement();

        // Equipment not yet shown as overlay
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "grid grid-cols-1 gap-2 mb-3");
        // Every entry reuses sequence numbers 15–36. Siblings are matched by position within the
        // loop.
        foreach (var equipment in availableEquipments)
        {
            var fov = equipment.CalculateEquipmentFOV();
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "rounded-xl border border-slate-200 bg-white/80 p-3 dark:border-slate-700 dark:bg-slate-900/55");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "flex items-center justify-between gap-3");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "flex-1");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "font-medium text-gray-900 dark:text-white text-sm");
            builder.AddContent(23, equipment.NameOfEquipment);
            builder.CloseElement();
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "text-xs text-gray-500 dark:text-gray-400");
            builder.AddContent(26, $"{equipment.Telescope.NameTelescope} | {equipment.Camera.Name}");
            builder.CloseElement();
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "text-xs text-gray-600 dark:text-gray-400");
            builder.AddContent(29, $"{localizer["FOV"]}: {fov.DisplayString}");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "type", "button");
            builder.AddAttribute(32, "class", "am-action-btn am-action-btn--primary whitespace-nowrap");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddEquipmentAsOverlay(equipment)));
            RenderIcon(builder, 34, "e-plus");
            builder.OpenElement(35, "span");
            builder.AddContent(36, localizer["Add"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Shown when the filter yields nothing, including when the session list itself is empty.
        if (!availableEquipments.Any())
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "rounded-xl border border-dashed border-slate-300 bg-slate-50/80 p-3 dark:border-slate-600 dark:bg-slate-800/40");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "text-sm text-gray-500 dark:text-gray-400");
            builder.AddContent(41, $"{localizer["No"]} {localizer["additional"]} {localizer["Equipment"]} {localizer["available"]}.");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Link to equipment settings
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "text-center pt-2 border-t border-gray-200 dark:border-gray-600");
        builder.OpenElement(44, "button");
        builder.AddAttribute(45, "type", "button");
        builder.AddAttribute(46, "class", "am-action-btn");
        // Navigation leaves the component's current page; any open editor is not saved first.
        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/settings/equipments")));
        RenderIcon(builder, 48, "e-plus");
        builder.OpenElement(49, "span");
        builder.AddContent(50, $"{localizer["Add"]} {localizer["Equipment"]}");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shared wrapper for every numeric input in the editor. It sets the Syncfusion numeric box's
    /// range, step and display format, and routes each new value through setValue and then the
    /// given change handler.
    /// </summary>
    private void RenderNumericTextBox<TValue>(RenderTreeBuilder builder, int sequence, TValue min, TValue max, TValue step,
        string format, string? placeholder, TValue value, Action<TValue> setValue, Expression<Func<TValue>> valueExpression, Func<Task> onChanged)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfNumericTextBox<TValue>>(0);
        builder.AddAttribute(1, "Min", min);
        builder.AddAttribute(2, "Max", max);
        builder.AddAttribute(3, "Step", step);
        builder.AddAttribute(4, "Format", format);
        builder.AddAttribute(5, "CssClass", "w-full text-xs");
        // The Placeholder attribute is left out entirely when none is given. Skipping sequence 6
        // is allowed, since sequence numbers only need to increase.
        if (placeholder != null)
        {
            builder.AddAttribute(6, "Placeholder", placeholder);
        }
        builder.AddAttribute(7, "Value", value);
        // The setter runs before the handler, so the handler always sees the working copy with the
        // new value in place.
        builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<TValue>(this, async newValue =>
        {
            setValue(newValue);
            await onChanged();
        }));
        // Passed through unchanged; it identifies the bound property to the Syncfusion component,
        // in the same way as the slider's expression.
        builder.AddAttribute(9, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps RenderNumericTextBox with a label in a grid cell, and passes no placeholder because
    /// the label shows the field name.
    /// </summary>
    private void RenderLabeledNumericField<TValue>(RenderTreeBuilder builder, int sequence, string label, TValue min, TValue max, TValue step,
        string format, TValue value, Action<TValue> setValue, Expression<Func<TValue>> valueExpression, Func<Task> onChanged)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-span-1");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "block text-xs text-gray-600 dark:text-gray-400 mb-1");
        builder.AddContent(4, label);
        builder.CloseElement();
        RenderNumericTextBox(builder, 5, min, max, step, format, null, value, setValue, valueExpression, onChanged);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a button styled as a switch, not a checkbox. State comes from isActive on each
    /// render, and the click only calls onToggle, which must flip the underlying value itself.
    /// </summary>
    private void RenderSwitch(RenderTreeBuilder builder, int sequence, string cssClass, bool isActive, string label, string? title, Func<Task> onToggle)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        // The is-active class is added when on; when off the interpolated null leaves a trailing
        // space, which has no effect on the class list.
        builder.AddAttribute(2, "class", $"{cssClass} {(isActive ? "is-active" : null)}");
        builder.AddAttribute(3, "role", "switch");
        builder.AddAttribute(4, "aria-checked", isActive);
        if (title != null)
        {
            builder.AddAttribute(5, "title", title);
        }
        // The async toggle is wrapped as an EventCallback, so the component rerenders after the
        // returned task completes.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onToggle));
        builder.AddMarkupContent(7, "<span class=\"am-switch__track\" aria-hidden=\"true\"><span class=\"am-switch__thumb\"></span></span>");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "am-switch__label");
        builder.AddContent(10, label);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Menu entries are plain buttons. Closing the menu is the job of the onClick handler, not of
    /// this helper.
    /// </summary>
    private void RenderMenuItem(RenderTreeBuilder builder, int sequence, string text, Func<Task> onClick, string? extraCss = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        // The extra class is appended only when given, and the two base classes stay first in
        // either case.
        builder.AddAttribute(2, "class", extraCss == null
            ? "am-menu__item equipment-fov-add-menu-item"
            : "am-menu__item equipment-fov-add-menu-item " + extraCss);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(4, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Static because it only writes a decorative span, hidden from assistive technology, with the
    /// given icon class added to e-icons.
    /// </summary>
    private static void RenderIcon(RenderTreeBuilder builder, int sequence, string iconClass)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "e-icons " + iconClass);
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.CloseElement();
        builder.CloseRegion();
    }
    
    /// <summary>
    /// Keep in step with the disabled state of the bookmark button, which uses the same
    /// AllowPaidActions test.
    /// </summary>
    private string GetOverlayAddTooltip()
    {
        if (!AllowPaidActions)
        {
            return "This action is part of the paid plan.";
        }

        return "Add to bookmarks or targets";
    }

    // Mosaic panel coordinates storage - keyed by equipment ID
    private Dictionary<Guid, List<MosaicPanelInfo>> _mosaicPanelsByEquipment = new();

    // Overlay instance data for unique positioning
    public class OverlayInstanceData
    {
        public Guid EquipmentId { get; set; }
        /// <summary>
        /// A new Guid string is generated for each instance unless the caller assigns one.
        /// </summary>
        public string InstanceId { get; set; } = Guid.NewGuid().ToString();
        public bool IsPositionLocked { get; set; } = false;
        public double LockedRA { get; set; } = 0;
        public double LockedDec { get; set; } = 0;
    }

    // Helper class for mosaic panel coordinate display
    public class MosaicPanelInfo
    {
        /// <summary>
        /// Shape of the entries stored by UpdateMosaicPanelsData.
        /// ConvertToSimpleMosaicPanelInfoList copies these four fields into the list component's
        /// own type.
        /// </summary>
        public int PanelNumber { get; set; }
        public double RA { get; set; }
        public double Dec { get; set; }
        public double PA { get; set; }
    }

    /// <summary>
    /// Pure pass-through. Visibility changes for rows not being edited are left entirely to the
    /// parent.
    /// </summary>
    private async Task ToggleEquipmentOverlayVisibility(EquipmentDto equipment)
    {
        await OnToggleEquipmentOverlayVisibility.InvokeAsync(equipment);
    }

    /// <summary>
    /// Working copy shown in the editor. Non-null means one row is in edit mode, and
    /// BuildRenderTree swaps that row, matched by Id, for the editor.
    /// </summary>
    private EquipmentDto? _editingEquipment = null;
    /// <summary>
    /// The live list entry being edited. Preview and mosaic handlers write into it directly, so it
    /// reflects unsaved edits while the editor is open.
    /// </summary>
    private EquipmentDto? _originalEquipment = null;
    /// <summary>
    /// Snapshot taken when editing starts. CancelEquipmentChanges copies it back onto
    /// _originalEquipment.
    /// </summary>
    private EquipmentDto? _originalEquipmentBackup = null; // Backup for cancel functionality
    /// <summary>
    /// Id of the row showing the compact rotation control, or null. ToggleCompactRotation and
    /// ResetRotationState maintain it.
    /// </summary>
    private Guid? _compactRotationEquipmentId = null; // Track which equipment has rotation mode active
    /// <summary>
    /// Id of the row whose mosaic mode was last reported as started to the parent, or null.
    /// ToggleCompactMosaic and ResetMosaicState maintain it.
    /// </summary>
    private Guid? _compactMosaicEquipmentId = null; // Track which equipment has mosaic mode active
    /// <summary>
    /// Only one actions menu and one bookmark menu can be open at once, and the toggle methods keep
    /// the two exclusive.
    /// </summary>
    private Guid? _openEquipmentActionsMenuId = null;
    private Guid? _openEquipmentBookmarkMenuId = null;
    private bool _showAdvancedEditSettings = false;

    /// <summary>
    /// Starts editing one overlay. It resets both collapsibles, remembers the live entry, and
    /// builds two independent deep copies. Camera, Telescope and Filters are recreated, so edits to
    /// the working copy never reach the live entry's nested objects by shared reference.
    /// </summary>
    private void EditEquipment(EquipmentDto equipment)
    {
        _showAdvancedEditSettings = false;
        _showMosaicPanelCoordinates = false;
        // Opening another row for editing replaces these references without restoring the previous
        // row, so any preview or mosaic values already written into it stay.
        _originalEquipment = equipment;

        // Create backup of original equipment for cancel functionality
        _originalEquipmentBackup = new EquipmentDto
        {
            Id = equipment.Id,
            UserId = equipment.UserId,
            NameOfEquipment = equipment.NameOfEquipment,
            HasRotator = equipment.HasRotator,
            Filters = new List<ECameraFilter>(equipment.Filters),
            ShowAsOverlay = equipment.ShowAsOverlay,
            IsOverlayVisible = equipment.IsOverlayVisible,
            OverlayColor = equipment.OverlayColor,
            OverlayRotationDegrees = equipment.OverlayRotationDegrees,
            IsPositionLocked = equipment.IsPositionLocked,
            LockedRA = equipment.LockedRA,
            LockedDec = equipment.LockedDec,
            EnableMosaic = equipment.EnableMosaic,
            MosaicPanelsX = equipment.MosaicPanelsX,
            MosaicPanelsY = equipment.MosaicPanelsY,
            MosaicOverlapPercent = equipment.MosaicOverlapPercent,
            MosaicUseRotator = equipment.MosaicUseRotator,
            Camera = new CameraDto
            {
                Id = equipment.Camera.Id,
                Name = equipment.Camera.Name,
                PixelSize = equipment.Camera.PixelSize,
                PixelX = equipment.Camera.PixelX,
                PixelY = equipment.Camera.PixelY,
                IsMono = equipment.Camera.IsMono,
                SkyPA = equipment.Camera.SkyPA
            },
            Telescope = new TelescopeDto
            {
                Id = equipment.Telescope.Id,
                NameTelescope = equipment.Telescope.NameTelescope,
                Aperture = equipment.Telescope.Aperture,
                FocalLength = equipment.Telescope.FocalLength,
                BarlowReducer = equipment.Telescope.BarlowReducer
            }
        };

        // Built the same way as the backup but as a separate object; the editor's bindings mutate
        // this one freely.
        _editingEquipment = new EquipmentDto
        {
            Id = equipment.Id,
            UserId = equipment.UserId,
            NameOfEquipment = equipment.NameOfEquipment,
            HasRotator = equipment.HasRotator,
            Filters = new List<ECameraFilter>(equipment.Filters),
            ShowAsOverlay = equipment.ShowAsOverlay,
            IsOverlayVisible = equipment.IsOverlayVisible,
            OverlayColor = equipment.OverlayColor,
            OverlayRotationDegrees = equipment.OverlayRotationDegrees,
            IsPositionLocked = equipment.IsPositionLocked,
            LockedRA = equipment.LockedRA,
            LockedDec = equipment.LockedDec,
            EnableMosaic = equipment.EnableMosaic,
            MosaicPanelsX = equipment.MosaicPanelsX,
            MosaicPanelsY = equipment.MosaicPanelsY,
            MosaicOverlapPercent = equipment.MosaicOverlapPercent,
            MosaicUseRotator = equipment.MosaicUseRotator,
            Camera = new CameraDto
            {
                Id = equipment.Camera.Id,
                Name = equipment.Camera.Name,
                PixelSize = equipment.Camera.PixelSize,
                PixelX = equipment.Camera.PixelX,
                PixelY = equipment.Camera.PixelY,
                IsMono = equipment.Camera.IsMono,
                SkyPA = equipment.Camera.SkyPA
            },
            Telescope = new TelescopeDto
            {
                Id = equipment.Telescope.Id,
                NameTelescope = equipment.Telescope.NameTelescope,
                Aperture = equipment.Telescope.Aperture,
                FocalLength = equipment.Telescope.FocalLength,
                BarlowReducer = equipment.Telescope.BarlowReducer
            }
        };
        // Needed when the method runs outside an event callback; within a click handler the
        // component would rerender anyway.
        StateHasChanged();
    }

    /// <summary>
    /// Shared by whatever row is being edited; EditEquipment resets it so each edit session starts
    /// collapsed.
    /// </summary>
    private bool _showMosaicPanelCoordinates = false;

    private void ToggleMosaicPanelCoordinates()
    {
        _showMosaicPanelCoordinates = !_showMosaicPanelCoordinates;
    }

    private void ToggleAdvancedEditSettings()
    {
        _showAdvancedEditSettings = !_showAdvancedEditSettings;
    }

    /// <summary>
    /// Flips mosaic on the working copy, then lets OnMosaicSettingsChangedInternal mirror it to the
    /// live entry and redraw. Does nothing when no row is being edited.
    /// </summary>
    private async Task ToggleEditingEnableMosaicAsync()
    {
        if (_editingEquipment == null)
            return;

        _editingEquipment.EnableMosaic = !_editingEquipment.EnableMosaic;
        await OnMosaicSettingsChangedInternal();
    }

    /// <summary>
    /// Same path as the mosaic switch, for the rotate-panels flag.
    /// </summary>
    private async Task ToggleEditingMosaicUseRotatorAsync()
    {
        if (_editingEquipment == null)
            return;

        _editingEquipment.MosaicUseRotator = !_editingEquipment.MosaicUseRotator;
        await OnMosaicSettingsChangedInternal();
    }

    /// <summary>
    /// Uses the preview path, so the live entry's visibility is restored after the redraw and only
    /// a save keeps it.
    /// </summary>
    private async Task ToggleEditingOverlayVisibilityAsync()
    {
        if (_editingEquipment == null)
            return;

        _editingEquipment.IsOverlayVisible = !_editingEquipment.IsOverlayVisible;
        await OnEquipmentFieldChangedInternal();
    }

    private async Task RemoveEquipmentOverlay(EquipmentDto equipment)
    {
        await OnRemoveEquipmentOverlay.InvokeAsync(equipment);
    }

    /// <summary>
    /// Sets the flag and rerenders; the method never awaits anything.
    /// </summary>
    private async Task ShowAddEquipmentDialog()
    {
        // Show the equipment selection dialog
        ShowEquipmentSelectionDialog = true;
        StateHasChanged();
    }

    /// <summary>
    /// The card closes only after the parent's handler completes, so the row the parent adds and
    /// the closed card appear in the same render.
    /// </summary>
    private async Task AddEquipmentAsOverlay(EquipmentDto equipment)
    {
        await OnAddEquipmentAsOverlay.InvokeAsync(equipment);
        ShowEquipmentSelectionDialog = false;
        StateHasChanged();
    }

    /// <summary>
    /// Preview step used by every editor field. It copies the working values into the live entry,
    /// asks the parent to redraw, then puts back the camera, telescope, colour, visibility and
    /// rotation values. The name, the lock flag and coordinates, and the five mosaic values are not
    /// put back, so they stay on the live entry until save or cancel.
    /// </summary>
    private async Task OnEquipmentFieldChangedInternal()
    {
        if (_editingEquipment != null && _originalEquipment != null)
        {
            // Store original values for restoration
            var originalPixelSize = _originalEquipment.Camera.PixelSize;
            // Nine values are snapshotted here and restored after the redraw; nothing else is
            // saved.
            var originalPixelX = _originalEquipment.Camera.PixelX;
            var originalPixelY = _originalEquipment.Camera.PixelY;
            var originalSkyPA = _originalEquipment.Camera.SkyPA;
            var originalFocalLength = _originalEquipment.Telescope.FocalLength;
            var originalBarlowReducer = _originalEquipment.Telescope.BarlowReducer;
            var originalOverlayColor = _originalEquipment.OverlayColor;
            var originalIsOverlayVisible = _originalEquipment.IsOverlayVisible;
            var originalOverlayRotation = _originalEquipment.OverlayRotationDegrees;

            // Update original with temporary values for visual feedback
            _originalEquipment.NameOfEquipment = _editingEquipment.NameOfEquipment;
            // The live entry is the same object the parent drew from, so the redraw below uses
            // these temporary values.
            _originalEquipment.Camera.PixelSize = _editingEquipment.Camera.PixelSize;
            _originalEquipment.Camera.PixelX = _editingEquipment.Camera.PixelX;
            _originalEquipment.Camera.PixelY = _editingEquipment.Camera.PixelY;
            _originalEquipment.Camera.SkyPA = _editingEquipment.Camera.SkyPA;
            _originalEquipment.Telescope.FocalLength = _editingEquipment.Telescope.FocalLength;
            _originalEquipment.Telescope.BarlowReducer = _editingEquipment.Telescope.BarlowReducer;
            _originalEquipment.OverlayColor = _editingEquipment.OverlayColor;
            _originalEquipment.IsOverlayVisible = _editingEquipment.IsOverlayVisible;
            _originalEquipment.OverlayRotationDegrees = _editingEquipment.OverlayRotationDegrees;
            _originalEquipment.IsPositionLocked = _editingEquipment.IsPositionLocked;
            _originalEquipment.LockedRA = _editingEquipment.LockedRA;
            _originalEquipment.LockedDec = _editingEquipment.LockedDec;

            // Update mosaic values
            _originalEquipment.EnableMosaic = _editingEquipment.EnableMosaic;
            _originalEquipment.MosaicPanelsX = _editingEquipment.MosaicPanelsX;
            _originalEquipment.MosaicPanelsY = _editingEquipment.MosaicPanelsY;
            _originalEquipment.MosaicOverlapPercent = _editingEquipment.MosaicOverlapPercent;
            _originalEquipment.MosaicUseRotator = _editingEquipment.MosaicUseRotator;

            // The restore runs only after the parent's redraw task completes, so the redraw still
            // sees the edited values.
            await OnUpdateEquipmentOverlaysOnMap.InvokeAsync();

            // Restore original values
            _originalEquipment.Camera.PixelSize = originalPixelSize;
            // Only the nine snapshotted values are put back.
            _originalEquipment.Camera.PixelX = originalPixelX;
            _originalEquipment.Camera.PixelY = originalPixelY;
            _originalEquipment.Camera.SkyPA = originalSkyPA;
            _originalEquipment.Telescope.FocalLength = originalFocalLength;
            _originalEquipment.Telescope.BarlowReducer = originalBarlowReducer;
            _originalEquipment.OverlayColor = originalOverlayColor;
            _originalEquipment.IsOverlayVisible = originalIsOverlayVisible;
            _originalEquipment.OverlayRotationDegrees = originalOverlayRotation;
        }
    }

    /// <summary>
    /// Same effect as ToggleEditingEnableMosaicAsync but driven by a checkbox change event's
    /// Checked value rather than by flipping the current state.
    /// </summary>
    private async Task OnEditingEnableMosaicChanged(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
    {
        if (_editingEquipment == null) return;
        _editingEquipment.EnableMosaic = args.Checked;
        await OnMosaicSettingsChangedInternal();
    }

    private async Task OnEditingMosaicUseRotatorChanged(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
    {
        if (_editingEquipment == null) return;
        _editingEquipment.MosaicUseRotator = args.Checked;
        await OnMosaicSettingsChangedInternal();
    }

    private async Task OnEditingOverlayVisibilityChanged(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
    {
        if (_editingEquipment == null) return;
        _editingEquipment.IsOverlayVisible = args.Checked;
        await OnEquipmentFieldChangedInternal();
    }

    /// <summary>
    /// Mosaic handler. Unlike the preview step, it writes rotation and the five mosaic values into
    /// the live entry and leaves them there, then redraws. Exceptions from any step are caught and
    /// written to the console.
    /// </summary>
    private async Task OnMosaicSettingsChangedInternal()
    {
        try
        {
            // Without a working copy nothing happens, not even a rerender.
            if (_editingEquipment != null)
            {
                // If mosaic mode is disabled, force overlay to be visible
                if (!_editingEquipment.EnableMosaic)
                {
                    // Update the original equipment to ensure overlay is visible
                    if (_originalEquipment != null)
                    {
                        // Disabling mosaic makes the live overlay visible regardless of its
                        // previous state.
                        _originalEquipment.IsOverlayVisible = true;
                    }

                    // Also update editing equipment for consistency
                    _editingEquipment.IsOverlayVisible = _editingEquipment.ShowAsOverlay;
                }

                // Update original equipment directly (don't wait for save)
                if (_originalEquipment != null)
                {
                    // These values stay on the live entry. Only CancelEquipmentChanges, through
                    // the backup, brings back the earlier ones.
                    _originalEquipment.OverlayRotationDegrees = _editingEquipment.OverlayRotationDegrees;
                    _originalEquipment.EnableMosaic = _editingEquipment.EnableMosaic;
                    _originalEquipment.MosaicPanelsX = _editingEquipment.MosaicPanelsX;
                    _originalEquipment.MosaicPanelsY = _editingEquipment.MosaicPanelsY;
                    _originalEquipment.MosaicOverlapPercent = _editingEquipment.MosaicOverlapPercent;
                    _originalEquipment.MosaicUseRotator = _editingEquipment.MosaicUseRotator;
                }

                await OnUpdateEquipmentOverlaysOnMap.InvokeAsync();
                StateHasChanged();
            }
        }
        catch (Exception ex)
        {
            // The error is only logged. The editor stays open with whatever values were already
            // written.
            Console.WriteLine($"Error in OnMosaicSettingsChanged: {ex.Message}");
        }
    }

    private async Task ExportMosaicCSV(EquipmentDto equipment)
    {
        await OnExportMosaicCSV.InvokeAsync(equipment);
    }

    /// <summary>
    /// Declared for the parent to bind, but the component never raises it.
    /// </summary>
    [Parameter] public EventCallback<EquipmentDto> OnUpdateMosaicPanels { get; set; }

    // Stores the mosaic panel coordinates for the given equipment
    public async Task UpdateMosaicPanelsData(List<MosaicPanelInfo> panels, Guid? equipmentId = null)
    {
        // Public entry point, meant to be called with a reference to this component. An explicit
        // Id wins, and each call replaces the stored list for that Id.
        if (equipmentId.HasValue)
        {
            // The list is stored as given, so later changes the caller makes to it show up on the
            // next render.
            _mosaicPanelsByEquipment[equipmentId.Value] = panels;
        }
        else if (_editingEquipment != null)
        {
            // Fallback: use editing equipment ID
            _mosaicPanelsByEquipment[_editingEquipment.Id] = panels;
        }

        // Update UI to show the coordinates
        await InvokeAsync(StateHasChanged);
    }

    // Method to get mosaic panels for a specific equipment
    private List<MosaicPanelInfo>? GetMosaicPanelsForEquipment(EquipmentDto equipment)
    {
        // A null equipment yields null rather than an exception from the dictionary lookup.
        if (equipment == null) return null;
        return _mosaicPanelsByEquipment.TryGetValue(equipment.Id, out var panels) ? panels : null;
    }

    // Method to determine CSS classes for coordinate containers based on panel count
    private string GetCoordinateListClasses(EquipmentDto equipment)
    {
        // Returns an empty class string when nothing has been stored for the equipment.
        var panels = GetMosaicPanelsForEquipment(equipment);
        if (panels == null || !panels.Any())
            return "";

        // Example: 12 panels give "space-y-1", 20 give a max-h-96 scrolling list, and 36 give a
        // shorter max-h-80 scrolling list.
        var panelCount = panels.Count;

        // If 15 or fewer panels: no scroll limits, let container size to content
        if (panelCount <= 15)
        {
            return "space-y-1";
        }

        // If 16-30 panels: apply specific max height with scroll
        if (panelCount <= 30)
        {
            return "space-y-1 max-h-96 !overflow-y-auto";
        }

        // If more than 30 panels: apply smaller max height with scroll
        return "space-y-1 max-h-80 !overflow-y-auto";
    }



    /// <summary>
    /// Puts the backed-up values back onto the live overlay and closes the editor. Name and mosaic
    /// values are restored as well.
    /// </summary>
    private async Task CancelEquipmentChanges()
    {
        // Restore from backup to revert any unsaved changes
        if (_originalEquipment != null && _originalEquipmentBackup != null)
        {
            // Restore values from backup
            _originalEquipment.NameOfEquipment = _originalEquipmentBackup.NameOfEquipment;
            // The backup restores every field the preview, mosaic and lock handlers can write,
            // including name, mosaic and lock values.
            _originalEquipment.EnableMosaic = _originalEquipmentBackup.EnableMosaic;
            _originalEquipment.MosaicPanelsX = _originalEquipmentBackup.MosaicPanelsX;
            _originalEquipment.MosaicPanelsY = _originalEquipmentBackup.MosaicPanelsY;
            _originalEquipment.MosaicOverlapPercent = _originalEquipmentBackup.MosaicOverlapPercent;
            _originalEquipment.MosaicUseRotator = _originalEquipmentBackup.MosaicUseRotator;
            _originalEquipment.Camera.PixelSize = _originalEquipmentBackup.Camera.PixelSize;
            _originalEquipment.Camera.PixelX = _originalEquipmentBackup.Camera.PixelX;
            _originalEquipment.Camera.PixelY = _originalEquipmentBackup.Camera.PixelY;
            _originalEquipment.Camera.SkyPA = _originalEquipmentBackup.Camera.SkyPA;
            _originalEquipment.Telescope.FocalLength = _originalEquipmentBackup.Telescope.FocalLength;
            _originalEquipment.Telescope.BarlowReducer = _originalEquipmentBackup.Telescope.BarlowReducer;
            _originalEquipment.OverlayColor = _originalEquipmentBackup.OverlayColor;
            _originalEquipment.IsOverlayVisible = _originalEquipmentBackup.IsOverlayVisible;
            _originalEquipment.OverlayRotationDegrees = _originalEquipmentBackup.OverlayRotationDegrees;
            _originalEquipment.IsPositionLocked = _originalEquipmentBackup.IsPositionLocked;
            _originalEquipment.LockedRA = _originalEquipmentBackup.LockedRA;
            _originalEquipment.LockedDec = _originalEquipmentBackup.LockedDec;

            // The redraw is requested only when something was restored. Without a backup the
            // editor simply closes.
            await OnUpdateEquipmentOverlaysOnMap.InvokeAsync();
        }

        // Clearing the working copy turns the row back into a list item on the next render.
        _editingEquipment = null;
        _originalEquipment = null;
        _originalEquipmentBackup = null; // Clear backup
        StateHasChanged();
    }

    /// <summary>
    /// Does nothing unless an edit is in progress. The working copy goes to the parent's update
    /// method first, and the live entry is updated only after that call completes without throwing.
    /// </summary>
    private async Task SaveEquipmentChanges()
    {
        if (_editingEquipment == null || _originalEquipment == null)
        {
            return;
        }

        try
        {
            // Save directly to database using the parent's update method
            await OnUpdateEquipmentAsync.InvokeAsync(_editingEquipment);

            // Update the original equipment to reflect the changes
            _originalEquipment.NameOfEquipment = _editingEquipment.NameOfEquipment;
            // Mosaic values are not copied here; OnMosaicSettingsChangedInternal already wrote
            // them into the live entry during editing.
            _originalEquipment.Camera.PixelSize = _editingEquipment.Camera.PixelSize;
            _originalEquipment.Camera.PixelX = _editingEquipment.Camera.PixelX;
            _originalEquipment.Camera.PixelY = _editingEquipment.Camera.PixelY;
            _originalEquipment.Camera.SkyPA = _editingEquipment.Camera.SkyPA;
            _originalEquipment.Telescope.FocalLength = _editingEquipment.Telescope.FocalLength;
            _originalEquipment.Telescope.BarlowReducer = _editingEquipment.Telescope.BarlowReducer;
            _originalEquipment.OverlayColor = _editingEquipment.OverlayColor;
            _originalEquipment.IsOverlayVisible = _editingEquipment.IsOverlayVisible;
            _originalEquipment.OverlayRotationDegrees = _editingEquipment.OverlayRotationDegrees;
            _originalEquipment.IsPositionLocked = _editingEquipment.IsPositionLocked;
            _originalEquipment.LockedRA = _editingEquipment.LockedRA;
            _originalEquipment.LockedDec = _editingEquipment.LockedDec;

            // Final refresh of overlays on map
            await OnUpdateEquipmentOverlaysOnMap.InvokeAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error saving equipment: {ex.Message}");
            // Keep the editor open so the edits are not lost and can be saved again or cancelled.
            StateHasChanged();
            return;
        }

        // Reached only after a successful save. Clearing both references ends edit mode.
        _editingEquipment = null;
        _originalEquipment = null;
        StateHasChanged();
    }

    /// <summary>
    /// Lock toggle for the working copy. It either captures current coordinates or zeroes them,
    /// mirrors the change into the live entry, and runs the preview step. Does nothing unless an
    /// edit is in progress.
    /// </summary>
    private async Task TogglePositionLock()
    {
        if (_editingEquipment != null)
        {
            _editingEquipment.IsPositionLocked = !_editingEquipment.IsPositionLocked;

            // Register current mouse position when locking
            if (_editingEquipment.IsPositionLocked && OnGetCurrentCoordinates != null)
            {
                // The working copy gets the coordinates only when the provider returns a value.
                // Otherwise the flag is set and the earlier coordinates stay, and the live entry
                // is not updated here.
                var currentCoords = OnGetCurrentCoordinates();
                if (currentCoords != null)
                {
                    _editingEquipment.LockedRA = currentCoords.Ra;
                    _editingEquipment.LockedDec = currentCoords.Dec;

                    // Update original equipment too
                    if (_originalEquipment != null)
                    {
                        _originalEquipment.IsPositionLocked = _editingEquipment.IsPositionLocked;
                        _originalEquipment.LockedRA = _editingEquipment.LockedRA;
                        _originalEquipment.LockedDec = _editingEquipment.LockedDec;
                    }
                }
            }
            else if (!_editingEquipment.IsPositionLocked)
            {
                // Clear locked coordinates when unlocking
                _editingEquipment.LockedRA = 0;
                // Zeroed coordinates are what the rest of the component reads as no lock position.
                _editingEquipment.LockedDec = 0;

                // Update original equipment too
                if (_originalEquipment != null)
                {
                    _originalEquipment.IsPositionLocked = false;
                    _originalEquipment.LockedRA = 0;
                    _originalEquipment.LockedDec = 0;
                }
            }

            // The preview step also copies lock state into the live entry and does not restore it.
            await OnEquipmentFieldChangedInternal();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Lock toggle for a list row. It mutates the live entry directly, persists it, and redraws,
    /// with no editor and no undo.
    /// </summary>
    private async Task TogglePositionLockForEquipment(EquipmentDto equipment)
    {
        // The flag is flipped before the coordinate lookup, so the branches below test the new
        // state.
        equipment.IsPositionLocked = !equipment.IsPositionLocked;

        // Register current mouse position when locking
        if (equipment.IsPositionLocked && OnGetCurrentCoordinates != null)
        {
            // With no provider, or a null result, the flag becomes true while LockedRA and
            // LockedDec keep their previous values, zero after an earlier unlock, so no coordinate
            // block is shown.
            var currentCoords = OnGetCurrentCoordinates();
            if (currentCoords != null)
            {
                equipment.LockedRA = currentCoords.Ra;
                equipment.LockedDec = currentCoords.Dec;
            }
        }
        else if (!equipment.IsPositionLocked)
        {
            // Clear locked coordinates when unlocking
            equipment.LockedRA = 0;
            // RA and Dec of 0 make HasOverlayCoordinates and the locked-coordinate block treat the
            // overlay as unlocked.
            equipment.LockedDec = 0;
        }

        // Save equipment to database to persist lock status
        await OnUpdateEquipmentAsync.InvokeAsync(equipment);

        // Call the overlay update (this handles the visual positioning)
        await OnUpdateEquipmentOverlaysOnMap.InvokeAsync();

        // The lock icon and coordinate block are driven by the mutated entry, so this rerender
        // shows the new state.
        StateHasChanged();
    }

    /// <summary>
    /// Copies the overlay into a new EquipmentDto with fresh ids for the equipment, camera and
    /// telescope. The copy is not linked to the source, and UserId is left at its default.
    /// </summary>
    private async Task CopyEquipmentOverlay(EquipmentDto equipment)
    {
        // This creates a copy with a new ID so it becomes a separate overlay
        if (OnCopyEquipmentOverlay.HasDelegate)
        {
            // Geometry, colour, rotation and mosaic settings carry over. The copy starts hidden
            // and unlocked, with zero coordinates.
            var copiedEquipment = new EquipmentDto
            {
                Id = Guid.NewGuid(), // New ID for copy
                NameOfEquipment = equipment.NameOfEquipment + " (Copy)",
                Filters = new List<ECameraFilter>(equipment.Filters),
                HasRotator = equipment.HasRotator,
                Camera = new CameraDto
                {
                    Id = Guid.NewGuid(), // New ID for copy
                    Name = equipment.Camera.Name,
                    PixelSize = equipment.Camera.PixelSize,
                    PixelX = equipment.Camera.PixelX,
                    PixelY = equipment.Camera.PixelY,
                    SkyPA = equipment.Camera.SkyPA,
                    IsMono = equipment.Camera.IsMono
                },
                Telescope = new TelescopeDto
                {
                    Id = Guid.NewGuid(), // New ID for copy
                    NameTelescope = equipment.Telescope.NameTelescope,
                    Aperture = equipment.Telescope.Aperture,
                    FocalLength = equipment.Telescope.FocalLength,
                    BarlowReducer = equipment.Telescope.BarlowReducer
                },
                ShowAsOverlay = true,
                IsOverlayVisible = false, // Start hidden
                OverlayColor = equipment.OverlayColor,
                OverlayRotationDegrees = equipment.OverlayRotationDegrees,
                EnableMosaic = equipment.EnableMosaic,
                MosaicPanelsX = equipment.MosaicPanelsX,
                MosaicPanelsY = equipment.MosaicPanelsY,
                MosaicOverlapPercent = equipment.MosaicOverlapPercent,
                MosaicUseRotator = equipment.MosaicUseRotator,
                IsPositionLocked = false, // New copies start unlocked
                LockedRA = 0,
                LockedDec = 0
            };

            // Only the parent adds the copy to the overlay list or stores it; nothing here changes
            // EquipmentOverlays.
            await OnCopyEquipmentOverlay.InvokeAsync(copiedEquipment);
        }
    }



    /// <summary>
    /// The colour input is shown only inside the editor; the null check keeps the preview step from
    /// running without a working copy.
    /// </summary>
    private async Task OnColorChangedInternal()
    {
        if (_editingEquipment != null)
        {
            await OnEquipmentFieldChangedInternal();
        }
    }

    /// <summary>
    /// Updates the live entry's lock position in place. Repositioning, and any saving, are left to
    /// the parent through OnRepositionEquipmentOverlay.
    /// </summary>
    private async Task OnLockedCoordinatesChanged(EquipmentDto equipment, double newRA, double newDec)
    {
        // Update the equipment's locked coordinates
        equipment.LockedRA = newRA;
        // Both values arrive in degrees; the callback built in CreateCoordinatesChangedCallback
        // has already converted RA from hours.
        equipment.LockedDec = newDec;
       
        // Trigger repositioning via parent component
        await OnRepositionEquipmentOverlay.InvokeAsync(equipment);
        
        StateHasChanged();
    }

    /// <summary>
    /// Builds one callback per row so the edited coordinates reach the right EquipmentDto.
    /// </summary>
    private EventCallback<(double RA, double Dec)> CreateCoordinatesChangedCallback(EquipmentDto equipment)
    {
        // Example: 5.5 hours from the coordinate editor becomes 82.5 degrees before it is stored.
        return EventCallback.Factory.Create<(double RA, double Dec)>(this, async args =>
        {
            // Convert HMS RA (hours) to degrees for internal storage
            double raDegrees = args.RA * 15.0;
            await OnLockedCoordinatesChanged(equipment, raDegrees, args.Dec);
        });
    }

    /// <summary>
    /// Centres the map on a locked overlay with a zoom that fits it. Nothing happens for an
    /// unlocked overlay or when RA or Dec is exactly 0.
    /// </summary>
    private async Task GoToLockedPosition(EquipmentDto equipment)
    {
        if (equipment.IsPositionLocked && equipment.LockedRA != 0 && equipment.LockedDec != 0)
        {
            // Width and Height are used in whatever unit the FOV result provides, and the same
            // unit is sent as the fov value.
            var fovResult = equipment.CalculateEquipmentFOV();
            double requiredFovArcmin = 0;

            if (equipment.EnableMosaic)
            {
                // For mosaic, calculate the total mosaic FOV
                double totalMosaicWidthArcmin = fovResult.Width * equipment.MosaicPanelsX;
                // Example: a 60 by 40 frame in a 3 by 2 mosaic spans 180 by 80, so the larger side
                // is 180.
                double totalMosaicHeightArcmin = fovResult.Height * equipment.MosaicPanelsY;
                double mosaicDiagonalArcmin = Math.Max(totalMosaicWidthArcmin, totalMosaicHeightArcmin);
                // Continuing the example, 180 × 1.5 = 270 is sent.
                requiredFovArcmin = mosaicDiagonalArcmin * 1.5; // 50% buffer for mosaic
            }
            else
            {
                // For single equipment, use the larger FOV dimension
                double diagonalArcmin = Math.Max(fovResult.Width, fovResult.Height);
                // Example: a single 60 by 40 frame sends 60 × 1.5 = 90.
                requiredFovArcmin = diagonalArcmin * 1.5; // 50% buffer
            }

            // LockedRA goes out in degrees, unlike the hours shown in the coordinate editor.
            await OnGoToCoordinatesWithFov.InvokeAsync((equipment.LockedRA, equipment.LockedDec, requiredFovArcmin));
        }
    }
    
    /// <summary>
    /// Only one row can be in compact rotation. Selecting the same row again turns it off and
    /// reports false; selecting another row moves the control there and reports true for that row
    /// only, with no false for the previous one.
    /// </summary>
    private async Task ToggleCompactRotation(EquipmentDto equipment)
    {
        if (_compactRotationEquipmentId == equipment.Id)
        {
            // Turn off rotation mode
            _compactRotationEquipmentId = null;
            await OnRotationModeFinished(equipment);
        }
        else
        {
            // Turn on rotation mode
            _compactRotationEquipmentId = equipment.Id;
            await OnRotationModeStarted(equipment);
        }
        
        StateHasChanged();
    }

    /// <summary>
    /// Each change is persisted through OnUpdateEquipmentAsync before the redraw. A rapid series of
    /// changes therefore produces one update and one redraw per value.
    /// </summary>
    private EventCallback<double> CreateRotationChangedCallback(EquipmentDto equipment)
    {
        return EventCallback.Factory.Create<double>(this, async newRotation =>
        {
            // Update equipment rotation
            equipment.OverlayRotationDegrees = newRotation;
            await OnUpdateEquipmentAsync.InvokeAsync(equipment);
            await OnUpdateEquipmentOverlaysOnMap.InvokeAsync();

            StateHasChanged();
        });
    }
    
    /// <summary>
    /// The mode change is reported only when the parent has attached a handler. These start and
    /// finish methods are also wired directly to the rotation control's own start and finish
    /// events.
    /// </summary>
    private async Task OnRotationModeStarted(EquipmentDto equipment)
    {
        // Notify parent component that rotation mode started
        if (OnRotationModeChanged.HasDelegate)
        {
            await OnRotationModeChanged.InvokeAsync((true, equipment));
        }
    }
    
    private async Task OnRotationModeFinished(EquipmentDto equipment)
    {
        // Notify parent component that rotation mode finished
        if (OnRotationModeChanged.HasDelegate)
        {
            await OnRotationModeChanged.InvokeAsync((false, equipment));
        }
    }
    
    // Method to reset rotation state externally
    public void ResetRotationState()
    {
        // Clears the state without raising OnRotationModeChanged, so a parent can call it after
        // ending rotation itself without getting an echo back.
        _compactRotationEquipmentId = null;
        StateHasChanged();
    }

    // Method to reset mosaic state externally
    public void ResetMosaicState()
    {
        // Same as ResetRotationState, for the mosaic mode id.
        _compactMosaicEquipmentId = null;
        StateHasChanged();
    }

    /// <summary>
    /// Same toggle logic as ToggleCompactRotation, reported through OnMosaicModeChanged; no row
    /// markup depends on the mosaic id.
    /// </summary>
    private async Task ToggleCompactMosaic(EquipmentDto equipment)
    {
        if (_compactMosaicEquipmentId == equipment.Id)
        {
            // Turn off mosaic mode
            _compactMosaicEquipmentId = null;
            await OnMosaicModeFinished(equipment);
        }
        else
        {
            // Turn on mosaic mode
            _compactMosaicEquipmentId = equipment.Id;
            await OnMosaicModeStarted(equipment);
        }

        StateHasChanged();
    }

    private async Task OnMosaicModeStarted(EquipmentDto equipment)
    {
        // Notify parent component that mosaic mode started
        if (OnMosaicModeChanged.HasDelegate)
        {
            await OnMosaicModeChanged.InvokeAsync((true, equipment));
        }
    }

    private async Task OnMosaicModeFinished(EquipmentDto equipment)
    {
        // Notify parent component that mosaic mode finished
        if (OnMosaicModeChanged.HasDelegate)
        {
            await OnMosaicModeChanged.InvokeAsync((false, equipment));
        }
    }

    /// <summary>
    /// Maps this component's panel type to the list component's type field by field. It returns
    /// null when the equipment is null or has no stored panels, and an empty list when an empty
    /// list was stored.
    /// </summary>
    private List<Blazor.UI.RCL.Components.Common.SimpleMosaicPanelList.MosaicPanelInfo>? ConvertToSimpleMosaicPanelInfoList(EquipmentDto? equipment)
    {
        if (equipment == null) return null;
        var panels = GetMosaicPanelsForEquipment(equipment);
        if (panels == null) return null;

        return panels.Select(p => new Blazor.UI.RCL.Components.Common.SimpleMosaicPanelList.MosaicPanelInfo
        {
            PanelNumber = p.PanelNumber,
            RA = p.RA,
            Dec = p.Dec,
            PA = p.PA
        }).ToList();
    }

    /// <summary>
    /// Decides whether the bookmark button is shown for a row. It prefers a stored lock position
    /// and otherwise asks the map for its current coordinates.
    /// </summary>
    private bool HasOverlayCoordinates(EquipmentDto equipment)
    {
        // A lock needs both RA and Dec non-zero to count, the same rule as the locked-coordinate
        // block and GoToLockedPosition.
        if (equipment.IsPositionLocked && equipment.LockedRA != 0 && equipment.LockedDec != 0)
        {
            return true;
        }

        // Here one non-zero axis is enough, for example RA 0 with Dec 20 passes, while the lock
        // test above would reject it.
        var current = OnGetCurrentCoordinates?.Invoke();
        return current != null && (current.Ra != 0 || current.Dec != 0);
    }

    private bool IsEquipmentActionsMenuOpen(Guid equipmentId)
        => _openEquipmentActionsMenuId == equipmentId;

    private bool IsEquipmentBookmarkMenuOpen(Guid equipmentId)
        => _openEquipmentBookmarkMenuId == equipmentId;

    /// <summary>
    /// Toggles the actions menu for one row and always closes any bookmark menu first.
    /// </summary>
    private void ToggleEquipmentActionsMenu(Guid equipmentId)
    {
        _openEquipmentBookmarkMenuId = null;
        _openEquipmentActionsMenuId = _openEquipmentActionsMenuId == equipmentId ? null : equipmentId;
    }

    /// <summary>
    /// Gated on AllowPaidActions in addition to the disabled button, so a click that still gets
    /// through opens nothing.
    /// </summary>
    private void ToggleEquipmentBookmarkMenu(Guid equipmentId)
    {
        if (!AllowPaidActions)
        {
            return;
        }

        _openEquipmentActionsMenuId = null;
        _openEquipmentBookmarkMenuId = _openEquipmentBookmarkMenuId == equipmentId ? null : equipmentId;
    }

    /// <summary>
    /// Called by the root div's click handler and by both dialog openers; clearing both ids closes
    /// whichever menu is open.
    /// </summary>
    private void CloseEquipmentMenus()
    {
        _openEquipmentActionsMenuId = null;
        _openEquipmentBookmarkMenuId = null;
    }

    /// <summary>
    /// Dispatches an actions-menu choice. The menu is closed before the action runs, so it is
    /// already gone when the action rerenders; an unknown id only closes the menu.
    /// </summary>
    private async Task HandleEquipmentActionsMenuSelected(string actionId, EquipmentDto equipment)
    {
        _openEquipmentActionsMenuId = null;

        switch (actionId)
        {
            case "quick-rotation":
                await ToggleCompactRotation(equipment);
                break;
            case "mosaic-settings":
                await ToggleCompactMosaic(equipment);
                break;
            case "copy-overlay":
                await CopyEquipmentOverlay(equipment);
                break;
            case "add-to-bookmarks":
                await ShowAddEquipmentOverlayDialog(equipment);
                break;
            case "add-to-targets":
                await ShowAddEquipmentOverlaySchedulerDialog(equipment);
                break;
            case "remove-overlay":
                await RemoveEquipmentOverlay(equipment);
                break;
        }
    }

    /// <summary>
    /// Opens the bookmark dialog for the overlay's position. It builds a synthetic object and a
    /// target description from the equipment, then asks the dialog to prepare for those
    /// coordinates.
    /// </summary>
    private async Task ShowAddEquipmentOverlayDialog(EquipmentDto equipment)
    {
        if (!AllowPaidActions)
        {
            return;
        }

        CloseEquipmentMenus();
        selectedEquipment = equipment;
        // Position comes from the lock if it is valid, otherwise from the map's current
        // coordinates, or 0/0 when neither is available.
        selectedEquipmentDso = CreateEquipmentOverlayDso(equipment);
        var targetSearchResult = CreateEquipmentOverlayTargetSearchResult(equipment, selectedEquipmentDso);

        if (editTargetDialog != null)
        {
            // RA is converted from degrees to hours for the dialog, for example 83.6° becomes
            // about 5.57h. The fallbacks repeat the values CreateEquipmentOverlayDso already sets.
            await editTargetDialog.ShowForNewCoordinatesAsync(
                selectedEquipmentDso.Identifier ?? $"{equipment.NameOfEquipment} FOV",
                selectedEquipmentDso.RightAscension / 15.0, // Convert degrees to hours
                selectedEquipmentDso.Declination,
                selectedEquipmentDso.SimbadObjectType?.BaseType ?? "Equipment FOV",
                null, // Don't auto-add to list
                targetSearchResult // Pass the complete target for proper mosaic support
            );
        }

        // The flag is set even when the dialog reference is null; the dialog becomes visible
        // through its IsVisible parameter on the next render.
        isEditTargetDialogVisible = true;
    }

    /// <summary>
    /// Same setup as the bookmark dialog, but the scheduler dialog opens itself through ShowAsync,
    /// and no visibility flag is set here.
    /// </summary>
    private async Task ShowAddEquipmentOverlaySchedulerDialog(EquipmentDto equipment)
    {
        if (!AllowPaidActions)
        {
            return;
        }

        CloseEquipmentMenus();
        selectedEquipment = equipment;
        selectedEquipmentDso = CreateEquipmentOverlayDso(equipment);
        var targetSearchResult = CreateEquipmentOverlayTargetSearchResult(equipment, selectedEquipmentDso);

        if (_createScheduledTargetDialog != null)
        {
            // The dialog opens with the overlay's equipment preselected.
            await _createScheduledTargetDialog.ShowAsync(
                target: targetSearchResult,
                preSelectedEquipmentId: equipment.Id
            );
        }
    }

    /// <summary>
    /// Builds an unsaved object whose identifier is the equipment name plus " FOV" and whose
    /// coordinates are in degrees.
    /// </summary>
    private DeepSkyObjectDto CreateEquipmentOverlayDso(EquipmentDto equipment)
    {
        double ra, dec;

        // Use locked position if equipment is locked, otherwise use current mouse coordinates
        if (equipment.IsPositionLocked && equipment.LockedRA != 0 && equipment.LockedDec != 0)
        {
            // A lock is used only when both coordinates are non-zero.
            ra = equipment.LockedRA;
            dec = equipment.LockedDec;
        }
        else
        {
            // With no provider or no result both values fall back to 0, so the target lands at RA
            // 0, Dec 0.
            var coords = OnGetCurrentCoordinates?.Invoke();
            ra = coords?.Ra ?? 0;
            dec = coords?.Dec ?? 0;
        }

        return new DeepSkyObjectDto
        {
            Id = Guid.Empty, // Not saved to database yet
            Identifier = $"{equipment.NameOfEquipment} FOV",
            RightAscension = ra,
            Declination = dec,
            SimbadObjectType = new SimbadObjectTypeDto { BaseType = "Equipment FOV" }
        };
    }

    /// <summary>
    /// Builds the target handed to both dialogs. RA is turned into hours, the camera's sky PA
    /// becomes the target PA, and priority is fixed at 50.
    /// </summary>
    private TargetSearchResult CreateEquipmentOverlayTargetSearchResult(EquipmentDto equipment, DeepSkyObjectDto dso)
    {
        // Without mosaic the target becomes a 1 × 1 layout with 10 percent overlap and no rotator,
        // whatever the equipment's stored mosaic values are.
        return new TargetSearchResult
        {
            Id = Guid.Empty,
            Name = dso.Identifier ?? $"{equipment.NameOfEquipment} FOV",
            ObjectType = dso.SimbadObjectType?.BaseType ?? "Equipment FOV",
            RightAscension = dso.RightAscension / 15.0, // Convert degrees to hours
            Declination = dso.Declination,
            PA = equipment.Camera?.SkyPA ?? 0,
            Priority = 50,
            // Copy mosaic properties from equipment
            IsMosaic = equipment.EnableMosaic,
            MosaicPanelsX = equipment.EnableMosaic ? equipment.MosaicPanelsX : 1,
            MosaicPanelsY = equipment.EnableMosaic ? equipment.MosaicPanelsY : 1,
            MosaicUseRotator = equipment.EnableMosaic && equipment.MosaicUseRotator,
            MosaicOverlapPercent = equipment.EnableMosaic ? equipment.MosaicOverlapPercent : 10.0
        };
    }

    /// <summary>
    /// Clears the selection so a later dialog starts from the next overlay chosen.
    /// </summary>
    private void HandleDialogCancel()
    {
        selectedEquipmentDso = null;
        selectedEquipment = null;
    }

    /// <summary>
    /// Creates a target list item at the selected overlay's position. It expects a Show…Dialog call
    /// to have set selectedEquipmentDso first, and passes RA in degrees as stored.
    /// </summary>
    private async Task HandleOldCreateTargetListFromDialog(AddDsoDialog.CreateTargetListRequest request)
    {
        try
        {
            // The source overlay's name is appended after a blank line; when no equipment is
            // selected the name part is empty.
            var notesWithEquipmentInfo = request.Notes + $"\n\nCreated from {selectedEquipment?.NameOfEquipment} FOV overlay";

            // Create new target with coordinates from the dialog
            await TargetListItemService.CreateTargetListItemFromCoordinatesAsync(
                request.Name,
                selectedEquipmentDso!.RightAscension,
                selectedEquipmentDso.Declination,
                request.TargetListIds,
                request.Priority,
                notesWithEquipmentInfo,
                "Equipment FOV overlay position"
            );
        }
        catch (Exception)
        {
            // A bare throw rethrows with the original stack, so callers see service failures
            // unchanged.
            throw;
        }
    }
} // End of class EquipmentFovComponent
