using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;

namespace Shared.Services.Scheduler
{
    /// <summary>
    /// Why a target (or panel) cannot be imaged at a time step. The order is the order in which
    /// the checks run, so the first one that fails is reported.
    /// </summary>
    internal enum PlanBlockReason
    {
        None,
        Status,
        NoGoals,
        GoalsComplete,
        Twilight,
        BelowAltitude,
        MoonAvoidance,
        MeridianFlip,
        NightLimit,
        TotalLimit,
        ShortWindow
    }

    /// <summary>
    /// One imaging goal as the planner tracks it: the exposures it still needs and the constraints
    /// of its exposure template.
    /// </summary>
    internal sealed class PlanGoal
    {
        public string FilterName { get; init; } = string.Empty;
        public ECameraFilter Filter { get; init; }
        public double ExposureSeconds { get; init; }
        public double GoalExposures { get; init; }
        /// <summary>Exposures taken so far, including those planned earlier in this run.</summary>
        public double CompletedExposures { get; set; }
        /// <summary>Position in the filter order (configuration filter priority, then goal priority).</summary>
        public int Order { get; set; }
        /// <summary>Altitude the exposure template asks for; 0 when it sets none.</summary>
        public double TemplateMinAltitude { get; init; }
        /// <summary>Moon avoidance profile of the exposure template, when one is assigned and known.</summary>
        public MoonAvoidanceProfileDto? MoonProfile { get; init; }

        public bool IsDone => CompletedExposures >= GoalExposures - 1e-6;

        public double RemainingExposures => Math.Max(0, GoalExposures - CompletedExposures);
    }

    /// <summary>
    /// A thing the telescope can point at: a target, or one enabled panel of a mosaic target.
    /// </summary>
    internal sealed class PlanUnit
    {
        public ScheduledTargetDto Target { get; init; } = default!;
        public Guid TargetId { get; init; }
        public Guid? PanelId { get; init; }
        public int? PanelNumber { get; init; }
        public string Name { get; init; } = string.Empty;
        public double RaHours { get; init; }
        public double DecDegrees { get; init; }
        public int Priority { get; init; }
        public List<PlanGoal> Goals { get; init; } = new();
        /// <summary>Set when the unit can never be scheduled (status, no goals); the text says why.</summary>
        public string? StaticSkipReason { get; init; }
        public PlanBlockReason StaticBlock { get; init; }

        public string DisplayName => PanelNumber.HasValue ? $"{Name} P{PanelNumber}" : Name;

        public bool IsDone => Goals.All(g => g.IsDone);

        // Night data, one entry per time step.
        public List<ChartDataPointDto> Points { get; set; } = new();
        public double[] MinAltitude { get; set; } = Array.Empty<double>();
        public DateTime? TransitUtc { get; set; }
        public DateTime? FlipStartUtc { get; set; }
        public DateTime? FlipEndUtc { get; set; }
        public double PlannedMinutesTonight { get; set; }

        // Bookkeeping for the skipped-target report of the current night.
        public Dictionary<PlanBlockReason, int> BlockCounts { get; } = new();
        public int LostSteps { get; set; }
        public Dictionary<PlanUnit, int> LostTo { get; } = new();
        public PlanScore? BestLosingScore { get; set; }

        public void ResetNight()
        {
            Points = new List<ChartDataPointDto>();
            MinAltitude = Array.Empty<double>();
            TransitUtc = null;
            FlipStartUtc = null;
            FlipEndUtc = null;
            PlannedMinutesTonight = 0;
            BlockCounts.Clear();
            LostSteps = 0;
            LostTo.Clear();
            BestLosingScore = null;
        }
    }

    /// <summary>
    /// The score of a candidate at one step: the weighted total and what each metric gave.
    /// In simple mode only the metric values are filled and Total stays 0.
    /// </summary>
    internal sealed class PlanScore
    {
        public double Total { get; set; }
        public double Priority { get; init; }
        public double Altitude { get; init; }
        public double ObservableMinutes { get; init; }
        public double RemainingMinutes { get; init; }
        public double MoonDistance { get; init; }
        public double CompletionPercent { get; init; }
        public List<SchedulerScoreContributionDto> Contributions { get; } = new();
    }

    /// <summary>
    /// One step of a planned session: the goal imaged (null while the mount flips) and the
    /// exposures gained.
    /// </summary>
    internal sealed record PlanStep(int Index, PlanGoal? Goal, double Exposures);

    /// <summary>
    /// A contiguous stretch of the night given to one unit.
    /// </summary>
    internal sealed class PlanSession
    {
        public PlanUnit Unit { get; init; } = default!;
        public int StartIndex { get; init; }
        public List<PlanStep> Steps { get; } = new();
        public PlanScore Score { get; init; } = default!;
        public string SelectionReason { get; init; } = string.Empty;
        /// <summary>Exposures of each goal when the session began.</summary>
        public Dictionary<PlanGoal, double> StartExposures { get; init; } = new();
        public bool HasMeridianFlip { get; set; }
        public int SinceEvaluationSteps { get; set; }

        public int EndIndex => StartIndex + Steps.Count;
    }

    /// <summary>
    /// A stretch of the night nobody was scheduled in, with the reason and the best candidate.
    /// </summary>
    internal sealed class PlanGap
    {
        public int StartIndex { get; init; }
        public int EndIndex { get; set; }
        public string Reason { get; init; } = string.Empty;
        public string? BestCandidateName { get; init; }
        public double? BestCandidateScore { get; init; }
    }
}
