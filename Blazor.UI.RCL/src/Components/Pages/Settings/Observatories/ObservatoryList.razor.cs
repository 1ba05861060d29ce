/*
 * Renders the observatory settings list as one card per ObservatoryDto. Each card shows the
 * observatory's name, coordinates, time zone, sky quality text and assigned equipment, plus edit
 * and delete buttons that hand the clicked DTO back to the parent through OnEdit and OnDelete. The
 * parent supplies the Observatories collection, which the component only reads for display and to
 * decide whether delete is allowed. IsMobilePlatform is resolved once in OnInitializedAsync from
 * the injected platform service and switches each card between a wrapping flex layout and a
 * four-column grid. Labels come from the injected localizer and time zone text from the injected
 * time zone service.
 */
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Lists;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.Services.View.Helper.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Shared.Model.DTO.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Pages.Settings.Observatories
{
    /// <summary>
    /// State is limited to parameters, injected services and one cached layout flag. Nothing here
    /// adds to or removes from Observatories, so the parent must pass a changed list for cards to
    /// appear or disappear.
    /// </summary>
    public class ObservatoryList : ApplicationComponentBase
    {
        /// <summary>
        /// Builds the markup as nested render fragments: the outer div, a list holding a field
        /// mapping and a per-item template, and inside the template one card per observatory. Each
        /// integer given to the builder is a sequence number that Blazor's diffing uses to match
        /// nodes between renders, so each stays fixed for its code position. The loops reuse the
        /// same numbers on every pass, which Blazor allows.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "id", "x-observatory-list");
            __builder.AddAttribute(2, "class", "mt-3 x-responsive-list1-2xl am-settings-collection am-settings-surface");
            // The call below receives the builder with its sequence numbers, the list's CSS class,
            // the Observatories collection, the string "list" and the child content built in the
            // lambda. That child content supplies both the field mapping and the card template,
            // both typed for ObservatoryDto.
            __Blazor.Blazor.UI.RCL.Components.Pages.Settings.Observatories.ObservatoryList.TypeInference.CreateSfListView_0(__builder, 3, 4, "!border-0 e-list-template", 5, this.Observatories, 6, "list", 7, new RenderFragment((__builder2) => {
                // Maps the list's Id and Text fields to ObservatoryDto's Id and Name properties by
                // name. Renaming either property on the DTO means changing these strings as well.
                __builder2.OpenComponent<Syncfusion.Blazor.Lists.ListViewFieldSettings<Shared.Model.DTO.Settings.ObservatoryDto>>(8);
                __builder2.AddComponentParameter(9, "Id", "Id");
                __builder2.AddComponentParameter(10, "Text", "Name");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(11, "\r\n        ");
                __builder2.OpenComponent<Syncfusion.Blazor.Lists.ListViewTemplates<Shared.Model.DTO.Settings.ObservatoryDto>>(12);
                // The template runs once per item with context bound to that item's DTO. Every
                // value and button callback below reads from context, so each card shows and
                // reports its own observatory.
                __builder2.AddAttribute(13, "Template", (RenderFragment<Shared.Model.DTO.Settings.ObservatoryDto>)((context) => (__builder3) =>
                {
                    __builder3.OpenElement(14, "div");
                    __builder3.AddAttribute(15, "class", "e-card");
                    __builder3.OpenElement(16, "div");
                    __builder3.AddAttribute(17, "class", "e-card-stacked");
                    __builder3.OpenElement(18, "div");
                    __builder3.AddAttribute(19, "class", "e-card-header items-start md:items-center border-b border-gray-300");
                    __builder3.OpenElement(20, "div");
                    __builder3.AddAttribute(21, "class", "flex e-card-header-title");
                    __builder3.OpenElement(22, "span");
                    __builder3.AddAttribute(23, "class", "pt-1");
                    __builder3.OpenComponent<Syncfusion.Blazor.Buttons.SfCheckBox<bool>>(24);
                    __builder3.AddComponentParameter(25, "aria-label", "select observatory");
                    __builder3.AddComponentParameter(26, "role", "checkbox");
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(27, "\n                                    ");
                    __builder3.OpenElement(28, "span");
                    __builder3.AddAttribute(29, "class", "text-xl font-medium");
                    // The name is added as text content, so Blazor encodes it as text rather than
                    // rendering it as markup.
                    __builder3.AddContent(30, context.Name);
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(31, "\n                                ");
                    __builder3.OpenElement(32, "div");
                    __builder3.AddAttribute(33, "class", "e-card-sub-title flex ml-auto gap-2");
                    __builder3.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(34);
                    __builder3.AddComponentParameter(35, "IconCss", "e-icons e-edit e-icon-center");
                    __builder3.AddComponentParameter(36, "CssClass", "am-action-btn am-action-btn--icon");
                    __builder3.AddComponentParameter(37, "Type", "button");
                    // The lambda captures this card's context, so clicking edit raises OnEdit with
                    // exactly that DTO. If the parent bound no handler, InvokeAsync on the empty
                    // callback just completes.
                    __builder3.AddComponentParameter(38, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnEdit.InvokeAsync(context))));
                    __builder3.AddComponentParameter(39, "role", "button");
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(40, "\n                                    ");
                    __builder3.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(41);
                    __builder3.AddComponentParameter(42, "IconCss", "e-icons e-trash e-icon-center");
                    __builder3.AddComponentParameter(43, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--danger");
                    __builder3.AddComponentParameter(44, "Type", "button");
                    // With one observatory in the list, 1 <= 1 is true and delete is disabled;
                    // with three, the button is enabled. If Observatories is null, the lifted
                    // comparison on a null count yields false, so the button stays enabled.
                    __builder3.AddComponentParameter(45, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>((this.Observatories?.Count <= 1)));
                    // Like edit, this passes the captured DTO to OnDelete; the component removes
                    // nothing itself.
                    __builder3.AddComponentParameter(46, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnDelete.InvokeAsync(context))));
                    __builder3.AddComponentParameter(47, "role", "button");
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(48, "\r\n\r\n                            ");
                    __builder3.OpenElement(49, "div");
                    __builder3.AddAttribute(50, "class", "e-card-content ml-2 mt-2 space-y-2 !overflow-auto");
                    // IsMobilePlatform stays false until OnInitializedAsync finishes its await, so
                    // the first render can use the grid layout and switch to the flex layout on
                    // the following render. Both branches show the same fields in the same order
                    // and differ only in wrappers and CSS classes, so a field added to one branch
                    // needs adding to the other.
                    if (IsMobilePlatform)
                    {
                        __builder3.OpenElement(51, "div");
                        __builder3.AddAttribute(52, "class", "flex flex-wrap gap-2");
                        __builder3.OpenElement(53, "div");
                        __builder3.AddAttribute(54, "class", "flex-2");
                        __builder3.OpenComponent<Blazor.UI.RCL.Components.Common.CardLabelValue>(55);
                        __builder3.AddComponentParameter(56, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(localizer["Latitude"]));
                        // Coordinates use the "N2" format in the current culture, so 48.8566 shows
                        // as "48.86°", and a culture with a comma decimal separator shows
                        // "48,86°".
                        __builder3.AddComponentParameter(57, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(context.Latitude.ToString("N2") + "°"));
                        __builder3.AddComponentParameter(58, "ValueCssClass", "");
                        __builder3.CloseComponent();
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(59, "\r\n                                        ");
                        __builder3.OpenElement(60, "div");
                        __builder3.AddAttribute(61, "class", "flex-2");
                        __builder3.OpenComponent<Blazor.UI.RCL.Components.Common.CardLabelValue>(62);
                        __builder3.AddComponentParameter(63, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(localizer["Longitude"]));
                        __builder3.AddComponentParameter(64, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(context.Longitude.ToString("N2") + "°"));
                        __builder3.AddComponentParameter(65, "ValueCssClass", "");
                        __builder3.CloseComponent();
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(66, "\r\n                                        ");
                        __builder3.OpenElement(67, "div");
                        __builder3.AddAttribute(68, "class", "flex-2");
                        __builder3.OpenComponent<Blazor.UI.RCL.Components.Common.CardLabelValue>(69);
                        __builder3.AddComponentParameter(70, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(localizer["Timezone"]));
                        // The stored Timezone value is turned into display text by the time zone
                        // service rather than shown as stored.
                        __builder3.AddComponentParameter(71, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(TimeZoneService.GetTimeZoneDisplayName(context.Timezone)));
                        __builder3.AddComponentParameter(72, "ValueCssClass", "");
                        __builder3.CloseComponent();
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(73, "\r\n                                        ");
                        __builder3.OpenElement(74, "div");
                        __builder3.AddAttribute(75, "class", "flex-2");
                        __builder3.OpenComponent<Blazor.UI.RCL.Components.Common.CardLabelValue>(76);
                        // The Sky label is a fixed literal rather than a localizer lookup, so it
                        // reads the same in every culture.
                        __builder3.AddComponentParameter(77, "Label", "Sky");
                        // The sky quality text comes from the DTO's own GetSkyQualityDisplayText
                        // and is shown as returned.
                        __builder3.AddComponentParameter(78, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(context.GetSkyQualityDisplayText()));
                        __builder3.AddComponentParameter(79, "ValueCssClass", "");
                        __builder3.CloseComponent();
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(80, "\r\n                                        ");
                        __builder3.OpenElement(81, "div");
                        __builder3.AddAttribute(82, "class", "flex-2");
                        __builder3.OpenElement(83, "div");
                        __builder3.AddAttribute(84, "class", "space-y-1");
                        __builder3.OpenElement(85, "span");
                        __builder3.AddAttribute(86, "class", "font-bold text-sm text-gray-700 dark:text-gray-200");
                        __builder3.AddContent(87, localizer["Equipment"]);
                        __builder3.AddContent(88, ":");
                        __builder3.CloseElement();
                        // The null-conditional Any sends a null equipment list and an empty one
                        // down the same path. For null, null?.Any() is null and null == true is
                        // false, so the "none assigned" text shows instead of an empty pill row.
                        if (context.AssignedEquipment?.Any() == true)
                        {
                            __builder3.OpenElement(89, "div");
                            __builder3.AddAttribute(90, "class", "flex flex-wrap gap-1");
                            // Each equipment entry becomes one pill showing its NameOfEquipment.
                            // Pills keep the order of AssignedEquipment, and duplicate entries
                            // appear twice.
                            foreach (var equipment in context.AssignedEquipment)
                            {
                                __builder3.OpenElement(91, "div");
                                __builder3.AddAttribute(92, "class", "am-settings-pill");
                                __builder3.AddContent(93, equipment.NameOfEquipment);
                                __builder3.CloseElement();
                            }
                            __builder3.CloseElement();
                        }
                        else
                        {
                            __builder3.OpenElement(94, "span");
                            __builder3.AddAttribute(95, "class", "text-sm text-gray-700 dark:text-gray-200 ml-2");
                            // The inner lookup's result is passed as the format argument of the
                            // no0assigned resource. The localized equipment word is therefore
                            // inserted wherever that message places its argument.
                            __builder3.AddContent(96, localizer["no0assigned", localizer["Equipment"]]);
                            __builder3.CloseElement();
                        }
                        // These three closes end the space-y-1 stack, its flex-2 cell and the
                        // wrapping row opened at the start of the mobile branch, in that order.
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                    }
                    else
                    {
                        __builder3.OpenElement(97, "div");
                        // The grid has four columns from the sm breakpoint up and one column below
                        // it. Each CardLabelValue below gets col-span-3 as its value class, and
                        // the equipment label and value use col-span-1 and col-span-3, matching
                        // those four columns.
                        __builder3.AddAttribute(98, "class", "grid sm:grid-cols-4 grid-cols-1 !overflow-auto");
                        __builder3.OpenComponent<Blazor.UI.RCL.Components.Common.CardLabelValue>(99);
                        __builder3.AddComponentParameter(100, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(localizer["Latitude"]));
                        __builder3.AddComponentParameter(101, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(context.Latitude.ToString("N2") + "°"));
                        __builder3.AddComponentParameter(102, "ValueCssClass", "col-span-3");
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(103, "\r\n                                        ");
                        __builder3.OpenComponent<Blazor.UI.RCL.Components.Common.CardLabelValue>(104);
                        __builder3.AddComponentParameter(105, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(localizer["Longitude"]));
                        __builder3.AddComponentParameter(106, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(context.Longitude.ToString("N2") + "°"));
                        __builder3.AddComponentParameter(107, "ValueCssClass", "col-span-3");
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(108, "\r\n                                        ");
                        __builder3.OpenComponent<Blazor.UI.RCL.Components.Common.CardLabelValue>(109);
                        __builder3.AddComponentParameter(110, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(localizer["Timezone"]));
                        __builder3.AddComponentParameter(111, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(TimeZoneService.GetTimeZoneDisplayName(context.Timezone)));
                        __builder3.AddComponentParameter(112, "ValueCssClass", "col-span-3");
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(113, "\r\n                                        ");
                        __builder3.OpenComponent<Blazor.UI.RCL.Components.Common.CardLabelValue>(114);
                        __builder3.AddComponentParameter(115, "Label", "Sky");
                        __builder3.AddComponentParameter(116, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(context.GetSkyQualityDisplayText()));
                        __builder3.AddComponentParameter(117, "ValueCssClass", "col-span-3");
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(118, "\r\n\r\n                                        ");
                        // Here the equipment label and its value are direct grid children taking
                        // one and three columns. In the mobile branch they stack inside a single
                        // cell instead.
                        __builder3.OpenElement(119, "span");
                        __builder3.AddAttribute(120, "class", "font-bold text-sm text-gray-700 dark:text-gray-200 col-span-1");
                        __builder3.AddContent(121, localizer["Equipment"]);
                        __builder3.AddContent(122, ":");
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(123, "\r\n                                        ");
                        __builder3.OpenElement(124, "div");
                        __builder3.AddAttribute(125, "class", "col-span-3");
                        if (context.AssignedEquipment?.Any() == true)
                        {
                            __builder3.OpenElement(126, "div");
                            __builder3.AddAttribute(127, "class", "flex flex-wrap gap-1 mt-1");
                            foreach (var equipment in context.AssignedEquipment)
                            {
                                __builder3.OpenElement(128, "div");
                                __builder3.AddAttribute(129, "class", "am-settings-pill");
                                __builder3.AddContent(130, equipment.NameOfEquipment);
                                __builder3.CloseElement();
                            }
                            __builder3.CloseElement();
                        }
                        else
                        {
                            __builder3.OpenElement(131, "span");
                            __builder3.AddAttribute(132, "class", "text-sm text-gray-700 dark:text-gray-200");
                            // Same message as the mobile branch, without the ml-2 offset, since
                            // the grid column already separates it from the label.
                            __builder3.AddContent(133, localizer["no0assigned", localizer["Equipment"]]);
                            __builder3.CloseElement();
                        }
                        // Closes the col-span-3 equipment cell and then the grid opened at the
                        // start of this branch.
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                    }
                    // These closes end the card content, the stacked wrapper and the card itself,
                    // matching the opens at the top of the template. The content div closes after
                    // either branch, so each branch must leave all of its own elements closed for
                    // the tree to stay balanced.
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseElement();
        }

        /// <summary>
        /// Raised with the card's DTO when its edit button is clicked; what editing means is left
        /// to the parent.
        /// </summary>
        [Parameter]
        public EventCallback<ObservatoryDto> OnEdit { get; set; }

        /// <summary>
        /// Raised with the card's DTO on delete. Disabling the button only blocks the click; the
        /// parent must do the removal and pass an updated list.
        /// </summary>
        [Parameter]
        public EventCallback<ObservatoryDto> OnDelete { get; set; }

        /// <summary>
        /// Used only to turn each observatory's Timezone into display text, in both layouts.
        /// </summary>
        [Inject]
        public ITimeZoneService TimeZoneService { get; set; }

        /// <summary>
        /// Queried once in OnInitializedAsync, so later platform changes are not picked up until
        /// the component is initialized again.
        /// </summary>
        [Inject]
        public IPlatformDetectionService PlatformDetectionService { get; set; }

        /// <summary>
        /// Chooses between the two card layouts. It defaults to false, so the grid layout is used
        /// until detection completes.
        /// </summary>
        private bool IsMobilePlatform { get; set; }

        /// <summary>
        /// If IsMobilePlatformAsync throws, the exception leaves initialization and
        /// IsMobilePlatform stays false.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Cache platform detection result
            IsMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
        }

        /// <summary>
        /// Supplies the Latitude, Longitude, Timezone, Equipment and no0assigned texts. A key
        /// missing from the AppRes resources comes back from IStringLocalizer as the key name
        /// itself.
        /// </summary>
        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; }

        /// <summary>
        /// Defaults to an empty list, so an unset parameter renders no cards instead of passing
        /// null. A parent that explicitly passes null replaces this default.
        /// </summary>
        [Parameter]
        public List<ObservatoryDto> Observatories { get; set; } = [];
    }
}
