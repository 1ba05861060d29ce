/*
 * Watches a FromTelescope folder under a sync directory for JSON files and relays what it finds,
 * both as an in-process event and as HTTP posts to an API. Two paths feed it: FileSystemWatcher
 * events raise StatusUpdateDetected for each created or changed file, while a 30-second timer runs
 * ProcessPendingStatusFilesAsync. That pass parses heartbeat.json, session_status.json and the
 * files under updates and completed, posts each to its endpoint, and moves files from the last two
 * folders into a dated Processed folder. StartMonitoringAsync must run before either path is
 * active, and StopMonitoringAsync tears both down so monitoring can be started again.
 */
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.TelescopeSync;
using Shared.Services.TelescopeSync.Interfaces;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Blazor.Services.TelescopeSync;

/// <summary>
/// Service for monitoring shared filesystem directories for status updates from the telescope side.
/// Watches FromTelescope directory and triggers status refresh when files are detected.
/// </summary>
public class TelescopeStatusMonitorService : ITelescopeStatusMonitorService, IDisposable
{
    private readonly ILogger<TelescopeStatusMonitorService> _logger;
    /// <summary>
    /// Optional; when null every Sync*ToApiAsync method logs and returns without posting, so files
    /// are still counted and archived as if the post had succeeded.
    /// </summary>
    private readonly IHttpClientFactory? _httpClientFactory;
    /// <summary>
    /// Non-null exactly while monitoring is active; StartMonitoringAsync uses it as the
    /// already-running check and GetMonitoringStatus derives IsMonitoring from it.
    /// </summary>
    private FileSystemWatcher? _fileWatcher;
    private System.Threading.Timer? _pollingTimer;
    private string? _monitoredDirectory;
    private DateTime? _startedAt;
    /// <summary>
    /// Counts only files seen through watcher events; polling results go into a ProcessingResult
    /// instead and leave this untouched. StopMonitoringAsync resets neither this nor _recentErrors.
    /// </summary>
    private int _filesProcessedTotal;
    /// <summary>
    /// Holds at most the ten latest watcher error messages, and only OnWatcherError adds to it.
    /// </summary>
    private readonly List<string> _recentErrors = [];
    /// <summary>
    /// Guards the mutable fields above, because watcher callbacks on thread-pool threads can run at
    /// the same time as callers of the public methods.
    /// </summary>
    private readonly object _lockObject = new();

    /// <summary>
    /// Event raised when a status update is detected from the shared filesystem.
    /// </summary>
    public event EventHandler<StatusUpdateEventArgs>? StatusUpdateDetected;

    /// <summary>
    /// Constructor for TelescopeStatusMonitorService.
    /// </summary>
    public TelescopeStatusMonitorService(
        ILogger<TelescopeStatusMonitorService> logger,
        IHttpClientFactory? httpClientFactory = null)
    {
        _logger = logger;
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Start monitoring for status updates in the specified directory.
    /// </summary>
    public Task StartMonitoringAsync(string syncDirectory)
    {
        lock (_lockObject)
        {
            // A second start while running is ignored, even if syncDirectory differs, so
            // StopMonitoringAsync must be called first to switch directories.
            if (_fileWatcher != null)
            {
                _logger.LogWarning("Already monitoring {Directory}", _monitoredDirectory);
                return Task.CompletedTask;
            }

            _logger.LogInformation("Starting telescope status monitoring: {Directory}", syncDirectory);

            var fromTelescopeDir = Path.Combine(syncDirectory, "FromTelescope");
            // Created before the watcher because FileSystemWatcher rejects a directory that does
            // not exist; CreateDirectory does nothing when the folder is already there.
            Directory.CreateDirectory(fromTelescopeDir);

            // Set up file system watcher
            _fileWatcher = new FileSystemWatcher(fromTelescopeDir)
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
                Filter = "*.json",
                IncludeSubdirectories = true,
                EnableRaisingEvents = true
            };

            // IncludeSubdirectories lets files in updates and completed raise these events too.
            // Only Changed and Created are handled, so renames and deletions are not reported.
            _fileWatcher.Changed += OnFileChanged;
            _fileWatcher.Created += OnFileCreated;
            _fileWatcher.Error += OnWatcherError;

            // Set up polling timer as fallback (every 30 seconds)
            _pollingTimer = new System.Threading.Timer(
                async _ => await PollForUpdatesAsync(syncDirectory),
                null,
                TimeSpan.FromSeconds(30),
                TimeSpan.FromSeconds(30));

            // The timer callback captured syncDirectory itself, so polling keeps using that value
            // and this field is only for reporting. The first poll runs 30 seconds after start,
            // then every 30 seconds.
            _monitoredDirectory = syncDirectory;
            _startedAt = DateTime.UtcNow;

            _logger.LogInformation("Telescope status monitoring started successfully");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Stop monitoring for status updates.
    /// </summary>
    public Task StopMonitoringAsync()
    {
        lock (_lockObject)
        {
            _logger.LogInformation("Stopping telescope status monitoring");

            // Disposing the watcher stops further events, and nulling it lets a later
            // StartMonitoringAsync pass the already-running check.
            _fileWatcher?.Dispose();
            _fileWatcher = null;

            // Disposing the timer stops future ticks, but a poll already in progress is not
            // awaited and may finish after this method returns.
            _pollingTimer?.Dispose();
            _pollingTimer = null;

            _monitoredDirectory = null;
            _startedAt = null;

            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Process any pending status files immediately.
    /// </summary>
    public async Task<ProcessingResult> ProcessPendingStatusFilesAsync(string syncDirectory)
    {
        // Runs one full pass in fixed order: heartbeat, session status, updates, then completed
        // files. Each helper catches its own per-file errors and counts them in FilesFailed, so
        // Success stays true when individual files fail. It turns false only when something
        // outside those catches throws, such as listing a folder.
        var result = new ProcessingResult();
        var fromTelescopeDir = Path.Combine(syncDirectory, "FromTelescope");

        if (!Directory.Exists(fromTelescopeDir))
        {
            // Returns the fresh result untouched and does not create the folder.
            return result;
        }

        try
        {
            // Process heartbeat file
            await ProcessHeartbeatFileAsync(fromTelescopeDir, result);

            // Process session status file
            await ProcessSessionStatusFileAsync(fromTelescopeDir, result);

            // Process any update files
            var updatesDir = Path.Combine(fromTelescopeDir, "updates");
            if (Directory.Exists(updatesDir))
            {
                await ProcessUpdateFilesAsync(updatesDir, syncDirectory, result);
            }

            // Process completed session files
            var completedDir = Path.Combine(fromTelescopeDir, "completed");
            if (Directory.Exists(completedDir))
            {
                await ProcessCompletedSessionsAsync(completedDir, syncDirectory, result);
            }

            result.Success = true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing pending status files");
            result.Errors.Add(ex.Message);
            result.Success = false;
        }

        return result;
    }

    /// <summary>
    /// Get current monitoring service status.
    /// </summary>
    public MonitoringStatus GetMonitoringStatus()
    {
        lock (_lockObject)
        {
            // Returns a snapshot; RecentErrors is copied so callers can read it while the watcher
            // keeps adding entries.
            return new MonitoringStatus
            {
                IsMonitoring = _fileWatcher != null,
                MonitoredDirectory = _monitoredDirectory,
                StartedAt = _startedAt,
                FilesProcessedTotal = _filesProcessedTotal,
                LastProcessedAt = _filesProcessedTotal > 0 ? DateTime.UtcNow : null,
                RecentErrors = new List<string>(_recentErrors)
            };
        }
    }

    /// <summary>
    /// Handle file system watcher Changed event.
    /// </summary>
    private void OnFileChanged(object sender, FileSystemEventArgs e)
    {
        // Changed events are reported as Heartbeat whatever the file name, and only Created events
        // go through DetermineUpdateType. The task is discarded, so the watcher thread does not
        // wait for the delay or the read.
        _ = ProcessFileChangeAsync(e.FullPath, StatusUpdateType.Heartbeat);
    }

    /// <summary>
    /// Handle file system watcher Created event.
    /// </summary>
    private void OnFileCreated(object sender, FileSystemEventArgs e)
    {
        _ = ProcessFileChangeAsync(e.FullPath, DetermineUpdateType(e.Name));
    }

    /// <summary>
    /// Handle file system watcher Error event.
    /// </summary>
    private void OnWatcherError(object sender, ErrorEventArgs e)
    {
        _logger.LogError(e.GetException(), "File watcher error");
        lock (_lockObject)
        {
            _recentErrors.Add($"Watcher error: {e.GetException()?.Message}");
            // Keeps the list at ten entries: adding an eleventh drops the oldest at index 0.
            if (_recentErrors.Count > 10)
            {
                _recentErrors.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Process a changed file and trigger the status update event.
    /// </summary>
    private async Task ProcessFileChangeAsync(string filePath, StatusUpdateType updateType)
    {
        try
        {
            // Small delay to ensure file is fully written
            await Task.Delay(100);

            _logger.LogDebug("Processing file change: {FilePath}", filePath);

            // Subscribers run after a 100 ms pause meant to let the writer finish, and before this
            // method reads the file. They receive only the path and type, not the contents. If a
            // subscriber throws, the counter increment is skipped and the exception is logged
            // below.
            StatusUpdateDetected?.Invoke(this, new StatusUpdateEventArgs
            {
                FilePath = filePath,
                UpdateType = updateType
            });

            lock (_lockObject)
            {
                _filesProcessedTotal++;
            }

            // Read the file contents to log its size
            var content = await File.ReadAllTextAsync(filePath);
            // The size logged is the length of the text read. A read failure here is logged, but
            // the event has already been raised and counted by then.
            _logger.LogInformation("Status file updated: {FileName}, Size: {Size} bytes",
                Path.GetFileName(filePath), content.Length);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing file change: {FilePath}", filePath);
        }
    }

    /// <summary>
    /// Poll for status updates periodically.
    /// </summary>
    private async Task PollForUpdatesAsync(string syncDirectory)
    {
        try
        {
            // The ProcessingResult is discarded here, so polling failures surface only through the
            // logger.
            await ProcessPendingStatusFilesAsync(syncDirectory);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during polling");
        }
    }

    /// <summary>
    /// Process the heartbeat file.
    /// </summary>
    private async Task ProcessHeartbeatFileAsync(string directory, ProcessingResult result)
    {
        var heartbeatFile = Path.Combine(directory, "heartbeat.json");
        // Heartbeat and session status files are read on every pass and never archived, so an
        // unchanged file is posted again every 30 seconds.
        if (File.Exists(heartbeatFile))
        {
            try
            {
                var content = await File.ReadAllTextAsync(heartbeatFile);
                // A file holding JSON null deserializes to null and is skipped without being
                // counted as processed or failed; malformed JSON throws and is counted in
                // FilesFailed.
                var heartbeat = JsonSerializer.Deserialize<TelescopeHeartbeatDto>(content);
                if (heartbeat != null)
                {
                    _logger.LogDebug("Processed heartbeat from {ClientName}", heartbeat.ClientName);
                    // Counted before posting. SyncHeartbeatToApiAsync swallows its own errors, so
                    // an API failure still leaves this file counted as processed.
                    result.FilesProcessed++;

                    // Post to API endpoint
                    await SyncHeartbeatToApiAsync(heartbeat);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing heartbeat file");
                result.FilesFailed++;
                result.Errors.Add($"Heartbeat: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Process the session status file.
    /// </summary>
    private async Task ProcessSessionStatusFileAsync(string directory, ProcessingResult result)
    {
        var sessionFile = Path.Combine(directory, "session_status.json");
        if (File.Exists(sessionFile))
        {
            try
            {
                var content = await File.ReadAllTextAsync(sessionFile);
                var status = JsonSerializer.Deserialize<SessionStatusUpdateDto>(content);
                if (status != null)
                {
                    _logger.LogDebug("Processed session status for session {SessionId}", status.SessionId);
                    // As with the heartbeat, the post swallows its own errors, so this count
                    // stands whatever the API returns.
                    result.FilesProcessed++;

                    // Post to API endpoint
                    await SyncSessionStatusToApiAsync(status);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing session status file");
                result.FilesFailed++;
                result.Errors.Add($"Session status: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Process update files.
    /// </summary>
    private async Task ProcessUpdateFilesAsync(string updatesDir, string syncDirectory, ProcessingResult result)
    {
        // GetFiles lists only the top level of updates, so nested folders are not processed. The
        // order of files is whatever the file system returns.
        var updateFiles = Directory.GetFiles(updatesDir, "*.json");
        foreach (var file in updateFiles)
        {
            try
            {
                var content = await File.ReadAllTextAsync(file);
                var update = JsonSerializer.Deserialize<TargetProgressUpdateDto>(content);
                if (update != null)
                {
                    _logger.LogDebug("Processed target update for {TargetName}", update.TargetName);
                    // SyncTargetUpdateToApiAsync rethrows on failure, so a failed post jumps to
                    // the catch before ArchiveFileAsync and the file stays in updates to be
                    // retried on the next pass. By then it has already been added to
                    // FilesProcessed, and it is added to FilesFailed too.
                    result.FilesProcessed++;

                    // Post to API endpoint
                    await SyncTargetUpdateToApiAsync(update);

                    // Move to processed directory
                    await ArchiveFileAsync(file, syncDirectory);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing update file: {File}", file);
                result.FilesFailed++;
                result.Errors.Add($"Update {Path.GetFileName(file)}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Process completed session files.
    /// </summary>
    private async Task ProcessCompletedSessionsAsync(string completedDir, string syncDirectory, ProcessingResult result)
    {
        var completedFiles = Directory.GetFiles(completedDir, "*.json");
        foreach (var file in completedFiles)
        {
            try
            {
                var content = await File.ReadAllTextAsync(file);
                var completion = JsonSerializer.Deserialize<SessionCompletionReportDto>(content);
                if (completion != null)
                {
                    _logger.LogInformation("Processed session completion for {SessionId}", completion.SessionId);
                    // Same flow as update files: a failed completion post rethrows, skips
                    // archiving and leaves the file in completed for the next pass.
                    result.FilesProcessed++;

                    // Post to API endpoint
                    await SyncSessionCompletionToApiAsync(completion);

                    // Move to processed directory
                    await ArchiveFileAsync(file, syncDirectory);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing completion file: {File}", file);
                result.FilesFailed++;
                result.Errors.Add($"Completion {Path.GetFileName(file)}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Archive a processed file.
    /// </summary>
    private async Task ArchiveFileAsync(string filePath, string syncDirectory)
    {
        try
        {
            // Archives go under syncDirectory/Processed/<UTC day as yyyy-MM-dd>, outside
            // FromTelescope, so the watcher does not see them. Files from updates and completed
            // share this folder.
            var processedDir = Path.Combine(syncDirectory, "Processed", DateTime.UtcNow.ToString("yyyy-MM-dd"));
            Directory.CreateDirectory(processedDir);

            var archivePath = Path.Combine(processedDir, Path.GetFileName(filePath));
            // Overwrite is true, so a same-named file archived earlier on the same UTC day is
            // replaced.
            File.Move(filePath, archivePath, true);

            _logger.LogDebug("Archived file to {ArchivePath}", archivePath);
            // Move is synchronous, and awaiting the completed task only keeps the async signature.
            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            // If the move fails, the file stays in place and is read and posted again on the next
            // pass.
            _logger.LogWarning(ex, "Could not archive file: {FilePath}", filePath);
            // Don't fail the whole operation if archive fails
        }
    }

    /// <summary>
    /// Determine update type from file name.
    /// </summary>
    private static StatusUpdateType DetermineUpdateType(string fileName)
    {
        // The two fixed names are matched against the lowercased name, but the final check uses
        // the original casing. For example, 'Heartbeat.JSON' gives Heartbeat, 'night_final.json'
        // gives SessionCompletion, and 'night_FINAL.json' and 't42.json' give TargetProgress. The
        // name is relative to the watched folder, so a file in updates carries that folder prefix
        // and never matches the two fixed names.
        return fileName.ToLowerInvariant() switch
        {
            "heartbeat.json" => StatusUpdateType.Heartbeat,
            "session_status.json" => StatusUpdateType.SessionStatus,
            _ when fileName.Contains("final") => StatusUpdateType.SessionCompletion,
            _ => StatusUpdateType.TargetProgress
        };
    }

    /// <summary>
    /// Sync heartbeat to the API endpoint.
    /// </summary>
    private async Task SyncHeartbeatToApiAsync(TelescopeHeartbeatDto heartbeat)
    {
        // The heartbeat and session status posts log failures and return normally, so their
        // callers never see an API error.
        if (_httpClientFactory == null)
        {
            _logger.LogDebug("No HTTP client factory - skipping API sync");
            return;
        }

        try
        {
            // The relative path resolves against the base address configured for the 'WebAPI'
            // named client.
            var client = _httpClientFactory.CreateClient("WebAPI");
            var response = await client.PostAsJsonAsync("/api/telescope-sync/heartbeat", heartbeat);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Failed to sync heartbeat to API: {StatusCode}", response.StatusCode);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error syncing heartbeat to API");
        }
    }

    /// <summary>
    /// Sync session status to the API endpoint.
    /// </summary>
    private async Task SyncSessionStatusToApiAsync(SessionStatusUpdateDto status)
    {
        if (_httpClientFactory == null)
        {
            _logger.LogDebug("No HTTP client factory - skipping API sync");
            return;
        }

        try
        {
            var client = _httpClientFactory.CreateClient("WebAPI");
            var response = await client.PostAsJsonAsync("/api/telescope-sync/session-status", status);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Failed to sync session status to API: {StatusCode}", response.StatusCode);
            }
            else
            {
                _logger.LogInformation("Synced session status for {SessionId} to API", status.SessionId);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error syncing session status to API");
        }
    }

    /// <summary>
    /// Sync target update to the API endpoint.
    /// </summary>
    private async Task SyncTargetUpdateToApiAsync(TargetProgressUpdateDto update)
    {
        if (_httpClientFactory == null)
        {
            _logger.LogDebug("No HTTP client factory - skipping API sync");
            return;
        }

        try
        {
            var client = _httpClientFactory.CreateClient("WebAPI");
            var response = await client.PostAsJsonAsync("/api/telescope-sync/target-update", update);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Failed to sync target update to API: {StatusCode}", response.StatusCode);
                // EnsureSuccessStatusCode throws HttpRequestException here. The catch below logs
                // it and rethrows, so ProcessUpdateFilesAsync counts the file as failed and does
                // not archive it.
                response.EnsureSuccessStatusCode();
            }
            else
            {
                _logger.LogInformation("Synced target update for {TargetName} to API", update.TargetName);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error syncing target update to API");
            throw;
        }
    }

    /// <summary>
    /// Sync session completion to the API endpoint.
    /// </summary>
    private async Task SyncSessionCompletionToApiAsync(SessionCompletionReportDto completion)
    {
        if (_httpClientFactory == null)
        {
            _logger.LogDebug("No HTTP client factory - skipping API sync");
            return;
        }

        try
        {
            var client = _httpClientFactory.CreateClient("WebAPI");
            var response = await client.PostAsJsonAsync("/api/telescope-sync/session-completion", completion);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Failed to sync session completion to API: {StatusCode}", response.StatusCode);
                // Same rethrow path as target updates: a non-success status leaves the completion
                // file in completed for the next poll.
                response.EnsureSuccessStatusCode();
            }
            else
            {
                _logger.LogInformation("Synced session completion for {SessionId} to API", completion.SessionId);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error syncing session completion to API");
            throw;
        }
    }

    /// <summary>
    /// Dispose of resources.
    /// </summary>
    public void Dispose()
    {
        // Releases the watcher and timer without taking the lock or clearing the fields.
        _fileWatcher?.Dispose();
        _pollingTimer?.Dispose();
    }
}
