// Stand-in for the XisfSharp package, which no registry serves: only the members this program calls.
namespace XisfSharp
{
    /// <summary>
    /// Values of the Image element's colorSpace attribute, named as in the file (Gray when absent).
    /// </summary>
    public enum ColorSpace
    {
        Gray,
        RGB,
        CIELab
    }
}
