using System.Net.Http.Json;
using Blazor.Services.Api.Targets.Interfaces;
using Shared.Model.DTO.ATarget;

namespace Blazor.Services.Api.Targets;

/// <summary>
/// API service for managing target list items via HTTP requests.
/// Provides methods to interact with the TargetListItem controller endpoints.
/// </summary>
public class TargetListItemApiService : ITargetListItemApiService
{
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Relative path with no leading slash, so requests resolve against the HttpClient's
    /// BaseAddress; a leading slash would drop any path segment the base address carries.
    /// </summary>
    private const string BaseUrl = "api/targetlistitem";

    /// <summary>
    /// Initializes a new instance of the <see cref="TargetListItemApiService"/> class.
    /// </summary>
    /// <param name="httpClient">The HTTP client for making API requests.</param>
    public TargetListItemApiService(HttpClient httpClient)
    {
        // The client is injected and never disposed here; its lifetime and base address belong to
        // whoever registers it.
        _httpClient = httpClient;
    }

    /// <summary>
    /// Retrieves all items from the specified target list.
    /// </summary>
    /// <param name="targetListId">The unique identifier of the target list.</param>
    /// <returns>An enumerable collection of target list item DTOs.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<IEnumerable<TargetListItemDto>> GetTargetListItemsAsync(Guid targetListId)
    {
        var response = await _httpClient.GetAsync($"{BaseUrl}/list/{targetListId}");
        response.EnsureSuccessStatusCode();

        // A JSON "null" body deserialises to null, which is mapped to an empty sequence below so
        // callers never see null from a list call.
        var items = await response.Content.ReadFromJsonAsync<IEnumerable<TargetListItemDto>>();
        return items ?? Enumerable.Empty<TargetListItemDto>();
    }

    /// <summary>
    /// Retrieves all target list items across all target lists for the current user.
    /// </summary>
    /// <returns>An enumerable collection of all user's target list item DTOs.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<IEnumerable<TargetListItemDto>> GetAllUserTargetListItemsAsync()
    {
        var response = await _httpClient.GetAsync(BaseUrl);
        response.EnsureSuccessStatusCode();

        var items = await response.Content.ReadFromJsonAsync<IEnumerable<TargetListItemDto>>();
        return items ?? Enumerable.Empty<TargetListItemDto>();
    }

    /// <summary>
    /// Retrieves a target list item by its unique identifier.
    /// </summary>
    /// <param name="itemId">The unique identifier of the target list item.</param>
    /// <returns>The target list item if found; otherwise, null.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<TargetListItemDto?> GetTargetListItemByIdAsync(Guid itemId)
    {
        var response = await _httpClient.GetAsync($"{BaseUrl}/{itemId}");

        // 404 is checked before EnsureSuccessStatusCode because a missing item is an expected
        // result here, returned as null rather than thrown.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        // Can still return null if the success body is a JSON "null", despite the 404 check above.
        return await response.Content.ReadFromJsonAsync<TargetListItemDto>();
    }

    /// <summary>
    /// Creates a new target list item.
    /// </summary>
    /// <param name="targetListItemDto">The target list item to create.</param>
    /// <returns>The created target list item with its assigned identifier.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<TargetListItemDto> CreateTargetListItemAsync(TargetListItemDto targetListItemDto)
    {
        var response = await _httpClient.PostAsJsonAsync(BaseUrl, targetListItemDto);
        response.EnsureSuccessStatusCode();

        // A success response whose body is JSON "null" is treated as a failure, so the
        // non-nullable return type always holds.
        return await response.Content.ReadFromJsonAsync<TargetListItemDto>()
            ?? throw new InvalidOperationException("Failed to create target list item");
    }

    /// <summary>
    /// Creates target list items from a DSO (Messier, NGC, or IC object).
    /// </summary>
    /// <param name="dsoId">The DSO identifier.</param>
    /// <param name="targetListIds">The target list IDs.</param>
    /// <param name="priority">The priority level.</param>
    /// <param name="notes">Optional notes.</param>
    /// <returns>Collection of created target list items.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<IEnumerable<TargetListItemDto>> CreateTargetListItemFromDsoAsync(Guid dsoId, List<Guid> targetListIds, int priority = 50, string? notes = null)
    {
        // Priority defaults to 50 when the caller omits it; the value is sent as given, with no
        // range check on this side.
        var request = new CreateFromDsoRequest
        {
            DsoId = dsoId,
            TargetListIds = targetListIds,
            Priority = priority,
            Notes = notes
        };

        // Full path written out rather than built from BaseUrl, so changing BaseUrl does not move
        // this endpoint.
        var response = await _httpClient.PostAsJsonAsync("api/targetlistitem/from-dso", request);
        response.EnsureSuccessStatusCode();

        var items = await response.Content.ReadFromJsonAsync<IEnumerable<TargetListItemDto>>();
        return items ?? Enumerable.Empty<TargetListItemDto>();
    }

    /// <summary>
    /// Creates target list items from custom coordinates.
    /// </summary>
    /// <param name="name">The name of the target.</param>
    /// <param name="rightAscension">Right Ascension in degrees (0-360).</param>
    /// <param name="declination">Declination in degrees (-90 to 90).</param>
    /// <param name="targetListIds">The target list IDs.</param>
    /// <param name="priority">The priority level.</param>
    /// <param name="notes">Optional notes.</param>
    /// <param name="description">Optional description.</param>
    /// <returns>Collection of created target list items.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<IEnumerable<TargetListItemDto>> CreateTargetListItemFromCoordinatesAsync(
        string name,
        double rightAscension,
        double declination,
        List<Guid> targetListIds,
        int priority = 50,
        string? notes = null,
        string? description = null)
    {
        // RightAscension and Declination go out as given, with no clamping or range check on this
        // side.
        var request = new CreateFromCoordinatesRequest
        {
            Name = name,
            RightAscension = rightAscension,
            Declination = declination,
            TargetListIds = targetListIds,
            Priority = priority,
            Notes = notes,
            Description = description
        };

        // Also a hard-coded path, independent of BaseUrl.
        var response = await _httpClient.PostAsJsonAsync("api/targetlistitem/from-coordinates", request);
        response.EnsureSuccessStatusCode();

        var items = await response.Content.ReadFromJsonAsync<IEnumerable<TargetListItemDto>>();
        return items ?? Enumerable.Empty<TargetListItemDto>();
    }

    /// <summary>
    /// Updates an existing target list item.
    /// </summary>
    /// <param name="targetListItemDto">The target list item with updated values.</param>
    /// <returns>The updated target list item.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<TargetListItemDto> UpdateTargetListItemAsync(TargetListItemDto targetListItemDto)
    {
        // The id in the route is taken from the DTO itself, so the DTO must already carry the id
        // assigned at creation.
        var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/{targetListItemDto.Id}", targetListItemDto);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<TargetListItemDto>()
            ?? throw new InvalidOperationException("Failed to update target list item");
    }

    /// <summary>
    /// Deletes a target list item.
    /// </summary>
    /// <param name="itemId">The unique identifier of the target list item to delete.</param>
    /// <returns>True if the item was successfully deleted; otherwise, false.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<bool> DeleteTargetListItemAsync(Guid itemId)
    {
        var response = await _httpClient.DeleteAsync($"{BaseUrl}/{itemId}");

        // Deleting a missing item yields false instead of an exception; any other error status
        // still throws below.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return false;
        }

        response.EnsureSuccessStatusCode();
        return true;
    }

    /// <summary>
    /// Moves a target list item to a different target list.
    /// </summary>
    /// <param name="itemId">The target list item identifier.</param>
    /// <param name="newTargetListId">The new target list identifier.</param>
    /// <returns>The moved item.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<TargetListItemDto> MoveTargetListItemAsync(Guid itemId, Guid newTargetListId)
    {
        var request = new MoveItemRequest { NewTargetListId = newTargetListId };
        // Sent as PUT to the item's move route; the response body is the item as it stands after
        // the move.
        var response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/{itemId}/move", request);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<TargetListItemDto>()
            ?? throw new InvalidOperationException("Failed to move target list item");
    }

    /// <summary>
    /// Copies a target list item to multiple target lists.
    /// </summary>
    /// <param name="itemId">The target list item identifier.</param>
    /// <param name="targetListIds">The target list identifiers.</param>
    /// <returns>Collection of copied items.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<IEnumerable<TargetListItemDto>> CopyTargetListItemAsync(Guid itemId, List<Guid> targetListIds)
    {
        var request = new CopyItemRequest { TargetListIds = targetListIds };
        // One request copies to every list in the collection; the response holds one item per copy
        // the server created.
        var response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/{itemId}/copy", request);
        response.EnsureSuccessStatusCode();

        var items = await response.Content.ReadFromJsonAsync<IEnumerable<TargetListItemDto>>();
        return items ?? Enumerable.Empty<TargetListItemDto>();
    }

    /// <summary>
    /// Assigns an AstroBin image to a target list item.
    /// </summary>
    /// <param name="itemId">The target list item identifier.</param>
    /// <param name="astroBinImageId">The AstroBin image identifier.</param>
    /// <returns>Result indicating success and the assigned image ID and URL.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<(bool Success, string? AstroBinImageId, string? AstroBinImageUrl)> AssignAstroBinImageAsync(Guid itemId, string astroBinImageId)
    {
        // Sent as an anonymous object; the JSON property name comes from the member name
        // AstroBinImageId.
        var request = new { AstroBinImageId = astroBinImageId };
        var response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/{itemId}/assign-astrobin-image", request);

        // Unlike most calls here, a non-success status returns (false, null, null) instead of
        // throwing, so callers must check Success.
        if (response.IsSuccessStatusCode)
        {
            var result = await response.Content.ReadFromJsonAsync<AssignAstroBinImageResponse>();
            // Success can be true while the id and URL are null if the body deserialises to null.
            return (true, result?.AstroBinImageId, result?.AstroBinImageUrl);
        }

        return (false, null, null);
    }

    /// <summary>
    /// Removes the assigned AstroBin image from a target list item.
    /// </summary>
    /// <param name="itemId">The target list item identifier.</param>
    /// <returns>True if the image was successfully removed; otherwise, false.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<bool> RemoveAstroBinImageAsync(Guid itemId)
    {
        var response = await _httpClient.DeleteAsync($"{BaseUrl}/{itemId}/remove-astrobin-image");
        // Every non-success status, including 404, becomes false; nothing is thrown for an HTTP
        // error status.
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Manually regenerates the HiPS image for a target list item.
    /// Use this when the automatically downloaded image is outdated or corrupted.
    /// </summary>
    /// <param name="itemId">The target list item identifier.</param>
    /// <returns>The updated item with the new image path, or null if regeneration failed.</returns>
    /// <exception cref="HttpRequestException">Thrown when the API request fails.</exception>
    public async Task<TargetListItemImageDto?> RegenerateHipsImageAsync(Guid itemId)
    {
        // Posts with no request body; the item id in the route is the only input.
        var response = await _httpClient.PostAsync($"{BaseUrl}/{itemId}/regenerate-hips-image", null);

        // Any non-success status yields null, so a failed regeneration and a success whose body is
        // JSON "null" look the same to the caller.
        if (response.IsSuccessStatusCode)
        {
            return await response.Content.ReadFromJsonAsync<TargetListItemImageDto>();
        }

        return null;
    }

    #region Request/Response Models

    /// <summary>
    /// The wire shape for the from-dso endpoint; property names must match what the server binds.
    /// </summary>
    private class CreateFromDsoRequest
    {
        public Guid DsoId { get; set; }
        public List<Guid> TargetListIds { get; set; } = new();
        public int Priority { get; set; }
        public string? Notes { get; set; }
    }

    private class CreateFromCoordinatesRequest
    {
        public string Name { get; set; } = string.Empty;
        public double RightAscension { get; set; }
        public double Declination { get; set; }
        public List<Guid> TargetListIds { get; set; } = new();
        public int Priority { get; set; }
        public string? Notes { get; set; }
        public string? Description { get; set; }
    }

    private class MoveItemRequest
    {
        public Guid NewTargetListId { get; set; }
    }

    private class CopyItemRequest
    {
        public List<Guid> TargetListIds { get; set; } = new();
    }

    /// <summary>
    /// Not referenced by any method in this class; RegenerateHipsImageAsync reads
    /// TargetListItemImageDto instead.
    /// </summary>
    private class RegenerateImageResponse
    {
        public string? ImagePath { get; set; }
        public string? Message { get; set; }
    }

    /// <summary>
    /// Message is deserialised but not passed on to callers of AssignAstroBinImageAsync.
    /// </summary>
    private class AssignAstroBinImageResponse
    {
        public string? Message { get; set; }
        public string? AstroBinImageId { get; set; }
        public string? AstroBinImageUrl { get; set; }
    }

    #endregion
}
