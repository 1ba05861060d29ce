// Stand-in for the FitsLibrary package, which no registry serves: only the members this program calls.
using FitsLibrary.DocumentParts.Objects;

namespace FitsLibrary.DocumentParts
{
    /// <summary>
    /// The cards of one header, in file order (END not included).
    /// </summary>
    public class Header
    {
        internal Header(List<HeaderEntry> entries)
        {
            Entries = entries;

            var axisCount = this["NAXIS"] is int naxis ? naxis : 0;
            AxisSizes = new int[axisCount];
            for (var axis = 0; axis < axisCount; axis++)
                AxisSizes[axis] = this[$"NAXIS{axis + 1}"] is int size ? size : 0;
        }

        public IReadOnlyList<HeaderEntry> Entries { get; }

        /// <summary>
        /// NAXIS1 … NAXISn; NAXIS1 is the length of a row.
        /// </summary>
        public int[] AxisSizes { get; }

        /// <summary>
        /// The value of the first card with this keyword, or null when there is none.
        /// </summary>
        public object? this[string key] =>
            Entries.FirstOrDefault(entry => string.Equals(entry.Key, key, StringComparison.Ordinal))?.Value;
    }
}
