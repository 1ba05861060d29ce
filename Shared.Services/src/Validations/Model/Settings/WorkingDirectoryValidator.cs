/*
 * Validates working-directory settings: a required Name of up to 100 characters and four storage
 * paths. Each path is capped at 260 characters, must parse as a path, must be reachable on disk
 * and must differ from the other three. Two private helpers do the per-path work: BeValidPath
 * parses the path, and IsDirectoryAccessible resolves it and probes the file system. Running
 * validation can briefly create folders on disk. Messages for three paths are built from
 * ValidationLoc strings, while the calibration path uses fixed English text.
 */
using FluentValidation;
using System;
using System.IO;

using Shared.Services;
using Shared.Model.DTO.Settings;


namespace Shared.Services.Validations.Model.Settings
{
    public class WorkingDirectoryValidator : AbstractValidator<WorkingDirectoryDto>
    {
        public WorkingDirectoryValidator()
        {
            // NotEmpty fails on null, empty or whitespace names; WithName puts the localized label
            // into the default messages of both checks.
            RuleFor(x => x.Name)
                .NotEmpty().WithName(ValidationLoc.Name)
                .MaximumLength(100).WithName(ValidationLoc.Name);

            // There is no NotEmpty here, yet an empty or whitespace BasePath still fails, because
            // IsDirectoryAccessible returns false for it; the same holds for ArchivePath and
            // NotImportedPath.
            RuleFor(x => x.BasePath)
                .MaximumLength(260).WithName(ValidationLoc.BasePath)
                .Must(BeValidPath).WithMessage(ValidationLoc.BasePath + "  " + ValidationLoc.StoragePathNotValid)
                .Must(path => IsDirectoryAccessible(path, "Base Path")).WithMessage(path => ValidationLoc.BasePath + "  " + ValidationLoc.PathNotAccessible)
                .Must((workingDir, basePath) => string.IsNullOrEmpty(workingDir.ArchivePath) || !string.Equals(basePath, workingDir.ArchivePath, StringComparison.OrdinalIgnoreCase))
                    .WithMessage($"{ValidationLoc.BasePath}  {ValidationLoc.MustBeDifferentTo} {ValidationLoc.ArchivePath}")
                .Must((workingDir, basePath) => string.IsNullOrEmpty(workingDir.NotImportedPath) || !string.Equals(basePath, workingDir.NotImportedPath, StringComparison.OrdinalIgnoreCase))
                    .WithMessage($"{ValidationLoc.BasePath}  {ValidationLoc.MustBeDifferentTo} {ValidationLoc.NotImpPath}")
                .Must((workingDir, basePath) => string.IsNullOrEmpty(workingDir.CalibrationFilesPath) || !string.Equals(basePath, workingDir.CalibrationFilesPath, StringComparison.OrdinalIgnoreCase))
                    .WithMessage($"{ValidationLoc.BasePath} must be different to Calibration files path");

            // Each path is compared with the other three, so a shared folder is reported on both
            // properties; equal Base and Archive paths give one error under each.
            RuleFor(x => x.ArchivePath)
                .MaximumLength(260).WithName(ValidationLoc.ArchivePath)
                .Must(BeValidPath).WithMessage(ValidationLoc.ArchivePath + "  " + ValidationLoc.StoragePathNotValid)
                .Must(path => IsDirectoryAccessible(path, "Archive Path")).WithMessage(path => ValidationLoc.ArchivePath + "  " + ValidationLoc.PathNotAccessible)
                .Must((workingDir, archivePath) => string.IsNullOrEmpty(workingDir.BasePath) || !string.Equals(archivePath, workingDir.BasePath, StringComparison.OrdinalIgnoreCase))
                    .WithMessage($"{ValidationLoc.ArchivePath}  {ValidationLoc.MustBeDifferentTo} {ValidationLoc.BasePath}")
                .Must((workingDir, archivePath) => string.IsNullOrEmpty(workingDir.NotImportedPath) || !string.Equals(archivePath, workingDir.NotImportedPath, StringComparison.OrdinalIgnoreCase))
                    .WithMessage($"{ValidationLoc.ArchivePath}  {ValidationLoc.MustBeDifferentTo} {ValidationLoc.NotImpPath}")
                .Must((workingDir, archivePath) => string.IsNullOrEmpty(workingDir.CalibrationFilesPath) || !string.Equals(archivePath, workingDir.CalibrationFilesPath, StringComparison.OrdinalIgnoreCase))
                    .WithMessage($"{ValidationLoc.ArchivePath} must be different to Calibration files path");

            RuleFor(x => x.NotImportedPath)
                .MaximumLength(260).WithName(ValidationLoc.NotImpPath)
                .Must(BeValidPath).WithMessage(ValidationLoc.NotImpPath + "  " + ValidationLoc.StoragePathNotValid)
                .Must(path => IsDirectoryAccessible(path, "Not-Imported Path")).WithMessage(path => ValidationLoc.NotImpPath + "  " + ValidationLoc.PathNotAccessible)
                .Must((workingDir, notImportedPath) => string.IsNullOrEmpty(workingDir.BasePath) || !string.Equals(notImportedPath, workingDir.BasePath, StringComparison.OrdinalIgnoreCase))
                    .WithMessage($"{ValidationLoc.NotImpPath}  {ValidationLoc.MustBeDifferentTo} {ValidationLoc.BasePath}")
                .Must((workingDir, notImportedPath) => string.IsNullOrEmpty(workingDir.ArchivePath) || !string.Equals(notImportedPath, workingDir.ArchivePath, StringComparison.OrdinalIgnoreCase))
                    .WithMessage($"{ValidationLoc.NotImpPath}  {ValidationLoc.MustBeDifferentTo} {ValidationLoc.ArchivePath}")
                .Must((workingDir, notImportedPath) => string.IsNullOrEmpty(workingDir.CalibrationFilesPath) || !string.Equals(notImportedPath, workingDir.CalibrationFilesPath, StringComparison.OrdinalIgnoreCase))
                    .WithMessage($"{ValidationLoc.NotImpPath} must be different to Calibration files path");

            // The calibration path is optional: each cross-path check below passes when it is null
            // or empty, and the accessibility check passes for null or whitespace.
            RuleFor(x => x.CalibrationFilesPath)
                .MaximumLength(260).WithName("Calibration files path")
                .Must(BeValidPath).WithMessage("Calibration files path is not valid")
                .Must(path => string.IsNullOrWhiteSpace(path) || IsDirectoryAccessible(path, "Calibration Files Path")).WithMessage("Calibration files path is not accessible")
                .Must((workingDir, calibrationPath) => string.IsNullOrEmpty(calibrationPath) || string.IsNullOrEmpty(workingDir.BasePath) || !string.Equals(calibrationPath, workingDir.BasePath, StringComparison.OrdinalIgnoreCase))
                    .WithMessage("Calibration files path must be different to Base path")
                .Must((workingDir, calibrationPath) => string.IsNullOrEmpty(calibrationPath) || string.IsNullOrEmpty(workingDir.ArchivePath) || !string.Equals(calibrationPath, workingDir.ArchivePath, StringComparison.OrdinalIgnoreCase))
                    .WithMessage("Calibration files path must be different to Archive path")
                .Must((workingDir, calibrationPath) => string.IsNullOrEmpty(calibrationPath) || string.IsNullOrEmpty(workingDir.NotImportedPath) || !string.Equals(calibrationPath, workingDir.NotImportedPath, StringComparison.OrdinalIgnoreCase))
                    .WithMessage("Calibration files path must be different to Not imported path");
        }

        /// <summary>
        /// Returns true for null or empty input, leaving blank paths to the other checks; otherwise
        /// it returns true only when Path.GetFullPath accepts the string.
        /// </summary>
        private bool BeValidPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return true;

            try
            {
                // The resolved value is discarded; only whether the call throws on input the
                // platform rejects decides the result.
                Path.GetFullPath(path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false for null or whitespace input and for any exception raised while resolving
        /// the path.
        /// </summary>
        private bool IsDirectoryAccessible(string path, string pathName)
        {
            if (string.IsNullOrWhiteSpace(path)) return false;

            try
            {
                var fullPath = Path.GetFullPath(path);
                // A missing folder counts as accessible only if it can be created and then
                // deleted; a failure in either call gives false. Delete removes only the last
                // folder, so any missing parents made by CreateDirectory stay on disk.
                if (!Directory.Exists(fullPath))
                {
                    try
                    {
                        Directory.CreateDirectory(fullPath);
                        Directory.Delete(fullPath);
                    }
                    catch
                    {
                        return false;
                    }
                }
                // An existing directory passes without any read or write test.
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
