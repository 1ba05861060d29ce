using System;
using System.Threading.Tasks;
using Shared.Model.DTO.TelescopeSync;

namespace Shared.Services.TelescopeSync.Interfaces;

/// <summary>
/// Interface for monitoring Scheduler status updates from telescope software
/// </summary>
public interface ITelescopeStatusMonitorService
{
    /// <summary>
    /// Starts monitoring a directory for Scheduler status updates
    /// </summary>
    /// <param name="syncDirectory">Directory to monitor</param>
    Task StartMonitoringAsync(string syncDirectory);
    
    /// <summary>
    /// Stops monitoring for status updates
    /// </summary>
    Task StopMonitoringAsync();
    
    /// <summary>
    /// Processes any pending status files in the monitored directory
    /// </summary>
    /// <param name="syncDirectory">Directory to process</param>
    /// <returns>Processing result</returns>
    Task<ProcessingResult> ProcessPendingStatusFilesAsync(string syncDirectory);
    
    /// <summary>
    /// Gets the current monitoring status
    /// </summary>
    /// <returns>Current monitoring status</returns>
    MonitoringStatus GetMonitoringStatus();
    
    /// <summary>
    /// Event raised when a new status update is detected
    /// </summary>
    event EventHandler<StatusUpdateEventArgs> StatusUpdateDetected;
}
