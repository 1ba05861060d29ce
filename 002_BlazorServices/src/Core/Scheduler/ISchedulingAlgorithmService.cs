using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Core.Scheduler
{
    /// <summary>
    /// Service interface for scheduling algorithms
    /// </summary>
    public interface ISchedulingAlgorithmService
    {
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
