/*
 * Holds the state of a Blazor component that runs an image import from a working directory and
 * then a review of the pending images. The fields cover one import run (counters, current file,
 * results, cancellation), the review warnings dialog, preview inspection and blink playback,
 * reference-frame comparison, auto grading and metric refresh, calibration master settings and
 * field-surface plots. The constants fix preview and thumbnail sizes, batch sizes, concurrency
 * limits and timeouts. They also fix the exact strings used for display modes, list filters,
 * grouping, sorting and stretch modes. The component is disposed asynchronously through
 * IAsyncDisposable.
 */
using System.Collections.Concurrent;
using System;
using System.Security.Cryptography;
using System.Text.Json;
using Blazor.Model;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;

namespace Blazor.UI.RCL.Components.AImage;

public partial class ImageImportComponent : ApplicationComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Both selections are nullable and start as null, so "nothing chosen yet" is a state of its
    /// own, apart from any chosen directory or target.
    /// </summary>
    private string? _selectedWorkingDirectory = null;
    private Guid? _selectedTargetId = null;
    private bool _isImporting = false;
    private int _importProgress = 0;
    /// <summary>
    /// Each run counter starts at zero. Imported, skipped and failed are separate outcome counts,
    /// kept next to the processed and total-found counts.
    /// </summary>
    private int _importedCount = 0;
    private int _processedFileCount = 0;
    private int _skippedCount = 0;
    private int _failedCount = 0;
    private int _totalFilesFound = 0;
    private string? _currentFileName = null;
    private bool _showLatestRunSkippedFiles = false;
    private bool _showReviewWarningsDialog = false;
    private bool _isProcessingReview = false;
    private int _reviewProcessProgress = 0;
    private int _reviewProcessedCount = 0;
    private int _reviewTotalCount = 0;
    private string? _reviewCurrentFileName = null;
    private ImportResult? _importResults = null;
    /// <summary>
    /// Keeping the running Task next to its CancellationTokenSource lets a run be signalled to stop
    /// and then awaited. Cancelling the token alone does not tell when the work has actually
    /// finished.
    /// </summary>
    private CancellationTokenSource? _importCts = null;
    private Task? _backgroundImportTask = null;
    private string? _overrideImportPath = null;
    private bool _isImportPathManuallySet = false;
    private bool _showImportGradingSettings = false;
    private bool _isSelectedCalibrationMasterSettingsExpanded = false;
    private bool _showFitsHeaderEditor = false;
    private PendingImageImport? _selectedImageForHeaderEdit = null;
    private double? _fitsHeaderEditorScrollPosition = null;
    private bool _showImagePreviewDialog = false;
    private bool _imagePreviewDialogImageOnlyMode = false;
    private PendingImageImport? _selectedPreviewImage = null;
    private PendingImageImport? _previewInspectImage = null;
    private bool _showPreviewDetails = false;
    private bool _showPreviewMetadataDetails = false;
    private bool _isPreviewInspectLoading = false;
    private string? _selectedPreviewGroupKey;
    private Guid? _selectedPreviewGroupTargetId;
    private string? _previewInspectImageSource = null;
    private string? _previewInspectStatus = null;
    private Guid? _previewInspectRawReviewKey = null;
    /// <summary>
    /// Raw samples are 16-bit unsigned, so each value lies in 0–65535. Width and height are stored
    /// beside the flat array because a one-dimensional array carries no row length. For example,
    /// 4,000 samples could be 100×40 or 80×50.
    /// </summary>
    private ushort[]? _previewInspectRawPixels = null;
    private int _previewInspectRawWidth = 0;
    private int _previewInspectRawHeight = 0;
    private Guid? _reviewSwipeComparePrimaryReviewKey = null;
    private Guid? _reviewSwipeCompareReferenceReviewKey = null;
    /// <summary>
    /// Uses the same flat-array-plus-dimensions layout as the inspect buffer. The identity string
    /// and the two review keys record which images the held pixels belong to.
    /// </summary>
    private ushort[]? _reviewSwipeCompareSourcePixels = null;
    private int _reviewSwipeCompareSourceWidth = 0;
    private int _reviewSwipeCompareSourceHeight = 0;
    private string? _reviewSwipeCompareSourceIdentity = null;
    private ElementReference _previewInspectHostRef;
    private ElementReference _previewInspectPanelRef;
    private int _previewInspectCenterX = 0;
    private int _previewInspectCenterY = 0;
    private int _previewInspectCropWidth = 0;
    private int _previewInspectCropHeight = 0;
    private long _previewInspectRequestVersion = 0;
    private ElementReference _blinkPreviewImageRef;
    private bool _isBlinkLiveInspecting = false;
    private CancellationTokenSource? _previewBlinkPreloadCts;
    private CancellationTokenSource? _previewBlinkLoopCts;
    private bool _isPreloadingBlinkFrames = false;
    private bool _isBlinkModeActive = false;
    private double _blinkPreviewPanX = 0;
    private double _blinkPreviewPanY = 0;
    private bool _isBlinkPreviewPanning = false;
    private double _blinkPreviewPanStartClientX = 0;
    private double _blinkPreviewPanStartClientY = 0;
    private double _blinkPreviewPanStartX = 0;
    private double _blinkPreviewPanStartY = 0;
    private int _preloadedBlinkFrameCount = 0;
    private int _previewBlinkCandidateCount = 0;
    private string? _previewBlinkStatus = null;
    /// <summary>
    /// The two blink stretch modes are told apart only by these exact strings, so any value set or
    /// compared against them must match character for character.
    /// </summary>
    private const string BlinkStretchModePerFrame = "per-frame";
    private const string BlinkStretchModeSharedCurrent = "shared-current";
    /// <summary>
    /// Holds three 16-bit levels, each in 0–65535. Null means no shared stretch range is held;
    /// _blinkSharedStretchSourceKey sits beside it to name the source of the range.
    /// </summary>
    private (ushort BlackClip, ushort White, ushort Median)? _blinkSharedStretchRange;
    private Guid? _blinkSharedStretchSourceKey;
    private Guid? _reviewReferenceFrameKey = null;
    private bool _isReviewReferenceCompareRunning = false;
    private string _reviewReferenceCompareStatus = string.Empty;
    private CancellationTokenSource? _reviewReferenceCompareCts;
    private DateTime? _reviewReferenceCompareStartedUtc = null;
    private int _reviewReferenceCompareProcessedCount = 0;
    private int _reviewReferenceCompareTotalCount = 0;
    private int _reviewReferenceCompareSkippedCount = 0;
    private ReviewReferenceCompareSummary? _reviewReferenceCompareSummary = null;
    private bool _showReferenceCompareBucketDialog = false;
    private PendingImportReviewDecision? _referenceCompareBucketDialogDecision = null;
    /// <summary>
    /// Sets the upper bound on the number of frames taken into blink preview playback.
    /// </summary>
    private const int MaxBlinkPreviewFrames = 50;
    private const int PreviewInspectCropSize = 192;
    private const int PreviewInspectPreviewSize = 720;
    /// <summary>
    /// A gap of 55 ms between live inspect dispatches allows at most about 18 per second (1000 / 55
    /// ≈ 18.2).
    /// </summary>
    private const int PreviewInspectLiveDispatchIntervalMs = 55;
    private bool _showBrowseButton = false;
    private bool _isCompactReviewFiltersExpanded = false;
    private CancellationTokenSource? _importPreferenceSaveDebounceCts = null;

    private ImageGradingCriteriaSetDto? _defaultImageGradingCriteriaSet = null;
    private Guid? _fallbackReviewCriteriaSetId = null;
    private bool _enableReviewAutoGrading = false;
    private bool _showReviewGradingSettings = false;
    private bool _isReviewAutoGradingActive = false;
    private int _reviewAutoGradingProcessedCount = 0;
    private int _reviewAutoGradingEligibleCount = 0;
    private string _reviewAutoGradingStatus = string.Empty;
    private CancellationTokenSource? _reviewAutoGradingCts = null;
    private bool _isReviewMetricRefreshActive = false;
    private int _reviewMetricRefreshProcessedCount = 0;
    private int _reviewMetricRefreshEligibleCount = 0;
    private string _reviewMetricRefreshStatus = string.Empty;
    private CancellationTokenSource? _reviewMetricRefreshCts = null;
    private bool _preferReviewMetricRefreshStatus = false;
    private DialogYesNo? _reviewDeleteConfirmDialog;
    private DialogYesNo? _reviewProcessConfirmDialog;
    private const int MaxGroupListPreviewFrames = 60;
    /// <summary>
    /// The group-list preview (192×144), detail preview (960×720) and micro thumbnail (96×72) all
    /// share a 4:3 aspect ratio, since 192/144 = 960/720 = 96/72 ≈ 1.333. The imported-capture
    /// thumbnail bound is square at 1600×1600.
    /// </summary>
    private const int GroupListPreviewWidth = 192;
    private const int GroupListPreviewHeight = 144;
    private const int DetailPreviewWidth = 960;
    private const int DetailPreviewHeight = 720;
    private const int ImportedCaptureThumbnailWidth = 1600;
    private const int ImportedCaptureThumbnailHeight = 1600;
    private const int ImportedCaptureMicroThumbnailWidth = 96;
    private const int ImportedCaptureMicroThumbnailHeight = 72;
    /// <summary>
    /// At most two review header write-backs may run at once.
    /// </summary>
    private const int MaxConcurrentReviewHeaderWriteBacks = 2;
    /// <summary>
    /// Review images are created in batches of 25 and captured images handled in batches of 5. For
    /// example, 60 items make three create batches (25, 25, 10) or twelve batches of 5.
    /// </summary>
    private const int ReviewImageCreateBatchSize = 25;
    private const int ReviewCapturedImageBatchSize = 5;
    /// <summary>
    /// A limit of 1 means thumbnail backfills run strictly one at a time, with no overlap.
    /// </summary>
    private const int MaxConcurrentImportedCaptureThumbnailBackfills = 1;
    /// <summary>
    /// A value of 180 seconds gives each ASTAP solve three minutes before it counts as timed out.
    /// </summary>
    private const int AstapSolveTimeoutSeconds = 180;
    /// <summary>
    /// Sets how many auto-grade steps pass between UI updates. With 95 eligible images, an update
    /// every 10 would fall after images 10, 20 and so on up to 90.
    /// </summary>
    private const int ReviewAutoGradeUiUpdateInterval = 10;
    /// <summary>
    /// Caps the pending review analysis cache at 180 entries, which bounds how many analyses are
    /// held in memory at once.
    /// </summary>
    private const int MaxPendingReviewAnalysisCacheEntries = 180;
    /// <summary>
    /// The filter, display-mode, status, group-by and sort constants below are plain strings. Any
    /// option added here needs a value distinct from every other constant of its kind.
    /// </summary>
    private const string ReviewListFilterAll = "__all";
    private const string ReviewListFilterUnassigned = "__unassigned";
    private const string ReviewListFilterNewImagingGoal = "__new_imaging_goal";
    private const string ReviewDisplayModeGrouped = "grouped";
    private const string ReviewDisplayModeCompact = "compact";
    private const string CompactReviewFocusLights = "lights";
    private const string CompactReviewFocusMasters = "masters";
    private const string FitsMetadataLayoutModeSingle = "single";
    private const string FitsMetadataLayoutModeMulti = "multi";
    private const string ReviewGradingScopeFallback = "fallback";
    private const string ReviewGradingScopeForceProfile = "force-profile";
    private const string ReviewListStatusReady = "ready";
    private const string ReviewListStatusIgnored = "ignored";
    private const string ReviewListStatusDelete = "delete";
    private const string ReviewListGroupByNone = "none";
    private const string ReviewListGroupByStatus = "status";
    private const string ReviewListGroupByGrade = "grade";
    private const string ReviewListGroupByImagingGoal = "imaging-goal";
    private const string ReviewListGroupByFilter = "filter";
    private const string ReviewListGroupByTarget = "target";
    private const string ReviewListSortByDateTime = "datetime";
    private const string ReviewListSortByHfr = "hfr";
    private const string ReviewListSortByStars = "stars";
    private const string ReviewListSortByEcc = "ecc";
    private const string ReviewListSortByGrade = "grade";
    private const string ReviewListSortByMedian = "median";
    private const string ReviewListSortByFilter = "filter";
    private const string ReviewListSortByExposure = "exposure";
    private const string ReviewListSortByTarget = "target";
    private const string ReviewListSortByImagingGoal = "imaging-goal";
    private const string ReviewListSortByStatus = "status";
    private const string ReviewListSortByEquipment = "equipment";
    private const string ReviewListSortByBinning = "binning";
    private const string ReviewListSortByGain = "gain";
    private const string ReviewListSortByOffset = "offset";
    private const string ReviewListSortByTemperature = "temperature";
    private const string GroupToolScopeSelected = "selected";
    private const string GroupToolScopeGroup = "group";
    private const string ImagingGoalAutoSelectionValue = "__auto";
    /// <summary>
    /// These texts describe how a warning begins. A message meant to be recognised by them must
    /// start with exactly these words.
    /// </summary>
    private const string MissingImagingGoalWarningPrefix = "No imaging goal exists for";
    private const string MissingFitsPositionAngleWarningPrefix = "FITS header did not provide PA";
    /// <summary>
    /// With a 5-degree tolerance, position angles of 120° and 124° differ by 4° and fall within it,
    /// while 120° and 126° differ by 6° and do not.
    /// </summary>
    private const double CoordinateClusterPositionAngleToleranceDegrees = 5.0;
    private string? _astapExecutablePath = null;
    private bool _isAstapConfigured = false;
    private bool _isLocalCalibrationLibraryLoading;
    private bool _useCalibratedPreview = false;
    private const string AutoCalibrationSaveModeCopy = "copy";
    private const string AutoCalibrationSaveModeOverwrite = "overwrite";
    private const string AutoCalibrationDisplayModeOriginal = "original";
    private const string AutoCalibrationDisplayModeCalibrated = "calibrated";
    /// <summary>
    /// This fixed key names the stored workspace state. Changing it means anything stored under the
    /// old key is no longer found under the new one.
    /// </summary>
    private const string ImportWorkspaceSessionStorageKey = "am:image-import-workspace-state";
    /// <summary>
    /// JavaScript interop in Blazor is available only after the component has rendered, and this
    /// flag records whether that first render has happened.
    /// </summary>
    private bool _hasCompletedFirstRender = false;
    private CancellationTokenSource? _importWorkspaceSessionPersistCts;
    private bool _isDisposed;
    private Guid? _selectedCalibrationMasterBulkEquipmentId;
    private string? _selectedCalibrationMasterBulkExposure;
    private string? _selectedCalibrationMasterBulkBinning;
    private string? _selectedCalibrationMasterBulkGain;
    private string? _selectedCalibrationMasterBulkOffset;
    private string? _selectedCalibrationMasterBulkTemperature;
    private DateTime? _selectedCalibrationMasterBulkEffectiveFrom;
    private DateTime? _selectedCalibrationMasterBulkEffectiveTo;
    /// <summary>
    /// The tilt limits span a full 360 degrees, from -180 to 180.
    /// </summary>
    private const double ReviewFieldSurfaceMinTiltDegrees = -180.0;
    private const double ReviewFieldSurfaceMaxTiltDegrees = 180.0;
    private bool _reviewFieldSurfaceShowPointValues = false;
    private bool _reviewFieldSurfaceShowBothPlots = true;
    private bool _reviewFieldSurfaceSettingsOpen = false;
    private ReviewFieldSurfaceValueMode _reviewFieldSurfaceValueMode;
    private ReviewFieldSurfaceInteractionMode _reviewFieldSurfaceInteractionMode;
    private double _reviewFieldSurfaceLastClientX = 0;
    private double _reviewFieldSurfaceLastClientY = 0;
    /// <summary>
    /// The null-forgiving initializer only silences the nullable warning. The field really holds
    /// null until it is assigned, so it must not be used before that.
    /// </summary>
    private CreateScheduledTargetDialog _createTargetDialog = null!;
    private ImageGroup? _groupForCreation = null;
    private PendingImageImport? _pendingImageForCreation = null;

}
