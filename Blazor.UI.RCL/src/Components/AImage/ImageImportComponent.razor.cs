/*
 * Part of the image import component that matches FITS metadata against the observatories and
 * equipment in SessionData, opens the target creation dialog and applies the created target back,
 * cancels a running import, picks dropdown CSS classes, and builds the review groups for pending
 * imports. The dialog openers store `_groupForCreation` and `_pendingImageForCreation`, and
 * HandleTargetCreated reads and then clears them. So a dialog must be opened through one of the
 * OpenCreateTargetDialog overloads before its created target can be routed to the right image or
 * group. GetGroupedImages splits `_pendingImports` into ordered groups and uses
 * `_scheduledTargets` to look up display names.
 */
using Blazor.Model.ViewModel;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Services;
using Blazor.Model.SessionData;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using static Blazor.UI.RCL.Components.AImage.ImageImportComponent;

namespace Blazor.UI.RCL.Components.AImage;

/// <summary>
/// Astrophotography image importer.
/// </summary>
public partial class ImageImportComponent(IServiceProvider _serviceProvider) : ApplicationComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Scores every equipment entry through ScoreEquipmentMatch and drops entries scoring zero or
    /// less. The rest are ranked by score, then by camera match, then by telescope match. It
    /// suggests the top entry only when it leads the runner-up by at least 10 points, and clamps
    /// the confidence to 42..96. For example, scores 70 and 65 give null, while 70 and 55 give a
    /// suggestion at 70%. A lone candidate scoring 120 is reported as 96%, and one scoring 20 as
    /// 42%.
    /// </summary>
    private ImportSuggestion SuggestEquipmentStrict(
        string? camera,
        string? telescope,
        double? focalLength,
        double? aperture,
        double? pixelSizeMicrons = null,
        int? binning = null,
        int? imageWidth = null,
        int? imageHeight = null)
    {
        List<EquipmentDto> equipments = SessionData.Equipments;
        // With no equipment in the session there is nothing to rank, so no suggestion is made.
        if (equipments == null || !equipments.Any())
        {
            return null;
        }

        // The text is normalized once here, so every ScoreEquipmentMatch call compares against the
        // same prepared strings.
        string normalizedCamera = NormalizeSuggestionText(camera);
        string normalizedTelescope = NormalizeSuggestionText(telescope);

        List<ImportEquipmentMatchScore> candidates = equipments
            .Select(equipment => ScoreEquipmentMatch(
                equipment,
                normalizedCamera,
                normalizedTelescope,
                focalLength,
                aperture,
                pixelSizeMicrons,
                binning,
                imageWidth,
                imageHeight))
            .Where(candidate => candidate.Score > 0)
            .OrderByDescending(candidate => candidate.Score)
            .ThenByDescending(candidate => candidate.CameraMatched)
            .ThenByDescending(candidate => candidate.TelescopeMatched)
            .ToList();

        // The list is empty when no equipment scored above zero.
        ImportEquipmentMatchScore bestMatch = candidates.FirstOrDefault();
        if (bestMatch == null)
        {
            return null;
        }

        ImportEquipmentMatchScore secondMatch = candidates.Skip(1).FirstOrDefault();
        // A close second place counts as ambiguous, and no equipment is suggested rather than a
        // possibly wrong one.
        if (secondMatch != null && bestMatch.Score - secondMatch.Score < 10)
        {
            return null;
        }

        return BuildEquipmentSuggestion(
            bestMatch.Equipment.Id,
            Math.Clamp(bestMatch.Score, 42, 96),
            bestMatch.SourceLabel,
            bestMatch.Reason);
    }

    /// <summary>
    /// Makes two passes over the session observatories: first within 0.01 degrees on both latitude
    /// and longitude (96%), then within 0.1 degrees (82%). Each pass takes the first observatory in
    /// list order that fits, not the nearest one. For example, an observatory at 48.00/11.00 and a
    /// site at 48.005/11.05 fail the first pass (0.05 ≥ 0.01) but pass the second.
    /// </summary>
    private ImportSuggestion SuggestObservatory(double? latitude, double? longitude)
    {
        // Both coordinates are required; a FITS header with only one of them yields no suggestion.
        if (!latitude.HasValue || !longitude.HasValue) return null;

        var observatories = SessionData.Observatories;
        if (observatories == null || !observatories.Any()) return null;

        // Match observatories by exact geographic coordinates (with 0.01 deg tolerance)
        var exactMatch = observatories.FirstOrDefault(obs =>
            Math.Abs(obs.Latitude - latitude.Value) < 0.01 &&
            Math.Abs(obs.Longitude - longitude.Value) < 0.01);

        if (exactMatch != null)
        {
            return new ImportSuggestion
            {
                Id = exactMatch.Id,
                DisplayName = exactMatch.Name,
                ConfidencePercent = 96,
                Source = "FITS site coordinates",
                Reason = "The FITS site latitude/longitude almost exactly matches this observatory."
            };
        }

        // Fallback matching by approximate coordinates (with 0.1 deg tolerance)
        var approxMatch = observatories.FirstOrDefault(obs =>
            Math.Abs(obs.Latitude - latitude.Value) < 0.1 &&
            Math.Abs(obs.Longitude - longitude.Value) < 0.1);

        if (approxMatch != null)
        {
            return new ImportSuggestion
            {
                Id = approxMatch.Id,
                DisplayName = approxMatch.Name,
                ConfidencePercent = 82,
                Source = "Approximate FITS site coordinates",
                Reason = "The FITS site coordinates are close to this observatory."
            };
        }

        return null;
    }

    /// <summary>
    /// Tries a fixed cascade of match rules and returns the first rule that finds equipment.
    /// Confidence drops from 94 to 60 as the evidence weakens. Names are compared whole with
    /// ordinal case-insensitive equality, and focal length and aperture must differ by less than
    /// 1.0. For example, if the camera matches but the telescope name is blank, a focal length of
    /// 530 against a stored 529.5 lands in the camera plus focal length rule at 80%.
    /// </summary>
    private ImportSuggestion SuggestEquipment(string camera, string telescope, double? focalLength, double? aperture)
    {
        var equipments = SessionData.Equipments;
        if (equipments == null || !equipments.Any()) return null;

        // Strongest rule: camera, telescope and focal length must all be known and all match.
        if (!string.IsNullOrWhiteSpace(camera) && !string.IsNullOrWhiteSpace(telescope) && focalLength.HasValue)
        {
            var exactMatch = equipments.FirstOrDefault(eq =>
                string.Equals(eq.CameraModel, camera, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(eq.OpticalTubeModel, telescope, StringComparison.OrdinalIgnoreCase) &&
                eq.FocalLength.HasValue &&
                Math.Abs(eq.FocalLength.Value - focalLength.Value) < 1.0);

            if (exactMatch != null)
            {
                return BuildEquipmentSuggestion(exactMatch.Id, 94, "FITS camera + telescope + focal length", "Camera, telescope, and focal length all matched.");
            }
        }

        // Drops the focal length requirement, so this also catches entries with no stored focal
        // length.
        if (!string.IsNullOrWhiteSpace(camera) && !string.IsNullOrWhiteSpace(telescope))
        {
            var pairMatch = equipments.FirstOrDefault(eq =>
                string.Equals(eq.CameraModel, camera, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(eq.OpticalTubeModel, telescope, StringComparison.OrdinalIgnoreCase));

            if (pairMatch != null)
            {
                return BuildEquipmentSuggestion(pairMatch.Id, 86, "FITS camera + telescope", "Camera and telescope names matched.");
            }
        }

        if (!string.IsNullOrWhiteSpace(camera) && focalLength.HasValue)
        {
            var cameraFocalMatch = equipments.FirstOrDefault(eq =>
                string.Equals(eq.CameraModel, camera, StringComparison.OrdinalIgnoreCase) &&
                eq.FocalLength.HasValue &&
                Math.Abs(eq.FocalLength.Value - focalLength.Value) < 1.0);

            if (cameraFocalMatch != null)
            {
                return BuildEquipmentSuggestion(cameraFocalMatch.Id, 80, "FITS camera + focal length", "Camera matched and telescope focal length is very close.");
            }
        }

        // The telescope name alone is not trusted here; both focal length and aperture must also
        // agree.
        if (!string.IsNullOrWhiteSpace(telescope) && focalLength.HasValue && aperture.HasValue)
        {
            var telescopeOpticsMatch = equipments.FirstOrDefault(eq =>
                string.Equals(eq.OpticalTubeModel, telescope, StringComparison.OrdinalIgnoreCase) &&
                eq.FocalLength.HasValue &&
                eq.Aperture.HasValue &&
                Math.Abs(eq.FocalLength.Value - focalLength.Value) < 1.0 &&
                Math.Abs(eq.Aperture.Value - aperture.Value) < 1.0);

            if (telescopeOpticsMatch != null)
            {
                return BuildEquipmentSuggestion(telescopeOpticsMatch.Id, 78, "FITS telescope + optics", "Telescope name, focal length, and aperture all align.");
            }
        }

        // Camera name alone gives a low-confidence match that is meant to be reviewed.
        if (!string.IsNullOrWhiteSpace(camera))
        {
            var cameraOnlyMatch = equipments.FirstOrDefault(eq =>
                string.Equals(eq.CameraModel, camera, StringComparison.OrdinalIgnoreCase));

            if (cameraOnlyMatch != null)
            {
                return BuildEquipmentSuggestion(cameraOnlyMatch.Id, 64, "FITS camera", "Only the camera name matched, so this should be reviewed.");
            }
        }

        // Optics-only match, used when no rule involving a name found anything.
        if (focalLength.HasValue && aperture.HasValue)
        {
            var telescopeOnlyMatch = equipments.FirstOrDefault(eq =>
                eq.FocalLength.HasValue &&
                eq.Aperture.HasValue &&
                Math.Abs(eq.FocalLength.Value - focalLength.Value) < 1.0 &&
                Math.Abs(eq.Aperture.Value - aperture.Value) < 1.0);

            if (telescopeOnlyMatch != null)
            {
                return BuildEquipmentSuggestion(telescopeOnlyMatch.Id, 60, "FITS optics", "Focal length and aperture matched, but camera metadata did not.");
            }
        }

        return null;
    }


    // ─── Target Creation Dialog Methods ──────────────────────────────────────

    private async Task OpenCreateTargetDialog(ImageGroup group)
    {
        // The pending image is cleared so that HandleTargetCreated applies the new target to the
        // whole group only.
        _pendingImageForCreation = null;
        _groupForCreation = group;
        var suggestedName = GetSuggestedTargetNameForGroup(group);
        var mosaicInfo = group.MosaicInfo;
        // Without a representative image, RA, Dec and position angle default to 0. Without mosaic
        // info, the dialog starts as a single 1x1 panel with 10% overlap.
        var initialTargetResult = new TargetSearchResult
        {
            Name = suggestedName,
            RightAscension = group.RepresentativeImage?.RightAscension ?? 0,
            Declination = group.RepresentativeImage?.Declination ?? 0,
            ObjectType = "Unknown",
            Priority = 50,
            PA = group.RepresentativeImage?.PositionAngle ?? 0f,
            IsMosaic = mosaicInfo != null,
            MosaicPanelsX = mosaicInfo?.PanelsX ?? 1,
            MosaicPanelsY = mosaicInfo?.PanelsY ?? 1,
            MosaicOverlapPercent = mosaicInfo?.OverlapPercent ?? 10.0,
            MosaicUseRotator = false
        };

        var preferredObservatoryId = GetGroupTargetCreationObservatoryPreferenceId(group);
        var preferredEquipmentId = GetGroupTargetCreationEquipmentPreferenceId(group);
        // The client license is derived from the observatory and equipment the group would use, so
        // the dialog opens with a consistent setup.
        var preferredLicenseId = ResolveClientLicenseIdFromSetup(preferredObservatoryId, preferredEquipmentId);

        // If the dialog reference is not yet set, nothing is shown, but the creation fields above
        // stay set until the next dialog open.
        if (_createTargetDialog != null)
        {
            await _createTargetDialog.ShowAsync(initialTargetResult, preferredObservatoryId, preferredEquipmentId, preferredLicenseId);
        }
    }

    /// <summary>
    /// Overload for a single pending image. Both fields are set, so a created target is applied to
    /// the image and, when given, also to its group.
    /// </summary>
    private async Task OpenCreateTargetDialog(PendingImageImport pending, ImageGroup group = null)
    {
        _groupForCreation = group;
        _pendingImageForCreation = pending;
        // The suggested name comes from the object name or, failing that, the file name, with
        // panel hints stripped. Single-image creation is never prefilled as a mosaic.
        var initialTargetResult = new TargetSearchResult
        {
            Name = StripPanelHints(!string.IsNullOrWhiteSpace(pending.ObjectName) ? pending.ObjectName : pending.FileName),
            RightAscension = pending.RightAscension ?? 0,
            Declination = pending.Declination ?? 0,
            ObjectType = "Unknown",
            Priority = 50,
            PA = pending.PositionAngle ?? 0f,
            IsMosaic = false,
            MosaicPanelsX = 1,
            MosaicPanelsY = 1,
            MosaicOverlapPercent = 10.0,
            MosaicUseRotator = false
        };

        if (_createTargetDialog != null)
        {
            var preferredObservatoryId = GetTargetPickerObservatoryPreferenceId(pending);
            var preferredEquipmentId = GetTargetPickerEquipmentPreferenceId(pending);
            var preferredLicenseId = ResolveClientLicenseIdFromSetup(preferredObservatoryId, preferredEquipmentId);

            await _createTargetDialog.ShowAsync(initialTargetResult, preferredObservatoryId, preferredEquipmentId, preferredLicenseId);
        }
    }

    /// <summary>
    /// A null result is ignored and leaves the creation fields as they are. Otherwise the target is
    /// added once by Id, then assigned to the pending image and/or group. Suggestions are
    /// refreshed, the fields are cleared, and preferences are saved before re-rendering.
    /// </summary>
    private async Task HandleTargetCreated(ScheduledTargetDto newTarget)
    {
        if (newTarget != null)
        {
            if (!_scheduledTargets.Any(t => t.Id == newTarget.Id))
            {
                _scheduledTargets.Add(newTarget);
                // The list is re-sorted by name so the dropdowns keep alphabetical order after the
                // insert.
                _scheduledTargets = _scheduledTargets.OrderBy(t => t.Name).ToList();
            }

            if (_pendingImageForCreation != null)
            {
                // Mosaic panel reassignment is enabled here, so the other panels of the same
                // mosaic can follow this assignment.
                ApplyPendingTargetAssignment(_pendingImageForCreation, newTarget, autoReassignMosaicPanels: true);
            }

            if (_groupForCreation != null)
            {
                ApplyTargetToGroup(_groupForCreation, newTarget.Id);
            }

            // This runs after the assignment so that the remaining unassigned images can be
            // matched against the newly added target.
            await RefreshAutoTargetSuggestionsForUnassignedImagesAsync();

            _groupForCreation = null;
            _pendingImageForCreation = null;
            SaveImportPreferences();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Cancels the currently running import.
    /// </summary>
    private void CancelImport()
    {
        // Returns early when no import is running or cancellation is already requested, so
        // repeated clicks do not cancel twice.
        if (_importCts == null || _importCts.IsCancellationRequested)
        {
            return;
        }

        _importStage = "Cancelling";
        _currentFileName = "Stopping background import...";
        _importCts.Cancel();
        // The render is queued through InvokeAsync on the component's dispatcher and not awaited,
        // so the "Cancelling" status can show while the import unwinds.
        _ = InvokeAsync(StateHasChanged);
    }

    private static string GetTargetDropdownCssClass(PendingImageImport pending, string baseCssClass)
    {
        // The warning class is added only when the image needs a target and has none.
        if (!RequiresTargetAssignment(pending) || pending.TargetId.HasValue)
        {
            return baseCssClass;
        }

        return $"{baseCssClass} image-import-target-select--warning";
    }

    private string GetGroupTargetDropdownCssClass(ImageGroup group, string baseCssClass)
    {
        if (!GroupRequiresTargetAssignment(group) || GetCurrentGroupSelectedTargetId(group).HasValue)
        {
            return baseCssClass;
        }

        return $"{baseCssClass} image-import-target-select--warning";
    }

    private string GetObservatoryDropdownCssClass(PendingImageImport pending)
    {
        // A yellow border flags images for which no observatory could be suggested.
        if (!pending.SuggestedObservatoryId.HasValue)
        {
            return "e-small border-yellow-400";
        }

        return "e-small";
    }

    private string GetEquipmentDropdownCssClass(PendingImageImport pending)
    {
        if (!pending.SuggestedEquipmentId.HasValue)
        {
            return "e-small border-yellow-400";
        }

        return "e-small";
    }

    /// <summary>
    /// Builds the review groups in a fixed order of routing. Already-imported images form one
    /// group, and the remaining calibration frames form one group. Regular images with a target are
    /// grouped by TargetId. Those without a target are clustered by coordinates when they have
    /// them, or otherwise grouped by a fallback key. The groups are then sorted for display.
    /// </summary>
    private List<ImageGroup> GetGroupedImages()
    {
        var groups = new List<ImageGroup>();

        // Duplicates are separated before the calibration check, so an already-imported
        // calibration frame appears under duplicates, not calibration.
        var duplicateImages = _pendingImports.Where(HasAlreadyImportedWarning).ToList();
        var newImages = _pendingImports.Except(duplicateImages).ToList();

        var calibrationImages = newImages
            .Where(i => i.IsCalibrationFrame)
            .OrderBy(i => i.CaptureDate)
            .ThenBy(i => i.FileName)
            .ToList();

        var regularImages = newImages.Where(i => !i.IsCalibrationFrame).ToList();

        if (duplicateImages.Any())
        {
            groups.Add(CreateImageGroup(duplicateImages, "duplicates", "Already Imported (Duplicates)", null, "Duplicate review", "Files already linked to the library"));
        }

        if (calibrationImages.Any())
        {
            groups.Add(CreateCalibrationReviewGroup(calibrationImages));
        }

        // Each assigned target gets its own group with the key "target:{id}", and its images are
        // ordered by capture date and then file name.
        foreach (var targetGroup in regularImages.Where(i => i.TargetId.HasValue).GroupBy(i => i.TargetId.Value))
        {
            var targetId = targetGroup.Key;
            var scheduledTarget = _scheduledTargets.FirstOrDefault(t => t.Id == targetId);
            var orderedImages = targetGroup
                .OrderBy(i => i.CaptureDate)
                .ThenBy(i => i.FileName)
                .ToList();
            var firstImage = orderedImages.FirstOrDefault();
            // The display name falls back from the scheduled target to the first image's target
            // name, then its object name, then "Unknown Target".
            var targetName = scheduledTarget?.Name ?? firstImage?.TargetName ?? firstImage?.ObjectName ?? "Unknown Target";
            groups.Add(CreateImageGroup(orderedImages, $"target:{targetId}", targetName, targetId, "Scheduled target", "Already assigned to the same target"));
        }

        var uncategorizedImages = regularImages
            .Where(i => !i.TargetId.HasValue)
            .OrderBy(i => i.CaptureDate)
            .ThenBy(i => i.FileName)
            .ToList();
        // Only images with coordinates can be clustered; the others go to fallback grouping.
        var unclusteredQueue = uncategorizedImages.Where(HasCoordinates).ToList();
        var fallbackCandidates = uncategorizedImages.Where(i => !HasCoordinates(i)).ToList();

        while (unclusteredQueue.Any())
        {
            // The anchor is the earliest queued image that has a position angle, or the first
            // queued image if none has one. The cluster is then every queued image that
            // BelongsToCoordinateCluster accepts for that anchor.
            var anchor = unclusteredQueue.FirstOrDefault(image => image.PositionAngle.HasValue) ?? unclusteredQueue[0];
            var cluster = unclusteredQueue
                .Where(i => BelongsToCoordinateCluster(anchor, i))
                .OrderBy(i => i.CaptureDate)
                .ThenBy(i => i.FileName)
                .ToList();

            groups.Add(CreateCoordinateGroup(cluster));

            foreach (var clustered in cluster)
            {
                // Clustered images leave the queue, and the loop ends once the queue is empty.
                unclusteredQueue.Remove(clustered);
            }
        }

        // Images without coordinates are grouped by the key from BuildFallbackGroupKey, and that
        // key also becomes the group's key.
        foreach (var fallbackGroup in fallbackCandidates.GroupBy(BuildFallbackGroupKey))
        {
            var orderedImages = fallbackGroup
                .OrderBy(i => i.CaptureDate)
                .ThenBy(i => i.FileName)
                .ToList();
            groups.Add(CreateFallbackGroup(fallbackGroup.Key, orderedImages));
        }

        // Groups are sorted by category order first, then by target name, then by grouping hint to
        // break ties.
        return groups
            .OrderBy(g => GetGroupSortOrder(g))
            .ThenBy(g => g.TargetName)
            .ThenBy(g => g.GroupingHint)
            .ToList();
    }

    /// <summary>
    /// All calibration frames go into a single group with the fixed key "calibration:all" and an
    /// empty second hint.
    /// </summary>
    private ImageGroup CreateCalibrationReviewGroup(List<PendingImageImport> images)
    {
        return CreateImageGroup(images, "calibration:all", "Calibration frames", null, "Calibration frame set", string.Empty);
    }
}
