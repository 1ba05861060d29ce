/*
 * Turns equipment entries into anonymous overlay objects for script-side rendering, each with its
 * computed field of view. Only items flagged both to show as an overlay and currently visible are
 * kept, and an empty list gives an empty array.
 */
using Shared.Model.DTO.Settings;
using System.Collections.Generic;
using System.Linq;

namespace Blazor.UI.RCL.Services {
    public class FovOverlayService : IFovOverlayService {

        public FovOverlayService() {
        }

        public object[] PrepareEquipmentOverlaysForJavaScript(List<EquipmentDto> equipment) {
            var overlays = equipment
                .Where(e => e.ShowAsOverlay && e.IsOverlayVisible)
                .ToList()
                .Select(equipment => {
                    var fov = equipment.CalculateEquipmentFOV();
                    // Rotation adds the camera's sky position angle to the overlay's own rotation,
                    // so 30 plus 15 gives 45.
                    return new {
                        Id = equipment.Id.ToString(),
                        Name = equipment.NameOfEquipment,
                        Width = fov.Width,
                        Height = fov.Height,
                        Color = equipment.OverlayColor,
                        IsVisible = equipment.IsOverlayVisible,
                        Rotation = equipment.OverlayRotationDegrees + equipment.Camera.SkyPA
                    };
                })
                .ToArray();

            return overlays;
        }
    }
}
