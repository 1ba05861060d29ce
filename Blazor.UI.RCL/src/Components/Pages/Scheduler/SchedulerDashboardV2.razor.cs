/*
 * Holds the field-level state of the SchedulerDashboardV2 partial component: handles to its
 * dialogs, the selected client with its configuration, observatory and equipment, the scheduled
 * target list with its sort, group and image options, preview and mobile view state, and two
 * System.Threading.Timer instances. Several lookups are stored beside the client, configuration,
 * observatory or equipment id they were last taken for. Several have an in-progress flag, or a
 * CancellationTokenSource paired with an int version counter. String constants name view modes,
 * mobile tabs and storage keys, and integer constants bound preloading, refresh timing and
 * parallelism.
 */
using Microsoft.AspNetCore.Components;
using Blazor.UI.RCL.Components;
using Blazor.UI.RCL.Components.Client.Equipment;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Dialogs;
using Blazor.UI.RCL.Components.Library.Cards;
using Blazor.UI.RCL.Components.Pages.Client;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Services;
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Shared.Model;
using Shared.Model.DTO;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using System.Security.Claims;
using System.Text.Json;
using System.ComponentModel.DataAnnotations;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Popups;
using Blazor.Model.Enums;
using Shared.Model.Enums;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Blazor.UI.RCL.Components.Pages.Scheduler;

/// <summary>
/// V2 remote-control dashboard.
/// </summary>
public partial class SchedulerDashboardV2 : ApplicationComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Fields a scheduled target list can be ordered by; _currentSortField starts at Name because
    /// an enum field with no initializer takes its zero value, the first member.
    /// </summary>
    private enum ScheduledTargetSortField
    {
        Name,
        TargetInTime,
        Priority,
        Status,
        CreatedDate
    }

    /// <summary>
    /// Dialog component handles; they are nullable and stay null until assigned, so code reading
    /// them must allow for null.
    /// </summary>
    private SchedulerConfigDialog? _schedulerConfigDialog;
    private EditClientConfigurationDialog? _editClientConfigurationDialog;
    private FilterMappingDialog? _filterMappingDialog;
    private bool _loadingClientConfig;
    /// <summary>
    /// The selection is kept both as an id and as a status DTO in separate fields, so a change of
    /// selection has to set both for them to agree.
    /// </summary>
    private Guid? _selectedClientId;
    private ClientStatusDto? _selectedClient;
    private string? _selectedClientLoadedSequenceNameOverride;
    private Guid? _selectedSchedulerConfigId;
    private ClientConfigurationDto? _selectedClientConfiguration;
    private ObservatoryDto? _selectedObservatory;
    private EquipmentDto? _selectedEquipment;
    private GenericDynamicCardLayout? _dynamicLayout;
    private List<RemoteCommandDto> _commandHistory = new();
    private bool _showAllCommands;
    private Guid? _expandedCommandId;
    private List<ScheduledTargetDto> _scheduledTargets = new();
    private bool _isLoadingTargets;
    private Guid? _focusedTargetId;
    /// <summary>
    /// Like _currentSortField, _targetGroupBy starts at its enum's zero value, while the list
    /// fields are initialized to empty lists rather than null.
    /// </summary>
    private TargetGroupByOption _targetGroupBy;
    private bool _hideImages;
    private ScheduledTargetSortField _currentSortField;
    private List<SchedulerTargetTemplateDto> _schedulerTargetTemplates = new();
    /// <summary>
    /// Upper bound of four targets for image history preloading.
    /// </summary>
    private const int MaxImageHistoryPreloadTargets = 4;
    private bool _preventKeyDefault;
    /// <summary>
    /// System.Threading.Timer callbacks run on thread-pool threads, outside the component's render
    /// context.
    /// </summary>
    private System.Threading.Timer? _clockTimer;
    private bool _showSaveViewDialog;
    private bool _showManageViewsDialog;
    private string? _defaultDesktopViewId;
    private string? _defaultMobileViewId;
    private string? _globalDesktopViewId;
    private string? _globalMobileViewId;
    private bool _isMobilePlatform;
    private Guid? _mobileMountDraftClientId;
    private double _mobileMountSlewRa;
    private double _mobileMountSlewDec;
    private Guid? _mobileGuidingHistoryClientId;
    private bool _mobileGuidingHistoryLoading;
    private bool _showImagePreview;
    private ImageHistoryItemDto? _previewImageHistoryItem;
    private CapturedImageDto? _previewCapturedImage;
    private string? _previewImageDataUrl;
    private string? _previewImageStatus;
    private bool _showFullResolutionPreview;
    private bool _isLoadingFullResolutionPreview;
    private string? _fullResolutionPreviewImageDataUrl;
    private string? _fullResolutionPreviewRenderedSourcePath;
    private string? _fullResolutionPreviewStatus;
    private bool _selectedClientAutoGradingEnabled;
    private bool _mobileAlertDialogVisible;
    private bool _mobileNinaLogsDialogVisible;
    private bool _commandHistoryDialogVisible;
    private MobileDashboardAlert? _activeMobileAlert;
    private Guid? _lastMobileAlertRefreshClientId;
    /// <summary>
    /// The night preview is stored together with the client, configuration, observatory and
    /// equipment ids it was last loaded for, plus a loading flag.
    /// </summary>
    private SchedulerPreviewDto? _controlNightPreview;
    private Guid? _lastControlNightPreviewClientId;
    private Guid? _lastControlNightPreviewConfigId;
    private Guid? _lastControlNightPreviewObservatoryId;
    private Guid? _lastControlNightPreviewEquipmentId;
    private bool _controlNightPreviewLoading;
    /// <summary>
    /// A CancellationTokenSource is IDisposable, so an instance that gets replaced needs cancelling
    /// and disposing.
    /// </summary>
    private CancellationTokenSource? _browserModernRenderThrottleCts;
    /// <summary>
    /// In-progress flags, one for each kind of refresh: targets, rich status, sequence snapshot,
    /// mobile alert and night preview.
    /// </summary>
    private bool _targetsRefreshInProgress;
    private bool _selectedClientRichStatusRefreshInProgress;
    private bool _selectedClientSequenceSnapshotRefreshInProgress;
    private bool _mobileAlertRefreshInProgress;
    private bool _controlNightPreviewRefreshInProgress;
    private CreateScheduledTargetDialog? _createTargetDialog;
    private bool _showManageTemplatesDialog;
    private DialogYesNo? _deleteConfirmDialog;
    private bool _deleteRequestedFromTargetCard;
    private bool _showViewSessionsDialog;
    private ScheduledTargetDto? _targetToViewSessions;
    private bool _showCapturedImagesDialog;
    private ScheduledTargetDto? _targetToViewCapturedImages;
    private int? _initialPanelNumberForCapturedImages;
    private bool _targetCardDialogVisible;
    private bool _mobileSessionTreeDialogVisible;
    private bool _isLoadingTargetCard;
    private ScheduledTargetDto? _targetCardTarget;
    private string? _targetCardDisplayName;
    private List<ImageHistoryItemDto> _targetCardImageHistory = new();
    private bool _editTargetDialogVisible;
    private ScheduledTargetDto? _editTargetDialogTarget;
    private bool _equipmentQuickDialogVisible;
    private string? _activeEquipmentQuickDialogKey;
    private string? _activeEquipmentQuickDialogTitle;
    private EditImagingGoalsDialog? _editImagingGoalsDialog;
    private AssignAstroBinImageDialog? _astroBinDialog;
    private ScheduledTargetDto? _targetForAstroBinAssignment;
    private System.Threading.Timer? _refreshTimer;
    /// <summary>
    /// 5000 ms, which gives a refresh interval of five seconds.
    /// </summary>
    private const int RefreshIntervalMs = 5000;
    /// <summary>
    /// The last client ids seen for the rich status and sequence snapshot, and the client and
    /// equipment pair for the temporary skip state, which also has its own in-progress and clearing
    /// flags.
    /// </summary>
    private Guid? _lastSelectedClientRichStatusClientId;
    private Guid? _lastSelectedClientSequenceSnapshotClientId;
    private Guid? _lastSelectedClientTemporarySkipClientId;
    private Guid? _lastSelectedClientTemporarySkipEquipmentId;
    private bool _selectedClientTemporarySkipRefreshInProgress;
    private bool _clearingSelectedClientTemporarySkip;
    /// <summary>
    /// Chart loading pairs a cancellation source with an int version counter, and caps concurrent
    /// chart loads at three.
    /// </summary>
    private CancellationTokenSource? _chartLoadCts;
    private int _chartLoadVersion;
    private const int ChartLoadMaxDegreeOfParallelism = 3;
    /// <summary>
    /// Target projection uses the same pairing of a cancellation source with a version counter.
    /// </summary>
    private CancellationTokenSource? _targetProjectionCts;
    private int _targetProjectionVersion;
    /// <summary>
    /// Client, observatory and equipment ids that the loaded target list corresponds to.
    /// </summary>
    private Guid? _targetsLoadedClientId;
    private Guid? _targetsLoadedObservatoryId;
    private Guid? _targetsLoadedEquipmentId;
    /// <summary>
    /// The mobile and desktop view constants share the values "cards" and "control", so a mode
    /// string means the same on both platforms.
    /// </summary>
    private const string MobileRemoteViewCards = "cards";
    private const string MobileRemoteViewControl = "control";
    private const string DesktopRemoteViewCards = "cards";
    private const string DesktopRemoteViewControl = "control";
    /// <summary>
    /// Keys for stored preferences; changing one of these strings leaves any value already saved
    /// under the old key unread.
    /// </summary>
    private const string DesktopRemoteViewPreferenceKey = "SchedulerDashboardV2.DesktopRemoteViewMode";
    private const string SchedulerTargetsShowChartsKey = "scheduler-targets-show-charts";
    private const string SchedulerTargetsShowImagingPossibilitiesKey = "scheduler-targets-show-imaging-possibilities";
    /// <summary>
    /// Tab identifiers for the mobile control view.
    /// </summary>
    private const string MobileControlTabOverview = "overview";
    private const string MobileControlTabSequence = "sequence";
    private const string MobileControlTabMount = "mount";
    private const string MobileControlTabCamera = "camera";
    private const string MobileControlTabTargets = "targets";
    private const string MobileControlTabMore = "more";
    /// <summary>
    /// Number of log entries taken for a mobile alert, 40.
    /// </summary>
    private const int MobileAlertLogTake = 40;
    private bool _mobileControlShellCollapsed;
    private Guid? _lastHandledQueryClientId;
    private bool? _skyAtlasShowSidePanelOverride;
    private bool? _weatherForecastShowDetailedOverride;
    private int? _highlightedImageIndex;
    /// <summary>
    /// Page id and option keys for saved layouts; the two saved layout mode values, single-column
    /// and masonry, follow.
    /// </summary>
    private const string SchedulerDashboardPageId = "schedulerDashboard";
    private const string SingleColumnOrderOptionKey = "SingleColumnOrder";
    private const string SavedLayoutModeOptionKey = "__SavedLayoutMode";
    private const string SavedLayoutModeSingleColumn = "single-column";
    private const string SavedLayoutModeMasonry = "masonry";
    /// <summary>
    /// Manual filter choice for the selected client, with a flag marking a save in progress.
    /// </summary>
    private string? _selectedClientManualFilterSelection;
    private bool _savingSelectedClientManualFilter;
}
