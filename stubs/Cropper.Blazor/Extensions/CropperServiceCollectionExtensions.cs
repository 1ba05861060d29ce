// Stand-in for the Cropper.Blazor package, which no registry serves: only the members this program calls.
using Cropper.Blazor.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Cropper.Blazor.Extensions;

public static class CropperServiceCollectionExtensions
{
    /// <summary>Registers the cropper's script interop, one per scope.</summary>
    public static IServiceCollection AddCropper(this IServiceCollection services)
    {
        services.AddScoped<CropperJsInterop>();
        return services;
    }
}
