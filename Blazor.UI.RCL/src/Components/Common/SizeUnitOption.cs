using Shared.Model.ViewModel;

namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// One entry of the unit drop-down in SizeWithUnitComponent.
/// </summary>
public class SizeUnitOption
{
    public SizeUnit Value { get; set; }
    public string Text { get; set; } = string.Empty;
}
