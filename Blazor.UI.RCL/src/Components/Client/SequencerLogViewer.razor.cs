#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazor.Services.Api.Client.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Client;
using Shared.Services.Helper;

namespace Blazor.UI.RCL.Components.Client;

/// <summary>
/// Component for displaying sequencer log entries.
/// Shows log messages with color-coded badges based on log level.
/// Features: expandable view, pause button, Load More, auto-refresh.
/// </summary>
public partial class SequencerLogViewer : ApplicationComponentBase
{
    [Inject] private ISequencerLogApiService LogService { get; set; }
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; }

    /// <summary>
    /// The client license ID to fetch logs for.
    /// </summary>
    [Parameter]
    public Guid ClientLicenseId { get; set; }

    /// <summary>
    /// Maximum number of log entries to display.
    /// </summary>
    [Parameter]
    public int MaxEntries { get; set; } = 100;

    /// <summary>
    /// Whether to auto-refresh the logs periodically.
    /// </summary>
    [Parameter]
    public bool AutoRefresh { get; set; }

    /// <summary>
    /// Auto-refresh interval in seconds (when AutoRefresh is true).
    /// </summary>
    [Parameter]
    public int AutoRefreshIntervalSeconds { get; set; } = 30;

    /// <summary>
    /// Whether to show a compact view (fewer entries visible).
    /// </summary>
    [Parameter]
    public bool Compact { get; set; }

    /// <summary>
    /// Whether the log list should fill the remaining height of its container.
    /// </summary>
    [Parameter]
    public bool UseAvailableHeight { get; set; }

    /// <summary>
    /// The observatory timezone ID used to convert log timestamps to local time.
    /// </summary>
    [Parameter]
    public string ObservatoryTimezone { get; set; }

    private List<SequencerLogEntryDto> Logs;
    private bool IsLoading;
    private SequencerLogLevel? _selectedFilter;
    private bool _hasMoreEntries = true;

    private bool _isExpanded;
    private bool _isLoadingMore;
    private int _currentSkip;
    private System.Threading.Timer _refreshTimer;
    private bool _disposed;
    private Guid _lastLoadedClientLicenseId = Guid.Empty;
    private DateTime _lastRefreshUtc = DateTime.MinValue;
    
    // Pause state for auto-refresh (allow user to review/scroll through logs)
    private bool _isPaused;
    
    // Track latest log timestamp for incremental refresh
    private DateTime? _latestTimestampUtc;
    
    // Guard against stacking resume work during repeated render callbacks.
    private bool _resumeRefreshQueued;

    /// <summary>
    /// Gets logs filtered by the selected severity level.
    /// </summary>
    private List<SequencerLogEntryDto> FilteredLogs
    {
        get
        {
            // "All" returns the stored list itself, not a copy.
            if (_selectedFilter == null)
                return Logs ?? [];
            
            return Logs?.Where(l => l.Level == _selectedFilter.Value).ToList() ?? [];
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await RefreshLogs();
        
        if (AutoRefresh && !_disposed)
        {
            // The callback runs off the render thread, so the work is marshalled through
            // InvokeAsync. The first tick comes one interval after the initial load.
            _refreshTimer = new System.Threading.Timer(async _ =>
            {
                await InvokeAsync(async () =>
                {
                    // Pausing only skips ticks; the timer keeps running and resumes without being
                    // recreated.
                    if (!_isPaused)
                    {
                        await RefreshLogs(incremental: true);
                        StateHasChanged();
                    }
                });
            }, null, TimeSpan.FromSeconds(AutoRefreshIntervalSeconds), TimeSpan.FromSeconds(AutoRefreshIntervalSeconds));
        }
    }

    private Task RefreshLogsManual()
    {
        return RefreshLogs(incremental: false);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Only reload when the client license changes, so that parent rerenders
        // do not reset the viewer to an empty loading state.
        if (ClientLicenseId != Guid.Empty &&
            ClientLicenseId != _lastLoadedClientLicenseId)
        {
            await RefreshLogs();
        }
    }

    /// <summary>
    /// Threshold example: interval 30 gives 60 s; interval 3 gives the 10 s minimum.
    /// </summary>
    protected override Task OnAfterRenderAsync(bool firstRender)
    {
        // In embedded dashboard panes, a re-show can occur without a new load sequence.
        // If we've been away past the refresh interval, explicitly trigger a refresh on render.
        if (AutoRefresh &&
            !_isPaused &&
            !_resumeRefreshQueued &&
            ClientLicenseId != Guid.Empty &&
            DateTime.UtcNow - _lastRefreshUtc > TimeSpan.FromSeconds(Math.Max(10, AutoRefreshIntervalSeconds * 2)))
        {
            // The flag is set before queuing and cleared in finally, so a throwing refresh does
            // not block later resumes.
            _resumeRefreshQueued = true;
            _ = InvokeAsync(async () =>
            {
                try
                {
                    // Incremental refresh is used only when something is already held; otherwise
                    // this is a full load.
                    await RefreshLogs(incremental: Logs?.Any() == true);
                }
                finally
                {
                    _resumeRefreshQueued = false;
                }
            });
        }

        return Task.CompletedTask;
    }

    private async Task SetFilterAsync(SequencerLogLevel? level)
    {
        _selectedFilter = level;
        if (level.HasValue)
            await EnsureFilteredLogsHaveDepthAsync(level.Value);
        StateHasChanged();
    }

    private async Task EnsureFilteredLogsHaveDepthAsync(SequencerLogLevel level)
    {
        // Returns early while a Load More is in flight, so the two cannot interleave pages.
        if (ClientLicenseId == Guid.Empty || _isLoadingMore)
            return;

        // Example: MaxEntries 100 gives 100/4 = 25, clamped to 15 matches; MaxEntries 12 gives 3,
        // raised to 5. Lookback is 300 for MaxEntries 100, and at least 150 for small pages.
        var targetMatchCount = Math.Clamp(MaxEntries / 4, 5, 15);
        var maxLookbackEntries = Math.Max(MaxEntries * 3, 150);
        var additionalLoaded = 0;

        while (_hasMoreEntries &&
               additionalLoaded < maxLookbackEntries &&
               GetFilteredLogCount(level) < targetMatchCount)
        {
            var beforeCount = Logs?.Count ?? 0;
            // Pages are not rendered one by one; SetFilterAsync renders once after the loop ends.
            await LoadMoreLogsInternal(stateHasChanged: false);
            var loadedThisPass = (Logs?.Count ?? 0) - beforeCount;
            // Stops if a pass added nothing, for example when another load is already running and
            // the call returns early; otherwise the loop could spin forever.
            if (loadedThisPass <= 0)
                break;
            additionalLoaded += loadedThisPass;
        }
    }

    private int GetFilteredLogCount(SequencerLogLevel level)
    {
        return Logs?.Count(l => l.Level == level) ?? 0;
    }

    private void ToggleExpand()
    {
        _isExpanded = !_isExpanded;
        StateHasChanged();
    }

    private void TogglePause()
    {
        _isPaused = !_isPaused;
        StateHasChanged();
    }

    /// <summary>
    /// Refreshes logs - either fully or incrementally based on parameter.
    /// Incremental refresh only fetches logs since the last loaded timestamp.
    /// </summary>
    private async Task RefreshLogs(bool incremental = false)
    {
        if (ClientLicenseId == Guid.Empty)
            return;

        // Determine if we should do incremental refresh
        var useIncremental = incremental && _latestTimestampUtc.HasValue && Logs?.Any() == true;

        if (!useIncremental)
        {
            IsLoading = true;
            _currentSkip = 0;
            _hasMoreEntries = true;
            // The ID is recorded before the fetch, so a failed load for the same licence is not
            // retried on every parameter set.
            _lastLoadedClientLicenseId = ClientLicenseId;
            StateHasChanged();
        }

        try
        {
            var query = new SequencerLogQueryDto
            {
                ClientLicenseId = ClientLicenseId,
                Skip = useIncremental ? 0 : 0, // For incremental, get from top
                Take = MaxEntries
            };
            
            // Add timestamp filter for incremental refresh
            if (useIncremental)
            {
                query.SinceTimestamp = _latestTimestampUtc;
            }

            var logsResult = await LogService.GetLogsAsync(query);

            // A full page of new entries may leave a gap before the held ones, so it replaces the list.
            if (useIncremental && !(logsResult?.Count >= MaxEntries))
            {
                // Merge new logs with existing, preserving scroll position
                if (logsResult is { Count: > 0 })
                {
                    Logs ??= [];

                    // Prepend new logs (they're newer)
                    var existingIds = Logs.Select(l => l.Id).ToHashSet();
                    // Entries already held are dropped by Id, so entries returned again by the
                    // since-timestamp query do not appear twice.
                    var newLogs = logsResult.Where(l => !existingIds.Contains(l.Id)).ToList();
                    
                    if (newLogs.Any())
                    {
                        // The list is kept newest first, so newer entries go in front.
                        Logs = newLogs.Concat(Logs).ToList();
                        // Trim to MaxEntries * some multiplier to avoid unbounded growth
                        var maxStored = MaxEntries * 5; // Keep more for pagination
                        // Example: MaxEntries 100 keeps at most 500 entries, dropping the oldest.
                        if (Logs.Count > maxStored)
                        {
                            Logs = Logs.Take(maxStored).ToList();
                        }
                    }
                }
                // The skip follows what is held, so Load More continues below it. The more-entries
                // flag is left as the last full or paged load set it.
                _currentSkip = Logs?.Count ?? 0;
            }
            else
            {
                Logs = logsResult;
                _currentSkip = Logs?.Count ?? 0;
                // A full page means more may exist. If exactly MaxEntries exist, Load More shows
                // once, returns nothing, and then hides.
                _hasMoreEntries = Logs?.Count >= MaxEntries;
            }
            
            // Update latest timestamp for next incremental refresh
            _latestTimestampUtc = Logs is { Count: > 0 } ? Logs.Max(l => l.Timestamp) : null;
            // This is set only on success, so after a failure each later render queues another
            // attempt.
            _lastRefreshUtc = DateTime.UtcNow;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading logs: {ex.Message}");
            // A failed incremental refresh keeps the current list; a failed full load clears it.
            if (!useIncremental)
            {
                Logs = [];
                _hasMoreEntries = false;
            }
        }
        finally
        {
            // Only full loads show the spinner, so background refreshes do not blank the list.
            if (!useIncremental)
            {
                IsLoading = false;
            }
            StateHasChanged();
        }
    }

    private Task LoadMoreLogs()
    {
        return LoadMoreLogsInternal(stateHasChanged: true);
    }

    private async Task LoadMoreLogsInternal(bool stateHasChanged)
    {
        // A second call while one is running is ignored, which keeps offsets from being read
        // twice.
        if (ClientLicenseId == Guid.Empty || _isLoadingMore)
            return;

        _isLoadingMore = true;
        if (stateHasChanged)
            StateHasChanged();

        try
        {
            // Skip is the held count; _currentSkip is used only when nothing is held.
            var query = new SequencerLogQueryDto
            {
                ClientLicenseId = ClientLicenseId,
                Skip = (Logs?.Count ?? _currentSkip),
                Take = MaxEntries
            };

            var moreLogs = await LogService.GetLogsAsync(query);

            if (moreLogs is { Count: > 0 })
            {
                Logs ??= [];
                Logs.AddRange(moreLogs);
                _currentSkip = Logs.Count;
                _hasMoreEntries = moreLogs.Count >= MaxEntries;
            }
            else
            {
                _hasMoreEntries = false;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading more logs: {ex.Message}");
            // Any error hides Load More until the next full load resets the flag.
            _hasMoreEntries = false;
        }
        finally
        {
            _isLoadingMore = false;
            if (stateHasChanged)
                StateHasChanged();
        }
    }

    private string GetLogBgClass(SequencerLogLevel level)
    {
        // Any level other than Warning, Error or Success is styled as Info.
        return level switch
        {
            SequencerLogLevel.Warning => "bg-amber-50 dark:bg-amber-900/20 border-l-2 border-amber-400",
            SequencerLogLevel.Error => "bg-red-50 dark:bg-red-900/20 border-l-2 border-red-400",
            SequencerLogLevel.Success => "bg-green-50 dark:bg-green-900/20 border-l-2 border-green-400",
            _ => "bg-white dark:bg-gray-800 border-l-2 border-blue-400"
        };
    }

    private string GetLogBadgeClass(SequencerLogLevel level)
    {
        return level switch
        {
            SequencerLogLevel.Warning => "bg-amber-500 text-white",
            SequencerLogLevel.Error => "bg-red-500 text-white",
            SequencerLogLevel.Success => "bg-green-500 text-white",
            _ => "bg-blue-500 text-white"
        };
    }

    private string GetLogLevelText(SequencerLogLevel level)
    {
        return level switch
        {
            SequencerLogLevel.Warning => "WARN",
            SequencerLogLevel.Error => "ERR",
            SequencerLogLevel.Success => "OK",
            _ => "INFO"
        };
    }

    /// <summary>
    /// Converts from server time (IANA or Windows timezone ID) to observatory time using DateTime-only conversion.
    /// </summary>
    private DateTime ToObservatoryTime(DateTime inputTime)
    {
        // Input for viewer is server-time by contract; convert server -> observatory timezone.
        return TimezoneHelper.ToDisplayTime(inputTime, ObservatoryTimezone);
    }
    
    public void Dispose()
    {
        // The timer is null when AutoRefresh was false.
        _disposed = true;
        _refreshTimer?.Dispose();
    }
}
