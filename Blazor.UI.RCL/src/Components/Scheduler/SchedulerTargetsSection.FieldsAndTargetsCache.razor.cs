/*
 * Holds the scheduler targets section's injected services, its filter, sort, paging and view
 * state, and per-target data maps keyed by target id. QueueVisibleTargetLoads starts loads only
 * for the current page in _pagedTargets: charts when enabled, image history on every non-empty
 * page, and imaging possibilities on a thread-pool task unless manual browser loading is on.
 * Dispose resets download and preview state, then cancels and disposes the three cancellation
 * sources. A static string-keyed cache keeps CachedTargetsState snapshots shared by all instances.
 * ThrottledDownloadProgressReporter passes on at most one intermediate progress update per 200 ms,
 * but always passes on completion.
 */
using System.Collections.Concurrent;
using System.Linq;
using Blazor.Model.Enums;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Astronomy.Interfaces;
using Blazor.Services.Api.CloudStorage.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Scheduler;
using Blazor.Services.Core.FITS.Interfaces;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Interfaces;
using Cropper.Blazor.Components;
using Cropper.Blazor.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Services.Astronomy.Interfaces;
using Shared.Services.Astronomy;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.DataForm;
using Syncfusion.Blazor.Grids;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class SchedulerTargetsSection : ApplicationComponentBase, IDisposable
{
    private void QueueVisibleTargetLoads()
    {
        // An empty page returns before anything is logged or started, so no chart, history or
        // imaging work is queued.
        if (!_pagedTargets.Any())
        {
            return;
        }

        // Chart loading depends on the effective show-charts setting rather than on _showCharts
        // alone.
        if (GetEffectiveShowCharts())
        {
            StartChartLoadForCurrentPage();
        }

        // Image history has no setting gate and starts before the imaging check, so the early
        // return below cannot skip it.
        StartImageHistoryLoadForCurrentPage();
        if (GetEffectiveShowImagingPossibilities())
        {
            // This return leaves the whole method, but only the imaging preload remains at that
            // point, so charts and history are unaffected.
            if (UseManualImagingLoadInBrowser)
            {
                Logger.LogDebug("[SchedulerTargetsSection] Skipping automatic imaging possibilities preload in browser for {TargetCount} visible targets",
                    _pagedTargets.Count);
                return;
            }

            // The task is discarded, so any exception from the imaging load is not observed here
            // and the caller does not wait for it.
            _ = Task.Run(async () =>
            {
                await LoadInitialImagingPossibilitiesForTargets();
            });
        }
    }

    public void Dispose()
    {
        // The download is cancelled before the preview state is reset. Each token source is
        // cancelled before it is disposed, so work still holding its token sees the cancellation.
        // The null checks cover sources that were never created.
        CancelAndDisposeFullResolutionDownload();
        ResetOriginalVariantPreviewState(true);
        ResetFullResolutionPreviewState(true);
        _targetProjectionCts?.Cancel();
        _targetProjectionCts?.Dispose();
        _summaryLoadCts?.Cancel();
        _summaryLoadCts?.Dispose();
        _chartLoadCts?.Cancel();
        _chartLoadCts?.Dispose();
    }

    [Inject]
    private IFitsImageService FitsImageService { get; set; } = null!;

    [Inject]
    private ICloudStorageApiService CloudStorageApiService { get; set; } = null!;

    [Inject]
    private IMoonAvoidanceProfileApiService MoonAvoidanceProfileApiService { get; set; } = null!;

    [Inject]
    private UserPreferenceService UserPreferenceService { get; set; } = null!;

    [Inject]
    private ISchedulerTargetProjectionExecutionService SchedulerTargetProjectionExecutionService { get; set; } = null!;

    [Inject]
    private IPlatformDetectionService PlatformDetectionService { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    [Inject]
    private ILogger<SchedulerTargetsSection> Logger { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private SessionData SessionData { get; set; } = null!;

    [Inject]
    private IAstronomyApiService AstronomyApiService { get; set; } = null!;

    [Inject]
    private IAstronomyService AstronomyService { get; set; } = null!;

    [Inject]
    private IImagingPossibilitiesExecutionService ImagingPossibilitiesExecutionService { get; set; } = null!;

    [Inject]
    private ICapturedImageApiService CapturedImageService { get; set; } = null!;

    [Inject]
    private ISchedulerTargetTemplateApiService SchedulerTargetTemplateService { get; set; } = null!;

    [Inject]
    private IScheduledTargetApiService TargetService { get; set; } = null!;

    private List<ScheduledTargetDto> _scheduledTargets = new();
    private List<ScheduledTargetDto> _displayedTargets = new();
    /// <summary>
    /// QueueVisibleTargetLoads reads this list to decide which targets get charts, history and
    /// imaging data.
    /// </summary>
    private List<ScheduledTargetDto> _pagedTargets = new();
    private HashSet<Guid> _selectedTargets = new();
    private string _targetViewMode = "compact";
    private string _targetSearchText = string.Empty;
    private string _targetStatusFilter = "All";
    private bool _sortAscending = true;
    /// <summary>
    /// Paging starts at 1, with 20 targets per page by default.
    /// </summary>
    private int _currentPage = 1;
    private int _pageSize = 20;
    private int _totalPages = 1;
    private bool _showCharts = true;
    private string _treeCompletionFilter = "All";
    /// <summary>
    /// These concurrent maps can be read and written both from the render thread and from the
    /// Task.Run work started in QueueVisibleTargetLoads.
    /// </summary>
    private ConcurrentDictionary<Guid, DeepSkyObjectDto> _dsoData = new();
    private ConcurrentDictionary<Guid, BatchChartDataResponseDto> _chartDataByTarget = new();
    private ConcurrentDictionary<Guid, List<DailyImagingPossibility>> _imagingPossibilitiesData = new();
    private ConcurrentDictionary<Guid, byte> _loadingImagingPossibilities = new();
    private ConcurrentDictionary<Guid, byte> _showLoadFullYearButtons = new(); // Track which targets should show the 'Load Full Year' button
    private ConcurrentDictionary<Guid, bool> _imagingLoadingStates = new();  // Track loading state per target
    private ConcurrentDictionary<Guid, byte> _yearOverviewLoadingTargets = new();
    private ConcurrentDictionary<Guid, byte> _yearOverviewReadyTargets = new();
    /// <summary>
    /// Unlike the concurrent maps around it, this one and the captured-images map are plain
    /// Dictionary instances.
    /// </summary>
    private readonly Dictionary<Guid, List<SchedulerTargetTemplateDto>> _schedulerTargetTemplatesCache = new();
    private List<UserFilterMoonAvoidanceAssignmentDto> _moonAvoidanceAssignmentsV2 = new();
    private ConcurrentDictionary<Guid, CapturedImageSummaryDto> _capturedImagesSummaries = new();
    private Dictionary<Guid, List<CapturedImageDto>> _capturedImagesByTargetCache = new();
    private ConcurrentDictionary<Guid, List<ImageHistoryItemDto>> _imageHistoryCache = new();

    private Guid _targetToDeleteId = Guid.Empty;
    private string _deleteConfirmMessage = string.Empty;

    private readonly List<ScheduledTargetSortField> _sortFieldOptions = new()
    {
        ScheduledTargetSortField.Priority,
        ScheduledTargetSortField.Name,
        ScheduledTargetSortField.Status,
        ScheduledTargetSortField.CreatedDate
    };

    private readonly List<string> _statusFilterOptions = new()
    {
        "All", "Active", "Paused", "Completed", "Archived"
    };

    private readonly List<string> _treeCompletionFilterOptions = new()
    {
        "All", "0-25%", "25-50%", "50-75%", "75-99%", "100%"
    };

    /// <summary>
    /// The tree offers every TargetSortByOption value, in enum declaration order.
    /// </summary>
    private readonly List<TargetSortByOption> _treeSortByOptions = Enum.GetValues<TargetSortByOption>().ToList();
    /// <summary>
    /// None and ObjectType are left out of the tree's grouping options, while the card list below
    /// keeps None.
    /// </summary>
    private readonly List<TargetGroupByOption> _treeGroupByOptions = Enum.GetValues<TargetGroupByOption>()
        .Where(x => x != TargetGroupByOption.None && x != TargetGroupByOption.ObjectType)
        .ToList();
    private readonly List<TargetGroupByOption> _cardGroupByOptions = new()
    {
        TargetGroupByOption.None,
        TargetGroupByOption.Status,
        TargetGroupByOption.Project,
        TargetGroupByOption.Priority,
        TargetGroupByOption.CompletionPhase
    };

    /// <summary>
    /// Because it is static, this cache is shared by every instance of the component in the process
    /// and its entries outlive Dispose.
    /// </summary>
    private static readonly Dictionary<string, CachedTargetsState> _targetsCache = new();

    /// <summary>
    /// Snapshot of the loaded targets state, kept in the static targets cache.
    /// </summary>
    private sealed class CachedTargetsState
    {
        public required List<ScheduledTargetDto> Targets { get; init; }
        /// <summary>
        /// Templates is the only member not marked required, so a snapshot can be built without it
        /// and then holds null.
        /// </summary>
        public List<SchedulerTargetTemplateDto>? Templates { get; init; }
        public required Dictionary<Guid, CapturedImageSummaryDto> CapturedSummaries { get; init; }
        public required Dictionary<Guid, List<CapturedImageDto>> CapturedImagesByTarget { get; init; }
        public required Dictionary<Guid, DeepSkyObjectDto> DsoData { get; init; }
        public required Dictionary<Guid, List<DailyImagingPossibility>> ImagingPossibilitiesData { get; init; }
        public required Dictionary<Guid, List<ImageHistoryItemDto>> ImageHistoryCache { get; init; }
    }

    /// <summary>
    /// Throttles download progress updates so that the UI is only updated when
    /// a minimum amount of time has elapsed since the last update.
    /// </summary>
    private sealed class ThrottledDownloadProgressReporter : IProgress<CloudDownloadProgressInfo>
    {
        /// <summary>
        /// Minimum gap between intermediate updates. For example, reports at 0, 150 and 260 ms
        /// after the last send forward only the first and the third.
        /// </summary>
        private const long MinimumUpdateIntervalMs = 200;

        private readonly Func<CloudDownloadProgressInfo, Task> _onProgressAsync;
        private long _lastUpdateTick;

        public ThrottledDownloadProgressReporter(Func<CloudDownloadProgressInfo, Task> onProgressAsync)
        {
            _onProgressAsync = onProgressAsync;
            // The starting tick is set 200 ms in the past so the first report passes the throttle.
            // For example, a reporter created at tick 10000 stores 9800, and a report at 10000
            // gives a gap of 200, which is not under 200, so it is sent.
            _lastUpdateTick = Environment.TickCount64 - MinimumUpdateIntervalMs;
        }

        public void Report(CloudDownloadProgressInfo value)
        {
            var now = Environment.TickCount64;
            // A report counts as terminal only when TotalBytes is known and BytesTransferred has
            // reached it. For example, 1000 of 1000 bytes skips the throttle, while any report
            // with an unknown total is always throttled.
            if (!value.TotalBytes.HasValue || value.BytesTransferred < value.TotalBytes.Value)
            {
                // Throttle intermediate progress; always send terminal (complete) updates.
                var last = Interlocked.Read(ref _lastUpdateTick);
                if (now - last < MinimumUpdateIntervalMs)
                {
                    return;
                }
            }
            // The timestamp is also updated for terminal reports, so throttling continues to be
            // measured from the last update that was actually sent.
            Interlocked.Exchange(ref _lastUpdateTick, now);
            // Fire-and-forget: the IProgress pattern cannot await.
            _ = _onProgressAsync(value);
        }
    }
}
