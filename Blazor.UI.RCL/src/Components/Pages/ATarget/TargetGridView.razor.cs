/*
 * Renders search results as a grid of target cards followed by a pagination bar. The parent
 * supplies the results and the paging numbers. It also passes lookup delegates, which are called
 * once per card on every render to fetch each card's chart, object and filter data. Card events go
 * back up through this component's handlers to the parent's matching callbacks. Page changes from
 * the pagination bar go straight to OnLoadData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazor.Model.ViewModel;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;
namespace Blazor.UI.RCL.Components.Pages.ATarget;

public class TargetGridView : ApplicationComponentBase
{
	[Inject]
	private IJSRuntime JSRuntime { get; set; } = default!;

	[Inject]
	private NavigationManager NavigationManager { get; set; } = default!;
	[Inject]
	private Microsoft.Extensions.Localization.IStringLocalizer<AppRes> localizer { get; set; } = default!;

	[Parameter]
	public List<TargetSearchResult> SearchResults { get; set; } = new();

	[Parameter]
	public int TotalCount { get; set; }

	[Parameter]
	public int CurrentPage { get; set; } = 1;

	[Parameter]
	public int PageSize { get; set; } = 20;

	[Parameter]
	public int TotalPages { get; set; } = 1;

	[Parameter]
	public EventCallback<(int Page, int PageSize)> OnLoadData { get; set; }

	[Parameter]
	public EventCallback<TargetSearchResult> OnViewDetails { get; set; }

	[Parameter]
	public EventCallback<TargetSearchResult> OnEditTarget { get; set; }

	[Parameter]
	public EventCallback<Guid> OnLoadFullYear { get; set; }

	[Parameter]
	public EventCallback<(TargetSearchResult Target, DateTime Date)> OnImagingDateSelected { get; set; }

	[Parameter]
	public bool SingleColumnView { get; set; } = false;

	[Parameter]
	public DateTime? ChartStartTime { get; set; }

	[Parameter]
	public DateTime? ChartEndTime { get; set; }

	/// <summary>
	/// The lookup delegates have no default implementation, so the parent must set every one of
	/// them before SearchResults holds any item; otherwise the first card render dereferences null.
	/// </summary>
	[Parameter]
	public Func<TargetSearchResult, DeepSkyObjectDto?> GetDSOForTarget { get; set; } = default!;

	[Parameter]
	public Func<TargetSearchResult, BatchChartDataResponseDto?> GetChartDataForTarget { get; set; } = default!;

	[Parameter]
	public Func<TargetSearchResult, List<DailyImagingPossibility>?> GetImagingPossibilitiesForTarget { get; set; } = default!;

	/// <summary>
	/// These two are keyed by target Id rather than by the result object, so the parent can track
	/// loading and button state per target independently of the object instances on the current
	/// page.
	/// </summary>
	[Parameter]
	public Func<Guid, bool> IsLoadingImagingPossibilities { get; set; } = default!;

	[Parameter]
	public Func<Guid, bool> ShouldShowLoadFullYearButton { get; set; } = default!;

	[Parameter]
	public Func<TargetSearchResult, IReadOnlyList<string>?> GetAllowedFiltersForTarget { get; set; } = default!;

	[Parameter]
	public Func<TargetSearchResult, IReadOnlyList<string>?> GetMissingMoonAvoidanceFiltersForTarget { get; set; } = default!;

	[Parameter]
	public Func<TargetSearchResult, Dictionary<string, MoonAvoidanceProfileDto>?> GetFilterProfilesByNameForTarget { get; set; } = default!;

	[Parameter]
	public ObservatoryDto? Observatory { get; set; } = null;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// The outer div is rendered even when there are no results, so the element id stays
		// present in the page.
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "id", "x-target-grid");
		builder.AddAttribute(2, "class", "mt-3 am-settings-surface");
		// A null or empty result list skips the grid container entirely, leaving an empty surface.
		if (SearchResults != null && SearchResults.Any())
		{
			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", GetGridContainerClass());
			// Sequence numbers stay fixed across iterations, which Blazor allows inside a loop;
			// SetKey below is what tells the cards apart.
			foreach (var target in SearchResults)
			{
				builder.OpenComponent<TargetListItemCard>(5);
				builder.AddComponentParameter(6, "Target", target);
				// Passing this as the receiver makes Blazor re-render this component after the
				// handler completes, not only the card.
				builder.AddComponentParameter(7, "OnViewDetails", EventCallback.Factory.Create<TargetSearchResult>(this, HandleViewDetails));
				builder.AddComponentParameter(8, "OnEditTarget", EventCallback.Factory.Create<TargetSearchResult>(this, HandleEditTarget));
				builder.AddComponentParameter(9, "OnLoadFullYear", EventCallback.Factory.Create<Guid>(this, HandleLoadFullYear));
				builder.AddComponentParameter(10, "OnImagingDateSelected", EventCallback.Factory.Create<(TargetSearchResult Target, DateTime Date)>(this, HandleImagingDateSelected));
				builder.AddComponentParameter(11, "DeepSkyObject", GetDSOForTarget(target));
				builder.AddComponentParameter(12, "ChartStartTime", ChartStartTime);
				builder.AddComponentParameter(13, "ChartEndTime", ChartEndTime);
				// Every card gets the same fixed chart height and, further down, CompactMode true,
				// whichever grid layout is active.
				builder.AddComponentParameter(14, "ChartHeight", "150px");
				builder.AddComponentParameter(15, "ChartData", GetChartDataForTarget(target));
				builder.AddComponentParameter(16, "ImagingPossibilities", GetImagingPossibilitiesForTarget(target));
				builder.AddComponentParameter(17, "IsLoadingImagingPossibilities", IsLoadingImagingPossibilities(target.Id));
				builder.AddComponentParameter(18, "ShowLoadFullYearButton", ShouldShowLoadFullYearButton(target.Id));
				builder.AddComponentParameter(19, "AllowedFilters", GetAllowedFiltersForTarget(target));
				builder.AddComponentParameter(20, "MissingMoonAvoidanceFilters", GetMissingMoonAvoidanceFiltersForTarget(target));
				builder.AddComponentParameter(21, "FilterProfilesByName", GetFilterProfilesByNameForTarget(target));
				builder.AddComponentParameter(22, "Observatory", Observatory);
				builder.AddComponentParameter(23, "CompactMode", true);
				// Keying by target Id lets diffing keep each card instance bound to its target
				// when paging or reordering. Two results sharing an Id make Blazor throw a
				// duplicate key error.
				builder.SetKey(target.Id);
				builder.CloseComponent();
			}
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.AddMarkupContent(24, "\r\n\r\n\r\n");

		builder.OpenComponent<PaginationComponent>(25);
		builder.AddComponentParameter(26, "CurrentPage", CurrentPage);
		builder.AddComponentParameter(27, "CurrentPageSize", PageSize);
		builder.AddComponentParameter(28, "TotalCount", TotalCount);
		builder.AddComponentParameter(29, "TotalPages", TotalPages);
		// The parent's OnLoadData is wrapped directly, so the (page, page size) pair from the
		// paginator reaches the parent unchanged.
		builder.AddComponentParameter(30, "OnPageChanged", EventCallback.Factory.Create<(int Page, int PageSize)>(this, OnLoadData));
		// The paginator is always instantiated, but it is told to hide when there are no results
		// to page through.
		builder.AddComponentParameter(31, "ShowPagination", SearchResults != null && SearchResults.Any());
		builder.AddComponentParameter(32, "ItemTypeName", "targets");
		// Unlike the cards, which are always compact, the paginator is compact only in
		// single-column view.
		builder.AddComponentParameter(33, "CompactMode", SingleColumnView);
		builder.CloseComponent();
	}

	private async Task HandleViewDetails(TargetSearchResult target)
	{
		// A callback the parent never bound has no delegate, so card actions then do nothing
		// rather than invoking an empty callback.
		if (OnViewDetails.HasDelegate)
		{
			await OnViewDetails.InvokeAsync(target);
		}
	}

	private async Task HandleEditTarget(TargetSearchResult target)
	{
		if (OnEditTarget.HasDelegate)
		{
			await OnEditTarget.InvokeAsync(target);
		}
	}

	private async Task HandleLoadFullYear(Guid targetId)
	{
		if (OnLoadFullYear.HasDelegate)
		{
			await OnLoadFullYear.InvokeAsync(targetId);
		}
	}

	private async Task HandleImagingDateSelected((TargetSearchResult Target, DateTime Date) args)
	{
		if (OnImagingDateSelected.HasDelegate)
		{
			await OnImagingDateSelected.InvokeAsync(args);
		}
	}

	/// <summary>
	/// Both layouts keep gap-3, so card spacing does not change when toggling single-column view;
	/// only the per-breakpoint column counts are dropped.
	/// </summary>
	private string GetGridContainerClass()
	{
		// Responsive grid with spacing between rows
		if (!SingleColumnView)
		{
			// 3-column: 1 col mobile, 2 cols sm, 3 cols md, 4 cols lg, 5 cols xl, 6 cols 2xl
			return "grid grid-cols-1 sm:grid-cols-2 md:grid-cols-3 lg:grid-cols-4 xl:grid-cols-5 2xl:grid-cols-6 gap-3";
		}

		// Single column view override
		return "grid grid-cols-1 gap-3";
	}
}
