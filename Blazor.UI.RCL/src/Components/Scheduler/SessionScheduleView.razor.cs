using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Renders nothing of its own: it opens a single SessionCalendarView and forwards the sessions,
/// lookup dictionaries, efficiency and the four callbacks to it.
/// </summary>
public class SessionScheduleView : ApplicationComponentBase
{
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// All sessions for the selected date
    /// </summary>
    [Parameter, EditorRequired]
    public List<ScheduledSessionDto> AllSessions { get; set; } = new();

    /// <summary>
    /// Selected date to display
    /// </summary>
    [Parameter]
    public DateTime? SelectedDate { get; set; }

    /// <summary>
    /// DSO data for all targets
    /// </summary>
    [Parameter]
    public Dictionary<Guid, DeepSkyObjectDto> DSOData { get; set; } = new();

    /// <summary>
    /// Scheduled targets data - used to check for primary DSO assignment
    /// </summary>
    [Parameter]
    public Dictionary<Guid, ScheduledTargetDto> ScheduledTargetsData { get; set; } = new();

    /// <summary>
    /// Chart data for all targets
    /// </summary>
    [Parameter]
    public Dictionary<Guid, BatchChartDataResponseDto> ChartDataByTarget { get; set; } = new();

    /// <summary>
    /// Weather quality history by date for display in calendar rows
    /// </summary>
    [Parameter]
    public Dictionary<DateTime, double?> WeatherQualityByDate { get; set; } = new();

    /// <summary>
    /// Callback when a session is selected
    /// </summary>
    [Parameter]
    public EventCallback<ScheduledSessionDto> OnSessionSelected { get; set; }

    /// <summary>
    /// Callback when a target should be edited
    /// </summary>
    [Parameter]
    public EventCallback<ScheduledTargetDto> OnTargetEdit { get; set; }

    /// <summary>
    /// Callback when a target should be viewed in Sky Atlas
    /// </summary>
    [Parameter]
    public EventCallback<ScheduledTargetDto> OnViewInSkyAtlas { get; set; }

    /// <summary>
    /// Callback when "View Sessions" button is clicked - shows all sessions for this target
    /// </summary>
    [Parameter]
    public EventCallback<Guid> OnViewSessions { get; set; }

    /// <summary>
    /// Show chart graphics toggle
    /// </summary>
    [Parameter]
    public bool ShowCharts { get; set; } = true;

    /// <summary>
    /// Chart height in pixels
    /// </summary>
    [Parameter]
    public string ChartHeight { get; set; } = "300px";

    /// <summary>
    /// Imaging efficiency percentage
    /// </summary>
    [Parameter]
    public double ImagingEfficiency { get; set; } = 75.0;

    /// <summary>
    /// Sequence numbers 0 to 9 are fixed literals so Blazor's diff matches each parameter to the
    /// same slot on every render; keep them constant and unique when adding parameters.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Parameter names are matched by string against SessionCalendarView's properties, so
        // renaming a property there without changing the string here throws at render time.
        builder.OpenComponent<SessionCalendarView>(0);
        builder.AddComponentParameter(1, "AllSessions", AllSessions);
        builder.AddComponentParameter(2, "DSOData", DSOData);
        builder.AddComponentParameter(3, "ScheduledTargetsData", ScheduledTargetsData);
        builder.AddComponentParameter(4, "ChartDataByTarget", ChartDataByTarget);
        builder.AddComponentParameter(5, "ImagingEfficiency", ImagingEfficiency);
        builder.AddComponentParameter(6, "OnSessionSelected", EventCallback.Factory.Create<ScheduledSessionDto>(this, OnSessionSelected));
        builder.AddComponentParameter(7, "OnTargetEdit", EventCallback.Factory.Create<ScheduledTargetDto>(this, OnTargetEdit));
        builder.AddComponentParameter(8, "OnViewInSkyAtlas", EventCallback.Factory.Create<ScheduledTargetDto>(this, OnViewInSkyAtlas));
        builder.AddComponentParameter(9, "OnViewSessions", EventCallback.Factory.Create<Guid>(this, OnViewSessions));
        builder.CloseComponent();
    }
}
