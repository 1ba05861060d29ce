/*
 * Holds the per-instance state of a Blazor component that derives from ApplicationComponentBase
 * and implements IDisposable. It covers grouping, sorting and display options, fixed string keys,
 * and the ids remembered for cache invalidation. It also covers a cancellation source paired with
 * an integer counter for each of chart, summary and projection loading, plus dialog references and
 * flags. The remaining fields back an image preview that can switch to an original variant or a
 * full-resolution download. Every field starts at its type's default or the value shown, so a new
 * instance begins with nothing loaded, no dialog open and no preview visible.
 */
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Dialogs;
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Blazor.Model.Enums;

namespace Blazor.UI.RCL.Components.Scheduler
{
    public partial class SchedulerTargetsSection : ApplicationComponentBase, IDisposable
    {
        private bool _isLoadingTargets = false;
        private Guid? _focusedTargetId;
        /// <summary>
        /// Kept apart from _treeGroupBy, so both groupings start at None but can hold different
        /// values.
        /// </summary>
        private TargetGroupByOption _targetGroupBy = TargetGroupByOption.None;
        private bool _hideImages = false;
        private bool _showImagingPossibilities = false;
        private bool _autoExpandChartsDesktopMaui = false;
        private bool _autoExpandImagingDesktopMaui = false;
        private bool _isMobilePlatform = false;
        private bool _showDesktopFilterPanel = false;
        private bool _showMobileFilterPanel = false;
        private TargetGroupByOption _treeGroupBy = TargetGroupByOption.None;
        private TargetSortByOption _treeSortBy = TargetSortByOption.DefaultOrder;
        /// <summary>
        /// Desktop and mobile view modes use different keys, so a value kept under one key does not
        /// overwrite the value kept under the other.
        /// </summary>
        private const string SchedulerTargetViewModeDesktopKey = "scheduler-targets-view-mode-desktop";
        private const string SchedulerTargetViewModeMobileKey = "scheduler-targets-view-mode-mobile";
        private const string SchedulerTargetsShowChartsKey = "scheduler-targets-show-charts";
        private const string SchedulerTargetsShowImagingPossibilitiesKey = "scheduler-targets-show-imaging-possibilities";
        private const string SchedulerTargetsAutoExpandChartsDesktopMauiKey = "scheduler-targets-auto-expand-charts-desktop-maui";
        private const string SchedulerTargetsAutoExpandImagingDesktopMauiKey = "scheduler-targets-auto-expand-imaging-desktop-maui";

        // Cache invalidation tracking
        private Guid? _lastClientId;
        /// <summary>
        /// These ids start as null, and no real Guid equals null.
        /// </summary>
        private Guid? _lastObservatoryId;
        private Guid? _lastEquipmentId;
        private List<SchedulerTargetTemplateDto>? _schedulerTargetTemplates;
        private const int MaxImageHistoryPreloadTargets = 4;

        // Chart loading state
        private CancellationTokenSource? _chartLoadCts;
        private int _chartLoadVersion = 0;
        /// <summary>
        /// One source and counter pair exists for each kind of load, with its own parallelism cap:
        /// 3 for charts and 4 for summaries.
        /// </summary>
        private const int ChartLoadMaxDegreeOfParallelism = 3;

        // Summary loading state
        private CancellationTokenSource? _summaryLoadCts;
        private int _summaryLoadVersion = 0;
        private const int SummaryLoadMaxDegreeOfParallelism = 4;
        /// <summary>
        /// Projection loading has its own source and counter but no parallelism constant.
        /// </summary>
        private CancellationTokenSource? _targetProjectionCts;
        private int _targetProjectionVersion = 0;

        // Dialog state
        private CreateScheduledTargetDialog? _createTargetDialog;

        // Manage templates dialog state
        private bool _showManageTemplatesDialog = false;

        // Delete confirmation dialog
        private DialogYesNo? _deleteConfirmDialog;

        // View sessions dialog state
        private bool _showViewSessionsDialog;
        /// <summary>
        /// The dialog's visibility flag and its target are separate fields, so the target can be
        /// null while the flag is set.
        /// </summary>
        private ScheduledTargetDto? _targetToViewSessions;

        // Captured images dialog state
        private bool _showCapturedImagesDialog;
        private ScheduledTargetDto? _targetToViewCapturedImages;
        /// <summary>
        /// Nullable, so "no initial panel" is distinct from panel 0.
        /// </summary>
        private int? _initialPanelNumberForCapturedImages;

        // Edit imaging goals dialog
        private EditImagingGoalsDialog? _editImagingGoalsDialog;

        // AstroBin dialog state
        private AssignAstroBinImageDialog? _astroBinDialog;
        private ScheduledTargetDto? _targetForAstroBinAssignment;

        private bool _showEditTargetDialog;
        private ScheduledTargetDto? _targetToEdit;

        private bool _showImagePreview = false;
        private ImageHistoryItemDto? _previewImageHistoryItem;
        private CapturedImageDto? _previewCapturedImage;
        /// <summary>
        /// Holds image data as a data URL string rather than as a file path.
        /// </summary>
        private string? _previewImageDataUrl;
        private string? _previewImageStatus;
        private CapturedImageCalibrationVariantInfoDto? _previewCalibrationVariantInfo;
        private bool _showOriginalVariantPreview = false;
        private bool _isLoadingOriginalVariantPreview = false;
        private string? _originalVariantPreviewImageDataUrl;
        private string? _originalVariantPreviewStatus;
        private bool _showFullResolutionPreview = false;
        private bool _isLoadingFullResolutionPreview = false;
        private bool _fullResolutionDownloadUsesOriginalVariant = false;
        private string? _fullResolutionPreviewFilePath;
        private string? _fullResolutionPreviewImageDataUrl;
        private string? _fullResolutionPreviewStatus;
        private string? _fullResolutionPreviewRenderedSourcePath;
        /// <summary>
        /// These three fields record which captured image and which variant the downloaded
        /// temporary file belongs to.
        /// </summary>
        private string? _downloadedFullResolutionTempFilePath;
        private Guid? _downloadedFullResolutionCapturedImageId;
        private bool _downloadedFullResolutionIsOriginalVariant;
        /// <summary>
        /// The original variant's temporary file has its own path field, separate from the
        /// full-resolution download path.
        /// </summary>
        private string? _downloadedOriginalVariantTempFilePath;
        /// <summary>
        /// Separate from the loading sources, so cancelling a download does not cancel chart,
        /// summary or projection work.
        /// </summary>
        private CancellationTokenSource? _fullResolutionDownloadCts;
        private bool _regradingActiveTargets;
        private string _regradeActiveTargetsStatus = string.Empty;
        /// <summary>
        /// Starts as "default" rather than empty, so it always holds a non-empty key.
        /// </summary>
        private string _currentCacheKey = "default";

        private ScheduledTargetSortField _currentSortField = ScheduledTargetSortField.None;
    }
}
