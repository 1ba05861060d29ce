/*
 * A date paired with a latitude and longitude, sent as one request.
 */
namespace Shared.Model.DTO.Astro;

public class LocationDateRequestDto
{
    public DateTime Date { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}
