namespace Blazor.Services.Core.FITS.Interfaces
{
    /// <summary>
    /// One FITS header record as returned by GetAllHeadersAsync: the value and comment as text,
    /// and DataType naming the value's kind (String, Boolean, Integer or Float).
    /// </summary>
    public class FitsHeaderEntry
    {
        public string Keyword { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
        public string Comment { get; set; } = string.Empty;
        public string DataType { get; set; } = string.Empty;
    }
}
