/*
 * Archive formats for cloud exports; Zip is 0 and thus the default.
 */
namespace Shared.Model.DTO.CloudStorage;

public enum CloudExportArchiveFormatDto
{
    Zip = 0,
    TarGz = 1,
    Apf = 2,
}
