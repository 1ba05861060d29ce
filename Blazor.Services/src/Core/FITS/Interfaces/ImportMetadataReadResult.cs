using Blazor.Model.AImage;

namespace Blazor.Services.Core.FITS.Interfaces
{
    /// <summary>
    /// What one header read yields for an import: the image metadata (null when the file could not
    /// be read), the checksum already stored in the file's header (null when absent), and the
    /// checksum the image carries, which is the header's one, a computed one or null.
    /// </summary>
    public sealed class ImportMetadataReadResult
    {
        public AstroImageBlazor? Image { get; set; }
        public string? HeaderChecksum { get; set; }
        public string? Checksum { get; set; }
    }
}
