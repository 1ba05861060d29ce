/*
 * Supplies the client name, version and lowercased platform that identify this app, using "0.0.0"
 * when no version string exists.
 */
using Blazor.UI.RCL.Services.Auth;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace Blazor.UI.MauiHybrid.Services;

public sealed class MauiClientRequestMetadataProvider : IClientRequestMetadataProvider
{
    public string ClientName => "maui-hybrid";

    public string ClientVersion => AppInfo.Current.VersionString ?? "0.0.0";

    public string ClientPlatform => DeviceInfo.Current.Platform.ToString().ToLowerInvariant();
}
