/*
 * Keeps a dashboard's per-client status current by folding partial status updates into a stored
 * ClientStatusDto, and by picking the newest relevant remote-command result to show.
 * MergeClientStatus changes the existing object in place and treats null or empty update fields as
 * "no news". HasStatusChanges compares the same pair of objects on a subset of fields. Because
 * merging overwrites most compared fields, HasStatusChanges only sees those differences if it runs
 * before the merge. GetLastOperationResult filters a command history with IsTrackedOperation,
 * labels the winner with GetOperationName and returns it as an OperationResult.
 */
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Client;

namespace Blazor.Services.Core.Scheduler;

/// <summary>
/// Holds no status of its own: every method reads or changes only the objects passed in.
/// </summary>
public class SchedulerDashboardStateService
{
    private readonly ILogger<SchedulerDashboardStateService> _logger;

    public SchedulerDashboardStateService(ILogger<SchedulerDashboardStateService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Merges an incoming status update into the existing status, preserving existing values
    /// where the update carries none.
    /// </summary>
    public void MergeClientStatus(ClientStatusDto existing, ClientStatusDto update)
    {
        // Always update these critical fields
        existing.IsOnline = update.IsOnline;
        // IsOnline and State are copied unconditionally, but a null heartbeat keeps the stored
        // one. An update without a heartbeat can therefore still flip the client offline without
        // losing the last known heartbeat time.
        existing.LastHeartbeat = update.LastHeartbeat ?? existing.LastHeartbeat;
        existing.State = update.State;

        // Update fields only if they have values in update
        if (update.CurrentTargetId != null) existing.CurrentTargetId = update.CurrentTargetId;
        // Strings are skipped when null or empty and nullable values when null. Apart from the
        // unconditional fields and the scheduler group below, this method can replace a stored
        // value but never clear it.
        if (!string.IsNullOrEmpty(update.CurrentFilter)) existing.CurrentFilter = update.CurrentFilter;
        if (update.ExposureProgress != null)
            existing.ExposureProgress = update.ExposureProgress;
        if (update.ExposuresCompleted != null) existing.ExposuresCompleted = update.ExposuresCompleted;
        if (update.ExposuresPlanned != null) existing.ExposuresPlanned = update.ExposuresPlanned;

        // Device connections
        if (update.IsCameraConnected != null) existing.IsCameraConnected = update.IsCameraConnected;
        // Connection flags are nullable booleans: an explicit false is copied and marks the device
        // disconnected, while null leaves the stored flag unchanged.
        if (update.IsTelescopeConnected != null) existing.IsTelescopeConnected = update.IsTelescopeConnected;
        if (update.IsFocuserConnected != null) existing.IsFocuserConnected = update.IsFocuserConnected;
        if (update.IsFilterWheelConnected != null) existing.IsFilterWheelConnected = update.IsFilterWheelConnected;
        if (update.IsGuiderConnected != null) existing.IsGuiderConnected = update.IsGuiderConnected;
        if (update.IsRotatorConnected != null) existing.IsRotatorConnected = update.IsRotatorConnected;
        if (update.IsWeatherConnected != null) existing.IsWeatherConnected = update.IsWeatherConnected;
        if (update.IsFlatPanelConnected != null) existing.IsFlatPanelConnected = update.IsFlatPanelConnected;
        if (update.IsSafetyMonitorConnected != null) existing.IsSafetyMonitorConnected = update.IsSafetyMonitorConnected;

        // Camera
        if (update.CameraTemperature != null) existing.CameraTemperature = update.CameraTemperature;
        if (update.CameraTargetTemperature != null) existing.CameraTargetTemperature = update.CameraTargetTemperature;
        if (update.CoolerPower != null) existing.CoolerPower = update.CoolerPower;
        if (update.IsCoolerOn != null) existing.IsCoolerOn = update.IsCoolerOn;
        if (update.CameraBinning != null) existing.CameraBinning = update.CameraBinning;

        // Focuser
        if (update.FocuserPosition != null) existing.FocuserPosition = update.FocuserPosition;
        if (update.FocuserTemperature != null) existing.FocuserTemperature = update.FocuserTemperature;

        // Guiding
        if (update.IsGuiding != null) existing.IsGuiding = update.IsGuiding;
        if (update.GuidingRaRms != null) existing.GuidingRaRms = update.GuidingRaRms;
        if (update.GuidingDecRms != null) existing.GuidingDecRms = update.GuidingDecRms;
        if (update.GuidingRmsArcsec != null) existing.GuidingRmsArcsec = update.GuidingRmsArcsec;

        // Mount
        if (update.IsTracking != null) existing.IsTracking = update.IsTracking;
        if (update.MountAltitude != null) existing.MountAltitude = update.MountAltitude;
        if (update.MountAzimuth != null) existing.MountAzimuth = update.MountAzimuth;
        if (update.MountRightAscension != null) existing.MountRightAscension = update.MountRightAscension;
        if (update.MountDeclination != null) existing.MountDeclination = update.MountDeclination;
        if (update.IsParked != null) existing.IsParked = update.IsParked;
        if (update.IsSlewing != null) existing.IsSlewing = update.IsSlewing;
        if (update.IsMeridianFlipping != null) existing.IsMeridianFlipping = update.IsMeridianFlipping;
        if (!string.IsNullOrEmpty(update.MountTrackingRate)) existing.MountTrackingRate = update.MountTrackingRate;

        // Rotator
        if (update.RotatorAngle != null) existing.RotatorAngle = update.RotatorAngle;

        // Focuser moving state
        if (update.IsFocuserMoving != null) existing.IsFocuserMoving = update.IsFocuserMoving;

        // Exposure real-time tracking
        if (update.IsExposing != null) existing.IsExposing = update.IsExposing;
        if (update.ExposureDurationSeconds != null) existing.ExposureDurationSeconds = update.ExposureDurationSeconds;
        if (update.ExposureElapsedSeconds != null) existing.ExposureElapsedSeconds = update.ExposureElapsedSeconds;
        if (!string.IsNullOrEmpty(update.SelectedFilter)) existing.SelectedFilter = update.SelectedFilter;

        // Flat panel real-time state
        if (update.FlatPanelLightOn != null) existing.FlatPanelLightOn = update.FlatPanelLightOn;
        if (update.FlatPanelBrightness != null) existing.FlatPanelBrightness = update.FlatPanelBrightness;
        if (!string.IsNullOrEmpty(update.FlatPanelCoverState)) existing.FlatPanelCoverState = update.FlatPanelCoverState;

        // Safety/Weather
        if (update.IsSafe != null) existing.IsSafe = update.IsSafe;
        if (update.WeatherTemperature != null) existing.WeatherTemperature = update.WeatherTemperature;
        if (update.WeatherHumidity != null) existing.WeatherHumidity = update.WeatherHumidity;
        if (update.WeatherDewPoint != null) existing.WeatherDewPoint = update.WeatherDewPoint;
        if (update.WeatherCloudCover != null) existing.WeatherCloudCover = update.WeatherCloudCover;
        if (update.WeatherSkyQuality != null) existing.WeatherSkyQuality = update.WeatherSkyQuality;

        // Sequence status
        if (update.IsSequenceRunning != null) existing.IsSequenceRunning = update.IsSequenceRunning;
        if (!string.IsNullOrEmpty(update.SequenceName)) existing.SequenceName = update.SequenceName;
        // This check uses IsNullOrWhiteSpace, unlike the IsNullOrEmpty check on SequenceName, so a
        // whitespace-only folder is also ignored.
        if (!string.IsNullOrWhiteSpace(update.SequenceFilesFolder))
            existing.SequenceFilesFolder = update.SequenceFilesFolder;
        // Any non-null list replaces the stored one, even an empty list. This differs from the
        // history collections further down, which need at least one element.
        if (update.AvailableSequenceFiles != null) existing.AvailableSequenceFiles = update.AvailableSequenceFiles;
        if (update.SequenceTree != null) existing.SequenceTree = update.SequenceTree;
        // The scheduler fields are taken as one group, and only when the update sets the flag to
        // true. Inside the group, even null values overwrite the stored ones. A false or null flag
        // changes nothing here, and the stored flag is never reset to false.
        if (update.HasSchedulerCompatibilityContext == true)
        {
            existing.HasSchedulerCompatibilityContext = true;
            existing.DefaultSchedulerConfigurationId = update.DefaultSchedulerConfigurationId;
            existing.DefaultSchedulerConfigurationName = update.DefaultSchedulerConfigurationName;
            existing.SchedulerCompatibilitySummary = update.SchedulerCompatibilitySummary;
            existing.SchedulerCompatibilityDetails = update.SchedulerCompatibilityDetails;
            existing.SchedulerCompatibilityMinimumPluginVersion = update.SchedulerCompatibilityMinimumPluginVersion;
            existing.IsSchedulerCompatibilityVersionUnknown = update.IsSchedulerCompatibilityVersionUnknown;
        }

        // Current operation: Preserve for "Waiting" states, otherwise set if provided
        if (update.State == ClientState.Waiting)
        {
            // Preserve only if it contains "wait" (from heartbeat)
            if (!string.IsNullOrWhiteSpace(update.CurrentOperation) &&
                update.CurrentOperation.Contains("wait", StringComparison.OrdinalIgnoreCase))
            {
                // For example, Waiting with "Waiting 5 min" keeps that text. Waiting with
                // "Slewing" or with blank text clears the stored operation instead.
                existing.CurrentOperation = update.CurrentOperation;
            }
            else
            {
                // Don't preserve - let the badge handle "Waiting" display
                existing.CurrentOperation = null;
            }
        }
        // Always update if incoming has value
        else if (!string.IsNullOrWhiteSpace(update.CurrentOperation))
        {
            // Outside the Waiting state, any non-blank operation text replaces the stored text.
            existing.CurrentOperation = update.CurrentOperation;
        }
        // Clear for other states; for the listed states clear only when the sequence is reported as not running
        else if (update.State is not (ClientState.Idle
                  or ClientState.Disconnected or ClientState.Online or ClientState.Exposing
                  or ClientState.Preparing or ClientState.Finishing or ClientState.Error or ClientState.Planning
                  or ClientState.ShuttingDown
                 ) ||
                 update.IsSequenceRunning == false)
        {
            // Reached only with blank operation text and a state other than Waiting. For a state
            // outside the listed group, the text is always cleared. For a listed state such as
            // Exposing, it is cleared only when IsSequenceRunning is explicitly false; true or
            // null keep the previous text.
            existing.CurrentOperation = null;
        }

        // Image history (don't overwrite with empty/null)
        if (update.ImageHistory?.Any() == true)
        {
            // A null or empty incoming history keeps the stored history, so a status update
            // without images does not wipe the list.
            existing.ImageHistory = update.ImageHistory;
        }

        // Last image (only update if provided)
        if (!string.IsNullOrEmpty(update.LastImageThumbnail))
            existing.LastImageThumbnail = update.LastImageThumbnail;
        // Thumbnail and time are checked separately, so an update may refresh one without the
        // other.
        if (update.LastImageTime != null) existing.LastImageTime = update.LastImageTime;

        // Autofocus & Plate Solve (preserve if update doesn't have new data)
        if (update.LastAutofocusReport != null)
            existing.LastAutofocusReport = update.LastAutofocusReport;
        if (update.LastPlateSolveReport != null)
            existing.LastPlateSolveReport = update.LastPlateSolveReport;
        // Histories follow the same rule as ImageHistory: they are replaced only by a collection
        // with at least one item.
        if (update.AutofocusHistory?.Any() == true)
            existing.AutofocusHistory = update.AutofocusHistory;
        if (update.PlateSolveHistory?.Any() == true)
            existing.PlateSolveHistory = update.PlateSolveHistory;
    }

    /// <summary>
    /// Only the fields listed below count. An update that differs only in, for example, mount
    /// position, focuser position, weather or image data returns false. Any new heartbeat value
    /// makes the result true. Nullable comparisons treat null and a value as different. As in the
    /// merge, the scheduler fields are compared only when the update flags that context.
    /// </summary>
    public bool HasStatusChanges(ClientStatusDto existing, ClientStatusDto update)
    {
        // Check if any significant field has changed
        return existing.IsOnline != update.IsOnline ||
               existing.LastHeartbeat != update.LastHeartbeat ||
               existing.State != update.State ||
               existing.CurrentTargetId != update.CurrentTargetId ||
               existing.ExposuresCompleted != update.ExposuresCompleted ||
               existing.IsCameraConnected != update.IsCameraConnected ||
               existing.CameraTemperature != update.CameraTemperature ||
               existing.CameraTargetTemperature != update.CameraTargetTemperature ||
               existing.CoolerPower != update.CoolerPower ||
               existing.IsCoolerOn != update.IsCoolerOn ||
               existing.IsTelescopeConnected != update.IsTelescopeConnected ||
               existing.IsMeridianFlipping != update.IsMeridianFlipping ||
               existing.IsFocuserConnected != update.IsFocuserConnected ||
               existing.IsGuiderConnected != update.IsGuiderConnected ||
               existing.IsTracking != update.IsTracking ||
               existing.IsGuiding != update.IsGuiding ||
               existing.GuidingRaRms != update.GuidingRaRms ||
               existing.GuidingDecRms != update.GuidingDecRms ||
               existing.GuidingRmsArcsec != update.GuidingRmsArcsec ||
               existing.IsExposing != update.IsExposing ||
               existing.IsSequenceRunning != update.IsSequenceRunning ||
               existing.SequenceName != update.SequenceName ||
               (update.HasSchedulerCompatibilityContext == true
                && (existing.DefaultSchedulerConfigurationId != update.DefaultSchedulerConfigurationId
                    || existing.DefaultSchedulerConfigurationName != update.DefaultSchedulerConfigurationName
                    || existing.SchedulerCompatibilitySummary != update.SchedulerCompatibilitySummary
                    || existing.SchedulerCompatibilityDetails != update.SchedulerCompatibilityDetails
                    || existing.SchedulerCompatibilityMinimumPluginVersion != update.SchedulerCompatibilityMinimumPluginVersion
                    || existing.IsSchedulerCompatibilityVersionUnknown != update.IsSchedulerCompatibilityVersionUnknown));
    }

    /// <summary>
    /// Finds, for one client, the newest Completed and the newest Failed tracked command finished
    /// within the last 30 minutes of UTC time. The later of the two is returned, and ties go to the
    /// success. Commands without CompletedAt are ignored.
    /// </summary>
    public OperationResult? GetLastOperationResult(IEnumerable<RemoteCommandDto>? commandHistory, Guid clientLicenseId)
    {
        // An empty history passes through and ends with both queries finding nothing, which gives
        // null below.
        if (commandHistory == null)
            return null;

        // Find most recent tracked operation result
        var recentSuccess = commandHistory
            .Where(c => c.ClientLicenseId == clientLicenseId &&
                        c.Status == RemoteCommandStatus.Completed &&
                        IsTrackedOperation(c.CommandType) &&
                        c.CompletedAt.HasValue &&
                        (DateTime.UtcNow - c.CompletedAt.Value).TotalMinutes < 30) // Only show recent results (30 min)
            .OrderByDescending(c => c.CompletedAt)
            .FirstOrDefault();

        // This query mirrors the success query with Failed status, so both candidates come from
        // the same time window and client.
        var recentFailure = commandHistory
            .Where(c => c.ClientLicenseId == clientLicenseId &&
                        c.Status == RemoteCommandStatus.Failed &&
                        IsTrackedOperation(c.CommandType) &&
                        c.CompletedAt.HasValue &&
                        (DateTime.UtcNow - c.CompletedAt.Value).TotalMinutes < 30)
            .OrderByDescending(c => c.CompletedAt)
            .FirstOrDefault();

        // A recent success is shown unless a newer failure exists; on equal times the success wins
        if (recentSuccess != null &&
            (recentFailure == null || recentSuccess.CompletedAt >= recentFailure.CompletedAt))
        {
            // A null ResultMessage falls back to "Completed". For example, a success at 10:05
            // against a failure at 10:02 is returned here; equal times also land here.
            return new OperationResult
            {
                Type = GetOperationName(recentSuccess.CommandType),
                Success = true,
                Message = recentSuccess.ResultMessage ?? "Completed",
                Time = recentSuccess.CompletedAt ?? DateTime.UtcNow
            };
        }

        // Reached when the last half hour holds no success, or when its newest failure is later
        // than its newest success.
        if (recentFailure != null &&
            (recentSuccess == null || recentFailure.CompletedAt > recentSuccess.CompletedAt))
        {
            // With a success at 10:05 and a failure at 10:10, this branch returns the failure; a
            // null ResultMessage becomes "Failed".
            return new OperationResult
            {
                Type = GetOperationName(recentFailure.CommandType),
                Success = false,
                Message = recentFailure.ResultMessage ?? "Failed",
                Time = recentFailure.CompletedAt ?? DateTime.UtcNow
            };
        }

        // Reached when the history holds no Completed or Failed tracked command for this client
        // within 30 minutes.
        return null;
    }

    /// <summary>
    /// Only these five command types count as tracked; every other type is left out of
    /// GetLastOperationResult.
    /// </summary>
    public bool IsTrackedOperation(RemoteCommandType type)
    {
        return type == RemoteCommandType.StartAutofocus ||
               type == RemoteCommandType.PlateSolveRemote ||
               type == RemoteCommandType.SolveSyncRemote ||
               type == RemoteCommandType.CenterRemote ||
               type == RemoteCommandType.SlewAndCenterRemote;
    }

    /// <summary>
    /// Gives display labels for the five tracked types. Any other value falls back to its enum
    /// member name via ToString.
    /// </summary>
    public string GetOperationName(RemoteCommandType type)
    {
        return type switch
        {
            RemoteCommandType.StartAutofocus => "Autofocus",
            RemoteCommandType.PlateSolveRemote => "Plate Solve",
            RemoteCommandType.SolveSyncRemote => "Solve+Sync",
            RemoteCommandType.CenterRemote => "Center",
            RemoteCommandType.SlewAndCenterRemote => "Slew+Center",
            _ => type.ToString()
        };
    }

    /// <summary>
    /// Result shape returned by GetLastOperationResult. Type carries the display label from
    /// GetOperationName rather than the enum value, and strings default to empty.
    /// </summary>
    public class OperationResult
    {
        public bool Success { get; set; }
        public string Type { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        /// <summary>
        /// Set from the chosen command's CompletedAt.
        /// </summary>
        public DateTime Time { get; set; }
    }
}
