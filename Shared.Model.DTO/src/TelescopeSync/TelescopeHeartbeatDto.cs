
namespace Shared.Model.DTO.TelescopeSync
{
    /// <summary>
    /// Heartbeat data sent from telescope to server every 30-60 seconds
    /// Contains real-time status information
    /// </summary>
    public class TelescopeHeartbeatDto
    {
        /// <summary>
        /// Client ID that this heartbeat belongs to
        /// </summary>
        public Guid ClientId { get; set; }

        /// <summary>
        /// Timestamp of this heartbeat
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Current telescope state
        /// </summary>
        public TelescopeState State { get; set; }

        /// <summary>
        /// Current state description (human readable)
        /// </summary>
        public string StateMessage { get; set; }

        /// <summary>
        /// Current target being imaged (null if not imaging)
        /// </summary>
        public Guid? CurrentTargetId { get; set; }

        /// <summary>
        /// Name of current target (for display)
        /// </summary>
        public string CurrentTargetName { get; set; }

        /// <summary>
        /// Current filter being used
        /// </summary>
        public string CurrentFilter { get; set; }

        /// <summary>
        /// Current exposure number (1-based) for the active target
        /// </summary>
        public int? CurrentExposureNumber { get; set; }

        /// <summary>
        /// Total exposures planned for the active target
        /// </summary>
        public int? TotalExposures { get; set; }

        /// <summary>
        /// Progress percentage of current exposure (0-100)
        /// </summary>
        public double? CurrentExposureProgress { get; set; }

        /// <summary>
        /// Current sensor temperature in degrees Celsius if known
        /// </summary>
        public double? CurrentTemperature { get; set; }

        /// <summary>
        /// Target cooler temperature in degrees Celsius (from Scheduler Profile / ASCOM camera)
        /// </summary>
        public double? TargetTemperature { get; set; }

        /// <summary>
        /// Camera temperature in degrees Celsius, when reported separately from sensor temperature
        /// </summary>
        public double? CameraTemperature { get; set; }

        /// <summary>
        /// Current altitude of target in degrees
        /// </summary>
        public double? CurrentAltitude { get; set; }

        /// <summary>
        /// Current azimuth of target in degrees
        /// </summary>
        public double? CurrentAzimuth { get; set; }

        /// <summary>
        /// Active session ID (for matching progress reports)
        /// </summary>
        public Guid? ActiveSessionId { get; set; }

        /// <summary>
        /// When current session started (UTC)
        /// </summary>
        public DateTime? SessionStartTime { get; set; }

        /// <summary>
        /// Number of targets completed in current session
        /// </summary>
        public int? CompletedTargetsCount { get; set; }

        /// <summary>
        /// Total targets scheduled in current session
        /// </summary>
        public int? TotalTargetsCount { get; set; }

        /// <summary>
        /// Client name (for display)
        /// </summary>
        public string ClientName { get; set; } = string.Empty;
    }
}
