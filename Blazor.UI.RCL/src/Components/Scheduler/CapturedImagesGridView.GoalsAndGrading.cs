/*
 * Holds the grid's selection, mobile-sheet, filter-option, goal and licence state, and the helpers
 * that the markup and actions call. Goal options, licences and regrading all go through injected
 * API services. The licence taken from the loaded captures is kept only while the signed-in user
 * holds it. The regrade runner is rebuilt from the current target and that licence each time it is
 * read. Selection changes keep a primary capture for the details pane, and filter changes end in a
 * filter pass over the loaded captures. Events raised outside the render cycle are marshalled back
 * with InvokeAsync before reloading or re-rendering.
 */
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Auth;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;
using Shared.Model.Services;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// State and helpers the grid markup, the toolbars and the regrade and licence actions read.
/// </summary>
public partial class CapturedImagesGridView
{
    /// <summary>The goal filter value that stands for "every target's goals".</summary>
    private const string AllTargetsGoalFilterValue = "all-targets";

    [Inject] private IAuthService AuthState { get; set; } = default!;
    [Inject] private IAppEventService EventService { get; set; } = default!;
    [Inject] private IScheduledTargetApiService ScheduledTargetApiService { get; set; } = default!;

    /// <summary>
    /// The capture whose details are shown. UpdatePrimarySelectedImage keeps it when the selection
    /// empties, and a client switch clears it.
    /// </summary>
    private CapturedImageDto? SelectedImage { get; set; }
    private SelectionMode SelectionMode { get; set; } = SelectionMode.Single;
    private Task? LoadImagesTask { get; set; }
    private DateTime LastRefreshTime { get; set; }
    private bool GradeAsyncJobEnabled { get; set; }

    private List<string> _fitsFilterOptions = [];
    private List<string>? _errorMessage;
    private double _lastReportedCacheSize;
    private bool _showGradeAsyncConfirm;
    private string? _selectedImagingGoalDateRangeKey;
    private string? _dateRangeKey;
    private string? _selectedDateRange;
    private int _currentPage = 1;
    private int _pageSize = 1000;
    private CapturedImageSummaryDto? _imagesSummary;
    /// <summary>
    /// Ids of licences the signed-in user holds active, activated, keyed and unexpired.
    /// LoadFilterLicenseLookupsAsync rebuilds the set on every call.
    /// </summary>
    private readonly HashSet<Guid> _licensedClientIds = [];
    private IGlobalTargetProvider? _globalTargetProvider;

    /// <summary>The setting keys the user's grading criteria sets are stored under.</summary>
    private readonly List<string> _settingsKeys = ["ImageGradingCriteriaSets"];

    /// <summary>
    /// Created on first read and reused through the backing field, so every settings call shares
    /// one client built from the named WebAPI HttpClient.
    /// </summary>
    private SettingsClient SettingsClient => _gradingSettingsClient ??= new SettingsClient(HttpClientFactory.CreateClient("WebAPI"));
    private SettingsClient UserConfigService => SettingsClient;
    private ICapturedImageApiService CapturedImagesClient => CapturedImageService;
    /// <summary>
    /// Builds a new runner on each read, carrying TargetId and the target's licence as they are at
    /// that moment. A runner taken before a client switch keeps the old licence.
    /// </summary>
    private GridGradingRunner ImageGradingGridClientUiService => new(CapturedImageService, ScheduledTargetApiService, TargetId, _clientLicenseIdForTarget);

    /// <summary>
    /// A missing or unparsable user id gives Guid.Empty rather than throwing.
    /// </summary>
    private Guid CurrentUserId => Guid.TryParse(AuthState.UserId, out var id) ? id : Guid.Empty;

    /// <summary>
    /// A target can be loaded by its id or, when the id is empty, by a non-blank target name in the
    /// query parameters.
    /// </summary>
    private bool CanLoadFromTarget => TargetId != Guid.Empty || !string.IsNullOrWhiteSpace(QueryParams?.TargetName);

    /// <summary>Manual accept/reject/delete needs the manual actions on and saved captures (with an id) selected.</summary>
    private bool CanEditSelectedCapture => EnableManualActions && _selectedImages.Count > 0 && _selectedImages.All(img => img.Id != Guid.Empty);

    /// <summary>A grade band is sent only when one is chosen ("Keep current" sends none).</summary>
    private bool CanEditGrade => !string.IsNullOrWhiteSpace(_manualGradeBand);

    private static class DeviceInfo
    {
        /// <summary>
        /// Only Android and iOS count as mobile; every other platform reports false.
        /// </summary>
        public static bool IsMobile => OperatingSystem.IsAndroid() || OperatingSystem.IsIOS();
    }

    private interface IGlobalTargetProvider
    {
        event Action<ScheduledTargetDto>? OnTargetAdded;
    }

    private void OnTargetAdded(ScheduledTargetDto target)
    {
        // The provider reports targets added anywhere, and only the target this grid shows
        // triggers a reload.
        if (target.Id == TargetId)
        {
            // The event may arrive outside the renderer's context, so the reload is dispatched
            // through InvokeAsync and the handler does not await it.
            _ = InvokeAsync(LoadImages);
        }
    }

    /// <summary>
    /// The reported size is not used. The available space is read again from the image window
    /// service before the warning check runs.
    /// </summary>
    private void OnCacheSizeChanged(double cacheSize) => _ = InvokeAsync(async () =>
    {
        _lastReportedCacheSize = await ImageWindowService.GetAvailableCacheSpaceAsync();
        await ReportCacheSizeChangeAsync();
    });

    /// <summary>No free cache space left warns once per data set (LoadImages clears the flag).</summary>
    private async Task ReportCacheSizeChangeAsync()
    {
        // Zero or less free space counts as full. Once the flag is set, a repeat report skips the
        // warning but still re-renders.
        if (_lastReportedCacheSize <= 0 && !_hasWarnedAboutFullCache)
        {
            await OnCacheLimitReached();
        }

        StateHasChanged();
    }

    private void ApplyThumbnailMarkupSizing()
    {
        // An overlay width that is already set is left alone. Only an unset one (zero or less) is
        // filled from the cached reference values.
        if (_overlayWidth <= 0)
        {
            _overlayWidth = _referenceCached[2];
        }

        StateHasChanged();
    }

    private static int GetMinLocalOverlapVisibleImages() => 4;
    private static int GetMinLocalMosaicVisibleImages() => 6;
    private static int GetMinLocalGraceHeadroomImages() => 2;
    private static int GetReservedLocalMinCount() => 5;

    private void OpenMobileFilters()
    {
        // Only one mobile sheet is open at a time: opening the filters closes the regrade sheet,
        // and opening actions closes the filters.
        _showMobileRegradeOptions = false;
        _showMobileFilters = true;
    }

    private void OpenMobileActions()
    {
        _showMobileFilters = false;
        _showMobileRegradeOptions = true;
    }

    private void CloseMobileSheets()
    {
        _showMobileFilters = false;
        _showMobileRegradeOptions = false;
    }

    private void ResetMobileFilters()
    {
        _selectedFilter = "All";
        _selectedPanelNumber = null;
        // "all" does not parse as a Guid, so the filter pass keeps captures of every goal.
        // Clearing both dates removes the date bounds.
        _selectedGoalId = "all";
        _dateFrom = null;
        _dateTo = null;
        ApplyFilters();
    }

    private void OnPanelSelectChanged(ChangeEventArgs e)
    {
        // A blank or non-numeric choice gives null, which means every panel.
        _selectedPanelNumber = int.TryParse(e.Value?.ToString(), out var panel) ? panel : null;
        ApplyFilter();
    }

    private void OnGoalSelectChanged(ChangeEventArgs e)
    {
        // A missing value falls back to "all", the every-goal choice.
        _selectedGoalId = e.Value?.ToString() ?? "all";
        OnGoalFilterChanged();
        // The goal itself is matched by the goal-aware filter pass.
        ApplyFilters();
    }

    private bool IsImageSelected(Guid imageId) => _selectedImages.Any(img => img.Id == imageId);

    private async Task ToggleImageSelectionAsync(CapturedImageDto image)
    {
        // Clicking a selected capture removes it and clicking any other adds it. The primary
        // capture is then recomputed and listeners are notified.
        if (IsImageSelected(image.Id))
        {
            // RemoveAll drops every entry with that id, so a capture added twice cannot stay
            // selected.
            _selectedImages.RemoveAll(img => img.Id == image.Id);
        }
        else
        {
            _selectedImages.Add(image);
        }

        UpdatePrimarySelectedImage();
        await NotifySelectionChanged();
    }

    /// <summary>
    /// The primary capture follows the selection; with nothing selected the last one stays so its
    /// details remain visible.
    /// </summary>
    private void UpdatePrimarySelectedImage()
    {
        if (_selectedImages.Count == 0)
        {
            return;
        }

        // The primary capture changes only when it has left the selection, and then the most
        // recently added capture takes its place. For example, selecting A then B keeps A as
        // primary, and deselecting A makes B primary.
        if (SelectedImage is null || _selectedImages.All(img => img.Id != SelectedImage.Id))
        {
            SelectedImage = _selectedImages[^1];
        }
    }

    private void ResetManualActionFeedback()
    {
        _manualActionStatus = null;
        _calibrationStatus = null;
        _metricRecalculationStatus = null;
        _showDeleteConfirm = false;
        _showCalibrationOptions = false;
    }

    /// <summary>Captures not already in the goal chosen for assignment.</summary>
    private IEnumerable<CapturedImageDto> GetAssignableSelectedImages()
        => _selectedImages.Where(img => img.ImagingGoalId?.ToString() != _assignToGoalId);

    /// <summary>
    /// Goal ids are matched as strings. A null id, or one not among the assignable goals, gives the
    /// label "Goal".
    /// </summary>
    private string GetGoalName(Guid? goalId)
        => _assignableGoals.FirstOrDefault(goal => goal.Id == goalId?.ToString())?.Name ?? "Goal";

    /// <summary>
    /// The filter name is trimmed and upper-cased first, so " ha " gets the HA colours. Null, blank
    /// and unknown filters get the slate fallback.
    /// </summary>
    private static string GetFilterBadgeClass(string? filter) => (filter ?? string.Empty).Trim().ToUpperInvariant() switch
    {
        "L" => "bg-gray-100 text-gray-800 dark:bg-gray-800 dark:text-gray-200",
        "R" => "bg-red-100 text-red-800 dark:bg-red-900/40 dark:text-red-300",
        "G" => "bg-green-100 text-green-800 dark:bg-green-900/40 dark:text-green-300",
        "B" => "bg-blue-100 text-blue-800 dark:bg-blue-900/40 dark:text-blue-300",
        "HA" => "bg-rose-100 text-rose-800 dark:bg-rose-900/40 dark:text-rose-300",
        "OIII" => "bg-cyan-100 text-cyan-800 dark:bg-cyan-900/40 dark:text-cyan-300",
        "SII" => "bg-amber-100 text-amber-800 dark:bg-amber-900/40 dark:text-amber-300",
        _ => "bg-slate-100 text-slate-700 dark:bg-slate-800 dark:text-slate-300",
    };

    /// <summary>Accepted exposure time as hours and minutes, e.g. 5400 s gives "1h 30m".</summary>
    private static string FormatIntegrationTime(double seconds)
    {
        // Hours are truncated and leftover seconds dropped: 3599 s gives "59m" and 30 s gives
        // "0m".
        var time = TimeSpan.FromSeconds(seconds);
        return time.TotalHours >= 1 ? $"{(int)time.TotalHours}h {time.Minutes}m" : $"{time.Minutes}m";
    }

    /// <summary>The filter choices are the filters the loaded captures were taken with.</summary>
    private Task LoadAvailableFilters()
    {
        // Blank filters are left out. Names that differ only in case stay separate because
        // Distinct compares exactly.
        var filters = _images.Select(img => img.Filter).Where(f => !string.IsNullOrWhiteSpace(f)).Distinct().OrderBy(f => f).ToList();
        _filterOptions.Clear();
        // "All" always heads the dropdown list, while the FITS list holds only the filter names.
        _filterOptions.Add("All");
        _filterOptions.AddRange(filters!);
        _fitsFilterOptions = [.. filters!];
        return Task.CompletedTask;
    }

    private Task LoadGoalOptions() => LoadImagingGoalOptionsAsync();

    private async Task LoadImagingGoalOptionsAsync()
    {
        // Without a target, the existing goal lists are left as they were.
        if (TargetId == Guid.Empty)
        {
            return;
        }

        // A null reply counts as no goals, which leaves only the "All Goals" entry.
        _goals = await ImagingGoalService.GetByTargetAsync(TargetId) ?? [];
        _goalOptions = [new GoalOption { Id = "all", Name = "All Goals" }];
        // Each goal is offered under its filter name, or the Filter value's text when that name is
        // blank. The same list feeds the assignment picker and, after "all", the filter dropdown.
        _assignableGoals = _goals.Select(goal => new GoalOption
        {
            Id = goal.Id.ToString(),
            Name = string.IsNullOrWhiteSpace(goal.FilterName) ? goal.Filter.ToString() : goal.FilterName
        }).ToList();
        _goalOptions.AddRange(_assignableGoals);
    }

    private async Task GetSubjectImagesSummary()
    {
        // Without a target, the previous summary stays.
        if (TargetId == Guid.Empty)
        {
            return;
        }

        _imagesSummary = await CapturedImageService.GetCapturedImageSummaryAsync(TargetId);
    }

    /// <summary>Accepting or assigning captures moves goal progress: the backend recounts it.</summary>
    private async Task NotifyImagingGoalsMayHaveChangedAsync()
    {
        // Skipped when there is no target id.
        if (TargetId != Guid.Empty)
        {
            await CapturedImageService.RecalculateGoalProgressAsync(TargetId);
        }
    }

    private async Task HandleClientSwitchedAsync()
    {
        // Selection and the target's licence are cleared before the reload, so nothing from the
        // previous client carries into LoadImages. LoadImages then sets the licence again from the
        // new captures.
        _selectedImages = [];
        SelectedImage = null;
        _clientLicenseIdForTarget = null;
        await LoadImages();
        // Rendering goes through InvokeAsync because the switch may be signalled outside the
        // renderer's context.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Keeps the client licence of the target only when the signed-in user holds it active,
    /// activated and unexpired; otherwise the client-wide regrade stays off. Signed out, no licence
    /// passes.
    /// </summary>
    private async Task LoadFilterLicenseLookupsAsync()
    {
        // The set is rebuilt from scratch on each call, so a licence that lapsed since the last
        // load drops out.
        _licensedClientIds.Clear();
        if (AuthState.IsAuthenticated)
        {
            var licenses = await ClientLicenseApiService.GetLicensesAsync() ?? [];
            // A licence passes only when it is active and activated, has a non-blank key, and has
            // either no expiry or one later than the current UTC time.
            foreach (var license in licenses.Where(l => l.IsActive && l.IsActivated
                         && !string.IsNullOrWhiteSpace(l.LicenseKey)
                         && (!l.ExpiresAt.HasValue || l.ExpiresAt.Value > DateTime.UtcNow)))
            {
                _licensedClientIds.Add(license.Id);
            }
        }
        else
        {
            Logger.LogWarning("Images grid: licence lookup skipped, not signed in.");
        }

        // The target's licence, taken from its captures, survives only if it is in the held set.
        // Otherwise client-wide regrading has no licence to send.
        if (_clientLicenseIdForTarget is Guid clientId && !_licensedClientIds.Contains(clientId))
        {
            _clientLicenseIdForTarget = null;
        }
    }

    private Task<List<ScheduledTargetDto>> LoadActiveTargetsForGradingAsync(Guid clientLicenseId)
        => LoadTargetsForGradingAsync(clientLicenseId, activeOnly: true);

    /// <summary>
    /// The targets of the licence's equipment (all targets when it names none): active ones, or
    /// every one not archived. A licence that is not active gives none.
    /// </summary>
    private async Task<List<ScheduledTargetDto>> LoadTargetsForGradingAsync(Guid clientLicenseId, bool activeOnly)
    {
        var license = await ClientLicenseApiService.GetLicenseByIdAsync(clientLicenseId);
        if (license is null || !license.IsActive)
        {
            return [];
        }

        // A licence bound to equipment narrows the list to that equipment's targets. A null reply
        // from either call counts as no targets.
        var targets = license.EquipmentId is Guid equipmentId
            ? await ScheduledTargetApiService.GetScheduledTargetsByEquipmentAsync(equipmentId)
            : await ScheduledTargetApiService.GetScheduledTargetsAsync();
        return (targets ?? [])
            .Where(target => activeOnly ? target.Status == ScheduledTargetStatus.Active : target.Status != ScheduledTargetStatus.Archived)
            .ToList();
    }

    /// <summary>Regrades captures on the backend, one target per request.</summary>
    private sealed class GridGradingRunner(
        ICapturedImageApiService capturedImages,
        IScheduledTargetApiService scheduledTargets,
        Guid currentTargetId,
        Guid? clientLicenseId)
    {
        public async Task<int> RegradeAndPersistForTargetAsync(string targetName, Guid? criteriaSetId, bool includeManualOverrides)
        {
            // The grid's own target wins, and the name is only a fallback when the grid has no
            // target id.
            var targetId = currentTargetId;
            if (targetId == Guid.Empty)
            {
                var targets = await scheduledTargets.GetScheduledTargetsAsync() ?? [];
                // The first target whose name matches ignoring case is used, so duplicate names
                // resolve to whichever target the service lists first.
                targetId = targets.FirstOrDefault(t => string.Equals(t.Name, targetName, StringComparison.OrdinalIgnoreCase))?.Id ?? Guid.Empty;
            }

            if (targetId == Guid.Empty)
            {
                // An unknown name throws rather than regrading nothing, so the caller has to
                // handle the failure.
                throw new InvalidOperationException($"No target named '{targetName}' was found.");
            }

            return await RegradeAsync(targetId, criteriaSetId, includeManualOverrides);
        }

        public async Task<int> RegradeTargetsAsync(List<ScheduledTargetDto> targets, Guid? criteriaSetId, bool includeManualOverrides)
        {
            var total = 0;
            // Targets are regraded one request at a time and their counts summed; three targets
            // updating 4, 0 and 7 captures return 11. A failing request throws, and the remaining
            // targets are not regraded.
            foreach (var target in targets)
            {
                total += await RegradeAsync(target.Id, criteriaSetId, includeManualOverrides);
            }

            return total;
        }

        private async Task<int> RegradeAsync(Guid targetId, Guid? criteriaSetId, bool includeManualOverrides)
        {
            // Every request asks the backend to recount goal progress. It also sends the licence
            // the runner was built with, which may be null.
            var result = await capturedImages.RegradeCapturedImagesAsync(new RegradeCapturedImagesRequestDto
            {
                TargetId = targetId,
                ClientLicenseId = clientLicenseId,
                GradingCriteriaSetId = criteriaSetId,
                IncludeManualOverrides = includeManualOverrides,
                RecalculateGoalProgress = true
            });
            // The updated count comes back as text, and a null reply or non-numeric text counts as
            // 0.
            return int.TryParse(result?.Updated, out var updated) ? updated : 0;
        }
    }
}

public enum SelectionMode
{
    Single,
    Multi
}
