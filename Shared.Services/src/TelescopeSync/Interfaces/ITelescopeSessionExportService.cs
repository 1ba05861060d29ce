using Shared.Model.DTO.TelescopeSync;

namespace Shared.Services.TelescopeSync.Interfaces;

/// <summary>
/// Interface for exporting scheduler sessions to telescope-compatible formats.
/// Supports multiple export formats (JSON, JSON+NINA, ACP, JSON+NINA+ACP) via the TelescopeExportMode parameter.
/// </summary>
public interface ITelescopeSessionExportService
{
    /// <summary>
    /// Exports a scheduler session to the specified telescope export format
    /// </summary>
    /// <param name="sessionId">The ID of the session to export</param>
    /// <param name="mode">The export format to use (Json, JsonNina, Acp, JsonNinaAcp)</param>
    /// <returns>Export result with file paths and success status</returns>
    Task<ExportResult> ExportSessionAsync(Guid sessionId, TelescopeExportMode mode);
    
    /// <summary>
    /// Exports a scheduler session to the specified sync directory (telescope-agnostic)
    /// </summary>
    /// <param name="sessionId">The ID of the session to export</param>
    /// <param name="exportDirectory">The directory to save files to</param>
    /// <param name="mode">The export format to use (Json, JsonNina, Acp, JsonNinaAcp)</param>
    /// <returns>Export result with file paths and success status</returns>
    Task<ExportResult> ExportSessionToDirectoryAsync(Guid sessionId, string exportDirectory, TelescopeExportMode mode);
    
    /// <summary>
    /// Exports a set of scheduler targets to the specified telescope export format,
    /// without requiring a persisted SchedulerSession record.
    /// </summary>
    /// <param name="targetIds">The DSO target IDs to export</param>
    /// <param name="observatoryId">The observatory ID</param>
    /// <param name="equipmentId">The equipment ID</param>
    /// <param name="schedulerConfigId">The configuration ID used to generate the plan (for settings like RequireBothFilters)</param>
    /// <param name="exportDirectory">The directory to save files to</param>
    /// <returns>Export result with file paths and success status</returns>
    Task<ExportResult> ExportTargetsAsync(
        List<Guid> targetIds,
        Guid observatoryId,
        Guid equipmentId,
        Guid? schedulerConfigId,
        string exportDirectory);

    /// <summary>
    /// Gets the default telescope sync directory path (telescope-agnostic)
    /// </summary>
    /// <returns>The default sync directory path</returns>
    string GetDefaultSyncDirectory();
    

    /// <summary>
    /// Verifies that a directory exists and is accessible for telescope sync
    /// </summary>
    /// <param name="directory">The directory path to verify</param>
    /// <returns>True if directory is valid and accessible</returns>
    Task<bool> VerifyExportDirectoryAsync(string directory);
}
