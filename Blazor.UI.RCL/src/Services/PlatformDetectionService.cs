namespace Blazor.UI.RCL.Services
{
    /// <summary>
    /// Names the operating system the app runs on. Hosts with their own detection register their
    /// own IPlatformDetectionService after AddLocalServices.
    /// </summary>
    public class PlatformDetectionService : IPlatformDetectionService
    {
        public Task<bool> IsMobilePlatformAsync()
        {
            return Task.FromResult(OperatingSystem.IsAndroid() || OperatingSystem.IsIOS());
        }

        public Task<string> GetPlatformAsync()
        {
            string platform =
                OperatingSystem.IsBrowser() ? "Web" :
                OperatingSystem.IsAndroid() ? "Android" :
                OperatingSystem.IsIOS() ? "iOS" :
                OperatingSystem.IsMacCatalyst() || OperatingSystem.IsMacOS() ? "macOS" :
                OperatingSystem.IsWindows() ? "Windows" :
                OperatingSystem.IsLinux() ? "Linux" :
                "Unknown";
            return Task.FromResult(platform);
        }
    }
}
