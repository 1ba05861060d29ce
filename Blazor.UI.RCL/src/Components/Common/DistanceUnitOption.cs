using Shared.Model.ViewModel;

namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// One entry of the unit drop-down in DistanceWithUnitComponent.
/// </summary>
public class DistanceUnitOption
{
    public DistanceUnit Value { get; set; }
    public string Text { get; set; } = string.Empty;
}
