// Stand-in for the XisfSharp package, which no registry serves: only the members this program calls.
namespace XisfSharp
{
    /// <summary>
    /// One two-dimensional image of an XISF file. Data holds the samples as the block stores
    /// them, in the host's byte order.
    /// </summary>
    public class XisfImage
    {
        internal XisfImage(int width, int height, int channels, SampleFormat sampleFormat, ColorSpace colorSpace, PixelStorage pixelStorage, float? offset, ReadOnlyMemory<byte> data)
        {
            Width = width;
            Height = height;
            Channels = channels;
            SampleFormat = sampleFormat;
            ColorSpace = colorSpace;
            PixelStorage = pixelStorage;
            Offset = offset;
            Data = data;
        }

        public int Width { get; }
        public int Height { get; }
        public int Channels { get; }
        public SampleFormat SampleFormat { get; }
        public ColorSpace ColorSpace { get; }
        public PixelStorage PixelStorage { get; }

        /// <summary>
        /// The Image element's offset attribute: a value that was added to every sample; null when absent.
        /// </summary>
        public float? Offset { get; }

        public ReadOnlyMemory<byte> Data { get; }
    }
}
