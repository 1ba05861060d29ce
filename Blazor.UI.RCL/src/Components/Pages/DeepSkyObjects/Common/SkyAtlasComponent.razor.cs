/*
 * Holds the state of a Blazor sky atlas component that talks to JavaScript through interop object
 * references. It also holds the search, popup, rotation, mosaic, browse and scheduled-target view
 * state, and several debounce timers with matching cancellation sources and version counters.
 * Constants fix the desktop side-panel width range, retry limits, page sizes and the separate
 * debounce and movement thresholds used on browser and non-browser platforms. The class implements
 * IDisposable, and `_isDisposed` records whether disposal has happened.
 */
using Blazor.Model.SessionData;
using Blazor.Model.ViewModel;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Dialogs;
using Blazor.UI.RCL.Components.Pages.ATarget;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Search;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Schedule;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common
{
    public partial class SkyAtlasComponent : ApplicationComponentBase, IDisposable
    {
        /// <summary>
        /// Two separate JavaScript object handles: `module` and `aladin` are distinct references,
        /// and IJSObjectReference is IAsyncDisposable.
        /// </summary>
        private Microsoft.JSInterop.IJSObjectReference module;
        private Microsoft.JSInterop.IJSObjectReference aladin;
        /// <summary>
        /// A .NET object reference handed to JavaScript so script code can call back into this
        /// component instance; DotNetObjectReference is disposable.
        /// </summary>
        private DotNetObjectReference<SkyAtlasComponent> dotNetHelper;
        private DeepSkyObjectsSearch _sidePanelDsoSearchComponent;
        private DeepSkyObjectsSearch _popupDsoSearchComponent;
        private TargetSearch _skyAtlasTargetSearchComponent;
        private CreateScheduledTargetDialog _createScheduledTargetDialog;
        /// <summary>
        /// The preset is nullable, so null means no gap-search preset is waiting to be applied;
        /// `_activeGapSearchPreset` below is tracked separately from the pending one.
        /// </summary>
        private SkyAtlasGapSearchPreset? _pendingGapSearchPresetToApply;
        private SkyAtlasGapSearchPreset? _activeGapSearchPreset;
        private bool _isFillGapBannerExpanded = false;
        private bool _isFillGapTimeEditorOpen = false;
        private bool _fillGapSearchActionBusy = false;
        private string? _fillGapTimeEditorError;
        /// <summary>
        /// A null value means no earlier page size has been stored.
        /// </summary>
        private int? _fillGapPreviousPageSize = null;
        private ScheduledTargetDto? _pendingScheduledTargetToApply;
        /// <summary>
        /// A flag that goes with `_pendingScheduledTargetToApply`, kept separately because the
        /// target itself is nullable.
        /// </summary>
        private bool _pendingScheduledTargetPreserveCurrentView;
        private bool _atlasReady = false;
        private bool _atlasInteractiveReady = false;
        private int _skyAtlasTabIndex = 0;
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string _lastAppliedHeight = string.Empty;
        private bool _isMobilePlatform = false;
        bool showError = false;
        bool showSettings = false;
        private bool _pendingAladinInitializationRetry = false;
        /// <summary>
        /// Counts initialization attempts against the limit of 3 in
        /// `MaxAladinInitializationRetries`, which sits alongside the
        /// `_pendingAladinInitializationRetry` flag.
        /// </summary>
        private int _aladinInitializationRetryCount = 0;
        private const int MaxAladinInitializationRetries = 3;
        private bool _isDisposed = false;
        /// <summary>
        /// The desktop side-panel width is bounded between 22 and 42 rem, and the default of 32
        /// lies inside that range.
        /// </summary>
        private const double MinDesktopSidePanelWidthRem = 22d;
        private const double MaxDesktopSidePanelWidthRem = 42d;
        private const double DefaultDesktopSidePanelWidthRem = 32d;
        /// <summary>
        /// At 16 pixels per rem, a 160-pixel horizontal drag equals 10 rem, and the 22–42 rem range
        /// spans 352 to 672 pixels.
        /// </summary>
        private const double DesktopSidePanelResizePixelsPerRem = 16d;
        /// <summary>
        /// A 75 ms interval held as a long, the same type as `_lastDesktopSidePanelResizeSyncTick`,
        /// so the two can be compared without conversion.
        /// </summary>
        private const long DesktopSidePanelResizeSyncIntervalMs = 75L;
        private bool _isDesktopSidePanelResizing = false;
        private double _desktopSidePanelResizeStartX = 0d;
        private long _lastDesktopSidePanelResizeSyncTick = 0L;

        // Search state
        bool isSearching = false;
        DeepSkyObjectDto selectedObject = null;
        /// <summary>
        /// May be null until a search creates it.
        /// </summary>
        CancellationTokenSource searchCts;

        // Search debouncing
        private System.Threading.Timer searchDebounceTimer;
        /// <summary>
        /// The debounce timer above is a System.Threading.Timer, whose callbacks run on a
        /// thread-pool thread outside the component's render synchronization context.
        /// </summary>
        private bool _isFullscreen = false;

        // Atlas state
        bool showGrid = false;
        bool showReticle = false;
        bool showMarkers = false;
        bool showMarkerLabels = false;
        bool showMarkerTypes = false;
        EquipmentFovComponent EquipmentFovComponentRef;
        bool showConstellations = false;

        /// <summary>
        /// Two distinct storage keys, one for the atlas settings and one for the field-of-view
        /// overlays.
        /// </summary>
        private const string SkyAtlasSettingsKey = "skyatlas-settings";
        private const string FovOverlaysKey = "skyatlas-fov-overlays";

        // Debounce timer for settings persistence (500ms delay)
        private System.Timers.Timer _settingsSaveDebounceTimer;
        private const int SettingsSaveDebounceMs = 500;
        private Guid? _selectedEquipmentId = null;
        bool showFovOverlay = false;
        bool showFovConfig = false;
        private EquipmentDto _editingEquipment;
        private EquipmentDto _originalEquipment;
        private EquipmentDto _originalEquipmentBackup;
        /// <summary>
        /// Nullable list, so null and an empty list are different states.
        /// </summary>
        private List<FillGapEquipmentOverlaySnapshot>? _fillGapEquipmentOverlaySnapshots;
        AstroBinLayerComponent _astroBinLayerComponent;
        private bool _showScheduledTargets = false;
        private bool _loadingScheduledTargets = false;
        /// <summary>
        /// Null is a separate state from an empty list of equipment ids.
        /// </summary>
        private List<Guid>? _fillGapFilteredEquipmentIds = null;

        // Scheduled Targets filters (synced with SchedulerComponent)
        private Guid? _schedTargetObservatoryFilter = null;
        private Guid? _schedTargetEquipmentFilter = null;
        private Guid? _schedTargetClientFilter = null;
        private CancellationTokenSource? _skyAtlasImagingLoadCts;
        /// <summary>
        /// An int version counter held next to a cancellation source for the same imaging load.
        /// </summary>
        private int _skyAtlasImagingLoadVersion = 0;
        /// <summary>
        /// `None` is the first member, so the sort field defaults to it, as the initializer on the
        /// next line also sets.
        /// </summary>
        enum SchedTargetSortField { None, Target, Catalog, Date, Imaging }
        private SchedTargetSortField _schedTargetSortField = SchedTargetSortField.None;
        private bool _showDateTimePopup = false;

        // Popup state
        bool _showFovPopup = false;
        bool _showDSOPopup = false;
        bool _dsoPopupBackdropCanClose = false;
        /// <summary>
        /// The last rotator angle and mount coordinates are nullable, so "no reading yet" is
        /// separate from a reading of zero.
        /// </summary>
        private double? _lastRotatorAngle;
        private double? _lastMountRa;
        private double? _lastMountDec;
        private Guid? _lastSessionEquipmentId = null;
        private Guid? _lastSessionObservatoryId = null;
        private ObservatoryDto? _resolvedSessionObservatory = null;
        private System.Threading.Timer _sessionVisualUpdateDebounceTimer;
        private bool _sessionOverlayRefreshPending = false;
        private double? _lastAppliedMountMarkerRa = null;
        private double? _lastAppliedMountMarkerDec = null;
        /// <summary>
        /// A string signature of the last session overlay; null means none has been recorded.
        /// </summary>
        private string? _lastSessionOverlaySignature = null;
        bool _showAstroBinLayerPopup = false;
        bool _showEquipmentFovLayerPopup = false;

        // Rotation state
        bool _isInRotationMode = false;
        EquipmentDto? _rotatingEquipment = null;
        private bool _showRotationPopup = false;

        // Mosaic state
        bool _isInMosaicMode = false;
        EquipmentDto? _mosaicEquipment = null;
        private bool _showMosaicPopup = false;

        // Scheduled Target Card state
        private ScheduledTargetDto? _currentScheduledTarget = null;
        private TargetSearchResult _activeAtlasBrowseBookmark;
        private ScheduledTargetDto _activeAtlasBrowseTarget;
        private Shared.Model.DTO.ATarget.CommunityTargetDto _activeAtlasBrowseCommunityTarget;
        private Guid? _communityTargetDetailDialogTargetId;
        private bool _communityTargetDetailDialogVisible;
        private CommunityTargetDetail _communityTargetDetailDialogContent;
        /// <summary>
        /// Starts in the `Idle` state.
        /// </summary>
        private CommunityBrowseOwnerOverlayState _communityBrowseOwnerOverlayState = CommunityBrowseOwnerOverlayState.Idle;
        private Shared.Model.DTO.AstroBin.AstroBinImageDto _communityBrowseAstroBinOverlayImage;
        private Guid? _communityBrowseAstroBinOverlayTargetId;
        private bool _showCommunityTargetAstroBinOverlay;
        /// <summary>
        /// A fixed id string for the community browse AstroBin overlay.
        /// </summary>
        private const string CommunityBrowseAstroBinOverlayId = "community-target-browse-astrobin";
        private SkyAtlasBrowseMode _atlasBrowseMode = SkyAtlasBrowseMode.Bookmarks;
        private bool _isAtlasBrowseDockExpanded;
        private bool _isAtlasBrowseMobileRotationExpanded;
        private bool _atlasBrowseSelectionActionBusy;
        private double _atlasBrowseOverlayRotationDegrees = 0;
        private int? _nearbyMinObservabilityMinutes;
        private bool _showNearbyFiltersPopup;
        private bool _showCurrentPositionPopup = false;
        private bool _showSearchPopup = false;
        private bool _showTargetSearchPopup = false;
        private CurrentPositionTimeComponent currentPositionTimeComponent;
        /// <summary>
        /// Browse requests use a page size of 100.
        /// </summary>
        private const int SkyAtlasBrowsePageSize = 100;

        /// <summary>
        /// One declaration of five doubles. `_currentRA` and `_currentDec` are separate fields from
        /// `currentRa` and `currentDec`, which differ only by underscore and casing. All five start
        /// at 0: the first two explicitly, the rest by default.
        /// </summary>
        private double _currentRA = 0d, _currentDec = 0d, currentRa, currentDec, currentFov;
        private bool _showBookmarkCardPopup = false;
        private TargetSearchResult _bookmarkCardTarget;
        private bool _showBookmarkCardEditDialog = false;
        private TargetListItemDto _bookmarkCardSelectedItemForEdit;
        private DialogYesNo _bookmarkCardDeleteDialog;
        private bool _showTargetCardPopup = false;
        private ScheduledTargetDto? _skyAtlasTargetCardTarget = null;
        private bool _showSkyAtlasTargetCardEditDialog = false;
        private ScheduledTargetDto? _skyAtlasTargetCardEditTarget;
        private DialogYesNo _skyAtlasTargetCardDeleteDialog;
        /// <summary>
        /// Null means no community quick filter is selected.
        /// </summary>
        private Guid? _selectedCommunityTargetQuickFilterId;
        private bool _communityTargetQuickFiltersLoaded = false;
        private bool _loadingCommunityTargets = false;
        private int _communityTargetTotalCount;
        private ScheduledTargetDto _skyAtlasTargetToViewCapturedImages;
        private bool _skyAtlasCapturedImagesDialogVisible;
        private EditImagingGoalsDialog _skyAtlasEditImagingGoalsDialog;
        private AssignAstroBinImageDialog _skyAtlasAstroBinDialog;
        private ScheduledTargetDto? _skyAtlasTargetForAstroBinAssignment;
        DeepSkyObjectDto? _dsoPopupObject = null;
        private double _dsoPopupX = 0;
        private double _dsoPopupY = 0;
        private System.Threading.Timer _fillGapCenterEvaluationDebounceTimer;
        /// <summary>
        /// Paired with the debounce timer above; `_fillGapCenterObservableMinutes` starts at 0 and
        /// has its own loading flag.
        /// </summary>
        private System.Threading.CancellationTokenSource _fillGapCenterEvaluationCts;
        private int _fillGapCenterObservableMinutes = 0;
        private bool _fillGapCenterObservableMinutesLoading = false;

        // AUTO-SEARCH: Timer for triggering nearby search when user navigates to new location
        private System.Threading.Timer autoNearbyDebounceTimer;
        private System.Threading.Timer _currentPositionChartDebounceTimer;
        /// <summary>
        /// The three stored position fields have no meaning until this flag is true, because their
        /// default value of 0 is also a valid coordinate.
        /// </summary>
        private bool _hasLastAutoNearbySearchPosition;
        private double _lastAutoNearbySearchRa;
        private double _lastAutoNearbySearchDec;
        private double _lastAutoNearbySearchFov;
        /// <summary>
        /// An int version counter for auto-nearby searches.
        /// </summary>
        private int _autoNearbySearchVersion;
        /// <summary>
        /// In the browser, the auto-nearby debounce is 450 ms instead of 300 ms and the page size
        /// is 25 instead of 100.
        /// </summary>
        private const int DefaultAutoNearbyDebounceMs = 300;
        private const int BrowserAutoNearbyDebounceMs = 450;
        private const int DefaultAutoNearbyPageSize = 100;
        private const int BrowserAutoNearbyPageSize = 25;
        /// <summary>
        /// Browser-only thresholds in degrees: 0.35 for the centre moving and 0.15 for the field of
        /// view changing.
        /// </summary>
        private const double BrowserAutoNearbyMinMoveDegrees = 0.35;
        private const double BrowserAutoNearbyMinFovDeltaDegrees = 0.15;
        /// <summary>
        /// Further browser-only debounce intervals, in milliseconds: 750 for the current-position
        /// chart and 550 for the viewport settling.
        /// </summary>
        private const int BrowserCurrentPositionChartDebounceMs = 750;
        private const int BrowserViewportSettledDebounceMs = 550;

    }
}
