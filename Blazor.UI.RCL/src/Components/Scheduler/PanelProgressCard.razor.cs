using System;
using System.Linq;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.Scheduler;
using LocalizationResources = Blazor.UI.RCL.LocalizationResources;


namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Progress card showing the status of a single mosaic panel with imaging goals.
/// </summary>
public partial class PanelProgressCard : ApplicationComponentBase
{
    [Inject] private IStringLocalizer<LocalizationResources.AppRes> localizer { get; set; } = null!;

    [Parameter] public ScheduledTargetPanelDto? Panel { get; set; }
    [Parameter] public bool ShowCoordinates { get; set; } = true;
    [Parameter] public bool ShowStats { get; set; } = true;
    [Parameter] public string CssClass { get; set; } = "";

    /// <summary>
    /// Calculates the overall completion percentage based on completed time vs goal time.
    /// </summary>
    private double GetOverallProgress()
    {
        // With no goals the card shows 0%, a grey bar and the not-started status.
        if (Panel?.ImagingGoals == null || !Panel.ImagingGoals.Any())
            return 0;

        double totalGoal = Panel.ImagingGoals.Sum(g => g.GoalTimeMinutes);
        double totalCompleted = Panel.ImagingGoals.Sum(g => g.CompletedTimeMinutes);

        // Weighting is by minutes, not an average of per-filter percentages, so extra time on one
        // filter offsets another. Goals 60 and 120 with 60 and 30 done give 90/180 = 50%. The cap
        // keeps the bar width at or below 100%.
        return totalGoal > 0 ? Math.Min(100, (totalCompleted / totalGoal) * 100) : 0;
    }

    /// <summary>
    /// Calculates progress for a single filter goal.
    /// </summary>
    private double GetFilterProgress(PanelImagingGoalDto goal)
    {
        // A zero or negative goal returns 0 rather than dividing by it, which would give an
        // infinite or NaN bar width.
        if (goal.GoalTimeMinutes <= 0)
            return 0;

        return Math.Min(100, (goal.CompletedTimeMinutes / goal.GoalTimeMinutes) * 100);
    }

    /// <summary>
    /// Gets the total goal time across all filters.
    /// </summary>
    private double GetTotalGoalTime()
    {
        return Panel?.ImagingGoals?.Sum(g => g.GoalTimeMinutes) ?? 0;
    }

    /// <summary>
    /// Gets the total completed time across all filters.
    /// </summary>
    private double GetTotalCompletedTime()
    {
        return Panel?.ImagingGoals?.Sum(g => g.CompletedTimeMinutes) ?? 0;
    }

    /// <summary>
    /// Gets the total remaining time across all filters.
    /// </summary>
    private double GetTotalRemainingTime()
    {
        // This sums each goal's own RemainingTimeMinutes, so it need not equal total goal minus
        // total completed.
        return Panel?.ImagingGoals?.Sum(g => g.RemainingTimeMinutes) ?? 0;
    }

    /// <summary>
    /// Gets the CSS color class for completion percentage.
    /// </summary>
    private string GetCompletionColorClass()
    {
        double progress = GetOverallProgress();
        // Arms run from highest to lowest because the first match wins. The same 100/75/50/25
        // steps are used for the bar colour and the status text and must stay in step.
        return progress switch
        {
            >= 100 => "text-green-600 dark:text-green-400",
            >= 75 => "text-blue-600 dark:text-blue-400",
            >= 50 => "text-yellow-600 dark:text-yellow-400",
            >= 25 => "text-orange-600 dark:text-orange-400",
            _ => "text-gray-600 dark:text-gray-400"
        };
    }

    /// <summary>
    /// Gets the CSS color class for progress bar.
    /// </summary>
    private string GetProgressBarClass()
    {
        double progress = GetOverallProgress();
        return progress switch
        {
            >= 100 => "bg-green-500",
            >= 75 => "bg-blue-500",
            >= 50 => "bg-yellow-500",
            >= 25 => "bg-orange-500",
            _ => "bg-gray-400"
        };
    }

    /// <summary>
    /// Gets the status text based on completion.
    /// </summary>
    private string GetStatusText()
    {
        double progress = GetOverallProgress();
        return progress switch
        {
            >= 100 => localizer["Complete"],
            >= 75 => localizer["NearlyComplete"],
            >= 50 => localizer["InProgress"],
            >= 25 => localizer["Started"],
            _ => localizer["NotStarted"]
        };
    }

    /// <summary>
    /// Gets color for filter badge based on filter type.
    /// </summary>
    private string GetFilterColor(ECameraFilter filter)
    {
        // Filters not listed get the neutral fallback colour.
        return filter switch
        {
            ECameraFilter.NoFilter => "#808080",
            ECameraFilter.Red => "#ff0000",
            ECameraFilter.Green => "#00ff00",
            ECameraFilter.Blue => "#0000ff",
            ECameraFilter.Ha => "#ff6b6b",
            ECameraFilter.OIII => "#6bffff",
            ECameraFilter.SII => "#ffff6b",
            _ => "#666666"
        };
    }
}
