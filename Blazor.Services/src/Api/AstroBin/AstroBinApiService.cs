/*
 * Client-side access to the backend's api/astrobin endpoints for single images, image bytes,
 * searches, Image of the Day, Top Picks and subject-based best images. Every public method catches
 * all exceptions, logs them and returns a neutral value instead of throwing: null for single-image
 * lookups, an empty AstroBinSearchResponseDto for searches, an empty list for best images. Callers
 * therefore cannot tell a failed call from an empty result by the return value alone. The class
 * holds no state beyond the injected HttpClient and logger, so its calls have no required order.
 */
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.AstroBin;
using System.Net.Http.Json;

namespace Blazor.Services.Api.AstroBin;

public class AstroBinApiService : IAstroBinApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<AstroBinApiService> _logger;

    public AstroBinApiService(HttpClient httpClient, ILogger<AstroBinApiService> logger)
    {
        // Unlike the initialization service, the constructor does not null-check its dependencies.
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<AstroBinImageDto?> GetImageByIdAsync(string imageId, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Fetching AstroBin image by ID: {ImageId}", imageId);
            
            var request = new AstroBinImageRequestDto { ImageId = imageId };
            // The image id travels in a POST body rather than in the URL, so it needs no escaping
            // here.
            var response = await _httpClient.PostAsJsonAsync("api/astrobin/get-image", request, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                // Not-found and other failures both return null; only the log level differs.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    _logger.LogWarning("AstroBin image not found: {ImageId}", imageId);
                    return null;
                }

                _logger.LogError("API error fetching AstroBin image {ImageId}: {StatusCode}", imageId, response.StatusCode);
                return null;
            }

            var result = await response.Content.ReadFromJsonAsync<AstroBinImageDto>(cancellationToken);
            // Logs whether the result carries inline base64 image data along with its cached
            // content type and format.
            _logger.LogInformation(
                "[AstroBinDebug] GetImageByIdAsync success lookup={LookupKey} resultId={ResultId} hash={Hash} hasInline={HasInline} contentType={ContentType} format={Format}",
                imageId,
                result?.Id,
                result?.Hash,
                !string.IsNullOrWhiteSpace(result?.CachedImageDataBase64),
                result?.CachedImageContentType,
                result?.CachedImageFormat);
            _logger.LogInformation("Successfully retrieved AstroBin image: {ImageId}", imageId);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching AstroBin image by ID: {ImageId}", imageId);
            return null;
        }
    }

    /// <summary>
    /// Returns the raw image bytes and their media type as a nullable tuple, or null on any
    /// failure.
    /// </summary>
    public async Task<(byte[] Content, string ContentType)?> GetBrowserSafeImageAsync(
        string imageId,
        CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Fetching browser-safe AstroBin image data for ID: {ImageId}", imageId);

            var response = await _httpClient.GetAsync(
                $"api/astrobin/image-file/{Uri.EscapeDataString(imageId)}",
                cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    _logger.LogWarning("Browser-safe AstroBin image not found: {ImageId}", imageId);
                    return null;
                }

                _logger.LogError(
                    "API error fetching browser-safe AstroBin image {ImageId}: {StatusCode}",
                    imageId,
                    response.StatusCode);
                return null;
            }

            // MediaType holds only the type itself, for example image/jpeg, without any parameters
            // from the header.
            var contentType = response.Content.Headers.ContentType?.MediaType;
            var content = await response.Content.ReadAsByteArrayAsync(cancellationToken);

            // An empty body or a missing content type is treated like a failure, so a non-null
            // result always has bytes and a non-blank type.
            if (content.Length == 0 || string.IsNullOrWhiteSpace(contentType))
            {
                _logger.LogWarning(
                    "Browser-safe AstroBin image response was empty or missing content type: {ImageId}",
                    imageId);
                return null;
            }

            _logger.LogInformation(
                "[AstroBinDebug] GetBrowserSafeImageAsync success lookup={LookupKey} contentType={ContentType} bytes={ByteCount}",
                imageId,
                contentType,
                content.Length);

            return (content, contentType);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching browser-safe AstroBin image for ID: {ImageId}", imageId);
            return null;
        }
    }

    public async Task<AstroBinSearchResponseDto> SearchImagesAsync(AstroBinSearchFilterDto filter, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Searching AstroBin images with filter");
            
            var response = await _httpClient.PostAsJsonAsync("api/astrobin/search", filter, cancellationToken);
            // A non-success status throws here and is caught below, turning HTTP errors into an
            // empty response.
            response.EnsureSuccessStatusCode();

            var result = await response.Content.ReadFromJsonAsync<AstroBinSearchResponseDto>(cancellationToken);
            _logger.LogInformation("AstroBin search returned {Count} images", result?.Objects.Count ?? 0);
            // A null deserialization result is also replaced by an empty response, so this method
            // never returns null.
            return result ?? new AstroBinSearchResponseDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error searching AstroBin images");
            return new AstroBinSearchResponseDto();
        }
    }

    public async Task<AstroBinSearchResponseDto> SearchImagesByCoordinatesAsync(
        double rightAscension, 
        double declination, 
        double searchRadius = 1.0, 
        int limit = 20, 
        CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Searching AstroBin images by coordinates: RA={Ra}, Dec={Dec}, Radius={Radius}", 
                rightAscension, declination, searchRadius);

            // The doubles are formatted with the invariant culture.
            var response = await _httpClient.GetAsync(
                FormattableString.Invariant($"api/astrobin/search/coordinates?ra={rightAscension}&dec={declination}&radius={searchRadius}&limit={limit}"), 
                cancellationToken);
            
            response.EnsureSuccessStatusCode();

            var result = await response.Content.ReadFromJsonAsync<AstroBinSearchResponseDto>(cancellationToken);
            _logger.LogInformation("Coordinate search returned {Count} images", result?.Objects.Count ?? 0);
            return result ?? new AstroBinSearchResponseDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error searching AstroBin images by coordinates");
            return new AstroBinSearchResponseDto();
        }
    }

    public async Task<AstroBinSearchResponseDto> SearchImagesBySubjectAsync(
        string subject, 
        int limit = 20, 
        CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Searching AstroBin images by subject: {Subject}", subject);

            var response = await _httpClient.GetAsync(
                $"api/astrobin/search/subject?subject={Uri.EscapeDataString(subject)}&limit={limit}", 
                cancellationToken);
            
            response.EnsureSuccessStatusCode();

            var result = await response.Content.ReadFromJsonAsync<AstroBinSearchResponseDto>(cancellationToken);
            _logger.LogInformation("Subject search returned {Count} images", result?.Objects.Count ?? 0);
            return result ?? new AstroBinSearchResponseDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error searching AstroBin images by subject");
            return new AstroBinSearchResponseDto();
        }
    }

    public async Task<AstroBinImageDto?> GetImageOfTheDayAsync(CancellationToken cancellationToken = default)
    {
        // Offset 0 is passed on, requesting the current Image of the Day.
        return await GetImageOfTheDayAsync(0, cancellationToken);
    }

    public async Task<AstroBinImageDto?> GetImageOfTheDayAsync(int dayOffset, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Fetching AstroBin Image of the Day with offset: {DayOffset}", dayOffset);

            // The offset is sent as a path segment, and any value is passed through unchecked.
            var response = await _httpClient.GetAsync(
                $"api/astrobin/image-of-the-day/{dayOffset}",
                cancellationToken);

            // Every non-success status, not just 404, is logged as not found and returns null.
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Image of the Day not found for offset: {DayOffset}", dayOffset);
                return null;
            }

            var result = await response.Content.ReadFromJsonAsync<AstroBinImageDto>(cancellationToken);
            _logger.LogInformation("Successfully retrieved Image of the Day");
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching AstroBin Image of the Day");
            return null;
        }
    }

    public async Task<AstroBinSearchResponseDto> GetTopPicksAsync(int limit = 20, int offset = 0, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("Fetching AstroBin Top Picks with limit: {Limit}, offset: {Offset}", limit, offset);

            // limit and offset are passed straight to the backend for paging, with defaults of 20
            // and 0.
            var response = await _httpClient.GetAsync(
                $"api/astrobin/top-picks?limit={limit}&offset={offset}",
                cancellationToken);

            response.EnsureSuccessStatusCode();

            var result = await response.Content.ReadFromJsonAsync<AstroBinSearchResponseDto>(cancellationToken);
            _logger.LogInformation("Top Picks returned {Count} images", result?.Objects.Count ?? 0);
            return result ?? new AstroBinSearchResponseDto();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching AstroBin Top Picks");
            return new AstroBinSearchResponseDto();
        }
    }

    public async Task<List<AstroBinImageDto>> GetBestImagesForSubjectAsync(
        string subject, 
        int count = 1, 
        double? fovWidthDegrees = null, 
        double? fovHeightDegrees = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation(
                "Fetching best AstroBin images for subject: {Subject}, Count: {Count}, FOV: {FovWidth}°x{FovHeight}°",
                subject, count, fovWidthDegrees, fovHeightDegrees);

            // count is always sent, while each field-of-view dimension is added only when
            // supplied, using invariant formatting as for coordinates.
            var queryParams = new List<string> { $"count={count}" };
            if (fovWidthDegrees.HasValue)
                queryParams.Add(FormattableString.Invariant($"fovWidthDegrees={fovWidthDegrees.Value}"));
            if (fovHeightDegrees.HasValue)
                queryParams.Add(FormattableString.Invariant($"fovHeightDegrees={fovHeightDegrees.Value}"));

            // For subject "M 31", count 2 and width 1.5 with no height, the request becomes
            // api/astrobin/best-images/M%2031?count=2&fovWidthDegrees=1.5.
            var queryString = string.Join("&", queryParams);
            
            var response = await _httpClient.GetAsync(
                $"api/astrobin/best-images/{Uri.EscapeDataString(subject)}?{queryString}",
                cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                // A 404 means no suitable image and is logged as information; other statuses are
                // logged as errors, and both return an empty list.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    _logger.LogInformation("No suitable AstroBin images found for subject: {Subject}", subject);
                    return new List<AstroBinImageDto>();
                }

                _logger.LogError("API error fetching best AstroBin images for subject {Subject}: {StatusCode}", 
                    subject, response.StatusCode);
                return new List<AstroBinImageDto>();
            }

            var result = await response.Content.ReadFromJsonAsync<List<AstroBinImageDto>>(cancellationToken);
            _logger.LogInformation("Successfully retrieved {Count} best AstroBin images for subject: {Subject}", 
                result?.Count ?? 0, subject);
            // A null deserialization result becomes an empty list, so callers can always enumerate
            // the result.
            return result ?? new List<AstroBinImageDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching best AstroBin images for subject: {Subject}", subject);
            return new List<AstroBinImageDto>();
        }
    }
}
