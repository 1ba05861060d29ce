using Microsoft.AspNetCore.Components.Rendering;
using Shared.Model.DTO.Settings;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class NightSchedulePreview
{
    /// <summary>
    /// Points the preview at another observatory and equipment (the remote-control dashboard calls
    /// this when the selected client changes) and regenerates it when it is already showing, the
    /// same rule a parameter change follows. May be called off the renderer's thread.
    /// </summary>
    public Task RefreshForContextAsync(ObservatoryDto observatory, EquipmentDto equipment, Guid? clientId)
    {
        return InvokeAsync(async () =>
        {
            ObservatoryId = observatory.Id;
            EquipmentId = equipment.Id;
            if (_preview != null || ShowWithoutAccordion || _accordionExpanded)
            {
                await GeneratePreview(forceReload: true);
            }
        });
    }

    /// <summary>
    /// Renders the shared chart tooltip for one tooltip context through the page's
    /// GetChartTooltipTemplate.
    /// </summary>
    private sealed class ChartTooltipBuilder
    {
        public NightSchedulePreview Page { get; set; } = default!;
        public object context { get; set; } = default!;

        public void BuildTooltip(RenderTreeBuilder builder) => Page.GetChartTooltipTemplate(context)(builder);
    }

    /// <summary>
    /// Renders the shared chart tooltip for one tooltip context through the page's
    /// GetChartTooltipTemplate.
    /// </summary>
    private sealed class ChartTooltipRenderer
    {
        public NightSchedulePreview Page { get; set; } = default!;
        public object context { get; set; } = default!;

        public void RenderTooltip(RenderTreeBuilder builder) => Page.GetChartTooltipTemplate(context)(builder);
    }
}
