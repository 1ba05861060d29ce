namespace Blazor.UI.RCL.Services;

/// <summary>
/// Reports the platform identity used by the update check pipeline.
/// Each platform project provides its own registration so desktop and
/// mobile builds stay aligned with client download artifact conventions.
/// </summary>
public interface IAppUpdatePlatformInfo
{
    /// <summary>
    /// Platform key matching download manifest suffixes, e.g. "win-x64", "linux-x64", "osx-arm64".
    /// </summary>
    string PlatformKey { get; }

    /// <summary>
    /// Current AppVersionInfo.VERSION value.
    /// </summary>
    string CurrentVersion { get; }
}
