using Blazor.UI.RCL.Services;
using Shared.Model.Common;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.Schedule;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Request handling and content rendering methods for ScheduledTargetTreeView component.
/// </summary>
public partial class ScheduledTargetTreeView
{
    #region Request Handling

    /// <summary>
    /// Handles the request for imaging possibilities calculation.
    /// </summary>
    /// <returns>Task representing the asynchronous operation.</returns>
    /// <remarks>
    /// Updates all targets with imaging possibilities and refreshes the tree display.
    /// </remarks>
    private async Task HandleLoadImagingPossibilitiesNeeded(Guid triggerTargetGuid)
    {
        // Work is done only during the first load; later requests do nothing.
        if (firstLoad)
        {
            // First load: calculate imaging options, then apply defaults via proper state machine
            await LoadImagingPossibilitiesAsync();

            // firstLoad is checked again because the awaited load may have cleared it.
            if (firstLoad)
            {
                // Defaults are applied only after imaging possibilities are loaded.
                await HandleFirstLoadAsync();
            }
        }
    }
    #endregion

    #region Content Rendering

    /// <summary>
    /// Builds the description cell for a tree node.
    /// </summary>
    private RenderFragment RenderDescription(TreeNodeData node) => builder =>
    {
        // The outer flex div holds the single span.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-items-baseline");

        // Show description with placeholder styling - 11px and right aligned
        var description = string.IsNullOrWhiteSpace(node.Description) ? "Double-click to add description..." : node.Description;
        var opacity = string.IsNullOrWhiteSpace(node.Description) ? "0.7" : "0.9";

        // Sequence numbers must stay constant across renders.
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "text-truncate");
        // The opacity is 0.7 for the placeholder and 0.9 for real text.
        builder.AddAttribute(11, "style", $"font-size: 11px; text-align: right; font-style: italic; opacity: {opacity};");
        builder.AddContent(12, description);
        builder.CloseElement(); // span.text-truncate
        // Elements are closed in reverse order of opening.
        builder.CloseElement(); // flex div
    };

    #endregion
}
