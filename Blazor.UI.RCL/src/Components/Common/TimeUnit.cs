namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// The step a QuickTimeButtonsComponent button moves the time by.
/// </summary>
public enum TimeUnit
{
    Minute,
    Hour,
    Day,
    Month
}
