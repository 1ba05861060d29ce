/*
 * Twilight events a rule can refer to; astronomical dawn is the only one.
 */
namespace Shared.Model.DTO.Settings;

public enum RuntimeSafetyTwilightReference
{
    AstronomicalDawn
}
