/*
 * Shows a modal form for creating, editing or duplicating an exposure template, built by hand as a
 * render tree around a Syncfusion dialog. A caller invokes Open, which fills the form from a given
 * template or from defaults plus the ObservatoryId and EquipmentId parameters. Open also copies
 * observatories, equipment and moon avoidance profiles from SessionData, then runs a cascade: it
 * narrows equipment to the chosen observatory, lists that equipment's filters and picks a valid
 * filter. Each input is two-way bound to a private field, and Save turns those fields into a
 * create or update DTO for the exposure template API. On success the dialog hides and OnSaved is
 * raised; on failure an error line appears inside the form.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Blazor.Model.SessionData;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Blazor.Services.Api.Scheduler.Interfaces;

namespace Blazor.UI.RCL.Components.Settings;

/// <summary>
/// Modal dialog for creating/editing exposure templates.
/// </summary>
public class ExposureTemplateDialog : ApplicationComponentBase
{
    /// <summary>
    /// Shared by every dropdown in the dialog so all selects get the same compact dialog styling.
    /// </summary>
    private const string SelectCssClass = "am-select-control am-select-control--compact am-select-control--dialog";

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    [Inject]
    private SessionData SessionData { get; set; } = default!;

    [Inject]
    private IPlatformDetectionService PlatformDetectionService { get; set; } = default!;

    [Inject]
    private IExposureTemplateApiService ExposureTemplateService { get; set; } = default!;

    /// <summary>
    /// Raised only after the API returns a non-null created or updated template, and only after the
    /// dialog has already been hidden.
    /// </summary>
    [Parameter]
    public EventCallback OnSaved { get; set; }

    /// <summary>Pre-fill observatory for new templates.</summary>
    [Parameter]
    public Guid? ObservatoryId { get; set; }

    /// <summary>Pre-fill equipment for new templates.</summary>
    [Parameter]
    public Guid? EquipmentId { get; set; }

    /// <summary>
    /// Drives the SfDialog Visible parameter; set by Open, Save and Cancel, and written back
    /// through VisibleChanged when the dialog changes it itself.
    /// </summary>
    private bool _visible;
    /// <summary>
    /// True while Save awaits the API; the footer uses it to disable the Save button so a second
    /// click cannot submit again.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Filled once in OnInitializedAsync; until that completes it stays false, so early renders
    /// treat the platform as non-mobile.
    /// </summary>
    private bool _isMobilePlatform;
    /// <summary>
    /// The template being edited; Open leaves it null for new templates and for duplicates, so the
    /// update call is made only when it is set.
    /// </summary>
    private ExposureTemplateDto? _template;
    /// <summary>
    /// Chooses between the create and update paths in Save and between the two header titles.
    /// </summary>
    private bool _isNew = true;
    /// <summary>
    /// Set by Save on failure and cleared by Open; RenderContent shows it only when it is not
    /// blank.
    /// </summary>
    private string? _errorMessage;

    // Form fields
    private string _name = string.Empty;
    private ECameraFilter _filter = 0;
    private int _exposureTime = 300;
    private int _binning = 1;
    /// <summary>
    /// Gain and offset start at -1, the lowest value their numeric boxes accept, and Open resets
    /// them to -1 for each new template.
    /// </summary>
    private int _gain = -1;
    private int _offset = -1;
    private int _filterPriority = 1;
    private ETwilightType _twilight = ETwilightType.Astronomical;
    /// <summary>
    /// Null leaves the readout mode text box empty, and its placeholder text covers that empty
    /// case.
    /// </summary>
    private string? _readoutMode = null;

    // Observatory & Equipment binding
    private Guid? _observatoryId = null;
    private Guid? _equipmentId = null;

    // Dithering override (-1 = use default)
    private int _ditherEveryX = -1;

    // Per-template altitude limit (-1 = use default)
    private double _minAltitude = -1;

    // Optional per-template grade gating.
    // Default "E" = accept all.
    private string _minGradeBand = "E";
    /// <summary>
    /// Items for the Min Grade dropdown, bound by Value; NormalizeGradeBand maps anything outside A
    /// to E onto E, so the bound value always matches one of these entries.
    /// </summary>
    private readonly List<GradeOption> _gradeOptions = new()
    {
        new() { Value = "A", Text = "A" },
        new() { Value = "B", Text = "B" },
        new() { Value = "C", Text = "C" },
        new() { Value = "D", Text = "D" },
        new() { Value = "E", Text = "E (Accept all)" },
    };
    /// <summary>
    /// Row type for the grade dropdown; RenderFieldSettings maps its Text and Value properties by
    /// name.
    /// </summary>
    private class GradeOption
    {
        public string Value { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
    }

    // Filtered lists & selection
    private List<ObservatoryDto> _observatories = new();
    /// <summary>
    /// Full equipment records from SessionData, used to swap in the full record for each
    /// observatory assignment and to find the selected equipment's filters.
    /// </summary>
    private List<EquipmentDto> _allEquipment = new();
    /// <summary>
    /// Equipment offered for the selected observatory; empty when no observatory is chosen or the
    /// observatory has no assigned equipment.
    /// </summary>
    private List<EquipmentDto> _filteredEquipment = new();
    private List<MoonAvoidanceProfileDto> _moonAvoidanceProfiles = new();

    // Moon Avoidance selection
    private Guid? _moonAvoidanceProfileId = null;

    /// <summary>
    /// Filter choices for the selected equipment, deduplicated by Key; the filter dropdown is
    /// disabled while this list is empty.
    /// </summary>
    private List<FilterOption> _availableFilters = new();
    /// <summary>
    /// Key of the chosen FilterOption: either a filter definition id as text or a trimmed filter
    /// name, compared case-insensitively everywhere.
    /// </summary>
    private string? _selectedFilterKey;

    /// <summary>
    /// Every ETwilightType value; the enum values themselves are the dropdown items, so no field
    /// settings are needed for this list.
    /// </summary>
    private List<ETwilightType> _twilightOptions = Enum.GetValues<ETwilightType>().ToList();
    /// <summary>
    /// Binning choices 1 to 4, bound through Value to _binning while Text is shown.
    /// </summary>
    private List<BinningOption> _binningOptions = new()
    {
        new() { Value = 1, Text = "1x1" },
        new() { Value = 2, Text = "2x2" },
        new() { Value = 3, Text = "3x3" },
        new() { Value = 4, Text = "4x4" }
    };

    /// <summary>
    /// Text filtering in the moon avoidance dropdown is turned off on mobile platforms and on
    /// elsewhere.
    /// </summary>
    private bool AllowMobileSafeFiltering => !_isMobilePlatform;

    protected override async Task OnInitializedAsync()
    {
        // Awaited once per component instance; the result only affects renders that happen after
        // it completes.
        _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
    }

    /// <summary>
    /// Wraps the form in a modal SfDialog attached to body; header, content and footer are separate
    /// fragments passed through DialogTemplates, each rebuilt from the current fields on every
    /// render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Target", "body");
        builder.AddComponentParameter(2, "Width", "550px");
        builder.AddComponentParameter(3, "IsModal", true);
        builder.AddComponentParameter(4, "ShowCloseIcon", false);
        builder.AddComponentParameter(5, "ZIndex", 215000d);
        builder.AddComponentParameter(6, "CssClass", "x-form-dialog am-dialog am-settings-dialog exposure-template-edit-dialog");
        builder.AddComponentParameter(7, "Visible", _visible);
        // Keeps _visible in step when the dialog changes its own visibility, so the next render
        // does not push the old value back in.
        builder.AddComponentParameter(8, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _visible = value));
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(templates =>
        {
            templates.OpenComponent<DialogTemplates>(0);
            templates.AddComponentParameter(1, "Header", (RenderFragment)RenderHeader);
            templates.AddComponentParameter(2, "Content", (RenderFragment)RenderContent);
            templates.AddComponentParameter(3, "FooterTemplate", (RenderFragment)RenderFooter);
            templates.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "min-w-0");
        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "class", "am-dialog-title am-settings-dialog__title mb-0");
        // The title depends on _isNew, so a duplicated template shows the new-template title.
        builder.AddContent(6, _isNew ? L("NewExposureTemplate") : L("EditExposureTemplate"));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
        // The header close button runs the same Cancel as the footer, so both just hide the
        // dialog.
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Cancel));
        builder.AddContent(11, "Close");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Sequence numbers are fixed per source position so Blazor's diff can match elements between
    /// renders; helper methods open a region at the given number, so their inner numbering starts
    /// again at 0 without clashing.
    /// </summary>
    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-1 x-dialog-form am-dialog-form");

        // Observatory & equipment section
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "x-form-section");
        RenderSectionTitle(builder, 4, L("ObservatoryAndEquipment"));
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "form-row-inline");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "form-field");
        RenderLabel(builder, 9, L("Observatory"), required: true);
        builder.OpenComponent<SfDropDownList<Guid?, ObservatoryDto>>(10);
        builder.AddComponentParameter(11, "DataSource", _observatories);
        builder.AddComponentParameter(12, "Placeholder", L("SelectObservatory"));
        builder.AddComponentParameter(13, "CssClass", SelectCssClass);
        // AddBinding takes three sequence numbers (14, 15 and 16), which is why the next parameter
        // uses 17.
        AddBinding(builder, 14, _observatoryId, value => _observatoryId = value, () => _observatoryId);
        builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(content =>
        {
            RenderFieldSettings(content, 0, "Name", "Id");
            content.OpenComponent<DropDownListEvents<Guid?, ObservatoryDto>>(1);
            // Picking an observatory starts the cascade that reloads equipment and filters.
            content.AddComponentParameter(2, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, ObservatoryDto>>(this, OnObservatoryChanged));
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "form-field");
        RenderLabel(builder, 20, L("Equipment"), required: true);
        builder.OpenComponent<SfDropDownList<Guid?, EquipmentDto>>(21);
        builder.AddComponentParameter(22, "DataSource", _filteredEquipment);
        builder.AddComponentParameter(23, "Placeholder", L("SelectEquipment"));
        // Equipment cannot be chosen until an observatory is set, since the equipment list is
        // derived from the selected observatory.
        builder.AddComponentParameter(24, "Enabled", _observatoryId.HasValue);
        builder.AddComponentParameter(25, "CssClass", SelectCssClass);
        AddBinding(builder, 26, _equipmentId, value => _equipmentId = value, () => _equipmentId);
        builder.AddComponentParameter(29, "ChildContent", (RenderFragment)(content =>
        {
            RenderFieldSettings(content, 0, "NameOfEquipment", "Id");
            content.OpenComponent<DropDownListEvents<Guid?, EquipmentDto>>(1);
            content.AddComponentParameter(2, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, EquipmentDto>>(this, OnEquipmentChanged));
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "form-row");
        RenderLabel(builder, 32, L("TemplateName"), required: true);
        RenderTextBox(builder, 33, L("TemplateNamePlaceholder"), _name, value => _name = value, () => _name);
        builder.CloseElement();
        builder.CloseElement();

        // Exposure settings section
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "x-form-section");
        RenderSectionTitle(builder, 36, L("ExposureSettings"));

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "form-row-inline");
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "form-field");
        RenderLabel(builder, 41, L("Filter"), required: true);
        builder.OpenComponent<SfDropDownList<string, FilterOption>>(42);
        builder.AddComponentParameter(43, "DataSource", _availableFilters);
        // With no filters for the selected equipment the dropdown is disabled, and
        // _selectedFilterKey is null, so Save stays disabled too.
        builder.AddComponentParameter(44, "Enabled", _availableFilters.Any());
        builder.AddComponentParameter(45, "CssClass", SelectCssClass);
        AddBinding(builder, 46, _selectedFilterKey, value => _selectedFilterKey = value, () => _selectedFilterKey);
        builder.AddComponentParameter(49, "ChildContent", (RenderFragment)(content => RenderFieldSettings(content, 0, "DisplayName", "Key")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "form-field");
        RenderLabel(builder, 52, L("ExposureSeconds"), required: true);
        // Exposure time is limited to 1 to 3600 seconds by the numeric box.
        RenderNumeric(builder, 53, 1, 3600, _exposureTime, value => _exposureTime = value, () => _exposureTime);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "form-row-inline");
        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "form-field");
        RenderLabel(builder, 58, L("Binning"));
        builder.OpenComponent<SfDropDownList<int, BinningOption>>(59);
        builder.AddComponentParameter(60, "DataSource", _binningOptions);
        builder.AddComponentParameter(61, "CssClass", SelectCssClass);
        AddBinding(builder, 62, _binning, value => _binning = value, () => _binning);
        builder.AddComponentParameter(65, "ChildContent", (RenderFragment)(content => RenderFieldSettings(content, 0, "Text", "Value")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(66, "div");
        builder.AddAttribute(67, "class", "form-field");
        RenderLabel(builder, 68, L("ReadoutMode"));
        RenderTextBox(builder, 69, L("EmptyNinaDefault"), _readoutMode, value => _readoutMode = value, () => _readoutMode);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "form-row-inline");
        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "form-field");
        RenderLabel(builder, 74, L("GainDefault"));
        // Gain and offset accept -1 to 1000; -1 is also the value new templates start with.
        RenderNumeric(builder, 75, -1, 1000, _gain, value => _gain = value, () => _gain);
        builder.CloseElement();
        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "form-field");
        RenderLabel(builder, 78, L("OffsetDefault"));
        RenderNumeric(builder, 79, -1, 1000, _offset, value => _offset = value, () => _offset);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Sequence settings section
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "x-form-section mb-4");
        RenderSectionTitle(builder, 82, "Sequence Settings");

        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "form-row-inline");
        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", "form-field");
        RenderLabel(builder, 87, L("PriorityDefault"));
        // Priority accepts -1 to 200, with 1 as the default for new templates.
        RenderNumeric(builder, 88, -1, 200, _filterPriority, value => _filterPriority = value, () => _filterPriority);
        RenderHelperText(builder, 89, L("HighestPriority"));
        builder.CloseElement();
        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "form-field");
        RenderLabel(builder, 92, L("DitherEveryDefault"));
        // -1 is allowed as the lowest value and, per the field comment, means the default
        // dithering is used.
        RenderNumeric(builder, 93, -1, 100, _ditherEveryX, value => _ditherEveryX = value, () => _ditherEveryX);
        RenderHelperText(builder, 94, L("UsesNinaDefault"));
        builder.CloseElement();
        builder.OpenElement(95, "div");
        builder.AddAttribute(96, "class", "form-field");
        RenderLabel(builder, 97, L("MinAltitudeDefault"));
        // T is double here, so the bounds are given as -1d and 90d to match _minAltitude; -1
        // stands for the default altitude limit per the field comment.
        RenderNumeric(builder, 98, -1d, 90d, _minAltitude, value => _minAltitude = value, () => _minAltitude);
        RenderHelperText(builder, 99, L("DegreesAboveHorizon"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "form-row-inline");
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "form-field");
        RenderLabel(builder, 104, L("AcceptableTwilight"));
        builder.OpenComponent<SfDropDownList<ETwilightType, ETwilightType>>(105);
        builder.AddComponentParameter(106, "DataSource", _twilightOptions);
        builder.AddComponentParameter(107, "CssClass", SelectCssClass);
        // No field settings are rendered because each enum value serves as both the text and the
        // value.
        AddBinding(builder, 108, _twilight, value => _twilight = value, () => _twilight);
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(111, "div");
        builder.AddAttribute(112, "class", "form-field");
        RenderLabel(builder, 113, "Min Grade");
        builder.OpenComponent<SfDropDownList<string, GradeOption>>(114);
        builder.AddComponentParameter(115, "DataSource", _gradeOptions);
        builder.AddComponentParameter(116, "CssClass", SelectCssClass);
        // The binding uses sequences 117 to 119, so the next parameter starts at 120.
        AddBinding(builder, 117, _minGradeBand, value => _minGradeBand = value, () => _minGradeBand);
        builder.AddComponentParameter(120, "ChildContent", (RenderFragment)(content => RenderFieldSettings(content, 0, "Text", "Value")));
        builder.CloseComponent();
        RenderHelperText(builder, 121, "A = strictest, E = accept all.");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(122, "div");
        builder.AddAttribute(123, "class", "form-row");
        RenderLabel(builder, 124, L("MoonAvoidanceProfile"));
        builder.OpenComponent<SfDropDownList<Guid?, MoonAvoidanceProfileDto>>(125);
        builder.AddComponentParameter(126, "DataSource", _moonAvoidanceProfiles);
        builder.AddComponentParameter(127, "Placeholder", L("NoneUseFilterDefault"));
        builder.AddComponentParameter(128, "AllowFiltering", AllowMobileSafeFiltering);
        // The clear button lets the profile return to null, which the placeholder presents as
        // using the filter default.
        builder.AddComponentParameter(129, "ShowClearButton", true);
        builder.AddComponentParameter(130, "CssClass", SelectCssClass);
        AddBinding(builder, 131, _moonAvoidanceProfileId, value => _moonAvoidanceProfileId = value, () => _moonAvoidanceProfileId);
        builder.AddComponentParameter(134, "ChildContent", (RenderFragment)(content => RenderFieldSettings(content, 0, "Name", "Id")));
        builder.CloseComponent();
        RenderHelperText(builder, 135, L("OverrideMoonAvoidanceForTemplate"));
        builder.CloseElement();
        builder.CloseElement();

        // The error block only exists while a non-blank message is set, and Open clears it on each
        // opening.
        if (!string.IsNullOrWhiteSpace(_errorMessage))
        {
            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "class", "mb-4 rounded-lg border border-red-200 bg-red-50 p-3 text-sm text-red-800 dark:border-red-800 dark:bg-red-900/20 dark:text-red-200");
            builder.AddContent(138, _errorMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex items-center justify-end gap-2");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "am-btn-secondary rounded-xl px-4 py-2 text-sm font-medium");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Cancel));
        builder.AddContent(6, L("Cancel"));
        builder.CloseElement();
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Save));
        // Save stays disabled while saving or until a name, an observatory, an equipment and a
        // filter are all set; Save itself repeats the name and filter checks.
        builder.AddAttribute(11, "disabled", _saving || string.IsNullOrWhiteSpace(_name) || !_observatoryId.HasValue || !_equipmentId.HasValue || string.IsNullOrWhiteSpace(_selectedFilterKey));
        builder.AddContent(12, L("Save"));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The localizer returns a LocalizedString, which converts implicitly to its text here.
    /// </summary>
    private string L(string key) => localizer[key];

    /// <summary>
    /// The region lets this helper number its own nodes 0 to 3 without clashing with the caller's
    /// sequence numbers.
    /// </summary>
    private static void RenderSectionTitle(RenderTreeBuilder builder, int sequence, string title)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "h6");
        builder.AddAttribute(1, "class", "x-form-section-title");
        builder.OpenElement(2, "span");
        builder.AddContent(3, title);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A required field gets a trailing asterisk as separate content at sequence 3, which is left
    /// out when not required.
    /// </summary>
    private static void RenderLabel(RenderTreeBuilder builder, int sequence, string text, bool required = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "am-dialog-label");
        builder.AddContent(2, text);
        if (required)
            builder.AddContent(3, " *");
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void RenderHelperText(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "small");
        builder.AddAttribute(1, "class", "helper-text");
        builder.AddContent(2, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Tells a Syncfusion dropdown which item properties give the display text and the value, by
    /// property name as a string, so a misspelt name is not caught at compile time.
    /// </summary>
    private static void RenderFieldSettings(RenderTreeBuilder builder, int sequence, string textField, string valueField)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<DropDownListFieldSettings>(0);
        builder.AddComponentParameter(1, "Text", textField);
        builder.AddComponentParameter(2, "Value", valueField);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderTextBox(RenderTreeBuilder builder, int sequence, string placeholder, string? value, Action<string> setValue, Expression<Func<string?>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfTextBox>(0);
        builder.AddComponentParameter(1, "Placeholder", placeholder);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddComponentParameter(4, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// T is inferred from min, max and value, so one helper serves the int fields and the double
    /// altitude field.
    /// </summary>
    private void RenderNumeric<T>(RenderTreeBuilder builder, int sequence, T min, T max, T value, Action<T> setValue, Expression<Func<T>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfNumericTextBox<T>>(0);
        builder.AddComponentParameter(1, "Min", min);
        builder.AddComponentParameter(2, "Max", max);
        AddBinding(builder, 3, value, setValue, valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Emits parameters at sequence, sequence + 1 and sequence + 2, so callers must leave the next
    /// two numbers free.
    /// </summary>
    private void AddBinding<T>(RenderTreeBuilder builder, int sequence, T value, Action<T> setValue, Expression<Func<T>> valueExpression)
    {
        builder.AddComponentParameter(sequence, "Value", value);
        builder.AddComponentParameter(sequence + 1, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
        builder.AddComponentParameter(sequence + 2, "ValueExpression", valueExpression);
    }

    /// <summary>
    /// With duplicateAsNew the form is filled from template, but _template stays null and _isNew is
    /// true, so Save creates a new template rather than updating the source.
    /// </summary>
    public void Open(ExposureTemplateDto? template = null, bool duplicateAsNew = false)
    {
        _template = duplicateAsNew ? null : template;
        _isNew = template == null || duplicateAsNew;
        _errorMessage = null;

        // Load observatories & all equipment for cascading dropdowns
        _observatories = SessionData.Observatories?.ToList() ?? new();
        _allEquipment = SessionData.Equipments?.ToList() ?? new();
        _moonAvoidanceProfiles = SessionData.AvailableMoonAvoidanceProfiles?.ToList() ?? new();

        if (template != null)
        {
            _name = template.Name;
            _filter = template.Filter;
            // The exposure time is cast to int to fit the integer numeric box.
            _exposureTime = (int)template.ExposureTimeSeconds;
            _binning = template.Binning;
            _gain = template.Gain;
            _offset = template.Offset;
            _filterPriority = template.DefaultFilterPriority;
            _twilight = template.AcceptableTwilight;
            _readoutMode = template.ReadoutMode;
            _ditherEveryX = template.DitherEveryX;
            _minAltitude = template.MinAltitude;
            // Normalized so the grade dropdown value always matches one of _gradeOptions.
            _minGradeBand = NormalizeGradeBand(template.MinGradeBand);
            _observatoryId = template.ObservatoryId;
            _equipmentId = template.EquipmentId;
            _moonAvoidanceProfileId = template.MoonAvoidanceProfileId;
            // Order matters: equipment is filtered first because RefreshAvailableFilters falls
            // back to _filteredEquipment, and the template's key is set only after the options
            // exist.
            FilterEquipmentByObservatory();
            RefreshAvailableFilters();
            // Built the same way as option keys, so a template whose filter is still assigned to
            // the equipment keeps it; otherwise EnsureSelectedFilter falls back to the first
            // option.
            _selectedFilterKey = BuildFilterKey(template.FilterDefinitionId, template.EffectiveFilterName);
            EnsureSelectedFilter();
        }
        else
        {
            // These defaults mirror the field initializers, so reopening for a new template
            // discards values left over from the previous opening.
            _name = string.Empty;
            _filter = 0;
            _exposureTime = 300;
            _binning = 1;
            _gain = -1;
            _offset = -1;
            _filterPriority = 1;
            _twilight = ETwilightType.Astronomical;
            _readoutMode = null;
            _ditherEveryX = -1;
            _minAltitude = -1;
            _minGradeBand = "E";
            // Pre-fill from parameters
            _observatoryId = ObservatoryId;
            _equipmentId = EquipmentId;
            _moonAvoidanceProfileId = null;
            FilterEquipmentByObservatory();
            RefreshAvailableFilters();
            // With no prior key, EnsureSelectedFilter picks the first available filter, or null
            // when the equipment has none.
            EnsureSelectedFilter();
        }

        _visible = true;
        // Open is a public method called from outside, so a re-render is requested explicitly to
        // show the filled form.
        StateHasChanged();
    }

    private void Cancel()
    {
        // Only hides the dialog; the form fields keep their values until the next Open overwrites
        // them.
        _visible = false;
    }

    private async Task Save()
    {
        // A blank name returns silently, matching the disabled Save button.
        if (string.IsNullOrWhiteSpace(_name))
            return;

        _saving = true;
        // Rendering before the first await shows the Save button disabled for the whole API call.
        StateHasChanged();

        try
        {
            // The key must still match a current option; otherwise an error is set, and because
            // the return is inside try, finally still clears _saving.
            var selectedFilter = GetSelectedFilterOption();
            if (selectedFilter == null)
            {
                _errorMessage = "Select a filter assigned to the selected equipment.";
                return;
            }

            if (_isNew)
            {
                // When the option has no standard filter, Filter comes from parsing its display
                // name, and an unparseable name gives the enum's default value. The grade band is
                // normalized again before sending.
                var createDto = new CreateExposureTemplateDto
                {
                    Name = _name,
                    Filter = selectedFilter.StandardFilter ?? ResolveLegacyFilter(selectedFilter.DisplayName),
                    FilterDefinitionId = selectedFilter.FilterDefinitionId,
                    FilterName = selectedFilter.DisplayName,
                    StandardFilter = selectedFilter.StandardFilter,
                    ExposureTimeSeconds = _exposureTime,
                    Binning = _binning,
                    Gain = _gain,
                    Offset = _offset,
                    DefaultFilterPriority = _filterPriority,
                    AcceptableTwilight = _twilight,
                    ReadoutMode = _readoutMode,
                    DitherEveryX = _ditherEveryX,
                    MinAltitude = _minAltitude,
                    MinGradeBand = NormalizeGradeBand(_minGradeBand),
                    ObservatoryId = _observatoryId,
                    EquipmentId = _equipmentId,
                    MoonAvoidanceProfileId = _moonAvoidanceProfileId
                };
                // A null result counts as failure and keeps the dialog open with an error message.
                var created = await ExposureTemplateService.CreateTemplateAsync(createDto);
                if (created != null)
                {
                    _visible = false;
                    await OnSaved.InvokeAsync();
                }
                else
                {
                    _errorMessage = "Failed to create exposure template.";
                }
            }
            else
            {
                // Carries the same values as the create DTO, plus IsActive, which is always sent
                // as true.
                var updateDto = new UpdateExposureTemplateDto
                {
                    Name = _name,
                    Filter = selectedFilter.StandardFilter ?? ResolveLegacyFilter(selectedFilter.DisplayName),
                    FilterDefinitionId = selectedFilter.FilterDefinitionId,
                    FilterName = selectedFilter.DisplayName,
                    StandardFilter = selectedFilter.StandardFilter,
                    ExposureTimeSeconds = _exposureTime,
                    Binning = _binning,
                    Gain = _gain,
                    Offset = _offset,
                    DefaultFilterPriority = _filterPriority,
                    AcceptableTwilight = _twilight,
                    ReadoutMode = _readoutMode,
                    DitherEveryX = _ditherEveryX,
                    MinAltitude = _minAltitude,
                    MinGradeBand = NormalizeGradeBand(_minGradeBand),
                    IsActive = true,
                    ObservatoryId = _observatoryId,
                    EquipmentId = _equipmentId,
                    MoonAvoidanceProfileId = _moonAvoidanceProfileId
                };
                // _isNew is false only when Open got a template without duplicateAsNew, so
                // _template is always set on this path.
                if (_template != null)
                {
                    var updated = await ExposureTemplateService.UpdateTemplateAsync(_template.Id, updateDto);
                    if (updated != null)
                    {
                        _visible = false;
                        await OnSaved.InvokeAsync();
                    }
                    else
                    {
                        _errorMessage = "Failed to update exposure template.";
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception from the calls is shown with its message appended instead of escaping
            // the click handler.
            _errorMessage = "Error saving exposure template: " + ex.Message;
        }
        finally
        {
            // Runs after success, failure, early return and exceptions alike, re-enabling Save and
            // re-rendering to show the outcome.
            _saving = false;
            StateHasChanged();
        }
    }

    private void OnObservatoryChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, ObservatoryDto> args)
    {
        // The previous equipment may not belong to the new observatory, so it is dropped before
        // the equipment list and filters are rebuilt from the bound _observatoryId.
        _equipmentId = null;
        FilterEquipmentByObservatory();
        RefreshAvailableFilters();
        EnsureSelectedFilter();
    }

    private void OnEquipmentChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, EquipmentDto> args)
    {
        // Reads the bound _equipmentId rather than args, and keeps the current filter key when the
        // new equipment also offers that filter.
        RefreshAvailableFilters();
        EnsureSelectedFilter();
    }

    private void FilterEquipmentByObservatory()
    {
        // Without an observatory, or with one that has no assigned equipment, the equipment list
        // is emptied.
        if (_observatoryId.HasValue)
        {
            var observatory = _observatories.FirstOrDefault(o => o.Id == _observatoryId.Value);
            if (observatory?.AssignedEquipment != null && observatory.AssignedEquipment.Any())
            {
                // Each assigned entry is swapped for the record with the same Id from
                // _allEquipment, so later filter lookups see that record; entries missing there
                // are kept as they are.
                _filteredEquipment = observatory.AssignedEquipment
                    .Select(e => _allEquipment.FirstOrDefault(all => all.Id == e.Id) ?? e)
                    .ToList();
            }
            else
            {
                _filteredEquipment = new();
            }
        }
        else
        {
            _filteredEquipment = new();
        }
        // Requests a re-render so the equipment dropdown picks up the new list.
        StateHasChanged();
    }

    private void RefreshAvailableFilters()
    {
        // Looks in _allEquipment first and only falls back to _filteredEquipment for equipment
        // known only through the observatory's assignment list.
        var equipment = _allEquipment.FirstOrDefault(e => e.Id == _equipmentId)
            ?? _filteredEquipment.FirstOrDefault(e => e.Id == _equipmentId);
        var options = new List<FilterOption>();

        // AssignedFilters take precedence; the plain Filters list is used only when the equipment
        // has no assigned filters.
        if (equipment?.AssignedFilters?.Any() == true)
        {
            // Null entries and entries with neither a name nor a standard filter are dropped, the
            // rest sorted by SortOrder; the name wins over the standard filter for key and
            // display. For example, an entry with no definition id and no name gets the enum name
            // of its standard filter as both Key and DisplayName.
            options = equipment.AssignedFilters
                .Where(f => f != null && (!string.IsNullOrWhiteSpace(f.FilterName) || f.StandardFilter.HasValue))
                .OrderBy(f => f.SortOrder)
                .Select(f => new FilterOption
                {
                    Key = BuildFilterKey(f.FilterDefinitionId, f.FilterName ?? f.StandardFilter?.ToString()),
                    DisplayName = f.FilterName ?? f.StandardFilter?.ToString() ?? string.Empty,
                    FilterDefinitionId = f.FilterDefinitionId,
                    StandardFilter = f.StandardFilter
                })
                .Where(f => !string.IsNullOrWhiteSpace(f.DisplayName))
                .ToList();
        }
        else if (equipment?.Filters?.Any() == true)
        {
            // Each distinct value in the Filters list becomes an option whose key and display text
            // are both its enum name, with no definition id.
            options = equipment.Filters
                .Distinct()
                .Select(filter => new FilterOption
                {
                    Key = filter.ToString(),
                    DisplayName = filter.ToString(),
                    StandardFilter = filter
                })
                .ToList();
        }

        // Options whose keys differ only by case collapse to the first in order. For example,
        // names "Ha" and "ha " without definition ids give keys "Ha" and "ha", so only the "Ha"
        // option remains.
        _availableFilters = options
            .GroupBy(f => f.Key, StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .ToList();
    }

    private void EnsureSelectedFilter()
    {
        // No options means no possible selection, so the key is cleared and the Save button stays
        // disabled.
        if (_availableFilters.Count == 0)
        {
            _selectedFilterKey = null;
            return;
        }

        // A blank key or one no longer among the options is replaced by the first option; a key
        // that still matches is kept, even if it differs in case.
        if (string.IsNullOrWhiteSpace(_selectedFilterKey) || !_availableFilters.Any(f => string.Equals(f.Key, _selectedFilterKey, StringComparison.OrdinalIgnoreCase)))
        {
            _selectedFilterKey = _availableFilters[0].Key;
        }
    }

    /// <summary>
    /// Returns null when the key is null or no longer among the options, which Save reports as an
    /// error.
    /// </summary>
    private FilterOption? GetSelectedFilterOption()
        => _availableFilters.FirstOrDefault(f => string.Equals(f.Key, _selectedFilterKey, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A definition id takes precedence over the name; with neither, the key is an empty string.
    /// </summary>
    private static string BuildFilterKey(Guid? filterDefinitionId, string? filterName)
        => filterDefinitionId?.ToString() ?? (filterName ?? string.Empty).Trim();

    /// <summary>
    /// Parses the name into ECameraFilter ignoring case; a failed parse gives the enum's default
    /// value rather than an error.
    /// </summary>
    private static ECameraFilter ResolveLegacyFilter(string? filterName)
        => Enum.TryParse(filterName, true, out ECameraFilter parsed) ? parsed : default;

    /// <summary>
    /// Trims and upper-cases, so " b " becomes "B"; null, empty or anything outside A to E becomes
    /// "E".
    /// </summary>
    private static string NormalizeGradeBand(string? gradeBand)
    {
        var normalized = (gradeBand ?? string.Empty).Trim().ToUpperInvariant();
        return normalized is "A" or "B" or "C" or "D" or "E" ? normalized : "E";
    }

    /// <summary>
    /// One filter dropdown item; Key is what the dropdown binds, while FilterDefinitionId,
    /// StandardFilter and DisplayName are copied into the DTO on save.
    /// </summary>
    private sealed class FilterOption
    {
        public string Key { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public Guid? FilterDefinitionId { get; set; }
        public ECameraFilter? StandardFilter { get; set; }
    }

    /// <summary>
    /// Row type for the binning dropdown; Value is bound and Text is shown.
    /// </summary>
    private class BinningOption
    {
        public int Value { get; set; }
        public string Text { get; set; } = string.Empty;
    }
}
