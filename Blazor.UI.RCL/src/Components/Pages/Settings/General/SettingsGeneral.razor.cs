/*
 * Renders a settings area as a strip of twelve tab buttons above a single content panel, and the
 * integer _subTabIndex is the only state linking the two. Each button's click handler stores its
 * own index. On the next render, the switch at the bottom picks the one child page for that index,
 * and GetSubTabClass marks the matching button as active. Paid access is read fresh from the
 * session's subscription on every render. It decides whether a free-tier notice appears, and,
 * through CanOpenSubTab and GetSubTabTooltip, whether the client configuration and cloud service
 * buttons are disabled and given a paid-plan tooltip.
 */
namespace Blazor.UI.RCL.Components.Pages.Settings.General
{
	using System;
	using Microsoft.AspNetCore.Components;
	using Microsoft.AspNetCore.Components.Rendering;
	using Microsoft.Extensions.Localization;

	using Blazor.UI.RCL.LocalizationResources;
	using Blazor.UI.RCL.Services;
	using Blazor.Model.SessionData;
	using Blazor.UI.RCL.Components.Pages.Settings.Observatories;
	using Blazor.UI.RCL.Components.Pages.Settings.Equipment;
	using Blazor.UI.RCL.Components.Pages.Settings.MoonAvoidanceProfiles;
	using Blazor.UI.RCL.Components.Pages.Client;
	using Blazor.UI.RCL.Components.Library.Icons;

	/// <summary>
	/// Component to manage user settings.
	/// </summary>
	public class SettingsGeneral : ApplicationComponentBase, IDisposable
	{
		#region Dependency Injections

		/// <summary>
		/// Gets or sets the session data service for managing session state.
		/// </summary>
		/// <value>An instance of <see cref="SessionData"/> used to track and manage session-specific data.</value>
		[Inject]
		private SessionData SessionData { get; set; } = default!;

		/// <summary>
		/// Gets or sets the string localizer for retrieving localized resources.
		/// </summary>
		/// <value>An instance of <see cref="IStringLocalizer{AppRes}"/> used for string localization.</value>
		[Inject]
		private IStringLocalizer<AppRes> localizer { get; set; } = default!;

		/// <summary>
		/// Index of the selected tab, 0 through 11 as set by the buttons below. It starts at 0, so
		/// the observatories panel shows first. A value outside that range would render the strip
		/// with an empty panel, because no case in the switch matches it.
		/// </summary>
		private int _subTabIndex;
		/// <summary>
		/// Recomputed from the current subscription on every read rather than cached, so each
		/// render reflects the subscription as it stands then. It drives both the banner and the
		/// lock on tabs 6 and 11.
		/// </summary>
		private bool HasPaidAccess => SubscriptionFeatureAccess.HasPaidAccess(SessionData.CurrentUserSubscription);

		#endregion

		#region Methods
		/// <summary>
		/// Builds the page as an outer section holding an optional free-tier banner, the tab strip
		/// and the selected panel. The integer first argument of each builder call is a sequence
		/// number the framework uses to match nodes between renders. Each number must therefore
		/// stay unique within this method and tied to its place in the tree, including the numbers
		/// inside the switch cases.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
{
    __builder.OpenElement(0, "section");
    __builder.AddAttribute(1, "class", "w-full am-settings-section");
    // Only free accounts see this notice. It is static markup, so its text is not localized like
    // the tab labels.
    if (!HasPaidAccess)
    {
        __builder.AddMarkupContent(2, "<div class=\"mb-4 rounded-2xl border border-sky-200 bg-sky-50/80 px-4 py-3 text-sm text-sky-900 dark:border-sky-900/40 dark:bg-sky-950/30 dark:text-sky-100\">\n            Free accounts can manage 1 observatory and 1 equipment setup here. Advanced settings can also be done here, but won\'t have any use in the free tier.\n        </div>");
    }
    // Open and close calls must stay balanced: this section and the items div opened next are both
    // closed right after the last button.
    __builder.OpenElement(3, "section");
    __builder.AddAttribute(4, "class", "am-card am-card--soft am-tab-strip p-3");
    __builder.OpenElement(5, "div");
    __builder.AddAttribute(6, "class", "am-tab-strip__items");
    __builder.OpenElement(7, "button");
    __builder.AddAttribute(8, "type", "button");
    // Every button gets its class from GetSubTabClass, so only the button whose index equals
    // _subTabIndex carries the active modifier.
    __builder.AddAttribute(9, "class", GetSubTabClass(0));
    // The lambda only stores the index. The callback is created with this component as its
    // receiver, and the new value takes effect in the switch below on the following render.
    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(10, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Action(() =>
    {
        _subTabIndex = 0;
        return;
    }
    )));
    __builder.AddMarkupContent(11, "<i class=\"e-icons e-location\"></i>\n                ");
    // The indexer returns a LocalizedString, and the cast uses its implicit conversion to string
    // to get the display text.
    __builder.AddContent(12, (string)((Microsoft.Extensions.Localization.IStringLocalizer)localizer)["Observatories"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(13, "\n            ");
    __builder.OpenElement(14, "button");
    __builder.AddAttribute(15, "type", "button");
    __builder.AddAttribute(16, "class", GetSubTabClass(1));
    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(17, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Action(() =>
    {
        _subTabIndex = 1;
        return;
    }
    )));
    __builder.OpenElement(18, "span");
    // This tab draws its icon with the AstroIcons component instead of the icon-font markup used
    // by the Observatories tab. Name picks the icon, and Size is passed as the string "14".
    __builder.OpenComponent<AstroIcons>(19);
    __builder.AddComponentParameter(20, "Name", "telescope");
    __builder.AddComponentParameter(21, "Size", "14");
    __builder.CloseComponent();
    __builder.CloseElement();
    __builder.AddMarkupContent(22, "\n                ");
    __builder.AddContent(23, (string)((Microsoft.Extensions.Localization.IStringLocalizer)localizer)["Equipment"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(24, "\n            ");
    __builder.OpenElement(25, "button");
    __builder.AddAttribute(26, "type", "button");
    __builder.AddAttribute(27, "class", GetSubTabClass(2));
    // From this tab on, most buttons carry disabled and title attributes driven by CanOpenSubTab.
    // For tab 2 that check is always true, so the button renders enabled and without a tooltip,
    // because the framework omits a boolean attribute whose value is false and an attribute whose
    // value is null.
    __builder.AddAttribute(28, "disabled", !CanOpenSubTab(2));
    __builder.AddAttribute(29, "title", GetSubTabTooltip(2));
    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(30, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Action(() =>
    {
        _subTabIndex = 2;
        return;
    }
    )));
    __builder.OpenElement(31, "span");
    __builder.OpenComponent<AstroIcons>(32);
    __builder.AddComponentParameter(33, "Name", "moon");
    __builder.AddComponentParameter(34, "Size", "14");
    __builder.CloseComponent();
    __builder.CloseElement();
    __builder.AddMarkupContent(35, "\n                ");
    __builder.AddContent(36, (string)((Microsoft.Extensions.Localization.IStringLocalizer)localizer)["MoonAvoidance"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(37, "\n            ");
    __builder.OpenElement(38, "button");
    __builder.AddAttribute(39, "type", "button");
    __builder.AddAttribute(40, "class", GetSubTabClass(3));
    __builder.AddAttribute(41, "disabled", !CanOpenSubTab(3));
    __builder.AddAttribute(42, "title", GetSubTabTooltip(3));
    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(43, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Action(() =>
    {
        _subTabIndex = 3;
        return;
    }
    )));
    __builder.AddMarkupContent(44, "<i class=\"e-icons e-image\"></i>\n                ");
    __builder.AddContent(45, (string)((Microsoft.Extensions.Localization.IStringLocalizer)localizer)["ExposureTemplates"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(46, "\n            ");
    __builder.OpenElement(47, "button");
    __builder.AddAttribute(48, "type", "button");
    __builder.AddAttribute(49, "class", GetSubTabClass(4));
    __builder.AddAttribute(50, "disabled", !CanOpenSubTab(4));
    __builder.AddAttribute(51, "title", GetSubTabTooltip(4));
    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(52, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Action(() =>
    {
        _subTabIndex = 4;
        return;
    }
    )));
    __builder.AddMarkupContent(53, "<i class=\"e-icons e-timeline-work-week\"></i>\n                ");
    __builder.AddContent(54, (string)((Microsoft.Extensions.Localization.IStringLocalizer)localizer)["SchedulerConfigurations"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(55, "\n            ");
    __builder.OpenElement(56, "button");
    __builder.AddAttribute(57, "type", "button");
    __builder.AddAttribute(58, "class", GetSubTabClass(5));
    __builder.AddAttribute(59, "disabled", !CanOpenSubTab(5));
    __builder.AddAttribute(60, "title", GetSubTabTooltip(5));
    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(61, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Action(() =>
    {
        _subTabIndex = 5;
        return;
    }
    )));
    __builder.AddMarkupContent(62, "<i class=\"e-icons e-timeline-work-week\"></i>\n                ");
    __builder.AddContent(63, (string)((Microsoft.Extensions.Localization.IStringLocalizer)localizer)["SchedulerTargetTemplates"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(64, "\n            ");
    __builder.OpenElement(65, "button");
    __builder.AddAttribute(66, "type", "button");
    __builder.AddAttribute(67, "class", GetSubTabClass(6));
    // Tab 6 (client configuration) is one of the two tabs locked for free accounts. Without paid
    // access CanOpenSubTab(6) is false, so disabled becomes true and the title carries the
    // paid-plan message.
    __builder.AddAttribute(68, "disabled", !CanOpenSubTab(6));
    __builder.AddAttribute(69, "title", GetSubTabTooltip(6));
    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(70, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Action(() =>
    {
        _subTabIndex = 6;
        return;
    }
    )));
    __builder.OpenElement(71, "span");
    __builder.OpenComponent<AstroIcons>(72);
    __builder.AddComponentParameter(73, "Name", "monitor");
    __builder.AddComponentParameter(74, "Size", "14");
    __builder.CloseComponent();
    __builder.CloseElement();
    __builder.AddMarkupContent(75, "\n                ");
    __builder.AddContent(76, (string)((Microsoft.Extensions.Localization.IStringLocalizer)localizer)["ClientConfiguration"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(77, "\n            ");
    __builder.OpenElement(78, "button");
    __builder.AddAttribute(79, "type", "button");
    __builder.AddAttribute(80, "class", GetSubTabClass(7));
    __builder.AddAttribute(81, "disabled", !CanOpenSubTab(7));
    __builder.AddAttribute(82, "title", GetSubTabTooltip(7));
    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(83, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Action(() =>
    {
        _subTabIndex = 7;
        return;
    }
    )));
    __builder.AddMarkupContent(84, "<i class=\"e-icons e-settings\"></i>\n                ");
    __builder.AddContent(85, (string)((Microsoft.Extensions.Localization.IStringLocalizer)localizer)["ExternalTools"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(86, "\n            ");
    __builder.OpenElement(87, "button");
    __builder.AddAttribute(88, "type", "button");
    __builder.AddAttribute(89, "class", GetSubTabClass(8));
    __builder.AddAttribute(90, "disabled", !CanOpenSubTab(8));
    __builder.AddAttribute(91, "title", GetSubTabTooltip(8));
    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(92, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Action(() =>
    {
        _subTabIndex = 8;
        return;
    }
    )));
    // Unlike most tabs, this label is literal text rather than a localizer lookup. The same holds
    // for the Runtime Safety and Cloud Service buttons.
    __builder.AddMarkupContent(93, "<i class=\"e-icons e-image\"></i>\n                Image Grading\n            ");
    __builder.CloseElement();
    __builder.AddMarkupContent(94, "\n            ");
    __builder.OpenElement(95, "button");
    __builder.AddAttribute(96, "type", "button");
    __builder.AddAttribute(97, "class", GetSubTabClass(9));
    __builder.AddAttribute(98, "disabled", !CanOpenSubTab(9));
    __builder.AddAttribute(99, "title", GetSubTabTooltip(9));
    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(100, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Action(() =>
    {
        _subTabIndex = 9;
        return;
    }
    )));
    __builder.AddMarkupContent(101, "<i class=\"e-icons e-warning\"></i>\n                Runtime Safety\n            ");
    __builder.CloseElement();
    __builder.AddMarkupContent(102, "\n            ");
    __builder.OpenElement(103, "button");
    __builder.AddAttribute(104, "type", "button");
    __builder.AddAttribute(105, "class", GetSubTabClass(10));
    // The Storages button gets no disabled or title attribute at all. Like the first two tabs, it
    // can never be locked.
    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(106, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Action(() =>
    {
        _subTabIndex = 10;
        return;
    }
    )));
    __builder.AddMarkupContent(107, "<i class=\"e-icons e-folder\"></i>\n                ");
    __builder.AddContent(108, (string)((Microsoft.Extensions.Localization.IStringLocalizer)localizer)["Storages"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(109, "\n            ");
    __builder.OpenElement(110, "button");
    __builder.AddAttribute(111, "type", "button");
    __builder.AddAttribute(112, "class", GetSubTabClass(11));
    // Tab 11 (cloud service) is the other paid-only tab and is gated exactly like tab 6.
    __builder.AddAttribute(113, "disabled", !CanOpenSubTab(11));
    __builder.AddAttribute(114, "title", GetSubTabTooltip(11));
    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(115, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Action(() =>
    {
        _subTabIndex = 11;
        return;
    }
    )));
    __builder.AddMarkupContent(116, "<i class=\"e-icons e-image\"></i>\n                Cloud Service\n            ");
    __builder.CloseElement();
    __builder.CloseElement();
    __builder.CloseElement();
    __builder.AddMarkupContent(117, "\n\n    ");
    // Panel container. It sits beside the tab strip inside the outer section, which is closed
    // last.
    __builder.OpenElement(118, "div");
    __builder.AddAttribute(119, "class", "w-full");
    // Renders exactly one child page for the selected index, each opened with no parameters.
    // Switching tabs removes the previous child component from the tree, so returning to a tab
    // creates a fresh instance.
    switch(_subTabIndex)
    {
        case 0:
        {
            __builder.OpenComponent<ObservatoryManager>(120);
            __builder.CloseComponent();
            break;
        }
        case 1:
        {
            __builder.OpenComponent<EquipmentManager>(121);
            __builder.CloseComponent();
            break;
        }
        case 2:
        {
            __builder.OpenComponent<MoonAvoidanceProfileManager>(122);
            __builder.CloseComponent();
            break;
        }
        case 3:
        {
            __builder.OpenComponent<ExposureTemplatesPage>(123);
            __builder.CloseComponent();
            break;
        }
        case 4:
        {
            __builder.OpenComponent<SchedulerConfigurationsPage>(124);
            __builder.CloseComponent();
            break;
        }
        case 5:
        {
            __builder.OpenComponent<SchedulerTargetTemplatesPage>(125);
            __builder.CloseComponent();
            break;
        }
        case 6:
        {
            __builder.OpenComponent<ClientConfiguration>(126);
            __builder.CloseComponent();
            break;
        }
        case 7:
        {
            __builder.OpenComponent<ExternalToolsSettings>(127);
            __builder.CloseComponent();
            break;
        }
        case 8:
        {
            __builder.OpenComponent<Blazor.UI.RCL.Components.Pages.Settings.ImageGrading.ImageGradingCriteriaPage>(128);
            __builder.CloseComponent();
            break;
        }
        case 9:
        {
            __builder.OpenComponent<Blazor.UI.RCL.Components.Pages.Settings.RuntimeSafety.RuntimeSafetyPoliciesPage>(129);
            __builder.CloseComponent();
            break;
        }
        case 10:
        {
            __builder.OpenComponent<Blazor.UI.RCL.Components.Pages.Settings.Storage.StorageManager>(130);
            __builder.CloseComponent();
            break;
        }
        case 11:
        {
            __builder.OpenComponent<Blazor.UI.RCL.Components.Pages.Settings.Storage.CloudServiceSettingsSummary>(131);
            __builder.CloseComponent();
            break;
        }
    }
    __builder.CloseElement();
    __builder.CloseElement();
}

public void Dispose()
{
}
/// <summary>
/// Returns the base button class, adding the active modifier only for the selected index. For
/// example, with _subTabIndex 3, index 3 gets "am-tab-button am-tab-button--active" and every other
/// index gets just "am-tab-button".
/// </summary>
private string GetSubTabClass(int index)
=> _subTabIndex == index
    ? "am-tab-button am-tab-button--active"
    : "am-tab-button";

        /// <summary>
        /// Groups as (index != 6 &amp;&amp; index != 11) || HasPaidAccess, because &amp;&amp; binds
        /// tighter than ||. Every tab except 6 and 11 is therefore always openable, and those two
        /// need paid access. Index 6 on a free account gives false || false, which is false, while
        /// index 4 on a free account gives true.
        /// </summary>
        private bool CanOpenSubTab(int index)
            => index != 6 && index != 11 || HasPaidAccess;

        /// <summary>
        /// Returns null for openable tabs, so no title attribute is rendered. Locked tabs get a
        /// fixed paid-plan message that is not localized.
        /// </summary>
        private string? GetSubTabTooltip(int index)
            => CanOpenSubTab(index)
                ? null
                : "This action is part of the paid plan.";
		#endregion
	}
}
