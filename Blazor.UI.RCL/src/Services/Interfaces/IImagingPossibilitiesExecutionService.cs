using Shared.Services.Astronomy;

namespace Blazor.UI.RCL.Services.Interfaces;

/// <summary>
/// Defines a service contract for calculating imaging possibilities for targets
/// based on observation requests, equipment configurations, and Bortle scale filters
/// </summary>
public interface IImagingPossibilitiesExecutionService
{
    /// <summary>
    /// Calculates imaging possibilities for targets across multiple clusters and Bortle scales
    /// </summary>
    /// <param name="request">The calculation request containing targets, clusters, equipment, and Bortle scales</param>
    /// <param name="cancellationToken">Token to cancel the operation</param>
    /// <returns>List of daily imaging possibilities with detailed observability and scoring information</returns>
    Task<List<DailyImagingPossibility>> CalculateAsync(
        ImagingPossibilitiesCalculationRequest request,
        CancellationToken cancellationToken = default);
}
