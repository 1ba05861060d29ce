using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Returns plain objects so JS interop can serialize them without a shared C# type.
/// </summary>
public interface IFovOverlayService
{
    /// <summary>
    /// Prepares frame overlays from instrument profiles for JavaScript rendering.
    /// Returns an array of objects with frame geometry data in angular units.
    /// </summary>
    object[] PrepareEquipmentOverlaysForJavaScript(List<EquipmentDto> equipment);
}
