/*
 * Saves a target search filter under a name and a quick filter type.
 */
using Shared.Model.Enums;

namespace Shared.Model.DTO.DSO;

public class CreateSavedFilterDto
{
    public Shared.Model.DTO.ATarget.TargetSearchFilterDto Filter { get; set; }
    public QuickFilterType FilterType { get; set; }
    public string Name { get; set; } = string.Empty;
}
