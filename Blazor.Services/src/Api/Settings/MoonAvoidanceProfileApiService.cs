/*
 * Wraps the moon avoidance profile HTTP API for the Blazor client. Each public method validates
 * its arguments, builds a relative request path, sends the request through the injected
 * HttpClient, and turns the JSON body into DTOs using one shared JsonSerializerOptions instance;
 * request bodies are serialized with the same options, so outgoing and incoming JSON follow the
 * same naming and enum rules. The ID-based get, update and delete calls, and the filter-name get
 * and remove calls, treat a 404 as a normal outcome that returns null or false. Other non-success
 * codes, transport failures and, where a body is parsed, malformed JSON are logged and rethrown as
 * ApplicationException with a user-facing message and the original exception as inner. The methods
 * share no mutable state and enforce no call order.
 */
using Blazor.Services.Api.Settings.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Settings;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Blazor.Services.Api.Settings;

/// <summary>
/// Every method returns only after the response has been read. Argument checks run before any
/// request and throw ArgumentException or ArgumentNullException directly, outside the try blocks,
/// so they are never turned into ApplicationException.
/// </summary>
public class MoonAvoidanceProfileApiService : IMoonAvoidanceProfileApiService
{
    /// <summary>
    /// All request paths below are relative, such as api/moonavoidanceprofiles, so they resolve
    /// against this client's BaseAddress. The client must be configured with one wherever this
    /// service is registered.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly ILogger<MoonAvoidanceProfileApiService> _logger;
    /// <summary>
    /// Built once in the constructor and reused by every call, so serialization and deserialization
    /// behave the same across all endpoints.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    /// <summary>
    /// Null dependencies fail at construction time rather than at the first request.
    /// </summary>
    public MoonAvoidanceProfileApiService(HttpClient httpClient, ILogger<MoonAvoidanceProfileApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Reading ignores property-name case, so both Name and name fill a Name property. Writing
        // converts names to camelCase, so Name goes out as name. The enum converter writes enum
        // members by name instead of number and accepts names when reading.
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters = { new JsonStringEnumConverter() }
        };
    }

    /// <summary>
    /// Sends a GET to the collection route. A non-2xx status makes EnsureSuccessStatusCode throw
    /// HttpRequestException, which the first catch converts to ApplicationException.
    /// </summary>
    public async Task<IEnumerable<MoonAvoidanceProfileDto>> GetAllProfilesAsync()
    {
        try
        {
            var response = await _httpClient.GetAsync("api/moonavoidanceprofiles");
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            var result = JsonSerializer.Deserialize<IEnumerable<MoonAvoidanceProfileDto>>(content, _jsonOptions);
            // Deserialize returns null when the body is the JSON literal null, so an empty array
            // is substituted and callers can enumerate without a null check. A body of [] already
            // yields an empty sequence.
            return result ?? Array.Empty<MoonAvoidanceProfileDto>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving moon avoidance profiles");
            // Only HttpRequestException and JsonException are translated here. Any other
            // exception, such as a cancellation from a timed-out request, reaches the caller
            // unchanged.
            throw new ApplicationException("Failed to retrieve moon avoidance profiles. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing moon avoidance profiles");
            throw new ApplicationException("Error processing moon avoidance profile data. Please try again later.", ex);
        }
    }

    /// <summary>
    /// Follows the same request, status and null-to-empty handling as GetAllProfilesAsync, but
    /// against the system-defaults route.
    /// </summary>
    public async Task<IEnumerable<MoonAvoidanceProfileDto>> GetSystemDefaultProfilesAsync()
    {
        try
        {
            var response = await _httpClient.GetAsync("api/moonavoidanceprofiles/system-defaults");
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            var result = JsonSerializer.Deserialize<IEnumerable<MoonAvoidanceProfileDto>>(content, _jsonOptions);
            return result ?? Array.Empty<MoonAvoidanceProfileDto>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving system default moon avoidance profiles");
            throw new ApplicationException("Failed to retrieve system default profiles. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing system default moon avoidance profiles");
            throw new ApplicationException("Error processing system default profile data. Please try again later.", ex);
        }
    }

    /// <summary>
    /// Returns the profile, or null when the server answers 404. Any other failure status becomes
    /// ApplicationException.
    /// </summary>
    public async Task<MoonAvoidanceProfileDto?> GetProfileByIdAsync(Guid id)
    {
        // Guid.Empty is rejected before any network call, so a default Guid from an unset field
        // never reaches the server.
        if (id == Guid.Empty)
        {
            throw new ArgumentException("Profile ID cannot be empty", nameof(id));
        }

        try
        {
            var response = await _httpClient.GetAsync($"api/moonavoidanceprofiles/{id}");

            // This check has to come before EnsureSuccessStatusCode, because that call would
            // otherwise turn the 404 into an HttpRequestException and report a missing profile as
            // a failure.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }

            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            // The result can still be null if the body is the JSON literal null, which fits the
            // nullable return type.
            return JsonSerializer.Deserialize<MoonAvoidanceProfileDto>(content, _jsonOptions);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving moon avoidance profile with ID: {ProfileId}", id);
            throw new ApplicationException($"Failed to retrieve moon avoidance profile with ID {id}. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing moon avoidance profile with ID: {ProfileId}", id);
            throw new ApplicationException("Error processing moon avoidance profile data. Please try again later.", ex);
        }
    }

    /// <summary>
    /// Posts the new profile as JSON and returns the profile read from the response body, not the
    /// argument that was passed in.
    /// </summary>
    public async Task<MoonAvoidanceProfileDto?> CreateProfileAsync(MoonAvoidanceProfileDto profileDto)
    {
        if (profileDto == null)
        {
            throw new ArgumentNullException(nameof(profileDto));
        }

        try
        {
            // Uses the shared options, so the request body carries camelCase property names and
            // enum names, matching what the read side expects.
            var json = JsonSerializer.Serialize(profileDto, _jsonOptions);
            // StringContent with UTF-8 and application/json sets the Content-Type header to
            // application/json; charset=utf-8.
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            
            var response = await _httpClient.PostAsync("api/moonavoidanceprofiles", content);
            response.EnsureSuccessStatusCode();

            var responseContent = await response.Content.ReadAsStringAsync();
            // A failure status has already thrown at EnsureSuccessStatusCode, so only a 2xx body
            // is parsed here.
            return JsonSerializer.Deserialize<MoonAvoidanceProfileDto>(responseContent, _jsonOptions);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error creating moon avoidance profile");
            throw new ApplicationException("Failed to create moon avoidance profile. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing created moon avoidance profile");
            throw new ApplicationException("Error processing created moon avoidance profile data. Please try again later.", ex);
        }
    }

    /// <summary>
    /// Both checks run before the request. An empty id throws ArgumentException, and a null DTO
    /// throws ArgumentNullException.
    /// </summary>
    public async Task<MoonAvoidanceProfileDto?> UpdateProfileAsync(Guid id, MoonAvoidanceProfileDto profileDto)
    {
        if (id == Guid.Empty)
        {
            throw new ArgumentException("Profile ID cannot be empty", nameof(id));
        }

        if (profileDto == null)
        {
            throw new ArgumentNullException(nameof(profileDto));
        }

        try
        {
            var json = JsonSerializer.Serialize(profileDto, _jsonOptions);
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            
            // The id goes in the path and the full profile goes in the body. This method does not
            // compare the id with any id held inside the DTO.
            var response = await _httpClient.PutAsync($"api/moonavoidanceprofiles/{id}", content);

            // A 404 returns null, so callers can tell a missing profile apart from a failed
            // request, which throws ApplicationException.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }

            response.EnsureSuccessStatusCode();

            var responseContent = await response.Content.ReadAsStringAsync();
            // Returns the profile as the server sends it back after the update.
            return JsonSerializer.Deserialize<MoonAvoidanceProfileDto>(responseContent, _jsonOptions);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error updating moon avoidance profile with ID: {ProfileId}", id);
            throw new ApplicationException($"Failed to update moon avoidance profile with ID {id}. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing updated moon avoidance profile with ID: {ProfileId}", id);
            throw new ApplicationException("Error processing updated moon avoidance profile data. Please try again later.", ex);
        }
    }

    /// <summary>
    /// A 2xx status returns true, 404 returns false, and any other status throws. For example, 204
    /// gives true, 404 gives false, and 500 becomes ApplicationException.
    /// </summary>
    public async Task<bool> DeleteProfileAsync(Guid id)
    {
        if (id == Guid.Empty)
        {
            throw new ArgumentException("Profile ID cannot be empty", nameof(id));
        }

        try
        {
            // The response body is never read, so no JSON parsing happens and only
            // HttpRequestException needs handling.
            var response = await _httpClient.DeleteAsync($"api/moonavoidanceprofiles/{id}");

            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return false;
            }

            response.EnsureSuccessStatusCode();
            return true;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error deleting moon avoidance profile with ID: {ProfileId}", id);
            throw new ApplicationException($"Failed to delete moon avoidance profile with ID {id}. Please try again later.", ex);
        }
    }

    /// <summary>
    /// Posts the calculation request and returns the server's computed response. No work is done
    /// locally beyond serialization.
    /// </summary>
    public async Task<MoonAvoidanceCalculationResponseDto> CalculateAvoidanceDistanceAsync(MoonAvoidanceCalculationRequestDto request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        try
        {
            var json = JsonSerializer.Serialize(request, _jsonOptions);
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            
            // A non-2xx status, including validation errors the server might return, ends up as
            // the generic ApplicationException below; the server's error body is not read.
            var response = await _httpClient.PostAsync("api/moonavoidanceprofiles/calculate-distance", content);
            response.EnsureSuccessStatusCode();

            var responseContent = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<MoonAvoidanceCalculationResponseDto>(responseContent, _jsonOptions)!;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error calculating moon avoidance distance");
            throw new ApplicationException("Failed to calculate moon avoidance distance. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing moon avoidance calculation response");
            throw new ApplicationException("Error processing moon avoidance calculation data. Please try again later.", ex);
        }
    }

    /// <summary>
    /// Follows the same POST, parse and wrap pattern as CalculateAvoidanceDistanceAsync, but
    /// against the phase-table route with its own request and response DTOs.
    /// </summary>
    public async Task<MoonAvoidancePhaseTableResponseDto> GetPhaseTableAsync(MoonAvoidancePhaseTableRequestDto request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        try
        {
            var json = JsonSerializer.Serialize(request, _jsonOptions);
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            
            var response = await _httpClient.PostAsync("api/moonavoidanceprofiles/phase-table", content);
            response.EnsureSuccessStatusCode();

            var responseContent = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<MoonAvoidancePhaseTableResponseDto>(responseContent, _jsonOptions)!;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error getting moon phase table");
            throw new ApplicationException("Failed to get moon phase table. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing moon phase table response");
            throw new ApplicationException("Error processing moon phase table data. Please try again later.", ex);
        }
    }

    /// <summary>
    /// Posts to the check-observability route under api/astronomy rather than the moon avoidance
    /// profile routes, while using the same serializer options and error wrapping.
    /// </summary>
    public async Task<MoonAvoidanceObservabilityResponseDto> CheckObservabilityAsync(MoonAvoidanceObservabilityRequestDto request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        try
        {
            var json = JsonSerializer.Serialize(request, _jsonOptions);
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            
            var response = await _httpClient.PostAsync("api/astronomy/check-observability", content);
            response.EnsureSuccessStatusCode();

            var responseContent = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<MoonAvoidanceObservabilityResponseDto>(responseContent, _jsonOptions)!;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error checking DSO observability");
            throw new ApplicationException("Failed to check DSO observability. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing observability response");
            throw new ApplicationException("Error processing observability data. Please try again later.", ex);
        }
    }

    /// <summary>
    /// Sends a GET to the filter-mappings route. Unlike the profile list calls, this one does not
    /// substitute a default when the body deserializes to null.
    /// </summary>
    public async Task<UserFilterProfileMappingsResponseDto> GetUserFilterMappingsAsync()
    {
        try
        {
            var response = await _httpClient.GetAsync("api/moonavoidanceprofiles/filter-mappings");
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<UserFilterProfileMappingsResponseDto>(content, _jsonOptions)!;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving user filter assignments");
            throw new ApplicationException("Failed to retrieve filter assignments. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing user filter assignments");
            throw new ApplicationException("Error processing filter assignment data. Please try again later.", ex);
        }
    }

    #region Filter Profile Management

    /// <summary>
    /// Returns the profile assigned to the filter, or null on 404. Names that are null, empty or
    /// whitespace only, such as "  ", are rejected before any request.
    /// </summary>
    public async Task<MoonAvoidanceProfileDto?> GetProfileForFilterAsync(string filterName)
    {
        if (string.IsNullOrWhiteSpace(filterName))
        {
            throw new ArgumentException("Filter name cannot be null or empty", nameof(filterName));
        }

        try
        {
            // filterName is escaped before it goes into the path, so characters like '/' or '?'
            // stay part of the name rather than changing the route.
            var response = await _httpClient.GetAsync($"api/moonavoidanceprofiles/filter/{Uri.EscapeDataString(filterName)}");

            // A 404 here means no assignment was found for this filter name and is returned as
            // null rather than as an error.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }

            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<MoonAvoidanceProfileDto>(content, _jsonOptions);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error retrieving profile for filter: {FilterName}", filterName);
            throw new ApplicationException($"Failed to retrieve profile for filter {filterName}. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing profile for filter: {FilterName}", filterName);
            throw new ApplicationException("Error processing profile data. Please try again later.", ex);
        }
    }

    /// <summary>
    /// Assigns a profile to a filter with a PUT that carries no body, because both values travel in
    /// the path. Unlike the get and remove calls, a 404 is not special-cased here, so it surfaces
    /// as ApplicationException.
    /// </summary>
    public async Task<UserFilterMoonAvoidanceProfileDto?> SetProfileForFilterAsync(string filterName, Guid profileId)
    {
        if (string.IsNullOrWhiteSpace(filterName))
        {
            throw new ArgumentException("Filter name cannot be null or empty", nameof(filterName));
        }

        if (profileId == Guid.Empty)
        {
            throw new ArgumentException("Profile ID cannot be empty", nameof(profileId));
        }

        try
        {
            // Escaping keeps the filter name as a single path segment; a name such as "Ha 7nm"
            // becomes Ha%207nm. The Guid is formatted with its default hyphenated 36-character
            // form.
            var response = await _httpClient.PutAsync($"api/moonavoidanceprofiles/filter/{Uri.EscapeDataString(filterName)}/{profileId}", null);
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<UserFilterMoonAvoidanceProfileDto>(content, _jsonOptions)!;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error setting profile {ProfileId} for filter: {FilterName}", profileId, filterName);
            throw new ApplicationException($"Failed to set profile for filter {filterName}. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing filter assignment response");
            throw new ApplicationException("Error processing filter assignment data. Please try again later.", ex);
        }
    }

    /// <summary>
    /// Returns true when the assignment was removed and false on 404. Any other failure status
    /// throws ApplicationException.
    /// </summary>
    public async Task<bool> RemoveProfileForFilterAsync(string filterName)
    {
        if (string.IsNullOrWhiteSpace(filterName))
        {
            throw new ArgumentException("Filter name cannot be null or empty", nameof(filterName));
        }

        try
        {
            // filterName is escaped before it is placed into the path.
            var response = await _httpClient.DeleteAsync($"api/moonavoidanceprofiles/filter/{Uri.EscapeDataString(filterName)}");

            // The 404 check precedes EnsureSuccessStatusCode so that removing an assignment that
            // does not exist gives false instead of an exception.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return false;
            }

            response.EnsureSuccessStatusCode();
            return true;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error removing profile assignment for filter: {FilterName}", filterName);
            throw new ApplicationException($"Failed to remove profile assignment for filter {filterName}. Please try again later.", ex);
        }
    }

    /// <summary>
    /// Branches on IsSuccessStatusCode instead of calling EnsureSuccessStatusCode, and adds a
    /// catch-all clause. As a result, every failure, including a non-success status, reaches the
    /// caller as ApplicationException.
    /// </summary>
    public async Task<List<UserFilterMoonAvoidanceProfileDto>> GetUserFilterAssignmentsAsync()
    {
        try
        {
            var response = await _httpClient.GetAsync("api/moonavoidanceprofiles/filter-assignments");
            
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                // A JSON null body becomes an empty list, so callers always receive a non-null
                // list on success.
                return JsonSerializer.Deserialize<List<UserFilterMoonAvoidanceProfileDto>>(content, _jsonOptions) 
                    ?? new List<UserFilterMoonAvoidanceProfileDto>();
            }
            else
            {
                _logger.LogError("Error getting user filter assignments. Status: {StatusCode}, Reason: {ReasonPhrase}", 
                    response.StatusCode, response.ReasonPhrase);
                // This throw is inside the try, so the general Exception clause below catches it,
                // logs it a second time and wraps it in the unexpected-error ApplicationException.
                // Callers see that message, with this exception as the inner one.
                throw new ApplicationException($"Error getting user filter assignments: {response.ReasonPhrase}");
            }
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing user filter assignments");
            throw new ApplicationException("Error processing user filter assignment data. Please try again later.", ex);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Network error getting user filter assignments");
            throw new ApplicationException("Network error occurred while getting user filter assignments. Please check your connection and try again.", ex);
        }
        catch (Exception ex)
        {
            // Exception must stay the last catch clause, because C# rejects a clause placed after
            // one that already catches a base type. Keeping it last also lets the two specific
            // clauses above supply their own messages first.
            _logger.LogError(ex, "Unexpected error getting user filter assignments");
            throw new ApplicationException("An unexpected error occurred while getting user filter assignments. Please try again later.", ex);
        }
    }

    /// <summary>
    /// Mirrors GetUserFilterAssignmentsAsync step for step, including the double wrapping of
    /// non-success statuses, but reads the filter-assignments-v2 route into the assignment DTO
    /// type.
    /// </summary>
    public async Task<List<UserFilterMoonAvoidanceAssignmentDto>> GetUserFilterAssignmentsV2Async()
    {
        try
        {
            var response = await _httpClient.GetAsync("api/moonavoidanceprofiles/filter-assignments-v2");
            
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                return JsonSerializer.Deserialize<List<UserFilterMoonAvoidanceAssignmentDto>>(content, _jsonOptions) 
                    ?? new List<UserFilterMoonAvoidanceAssignmentDto>();
            }
            else
            {
                _logger.LogError("Error getting user filter assignments v2. Status: {StatusCode}, Reason: {ReasonPhrase}", 
                    response.StatusCode, response.ReasonPhrase);
                throw new ApplicationException($"Error getting user filter assignments: {response.ReasonPhrase}");
            }
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing user filter assignments v2");
            throw new ApplicationException("Error processing user filter assignment data. Please try again later.", ex);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Network error getting user filter assignments v2");
            throw new ApplicationException("Network error occurred while getting user filter assignments. Please check your connection and try again.", ex);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error getting user filter assignments v2");
            throw new ApplicationException("An unexpected error occurred while getting user filter assignments. Please try again later.", ex);
        }
    }

    /// <summary>
    /// Returns true on success and throws otherwise; it never returns false. An empty list is
    /// accepted and posted as []. The response body is ignored.
    /// </summary>
    public async Task<bool> SetUserFilterAssignmentsAsync(List<UserFilterMoonAvoidanceProfileDto> assignments)
    {
        if (assignments == null)
        {
            throw new ArgumentNullException(nameof(assignments));
        }

        try
        {
            // If serialization throws, no catch below handles it, so that exception reaches the
            // caller unwrapped.
            var json = JsonSerializer.Serialize(assignments, _jsonOptions);
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            
            var response = await _httpClient.PostAsync("api/moonavoidanceprofiles/filter-assignments", content);
            response.EnsureSuccessStatusCode();

            return true;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error setting user filter assignments");
            throw new ApplicationException("Failed to set filter assignments. Please try again later.", ex);
        }
    }

    /// <summary>
    /// Posts the whole list and returns the list the server sends back, replacing a JSON null body
    /// with an empty list. A null argument is rejected, but an empty list is sent as [].
    /// </summary>
    public async Task<List<UserFilterMoonAvoidanceAssignmentDto>> SetUserFilterAssignmentsV2Async(List<UserFilterMoonAvoidanceAssignmentDto> assignments)
    {
        if (assignments == null)
        {
            throw new ArgumentNullException(nameof(assignments));
        }

        try
        {
            var json = JsonSerializer.Serialize(assignments, _jsonOptions);
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            
            var response = await _httpClient.PostAsync("api/moonavoidanceprofiles/filter-assignments-v2", content);
            response.EnsureSuccessStatusCode();

            var responseContent = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<List<UserFilterMoonAvoidanceAssignmentDto>>(responseContent, _jsonOptions) 
                ?? new List<UserFilterMoonAvoidanceAssignmentDto>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error setting user filter assignments v2");
            throw new ApplicationException("Failed to set filter assignments. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing filter assignments v2 response");
            throw new ApplicationException("Error processing filter assignment data. Please try again later.", ex);
        }
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Sends a POST with no body, and the server's reply must be a bare JSON number. For example, a
    /// body of 3 returns 3.
    /// </summary>
    public async Task<int> InitializeSystemDefaultsAsync()
    {
        try
        {
            var response = await _httpClient.PostAsync("api/moonavoidanceprofiles/initialize-defaults", null);
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            // The shared options read numbers strictly, so a quoted "3" or an object body throws
            // JsonException, which becomes ApplicationException.
            return JsonSerializer.Deserialize<int>(content, _jsonOptions);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error initializing system default profiles");
            throw new ApplicationException("Failed to initialize system default profiles. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing initialization response");
            throw new ApplicationException("Error processing initialization data. Please try again later.", ex);
        }
    }

    /// <summary>
    /// Works like InitializeSystemDefaultsAsync, but against the user-defaults route, and it also
    /// expects a bare JSON number as the reply.
    /// </summary>
    public async Task<int> InitializeUserDefaultsAsync()
    {
        try
        {
            var response = await _httpClient.PostAsync("api/moonavoidanceprofiles/initialize-user-defaults", null);
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<int>(content, _jsonOptions);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Error initializing user default filter mappings");
            throw new ApplicationException("Failed to initialize user default filter mappings. Please try again later.", ex);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Error deserializing user initialization response");
            throw new ApplicationException("Error processing user initialization data. Please try again later.", ex);
        }
    }

    #endregion
}
