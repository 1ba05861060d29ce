namespace Blazor.UI.RCL.Services;

/// <summary>
/// The app's update check, registered once per app by each host beside that platform's
/// <see cref="IAppUpdatePlatformInfo"/>. No component asks it anything yet, so it has no members.
/// </summary>
public class AppUpdateService
{
}
