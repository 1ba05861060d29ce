using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Client;

/// <summary>
/// Reads session execution logs by session, by client or by id.
/// </summary>
public interface ISessionExecutionApiService
{
    /// <summary>
    /// Loads all execution logs for a planning session.
    /// </summary>
    Task<List<SessionExecutionLogDto>> GetExecutionLogsBySessionAsync(Guid sessionId);

    /// <summary>
    /// Loads all execution logs for a client license.
    /// </summary>
    Task<List<SessionExecutionLogDto>> GetExecutionLogsByClientAsync(Guid clientLicenseId);

    /// <summary>
    /// Loads one execution log by id.
    /// </summary>
    Task<SessionExecutionLogDto?> GetExecutionLogByIdAsync(Guid id);
}
