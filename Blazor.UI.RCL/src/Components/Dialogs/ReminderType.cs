namespace Blazor.UI.RCL.Components.Dialogs;

/// <summary>
/// How SetReminderDialog picks the reminder date.
/// </summary>
public enum ReminderType
{
    CustomDate,
    OppositionDate,
    ObservableDuration
}
