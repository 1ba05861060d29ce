// Stand-in for the XisfSharp package, which no registry serves: only the members this program calls.
namespace XisfSharp
{
    /// <summary>
    /// Values of the Image element's pixelStorage attribute (Planar when absent): Planar keeps
    /// each channel as one block, Normal interleaves the channels pixel by pixel.
    /// </summary>
    public enum PixelStorage
    {
        Planar,
        Normal
    }
}
