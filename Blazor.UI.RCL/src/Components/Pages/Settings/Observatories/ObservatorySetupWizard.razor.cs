/*
 * Drives a four-step observatory creation flow built directly with RenderTreeBuilder calls instead
 * of Razor markup. The currentStep field selects which section BuildRenderTree draws, and the
 * click handlers SelectLocationMethod, RequestLocationPermission, GoBack and SaveObservatory move
 * it between steps. Every input writes into one ObservatoryDto instance. The latitude and
 * longitude boxes hold text that is parsed back into numbers when the format is toggled and on
 * submit. Time zones are listed from SessionData and stored as IANA ids through ITimeZoneService.
 * User feedback goes through a single toast whose text and icon are read from fields when it
 * renders.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.DataForm;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Notifications;
using System.Globalization;
using Blazor.UI.RCL.Authentication;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.Model.SessionData;
using Blazor.Services.View.Helper.Interfaces;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.View.Helper;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Auth;
using Shared.Model.DTO.Settings;
using Shared.Services.Helper;
using FormTemplate = Syncfusion.Blazor.DataForm.Template;

namespace Blazor.UI.RCL.Components.Pages.Settings.Observatories
{
    /// <summary>
    /// The same route accepts a ReturnUrl query value, which fills the ReturnUrl property through
    /// SupplyParameterFromQuery and is checked with IsLocalReturnUrl before any navigation uses it.
    /// </summary>
    [Route("/setup/observatory")]
    public class ObservatorySetupWizard : ApplicationComponentBase
    {
        /// <summary>
        /// SignOut checks this provider for the CustomAuthenticationStateProvider subtype. That
        /// check alone decides whether logout goes through the provider or through AuthService.
        /// </summary>
        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        /// <summary>
        /// Used only by SignOut, and only when the injected state provider is not the custom
        /// subtype.
        /// </summary>
        [Inject]
        private IAuthService AuthService { get; set; }

        /// <summary>
        /// Used once, after the first render, to make sure the geolocation script tag is present in
        /// the page.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Supplies BaseUri for the locality check on return URLs and performs every redirect this
        /// page makes: at start-up, after sign-out and from the completion step.
        /// </summary>
        [Inject]
        private NavigationManager Navigation { get; set; }

        /// <summary>
        /// Shared session state. It holds the time zone list read by the combo box and by
        /// detection, the coordinate format flipped by the toggle, and the observatory list that
        /// SaveObservatory refreshes after a create.
        /// </summary>
        [Inject]
        private SessionData SessionData { get; set; }

        /// <summary>
        /// Converts between TimeZoneInfo objects, IANA ids and display names. The combo item
        /// template, the SelectedTimezoneId mapping, the completion summary and the save-time
        /// normalisation all go through it.
        /// </summary>
        [Inject]
        private ITimeZoneService TimeZoneService { get; set; }

        /// <summary>
        /// Called only from SaveObservatory: first to create the observatory, then to reload the
        /// user's full list.
        /// </summary>
        [Inject]
        private IObservatoryApiService ObservatoryService { get; set; }

        /// <summary>
        /// Queried by RequestLocationPermission for the device position. The returned latitude and
        /// longitude overwrite the DTO's numeric coordinates.
        /// </summary>
        [Inject]
        private IGeolocationService GeolocationService { get; set; }

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; }

        /// <summary>
        /// May be null, empty or any string. GetRedirectTarget and NavigateToApp each apply
        /// IsLocalReturnUrl before navigating to it.
        /// </summary>
        [SupplyParameterFromQuery]
        [Parameter]
        public string ReturnUrl { get; set; }

        /// <summary>
        /// Wizard order: choose method, then optional GPS permission, then details form, then
        /// summary. The step decides which section BuildRenderTree draws.
        /// </summary>
        private enum SetupStep {
            LocationMethod,
            /// <summary>
            /// Reached only from SelectLocationMethod(true) when geolocation is supported, or from
            /// GoBack in GPS mode.
            /// </summary>
            GPSPermission,
            ObservatoryDetails,
            /// <summary>
            /// Set only after both the create call and the list reload have succeeded.
            /// </summary>
            Complete
        }

        /// <summary>
        /// Every render starts from this value. Changing it and re-rendering swaps the whole step
        /// block, because each step uses its own range of sequence numbers.
        /// </summary>
        private SetupStep currentStep = SetupStep.LocationMethod;
        /// <summary>
        /// The single model for the whole wizard. The data form validates it, every input writes
        /// into it, CreateObservatoryAsync receives it, and the completion step reads it back for
        /// the summary.
        /// </summary>
        private ObservatoryDto observatory = new();
        /// <summary>
        /// Expected to be "DEG" or "DMS". The placeholder, hint and display methods treat any value
        /// other than "DMS" as decimal degrees.
        /// </summary>
        private string coordinateFormat = "DEG";
        /// <summary>
        /// Read by the toast template on each render. ShowToast sets it just before asking the
        /// toast to show.
        /// </summary>
        private string toastMessage = "";
        /// <summary>
        /// CSS icon classes for the toast. The template appends " mr-2" to them, so an empty value
        /// still yields a class attribute.
        /// </summary>
        private string toastIcon = "";
        /// <summary>
        /// True only when GPS was chosen and geolocation is supported. It makes the coordinate
        /// boxes read-only, disables the format toggle and sends Back to the permission step. A
        /// failed location lookup resets it to false.
        /// </summary>
        private bool useGPS;
        /// <summary>
        /// Gates the GPS path. While false, the GPS card shows the not-supported notice and
        /// SelectLocationMethod routes a GPS click to the details form.
        /// </summary>
        private bool isGeolocationSupported = false;
        /// <summary>
        /// While true, the permission step shows a spinner instead of its two buttons, so no second
        /// request can be started from that step.
        /// </summary>
        private bool isLoadingLocation = false;
        /// <summary>
        /// While true, the submit button is disabled and shows the creating spinner and label.
        /// </summary>
        private bool isLoading = false;
        /// <summary>
        /// Shown under the time zone combo when not blank. It is set when the time zone is missing
        /// or the backend error mentions a time zone. A new selection or the start of a save clears
        /// it.
        /// </summary>
        private string timezoneValidationMessage;
        /// <summary>
        /// A measured sky brightness takes precedence, so the Bortle input is only editable while
        /// no mpsas value is set.
        /// </summary>
        private bool IsManualBortleInputEnabled => !observatory.SkyQualityMpsas.HasValue;

        /// <summary>
        /// Filled by the reference capture in RenderToast. Until then ShowToast has nothing to show
        /// on.
        /// </summary>
        Syncfusion.Blazor.Notifications.SfToast toastObj;

        /// <summary>
        /// The sequence numbers must stay fixed for each call site so that Blazor can diff renders.
        /// Inner render fragments number their content independently.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "min-h-screen bg-gradient-to-br from-blue-50 to-indigo-100 dark:from-gray-900 dark:to-gray-800 flex items-center justify-center p-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "max-w-2xl w-full bg-white dark:bg-gray-800 rounded-2xl shadow-2xl p-8");

            // The header is drawn above every step, so the Sign Out button is reachable from any
            // point in the wizard.
            RenderHeader(builder);

            // Step ranges do not overlap: location method 24 to 61, permission 62 to 90, details
            // 91 to 293, completion 294 to 331. Blazor therefore treats a step change as removing
            // one block and inserting another rather than patching it.
            switch (currentStep)
            {
                case SetupStep.LocationMethod:
                    RenderLocationMethodStep(builder);
                    break;
                case SetupStep.GPSPermission:
                    RenderGpsPermissionStep(builder);
                    break;
                case SetupStep.ObservatoryDetails:
                    RenderObservatoryDetailsStep(builder);
                    break;
                case SetupStep.Complete:
                    RenderCompleteStep(builder);
                    break;
            }

            builder.CloseElement();
            builder.CloseElement();

            // The toast sits outside the card and outside the switch. The same toast component,
            // and so the captured toastObj, survives every step change.
            RenderToast(builder);
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            // Header numbers 4 to 23 stay below 24, where the step ranges begin, so header and
            // step content never share a sequence number.
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex justify-end mb-4");
            builder.OpenComponent<SfButton>(6);
            builder.AddComponentParameter(7, "CssClass", "e-outline");
            builder.AddComponentParameter(8, "IconCss", "e-icons e-logout");
            // The callback is created against this component, so after SignOut completes the
            // component re-renders, for example to show an error toast.
            builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SignOut));
            builder.AddComponentParameter(10, "Type", "Button");
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(content => content.AddContent(12, localizer["SignOut"].Value)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "text-center mb-8");
            builder.AddMarkupContent(16, "<div class=\"w-16 h-16 bg-blue-500 rounded-full flex items-center justify-center mx-auto mb-4\"><i class=\"e-icons e-location text-white text-2xl\"></i></div>");
            builder.OpenElement(17, "h1");
            builder.AddAttribute(18, "class", "text-3xl font-bold text-gray-900 dark:text-white mb-2");
            builder.AddContent(19, localizer["SetupObservatory"].Value);
            builder.CloseElement();
            builder.OpenElement(21, "p");
            builder.AddAttribute(22, "class", "text-gray-600 dark:text-gray-300");
            builder.AddContent(23, localizer["ObservatorySetupDescription"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderLocationMethodStep(RenderTreeBuilder builder)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "space-y-6");
            builder.OpenElement(26, "h2");
            builder.AddAttribute(27, "class", "text-xl font-semibold text-gray-900 dark:text-white mb-4");
            builder.AddContent(28, localizer["ChooseLocationMethod"].Value);
            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "grid grid-cols-1 md:grid-cols-2 gap-4");

            // GPS option
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "border-2 border-gray-200 dark:border-gray-600 rounded-lg p-6 hover:border-blue-500 dark:hover:border-blue-400 cursor-pointer transition-colors");
            // The whole card is the click target. Whether GPS is supported is checked in the
            // handler, so the card stays clickable even while the not-supported notice is shown
            // below.
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectLocationMethod(true)));
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "flex items-center mb-3");
            builder.AddMarkupContent(37, "<i class=\"e-icons e-location text-blue-500 text-xl mr-3\"></i>");
            builder.OpenElement(38, "h3");
            builder.AddAttribute(39, "class", "font-semibold text-gray-900 dark:text-white");
            builder.AddContent(40, localizer["UseGPS"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(42, "p");
            builder.AddAttribute(43, "class", "text-gray-600 dark:text-gray-300 text-sm");
            builder.AddContent(44, localizer["GPSDescription"].Value);
            builder.CloseElement();
            // Rendered inside the GPS card only while geolocation support has not been reported.
            if (!isGeolocationSupported)
            {
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "mt-2 text-red-500 text-sm");
                builder.AddContent(47, localizer["GPSNotSupported"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            // Manual entry option
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "border-2 border-gray-200 dark:border-gray-600 rounded-lg p-6 hover:border-blue-500 dark:hover:border-blue-400 cursor-pointer transition-colors");
            // The manual card always calls SelectLocationMethod(false), which clears useGPS and
            // jumps straight to the details form.
            builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectLocationMethod(false)));
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "flex items-center mb-3");
            builder.AddMarkupContent(54, "<i class=\"e-icons e-edit text-green-500 text-xl mr-3\"></i>");
            builder.OpenElement(55, "h3");
            builder.AddAttribute(56, "class", "font-semibold text-gray-900 dark:text-white");
            builder.AddContent(57, localizer["ManualEntry"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(59, "p");
            builder.AddAttribute(60, "class", "text-gray-600 dark:text-gray-300 text-sm");
            builder.AddContent(61, localizer["ManualEntryDescription"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderGpsPermissionStep(RenderTreeBuilder builder)
        {
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "text-center space-y-6");
            builder.AddMarkupContent(64, "<div class=\"w-20 h-20 bg-yellow-100 dark:bg-yellow-900 rounded-full flex items-center justify-center mx-auto\"><i class=\"e-icons e-location text-yellow-600 dark:text-yellow-400 text-3xl\"></i></div>");
            builder.OpenElement(65, "h2");
            builder.AddAttribute(66, "class", "text-xl font-semibold text-gray-900 dark:text-white");
            builder.AddContent(67, localizer["LocationPermissionRequired"].Value);
            builder.CloseElement();
            builder.OpenElement(69, "p");
            builder.AddAttribute(70, "class", "text-gray-600 dark:text-gray-300");
            builder.AddContent(71, localizer["LocationPermissionDescription"].Value);
            builder.CloseElement();

            // isLoadingLocation is set and rendered before the position request is awaited, so
            // this branch is what the user sees while the browser is asked for the location.
            if (isLoadingLocation)
            {
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "flex items-center justify-center space-x-2");
                builder.AddMarkupContent(74, "<div class=\"spinner spinner-md\"></div>");
                builder.OpenElement(75, "span");
                builder.AddAttribute(76, "class", "text-gray-600 dark:text-gray-300");
                builder.AddContent(77, localizer["GettingLocation"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(78, "div");
                builder.AddAttribute(79, "class", "flex justify-center space-x-4");

                builder.OpenComponent<SfButton>(80);
                builder.AddComponentParameter(81, "CssClass", "e-primary");
                // Starts the location lookup. On success or failure that method moves the wizard
                // on to the details form.
                builder.AddComponentParameter(82, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestLocationPermission));
                builder.AddAttribute(83, "ChildContent", (RenderFragment)(content => content.AddContent(84, localizer["AllowLocation"].Value)));
                builder.CloseComponent();

                builder.OpenComponent<SfButton>(86);
                builder.AddComponentParameter(87, "CssClass", "e-outline");
                // Lets the user leave the permission step without asking for a location. It takes
                // the same path as the manual card, with useGPS cleared.
                builder.AddComponentParameter(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectLocationMethod(false)));
                builder.AddAttribute(89, "ChildContent", (RenderFragment)(content => content.AddContent(90, localizer["EnterManually"].Value)));
                builder.CloseComponent();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenderObservatoryDetailsStep(RenderTreeBuilder builder)
        {
            // Submit runs SaveObservatory only after the form model validates.
            builder.OpenComponent<SfDataForm>(91);
            // The model is the live observatory object, so values typed into the fields and values
            // set by the GPS path are what the form validates on submit.
            builder.AddComponentParameter(92, "Model", observatory);
            builder.AddComponentParameter(93, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveObservatory));
            builder.AddComponentParameter(94, "ValidationDisplayMode", FormValidationDisplay.Tooltip);
            // The grid has six columns. Items with span 6 fill a row, while latitude with
            // longitude and sky brightness with Bortle class sit side by side with span 3.
            builder.AddComponentParameter(95, "ColumnCount", 6);
            builder.AddComponentParameter(96, "ColumnSpacing", "20px");
            builder.AddAttribute(97, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<FormItems>(98);
                // RenderFormItems uses numbers 100 to 271. The buttons fragment below starts at
                // 273 so the two ranges stay apart inside this form fragment.
                form.AddAttribute(99, "ChildContent", (RenderFragment)RenderFormItems);
                form.CloseComponent();

                // These sequence numbers come after the form item range and must not collide with
                // them.
                form.OpenComponent<FormButtons>(273);
                form.AddAttribute(274, "ChildContent", (RenderFragment)RenderFormButtons);
                form.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderFormItems(RenderTreeBuilder items)
        {
            // Name
            items.OpenComponent<FormItem>(100);
            // Field names the model property the item belongs to, which the data form uses to
            // connect the item with that property's validation state.
            items.AddComponentParameter(101, "Field", "Name");
            items.AddComponentParameter(102, "LabelText", localizer["ObservatoryName"].Value);
            items.AddComponentParameter(103, "ColumnSpan", (int?)6);
            items.AddAttribute(104, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FormTemplate>(105);
                item.AddAttribute(106, "ChildContent", (RenderFragment)(field =>
                {
                    field.OpenComponent<SfTextBox>(107);
                    field.AddComponentParameter(108, "Placeholder", localizer["ObservatoryNamePlaceholder"].Value);
                    field.AddComponentParameter(109, "FloatLabelType", FloatLabelType.Auto);
                    field.AddComponentParameter(110, "Value", observatory.Name);
                    // Value, ValueChanged and ValueExpression together form a manual two-way
                    // binding. The expression lets the form's EditContext identify which model
                    // field an edit and its validation message belong to.
                    field.AddComponentParameter(111, "ValueChanged", EventCallback.Factory.Create<string>(this, value => observatory.Name = value));
                    field.AddComponentParameter(112, "ValueExpression", (Expression<Func<string>>)(() => observatory.Name));
                    field.CloseComponent();
                }));
                item.CloseComponent();
            }));
            items.CloseComponent();

            // Latitude
            items.OpenComponent<FormItem>(114);
            // The bound property is the display string, not the numeric Latitude. The number is
            // only refreshed from this text when the format is toggled or the form is submitted.
            items.AddComponentParameter(115, "Field", "LatitudeDisplay");
            items.AddComponentParameter(116, "LabelText", localizer["Latitude"].Value);
            items.AddComponentParameter(117, "ColumnSpan", (int?)3);
            items.AddAttribute(118, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FormTemplate>(119);
                item.AddAttribute(120, "ChildContent", (RenderFragment)(field =>
                {
                    field.OpenElement(121, "div");
                    field.AddAttribute(122, "class", "flex items-center space-x-2");
                    field.OpenComponent<SfTextBox>(123);
                    // Recomputed on every render, so the example shape changes as soon as the
                    // coordinate format is toggled.
                    field.AddComponentParameter(124, "Placeholder", GetCoordinatePlaceholder(true));
                    field.AddComponentParameter(125, "FloatLabelType", FloatLabelType.Auto);
                    // In GPS mode the coordinates come from the device and cannot be edited, and a
                    // location icon marks them.
                    field.AddComponentParameter(126, "Readonly", useGPS);
                    field.AddComponentParameter(127, "Value", observatory.LatitudeDisplay);
                    field.AddComponentParameter(128, "ValueChanged", EventCallback.Factory.Create<string>(this, value => observatory.LatitudeDisplay = value));
                    field.AddComponentParameter(129, "ValueExpression", (Expression<Func<string>>)(() => observatory.LatitudeDisplay));
                    field.CloseComponent();
                    if (useGPS)
                    {
                        field.OpenElement(130, "i");
                        field.AddAttribute(131, "class", "e-icons e-location text-green-500");
                        field.AddAttribute(132, "title", localizer["LocationFromGPS"].Value);
                        field.CloseElement();
                    }
                    field.CloseElement();
                }));
                item.CloseComponent();
            }));
            items.CloseComponent();

            // Longitude
            items.OpenComponent<FormItem>(134);
            // Mirrors the latitude item with its own sequence range, 134 to 152, binding
            // LongitudeDisplay and using the wider three-digit degree placeholder.
            items.AddComponentParameter(135, "Field", "LongitudeDisplay");
            items.AddComponentParameter(136, "LabelText", localizer["Longitude"].Value);
            items.AddComponentParameter(137, "ColumnSpan", (int?)3);
            items.AddAttribute(138, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FormTemplate>(139);
                item.AddAttribute(140, "ChildContent", (RenderFragment)(field =>
                {
                    field.OpenElement(141, "div");
                    field.AddAttribute(142, "class", "flex items-center space-x-2");
                    field.OpenComponent<SfTextBox>(143);
                    field.AddComponentParameter(144, "Placeholder", GetCoordinatePlaceholder(false));
                    field.AddComponentParameter(145, "FloatLabelType", FloatLabelType.Auto);
                    field.AddComponentParameter(146, "Readonly", useGPS);
                    field.AddComponentParameter(147, "Value", observatory.LongitudeDisplay);
                    field.AddComponentParameter(148, "ValueChanged", EventCallback.Factory.Create<string>(this, value => observatory.LongitudeDisplay = value));
                    field.AddComponentParameter(149, "ValueExpression", (Expression<Func<string>>)(() => observatory.LongitudeDisplay));
                    field.CloseComponent();
                    if (useGPS)
                    {
                        field.OpenElement(150, "i");
                        field.AddAttribute(151, "class", "e-icons e-location text-green-500");
                        field.AddAttribute(152, "title", localizer["LocationFromGPS"].Value);
                        field.CloseElement();
                    }
                    field.CloseElement();
                }));
                item.CloseComponent();
            }));
            items.CloseComponent();

            // Coordinate format switch
            items.OpenComponent<FormItem>(154);
            // Reuses the LatitudeDisplay field name but has no label and no input of its own. Its
            // template only shows the current format and the toggle button.
            items.AddComponentParameter(155, "Field", "LatitudeDisplay");
            items.AddComponentParameter(156, "ColumnSpan", (int?)6);
            items.AddAttribute(157, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FormTemplate>(158);
                item.AddAttribute(159, "ChildContent", (RenderFragment)(field =>
                {
                    field.OpenElement(160, "div");
                    field.AddAttribute(161, "class", "flex items-center justify-between rounded-md border border-gray-200 dark:border-gray-700 bg-gray-50 dark:bg-gray-800/60 px-3 py-2");
                    field.OpenElement(162, "div");
                    field.OpenElement(163, "div");
                    field.AddAttribute(164, "class", "text-xs font-medium text-gray-700 dark:text-gray-200");
                    field.AddContent(165, localizer["CoordinateFormat"].Value);
                    field.AddContent(166, ": ");
                    // Shows the raw format value, "DEG" or "DMS", next to the localized label.
                    field.AddContent(167, coordinateFormat);
                    field.CloseElement();
                    field.OpenElement(169, "div");
                    field.AddAttribute(170, "class", "text-xs text-gray-500 dark:text-gray-400");
                    // GetCoordinateFormatHint maps any value other than "DMS" to "DEG".
                    field.AddContent(171, GetCoordinateFormatHint());
                    field.CloseElement();
                    field.CloseElement();
                    field.OpenComponent<SfButton>(173);
                    field.AddComponentParameter(174, "CssClass", "e-outline e-small");
                    field.AddComponentParameter(175, "IconCss", "e-icons e-refresh");
                    // In GPS mode the button is disabled here as well as refused inside the
                    // handler.
                    field.AddComponentParameter(176, "Disabled", useGPS);
                    field.AddComponentParameter(177, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCoordinateFormat));
                    // Type Button keeps the click from submitting the surrounding data form, so
                    // toggling never triggers validation or a save.
                    field.AddComponentParameter(178, "Type", "Button");
                    field.AddAttribute(179, "ChildContent", (RenderFragment)(content => content.AddContent(180, localizer["Toggle"].Value)));
                    field.CloseComponent();
                    field.CloseElement();
                }));
                item.CloseComponent();
            }));
            items.CloseComponent();

            // Timezone
            items.OpenComponent<FormItem>(182);
            // The field content is delegated to RenderTimezoneField. That method uses numbers 189
            // to 217, which is why the next item starts at 219.
            items.AddComponentParameter(183, "Field", "Timezone");
            items.AddComponentParameter(184, "LabelText", localizer["Timezone"].Value);
            items.AddComponentParameter(185, "ColumnSpan", (int?)6);
            items.AddAttribute(186, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FormTemplate>(187);
                item.AddAttribute(188, "ChildContent", (RenderFragment)RenderTimezoneField);
                item.CloseComponent();
            }));
            items.CloseComponent();

            // Minimum altitude
            items.OpenComponent<FormItem>(219);
            // Minimum altitude numbers start at 219, just past the time zone field's range.
            items.AddComponentParameter(220, "Field", "MinAltitude");
            items.AddComponentParameter(221, "LabelText", localizer["MinAltitude"].Value);
            items.AddComponentParameter(222, "ColumnSpan", (int?)6);
            items.AddAttribute(223, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FormTemplate>(224);
                item.AddAttribute(225, "ChildContent", (RenderFragment)(field =>
                {
                    field.OpenComponent<SfNumericTextBox<double>>(226);
                    // Altitude is limited to 0 to 90 degrees, from the horizon to the zenith.
                    field.AddComponentParameter(227, "Min", 0d);
                    field.AddComponentParameter(228, "Max", 90d);
                    // The format only affects display: the degree sign is a literal and 0 rounds
                    // to a whole number, so 15.4 is shown as "15°".
                    field.AddComponentParameter(229, "Format", "0°");
                    field.AddComponentParameter(230, "Placeholder", localizer["MinAltitude"].Value);
                    field.AddComponentParameter(231, "FloatLabelType", FloatLabelType.Always);
                    field.AddComponentParameter(232, "Value", observatory.MinAltitude);
                    // The box is typed as non-nullable double, so clearing it cannot store null in
                    // MinAltitude.
                    field.AddComponentParameter(233, "ValueChanged", EventCallback.Factory.Create<double>(this, value => observatory.MinAltitude = value));
                    field.AddComponentParameter(234, "ValueExpression", (Expression<Func<double>>)(() => observatory.MinAltitude));
                    field.CloseComponent();
                }));
                item.CloseComponent();
            }));
            items.CloseComponent();

            // Sky brightness
            items.OpenComponent<FormItem>(236);
            items.AddComponentParameter(237, "Field", "SkyQualityMpsas");
            items.AddComponentParameter(238, "ColumnSpan", (int?)3);
            items.AddAttribute(239, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FormTemplate>(240);
                item.AddAttribute(241, "ChildContent", (RenderFragment)(field =>
                {
                    field.AddMarkupContent(242, "<label class=\"e-form-label\">Sky Brightness (mag/arcsec2)</label>");
                    field.OpenComponent<SfNumericTextBox<double?>>(243);
                    // Sky brightness is accepted from 0 to 30 mag/arcsec² with two decimals. Null
                    // means it was not measured and unlocks the Bortle input.
                    field.AddComponentParameter(244, "Min", (double?)0d);
                    field.AddComponentParameter(245, "Max", (double?)30d);
                    field.AddComponentParameter(246, "Decimals", (int?)2);
                    // N2 shows two decimals, so 21.5 appears as "21.50".
                    field.AddComponentParameter(247, "Format", "N2");
                    field.AddComponentParameter(248, "Placeholder", "Sky Brightness (mag/arcsec2)");
                    field.AddComponentParameter(249, "FloatLabelType", FloatLabelType.Never);
                    field.AddComponentParameter(250, "Value", observatory.SkyQualityMpsas);
                    // Each change goes through an EventCallback, so the component re-renders and
                    // IsManualBortleInputEnabled is re-evaluated for the Bortle box below.
                    field.AddComponentParameter(251, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => observatory.SkyQualityMpsas = value));
                    field.AddComponentParameter(252, "ValueExpression", (Expression<Func<double?>>)(() => observatory.SkyQualityMpsas));
                    field.CloseComponent();
                }));
                item.CloseComponent();
            }));
            items.CloseComponent();

            // Bortle scale
            items.OpenComponent<FormItem>(254);
            items.AddComponentParameter(255, "Field", "BortleClass");
            items.AddComponentParameter(256, "ColumnSpan", (int?)3);
            items.AddAttribute(257, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FormTemplate>(258);
                item.AddAttribute(259, "ChildContent", (RenderFragment)(field =>
                {
                    field.AddMarkupContent(260, "<label class=\"e-form-label\">Bortle Scale</label>");
                    field.OpenComponent<SfNumericTextBox<int?>>(261);
                    // Bortle classes run from 1 to 9 as whole numbers only.
                    field.AddComponentParameter(262, "Min", (int?)1);
                    field.AddComponentParameter(263, "Max", (int?)9);
                    field.AddComponentParameter(264, "Decimals", (int?)0);
                    field.AddComponentParameter(265, "Format", "N0");
                    field.AddComponentParameter(266, "Placeholder", "Bortle Scale");
                    // Disabling the box does not clear it: a Bortle class entered earlier stays in
                    // the DTO after a sky brightness value is typed.
                    field.AddComponentParameter(267, "Enabled", IsManualBortleInputEnabled);
                    field.AddComponentParameter(268, "FloatLabelType", FloatLabelType.Never);
                    field.AddComponentParameter(269, "Value", observatory.BortleClass);
                    field.AddComponentParameter(270, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => observatory.BortleClass = value));
                    field.AddComponentParameter(271, "ValueExpression", (Expression<Func<int?>>)(() => observatory.BortleClass));
                    field.CloseComponent();
                }));
                item.CloseComponent();
            }));
            items.CloseComponent();
        }

        private void RenderTimezoneField(RenderTreeBuilder field)
        {
            // With no time zones loaded yet, the field renders nothing at all, including the
            // validation message.
            if (SessionData.AvailableTimeZones == null)
                return;

            // The combo's value type is the string id and its item type is TimeZoneInfo, matching
            // the Id and DisplayName mapping set below.
            field.OpenComponent<SfComboBox<string, TimeZoneInfo>>(189);
            // The cast gives the parameter the IEnumerable type the combo's DataSource expects for
            // TimeZoneInfo items.
            field.AddComponentParameter(190, "DataSource", (IEnumerable<TimeZoneInfo>)SessionData.AvailableTimeZones);
            field.AddComponentParameter(191, "Placeholder", localizer["SelectTimezone"].Value);
            field.AddComponentParameter(192, "FloatLabelType", FloatLabelType.Auto);
            field.AddComponentParameter(193, "AllowFiltering", true);
            // Only listed zones can be chosen, so the value is always an Id from the data source
            // or empty.
            field.AddComponentParameter(194, "AllowCustom", false);
            // Two handlers are wired. ValueChanged feeds the SelectedTimezoneId setter, and
            // ValueChange passes the chosen TimeZoneInfo to OnTimezoneChanged. For a listed zone
            // both store the same IANA id. On clearing, only the setter empties Timezone, because
            // OnTimezoneChanged skips a null ItemData.
            field.AddComponentParameter(195, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, TimeZoneInfo>>(this, OnTimezoneChanged));
            // Read through the getter on every render, which maps the stored IANA or Windows id
            // back to the list's Id so the right entry appears selected.
            field.AddComponentParameter(196, "Value", SelectedTimezoneId);
            field.AddComponentParameter(197, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedTimezoneId = value));
            field.AddComponentParameter(198, "ValueExpression", (Expression<Func<string>>)(() => SelectedTimezoneId));
            field.AddAttribute(199, "ChildContent", (RenderFragment)(combo =>
            {
                combo.OpenComponent<ComboBoxFieldSettings>(200);
                // The combo value is the TimeZoneInfo Id and the shown text is its display name.
                // The stored IANA form is produced in the setter of SelectedTimezoneId.
                combo.AddComponentParameter(201, "Value", "Id");
                combo.AddComponentParameter(202, "Text", "DisplayName");
                combo.CloseComponent();

                combo.OpenComponent<ComboBoxTemplates<TimeZoneInfo>>(204);
                combo.AddAttribute(205, "ItemTemplate", (RenderFragment<TimeZoneInfo>)(timeZone => entry =>
                {
                    // Each list entry shows the IANA id with the display name beside it.
                    var ianaId = TimeZoneService.GetIanaId(timeZone);
                    entry.OpenElement(206, "div");
                    entry.AddAttribute(207, "class", "flex justify-between items-center w-full");
                    entry.OpenElement(208, "span");
                    entry.AddAttribute(209, "class", "font-medium");
                    entry.AddContent(210, ianaId);
                    entry.CloseElement();
                    entry.OpenElement(212, "span");
                    entry.AddAttribute(213, "class", "text-sm text-gray-500 ml-2");
                    // The display name is looked up from the zone's Id through the service, not
                    // taken from TimeZoneInfo.DisplayName.
                    entry.AddContent(214, TimeZoneService.GetTimeZoneDisplayName(timeZone.Id));
                    entry.CloseElement();
                    entry.CloseElement();
                }));
                combo.CloseComponent();
            }));
            field.CloseComponent();

            // Drawn under the combo in the same template, so the message appears inside the time
            // zone item rather than as a form tooltip.
            if (!string.IsNullOrWhiteSpace(timezoneValidationMessage))
            {
                field.OpenElement(215, "div");
                field.AddAttribute(216, "class", "mt-1 text-sm text-red-600 dark:text-red-400");
                field.AddContent(217, timezoneValidationMessage);
                field.CloseElement();
            }
        }

        private void RenderFormButtons(RenderTreeBuilder buttons)
        {
            // Button numbers 275 to 293 belong to this fragment and follow the FormButtons numbers
            // 273 and 274.
            buttons.OpenElement(275, "div");
            buttons.AddAttribute(276, "class", "flex justify-between w-full");

            buttons.OpenComponent<SfButton>(277);
            buttons.AddComponentParameter(278, "CssClass", "e-outline");
            // GoBack only changes the step. Type Button keeps this click from submitting or
            // validating the form.
            buttons.AddComponentParameter(279, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
            buttons.AddComponentParameter(280, "Type", "Button");
            buttons.AddAttribute(281, "ChildContent", (RenderFragment)(content => content.AddContent(282, localizer["Back"].Value)));
            buttons.CloseComponent();

            buttons.OpenComponent<SfButton>(284);
            buttons.AddComponentParameter(285, "CssClass", "e-primary");
            // A submit click lets the data form validate the model first, and SaveObservatory runs
            // only through OnValidSubmit when validation passes.
            buttons.AddComponentParameter(286, "Type", "submit");
            // Disabled while saving, so a second click cannot create a duplicate observatory.
            buttons.AddComponentParameter(287, "Disabled", isLoading);
            buttons.AddAttribute(288, "ChildContent", (RenderFragment)(content =>
            {
                // The label is rebuilt on each render, so it switches between the spinner and the
                // create label as isLoading changes.
                if (isLoading)
                {
                    content.AddMarkupContent(289, "<div class=\"spinner spinner-sm inline-block\"></div>");
                    content.OpenElement(290, "span");
                    content.AddAttribute(291, "class", "ml-2");
                    content.AddContent(292, localizer["Creating"].Value);
                    content.CloseElement();
                }
                else
                {
                    content.AddContent(293, localizer["CreateObservatory"].Value);
                }
            }));
            buttons.CloseComponent();

            buttons.CloseElement();
        }

        private void RenderCompleteStep(RenderTreeBuilder builder)
        {
            builder.OpenElement(294, "div");
            builder.AddAttribute(295, "class", "text-center space-y-6");
            builder.AddMarkupContent(296, "<div class=\"w-20 h-20 bg-green-100 dark:bg-green-900 rounded-full flex items-center justify-center mx-auto\"><i class=\"e-icons e-check text-green-600 dark:text-green-400 text-3xl\"></i></div>");
            builder.OpenElement(297, "h2");
            builder.AddAttribute(298, "class", "text-xl font-semibold text-gray-900 dark:text-white");
            builder.AddContent(299, localizer["ObservatoryCreated"].Value);
            builder.CloseElement();
            builder.OpenElement(301, "p");
            builder.AddAttribute(302, "class", "text-gray-600 dark:text-gray-300");
            builder.AddContent(303, localizer["ObservatoryCreatedDescription"].Value);
            builder.CloseElement();

            builder.OpenElement(305, "div");
            builder.AddAttribute(306, "class", "bg-gray-50 dark:bg-gray-700 rounded-lg p-4");
            builder.OpenElement(307, "h3");
            builder.AddAttribute(308, "class", "font-semibold text-gray-900 dark:text-white mb-2");
            // The summary shows the name and display strings as they stood at submit.
            // SaveObservatory parses them but never rewrites them.
            builder.AddContent(309, observatory.Name);
            builder.CloseElement();
            builder.OpenElement(311, "p");
            builder.AddAttribute(312, "class", "text-sm text-gray-600 dark:text-gray-300");
            builder.AddContent(313, localizer["Latitude"].Value);
            builder.AddContent(314, ": ");
            builder.AddContent(315, observatory.LatitudeDisplay);
            builder.AddMarkupContent(316, "<br>");
            builder.AddContent(317, localizer["Longitude"].Value);
            builder.AddContent(318, ": ");
            builder.AddContent(319, observatory.LongitudeDisplay);
            builder.AddMarkupContent(320, "<br>");
            builder.AddContent(321, localizer["Timezone"].Value);
            builder.AddContent(322, ": ");
            // The stored value is the normalised id, shown here through the service as a display
            // name.
            builder.AddContent(323, TimeZoneService.GetTimeZoneDisplayName(observatory.Timezone));
            // The markup adds a line break and the fixed text "Sky: " before the DTO's own sky
            // quality text.
            builder.AddMarkupContent(324, "<br>\r\n                        Sky: ");
            builder.AddContent(325, observatory.GetSkyQualityDisplayText());
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<SfButton>(327);
            builder.AddComponentParameter(328, "CssClass", "e-primary");
            // Leaves the wizard through NavigateToApp, which re-checks ReturnUrl for locality.
            builder.AddComponentParameter(329, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToApp));
            builder.AddAttribute(330, "ChildContent", (RenderFragment)(content => content.AddContent(331, localizer["ContinueToApp"].Value)));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderToast(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfToast>(333);
            builder.AddComponentParameter(334, "ShowCloseButton", true);
            // Each toast hides after 5000 ms unless the user closes it sooner with the close
            // button.
            builder.AddComponentParameter(335, "Timeout", 5000);
            builder.AddAttribute(336, "ChildContent", (RenderFragment)(toast =>
            {
                toast.OpenComponent<ToastPosition>(337);
                // Toasts appear centred at the top of the page.
                toast.AddComponentParameter(338, "X", "Center");
                toast.AddComponentParameter(339, "Y", "Top");
                toast.CloseComponent();

                toast.OpenComponent<ToastTemplates>(341);
                toast.AddAttribute(342, "Template", (RenderFragment)(template =>
                {
                    template.OpenElement(343, "div");
                    template.AddAttribute(344, "class", "flex items-center");
                    template.OpenElement(345, "i");
                    // The icon class comes from ShowToast, for example "e-icons e-check" on
                    // success and "e-icons e-close" on errors.
                    template.AddAttribute(346, "class", toastIcon + " mr-2");
                    template.CloseElement();
                    template.OpenElement(348, "span");
                    template.AddContent(349, toastMessage);
                    template.CloseElement();
                    template.CloseElement();
                }));
                toast.CloseComponent();
            }));
            // Captures the toast instance for ShowToast. The reference stays null until the first
            // render completes.
            builder.AddComponentReferenceCapture(350, value => toastObj = (SfToast)value);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Navigates during initialisation to the target from GetRedirectTarget, either a local
            // ReturnUrl or the observatory list. forceLoad false keeps it a client-side route
            // change.
            var target = GetRedirectTarget();
            Navigation.NavigateTo(target, forceLoad: false);

            await Task.CompletedTask;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs only once, because JS interop is not available before the first render.
            if (firstRender)
            {
                // Load geolocation script
                await JSRuntime.InvokeVoidAsync("eval",
                    "document.querySelector('script[src*=\"geolocation.js\"]') || document.head.appendChild(Object.assign(document.createElement('script'), {src: '/js/geolocation.js'}))");
            }
        }

        private async Task LoadTimeZones()
        {
            SessionData.AvailableTimeZones = TimeZoneService.GetAllTimeZones();
        }

        /// <summary>
        /// Example: a ReturnUrl of "/settings/observatories/2" passes every test and is returned
        /// unchanged. An empty or whitespace value, or one that is not local, falls through to the
        /// default.
        /// </summary>
        private string GetRedirectTarget()
        {
            // Sends the user on to the return URL only when it is local and is not this wizard's
            // own route, in either leading-slash form. Otherwise the wizard would redirect to
            // itself.
            if (!string.IsNullOrWhiteSpace(ReturnUrl) &&
                IsLocalReturnUrl(ReturnUrl) &&
                !string.Equals(ReturnUrl, "/setup/observatory", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(ReturnUrl, "setup/observatory", StringComparison.OrdinalIgnoreCase))
            {
                return ReturnUrl;
            }

            // Default target when there is no usable return URL.
            return "/settings/observatories";
        }

        /// <summary>
        /// Used at start-up through GetRedirectTarget and again in NavigateToApp. When the base URI
        /// has a path, a root-relative value such as /settings resolves outside it and counts as
        /// not local.
        /// </summary>
        private bool IsLocalReturnUrl(string url)
        {
            // Resolves the URL against the app base, so relative paths like "settings" become
            // absolute. Only targets whose absolute form starts with the base URI count as local.
            // Absolute URLs to other hosts fail that prefix test.
            return Uri.TryCreate(new Uri(Navigation.BaseUri), url, out var target) &&
                target.AbsoluteUri.StartsWith(Navigation.BaseUri, StringComparison.OrdinalIgnoreCase);
        }

        private async Task SignOut()
        {
            try
            {
                // The custom provider does its own logout and updates the auth state. Other
                // providers go through the auth service.
                var customAuthStateProvider = AuthenticationStateProvider as CustomAuthenticationStateProvider;
                // The as-cast yields null for any other provider type, which selects the
                // AuthService branch.
                if (customAuthStateProvider != null)
                {
                    await customAuthStateProvider.LogoutAsync();
                }
                else
                {
                    await AuthService.SignOutAsync();
                }
                
                // Only redirect if not running in the browser
                if (!OperatingSystem.IsBrowser())
                {
                    Navigation.NavigateTo("/", forceLoad: false);
                }
            }
            catch (Exception ex)
            {
                // Any failure from either logout path is reported in the toast with the exception
                // message. The user stays on the page.
                ShowToast($"{localizer["Error"]}: {ex.Message}", "e-icons e-close", "error");
            }
        }

        private async Task SelectLocationMethod(bool gps)
        {
            // GPS mode is only entered when the browser reports geolocation support. A GPS click
            // without support falls through to manual entry with editable fields.
            useGPS = gps && isGeolocationSupported;
            
            if (gps && isGeolocationSupported)
            {
                currentStep = SetupStep.GPSPermission;
            }
            else
            {
                currentStep = SetupStep.ObservatoryDetails;
            }
            
            // Triggers a render so the switch in BuildRenderTree draws the step chosen above.
            StateHasChanged();
        }

        private async Task RequestLocationPermission()
        {
            try
            {
                // The spinner is shown before the await so it stays visible while the browser asks
                // for permission.
                isLoadingLocation = true;
                StateHasChanged();

                // Any exception from the lookup, from building the display strings or from time
                // zone detection lands in the catch below.
                var location = await GeolocationService.GetCurrentPositionAsync();
                
                // Set the observatory coordinates
                observatory.Latitude = location.Latitude;
                observatory.Longitude = location.Longitude;
                UpdateCoordinateDisplay();

                // Auto-detect timezone based on coordinates
                await DetectTimezoneFromLocation(location.Latitude, location.Longitude);

                // The step only advances after the coordinates and any detected time zone are in
                // place, so the details form opens already filled in.
                currentStep = SetupStep.ObservatoryDetails;
                ShowToast(localizer["LocationDetected"], "e-icons e-check", "success");
            }
            catch (Exception ex)
            {
                ShowToast($"{localizer["LocationError"]}: {ex.Message}", "e-icons e-close", "error");
                
                // Fallback to manual entry
                useGPS = false;
                currentStep = SetupStep.ObservatoryDetails;
            }
            finally
            {
                // Always clears the spinner, on success and on failure.
                isLoadingLocation = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// One hour per 15 degrees of longitude, rounded with Math.Round's default to-even rule.
        /// For example, -74 / 15 = -4.93 rounds to -5, so a zone with base offset -5 or -4.5
        /// qualifies; 7.5 / 15 = 0.5 rounds to 0.
        /// </summary>
        private async Task DetectTimezoneFromLocation(double latitude, double longitude)
        {
            // Simple timezone detection based on longitude
            var utcOffset = Math.Round(longitude / 15.0);
            
            // Find a timezone that matches this offset
            try
            {
                // Takes the first zone whose base offset is within one hour of the estimate, so
                // list order decides among several candidates. Base offset ignores daylight
                // saving, and a null zone list leaves the time zone unchanged.
                var matchingTimeZone = SessionData.AvailableTimeZones?.FirstOrDefault(tz => 
                    Math.Abs(tz.BaseUtcOffset.TotalHours - utcOffset) < 1);
                
                // When nothing matches, any earlier time zone value is kept rather than cleared.
                if (matchingTimeZone != null)
                    observatory.Timezone = matchingTimeZone.Id;
            }
            catch
            {
                // If the lookup fails, leave as is
            }
        }

        /// <summary>
        /// The placeholders are fixed sample values in each format. They only show the expected
        /// shape: sign, zero padding and separators.
        /// </summary>
        private string GetCoordinatePlaceholder(bool isLatitude)
        {
            // Example values in the current format so the user sees the expected input shape.
            if (coordinateFormat == "DMS")
            {
                return isLatitude ? "+46° 38' 24\"" : "+008° 54' 00\"";
            }

            return isLatitude ? "+46.640000" : "+008.900000";
        }

        private string GetCoordinateFormatHint()
        {
            return coordinateFormat == "DMS" ? "DMS" : "DEG";
        }

        /// <summary>
        /// Example: the user types "+46.5" in DEG and toggles. Latitude becomes 46.5, the format
        /// flips to DMS, and the box is rewritten by CoordinateHelper.ToDmsString from 46.5.
        /// </summary>
        private void ToggleCoordinateFormat()
        {
            // GPS coordinates are read-only, so their format is not changed here. The toggle
            // button is also disabled in GPS mode.
            if (useGPS)
                return;

            // Parses the text the user typed before switching formats, so the new display is
            // rebuilt from the latest input. When parsing fails, the previous numeric value is
            // kept and the typed text is overwritten by it.
            if (CoordinateHelper.TryParseCoordinate(observatory.LatitudeDisplay, out var lat, true))
                observatory.Latitude = lat;
            if (CoordinateHelper.TryParseCoordinate(observatory.LongitudeDisplay, out var lon, false))
                observatory.Longitude = lon;

            // The chosen format is stored in session data and then copied locally, so the session
            // and this page keep the same value.
            SessionData.ObservatoryCoordinateFormat =
                SessionData.ObservatoryCoordinateFormat == "DMS" ? "DEG" : "DMS";
            // The local field follows the session value, so the new format survives for other
            // pages that read SessionData.
            coordinateFormat = SessionData.ObservatoryCoordinateFormat;
            // Rewrites both boxes from the numbers just parsed, in the new format.
            UpdateCoordinateDisplay();
            StateHasChanged();
        }

        /// <summary>
        /// Writes both display strings from the numeric Latitude and Longitude and discards the
        /// text currently in the boxes, which is why ToggleCoordinateFormat parses first.
        /// </summary>
        private void UpdateCoordinateDisplay()
        {
            if (coordinateFormat == "DMS")
            {
                // CoordinateHelper builds the degree-minute-second text, with the flag telling
                // latitude from longitude.
                observatory.LatitudeDisplay = CoordinateHelper.ToDmsString(observatory.Latitude, true);
                observatory.LongitudeDisplay = CoordinateHelper.ToDmsString(observatory.Longitude, false);
            }
            else
            {
                // Invariant culture keeps a dot as the decimal separator whatever the UI language.
                // The explicit sign and zero padding give a fixed width, e.g. 8.9 becomes
                // "+008.900000" and -46.64 becomes "-46.640000".
                observatory.LatitudeDisplay = observatory.Latitude.ToString("+00.000000;-00.000000", CultureInfo.InvariantCulture);
                observatory.LongitudeDisplay = observatory.Longitude.ToString("+000.000000;-000.000000", CultureInfo.InvariantCulture);
            }
        }

        private async Task SaveObservatory()
        {
            try
            {
                // Set and rendered before any await, so the submit button is disabled and shows
                // the spinner for the whole save.
                isLoading = true;
                // Cleared at the start so a message from an earlier attempt does not linger if
                // this attempt succeeds.
                timezoneValidationMessage = null;
                StateHasChanged();

                // The display strings are the source of truth at submit. Unparseable text leaves
                // the earlier numeric latitude or longitude in place, which is 0 when none was
                // ever set.
                if (CoordinateHelper.TryParseCoordinate(observatory.LatitudeDisplay, out var latitude, true))
                    observatory.Latitude = latitude;
                if (CoordinateHelper.TryParseCoordinate(observatory.LongitudeDisplay, out var longitude, false))
                    observatory.Longitude = longitude;

                // Normalize timezone to IANA format
                if (!string.IsNullOrEmpty(observatory.Timezone))
                {
                    // Stored ids are normalised so that Windows and IANA ids reach the backend in
                    // one form.
                    observatory.Timezone = TimeZoneService.NormalizeTimeZoneId(observatory.Timezone);
                }
                else
                {
                    // The message combines the localized label with fixed English text. It is
                    // shown both under the combo and in the toast.
                    timezoneValidationMessage = $"{localizer["Timezone"]} is required.";
                    ShowToast(timezoneValidationMessage, "e-icons e-close", "error");
                    // The early return still passes through the finally block, which clears
                    // isLoading and re-renders.
                    return;
                }

                // Creation must succeed before the list is reloaded. Any exception skips both the
                // reload and the Complete step, and leaves the form filled in.
                await ObservatoryService.CreateObservatoryAsync(observatory);
                
                // Reload observatories
                var observatories = (await ObservatoryService.GetUserObservatoriesAsync()).ToList();
                // Replaces the session's observatory list, so other pages reading SessionData see
                // the new observatory.
                SessionData.UpdateObservatories(observatories);
                
                // Switching to Complete removes the form and shows the summary built from the same
                // DTO.
                currentStep = SetupStep.Complete;
                ShowToast(localizer["ObservatoryCreatedSuccessfully"], "e-icons e-check", "success");
            }
            catch (Exception ex)
            {
                // Backend errors that mention the time zone are also shown under the time zone
                // field, not only in the toast.
                if (ex.Message.Contains("Timezone", StringComparison.OrdinalIgnoreCase))
                {
                    timezoneValidationMessage = ex.Message;
                }

                // Every failure, time zone related or not, is also shown as an error toast with
                // the raw exception message.
                ShowToast(ex.Message, "e-icons e-close", "error");
            }
            finally
            {
                // Runs after success, after failure and after the missing-time-zone return, so the
                // submit button is always re-enabled.
                isLoading = false;
                StateHasChanged();
            }
        }

        private void GoBack()
        {
            // From any other step the step is left unchanged. The Back button itself is only
            // rendered on the details form.
            if (currentStep == SetupStep.ObservatoryDetails)
            {
                // Back returns to the permission step only in GPS mode. Manual entry goes straight
                // back to the method choice.
                currentStep = useGPS ? SetupStep.GPSPermission : SetupStep.LocationMethod;
            }
            else if (currentStep == SetupStep.GPSPermission)
            {
                // From the permission step, Back always returns to the method choice.
                currentStep = SetupStep.LocationMethod;
            }
            
            StateHasChanged();
        }

        /// <summary>
        /// Unlike GetRedirectTarget, this falls back to the root path rather than the observatory
        /// list.
        /// </summary>
        private void NavigateToApp()
        {
            // Use return URL if provided, otherwise go to main app
            if (!string.IsNullOrEmpty(ReturnUrl) && IsLocalReturnUrl(ReturnUrl))
            {
                Navigation.NavigateTo(ReturnUrl, forceLoad: false);
            }
            else
            {
                Navigation.NavigateTo("/", forceLoad: false);
            }
        }

        /// <summary>
        /// The type argument is not used. The toast reads its message and icon from fields when it
        /// renders, so both are set before it is shown. Nothing is shown before the toast reference
        /// is captured.
        /// </summary>
        private void ShowToast(string message, string icon, string type)
        {
            toastMessage = message;
            toastIcon = icon;
            // The null-conditional call does nothing until the reference is captured. The message
            // and icon fields are still updated either way.
            toastObj?.ShowAsync();
        }

        /// <summary>
        /// Maps the stored value, which may be an IANA or a Windows id, back to the TimeZoneInfo.Id
        /// that the combo box uses as its value. An unknown or empty value gives an empty string,
        /// which shows no selection.
        /// </summary>
        private string SelectedTimezoneId
        {
            get
            {
                // An empty or whitespace stored value shows no selection without searching the
                // list.
                if (string.IsNullOrWhiteSpace(observatory.Timezone))
                    return string.Empty;

                // Match by IANA ID or Windows ID
                return (SessionData.AvailableTimeZones?.FirstOrDefault(tz =>
                    TimeZoneService.GetIanaId(tz) == observatory.Timezone ||
                    tz.Id == observatory.Timezone)?.Id) ?? string.Empty;
            }
            set
            {
                // Any new choice clears a previous time zone error.
                timezoneValidationMessage = null;

                // Clearing the combo stores an empty string, which SaveObservatory then rejects as
                // a missing time zone.
                if (string.IsNullOrWhiteSpace(value))
                {
                    observatory.Timezone = string.Empty;
                    return;
                }

                // A value that is not found in the list, or a null list, is stored as given
                // without conversion.
                var tz = SessionData.AvailableTimeZones?.FirstOrDefault(tz => tz.Id == value);
                // Always store as IANA format in the database
                observatory.Timezone = tz != null ? TimeZoneService.GetIanaId(tz) : value;
            }
        }

        private Task OnTimezoneChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, System.TimeZoneInfo> args)
        {
            // ItemData is null when the selection is cleared, and in that case the stored time
            // zone is left as it is.
            if (args.ItemData != null)
            {
                // Always store as IANA format in the database
                observatory.Timezone = TimeZoneService.GetIanaId(args.ItemData);
                // Clears the inline error as soon as a listed zone is picked, so the old message
                // disappears on the next render.
                timezoneValidationMessage = null;
            }

            // No asynchronous work is done. A completed task satisfies the callback's
            // Task-returning signature.
            return Task.CompletedTask;
        }
    }
}
