using FitsLibrary;
using FitsLibrary.DocumentParts;

namespace Blazor.Services.Core.FITS.Interfaces
{
    /// <summary>
    /// Middleware-based FITS file service using FitsLibrary where possible and
    /// a cfitsio wrapper for operations that FitsLibrary cannot easily do.
    /// Designed to work with files saved by cfitsio that may contain CHECKSUM/DATASUM records.
    /// </summary>
    public interface IFitsService : IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Reads a FITS file using FitsLibrary, tolerant of non-standard headers.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        Task<FitsLibrary.FitsDocument> ReadFitsFileAsync(string filePath);

        /// <summary>
        /// Reads just the FITS header (PrimaryHeader) without pixel data.
        /// This is a lightweight operation that doesn't load the full image data into memory.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <param name="hduIndex">The HDU index to read header from (default: 0)</param>
        Task<Header?> ReadFitsHeaderOnlyAsync(string filePath, int hduIndex = 0);

        /// <summary>
        /// Gets a value from the FITS header by key.
        /// </summary>
        /// <param name="document">The document to read from</param>
        /// <param name="key">Header key</param>
        /// <param name="defaultValue">Default value if key not found</param>
        /// <param name="hduIndex">The HDU index to search in (default: 0 for primary HDU)</param>
        /// <returns>The header value or default</returns>
        T? GetHeaderValue<T>(FitsDocument document, string key, T? defaultValue = default, int hduIndex = 0);

        /// <summary>
        /// Gets a value from a FITS file header without loading pixel data.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <param name="key">Header key</param>
        /// <param name="defaultValue">Default value if key not found</param>
        /// <param name="hduIndex">The HDU index to read from (default: 0)</param>
        /// <returns>The header value or default</returns>
        Task<T?> GetHeaderValueAsync<T>(string filePath, string key, T? defaultValue = default, int hduIndex = 0);

        /// <summary>
        /// Updates a header value in a FITS file.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <param name="key">Header key</param>
        /// <param name="value">Value to set</param>
        /// <param name="comment">Optional comment</param>
        /// <returns>True if successful</returns>
        Task<bool> UpdateFitsHeaderAsync(string filePath, string key, object value, string? comment = null);

        /// <summary>
        /// Gets the primary HDU header from a FITS document.
        /// </summary>
        object? GetPrimaryHeader(FitsDocument document);

        /// <summary>
        /// Gets the embedded CHECKSUM from a FITS file header.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <returns>The checksum value or null if not found</returns>
        Task<string?> GetChecksumFromHeaderAsync(string filePath);

        /// <summary>
        /// Updates the embedded CHECKSUM in a FITS file header.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <param name="checksum">The checksum value to write</param>
        /// <returns>True if successful</returns>
        Task<bool> UpdateChecksumInHeaderAsync(string filePath, string checksum);

        /// <summary>
        /// Gets all header records from a FITS file as a dictionary.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <param name="hduIndex">The HDU index to read from (default: 0 for primary HDU)</param>
        /// <returns>Dictionary of header key-value pairs with comments</returns>
        Task<Dictionary<string, FitsHeaderEntry>> GetAllHeadersAsync(string filePath, int hduIndex = 0);

        /// <summary>
        /// Updates multiple header values in a FITS file.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <param name="headers">Dictionary of header key-value pairs to update</param>
        /// <param name="hduIndex">The HDU index to update (default: 0 for primary HDU)</param>
        /// <returns>True if all updates were successful</returns>
        Task<bool> UpdateMultipleHeadersAsync(string filePath, Dictionary<string, object> headers, int hduIndex = 0);

        /// <summary>
        /// Reads FITS header records directly from the FITS file format without using FitsLibrary.
        /// This returns the actual FITS header records as written in the file, preserving the original
        /// header structure and all custom records. Useful for preserving headers when copying files.
        /// </summary>
        /// <param name="filePath">Path to the FITS file</param>
        /// <returns>Dictionary of header key-value pairs exactly as written in the FITS file</returns>
        /// <remarks>
        /// This method directly parses the FITS file format to read the raw header records.
        /// Unlike GetAllHeadersAsync which uses FitsLibrary and may include metadata or formatting
        /// added by FitsLibrary, this method returns records exactly as they appear in the file.
        /// </remarks>
        Task<Dictionary<string, string>> ReadRawFitsHeadersAsync(string filePath);
    }
}
