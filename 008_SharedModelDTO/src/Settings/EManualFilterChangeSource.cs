namespace Shared.Model.DTO.Settings;

public enum EManualFilterChangeSource
{
    AstroManager,
    DirectInput,
    DirectUser,
    Nina,
    NinaFilterWheel,
    NinaManualFilterWheel
}
