// Stand-in for the FitsLibrary package, which no registry serves: only the members this program calls.
using FitsLibrary.DocumentParts;

namespace FitsLibrary
{
    public static class FitsDocumentHelper
    {
        /// <summary>
        /// Reads the primary header only; the file is read up to the block holding END.
        /// </summary>
        public static async Task<Header> ReadHeaderAsync(string filePath)
        {
            await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, FitsHeaderParser.BlockSize, useAsync: true);
            return await FitsHeaderParser.ReadHeaderAsync(stream).ConfigureAwait(false)
                ?? throw new InvalidDataException($"The file holds no FITS header: {filePath}");
        }
    }
}
