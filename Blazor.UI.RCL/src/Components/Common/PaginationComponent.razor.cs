/*
 * Renders a pagination bar from its parameters, in two layouts: a stacked block for small screens
 * and a single row for larger ones. Both layouts are built from the same navigation and page-size
 * helpers. The component never changes its own page or page size. Every page change and page-size
 * change is raised through OnPageChanged as a (page, pageSize) pair, and the parent must pass the
 * new CurrentPage and CurrentPageSize back in. GetPageNumbers builds the visible page window and
 * uses 0 to mark an ellipsis. GetPageSizeOptions builds the dropdown list from the custom options
 * or from generated defaults.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.DropDowns;

namespace Blazor.UI.RCL.Components.Common;

public class PaginationComponent : ApplicationComponentBase
{
    /// <summary>
    /// CurrentPage is 1-based. The result counters clamp values below 1 with Math.Max, and the
    /// first and previous buttons are disabled at 1 or below.
    /// </summary>
    [Parameter] public int CurrentPage { get; set; } = 1;
    [Parameter] public int CurrentPageSize { get; set; } = 20;
    [Parameter] public int TotalPages { get; set; } = 1;
    [Parameter] public int TotalCount { get; set; }

    /// <summary>
    /// The tuple carries the requested page and the page size. Because nothing here assigns
    /// CurrentPage, the display stays the same until the parent re-renders with new values.
    /// </summary>
    [Parameter] public EventCallback<(int page, int pageSize)> OnPageChanged { get; set; }

    [Parameter] public bool ShowPagination { get; set; } = true;
    [Parameter] public bool ShowPageSizeSelector { get; set; } = true;
    [Parameter] public bool ShowResultsCounter { get; set; } = true;
    [Parameter] public string ItemTypeName { get; set; } = "";

    [Parameter] public string CssClass { get; set; } = "";
    /// <summary>
    /// When this is null, or no entry lies within MinPageSize..MaxPageSize, the options are
    /// generated from MinPageSize to MaxPageSize in steps of 5.
    /// </summary>
    [Parameter] public IEnumerable<int> PageSizeOptions { get; set; }
    [Parameter] public bool CompactMode { get; set; }
    [Parameter] public int MinPageSize { get; set; } = 5;
    [Parameter] public int MaxPageSize { get; set; } = 100;
    /// <summary>
    /// This value is halved with integer division to give the pages shown on each side of the
    /// current one. Both 4 and 5 give 2 on each side, so the window holds up to 5 pages.
    /// </summary>
    [Parameter] public int MaxPagesToShow { get; set; } = 5;

    [Inject] private IStringLocalizer<AppRes> localizer { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With pagination hidden, the component emits no markup at all.
        if (!ShowPagination)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetPaginationContainerClass());

        // Small screens: navigation on top, page size and compact counter below
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "space-y-2 sm:hidden");
        // Each helper numbers its frames from 0. The region keeps those numbers apart from this
        // method's own numbers, so the same helper can be called once per layout.
        builder.OpenRegion(4);
        RenderNavigation(builder, "am-pagination__actions flex items-center justify-center gap-1.5");
        builder.CloseRegion();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "flex items-end justify-between gap-3");
        if (ShowPageSizeSelector)
        {
            builder.OpenRegion(7);
            RenderPageSizeSelector(builder, "am-pagination__meta flex items-center gap-2 text-xs sm:text-sm");
            builder.CloseRegion();
        }
        if (ShowResultsCounter)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "am-pagination__meta text-right text-xs sm:text-sm");
            builder.OpenElement(10, "span");
            // The compact counter has no localized words, for example "41-45 / 45".
            builder.AddContent(11, GetCompactResultsText());
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Larger screens: page size, navigation and full counter in one row
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "hidden sm:flex sm:items-center sm:justify-between sm:gap-4");
        if (ShowPageSizeSelector)
        {
            builder.OpenRegion(14);
            RenderPageSizeSelector(builder, "am-pagination__meta flex items-center gap-2 text-sm");
            builder.CloseRegion();
        }
        builder.OpenRegion(15);
        RenderNavigation(builder, "am-pagination__actions flex items-center justify-center gap-2");
        builder.CloseRegion();
        if (ShowResultsCounter)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "am-pagination__meta self-end text-right text-xs sm:self-auto sm:text-sm");
            builder.OpenElement(18, "span");
            // For example, CurrentPage 3, size 20 and TotalCount 45 give "Showing 41 - 45 of 45".
            builder.AddContent(19, $"{localizer["Showing"]} {GetResultStart()} - {GetResultEnd()} {localizer["of"]} {TotalCount}");
            if (!string.IsNullOrEmpty(ItemTypeName))
            {
                builder.AddContent(20, $" {ItemTypeName}");
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderNavigation(RenderTreeBuilder builder, string actionsClass)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", actionsClass);
        // Next and last are disabled when CurrentPage >= TotalPages. This also covers TotalPages
        // 0.
        RenderNavButton(builder, 2, "e-chevron-left-double", GoToFirstPage, CurrentPage <= 1);
        RenderNavButton(builder, 3, "e-chevron-left", GoToPreviousPage, CurrentPage <= 1);
        builder.OpenRegion(4);
        RenderPageButtons(builder);
        builder.CloseRegion();
        RenderNavButton(builder, 5, "e-chevron-right", GoToNextPage, CurrentPage >= TotalPages);
        RenderNavButton(builder, 6, "e-chevron-right-double", GoToLastPage, CurrentPage >= TotalPages);
        builder.CloseElement();
    }

    private void RenderNavButton(RenderTreeBuilder builder, int sequence, string icon, Func<Task> onClick, bool disabled)
    {
        // Each button gets its own region, so its fixed inner sequence numbers 0 to 7 can repeat
        // for all four buttons.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "am-pagination__nav-button");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(4, "disabled", disabled);
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", $"e-icons {icon}");
        builder.AddAttribute(7, "aria-hidden", "true");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderPageButtons(RenderTreeBuilder builder)
    {
        foreach (var pageNum in GetPageNumbers())
        {
            // 0 is never a real page. GetPageNumbers uses it as the ellipsis marker.
            if (pageNum == 0)
            {
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "am-pagination__ellipsis");
                builder.AddContent(2, "...");
                builder.CloseElement();
            }
            else if (pageNum == CurrentPage)
            {
                // The current page is shown highlighted and disabled, with no click handler.
                builder.OpenElement(3, "button");
                builder.AddAttribute(4, "type", "button");
                builder.AddAttribute(5, "class", "am-pagination__page-button am-primary-btn");
                builder.AddAttribute(6, "disabled", "true");
                builder.AddContent(7, pageNum);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(8, "button");
                builder.AddAttribute(9, "type", "button");
                builder.AddAttribute(10, "class", "am-pagination__page-button");
                // Each foreach iteration has its own pageNum, so every button's lambda requests
                // its own page.
                builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(pageNum)));
                builder.AddContent(12, pageNum);
                builder.CloseElement();
            }
        }
    }

    private void RenderPageSizeSelector(RenderTreeBuilder builder, string containerClass)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", containerClass);
        builder.OpenElement(2, "span");
        builder.AddContent(3, $"{localizer["PageSize"]}:");
        builder.CloseElement();
        builder.OpenComponent<SfDropDownList<int, int>>(4);
        builder.AddComponentParameter(5, "Value", CurrentPageSize);
        builder.AddComponentParameter(6, "DataSource", (IEnumerable<int>)GetPageSizeOptions());
        builder.AddComponentParameter(7, "CssClass", "am-pagination__page-size am-select-control am-select-control--compact");
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(child =>
        {
            // Value changes are handled through the nested events child component. They are routed
            // to OnPageSizeDropdownChanged.
            child.OpenComponent<DropDownListEvents<int, int>>(9);
            child.AddComponentParameter(10, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<int, int>>(this, OnPageSizeDropdownChanged));
            child.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private async Task GoToPage(int page)
    {
        // Requests outside 1..TotalPages, or for the current page, are dropped. For example,
        // GoToNextPage on the last page asks for TotalPages + 1 and nothing is raised.
        if (page >= 1 && page <= TotalPages && page != CurrentPage)
        {
            await OnPageChanged.InvokeAsync((page, CurrentPageSize));
        }
    }

    private async Task GoToFirstPage() => await GoToPage(1);
    private async Task GoToLastPage() => await GoToPage(TotalPages);
    private async Task GoToNextPage() => await GoToPage(CurrentPage + 1);
    private async Task GoToPreviousPage() => await GoToPage(CurrentPage - 1);

    private async Task OnPageSizeDropdownChanged(ChangeEventArgs<int, int> args)
    {
        int newPageSize = args.Value;
        // A size outside MinPageSize..MaxPageSize is ignored. A valid size always restarts at page
        // 1, because the old page number may not exist under the new size.
        if (newPageSize >= MinPageSize && newPageSize <= MaxPageSize)
        {
            // Reset to page 1 when page size changes for better UX
            await OnPageChanged.InvokeAsync((1, newPageSize));
        }
    }

    /// <summary>
    /// Worked example: CurrentPage 6, TotalPages 10 and MaxPagesToShow 5 give halfRange 2,
    /// startPage 4 and endPage 8. The result is [1, 0, 4, 5, 6, 7, 8, 0, 10]. If startPage is 2,
    /// page 1 is added with no ellipsis. If TotalPages is 0, endPage is 0 and the list is empty.
    /// </summary>
    private List<int> GetPageNumbers()
    {
        var pages = new List<int>();
        var halfRange = MaxPagesToShow / 2;
        var startPage = Math.Max(1, CurrentPage - halfRange);
        var endPage = Math.Min(TotalPages, CurrentPage + halfRange);

        if (startPage > 1)
        {
            pages.Add(1);
            if (startPage > 2)
            {
                pages.Add(0); // Add a 0-ellipsis
            }
        }

        for (int i = startPage; i <= endPage; i++)
        {
            pages.Add(i);
        }

        if (endPage < TotalPages)
        {
            if (endPage < TotalPages - 1)
            {
                pages.Add(0); // Add a 0-ellipsis
            }
            pages.Add(TotalPages);
        }

        return pages;
    }

    /// <summary>
    /// Custom options are filtered to MinPageSize..MaxPageSize. If any remain, CurrentPageSize is
    /// added and they are returned in sorted order. Otherwise the emptied set falls through to the
    /// generated defaults.
    /// </summary>
    private List<int> GetPageSizeOptions()
    {
        // Create a sorted set to automatically sort and remove duplicates
        var uniqueSizes = new SortedSet<int>();

        if (PageSizeOptions != null)
        {
            // Use provided custom options, filtered by min/max constraints
            var validOptions = PageSizeOptions.Where(size => size >= MinPageSize && size <= MaxPageSize);
            uniqueSizes = new SortedSet<int>(validOptions);

            // Ensure we have at least one option
            if (uniqueSizes.Count > 0)
            {
                uniqueSizes.Add(CurrentPageSize);
                return uniqueSizes.ToList();
            }
        }

        // Generate default options based on min/max page size constraints
        int step = 5; // Step size for the options

        // Min 5 and Max 100 give 5, 10, ..., 100. Min 3 and Max 20 give 3, 8, 13, 18, so
        // MaxPageSize itself is only included when the step lands on it.
        for (int size = MinPageSize; size <= MaxPageSize; size += step)
        {
            uniqueSizes.Add(size);
        }

        // Ensure current page size is included
        uniqueSizes.Add(CurrentPageSize);

        // Convert back to a sorted list
        return uniqueSizes.ToList();
    }

    private string GetPaginationContainerClass()
    {
        string baseClass = CompactMode
            ? "am-pagination flex flex-col gap-2 rounded-2xl border border-gray-200 bg-white p-3 shadow-sm dark:border-gray-700 dark:bg-gray-900"
            : "am-pagination flex flex-col gap-3 rounded-2xl border border-gray-200 bg-white p-3 shadow-sm dark:border-gray-700 dark:bg-gray-900 sm:gap-4 sm:p-4";
        // A caller's CssClass is appended after the base classes and never replaces them.
        return string.IsNullOrEmpty(CssClass) ? baseClass : $"{baseClass} {CssClass}";
    }

    private string GetCompactResultsText()
        => $"{GetResultStart()}-{GetResultEnd()} / {TotalCount}";

    /// <summary>
    /// For example, page 3 with size 20 gives 41. When TotalCount is 0 or less, both ends return 0,
    /// so the counter reads 0 - 0.
    /// </summary>
    private int GetResultStart()
    {
        if (TotalCount <= 0) return 0;
        return ((Math.Max(CurrentPage, 1) - 1) * CurrentPageSize) + 1;
    }

    private int GetResultEnd()
    {
        if (TotalCount <= 0) return 0;
        // Clamping to TotalCount keeps a partial last page honest. For example, page 3 of size 20
        // with 45 items ends at 45, not 60.
        return Math.Min(Math.Max(CurrentPage, 1) * CurrentPageSize, TotalCount);
    }
}
