using Shared.Model.DTO.AstroBin;

namespace Blazor.Services.Api.AstroBin;

/// <summary>
/// Client-side API service for AstroBin operations
/// </summary>
public interface IAstroBinApiService
{
    /// <summary>
    /// AstroBin image ids are strings, not Guids.
    /// </summary>
    Task<AstroBinImageDto?> GetImageByIdAsync(string imageId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns raw bytes with their content type so the browser can show them; null when
    /// unavailable.
    /// </summary>
    Task<(byte[] Content, string ContentType)?> GetBrowserSafeImageAsync(string imageId, CancellationToken cancellationToken = default);

    Task<AstroBinSearchResponseDto?> SearchImagesAsync(AstroBinSearchFilterDto filter, CancellationToken cancellationToken = default);

    /// <summary>
    /// Coordinates and radius go to AstroBin as given; searchRadius defaults to 1.0 and limit to
    /// 20.
    /// </summary>
    Task<AstroBinSearchResponseDto?> SearchImagesByCoordinatesAsync(
        double rightAscension, 
        double declination, 
        double searchRadius = 1.0, 
        int limit = 20, 
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Search for images by subject name (e.g., "M31", "NGC 891")
    /// </summary>
    Task<AstroBinSearchResponseDto?> SearchImagesBySubjectAsync(
        string subject,
        int limit = 20,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Get the image of the day
    /// </summary>
    Task<AstroBinImageDto?> GetImageOfTheDayAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Get the image of the day from the current day offset by <paramref name="dayOffset"/>.
    /// Use negative values to go back in time (e.g. -1 = yesterday, -30 = 30 days ago).
    /// </summary>
    Task<AstroBinImageDto?> GetImageOfTheDayAsync(int dayOffset, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get top picks (highly curated images)
    /// </summary>
    Task<AstroBinSearchResponseDto?> GetTopPicksAsync(
        int limit = 20, 
        int offset = 0, 
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Never null, unlike the other calls; gives at most count images, and the optional field of
    /// view in degrees narrows the choice.
    /// </summary>
    Task<List<AstroBinImageDto>> GetBestImagesForSubjectAsync(
        string subject,
        int count = 1,
        double? fovWidthDegrees = null,
        double? fovHeightDegrees = null,
        CancellationToken cancellationToken = default);
}
