/*
 * Renders two modal dialogs: a small one that creates a new target list, and a large form that
 * edits an existing target list item or adds a new one. There are two ways to open the large
 * dialog. A parent can bind IsVisible and TargetListItem, and OnParametersSetAsync then copies the
 * item into a TargetListItemFormModel. Or a caller can use ShowForNewTargetAsync or
 * ShowForNewCoordinatesAsync, which switch to new-target mode, build the form model themselves and
 * set IsVisible. Saving in edit mode and saving as a copy hand a request to parent callbacks,
 * while saving in new-target mode calls the item service directly. Every close path runs through
 * HandleCancel, which clears the form and the load tracking, so the next open starts from fresh
 * data.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazor.Model.SessionData;
using Blazor.Model.ViewModel;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.ATarget;
using Shared.Model.ViewModel;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.RichTextEditor;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.RCL.Components.Common
{
    /// <summary>
    /// A component that builds its render tree by hand instead of through Razor markup. The form
    /// edits a private TargetListItemFormModel and never the incoming DTO. Nothing reaches storage
    /// or the parent until one of the save handlers turns that model into an
    /// UpdateTargetListItemRequest or a TargetListItemDto.
    /// </summary>
    public class EditTargetListItemDialog : ApplicationComponentBase
    {
        /// <summary>
        /// Used only when a save happens in new-target mode: HandleSave passes the built DTO
        /// straight to this service. Edits and copies are instead handed to the parent callbacks.
        /// </summary>
        [Inject] private ITargetListItemApiService TargetListItemService { get; set; } = null!;
        /// <summary>
        /// Used to create a list from the small dialog and to reload the user's lists into
        /// SessionData.TargetLists when they are missing or after a list is created.
        /// </summary>
        [Inject] private ITargetListApiService TargetListService { get; set; } = null!;
        /// <summary>
        /// Backs SearchDSOs, which fills dsoSearchResults from a paged search on the entered term.
        /// </summary>
        [Inject] private Blazor.Services.Api.DSO.Interfaces.IDeepSkyObjectSearchApiService DeepSkyObjectSearchService { get; set; } = null!;
        /// <summary>
        /// Lets ShowForNewTargetAsync swap a partial object for the full server record before it
        /// fills the form. It is called only when the object has a non-empty Id.
        /// </summary>
        [Inject] private Blazor.Services.Api.DSO.Interfaces.IDeepSkyObjectApiService DeepSkyObjectService { get; set; } = null!;
        /// <summary>
        /// Read once in OnInitializedAsync. The result decides between mobile and desktop editors
        /// and whether dropdowns allow filtering.
        /// </summary>
        [Inject] private Blazor.UI.RCL.Services.IPlatformDetectionService PlatformDetectionService { get; set; } = null!;

        /// <summary>
        /// Bound two-way with IsVisibleChanged. The component also writes it itself, in the
        /// dialog's VisibleChanged handler and in InitializeNewTargetFormAsync, so the local value
        /// can lead the parent's value for one render.
        /// </summary>
        [Parameter] public bool IsVisible { get; set; }
        [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }
        /// <summary>
        /// The item being edited in edit mode. In new-target mode InitializeNewTargetFormAsync
        /// replaces it with a freshly built DTO whose Id is Guid.Empty. The content section renders
        /// only while this is non-null.
        /// </summary>
        [Parameter] public TargetListItemDto? TargetListItem { get; set; }
        /// <summary>
        /// Receives the edit request from HandleSave, carrying the existing item's Id. Persisting
        /// it is the parent's job, and an exception thrown there is shown as the dialog's error
        /// message.
        /// </summary>
        [Parameter] public EventCallback<UpdateTargetListItemRequest> OnUpdateItem { get; set; }
        /// <summary>
        /// Receives the copy request from HandleSaveAsCopy, with Id set to Guid.Empty and " (Copy)"
        /// added to the name.
        /// </summary>
        [Parameter] public EventCallback<UpdateTargetListItemRequest> OnCreateCopy { get; set; }
        [Parameter] public EventCallback<UpdateTargetListItemRequest> OnCreateNewItem { get; set; }
        /// <summary>
        /// Invoked by HandleCancel on every close, including the close that follows a successful
        /// save or copy. It is not only called when the user cancels.
        /// </summary>
        [Parameter] public EventCallback OnCancel { get; set; }
        /// <summary>
        /// A parent-supplied way into new-target mode. IsNewTargetMode ORs it with the internal
        /// flag, so either one hides Save as copy and routes HandleSave to the create path.
        /// </summary>
        [Parameter] public bool IsNewTarget { get; set; } = false;

        /// <summary>
        /// Shared session cache. It supplies the dropdown sources: target lists, base object types,
        /// observatories and equipment. This component writes TargetLists after creating a list, or
        /// when the lists are found empty before a new-target open.
        /// </summary>
        [Inject] private SessionData SessionData { get; set; } = null!;
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;

        /// <summary>
        /// Filled by the component reference capture at the end of BuildRenderTree, and refers to
        /// the large dialog only.
        /// </summary>
        private SfDialog dialog = null!;
        /// <summary>
        /// The editable copy of the item. It is built by LoadItemData or
        /// InitializeNewTargetFormAsync and set back to null by ResetForm. While it is null the
        /// dialog body renders nothing, and the field handlers return early.
        /// </summary>
        private TargetListItemFormModel? formModel;
        /// <summary>
        /// Whether the optional physical-properties section is expanded. Every load and reset
        /// collapses it.
        /// </summary>
        private bool _showPhysicalProperties;
        /// <summary>
        /// Set by the two public Show methods and cleared only by ResetForm. Until the dialog is
        /// closed through HandleCancel, OnParametersSetAsync skips reloading, so parameter updates
        /// cannot overwrite the form built for the new target.
        /// </summary>
        private bool _isNewTargetMode;
        private bool isDSOSearching;
        /// <summary>
        /// Together with _wasVisible, this decides whether OnParametersSetAsync reloads the form.
        /// It reloads on a fresh open or when a different item Id arrives while the dialog is open.
        /// It does not reload on a re-render that repeats the same item, which would throw away
        /// unsaved edits.
        /// </summary>
        private Guid? _lastLoadedItemId;
        /// <summary>
        /// Tracks whether the previous parameter set saw the dialog visible, so that a
        /// hidden-to-visible transition is told apart from a repeated render.
        /// </summary>
        private bool _wasVisible;

        /// <summary>
        /// Shown in a red box at the bottom of the form whenever non-empty. Both
        /// CreateNewTargetList and the save handlers write it.
        /// </summary>
        private string errorMessage = "";
        private string successMessage = "";

        /// <summary>
        /// State for the object lookup. OnCoordinatesChanged clears it, so typed coordinates and
        /// leftover search results never sit side by side.
        /// </summary>
        private string dsoSearchTerm = "";
        private List<DeepSkyObjectDto> dsoSearchResults = new();
        /// <summary>
        /// Drives the small create-list dialog. It is set by ShowCreateNewTargetListDialog and
        /// cleared by that dialog's close and cancel buttons, its VisibleChanged, and a successful
        /// create.
        /// </summary>
        private bool showCreateTargetListDialog = false;

        /// <summary>
        /// Bound to the name box of the create-list dialog, and emptied each time that dialog
        /// opens.
        /// </summary>
        private string newTargetListName = "";

        /// <summary>
        /// False until OnInitializedAsync finishes. Any render before then uses the desktop layout:
        /// filtering on, and the rich text editor for notes.
        /// </summary>
        private bool IsMobilePlatform { get; set; } = false;
        /// <summary>
        /// Dropdown filtering is turned off on mobile and on elsewhere. The dropdowns and
        /// multi-selects all use this value.
        /// </summary>
        private bool AllowMobileSafeFiltering => !IsMobilePlatform;
        /// <summary>
        /// On mobile the notes field is a plain text area instead of the rich text editor, while
        /// both write the same formModel.Notes string.
        /// </summary>
        private bool UseLightweightNotesEditor => IsMobilePlatform;
        private bool IsNewTargetMode => _isNewTargetMode || IsNewTarget;

        /// <summary>
        /// The integer on each builder call is a sequence number that the renderer uses to match
        /// frames between renders. It must stay fixed for a given call site and rise along the
        /// code, so added calls need numbers that fit between their neighbours. The gaps here leave
        /// room for that. Loop bodies reuse the same numbers on each pass, as Razor-generated code
        /// does.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The first sibling is the create-list dialog. It sits outside the main dialog but is
            // shown on top of it, because its visibility comes only from
            // showCreateTargetListDialog.
            builder.OpenComponent<SfDialog>(0);
            builder.AddComponentParameter(1, "Target", "body");
            builder.AddComponentParameter(2, "IsModal", true);
            builder.AddComponentParameter(3, "Width", "420px");
            builder.AddComponentParameter(4, "ShowCloseIcon", false);
            builder.AddComponentParameter(5, "CssClass", "x-form-dialog am-dialog am-settings-dialog edit-target-list-dialog");
            builder.AddComponentParameter(6, "Visible", showCreateTargetListDialog);
            // Keeps the flag in step when the dialog library changes visibility itself, so the
            // next render does not force the dialog back open.
            builder.AddComponentParameter(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showCreateTargetListDialog = value));
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<DialogTemplates>(9);
                dialogBuilder.AddAttribute(10, "Header", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenElement(11, "div");
                    headerBuilder.AddAttribute(12, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
                    headerBuilder.OpenElement(13, "div");
                    headerBuilder.AddAttribute(14, "class", "min-w-0");
                    headerBuilder.OpenElement(15, "h2");
                    headerBuilder.AddAttribute(16, "class", "am-dialog-title am-settings-dialog__title mb-0");
                    headerBuilder.AddContent(17, localizer["CreateNewTargetList"].Value);
                    headerBuilder.CloseElement();
                    headerBuilder.CloseElement();
                    headerBuilder.OpenElement(19, "button");
                    headerBuilder.AddAttribute(20, "type", "button");
                    headerBuilder.AddAttribute(21, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
                    // Only hides the dialog. Any name typed so far stays in newTargetListName
                    // until ShowCreateNewTargetListDialog clears it on the next open.
                    headerBuilder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showCreateTargetListDialog = false));
                    headerBuilder.AddContent(23, "Close");
                    headerBuilder.CloseElement();
                    headerBuilder.CloseElement();
                }));
                dialogBuilder.AddAttribute(24, "Content", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenElement(25, "div");
                    contentBuilder.AddAttribute(26, "class", "p-1 x-dialog-form am-dialog-form");
                    contentBuilder.OpenElement(27, "div");
                    contentBuilder.AddAttribute(28, "class", "x-form-section mb-0");
                    contentBuilder.OpenElement(29, "h6");
                    contentBuilder.AddAttribute(30, "class", "x-form-section-title");
                    contentBuilder.OpenElement(31, "span");
                    contentBuilder.AddContent(32, localizer["CreateNewTargetList"].Value);
                    contentBuilder.CloseElement();
                    contentBuilder.CloseElement();
                    contentBuilder.OpenElement(34, "div");
                    contentBuilder.AddAttribute(35, "class", "form-row mb-0");
                    contentBuilder.OpenElement(36, "label");
                    contentBuilder.AddAttribute(37, "class", "am-dialog-label");
                    contentBuilder.AddContent(38, localizer["Name"].Value);
                    contentBuilder.CloseElement();
                    contentBuilder.OpenComponent<SfTextBox>(40);
                    contentBuilder.AddComponentParameter(41, "Placeholder", localizer["EnterTargetListName"].Value);
                    contentBuilder.AddComponentParameter(42, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog w-full");
                    contentBuilder.AddComponentParameter(43, "Value", newTargetListName);
                    contentBuilder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<string>(this, value => newTargetListName = value));
                    // Supplies the same value, change callback and expression triple that a
                    // @bind-Value would generate. The input component uses the expression to
                    // identify the bound field.
                    contentBuilder.AddComponentParameter(45, "ValueExpression", (Expression<Func<string>>)(() => newTargetListName));
                    contentBuilder.CloseComponent();
                    contentBuilder.CloseElement();
                    contentBuilder.CloseElement();
                    contentBuilder.CloseElement();
                }));
                dialogBuilder.AddAttribute(46, "FooterTemplate", (RenderFragment)(footerBuilder =>
                {
                    footerBuilder.OpenElement(47, "div");
                    footerBuilder.AddAttribute(48, "class", "flex items-center justify-end gap-2");
                    footerBuilder.OpenElement(49, "button");
                    footerBuilder.AddAttribute(50, "type", "button");
                    footerBuilder.AddAttribute(51, "class", "am-btn-secondary rounded-xl px-4 py-2 text-sm font-medium");
                    footerBuilder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showCreateTargetListDialog = false));
                    footerBuilder.AddContent(53, localizer["Cancel"].Value);
                    footerBuilder.CloseElement();
                    footerBuilder.OpenElement(55, "button");
                    footerBuilder.AddAttribute(56, "type", "button");
                    footerBuilder.AddAttribute(57, "class", "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium");
                    // On a blank name or a failed call, CreateNewTargetList leaves this dialog
                    // open and writes errorMessage. That message is rendered only inside the main
                    // dialog's content.
                    footerBuilder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNewTargetList));
                    footerBuilder.AddContent(59, localizer["Create"].Value);
                    footerBuilder.CloseElement();
                    footerBuilder.CloseElement();
                }));
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // The main edit/add dialog. Its visibility follows the IsVisible parameter, and its
            // reference is captured into the dialog field.
            builder.OpenComponent<SfDialog>(61);
            builder.AddComponentParameter(62, "Target", "body");
            builder.AddComponentParameter(63, "IsModal", true);
            builder.AddComponentParameter(64, "Width", "900px");
            builder.AddComponentParameter(65, "Height", "82vh");
            builder.AddComponentParameter(66, "ShowCloseIcon", false);
            builder.AddComponentParameter(67, "CssClass", "x-form-dialog am-dialog am-settings-dialog edit-target-list-dialog");
            builder.AddComponentParameter(68, "Visible", IsVisible);
            // A close from the dialog itself, such as Escape, goes through HandleCancel.
            builder.AddComponentParameter(69, "VisibleChanged", EventCallback.Factory.Create<bool>(this, async value =>
            {
                // The old value is captured before overwriting it, so only a visible-to-hidden
                // change runs HandleCancel. For example, a true-to-false event runs it, while a
                // false-to-true event only records the new value.
                var wasVisible = IsVisible;
                IsVisible = value;
                if (wasVisible && !value)
                {
                    await HandleCancel();
                }
            }));
            builder.AddAttribute(70, "ChildContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<DialogTemplates>(71);
                dialogBuilder.AddAttribute(72, "Header", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenElement(73, "div");
                    headerBuilder.AddAttribute(74, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
                    headerBuilder.OpenElement(75, "div");
                    headerBuilder.AddAttribute(76, "class", "min-w-0");
                    headerBuilder.OpenElement(77, "h2");
                    headerBuilder.AddAttribute(78, "class", "am-dialog-title am-settings-dialog__title mb-0");
                    // The same dialog serves both modes. The title, the footer's primary button
                    // text and the presence of Save as copy all follow IsNewTargetMode.
                    headerBuilder.AddContent(79, (IsNewTargetMode ? localizer["AddToTargetList"] : localizer["EditTargetListItem"]).Value);
                    headerBuilder.CloseElement();
                    headerBuilder.CloseElement();
                    headerBuilder.OpenElement(81, "button");
                    headerBuilder.AddAttribute(82, "type", "button");
                    headerBuilder.AddAttribute(83, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
                    // The header Close button takes the same path as Cancel, so the parent is
                    // notified and the form is reset.
                    headerBuilder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
                    headerBuilder.AddContent(85, "Close");
                    headerBuilder.CloseElement();
                    headerBuilder.CloseElement();
                }));
                dialogBuilder.AddAttribute(86, "Content", (RenderFragment)(contentBuilder =>
                {
                    // In edit mode formModel stays null until OnParametersSetAsync has loaded the
                    // item, and after HandleCancel it is null again. An open dialog without a
                    // model shows an empty body and a footer whose Save returns at once.
                    if (IsVisible && TargetListItem != null && formModel != null)
                    {
                        contentBuilder.OpenElement(87, "div");
                        contentBuilder.AddAttribute(88, "class", "p-1 x-dialog-form am-dialog-form space-y-4");

                        contentBuilder.OpenElement(89, "div");
                        contentBuilder.AddAttribute(90, "class", "x-form-section");
                        contentBuilder.OpenElement(91, "h6");
                        contentBuilder.AddAttribute(92, "class", "x-form-section-title");
                        contentBuilder.OpenElement(93, "span");
                        contentBuilder.AddContent(94, localizer["BasicInformation"].Value);
                        contentBuilder.CloseElement();
                        contentBuilder.CloseElement();

                        contentBuilder.OpenElement(96, "div");
                        contentBuilder.AddAttribute(97, "class", "form-row");
                        contentBuilder.OpenElement(98, "label");
                        contentBuilder.AddAttribute(99, "class", "am-dialog-label");
                        contentBuilder.AddContent(100, localizer["TargetList"].Value);
                        contentBuilder.CloseElement();
                        contentBuilder.OpenComponent<SfDropDownList<Guid, TargetListDto>>(102);
                        // Reads the session list on every render, so a list created through the
                        // footer button shows up once CreateNewTargetList has replaced
                        // SessionData.TargetLists.
                        contentBuilder.AddComponentParameter(103, "DataSource", (IEnumerable<TargetListDto>)SessionData.TargetLists);
                        contentBuilder.AddComponentParameter(104, "Placeholder", localizer["SelectTargetList"].Value);
                        contentBuilder.AddComponentParameter(105, "AllowFiltering", AllowMobileSafeFiltering);
                        contentBuilder.AddComponentParameter(106, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog");
                        contentBuilder.AddComponentParameter(107, "Value", formModel.TargetListId);
                        // Each ValueChanged writes straight into the current formModel. The form
                        // needs no separate commit step, and the save handlers read the model as
                        // it stands.
                        contentBuilder.AddComponentParameter(108, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => formModel.TargetListId = value));
                        contentBuilder.AddComponentParameter(109, "ValueExpression", (Expression<Func<Guid>>)(() => formModel.TargetListId));
                        contentBuilder.AddAttribute(110, "ChildContent", (RenderFragment)(listBuilder =>
                        {
                            listBuilder.OpenComponent<DropDownListFieldSettings>(111);
                            listBuilder.AddComponentParameter(112, "Value", "Id");
                            listBuilder.AddComponentParameter(113, "Text", "Name");
                            listBuilder.CloseComponent();
                            // A footer template inside the dropdown popup lets a new list be
                            // created without leaving the form.
                            listBuilder.OpenComponent<DropDownListTemplates<TargetListDto>>(115);
                            listBuilder.AddAttribute(116, "FooterTemplate", (RenderFragment)(listFooterBuilder =>
                            {
                                listFooterBuilder.OpenElement(117, "div");
                                listFooterBuilder.AddAttribute(118, "class", "border-t border-slate-200/80 p-2 dark:border-slate-700/80");
                                // Stops the click from bubbling past the footer to enclosing
                                // elements, both on the wrapper and on the button itself.
                                listFooterBuilder.AddEventStopPropagationAttribute(119, "onclick", true);
                                listFooterBuilder.OpenElement(120, "button");
                                listFooterBuilder.AddAttribute(121, "type", "button");
                                listFooterBuilder.AddAttribute(122, "class", "am-action-btn am-action-btn--primary flex w-full items-center justify-center gap-2 rounded-xl px-4 py-2 text-sm font-medium");
                                // Opens the small create-list dialog. When a list is created
                                // there, its Id is written into formModel.TargetListId, so the
                                // dropdown selects the new list.
                                listFooterBuilder.AddAttribute(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowCreateNewTargetListDialog));
                                listFooterBuilder.AddEventStopPropagationAttribute(124, "onclick", true);
                                listFooterBuilder.AddMarkupContent(125, "<i class=\"e-icons e-plus text-sm\"></i>");
                                listFooterBuilder.OpenElement(126, "span");
                                listFooterBuilder.AddContent(127, localizer["CreateNewTargetList"].Value);
                                listFooterBuilder.CloseElement();
                                listFooterBuilder.CloseElement();
                                listFooterBuilder.CloseElement();
                            }));
                            listBuilder.CloseComponent();
                        }));
                        contentBuilder.CloseComponent();
                        contentBuilder.CloseElement();

                        contentBuilder.OpenElement(129, "div");
                        contentBuilder.AddAttribute(130, "class", "form-row");
                        contentBuilder.OpenElement(131, "label");
                        contentBuilder.AddAttribute(132, "class", "am-dialog-label");
                        contentBuilder.AddContent(133, localizer["Name"].Value);
                        contentBuilder.CloseElement();
                        contentBuilder.OpenComponent<SfTextBox>(135);
                        contentBuilder.AddComponentParameter(136, "Placeholder", localizer["Name"].Value);
                        contentBuilder.AddComponentParameter(137, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog");
                        contentBuilder.AddComponentParameter(138, "Value", formModel.Name);
                        contentBuilder.AddComponentParameter(139, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formModel.Name = value));
                        contentBuilder.AddComponentParameter(140, "ValueExpression", (Expression<Func<string>>)(() => formModel.Name));
                        contentBuilder.CloseComponent();
                        contentBuilder.CloseElement();

                        contentBuilder.OpenElement(142, "div");
                        contentBuilder.AddAttribute(143, "class", "form-row-inline");
                        contentBuilder.OpenElement(144, "div");
                        contentBuilder.AddAttribute(145, "class", "form-field");
                        contentBuilder.OpenElement(146, "label");
                        contentBuilder.AddAttribute(147, "class", "am-dialog-label");
                        contentBuilder.AddContent(148, localizer["Priority"].Value);
                        contentBuilder.CloseElement();
                        // Priority is an int that the dropdown component reports back through
                        // ValueChanged. Forms for new targets start at 50.
                        contentBuilder.OpenComponent<TargetPriorityDropDown>(150);
                        contentBuilder.AddComponentParameter(151, "Value", formModel.Priority);
                        contentBuilder.AddComponentParameter(152, "ValueChanged", EventCallback.Factory.Create<int>(this, value => formModel.Priority = value));
                        contentBuilder.CloseComponent();
                        contentBuilder.CloseElement();
                        contentBuilder.OpenElement(154, "div");
                        contentBuilder.AddAttribute(155, "class", "form-field");
                        contentBuilder.OpenElement(156, "label");
                        contentBuilder.AddAttribute(157, "class", "am-dialog-label");
                        contentBuilder.AddContent(158, localizer["ObjectType"].Value);
                        contentBuilder.CloseElement();
                        contentBuilder.OpenComponent<SfDropDownList<string, ObjectTypeDisplayDto>>(160);
                        // Object type values come from the session's base object types, mapped by
                        // their Value and Label fields. An empty string in the model is saved as
                        // null.
                        contentBuilder.AddComponentParameter(161, "DataSource", (IEnumerable<ObjectTypeDisplayDto>)SessionData.DSOObjectTypesBaseOnly);
                        contentBuilder.AddComponentParameter(162, "Placeholder", "Select object type");
                        contentBuilder.AddComponentParameter(163, "AllowFiltering", AllowMobileSafeFiltering);
                        contentBuilder.AddComponentParameter(164, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog");
                        contentBuilder.AddComponentParameter(165, "Value", formModel.ObjectType);
                        contentBuilder.AddComponentParameter(166, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formModel.ObjectType = value));
                        contentBuilder.AddComponentParameter(167, "ValueExpression", (Expression<Func<string>>)(() => formModel.ObjectType));
                        contentBuilder.AddAttribute(168, "ChildContent", (RenderFragment)(typeBuilder =>
                        {
                            typeBuilder.OpenComponent<DropDownListFieldSettings>(169);
                            typeBuilder.AddComponentParameter(170, "Value", "Value");
                            typeBuilder.AddComponentParameter(171, "Text", "Label");
                            typeBuilder.CloseComponent();
                        }));
                        contentBuilder.CloseComponent();
                        contentBuilder.CloseElement();
                        contentBuilder.CloseElement();

                        contentBuilder.OpenElement(173, "div");
                        contentBuilder.AddAttribute(174, "class", "form-row");
                        contentBuilder.OpenElement(175, "label");
                        contentBuilder.AddAttribute(176, "class", "am-dialog-label");
                        contentBuilder.AddContent(177, localizer["Description"].Value);
                        contentBuilder.CloseElement();
                        contentBuilder.OpenComponent<SfTextArea>(179);
                        contentBuilder.AddComponentParameter(180, "Placeholder", localizer["Description"].Value);
                        contentBuilder.AddComponentParameter(181, "FloatLabelType", Syncfusion.Blazor.Inputs.FloatLabelType.Never);
                        contentBuilder.AddComponentParameter(182, "ResizeMode", Syncfusion.Blazor.Inputs.Resize.Both);
                        contentBuilder.AddComponentParameter(183, "CssClass", "w-full am-bookmark-dialog-textarea am-bookmark-dialog-textarea--description");
                        contentBuilder.AddComponentParameter(184, "Rows", "3");
                        contentBuilder.AddComponentParameter(185, "Value", formModel.Description);
                        contentBuilder.AddComponentParameter(186, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formModel.Description = value));
                        contentBuilder.AddComponentParameter(187, "ValueExpression", (Expression<Func<string>>)(() => formModel.Description));
                        contentBuilder.CloseComponent();
                        contentBuilder.CloseElement();

                        contentBuilder.OpenElement(189, "div");
                        contentBuilder.AddAttribute(190, "class", "form-row mb-0");
                        contentBuilder.OpenElement(191, "label");
                        contentBuilder.AddAttribute(192, "class", "am-dialog-label");
                        contentBuilder.AddContent(193, localizer["Notes"].Value);
                        contentBuilder.CloseElement();
                        // The mobile branch and the desktop branch have different sequence
                        // numbers, so the renderer treats switching between them as replacing the
                        // component rather than updating it.
                        if (UseLightweightNotesEditor)
                        {
                            contentBuilder.OpenComponent<SfTextArea>(194);
                            contentBuilder.AddComponentParameter(195, "Placeholder", localizer["WhyInteresting"].Value);
                            contentBuilder.AddComponentParameter(196, "FloatLabelType", Syncfusion.Blazor.Inputs.FloatLabelType.Never);
                            contentBuilder.AddComponentParameter(197, "ResizeMode", Syncfusion.Blazor.Inputs.Resize.Both);
                            contentBuilder.AddComponentParameter(198, "CssClass", "w-full am-bookmark-dialog-textarea am-bookmark-dialog-textarea--notes");
                            contentBuilder.AddComponentParameter(199, "Rows", "7");
                            contentBuilder.AddComponentParameter(200, "Value", formModel.Notes);
                            contentBuilder.AddComponentParameter(201, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formModel.Notes = value));
                            contentBuilder.AddComponentParameter(202, "ValueExpression", (Expression<Func<string>>)(() => formModel.Notes));
                            contentBuilder.CloseComponent();
                        }
                        else
                        {
                            contentBuilder.OpenComponent<SfRichTextEditor>(203);
                            contentBuilder.AddComponentParameter(204, "Height", "200px");
                            contentBuilder.AddComponentParameter(205, "Placeholder", localizer["WhyInteresting"].Value);
                            contentBuilder.AddComponentParameter(206, "Value", formModel.Notes);
                            contentBuilder.AddComponentParameter(207, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formModel.Notes = value));
                            contentBuilder.AddComponentParameter(208, "ValueExpression", (Expression<Func<string>>)(() => formModel.Notes));
                            contentBuilder.AddAttribute(209, "ChildContent", (RenderFragment)(editorBuilder =>
                            {
                                editorBuilder.OpenComponent<RichTextEditorToolbarSettings>(210);
                                // A new toolbar list is built on every render of the editor. See
                                // GetNotesToolbarItems for the command set.
                                editorBuilder.AddComponentParameter(211, "Items", GetNotesToolbarItems());
                                editorBuilder.CloseComponent();
                            }));
                            contentBuilder.CloseComponent();
                        }
                        contentBuilder.CloseElement();
                        contentBuilder.CloseElement();

                        contentBuilder.OpenElement(213, "div");
                        contentBuilder.AddAttribute(214, "class", "x-form-section");
                        contentBuilder.OpenElement(215, "h6");
                        contentBuilder.AddAttribute(216, "class", "x-form-section-title");
                        contentBuilder.OpenElement(217, "span");
                        contentBuilder.AddContent(218, localizer["Coordinates"].Value);
                        contentBuilder.CloseElement();
                        contentBuilder.CloseElement();
                        contentBuilder.OpenElement(220, "div");
                        contentBuilder.AddAttribute(221, "class", "form-row");
                        contentBuilder.OpenElement(222, "label");
                        contentBuilder.AddAttribute(223, "class", "am-dialog-label");
                        contentBuilder.AddContent(224, localizer["Coordinates"].Value);
                        contentBuilder.CloseElement();
                        // The coordinates editor gets RA and Dec separately and reports both at
                        // once through OnCoordinatesChanged. The new-target path stores RA in
                        // hours, since ShowForNewTargetAsync divides degrees by 15.
                        contentBuilder.OpenComponent<MaskedEditableCoordinates>(226);
                        contentBuilder.AddComponentParameter(227, "RA", formModel.RightAscension);
                        contentBuilder.AddComponentParameter(228, "Dec", formModel.Declination);
                        contentBuilder.AddComponentParameter(229, "OnCoordinatesChanged", EventCallback.Factory.Create<(double, double)>(this, OnCoordinatesChanged));
                        contentBuilder.AddComponentParameter(230, "ShowFormatToggle", true);
                        contentBuilder.CloseComponent();
                        contentBuilder.CloseElement();
                        contentBuilder.OpenElement(232, "div");
                        contentBuilder.AddAttribute(233, "class", "form-row-inline mb-0");
                        contentBuilder.OpenElement(234, "div");
                        contentBuilder.AddAttribute(235, "class", "form-field");
                        contentBuilder.OpenElement(236, "label");
                        contentBuilder.AddAttribute(237, "class", "am-dialog-label");
                        contentBuilder.AddContent(238, PositionAngleLabel);
                        contentBuilder.CloseElement();
                        // Position angle is nullable, with one decimal and a range of 0 to 360. An
                        // empty box leaves PA null rather than zero.
                        contentBuilder.OpenComponent<SfNumericTextBox<double?>>(240);
                        contentBuilder.AddComponentParameter(241, "Format", "0.0");
                        contentBuilder.AddComponentParameter(242, "Decimals", (int?)1);
                        contentBuilder.AddComponentParameter(243, "Step", (double?)1d);
                        contentBuilder.AddComponentParameter(244, "Min", (double?)0d);
                        contentBuilder.AddComponentParameter(245, "Max", (double?)360d);
                        contentBuilder.AddComponentParameter(246, "Placeholder", "0.0");
                        contentBuilder.AddComponentParameter(247, "ShowSpinButton", false);
                        contentBuilder.AddComponentParameter(248, "Width", "100%");
                        contentBuilder.AddComponentParameter(249, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog");
                        contentBuilder.AddComponentParameter(250, "Value", formModel.PA);
                        contentBuilder.AddComponentParameter(251, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => formModel.PA = value));
                        contentBuilder.AddComponentParameter(252, "ValueExpression", (Expression<Func<double?>>)(() => formModel.PA));
                        contentBuilder.CloseComponent();
                        contentBuilder.CloseElement();
                        contentBuilder.CloseElement();
                        contentBuilder.CloseElement();

                        contentBuilder.OpenElement(254, "div");
                        contentBuilder.AddAttribute(255, "class", "x-form-section");
                        contentBuilder.OpenElement(256, "h6");
                        contentBuilder.AddAttribute(257, "class", "x-form-section-title");
                        contentBuilder.OpenElement(258, "span");
                        contentBuilder.AddContent(259, localizer["MosaicSettings"].Value);
                        contentBuilder.CloseElement();
                        contentBuilder.CloseElement();
                        contentBuilder.OpenElement(261, "div");
                        contentBuilder.AddAttribute(262, "class", "form-row");
                        // Toggling this re-renders the section, so the panel, overlap and rotator
                        // fields appear only while IsMosaic is true. Their values stay in the
                        // model and are saved either way.
                        contentBuilder.OpenComponent<SfCheckBox<bool>>(263);
                        contentBuilder.AddComponentParameter(264, "Label", localizer["IsMosaic"].Value);
                        contentBuilder.AddComponentParameter(265, "Checked", formModel.IsMosaic);
                        contentBuilder.AddComponentParameter(266, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => formModel.IsMosaic = value));
                        contentBuilder.AddComponentParameter(267, "CheckedExpression", (Expression<Func<bool>>)(() => formModel.IsMosaic));
                        contentBuilder.CloseComponent();
                        contentBuilder.CloseElement();
                        if (formModel.IsMosaic)
                        {
                            contentBuilder.OpenElement(268, "div");
                            contentBuilder.AddAttribute(269, "class", "form-row-inline mb-0");
                            contentBuilder.OpenElement(270, "div");
                            contentBuilder.AddAttribute(271, "class", "form-field");
                            contentBuilder.OpenElement(272, "label");
                            contentBuilder.AddAttribute(273, "class", "am-dialog-label");
                            contentBuilder.AddContent(274, localizer["MosaicPanelsX"].Value);
                            contentBuilder.CloseElement();
                            // Each axis allows 1 to 10 panels, so the grid can range from 1×1 up
                            // to 10×10.
                            contentBuilder.OpenComponent<SfNumericTextBox<int>>(276);
                            contentBuilder.AddComponentParameter(277, "Min", 1);
                            contentBuilder.AddComponentParameter(278, "Max", 10);
                            contentBuilder.AddComponentParameter(279, "Step", 1);
                            contentBuilder.AddComponentParameter(280, "Format", "N0");
                            contentBuilder.AddComponentParameter(281, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog");
                            contentBuilder.AddComponentParameter(282, "Value", formModel.MosaicPanelsX);
                            contentBuilder.AddComponentParameter(283, "ValueChanged", EventCallback.Factory.Create<int>(this, value => formModel.MosaicPanelsX = value));
                            contentBuilder.AddComponentParameter(284, "ValueExpression", (Expression<Func<int>>)(() => formModel.MosaicPanelsX));
                            contentBuilder.CloseComponent();
                            contentBuilder.CloseElement();
                            contentBuilder.OpenElement(286, "div");
                            contentBuilder.AddAttribute(287, "class", "form-field");
                            contentBuilder.OpenElement(288, "label");
                            contentBuilder.AddAttribute(289, "class", "am-dialog-label");
                            contentBuilder.AddContent(290, localizer["MosaicPanelsY"].Value);
                            contentBuilder.CloseElement();
                            contentBuilder.OpenComponent<SfNumericTextBox<int>>(292);
                            contentBuilder.AddComponentParameter(293, "Min", 1);
                            contentBuilder.AddComponentParameter(294, "Max", 10);
                            contentBuilder.AddComponentParameter(295, "Step", 1);
                            contentBuilder.AddComponentParameter(296, "Format", "N0");
                            contentBuilder.AddComponentParameter(297, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog");
                            contentBuilder.AddComponentParameter(298, "Value", formModel.MosaicPanelsY);
                            contentBuilder.AddComponentParameter(299, "ValueChanged", EventCallback.Factory.Create<int>(this, value => formModel.MosaicPanelsY = value));
                            contentBuilder.AddComponentParameter(300, "ValueExpression", (Expression<Func<int>>)(() => formModel.MosaicPanelsY));
                            contentBuilder.CloseComponent();
                            contentBuilder.CloseElement();
                            contentBuilder.OpenElement(302, "div");
                            contentBuilder.AddAttribute(303, "class", "form-field");
                            contentBuilder.OpenElement(304, "label");
                            contentBuilder.AddAttribute(305, "class", "am-dialog-label");
                            contentBuilder.AddContent(306, localizer["MosaicOverlap"].Value);
                            contentBuilder.AddContent(307, " (%)");
                            contentBuilder.CloseElement();
                            // Overlap is a percentage from 0 to 100 in steps of 5. New targets
                            // default to 10 unless a preset gives another value.
                            contentBuilder.OpenComponent<SfNumericTextBox<double>>(309);
                            contentBuilder.AddComponentParameter(310, "Min", 0d);
                            contentBuilder.AddComponentParameter(311, "Max", 100d);
                            contentBuilder.AddComponentParameter(312, "Step", 5d);
                            contentBuilder.AddComponentParameter(313, "Format", "F0");
                            contentBuilder.AddComponentParameter(314, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog");
                            contentBuilder.AddComponentParameter(315, "Value", formModel.MosaicOverlapPercent);
                            contentBuilder.AddComponentParameter(316, "ValueChanged", EventCallback.Factory.Create<double>(this, value => formModel.MosaicOverlapPercent = value));
                            contentBuilder.AddComponentParameter(317, "ValueExpression", (Expression<Func<double>>)(() => formModel.MosaicOverlapPercent));
                            contentBuilder.CloseComponent();
                            contentBuilder.CloseElement();
                            contentBuilder.OpenElement(319, "div");
                            contentBuilder.AddAttribute(320, "class", "form-field flex items-end pb-1");
                            contentBuilder.OpenComponent<SfCheckBox<bool>>(321);
                            contentBuilder.AddComponentParameter(322, "Label", localizer["UseRotator"].Value);
                            contentBuilder.AddComponentParameter(323, "Checked", formModel.MosaicUseRotator);
                            contentBuilder.AddComponentParameter(324, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => formModel.MosaicUseRotator = value));
                            contentBuilder.AddComponentParameter(325, "CheckedExpression", (Expression<Func<bool>>)(() => formModel.MosaicUseRotator));
                            contentBuilder.CloseComponent();
                            contentBuilder.CloseElement();
                            contentBuilder.CloseElement();
                        }
                        contentBuilder.CloseElement();

                        contentBuilder.OpenElement(327, "div");
                        contentBuilder.AddAttribute(328, "class", "x-form-section");
                        contentBuilder.OpenElement(329, "h6");
                        contentBuilder.AddAttribute(330, "class", "x-form-section-title");
                        contentBuilder.OpenElement(331, "span");
                        contentBuilder.AddContent(332, localizer["RelevantFilters"].Value);
                        contentBuilder.CloseElement();
                        contentBuilder.CloseElement();
                        contentBuilder.OpenElement(334, "div");
                        contentBuilder.AddAttribute(335, "class", "grid grid-cols-2 gap-2 md:grid-cols-4");
                        // One checkbox is created per ECameraFilter value. The foreach variable is
                        // fresh on each pass, so each ValueChange lambda toggles its own filter.
                        // The checked state is recomputed from RelevantFilters on each render.
                        foreach (var filter in Enum.GetValues<ECameraFilter>())
                        {
                            contentBuilder.OpenElement(336, "div");
                            contentBuilder.AddAttribute(337, "class", "flex items-center rounded-lg border border-slate-200/70 px-3 py-2 dark:border-slate-700/70");
                            contentBuilder.OpenComponent<SfCheckBox<bool>>(338);
                            contentBuilder.AddComponentParameter(339, "Label", filter.ToString());
                            contentBuilder.AddComponentParameter(340, "Checked", formModel.RelevantFilters.Contains(filter));
                            // Filters use the ValueChange event instead of a bound Checked,
                            // because membership in a list has no single bool field to bind.
                            // ToggleFilter adds or removes the filter in place.
                            contentBuilder.AddComponentParameter(341, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(this, args => ToggleFilter(filter, args.Checked)));
                            contentBuilder.CloseComponent();
                            contentBuilder.CloseElement();
                        }
                        contentBuilder.CloseElement();
                        contentBuilder.CloseElement();

                        contentBuilder.OpenElement(343, "div");
                        contentBuilder.AddAttribute(344, "class", "x-form-section mb-0");
                        contentBuilder.OpenElement(345, "h6");
                        contentBuilder.AddAttribute(346, "class", "x-form-section-title");
                        contentBuilder.OpenElement(347, "span");
                        contentBuilder.AddContent(348, localizer["EquipmentAssignment"].Value);
                        contentBuilder.CloseElement();
                        contentBuilder.CloseElement();
                        contentBuilder.OpenElement(350, "div");
                        contentBuilder.AddAttribute(351, "class", "form-row-inline mb-0");
                        contentBuilder.OpenElement(352, "div");
                        contentBuilder.AddAttribute(353, "class", "form-field");
                        contentBuilder.OpenElement(354, "label");
                        contentBuilder.AddAttribute(355, "class", "am-dialog-label");
                        contentBuilder.AddContent(356, localizer["Observatories"].Value);
                        contentBuilder.CloseElement();
                        // In checkbox mode several observatories can be picked. ValueChanged
                        // replaces formModel.ObservatoryIds with the list the control reports.
                        contentBuilder.OpenComponent<SfMultiSelect<List<Guid>, ObservatoryDto>>(358);
                        contentBuilder.AddComponentParameter(359, "DataSource", (IEnumerable<ObservatoryDto>)SessionData.Observatories);
                        contentBuilder.AddComponentParameter(360, "Placeholder", "Select observatories");
                        contentBuilder.AddComponentParameter(361, "AllowFiltering", AllowMobileSafeFiltering);
                        contentBuilder.AddComponentParameter(362, "Mode", VisualMode.CheckBox);
                        contentBuilder.AddComponentParameter(363, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog am-bookmark-dialog-multiselect");
                        contentBuilder.AddComponentParameter(364, "Value", formModel.ObservatoryIds);
                        contentBuilder.AddComponentParameter(365, "ValueChanged", EventCallback.Factory.Create<List<Guid>>(this, value => formModel.ObservatoryIds = value));
                        contentBuilder.AddComponentParameter(366, "ValueExpression", (Expression<Func<List<Guid>>>)(() => formModel.ObservatoryIds));
                        contentBuilder.AddAttribute(367, "ChildContent", (RenderFragment)(observatoryBuilder =>
                        {
                            observatoryBuilder.OpenComponent<MultiSelectFieldSettings>(368);
                            observatoryBuilder.AddComponentParameter(369, "Value", "Id");
                            observatoryBuilder.AddComponentParameter(370, "Text", "Name");
                            observatoryBuilder.CloseComponent();
                        }));
                        contentBuilder.CloseComponent();
                        contentBuilder.CloseElement();
                        contentBuilder.OpenElement(372, "div");
                        contentBuilder.AddAttribute(373, "class", "form-field");
                        contentBuilder.OpenElement(374, "label");
                        contentBuilder.AddAttribute(375, "class", "am-dialog-label");
                        contentBuilder.AddContent(376, localizer["Equipment"].Value);
                        contentBuilder.CloseElement();
                        contentBuilder.OpenComponent<SfMultiSelect<List<Guid>, EquipmentDto>>(378);
                        contentBuilder.AddComponentParameter(379, "DataSource", (IEnumerable<EquipmentDto>)SessionData.Equipments);
                        contentBuilder.AddComponentParameter(380, "Placeholder", "Select equipment");
                        contentBuilder.AddComponentParameter(381, "AllowFiltering", AllowMobileSafeFiltering);
                        contentBuilder.AddComponentParameter(382, "Mode", VisualMode.CheckBox);
                        contentBuilder.AddComponentParameter(383, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog am-bookmark-dialog-multiselect");
                        contentBuilder.AddComponentParameter(384, "Value", formModel.EquipmentIds);
                        contentBuilder.AddComponentParameter(385, "ValueChanged", EventCallback.Factory.Create<List<Guid>>(this, value => formModel.EquipmentIds = value));
                        contentBuilder.AddComponentParameter(386, "ValueExpression", (Expression<Func<List<Guid>>>)(() => formModel.EquipmentIds));
                        contentBuilder.AddAttribute(387, "ChildContent", (RenderFragment)(equipmentBuilder =>
                        {
                            equipmentBuilder.OpenComponent<MultiSelectTemplates<EquipmentDto>>(388);
                            // Each equipment row shows the name over a compact size string. The
                            // field settings below use NameOfEquipment as the text and Id as the
                            // stored value.
                            equipmentBuilder.AddAttribute(389, "ItemTemplate", (RenderFragment<EquipmentDto>)(equipment => itemBuilder =>
                            {
                                itemBuilder.OpenElement(390, "div");
                                itemBuilder.AddAttribute(391, "class", "flex flex-col");
                                itemBuilder.OpenElement(392, "span");
                                itemBuilder.AddAttribute(393, "class", "font-medium");
                                itemBuilder.AddContent(394, equipment.NameOfEquipment);
                                itemBuilder.CloseElement();
                                itemBuilder.OpenElement(396, "span");
                                itemBuilder.AddAttribute(397, "class", "text-sm text-gray-600 dark:text-gray-300");
                                itemBuilder.AddContent(398, equipment.DisplayStringSizeDataCompact);
                                itemBuilder.CloseElement();
                                itemBuilder.CloseElement();
                            }));
                            equipmentBuilder.CloseComponent();
                            equipmentBuilder.OpenComponent<MultiSelectFieldSettings>(400);
                            equipmentBuilder.AddComponentParameter(401, "Value", "Id");
                            equipmentBuilder.AddComponentParameter(402, "Text", "NameOfEquipment");
                            equipmentBuilder.CloseComponent();
                        }));
                        contentBuilder.CloseComponent();
                        contentBuilder.CloseElement();
                        contentBuilder.CloseElement();
                        contentBuilder.CloseElement();
                        contentBuilder.CloseElement();

                        contentBuilder.OpenElement(403, "div");
                        contentBuilder.AddAttribute(404, "class", "x-form-section");
                        contentBuilder.OpenElement(405, "button");
                        contentBuilder.AddAttribute(406, "type", "button");
                        contentBuilder.AddAttribute(407, "class", "flex w-full items-center justify-between gap-3 text-left");
                        // The whole header is one button that flips _showPhysicalProperties. The
                        // chevron below shows the current state.
                        contentBuilder.AddAttribute(408, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePhysicalProperties));
                        contentBuilder.OpenElement(409, "div");
                        contentBuilder.OpenElement(410, "h6");
                        contentBuilder.AddAttribute(411, "class", "x-form-section-title mb-1");
                        contentBuilder.OpenElement(412, "span");
                        contentBuilder.AddContent(413, localizer["PhysicalProperties"].Value);
                        contentBuilder.CloseElement();
                        contentBuilder.CloseElement();
                        contentBuilder.AddMarkupContent(415, "<div class=\"text-xs text-slate-500 dark:text-slate-400\">Optional</div>");
                        contentBuilder.CloseElement();
                        contentBuilder.OpenElement(417, "i");
                        contentBuilder.AddAttribute(418, "class", "e-icons " + (_showPhysicalProperties ? "e-chevron-up" : "e-chevron-down") + " text-sm text-slate-500 dark:text-slate-300");
                        contentBuilder.CloseElement();
                        contentBuilder.CloseElement();
                        // Collapsing the section only hides these inputs. Magnitude, distance and
                        // sizes stay in formModel and are sent on save.
                        if (_showPhysicalProperties)
                        {
                            contentBuilder.OpenElement(419, "div");
                            contentBuilder.AddAttribute(420, "class", "mt-4 border-t border-slate-200 pt-4 dark:border-slate-800");
                            contentBuilder.OpenElement(421, "div");
                            contentBuilder.AddAttribute(422, "class", "form-row-inline");
                            contentBuilder.OpenElement(423, "div");
                            contentBuilder.AddAttribute(424, "class", "form-field");
                            contentBuilder.OpenElement(425, "label");
                            contentBuilder.AddAttribute(426, "class", "am-dialog-label");
                            contentBuilder.AddContent(427, MagnitudeLabel);
                            contentBuilder.CloseElement();
                            contentBuilder.OpenComponent<SfNumericTextBox<double?>>(429);
                            contentBuilder.AddComponentParameter(430, "Format", "0.00");
                            contentBuilder.AddComponentParameter(431, "Decimals", (int?)2);
                            contentBuilder.AddComponentParameter(432, "Step", (double?)0.1);
                            contentBuilder.AddComponentParameter(433, "Placeholder", "0.00");
                            contentBuilder.AddComponentParameter(434, "ShowSpinButton", true);
                            contentBuilder.AddComponentParameter(435, "Width", "100%");
                            contentBuilder.AddComponentParameter(436, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog");
                            contentBuilder.AddComponentParameter(437, "Value", formModel.MagnitudeV);
                            contentBuilder.AddComponentParameter(438, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => formModel.MagnitudeV = value));
                            contentBuilder.AddComponentParameter(439, "ValueExpression", (Expression<Func<double?>>)(() => formModel.MagnitudeV));
                            contentBuilder.CloseComponent();
                            contentBuilder.CloseElement();
                            contentBuilder.OpenElement(441, "div");
                            contentBuilder.AddAttribute(442, "class", "form-field");
                            contentBuilder.OpenElement(443, "label");
                            contentBuilder.AddAttribute(444, "class", "am-dialog-label");
                            contentBuilder.AddContent(445, DistanceLabel);
                            contentBuilder.CloseElement();
                            // The chosen unit lives only in formModel. The save requests carry
                            // Distance but no unit, so the unit affects only how this component
                            // presents the value. GetBestDistanceUnit picks it at load time.
                            contentBuilder.OpenComponent<DistanceWithUnitComponent>(447);
                            contentBuilder.AddComponentParameter(448, "Value", formModel.Distance);
                            contentBuilder.AddComponentParameter(449, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => formModel.Distance = value));
                            contentBuilder.AddComponentParameter(450, "Unit", formModel.DistanceUnit);
                            contentBuilder.AddComponentParameter(451, "UnitChanged", EventCallback.Factory.Create<DistanceUnit>(this, value => formModel.DistanceUnit = value));
                            contentBuilder.CloseComponent();
                            contentBuilder.CloseElement();
                            contentBuilder.CloseElement();
                            contentBuilder.OpenElement(453, "div");
                            contentBuilder.AddAttribute(454, "class", "form-row-inline mb-0");
                            contentBuilder.OpenElement(455, "div");
                            contentBuilder.AddAttribute(456, "class", "form-field");
                            contentBuilder.OpenElement(457, "label");
                            contentBuilder.AddAttribute(458, "class", "am-dialog-label");
                            contentBuilder.AddContent(459, SizeMinLabel);
                            contentBuilder.CloseElement();
                            // The minimum size is labelled as height and the maximum as width.
                            // Each gets its own unit, picked by GetBestSizeUnit from its stored
                            // value.
                            contentBuilder.OpenComponent<SizeWithUnitComponent>(461);
                            contentBuilder.AddComponentParameter(462, "Value", formModel.SizeMinArcmin);
                            contentBuilder.AddComponentParameter(463, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => formModel.SizeMinArcmin = value));
                            contentBuilder.AddComponentParameter(464, "Unit", formModel.SizeMinUnit);
                            contentBuilder.AddComponentParameter(465, "UnitChanged", EventCallback.Factory.Create<SizeUnit>(this, value => formModel.SizeMinUnit = value));
                            contentBuilder.CloseComponent();
                            contentBuilder.CloseElement();
                            contentBuilder.OpenElement(467, "div");
                            contentBuilder.AddAttribute(468, "class", "form-field");
                            contentBuilder.OpenElement(469, "label");
                            contentBuilder.AddAttribute(470, "class", "am-dialog-label");
                            contentBuilder.AddContent(471, SizeMaxLabel);
                            contentBuilder.CloseElement();
                            contentBuilder.OpenComponent<SizeWithUnitComponent>(473);
                            contentBuilder.AddComponentParameter(474, "Value", formModel.SizeMaxArcmin);
                            contentBuilder.AddComponentParameter(475, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => formModel.SizeMaxArcmin = value));
                            contentBuilder.AddComponentParameter(476, "Unit", formModel.SizeMaxUnit);
                            contentBuilder.AddComponentParameter(477, "UnitChanged", EventCallback.Factory.Create<SizeUnit>(this, value => formModel.SizeMaxUnit = value));
                            contentBuilder.CloseComponent();
                            contentBuilder.CloseElement();
                            contentBuilder.CloseElement();
                            contentBuilder.CloseElement();
                        }
                        contentBuilder.CloseElement();

                        // The error and success boxes render only when their strings are
                        // non-empty. Every load and every save attempt clears both first.
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            contentBuilder.OpenElement(478, "div");
                            contentBuilder.AddAttribute(479, "class", "mt-4 rounded-2xl border border-rose-200 bg-rose-50 p-4 text-rose-700 dark:border-rose-900/60 dark:bg-rose-950/20 dark:text-rose-300");
                            contentBuilder.AddContent(480, errorMessage);
                            contentBuilder.CloseElement();
                        }
                        if (!string.IsNullOrEmpty(successMessage))
                        {
                            contentBuilder.OpenElement(481, "div");
                            contentBuilder.AddAttribute(482, "class", "mt-4 rounded-2xl border border-emerald-200 bg-emerald-50 p-4 text-emerald-700 dark:border-emerald-900/60 dark:bg-emerald-950/20 dark:text-emerald-300");
                            contentBuilder.AddContent(483, successMessage);
                            contentBuilder.CloseElement();
                        }
                    }
                }));
                dialogBuilder.AddAttribute(484, "FooterTemplate", (RenderFragment)(footerBuilder =>
                {
                    footerBuilder.OpenElement(485, "div");
                    footerBuilder.AddAttribute(486, "class", "flex w-full items-center justify-between gap-3");
                    footerBuilder.OpenElement(487, "div");
                    footerBuilder.AddAttribute(488, "class", "min-w-0");
                    // Save as copy exists only for an existing item. In new-target mode the left
                    // footer slot stays empty.
                    if (!IsNewTargetMode)
                    {
                        footerBuilder.OpenElement(489, "button");
                        footerBuilder.AddAttribute(490, "type", "button");
                        footerBuilder.AddAttribute(491, "class", "am-action-btn am-action-btn--primary inline-flex items-center gap-2 rounded-xl px-4 py-2 text-sm font-medium");
                        footerBuilder.AddAttribute(492, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSaveAsCopy));
                        footerBuilder.AddMarkupContent(493, "<i class=\"e-icons e-copy text-sm\" aria-hidden=\"true\"></i>");
                        footerBuilder.AddContent(494, localizer["SaveAsCopy"].Value);
                        footerBuilder.CloseElement();
                    }
                    footerBuilder.CloseElement();
                    footerBuilder.OpenElement(496, "div");
                    footerBuilder.AddAttribute(497, "class", "flex items-center justify-end gap-2");
                    footerBuilder.OpenElement(498, "button");
                    footerBuilder.AddAttribute(499, "type", "button");
                    footerBuilder.AddAttribute(500, "class", "am-btn-secondary rounded-xl px-4 py-2 text-sm font-medium");
                    footerBuilder.AddAttribute(501, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
                    footerBuilder.AddContent(502, localizer["Cancel"].Value);
                    footerBuilder.CloseElement();
                    footerBuilder.OpenElement(504, "button");
                    footerBuilder.AddAttribute(505, "type", "button");
                    footerBuilder.AddAttribute(506, "class", "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium");
                    // HandleSave picks its path from IsNewTargetMode: a direct create for new
                    // targets, the OnUpdateItem callback for edits.
                    footerBuilder.AddAttribute(507, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSave));
                    footerBuilder.AddContent(508, (IsNewTargetMode ? localizer["AddToTargetList"] : localizer["Save"]).Value);
                    footerBuilder.CloseElement();
                    footerBuilder.CloseElement();
                    footerBuilder.CloseElement();
                }));
                dialogBuilder.CloseComponent();
            }));
            // Stores the rendered large dialog instance in the dialog field each time the renderer
            // attaches it.
            builder.AddComponentReferenceCapture(509, value => dialog = (SfDialog)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Creates a list from the trimmed name with an empty description, reloads all user lists
        /// into the session, selects the new list in the open form and hides the small dialog. A
        /// blank name or a thrown exception leaves the small dialog open with errorMessage set.
        /// </summary>
        private async Task CreateNewTargetList()
        {
            if (string.IsNullOrWhiteSpace(newTargetListName))
            {
                errorMessage = localizer["TargetListNameRequired"];
                return;
            }

            try
            {
                var newTargetList = new TargetListDto
                {
                    Name = newTargetListName.Trim(),
                    Description = ""
                };

                var createdList = await TargetListService.CreateTargetListAsync(newTargetList);

                // The whole collection is fetched again rather than the returned list being
                // appended. A null response clears SessionData.TargetLists to an empty list.
                var refreshedLists = await TargetListService.GetUserTargetListsAsync();
                SessionData.TargetLists = refreshedLists?.ToList() ?? new List<TargetListDto>();

                // Selection happens only when the service returns the created list and a form is
                // open. Otherwise the new list just appears in the dropdown.
                if (createdList != null && formModel != null)
                {
                    formModel.TargetListId = createdList.Id;
                }

                showCreateTargetListDialog = false;
                // An explicit re-render is requested here because the session lists and the form
                // model changed outside any bound input.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                errorMessage = $"Error creating target list: {ex.Message}";
                Console.WriteLine($"Error creating target list: {ex.Message}");
            }
        }
        /// <summary>
        /// Label texts for the physical-property inputs. The position-angle and size labels add a
        /// degree sign or a Height/Width hint to the localized text.
        /// </summary>
        private string MagnitudeLabel => $"{localizer["Magnitude"]}";

        private string DistanceLabel => $"{localizer["Distance"]}";

        private string PositionAngleLabel => $"{localizer["PositionAngle"]} (°)";

        private string SizeMinLabel
        {
            get
            {
                return $"{localizer["SizeY"]} (Height)";
            }
        }

        private string SizeMaxLabel
        {
            get
            {
                return $"{localizer["SizeX"]} (Width)";
            }
        }

        /// <summary>
        /// While the platform check is awaited, a first render can run with IsMobilePlatform false.
        /// The component renders again once the method returns, with the mobile layout where it
        /// applies.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            IsMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
        }

        /// <summary>
        /// Decides whether to reload the form from TargetListItem. Take an example: the parent
        /// opens item A with _wasVisible false, so A loads. A re-render with A again keeps the
        /// edits. A switch to item B while open reloads. Hiding resets _wasVisible, so reopening A
        /// loads it again.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            // Hidden: only _wasVisible is reset, and the form model is left as it is.
            if (!IsVisible)
            {
                _wasVisible = false;
                return;
            }

            // In new-target mode the form was already built by InitializeNewTargetFormAsync, and
            // loading here would replace it. With no item there is nothing to load. Both cases
            // just mark the dialog as visible.
            if (IsNewTargetMode || TargetListItem == null)
            {
                _wasVisible = true;
                return;
            }

            if (!_wasVisible || _lastLoadedItemId != TargetListItem.Id)
            {
                LoadItemData();
                _lastLoadedItemId = TargetListItem.Id;
            }

            _wasVisible = true;
        }

        /// <summary>
        /// Copies the current TargetListItem into a new form model. Null strings become empty
        /// strings, so the save handlers can call Trim safely. Display units are picked from the
        /// stored values. The physical-properties section collapses and both messages clear.
        /// </summary>
        private void LoadItemData()
        {
            if (TargetListItem == null) return;

            _showPhysicalProperties = false;

            formModel = new TargetListItemFormModel
            {
                Name = TargetListItem.Name ?? "",
                Description = TargetListItem.Description ?? "",
                Notes = TargetListItem.Notes ?? "",
                Priority = TargetListItem.Priority,
                TargetListId = TargetListItem.TargetListId,
                DeepSkyObjectId = TargetListItem.DeepSkyObject?.Id,

                RightAscension = TargetListItem.RightAscension,
                Declination = TargetListItem.Declination,
                ObjectType = TargetListItem.ObjectType ?? "",
                MagnitudeV = TargetListItem.MagnitudeV,

                Distance = TargetListItem.Distance,
                DistanceUnit = GetBestDistanceUnit(TargetListItem.Distance),

                SizeMinArcmin = TargetListItem.SizeMinArcmin,
                SizeMinUnit = GetBestSizeUnit(TargetListItem.SizeMinArcmin),
                SizeMaxArcmin = TargetListItem.SizeMaxArcmin,
                SizeMaxUnit = GetBestSizeUnit(TargetListItem.SizeMaxArcmin),
                PA = TargetListItem.PA,

                IsMosaic = TargetListItem.IsMosaic,
                MosaicPanelsX = TargetListItem.MosaicPanelsX,
                MosaicPanelsY = TargetListItem.MosaicPanelsY,
                MosaicUseRotator = TargetListItem.MosaicUseRotator,
                MosaicOverlapPercent = TargetListItem.MosaicOverlapPercent,

                RelevantFilters = TargetListItem.RelevantFilters?.ToList() ?? new List<ECameraFilter>(),

                ObservatoryIds = TargetListItem.ObservatoryIds ?? new(),
                EquipmentIds = TargetListItem.EquipmentIds ?? new()
            };

            errorMessage = "";
            successMessage = "";
        }

        /// <summary>
        /// Builds one request from the form and sends it on. In new-target mode it creates the item
        /// through the service. In edit mode it hands the request to OnUpdateItem. After either it
        /// closes through HandleCancel. If anything throws, the dialog stays open with the
        /// exception message.
        /// </summary>
        private async Task HandleSave()
        {

            if (formModel == null)
                return;

            try
            {
                errorMessage = "";
                successMessage = "";

                // Name is trimmed. Description, notes and object type turn into null when blank or
                // whitespace, so "  " is saved as null. The Id is Guid.Empty in new-target mode
                // and otherwise the item's Id.
                var updateRequest = new UpdateTargetListItemRequest
                {
                    Id = IsNewTargetMode ? Guid.Empty : (TargetListItem?.Id ?? Guid.Empty),
                    Name = formModel.Name.Trim(),
                    Description = string.IsNullOrWhiteSpace(formModel.Description) ? null : formModel.Description.Trim(),
                    Notes = string.IsNullOrWhiteSpace(formModel.Notes) ? null : formModel.Notes.Trim(),
                    Priority = formModel.Priority,
                    RightAscension = formModel.RightAscension,
                    Declination = formModel.Declination,
                    ObjectType = string.IsNullOrWhiteSpace(formModel.ObjectType) ? null : formModel.ObjectType.Trim(),
                    MagnitudeV = formModel.MagnitudeV,
                    Distance = formModel.Distance,
                    SizeMinArcmin = formModel.SizeMinArcmin,
                    SizeMaxArcmin = formModel.SizeMaxArcmin,
                    PA = formModel.PA,
                    IsMosaic = formModel.IsMosaic,
                    MosaicPanelsX = formModel.MosaicPanelsX,
                    MosaicPanelsY = formModel.MosaicPanelsY,
                    MosaicUseRotator = formModel.MosaicUseRotator,
                    MosaicOverlapPercent = formModel.MosaicOverlapPercent,
                    RelevantFilters = formModel.RelevantFilters,
                    ObservatoryIds = formModel.ObservatoryIds,
                    EquipmentIds = formModel.EquipmentIds,
                    DeepSkyObjectId = formModel.DeepSkyObjectId,
                    TargetListId = formModel.TargetListId
                };

                // The new-target path creates the DTO directly from the request fields and carries
                // the DeepSkyObject from TargetListItem. That object was set by
                // InitializeNewTargetFormAsync, or left null for coordinate-only targets.
                if (IsNewTargetMode)
                {
                    var newItem = new TargetListItemDto
                    {
                        Id = Guid.Empty,
                        Name = updateRequest.Name,
                        Description = updateRequest.Description,
                        Notes = updateRequest.Notes,
                        Priority = updateRequest.Priority,
                        RightAscension = updateRequest.RightAscension,
                        Declination = updateRequest.Declination,
                        ObjectType = updateRequest.ObjectType,
                        MagnitudeV = updateRequest.MagnitudeV,
                        Distance = updateRequest.Distance,
                        SizeMinArcmin = updateRequest.SizeMinArcmin,
                        SizeMaxArcmin = updateRequest.SizeMaxArcmin,
                        PA = updateRequest.PA,
                        IsMosaic = updateRequest.IsMosaic,
                        MosaicPanelsX = updateRequest.MosaicPanelsX,
                        MosaicPanelsY = updateRequest.MosaicPanelsY,
                        MosaicUseRotator = updateRequest.MosaicUseRotator,
                        MosaicOverlapPercent = updateRequest.MosaicOverlapPercent,
                        RelevantFilters = updateRequest.RelevantFilters,
                        TargetListId = updateRequest.TargetListId,
                        DeepSkyObject = TargetListItem?.DeepSkyObject,
                        ObservatoryIds = updateRequest.ObservatoryIds,
                        EquipmentIds = updateRequest.EquipmentIds
                    };

                    // A linked object with an empty Id is dropped, so the created item is not tied
                    // to an object with no Id.
                    if (newItem.DeepSkyObject != null && newItem.DeepSkyObject.Id == Guid.Empty)
                    {
                        newItem.DeepSkyObject = null;
                    }

                    await TargetListItemService.CreateTargetListItemAsync(newItem);
                    successMessage = localizer["TargetAddedSuccessfully"];
                    await HandleCancel();
                }
                else
                {
                    // Edit mode leaves persistence to the parent. If its handler throws, the catch
                    // below shows the message and the dialog stays open.
                    await OnUpdateItem.InvokeAsync(updateRequest);
                    successMessage = localizer["TargetListItemUpdatedSuccessfully"];
                    await HandleCancel();
                }

            }
            catch (Exception ex)
            {
                errorMessage = $"Error: {ex.Message}";
            }
        }

        /// <summary>
        /// The single close path. It tells the parent the dialog is hidden, raises OnCancel and
        /// clears the form. It then resets the load tracking, so the next open reloads even when
        /// the same item Id comes back. The parent callbacks run before the reset.
        /// </summary>
        private async Task HandleCancel()
        {
            await IsVisibleChanged.InvokeAsync(false);
            await OnCancel.InvokeAsync();
            ResetForm();

            _wasVisible = false;
            _lastLoadedItemId = null;
        }
        /// <summary>
        /// Needs both an existing item and a loaded form. The copy request has an empty Id, and "
        /// (Copy)" is added to the trimmed name, so "M 31 " becomes "M 31 (Copy)". The copy then
        /// goes to OnCreateCopy, and the dialog closes on success.
        /// </summary>
        private async Task HandleSaveAsCopy()
        {
            if (TargetListItem == null || formModel == null)
                return;

            try
            {
                errorMessage = "";
                successMessage = "";

                var copyRequest = new UpdateTargetListItemRequest
                {
                    Id = Guid.Empty,
                    Name = formModel.Name.Trim() + " (Copy)",
                    Description = string.IsNullOrWhiteSpace(formModel.Description) ? null : formModel.Description.Trim(),
                    Notes = string.IsNullOrWhiteSpace(formModel.Notes) ? null : formModel.Notes.Trim(),
                    Priority = formModel.Priority,
                    RightAscension = formModel.RightAscension,
                    Declination = formModel.Declination,
                    ObjectType = string.IsNullOrWhiteSpace(formModel.ObjectType) ? null : formModel.ObjectType.Trim(),
                    MagnitudeV = formModel.MagnitudeV,
                    Distance = formModel.Distance,
                    SizeMinArcmin = formModel.SizeMinArcmin,
                    SizeMaxArcmin = formModel.SizeMaxArcmin,
                    PA = formModel.PA,
                    IsMosaic = formModel.IsMosaic,
                    MosaicPanelsX = formModel.MosaicPanelsX,
                    MosaicPanelsY = formModel.MosaicPanelsY,
                    MosaicUseRotator = formModel.MosaicUseRotator,
                    MosaicOverlapPercent = formModel.MosaicOverlapPercent,
                    RelevantFilters = formModel.RelevantFilters,
                    ObservatoryIds = formModel.ObservatoryIds,
                    EquipmentIds = formModel.EquipmentIds,
                    DeepSkyObjectId = formModel.DeepSkyObjectId,
                    TargetListId = formModel.TargetListId
                };

                await OnCreateCopy.InvokeAsync(copyRequest);

                successMessage = localizer["TargetListItemCopiedSuccessfully"];

                await HandleCancel();
            }
            catch (Exception ex)
            {
                errorMessage = $"Error: {ex.Message}";
            }
        }

        /// <summary>
        /// Setting formModel to null empties the dialog body. Clearing _isNewTargetMode lets later
        /// parameter sets go through the edit-mode load again, unless the IsNewTarget parameter is
        /// still true.
        /// </summary>
        private void ResetForm()
        {
            formModel = null;
            _showPhysicalProperties = false;
            _isNewTargetMode = false;
            errorMessage = "";
            successMessage = "";
        }

        private void TogglePhysicalProperties()
        {
            _showPhysicalProperties = !_showPhysicalProperties;
        }

        /// <summary>
        /// Keeps RelevantFilters free of duplicates. Checking a filter that is already present does
        /// nothing, and unchecking one that is absent is a no-op of Remove.
        /// </summary>
        private void ToggleFilter(ECameraFilter filter, bool isChecked)
        {
            if (formModel == null) return;
            if (isChecked)
            {
                if (!formModel.RelevantFilters.Contains(filter))
                {
                    formModel.RelevantFilters.Add(filter);
                }
            }
            else
            {
                formModel.RelevantFilters.Remove(filter);
            }
        }

        /// <summary>
        /// Stores the coordinates from the editor into the form. It also clears the object search
        /// term and results, so stale matches for other coordinates are not left on screen.
        /// </summary>
        private void OnCoordinatesChanged((double RA, double DEC) coordinates)
        {
            if (formModel == null) return;

            formModel.RightAscension = coordinates.RA;
            formModel.Declination = coordinates.DEC;

            this.dsoSearchTerm = "";
            this.dsoSearchResults.Clear();
        }

        /// <summary>
        /// A blank term does nothing. Otherwise it asks for the first page of 20 matches, sorted by
        /// identifier in descending order, and keeps only each result's Object. A null response or
        /// null results give an empty list. A thrown error is logged and leaves the previous
        /// results in place.
        /// </summary>
        private async Task SearchDSOs()
        {
            if (string.IsNullOrWhiteSpace(dsoSearchTerm))
                return;

            try
            {
                isDSOSearching = false;

                var searchFilter = new DeepSkyObjectSearchFilterDto
                {
                    SearchTerm = dsoSearchTerm.Trim(),
                    PageSize = 20,
                    Page = 1,
                    SortBy = SortField.Identifier,
                    SortAscending = false
                };

                var searchResult = await DeepSkyObjectSearchService.SearchDeepSkyObjectsAsync(searchFilter);

                dsoSearchResults = searchResult?.Results?.Select(r => r.Object).ToList() ?? new();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error searching DSO: {ex.Message}");
            }
            finally
            {
                isDSOSearching = false;
            }
        }

        /// <summary>
        /// Links the form to the chosen object by Id and clears the result list. Nothing else in
        /// the form, such as name or coordinates, is changed.
        /// </summary>
        private void SelectDSO(DeepSkyObjectDto dso)
        {
            if (formModel != null)
            {
                formModel.DeepSkyObjectId = dso.Id;

                dsoSearchResults.Clear();

                StateHasChanged();
            }
        }

        /// <summary>
        /// Clears the object link from the form. When saved, DeepSkyObjectId then goes out as null.
        /// </summary>
        private void RemoveDSOReference()
        {
            if (formModel != null)
            {
                formModel.DeepSkyObjectId = null;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Matches the lower-cased type against fixed phrases with substring checks. "Planetary
        /// Nebula" gives H_Alpha, S2 and OIII, and "Spiral Galaxy" gives UV_IR_Cut, L, R and G.
        /// "Group of Galaxies" needs its own phrase because "galaxies" does not contain "galaxy".
        /// Unmatched or blank types give an empty list, and the callers then fall back to every
        /// filter.
        /// </summary>
        private List<ECameraFilter> GetRecommendedFiltersForObjectType(string? objectType)
        {
            if (string.IsNullOrWhiteSpace(objectType))
            {
                return new List<ECameraFilter>();
            }

            var type = objectType.ToLowerInvariant();

            // The narrowband group is checked first, so a type string that contains phrases from
            // both groups gets the narrowband filters.
            if (type.Contains("supernova remnant") || type.Contains("emission nebula") || type.Contains("planetary nebula"))
            {
                return new List<ECameraFilter> { ECameraFilter.H_Alpha, ECameraFilter.S2, ECameraFilter.OIII };
            }

            if (type.Contains("dark nebula") || type.Contains("galaxy") || type.Contains("globular cluster") ||
                type.Contains("group of galaxies") || type.Contains("open cluster") || type.Contains("reflection nebula"))
            {
                return new List<ECameraFilter> { ECameraFilter.UV_IR_Cut, ECameraFilter.L, ECameraFilter.R, ECameraFilter.G };
            }

            return new List<ECameraFilter>();
        }

        /// <summary>
        /// Picks a display unit by magnitude. 2,500,000 gives MegaLightYear, 2,500 gives
        /// KiloLightYear and 500 gives LightYear. Null and zero return LightYear early, and
        /// negative values are judged by their absolute size.
        /// </summary>
        private DistanceUnit GetBestDistanceUnit(double? distanceInLightYears)
        {
            if (!distanceInLightYears.HasValue || distanceInLightYears.Value == 0) return DistanceUnit.LightYear;

            var absValue = Math.Abs(distanceInLightYears.Value);

            if (absValue >= 1_000_000) return DistanceUnit.MegaLightYear;
            if (absValue >= 1_000) return DistanceUnit.KiloLightYear;
            return DistanceUnit.LightYear;
        }

        /// <summary>
        /// Picks a display unit from a size in arcminutes. 190 gives Degrees, 0.5 gives Arcseconds
        /// and 10 stays in Arcminutes. The early zero check stops 0 from falling into the below-one
        /// case and showing as arcseconds.
        /// </summary>
        private SizeUnit GetBestSizeUnit(double? sizeInArcminutes)
        {
            if (!sizeInArcminutes.HasValue || sizeInArcminutes.Value == 0) return SizeUnit.Arcminutes;

            var absValue = Math.Abs(sizeInArcminutes.Value);

            if (absValue >= 60) return SizeUnit.Degrees;
            if (absValue < 1) return SizeUnit.Arcseconds;

            return SizeUnit.Arcminutes;
        }

        /// <summary>
        /// Toolbar for the desktop notes editor: inline styles, lists, block format and font size,
        /// clear formatting, and undo/redo, with separators between groups.
        /// </summary>
        private List<Syncfusion.Blazor.RichTextEditor.ToolbarItemModel> GetNotesToolbarItems()
        {
            return
            [
                new() { Command = Syncfusion.Blazor.RichTextEditor.ToolbarCommand.Bold },
                new() { Command = Syncfusion.Blazor.RichTextEditor.ToolbarCommand.Italic },
                new() { Command = Syncfusion.Blazor.RichTextEditor.ToolbarCommand.Underline },
                new() { Command = Syncfusion.Blazor.RichTextEditor.ToolbarCommand.Separator },
                new() { Command = Syncfusion.Blazor.RichTextEditor.ToolbarCommand.OrderedList },
                new() { Command = Syncfusion.Blazor.RichTextEditor.ToolbarCommand.UnorderedList },
                new() { Command = Syncfusion.Blazor.RichTextEditor.ToolbarCommand.Separator },
                new() { Command = Syncfusion.Blazor.RichTextEditor.ToolbarCommand.Formats },
                new() { Command = Syncfusion.Blazor.RichTextEditor.ToolbarCommand.FontSize },
                new() { Command = Syncfusion.Blazor.RichTextEditor.ToolbarCommand.Separator },
                new() { Command = Syncfusion.Blazor.RichTextEditor.ToolbarCommand.ClearFormat },
                new() { Command = Syncfusion.Blazor.RichTextEditor.ToolbarCommand.Separator },
                new() { Command = Syncfusion.Blazor.RichTextEditor.ToolbarCommand.Undo },
                new() { Command = Syncfusion.Blazor.RichTextEditor.ToolbarCommand.Redo }
            ];
        }

        /// <summary>
        /// Opens the dialog to add a catalogue object. It switches to new-target mode and makes
        /// sure target lists are loaded. When the object has an Id it fetches the full record and
        /// falls back to the given object if that fails. It then picks filters and fills the form
        /// through InitializeNewTargetFormAsync.
        /// </summary>
        public async Task ShowForNewTargetAsync(
            DeepSkyObjectDto dso,
            Guid? suggestedTargetListId = null,
            TargetSearchResult? presetTarget = null)
        {
            _isNewTargetMode = true;
            _showPhysicalProperties = false;

            // The lists are loaded only when the session has none, so the dropdown has entries and
            // InitializeNewTargetFormAsync can default to the first list. If loading fails, the
            // session gets an empty list and the dialog still opens.
            if (SessionData.TargetLists == null || !SessionData.TargetLists.Any())
            {
                try
                {
                    var targetLists = await TargetListService.GetUserTargetListsAsync();
                    SessionData.TargetLists = targetLists?.ToList() ?? new List<TargetListDto>();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error loading target lists: {ex.Message}");
                    SessionData.TargetLists = new List<TargetListDto>();
                }
            }

            DeepSkyObjectDto fullDso = dso;

            if (dso.Id != Guid.Empty)
            {
                try
                {
                    var loadedDso = await DeepSkyObjectService.GetDeepSkyObjectByIdAsync(dso.Id);
                    if (loadedDso != null)
                    {
                        fullDso = loadedDso;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Could not fetch full DSO data: {ex.Message}. Using provided data.");
                }
            }

            var relevantFilters = GetRecommendedFiltersForObjectType(fullDso.SimbadObjectType?.BaseType);
            // No recommendation for the object type means every filter starts checked, not none.
            if (relevantFilters == null || !relevantFilters.Any())
            {
                relevantFilters = Enum.GetValues<ECameraFilter>().ToList();
            }

            // RA is divided by 15 to turn degrees into hours, so 10.68° becomes 0.712 h. The name
            // uses PrimaryName, then the display name, then "New Target". An object with an empty
            // Id is linked by neither Id nor object.
            await InitializeNewTargetFormAsync(
                name: fullDso.PrimaryName ?? fullDso.GetDisplayNameWithMatchingName() ?? "New Target",
                rightAscensionHours: fullDso.RightAscension / 15.0,
                declinationDegrees: fullDso.Declination,
                objectType: fullDso.SimbadObjectType?.BaseType,
                suggestedTargetListId: suggestedTargetListId,
                presetTarget: presetTarget,
                deepSkyObjectId: fullDso.Id == Guid.Empty ? null : fullDso.Id,
                deepSkyObject: fullDso.Id == Guid.Empty ? null : fullDso,
                magnitudeV: fullDso.MagnitudeV,
                distance: fullDso.Distance,
                sizeMinArcmin: fullDso.SizeMinArcmin,
                sizeMaxArcmin: fullDso.SizeMaxArcmin,
                positionAngle: fullDso.PositionAngle,
                relevantFilters: relevantFilters);
        }

        /// <summary>
        /// Opens the dialog for bare coordinates with no catalogue object. RA must already be in
        /// hours. Magnitude, distance and sizes start empty, and the position angle comes only from
        /// the preset, if one is given.
        /// </summary>
        public async Task ShowForNewCoordinatesAsync(
            string name,
            double rightAscensionHours,
            double declinationDegrees,
            string objectType,
            Guid? suggestedTargetListId = null,
            TargetSearchResult? presetTarget = null)
        {
            _isNewTargetMode = true;
            _showPhysicalProperties = false;

            if (SessionData.TargetLists == null || !SessionData.TargetLists.Any())
            {
                try
                {
                    var targetLists = await TargetListService.GetUserTargetListsAsync();
                    SessionData.TargetLists = targetLists?.ToList() ?? new List<TargetListDto>();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error loading target lists: {ex.Message}");
                    SessionData.TargetLists = new List<TargetListDto>();
                }
            }

            var relevantFilters = GetRecommendedFiltersForObjectType(objectType);
            if (relevantFilters == null || !relevantFilters.Any())
            {
                relevantFilters = Enum.GetValues<ECameraFilter>().ToList();
            }

            await InitializeNewTargetFormAsync(
                name: name,
                rightAscensionHours: rightAscensionHours,
                declinationDegrees: declinationDegrees,
                objectType: objectType,
                suggestedTargetListId: suggestedTargetListId,
                presetTarget: presetTarget,
                deepSkyObjectId: null,
                deepSkyObject: null,
                magnitudeV: null,
                distance: null,
                sizeMinArcmin: null,
                sizeMaxArcmin: null,
                positionAngle: presetTarget?.PA,
                relevantFilters: relevantFilters);
        }

        /// <summary>
        /// Shared setup for both new-target openers. It builds a TargetListItemDto with an empty
        /// Id, so the content condition on TargetListItem passes and HandleSave can read
        /// DeepSkyObject. It then builds the form model, clears the messages and shows the dialog.
        /// </summary>
        private async Task InitializeNewTargetFormAsync(
            string name,
            double rightAscensionHours,
            double declinationDegrees,
            string? objectType,
            Guid? suggestedTargetListId,
            TargetSearchResult? presetTarget,
            Guid? deepSkyObjectId,
            DeepSkyObjectDto? deepSkyObject,
            double? magnitudeV,
            double? distance,
            double? sizeMinArcmin,
            double? sizeMaxArcmin,
            double? positionAngle,
            List<ECameraFilter> relevantFilters)
        {
            TargetListItem = new TargetListItemDto
            {
                Id = Guid.Empty,
                Name = name,
                RightAscension = rightAscensionHours,
                Declination = declinationDegrees,
                ObjectType = objectType,
                MagnitudeV = magnitudeV,
                SizeMinArcmin = sizeMinArcmin,
                SizeMaxArcmin = sizeMaxArcmin,
                PA = positionAngle,
                DeepSkyObject = deepSkyObject,
                Priority = 50,
                RelevantFilters = relevantFilters,
                TargetListId = suggestedTargetListId ??
                              SessionData.TargetLists?.FirstOrDefault()?.Id ??
                              Guid.Empty
            };

            formModel = new TargetListItemFormModel
            {
                Name = TargetListItem.Name,
                Description = "",
                Notes = "",
                Priority = TargetListItem.Priority,
                TargetListId = TargetListItem.TargetListId,

                DeepSkyObjectId = deepSkyObjectId,

                RightAscension = rightAscensionHours,
                Declination = declinationDegrees,
                ObjectType = objectType ?? "",
                MagnitudeV = magnitudeV,

                Distance = distance,
                DistanceUnit = GetBestDistanceUnit(distance),

                SizeMinArcmin = sizeMinArcmin,
                SizeMinUnit = GetBestSizeUnit(sizeMinArcmin),
                SizeMaxArcmin = sizeMaxArcmin,
                SizeMaxUnit = GetBestSizeUnit(sizeMaxArcmin),
                PA = presetTarget?.PA ?? positionAngle,

                IsMosaic = presetTarget?.IsMosaic ?? false,
                MosaicPanelsX = presetTarget?.MosaicPanelsX ?? 1,
                MosaicPanelsY = presetTarget?.MosaicPanelsY ?? 1,
                MosaicUseRotator = presetTarget?.MosaicUseRotator ?? false,
                MosaicOverlapPercent = presetTarget?.MosaicOverlapPercent ?? 10.0,

                RelevantFilters = new List<ECameraFilter>(relevantFilters),
                ObservatoryIds = new List<Guid>(),
                EquipmentIds = new List<Guid>()
            };

            errorMessage = "";
            successMessage = "";

            // IsVisible is set locally as well as reported to the parent, so the dialog shows even
            // before the parent's value comes back. Because IsNewTargetMode is already true,
            // OnParametersSetAsync will not reload over this form.
            IsVisible = true;
            await IsVisibleChanged.InvokeAsync(true);

            // The re-render is queued through InvokeAsync so that it runs on the renderer's
            // context even when this method is called from outside the component's own event
            // handling.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Clears any earlier name before showing the create-list dialog, and requests a render
        /// because the call comes from a nested dropdown template.
        /// </summary>
        private void ShowCreateNewTargetListDialog()
        {
            newTargetListName = "";
            showCreateTargetListDialog = true;
            StateHasChanged();
        }
    }
}
