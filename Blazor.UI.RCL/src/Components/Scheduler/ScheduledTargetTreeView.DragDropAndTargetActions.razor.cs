/*
 * Backs the scheduler's target tree view with drag-and-drop checks, expand, collapse and check
 * tracking, per-target menu actions, and a panel completion calculation. Most handlers look up the
 * node by id in the flat _treeData list through FindNodeById, then update that node together with
 * the shared sets _expandedNodeIds and _selectedGoalIds. Target actions find the full DTO in the
 * Targets parameter and hand it to a parent callback, or call the target, captured-image and
 * notification services directly. Filter, sort and group values come from parent parameters or
 * from the component's own fields, depending on UseExternalControls.
 */
using Blazor.Model.Enums;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Schedule;
using Blazor.Model.SessionData;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Master;
using Shared.Model.Enums;

namespace Blazor.UI.RCL.Components.Scheduler
{
    public partial class ScheduledTargetTreeView : ApplicationComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Only enabled goals count in both sums, and a null or all-disabled goal list returns 0.
        /// Goal time is multiplied by the repeat count but completed time is not. For example,
        /// goals of 60 and 30 minutes with repeatCount 2 give a total of 180 minutes. The result is
        /// rounded to one decimal and is not clamped, so completed time beyond the goal gives a
        /// value above 100.
        /// </summary>
        private double GetPanelCompletionPercentageWithRepeat(ScheduledTargetPanelDto panel, int repeatCount)
        {
            var goals = panel.ImagingGoals?.Where(g => g.IsEnabled).ToList() ?? new List<PanelImagingGoalDto>();
            if (!goals.Any()) return 0;

            // A repeat count of 0 or below is treated as a single pass, so the goal total is never
            // scaled down to zero.
            var effectiveRepeatCount = Math.Max(1, repeatCount);
            var totalMinutes = goals.Sum(g => g.GoalTimeMinutes * effectiveRepeatCount);
            var completedMinutes = goals.Sum(g => g.CompletedTimeMinutes);

            // This guards the division when every enabled goal has a zero or negative goal time.
            if (totalMinutes <= 0) return 0;
            return Math.Round((completedMinutes / totalMinutes) * 100, 1);
        }
        /// <summary>
        /// Labels come from the localizer, and any enum value without a case shows its raw enum
        /// name.
        /// </summary>
        private string GetSortByOptionText(TargetSortByOption option) => option switch
        {
            TargetSortByOption.Priority => localizer["Priority"],
            TargetSortByOption.Name => localizer["Name"],
            TargetSortByOption.Status => localizer["Status"],
            TargetSortByOption.Completion => localizer["Completion"],
            TargetSortByOption.CreatedDate => localizer["CreatedDate"],
            _ => option.ToString()
        };
        private string GetGroupByOptionText(TargetGroupByOption option) => option switch
        {
            TargetGroupByOption.None => localizer["NoGrouping"],
            TargetGroupByOption.ObjectType => localizer["ObjectType"],
            TargetGroupByOption.Status => localizer["Status"],
            TargetGroupByOption.Observatory => localizer["Observatory"],
            TargetGroupByOption.Equipment => localizer["Equipment"],
            TargetGroupByOption.PriorityRange => localizer["PriorityRange"],
            TargetGroupByOption.SchedulerTemplate => "Scheduler Template",
            _ => option.ToString()
        };

        // Helper methods to get effective values (external or internal)
        private string GetEffectiveSearchText() => UseExternalControls ? SearchText : _searchText;
        /// <summary>
        /// When UseExternalControls is set, the parent's parameters win and the component's own
        /// fields are ignored; otherwise the reverse holds.
        /// </summary>
        private ScheduledTargetStatus? GetEffectiveSelectedStatus() => UseExternalControls ? SelectedStatus : _selectedStatus;
        private string GetEffectiveCompletionFilter() => UseExternalControls ? CompletionFilter : _selectedCompletionFilter;
        private TargetGroupByOption GetEffectiveGroupBy() => UseExternalControls ? GroupBy : _groupBy;
        private TargetSortByOption GetEffectiveSortBy() => UseExternalControls ? SortBy : _sortBy;

        #region Drag & Drop Handlers

        private void HandleDragStart(DragAndDropEventArgs args)
        {
            // A missing node id becomes an empty string, so the lookup returns null and only the
            // log text is affected.
            var draggedNode = FindNodeById(args.DraggedNodeData?.Id ?? "");
            Logger.LogInformation($"Drag started: {draggedNode?.NodeType} - {draggedNode?.Text}");
        }

        private void HandleDragStop(DragAndDropEventArgs args)
        {
            Logger.LogInformation("Drag operation ended");
        }

        /// <summary>
        /// Runs while the pointer moves over a node and cancels the drop unless both nodes are
        /// present in _treeData and their type pair is listed below.
        /// </summary>
        private void HandleNodeDragging(DragAndDropEventArgs args)
        {
            var draggedNode = FindNodeById(args.DraggedNodeData?.Id ?? "");
            var targetNode = FindNodeById(args.DroppedNodeData?.Id ?? "");

            if (draggedNode == null || targetNode == null)
            {
                args.Cancel = true;
                return;
            }

            // Validate allowed drops
            bool isValidDrop = (draggedNode.NodeType, targetNode.NodeType) switch
            {
                // Targets can be dropped onto group nodes
                (TreeNodeType.Target, TreeNodeType.Group) => true,
                
                // Goals can be moved between targets or reordered within target
                (TreeNodeType.ImagingGoal, TreeNodeType.Target) => true,
                (TreeNodeType.ImagingGoal, TreeNodeType.ImagingGoal) => true,
                
                _ => false
            };

            if (!isValidDrop)
            {
                args.Cancel = true;
                Logger.LogInformation($"Invalid drop: Cannot drop {draggedNode.NodeType} onto {targetNode.NodeType}");
                return;
            }

            Logger.LogInformation($"Valid drop: {draggedNode.NodeType} onto {targetNode.NodeType}");
        }

        /// <summary>
        /// Resolves both nodes again from _treeData and dispatches on the same type pairs that
        /// HandleNodeDragging allows; any other pair does nothing.
        /// </summary>
        private async Task HandleNodeDropped(DragAndDropEventArgs args)
        {
            var draggedNode = FindNodeById(args.DraggedNodeData?.Id ?? "");
            var targetNode = FindNodeById(args.DroppedNodeData?.Id ?? "");

            if (draggedNode == null || targetNode == null) return;

            Console.WriteLine($"Dropped {draggedNode.NodeType} onto {targetNode.NodeType}");

            // Handle goal drop onto target (move goal)
            if (draggedNode.NodeType == TreeNodeType.ImagingGoal && targetNode.NodeType == TreeNodeType.Target)
            {
                await MoveGoalToTarget(draggedNode, targetNode);
            }
            // Handle goal drop onto goal (reorder priority)
            else if (draggedNode.NodeType == TreeNodeType.ImagingGoal && targetNode.NodeType == TreeNodeType.ImagingGoal)
            {
                await SwapGoalPriorities(draggedNode, targetNode);
            }

            // Handle target drop (would need re-grouping logic)
            else if (draggedNode.NodeType == TreeNodeType.Target && targetNode.NodeType == TreeNodeType.Group)
            {
                Console.WriteLine("Target moved to different group - would require re-grouping logic");
            }
        }

        private async Task MoveGoalToTarget(TreeNodeData goalNode, TreeNodeData targetNode)
        {
            await JSRuntime.InvokeVoidAsync("console.log",
                $"Move goal {goalNode.Filter} from target {goalNode.TargetId} to target {targetNode.TargetId}");
        }

        private async Task SwapGoalPriorities(TreeNodeData goal1, TreeNodeData goal2)
        {
            await JSRuntime.InvokeVoidAsync("console.log",
                $"Swap priorities: {goal1.Filter} (#{goal1.FilterPriority}) <-> {goal2.Filter} (#{goal2.FilterPriority})");
        }

        /// <summary>
        /// Rebuilds the whole tree from current data through BuildTreeData.
        /// </summary>
        private async Task RefreshData()
        {
            await BuildTreeData();
        }


        #endregion

        /// <summary>
        /// Does nothing until the Syncfusion tree reference has been captured, which keeps the
        /// tracked state from changing when the tree was never expanded.
        /// </summary>
        private async Task ExpandAll()
        {
            if (_treeView != null)
            {
                await _treeView.ExpandAllAsync();

                // Track all nodes as expanded
                _expandedNodeIds = _treeData.Select(n => n.Id).ToHashSet();

                // Update node state
                foreach (var node in _treeData)
                {
                    node.Expanded = true;
                }
            }
        }

        private async Task CollapseAll()
        {
            if (_treeView != null)
            {
                // Both the tracking set and the per-node flags are reset after the control
                // collapses, in the same way ExpandAll sets them.
                await _treeView.CollapseAllAsync();

                // Clear all tracked expanded nodes
                _expandedNodeIds.Clear();

                // Update node state
                foreach (var node in _treeData)
                {
                    node.Expanded = false;
                }
            }
        }

        /// <summary>
        /// Ignores events whose id has no node in _treeData; adding an id that is already in the
        /// HashSet has no effect.
        /// </summary>
        private void HandleNodeExpanded(NodeExpandEventArgs args)
        {
            var nodeId = args.NodeData?.Id;
            if (nodeId != null)
            {
                var node = FindNodeById(nodeId);
                if (node != null)
                {
                    node.Expanded = true;
                    _expandedNodeIds.Add(nodeId);
                }
            }
        }

        /// <summary>
        /// Removing an id that is not in the set has no effect, so repeated collapse events are
        /// harmless.
        /// </summary>
        private void HandleNodeCollapsed(NodeExpandEventArgs args)
        {
            var nodeId = args.NodeData?.Id;
            if (nodeId != null)
            {
                var node = FindNodeById(nodeId);
                if (node != null)
                {
                    node.Expanded = false;
                    _expandedNodeIds.Remove(nodeId);
                }
            }
        }

        /// <summary>
        /// Only imaging goal nodes with a GoalId change the selection; checks on target or group
        /// nodes are ignored here.
        /// </summary>
        private void HandleNodeChecked(NodeCheckEventArgs args)
        {
            var nodeId = args.NodeData?.Id;
            if (nodeId != null)
            {
                var node = FindNodeById(nodeId);

                // Track checked goals for bulk copy/delete operations
                if (node?.NodeType == TreeNodeType.ImagingGoal && !string.IsNullOrEmpty(node.GoalId))
                {
                    // Any action other than "check" is treated as an uncheck. The Contains test
                    // keeps a goal id from being added twice.
                    if (args.Action == "check")
                    {
                        if (!_selectedGoalIds.Contains(node.GoalId))
                        {
                            _selectedGoalIds.Add(node.GoalId);
                        }
                    }
                    else
                    {
                        _selectedGoalIds.Remove(node.GoalId);
                    }

                    // Update state to enable/disable bulk action buttons
                    UpdateSelectedGoalsState();
                }
            }
        }

        /// <summary>
        /// Linear search over the flat node list that returns the first node with a matching id, or
        /// null.
        /// </summary>
        private TreeNodeData? FindNodeById(string nodeId) =>
            _treeData.FirstOrDefault(n => n.Id == nodeId);

        /// <summary>
        /// Limits the match to Target nodes, because goal nodes can carry the same TargetId.
        /// </summary>
        private TreeNodeData? FindTargetNodeById(Guid targetId) =>
            _treeData.FirstOrDefault(n => n.NodeType == TreeNodeType.Target && n.TargetId == targetId);

        private void UpdateSelectedGoalsState()
        {
            // Sets the flag that enables the bulk action buttons, then asks for a re-render so
            // they update at once.
            _hasSelectedGoals = _selectedGoalIds.Any();
            StateHasChanged(); // Refresh UI
        }

        // Event handlers for target operations (pass to parent)
        private async Task EditTarget(Guid targetId)
        {
            // Looks up the full target DTO in Targets, because the parent callback expects a DTO
            // and not an id; an unknown id only logs a warning.
            Logger.LogInformation($"EditTarget called for: {targetId}");

            // Find the full target DTO from Targets list
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target != null)
            {
                Logger.LogInformation($"Invoking OnTargetEdit for: {target.Name}");
                await OnTargetEdit.InvokeAsync(target);
            }
            else
            {
                Logger.LogWarning($"Target not found: {targetId}");
            }
        }

        /// <summary>
        /// Follows the same lookup-then-callback pattern as EditTarget, using OnViewInSkyAtlas.
        /// </summary>
        private async Task ViewInSkyAtlas(Guid targetId)
        {
            Logger.LogInformation($"ViewInSkyAtlas called for: {targetId}");

            // Find the full target DTO from Targets list
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target != null)
            {
                Logger.LogInformation($"Invoking OnViewInSkyAtlas for: {target.Name}");
                await OnViewInSkyAtlas.InvokeAsync(target);
            }
            else
            {
                Logger.LogWarning($"Target not found: {targetId}");
            }
        }

        /// <summary>
        /// Navigates within this component instead of raising a parent callback. It builds a DSO
        /// DTO from the target, stores it and a navigation context in SessionData, and then changes
        /// route.
        /// </summary>
        private void ViewDsoDetails(Guid targetId)
        {
            Logger.LogInformation($"ViewDsoDetails called for: {targetId}");

            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
            {
                Logger.LogWarning($"Target not found: {targetId}");
                return;
            }

            // For example, a target at 5.5 hours right ascension becomes 82.5 degrees, and the
            // route segment is written with six decimals as 82.500000.
            var dso = new DeepSkyObjectDto
            {
                Id = target.Id,
                Identifier = target.Name,
                // The target holds hours; a DSO holds degrees.
                RightAscension = target.RightAscension * 15.0,
                Declination = target.Declination,
                SimbadObjectType = new SimbadObjectTypeDto { BaseType = target.ObjectType ?? "Target" }
            };

            // The context records the scheduler as the source page and holds the target's name.
            SessionData.NavigationContext = new Blazor.Model.SessionData.NavigationContext
            {
                SourcePage = "Scheduler",
                SourceTitle = "Scheduler",
                SourceUrl = "/remote-control",
                TargetName = target.Name
            };

            // The DSO is stored in SessionData before NavigateTo is called.
            SessionData.CurrentTargetDso = dso;
            NavigationManager.NavigateTo($"/object/coordinates/{dso.RightAscension:F6}/{dso.Declination:F6}");
            Logger.LogInformation($"Navigated to DSO details for: {target.Name}");
        }

        /// <summary>
        /// A null panelNumber is passed through unchanged inside the tuple given to the callback.
        /// </summary>
        private async Task ViewCapturedImages(Guid targetId, int? panelNumber = null)
        {
            Logger.LogInformation($"ViewCapturedImages called for: {targetId}, panel: {panelNumber}");

            // Find the full target DTO from Targets list
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target != null)
            {
                Logger.LogInformation($"Invoking OnViewCapturedImages for: {target.Name}, panel: {panelNumber}");
                await OnViewCapturedImages.InvokeAsync((target, panelNumber));
            }
            else
            {
                Logger.LogWarning($"Target not found: {targetId}");
            }
        }

        /// <summary>
        /// The target id goes straight to the parent with no lookup in Targets, unlike the other
        /// actions.
        /// </summary>
        private async Task DeleteTarget(Guid targetId)
        {
            Logger.LogInformation($"DeleteTarget called for: {targetId}");
            await OnDelete.InvokeAsync(targetId);
        }

        /// <summary>
        /// Built lazily on each enumeration, so the paste item always shows the current
        /// _copiedGoals. Its Id values must match the case labels in HandleEditMenuSelected, or the
        /// choice will do nothing.
        /// </summary>
        private IEnumerable<Blazor.UI.RCL.Components.Common.AmDropdownItem> GetEditMenuItems()
        {
            yield return new Blazor.UI.RCL.Components.Common.AmDropdownItem { Id = "edit-base", Text = "Base Data" };
            yield return new Blazor.UI.RCL.Components.Common.AmDropdownItem { Id = "edit-goals", Text = "Exposures and Panels" };
            yield return new Blazor.UI.RCL.Components.Common.AmDropdownItem { IsSeparator = true };
            yield return new Blazor.UI.RCL.Components.Common.AmDropdownItem { Id = "add-goal", Text = "Add Imaging Goal", IconCss = "e-icons e-plus" };
            yield return new Blazor.UI.RCL.Components.Common.AmDropdownItem { IsSeparator = true };
            yield return new Blazor.UI.RCL.Components.Common.AmDropdownItem { Id = "copy-all-goals", Text = localizer["CopyAllGoals"], IconCss = "e-icons e-copy" };
            // With three copied goals the text reads the localized paste label followed by "(3)";
            // with none the item is disabled and shows no count.
            yield return new Blazor.UI.RCL.Components.Common.AmDropdownItem
            {
                Id = "paste-all-goals",
                Text = (_copiedGoals != null && _copiedGoals.Any()) ? $"{localizer["PasteAllGoals"]} ({_copiedGoals.Count})" : localizer["PasteAllGoals"],
                IconCss = "e-icons e-paste",
                Disabled = _copiedGoals == null || !_copiedGoals.Any()
            };
            yield return new Blazor.UI.RCL.Components.Common.AmDropdownItem { IsSeparator = true };
            yield return new Blazor.UI.RCL.Components.Common.AmDropdownItem
            {
                Id = "export-astrobin-summary",
                Text = "Export AstroBin CSV",
                IconCss = "e-icons e-export"
            };
        }

        /// <summary>
        /// Does nothing when the target is no longer in Targets or when itemId matches no case, and
        /// separators have no Id to match.
        /// </summary>
        private async Task HandleEditMenuSelected(string itemId, Guid targetId)
        {
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
            {
                return;
            }

            switch (itemId)
            {
                case "edit-base":
                    await OnTargetEdit.InvokeAsync(target);
                    break;
                case "edit-goals":
                    await OnEditImagingGoals.InvokeAsync(target);
                    break;
                case "add-goal":
                    await AddGoal(targetId);
                    break;
                case "copy-all-goals":
                    // Copying runs synchronously and is not awaited, unlike the other cases.
                    CopyAllGoals(targetId);
                    break;
                case "paste-all-goals":
                    await PasteAllGoals(targetId);
                    break;
                case "export-astrobin-summary":
                    await ExportAstroBinSummaryAsync(target);
                    break;
            }
        }

        /// <summary>
        /// Loads the target's captured images without thumbnails, builds the CSV and its file name,
        /// and encodes the UTF-8 bytes as Base64 for the JavaScript downloadFile function. A
        /// failure at any step is logged and shown as an error toast, so the exception never
        /// reaches the menu handler.
        /// </summary>
        private async Task ExportAstroBinSummaryAsync(ScheduledTargetDto target)
        {
            try
            {
                var capturedImages = await CapturedImageService.GetByTargetAsync(target.Id, includeThumbnails: false);
                var csv = Blazor.UI.RCL.Helpers.AstroBinExportHelper.BuildCsv(target, capturedImages);
                var fileName = Blazor.UI.RCL.Helpers.AstroBinExportHelper.BuildFileName(target);
                var base64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(csv));
                await JSRuntime.InvokeVoidAsync("downloadFile", fileName, base64, "text/csv;charset=utf-8");
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Success, "AstroBin CSV exported.", "Export");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to export AstroBin CSV for target {TargetId}", target.Id);
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Error, "Failed to export AstroBin CSV.", "Export");
            }
        }

        /// <summary>
        /// Returns early for an unknown target or an unchanged template, including a null template
        /// matched against null, so no request is sent and no toast appears.
        /// </summary>
        private async Task HandleTargetTemplateChanged(Guid targetId, Guid? newTemplateId)
        {
            var target = Targets.FirstOrDefault(t => t.Id == targetId);
            if (target == null)
            {
                return;
            }

            if (target.SchedulerTargetTemplateId == newTemplateId)
            {
                return;
            }

            await Task.Delay(50);

            try
            {
                // Only the id, the template id and UpdateSchedulerTargetTemplate are set in the
                // request; newTemplateId may be null.
                var updateDto = new UpdateScheduledTargetDto
                {
                    Id = target.Id,
                    SchedulerTargetTemplateId = newTemplateId,
                    UpdateSchedulerTargetTemplate = true
                };

                var updatedTarget = await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);

                // The local DTO takes the template id and template object from the server's reply,
                // while the tree node below takes newTemplateId.
                target.SchedulerTargetTemplateId = updatedTarget.SchedulerTargetTemplateId;
                target.SchedulerTargetTemplate = updatedTarget.SchedulerTargetTemplate;

                var targetNode = _treeData.FirstOrDefault(n => n.TargetId == targetId && n.NodeType == TreeNodeType.Target);
                if (targetNode != null)
                {
                    targetNode.SchedulerTargetTemplateId = newTemplateId;
                }

                NotificationService.ShowToast(Shared.Model.Common.EToastType.Success,
                    newTemplateId.HasValue ? localizer["TemplateAssigned"] : localizer["TemplateCleared"],
                    "Success");

                StateHasChanged();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error updating scheduler target template");
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Error,
                    $"Failed to update template: {ex.Message}", "Error");
            }
        }

        /// <summary>
        /// Flips ShowImage on the shared DTO before the request is sent, then rebuilds the tree so
        /// the change appears.
        /// </summary>
        private async Task HandleToggleImageVisibility(ScheduledTargetDto target)
        {
            try
            {
                target.ShowImage = !target.ShowImage;

                var updateDto = new UpdateScheduledTargetDto
                {
                    Id = target.Id,
                    ShowImage = target.ShowImage
                };

                await ScheduledTargetService.UpdateScheduledTargetAsync(updateDto);

                await BuildTreeData();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error toggling image visibility");
                NotificationService.ShowToast(Shared.Model.Common.EToastType.Error,
                    $"Failed to toggle image visibility: {ex.Message}", "Error");

                // Flips the value back so the DTO again shows its old state after a failed call.
                target.ShowImage = !target.ShowImage;
            }
        }

        /// <summary>
        /// Clears the goal selection and re-renders the buttons first, then rebuilds the tree from
        /// fresh data.
        /// </summary>
        private async Task HandleGoalsCopied()
        {
            _selectedGoalIds.Clear();
            UpdateSelectedGoalsState();
            await RefreshData();
        }



    }
}
