/*
 * Reports desktop Linux with fixed answers: not mobile, and the platform name Linux.
 */
using System.Threading.Tasks;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.LinuxDesktop.Services;

public sealed class LinuxPlatformDetectionService : IPlatformDetectionService
{
    public Task<bool> IsMobilePlatformAsync() => Task.FromResult(false);

    public Task<string> GetPlatformAsync() => Task.FromResult("Linux");
}
