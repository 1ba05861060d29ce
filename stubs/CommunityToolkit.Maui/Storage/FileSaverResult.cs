// Stand-in for the CommunityToolkit.Maui package, which no registry serves: only the members this program calls.
namespace CommunityToolkit.Maui.Storage;

/// <summary>Where a saved file went, or why saving failed.</summary>
public sealed record FileSaverResult(string? FilePath, Exception? Exception)
{
    public bool IsSuccessful => Exception is null;
}
