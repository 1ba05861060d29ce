/*
 * Runs the scheduling algorithm against the real astronomy service for one fixed winter night at
 * 50° N. The tests check which target wins and which are skipped and why, how an empty night is
 * reported, how weighted scores break down, and that a multi-night run does not plan a finished
 * goal twice. Every test builds new DTOs through the static helpers, so the tests share no state.
 * Preview combines the service, the default configuration and the observatory, and steps through
 * the night in 5-minute increments.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Shared.Services.Astronomy;
using Shared.Services.Scheduler;

namespace Blazor.Tests;

/// <summary>
/// A winter night (10-11 January 2024, new moon) at latitude 50° N on the Greenwich meridian.
/// Declination +75° never sets there and stays above 35°; declination -60° never rises.
/// </summary>
public class SchedulerTests
{
    /// <summary>
    /// The calendar date of the planned night. Configuration also uses it as the start date, and
    /// the full run expects every session to carry this date.
    /// </summary>
    private static readonly DateTime Night = new(2024, 1, 10);

    /// <summary>
    /// Both loggers are null loggers, so nothing is logged. The astronomy service is the real one,
    /// so dusk, dawn and altitudes come from actual calculations rather than fixed values.
    /// </summary>
    private static SchedulingAlgorithmService CreateService() =>
        new(new AASharpAstronomyService(NullLogger<AASharpAstronomyService>.Instance),
            NullLogger<SchedulingAlgorithmService>.Instance);

    /// <summary>
    /// Latitude 50, longitude 0 and a UTC timezone, the site described in the class summary. A new
    /// Id is made on each call.
    /// </summary>
    private static ObservatoryDto Observatory() => new()
    {
        Id = Guid.NewGuid(),
        Name = "Test site",
        Latitude = 50,
        Longitude = 0,
        Elevation = 100,
        Timezone = "UTC"
    };

    /// <summary>
    /// Baseline settings: a 30° altitude floor that the declination -60° target cannot reach, 100%
    /// efficiency so planned time equals exposure time, and a window of two days from Night, which
    /// the full run counts as two nights.
    /// </summary>
    private static SchedulerConfigurationDto Configuration() => new()
    {
        Name = "Test",
        PrioritizationMode = PrioritizationMode.Simple,
        PrimaryStrategy = TargetSelectionStrategy.PriorityFirst,
        MinAltitudeDegrees = 30,
        MinSessionDurationMinutes = 30,
        ImagingEfficiencyPercent = 100,
        FilterShootingPattern = "Loop",
        GoalCompletionBehavior = "Stop",
        NoTargetBehavior = NoTargetBehavior.WaitAndRetry,
        NoTargetWaitMinutes = 15,
        UseMoonAvoidance = true,
        StartDate = Night,
        EndDate = Night.AddDays(2)
    };

    /// <summary>
    /// Each target gets one enabled L goal of 300 s exposures. Equal goal and completed counts mark
    /// the goal as complete, which the second test relies on.
    /// </summary>
    private static ScheduledTargetDto Target(string name, double raHours, double decDegrees, int priority,
        int goalExposures, int completedExposures = 0) => new()
    {
        Id = Guid.NewGuid(),
        Name = name,
        RightAscension = raHours,
        Declination = decDegrees,
        Priority = priority,
        Status = ScheduledTargetStatus.Active,
        ImagingGoals = new List<ImagingGoalDto>
        {
            new()
            {
                Id = Guid.NewGuid(),
                IsEnabled = true,
                Filter = ECameraFilter.L,
                FilterName = "L",
                ExposureTimeSeconds = 300,
                GoalExposureCount = goalExposures,
                CompletedExposures = completedExposures,
                ExposureTemplate = new ExposureTemplateDto()
            }
        }
    };

    /// <summary>
    /// A null configuration falls back to the default. No moon-avoidance profiles and no
    /// meridian-flip settings are passed, and the time step is 5 minutes.
    /// </summary>
    private static Task<SchedulerPreviewDto> Preview(List<ScheduledTargetDto> targets, SchedulerConfigurationDto? configuration = null) =>
        CreateService().GeneratePreviewAsync(
            targets,
            configuration ?? Configuration(),
            Observatory(),
            new List<UserFilterMoonAvoidanceProfileDto>(),
            Night,
            meridianFlipSettings: null,
            timeStepMinutes: 5);

    [Fact]
    public async Task Preview_ChoosesTheHigherPriorityVisibleTarget_AndSkipsTheOthersWithTheirReason()
    {
        // Declination +75° is circumpolar at 50° N, so High and Low both stay above the 30° floor
        // all night. Only priority separates them, and the lower value 1 beats 5.
        var high = Target("High", 3, 75, priority: 1, goalExposures: 500);
        var low = Target("Low", 15, 75, priority: 5, goalExposures: 500);
        // At 50° N a declination of -60° culminates at 90 - 50 - 60 = -20°, so this target is
        // skipped for altitude rather than for losing to High.
        var southern = Target("Southern", 6, -60, priority: 1, goalExposures: 500);

        // The winner is placed last, so a choice made by list position would fail this test.
        var preview = await Preview(new List<ScheduledTargetDto> { low, southern, high });

        Assert.True(preview.Success, preview.ErrorMessage);
        Assert.NotEmpty(preview.Sessions);
        Assert.All(preview.Sessions, s => Assert.Equal("High", s.TargetName));
        // Because a visible winner exists from the start, the first session must begin exactly at
        // astronomical dusk.
        Assert.Equal(preview.AstronomicalDusk, preview.Sessions[0].StartTimeUtc);

        // With a predicate, Assert.Single also fails if Low appears more than once among the
        // skipped entries.
        var skippedLow = Assert.Single(preview.SkippedTargets, s => s.TargetName == "Low");
        Assert.Equal("High", skippedLow.WinningTargetName);

        var skippedSouth = Assert.Single(preview.SkippedTargets, s => s.TargetName == "Southern");
        Assert.Contains("minimum altitude", skippedSouth.Reason);
        // The reported peak must be under the 30° floor. By the culmination sum above, it is about
        // -20°.
        Assert.True(skippedSouth.MaxAltitude < 30);
    }

    [Fact]
    public async Task Preview_DoesNotScheduleATargetWhoseGoalIsComplete()
    {
        // All 40 of 40 exposures are done. Done outranks Open on priority but must still be
        // skipped because nothing is left to shoot.
        var done = Target("Done", 3, 75, priority: 1, goalExposures: 40, completedExposures: 40);
        var open = Target("Open", 15, 75, priority: 5, goalExposures: 500);

        var preview = await Preview(new List<ScheduledTargetDto> { done, open });

        Assert.True(preview.Success, preview.ErrorMessage);
        Assert.NotEmpty(preview.Sessions);
        Assert.All(preview.Sessions, s => Assert.Equal("Open", s.TargetName));
        // Only one entry is skipped, because Open is the only target with work left and takes
        // every slot.
        var skipped = Assert.Single(preview.SkippedTargets);
        Assert.Equal("Done", skipped.TargetName);
        Assert.Contains("complete", skipped.Reason);
    }

    [Fact]
    public async Task Preview_WithNoTargets_ReportsTheNightAsUnscheduled()
    {
        // With no targets the preview still succeeds, and its unscheduled slots must run from dusk
        // to dawn, each with a reason.
        var preview = await Preview(new List<ScheduledTargetDto>());

        Assert.True(preview.Success, preview.ErrorMessage);
        Assert.Empty(preview.Sessions);
        Assert.NotEmpty(preview.UnscheduledSlots);
        Assert.Equal(preview.AstronomicalDusk, preview.UnscheduledSlots.First().StartTimeUtc);
        Assert.Equal(preview.AstronomicalDawn, preview.UnscheduledSlots.Last().EndTimeUtc);
        Assert.All(preview.UnscheduledSlots, s => Assert.False(string.IsNullOrWhiteSpace(s.Reason)));
    }

    [Fact]
    public async Task Preview_InWeightedMode_ReportsTheScoreContributionsOfTheLosingTarget()
    {
        var configuration = Configuration();
        // Weighted mode: priority counts ten times as much as altitude, and lower priority numbers
        // score higher.
        configuration.PrioritizationMode = PrioritizationMode.Weighted;
        configuration.WeightedCriteria = new List<SchedulerWeightedCriterionDto>
        {
            new() { Metric = SchedulerWeightedMetric.Priority, Weight = 10, PreferHigherValues = false },
            new() { Metric = SchedulerWeightedMetric.Altitude, Weight = 1, PreferHigherValues = true }
        };
        var high = Target("High", 3, 75, priority: 1, goalExposures: 500);
        // Both targets are circumpolar, so each gets an altitude contribution. Priority 1 against
        // 50 decides the outcome.
        var low = Target("Low", 15, 75, priority: 50, goalExposures: 500);

        var preview = await Preview(new List<ScheduledTargetDto> { low, high }, configuration);

        Assert.All(preview.Sessions, s => Assert.Equal("High", s.TargetName));
        var skipped = Assert.Single(preview.SkippedTargets);
        // The loser's own score must be below the winner's.
        Assert.True(skipped.WinningTargetScore > skipped.PriorityScore);
        // Single also checks that the priority criterion appears exactly once in the breakdown.
        var priority = Assert.Single(skipped.ScoreBreakdown, c => c.Metric == SchedulerWeightedMetric.Priority);
        // Priority 50 on the 99..1 scale (lower is better) gives (99 - 50) / 98 of weight 10.
        Assert.Equal(10 * 49.0 / 98.0, priority.WeightedScore, 6);
    }

    [Fact]
    public async Task Run_CarriesProgressAcrossNights_SoACompletedGoalIsNotPlannedAgain()
    {
        // 30 exposures of 300 s take 150 minutes: done on the first night.
        var target = Target("Short", 3, 75, priority: 1, goalExposures: 30);

        // The full run covers StartDate to EndDate with no explicit night, so the completed count
        // must carry from Night into the following night.
        var result = await CreateService().RunSchedulerAsync(
            new List<ScheduledTargetDto> { target },
            Configuration(),
            Observatory(),
            null,
            new List<UserFilterMoonAvoidanceProfileDto>());

        Assert.True(result.Success, result.ErrorMessage);
        // Both nights are counted even though the second night gets no sessions.
        Assert.Equal(2, result.Statistics.TotalNights);
        Assert.NotEmpty(result.Sessions);
        Assert.All(result.Sessions, s => Assert.Equal(Night, s.SessionDate));
        // 30 × 300 s = 9000 s = 2.5 h at 100% efficiency, so exactly the goal's time is planned.
        Assert.Equal(2.5, result.Statistics.TotalPlannedHours, 3);
        // The 2.5 hours fall into a single L-filter session rather than several.
        Assert.Equal(1, result.Statistics.SessionsByFilter["L"]);
    }
}
