/*
 * Presents a modal form for creating or editing one observatory, writing each field straight into
 * the ObservatoryDto passed in as a parameter. The render tree is built by hand: BuildRenderTree
 * opens the dialog and hands the header, form body and footer to separate fragment methods. Each
 * time parameters are set, the component builds an EditContext for a newly passed instance,
 * normalizes the stored timezone, and regenerates the latitude and longitude text from the numeric
 * values in the session's shared DMS or DEG format. Show makes the dialog visible. The footer's
 * Save button validates through the EditContext; SaveObservatory then re-parses the coordinates,
 * normalizes the timezone and raises OnSave and OnObservatoryUpdated before closing.
 */
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Grids;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.DropDowns;
using FluentValidation;
using Blazored.FluentValidation;
using Syncfusion.Blazor.SplitButtons;
using Shared.Model.DTO.Common;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Components.Pages.Settings.Observatories
{
    /// <summary>
    /// Edit observatory dialog component
    /// </summary>
    public class EditObservatory : Blazor.UI.RCL.Services.ApplicationComponentBase
    {
        /// <summary>
        /// Reference to the rendered timezone combo box, filled by the reference capture in
        /// RenderFormBody. It stays null until that combo has rendered, and it is never set while
        /// the session has no time zone list. InitializeTimezoneSelection does nothing while it is
        /// null.
        /// </summary>
        private Syncfusion.Blazor.DropDowns.SfComboBox<string, TimeZoneInfo>? timezoneComboBox;

        /// <summary>
        /// The instance being edited. Inputs write into it directly, so changes are visible to the
        /// parent as they happen, not only when it is saved. A new reference gets a new EditContext
        /// in EnsureEditContext.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public ObservatoryDto Observatory { get; set; } = null!;

        /// <summary>
        /// Raised first on a successful save, with the same Observatory instance the form edited.
        /// </summary>
        [Parameter]
        public EventCallback<ObservatoryDto> OnSave { get; set; }

        /// <summary>
        /// Raised after OnSave has completed, again with the same instance, and before the dialog
        /// closes.
        /// </summary>
        [Parameter]
        public EventCallback<ObservatoryDto> OnObservatoryUpdated { get; set; }

        /// <summary>
        /// Maps TimeZoneInfo entries to IANA identifiers and normalizes stored identifiers. The
        /// timezone handling relies on these two calls to move between the combo's Id values and
        /// the IANA string kept on Observatory.
        /// </summary>
        [Inject]
        private Blazor.Services.View.Helper.Interfaces.ITimeZoneService TimeZoneService { get; set; } = null!;

        /// <summary>
        /// Shared session state. It supplies the list of selectable time zones and the DMS/DEG
        /// coordinate format, which persists across dialog instances because ToggleCoordinateFormat
        /// writes back into it.
        /// </summary>
        [Inject]
        private Blazor.Model.SessionData.SessionData _sessionData { get; set; } = null!;

        /// <summary>
        /// Used once in OnInitializedAsync to set IsMobilePlatform.
        /// </summary>
        [Inject]
        public Blazor.UI.RCL.Services.IPlatformDetectionService PlatformDetectionService { get; set; } = null!;

        /// <summary>
        /// Handed to the FluentValidationValidator inside the form; its rules produce the messages
        /// shown by the ValidationMessage components.
        /// </summary>
        private IValidator? _validator { get; set; }

        /// <summary>
        /// Bound two-way to the dialog's Visible parameter; Show and Close set it and then request
        /// a render.
        /// </summary>
        private bool IsVisible { get; set; } = false;

        /// <summary>
        /// Mirror of the session's coordinate format, updated in OnParametersSet and
        /// ToggleCoordinateFormat. UpdateCoordinateDisplay reads the session value, not this field.
        /// </summary>
        private string coordinateFormat { get; set; } = null!;
        /// <summary>
        /// Shared by the EditForm and SubmitObservatoryAsync, so that the footer button, which sits
        /// outside the form, validates the same field state the form displays.
        /// </summary>
        private EditContext? _editContext;
        /// <summary>
        /// The object _editContext was built for, compared by reference so that a new context is
        /// created only when the parent passes a different instance.
        /// </summary>
        private ObservatoryDto? _editContextModel;

        /// <summary>
        /// Each fragment method numbers its frames from 0 because it writes into its own fragment.
        /// Within one method the sequence numbers are fixed literals that rise in source order,
        /// which lets the renderer diff successive renders correctly.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The dialog hides its own close icon; the header's Close button and the footer's
            // Cancel button are the ways to dismiss it from inside.
            builder.OpenComponent<SfDialog>(0);
            builder.AddComponentParameter(1, "Width", "760px");
            builder.AddComponentParameter(2, "IsModal", true);
            builder.AddComponentParameter(3, "ShowCloseIcon", false);
            builder.AddComponentParameter(4, "CssClass", "am-dialog am-settings-dialog am-observatory-dialog");
            builder.AddComponentParameter(5, "Visible", IsVisible);
            // Keeps IsVisible in step when the dialog changes its visibility itself, so the next
            // render does not push a stale value back.
            builder.AddComponentParameter(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => IsVisible = value));
            // The dialog's content is a DialogTemplates block whose three slots are filled by the
            // RenderHeader, RenderContent and RenderFooter methods.
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<DialogTemplates>(0);
                dialogBuilder.AddComponentParameter(1, "Header", (RenderFragment)RenderHeader);
                dialogBuilder.AddComponentParameter(2, "Content", (RenderFragment)RenderContent);
                dialogBuilder.AddComponentParameter(3, "FooterTemplate", (RenderFragment)RenderFooter);
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the dialog header with title and close button
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "min-w-0");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "am-dialog-title am-settings-dialog__title mb-0");
            // A Guid.Empty Id marks an observatory not yet stored, giving the "Add" title. Any
            // other Id, or a null Observatory, gives the "Edit" title.
            var titleKey = Observatory?.Id == Guid.Empty ? "AddWithParam" : "EditWithParam";
            // The localized word for observatory is passed as the argument of the chosen title
            // format.
            builder.AddContent(6, localizer[titleKey, localizer["Observatory"]].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
            // Runs the same Close handler as the footer's Cancel button.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Close));
            builder.AddContent(11, "Close");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the dialog content with the edit form
        /// </summary>
        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dialog-content am-dialog-form");
            // The form uses the prebuilt _editContext rather than a Model parameter, so validation
            // state persists across renders for the same instance.
            builder.OpenComponent<EditForm>(2);
            builder.AddComponentParameter(3, "EditContext", _editContext);
            // Runs SaveObservatory if the form itself is submitted and valid. The footer Save
            // button is a plain button outside the form and goes through SubmitObservatoryAsync
            // instead.
            builder.AddComponentParameter(4, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveObservatory));
            // The EditContext argument is ignored: every field binds directly to Observatory, the
            // same object the context wraps, so the field identifiers match the validator's
            // messages.
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormBody));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the form fields inside the edit form
        /// </summary>
        private void RenderFormBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "space-y-4");

            // Observatory setup section
            builder.OpenElement(2, "section");
            builder.AddAttribute(3, "class", "rounded-2xl border border-slate-200 p-4 dark:border-slate-800");
            builder.AddMarkupContent(4, "<div class=\"text-sm font-semibold text-slate-950 dark:text-white\">Observatory setup</div>");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "mt-3 grid gap-3 md:grid-cols-2 xl:grid-cols-3");

            // Name
            builder.OpenElement(7, "label");
            builder.AddAttribute(8, "class", "space-y-1 md:col-span-2 xl:col-span-3");
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "am-dialog-label");
            builder.AddContent(11, localizer["Name"].Value);
            builder.CloseElement();
            // Binds Name directly. ValueExpression gives InputText the field identifier it needs
            // to report changes to the EditContext.
            builder.OpenComponent<InputText>(12);
            builder.AddComponentParameter(13, "class", "am-native-control");
            builder.AddComponentParameter(14, "placeholder", localizer["Name"].Value);
            builder.AddComponentParameter(15, "Value", Observatory.Name);
            builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Observatory.Name = value));
            builder.AddComponentParameter(17, "ValueExpression", (Expression<Func<string>>)(() => Observatory.Name));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(18);
            // Shows validator messages keyed to Observatory.Name.
            builder.AddComponentParameter(19, "For", (Expression<Func<string>>)(() => Observatory.Name));
            builder.CloseComponent();
            builder.CloseElement();

            // Timezone
            builder.OpenElement(20, "label");
            builder.AddAttribute(21, "class", "space-y-1 md:col-span-2 xl:col-span-3");
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "am-dialog-label");
            builder.AddContent(24, localizer["Timezone"].Value);
            builder.CloseElement();
            // The combo box is only rendered once the session has a time zone list. The validation
            // message below is rendered in either case, and the sequence numbers stay fixed so
            // that diffing still lines up when the combo appears later.
            if (_sessionData.AvailableTimeZones != null)
            {
                builder.OpenComponent<SfComboBox<string, TimeZoneInfo>>(25);
                // The items are TimeZoneInfo objects, and the combo's value is each item's Id (see
                // RenderTimezoneComboBoxContent), not the IANA string stored on Observatory.
                builder.AddComponentParameter(26, "DataSource", (IEnumerable<TimeZoneInfo>)_sessionData.AvailableTimeZones);
                builder.AddComponentParameter(27, "CssClass", "am-select-control am-select-control--dialog");
                builder.AddComponentParameter(28, "Placeholder", localizer["Timezone"].Value);
                builder.AddComponentParameter(29, "AllowFiltering", false);
                builder.AddComponentParameter(30, "AllowCustom", false);
                // When the combo is first created, runs the same initialization as Show. The
                // component reference is only available after this render, so the call made from
                // Show can find it still null.
                builder.AddComponentParameter(31, "Created", EventCallback.Factory.Create<object>(this, OnTimezoneComboBoxCreated));
                builder.AddComponentParameter(32, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, TimeZoneInfo>>(this, OnTimezoneChanged));
                // The displayed value comes from the SelectedTimezoneId getter, which translates
                // the stored timezone into a matching list entry's Id. Edits go back through its
                // setter, which stores the IANA form.
                builder.AddComponentParameter(33, "Value", SelectedTimezoneId);
                builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedTimezoneId = value));
                builder.AddComponentParameter(35, "ValueExpression", (Expression<Func<string>>)(() => SelectedTimezoneId));
                builder.AddComponentParameter(36, "ChildContent", (RenderFragment)RenderTimezoneComboBoxContent);
                // Stores the rendered combo instance so that InitializeTimezoneSelection can call
                // RefreshDataAsync on it.
                builder.AddComponentReferenceCapture(37, component => timezoneComboBox = (SfComboBox<string, TimeZoneInfo>)component);
                builder.CloseComponent();
            }
            builder.OpenComponent<ValidationMessage<string>>(38);
            // Messages are keyed to Observatory.Timezone, the model property the validator checks,
            // not to the combo's SelectedTimezoneId binding.
            builder.AddComponentParameter(39, "For", (Expression<Func<string>>)(() => Observatory.Timezone));
            builder.CloseComponent();
            builder.CloseElement();

            // Latitude
            builder.OpenElement(40, "label");
            builder.AddAttribute(41, "class", "space-y-1");
            builder.OpenElement(42, "span");
            builder.AddAttribute(43, "class", "am-dialog-label");
            builder.AddContent(44, localizer["Latitude"].Value);
            builder.CloseElement();
            builder.OpenComponent<InputText>(45);
            builder.AddComponentParameter(46, "class", "am-native-control");
            // Latitude is edited as text, so that both decimal and DMS input can be typed. The
            // numeric Latitude is derived from it.
            builder.AddComponentParameter(47, "Value", Observatory.LatitudeDisplay);
            // Stores the raw text first, then parses it. Text that fails to parse stays in the
            // box, while Latitude keeps its last valid value.
            builder.AddComponentParameter(48, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
            {
                Observatory.LatitudeDisplay = value;
                await ParseLatitudeDisplayAsync();
            }));
            // Validation for this field is keyed to LatitudeDisplay, so messages about the typed
            // text appear under this input.
            builder.AddComponentParameter(49, "ValueExpression", (Expression<Func<string>>)(() => Observatory.LatitudeDisplay));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(50);
            builder.AddComponentParameter(51, "For", (Expression<Func<string>>)(() => Observatory.LatitudeDisplay));
            builder.CloseComponent();
            builder.CloseElement();

            // Longitude with coordinate format toggle
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "space-y-1");
            builder.OpenElement(54, "span");
            builder.AddAttribute(55, "class", "am-dialog-label");
            builder.AddContent(56, localizer["Longitude"].Value);
            builder.CloseElement();
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "flex items-center gap-2");
            builder.OpenComponent<InputText>(59);
            builder.AddComponentParameter(60, "class", "am-native-control");
            builder.AddComponentParameter(61, "Value", Observatory.LongitudeDisplay);
            // Same flow as latitude: store the text, then try to update the numeric Longitude from
            // it.
            builder.AddComponentParameter(62, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
            {
                Observatory.LongitudeDisplay = value;
                await ParseLongitudeDisplayAsync();
            }));
            builder.AddComponentParameter(63, "ValueExpression", (Expression<Func<string>>)(() => Observatory.LongitudeDisplay));
            builder.CloseComponent();
            builder.OpenElement(64, "button");
            builder.AddAttribute(65, "type", "button");
            builder.AddAttribute(66, "class", "am-action-btn am-action-btn--icon self-center");
            // Switches the shared coordinate format and rewrites both coordinate text fields in
            // the new format.
            builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleCoordinateFormat));
            builder.AddAttribute(68, "aria-label", "Toggle coordinate format");
            builder.AddAttribute(69, "title", "Toggle coordinate format");
            builder.AddMarkupContent(70, "<svg viewBox=\"0 0 24 24\" aria-hidden=\"true\" class=\"h-4 w-4\"><path fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M21 12a9 9 0 1 1-2.64-6.36M21 4v6h-6\"></path></svg>");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<string>>(71);
            builder.AddComponentParameter(72, "For", (Expression<Func<string>>)(() => Observatory.LongitudeDisplay));
            builder.CloseComponent();
            builder.CloseElement();

            // Minimum altitude
            builder.OpenElement(73, "label");
            builder.AddAttribute(74, "class", "space-y-1");
            builder.OpenElement(75, "span");
            builder.AddAttribute(76, "class", "am-dialog-label");
            builder.AddContent(77, localizer["MinAltitude"].Value);
            builder.CloseElement();
            // A numeric input bound directly to MinAltitude. Text that cannot be parsed is not
            // written back to the model.
            builder.OpenComponent<InputNumber<double>>(78);
            builder.AddComponentParameter(79, "class", "am-native-control");
            builder.AddComponentParameter(80, "Value", Observatory.MinAltitude);
            builder.AddComponentParameter(81, "ValueChanged", EventCallback.Factory.Create<double>(this, value => Observatory.MinAltitude = value));
            builder.AddComponentParameter(82, "ValueExpression", (Expression<Func<double>>)(() => Observatory.MinAltitude));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<double>>(83);
            builder.AddComponentParameter(84, "For", (Expression<Func<double>>)(() => Observatory.MinAltitude));
            builder.CloseComponent();
            builder.CloseElement();

            // Sky brightness
            builder.OpenElement(85, "label");
            builder.AddAttribute(86, "class", "space-y-1");
            builder.AddMarkupContent(87, "<span class=\"am-dialog-label\">Sky Brightness (mag/arcsec2)</span>");
            // Nullable binding, so clearing the box stores null on SkyQualityMpsas, which also
            // re-enables the Bortle input.
            builder.OpenComponent<InputNumber<double?>>(88);
            builder.AddComponentParameter(89, "class", "am-native-control");
            builder.AddComponentParameter(90, "Value", Observatory.SkyQualityMpsas);
            builder.AddComponentParameter(91, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => Observatory.SkyQualityMpsas = value));
            builder.AddComponentParameter(92, "ValueExpression", (Expression<Func<double?>>)(() => Observatory.SkyQualityMpsas));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<double?>>(93);
            builder.AddComponentParameter(94, "For", (Expression<Func<double?>>)(() => Observatory.SkyQualityMpsas));
            builder.CloseComponent();
            builder.CloseElement();

            // Bortle scale, disabled while a sky brightness is set
            builder.OpenElement(95, "label");
            builder.AddAttribute(96, "class", "space-y-1");
            builder.AddMarkupContent(97, "<span class=\"am-dialog-label\">Bortle Scale</span>");
            builder.OpenComponent<InputNumber<int?>>(98);
            builder.AddComponentParameter(99, "class", "am-native-control");
            // Disabled whenever SkyQualityMpsas has a value. The stored BortleClass is left as it
            // is; only the input is locked.
            builder.AddComponentParameter(100, "disabled", !IsManualBortleInputEnabled);
            builder.AddComponentParameter(101, "Value", Observatory.BortleClass);
            builder.AddComponentParameter(102, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => Observatory.BortleClass = value));
            builder.AddComponentParameter(103, "ValueExpression", (Expression<Func<int?>>)(() => Observatory.BortleClass));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<int?>>(104);
            builder.AddComponentParameter(105, "For", (Expression<Func<int?>>)(() => Observatory.BortleClass));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Custom horizon section
            builder.OpenElement(106, "section");
            builder.AddAttribute(107, "class", "rounded-2xl border border-slate-200 p-4 dark:border-slate-800");
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "text-sm font-semibold text-slate-950 dark:text-white");
            builder.AddContent(110, localizer["CustomHorizon"].Value);
            builder.CloseElement();
            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "mt-3");
            builder.OpenComponent<Blazor.UI.RCL.Components.Library.Common.CustomHorizonInput>(113);
            // Empty label because the section heading above already names this input.
            builder.AddComponentParameter(114, "Label", "");
            // The horizon points list is replaced wholesale with whatever the child reports.
            builder.AddComponentParameter(115, "Value", Observatory.CustomHorizonPoints);
            builder.AddComponentParameter(116, "ValueChanged", EventCallback.Factory.Create<List<AltAzCoordDto>>(this, value => Observatory.CustomHorizonPoints = value));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<List<AltAzCoordDto>>>(117);
            builder.AddComponentParameter(118, "For", (Expression<Func<List<AltAzCoordDto>>>)(() => Observatory.CustomHorizonPoints));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Assigned equipment section
            builder.OpenElement(119, "section");
            builder.AddAttribute(120, "class", "rounded-2xl border border-slate-200 p-4 dark:border-slate-800");
            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "text-sm font-semibold text-slate-950 dark:text-white");
            builder.AddContent(123, localizer["AssignedWithParam", localizer["Euipments"]].Value);
            builder.CloseElement();
            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "mt-3");
            builder.OpenComponent<EquipmentSelector>(126);
            // Equipment assignment is delegated to EquipmentSelector, which returns the whole list
            // on each change.
            builder.AddComponentParameter(127, "AssignedEquipment", Observatory.AssignedEquipment);
            builder.AddComponentParameter(128, "AssignedEquipmentChanged", EventCallback.Factory.Create<List<EquipmentDto>>(this, value => Observatory.AssignedEquipment = value));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<List<EquipmentDto>>>(129);
            builder.AddComponentParameter(130, "For", (Expression<Func<List<EquipmentDto>>>)(() => Observatory.AssignedEquipment));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Placed inside the EditForm so that the FluentValidationValidator attaches to the
            // cascaded EditContext. Validate() on _editContext then runs _validator's rules.
            builder.OpenComponent<Syncfusion.Blazor.DataForm.FormValidator>(131);
            builder.AddComponentParameter(132, "ChildContent", (RenderFragment)(validatorBuilder =>
            {
                validatorBuilder.OpenComponent<FluentValidationValidator>(0);
                validatorBuilder.AddComponentParameter(1, "Validator", _validator);
                validatorBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the field settings and item template of the timezone combo box
        /// </summary>
        private void RenderTimezoneComboBoxContent(RenderTreeBuilder builder)
        {
            // Maps the combo's value to TimeZoneInfo.Id and its shown text to DisplayName;
            // SelectedTimezoneId depends on the value being the Id.
            builder.OpenComponent<ComboBoxFieldSettings>(0);
            builder.AddComponentParameter(1, "Value", "Id");
            builder.AddComponentParameter(2, "Text", "DisplayName");
            builder.CloseComponent();
            builder.OpenComponent<ComboBoxTemplates<TimeZoneInfo>>(3);
            // Each list item is drawn by RenderTimezoneItem for its TimeZoneInfo.
            builder.AddComponentParameter(4, "ItemTemplate", (RenderFragment<TimeZoneInfo>)(timeZone => itemBuilder => RenderTimezoneItem(itemBuilder, timeZone)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders a single timezone entry with IANA ID, UTC offset and display name
        /// </summary>
        private void RenderTimezoneItem(RenderTreeBuilder builder, TimeZoneInfo timeZone)
        {
            // Shows the IANA name as the main label, the base offset beside it and the display
            // name below it.
            var ianaId = TimeZoneService.GetIanaId(timeZone);
            var offset = timeZone.BaseUtcOffset;
            // The sign is taken from the hour part, and the magnitudes are printed separately. For
            // example, an offset of -5 hours 30 minutes has Hours -5 and Minutes -30, which gives
            // "-" then "05:30".
            var sign = offset.Hours >= 0 ? "+" : "-";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex justify-between items-center w-full");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "font-medium");
            builder.AddContent(4, ianaId);
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "text-sm text-gray-500 ml-2");
            builder.AddContent(7, "UTC");
            // Written right after the "UTC" text, so the item reads, for example, "UTC+05:30".
            // Only the base offset is shown; daylight saving shifts are not applied.
            builder.AddContent(8, $"{sign}{Math.Abs(offset.Hours):D2}:{Math.Abs(offset.Minutes):D2}");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "text-xs text-gray-400 truncate");
            // Secondary line with the zone's display name, truncated by CSS if too long.
            builder.AddContent(11, timeZone?.DisplayName);
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the dialog footer with cancel and save buttons
        /// </summary>
        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex items-center justify-end gap-2");
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "am-btn-secondary rounded-xl px-4 py-2 text-sm font-medium");
            // Cancel only hides the dialog. Values already typed into the form have been written
            // into Observatory and are not rolled back.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Close));
            builder.AddContent(6, "Cancel");
            builder.CloseElement();
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium");
            // Validates through the shared EditContext before saving, because this button is
            // outside the EditForm and cannot submit it.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SubmitObservatoryAsync));
            builder.AddContent(11, "Save Observatory");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows the edit observatory dialog
        /// </summary>
        public async Task Show()
        {
            // Render first so the dialog, and the combo inside it, can exist before the timezone
            // initialization looks for the combo reference.
            IsVisible = true;
            StateHasChanged();
            
            // Initialize timezone selection after dialog is shown
            await InitializeTimezoneSelection();
        }

        /// <summary>
        /// Handles converting latitude display input to decimal degrees
        /// </summary>
        private Task ParseLatitudeDisplayAsync()
        {
            // Passes null when Observatory is null. Only a successful parse overwrites Latitude,
            // so invalid text never clears the stored value.
            if (Shared.Services.Helper.CoordinateHelper.TryParseCoordinate(Observatory?.LatitudeDisplay, out double lat, isLatitude: true))
            {
                Observatory!.Latitude = lat;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles converting longitude display input to decimal degrees
        /// </summary>
        private Task ParseLongitudeDisplayAsync()
        {
            // Longitude counterpart: isLatitude false selects the longitude rules, and only a
            // successful parse writes Longitude.
            if (Shared.Services.Helper.CoordinateHelper.TryParseCoordinate(Observatory?.LongitudeDisplay, out double lon, isLatitude: false))
            {
                Observatory!.Longitude = lon;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Closes the dialog
        /// </summary>
        private async Task Close()
        {
            // Hides the dialog only. The Observatory object keeps any edits, and no callback is
            // raised.
            IsVisible = false;
            StateHasChanged();
        }

        /// <summary>
        /// Runs on every parameter update from the parent. The coordinate text is rebuilt from the
        /// numeric values each time, so unparsed text in the coordinate boxes is replaced by the
        /// last valid value.
        /// </summary>
        protected override void OnParametersSet()
        {
            // Done first so the EditForm always has a context for the current instance before
            // rendering.
            EnsureEditContext();

            coordinateFormat = _sessionData.ObservatoryCoordinateFormat;
            
            // Normalize timezone ID for cross-platform compatibility
            if (Observatory != null && !string.IsNullOrEmpty(Observatory.Timezone))
            {
                // Stored identifiers are normalized as soon as the data arrives, so the combo
                // lookup in SelectedTimezoneId compares against the normalized form.
                var normalizedTimezone = TimeZoneService.NormalizeTimeZoneId(Observatory.Timezone);
                if (normalizedTimezone != Observatory.Timezone)
                {
                    Console.WriteLine($"Normalized timezone ID from '{Observatory.Timezone}' to '{normalizedTimezone}' for cross-platform compatibility");
                    Observatory.Timezone = normalizedTimezone;
                }
            }
            
            base.OnParametersSet();
            // Runs after normalization so that the display strings follow the current session
            // format and the current numeric values.
            UpdateCoordinateDisplay();
        }

        /// <summary>
        /// Creates a new EditContext only for a new non-null instance. A null Observatory keeps the
        /// previous context, and the same reference keeps its existing validation state.
        /// </summary>
        private void EnsureEditContext()
        {
            if (Observatory == null || ReferenceEquals(_editContextModel, Observatory))
            {
                return;
            }

            _editContextModel = Observatory;
            _editContext = new EditContext(Observatory);
        }

        /// <summary>
        /// Handles saving the observatory changes
        /// </summary>
        private async Task SaveObservatory()
        {
            // Convert display values one final time before saving to ensure consistency
            if (Shared.Services.Helper.CoordinateHelper.TryParseCoordinate(Observatory.LatitudeDisplay, out double lat, isLatitude: true))
            {
                // Re-parses both text fields so the saved numeric values match what is shown. An
                // unparseable field keeps its previous number and does not block the save.
                Observatory.Latitude = lat;
            }

            if (Shared.Services.Helper.CoordinateHelper.TryParseCoordinate(Observatory.LongitudeDisplay, out double lon, isLatitude: false))
            {
                Observatory.Longitude = lon;
            }

            // Ensure timezone is stored as IANA ID for cross-platform compatibility
            if (!string.IsNullOrEmpty(Observatory.Timezone))
            {
                // Stored in normalized IANA form. The two callbacks then run one after the other
                // with the same instance, and the dialog closes only after both have finished.
                Observatory.Timezone = TimeZoneService.NormalizeTimeZoneId(Observatory.Timezone);
            }

            // First notify parent that data is saved
            await OnSave.InvokeAsync(Observatory);

            // Then explicitly notify parent that observatory is updated
            await OnObservatoryUpdated.InvokeAsync(Observatory);

            // Finally close the dialog
            await Close();
        }

        /// <summary>
        /// Handler for the footer Save button. A missing context or any validation error leaves the
        /// dialog open, with messages shown by the ValidationMessage components.
        /// </summary>
        private async Task SubmitObservatoryAsync()
        {
            if (_editContext?.Validate() == true)
            {
                await SaveObservatory();
            }
        }

        /// <summary>
        /// Toggles between DEG and DMS coordinate formats
        /// </summary>
        private void ToggleCoordinateFormat()
        {
            // Without an observatory there is nothing to convert, so the format is left unchanged
            // as well.
            if (Observatory == null) return;

            // STEP 1: Commit any unsaved latitude/longitude text from both formats
            if (Shared.Services.Helper.CoordinateHelper.TryParseCoordinate(Observatory.LatitudeDisplay, out double lat, isLatitude: true))
            {
                // Both fields are parsed before the format changes, so the regenerated text
                // reflects the latest valid input typed in the old format.
                Observatory.Latitude = lat;
            }
            if (Shared.Services.Helper.CoordinateHelper.TryParseCoordinate(Observatory.LongitudeDisplay, out double lon, isLatitude: false))
            {
                Observatory.Longitude = lon;
            }

            // Toggle between DEG and DMS
            var newFormat = _sessionData.ObservatoryCoordinateFormat == "DMS" ? "DEG" : "DMS";
            // Any value other than "DMS", including "DEG" or null, switches to "DMS". Writing it
            // to the session makes the choice carry over to later dialogs.
            _sessionData.ObservatoryCoordinateFormat = newFormat;
            coordinateFormat = newFormat;
            
            // STEP 2: Recalculate Display strings cleanly from unified Observatory variables
            UpdateCoordinateDisplay();
            // Forces the rewritten display strings onto the inputs right away.
            StateHasChanged();
        }

        /// <summary>
        /// Updates the display string based on the current coordinate format
        /// </summary>
        private void UpdateCoordinateDisplay()
        {
            if (Observatory == null) return;

            // Only "DMS" selects degree-minute-second text; every other value renders signed
            // decimal degrees.
            if (_sessionData.ObservatoryCoordinateFormat == "DMS")
            {
                Observatory.LatitudeDisplay = Shared.Services.Helper.CoordinateHelper.ToDmsString(Observatory.Latitude, isLatitude: true);
                Observatory.LongitudeDisplay = Shared.Services.Helper.CoordinateHelper.ToDmsString(Observatory.Longitude, isLatitude: false);
            }
            else
            {
                // The format has a positive and a negative section with fixed widths. For example,
                // 51.5 becomes "+51.500000", and -0.1275 as a longitude becomes "-000.127500".
                // Zero uses the positive section.
                Observatory.LatitudeDisplay = Observatory.Latitude.ToString("+00.000000;-00.000000");
                Observatory.LongitudeDisplay = Observatory.Longitude.ToString("+000.000000;-000.000000");
            }
        }

        // Timezone ComboBox event handler
        private async Task OnTimezoneComboBoxCreated()
        {
            // Lets the combo's own creation trigger the initialization once its reference has been
            // captured.
            await InitializeTimezoneSelection();
        }

        /// <summary>
        /// Does nothing until both the combo and the observatory exist. Show and the combo's
        /// Created event can each call it, so it may run more than once per opening.
        /// </summary>
        private async Task InitializeTimezoneSelection()
        {
            if (timezoneComboBox != null && Observatory != null)
            {
                try
                {
                    // First, ensure the observatory timezone is normalized to IANA format
                    if (!string.IsNullOrEmpty(Observatory.Timezone))
                    {
                        // Normalizes again in case Timezone was set since OnParametersSet, so the
                        // getter's comparison matches a list entry.
                        var normalizedTimezone = TimeZoneService.NormalizeTimeZoneId(Observatory.Timezone);
                        if (normalizedTimezone != Observatory.Timezone)
                        {
                            Console.WriteLine($"Normalized timezone from '{Observatory.Timezone}' to '{normalizedTimezone}'");
                            Observatory.Timezone = normalizedTimezone;
                        }
                    }
                    
                    // Mobile/WASM specific initialization delay
                    if (IsMobilePlatform)
                    {
                        // On mobile platforms, waits briefly and reloads the combo's data before
                        // the shared delay below.
                        await Task.Delay(100); // Longer delay for mobile/WASM
                        // Force a data refresh for mobile platforms
                        await timezoneComboBox.RefreshDataAsync();
                    }
                    
                    // Additional delay to ensure DataSource is fully processed
                    await Task.Delay(50);
                    // Renders again after the delay so the combo picks up SelectedTimezoneId's
                    // current value.
                    StateHasChanged();
                }
                catch (Exception ex)
                {
                    // Any failure in the steps above replaces Observatory.Timezone with the local
                    // system zone's IANA identifier. A failure there is ignored, leaving the user
                    // to pick a zone manually.
                    Console.WriteLine($"Error initializing timezone selection: {ex.Message}");
                    // Last resort fallback
                    try 
                    {
                        // Use system local timezone's IANA ID as fallback
                        Observatory.Timezone = TimeZoneService.GetIanaId(TimeZoneInfo.Local);
                        StateHasChanged();
                    }
                    catch 
                    {
                        // Final fallback - do nothing, let user select manually
                    }
                }
            }
        }
        /// <summary>
        /// True when there is no observatory or no sky brightness value; this drives the Bortle
        /// input's disabled state.
        /// </summary>
        private bool IsManualBortleInputEnabled =>
            Observatory is null || Observatory.SkyQualityMpsas is null;

        // Mobile platform detection
        private bool IsMobilePlatform { get; set; } = false;

        /// <summary>
        /// Adapter between the combo's TimeZoneInfo.Id values and the IANA string stored on
        /// Observatory. The getter returns the first list entry whose IANA id or raw Id equals the
        /// stored value, or an empty string when nothing matches, the list is absent or Timezone is
        /// null.
        /// </summary>
        private string SelectedTimezoneId
        {
            get => Observatory?.Timezone != null 
                ? _sessionData.AvailableTimeZones?.FirstOrDefault(tz => 
                    TimeZoneService.GetIanaId(tz) == Observatory.Timezone || tz.Id == Observatory.Timezone)?.Id ?? string.Empty
                : string.Empty;
            set
            {
                // An empty value, from clearing the combo, leaves Observatory.Timezone unchanged.
                if (Observatory != null && !string.IsNullOrEmpty(value))
                {
                    // The value is a combo item Id, so it is matched on Id. An Id not in the list
                    // changes nothing, and a match is stored in its IANA form.
                    var selectedTimezone = _sessionData.AvailableTimeZones?.FirstOrDefault(tz => tz.Id == value);
                    if (selectedTimezone != null)
                    {
                        Observatory.Timezone = TimeZoneService.GetIanaId(selectedTimezone);
                    }
                }
            }
        }

        /// <summary>
        /// Runs once, before OnParametersSet. Until the detection completes, IsMobilePlatform stays
        /// false.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Detect mobile platform
            IsMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
        }

        // Timezone ComboBox change handler
        private async Task OnTimezoneChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, TimeZoneInfo> args)
        {
            // The SelectedTimezoneId setter will handle updating the Observatory.Timezone
            if (args.ItemData != null)
            {
                // Only logs the selection. The model is updated through the combo's ValueChanged
                // binding into SelectedTimezoneId.
                System.Console.WriteLine($"Timezone changed to: {args.ItemData.Id} -> IANA: {TimeZoneService.GetIanaId(args.ItemData)}");
            }
        }
      
        /// <summary>
        /// Resolves the localized labels, titles and placeholders used throughout the render
        /// methods.
        /// </summary>
        [Inject]
        private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = null!;

    }
}
