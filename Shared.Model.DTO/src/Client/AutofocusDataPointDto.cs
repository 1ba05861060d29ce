/*
 * One autofocus sample: focuser position, measured HFR and number of stars counted.
 */
namespace Shared.Model.DTO.Client;

public class AutofocusDataPointDto
{
    public double Hfr { get; set; }
    public int Position { get; set; }
    public int StarCount { get; set; }
}
