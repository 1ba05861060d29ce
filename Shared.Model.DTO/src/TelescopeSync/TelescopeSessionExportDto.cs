
namespace Shared.Model.DTO.TelescopeSync
{
    /// <summary>
    /// Complete export package containing all data needed for telescope operation
    /// This is the "session round-trip" data structure
    /// </summary>
    public class TelescopeSessionExportDto
    {
        /// <summary>
        /// Unique identifier for this export session
        /// </summary>
        public Guid ExportId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// When this export was created
        /// </summary>
        public DateTime ExportedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Schedule information
        /// </summary>
        public ScheduleExportDto Schedule { get; set; }

        /// <summary>
        /// Scheduler configuration and strategies
        /// </summary>
        public SchedulerConfigExportDto SchedulerConfig { get; set; }

        /// <summary>
        /// All scheduled targets for the session
        /// </summary>
        public List<ScheduledTargetExportDto> Targets { get; set; } = [];

        /// <summary>
        /// Observatory information for location/horizon
        /// </summary>
        public ObservatoryExportDto Observatory { get; set; }

        /// <summary>
        /// Equipment profile for capture settings
        /// </summary>
        public EquipmentExportDto Equipment { get; set; }

        /// <summary>
        /// Moon avoidance profiles and settings
        /// </summary>
        public List<MoonAvoidanceProfileExportDto> MoonProfiles { get; set; } = [];

        /// <summary>
        /// Export metadata
        /// </summary>
        public DateTime SessionDate { get; set; }
        /// <summary>
        /// Window of the session, separate from ExportedAt; nothing here checks that SessionStart
        /// precedes SessionEnd.
        /// </summary>
        public DateTime SessionStart { get; set; }
        public DateTime SessionEnd { get; set; }
        /// <summary>
        /// Version tag of this export shape, "1.0" unless set; a reader can use it to tell layouts
        /// apart before reading the remaining fields.
        /// </summary>
        public string ExportVersion { get; set; } = "1.0";
        /// <summary>
        /// Defaults to ScheduledTargets, so an export that never sets a mode is read as a
        /// scheduled-target export.
        /// </summary>
        public TelescopeExportMode ExportMode { get; set; } = TelescopeExportMode.ScheduledTargets;
    }
}
