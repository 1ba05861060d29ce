/*
 * Declares the contract for a local library of calibration master files. It registers files by
 * path, edits, enables or deletes entries, and resolves the best-matching calibration set for a
 * request. That set is then applied to a source file to load a calibrated frame, render a preview
 * or write a calibrated image. ResolveBestMatchAsync is the only shown source of a
 * LocalCalibrationSet, so it precedes the apply methods.
 */
using Blazor.Model.AImage;

namespace Blazor.Services.Core.AImage.Interfaces;

public interface ILocalCalibrationService
{
    Task<IReadOnlyList<LocalCalibrationLibraryEntry>> GetLibraryAsync(CancellationToken cancellationToken = default);

    Task<LocalCalibrationRegistrationResult> RegisterMasterFilesAsync(
        IEnumerable<string> filePaths,
        CancellationToken cancellationToken = default);

    Task<LocalCalibrationLibraryEntry> UpdateEntryMetadataAsync(
        LocalCalibrationLibraryEntry entry,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// This is the batch form of UpdateEntryMetadataAsync.
    /// </summary>
    Task<IReadOnlyList<LocalCalibrationLibraryEntry>> UpdateEntriesMetadataAsync(
        IEnumerable<LocalCalibrationLibraryEntry> entries,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns null as an allowed result.
    /// </summary>
    Task<LocalCalibrationLibraryEntry?> SetEntryEnabledAsync(
        Guid entryId,
        bool isEnabled,
        CancellationToken cancellationToken = default);

    Task<bool> DeleteEntryAsync(
        Guid entryId,
        CancellationToken cancellationToken = default);

    Task<LocalCalibrationSet> ResolveBestMatchAsync(
        LocalCalibrationMatchRequest request,
        CancellationToken cancellationToken = default);

    Task<LocalCalibrationFrame?> LoadCalibratedFrameAsync(
        string sourceFilePath,
        LocalCalibrationSet calibrationSet,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// stretchedPreview defaults to true. The target width and height set the rendered size.
    /// </summary>
    Task<LocalCalibrationRenderResult?> RenderCalibratedPreviewAsync(
        string sourceFilePath,
        LocalCalibrationSet calibrationSet,
        int targetWidth,
        int targetHeight,
        bool stretchedPreview = true,
        CancellationToken cancellationToken = default);

    Task<LocalCalibrationWriteResult> WriteCalibratedImageAsync(
        string sourceFilePath,
        string destinationPath,
        LocalCalibrationSet calibrationSet,
        CancellationToken cancellationToken = default);
}
