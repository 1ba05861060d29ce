/*
 * Carries one moon avoidance profile for telescope sync export and import as plain settable
 * properties with no logic.
 */
namespace Shared.Model.DTO.TelescopeSync
{
    /// <summary>
    /// DTO for exporting/importing moon avoidance profiles for telescope synchronization
    /// </summary>
    public class MoonAvoidanceProfileExportDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool IsEnabled { get; set; }
        public int MinimumMoonSeparationDegrees { get; set; }
        public double MinimumMoonAltitudeDegrees { get; set; }
        public bool AvoidFullMoon { get; set; }
        public double FullMoonPhaseThreshold { get; set; }
        public int FullMoonAvoidanceDays { get; set; }
        public bool HasFilterOverrides { get; set; }
        /// <summary>
        /// Keyed by filter name, with whole-degree separations. It starts empty, and
        /// HasFilterOverrides is stored separately rather than derived from whether this holds
        /// entries.
        /// </summary>
        public Dictionary<string, int> FilterSeparationOverrides { get; set; } = new();
    }
}
