namespace Blazor.Model.Settings;

/// <summary>Keys of the settings the app stores by name.</summary>
public enum SettingName
{
    QuartzJob_GradeAsync
}
