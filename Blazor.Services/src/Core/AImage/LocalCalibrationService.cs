/*
 * Keeps a library of calibration masters (bias, dark, flat, dark-flat) in a JSON file, picks the
 * best masters for a light frame, applies them to its pixels, and either renders a preview or
 * writes a 16-bit FITS copy. Every library read or change goes through WithLibraryAsync, which
 * holds one semaphore, loads the file into the _entries cache on first use and saves the whole
 * list when asked. Matching first builds a description of the light from the request and the
 * source header, then PickBest filters and ranks the candidates for each frame type; the dark-flat
 * is chosen after the flat because it is ranked against the flat's exposure. Calibration reads the
 * light first to fix the frame size; each master must have that exact size before Calibrate
 * combines them.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Text;
using System.Text.Json;
using Blazor.Model.AImage;
using Blazor.Services.Core.AImage.Interfaces;
using Blazor.Services.Core.FITS.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.CloudStorage;

namespace Blazor.Services.Core.AImage;

/// <summary>
/// Library of local calibration masters kept as a JSON file, with matching of masters to light
/// frames and the calibration itself.
/// </summary>
/// <remarks>
/// <para>
/// Calibration, per pixel, in ADU: a master dark (which holds the bias) is subtracted, or the
/// master bias when there is no dark; the flat, less its dark-flat (or the bias), is divided in
/// after normalising it to its mean, so the sky level of the light is kept:
/// out = (light − dark) × mean(flat') / flat'. Results are rounded and clamped to 0..65535; a
/// flat' pixel at or below zero leaves the light pixel undivided.
/// </para>
/// <para>
/// Matching: a master only fits when its size, binning, camera and (for flats) filter agree with
/// the light wherever both are known, and biases and darks also need the same gain and offset.
/// Among those, darks prefer the nearest exposure then the nearest temperature; flats and
/// dark-flats prefer the same telescope; ties go to the newest entry.
/// </para>
/// </remarks>
public sealed class LocalCalibrationService : ILocalCalibrationService
{
    /// <summary>
    /// Subtracting this when writing maps unsigned 0..65535 onto the signed 16-bit range: 0 is
    /// stored as -32768 and 65535 as 32767.
    /// </summary>
    private const double FitsBZero = 32768d;

    /// <summary>
    /// Used for the library file; Clone serializes with default options instead.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    /// <summary>
    /// Keywords the writer either emits itself (SIMPLE, BITPIX, NAXIS*, BZERO, BSCALE, END) or must
    /// not copy because they describe the source data. The case-insensitive comparer matters for
    /// XISF keyword names, which are not trimmed to upper case.
    /// </summary>
    private static readonly HashSet<string> StructuralKeywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "SIMPLE", "BITPIX", "NAXIS", "NAXIS1", "NAXIS2", "NAXIS3", "EXTEND", "BZERO", "BSCALE",
        "PCOUNT", "GCOUNT", "CHECKSUM", "DATASUM", "END",
        // The import checksum and image id belong to the source file, not to the calibrated copy.
        "ASTROMGR", "AM_ID"
    };

    private readonly IFitsImageService _fitsImageService;
    private readonly IFitsMetadataService _fitsMetadataService;
    private readonly ILogger<LocalCalibrationService> _logger;
    private readonly string _libraryFilePath;
    /// <summary>
    /// Serializes every use of _entries and of the library file; it is taken only in
    /// WithLibraryAsync.
    /// </summary>
    private readonly SemaphoreSlim _libraryLock = new(1, 1);
    /// <summary>
    /// Null until the first WithLibraryAsync call loads the file; after that this instance never
    /// rereads the file, so the cache is the source of truth and each save writes it whole.
    /// </summary>
    private List<LocalCalibrationLibraryEntry>? _entries;

    /// <summary>
    /// Default library location under the user's local application data folder.
    /// </summary>
    public LocalCalibrationService(
        IFitsImageService fitsImageService,
        IFitsMetadataService fitsMetadataService,
        ILogger<LocalCalibrationService> logger)
        : this(fitsImageService, fitsMetadataService, logger, Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "AstroManager",
            "LocalCalibration",
            "calibration-library.json"))
    {
    }

    /// <summary>
    /// Keeps the library in the given JSON file instead of the user's application data folder.
    /// </summary>
    public LocalCalibrationService(
        IFitsImageService fitsImageService,
        IFitsMetadataService fitsMetadataService,
        ILogger<LocalCalibrationService> logger,
        string libraryFilePath)
    {
        _fitsImageService = fitsImageService ?? throw new ArgumentNullException(nameof(fitsImageService));
        _fitsMetadataService = fitsMetadataService ?? throw new ArgumentNullException(nameof(fitsMetadataService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // Nothing is read here; the path is first used by LoadLibraryAsync on the first library
        // call.
        _libraryFilePath = libraryFilePath;
    }

    #region Library

    public async Task<IReadOnlyList<LocalCalibrationLibraryEntry>> GetLibraryAsync(CancellationToken cancellationToken = default)
    {
        // The list is new, but its items are the cached entry objects, not clones, so changes made
        // to them reach the library and are written by the next save.
        return await WithLibraryAsync(entries => (IReadOnlyList<LocalCalibrationLibraryEntry>)entries.ToList(), save: false, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Headers are read for every file outside the lock, unusable files are skipped with a message
    /// in the result, and all prepared entries are then added or refreshed in one locked save.
    /// </summary>
    public async Task<LocalCalibrationRegistrationResult> RegisterMasterFilesAsync(
        IEnumerable<string> filePaths,
        CancellationToken cancellationToken = default)
    {
        var result = new LocalCalibrationRegistrationResult();
        var prepared = new List<LocalCalibrationLibraryEntry>();

        // A null list is treated as empty, giving an empty result and no save.
        foreach (var filePath in filePaths ?? [])
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Computed before the existence check so the skip message can still name the file; a
            // null path gives an empty name.
            var fileName = Path.GetFileName(filePath ?? string.Empty);

            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                result.SkippedMessages.Add($"{fileName}: file not found.");
                continue;
            }

            // An empty dictionary is the only sign of an unreadable header that this code checks.
            var headers = await _fitsMetadataService.ReadEmbeddedHeadersAsync(filePath).ConfigureAwait(false);
            if (headers.Count == 0)
            {
                result.SkippedMessages.Add($"{fileName}: no FITS/XISF header could be read.");
                continue;
            }

            // The first non-blank of these keys wins; for example "Master Dark" parses to Dark and
            // "Light" to null.
            var frameTypeText = GetText(headers, "IMAGETYP", "FRAMETYP", "FRAME");
            var frameType = ParseFrameType(frameTypeText);
            // Null covers both a missing frame type and a light or unknown type, so the message is
            // chosen by whether any text was found.
            if (frameType == null)
            {
                result.SkippedMessages.Add(string.IsNullOrWhiteSpace(frameTypeText)
                    ? $"{fileName}: the header names no calibration frame type (IMAGETYP)."
                    : $"{fileName}: '{frameTypeText}' is an image capture, not a calibration master; it was ignored.");
                continue;
            }

            var entry = new LocalCalibrationLibraryEntry
            {
                FrameType = frameType.Value,
                FilePath = Path.GetFullPath(filePath),
                FileName = fileName,
                DisplayName = Path.GetFileNameWithoutExtension(fileName),
                FilterName = GetText(headers, "FILTER", "FILTNAME"),
                CameraName = GetText(headers, "INSTRUME", "CAMERA"),
                TelescopeName = GetText(headers, "TELESCOP"),
                ExposureTimeSeconds = GetDouble(headers, "EXPTIME", "EXPOSURE"),
                Gain = GetInt(headers, "GAIN"),
                Offset = GetInt(headers, "OFFSET"),
                Binning = GetInt(headers, "XBINNING", "BINNING"),
                SensorTemperature = GetDouble(headers, "CCD-TEMP", "SET-TEMP"),
                ImageWidth = GetInt(headers, "NAXIS1"),
                ImageHeight = GetInt(headers, "NAXIS2"),
                BitDepth = GetInt(headers, "BITPIX") is int bitpix ? Math.Abs(bitpix) : null
            };

            // XISF carries its size in the image geometry, not in NAXIS cards.
            if (entry.ImageWidth == null || entry.ImageHeight == null)
            {
                // The whole pixel array is read only to learn the size, and only when the header
                // lacks NAXIS1 or NAXIS2.
                var (pixels, width, height) = await _fitsImageService.ReadRawPixelDataAsync(filePath).ConfigureAwait(false);
                if (pixels.Length == 0)
                {
                    result.SkippedMessages.Add($"{fileName}: the pixel data could not be read.");
                    continue;
                }

                entry.ImageWidth = width;
                entry.ImageHeight = height;
            }

            prepared.Add(entry);
        }

        // With nothing prepared the library is neither loaded nor saved.
        if (prepared.Count == 0)
            return result;

        await WithLibraryAsync(entries =>
        {
            foreach (var entry in prepared)
            {
                // Registering a path again refreshes that entry and keeps its id.
                var existing = entries.FindIndex(e => string.Equals(e.FilePath, entry.FilePath, StringComparison.OrdinalIgnoreCase));
                if (existing >= 0)
                {
                    // Only the id and the creation time survive; every other field comes from the
                    // fresh header, so names, dates or the enabled flag set through
                    // UpdateEntryMetadataAsync are replaced.
                    entry.Id = entries[existing].Id;
                    entry.CreatedUtc = entries[existing].CreatedUtc;
                    entry.UpdatedUtc = DateTime.UtcNow;
                    entries[existing] = entry;
                }
                else
                {
                    entries.Add(entry);
                }

                result.RegisteredEntries.Add(entry);
            }

            // The value is ignored; WithLibraryAsync only needs the action to return something.
            return true;
        }, save: true, cancellationToken).ConfigureAwait(false);

        return result;
    }

    public async Task<LocalCalibrationLibraryEntry> UpdateEntryMetadataAsync(
        LocalCalibrationLibraryEntry entry,
        CancellationToken cancellationToken = default)
    {
        // A null entry is dropped by UpdateEntriesMetadataAsync, so it also ends in
        // KeyNotFoundException with an empty id in the message.
        var updated = await UpdateEntriesMetadataAsync([entry], cancellationToken).ConfigureAwait(false);
        return updated.Count == 1
            ? updated[0]
            : throw new KeyNotFoundException($"No calibration library entry has id {entry?.Id}.");
    }

    /// <summary>
    /// Entries whose id is not in the library are left out of the returned list.
    /// </summary>
    public async Task<IReadOnlyList<LocalCalibrationLibraryEntry>> UpdateEntriesMetadataAsync(
        IEnumerable<LocalCalibrationLibraryEntry> entries,
        CancellationToken cancellationToken = default)
    {
        // Null lists and null items are dropped before the lock is taken.
        var requested = (entries ?? []).Where(e => e != null).ToList();
        // The file is rewritten whenever any entry was requested, even if no id matched.
        return await WithLibraryAsync(library =>
        {
            var updated = new List<LocalCalibrationLibraryEntry>();
            foreach (var entry in requested)
            {
                // Matching is by id only; if the same id is requested twice, both are applied in
                // order, the last one is stored and both copies are returned.
                var index = library.FindIndex(e => e.Id == entry.Id);
                if (index < 0)
                    continue;

                // The caller's object is cloned, so later changes by the caller do not reach the
                // cache; the returned item is a second clone for the same reason.
                var stored = Clone(entry);
                // Where the file is and when it was added stay as registered.
                stored.FilePath = library[index].FilePath;
                stored.FileName = library[index].FileName;
                stored.CreatedUtc = library[index].CreatedUtc;
                // Marks the edit; PickBest uses UpdatedUtc before CreatedUtc to break ties, so an
                // edited entry can win over an older one.
                stored.UpdatedUtc = DateTime.UtcNow;
                library[index] = stored;
                updated.Add(Clone(stored));
            }

            return (IReadOnlyList<LocalCalibrationLibraryEntry>)updated;
        }, save: requested.Count > 0, cancellationToken).ConfigureAwait(false);
    }

    public async Task<LocalCalibrationLibraryEntry?> SetEntryEnabledAsync(
        Guid entryId,
        bool isEnabled,
        CancellationToken cancellationToken = default)
    {
        // The file is saved even when the id is unknown and null is returned.
        return await WithLibraryAsync(library =>
        {
            var entry = library.FirstOrDefault(e => e.Id == entryId);
            if (entry == null)
                return null;

            entry.IsEnabled = isEnabled;
            entry.UpdatedUtc = DateTime.UtcNow;
            // A clone is returned so the caller cannot change the cached entry.
            return Clone(entry);
        }, save: true, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Removes the entry only; the master file stays on disk.
    /// </summary>
    public async Task<bool> DeleteEntryAsync(
        Guid entryId,
        CancellationToken cancellationToken = default)
    {
        // RemoveAll drops every entry with the id and the result is true if at least one went; the
        // file is saved either way.
        return await WithLibraryAsync(library => library.RemoveAll(e => e.Id == entryId) > 0, save: true, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The action runs synchronously on the cached list while the lock is held. If WaitAsync is
    /// cancelled it throws before the try block, so Release only runs after a successful wait.
    /// </summary>
    private async Task<T> WithLibraryAsync<T>(Func<List<LocalCalibrationLibraryEntry>, T> action, bool save, CancellationToken cancellationToken)
    {
        await _libraryLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The file is loaded only once; if loading throws anything other than JsonException,
            // _entries stays null and the next call tries again.
            _entries ??= await LoadLibraryAsync(cancellationToken).ConfigureAwait(false);
            // Changes made by the action stay in the cache even if the save below throws.
            var result = action(_entries);
            if (save)
                await SaveLibraryAsync(_entries, cancellationToken).ConfigureAwait(false);
            return result;
        }
        finally
        {
            _libraryLock.Release();
        }
    }

    private async Task<List<LocalCalibrationLibraryEntry>> LoadLibraryAsync(CancellationToken cancellationToken)
    {
        // A missing file means an empty library; the first save creates it.
        if (!File.Exists(_libraryFilePath))
            return [];

        try
        {
            await using var stream = File.OpenRead(_libraryFilePath);
            // A JSON document that is just "null" also gives an empty library.
            return await JsonSerializer.DeserializeAsync<List<LocalCalibrationLibraryEntry>>(stream, JsonOptions, cancellationToken).ConfigureAwait(false) ?? [];
        }
        catch (JsonException ex)
        {
            // An unreadable library starts empty; the file is replaced on the next change.
            _logger.LogError(ex, "The calibration library {Path} could not be read", _libraryFilePath);
            return [];
        }
    }

    private async Task SaveLibraryAsync(List<LocalCalibrationLibraryEntry> entries, CancellationToken cancellationToken)
    {
        // The folder is created on every save, so a deleted folder is recreated.
        var directory = Path.GetDirectoryName(_libraryFilePath);
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);

        // Written beside the library and moved over it, so a failed write never truncates it.
        var temporaryPath = _libraryFilePath + ".tmp";
        // The block closes the stream before File.Move, which needs the temporary file closed.
        await using (var stream = File.Create(temporaryPath))
        {
            await JsonSerializer.SerializeAsync(stream, entries, JsonOptions, cancellationToken).ConfigureAwait(false);
        }

        File.Move(temporaryPath, _libraryFilePath, overwrite: true);
    }

    private static LocalCalibrationLibraryEntry Clone(LocalCalibrationLibraryEntry entry)
    {
        // A deep copy made by a JSON round trip; only properties the serializer writes and reads
        // survive it.
        return JsonSerializer.Deserialize<LocalCalibrationLibraryEntry>(JsonSerializer.Serialize(entry))!;
    }

    #endregion

    #region Matching

    /// <summary>
    /// Each frame type is picked independently from one snapshot of the library, so the set can
    /// hold any subset of masters, including none.
    /// </summary>
    public async Task<LocalCalibrationSet> ResolveBestMatchAsync(
        LocalCalibrationMatchRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The light's header is read before the library lock is taken.
        var light = await DescribeLightAsync(request).ConfigureAwait(false);
        var library = await GetLibraryAsync(cancellationToken).ConfigureAwait(false);
        // Disabled entries and entries whose file has gone never match; LoadMasterAsync checks the
        // file again at calibration time.
        var candidates = library.Where(e => e.IsEnabled && File.Exists(e.FilePath)).ToList();

        var set = new LocalCalibrationSet
        {
            BiasEntry = PickBest(candidates, CloudCaptureFrameTypeDto.Bias, light),
            DarkEntry = PickBest(candidates, CloudCaptureFrameTypeDto.Dark, light),
            FlatEntry = PickBest(candidates, CloudCaptureFrameTypeDto.Flat, light)
        };

        // A dark-flat goes with the chosen flat: it is matched against the flat's exposure.
        if (set.FlatEntry != null)
        {
            // A copy keeps the light's own exposure intact. For example, with a 300 s light and a
            // 2 s flat, dark-flats are ranked by their distance to 2 s; a flat with no exposure
            // falls back to 300 s.
            var flatLight = Clone(light);
            flatLight.ExposureTimeSeconds = set.FlatEntry.ExposureTimeSeconds ?? light.ExposureTimeSeconds;
            set.DarkFlatEntry = PickBest(candidates, CloudCaptureFrameTypeDto.DarkFlat, flatLight);
        }

        // Summary stays unset when nothing matched; the render and write results use it as their
        // success message.
        if (set.HasAnyMatch)
        {
            var parts = new List<string>();
            if (set.BiasEntry != null) parts.Add($"Bias: {set.BiasEntry.DisplayName}");
            if (set.DarkEntry != null) parts.Add($"Dark: {set.DarkEntry.DisplayName}");
            if (set.FlatEntry != null) parts.Add($"Flat: {set.FlatEntry.DisplayName}");
            if (set.DarkFlatEntry != null) parts.Add($"Dark-flat: {set.DarkFlatEntry.DisplayName}");
            set.Summary = string.Join("; ", parts);
        }

        return set;
    }

    /// <summary>
    /// The light's properties: explicit request values first, then the source file's header.
    /// </summary>
    private async Task<LocalCalibrationLibraryEntry> DescribeLightAsync(LocalCalibrationMatchRequest request)
    {
        // Without a readable source, an empty case-insensitive dictionary makes every header
        // lookup return null.
        var headers = !string.IsNullOrWhiteSpace(request.SourceFilePath) && File.Exists(request.SourceFilePath)
            ? await _fitsMetadataService.ReadEmbeddedHeadersAsync(request.SourceFilePath).ConfigureAwait(false)
            : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        var light = new LocalCalibrationLibraryEntry
        {
            FrameType = CloudCaptureFrameTypeDto.Light,
            FilterName = request.FilterName ?? GetText(headers, "FILTER", "FILTNAME"),
            CameraName = request.CameraName ?? GetText(headers, "INSTRUME", "CAMERA"),
            TelescopeName = request.TelescopeName ?? GetText(headers, "TELESCOP"),
            ExposureTimeSeconds = request.ExposureTimeSeconds ?? GetDouble(headers, "EXPTIME", "EXPOSURE"),
            Gain = request.Gain ?? GetInt(headers, "GAIN"),
            Offset = request.Offset ?? GetInt(headers, "OFFSET"),
            Binning = request.Binning ?? GetInt(headers, "XBINNING", "BINNING"),
            SensorTemperature = request.SensorTemperature ?? GetDouble(headers, "CCD-TEMP", "SET-TEMP"),
            ImageWidth = request.ImageWidth ?? GetInt(headers, "NAXIS1"),
            ImageHeight = request.ImageHeight ?? GetInt(headers, "NAXIS2"),
            EffectiveFromUtc = request.CapturedAtUtc
        };

        // Pixels are read only if the size is still missing; ??= keeps a width or height that was
        // already known.
        if ((light.ImageWidth == null || light.ImageHeight == null) && !string.IsNullOrWhiteSpace(request.SourceFilePath) && File.Exists(request.SourceFilePath))
        {
            var (pixels, width, height) = await _fitsImageService.ReadRawPixelDataAsync(request.SourceFilePath).ConfigureAwait(false);
            if (pixels.Length > 0)
            {
                light.ImageWidth ??= width;
                light.ImageHeight ??= height;
            }
        }

        return light;
    }

    /// <summary>
    /// Filters first drop entries that contradict the light; among the rest the order is exposure
    /// gap (darks, dark-flats), same telescope (flats, dark-flats), temperature gap, then newest.
    /// For a 300 s light at -10 °C, a 300 s dark at -5 °C beats a 120 s dark at -10 °C because the
    /// exposure gap of 0 versus 180 decides before temperature.
    /// </summary>
    private static LocalCalibrationLibraryEntry? PickBest(
        IEnumerable<LocalCalibrationLibraryEntry> candidates,
        CloudCaptureFrameTypeDto frameType,
        LocalCalibrationLibraryEntry light)
    {
        // When the capture time is unknown, the validity window filter lets every entry through.
        var capturedAt = light.EffectiveFromUtc;
        return candidates
            .Where(e => e.FrameType == frameType)
            .Where(e => Agrees(e.ImageWidth, light.ImageWidth) && Agrees(e.ImageHeight, light.ImageHeight))
            .Where(e => Agrees(e.Binning, light.Binning))
            .Where(e => AgreesText(e.CameraName, light.CameraName))
            .Where(e => frameType != CloudCaptureFrameTypeDto.Flat || AgreesText(e.FilterName, light.FilterName))
            .Where(e => frameType is not (CloudCaptureFrameTypeDto.Bias or CloudCaptureFrameTypeDto.Dark)
                        || (Agrees(e.Gain, light.Gain) && Agrees(e.Offset, light.Offset)))
            .Where(e => capturedAt == null
                        || ((e.EffectiveFromUtc == null || e.EffectiveFromUtc <= capturedAt)
                            && (e.EffectiveToUtc == null || e.EffectiveToUtc >= capturedAt)))
            .OrderBy(e => frameType is CloudCaptureFrameTypeDto.Dark or CloudCaptureFrameTypeDto.DarkFlat
                ? Difference(e.ExposureTimeSeconds, light.ExposureTimeSeconds)
                : 0d)
            .ThenBy(e => frameType is CloudCaptureFrameTypeDto.Flat or CloudCaptureFrameTypeDto.DarkFlat
                ? (AgreesText(e.TelescopeName, light.TelescopeName) ? 0 : 1)
                : 0)
            .ThenBy(e => Difference(e.SensorTemperature, light.SensorTemperature))
            .ThenByDescending(e => e.UpdatedUtc ?? e.CreatedUtc)
            .FirstOrDefault();
    }

    /// <summary>
    /// For example (2, null) agrees and (1, 2) does not.
    /// </summary>
    private static bool Agrees(int? a, int? b) => a == null || b == null || a == b;

    /// <summary>
    /// Names are trimmed and compared without case, so " Ha " matches "ha"; a blank value on either
    /// side always agrees.
    /// </summary>
    private static bool AgreesText(string? a, string? b) =>
        string.IsNullOrWhiteSpace(a) || string.IsNullOrWhiteSpace(b) || string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// An unknown value on either side ranks after every known difference.
    /// </summary>
    private static double Difference(double? a, double? b) =>
        a.HasValue && b.HasValue ? Math.Abs(a.Value - b.Value) : double.MaxValue;

    #endregion

    #region Calibration

    /// <summary>
    /// Returns null for a missing source, an unreadable light or any master that fails; masters
    /// that are not in the set are simply not applied.
    /// </summary>
    public async Task<LocalCalibrationFrame?> LoadCalibratedFrameAsync(
        string sourceFilePath,
        LocalCalibrationSet calibrationSet,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(calibrationSet);
        if (string.IsNullOrWhiteSpace(sourceFilePath) || !File.Exists(sourceFilePath))
            return null;

        var (light, width, height) = await _fitsImageService.ReadRawPixelDataAsync(sourceFilePath).ConfigureAwait(false);
        if (light.Length == 0 || width <= 0 || height <= 0)
        {
            _logger.LogWarning("The light frame {Path} could not be read", sourceFilePath);
            return null;
        }

        var bias = await LoadMasterAsync(calibrationSet.BiasEntry, width, height).ConfigureAwait(false);
        var dark = await LoadMasterAsync(calibrationSet.DarkEntry, width, height).ConfigureAwait(false);
        var flat = await LoadMasterAsync(calibrationSet.FlatEntry, width, height).ConfigureAwait(false);
        var darkFlat = await LoadMasterAsync(calibrationSet.DarkFlatEntry, width, height).ConfigureAwait(false);
        // One failed master fails the whole frame instead of calibrating with the rest.
        if (bias.Failed || dark.Failed || flat.Failed || darkFlat.Failed)
            return null;

        // Cancellation is checked once before the pixel loop; the token passed to Task.Run only
        // stops it from starting.
        cancellationToken.ThrowIfCancellationRequested();
        // The per-pixel loop runs on the thread pool rather than on the caller's context.
        var pixels = await Task.Run(() => Calibrate(light, bias.Pixels, dark.Pixels, flat.Pixels, darkFlat.Pixels), cancellationToken).ConfigureAwait(false);
        return new LocalCalibrationFrame { PixelData = pixels, Width = width, Height = height };
    }

    /// <summary>
    /// No entry gives no pixels and no failure; an entry whose file is unreadable or of another
    /// size fails the calibration.
    /// </summary>
    private async Task<(ushort[]? Pixels, bool Failed)> LoadMasterAsync(LocalCalibrationLibraryEntry? entry, int width, int height)
    {
        if (entry == null)
            return (null, false);

        if (!File.Exists(entry.FilePath))
        {
            _logger.LogWarning("Calibration master {Path} is missing", entry.FilePath);
            return (null, true);
        }

        var (pixels, masterWidth, masterHeight) = await _fitsImageService.ReadRawPixelDataAsync(entry.FilePath).ConfigureAwait(false);
        // Width and height must equal the light's exactly; Calibrate indexes every master with the
        // light's pixel indices.
        if (pixels.Length == 0 || masterWidth != width || masterHeight != height)
        {
            _logger.LogWarning("Calibration master {Path} ({MasterWidth}x{MasterHeight}) does not fit a {Width}x{Height} light",
                entry.FilePath, masterWidth, masterHeight, width, height);
            return (null, true);
        }

        return (pixels, false);
    }

    /// <summary>
    /// Worked example: light 1200, dark 200, flat 30000, dark-flat 1000 gives flat' 29000; with a
    /// flat mean of 29000 the pixel stays 1000, while a vignetted corner with flat' 14500 becomes
    /// 1000 × 29000 / 14500 = 2000.
    /// </summary>
    private static ushort[] Calibrate(ushort[] light, ushort[]? bias, ushort[]? dark, ushort[]? flat, ushort[]? darkFlat)
    {
        var count = light.Length;
        // The dark replaces the bias instead of being added to it, because the dark already holds
        // the bias; the bias is subtracted only when there is no dark.
        var offset = dark ?? bias;
        // The flat's own offset is the dark-flat, else the bias, else nothing.
        var flatOffset = darkFlat ?? bias;
        double flatMean = 0;

        // The mean covers only pixels where flat' is positive, so dead or over-subtracted pixels
        // do not pull it down.
        if (flat != null)
        {
            double sum = 0;
            var positive = 0;
            for (var i = 0; i < count; i++)
            {
                var value = flat[i] - (flatOffset?[i] ?? 0d);
                if (value > 0)
                {
                    sum += value;
                    positive++;
                }
            }

            // When no flat' pixel is positive the mean is 0, which turns off flat division for the
            // whole frame below.
            flatMean = positive > 0 ? sum / positive : 0;
        }

        var output = new ushort[count];
        for (var i = 0; i < count; i++)
        {
            double value = light[i];
            if (offset != null)
                value -= offset[i];
            if (flat != null && flatMean > 0)
            {
                var flatValue = flat[i] - (flatOffset?[i] ?? 0d);
                // A pixel whose flat' is zero or negative keeps its dark-subtracted value
                // undivided.
                if (flatValue > 0)
                    value *= flatMean / flatValue;
            }

            // Negative results clamp to 0 (light 150, dark 200 gives -50, stored as 0); Math.Round
            // rounds halves to even, so 2.5 becomes 2.
            output[i] = (ushort)Math.Clamp(Math.Round(value), 0d, 65535d);
        }

        return output;
    }

    /// <summary>
    /// Calibrates the frame, then passes the pixels to the image service for a stretched or linear
    /// preview; both failures return a result with a generic message and no image.
    /// </summary>
    public async Task<LocalCalibrationRenderResult?> RenderCalibratedPreviewAsync(
        string sourceFilePath,
        LocalCalibrationSet calibrationSet,
        int targetWidth,
        int targetHeight,
        bool stretchedPreview = true,
        CancellationToken cancellationToken = default)
    {
        var frame = await LoadCalibratedFrameAsync(sourceFilePath, calibrationSet, cancellationToken).ConfigureAwait(false);
        if (frame == null)
        {
            return new LocalCalibrationRenderResult
            {
                Message = "The frame or one of its calibration masters could not be read."
            };
        }

        // The width and height returned with the image are not used.
        var (imageData, _, _) = stretchedPreview
            ? await _fitsImageService.GenerateStretchedPreviewFromRawAsync(frame.PixelData, frame.Width, frame.Height, targetWidth, targetHeight).ConfigureAwait(false)
            : await _fitsImageService.GenerateRawPreviewFromRawAsync(frame.PixelData, frame.Width, frame.Height, targetWidth, targetHeight).ConfigureAwait(false);

        if (imageData.Length == 0)
        {
            return new LocalCalibrationRenderResult
            {
                Message = "The calibrated preview could not be rendered."
            };
        }

        // The bytes are embedded as a data URL labelled as JPEG; the summary of masters is the
        // message.
        return new LocalCalibrationRenderResult
        {
            Success = true,
            Message = calibrationSet.Summary,
            PreviewDataUrl = $"data:image/jpeg;base64,{Convert.ToBase64String(imageData)}"
        };
    }

    /// <summary>
    /// Writes a 16-bit FITS file (BZERO 32768) carrying the source's header records plus HISTORY
    /// cards naming the masters. A destination without a FITS extension gets ".fits".
    /// </summary>
    public async Task<LocalCalibrationWriteResult> WriteCalibratedImageAsync(
        string sourceFilePath,
        string destinationPath,
        LocalCalibrationSet calibrationSet,
        CancellationToken cancellationToken = default)
    {
        // Without any matched master nothing is written, so an uncalibrated copy is never
        // produced.
        if (calibrationSet == null || !calibrationSet.HasAnyMatch)
            return new LocalCalibrationWriteResult { Message = "No calibration masters were given." };
        if (string.IsNullOrWhiteSpace(destinationPath))
            return new LocalCalibrationWriteResult { Message = "No destination path was given." };

        // The extension check ignores case: "out.FIT" is kept, while "out.xisf" and "out" both
        // become "out.fits".
        var outputPath = Path.GetExtension(destinationPath).ToLowerInvariant() is ".fit" or ".fits" or ".fts"
            ? destinationPath
            : Path.ChangeExtension(destinationPath, ".fits");

        // Full paths are compared without case, so the output cannot replace the source it reads
        // from.
        if (string.Equals(Path.GetFullPath(outputPath), Path.GetFullPath(sourceFilePath), StringComparison.OrdinalIgnoreCase))
            return new LocalCalibrationWriteResult { Message = "The calibrated image must be written to another file than its source." };

        try
        {
            var frame = await LoadCalibratedFrameAsync(sourceFilePath, calibrationSet, cancellationToken).ConfigureAwait(false);
            if (frame == null)
                return new LocalCalibrationWriteResult { Message = "The frame or one of its calibration masters could not be read." };

            // The mandatory cards come first in the order FITS requires, followed by BZERO and
            // BSCALE, which tell readers to add 32768 to each stored value.
            var cards = new List<string>
            {
                BuildCard("SIMPLE", "T", "Standard FITS"),
                BuildCard("BITPIX", "16", "16-bit unsigned values stored with BZERO"),
                BuildCard("NAXIS", "2", null),
                BuildCard("NAXIS1", frame.Width.ToString(CultureInfo.InvariantCulture), null),
                BuildCard("NAXIS2", frame.Height.ToString(CultureInfo.InvariantCulture), null),
                BuildCard("BZERO", "32768", null),
                BuildCard("BSCALE", "1", null)
            };
            // Source records follow the structural cards; ReadSourceCardsAsync has already dropped
            // the ones this writer replaces.
            cards.AddRange(await ReadSourceCardsAsync(sourceFilePath).ConfigureAwait(false));
            foreach (var (label, entry) in new[] { ("bias", calibrationSet.BiasEntry), ("dark", calibrationSet.DarkEntry), ("flat", calibrationSet.FlatEntry), ("dark-flat", calibrationSet.DarkFlatEntry) })
            {
                if (entry != null)
                    cards.Add(Fit($"HISTORY Calibrated with master {label} {entry.FileName}"));
            }

            // The header ends with END; Padding then fills it to a multiple of 2880 bytes.
            cards.Add("END".PadRight(80));

            var directory = Path.GetDirectoryName(Path.GetFullPath(outputPath));
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            // Written to a temporary file and moved afterwards, so the output path never holds a
            // half-written image.
            var temporaryPath = outputPath + ".tmp";
            await using (var stream = new FileStream(temporaryPath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, useAsync: true))
            {
                // Every card is 80 characters, so 20 cards give 1600 bytes and 1280 bytes of
                // padding.
                var header = Encoding.ASCII.GetBytes(string.Concat(cards));
                await stream.WriteAsync(header, cancellationToken).ConfigureAwait(false);
                await stream.WriteAsync(new byte[Padding(header.Length)], cancellationToken).ConfigureAwait(false);

                // Two big-endian bytes per pixel; with BZERO applied, a pixel of 40000 is stored
                // as 7232.
                var data = new byte[frame.PixelData.Length * 2];
                for (var i = 0; i < frame.PixelData.Length; i++)
                    BinaryPrimitives.WriteInt16BigEndian(data.AsSpan(i * 2, 2), (short)(frame.PixelData[i] - FitsBZero));
                await stream.WriteAsync(data, cancellationToken).ConfigureAwait(false);
                await stream.WriteAsync(new byte[Padding(data.Length)], cancellationToken).ConfigureAwait(false);
            }

            // Any existing file at the output path is replaced.
            File.Move(temporaryPath, outputPath, overwrite: true);

            return new LocalCalibrationWriteResult
            {
                Success = true,
                Message = calibrationSet.Summary,
                OutputPath = outputPath,
                OutputBytes = new FileInfo(outputPath).Length
            };
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogError(ex, "Writing the calibrated image {Path} failed", outputPath);
            return new LocalCalibrationWriteResult { Message = ex.Message };
        }
    }

    /// <summary>
    /// The source's header records other than the structural ones: for FITS the cards as
    /// written, for XISF cards built from its FITSKeyword records.
    /// </summary>
    private async Task<List<string>> ReadSourceCardsAsync(string sourceFilePath)
    {
        var cards = new List<string>();
        // FITS sources are read as raw blocks so each card keeps its exact text; other formats go
        // through the metadata service.
        if (Path.GetExtension(sourceFilePath).ToLowerInvariant() is ".fit" or ".fits" or ".fts")
        {
            await using var stream = File.OpenRead(sourceFilePath);
            var block = new byte[2880];
            // Only complete 2880-byte blocks are read; a short final block ends the loop without
            // its cards being read.
            while (await stream.ReadAtLeastAsync(block, block.Length, throwOnEndOfStream: false).ConfigureAwait(false) == block.Length)
            {
                for (var offset = 0; offset < block.Length; offset += 80)
                {
                    var card = Encoding.ASCII.GetString(block, offset, 80);
                    // The keyword sits in columns 1 to 8; blank keys are dropped.
                    var key = card[..8].Trim();
                    // Reading stops at END, so the data and any later extensions are never read.
                    if (key == "END")
                        return cards;
                    if (key.Length > 0 && !StructuralKeywords.Contains(key))
                        cards.Add(card);
                }
            }

            return cards;
        }

        var headers = await _fitsMetadataService.ReadEmbeddedHeadersAsync(sourceFilePath).ConfigureAwait(false);
        foreach (var (key, value) in headers)
        {
            // Keys longer than eight characters do not fit the FITS keyword field and are skipped.
            if (key.Length > 8 || StructuralKeywords.Contains(key))
                continue;

            // T, F and invariant numbers are written bare; everything else becomes a quoted string
            // with inner quotes doubled, e.g. it's becomes 'it''s'.
            var isLiteral = value is "T" or "F" || double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
            cards.Add(BuildCard(key, isLiteral ? value : $"'{value.Replace("'", "''")}'", null));
        }

        return cards;
    }

    private static string BuildCard(string key, string value, string? comment)
    {
        // Strings start in column 11; other values end in column 30.
        var card = value.StartsWith('\'') ? $"{key,-8}= {value}" : $"{key,-8}= {value,20}";
        if (!string.IsNullOrEmpty(comment))
            card += " / " + comment;
        return Fit(card);
    }

    /// <summary>
    /// Every card is cut or space-padded to exactly 80 characters.
    /// </summary>
    private static string Fit(string card) => card.Length >= 80 ? card[..80] : card.PadRight(80);

    /// <summary>
    /// The byte count that fills the last 2880-byte block: 3200 needs 2560, while 2880 and 0 need
    /// none.
    /// </summary>
    private static int Padding(int length) => (2880 - length % 2880) % 2880;

    #endregion

    #region Header values

    /// <summary>
    /// Bias, dark, flat and dark-flat from the frame type text (IMAGETYP values such as
    /// "Bias Frame", "MASTER DARK", "FlatDark"); null for lights and anything else.
    /// </summary>
    internal static CloudCaptureFrameTypeDto? ParseFrameType(string? text)
    {
        // Blank text gives null, which RegisterMasterFilesAsync reports as a missing frame type.
        if (string.IsNullOrWhiteSpace(text))
            return null;

        var normalized = text.ToLowerInvariant();
        var dark = normalized.Contains("dark");
        var flat = normalized.Contains("flat");
        // Tested before flat and dark alone, so "FlatDark" and "Dark Flat" become DarkFlat rather
        // than Flat.
        if (dark && flat)
            return CloudCaptureFrameTypeDto.DarkFlat;
        if (flat)
            return CloudCaptureFrameTypeDto.Flat;
        if (dark)
            return CloudCaptureFrameTypeDto.Dark;
        // Only reached when neither dark nor flat appears; "Offset" and "Zero" also count as bias.
        if (normalized.Contains("bias") || normalized.Contains("offset") || normalized.Contains("zero"))
            return CloudCaptureFrameTypeDto.Bias;
        return null;
    }

    internal static string? GetText(IReadOnlyDictionary<string, string> headers, params string[] keys)
    {
        foreach (var key in keys)
        {
            // Keys are tried in order and the first non-blank value wins, trimmed.
            if (headers.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value))
                return value.Trim();
        }

        return null;
    }

    internal static double? GetDouble(IReadOnlyDictionary<string, string> headers, params string[] keys)
    {
        foreach (var key in keys)
        {
            // A 'D' exponent is read as 'E', so "1.5D2" gives 150; NaN, infinities and unparsable
            // text fall through to the next key, e.g. EXPOSURE when EXPTIME cannot be read.
            if (headers.TryGetValue(key, out var value)
                && double.TryParse(value?.Trim().Replace('D', 'E'), NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
                && double.IsFinite(number))
                return number;
        }

        return null;
    }

    internal static int? GetInt(IReadOnlyDictionary<string, string> headers, params string[] keys)
    {
        var value = GetDouble(headers, keys);
        // Rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
        return value.HasValue ? (int)Math.Round(value.Value) : null;
    }

    #endregion
}
