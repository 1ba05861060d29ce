/*
 * One search hit: the object, the name that matched, exact-match rank and match priority, image
 * data, observable minutes and next observable date, opposition dates, and months since
 * opposition.
 */
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.DSO;

public class DeepSkyObjectSearchResultDto
{
    public int ExactMatchRank { get; set; }
    public DeepSkyObjectImageDto ImageData { get; set; }
    public int MatchPriority { get; set; }
    public string? MatchingName { get; set; }
    public DateTime? NextObservableDate { get; set; }
    public DateTime? NextOppositionDate { get; set; }
    public DeepSkyObjectDto? Object { get; set; }
    public int? ObservableMinutes { get; set; }
    public DateTime? OppositionDate { get; set; }
    public double? TimeSinceOppositionMonths { get; set; }
}
