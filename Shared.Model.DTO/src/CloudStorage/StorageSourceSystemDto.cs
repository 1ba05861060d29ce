/*
 * Origin of a stored item; Unknown is 0, the default for unset values.
 */
namespace Shared.Model.DTO.CloudStorage;

public enum StorageSourceSystemDto
{
    Unknown = 0,
    NinaCapture = 1,
    ImageImport = 2,
    ManualUpload = 3,
    GeneratedPreview = 4,
    GeneratedExport = 5,
    AstroManager = 6,
}
