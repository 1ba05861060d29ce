/*
 * Shows a list of working directories in a Syncfusion grid one page at a time, with paging done by
 * this component rather than by the grid. The parent supplies the full Storages list and three
 * callbacks; each row's buttons raise the matching callback with that row's DTO, leaving re-sync,
 * edit and delete to the parent. The current page and page size live here, the page slice and page
 * count are recomputed from them on every render, and the pagination control below the grid
 * reports changes back through OnPageChanged, which stores them and re-renders.
 */
namespace Blazor.UI.RCL.Components.Pages.Settings.Storage;

using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;

/// <summary>
/// Grid view for Storages with Edit and Delete buttons.
/// </summary>
public class StoragesGridView : ApplicationComponentBase
{
    #region Parameters and Outputs

    /// <summary>
    /// The full, unpaged list from the parent; the paging members treat a null value as empty.
    /// </summary>
    [Parameter]
    public List<WorkingDirectoryDto> Storages { get; set; } = new();

    [Parameter]
    public EventCallback<WorkingDirectoryDto> OnEdit { get; set; }

    [Parameter]
    public EventCallback<WorkingDirectoryDto> OnDelete { get; set; }

    /// <summary>
    /// Raised by the refresh button in each row's actions cell with that row's DTO.
    /// </summary>
    [Parameter]
    public EventCallback<WorkingDirectoryDto> OnResyncImages { get; set; }

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; }

    #endregion

    // Pagination state
    private int _currentPage = 1;
    /// <summary>
    /// Changed together with _currentPage by the pagination control; paging starts at page 1 with
    /// 10 rows.
    /// </summary>
    private int _pageSize = 10;

    // Calculate total pages based on data size
    private int _totalPages => (int)Math.Ceiling((Storages?.Count ?? 0) / (double)_pageSize);

    // Paged data
    private List<WorkingDirectoryDto> _pagedStorages => 
        Storages?.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList() ?? new List<WorkingDirectoryDto>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "am-settings-grid-shell");

        builder.OpenComponent<SfGrid<WorkingDirectoryDto>>(2);
        builder.AddComponentParameter(3, "CssClass", "am-settings-grid");
        // The slice is recomputed on each render: with 23 storages and a page size of 10, page 3
        // skips 20 and takes the remaining 3, and _totalPages is Ceiling(23 / 10.0) = 3.
        builder.AddComponentParameter(4, "DataSource", _pagedStorages);
        // Grid paging stays off because the data is already cut to one page, so sorting only
        // reorders the rows of the current page.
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
                // Field values are matched by name to WorkingDirectoryDto properties, so renaming
                // a property also means changing these strings.
                columns.AddComponentParameter(13, "Field", "Name");
                columns.AddComponentParameter(14, "HeaderText", localizer["Name"].Value);
                columns.AddComponentParameter(15, "Width", "170");
                columns.AddComponentParameter(16, "MinWidth", "140");
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(18);
                columns.AddComponentParameter(19, "Field", "BasePath");
                columns.AddComponentParameter(20, "HeaderText", localizer["BasePath"].Value);
                columns.AddComponentParameter(21, "Width", "260");
                columns.AddComponentParameter(22, "MinWidth", "220");
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(24);
                columns.AddComponentParameter(25, "Field", "ArchivePath");
                columns.AddComponentParameter(26, "HeaderText", localizer["ArchivePath"].Value);
                columns.AddComponentParameter(27, "Width", "220");
                columns.AddComponentParameter(28, "MinWidth", "180");
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(30);
                columns.AddComponentParameter(31, "Field", "NotImportedPath");
                columns.AddComponentParameter(32, "HeaderText", localizer["NotImpPath"].Value);
                columns.AddComponentParameter(33, "Width", "220");
                columns.AddComponentParameter(34, "MinWidth", "180");
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(36);
                columns.AddComponentParameter(37, "Field", "CalibrationFilesPath");
                columns.AddComponentParameter(38, "HeaderText", "Calibration files path");
                columns.AddComponentParameter(39, "Width", "240");
                columns.AddComponentParameter(40, "MinWidth", "180");
                columns.CloseComponent();

                // No Field is bound here; the template builds the cell text from the whole row
                // DTO.
                columns.OpenComponent<GridColumn>(42);
                columns.AddComponentParameter(43, "HeaderText", localizer["PathStructure"].Value);
                columns.AddComponentParameter(44, "Width", "320");
                columns.AddComponentParameter(45, "MinWidth", "240");
                columns.AddAttribute(46, "Template", (RenderFragment<object>)(context => cell =>
                {
                    // The grid passes the row as object, so it is cast back to the DTO before the
                    // helper formats the path preview.
                    var directory = context as WorkingDirectoryDto;
                    cell.AddContent(47, WorkingDirectoryPreviewHelper.GenerateSafePathPreview(directory, false, null));
                }));
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(49);
                columns.AddComponentParameter(50, "HeaderText", localizer["Actions"].Value);
                columns.AddComponentParameter(51, "Width", "110");
                columns.AddComponentParameter(52, "MinWidth", "100");
                columns.AddAttribute(53, "Template", (RenderFragment<object>)(context => cell =>
                {
                    // Captured by the three button lambdas below, so each button raises its
                    // callback with this row's DTO, not whichever row renders last.
                    var storage = context as WorkingDirectoryDto;
                    cell.OpenElement(54, "div");
                    cell.AddAttribute(55, "class", "flex space-x-2");

                    cell.OpenComponent<SfButton>(56);
                    cell.AddComponentParameter(57, "CssClass", "am-action-btn am-action-btn--icon");
                    cell.AddComponentParameter(58, "IconCss", "e-icons e-refresh");
                    cell.AddComponentParameter(59, "title", "Re-sync images");
                    // The callback has this grid as receiver, so after the parent's handler
                    // completes the grid re-renders too.
                    cell.AddComponentParameter(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnResyncImages.InvokeAsync(storage)));
                    cell.CloseComponent();

                    cell.OpenComponent<SfButton>(62);
                    cell.AddComponentParameter(63, "CssClass", "am-action-btn am-action-btn--icon");
                    cell.AddComponentParameter(64, "IconCss", "e-icons e-edit");
                    cell.AddComponentParameter(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdit.InvokeAsync(storage)));
                    cell.CloseComponent();

                    cell.OpenComponent<SfButton>(67);
                    cell.AddComponentParameter(68, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--danger");
                    cell.AddComponentParameter(69, "IconCss", "e-icons e-trash");
                    cell.AddComponentParameter(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDelete.InvokeAsync(storage)));
                    cell.CloseComponent();

                    cell.CloseElement();
                }));
                columns.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenComponent<PaginationComponent>(72);
        // TotalCount is the size of the full list rather than of the current page, so the control
        // can show the overall position.
        builder.AddComponentParameter(73, "CurrentPage", _currentPage);
        builder.AddComponentParameter(74, "CurrentPageSize", _pageSize);
        builder.AddComponentParameter(75, "TotalCount", Storages?.Count ?? 0);
        builder.AddComponentParameter(76, "TotalPages", _totalPages);
        builder.AddComponentParameter(77, "OnPageChanged", EventCallback.Factory.Create<(int, int)>(this, OnPageChanged));
        builder.AddComponentParameter(78, "CompactMode", true);
        builder.AddComponentParameter(79, "ItemTypeName", localizer["Storages"].Value);
        builder.CloseComponent();
    }

    // Handle page change
    private Task OnPageChanged((int page, int pageSize) args)
    {
        // The page and size come straight from the control; StateHasChanged then re-renders so
        // _pagedStorages and _totalPages are recomputed from the new values.
        _currentPage = args.page;
        _pageSize = args.pageSize;
        StateHasChanged();
        return Task.CompletedTask;
    }
}
