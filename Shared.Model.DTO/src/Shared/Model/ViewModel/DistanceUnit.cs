/*
 * Distance units; some units appear under two spellings as separate values.
 */
namespace Shared.Model.ViewModel;

public enum DistanceUnit
{
    KiloLightYear,
    Kiloparsecs,
    LightYear,
    LightYears,
    MegaLightYear,
    MegalightYear,
    Parsecs
}
