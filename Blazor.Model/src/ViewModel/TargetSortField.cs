/*
 * Target sort fields; Type aliases ObjectType, so both share value 2.
 */
namespace Blazor.Model.ViewModel;

public enum TargetSortField
{
    Priority = 0,
    Name = 1,
    ObjectType = 2,
    Magnitude = 3,
    RightAscension = 4,
    Declination = 5,
    Constellation = 6,
    AutoRank = 7,
    CurrentAltitude = 8,
    ISSFavorableDays = 9,
    Type = ObjectType
}
