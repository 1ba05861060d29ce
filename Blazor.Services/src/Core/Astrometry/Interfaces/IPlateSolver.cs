using Blazor.Model.Astrometry;

namespace Blazor.Services.Core.Astrometry.Interfaces;

/// <summary>
/// Interface for astronomical plate solving functionality
/// </summary>
public interface IPlateSolver
{
    /// <summary>
    /// Solves the field for an image file
    /// </summary>
    /// <param name="imagePath">Path to the image file to solve</param>
    /// <param name="hints">Optional hints for the solving process</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Plate solve result</returns>
    Task<PlateSolveResult> SolveFieldAsync(string imagePath, PlateSolveHint? hints = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Solves the field directly from a 16-bit data array in memory
    /// </summary>
    /// <param name="imageData">16-bit image data</param>
    /// <param name="width">Image width</param>
    /// <param name="height">Image height</param>
    /// <param name="hints">Optional hints for the solving process</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Plate solve result</returns>
    Task<PlateSolveResult> SolveFieldAsync(ushort[] imageData, int width, int height, PlateSolveHint? hints = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets or sets the path to the solve-field executable
    /// </summary>
    string SolveFieldPath { get; set; }

    /// <summary>
    /// Gets or sets the path to the star pattern database index
    /// </summary>
    string IndexPath { get; set; }

    /// <summary>
    /// Gets or sets the path to the star catalog configuration
    /// </summary>
    string ConfigPath { get; set; }

    /// <summary>
    /// Gets or sets the temporary directory for processing
    /// </summary>
    string TempDirectory { get; set; }

    /// <summary>
    /// Gets or sets the timeout for solving operation in seconds
    /// </summary>
    int TimeoutSeconds { get; set; }
}
