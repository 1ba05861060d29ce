using Shared.Model.DTO.AImage;

namespace Blazor.Services.Api.AImage.Interfaces;

/// <summary>
/// Reads statistics only; every per-target method takes the target id.
/// </summary>
public interface IImageStatisticsApiService
{
    /// <summary>
    /// Gets general statistics on the image collection
    /// </summary>
    Task<ImageStatisticsDto?> GetImageStatisticsAsync();

    /// <summary>
    /// Gets the exposure summary grouped by filter for a specific target
    /// </summary>
    Task<Dictionary<string, double>> GetExposureSummaryByFilterAsync(Guid targetId);

    /// <summary>
    /// Gets the mean values (quality metrics) by filter for a specific target
    /// </summary>
    Task<Dictionary<string, double>> GetMeanValuesByFilterAsync(Guid targetId);

    /// <summary>
    /// Gets the median values (quality metrics) by filter for a specific target
    /// </summary>
    Task<Dictionary<string, double>> GetMedianValuesByFilterAsync(Guid targetId);

    /// <summary>
    /// Calculates the total exposure time for a specific target
    /// </summary>
    Task<double> GetTotalExposureTimeAsync(Guid targetId);

    /// <summary>
    /// Gets all unique camera types in the collection
    /// </summary>
    Task<List<string>> GetUniqueCamerasAsync();

    /// <summary>
    /// Gets all unique telescopes in the collection
    /// </summary>
    Task<List<string>> GetUniqueTelescopesAsync();

    /// <summary>
    /// Gets all unique observers in the collection
    /// </summary>
    Task<List<string>> GetUniqueObserversAsync();
}
