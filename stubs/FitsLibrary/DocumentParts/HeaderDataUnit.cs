// Stand-in for the FitsLibrary package, which no registry serves: only the members this program calls.
namespace FitsLibrary.DocumentParts
{
    /// <summary>
    /// A header data unit whose data is not read (table and other non-image extensions).
    /// </summary>
    public class HeaderDataUnit
    {
        internal HeaderDataUnit(Header header)
        {
            Header = header;
        }

        public Header Header { get; }
    }
}
