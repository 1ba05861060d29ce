/*
 * Holds the injected services and mutable state of the target search page. The state covers the
 * search filter, cached and filtered target items, paged results, Guid-keyed chart and imaging
 * caches, view toggles, selection and bulk-action settings, and fixed sort-field and
 * priority-range choices.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Blazor.Model.SessionData;
using Blazor.Model.ViewModel;
using Blazor.Services.Api.Common.Interfaces;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Interfaces;
using Microsoft.JSInterop;
using Shared.Model;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Common;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.Astro;
using Shared.Services.Astronomy;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class TargetSearch : ApplicationComponentBase
{

	#region Inject Parameter

	/// <summary>
	/// Blazor sets these injected properties after construction, so they must not be read in a
	/// constructor; the null! initializers only silence nullable warnings.
	/// </summary>
	[Inject] private IFilterApiService FilterService { get; set; } = null!;
	[Inject] private ITargetListItemApiService TargetListItemService { get; set; } = null!;
	[Inject] private ITargetListApiService TargetListService { get; set; } = null!;
	[Inject] private IJSRuntime JSRuntime { get; set; } = null!;
	[Inject] private NavigationManager NavigationManager { get; set; } = null!;
	[Inject] private SessionData SessionData { get; set; } = null!;
	[Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;

	#endregion

	#region Private Fields

	// Search and filtering
	private TargetSearchFilterDto searchFilter = new();
	private List<TargetListDto> availableTargetLists = new();
	private List<TargetListItemDto> allTargetListItems = new(); // Cache of all target items
	private List<TargetListItemDto> currentFilteredTargetItems = new(); // Currently filtered items
	private List<TargetSearchResult> searchResults = new(); // Paginated results
	/// <summary>
	/// searchResults holds one page of entries, while allFilteredResults keeps every match behind
	/// those pages.
	/// </summary>
	private List<TargetSearchResult> allFilteredResults = new(); // All filtered results
	private bool isInitialLoading = true;
	
	// Pagination
	private int currentPage = 1;
	/// <summary>
	/// Paging starts on page 1 of 1. pageSize is a mutable field rather than a constant.
	/// </summary>
	private int pageSize = 20;
	private int totalPages = 1;

	// Chart data hydration
	private System.Collections.Concurrent.ConcurrentDictionary<Guid, BatchChartDataResponseDto> _chartDataCache = new();

	// Display formatting
	private string yesNoContent = "";

	// Calculation state
	private Guid _selectedObservatoryId = Guid.Empty;
	/// <summary>
	/// Both calculation ids start as Guid.Empty before any observatory or equipment is chosen.
	/// </summary>
	private Guid _selectedEquipmentId = Guid.Empty;

	// Imaging possibilities
	private ConcurrentDictionary<Guid, List<DailyImagingPossibility>> _imagingPossibilitiesCache = new();
	/// <summary>
	/// These dictionaries are keyed by Guid like the imaging cache, and ConcurrentDictionary allows
	/// overlapping async loads to update them without extra locking.
	/// </summary>
	private ConcurrentDictionary<Guid, bool> _imagingLoadingStates = new();
	private ConcurrentDictionary<Guid, bool> _showFullYearButtons = new();

	// View mode
	private string _viewMode = "normal"; // normal, smaller, larger
	/// <summary>
	/// Charts and imaging possibilities are shown by default.
	/// </summary>
	private bool _showCharts = true;

	// Imaging possibilities visibility
	private bool _showImagingPossibilities = true;

	// Selected targets for bulk actions
	private HashSet<Guid> _selectedTargets = new();
	private bool sortAscending = true;
	
	// Bulk actions
	private int _bulkPriority = 50;
	/// <summary>
	/// The bulk priority default of 50 falls in the Medium (26-75) range of priorityOptions. The
	/// bulk target list starts as Guid.Empty.
	/// </summary>
	private Guid _bulkTargetListId = Guid.Empty;
	private List<UserFilterMoonAvoidanceAssignmentDto> _moonAvoidanceAssignmentsV2 = new();
	
	/// <summary>
	/// Only these six fields are offered as quick-sort choices.
	/// </summary>
	private List<TargetSortField> _quickSortFieldOptions = new()
	{
		TargetSortField.Name,
		TargetSortField.Type,
		TargetSortField.Constellation,
		TargetSortField.Priority,
		TargetSortField.AutoRank,
		TargetSortField.CurrentAltitude
	};

	/// <summary>
	/// The five ranges cover 1 to 99 with no gaps or overlaps, so a priority of 0 or 100 matches
	/// none of them.
	/// </summary>
	private List<PriorityRangeOption> priorityOptions = new()
	{
		new() { MinValue = 1, MaxValue = 10, Text = "Critical (1-10)" },
		new() { MinValue = 11, MaxValue = 25, Text = "High (11-25)" },
		new() { MinValue = 26, MaxValue = 75, Text = "Medium (26-75)" },
		new() { MinValue = 76, MaxValue = 90, Text = "Low (76-90)" },
		new() { MinValue = 91, MaxValue = 99, Text = "Very Low (91-99)" }
	};

	#endregion
}
