using Shared.Model.Common;
using Shared.Model.DTO.AImage;

namespace Blazor.Services.Api.AImage.Interfaces;

/// <summary>
/// Client contract for the astro image library endpoints.
/// </summary>
public interface IAstroImageApiService
{
    /// <summary>
    /// Two list calls exist; which images each one returns is decided by the server.
    /// </summary>
    Task<IEnumerable<AstroImageDto>> GetAllImagesAsync();
    Task<IEnumerable<AstroImageDto>> GetLibraryImagesAsync();
    Task<AstroImageDto?> GetImageByIdAsync(Guid id);
    Task<AstroImageDto> CreateImageAsync(AstroImageDto imageDto);
    Task<AstroImageBatchCreateResultDto> CreateImagesAsync(IEnumerable<AstroImageDto> imageDtos);
    Task<AstroImageDto?> UpdateImageAsync(AstroImageDto imageDto);
    Task<bool> DeleteImageAsync(Guid id);
    /// <summary>
    /// Result is nullable, so a failed request gives null rather than an exception.
    /// </summary>
    Task<PrepareAstroImagesForReimportResultDto?> PrepareImagesForReimportAsync(IEnumerable<Guid> astroImageIds);
    Task<IEnumerable<AstroImageDto>> GetImagesByTargetAsync(Guid targetId);
    /// <summary>
    /// Both arguments are nullable, so a lookup can use the file path, the checksum or both.
    /// </summary>
    Task<AstroImageDto?> GetImageByFilePathOrChecksumAsync(string? filePath, string? checksum);
    /// <summary>
    /// The checksum defaults to null, giving a path-only check.
    /// </summary>
    Task<bool> IsFileAlreadyImportedAsync(string? filePath, string? checksum = null);
    Task<int> GetImageCountAsync();

    /// <summary>
    /// Gets paginated images
    /// </summary>
    Task<PaginatedList<AstroImageDto>> GetImagesPaginatedAsync(
        int pageNumber = 1,
        int pageSize = 20,
        string sortBy = "CaptureDate",
        bool sortDescending = true);

    /// <summary>
    /// Gets distinct filter values from the server.
    /// </summary>
    Task<List<string>> GetUniqueFiltersAsync();

    /// <summary>
    /// Gets unique values for instruments/cameras
    /// </summary>
    Task<List<string>> GetUniqueInstrumentsAsync();

    /// <summary>
    /// The same lookup is also declared on IImageStatisticsApiService, so both implementations must
    /// stay in step.
    /// </summary>
    Task<List<string>> GetUniqueTelescopesAsync();

    Task<List<string>> GetUniqueObserversAsync();

    /// <summary>
    /// Cameras and instruments are separate lookups with different results.
    /// </summary>
    Task<List<string>> GetUniqueCamerasAsync();

    /// <summary>
    /// Formats an exposure time given in seconds as a human-readable string.
    /// </summary>
    string FormatExposureTime(double totalSeconds);
}
