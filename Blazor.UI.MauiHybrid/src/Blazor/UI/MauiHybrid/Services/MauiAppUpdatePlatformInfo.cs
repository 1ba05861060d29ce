/*
 * Gives the update check a platform key and the running version, mapping the device platform to a
 * lowercase key and reading the version from the app info, or on Windows from the executing
 * assembly.
 */
using System;
using System.Reflection;
using Blazor.UI.RCL.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace Blazor.UI.MauiHybrid.Services;

public sealed class MauiAppUpdatePlatformInfo : IAppUpdatePlatformInfo
{
    public string PlatformKey
    {
        get
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
                return "android";

            if (DeviceInfo.Platform == DevicePlatform.iOS)
                return "ios";

            if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
                return "maccatalyst";

            if (DeviceInfo.Platform == DevicePlatform.WinUI)
                return "windows";

            return "desktop";
        }
    }

    public string CurrentVersion
    {
        get
        {
            if (DeviceInfo.Platform == DevicePlatform.WinUI)
                return ResolveWindowsVersion();

            return AppInfo.Current.VersionString;
        }
    }

    private static string ResolveWindowsVersion()
    {
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        if (version is null)
            return AppInfo.Current.VersionString;

        return version.Build > 0
            ? $"{version.Major}.{version.Minor}.{version.Build}"
            : $"{version.Major}.{version.Minor}";
    }
}
