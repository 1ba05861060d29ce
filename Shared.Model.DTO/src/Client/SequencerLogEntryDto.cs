/*
 * One sequencer log line with its id, level, message, optional target name and timestamp.
 */
namespace Shared.Model.DTO.Client;

public class SequencerLogEntryDto
{
    public Guid Id { get; set; }
    public SequencerLogLevel Level { get; set; }
    public string? Message { get; set; }
    public string? TargetName { get; set; }
    public DateTime Timestamp { get; set; }
}
