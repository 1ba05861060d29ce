/*
 * Settings for a search around a center RA and Dec within a radius in degrees, with an active flag
 * and a distance sort direction.
 */
namespace Shared.Model.DTO.DSO;

public class SearchNearbyDto
{
    public double CenterDec { get; set; }
    public double CenterRA { get; set; }
    public bool IsActive { get; set; }
    public double SearchRadiusDegrees { get; set; }
    public bool SortByDistanceAscending { get; set; }
}
