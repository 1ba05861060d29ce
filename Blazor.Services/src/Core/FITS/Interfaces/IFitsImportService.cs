using Blazor.Model.AImage;
using System;

namespace Blazor.Services.Core.FITS.Interfaces
{
    /// <summary>
    /// Provides functionality for importing FITS files and directories into the system.
    /// </summary>
    public interface IFitsImportService
    {
        /// <summary>
        /// Imports all FITS files from a directory into the specified target.
        /// Avoids importing duplicates by checking if files have already been imported.
        /// </summary>
        /// <param name="targetId">The ID of the target to associate imported images with</param>
        /// <param name="directoryPath">The directory to import from</param>
        /// <param name="progress">Optional progress reporter</param>
        /// <returns>True if import was successful</returns>
        Task<bool> ImportImagesAsync(Guid targetId, string directoryPath, IProgress<int> progress = null);

        /// <summary>
        /// Imports a single FITS file and adds it to the repository.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <param name="targetId">The ID of the target to associate the image with</param>
        /// <returns>The imported image, or null if import failed</returns>
        Task<AstroImageBlazor> ImportFitsFileAsync(string filePath, Guid targetId, string checksum = null);

        /// <summary>
        /// Checks if a file has already been imported by its checksum.
        /// </summary>
        /// <param name="filePath">Path to the file to check</param>
        /// <param name="checksum">Optional pre-calculated checksum</param>
        /// <returns>True if file has already been imported</returns>
        Task<bool> IsFileAlreadyImportedAsync(string filePath, string checksum = null);
    }
}
