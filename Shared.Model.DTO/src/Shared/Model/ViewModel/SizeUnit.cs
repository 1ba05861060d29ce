/*
 * Angular size units; degrees, arcminutes and arcseconds each have several spellings.
 */
namespace Shared.Model.ViewModel;

public enum SizeUnit
{
    ArcMinute,
    ArcSecond,
    Arcdeg,
    Arcmin,
    Arcminutes,
    Arcsec,
    Arcseconds,
    Degree,
    Degrees
}
