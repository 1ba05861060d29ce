namespace Shared.Model.DTO.Settings;

/// <summary>
/// Where the current filter of a camera with manual filter changes comes from: typed in the app
/// (DirectInput, also named AstroManager and DirectUser), or NINA's manual filter wheel
/// (NinaManualFilterWheel, also named Nina and NinaFilterWheel).
/// </summary>
public enum EManualFilterChangeSource
{
    DirectInput,
    NinaManualFilterWheel,
    AstroManager = DirectInput,
    DirectUser = DirectInput,
    Nina = NinaManualFilterWheel,
    NinaFilterWheel = NinaManualFilterWheel
}
