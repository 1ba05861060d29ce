/*
 * Blazor page that lists the signed-in user's client licenses and lets them add, edit, delete and
 * copy them, and buy or change paid client slots. On start it picks grid or list view from a
 * stored preference, which defaults to grid on desktop and list on mobile. It then runs
 * LoadDataAsync, which fills the license list and the subscription that drive paging, the slot
 * panel and the CanCreateMoreLicenses limit. Adding and editing go through an
 * EditClientConfigurationDialog whose Saved callback reloads the data. Deleting is split between
 * DeleteLicense, which stores the pending license and opens a yes/no dialog, and
 * OnYesNoDialogClose, which performs the delete. Slot changes and purchases send the browser to a
 * URL returned by the subscription service.
 */
using System.Linq.Expressions;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Client;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Api.Subscription;
using Blazor.Services.View.Events.Interfaces;
using Blazor.Services.View.Logic.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Pages.Settings.General;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.Common;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.Users;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Lists;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Notifications;
using ChangeEventArgs = Syncfusion.Blazor.DropDowns.ChangeEventArgs<System.Guid?, Shared.Model.DTO.Client.ClientLicenseDto>;
using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;

namespace Blazor.UI.RCL.Components.Pages.Client
{
    /// <summary>
    /// The Authorize attribute turns away unauthenticated users at the route. All markup is built
    /// by hand in BuildRenderTree, so each sequence number is a fixed position that the diff uses
    /// to match frames between renders.
    /// </summary>
    [Authorize]
    [Route("/client/configuration")]
    public class ClientConfiguration : ApplicationComponentBase
    {
        /// <summary>
        /// Used only by CopyToClipboard to put a license key on the clipboard.
        /// </summary>
        [Inject]
        private IClipboardService ClipboardService { get; set; }

        /// <summary>
        /// Sets the initial view: mobile platforms default to the list view and desktops to the
        /// grid.
        /// </summary>
        [Inject]
        private IPlatformDetectionService PlatformDetectionService { get; set; }

        /// <summary>
        /// Stores the grid/list choice under the key "ClientConfigurationIsGridView", which both
        /// OnInitializedAsync and OnGridViewChanged must use.
        /// </summary>
        [Inject]
        private UserPreferenceService UserPreferenceService { get; set; }
        [Inject]
        private INotificationEventService NotificationService { get; set; }
        /// <summary>
        /// Shared session cache. It supplies a cached subscription before the API answers, receives
        /// the fresh subscription once it arrives, and provides the observatory and equipment
        /// lists.
        /// </summary>
        [Inject]
        private SessionData SessionData { get; set; }
        [Inject]
        private IErrorHandlerService ErrorHandler { get; set; }
        /// <summary>
        /// Its current Uri is passed to the billing session calls as the address to come back to.
        /// </summary>
        [Inject]
        private NavigationManager Navigation { get; set; }
        /// <summary>
        /// Used only to call the browser's window.open with "_self", which replaces the current
        /// page with a billing URL.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        [Inject]
        private ISubscriptionApiService SubscriptionService { get; set; }
        [Inject]
        private IEquipmentApiService EquipmentApi { get; set; }
        [Inject]
        private IObservatoryApiService ObservatoryApi { get; set; }
        /// <summary>
        /// Loads the per-license configuration in LoadConfigurationForLicense.
        /// </summary>
        [Inject]
        private IClientConfigurationApiService ClientConfigApi { get; set; }
        /// <summary>
        /// Lists and deletes licenses; its result is the single source for _licenses.
        /// </summary>
        [Inject]
        private IClientLicenseApiService ClientLicenseApi { get; set; }
        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; }
        /// <summary>
        /// Starts true so the first render shows the spinner until LoadDataAsync finishes; the
        /// finally block there resets it even when loading fails.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// The initial true is overwritten in OnInitializedAsync by the stored preference or the
        /// platform default.
        /// </summary>
        private bool IsGridView = true;
        /// <summary>
        /// Holds the full, unpaged license list. The grid and list only ever see the slice from
        /// _pagedLicenses.
        /// </summary>
        private List<ClientLicenseDto> _licenses = new();
        private List<ObservatoryDto> _observatories = new();
        private List<EquipmentDto> _equipment = new();
        /// <summary>
        /// Holds the configuration for the selected license. LoadConfigurationForLicense always
        /// sets it to a non-null value, even when the API call fails.
        /// </summary>
        private ClientConfigurationDto _configuration = new();

        /// <summary>
        /// After each load this is the first license's id. OnClientConfigurationSavedAsync switches
        /// it to the license that was just saved.
        /// </summary>
        private Guid? _selectedLicenseId;
        private ClientLicenseDto _selectedLicense;
        /// <summary>
        /// The license waiting for the yes/no answer. OnYesNoDialogClose clears it on every path,
        /// so an old choice never carries over to the next dialog.
        /// </summary>
        private ClientLicenseDto _licenseToDelete;
        /// <summary>
        /// Both dialog references are filled by AddComponentReferenceCapture during rendering and
        /// stay null until the first render completes.
        /// </summary>
        private DialogYesNo _dialogYesNo;
        private EditClientConfigurationDialog _editClientConfigurationDialog;
        /// <summary>
        /// Null when neither the session cache nor the API supplied a subscription. A null
        /// subscription makes CanCreateMoreLicenses true and hides the slot panel.
        /// </summary>
        private UserSubscriptionDto _subscription;
        /// <summary>
        /// The next two flags are set while a billing request is in flight. They disable the
        /// matching button and change its label to "Opening...".
        /// </summary>
        private bool _isOpeningClientSlotBilling;
        private bool _isPurchasingAdditionalClientSlots;
        /// <summary>
        /// Passed to the yes/no dialog as its Content parameter. DeleteLicense fills it with the
        /// confirmation prompt.
        /// </summary>
        private string _yesNoContent = "";

        /// <summary>
        /// Paging is 1-based and done in memory here, not by the grid. OnPageChanged updates both
        /// values from the pagination component.
        /// </summary>
        private int _currentPage = 1;
        private int _pageSize = 10;
        /// <summary>
        /// The slot total the user types into the slot panel. LoadDataAsync resets it to the larger
        /// of included and total slots.
        /// </summary>
        private int _desiredTotalClientSlots = 2;
        /// <summary>
        /// Only "month" or "year" can be picked, and only lifetime subscriptions see the selector.
        /// Otherwise the value is the subscription's own interval if it has one, or "month".
        /// </summary>
        private string _additionalClientBillingInterval = "month";

        /// <summary>
        /// Rounds up so a partial last page counts. For example, 23 licenses with page size 10
        /// gives 23 / 10 = 2.3, which becomes 3 pages.
        /// </summary>
        private int _totalPages => (int)Math.Ceiling((double)_licenses.Count / _pageSize);
        /// <summary>
        /// Rebuilt on each access. Page 3 with size 10 skips 20 items and takes up to 10, so 23
        /// licenses leave items 21 to 23 on that page.
        /// </summary>
        private List<ClientLicenseDto> _pagedLicenses => _licenses
            .Skip((_currentPage - 1) * _pageSize)
            .Take(_pageSize)
            .ToList();

        /// <summary>
        /// Creation is blocked only when a subscription exists, has billing enabled and reports no
        /// free client slot. The Add button, the limit warning and ShowCreateLicenseDialog all read
        /// this one value.
        /// </summary>
        private bool CanCreateMoreLicenses =>
            _subscription == null ||
            !_subscription.BillingEnabled ||
            _subscription.HasAvailableClientSlot;

        /// <summary>
        /// Layout: the toolbar, then either a spinner or the license card. The card holds the slot
        /// panel, the grid or list, and the pagination. Both dialogs are rendered outside the
        /// container on every pass, including while loading, so their references are already
        /// captured when a button is clicked.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // The dialogs are positioned against this element through the
            // "#client-config-container" selector, so the id and the selectors must stay in step.
            builder.AddAttribute(1, "id", "client-config-container");
            builder.AddAttribute(2, "class", "am-settings-shell am-settings-surface");
            // The toolbar opens its own region, so its sequence numbers start again at 0 without
            // clashing with the numbers in this method.
            RenderToolbar(builder);

            if (_loading)
            {
                builder.AddMarkupContent(3, "<div class=\"text-center p-5\"><div class=\"spinner spinner-lg mx-auto\"></div></div>");
            }
            else
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "am-settings-collection");
                builder.OpenElement(6, "section");
                builder.AddAttribute(7, "class", "am-card p-5");
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "am-card__header !p-0");
                builder.OpenElement(10, "div");
                builder.OpenElement(11, "h3");
                builder.AddAttribute(12, "class", "text-lg font-semibold text-slate-900 dark:text-white");
                builder.AddMarkupContent(13, "<i class=\"e-icons e-key mr-2\"></i>");
                builder.AddContent(14, localizer["LicenseManagement"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "mt-5");

                // The slot panel is skipped when there is no subscription or billing is off, so
                // RenderClientSlots can read _subscription without a null check.
                if (_subscription?.BillingEnabled == true)
                {
                    RenderClientSlots(builder);
                }

                // Pagination appears only with at least one license, which keeps _totalPages from
                // being shown as zero pages.
                if (_licenses?.Any() == true)
                {
                    if (IsGridView)
                    {
                        RenderLicenseGrid(builder);
                    }
                    else
                    {
                        RenderLicenseList(builder);
                    }

                    // Pagination gets the full count and page total but reports back only through
                    // OnPageChanged. The grid and list re-slice through _pagedLicenses on the next
                    // render.
                    builder.OpenComponent<PaginationComponent>(17);
                    builder.AddAttribute(18, "CurrentPage", _currentPage);
                    builder.AddAttribute(19, "CurrentPageSize", _pageSize);
                    builder.AddAttribute(20, "TotalCount", _licenses.Count);
                    builder.AddAttribute(21, "TotalPages", _totalPages);
                    builder.AddAttribute(22, "OnPageChanged", EventCallback.Factory.Create<(int, int)>(this, OnPageChanged));
                    builder.AddAttribute(23, "CompactMode", true);
                    builder.AddAttribute(24, "ItemTypeName", localizer["Clients"].Value);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<SfMessage>(25);
                    builder.AddAttribute(26, "Severity", MessageSeverity.Info);
                    builder.AddAttribute(27, "ChildContent", (RenderFragment)(message =>
                    {
                        message.AddContent(28, localizer["NoLicensesAvailable"].Value);
                    }));
                    builder.CloseComponent();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // This closes the container div. Everything after it sits outside the id target.
            builder.CloseElement();

            builder.OpenComponent<EditClientConfigurationDialog>(29);
            builder.AddAttribute(30, "TargetSelector", "#client-config-container");
            builder.AddAttribute(31, "Saved", EventCallback.Factory.Create<Guid>(this, OnClientConfigurationSavedAsync));
            // The capture runs after the frame is applied and stores the live component instance,
            // which ShowCreateLicenseDialog and EditConfiguration call into.
            builder.AddComponentReferenceCapture(32, value => _editClientConfigurationDialog = (EditClientConfigurationDialog)value);
            builder.CloseComponent();

            builder.OpenComponent<DialogYesNo>(33);
            builder.AddAttribute(34, "Target", "#client-config-container");
            builder.AddAttribute(35, "Content", _yesNoContent);
            // The dialog reports true or false. Only true, together with a pending license, leads
            // to a delete.
            builder.AddAttribute(36, "OnClose", EventCallback.Factory.Create<bool>(this, OnYesNoDialogClose));
            builder.AddComponentReferenceCapture(37, value => _dialogYesNo = (DialogYesNo)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the page title, the grid/list switch and the Add Client button inside its own
        /// render region.
        /// </summary>
        private void RenderToolbar(RenderTreeBuilder builder)
        {
            builder.OpenRegion(0);
            builder.OpenElement(1, "section");
            builder.AddAttribute(2, "class", "am-card am-card--soft am-settings-toolbar");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "am-settings-toolbar__heading");
            builder.OpenElement(5, "h2");
            builder.AddAttribute(6, "class", "am-settings-toolbar__title");
            builder.AddContent(7, localizer["ClientConfiguration"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(8, "<p class=\"am-settings-toolbar__subtitle\">Manage client licenses, assigned observatories, equipment, automation settings, and notification targets.</p>");
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "am-settings-toolbar__actions");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "am-settings-toolbar__toggle");
            builder.AddMarkupContent(13, "<span class=\"am-settings-toolbar__toggle-label\">View</span>");
            builder.OpenComponent<GridListSwitch>(14);
            // The switch reflects IsGridView, and changes go through OnGridViewChanged, which also
            // saves the preference.
            builder.AddAttribute(15, "Checked", IsGridView);
            builder.AddAttribute(16, "CheckedChanged", EventCallback.Factory.Create<bool>(this, OnGridViewChanged));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "am-primary-btn inline-flex items-center gap-2 rounded-xl px-4 py-2 text-sm font-medium disabled:cursor-not-allowed disabled:opacity-60");
            // When false, Blazor leaves the disabled attribute out entirely.
            // ShowCreateLicenseDialog still checks the limit again in case the click reaches it
            // anyway.
            builder.AddAttribute(20, "disabled", !CanCreateMoreLicenses);
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowCreateLicenseDialog));
            builder.AddMarkupContent(22, "<i class=\"e-icons e-plus\"></i> Add Client");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shows slot usage and at most one slot control. If the subscription allows both, the
        /// management "Review" control wins over "Purchase". Callers must only invoke this when
        /// _subscription is non-null.
        /// </summary>
        private void RenderClientSlots(RenderTreeBuilder builder)
        {
            builder.OpenRegion(0);
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "am-card am-card--soft mb-4 p-4");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "flex flex-col gap-3 lg:flex-row lg:items-end lg:justify-between");

            builder.OpenElement(5, "div");
            builder.AddMarkupContent(6, "<div class=\"text-sm font-medium text-gray-900 dark:text-gray-100\">Client Slots</div>");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "text-xs text-gray-500 dark:text-gray-400 mt-1");
            // Reads as "used / total used (includes N free)". For example, 3, 5 and 2 render "3 /
            // 5 used (includes 2 free)".
            builder.AddContent(9, _subscription.UsedClientSlots);
            builder.AddContent(10, " / ");
            builder.AddContent(11, _subscription.TotalClientSlots);
            builder.AddContent(12, " used (includes ");
            builder.AddContent(13, _subscription.IncludedClientSlots);
            builder.AddContent(14, " free)");
            builder.CloseElement();

            if (_subscription.AdditionalClientSlots > 0)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "text-xs text-gray-500 dark:text-gray-400 mt-1");
                builder.AddContent(17, _subscription.AdditionalClientSlots);
                builder.AddContent(18, " paid extra ");
                // The price suffix needs both an amount and a non-blank interval. The "0.##"
                // format drops trailing zeros, so 4.50 prints as "4.5" and 5.00 as "5".
                if (_subscription.AdditionalClientSlotPriceAmount.HasValue && !string.IsNullOrWhiteSpace(_subscription.AdditionalClientSlotInterval))
                {
                    builder.OpenElement(19, "span");
                    builder.AddContent(20, " at ");
                    builder.AddContent(21, _subscription.AdditionalClientSlotPriceAmount.Value.ToString("0.##"));
                    builder.AddContent(22, " ");
                    builder.AddContent(23, _subscription.AdditionalClientSlotCurrency);
                    builder.AddContent(24, " / ");
                    builder.AddContent(25, _subscription.AdditionalClientSlotInterval);
                    builder.AddContent(26, " each");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Billing is on in this method, so this warning appears only when the subscription has
            // no available client slot.
            if (!CanCreateMoreLicenses)
            {
                builder.AddMarkupContent(27, "<div class=\"text-xs text-amber-600 dark:text-amber-300 mt-2\">Client limit reached. Add more client slots before creating another client.</div>");
            }
            builder.CloseElement();

            if (_subscription.CanManageClientSlots)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "flex flex-col gap-2");
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "flex flex-col sm:flex-row gap-2 sm:items-center");

                builder.OpenComponent<InputNumber<int>>(32);
                builder.AddAttribute(33, "class", "am-native-control w-full sm:w-28");
                builder.AddAttribute(34, "Value", _desiredTotalClientSlots);
                builder.AddAttribute(35, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _desiredTotalClientSlots = value));
                // InputBase-derived inputs need a ValueExpression to identify the bound field. The
                // ValueChanged lambda writes back into the same field.
                builder.AddAttribute(36, "ValueExpression", (Expression<Func<int>>)(() => _desiredTotalClientSlots));
                builder.CloseComponent();

                builder.OpenComponent<SfButton>(37);
                builder.AddAttribute(38, "CssClass", "am-action-btn");
                builder.AddAttribute(39, "Disabled", _isOpeningClientSlotBilling);
                // OpenClientSlotManagementAsync clamps the typed total to at least the included
                // slots before asking for a portal session.
                builder.AddAttribute(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenClientSlotManagementAsync));
                builder.AddAttribute(41, "ChildContent", (RenderFragment)(button =>
                {
                    button.AddContent(42, _isOpeningClientSlotBilling ? "Opening..." : "Review");
                }));
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
            }
            else if (_subscription.CanPurchaseAdditionalClientSlots)
            {
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "flex flex-col gap-2");

                builder.OpenComponent<InputNumber<int>>(45);
                builder.AddAttribute(46, "class", "am-native-control w-full sm:w-28");
                builder.AddAttribute(47, "Value", _desiredTotalClientSlots);
                builder.AddAttribute(48, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _desiredTotalClientSlots = value));
                builder.AddAttribute(49, "ValueExpression", (Expression<Func<int>>)(() => _desiredTotalClientSlots));
                builder.CloseComponent();

                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "flex flex-col sm:flex-row gap-2 sm:items-center");

                // Only lifetime subscriptions choose a billing interval here. Other subscriptions
                // buy at the interval LoadDataAsync copied from the subscription.
                if (_subscription.IsLifetime)
                {
                    builder.OpenComponent<InputSelect<string>>(52);
                    builder.AddAttribute(53, "class", "am-native-control w-full sm:w-36");
                    builder.AddAttribute(54, "Value", _additionalClientBillingInterval);
                    builder.AddAttribute(55, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _additionalClientBillingInterval = value));
                    builder.AddAttribute(56, "ValueExpression", (Expression<Func<string>>)(() => _additionalClientBillingInterval));
                    builder.AddAttribute(57, "ChildContent", (RenderFragment)(select =>
                    {
                        select.AddMarkupContent(58, "<option value=\"month\">Monthly</option>");
                        select.AddMarkupContent(59, "<option value=\"year\">Yearly</option>");
                    }));
                    builder.CloseComponent();
                }

                builder.OpenComponent<SfButton>(60);
                builder.AddAttribute(61, "CssClass", "am-action-btn");
                builder.AddAttribute(62, "Disabled", _isPurchasingAdditionalClientSlots);
                builder.AddAttribute(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PurchaseAdditionalClientSlotsAsync));
                builder.AddAttribute(64, "ChildContent", (RenderFragment)(button =>
                {
                    button.AddContent(65, _isPurchasingAdditionalClientSlots ? "Opening..." : "Purchase");
                }));
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Sorting is on but paging is off, because the data source is already the current page. A
        /// sort therefore reorders only the rows on that page.
        /// </summary>
        private void RenderLicenseGrid(RenderTreeBuilder builder)
        {
            builder.OpenRegion(0);
            builder.OpenComponent<SfGrid<ClientLicenseDto>>(1);
            builder.AddAttribute(2, "DataSource", _pagedLicenses);
            builder.AddAttribute(3, "AllowPaging", false);
            builder.AddAttribute(4, "AllowSorting", true);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<GridColumns>(6);
                grid.AddAttribute(7, "ChildContent", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<GridColumn>(8);
                    columns.AddAttribute(9, "Field", "ClientName");
                    columns.AddAttribute(10, "HeaderText", localizer["ClientName"].Value);
                    columns.AddAttribute(11, "Width", "120");
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(12);
                    columns.AddAttribute(13, "Field", "LicenseKey");
                    columns.AddAttribute(14, "HeaderText", localizer["LicenseKey"].Value);
                    columns.AddAttribute(15, "Width", "180");
                    columns.AddAttribute(16, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        // Template cells receive the row as object, so it is cast back to
                        // ClientLicenseDto. The button lambda captures this row's key.
                        var license = context as ClientLicenseDto;
                        cell.OpenElement(17, "div");
                        cell.AddAttribute(18, "class", "d-flex align-items-center gap-2");
                        cell.OpenElement(19, "code");
                        cell.AddAttribute(20, "class", "small");
                        cell.AddContent(21, license.LicenseKey);
                        cell.CloseElement();
                        cell.OpenComponent<SfButton>(22);
                        cell.AddAttribute(23, "IconCss", "e-icons e-copy");
                        cell.AddAttribute(24, "CssClass", "am-action-btn am-action-btn--icon");
                        cell.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyToClipboard(license.LicenseKey)));
                        cell.CloseComponent();
                        cell.CloseElement();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(26);
                    columns.AddAttribute(27, "HeaderText", "Assigned to PC");
                    columns.AddAttribute(28, "Width", "90");
                    columns.AddAttribute(29, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Justify);
                    columns.AddAttribute(30, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        // Any non-empty MachineId counts as assigned to a PC.
                        if (!string.IsNullOrEmpty((context as ClientLicenseDto).MachineId))
                        {
                            cell.AddMarkupContent(31, "<span class=\"text-green-600 font-medium\">Yes</span>");
                        }
                        else
                        {
                            cell.AddMarkupContent(32, "<span class=\"text-gray-400\">No</span>");
                        }
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(33);
                    columns.AddAttribute(34, "Field", "ObservatoryName");
                    columns.AddAttribute(35, "HeaderText", localizer["Observatory"].Value);
                    columns.AddAttribute(36, "Width", "120");
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(37);
                    columns.AddAttribute(38, "Field", "EquipmentName");
                    columns.AddAttribute(39, "HeaderText", localizer["Equipment"].Value);
                    columns.AddAttribute(40, "Width", "120");
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(41);
                    columns.AddAttribute(42, "Field", "ImagingSoftware");
                    columns.AddAttribute(43, "HeaderText", localizer["ImagingSoftware"].Value);
                    columns.AddAttribute(44, "Width", "80");
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(45);
                    columns.AddAttribute(46, "Field", "IsActive");
                    columns.AddAttribute(47, "HeaderText", localizer["Status"].Value);
                    columns.AddAttribute(48, "Width", "80");
                    columns.AddAttribute(49, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var isActive = (context as ClientLicenseDto).IsActive;
                        cell.OpenComponent<SfChip>(50);
                        cell.AddAttribute(51, "ChildContent", (RenderFragment)(chip =>
                        {
                            chip.OpenComponent<ChipItems>(52);
                            chip.AddAttribute(53, "ChildContent", (RenderFragment)(items =>
                            {
                                items.OpenComponent<ChipItem>(54);
                                items.AddAttribute(55, "Text", isActive ? "Enabled" : "Disabled");
                                items.AddAttribute(56, "CssClass", isActive ? "e-success" : "e-danger");
                                items.CloseComponent();
                            }));
                            chip.CloseComponent();
                        }));
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(57);
                    columns.AddAttribute(58, "Field", "LastSeenAt");
                    columns.AddAttribute(59, "HeaderText", localizer["LastSeen"].Value);
                    columns.AddAttribute(60, "Width", "120");
                    columns.AddAttribute(61, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var license = context as ClientLicenseDto;
                        if (license.LastSeenAt.HasValue)
                        {
                            cell.OpenElement(62, "span");
                            // The age is measured against DateTime.UtcNow and worded by
                            // GetTimeAgo.
                            cell.AddContent(63, GetTimeAgo(DateTime.UtcNow - license.LastSeenAt.Value));
                            cell.CloseElement();
                        }
                        else
                        {
                            cell.AddMarkupContent(64, "<span>-</span>");
                        }
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(65);
                    columns.AddAttribute(66, "HeaderText", localizer["Actions"].Value);
                    columns.AddAttribute(67, "Width", "150");
                    columns.AddAttribute(68, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var license = context as ClientLicenseDto;
                        cell.OpenElement(69, "div");
                        cell.AddAttribute(70, "class", "d-flex gap-1");
                        cell.OpenComponent<SfButton>(71);
                        cell.AddAttribute(72, "IconCss", "e-icons e-edit");
                        cell.AddAttribute(73, "CssClass", "am-action-btn am-action-btn--icon");
                        // Each row's lambda captures its own license. Edit opens the shared dialog
                        // in edit mode, and delete starts the confirmation flow.
                        cell.AddAttribute(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditConfiguration(license)));
                        cell.AddAttribute(75, "title", localizer["Edit"].Value);
                        cell.CloseComponent();
                        cell.OpenComponent<SfButton>(76);
                        cell.AddAttribute(77, "IconCss", "e-icons e-trash");
                        cell.AddAttribute(78, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--danger");
                        cell.AddAttribute(79, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteLicense(license)));
                        cell.AddAttribute(80, "title", localizer["DeleteLicense"].Value);
                        cell.CloseComponent();
                        cell.CloseElement();
                    }));
                    columns.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Card layout of the same page slice as the grid. It uses the null-tolerant Get… helpers
        /// for status, last-seen and assignment, so a null item renders placeholders.
        /// </summary>
        private void RenderLicenseList(RenderTreeBuilder builder)
        {
            builder.OpenRegion(0);
            builder.OpenComponent<SfListView<ClientLicenseDto>>(1);
            builder.AddAttribute(2, "CssClass", "!border-0 e-list-template");
            builder.AddAttribute(3, "DataSource", _pagedLicenses);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(list =>
            {
                list.OpenComponent<ListViewFieldSettings<ClientLicenseDto>>(5);
                // The list view's Id and Text are mapped by property name and must match
                // ClientLicenseDto members.
                list.AddAttribute(6, "Id", "Id");
                list.AddAttribute(7, "Text", "ClientName");
                list.CloseComponent();

                list.OpenComponent<ListViewTemplates<ClientLicenseDto>>(8);
                list.AddAttribute(9, "Template", (RenderFragment<ClientLicenseDto>)(license => card =>
                {
                    card.OpenElement(10, "div");
                    card.AddAttribute(11, "class", "e-card");
                    card.OpenElement(12, "div");
                    card.AddAttribute(13, "class", "e-card-stacked");

                    card.OpenElement(14, "div");
                    card.AddAttribute(15, "class", "e-card-header flex flex-col gap-3 sm:flex-row sm:items-center border-b border-gray-300 dark:border-gray-600");
                    card.OpenElement(16, "div");
                    card.AddAttribute(17, "class", "flex flex-wrap items-center gap-2 min-w-0 e-card-header-title");
                    card.OpenElement(18, "span");
                    card.AddAttribute(19, "class", "text-xl font-medium text-gray-900 dark:text-gray-100");
                    card.AddContent(20, license?.ClientName);
                    card.CloseElement();
                    card.OpenElement(21, "span");
                    card.AddAttribute(22, "class", GetLicenseStatusBadgeClass(license));
                    card.AddContent(23, GetLicenseStatusText(license));
                    card.CloseElement();
                    card.CloseElement();

                    card.OpenElement(24, "div");
                    card.AddAttribute(25, "class", "e-card-sub-title flex self-end sm:self-auto sm:ml-auto gap-2 shrink-0");
                    card.OpenComponent<SfButton>(26);
                    card.AddAttribute(27, "IconCss", "e-icons e-edit");
                    card.AddAttribute(28, "CssClass", "am-action-btn am-action-btn--icon");
                    card.AddAttribute(29, "Type", "button");
                    card.AddAttribute(30, "title", localizer["Edit"].Value);
                    card.AddAttribute(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditConfiguration(license)));
                    card.AddAttribute(32, "role", "button");
                    card.CloseComponent();
                    card.OpenComponent<SfButton>(33);
                    card.AddAttribute(34, "IconCss", "e-icons e-trash");
                    card.AddAttribute(35, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--danger");
                    card.AddAttribute(36, "Type", "button");
                    card.AddAttribute(37, "title", localizer["DeleteLicense"].Value);
                    card.AddAttribute(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteLicense(license)));
                    card.AddAttribute(39, "role", "button");
                    card.CloseComponent();
                    card.CloseElement();
                    card.CloseElement();

                    card.OpenElement(40, "div");
                    card.AddAttribute(41, "class", "e-card-content ml-2 mt-2 space-y-3 !overflow-auto");

                    card.OpenElement(42, "div");
                    card.AddAttribute(43, "class", "flex items-center gap-2 flex-wrap");
                    card.OpenElement(44, "span");
                    card.AddAttribute(45, "class", "text-sm font-medium text-gray-600 dark:text-gray-300");
                    card.AddContent(46, localizer["LicenseKey"].Value);
                    card.AddContent(47, ":");
                    card.CloseElement();
                    card.OpenElement(48, "code");
                    card.AddAttribute(49, "class", "text-sm break-all");
                    card.AddContent(50, license?.LicenseKey);
                    card.CloseElement();
                    card.OpenComponent<SfButton>(51);
                    card.AddAttribute(52, "IconCss", "e-icons e-copy");
                    card.AddAttribute(53, "CssClass", "am-action-btn am-action-btn--icon");
                    // Unlike the text above, this lambda reads license.LicenseKey without a null
                    // check.
                    card.AddAttribute(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyToClipboard(license.LicenseKey)));
                    card.AddAttribute(55, "title", localizer["LicenseKeyCopied"].Value);
                    card.CloseComponent();
                    card.CloseElement();

                    card.OpenElement(56, "div");
                    card.AddAttribute(57, "class", "grid sm:grid-cols-2 lg:grid-cols-4 grid-cols-1 gap-4");
                    card.OpenElement(58, "div");
                    card.OpenComponent<CardLabelValue>(59);
                    card.AddAttribute(60, "Label", localizer["Observatory"].Value);
                    card.AddAttribute(61, "Value", license?.ObservatoryName ?? "-");
                    card.CloseComponent();
                    card.CloseElement();
                    card.OpenElement(62, "div");
                    card.OpenComponent<CardLabelValue>(63);
                    card.AddAttribute(64, "Label", localizer["Equipment"].Value);
                    card.AddAttribute(65, "Value", license?.EquipmentName ?? "-");
                    card.CloseComponent();
                    card.CloseElement();
                    card.OpenElement(66, "div");
                    card.OpenComponent<CardLabelValue>(67);
                    card.AddAttribute(68, "Label", localizer["ImagingSoftware"].Value);
                    card.AddAttribute(69, "Value", license?.ImagingSoftware ?? "-");
                    card.CloseComponent();
                    card.CloseElement();
                    card.OpenElement(70, "div");
                    card.OpenComponent<CardLabelValue>(71);
                    card.AddAttribute(72, "Label", localizer["LastSeen"].Value);
                    card.AddAttribute(73, "Value", GetLastSeenText(license));
                    card.CloseComponent();
                    card.CloseElement();
                    card.CloseElement();

                    card.OpenElement(74, "div");
                    card.AddAttribute(75, "class", "flex flex-wrap gap-2 mt-2");
                    card.OpenElement(76, "span");
                    card.AddAttribute(77, "class", GetAssignedBadgeClass(license));
                    card.AddContent(78, GetAssignedText(license));
                    card.CloseElement();
                    card.CloseElement();

                    card.CloseElement();
                    card.CloseElement();
                    card.CloseElement();
                }));
                list.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Resolves the view before the first data load. For example, a phone with no stored
        /// preference passes isDesktop = false as the fallback and gets the list view.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var isDesktop = !await PlatformDetectionService.IsMobilePlatformAsync();
            var isGridViewPreference =
                await UserPreferenceService.GetPreferenceAsync("ClientConfigurationIsGridView", isDesktop);

            IsGridView = isGridViewPreference;
            await LoadDataAsync();
        }

        private async Task OnGridViewChanged(bool isGridView)
        {
            IsGridView = isGridView;
            // Saves the new choice so the next visit opens in the same view, then re-renders on
            // the component's dispatcher.
            await UserPreferenceService.SetPreferenceAsync("ClientConfigurationIsGridView", isGridView, true);
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Shared by initial load, post-delete and post-save reloads. Errors are reported through
        /// ErrorHandler, and whatever was already assigned before the failure is kept. The paging
        /// position is not changed here.
        /// </summary>
        private async Task LoadDataAsync()
        {
            _loading = true;

            try
            {
                _licenses = await ClientLicenseApi.GetLicensesAsync();
                // The cached subscription is used first, so a failed or null API result still
                // leaves the session's copy in place.
                if (SessionData.HasLoadedSubscription)
                {
                    _subscription = SessionData.CurrentUserSubscription;
                }

                // A non-null fresh subscription replaces the cached one and is written back to the
                // session so other parts share it.
                var subscription = await SubscriptionService.GetSubscriptionAsync();
                if (subscription != null)
                {
                    _subscription = subscription;
                    SessionData.SetCurrentUserSubscription(subscription);
                }

                if (_subscription != null)
                {
                    // Seeds the slot input with the larger of included and total. For example,
                    // included 2 and total 5 gives 5, and included 3 and total 0 gives 3.
                    _desiredTotalClientSlots = Math.Max(_subscription.IncludedClientSlots, _subscription.TotalClientSlots);
                    if (!string.IsNullOrWhiteSpace(_subscription.AdditionalClientSlotInterval))
                    {
                        _additionalClientBillingInterval = _subscription.AdditionalClientSlotInterval;
                    }
                }

                _observatories = SessionData.Observatories;
                _equipment = SessionData.Equipments;

                // Selects the first license and loads its configuration. With no licenses, the
                // selection and configuration keep their earlier values.
                if (_licenses.Any())
                {
                    _selectedLicenseId = _licenses.First().Id;
                    await LoadConfigurationForLicense(_selectedLicenseId.Value);
                }
            }
            catch (Exception ex)
            {
                await ErrorHandler.HandleErrorAsync(localizer["Error"], string.Empty, ex);
            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>
        /// Takes the page number and page size as a tuple from the pagination component and
        /// re-renders so _pagedLicenses is re-sliced.
        /// </summary>
        private Task OnPageChanged((int currentPage, int pageSize) args)
        {
            _currentPage = args.currentPage;
            _pageSize = args.pageSize;
            StateHasChanged();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Always leaves _configuration set. A null API result gives a bare object with only the
        /// license id, while a thrown error gives the fuller default below. _selectedLicense is
        /// null if the id is not in _licenses.
        /// </summary>
        private async Task LoadConfigurationForLicense(Guid licenseId)
        {
            try
            {
                _selectedLicense = _licenses.FirstOrDefault(l => l.Id == licenseId);
                var config = await ClientConfigApi.GetConfigurationByLicenseAsync(licenseId);
                _configuration = config ?? new ClientConfigurationDto { ClientLicenseId = licenseId };
            }
            catch (Exception)
            {
                // Config might not exist, create default
                _configuration = new ClientConfigurationDto
                {
                    ClientLicenseId = licenseId,
                    ImagingSoftware = "NINA",
                    HeartbeatIntervalSeconds = 300,
                    AutoStartSessions = false,
                };
            }
        }

        /// <summary>
        /// A cleared selection, with a null value, is ignored, so the previous configuration stays
        /// loaded.
        /// </summary>
        private async Task OnLicenseChanged(ChangeEventArgs args)
        {
            if (args.Value.HasValue)
            {
                await LoadConfigurationForLicense(args.Value.Value);
            }
        }

        /// <summary>
        /// Checks the slot limit again before opening the dialog, because the button state may be
        /// out of date. When the limit is reached it shows a warning toast and the dialog is not
        /// opened.
        /// </summary>
        private async Task ShowCreateLicenseDialog()
        {
            if (!CanCreateMoreLicenses)
            {
                NotificationService.ShowToast(
                    EToastType.Warning,
                    "Client limit reached. Add more client slots first.",
                    localizer["Error"],
                    5000);
                return;
            }

            // The dialog reference is null before the first render completes, so the click does
            // nothing until then.
            if (_editClientConfigurationDialog != null)
            {
                await _editClientConfigurationDialog.ShowCreateAsync();
            }
        }

        /// <summary>
        /// Only stages the delete. The actual API call happens in OnYesNoDialogClose once the user
        /// confirms.
        /// </summary>
        private void DeleteLicense(ClientLicenseDto license)
        {
            _licenseToDelete = license;
            // Builds the prompt as the localized confirmation text followed by ": " and the client
            // name and "?".
            _yesNoContent = $"{localizer["ConfirmDeleteLicense"]}: {license.ClientName}?";
            _dialogYesNo.Show();
        }

        /// <summary>
        /// Deletes only when the user confirmed and a license is pending. After a success it shows
        /// a toast and reloads everything. Any cancel, success or failure clears the pending
        /// license.
        /// </summary>
        private async Task OnYesNoDialogClose(bool confirmed)
        {
            if (confirmed && _licenseToDelete != null)
            {
                try
                {
                    await ClientLicenseApi.DeleteLicenseAsync(_licenseToDelete.Id);
                    NotificationService.ShowToast(EToastType.Success,
                        localizer["LicenseDeleted"],
                        localizer["Success"]);
                    await LoadDataAsync();
                }
                catch (Exception ex)
                {
                    await ErrorHandler.HandleErrorAsync(localizer["Error"], string.Empty, ex);
                }
                finally
                {
                    _licenseToDelete = null;
                }
            }
            else
            {
                _licenseToDelete = null;
            }
        }

        /// <summary>
        /// The dialog's Saved callback, wired in BuildRenderTree, leads back to
        /// OnClientConfigurationSavedAsync.
        /// </summary>
        private async Task EditConfiguration(ClientLicenseDto license)
        {
            if (_editClientConfigurationDialog != null)
            {
                await _editClientConfigurationDialog.ShowEditAsync(license);
            }
        }

        /// <summary>
        /// LoadDataAsync selects the first license, so this step then switches to the saved license
        /// if it still exists and loads that license's configuration instead.
        /// </summary>
        private async Task OnClientConfigurationSavedAsync(Guid clientLicenseId)
        {
            await LoadDataAsync();
            if (_licenses.Any(l => l.Id == clientLicenseId))
            {
                _selectedLicenseId = clientLicenseId;
                await LoadConfigurationForLicense(clientLicenseId);
            }
        }

        /// <summary>
        /// A clipboard failure shows the exception message in an error toast instead of going
        /// through ErrorHandler.
        /// </summary>
        private async Task CopyToClipboard(string text)
        {
            try
            {
                await ClipboardService.SetTextAsync(text);
                NotificationService.ShowToast(EToastType.Success,
                    localizer["LicenseKeyCopied"],
                    localizer["Success"]);
            }
            catch (Exception ex)
            {
                NotificationService.ShowToast(EToastType.Error,
                    ex.Message,
                    localizer["Error"]);
            }
        }

        /// <summary>
        /// Buckets a time span with truncation. Under 5 minutes, including negative spans, gives
        /// "just now". Under an hour gives minutes, so 45 minutes shows 45. Under a day gives
        /// hours, so 90 minutes gives TotalHours 1.5, shown as 1. Anything longer gives days.
        /// </summary>
        private string GetTimeAgo(TimeSpan timeSince)
        {
            if (timeSince.TotalMinutes < 5)
            {
                return localizer["JustNow"];
            }
            else if (timeSince.TotalHours < 1)
            {
                return string.Format(localizer["MinutesAgo"], (int)timeSince.TotalMinutes);
            }
            else if (timeSince.TotalDays < 1)
            {
                return string.Format(localizer["HoursAgo"], (int)timeSince.TotalHours);
            }
            else
            {
                return string.Format(localizer["DaysAgo"], (int)timeSince.TotalDays);
            }
        }

        private async Task OpenClientSlotManagementAsync()
        {
            if (_subscription == null)
            {
                return;
            }

            // Never asks for fewer than the included slots. For example, included 2 and typed 1
            // gives 2. If that equals the current total, for example total 5 and typed 5, there is
            // nothing to change and an info toast is shown instead.
            var targetSlots = Math.Max(_subscription.IncludedClientSlots, _desiredTotalClientSlots);
            if (targetSlots == _subscription.TotalClientSlots)
            {
                NotificationService.ShowToast(
                    EToastType.Info,
                    "Choose a different total client slot count first.",
                    localizer["Info"],
                    5000);
                return;
            }

            _isOpeningClientSlotBilling = true;
            try
            {
                // Passes the current page address along with the slot target. Only a non-blank
                // PortalUrl leads to navigation, and a null session ends with no message.
                var portalSession = await SubscriptionService.CreateClientSlotManagementSessionAsync(targetSlots, Navigation.Uri);
                if (portalSession != null && !string.IsNullOrWhiteSpace(portalSession.PortalUrl))
                {
                    // Opening with "_self" replaces this page instead of opening a new tab.
                    await JSRuntime.InvokeVoidAsync("open", portalSession.PortalUrl, "_self");
                }
            }
            catch (Exception ex)
            {
                await ErrorHandler.HandleErrorAsync(localizer["Error"], string.Empty, ex);
            }
            finally
            {
                _isOpeningClientSlotBilling = false;
            }
        }

        /// <summary>
        /// Unlike slot management, the typed total is sent without being clamped or compared with
        /// the current total. The billing interval goes along with it.
        /// </summary>
        private async Task PurchaseAdditionalClientSlotsAsync()
        {
            if (_subscription == null)
            {
                return;
            }

            _isPurchasingAdditionalClientSlots = true;
            try
            {
                var currentUrl = Navigation.Uri;
                // The current page address is passed for both URL arguments, so the browser comes
                // back here either way. Only a non-blank CheckoutUrl triggers navigation.
                var checkoutSession = await SubscriptionService.CreateAdditionalClientCheckoutSessionAsync(
                    _desiredTotalClientSlots,
                    _additionalClientBillingInterval,
                    currentUrl,
                    currentUrl);
                if (checkoutSession != null && !string.IsNullOrWhiteSpace(checkoutSession.CheckoutUrl))
                {
                    await JSRuntime.InvokeVoidAsync("open", checkoutSession.CheckoutUrl, "_self");
                }
            }
            catch (Exception ex)
            {
                await ErrorHandler.HandleErrorAsync(localizer["Error"], string.Empty, ex);
            }
            finally
            {
                // Reset in finally so the Purchase button re-enables after an error or a null
                // session.
                _isPurchasingAdditionalClientSlots = false;
            }
        }
        /// <summary>
        /// Returns "-" for a null license or a missing timestamp; otherwise it uses the same UTC
        /// difference and GetTimeAgo wording as the grid column.
        /// </summary>
        private string GetLastSeenText(ClientLicenseDto license)
        {
            if (license?.LastSeenAt == null)
                return "-";

            return GetTimeAgo(DateTime.UtcNow - license.LastSeenAt.Value);
        }

        /// <summary>
        /// A null license or an inactive one both read as "Disabled". GetLicenseStatusBadgeClass
        /// uses the same test to pick green or red.
        /// </summary>
        private string GetLicenseStatusText(ClientLicenseDto license)
        {
            return license?.IsActive == true
                ? "Enabled"
                : "Disabled";
        }

        private string GetLicenseStatusBadgeClass(ClientLicenseDto license)
        {
            return license?.IsActive == true
                ? "px-2 py-0.5 text-xs font-medium bg-green-100 text-green-800 dark:bg-green-900 dark:text-green-200 rounded-full"
                : "px-2 py-0.5 text-xs font-medium bg-red-100 text-red-800 dark:bg-red-900 dark:text-red-200 rounded-full";
        }

        /// <summary>
        /// A null, empty or whitespace-only MachineId means "Not assigned". GetAssignedBadgeClass
        /// uses the same test to choose the grey or blue badge.
        /// </summary>
        private string GetAssignedText(ClientLicenseDto license)
        {
            return string.IsNullOrWhiteSpace(license?.MachineId)
                ? "Not assigned"
                : "Assigned to PC";
        }

        private string GetAssignedBadgeClass(ClientLicenseDto license)
        {
            return string.IsNullOrWhiteSpace(license?.MachineId)
                ? "px-2 py-1 text-xs font-medium bg-gray-100 text-gray-600 dark:bg-gray-800 dark:text-gray-300 rounded-full"
                : "px-2 py-1 text-xs font-medium bg-blue-50 text-blue-700 dark:bg-blue-900 dark:text-blue-200 rounded-full";
        }
    }
}
