/*
 * Fields a search can sort by; None is listed first, so it is 0 and the default.
 */
namespace Shared.Model.DTO.DSO;

public enum SortField
{
    None,
    BaseType,
    Declination,
    Identifier,
    Magnitude,
    Name,
    ObjectType,
    Observability,
    ObservabilityDuration,
    Observable,
    ObservableMinutes,
    Popularity,
    Ra,
    Relevance,
    RightAscension,
    Size
}
