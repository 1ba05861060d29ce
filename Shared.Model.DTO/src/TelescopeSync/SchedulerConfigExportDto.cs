/*
 * Carries one scheduler configuration for telescope sync export and import. It covers the
 * selection strategy, altitude and meridian limits, setup and focus timing, moon and horizon
 * constraints, and weather pause settings, all as plain settable properties.
 */
using Shared.Model.Enums;

namespace Shared.Model.DTO.TelescopeSync
{
    /// <summary>
    /// DTO for exporting/importing scheduler configurations for telescope synchronization
    /// </summary>
    public class SchedulerConfigExportDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
        
        // Strategy
        public TargetSelectionStrategy Strategy { get; set; }
        
        // Altitude and meridian constraints
        public int MinimumAltitudeDegrees { get; set; }
        /// <summary>
        /// Whole degrees; nothing here enforces that the minimum is below the maximum.
        /// </summary>
        public int MaximumAltitudeDegrees { get; set; }
        public int MinimumTimeBeforeMeridianMinutes { get; set; }
        public int MinimumTimeAfterMeridianMinutes { get; set; }
        
        // Timing parameters
        public int TargetSetupTimeSeconds { get; set; }
        /// <summary>
        /// Timing units differ: setup and filter change are in seconds, the autofocus interval is
        /// in minutes, and the dither interval is counted in exposures.
        /// </summary>
        public int FilterChangeTimeSeconds { get; set; }
        public int AutofocusIntervalMinutes { get; set; }
        public int DitherIntervalExposures { get; set; }
        
        // Constraints
        public bool RespectHorizonLimits { get; set; }
        public bool AvoidMoon { get; set; }
        public int MinimumMoonSeparationDegrees { get; set; }
        
        // Weather
        public bool EnableWeatherMonitoring { get; set; }
        public bool PauseOnClouds { get; set; }
        /// <summary>
        /// Only a threshold value; whether clouds pause anything is governed by PauseOnClouds and
        /// EnableWeatherMonitoring.
        /// </summary>
        public double CloudCoverThresholdPercent { get; set; }
    }
}
