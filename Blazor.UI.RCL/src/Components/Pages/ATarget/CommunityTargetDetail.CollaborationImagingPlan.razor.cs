/*
 * Builds the collaboration imaging plan for a community target and pages it with the owner's
 * imaging goals. Enabled contributor goals and unclaimed enabled assignments become slices. Slices
 * are grouped into rows by filter, panel and exposure length, and each row carries a
 * per-contributor breakdown. For mosaic targets, goals are filtered so that panel-tagged goals
 * hide untagged ones within the same scheduled target. Both lists share the
 * `_imagingPlanCurrentPage` field at six items per page, and the total count comes from the
 * collaboration rows only while that plan is shown.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Shared.Model.DTO.ATarget;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargetDetail : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Recomputes every row from `_detail` on each call, so callers such as the page count and the
    /// paging method rebuild the whole plan each time.
    /// </summary>
    private List<CollaborationImagingPlanRowViewModel> GetCollaborationImagingPlanRows()
    {
        // With no detail or no collaboration project, the plan is an empty list rather than null.
        if (_detail?.CollaborationProject is not { } project)
        {
            return new List<CollaborationImagingPlanRowViewModel>();
        }

        // `ToDictionary` throws on a duplicate key, so assignment Ids and contributor UserIds must
        // each be unique within the project.
        var goalById = GetVisibleCollaborationGoalAssignments(project).ToDictionary(goal => goal.Id, goal => goal);
        var contributorByUserId = project.ContributionSummary.ToDictionary(contributor => contributor.UserId, contributor => contributor);
        var slices = new List<CollaborationImagingPlanSliceViewModel>();

        foreach (var contributor in project.ContributionSummary)
        {
            // Only enabled goals become slices. The visibility filter applied before it passes
            // disabled goals through for non-mosaic targets.
            foreach (var contributionGoal in GetVisibleContributionGoals(contributor).Where(goal => goal.IsEnabled))
            {
                // `matchingGoal` stays null when the assignment is disabled or hidden by the
                // mosaic filter, and the label helpers then receive null.
                goalById.TryGetValue(contributionGoal.GoalAssignmentId, out var matchingGoal);
                slices.Add(new CollaborationImagingPlanSliceViewModel
                {
                    GoalAssignmentId = contributionGoal.GoalAssignmentId,
                    FilterName = contributionGoal.FilterName,
                    CanonicalFilterName = string.IsNullOrWhiteSpace(contributionGoal.CanonicalFilterName) ? contributionGoal.FilterName : contributionGoal.CanonicalFilterName,
                    PanelNumber = contributionGoal.PanelNumber,
                    ExposureTimeSeconds = contributionGoal.ExposureTimeSeconds,
                    GoalExposureCount = contributionGoal.EffectiveGoalExposureCount,
                    PlannedExposureTotalSeconds = contributionGoal.AssignedGoalSeconds,
                    CompletedExposures = contributionGoal.AcceptedCaptureCount,
                    CurrentExposureTotalSeconds = contributionGoal.AcceptedExposureSeconds,
                    MinGradeBand = contributionGoal.MinGradeBand,
                    ContributorKey = contributor.UserId.ToString(),
                    ContributorLabel = GetCollaborationImagingPlanContributorLabel(contributor, matchingGoal),
                    ContributorSecondaryLabel = GetCollaborationImagingPlanContributorSecondaryLabel(contributor, matchingGoal)
                });
            }
        }

        // Adds assignments that no contributor slice already covers, with zero progress and an "E"
        // grade band. This pass runs after the contributor pass, so contributor data takes
        // precedence for the same assignment.
        foreach (var assignment in GetVisibleCollaborationGoalAssignments(project))
        {
            if (slices.Any(slice => slice.GoalAssignmentId == assignment.Id))
            {
                continue;
            }

            // `contributor` is null when the assigned user has no entry in the contribution
            // summary.
            contributorByUserId.TryGetValue(assignment.AssignedUserId, out var contributor);
            slices.Add(new CollaborationImagingPlanSliceViewModel
            {
                GoalAssignmentId = assignment.Id,
                FilterName = assignment.FilterName,
                CanonicalFilterName = string.IsNullOrWhiteSpace(assignment.CanonicalFilterName) ? assignment.FilterName : assignment.CanonicalFilterName,
                PanelNumber = assignment.PanelNumber,
                ExposureTimeSeconds = assignment.ExposureTimeSeconds,
                GoalExposureCount = assignment.GoalExposureCount,
                PlannedExposureTotalSeconds = assignment.GoalSeconds,
                CompletedExposures = 0,
                CurrentExposureTotalSeconds = 0,
                MinGradeBand = "E",
                ContributorKey = assignment.AssignedUserId.ToString(),
                ContributorLabel = GetCollaborationImagingPlanContributorLabel(contributor, assignment),
                ContributorSecondaryLabel = GetCollaborationImagingPlanContributorSecondaryLabel(contributor, assignment)
            });
        }

        // Each slice's canonical name already falls back to its filter name, so slices named
        // "H-alpha" and "Ha" that both have canonical "Ha" merge into one row. That row shows the
        // first slice's `FilterName`.
        return slices
            .GroupBy(slice => new
            {
                FilterKey = string.IsNullOrWhiteSpace(slice.CanonicalFilterName) ? slice.FilterName : slice.CanonicalFilterName,
                slice.PanelNumber,
                slice.ExposureTimeSeconds
            })
            .Select(group =>
            {
                // Within a row, one contributor's slices (for example two assignments at the same
                // filter, panel and exposure) are summed into a single entry keyed by the user id
                // string.
                var contributors = group
                    .GroupBy(slice => slice.ContributorKey)
                    .Select(contributorGroup =>
                    {
                        // Labels come from the contributor's first slice, so in-row order decides
                        // which label is shown when slices disagree.
                        var firstSlice = contributorGroup.First();
                        // A zero planned total yields 0 percent instead of dividing by zero.
                        // Otherwise the share is rounded to one decimal place.
                        var contributorPlannedTotal = contributorGroup.Sum(item => item.PlannedExposureTotalSeconds);
                        return new CollaborationImagingPlanContributorViewModel
                        {
                            ContributorKey = contributorGroup.Key,
                            Label = firstSlice.ContributorLabel,
                            SecondaryLabel = firstSlice.ContributorSecondaryLabel,
                            GoalExposureCount = contributorGroup.Sum(item => item.GoalExposureCount),
                            PlannedExposureTotalSeconds = contributorPlannedTotal,
                            CompletedExposures = contributorGroup.Sum(item => item.CompletedExposures),
                            CurrentExposureTotalSeconds = contributorGroup.Sum(item => item.CurrentExposureTotalSeconds),
                            CompletionPercent = contributorPlannedTotal > 0
                                ? Math.Round((contributorGroup.Sum(item => item.CurrentExposureTotalSeconds) / contributorPlannedTotal) * 100d, 1)
                                : 0
                        };
                    })
                    .OrderByDescending(item => item.CurrentExposureTotalSeconds)
                    .ThenBy(item => item.Label, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();

                // Display fields come from the first slice, which is a contributor slice whenever
                // one exists, because those slices were added before assignment slices.
                var first = group.First();
                var plannedTotal = group.Sum(item => item.PlannedExposureTotalSeconds);
                // `SelectStrictestMinGradeBand` reduces the bands of all slices in the row,
                // including the "E" placeholders from unclaimed assignments.
                return new CollaborationImagingPlanRowViewModel
                {
                    FilterName = first.FilterName,
                    PanelNumber = first.PanelNumber,
                    ExposureTimeSeconds = first.ExposureTimeSeconds,
                    GoalExposureCount = group.Sum(item => item.GoalExposureCount),
                    PlannedExposureTotalSeconds = plannedTotal,
                    CompletedExposures = group.Sum(item => item.CompletedExposures),
                    CurrentExposureTotalSeconds = group.Sum(item => item.CurrentExposureTotalSeconds),
                    MinGradeBand = SelectStrictestMinGradeBand(group.Select(item => item.MinGradeBand)),
                    CompletionPercent = plannedTotal > 0
                        ? Math.Round((group.Sum(item => item.CurrentExposureTotalSeconds) / plannedTotal) * 100d, 1)
                        : 0,
                    Contributors = contributors
                };
            })
            .OrderBy(row => row.PanelNumber.GetValueOrDefault())
            .ThenBy(row => row.FilterName, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(row => row.ExposureTimeSeconds)
            .ToList();
    }

    /// <summary>
    /// Fixed page size of six. Lists of six or fewer are returned whole, whatever page is stored.
    /// For example, 14 rows on page 3 skip 12 and take 2.
    /// </summary>
    private List<CollaborationImagingPlanRowViewModel> GetPagedCollaborationImagingPlanRows(IReadOnlyList<CollaborationImagingPlanRowViewModel> rows)
    {
        if (rows.Count <= 6)
        {
            return rows.ToList();
        }

        // The stored page is clamped against this list's own count, so a page left over from a
        // longer list cannot produce an empty slice.
        var currentPage = GetNormalizedImagingPlanCurrentPage(rows.Count);
        return rows.Skip((currentPage - 1) * 6).Take(6).ToList();
    }

    private List<CommunityTargetImagingGoalDto> GetPagedImagingGoals()
    {
        // A null detail is treated as having no goals.
        var goals = _detail?.ImagingGoals ?? new List<CommunityTargetImagingGoalDto>();
        if (goals.Count <= 6)
        {
            return goals.ToList();
        }

        var currentPage = GetNormalizedImagingPlanCurrentPage(goals.Count);
        return goals.Skip((currentPage - 1) * 6).Take(6).ToList();
    }

    /// <summary>
    /// The count source switches with `ShouldShowCollaborationImagingPlan`, matching whichever list
    /// the view pages.
    /// </summary>
    private int GetImagingPlanTotalCount()
    {
        if (ShouldShowCollaborationImagingPlan())
        {
            return GetCollaborationImagingPlanRows().Count;
        }

        return _detail?.ImagingGoals.Count ?? 0;
    }

    private int GetImagingPlanTotalPages()
    {
        // For example, 13 items give ceil(13/6) = 3 pages, and 0 items still report 1 page.
        return Math.Max(1, (int)Math.Ceiling(GetImagingPlanTotalCount() / 6d));
    }

    private int GetNormalizedImagingPlanCurrentPage()
    {
        return GetNormalizedImagingPlanCurrentPage(GetImagingPlanTotalCount());
    }

    /// <summary>
    /// Clamps without writing back, so the stored page keeps its value if the list grows again
    /// later.
    /// </summary>
    private int GetNormalizedImagingPlanCurrentPage(int totalCount)
    {
        var pageCount = Math.Max(1, (int)Math.Ceiling(totalCount / 6d));
        return Math.Clamp(_imagingPlanCurrentPage, 1, pageCount);
    }

    private Task HandleImagingPlanPageChangedAsync((int CurrentPage, int PageSize) args)
    {
        // The page size in the event is ignored because pages are fixed at six. An out-of-range
        // page is pulled into 1..total pages.
        _imagingPlanCurrentPage = Math.Clamp(args.CurrentPage, 1, GetImagingPlanTotalPages());
        // `InvokeAsync` runs `StateHasChanged` on the component's dispatcher so the new page
        // renders.
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// For non-mosaic targets all goals are returned, including disabled ones, and callers filter
    /// on `IsEnabled` themselves.
    /// </summary>
    private List<CommunityTargetCollaborationContributorGoalDto> GetVisibleContributionGoals(CommunityTargetCollaborationContributionDto contributor)
    {
        var goals = contributor.Goals ?? new List<CommunityTargetCollaborationContributorGoalDto>();
        if (_detail?.Target.IsMosaic != true)
        {
            return goals;
        }

        // Goals are grouped by their scheduled target, then the contributor's, then `Guid.Empty`.
        // In a group holding panels 1 and 2 plus an untagged goal, the untagged goal is dropped. A
        // group with no panel numbers is kept whole.
        return goals
            .GroupBy(goal => goal.ScheduledTargetId ?? contributor.ScheduledTargetId ?? Guid.Empty)
            .SelectMany(group => group.Any(goal => goal.PanelNumber.HasValue)
                ? group.Where(goal => goal.PanelNumber.HasValue)
                : group)
            .ToList();
    }

    /// <summary>
    /// Returns a lazy query that is re-evaluated on each enumeration; the rows method enumerates it
    /// twice.
    /// </summary>
    private IEnumerable<CommunityTargetCollaborationGoalAssignmentDto> GetVisibleCollaborationGoalAssignments(CommunityTargetCollaborationProjectDto project)
    {
        var goals = project.GoalAssignments.Where(goal => goal.IsEnabled);
        if (_detail?.Target.IsMosaic != true)
        {
            return goals;
        }

        // Uses the same panel rule as contributor goals but groups only by the assignment's own
        // scheduled target.
        return goals
            .GroupBy(goal => goal.ScheduledTargetId ?? Guid.Empty)
            .SelectMany(group => group.Any(goal => goal.PanelNumber.HasValue)
                ? group.Where(goal => goal.PanelNumber.HasValue)
                : group);
    }

    private bool ShouldShowCollaborationImagingPlan()
    {
        // Requires the collaboration section to have loaded; a project present before that still
        // hides the plan.
        return _hasLoadedCollaborationSection && _detail?.CollaborationProject is not null;
    }

    private bool ShouldShowCollaborationImagingPlanLoading()
    {
        // The loading state shows only before the section loads and only when the target signals
        // some collaboration.
        return !_hasLoadedCollaborationSection && ShouldWarmCollaborationProject();
    }

    private bool ShouldWarmPlanningImagingAfterRender()
    {
        // In modal mode only the planning workspace triggers warming; otherwise the details
        // workspace does too.
        return IsPlanningWorkspaceActive || (!IsModalMode && IsDetailsWorkspaceActive);
    }

    private bool ShouldWarmCollaborationWorkspaceAfterRender()
    {
        return IsCollaborationWorkspaceActive && ShouldWarmCollaborationProject();
    }

    private bool ShouldWarmCollaborationProject()
    {
        var target = _detail?.Target;
        // Any one signal is enough: an open project, membership for the current user, or a
        // collaboration mode other than None.
        return target is not null && (target.HasOpenCollaborationProject || target.IsCollaborationMemberForCurrentUser || target.CollaborationMode != CommunityTargetCollaborationMode.None);
    }

    /// <summary>
    /// Matches on enabled state, panel number, exposure length and a case-insensitive filter name.
    /// The first match wins and null means none. Because the row's name is its first slice's
    /// `FilterName`, a goal stored under the canonical spelling may not match.
    /// </summary>
    private CommunityTargetImagingGoalDto? FindMatchingOwnerImagingGoal(CollaborationImagingPlanRowViewModel goal)
    {
        return _detail?.ImagingGoals?.FirstOrDefault(ownerGoal => ownerGoal.IsEnabled
            && ownerGoal.PanelNumber == goal.PanelNumber
            && ownerGoal.ExposureTimeSeconds == goal.ExposureTimeSeconds
            && string.Equals(ownerGoal.FilterName, goal.FilterName, StringComparison.CurrentCultureIgnoreCase));
    }
}
