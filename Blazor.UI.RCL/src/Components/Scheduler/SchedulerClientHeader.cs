/*
 * Renders a scheduler header that lets the user pick a client, see that client's status and setup,
 * and choose or edit a default scheduler configuration. All data arrives through parameters, and
 * every user action is passed out through event callbacks. The component never assigns the
 * selected client or configuration itself, so what it shows changes only when its owner supplies
 * new parameter values. Below the large breakpoint the client is picked from a dropdown; at and
 * above it, from a row of pill buttons. Two private flags decide at which widths the details cards
 * appear, and small helpers map a client's online flag, state and heartbeat time to CSS classes
 * and short labels.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Scheduler
{
    public class SchedulerClientHeader : Blazor.UI.RCL.Services.ApplicationComponentBase
    {
        /// <summary>
        /// Set by the small-screen Details button. It controls whether the details cards are
        /// visible below the large breakpoint, via the classes chosen in GetDetailsGridClass.
        /// </summary>
        private bool _showMobileDetails;
        /// <summary>
        /// Set by the Details button in the pill row. It controls whether the details cards are
        /// visible at the large breakpoint and above; it is independent of the small-screen flag.
        /// </summary>
        private bool _showDesktopDetails;
        /// <summary>
        /// Builds the markup in a fixed order of numbered frames. Blazor uses these sequence
        /// numbers to match elements between renders, so each must stay constant for its position.
        /// Adding or reordering content means giving the new frames their own numbers rather than
        /// shifting existing ones. Every Open call must be paired with a matching Close, or the
        /// tree structure breaks.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The styles are scoped under the scheduler-client-header class, so they only reach
            // the dropdowns, cards and buttons inside this header. The dark card colours apply
            // either when an ancestor has the dark class or when the header itself carries e-dark.
            __builder.AddMarkupContent(0, "<style>\r\n    .scheduler-client-header .rc-client-select.e-control-wrapper,\r\n    .scheduler-client-header .rc-client-select.e-input-group,\r\n    .scheduler-client-header .rc-client-select.e-ddl.e-input-group {\r\n        min-height: 2.15rem !important;\r\n    }\r\n\r\n    .scheduler-client-header .rc-client-select .e-input-value,\r\n    .scheduler-client-header .rc-client-select .e-input-group-icon,\r\n    .scheduler-client-header .rc-client-select .e-input,\r\n    .scheduler-client-header .rc-client-select input.e-input {\r\n        display: flex;\r\n        align-items: center;\r\n        min-height: 100%;\r\n        font-size: 0.82rem !important;\r\n    }\r\n\r\n    .scheduler-client-header .rc-client-card {\r\n        border: 1px solid rgba(148, 163, 184, 0.18);\r\n        border-radius: 1.2rem;\r\n        background: rgba(255, 255, 255, 0.88);\r\n        box-shadow: 0 12px 28px rgba(15, 23, 42, 0.08);\r\n    }\r\n\r\n    .dark .scheduler-client-header .rc-client-card,\r\n    .scheduler-client-header.e-dark .rc-client-card {\r\n        border-color: rgba(71, 85, 105, 0.62);\r\n        background: rgba(15, 23, 42, 0.7);\r\n    }\r\n\r\n    .scheduler-client-header .rc-client-detail-toggle {\r\n        min-height: 2.2rem;\r\n        border-radius: 999px;\r\n        padding-inline: 0.95rem;\r\n    }\r\n\r\n    .scheduler-client-header .rc-client-screen-action {\r\n        min-height: 2.2rem;\r\n        border-radius: 999px;\r\n        padding-inline: 0.95rem;\r\n    }\r\n</style>\r\n\r\n");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "scheduler-client-header mb-4 px-1.5 py-2");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "flex flex-col gap-3");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "flex flex-col gap-2 lg:flex-row lg:items-start lg:justify-between");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "min-w-0 flex-1");
            // Static heading shown at every width; the control under it switches between the
            // dropdown and the pill row depending on the breakpoint.
            __builder.AddMarkupContent(9, "<div class=\"mb-2 text-[11px] font-semibold uppercase tracking-[0.18em] text-gray-500 dark:text-gray-400\">Client</div>\r\n                ");
            __builder.OpenElement(10, "div");
            // This whole block, dropdown plus Details toggle, is hidden from the large breakpoint
            // up, where the pill row below takes over.
            __builder.AddAttribute(11, "class", "lg:hidden");
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "flex items-center gap-2");
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "min-w-0 flex-1");
            // The dropdown's Value is bound one way from SelectedClientId. A pick does not write
            // the value back locally; it only raises OnMobileClientChanged, and the displayed
            // selection follows the parameter on the next render.
            __builder.OpenComponent<SfDropDownList<Guid?, ClientStatusDto>>(16);
            __builder.AddComponentParameter(17, "Value", SelectedClientId);
            __builder.AddComponentParameter(18, "DataSource", Clients);
            __builder.AddComponentParameter(19, "Placeholder", "Select client");
            __builder.AddComponentParameter(20, "AllowFiltering", false);
            __builder.AddComponentParameter(21, "CssClass", "am-select-control am-select-control--compact rc-client-select w-full");
            __builder.AddAttribute(22, "ChildContent", (RenderFragment)((__builder2) => {
                __builder2.OpenComponent<DropDownListFieldSettings>(23);
                // Field names are matched to ClientStatusDto properties by name. The Guid value
                // the dropdown reports is the client's ClientLicenseId, which is the same id the
                // pill buttons pass to OnClientSelected.
                __builder2.AddComponentParameter(24, "Value", "ClientLicenseId");
                __builder2.AddComponentParameter(25, "Text", "ClientName");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(26, "\r\n                                ");
                __builder2.OpenComponent<DropDownListTemplates<ClientStatusDto>>(27);
                __builder2.AddAttribute(28, "ValueTemplate", (RenderFragment<ClientStatusDto>)((ClientStatusDto client) => (__builder3) => {
                    // The template can be invoked with no item, for example before anything is
                    // selected; in that case it renders nothing, and the dropdown falls back to
                    // its placeholder.
                    if (client != null)
                    {
                        __builder3.OpenElement(29, "div");
                        __builder3.AddAttribute(30, "class", "flex min-w-0 items-center gap-2 pr-2");
                        __builder3.OpenElement(31, "span");
                        __builder3.AddAttribute(32, "class", "h-2.5 w-2.5 shrink-0 rounded-full " + GetClientIndicatorClass(client));
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(33, "\r\n                                                ");
                        __builder3.OpenElement(34, "span");
                        __builder3.AddAttribute(35, "class", "min-w-0 truncate text-sm font-medium text-gray-900 dark:text-gray-100");
                        __builder3.AddContent(36, client.ClientName);
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(37, "\r\n                                                ");
                        __builder3.OpenElement(38, "span");
                        // The badge colour comes from GetStateClass and its label from
                        // GetStateText, so a state missing from GetStateText still gets a badge
                        // showing the enum member's name.
                        __builder3.AddAttribute(39, "class", "shrink-0 rounded-full px-1.5 py-0.5 text-[10px] font-medium " + GetStateClass(client.State));
                        __builder3.AddContent(40, GetStateText(client.State));
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                    }
                }));
                // List rows add a subtitle line under the name, unlike the closed-box template.
                // The subtitle is built by GetClientDropdownSubtitle from the observatory name and
                // heartbeat age.
                __builder2.AddAttribute(41, "ItemTemplate", (RenderFragment<ClientStatusDto>)((ClientStatusDto client) => (__builder3) => {
                    if (client != null)
                    {
                        __builder3.OpenElement(42, "div");
                        __builder3.AddAttribute(43, "class", "flex items-center justify-between gap-3 py-1");
                        __builder3.OpenElement(44, "div");
                        __builder3.AddAttribute(45, "class", "min-w-0 flex items-center gap-2");
                        __builder3.OpenElement(46, "span");
                        __builder3.AddAttribute(47, "class", "h-2.5 w-2.5 shrink-0 rounded-full " + GetClientIndicatorClass(client));
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(48, "\r\n                                                    ");
                        __builder3.OpenElement(49, "div");
                        __builder3.AddAttribute(50, "class", "min-w-0");
                        __builder3.OpenElement(51, "div");
                        __builder3.AddAttribute(52, "class", "truncate text-sm font-medium text-gray-900 dark:text-gray-100");
                        __builder3.AddContent(53, client.ClientName);
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(54, "\r\n                                                        ");
                        __builder3.OpenElement(55, "div");
                        __builder3.AddAttribute(56, "class", "truncate text-[11px] text-gray-500 dark:text-gray-400");
                        __builder3.AddContent(57, GetClientDropdownSubtitle(client));
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(58, "\r\n                                                ");
                        __builder3.OpenElement(59, "span");
                        __builder3.AddAttribute(60, "class", "shrink-0 rounded-full px-1.5 py-0.5 text-[10px] font-medium " + GetStateClass(client.State));
                        __builder3.AddContent(61, GetStateText(client.State));
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                    }
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(62, "\r\n                                ");
                __builder2.OpenComponent<DropDownListEvents<Guid?, ClientStatusDto>>(63);
                // The ValueChange handler forwards only non-null ids, so clearing the dropdown
                // raises no event to the owner.
                __builder2.AddComponentParameter(64, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<Guid?, ClientStatusDto>>(this, OnMobileClientChanged));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(65, "\r\n                        ");
            // This toggle is rendered even when no client is selected. Flipping it then has no
            // visible effect until a client is chosen, but the flag keeps its value for when the
            // cards do appear.
            __builder.OpenElement(66, "button");
            __builder.AddAttribute(67, "type", "button");
            __builder.AddAttribute(68, "class", "am-action-btn rc-client-detail-toggle inline-flex items-center gap-1");
            __builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMobileDetails));
            __builder.OpenElement(70, "span");
            // The label and arrow both read the same flag, so they always agree: Hide with an up
            // arrow when the cards are open below the large breakpoint.
            __builder.AddContent(71, _showMobileDetails ? "Hide" : "Details");
            __builder.CloseElement();
            __builder.AddMarkupContent(72, "\r\n                            ");
            __builder.OpenElement(73, "span");
            __builder.AddAttribute(74, "class", "text-[10px] leading-none");
            __builder.AddContent(75, _showMobileDetails ? "▲" : "▼");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(76, "\r\n                ");
            __builder.OpenElement(77, "div");
            // The pill row is hidden below the large breakpoint and becomes a wrapping flex row
            // from it upward, mirroring the lg:hidden dropdown block above.
            __builder.AddAttribute(78, "class", "hidden flex-wrap gap-1.5 lg:flex");
            // One pill button is rendered per client, in list order. An empty list gives an empty
            // row, apart from the details toggle, which needs a selected client.
            foreach (ClientStatusDto client in Clients)
            {
                __builder.OpenElement(79, "button");
                __builder.AddAttribute(80, "type", "button");
                // Highlights the pill whose id equals SelectedClientId; all other pills get the
                // neutral style.
                __builder.AddAttribute(81, "class", GetClientPillClass(client.ClientLicenseId));
                // Each iteration captures its own client, so every button's click passes that
                // button's ClientLicenseId rather than the last one in the list.
                __builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClientSelected(client.ClientLicenseId)));
                __builder.AddAttribute(83, "title", client.ClientName);
                __builder.OpenElement(84, "span");
                __builder.AddAttribute(85, "class", "w-2 h-2 rounded-full flex-shrink-0 " + GetClientIndicatorClass(client));
                __builder.CloseElement();
                __builder.AddMarkupContent(86, "\r\n                            ");
                __builder.OpenElement(87, "span");
                __builder.AddAttribute(88, "class", "truncate max-w-[120px]");
                __builder.AddContent(89, client.ClientName);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // The desktop Details toggle sits inside the pill row, so it shows only at the large
            // breakpoint and above, and only once the owner has supplied a SelectedClient.
            if (SelectedClient != null)
            {
                __builder.OpenElement(90, "button");
                __builder.AddAttribute(91, "type", "button");
                __builder.AddAttribute(92, "class", "am-action-btn rc-client-detail-toggle inline-flex items-center gap-1");
                __builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDesktopDetails));
                __builder.OpenElement(94, "span");
                __builder.AddContent(95, _showDesktopDetails ? "Hide" : "Details");
                __builder.CloseElement();
                __builder.AddMarkupContent(96, "\r\n                            ");
                __builder.OpenElement(97, "span");
                __builder.AddAttribute(98, "class", "text-[10px] leading-none");
                __builder.AddContent(99, _showDesktopDetails ? "▲" : "▼");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // Both cards depend on SelectedClient being non-null. Their visibility at each width
            // is then decided by GetDetailsGridClass from the two toggle flags.
            if (SelectedClient != null)
            {
                __builder.OpenElement(100, "div");
                __builder.AddAttribute(101, "class", GetDetailsGridClass());
                __builder.OpenElement(102, "div");
                __builder.AddAttribute(103, "class", "rc-client-card px-3 py-3");
                __builder.AddMarkupContent(104, "<div class=\"mb-1 text-[11px] font-semibold uppercase tracking-[0.16em] text-gray-500 dark:text-gray-400\">Status</div>\r\n                    ");
                __builder.OpenElement(105, "div");
                __builder.AddAttribute(106, "class", "flex flex-wrap items-center gap-2");
                __builder.OpenElement(107, "span");
                // This dot reflects only the online flag. The dropdown and pill dots use
                // GetClientIndicatorClass, which also colours by state.
                __builder.AddAttribute(108, "class", "w-2.5 h-2.5 rounded-full " + GetOnlineIndicator(SelectedClient));
                __builder.CloseElement();
                __builder.AddMarkupContent(109, "\r\n                        ");
                __builder.OpenElement(110, "span");
                __builder.AddAttribute(111, "class", "px-2 py-1 rounded text-xs font-medium " + GetStateClass(SelectedClient.State));
                __builder.AddContent(112, GetStateText(SelectedClient.State));
                __builder.CloseElement();
                // The age label is omitted entirely when no heartbeat has been recorded.
                if (SelectedClient.LastHeartbeat.HasValue)
                {
                    __builder.OpenElement(113, "span");
                    __builder.AddAttribute(114, "class", "text-xs text-gray-500 dark:text-gray-400");
                    __builder.AddContent(115, GetTimeAgo(SelectedClient.LastHeartbeat.Value));
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                // The Setup section appears when at least one of the two names is non-empty. Each
                // name is then shown on its own only if present, so an equipment name alone still
                // gets its bullet prefix.
                if (!string.IsNullOrEmpty(SelectedClient.ObservatoryName) || !string.IsNullOrEmpty(SelectedClient.EquipmentName))
                {
                    __builder.OpenElement(116, "div");
                    __builder.AddAttribute(117, "class", "mt-3 border-t border-gray-200 pt-3 dark:border-gray-600/60");
                    __builder.AddMarkupContent(118, "<div class=\"mb-1 text-[11px] font-semibold uppercase tracking-[0.16em] text-gray-500 dark:text-gray-400\">Setup</div>\r\n                            ");
                    __builder.OpenElement(119, "div");
                    __builder.AddAttribute(120, "class", "flex flex-wrap items-center gap-x-2 gap-y-1 text-xs text-gray-600 dark:text-gray-300");
                    if (!string.IsNullOrEmpty(SelectedClient.ObservatoryName))
                    {
                        __builder.OpenElement(121, "span");
                        __builder.AddMarkupContent(122, "<i class=\"e-icons e-location mr-1\" aria-hidden=\"true\"></i>");
                        __builder.AddContent(123, SelectedClient.ObservatoryName);
                        __builder.CloseElement();
                    }
                    if (!string.IsNullOrEmpty(SelectedClient.EquipmentName))
                    {
                        __builder.OpenElement(124, "span");
                        __builder.AddMarkupContent(125, "• ");
                        __builder.AddContent(126, SelectedClient.EquipmentName);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(127, "\r\n\r\n                ");
                __builder.OpenElement(128, "div");
                __builder.AddAttribute(129, "class", "rc-client-card px-3 py-3");
                __builder.AddMarkupContent(130, "<div class=\"mb-2 text-[11px] font-semibold uppercase tracking-[0.16em] text-gray-500 dark:text-gray-400\">Default Scheduler Config</div>");
                // While the configuration is loading, the spinner replaces the configuration
                // dropdown and both action buttons, so none of them can be used until loading
                // ends.
                if (IsLoadingConfig)
                {
                    __builder.AddMarkupContent(131, "<div class=\"flex items-center gap-2 text-xs text-gray-500 dark:text-gray-400 min-h-[38px]\"><span class=\"spinner spinner-sm\"></span>\r\n                            <span>Loading...</span></div>");
                }
                else
                {
                    __builder.OpenElement(132, "div");
                    __builder.AddAttribute(133, "class", "flex items-center gap-2");
                    __builder.OpenElement(134, "div");
                    __builder.AddAttribute(135, "class", "min-w-0 flex-1");
                    __builder.OpenComponent<SfDropDownList<Guid?, SchedulerConfigurationDto>>(136);
                    // As with the client dropdown, the value is bound from the parameter. A change
                    // only raises OnSchedulerConfigChanged and waits for the owner to pass the new
                    // id back.
                    __builder.AddComponentParameter(137, "Value", SelectedSchedulerConfigId);
                    __builder.AddComponentParameter(138, "DataSource", SchedulerConfigurations);
                    __builder.AddComponentParameter(139, "Placeholder", "Select");
                    __builder.AddComponentParameter(140, "AllowFiltering", false);
                    __builder.AddComponentParameter(141, "CssClass", "am-select-control am-select-control--compact rc-client-select w-full");
                    __builder.AddAttribute(142, "ChildContent", (RenderFragment)((__builder2) => {
                        __builder2.OpenComponent<DropDownListFieldSettings>(143);
                        // Matches SchedulerConfigurationDto properties by name: Id is the reported
                        // value and Name the visible text.
                        __builder2.AddComponentParameter(144, "Value", "Id");
                        __builder2.AddComponentParameter(145, "Text", "Name");
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(146, "\r\n                                    ");
                        __builder2.OpenComponent<DropDownListEvents<Guid?, SchedulerConfigurationDto>>(147);
                        __builder2.AddComponentParameter(148, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<Guid?, SchedulerConfigurationDto>>(this, OnSchedulerConfigChanged));
                        __builder2.CloseComponent();
                    }));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(149, "\r\n                            ");
                    __builder.OpenComponent<SfButton>(150);
                    __builder.AddComponentParameter(151, "IconCss", "e-icons e-edit");
                    __builder.AddComponentParameter(152, "CssClass", "am-action-btn am-action-btn--icon shrink-0");
                    __builder.AddComponentParameter(153, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfigureSchedulerClick));
                    __builder.AddComponentParameter(154, "title", "Configure Scheduler Configurations");
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.OpenElement(155, "div");
                    __builder.AddAttribute(156, "class", "mt-2 flex justify-end");
                    __builder.OpenComponent<SfButton>(157);
                    __builder.AddComponentParameter(158, "IconCss", "e-icons e-user");
                    __builder.AddComponentParameter(159, "CssClass", "am-action-btn rc-client-screen-action");
                    // Although the cards render only with a SelectedClient, this button is
                    // additionally disabled whenever SelectedClientId has no value, since the two
                    // parameters are supplied separately.
                    __builder.AddComponentParameter(160, "Disabled", !SelectedClientId.HasValue);
                    __builder.AddComponentParameter(161, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfigureClientClick));
                    __builder.AddComponentParameter(162, "title", "Configure Client");
                    __builder.AddAttribute(163, "ChildContent", (RenderFragment)((__builder2) => {
                        __builder2.AddMarkupContent(164, "<span class=\"text-xs\">Client</span>");
                    }));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        /// <summary>
        /// Id of the currently selected client, as supplied by the owner. It drives the dropdown
        /// value, the highlighted pill and the Client button's enabled state.
        /// </summary>
        [Parameter]
        public Guid? SelectedClientId { get; set; }

        /// <summary>
        /// Full status record of the selected client. A null value hides both the desktop Details
        /// toggle and the details cards.
        /// </summary>
        [Parameter]
        public ClientStatusDto? SelectedClient { get; set; }

        [Parameter]
        public Guid? SelectedSchedulerConfigId { get; set; }

        /// <summary>
        /// When true, the configuration card shows a loading indicator instead of its controls.
        /// </summary>
        [Parameter]
        public bool IsLoadingConfig { get; set; }

        /// <summary>
        /// Raised with a client id when a pill is clicked or a non-null dropdown value is picked.
        /// </summary>
        [Parameter]
        public EventCallback<Guid> OnClientSelect { get; set; }

        /// <summary>
        /// Raised with the chosen configuration id, including null when the dropdown is cleared.
        /// </summary>
        [Parameter]
        public EventCallback<Guid?> OnSchedulerConfigSelect { get; set; }

        [Parameter]
        public EventCallback OnConfigureScheduler { get; set; }

        [Parameter]
        public EventCallback OnConfigureClient { get; set; }

        /// <summary>
        /// Defaults to an empty list so the pill loop and dropdown have a source before the owner
        /// supplies one.
        /// </summary>
        [Parameter]
        public List<ClientStatusDto> Clients { get; set; } = [];

        [Parameter]
        public List<SchedulerConfigurationDto> SchedulerConfigurations { get; set; } = [];

        [Inject]
        private IStringLocalizer<LocalizationResources.AppRes> localizer { get; set; }

        private async Task OnClientSelected(Guid clientId)
        {
            await OnClientSelect.InvokeAsync(clientId);
        }

        /// <summary>
        /// Skips a change to null, which happens when the selection is cleared, so the owner is
        /// only ever told about a concrete client id.
        /// </summary>
        private async Task OnMobileClientChanged(ChangeEventArgs<Guid?, ClientStatusDto> args)
        {
            if (args.Value.HasValue)
            {
                await OnClientSelect.InvokeAsync(args.Value.Value);
            }
        }

        /// <summary>
        /// Unlike the client dropdown, a cleared selection is passed on as null, letting the owner
        /// drop the default configuration.
        /// </summary>
        private async Task OnSchedulerConfigChanged(ChangeEventArgs<Guid?, SchedulerConfigurationDto> args)
        {
            await OnSchedulerConfigSelect.InvokeAsync(args.Value);
        }

        private async Task OnConfigureSchedulerClick()
        {
            await OnConfigureScheduler.InvokeAsync();
        }

        private async Task OnConfigureClientClick()
        {
            await OnConfigureClient.InvokeAsync();
        }

        /// <summary>
        /// Only flips the flag. Because the click handler is created with this component as
        /// receiver, Blazor re-renders it after the call, which updates the label and the grid
        /// classes.
        /// </summary>
        private void ToggleMobileDetails()
        {
            _showMobileDetails = !_showMobileDetails;
        }

        private void ToggleDesktopDetails()
        {
            _showDesktopDetails = !_showDesktopDetails;
        }

        /// <summary>
        /// Combines the two flags into one class list. The small-screen flag chooses grid or hidden
        /// as the base, and the desktop flag adds lg:grid or lg:hidden on top. For example, mobile
        /// on and desktop off gives a grid below the large breakpoint and hides it from there up.
        /// Both off returns hidden with no large-screen override, so the cards stay hidden at every
        /// width.
        /// </summary>
        private string GetDetailsGridClass()
        {
            if (_showMobileDetails && _showDesktopDetails)
            {
                return "grid grid-cols-1 gap-2 md:grid-cols-2 lg:grid";
            }

            if (_showMobileDetails && !_showDesktopDetails)
            {
                return "grid grid-cols-1 gap-2 md:grid-cols-2 lg:hidden";
            }

            if (!_showMobileDetails && _showDesktopDetails)
            {
                return "hidden grid-cols-1 gap-2 md:grid-cols-2 lg:grid";
            }

            return "hidden grid-cols-1 gap-2 md:grid-cols-2";
        }

        /// <summary>
        /// Returns the shared pill layout classes, followed by either the selected sky palette or
        /// the neutral slate palette, compared against SelectedClientId.
        /// </summary>
        private string GetClientPillClass(Guid clientId)
        {
            string baseClass = "inline-flex min-h-[2.2rem] items-center gap-1.5 rounded-full border px-3 py-2 text-xs font-semibold transition-all duration-150";

            if (SelectedClientId == clientId)
            {
                return $"{baseClass} border-sky-300/55 bg-sky-50/95 text-sky-900 shadow-sm hover:border-sky-400 hover:bg-sky-100 dark:border-sky-500/45 dark:bg-slate-800/95 dark:text-sky-100 dark:hover:border-sky-400/60 dark:hover:bg-slate-800";
            }

            return $"{baseClass} border-slate-200 bg-white/86 text-slate-600 shadow-sm hover:border-sky-300 hover:bg-sky-50/80 hover:text-sky-700 dark:border-slate-700 dark:bg-slate-900/70 dark:text-slate-300 dark:hover:border-sky-500/50 dark:hover:bg-slate-800/90 dark:hover:text-sky-200";
        }

        /// <summary>
        /// An offline client is always grey, whatever its state. An online client pulses green
        /// while Exposing, turns red on Error, and otherwise shows a steady lighter green. For
        /// example, an online Slewing client falls to the default and gets bg-green-400.
        /// </summary>
        private string GetClientIndicatorClass(ClientStatusDto client)
        {
            if (!client.IsOnline)
            {
                return "bg-gray-400";
            }

            return client.State switch
            {
                ClientState.Exposing => "bg-green-500 animate-pulse",
                ClientState.Error => "bg-red-500",
                ClientState.Idle => "bg-green-400",
                _ => "bg-green-400"
            };
        }

        private string GetOnlineIndicator(ClientStatusDto client)
        {
            return client.IsOnline ? "bg-green-500" : "bg-gray-400";
        }

        /// <summary>
        /// Slewing and Parking share the blue badge. Any state not listed, including future enum
        /// members, gets the same neutral grey as Idle.
        /// </summary>
        private string GetStateClass(ClientState state) => state switch
        {
            ClientState.Idle => "bg-gray-100 dark:bg-gray-700 text-gray-600 dark:text-gray-300",
            ClientState.Exposing => "bg-green-100 dark:bg-green-900/30 text-green-700 dark:text-green-300",
            ClientState.Slewing or ClientState.Parking => "bg-blue-100 dark:bg-blue-900/30 text-blue-700 dark:text-blue-300",
            ClientState.Focusing => "bg-yellow-100 dark:bg-yellow-900/30 text-yellow-700 dark:text-yellow-300",
            ClientState.Dithering => "bg-purple-100 dark:bg-purple-900/30 text-purple-700 dark:text-purple-300",
            ClientState.Error => "bg-red-100 dark:bg-red-900/30 text-red-700 dark:text-red-300",
            ClientState.Offline => "bg-gray-200 dark:bg-gray-600 text-gray-500 dark:text-gray-400",
            _ => "bg-gray-100 dark:bg-gray-700 text-gray-600 dark:text-gray-300"
        };

        /// <summary>
        /// States not listed, such as Parking, fall to the default and display their enum member
        /// name through ToString.
        /// </summary>
        private string GetStateText(ClientState state) => state switch
        {
            ClientState.Idle => "Idle",
            ClientState.Exposing => "Exposing",
            ClientState.Slewing => "Slewing",
            ClientState.Focusing => "Focusing",
            ClientState.Dithering => "Dithering",
            ClientState.Error => "Error",
            ClientState.Offline => "Offline",
            _ => state.ToString()
        };

        /// <summary>
        /// Turns the elapsed time since the heartbeat into a single rounded-down unit. For example,
        /// 90 seconds gives 1.5 total minutes, shown as "1m ago", and 26 hours gives "1d ago".
        /// </summary>
        private string GetTimeAgo(DateTime lastHeartbeat)
        {
            var now = DateTime.UtcNow;
            // The heartbeat is compared with DateTime.UtcNow. A value of any other kind is
            // relabelled as UTC with SpecifyKind, keeping its clock time unchanged rather than
            // converting it.
            var heartbeatUtc = lastHeartbeat.Kind == DateTimeKind.Utc
                ? lastHeartbeat
                : DateTime.SpecifyKind(lastHeartbeat, DateTimeKind.Utc);
            var diff = now - heartbeatUtc;

            // Each threshold is checked against the total in its own unit, and the casts truncate.
            // So 59.9 seconds shows "59s ago", and 3599 seconds shows "59m ago" rather than an
            // hour.
            if (diff.TotalSeconds < 60)
            {
                return $"{(int)diff.TotalSeconds}s ago";
            }

            if (diff.TotalMinutes < 60)
            {
                return $"{(int)diff.TotalMinutes}m ago";
            }

            if (diff.TotalHours < 24)
            {
                return $"{(int)diff.TotalHours}h ago";
            }

            return $"{(int)diff.TotalDays}d ago";
        }

        /// <summary>
        /// Joins the observatory name and heartbeat age with a bullet, for example "North Site • 5m
        /// ago". Either part may be missing, and when both are missing a fixed placeholder is
        /// shown. A whitespace-only observatory name is skipped here, whereas the details card only
        /// skips empty ones.
        /// </summary>
        private string GetClientDropdownSubtitle(ClientStatusDto client)
        {
            var parts = new List<string>();

            if (!string.IsNullOrWhiteSpace(client.ObservatoryName))
            {
                parts.Add(client.ObservatoryName);
            }

            if (client.LastHeartbeat.HasValue)
            {
                parts.Add(GetTimeAgo(client.LastHeartbeat.Value));
            }

            return parts.Count > 0 ? string.Join(" • ", parts) : "No status details";
        }
    }
}
