/*
 * Twilight kinds; astronomical twilight is the only value defined here.
 */
namespace Shared.Model.DTO.Settings;

public enum ETwilightType
{
    Astronomical
}
