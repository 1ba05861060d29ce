/*
 * Reads FITS files through FitsLibrary and rewrites keyword cards of the primary header directly
 * in the file's bytes. Reads return a full document, a header, one typed value, or a lenient
 * key/value scan of the raw 2880-byte header blocks. Writes go through one path: keys and values
 * are normalized and structural keywords refused, the primary header blocks are loaded into a byte
 * buffer with the slot number of each parsed card, cards are overwritten or inserted before END,
 * and the buffer is written back over the start of the file. Reads share a process-wide invariant
 * default culture through a static reference count.
 */
using FitsLibrary;
using FitsLibrary.DocumentParts;
using FitsLibrary.DocumentParts.Objects;
using Microsoft.Extensions.Logging;
using Blazor.Services.Core.FITS.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Blazor.Services.Core.FITS
{
    /// <summary>
    /// Implementation of FITS file operations service using FitsLibrary
    /// Provides proper FITS header manipulation and file operations.
    /// </summary>
    public class FitsService : IFitsService, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// A FITS header block is 2880 bytes, which holds exactly 36 cards of 80 ASCII characters;
        /// a card's byte offset in the header is its slot number times 80.
        /// </summary>
        private const int FitsHeaderBlockSize = 2880;
        private const int FitsHeaderCardSize = 80;

        /// <summary>
        /// Keywords that describe data layout or integrity are refused by the write path; the NAXIS
        /// family is matched separately by prefix in IsProtectedStructuralKeyword, so it is not
        /// listed here.
        /// </summary>
        private static readonly HashSet<string> ProtectedStructuralKeywords = new(StringComparer.OrdinalIgnoreCase)
        {
            "SIMPLE",
            "BITPIX",
            "EXTEND",
            "XTENSION",
            "PCOUNT",
            "GCOUNT",
            "BZERO",
            "BSCALE",
            "CHECKSUM",
            "DATASUM",
            "END"
        };

        /// <summary>
        /// Pairs a value with an optional comment for one keyword write; a null comment means an
        /// existing card keeps its own comment.
        /// </summary>
        private sealed class HeaderWriteRequest
        {
            public HeaderWriteRequest(object? value, string? comment = null)
            {
                Value = value;
                Comment = comment;
            }

            public object? Value { get; }
            public string? Comment { get; }
        }

        /// <summary>
        /// Holds the whole primary header as raw bytes, from the first block through the block
        /// containing END, together with the parsed value cards found in it. Inserts mutate
        /// HeaderBytes, Cards and EndCardIndex together, so later inserts in the same batch build
        /// on the moved END.
        /// </summary>
        private sealed class PrimaryHeaderContext
        {
            public byte[] HeaderBytes { get; set; } = Array.Empty<byte>();
            public List<RawFitsHeaderCard> Cards { get; set; } = new();
            public int EndCardIndex { get; set; }
        }

        /// <summary>
        /// Index counts every 80-byte slot from the start of the file, including comment and blank
        /// slots that are not parsed, so Index * 80 is the card's byte offset in HeaderBytes.
        /// </summary>
        private sealed class RawFitsHeaderCard
        {
            public int Index { get; set; }
            public string Key { get; set; } = string.Empty;
            public string RawValue { get; set; } = string.Empty;
            public string? Comment { get; set; }
            public bool WasQuoted { get; set; }
            public FitsHeaderValueKind ValueKind { get; set; }
        }

        /// <summary>
        /// Decides how a value is serialized and aligned: String values are quoted and start at
        /// column 11, while the other kinds are right-justified into columns 11 to 30.
        /// </summary>
        private enum FitsHeaderValueKind
        {
            String,
            Integer,
            Float,
            Boolean
        }

        private bool _disposed = false;
        private readonly ILogger<FitsService> _logger;
        public FitsService(ILogger<FitsService> logger)
        {
            _logger = logger;
        }
        /// <summary>
        /// Disposal only records _disposed; the class holds no stream or other resource between
        /// calls, since every method opens and closes its own FileStream.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs the overridable async hook first, then the shared synchronous path with disposing
        /// false.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore().ConfigureAwait(false);
            Dispose(false);
            GC.SuppressFinalize(this);
        }
        protected virtual ValueTask DisposeAsyncCore()
        {
            return ValueTask.CompletedTask;
        }

        /// <summary>
        /// Guards the counter and saved culture below, which are static and therefore shared by
        /// every instance and every overlapping read.
        /// </summary>
        private static readonly object InvariantCultureLock = new();
        private static int _invariantCultureUsers;
        private static CultureInfo? _savedDefaultThreadCulture;

        /// <summary>
        /// Reference-counted so overlapping or nested reads change the process default only once.
        /// The first caller saves the current default and installs the invariant culture; later
        /// callers only increment the count. Each call must be paired with one
        /// ExitInvariantDefaultCulture in a finally block, or the default is never restored.
        /// </summary>
        private static void EnterInvariantDefaultCulture()
        {
            lock (InvariantCultureLock)
            {
                if (_invariantCultureUsers++ == 0)
                {
                    _savedDefaultThreadCulture = CultureInfo.DefaultThreadCurrentCulture;
                    CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
                }
            }
        }

        /// <summary>
        /// Only the caller that brings the count back to zero restores the saved default. For
        /// example, ReadFitsHeaderOnlyAsync entering (count 1) and then calling ReadFitsFileAsync
        /// (count 2) restores the default only when the outer call exits.
        /// </summary>
        private static void ExitInvariantDefaultCulture()
        {
            lock (InvariantCultureLock)
            {
                if (--_invariantCultureUsers == 0)
                {
                    CultureInfo.DefaultThreadCurrentCulture = _savedDefaultThreadCulture;
                    _savedDefaultThreadCulture = null;
                }
            }
        }

        /// <summary>
        /// Returns null rather than throwing in three cases: the file is missing, the reader yields
        /// no document, or any exception is raised while opening or parsing. The culture is
        /// switched before the try block so the finally block always has something to restore.
        /// </summary>
        public async Task<FitsDocument?> ReadFitsFileAsync(string filePath)
        {
            // Force invariant culture to ensure consistent decimal/header parsing
            var originalCulture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // DefaultThreadCurrentCulture applies to the whole process, so it is shared by
            // overlapping reads and restored in finally when the last of them finishes.
            EnterInvariantDefaultCulture();

            try
            {
                if (!File.Exists(filePath))
                {
                    _logger.LogError("FITS file not found: {FilePath}", filePath);
                    return null;
                }

                // Opened read-only with FileShare.Read so other readers can still open the file,
                // although a writer requesting exclusive access will fail while this stream is
                // open.
                await using var fileStream = new FileStream(
                    filePath,
                    new FileStreamOptions
                    {
                        Access = FileAccess.Read,
                        Mode = FileMode.Open,
                        Share = FileShare.Read,
                        Options = FileOptions.SequentialScan | FileOptions.Asynchronous
                    });

                var document = await new FitsDocumentReader().ReadAsync(fileStream).ConfigureAwait(false);
                if (document == null)
                {
                    _logger.LogError("Failed to parse FITS file: {FilePath}", filePath);
                    return null;
                }

                return document;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error reading FITS file: {FilePath}", filePath);
                return null;
            }
            finally
            {
                CultureInfo.CurrentCulture = originalCulture;
                ExitInvariantDefaultCulture();
            }
        }

        /// <summary>
        /// For HDU 0 only the primary header is parsed through FitsDocumentHelper. Any other index
        /// falls back to reading the whole document and picking that HDU's header.
        /// </summary>
        public async Task<Header?> ReadFitsHeaderOnlyAsync(string filePath, int hduIndex = 0)
        {
            // Force invariant culture to ensure consistent decimal/header parsing
            var originalCulture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            EnterInvariantDefaultCulture();

            try
            {
                if (!File.Exists(filePath))
                {
                    _logger.LogError("FITS file not found: {FilePath}", filePath);
                    return null;
                }

                // Use FitsLibrary's header-only parsing
                // ReadHeaderAsync only works for the primary HDU (hduIndex = 0)
                // For other HDUs, we need to read the full document
                if (hduIndex == 0)
                    return await FitsDocumentHelper.ReadHeaderAsync(filePath);

                _logger.LogWarning("Only primary header (hduIndex=0) is supported for header-only reading. " +
                                   "Reading full document for hduIndex={HduIndex}", hduIndex);

                // This nested call enters the invariant culture again; the reference count keeps
                // the outer restore correct.
                var document = await ReadFitsFileAsync(filePath);
                // ElementAtOrDefault returns null for an index past the last HDU, so an
                // out-of-range hduIndex yields a null header instead of an exception.
                return document?.HeaderDataUnits.ElementAtOrDefault(hduIndex)?.Header;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error reading FITS header: {FilePath}", filePath);
                return null;
            }
            finally
            {
                CultureInfo.CurrentCulture = originalCulture;
                ExitInvariantDefaultCulture();
            }
        }
        /// <summary>
        /// Lenient converter used on the HDU 0 path. Strings come from ToString, and every other T
        /// goes through Convert.ChangeType, so for example a long value can be read as int. Any
        /// conversion failure, including overflow or an unsupported T, returns defaultValue.
        /// </summary>
        private T? GetHeaderValue<T>(Header header, string key, T? defaultValue)
        {
            var value = header[key];
            if (value == null)
                return defaultValue;

            try
            {
                if (typeof(T) == typeof(string))
                    return (T)(object)(value.ToString() ?? string.Empty);

                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// The two paths convert differently: HDU 0 uses the header-only read and the private
        /// Convert.ChangeType converter, while other HDUs use the public parser below. As a result,
        /// a T such as long works only on the HDU 0 path.
        /// </summary>
        public async Task<T?> GetHeaderValueAsync<T>(string filePath, string key, T? defaultValue = default, int hduIndex = 0)
        {
            try
            {
                if (hduIndex == 0)
                {
                    var header = await ReadFitsHeaderOnlyAsync(filePath, 0);
                    if (header == null)
                        return defaultValue;

                    return GetHeaderValue(header, key, defaultValue);
                }

                var document = await ReadFitsFileAsync(filePath);
                if (document == null)
                    return defaultValue;

                return GetHeaderValue(document, key, defaultValue, hduIndex);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting header value for key {Key} from {FilePath}", key, filePath);
                return defaultValue;
            }
        }

        /// <summary>
        /// Converts by formatting the stored value with ToString and parsing it back, using
        /// TryParse overloads without a format provider, so the calling thread's current culture
        /// applies. Only string, double, float, int, bool and DateTime are handled; any other T, or
        /// text that fails to parse, returns defaultValue. A negative hduIndex passes the count
        /// check, throws in the indexer, and is logged and turned into defaultValue by the catch.
        /// </summary>
        public T? GetHeaderValue<T>(FitsDocument document, string key, T? defaultValue = default, int hduIndex = 0)
        {
            try
            {
                if (document?.HeaderDataUnits == null || document.HeaderDataUnits.Count <= hduIndex)
                    return defaultValue;

                var hdu = document.HeaderDataUnits[hduIndex];
                var header = hdu.Header;
                if (header == null)
                    return defaultValue;

                var value = header[key];
                if (value == null)
                    return defaultValue;

                // Handle type conversion with robust parsing
                if (typeof(T) == typeof(string))
                    return (T)(object)value.ToString()!;

                var stringValue = value.ToString();
                if (string.IsNullOrEmpty(stringValue))
                    return defaultValue;

                if (typeof(T) == typeof(double) && double.TryParse(stringValue, out var dVal))
                    return (T)(object)dVal;

                if (typeof(T) == typeof(float) && float.TryParse(stringValue, out var fVal))
                    return (T)(object)fVal;

                if (typeof(T) == typeof(int) && int.TryParse(stringValue, out var iVal))
                    return (T)(object)iVal;

                // bool.TryParse accepts only True/False in any case. FITS logicals are stored as
                // T/F, so single letters, and Y/N, are accepted as well. Any other text falls
                // through to defaultValue.
                if (typeof(T) == typeof(bool))
                {
                    if (bool.TryParse(stringValue, out var bVal)) return (T)(object)bVal;
                    var normalized = stringValue.ToUpperInvariant().Trim();
                    if (normalized == "T" || normalized == "Y" || normalized == "TRUE") return (T)(object)true;
                    if (normalized == "F" || normalized == "N" || normalized == "FALSE") return (T)(object)false;
                }

                if (typeof(T) == typeof(DateTime) && DateTime.TryParse(stringValue, out var dtVal))
                    return (T)(object)dtVal;

                return defaultValue;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting header value for key {Key}", key);
                return defaultValue;
            }
        }
        /// <summary>
        /// Wraps a single key in a case-insensitive request map and always targets the primary HDU.
        /// The exception filter lets OperationCanceledException pass to the caller.
        /// </summary>
        public async Task<bool> UpdateFitsHeaderAsync(string filePath, string key, object? value, string? comment = null)
        {
            try
            {
                return await UpdatePrimaryHeaderCardsAsync(
                    filePath,
                    new Dictionary<string, HeaderWriteRequest>(StringComparer.OrdinalIgnoreCase)
                    {
                        [key] = new HeaderWriteRequest(value, comment)
                    },
                    0);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogError(ex, "Error updating FITS header for file {FilePath}", filePath);
                return false;
            }
        }
        /// <summary>
        /// Returns the first HDU's Header typed as object, or null with an error logged when the
        /// document is null or has no HDUs.
        /// </summary>
        public object? GetPrimaryHeader(FitsDocument document)
        {
            if (document?.HeaderDataUnits == null || !document.HeaderDataUnits.Any())
            {
                _logger.LogError("No HDUs found in FITS document");
                return null;
            }

            var primaryHdu = document.HeaderDataUnits.First();
            return primaryHdu.Header;
        }

        /// <summary>
        /// Reads the full document rather than only the header, then takes the ASTROMGR keyword
        /// from the primary HDU as a string. It returns null when the file cannot be read or the
        /// keyword is absent.
        /// </summary>
        public async Task<string?> GetChecksumFromHeaderAsync(string filePath)
        {
            try
            {
                var document = await ReadFitsFileAsync(filePath);
                if (document == null)
                {
                    _logger.LogError("Failed to read FITS file: {FilePath}", filePath);
                    return null;
                }
                return GetHeaderValue<string>(document, "ASTROMGR");
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogError(ex, "Error reading checksum from FITS header: {FilePath}", filePath);
                return null;
            }
        }

        /// <summary>
        /// Writes ASTROMGR as a normal keyword update. If the existing card is not a string card,
        /// the checksum is serialized in that card's kind, and text that does not fit that kind
        /// makes the update return false.
        /// </summary>
        public async Task<bool> UpdateChecksumInHeaderAsync(string filePath, string checksum)
        {
            try
            {
                return await UpdateFitsHeaderAsync(filePath, "ASTROMGR", checksum);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating checksum in FITS header: {FilePath}", filePath);
                return false;
            }
        }

        /// <summary>
        /// Builds a keyword map from the parsed header. Keys are trimmed and compared
        /// case-sensitively, blank keys are skipped, and a repeated key keeps its last entry. On
        /// any failure the map collected so far is returned, and it is empty if the header could
        /// not be read.
        /// </summary>
        public async Task<Dictionary<string, FitsHeaderEntry>> GetAllHeadersAsync(string filePath, int hduIndex = 0)
        {
            var headers = new Dictionary<string, FitsHeaderEntry>();

            try
            {
                var header = await ReadFitsHeaderOnlyAsync(filePath, hduIndex);
                if (header == null)
                {
                    _logger.LogWarning("Failed to read FITS header from {FilePath}", filePath);
                    return headers;
                }

                // Extract all FITS header entries
                foreach (var entry in header.Entries)
                {
                    if (entry == null) continue;

                    var key = entry.Key?.Trim() ?? string.Empty;
                    if (string.IsNullOrEmpty(key)) continue;

                    var value = entry.Value?.ToString()?.Trim() ?? string.Empty;
                    var comment = entry.Comment?.Trim() ?? string.Empty;

                    // Determine data type from the value
                    var dataType = "String";
                    if (entry.Value != null)
                    {
                        var valueType = entry.Value.GetType();
                        if (valueType == typeof(bool))
                            dataType = "Boolean";
                        else if (valueType == typeof(int) || valueType == typeof(long))
                            dataType = "Integer";
                        else if (valueType == typeof(float) || valueType == typeof(double))
                            dataType = "Float";
                    }

                    headers[key] = new FitsHeaderEntry
                    {
                        Keyword = key,
                        Value = value,
                        Comment = comment,
                        DataType = dataType
                    };
                }

                _logger.LogInformation("Read {Count} headers from {FilePath}", headers.Count, filePath);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error reading all headers from FITS file: {FilePath}", filePath);
            }

            return headers;
        }

        /// <summary>
        /// ToDictionary with a case-insensitive comparer throws on keys that differ only by case,
        /// such as "Object" and "OBJECT", and throws on a null map. Both cases are caught here and
        /// return false without touching the file.
        /// </summary>
        public async Task<bool> UpdateMultipleHeadersAsync(string filePath, Dictionary<string, object?> headers, int hduIndex = 0)
        {
            try
            {
                var normalizedHeaders = headers
                    .ToDictionary(kvp => kvp.Key, kvp => new HeaderWriteRequest(kvp.Value), StringComparer.OrdinalIgnoreCase);

                return await UpdatePrimaryHeaderCardsAsync(filePath, normalizedHeaders, hduIndex);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating multiple headers in FITS file: {FilePath}", filePath);
                return false;
            }
        }

        /// <summary>
        /// All validation and serialization happen against the in-memory buffer before the file is
        /// opened for writing. An over-long key, a protected keyword, or a value that cannot be
        /// serialized in a card's kind therefore returns false with the file unchanged. The batch
        /// is all-or-nothing except for inserts that find no free slot, which are skipped while the
        /// other changes are still written.
        /// </summary>
        private async Task<bool> UpdatePrimaryHeaderCardsAsync(string filePath, IReadOnlyDictionary<string, HeaderWriteRequest> headers, int hduIndex)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    _logger.LogError("FITS file not found: {FilePath}", filePath);
                    return false;
                }

                if (hduIndex != 0)
                {
                    _logger.LogError("In-place FITS header write-back currently supports only the primary HDU for {FilePath}", filePath);
                    return false;
                }

                if (headers == null || headers.Count == 0)
                {
                    _logger.LogWarning("No FITS headers provided for update in {FilePath}", filePath);
                    return false;
                }

                var normalizedUpdates = new Dictionary<string, HeaderWriteRequest>(StringComparer.OrdinalIgnoreCase);

                // Keys that normalize to the same keyword, such as "am_goalid" and "AM_GOAL",
                // collapse into one entry, and the later one wins. A single protected keyword
                // rejects the whole batch.
                foreach (var kvp in headers)
                {
                    var normalizedKey = NormalizeHeaderKeyword(kvp.Key);
                    if (string.IsNullOrWhiteSpace(normalizedKey))
                        continue;

                    if (IsProtectedStructuralKeyword(normalizedKey))
                    {
                        _logger.LogError("Refusing to modify protected FITS structural keyword {Keyword} in {FilePath}", normalizedKey, filePath);
                        return false;
                    }

                    normalizedUpdates[normalizedKey] = new HeaderWriteRequest(NormalizeHeaderValue(kvp.Value.Value), SanitizeComment(kvp.Value.Comment));
                }

                if (normalizedUpdates.Count == 0)
                {
                    _logger.LogWarning("No valid FITS headers remained after normalization for {FilePath}", filePath);
                    return false;
                }

                var headerContext = await ReadPrimaryHeaderContextAsync(filePath);
                var changedHeaderCount = 0;
                var skippedInsertCount = 0;

                foreach (var kvp in normalizedUpdates)
                {
                    // An existing card keeps its original value kind, so for example the string
                    // "42" written to an integer card is stored unquoted as 42. Only the first
                    // card with a given keyword is replaced.
                    if (TryGetHeaderCard(headerContext.Cards, kvp.Key, out var existingCard))
                    {
                        var serializedExisting = SerializeHeaderValue(kvp.Value.Value, existingCard.ValueKind);
                        var comment = kvp.Value.Comment ?? existingCard.Comment;
                        ReplaceHeaderCardValue(headerContext.HeaderBytes, existingCard.Index, kvp.Key, serializedExisting, comment, existingCard.ValueKind);
                        changedHeaderCount++;
                        continue;
                    }

                    // New cards take their kind from the runtime type of the normalized value, and
                    // the value is placed in the slot currently holding END.
                    var newValueKind = InferHeaderValueKind(kvp.Value.Value);
                    var serializedNew = SerializeHeaderValue(kvp.Value.Value);
                    if (TryInsertHeaderCardBeforeEnd(headerContext, kvp.Key, serializedNew, kvp.Value.Comment, newValueKind))
                    {
                        changedHeaderCount++;
                    }
                    else
                    {
                        skippedInsertCount++;
                        _logger.LogWarning(
                            "No free FITS header card slot is available to add {Keyword} in {FilePath}; existing header updates will still be written.",
                            kvp.Key,
                            filePath);
                    }
                }

                if (changedHeaderCount == 0)
                {
                    _logger.LogWarning("No FITS headers could be updated in-place for {FilePath}", filePath);
                    return false;
                }

                // FileMode.Open neither truncates nor appends, and the write starts at offset 0
                // with exactly the original header length. The data unit after the header
                // therefore keeps its position and bytes. FileShare.None blocks any other open of
                // the file during the write.
                await using var fileStream = new FileStream(
                    filePath,
                    new FileStreamOptions
                    {
                        Access = FileAccess.Write,
                        Mode = FileMode.Open,
                        Share = FileShare.None,
                        Options = FileOptions.Asynchronous
                    });

                await fileStream.WriteAsync(headerContext.HeaderBytes, 0, headerContext.HeaderBytes.Length);
                await fileStream.FlushAsync();

                _logger.LogInformation(
                    "Safely updated {Count} FITS header(s) in-place for {FilePath}; skipped {SkippedCount} new header insert(s)",
                    changedHeaderCount,
                    filePath,
                    skippedInsertCount);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error performing in-place FITS header update for {FilePath}", filePath);
                return false;
            }
        }

        /// <summary>
        /// "AM_GOALID" is nine characters, one past the eight-column keyword field, so it is mapped
        /// to "AM_GOAL" before the length check rather than rejected. Any other keyword longer than
        /// eight characters throws, and the caller turns that into a false result.
        /// </summary>
        private static string NormalizeHeaderKeyword(string key)
        {
            var normalized = key.Trim().ToUpperInvariant();

            if (normalized == "AM_GOALID")
                return "AM_GOAL";

            if (normalized.Length > 8)
                throw new InvalidOperationException($"FITS keyword '{key}' is too long for basic FITS header write-back.");

            return normalized;
        }

        /// <summary>
        /// Numeric and bool values keep their CLR type so InferHeaderValueKind can choose an
        /// unquoted kind. Other values become invariant text: dates become UTC round-trip ISO 8601
        /// strings, decimal becomes double, and enums become their names. A null becomes an empty
        /// string, which serializes as '' in a string card but cannot be serialized into a numeric
        /// or logical card.
        /// </summary>
        private static object? NormalizeHeaderValue(object? value)
        {
            return value switch
            {
                null => string.Empty,
                string text => text,
                bool => value,
                int => value,
                uint => value,
                long => value,
                ulong => value,
                float => value,
                double => value,
                short => value,
                ushort => value,
                byte => value,
                sbyte => value,
                Guid guid => guid.ToString("D", CultureInfo.InvariantCulture),
                DateTime dateTime => dateTime.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture),
                DateTimeOffset dto => dto.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture),
                decimal dec => Convert.ToDouble(dec, CultureInfo.InvariantCulture),
                Enum enumValue => enumValue.ToString(),
                _ => Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty
            };
        }

        /// <summary>
        /// The prefix test covers NAXIS and every axis keyword such as NAXIS1 or NAXIS2.
        /// </summary>
        private static bool IsProtectedStructuralKeyword(string keyword)
        {
            return ProtectedStructuralKeywords.Contains(keyword) ||
                   keyword.StartsWith("NAXIS", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whitespace-only comments become null so callers fall back to the existing comment. Line
        /// breaks are turned into spaces because a card must stay a single 80-character line.
        /// </summary>
        private static string? SanitizeComment(string? comment)
        {
            if (string.IsNullOrWhiteSpace(comment))
                return null;

            var sanitized = comment.Replace('\r', ' ').Replace('\n', ' ').Trim();
            return sanitized;
        }

        /// <summary>
        /// Case-insensitive, first match wins. When nothing matches, card is set to null and the
        /// method returns false.
        /// </summary>
        private static bool TryGetHeaderCard(IEnumerable<RawFitsHeaderCard> cards, string key, out RawFitsHeaderCard card)
        {
            card = cards.FirstOrDefault(candidate => candidate.Key.Equals(key, StringComparison.OrdinalIgnoreCase))!;
            return card != null;
        }

        /// <summary>
        /// Reads whole 2880-byte blocks until the block containing END and keeps every block in the
        /// buffer, so HeaderBytes spans the full header and inserts can reuse free slots in its
        /// last block. A read that returns fewer than 2880 bytes throws InvalidDataException, which
        /// the write path catches and reports as false.
        /// </summary>
        private async Task<PrimaryHeaderContext> ReadPrimaryHeaderContextAsync(string filePath)
        {
            await using var stream = new FileStream(
                filePath,
                new FileStreamOptions
                {
                    Access = FileAccess.Read,
                    Mode = FileMode.Open,
                    Share = FileShare.Read,
                    Options = FileOptions.SequentialScan | FileOptions.Asynchronous
                });

            using var buffer = new MemoryStream();
            var cards = new List<RawFitsHeaderCard>();
            var block = new byte[FitsHeaderBlockSize];
            var endFound = false;
            var cardIndex = 0;
            int? endCardIndex = null;

            while (!endFound)
            {
                var bytesRead = await stream.ReadAsync(block, 0, FitsHeaderBlockSize);
                if (bytesRead != FitsHeaderBlockSize)
                {
                    throw new InvalidDataException($"FITS header in {filePath} ended unexpectedly before END marker.");
                }

                await buffer.WriteAsync(block, 0, FitsHeaderBlockSize);

                for (var offset = 0; offset < FitsHeaderBlockSize; offset += FitsHeaderCardSize)
                {
                    var cardText = Encoding.ASCII.GetString(block, offset, FitsHeaderCardSize);

                    // END is recognized only when followed by five spaces, so a keyword such as
                    // ENDTIME is not mistaken for the terminator.
                    if (cardText.StartsWith("END".PadRight(8), StringComparison.Ordinal))
                    {
                        endFound = true;
                        endCardIndex = cardIndex;
                        break;
                    }

                    // cardIndex advances for every slot, parsed or not, so stored indices stay
                    // equal to physical slot numbers.
                    if (TryParseRawHeaderCard(cardText, cardIndex, out var parsedCard))
                    {
                        cards.Add(parsedCard);
                    }

                    cardIndex++;
                }
            }

            if (!endCardIndex.HasValue)
            {
                throw new InvalidDataException($"FITS header in {filePath} does not contain an END marker.");
            }

            return new PrimaryHeaderContext
            {
                HeaderBytes = buffer.ToArray(),
                Cards = cards,
                EndCardIndex = endCardIndex.Value
            };
        }

        /// <summary>
        /// Accepts only value cards: a non-blank key in columns 1 to 8 followed by "= " in columns
        /// 9 and 10. COMMENT, HISTORY and blank cards are skipped, so they can never be matched for
        /// update. A card with an empty value is also skipped.
        /// </summary>
        private static bool TryParseRawHeaderCard(string cardText, int cardIndex, out RawFitsHeaderCard card)
        {
            card = null!;

            var key = cardText.Substring(0, 8).Trim();
            if (string.IsNullOrWhiteSpace(key))
                return false;

            if (cardText.Length < 10 || cardText[8] != '=' || cardText[9] != ' ')
                return false;

            var valueAndComment = cardText[10..];
            var commentSeparator = FindCommentSeparator(valueAndComment);
            var rawValue = commentSeparator >= 0
                ? valueAndComment[..commentSeparator].Trim()
                : valueAndComment.Trim();
            var comment = commentSeparator >= 0
                ? SanitizeComment(valueAndComment[(commentSeparator + 1)..])
                : null;

            if (string.IsNullOrWhiteSpace(rawValue))
                return false;

            // A quoted value loses its outer quotes and has doubled quotes collapsed, so 'IT''S'
            // becomes IT'S.
            var wasQuoted = rawValue.Length >= 2 && rawValue.StartsWith('\'') && rawValue.EndsWith('\'');
            if (wasQuoted)
            {
                rawValue = rawValue[1..^1].Replace("''", "'", StringComparison.Ordinal);
            }

            card = new RawFitsHeaderCard
            {
                Index = cardIndex,
                Key = key,
                RawValue = rawValue,
                Comment = comment,
                WasQuoted = wasQuoted,
                ValueKind = DetermineHeaderValueKind(rawValue, wasQuoted)
            };

            return true;
        }

        /// <summary>
        /// Each quote toggles the in-string state, and a doubled quote toggles twice and stays
        /// inside the string. For example, in 'a/b' / note the slash inside the quotes is ignored
        /// and index 6 is returned. Returns -1 when there is no comment.
        /// </summary>
        private static int FindCommentSeparator(string valueAndComment)
        {
            var inString = false;
            for (var i = 0; i < valueAndComment.Length; i++)
            {
                if (valueAndComment[i] == '\'')
                {
                    inString = !inString;
                    continue;
                }

                if (!inString && valueAndComment[i] == '/')
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Checks in order: quoted text, then T/F logicals, then whole numbers, then other
        /// invariant numbers such as 1.5E3. Anything else is treated as a string.
        /// </summary>
        private static FitsHeaderValueKind DetermineHeaderValueKind(string rawValue, bool wasQuoted)
        {
            if (wasQuoted)
                return FitsHeaderValueKind.String;

            if (string.Equals(rawValue, "T", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(rawValue, "F", StringComparison.OrdinalIgnoreCase))
            {
                return FitsHeaderValueKind.Boolean;
            }

            if (long.TryParse(rawValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
                return FitsHeaderValueKind.Integer;

            if (double.TryParse(rawValue, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                return FitsHeaderValueKind.Float;

            return FitsHeaderValueKind.String;
        }

        private static FitsHeaderValueKind InferHeaderValueKind(object? value)
        {
            return value switch
            {
                bool => FitsHeaderValueKind.Boolean,
                sbyte or byte or short or ushort or int or uint or long or ulong => FitsHeaderValueKind.Integer,
                float or double or decimal => FitsHeaderValueKind.Float,
                _ => FitsHeaderValueKind.String
            };
        }

        /// <summary>
        /// A preferred kind taken from an existing card overrides the value's own type. For
        /// example, the string "yes" written to a logical card becomes T.
        /// </summary>
        private static string SerializeHeaderValue(object? value, FitsHeaderValueKind? preferredKind = null)
        {
            var kind = preferredKind ?? InferHeaderValueKind(value);

            return kind switch
            {
                FitsHeaderValueKind.Boolean => SerializeBooleanHeaderValue(value),
                FitsHeaderValueKind.Integer => SerializeIntegerHeaderValue(value),
                FitsHeaderValueKind.Float => SerializeFloatingHeaderValue(value),
                _ => SerializeStringHeaderValue(value)
            };
        }

        /// <summary>
        /// Accepts a bool, or text T/TRUE/Y/YES and F/FALSE/N/NO in any case. Anything else,
        /// including the integer 1, throws, and the write returns false.
        /// </summary>
        private static string SerializeBooleanHeaderValue(object? value)
        {
            if (value is bool boolValue)
                return boolValue ? "T" : "F";

            if (value is string text)
            {
                var normalized = text.Trim();
                if (string.Equals(normalized, "T", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(normalized, "TRUE", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(normalized, "Y", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(normalized, "YES", StringComparison.OrdinalIgnoreCase))
                {
                    return "T";
                }

                if (string.Equals(normalized, "F", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(normalized, "FALSE", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(normalized, "N", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(normalized, "NO", StringComparison.OrdinalIgnoreCase))
                {
                    return "F";
                }
            }

            throw new InvalidOperationException($"Value '{value}' can not be serialized as a FITS boolean.");
        }

        /// <summary>
        /// Text must parse as a long, for example " 12 " becomes 12. Other values go through
        /// Convert.ToInt64, which rounds fractional numbers and throws OverflowException for values
        /// beyond the long range, such as a large ulong.
        /// </summary>
        private static string SerializeIntegerHeaderValue(object? value)
        {
            if (value is string text)
            {
                if (!long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedInt))
                    throw new InvalidOperationException($"Value '{value}' can not be serialized as a FITS integer.");

                return parsedInt.ToString(CultureInfo.InvariantCulture);
            }

            return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Commas become periods, so "1,5" is read as 1.5, but text with both a grouping comma and
        /// a decimal point then fails to parse. G17 keeps full double precision, so 0.1 is written
        /// as 0.10000000000000001.
        /// </summary>
        private static string SerializeFloatingHeaderValue(object? value)
        {
            if (value is string text)
            {
                var normalized = text.Trim().Replace(',', '.');
                if (!double.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedFloat))
                    throw new InvalidOperationException($"Value '{value}' can not be serialized as a FITS floating-point number.");

                return parsedFloat.ToString("G17", CultureInfo.InvariantCulture);
            }

            return Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("G17", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Embedded quotes are doubled, following the FITS string rule, so IT'S is written as
        /// 'IT''S'. A non-string value is written as its invariant text in quotes.
        /// </summary>
        private static string SerializeStringHeaderValue(object? value)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            return $"'{text.Replace("'", "''", StringComparison.Ordinal)}'";
        }

        /// <summary>
        /// Overwrites exactly one 80-byte slot at cardIndex * 80 after checking that it lies inside
        /// the buffer. Characters outside ASCII are replaced by '?' when encoded, so each card
        /// stays exactly 80 bytes.
        /// </summary>
        private static void ReplaceHeaderCardValue(byte[] headerBytes, int cardIndex, string key, string serializedValue, string? comment, FitsHeaderValueKind valueKind)
        {
            var cardStart = cardIndex * FitsHeaderCardSize;
            if (cardStart < 0 || cardStart + FitsHeaderCardSize > headerBytes.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(cardIndex), $"Card index {cardIndex} is outside the FITS header buffer.");
            }

            var replacementCard = BuildHeaderCard(key, serializedValue, comment, valueKind);
            var replacementBytes = Encoding.ASCII.GetBytes(replacementCard);
            Buffer.BlockCopy(replacementBytes, 0, headerBytes, cardStart, FitsHeaderCardSize);
        }

        /// <summary>
        /// Needs a free slot after END within the loaded blocks; headers never grow by a block. For
        /// example, one block has 36 slots, and with END in slot 35 the check 36 &gt;= 36 returns
        /// false. Otherwise the new card takes END's slot and END moves down one slot.
        /// </summary>
        private static bool TryInsertHeaderCardBeforeEnd(PrimaryHeaderContext headerContext, string key, string serializedValue, string? comment, FitsHeaderValueKind valueKind)
        {
            var totalCardSlots = headerContext.HeaderBytes.Length / FitsHeaderCardSize;
            if (headerContext.EndCardIndex + 1 >= totalCardSlots)
                return false;

            ReplaceHeaderCardValue(headerContext.HeaderBytes, headerContext.EndCardIndex, key, serializedValue, comment, valueKind);

            var nextCardIndex = headerContext.EndCardIndex + 1;
            var endCard = Encoding.ASCII.GetBytes("END".PadRight(FitsHeaderCardSize));
            Buffer.BlockCopy(endCard, 0, headerContext.HeaderBytes, nextCardIndex * FitsHeaderCardSize, FitsHeaderCardSize);

            headerContext.Cards.Add(new RawFitsHeaderCard
            {
                Index = headerContext.EndCardIndex,
                Key = key,
                RawValue = serializedValue,
                Comment = comment,
                WasQuoted = valueKind == FitsHeaderValueKind.String,
                ValueKind = valueKind
            });
            // Advancing EndCardIndex lets a second insert in the same batch use the next slot.
            headerContext.EndCardIndex = nextCardIndex;
            return true;
        }

        /// <summary>
        /// Lays out the card in fixed format: the key is padded to 8 characters and followed by "=
        /// ", so the value starts in column 11. Non-string values are right-justified to 20
        /// characters, so EXPTIME with 30 becomes "EXPTIME = " plus 18 spaces and "30", ending in
        /// column 30. A card longer than 80 characters throws instead of being truncated.
        /// </summary>
        private static string BuildHeaderCard(string key, string serializedValue, string? comment, FitsHeaderValueKind valueKind)
        {
            var builder = new StringBuilder(FitsHeaderCardSize);
            builder.Append(key.PadRight(8));
            builder.Append("= ");

            if (valueKind == FitsHeaderValueKind.String)
            {
                builder.Append(serializedValue);
            }
            else
            {
                builder.Append(serializedValue.PadLeft(20));
            }

            if (!string.IsNullOrWhiteSpace(comment))
            {
                builder.Append(" / ");
                builder.Append(comment.Trim());
            }

            var card = builder.ToString();
            if (card.Length > FitsHeaderCardSize)
            {
                throw new InvalidOperationException($"Header card {key} is too long for single-card in-place FITS write-back.");
            }

            return card.PadRight(FitsHeaderCardSize);
        }

        /// <summary>
        /// Lenient scan that needs no FitsLibrary parse. It reads blocks until END or a short read,
        /// and a later card overwrites an earlier one with the same key, ignoring case. Errors are
        /// logged and whatever was collected so far is returned.
        /// </summary>
        public async Task<Dictionary<string, string>> ReadRawFitsHeadersAsync(string filePath)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                if (!File.Exists(filePath))
                {
                    _logger.LogError("FITS file not found: {FilePath}", filePath);
                    return result;
                }

                await using var fs = new FileStream(
                    filePath,
                    new FileStreamOptions
                    {
                        Access = FileAccess.Read,
                        Mode = FileMode.Open,
                        Share = FileShare.Read,
                        Options = FileOptions.SequentialScan | FileOptions.Asynchronous
                    });

                using var reader = new StreamReader(fs, Encoding.ASCII);
                var block = new byte[FitsHeaderBlockSize];
                var endFound = false;

                while (!endFound && await fs.ReadAsync(block, 0, FitsHeaderBlockSize) == FitsHeaderBlockSize)
                {
                    for (var offset = 0; offset < FitsHeaderBlockSize; offset += FitsHeaderCardSize)
                    {
                        var cardText = Encoding.ASCII.GetString(block, offset, FitsHeaderCardSize);

                        if (cardText.StartsWith("END     "))
                        {
                            endFound = true;
                            break;
                        }

                        var equalsIndex = cardText.IndexOf('=');
                        // An '=' within the first ten columns marks a standard value card. The key
                        // is the text before it, so keys shorter than eight characters are trimmed
                        // the same way.
                        if (equalsIndex > 0 && equalsIndex < 10)
                        {
                            var key = cardText[..equalsIndex].Trim();
                            var valueAndComment = cardText[(equalsIndex + 1)..];

                            var value = "";
                            var commentIndex = -1;
                            var inString = false;
                            for (var i = 0; i < valueAndComment.Length; i++)
                            {
                                if (valueAndComment[i] == '\'')
                                {
                                    inString = !inString;
                                }
                                if (!inString && valueAndComment[i] == '/')
                                {
                                    commentIndex = i;
                                    break;
                                }
                            }

                            if (commentIndex >= 0)
                            {
                                value = valueAndComment[..commentIndex].Trim();
                            }
                            else
                            {
                                value = valueAndComment.Trim();
                            }

                            // Outer quotes and surrounding spaces are removed, but doubled quotes
                            // inside are left as they are, unlike TryParseRawHeaderCard.
                            if (value.StartsWith("'") && value.EndsWith("'") && value.Length >= 2)
                            {
                                value = value[1..^1].Trim();
                            }

                            if (!string.IsNullOrEmpty(key))
                            {
                                result[key] = value;
                            }

                            continue;
                        }

                        // Cards without an early '=' get a second chance through the non-standard
                        // parser, which still rejects COMMENT, HISTORY and END.
                        if (TryReadNonStandardRawHeaderCard(cardText, out var rawKey, out var rawValue))
                        {
                            result[rawKey] = rawValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error reading raw FITS headers from {FilePath}", filePath);
            }

            return result;
        }

        /// <summary>
        /// First tries a fixed eight-column key with the rest as its value, so "FILTER    Ha" gives
        /// FILTER and Ha. If that key is unusable, it splits at the first space instead: for "
        /// GAIN 1.5" the first eight columns trim to "GAIN 1", which contains a space, so the split
        /// yields GAIN and 1.5.
        /// </summary>
        private static bool TryReadNonStandardRawHeaderCard(string card, out string key, out string value)
        {
            key = string.Empty;
            value = string.Empty;

            if (string.IsNullOrWhiteSpace(card))
                return false;

            var candidateKey = card.Length >= 8 ? card[..8].Trim() : string.Empty;
            var afterKeywordField = card.Length > 8 ? card[8..].Trim() : string.Empty;
            if (IsReadableRawHeaderKey(candidateKey) && TryCleanRawHeaderValue(afterKeywordField, out var fixedColumnValue))
            {
                key = candidateKey;
                value = fixedColumnValue;
                return true;
            }

            var trimmedCard = card.Trim();
            var firstSeparator = trimmedCard.IndexOf(' ');
            if (firstSeparator <= 0)
                return false;

            var separatedKey = trimmedCard[..firstSeparator].Trim();
            var separatedValue = trimmedCard[(firstSeparator + 1)..].Trim();
            if (!IsReadableRawHeaderKey(separatedKey) || !TryCleanRawHeaderValue(separatedValue, out var cleanedValue))
                return false;

            key = separatedKey;
            value = cleanedValue;
            return true;
        }

        /// <summary>
        /// Rejects blank keys and the commentary keywords, and allows only letters, digits, '-',
        /// '_' and ':'. Any space in a candidate key fails the check.
        /// </summary>
        private static bool IsReadableRawHeaderKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key) ||
                string.Equals(key, "COMMENT", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(key, "HISTORY", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(key, "END", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return key.All(character => char.IsLetterOrDigit(character) || character == '-' || character == '_' || character == ':');
        }

        /// <summary>
        /// A leading '=' is dropped so "= 5" gives 5. Text after an unquoted slash is cut off, and
        /// single or double quotes are trimmed from both ends. A value left empty reports false.
        /// </summary>
        private static bool TryCleanRawHeaderValue(string valueAndComment, out string value)
        {
            value = string.Empty;
            if (string.IsNullOrWhiteSpace(valueAndComment))
                return false;

            var cleanedValueAndComment = valueAndComment.Trim();
            if (cleanedValueAndComment.StartsWith('='))
                cleanedValueAndComment = cleanedValueAndComment[1..].Trim();

            var commentIndex = FindCommentSeparator(cleanedValueAndComment);
            value = (commentIndex >= 0 ? cleanedValueAndComment[..commentIndex] : cleanedValueAndComment)
                .Trim()
                .Trim('\'', '"');

            return !string.IsNullOrWhiteSpace(value);
        }
    }
}
