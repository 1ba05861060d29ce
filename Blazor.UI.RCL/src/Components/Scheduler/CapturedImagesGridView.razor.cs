using Blazor.Model.Services.Settings;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Http;
using Syncfusion.Blazor.Grids;
using System.IO;
using System.Net.Http.Json;
using Shared.Services;
using SfButton = Syncfusion.Blazor.Buttons.SfButton;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Grid view of captured images
/// </summary>
public partial class CapturedImagesGridView : ApplicationComponentBase
{
    // Thumbnail overlay state
    private Dictionary<Guid, byte[]> _thumbnailCache = [];
    /// <summary>
    /// True while the thumbnail overlay is shown. OpenOverlay sets it, and CloseOverlay and
    /// CloseWithoutSaving clear it; only the ApplyChanges path saves preferences before closing.
    /// </summary>
    private bool _isOverlayOpen;
    private string? _overlayTrigger;
    private CapturedImageDto? _overlayTarget;

    private string? _dragTrigger;
    private double _offsetX;
    private double _offsetY;
    /// <summary>
    /// Saved under the "thumbnail_OverlayWidth" setting by PersistThumbnailPreferencesAsync,
    /// together with the first cached reference dimension and the available cache space.
    /// </summary>
    private double _overlayWidth;

    private string? _resizeTrigger;
    private string? _resizeEdge;
    private double _resizeStartX;
    private double _resizeStartY;
    private double _startWidth;
    private int _nextTriggerIndex = 1;

    // ID of the trigger bar that should receive focus
    private string? _focusTarget;

    // Cached reference size - [ThumbW, ThumbH, ZoomW, ZoomH]
    private readonly double[] _referenceCached = [150, 100, 450, 300];

    // Flag to track if we've warned about cache size
    private bool _hasWarnedAboutFullCache;

    // Services (injected)
    [Inject] private IHttpClientFactory HttpClientFactory {get; set;} = null!;
    [Inject] private Microsoft.Extensions.Configuration.IConfiguration Configuration {get; set;} = null!;
    /// <summary>
    /// Supplies cache figures: CacheSizeChanged is subscribed in OnInitialized and removed in
    /// DisposeAsync, GetAvailableCacheSpaceAsync feeds the first-render report and the saved
    /// preferences, and GetCurrentCacheSize feeds the cache-full message.
    /// </summary>
    [Inject] private Services.IImageWindowService ImageWindowService {get; set;} = null!;

    // Parameters
    [Parameter] public Services.CapturedImageQueryParams? QueryParams {get; set;}
    [Parameter] public EventCallback<List<CapturedImageDto>> OnSelectionChanged {get; set;}
    [Parameter] public bool ShowIntegrationFooter {get; set;} = true;
    /// <summary>
    /// Invoked synchronously, once per capture the server returned from a manual accept or reject,
    /// after _images has been updated and the filter re-applied.
    /// </summary>
    [Parameter] public Action<CapturedImageDto>? OnManualOverrideSaved {get; set;}
    /// <summary>When non-null, show Targets-style load control (icon refresh) for active-target regrade.</summary>
    [Parameter] public Guid? ActiveTargetsLoaderId {get; set;}
    [Parameter] public Action<bool>? OnActiveTargetsLoaderLoadingChanged {get; set;}

    // State
    private bool _hasInitialized;
    /// <summary>
    /// Guard for NormalizeManualActionsSelectionState. Once it is true, further calls to that
    /// method return at once without touching the selection.
    /// </summary>
    private bool _hasNormalizedSelectionThisRender;
    /// <summary>
    /// True only while HandleLicensingMigrationProgressAsync runs its backfill and license lookup;
    /// the finally block there resets it even when that work throws.
    /// </summary>
    private bool _licensingMigrationBurstActive;

    // Captured-image grading (criteria sets + automated score / recalculate until user exempts)
    private Shared.Model.Services.SettingsClient? _gradingSettingsClient;


    /// <summary>
    /// The steps run in order and each is awaited, so goal options and the subject summary are in
    /// place before the image list is loaded, and the grading client exists before criteria sets
    /// are requested.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // A device counts as mobile only when it is both reported as mobile and running Android;
        // this flag picks the mobile toolbar, mobile cards and checkbox-only grid selection.
        _isMobilePlatform = DeviceInfo.IsMobile && OperatingSystem.IsAndroid();
        // The FITS filter list is seeded from _filterOptions minus the "All" entry only when it is
        // still empty, so a list that was already filled is kept as it is.
        if (_fitsFilterOptions.Count == 0)
            _fitsFilterOptions = [.. _filterOptions.Where(f => !string.Equals(f, "All", StringComparison.OrdinalIgnoreCase))];
        // Outside mosaic mode multi-selection is forced; in mosaic mode SelectionMode keeps
        // whatever value it already had.
        if (!IsMosaic) SelectionMode = SelectionMode.Multi;

        await LoadGoalOptions();
        await GetSubjectImagesSummary();
        // Built on the "WebAPI" named HttpClient. LoadCriteriaSetsAsync returns early while this
        // client is null, so it must be created before that call.
        _gradingSettingsClient = new Shared.Model.Services.SettingsClient(
            HttpClientFactory.CreateClient("WebAPI"));
        // Criteria sets feed the regrade selector and are loaded here only when manual actions are
        // enabled.
        if (EnableManualActions)
            await LoadCriteriaSetsAsync();
        // Always refresh from targetProvider so we see current target/filters
        LoadImagesTask = LoadImages();
        await LoadImagesTask;

        // Set only after the first image load has finished, so it marks a completed start-up
        // rather than the start of one.
        _hasInitialized = true;
    }

    /// <summary>
    /// The cache-size subscription added here is the one DisposeAsync removes, so both must name
    /// the same handler.
    /// </summary>
    protected override void OnInitialized()
    {
        ImageWindowService.CacheSizeChanged += OnCacheSizeChanged;
        // base.OnInitialized() only runs in the base (empty) lifecycle method; without this, [Inject]
        // properties like ILicensingService still point at the original plugin runtime instance
        // after the client is switched to the local sidecar (see ApplicationComponentBase.OnInitialized).
        base.OnInitialized();
    }

    /// <summary>
    /// The base render hook runs first; the cache check below happens only on the first render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        if (firstRender)
        {
            // The threshold below is 1024 * 1024 bytes. For example, a last report of 10 MiB and a
            // new reading of 10.5 MiB differ by 0.5 MiB, so nothing is reported; a reading of 12
            // MiB differs by 2 MiB and is reported.
            var availableSpace = await ImageWindowService.GetAvailableCacheSpaceAsync();

            if (Math.Abs(availableSpace - _lastReportedCacheSize) > 1024 * 1024) // 1MB difference
            {
                // The baseline is stored before the report, so the next comparison is made against
                // this reading.
                _lastReportedCacheSize = availableSpace;
                await ReportCacheSizeChangeAsync();
            }
        }
    }

    /// <summary>
    /// Collapses the selection to one entry per capture Id and keeps SelectedImage pointing at a
    /// member of the selection. It runs once per render; _hasNormalizedSelectionThisRender guards
    /// repeated calls.
    /// </summary>
    private void NormalizeManualActionsSelectionState()
    {
        if (_hasNormalizedSelectionThisRender)
            return;

        // With manual actions off, the selection is left untouched but the guard is still set, so
        // later calls in the same render skip straight out.
        if (!EnableManualActions)
        {
            _hasNormalizedSelectionThisRender = true;
            return;
        }

        // GroupBy keeps groups in first-seen order and First keeps the earliest entry, so [A, B, A
        // again] becomes [A, B] with the first A object retained.
        var normalizedSelection = _selectedImages
            .GroupBy(img => img.Id)
            .Select(g => g.First())
            .ToList();

        // ToList builds a new list, so the field is replaced by the de-duplicated copy here.
        if (!ReferenceEquals(normalizedSelection, _selectedImages))
        {
            _selectedImages = normalizedSelection;
        }

        // With exactly one selected capture, that capture becomes the primary one.
        if (_selectedImages.Count == 1)
        {
            SelectedImage = _selectedImages[0];
        }
        else if (_selectedImages.Count == 0 && SelectedImage != null)
        {
            // An empty selection clears the primary capture; when it is already null nothing
            // changes.
            SelectedImage = null;
        }
        else if (_selectedImages.Count > 1)
        {
            // The current primary is kept if its Id is still selected, but the object taken is the
            // one in the selection list. For example, primary B with selection [A, B] keeps B;
            // primary C with selection [A, B] falls back to A.
            var keepId = SelectedImage?.Id ?? _selectedImages[0].Id;
            if (_selectedImages.FirstOrDefault(i => i.Id == keepId) is { } keep)
                SelectedImage = keep;
            else
                SelectedImage = _selectedImages[0];
        }

        _hasNormalizedSelectionThisRender = true;
    }

    public override async Task HandleNotificationAsync(string typeName, string? jsonValue, Dictionary<string, string> values)
    {
        // Notification types not listed here fall through with no action.
        switch (typeName)
        {
            // Installing or removing a plugin both lead to a reload of the filter list followed by
            // a re-render.
            case nameof(Blazor.Model.Notifications.PluginInstalledNotification):
            case nameof(Blazor.Model.Notifications.PluginUninstalledNotification):
                await LoadAvailableFilters();
                StateHasChanged();
                break;
            // A session switch is handed to HandleClientSwitchedAsync, which does its own refresh.
            case nameof(Blazor.Model.Notifications.UserSessionSwitchedNotification):
                await HandleClientSwitchedAsync();
                break;
            case nameof(Blazor.Model.Notifications.LicensingMigrationProgressNotification):
                await HandleLicensingMigrationProgressAsync(jsonValue);
                break;
        }
    }

    /// <summary>
    /// Acts only on a "Completed" phase with at least one migrated item. A payload that is missing
    /// or cannot be parsed is ignored, because the deserializer exception is swallowed and progress
    /// stays null.
    /// </summary>
    private async Task HandleLicensingMigrationProgressAsync(string? jsonValue)
    {
        Blazor.Model.Notifications.LicensingMigrationProgressNotification? progress = null;
        if (!string.IsNullOrWhiteSpace(jsonValue))
        {
            try
            {
                // Any deserialization exception is swallowed, leaving progress null so the checks
                // below return.
                progress = System.Text.Json.JsonSerializer.Deserialize<Blazor.Model.Notifications.LicensingMigrationProgressNotification>(jsonValue);
            }
            catch { }
        }

        // The phase match is ordinal and case-sensitive, so "completed" or "COMPLETED" is ignored.
        if (progress is null || !string.Equals(progress.Phase, "Completed", StringComparison.Ordinal))
            return;

        // A completed run with zero or negative Succeeded returns before the busy flag is set, so
        // nothing is refreshed.
        if (progress.Succeeded <= 0)
            return;

        // The burst flag is set for the whole refresh and cleared in finally, so it is reset even
        // when the backfill or lookup throws.
        _licensingMigrationBurstActive = true;
        try
        {
            // Backfill thumbnails first so the per-filter scan below picks up the new
            // TargetLicense rows by ContractId and stamps TargetLicenseId.
            if (AuthState.IsAuthenticated)
            {
                // The server backfill runs only for an authenticated user, and the number of
                // captures it touched is logged.
                var backfilled = await CapturedImagesClient.BackfillLicenseThumbnailsAsync();
                Logger?.LogInformation(
                    "Images grid: licensing migration completed (succeeded={Succeeded}); backfilled {Backfilled} capture(s).",
                    progress.Succeeded, backfilled);
            }
            else
            {
                // Without authentication the backfill is skipped and only the migration result is
                // logged.
                Logger?.LogInformation(
                    "Images grid: licensing migration completed (succeeded={Succeeded}) — skipping backfill (JWT pending).",
                    progress.Succeeded);
            }

            // Common path for both authenticated and pending-JWT cases: always re-attempt
            // the per-filter license lookup. When unauthenticated it will again no-op
            // (with clear warnings), but the persisted-state seed below has already
            // populated the in-memory maps for any rows whose IDs match a hub license.
            await LoadFilterLicenseLookupsAsync();
            // InvokeAsync is used because the notification may arrive off the renderer's
            // synchronization context.
            await InvokeAsync(StateHasChanged);
        }
        finally
        {
            _licensingMigrationBurstActive = false;
        }
    }

    /// <summary>
    /// Builds _filteredImages from _images. "All" (matched case-insensitively) expands to every
    /// known filter. Dates are inclusive at both ends, and the panel filter applies only in mosaic
    /// mode. For example, with options [Ha, OIII] and "All" selected, a capture whose Filter is
    /// blank or is not in the list is excluded.
    /// </summary>
    private void ApplyFilter()
    {
        // A specific filter becomes a one-item list, so the predicate below can use the same
        // Contains check for both cases.
        List<string> effectiveFilters = string.Equals(_selectedFilter, "All", StringComparison.OrdinalIgnoreCase)
            ? _filterOptions.Where(f => !string.Equals(f, "All", StringComparison.OrdinalIgnoreCase)).ToList()
            : [_selectedFilter];

        DateTime? dateFrom = _dateFrom;
        var dateTo = _dateTo;
        // Outside mosaic mode the panel number is null, so the panel test below passes for every
        // capture.
        int? panelNumber = IsMosaic ? _selectedPanelNumber : null;

        // Contains on a List of strings uses ordinal comparison, so a capture with Filter "ha" is
        // excluded when the option is "Ha". The date bounds compare CapturedAt directly against
        // the picked values.
        _filteredImages = _images.Where(img =>
            effectiveFilters.Contains(img.Filter) &&
            (!dateFrom.HasValue || img.CapturedAt >= dateFrom.Value) &&
            (!dateTo.HasValue || img.CapturedAt <= dateTo.Value) &&
            (!panelNumber.HasValue || img.PanelNumber == panelNumber.Value)).ToList();

        // If the primary capture is filtered out of view, the whole selection is dropped so that
        // actions cannot target hidden rows.
        if (SelectedImage != null && !_filteredImages.Contains(SelectedImage))
        {
            // Only the primary capture is checked; when SelectedImage is null the selection list
            // is left as it is even if some of its rows are no longer shown.
            SelectedImage = null;
            _selectedImages.Clear();
            NotifySelectionChanged();
        }
    }

    /// <summary>
    /// Re-filters synchronously and returns a completed task so it can be wired where an async
    /// handler is expected.
    /// </summary>
    private Task OnFilterChanged()
    {
        ApplyFilter();
        return Task.CompletedTask;
    }

    /// <summary>
    /// A null select value falls back to "All", which ApplyFilter expands to every known filter.
    /// </summary>
    private void OnFilterSelectChanged(ChangeEventArgs e)
    {
        _selectedFilter = e.Value?.ToString() ?? "All";
        ApplyFilter();
        _ = Task.CompletedTask;
    }

    private async Task ClearPersistedImagingGoalDateRange()
    {
        // Without a signed-in user Id there is nothing stored to clear, so the method returns
        // before touching the local key.
        var clientId = CurrentUserId;
        if (clientId == Guid.Empty)
            return;

        // The local goal date-range key is cleared before the stored one, so the next render no
        // longer shows the goal range.
        _selectedImagingGoalDateRangeKey = null;
        await UserConfigService.ClearImagingGoalDateRangeKeyAsync(clientId);
    }

    private Task OnGoalFilterChanged()
    {
        // Picking a goal drops any explicit date bounds, so ApplyFilter runs without a date
        // restriction.
        _dateFrom = null;
        _dateTo = null;
        ClearPersistedImagingGoalDateRange();
        // The goal key has the form "goal|<id>", which keeps goal-based ranges apart from the
        // explicit "dr|" date keys.
        _dateRangeKey = $"goal|{_selectedGoalId}";
        ApplyFilter();
        StateHasChanged();
        return Task.CompletedTask;
    }

    private Task OnDateRangeChanged()
    {
        // Any manual date change also drops the stored goal date range for the user.
        ClearPersistedImagingGoalDateRange();
        // Leaving goal preset for all targets: grade filter matches the goal; stay on legacy filter for image list
        if (_selectedDateRange is null && string.Equals(_selectedGoalId, AllTargetsGoalFilterValue, StringComparison.Ordinal))
            _selectedGoalId = string.Empty;

        // The key encodes both bounds in round-trip "O" format; a null bound contributes an empty
        // segment, giving for example "dr||".
        _dateRangeKey = $"dr|{_dateFrom:O}|{_dateTo:O}";
        // The filter is re-applied against _images already in memory; no reload happens on a date
        // change.
        ApplyFilter();
        StateHasChanged();
        return Task.CompletedTask;
    }

    private async Task HandlePageChanged(int page)
    {
        // Paging calls LoadImages instead of only re-filtering _images; the page number is stored
        // before that call.
        _currentPage = page;
        await LoadImages();
    }

    private async Task OnPageSizeChanged(int pageSize)
    {
        // A new page size is stored and the list reloaded, in the same way as a page change.
        _pageSize = pageSize;
        await LoadImages();
    }

    private Task ClearSelection()
    {
        // The grid call is skipped when _grid is null, for example on mobile where RenderGrid is
        // not used; the local selection is still cleared.
        _grid?.ClearRowSelectionAsync();
        _selectedImages.Clear();
        SelectedImage = null;
        // Calibration options and the calibration and metric statuses are reset, while
        // _manualActionStatus and _regradeStatus are left as they are.
        _showCalibrationOptions = false;
        _calibrationStatus = null;
        _metricRecalculationStatus = null;
        NotifySelectionChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Manual overrides are included in a regrade when the checkbox is ticked, whether or not
    /// manual actions are enabled.
    /// </summary>
    private bool GetIncludeRegradeManualOverrides()
        => _includeManualOverrides;

    /// <summary>
    /// Regrades and persists every capture of the open target with the chosen criteria set (null
    /// means the target or license default), then reloads so the new scores appear.
    /// </summary>
    private async Task RegradeCurrentTarget()
    {
        // Regrading needs both QueryParams and CanLoadFromTarget; otherwise a guidance message is
        // shown and no busy flag is set.
        if (QueryParams == null || !CanLoadFromTarget)
        {
            _regradeStatus = "Open a target first, or use the per-target regrade button on the Targets page.";
            StateHasChanged();
            return;
        }

        // _regrading disables the regrade buttons until the finally block clears it.
        _regrading = true;
        _regradeStatus = "Regrading…";
        StateHasChanged();

        try
        {
            // A null target name is sent as an empty string. The result is the number of captures
            // regraded and saved.
            var n = await ImageGradingGridClientUiService.RegradeAndPersistForTargetAsync(
                QueryParams.TargetName ?? string.Empty,
                _regradeCriteriaSetId,
                GetIncludeRegradeManualOverrides());
            _regradeStatus = $"Regraded {n} captured image(s) for this target.";
            // The list is reloaded only after a successful regrade; on failure the current rows
            // stay as they are and the error is shown in the status.
            await LoadImages();
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Regrade failed for target {Target}", QueryParams.TargetName);
            _regradeStatus = $"Regrade failed: {ex.Message}";
        }
        finally
        {
            _regrading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Regrades every active target of the client session selected for this target. Returning early
    /// on zero targets still passes through finally, which clears _regrading and renders.
    /// </summary>
    private async Task RegradeClientActiveTargets()
    {
        // The missing-client return below comes before _regrading is set, but the finally block
        // still clears the flag and renders again.
        try
        {
            var clientId = _clientLicenseIdForTarget;
            if (!clientId.HasValue)
            {
                _regradeStatus = "No client session selected.";
                StateHasChanged();
                return;
            }

            _regrading = true;
            _regradeStatus = "Loading active targets…";
            StateHasChanged();

            // This path uses LoadActiveTargetsForGradingAsync, while the non-archived path goes
            // through LoadTargetsForGradingAsync with activeOnly set to false.
            var loadedTargets = await LoadActiveTargetsForGradingAsync(clientId.Value);
            if (loadedTargets.Count == 0)
            {
                _regradeStatus = "No active targets found for this client.";
                return;
            }

            _regradeStatus = $"Regrading {loadedTargets.Count} active target(s)…";
            StateHasChanged();

            // The returned total is the number of captures regraded across the loaded targets, not
            // the number of targets.
            var total = await ImageGradingGridClientUiService.RegradeTargetsAsync(
                loadedTargets,
                _regradeCriteriaSetId,
                GetIncludeRegradeManualOverrides());
            // Unlike RegradeCurrentTarget, the image list is not reloaded after a client-wide
            // regrade.
            _regradeStatus = $"Regraded {total} captured image(s) across {loadedTargets.Count} active target(s).";
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Client regrade failed");
            _regradeStatus = $"Client regrade failed: {ex.Message}";
        }
        finally
        {
            _regrading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// The active-targets button calls RegradeClientActiveTargets instead, so
    /// RegradeClientTargetsAsync runs here with activeOnly false only.
    /// </summary>
    private Task RegradeClientNonArchivedTargets()
        => RegradeClientTargetsAsync(activeOnly: false);

    /// <summary>Same target set as <see cref="RegradeClientNonArchivedTargets"/> / Targets page loader (not-archived, includes non-profile).</summary>
    private async Task RunMobileRegradeClientNonArchivedTargets()
    {
        // The sheet flag is cleared before the regrade starts, so the first render inside the
        // regrade already hides the sheet.
        _showMobileRegradeOptions = false;
        await RegradeClientNonArchivedTargets();
    }

    private async Task RunMobileRegradeClientActiveTargets()
    {
        // Same pattern as the non-archived entry: close the sheet first, then run the
        // active-target regrade.
        _showMobileRegradeOptions = false;
        await RegradeClientActiveTargets();
    }

    private async Task RunMobileRegradeCurrentTarget()
    {
        // Closes the sheet and then runs the single-target regrade, which shows its own guidance
        // message when no target is open.
        _showMobileRegradeOptions = false;
        await RegradeCurrentTarget();
    }

    /// <summary>
    /// Shared body for the client-wide regrade. activeOnly=false loads the non-archived set, which
    /// the status messages name separately.
    /// </summary>
    private async Task RegradeClientTargetsAsync(bool activeOnly)
    {
        // Shares the layout of RegradeClientActiveTargets: the client Id check comes first, and
        // the finally block clears _regrading on every exit.
        try
        {
            var clientId = _clientLicenseIdForTarget;
            if (!clientId.HasValue)
            {
                _regradeStatus = "No client session selected.";
                StateHasChanged();
                return;
            }

            _regrading = true;
            _regradeStatus = "Loading targets…";
            StateHasChanged();

            // activeOnly decides which target set is loaded; the empty-set message and the final
            // message name that set.
            var loadedTargets = await LoadTargetsForGradingAsync(clientId.Value, activeOnly);
            if (loadedTargets.Count == 0)
            {
                _regradeStatus = activeOnly
                    ? "No active targets found for this client."
                    : "No non-archived targets found for this client.";
                return;
            }

            _regradeStatus = $"Regrading {loadedTargets.Count} target(s)…";
            StateHasChanged();

            var total = await ImageGradingGridClientUiService.RegradeTargetsAsync(
                loadedTargets,
                _regradeCriteriaSetId,
                GetIncludeRegradeManualOverrides());
            // Only the wording differs between the two branches; both report the captured-image
            // total and the target count.
            _regradeStatus = activeOnly
                ? $"Regraded {total} captured image(s) across {loadedTargets.Count} active target(s)."
                : $"Regraded {total} captured image(s) across {loadedTargets.Count} target(s).";
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Client regrade failed");
            _regradeStatus = $"Client regrade failed: {ex.Message}";
        }
        finally
        {
            _regrading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// The select sends the criteria set Id as text; the empty "Use target/license default" option
    /// parses to nothing.
    /// </summary>
    private void OnRegradeCriteriaChanged(ChangeEventArgs e)
    {
        var raw = e.Value?.ToString();
        // An empty or invalid value maps to null, meaning the target or license default set is
        // used.
        _regradeCriteriaSetId = Guid.TryParse(raw, out var g) ? g : null;
        StateHasChanged();
    }


    /// <summary>
    /// The accepted highlight is added only to non-alternate rows, so alternating-row striping is
    /// not overridden on the other rows.
    /// </summary>
    private void OnRowDataBound(RowDataBoundEventArgs<CapturedImageDto> args)
    {
        // A null row data value counts as not accepted. Rows that carry e-altrow are left without
        // the highlight class.
        if (args.Data?.IsAccepted == true &&
            args.Row.ClassList.Contains("e-row") &&
            !args.Row.ClassList.Contains("e-altrow"))
        {
            args.Row.ClassList.Add("accepted-capture-row");
        }
    }

    /// <summary>
    /// Decides whether a grid selection adds to the current selection or replaces it. Ctrl-click,
    /// selections made while others are already selected, and mobile checkbox taps keep the
    /// existing selection; a plain click replaces it and resets the action feedback.
    /// </summary>
    private async Task OnRowSelected(RowSelectEventArgs<CapturedImageDto> args)
    {
        // Ctrl-click keeps the existing selection and adds this row.
        bool isCtrlClick = args.IsCtrlPressed;
        // This is true for any non-Ctrl selection made while something is already selected. For
        // example, with A selected, a plain click on B adds B rather than replacing A.
        bool isCtrlSpaceSelection = !isCtrlClick && args.RowData != null && _selectedImages.Count > 0;
        // A click target outside a header cell counts as a checkbox tap; this matters only on
        // mobile, where the grid selects through its checkbox column.
        bool isMobileCheckboxSelection = args.Target != null && args.Target.ClosestMatch(".e-headercell") == null;
        bool keepSelection = isCtrlClick || isCtrlSpaceSelection || (_isMobilePlatform && isMobileCheckboxSelection);

        // On mobile, when the grid already reports more than one checked row, the click is always
        // additive so that the grid and _selectedImages stay in step.
        if (_isMobilePlatform && isMobileCheckboxSelection && GetCheckedSelectionRowCount() > 1)
        {
            keepSelection = true;
        }

        // A selection event without row data changes nothing.
        if (args.RowData != null)
        {
            if (keepSelection)
            {
                // Ids are checked before adding, so a row reported twice is not stored twice.
                if (!_selectedImages.Any(i => i.Id == args.RowData.Id))
                    _selectedImages.Add(args.RowData);
                UpdatePrimarySelectedImage();
            }
            else
            {
                // A plain click clears earlier action feedback, makes this row the primary capture
                // and the sole selection, and tells listeners.
                ResetManualActionFeedback();
                SelectedImage = args.RowData;
                _selectedImages.Clear();
                _selectedImages.Add(args.RowData);
                NotifySelectionChanged();
                // The mosaic event is started without being awaited, so the grid does not wait for
                // the mosaic integration.
                if (IsMosaic)
                    _ = NotifySelectedForMosaic();
            }
        }
        await Task.CompletedTask;
    }

    /// <summary>
    /// Reads the grid's own selected rows; returns 0 when the grid is not rendered or reports no
    /// list.
    /// </summary>
    private int GetCheckedSelectionRowCount()
        => _grid?.GetSelectedRecords()?.Count ?? 0;

    /// <summary>
    /// Deselecting the last row notifies listeners and clears the mosaic, but SelectedImage is left
    /// to UpdatePrimarySelectedImage, so the last metadata can stay visible.
    /// </summary>
    private async Task OnRowDeselected(RowDeselectEventArgs<CapturedImageDto> args)
    {
        if (args.RowData != null)
        {
            // Removal is by Id, so every entry for this capture is dropped, including duplicates.
            _selectedImages.RemoveAll(i => i.Id == args.RowData.Id);
            UpdatePrimarySelectedImage();

            // If no images remain selected, clear mosaic but keep former image metadata visible.
            if (_selectedImages.Count == 0)
            {
                // Listeners are told only when the selection becomes empty; removing one of
                // several rows only updates the primary capture.
                NotifySelectionChanged();
                if (IsMosaic)
                    _ = NotifySelectedForMosaic();
            }
        }
        await Task.CompletedTask;
    }


    /// <summary>
    /// Sends the selected file path to the mosaic integration. Nothing is sent when the capture has
    /// no SourcePath. Guid.Empty stands in for the session when the query lists no session ids.
    /// </summary>
    private async Task NotifySelectedForMosaic()
    {
        if (SelectedImage?.SourcePath != null)
        {
            // Get session and target info from QueryParams
            var sessionId = QueryParams?.ImagingSessionIds?.FirstOrDefault() ?? Guid.Empty;
            var targetName = QueryParams?.TargetName;

            // Fire local app event for mosaic integration
            await EventService.FireEventAsync("mosaic", "mosaic_image_selected", SelectedImage.SourcePath, new
            {
                FileName = SelectedImage.FileName,
                SessionId = sessionId,
                TargetName = targetName
            });
            Logger.LogDebug("Mosaic: image selected event fired for {FileName}, SessionId={SessionId}, Target={Target}",
                SelectedImage.FileName, sessionId, targetName);
        }
        await Task.CompletedTask;
    }

    #region Thumbnail Overlay Methods

    /// <summary>
    /// Opens the overlay and re-renders at once, so the change shows even when called outside a UI
    /// event.
    /// </summary>
    private void OpenOverlay()
    {
        _isOverlayOpen = true;
        StateHasChanged();
    }

    /// <summary>
    /// Closes without saving; ApplyChanges calls this after preferences are stored.
    /// </summary>
    private void CloseOverlay()
    {
        _isOverlayOpen = false;
        StateHasChanged();
    }

    /// <summary>
    /// Hides the confirmation, updates the local flag, and then writes the QuartzJob_GradeAsync
    /// setting with the new value.
    /// </summary>
    private async Task OnGradeAsyncChangedAsync(bool enabled)
    {
        _showGradeAsyncConfirm = false;
        GradeAsyncJobEnabled = enabled;
        await SettingsClient.SetValueAsync<bool?>(
            Blazor.Model.Settings.SettingName.QuartzJob_GradeAsync.ToString(),
            enabled);
        StateHasChanged();
    }

    /// <summary>
    /// Closes the overlay without saving, so the overlay width and cache figures stay as last
    /// stored.
    /// </summary>
    private void CloseWithoutSaving()
    {
        _isOverlayOpen = false;
        StateHasChanged();
    }

    /// <summary>
    /// Saving comes first; if it throws, CloseOverlay is not reached and the overlay stays open.
    /// </summary>
    private async Task ApplyChanges()
    {
        await PersistThumbnailPreferencesAsync();
        CloseOverlay();
    }

    /// <summary>
    /// The overlay width, the first reference dimension (150 if the array is empty) and the
    /// currently available cache space are saved together. Markup sizing is then reapplied so the
    /// open view matches what was saved.
    /// </summary>
    private async Task PersistThumbnailPreferencesAsync()
    {
        var cacheSize = await ImageWindowService.GetAvailableCacheSpaceAsync();
        Console.WriteLine("Trying to call savesettings");
        // Three keys are written in one call: the overlay width, the first reference dimension,
        // and the available cache space read just above.
        await SettingsClient.SaveSettingsAsync(new Dictionary<string, object?>
        {
            { "thumbnail_OverlayWidth", _overlayWidth },
            { "thumbnail_CachedReference", _referenceCached.Length > 0 ? _referenceCached[0] : 150 },
            { "thumbnail_CacheWidth", cacheSize },
        });
        ApplyThumbnailMarkupSizing();
    }

    /// <summary>
    /// The minimum local image count is the larger of the overlap and mosaic counts plus the grace
    /// headroom, and never less than the reserved minimum. For example, with overlap 4, mosaic 6,
    /// headroom 2 and reserved 5, the result is max(5, 6+2) = 8.
    /// </summary>
    private static int ComputeMinLocalVisibleImages()
    {
        var overlap = GetMinLocalOverlapVisibleImages();
        var mosaicVisible = GetMinLocalMosaicVisibleImages();
        var graceHeadroom = GetMinLocalGraceHeadroomImages();
        var derivedMin = System.Math.Max(overlap, mosaicVisible) + graceHeadroom;
        // The reserved minimum acts as a floor; when the derived value is smaller, the reserved
        // count is returned.
        return System.Math.Max(GetReservedLocalMinCount(), derivedMin);
    }

    /// <summary>
    /// Parses the thumbnail pixel size from the "thumbnail_CachedReference " key.
    /// Accepts "150", "150px", "150 by 100px", "450 by 300" – returns the width as double.
    /// </summary>
    private static bool TryParseCachedReference(string? value, out double result)
    {
        // Only the first space-separated token is used, with every character other than a digit or
        // '.' stripped. "150 by 100px" gives 150, and "150px" gives 150. Blank input returns false
        // with result 0.
        result = 0;
        if (string.IsNullOrWhiteSpace(value)) return false;
        // Split(' ')[0] takes the text up to the first space, and double.TryParse then uses the
        // current culture. For example, "1.2.3px" becomes "1.2.3", which does not parse, so the
        // method returns false.
        return double.TryParse(System.Text.RegularExpressions.Regex.Replace(value.Split(' ')[0], @"[^\d.]", ""), out result);
    }

    /// <summary>
    /// When cache limit is reached, show user-friendly warning.
    /// </summary>
    protected override Task OnCacheLimitReached()
    {
        // The flag is set each time the limit is reported, not only the first time.
        _hasWarnedAboutFullCache = true;

        // Three lines are shown, with the current usage formatted by FormatBytes, for example
        // "5.0GB".
        _errorMessage = [
            "Thumbnail cache is full.",
            $"Current usage: {FormatBytes(ImageWindowService.GetCurrentCacheSize())}",
            "Some thumbnails may not load until you close unused windows, delete persisted cache files, or increase the browser cache limit.",
        ];
        return Task.CompletedTask;
    }

    /// <summary>
    /// Divides by 1024 until the value is below 1024 or the unit reaches TB, with one decimal
    /// place. For example, 1536 gives "1.5KB" and 5368709120 gives "5.0GB".
    /// </summary>
    private static string FormatBytes(double bytes)
    {
        string[] sizes = ["B", "KB", "MB", "GB", "TB"];
        int order = 0;
        double value = bytes;
        // The loop stops at TB even for larger values. For example, 2251799813685248 bytes divides
        // four times to 2048 and is shown as "2048.0TB".
        while (value >= 1024 && order < sizes.Length - 1)
        {
            order++;
            value /= 1024;
        }
        return $"{value:F1}{sizes[order]}";
    }

    private static Task ShowCacheFullAlert()
    {
        return Task.CompletedTask;
    }

    #endregion

    #region Manual Authority Actions

    /// <summary>
    /// SelectedImage takes precedence; otherwise the first selected capture is used, or null when
    /// nothing is selected.
    /// </summary>
    private CapturedImageDto? GetPrimarySelectedImage()
    {
        if (SelectedImage != null)
            return SelectedImage;

        return _selectedImages.FirstOrDefault();
    }

    /// <summary>
    /// Applies accept or reject, plus a grade band when editing grades is allowed, to each distinct
    /// non-empty selected Id. Each call is awaited in turn, so an exception part-way leaves the
    /// earlier captures already saved on the server.
    /// </summary>
    private async Task ApplyManualOverrideAsync(bool accepted)
    {
        // The primary capture is used for the single-capture status message and the error log.
        var target = GetPrimarySelectedImage();
        // Both checks apply: a primary capture can be set while the selection list is empty, and
        // that case still reports nothing selected.
        if (target is null || _selectedImages.Count == 0)
        {
            _manualActionStatus = "No captures are selected.";
            return;
        }

        // Editing permission is checked once for the whole selection, before any request is sent.
        if (!CanEditSelectedCapture)
        {
            _manualActionStatus = "This capture source does not allow manual editing.";
            return;
        }

        // _savingManual locks the accept, reject and delete buttons while the requests run.
        _savingManual = true;
        _manualActionStatus = null;
        StateHasChanged();

        try
        {
            // When grades cannot be edited, a null band is sent, so only the accept or reject
            // decision is applied.
            var normalizedBand = CanEditGrade ? _manualGradeBand : null;
            var previousSnapshots = _selectedImages
                .Where(img => img.Id != Guid.Empty)
                .GroupBy(img => img.Id)
                .Select(g => g.First())
                .Select(img => new
                {
                    Id = img.Id,
                    WasAccepted = img.IsAccepted,
                    AssignedGoalId = img.ImagingGoalId
                })
                .ToList();

            var updatedList = new List<CapturedImageDto>();
            var updatedIds = new HashSet<Guid>();

            // Empty Ids are skipped, and updatedIds skips a second entry for the same capture.
            // Requests are awaited one after another.
            foreach (var img in _selectedImages.Where(i => i.Id != Guid.Empty))
            {
                if (updatedIds.Contains(img.Id))
                    continue;

                var res = await CapturedImagesClient.ApplyManualImageGradeOverrideAsync(img.Id, accepted, normalizedBand);
                updatedList.Add(res);
                updatedIds.Add(img.Id);
            }

            // Results that come back with an empty Id are left out of the updates below.
            var updatedDtos = updatedList.Where(i => i.Id != Guid.Empty).ToList();
            foreach (var updated in updatedDtos)
            {
                // Each updated capture replaces its row in _images, so ApplyFilter below rebuilds
                // _filteredImages from the new data; captures not found in _images are not added.
                var idx = _images.FindIndex(i => i.Id == updated.Id);
                if (idx >= 0)
                    _images[idx] = updated;
            }

            // A single result becomes the sole selection. When every selected capture came back,
            // the selection is swapped for the updated objects. In any other case the old
            // selection objects are kept.
            if (updatedDtos.Count == 1)
            {
                // With exactly one result, that capture becomes the primary and the only
                // selection, even if more were selected.
                SelectedImage = updatedDtos[0];
                _selectedImages = [updatedDtos[0]];
            }
            else if (updatedDtos.Count == _selectedImages.Count)
            {
                // The counts are compared with the original list length, duplicates included. For
                // example, a selection of A, A and B sends two requests and gets two results, so
                // neither branch runs and the old selection objects stay.
                _selectedImages = [.. updatedDtos];
                if (SelectedImage is not null)
                    SelectedImage = updatedDtos.FirstOrDefault(t => t.Id == SelectedImage.Id) ?? SelectedImage;
            }

            // Re-filtering here can drop the selection when the updated primary capture no longer
            // matches the filters.
            ApplyFilter();

            foreach (var updated in updatedDtos)
                OnManualOverrideSaved?.Invoke(updated);

            // Accepting can change goal progress, so the goal options, summary and goal listeners
            // are refreshed only when at least one updated capture is accepted.
            if (updatedDtos.Any(img => img.IsAccepted))
            {
                await LoadImagingGoalOptionsAsync();
                await GetSubjectImagesSummary();
                await NotifyImagingGoalsMayHaveChangedAsync();
            }

            // One or zero results name a single file, falling back to the primary capture's name;
            // more results report a count.
            _manualActionStatus = updatedDtos.Count <= 1
                ? $"Manual override saved for {updatedDtos.FirstOrDefault()?.FileName ?? target.FileName}."
                : $"Manual override saved for {updatedDtos.Count} selected captures.";
            NotifySelectionChanged();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to save manual override for {CaptureId}", target.Id);
            _manualActionStatus = $"Manual update failed: {ex.Message}";
        }
        finally
        {
            _savingManual = false;
            StateHasChanged();
        }
    }

    private void OnManualGradeBandChanged(ChangeEventArgs e)
        => _manualGradeBand = e.Value?.ToString();


    /// <summary>
    /// Unlike GetIncludeRegradeManualOverrides, this also requires EnableManualActions before the
    /// checkbox counts.
    /// </summary>
    private bool GetRegradeIncludeManual()
        => EnableManualActions && _includeManualOverrides;

    /// <summary>
    /// Only distinct non-empty Ids from the assignable selection are sent. A missing goal or an
    /// empty set returns without any status message.
    /// </summary>
    private async Task AssignSelectedToGoal()
    {
        var goalId = _assignToGoalId;
        // Empty Ids are dropped and duplicates removed, so each capture is sent once.
        var assignableIds = GetAssignableSelectedImages()
            .Where(img => img.Id != Guid.Empty)
            .Select(img => img.Id)
            .Distinct()
            .ToList();

        // A missing goal or nothing assignable returns before _savingManual is set, so no status
        // message appears.
        if (string.IsNullOrEmpty(goalId) || assignableIds.Count == 0)
            return;

        _savingManual = true;
        _manualActionStatus = null;
        StateHasChanged();

        try
        {
            // The count shown is what the server returns, which can differ from the number of Ids
            // sent.
            var count = await CapturedImagesClient.AssignImagesToGoalAsync(goalId, [.. assignableIds]);
            _manualActionStatus = $"Assigned {count} image(s) to goal.";
            // After assignment the selection is cleared and the list, goal options, summary and
            // goal listeners are refreshed in that order.
            _selectedImages.Clear();
            // The goal choice is cleared, so the Assign button is disabled again until a new goal
            // is chosen.
            _assignToGoalId = null;
            await LoadImages();
            await LoadImagingGoalOptionsAsync();
            await GetSubjectImagesSummary();
            await NotifyImagingGoalsMayHaveChangedAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to assign images to goal {GoalId}", goalId);
            _manualActionStatus = $"Assignment failed: {ex.Message}";
        }
        finally
        {
            _savingManual = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// The raw select value is stored as the goal Id; the placeholder option gives an empty value,
    /// which keeps Assign disabled.
    /// </summary>
    private void OnAssignToGoalChanged(ChangeEventArgs e)
        => _assignToGoalId = e.Value?.ToString();

    /// <summary>
    /// Loads the criteria sets for the regrade selector. Nothing loads until the grading client
    /// exists and settings keys are available, which is why OnParametersSetAsync retries while the
    /// list is empty.
    /// </summary>
    private async Task LoadCriteriaSetsAsync()
    {
        // Without the grading client or any settings keys, the current criteria list is left
        // untouched.
        if (_gradingSettingsClient is null || _settingsKeys?.Any() != true)
            return;
        // Sets are loaded through the resolved grading settings for the available keys and replace
        // the current list.
        var resolved = await ImageGradingClientSettings.LoadResolvedAsync(_gradingSettingsClient, _settingsKeys);
        _criteriaSets = resolved.Sets;
        // A stored choice that names a set marked for initial capture grading and not excluded
        // from assessments is reset to null, which selects the "Use target/license default"
        // option; an Id not found in the list is kept.
        if (_regradeCriteriaSetId != null)
        {
            var valid = _criteriaSets.FirstOrDefault(s => s.Id == _regradeCriteriaSetId);
            if (valid is not null && valid.UseForInitialCaptureGrading && !valid.ExcludeFromAssessments)
                _regradeCriteriaSetId = null;
        }
    }

    #endregion

    #region Layout

    /// <summary>
    /// Rendering is hand-written against RenderTreeBuilder. Sequence numbers must stay unique and
    /// stable within each method so the diff can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers used by this method and its helpers form one shared,
        // non-overlapping range: the stats bar uses 2 to 32, the toolbars and sheets 33 to 284,
        // selection actions 285 to 420, this method 421 to 424, mobile cards 425 to 500, the grid
        // 501 to 658, and the styles 659 to 660.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "captured-grid-shell h-full flex flex-col");

        // The stats bar is drawn only when at least one capture passes the filters.
        if (_filteredImages.Any())
            RenderStatsBar(builder);

        if (_isMobilePlatform)
            RenderMobileToolbar(builder);
        else
            RenderDesktopToolbar(builder);

        // The action panel needs both a selection and at least one action group enabled.
        if (_selectedImages.Any() && (ShowAssignActions || EnableManualActions))
            RenderSelectionActions(builder);

        // Loading takes precedence over the empty message, and the empty message over the cards or
        // grid.
        builder.OpenElement(421, "div");
        builder.AddAttribute(422, "class", "flex-1 overflow-hidden");
        if (_loading)
        {
            builder.AddMarkupContent(423, "<div class=\"flex items-center justify-center h-full\"><div class=\"text-center\"><div class=\"spinner spinner-lg mx-auto mb-2\"></div>\r\n                    <p class=\"text-sm text-gray-600 dark:text-gray-400\">Loading images...</p></div></div>");
        }
        else if (!_filteredImages.Any())
        {
            builder.AddMarkupContent(424, "<div class=\"flex items-center justify-center h-full\"><div class=\"text-center text-gray-500 dark:text-gray-400\"><i class=\"e-icons e-image text-4xl mb-2\"></i>\r\n                    <p>No captured images found</p></div></div>");
        }
        else if (_isMobilePlatform)
        {
            RenderMobileCards(builder);
        }
        else
        {
            RenderGrid(builder);
        }
        builder.CloseElement();

        builder.CloseElement();
        // The style block is added after the shell closes, so it sits beside the shell rather than
        // inside it.
        builder.AddMarkupContent(659, "\r\n\r\n");
        builder.AddMarkupContent(660, CapturedGridStyles);
    }

    /// <summary>
    /// Wraps a synchronous handler as a mouse EventCallback with this component as the receiver.
    /// </summary>
    private EventCallback<MouseEventArgs> ClickCallback(Action handler)
        => EventCallback.Factory.Create<MouseEventArgs>(this, handler);

    /// <summary>
    /// Async overload of the click wrapper; the returned task is awaited by the event system.
    /// </summary>
    private EventCallback<MouseEventArgs> ClickCallback(Func<Task> handler)
        => EventCallback.Factory.Create<MouseEventArgs>(this, handler);

    /// <summary>
    /// Change wrapper used by the native select elements, which pass the new value in
    /// ChangeEventArgs.
    /// </summary>
    private EventCallback<ChangeEventArgs> ChangeCallback(Action<ChangeEventArgs> handler)
        => EventCallback.Factory.Create<ChangeEventArgs>(this, handler);

    /// <summary>
    /// A checkbox uses five consecutive sequence numbers starting at sequence, so callers space
    /// their following numbers by at least five.
    /// </summary>
    private void RenderCheckBox(RenderTreeBuilder builder, int sequence, string label, bool value, Action<bool> setValue, Expression<Func<bool>> valueExpression)
    {
        builder.OpenComponent<Syncfusion.Blazor.Buttons.SfCheckBox<bool>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Label", label);
        builder.AddComponentParameter(sequence + 2, "Checked", value);
        builder.AddComponentParameter(sequence + 3, "CheckedChanged", EventCallback.Factory.Create<bool>(this, setValue));
        // The expression identifies the bound field to the checkbox, next to the value and change
        // callback passed above.
        builder.AddComponentParameter(sequence + 4, "CheckedExpression", valueExpression);
        builder.CloseComponent();
    }

    private void RenderStatsBar(RenderTreeBuilder builder)
    {
        // Integration time counts accepted captures only, while the image count covers all
        // filtered captures.
        var acceptedExposureSeconds = _filteredImages.Where(i => i.IsAccepted).Sum(i => i.ExposureTimeSeconds);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "captured-grid-surface captured-grid-surface--stats mb-3 p-3");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "flex justify-around text-xs");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "text-center");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "font-semibold text-slate-900 dark:text-white");
        // The image count covers every filtered capture, accepted or not.
        builder.AddContent(10, _filteredImages.Count);
        builder.CloseElement();
        builder.AddMarkupContent(11, "<div class=\"text-slate-500 dark:text-slate-400\">Images</div>");
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n                ");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "text-center");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "font-semibold text-slate-900 dark:text-white");
        builder.AddContent(17, FormatIntegrationTime(acceptedExposureSeconds));
        builder.CloseElement();
        builder.AddMarkupContent(18, "<div class=\"text-slate-500 dark:text-slate-400\">Integration</div>");
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n                ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "text-center");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "font-semibold text-green-600");
        // Accepted and rejected counts add up to the image count. For example, 10 filtered
        // captures with 7 accepted show Accepted 7 and Rejected 3, and Integration sums only the 7
        // accepted exposures.
        builder.AddContent(24, _filteredImages.Count(i => i.IsAccepted));
        builder.CloseElement();
        builder.AddMarkupContent(25, "<div class=\"text-slate-500 dark:text-slate-400\">Accepted</div>");
        builder.CloseElement();
        builder.AddMarkupContent(26, "\r\n                ");

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "text-center");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "font-semibold text-red-600");
        builder.AddContent(31, _filteredImages.Count(i => !i.IsAccepted));
        builder.CloseElement();
        builder.AddMarkupContent(32, "<div class=\"text-slate-500 dark:text-slate-400\">Rejected</div>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderMobileToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "captured-grid-surface mb-3 flex items-center justify-between gap-2 p-2.5");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "flex items-center gap-2");
        builder.OpenComponent<SfButton>(37);
        builder.AddComponentParameter(38, "IconCss", "e-icons e-filter");
        builder.AddComponentParameter(39, "CssClass", "am-action-btn");
        builder.AddComponentParameter(40, "Content", "Filter");
        builder.AddComponentParameter(41, "OnClick", ClickCallback(OpenMobileFilters));
        builder.CloseComponent();
        builder.AddMarkupContent(42, "\n                ");
        builder.OpenComponent<SfButton>(43);
        builder.AddComponentParameter(44, "IconCss", "e-icons e-refresh");
        builder.AddComponentParameter(45, "CssClass", "am-action-btn am-action-btn--icon");
        // Refresh is disabled when no target can be loaded, so LoadImages is not triggered from
        // the toolbar in that state.
        builder.AddComponentParameter(46, "Disabled", !CanLoadFromTarget);
        builder.AddComponentParameter(47, "OnClick", ClickCallback(LoadImages));
        builder.CloseComponent();
        builder.CloseElement();
        // The Actions button appears only when regrade actions are shown.
        if (ShowRegradeActions)
        {
            builder.OpenComponent<SfButton>(48);
            builder.AddComponentParameter(49, "IconCss", "e-icons e-menu");
            builder.AddComponentParameter(50, "CssClass", "am-action-btn");
            builder.AddComponentParameter(51, "Content", "Actions");
            builder.AddComponentParameter(52, "OnClick", ClickCallback(OpenMobileActions));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // One shared backdrop covers both mobile sheets; clicking it closes whichever is open.
        if (_showMobileFilters || _showMobileRegradeOptions)
        {
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "captured-images-mobile-sheet-backdrop");
            builder.AddAttribute(55, "onclick", ClickCallback(CloseMobileSheets));
            builder.CloseElement();
        }

        if (_showMobileFilters)
            RenderMobileFilterSheet(builder);

        // The actions sheet also needs ShowRegradeActions, so an open flag alone does not render
        // it.
        if (ShowRegradeActions && _showMobileRegradeOptions)
            RenderMobileActionsSheet(builder);
    }

    private void RenderMobileFilterSheet(RenderTreeBuilder builder)
    {
        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "captured-images-mobile-sheet");
        // Stopping click propagation keeps taps inside the sheet from reaching the backdrop and
        // closing it.
        builder.AddEventStopPropagationAttribute(58, "onclick", true);

        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "captured-images-mobile-sheet-header");
        builder.AddMarkupContent(61, "<div><div class=\"text-sm font-semibold text-gray-900 dark:text-white\">Filters</div>\r\n                        <div class=\"text-xs text-gray-500 dark:text-gray-400\">Refine the captured images list</div></div>\r\n                    ");
        builder.OpenElement(62, "button");
        builder.AddAttribute(63, "type", "button");
        builder.AddAttribute(64, "class", "captured-images-mobile-sheet-close");
        builder.AddAttribute(65, "onclick", ClickCallback(CloseMobileSheets));
        builder.AddMarkupContent(66, "✕");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(67, "\r\n                ");

        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "flex flex-col gap-3");

        builder.OpenElement(70, "div");
        builder.AddMarkupContent(71, "<label class=\"mb-1 block text-xs text-gray-500 dark:text-gray-400\">Filter</label>\r\n                        ");
        builder.OpenElement(72, "select");
        builder.AddAttribute(73, "class", "am-native-select am-native-select--compact");
        // The select value mirrors _selectedFilter, so the shown option follows filter changes
        // made elsewhere.
        builder.AddAttribute(74, "value", _selectedFilter);
        builder.AddAttribute(75, "onchange", ChangeCallback(OnFilterSelectChanged));
        foreach (var filter in _filterOptions)
        {
            builder.OpenElement(76, "option");
            builder.AddAttribute(77, "value", filter);
            // The "All" entry is labelled "All Filters"; a null entry is shown as an empty label.
            builder.AddContent(78, (filter == "All" ? "All Filters" : filter) ?? "");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // The panel picker appears only in mosaic mode and only when panel options exist.
        if (IsMosaic && _panelOptions.Any())
        {
            builder.OpenElement(79, "div");
            builder.AddMarkupContent(80, "<label class=\"mb-1 block text-xs text-gray-500 dark:text-gray-400\">Panel</label>\r\n                            ");
            builder.OpenElement(81, "select");
            builder.AddAttribute(82, "class", "am-native-select am-native-select--compact");
            builder.AddAttribute(83, "value", _selectedPanelNumber?.ToString() ?? string.Empty);
            builder.AddAttribute(84, "onchange", ChangeCallback(OnPanelSelectChanged));
            builder.OpenElement(85, "option");
            // The "All Panels" option has an empty value.
            builder.AddAttribute(86, "value");
            builder.AddContent(87, "All Panels");
            builder.CloseElement();
            foreach (var panel in _panelOptions)
            {
                builder.OpenElement(88, "option");
                builder.AddAttribute(89, "value", panel.Number);
                builder.AddContent(90, panel.DisplayName);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(91, "div");
        builder.AddMarkupContent(92, "<label class=\"mb-1 block text-xs text-gray-500 dark:text-gray-400\">Imaging Goal</label>\r\n                        ");
        builder.OpenElement(93, "select");
        builder.AddAttribute(94, "class", "am-native-select am-native-select--compact");
        // Goal option values are goal Ids, matched against _selectedGoalId.
        builder.AddAttribute(95, "value", _selectedGoalId);
        builder.AddAttribute(96, "onchange", ChangeCallback(OnGoalSelectChanged));
        foreach (var goal in _goalOptions)
        {
            builder.OpenElement(97, "option");
            builder.AddAttribute(98, "value", goal.Id);
            builder.AddContent(99, goal.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(100, "\r\n                    ");

        builder.OpenElement(101, "div");
        builder.AddMarkupContent(102, "<label class=\"mb-1 block text-xs text-gray-500 dark:text-gray-400\">Date Range</label>\r\n                        ");
        builder.OpenComponent<Syncfusion.Blazor.Calendars.SfDateRangePicker<DateTime?>>(103);
        builder.AddComponentParameter(104, "StartDate", _dateFrom);
        builder.AddComponentParameter(105, "EndDate", _dateTo);
        // Each bound stores its value and then re-runs OnDateRangeChanged, which rebuilds the date
        // key and re-filters.
        builder.AddComponentParameter(106, "StartDateChanged", EventCallback.Factory.Create<DateTime?>(this, value =>
        {
            _dateFrom = value;
            OnDateRangeChanged();
        }));
        builder.AddComponentParameter(107, "EndDateChanged", EventCallback.Factory.Create<DateTime?>(this, value =>
        {
            _dateTo = value;
            OnDateRangeChanged();
        }));
        builder.AddComponentParameter(108, "Placeholder", "All Dates");
        builder.AddComponentParameter(109, "CssClass", "am-select-control am-select-control--compact captured-grid-select");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(110, "\r\n                ");

        builder.OpenElement(111, "div");
        builder.AddAttribute(112, "class", "captured-images-mobile-sheet-footer");
        builder.OpenComponent<SfButton>(113);
        builder.AddComponentParameter(114, "CssClass", "am-action-btn");
        builder.AddComponentParameter(115, "Content", "Reset");
        // Reset runs ResetMobileFilters and leaves the sheet open.
        builder.AddComponentParameter(116, "OnClick", ClickCallback(ResetMobileFilters));
        builder.CloseComponent();
        builder.AddMarkupContent(117, "\r\n                    ");
        builder.OpenComponent<SfButton>(118);
        builder.AddComponentParameter(119, "CssClass", "am-action-btn am-action-btn--primary");
        builder.AddComponentParameter(120, "Content", "Done");
        // Done only closes the sheets; filter changes were already applied as each control
        // changed.
        builder.AddComponentParameter(121, "OnClick", ClickCallback(CloseMobileSheets));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderMobileActionsSheet(RenderTreeBuilder builder)
    {
        builder.OpenElement(122, "div");
        builder.AddAttribute(123, "class", "captured-images-mobile-sheet");
        // Same propagation stop as the filter sheet, so taps inside do not reach the backdrop.
        builder.AddEventStopPropagationAttribute(124, "onclick", true);

        builder.OpenElement(125, "div");
        builder.AddAttribute(126, "class", "captured-images-mobile-sheet-header");
        builder.AddMarkupContent(127, "<div><div class=\"text-sm font-semibold text-gray-900 dark:text-white\">Actions</div>\r\n                        <div class=\"text-xs text-gray-500 dark:text-gray-400\">Regrade and batch actions</div></div>\r\n                    ");
        builder.OpenElement(128, "button");
        builder.AddAttribute(129, "type", "button");
        builder.AddAttribute(130, "class", "captured-images-mobile-sheet-close");
        builder.AddAttribute(131, "onclick", ClickCallback(CloseMobileSheets));
        builder.AddMarkupContent(132, "✕");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(133, "\r\n                ");

        builder.OpenElement(134, "div");
        builder.AddAttribute(135, "class", "flex flex-col gap-3");

        builder.OpenElement(136, "div");
        builder.AddMarkupContent(137, "<label class=\"mb-1 block text-xs text-gray-500 dark:text-gray-400\">Regrade Criteria Set</label>\r\n                        ");
        builder.OpenElement(138, "select");
        builder.AddAttribute(139, "class", "am-native-select am-native-select--compact");
        // A null criteria set Id renders as an empty value, matching the default option below.
        builder.AddAttribute(140, "value", _regradeCriteriaSetId?.ToString() ?? string.Empty);
        builder.AddAttribute(141, "onchange", ChangeCallback(OnRegradeCriteriaChanged));
        builder.OpenElement(142, "option");
        builder.AddAttribute(143, "value");
        builder.AddContent(144, "Use target/license default");
        builder.CloseElement();
        foreach (var criteriaSet in _criteriaSets)
        {
            builder.OpenElement(145, "option");
            builder.AddAttribute(146, "value", criteriaSet.Id);
            builder.AddContent(147, criteriaSet.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(148, "\r\n                    ");

        builder.OpenElement(149, "div");
        builder.OpenElement(150, "div");
        builder.AddAttribute(151, "class", "captured-grid-checkbox-field");
        // The checkbox takes sequences 152 to 156, which is why the next element starts at 157.
        RenderCheckBox(builder, 152, "Regrade manually overridden captures too", _includeManualOverrides,
            value => _includeManualOverrides = value, () => _includeManualOverrides);
        builder.CloseElement();
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(_regradeStatus))
        {
            builder.OpenElement(157, "div");
            builder.AddAttribute(158, "class", "rounded-xl border border-slate-200 bg-slate-50 px-3 py-2 text-xs text-slate-600 dark:border-slate-700 dark:bg-slate-800/80 dark:text-slate-300");
            builder.AddContent(159, _regradeStatus);
            builder.CloseElement();
        }

        builder.OpenElement(160, "div");
        builder.AddAttribute(161, "class", "flex flex-col gap-2");
        builder.OpenComponent<SfButton>(162);
        builder.AddComponentParameter(163, "CssClass", "am-action-btn am-action-btn--primary");
        // On mobile this button is disabled only by _regrading; RegradeCurrentTarget then shows
        // its own message when no target is open. The desktop button also checks
        // CanLoadFromTarget.
        builder.AddComponentParameter(164, "Disabled", _regrading);
        builder.AddComponentParameter(165, "Content", "Regrade All Captures");
        builder.AddComponentParameter(166, "OnClick", ClickCallback(RunMobileRegradeCurrentTarget));
        builder.CloseComponent();
        if (ShowClientActiveRegradeButton)
        {
            builder.OpenComponent<SfButton>(167);
            builder.AddComponentParameter(168, "CssClass", "am-action-btn");
            // Both client-wide buttons also need a client license Id for this target.
            builder.AddComponentParameter(169, "Disabled", _regrading || !_clientLicenseIdForTarget.HasValue);
            builder.AddComponentParameter(170, "Content", "Regrade active targets (client)");
            builder.AddComponentParameter(171, "OnClick", ClickCallback(RunMobileRegradeClientActiveTargets));
            builder.CloseComponent();
            builder.AddMarkupContent(172, "\r\n                            ");
            builder.OpenComponent<SfButton>(173);
            builder.AddComponentParameter(174, "CssClass", "am-action-btn");
            builder.AddComponentParameter(175, "Disabled", _regrading || !_clientLicenseIdForTarget.HasValue);
            builder.AddComponentParameter(176, "Content", "Regrade non-archived targets (client)");
            builder.AddComponentParameter(177, "OnClick", ClickCallback(RunMobileRegradeClientNonArchivedTargets));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(178, "\r\n                ");

        builder.OpenElement(179, "div");
        builder.AddAttribute(180, "class", "captured-images-mobile-sheet-footer");
        builder.OpenComponent<SfButton>(181);
        builder.AddComponentParameter(182, "CssClass", "am-action-btn");
        builder.AddComponentParameter(183, "Content", "Close");
        builder.AddComponentParameter(184, "OnClick", ClickCallback(CloseMobileSheets));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderDesktopToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(185, "div");
        builder.AddAttribute(186, "class", "captured-grid-surface mb-3 flex gap-2 items-end p-2.5");

        builder.OpenElement(187, "div");
        builder.AddAttribute(188, "class", "flex-1");
        builder.AddMarkupContent(189, "<label class=\"mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Filter</label>\r\n                ");
        // Desktop filter select, wired to the same handler as the mobile sheet.
        builder.OpenElement(190, "select");
        builder.AddAttribute(191, "class", "am-native-select am-native-select--compact");
        builder.AddAttribute(192, "value", _selectedFilter);
        builder.AddAttribute(193, "onchange", ChangeCallback(OnFilterSelectChanged));
        foreach (var filter in _filterOptions)
        {
            builder.OpenElement(194, "option");
            builder.AddAttribute(195, "value", filter);
            builder.AddContent(196, (filter == "All" ? "All Filters" : filter) ?? "");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // As on mobile, the panel picker needs mosaic mode and at least one panel option.
        if (IsMosaic && _panelOptions.Any())
        {
            builder.OpenElement(197, "div");
            builder.AddAttribute(198, "class", "flex-1");
            builder.AddMarkupContent(199, "<label class=\"mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Panel</label>\r\n                    ");
            builder.OpenElement(200, "select");
            builder.AddAttribute(201, "class", "am-native-select am-native-select--compact");
            builder.AddAttribute(202, "value", _selectedPanelNumber?.ToString() ?? string.Empty);
            builder.AddAttribute(203, "onchange", ChangeCallback(OnPanelSelectChanged));
            builder.OpenElement(204, "option");
            builder.AddAttribute(205, "value");
            builder.AddContent(206, "All Panels");
            builder.CloseElement();
            foreach (var panel in _panelOptions)
            {
                builder.OpenElement(207, "option");
                builder.AddAttribute(208, "value", panel.Number);
                builder.AddContent(209, panel.DisplayName);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(210, "div");
        builder.AddAttribute(211, "class", "flex-1");
        builder.AddMarkupContent(212, "<label class=\"mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Imaging Goal</label>\r\n                ");
        builder.OpenElement(213, "select");
        builder.AddAttribute(214, "class", "am-native-select am-native-select--compact");
        builder.AddAttribute(215, "value", _selectedGoalId);
        builder.AddAttribute(216, "onchange", ChangeCallback(OnGoalSelectChanged));
        foreach (var goal in _goalOptions)
        {
            builder.OpenElement(217, "option");
            builder.AddAttribute(218, "value", goal.Id);
            builder.AddContent(219, goal.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(220, "\r\n            ");

        builder.OpenElement(221, "div");
        builder.AddAttribute(222, "class", "flex-1");
        builder.AddMarkupContent(223, "<label class=\"mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Date Range</label>\r\n                ");
        builder.OpenComponent<Syncfusion.Blazor.Calendars.SfDateRangePicker<DateTime?>>(224);
        builder.AddComponentParameter(225, "StartDate", _dateFrom);
        builder.AddComponentParameter(226, "EndDate", _dateTo);
        // The desktop picker uses the same bound handlers as the mobile sheet.
        builder.AddComponentParameter(227, "StartDateChanged", EventCallback.Factory.Create<DateTime?>(this, value =>
        {
            _dateFrom = value;
            OnDateRangeChanged();
        }));
        builder.AddComponentParameter(228, "EndDateChanged", EventCallback.Factory.Create<DateTime?>(this, value =>
        {
            _dateTo = value;
            OnDateRangeChanged();
        }));
        builder.AddComponentParameter(229, "Placeholder", "All Dates");
        builder.AddComponentParameter(230, "CssClass", "am-select-control am-select-control--compact captured-grid-select");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(231, "\r\n            ");

        builder.OpenElement(232, "div");
        builder.OpenComponent<SfButton>(233);
        builder.AddComponentParameter(234, "IconCss", "e-icons e-refresh");
        builder.AddComponentParameter(235, "CssClass", "am-action-btn am-action-btn--icon");
        builder.AddComponentParameter(236, "Disabled", !CanLoadFromTarget);
        // Refresh is disabled when no target can be loaded.
        builder.AddComponentParameter(237, "OnClick", ClickCallback(LoadImages));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // The first toolbar surface is already closed here, so returning leaves the tree balanced
        // and skips the regrade row.
        if (!ShowRegradeActions)
            return;

        builder.OpenElement(238, "div");
        builder.AddAttribute(239, "class", "captured-grid-surface mb-3 flex flex-wrap gap-2 items-end p-2.5");

        builder.OpenElement(240, "div");
        builder.AddAttribute(241, "class", "min-w-[220px]");
        builder.AddMarkupContent(242, "<label class=\"mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Regrade Criteria Set</label>\n                    ");
        builder.OpenElement(243, "select");
        builder.AddAttribute(244, "class", "am-native-select am-native-select--compact");
        builder.AddAttribute(245, "value", _regradeCriteriaSetId?.ToString() ?? string.Empty);
        builder.AddAttribute(246, "onchange", ChangeCallback(OnRegradeCriteriaChanged));
        builder.OpenElement(247, "option");
        builder.AddAttribute(248, "value");
        builder.AddContent(249, "Use target/license default");
        builder.CloseElement();
        foreach (var criteriaSet in _criteriaSets)
        {
            builder.OpenElement(250, "option");
            builder.AddAttribute(251, "value", criteriaSet.Id);
            builder.AddContent(252, criteriaSet.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(253, "\n                ");

        builder.OpenElement(254, "div");
        builder.OpenElement(255, "div");
        builder.AddAttribute(256, "class", "captured-grid-checkbox-field");
        // The checkbox takes sequences 257 to 261, so the next markup uses 262.
        RenderCheckBox(builder, 257, "Regrade manually overridden captures too", _includeManualOverrides,
            value => _includeManualOverrides = value, () => _includeManualOverrides);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(262, "\n                ");

        builder.OpenElement(263, "div");
        builder.OpenComponent<SfButton>(264);
        builder.AddComponentParameter(265, "CssClass", "am-action-btn am-action-btn--primary");
        // On desktop the single-target regrade is disabled while a regrade runs or when no target
        // can be loaded.
        builder.AddComponentParameter(266, "Disabled", _regrading || !CanLoadFromTarget);
        builder.AddComponentParameter(267, "OnClick", ClickCallback(RegradeCurrentTarget));
        builder.AddComponentParameter(268, "Content", "Regrade All Captures");
        builder.CloseComponent();
        builder.CloseElement();

        if (ShowClientActiveRegradeButton)
        {
            builder.OpenElement(269, "div");
            builder.OpenComponent<SfButton>(270);
            builder.AddComponentParameter(271, "CssClass", "am-action-btn");
            builder.AddComponentParameter(272, "Disabled", _regrading || !_clientLicenseIdForTarget.HasValue);
            builder.AddComponentParameter(273, "OnClick", ClickCallback(RegradeClientActiveTargets));
            builder.AddComponentParameter(274, "Content", "Regrade active targets (client)");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(275, "\n                    ");
            builder.OpenElement(276, "div");
            builder.OpenComponent<SfButton>(277);
            builder.AddComponentParameter(278, "CssClass", "am-action-btn");
            builder.AddComponentParameter(279, "Disabled", _regrading || !_clientLicenseIdForTarget.HasValue);
            builder.AddComponentParameter(280, "OnClick", ClickCallback(RegradeClientNonArchivedTargets));
            builder.AddComponentParameter(281, "Content", "Regrade non-archived targets (client)");
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(_regradeStatus))
        {
            builder.OpenElement(282, "div");
            builder.AddAttribute(283, "class", "rounded-xl border border-slate-200 bg-slate-50 px-3 py-2 text-xs text-slate-600 dark:border-slate-700 dark:bg-slate-800/80 dark:text-slate-300");
            builder.AddContent(284, _regradeStatus);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderSelectionActions(RenderTreeBuilder builder)
    {
        // The primary capture supplies the name and accepted badge shown for a single selection.
        var primary = GetPrimarySelectedImage();
        // Accept, reject and delete are locked while a save or delete is running, or when the
        // source does not allow editing.
        var manualLocked = !CanEditSelectedCapture || _savingManual || _deletingCapture;

        builder.OpenElement(285, "div");
        builder.AddAttribute(286, "class", "captured-grid-surface mb-3 p-3");

        builder.OpenElement(287, "div");
        builder.AddAttribute(288, "class", "flex flex-wrap items-center gap-2 mb-2");
        // With zero or one capture the name and status are shown; with more, only the count is
        // shown.
        if (_selectedImages.Count <= 1)
        {
            builder.AddMarkupContent(289, "<span class=\"text-xs text-gray-500\">Selected capture:</span>\r\n                    ");
            builder.OpenElement(290, "span");
            builder.AddAttribute(291, "class", "text-xs font-medium text-gray-800 dark:text-gray-200");
            builder.AddContent(292, primary?.FileName ?? "None");
            builder.CloseElement();
            if (primary != null)
            {
                builder.OpenElement(293, "span");
                builder.AddAttribute(294, "class", "text-xs px-2 py-0.5 rounded " + (primary.IsAccepted
                    ? "bg-green-100 text-green-700 dark:bg-green-900/40 dark:text-green-300"
                    : "bg-red-100 text-red-700 dark:bg-red-900/40 dark:text-red-300"));
                builder.AddContent(295, primary.IsAccepted ? "Accepted" : "Not accepted");
                builder.CloseElement();
            }
        }
        builder.OpenElement(296, "span");
        builder.AddAttribute(297, "class", "text-xs text-gray-500");
        builder.AddContent(298, "(");
        builder.AddContent(299, _selectedImages.Count);
        builder.AddContent(300, " selected)");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(301, "\r\n\r\n            ");

        builder.OpenElement(302, "div");
        builder.AddAttribute(303, "class", "flex flex-col gap-3");

        if (ShowAssignActions)
        {
            builder.OpenElement(304, "div");
            builder.AddAttribute(305, "class", "flex flex-wrap items-end gap-2");
            builder.OpenElement(306, "div");
            builder.AddAttribute(307, "class", "min-w-[16rem]");
            builder.AddMarkupContent(308, "<label class=\"mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Assign To Goal</label>\r\n                            ");
            builder.OpenElement(309, "select");
            builder.AddAttribute(310, "class", "am-native-select am-native-select--compact");
            // The select mirrors _assignToGoalId, so it returns to the placeholder after a
            // successful assignment clears it.
            builder.AddAttribute(311, "value", _assignToGoalId);
            builder.AddAttribute(312, "onchange", ChangeCallback(OnAssignToGoalChanged));
            builder.OpenElement(313, "option");
            builder.AddAttribute(314, "value");
            builder.AddContent(315, "Assign to goal...");
            builder.CloseElement();
            foreach (var goal in _assignableGoals)
            {
                builder.OpenElement(316, "option");
                builder.AddAttribute(317, "value", goal.Id);
                builder.AddContent(318, goal.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(319, "\r\n                        ");
            builder.OpenComponent<SfButton>(320);
            builder.AddComponentParameter(321, "IconCss", "e-icons e-check");
            builder.AddComponentParameter(322, "CssClass", "am-action-btn am-action-btn--primary");
            // Assign stays disabled until a goal is chosen; the label shows the raw selection
            // count, duplicates included.
            builder.AddComponentParameter(323, "Disabled", string.IsNullOrEmpty(_assignToGoalId));
            builder.AddComponentParameter(324, "OnClick", ClickCallback(AssignSelectedToGoal));
            builder.AddComponentParameter(325, "Content", $"Assign ({_selectedImages.Count})");
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (EnableManualActions)
        {
            builder.OpenElement(326, "div");
            builder.AddAttribute(327, "class", "flex flex-wrap items-end gap-2");
            builder.OpenElement(328, "div");
            builder.AddAttribute(329, "class", "min-w-[140px]");
            builder.AddMarkupContent(330, "<label class=\"mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Manual grade band</label>\r\n                            ");
            builder.OpenElement(331, "select");
            builder.AddAttribute(332, "class", "am-native-select am-native-select--compact");
            builder.AddAttribute(333, "value", _manualGradeBand ?? string.Empty);
            builder.AddAttribute(334, "onchange", ChangeCallback(OnManualGradeBandChanged));
            builder.OpenElement(335, "option");
            builder.AddAttribute(336, "value");
            builder.AddContent(337, "Keep current");
            builder.CloseElement();
            foreach (var band in _gradeBands)
            {
                builder.OpenElement(338, "option");
                builder.AddAttribute(339, "value", band);
                builder.AddContent(340, band);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(341, "\r\n                        ");

            builder.OpenComponent<SfButton>(342);
            builder.AddComponentParameter(343, "CssClass", "am-action-btn am-action-btn--primary");
            builder.AddComponentParameter(344, "Disabled", manualLocked);
            // The lambda captures the accept flag, so Accept and Reject share
            // ApplyManualOverrideAsync.
            builder.AddComponentParameter(345, "OnClick", ClickCallback(() => ApplyManualOverrideAsync(true)));
            builder.AddComponentParameter(346, "Content", "Accept");
            builder.CloseComponent();
            builder.AddMarkupContent(347, "\r\n                        ");

            builder.OpenComponent<SfButton>(348);
            builder.AddComponentParameter(349, "CssClass", "am-action-btn");
            builder.AddComponentParameter(350, "Disabled", manualLocked);
            builder.AddComponentParameter(351, "OnClick", ClickCallback(() => ApplyManualOverrideAsync(false)));
            builder.AddComponentParameter(352, "Content", "Reject");
            builder.CloseComponent();
            builder.AddMarkupContent(353, "\r\n                        ");

            builder.OpenComponent<SfButton>(354);
            builder.AddComponentParameter(355, "CssClass", "am-action-btn am-action-btn--danger");
            builder.AddComponentParameter(356, "Disabled", manualLocked);
            // Delete only opens the confirmation; the delete itself runs from the confirm button
            // below.
            builder.AddComponentParameter(357, "OnClick", ClickCallback(() => { _showDeleteConfirm = true; }));
            builder.AddComponentParameter(358, "Content", "Delete selected");
            builder.CloseComponent();
            builder.AddMarkupContent(359, "\r\n                        ");

            builder.OpenComponent<SfButton>(360);
            builder.AddComponentParameter(361, "CssClass", "am-action-btn");
            // CanCalibrateSelection is true when any selected capture has a supported extension
            // and either a usable local source or a cloud copy; any running save, delete,
            // recalculation or calibration also disables the button.
            builder.AddComponentParameter(362, "Disabled", !CanCalibrateSelection() || _savingManual || _deletingCapture || _recalculatingMetrics || _calibratingCaptures);
            builder.AddComponentParameter(363, "OnClick", ClickCallback(() => { _showCalibrationOptions = true; }));
            builder.AddComponentParameter(364, "Content", _calibratingCaptures ? "Calibrating..." : "Calibrate selected");
            builder.CloseComponent();
            builder.AddMarkupContent(365, "\r\n                        ");

            builder.OpenComponent<SfButton>(366);
            builder.AddComponentParameter(367, "CssClass", "am-action-btn");
            // The recalculation button checks the save, delete and recalculation flags but not
            // _calibratingCaptures.
            builder.AddComponentParameter(368, "Disabled", !CanRecalculateMetricsForSelection() || _savingManual || _deletingCapture || _recalculatingMetrics);
            builder.AddComponentParameter(369, "OnClick", ClickCallback(RecalculateMetricsForSelectedAsync));
            builder.AddComponentParameter(370, "Content", _recalculatingMetrics ? "Recalculating..." : "Recalculate metrics");
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();

        // The prompt shows the selection count at render time; changing the selection through
        // RefreshSelectedRowsFromGrid hides it.
        if (_showDeleteConfirm)
        {
            builder.OpenElement(371, "div");
            builder.AddAttribute(372, "class", "mt-2 flex flex-wrap items-center gap-2 text-xs");
            builder.OpenElement(373, "span");
            builder.AddAttribute(374, "class", "text-red-600 dark:text-red-300");
            builder.AddContent(375, "Delete ");
            builder.AddContent(376, _selectedImages.Count);
            builder.AddContent(377, " selected capture(s)? Accepted captures will adjust goal progress.");
            builder.CloseElement();
            builder.AddMarkupContent(378, "\r\n                    ");
            builder.OpenComponent<SfButton>(379);
            builder.AddComponentParameter(380, "CssClass", "am-action-btn am-action-btn--danger");
            builder.AddComponentParameter(381, "Disabled", _deletingCapture);
            builder.AddComponentParameter(382, "OnClick", ClickCallback(DeleteSelectedCaptureAsync));
            builder.AddComponentParameter(383, "Content", "Yes, delete selected");
            builder.CloseComponent();
            builder.AddMarkupContent(384, "\r\n                    ");
            builder.OpenComponent<SfButton>(385);
            builder.AddComponentParameter(386, "CssClass", "am-action-btn");
            builder.AddComponentParameter(387, "Disabled", _deletingCapture);
            builder.AddComponentParameter(388, "OnClick", ClickCallback(() => { _showDeleteConfirm = false; }));
            builder.AddComponentParameter(389, "Content", "Cancel");
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The options panel holds the keep-original checkbox and the start and cancel buttons;
        // CalibrateSelectedAsync hides it when calibration starts.
        if (_showCalibrationOptions)
        {
            builder.OpenElement(390, "div");
            builder.AddAttribute(391, "class", "mt-2 flex flex-wrap items-center gap-2 text-xs");
            builder.OpenElement(392, "div");
            builder.AddAttribute(393, "class", "captured-grid-checkbox-field");
            // The checkbox takes sequences 394 to 398, so the next markup uses 399.
            RenderCheckBox(builder, 394, "Keep uncalibrated original for compare/fullscreen", _keepOriginalVariantDuringCalibration,
                value => _keepOriginalVariantDuringCalibration = value, () => _keepOriginalVariantDuringCalibration);
            builder.CloseElement();
            builder.AddMarkupContent(399, "\r\n                    ");
            builder.AddMarkupContent(400, "<span class=\"text-gray-500 dark:text-gray-400\">Currently calibrates FITS captures using the local library or matched cloud masters.</span>\r\n                    ");
            builder.OpenComponent<SfButton>(401);
            builder.AddComponentParameter(402, "CssClass", "am-action-btn am-action-btn--primary");
            builder.AddComponentParameter(403, "Disabled", _calibratingCaptures);
            // Start calls CalibrateSelectedAsync, which works through the supported captures one
            // at a time and reloads the list at the end.
            builder.AddComponentParameter(404, "OnClick", ClickCallback(CalibrateSelectedAsync));
            builder.AddComponentParameter(405, "Content", "Start calibration");
            builder.CloseComponent();
            builder.AddMarkupContent(406, "\r\n                    ");
            builder.OpenComponent<SfButton>(407);
            builder.AddComponentParameter(408, "CssClass", "am-action-btn");
            builder.AddComponentParameter(409, "Disabled", _calibratingCaptures);
            builder.AddComponentParameter(410, "OnClick", ClickCallback(() => { _showCalibrationOptions = false; }));
            builder.AddComponentParameter(411, "Content", "Cancel");
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The three status lines are independent, so a manual action message, a calibration
        // message and a metrics message can all show at once.
        if (!string.IsNullOrWhiteSpace(_manualActionStatus))
        {
            builder.OpenElement(412, "div");
            builder.AddAttribute(413, "class", "mt-2 text-xs text-gray-600 dark:text-gray-300");
            builder.AddContent(414, _manualActionStatus);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(_calibrationStatus))
        {
            builder.OpenElement(415, "div");
            builder.AddAttribute(416, "class", "mt-2 text-xs text-gray-600 dark:text-gray-300");
            builder.AddContent(417, _calibrationStatus);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(_metricRecalculationStatus))
        {
            builder.OpenElement(418, "div");
            builder.AddAttribute(419, "class", "mt-2 text-xs text-gray-600 dark:text-gray-300");
            builder.AddContent(420, _metricRecalculationStatus);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderMobileCards(RenderTreeBuilder builder)
    {
        builder.OpenElement(425, "div");
        builder.AddAttribute(426, "class", "flex h-full flex-col gap-2 overflow-y-auto pr-1");

        // Cards use the same filtered list as the grid, so filters and date ranges apply in the
        // same way.
        foreach (var img in _filteredImages)
        {
            var isSelected = IsImageSelected(img.Id);
            // ToDisplayTime converts the capture time to observatory display time through
            // TimezoneHelper.
            var localTime = ToDisplayTime(img.CapturedAt);

            builder.OpenElement(427, "div");
            builder.AddAttribute(428, "class", "rounded-lg border border-gray-200 bg-white/80 p-2.5 dark:border-gray-700 dark:bg-gray-900/55");

            builder.OpenElement(429, "div");
            builder.AddAttribute(430, "class", "flex items-start gap-2");
            builder.OpenElement(431, "input");
            builder.AddAttribute(432, "type", "checkbox");
            builder.AddAttribute(433, "class", "mt-1 h-4 w-4 shrink-0 accent-blue-500");
            builder.AddAttribute(434, "checked", isSelected);
            // Mobile cards toggle the selection directly rather than through grid row events.
            builder.AddAttribute(435, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, _ => ToggleImageSelectionAsync(img)));
            builder.CloseElement();
            builder.AddMarkupContent(436, "\r\n                            ");

            builder.OpenElement(437, "div");
            builder.AddAttribute(438, "class", "min-w-0 flex-1");
            builder.OpenElement(439, "div");
            builder.AddAttribute(440, "class", "flex items-start justify-between gap-2");

            builder.OpenElement(441, "div");
            builder.AddAttribute(442, "class", "min-w-0 text-xs font-medium text-gray-200");
            // A capture with the default CapturedAt shows its file name instead of a date.
            if (img.CapturedAt != default)
            {
                builder.OpenElement(443, "span");
                // Day-first format, for example "05.03.2024 22:15".
                builder.AddContent(444, localTime.ToString("dd.MM.yyyy HH:mm"));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(445, "span");
                builder.AddAttribute(446, "class", "truncate");
                builder.AddContent(447, img.FileName);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(448, "\r\n                                    ");

            builder.OpenElement(449, "div");
            builder.AddAttribute(450, "class", "flex shrink-0 flex-wrap justify-end gap-1.5");
            if (img.PanelNumber.HasValue)
            {
                builder.OpenElement(451, "span");
                builder.AddAttribute(452, "class", "rounded-full bg-slate-100 px-2 py-0.5 text-[10px] font-medium text-slate-700 dark:bg-slate-800 dark:text-slate-300");
                // The panel badge reads as "P" followed by the number, for example "P3".
                builder.AddContent(453, "P");
                builder.AddContent(454, img.PanelNumber.Value);
                builder.CloseElement();
            }
            builder.OpenElement(455, "span");
            builder.AddAttribute(456, "class", "rounded-full bg-slate-100 px-2 py-0.5 text-[10px] font-medium text-slate-700 dark:bg-slate-800 dark:text-slate-300");
            builder.AddContent(457, img.Filter);
            builder.CloseElement();
            if (img.HfdPixels.HasValue)
            {
                builder.OpenElement(458, "span");
                builder.AddAttribute(459, "class", "rounded-full bg-emerald-100 px-2 py-0.5 text-[10px] font-medium text-emerald-700 dark:bg-emerald-900/40 dark:text-emerald-300");
                // The badge text is "HFR" but the value shown is HfdPixels, with two decimals.
                builder.AddContent(460, "HFR ");
                builder.AddContent(461, img.HfdPixels.Value.ToString("F2"));
                builder.CloseElement();
            }
            if (img.GuidingRmsArcsec.HasValue)
            {
                builder.OpenElement(462, "span");
                builder.AddAttribute(463, "class", "rounded-full bg-sky-100 px-2 py-0.5 text-[10px] font-medium text-sky-700 dark:bg-sky-900/40 dark:text-sky-300");
                builder.AddContent(464, "RMS ");
                builder.AddContent(465, img.GuidingRmsArcsec.Value.ToString("F2"));
                builder.AddContent(466, "\"");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(467, "\r\n\r\n                        ");

            builder.OpenElement(468, "div");
            builder.AddAttribute(469, "class", "mt-2 flex flex-wrap gap-1.5");
            if (img.StarCount.HasValue)
            {
                builder.OpenElement(470, "span");
                builder.AddAttribute(471, "class", "rounded-full bg-violet-100 px-2 py-0.5 text-[10px] font-medium text-violet-700 dark:bg-violet-900/40 dark:text-violet-300");
                builder.AddMarkupContent(472, "★ ");
                builder.AddContent(473, img.StarCount.Value);
                builder.CloseElement();
            }
            if (img.Eccentricity.HasValue)
            {
                builder.OpenElement(474, "span");
                builder.AddAttribute(475, "class", "rounded-full bg-rose-100 px-2 py-0.5 text-[10px] font-medium text-rose-700 dark:bg-rose-900/40 dark:text-rose-300");
                builder.AddContent(476, "Ecc ");
                builder.AddContent(477, img.Eccentricity.Value.ToString("F2"));
                builder.CloseElement();
            }
            // Exposure is shown only when it is above zero, rounded to whole seconds.
            if (img.ExposureTimeSeconds > 0d)
            {
                builder.OpenElement(478, "span");
                builder.AddAttribute(479, "class", "rounded-full bg-amber-100 px-2 py-0.5 text-[10px] font-medium text-amber-700 dark:bg-amber-900/40 dark:text-amber-300");
                builder.AddContent(480, img.ExposureTimeSeconds.ToString("F0"));
                builder.AddContent(481, "s");
                builder.CloseElement();
            }
            if (img.CameraTemperature.HasValue)
            {
                builder.OpenElement(482, "span");
                builder.AddAttribute(483, "class", "rounded-full bg-cyan-100 px-2 py-0.5 text-[10px] font-medium text-cyan-700 dark:bg-cyan-900/40 dark:text-cyan-300");
                builder.AddContent(484, img.CameraTemperature.Value.ToString("F1"));
                builder.AddMarkupContent(485, "°C");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(486, "\r\n\r\n                        ");

            builder.OpenElement(487, "div");
            builder.AddAttribute(488, "class", "mt-2 flex items-center justify-between gap-2");
            builder.OpenElement(489, "div");
            builder.AddAttribute(490, "class", "flex flex-wrap gap-1.5");
            // The accepted and rejected badges are fixed markup, chosen by IsAccepted.
            if (img.IsAccepted)
                builder.AddMarkupContent(491, "<span class=\"rounded-full bg-green-100 px-2 py-0.5 text-[10px] font-medium text-green-700 dark:bg-green-900/40 dark:text-green-300\">Accepted</span>");
            else
                builder.AddMarkupContent(492, "<span class=\"rounded-full bg-red-100 px-2 py-0.5 text-[10px] font-medium text-red-700 dark:bg-red-900/40 dark:text-red-300\">Rejected</span>");
            // The goal badge appears only when the capture has a goal Id; GetGoalName supplies its
            // text.
            if (img.ImagingGoalId.HasValue)
            {
                builder.OpenElement(493, "span");
                builder.AddAttribute(494, "class", "rounded-full bg-blue-100 px-2 py-0.5 text-[10px] font-medium text-blue-700 dark:bg-blue-900/40 dark:text-blue-300");
                builder.AddContent(495, GetGoalName(img.ImagingGoalId));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(496, "\r\n                            ");
            builder.OpenComponent<SfButton>(497);
            builder.AddComponentParameter(498, "CssClass", "e-small e-flat");
            builder.AddComponentParameter(499, "Content", "Details");
            // Details goes through HandleThumbnailClick, which records the last opened image,
            // raises the click callbacks and starts the thumbnail backfill.
            builder.AddComponentParameter(500, "OnClick", ClickCallback(() => HandleThumbnailClick(img)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfGrid<CapturedImageDto>>(501);
        // The grid binds to _filteredImages, so ApplyFilter decides which rows it shows.
        builder.AddComponentParameter(502, "DataSource", _filteredImages);
        builder.AddComponentParameter(503, "AllowSelection", true);
        builder.AddComponentParameter(504, "AllowSorting", true);
        builder.AddComponentParameter(505, "Height", "100%");
        builder.AddComponentParameter(506, "GridLines", GridLine.Default);
        builder.AddAttribute(507, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<GridSelectionSettings>(508);
            // Multiple selection is allowed on every platform; only the checkbox-only rule depends
            // on mobile.
            content.AddComponentParameter(509, "Type", SelectionType.Multiple);
            // On mobile, rows are selected only through the checkbox column added in
            // RenderGridColumns.
            content.AddComponentParameter(510, "CheckboxOnly", _isMobilePlatform);
            content.CloseComponent();
            content.AddMarkupContent(511, "\r\n                ");

            content.OpenComponent<GridEvents<CapturedImageDto>>(512);
            // Row binding adds the accepted highlight, and the select and deselect handlers keep
            // _selectedImages in step with the grid.
            content.AddComponentParameter(513, "RowDataBound", EventCallback.Factory.Create<RowDataBoundEventArgs<CapturedImageDto>>(this, OnRowDataBound));
            content.AddComponentParameter(514, "RowSelected", EventCallback.Factory.Create<RowSelectEventArgs<CapturedImageDto>>(this, OnRowSelected));
            content.AddComponentParameter(515, "RowDeselected", EventCallback.Factory.Create<RowDeselectEventArgs<CapturedImageDto>>(this, OnRowDeselected));
            content.CloseComponent();
            content.AddMarkupContent(516, "\r\n                ");

            content.OpenComponent<GridColumns>(517);
            // Columns are built in RenderGridColumns, with sequence numbers 519 to 657.
            content.AddAttribute(518, "ChildContent", (RenderFragment)RenderGridColumns);
            content.CloseComponent();
        }));
        // The grid reference is captured for paging and clearing the selection. It is null until
        // the grid first renders, which LoadImages allows for.
        builder.AddComponentReferenceCapture(658, grid => _grid = (SfGrid<CapturedImageDto>)grid);
        builder.CloseComponent();
    }

    private void RenderGridColumns(RenderTreeBuilder columns)
    {
        // The checkbox column exists only on mobile and cannot be sorted; on desktop its sequence
        // numbers are skipped.
        if (_isMobilePlatform)
        {
            columns.OpenComponent<GridColumn>(519);
            columns.AddComponentParameter(520, "Type", ColumnType.CheckBox);
            columns.AddComponentParameter(521, "Width", "44");
            columns.AddComponentParameter(522, "AllowSorting", false);
            columns.CloseComponent();
        }

        columns.OpenComponent<GridColumn>(523);
        columns.AddComponentParameter(524, "HeaderText", "");
        columns.AddComponentParameter(525, "Width", "45");
        columns.AddComponentParameter(526, "TextAlign", TextAlign.Center);
        // A micro thumbnail is shown as a JPEG data URI inside a button that opens the preview;
        // without one, a placeholder box is drawn.
        columns.AddAttribute(527, "Template", (RenderFragment<object>)(context => cell =>
        {
            var img = context as CapturedImageDto;
            if (!string.IsNullOrWhiteSpace(img?.MicroThumbnailBase64))
            {
                cell.OpenElement(528, "button");
                cell.AddAttribute(529, "type", "button");
                cell.AddAttribute(530, "class", "p-0 border-0 bg-transparent cursor-pointer");
                cell.AddAttribute(531, "onclick", ClickCallback(() => HandleThumbnailClick(img)));
                cell.OpenElement(532, "img");
                cell.AddAttribute(533, "src", "data:image/jpeg;base64," + img.MicroThumbnailBase64);
                cell.AddAttribute(534, "class", "w-8 h-8 object-cover rounded");
                cell.AddAttribute(535, "alt", "thumb");
                cell.CloseElement();
                cell.CloseElement();
                return;
            }

            cell.OpenElement(536, "div");
            cell.AddAttribute(537, "class", "w-8 h-8 bg-gray-200 dark:bg-gray-700 rounded flex items-center justify-center");
            // The spinner reads _thumbnailBackfillInProgress, which is a separate set from
            // _fullThumbnailBackfillInProgress used by the full-thumbnail repair.
            if (img != null && _thumbnailBackfillInProgress.Contains(img.Id))
                cell.AddMarkupContent(538, "<span class=\"h-4 w-4 animate-spin rounded-full border-2 border-gray-400 border-t-transparent\" title=\"Generating preview\"></span>");
            else
                cell.AddMarkupContent(539, "<i class=\"e-icons e-image text-xs text-gray-400\"></i>");
            cell.CloseElement();
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(540, "\r\n                    ");

        columns.OpenComponent<GridColumn>(541);
        columns.AddComponentParameter(542, "Field", "CapturedAt");
        columns.AddComponentParameter(543, "HeaderText", "Date/Time");
        columns.AddComponentParameter(544, "Width", "130");
        columns.AddComponentParameter(545, "TextAlign", TextAlign.Center);
        columns.AddAttribute(546, "Template", (RenderFragment<object>)(context => cell =>
        {
            var image = context as CapturedImageDto;
            // Date and time are shown in observatory display time, split into "MMM dd" and
            // "HH:mm:ss" lines.
            var localTime = ToDisplayTime(image.CapturedAt);
            cell.OpenElement(547, "div");
            cell.AddAttribute(548, "class", "text-xs");
            cell.OpenElement(549, "div");
            cell.AddContent(550, localTime.ToString("MMM dd"));
            cell.CloseElement();
            cell.AddMarkupContent(551, "\r\n                                ");
            cell.OpenElement(552, "div");
            cell.AddAttribute(553, "class", "text-gray-500");
            cell.AddContent(554, localTime.ToString("HH:mm:ss"));
            cell.CloseElement();
            cell.CloseElement();
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(555, "\r\n                    ");

        columns.OpenComponent<GridColumn>(556);
        columns.AddComponentParameter(557, "Field", "Filter");
        columns.AddComponentParameter(558, "HeaderText", "F");
        columns.AddComponentParameter(559, "Width", "45");
        columns.AddComponentParameter(560, "TextAlign", TextAlign.Center);
        columns.AddAttribute(561, "Template", (RenderFragment<object>)(context => cell =>
        {
            var image = context as CapturedImageDto;
            cell.OpenElement(562, "span");
            // The badge style comes from GetFilterBadgeClass for the filter name.
            cell.AddAttribute(563, "class", "px-1.5 py-0.5 text-xs font-medium rounded " + GetFilterBadgeClass(image.Filter));
            cell.AddContent(564, image.Filter);
            cell.CloseElement();
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(565, "\r\n                    ");

        columns.OpenComponent<GridColumn>(566);
        columns.AddComponentParameter(567, "Field", "GradeScore");
        columns.AddComponentParameter(568, "HeaderText", "Grade");
        columns.AddComponentParameter(569, "Width", "72");
        columns.AddComponentParameter(570, "TextAlign", TextAlign.Center);
        columns.AddAttribute(571, "Template", (RenderFragment<object>)(context => cell =>
        {
            var image = context as CapturedImageDto;
            // The badge appears only when GradeScore has a value. For example, band " b" with
            // score 82 shows " b 82" with the B colours, because GetGradeBadgeClass trims and
            // upper-cases the band; a null band shows "- 82" in grey.
            if (image?.GradeScore is int score)
            {
                cell.OpenElement(572, "span");
                cell.AddAttribute(573, "class", "px-1.5 py-0.5 text-xs font-semibold rounded " + GetGradeBadgeClass(image.GradeBand));
                cell.AddContent(574, $"{image.GradeBand ?? "-"} {score}");
                cell.CloseElement();
                return;
            }
            cell.AddMarkupContent(575, "<span class=\"text-xs text-gray-400\">-</span>");
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(576, "\r\n                    ");

        columns.OpenComponent<GridColumn>(577);
        columns.AddComponentParameter(578, "Field", "ExposureTimeSeconds");
        columns.AddComponentParameter(579, "HeaderText", "Exp");
        columns.AddComponentParameter(580, "Width", "55");
        columns.AddComponentParameter(581, "TextAlign", TextAlign.Right);
        columns.AddAttribute(582, "Template", (RenderFragment<object>)(context => cell =>
        {
            var image = context as CapturedImageDto;
            cell.OpenElement(583, "span");
            cell.AddAttribute(584, "class", "text-xs");
            // F0 rounds to whole seconds, so 119.6 is shown as "120s".
            cell.AddContent(585, image.ExposureTimeSeconds.ToString("F0"));
            cell.AddContent(586, "s");
            cell.CloseElement();
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(587, "\r\n                    ");

        columns.OpenComponent<GridColumn>(588);
        columns.AddComponentParameter(589, "Field", "HfdPixels");
        columns.AddComponentParameter(590, "HeaderText", "HFR");
        columns.AddComponentParameter(591, "Width", "55");
        columns.AddComponentParameter(592, "TextAlign", TextAlign.Right);
        columns.AddAttribute(593, "Template", (RenderFragment<object>)(context => cell =>
        {
            var hfr = (context as CapturedImageDto).HfdPixels;
            // Thresholds: below 2.5 is green and below 4 is yellow. Any other value is red, and a
            // null HFR also falls through to red.
            var hfrClass = hfr < 2.5 ? "text-green-600" : hfr < 4 ? "text-yellow-600" : "text-red-600";
            cell.OpenElement(594, "span");
            cell.AddAttribute(595, "class", "text-xs " + hfrClass);
            cell.AddContent(596, hfr?.ToString("F2") ?? "-");
            cell.CloseElement();
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(597, "\r\n                    ");

        columns.OpenComponent<GridColumn>(598);
        columns.AddComponentParameter(599, "Field", "StarCount");
        columns.AddComponentParameter(600, "HeaderText", "Stars");
        columns.AddComponentParameter(601, "Width", "55");
        columns.AddComponentParameter(602, "TextAlign", TextAlign.Right);
        columns.AddAttribute(603, "Template", (RenderFragment<object>)(context => cell =>
        {
            var image = context as CapturedImageDto;
            cell.OpenElement(604, "span");
            cell.AddAttribute(605, "class", "text-xs");
            // A null star count is shown as "-".
            cell.AddContent(606, image.StarCount?.ToString() ?? "-");
            cell.CloseElement();
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(607, "\r\n                    ");

        columns.OpenComponent<GridColumn>(608);
        columns.AddComponentParameter(609, "Field", "Eccentricity");
        columns.AddComponentParameter(610, "HeaderText", "Ecc");
        columns.AddComponentParameter(611, "Width", "60");
        columns.AddComponentParameter(612, "TextAlign", TextAlign.Right);
        columns.AddAttribute(613, "Template", (RenderFragment<object>)(context => cell =>
        {
            var image = context as CapturedImageDto;
            cell.OpenElement(614, "span");
            cell.AddAttribute(615, "class", "text-xs text-rose-600 dark:text-rose-300");
            // Eccentricity uses two decimals, and a null value is shown as "-".
            cell.AddContent(616, image.Eccentricity?.ToString("F2") ?? "-");
            cell.CloseElement();
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(617, "\r\n                    ");

        columns.OpenComponent<GridColumn>(618);
        columns.AddComponentParameter(619, "Field", "GuidingRmsArcsec");
        columns.AddComponentParameter(620, "HeaderText", "RMS");
        columns.AddComponentParameter(621, "Width", "55");
        columns.AddComponentParameter(622, "TextAlign", TextAlign.Right);
        columns.AddAttribute(623, "Template", (RenderFragment<object>)(context => cell =>
        {
            var rms = (context as CapturedImageDto).GuidingRmsArcsec;
            cell.OpenElement(624, "span");
            // GetGuidingRmsClass picks the colour: 0.5 is green, 0.8 yellow, 1.2 orange and 2.0
            // red; a null RMS gets no colour class and shows "-".
            cell.AddAttribute(625, "class", "text-xs " + GetGuidingRmsClass(rms));
            cell.AddContent(626, rms?.ToString("F2") ?? "-");
            cell.CloseElement();
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(627, "\r\n                    ");

        columns.OpenComponent<GridColumn>(628);
        columns.AddComponentParameter(629, "Field", "IsAccepted");
        columns.AddComponentParameter(630, "HeaderText", "✓");
        columns.AddComponentParameter(631, "Width", "35");
        columns.AddComponentParameter(632, "TextAlign", TextAlign.Center);
        columns.AddAttribute(633, "Template", (RenderFragment<object>)(context => cell =>
        {
            var image = context as CapturedImageDto;
            cell.OpenElement(634, "span");
            cell.AddAttribute(635, "class", "text-xs");
            // Accepted shows a check mark and anything else a cross.
            cell.AddContent(636, image.IsAccepted ? "✓" : "✗");
            cell.CloseElement();
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(637, "\r\n                    ");

        columns.OpenComponent<GridColumn>(638);
        columns.AddComponentParameter(639, "Field", "CameraTemperature");
        columns.AddComponentParameter(640, "HeaderText", "Temp");
        columns.AddComponentParameter(641, "Width", "70");
        columns.AddComponentParameter(642, "TextAlign", TextAlign.Right);
        columns.AddAttribute(643, "Template", (RenderFragment<object>)(context => cell =>
        {
            var temperature = (context as CapturedImageDto).CameraTemperature;
            cell.OpenElement(644, "span");
            cell.AddAttribute(645, "class", "text-xs");
            // Temperature uses one decimal with a degree suffix, for example "-10.0°C".
            cell.AddContent(646, temperature.HasValue ? $"{temperature.Value:F1}°C" : "-");
            cell.CloseElement();
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(647, "\r\n                    ");

        columns.OpenComponent<GridColumn>(648);
        columns.AddComponentParameter(649, "Field", "FileName");
        columns.AddComponentParameter(650, "HeaderText", "File");
        columns.AddComponentParameter(651, "MinWidth", "120");
        columns.AddComponentParameter(652, "TextAlign", TextAlign.Left);
        columns.AddAttribute(653, "Template", (RenderFragment<object>)(context => cell =>
        {
            var image = context as CapturedImageDto;
            cell.OpenElement(654, "span");
            cell.AddAttribute(655, "class", "text-xs truncate");
            // The full file name goes in the title attribute, so it can be read on hover when the
            // cell truncates it.
            cell.AddAttribute(656, "title", image.FileName);
            cell.AddContent(657, image.FileName ?? "-");
            cell.CloseElement();
        }));
        columns.CloseComponent();
    }

    /// <summary>
    /// The stylesheet is emitted as raw markup on each render. The backdrop's z-index is one below
    /// the sheet's, keeping mobile sheets above their backdrop, and accepted-capture-row matches
    /// the class added in OnRowDataBound.
    /// </summary>
    private const string CapturedGridStyles = """
        <style>
            .captured-grid-surface {
                border: 1px solid rgba(148, 163, 184, 0.18);
                background: rgba(255, 255, 255, 0.88);
                border-radius: 1.2rem;
                box-shadow: 0 12px 28px rgba(15, 23, 42, 0.08);
            }

            .dark .captured-grid-surface,
            .e-dark .captured-grid-surface {
                border-color: rgba(71, 85, 105, 0.62);
                background: rgba(15, 23, 42, 0.72);
            }

            .captured-grid-select.e-control-wrapper,
            .captured-grid-select.e-input-group,
            .captured-grid-select.e-ddl.e-input-group,
            .captured-grid-select.e-date-range-wrapper {
                min-height: 1.92rem !important;
                height: 1.92rem !important;
            }

            .captured-grid-select .e-input,
            .captured-grid-select input.e-input,
            .captured-grid-select .e-delim-values,
            .captured-grid-select .e-input-value {
                font-size: 0.78rem !important;
                min-height: calc(1.92rem - 2px) !important;
                height: calc(1.92rem - 2px) !important;
                line-height: calc(1.92rem - 2px) !important;
                padding-top: 0 !important;
                padding-bottom: 0 !important;
            }

            .captured-grid-select .e-input-group input,
            .captured-grid-select .e-control-wrapper input,
            .captured-grid-select .e-ddl .e-input,
            .captured-grid-select .e-ddl .e-input-value,
            .captured-grid-select .e-input-group .e-input-group-icon,
            .captured-grid-select .e-control-wrapper .e-input-group-icon {
                min-height: calc(1.92rem - 2px) !important;
                height: calc(1.92rem - 2px) !important;
                line-height: calc(1.92rem - 2px) !important;
                padding-top: 0 !important;
                padding-bottom: 0 !important;
            }

            .captured-grid-select .e-input,
            .captured-grid-select input.e-input,
            .captured-grid-select .e-input-value,
            .captured-grid-select .e-ddl-icon,
            .captured-grid-select .e-input-group-icon {
                display: flex !important;
                align-items: center !important;
            }

            .captured-grid-select .e-ddl .e-input-value {
                margin: 0 !important;
                padding-inline: 0 !important;
                border: 0 !important;
                border-radius: 0 !important;
            }

            .captured-grid-select.e-date-range-wrapper .e-input-group,
            .captured-grid-select.e-date-range-wrapper.e-control-wrapper,
            .captured-grid-select.e-date-range-wrapper .e-date-range-container,
            .captured-grid-select.e-date-range-wrapper .e-range-container {
                min-height: 1.92rem !important;
                height: 1.92rem !important;
                display: flex !important;
                align-items: center !important;
            }

            .captured-grid-select.e-date-range-wrapper input.e-input,
            .captured-grid-select.e-date-range-wrapper .e-input,
            .captured-grid-select.e-date-range-wrapper .e-range-icon,
            .captured-grid-select.e-date-range-wrapper .e-input-group-icon,
            .captured-grid-select.e-date-range-wrapper .e-float-text {
                min-height: calc(1.92rem - 2px) !important;
                height: calc(1.92rem - 2px) !important;
                line-height: calc(1.92rem - 2px) !important;
                padding-top: 0 !important;
                padding-bottom: 0 !important;
                display: flex !important;
                align-items: center !important;
            }

            .captured-grid-checkbox-field {
                min-height: 1.92rem;
                display: inline-flex;
                align-items: center;
                padding-bottom: 0.1rem;
            }

            .captured-grid-checkbox-field .e-checkbox-wrapper,
            .captured-grid-checkbox-field .e-css.e-checkbox-wrapper {
                display: inline-flex;
                align-items: center;
                min-height: 1.92rem;
            }

            .captured-images-mobile-sheet-backdrop {
                position: fixed;
                inset: 0;
                z-index: 1198;
                background: rgba(2, 6, 23, 0.55);
                backdrop-filter: blur(2px);
            }

            .captured-images-mobile-sheet {
                position: fixed;
                left: 0.75rem;
                right: 0.75rem;
                top: calc(env(safe-area-inset-top, 0px) + 0.75rem);
                z-index: 1199;
                max-height: min(78vh, 42rem);
                overflow-y: auto;
                border: 1px solid rgba(148, 163, 184, 0.18);
                border-radius: 1rem;
                background: rgba(17, 24, 39, 0.98);
                box-shadow: 0 18px 40px rgba(0, 0, 0, 0.38);
                padding: 0.9rem;
            }

            .captured-images-mobile-sheet-header {
                display: flex;
                align-items: flex-start;
                justify-content: space-between;
                gap: 0.75rem;
                margin-bottom: 0.9rem;
            }

            .captured-images-mobile-sheet-close {
                display: inline-flex;
                align-items: center;
                justify-content: center;
                width: 2rem;
                height: 2rem;
                border-radius: 9999px;
                border: 1px solid rgba(148, 163, 184, 0.22);
                background: rgba(51, 65, 85, 0.35);
                color: #e5e7eb;
                font-size: 0.95rem;
                line-height: 1;
            }

            .captured-images-mobile-sheet-footer {
                display: flex;
                justify-content: flex-end;
                gap: 0.5rem;
                margin-top: 0.9rem;
                padding-top: 0.75rem;
                border-top: 1px solid rgba(148, 163, 184, 0.14);
            }

            .e-grid tr.accepted-capture-row td {
                background-color: rgba(34, 197, 94, 0.06);
            }

            :root[data-theme="dark"] .e-grid tr.accepted-capture-row td {
                background-color: rgba(74, 222, 128, 0.09);
            }

            .e-grid td.e-selectionbackground,
            .e-grid tr[aria-selected="true"] td,
            .e-grid tr.e-active td {
                background-color: rgba(37, 99, 235, 0.28) !important;
                box-shadow: inset 0 0 0 1px rgba(37, 99, 235, 0.65);
            }

            .e-grid tr[aria-selected="true"] td:first-child,
            .e-grid td.e-selectionbackground:first-child {
                border-left: 3px solid rgba(37, 99, 235, 0.9);
            }

            :root[data-theme="dark"] .e-grid td.e-selectionbackground,
            :root[data-theme="dark"] .e-grid tr[aria-selected="true"] td,
            :root[data-theme="dark"] .e-grid tr.e-active td {
                background-color: rgba(59, 130, 246, 0.38) !important;
                box-shadow: inset 0 0 0 1px rgba(147, 197, 253, 0.8);
            }

            :root[data-theme="dark"] .e-grid tr[aria-selected="true"] td:first-child,
            :root[data-theme="dark"] .e-grid td.e-selectionbackground:first-child {
                border-left: 3px solid rgba(147, 197, 253, 0.95);
            }
        </style>
        """;

    #endregion

    /// <summary>
    /// Unsubscribes the service and target-provider events before base disposal, so neither can
    /// call back into a disposed component.
    /// </summary>
    public override async ValueTask DisposeAsync()
    {
        // Removes the same handler OnInitialized added, so later cache-size events do not reach
        // this component.
        ImageWindowService.CacheSizeChanged -= OnCacheSizeChanged;
        // The target provider may be null, so its handler is removed only when one is set.
        if (_globalTargetProvider != null)
        {
            _globalTargetProvider.OnTargetAdded -= OnTargetAdded;
        }

        // Base disposal runs last, after both handlers are removed.
        await base.DisposeAsync();
    }
}
