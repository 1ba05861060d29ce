/*
 * Query for one license's sequencer log: optional category, date range, minimum level and
 * since-time, with Skip and Take paging that both start at 0.
 */
namespace Shared.Model.DTO.Client;

public class SequencerLogQueryDto
{
    public string? Category { get; set; }
    public Guid ClientLicenseId { get; set; }
    public DateTime? FromDate { get; set; }
    public double? MinLevel { get; set; }
    public DateTime? SinceTimestamp { get; set; }
    public int Skip { get; set; }
    public int Take { get; set; }
    public DateTime? ToDate { get; set; }
}
