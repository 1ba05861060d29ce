// Stand-in for the FitsLibrary package, which no registry serves: only the members this program calls.
using System.Globalization;
using System.Text;
using FitsLibrary.DocumentParts;
using FitsLibrary.DocumentParts.Objects;

namespace FitsLibrary
{
    /// <summary>
    /// Reads one FITS header: 80-character ASCII cards in 2880-byte blocks (36 cards a block),
    /// ending with the END card.
    /// </summary>
    internal static class FitsHeaderParser
    {
        internal const int BlockSize = 2880;
        internal const int CardSize = 80;

        /// <summary>
        /// Returns null when the stream is already at its end, or, with extensionOnly, when the
        /// next block does not begin with an XTENSION card (bytes after the last unit); a header
        /// cut off before END throws.
        /// </summary>
        internal static async Task<Header?> ReadHeaderAsync(Stream stream, bool extensionOnly = false)
        {
            var entries = new List<HeaderEntry>();
            var block = new byte[BlockSize];
            var firstBlock = true;

            while (true)
            {
                var read = await stream.ReadAtLeastAsync(block, BlockSize, throwOnEndOfStream: false).ConfigureAwait(false);
                if (read == 0 && firstBlock)
                    return null;
                if (firstBlock && extensionOnly && (read < BlockSize || Encoding.ASCII.GetString(block, 0, 8) != "XTENSION"))
                    return null;
                // A primary header begins with the SIMPLE card; anything else is not FITS.
                if (firstBlock && !extensionOnly && Encoding.ASCII.GetString(block, 0, 8) != "SIMPLE  ")
                    throw new InvalidDataException("The stream does not begin with a SIMPLE card, so it is not a FITS file.");
                if (read < BlockSize)
                    throw new EndOfStreamException("The FITS header ends before its END card.");
                firstBlock = false;

                for (var offset = 0; offset < BlockSize; offset += CardSize)
                {
                    var card = Encoding.ASCII.GetString(block, offset, CardSize);
                    if (card.StartsWith("END", StringComparison.Ordinal) && string.IsNullOrWhiteSpace(card[3..]))
                        return new Header(entries);

                    entries.Add(ParseCard(card));
                }
            }
        }

        private static HeaderEntry ParseCard(string card)
        {
            var key = card[..8].Trim();

            // Cards without the value indicator "= " in columns 9-10 (COMMENT, HISTORY, blank
            // keywords) carry only text, kept as the comment.
            if (card[8] != '=')
            {
                var text = card[8..].Trim();
                return new HeaderEntry(key, null, text.Length == 0 ? null : text);
            }

            var field = card[9..].TrimStart();
            object? value;
            string rest;

            if (field.StartsWith('\''))
            {
                // Character string: a doubled quote stands for one quote; trailing blanks inside
                // the quotes are not significant.
                var builder = new StringBuilder();
                var index = 1;
                while (index < field.Length)
                {
                    if (field[index] == '\'')
                    {
                        if (index + 1 < field.Length && field[index + 1] == '\'')
                        {
                            builder.Append('\'');
                            index += 2;
                            continue;
                        }

                        index++;
                        break;
                    }

                    builder.Append(field[index]);
                    index++;
                }

                value = builder.ToString().TrimEnd();
                rest = field[index..];
            }
            else
            {
                var slash = field.IndexOf('/');
                var valueText = (slash >= 0 ? field[..slash] : field).Trim();
                value = ParseValue(valueText);
                rest = slash >= 0 ? field[slash..] : string.Empty;
            }

            var commentStart = rest.IndexOf('/');
            var comment = commentStart >= 0 ? rest[(commentStart + 1)..].Trim() : null;
            return new HeaderEntry(key, value, string.IsNullOrEmpty(comment) ? null : comment);
        }

        /// <summary>
        /// Logical T/F becomes bool, integers int (long when too large for int), real numbers
        /// double (a D exponent is read as E), an empty field null; anything else (complex
        /// values, malformed text) stays as its text.
        /// </summary>
        private static object? ParseValue(string text)
        {
            if (text.Length == 0)
                return null;
            if (text == "T")
                return true;
            if (text == "F")
                return false;

            if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var integer))
                return integer is >= int.MinValue and <= int.MaxValue ? (object)(int)integer : integer;

            if (double.TryParse(text.Replace('D', 'E').Replace('d', 'e'), NumberStyles.Float, CultureInfo.InvariantCulture, out var real))
                return real;

            return text;
        }
    }
}
