/*
 * Run as a hand-built Blazor component, the importer loads scheduled targets and the local
 * calibration library when it starts, and restores the folder and options from session storage
 * after its first render. A scan walks the chosen folder, turns each readable frame into a
 * PendingImageImport through ReadPendingImportAsync, then suggests or assigns targets. The review
 * state is shared through _pendingImports and dictionaries keyed by each frame's ReviewKey or by a
 * group key. The processing helpers build DTOs, find or create sessions, build captures, write
 * header cards back and backfill thumbnails. The render methods draw the folder row, scan status,
 * grouped review rows and dialogs from that state.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using Blazor.Model.AImage;
using Blazor.Model.SessionData;
using Blazor.Services.Api.AImage.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Core.AImage.Interfaces;
using Blazor.Services.Core.FITS.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.Services.View.Logic.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.Common;
using Shared.Model.DTO.AImage;
using Shared.Model.DTO.CloudStorage;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.AImage;

/// <summary>
/// State, services and helpers of the importer: the chosen folder is scanned through the FITS
/// metadata and analysis services, every readable frame becomes a pending review entry with its
/// header values and star metrics, and the review is processed into the backend's image library.
/// </summary>
public partial class ImageImportComponent
{
    [Parameter] public EventCallback OnImportCompleted { get; set; }

    [Inject] private ILogger<ImageImportComponent> Logger { get; set; } = default!;
    [Inject] private SessionData SessionData { get; set; } = default!;
    [Inject] private IFitsMetadataService FitsMetadataService { get; set; } = default!;
    [Inject] private IFitsImageService FitsImageService { get; set; } = default!;
    [Inject] private IAstroImageAnalyzerService AstroImageAnalyzerService { get; set; } = default!;
    [Inject] private ILocalCalibrationService LocalCalibrationService { get; set; } = default!;
    [Inject] private IAstroImageApiService AstroImageApiService { get; set; } = default!;
    [Inject] private ICapturedImageApiService CapturedImageApiService { get; set; } = default!;
    [Inject] private IScheduledTargetApiService ScheduledTargetApiService { get; set; } = default!;
    [Inject] private IScheduledSessionApiService ScheduledSessionApiService { get; set; } = default!;
    [Inject] private INotificationEventService NotificationEventService { get; set; } = default!;
    [Inject] private IFileInteropService FileInteropService { get; set; } = default!;
    [Inject] private IClipboardService ClipboardService { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

    // ─── Types ───────────────────────────────────────────────────────────────

    public enum PendingImportReviewDecision
    {
        /// <summary>
        /// Import is every new frame's default (see PendingImageImport.ReviewDecision); the Delete
        /// button is only rendered when the app does not run in the browser.
        /// </summary>
        Import,
        Ignore,
        Delete
    }

    /// <summary>
    /// Flags so that one frame can have several detail sections open at once, e.g. Image | Metrics
    /// = 3, with None (0) meaning all closed; new members must be unused powers of two for the
    /// combination to work.
    /// </summary>
    [Flags]
    private enum DetailReviewSection
    {
        None = 0,
        Image = 1,
        Metrics = 2,
        Compare = 4
    }

    private enum ReviewFieldSurfaceValueMode
    {
        Hfr,
        Eccentricity
    }

    private enum ReviewFieldSurfaceInteractionMode
    {
        Rotate,
        Pan
    }

    /// <summary>One frame found in the scanned folder, waiting for the review to be processed.</summary>
    public class PendingImageImport
    {
        /// <summary>
        /// A new Guid per instance, so the same file read twice gets two keys. Every per-frame
        /// dictionary, hash set and render key (SetKey) uses it, while the scan detects repeats by
        /// file path instead.
        /// </summary>
        public Guid ReviewKey { get; } = Guid.NewGuid();
        public string FilePath { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public long FileSize { get; set; }
        /// <summary>
        /// Filled from the header read, which can compute one when the header has none; used with
        /// FilePath to find the frame in the library.
        /// </summary>
        public string? Checksum { get; set; }
        /// <summary>
        /// default(DateTime) stands for an unknown date: the review row hides it and
        /// SanitizePendingImportForApi replaces it before an API call.
        /// </summary>
        public DateTime CaptureDate { get; set; }
        public string? Filter { get; set; }
        public float ExposureTime { get; set; }
        public float? Gain { get; set; }
        public int Offset { get; set; }
        public string? ReadoutMode { get; set; }
        public float? SensorTemperature { get; set; }
        public float? SetTemperature { get; set; }
        public string? Camera { get; set; }
        public string? Telescope { get; set; }
        public string? ObjectName { get; set; }
        public string? Mount { get; set; }
        public string? SoftwareCreator { get; set; }
        public double? RightAscension { get; set; }
        public double? Declination { get; set; }
        public double? SiteLatitude { get; set; }
        public double? SiteLongitude { get; set; }
        public double? FocalLength { get; set; }
        public double? Aperture { get; set; }
        public double? Equinox { get; set; }
        public double? PixelScaleX { get; set; }
        public double? PixelScaleY { get; set; }
        public double? RotationAngle { get; set; }
        /// <summary>
        /// Null when the header gave 0 without a rotation angle, which ReadPendingImportAsync reads
        /// as no angle; BelongsToCoordinateCluster compares angles only when both frames have one.
        /// </summary>
        public float? PositionAngle { get; set; }
        public int? FocusPosition { get; set; }
        /// <summary>
        /// IsCalibrationMaster is only set on a calibration frame whose file name contains
        /// "master"; either flag keeps the frame out of target assignment
        /// (RequiresTargetAssignment).
        /// </summary>
        public bool IsCalibrationFrame { get; set; }
        public bool IsCalibrationMaster { get; set; }
        /// <summary>
        /// JSON object of extra header cards; MergeAdditionalFitsHeaders adds the measured metrics
        /// into it.
        /// </summary>
        public string? AdditionalFitsHeaders { get; set; }
        public Guid? TargetId { get; set; }
        public string? TargetName { get; set; }
        /// <summary>
        /// Set by RefreshAutoTargetSuggestionsForUnassignedImagesAsync and cleared whenever
        /// ApplyPendingTargetAssignment assigns a target.
        /// </summary>
        public ImportSuggestion? TargetSuggestion { get; set; }
        public Guid? SuggestedObservatoryId { get; set; }
        public Guid? SuggestedEquipmentId { get; set; }
        /// <summary>
        /// Library id of an image with the same path or checksum; set during the scan and by
        /// ResolveDuplicateAstroImageForImportAsync, and required by SyncExistingAstroImageAsync.
        /// </summary>
        public Guid? ExistingAstroImageId { get; set; }
        /// <summary>
        /// Warnings are found again by their prefix (AlreadyImportedWarningPrefix,
        /// CalibrationImportWarningPrefix, MissingImagingGoalWarningPrefix), so warning texts must
        /// keep those prefixes for the checks to work.
        /// </summary>
        public List<string> Warnings { get; set; } = new();
        public PendingImportReviewDecision ReviewDecision { get; set; } = PendingImportReviewDecision.Import;
        public bool IsBatchSelected { get; set; }
        /// <summary>
        /// ReadPendingImportAsync first fills these from the header; for light frames ApplyAnalysis
        /// then replaces them with measured values.
        /// </summary>
        public int? StarCount { get; set; }
        public double? HfdPixels { get; set; }
        public double? FwhmPixels { get; set; }
        public double? AverageEccentricity { get; set; }
        public double? SignalToNoiseRatio { get; set; }
        public double? MedianAdu { get; set; }
        public double? BackgroundLevel { get; set; }
        public double? NoiseLevel { get; set; }
        public double? BackgroundGradientStrength { get; set; }
        /// <summary>
        /// Stars found by the review analysis and the pixel size they were measured on; left null
        /// for calibration frames or when no pixels could be analysed.
        /// </summary>
        public IReadOnlyList<StarInfo>? ReviewDetectedStars { get; set; }
        public int? ReviewAnalysisWidth { get; set; }
        public int? ReviewAnalysisHeight { get; set; }
        public string? ReviewAnalysisError { get; set; }
        public ReviewReferenceComparison? ReferenceComparison { get; set; }
        public string? AutoGradeBand { get; set; }
        public double? AutoGradeScore { get; set; }
        public bool? AutoGradeAccepted { get; set; }
        /// <summary>
        /// Auto-calibration state; the original path is kept so that a capture's SourcePath can
        /// point back at the uncalibrated file.
        /// </summary>
        public bool SaveCalibratedResultOnImport { get; set; }
        public bool AutoCalibrationAppliedOnImport { get; set; }
        public string? AutoCalibrationOriginalFilePath { get; set; }
        public string? AutoCalibrationOriginalFileName { get; set; }
        public string? AutoCalibrationSummaryJson { get; set; }
        /// <summary>
        /// Mosaic panel, parsed from "panel N" in the object or file name when a mosaic target is
        /// assigned.
        /// </summary>
        public int? PanelNumber { get; set; }
    }

    public class ImportMosaicInfo
    {
        /// <summary>
        /// Defaults describe one panel; CreateImageGroup copies the real layout from a mosaic
        /// target.
        /// </summary>
        public int PanelsX { get; set; } = 1;
        public int PanelsY { get; set; } = 1;
        public double OverlapPercent { get; set; } = 10.0;
    }

    /// <summary>Frames shown together in the review, with the target they go to.</summary>
    public class ImageGroup
    {
        public string Key { get; set; } = string.Empty;
        public string TargetName { get; set; } = string.Empty;
        public Guid? TargetId { get; set; }
        public string GroupingHint { get; set; } = string.Empty;
        public string GroupingDescription { get; set; } = string.Empty;
        public List<PendingImageImport> Images { get; set; } = new();
        /// <summary>
        /// The group's first frame, or null when Images is empty.
        /// </summary>
        public PendingImageImport? RepresentativeImage => Images.FirstOrDefault();
        public ImportMosaicInfo? MosaicInfo { get; set; }
    }

    /// <summary>A suggested target, observatory or equipment with how sure the match is.</summary>
    public class ImportSuggestion
    {
        public Guid? Id { get; set; }
        public string? DisplayName { get; set; }
        public int ConfidencePercent { get; set; }
        public string? Source { get; set; }
        public string? Reason { get; set; }
    }

    /// <summary>
    /// Score of one equipment entry against a frame's headers, built by ScoreEquipmentMatch.
    /// </summary>
    private sealed class ImportEquipmentMatchScore
    {
        public required EquipmentDto Equipment { get; init; }
        public int Score { get; set; }
        public bool CameraMatched { get; set; }
        public bool TelescopeMatched { get; set; }
        public string SourceLabel { get; set; } = string.Empty;
        public string Reason { get; set; } = string.Empty;
    }

    private sealed class ResolvedPanelAssignment
    {
        /// <summary>
        /// Null for a non-mosaic or missing target, or when no panel number was found.
        /// </summary>
        public int? Panel { get; init; }
    }

    private sealed class ResolvedImagingGoalContext
    {
        public Guid GoalId { get; init; }
        public string DisplayName { get; init; } = string.Empty;
        public string FilterLabel { get; init; } = string.Empty;
        /// <summary>
        /// ResolveImagingGoalContext never sets this, so it stays "C"; it also leaves the expected
        /// gain, offset and binning null.
        /// </summary>
        public string MinimumGradeBand { get; init; } = "C";
        public int? ExposureTimeSeconds { get; init; }
        public int? ExpectedGain { get; init; }
        public int? ExpectedOffset { get; init; }
        public int? ExpectedBinning { get; init; }
    }

    /// <summary>
    /// Holds only a reference to the caller's write-back list; being a struct it is passed by ref
    /// so the callee works on the caller's copy.
    /// </summary>
    private struct ReviewCreationTimingAccumulator
    {
        public List<ReviewFitsHeaderWriteBackItem> pendingHeaderWriteBacks;
    }

    /// <summary>How a frame compares with the reference frame chosen for comparison.</summary>
    public sealed class ReviewReferenceComparison
    {
        public bool IsReferenceFrame { get; init; }
        public string ReferenceFileName { get; init; } = string.Empty;
        public string ShortLabel { get; init; } = string.Empty;
        public double? StarRatio { get; init; }
        public double? SnrRatio { get; init; }
        public double? NoiseRatio { get; init; }
        public double? GradientDeltaSigma { get; init; }
        public double? BackgroundDeltaSigma { get; init; }
        public double? AirmassDelta { get; init; }
        public double ConfidencePercent { get; init; }
        public PendingImportReviewDecision? RecommendedDecision { get; init; }
        public bool NeedsReview { get; init; }
    }

    private sealed class ReviewReferenceCompareSummary
    {
        public string SummaryText { get; init; } = string.Empty;
        public string RecommendedActionText { get; init; } = string.Empty;
        public int ComparedPeerCount { get; init; }
        public int TotalPeerCount { get; init; }
        /// <summary>
        /// Review keys of the frames that fall into each recommended action.
        /// </summary>
        public List<Guid> RecommendedAcceptKeys { get; init; } = new();
        public List<Guid> RecommendedReviewKeys { get; init; } = new();
        public List<Guid> RecommendedIgnoreKeys { get; init; } = new();
        public List<Guid> RecommendedDeleteKeys { get; init; } = new();
    }

    private sealed class AstapSolveAttemptInfo
    {
        public string? Label { get; init; }
        public string? CommandLine { get; init; }
        public string? Error { get; init; }
    }

    /// <summary>
    /// A capture saved without a thumbnail, with the local file its thumbnail is rendered from.
    /// </summary>
    private sealed record ImportedCaptureThumbnailBackfillItem(CapturedImageDto Capture, string FilePath);

    /// <summary>
    /// IsWarning marks a value for warning styling (GetMetricComparisonItemCss).
    /// </summary>
    private sealed record ReviewMetricItem(string Label, string DisplayValue, bool IsWarning = false);

    private sealed class ReviewFieldHeatmapCell
    {
        public int Row { get; init; }
        public int Column { get; init; }
        public int StarCount { get; init; }
        public double? Hfr { get; init; }
        public double? Eccentricity { get; init; }
        public string Label { get; init; } = string.Empty;
        public string Tooltip { get; init; } = string.Empty;
    }

    private sealed class ReviewFieldHeatmap
    {
        public List<ReviewFieldHeatmapCell> Cells { get; init; } = new();
        public string CenterSummary { get; init; } = string.Empty;
        public string CenterValueLabel { get; init; } = string.Empty;
        public string SpreadSummary { get; init; } = string.Empty;
        public string SpreadLabel { get; init; } = string.Empty;
        public string BiasSummary { get; init; } = string.Empty;
        public string BiasLabel { get; init; } = string.Empty;
        public string CurvatureSummary { get; init; } = string.Empty;
        public string CurvatureLabel { get; init; } = string.Empty;
    }

    private sealed record ReviewFieldSurfacePlot(string Title, ReviewFieldSurfaceValueMode Mode, ReviewFieldHeatmap Heatmap);

    // ─── State ───────────────────────────────────────────────────────────────

    private List<PendingImageImport> _pendingImports = new();
    /// <summary>
    /// Sorted by name by LoadData; empty when loading fails.
    /// </summary>
    private List<ScheduledTargetDto> _scheduledTargets = new();
    private List<ScheduledSessionDto> _allSessions = new();
    /// <summary>
    /// Empty until LoadLocalCalibrationLibraryAsync finishes or when it fails;
    /// ShouldOfferLocalCalibration needs at least one enabled entry here.
    /// </summary>
    private IReadOnlyList<LocalCalibrationLibraryEntry> _localCalibrationLibrary = Array.Empty<LocalCalibrationLibraryEntry>();
    /// <summary>
    /// Per-frame caches keyed by ReviewKey; RemovePendingImportsByReviewKeys drops a frame's
    /// entries and InvalidateAllLocalCalibrationMatches clears both.
    /// </summary>
    private readonly Dictionary<Guid, LocalCalibrationSet> _localCalibrationMatches = new();
    private readonly Dictionary<Guid, LocalCalibrationFrame> _localCalibrationPreviewFrames = new();
    /// <summary>
    /// Review keys whose calibrated preview is loading, so LoadLocalCalibrationPreviewAsync never
    /// loads one frame twice at the same time.
    /// </summary>
    private readonly HashSet<Guid> _localCalibrationPreviewLoading = new();
    /// <summary>
    /// Keyed by ImageGroup.Key. An explicit target choice here wins over the frames' own targets in
    /// GetCurrentGroupSelectedTargetId; null means the choice was cleared.
    /// </summary>
    private readonly Dictionary<string, Guid?> _groupSelectedTargets = new();
    private readonly Dictionary<string, bool> _groupTargetAssignmentStates = new();
    private readonly Dictionary<string, bool> _groupIntegrationExpansionStates = new();
    private readonly Dictionary<string, bool> _groupReviewImageSectionExpansionStates = new();
    private readonly Dictionary<string, Guid> _groupFocusedImages = new();
    private readonly Dictionary<Guid, DetailReviewSection> _detailReviewSections = new();
    /// <summary>
    /// Captures keyed by capture id; an update replaces the entry with the server's copy.
    /// </summary>
    private readonly Dictionary<Guid, CapturedImageDto> _capturedImageCache = new();
    private List<PendingImageImport> _previewSequenceImages = new();
    private int _previewSequenceIndex;
    /// <summary>
    /// Blink preview interval in milliseconds.
    /// </summary>
    private int _previewBlinkIntervalMs = 500;
    private readonly List<string> _blinkPreviewFrames = new();
    private int _blinkFrameIndex;
    private string _blinkStretchMode = BlinkStretchModePerFrame;
    private bool _previewInspectUsesStretch = true;
    private bool _imagePreviewDialogShowReviewPanels = true;
    private bool _useMultiColumnFitsMetadataLayout;
    private bool _writeAstroManagerFitsHeaders = true;
    private bool _copyToStorage;
    /// <summary>
    /// True under WebAssembly, where the Delete file decision is not rendered.
    /// </summary>
    private bool _isBrowserClient = OperatingSystem.IsBrowser();
    private bool _isScanning;
    /// <summary>
    /// Shown in the scan progress line; ScanWorkingDirectoryAsync sets it to "Scanning" and back to
    /// "Idle".
    /// </summary>
    private string _importStage = "Idle";
    private string _reviewProcessStatus = "Idle";
    /// <summary>
    /// MinValue so that the first YieldReviewProcessUiAsync call always renders.
    /// </summary>
    private DateTime _reviewProcessLastUiYieldUtc = DateTime.MinValue;
    private bool _reviewFieldSurfaceShowMesh = true;
    private bool _reviewFieldSurfaceShowCurvatureGuide = true;
    private readonly HashSet<Guid> _collapsedFieldAnalysis = new();
    /// <summary>
    /// State of the dialog listing the frames of one reference-compare bucket.
    /// </summary>
    private List<Guid> _referenceCompareBucketDialogKeys = new();
    private string _referenceCompareBucketDialogTitle = string.Empty;
    private string _referenceCompareBucketDialogDescription = string.Empty;
    private Guid? _referenceCompareBucketDialogSourceKey;

    /// <summary>
    /// Wraps _showImagePreviewDialog so the dialog's Visible parameter and the field are one value.
    /// </summary>
    private bool ImagePreviewDialogVisible
    {
        get => _showImagePreviewDialog;
        set => _showImagePreviewDialog = value;
    }

    /// <summary>
    /// Blink needs at least two frames to switch between; while blink is on the toggle stays
    /// available so it can be switched off.
    /// </summary>
    private bool CanToggleBlinkMode => _previewSequenceImages.Count > 1 || _isBlinkModeActive;

    /// <summary>
    /// Keys from the selected frame's review key, e.g. "original:" followed by the Guid; with no
    /// selection the key ends after the colon.
    /// </summary>
    private string SelectedOriginalPreviewKey => $"original:{_selectedPreviewImage?.ReviewKey}";
    private string SelectedImageOnlyPreviewKey => $"image-only:{_selectedPreviewImage?.ReviewKey}";
    private string SelectedCalibratedPreviewKey => $"calibrated:{_selectedPreviewImage?.ReviewKey}";
    private string SelectedBlinkPreviewKey => $"blink:{GetBlinkPreviewSequenceIdentity()}";

    private const string SettingsSlidersIconSvg = "⚙";

    /// <summary>
    /// The set compares case-insensitively, so ".FITS" or ".Fit" are scanned as well;
    /// EnumerateSupportedFiles checks Path.GetExtension against it.
    /// </summary>
    private static readonly HashSet<string> SupportedScanExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".fit", ".fits", ".fts", ".xisf"
    };

    // ─── Lifecycle ───────────────────────────────────────────────────────────

    protected override async Task OnInitializedAsync()
    {
        // Targets first, then the calibration library; both methods catch and log their own
        // failures, so initialization goes on without them.
        await LoadData();
        await LoadLocalCalibrationLibraryAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Session storage is reached through JS interop, which this component uses only from its
        // first render on; SaveImportPreferences checks _hasCompletedFirstRender, so nothing is
        // stored before this.
        if (firstRender)
        {
            _hasCompletedFirstRender = true;
            await RestoreImportPreferencesAsync();
        }
    }

    /// <summary>
    /// Hides the base DisposeAsync with new; _isDisposed is set before cancelling so the background
    /// loops and continuations that check it stop rendering.
    /// </summary>
    public new async ValueTask DisposeAsync()
    {
        _isDisposed = true;
        _importCts?.Cancel();
        _previewBlinkLoopCts?.Cancel();
        _previewBlinkPreloadCts?.Cancel();
        _reviewReferenceCompareCts?.Cancel();
        await base.DisposeAsync();
    }

    private async Task LoadData()
    {
        try
        {
            // Sorted by name for the target dropdowns.
            _scheduledTargets = (await ScheduledTargetApiService.GetScheduledTargetsAsync())
                .OrderBy(t => t.Name)
                .ToList();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Scheduled targets could not be loaded for the import review");
            _scheduledTargets = new();
        }

        // Refreshes the names of frames that already have a target; a target no longer in the list
        // keeps the frame's old name.
        foreach (var pending in _pendingImports.Where(p => p.TargetId.HasValue))
        {
            pending.TargetName = _scheduledTargets.FirstOrDefault(t => t.Id == pending.TargetId)?.Name ?? pending.TargetName;
        }
    }

    private async Task LoadLocalCalibrationLibraryAsync()
    {
        // The flag is reset in finally, so a failed load never leaves it stuck on loading.
        _isLocalCalibrationLibraryLoading = true;
        try
        {
            _localCalibrationLibrary = await LocalCalibrationService.GetLibraryAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Local calibration library could not be loaded");
            _localCalibrationLibrary = Array.Empty<LocalCalibrationLibraryEntry>();
        }
        finally
        {
            _isLocalCalibrationLibraryLoading = false;
        }
    }

    private void ShowImportToast(EToastType type, string message, string title)
    {
        NotificationEventService.ShowToast(type, message, title);
    }

    private sealed class ImportWorkspaceState
    {
        public string? WorkingDirectory { get; set; }
        public string? StoragePath { get; set; }
        public bool CopyToStorage { get; set; }
        public bool WriteHeaders { get; set; } = true;
        public bool MultiColumnMetadata { get; set; }
    }

    /// <summary>
    /// Keeps the folder and the import options in the browser's session storage; only the last
    /// change within half a second is written.
    /// </summary>
    private void SaveImportPreferences()
    {
        // Nothing is written before the first render or after disposal.
        if (!_hasCompletedFirstRender || _isDisposed)
            return;
        // Cancelling the previous token makes its pending Task.Delay throw, so only the last of
        // quick changes is stored: three changes 200 ms apart cause one write, 500 ms after the
        // third.
        _importPreferenceSaveDebounceCts?.Cancel();
        _importPreferenceSaveDebounceCts = new CancellationTokenSource();
        var token = _importPreferenceSaveDebounceCts.Token;
        // Serialized now, so the delayed write stores this call's values even if the fields change
        // meanwhile.
        var state = JsonSerializer.Serialize(new ImportWorkspaceState
        {
            WorkingDirectory = _selectedWorkingDirectory,
            StoragePath = _overrideImportPath,
            CopyToStorage = _copyToStorage,
            WriteHeaders = _writeAstroManagerFitsHeaders,
            MultiColumnMetadata = _useMultiColumnFitsMetadataLayout
        });
        // InvokeAsync runs the delay and the write on the renderer's context; the task is
        // discarded, so failures only reach the debug log.
        _ = InvokeAsync(async () =>
        {
            try
            {
                await Task.Delay(500, token);
                await JSRuntime.InvokeVoidAsync("sessionStorage.setItem", token, ImportWorkspaceSessionStorageKey, state);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex, "Import preferences could not be stored");
            }
        });
    }

    private async Task RestoreImportPreferencesAsync()
    {
        try
        {
            var json = await JSRuntime.InvokeAsync<string?>("sessionStorage.getItem", ImportWorkspaceSessionStorageKey);
            var state = string.IsNullOrWhiteSpace(json) ? null : JsonSerializer.Deserialize<ImportWorkspaceState>(json);
            if (state == null)
                return;
            // ??= keeps a folder or storage path already set in this instance, while the copy,
            // header and layout options are overwritten from storage.
            _selectedWorkingDirectory ??= state.WorkingDirectory;
            _overrideImportPath ??= state.StoragePath;
            // A stored storage path counts as chosen by hand.
            _isImportPathManuallySet = !string.IsNullOrWhiteSpace(state.StoragePath);
            _copyToStorage = state.CopyToStorage;
            _writeAstroManagerFitsHeaders = state.WriteHeaders;
            _useMultiColumnFitsMetadataLayout = state.MultiColumnMetadata;
            StateHasChanged();
        }
        catch (Exception ex) when (ex is JSException or JsonException or InvalidOperationException or TaskCanceledException)
        {
            // Only JS, JSON, invalid-operation and cancellation errors are swallowed here; any
            // other exception propagates to OnAfterRenderAsync.
            Logger.LogDebug(ex, "Import preferences could not be restored");
        }
    }

    // ─── Folder scan ─────────────────────────────────────────────────────────

    private async Task BrowseWorkingDirectoryAsync()
    {
        try
        {
            // The picker starts at the current folder; a blank result, as from a cancelled picker,
            // leaves the folder unchanged.
            var selected = await FileInteropService.PickDirectoryAsync(_selectedWorkingDirectory);
            if (!string.IsNullOrWhiteSpace(selected))
            {
                _selectedWorkingDirectory = selected;
                SaveImportPreferences();
                StateHasChanged();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error selecting the import folder");
        }
    }

    private void HandleWorkingDirectoryChanged(ChangeEventArgs args)
    {
        // A null value clears the folder; the scan button is then disabled.
        _selectedWorkingDirectory = args.Value?.ToString();
        SaveImportPreferences();
    }

    private static IEnumerable<string> EnumerateSupportedFiles(string rootDirectory)
    {
        // Lazy depth-first walk with an explicit stack, so deep folder trees need no recursion.
        var pending = new Stack<string>();
        pending.Push(rootDirectory);
        while (pending.Count > 0)
        {
            var current = pending.Pop();
            string[] files;
            try
            {
                // Subfolders are pushed before this folder's files are yielded; being a stack, the
                // last subfolder listed is visited first.
                foreach (var child in Directory.EnumerateDirectories(current))
                    pending.Push(child);
                files = Directory.GetFiles(current);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
            {
                // A folder that can't be listed is skipped, but subfolders pushed before GetFiles
                // failed are still visited.
                continue;
            }

            // Files of one folder come in case-insensitive name order, so repeated scans list them
            // the same way.
            foreach (var file in files.OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                if (SupportedScanExtensions.Contains(Path.GetExtension(file)))
                    yield return file;
            }
        }
    }

    /// <summary>
    /// Reads every supported file of the chosen folder: header values through the FITS metadata
    /// service, star metrics through the analyzer on the frame's pixels. Files that can't be read
    /// as an image are listed as failed and never enter the review.
    /// </summary>
    private async Task ScanWorkingDirectoryAsync()
    {
        // Nothing happens while a scan runs or without an existing folder; only a named folder
        // that is missing gets a warning toast.
        if (_isScanning || string.IsNullOrWhiteSpace(_selectedWorkingDirectory) || !Directory.Exists(_selectedWorkingDirectory))
        {
            if (!string.IsNullOrWhiteSpace(_selectedWorkingDirectory) && !Directory.Exists(_selectedWorkingDirectory))
                ShowImportToast(EToastType.Warning, "The selected folder does not exist.", "Image Import");
            return;
        }

        // Counters and results are reset for this run; _importCts lets the Stop scan button cancel
        // it.
        _isScanning = true;
        _isImporting = true;
        _importStage = "Scanning";
        _importCts = new CancellationTokenSource();
        _importResults = new ImportResult();
        _importProgress = 0;
        _processedFileCount = 0;
        _importedCount = 0;
        _skippedCount = 0;
        _failedCount = 0;
        var token = _importCts.Token;

        try
        {
            // ToList walks the whole tree first so the total is known before any file is read.
            var files = EnumerateSupportedFiles(_selectedWorkingDirectory).ToList();
            _totalFilesFound = files.Count;
            StateHasChanged();

            foreach (var file in files)
            {
                // Checked between files; the token also reaches ReadPendingImportAsync, which can
                // stop within a file.
                if (token.IsCancellationRequested)
                    break;

                _currentFileName = Path.GetFileName(file);
                // Renders the file name before the read, which can take a while for large frames.
                await InvokeAsync(StateHasChanged);

                // A file already in the review, compared by normalized path ignoring case, is
                // counted as skipped and not read again; frames from earlier scans stay in
                // _pendingImports.
                if (_pendingImports.Any(p => string.Equals(NormalizeComparisonPath(p.FilePath), NormalizeComparisonPath(file), StringComparison.OrdinalIgnoreCase)))
                {
                    _skippedCount++;
                    _importResults.SkippedCount++;
                    _importResults.SkippedFiles.Add(new SkippedImportFile(file, "Already in the review list."));
                }
                else
                {
                    try
                    {
                        var pending = await ReadPendingImportAsync(file, token);
                        if (pending == null)
                        {
                            // A null result means the metadata service could not read the file as
                            // an image.
                            _failedCount++;
                            _importResults.FailedCount++;
                            _importResults.FailedFiles.Add($"{Path.GetFileName(file)}: not a readable FITS or XISF image.");
                        }
                        else
                        {
                            _pendingImports.Add(pending);
                            _importedCount++;
                            _importResults.ImportedCount++;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation ends the loop; the suggestion refresh below still runs for
                        // the frames read so far.
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure marks only this file as failed and the scan continues.
                        Logger.LogError(ex, "Error reading {File} for import", file);
                        _failedCount++;
                        _importResults.FailedCount++;
                        _importResults.FailedFiles.Add($"{Path.GetFileName(file)}: {ex.Message}");
                    }
                }

                _processedFileCount++;
                // Rounded percentage: 1 of 3 files gives 33, 2 of 3 gives 67.
                _importProgress = _totalFilesFound == 0 ? 100 : (int)Math.Round(_processedFileCount * 100.0 / _totalFilesFound);
            }

            // Covers every unassigned light frame in the review, including frames from earlier
            // scans.
            await RefreshAutoTargetSuggestionsForUnassignedImagesAsync();
            _showLatestRunSkippedFiles = _importResults.SkippedFiles.Count > 0;
        }
        finally
        {
            // Always resets the scan state and disposes the token source, even after an exception;
            // no render once disposed.
            _isScanning = false;
            _isImporting = false;
            _importStage = "Idle";
            _currentFileName = null;
            _importCts?.Dispose();
            _importCts = null;
            if (!_isDisposed)
                await InvokeAsync(StateHasChanged);
        }
    }

    private async Task<PendingImageImport?> ReadPendingImportAsync(string file, CancellationToken token)
    {
        // Guid.Empty as the image id for a frame not yet in the library; computeChecksumIfMissing
        // provides a checksum for the duplicate lookup below.
        var read = await FitsMetadataService.ReadImportMetadataAsync(file, Guid.Empty, computeChecksumIfMissing: true, token);
        var image = read.Image;
        if (image == null)
            return null;

        // Header values are copied as read. FileSize falls back to the file's length when the
        // reader reports 0, Checksum prefers the result's checksum to the image's, Camera falls
        // back to Instrument, and a PositionAngle of 0 with no RotationAngle becomes null.
        var pending = new PendingImageImport
        {
            FilePath = file,
            FileName = Path.GetFileName(file),
            FileSize = image.FileSize > 0 ? image.FileSize : new FileInfo(file).Length,
            Checksum = string.IsNullOrWhiteSpace(read.Checksum) ? image.Checksum : read.Checksum,
            CaptureDate = image.CaptureDate,
            Filter = image.Filter,
            ExposureTime = image.ExposureTime,
            Gain = image.Gain,
            Offset = image.Offset,
            ReadoutMode = image.ReadoutMode,
            SensorTemperature = image.SensorTemperature,
            SetTemperature = image.SetTemperature,
            Camera = image.Camera ?? image.Instrument,
            Telescope = image.Telescope,
            ObjectName = image.ObjectName,
            Mount = image.Mount,
            SoftwareCreator = image.SoftwareCreator,
            RightAscension = image.RightAscension,
            Declination = image.Declination,
            SiteLatitude = image.SiteLatitude,
            SiteLongitude = image.SiteLongitude,
            FocalLength = image.FocalLength,
            Aperture = image.Aperture,
            Equinox = image.Equinox,
            PixelScaleX = image.PixelScaleX,
            PixelScaleY = image.PixelScaleY,
            RotationAngle = image.RotationAngle,
            PositionAngle = image.PositionAngle == 0 && image.RotationAngle == null ? null : image.PositionAngle,
            FocusPosition = image.FocusPosition,
            IsCalibrationFrame = image.IsCalibrationFrame,
            AdditionalFitsHeaders = image.AdditionalFitsHeaders,
            StarCount = image.StarCount,
            FwhmPixels = image.AverageFwhm,
            AverageEccentricity = image.AverageEccentricity,
            SignalToNoiseRatio = image.SignalToNoiseRatio,
            BackgroundLevel = image.BackgroundLevel,
            NoiseLevel = image.NoiseLevel,
            MedianAdu = image.MedianValue
        };
        // A master is recognised only by "master" in a calibration frame's file name, e.g.
        // "MasterDark_300s.fits".
        pending.IsCalibrationMaster = pending.IsCalibrationFrame
            && pending.FileName.Contains("master", StringComparison.OrdinalIgnoreCase);

        try
        {
            // A frame found in the library stays in the review with a warning and the library id;
            // a failed lookup is only logged and the frame is treated as new.
            var existing = await AstroImageApiService.GetImageByFilePathOrChecksumAsync(pending.FilePath, pending.Checksum);
            if (existing != null)
            {
                pending.ExistingAstroImageId = existing.Id;
                pending.Warnings.Add(AlreadyImportedWarningPrefix + " the image library.");
            }
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Library lookup failed for {File}", file);
        }

        // Calibration frames skip star analysis and keep their header metrics.
        if (!pending.IsCalibrationFrame)
        {
            await AnalyzePendingImportAsync(pending, token);
        }

        // SuggestEquipmentStrict is asked first, SuggestEquipment only when it returns null.
        var equipment = SuggestEquipmentStrict(pending.Camera, pending.Telescope, pending.FocalLength, pending.Aperture)
            ?? SuggestEquipment(pending.Camera, pending.Telescope, pending.FocalLength, pending.Aperture);
        pending.SuggestedEquipmentId = equipment?.Id;
        pending.SuggestedObservatoryId = SuggestObservatory(pending.SiteLatitude, pending.SiteLongitude)?.Id;
        return pending;
    }

    private async Task AnalyzePendingImportAsync(PendingImageImport pending, CancellationToken token)
    {
        try
        {
            // The whole frame is read; the check after it stops before analysis when the scan was
            // cancelled during the read.
            var (pixels, width, height) = await FitsImageService.ReadRawPixelDataAsync(pending.FilePath);
            token.ThrowIfCancellationRequested();
            // No pixels or a non-positive size records an error on the frame but adds no warning.
            if (pixels == null || pixels.Length == 0 || width <= 0 || height <= 0)
            {
                pending.ReviewAnalysisError = "No pixel data could be read for star analysis.";
                return;
            }

            var analysis = await AstroImageAnalyzerService.AnalyzeImageForReviewAsync(pixels, width, height);
            ApplyAnalysis(pending, analysis, width, height);
        }
        catch (OperationCanceledException)
        {
            // Rethrown so ScanWorkingDirectoryAsync stops instead of recording an analysis
            // failure.
            throw;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Star analysis failed for {File}", pending.FilePath);
            // Other failures keep the frame in the review, with the error and a warning.
            pending.ReviewAnalysisError = ex.Message;
            pending.Warnings.Add($"Star analysis failed: {ex.Message}");
        }
    }

    private static void ApplyAnalysis(PendingImageImport pending, ImageAnalysisResult analysis, int width, int height)
    {
        pending.StarCount = analysis.StarCount;
        // With zero stars the star-shape values are null, so a starless frame shows no HFD, FWHM
        // or eccentricity rather than 0; the background values are kept either way.
        pending.HfdPixels = analysis.StarCount > 0 ? analysis.AverageHfd : null;
        pending.FwhmPixels = analysis.StarCount > 0 ? analysis.AverageFwhm : null;
        pending.AverageEccentricity = analysis.StarCount > 0 ? analysis.AverageEccentricity : null;
        pending.SignalToNoiseRatio = analysis.SignalToNoiseRatio;
        pending.MedianAdu = analysis.MedianAdu;
        pending.BackgroundLevel = analysis.BackgroundLevel;
        pending.NoiseLevel = analysis.NoiseLevel;
        pending.BackgroundGradientStrength = analysis.BackgroundGradientStrength;
        pending.ReviewDetectedStars = analysis.DetectedStars;
        pending.ReviewAnalysisWidth = width;
        pending.ReviewAnalysisHeight = height;
        // Clears an error from an earlier analysis of the same frame.
        pending.ReviewAnalysisError = null;
    }

    /// <summary>
    /// HasAlreadyImportedWarning matches this as an ordinal, case-sensitive prefix, so the warning
    /// built in ReadPendingImportAsync must start with it.
    /// </summary>
    private const string AlreadyImportedWarningPrefix = "Already imported into";

    private static bool HasAlreadyImportedWarning(PendingImageImport pending)
        => pending.Warnings.Any(w => w.StartsWith(AlreadyImportedWarningPrefix, StringComparison.Ordinal));

    private static bool HasCoordinates(PendingImageImport pending)
        => pending.RightAscension.HasValue && pending.Declination.HasValue;

    /// <summary>
    /// Only light frames need a target; calibration frames and masters are left out of every target
    /// assignment.
    /// </summary>
    private static bool RequiresTargetAssignment(PendingImageImport pending)
        => !pending.IsCalibrationFrame && !pending.IsCalibrationMaster;

    /// <summary>
    /// Full path without trailing separators, so "lights/" and "lights" compare equal; when
    /// GetFullPath throws, the trimmed input is used. The scan compares results ignoring case.
    /// </summary>
    private static string NormalizeComparisonPath(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return string.Empty;
        try
        {
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
        catch (Exception)
        {
            return path.Trim();
        }
    }

    /// <summary>
    /// Null for no path or a missing file.
    /// </summary>
    private static long? GetFileSize(string? filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            return null;
        return new FileInfo(filePath).Length;
    }

    // ─── Suggestions and targets ─────────────────────────────────────────────

    private static string NormalizeSuggestionText(string? value)
    {
        // Keeps only letters and digits, lower-cased: "M 31", "m-31" and "M31" all become "m31".
        // Null or blank gives an empty string, which the callers treat as no value.
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;
        var builder = new StringBuilder(value.Length);
        foreach (var c in value)
        {
            if (char.IsLetterOrDigit(c))
                builder.Append(char.ToLowerInvariant(c));
        }
        return builder.ToString();
    }

    /// <summary>
    /// Adds a weight for each matching property: camera 40, telescope 30, focal length 20, aperture
    /// 10, pixel size 5 and sensor size 5, so at most 110. A match on camera and focal length
    /// scores 60 with SourceLabel "FITS camera + focal length".
    /// </summary>
    private ImportEquipmentMatchScore ScoreEquipmentMatch(
        EquipmentDto equipment,
        string normalizedCamera,
        string normalizedTelescope,
        double? focalLength,
        double? aperture,
        double? pixelSizeMicrons,
        int? binning,
        int? imageWidth,
        int? imageHeight)
    {
        var score = 0;
        var reasons = new List<string>();
        var equipmentCamera = NormalizeSuggestionText(equipment.CameraModel);
        var equipmentTelescope = NormalizeSuggestionText(equipment.OpticalTubeModel);
        // Two names match when either normalized text contains the other: header "ZWO ASI2600MM
        // Pro" gives "zwoasi2600mmpro", which contains a model "ASI2600MM". An empty text on
        // either side never matches.
        var cameraMatched = normalizedCamera.Length > 0 && equipmentCamera.Length > 0
            && (equipmentCamera.Contains(normalizedCamera) || normalizedCamera.Contains(equipmentCamera));
        var telescopeMatched = normalizedTelescope.Length > 0 && equipmentTelescope.Length > 0
            && (equipmentTelescope.Contains(normalizedTelescope) || normalizedTelescope.Contains(equipmentTelescope));

        if (cameraMatched)
        {
            score += 40;
            reasons.Add("camera");
        }
        if (telescopeMatched)
        {
            score += 30;
            reasons.Add("telescope");
        }
        // Focal length and aperture must differ by less than 1.0 from the header value.
        if (focalLength.HasValue && equipment.FocalLength.HasValue && Math.Abs(equipment.FocalLength.Value - focalLength.Value) < 1.0)
        {
            score += 20;
            reasons.Add("focal length");
        }
        if (aperture.HasValue && equipment.Aperture.HasValue && Math.Abs(equipment.Aperture.Value - aperture.Value) < 1.0)
        {
            score += 10;
            reasons.Add("aperture");
        }
        // The entry's pixel size is compared with the header's pixel size times the binning (1
        // when unknown), within 0.05: a header value of 3.76 at binning 2 matches an entry of
        // 7.52.
        if (pixelSizeMicrons.HasValue && equipment.Camera?.PixelSize is > 0 && Math.Abs(equipment.Camera.PixelSize - pixelSizeMicrons.Value * (binning ?? 1)) < 0.05)
        {
            score += 5;
            reasons.Add("pixel size");
        }
        // The entry's pixel counts, integer-divided by the binning, must equal the image size:
        // 6248 × 4176 at binning 2 gives 3124 × 2088.
        if (imageWidth.HasValue && imageHeight.HasValue && equipment.Camera is { PixelX: > 0, PixelY: > 0 }
            && equipment.Camera.PixelX / (binning ?? 1) == imageWidth.Value && equipment.Camera.PixelY / (binning ?? 1) == imageHeight.Value)
        {
            score += 5;
            reasons.Add("sensor size");
        }

        // With nothing matched the score is 0, Reason is empty and SourceLabel is just "FITS ".
        return new ImportEquipmentMatchScore
        {
            Equipment = equipment,
            Score = score,
            CameraMatched = cameraMatched,
            TelescopeMatched = telescopeMatched,
            SourceLabel = "FITS " + string.Join(" + ", reasons),
            Reason = reasons.Count == 0 ? string.Empty : "Matched on " + string.Join(", ", reasons) + "."
        };
    }

    private ImportSuggestion BuildEquipmentSuggestion(Guid equipmentId, int confidencePercent, string source, string reason)
    {
        // The display name falls back to the id's text when the equipment is not in the session.
        var equipment = SessionData.Equipments?.FirstOrDefault(e => e.Id == equipmentId);
        return new ImportSuggestion
        {
            Id = equipmentId,
            DisplayName = equipment?.NameOfEquipment ?? equipmentId.ToString(),
            ConfidencePercent = confidencePercent,
            Source = source,
            Reason = reason
        };
    }

    private Guid? ResolveClientLicenseIdFromSetup(Guid? observatoryId, Guid? equipmentId)
    {
        // No client licence is bound to an observatory/equipment pair in the session, so the
        // dialog picks its own default.
        return null;
    }

    /// <summary>
    /// The picker's observatory is the frame's suggestion or else the session's current one;
    /// equipment has no such fallback.
    /// </summary>
    private Guid? GetTargetPickerObservatoryPreferenceId(PendingImageImport pending)
        => pending.SuggestedObservatoryId ?? SessionData.CurrentObservatoryId;

    private Guid? GetTargetPickerEquipmentPreferenceId(PendingImageImport pending)
        => pending.SuggestedEquipmentId;

    /// <summary>
    /// For a group, the first frame with a suggestion decides.
    /// </summary>
    private Guid? GetGroupTargetCreationObservatoryPreferenceId(ImageGroup group)
        => group.Images.Select(i => i.SuggestedObservatoryId).FirstOrDefault(id => id.HasValue) ?? SessionData.CurrentObservatoryId;

    private Guid? GetGroupTargetCreationEquipmentPreferenceId(ImageGroup group)
        => group.Images.Select(i => i.SuggestedEquipmentId).FirstOrDefault(id => id.HasValue);

    /// <summary>
    /// Drops a file extension, then a trailing panel hint such as "_Panel_2", " p3" or "-panel
    /// 1-2": "M31_Panel_2.fits" becomes "M31". Null or blank gives an empty string.
    /// </summary>
    private static string StripPanelHints(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return string.Empty;
        // Path.GetFileNameWithoutExtension is used only when it changes the trimmed name.
        var text = Path.GetFileNameWithoutExtension(name.Trim()) == name.Trim() ? name.Trim() : Path.GetFileNameWithoutExtension(name.Trim());
        text = System.Text.RegularExpressions.Regex.Replace(text, @"[\s_-]*(panel|p)[\s_-]*\d+(\s*[-x_]\s*\d+)?$", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        return text.Trim();
    }

    private string GetSuggestedTargetNameForGroup(ImageGroup group)
    {
        // Object name first, then the first file name, then the group name; the result has its
        // panel hint stripped.
        var name = group.Images.Select(i => i.ObjectName).FirstOrDefault(n => !string.IsNullOrWhiteSpace(n))
            ?? group.RepresentativeImage?.FileName
            ?? group.TargetName;
        return StripPanelHints(name);
    }

    private bool GroupRequiresTargetAssignment(ImageGroup group) => group.Images.Any(RequiresTargetAssignment);

    /// <summary>
    /// An explicit group choice wins. Otherwise the light frames must share one target: targets {A,
    /// A} give A, while {A, A, none} has two distinct values and gives null.
    /// </summary>
    private Guid? GetCurrentGroupSelectedTargetId(ImageGroup group)
    {
        if (_groupSelectedTargets.TryGetValue(group.Key, out var selected) && selected.HasValue)
            return selected;
        var ids = group.Images.Where(RequiresTargetAssignment).Select(i => i.TargetId).Distinct().ToList();
        return ids.Count == 1 ? ids[0] : null;
    }

    /// <summary>
    /// Assigning clears the suggestion. For a mosaic target the panel is parsed again from the
    /// object or file name, and a name without "panel N" sets it to null; other targets leave
    /// PanelNumber as it was.
    /// </summary>
    private void ApplyPendingTargetAssignment(PendingImageImport pending, ScheduledTargetDto target, bool autoReassignMosaicPanels)
    {
        pending.TargetId = target.Id;
        pending.TargetName = target.Name;
        pending.TargetSuggestion = null;
        if (autoReassignMosaicPanels && target.IsMosaic)
        {
            pending.PanelNumber = TryParsePanelNumber(pending.ObjectName ?? pending.FileName);
        }
    }

    /// <summary>
    /// Records the choice even for an id not in the list, then sets or clears the target on each
    /// light frame; calibration frames are untouched. The assignment state is true only when the
    /// target was found.
    /// </summary>
    private void ApplyTargetToGroup(ImageGroup group, Guid? targetId)
    {
        _groupSelectedTargets[group.Key] = targetId;
        var target = targetId.HasValue ? _scheduledTargets.FirstOrDefault(t => t.Id == targetId.Value) : null;
        foreach (var pending in group.Images.Where(RequiresTargetAssignment))
        {
            if (target != null)
            {
                ApplyPendingTargetAssignment(pending, target, autoReassignMosaicPanels: true);
            }
            else
            {
                pending.TargetId = null;
                pending.TargetName = null;
            }
        }
        _groupTargetAssignmentStates[group.Key] = target != null;
    }

    private void HandleGroupTargetChanged(ImageGroup group, ChangeEventArgs args)
    {
        ApplyTargetToGroup(group, ParseSelectedId(args));
        SaveImportPreferences();
    }

    /// <summary>
    /// The empty first option and Guid.Empty both read as no selection.
    /// </summary>
    private static Guid? ParseSelectedId(ChangeEventArgs args)
        => Guid.TryParse(args.Value?.ToString(), out var id) && id != Guid.Empty ? id : null;

    /// <summary>
    /// Changes this frame only; _groupSelectedTargets is not updated, so an explicit group choice
    /// still shows in the group's select.
    /// </summary>
    private void HandlePendingTargetChanged(PendingImageImport pending, ChangeEventArgs args)
    {
        var value = args.Value?.ToString();
        var target = Guid.TryParse(value, out var id) ? _scheduledTargets.FirstOrDefault(t => t.Id == id) : null;
        if (target != null)
        {
            ApplyPendingTargetAssignment(pending, target, autoReassignMosaicPanels: true);
        }
        else
        {
            pending.TargetId = null;
            pending.TargetName = null;
        }
    }

    /// <summary>
    /// Only the word "panel" counts: "M31_Panel_3_Light" gives 3, while "M31_p3" gives null, unlike
    /// StripPanelHints, which also strips a bare "p".
    /// </summary>
    private static int? TryParsePanelNumber(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;
        var match = System.Text.RegularExpressions.Regex.Match(text, @"panel[\s_-]*(\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        return match.Success && int.TryParse(match.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var panel) ? panel : null;
    }

    /// <summary>
    /// Suggests a scheduled target for each light frame without one: by object name first, then
    /// by the frame centre lying within half a degree of the target. A name match is assigned.
    /// </summary>
    private Task RefreshAutoTargetSuggestionsForUnassignedImagesAsync()
    {
        // Only light frames without a target, so frames assigned by hand are never overwritten.
        foreach (var pending in _pendingImports.Where(p => RequiresTargetAssignment(p) && !p.TargetId.HasValue))
        {
            // The object name loses its panel hint and is normalized: "M 31 Panel 2" becomes "m31"
            // and matches a target named "M31".
            var objectName = NormalizeSuggestionText(StripPanelHints(pending.ObjectName));
            var byName = objectName.Length == 0
                ? null
                : _scheduledTargets.FirstOrDefault(t => NormalizeSuggestionText(t.Name) == objectName);
            if (byName != null)
            {
                // A name match is assigned at once with a fixed 95% suggestion, and the position
                // check is skipped.
                ApplyPendingTargetAssignment(pending, byName, autoReassignMosaicPanels: true);
                pending.TargetSuggestion = new ImportSuggestion
                {
                    Id = byName.Id,
                    DisplayName = byName.Name,
                    ConfidencePercent = 95,
                    Source = "FITS OBJECT",
                    Reason = "The FITS object name matches this scheduled target."
                };
                continue;
            }

            if (HasCoordinates(pending))
            {
                // A value above 24 can't be hours, so it is read as degrees and divided by 15:
                // 83.82 becomes 5.588 h. Target coordinates go in as hours.
                var raHours = pending.RightAscension!.Value > 24 ? pending.RightAscension.Value / 15.0 : pending.RightAscension.Value;
                // The nearest target under 0.5°; with none, the default tuple's Target is null.
                var byPosition = _scheduledTargets
                    .Select(t => (Target: t, Distance: AngularDistanceDegrees(raHours, pending.Declination!.Value, t.RightAscension, t.Declination)))
                    .Where(x => x.Distance < 0.5)
                    .OrderBy(x => x.Distance)
                    .FirstOrDefault();
                if (byPosition.Target != null)
                {
                    // Position matches are only suggested, not assigned. Confidence falls from 90
                    // at 0° by 40 per degree: 0.25° gives 80, and just under 0.5° gives 70.
                    pending.TargetSuggestion = new ImportSuggestion
                    {
                        Id = byPosition.Target.Id,
                        DisplayName = byPosition.Target.Name,
                        ConfidencePercent = (int)Math.Round(90 - byPosition.Distance * 40),
                        Source = "FITS coordinates",
                        Reason = $"The frame centre is {byPosition.Distance:0.00}° from this target."
                    };
                }
            }
        }

        // All work is synchronous; the completed task only matches the async call sites.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Great-circle distance by the spherical law of cosines, RA in hours and declination in
    /// degrees. The clamp stops rounding from pushing the cosine past ±1, where Acos returns NaN;
    /// identical points give 0.
    /// </summary>
    private static double AngularDistanceDegrees(double ra1Hours, double dec1Degrees, double ra2Hours, double dec2Degrees)
    {
        var ra1 = ra1Hours * 15.0 * Math.PI / 180.0;
        var ra2 = ra2Hours * 15.0 * Math.PI / 180.0;
        var dec1 = dec1Degrees * Math.PI / 180.0;
        var dec2 = dec2Degrees * Math.PI / 180.0;
        var cos = Math.Sin(dec1) * Math.Sin(dec2) + Math.Cos(dec1) * Math.Cos(dec2) * Math.Cos(ra1 - ra2);
        return Math.Acos(Math.Clamp(cos, -1.0, 1.0)) * 180.0 / Math.PI;
    }

    // ─── Grouping ────────────────────────────────────────────────────────────

    private ImageGroup CreateImageGroup(List<PendingImageImport> images, string key, string targetName, Guid? targetId, string groupingHint, string groupingDescription)
    {
        // MosaicInfo copies the layout only when the id belongs to a mosaic target in
        // _scheduledTargets.
        var target = targetId.HasValue ? _scheduledTargets.FirstOrDefault(t => t.Id == targetId.Value) : null;
        return new ImageGroup
        {
            Key = key,
            TargetName = targetName,
            TargetId = targetId,
            GroupingHint = groupingHint,
            GroupingDescription = groupingDescription,
            Images = images,
            MosaicInfo = target is { IsMosaic: true }
                ? new ImportMosaicInfo { PanelsX = target.MosaicPanelsX, PanelsY = target.MosaicPanelsY, OverlapPercent = target.MosaicOverlapPercent }
                : null
        };
    }

    private bool BelongsToCoordinateCluster(PendingImageImport anchor, PendingImageImport candidate)
    {
        // Both frames need coordinates and must lie within 0.5° of each other; both RA values are
        // passed as they are.
        if (!HasCoordinates(anchor) || !HasCoordinates(candidate))
            return false;
        var distance = AngularDistanceDegrees(anchor.RightAscension!.Value, anchor.Declination!.Value, candidate.RightAscension!.Value, candidate.Declination!.Value);
        if (distance > 0.5)
            return false;
        if (anchor.PositionAngle.HasValue && candidate.PositionAngle.HasValue)
        {
            // Angles compare on the circle: 358° and 2° differ by 4°, not 356°. When either frame
            // has no angle, position alone decides.
            var delta = Math.Abs(anchor.PositionAngle.Value - candidate.PositionAngle.Value) % 360.0;
            delta = Math.Min(delta, 360.0 - delta);
            return delta <= CoordinateClusterPositionAngleToleranceDegrees;
        }
        return true;
    }

    private ImageGroup CreateCoordinateGroup(List<PendingImageImport> cluster)
    {
        // The key comes from the first frame's position and angle, e.g.
        // "coordinates:5.588:-5.391:90", with "-" when it has no angle; the name is the first
        // non-blank object name.
        var first = cluster[0];
        var name = cluster.Select(i => i.ObjectName).FirstOrDefault(n => !string.IsNullOrWhiteSpace(n)) ?? "Unassigned field";
        var key = $"coordinates:{first.RightAscension:0.000}:{first.Declination:0.000}:{first.PositionAngle?.ToString("0", CultureInfo.InvariantCulture) ?? "-"}";
        return CreateImageGroup(cluster, key, StripPanelHints(name), null, "Same sky position", "Frames pointing within half a degree of each other");
    }

    /// <summary>
    /// Frames without coordinates group by stripped object name, else by filter: "fallback:M31",
    /// "fallback:Ha", or "fallback:none" with neither.
    /// </summary>
    private static string BuildFallbackGroupKey(PendingImageImport pending)
    {
        var name = StripPanelHints(pending.ObjectName);
        return string.IsNullOrWhiteSpace(name) ? $"fallback:{pending.Filter ?? "none"}" : $"fallback:{name}";
    }

    private ImageGroup CreateFallbackGroup(string key, List<PendingImageImport> images)
    {
        var name = images.Select(i => StripPanelHints(i.ObjectName)).FirstOrDefault(n => !string.IsNullOrWhiteSpace(n)) ?? "Frames without coordinates";
        return CreateImageGroup(images, key, name, null, "Same object name", "Frames without coordinates grouped by their header");
    }

    /// <summary>
    /// Groups sort by key prefix: target, coordinates, fallback, calibration, then any other.
    /// </summary>
    private static int GetGroupSortOrder(ImageGroup group)
    {
        if (group.Key.StartsWith("target:", StringComparison.Ordinal)) return 0;
        if (group.Key.StartsWith("coordinates:", StringComparison.Ordinal)) return 1;
        if (group.Key.StartsWith("fallback:", StringComparison.Ordinal)) return 2;
        if (group.Key.StartsWith("calibration:", StringComparison.Ordinal)) return 3;
        return 4;
    }

    private bool IsFocusedImage(ImageGroup group, PendingImageImport pending)
        => _groupFocusedImages.TryGetValue(group.Key, out var key) && key == pending.ReviewKey;

    // ─── Review state ────────────────────────────────────────────────────────

    private static bool IsPendingMarkedForImport(PendingImageImport pending) => pending.ReviewDecision == PendingImportReviewDecision.Import;
    /// <summary>
    /// Decision checks used for counts, badges and filtering.
    /// </summary>
    private static bool IsPendingIgnored(PendingImageImport pending) => pending.ReviewDecision == PendingImportReviewDecision.Ignore;
    private static bool IsPendingMarkedForDelete(PendingImageImport pending) => pending.ReviewDecision == PendingImportReviewDecision.Delete;

    /// <summary>
    /// A decision outside the enum (e.g. a cast value of 7) becomes Import. A light frame whose
    /// target is no longer loaded keeps its TargetId and, if it had no name, gets the id's text as
    /// one.
    /// </summary>
    private void NormalizePendingReviewState()
    {
        foreach (var pending in _pendingImports)
        {
            if (!Enum.IsDefined(pending.ReviewDecision))
                pending.ReviewDecision = PendingImportReviewDecision.Import;
            if (pending.TargetId.HasValue && !_scheduledTargets.Any(t => t.Id == pending.TargetId.Value) && RequiresTargetAssignment(pending))
                pending.TargetName ??= pending.TargetId.Value.ToString();
        }
    }

    private void SetReviewDecision(PendingImageImport pending, PendingImportReviewDecision decision)
    {
        pending.ReviewDecision = decision;
    }

    /// <summary>
    /// Removes the frames and their per-frame cache entries; if the previewed frame is among them,
    /// the preview closes.
    /// </summary>
    private void RemovePendingImportsByReviewKeys(HashSet<Guid> keys)
    {
        _pendingImports.RemoveAll(p => keys.Contains(p.ReviewKey));
        foreach (var key in keys)
        {
            _detailReviewSections.Remove(key);
            _localCalibrationMatches.Remove(key);
            _localCalibrationPreviewFrames.Remove(key);
        }
        if (_selectedPreviewImage != null && keys.Contains(_selectedPreviewImage.ReviewKey))
        {
            _selectedPreviewImage = null;
            _showImagePreviewDialog = false;
        }
    }

    /// <summary>
    /// Processed is clamped to total: 7 of 8 gives 88, 9 of 8 gives 100, and no total gives 0. A
    /// null file name keeps the one shown last.
    /// </summary>
    private void UpdateReviewProcessProgress(string status, string? currentFileName = null)
    {
        _reviewProcessStatus = status;
        if (currentFileName != null)
            _reviewCurrentFileName = currentFileName;
        _reviewProcessProgress = _reviewTotalCount <= 0 ? 0 : (int)Math.Round(Math.Min(_reviewProcessedCount, _reviewTotalCount) * 100.0 / _reviewTotalCount);
    }

    /// <summary>
    /// Renders at most once per 150 ms unless forced; Task.Yield then lets the render run before
    /// processing goes on. After disposal the timestamp still moves but nothing renders.
    /// </summary>
    private async Task YieldReviewProcessUiAsync(bool force = false)
    {
        var now = DateTime.UtcNow;
        if (!force && now - _reviewProcessLastUiYieldUtc < TimeSpan.FromMilliseconds(150))
            return;
        _reviewProcessLastUiYieldUtc = now;
        if (_isDisposed)
            return;
        await InvokeAsync(StateHasChanged);
        await Task.Yield();
    }

    /// <summary>
    /// Lists the first three entries of each kind and counts the rest: five failures show three and
    /// "(+2 more)". Each part starts with a space so it can follow a sentence; with no failures the
    /// result is empty.
    /// </summary>
    private static string FormatReviewProcessFailureSummary(List<string> failedFiles, List<string> deleteFailures)
    {
        var parts = new List<string>();
        if (failedFiles.Count > 0)
            parts.Add(" Failed: " + string.Join("; ", failedFiles.Take(3)) + (failedFiles.Count > 3 ? $" (+{failedFiles.Count - 3} more)" : string.Empty));
        if (deleteFailures.Count > 0)
            parts.Add(" Not deleted: " + string.Join(", ", deleteFailures.Take(3)) + (deleteFailures.Count > 3 ? $" (+{deleteFailures.Count - 3} more)" : string.Empty));
        return string.Concat(parts);
    }

    // ─── Review processing helpers ───────────────────────────────────────────

    private static void SanitizePendingImportForApi(PendingImageImport pending)
    {
        // Blank text becomes null and the rest is trimmed.
        pending.Filter = string.IsNullOrWhiteSpace(pending.Filter) ? null : pending.Filter.Trim();
        pending.ObjectName = string.IsNullOrWhiteSpace(pending.ObjectName) ? null : pending.ObjectName.Trim();
        pending.Camera = string.IsNullOrWhiteSpace(pending.Camera) ? null : pending.Camera.Trim();
        pending.Telescope = string.IsNullOrWhiteSpace(pending.Telescope) ? null : pending.Telescope.Trim();
        // An unknown capture date takes the file's last write time in UTC, or the current time
        // when the file is gone; a NaN or negative exposure becomes 0.
        if (pending.CaptureDate == default)
            pending.CaptureDate = File.Exists(pending.FilePath) ? File.GetLastWriteTimeUtc(pending.FilePath) : DateTime.UtcNow;
        if (float.IsNaN(pending.ExposureTime) || pending.ExposureTime < 0)
            pending.ExposureTime = 0;
    }

    /// <summary>Star metrics measured in the review, as header cards written with the image.</summary>
    private static IReadOnlyDictionary<string, string> BuildComputedMetricHeaderValues(PendingImageImport pending)
    {
        // Keys compare case-insensitively; each card is only added when its value is known,
        // formatted in the invariant culture.
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (pending.StarCount.HasValue)
            values["STARCNT"] = pending.StarCount.Value.ToString(CultureInfo.InvariantCulture);
        // The HFR card is filled from HfdPixels; "0.###" keeps up to three decimals, so 2.34567
        // becomes "2.346".
        if (pending.HfdPixels.HasValue)
            values["HFR"] = pending.HfdPixels.Value.ToString("0.###", CultureInfo.InvariantCulture);
        if (pending.FwhmPixels.HasValue)
            values["FWHM"] = pending.FwhmPixels.Value.ToString("0.###", CultureInfo.InvariantCulture);
        if (pending.AverageEccentricity.HasValue)
            values["ECCENTR"] = pending.AverageEccentricity.Value.ToString("0.###", CultureInfo.InvariantCulture);
        if (pending.SignalToNoiseRatio.HasValue)
            values["SNR"] = pending.SignalToNoiseRatio.Value.ToString("0.##", CultureInfo.InvariantCulture);
        // Rounded to whole ADU: 1234.6 becomes "1235".
        if (pending.MedianAdu.HasValue)
            values["MEDIAN"] = pending.MedianAdu.Value.ToString("0", CultureInfo.InvariantCulture);
        if (!string.IsNullOrWhiteSpace(pending.AutoGradeBand))
            values["AM_GRADE"] = pending.AutoGradeBand;
        return values;
    }

    private static string? MergeAdditionalFitsHeaders(string? existingJson, IReadOnlyDictionary<string, string> values)
    {
        // Existing cards go in first, then the new values replace any card of the same name
        // regardless of case.
        var merged = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (!string.IsNullOrWhiteSpace(existingJson))
        {
            try
            {
                var existing = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(existingJson);
                if (existing != null)
                {
                    // Non-string JSON values keep their raw text, so 42 stays "42" and true stays
                    // "true".
                    foreach (var (key, value) in existing)
                        merged[key] = value.ValueKind == JsonValueKind.String ? value.GetString() ?? string.Empty : value.ToString();
                }
            }
            catch (JsonException)
            {
                // Text that isn't a JSON object, an array included, is kept whole under HISTORY.
                merged["HISTORY"] = existingJson;
            }
        }

        foreach (var (key, value) in values)
            merged[key] = value;

        // With nothing to merge the input comes back unchanged, so null stays null.
        return merged.Count == 0 ? existingJson : JsonSerializer.Serialize(merged);
    }

    private void QueueFitsHeaderWriteBackForReviewImage(
        PendingImageImport pending,
        AstroImageDto savedImage,
        ResolvedImagingGoalContext? imagingGoalContext,
        IReadOnlyDictionary<string, string> computedMetricHeaders,
        List<ReviewFitsHeaderWriteBackItem> pendingHeaderWriteBacks)
    {
        // The accumulator carries the caller's list itself, so anything added to it lands in
        // pendingHeaderWriteBacks.
        var accumulator = new ReviewCreationTimingAccumulator { pendingHeaderWriteBacks = pendingHeaderWriteBacks };
        AggregateReviewWriteBackAndMetrics(pending, savedImage, imagingGoalContext, computedMetricHeaders, ref accumulator);
    }

    /// <summary>Writes image id, checksum, goal and metric cards into the source files; returns the failure count.</summary>
    private async Task<int> WriteReviewFitsHeadersAsync(List<ReviewFitsHeaderWriteBackItem> items)
    {
        if (items.Count == 0)
            return 0;

        UpdateReviewProcessProgress("Writing FITS headers", $"{items.Count} file(s)");
        await YieldReviewProcessUiAsync(force: true);
        var failures = 0;
        // The semaphore caps parallel writes at MaxConcurrentReviewHeaderWriteBacks; it is
        // disposed after WhenAll, once every task has released it.
        using var gate = new SemaphoreSlim(MaxConcurrentReviewHeaderWriteBacks);
        var tasks = items.Select(async item =>
        {
            await gate.WaitAsync();
            try
            {
                var ok = await FitsMetadataService.UpdateFitsHeaderBatchAsync(
                    item.Pending.FilePath,
                    item.AstroImageId,
                    item.Checksum,
                    item.ImagingGoalId,
                    item.AdditionalHeaders);
                // The tasks run in parallel, so the count is increased atomically; a false result
                // and an exception each count as one failure.
                if (!ok)
                    Interlocked.Increment(ref failures);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "FITS header write-back failed for {File}", item.Pending.FilePath);
                Interlocked.Increment(ref failures);
            }
            finally
            {
                gate.Release();
            }
        });
        await Task.WhenAll(tasks);
        return failures;
    }

    /// <summary>
    /// No target or a non-mosaic one gets no panel; a mosaic frame uses its stored panel, else
    /// "panel N" from its object or file name.
    /// </summary>
    private static ResolvedPanelAssignment ResolvePanelAssignment(PendingImageImport pending, ScheduledTargetDto? target)
    {
        if (target is not { IsMosaic: true })
            return new ResolvedPanelAssignment();
        return new ResolvedPanelAssignment { Panel = pending.PanelNumber ?? TryParsePanelNumber(pending.ObjectName ?? pending.FileName) };
    }

    /// <summary>
    /// FilterName when set, else the goal's filter value as text.
    /// </summary>
    private static string GetGoalFilterLabel(ImagingGoalDto goal)
        => !string.IsNullOrWhiteSpace(goal.FilterName) ? goal.FilterName! : goal.Filter.ToString();

    private static ResolvedImagingGoalContext? ResolveImagingGoalContext(ScheduledTargetDto? target, PendingImageImport pending)
    {
        // Calibration frames and frames without a target get no goal; nor does a frame without a
        // filter, since both passes need one.
        if (target == null || pending.IsCalibrationFrame)
            return null;
        var filter = NormalizeSuggestionText(pending.Filter);
        // First pass: a goal that is enabled or not completed, with the frame's filter, and with
        // no exposure (0 or less) or one within 0.5 s. Second pass: the first listed goal with
        // that filter, in any state. A Ha 300 s frame takes a Ha 300 s goal; a Ha 120 s frame with
        // only 180 s and 300 s Ha goals gets the first-listed one.
        var goal = target.ImagingGoals
            .Where(g => g.IsEnabled || !g.IsCompleted)
            .FirstOrDefault(g => filter.Length > 0 && NormalizeSuggestionText(GetGoalFilterLabel(g)) == filter
                && (g.ExposureTimeSeconds <= 0 || Math.Abs(g.ExposureTimeSeconds - pending.ExposureTime) < 0.5))
            ?? target.ImagingGoals.FirstOrDefault(g => filter.Length > 0 && NormalizeSuggestionText(GetGoalFilterLabel(g)) == filter);
        if (goal == null)
            return null;
        // A goal exposure of 0 or less becomes null.
        return new ResolvedImagingGoalContext
        {
            GoalId = goal.Id,
            DisplayName = $"{target.Name} · {GetGoalFilterLabel(goal)}",
            FilterLabel = GetGoalFilterLabel(goal),
            ExposureTimeSeconds = goal.ExposureTimeSeconds > 0 ? goal.ExposureTimeSeconds : null
        };
    }

    private ResolvedImagingGoalContext? GetResolvedPreviewImagingGoalContext()
    {
        // Resolves the goal for the previewed frame's target; null with no preview or no target.
        if (_selectedPreviewImage?.TargetId is not { } targetId)
            return null;
        return ResolveImagingGoalContext(_scheduledTargets.FirstOrDefault(t => t.Id == targetId), _selectedPreviewImage);
    }

    private async Task EnsureMissingImagingGoalsForReviewImportsAsync(List<PendingImageImport> pendingToProcess)
    {
        // Frames whose filter has no goal on their target keep importing without a goal link;
        // the review lists them so the goal can be added on the target.
        foreach (var pending in pendingToProcess.Where(p => RequiresTargetAssignment(p) && p.TargetId.HasValue))
        {
            var target = _scheduledTargets.FirstOrDefault(t => t.Id == pending.TargetId!.Value);
            // Added once per frame; the prefix check keeps repeated runs from stacking the
            // warning.
            if (target != null && ResolveImagingGoalContext(target, pending) == null
                && !pending.Warnings.Any(w => w.StartsWith(MissingImagingGoalWarningPrefix, StringComparison.Ordinal)))
            {
                pending.Warnings.Add($"{MissingImagingGoalWarningPrefix} filter {pending.Filter ?? "(none)"} on {target.Name}.");
            }
        }
        await Task.CompletedTask;
    }

    private async Task<ScheduledSessionDto?> FindOrCreateSession(AstroImageDto dto, ScheduledTargetDto target, int? panel)
    {
        // The night is the capture time less 12 hours, as a date: a frame at 02:00 belongs to the
        // night that began the day before, one at 23:30 to its own day.
        var nightDate = dto.CaptureDate.AddHours(-12).Date;
        // _allSessions is searched first, then the backend; a null panel matches a session with
        // any panel.
        var cached = _allSessions.FirstOrDefault(s => s.ScheduledTargetId == target.Id
            && s.SessionDate.Date == nightDate
            && (panel == null || s.PanelNumber == panel));
        if (cached != null)
            return cached;

        try
        {
            var existing = (await ScheduledSessionApiService.GetSessionsByTargetAsync(target.Id))
                .FirstOrDefault(s => s.SessionDate.Date == nightDate && (panel == null || s.PanelNumber == panel));
            if (existing != null)
                return existing;

            // With no session found, one is created for that night, spanning this frame's exposure
            // and marked Completed.
            return await ScheduledSessionApiService.CreateSessionAsync(new ScheduledSessionDto
            {
                Id = Guid.NewGuid(),
                ScheduledTargetId = target.Id,
                TargetName = target.Name,
                SessionDate = nightDate,
                StartTimeUtc = dto.CaptureDate,
                EndTimeUtc = dto.CaptureDate.AddSeconds(dto.ExposureTime),
                PanelNumber = panel,
                EffectiveFilterName = dto.Filter,
                Status = "Completed",
                CreatedAt = DateTime.UtcNow
            });
        }
        catch (Exception ex)
        {
            // Any failure is logged and the frame goes on without a session.
            Logger.LogWarning(ex, "No session could be found or created for {Target}", target.Name);
            return null;
        }
    }

    private async Task<AstroImageDto?> SyncExistingAstroImageAsync(PendingImageImport pending, AstroImageDto dto)
    {
        // Only for frames with ExistingAstroImageId; the DTO takes that id and is sent as an
        // update, and .Value throws InvalidOperationException when it is null.
        dto.Id = pending.ExistingAstroImageId!.Value;
        return await AstroImageApiService.UpdateImageAsync(dto);
    }

    private async Task<AstroImageDto?> ResolveDuplicateAstroImageForImportAsync(PendingImageImport pending, AstroImageDto dto, string? error)
    {
        try
        {
            // Looks the image up by its full library path (folder plus name) or its checksum, and
            // stores the id found on the frame; error is only used in the log when the lookup
            // fails.
            var existing = await AstroImageApiService.GetImageByFilePathOrChecksumAsync(
                Path.Combine(dto.FilePath, dto.FileName),
                dto.Checksum);
            if (existing != null)
            {
                pending.ExistingAstroImageId = existing.Id;
            }
            return existing;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Duplicate {File} could not be resolved: {Error}", pending.FileName, error);
            return null;
        }
    }

    private async Task<CapturedImageDto?> BuildCapturedImageForImportAsync(
        AstroImageDto astroImage,
        PendingImageImport pending,
        ResolvedPanelAssignment panelAssignment,
        ResolvedImagingGoalContext? imagingGoalContext)
    {
        // Only images linked to a scheduled target get a capture.
        if (!astroImage.ScheduledTargetId.HasValue)
            return null;

        var target = _scheduledTargets.FirstOrDefault(t => t.Id == astroImage.ScheduledTargetId.Value);
        // Missing image values become 0 (coordinates, focal length, pixel scale, analysis size)
        // and a missing session Guid.Empty. SourcePath points at the uncalibrated original when
        // auto-calibration replaced the file. With no grade IsAccepted is true; a grade score of
        // 72.6 is stored as 73.
        var capture = new CapturedImageDto
        {
            Id = Guid.NewGuid(),
            AstroImageId = astroImage.Id,
            ScheduledTargetId = astroImage.ScheduledTargetId,
            SessionId = astroImage.ScheduledSessionId ?? Guid.Empty,
            ImagingGoalId = imagingGoalContext?.GoalId,
            TargetName = target?.Name ?? pending.TargetName,
            CapturedAt = astroImage.CaptureDate,
            ExposureTimeSeconds = astroImage.ExposureTime,
            Filter = astroImage.Filter ?? string.Empty,
            FilterName = astroImage.Filter,
            Gain = (int)Math.Round(astroImage.Gain),
            Offset = astroImage.Offset,
            CameraName = astroImage.Camera,
            TelescopeName = astroImage.Telescope,
            CameraTemperature = astroImage.SensorTemperature,
            RightAscension = astroImage.RightAscension ?? 0,
            Declination = astroImage.Declination ?? 0,
            FocalLength = astroImage.FocalLength ?? 0,
            PixelScale = astroImage.PixelScaleX ?? 0,
            FocuserPosition = astroImage.FocusPosition,
            FileName = astroImage.FileName,
            FilePath = Path.Combine(astroImage.FilePath, astroImage.FileName),
            SourcePath = pending.AutoCalibrationOriginalFilePath ?? pending.FilePath,
            SourceSystem = "Import",
            StarCount = pending.StarCount,
            HfdPixels = pending.HfdPixels,
            Eccentricity = pending.AverageEccentricity,
            MedianAdu = pending.MedianAdu,
            BackgroundMean = pending.BackgroundLevel,
            Snr = pending.SignalToNoiseRatio,
            ImageWidth = pending.ReviewAnalysisWidth ?? 0,
            ImageHeight = pending.ReviewAnalysisHeight ?? 0,
            PanelNumber = panelAssignment.Panel,
            GradeBand = pending.AutoGradeBand,
            GradeScore = pending.AutoGradeScore.HasValue ? (int)Math.Round(pending.AutoGradeScore.Value) : null,
            IsAccepted = pending.AutoGradeAccepted ?? true,
            CreatedAt = DateTime.UtcNow
        };
        await Task.CompletedTask;
        return capture;
    }

    private void UpdateCapturedImageCache(CapturedImageDto capture)
    {
        _capturedImageCache[capture.Id] = capture;
    }

    private static void QueueImportedCaptureThumbnailBackfill(List<ImportedCaptureThumbnailBackfillItem> queue, CapturedImageDto capture, PendingImageImport? pending)
    {
        // Captures that already have a thumbnail, or whose file is gone, are not queued.
        if (pending == null || !string.IsNullOrWhiteSpace(capture.ThumbnailBase64) || !File.Exists(pending.FilePath))
            return;
        queue.Add(new ImportedCaptureThumbnailBackfillItem(capture, pending.FilePath));
    }

    /// <summary>Renders thumbnails of the linked captures from their files and sends them to the backend, one at a time.</summary>
    private void StartImportedCaptureThumbnailBackfill(List<ImportedCaptureThumbnailBackfillItem> queue)
    {
        if (queue.Count == 0)
            return;
        // The items are copied, so the caller may clear or reuse the queue; the work runs on the
        // thread pool and is not awaited.
        var items = queue.ToList();
        _ = Task.Run(async () =>
        {
            foreach (var item in items)
            {
                // Stops at the next item once the component is disposed.
                if (_isDisposed)
                    return;
                try
                {
                    // Two renders per file, thumbnail and micro thumbnail, sent in one update; a
                    // failure skips only that capture.
                    var (thumbnail, _, _) = await FitsImageService.GenerateStretchedPreviewAsync(item.FilePath, ImportedCaptureThumbnailWidth, ImportedCaptureThumbnailHeight);
                    var (micro, _, _) = await FitsImageService.GenerateStretchedPreviewAsync(item.FilePath, ImportedCaptureMicroThumbnailWidth, ImportedCaptureMicroThumbnailHeight);
                    await CapturedImageApiService.UpdateThumbnailsAsync(item.Capture.Id, new CapturedImageThumbnailUpdateDto
                    {
                        ThumbnailBase64 = Convert.ToBase64String(thumbnail),
                        MicroThumbnailBase64 = Convert.ToBase64String(micro)
                    });
                }
                catch (Exception ex)
                {
                    Logger.LogDebug(ex, "Thumbnail backfill failed for {File}", item.FilePath);
                }
            }
        });
    }

    private async Task MarkImportedCaptureCalibratedAsync(CapturedImageDto capture, PendingImageImport? pending)
    {
        // Only frames calibrated on import get the note, appended to any existing one.
        if (pending is not { AutoCalibrationAppliedOnImport: true })
            return;
        // The note is set on the caller's capture before saving, so that object keeps it even if
        // the save fails; the cache only takes the server's copy.
        capture.Notes = string.IsNullOrWhiteSpace(capture.Notes)
            ? "Calibrated on import."
            : capture.Notes + " Calibrated on import.";
        try
        {
            var updated = await CapturedImageApiService.UpdateCapturedImageAsync(capture);
            if (updated != null)
                UpdateCapturedImageCache(updated);
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Calibration note could not be saved for {File}", pending.FileName);
        }
    }

    private async Task<(bool Succeeded, string? Warning)> MovePendingImportToStorageForReviewAsync(PendingImageImport pending)
    {
        // Target is <storage>/<target or object, panel hint stripped>/<filter>, e.g.
        // M31/Ha/M31_001.fits; without a storage folder nothing moves.
        var storageRoot = _overrideImportPath;
        if (string.IsNullOrWhiteSpace(storageRoot))
            return (false, "No storage folder is set.");
        try
        {
            var folder = Path.Combine(storageRoot, StripPanelHints(pending.TargetName ?? pending.ObjectName ?? "Unassigned"), pending.Filter ?? "NoFilter");
            Directory.CreateDirectory(folder);
            var destination = Path.Combine(folder, pending.FileName);
            // An existing file at the destination is never overwritten; the move is refused with a
            // warning.
            if (File.Exists(destination))
                return (false, $"{destination} already exists.");
            // Moved on the thread pool; FilePath changes only after success, so a failed move
            // leaves the frame on its old file.
            await Task.Run(() => File.Move(pending.FilePath, destination));
            pending.FilePath = destination;
            return (true, null);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    // ─── Local calibration ───────────────────────────────────────────────────

    private bool ShouldOfferLocalCalibration(PendingImageImport pending)
        => !pending.IsCalibrationFrame && !pending.IsCalibrationMaster && _localCalibrationLibrary.Any(e => e.IsEnabled);

    private static bool ShouldSaveCalibratedResultOnImport(PendingImageImport pending) => pending.SaveCalibratedResultOnImport;

    /// <summary>
    /// Gain is rounded to an integer; the image size is the analysis size, so frames that weren't
    /// analysed send none.
    /// </summary>
    private LocalCalibrationMatchRequest BuildLocalCalibrationMatchRequest(PendingImageImport pending) => new()
    {
        SourceFilePath = pending.FilePath,
        FilterName = pending.Filter,
        CameraName = pending.Camera,
        TelescopeName = pending.Telescope,
        ExposureTimeSeconds = pending.ExposureTime,
        Gain = pending.Gain.HasValue ? (int)Math.Round(pending.Gain.Value) : null,
        Offset = pending.Offset,
        SensorTemperature = pending.SensorTemperature,
        ImageWidth = pending.ReviewAnalysisWidth,
        ImageHeight = pending.ReviewAnalysisHeight,
        CapturedAtUtc = pending.CaptureDate
    };

    private async Task<LocalCalibrationSet> EnsureLocalCalibrationSetAsync(PendingImageImport pending)
    {
        // One match per frame, cached by review key until InvalidateAllLocalCalibrationMatches or
        // the frame's removal.
        if (_localCalibrationMatches.TryGetValue(pending.ReviewKey, out var cached))
            return cached;
        var set = await LocalCalibrationService.ResolveBestMatchAsync(BuildLocalCalibrationMatchRequest(pending));
        _localCalibrationMatches[pending.ReviewKey] = set;
        return set;
    }

    /// <summary>
    /// Called while rendering: a cached set comes back at once; otherwise matching starts in the
    /// background and null is returned, which the badges show as still looking, until the render
    /// after it finishes.
    /// </summary>
    private LocalCalibrationSet? GetResolvedLocalCalibrationSet(PendingImageImport pending)
    {
        if (_localCalibrationMatches.TryGetValue(pending.ReviewKey, out var set))
            return set;
        _ = ResolveLocalCalibrationInBackgroundAsync(pending);
        return null;
    }

    private async Task ResolveLocalCalibrationInBackgroundAsync(PendingImageImport pending)
    {
        try
        {
            await EnsureLocalCalibrationSetAsync(pending);
            if (!_isDisposed)
                await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            // A failed match is only logged and nothing is cached, so a later call tries again.
            Logger.LogDebug(ex, "Local calibration match failed for {File}", pending.FileName);
        }
    }

    private void InvalidateAllLocalCalibrationMatches()
    {
        _localCalibrationMatches.Clear();
        _localCalibrationPreviewFrames.Clear();
    }

    /// <summary>
    /// Any frame type other than Dark, Flat or Bias reads the dark-flat entry.
    /// </summary>
    private static LocalCalibrationLibraryEntry? GetCalibrationEntry(LocalCalibrationSet? set, CloudCaptureFrameTypeDto frameType) => frameType switch
    {
        CloudCaptureFrameTypeDto.Dark => set?.DarkEntry,
        CloudCaptureFrameTypeDto.Flat => set?.FlatEntry,
        CloudCaptureFrameTypeDto.Bias => set?.BiasEntry,
        _ => set?.DarkFlatEntry
    };

    private static string GetLocalCalibrationFrameMatchBadgeCss(LocalCalibrationSet? set, CloudCaptureFrameTypeDto frameType)
        => GetCalibrationEntry(set, frameType) != null
            ? "image-import-preview-summary-chip border-emerald-200 bg-emerald-50 text-emerald-700"
            : "image-import-preview-summary-chip border-amber-200 bg-amber-50 text-amber-700";

    /// <summary>
    /// Three titles: the matched master's name, "Looking for..." while the set is unresolved
    /// (null), or no match once resolved.
    /// </summary>
    private static string GetLocalCalibrationFrameMatchTitle(LocalCalibrationSet? set, CloudCaptureFrameTypeDto frameType)
        => GetCalibrationEntry(set, frameType)?.DisplayName is { Length: > 0 } name
            ? $"{frameType} master: {name}"
            : set == null ? $"Looking for a {frameType.ToString().ToLowerInvariant()} master..." : $"No {frameType.ToString().ToLowerInvariant()} master matched.";

    private static string GetLocalCalibrationFrameMatchLabel(LocalCalibrationSet? set, CloudCaptureFrameTypeDto frameType)
        => GetCalibrationEntry(set, frameType) != null ? $"{frameType} ✓" : $"{frameType} –";

    /// <summary>
    /// Same pattern as GetResolvedLocalCalibrationSet: false while the calibrated frame isn't
    /// cached, with a load started for a later render.
    /// </summary>
    private bool TryGetSelectedPreviewCalibratedFrame(out LocalCalibrationFrame frame)
    {
        frame = null!;
        if (_selectedPreviewImage == null)
            return false;
        if (_localCalibrationPreviewFrames.TryGetValue(_selectedPreviewImage.ReviewKey, out var cached))
        {
            frame = cached;
            return true;
        }
        _ = LoadLocalCalibrationPreviewAsync(_selectedPreviewImage);
        return false;
    }

    private async Task LoadLocalCalibrationPreviewAsync(PendingImageImport pending)
    {
        // HashSet.Add returns false for a key already present, so one load per frame runs at a
        // time.
        if (!_localCalibrationPreviewLoading.Add(pending.ReviewKey))
            return;
        try
        {
            var set = await EnsureLocalCalibrationSetAsync(pending);
            // Nothing is cached when no master matched or the loader returned null, so a later
            // request loads again.
            if (set.HasAnyMatch)
            {
                var frame = await LocalCalibrationService.LoadCalibratedFrameAsync(pending.FilePath, set);
                if (frame != null)
                    _localCalibrationPreviewFrames[pending.ReviewKey] = frame;
            }
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Calibrated preview failed for {File}", pending.FileName);
        }
        finally
        {
            // The loading mark is cleared even after a failure, and the view renders the new
            // state.
            _localCalibrationPreviewLoading.Remove(pending.ReviewKey);
            if (!_isDisposed)
                await InvokeAsync(StateHasChanged);
        }
    }

    private bool IsLocalCalibrationPreviewLoading(PendingImageImport pending) => _localCalibrationPreviewLoading.Contains(pending.ReviewKey);

    private static string GetLocalCalibrationPreviewIdentity(PendingImageImport pending) => $"calibrated:{pending.ReviewKey}";

    /// <summary>
    /// Next to the source, with "_calibrated" before the extension: lights/M31_001.fits gives
    /// lights/M31_001_calibrated.fits.
    /// </summary>
    private string BuildLocalCalibratedImportPathForReview(PendingImageImport pending)
    {
        var directory = Path.GetDirectoryName(pending.FilePath) ?? string.Empty;
        return Path.Combine(directory, Path.GetFileNameWithoutExtension(pending.FilePath) + "_calibrated" + Path.GetExtension(pending.FilePath));
    }

    /// <summary>
    /// calibratedPath is the frame's FilePath at the time of the call, so it names the calibrated
    /// file only once FilePath points there; the time uses the round-trip "O" format.
    /// </summary>
    private static string BuildImportCalibrationSummaryJson(string source, string summary, PendingImageImport pending, string originalPath)
        => JsonSerializer.Serialize(new Dictionary<string, string?>
        {
            ["source"] = source,
            ["summary"] = summary,
            ["originalPath"] = originalPath,
            ["calibratedPath"] = pending.FilePath,
            ["calibratedAtUtc"] = DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture)
        });

    private const string CalibrationImportWarningPrefix = "Auto-Calibration";

    /// <summary>
    /// Removes warnings starting with "Auto-Calibration" or "Calibrated output", so
    /// ReplaceCalibrationImportWarning leaves at most one calibration warning.
    /// </summary>
    private static void ClearCalibrationImportWarnings(PendingImageImport pending)
        => pending.Warnings.RemoveAll(w => w.StartsWith(CalibrationImportWarningPrefix, StringComparison.Ordinal) || w.StartsWith("Calibrated output", StringComparison.Ordinal));

    private static void ReplaceCalibrationImportWarning(PendingImageImport pending, string warning)
    {
        ClearCalibrationImportWarnings(pending);
        pending.Warnings.Add(warning);
    }

    private async Task<bool> SaveCalibrationMasterHeadersCoreAsync(PendingImageImport pending, bool saveTemplate)
    {
        // Only files whose format supports embedded write-back. IMAGETYP and EXPTIME are always
        // written, FILTER, GAIN and CCD-TEMP only when known; IMAGETYP is the inferred type in
        // upper case, e.g. "DARKFLAT". A failure is logged and returns false.
        if (!FitsMetadataService.SupportsEmbeddedHeaderWriteback(pending.FilePath))
            return false;
        var headers = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["IMAGETYP"] = InferCalibrationFrameType(pending).ToString().ToUpperInvariant(),
            ["EXPTIME"] = pending.ExposureTime
        };
        if (!string.IsNullOrWhiteSpace(pending.Filter))
            headers["FILTER"] = pending.Filter;
        if (pending.Gain.HasValue)
            headers["GAIN"] = pending.Gain.Value;
        if (pending.SensorTemperature.HasValue)
            headers["CCD-TEMP"] = pending.SensorTemperature.Value;
        try
        {
            return await FitsMetadataService.UpdateEmbeddedHeadersAsync(pending.FilePath, headers);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Master headers could not be written to {File}", pending.FilePath);
            return false;
        }
    }

    /// <summary>
    /// Order matters: "flatdark" contains "flat", so dark flats are checked first. "offset" counts
    /// as bias and anything else is Dark: "master_flatdark_10s" gives DarkFlat, "MasterFlat_Ha"
    /// Flat, "master_0001" Dark.
    /// </summary>
    private static CloudCaptureFrameTypeDto InferCalibrationFrameType(PendingImageImport pending)
    {
        var name = pending.FileName;
        if (name.Contains("flatdark", StringComparison.OrdinalIgnoreCase) || name.Contains("darkflat", StringComparison.OrdinalIgnoreCase))
            return CloudCaptureFrameTypeDto.DarkFlat;
        if (name.Contains("bias", StringComparison.OrdinalIgnoreCase) || name.Contains("offset", StringComparison.OrdinalIgnoreCase))
            return CloudCaptureFrameTypeDto.Bias;
        if (name.Contains("flat", StringComparison.OrdinalIgnoreCase))
            return CloudCaptureFrameTypeDto.Flat;
        return CloudCaptureFrameTypeDto.Dark;
    }

    private static LocalCalibrationLibraryEntry BuildCalibrationEntryMetadataOverride(LocalCalibrationLibraryEntry entry, PendingImageImport pending)
    {
        // Changes and returns the same entry: the frame type is always replaced from the file
        // name, the other fields only fill gaps, and an unknown capture date leaves
        // EffectiveFromUtc null.
        entry.FrameType = InferCalibrationFrameType(pending);
        entry.FilterName ??= pending.Filter;
        entry.CameraName ??= pending.Camera;
        entry.TelescopeName ??= pending.Telescope;
        entry.ExposureTimeSeconds ??= pending.ExposureTime;
        entry.Gain ??= pending.Gain.HasValue ? (int)Math.Round(pending.Gain.Value) : null;
        entry.Offset ??= pending.Offset;
        entry.SensorTemperature ??= pending.SensorTemperature;
        entry.EffectiveFromUtc ??= pending.CaptureDate == default ? null : pending.CaptureDate;
        entry.UpdatedUtc = DateTime.UtcNow;
        return entry;
    }

    // ─── Markup ──────────────────────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are literals so Blazor's diff can match elements between renders; new
        // elements need their own fixed numbers, never computed ones.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "image-import-workspace am-card space-y-4 p-4");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "image-import-workspace__header");
        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "class", "am-card__title");
        builder.AddContent(6, "Review import");
        builder.CloseElement();
        builder.OpenElement(7, "p");
        builder.AddAttribute(8, "class", "text-sm text-slate-500");
        builder.AddContent(9, "Scan a folder of FITS or XISF frames, check their headers and star metrics, then process the review into the image library.");
        builder.CloseElement();
        builder.CloseElement();

        // Folder row, scan status, review list and dialogs, in that order on the page.
        BuildFolderRow(builder);
        BuildScanStatus(builder);
        BuildReviewList(builder);
        BuildDialogs(builder);

        builder.CloseElement();
    }

    private void BuildFolderRow(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "image-import-folder flex flex-wrap items-center gap-2");
        builder.OpenElement(22, "label");
        builder.AddAttribute(23, "class", "form-label");
        builder.AddContent(24, "Working folder");
        builder.CloseElement();
        builder.OpenElement(25, "input");
        builder.AddAttribute(26, "type", "text");
        builder.AddAttribute(27, "class", "form-control image-import-folder__path");
        builder.AddAttribute(28, "placeholder", "Folder with FITS or XISF frames");
        builder.AddAttribute(29, "value", _selectedWorkingDirectory);
        builder.AddAttribute(30, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleWorkingDirectoryChanged));
        builder.CloseElement();
        builder.OpenElement(31, "button");
        builder.AddAttribute(32, "type", "button");
        builder.AddAttribute(33, "class", "am-action-btn image-import-folder__browse");
        builder.AddAttribute(34, "disabled", _isScanning);
        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BrowseWorkingDirectoryAsync));
        builder.AddContent(36, "Choose folder");
        builder.CloseElement();
        builder.OpenElement(37, "button");
        builder.AddAttribute(38, "type", "button");
        builder.AddAttribute(39, "class", "am-action-btn am-action-btn--primary image-import-folder__scan");
        // Disabled during a scan or review processing, or with no folder; Stop scan only exists
        // while a scan runs.
        builder.AddAttribute(40, "disabled", _isScanning || _isProcessingReview || string.IsNullOrWhiteSpace(_selectedWorkingDirectory));
        builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ScanWorkingDirectoryAsync));
        builder.AddContent(42, "Scan folder");
        builder.CloseElement();
        if (_isScanning)
        {
            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "type", "button");
            builder.AddAttribute(45, "class", "am-action-btn");
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelImport));
            builder.AddContent(47, "Stop scan");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void BuildScanStatus(RenderTreeBuilder builder)
    {
        // During a scan only the progress line is shown.
        if (_isScanning)
        {
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "image-import-scan-progress text-sm");
            builder.AddContent(62, $"{_importStage}: {_processedFileCount} of {_totalFilesFound} file(s) ({_importProgress}%)");
            if (!string.IsNullOrWhiteSpace(_currentFileName))
                builder.AddContent(63, " · " + _currentFileName);
            builder.CloseElement();
            return;
        }

        // Before the first scan there are no results and nothing is shown.
        if (_importResults == null)
            return;

        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "image-import-scan-summary text-sm");
        builder.AddContent(66, $"Scan: {_importResults.ImportedCount} frame(s) read, {_importResults.SkippedCount} skipped, {_importResults.FailedCount} unreadable");
        builder.CloseElement();

        if (_importResults.FailedFiles.Count > 0)
        {
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "image-import-scan-failures rounded-2xl border border-rose-200 bg-rose-50 p-3 text-sm text-rose-700");
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "font-semibold");
            builder.AddContent(71, $"{_importResults.FailedFiles.Count} file(s) could not be read:");
            builder.CloseElement();
            builder.OpenElement(72, "ul");
            foreach (var failed in _importResults.FailedFiles)
            {
                builder.OpenElement(73, "li");
                builder.AddContent(74, failed);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // Skipped files are listed only when the latest scan skipped any.
        if (_showLatestRunSkippedFiles && _importResults.SkippedFiles.Count > 0)
        {
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "image-import-scan-skipped text-sm text-slate-500");
            builder.OpenElement(77, "ul");
            foreach (var skipped in _importResults.SkippedFiles)
            {
                builder.OpenElement(78, "li");
                builder.AddContent(79, $"{Path.GetFileName(skipped.FilePath)}: {skipped.Reason}");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    private void BuildReviewList(RenderTreeBuilder builder)
    {
        // With no frames in review the toolbar and groups are not drawn.
        if (!_pendingImports.Any())
            return;

        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "image-import-review-toolbar flex flex-wrap items-center justify-between gap-2");
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "text-sm font-semibold");
        // Counts only frames whose decision is Import.
        var ready = _pendingImports.Count(IsPendingMarkedForImport);
        builder.AddContent(104, $"{_pendingImports.Count} frame(s) in review, {ready} ready");
        builder.CloseElement();
        builder.OpenElement(105, "button");
        builder.AddAttribute(106, "type", "button");
        builder.AddAttribute(107, "class", "am-action-btn am-action-btn--primary image-import-review-process");
        // Processing can't start during a scan or while it already runs.
        builder.AddAttribute(108, "disabled", _isProcessingReview || _isScanning);
        builder.AddAttribute(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PerformReviewProcessAsync));
        builder.AddContent(110, _isProcessingReview ? "Processing..." : "Process review");
        builder.CloseElement();
        builder.CloseElement();

        if (_isProcessingReview)
        {
            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "image-import-review-progress text-sm");
            builder.AddContent(113, $"{_reviewProcessStatus} ({_reviewProcessedCount}/{_reviewTotalCount}, {_reviewProcessProgress}%)");
            if (!string.IsNullOrWhiteSpace(_reviewCurrentFileName))
                builder.AddContent(114, " · " + _reviewCurrentFileName);
            builder.CloseElement();
        }

        // Groups are rebuilt from _pendingImports on each render.
        foreach (var group in GetGroupedImages())
        {
            builder.OpenElement(120, "section");
            // Keyed by group key so a group keeps its DOM elements when groups reorder.
            builder.SetKey(group.Key);
            builder.AddAttribute(121, "class", "image-import-group rounded-2xl border border-slate-200 p-3");
            builder.AddAttribute(122, "data-group", group.Key);

            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "image-import-group__header flex flex-wrap items-center gap-2");
            builder.OpenElement(125, "h3");
            builder.AddAttribute(126, "class", "text-base font-semibold");
            builder.AddContent(127, group.TargetName);
            builder.CloseElement();
            builder.OpenElement(128, "span");
            builder.AddAttribute(129, "class", "text-xs text-slate-500");
            builder.AddContent(130, $"{group.GroupingHint} · {group.Images.Count} frame(s)");
            builder.CloseElement();

            // The group's target select appears only for groups containing a light frame.
            if (GroupRequiresTargetAssignment(group))
            {
                AddSelect(builder, GetGroupTargetDropdownCssClass(group, "form-select image-import-target-select"), "Scheduled target", "-- Select a scheduled target --",
                    _scheduledTargets.Select(t => (t.Id, t.Name)), GetCurrentGroupSelectedTargetId(group),
                    EventCallback.Factory.Create<ChangeEventArgs>(this, args => HandleGroupTargetChanged(group, args)));
                AddNewTargetButton(builder, EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenCreateTargetDialog(group)));
            }
            builder.CloseElement();

            foreach (var pending in group.Images)
            {
                BuildReviewRow(builder, group, pending);
            }

            builder.CloseElement();
        }
    }

    private void BuildReviewRow(RenderTreeBuilder builder, ImageGroup group, PendingImageImport pending)
    {
        builder.OpenElement(160, "div");
        // Keyed by ReviewKey so row state stays with its frame when rows move.
        builder.SetKey(pending.ReviewKey);
        builder.AddAttribute(161, "class", GetCompactImageRowCss(group, pending) + " image-import-review-row mt-2");
        builder.AddAttribute(162, "data-file", pending.FileName);

        builder.OpenElement(163, "div");
        builder.AddAttribute(164, "class", "flex flex-wrap items-center gap-2");
        builder.OpenElement(165, "strong");
        builder.AddAttribute(166, "class", "image-import-review-row__file");
        builder.AddContent(167, pending.FileName);
        builder.CloseElement();
        builder.OpenElement(168, "span");
        builder.AddAttribute(169, "class", GetReviewDecisionBadgeCss(pending, false));
        builder.AddContent(170, GetCompactReviewDecisionLabel(pending));
        builder.CloseElement();
        if (pending.IsCalibrationFrame)
        {
            builder.OpenElement(171, "span");
            builder.AddAttribute(172, "class", "image-import-preview-summary-chip");
            builder.AddContent(173, pending.IsCalibrationMaster ? "Calibration master" : "Calibration frame");
            builder.CloseElement();
        }
        if (pending.TargetSuggestion != null)
        {
            builder.OpenElement(174, "span");
            builder.AddAttribute(175, "class", GetSuggestionBadgeCss(pending.TargetSuggestion) + " image-import-target-suggestion rounded-full border px-2 text-xs");
            builder.AddAttribute(176, "title", pending.TargetSuggestion.Reason);
            builder.AddContent(177, $"{pending.TargetSuggestion.DisplayName} ({pending.TargetSuggestion.ConfidencePercent}%)");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(178, "div");
        builder.AddAttribute(179, "class", "image-import-header-values flex flex-wrap gap-x-3 text-xs text-slate-600");
        // An unknown date and an offset of 0 are hidden, since AddHeaderValue skips blank values.
        AddHeaderValue(builder, "Date", pending.CaptureDate == default ? null : pending.CaptureDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        AddHeaderValue(builder, "Exposure", pending.ExposureTime.ToString("0.###", CultureInfo.InvariantCulture) + "s");
        AddHeaderValue(builder, "Filter", pending.Filter);
        AddHeaderValue(builder, "Gain", pending.Gain?.ToString("0.##", CultureInfo.InvariantCulture));
        AddHeaderValue(builder, "Offset", pending.Offset != 0 ? pending.Offset.ToString(CultureInfo.InvariantCulture) : null);
        AddHeaderValue(builder, "Object", pending.ObjectName);
        AddHeaderValue(builder, "Target", pending.TargetName);
        AddHeaderValue(builder, "Setup", GetCompactSetupSummary(pending));
        builder.CloseElement();

        // The frame's own target, observatory and equipment; a target chosen here or made from the
        // row goes to this frame only, while the group's choice above goes to every frame of the group.
        builder.OpenElement(184, "div");
        builder.AddAttribute(185, "class", "image-import-review-row__setup flex flex-wrap items-center gap-2");
        // Target controls only for light frames; the observatory and equipment selects write
        // straight into the frame's suggestions.
        if (RequiresTargetAssignment(pending))
        {
            AddSelect(builder, GetTargetDropdownCssClass(pending, "form-select image-import-target-select"), "Scheduled target", "-- Select a scheduled target --",
                _scheduledTargets.Select(t => (t.Id, t.Name)), pending.TargetId,
                EventCallback.Factory.Create<ChangeEventArgs>(this, args => HandlePendingTargetChanged(pending, args)));
            AddNewTargetButton(builder, EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenCreateTargetDialog(pending)));
        }
        AddSelect(builder, GetObservatoryDropdownCssClass(pending) + " form-select image-import-observatory-select", localizer["Observatory"], "--",
            (SessionData.Observatories ?? new()).Select(o => (o.Id, o.Name)), pending.SuggestedObservatoryId,
            EventCallback.Factory.Create<ChangeEventArgs>(this, args => pending.SuggestedObservatoryId = ParseSelectedId(args)));
        AddSelect(builder, GetEquipmentDropdownCssClass(pending) + " form-select image-import-equipment-select", localizer["Equipment"], "--",
            (SessionData.Equipments ?? new()).Select(e => (e.Id, e.NameOfEquipment)), pending.SuggestedEquipmentId,
            EventCallback.Factory.Create<ChangeEventArgs>(this, args => pending.SuggestedEquipmentId = ParseSelectedId(args)));
        builder.CloseElement();

        builder.OpenElement(190, "div");
        builder.AddAttribute(191, "class", "image-import-metrics flex flex-wrap gap-2 text-xs");
        foreach (var metric in GetCurrentMetricItems(pending))
        {
            builder.OpenElement(192, "span");
            builder.AddAttribute(193, "class", GetMetricComparisonItemCss(metric) + " image-import-preview-summary-chip");
            builder.AddContent(194, $"{metric.Label} {metric.DisplayValue}");
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(pending.ReviewAnalysisError))
        {
            builder.OpenElement(195, "span");
            builder.AddAttribute(196, "class", "text-rose-600");
            builder.AddContent(197, pending.ReviewAnalysisError);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (pending.Warnings.Count > 0)
        {
            builder.OpenElement(198, "ul");
            builder.AddAttribute(199, "class", "image-import-review-row__warnings text-xs text-amber-700");
            foreach (var warning in pending.Warnings)
            {
                builder.OpenElement(200, "li");
                builder.AddContent(201, warning);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(202, "div");
        builder.AddAttribute(203, "class", "image-import-review-row__actions flex flex-wrap gap-1");
        AddDecisionButton(builder, pending, PendingImportReviewDecision.Import, "Ready");
        AddDecisionButton(builder, pending, PendingImportReviewDecision.Ignore, "Ignore");
        // The Delete file decision is only offered outside the browser.
        if (!_isBrowserClient)
            AddDecisionButton(builder, pending, PendingImportReviewDecision.Delete, "Delete file");
        builder.OpenElement(204, "button");
        builder.AddAttribute(205, "type", "button");
        builder.AddAttribute(206, "class", "am-action-btn");
        builder.AddAttribute(207, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenImagePreview(pending, group)));
        builder.AddContent(208, "Preview");
        builder.CloseElement();
        builder.OpenElement(209, "button");
        builder.AddAttribute(210, "type", "button");
        builder.AddAttribute(211, "class", "am-action-btn");
        builder.AddAttribute(212, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenFitsHeaderEditor(pending)));
        builder.AddContent(213, "Headers");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private static void AddHeaderValue(RenderTreeBuilder builder, string label, string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return;
        builder.OpenElement(180, "span");
        builder.AddAttribute(181, "class", "image-import-header-value");
        builder.AddAttribute(182, "data-header", label);
        builder.AddContent(183, $"{label}: {value}");
        builder.CloseElement();
    }

    /// <summary>
    /// The first option has an empty value, which ParseSelectedId reads as no selection; the option
    /// equal to selectedId is marked selected.
    /// </summary>
    private static void AddSelect(RenderTreeBuilder builder, string cssClass, string label, string emptyText, IEnumerable<(Guid Id, string? Name)> options, Guid? selectedId, EventCallback<ChangeEventArgs> onChange)
    {
        builder.OpenElement(220, "select");
        builder.AddAttribute(221, "class", cssClass);
        builder.AddAttribute(222, "aria-label", label);
        builder.AddAttribute(223, "onchange", onChange);
        builder.OpenElement(224, "option");
        builder.AddAttribute(225, "value", string.Empty);
        builder.AddContent(226, emptyText);
        builder.CloseElement();
        foreach (var (id, name) in options)
        {
            builder.OpenElement(227, "option");
            builder.AddAttribute(228, "value", id.ToString());
            if (selectedId == id)
                builder.AddAttribute(229, "selected", true);
            builder.AddContent(230, name);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private static void AddNewTargetButton(RenderTreeBuilder builder, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenElement(231, "button");
        builder.AddAttribute(232, "type", "button");
        builder.AddAttribute(233, "class", "am-action-btn image-import-new-target");
        builder.AddAttribute(234, "onclick", onClick);
        builder.AddContent(235, "New target");
        builder.CloseElement();
    }

    private void AddDecisionButton(RenderTreeBuilder builder, PendingImageImport pending, PendingImportReviewDecision decision, string text)
    {
        builder.OpenElement(185, "button");
        builder.AddAttribute(186, "type", "button");
        // The button of the current decision gets the active style.
        builder.AddAttribute(187, "class", pending.ReviewDecision == decision ? "am-action-btn am-action-btn--active" : "am-action-btn");
        builder.AddAttribute(188, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetReviewDecision(pending, decision)));
        builder.AddContent(189, text);
        builder.CloseElement();
    }

    private void BuildDialogs(RenderTreeBuilder builder)
    {
        // The preview dialog needs both the flag and a selected frame.
        if (_showImagePreviewDialog && _selectedPreviewImage != null)
        {
            builder.OpenComponent<SfDialog>(300);
            builder.AddComponentParameter(301, "Width", "96%");
            builder.AddComponentParameter(302, "Height", "96%");
            builder.AddComponentParameter(303, "IsModal", true);
            builder.AddComponentParameter(304, "ShowCloseIcon", false);
            builder.AddComponentParameter(305, "CssClass", "am-dialog am-dialog--fullscreen image-import-preview-dialog");
            builder.AddComponentParameter(306, "Visible", ImagePreviewDialogVisible);
            builder.AddComponentParameter(307, "VisibleChanged", EventCallback.Factory.Create<bool>(this, SetImagePreviewDialogVisible));
            builder.AddAttribute(308, "ChildContent", (RenderFragment)RenderImagePreviewDialogTemplates);
            builder.CloseComponent();
        }

        // Likewise the header editor needs a frame to edit.
        if (_showFitsHeaderEditor && _selectedImageForHeaderEdit != null)
        {
            builder.OpenComponent<SfDialog>(310);
            builder.AddComponentParameter(311, "Width", "90%");
            builder.AddComponentParameter(312, "Height", "90%");
            builder.AddComponentParameter(313, "IsModal", true);
            builder.AddComponentParameter(314, "CssClass", "am-dialog fits-header-editor-dialog");
            builder.AddComponentParameter(315, "Visible", _showFitsHeaderEditor);
            builder.AddComponentParameter(316, "VisibleChanged", EventCallback.Factory.Create<bool>(this, SetShowFitsHeaderEditor));
            builder.AddAttribute(317, "ChildContent", (RenderFragment)RenderFitsHeaderEditorDialogTemplates);
            builder.CloseComponent();
        }

        if (_showReferenceCompareBucketDialog)
        {
            builder.OpenComponent<SfDialog>(320);
            builder.AddComponentParameter(321, "Width", "80%");
            builder.AddComponentParameter(322, "Height", "85%");
            builder.AddComponentParameter(323, "IsModal", true);
            builder.AddComponentParameter(324, "CssClass", "am-dialog image-import-compare-bucket-dialog");
            builder.AddComponentParameter(325, "Visible", _showReferenceCompareBucketDialog);
            builder.AddComponentParameter(326, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showReferenceCompareBucketDialog = value));
            builder.AddAttribute(327, "ChildContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<DialogTemplates>(328);
                dialogBuilder.AddAttribute(329, "Header", (RenderFragment)(header =>
                {
                    header.OpenElement(330, "div");
                    header.OpenElement(331, "h2");
                    header.AddAttribute(332, "class", "am-dialog-title");
                    header.AddContent(333, _referenceCompareBucketDialogTitle);
                    header.CloseElement();
                    header.OpenElement(334, "div");
                    header.AddAttribute(335, "class", "text-xs text-slate-500");
                    header.AddContent(336, _referenceCompareBucketDialogDescription);
                    header.CloseElement();
                    header.CloseElement();
                }));
                dialogBuilder.AddAttribute(337, "Content", RenderReferenceCompareBucketDialog());
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // Unlike the other dialogs this one is rendered on every pass, so the reference captured
        // here is set from the first render on.
        builder.OpenComponent<Blazor.UI.RCL.Components.Scheduler.CreateScheduledTargetDialog>(340);
        builder.AddComponentParameter(341, "OnTargetCreated", EventCallback.Factory.Create<ScheduledTargetDto>(this, HandleTargetCreated));
        builder.AddComponentParameter(342, "OnClose", EventCallback.Factory.Create(this, CancelCreateTargetDialog));
        builder.AddComponentReferenceCapture(343, CaptureCreateTargetDialogReference);
        builder.CloseComponent();
    }
}
