using Blazor.Services.Api.Scheduler;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class SchedulerTargetsSection
{
    [Inject]
    private ISchedulerChartGenerationService SchedulerChartGenerationService { get; set; } = null!;

    [Inject]
    private IImageRetrievalService ImageRetrievalService { get; set; } = null!;

    /// <summary>
    /// The last successful fetch behind the preview shown in the image dialog.
    /// </summary>
    private ImageRetrievalResult? _imageRetrievalResult;
}
