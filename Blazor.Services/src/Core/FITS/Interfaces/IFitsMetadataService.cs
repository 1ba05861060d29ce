using Blazor.Model.AImage;

namespace Blazor.Services.Core.FITS.Interfaces
{
    /// <summary>
    /// Middleware service for reading FITS file metadata without full file copying.
    /// Provides lightweight metadata extraction for FITS files.
    /// </summary>
    public interface IFitsMetadataService : IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Reads embedded FITS headers from a file without loading pixel data into memory.
        /// Half the memory vs reading the entire file via ReadFitsFileAsync.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        Task<Dictionary<string, string>> ReadEmbeddedHeadersAsync(string filePath);

        /// <summary>
        /// Reads import-oriented metadata in a single file open.
        /// </summary>
        Task<ImportMetadataReadResult> ReadImportMetadataAsync(string filePath, Guid targetId, bool computeChecksumIfMissing = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Reads FITS metadata from a file and creates a fully populated AstroImageBlazor object.
        /// Uses middleware/cached data instead of copying entire file.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <param name="targetId">The ID of the target this image belongs to</param>
        /// <param name="checksum">Pre-calculated checksum for the file</param>
        Task<AstroImageBlazor> ReadFitsMetadataAsync(string filePath, Guid targetId, string checksum);

        /// <summary>
        /// Calculates MD5 checksum for a file using middleware optimization. No file copying occurs,
        /// reads the file as a stream while calculating the checksum, and releases the file when finished.
        /// </summary>
        /// <param name="filePath">Path to the file to checksum</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>MD5 checksum as lowercase hex string</returns>
        Task<string> CalculateChecksumAsync(string filePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Indicates whether embedded metadata writes are supported for the given file type.
        /// </summary>
        /// <param name="filePath">Path to the file</param>
        bool SupportsEmbeddedHeaderWriteback(string filePath);

        /// <summary>
        /// Updates embedded FITS header records for supported file types using middleware/native paths.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <param name="headers">Header key/value pairs to persist</param>
        Task<bool> UpdateEmbeddedHeadersAsync(string filePath, IReadOnlyDictionary<string, object> headers);

        /// <summary>
        /// Updates the FITS header with the image's database ID if not already set.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <param name="id">The database ID to write</param>
        Task UpdateFitsHeaderWithId(string filePath, Guid id);

        /// <summary>
        /// Gets the checksum from FITS header if present.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        Task<string?> GetChecksumFromHeaderAsync(string filePath);

        /// <summary>
        /// Updates the checksum in the FITS header.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <param name="checksum">The checksum to write</param>
        Task<bool> UpdateChecksumInHeaderAsync(string filePath, string checksum);

        /// <summary>
        /// Updates multiple header values in a single FITS file operation.
        /// Returns true if headers were updated, false if no update occurred.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <param name="id">The database ID to write</param>
        /// <param name="checksum">The checksum to write (can be null to remove)</param>
        /// <param name="imagingGoalId">Optional imaging goal ID to write</param>
        /// <param name="additionalHeaders">Optional dictionary of additional FITS header key-value pairs</param>
        Task<bool> UpdateFitsHeaderBatchAsync(string filePath, Guid id, string? checksum,
            Guid? imagingGoalId = null,
            IReadOnlyDictionary<string, object>? additionalHeaders = null);
    }
}
