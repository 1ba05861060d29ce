/*
 * Holds the injected services, parameters and view state of the scheduled-target tree, along with
 * helper handlers and the node model the tree is built from. The panel-goal priority handlers look
 * up the target, panel and custom goal in Targets and, once all three are found, only log a
 * warning and show a toast, leaving the data unchanged. LoadChartDataForTargets fills the shared
 * SessionData.DSOChartData cache with one day of chart data per target, skips targets already
 * cached, and then asks the component to re-render. TreeNodeData is one class used for every kind
 * of node, with NodeType telling which of its property groups apply.
 */
using System.Net.Http.Json;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

using Blazor.Model.Enums;
using Blazor.Model.SessionData;
using Blazor.Services;
using Blazor.Services.Api;
using Blazor.Services.Api.Astronomy.Interfaces;
using Blazor.Services.Api.Scheduler;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

using Shared.Model.Common;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;


namespace Blazor.UI.RCL.Components.Scheduler
    {
    /// <summary>
    /// Tree view component for displaying scheduled targets with their imaging goals.
    /// Supports infinite nesting where a goal can have both child goals and captured images.
    /// </summary>
    public partial class ScheduledTargetTreeView : ApplicationComponentBase, IAsyncDisposable
        {
        #region Dependency Injection

        
        /// <summary>
        /// The injector sets these properties before the component uses them; the null!
        /// initializers only silence nullable warnings and give no value of their own.
        /// </summary>
        [Inject] 
        private ILogger<ScheduledTargetTreeView> Logger { get; set; } = null!;
        [Inject] 
        private SessionData SessionData { get; set; } = null!;
        [Inject] 
        private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] 
        private INotificationEventService NotificationService { get; set; } = null!;
        [Inject] 
        private ISchedulerTargetTemplateApiService SchedulerTargetTemplateService { get; set; } = null!;
        [Inject] 
        private IExposureTemplateApiService ExposureTemplateService { get; set; } = null!;
        [Inject] 
        private IScheduledTargetPanelApiService PanelApiService { get; set; } = null!;
        [Inject] 
        private IAstronomyApiService AstronomyService { get; set; } = null!;
        [Inject] 
        private ICapturedImageApiService CapturedImageService { get; set; } = null!;
        [Inject] 
        private IScheduledTargetApiService ScheduledTargetService { get; set; } = null!;
        [Inject] 
        private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] 
        private IStringLocalizer<AppRes> localizer { get; set; } = null!;


        #endregion

        #region Parameters

        /// <summary>
        /// List of scheduled targets to display in the hierarchical tree view
        /// </summary>
        [Parameter]
        public List<ScheduledTargetDto> Targets { get; set; } = new List<ScheduledTargetDto>();

        /// <summary>
        /// Search text to filter targets by name
        /// </summary>
        [Parameter]
        public string SearchText { get; set; } = string.Empty;

        /// <summary>
        /// Completion percentage filter to apply
        /// </summary>
        [Parameter]
        public string CompletionFilter { get; set; } = "All";

        #endregion

        #region State

        /// <summary>
        /// Flat list of nodes; a node refers to its parent through ParentId.
        /// </summary>
        private List<TreeNodeData> _treeData = new List<TreeNodeData>();
        private string _treeDetailChartMode = "altitude";
        /// <summary>
        /// As a HashSet, adding the same target id twice keeps one entry, and because it is
        /// readonly the instance is never replaced, only its contents change.
        /// </summary>
        private readonly HashSet<Guid> _autoRequestedTreeImagingTargetIds = new();
        private string _goalDeleteConfirmMessage = string.Empty;
        private List<ExposureTemplateDto> _exposureTemplates = new List<ExposureTemplateDto>();
        /// <summary>
        /// Exposure templates grouped under the equipment id they belong to.
        /// </summary>
        private Dictionary<Guid, List<ExposureTemplateDto>> _templatesByEquipmentId = new Dictionary<Guid, List<ExposureTemplateDto>>();
        private List<SchedulerTargetTemplateDto> _schedulerTargetTemplates = new List<SchedulerTargetTemplateDto>();
        /// <summary>
        /// Starting exposure count offered for a new goal.
        /// </summary>
        private int _newGoalExposureCount = 12;
        private string _searchText = "";
        private string _selectedCompletionFilter = "All";
        /// <summary>
        /// Because of the leading null, the list holds nullable statuses; null is the first option,
        /// ahead of the four status values.
        /// </summary>
        private List<ScheduledTargetStatus?> _statusOptions = new List<ScheduledTargetStatus?> { null, ScheduledTargetStatus.Planned, ScheduledTargetStatus.InProgress, ScheduledTargetStatus.Blocked, ScheduledTargetStatus.Completed };
        /// <summary>
        /// Filter choices are plain text labels, and "All" matches the default of both
        /// CompletionFilter and _selectedCompletionFilter.
        /// </summary>
        private List<string> _completionFilterOptions = new List<string> { "All", "0-25%", "25-50%", "50-75%", "75-99%", "100%" };
        /// <summary>
        /// Built once per instance from the enum in declaration order, with collaboration-group and
        /// plugin grouping left out.
        /// </summary>
        private List<TargetGroupByOption> _groupByOptions = Enum.GetValues<TargetGroupByOption>().Where(x => x != TargetGroupByOption.CollaborationGroup && x != TargetGroupByOption.Plugin).ToList();
        private List<TargetSortByOption> _sortByOptions = Enum.GetValues<TargetSortByOption>().ToList();


        private List<string> _selectedGoalIds = new List<string>();
        /// <summary>
        /// Holds string ids so they compare directly with TreeNodeData.Id.
        /// </summary>
        private HashSet<string> _expandedNodeIds = new HashSet<string>();
        private List<ScheduledTargetDto> _previousTargets = new List<ScheduledTargetDto>();
        private string _previousExternalFilterKey = string.Empty;

        #endregion

        #region Private Methods

        /// <summary>
        /// Handles priority save for a custom panel goal (editable inline in expanded view)
        /// </summary>
        private async Task HandlePanelGoalPrioritySave(Guid targetId, Guid panelId, string goalId, int newFilterPriority)
        {
            try
            {
                // Targets are matched by id against the Targets parameter; the first match wins.
                var target = Targets.FirstOrDefault(t => t.Id == targetId);
                // An empty or malformed goalId returns silently here with no log entry, unlike the
                // move handlers, which log a warning first.
                if (target == null || string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out var goalGuid))
                {
                    return;
                }

                var panel = target.Panels?.FirstOrDefault(p => p.Id == panelId);
                if (panel == null)
                {
                    return;
                }

                // Only custom goals match, so a non-custom goal with the same id is treated as not
                // found and the method returns.
                var goal = panel.ImagingGoals?.FirstOrDefault(g => g.Id == goalGuid && g.IsCustomGoal);
                if (goal == null)
                {
                    return;
                }

                // Reached only when target, panel and custom goal all exist; no DTO or service is
                // changed, and the user sees a warning toast for 5000 ms.
                Logger.LogWarning("Panel goal priority editing is disabled - priority is managed via ExposureTemplate");
                NotificationService.ShowToast(EToastType.Warning, "Priority is now managed via Exposure Templates", "Cannot Edit", 5000);
            }
            catch (Exception ex)
            {
                // Any exception from the lookups is logged and shown to the user as an error toast
                // with the exception message.
                Logger.LogError(ex, "Error updating panel goal filter priority for goal {GoalId}", goalId);
                NotificationService.ShowToast(EToastType.Error, $"Failed to update panel goal priority: {ex.Message}", "Error", 5000);
            }
        }

        /// <summary>
        /// Handles moving a panel goal up in priority
        /// </summary>
        private async Task HandleMovePanelGoalUp(Guid targetId, Guid panelId, string goalId)
        {
            // The id check runs before the try block, so a bad id produces a log warning but no
            // toast.
            if (string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out var goalGuid))
            {
                Logger.LogWarning("Invalid goal ID for panel goal move up");
                return;
            }

            try
            {
                var target = Targets.FirstOrDefault(t => t.Id == targetId);
                if (target == null)
                {
                    return;
                }

                var panel = target.Panels?.FirstOrDefault(p => p.Id == panelId);
                if (panel == null)
                {
                    return;
                }

                // Only custom goals take part, sorted ascending by FilterPriority; priorities 3,
                // 1, 2 give the order 1, 2, 3, so index 0 holds the lowest priority value.
                var goals = panel.ImagingGoals?.Where(g => g.IsCustomGoal).OrderBy(g => g.FilterPriority).ToList();
                if (goals == null || goals.Count == 0)
                {
                    return;
                }

                var currentIndex = goals.FindIndex(g => g.Id == goalGuid);
                // FindIndex returns -1 for a missing goal, so this one test covers both a missing
                // goal and the goal that is already first.
                if (currentIndex <= 0)
                {
                    return; // Can't move up if already at top
                }

                // As with the priority save, nothing is reordered; the user only gets a warning
                // toast.
                Logger.LogWarning("Panel goal reordering is disabled - priority is managed via ExposureTemplate");
                NotificationService.ShowToast(EToastType.Warning, "Goal order is now managed via Exposure Templates", "Cannot Reorder", 5000);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error moving panel goal up for goal {GoalId}", goalId);
                NotificationService.ShowToast(EToastType.Error, $"Failed to move panel goal up: {ex.Message}", "Error", 5000);
            }
        }

        /// <summary>
        /// Handles moving a panel goal down in priority
        /// </summary>
        private async Task HandleMovePanelGoalDown(Guid targetId, Guid panelId, string goalId)
        {
            if (string.IsNullOrEmpty(goalId) || !Guid.TryParse(goalId, out var goalGuid))
            {
                Logger.LogWarning("Invalid goal ID for panel goal move down");
                return;
            }

            try
            {
                var target = Targets.FirstOrDefault(t => t.Id == targetId);
                if (target == null)
                {
                    return;
                }

                var panel = target.Panels?.FirstOrDefault(p => p.Id == panelId);
                if (panel == null)
                {
                    return;
                }

                var goals = panel.ImagingGoals?.Where(g => g.IsCustomGoal).OrderBy(g => g.FilterPriority).ToList();
                if (goals == null || goals.Count == 0)
                {
                    return;
                }

                var currentIndex = goals.FindIndex(g => g.Id == goalGuid);
                // With three goals, Count - 1 is 2, so the goal at index 2 returns here, as does a
                // missing goal with index -1.
                if (currentIndex < 0 || currentIndex >= goals.Count - 1)
                {
                    return; // Can't move down if already at bottom
                }

                Logger.LogWarning("Panel goal reordering is disabled - priority is managed via ExposureTemplate");
                NotificationService.ShowToast(EToastType.Warning, "Goal order is now managed via Exposure Templates", "Cannot Reorder", 5000);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error moving panel goal down for goal {GoalId}", goalId);
                NotificationService.ShowToast(EToastType.Error, $"Failed to move panel goal down: {ex.Message}", "Error", 5000);
            }
        }

        /// <summary>
        /// Gets color for a camera filter
        /// </summary>
        private string GetFilterColor(ECameraFilter filter)
        {
            // Any filter not listed gets the default; R and H map to the same value.
            return filter switch
            {
                ECameraFilter.L => "#374151",      // Slate gray for Luminance
                ECameraFilter.R => "#dc2626",      // Red
                ECameraFilter.G => "#16a34a",      // Green
                ECameraFilter.B => "#2563eb",      // Blue
                ECameraFilter.H => "#dc2626",      // Hα narrowband red
                ECameraFilter.O => "#0891b2",      // OIII cyan-blue
                ECameraFilter.S => "#9333ea",      // SII purple
                _ => "#6b7280"                     // Default gray
            };
        }

        /// <summary>
        /// Creates a DSO from a target
        /// </summary>
        private DeepSkyObjectDto? CreateDsoFromTarget(ScheduledTargetDto? target)
        {
            // A null target yields a null DSO instead of an exception.
            if (target == null) return null;
            // For example, a right ascension of 5.5 hours becomes 82.5 degrees.
            return DeepSkyObjectDtoExtensions.CreateFromCoordinates(
                target.RightAscension * 15, // Convert hours to degrees
                target.Declination, 
                null, 
                target.Name,
                target.Id);
        }

        /// <summary>
        /// Loads chart data for scheduled targets
        /// </summary>
        private async Task LoadChartDataForTargets()
        {
            // Without a selected observatory or with an empty target list, no request is made and
            // no re-render is triggered.
            if (SessionData?.SelectedObservatory == null || !Targets.Any())
                return;

            try
            {
                var observatory = SessionData.SelectedObservatory;
                // DateTime.Now.Date is local midnight, so this is local noon; a call at 02:00
                // still uses noon of that calendar day, giving a window from noon to noon the next
                // day that spans one night.
                var startTime = DateTime.Now.Date.AddHours(12); // Noon today - use local time
                var endTime = startTime.AddDays(1);

                // Requests are awaited one after another, one per target not yet in the cache,
                // each at five-minute steps, which is 288 steps across the 24-hour window.
                foreach (var target in Targets)
                {
                    // Skip if already loaded
                    if (SessionData.DSOChartData.ContainsKey(target.Id))
                        continue;

                    var rightAscensionDegrees = target.RightAscension * 15; // Convert hours to degrees
                    var dataRequest = new BatchChartDataRequestDto()
                    {
                        Id = target.Id,
                        RightAscension = rightAscensionDegrees,
                        Declination = target.Declination,
                        Observatory = observatory,
                        StartTime = startTime,
                        EndTime = endTime,
                        TimeStep= TimeSpan.FromMinutes(5)
                    };

                    var response = await AstronomyService.GetBatchChartDataAsync(dataRequest);
                    // Only non-empty responses are cached, so a target whose response was null or
                    // had no points is requested again on the next call.
                    if (response?.DataPoints != null && response.DataPoints.Any())
                    {
                        SessionData.DSOChartData[target.Id] = response;
                    }
                }

                // A single re-render follows the loop, dispatched through InvokeAsync because the
                // awaits above may resume outside the renderer's context.
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // An exception ends the loop: entries stored before it stay cached, and the
                // remaining targets are not loaded in this call.
                Logger.LogError(ex, "Error loading chart data for scheduled targets");
            }
        }

        #endregion

        #region Tree Data Models

        /// <summary>
        /// Tree node data model for Syncfusion TreeView (flattened structure)
        /// </summary>
        public class TreeNodeData
        {
            /// <summary>
            /// Ids are strings so one key space covers targets, panels, goals and image nodes
            /// alike.
            /// </summary>
            public string Id { get; set; } = "";
            public string? ParentId { get; set; }
            public string Text { get; set; } = "";
            public TreeNodeType NodeType { get; set; }
            public bool HasChildren { get; set; }
            /// <summary>
            /// Children is kept alongside ParentId, so a node can be linked both ways; the two are
            /// separate properties and nothing in this class keeps them in step.
            /// </summary>
            public List<TreeNodeData> Children { get; set; } = new();
            public bool Expanded { get; set; } = false;
            /// <summary>
            /// ChildCount is its own value and is not derived from Children.Count.
            /// </summary>
            public int ChildCount { get; set; } = 0;

            // Target properties
            public Guid TargetId { get; set; }
            /// <summary>
            /// Target fields are present on every node, whatever its NodeType.
            /// </summary>
            public ScheduledTargetStatus Status { get; set; }
            public int Priority { get; set; }
            public bool IsMosaic { get; set; }
            public int MosaicPanelsX { get; set; }
            public int MosaicPanelsY { get; set; }
            public double? RightAscension { get; set; }
            public double? Declination { get; set; }
            public double? PA { get; set; }
            public string? ObjectType { get; set; }
            public Guid? SchedulerTargetTemplateId { get; set; }
            public Guid? EquipmentId { get; set; }
            public bool IsCollaborationTarget { get; set; }

            // Goal properties (both panel goals and legacy goals)
            public string? GoalId { get; set; }
            /// <summary>
            /// Goal and template ids are kept as strings; the handlers above parse the goal id back
            /// with Guid.TryParse and return early when that fails.
            /// </summary>
            public string? ExposureTemplateId { get; set; }
            public string? Filter { get; set; }
            public int FilterPriority { get; set; }
            public int ExposureTimeSeconds { get; set; }
            public int CompletedExposures { get; set; }
            public int TotalExposures { get; set; }
            public double CompletionPercentage { get; set; }
            public bool IsCompleted { get; set; }
            public bool IsCustomGoal { get; set; }
            public double GoalTimeHours { get; set; }
            public double CompletedTimeHours { get; set; }
            /// <summary>
            /// A node built without setting these counts as enabled with one repeat.
            /// </summary>
            public int RepeatCount { get; set; } = 1;
            public bool IsEnabled { get; set; } = true;

            // Panel properties
            public Guid PanelId { get; set; }
            public int PanelNumber { get; set; }
            public double PanelCompletionPercentage { get; set; }
            public int? PanelShootingOrder { get; set; }
            public MosaicPanelOrderingMethod PanelOrderingMethod { get; set; }
            /// <summary>
            /// Panels also default to enabled, so a node that never sets this flag shows as
            /// enabled.
            /// </summary>
            public bool PanelIsEnabled { get; set; } = true;

            // Image properties
            public int CapturedImageCount { get; set; }
            public int RejectedImageCount { get; set; }
            public bool HasRejectedCount { get; set; }
        }

        #endregion
    }
}
