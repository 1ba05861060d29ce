/*
 * Each method builds a route under the saved-filter path, sends one request through the injected
 * HttpClient, and reads the answer with one shared set of JSON options. Every method body runs
 * inside a try, and its catch logs and wraps whatever is thrown. That includes the
 * HttpRequestException from EnsureSuccessStatusCode and the InvalidOperationException raised for
 * an empty body, so the 404 results are the only failures that do not surface as
 * ApplicationException. The client, logger and options are set once in the constructor and never
 * change.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Blazor.Services.Api.Common.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.DSO;
using Shared.Model.Enums;

namespace Blazor.Services.Api.Common
{
    /// <summary>
    /// Saved filters of every page (deep-sky search, targets, community targets). It uses the same
    /// saved-filter routes as DeepSkyObjectSearchApiService, so both contracts see one set of
    /// filters. A 404 gives null (get, update) or false (delete); every other failure is logged and
    /// rethrown as ApplicationException with the original as InnerException.
    /// </summary>
    public class FilterApiService : IFilterApiService
    {
        /// <summary>
        /// Relative path, resolved against the BaseAddress of the injected HttpClient.
        /// </summary>
        private const string BaseUrl = "api/deepskyobjectsearch/saved-filters";

        private readonly HttpClient _httpClient;
        private readonly ILogger<FilterApiService> _logger;
        /// <summary>
        /// Built once per instance and used for every request body and every response, so both
        /// directions follow the same naming and enum rules.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions;

        public FilterApiService(HttpClient httpClient, ILogger<FilterApiService> logger)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Property names are matched regardless of case. JsonStringEnumConverter writes enums
            // inside the DTOs as their names and reads either names or numbers.
            _jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
            };
        }

        /// <inheritdoc/>
        public async Task<List<SavedFilterDto>> GetSavedFiltersAsync(QuickFilterType? filterType = null)
        {
            try
            {
                // The filter type goes as its integer value and is left out when null, so the
                // server returns the filters of every type.
                var url = filterType.HasValue ? $"{BaseUrl}?filterType={(int)filterType.Value}" : BaseUrl;

                var response = await _httpClient.GetAsync(url);
                response.EnsureSuccessStatusCode();

                var savedFilters = await response.Content.ReadFromJsonAsync<List<SavedFilterDto>>(_jsonOptions);
                // A body that deserializes to null gives an empty list rather than null.
                return savedFilters ?? new List<SavedFilterDto>();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting saved filters (FilterType: {FilterType})", filterType);
                throw new ApplicationException("Error getting saved filters", ex);
            }
        }

        /// <inheritdoc/>
        public async Task<SavedFilterDto?> GetSavedFilterAsync(Guid id)
        {
            try
            {
                var response = await _httpClient.GetAsync($"{BaseUrl}/{id}");
                // 404 is tested before EnsureSuccessStatusCode, so a missing filter returns null
                // instead of being thrown and wrapped by the catch.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    return null;
                }

                response.EnsureSuccessStatusCode();
                // This can still return null when the body is the JSON literal null.
                return await response.Content.ReadFromJsonAsync<SavedFilterDto>(_jsonOptions);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting saved filter {FilterId}", id);
                throw new ApplicationException("Error getting saved filter", ex);
            }
        }

        /// <inheritdoc/>
        public async Task<SavedFilterDto> CreateSavedFilterAsync(CreateSavedFilterDto request)
        {
            try
            {
                var response = await _httpClient.PostAsJsonAsync(BaseUrl, request, _jsonOptions);
                response.EnsureSuccessStatusCode();

                // An empty result is thrown inside the try, so it also reaches the caller as an
                // ApplicationException whose InnerException is this InvalidOperationException.
                return await response.Content.ReadFromJsonAsync<SavedFilterDto>(_jsonOptions)
                       ?? throw new InvalidOperationException("The server returned no saved filter");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating saved filter");
                throw new ApplicationException("Error creating saved filter", ex);
            }
        }

        /// <inheritdoc/>
        public async Task<SavedFilterDto> UpdateSavedFilterAsync(Guid id, UpdateSavedFilterDto request)
        {
            try
            {
                var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/{id}", request, _jsonOptions);
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    // Returned before EnsureSuccessStatusCode, so a missing filter does not go
                    // through the catch or get logged.
                    return null!;
                }

                response.EnsureSuccessStatusCode();
                return await response.Content.ReadFromJsonAsync<SavedFilterDto>(_jsonOptions)
                       ?? throw new InvalidOperationException("The server returned no saved filter");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating saved filter {FilterId}", id);
                throw new ApplicationException("Error updating saved filter", ex);
            }
        }

        /// <inheritdoc/>
        public async Task<bool> DeleteSavedFilterAsync(Guid id)
        {
            try
            {
                var response = await _httpClient.DeleteAsync($"{BaseUrl}/{id}");
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    // false means only that no filter with this id exists; every other error
                    // status is thrown.
                    return false;
                }

                response.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception ex)
            {
                // Wrapping here also catches the HttpRequestException from
                // EnsureSuccessStatusCode, so a 500, for example, arrives as ApplicationException.
                _logger.LogError(ex, "Error deleting saved filter {FilterId}", id);
                throw new ApplicationException("Error deleting saved filter", ex);
            }
        }
    }
}
