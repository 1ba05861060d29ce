/*
 * Holds the state behind the routed page at /targets/community: a community target search request
 * and filter, the loaded and visible target lists, and the page's sort, paging, loading and error
 * state. It also keeps the raw text of each numeric filter input, per-target card preview and
 * grouping state keyed by target id, and pending scroll flags. Dispose only raises the _isDisposed
 * flag.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Inputs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Blazor.UI.RCL.Components.Pages.ATarget {
	[Route("/targets/community")]
	public partial class CommunityTargets : ApplicationComponentBase, IDisposable {
		/// <summary>
		/// Readonly, so this one request instance exists for the component's whole lifetime and is
		/// changed in place rather than replaced. It starts in public mode with a page size of 24.
		/// </summary>
		private readonly CommunityTargetSearchRequestDto _communityRequest = new() {
			Mode = EUserTargetListMode.Public,
			PageSize = 24,
		};
		private readonly TargetSearchFilterDto _targetFilter = new();
		private readonly List<CommunityTargetDto> _allTargets = [];
		private readonly List<CommunityTargetDto> _visibleTargets = [];
		private List<SavedFilterDto> _savedFilters = [];
		private readonly List<CommunityTargetSortField> _sortOptions = [
			CommunityTargetSortField.Name,
			CommunityTargetSortField.Owner,
			CommunityTargetSortField.Popularity,
			CommunityTargetSortField.SkyCoverageProgress,
			CommunityTargetSortField.AstroBinRelevance,
		];
		private readonly List<ECameraFilter> _cameraFilterOptions = [
			ECameraFilter.None,
			ECameraFilter.OneShotColor,
			ECameraFilter.Mono,
			ECameraFilter.Monochrome,
			ECameraFilter.ColorIR,
			ECameraFilter.NarrowBandIR,
			ECameraFilter.RawColor,
			ECameraFilter.DSLR,
			ECameraFilter.DSLR_IR,
		];
		/// <summary>
		/// Enum.GetNames returns every declared name of ECameraFilter, in order of underlying
		/// value, and does not depend on the nine-entry list above. The two lists match index for
		/// index only if the enum declares exactly those members in that order.
		/// </summary>
		private readonly List<string> _cameraFilterOptionNames = Enum.GetNames(typeof(ECameraFilter)).ToList();
		private readonly List<int> _pageSizeOptions = [15, 30, 60];
		private List<ObjectTypeDisplayDto> _availableObjectTypeOptions = [];
		private List<string> _availableCatalogs = [];
		private bool _isLoading;
		private bool _sortAscending;
		private Blazor.UI.RCL.Components.Common.QuickFilters? _quickFiltersRef;
		private CommunityTargetSortField _sortField = CommunityTargetSortField.Popularity;
		/// <summary>
		/// Starts at 15, the first entry of _pageSizeOptions. This is separate from the request's
		/// PageSize of 24.
		/// </summary>
		private int _pageSize = 15;
		/// <summary>
		/// Page numbers start at 1, not 0.
		/// </summary>
		private int _currentPage = 1;
		private string? _error;
		/// <summary>
		/// Each min/max filter input is kept as its raw text, starting empty, so partial or
		/// non-numeric input can be held without losing what was typed.
		/// </summary>
		private string _minUpvotesText = string.Empty;
		private string _minCommentsText = string.Empty;
		private string _minAstroBinLinksText = string.Empty;
		private string _ownerUserNameText = string.Empty;
		private string _minMagnitudeText = string.Empty;
		private string _maxMagnitudeText = string.Empty;
		private string _minSizeText = string.Empty;
		private string _maxSizeText = string.Empty;
		private string _raMinText = string.Empty;
		private string _raMaxText = string.Empty;
		private string _decMinText = string.Empty;
		private string _decMaxText = string.Empty;
		private string _minFocalLengthText = string.Empty;
		private string _maxFocalLengthText = string.Empty;
		private string _minApertureText = string.Empty;
		private string _maxApertureText = string.Empty;
		private string _minPixelSizeText = string.Empty;
		private string _maxPixelSizeText = string.Empty;
		private string _minPixelScaleText = string.Empty;
		private string _maxPixelScaleText = string.Empty;
		private string _minFovWidthText = string.Empty;
		private string _maxFovWidthText = string.Empty;
		private string _minSkyPAText = string.Empty;
		private string _maxSkyPAText = string.Empty;
		private string _minApproxLatitudeText = string.Empty;
		private string _maxApproxLatitudeText = string.Empty;
		private string _minApproxLongitudeText = string.Empty;
		private string _maxApproxLongitudeText = string.Empty;
		private bool _hasLoadedFromRoute;
		private string? _lastAppliedOwnerQuery;
		/// <summary>
		/// Nullable bools separate "no value recorded" (null) from an explicit false.
		/// </summary>
		private bool? _lastAppliedOpenCollabOnlyQuery;
		private bool? _lastAppliedMineQuery;
		private bool _isDisposed;
		private bool _pendingScrollRestore;
		/// <summary>
		/// Nullable, so a position of 0 stays distinct from having no position stored.
		/// </summary>
		private double? _pendingScrollPosition;
		private bool _pendingScrollResultsToTop;
		private bool _showMobileFilter;
		private SfSlider<double[]>? sliderRA;
		private SfSlider<double[]>? sliderDEC;
		/// <summary>
		/// These preview, index, error, loading and flip collections are all keyed by target Guid.
		/// Each dictionary holds at most one entry per target, and each set holds each id once.
		/// </summary>
		private readonly Dictionary<Guid, List<CommunityTargetCardPreviewDto>> _cardPreviewsByTargetId = [];
		private readonly Dictionary<Guid, int> _cardPreviewIndexByTargetId = [];
		private readonly Dictionary<Guid, string> _cardPreviewErrors = [];
		private readonly HashSet<Guid> _loadingCardPreviewTargetIds = [];
		private readonly HashSet<Guid> _flippedCardTargetIds = [];
		private bool _showCardPreviewFullscreen;
		private string? _cardPreviewFullscreenImageUrl;
		private string? _cardPreviewFullscreenTitle;
		private string? _cardPreviewFullscreenAltText;
		private CommunityTargetDto? _collaborationMembersDialogTarget;
		/// <summary>
		/// Keyed by a lead target's id. The second dictionary holds an int index for the same keys.
		/// </summary>
		private readonly Dictionary<Guid, List<CommunityTargetDto>> _groupedDuplicateTargetsByLeadId = [];
		private readonly Dictionary<Guid, int> _groupedDuplicateActiveIndexByLeadId = [];
		private readonly HashSet<Guid> _openedAllNearbyLeadIds = [];
		private readonly HashSet<Guid> _expandedMobileCardSectionIds = [];
		/// <summary>
		/// A fixed value in degrees, declared const so it cannot change at run time.
		/// </summary>
		private const double NearbyDuplicateGroupingThresholdDegrees = 0.35d;
		private int _ungroupedVisibleTargetCount;
		private int _totalResultCount;

		/// <summary>
		/// Only raises the flag and releases nothing itself. Any code that reads _isDisposed sees
		/// true from this point on.
		/// </summary>
		public void Dispose() {
			_isDisposed = true;
		}
	}
}
