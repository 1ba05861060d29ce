// Stand-in for the FitsLibrary package, which no registry serves: only the members this program calls.
namespace FitsLibrary.DocumentParts.Objects
{
    /// <summary>
    /// One header card. Value is string, bool, int, long or double, or null for cards without a
    /// value (COMMENT, HISTORY, blank keyword), whose text is then the comment.
    /// </summary>
    public class HeaderEntry
    {
        internal HeaderEntry(string key, object? value, string? comment)
        {
            Key = key;
            Value = value;
            Comment = comment;
        }

        public string Key { get; }
        public object? Value { get; }
        public string? Comment { get; }
    }
}
