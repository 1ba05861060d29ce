/*
 * Renders a client-side paged view of an equipment list. The `Equipments` list is sliced into the
 * current page, and that slice is handed to a Syncfusion grid with its own paging turned off. A
 * `PaginationComponent` below the grid reports page changes back through `OnPageChanged`, which
 * updates the page state and re-renders with a new slice. Columns are built through nested render
 * fragments: camera and telescope cells show details and pills, and the action cell raises
 * `OnEdit` or `OnDelete` with the row's item. Filter pills come from `AssignedFilters` when any
 * exist, otherwise from `Filters`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;

namespace Blazor.UI.RCL.Components.Pages.Settings.Equipment
{
    public class EquipmentGridView : ApplicationComponentBase
    {
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        /// <summary>
        /// The page number is 1-based, which the slice arithmetic in `_pagedEquipments` relies on.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// This starts at 10 and is replaced by whatever size the pagination component reports.
        /// </summary>
        private int _pageSize = 10;

        /// <summary>
        /// The list may still be null at render time, because every use below goes through `?.` and
        /// falls back to zero or an empty list.
        /// </summary>
        [Parameter] public List<EquipmentDto> Equipments { get; set; } = null!;

        /// <summary>
        /// The count is rounded up, so 23 items at size 10 gives 2.3, then 3 pages. An empty or
        /// null list gives 0.
        /// </summary>
        private int _totalPages => (int)Math.Ceiling((double)(Equipments?.Count ?? 0) / _pageSize);
        /// <summary>
        /// This is recomputed as a new list on each access. For example, page 3 at size 10 skips 20
        /// and takes 10, which yields items 21 to 30. A page past the end yields an empty list.
        /// </summary>
        private List<EquipmentDto> _pagedEquipments => Equipments?
            .Skip((_currentPage - 1) * _pageSize)
            .Take(_pageSize)
            .ToList() ?? new List<EquipmentDto>();

        /// <summary>
        /// The tuple carries both values because the pagination component can change page and page
        /// size in a single event. Re-rendering passes the new slice to the grid.
        /// </summary>
        private Task OnPageChanged((int currentPage, int pageSize) args)
        {
            _currentPage = args.currentPage;
            _pageSize = args.pageSize;
            StateHasChanged();
            return Task.CompletedTask;
        }

        [Parameter] public EventCallback<EquipmentDto> OnEdit { get; set; }
        [Parameter] public EventCallback<EquipmentDto> OnDelete { get; set; }

        /// <summary>
        /// The sequence numbers are fixed constants per call site, so Blazor can diff successive
        /// renders of this tree.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "am-settings-grid-shell");
            builder.OpenComponent<SfGrid<EquipmentDto>>(2);
            builder.AddComponentParameter(3, "CssClass", "am-settings-grid");
            // Only the current page's rows reach the grid, so its built-in sorting and filtering
            // act on those rows alone. Paging is handled by the `PaginationComponent` instead.
            builder.AddComponentParameter(4, "DataSource", _pagedEquipments);
            builder.AddComponentParameter(5, "AllowPaging", false);
            builder.AddComponentParameter(6, "AllowFiltering", true);
            builder.AddComponentParameter(7, "AllowSorting", true);
            builder.AddComponentParameter(8, "Height", "100%");
            // The method group is cast to `RenderFragment` so the grid receives it as child
            // content.
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)BuildGridColumns);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<PaginationComponent>(10);
            builder.AddComponentParameter(11, "CurrentPage", _currentPage);
            builder.AddComponentParameter(12, "CurrentPageSize", _pageSize);
            // The total count comes from the full list, not the page slice, so the pager can show
            // the overall size.
            builder.AddComponentParameter(13, "TotalCount", Equipments?.Count ?? 0);
            builder.AddComponentParameter(14, "TotalPages", _totalPages);
            // Passing `this` as the receiver ties the callback to this component's render cycle.
            builder.AddComponentParameter(15, "OnPageChanged", EventCallback.Factory.Create<(int, int)>(this, OnPageChanged));
            builder.AddComponentParameter(16, "CompactMode", true);
            builder.AddComponentParameter(17, "ItemTypeName", (string)localizer["Equipment"]);
            builder.CloseComponent();
        }

        /// <summary>
        /// The grid expects its columns wrapped in a `GridColumns` component, so this only nests
        /// `BuildColumnList` inside it.
        /// </summary>
        private void BuildGridColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridColumns>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)BuildColumnList);
            builder.CloseComponent();
        }

        private void BuildColumnList(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridColumn>(0);
            // Only this column binds by property name. The others render through templates and
            // have no `Field`.
            builder.AddComponentParameter(1, "Field", "NameOfEquipment");
            builder.AddComponentParameter(2, "HeaderText", (string)localizer["Name"]);
            builder.AddComponentParameter(3, "Width", "140");
            builder.AddComponentParameter(4, "MinWidth", "120");
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(5);
            builder.AddComponentParameter(6, "HeaderText", (string)localizer["Camera"]);
            builder.AddComponentParameter(7, "Width", "290");
            builder.AddComponentParameter(8, "MinWidth", "240");
            // The grid supplies each row as an object, and the `as` cast turns it back into an
            // `EquipmentDto` for the cell builder.
            builder.AddAttribute(9, "Template", (RenderFragment<object>)(context => cell => BuildCameraCell(cell, context as EquipmentDto)));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(10);
            builder.AddComponentParameter(11, "HeaderText", (string)localizer["Telescope"]);
            builder.AddComponentParameter(12, "Width", "290");
            builder.AddComponentParameter(13, "MinWidth", "240");
            builder.AddAttribute(14, "Template", (RenderFragment<object>)(context => cell => BuildTelescopeCell(cell, context as EquipmentDto)));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(15);
            builder.AddComponentParameter(16, "HeaderText", (string)localizer["Actions"]);
            builder.AddComponentParameter(17, "Width", "110");
            builder.AddComponentParameter(18, "MinWidth", "100");
            builder.AddAttribute(19, "Template", (RenderFragment<object>)(context => cell => BuildActionsCell(cell, context as EquipmentDto)));
            builder.CloseComponent();
        }

        private void BuildCameraCell(RenderTreeBuilder builder, EquipmentDto equipment)
        {
            // When there is no camera, nothing is emitted and the cell stays blank.
            if (equipment.Camera != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "grid grid-cols-2 !overflow-auto");

                builder.OpenComponent<CardLabelValue>(2);
                builder.AddComponentParameter(3, "Label", (string)localizer["Camera"]);
                builder.AddComponentParameter(4, "Value", equipment.Camera.Name);
                builder.AddComponentParameter(5, "ValueCssClass", "text-m");
                builder.AddComponentParameter(6, "LabelCssClass", "text-m font-semibold");
                builder.CloseComponent();

                builder.OpenComponent<CardLabelValue>(7);
                builder.AddComponentParameter(8, "Label", (string)localizer["ColorMode"]);
                // The label text is chosen by the `IsMono` flag, then localized.
                builder.AddComponentParameter(9, "Value", (string)(equipment.Camera.IsMono ? localizer["Mono"] : localizer["Color"]));
                builder.CloseComponent();

                builder.OpenComponent<CardLabelValue>(10);
                builder.AddComponentParameter(11, "Label", (string)localizer["Name"]);
                builder.AddComponentParameter(12, "Value", equipment.Camera.Name);
                builder.CloseComponent();

                builder.OpenComponent<CardLabelValue>(13);
                builder.AddComponentParameter(14, "Label", (string)localizer["PixelSize"]);
                // The value is shown with two decimals, so 3.76 becomes "3.76 μm" and 4 becomes
                // "4.00 μm".
                builder.AddComponentParameter(15, "Value", equipment.Camera.PixelSize.ToString("0.00") + " μm");
                builder.CloseComponent();

                builder.OpenComponent<CardLabelValue>(16);
                builder.AddComponentParameter(17, "Label", (string)localizer["Pixel"]);
                builder.AddComponentParameter(18, "Value", $"{equipment.Camera.PixelX} x {equipment.Camera.PixelY}");
                builder.CloseComponent();

                builder.CloseElement();

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "flex flex-wrap gap-1 mt-2");

                var filters = GetDisplayFilters(equipment);

                // An empty filter list shows a localized placeholder instead of pills.
                if (filters.Any())
                {
                    // Every pill reuses sequence numbers 21 to 23. Repeating numbers inside a loop
                    // is the normal Blazor pattern.
                    foreach (var filter in filters)
                    {
                        builder.OpenElement(21, "span");
                        builder.AddAttribute(22, "class", "am-settings-pill am-settings-pill--primary");
                        builder.AddContent(23, filter);
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.OpenElement(24, "span");
                    builder.AddAttribute(25, "class", "text-gray-500 dark:text-gray-400 text-sm");
                    builder.AddContent(26, (string)localizer["NoFilter"]);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
        }

        private void BuildTelescopeCell(RenderTreeBuilder builder, EquipmentDto equipment)
        {
            // Like the camera cell, this renders nothing when no telescope is set.
            if (equipment.Telescope != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "grid grid-cols-2 !overflow-auto");

                builder.OpenComponent<CardLabelValue>(2);
                builder.AddComponentParameter(3, "Label", (string)localizer["Telescope"]);
                builder.AddComponentParameter(4, "Value", equipment.Telescope.NameTelescope);
                builder.AddComponentParameter(5, "ValueCssClass", "text-m");
                builder.AddComponentParameter(6, "LabelCssClass", "text-m font-semibold");
                builder.CloseComponent();

                builder.OpenComponent<CardLabelValue>(7);
                builder.AddComponentParameter(8, "Label", (string)localizer["Dimensions"]);
                // The ratio is read from the equipment, not the telescope. For example, an 80
                // aperture, 480 focal length and ratio 6 renders as "80/480 (f/6.0)".
                builder.AddComponentParameter(9, "Value", $"{equipment.Telescope.Aperture:0}/{equipment.Telescope.FocalLength:0} (f/{equipment.FocalRatio:0.0})");
                builder.CloseComponent();

                builder.OpenComponent<CardLabelValue>(10);
                builder.AddComponentParameter(11, "Label", (string)localizer["PixelScale"]);
                // The scale is rounded to two decimals, so 1.6154 becomes "1.62\"/px".
                builder.AddComponentParameter(12, "Value", equipment.PixelScale.ToString("0.00") + "\"/px");
                builder.CloseComponent();

                builder.OpenComponent<CardLabelValue>(13);
                builder.AddComponentParameter(14, "Label", (string)localizer["FOV"]);
                builder.AddComponentParameter(15, "Value", equipment.FOV);
                builder.CloseComponent();

                builder.CloseElement();

                // This wrapper div is emitted even without a rotator, in which case it stays
                // empty.
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "mt-2");

                if (equipment.HasRotator)
                {
                    builder.OpenElement(18, "span");
                    builder.AddAttribute(19, "class", "am-settings-pill am-settings-pill--success");
                    builder.AddContent(20, (string)localizer["HasRotator"]);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
        }

        /// <summary>
        /// Each row gets its own buttons, whose lambdas capture that row's `equipment`, so the
        /// callbacks receive the clicked item.
        /// </summary>
        private void BuildActionsCell(RenderTreeBuilder builder, EquipmentDto equipment)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex space-x-2");

            builder.OpenComponent<SfButton>(2);
            builder.AddComponentParameter(3, "CssClass", "am-action-btn am-action-btn--icon");
            builder.AddComponentParameter(4, "IconCss", "e-icons e-edit");
            // When the parent has not bound `OnEdit`, invoking the callback does nothing.
            builder.AddComponentParameter(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdit.InvokeAsync(equipment)));
            builder.CloseComponent();

            builder.OpenComponent<SfButton>(6);
            builder.AddComponentParameter(7, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--danger");
            builder.AddComponentParameter(8, "IconCss", "e-icons e-trash");
            builder.AddComponentParameter(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDelete.InvokeAsync(equipment)));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// This picks between two sources: `AssignedFilters` take priority, and `Filters` are used
        /// only when none are assigned.
        /// </summary>
        private static IReadOnlyList<string> GetDisplayFilters(EquipmentDto equipment)
        {
            // Assigned filters are ordered by `SortOrder`, then blank names are dropped, then
            // names are de-duplicated case-insensitively. `Distinct` keeps the first occurrence,
            // so given "Ha" (order 1) and "HA" (order 2), only "Ha" remains.
            if (equipment?.AssignedFilters?.Any() == true)
            {
                return equipment.AssignedFilters
                    .OrderBy(f => f.SortOrder)
                    .Select(f => f.FilterName)
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }

            // Fallback values are sorted by their type's default ordering, then turned into text
            // with `ToString()`. This path does no blank removal and no de-duplication.
            if (equipment?.Filters?.Any() == true)
            {
                return equipment.Filters
                    .OrderBy(f => f)
                    .Select(f => f.ToString())
                    .ToList();
            }

            // With neither source populated, the empty result makes the camera cell show the
            // no-filter placeholder.
            return Array.Empty<string>();
        }
    }
}
