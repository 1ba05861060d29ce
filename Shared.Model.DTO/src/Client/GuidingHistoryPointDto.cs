/*
 * Holds one timestamped guiding sample whose RA, Dec and total RMS values can each be absent.
 */
namespace Shared.Model.DTO.Client;

public class GuidingHistoryPointDto
{
    public DateTime    TimestampUtc { get; set; }
    public double?     RaRms        { get; set; }
    public double?     DecRms       { get; set; }
    public double?     TotalRms     { get; set; }
}
