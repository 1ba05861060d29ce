/*
 * Renders FITS header values as titled sections of label/value pairs, built by hand with a
 * RenderTreeBuilder. BuildRenderTree emits an inline style block, a header with a layout toggle
 * and an optional edit button, and then a grid wrapper filled by seven section renderers; each
 * renderer leaves out items whose values are missing, and some leave out their whole section. Edit
 * mode is shared state across these renderers. OnParametersSet copies eight parameters into
 * private edit fields only while not editing, and the renderers then swap those read-only values
 * for Syncfusion text and numeric boxes bound to the fields. ToggleEditMode raises
 * OnMetadataChanged with the edited values when edit mode is left. The component never assigns
 * UseMultiColumnLayout itself: the toggle only raises OnLayoutModeChanged, so the layout changes
 * only when a new parameter value arrives.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Inputs;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.AImage;

/// <summary>
/// Component that displays FITS header metadata in a formatted, readable way
/// </summary>
public class FitsMetadataDisplay : ApplicationComponentBase
{
    /// <summary>
    /// Style markup written at the start of every render, so each instance carries its own copy. It
    /// defines the auto-fit grids, the single-column and stacked modifiers, the toggle pill, and
    /// dark variants that apply under any ancestor with the dark class. The doubled quotes in the
    /// verbatim string become literal double quotes around multi-word font names.
    /// </summary>
    private const string EditorStyles = @"<style>
    .fits-metadata-editor {
        display: grid;
        grid-template-columns: repeat(auto-fit, minmax(15rem, 1fr));
        gap: 0.85rem 1rem;
    }

    .fits-metadata-editor--single-column {
        grid-template-columns: minmax(0, 1fr);
    }

    .fits-metadata-editor__section {
        min-width: 0;
    }

    .fits-metadata-editor__title {
        margin-bottom: 0.35rem;
        font-size: 0.72rem;
        font-weight: 800;
        letter-spacing: 0.12em;
        text-transform: uppercase;
        color: rgb(100 116 139);
    }

    .fits-metadata-editor__list {
        display: grid;
        grid-template-columns: repeat(auto-fit, minmax(11.5rem, 1fr));
        gap: 0.3rem 0.9rem;
        font-size: 0.79rem;
        line-height: 1.25rem;
    }

    .fits-metadata-editor__list--single-column {
        grid-template-columns: minmax(0, 1fr);
    }

    .fits-metadata-editor__layout-toggle {
        display: inline-flex;
        align-items: center;
        gap: 0.22rem;
        padding: 0.18rem;
        border-radius: 999px;
        border: 1px solid rgba(148, 163, 184, 0.18);
        background: rgba(248, 250, 252, 0.92);
    }

    .fits-metadata-editor__layout-btn {
        min-height: 1.65rem;
        padding: 0.2rem 0.58rem;
        border-radius: 999px;
        border: 1px solid transparent;
        background: transparent;
        color: rgb(71 85 105);
        font-size: 0.68rem;
        font-weight: 800;
        letter-spacing: 0.06em;
        text-transform: uppercase;
        line-height: 1;
        white-space: nowrap;
        transition: border-color 0.15s ease, background-color 0.15s ease, color 0.15s ease;
    }

    .fits-metadata-editor__layout-btn--active {
        border-color: rgba(59, 130, 246, 0.22);
        background: rgba(219, 234, 254, 0.88);
        color: rgb(30 64 175);
    }

    .fits-metadata-editor__item {
        display: grid;
        grid-template-columns: minmax(4.4rem, auto) minmax(0, 1fr);
        align-items: center;
        column-gap: 0.45rem;
        min-width: 0;
    }

    .fits-metadata-editor__item--stacked {
        grid-template-columns: minmax(0, 1fr);
        row-gap: 0.25rem;
    }

    .fits-metadata-editor__label {
        color: rgb(107 114 128);
        white-space: nowrap;
    }

    .fits-metadata-editor__value {
        min-width: 0;
        color: rgb(17 24 39);
    }

    .fits-metadata-editor__value--truncate {
        overflow: hidden;
        text-overflow: ellipsis;
        white-space: nowrap;
    }

    .fits-metadata-editor__value--mono {
        font-family: ui-monospace, SFMono-Regular, Menlo, Monaco, Consolas, ""Liberation Mono"", ""Courier New"", monospace;
    }

    .dark .fits-metadata-editor__title {
        color: rgb(148 163 184);
    }

    .dark .fits-metadata-editor__label {
        color: rgb(148 163 184);
    }

    .dark .fits-metadata-editor__value {
        color: rgb(241 245 249);
    }

    .dark .fits-metadata-editor__layout-toggle {
        border-color: rgba(148, 163, 184, 0.14);
        background: rgba(15, 23, 42, 0.72);
    }

    .dark .fits-metadata-editor__layout-btn {
        color: rgb(148 163 184);
    }

    .dark .fits-metadata-editor__layout-btn--active {
        border-color: rgba(56, 189, 248, 0.2);
        background: rgba(14, 116, 144, 0.26);
        color: rgb(224 242 254);
    }
</style>

";

    /// <summary>
    /// Supplies section titles and most labels. "Latitude", "Longitude", "Equinox", "1 Col",
    /// "Multi", "RA:" and "Dec:" are written as literals instead.
    /// </summary>
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; }

    /// <summary>
    /// Enables the multi-column layout; when false, sections and their lists use a single column.
    /// </summary>
    [Parameter]
    public bool UseMultiColumnLayout { get; set; } = true;

    #region Basic Info
    // Core file identification and capture context used at the top of the metadata view.
    [Parameter] public string FileName { get; set; }
    /// <summary>
    /// Shown read-only only when non-blank. In edit mode its row always appears, so a missing name
    /// can be typed in.
    /// </summary>
    [Parameter] public string ObjectName { get; set; }
    /// <summary>
    /// Shown with a fixed year-month-day, 24-hour pattern; when null, the Date row is left out.
    /// </summary>
    [Parameter] public DateTime? CaptureDate { get; set; }
    
    // EDIT MODE: Controls whether editable fields are shown when the user enters edit mode
    [Parameter] public bool AllowEdit { get; set; }
    
    // EVENT: Fires when user saves metadata changes
    [Parameter] public EventCallback<MetadataChangedEventArgs> OnMetadataChanged { get; set; }

    // EVENT: Fires when the user changes the preferred metadata layout.
    [Parameter] public EventCallback<bool> OnLayoutModeChanged { get; set; }
    
    // INTERNAL: Tracks whether the component is currently in edit mode
    private bool _isEditing = false;
    
    // EDIT FIELDS: Temporary values used while editing (only modified during edit mode)
    private string _editObjectName;
    /// <summary>
    /// These fields are refilled from their parameters by OnParametersSet whenever edit mode is
    /// off. ToggleEditMode copies them into MetadataChangedEventArgs on save, and every other
    /// parameter stays read-only.
    /// </summary>
    private string _editCamera;
    private string _editTelescope;
    private double? _editRightAscension;
    private double? _editDeclination;
    private double? _editFocalLength;
    private double? _editSiteLatitude;
    private double? _editSiteLongitude;

    #endregion

    /// <summary>
    /// Renders the header with layout toggle and edit button, followed by all metadata sections.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence 0 is taken by the styles, so the header and sections below use their own
        // numbers or regions.
        builder.AddMarkupContent(0, EditorStyles);

        // Each helper restarts its sequence numbers at 0. Wrapping each one in its own region
        // keeps frames from different helpers with equal numbers from being matched against each
        // other when the tree is diffed.
        builder.OpenRegion(1);
        RenderHeader(builder);
        builder.CloseRegion();

        builder.OpenElement(2, "div");
        // When the single-column modifier is present, the outer grid collapses to one column.
        // GetSectionListCss does the same for each section's inner list.
        builder.AddAttribute(3, "class", UseMultiColumnLayout ? "fits-metadata-editor" : "fits-metadata-editor fits-metadata-editor--single-column");

        builder.OpenRegion(4);
        RenderBasicInfoSection(builder);
        builder.CloseRegion();

        builder.OpenRegion(5);
        RenderImagingSection(builder);
        builder.CloseRegion();

        builder.OpenRegion(6);
        RenderEquipmentSection(builder);
        builder.CloseRegion();

        builder.OpenRegion(7);
        RenderAstrometrySection(builder);
        builder.CloseRegion();

        builder.OpenRegion(8);
        RenderLocationSection(builder);
        builder.CloseRegion();

        builder.OpenRegion(9);
        RenderCameraSettingsSection(builder);
        builder.CloseRegion();

        builder.OpenRegion(10);
        RenderSoftwareSection(builder);
        builder.CloseRegion();

        builder.CloseElement();
    }

    /// <summary>
    /// Title row with the layout toggle and, when allowed, the edit/save button.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        // The outer row holds the localized title on the left and, on the right, a group with the
        // two-button layout toggle and, when allowed, the edit/save button.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-2 flex items-center justify-between");

        builder.OpenElement(2, "h3");
        builder.AddAttribute(3, "class", "text-sm font-semibold text-gray-900 dark:text-white");
        builder.AddContent(4, localizer["FITSMetadata"].Value);
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "flex items-center gap-2");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "fits-metadata-editor__layout-toggle");

        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "type", "button");
        // GetLayoutButtonCss(false) marks "1 Col" as active when UseMultiColumnLayout is false.
        builder.AddAttribute(11, "class", GetLayoutButtonCss(false));
        // The callback is created with this component as receiver, so the handler's completion
        // re-renders this component.
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetMultiColumnLayoutAsync(false)));
        builder.AddContent(13, "1 Col");
        builder.CloseElement();

        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "type", "button");
        builder.AddAttribute(16, "class", GetLayoutButtonCss(true));
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetMultiColumnLayoutAsync(true)));
        builder.AddContent(18, "Multi");
        builder.CloseElement();

        builder.CloseElement();

        // The edit button exists only when AllowEdit is true; it is the only control that enters
        // or leaves edit mode.
        if (AllowEdit)
        {
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            // Green with a check icon while editing, where a click saves; blue with a pencil
            // otherwise, where a click starts editing.
            builder.AddAttribute(21, "class", "text-[11px] px-2.5 py-1 rounded " + (_isEditing ? "bg-green-600 hover:bg-green-700" : "bg-blue-600 hover:bg-blue-700") + " text-white transition-colors");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleEditMode));

            builder.OpenElement(23, "i");
            builder.AddAttribute(24, "class", "bi " + (_isEditing ? "bi-check-lg" : "bi-pencil") + " mr-1");
            builder.CloseElement();

            builder.AddContent(25, " ");
            builder.AddContent(26, (_isEditing ? localizer["SaveChanges"] : localizer["Edit"]).Value);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Unlike the later sections, this one is always opened, so its title appears even when all
    /// four items are missing. OpenSection uses sequences 0 to 6 and each item starts at a multiple
    /// of 10, which keeps the ranges from overlapping.
    /// </summary>
    private void RenderBasicInfoSection(RenderTreeBuilder builder)
    {
        OpenSection(builder, 0, localizer["BasicInfo"].Value);

        if (!string.IsNullOrWhiteSpace(FileName))
        {
            // The file name is stacked and truncated; the title attribute shows the full name on
            // hover.
            AddItem(builder, 10, localizer["File"].Value, FileName, stacked: true,
                valueCss: "fits-metadata-editor__value fits-metadata-editor__value--truncate font-medium", title: FileName);
        }

        if (!string.IsNullOrWhiteSpace(ObjectName) || _isEditing)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "fits-metadata-editor__item");
            AddLabel(builder, 22, localizer["Object"].Value);

            if (_isEditing)
            {
                builder.OpenElement(25, "dd");
                builder.AddAttribute(26, "class", "fits-metadata-editor__value");
                builder.OpenRegion(27);
                // The editor receives the current edit value, a setter that writes back into the
                // private field, and an expression naming that field for two-way binding.
                AddTextEditor(builder, _editObjectName, value => _editObjectName = value, () => _editObjectName);
                builder.CloseRegion();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(28, "dd");
                builder.AddAttribute(29, "class", "fits-metadata-editor__value fits-metadata-editor__value--truncate");
                builder.AddContent(30, ObjectName);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        if (CaptureDate.HasValue)
        {
            AddItem(builder, 40, localizer["Date"].Value, CaptureDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), stacked: true);
        }

        // Both coordinates are required here, and they are rounded to four decimals; for example,
        // 51.477928 becomes "51.4779°". The values come from the parameters, not the edit fields,
        // so while editing this line still shows the last saved values.
        if (SiteLatitude.HasValue && SiteLongitude.HasValue)
        {
            AddItem(builder, 50, localizer["Location"].Value,
                SiteLatitude.Value.ToString("F4") + "°, " + SiteLongitude.Value.ToString("F4") + "°",
                stacked: true, valueCss: "fits-metadata-editor__value text-[11px]");
        }

        CloseSection(builder);
    }

    private void RenderImagingSection(RenderTreeBuilder builder)
    {
        OpenSection(builder, 0, localizer["ImagingSettings"].Value);

        // No early return here, so an empty imaging section still renders its title.
        if (!string.IsNullOrWhiteSpace(Filter))
        {
            AddItem(builder, 10, localizer["Filter"].Value, Filter, valueCss: "fits-metadata-editor__value font-medium");
        }

        if (ExposureTime.HasValue)
        {
            // Default float formatting with no fixed decimals: 300 gives "300 s" and 0.5 gives
            // "0.5 s".
            AddItem(builder, 20, localizer["Exposure"].Value, ExposureTime.Value + " s");
        }

        if (Gain.HasValue)
        {
            // F0 rounds to a whole number; for example, 120.6 shows as "121".
            AddItem(builder, 30, localizer["Gain"].Value, Gain.Value.ToString("F0"));
        }

        if (SensorTemperature.HasValue)
        {
            // One decimal, so -9.96 shows as "-10.0°C".
            AddItem(builder, 40, localizer["Temperature"].Value, SensorTemperature.Value.ToString("F1") + "°C");
        }

        CloseSection(builder);
    }

    private void RenderEquipmentSection(RenderTreeBuilder builder)
    {
        OpenSection(builder, 0, localizer["Equipment"].Value);

        // In edit mode the Camera row always renders, even when Camera is blank, so a value can be
        // entered.
        if (!string.IsNullOrWhiteSpace(Camera) || _isEditing)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "fits-metadata-editor__item");
            AddLabel(builder, 12, localizer["Camera"].Value);

            if (_isEditing)
            {
                builder.OpenElement(15, "dd");
                builder.AddAttribute(16, "class", "fits-metadata-editor__value");
                builder.OpenRegion(17);
                AddTextEditor(builder, _editCamera, value => _editCamera = value, () => _editCamera);
                builder.CloseRegion();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(18, "dd");
                builder.AddAttribute(19, "class", "fits-metadata-editor__value fits-metadata-editor__value--truncate");
                // The title attribute exposes the full text that the truncate class may cut off
                // with an ellipsis.
                builder.AddAttribute(20, "title", Camera);
                builder.AddContent(21, Camera);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(Telescope) || _isEditing)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "fits-metadata-editor__item");
            AddLabel(builder, 32, localizer["Telescope"].Value);

            if (_isEditing)
            {
                builder.OpenElement(35, "dd");
                builder.AddAttribute(36, "class", "fits-metadata-editor__value");
                builder.OpenRegion(37);
                AddTextEditor(builder, _editTelescope, value => _editTelescope = value, () => _editTelescope);
                builder.CloseRegion();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(38, "dd");
                builder.AddAttribute(39, "class", "fits-metadata-editor__value fits-metadata-editor__value--truncate");
                builder.AddAttribute(40, "title", Telescope);
                builder.AddContent(41, Telescope);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // FocalLength.Value in the view branch is reached only when the row shows without editing,
        // which implies HasValue.
        if (FocalLength.HasValue || _isEditing)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "fits-metadata-editor__item");
            AddLabel(builder, 52, localizer["FocalLength"].Value);

            if (_isEditing)
            {
                builder.OpenElement(55, "dd");
                builder.AddAttribute(56, "class", "fits-metadata-editor__value");
                builder.OpenRegion(57);
                // F0 format with an "mm" placeholder; clearing the box sets the edit field to
                // null.
                AddNumericEditor(builder, "F0", "mm", _editFocalLength, value => _editFocalLength = value, () => _editFocalLength);
                builder.CloseRegion();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(58, "dd");
                builder.AddAttribute(59, "class", "fits-metadata-editor__value");
                builder.AddContent(60, FocalLength.Value.ToString("F0") + " mm");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        if (Aperture.HasValue)
        {
            // Aperture is view-only and is rounded to whole millimetres.
            AddItem(builder, 70, localizer["Aperture"].Value, Aperture.Value.ToString("F0") + " mm");
        }

        if (!string.IsNullOrWhiteSpace(Mount))
        {
            AddItem(builder, 80, localizer["Mount"].Value, Mount,
                valueCss: "fits-metadata-editor__value fits-metadata-editor__value--truncate", title: Mount);
        }

        // A position angle of exactly zero is hidden just like a missing one.
        if (PositionAngle.HasValue && PositionAngle.Value != 0d)
        {
            AddItem(builder, 90, localizer["PositionAngle"].Value, PositionAngle.Value.ToString("F1") + "°");
        }

        CloseSection(builder);
    }

    private void RenderAstrometrySection(RenderTreeBuilder builder)
    {
        // The whole section is skipped unless one of these five values is present or editing is
        // on. Equinox is not part of this check, so an Equinox value alone does not show the
        // section.
        if (!(RightAscension.HasValue || Declination.HasValue || PixelScaleX.HasValue || PixelScaleY.HasValue || RotationAngle.HasValue || _isEditing))
        {
            return;
        }

        OpenSection(builder, 0, localizer["Astrometry"].Value);

        // In view mode both RA and Dec must be present. That guarantees the .Value reads in the
        // else branch, and a single coordinate shows nothing.
        if ((RightAscension.HasValue && Declination.HasValue) || _isEditing)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "fits-metadata-editor__item fits-metadata-editor__item--stacked");
            AddLabel(builder, 12, localizer["Coordinates"].Value);

            if (_isEditing)
            {
                builder.OpenElement(15, "dd");
                builder.AddAttribute(16, "class", "fits-metadata-editor__value space-y-1");

                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "flex items-center gap-1");
                builder.AddMarkupContent(19, "<span class=\"text-xs\">RA:</span>");
                builder.OpenRegion(20);
                // RA is edited with four decimals and an "hours" placeholder; Dec below uses
                // "degrees".
                AddNumericEditor(builder, "F4", "hours", _editRightAscension, value => _editRightAscension = value, () => _editRightAscension);
                builder.CloseRegion();
                builder.CloseElement();

                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "flex items-center gap-1");
                builder.AddMarkupContent(23, "<span class=\"text-xs\">Dec:</span>");
                builder.OpenRegion(24);
                AddNumericEditor(builder, "F4", "degrees", _editDeclination, value => _editDeclination = value, () => _editDeclination);
                builder.CloseRegion();
                builder.CloseElement();

                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(25, "dd");
                builder.AddAttribute(26, "class", "fits-metadata-editor__value text-[11px]");
                // For example, RA 5.5 and Dec -5.391 render as "RA: 5.5000h", a line break, then
                // "Dec: -5.3910°".
                builder.AddContent(27, "RA: " + RightAscension.Value.ToString("F4") + "h");
                builder.AddMarkupContent(28, "<br>");
                builder.AddContent(29, "Dec: " + Declination.Value.ToString("F4") + "°");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        if (PixelScaleX.HasValue || PixelScaleY.HasValue)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "fits-metadata-editor__item");
            AddLabel(builder, 32, localizer["PixelScale"].Value);

            builder.OpenElement(35, "dd");
            builder.AddAttribute(36, "class", "fits-metadata-editor__value text-[11px]");
            if (PixelScaleX.HasValue)
            {
                builder.OpenElement(37, "span");
                // Two decimals with an arcseconds-per-pixel suffix; for example, 1.234 shows as
                // 1.23 "/px.
                builder.AddContent(38, PixelScaleX.Value.ToString("F2") + " \"/px");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        if (RotationAngle.HasValue)
        {
            // Rotation is view-only with two decimals, such as "12.35°" for 12.345.
            AddItem(builder, 40, localizer["Rotation"].Value, RotationAngle.Value.ToString("F2") + "°");
        }

        if (Equinox.HasValue)
        {
            // Equinox is formatted with one decimal, so 2000 shows as "2000.0".
            AddItem(builder, 50, "Equinox", Equinox.Value.ToString("F1"));
        }

        CloseSection(builder);
    }

    private void RenderLocationSection(RenderTreeBuilder builder)
    {
        // Skipped unless at least one coordinate exists or editing is on. In edit mode both rows
        // appear, so a missing coordinate can be added.
        if (!(SiteLatitude.HasValue || SiteLongitude.HasValue || _isEditing))
        {
            return;
        }

        OpenSection(builder, 0, localizer["ObservatoryLocation"].Value);

        if (SiteLatitude.HasValue || _isEditing)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "fits-metadata-editor__item");
            AddLabel(builder, 12, "Latitude");

            if (_isEditing)
            {
                builder.OpenElement(15, "dd");
                builder.AddAttribute(16, "class", "fits-metadata-editor__value");
                builder.OpenRegion(17);
                // Latitude keeps six decimals in both the editor format and the view, matching the
                // view branch below.
                AddNumericEditor(builder, "F6", "degrees", _editSiteLatitude, value => _editSiteLatitude = value, () => _editSiteLatitude);
                builder.CloseRegion();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(18, "dd");
                builder.AddAttribute(19, "class", "fits-metadata-editor__value fits-metadata-editor__value--mono");
                // Monospace keeps the digits aligned between rows; for example, 51.477928 shows as
                // "51.477928°".
                builder.AddContent(20, SiteLatitude.Value.ToString("F6") + "°");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        if (SiteLongitude.HasValue || _isEditing)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "fits-metadata-editor__item");
            AddLabel(builder, 32, "Longitude");

            if (_isEditing)
            {
                builder.OpenElement(35, "dd");
                builder.AddAttribute(36, "class", "fits-metadata-editor__value");
                builder.OpenRegion(37);
                AddNumericEditor(builder, "F6", "degrees", _editSiteLongitude, value => _editSiteLongitude = value, () => _editSiteLongitude);
                builder.CloseRegion();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(38, "dd");
                builder.AddAttribute(39, "class", "fits-metadata-editor__value fits-metadata-editor__value--mono");
                builder.AddContent(40, SiteLongitude.Value.ToString("F6") + "°");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        CloseSection(builder);
    }

    private void RenderCameraSettingsSection(RenderTreeBuilder builder)
    {
        // This section is view-only and is omitted entirely when neither value was recorded; edit
        // mode does not force it to appear.
        if (!(SetTemperature.HasValue || FocusPosition.HasValue))
        {
            return;
        }

        OpenSection(builder, 0, localizer["CameraSettings"].Value);

        if (SetTemperature.HasValue)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "fits-metadata-editor__item");
            AddLabel(builder, 12, localizer["SetTemp"].Value);

            builder.OpenElement(15, "dd");
            builder.AddAttribute(16, "class", "fits-metadata-editor__value");
            builder.AddContent(17, SetTemperature.Value.ToString("F1") + "°C");

            if (SensorTemperature.HasValue)
            {
                // Warn when the sensor did not reach its set point within 2 °C.
                float difference = Math.Abs(SetTemperature.Value - SensorTemperature.Value);
                // For example, a set point of -10 with a sensor reading of -7.5 gives 2.5, so an
                // orange warning icon appears with the tooltip "Temperature difference: 2.5°C". A
                // difference of exactly 2 shows no warning.
                if (difference > 2f)
                {
                    builder.OpenElement(18, "span");
                    builder.AddAttribute(19, "class", "text-orange-600 dark:text-orange-400 ml-1");
                    builder.AddAttribute(20, "title", "Temperature difference: " + difference.ToString("F1") + "°C");
                    builder.AddMarkupContent(21, "<i class=\"e-icons e-warning\" aria-hidden=\"true\"></i>");
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        if (FocusPosition.HasValue)
        {
            // Uses plain integer formatting with no unit.
            AddItem(builder, 30, localizer["FocusPosition"].Value, FocusPosition.Value.ToString());
        }

        CloseSection(builder);
    }

    private void RenderSoftwareSection(RenderTreeBuilder builder)
    {
        // The Software section appears only when a non-blank creator is present.
        if (string.IsNullOrWhiteSpace(SoftwareCreator))
        {
            return;
        }

        OpenSection(builder, 0, localizer["Software"].Value);
        AddItem(builder, 10, localizer["Creator"].Value, SoftwareCreator, stacked: true,
            valueCss: "fits-metadata-editor__value fits-metadata-editor__value--truncate", title: SoftwareCreator);
        CloseSection(builder);
    }

    /// <summary>
    /// Opens a section with its title and the definition list that holds its items.
    /// Uses sequence numbers <paramref name="sequence"/> to <paramref name="sequence"/> + 6.
    /// </summary>
    private void OpenSection(RenderTreeBuilder builder, int sequence, string title)
    {
        // This leaves the section div and its dl open. The caller must add its items with
        // sequences of 10 or more and then call CloseSection once, which closes the dl first and
        // then the div.
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "fits-metadata-editor__section");
        builder.OpenElement(sequence + 2, "h4");
        builder.AddAttribute(sequence + 3, "class", "fits-metadata-editor__title");
        builder.AddContent(sequence + 4, title);
        builder.CloseElement();
        builder.OpenElement(sequence + 5, "dl");
        builder.AddAttribute(sequence + 6, "class", GetSectionListCss());
    }

    /// <summary>
    /// Closes the list and section opened by <see cref="OpenSection"/>.
    /// </summary>
    private static void CloseSection(RenderTreeBuilder builder)
    {
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Adds an item label. Uses sequence numbers <paramref name="sequence"/> to <paramref name="sequence"/> + 2.
    /// </summary>
    private static void AddLabel(RenderTreeBuilder builder, int sequence, string label)
    {
        // Emits only the dt; the matching dd is opened by the caller, which is why callers
        // continue at sequence + 5.
        builder.OpenElement(sequence, "dt");
        builder.AddAttribute(sequence + 1, "class", "fits-metadata-editor__label");
        builder.AddContent(sequence + 2, label);
        builder.CloseElement();
    }

    /// <summary>
    /// Adds a read-only label/value item. Uses sequence numbers <paramref name="sequence"/> to <paramref name="sequence"/> + 8.
    /// </summary>
    private static void AddItem(RenderTreeBuilder builder, int sequence, string label, string value,
        bool stacked = false, string valueCss = "fits-metadata-editor__value", string title = null)
    {
        // Offsets: +0 and +1 for the wrapper, +2 to +4 for the label, +5 to +8 for the value.
        // Callers therefore space items 10 apart.
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", stacked
            ? "fits-metadata-editor__item fits-metadata-editor__item--stacked"
            : "fits-metadata-editor__item");
        AddLabel(builder, sequence + 2, label);
        builder.OpenElement(sequence + 5, "dd");
        builder.AddAttribute(sequence + 6, "class", valueCss);
        // When title is null, the attribute is omitted, so only long values that pass it get a
        // hover tooltip.
        if (title != null)
        {
            builder.AddAttribute(sequence + 7, "title", title);
        }
        builder.AddContent(sequence + 8, value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Adds a small full-width text box bound to an edit field.
    /// </summary>
    private void AddTextEditor(RenderTreeBuilder builder, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        // The component opens at sequence 0, which is why every caller wraps this call in its own
        // region.
        builder.OpenComponent<SfTextBox>(0);
        builder.AddComponentParameter(1, "CssClass", "e-small");
        builder.AddComponentParameter(2, "Width", "100%");
        builder.AddComponentParameter(3, "Value", value);
        // Each keystroke commit runs setValue into the private edit field. Because the callback
        // targets this component, it then re-renders with the new value.
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddComponentParameter(5, "ValueExpression", valueExpression);
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds a small full-width numeric box bound to an edit field.
    /// </summary>
    private void AddNumericEditor(RenderTreeBuilder builder, string format, string placeholder, double? value,
        Action<double?> setValue, Expression<Func<double?>> valueExpression)
    {
        // A nullable double type lets an emptied box map to null instead of zero.
        builder.OpenComponent<SfNumericTextBox<double?>>(0);
        builder.AddComponentParameter(1, "CssClass", "e-small");
        builder.AddComponentParameter(2, "Width", "100%");
        builder.AddComponentParameter(3, "Format", format);
        builder.AddComponentParameter(4, "Placeholder", placeholder);
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<double?>(this, setValue));
        builder.AddComponentParameter(7, "ValueExpression", valueExpression);
        builder.CloseComponent();
    }

    /// <summary>
    /// Initializes edit fields when the metadata changes
    /// </summary>
    protected override void OnParametersSet()
    {
        // While editing, parameter updates (for example, after a layout change re-renders the
        // parent) must not overwrite in-progress edits. Outside edit mode the copies track the
        // parameters, so editing always starts from the current values.
        if (!_isEditing)
        {
            _editObjectName = ObjectName;
            _editCamera = Camera;
            _editTelescope = Telescope;
            _editRightAscension = RightAscension;
            _editDeclination = Declination;
            _editFocalLength = FocalLength;
            _editSiteLatitude = SiteLatitude;
            _editSiteLongitude = SiteLongitude;
        }
    }

    /// <summary>
    /// Chooses CSS for section lists so the flat layout can either stay compact and multi-column
    /// or fall back to the original single-column presentation.
    /// </summary>
    private string GetSectionListCss()
    {
        // Paired with the wrapper class in BuildRenderTree: both switch to one column when
        // UseMultiColumnLayout is false.
        return UseMultiColumnLayout
            ? "fits-metadata-editor__list"
            : "fits-metadata-editor__list fits-metadata-editor__list--single-column";
    }

    /// <summary>
    /// Returns the CSS used by the compact layout-mode toggle so the active option is obvious.
    /// </summary>
    private string GetLayoutButtonCss(bool useMultiColumn)
    {
        // With UseMultiColumnLayout true, the "Multi" button (passed true) gets the active
        // modifier and "1 Col" gets only the base class; with false, the result is reversed.
        return useMultiColumn == UseMultiColumnLayout
            ? "fits-metadata-editor__layout-btn fits-metadata-editor__layout-btn--active"
            : "fits-metadata-editor__layout-btn";
    }

    /// <summary>
    /// Persists the layout mode choice only when the user actually changes it.
    /// </summary>
    private async Task SetMultiColumnLayoutAsync(bool useMultiColumn)
    {
        // Clicking the option that is already active raises nothing. Since this method never
        // assigns UseMultiColumnLayout, the visible layout changes only when the new value is
        // passed back in.
        if (useMultiColumn == UseMultiColumnLayout)
        {
            return;
        }

        await OnLayoutModeChanged.InvokeAsync(useMultiColumn);
    }

    /// <summary>
    /// Toggles between view and edit mode
    /// </summary>
    private async Task ToggleEditMode()
    {
        // Leaving edit mode sends the eight edit fields to the handler. The handler is awaited
        // before the flip, so if it throws, the component stays in edit mode with the entered
        // values.
        if (_isEditing)
        {
            // Saving changes
            var args = new MetadataChangedEventArgs
            {
                ObjectName = _editObjectName,
                Camera = _editCamera,
                Telescope = _editTelescope,
                RightAscension = _editRightAscension,
                Declination = _editDeclination,
                FocalLength = _editFocalLength,
                SiteLatitude = _editSiteLatitude,
                SiteLongitude = _editSiteLongitude
            };
            await OnMetadataChanged.InvokeAsync(args);
        }
        
        // There is no path out of edit mode that does not raise OnMetadataChanged. After the flip,
        // the view renders the parameters again, so the old values show until updated ones arrive,
        // and OnParametersSet then refreshes the edit fields.
        _isEditing = !_isEditing;
    }

    #region Section Settings
    // Capture settings displayed in the imaging settings section of the metadata summary.
    [Parameter] public string Filter { get; set; }
    /// <summary>
    /// Float values such as this one show with default formatting in the Imaging section.
    /// </summary>
    [Parameter] public float? ExposureTime { get; set; }
    [Parameter] public float? Gain { get; set; }
    /// <summary>
    /// Besides the Temperature row, this value is compared with SetTemperature in the Camera
    /// Settings section to decide whether to warn.
    /// </summary>
    [Parameter] public float? SensorTemperature { get; set; }
    #endregion

    #region Section Equipment
    // Optical and equipment metadata, including the editable subset shown only in edit mode.
    [Parameter] public string Camera { get; set; }
    /// <summary>
    /// Editable through _editTelescope, like Camera and FocalLength.
    /// </summary>
    [Parameter] public string Telescope { get; set; }
    [Parameter] public double? FocalLength { get; set; }
    [Parameter] public double? Aperture { get; set; }
    [Parameter] public string Mount { get; set; }
    /// <summary>
    /// A value of zero is treated like a missing value when rendering.
    /// </summary>
    [Parameter] public double? PositionAngle { get; set; }
    #endregion

    #region Section Astrometry
    // WCS and pointing/solution metadata shown in the compact astrometry block when available.
    [Parameter] public double? RightAscension { get; set; }
    /// <summary>
    /// Must be present together with RightAscension for the Coordinates row to appear in view mode.
    /// </summary>
    [Parameter] public double? Declination { get; set; }
    [Parameter] public double? PixelScaleX { get; set; }
    /// <summary>
    /// Counts toward showing the astrometry section and the Pixel Scale row.
    /// </summary>
    [Parameter] public double? PixelScaleY { get; set; }
    [Parameter] public double? RotationAngle { get; set; }
    [Parameter] public double? Equinox { get; set; }
    #endregion

    #region Site Location
    // Observation-site coordinates rendered in their own block so they can sit in multi-column layout.
    [Parameter] public double? SiteLatitude { get; set; }
    /// <summary>
    /// Feeds the Location line in Basic Info (only with SiteLatitude) and the Longitude row in its
    /// own section.
    /// </summary>
    [Parameter] public double? SiteLongitude { get; set; }
    #endregion

    #region Camera Control
    // Camera-control settings that only appear when they were recorded.
    [Parameter] public float? SetTemperature { get; set; }
    /// <summary>
    /// Rendered as a plain integer under Camera Settings; it alone is enough to show that section.
    /// </summary>
    [Parameter] public int? FocusPosition { get; set; }
    #endregion

    #region Section Software
    // Imaging software provenance shown near the software block.
    [Parameter] public string SoftwareCreator { get; set; }
    #endregion
}
