// Stand-in for the Ixveto.Blazor.Masonry package, which no registry serves: only the members this program calls.
using Ixveto.Blazor.Masonry.Abstract;
using Microsoft.Extensions.DependencyInjection;

namespace Ixveto.Blazor.Masonry.Registrars;

public static class MasonryServiceCollectionExtensions
{
    /// <summary>Registers the masonry interop once per scope (one per window or circuit).</summary>
    public static IServiceCollection AddMasonryInteropAsScoped(this IServiceCollection services)
    {
        services.AddScoped<IMasonryInterop, MasonryInterop>();
        return services;
    }
}
