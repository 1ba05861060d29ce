// Stand-in for the XisfSharp package, which no registry serves: only the members this program calls.
namespace XisfSharp
{
    /// <summary>
    /// Values of the Image element's sampleFormat attribute, named as in the file.
    /// </summary>
    public enum SampleFormat
    {
        UInt8,
        UInt16,
        UInt32,
        UInt64,
        Float32,
        Float64
    }
}
