/*
 * Turns scheduled targets into flat tree rows and prepares the target list for the tree view. A
 * panel becomes one panel row, then its custom goal rows, then its base goal rows, then a
 * captured-images row, all appended to a shared list. Each child row points to its parent through
 * ParentId, which holds the parent's Id string. Panel rows reopen if their Id is in
 * _expandedNodeIds. Filtering, sorting and grouping each read their current setting through a
 * GetEffective helper.
 */
using Blazor.Model.Enums;
using Blazor.Services.Interfaces;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Syncfusion.Blazor.Popups;
using System.Text.Json;

namespace Blazor.UI.RCL.Components.Scheduler
{
	public partial class ScheduledTargetTreeView : ApplicationComponentBase, IAsyncDisposable
	{

		#region Target grouping


		#endregion Target grouping

		#region Data


		/// <summary>
		/// Writes rows in a fixed order: panel, custom goals, base goals, then captured images. Ids
		/// such as "panel_{id}" must stay stable, because the expanded state is found by that same
		/// string.
		/// </summary>
		private void AddPanelStructure(ScheduledTargetDto target, TreeNodeData targetNode,
			ScheduledTargetPanelDto panel, List<TreeNodeData> treeData)
		{
			// Add panel node
			var panelNode = new TreeNodeData
			{
				Id = $"panel_{panel.Id}",
				ParentId = targetNode.Id,
				Text = $"Panel {panel.PanelNumber}",
				NodeType = TreeNodeType.Panel,
				HasChildren = true,
				Expanded = _expandedNodeIds.Contains($"panel_{panel.Id}"),

				// Flat properties
				TargetId = target.Id,
				PanelId = panel.Id,
				PanelNumber = panel.PanelNumber,
				PanelCompletionPercentage = GetPanelCompletionPercentageWithRepeat(panel, target.RepeatCount ),
				PanelIsEnabled = panel.IsEnabled,
				PanelShootingOrder = panel.ShootingOrder,
				PanelOrderingMethod = target.MosaicPanelOrderingMethod
			};
			// The panel row goes in before its children, so every goal row's ParentId refers to a
			// row already in the list.
			treeData.Add(panelNode);

			// Panel goals from Panel.ImagingGoals (Custom goals first, then base goals)
			var customGoals = panel.ImagingGoals?
				.Where(g => g.IsCustomGoal)
				.OrderBy(g => g.FilterPriority);
			// If ImagingGoals is null, no goal rows are made, but the captured-images row is still
			// added.
			foreach (var goal in customGoals ?? Enumerable.Empty<PanelImagingGoalDto>())
			{
				// The hours text divides minutes by 60.0 and shows one decimal: 90 minutes gives
				// "1.5h". The "panelgoal_" prefix keeps these Ids apart from panel and base-goal
				// Ids.
				var goalNode = new TreeNodeData
				{
					Id = $"panelgoal_{goal.Id}",
					ParentId = panelNode.Id,
					Text = $"{goal.FilterName}: {goal.GoalExposureCount} shots ({goal.GoalTimeMinutes / 60.0:F1}h) (Custom)",
					NodeType = TreeNodeType.PanelGoal,
					HasChildren = false,

					// Flat properties
					GoalId = goal.Id.ToString(),
					ExposureTemplateId = goal.ExposureTemplateId.ToString(),
					TargetId = target.Id,
					PanelId = panel.Id,
					PanelNumber = panel.PanelNumber,
					Filter = goal.FilterName,
					FilterPriority = goal.FilterPriority,
					ExposureTimeSeconds = goal.ExposureTimeSeconds,
					CompletedExposures = goal.CompletedExposures,
					TotalExposures = goal.GoalExposureCount,
					CompletionPercentage = goal.CompletionPercentage,
					IsCompleted = goal.IsCompleted,
					IsCustomGoal = true,
					IsEnabled = goal.IsEnabled,
					GoalTimeHours = goal.GoalTimeHours,
					CompletedTimeHours = goal.CompletedTimeHours,
					RepeatCount = target.RepeatCount
				};
				treeData.Add(goalNode);
			}

			// Base goals are sorted by ascending FilterPriority, the same way as custom goals, and
			// are listed after them.
			var baseGoals = panel.ImagingGoals?
				.Where(g => !g.IsCustomGoal)
				.OrderBy(g => g.FilterPriority);
			foreach (var goal in baseGoals ?? Enumerable.Empty<PanelImagingGoalDto>())
			{
				// Matches the custom goal row except for the "panelbase_" prefix, the BaseGoal
				// type, IsCustomGoal set to false and no "(Custom)" suffix, so a field added to
				// one usually belongs in both.
				var goalNode = new TreeNodeData
				{
					Id = $"panelbase_{goal.Id}",
					ParentId = panelNode.Id,
					Text = $"{goal.FilterName}: {goal.GoalExposureCount} shots ({goal.GoalTimeMinutes / 60.0:F1}h)",
					NodeType = TreeNodeType.BaseGoal,
					HasChildren = false,

					// Flat properties
					GoalId = goal.Id.ToString(),
					ExposureTemplateId = goal.ExposureTemplateId.ToString(),
					TargetId = target.Id,
					PanelId = panel.Id,
					PanelNumber = panel.PanelNumber,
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

			// Add Captured Images node under Panel (always shown under panel)
			AddCapturedImagesNode(target, panelNode.Id, panel.PanelNumber, treeData);
		}

		/// <summary>
		/// A panel number gives a per-panel image count; a null panel number gives a count for the
		/// whole target.
		/// </summary>
		private void AddCapturedImagesNode(ScheduledTargetDto target, string parentId,
			int? panelNumber, List<TreeNodeData> treeData)
		{
			// Always use backend aggregated counts
			var panelImageCount = 0;
			if (panelNumber.HasValue)
			{
				// Uses the first panel with the same number; if none matches, or Panels is null,
				// the count is 0.
				var panelSummary = target.Panels?.FirstOrDefault(p => p.PanelNumber == panelNumber.Value);
				panelImageCount = panelSummary?.CapturedImageCount ?? 0;
			}
			else
			{
				var target_summary = target.CapturedImagesSummary;
				// Tries the summary total first, then the sum of CompletedExposures over the
				// target's goals, then 0. Example: no summary and goals with 10 and 5 completed
				// give 15.
				panelImageCount = target_summary?.TotalImages ?? target.ImagingGoals?.Sum(g => g.CompletedExposures) ?? 0;
			}
			// The rejected count covers the whole target, even on a per-panel row, and is 0 when
			// there is no summary.
			var rejectedCount = target.CapturedImagesSummary?.RejectedImages ?? 0;
			// Lets the view tell a missing summary apart from a summary that reports zero
			// rejections.
			var hasRejectedCount = target.CapturedImagesSummary != null;

			// Adding the panel number keeps sibling rows unique: target T, panel 2 gives
			// "images_T_panel2".
			var imagesNode = new TreeNodeData
			{
				Id = panelNumber.HasValue ? $"images_{target.Id}_panel{panelNumber}" : $"images_{target.Id}",
				ParentId = parentId,
				Text = panelNumber.HasValue ? $"Captured Images (Panel {panelNumber})" : "Captured Images",
				NodeType = TreeNodeType.CapturedImages,
				HasChildren = false,

				// Flat properties
				TargetId = target.Id,
				PanelNumber = panelNumber ?? 0,
				CapturedImageCount = panelImageCount,
				RejectedImageCount = rejectedCount,
				HasRejectedCount = hasRejectedCount
			};
			treeData.Add(imagesNode);
		}

		#endregion Data

		/// <summary>
		/// The text, status and completion filters stack, so a target must pass all that are set.
		/// Nothing runs until ToList.
		/// </summary>
		private List<ScheduledTargetDto> FilterTargets()
		{
			var filtered = Targets.AsEnumerable();
			var effectiveSearchText = GetEffectiveSearchText();
			if (!string.IsNullOrEmpty(effectiveSearchText))
			{
				// Matches the name or the object type, ignoring case; a null ObjectType does not
				// match.
				filtered = filtered.Where(t => t.Name.Contains(effectiveSearchText, StringComparison.OrdinalIgnoreCase) ||
											  (t.ObjectType?.Contains(effectiveSearchText, StringComparison.OrdinalIgnoreCase) ?? false));
			}

			// Status filter
			var effectiveSelectedStatus = GetEffectiveSelectedStatus();
			if (effectiveSelectedStatus.HasValue)
			{
				filtered = filtered.Where(t => t.Status == effectiveSelectedStatus.Value);
			}

			// Completion filter
			var effectiveCompletionFilter = GetEffectiveCompletionFilter();
			// The ranges are half-open: 25.0 falls in "25-50%" and 99.5 in "75-99%". A null or
			// unknown value applies no completion filter.
			if (effectiveCompletionFilter == "0-25%")
			{
				filtered = filtered.Where(t => t.CompletionPercentage < 25.0);
			}
			else if (effectiveCompletionFilter == "25-50%")
			{
				filtered = filtered.Where(t => t.CompletionPercentage >= 25.0 && t.CompletionPercentage < 50.0);
			}
			else if (effectiveCompletionFilter == "50-75%")
			{
				filtered = filtered.Where(t => t.CompletionPercentage >= 50.0 && t.CompletionPercentage < 75.0);
			}
			else if (effectiveCompletionFilter == "75-99%")
			{
				filtered = filtered.Where(t => t.CompletionPercentage >= 75.0 && t.CompletionPercentage < 100.0);
			}
			else if (effectiveCompletionFilter == "100%")
			{
				filtered = filtered.Where(t => t.CompletionPercentage >= 100.0);
			}

			return filtered.ToList();
		}

		/// <summary>
		/// ByCreated puts the newest first and has no tie-breaker. The default orders by ascending
		/// Priority, then by Name.
		/// </summary>
		private List<ScheduledTargetDto> SortTargets(List<ScheduledTargetDto> targets)
		{
			return GetEffectiveSortBy() switch
			{
				TargetSortByOption.ByName => targets.OrderBy(t => t.Name).ToList(),
				TargetSortByOption.ByStatus => targets.OrderBy(t => t.Status).ThenBy(t => t.Name).ToList(),
				TargetSortByOption.ByCompletion => targets.OrderByDescending(t => t.CompletionPercentage).ThenBy(t => t.Name).ToList(),
				TargetSortByOption.ByCreated => targets.OrderByDescending(t => t.CreatedAt).ToList(),
				_ => targets.OrderBy(t => t.Priority).ThenBy(t => t.Name).ToList()
			};
		}

		private Dictionary<string, List<ScheduledTargetDto>> GroupTargets(List<ScheduledTargetDto> targets)
		{
			// Returns labelled groups. Observatory and equipment labels use only the first 8
			// characters of the id string, so ids sharing that prefix fall into one group. The
			// default is a single "All Targets" group that holds the same list instance.
			return GetEffectiveGroupBy() switch
			{
				TargetGroupByOption.ByObjectType => targets.GroupBy(t => t.ObjectType ?? "Unknown")
													  .ToDictionary(g => g.Key, g => g.ToList()),
				TargetGroupByOption.ByStatus => targets.GroupBy(t => t.Status.ToString())
													  .ToDictionary(g => g.Key, g => g.ToList()),
				TargetGroupByOption.ByObservatory => targets.GroupBy(t => $"Observatory {t.ObservatoryId.ToString().Substring(0, 8)}")
														   .ToDictionary(g => g.Key, g => g.ToList()),
				TargetGroupByOption.ByEquipment => targets.GroupBy(t => $"Equipment {t.EquipmentId.ToString().Substring(0, 8)}")
														 .ToDictionary(g => g.Key, g => g.ToList()),
				TargetGroupByOption.ByPriority => targets.GroupBy(t => GetPriorityRange(t.Priority))
														.ToDictionary(g => g.Key, g => g.ToList()),
				TargetGroupByOption.BySchedulerTemplate => targets.GroupBy(t => GetSchedulerTemplateName(t))
														.ToDictionary(g => g.Key, g => g.ToList()),
				_ => new Dictionary<string, List<ScheduledTargetDto>> { { "All Targets", targets } }
			};
		}

		/// <summary>
		/// No template id gives "No Template". An id whose template object is not loaded gives
		/// "Template " plus the first 8 characters of the id.
		/// </summary>
		private string GetSchedulerTemplateName(ScheduledTargetDto target)
		{
			if (!target.SchedulerTargetTemplateId.HasValue)
			{
				return "No Template";
			}

			return target.SchedulerTargetTemplate?.Name ?? $"Template {target.SchedulerTargetTemplateId.Value.ToString().Substring(0, 8)}";
		}

		/// <summary>
		/// The first matching arm wins: 20 gives High. Any value of 10 or less, including zero or
		/// negatives, is Critical, and anything above 90 is Very Low.
		/// </summary>
		private string GetPriorityRange(int priority)
		{
			return priority switch
			{
				<= 10 => "Critical (1-10)",
				<= 25 => "High (11-25)",
				<= 75 => "Medium (26-75)",
				<= 90 => "Low (76-90)",
				_ => "Very Low (91-99)"
			};
		}

		/// <summary>
		/// Hands off to the shared helper, so badge styling matches elsewhere.
		/// </summary>
		private string GetStatusBadgeClass(ScheduledTargetStatus status)
		{
			return Blazor.UI.RCL.Helpers.StatusBadgeHelper.GetStatusBadgeClass(status);
		}

		/// <summary>
		/// The goal total is multiplied by the repeat count: a total of 20 with 3 repeats gives 60,
		/// and 45 completed gives 75.0. The result is rounded to one decimal. A product of zero
		/// returns 0 instead of dividing by zero.
		/// </summary>
		private double GetGoalCompletionPercentageWithRepeat(TreeNodeData node)
		{
			var adjustedTotalExposures = node.TotalExposures * node.RepeatCount;
			return adjustedTotalExposures > 0 ? Math.Round((node.CompletedExposures / (double)adjustedTotalExposures) * 100, 1) : 0;
		}
	}
}
