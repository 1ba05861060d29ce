/*
 * Gives the target search component the imaging possibilities service through dependency
 * injection.
 */
using Microsoft.AspNetCore.Components;
using Blazor.UI.RCL.Services;
using Shared.Services.Astronomy;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class TargetSearch : ApplicationComponentBase
{
    [Inject] private IImagingPossibilitiesService ImagingPossibilitiesService { get; set; } = default!;
}
