/*
 * Wraps a remote HTTP API for targets and target types. Requests go to relative paths under
 * "api/targets" through the injected HttpClient, and JSON replies become TargetDto or
 * TargetTypeDto values. Each method follows one sequence: log the call, send the request, treat
 * 404 as a null or false result where the method allows it, call EnsureSuccessStatusCode, read the
 * body as a string, deserialize it with the shared options, then log the outcome.
 * HttpRequestException and JsonException are logged and rethrown as ApplicationException, with a
 * user-facing message and the original as inner exception. The only shared state is the three
 * readonly fields set in the constructor, so calls do not depend on each other's order.
 */
using Blazor.Services.Api.Targets.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.ATarget;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Blazor.Services.Api.Targets
{
    /// <summary>
    /// API service implementation for target-related operations
    /// </summary>
    public class TargetApiService : ITargetApiService
    {
        /// <summary>
        /// Every request uses a relative path such as "api/targets", so this client needs a
        /// BaseAddress set wherever it is configured, or HttpClient rejects the relative URI before
        /// sending.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly ILogger<TargetApiService> _logger;
        /// <summary>
        /// Built once and reused for every response, so serializer metadata is cached across calls.
        /// It is used for all deserialization but for request bodies only in
        /// CreateTargetFromCoordinatesAsync.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions;

        public TargetApiService(HttpClient httpClient, ILogger<TargetApiService> logger)
        {
            // Null dependencies fail at construction with ArgumentNullException, so later methods
            // use the fields without checks.
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // Case-insensitive matching lets a property arriving as "id" or "Id" fill the same DTO
            // member. The string enum converter reads enum values given as their names. Camel case
            // naming applies only when this instance serializes, as for the coordinate request
            // body.
            _jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                Converters = { new JsonStringEnumConverter() }
            };
        }

        /// <summary>
        /// Returns every target from GET "api/targets". A body that is the JSON literal null
        /// becomes an empty sequence rather than null, so callers can enumerate the result without
        /// checks.
        /// </summary>
        public async Task<IEnumerable<TargetDto>> GetAllTargetsAsync()
        {
            try
            {
                _logger.LogDebug("Fetching all targets from API");
                
                var response = await _httpClient.GetAsync("api/targets");
                
                // Any non-2xx status, including 404, throws HttpRequestException here and reaches
                // the first catch, so this method has no separate not-found result.
                response.EnsureSuccessStatusCode();
                
                var json = await response.Content.ReadAsStringAsync();
                // An empty or malformed body throws JsonException, while the literal "null" yields
                // null and is replaced on return.
                var targets = JsonSerializer.Deserialize<IEnumerable<TargetDto>>(json, _jsonOptions);
                
                _logger.LogInformation("Successfully retrieved targets from API");
                return targets ?? Array.Empty<TargetDto>();
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error retrieving all targets from API");
                // The original exception is kept as inner exception so the status or transport
                // cause survives the rewrap. Exceptions of other types, such as cancellation from
                // a timeout, match neither catch and pass through unchanged.
                throw new ApplicationException("Failed to retrieve targets. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing targets from API response");
                throw new ApplicationException("Error processing target data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Returns null for a 404 reply. The same null also comes back if a 2xx body is the JSON
        /// literal null, so a null result alone does not prove the target is missing.
        /// </summary>
        public async Task<TargetDto?> GetTargetByIdAsync(Guid id)
        {
            try
            {
                _logger.LogDebug("Fetching target with ID: {TargetId} from API", id);
                
                var response = await _httpClient.GetAsync($"api/targets/{id}");
                
                // Checked before EnsureSuccessStatusCode so that 404 becomes a null result instead
                // of an exception; every other failing status still throws below.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    _logger.LogWarning("Target with ID {TargetId} not found", id);
                    return null;
                }

                response.EnsureSuccessStatusCode();
                
                var json = await response.Content.ReadAsStringAsync();
                var target = JsonSerializer.Deserialize<TargetDto>(json, _jsonOptions);
                
                _logger.LogInformation("Successfully retrieved target with ID: {TargetId} from API", id);
                return target;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error retrieving target with ID: {TargetId} from API", id);
                throw new ApplicationException($"Failed to retrieve target with ID {id}. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing target with ID: {TargetId} from API response", id);
                throw new ApplicationException("Error processing target data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Posts the DTO as the request body and returns the server's copy of the created target,
        /// which may carry a server-assigned Id. The result is null only if the reply body is the
        /// JSON literal null.
        /// </summary>
        public async Task<TargetDto?> CreateTargetAsync(TargetDto targetDto)
        {
            try
            {
                // targetDto is dereferenced here before any request, so a null argument throws
                // NullReferenceException, which neither catch handles.
                _logger.LogDebug("Creating new target: {TargetName} via API", targetDto.Name);
                
                // This overload serializes targetDto with the library's default web options rather
                // than _jsonOptions, so the request body uses camel case names but not the string
                // enum converter.
                var response = await _httpClient.PostAsJsonAsync("api/targets", targetDto);
                
                response.EnsureSuccessStatusCode();
                
                var json = await response.Content.ReadAsStringAsync();
                var createdTarget = JsonSerializer.Deserialize<TargetDto>(json, _jsonOptions);
                
                // The null-conditional keeps this log call from throwing when the body
                // deserialized to null.
                _logger.LogInformation("Successfully created new target with ID: {TargetId} via API", createdTarget?.Id);
                return createdTarget;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error creating target: {TargetName} via API", targetDto.Name);
                throw new ApplicationException("Failed to create target. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing created target from API response");
                throw new ApplicationException("Error processing target data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// The URL Id and the body both come from targetDto, so the Id inside the DTO selects which
        /// target is updated. A 404 reply gives null instead of an exception.
        /// </summary>
        public async Task<TargetDto?> UpdateTargetAsync(TargetDto targetDto)
        {
            try
            {
                _logger.LogDebug("Updating target with ID: {TargetId} via API", targetDto.Id);
                
                var response = await _httpClient.PutAsJsonAsync($"api/targets/{targetDto.Id}", targetDto);
                
                // Handled ahead of EnsureSuccessStatusCode, as in GetTargetByIdAsync, so a missing
                // target is reported as null rather than thrown.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    _logger.LogWarning("Target with ID {TargetId} not found during update", targetDto.Id);
                    return null;
                }

                response.EnsureSuccessStatusCode();
                
                var json = await response.Content.ReadAsStringAsync();
                var updatedTarget = JsonSerializer.Deserialize<TargetDto>(json, _jsonOptions);
                
                // Logs targetDto.Id, the Id that was requested, not the Id from the returned body.
                _logger.LogInformation("Successfully updated target with ID: {TargetId} via API", targetDto.Id);
                return updatedTarget;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error updating target with ID: {TargetId} via API", targetDto.Id);
                throw new ApplicationException($"Failed to update target with ID {targetDto.Id}. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing updated target from API response");
                throw new ApplicationException("Error processing target data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Returns true on any 2xx reply and false on 404. The response body is never read, which
        /// is why this method has no JsonException handler.
        /// </summary>
        public async Task<bool> DeleteTargetAsync(Guid id)
        {
            try
            {
                _logger.LogDebug("Deleting target with ID: {TargetId} via API", id);
                
                var response = await _httpClient.DeleteAsync($"api/targets/{id}");
                
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    _logger.LogWarning("Target with ID {TargetId} not found during deletion", id);
                    return false;
                }

                // Any other failing status, such as 400 or 500, throws here and is wrapped as
                // ApplicationException by the catch below.
                response.EnsureSuccessStatusCode();
                
                _logger.LogInformation("Successfully deleted target with ID: {TargetId} via API", id);
                return true;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error deleting target with ID: {TargetId} via API", id);
                throw new ApplicationException($"Failed to delete target with ID {id}. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only terms fall back to the full list instead of calling the
        /// search endpoint.
        /// </summary>
        public async Task<IEnumerable<TargetDto>> SearchTargetsByNameAsync(string searchTerm)
        {
            try
            {
                _logger.LogDebug("Searching targets with term: {SearchTerm} via API", searchTerm);
                
                // If the search term is empty, return all targets instead
                if (string.IsNullOrWhiteSpace(searchTerm))
                {
                    // Exceptions from GetAllTargetsAsync are already ApplicationException, so they
                    // pass through these catches without being wrapped a second time.
                    return await GetAllTargetsAsync();
                }

                // EscapeDataString keeps the term from breaking the query string. For example, "M
                // 31" becomes "M%2031", giving "api/targets/search?term=M%2031", and "&" becomes
                // "%26", so it cannot start a new parameter.
                var response = await _httpClient.GetAsync($"api/targets/search?term={Uri.EscapeDataString(searchTerm)}");
                
                response.EnsureSuccessStatusCode();
                
                var json = await response.Content.ReadAsStringAsync();
                var targets = JsonSerializer.Deserialize<IEnumerable<TargetDto>>(json, _jsonOptions) ?? Array.Empty<TargetDto>();
                
                _logger.LogInformation("Successfully retrieved targets matching search term: {SearchTerm} via API", searchTerm);
                return targets;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error searching targets with term: {SearchTerm} via API", searchTerm);
                throw new ApplicationException($"Failed to search targets with term '{searchTerm}'. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing search results from API response");
                throw new ApplicationException("Error processing search results. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Returns the targets for one constellation, passed to the API as an escaped path segment.
        /// </summary>
        public async Task<IEnumerable<TargetDto>> GetTargetsByConstellationAsync(string constellation)
        {
            try
            {
                _logger.LogDebug("Fetching targets in constellation: {Constellation} via API", constellation);
          
                // This ArgumentException is thrown inside the try but matches neither catch. No
                // request is sent, and callers receive it unwrapped rather than as
                // ApplicationException.
                if (string.IsNullOrWhiteSpace(constellation))
                {
                    throw new ArgumentException("Constellation cannot be empty or whitespace.", nameof(constellation));
                }

                // Escaped as a single path segment, so "Canes Venatici" is sent as
                // "api/targets/constellation/Canes%20Venatici", and a "/" in the name becomes
                // "%2F" instead of adding a segment.
                var response = await _httpClient.GetAsync($"api/targets/constellation/{Uri.EscapeDataString(constellation)}");
                
                response.EnsureSuccessStatusCode();
                
                var json = await response.Content.ReadAsStringAsync();
                var targets = JsonSerializer.Deserialize<IEnumerable<TargetDto>>(json, _jsonOptions) ?? Array.Empty<TargetDto>();
                
                _logger.LogInformation("Successfully retrieved targets in constellation: {Constellation} via API", constellation);
                return targets;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error fetching targets in constellation: {Constellation} via API", constellation);
                throw new ApplicationException($"Failed to retrieve targets in constellation '{constellation}'. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing constellation targets from API response");
                throw new ApplicationException("Error processing target data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Same shape as GetTargetsByConstellationAsync, with the type name as the escaped last
        /// segment of "api/targets/type/{type}". An empty or whitespace type throws
        /// ArgumentException before any request and is not wrapped.
        /// </summary>
        public async Task<IEnumerable<TargetDto>> GetTargetsByTypeAsync(string type)
        {
            try
            {
                _logger.LogDebug("Fetching targets of type: {Type} via API", type);

                if (string.IsNullOrWhiteSpace(type))
                {
                    throw new ArgumentException("Target type cannot be empty or whitespace.", nameof(type));
                }

                var response = await _httpClient.GetAsync($"api/targets/type/{Uri.EscapeDataString(type)}");
                
                response.EnsureSuccessStatusCode();
                
                var json = await response.Content.ReadAsStringAsync();
                var targets = JsonSerializer.Deserialize<IEnumerable<TargetDto>>(json, _jsonOptions) ?? Array.Empty<TargetDto>();
                
                _logger.LogInformation("Successfully retrieved targets of type: {Type} via API", type);
                return targets;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error fetching targets of type: {Type} via API", type);
                throw new ApplicationException($"Failed to retrieve targets of type '{type}'. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing type targets from API response");
                throw new ApplicationException("Error processing target data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Retrieves all available target types from the API
        /// </summary>
        /// <returns>A collection of target types</returns>
        public async Task<IEnumerable<TargetTypeDto>> GetAllTargetTypesAsync()
        {
            try
            {
                _logger.LogDebug("Fetching all target types via API");

                var response = await _httpClient.GetAsync("api/targets/types");
                
                response.EnsureSuccessStatusCode();
                
                var json = await response.Content.ReadAsStringAsync();
                // A JSON null body falls back to an empty sequence, so the count logged below is
                // then 0.
                var targetTypes = JsonSerializer.Deserialize<IEnumerable<TargetTypeDto>>(json, _jsonOptions) ?? Array.Empty<TargetTypeDto>();
                
                // Count() walks the already deserialized collection in memory; it does not issue
                // another request.
                _logger.LogInformation("Successfully retrieved {Count} target types via API", targetTypes.Count());
                return targetTypes;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error fetching target types via API");
                throw new ApplicationException("Failed to retrieve target types. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing target types from API response");
                throw new ApplicationException("Error processing target type data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Guid values are written in their default hyphenated text form in the path, so no
        /// escaping is needed. A null body yields an empty sequence and a logged count of 0.
        /// </summary>
        public async Task<IEnumerable<TargetDto>> GetTargetsByObservatoryAsync(Guid observatoryId)
        {
            try
            {
                _logger.LogDebug("Fetching targets for observatory {ObservatoryId} via API", observatoryId);
                var response = await _httpClient.GetAsync($"api/targets/observatory/{observatoryId}");
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync();
                var targets = JsonSerializer.Deserialize<IEnumerable<TargetDto>>(json, _jsonOptions) ?? Array.Empty<TargetDto>();
                _logger.LogInformation("Successfully retrieved {Count} targets for observatory {ObservatoryId} via API", targets.Count(), observatoryId);
                return targets;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error fetching targets for observatory {ObservatoryId} via API", observatoryId);
                throw new ApplicationException("Failed to retrieve targets by observatory. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing targets from API response");
                throw new ApplicationException("Error processing target data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Mirrors GetTargetsByObservatoryAsync, with equipmentId as the last path segment and the
        /// same empty-sequence fallback and wrapping of failures.
        /// </summary>
        public async Task<IEnumerable<TargetDto>> GetTargetsByEquipmentAsync(Guid equipmentId)
        {
            try
            {
                _logger.LogDebug("Fetching targets for equipment {EquipmentId} via API", equipmentId);
                var response = await _httpClient.GetAsync($"api/targets/equipment/{equipmentId}");
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync();
                var targets = JsonSerializer.Deserialize<IEnumerable<TargetDto>>(json, _jsonOptions) ?? Array.Empty<TargetDto>();
                _logger.LogInformation("Successfully retrieved {Count} targets for equipment {EquipmentId} via API", targets.Count(), equipmentId);
                return targets;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error fetching targets for equipment {EquipmentId} via API", equipmentId);
                throw new ApplicationException("Failed to retrieve targets by equipment. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing targets from API response");
                throw new ApplicationException("Error processing target data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Creates a target from a DSO object
        /// </summary>
        /// <param name="dsoId">The DSO ID</param>
        /// <param name="observatoryId">The observatory ID</param>
        /// <param name="equipmentId">The equipment ID</param>
        /// <param name="workingDirectoryId">The working directory ID</param>
        /// <param name="customName">Optional custom name for the target</param>
        /// <returns>The created target</returns>
        public async Task<TargetDto> CreateTargetFromDsoAsync(Guid dsoId, Guid observatoryId, Guid equipmentId, Guid? workingDirectoryId = null, string? customName = null)
        {
            try
            {
                _logger.LogDebug("Creating target from DSO {DsoId} via API", dsoId);

                // The three required Guids are always sent, and optional values are appended only
                // when present. With a working directory and customName "My Target", the query
                // ends "&workingDirectoryId=" plus the Guid text, then "&customName=My%20Target".
                // With neither, it holds just the three pairs joined by "&".
                var queryParams = new List<string>
                {
                    $"dsoId={dsoId}",
                    $"observatoryId={observatoryId}",
                    $"equipmentId={equipmentId}"
                };

                // Interpolating a Guid? that has a value writes the Guid text. The HasValue check
                // keeps an empty "workingDirectoryId=" pair out of the query.
                if (workingDirectoryId.HasValue)
                    queryParams.Add($"workingDirectoryId={workingDirectoryId}");

                // An empty name is omitted, but a whitespace-only name passes this check and is
                // escaped and sent, so " " becomes "customName=%20".
                if (!string.IsNullOrEmpty(customName))
                    queryParams.Add($"customName={Uri.EscapeDataString(customName)}");

                var queryString = string.Join("&", queryParams);

                // All parameters travel in the query string and the POST carries no body, so null
                // content is passed.
                var response = await _httpClient.PostAsync($"api/targets/from-dso?{queryString}", null);
                response.EnsureSuccessStatusCode();

                var json = await response.Content.ReadAsStringAsync();
                var target = JsonSerializer.Deserialize<TargetDto>(json, _jsonOptions);

                // Thrown inside the try but caught by neither handler, so this
                // ApplicationException reaches the caller as is. The check is what lets the method
                // promise a non-null TargetDto.
                if (target == null)
                    throw new ApplicationException("Failed to deserialize created target from API response");

                _logger.LogInformation("Successfully created target from DSO {DsoId} via API", dsoId);
                return target;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error creating target from DSO {DsoId} via API", dsoId);
                throw new ApplicationException("Failed to create target from DSO. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing created target from API response");
                throw new ApplicationException("Error processing created target data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Creates a target from coordinates
        /// </summary>
        /// <param name="name">Target name</param>
        /// <param name="rightAscension">Right Ascension in hours</param>
        /// <param name="declination">Declination in degrees</param>
        /// <param name="observatoryId">The observatory ID</param>
        /// <param name="equipmentId">The equipment ID</param>
        /// <param name="targetTypeId">Optional target type ID</param>
        /// <param name="workingDirectoryId">Optional working directory ID</param>
        /// <param name="description">Optional description</param>
        /// <returns>The created target</returns>
        public async Task<TargetDto> CreateTargetFromCoordinatesAsync(string name, decimal rightAscension, decimal declination, Guid observatoryId, Guid equipmentId, Guid? targetTypeId = null, Guid? workingDirectoryId = null, string? description = null)
        {
            try
            {
                _logger.LogDebug("Creating target from coordinates {Name} via API", name);

                // Anonymous object whose member names become the JSON property names. Null
                // optional values are still written as JSON null because the options set no ignore
                // condition. Decimal coordinates are written as JSON numbers with their exact
                // digits, so a rightAscension of 5.5 is sent as 5.5.
                var request = new
                {
                    name,
                    rightAscension,
                    declination,
                    observatoryId,
                    equipmentId,
                    targetTypeId,
                    workingDirectoryId,
                    description
                };

                // Unlike the other POST and PUT calls, this one passes _jsonOptions, so the body
                // uses camel case names and the string enum converter.
                var response = await _httpClient.PostAsJsonAsync("api/targets/from-coordinates", request, _jsonOptions);
                response.EnsureSuccessStatusCode();

                var json = await response.Content.ReadAsStringAsync();
                var target = JsonSerializer.Deserialize<TargetDto>(json, _jsonOptions);

                // Same null check as in CreateTargetFromDsoAsync. The exception is thrown directly
                // and is not routed through the JsonException handler.
                if (target == null)
                    throw new ApplicationException("Failed to deserialize created target from API response");

                _logger.LogInformation("Successfully created target from coordinates {Name} via API", name);
                return target;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error creating target from coordinates {Name} via API", name);
                throw new ApplicationException("Failed to create target from coordinates. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing created target from API response");
                throw new ApplicationException("Error processing created target data. Please try again later.", ex);
            }
        }
    }
}
