/*
 * Keeps the client status dashboard's per-client view state and turns raw status values into
 * display text and Tailwind classes. Caches and in-flight sets keyed by Guid hold equipment,
 * weather history and astronomical data. Each HashSet sits beside the dictionary it guards.
 * Scheduler modes follow a two-level lookup: a local override dictionary is checked first, then
 * the client's reported status. Changing a mode writes to both and re-renders. Time helpers show
 * recent events as relative ages and older ones in the selected client's observatory timezone
 * through ConvertToDisplayTime.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Astronomy.Interfaces;
using Blazor.Services.Api.Client;
using Blazor.Services.Api.Client.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Core.Scheduler;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Charts;

namespace Blazor.UI.RCL.Components.Client;

public partial class ClientStatusDashboard : ApplicationComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Blazor fills these [Inject] properties after construction, and default! only silences
    /// nullable warnings, so none of them can be used from a constructor.
    /// </summary>
    [Inject] private IEquipmentApiService EquipmentService { get; set; } = default!;
    [Inject] private IAstronomyApiService AstronomyService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private Blazor.Model.SessionData.SessionData SessionData { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private IClientConfigurationApiService ClientConfigService { get; set; } = default!;
    [Inject] private ISchedulerConfigurationApiService SchedulerConfigService { get; set; } = default!;
    [Inject] private IClientStatusSignalRService SignalRService { get; set; } = default!;
    [Inject] private INotificationEventService NotificationService { get; set; } = default!;
    [Inject] private SchedulerDashboardStateService DashboardStateService { get; set; } = default!;
    [Inject] private IRemoteCommandApiService CommandService { get; set; } = default!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    private List<SchedulerConfigurationDto> _schedulerConfigurations = new();

    // Per-client state for inputs and equipment data
    private Dictionary<Guid, ClientInputState> _clientStates = new();
    private Dictionary<Guid, EquipmentDto> _equipmentCache = new();
    private Dictionary<Guid, string> _manualFilterSelections = new();
    private HashSet<Guid> _savingManualFilters = new();

    // Weather history cache for forecast charts
    private Dictionary<Guid, List<WeatherDataPointDto>> _weatherHistoryCache = new();
    /// <summary>
    /// Paired with _weatherHistoryCache: a Guid sits here while its history is loading, apart from
    /// any cached result.
    /// </summary>
    private HashSet<Guid> _loadingWeatherHistory = new();

    // Astronomical data cache for moon/sun position charts
    private Dictionary<Guid, AstronomicalData> _astronomicalDataCache = new();
    /// <summary>
    /// Paired with _astronomicalDataCache in the same way as the weather loading set.
    /// </summary>
    private HashSet<Guid> _loadingAstronomicalData = new();
    private bool _imageInfoCollapsed = true; // Default collapsed
    /// <summary>
    /// A single permit (1, 1) lets only one rich-status refresh hold the lock at a time.
    /// </summary>
    private readonly SemaphoreSlim _selectedClientRichStatusRefreshLock = new(1, 1);
    /// <summary>
    /// Starts at DateTime.MinValue, so the time elapsed since it is larger than any refresh
    /// interval.
    /// </summary>
    private DateTime _lastSelectedClientRichStatusRefreshUtc = DateTime.MinValue;
    /// <summary>
    /// Sets the spacing for selected-client rich status refreshes to 20 seconds.
    /// </summary>
    private static readonly TimeSpan SelectedClientRichStatusRefreshInterval = TimeSpan.FromSeconds(20);
    private double _imageZoom = 1.0; // Image zoom level (1.0 = 100%)
    private HashSet<Guid> _expandedAfHistoryClients = new(); // Track which clients have expanded autofocus history
    private HashSet<string> _expandedAfReportGraphs = new(); // Track which autofocus report graphs are expanded (format: "clientLicenseId_reportIndex")
    private bool _showObservatoryTime = true; // Toggle between observatory time and local time
    private DateTime _currentClockTime = DateTime.UtcNow;

    // Track last operation results per client
    private readonly Dictionary<Guid, OperationResult> _lastOperationResults = new();

    /// <summary>
    /// Overrides written by OnSchedulerModeChanged. GetClientSchedulerMode checks these before the
    /// client's own status.
    /// </summary>
    private Dictionary<Guid, SchedulerMode> _clientSchedulerModes = new(); // Store scheduler mode for each client

    // Track failed commands that have already shown toast
    private readonly HashSet<Guid> _shownFailedCommandToasts = new();

    // Helper class for input state
    private class ClientInputState
    {
        /// <summary>
        /// New input states start with a -20.0 target until the user changes it.
        /// </summary>
        public double CameraTargetTemp { get; set; } = -20.0;
        public string SelectedFilter { get; set; } = "";

        // Slew position
        public double SlewRaHours { get; set; }
        public double SlewDec { get; set; }

        // Focuser position
        public int FocuserTargetPosition { get; set; }

        // Rotator position
        public double RotatorTargetAngle { get; set; }

        // Exposure
        public double ExposureTime { get; set; } = 10.0;

        // Sequence files
        public List<SequenceFileInfo> SequenceFiles { get; set; }
        public string SequenceFolder { get; set; }
        public bool IsLoadingSequenceFiles { get; set; }
        public string? SequenceStatusMessage { get; set; }
        public bool SequenceStatusIsError { get; set; }

        // Sequence file tree navigation
        public bool IsSequenceTreeExpanded { get; set; }
        public bool IsLoadingSequenceTree { get; set; }
        public SequenceTreeDto? SequenceTree { get; set; }
        public string? SelectedSequenceFilePath { get; set; }

        // Equipment expanded state
        public bool IsEquipmentExpanded { get; set; } = true;
    }

    // Helper class for sequence file info
    private class SequenceFileInfo
    {
        public string FullPath { get; set; } = "";
        public string FileName { get; set; } = "";
        public string RelativePath { get; set; } = "";
        public DateTime LastModified { get; set; }
        /// <summary>
        /// The "g" format gives short date plus short time in the current culture, so an entry
        /// reads like "Deep/M31.json (&lt;short date&gt; &lt;short time&gt;)".
        /// </summary>
        public string DisplayName => $"{RelativePath} ({LastModified:g})";
    }

    // Helper class for operation results
    private class OperationResult
    {
        public bool Success { get; set; }
        public string Type { get; set; } = "";
        public string Message { get; set; } = "";
        public DateTime Time { get; set; }
    }

    // Helper class for image chart data points
    private class ImageChartDataPoint
    {
        public int Index { get; set; }
        public int OriginalIndex { get; set; }
        public double? HFR { get; set; }
        public int? Stars { get; set; }
        public bool IsHighlighted { get; set; }
        public string Time { get; set; } = "";
    }

    /// <summary>
    /// Sent and Running share the blue classes, and Completed and Failed get green and red.
    /// Cancelled, Timeout and any value not listed all fall back to the same gray pair.
    /// </summary>
    private string GetCommandStatusClass(RemoteCommandStatus status)
    {
        return status switch
        {
            RemoteCommandStatus.Pending => "bg-yellow-200 text-yellow-800",
            RemoteCommandStatus.Sent => "bg-blue-200 text-blue-800",
            RemoteCommandStatus.Running => "bg-blue-200 text-blue-800",
            RemoteCommandStatus.Completed => "bg-green-200 text-green-800",
            RemoteCommandStatus.Failed => "bg-red-200 text-red-800",
            RemoteCommandStatus.Cancelled => "bg-gray-200 text-gray-800",
            RemoteCommandStatus.Timeout => "bg-gray-200 text-gray-800",
            _ => "bg-gray-200 text-gray-800"
        };
    }

    /// <summary>
    /// SpecifyKind relabels a Local or Unspecified value as UTC without shifting the clock, so the
    /// input is taken to already hold UTC. A future time gives a negative diff and shows "just
    /// now". The casts truncate: 90 s is 1.5 minutes and reads "1m ago", and 23.9 h reads "23h
    /// ago". At 24 h or more it falls through to an absolute date and time.
    /// </summary>
    private string GetTimeAgo(DateTime time)
    {
        // Ensure UTC timezone
        var utcTime = time.Kind == DateTimeKind.Utc ? time : DateTime.SpecifyKind(time, DateTimeKind.Utc);
        var now = DateTime.UtcNow;
        var diff = now - utcTime;

        if (diff.TotalSeconds < 0) return "just now";
        if (diff.TotalSeconds < 60) return $"{(int)diff.TotalSeconds}s ago";
        if (diff.TotalMinutes < 60) return $"{(int)diff.TotalMinutes}m ago";
        if (diff.TotalHours < 24) return $"{(int)diff.TotalHours}h ago";

        // For older times, show in local observatory time with date
        var localTime = ConvertToDisplayTime(utcTime, GetSelectedClientObservatoryTimezone());
        return $"{localTime.ToShortDateString()} {localTime.ToShortTimeString()}";
    }

    /// <summary>
    /// Maps a filter name to a Tailwind CSS background color class for the colored circle indicator.
    /// </summary>
    private string GetFilterColor(string filter)
    {
        // Matching is case-insensitive because the name is uppercased first, so "ha", "Ha" and
        // "HA" all map to bg-red-600. A null filter makes the switch input null, which matches no
        // string pattern and gets the purple default, as does any unknown name.
        return filter?.ToUpperInvariant() switch
        {
            "LUMA" or "LUMINANCE" or "L" => "bg-gray-400",
            "RED" or "R" => "bg-red-500",
            "GREEN" or "G" => "bg-green-500",
            "BLUE" or "B" => "bg-blue-500",
            "HA" or "H-ALPHA" or "HALPHA" => "bg-red-600",
            "OIII" or "O3" => "bg-teal-500",
            "SII" or "S2" => "bg-rose-600",
            _ => "bg-purple-500"
        };
    }

    /// <summary>
    /// Maps a filter name to a Tailwind CSS badge classes.
    /// </summary>
    private string GetFilterBadgeClass(string filter)
    {
        // Uses the same name groups as GetFilterColor but one shade darker with white text. Keep
        // the two switches in step when adding a filter.
        return filter?.ToUpperInvariant() switch
        {
            "LUMA" or "LUMINANCE" or "L" => "bg-gray-600 text-white",
            "RED" or "R" => "bg-red-600 text-white",
            "GREEN" or "G" => "bg-green-600 text-white",
            "BLUE" or "B" => "bg-blue-600 text-white",
            "HA" or "H-ALPHA" or "HALPHA" => "bg-red-700 text-white",
            "OIII" or "O3" => "bg-teal-600 text-white",
            "SII" or "S2" => "bg-rose-700 text-white",
            _ => "bg-purple-600 text-white"
        };
    }

    /// <summary>
    /// Optional fields are added only when present, and the capture time is always added last. The
    /// parts are joined with newlines, so an image with only a file name and HFR 2.345 gives
    /// "name", "HFR: 2.35" and "Captured: …" on three lines.
    /// </summary>
    private string BuildImageTooltip(ImageHistoryItemDto img)
    {
        var parts = new List<string>();

        if (!string.IsNullOrEmpty(img.FileName))
            parts.Add(img.FileName);

        if (!string.IsNullOrEmpty(img.Filter))
            parts.Add($"Filter: {img.Filter}");

        if (img.ExposureTime.HasValue)
            parts.Add($"Exposure: {img.ExposureTime.Value}s");

        if (img.HFR.HasValue)
            parts.Add($"HFR: {img.HFR.Value:F2}");

        if (img.DetectedStars.HasValue)
            parts.Add($"Stars: {img.DetectedStars.Value}");

        if (img.Gain.HasValue)
            parts.Add($"Gain: {img.Gain.Value}");

        if (img.CameraTemp.HasValue)
            parts.Add($"Temp: {img.CameraTemp.Value:F1}°C");

        if (!string.IsNullOrEmpty(img.TargetName))
            parts.Add($"Target: {img.TargetName}");

        // Convert UTC to observatory time
        var localTime = ConvertToDisplayTime(img.CapturedAt, GetSelectedClientObservatoryTimezone());
        parts.Add($"Captured: {localTime:g}");

        return string.Join("\n", parts);
    }

    /// <summary>
    /// Splits decimal hours into sexagesimal parts by truncation. 12.345 gives hours 12, then 0.345
    /// × 60 = 20.7 gives minutes 20, then 0.7 × 60 = 42.0 seconds, so the result is "12h 20m
    /// 42.0s".
    /// </summary>
    private string FormatRA(double ra)
    {
        var hours = (int)ra;
        var minutes = (int)((ra - hours) * 60);
        var seconds = ((ra - hours) * 60 - minutes) * 60;
        return $"{hours}h {minutes}m {seconds:F1}s";
    }

    /// <summary>
    /// The sign is taken before Math.Abs because truncating a small negative value gives 0 degrees
    /// and would drop it. -0.5 gives sign "-", degrees 0 and minutes 30, which becomes "-0° 30'
    /// 0.0\"".
    /// </summary>
    private string FormatDec(double dec)
    {
        var sign = dec >= 0 ? "+" : "-";
        var absDec = Math.Abs(dec);
        var degrees = (int)absDec;
        var minutes = (int)((absDec - degrees) * 60);
        var seconds = ((absDec - degrees) * 60 - minutes) * 60;
        return $"{sign}{degrees}° {minutes}' {seconds:F1}\"";
    }

    /// <summary>
    /// Lookup order: the local override if one exists, then the matching entry's SchedulerMode in
    /// _clients. It returns Automatic when _clients is null or holds no entry with that license id.
    /// </summary>
    private SchedulerMode GetClientSchedulerMode(Guid clientLicenseId)
    {
        if (_clientSchedulerModes.TryGetValue(clientLicenseId, out var mode))
            return mode;

        // Default to client's current mode from status
        var clientStatus = _clients?.FirstOrDefault(c => c.ClientLicenseId == clientLicenseId);
        return clientStatus?.SchedulerMode ?? SchedulerMode.Automatic;
    }

    /// <summary>
    /// Writing both the override and the live status object keeps GetClientSchedulerMode and
    /// anything reading _clients in agreement. StateHasChanged queues a re-render so the new mode
    /// shows at once.
    /// </summary>
    private void OnSchedulerModeChanged(Guid clientLicenseId, SchedulerMode mode)
    {
        _clientSchedulerModes[clientLicenseId] = mode;

        // Update the client status
        var client = _clients?.FirstOrDefault(c => c.ClientLicenseId == clientLicenseId);
        if (client != null)
        {
            client.SchedulerMode = mode;
        }

        // Refresh UI
        StateHasChanged();
    }

    /// <summary>
    /// Logs a request to start imaging on a target from the scheduler queue.
    /// </summary>
    private async Task OnStartImagingFromQueue(Guid clientLicenseId, ClientTargetQueueDto queueItem)
    {
        Console.WriteLine($"Starting imaging for target {queueItem.TargetName} on client {clientLicenseId}");
    }
}
