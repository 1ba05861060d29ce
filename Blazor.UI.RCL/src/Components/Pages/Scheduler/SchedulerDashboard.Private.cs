/*
 * Holds the private state of the partial SchedulerDashboard component, which derives from
 * ApplicationComponentBase. This state covers the selected and last-loaded observatory, equipment
 * and client ids, references to dialog components, flags for which dialogs and panels are shown,
 * and the targets and images those dialogs act on. It also holds view preferences and their string
 * keys.
 */
using Blazor.Model.Enums;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Dialogs;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Components.Pages.Scheduler;

public partial class SchedulerDashboard : ApplicationComponentBase
{
    /// <summary>
    /// Fields with no initializer start at their defaults: false for the bools, null for the
    /// nullable ids and references, and 0 for _selectedTabIndex.
    /// </summary>
    private bool _loadingTargets;
    private Guid? _selectedObservatoryId;
    private Guid? _selectedEquipmentId;
    private DateTime? _selectedDate;
    private int _selectedTabIndex;
    /// <summary>
    /// The last-loaded ids are kept apart from the selected ids, so the current selection and the
    /// one most recently loaded can differ. All of them start null.
    /// </summary>
    private Guid? _lastLoadedObservatoryId;
    private Guid? _lastLoadedEquipmentId;
    private Guid? _lastLoadedClientId;
    private Guid? _selectedClientId;
    private ObservatoryDto? _rcSelectedObservatory;
    private EquipmentDto? _rcSelectedEquipment;
    private Guid? _selectedClientDefaultSchedulerConfigId;
    private ClientConfigurationDto? _selectedClientConfiguration;
    /// <summary>
    /// Dialog references are nullable and stay null until assigned, so any use must check for null
    /// first.
    /// </summary>
    private CreateScheduledTargetDialog? _createTargetDialog;
    private SchedulerRunDialog? _runSchedulerDialog;
    private SchedulerConfigDialog? _schedulerConfigDialog;
    private bool _showEditTargetDialog;
    private bool _weatherExpanded;
    private bool _calendarExpanded;
    private bool _clientsExpanded;
    private ScheduledTargetDto? _targetToEdit;
    private DialogYesNo? _deleteConfirmDialog;
    private bool _showManageTemplatesDialog;
    private bool _showViewSessionsDialog;
    private ScheduledTargetDto? _targetToViewSessions;
    private bool _showCapturedImagesDialog;
    private ScheduledTargetDto? _targetToViewCapturedImages;
    private int? _initialPanelNumberForCapturedImages;
    private bool _showImageViewer;
    private ImageHistoryItemDto? _selectedImageHistoryItem;
    private CapturedImageDto? _selectedCapturedImage;
    private string? _selectedImageBase64;
    private EditImagingGoalsDialog? _editImagingGoalsDialog;
    private AssignAstroBinImageDialog? _astroBinDialog;
    private NightSchedulePreview? _nightPreview;
    private NightSchedulePreview? _rcNightPreview;
    private SchedulerPreviewDto? _currentPreview;
    private List<SchedulerTargetTemplateDto>? _schedulerTargetTemplates;

    private const int MaxImageHistoryPreloadTargets = 4;
    /// <summary>
    /// _currentSortField and _cardGroupBy are non-nullable enums, so they start at their zero value
    /// rather than null.
    /// </summary>
    private ScheduledTargetSortField _currentSortField;
    private bool _hideImages;
    private TargetGroupByOption _cardGroupBy;

    /// <summary>
    /// Each key is a distinct fixed string, so values looked up by these keys do not collide.
    /// </summary>
    private const string ShowChartsKey = "scheduler-show-charts";
    private const string ShowImagingPossibilitiesKey = "scheduler-show-imaging-possibilities";
    private const string ViewModeKey = "scheduler-view-mode";
    private const string HideImagesKey = "scheduler-hide-images";

    /// <summary>
    /// Starts false, while both last-applied query ids start null.
    /// </summary>
    private bool _initialLoadComplete;
    private Guid? _lastAppliedObservatoryQuery;
    private Guid? _lastAppliedEquipmentQuery;
    private ScheduledTargetDto? _targetForAstroBinAssignment;
}
