/*
 * A modal dialog that creates a client license with its configuration, or edits an existing
 * license's configuration, built by hand in BuildRenderTree instead of markup. A caller opens it
 * through ShowCreateAsync or ShowEditAsync. Each one loads the lookup lists, seeds the private
 * _edit* fields that every input binds to, and then shows the dialog. The render methods read
 * those fields and write them back through ValueChanged callbacks; picking an observatory clears
 * the equipment choice and rebuilds the equipment list. SaveAsync checks the name, observatory and
 * equipment, writes the license, configuration and notification recipients in that order, hides
 * the dialog and raises Saved with the license id.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Client;
using Blazor.Services.Api.Client.Interfaces;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.View.Logic.Interfaces;
using Blazor.Services.View.Logic;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using Blazor.Services.View.Events.Interfaces;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.DropDowns;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Settings;
using EditContext = Microsoft.AspNetCore.Components.Forms.EditContext;
using Shared.Model.Common;

namespace Blazor.UI.RCL.Components.Pages.Client
{
	/// <summary>
	/// Sequence numbers in every render method are fixed literals that restart at zero inside each
	/// region, so the renderer can match elements by position between renders; a new element needs
	/// a number not already used in the same method or region.
	/// </summary>
	public class EditClientConfigurationDialog:ApplicationComponentBase
	{
		/// <summary>
		/// Shared by the imaging software list and every dropdown drawn through RenderGuidDropDown,
		/// so all selects in the dialog look the same.
		/// </summary>
		private const string SelectCssClass = "am-select-control am-select-control--compact am-select-control--dialog";

		[Inject]
		private INotificationEventService NotificationService{ get; set; } = null!;

		[Inject]
		private SessionData SessionData { get; set; } = null!;

		[Inject]
		private IErrorHandlerService ErrorHandler { get; set; } = null!;

		[Inject]
		private IRuntimeStopSafetyPolicyApiService RuntimeStopSafetyPolicyApi { get; set; } = null!;

		[Inject]
		private IImageGradingCriteriaSetApiService ImageGradingCriteriaSetApi { get; set; } = null!;

		[Inject]
		private INightReportApiService NightReportApi { get; set; } = null!;

		/// <summary>
		/// Passed straight to the SfDialog Target parameter, which sets the container element the
		/// modal is shown in.
		/// </summary>
		[Parameter]
		public string TargetSelector { get; set; } = null!;

		/// <summary>
		/// Raised only after a save succeeds and the dialog has been hidden, carrying the id of the
		/// license that was created or edited.
		/// </summary>
		[Parameter]
		public EventCallback<Guid> Saved { get; set; }


		[Inject]
		private IClientConfigurationApiService ClientConfigApi{ get; set; }=null!;

		[Inject]
		private IClientLicenseApiService ClientLicenseApi { get; set; } = null!;

		[Inject]
		private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = null!;

		/// <summary>
		/// Set by the reference capture in BuildRenderTree, so it stays null until the first
		/// render; ShowCreateAsync, ShowEditAsync and HideAsync check it for that reason.
		/// </summary>
		private SfDialog _dialog = null!;
		/// <summary>
		/// In edit mode this holds the loaded configuration, and its Id decides in SaveAsync
		/// whether the configuration is updated or created (Guid.Empty means create).
		/// </summary>
		private ClientConfigurationDto _editConfiguration = new ClientConfigurationDto();
		private string _editClientName = string.Empty;
		/// <summary>
		/// Chooses the header title, the footer button label, whether the license key panel appears
		/// and which branch SaveAsync takes.
		/// </summary>
		private bool _isNewClient;
		private ClientLicenseDto? _editingLicense;

		// Dropdown data and binding values
		private Guid? _editObservatoryId;
		private Guid? _editEquipmentId;
		/// <summary>
		/// These initial values match the defaults that ShowCreateAsync and the no-configuration
		/// path of ShowEditAsync set again before each show.
		/// </summary>
		private string _editImagingSoftware = "NINA";
		private bool _editAutoImageGradingEnabled;
		private Guid? _editImageGradingCriteriaSetId;
		private Guid? _editRuntimeStopSafetyPolicyId;
		private string? _editNightReportEmailRecipients;
		private bool _editEnableCloudCaptureUploads = true;
		private bool _editDeferCloudOriginalUploadsUntilAfterAstronomicalDawn;
		/// <summary>
		/// 90 is the fallback offset whenever a loaded configuration has no positive value.
		/// </summary>
		private int _editDeferredCloudUploadOffsetMinutes = 90;
		private List<ObservatoryDto> _observatories = new();
		private List<EquipmentDto> _equipment = new();
		/// <summary>
		/// The equipment dropdown's data source, rebuilt by FilterEquipmentByObservatory from the
		/// selected observatory's AssignedEquipment rather than from _equipment.
		/// </summary>
		private List<EquipmentDto> _filteredEquipment = new();
		private List<ImageGradingCriteriaSetDto> _gradingCriteriaSets = new();
		private List<RuntimeStopSafetyPolicyDto> _runtimeStopSafetyPolicies = new();
		private readonly List<string> _imagingSoftwareOptions = new() { "NINA" };

		/// <summary>
		/// The dialog starts hidden (Visible false) and appears only through ShowAsync; the
		/// built-in close icon is off because the header draws its own Close button.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<SfDialog>(0);
			builder.AddComponentParameter(1, "Width", "600px");
			builder.AddComponentParameter(2, "Target", TargetSelector);
			builder.AddComponentParameter(3, "IsModal", true);
			builder.AddComponentParameter(4, "ShowCloseIcon", false);
			builder.AddComponentParameter(5, "Visible", false);
			builder.AddComponentParameter(6, "CssClass", "am-dialog am-settings-dialog");
			// The whole body is passed as ChildContent so the header, content and footer fragments
			// re-render with the component's state.
			builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderDialogTemplates);
			builder.AddComponentReferenceCapture(8, component => _dialog = (SfDialog)component);
			builder.CloseComponent();
		}

		/// <summary>
		/// Hands the three fragments to Syncfusion's DialogTemplates, which places them in the
		/// dialog's header, body and footer slots.
		/// </summary>
		private void RenderDialogTemplates(RenderTreeBuilder builder)
		{
			builder.OpenComponent<DialogTemplates>(0);
			builder.AddAttribute(1, "Header", (RenderFragment)RenderHeader);
			builder.AddAttribute(2, "Content", (RenderFragment)RenderContent);
			builder.AddAttribute(3, "FooterTemplate", (RenderFragment)RenderFooter);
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
			// In create mode the title is a single localized string; in edit mode it joins two
			// localized strings with a space.
			builder.AddContent(6, _isNewClient
				? localizer["AddNewClient"].Value
				: localizer["Edit"].Value + " " + localizer["ClientConfiguration"].Value);
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(7, "button");
			builder.AddAttribute(8, "type", "button");
			builder.AddAttribute(9, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
			// Closing does not reset any fields; the next ShowCreateAsync or ShowEditAsync seeds
			// them again.
			builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideAsync));
			builder.AddContent(11, "Close");
			builder.CloseElement();

			builder.CloseElement();
		}

		private void RenderContent(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "p-1 x-dialog-form am-dialog-form");

			// Each section sits in its own region so its internal sequence numbers can start at 0
			// without colliding with this method's numbers.
			builder.OpenRegion(2);
			RenderGeneralSection(builder);
			builder.CloseRegion();

			builder.OpenRegion(3);
			RenderPolicySection(builder);
			builder.CloseRegion();

			// The license key panel needs both edit mode and a license, because in create mode no
			// key exists yet.
			if (!_isNewClient && _editingLicense != null)
			{
				builder.OpenElement(4, "div");
				builder.AddAttribute(5, "class", "mt-3 p-2 bg-gray-100 dark:bg-gray-800 rounded text-sm");
				builder.OpenElement(6, "strong");
				builder.AddContent(7, localizer["LicenseKey"].Value);
				builder.AddContent(8, ":");
				builder.CloseElement();
				builder.AddContent(9, " ");
				builder.OpenElement(10, "code");
				builder.AddContent(11, _editingLicense.LicenseKey);
				builder.CloseElement();
				builder.CloseElement();
			}

			builder.CloseElement();
		}

		private void RenderGeneralSection(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "x-form-section");

			// Client name
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "form-row");
			RenderRequiredLabel(builder, 4, localizer["ClientName"]);
			builder.OpenComponent<Syncfusion.Blazor.Inputs.SfTextBox>(5);
			builder.AddComponentParameter(6, "Placeholder", localizer["ClientName"].Value);
			builder.AddComponentParameter(7, "Value", _editClientName);
			// ValueChanged plus ValueExpression is the hand-written form of @bind-Value: the
			// callback stores the typed text, and the expression identifies the bound field to the
			// component.
			builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _editClientName = value; }));
			builder.AddComponentParameter(9, "ValueExpression", (Expression<Func<string>>)(() => _editClientName));
			builder.CloseComponent();
			builder.CloseElement();

			// Observatory and equipment
			builder.OpenElement(10, "div");
			builder.AddAttribute(11, "class", "form-row-inline");

			builder.OpenElement(12, "div");
			builder.AddAttribute(13, "class", "form-field");
			RenderRequiredLabel(builder, 14, localizer["Observatory"]);
			// The null enabled argument leaves the dropdown's Enabled parameter unset.
			// OnObservatoryChanged is attached as the ValueChange handler so the equipment list
			// follows the chosen observatory.
			RenderGuidDropDown(builder, 15, _observatories, localizer["SelectObservatory"], "Name", null,
				_editObservatoryId, value => { _editObservatoryId = value; }, () => _editObservatoryId, OnObservatoryChanged);
			builder.CloseElement();

			builder.OpenElement(16, "div");
			builder.AddAttribute(17, "class", "form-field");
			RenderRequiredLabel(builder, 18, localizer["Equipment"]);
			// Equipment stays disabled until an observatory is selected, and its items come from
			// the filtered list rather than from all equipment.
			RenderGuidDropDown(builder, 19, _filteredEquipment, localizer["SelectEquipment"], "NameOfEquipment", _editObservatoryId.HasValue,
				_editEquipmentId, value => { _editEquipmentId = value; }, () => _editEquipmentId);
			builder.CloseElement();

			builder.CloseElement();

			// Imaging software
			builder.OpenElement(20, "div");
			builder.AddAttribute(21, "class", "form-row");
			RenderRequiredLabel(builder, 22, localizer["ImagingSoftware"]);
			builder.OpenComponent<SfDropDownList<string, string>>(23);
			builder.AddComponentParameter(24, "DataSource", _imagingSoftwareOptions);
			builder.AddComponentParameter(25, "CssClass", SelectCssClass);
			builder.AddComponentParameter(26, "Placeholder", localizer["ImagingSoftware"].Value);
			builder.AddComponentParameter(27, "Value", _editImagingSoftware);
			builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _editImagingSoftware = value; }));
			builder.AddComponentParameter(29, "ValueExpression", (Expression<Func<string>>)(() => _editImagingSoftware));
			builder.CloseComponent();
			builder.CloseElement();

			// Options
			builder.OpenElement(30, "div");
			builder.AddAttribute(31, "class", "form-row");
			// Checkbox changes re-render the component, and the next render uses the new values in
			// the grading criteria dropdown and the offset input.
			RenderCheckBox(builder, 32, "Auto image grading", _editAutoImageGradingEnabled,
				value => { _editAutoImageGradingEnabled = value; }, () => _editAutoImageGradingEnabled);
			builder.CloseElement();

			builder.OpenElement(33, "div");
			builder.AddAttribute(34, "class", "form-row");
			RenderCheckBox(builder, 35, "Enable full-quality cloud capture uploads for this client", _editEnableCloudCaptureUploads,
				value => { _editEnableCloudCaptureUploads = value; }, () => _editEnableCloudCaptureUploads);
			builder.CloseElement();

			builder.OpenElement(36, "div");
			builder.AddAttribute(37, "class", "form-row");
			RenderCheckBox(builder, 38, "Defer full-quality cloud uploads until after astronomical dawn", _editDeferCloudOriginalUploadsUntilAfterAstronomicalDawn,
				value => { _editDeferCloudOriginalUploadsUntilAfterAstronomicalDawn = value; }, () => _editDeferCloudOriginalUploadsUntilAfterAstronomicalDawn);
			builder.CloseElement();

			// Deferred upload offset
			builder.OpenElement(39, "div");
			builder.AddAttribute(40, "class", "form-row");
			builder.AddMarkupContent(41, "<label class=\"am-dialog-label\">Deferred cloud upload offset (minutes)</label>");
			// The min attribute only limits the browser input; SaveAsync also clamps the offset
			// with Math.Max(0, ...) before sending it.
			builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputNumber<int>>(42);
			builder.AddAttribute(43, "class", "am-native-control w-full");
			builder.AddAttribute(44, "min", "0");
			// The offset is disabled while deferral is unchecked, but its value is still saved
			// with the configuration.
			builder.AddAttribute(45, "disabled", !_editDeferCloudOriginalUploadsUntilAfterAstronomicalDawn);
			builder.AddComponentParameter(46, "Value", _editDeferredCloudUploadOffsetMinutes);
			builder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { _editDeferredCloudUploadOffsetMinutes = value; }));
			builder.AddComponentParameter(48, "ValueExpression", (Expression<Func<int>>)(() => _editDeferredCloudUploadOffsetMinutes));
			builder.CloseComponent();
			builder.AddMarkupContent(49, "<div class=\"text-xs text-gray-500 mt-1\">Example: <code>90</code> means uploads start 1h 30m after astronomical dawn at the observatory.</div>");
			builder.CloseElement();

			builder.CloseElement();
		}

		private void RenderPolicySection(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "x-form-section");

			// Image grading criteria set
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "form-row");
			builder.AddMarkupContent(4, "<label class=\"am-dialog-label\">Image grading criteria set</label>");
			// The criteria set can be chosen only while auto image grading is checked. SaveAsync
			// sends a null set id whenever grading is off, even if a set is still selected here.
			RenderGuidDropDown(builder, 5, _gradingCriteriaSets, "Select criteria set", "Name", _editAutoImageGradingEnabled,
				_editImageGradingCriteriaSetId, value => { _editImageGradingCriteriaSetId = value; }, () => _editImageGradingCriteriaSetId);
			builder.CloseElement();

			// Runtime stop / safety policy
			builder.OpenElement(6, "div");
			builder.AddAttribute(7, "class", "form-row");
			builder.AddMarkupContent(8, "<label class=\"am-dialog-label\">Runtime stop / safety policy</label>");
			// The safety policy dropdown passes null for enabled, so it is never disabled by this
			// code.
			RenderGuidDropDown(builder, 9, _runtimeStopSafetyPolicies, "Select safety policy", "Name", null,
				_editRuntimeStopSafetyPolicyId, value => { _editRuntimeStopSafetyPolicyId = value; }, () => _editRuntimeStopSafetyPolicyId);
			builder.CloseElement();

			// Notification email recipients
			builder.OpenElement(10, "div");
			builder.AddAttribute(11, "class", "form-row");
			builder.AddMarkupContent(12, "<label class=\"am-dialog-label\">Notification email recipients</label>");
			builder.OpenComponent<Syncfusion.Blazor.Inputs.SfTextBox>(13);
			builder.AddComponentParameter(14, "Placeholder", "name@example.com, second@example.com");
			builder.AddComponentParameter(15, "Value", _editNightReportEmailRecipients);
			builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _editNightReportEmailRecipients = value; }));
			// The expression is typed Func<string?> because an empty recipient list is held as
			// null, not as an empty string.
			builder.AddComponentParameter(17, "ValueExpression", (Expression<Func<string?>>)(() => _editNightReportEmailRecipients));
			builder.CloseComponent();
			builder.AddMarkupContent(18, "<div class=\"text-xs text-gray-500 mt-1\">Used for both night report emails and runtime safety emails for this client.</div>");
			builder.CloseElement();

			builder.CloseElement();
		}

		private void RenderFooter(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "flex justify-end gap-2");

			builder.OpenElement(2, "button");
			builder.AddAttribute(3, "type", "button");
			builder.AddAttribute(4, "class", "am-btn-secondary rounded-xl px-4 py-2 text-sm font-medium");
			builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideAsync));
			builder.AddContent(6, localizer["Cancel"].Value);
			builder.CloseElement();

			builder.OpenElement(7, "button");
			builder.AddAttribute(8, "type", "button");
			builder.AddAttribute(9, "class", "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium");
			// SaveAsync can return early on failed checks, leaving the dialog open with the user's
			// edits.
			builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
			builder.AddContent(11, _isNewClient ? localizer["Create"].Value : localizer["Save"].Value);
			builder.CloseElement();

			builder.CloseElement();
		}

		/// <summary>
		/// Wraps the label in a region at the caller's sequence number, so the fixed inner numbers
		/// 0 to 3 can be reused from any place it is called.
		/// </summary>
		private static void RenderRequiredLabel(RenderTreeBuilder builder, int sequence, string text)
		{
			builder.OpenRegion(sequence);
			builder.OpenElement(0, "label");
			builder.AddAttribute(1, "class", "am-dialog-label");
			builder.AddContent(2, text);
			builder.AddContent(3, " *");
			builder.CloseElement();
			builder.CloseRegion();
		}

		/// <summary>
		/// Same region pattern as RenderRequiredLabel; valueChanged becomes the CheckedChanged
		/// callback, giving two-way binding of one bool field.
		/// </summary>
		private void RenderCheckBox(RenderTreeBuilder builder, int sequence, string label, bool value,
			Action<bool> valueChanged, Expression<Func<bool>> valueExpression)
		{
			builder.OpenRegion(sequence);
			builder.OpenComponent<Syncfusion.Blazor.Buttons.SfCheckBox<bool>>(0);
			builder.AddComponentParameter(1, "Label", label);
			builder.AddComponentParameter(2, "Checked", value);
			builder.AddComponentParameter(3, "CheckedChanged", EventCallback.Factory.Create<bool>(this, valueChanged));
			builder.AddComponentParameter(4, "CheckedExpression", valueExpression);
			builder.CloseComponent();
			builder.CloseRegion();
		}

		/// <summary>
		/// Binds a nullable Guid to the Id property of each item (the field settings hard-code
		/// Value as "Id"), so any TItem passed in must expose Id; textField names the displayed
		/// property. A null enabled leaves Syncfusion's default, and valueChange, when given, adds
		/// a ValueChange event on top of ValueChanged.
		/// </summary>
		private void RenderGuidDropDown<TItem>(RenderTreeBuilder builder, int sequence, IEnumerable<TItem> dataSource,
			string placeholder, string textField, bool? enabled, Guid? value, Action<Guid?> valueChanged,
			Expression<Func<Guid?>> valueExpression,
			Action<Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, TItem>>? valueChange = null)
		{
			builder.OpenRegion(sequence);
			builder.OpenComponent<SfDropDownList<Guid?, TItem>>(0);
			builder.AddComponentParameter(1, "DataSource", dataSource);
			builder.AddComponentParameter(2, "CssClass", SelectCssClass);
			builder.AddComponentParameter(3, "Placeholder", placeholder);
			// Skipping the parameter when enabled is null keeps the dropdown's own default instead
			// of forcing a value.
			if (enabled.HasValue)
			{
				builder.AddComponentParameter(4, "Enabled", enabled.Value);
			}
			builder.AddComponentParameter(5, "Value", value);
			builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, valueChanged));
			builder.AddComponentParameter(7, "ValueExpression", valueExpression);
			builder.AddAttribute(8, "ChildContent", (RenderFragment)(child =>
			{
				child.OpenComponent<DropDownListFieldSettings>(0);
				child.AddComponentParameter(1, "Value", "Id");
				child.AddComponentParameter(2, "Text", textField);
				child.CloseComponent();

				// The events component is added only when a handler is supplied, so the dropdowns
				// without one render field settings alone.
				if (valueChange != null)
				{
					child.OpenComponent<DropDownListEvents<Guid?, TItem>>(3);
					child.AddComponentParameter(4, "ValueChange",
						EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, TItem>>(this, valueChange));
					child.CloseComponent();
				}
			}));
			builder.CloseComponent();
			builder.CloseRegion();
		}

		/// <summary>
		/// Seeds the form for a new client. Order matters: the observatory is chosen first, then
		/// the equipment list is filtered, then the first filtered item is taken. For example, with
		/// observatories A and B where A has equipment X and Y, the form starts with A and X; with
		/// no observatories both stay null and SaveAsync refuses to save.
		/// </summary>
		public async Task ShowCreateAsync()
		{
			await EnsureLookupDataAsync();

			_isNewClient = true;
			_editingLicense = null;
			_editConfiguration = new ClientConfigurationDto();
			_editClientName = string.Empty;
			_editObservatoryId = _observatories.FirstOrDefault()?.Id;
			FilterEquipmentByObservatory();
			_editEquipmentId = _filteredEquipment.FirstOrDefault()?.Id;
			_editImagingSoftware = "NINA";
			_editAutoImageGradingEnabled = false;
			_editEnableCloudCaptureUploads = true;
			_editDeferCloudOriginalUploadsUntilAfterAstronomicalDawn = false;
			_editDeferredCloudUploadOffsetMinutes = 90;
			// Picks the set and the policy flagged IsDefault; if none is flagged, the selection
			// stays empty.
			_editImageGradingCriteriaSetId = _gradingCriteriaSets.FirstOrDefault(x => x.IsDefault)?.Id;
			_editRuntimeStopSafetyPolicyId = _runtimeStopSafetyPolicies.FirstOrDefault(x => x.IsDefault)?.Id;
			_editNightReportEmailRecipients = null; // null means "not specified"

			// Before the first render _dialog is null, so this call sets up the fields but shows
			// nothing.
			if (_dialog != null)
			{
				await _dialog.ShowAsync();
			}
		}

		/// <summary>
		/// Seeds the form from an existing license. The name and grading settings come from the
		/// license itself, while the other fields come from the license's stored configuration when
		/// one exists and from the license and defaults when it does not.
		/// </summary>
		public async Task ShowEditAsync(ClientLicenseDto license)
		{
			await EnsureLookupDataAsync();

			_isNewClient = false;
			_editingLicense = license;
			_editClientName = license.ClientName;
			_editAutoImageGradingEnabled = license.AutoImageGradingEnabled;
			_editImageGradingCriteriaSetId = license.ImageGradingCriteriaSetId;

			// Try to get existing configuration
			var configs = await ClientConfigApi.GetConfigurationByLicenseAsync(license.Id);
			if (configs != null)
			{
				_editConfiguration = configs;
				_editObservatoryId = configs.ObservatoryId;
				// Filtering runs after the observatory is set and before the equipment id, so the
				// equipment list matches the loaded observatory.
				FilterEquipmentByObservatory();
				_editEquipmentId = configs.EquipmentId;
				_editImagingSoftware = configs.ImagingSoftware ?? "NINA";
				_editRuntimeStopSafetyPolicyId = configs.RuntimeStopSafetyPolicyId;
				_editEnableCloudCaptureUploads = configs.EnableCloudCaptureUploads;
				_editDeferCloudOriginalUploadsUntilAfterAstronomicalDawn = configs.DeferCloudOriginalUploadsUntilAfterAstronomicalDawn;
				// A stored offset of 45 is kept as 45, while 0 or a negative value is shown as 90.
				_editDeferredCloudUploadOffsetMinutes = configs.DeferredCloudUploadOffsetMinutes > 0 ? configs.DeferredCloudUploadOffsetMinutes : 90;
			}
			else
			{
				// No config yet — use license defaults
				_editConfiguration = new ClientConfigurationDto { ClientLicenseId = license.Id };
				// The license's own observatory and equipment are preferred, falling back to the
				// first available item. SaveAsync creates rather than updates when this object's
				// Id is Guid.Empty.
				_editObservatoryId = license.ObservatoryId ?? _observatories.FirstOrDefault()?.Id;
				FilterEquipmentByObservatory();
				_editEquipmentId = license.EquipmentId ?? _filteredEquipment.FirstOrDefault()?.Id;
				_editImagingSoftware = license.ImagingSoftware ?? "NINA";
				_editRuntimeStopSafetyPolicyId = _runtimeStopSafetyPolicies.FirstOrDefault(x => x.IsDefault)?.Id;
				_editEnableCloudCaptureUploads = true;
				_editDeferCloudOriginalUploadsUntilAfterAstronomicalDawn = false;
				_editDeferredCloudUploadOffsetMinutes = 90;
			}

			// Recipients come from the night report settings rather than the configuration, so
			// they are loaded in a separate call on both paths.
			await LoadNotificationRecipientsAsync(license.Id);

			if (_dialog != null)
			{
				await _dialog.ShowAsync();
			}
		}

		/// <summary>
		/// Only hides the dialog; the edit fields keep their values until the next show reseeds
		/// them.
		/// </summary>
		public async Task HideAsync()
		{
			if (_dialog != null)
			{
				await _dialog.HideAsync();
			}
		}

		/// <summary>
		/// Runs on every show, so the lists reflect the current session and server data. A failure
		/// loading grading criteria sets propagates to the caller, while a failure loading safety
		/// policies is written to the console and leaves an empty list so the dialog can still
		/// open.
		/// </summary>
		private async Task EnsureLookupDataAsync()
		{
			_observatories = SessionData.Observatories ?? new List<ObservatoryDto>();
			_equipment = SessionData.Equipments ?? new List<EquipmentDto>();
			_gradingCriteriaSets = (await ImageGradingCriteriaSetApi.GetAllAsync(false)).ToList();
			try
			{
				_runtimeStopSafetyPolicies = (await RuntimeStopSafetyPolicyApi.GetAllAsync()).ToList();
			}
			catch (Exception ex)
			{
				_runtimeStopSafetyPolicies = new List<RuntimeStopSafetyPolicyDto>();
				Console.WriteLine($"[EditClientConfigurationDialog] Runtime safety policies unavailable: {ex.Message}");
			}
		}

		/// <summary>
		/// Clears the chosen equipment so an id from the previous observatory is not kept. The
		/// filter reads _editObservatoryId, so it relies on that field already holding the new
		/// selection when this handler runs.
		/// </summary>
		private void OnObservatoryChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, ObservatoryDto> args)
		{
			_editEquipmentId = null;
			FilterEquipmentByObservatory();
		}

		/// <summary>
		/// Produces an empty list when no observatory is selected, when the id matches no loaded
		/// observatory, or when that observatory has no assigned equipment.
		/// </summary>
		private void FilterEquipmentByObservatory()
		{
			if (_editObservatoryId.HasValue)
			{
				var observatory = _observatories.FirstOrDefault(o => o.Id == _editObservatoryId.Value);
				if (observatory?.AssignedEquipment is { } assignedEquipment
				    && assignedEquipment.Any())
				{
					_filteredEquipment = assignedEquipment.ToList();
				}
				else
				{
					_filteredEquipment = new List<EquipmentDto>();
				}
			}
			else
			{
				_filteredEquipment = new List<EquipmentDto>();
			}
		}

		/// <summary>
		/// When no settings exist for the license, recipients start as null, which the text box
		/// shows as empty.
		/// </summary>
		private async Task LoadNotificationRecipientsAsync(Guid clientLicenseId)
		{
			var settings = await NightReportApi.GetSettingsAsync(clientLicenseId);
			_editNightReportEmailRecipients = settings?.EmailRecipients;
		}

		private async Task SaveNotificationRecipientsAsync(Guid clientLicenseId)
		{
			var settings = await NightReportApi.GetSettingsAsync(clientLicenseId)
				// No settings row yet — seed with defaults and just update the email.
				?? new NightReportSettingsDto { ClientLicenseId = clientLicenseId };

			settings.ClientLicenseId = clientLicenseId;
			settings.EmailRecipients = string.IsNullOrWhiteSpace(_editNightReportEmailRecipients)
				? null
				: _editNightReportEmailRecipients.Trim();

			var updated = await NightReportApi.UpdateSettingsAsync(clientLicenseId, settings);
			if (updated == null)
			{
				throw new Exception("Failed to save notification email recipients.");
			}
		}

		/// <summary>
		/// Each failed check shows a toast for 5000 ms and returns with the dialog still open; no
		/// API call is made until all three pass.
		/// </summary>
		private async Task SaveAsync()
		{
			if (string.IsNullOrWhiteSpace(_editClientName))
			{
				NotificationService.ShowToast(
					EToastType.Error,
					localizer["ClientName"] + " " + localizer["Required"],
					localizer["Error"],
					5000);
				return;
			}

			// Guid.Empty is treated the same as no selection.
			if (!_editObservatoryId.HasValue || _editObservatoryId == Guid.Empty)
			{
				NotificationService.ShowToast(
					EToastType.Error,
					localizer["Observatory"] + " " + localizer["Required"],
					localizer["Error"],
					5000);
				return;
			}

			if (!_editEquipmentId.HasValue || _editEquipmentId == Guid.Empty)
			{
				NotificationService.ShowToast(
					EToastType.Error,
					localizer["Equipment"] + " " + localizer["Required"],
					localizer["Error"],
					5000);
				return;
			}

			try
			{
				Guid savedLicenseId;

				// The license is created first because the new configuration and the notification
				// settings both need its Id.
				if (_isNewClient)
				{
					// Create new client license
					var createDto = new Shared.Model.DTO.Client.CreateClientLicenseDto
					{
						ClientName = _editClientName,
						ObservatoryId = _editObservatoryId,
						EquipmentId = _editEquipmentId,
				ImagingSoftware = _editImagingSoftware,
					AutoImageGradingEnabled = _editAutoImageGradingEnabled,
					ImageGradingCriteriaSetId = _editAutoImageGradingEnabled ? _editImageGradingCriteriaSetId : null
					};

					// If a later step in this branch throws, the catch block reports the error,
					// and the license created here is not removed.
					var createdLicense = await ClientLicenseApi.CreateLicenseAsync(createDto);
					
					// Create configuration
					var config = new ClientConfigurationDto
					{
						ClientLicenseId = createdLicense.Id,
						ObservatoryId = _editObservatoryId ?? Guid.Empty,
						EquipmentId = _editEquipmentId ?? Guid.Empty,
						ImagingSoftware = _editImagingSoftware,
					RuntimeStopSafetyPolicyId = _editRuntimeStopSafetyPolicyId,
					EnableCloudCaptureUploads = _editEnableCloudCaptureUploads,
					DeferCloudOriginalUploadsUntilAfterAstronomicalDawn = _editDeferCloudOriginalUploadsUntilAfterAstronomicalDawn,
					DeferredCloudUploadOffsetMinutes = Math.Max(0, _editDeferredCloudUploadOffsetMinutes)
					};
					// Notification recipients are saved only after the configuration call returns;
					// a failure in either skips the success toast, the hide and Saved.
					await ClientConfigApi.CreateConfigurationAsync(config);
					await SaveNotificationRecipientsAsync(createdLicense.Id);
					savedLicenseId = createdLicense.Id;

					NotificationService.ShowToast(
						EToastType.Success,
						localizer["LicenseCreated"],
						localizer["Success"],
						5000);
				}
				else if (_editingLicense != null)
				{
					// Update license info only if something changed
					if (_editingLicense.ClientName != _editClientName ||
					    _editingLicense.AutoImageGradingEnabled != _editAutoImageGradingEnabled ||
					    _editingLicense.ImageGradingCriteriaSetId != (_editAutoImageGradingEnabled ? _editImageGradingCriteriaSetId : null))
					{
						var updateDto = new Shared.Model.DTO.Client.UpdateClientLicenseDto
						{
							ClientName = _editClientName,
							AutoImageGradingEnabled = _editAutoImageGradingEnabled,
							ImageGradingCriteriaSetId = _editAutoImageGradingEnabled ? _editImageGradingCriteriaSetId : null
						};
						await ClientLicenseApi.UpdateLicenseAsync(_editingLicense.Id, updateDto);
					}

					// Update configuration
					_editConfiguration.ClientLicenseId = _editingLicense.Id;
					_editConfiguration.ObservatoryId = _editObservatoryId ?? Guid.Empty;
					_editConfiguration.EquipmentId = _editEquipmentId ?? Guid.Empty;
					_editConfiguration.ImagingSoftware = _editImagingSoftware;
					_editConfiguration.RuntimeStopSafetyPolicyId = _editRuntimeStopSafetyPolicyId;
					_editConfiguration.EnableCloudCaptureUploads = _editEnableCloudCaptureUploads;
					_editConfiguration.DeferCloudOriginalUploadsUntilAfterAstronomicalDawn = _editDeferCloudOriginalUploadsUntilAfterAstronomicalDawn;
					_editConfiguration.DeferredCloudUploadOffsetMinutes = Math.Max(0, _editDeferredCloudUploadOffsetMinutes);
					// An Id of Guid.Empty means the dialog started from the no-configuration path
					// in ShowEditAsync.
					if (_editConfiguration.Id == Guid.Empty)
					{
						// No existing config — create one
						await ClientConfigApi.CreateConfigurationAsync(_editConfiguration);
					}
					else
					{
						await ClientConfigApi.UpdateConfigurationAsync(_editConfiguration.Id, _editConfiguration);
					}
					await SaveNotificationRecipientsAsync(_editingLicense.Id);
					savedLicenseId = _editingLicense.Id;

					NotificationService.ShowToast(
						EToastType.Success,
						localizer["ConfigurationSaved"],
						localizer["Success"],
						5000);
				}
				else
				{
					// Edit mode without a license has nothing to save, so the method returns
					// without a toast, hiding or Saved.
					return;
				}

				// The dialog is hidden before Saved is raised, so a handler that refreshes the
				// page sees the dialog already closed.
				await HideAsync();

				if (Saved.HasDelegate)
				{
					await Saved.InvokeAsync(savedLicenseId);
				}
			}
			catch (Exception ex)
			{
				// Any failure after the checks is passed to the error handler with an empty
				// message, and the dialog stays open with the user's edits.
				await ErrorHandler.HandleErrorAsync(
					localizer["Error"],
					string.Empty,
					ex);
			}
		}
	}
}
