// Stand-in for the Ixveto.Blazor.Masonry package, which no registry serves: only the members this program calls.
using Ixveto.Blazor.Masonry.Abstract;

namespace Ixveto.Blazor.Masonry;

/// <summary>
/// Scoped masonry interop; the layout functions it stands for live in wwwroot/cardMasonry.js.
/// </summary>
public sealed class MasonryInterop : IMasonryInterop
{
}
