/*
 * Imports image files from a chosen folder tree and attaches them to a chosen target. Targets are
 * loaded once at initialization, and the user picks a directory through the file interop service.
 * ImportImagesAsync then scans the tree for supported extensions and gets a checksum for each
 * file. It skips files the import service reports as already imported, imports the rest, and
 * tallies the outcomes in ImportResult. isImporting and importCts exist only for the length of one
 * run, and CancelImport stops the loop before its next file.
 */
using Blazor.Model.AImage;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.Services.Core.FITS.Interfaces;
using Blazor.Services.View.Logic.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO.ATarget;
using System.IO;
using System.Security.Cryptography;

namespace Blazor.UI.RCL.Components.Pages.AImage
{
    [Route("/import")]
    public partial class ImportImages : ApplicationComponentBase
    {
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private ILogger<ImportImages> Logger { get; set; } = default!;
        [Inject] private IFileInteropService FileInteropService { get; set; } = default!;
        [Inject] private IFitsMetadataService FitsMetadataService { get; set; } = default!;
        [Inject] private IFitsImportService FitsImportService { get; set; } = default!;
        [Inject] private ITargetApiService TargetService { get; set; } = default!;
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        /// <summary>
        /// Stays empty if loading fails, because the error is only logged.
        /// </summary>
        private List<TargetDto> targets = new();
        /// <summary>
        /// Guid.Empty means no target is chosen, and the import then refuses to start.
        /// </summary>
        private Guid selectedTargetId;
        private string sourceDirectory = string.Empty;
        private bool isImporting;
        private CancellationTokenSource? importCts;
        private ImportResult? importResults;
        private List<AstroImageBlazor> importedImages = [];

        // Matched case-insensitively against the file extension.
        private static readonly HashSet<string> SupportedImportExtensions = new(StringComparer.OrdinalIgnoreCase)
        {
            ".fit", ".fits", ".fts", ".xisf", ".tif", ".tiff"
        };

        protected override async Task OnInitializedAsync()
        {
            try
            {
                var targetList = await TargetService.GetAllTargetsAsync();
                targets = targetList.ToList();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error loading targets");
            }
        }

        private async Task SelectDirectory()
        {
            try
            {
                // A null or empty result, such as a dismissed picker, keeps the previously chosen
                // directory.
                var selectedPath = await FileInteropService.PickDirectoryAsync(null);
                if (!string.IsNullOrEmpty(selectedPath))
                {
                    sourceDirectory = selectedPath;
                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error selecting directory");
            }
        }

        private async Task ImportImagesAsync()
        {
            // Returns without any message when no target is chosen or the directory is empty or
            // does not exist at the moment of the click.
            if (selectedTargetId == Guid.Empty || string.IsNullOrEmpty(sourceDirectory) || !Directory.Exists(sourceDirectory))
                return;

            // Each run starts with fresh results and a fresh image list, so the outcome of an
            // earlier run is discarded.
            isImporting = true;
            importCts = new();
            importResults = new();
            importedImages = new();

            try
            {
                // ToList runs the whole recursive scan before the first file is processed, so
                // cancellation is only honoured between files and not during the scan.
                var files = GetSupportedImportFilesSafe(sourceDirectory).ToList();
                
                foreach (var file in files)
                {
                    // Checked once per file, so a file already being processed finishes before the
                    // loop stops.
                    if (importCts.IsCancellationRequested)
                        break;

                    try
                    {
                        // Calculate checksum
                        var checksum = await FitsMetadataService.GetChecksumFromHeaderAsync(file);
                        // A checksum from the header takes precedence, and the SHA-256 of the
                        // whole file is only computed when the header gives none.
                        if (string.IsNullOrEmpty(checksum))
                        {
                            // If no checksum in header, calculate from file
                            checksum = await CalculateChecksum(file);
                        }

                        // Check if already imported
                        if (await FitsImportService.IsFileAlreadyImportedAsync(file, checksum))
                        {
                            importResults.SkippedCount++;
                            importResults.SkippedFiles.Add(file);
                            continue;
                        }

                        // Import metadata
                        var image = await FitsImportService.ImportFitsFileAsync(file, selectedTargetId, checksum);
                        // A null result counts as a failure, not as a skip.
                        if (image != null)
                        {
                            importedImages.Add(image);
                            importResults.ImportedCount++;
                        }
                        else
                        {
                            importResults.FailedCount++;
                            importResults.FailedFiles.Add(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from any step for one file marks only that file as failed,
                        // and the loop carries on with the next file.
                        Logger.LogError(ex, $"Error importing file: {file}");
                        importResults.FailedCount++;
                        importResults.FailedFiles.Add(file);
                    }

                    // Update UI periodically
                    if (importResults.ImportedCount % 5 == 0 || importResults.SkippedCount % 10 == 0)
                    {
                        // While ImportedCount is 0, or while SkippedCount is 0, the modulo test is
                        // true, so a render follows every file until both counts are nonzero.
                        // After that, at imported 7 and skipped 3, for example, the next render
                        // waits for 10 imported or 10 skipped. Task.Delay yields so the render can
                        // run.
                        StateHasChanged();
                        await Task.Delay(1); // Allow UI to render
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error during import process");
            }
            finally
            {
                isImporting = false;
                // Clearing the field after disposal makes a later CancelImport a no-op through its
                // null check.
                importCts.Dispose();
                importCts = null;
                StateHasChanged();
            }
        }

        private void CancelImport()
        {
            importCts?.Cancel();
        }

        /// <summary>
        /// Lowercase hex of the SHA-256 hash, always 64 characters. For example, bytes 0xAB 0x01
        /// give "AB-01" from BitConverter, then "ab01".
        /// </summary>
        private async Task<string> CalculateChecksum(string filePath)
        {
            using var sha256 = SHA256.Create();
            await using var stream = File.OpenRead(filePath);
            var hash = await sha256.ComputeHashAsync(stream);
            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
        }

        private bool IsSupportedImportFile(string filePath)
        {
            // Path.GetExtension yields only the last extension, so "x.fits.gz" gives ".gz" and is
            // excluded. A file with no extension gives an empty string and is excluded too.
            return SupportedImportExtensions.Contains(Path.GetExtension(filePath));
        }

        /// <summary>
        /// Depth-first walk using an explicit stack instead of recursion. Results are produced
        /// lazily as the caller enumerates them.
        /// </summary>
        private IEnumerable<string> GetSupportedImportFilesSafe(string rootDirectory)
        {
            var pendingDirectories = new Stack<string>();
            pendingDirectories.Push(rootDirectory);

            while (pendingDirectories.Count > 0)
            {
                var currentDirectory = pendingDirectories.Pop();

                IEnumerable<string> childDirectories;
                try
                {
                    childDirectories = Directory.EnumerateDirectories(currentDirectory);
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException or IOException or PathTooLongException)
                {
                    // Continuing here skips both the subdirectories and the files of this
                    // directory.
                    Logger.LogWarning(ex, "Skipping inaccessible directory during import scan: {Directory}", currentDirectory);
                    continue;
                }

                // Children are pushed before this directory's files are yielded. The last child
                // pushed is the next one visited.
                foreach (var childDirectory in childDirectories)
                    pendingDirectories.Push(childDirectory);

                IEnumerable<string> filesInDirectory;
                try
                {
                    filesInDirectory = Directory.EnumerateFiles(currentDirectory);
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException or IOException or PathTooLongException)
                {
                    // Subdirectories were already queued above, so only this directory's own files
                    // are lost.
                    Logger.LogWarning(ex, "Skipping files in inaccessible directory during import scan: {Directory}", currentDirectory);
                    continue;
                }

                foreach (var filePath in filesInDirectory)
                {
                    if (IsSupportedImportFile(filePath))
                        yield return filePath;
                }
            }
        }

        /// <summary>
        /// Per-run tallies. Imported files are kept in importedImages, while skipped and failed
        /// files are listed here by path.
        /// </summary>
        private class ImportResult
        {
            public int ImportedCount { get; set; }
            public int SkippedCount { get; set; }
            public int FailedCount { get; set; }
            public List<string> FailedFiles { get; } = new();
            public List<string> SkippedFiles { get; } = new();
        }
    }
}
