/*
 * Turns an image file's embedded header records into a case-insensitive keyword-to-text map, and
 * from that map into an AstroImageBlazor for import. ReadHeaderMapAsync picks the reader by file
 * extension: FITS files go through IFitsService, while XISF files are parsed here from their XML
 * header. Every public read goes through it and gets null when the file is missing or unreadable.
 * BuildImage then fills each metadata field from the first usable one of several alias keywords,
 * converting units for coordinates and pixel scale. Writes of the id, checksum, goal and other
 * cards are passed to IFitsService and refused for any non-FITS extension.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml;
using System.Xml.Linq;
using Blazor.Model.AImage;
using Blazor.Services.Core.FITS.Interfaces;
using Microsoft.Extensions.Logging;

namespace Blazor.Services.Core.FITS
{
    /// <summary>
    /// Reads the embedded header records of FITS and XISF files (an XISF file carries them as
    /// FITSKeyword elements of its XML header) and maps them onto the image metadata the import
    /// stores. Header writes go through IFitsService and are offered for FITS files only.
    /// </summary>
    public class FitsMetadataService : IFitsMetadataService
    {
        /// <summary>
        /// The header card holding the import checksum, and the one holding the image's database id.
        /// </summary>
        private const string ChecksumKeyword = "ASTROMGR";
        private const string ImageIdKeyword = "AM_ID";
        /// <summary>
        /// Written only by the batch update, and only when an imaging goal id is given.
        /// </summary>
        private const string ImagingGoalKeyword = "AM_GOALID";

        /// <summary>
        /// Compared with the first eight bytes of an XISF file before its header length is used.
        /// </summary>
        private static readonly byte[] XisfSignature = Encoding.ASCII.GetBytes("XISF0100");

        /// <summary>
        /// Does all FITS parsing and every header write; only XISF is parsed in this class.
        /// </summary>
        private readonly IFitsService _fitsService;
        private readonly ILogger<FitsMetadataService> _logger;

        public FitsMetadataService(IFitsService fitsService, ILogger<FitsMetadataService> logger)
        {
            _fitsService = fitsService ?? throw new ArgumentNullException(nameof(fitsService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Unlike the other reads, a missing or unreadable file yields an empty map rather than
        /// null, so callers cannot tell it apart from a file with no records.
        /// </summary>
        public async Task<Dictionary<string, string>> ReadEmbeddedHeadersAsync(string filePath)
        {
            return await ReadHeaderMapAsync(filePath).ConfigureAwait(false)
                ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// HeaderChecksum keeps what the file itself carried, while Checksum may be filled by
        /// hashing, so a caller can see whether the header still needs its checksum card written.
        /// For an unreadable file the result comes back with no Image and no checksum, and no hash
        /// is computed.
        /// </summary>
        public async Task<ImportMetadataReadResult> ReadImportMetadataAsync(string filePath, Guid targetId, bool computeChecksumIfMissing = false, CancellationToken cancellationToken = default)
        {
            var result = new ImportMetadataReadResult();
            var headers = await ReadHeaderMapAsync(filePath).ConfigureAwait(false);
            if (headers == null)
                return result;

            result.HeaderChecksum = GetText(headers, ChecksumKeyword);
            result.Checksum = result.HeaderChecksum;
            // The hash is computed only on request, because it reads the whole file, pixel data
            // included.
            if (string.IsNullOrEmpty(result.Checksum) && computeChecksumIfMissing)
                result.Checksum = await CalculateChecksumAsync(filePath, cancellationToken).ConfigureAwait(false);

            // An absent checksum becomes an empty string on the image, never null.
            result.Image = BuildImage(filePath, targetId, result.Checksum ?? string.Empty, headers);
            return result;
        }

        /// <summary>
        /// Null when the file is missing or is neither a readable FITS nor XISF file.
        /// </summary>
        public async Task<AstroImageBlazor> ReadFitsMetadataAsync(string filePath, Guid targetId, string checksum)
        {
            var headers = await ReadHeaderMapAsync(filePath).ConfigureAwait(false);
            if (headers == null)
                return null!;

            return BuildImage(filePath, targetId, checksum ?? string.Empty, headers);
        }

        /// <summary>
        /// Hashes the whole file with MD5 and returns 32 lowercase hex characters. The stream is
        /// opened for sequential asynchronous reading, other readers may share the file, and the
        /// token can stop the hash part way.
        /// </summary>
        public async Task<string> CalculateChecksumAsync(string filePath, CancellationToken cancellationToken = default)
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
            var hash = await MD5.HashDataAsync(stream, cancellationToken).ConfigureAwait(false);
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>
        /// Decided by the extension alone; the file is neither opened nor checked.
        /// </summary>
        public bool SupportsEmbeddedHeaderWriteback(string filePath)
        {
            return GetFormat(filePath) == HeaderFormat.Fits;
        }

        /// <summary>
        /// Returns false without calling IFitsService for a non-FITS extension or for a null or
        /// empty set. The copy uses a case-insensitive comparer, so the keys passed in must not
        /// differ only by letter case, or ToDictionary throws.
        /// </summary>
        public async Task<bool> UpdateEmbeddedHeadersAsync(string filePath, IReadOnlyDictionary<string, object> headers)
        {
            if (!SupportsEmbeddedHeaderWriteback(filePath))
            {
                _logger.LogWarning("Embedded header write-back is not supported for {FilePath}", filePath);
                return false;
            }

            if (headers == null || headers.Count == 0)
                return false;

            return await _fitsService.UpdateMultipleHeadersAsync(
                filePath,
                headers.ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase)).ConfigureAwait(false);
        }

        public async Task UpdateFitsHeaderWithId(string filePath, Guid id)
        {
            if (!SupportsEmbeddedHeaderWriteback(filePath))
                return;

            // The id is written only when the file does not carry one yet.
            var existing = await _fitsService.GetHeaderValueAsync<string>(filePath, ImageIdKeyword).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(existing))
                return;

            // The id goes in as the hyphenated 36-character "D" form, the same form the batch
            // update writes.
            await _fitsService.UpdateFitsHeaderAsync(filePath, ImageIdKeyword, id.ToString("D"), "Image id").ConfigureAwait(false);
        }

        /// <summary>
        /// Each format reads the checksum card its own way; an unknown extension gives null without
        /// the file being opened.
        /// </summary>
        public async Task<string?> GetChecksumFromHeaderAsync(string filePath)
        {
            switch (GetFormat(filePath))
            {
                case HeaderFormat.Fits:
                    return await _fitsService.GetChecksumFromHeaderAsync(filePath).ConfigureAwait(false);
                case HeaderFormat.Xisf:
                    var headers = await ReadHeaderMapAsync(filePath).ConfigureAwait(false);
                    // A blank or whitespace card value comes back as null through GetText.
                    return headers == null ? null : GetText(headers, ChecksumKeyword);
                default:
                    return null;
            }
        }

        public async Task<bool> UpdateChecksumInHeaderAsync(string filePath, string checksum)
        {
            if (!SupportsEmbeddedHeaderWriteback(filePath))
                return false;

            return await _fitsService.UpdateChecksumInHeaderAsync(filePath, checksum).ConfigureAwait(false);
        }

        public async Task<bool> UpdateFitsHeaderBatchAsync(string filePath, Guid id, string? checksum,
            Guid? imagingGoalId = null,
            IReadOnlyDictionary<string, object>? additionalHeaders = null)
        {
            if (!SupportsEmbeddedHeaderWriteback(filePath))
                return false;

            var headers = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // The extra headers go in first, so the id, checksum and goal set below overwrite any
            // entry with the same keyword in any letter case.
            if (additionalHeaders != null)
            {
                foreach (var pair in additionalHeaders)
                    headers[pair.Key] = pair.Value;
            }

            headers[ImageIdKeyword] = id.ToString("D");
            // A null checksum blanks the card.
            headers[ChecksumKeyword] = checksum ?? string.Empty;
            // Without a goal id the goal keyword is not part of the update at all.
            if (imagingGoalId.HasValue)
                headers[ImagingGoalKeyword] = imagingGoalId.Value.ToString("D");

            return await _fitsService.UpdateMultipleHeadersAsync(filePath, headers).ConfigureAwait(false);
        }

        /// <summary>
        /// Holds no resources of its own: every read and write opens and closes its file.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only delegates to Dispose; nothing is awaited.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            Dispose();
            return ValueTask.CompletedTask;
        }

        #region Header reading

        private enum HeaderFormat
        {
            Unknown,
            Fits,
            Xisf
        }

        /// <summary>
        /// Lowercasing makes the match case-insensitive, so "M42.FITS" counts as FITS. A null path
        /// has no extension and is Unknown, as is a name such as "x.fits.fz", since only the last
        /// extension counts.
        /// </summary>
        private static HeaderFormat GetFormat(string filePath)
        {
            return Path.GetExtension(filePath ?? string.Empty).ToLowerInvariant() switch
            {
                ".fit" or ".fits" or ".fts" => HeaderFormat.Fits,
                ".xisf" => HeaderFormat.Xisf,
                _ => HeaderFormat.Unknown
            };
        }

        /// <summary>
        /// Keyword to value text (string quotes removed), or null when the file is missing, of
        /// another format, or not readable as its extension says.
        /// </summary>
        private async Task<Dictionary<string, string>?> ReadHeaderMapAsync(string filePath)
        {
            // Checked before the format, so a missing file is logged as not found whatever its
            // extension.
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                _logger.LogWarning("Image file not found: {FilePath}", filePath);
                return null;
            }

            switch (GetFormat(filePath))
            {
                case HeaderFormat.Fits:
                    // The parsed header decides whether this is FITS at all; the records are then
                    // taken as written, non-standard cards included.
                    var header = await _fitsService.ReadFitsHeaderOnlyAsync(filePath).ConfigureAwait(false);
                    if (header == null)
                    {
                        _logger.LogWarning("Not a readable FITS file: {FilePath}", filePath);
                        return null;
                    }

                    return await _fitsService.ReadRawFitsHeadersAsync(filePath).ConfigureAwait(false);

                case HeaderFormat.Xisf:
                    try
                    {
                        return await ReadXisfKeywordsAsync(filePath).ConfigureAwait(false);
                    }
                    catch (Exception ex) when (ex is InvalidDataException or XmlException or EndOfStreamException or IOException)
                    {
                        _logger.LogWarning(ex, "Not a readable XISF file: {FilePath}", filePath);
                        return null;
                    }

                default:
                    _logger.LogWarning("No embedded headers are read for this file type: {FilePath}", filePath);
                    return null;
            }
        }

        /// <summary>
        /// Reads the XISF signature, header length and XML header only; the pixel block is not
        /// touched. FITSKeyword elements anywhere in the header give the records; a later one
        /// with the same name replaces an earlier one.
        /// </summary>
        private static async Task<Dictionary<string, string>> ReadXisfKeywordsAsync(string filePath)
        {
            await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, useAsync: true);
            // The XISF preamble is 16 bytes: the 8-byte signature, a little-endian 32-bit header
            // length, and four bytes that are read but not checked. A file shorter than that makes
            // ReadExactlyAsync throw EndOfStreamException, which the caller treats as unreadable.
            var preamble = new byte[16];
            await stream.ReadExactlyAsync(preamble).ConfigureAwait(false);
            if (!preamble.AsSpan(0, 8).SequenceEqual(XisfSignature))
                throw new InvalidDataException("The file does not begin with the XISF0100 signature.");

            var headerLength = BinaryPrimitives.ReadUInt32LittleEndian(preamble.AsSpan(8, 4));
            // The length is compared with the bytes left after the preamble, so a damaged length
            // fails here instead of in the allocation or read below.
            if (headerLength > stream.Length - 16)
                throw new InvalidDataException("The XISF header length runs past the end of the file.");

            var headerBytes = new byte[headerLength];
            await stream.ReadExactlyAsync(headerBytes).ConfigureAwait(false);
            // Trailing zero bytes are stripped first, because XDocument.Parse would reject them
            // after the root element.
            var document = XDocument.Parse(Encoding.UTF8.GetString(headerBytes).TrimEnd('\0'));

            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Matching on the local name alone finds the keywords whatever XML namespace the
            // header declares.
            foreach (var element in document.Descendants().Where(e => e.Name.LocalName == "FITSKeyword"))
            {
                var name = ((string?)element.Attribute("name"))?.Trim();
                // COMMENT and HISTORY can occur many times and would overwrite each other under
                // one map key, so they are dropped.
                if (string.IsNullOrEmpty(name) || name is "COMMENT" or "HISTORY")
                    continue;

                // A missing value attribute becomes an empty string, which the getters below treat
                // as absent.
                result[name] = UnquoteFitsValue((string?)element.Attribute("value") ?? string.Empty);
            }

            return result;
        }

        /// <summary>
        /// Removes FITS string quotes and undoes doubled quotes, so "'it''s  '" becomes "it's".
        /// Values without a quote at both ends, such as numbers, are only trimmed; a lone "'" stays
        /// as it is because the length must be at least two.
        /// </summary>
        private static string UnquoteFitsValue(string value)
        {
            var trimmed = value.Trim();
            if (trimmed.Length >= 2 && trimmed.StartsWith('\'') && trimmed.EndsWith('\''))
                trimmed = trimmed[1..^1].Replace("''", "'", StringComparison.Ordinal).Trim();
            return trimmed;
        }

        #endregion

        #region Metadata mapping

        /// <summary>
        /// Both import reads call this, and each call gets a fresh random Id, so two reads of one
        /// file give two different ids. FileInfo supplies name, folder, size and write time, so the
        /// file must still exist here. Missing numbers become null, except Gain, Offset,
        /// ExposureTime and PositionAngle, which fall back to 0. Camera falls back to INSTRUME when
        /// CAMERA is absent, and the whole map is kept as JSON in AdditionalFitsHeaders.
        /// </summary>
        private AstroImageBlazor BuildImage(string filePath, Guid targetId, string checksum, Dictionary<string, string> headers)
        {
            var fileInfo = new FileInfo(filePath);
            // Read once because both pixel scales need it.
            var focalLength = GetDouble(headers, "FOCALLEN");

            var image = new AstroImageBlazor
            {
                Id = Guid.NewGuid(),
                ScheduledTargetId = targetId,
                FileName = fileInfo.Name,
                FilePath = fileInfo.DirectoryName ?? string.Empty,
                FileSize = fileInfo.Length,
                // Without DATE-OBS the file's last write time stands in for the capture time.
                CaptureDate = GetDate(headers, "DATE-OBS", "DATE-AVG", "DATE") ?? fileInfo.LastWriteTimeUtc,
                SensorTemperature = (float?)GetDouble(headers, "CCD-TEMP", "CCDTEMP", "TEMPERAT"),
                SetTemperature = (float?)GetDouble(headers, "SET-TEMP", "SETTEMP"),
                Filter = GetText(headers, "FILTER", "FILTNAME"),
                Gain = (float)(GetDouble(headers, "GAIN", "EGAIN") ?? 0),
                Offset = (int)Math.Round(GetDouble(headers, "OFFSET", "BLKLEVEL") ?? 0),
                ReadoutMode = GetText(headers, "READOUTM", "READMODE"),
                ExposureTime = (float)(GetDouble(headers, "EXPTIME", "EXPOSURE") ?? 0),
                PositionAngle = (float)(GetDouble(headers, "POSANGLE", "OBJCTROT", "ROTATANG") ?? 0),
                RightAscension = GetRightAscensionHours(headers),
                Declination = GetDeclinationDegrees(headers),
                Instrument = GetText(headers, "INSTRUME"),
                Camera = GetText(headers, "CAMERA", "INSTRUME"),
                Observer = GetText(headers, "OBSERVER"),
                Telescope = GetText(headers, "TELESCOP"),
                ObjectName = GetText(headers, "OBJECT", "OBJNAME"),
                IsCalibrationFrame = IsCalibrationFrameType(GetText(headers, "IMAGETYP", "FRAMETYP", "FRAME")),
                Notes = GetText(headers, "NOTES"),
                Checksum = checksum,
                ImportDate = DateTime.UtcNow,
                SiteLatitude = GetDouble(headers, "SITELAT", "OBSLAT", "LAT-OBS"),
                SiteLongitude = GetDouble(headers, "SITELONG", "OBSLONG", "LONG-OBS"),
                FocalLength = focalLength,
                Aperture = GetDouble(headers, "APTDIA", "APERTURE"),
                Mount = GetText(headers, "MOUNT"),
                Equinox = GetDouble(headers, "EQUINOX"),
                PixelScaleX = GetPixelScale(headers, "CDELT1", "XPIXSZ", focalLength),
                PixelScaleY = GetPixelScale(headers, "CDELT2", "YPIXSZ", focalLength),
                RotationAngle = GetDouble(headers, "CROTA2", "CROTA1"),
                FocusPosition = GetInt(headers, "FOCPOS", "FOCUSPOS"),
                SoftwareCreator = GetText(headers, "SWCREATE", "CREATOR", "PROGRAM"),
                // Review metrics already written into the file are taken over.
                StarCount = GetInt(headers, ImportReviewMetricHeaderKeywords.StarCountAliases),
                AverageFwhm = GetDouble(headers, "FWHM"),
                AverageEccentricity = GetDouble(headers, ImportReviewMetricHeaderKeywords.EccentricityAliases),
                BackgroundLevel = GetDouble(headers, ImportReviewMetricHeaderKeywords.BackgroundMeanAliases),
                NoiseLevel = GetDouble(headers, ImportReviewMetricHeaderKeywords.BackgroundNoiseAliases),
                SignalToNoiseRatio = GetDouble(headers, ImportReviewMetricHeaderKeywords.SignalToNoiseRatioAliases),
                MedianValue = GetDouble(headers, ImportReviewMetricHeaderKeywords.MedianAduAliases),
                AdditionalFitsHeaders = headers.Count == 0 ? null : JsonSerializer.Serialize(headers)
            };

            _logger.LogDebug("Read {Count} header records from {FilePath}", headers.Count, filePath);
            return image;
        }

        /// <summary>
        /// Aliases are tried in order and a blank value counts as missing, so the next alias can
        /// supply it: with FILTER blank and FILTNAME "Ha", Filter becomes "Ha".
        /// </summary>
        private static string? GetText(IReadOnlyDictionary<string, string> headers, params string[] keys)
        {
            foreach (var key in keys)
            {
                if (headers.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value))
                    return value.Trim();
            }

            return null;
        }

        /// <summary>
        /// A value that does not parse also falls through to the next alias, so EXPTIME "n/a" with
        /// EXPOSURE "300" gives 300.
        /// </summary>
        private static double? GetDouble(IReadOnlyDictionary<string, string> headers, params string[] keys)
        {
            foreach (var key in keys)
            {
                if (headers.TryGetValue(key, out var value) && TryParseNumber(value, out var number))
                    return number;
            }

            return null;
        }

        private static int? GetInt(IReadOnlyDictionary<string, string> headers, params string[] keys)
        {
            var value = GetDouble(headers, keys);
            // Math.Round rounds halves to even by default: 2.5 becomes 2 and 3.5 becomes 4.
            return value.HasValue ? (int)Math.Round(value.Value) : null;
        }

        private static bool TryParseNumber(string? text, out double value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text))
                return false;

            // FITS writes a D exponent for double precision.
            var normalized = text.Trim().Replace('D', 'E').Replace('d', 'e');
            // "1.5D+03" becomes "1.5E+03" and parses as 1500. NaN and infinities are rejected, so
            // they never reach the image.
            return double.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                && double.IsFinite(value);
        }

        /// <summary>
        /// ISO 8601 dates without a zone are UTC, as the FITS standard has them.
        /// </summary>
        private static DateTime? GetDate(IReadOnlyDictionary<string, string> headers, params string[] keys)
        {
            foreach (var key in keys)
            {
                // A value with a zone offset is converted to UTC. A value that fails to parse
                // falls through to the next alias, and when all fail the caller uses the file's
                // write time.
                if (headers.TryGetValue(key, out var value)
                    && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date))
                    return date;
            }

            return null;
        }

        /// <summary>
        /// RA in hours: RA is in degrees, OBJCTRA is sexagesimal hours ("05 35 17.3").
        /// </summary>
        private static double? GetRightAscensionHours(IReadOnlyDictionary<string, string> headers)
        {
            // RA, then CRVAL1, must parse as a plain number of degrees: 83.82 gives 5.588 hours. A
            // sexagesimal text in RA fails to parse and falls through to OBJCTRA.
            var degrees = GetDouble(headers, "RA", "CRVAL1");
            if (degrees.HasValue)
                return degrees.Value / 15d;

            return headers.TryGetValue("OBJCTRA", out var text) ? ParseSexagesimal(text) : null;
        }

        private static double? GetDeclinationDegrees(IReadOnlyDictionary<string, string> headers)
        {
            // DEC and CRVAL2 are already in degrees and are used unchanged; OBJCTDEC is read only
            // when neither parses.
            var degrees = GetDouble(headers, "DEC", "CRVAL2");
            if (degrees.HasValue)
                return degrees.Value;

            return headers.TryGetValue("OBJCTDEC", out var text) ? ParseSexagesimal(text) : null;
        }

        private static double? ParseSexagesimal(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;

            var trimmed = text.Trim();
            // The sign is taken from the text rather than the first field, so "-00 30 00" still
            // gives -0.5 although its leading field is zero.
            var negative = trimmed.StartsWith('-');
            // Spaces and colons both separate fields: "-05:30:00" and "-05 30 00" both give 5 +
            // 30/60 + 0/3600 = 5.5, returned as -5.5.
            var parts = trimmed.TrimStart('+', '-').Split([' ', ':'], StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return null;

            double result = 0;
            double scale = 1;
            // Fields beyond the third are ignored, and any field that fails to parse makes the
            // whole value null.
            foreach (var part in parts.Take(3))
            {
                if (!TryParseNumber(part, out var number))
                    return null;
                result += number / scale;
                scale *= 60;
            }

            return negative ? -result : result;
        }

        /// <summary>
        /// Arcseconds per pixel: from the WCS increment (degrees) when present, else from pixel
        /// size (µm) over focal length (mm): 206.265 × 3.76 / 530 ≈ 1.46.
        /// </summary>
        private static double? GetPixelScale(IReadOnlyDictionary<string, string> headers, string wcsKey, string pixelSizeKey, double? focalLength)
        {
            var increment = GetDouble(headers, wcsKey);
            // A zero increment falls through to the other sources. CDELT1 of -0.000406 gives
            // 1.4616 arcseconds per pixel; the sign is dropped because it only marks the axis
            // direction.
            if (increment.HasValue && increment.Value != 0)
                return Math.Abs(increment.Value) * 3600d;

            // XPIXSZ/YPIXSZ are the binned pixel size.
            var pixelSize = GetDouble(headers, pixelSizeKey);
            if (pixelSize is > 0 && focalLength is > 0)
                return 206.264806 * pixelSize.Value / focalLength.Value;

            // The last resort is a ready-made scale card, and the same SCALE or PIXSCALE value
            // serves both axes.
            return GetDouble(headers, "SCALE", "PIXSCALE");
        }

        private static bool IsCalibrationFrameType(string? frameType)
        {
            if (string.IsNullOrWhiteSpace(frameType))
                return false;

            var normalized = frameType.ToLowerInvariant();
            // Substrings of the lowercased text decide, so "Dark Flat" and "Bias Frame" count as
            // calibration frames, while "Light" and a missing type do not.
            return normalized.Contains("bias") || normalized.Contains("dark") || normalized.Contains("flat")
                || normalized.Contains("offset") || normalized.Contains("zero");
        }

        #endregion
    }
}
