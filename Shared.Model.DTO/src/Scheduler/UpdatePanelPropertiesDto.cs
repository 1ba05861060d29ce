/*
 * Sets a panel's enabled flag and optional shooting order, looked up by panel id.
 */
namespace Shared.Model.DTO.Scheduler;

public class UpdatePanelPropertiesDto
{
    public bool IsEnabled { get; set; }
    public Guid PanelId { get; set; }
    public int? ShootingOrder { get; set; }
}
