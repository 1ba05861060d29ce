/*
 * Imports astronomy image files (FITS, XISF and TIFF by extension) into a remote image store,
 * either one file at a time or by walking a directory tree. Each import follows the same path:
 * find a checksum, ask the API whether that file is already known, read metadata through the
 * metadata service, copy it into a DTO and create the record. When the file type allows it, the
 * new record's Id and the checksum are then written back into the file header, so a later scan can
 * match the file. Disposal only sets a flag.
 */
using Blazor.Model.AImage;
using Blazor.Services.Api.AImage.Interfaces;
using Blazor.Services.Core.FITS.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.AImage;
using System.Security.Cryptography;

namespace Blazor.Services.Core.FITS;

public class FitsImportService : IFitsImportService, IDisposable, IAsyncDisposable
{

    private readonly IAstroImageApiService _astroImageApIService;
    private readonly IFitsMetadataService _fitsMetadataService;
    private readonly ILogger<FitsImportService> _logger;
    /// <summary>
    /// Set once by Dispose(bool); no other member reads it.
    /// </summary>
    private bool _disposed;

    public FitsImportService(
        IAstroImageApiService astroImageApIService,
        IFitsMetadataService fitsMetadataService,
        ILogger<FitsImportService> logger)
    {
        // Every dependency is required, so a missing registration fails at construction rather
        // than at the first import.
        _astroImageApIService = astroImageApIService ?? throw new ArgumentNullException(nameof(astroImageApIService));
        _fitsMetadataService = fitsMetadataService ?? throw new ArgumentNullException(nameof(fitsMetadataService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Returns null for a missing file, an already imported checksum, unreadable metadata or a
    /// failed create; any other exception is logged and rethrown to the caller.
    /// </summary>
    public async Task<AstroImageBlazor?> ImportFitsFileAsync(string filePath, Guid targetId, string? checksum = null)
    {
        // The stopwatch is restarted before each stage, so each debug line times only that stage.
        var sw = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            if (!File.Exists(filePath))
            {
                _logger.LogError("FITS file not found: {FilePath}", filePath);
                return null;
            }

            var existingChecksum = await _fitsMetadataService.GetChecksumFromHeaderAsync(filePath);
            _logger.LogDebug("Checksum check took {Ms}ms", sw.ElapsedMilliseconds);

            // Checksum precedence: a value already in the header wins, then the caller's argument,
            // then a fresh GUID; the duplicate lookup runs only when the header supplied one.
            if (!string.IsNullOrEmpty(existingChecksum))
            {
                sw.Restart();
                // The path is passed as null, so the duplicate test here matches on checksum
                // alone.
                if (await _astroImageApIService.IsFileAlreadyImportedAsync(null, existingChecksum))
                {
                    _logger.LogDebug("File already imported (checksum exists): {FilePath}", filePath);
                    return null;
                }
                _logger.LogDebug("DB check took {Ms}ms", sw.ElapsedMilliseconds);
                checksum = existingChecksum;
            }
            else if (checksum == null)
            {
                // The "N" format gives 32 hex digits with no hyphens.
                checksum = GenerateUuid();
            }

            sw.Restart();
            // The chosen checksum goes into the metadata read, so the created record carries it.
            var image = await _fitsMetadataService.ReadFitsMetadataAsync(filePath, targetId, checksum);
            _logger.LogDebug("Read metadata took {Ms}ms", sw.ElapsedMilliseconds);
            if (image == null)
            {
                _logger.LogError("Failed to read FITS metadata: {FilePath}", filePath);
                return null;
            }

            sw.Restart();
            var astroImageDto = ConvertToDto(image);
            var createdImage = await _astroImageApIService.CreateImageAsync(astroImageDto);
            _logger.LogDebug("DB insert took {Ms}ms", sw.ElapsedMilliseconds);
            if (createdImage == null)
            {
                _logger.LogError("Failed to add image to database: {FilePath}", filePath);
                return null;
            }

            if (_fitsMetadataService.SupportsEmbeddedHeaderWriteback(filePath))
            {
                // The write-back is not awaited: the method returns before the header changes, and
                // failures surface only as a warning log.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await _fitsMetadataService.UpdateFitsHeaderBatchAsync(filePath, createdImage.Id, checksum);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to update FITS header for {FilePath}", filePath);
                    }
                });
            }

            // Returns the image read from the file, not the object returned by the create call.
            return image;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error importing FITS file: {FilePath}", filePath);
            throw;
        }
    }

    /// <summary>
    /// Returns true only when at least one file was created; a folder whose files were all skipped
    /// or failed yields false. Per-file errors are logged and do not stop the loop.
    /// </summary>
    public async Task<bool> ImportImagesAsync(Guid targetId, string directoryPath, IProgress<int>? progress = null)
    {
        if (!Directory.Exists(directoryPath))
        {
            _logger.LogError("Directory not found: {DirectoryPath}", directoryPath);
            return false;
        }

        // Keys include the leading dot because Path.GetExtension returns it; the comparer makes
        // ".FITS" match ".fits".
        var supportedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".fit", ".fits", ".fts",
            ".xisf",
            ".tif", ".tiff"
        };

        // Materialized so the total count is known for the progress percentage.
        var files = GetSupportedImportFilesSafe(directoryPath, supportedExtensions).ToArray();
        if (files.Length == 0)
        {
            _logger.LogInformation("No supported image files found in {DirectoryPath}", directoryPath);
            return false;
        }

        var processed = 0;
        var imported = 0;
        var skipped = 0;

        foreach (var filePath in files)
        {
            try
            {
                var existingChecksum = await _fitsMetadataService.GetChecksumFromHeaderAsync(filePath);
                // The SHA-256 of the file content is the checksum used from here on; the header
                // value serves only for the comparison below.
                var checksum = await CalculateFileChecksumAsync(filePath);

                // A mismatch is only logged; the import continues with the computed hash.
                if (!string.IsNullOrEmpty(existingChecksum) && existingChecksum != checksum)
                {
                    _logger.LogWarning("Checksum mismatch for file: {FilePath}. Header: {HeaderChecksum}, Calculated: {CalculatedChecksum}",
                        filePath, existingChecksum, checksum);
                }

                // Unlike the single-file path, the duplicate lookup here sends both the path and
                // the checksum.
                var fileExists = await _astroImageApIService.IsFileAlreadyImportedAsync(filePath, checksum);
                if (fileExists)
                {
                    _logger.LogInformation("Skipping already imported file: {FilePath}", filePath);
                    skipped++;
                    continue;
                }

                var image = await _fitsMetadataService.ReadFitsMetadataAsync(filePath, targetId, checksum);
                if (image == null)
                {
                    _logger.LogWarning("Failed to read metadata from file: {FilePath}", filePath);
                    // A file with unreadable metadata counts as processed but neither imported nor
                    // skipped, and a null create result is treated the same way.
                    continue;
                }

                var astroImageDto = ConvertToDto(image);
                var createdImage = await _astroImageApIService.CreateImageAsync(astroImageDto);

                if (createdImage != null)
                {
                    if (_fitsMetadataService.SupportsEmbeddedHeaderWriteback(filePath))
                    {
                        // Both header updates are awaited in order, Id first, then checksum,
                        // before the file counts as imported.
                        await _fitsMetadataService.UpdateFitsHeaderWithId(filePath, createdImage.Id);
                        await _fitsMetadataService.UpdateChecksumInHeaderAsync(filePath, checksum);
                    }
                    imported++;
                    _logger.LogInformation("Successfully imported: {FilePath}", filePath);
                }
            }
            catch (Exception ex)
            {
                // Swallowed so that one bad file does not stop the rest of the directory.
                _logger.LogError(ex, "Error processing file: {FilePath}", filePath);
            }
            finally
            {
                processed++;
                // Integer percent: with 3 files the reports are 33, 66 and 100; files.Length is
                // never zero here because of the earlier empty check.
                progress?.Report((processed * 100) / files.Length);
            }
        }

        _logger.LogInformation("Import completed. Processed: {Processed}, Imported: {Imported}, Skipped: {Skipped}",
            processed, imported, skipped);

        // Only creations count toward the result; skipped and failed files do not.
        return imported > 0;
    }

    /// <summary>
    /// Passes straight through to the API service with no local checks.
    /// </summary>
    public async Task<bool> IsFileAlreadyImportedAsync(string? filePath, string? checksum = null)
    {
        return await _astroImageApIService.IsFileAlreadyImportedAsync(filePath, checksum);
    }

    private string GenerateUuid()
    {
        return Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// A one-to-one field copy. A property added to both types but not listed here would be left at
    /// its default in the DTO.
    /// </summary>
    private AstroImageDto ConvertToDto(AstroImageBlazor image)
    {
        return new AstroImageDto
        {
            Id = image.Id,
            UserId = image.UserId,
            ScheduledTargetId = image.ScheduledTargetId,
            FileName = image.FileName,
            FilePath = image.FilePath,
            FileSize = image.FileSize,
            CaptureDate = image.CaptureDate,
            SensorTemperature = image.SensorTemperature,
            Filter = image.Filter,
            Gain = image.Gain,
            Offset = image.Offset,
            ReadoutMode = image.ReadoutMode,
            ExposureTime = image.ExposureTime,
            PositionAngle = image.PositionAngle,
            Instrument = image.Instrument,
            Observer = image.Observer,
            Telescope = image.Telescope,
            Camera = image.Camera,
            ObjectName = image.ObjectName,
            IsCalibrationFrame = image.IsCalibrationFrame,
            Notes = image.Notes,
            ImportDate = image.ImportDate,
            Checksum = image.Checksum,
            MeanValue = image.MeanValue,
            MedianValue = image.MedianValue,
            StarCount = image.StarCount,
            AverageFwhm = image.AverageFwhm,
            AverageEccentricity = image.AverageEccentricity,
            BackgroundLevel = image.BackgroundLevel,
            NoiseLevel = image.NoiseLevel,
            SignalToNoiseRatio = image.SignalToNoiseRatio,
            LastAnalyzedDate = image.LastAnalyzedDate
        };
    }

    private async Task<string> CalculateFileChecksumAsync(string filePath)
    {
        // The stream is read to the end, so large files cost a full read per scan.
        using var sha256 = SHA256.Create();
        await using var stream = File.OpenRead(filePath);
        byte[] hashBytes = await sha256.ComputeHashAsync(stream);
        // Bytes 0xAB, 0x01 become "AB-01", then "ab01"; a SHA-256 hash gives 64 lowercase hex
        // characters.
        return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
    }

    /// <summary>
    /// Iterative depth-first walk using an explicit stack, so deep trees cannot exhaust the call
    /// stack. Results are yielded lazily as each directory is visited.
    /// </summary>
    private IEnumerable<string> GetSupportedImportFilesSafe(string rootDirectory, HashSet<string> supportedExtensions)
    {
        var pendingDirectories = new Stack<string>();
        pendingDirectories.Push(rootDirectory);

        while (pendingDirectories.Count > 0)
        {
            var currentDirectory = pendingDirectories.Pop();

            IEnumerable<string> childDirectories;
            try
            {
                // A directory that cannot be listed is skipped along with its files, and the scan
                // goes on with the rest of the stack.
                childDirectories = Directory.EnumerateDirectories(currentDirectory);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException or IOException or PathTooLongException)
            {
                _logger.LogWarning(ex, "Skipping inaccessible directory during import scan: {Directory}", currentDirectory);
                continue;
            }

            foreach (var childDirectory in childDirectories)
            {
                // Children are pushed before this directory's files are yielded, and the last one
                // pushed is visited next, so subdirectories are walked in reverse of their listed
                // order.
                pendingDirectories.Push(childDirectory);
            }

            IEnumerable<string> filesInDirectory;
            try
            {
                filesInDirectory = Directory.EnumerateFiles(currentDirectory);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException or IOException or PathTooLongException)
            {
                // The subdirectories were already queued, so only this directory's own files are
                // lost.
                _logger.LogWarning(ex, "Skipping files in inaccessible directory during import scan: {Directory}", currentDirectory);
                continue;
            }

            foreach (var filePath in filesInDirectory)
            {
                // Files with no extension give an empty string, which is not in the set, so they
                // are skipped.
                if (!supportedExtensions.Contains(Path.GetExtension(filePath)))
                {
                    continue;
                }

                yield return filePath;
            }
        }
    }

    /// <summary>
    /// There are no resources to release; the flag only records that disposal ran, and repeated
    /// calls have no further effect.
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
    /// Runs the async core first, then the synchronous path with disposing false.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore();
        Dispose(false);
        GC.SuppressFinalize(this);
    }

    protected virtual async ValueTask DisposeAsyncCore()
    {
        // Completes immediately; the flag is left for Dispose(bool) to set.
        if (!_disposed)
        {
            await Task.CompletedTask;
        }
    }
}
