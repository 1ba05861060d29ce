#nullable disable
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Blazor.Model;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Astronomy.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Shared.Model.Enums;
using Shared.Services.Astronomy.Interfaces;
using Syncfusion.Blazor.Calendars;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class ScheduledTargetCard : ApplicationComponentBase
{
    #region Public Parameters

    /// <summary>
    /// When true, chart elements (altitude, wind measures, seeing values) are rendered.
    /// Set to false in Dashboard to reduce clutter; TargetDetailsDialog uses defaults (true).
    /// </summary>
    [Parameter] public bool ShowCharts { get; set; } = true;

    /// <summary>
    /// Height of the altitude and moon altitude charts (e.g. "120px", "200px").
    /// </summary>
    [Parameter] public string ChartHeight { get; set; } = "200px";

    /// <summary>
    /// When true, displays moon altitude chart and illumination-based observability.
    /// Set to false in Dashboard to reduce clutter; TargetDetailsDialog uses defaults (true).
    /// </summary>
    [Parameter] public bool ShowMoonData { get; set; } = true;

    /// <summary>
    /// When true, displays imaging possibilities (exposures with current weather).
    /// Set to false in Dashboard to reduce clutter; TargetDetailsDialog uses defaults (true).
    /// </summary>
    [Parameter] public bool ShowImagingPossibilities { get; set; } = true;

    /// <summary>
    /// Tooltip text for the "Open in Sky Atlas" button.
    /// </summary>
    [Parameter] public string SkyAtlasButtonTitle { get; set; } = "Open in Sky Atlas";

    #endregion

    #region Injected Dependencies

    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;
    [Inject] private ILogger<ScheduledTargetCard> Logger { get; set; } = null!;
    [Inject] private IPlatformDetectionService PlatformDetectionService { get; set; } = null!;
    [Inject] private INotificationEventService NotificationService { get; set; } = null!;
    [Inject] private IAstronomyApiService AstronomyApiService { get; set; } = null!;
    [Inject] private IAstronomyService AstronomyService { get; set; } = null!;
    [Inject] private ICapturedImageApiService CapturedImageService { get; set; } = null!;
    [Inject] private IScheduledTargetApiService ScheduledTargetService { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private SessionData SessionData { get; set; } = null!;

    #endregion

    #region Component State

    private bool _isMobilePlatform = true;
    private List<ECameraFilter> availableFilters =
        Enum.GetValues<ECameraFilter>().ToList();
    #endregion

    #region Methods

    /// <summary>
    /// Gets the completion percentage for a panel including repeat count.
    /// Formula: completed / (goal × repeat_count) × 100, rounded to one decimal.
    /// </summary>
    private double GetPanelCompletionPercentageWithRepeat(ScheduledTargetPanelDto panel)
    {
        // A null goal list counts as empty. Disabled goals are left out of both the goal and
        // completed sums, so they never affect the percentage.
        var activeGoals = panel.ImagingGoals?.Where(g => g.IsEnabled).ToList() ?? [];
        // A panel with no enabled goals shows 0 rather than dividing by nothing.
        if (!activeGoals.Any())
        {
            return 0;
        }

        // A repeat count of zero or below is treated as one, so an unset count still yields the
        // plain goal instead of a zero target.
        var repeatCount = Math.Max(1, Target.RepeatCount);
        // Each enabled goal's minutes are multiplied by the repeat count. For example, goals of 60
        // and 30 minutes with 2 repeats give a total of 180.
        var totalGoal = activeGoals.Sum(g => g.GoalTimeMinutes * repeatCount);
        // This guard stops a division by zero when every enabled goal has zero or negative
        // minutes.
        if (totalGoal <= 0)
        {
            return 0;
        }

        // Completed minutes are not scaled by the repeat count. They are measured against the
        // multiplied goal, so the percentage covers all repeats together.
        var totalCompleted = activeGoals.Sum(g => g.CompletedTimeMinutes);
        // With 90 of 180 minutes done the result is 50.0. The value is not capped, so it can go
        // above 100 when more time is completed than planned.
        return Math.Round((totalCompleted / totalGoal) * 100, 1);
    }

    /// <summary>
    /// Formats a MosaicPanelOrderingMethod enum value to a user-friendly string.
    /// </summary>
    /// <param name="method">The ordering method to format</param>
    /// <returns>A user-friendly string representation</returns>
    private string FormatPanelOrderingMethod(MosaicPanelOrderingMethod method)
    {
        // Values not listed here fall back to the enum's own name, so a new member still shows
        // text.
        return method switch
        {
            MosaicPanelOrderingMethod.Manual => "Manual",
            MosaicPanelOrderingMethod.AutoOptimizeMinObs => "Auto (Min Obs.)",
            MosaicPanelOrderingMethod.AutoOptimizeMaxObs => "Auto (Max Obs.)",
            _ => method.ToString()
        };
    }

    /// <summary>
    /// Formats a GoalOrderingMethod enum value to a user-friendly string.
    /// </summary>
    /// <param name="method">The goal ordering method to format</param>
    /// <returns>A user-friendly string representation</returns>
    private string FormatGoalOrderingMethod(GoalOrderingMethod method)
    {
        // Values not listed here fall back to the enum's own name.
        return method switch
        {
            GoalOrderingMethod.BaseFirst => "Base First",
            GoalOrderingMethod.CustomFirst => "Custom First",
            GoalOrderingMethod.ByPriority => "By Priority",
            _ => method.ToString()
        };
    }

    /// <summary>
    /// Formats integration time in seconds to a user-friendly string.
    /// </summary>
    private string FormatIntegrationTime(double totalSeconds)
    {
        // Hours and minutes are truncated, not rounded. For example, 5430 seconds gives 1 hour and
        // 1830 seconds left, which is 30 minutes, shown as "1h 30m".
        var hours = (int)(totalSeconds / 3600);
        var minutes = (int)((totalSeconds % 3600) / 60);
        // The hours part is dropped under one hour, so 90 seconds shows as "1m" and anything under
        // a minute shows as "0m".
        return hours > 0 ? $"{hours}h {minutes}m" : $"{minutes}m";
    }

    #endregion
}
