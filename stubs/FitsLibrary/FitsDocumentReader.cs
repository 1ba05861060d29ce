// Stand-in for the FitsLibrary package, which no registry serves: only the members this program calls.
using System.Buffers.Binary;
using System.Numerics;
using System.Runtime.InteropServices;
using FitsLibrary.DocumentParts;
using FitsLibrary.DocumentParts.Objects;

namespace FitsLibrary
{
    /// <summary>
    /// Reads a whole FITS stream: every header data unit with its header, and the pixel data of
    /// image units (the primary unit and IMAGE extensions). The data of other extensions
    /// (tables) is skipped, so those units carry only their header.
    /// Pixel values are kept as stored (big-endian on disk, converted to the host's order);
    /// BZERO and BSCALE stay in the header and are not applied here.
    /// </summary>
    public class FitsDocumentReader
    {
        public async Task<FitsDocument> ReadAsync(Stream stream)
        {
            var units = new List<HeaderDataUnit>();

            var primaryHeader = await FitsHeaderParser.ReadHeaderAsync(stream).ConfigureAwait(false)
                ?? throw new InvalidDataException("The stream holds no FITS header.");
            units.Add(await ReadUnitAsync(stream, primaryHeader, isPrimary: true).ConfigureAwait(false));

            while (true)
            {
                // The end of the file, or bytes after the last unit that do not begin an
                // extension header, end the document.
                var header = await FitsHeaderParser.ReadHeaderAsync(stream, extensionOnly: true).ConfigureAwait(false);
                if (header == null)
                    break;

                units.Add(await ReadUnitAsync(stream, header, isPrimary: false).ConfigureAwait(false));
            }

            return new FitsDocument(units);
        }

        private static async Task<HeaderDataUnit> ReadUnitAsync(Stream stream, Header header, bool isPrimary)
        {
            var bitpix = Convert.ToInt32(header["BITPIX"] ?? throw new InvalidDataException("BITPIX is missing."));
            var axisSizes = header.AxisSizes;

            long elementCount = axisSizes.Length == 0 ? 0 : 1;
            foreach (var size in axisSizes)
                elementCount *= size;

            var isImage = isPrimary || string.Equals(header["XTENSION"] as string, "IMAGE", StringComparison.Ordinal);
            if (!isImage)
            {
                // Table and other extensions: data size = |BITPIX|/8 × GCOUNT × (PCOUNT + NAXIS1 × … × NAXISn).
                var pcount = Convert.ToInt64(header["PCOUNT"] ?? 0);
                var gcount = Convert.ToInt64(header["GCOUNT"] ?? 1);
                var skipBytes = Math.Abs(bitpix) / 8 * gcount * (pcount + elementCount);
                await SkipAsync(stream, PaddedLength(skipBytes)).ConfigureAwait(false);
                return new HeaderDataUnit(header);
            }

            return bitpix switch
            {
                8 => await ReadImageAsync<byte>(stream, header, axisSizes, elementCount).ConfigureAwait(false),
                16 => await ReadImageAsync<short>(stream, header, axisSizes, elementCount).ConfigureAwait(false),
                32 => await ReadImageAsync<int>(stream, header, axisSizes, elementCount).ConfigureAwait(false),
                64 => await ReadImageAsync<long>(stream, header, axisSizes, elementCount).ConfigureAwait(false),
                -32 => await ReadImageAsync<float>(stream, header, axisSizes, elementCount).ConfigureAwait(false),
                -64 => await ReadImageAsync<double>(stream, header, axisSizes, elementCount).ConfigureAwait(false),
                _ => throw new InvalidDataException($"BITPIX {bitpix} is not a valid FITS value.")
            };
        }

        private static async Task<HeaderDataUnit> ReadImageAsync<T>(Stream stream, Header header, int[] axisSizes, long elementCount)
            where T : unmanaged, INumber<T>
        {
            var values = new T[elementCount];
            var bytes = MemoryMarshal.AsBytes(values.AsSpan()).Length;
            var buffer = new byte[bytes];
            await stream.ReadExactlyAsync(buffer).ConfigureAwait(false);
            buffer.CopyTo(MemoryMarshal.AsBytes(values.AsSpan()));

            if (BitConverter.IsLittleEndian)
            {
                var span = MemoryMarshal.AsBytes(values.AsSpan());
                switch (Marshal.SizeOf<T>())
                {
                    case 2:
                        var shorts = MemoryMarshal.Cast<byte, ushort>(span);
                        BinaryPrimitives.ReverseEndianness(shorts, shorts);
                        break;
                    case 4:
                        var ints = MemoryMarshal.Cast<byte, uint>(span);
                        BinaryPrimitives.ReverseEndianness(ints, ints);
                        break;
                    case 8:
                        var longs = MemoryMarshal.Cast<byte, ulong>(span);
                        BinaryPrimitives.ReverseEndianness(longs, longs);
                        break;
                }
            }

            // The last data block is padded to 2880 bytes; a file that ends before the padding
            // still reads.
            await SkipAsync(stream, PaddedLength(bytes) - bytes, tolerateEnd: true).ConfigureAwait(false);

            return new ImageHeaderDataUnit<T>(header, new DataContent<T>(values, axisSizes));
        }

        private static long PaddedLength(long length)
        {
            return (length + FitsHeaderParser.BlockSize - 1) / FitsHeaderParser.BlockSize * FitsHeaderParser.BlockSize;
        }

        private static async Task SkipAsync(Stream stream, long count, bool tolerateEnd = false)
        {
            if (count <= 0)
                return;

            if (stream.CanSeek)
            {
                var remaining = stream.Length - stream.Position;
                if (remaining < count && !tolerateEnd)
                    throw new EndOfStreamException();
                stream.Seek(Math.Min(count, remaining), SeekOrigin.Current);
                return;
            }

            var buffer = new byte[FitsHeaderParser.BlockSize];
            while (count > 0)
            {
                var read = await stream.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, count))).ConfigureAwait(false);
                if (read == 0)
                {
                    if (tolerateEnd)
                        return;
                    throw new EndOfStreamException();
                }
                count -= read;
            }
        }
    }
}
