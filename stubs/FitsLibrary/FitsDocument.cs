// Stand-in for the FitsLibrary package, which no registry serves: only the members this program calls.
using FitsLibrary.DocumentParts;

namespace FitsLibrary
{
    /// <summary>
    /// A FITS file: the primary header data unit followed by any extensions, in file order.
    /// </summary>
    public class FitsDocument
    {
        internal FitsDocument(List<HeaderDataUnit> headerDataUnits)
        {
            HeaderDataUnits = headerDataUnits;
        }

        public List<HeaderDataUnit> HeaderDataUnits { get; }
    }
}
