/*
 * Holds part of a Blazor component that lists the scheduled targets for the selected client,
 * observatory and equipment. When those parameters change, it resets its state, copies the
 * observatory into the session and reloads the targets. Reloads go through a per-context cache: a
 * hit restores copies of the cached collections, and a miss fetches targets and templates in
 * parallel. A key check after each await drops results from a selection that has since changed.
 * Menus, filter counts and group labels are rebuilt from the view mode ("normal", "compact" or
 * "tree"), the platform and flags read from user preferences at startup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Blazor.Model.Enums;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;
using System.Collections.Concurrent;
using System.Linq;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.DropDowns;

namespace Blazor.UI.RCL.Components.Scheduler
{
    public partial class SchedulerTargetsSection : ApplicationComponentBase, IDisposable
    {
        /// <summary>
        /// Builds the actions menu lazily with yield, so each enumeration reflects the current view
        /// mode and toggle flags. The order is: add, the view choices, the display toggles that
        /// apply, then management actions. Tree view hides the image, chart and imaging toggles and
        /// the regrade action. The chart and imaging toggles appear only in normal view, and the
        /// auto-expand entries only where ShouldShowDesktopMauiAutoExpandOptions allows them.
        /// </summary>
        private IEnumerable<AmDropdownItem> GetTargetActionMenuItems()
        {
            yield return new AmDropdownItem { Id = "add_target", Text = localizer["AddTarget"], IconCss = "e-icons e-plus" };
            yield return new AmDropdownItem { IsSeparator = true };

            yield return new AmDropdownItem
            {
                Id = "view-normal",
                Text = GetViewMenuItemText("normal", localizer["Normal"]),
                IconCss = "e-icons e-pane"
            };
            yield return new AmDropdownItem
            {
                Id = "view-compact",
                Text = GetViewMenuItemText("compact", localizer["Compact"]),
                IconCss = "e-icons e-pane"
            };
            // Tree view is never offered on mobile; OnInitializedAsync also turns a stored "tree"
            // preference into "compact" there.
            if (!_isMobilePlatform)
            {
                yield return new AmDropdownItem
                {
                    Id = "view-tree",
                    Text = GetViewMenuItemText("tree", localizer["Tree"]),
                    IconCss = "e-icons e-pane"
                };
            }

            if (_targetViewMode != "tree")
            {
                yield return new AmDropdownItem { IsSeparator = true };
                yield return new AmDropdownItem
                {
                    Id = "toggle-images",
                    Text = _hideImages ? $"{localizer["Images"]} ✓" : localizer["Images"],
                    IconCss = "e-icons e-image"
                };

                // Compact view has no chart or imaging toggles because the effective helpers below
                // force both sections on in compact mode.
                if (_targetViewMode == "normal")
                {
                    yield return new AmDropdownItem { Id = "toggle-charts", Text = _showCharts ? "Chart ✓" : "Chart", IconCss = "e-icons e-chart" };
                    yield return new AmDropdownItem { Id = "toggle-imaging", Text = _showImagingPossibilities ? "Imaging ✓" : "Imaging", IconCss = "e-icons e-table" };
                }

                if (ShouldShowDesktopMauiAutoExpandOptions())
                {
                    yield return new AmDropdownItem
                    {
                        Id = "toggle-auto-expand-charts",
                        Text = GetMenuToggleText(_autoExpandChartsDesktopMaui, "Auto Expand Chart"),
                        IconCss = "e-icons e-chart"
                    };

                    yield return new AmDropdownItem
                    {
                        Id = "toggle-auto-expand-imaging",
                        Text = GetMenuToggleText(_autoExpandImagingDesktopMaui, "Auto Expand Imaging"),
                        IconCss = "e-icons e-table"
                    };
                }
            }

            yield return new AmDropdownItem { IsSeparator = true };
            yield return new AmDropdownItem { Id = "manage_templates", Text = localizer["ManageTemplates"], IconCss = "e-icons e-settings" };
            yield return new AmDropdownItem { Id = "refresh_targets", Text = localizer["RefreshData"], IconCss = "e-icons e-refresh" };
            if (_targetViewMode != "tree")
            {
                yield return new AmDropdownItem
                {
                    Id = "regrade_active",
                    Text = "Regrade Active Targets",
                    IconCss = "e-icons e-refresh"
                };
            }
        }

        /// <summary>
        /// Compact mode overrides the user flag: compact with _showCharts false still returns true,
        /// while normal returns _showCharts as stored.
        /// </summary>
        private bool GetEffectiveShowCharts()
        {
            return _targetViewMode == "compact" || _showCharts;
        }

        private bool GetEffectiveShowImagingPossibilities()
        {
            return _targetViewMode == "compact" || _showImagingPossibilities;
        }

        /// <summary>
        /// Auto-expand needs three things at once: host support, the section being shown, and the
        /// user flag. For example, normal view with _showCharts false and the flag true yields
        /// false.
        /// </summary>
        private bool GetEffectiveAutoExpandCharts()
        {
            return ShouldShowDesktopMauiAutoExpandOptions() && GetEffectiveShowCharts() && _autoExpandChartsDesktopMaui;
        }

        private bool GetEffectiveAutoExpandImagingPossibilities()
        {
            return ShouldShowDesktopMauiAutoExpandOptions() && GetEffectiveShowImagingPossibilities() && _autoExpandImagingDesktopMaui;
        }

        /// <summary>
        /// Returns without doing anything when no client is selected or a regrade is already
        /// running, so repeated clicks cannot start overlapping requests.
        /// </summary>
        private async Task RegradeClientActiveTargetsFromSearchAsync()
        {
            if (!SelectedClientId.HasValue || _regradingActiveTargets)
            {
                return;
            }

            // The flag is set before the first await, so a second call arriving while the request
            // is in flight hits the guard above.
            _regradingActiveTargets = true;
            _regradeActiveTargetsStatus = "Regrading active targets...";
            StateHasChanged();

            try
            {
                // Limited to active targets, leaving manual overrides out, recalculating goal
                // progress and capping the run at 10000 images.
                var result = await CapturedImageService.RegradeCapturedImagesAsync(new RegradeCapturedImagesRequestDto
                {
                    ClientLicenseId = SelectedClientId,
                    OnlyActiveTargets = true,
                    IncludeManualOverrides = false,
                    RecalculateGoalProgress = true,
                    MaxImages = 10000
                });

                // A null result counts as a failure and skips the reload, so the list keeps its
                // current data.
                if (result == null)
                {
                    _regradeActiveTargetsStatus = "Regrade failed.";
                    return;
                }

                _regradeActiveTargetsStatus = $"Regraded {result.Updated}/{result.Processed} images. Targets: +{result.AutoCompletedTargets} completed, {result.ReactivatedTargets} reactivated.";
                // forceReload bypasses the context cache, which would otherwise restore the grades
                // and completion states from before the regrade.
                await RefreshTargets(forceReload: true);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error regrading active targets for client {ClientId}", SelectedClientId);
                _regradeActiveTargetsStatus = "Regrade error: " + ex.Message;
            }
            finally
            {
                // Runs after success, a null result or an exception, so the busy flag is always
                // cleared and the final status is rendered.
                _regradingActiveTargets = false;
                StateHasChanged();
            }
        }

        [Parameter]
        public Guid? SelectedClientId { get; set; }

        [Parameter]
        public ObservatoryDto SelectedObservatory { get; set; }

        [Parameter]
        public EquipmentDto SelectedEquipment { get; set; }

        /// <summary>
        /// Lookup delegates for child views; each returns null until the data for that target id
        /// has been loaded into the matching dictionary.
        /// </summary>
        private Func<ScheduledTargetDto, DeepSkyObjectDto?> GetDSOForTargetFunc => target => _dsoData.TryGetValue(target.Id, out var dso) ? dso : null;
        private Func<ScheduledTargetDto, BatchChartDataResponseDto?> GetChartDataForTargetFunc => target => _chartDataByTarget.TryGetValue(target.Id, out var chartData) ? chartData : null;
        private Func<ScheduledTargetDto, List<DailyImagingPossibility>?> GetImagingPossibilitiesForTargetFunc => target => _imagingPossibilitiesData.TryGetValue(target.Id, out var data) ? data : null;
        /// <summary>
        /// A target counts as loading if it has an entry in _loadingImagingPossibilities or if its
        /// entry in _imagingLoadingStates is true.
        /// </summary>
        private Func<Guid, bool> IsLoadingImagingPossibilitiesFunc => targetId => _loadingImagingPossibilities.ContainsKey(targetId) || (_imagingLoadingStates.TryGetValue(targetId, out var isLoading) && isLoading);
        private Func<Guid, bool> ShouldShowLoadFullYearButtonFunc => targetId => _showLoadFullYearButtons.ContainsKey(targetId);
        /// <summary>
        /// In the browser, imaging data is loaded on request rather than automatically.
        /// </summary>
        private bool UseManualImagingLoadInBrowser => OperatingSystem.IsBrowser();

        private Func<Guid, CapturedImageSummaryDto?> GetCapturedImagesSummaryFunc =>
            targetId => _capturedImagesSummaries.TryGetValue(targetId, out var summary) ? summary : null;
        private Func<Guid, List<ImageHistoryItemDto>?> GetImageHistoryForTargetFunc =>
            targetId => _imageHistoryCache.TryGetValue(targetId, out var history) ? history : null;

        /// <summary>
        /// Platform detection comes first because the mobile overrides at the end depend on it.
        /// Preference defaults are compact view with charts and imaging on; the auto-expand flags
        /// are read only on a desktop MAUI host and otherwise keep their field values.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
            await EnsureMoonAvoidanceAssignmentsLoadedAsync();
            _targetViewMode = await UserPreferenceService.GetPreferenceAsync<string>(GetTargetViewModePreferenceKey(), "compact");
            _showCharts = await UserPreferenceService.GetPreferenceAsync<bool>(SchedulerTargetsShowChartsKey, true);
            _showImagingPossibilities = await UserPreferenceService.GetPreferenceAsync<bool>(SchedulerTargetsShowImagingPossibilitiesKey, true);
            if (IsDesktopMauiHost())
            {
                _autoExpandChartsDesktopMaui = await UserPreferenceService.GetPreferenceAsync<bool>(SchedulerTargetsAutoExpandChartsDesktopMauiKey, false);
                _autoExpandImagingDesktopMaui = await UserPreferenceService.GetPreferenceAsync<bool>(SchedulerTargetsAutoExpandImagingDesktopMauiKey, false);
            }

            // Keeps a tree preference saved on desktop from opening an unsupported view on mobile.
            if (_isMobilePlatform && _targetViewMode == "tree")
            {
                _targetViewMode = "compact";
            }

            // Mobile always starts with charts and imaging hidden, 12 items per page and the
            // filter panel collapsed, whatever the stored preferences say.
            if (_isMobilePlatform)
            {
                _showCharts = false;
                _showImagingPossibilities = false;
                _pageSize = 12;
                _showMobileFilterPanel = false;
            }
        }


        /// <summary>
        /// Blazor calls this on every parameter update. Comparing the three ids with the last seen
        /// values means a reload only happens when the client, observatory or equipment actually
        /// changed. The ids are stored before the awaits, so an update that arrives during the
        /// reload is compared against the new context.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (_lastClientId != SelectedClientId ||
                _lastObservatoryId != SelectedObservatory?.Id ||
                _lastEquipmentId != SelectedEquipment?.Id)
            {
                _lastClientId = SelectedClientId;
                _lastObservatoryId = SelectedObservatory?.Id;
                _lastEquipmentId = SelectedEquipment?.Id;

                ResetContextState();
                await SyncAstronomicalContextAsync();
                await RefreshTargets();
            }
        }

        /// <summary>
        /// The session's observatory follows the section's selection, so moon and altitude figures
        /// computed from the session use the same site as the targets shown.
        /// </summary>
        private Task SyncAstronomicalContextAsync()
        {
            // With no observatory selected, the session keeps whatever observatory it already
            // held.
            if (SelectedObservatory != null)
            {
                SessionData.SelectedObservatory = SelectedObservatory;
                SessionData.ObservatorySiteElevationMeters = SelectedObservatory.SiteElevationMeters;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Identifies one loaded context in the cache, for example
        /// "{client}:{observatory}:none:archived" when no equipment is selected and the status
        /// filter is Archived.
        /// </summary>
        private string BuildCacheKey()
        {
            return $"{SelectedClientId?.ToString() ?? "none"}:{SelectedObservatory?.Id.ToString() ?? "none"}:{SelectedEquipment?.Id.ToString() ?? "none"}:{GetScheduledTargetSourceCacheSegment()}";
        }

        private string GetScheduledTargetSourceCacheSegment()
        {
            // Only Archived changes the data source; every other status filter shares the
            // "default" segment and so reuses the same cached target list.
            return string.Equals(_targetStatusFilter, "Archived", StringComparison.OrdinalIgnoreCase)
                ? "archived"
                : "default";
        }

        private async Task RefreshTargetsFromUi()
        {
            await RefreshTargets(forceReload: true);
        }



        private void ToggleMobileFilterPanel()
        {
            _showMobileFilterPanel = !_showMobileFilterPanel;
        }

        private void ToggleDesktopFilterPanel()
        {
            _showDesktopFilterPanel = !_showDesktopFilterPanel;
        }

        /// <summary>
        /// The panel stays visible while any filter is active, whatever the toggle state, so active
        /// filters cannot be hidden from view.
        /// </summary>
        private bool ShouldShowFilterPanel()
        {
            return _isMobilePlatform ? (_showMobileFilterPanel || GetActiveFilterCount() > 0) : (_showDesktopFilterPanel || GetActiveFilterCount() > 0);
        }

        /// <summary>
        /// Counts the criteria that differ from their defaults. Search text and status apply in
        /// every view; tree view adds its completion filter and sort option, and the other views
        /// add a non-None sort field and descending order. For example, in card view with search
        /// text, status "Active", a sort field and descending order, the count is 4.
        /// </summary>
        private int GetActiveFilterCount()
        {
            var activeCount = 0;

            if (!string.IsNullOrWhiteSpace(_targetSearchText))
                activeCount++;

            if (!string.Equals(_targetStatusFilter, "All", StringComparison.OrdinalIgnoreCase))
                activeCount++;

            if (_targetViewMode == "tree")
            {
                if (_treeCompletionFilter != "All")
                    activeCount++;

                if (_treeSortBy != TargetSortByOption.None)
                    activeCount++;
            }
            else
            {
                if (_currentSortField != ScheduledTargetSortField.None)
                    activeCount++;

                if (!_sortAscending)
                    activeCount++;
            }

            return activeCount;
        }

        private string GetMobileFilterButtonLabel()
        {
            var activeCount = GetActiveFilterCount();

            // An active filter count takes priority over the show/hide wording.
            if (activeCount > 0)
                return $"Filters ({activeCount})";

            return _showMobileFilterPanel ? "Hide Filters" : "Show Filters";
        }

        private string GetDesktopFilterButtonLabel()
        {
            var activeCount = GetActiveFilterCount();

            if (activeCount > 0)
                return $"Filters ({activeCount})";

            return _showDesktopFilterPanel ? "Hide Filters" : "Show Filters";
        }

        private string GetMobileGroupButtonText()
        {
            if (_targetGroupBy != TargetGroupByOption.None)
                return GetCardGroupByDisplayName(_targetGroupBy);

            return "Group";
        }

        private string GetMobileGroupMenuText(TargetGroupByOption option)
        {
            var label = GetCardGroupByDisplayName(option);
            return _targetGroupBy == option ? $"{label} ✓" : label;
        }

        private string GetDesktopGroupButtonText()
        {
            // Tree view keeps its own grouping in _treeGroupBy, separate from the card grouping,
            // so the label shows whichever one the current view edits.
            var editingGroup = _targetViewMode == "tree"
                ? _treeGroupBy
                : _targetGroupBy;

            if (editingGroup != TargetGroupByOption.None)
                return GetCardGroupByDisplayName(editingGroup);

            return "Group";
        }

        private string GetDesktopGroupMenuText(TargetGroupByOption option)
        {
            var editingGroup = _targetViewMode == "tree"
                ? _treeGroupBy
                : _targetGroupBy;

            var label = GetCardGroupByDisplayName(option);
            return editingGroup == option ? $"{label} ✓" : label;
        }

        /// <summary>
        /// Offers the same five options and Ids as the mobile menu; only the check mark source
        /// differs.
        /// </summary>
        private IEnumerable<AmDropdownItem> GetDesktopGroupMenuItems()
        {
            yield return new AmDropdownItem { Id = "group-none", Text = GetDesktopGroupMenuText(TargetGroupByOption.None) };
            yield return new AmDropdownItem { Id = "group-objecttype", Text = GetDesktopGroupMenuText(TargetGroupByOption.ObjectType) };
            yield return new AmDropdownItem { Id = "group-status", Text = GetDesktopGroupMenuText(TargetGroupByOption.Status) };
            yield return new AmDropdownItem { Id = "group-priority", Text = GetDesktopGroupMenuText(TargetGroupByOption.Priority) };
            yield return new AmDropdownItem { Id = "group-template", Text = GetDesktopGroupMenuText(TargetGroupByOption.Template) };
        }

        private IEnumerable<AmDropdownItem> GetMobileGroupMenuItems()
        {
            yield return new AmDropdownItem { Id = "group-none", Text = GetMobileGroupMenuText(TargetGroupByOption.None) };
            yield return new AmDropdownItem { Id = "group-objecttype", Text = GetMobileGroupMenuText(TargetGroupByOption.ObjectType) };
            yield return new AmDropdownItem { Id = "group-status", Text = GetMobileGroupMenuText(TargetGroupByOption.Status) };
            yield return new AmDropdownItem { Id = "group-priority", Text = GetMobileGroupMenuText(TargetGroupByOption.Priority) };
            yield return new AmDropdownItem { Id = "group-template", Text = GetMobileGroupMenuText(TargetGroupByOption.Template) };
        }

        /// <summary>
        /// Loads the targets for the current context and refreshes the filtered view and the
        /// per-target loads. Without forceReload, a cached context is restored without any service
        /// calls.
        /// </summary>
        private async Task RefreshTargets(bool forceReload = false)
        {
            var cacheKey = BuildCacheKey();
            // Recording the key here lets each await below notice that a newer call has taken over
            // the context.
            _currentCacheKey = cacheKey;
            var useArchivedSource = string.Equals(_targetStatusFilter, "Archived", StringComparison.OrdinalIgnoreCase);

            // On a cache hit, fresh copies of the cached collections are built, so later changes
            // to the working collections leave the cached snapshot as it was.
            if (!forceReload && _targetsCache.TryGetValue(cacheKey, out var cachedState))
            {
                _scheduledTargets = cachedState.Targets.ToList();
                _schedulerTargetTemplates = cachedState.Templates;
                _capturedImagesSummaries = new ConcurrentDictionary<Guid, CapturedImageSummaryDto>(cachedState.CapturedSummaries);
                _capturedImagesByTargetCache = new Dictionary<Guid, List<CapturedImageDto>>(cachedState.CapturedImagesByTarget);
                _dsoData = new ConcurrentDictionary<Guid, DeepSkyObjectDto>(cachedState.DsoData);
                _imagingPossibilitiesData = new ConcurrentDictionary<Guid, List<DailyImagingPossibility>>(cachedState.ImagingPossibilitiesData);
                _imageHistoryCache = new ConcurrentDictionary<Guid, List<ImageHistoryItemDto>>(cachedState.ImageHistoryCache);
                await FilterAndSortTargetsAsync();
                QueueVisibleTargetLoads();
                return;
            }

            _isLoadingTargets = true;
            StateHasChanged();

            try
            {
                if (SelectedObservatory != null)
                {
                    // The archived source is fetched by status across all observatories, so the
                    // list is narrowed to the selected observatory below; the default source is
                    // already scoped.
                    var scopedTargetsTask = useArchivedSource
                        ? TargetService.GetScheduledTargetsByStatusAsync("Archived", true)
                        : TargetService.GetScheduledTargetsByObservatoryAsync(SelectedObservatory.Id, true);
                    var templatesTask = LoadSchedulerTargetTemplates();

                    // Targets and templates are requested at the same time; .Result further down
                    // does not block because both tasks have finished.
                    await Task.WhenAll(scopedTargetsTask, templatesTask);

                    // Drops the result if the selection changed while the requests were running,
                    // so stale targets never replace newer ones.
                    if (_currentCacheKey != cacheKey)
                    {
                        return;
                    }

                    var allTargets = scopedTargetsTask.Result;
                    _schedulerTargetTemplates = templatesTask.Result;

                    if (useArchivedSource)
                    {
                        allTargets = allTargets
                            .Where(t => t.ObservatoryId == SelectedObservatory.Id)
                            .ToList();
                    }

                    if (SelectedEquipment != null)
                    {
                        _scheduledTargets = allTargets
                            .Where(t => t.EquipmentId == SelectedEquipment.Id)
                            .ToList();
                    }
                    else
                    {
                        _scheduledTargets = allTargets;
                    }
                }
                else
                {
                    // With no observatory selected, the list is empty and the templates are
                    // cleared.
                    _scheduledTargets = new List<ScheduledTargetDto>();
                    _schedulerTargetTemplates = null;
                }

                // Summaries are seeded from the target DTOs. ToDictionary throws on a duplicate
                // target id, which lands in the catch below.
                _capturedImagesSummaries = new ConcurrentDictionary<Guid, CapturedImageSummaryDto>(
                    _scheduledTargets
                        .Where(t => t.CapturedImagesSummary != null)
                        .ToDictionary(t => t.Id, t => t.CapturedImagesSummary!));

                PopulateDSOData();
                await FilterAndSortTargetsAsync();
                QueueVisibleTargetLoads();

                // Checked again because the awaited filtering may have let a newer refresh start;
                // in that case nothing is written to the cache.
                if (_currentCacheKey != cacheKey)
                {
                    return;
                }

                // Saves copies rather than the live collections, so the cache entry is unaffected
                // when the working collections change later.
                _targetsCache[cacheKey] = new CachedTargetsState
                {
                    Targets = _scheduledTargets.ToList(),
                    Templates = _schedulerTargetTemplates,
                    CapturedSummaries = new Dictionary<Guid, CapturedImageSummaryDto>(_capturedImagesSummaries),
                    CapturedImagesByTarget = new Dictionary<Guid, List<CapturedImageDto>>(_capturedImagesByTargetCache),
                    DsoData = new Dictionary<Guid, DeepSkyObjectDto>(_dsoData),
                    ImagingPossibilitiesData = new Dictionary<Guid, List<DailyImagingPossibility>>(_imagingPossibilitiesData),
                    ImageHistoryCache = new Dictionary<Guid, List<ImageHistoryItemDto>>(_imageHistoryCache)
                };
            }
            catch (Exception ex)
            {
                // On error the list is emptied and the view refiltered, and nothing is cached, so
                // the next refresh of this context fetches again.
                Logger.LogError(ex, "Error loading targets in SchedulerTargetsSection");
                _scheduledTargets = new List<ScheduledTargetDto>();
                await FilterAndSortTargetsAsync();
            }
            finally
            {
                // Clears the loading indicator on every path, including the early returns for a
                // stale key.
                _isLoadingTargets = false;
                StateHasChanged();
            }
        }
    }
}
