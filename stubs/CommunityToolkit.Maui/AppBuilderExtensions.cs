// Stand-in for the CommunityToolkit.Maui package, which no registry serves: only the members this program calls.
using CommunityToolkit.Maui.Storage;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    /// <summary>Registers the toolkit's services with the app: the file saver.</summary>
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder)
    {
        builder.Services.TryAddSingleton(FileSaver.Default);
        return builder;
    }
}
