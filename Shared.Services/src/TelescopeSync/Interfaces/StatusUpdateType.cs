namespace Shared.Services.TelescopeSync.Interfaces;

/// <summary>
/// Kind of status update reported by telescope software
/// </summary>
public enum StatusUpdateType
{
    /// <summary>
    /// Explicit values keep the meaning of stored or exchanged status codes stable.
    /// </summary>
    Heartbeat = 0,
    SessionStatus = 1,
    TargetProgress = 2,
    SessionCompletion = 3,
}
