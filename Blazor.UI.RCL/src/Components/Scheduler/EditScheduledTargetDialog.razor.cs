/*
 * Renders a modal editor for one scheduled target as a hand-built render tree, and holds the edits
 * in a private FormModel until the user saves or closes. OnParametersSet copies the Target
 * parameter into that model when the dialog opens or the target's Id changes, and each input
 * writes straight back into it through its ValueChanged callback. HandleSave turns the model into
 * an UpdateScheduledTargetDto, sends it through the scheduled target API service, passes the
 * returned DTO to OnTargetUpdated and then closes. A close started from inside the dialog goes
 * through HandleCancel, which raises IsVisibleChanged(false) and OnCancel and then clears
 * formModel, so the body renders empty and the next open reloads. The platform check in
 * OnInitializedAsync sets the mobile flag that sizes the dialog and turns off object type
 * filtering.
 */
using System.Linq.Expressions;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Shared.Model.ViewModel;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.RichTextEditor;
using Blazor.UI.RCL.Components.Common;

namespace Blazor.UI.RCL.Components.Scheduler
{
    /// <summary>
    /// Modal editor for one ScheduledTargetDto. The tree is built by hand, so every sequence number
    /// must stay fixed for its source position. Blazor's diff matches frames by these numbers, and
    /// reusing or shifting one makes controls lose state or re-create on each render.
    /// </summary>
    public class EditScheduledTargetDialog : ApplicationComponentBase
    {
        /// <summary>
        /// Read once, in OnInitializedAsync, to set _isMobilePlatform.
        /// </summary>
        [Inject] private IPlatformDetectionService PlatformDetectionService { get; set; } = default!;
        /// <summary>
        /// Supplies DSOObjectTypesBaseOnly, the object type list for the dropdown. It is read again
        /// each time the body renders.
        /// </summary>
        [Inject] private SessionData SessionData { get; set; } = default!;
        /// <summary>
        /// Gives the labels, titles and the success text. Content calls take .Value, and the
        /// success message converts the LocalizedString to a string on assignment.
        /// </summary>
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;
        /// <summary>
        /// Its one call here is UpdateScheduledTargetAsync in HandleSave. Any exception from it is
        /// caught there and shown as an error alert.
        /// </summary>
        [Inject] private IScheduledTargetApiService ScheduledTargetService { get; set; } = default!;

        /// <summary>
        /// Passed to SfDialog as its Target, the element the dialog is displayed in. The default is
        /// the #x-main-page selector.
        /// </summary>
        [Parameter] public string DialogTarget { get; set; } = "#x-main-page";
        /// <summary>
        /// Drives both loading in OnParametersSet and rendering in BuildContent. Besides the
        /// parent's two-way binding through IsVisibleChanged, the dialog's own VisibleChanged
        /// handler also overwrites it.
        /// </summary>
        [Parameter] public bool IsVisible { get; set; }
        [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }
        /// <summary>
        /// Read only when a load happens. While the dialog stays open with the same Id, later
        /// changes to this object are not copied into the form.
        /// </summary>
        [Parameter] public ScheduledTargetDto? Target { get; set; }
        /// <summary>
        /// Receives the DTO returned by the update service, not the form model. It is raised before
        /// the dialog closes.
        /// </summary>
        [Parameter] public EventCallback<ScheduledTargetDto> OnTargetUpdated { get; set; }
        /// <summary>
        /// Raised on every close that goes through HandleCancel, so it fires after a successful
        /// save as well as after Cancel or Close.
        /// </summary>
        [Parameter] public EventCallback OnCancel { get; set; }

        /// <summary>
        /// Filled by the component reference capture in BuildRenderTree each time SfDialog renders.
        /// </summary>
        private SfDialog? dialog;
        /// <summary>
        /// Null while closed or after ResetForm, and set by LoadTargetData. BuildContent,
        /// HandleSave, ToggleFilter and OnCoordinatesChanged all check it for null first.
        /// </summary>
        private FormModel? formModel;
        /// <summary>
        /// An empty string means no alert. BuildContent shows a message only while IsNullOrEmpty is
        /// false. Load, reset and each save attempt clear both messages.
        /// </summary>
        private string errorMessage = "";
        private string successMessage = "";

        /// <summary>
        /// These strings must equal ScheduledTargetStatus member names. HandleSave parses the
        /// chosen one back with Enum.TryParse, and an unmatched name falls back to Active.
        /// </summary>
        private List<string> _statusOptions = new()
        {
            "Active",
            "Paused",
            "Completed",
            "Archived"
        };

        /// <summary>
        /// Id of the target that formModel was built from. OnParametersSet compares it with
        /// Target.Id to catch a switch to another target while the dialog is open.
        /// </summary>
        private Guid? _loadedTargetId;
        /// <summary>
        /// Holds IsVisible from the previous parameter pass, so OnParametersSet can tell a fresh
        /// open (false then true) from a re-render while already open (true then true).
        /// </summary>
        private bool _wasVisible;
        /// <summary>
        /// Set once at initialization. It picks DialogWidth and turns off filtering in the object
        /// type dropdown.
        /// </summary>
        private bool _isMobilePlatform;
        /// <summary>
        /// Flipped by the physical properties header button and set back to false on each load.
        /// </summary>
        private bool _showPhysicalProperties;

        /// <summary>
        /// Mobile takes nearly the full viewport width. The CSS rule in DialogStyles also caps the
        /// width at the viewport less 2rem.
        /// </summary>
        private string DialogWidth => _isMobilePlatform ? "99vw" : "860px";
        /// <summary>
        /// These labels are built on each render from the localizer. Position angle appends a
        /// degree sign. The size labels take the SizeY and SizeX keys and append fixed English
        /// words, so the minimum size is shown as height and the maximum as width.
        /// </summary>
        private string MagnitudeLabel => $"{localizer["Magnitude"]}";
        private string DistanceLabel => $"{localizer["Distance"]}";
        private string PositionAngleLabel => $"{localizer["PositionAngle"]} (°)";
        private string SizeMinLabel => $"{localizer["SizeY"]} (Height)";
        private string SizeMaxLabel => $"{localizer["SizeX"]} (Width)";

        /// <summary>
        /// Sets the compact select, priority input and numeric controls to a single 1.92rem height
        /// with their inner input 2px less, and the format button to a 1.92rem square. The
        /// description textarea gets at least 8rem. Alerts have light colours, plus dark variants
        /// that apply under a .dark or .e-dark ancestor.
        /// </summary>
        private const string DialogStyles = @"<style>
    .edit-scheduled-target-dialog.e-dialog {
        width: min(940px, calc(100vw - 2rem)) !important;
        max-width: calc(100vw - 2rem) !important;
    }

    .edit-scheduled-target-dialog .form-row,
    .edit-scheduled-target-dialog .form-row-inline {
        margin-bottom: 0.95rem;
    }

    .edit-scheduled-target-dialog .form-row:last-child,
    .edit-scheduled-target-dialog .form-row-inline.mb-0 {
        margin-bottom: 0 !important;
    }

    .edit-scheduled-target-dialog .am-bookmark-dialog-textarea,
    .edit-scheduled-target-dialog .am-bookmark-dialog-textarea.e-input-group,
    .edit-scheduled-target-dialog .am-bookmark-dialog-textarea.e-control-wrapper {
        width: 100%;
    }

    .edit-scheduled-target-dialog .am-bookmark-dialog-textarea textarea,
    .edit-scheduled-target-dialog .am-bookmark-dialog-textarea textarea.e-input,
    .edit-scheduled-target-dialog .am-bookmark-dialog-textarea .e-input {
        width: 100% !important;
        resize: vertical !important;
    }

    .edit-scheduled-target-dialog .am-bookmark-dialog-textarea--description textarea,
    .edit-scheduled-target-dialog .am-bookmark-dialog-textarea--description textarea.e-input,
    .edit-scheduled-target-dialog .am-bookmark-dialog-textarea--description .e-input {
        min-height: 8rem !important;
    }

    .edit-scheduled-target-dialog .am-select-control.e-input-group,
    .edit-scheduled-target-dialog .am-select-control.e-control-wrapper,
    .edit-scheduled-target-dialog .am-select-control.e-ddl.e-input-group,
    .edit-scheduled-target-dialog .priority-input.e-input-group,
    .edit-scheduled-target-dialog .priority-input.e-control-wrapper {
        min-height: 1.92rem !important;
        height: 1.92rem !important;
    }

    .edit-scheduled-target-dialog .am-select-control .e-input,
    .edit-scheduled-target-dialog .am-select-control input.e-input,
    .edit-scheduled-target-dialog .am-select-control .e-input-value,
    .edit-scheduled-target-dialog .priority-input .e-input,
    .edit-scheduled-target-dialog .priority-input input.e-input {
        min-height: calc(1.92rem - 2px) !important;
        height: calc(1.92rem - 2px) !important;
        line-height: calc(1.92rem - 2px) !important;
        padding-top: 0 !important;
        padding-bottom: 0 !important;
        display: flex !important;
        align-items: center !important;
    }

    .edit-scheduled-target-dialog .priority-input-container {
        align-items: center;
    }

    .edit-scheduled-target-dialog .priority-label {
        font-size: 0.78rem;
        white-space: nowrap;
    }

    .edit-scheduled-target-dialog__alert {
        border-radius: 1rem;
        padding: 0.9rem 1rem;
        font-size: 0.875rem;
        font-weight: 500;
    }

    .edit-scheduled-target-dialog__alert--error {
        border: 1px solid rgba(248, 113, 113, 0.28);
        background: rgba(254, 242, 242, 0.9);
        color: rgb(185 28 28);
    }

    .edit-scheduled-target-dialog__alert--success {
        border: 1px solid rgba(74, 222, 128, 0.26);
        background: rgba(240, 253, 244, 0.92);
        color: rgb(21 128 61);
    }

    .dark .edit-scheduled-target-dialog__alert--error,
    .e-dark .edit-scheduled-target-dialog__alert--error {
        background: rgba(127, 29, 29, 0.2);
        color: rgb(252 165 165);
    }

    .dark .edit-scheduled-target-dialog__alert--success,
    .e-dark .edit-scheduled-target-dialog__alert--success {
        background: rgba(20, 83, 45, 0.24);
        color: rgb(134 239 172);
    }

    .edit-scheduled-target-dialog .masked-editable-coordinates__format-btn.e-btn,
    .edit-scheduled-target-dialog .masked-editable-coordinates__format-btn {
        min-height: 1.92rem;
        height: 1.92rem;
        width: 1.92rem;
    }
</style>";

        /// <summary>
        /// The two sets of classes differ only by w-full. The numeric boxes take a Width parameter
        /// of 100% instead.
        /// </summary>
        private const string CompactControlCss = "am-select-control am-select-control--compact am-select-control--dialog w-full";
        private const string CompactNumericCss = "am-select-control am-select-control--compact am-select-control--dialog";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Emitted on every render, before the dialog. The rules are scoped under the
            // edit-scheduled-target-dialog class set in CssClass below.
            builder.AddMarkupContent(0, DialogStyles);
            // Parameters are matched to SfDialog by their string names. A misspelt name is not
            // caught at compile time and fails only when the component renders.
            builder.OpenComponent<SfDialog>(1);
            builder.AddComponentParameter(2, "Target", DialogTarget);
            builder.AddComponentParameter(3, "IsModal", true);
            builder.AddComponentParameter(4, "Width", DialogWidth);
            // Fixed at 82vh on every platform. Only the width depends on _isMobilePlatform.
            builder.AddComponentParameter(5, "Height", "82vh");
            // The built-in close icon is hidden. Closing goes through the header button and the
            // Cancel button, which both call HandleCancel.
            builder.AddComponentParameter(6, "ShowCloseIcon", false);
            // Removing edit-scheduled-target-dialog from this list would unhook every DialogStyles
            // rule except the alert ones, which match the __alert classes on their own.
            builder.AddComponentParameter(7, "CssClass", "x-form-dialog am-dialog am-settings-dialog edit-scheduled-target-dialog");
            // The dialog opens or closes from IsVisible on every render, so the parent opens it by
            // setting its bound value to true.
            builder.AddComponentParameter(8, "Visible", IsVisible);
            // The dialog's own visibility change updates the local IsVisible field, and a close it
            // makes itself goes through HandleCancel, as the header and footer buttons do, which
            // notifies the parent.
            builder.AddComponentParameter(9, "VisibleChanged", EventCallback.Factory.Create<bool>(this, async value =>
            {
                // Taken before the overwrite, so only a true-to-false change closes through
                // HandleCancel. A false event while already hidden, or a true event, changes the
                // field and does nothing else.
                var wasVisible = IsVisible;
                IsVisible = value;
                if (!value && wasVisible)
                {
                    await HandleCancel();
                }
            }));
            // Header uses sequence numbers 13–25, content 27–276 and footer 278–290. These fill
            // the gaps between the attribute numbers here, so each source position keeps a single
            // number throughout the file.
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(templates =>
            {
                templates.OpenComponent<DialogTemplates>(11);
                templates.AddAttribute(12, "Header", (RenderFragment)BuildHeader);
                // The content fragment runs again on each render of the dialog, so it always reads
                // the current formModel and alert strings.
                templates.AddAttribute(26, "Content", (RenderFragment)BuildContent);
                templates.AddAttribute(277, "FooterTemplate", (RenderFragment)BuildFooter);
                templates.CloseComponent();
            }));
            // Keeps a reference to the rendered SfDialog instance.
            builder.AddComponentReferenceCapture(291, reference => dialog = (SfDialog)reference);
            builder.CloseComponent();
        }

        private void BuildHeader(RenderTreeBuilder builder)
        {
            // A title on the left and a round Close button on the right, kept apart by
            // justify-between.
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "min-w-0");
            builder.OpenElement(17, "h2");
            builder.AddAttribute(18, "class", "am-dialog-title am-settings-dialog__title mb-0");
            // The title is localized, while the button text below is the fixed English word Close.
            builder.AddContent(19, localizer["EditScheduledTarget"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
            // Takes the same path as the footer Cancel. Edits are dropped through ResetForm, and
            // nothing is saved.
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
            builder.AddContent(25, "Close");
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildContent(RenderTreeBuilder builder)
        {
            // The body renders nothing until OnParametersSet has built formModel. ResetForm nulls
            // formModel, so a closed or closing dialog shows an empty body and no controls bound
            // to a null model.
            if (!IsVisible || Target == null || formModel == null)
            {
                return;
            }

            // Every section below sits inside this one wrapper. The alerts come first, so they
            // show above the fields.
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "p-1 x-dialog-form am-dialog-form am-settings-surface space-y-4");

            if (!string.IsNullOrEmpty(errorMessage))
            {
                // errorMessage is set only in HandleSave's catch block, with an Error: prefix and
                // the exception message.
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "edit-scheduled-target-dialog__alert edit-scheduled-target-dialog__alert--error");
                builder.AddContent(31, errorMessage);
                builder.CloseElement();
            }

            if (!string.IsNullOrEmpty(successMessage))
            {
                // successMessage is set just before HandleCancel resets the form, so on a normal
                // save it is cleared before the user sees it.
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "edit-scheduled-target-dialog__alert edit-scheduled-target-dialog__alert--success");
                builder.AddContent(34, successMessage);
                builder.CloseElement();
            }

            // Basic information
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "x-form-section");
            builder.OpenElement(37, "h6");
            builder.AddAttribute(38, "class", "x-form-section-title");
            builder.OpenElement(39, "span");
            builder.AddContent(40, localizer["BasicInformation"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "form-row");
            builder.OpenElement(44, "label");
            builder.AddAttribute(45, "class", "am-dialog-label");
            builder.AddContent(46, localizer["Name"].Value);
            builder.CloseElement();
            // Name is never null after a load, because a null Target.Name becomes an empty string.
            // HandleSave trims it before sending.
            builder.OpenComponent<SfTextBox>(48);
            builder.AddComponentParameter(49, "Placeholder", localizer["Name"].Value);
            builder.AddComponentParameter(50, "CssClass", CompactControlCss);
            builder.AddComponentParameter(51, "Value", formModel.Name);
            // Each change the text box reports is written into formModel and never into Target.
            // The event callback re-renders the dialog, and the new value comes back in as Value.
            builder.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formModel!.Name = value));
            // Points at the same field, as the @bind-Value syntax would pass it. Each bound input
            // here gives one, apart from the custom priority, distance and size components and the
            // coordinate control.
            builder.AddComponentParameter(53, "ValueExpression", (Expression<Func<string>>)(() => formModel!.Name));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "form-row");
            builder.OpenElement(57, "label");
            builder.AddAttribute(58, "class", "am-dialog-label");
            builder.AddContent(59, localizer["Description"].Value);
            builder.CloseElement();
            // When saved, a description that is empty or only whitespace is sent as null, and any
            // other text is trimmed.
            builder.OpenComponent<SfTextArea>(61);
            builder.AddComponentParameter(62, "Placeholder", localizer["Description"].Value);
            builder.AddComponentParameter(63, "FloatLabelType", FloatLabelType.Never);
            builder.AddComponentParameter(64, "ResizeMode", Resize.Both);
            builder.AddComponentParameter(65, "CssClass", "w-full am-bookmark-dialog-textarea am-bookmark-dialog-textarea--description");
            builder.AddComponentParameter(66, "Rows", "3");
            builder.AddComponentParameter(67, "Value", formModel.Description);
            builder.AddComponentParameter(68, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formModel!.Description = value));
            builder.AddComponentParameter(69, "ValueExpression", (Expression<Func<string?>>)(() => formModel!.Description));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "form-row-inline");
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "form-field");
            builder.OpenElement(75, "label");
            builder.AddAttribute(76, "class", "am-dialog-label");
            builder.AddContent(77, localizer["Priority"].Value);
            builder.CloseElement();
            // Only Value and ValueChanged link this custom dropdown to formModel.Priority. The
            // FormModel default of 50 applies only before a load, which overwrites it with
            // Target.Priority.
            builder.OpenComponent<TargetPriorityDropDown>(79);
            builder.AddComponentParameter(80, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog edit-scheduled-target-dialog__priority-input");
            builder.AddComponentParameter(81, "Value", formModel.Priority);
            builder.AddComponentParameter(82, "ValueChanged", EventCallback.Factory.Create<int>(this, value => formModel!.Priority = value));
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "form-field");
            // The label, and the hint below the box, are fixed English markup rather than
            // localizer entries.
            builder.AddMarkupContent(86, "<label class=\"am-dialog-label\">Goal Multiplier</label>");
            builder.OpenComponent<SfNumericTextBox<int>>(87);
            // Multiplier range is 1 to 100 in whole steps, with the format 0 showing no decimals.
            builder.AddComponentParameter(88, "Min", 1);
            builder.AddComponentParameter(89, "Max", 100);
            builder.AddComponentParameter(90, "Step", 1);
            builder.AddComponentParameter(91, "Format", "0");
            builder.AddComponentParameter(92, "CssClass", CompactControlCss);
            // RepeatCount is loaded from Target as it is. Min, Max and Step limit what the user
            // can enter, for example 7 can be raised one step to 8 but not past 100.
            builder.AddComponentParameter(93, "Value", formModel.RepeatCount);
            builder.AddComponentParameter(94, "ValueChanged", EventCallback.Factory.Create<int>(this, value => formModel!.RepeatCount = value));
            builder.AddComponentParameter(95, "ValueExpression", (Expression<Func<int>>)(() => formModel!.RepeatCount));
            builder.CloseComponent();
            builder.AddMarkupContent(97, "<small class=\"mt-1 block text-xs text-gray-500 dark:text-gray-400\">Multiply all imaging goals</small>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "form-row-inline");
            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "form-field");
            builder.OpenElement(103, "label");
            builder.AddAttribute(104, "class", "am-dialog-label");
            builder.AddContent(105, localizer["Status"].Value);
            builder.CloseElement();
            // The values are strings rather than the enum. On save, HandleSave parses the chosen
            // string back into ScheduledTargetStatus.
            builder.OpenComponent<SfDropDownList<string, string>>(107);
            builder.AddComponentParameter(108, "DataSource", (IEnumerable<string>)_statusOptions);
            builder.AddComponentParameter(109, "Placeholder", localizer["SelectStatus"].Value);
            builder.AddComponentParameter(110, "PopupHeight", "260px");
            builder.AddComponentParameter(111, "CssClass", CompactControlCss);
            // Status holds Target.Status.ToString(), the enum member name. A target in one of the
            // four listed states therefore shows that option selected.
            builder.AddComponentParameter(112, "Value", formModel.Status);
            builder.AddComponentParameter(113, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formModel!.Status = value));
            builder.AddComponentParameter(114, "ValueExpression", (Expression<Func<string>>)(() => formModel!.Status));
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "form-field");
            builder.OpenElement(118, "label");
            builder.AddAttribute(119, "class", "am-dialog-label");
            builder.AddContent(120, localizer["ObjectType"].Value);
            builder.CloseElement();
            builder.OpenComponent<SfDropDownList<string, ObjectTypeDisplayDto>>(122);
            // A null list from SessionData becomes an empty one, so the dropdown always gets a
            // data source.
            builder.AddComponentParameter(123, "DataSource", (IEnumerable<ObjectTypeDisplayDto>)(SessionData.DSOObjectTypesBaseOnly ?? new List<ObjectTypeDisplayDto>()));
            // The placeholder is fixed English text, unlike the Status dropdown's localized one.
            builder.AddComponentParameter(124, "Placeholder", "Select object type");
            // Filtering is turned off on mobile platforms, where _isMobilePlatform is true.
            builder.AddComponentParameter(125, "AllowFiltering", !_isMobilePlatform);
            builder.AddComponentParameter(126, "PopupHeight", "300px");
            builder.AddComponentParameter(127, "CssClass", CompactControlCss);
            // ObjectType holds a Value string from the list. HandleSave sends it trimmed, or null
            // when blank.
            builder.AddComponentParameter(128, "Value", formModel.ObjectType);
            builder.AddComponentParameter(129, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formModel!.ObjectType = value));
            builder.AddComponentParameter(130, "ValueExpression", (Expression<Func<string?>>)(() => formModel!.ObjectType));
            builder.AddAttribute(131, "ChildContent", (RenderFragment)(fields =>
            {
                fields.OpenComponent<DropDownListFieldSettings>(132);
                // Binds on the Value property of ObjectTypeDisplayDto and shows Label.
                // formModel.ObjectType therefore holds the Value string.
                fields.AddComponentParameter(133, "Value", "Value");
                fields.AddComponentParameter(134, "Text", "Label");
                fields.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "class", "form-row mb-0");
            builder.OpenElement(138, "label");
            builder.AddAttribute(139, "class", "am-dialog-label");
            builder.AddContent(140, localizer["Notes"].Value);
            builder.CloseElement();
            // Notes come from the editor as a single string, stored as it is in the form model.
            // HandleSave trims it, or sends null when it is blank.
            builder.OpenComponent<SfRichTextEditor>(142);
            builder.AddComponentParameter(143, "Height", "200px");
            builder.AddComponentParameter(144, "Placeholder", localizer["WhyInteresting"].Value);
            builder.AddComponentParameter(145, "Value", formModel.Notes);
            builder.AddComponentParameter(146, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formModel!.Notes = value));
            builder.AddComponentParameter(147, "ValueExpression", (Expression<Func<string?>>)(() => formModel!.Notes));
            // The toolbar settings are passed as child content of the editor, and
            // GetNotesToolbarItems supplies the button list.
            builder.AddAttribute(148, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<RichTextEditorToolbarSettings>(149);
                toolbar.AddComponentParameter(150, "Items", GetNotesToolbarItems());
                toolbar.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Coordinates
            builder.OpenElement(152, "div");
            builder.AddAttribute(153, "class", "x-form-section");
            builder.OpenElement(154, "h6");
            builder.AddAttribute(155, "class", "x-form-section-title");
            builder.OpenElement(156, "span");
            builder.AddContent(157, localizer["Coordinates"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(159, "div");
            builder.AddAttribute(160, "class", "form-row mb-0");
            builder.OpenComponent<MaskedEditableCoordinates>(161);
            // RA and Dec are plain doubles in the form model, so a number is always passed here. A
            // target with no real coordinates shows whatever values Target carried.
            builder.AddComponentParameter(162, "RA", formModel.RightAscension);
            builder.AddComponentParameter(163, "Dec", formModel.Declination);
            // The coordinate control reports right ascension and declination together as one
            // tuple. Both fields update in OnCoordinatesChanged.
            builder.AddComponentParameter(164, "OnCoordinatesChanged", EventCallback.Factory.Create<(double, double)>(this, OnCoordinatesChanged));
            builder.AddComponentParameter(165, "ShowFormatToggle", true);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(167, "div");
            builder.AddAttribute(168, "class", "form-row-inline mb-0");
            builder.OpenElement(169, "div");
            builder.AddAttribute(170, "class", "form-field");
            builder.OpenElement(171, "label");
            builder.AddAttribute(172, "class", "am-dialog-label");
            builder.AddContent(173, PositionAngleLabel);
            builder.CloseElement();
            // Format 0.0 and Decimals 1 show and keep one decimal. Step 1 moves the spin buttons
            // by whole degrees, for example from 45.5 to 46.5.
            builder.OpenComponent<SfNumericTextBox<double?>>(175);
            builder.AddComponentParameter(176, "Format", "0.0");
            builder.AddComponentParameter(177, "Decimals", (int?)1);
            builder.AddComponentParameter(178, "Step", (double?)1);
            // Position angle is limited to 0–360 with one decimal place. Null means no angle has
            // been entered.
            builder.AddComponentParameter(179, "Min", (double?)0);
            builder.AddComponentParameter(180, "Max", (double?)360);
            builder.AddComponentParameter(181, "Placeholder", "0.0");
            builder.AddComponentParameter(182, "ShowSpinButton", true);
            builder.AddComponentParameter(183, "Width", "100%");
            builder.AddComponentParameter(184, "CssClass", CompactNumericCss);
            builder.AddComponentParameter(185, "Value", formModel.PA);
            builder.AddComponentParameter(186, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => formModel!.PA = value));
            builder.AddComponentParameter(187, "ValueExpression", (Expression<Func<double?>>)(() => formModel!.PA));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Cloud capture uploads
            builder.OpenElement(189, "div");
            builder.AddAttribute(190, "class", "x-form-section");
            builder.AddMarkupContent(191, "<h6 class=\"x-form-section-title\"><span>Cloud Capture Uploads</span></h6>");
            builder.OpenElement(192, "div");
            builder.AddAttribute(193, "class", "form-row mb-0");
            // Checked binds EnableCloudCaptureUploads both ways. The value is loaded from Target
            // and sent back unchanged unless ticked or cleared here.
            builder.OpenComponent<SfCheckBox<bool>>(194);
            builder.AddComponentParameter(195, "Label", "Enable full-quality cloud uploads for captures linked to this scheduled target");
            builder.AddComponentParameter(196, "Checked", formModel.EnableCloudCaptureUploads);
            builder.AddComponentParameter(197, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => formModel!.EnableCloudCaptureUploads = value));
            builder.AddComponentParameter(198, "CheckedExpression", (Expression<Func<bool>>)(() => formModel!.EnableCloudCaptureUploads));
            builder.CloseComponent();
            builder.AddMarkupContent(200, "<div class=\"mt-2 text-xs text-slate-500 dark:text-slate-400\">\n                                When disabled, captures for this target stay on thumbnail-only sync even if the account and client support cloud originals.\n                            </div>");
            builder.CloseElement();
            builder.CloseElement();

            // Physical properties
            builder.OpenElement(202, "div");
            builder.AddAttribute(203, "class", "x-form-section mb-0");
            // The whole section header is one button, so clicking the title, the Optional hint or
            // the chevron toggles the section.
            builder.OpenElement(204, "button");
            builder.AddAttribute(205, "type", "button");
            builder.AddAttribute(206, "class", "flex w-full items-center justify-between gap-3 text-left");
            // TogglePhysicalProperties flips the flag, and the event callback's re-render then
            // adds or removes the inputs.
            builder.AddAttribute(207, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePhysicalProperties));
            builder.OpenElement(208, "div");
            builder.OpenElement(209, "h6");
            builder.AddAttribute(210, "class", "x-form-section-title mb-1");
            builder.OpenElement(211, "span");
            builder.AddContent(212, localizer["PhysicalProperties"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(214, "<div class=\"text-xs text-slate-500 dark:text-slate-400\">Optional</div>");
            builder.CloseElement();
            builder.OpenElement(216, "i");
            // The chevron direction follows _showPhysicalProperties: up while expanded, down while
            // collapsed.
            builder.AddAttribute(217, "class", "e-icons " + (_showPhysicalProperties ? "e-chevron-up" : "e-chevron-down") + " text-sm text-slate-500 dark:text-slate-300");
            builder.CloseElement();
            builder.CloseElement();

            // The physical-property inputs are only in the tree while expanded. Their values live
            // in formModel, so collapsing does not lose them, and they are still saved.
            if (_showPhysicalProperties)
            {
                // Sequence numbers 218–276 belong only to this conditional block. Toggling it
                // inserts or removes that whole range without disturbing the frames before or
                // after it.
                builder.OpenElement(218, "div");
                builder.AddAttribute(219, "class", "mt-4 border-t border-slate-200 pt-4 dark:border-slate-800");

                builder.OpenElement(220, "div");
                builder.AddAttribute(221, "class", "form-row-inline");
                builder.OpenElement(222, "div");
                builder.AddAttribute(223, "class", "form-field");
                builder.OpenElement(224, "label");
                builder.AddAttribute(225, "class", "am-dialog-label");
                builder.AddContent(226, MagnitudeLabel);
                builder.CloseElement();
                // Two decimals with a 0.1 spin step, so 8.45 steps to 8.55. No Min or Max is set,
                // so any value, negative ones included, can be entered.
                builder.OpenComponent<SfNumericTextBox<double?>>(228);
                builder.AddComponentParameter(229, "Format", "0.00");
                builder.AddComponentParameter(230, "Decimals", (int?)2);
                builder.AddComponentParameter(231, "Step", (double?)0.1);
                builder.AddComponentParameter(232, "Placeholder", "0.00");
                builder.AddComponentParameter(233, "ShowSpinButton", true);
                builder.AddComponentParameter(234, "Width", "100%");
                builder.AddComponentParameter(235, "CssClass", CompactNumericCss);
                builder.AddComponentParameter(236, "Value", formModel.MagnitudeV);
                builder.AddComponentParameter(237, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => formModel!.MagnitudeV = value));
                builder.AddComponentParameter(238, "ValueExpression", (Expression<Func<double?>>)(() => formModel!.MagnitudeV));
                builder.CloseComponent();
                builder.CloseElement();
                builder.OpenElement(240, "div");
                builder.AddAttribute(241, "class", "form-field");
                builder.OpenElement(242, "label");
                builder.AddAttribute(243, "class", "am-dialog-label");
                builder.AddContent(244, DistanceLabel);
                builder.CloseElement();
                // The stored Distance and a display unit are passed in separately. Only Distance
                // goes into the saved DTO. The unit lives in formModel alone and starts from
                // GetBestDistanceUnit.
                builder.OpenComponent<DistanceWithUnitComponent>(246);
                builder.AddComponentParameter(247, "Value", formModel.Distance);
                builder.AddComponentParameter(248, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => formModel!.Distance = value));
                builder.AddComponentParameter(249, "Unit", formModel.DistanceUnit);
                builder.AddComponentParameter(250, "UnitChanged", EventCallback.Factory.Create<DistanceUnit>(this, value => formModel!.DistanceUnit = value));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(252, "div");
                builder.AddAttribute(253, "class", "form-row-inline mb-0");
                builder.OpenElement(254, "div");
                builder.AddAttribute(255, "class", "form-field");
                builder.OpenElement(256, "label");
                builder.AddAttribute(257, "class", "am-dialog-label");
                builder.AddContent(258, SizeMinLabel);
                builder.CloseElement();
                // Follows the same pattern for the minimum size. SizeMinArcmin is saved, while
                // SizeMinUnit stays in the form and starts from GetBestSizeUnit.
                builder.OpenComponent<SizeWithUnitComponent>(260);
                builder.AddComponentParameter(261, "Value", formModel.SizeMinArcmin);
                builder.AddComponentParameter(262, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => formModel!.SizeMinArcmin = value));
                builder.AddComponentParameter(263, "Unit", formModel.SizeMinUnit);
                builder.AddComponentParameter(264, "UnitChanged", EventCallback.Factory.Create<SizeUnit>(this, value => formModel!.SizeMinUnit = value));
                builder.CloseComponent();
                builder.CloseElement();
                builder.OpenElement(266, "div");
                builder.AddAttribute(267, "class", "form-field");
                builder.OpenElement(268, "label");
                builder.AddAttribute(269, "class", "am-dialog-label");
                builder.AddContent(270, SizeMaxLabel);
                builder.CloseElement();
                // The maximum size works the same way: SizeMaxArcmin goes into the DTO, and
                // SizeMaxUnit only sets the display unit.
                builder.OpenComponent<SizeWithUnitComponent>(272);
                builder.AddComponentParameter(273, "Value", formModel.SizeMaxArcmin);
                builder.AddComponentParameter(274, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => formModel!.SizeMaxArcmin = value));
                builder.AddComponentParameter(275, "Unit", formModel.SizeMaxUnit);
                builder.AddComponentParameter(276, "UnitChanged", EventCallback.Factory.Create<SizeUnit>(this, value => formModel!.SizeMaxUnit = value));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            // Closes the physical properties section, and then the outer form wrapper opened at
            // the top of this method.
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildFooter(RenderTreeBuilder builder)
        {
            // Cancel sits before Save, and both are aligned to the right edge by justify-end.
            builder.OpenElement(278, "div");
            builder.AddAttribute(279, "class", "flex items-center justify-end gap-2");
            builder.OpenElement(280, "button");
            builder.AddAttribute(281, "type", "button");
            builder.AddAttribute(282, "class", "am-btn-secondary rounded-xl px-4 py-2 text-sm font-medium");
            // Cancel discards the edits. ResetForm drops formModel, and Target was never changed.
            builder.AddAttribute(283, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
            builder.AddContent(284, localizer["Cancel"].Value);
            builder.CloseElement();
            builder.OpenElement(286, "button");
            builder.AddAttribute(287, "type", "button");
            builder.AddAttribute(288, "class", "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium");
            // The dialog closes only when the whole try block in HandleSave finishes without
            // throwing. Otherwise it stays open and shows the error.
            builder.AddAttribute(289, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSave));
            builder.AddContent(290, localizer["Save"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // Read once at initialization, so the dialog width and the filtering choice do not
            // change later in the component's life.
            _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            // Closing forgets the loaded id and the visible flag. Reopening, even for the same
            // target, then always reloads fresh data.
            if (!IsVisible)
            {
                _wasVisible = false;
                _loadedTargetId = null;
                return;
            }

            // A visible dialog with no target leaves the existing form untouched, and BuildContent
            // renders no body for it.
            if (Target == null)
            {
                return;
            }

            // Rebuild the form only when the dialog has just opened, has no form yet, or was
            // handed a different target. Parent re-renders while the dialog is open then keep the
            // user's unsaved edits instead of reloading from Target.
            if (!_wasVisible || formModel == null || _loadedTargetId != Target.Id)
            {
                // For example, opening for target A loads it. A parent re-render while A is open
                // skips the load and keeps the edits. Handing in target B while still open
                // reloads, and any unsaved edits to A are lost.
                LoadTargetData();
                _loadedTargetId = Target.Id;
            }

            // Set after the load check, so the check above compares against the previous parameter
            // pass.
            _wasVisible = true;
        }

        /// <summary>
        /// Target must be non-null, and OnParametersSet calls this only after that check. Null
        /// strings become empty strings, the filter list is copied with ToList, and the distance
        /// and size display units are chosen from the raw stored numbers.
        /// </summary>
        private void LoadTargetData()
        {
                    formModel = new FormModel
                    {
                        Id = Target!.Id,
                        Name = Target.Name ?? "",
                        Description = Target.Description ?? "",
                        Notes = Target.Notes ?? "",
                        Priority = Target.Priority,
                        RepeatCount = Target.RepeatCount,
                        EnableCloudCaptureUploads = Target.EnableCloudCaptureUploads,
                        Status = Target.Status.ToString(),

                        // Coordinates
                        RightAscension = Target.RightAscension,
                        Declination = Target.Declination,

                        // Physical Properties
                        ObjectType = Target.ObjectType ?? "",
                        MagnitudeV = Target.MagnitudeV,
                        Distance = Target.Distance,
                        DistanceUnit = GetBestDistanceUnit(Target.Distance),

                        SizeMinArcmin = Target.SizeMinArcmin,
                        SizeMinUnit = GetBestSizeUnit(Target.SizeMinArcmin),

                        SizeMaxArcmin = Target.SizeMaxArcmin,
                        SizeMaxUnit = GetBestSizeUnit(Target.SizeMaxArcmin),

                        PA = Target.PA,

                        // Mosaic Configuration
                        IsMosaic = Target.IsMosaic,
                        MosaicPanelsX = Target.MosaicPanelsX,
                        MosaicPanelsY = Target.MosaicPanelsY,
                        MosaicUseRotator = Target.MosaicUseRotator,
                        MosaicOverlapPercent = Target.MosaicOverlapPercent,

                        RelevantFilters = Target.RelevantFilters?.ToList() ?? new List<ECameraFilter>()
                    };

                    errorMessage = "";
                    successMessage = "";
                    // Every load starts with the optional section collapsed and no leftover alerts
                    // from an earlier target.
                    _showPhysicalProperties = false;
        }

        /// <summary>
        /// Builds the update from the form model, sends it, tells the parent and closes. An
        /// exception at any of these steps, the parent's callback and the close included, lands in
        /// the catch and leaves the dialog open.
        /// </summary>
        private async Task HandleSave()
        {
            // Nothing to save once the form has been reset or was never loaded.
            if (formModel == null)
            {
                return;
            }

            try
            {
                // Earlier alerts are cleared so only the outcome of this attempt is shown.
                errorMessage = "";
                successMessage = "";

                // Text fields are trimmed. Description, Notes and ObjectType become null when
                // empty or whitespace, so "  " is sent as null and " abc " as "abc". Status
                // "Paused" parses to Paused, while a string matching no member, such as an empty
                // one, gives Active. The mosaic fields and RelevantFilters go back as they are
                // held in the form model.
                var updateDto = new UpdateScheduledTargetDto
                {
                    Id = formModel.Id,
                    Name = formModel.Name.Trim(),
                    Description = string.IsNullOrWhiteSpace(formModel.Description) ? null : formModel.Description.Trim(),
                    Notes = string.IsNullOrWhiteSpace(formModel.Notes) ? null : formModel.Notes.Trim(),
                    Priority = formModel.Priority,
                    RepeatCount = formModel.RepeatCount,
                    EnableCloudCaptureUploads = formModel.EnableCloudCaptureUploads,
                    Status = Enum.TryParse<ScheduledTargetStatus>(formModel.Status, out var statusValue) 
                        ? statusValue 
                        : ScheduledTargetStatus.Active,

                    // Coordinates
                    RightAscension = formModel.RightAscension,
                    Declination = formModel.Declination,

                    // Physical Properties
                    ObjectType = string.IsNullOrWhiteSpace(formModel.ObjectType) ? null : formModel.ObjectType.Trim(),
                    MagnitudeV = formModel.MagnitudeV,
                    Distance = formModel.Distance,
                    SizeMinArcmin = formModel.SizeMinArcmin,
                    SizeMaxArcmin = formModel.SizeMaxArcmin,
                    PA = formModel.PA,

                    // Mosaic Configuration
                    IsMosaic = formModel.IsMosaic,
                    MosaicPanelsX = formModel.MosaicPanelsX,
                    MosaicPanelsY = formModel.MosaicPanelsY,
                    MosaicUseRotator = formModel.MosaicUseRotator,
                    MosaicOverlapPercent = formModel.MosaicOverlapPercent,

                    RelevantFilters = formModel.RelevantFilters
                };

                // The update is awaited before anything else happens. A thrown exception skips the
                // notification and the close and goes straight to the catch.
                var result = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);

                // The parent is told about the saved result before the dialog closes, so it can
                // refresh its list from the returned DTO.
                await OnTargetUpdated.InvokeAsync(result);
                // HandleCancel runs next and ResetForm clears this message again. On success the
                // dialog closes, and the message is not left showing on the form.
                successMessage = localizer["TargetUpdatedSuccessfully"];

                await HandleCancel();
            }
            catch (Exception ex)
            {
                // Only the exception message is shown. formModel is kept, so the user's edits stay
                // in the open dialog and Save can be tried again.
                errorMessage = "Error: " + ex.Message;
            }
        }

        /// <summary>
        /// The parent hears about visibility first and then the cancel. ResetForm runs last, so the
        /// next open reloads from Target.
        /// </summary>
        private async Task HandleCancel()
        {
            await IsVisibleChanged.InvokeAsync(false);
            // Runs after IsVisibleChanged, so a parent that reacts here already sees the dialog
            // marked as hidden.
            await OnCancel.InvokeAsync();
            ResetForm();
        }

        /// <summary>
        /// Nulling formModel makes BuildContent render nothing and forces OnParametersSet to reload
        /// on the next open.
        /// </summary>
        private void ResetForm()
        {
            formModel = null;
            errorMessage = "";
            successMessage = "";
        }

        /// <summary>
        /// Adds a filter at most once when checked and removes it when unchecked. It does nothing
        /// while no form is loaded.
        /// </summary>
        private void ToggleFilter(ECameraFilter filter, bool isChecked)
        {
            if (formModel == null)
            {
                return;
            }

            if (isChecked)
            {
                if (!formModel.RelevantFilters.Contains(filter))
                    formModel.RelevantFilters.Add(filter);
            }
            else
            {
                // Removing a filter that is not in the list leaves the list unchanged, because
                // List.Remove then returns false and does nothing.
                formModel.RelevantFilters.Remove(filter);
            }
        }

        /// <summary>
        /// Ignored once ResetForm has cleared the form, so a late callback after closing does not
        /// throw.
        /// </summary>
        private void OnCoordinatesChanged((double RA, double Dec) coordinates)
        {
            if (formModel != null)
            {
                formModel.RightAscension = coordinates.RA;
                formModel.Declination = coordinates.Dec;
            }
        }

        private void TogglePhysicalProperties()
        {
            // Only the flag flips. The field values in formModel are kept whether the section is
            // open or closed.
            _showPhysicalProperties = !_showPhysicalProperties;
        }

        /// <summary>
        /// Picks a display unit from the raw number alone. Null or anything up to 1000 gives
        /// LightYears, above 1000 gives Parsecs, and above 1,000,000 gives Kiloparsecs. For
        /// example, 5000 gives Parsecs and 2,500,000 gives Kiloparsecs.
        /// </summary>
        private DistanceUnit GetBestDistanceUnit(double? distance)
        {
            if (distance == null) return DistanceUnit.LightYears;

            // The tests are strict, so the boundaries fall to the lower unit: exactly 1000 gives
            // LightYears and exactly 1,000,000 gives Parsecs.
            if (distance.Value > 1000000) return DistanceUnit.Kiloparsecs;

            if (distance.Value > 1000) return DistanceUnit.Parsecs;

            return DistanceUnit.LightYears;
        }

        /// <summary>
        /// Picks a display unit for an arcminute size. 90 gives Arcdeg, and 60 exactly also gives
        /// Arcdeg because the test is inclusive. 0.5 gives Arcsec, and 1 to below 60, or null,
        /// gives Arcmin.
        /// </summary>
        private SizeUnit GetBestSizeUnit(double? sizeArcmin)
        {
            if (sizeArcmin == null) return SizeUnit.Arcmin;

            // If size is large (>= 60 arcmin), use degrees
            if (sizeArcmin.Value >= 60) return SizeUnit.Arcdeg;

            // If size is small (< 1 arcmin), use arcseconds
            if (sizeArcmin.Value < 1) return SizeUnit.Arcsec;

            // Default to arcminutes
            return SizeUnit.Arcmin;
        }

        /// <summary>
        /// A new list is built on each call, and each render passes a fresh list of items to the
        /// notes toolbar.
        /// </summary>
        private List<ToolbarItemModel> GetNotesToolbarItems()
        {
            // The list holds thirteen items, three of them separators. Their order here is the
            // left-to-right order of the buttons in the notes toolbar.
            return new List<ToolbarItemModel>()
            {
                new ToolbarItemModel()
                {
                    Command = ToolbarCommand.Bold
                },
                new ToolbarItemModel()
                {
                    Command = ToolbarCommand.Italic
                },
                new ToolbarItemModel()
                {
                    Command = ToolbarCommand.Underline
                },
                new ToolbarItemModel()
                {
                    Command = ToolbarCommand.Separator
                },
                new ToolbarItemModel()
                {
                    Command = ToolbarCommand.FontName
                },
                new ToolbarItemModel()
                {
                    Command = ToolbarCommand.FontSize
                },
                new ToolbarItemModel()
                {
                    Command = ToolbarCommand.FontColor
                },
                new ToolbarItemModel()
                {
                    Command = ToolbarCommand.BackgroundColor
                },
                new ToolbarItemModel()
                {
                    Command = ToolbarCommand.Separator
                },
                new ToolbarItemModel()
                {
                    Command = ToolbarCommand.Undo
                },
                new ToolbarItemModel()
                {
                    Command = ToolbarCommand.Separator
                },
                new ToolbarItemModel()
                {
                    Command = ToolbarCommand.FullScreen
                },
                new ToolbarItemModel()
                {
                    Command = ToolbarCommand.SourceCode
                }
            };
        }

        /// <summary>
        /// Editable copy of the target. Edits stay here until Save, so Cancel leaves the Target
        /// parameter unchanged. The defaults only apply to fields a load does not set.
        /// </summary>
        private class FormModel
        {
            /// <summary>
            /// Copied from Target and sent back as the DTO's Id, so the update is applied to the
            /// same record. No input edits it.
            /// </summary>
            public Guid Id { get; set; }

            public string Name { get; set; } = string.Empty;

            public string? Description { get; set; }

            public string? Notes { get; set; }

            /// <summary>
            /// The defaults here, 50 for priority and 1 for the multiplier, matter only for a
            /// FormModel that was never loaded.
            /// </summary>
            public int Priority { get; set; } = 50;

            public int RepeatCount { get; set; } = 1;

            public bool EnableCloudCaptureUploads { get; set; } = true;

            /// <summary>
            /// Holds the member name from ScheduledTargetStatus.ToString(), and matches one of
            /// _statusOptions whenever the loaded status is among those four.
            /// </summary>
            public string Status { get; set; } = "Active";

            /// <summary>
            /// RA and Dec are non-nullable, unlike the physical properties. OnCoordinatesChanged
            /// replaces both together.
            /// </summary>
            public double RightAscension { get; set; }

            public double Declination { get; set; }

            /// <summary>
            /// Holds the Value field of the chosen ObjectTypeDisplayDto. It is an empty string
            /// after a load with no type, and HandleSave sends that as null.
            /// </summary>
            public string? ObjectType { get; set; }

            public double? MagnitudeV { get; set; }

            /// <summary>
            /// The raw value as stored on the target. GetBestDistanceUnit reads this same number to
            /// choose DistanceUnit.
            /// </summary>
            public double? Distance { get; set; }

            /// <summary>
            /// No initializer, so the enum default applies. LoadTargetData always sets it from
            /// GetBestDistanceUnit.
            /// </summary>
            public DistanceUnit DistanceUnit { get; set; }

            /// <summary>
            /// Both size values are held in arcminutes, per their names, and GetBestSizeUnit reads
            /// them as arcminutes. For example, 120 gives Arcdeg as its display unit.
            /// </summary>
            public double? SizeMinArcmin { get; set; }

            public SizeUnit SizeMinUnit { get; set; } = SizeUnit.Arcmin;

            public double? SizeMaxArcmin { get; set; }

            public SizeUnit SizeMaxUnit { get; set; } = SizeUnit.Arcmin;

            public double? PA { get; set; }

            /// <summary>
            /// No input in BuildContent binds the mosaic fields, so a save sends back the values
            /// loaded from Target.
            /// </summary>
            public bool IsMosaic { get; set; } = false;

            public int MosaicPanelsX { get; set; } = 1;

            public int MosaicPanelsY { get; set; } = 1;

            public bool MosaicUseRotator { get; set; } = false;

            /// <summary>
            /// Default overlap of 10 percent. A load overwrites it with the target's value.
            /// </summary>
            public double MosaicOverlapPercent { get; set; } = 10.0;

            /// <summary>
            /// LoadTargetData replaces this with a copy of Target's list, so ToggleFilter changes
            /// only the copy and never the Target's own list.
            /// </summary>
            public List<ECameraFilter> RelevantFilters { get; set; } = new();
        }
    }
}
