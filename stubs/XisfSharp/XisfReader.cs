// Stand-in for the XisfSharp package, which no registry serves: only the members this program calls.
using System.Buffers.Binary;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace XisfSharp
{
    /// <summary>
    /// Reads a monolithic XISF 1.0 file: the "XISF0100" signature, the header length (uint32,
    /// little-endian) and a reserved uint32, the XML header, then the attached data blocks.
    /// Only uncompressed blocks at "attachment:position:size" locations are read; compressed
    /// blocks (the compression attribute) and inline or embedded data are not handled and count
    /// as parsing failures.
    /// </summary>
    public class XisfReader : IAsyncDisposable
    {
        private static readonly byte[] Signature = Encoding.ASCII.GetBytes("XISF0100");

        private readonly Stream _stream;
        private readonly bool _leaveOpen;

        public XisfReader(Stream stream, bool leaveOpen)
        {
            _stream = stream;
            _leaveOpen = leaveOpen;
        }

        /// <summary>
        /// When true a malformed file throws InvalidDataException; when false ReadImageAsync
        /// returns null for it.
        /// </summary>
        public bool ThrowOnParsingFailure { get; set; }

        /// <summary>
        /// Reads the first Image element of the header and its pixel block; null when the file
        /// holds no image.
        /// </summary>
        public async Task<XisfImage?> ReadImageAsync()
        {
            var preamble = new byte[16];
            await _stream.ReadExactlyAsync(preamble).ConfigureAwait(false);
            if (!preamble.AsSpan(0, 8).SequenceEqual(Signature))
                return Fail("The stream does not begin with the XISF0100 signature.");

            var headerLength = BinaryPrimitives.ReadUInt32LittleEndian(preamble.AsSpan(8, 4));
            var headerBytes = new byte[headerLength];
            await _stream.ReadExactlyAsync(headerBytes).ConfigureAwait(false);

            XElement? image;
            try
            {
                // The header may be padded with NUL bytes after the XML.
                var xml = Encoding.UTF8.GetString(headerBytes).TrimEnd('\0');
                image = XDocument.Parse(xml).Root?.Elements().FirstOrDefault(element => element.Name.LocalName == "Image");
            }
            catch (XmlException ex)
            {
                return Fail($"The XISF header is not well-formed XML: {ex.Message}");
            }

            if (image == null)
                return null;

            var geometry = ((string?)image.Attribute("geometry"))?.Split(':');
            if (geometry == null || geometry.Length != 3
                || !int.TryParse(geometry[0], NumberStyles.None, CultureInfo.InvariantCulture, out var width)
                || !int.TryParse(geometry[1], NumberStyles.None, CultureInfo.InvariantCulture, out var height)
                || !int.TryParse(geometry[2], NumberStyles.None, CultureInfo.InvariantCulture, out var channels))
                return Fail($"Image geometry '{(string?)image.Attribute("geometry")}' is not width:height:channels.");

            if (!Enum.TryParse<SampleFormat>((string?)image.Attribute("sampleFormat"), ignoreCase: false, out var sampleFormat)
                || !Enum.IsDefined(sampleFormat))
                return Fail($"Image sampleFormat '{(string?)image.Attribute("sampleFormat")}' is not handled.");

            var colorSpace = ColorSpace.Gray;
            var colorSpaceText = (string?)image.Attribute("colorSpace");
            if (colorSpaceText != null && (!Enum.TryParse(colorSpaceText, ignoreCase: false, out colorSpace) || !Enum.IsDefined(colorSpace)))
                return Fail($"Image colorSpace '{colorSpaceText}' is not handled.");

            var pixelStorage = PixelStorage.Planar;
            var pixelStorageText = (string?)image.Attribute("pixelStorage");
            if (pixelStorageText != null && (!Enum.TryParse(pixelStorageText, ignoreCase: false, out pixelStorage) || !Enum.IsDefined(pixelStorage)))
                return Fail($"Image pixelStorage '{pixelStorageText}' is not handled.");

            float? offset = null;
            var offsetText = (string?)image.Attribute("offset");
            if (offsetText != null)
            {
                if (!float.TryParse(offsetText, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedOffset))
                    return Fail($"Image offset '{offsetText}' is not a number.");
                offset = parsedOffset;
            }

            if (!string.IsNullOrEmpty((string?)image.Attribute("compression")))
                return Fail("Compressed XISF data blocks are not handled.");

            var location = ((string?)image.Attribute("location"))?.Split(':');
            if (location == null || location.Length != 3 || location[0] != "attachment"
                || !long.TryParse(location[1], NumberStyles.None, CultureInfo.InvariantCulture, out var position)
                || !int.TryParse(location[2], NumberStyles.None, CultureInfo.InvariantCulture, out var size))
                return Fail($"Image location '{(string?)image.Attribute("location")}' is not an attachment:position:size block.");

            // Position counts from the start of the file; the header ends at 16 + headerLength.
            var current = 16L + headerLength;
            if (position < current)
                return Fail($"The attached block at {position} overlaps the header.");
            await SkipAsync(position - current).ConfigureAwait(false);

            var data = new byte[size];
            await _stream.ReadExactlyAsync(data).ConfigureAwait(false);

            // The checksum attribute, when present, is not verified. Samples are little-endian
            // unless byteOrder says "big"; they are handed on in the host's order.
            if (((string?)image.Attribute("byteOrder") == "big") == BitConverter.IsLittleEndian)
                ReverseSampleBytes(data, sampleFormat);

            return new XisfImage(width, height, channels, sampleFormat, colorSpace, pixelStorage, offset, data);
        }

        public async ValueTask DisposeAsync()
        {
            if (!_leaveOpen)
                await _stream.DisposeAsync().ConfigureAwait(false);
        }

        private XisfImage? Fail(string message)
        {
            if (ThrowOnParsingFailure)
                throw new InvalidDataException(message);
            return null;
        }

        private async Task SkipAsync(long count)
        {
            if (count == 0)
                return;

            if (_stream.CanSeek)
            {
                _stream.Seek(count, SeekOrigin.Current);
                return;
            }

            var buffer = new byte[8192];
            while (count > 0)
            {
                var read = await _stream.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, count))).ConfigureAwait(false);
                if (read == 0)
                    throw new EndOfStreamException();
                count -= read;
            }
        }

        private static void ReverseSampleBytes(byte[] data, SampleFormat sampleFormat)
        {
            switch (sampleFormat)
            {
                case SampleFormat.UInt16:
                    var shorts = MemoryMarshal.Cast<byte, ushort>(data.AsSpan(0, data.Length / 2 * 2));
                    BinaryPrimitives.ReverseEndianness(shorts, shorts);
                    break;
                case SampleFormat.UInt32:
                case SampleFormat.Float32:
                    var ints = MemoryMarshal.Cast<byte, uint>(data.AsSpan(0, data.Length / 4 * 4));
                    BinaryPrimitives.ReverseEndianness(ints, ints);
                    break;
                case SampleFormat.UInt64:
                case SampleFormat.Float64:
                    var longs = MemoryMarshal.Cast<byte, ulong>(data.AsSpan(0, data.Length / 8 * 8));
                    BinaryPrimitives.ReverseEndianness(longs, longs);
                    break;
            }
        }
    }
}
