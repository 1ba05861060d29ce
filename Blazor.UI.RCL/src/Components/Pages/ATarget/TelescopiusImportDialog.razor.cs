/*
 * Runs a four-step modal wizard that imports targets from a CSV file. The user picks a file, the
 * import service previews it, the user chooses where the targets go and a default priority, and
 * then the CSV text and those options are sent to the import service and its result is shown.
 * BuildRenderTree wraps a dialog whose header, content and footer fragments each switch on _step,
 * and the click and change handlers move _step forward or back. When the Visible parameter turns
 * true, target lists, observatories and equipment are loaded and all wizard fields are reset, so
 * every opening starts at the upload step. The render methods and handlers share the private
 * fields, and each handler updates them before the next render reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazor.Services.Api.ATarget;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

/// <summary>
/// Dialog for importing targets from Telescopius custom lists (CSV format).
/// </summary>
public class TelescopiusImportDialog : ApplicationComponentBase
{
    #region Inject

    /// <summary>
    /// Localizer for resource strings.
    /// </summary>
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// Supplies the full equipment catalogue stored in _equipment; OnObservatoryChanged narrows it
    /// to the chosen observatory's equipment.
    /// </summary>
    [Inject] private IEquipmentApiService EquipmentService { get; set; } = default!;

    /// <summary>
    /// Supplies the observatories whose AssignedEquipment ids decide which equipment the
    /// active-target mode offers.
    /// </summary>
    [Inject] private IObservatoryApiService ObservatoryService { get; set; } = default!;

    /// <summary>
    /// Supplies the user's target lists shown in the saved-targets dropdown.
    /// </summary>
    [Inject] private ITargetListApiService TargetListService { get; set; } = default!;

    /// <summary>
    /// Used twice per import: PreviewAsync when a file is picked, and ImportAsync when Import is
    /// clicked with the same CSV text.
    /// </summary>
    [Inject] private ITelescopiusImportApiService ImportService { get; set; } = default!;

    #endregion

    #region State

    /// <summary>
    /// The dialog's own copy of visibility. OnParametersSetAsync compares it with Visible to detect
    /// an opening, so Close sets it to false before telling the parent.
    /// </summary>
    private bool _visible;
    /// <summary>
    /// Starts at Upload, the enum's default, and ResetState sets it back to Upload on each opening.
    /// </summary>
    private ImportStep _step;
    /// <summary>
    /// Raw file text as read. The same string is previewed and later sent in the import request, so
    /// the preview and the import see identical input.
    /// </summary>
    private string? _csvContent;
    private string? _fileName;
    private string? _errorMessage;
    /// <summary>
    /// Kept null rather than empty when a file yields no rows or fails, so the Next button and
    /// CanImport need only one check.
    /// </summary>
    private List<TelescopiusImportRowDto>? _previewRows;
    /// <summary>
    /// False sends targets to a saved list and shows the list controls. True sends them as active
    /// targets and shows the observatory and equipment controls.
    /// </summary>
    private bool _importAsActive;
    private Guid? _selectedTargetListId;
    private string? _newListName;
    private Guid? _selectedObservatoryId;
    private Guid? _selectedEquipmentId;
    /// <summary>
    /// Matches the value ResetState restores. The numeric box limits user edits to 1–99.
    /// </summary>
    private int _defaultPriority = 50;
    /// <summary>
    /// The three reference lists are filled only by LoadDataAsync and are not cleared by
    /// ResetState. They stay null on the first opening if loading fails.
    /// </summary>
    private List<TargetListDto>? _targetLists;
    private List<ObservatoryDto>? _observatories;
    private List<EquipmentDto>? _equipment;
    /// <summary>
    /// Never null: ResetState and OnObservatoryChanged either clear it or replace it with a new
    /// list, so the equipment dropdown always gets a data source.
    /// </summary>
    private List<EquipmentDto> _filteredEquipment = new List<EquipmentDto>();
    /// <summary>
    /// Null until an import attempt ends. An exception is turned into a failed response here, so
    /// the complete step always has something to show.
    /// </summary>
    private TelescopiusImportResponseDto? _importResult;

    #endregion


    /// <summary>
    /// Gets or sets whether the dialog is visible.
    /// </summary>
    [Parameter]
    public bool Visible { get; set; }

    /// <summary>
    /// Gets or sets the callback when dialog visibility changes.
    /// </summary>
    [Parameter]
    public EventCallback<bool> VisibleChanged { get; set; }

    /// <summary>
    /// Gets or sets the callback when import is complete.
    /// </summary>
    [Parameter]
    public EventCallback OnImportComplete { get; set; }

    #region Rendering

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers in this and the fragment methods are fixed literals. Blazor's diff
        // matches frames by them across renders, so each one must stay constant and unique within
        // its fragment when markup is added or moved.
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Width", "680px");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", false);
        builder.AddComponentParameter(4, "CssClass", "am-dialog am-settings-dialog telescopius-import-dialog");
        builder.AddComponentParameter(5, "Visible", _visible);
        // Visibility changes raised by the dialog itself only update _visible here. The parent
        // hears about a close only through Close.
        builder.AddComponentParameter(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _visible = value));
        // The header, content and footer fragments start their own sequence ranges at 10, 24 and
        // 238. Each is rebuilt from the current fields on every render.
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(templates =>
        {
            templates.OpenComponent<DialogTemplates>(8);
            templates.AddComponentParameter(9, "Header", (RenderFragment)BuildHeader);
            templates.AddComponentParameter(23, "Content", (RenderFragment)BuildContent);
            templates.AddComponentParameter(237, "FooterTemplate", (RenderFragment)BuildFooter);
            templates.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the dialog header with title and close button.
    /// </summary>
    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "min-w-0");
        builder.OpenElement(14, "h2");
        builder.AddAttribute(15, "class", "am-settings-dialog__title mb-0");
        builder.AddContent(16, localizer["ImportFromTelescopius"].Value);
        builder.CloseElement();
        builder.CloseElement();
        // The header close button is rendered in every step, including Importing, where the footer
        // shows no buttons.
        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "type", "button");
        builder.AddAttribute(20, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddContent(22, localizer["Close"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the dialog body for the current step.
    /// </summary>
    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "am-dialog-form space-y-4");

        // Exactly one step body is rendered. Importing shows only a spinner while ExecuteImport
        // awaits the service.
        if (_step == ImportStep.Upload)
        {
            BuildUploadStep(builder);
        }
        else if (_step == ImportStep.Configure)
        {
            BuildConfigureStep(builder);
        }
        else if (_step == ImportStep.Importing)
        {
            BuildImportingStep(builder);
        }
        else if (_step == ImportStep.Complete)
        {
            BuildCompleteStep(builder);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the upload step with instructions and file picker.
    /// </summary>
    private void BuildUploadStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "space-y-4");

        builder.OpenElement(28, "section");
        builder.AddAttribute(29, "class", "am-card am-card--soft p-4");
        builder.OpenElement(30, "h3");
        builder.AddAttribute(31, "class", "am-section-title mb-2 flex items-center gap-2");
        builder.AddMarkupContent(32, "<svg class=\"h-5 w-5 text-amber-500\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path d=\"M11 3a1 1 0 10-2 0v1a1 1 0 102 0V3zM15.657 5.757a1 1 0 00-1.414-1.414l-.707.707a1 1 0 001.414 1.414l.707-.707zM18 10a1 1 0 01-1 1h-1a1 1 0 110-2h1a1 1 0 011 1zM5.05 6.464A1 1 0 106.464 5.05l-.707-.707a1 1 0 00-1.414 1.414l.707.707zM5 10a1 1 0 01-1 1H3a1 1 0 110-2h1a1 1 0 011 1zM8 16v-1h4v1a2 2 0 11-4 0zM12 14c.015-.34.208-.646.477-.859a4 4 0 10-4.954 0c.27.213.462.519.476.859h4.002z\"></path></svg>\n");
        builder.AddContent(33, localizer["HowToExportFromTelescopius"].Value);
        builder.CloseElement();
        builder.OpenElement(35, "ol");
        builder.AddAttribute(36, "class", "list-decimal list-inside space-y-1 text-sm text-slate-600 dark:text-slate-300");
        builder.OpenElement(37, "li");
        builder.AddContent(38, localizer["TelescopiusStep1"].Value);
        builder.CloseElement();
        builder.OpenElement(40, "li");
        builder.AddContent(41, localizer["TelescopiusStep2"].Value);
        builder.CloseElement();
        builder.OpenElement(43, "li");
        builder.AddContent(44, localizer["TelescopiusStep3"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "rounded-2xl border-2 border-dashed border-slate-300 p-6 text-center dark:border-slate-700");
        // The file input is hidden. The label below points at its id "csv-upload", so clicking the
        // label opens the browser's file picker.
        builder.OpenComponent<InputFile>(48);
        builder.AddComponentParameter(49, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelected));
        // The accept value only filters what the browser's picker offers. The file content is not
        // checked here before it is read.
        builder.AddComponentParameter(50, "accept", ".csv");
        builder.AddComponentParameter(51, "class", "hidden");
        builder.AddComponentParameter(52, "id", "csv-upload");
        builder.CloseComponent();
        builder.OpenElement(54, "label");
        builder.AddAttribute(55, "for", "csv-upload");
        builder.AddAttribute(56, "class", "cursor-pointer");
        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "flex flex-col items-center");
        builder.AddMarkupContent(59, "<svg class=\"mb-2 h-12 w-12 text-slate-400\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M7 16a4 4 0 01-.88-7.903A5 5 0 1115.9 6L16 6a5 5 0 011 9.9M15 13l-3-3m0 0l-3 3m3-3v12\"></path></svg>\n");
        builder.OpenElement(60, "span");
        builder.AddAttribute(61, "class", "font-medium text-slate-700 dark:text-slate-200");
        builder.AddContent(62, localizer["ClickToUploadCSV"].Value);
        builder.CloseElement();
        builder.OpenElement(64, "span");
        builder.AddAttribute(65, "class", "text-sm text-slate-500 dark:text-slate-400");
        builder.AddContent(66, localizer["CSVFilesOnly"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The file name is set before reading, so this card also appears when reading or preview
        // fails. The error box below then explains the failure.
        if (!string.IsNullOrEmpty(_fileName))
        {
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "am-card am-card--soft flex items-center gap-2 p-3");
            builder.AddMarkupContent(69, "<svg class=\"h-5 w-5 text-emerald-500\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M5 13l4 4L19 7\"></path></svg>\n");
            builder.OpenElement(70, "span");
            builder.AddAttribute(71, "class", "font-medium text-slate-800 dark:text-slate-100");
            builder.AddContent(72, _fileName);
            builder.CloseElement();
            builder.OpenElement(74, "span");
            builder.AddAttribute(75, "class", "text-sm text-emerald-600 dark:text-emerald-300");
            builder.AddContent(76, "(");
            // When _previewRows is null this writes nothing, leaving empty parentheses next to the
            // file name.
            builder.AddContent(77, _previewRows?.Count);
            builder.AddContent(78, " ");
            builder.AddContent(79, localizer["TargetsFound"].Value);
            builder.AddContent(80, ")");
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(_errorMessage))
        {
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "rounded-2xl border border-rose-300/60 bg-rose-50 px-4 py-3 text-sm text-rose-700 dark:border-rose-900/50 dark:bg-rose-950/30 dark:text-rose-200");
            builder.AddContent(83, _errorMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the configure step with destination and priority options.
    /// </summary>
    private void BuildConfigureStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "space-y-4");

        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "am-card am-card--soft p-3");
        builder.OpenElement(88, "span");
        builder.AddAttribute(89, "class", "text-sm text-slate-600 dark:text-slate-300");
        builder.AddContent(90, _previewRows?.Count);
        builder.AddContent(91, " ");
        builder.AddContent(92, localizer["TargetsToImport"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(94, "section");
        builder.AddAttribute(95, "class", "am-card am-card--soft p-4");
        builder.OpenElement(96, "label");
        builder.AddAttribute(97, "class", "am-dialog-label");
        builder.AddContent(98, localizer["ImportAs"].Value);
        builder.CloseElement();
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "flex flex-wrap gap-2");
        builder.OpenElement(102, "button");
        builder.AddAttribute(103, "type", "button");
        // Each mode button marks itself active from _importAsActive. Because the callbacks use
        // this component as receiver, a click re-renders and swaps the section shown below.
        builder.AddAttribute(104, "class", !_importAsActive ? "am-action-btn am-action-btn--active" : "am-action-btn");
        builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _importAsActive = false));
        builder.AddContent(106, localizer["SavedTargets"].Value);
        builder.CloseElement();
        builder.OpenElement(108, "button");
        builder.AddAttribute(109, "type", "button");
        builder.AddAttribute(110, "class", _importAsActive ? "am-action-btn am-action-btn--active" : "am-action-btn");
        builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _importAsActive = true));
        builder.AddContent(112, localizer["ActiveTargets"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The saved-list section and the active-target section are mutually exclusive. Values
        // entered in the hidden section are kept and still go into the request.
        if (!_importAsActive)
        {
            builder.OpenElement(113, "section");
            builder.AddAttribute(114, "class", "am-card am-card--soft p-4 space-y-3");

            builder.OpenElement(115, "div");
            builder.OpenElement(116, "label");
            builder.AddAttribute(117, "class", "am-dialog-label");
            builder.AddContent(118, localizer["TargetList"].Value);
            builder.CloseElement();
            // Value, ValueChanged and ValueExpression bind the selected list id two ways. The
            // field settings map each TargetListDto's Id and Name to value and text.
            builder.OpenComponent<SfDropDownList<Guid?, TargetListDto>>(120);
            builder.AddComponentParameter(121, "DataSource", _targetLists);
            builder.AddComponentParameter(122, "Placeholder", localizer["SelectOrCreateNew"].Value);
            builder.AddComponentParameter(123, "CssClass", "am-select-control w-full");
            builder.AddComponentParameter(124, "Value", _selectedTargetListId);
            builder.AddComponentParameter(125, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _selectedTargetListId = value));
            builder.AddComponentParameter(126, "ValueExpression", (Expression<Func<Guid?>>)(() => _selectedTargetListId));
            builder.AddComponentParameter(127, "ChildContent", (RenderFragment)(fields =>
            {
                fields.OpenComponent<DropDownListFieldSettings>(128);
                fields.AddComponentParameter(129, "Value", "Id");
                fields.AddComponentParameter(130, "Text", "Name");
                fields.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(132, "div");
            builder.OpenElement(133, "label");
            builder.AddAttribute(134, "class", "am-dialog-label");
            // The new-name box and the list dropdown can both be filled. CanImport accepts either
            // one, and the request carries both.
            builder.AddContent(135, localizer["OrEnterNewListName"].Value);
            builder.CloseElement();
            builder.OpenComponent<InputText>(137);
            builder.AddComponentParameter(138, "class", "am-native-control");
            builder.AddComponentParameter(139, "placeholder", localizer["OrEnterNewListName"].Value);
            builder.AddComponentParameter(140, "Value", _newListName);
            builder.AddComponentParameter(141, "ValueChanged", EventCallback.Factory.Create<string?>(this, value => _newListName = value));
            builder.AddComponentParameter(142, "ValueExpression", (Expression<Func<string?>>)(() => _newListName));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        if (_importAsActive)
        {
            builder.OpenElement(143, "section");
            builder.AddAttribute(144, "class", "am-card am-card--soft p-4 space-y-3");

            builder.OpenElement(145, "div");
            builder.OpenElement(146, "label");
            builder.AddAttribute(147, "class", "am-dialog-label");
            builder.AddContent(148, localizer["Observatory"].Value);
            builder.AddContent(149, " ");
            builder.AddMarkupContent(150, "<span class=\"text-red-500\">*</span>");
            builder.CloseElement();
            // This dropdown gets Value but no ValueChanged. _selectedObservatoryId is written only
            // by OnObservatoryChanged through the ValueChange event.
            builder.OpenComponent<SfDropDownList<Guid?, ObservatoryDto>>(152);
            builder.AddComponentParameter(153, "Value", _selectedObservatoryId);
            builder.AddComponentParameter(154, "DataSource", _observatories);
            builder.AddComponentParameter(155, "Placeholder", localizer["SelectObservatory"].Value);
            builder.AddComponentParameter(156, "CssClass", "am-select-control w-full");
            builder.AddComponentParameter(157, "ChildContent", (RenderFragment)(children =>
            {
                children.OpenComponent<DropDownListEvents<Guid?, ObservatoryDto>>(158);
                children.AddComponentParameter(159, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<Guid?, ObservatoryDto>>(this, OnObservatoryChanged));
                children.CloseComponent();
                children.OpenComponent<DropDownListFieldSettings>(161);
                children.AddComponentParameter(162, "Value", "Id");
                children.AddComponentParameter(163, "Text", "Name");
                children.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(165, "div");
            builder.OpenElement(166, "label");
            builder.AddAttribute(167, "class", "am-dialog-label");
            builder.AddContent(168, localizer["Equipment"].Value);
            builder.AddContent(169, " ");
            builder.AddMarkupContent(170, "<span class=\"text-red-500\">*</span>");
            builder.CloseElement();
            builder.OpenComponent<SfDropDownList<Guid?, EquipmentDto>>(172);
            // Bound to the filtered list, not the full catalogue, so only equipment assigned to
            // the chosen observatory can be picked.
            builder.AddComponentParameter(173, "DataSource", _filteredEquipment);
            builder.AddComponentParameter(174, "Placeholder", localizer["SelectEquipment"].Value);
            // Disabled until an observatory is chosen, because the filtered list is empty before
            // then.
            builder.AddComponentParameter(175, "Enabled", _selectedObservatoryId.HasValue);
            builder.AddComponentParameter(176, "CssClass", "am-select-control w-full");
            builder.AddComponentParameter(177, "Value", _selectedEquipmentId);
            builder.AddComponentParameter(178, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _selectedEquipmentId = value));
            builder.AddComponentParameter(179, "ValueExpression", (Expression<Func<Guid?>>)(() => _selectedEquipmentId));
            builder.AddComponentParameter(180, "ChildContent", (RenderFragment)(fields =>
            {
                fields.OpenComponent<DropDownListFieldSettings>(181);
                fields.AddComponentParameter(182, "Value", "Id");
                fields.AddComponentParameter(183, "Text", "NameOfEquipment");
                fields.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.OpenElement(184, "section");
        builder.AddAttribute(185, "class", "am-card am-card--soft p-4");
        builder.OpenElement(186, "label");
        builder.AddAttribute(187, "class", "am-dialog-label");
        builder.AddContent(188, localizer["DefaultPriority"].Value);
        builder.CloseElement();
        // Bound two ways to _defaultPriority. Min 1, Max 99, Step 1 and the N0 format keep the
        // value a whole number in that range.
        builder.OpenComponent<SfNumericTextBox<int>>(190);
        builder.AddComponentParameter(191, "Min", 1);
        builder.AddComponentParameter(192, "Max", 99);
        builder.AddComponentParameter(193, "Step", 1);
        builder.AddComponentParameter(194, "Format", "N0");
        builder.AddComponentParameter(195, "CssClass", "am-select-control am-select-control--compact w-28");
        builder.AddComponentParameter(196, "Value", _defaultPriority);
        builder.AddComponentParameter(197, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _defaultPriority = value));
        builder.AddComponentParameter(198, "ValueExpression", (Expression<Func<int>>)(() => _defaultPriority));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the progress indicator while importing.
    /// </summary>
    private void BuildImportingStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(199, "div");
        builder.AddAttribute(200, "class", "flex flex-col items-center justify-center py-8 text-center");
        builder.AddMarkupContent(201, "<div class=\"spinner spinner-xl mb-4\"></div>\n");
        builder.OpenElement(202, "span");
        builder.AddAttribute(203, "class", "w-full text-center text-slate-600 dark:text-slate-300");
        builder.AddContent(204, localizer["ImportingTargets"].Value);
        builder.AddContent(205, "...");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the import result.
    /// </summary>
    private void BuildCompleteStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(206, "div");
        builder.AddAttribute(207, "class", "text-center py-6");

        // A null result, such as when the service returns nothing, falls into the failure branch
        // and shows an empty message.
        if (_importResult?.Success == true)
        {
            builder.AddMarkupContent(208, "<svg class=\"mx-auto mb-4 h-16 w-16 text-emerald-500\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M5 13l4 4L19 7\"></path></svg>\n");
            builder.OpenElement(209, "h3");
            builder.AddAttribute(210, "class", "mb-2 text-xl font-semibold text-slate-900 dark:text-white");
            builder.AddContent(211, localizer["ImportComplete"].Value);
            builder.CloseElement();
            builder.OpenElement(213, "div");
            builder.AddAttribute(214, "class", "space-y-1 text-slate-600 dark:text-slate-300");
            builder.OpenElement(215, "p");
            builder.AddContent(216, _importResult.ImportedCount);
            builder.AddContent(217, " ");
            builder.AddContent(218, localizer["TargetsImported"].Value);
            builder.CloseElement();
            // The matched and failed lines appear only when their counts are above zero. For
            // example, with 10 imported, 7 matched and 0 failed, only the imported and matched
            // lines are shown.
            if (_importResult.MatchedCount > 0)
            {
                builder.OpenElement(219, "p");
                builder.AddAttribute(220, "class", "text-sm text-emerald-600 dark:text-emerald-300");
                builder.AddContent(221, _importResult.MatchedCount);
                builder.AddContent(222, " ");
                builder.AddContent(223, localizer["MatchedToDSODatabase"].Value);
                builder.CloseElement();
            }
            if (_importResult.FailedCount > 0)
            {
                builder.OpenElement(224, "p");
                builder.AddAttribute(225, "class", "text-sm text-amber-600 dark:text-amber-300");
                builder.AddContent(226, _importResult.FailedCount);
                builder.AddContent(227, " ");
                builder.AddContent(228, localizer["FailedToImport"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(229, "<svg class=\"mx-auto mb-4 h-16 w-16 text-rose-500\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M6 18L18 6M6 6l12 12\"></path></svg>\n");
            builder.OpenElement(230, "h3");
            builder.AddAttribute(231, "class", "mb-2 text-xl font-semibold text-slate-900 dark:text-white");
            builder.AddContent(232, localizer["ImportFailed"].Value);
            builder.CloseElement();
            builder.OpenElement(234, "p");
            builder.AddAttribute(235, "class", "text-rose-600 dark:text-rose-300");
            builder.AddContent(236, _importResult?.ErrorMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the footer buttons for the current step.
    /// </summary>
    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(238, "div");
        builder.AddAttribute(239, "class", "flex justify-end gap-2 w-full");

        // Footer buttons depend on the step. Importing has none, so Import cannot be clicked again
        // while a request is running.
        if (_step == ImportStep.Upload)
        {
            builder.OpenElement(240, "button");
            builder.AddAttribute(241, "type", "button");
            builder.AddAttribute(242, "class", "rounded-xl border border-slate-300 px-4 py-2 text-sm font-medium text-slate-700 hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
            builder.AddAttribute(243, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddContent(244, localizer["Cancel"].Value);
            builder.CloseElement();
            builder.OpenElement(246, "button");
            builder.AddAttribute(247, "type", "button");
            builder.AddAttribute(248, "class", "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium");
            // Next stays disabled until a file has produced at least one preview row. That is the
            // only way GoToConfigureStep is reached.
            builder.AddAttribute(249, "disabled", _previewRows == null || !_previewRows.Any());
            builder.AddAttribute(250, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToConfigureStep));
            builder.AddContent(251, localizer["Next"].Value);
            builder.CloseElement();
        }
        else if (_step == ImportStep.Configure)
        {
            builder.OpenElement(252, "button");
            builder.AddAttribute(253, "type", "button");
            builder.AddAttribute(254, "class", "rounded-xl border border-slate-300 px-4 py-2 text-sm font-medium text-slate-700 hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
            builder.AddAttribute(255, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToUploadStep));
            builder.AddContent(256, localizer["Back"].Value);
            builder.CloseElement();
            builder.OpenElement(258, "button");
            builder.AddAttribute(259, "type", "button");
            builder.AddAttribute(260, "class", "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium");
            // CanImport is re-evaluated on every render, so the button enables as soon as the
            // required selections for the current mode are made.
            builder.AddAttribute(261, "disabled", !CanImport());
            builder.AddAttribute(262, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExecuteImport));
            builder.AddContent(263, localizer["Import"].Value);
            builder.CloseElement();
        }
        else if (_step == ImportStep.Complete)
        {
            builder.OpenElement(264, "button");
            builder.AddAttribute(265, "type", "button");
            builder.AddAttribute(266, "class", "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium");
            builder.AddAttribute(267, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddContent(268, localizer["Close"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    #endregion

    /// <inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        // Acts only on a change of the Visible parameter. Opening triggers a reload and a reset.
        // Closing has already set _visible to false in Close, so the parent's false matches it and
        // nothing happens.
        if (Visible != _visible)
        {
            _visible = Visible;
            if (_visible)
            {
                // Loading comes first and ResetState second. ResetState clears only wizard fields,
                // not the lists just loaded.
                await LoadDataAsync();
                ResetState();
            }
        }
    }

    /// <summary>
    /// Loads reference data needed for the dialog.
    /// </summary>
    private async Task LoadDataAsync()
    {
        try
        {
            // Load in parallel
            var targetListsTask = TargetListService.GetUserTargetListsAsync();
            var observatoriesTask = ObservatoryService.GetUserObservatoriesAsync();
            var equipmentTask = EquipmentService.GetAllEquipmentAsync();

            // WhenAll throws if any request fails. The assignments below are then skipped, so all
            // three lists keep their previous values.
            await Task.WhenAll(targetListsTask, observatoriesTask, equipmentTask);

            // The tasks have already completed, so these awaits just return the results. A null
            // result stays null instead of becoming an empty list.
            _targetLists = (await targetListsTask)?.ToList();
            _observatories = (await observatoriesTask)?.ToList();
            _equipment = (await equipmentTask)?.ToList();
        }
        catch (Exception ex)
        {
            // A load failure is only written to the console. The dialog still opens, with empty
            // dropdowns if nothing was loaded before.
            Console.WriteLine($"Error loading data: {ex.Message}");
        }
    }

    /// <summary>
    /// Resets the dialog state.
    /// </summary>
    private void ResetState()
    {
        // Restores every wizard field to its starting value so a reopened dialog does not show the
        // previous file, selections or result. The reference lists are kept.
        _step = ImportStep.Upload;
        _csvContent = null;
        _fileName = null;
        _errorMessage = null;
        _previewRows = null;
        _importAsActive = false;
        _selectedTargetListId = null;
        _newListName = null;
        _selectedObservatoryId = null;
        _selectedEquipmentId = null;
        _defaultPriority = 50;
        _importResult = null;
        // Cleared in place rather than replaced, which keeps the field non-null.
        _filteredEquipment.Clear();
    }

    /// <summary>
    /// Handles observatory selection change to filter equipment.
    /// </summary>
    private void OnObservatoryChanged(ChangeEventArgs<Guid?, ObservatoryDto> args)
    {
        // Any earlier equipment choice is dropped, because it may not belong to the new
        // observatory.
        _selectedObservatoryId = args.Value;
        _selectedEquipmentId = null;

        if (_selectedObservatoryId.HasValue && _observatories != null && _equipment != null)
        {
            var observatory = _observatories.FirstOrDefault(o => o.Id == _selectedObservatoryId.Value);
            if (observatory != null)
            {
                // Collects the ids of the observatory's assigned equipment, or an empty list if it
                // has none recorded. Filtering on that empty list then gives no equipment.
                var assignedEquipmentIds = observatory.AssignedEquipment?.Select(e => e.Id).ToList() ?? new List<Guid>();
                // Keeps catalogue items whose id is assigned, in catalogue order. For example,
                // assigned {A, B} against catalogue {A, B, C} gives {A, B}.
                _filteredEquipment = _equipment.Where(e => assignedEquipmentIds.Contains(e.Id)).ToList();
            }
            else
            {
                // An id not found among the loaded observatories, a cleared selection or missing
                // reference data all leave the equipment list empty.
                _filteredEquipment.Clear();
            }
        }
        else
        {
            _filteredEquipment.Clear();
        }

        // Requests a render so the equipment dropdown picks up the new list and its enabled state.
        StateHasChanged();
    }

    /// <summary>
    /// Handles file selection.
    /// </summary>
    private async Task OnFileSelected(InputFileChangeEventArgs e)
    {
        // The old error is cleared first, so a successful new file removes the earlier message.
        _errorMessage = null;

        try
        {
            var file = e.File;
            if (file == null) return;

            // Recorded before reading, so the name is shown even if the read or preview below
            // fails.
            _fileName = file.Name;

            // Files over 10 × 1024 × 1024 = 10,485,760 bytes make the read throw. The catch below
            // turns that into a localized error message.
            using var stream = file.OpenReadStream(maxAllowedSize: 10 * 1024 * 1024); // 10MB max
            using var reader = new StreamReader(stream);
            _csvContent = await reader.ReadToEndAsync();

            // Preview the CSV
            _previewRows = await ImportService.PreviewAsync(_csvContent);

            // An empty preview is stored as null and given a localized message, so Next stays
            // disabled.
            if (_previewRows == null || !_previewRows.Any())
            {
                _errorMessage = localizer["NoValidTargetsFound"];
                _previewRows = null;
            }
        }
        catch (Exception ex)
        {
            // Any read or preview exception is shown as the localized prefix plus the exception
            // message, and the preview is discarded.
            _errorMessage = $"{localizer["ErrorReadingFile"]}: {ex.Message}";
            _previewRows = null;
        }

        StateHasChanged();
    }

    /// <summary>
    /// Transitions to the configure step.
    /// </summary>
    private void GoToConfigureStep()
    {
        // Selections already made are kept. Going back and forth between the steps does not lose
        // configuration.
        _step = ImportStep.Configure;
    }

    /// <summary>
    /// Transitions back to the upload step.
    /// </summary>
    private void GoToUploadStep()
    {
        // Only the step changes. The current file, preview and selections stay, and picking
        // another file replaces the CSV text and preview.
        _step = ImportStep.Upload;
    }

    /// <summary>
    /// Checks if the import can proceed.
    /// </summary>
    private bool CanImport()
    {
        // No rows means nothing to import, whatever the mode.
        if (_previewRows == null || !_previewRows.Any())
            return false;

        if (_importAsActive)
        {
            // Active mode needs both an observatory and an equipment id. An observatory alone is
            // not enough.
            return _selectedObservatoryId.HasValue && _selectedEquipmentId.HasValue;
        }

        // Saved mode needs an existing list or a new name that is not just whitespace. For
        // example, a name of "  " with no list selected returns false.
        return _selectedTargetListId.HasValue || !string.IsNullOrWhiteSpace(_newListName);
    }

    /// <summary>
    /// Executes the import operation.
    /// </summary>
    private async Task ExecuteImport()
    {
        // Without CSV text there is nothing to send, so the step does not change and no request is
        // made.
        if (string.IsNullOrEmpty(_csvContent))
            return;

        // Switching to Importing and rendering before the await shows the spinner and removes the
        // footer buttons while the request runs.
        _step = ImportStep.Importing;
        StateHasChanged();

        try
        {
            // The request carries the fields of both modes plus the mode flag. Values chosen
            // before switching mode are sent as well.
            var request = new TelescopiusImportRequestDto
            {
                CsvContent = _csvContent,
                TargetListId = _selectedTargetListId,
                NewTargetListName = _newListName,
                ImportAsActiveTargets = _importAsActive,
                ObservatoryId = _selectedObservatoryId,
                EquipmentId = _selectedEquipmentId,
                DefaultPriority = _defaultPriority
            };

            _importResult = await ImportService.ImportAsync(request);
        }
        catch (Exception ex)
        {
            // A failed call becomes a failed response carrying the exception message, so the
            // complete step shows it like a service-reported failure.
            _importResult = new TelescopiusImportResponseDto
            {
                Success = false,
                ErrorMessage = ex.Message
            };
        }

        // The result is rendered before the parent is notified, so the complete step shows even
        // while the parent's handler is running.
        _step = ImportStep.Complete;
        StateHasChanged();

        // Notify parent if successful
        if (_importResult?.Success == true && OnImportComplete.HasDelegate)
        {
            // Runs only when the import succeeded and the parent supplied a handler. Failures
            // leave the parent untouched.
            await OnImportComplete.InvokeAsync();
        }
    }

    /// <summary>
    /// Closes the dialog.
    /// </summary>
    private async Task Close()
    {
        // _visible is set first, so the parent's later Visible=false matches it and
        // OnParametersSetAsync does not treat it as a change.
        _visible = false;
        // Tells the parent to update its bound Visible value. The dialog's own state is not reset
        // here; that happens on the next opening.
        await VisibleChanged.InvokeAsync(false);
    }

    /// <summary>
    /// Import wizard steps.
    /// </summary>
    private enum ImportStep
    {
        /// <summary>
        /// Upload is the first member and so the default value of _step. The steps move forward in
        /// declaration order, and Configure can go back to Upload.
        /// </summary>
        Upload,
        Configure,
        Importing,
        Complete
    }
}
