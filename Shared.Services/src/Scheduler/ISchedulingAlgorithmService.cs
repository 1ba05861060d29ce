using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;

namespace Shared.Services.Scheduler
{
    /// <summary>
    /// Service interface for scheduling algorithms
    /// </summary>
    public interface ISchedulingAlgorithmService
    {
        /// <summary>
        /// Plans one night for the observatory without saving anything: which target (or mosaic
        /// panel) is imaged when, which filter, the gaps nobody could fill and the targets that got
        /// no time, each with the reason. The night is the one that begins on the observatory-local
        /// date of <paramref name="previewDate"/>. A start override inside the night starts the plan
        /// there instead of at dusk. Failures come back as a result with Success false.
        /// </summary>
        Task<SchedulerPreviewDto> GeneratePreviewAsync(
            List<ScheduledTargetDto> targets,
            SchedulerConfigurationDto configuration,
            ObservatoryDto observatory,
            List<UserFilterMoonAvoidanceProfileDto> moonAvoidanceProfiles,
            DateTime previewDate,
            MeridianFlipSettingsDto? meridianFlipSettings,
            bool useWeatherForecast = false,
            bool useMoonAvoidance = true,
            int timeStepMinutes = 5,
            DateTime? startTimeOverride = null,
            IProgress<SchedulerProgress>? progress = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Runs the scheduler over the given targets with the observatory and optional equipment,
        /// reporting progress and honouring the cancellation token.
        /// </summary>
        Task<SchedulerRunResult> RunSchedulerAsync(
            List<ScheduledTargetDto> targets,
            SchedulerConfigurationDto configuration,
            ObservatoryDto observatory,
            EquipmentDto? equipment,
            List<UserFilterMoonAvoidanceProfileDto> moonAvoidanceProfiles,
            IProgress<SchedulerProgress>? progressCallback = null,
            CancellationToken cancellationToken = default);
    }
}
