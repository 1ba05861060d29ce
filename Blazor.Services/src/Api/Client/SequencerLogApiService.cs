/*
 * Fetches sequencer log entries for one client license. It builds a query string from optional
 * filters plus paging values. Both convenience overloads funnel into GetLogsAsync: the night
 * overload computes an evening-to-morning window and delegates to the client overload, which fills
 * a query object. Any failure is logged and reported as null instead of an exception, so callers
 * must treat null as "could not load".
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Blazor.Services.Api.Client.Interfaces;
using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Client;

public class SequencerLogApiService : ISequencerLogApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SequencerLogApiService> _logger;

    public SequencerLogApiService(
        HttpClient httpClient,
        ILogger<SequencerLogApiService> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<List<SequencerLogEntryDto>?> GetLogsAsync(SequencerLogQueryDto query)
    {
        try
        {
            // Each filter is added only when set, and every value is URL-escaped.
            var queryParams = new List<string>();
            if (query.FromDate.HasValue)
                queryParams.Add($"from={Uri.EscapeDataString(query.FromDate.Value.ToString("O"))}");
            if (query.ToDate.HasValue)
                queryParams.Add($"to={Uri.EscapeDataString(query.ToDate.Value.ToString("O"))}");
            if (query.SinceTimestamp.HasValue)
                queryParams.Add($"sinceTimestamp={Uri.EscapeDataString(query.SinceTimestamp.Value.ToString("O"))}");
            if (query.MinLevel.HasValue)
                queryParams.Add($"minLevel={Uri.EscapeDataString(((int)query.MinLevel.Value).ToString())}");
            if (!string.IsNullOrEmpty(query.Category))
                queryParams.Add($"category={Uri.EscapeDataString(query.Category)}");
            // take and skip are always appended, so the "?" below is always added.
            queryParams.Add($"take={Uri.EscapeDataString(query.Take.ToString())}");
            queryParams.Add($"skip={Uri.EscapeDataString(query.Skip.ToString())}");

            var url = $"api/sequencer-logs/{query.ClientLicenseId}";
            if (queryParams.Any()) url += "?" + string.Join("&", queryParams);

            // GetFromJsonAsync throws on a non-success status. That exception lands in the catch
            // and becomes null.
            return await _httpClient.GetFromJsonAsync<List<SequencerLogEntryDto>>(url);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting sequencer logs");
            // Every exception, including cancellation, is swallowed here. Null thus covers both
            // transport and server errors.
            return null;
        }
    }

    public async Task<List<SequencerLogEntryDto>?> GetClientLogsAsync(
        Guid clientLicenseId,
        DateTime? from = null,
        DateTime? to = null,
        int take = 100)
    {
        // Fields not set here, such as Skip, MinLevel and Category, keep the query object's
        // defaults.
        var query = new SequencerLogQueryDto
        {
            ClientLicenseId = clientLicenseId,
            FromDate = from,
            ToDate = to,
            Take = take
        };
        return await GetLogsAsync(query);
    }

    public async Task<List<SequencerLogEntryDto>?> GetNightLogsAsync(
        Guid clientLicenseId,
        DateTime nightDate)
    {
        // Night runs from 6 PM to 6 AM
        var from = nightDate.Date.AddHours(18);
        // .Date drops the time of day, so a nightDate at 14:30 still yields 18:00 that day through
        // 06:00 the next day, a 12-hour window.
        var to = nightDate.Date.AddDays(1).AddHours(6);

        // The take is raised from the default 100 to 500 to cover the longer window.
        return await GetClientLogsAsync(clientLicenseId, from, to, 500);
    }
}
