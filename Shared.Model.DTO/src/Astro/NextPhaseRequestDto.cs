/*
 * Asks for the next occurrence of TargetPhase after FromDate, as one request.
 */
namespace Shared.Model.DTO.Astro;

public class NextPhaseRequestDto
{
    public DateTime FromDate { get; set; }
    public double TargetPhase { get; set; }
}
