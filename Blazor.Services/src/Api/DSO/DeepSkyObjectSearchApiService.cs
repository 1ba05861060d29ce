/*
 * Wraps an HTTP API for deep sky object search, lookup lists, display data, saved filters and
 * batched chart data. Each method builds a relative URL, sends one request through the injected
 * HttpClient and deserializes the JSON reply. The only shared state is the client, the logger and
 * one set of JSON options fixed in the constructor. Failures are logged and rethrown as
 * ApplicationException with the original as inner exception, while several endpoints turn a 404
 * into null, false or an empty dictionary instead. SearchNearbyAsync builds a search filter and
 * sends it through SearchDeepSkyObjectsAsync.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Blazor.Services.Api.DSO.Interfaces;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Astro;
using Shared.Model.Enums;

namespace Blazor.Services.Api.DSO
{
    /// <summary>
    /// Implementation of the Deep Sky Object Search API service
    /// </summary>
    public class DeepSkyObjectSearchApiService : IDeepSkyObjectSearchApiService
    {
        /// <summary>
        /// Every path used below is relative, so this client must have a BaseAddress set before any
        /// call is made.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly ILogger<DeepSkyObjectSearchApiService> _logger;
        /// <summary>
        /// Property names match regardless of case, and enums are read and written as their names
        /// rather than numbers. It is built once and used by most read calls and by the
        /// saved-filter request bodies.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeepSkyObjectSearchApiService"/> class
        /// </summary>
        /// <param name="httpClient">The HTTP client</param>
        /// <param name="logger">The logger</param>
        public DeepSkyObjectSearchApiService(
            HttpClient httpClient,
            ILogger<DeepSkyObjectSearchApiService> logger)
        {
            // Null arguments fail at construction, so later calls can use both fields without
            // checks.
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Configure JSON serialization options
            _jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
            };
        }

        /// <inheritdoc/>
        public async Task<DeepSkyObjectSearchResponseDto> SearchDeepSkyObjectsAsync(
            DeepSkyObjectSearchFilterDto filterDto,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // A null filter is logged with placeholder text and is still posted as the request
                // body.
                _logger.LogInformation("Searching deep sky objects with filter: {SearchTerm}",
                    filterDto?.SearchTerm ?? "No search term");
                // The body is serialized by PostAsJsonAsync with its web defaults (camelCase
                // names, enums as numbers), not with _jsonOptions.
                var response = await _httpClient.PostAsJsonAsync(
                    "api/DeepSkyObjectSearch/search",
                    filterDto);

                // Any non-2xx status throws HttpRequestException here, which the first catch turns
                // into an ApplicationException that carries the HTTP message.
                response.EnsureSuccessStatusCode();

                var responseData = await response.Content.ReadFromJsonAsync<DeepSkyObjectSearchResponseDto>(
                    _jsonOptions, cancellationToken);

                _logger.LogInformation("Found {Count} deep sky objects matching the criteria",
                    responseData.TotalCount);

                return responseData;
            }
            catch (HttpRequestException ex)
            {
                // Transport and status errors get the HTTP message appended. JSON errors and
                // cancellation go to the general catch below, so a cancelled call also surfaces as
                // ApplicationException rather than OperationCanceledException.
                _logger.LogError(ex, "HTTP error searching deep sky objects: {Message}", ex.Message);
                throw new ApplicationException($"Error searching deep sky objects: {ex.Message}", ex);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error searching deep sky objects");
                throw new ApplicationException("Error searching deep sky objects", ex);
            }
        }

        /// <inheritdoc/>
        public async Task<DeepSkyObjectDto?> GetDeepSkyObjectByIdAsync(
            int id,
            CancellationToken cancellationToken = default)
        {
            try
            {
                _logger.LogInformation("Getting deep sky object with ID: {Id}", id);

                // The ID is placed in the path unchanged, so zero or negative values are sent as
                // they are.
                var response = await _httpClient.GetAsync($"api/DeepSkyObjectSearch/{id}", cancellationToken);

                // The 404 check runs before EnsureSuccessStatusCode, so a missing ID yields null
                // instead of an exception. Every other error code still throws.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    _logger.LogWarning("Deep sky object with ID {Id} not found", id);
                    return null;
                }

                response.EnsureSuccessStatusCode();

                var deepSkyObject = await response.Content.ReadFromJsonAsync<DeepSkyObjectDto>(
                    _jsonOptions, cancellationToken);

                // This can be null when the response body is the JSON literal null.
                return deepSkyObject;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "HTTP error getting deep sky object with ID {Id}: {Message}", id, ex.Message);
                throw new ApplicationException($"Error getting deep sky object with ID {id}: {ex.Message}", ex);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting deep sky object with ID {Id}", id);
                throw new ApplicationException($"Error getting deep sky object with ID {id}", ex);
            }
        }

        /// <inheritdoc/>
        public async Task<List<string>> GetConstellationsAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                _logger.LogInformation("Getting list of constellations");

                // Constellations, object types and catalogs are all fetched the same way: a GET, a
                // status check, then a list of strings read with _jsonOptions.
                var response = await _httpClient.GetAsync("api/DeepSkyObjectSearch/constellations", cancellationToken);

                response.EnsureSuccessStatusCode();

                var constellations = await response.Content.ReadFromJsonAsync<List<string>>(
                    _jsonOptions, cancellationToken);

                _logger.LogInformation("Retrieved {Count} constellations", constellations.Count);

                return constellations;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "HTTP error getting constellations: {Message}", ex.Message);
                throw new ApplicationException($"Error getting constellations: {ex.Message}", ex);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting constellations");
                throw new ApplicationException("Error getting constellations", ex);
            }
        }

        /// <inheritdoc/>
        public async Task<List<string>> GetObjectTypesAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                _logger.LogInformation("Getting list of object types");

                var response = await _httpClient.GetAsync("api/DeepSkyObjectSearch/objecttypes", cancellationToken);

                response.EnsureSuccessStatusCode();

                var objectTypes = await response.Content.ReadFromJsonAsync<List<string>>(
                    _jsonOptions, cancellationToken);

                _logger.LogInformation("Retrieved {Count} object types", objectTypes.Count);

                return objectTypes;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "HTTP error getting object types: {Message}", ex.Message);
                throw new ApplicationException($"Error getting object types: {ex.Message}", ex);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting object types");
                throw new ApplicationException("Error getting object types", ex);
            }
        }

        /// <inheritdoc/>
        public async Task<List<string>> GetCatalogsAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                _logger.LogInformation("Getting list of catalogs");

                var response = await _httpClient.GetAsync("api/DeepSkyObjectSearch/catalogs", cancellationToken);

                response.EnsureSuccessStatusCode();

                var catalogs = await response.Content.ReadFromJsonAsync<List<string>>(
                    _jsonOptions, cancellationToken);

                _logger.LogInformation("Retrieved {Count} catalogs", catalogs.Count);

                return catalogs;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "HTTP error getting catalogs: {Message}", ex.Message);
                throw new ApplicationException($"Error getting catalogs: {ex.Message}", ex);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting catalogs");
                throw new ApplicationException("Error getting catalogs", ex);
            }
        }

        /// <inheritdoc/>
        public async Task<List<ConstellationDisplayDto>> GetConstellationsDisplayAsync(
            CancellationToken cancellationToken = default)
        {
            try
            {
                _logger.LogInformation("Getting constellation display data from API");

                var response = await _httpClient.GetAsync("api/deepskyobjectsearch/constellations-display");
                response.EnsureSuccessStatusCode();

                // The body is read as a string and then deserialized with _jsonOptions. A JSON
                // null body gives a null list, which is returned as is and logged as 0.
                var content = await response.Content.ReadAsStringAsync();
                var constellations = System.Text.Json.JsonSerializer.Deserialize<List<ConstellationDisplayDto>>(content, _jsonOptions);

                _logger.LogInformation("Successfully retrieved {Count} constellation display items", constellations?.Count ?? 0);
                return constellations;
            }
            catch (Exception ex)
            {
                // A single catch handles HTTP, JSON and other errors alike, so the wrapped message
                // carries no HTTP detail.
                _logger.LogError(ex, "Error getting constellation display data");
                throw new ApplicationException("Error getting constellation display data", ex);
            }
        }

        /// <inheritdoc/>
        public async Task<List<ObjectTypeDisplayDto>> GetObjectTypesDisplayAsync(bool baseTypesOnly = false)
        {
            try
            {
                _logger.LogInformation("Getting object type display data from API (baseTypesOnly: {BaseTypesOnly})", baseTypesOnly);

                // The bool is formatted by interpolation, so true produces ?baseTypesOnly=True.
                var url = $"api/deepskyobjectsearch/object-types-display?baseTypesOnly={baseTypesOnly}";
                var response = await _httpClient.GetAsync(url);
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var objectTypes = System.Text.Json.JsonSerializer.Deserialize<List<ObjectTypeDisplayDto>>(content, _jsonOptions);

                _logger.LogInformation("Successfully retrieved {Count} object type display items", objectTypes?.Count ?? 0);
                return objectTypes;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting object type display data");
                throw new ApplicationException("Error getting object type display data", ex);
            }
        }

        /// <inheritdoc/>
        public async Task<List<SavedFilterDto>> GetSavedFiltersAsync(QuickFilterType? filterType = null)
        {
            try
            {
                _logger.LogInformation($"Getting saved filters from API (FilterType: {filterType})");

                var url = "api/deepskyobjectsearch/saved-filters";
                // Without a filter type, the query string is left off entirely.
                if (filterType.HasValue)
                {
                    // The enum is sent as its underlying integer rather than its name. For
                    // example, a member whose value is 2 produces ?filterType=2.
                    url += $"?filterType={(int)filterType.Value}";
                }

                var response = await _httpClient.GetAsync(url);
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var savedFilters = System.Text.Json.JsonSerializer.Deserialize<List<SavedFilterDto>>(content, _jsonOptions);

                _logger.LogInformation("Successfully retrieved {Count} saved filters", savedFilters?.Count ?? 0);
                return savedFilters;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting saved filters");
                throw new ApplicationException("Error getting saved filters", ex);
            }
        }

        /// <inheritdoc/>
        public async Task<SavedFilterDto?> GetSavedFilterAsync(Guid id)
        {
            try
            {
                _logger.LogInformation("Getting saved filter {FilterId} from API", id);

                var response = await _httpClient.GetAsync($"api/deepskyobjectsearch/saved-filters/{id}");

                // A 404 returns null without a warning log, unlike GetDeepSkyObjectByIdAsync.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    return null;
                }

                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var savedFilter = System.Text.Json.JsonSerializer.Deserialize<SavedFilterDto>(content, _jsonOptions);

                _logger.LogInformation("Successfully retrieved saved filter {FilterId}", id);
                return savedFilter;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting saved filter {FilterId}", id);
                throw new ApplicationException($"Error getting saved filter", ex);
            }
        }

        /// <inheritdoc/>
        public async Task<SavedFilterDto?> CreateSavedFilterAsync(CreateSavedFilterDto request)
        {
            try
            {
                _logger.LogInformation("Creating saved filter '{FilterName}' via API", request.Name);

                // Serialized with _jsonOptions, so enums go out as names. Property names keep
                // their declared casing, because no naming policy is set.
                var json = System.Text.Json.JsonSerializer.Serialize(request, _jsonOptions);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                var response = await _httpClient.PostAsync("api/deepskyobjectsearch/saved-filters", content);
                response.EnsureSuccessStatusCode();

                var resultContent = await response.Content.ReadAsStringAsync();
                var createdFilter = System.Text.Json.JsonSerializer.Deserialize<SavedFilterDto>(resultContent, _jsonOptions);

                // createdFilter is null when the body is JSON null, so Id is read with the
                // null-conditional operator.
                _logger.LogInformation("Successfully created saved filter {FilterId}", createdFilter?.Id);
                return createdFilter;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating saved filter");
                throw new ApplicationException($"Error creating saved filter", ex);
            }
        }

        /// <inheritdoc/>
        public async Task<SavedFilterDto?> UpdateSavedFilterAsync(Guid id, UpdateSavedFilterDto request)
        {
            try
            {
                _logger.LogInformation("Updating saved filter {FilterId} via API", id);

                var json = System.Text.Json.JsonSerializer.Serialize(request, _jsonOptions);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                var response = await _httpClient.PutAsync($"api/deepskyobjectsearch/saved-filters/{id}", content);

                // A 404 returns null before the status check. Callers can therefore tell a missing
                // filter apart from a failed update, which throws.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    return null;
                }

                response.EnsureSuccessStatusCode();

                var resultContent = await response.Content.ReadAsStringAsync();
                var updatedFilter = System.Text.Json.JsonSerializer.Deserialize<SavedFilterDto>(resultContent, _jsonOptions);

                _logger.LogInformation("Successfully updated saved filter {FilterId}", id);
                return updatedFilter;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating saved filter {FilterId}", id);
                throw new ApplicationException($"Error updating saved filter", ex);
            }
        }

        /// <inheritdoc/>
        public async Task<bool> DeleteSavedFilterAsync(Guid id)
        {
            try
            {
                _logger.LogInformation("Deleting saved filter {FilterId} via API", id);

                var response = await _httpClient.DeleteAsync($"api/deepskyobjectsearch/saved-filters/{id}");

                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    // false is returned only for a 404. true means a 2xx reply, and any other code
                    // throws and is wrapped.
                    return false;
                }

                response.EnsureSuccessStatusCode();

                _logger.LogInformation("Successfully deleted saved filter {FilterId}", id);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting saved filter {FilterId}", id);
                throw new ApplicationException($"Error deleting saved filter", ex);
            }
        }

        /// <inheritdoc/>
        public async Task<Dictionary<Guid, BatchChartDataResponseDto>> GetChartDataBatchAsync(
            List<Guid> dsoIds,
            BatchChartDataRequestDto request,
            CancellationToken cancellationToken = default)
        {
            try
            {
                _logger.LogInformation("Getting chart data for {Count} DSOs", dsoIds.Count);

                // An anonymous wrapper pairs the IDs with the shared request. With the default web
                // naming it is sent as dsoIds and request.
                var batchRequest = new
                {
                    DsoIds = dsoIds,
                    Request = request
                };

                // This endpoint sits under api/deepSkyObjects, not under the search path used by
                // the other methods in this class.
                var response = await _httpClient.PostAsJsonAsync(
                    "api/deepSkyObjects/chart-data/batch",
                    batchRequest,
                    cancellationToken: cancellationToken);

                // A missing endpoint yields an empty dictionary, so callers see no chart data
                // instead of an error.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    _logger.LogWarning("Chart data batch endpoint not found");
                    return new Dictionary<Guid, BatchChartDataResponseDto>();
                }

                response.EnsureSuccessStatusCode();

                // Read with the web defaults of ReadFromJsonAsync instead of _jsonOptions. Each
                // Guid key is parsed from a JSON property name.
                var chartData = await response.Content.ReadFromJsonAsync<Dictionary<Guid, BatchChartDataResponseDto>>(
                    cancellationToken: cancellationToken);

                _logger.LogInformation("Successfully retrieved chart data for {Count} DSOs", chartData?.Count ?? 0);
                // A null body becomes an empty dictionary, so any return from this method is
                // non-null.
                return chartData ?? new Dictionary<Guid, BatchChartDataResponseDto>();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting chart data batch for {Count} DSOs", dsoIds.Count);
                throw new ApplicationException("Error getting chart data batch", ex);
            }
        }

    /// <summary>
    /// Search for DSOs near specific coordinates using cone search
    /// </summary>
    public async Task<List<DeepSkyObjectSearchResultDto>> SearchNearbyAsync(
        double ra, 
        double dec, 
        double radiusDegrees = 5.0,
        int maxResults = 50,
        bool sortByDistance = true,
        Shared.Model.DTO.DSO.PopularityLevel? popularityFilter = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // ra and dec arrive in degrees. The filter below stores RA in hours, dividing by 15,
            // so 90° becomes 6 h, while Dec and the radius stay in degrees.
            _logger.LogInformation("Searching for DSOs near RA: {Ra}°, Dec: {Dec}° within {Radius}° radius", ra, dec, radiusDegrees);

            // A fresh filter is created for each call. Reset runs before the nearby settings are
            // assigned, so it cannot overwrite them.
            var filter = new Shared.Model.DTO.DSO.DeepSkyObjectSearchFilterDto();
            filter.Reset();

            // Enable SearchNearby filter
            filter.SearchNearby = new Shared.Model.DTO.DSO.SearchNearbyDto
            {
                IsActive = true,
                CenterRA = ra / 15.0, // convert degrees to hours
                CenterDec = dec,
                SearchRadiusDegrees = radiusDegrees,
                SortByDistanceAscending = sortByDistance
            };

            // Apply popularity pre-filter if requested
            if (popularityFilter.HasValue)
            {
                // When no popularity level is given, this is skipped and the filter keeps whatever
                // value it holds after Reset.
                filter.PopularityFilter = popularityFilter.Value;
            }

            // Only the first page is requested, so maxResults caps the list. For example,
            // maxResults 50 with 120 matches returns 50.
            filter.Page = 1;
            filter.PageSize = maxResults;

            // Failures from this call arrive already wrapped in ApplicationException and are
            // wrapped once more by the catch below.
            var response = await SearchDeepSkyObjectsAsync(filter, cancellationToken);
            _logger.LogInformation("Found {Count} DSOs near coordinates", response.Results?.Count ?? 0);

            // Null results become an empty list.
            return response.Results ?? new List<DeepSkyObjectSearchResultDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error searching for nearby DSOs at RA: {Ra}°, Dec: {Dec}°", ra, dec);
            throw new ApplicationException("Error searching for nearby DSOs", ex);
        }
    }
}
}
