/*
 * Code-behind for a flat-panel card that takes connection, light, brightness and cover state from
 * its parent and reports user actions back through event callbacks. The brightness value the card
 * sends is kept locally and seeded once from the incoming Brightness.
 */
using Microsoft.AspNetCore.Components;

namespace Blazor.UI.RCL.Components.Client.Equipment
{
    public partial class FlatPanelEquipmentCard
    {
        [Parameter] public bool IsConnected { get; set; }

        [Parameter] public bool? LightOn { get; set; }

        [Parameter] public int? Brightness { get; set; }

        [Parameter] public string? CoverState { get; set; }

        [Parameter] public bool? SupportsOpenClose { get; set; }

        [Parameter] public EventCallback OnConnect { get; set; }

        [Parameter] public EventCallback OnDisconnect { get; set; }

        [Parameter] public EventCallback<bool> OnToggleLight { get; set; }

        [Parameter] public EventCallback<int> OnSetBrightness { get; set; }

        [Parameter] public EventCallback<bool> OnOpenCloseCover { get; set; }

        /// <summary>
        /// Starts at 100, which also marks it as not yet seeded from Brightness.
        /// </summary>
        private int TargetBrightness { get; set; } = 100;

        protected override void OnParametersSet()
        {
            // Seeds only while the value is still 100. For example, Brightness 40 gives 40, and a
            // later Brightness 60 leaves it at 40.
            if (Brightness.HasValue && TargetBrightness == 100)
            {
                TargetBrightness = Brightness.Value;
            }
        }

        private async Task SetBrightness()
        {
            // Sends the local value, not the last Brightness parameter.
            await OnSetBrightness.InvokeAsync(TargetBrightness);
        }

        /// <summary>
        /// Two states get shorter labels, any other state passes through unchanged, and null
        /// becomes an empty string.
        /// </summary>
        private string GetCoverStateDisplay(string state) => state switch
        {
            "NeitherOpenNorClosed" => "Partial",
            "Moving" => "Moving...",
            _ => state ?? ""
        };
    }
}
