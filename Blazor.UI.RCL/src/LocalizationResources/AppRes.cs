namespace Blazor.UI.RCL.LocalizationResources {
    /// <summary>
    /// Marker type of the application's string localizer (<c>IStringLocalizer&lt;AppRes&gt;</c>).
    /// No resource file backs it: a key with no translation is shown as itself.
    /// </summary>
    public class AppRes {
    }
}
