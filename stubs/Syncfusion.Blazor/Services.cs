// Stand-in for the Syncfusion.Blazor package, which no registry serves: service registration and shared enums.
using Microsoft.Extensions.DependencyInjection;

namespace Syncfusion.Blazor
{
    public static class SyncfusionBlazorServiceCollectionExtensions
    {
        /// <summary>The components here need no services; the call is kept so hosts register as before.</summary>
        public static IServiceCollection AddSyncfusionBlazor(this IServiceCollection services) => services;
    }

    /// <summary>Text source a host may register for the components' own words.</summary>
    public interface ISyncfusionStringLocalizer
    {
    }

    /// <summary>Colour scheme of a chart.</summary>
    public enum Theme { Material3, Material3Dark, Tailwind3, Tailwind3Dark }

    /// <summary>How the filter box of a list matches items.</summary>
    public enum FilterType { Contains, Menu }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        private static string? _licenseKey;

        /// <summary>Keeps the key. Nothing here checks it, and no licence is ever reported as valid.</summary>
        public static void RegisterLicense(string licenseKey) => _licenseKey = licenseKey;
    }
}
