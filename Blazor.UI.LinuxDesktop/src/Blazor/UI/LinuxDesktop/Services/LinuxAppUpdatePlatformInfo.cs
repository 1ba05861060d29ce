using System.Reflection;

namespace Blazor.UI.LinuxDesktop.Services;

public sealed class LinuxAppUpdatePlatformInfo : RCL.Services.IAppUpdatePlatformInfo
{
    /// <summary>
    /// The stable identifier for this platform in update manifests and feeds.
    /// </summary>
    public string PlatformKey => "linux";

    /// <summary>
    /// Returns the product version (major.minor.patch) that is currently running.
    /// </summary>
    public string CurrentVersion => typeof(LinuxAppUpdatePlatformInfo).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
}
