using Blazor.Model.Enums;
using Blazor.Services.Api.Scheduler;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using System.Text.Json;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class ScheduledTargetTreeView : ApplicationComponentBase, IAsyncDisposable
{
    #region Parameters

    /// <summary>
    /// Target ID to highlight/scroll to. Pass null to clear highlighting.
    /// </summary>
    [Parameter]
    public Guid? HighlightedTargetId { get; set; }

    /// <summary>
    /// If true, the tree view hides its internal toolbar and relies on external parameters for Filter, Group, and Sort state.
    /// </summary>
    [Parameter]
    public bool UseExternalControls { get; set; } = false;

    /// <summary>
    /// External filter state for Status.
    /// </summary>
    [Parameter]
    public ScheduledTargetStatus? SelectedStatus { get; set; }

    /// <summary>
    /// External state for grouping.
    /// </summary>
    [Parameter]
    public TargetGroupByOption GroupBy { get; set; } = TargetGroupByOption.SchedulerTemplate;

    /// <summary>
    /// External state for sorting.
    /// </summary>
    [Parameter]
    public TargetSortByOption SortBy { get; set; } = TargetSortByOption.OrderByOldest;
    #endregion

    #region Event Callbacks

    /// <summary>
    /// Event callback when the edit button is clicked.
    /// </summary>
    [Parameter]
    public EventCallback<ScheduledTargetDto> OnTargetEdit { get; set; }

    /// <summary>
    /// Event callback when "View in Sky Atlas" is clicked from the context menu.
    /// </summary>
    [Parameter]
    public EventCallback<ScheduledTargetDto> OnViewInSkyAtlas { get; set; }

    /// <summary>
    /// Event callback when "View Captured Images" is clicked from the context menu.
    /// When a panel ID is provided, the viewer should be scoped to that panel.
    /// </summary>
    [Parameter]
    public EventCallback<(ScheduledTargetDto Target, int? PanelId)> OnViewCapturedImages { get; set; }

    /// <summary>
    /// Event callback when "Edit imaging goals" is clicked from the context menu.
    /// </summary>
    [Parameter]
    public EventCallback<ScheduledTargetDto> OnEditImagingGoals { get; set; }

    /// <summary>
    /// Event callback when the delete button is clicked.
    /// </summary>
    [Parameter]
    public EventCallback<Guid> OnDelete { get; set; }

    /// <summary>
    /// Event callback to indicate refresh is needed.
    /// </summary>
    [Parameter]
    public EventCallback OnRefresh { get; set; }

    /// <summary>
    /// Provides imaging possibilities for a target.
    /// </summary>
    [Parameter]
    public Func<ScheduledTargetDto, List<Shared.Services.Astronomy.DailyImagingPossibility>>? GetImagingPossibilitiesForTarget { get; set; }

    /// <summary>
    /// Checks whether imaging possibilities are currently being loaded for a target.
    /// </summary>
    [Parameter]
    public Func<Guid, bool>? IsLoadingImagingPossibilities { get; set; }

    /// <summary>
    /// Determines whether the "Load Full Year" button should be shown for a target.
    /// </summary>
    [Parameter]
    public Func<Guid, bool>? ShouldShowLoadFullYearButton { get; set; }

    /// <summary>
    /// Event callback to request loading full year imaging possibilities for a target.
    /// </summary>
    [Parameter]
    public EventCallback<Guid> OnLoadFullYear { get; set; }

    /// <summary>
    /// Event callback to request loading imaging possibilities when the panel is opened on-demand.
    /// </summary>
    [Parameter]
    public EventCallback<Guid> OnLoadImagingPossibilitiesNeeded { get; set; }

    /// <summary>
    /// Event callback when user selects a date in the imaging panel.
    /// </summary>
    [Parameter]
    public EventCallback<(ScheduledTargetDto Target, DateTime Date)> OnImagingDateSelected { get; set; }

    /// <summary>
    /// Observatory information for calculating updated moon separations.
    /// </summary>
    [Parameter]
    public Shared.Model.DTO.Settings.ObservatoryDto? Observatory { get; set; }

    /// <summary>
    /// Provides filter-specific moon-avoidance profiles by target.
    /// </summary>
    [Parameter]
    public Func<ScheduledTargetDto, Dictionary<string, Shared.Model.DTO.Settings.MoonAvoidanceProfileDto>>? GetFilterProfilesByNameForTarget { get; set; }
    #endregion

    #region Properties

    private bool UseManualImagingLoad => OperatingSystem.IsBrowser();
    #endregion

    #region Lifecycle Methods

    protected override async Task OnParametersSetAsync()
    {
        // Compare by reference/enumeration to detect when the list has changed.
        bool targetsDataChanged = _previousTargets == null || !_previousTargets.SequenceEqual(Targets);

        bool highlightChanged = _previousHighlightedTargetId != HighlightedTargetId;

        // Concatenating every external setting into one key lets a single string comparison detect
        // a change in any of them, e.g. "True:m31:Active:...:None:OrderByOldest".
        string currentExternalFilterKey = $"{UseExternalControls}:{SearchText}:{SelectedStatus}:{CompletionFilter}:{GroupBy}:{SortBy}";
        bool externalFilterChanged = _previousExternalFilterKey != currentExternalFilterKey;

        // Rebuilding only when something relevant changed keeps unrelated parameter updates from
        // re-querying templates and resetting the tree.
        if (targetsDataChanged || highlightChanged || externalFilterChanged)
        {
            // Update tracking fields
            _previousTargets = [.. Targets];
            _previousHighlightedTargetId = HighlightedTargetId;
            _previousExternalFilterKey = currentExternalFilterKey;

            // Capture currently expanded nodes before rebuild
            if (_treeView != null)
            {
                // Expansion state is read from the current nodes before they are replaced, because
                // the new nodes take their Expanded flag from this set by ID. BuildTreeData
                // captures it again, so the result is the same either way.
                _expandedNodeIds = _treeData.Where(n => n.Expanded).Select(n => n.Id!).ToHashSet();
            }

            // Rebuild tree data when targets, highlight, or external filter/sort settings change
            await BuildTreeData();
            // Chart data is reloaded after the tree is rebuilt, so it matches the current filtered
            // set.
            LoadChartDataForTargets();
        }
    }

    public async ValueTask DisposeAsync()
    {
        await Task.CompletedTask;
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Handles search text input changes.
    /// </summary>
    private async Task OnSearchInput(InputEventArgs args)
    {
        _searchText = args.Value;
        await BuildTreeData();
    }

    private bool IsTreeChartMode(string mode) =>
        string.Equals(_treeDetailChartMode, mode, StringComparison.OrdinalIgnoreCase);

    private string GetTreeChartModeButtonClass(string mode) =>
        IsTreeChartMode(mode)
            ? "am-action-btn am-action-btn--active"
            : "am-action-btn";

    private void SetTreeChartMode(string mode)
    {
        _treeDetailChartMode = mode;
    }

    private bool EnsureDesktopTreeImagingLoadRequested(
        ScheduledTargetDto target,
        List<Shared.Services.Astronomy.DailyImagingPossibility>? currentImagingPossibilities,
        bool isImagingLoading)
    {
        // On browser builds, imaging data is loaded only on explicit request; otherwise nothing is
        // requested when data is present or already loading.
        if (UseManualImagingLoad || currentImagingPossibilities != null || isImagingLoading)
        {
            return false;
        }

        // HashSet.Add returns false for a repeat, so each target triggers at most one automatic
        // request for the life of the component, even if the request fails or the render runs
        // again.
        if (!_autoRequestedTreeImagingTargetIds.Add(target.Id))
        {
            return false;
        }

        // The request is dispatched rather than awaited, so it can be raised during rendering
        // without blocking it; the return value only reports that a request was started.
        _ = InvokeAsync(() => HandleLoadImagingPossibilitiesNeeded(target.Id));
        return true;
    }

    private async Task HandleLoadFullYear(Guid targetId)
    {
        if (OnLoadFullYear.HasDelegate)
        {
            await OnLoadFullYear.InvokeAsync(targetId);
        }
    }

    private async Task HandleLoadImagingPossibilitiesNeeded(Guid targetId)
    {
        if (OnLoadImagingPossibilitiesNeeded.HasDelegate)
        {
            await OnLoadImagingPossibilitiesNeeded.InvokeAsync(targetId);
        }
    }

    private async Task HandleImagingDateSelected(ScheduledTargetDto target, DateTime date)
    {
        if (OnImagingDateSelected.HasDelegate)
        {
            await OnImagingDateSelected.InvokeAsync((target, date));
        }
    }

    private static HashSet<string> GetDefinedImagingFilters(ScheduledTargetDto target)
    {
        // Case-insensitive, so "Ha" and "HA" count as one filter; blank names are skipped.
        var filters = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var goal in target.ImagingGoals)
        {
            var filterName = goal.FilterName;
            if (!string.IsNullOrWhiteSpace(filterName))
            {
                filters.Add(filterName);
            }
        }

        // Panel goals add to the target-level goals, so the set covers every filter used anywhere
        // on the target.
        if (target.Panels != null)
        {
            foreach (var panel in target.Panels)
            {
                foreach (var goal in panel.ImagingGoals)
                {
                    var filterName = goal.FilterName;
                    if (!string.IsNullOrWhiteSpace(filterName))
                    {
                        filters.Add(filterName);
                    }
                }
            }
        }

        return filters;
    }
    private static string GetGoalFilterIdentity(ImagingGoalDto goal) =>
        NormalizeFilterIdentity(goal.FilterName, goal.Filter);

    private static string GetGoalFilterIdentity(PanelImagingGoalDto goal) =>
        NormalizeFilterIdentity(goal.FilterName, goal.Filter);

    /// <summary>
    /// When no filter name is set, the enum name stands in, so goals using the same filter compare
    /// equal whether or not a name was typed.
    /// </summary>
    private static string NormalizeFilterIdentity(string? filterName, Shared.Model.DTO.Settings.ECameraFilter fallbackFilter) =>
        NormalizeFilterIdentity(!string.IsNullOrWhiteSpace(filterName)
            ? filterName
            : fallbackFilter.ToString());

    /// <summary>
    /// Trimming and upper-casing makes " ha" and "Ha" the same identity; null becomes an empty
    /// identity.
    /// </summary>
    private static string NormalizeFilterIdentity(string? filterName) =>
        (filterName ?? string.Empty).Trim().ToUpperInvariant();

    /// <summary>
    /// Example: filter "HA" with 300 s exposures gives the key "HA|300".
    /// </summary>
    private static string GetGoalCombinationKey(string filterIdentity, int exposureTimeSeconds) =>
        $"{filterIdentity}|{exposureTimeSeconds}";
    #endregion

    #region Private Methods

    /// <summary>
    /// Builds the tree data structure from the targets based on current filter settings using hierarchical approach.
    /// </summary>
    private async Task BuildTreeData()
    {
        // The loading flag is rendered before the awaited service calls so the spinner shows
        // during them; finally always clears it, even when a call throws.
        _isLoading = true;
        StateHasChanged();

        try
        {
            // Templates are fetched once per component instance; later rebuilds reuse the cached
            // list even if templates change on the server.
            if (!_schedulerTargetTemplatesLoaded)
            {
                _schedulerTargetTemplates = await SchedulerTargetTemplateService.GetTemplatesAsync(cancellationToken: CancellationToken.None);
                _schedulerTargetTemplatesLoaded = true;
            }

            // Load exposure templates for sub-row expansion
            var equipmentIds = Targets
                .Where(t => t.EquipmentId != Guid.Empty)
                .Select(t => t.EquipmentId)
                .Distinct()
                .Where(id => !_templatesByEquipmentId.ContainsKey(id))
                .ToList();

            // Only equipment IDs not already cached are fetched, so repeated rebuilds cost no
            // calls once every equipment's templates are loaded. Guid.Empty is excluded so targets
            // without equipment never trigger a request.
            if (equipmentIds.Any())
            {
                var loadTasks = equipmentIds.Select(async equipmentId =>
                {
                    var templates = await ExposureTemplateService.GetTemplatesAsync(equipmentId: equipmentId);
                    return (equipmentId, templates);
                });

                // All equipment lookups run concurrently; if any one throws, WhenAll rethrows and
                // none of the results are cached, while the finally block still clears the loading
                // flag.
                var results = await Task.WhenAll(loadTasks);
                foreach (var (equipmentId, templates) in results)
                {
                    // A null result is not cached, so that equipment ID is requested again on the
                    // next rebuild.
                    if (templates != null)
                    {
                        _templatesByEquipmentId[equipmentId] = templates;
                    }
                }
            }

            // Capture currently expanded nodes
            _expandedNodeIds = _treeData
                .Where(n => n.Expanded)
                .Select(n => n.Id!)
                .ToHashSet();

            // 1. Filter targets
            var filteredTargets = FilterTargets();

            // 2. Sort targets
            var sortedTargets = SortTargets(filteredTargets);

            // The new nodes are built in a separate list and swapped in at the end, so the
            // rendered tree never shows a partly built state.
            var treeData = new List<TreeNodeData>();

            var effectiveGroupBy = GetEffectiveGroupBy();

            if (effectiveGroupBy == TargetGroupByOption.None)
            {
                // No grouping - add targets directly to staging list
                foreach (var target in sortedTargets)
                {
                    AddTargetToTree(target, null, treeData);
                }
            }
            else
            {
                // Add grouped targets
                var groupedTargets = GroupTargets(sortedTargets);
                foreach (var group in groupedTargets)
                {
                    // Group node IDs come from the group name, so the same group keeps its
                    // expanded state across rebuilds.
                    var groupNode = new TreeNodeData
                    {
                        Id = $"group_{group.Key}",
                        Text = group.Key,
                        NodeType = TreeNodeType.Group,
                        HasChildren = true,
                        Expanded = _expandedNodeIds.Contains($"group_{group.Key}"),
                        ChildCount = group.Value.Count
                    };
                    treeData.Add(groupNode);

                    foreach (var target in group.Value)
                    {
                        AddTargetToTree(target, groupNode, treeData);
                    }
                }
            }

            // This runs after all nodes exist, because the expanded path is found by walking
            // ParentId links through the finished list.
            if (HighlightedTargetId.HasValue)
            {
                ExpandPathToHighlightedTarget(treeData, HighlightedTargetId.Value);
            }

            // The list is cleared and refilled instead of replaced, so anything holding this same
            // list instance sees the new nodes.
            _treeData.Clear();
            _treeData.AddRange(treeData);
        }
        finally
        {
            _isLoading = false;
            StateHasChanged();
        }
    }
    /// <summary>
    /// Only existing nodes are touched. Targets, panels or goals added since the last build get no
    /// node until the tree is rebuilt.
    /// </summary>
    private void UpdateTreeDataInPlace()
    {
        // Update properties of existing tree nodes without rebuilding them from scratch
        // This prevents the tree from collapsing
        foreach (var target in Targets)
        {
            var targetNode = _treeData.FirstOrDefault(n => n.Id == $"target_{target.Id}");
            if (targetNode != null)
            {
                // Update target-level properties
                targetNode.Text = target.Name;
                targetNode.Status = target.Status;
                targetNode.Priority = target.Priority;
                targetNode.RightAscension = target.RightAscension;
                targetNode.Declination = target.Declination;
                targetNode.PA = target.PA;
                targetNode.ObjectType = target.ObjectType;
                targetNode.RepeatCount = target.RepeatCount;
            }

            // Update panel nodes (panels don't have ImagingPossibilities - they share target data)
            if (target.IsMosaic && target.Panels != null)
            {
                foreach (var panel in target.Panels)
                {
                    // Panels are matched by PanelId alone, with no target check, so the first
                    // panel node with that ID is updated.
                    var panelNode = _treeData.FirstOrDefault(n => n.PanelId == panel.Id && n.NodeType == TreeNodeType.Panel);
                    if (panelNode != null)
                    {
                        // Update panel completion percentage
                        panelNode.PanelCompletionPercentage = GetPanelCompletionPercentageWithRepeat(panel, target.RepeatCount);
                    }
                }
            }

            // Update goal nodes
            foreach (var goal in target.ImagingGoals)
            {
                var goalNode = _treeData.FirstOrDefault(n => n.GoalId == goal.Id.ToString());
                if (goalNode != null)
                {
                    // Update goal-level properties
                    goalNode.Filter = goal.FilterName;
                    goalNode.FilterPriority = goal.FilterPriority;
                    goalNode.ExposureTimeSeconds = goal.ExposureTimeSeconds;
                    goalNode.CompletedExposures = goal.CompletedExposures;
                    goalNode.TotalExposures = goal.GoalExposureCount;
                    goalNode.CompletionPercentage = goal.CompletionPercentage;
                    goalNode.IsCompleted = goal.IsCompleted;
                    goalNode.IsEnabled = goal.IsEnabled;
                    goalNode.GoalTimeHours = goal.GoalTimeHours;
                    goalNode.CompletedTimeHours = goal.CompletedTimeHours;
                }
            }
        }

        StateHasChanged();
    }

    /// <summary>
    /// Expands all parent nodes leading to the highlighted target.
    /// </summary>
    private void ExpandPathToHighlightedTarget(List<TreeNodeData> treeData, Guid targetId)
    {
        // Find the target node
        var targetNode = treeData.FirstOrDefault(n => n.NodeType == TreeNodeType.Target && n.TargetId == targetId);
        if (targetNode == null) return;

        // Expand the target node itself
        targetNode.Expanded = true;

        // Recursively expand all parent nodes
        var parentId = targetNode.ParentId;
        // The walk stops at a root node or at a missing parent; nodes are never removed.
        while (!string.IsNullOrEmpty(parentId))
        {
            var parentNode = treeData.FirstOrDefault(n => n.Id == parentId);
            if (parentNode != null)
            {
                parentNode.Expanded = true;
                parentId = parentNode.ParentId;
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Adds a target hierarchy (target → panels/goals → custom goals) to the tree data.
    /// </summary>
    private void AddTargetToTree(ScheduledTargetDto target, TreeNodeData? parentGroup, List<TreeNodeData> treeData)
    {
        // Node IDs are prefixed by type ("target_", "goal_", "basegoals_") so IDs from different
        // kinds of entity cannot collide in the one flat list.
        var targetNode = new TreeNodeData
        {
            Id = $"target_{target.Id}",
            ParentId = parentGroup?.Id,
            Text = target.Name,
            NodeType = TreeNodeType.Target,
            HasChildren = true,
            Expanded = _expandedNodeIds.Contains($"target_{target.Id}"),
            TargetId = target.Id,
            Status = target.Status,
            Priority = target.Priority,
            RepeatCount = target.RepeatCount,
            IsMosaic = target.IsMosaic,
            MosaicPanelsX = target.MosaicPanelsX,
            MosaicPanelsY = target.MosaicPanelsY,
            RightAscension = target.RightAscension,
            Declination = target.Declination,
            PA = target.PA,
            ObjectType = target.ObjectType,
            SchedulerTargetTemplateId = target.SchedulerTargetTemplateId,
            EquipmentId = target.EquipmentId,
            IsCollaborationTarget = target.UserTags?.Any(t => string.Equals(t, "Collab", StringComparison.OrdinalIgnoreCase)) == true
        };
        treeData.Add(targetNode);

        // Add panels and goals hierarchically
        if (!target.IsMosaic)
        {
            AddNonMosaicGoals(target, targetNode, treeData);
            AddCapturedImagesNode(target, targetNode.Id, null, treeData);
        }
        else if (target.HasPanels && target.Panels != null && target.Panels.Any())
        {
            AddMosaicStructure(target, targetNode, treeData);
        }
        else
        {
            AddNonMosaicGoals(target, targetNode, treeData);
            AddCapturedImagesNode(target, targetNode.Id, null, treeData);
        }
    }

    /// <summary>
    /// Adds imaging goals for non-mosaic targets directly under target node.
    /// </summary>
    private void AddNonMosaicGoals(ScheduledTargetDto target, TreeNodeData targetNode, List<TreeNodeData> treeData)
    {
        // Goals are listed by ascending FilterPriority, so lower values show first.
        var sortedGoals = target.ImagingGoals.OrderBy(g => g.FilterPriority).ToList();
        foreach (var goal in sortedGoals)
        {
            var goalNode = new TreeNodeData
            {
                Id = $"goal_{goal.Id}",
                ParentId = targetNode.Id,
                Text = $"{goal.FilterName}: {goal.GoalExposureCount} shots ({goal.GoalTimeHours:F1}h)",
                NodeType = TreeNodeType.ImagingGoal,
                HasChildren = false,
                GoalId = goal.Id.ToString(),
                ExposureTemplateId = goal.ExposureTemplateId.ToString(),
                TargetId = target.Id,
                Filter = goal.FilterName,
                FilterPriority = goal.FilterPriority,
                ExposureTimeSeconds = goal.ExposureTimeSeconds,
                CompletedExposures = goal.CompletedExposures,
                TotalExposures = goal.GoalExposureCount,
                CompletionPercentage = goal.CompletionPercentage,
                IsCompleted = goal.IsCompleted,
                IsCustomGoal = false,
                IsEnabled = goal.IsEnabled,
                GoalTimeHours = goal.GoalTimeHours,
                CompletedTimeHours = goal.CompletedTimeHours,
                RepeatCount = target.RepeatCount
            };

            treeData.Add(goalNode);
        }
    }

    /// <summary>
    /// Adds mosaic structure with panels containing their imaging child nodes.
    /// </summary>
    private void AddMosaicStructure(ScheduledTargetDto target, TreeNodeData targetNode, List<TreeNodeData> treeData)
    {
        // Create "Base Goals" container node under the target
        var baseGoalsNode = new TreeNodeData
        {
            Id = $"basegoals_{target.Id}",
            ParentId = targetNode.Id,
            Text = $"Base Goals",
            NodeType = TreeNodeType.BaseGoalsContainer,
            HasChildren = true,
            Expanded = _expandedNodeIds.Contains($"basegoals_{target.Id}"),
            TargetId = target.Id
        };
        treeData.Add(baseGoalsNode);

        // Add base goals under the Base Goals container
        var sortedBaseGoals = target.ImagingGoals.OrderBy(g => g.FilterPriority).ToList();
        foreach (var baseGoal in sortedBaseGoals)
        {
            var baseGoalNode = new TreeNodeData
            {
                Id = $"basegoal_{baseGoal.Id}",
                ParentId = baseGoalsNode.Id,
                Text = $"{baseGoal.FilterName}: {baseGoal.GoalExposureCount} shots ({baseGoal.GoalTimeHours:F1}h)",
                NodeType = TreeNodeType.BaseGoal,
                HasChildren = false,
                GoalId = baseGoal.Id.ToString(),
                ExposureTemplateId = baseGoal.ExposureTemplateId.ToString(),
                TargetId = target.Id,
                Filter = baseGoal.FilterName,
                FilterPriority = baseGoal.FilterPriority,
                ExposureTimeSeconds = baseGoal.ExposureTimeSeconds,
                CompletedExposures = 0, // No completed shots for base goals display
                TotalExposures = baseGoal.GoalExposureCount,
                CompletionPercentage = 0, // No completion for base goals display
                IsCompleted = false,
                IsCustomGoal = false,
                IsEnabled = baseGoal.IsEnabled,
                GoalTimeHours = baseGoal.GoalTimeHours,
                CompletedTimeHours = 0,
                RepeatCount = target.RepeatCount
            };
            treeData.Add(baseGoalNode);
        }

        // Add panels second (after Base Goals container)
        if (target.Panels != null)
        {
            // Panels are listed by PanelNumber, whatever order they come in, and come after the
            // Base Goals container in the list.
            var sortedPanels = target.Panels.OrderBy(p => p.PanelNumber).ToList();
            foreach (var panel in sortedPanels)
            {
                AddPanelStructure(target, targetNode, panel, treeData);
            }
        }
    }
    #endregion
}
