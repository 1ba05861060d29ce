namespace Shared.Model.DTO.Scheduler;

/// <summary>
/// Lowest score of each grade band; a score below DMinScore is band E.
/// </summary>
public class ImageGradeThresholds
{
    public int AMinScore { get; set; } = 85;
    public int BMinScore { get; set; } = 70;
    public int CMinScore { get; set; } = 55;
    public int DMinScore { get; set; } = 40;
}
