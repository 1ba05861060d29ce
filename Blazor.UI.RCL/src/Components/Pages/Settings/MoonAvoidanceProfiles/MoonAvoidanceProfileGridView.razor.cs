/*
 * Shows moon avoidance profiles in a Syncfusion grid, with the paging done by this component
 * rather than by the grid. The grid's own paging is off, and it receives only the current page
 * slice from _pagedProfiles. A PaginationComponent below the grid reports page and size changes
 * through OnPageChanged, and the next render slices the list again. Clicks pass the clicked
 * profile up to the parent: in read-only mode or for a system default profile there is only a view
 * button that raises OnEdit; otherwise there are edit and delete buttons. Because the grid holds
 * one page, its sorting reorders only that page.
 */
using Shared.Model.DTO.Settings;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Pages.Settings.MoonAvoidanceProfiles
{
    public class MoonAvoidanceProfileGridView : ApplicationComponentBase
    {
        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        [Parameter]
        public List<MoonAvoidanceProfileDto> Profiles { get; set; } = new();

        [Parameter]
        public EventCallback<MoonAvoidanceProfileDto> OnEdit { get; set; }

        [Parameter]
        public EventCallback<MoonAvoidanceProfileDto> OnDelete { get; set; }

        [Parameter]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Page numbers start at 1, and this starts on the first page.
        /// </summary>
        private int _currentPage = 1;
        private int _pageSize = 10;
        /// <summary>
        /// Example: 21 profiles at size 10 give Ceiling(2.1) = 3 pages. An empty or null list gives
        /// 0 pages, which OnParametersSet raises to page 1.
        /// </summary>
        private int _totalPages => (int)Math.Ceiling((Profiles?.Count ?? 0) / (double)_pageSize);
        /// <summary>
        /// Skip starts at (page - 1) * size, so page 1 begins at index 0. Example: page 3 with size
        /// 10 takes items 20 to 29, or fewer on the last page. OnParametersSet clamps _currentPage
        /// when Profiles shrinks, so the page stays within range.
        /// </summary>
        private List<MoonAvoidanceProfileDto> _pagedProfiles =>
            (Profiles?.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList() ?? new List<MoonAvoidanceProfileDto>());

        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            // Example: on page 3 of 21 profiles, the list drops to 15, so there are now 2 pages
            // and _currentPage becomes 2. If the list becomes empty, there are 0 pages and
            // Math.Max keeps the page at 1, so the Skip offset stays at 0.
            if (_currentPage > _totalPages)
            {
                _currentPage = Math.Max(1, _totalPages);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "am-settings-grid-shell");

            builder.OpenComponent<SfGrid<MoonAvoidanceProfileDto>>(2);
            builder.AddComponentParameter(3, "CssClass", "am-settings-grid");
            // The slice is rebuilt on each render, so a new page or page size takes effect as soon
            // as the component renders again.
            builder.AddComponentParameter(4, "DataSource", (IEnumerable<MoonAvoidanceProfileDto>)_pagedProfiles);
            // Grid paging stays off because the grid only ever gets one page; the
            // PaginationComponent below does the paging instead.
            builder.AddComponentParameter(5, "AllowPaging", false);
            builder.AddComponentParameter(6, "AllowSorting", true);
            builder.AddComponentParameter(7, "AllowResizing", true);
            builder.AddComponentParameter(8, "Width", "100%");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<GridColumns>(10);
                grid.AddAttribute(11, "ChildContent", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<GridColumn>(12);
                    columns.AddComponentParameter(13, "Field", "Name");
                    columns.AddComponentParameter(14, "HeaderText", (string)localizer["Name"]);
                    columns.AddComponentParameter(15, "Width", "170");
                    columns.AddComponentParameter(16, "MinWidth", "140");
                    // Column templates receive the row as object, so it is cast back to the DTO
                    // before its Name and IsSystemDefault are read.
                    columns.AddAttribute(17, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var profile = context as MoonAvoidanceProfileDto;
                        cell.OpenElement(18, "div");
                        cell.AddAttribute(19, "class", "flex flex-col");
                        cell.OpenElement(20, "span");
                        cell.AddAttribute(21, "class", "font-medium");
                        cell.AddContent(22, profile.Name);
                        cell.CloseElement();
                        if (profile.IsSystemDefault)
                        {
                            cell.OpenElement(23, "span");
                            cell.AddAttribute(24, "class", "text-xs text-blue-600 dark:text-blue-400 font-medium");
                            cell.AddContent(25, (string)localizer["SystemDefault"]);
                            cell.CloseElement();
                        }
                        cell.CloseElement();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(26);
                    columns.AddComponentParameter(27, "HeaderText", (string)localizer["Description"]);
                    columns.AddComponentParameter(28, "Field", "Description");
                    columns.AddComponentParameter(29, "Width", "240");
                    columns.AddComponentParameter(30, "MinWidth", "180");
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(31);
                    columns.AddComponentParameter(32, "HeaderText", (string)localizer["FullMoonDistance"]);
                    columns.AddComponentParameter(33, "Field", "FullMoonDistanceDegrees");
                    columns.AddComponentParameter(34, "Width", "130");
                    columns.AddComponentParameter(35, "MinWidth", "110");
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(36);
                    columns.AddComponentParameter(37, "HeaderText", (string)localizer["WidthInDays"]);
                    columns.AddComponentParameter(38, "Field", "WidthInDays");
                    columns.AddComponentParameter(39, "Width", "120");
                    columns.AddComponentParameter(40, "MinWidth", "100");
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(41);
                    columns.AddComponentParameter(42, "HeaderText", (string)localizer["Actions"]);
                    columns.AddComponentParameter(43, "Width", "120");
                    columns.AddComponentParameter(44, "MinWidth", "110");
                    columns.AddAttribute(45, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var profile = context as MoonAvoidanceProfileDto;
                        cell.OpenElement(46, "div");
                        cell.AddAttribute(47, "class", "flex gap-2");
                        // Both branches raise OnEdit, so the parent decides how the profile opens;
                        // only editable profiles, when not read-only, get the delete button.
                        if (IsReadOnly || profile.IsSystemDefault)
                        {
                            cell.OpenComponent<SfButton>(48);
                            cell.AddComponentParameter(49, "CssClass", "am-action-btn am-action-btn--icon");
                            cell.AddComponentParameter(50, "IconCss", "e-icons e-eye");
                            // The lambda captures this row's profile, so each button reports the
                            // profile on its own row.
                            cell.AddComponentParameter(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdit.InvokeAsync(profile)));
                            cell.AddComponentParameter(52, "title", (string)localizer["View"]);
                            cell.CloseComponent();
                        }
                        else
                        {
                            cell.OpenComponent<SfButton>(53);
                            cell.AddComponentParameter(54, "CssClass", "am-action-btn am-action-btn--icon");
                            cell.AddComponentParameter(55, "IconCss", "e-icons e-edit");
                            cell.AddComponentParameter(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdit.InvokeAsync(profile)));
                            cell.AddComponentParameter(57, "title", (string)localizer["Edit"]);
                            cell.CloseComponent();

                            cell.OpenComponent<SfButton>(58);
                            cell.AddComponentParameter(59, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--danger");
                            cell.AddComponentParameter(60, "IconCss", "e-icons e-trash");
                            cell.AddComponentParameter(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDelete.InvokeAsync(profile)));
                            cell.AddComponentParameter(62, "title", (string)localizer["Delete"]);
                            cell.CloseComponent();
                        }
                        cell.CloseElement();
                    }));
                    columns.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();

            // The pager is placed after the grid shell div, not inside it, and it is fed from the
            // full list rather than the slice.
            builder.OpenComponent<PaginationComponent>(63);
            builder.AddComponentParameter(64, "CurrentPage", _currentPage);
            builder.AddComponentParameter(65, "CurrentPageSize", _pageSize);
            // The total is the full list's count, not the page slice's, so the pager shows all
            // profiles.
            builder.AddComponentParameter(66, "TotalCount", Profiles?.Count ?? 0);
            builder.AddComponentParameter(67, "TotalPages", _totalPages);
            builder.AddComponentParameter(68, "OnPageChanged", EventCallback.Factory.Create<(int, int)>(this, OnPageChanged));
            builder.AddComponentParameter(69, "CompactMode", true);
            builder.AddComponentParameter(70, "ItemTypeName", (string)localizer["Profiles"]);
            builder.CloseComponent();
        }

        /// <summary>
        /// Stores both values from the pager; nothing else is reset, and the new slice comes from
        /// _pagedProfiles on the next render. Example: page 2 with size 25 skips 25 profiles and
        /// takes up to 25.
        /// </summary>
        private Task OnPageChanged((int currentPage, int pageSize) args)
        {
            _currentPage = args.currentPage;
            _pageSize = args.pageSize;
            StateHasChanged();
            return Task.CompletedTask;
        }
    }
}
