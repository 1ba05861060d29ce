/*
 * Popularity levels in alphabetical order; High is listed first, so it is 0 and the default.
 */
namespace Shared.Model.DTO.DSO;

public enum PopularityLevel
{
    High,
    Low,
    Medium,
    Popular
}
