// Stand-in for the FitsLibrary package, which no registry serves: only the members this program calls.
using System.Numerics;
using FitsLibrary.DocumentParts.Objects;

namespace FitsLibrary.DocumentParts
{
    /// <summary>
    /// An image unit; T follows BITPIX: 8 byte, 16 short, 32 int, 64 long, -32 float, -64 double.
    /// </summary>
    public class ImageHeaderDataUnit<T> : HeaderDataUnit where T : struct, INumber<T>
    {
        internal ImageHeaderDataUnit(Header header, DataContent<T> data) : base(header)
        {
            Data = data;
        }

        public DataContent<T> Data { get; }
    }
}
