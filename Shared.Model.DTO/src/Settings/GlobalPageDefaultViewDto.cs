/*
 * Default view of a page for one device type, with an optional view id and a layout held as JSON.
 */
namespace Shared.Model.DTO.Settings;

public class GlobalPageDefaultViewDto
{
    public string DeviceType { get; set; } = string.Empty;
    public string? LayoutJson { get; set; }
    public string PageId { get; set; } = string.Empty;
    public string? ViewId { get; set; }
}
