/*
 * Declares sequencer log queries: one driven by a query DTO, one per license with an optional time
 * range and a take of 100 by default, and one for a single night.
 */
using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Client.Interfaces;

public interface ISequencerLogApiService
{
    Task<List<SequencerLogEntryDto>?> GetLogsAsync(SequencerLogQueryDto query);
    Task<List<SequencerLogEntryDto>?> GetClientLogsAsync(Guid clientLicenseId, DateTime? from = null, DateTime? to = null, int take = 100);
    Task<List<SequencerLogEntryDto>?> GetNightLogsAsync(Guid clientLicenseId, DateTime nightDate);
}
