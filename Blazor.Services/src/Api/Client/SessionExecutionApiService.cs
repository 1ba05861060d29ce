/*
 * Fetches session execution logs from a web API through the injected HttpClient: all logs of one
 * session, all logs of one client license, or one log by id. The relative request paths resolve
 * against the client's base address. A non-success status code becomes an empty list or null
 * instead of an exception.
 */
using Shared.Model.DTO.Client;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Blazor.Services.Api.Client
{
    public class SessionExecutionApiService : ISessionExecutionApiService
    {
        private readonly HttpClient _httpClient;

        public SessionExecutionApiService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<List<SessionExecutionLogDto>> GetExecutionLogsBySessionAsync(Guid sessionId)
        {
            var response = await _httpClient.GetAsync($"api/client/sessions/{sessionId}/logs");

            // A failed status code gives the same empty list as a session with no logs, so callers
            // cannot tell the two apart.
            if (!response.IsSuccessStatusCode)
            {
                return new List<SessionExecutionLogDto>();
            }

            // A JSON body of literal null deserializes to null, so the fallback keeps the result
            // non-null.
            return await response.Content.ReadFromJsonAsync<List<SessionExecutionLogDto>>()
                ?? new List<SessionExecutionLogDto>();
        }

        public async Task<List<SessionExecutionLogDto>> GetExecutionLogsByClientAsync(Guid clientLicenseId)
        {
            var response = await _httpClient.GetAsync($"api/client/execution-logs/client/{clientLicenseId}");

            if (!response.IsSuccessStatusCode)
            {
                return new List<SessionExecutionLogDto>();
            }

            return await response.Content.ReadFromJsonAsync<List<SessionExecutionLogDto>>()
                ?? new List<SessionExecutionLogDto>();
        }

        public async Task<SessionExecutionLogDto?> GetExecutionLogByIdAsync(Guid id)
        {
            var response = await _httpClient.GetAsync($"api/client/execution-logs/{id}");

            if (!response.IsSuccessStatusCode)
            {
                // Null covers not-found and every other non-success status alike.
                return null;
            }

            return await response.Content.ReadFromJsonAsync<SessionExecutionLogDto>();
        }
    }
}
