using System.Text.Json;
using Blazor.Model;
using Blazor.Model.ViewModel;
using Blazor.Services;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.DeepSkyObjects;
using Blazor.UI.RCL.Components.Library.Cards;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.ATarget;
using Shared.Services;
using Shared.Services.Astronomy;

namespace Blazor.UI.RCL.Components.DeepSkyObjects;

public partial class DeepSkyObjectDetailCore : Blazor.UI.RCL.Services.ApplicationComponentBase, IDisposable
{
    private DeepSkyObjectDetailDto? deepSkyObjectDetail;
    private DeepSkyObjectDto? deepSkyObject;

    // État pour afficher tous les noms
    private bool showAllNames = false;

    // Propriétés pour JavaScript interop (graphiques)
    private BatchChartDataRequestDto chartDataRequestDto;

    // Propriétés persistées pour le tracé du graphique (séparées pour éviter les conflits de type)
    private DateTime? _chartStartTime;
    private DateTime? _chartEndTime;

    // Propriétés pour le tracé temps réel - altitude et azimut actuels
    private double currentAltitude = 0;
    private double currentAzimuth = 0;
    private bool currentObservableStatus = false;
    /// <summary>
    /// Fires off the Blazor render thread, so each update has to go through the dispatcher, and the
    /// timer must be stopped on disposal.
    /// </summary>
    private System.Timers.Timer? _positionUpdateTimer;

    // Valeur calculée de Opposition Date côté serveur
    private DateTime? _calculatedOppositionDate;
    /// <summary>
    /// Lets an opposition date that is null after calculation be told apart from one that has not
    /// been calculated yet.
    /// </summary>
    private bool _oppositionDateCalculated = false;

    // Imaging possibilities for the year around observation date
    private List<DailyImagingPossibility>? imagingPossibilities;
    private int? selectedMonth;
    private bool isLoadingImaging = false;
    private DateTime? expandedTooltipDate; // Left tooltip
    /// <summary>
    /// Set once the load has started, so later renders do not start it again.
    /// </summary>
    private bool _imagingLoadRequested = false;

    // Nearby DSOs
    private bool isLoadingNearby = false;
    private bool showAllNearbyObjects = false; // show full suggested objects for this DSO
    private bool _nearbyLoadRequested = false;
    private bool isLoadingNearbyUserReferences = false;
    private bool showAllNearbyUserReferences = false;
    private bool showCardSettings;
    private bool showObservationNotesCard;

    // Dynamic card layout settings
    private GenericDynamicCardLayout? _genericDynamicLayout;
    private CardLayoutSettings? _currentCardLayout;

    /// <summary>
    /// Key for the user preference that picks between the classic and modern detail layouts; the
    /// value stored under it is one of the two mode constants below.
    /// </summary>
    private const string DsoDetailPresentationModePreferenceKey = "dsoDetailPresentationMode";
    private const string DetailPresentationModeClassic = "classic";
    private const string DetailPresentationModeModern = "modern";
    /// <summary>
    /// Workspace identifiers used by the modern presentation mode. They are plain strings, so they
    /// have to match exactly wherever they are compared or stored.
    /// </summary>
    private const string ModernWorkspaceOverview = "overview";
    private const string ModernWorkspacePlanning = "planning";
    private const string ModernWorkspaceAtlas = "atlas";

    // Multi-view sync state
    private bool _showSaveViewDialog;
    private bool _showManageViewsDialog;
    private bool _showHeaderViewsMenu;
    private bool _showHeaderAddMenu;
    /// <summary>
    /// Default view IDs are kept apart for desktop and mobile; the platform flag below chooses
    /// which pair applies.
    /// </summary>
    private string? _defaultDesktopViewId;
    private string? _defaultMobileViewId;
    private string? _globalDesktopViewId;
    private string? _globalMobileViewId;
    /// <summary>
    /// Null means no override is set, so the atlas keeps its own side-panel setting.
    /// </summary>
    private bool? _skyAtlasShowSidePanelOverride;
    private bool _preventKeyDefault;
    private bool _isMobilePlatform;

    // Altitude history chart component reference (UI: RCL)
    private LightweightAltitudeChart? _altitudeChartComponent;

    // Imaging possibilities card reference for refresh capability
    private ImagingPossibilitiesCard? _imagingPossibilitiesCardComponent;

    private Guid? _selectedObservatoryEquipmentId;
    /// <summary>
    /// JS interop handles pointing back to this component. They must be released when the component
    /// is disposed so scripts stop calling into it.
    /// </summary>
    private Microsoft.JSInterop.DotNetObjectReference<DeepSkyObjectDetailCore>? _dotNetRef;
    private Microsoft.JSInterop.DotNetObjectReference<DeepSkyObjectDetailCore>? _nearbyWorkerRef; // Pour le web worker nearby
    private bool isEditTargetDialogVisible = false;
    private bool isNearbyBookmarkDialogVisible = false;
    private EditTargetListItemDialog? editTargetDialog;

    private Shared.Model.DTO.ATarget.TargetListItemDto? selectedNearbyBookmarkForEdit;

    // Dialog de planification de session pour un bookmark depuis les nuits recommandées
    private CreateScheduledTargetDialog? _createScheduledTargetDialog;

    // ========== View Switcher Integration ==========
    // Unified page ID used by ViewManagementCore to store defaults and last-used preferences
    private const string DsoDetailPageId = "dsoDetail";
    private const string SingleColumnOrderOptionKey = "SingleColumnOrder";
    /// <summary>
    /// The double-underscore prefix keeps this internal option key apart from ordinary card option
    /// names stored in the same saved view.
    /// </summary>
    private const string SavedLayoutModeOptionKey = "__SavedLayoutMode";
    /// <summary>
    /// Stored values for the saved layout mode. Views saved earlier keep these strings, so renaming
    /// one stops those views from restoring their layout.
    /// </summary>
    private const string SavedLayoutModeSingleColumn = "single-column";
    private const string SavedLayoutModeMasonry = "masonry";
}
