/*
 * Declares remote-control calls per client license: status reads, sending, cancelling and deleting
 * commands, command history, setting the current filter manually, auto-stretching a thumbnail, and
 * weather, guiding and sequence snapshots.
 */
using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Client.Interfaces;

public interface IRemoteCommandApiService
{
    Task<List<ClientStatusDto>?> GetClientsStatusAsync();
    /// <summary>
    /// The Lite variant has the same signature and return type as GetClientsStatusAsync.
    /// </summary>
    Task<List<ClientStatusDto>?> GetClientsStatusLiteAsync();
    Task<ClientStatusDto?> GetClientStatusAsync(Guid clientLicenseId);
    Task<RemoteCommandDto?> SendCommandAsync(CreateRemoteCommandDto command);
    Task<bool> SetManualCurrentFilterAsync(SetManualCurrentFilterDto request);
    Task<List<RemoteCommandDto>?> GetCommandHistoryAsync(Guid clientLicenseId, int take = 50);
    /// <summary>
    /// Mirrors GetCommandHistoryAsync, including the default take of 50.
    /// </summary>
    Task<List<RemoteCommandDto>?> GetCommandHistoryLiteAsync(Guid clientLicenseId, int take = 50);
    Task<RemoteCommandDto?> GetCommandAsync(Guid commandId);
    Task<RemoteCommandDto?> CancelCommandAsync(Guid commandId);
    Task<bool> DeleteCommandAsync(Guid commandId);
    /// <summary>
    /// Takes the thumbnail as a base64 string and returns a nullable string.
    /// </summary>
    Task<string?> GetAutoStretchedImageAsync(string thumbnailBase64);
    /// <summary>
    /// Weather history is requested in hours, 12 by default. Guiding history is requested in
    /// minutes, 5 by default.
    /// </summary>
    Task<List<WeatherDataPointDto>> GetWeatherHistoryAsync(Guid clientLicenseId, int hours = 12);
    Task<List<GuidingHistoryPointDto>> GetGuidingHistoryAsync(Guid clientLicenseId, int minutes = 5);
    Task<ClientStatusDto?> GetClientSequenceSnapshotAsync(Guid clientLicenseId);
}
