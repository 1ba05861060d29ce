/*
 * Shows a list of observatories in a grid one page at a time, with a pager underneath. Paging
 * happens in memory: `_pagedObservatories` slices the `Observatories` parameter using
 * `_currentPage` and `_pageSize`, and `_totalPages` is worked out from the same count. The pager
 * reports changes back through `OnPageChanged`, which stores the new page and size and re-renders,
 * so the slice is rebuilt. The columns show name, coordinates, the timezone display name from
 * `TimeZoneService`, sky quality text and assigned equipment. The edit and delete buttons do not
 * change any data; they pass the row's observatory to the parent through `OnEdit` and `OnDelete`.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;

namespace Blazor.UI.RCL.Components.Pages.Settings.Observatories
{
    public class ObservatoryGrid : ApplicationComponentBase
    {
        /// <summary>
        /// Set by the reference-capture callback passed to the grid when it renders.
        /// </summary>
        SfGrid<ObservatoryDto>? Grid;

        /// <summary>
        /// The count is cast to double so that the division keeps its fraction before rounding up.
        /// For example, 23 observatories with a page size of 10 give 2.3, which becomes 3 pages. An
        /// empty or null list gives 0 pages.
        /// </summary>
        int _totalPages =>
            (int)Math.Ceiling((double)(Observatories?.Count ?? 0) / _pageSize);

        /// <summary>
        /// Rebuilt on every read, so it always follows the current `Observatories`, `_currentPage`
        /// and `_pageSize`. The page number is 1-based: page 3 with a size of 10 skips 20 and takes
        /// up to 10, so 23 items yield the last 3. A null list yields an empty list.
        /// </summary>
        List<ObservatoryDto> _pagedObservatories
        {
            get
            {
                return Observatories?
                    .Skip((_currentPage - 1) * _pageSize)
                    .Take(_pageSize)
                    .ToList() ?? [];
            }
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "am-settings-grid-shell");
            // The grid gets only the current page's slice, not the whole list, and the pager below
            // drives which slice that is.
            __Blazor.Blazor.UI.RCL.Components.Pages.Settings.Observatories.ObservatoryGrid.TypeInference.CreateSfGrid_0<ObservatoryDto>(__builder, 2, 3, "am-settings-grid"
            , 4, _pagedObservatories
            , 5, false
            , 6, true
            , 7, true
            , 8, "100%"
            , 9, (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Syncfusion.Blazor.Grids.GridColumns>(10);
                __builder2.AddAttribute(11, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<Syncfusion.Blazor.Grids.GridColumn>(12);
                    __builder3.AddComponentParameter(13, "Field", "Name");
                    __builder3.AddComponentParameter(14, "HeaderText", "Name");
                    __builder3.AddComponentParameter(15, "Width", "200");
                    __builder3.AddComponentParameter(16, "MinWidth", "160");
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(17, "\n        ");
                    __builder3.OpenComponent<Syncfusion.Blazor.Grids.GridColumn>(18);
                    __builder3.AddComponentParameter(19, "Field", "Latitude");
                    __builder3.AddComponentParameter(20, "HeaderText", (string)(localizer["Latitude"]));
                    __builder3.AddComponentParameter(21, "Width", "90");
                    __builder3.AddComponentParameter(22, "MinWidth", "80");
                    // "N2" shows two decimal places, so a latitude of 51.4779 appears as 51.48 in
                    // the current culture's number format.
                    __builder3.AddComponentParameter(23, "Format", "N2");
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(24, "\n        ");
                    __builder3.OpenComponent<Syncfusion.Blazor.Grids.GridColumn>(25);
                    __builder3.AddComponentParameter(26, "Field", "Longitude");
                    __builder3.AddComponentParameter(27, "HeaderText", (string)(localizer["Longitude"]));
                    __builder3.AddComponentParameter(28, "Width", "90");
                    __builder3.AddComponentParameter(29, "MinWidth", "80");
                    __builder3.AddComponentParameter(30, "Format", "N2");
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(31, "\n        ");
                    __builder3.OpenComponent<Syncfusion.Blazor.Grids.GridColumn>(32);
                    __builder3.AddComponentParameter(33, "Field", "Timezone");
                    __builder3.AddComponentParameter(34, "HeaderText", (string)(localizer["Timezone"]));
                    __builder3.AddComponentParameter(35, "Width", "260");
                    __builder3.AddComponentParameter(36, "MinWidth", "220");
                    // The cell shows a readable name from `TimeZoneService` instead of the stored
                    // timezone value itself.
                    __builder3.AddAttribute(37, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object?>)((context) => (__builder4) => {
                        var obs = context as ObservatoryDto;
                        __builder4.AddContent(38, TimeZoneService.GetTimeZoneDisplayName(obs!.Timezone));
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(39, "\r\n        ");
                    __builder3.OpenComponent<Syncfusion.Blazor.Grids.GridColumn>(40);
                    __builder3.AddComponentParameter(41, "HeaderText", "Sky");
                    __builder3.AddComponentParameter(42, "Width", "220");
                    __builder3.AddComponentParameter(43, "MinWidth", "170");
                    __builder3.AddAttribute(44, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object?>)((context) => (__builder4) => {
                        var observatory = context as ObservatoryDto;
                        // Shows "Not set" when the row cannot be read as an `ObservatoryDto` or
                        // when the display text comes back null.
                        __builder4.AddContent(45, observatory?.GetSkyQualityDisplayText() ?? "Not set");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(46, "\r\n        ");
                    __builder3.OpenComponent<Syncfusion.Blazor.Grids.GridColumn>(47);
                    __builder3.AddComponentParameter(48, "HeaderText", (string)(localizer["Equipment"]));
                    __builder3.AddComponentParameter(49, "Width", "320");
                    __builder3.AddComponentParameter(50, "MinWidth", "240");
                    __builder3.AddAttribute(51, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object?>)((context) => (__builder4) => {
                        var observatory = context as ObservatoryDto;
                        // The `== true` comparison treats a null equipment collection the same as
                        // an empty one, so both reach the placeholder branch.
                        if (observatory!.AssignedEquipment?.Any() == true)
                        {
                            __builder4.OpenElement(52, "div");
                            __builder4.AddAttribute(53, "class", "flex flex-wrap gap-1");

                            // Each assigned item becomes its own pill inside one wrapping flex
                            // container, labelled with its `NameOfEquipment`.
                            foreach (var equipment in observatory.AssignedEquipment)
                            {
                                __builder4.OpenElement(54, "div");
                                __builder4.AddAttribute(55, "class", "am-settings-pill");
                                __builder4.AddContent(56, equipment.NameOfEquipment);
                                __builder4.CloseElement();
                            }

                            __builder4.CloseElement();
                        }
                        else
                        {
                            __builder4.OpenElement(57, "span");
                            __builder4.AddAttribute(58, "class", "text-gray-500");
                            // The localized word for "Equipment" is passed as the format argument
                            // of the "no0assigned" resource, so both parts of the message follow
                            // the current culture.
                            __builder4.AddContent(59, localizer["no0assigned", localizer["Equipment"]]);
                            __builder4.CloseElement();
                        }
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(60, "\r\n        ");
                    __builder3.OpenComponent<Syncfusion.Blazor.Grids.GridColumn>(61);
                    __builder3.AddComponentParameter(62, "HeaderText", "Actions");
                    __builder3.AddComponentParameter(63, "Width", "110");
                    __builder3.AddComponentParameter(64, "MinWidth", "100");
                    __builder3.AddAttribute(65, "Template", (Microsoft.AspNetCore.Components.RenderFragment<object?>)((context) => (__builder4) => {
                        // The row's object is captured by both button lambdas below, so each
                        // button reports its own row.
                        var obs = context as ObservatoryDto;
                        __builder4.OpenElement(66, "div");
                        __builder4.AddAttribute(67, "class", "flex space-x-2");
                        __builder4.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(68);
                        __builder4.AddComponentParameter(69, "CssClass", "am-action-btn am-action-btn--icon");
                        __builder4.AddComponentParameter(70, "IconCss", "e-icons e-edit");
                        // The callback is created with this component as its receiver, so the
                        // component re-renders once the parent's `OnEdit` handler finishes.
                        __builder4.AddComponentParameter(71, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnEdit.InvokeAsync(obs)));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(72, "\n                        ");
                        __builder4.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(73);
                        __builder4.AddComponentParameter(74, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--danger");
                        __builder4.AddComponentParameter(75, "IconCss", "e-icons e-trash");
                        // The delete button is disabled while the list holds one item or fewer, so
                        // the last observatory cannot be removed from this grid. If
                        // `Observatories` is null, the comparison is false and the button stays
                        // enabled.
                        __builder4.AddComponentParameter(76, "Disabled", this.Observatories?.Count <= 1);
                        // Deleting is left entirely to the parent's `OnDelete` handler. A smaller
                        // list only shows up here when the parent passes a new `Observatories`
                        // value.
                        __builder4.AddComponentParameter(77, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnDelete.InvokeAsync(obs)));
                        __builder4.CloseComponent();
                        __builder4.CloseElement();
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            )
            , 78, (Syncfusion.Blazor.Grids.SfGrid<ObservatoryDto> __value) => Grid = __value);
            __builder.CloseElement();
            __builder.AddMarkupContent(79, "\n\n");
            // The pager gets the full count and the page total worked out from the same list the
            // grid slices, so its labels match the rows shown.
            __builder.OpenComponent<Blazor.UI.RCL.Components.Common.PaginationComponent>(80);
            __builder.AddComponentParameter(81, "CurrentPage", (int)(_currentPage));
            __builder.AddComponentParameter(82, "CurrentPageSize", (int)(_pageSize));
            __builder.AddComponentParameter(83, "TotalCount", (int)(this.Observatories?.Count ?? 0));
            __builder.AddComponentParameter(84, "TotalPages", (int)(_totalPages));
            // The pager sends back a (page, size) tuple, which `OnPageChanged` unpacks into the
            // paging fields.
            __builder.AddComponentParameter(85, "OnPageChanged", (Microsoft.AspNetCore.Components.EventCallback<(int, int)>)(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<(int, int)>(this, OnPageChanged)));
            __builder.AddComponentParameter(86, "CompactMode", (bool)(true));
            __builder.AddComponentParameter(87, "ItemTypeName", (string)(localizer["Observatories"]));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Used only by the Timezone column template to turn the stored timezone into display text.
        /// </summary>
        [Inject]
        public Blazor.Services.View.Helper.Interfaces.ITimeZoneService TimeZoneService { get; set; } = default!;

        /// <summary>
        /// Supplies the localized column headers, the empty-equipment message and the pager's item
        /// label.
        /// </summary>
        [Inject]
        IStringLocalizer<LocalizationResources.AppRes> localizer { get; set; } = default!;

        /// <summary>
        /// Paging starts on the first page with 10 rows. The page number is 1-based to match the
        /// Skip formula in `_pagedObservatories`.
        /// </summary>
        int _currentPage = 1, _pageSize = 10;

        /// <summary>
        /// Defaults to an empty list, and the members above still guard against null with `?.` and
        /// `??`.
        /// </summary>
        [Parameter]
        public List<ObservatoryDto> Observatories { get; set; } = [];
        [Parameter] public EventCallback<ObservatoryDto> OnEdit { get; set; }
        [Parameter] public EventCallback<ObservatoryDto> OnDelete { get; set; }

        /// <summary>
        /// Both values are taken from the pager exactly as sent, without range checks. The
        /// re-render rebuilds `_pagedObservatories` and `_totalPages` from the new values.
        /// </summary>
        private Task OnPageChanged((int pageNumber, int pageSize) args)
        {
            (_currentPage, _pageSize) = args;
            StateHasChanged();
            return Task.CompletedTask;
        }
    }
}
