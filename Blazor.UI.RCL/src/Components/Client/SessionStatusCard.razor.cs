using Blazor.Model;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Components.Scheduler;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.Common;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Popups;
using Shared.Services.Helper;
using System.Text.RegularExpressions;

namespace Blazor.UI.RCL.Components.Client;

public partial class SessionStatusCard
{
    [Parameter] public Guid ClientLicenseId { get; set; }
    [Parameter] public string? CurrentTarget { get; set; }
    [Parameter] public Guid? CurrentTargetId { get; set; }
    [Parameter] public EventCallback<Guid> OnOpenTargetInTree { get; set; }
    [Parameter] public EventCallback<Guid> OnEditTarget { get; set; }
    [Parameter] public int? ExposuresCompleted { get; set; }
    [Parameter] public int? ExposuresPlanned { get; set; }
    [Parameter] public string? CurrentFilter { get; set; }
    [Parameter] public double? CameraTemperature { get; set; }
    [Parameter] public double? CoolerPower { get; set; }
    [Parameter] public double? GuidingRmsArcsec { get; set; }
    [Parameter] public bool? IsTracking { get; set; }
    [Parameter] public string? CurrentOperation { get; set; }
    [Parameter] public string? ClientVersion { get; set; }
    [Parameter] public string? DefaultSchedulerConfigurationName { get; set; }
    [Parameter] public string? SchedulerCompatibilitySummary { get; set; }
    [Parameter] public string? SchedulerCompatibilityDetails { get; set; }
    [Parameter] public string? SchedulerCompatibilityMinimumPluginVersion { get; set; }
    [Parameter] public bool? IsSchedulerCompatibilityVersionUnknown { get; set; }
    [Parameter] public OperationResult? LastOperationResult { get; set; }
    [Parameter] public AutofocusReportDto? LastAutofocusReport { get; set; }
    [Parameter] public PlateSolveReportDto? LastPlateSolveReport { get; set; }
    [Parameter] public bool? IsCameraConnected { get; set; }
    [Parameter] public bool? IsFilterWheelConnected { get; set; }
    [Parameter] public bool? IsFocuserConnected { get; set; }
    [Parameter] public bool? IsTelescopeConnected { get; set; }
    [Parameter] public bool? IsGuiderConnected { get; set; }
    [Parameter] public bool? IsRotatorConnected { get; set; }
    [Parameter] public bool? IsFlatPanelConnected { get; set; }
    [Parameter] public int? FocuserPosition { get; set; }
    [Parameter] public double? RotatorAngle { get; set; }
    [Parameter] public bool? IsExposing { get; set; }
    [Parameter] public double? ExposureDurationSeconds { get; set; }
    [Parameter] public double? ExposureElapsedSeconds { get; set; }
    [Parameter] public bool? IsSlewing { get; set; }
    [Parameter] public bool? IsFocuserMoving { get; set; }
    [Parameter] public double? MountAltitude { get; set; }
    [Parameter] public double? MountAzimuth { get; set; }
    [Parameter] public double? MountRa { get; set; }
    [Parameter] public double? MountDec { get; set; }
    [Parameter] public bool? IsParked { get; set; }
    [Parameter] public string? TrackingRate { get; set; }
    [Parameter] public string? SelectedFilter { get; set; }
    [Parameter] public bool? IsGuiding { get; set; }
    [Parameter] public bool? IsMeridianFlipping { get; set; }
    [Parameter] public bool? FlatPanelLightOn { get; set; }
    [Parameter] public int? FlatPanelBrightness { get; set; }
    [Parameter] public string? FlatPanelCoverState { get; set; }
    [Parameter] public bool? IsSafetyMonitorConnected { get; set; }
    [Parameter] public bool? IsSafe { get; set; }
    [Parameter] public bool? IsWeatherConnected { get; set; }
    [Parameter] public double? WeatherTemperature { get; set; }
    [Parameter] public double? WeatherHumidity { get; set; }
    [Parameter] public double? WeatherDewPoint { get; set; }
    [Parameter] public double? WeatherCloudCover { get; set; }
    [Parameter] public double? WeatherSkyQuality { get; set; }
    [Parameter] public bool? IsSequenceRunning { get; set; }
    [Parameter] public string? SequenceName { get; set; }
    [Parameter] public SequenceTreeDto? SequenceTree { get; set; }
    [Parameter] public ClientState? ClientState { get; set; }
    [Parameter] public string? ObservatoryTimezone { get; set; }
    [Parameter] public Guid? ObservatoryId { get; set; }
    [Parameter] public Guid? EquipmentId { get; set; }
    [Parameter] public IReadOnlyList<string>? MissingFilterMappings { get; set; }
    [Parameter] public EventCallback OnConfigureFilterMapping { get; set; }
    [Parameter] public EventCallback<Guid> OnRefreshSequenceStatus { get; set; }
    [Parameter] public bool UseDenseEquipmentStatusLayout { get; set; }
    [Parameter] public bool UseMobileFriendlyTargetHeader { get; set; }
    [Parameter] public bool UseCompactLayout { get; set; }

    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private INotificationEventService NotificationService { get; set; } = null!;
    [Inject] private ICapturedImageApiService CapturedImageService { get; set; } = null!;
    [Inject] private IScheduledTargetApiService ScheduledTargetService { get; set; } = null!;
    [Inject] private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = null!;

    private bool _targetCardDialogVisible;
    private bool _isLoadingTargetCard;
    private ScheduledTargetDto? _targetCardTarget;
    private List<ImageHistoryItemDto>? _targetCardImageHistory;
    private bool _capturedImagesDialogVisible;
    private Guid _capturedImagesTargetId;
    private string _capturedImagesTargetName = string.Empty;
    private bool _editTargetDialogVisible;
    private ScheduledTargetDto? _editTargetDialogTarget;
    private bool _sequenceTreeDialogVisible;
    private bool _isRefreshingTemporarySkips;
    private bool _isClearingTemporarySkip;
    private Guid _lastTemporarySkipClientLicenseId;
    private Guid? _lastTemporarySkipObservatoryId;
    private Guid? _lastTemporarySkipEquipmentId;
    private DateTime _lastTemporarySkipRefreshUtc = DateTime.MinValue;
    private static readonly TimeSpan TemporarySkipRefreshInterval = TimeSpan.FromSeconds(30);
    private readonly List<ScheduledTargetTemporarySkipDto> _temporarilySkippedTargets = new();
    private bool _lastResultsExpanded;

    /// <summary>
    /// The patterns are anchored and case-insensitive, and ParseWaitDetails always passes trimmed
    /// text.
    /// </summary>
    private static readonly Regex WaitUntilRegex = new(
        @"^Waiting until (?<until>.+)$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex WaitReasonRegex = new(
        @"^Waiting (?:(?<minutes>\d+)\s*min(?:ute)?s?)\:?\s*(?<reason>.+)?$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex SafetyPauseRegex = new(
        @"^Safety pause (?:(?<minutes>\d+)\s*min(?:ute)?s?)\:?\s*(?<reason>.+)$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private string SessionStatusRootClass =>
        UseCompactLayout
            ? "space-y-0.5"
            : "am-settings-surface rounded-[1.15rem] border border-slate-200/80 bg-white/78 p-3 shadow-sm dark:border-slate-700/80 dark:bg-slate-900/62";

    private string TargetProgressPanelClass =>
        UseCompactLayout
            ? "ml-auto flex shrink-0 items-center gap-3 rounded-2xl px-2.5 py-1.5"
            : "ml-auto flex shrink-0 items-center gap-3 rounded-2xl border border-slate-200/85 bg-white/82 px-3 py-2 shadow-sm dark:border-slate-700/70 dark:bg-slate-900/62";

    private string EquipmentStatusGridClass =>
        UseDenseEquipmentStatusLayout
            ? "mt-2 grid gap-x-3 gap-y-1 text-xs"
            : "mt-2 grid gap-x-3 gap-y-1 text-xs";

    private string EquipmentStatusGridStyle =>
        UseDenseEquipmentStatusLayout
            ? "grid-template-columns: repeat(2, minmax(0, 1fr));"
            : "grid-template-columns: repeat(2, minmax(0, 1fr));";

    private sealed class SequenceTreeStats
    {
        public int TotalCount { get; set; }
        public int CompletedCount { get; set; }
        public int CountedNodes { get; set; }
        public int CompletedStateCount { get; set; }
        public int RunningCount { get; set; }
        public int PendingCount { get; set; }
        public int FailedCount { get; set; }
    }

    private sealed record SequenceSummary(string Label, string CssClass);
    private sealed record WaitDetails(string? UntilLabel, string? Reason);

    private void ToggleLastResultsExpanded()
    {
        _lastResultsExpanded = !_lastResultsExpanded;
    }

    /// <summary>
    /// This is recomputed on every access, which happens several times per render.
    /// </summary>
    private WaitDetails? ParsedWaitDetails => ParseWaitDetails(CurrentOperation);
    private SequenceSummary? SequenceStatusSummary => BuildSequenceSummary();
    private int SequenceFailedCount => GetSequenceTreeStats().FailedCount;
    private bool LastAutofocusDisplaySuccess => AutofocusReportDisplayHelper.IsDisplaySuccess(LastAutofocusReport);
    private bool IsGuiderEffectivelyConnected => GuiderStatusHelper.IsEffectivelyConnected(
        IsGuiderConnected,
        IsGuiding,
        GuidingRmsArcsec);
    private bool IsGuidingEffectivelyActive => GuiderStatusHelper.HasTelemetry(
        IsGuiding,
        GuidingRmsArcsec);
    /// <summary>
    /// A "Parked" client state counts as parked even without IsParked. Because parked rules out
    /// tracking, PRK and TRK never show together.
    /// </summary>
    private bool MountIsParked => IsParked == true || string.Equals(ClientState?.ToString(), "Parked", StringComparison.OrdinalIgnoreCase);
    private bool MountIsTracking => !MountIsParked && IsTracking == true;

    private string FormatMissingFilterMappings()
    {
        return MissingFilterMappings is { Count: > 0 }
            ? string.Join(", ", MissingFilterMappings)
            : string.Empty;
    }

    /// <summary>
    /// Without a delegate the click does nothing.
    /// </summary>
    private Task OpenFilterMappingAsync()
    {
        return OnConfigureFilterMapping.HasDelegate
            ? OnConfigureFilterMapping.InvokeAsync()
            : Task.CompletedTask;
    }

    /// <summary>
    /// This runs on every parameter push from the parent, so the skip list is fetched only when the
    /// scope changed or the 30 s interval has passed.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // An empty license id never counts as a change and is never stored, so a passing
        // Guid.Empty neither forces a refetch nor loses the last known license.
        var licenseChanged = ClientLicenseId != Guid.Empty && _lastTemporarySkipClientLicenseId != ClientLicenseId;
        var observatoryChanged = _lastTemporarySkipObservatoryId != ObservatoryId;
        var equipmentChanged = _lastTemporarySkipEquipmentId != EquipmentId;

        var scopeChanged = licenseChanged || observatoryChanged || equipmentChanged;
        if (licenseChanged)
        {
            _lastTemporarySkipClientLicenseId = ClientLicenseId;
        }

        // Observatory and equipment are always recorded, null included, so going from a value to
        // null counts as a scope change and the forced refresh clears the list.
        _lastTemporarySkipObservatoryId = ObservatoryId;
        _lastTemporarySkipEquipmentId = EquipmentId;

        await RefreshTemporarilySkippedTargetsAsync(scopeChanged);
    }

    /// <summary>
    /// The dialog opens in its loading state with the previous target and history cleared, so an
    /// earlier target's content is never shown while loading.
    /// </summary>
    private async Task OpenTargetCardAsync()
    {
        if (!CurrentTargetId.HasValue)
            return;

        _targetCardDialogVisible = true;
        _isLoadingTargetCard = true;
        _targetCardTarget = null;
        _targetCardImageHistory = null;

        try
        {
            // The three requests run concurrently. If any one throws, WhenAll throws, the single
            // catch toast shows, and the dialog shows "not available".
            var targetTask = ScheduledTargetService.GetScheduledTargetByIdAsync(CurrentTargetId.Value);
            var imagesTask = CapturedImageService.GetByTargetAsync(CurrentTargetId.Value);
            var microThumbnailsTask = CapturedImageService.GetMicroThumbnailsForTargetAsync(CurrentTargetId.Value);
            await Task.WhenAll(targetTask, imagesTask, microThumbnailsTask);

            _targetCardTarget = await targetTask;
            var capturedImages = await imagesTask;
            var microThumbnails = await microThumbnailsTask;

            // Micro thumbnails fill only images that lack one, matched by image id, and the
            // returned image objects are changed in place before conversion.
            if (capturedImages != null && microThumbnails != null)
            {
                foreach (var image in capturedImages)
                {
                    if (string.IsNullOrEmpty(image.MicroThumbnailBase64) &&
                        microThumbnails.TryGetValue(image.Id, out var microBase64))
                    {
                        image.MicroThumbnailBase64 = microBase64;
                    }
                }
            }

            _targetCardImageHistory = capturedImages?.ToImageHistoryItems();

            // A missing target is only a warning, and the dialog stays open with its fallback
            // text.
            if (_targetCardTarget == null)
            {
                NotificationService.ShowToast(EToastType.Warning, "Target not found", "Session Status", 5000);
            }
        }
        catch
        {
            NotificationService.ShowToast(EToastType.Danger, "Failed to load target card", "Session Status", 5000);
        }
        finally
        {
            _isLoadingTargetCard = false;
        }
    }

    private async Task HandleTargetCardEditAsync(ScheduledTargetDto target)
    {
        _editTargetDialogTarget = target;
        _editTargetDialogVisible = true;
        await Task.CompletedTask;
    }

    /// <summary>
    /// Keeping the edit target in step means reopening the editor shows the saved values. The
    /// forced refresh picks up any change to skip state right away.
    /// </summary>
    private async Task HandleEditTargetDialogUpdatedAsync(ScheduledTargetDto updatedTarget)
    {
        _targetCardTarget = updatedTarget;
        _editTargetDialogTarget = updatedTarget;

        var capturedImages = await CapturedImageService.GetByTargetAsync(updatedTarget.Id);
        var microThumbnails = await CapturedImageService.GetMicroThumbnailsForTargetAsync(updatedTarget.Id);
        if (capturedImages != null && microThumbnails != null)
        {
            foreach (var image in capturedImages)
            {
                if (string.IsNullOrEmpty(image.MicroThumbnailBase64) &&
                    microThumbnails.TryGetValue(image.Id, out var microBase64))
                {
                    image.MicroThumbnailBase64 = microBase64;
                }
            }
        }

        _targetCardImageHistory = capturedImages?.ToImageHistoryItems();
        await RefreshTemporarilySkippedTargetsAsync(forceRefresh: true);
    }

    private Task HandleEditTargetDialogCanceledAsync()
    {
        _editTargetDialogTarget = null;
        return Task.CompletedTask;
    }

    private async Task HandleTargetCardUpdatedAsync(ScheduledTargetDto target)
    {
        // A null target only clears the card, and the skip list is still refreshed.
        _targetCardTarget = target;
        if (_targetCardTarget != null)
        {
            var capturedImages = await CapturedImageService.GetByTargetAsync(_targetCardTarget.Id);
            var microThumbnails = await CapturedImageService.GetMicroThumbnailsForTargetAsync(_targetCardTarget.Id);
            if (capturedImages != null && microThumbnails != null)
            {
                foreach (var image in capturedImages)
                {
                    if (string.IsNullOrEmpty(image.MicroThumbnailBase64) &&
                        microThumbnails.TryGetValue(image.Id, out var microBase64))
                    {
                        image.MicroThumbnailBase64 = microBase64;
                    }
                }
            }

            _targetCardImageHistory = capturedImages?.ToImageHistoryItems();
        }

        await RefreshTemporarilySkippedTargetsAsync(forceRefresh: true);
    }

    private async Task HandleTargetCardDeleteAsync(Guid targetId)
    {
        try
        {
            var deleted = await ScheduledTargetService.DeleteScheduledTargetAsync(targetId);
            // A false result is reported as not found, and the card stays open.
            if (!deleted)
            {
                NotificationService.ShowToast(EToastType.Warning, "Target not found", "Session Status", 5000);
                return;
            }
            NotificationService.ShowToast(EToastType.Success, "Target deleted", "Session Status", 5000);
            // The deleted target may have been in the skip list, hence the forced refresh.
            _targetCardDialogVisible = false;
            _targetCardTarget = null;
            _targetCardImageHistory = null;
            await RefreshTemporarilySkippedTargetsAsync(forceRefresh: true);
        }
        catch
        {
            NotificationService.ShowToast(EToastType.Danger, "Failed to delete target", "Session Status", 5000);
        }
    }

    private Task HandleTargetCardViewSessionsAsync(Guid targetId)
    {
        NavigationManager.NavigateTo($"/scheduler/target/{targetId}");
        return Task.CompletedTask;
    }

    private Task HandleTargetCardViewCapturesAsync(ScheduledTargetDto target)
    {
        _capturedImagesTargetId = target.Id;
        _capturedImagesTargetName = target.Name;
        _capturedImagesDialogVisible = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Closing the dialog resets the id to Guid.Empty and clears the name, so the next open does
    /// not start on the previous target.
    /// </summary>
    private Task OnCapturedImagesDialogVisibleChanged(bool isVisible)
    {
        _capturedImagesDialogVisible = isVisible;
        if (!isVisible)
        {
            _capturedImagesTargetId = Guid.Empty;
            _capturedImagesTargetName = string.Empty;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Only one refresh runs at a time. A call made while one is in flight returns at once, even
    /// with forceRefresh, and does not wait for the running one.
    /// </summary>
    private async Task RefreshTemporarilySkippedTargetsAsync(bool forceRefresh)
    {
        if (_isRefreshingTemporarySkips)
            return;

        var nowUtc = DateTime.UtcNow;
        // Unless forced, refreshes are throttled to one per 30 s. With the last refresh at t, a
        // call at t+20 s returns and a call at t+30 s fetches. The DateTime.MinValue start value
        // makes the first call always fetch.
        if (!forceRefresh && nowUtc - _lastTemporarySkipRefreshUtc < TemporarySkipRefreshInterval)
            return;

        _isRefreshingTemporarySkips = true;
        try
        {
            // Both ids are required even though only EquipmentId goes to the service. The empty
            // result is timestamped too, so it is throttled like a real fetch.
            if (!ObservatoryId.HasValue || !EquipmentId.HasValue)
            {
                _temporarilySkippedTargets.Clear();
                _lastTemporarySkipRefreshUtc = nowUtc;
                return;
            }

            var skippedTargets = await ScheduledTargetService.GetTemporarilySkippedTargetsByEquipmentAsync(
                EquipmentId.Value,
                take: 25);
            // The list is replaced only after the await succeeds, so a failed fetch leaves the
            // previous entries on screen. The timestamp is not advanced on failure, so the next
            // parameter set tries again.
            _temporarilySkippedTargets.Clear();
            _temporarilySkippedTargets.AddRange(skippedTargets);
            _lastTemporarySkipRefreshUtc = nowUtc;
        }
        catch
        {
            // Ignore polling failures for this secondary status block.
        }
        finally
        {
            _isRefreshingTemporarySkips = false;
        }
    }

    /// <summary>
    /// One flag covers every row. The markup disables all Unskip buttons while a clear runs, and
    /// repeat clicks return.
    /// </summary>
    private async Task ClearTemporarySkipAsync(Guid targetId)
    {
        if (_isClearingTemporarySkip)
            return;

        _isClearingTemporarySkip = true;
        try
        {
            var target = await ScheduledTargetService.ClearTemporarySkipAsync(targetId);
            // The open card is replaced only when it shows the same target, so the card never
            // switches to another target.
            if (_targetCardTarget?.Id == target.Id)
            {
                _targetCardTarget = target;
            }

            NotificationService.ShowToast(
                EToastType.Success,
                $"Target '{target.Name}' unskipped",
                "Session Status",
                5000);

            // This bypasses the 30 s throttle so the unskipped row disappears at once.
            await RefreshTemporarilySkippedTargetsAsync(forceRefresh: true);
        }
        catch
        {
            NotificationService.ShowToast(EToastType.Danger, "Failed to clear temporary skip", "Session Status", 5000);
        }
        finally
        {
            _isClearingTemporarySkip = false;
        }
    }

    private static string FormatAutofocusFailureReason(string? failureReason)
    {
        if (string.IsNullOrWhiteSpace(failureReason))
            return "Autofocus failed";

        // The code is compared ignoring case. Any other reason is shown as it is.
        return failureReason.Equals("STARHFR", StringComparison.OrdinalIgnoreCase)
            ? "Autofocus validation failed"
            : failureReason;
    }

    private string FormatTemporarySkipUntil(DateTime utc)
    {
        var normalized = NormalizeUtc(utc);
        return TimezoneHelper.FormatForDisplay(normalized, ObservatoryTimezone, includeSeconds: true);
    }

    /// <summary>
    /// Local and Unspecified values are relabelled as UTC without shifting the clock time, which
    /// treats every input as already being UTC.
    /// </summary>
    private static DateTime NormalizeUtc(DateTime value)
    {
        return value.Kind == DateTimeKind.Utc ? value : DateTime.SpecifyKind(value, DateTimeKind.Utc);
    }

    private string GetFilterColor(string? filter)
    {
        return filter?.ToUpperInvariant() switch
        {
            "LUM" or "LUMINANCE" or "L" => "bg-gray-400",
            "RED" or "R" => "bg-red-500",
            "GREEN" or "G" => "bg-green-500",
            "BLUE" or "B" => "bg-blue-500",
            "HA" or "H-ALPHA" or "HALPHA" => "bg-red-700",
            "OIII" or "O3" => "bg-teal-500",
            "SII" or "S2" => "bg-orange-500",
            _ => "bg-purple-500"
        };
    }

    private static string GetOperationIcon(string? type)
    {
        return type?.ToLowerInvariant() switch
        {
            "autofocus" => "AF",
            "platesolve" => "PS",
            "slew" => "Slew",
            "exposure" => "Exp",
            "filter" => "Filter",
            _ => "Op"
        };
    }

    /// <summary>
    /// The mm:ss format shows only the minute and second components, so 125 s becomes "02:05".
    /// </summary>
    private string FormatExposureProgress()
    {
        if (ExposureDurationSeconds.HasValue && ExposureElapsedSeconds.HasValue)
        {
            var elapsed = TimeSpan.FromSeconds(ExposureElapsedSeconds.Value);
            var total = TimeSpan.FromSeconds(ExposureDurationSeconds.Value);
            return $"{elapsed:mm\\:ss}/{total:mm\\:ss}";
        }
        return "Exposing";
    }

    /// <summary>
    /// Each part is truncated toward zero, so 5.5 hours becomes "05h30m00.0s".
    /// </summary>
    private static string FormatRA(double hours)
    {
        var h = (int)hours;
        var m = (int)((hours - h) * 60);
        var s = ((hours - h) * 60 - m) * 60;
        return $"{h:00}h{m:00}m{s:00.0}s";
    }

    private static string FormatDec(double degrees)
    {
        // The sign is taken before Abs, so -0.5 becomes "-00°30'00.0\"".
        var sign = degrees >= 0 ? "+" : "-";
        degrees = Math.Abs(degrees);
        var d = (int)degrees;
        var m = (int)((degrees - d) * 60);
        var s = ((degrees - d) * 60 - m) * 60;
        return $"{sign}{d:00}°{m:00}'{s:00.0}\"";
    }

    /// <summary>
    /// Unknown states pass through unchanged.
    /// </summary>
    private static string GetCoverStateDisplay(string state)
    {
        return state switch
        {
            "NeitherOpenNorClosed" => "Partial",
            "Moving" => "Moving...",
            _ => state ?? ""
        };
    }

    /// <summary>
    /// A whitespace-only value counts as missing, and CurrentFilter is preferred.
    /// </summary>
    private string? GetDisplayedFilter()
    {
        if (!string.IsNullOrWhiteSpace(CurrentFilter))
            return CurrentFilter;

        return string.IsNullOrWhiteSpace(SelectedFilter) ? null : SelectedFilter;
    }

    private SequenceSummary? BuildSequenceSummary()
    {
        // A summary exists only when a sequence is loaded or running. The checks go finished, then
        // running, then node present, so a finished scheduler node wins over a running one.
        if (!SequenceControlHelper.HasLoadedSequence(SequenceName, SequenceTree) && IsSequenceRunning != true)
            return null;

        var hasAmNode = SequenceControlHelper.TryGetAstroManagerSchedulerNode(SequenceTree, out _);
        var amFinished = SequenceControlHelper.IsAstroManagerSchedulerFinished(SequenceTree);
        var amRunning = SequenceControlHelper.IsAstroManagerSchedulerRunning(SequenceTree);

        if (amFinished)
            return new SequenceSummary("AM completed", "border-cyan-200 bg-cyan-50 text-cyan-700 dark:border-cyan-900/70 dark:bg-cyan-950/40 dark:text-cyan-300");

        if (amRunning)
            return new SequenceSummary("AM running", "border-emerald-200 bg-emerald-50 text-emerald-700 dark:border-emerald-900/70 dark:bg-emerald-950/40 dark:text-emerald-300");

        if (hasAmNode)
            return new SequenceSummary("AM not started", "border-gray-200 bg-white text-gray-600 dark:border-gray-700 dark:bg-gray-800/70 dark:text-gray-300");

        // This is for a tree or sequence name without the node found by
        // TryGetAstroManagerSchedulerNode.
        if (SequenceTree?.RootNodes?.Any() == true || !string.IsNullOrWhiteSpace(SequenceTree?.SequenceName))
            return new SequenceSummary("AM not in Seq", "border-violet-200 bg-violet-50 text-violet-700 dark:border-violet-900/70 dark:bg-violet-950/40 dark:text-violet-300");

        return new SequenceSummary("AM not started", "border-gray-200 bg-white text-gray-600 dark:border-gray-700 dark:bg-gray-800/70 dark:text-gray-300");
    }

    /// <summary>
    /// Counts reported on the tree take precedence, and a zero falls back to the node walk. For
    /// example, TotalItems 0 with one root holding three children gives TotalCount 4, since
    /// containers count too. FailedCount always comes from the walk. Because the two sources can
    /// mix, completed may exceed total, which is why callers clamp with Math.Min.
    /// </summary>
    private SequenceTreeStats GetSequenceTreeStats()
    {
        var stats = new SequenceTreeStats
        {
            TotalCount = SequenceTree?.TotalItems ?? 0,
            CompletedCount = SequenceTree?.CompletedItems ?? 0
        };

        if (SequenceTree?.RootNodes is not { Count: > 0 })
            return stats;

        foreach (var node in SequenceTree.RootNodes)
        {
            CountNode(node, stats);
        }

        if (stats.TotalCount == 0)
        {
            stats.TotalCount = stats.CountedNodes;
        }

        if (stats.CompletedCount == 0)
        {
            stats.CompletedCount = stats.CompletedStateCount;
        }

        return stats;
    }

    /// <summary>
    /// This recurses once per tree level. Null children count as none. Statuses not listed add only
    /// to CountedNodes.
    /// </summary>
    private static void CountNode(SequenceTreeNodeDto node, SequenceTreeStats stats)
    {
        stats.CountedNodes++;
        switch (node.Status)
        {
            case SequenceItemStatus.Completed:
                stats.CompletedStateCount++;
                break;
            case SequenceItemStatus.Running:
                stats.RunningCount++;
                break;
            case SequenceItemStatus.Failed:
                stats.FailedCount++;
                break;
            case SequenceItemStatus.Pending:
                stats.PendingCount++;
                break;
        }

        foreach (var child in node.Children ?? Enumerable.Empty<SequenceTreeNodeDto>())
        {
            CountNode(child, stats);
        }
    }

    private string? GetSequenceProgressLabel()
    {
        var stats = GetSequenceTreeStats();
        return stats.TotalCount > 0
            ? $"{Math.Min(stats.CompletedCount, stats.TotalCount)}/{stats.TotalCount} sequence"
            : null;
    }

    /// <summary>
    /// This returns 0 for a missing or non-positive plan. The clamp caps overshoot, so 12/10 gives
    /// 100, while 7/20 gives 35.
    /// </summary>
    private double GetExposureProgressPercentage()
    {
        if (!ExposuresCompleted.HasValue || !ExposuresPlanned.HasValue || ExposuresPlanned.Value <= 0)
            return 0;

        return Math.Clamp(ExposuresCompleted.Value / (double)ExposuresPlanned.Value * 100d, 0, 100);
    }

    /// <summary>
    /// Exposure progress wins whenever it is above zero. Sequence progress is used only when it is
    /// zero, which includes 0 completed of a positive plan. For example, 0/20 exposures with 3 of
    /// 12 sequence items gives 25.
    /// </summary>
    private double GetPrimaryProgressPercentage()
    {
        var exposurePercentage = GetExposureProgressPercentage();
        if (exposurePercentage > 0)
            return exposurePercentage;

        var sequenceStats = GetSequenceTreeStats();
        return sequenceStats.TotalCount > 0
            ? Math.Clamp((double)Math.Min(sequenceStats.CompletedCount, sequenceStats.TotalCount) / sequenceStats.TotalCount * 100d, 0, 100)
            : 0;
    }

    private string? GetPrimaryProgressLabel()
    {
        if (ExposuresCompleted.HasValue && ExposuresPlanned.HasValue && ExposuresPlanned.Value > 0)
        {
            // A positive plan always selects the exposure label, even at 0 completed.
            return $"{ExposuresCompleted} / {ExposuresPlanned} ({Math.Round(GetExposureProgressPercentage())}%)";
        }

        var sequenceStats = GetSequenceTreeStats();
        return sequenceStats.TotalCount > 0
            ? $"{Math.Min(sequenceStats.CompletedCount, sequenceStats.TotalCount)} / {sequenceStats.TotalCount} ({Math.Round(GetPrimaryProgressPercentage())}%)"
            : null;
    }

    /// <summary>
    /// The output has the form "5/12 | AM running | 2 issues". A null return hides the Open Tree
    /// button.
    /// </summary>
    private string? GetSequenceInfoTagLabel()
    {
        if (SequenceStatusSummary is null && SequenceTree is null && string.IsNullOrWhiteSpace(SequenceName) && IsSequenceRunning != true)
            return null;

        var parts = new List<string>();

        var stats = GetSequenceTreeStats();
        if (stats.TotalCount > 0)
        {
            parts.Add($"{Math.Min(stats.CompletedCount, stats.TotalCount)}/{stats.TotalCount}");
        }

        if (!string.IsNullOrWhiteSpace(SequenceStatusSummary?.Label))
        {
            parts.Add(SequenceStatusSummary!.Label);
        }

        if (SequenceFailedCount > 0)
        {
            parts.Add(SequenceFailedCount == 1 ? "1 issue" : $"{SequenceFailedCount} issues");
        }

        return parts.Count > 0 ? string.Join(" | ", parts) : null;
    }

    private string GetSequenceInfoTagClass()
    {
        // Any failed node overrides the summary's colour with red.
        var accentClass = SequenceFailedCount > 0
            ? "border-red-200 bg-red-50 text-red-700 dark:border-red-900/70 dark:bg-red-950/40 dark:text-red-300"
            : SequenceStatusSummary?.CssClass ?? "border-gray-200 bg-white text-gray-600 dark:border-gray-700 dark:bg-gray-800/70 dark:text-gray-300";

        return $"inline-flex w-full flex-wrap items-center justify-between gap-x-3 gap-y-1 rounded-xl border px-3 py-2 text-left text-xs font-semibold transition hover:opacity-90 {accentClass}";
    }

    private void OpenSequenceTreeDialog()
    {
        _sequenceTreeDialogVisible = true;
    }

    /// <summary>
    /// This is a no-op without a delegate or with an empty license. A throw from the parent's
    /// handler becomes a toast.
    /// </summary>
    private async Task RefreshSequenceStatusAsync()
    {
        if (!OnRefreshSequenceStatus.HasDelegate || ClientLicenseId == Guid.Empty)
            return;

        try
        {
            await OnRefreshSequenceStatus.InvokeAsync(ClientLicenseId);
        }
        catch
        {
            NotificationService.ShowToast(EToastType.Danger, "Failed to refresh sequence status", "Session Status", 5000);
        }
    }

    /// <summary>
    /// The text is trimmed and tried against the patterns in order. "Waiting until 22:15" gives
    /// UntilLabel "22:15". "Waiting 5 min: clouds" gives Reason "clouds". "Waiting 5 minutes" gives
    /// Reason "5 min". "Safety pause 10 min: unsafe" gives "10 min: unsafe". Any other text
    /// containing "wait" in any case is used whole as the reason. A non-null result hides the plain
    /// current-operation box in the markup.
    /// </summary>
    private static WaitDetails? ParseWaitDetails(string? operation)
    {
        if (string.IsNullOrWhiteSpace(operation))
            return null;

        var waitUntilMatch = WaitUntilRegex.Match(operation.Trim());
        if (waitUntilMatch.Success)
        {
            return new WaitDetails(waitUntilMatch.Groups["until"].Value.Trim(), null);
        }

        var waitReasonMatch = WaitReasonRegex.Match(operation.Trim());
        if (waitReasonMatch.Success)
        {
            var minutes = waitReasonMatch.Groups["minutes"].Value.Trim();
            var reason = waitReasonMatch.Groups["reason"].Value.Trim();
            // A bare minutes wait gets the minutes as its reason, so the chip is not left empty.
            if (!string.IsNullOrWhiteSpace(minutes) && string.IsNullOrWhiteSpace(reason))
                reason = $"{minutes} min";

            return new WaitDetails(null, reason);
        }

        // The reason group is required here, so "Safety pause 10 min" does not match. It contains
        // no "wait" either, so it returns null and shows as a plain operation.
        var safetyPauseMatch = SafetyPauseRegex.Match(operation.Trim());
        if (safetyPauseMatch.Success)
        {
            var minutes = safetyPauseMatch.Groups["minutes"].Value.Trim();
            var reason = safetyPauseMatch.Groups["reason"].Value.Trim();
            var details = string.IsNullOrWhiteSpace(minutes)
                ? reason
                : $"{minutes} min: {reason}";
            return new WaitDetails(null, details);
        }

        if (!operation.Contains("wait", StringComparison.OrdinalIgnoreCase))
            return null;

        return new WaitDetails(null, operation.Trim());
    }

    private static string GetStatusChipClass(string colorClass)
    {
        return $"inline-flex items-center rounded-full border px-2 py-0.5 text-[10px] font-semibold {colorClass}";
    }

    /// <summary>
    /// Leading zero units are dropped, so 125.5 becomes "+2' 05.5\"".
    /// </summary>
    private string FormatArcsecToDMS(double arcsec)
    {
        var sign = arcsec >= 0 ? "+" : "-";
        arcsec = Math.Abs(arcsec);

        var d = (int)(arcsec / 3600.0);
        var m = (int)((arcsec % 3600) / 60.0);
        var s = arcsec % 60.0;

        if (d > 0)
            return $"{sign}{d}° {m:00}' {s:00.0}\"";

        if (m > 0)
            return $"{sign}{m}' {s:00.0}\"";

        return $"{sign}{s:0.0}\"";
    }

    /// <summary>
    /// Degrees and minutes always appear zero-padded, so 3725.5 becomes "+ 01° 02' 05.5\"".
    /// </summary>
    private string FormatArcsecConsistent(double arcsec)
    {
        var sign = arcsec >= 0 ? "+ " : "- ";
        arcsec = Math.Abs(arcsec);

        var d = (int)(arcsec / 3600.0);
        var m = (int)((arcsec % 3600) / 60.0);
        var s = arcsec % 60.0;

        return $"{sign}{d:00}° {m:00}' {s:00.0}\"";
    }

    /// <summary>
    /// Each axis is signed and split on its own, using the same layout as FormatArcsecConsistent.
    /// </summary>
    private string FormatSeparation(double raArcsec, double decArcsec)
    {
        var raSign = raArcsec >= 0 ? "+ " : "- ";
        var decSign = decArcsec >= 0 ? "+ " : "- ";

        raArcsec = Math.Abs(raArcsec);
        decArcsec = Math.Abs(decArcsec);

        var rad = (int)(raArcsec / 3600.0);
        var ram = (int)((raArcsec % 3600) / 60.0);
        var ras = raArcsec % 60.0;

        var decd = (int)(decArcsec / 3600.0);
        var decm = (int)((decArcsec % 3600) / 60.0);
        var decs = decArcsec % 60.0;

        return $"RA {raSign}{rad:00}° {ram:00}' {ras:00.0}\" / DEC {decSign}{decd:00}° {decm:00}' {decs:00.0}\"";
    }

    private string GetCloudCoverColor(double cloudCover)
    {
        return cloudCover switch
        {
            < 25 => "text-green-600",
            < 50 => "text-yellow-600",
            < 75 => "text-orange-600",
            _ => "text-red-600 font-medium"
        };
    }

    /// <summary>
    /// The bounds are inclusive, so 0.6 is green and 0.61 is yellow.
    /// </summary>
    private string GetGuidingRmsClass(double rms)
    {
        return rms switch
        {
            <= 0.6 => "text-green-600",
            <= 1.0 => "text-yellow-600",
            <= 1.5 => "text-orange-500",
            _ => "text-red-600"
        };
    }

    private string GetCoolerPowerClass(double power)
    {
        return power switch
        {
            >= 90 => "text-red-600",
            >= 75 => "text-orange-500",
            _ => "text-gray-500"
        };
    }

    private DateTime ToDisplayTime(DateTime inputTime)
    {
        return TimezoneHelper.ToDisplayTime(inputTime, ObservatoryTimezone);
    }

    public class OperationResult
    {
        public bool Success { get; set; }
        public string? Type { get; set; } = "";
        public string Message { get; set; } = "";
        public DateTime Time { get; set; }
    }
}
