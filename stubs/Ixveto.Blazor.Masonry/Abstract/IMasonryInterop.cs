// Stand-in for the Ixveto.Blazor.Masonry package, which no registry serves: only the members this program calls.
namespace Ixveto.Blazor.Masonry.Abstract;

/// <summary>
/// The masonry interop of a page scope. The arranging itself is done by the script
/// _content/Ixveto.Blazor.Masonry/cardMasonry.js (global object <c>cardMasonry</c>), whose
/// functions the card layouts call by name.
/// </summary>
public interface IMasonryInterop
{
}
