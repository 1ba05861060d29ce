/*
 * Identifies this client to the backend with a fixed name and platform plus a three-part version
 * read from this assembly.
 */
using System;
using System.Reflection;
using Blazor.UI.RCL.Services.Auth;

namespace Blazor.UI.LinuxDesktop.Services;

public sealed class LinuxClientRequestMetadataProvider : IClientRequestMetadataProvider
{
    public string ClientName => "linux-desktop";

    public string ClientVersion
    {
        get
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            // Version.Build is -1 when the version has only two parts, so 2.5 is reported as
            // 2.5.0.
            return version is null
                ? "0.0.0"
                : $"{version.Major}.{version.Minor}.{Math.Max(version.Build, 0)}";
        }
    }

    public string ClientPlatform => "linux";
}
