/*
 * Drives the review stage of an image import. A preview dialog steps through a sequence of pending
 * frames and adds a blink animation, a swipe compare against a reference frame and an enlarged
 * crop from raw pixels. A reference comparison rates every same-filter frame from the metrics the
 * scan stored and sorts them into recommended decisions. A 3×3 field analysis of detected stars
 * yields curvature and tilt figures. OpenImagePreview sets the shared sequence, index and selected
 * frame; navigation and the blink loop move them, and each change of the shown frame resets the
 * inspect crop. Navigation and closing stop the blink first. Comparison state is wiped by
 * ClearReferenceCompareState before each run, and decisions always go through SetReviewDecision.
 */
using System.Globalization;
using Blazor.Model.AImage;
using Blazor.UI.RCL.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

namespace Blazor.UI.RCL.Components.AImage;

/// <summary>
/// Review helpers of the importer: the preview dialog (navigation, blink, swipe compare, quick
/// inspect), the comparison against a reference frame, the field analysis from detected stars, and
/// the labels and styles the review lists use.
/// </summary>
public partial class ImageImportComponent
{
    // ─── Preview dialog ──────────────────────────────────────────────────────

    private void OpenImagePreview(PendingImageImport pending, ImageGroup? group = null)
    {
        // Without a group the sequence holds only the chosen frame, so the Count <= 1 checks in
        // navigation and blink make both do nothing. ToList builds a new list, so the dialog's
        // indices stay stable if the group's own list changes later.
        _previewSequenceImages = group?.Images.ToList() ?? new List<PendingImageImport> { pending };
        // IndexOf returns -1 when the frame is not among the group's images. Max clamps that to 0,
        // so the index points at the first frame while _selectedPreviewImage still holds the
        // passed frame.
        _previewSequenceIndex = Math.Max(0, _previewSequenceImages.IndexOf(pending));
        _selectedPreviewImage = pending;
        _selectedPreviewGroupKey = group?.Key;
        _selectedPreviewGroupTargetId = group?.TargetId;
        // Opening always starts in the normal layout; OpenReviewFullscreenPreview switches
        // image-only mode on after this call returns.
        _imagePreviewDialogImageOnlyMode = false;
        // A crop or status from the previously shown frame would otherwise stay visible over the
        // new one.
        ResetPreviewInspect();
        _showImagePreviewDialog = true;
    }

    private void OpenReviewFullscreenPreview(PendingImageImport pending)
    {
        // The frame's group is found by membership. When no group holds it, null is passed and
        // OpenImagePreview falls back to a one-frame sequence.
        var group = GetGroupedImages().FirstOrDefault(g => g.Images.Contains(pending));
        OpenImagePreview(pending, group);
        // Set after the call because OpenImagePreview always resets this flag to false.
        _imagePreviewDialogImageOnlyMode = true;
    }

    private async Task CloseImagePreviewDialog()
    {
        // The blink loop writes the selected frame and the sequence index from a background timer,
        // so it is cancelled before those fields are cleared; otherwise the next tick could bring
        // a frame back into a closed dialog.
        await StopBlinkAsync();
        _showImagePreviewDialog = false;
        _imagePreviewDialogImageOnlyMode = false;
        _selectedPreviewImage = null;
        // An empty list rather than null keeps the Count checks in navigation, blink and
        // ShouldShowReviewAdvancedTools valid after closing.
        _previewSequenceImages = new();
        ResetPreviewInspect();
    }

    private async Task NavigatePreviewAsync(int step)
    {
        // With zero or one frame there is nothing to step to, and this return also keeps the
        // modulo below from dividing by zero.
        if (_previewSequenceImages.Count <= 1)
            return;
        // A running blink loop would overwrite the manually chosen frame on its next tick, so it
        // is stopped before stepping.
        await StopBlinkAsync();
        // Adding Count before the modulo keeps the result non-negative for backward steps. With 5
        // frames, index 0 and step -1 give (0 - 1 + 5) % 5 = 4, the last frame; index 4 and step 1
        // give 10 % 5 = 0. This holds for steps no larger than Count, which covers the ±1 callers.
        _previewSequenceIndex = (_previewSequenceIndex + step + _previewSequenceImages.Count) % _previewSequenceImages.Count;
        _selectedPreviewImage = _previewSequenceImages[_previewSequenceIndex];
        // Each newly shown frame starts without an inspect crop, because the cached crop belongs
        // to the previous frame.
        ResetPreviewInspect();
    }

    private Task NavigateToNextPreviewImageAsync() => NavigatePreviewAsync(1);

    private Task NavigateToPreviousPreviewImageAsync() => NavigatePreviewAsync(-1);

    /// <summary>
    /// Key values are compared case-sensitively, so only lowercase "i" and "a" set decisions, and a
    /// held Shift does not match. Both decision keys need a selected frame and leave the dialog on
    /// the same frame.
    /// </summary>
    private async Task HandlePreviewStageKeyDownAsync(KeyboardEventArgs args)
    {
        switch (args.Key)
        {
            case "ArrowRight":
                await NavigateToNextPreviewImageAsync();
                break;
            case "ArrowLeft":
                await NavigateToPreviousPreviewImageAsync();
                break;
            case "Escape":
                await CloseImagePreviewDialog();
                break;
            case "i" when _selectedPreviewImage != null:
                SetReviewDecision(_selectedPreviewImage, PendingImportReviewDecision.Ignore);
                break;
            case "a" when _selectedPreviewImage != null:
                SetReviewDecision(_selectedPreviewImage, PendingImportReviewDecision.Import);
                break;
        }
    }

    private IEnumerable<AmDropdownItem> GetPreviewDialogMenuItems()
    {
        // Each item's Id must match a case in HandlePreviewDialogActionSelected. The toggle texts
        // flip with the current state, so the menu always offers the opposite of what is shown.
        var items = new List<AmDropdownItem>
        {
            new() { Id = "details", Text = _showPreviewDetails ? "Hide details" : "Show details", IconCss = "bi bi-info-circle" },
            new() { Id = "metadata", Text = _showPreviewMetadataDetails ? "Hide metadata" : "Show metadata", IconCss = "bi bi-card-list" },
            new() { Id = "panels", Text = _imagePreviewDialogShowReviewPanels ? "Image only" : "Show review panels", IconCss = "bi bi-layout-sidebar" },
            new() { Id = "headers", Text = "Edit FITS headers", IconCss = "bi bi-pencil-square" },
            new() { Id = "compare", Text = "Compare others with this frame", IconCss = "bi bi-intersect", Disabled = _isReviewReferenceCompareRunning }
        };
        // The calibrated/original toggle is offered only for a selected frame that
        // ShouldOfferLocalCalibration accepts.
        if (_selectedPreviewImage != null && ShouldOfferLocalCalibration(_selectedPreviewImage))
        {
            items.Add(new() { Id = "calibrated", Text = _useCalibratedPreview ? "Show original" : "Show calibrated", IconCss = "bi bi-magic" });
        }
        return items;
    }

    /// <summary>
    /// Ids come from GetPreviewDialogMenuItems, and unknown ids fall through without effect. Every
    /// action, even the pure view toggles, is skipped when no frame is selected.
    /// </summary>
    private async Task HandlePreviewDialogActionSelected(string id)
    {
        if (_selectedPreviewImage == null)
            return;
        switch (id)
        {
            case "details":
                _showPreviewDetails = !_showPreviewDetails;
                break;
            case "metadata":
                _showPreviewMetadataDetails = !_showPreviewMetadataDetails;
                break;
            case "panels":
                _imagePreviewDialogShowReviewPanels = !_imagePreviewDialogShowReviewPanels;
                break;
            case "headers":
                OpenFitsHeaderEditor(_selectedPreviewImage);
                break;
            case "compare":
                // The shown frame becomes the reference. StartReferenceCompareAsync ignores the
                // request while another run is in progress, which the menu also shows by disabling
                // the item.
                await StartReferenceCompareAsync(_selectedPreviewImage);
                break;
            case "calibrated":
                _useCalibratedPreview = !_useCalibratedPreview;
                break;
        }
    }

    /// <summary>
    /// Calibration frames never get the advanced tools. Other frames get them when the review
    /// panels are switched on or when the sequence has more than one frame to step through.
    /// </summary>
    private bool ShouldShowReviewAdvancedTools(PendingImageImport pending)
        => !pending.IsCalibrationFrame && (_imagePreviewDialogShowReviewPanels || _previewSequenceImages.Count > 1);

    // ─── Header editing ──────────────────────────────────────────────────────

    private void OpenFitsHeaderEditor(PendingImageImport pending)
    {
        // The frame is stored before the editor opens, so the editor, the copy action and
        // HandleHeadersSaved all work on it.
        _selectedImageForHeaderEdit = pending;
        SetShowFitsHeaderEditor(true);
    }

    private Task CloseFitsHeaderEditorAsync()
    {
        SetShowFitsHeaderEditor(false);
        _selectedImageForHeaderEdit = null;
        return Task.CompletedTask;
    }

    private async Task CopyFitsHeaderEditorFileNameAsync()
    {
        // With no frame open in the editor there is no file name to copy.
        if (_selectedImageForHeaderEdit == null)
            return;
        try
        {
            await ClipboardService.SetTextAsync(_selectedImageForHeaderEdit.FileName);
        }
        catch (Exception ex)
        {
            // A clipboard failure is only logged at debug level; the user sees no message.
            Logger.LogDebug(ex, "File name could not be copied");
        }
    }

    /// <summary>The saved headers are read back from the file, so the review shows what the file now holds.</summary>
    private async Task HandleHeadersSaved(Dictionary<string, string> headers)
    {
        // Captured in a local because the field is reassigned to the re-read object further down.
        var pending = _selectedImageForHeaderEdit;
        if (pending == null)
            return;
        try
        {
            // Reading the file again builds a fresh import object. Target and review decision do
            // not come from the file, so they are carried over from the old object; without this
            // the re-read frame would lose them.
            var reread = await ReadPendingImportAsync(pending.FilePath, CancellationToken.None);
            if (reread != null)
            {
                reread.TargetId = pending.TargetId;
                reread.TargetName = pending.TargetName;
                reread.ReviewDecision = pending.ReviewDecision;
                // The old object is replaced at the same position, so list order is kept. If it is
                // no longer in the list it is not added again, but the dialog references below
                // still move to the new object.
                var index = _pendingImports.IndexOf(pending);
                if (index >= 0)
                    _pendingImports[index] = reread;
                // The comparison is by reference, so an open preview of this frame switches to the
                // re-read object and shows the saved headers.
                if (_selectedPreviewImage == pending)
                    _selectedPreviewImage = reread;
                _selectedImageForHeaderEdit = reread;
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Saved headers of {File} could not be read back", pending.FileName);
        }
        // The toast is shown after either outcome of the read-back, and its count is the number of
        // entries the editor passed in.
        ShowImportToast(Shared.Model.Common.EToastType.Success, $"{headers.Count} header(s) saved.", "Image Import");
    }

    /// <summary>
    /// Only values that are present overwrite the frame's fields. A null in the event args leaves
    /// the existing value unchanged, so this handler cannot clear a field.
    /// </summary>
    private static void HandleMetadataChanged(PendingImageImport pending, MetadataChangedEventArgs args)
    {
        if (args.ObjectName != null) pending.ObjectName = args.ObjectName;
        if (args.Camera != null) pending.Camera = args.Camera;
        if (args.Telescope != null) pending.Telescope = args.Telescope;
        if (args.RightAscension.HasValue) pending.RightAscension = args.RightAscension;
        if (args.Declination.HasValue) pending.Declination = args.Declination;
        if (args.FocalLength.HasValue) pending.FocalLength = args.FocalLength;
        if (args.SiteLatitude.HasValue) pending.SiteLatitude = args.SiteLatitude;
        if (args.SiteLongitude.HasValue) pending.SiteLongitude = args.SiteLongitude;
    }

    private void HandleFitsMetadataLayoutModeChanged(bool useMultiColumn)
    {
        _useMultiColumnFitsMetadataLayout = useMultiColumn;
    }

    // ─── Review rows ─────────────────────────────────────────────────────────

    private IEnumerable<AmDropdownItem> GetImageReviewActionMenuItems(PendingImageImport pending) =>
    [
        new() { Id = $"import:{pending.ReviewKey}", Text = "Mark ready", IconCss = "bi bi-check2-circle", Disabled = pending.ReviewDecision == PendingImportReviewDecision.Import },
        new() { Id = $"ignore:{pending.ReviewKey}", Text = "Ignore", IconCss = "bi bi-slash-circle", Disabled = pending.ReviewDecision == PendingImportReviewDecision.Ignore },
        new() { Id = $"delete:{pending.ReviewKey}", Text = "Mark for deletion", IconCss = "bi bi-trash", Disabled = pending.ReviewDecision == PendingImportReviewDecision.Delete || _isBrowserClient },
        new() { Id = $"preview:{pending.ReviewKey}", Text = "Open preview", IconCss = "bi bi-image" },
        new() { Id = $"headers:{pending.ReviewKey}", Text = "Edit FITS headers", IconCss = "bi bi-pencil-square" },
        new() { Id = $"compare:{pending.ReviewKey}", Text = "Compare others with this frame", IconCss = "bi bi-intersect", Disabled = _isReviewReferenceCompareRunning }
    ];

    /// <summary>
    /// Ids have the form "action:key", as built by GetImageReviewActionMenuItems. The id is split
    /// at its first colon, and the remainder must parse as a Guid.
    /// </summary>
    private async Task HandleImageReviewActionSelected(string id)
    {
        var separator = id.IndexOf(':');
        // A malformed id is ignored without effect; for example "preview:abc" fails Guid.TryParse.
        if (separator < 0 || !Guid.TryParse(id[(separator + 1)..], out var key))
            return;
        // The frame is looked up by ReviewKey rather than by object, so it is still found after
        // HandleHeadersSaved replaced the object in the list. An unknown key does nothing.
        var pending = _pendingImports.FirstOrDefault(p => p.ReviewKey == key);
        if (pending == null)
            return;
        switch (id[..separator])
        {
            case "import": SetReviewDecision(pending, PendingImportReviewDecision.Import); break;
            case "ignore": SetReviewDecision(pending, PendingImportReviewDecision.Ignore); break;
            case "delete": SetReviewDecision(pending, PendingImportReviewDecision.Delete); break;
            case "preview": OpenImagePreview(pending, GetGroupedImages().FirstOrDefault(g => g.Images.Contains(pending))); break;
            case "headers": OpenFitsHeaderEditor(pending); break;
            case "compare": await StartReferenceCompareAsync(pending); break;
        }
    }

    /// <summary>
    /// The stored section set for the frame is used when present and not None. Otherwise the
    /// default applies: Image and Metrics, plus Compare once the frame has a comparison result.
    /// </summary>
    private DetailReviewSection GetDetailReviewSections(PendingImageImport pending)
        => _detailReviewSections.TryGetValue(pending.ReviewKey, out var sections) && sections != DetailReviewSection.None
            ? sections
            : DetailReviewSection.Image | DetailReviewSection.Metrics | (pending.ReferenceComparison != null ? DetailReviewSection.Compare : DetailReviewSection.None);

    /// <summary>
    /// True only when every bit of section is set in sections, so a combined flag value needs all
    /// of its parts.
    /// </summary>
    private static bool HasDetailReviewSection(DetailReviewSection sections, DetailReviewSection section) => (sections & section) == section;

    private static string GetDetailReviewTabButtonCss(DetailReviewSection sections, DetailReviewSection section)
        => HasDetailReviewSection(sections, section) ? "am-tab-button am-tab-button--active" : "am-tab-button";

    private Task ActivateReviewDetailSectionAsync(PendingImageImport pending, DetailReviewSection section)
    {
        // XOR toggles the section's bit on the current set; for example Image|Metrics toggled with
        // Metrics leaves Image.
        var sections = GetDetailReviewSections(pending) ^ section;
        // When the toggle would close the last open section, that section alone is stored instead.
        // The last open tab therefore cannot be closed, and None is never stored.
        _detailReviewSections[pending.ReviewKey] = sections == DetailReviewSection.None ? section : sections;
        return Task.CompletedTask;
    }

    private Task ToggleReviewDetailExpansionAsync(PendingImageImport pending)
    {
        // Focus is tracked per group key, so each group has at most one focused frame, and a frame
        // outside every group cannot be focused.
        var group = GetGroupedImages().FirstOrDefault(g => g.Images.Contains(pending));
        if (group == null)
            return Task.CompletedTask;
        // Activating the focused frame again clears the group's focus; activating another frame
        // moves the focus to it.
        if (IsFocusedImage(group, pending))
            _groupFocusedImages.Remove(group.Key);
        else
            _groupFocusedImages[group.Key] = pending.ReviewKey;
        return Task.CompletedTask;
    }

    private string GetCompactImageRowCss(ImageGroup group, PendingImageImport pending)
    {
        var css = "w-full rounded-[20px] border px-3 py-2 text-left shadow-sm transition-all";
        // Frames marked Import and frames without a decision share the default style of the
        // discard arm.
        css += pending.ReviewDecision switch
        {
            PendingImportReviewDecision.Ignore => " border-slate-200/80 bg-slate-50/80 opacity-70",
            PendingImportReviewDecision.Delete => " border-rose-200 bg-rose-50/80",
            _ => " border-slate-200/80 bg-white/90"
        };
        // The ring marks the group's focused frame on top of the decision style.
        if (IsFocusedImage(group, pending))
            css += " ring-2 ring-sky-300";
        return css;
    }

    private static string GetReviewDecisionBadgeCss(PendingImageImport pending, bool large)
    {
        // The small badge adds no text-size class and inherits the surrounding size.
        var size = large ? "px-3 py-1 text-xs" : "px-2 py-0.5";
        return pending.ReviewDecision switch
        {
            PendingImportReviewDecision.Ignore => $"inline-flex items-center gap-1 rounded-full border border-slate-200 bg-slate-50 {size} font-semibold text-slate-600",
            PendingImportReviewDecision.Delete => $"inline-flex items-center gap-1 rounded-full border border-rose-200 bg-rose-50 {size} font-semibold text-rose-700",
            _ => $"inline-flex items-center gap-1 rounded-full border border-emerald-200 bg-emerald-50 {size} font-semibold text-emerald-700"
        };
    }

    private static string GetReviewDecisionIconCss(PendingImageImport pending) => pending.ReviewDecision switch
    {
        PendingImportReviewDecision.Ignore => "bi-slash-circle",
        PendingImportReviewDecision.Delete => "bi-trash",
        _ => "bi-check2-circle"
    };

    private static string GetCompactReviewDecisionLabel(PendingImageImport pending) => pending.ReviewDecision switch
    {
        PendingImportReviewDecision.Ignore => "Ignored",
        PendingImportReviewDecision.Delete => "Delete",
        _ => "Ready"
    };

    /// <summary>
    /// The invariant culture keeps a dot as the decimal separator in every locale, and a missing
    /// value renders as an en dash.
    /// </summary>
    private static string FormatMetric(double? value, string format)
        => value.HasValue ? value.Value.ToString(format, CultureInfo.InvariantCulture) : "–";

    /// <summary>The frame's measured metrics, in the order the review shows them.</summary>
    private static List<ReviewMetricItem> GetCurrentMetricItems(PendingImageImport pending)
    {
        // Each metric is added only when it was measured, so a frame without a star count simply
        // has no Stars item. The order of the items is fixed by the order of these checks.
        var items = new List<ReviewMetricItem>();
        if (pending.StarCount.HasValue)
            items.Add(new ReviewMetricItem("Stars", pending.StarCount.Value.ToString(CultureInfo.InvariantCulture), pending.StarCount.Value == 0));
        if (pending.HfdPixels.HasValue)
            items.Add(new ReviewMetricItem("HFR", FormatMetric(pending.HfdPixels, "0.00") + " px"));
        if (pending.FwhmPixels.HasValue)
            items.Add(new ReviewMetricItem("FWHM", FormatMetric(pending.FwhmPixels, "0.00") + " px"));
        if (pending.AverageEccentricity.HasValue)
            items.Add(new ReviewMetricItem("Ecc", FormatMetric(pending.AverageEccentricity, "0.00"), pending.AverageEccentricity.Value > 0.6));
        if (pending.SignalToNoiseRatio.HasValue)
            items.Add(new ReviewMetricItem("SNR", FormatMetric(pending.SignalToNoiseRatio, "0.0")));
        if (pending.MedianAdu.HasValue)
            items.Add(new ReviewMetricItem("Median", FormatMetric(pending.MedianAdu, "0")));
        if (pending.NoiseLevel.HasValue)
            items.Add(new ReviewMetricItem("Noise", FormatMetric(pending.NoiseLevel, "0.0")));
        // The grade band is followed by its score rounded to a whole number; for example band "B"
        // with score 72.4 gives "B (72)". A band without a score appears alone.
        if (!string.IsNullOrWhiteSpace(pending.AutoGradeBand))
            items.Add(new ReviewMetricItem("Grade", pending.AutoGradeBand + (pending.AutoGradeScore.HasValue ? $" ({pending.AutoGradeScore.Value:0})" : string.Empty)));
        return items;
    }

    private static string GetMetricComparisonItemCss(ReviewMetricItem item)
        => item.IsWarning ? "image-import-metric-comparison-item image-import-metric-comparison-item--warning" : "image-import-metric-comparison-item";

    /// <summary>
    /// The band is trimmed and upper-cased, so " a" matches "A". Null and any other band get the
    /// neutral slate colours.
    /// </summary>
    private static string GetGradeBadgeClass(string? band) => band?.Trim().ToUpperInvariant() switch
    {
        "A" => "bg-emerald-100 text-emerald-800",
        "B" => "bg-sky-100 text-sky-800",
        "C" => "bg-amber-100 text-amber-800",
        "D" or "F" => "bg-rose-100 text-rose-800",
        _ => "bg-slate-100 text-slate-700"
    };

    /// <summary>
    /// Relational patterns never match null, so a null suggestion or a null confidence falls to the
    /// amber arm. Confidence 85 gives emerald, 70 gives sky and 64.9 gives amber.
    /// </summary>
    private static string GetSuggestionBadgeCss(ImportSuggestion? suggestion) => suggestion?.ConfidencePercent switch
    {
        >= 85 => "border-emerald-200 bg-emerald-50 text-emerald-700",
        >= 65 => "border-sky-200 bg-sky-50 text-sky-700",
        _ => "border-amber-200 bg-amber-50 text-amber-700"
    };

    /// <summary>
    /// Only present values are added, joined by a middle dot; for example focal length 530.4 shows
    /// as "530 mm" and a temperature of -10 as "-10 °C". With nothing present the result is empty,
    /// which GetReferenceCompareFrameMetadataLine checks by length.
    /// </summary>
    private static string GetCompactSetupSummary(PendingImageImport pending)
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(pending.Camera)) parts.Add(pending.Camera!);
        if (!string.IsNullOrWhiteSpace(pending.Telescope)) parts.Add(pending.Telescope!);
        if (pending.FocalLength.HasValue) parts.Add($"{pending.FocalLength.Value.ToString("0", CultureInfo.InvariantCulture)} mm");
        if (pending.Gain.HasValue) parts.Add($"gain {pending.Gain.Value.ToString("0", CultureInfo.InvariantCulture)}");
        if (pending.SensorTemperature.HasValue) parts.Add($"{pending.SensorTemperature.Value.ToString("0.#", CultureInfo.InvariantCulture)} °C");
        return string.Join(" · ", parts);
    }

    // ─── Reference comparison ────────────────────────────────────────────────

    private PendingImageImport? GetReferenceCompareReferenceImage()
        => _reviewReferenceFrameKey.HasValue ? _pendingImports.FirstOrDefault(p => p.ReviewKey == _reviewReferenceFrameKey.Value) : null;

    /// <summary>
    /// The check is by key, so it stays true after the reference object is replaced in the list.
    /// </summary>
    private bool IsReferenceCompareReference(PendingImageImport pending) => _reviewReferenceFrameKey == pending.ReviewKey;

    /// <summary>
    /// Skipped frames count as completed, so progress still reaches 100% when some peers lack the
    /// metrics needed for a rating.
    /// </summary>
    private static int GetReferenceCompareCompletedCount(int processed, int skipped) => processed + skipped;

    /// <summary>
    /// With no peers the progress is 0 rather than a division by zero. For example, 7 processed
    /// plus 1 skipped out of 16 gives 50%.
    /// </summary>
    private double GetReferenceCompareProgressPercent()
        => _reviewReferenceCompareTotalCount <= 0
            ? 0
            : Math.Clamp(GetReferenceCompareCompletedCount(_reviewReferenceCompareProcessedCount, _reviewReferenceCompareSkippedCount) * 100.0 / _reviewReferenceCompareTotalCount, 0, 100);

    /// <summary>
    /// Null when the value is missing or the reference is missing or not positive, which also
    /// avoids dividing by zero. For example 120 stars against 150 gives 0.8.
    /// </summary>
    private static double? Ratio(double? value, double? reference)
        => value.HasValue && reference is > 0 ? value.Value / reference.Value : null;

    /// <summary>
    /// The difference is expressed in units of the reference noise. For example a background of
    /// 1020 against 1000 with noise 8 gives +2.5.
    /// </summary>
    private static double? SigmaDelta(double? value, double? reference, double? noise)
        => value.HasValue && reference.HasValue && noise is > 0 ? (value.Value - reference.Value) / noise.Value : null;

    /// <summary>
    /// Compares every frame with the same filter against the chosen reference, from the metrics the
    /// scan measured: star count, SNR and noise as ratios, background and gradient as deltas in units
    /// of the reference's noise. Each frame gets a recommended decision.
    /// </summary>
    private async Task StartReferenceCompareAsync(PendingImageImport reference)
    {
        // Only one run at a time; a second start while running is dropped, not queued.
        if (_isReviewReferenceCompareRunning)
            return;
        // Clears the previous results on every frame, along with the summary, counters and swipe
        // cache, and also the old reference key, which is set again on the next line.
        ClearReferenceCompareState(false);
        _reviewReferenceFrameKey = reference.ReviewKey;
        _isReviewReferenceCompareRunning = true;
        _reviewReferenceCompareStartedUtc = DateTime.UtcNow;
        _reviewReferenceCompareCts = new CancellationTokenSource();
        var token = _reviewReferenceCompareCts.Token;
        // Peers are all non-calibration frames with the same filter, compared case-insensitively,
        // excluding the reference itself. string.Equals treats two null filters as equal, so
        // frames without a filter are compared with a reference that also has none.
        var peers = _pendingImports
            .Where(p => p != reference && !p.IsCalibrationFrame && string.Equals(p.Filter, reference.Filter, StringComparison.OrdinalIgnoreCase))
            .ToList();
        // The total includes peers that will later be skipped for missing metrics.
        _reviewReferenceCompareTotalCount = peers.Count;
        _reviewReferenceCompareStatus = "Comparing frames...";
        // The reference gets its own comparison record, so its badge shows the reference style and
        // the Compare section appears by default for it too.
        reference.ReferenceComparison = new ReviewReferenceComparison
        {
            IsReferenceFrame = true,
            ReferenceFileName = reference.FileName,
            ShortLabel = "Reference",
            ConfidencePercent = 100
        };
        // Renders once before the loop so the running state and the reference badge appear
        // straight away.
        StateHasChanged();

        var accept = new List<Guid>();
        var review = new List<Guid>();
        var ignore = new List<Guid>();
        var delete = new List<Guid>();
        try
        {
            foreach (var peer in peers)
            {
                // Cancellation is checked only at the start of each frame; the frame being rated
                // finishes first.
                if (token.IsCancellationRequested)
                    break;
                // A peer with neither a star count nor an SNR cannot be rated. It is counted as
                // skipped and keeps the null comparison set by the clear at the start.
                if (!peer.StarCount.HasValue && !peer.SignalToNoiseRatio.HasValue)
                {
                    _reviewReferenceCompareSkippedCount++;
                    continue;
                }

                var starRatio = Ratio(peer.StarCount, reference.StarCount);
                var snrRatio = Ratio(peer.SignalToNoiseRatio, reference.SignalToNoiseRatio);
                var noiseRatio = Ratio(peer.NoiseLevel, reference.NoiseLevel);
                var backgroundDelta = SigmaDelta(peer.BackgroundLevel, reference.BackgroundLevel, reference.NoiseLevel);
                var gradientDelta = SigmaDelta(peer.BackgroundGradientStrength, reference.BackgroundGradientStrength, reference.NoiseLevel);
                // worst is the lower of the star and SNR ratios. When neither ratio can be formed,
                // for example because the reference has no positive star count or SNR, it defaults
                // to 1.0 and the noise and background tests alone decide.
                var worst = new[] { starRatio, snrRatio }.Where(v => v.HasValue).Select(v => v!.Value).DefaultIfEmpty(1.0).Min();
                // Counts how many of the five measures could be formed, from 0 to 5. The
                // confidence below is this count times 20, so all five give 100% and only a star
                // ratio gives 20%.
                var signals = new[] { starRatio, snrRatio, noiseRatio, backgroundDelta, gradientDelta }.Count(v => v.HasValue);

                PendingImportReviewDecision? decision;
                string label;
                // Only worst, the noise ratio and the background delta choose the bucket; the
                // gradient delta is stored and counted in the confidence. A missing noise ratio or
                // background delta counts as passing. Example: stars 0.85, SNR 0.9, noise 1.1 and
                // background +1.2 give Similar, while worst 0.9 with noise 1.4 falls to Slightly
                // different.
                if (worst >= 0.8 && (noiseRatio ?? 1.0) <= 1.25 && Math.Abs(backgroundDelta ?? 0) < 3)
                {
                    decision = PendingImportReviewDecision.Import;
                    label = "Similar";
                    accept.Add(peer.ReviewKey);
                }
                else if (worst >= 0.6)
                {
                    // No recommended decision, so NeedsReview becomes true and the frame lands in
                    // the review bucket.
                    decision = null;
                    label = "Slightly different";
                    review.Add(peer.ReviewKey);
                }
                else if (worst >= 0.3)
                {
                    // For example worst 0.5 (half the reference's stars or SNR) gives Different
                    // with an Ignore recommendation; 0.2 would give Very different with Delete.
                    decision = PendingImportReviewDecision.Ignore;
                    label = "Different";
                    ignore.Add(peer.ReviewKey);
                }
                else
                {
                    decision = PendingImportReviewDecision.Delete;
                    label = "Very different";
                    delete.Add(peer.ReviewKey);
                }

                peer.ReferenceComparison = new ReviewReferenceComparison
                {
                    ReferenceFileName = reference.FileName,
                    ShortLabel = label,
                    StarRatio = starRatio,
                    SnrRatio = snrRatio,
                    NoiseRatio = noiseRatio,
                    BackgroundDeltaSigma = backgroundDelta,
                    GradientDeltaSigma = gradientDelta,
                    ConfidencePercent = signals * 20.0,
                    RecommendedDecision = decision,
                    NeedsReview = decision == null
                };
                // Counts only rated frames; skipped ones go to the skipped counter.
                _reviewReferenceCompareProcessedCount++;
                // The loop awaits nothing else, so this periodic yield is what lets the progress
                // render while a long run is in progress.
                if (_reviewReferenceCompareProcessedCount % ReviewAutoGradeUiUpdateInterval == 0)
                    await YieldReviewProcessUiAsync(force: true);
            }
        }
        finally
        {
            // Runs after completion, cancellation or an exception, so a summary always exists and
            // covers the frames rated so far. ComparedPeerCount excludes skipped frames.
            _reviewReferenceCompareSummary = new ReviewReferenceCompareSummary
            {
                SummaryText = $"{accept.Count} similar, {review.Count} slightly different, {ignore.Count} different, {delete.Count} very different.",
                RecommendedActionText = delete.Count + ignore.Count > 0
                    ? "Review the different frames before processing."
                    : "All compared frames are close to the reference.",
                ComparedPeerCount = _reviewReferenceCompareProcessedCount,
                TotalPeerCount = _reviewReferenceCompareTotalCount,
                RecommendedAcceptKeys = accept,
                RecommendedReviewKeys = review,
                RecommendedIgnoreKeys = ignore,
                RecommendedDeleteKeys = delete
            };
            _isReviewReferenceCompareRunning = false;
            // Cancellation is read from the token, so a run stopped by CancelReferenceCompare or
            // by a new clear is reported as cancelled.
            _reviewReferenceCompareStatus = token.IsCancellationRequested ? "Comparison cancelled." : "Comparison finished.";
            // Disposing and nulling the source makes later CancelReferenceCompare or
            // ClearReferenceCompareState calls do nothing for this finished run.
            _reviewReferenceCompareCts?.Dispose();
            _reviewReferenceCompareCts = null;
            // No render after disposal. InvokeAsync hands the update to the renderer's context
            // after the awaits inside the loop.
            if (!_isDisposed)
                await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Only requests a stop. The loop sees it before the next frame, and the finally block still
    /// records a summary of what was rated.
    /// </summary>
    private void CancelReferenceCompare()
    {
        _reviewReferenceCompareCts?.Cancel();
    }

    /// <summary>
    /// keepReference true keeps the chosen reference frame while dropping every result.
    /// </summary>
    private void ClearReferenceCompareState(bool keepReference)
    {
        _reviewReferenceCompareCts?.Cancel();
        foreach (var pending in _pendingImports)
            pending.ReferenceComparison = null;
        _reviewReferenceCompareSummary = null;
        _reviewReferenceCompareProcessedCount = 0;
        _reviewReferenceCompareSkippedCount = 0;
        _reviewReferenceCompareTotalCount = 0;
        _reviewReferenceCompareStatus = string.Empty;
        // Swipe compare depends on the reference, so its keys and cached pixels are dropped too;
        // the next SetReferenceSwipeCompareAsync then reads the reference again.
        _reviewSwipeComparePrimaryReviewKey = null;
        _reviewSwipeCompareReferenceReviewKey = null;
        _reviewSwipeCompareSourcePixels = null;
        _reviewSwipeCompareSourceIdentity = null;
        if (!keepReference)
            _reviewReferenceFrameKey = null;
    }

    /// <summary>
    /// Applies the decision to the frames in the matching bucket. Any decision other than Import or
    /// Ignore uses the delete bucket, and frames removed since the run are simply not found.
    /// Nothing happens before a comparison has run.
    /// </summary>
    private void ApplyReferenceCompareRecommendedDecision(PendingImportReviewDecision decision)
    {
        var summary = _reviewReferenceCompareSummary;
        if (summary == null)
            return;
        var keys = decision switch
        {
            PendingImportReviewDecision.Import => summary.RecommendedAcceptKeys,
            PendingImportReviewDecision.Ignore => summary.RecommendedIgnoreKeys,
            _ => summary.RecommendedDeleteKeys
        };
        foreach (var pending in _pendingImports.Where(p => keys.Contains(p.ReviewKey)))
            SetReviewDecision(pending, decision);
    }

    /// <summary>
    /// Replaces the batch selection: frames in the review bucket become selected and all others
    /// deselected. Without a summary every frame is deselected.
    /// </summary>
    private void SelectReferenceCompareRecommendedReviewItems()
    {
        var keys = _reviewReferenceCompareSummary?.RecommendedReviewKeys ?? new List<Guid>();
        foreach (var pending in _pendingImports)
            pending.IsBatchSelected = keys.Contains(pending.ReviewKey);
    }

    private void OpenReferenceCompareBucketDialog(string title, List<Guid> keys, string description, PendingImportReviewDecision? decision)
    {
        _referenceCompareBucketDialogTitle = title;
        _referenceCompareBucketDialogDescription = description;
        // A copy of the keys, so later changes to the source list do not change the dialog. The
        // current reference key is recorded alongside.
        _referenceCompareBucketDialogKeys = keys.ToList();
        _referenceCompareBucketDialogDecision = decision;
        _referenceCompareBucketDialogSourceKey = _reviewReferenceFrameKey;
        _showReferenceCompareBucketDialog = true;
    }

    private List<PendingImageImport> GetReferenceCompareBucketDialogImages()
        => _pendingImports.Where(p => _referenceCompareBucketDialogKeys.Contains(p.ReviewKey)).ToList();

    private void ApplyReferenceCompareBucketDialogDecision()
    {
        // A dialog opened without a decision has no apply action.
        if (!_referenceCompareBucketDialogDecision.HasValue)
            return;
        foreach (var pending in GetReferenceCompareBucketDialogImages())
            SetReviewDecision(pending, _referenceCompareBucketDialogDecision.Value);
    }

    /// <summary>
    /// Both a null decision and Import show the check icon, matching the label method below.
    /// </summary>
    private string GetReferenceCompareBucketApplyIconCss() => _referenceCompareBucketDialogDecision switch
    {
        PendingImportReviewDecision.Ignore => "bi-slash-circle",
        PendingImportReviewDecision.Delete => "bi-trash",
        _ => "bi-check2-circle"
    };

    private string GetReferenceCompareBucketApplyLabel() => _referenceCompareBucketDialogDecision switch
    {
        PendingImportReviewDecision.Ignore => "Ignore all",
        PendingImportReviewDecision.Delete => "Mark all for deletion",
        _ => "Mark all ready"
    };

    private void OpenReferenceCompareBucketImage(PendingImageImport pending)
    {
        // The bucket dialog closes before the preview opens, so the two dialogs are never shown
        // together.
        _showReferenceCompareBucketDialog = false;
        OpenImagePreview(pending, GetGroupedImages().FirstOrDefault(g => g.Images.Contains(pending)));
    }

    private static string GetReferenceCompareFrameMetadataLine(PendingImageImport pending)
    {
        var parts = new List<string> { pending.FileName };
        // The target name is preferred over the object name. A non-null but blank target name does
        // not fall back to the object name, and then nothing is added.
        if (!string.IsNullOrWhiteSpace(pending.TargetName ?? pending.ObjectName))
            parts.Add((pending.TargetName ?? pending.ObjectName)!);
        var setup = GetCompactSetupSummary(pending);
        if (setup.Length > 0)
            parts.Add(setup);
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Reuses the review's metric items, giving for example "Stars 142 · FWHM 2.31 px".
    /// </summary>
    private static string GetReferenceCompareFrameMetricLine(PendingImageImport pending)
        => string.Join(" · ", GetCurrentMetricItems(pending).Select(m => $"{m.Label} {m.DisplayValue}"));

    private static string GetReferenceComparisonBadgeCss(ReviewReferenceComparison comparison)
    {
        // The reference style wins over any decision. A null recommendation, meaning the frame
        // needs review, gets the sky style.
        if (comparison.IsReferenceFrame)
            return "inline-flex items-center rounded-full border border-violet-200 bg-violet-50 px-2 py-0.5 font-semibold text-violet-700";
        return comparison.RecommendedDecision switch
        {
            PendingImportReviewDecision.Import => "inline-flex items-center rounded-full border border-emerald-200 bg-emerald-50 px-2 py-0.5 font-semibold text-emerald-700",
            PendingImportReviewDecision.Ignore => "inline-flex items-center rounded-full border border-amber-200 bg-amber-50 px-2 py-0.5 font-semibold text-amber-700",
            PendingImportReviewDecision.Delete => "inline-flex items-center rounded-full border border-rose-200 bg-rose-50 px-2 py-0.5 font-semibold text-rose-700",
            _ => "inline-flex items-center rounded-full border border-sky-200 bg-sky-50 px-2 py-0.5 font-semibold text-sky-700"
        };
    }

    private static string GetReferenceComparisonConfidenceChipLabel(ReviewReferenceComparison comparison)
        => $"Confidence {comparison.ConfidencePercent.ToString("0", CultureInfo.InvariantCulture)}%";

    /// <summary>
    /// A ratio of 0.8 shows as "Stars ×0.80"; a missing ratio shows a dash.
    /// </summary>
    private static string GetReferenceComparisonMetricLabel(string label, double? ratio)
        => ratio.HasValue ? $"{label} ×{ratio.Value.ToString("0.00", CultureInfo.InvariantCulture)}" : $"{label} –";

    /// <summary>
    /// The format sections give an explicit sign: 2.5 shows as "+2.5σ", -3 as "-3.0σ" and 0 as
    /// "0.0σ".
    /// </summary>
    private static string GetReferenceComparisonSigmaLabel(string label, double? sigma)
        => sigma.HasValue ? $"{label} {sigma.Value.ToString("+0.0;-0.0;0.0", CultureInfo.InvariantCulture)}σ" : $"{label} –";

    /// <summary>
    /// StartReferenceCompareAsync does not set AirmassDelta, so comparisons built there yield null
    /// here and no airmass chip is shown.
    /// </summary>
    private static string? GetReferenceComparisonAirmassChipLabel(ReviewReferenceComparison comparison)
        => comparison.AirmassDelta.HasValue ? $"Airmass {comparison.AirmassDelta.Value.ToString("+0.00;-0.00;0.00", CultureInfo.InvariantCulture)}" : null;

    // ─── Swipe compare ───────────────────────────────────────────────────────

    private bool IsReferenceSwipeCompareActive(PendingImageImport pending)
        => _reviewSwipeComparePrimaryReviewKey == pending.ReviewKey && _reviewSwipeCompareSourcePixels != null;

    /// <summary>
    /// Acts as a toggle. When swipe compare is already active for this frame, only the primary key
    /// is cleared; the cached reference pixels stay for the next activation.
    /// </summary>
    private async Task SetReferenceSwipeCompareAsync(PendingImageImport pending)
    {
        if (IsReferenceSwipeCompareActive(pending))
        {
            _reviewSwipeComparePrimaryReviewKey = null;
            return;
        }

        var reference = GetReferenceCompareReferenceImage();
        // Needs a chosen reference that is a different frame from the one shown.
        if (reference == null || reference == pending)
            return;

        // The cache identity is the reference key, so the raw pixels are read again only when the
        // reference changes or nothing is cached.
        var identity = $"reference:{reference.ReviewKey}";
        if (_reviewSwipeCompareSourceIdentity != identity || _reviewSwipeCompareSourcePixels == null)
        {
            try
            {
                var (pixels, width, height) = await FitsImageService.ReadRawPixelDataAsync(reference.FilePath);
                _reviewSwipeCompareSourcePixels = pixels;
                _reviewSwipeCompareSourceWidth = width;
                _reviewSwipeCompareSourceHeight = height;
                _reviewSwipeCompareSourceIdentity = identity;
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Reference frame {File} could not be read for swipe compare", reference.FileName);
                // On a read failure the keys are not set, so swipe compare stays off and the
                // previous cache, if any, is kept.
                return;
            }
        }

        // The keys are set only once the pixels exist, so IsReferenceSwipeCompareActive, which
        // checks both, never reports a swipe without data.
        _reviewSwipeCompareReferenceReviewKey = reference.ReviewKey;
        _reviewSwipeComparePrimaryReviewKey = pending.ReviewKey;
    }

    private Task ToggleReferenceSwipeCompareAsync(PendingImageImport? pending)
        => pending == null ? Task.CompletedTask : SetReferenceSwipeCompareAsync(pending);

    private IEnumerable<AmDropdownItem> GetCompactReferenceSwipeCompareViewMenuItems() =>
    [
        new() { Id = "swipe-off", Text = "Hide swipe compare", IconCss = "bi bi-x-circle" },
        new() { Id = "fullscreen", Text = "Open fullscreen", IconCss = "bi bi-arrows-fullscreen" }
    ];

    private void HandleCompactReferenceSwipeCompareViewMenuSelected(string id)
    {
        // The primary frame is resolved by key first; "fullscreen" does nothing when that frame is
        // gone.
        var primary = _reviewSwipeComparePrimaryReviewKey.HasValue
            ? _pendingImports.FirstOrDefault(p => p.ReviewKey == _reviewSwipeComparePrimaryReviewKey.Value)
            : null;
        switch (id)
        {
            case "swipe-off":
                _reviewSwipeComparePrimaryReviewKey = null;
                break;
            case "fullscreen" when primary != null:
                OpenReviewFullscreenPreview(primary);
                break;
        }
    }

    // ─── Blink ───────────────────────────────────────────────────────────────

    private bool ShouldUseBlinkPreviewSurface() => _isBlinkModeActive && _blinkPreviewFrames.Count > 0;

    private bool TryGetCurrentBlinkPreviewSource(out string source)
    {
        // With no prepared frames the source is empty and false is returned, so the caller falls
        // back to the normal preview.
        source = string.Empty;
        if (_blinkPreviewFrames.Count == 0)
            return false;
        // The modulo keeps the index in range even if the frame list shrank after the index was
        // set.
        source = _blinkPreviewFrames[_blinkFrameIndex % _blinkPreviewFrames.Count];
        return true;
    }

    /// <summary>
    /// The identity changes whenever the group, the stretch mode or the number of prepared frames
    /// changes.
    /// </summary>
    private string GetBlinkPreviewSequenceIdentity()
        => $"{_selectedPreviewGroupKey}:{_blinkStretchMode}:{_blinkPreviewFrames.Count}";

    /// <summary>
    /// For example 3 of 12 frames preloaded gives 25%; with no candidates the result is 0.
    /// </summary>
    private double GetBlinkPreloadProgressPercent()
        => _previewBlinkCandidateCount <= 0 ? 0 : Math.Clamp(_preloadedBlinkFrameCount * 100.0 / _previewBlinkCandidateCount, 0, 100);

    private string GetBlinkStretchModeLabel()
        => _blinkStretchMode == BlinkStretchModeSharedCurrent ? "Shared stretch" : "Per-frame stretch";

    private void HandlePreviewBlinkIntervalChanged(ChangeEventArgs args)
    {
        // Non-numeric input is ignored. Values are clamped to 100–5000 ms, so 50 becomes 100 and
        // 8000 becomes 5000, and the running loop picks up the new interval on its next delay.
        if (int.TryParse(args.Value?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var interval))
            _previewBlinkIntervalMs = Math.Clamp(interval, 100, 5000);
    }

    private async Task ToggleBlinkModeAsync()
    {
        if (_isBlinkModeActive)
        {
            await StopBlinkAsync();
            return;
        }
        // Blink needs at least two frames in the sequence.
        if (_previewSequenceImages.Count <= 1)
            return;

        _isBlinkModeActive = true;
        // The loop starts only if at least two frames were prepared and blink was not switched off
        // during preparation, which both StopBlinkAsync and a cancelled preload do.
        await PreloadBlinkFramesAsync();
        if (_blinkPreviewFrames.Count > 1 && _isBlinkModeActive)
            StartBlinkLoop();
    }

    private async Task ToggleBlinkStretchModeAsync()
    {
        _blinkStretchMode = _blinkStretchMode == BlinkStretchModePerFrame ? BlinkStretchModeSharedCurrent : BlinkStretchModePerFrame;
        // Dropping the shared range makes the next preload compute it again from the frame shown
        // at that time.
        _blinkSharedStretchRange = null;
        _blinkSharedStretchSourceKey = null;
        // The restart goes through stop and toggle, because ToggleBlinkModeAsync starts blink only
        // when it is inactive.
        if (_isBlinkModeActive)
        {
            await StopBlinkAsync();
            await ToggleBlinkModeAsync();
        }
    }

    private async Task CancelBlinkPreloadAsync()
    {
        // Cancellation only; the preload's finally block switches blink off and clears the partial
        // frames.
        _previewBlinkPreloadCts?.Cancel();
        await Task.CompletedTask;
    }

    private async Task StopBlinkAsync()
    {
        // Stops both the preload and the loop and clears all prepared frames, so the next start
        // prepares them again.
        _previewBlinkPreloadCts?.Cancel();
        _previewBlinkLoopCts?.Cancel();
        _previewBlinkLoopCts = null;
        _isBlinkModeActive = false;
        _isPreloadingBlinkFrames = false;
        _blinkPreviewFrames.Clear();
        _blinkFrameIndex = 0;
        _previewBlinkStatus = null;
        await Task.CompletedTask;
    }

    /// <summary>Renders each frame of the sequence once; in shared mode all use the stretch of the shown frame.</summary>
    private async Task PreloadBlinkFramesAsync()
    {
        // A preload already in progress is cancelled before the new token is created.
        _previewBlinkPreloadCts?.Cancel();
        _previewBlinkPreloadCts = new CancellationTokenSource();
        var token = _previewBlinkPreloadCts.Token;
        // At most MaxBlinkPreviewFrames frames, taken from the start of the sequence.
        var frames = _previewSequenceImages.Take(MaxBlinkPreviewFrames).ToList();
        _blinkPreviewFrames.Clear();
        _preloadedBlinkFrameCount = 0;
        _previewBlinkCandidateCount = frames.Count;
        _isPreloadingBlinkFrames = true;
        _previewBlinkStatus = "Preparing blink frames...";
        StateHasChanged();

        try
        {
            // The shared range is computed only when none exists or when it came from a frame
            // other than the one now shown.
            if (_blinkStretchMode == BlinkStretchModeSharedCurrent && _selectedPreviewImage != null
                && (_blinkSharedStretchRange == null || _blinkSharedStretchSourceKey != _selectedPreviewImage.ReviewKey))
            {
                var (pixels, _, _) = await FitsImageService.ReadRawPixelDataAsync(_selectedPreviewImage.FilePath);
                // The pixels are sorted in a copy, so the array returned by the service keeps its
                // order.
                var sorted = pixels.ToArray();
                Array.Sort(sorted);
                // Black point at the 0.1th percentile, white point at the 99.95th and the median
                // at the middle. With 1,000,000 pixels these are indices 1000, 999500 and 500000;
                // Min keeps the white index inside the array for small images.
                _blinkSharedStretchRange = sorted.Length == 0
                    ? null
                    : (sorted[(int)(sorted.Length * 0.001)], sorted[Math.Min(sorted.Length - 1, (int)(sorted.Length * 0.9995))], sorted[sorted.Length / 2]);
                _blinkSharedStretchSourceKey = _selectedPreviewImage.ReviewKey;
            }

            foreach (var frame in frames)
            {
                if (token.IsCancellationRequested)
                    break;
                byte[] data;
                // In shared mode every frame is stretched with the same black, median and white
                // points, so brightness differences between frames stay visible. In per-frame mode
                // the service stretches each file on its own.
                if (_blinkStretchMode == BlinkStretchModeSharedCurrent && _blinkSharedStretchRange is { } range)
                {
                    var (pixels, width, height) = await FitsImageService.ReadRawPixelDataAsync(frame.FilePath);
                    (data, _, _) = await FitsImageService.GenerateStretchedPreviewFromRawAsync(
                        pixels, width, height, DetailPreviewWidth, DetailPreviewHeight,
                        stretchBlackPoint: range.BlackClip, stretchMedian: range.Median, stretchWhitePoint: range.White);
                }
                else
                {
                    (data, _, _) = await FitsImageService.GenerateStretchedPreviewAsync(frame.FilePath, DetailPreviewWidth, DetailPreviewHeight);
                }
                // Frames are added in sequence order, so prepared frame i belongs to sequence
                // image i, which the blink loop relies on.
                _blinkPreviewFrames.Add(ToImageDataUrl(data));
                _preloadedBlinkFrameCount++;
                _previewBlinkStatus = $"Prepared {_preloadedBlinkFrameCount} of {_previewBlinkCandidateCount} blink frames";
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Blink frames could not be prepared");
            // The error text is shown, but if some frames were already prepared the finally block
            // clears it again.
            _previewBlinkStatus = "Blink frames could not be prepared: " + ex.Message;
        }
        finally
        {
            _isPreloadingBlinkFrames = false;
            // On cancellation blink is switched off and the partial frames are dropped, so
            // ToggleBlinkModeAsync does not start the loop.
            if (token.IsCancellationRequested)
            {
                _previewBlinkStatus = "Blink preparation cancelled.";
                _isBlinkModeActive = false;
                _blinkPreviewFrames.Clear();
            }
            else if (_blinkPreviewFrames.Count > 0)
            {
                _previewBlinkStatus = null;
            }
        }
    }

    /// <summary>
    /// The loop runs on the thread pool. Each tick advances the blink index and mirrors it into the
    /// sequence index and the selected frame, so the dialog's details follow the shown image.
    /// </summary>
    private void StartBlinkLoop()
    {
        _previewBlinkLoopCts?.Cancel();
        _previewBlinkLoopCts = new CancellationTokenSource();
        var token = _previewBlinkLoopCts.Token;
        _ = Task.Run(async () =>
        {
            try
            {
                while (!token.IsCancellationRequested && !_isDisposed)
                {
                    // On cancellation Delay throws OperationCanceledException, which ends the loop
                    // through the empty catch below.
                    await Task.Delay(_previewBlinkIntervalMs, token);
                    if (_blinkPreviewFrames.Count == 0)
                        continue;
                    // Wraps around; with 4 frames index 3 goes to 0.
                    _blinkFrameIndex = (_blinkFrameIndex + 1) % _blinkPreviewFrames.Count;
                    if (_previewSequenceImages.Count > 0)
                    {
                        // Frame i maps to sequence image i because the preload took the first
                        // frames in order; the modulo keeps the index in range.
                        _previewSequenceIndex = _blinkFrameIndex % _previewSequenceImages.Count;
                        _selectedPreviewImage = _previewSequenceImages[_previewSequenceIndex];
                    }
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }, token);
    }

    private static string ToImageDataUrl(byte[] data)
    {
        // Checks the first two bytes of the PNG signature; any other data is labelled JPEG.
        var mime = data.Length > 3 && data[0] == 0x89 && data[1] == 0x50 ? "image/png" : "image/jpeg";
        return $"data:{mime};base64,{Convert.ToBase64String(data)}";
    }

    // ─── Quick inspect ───────────────────────────────────────────────────────

    private void ResetPreviewInspect()
    {
        // Only the displayed crop is reset; the cached raw pixels stay and are reused while the
        // frame key matches.
        _previewInspectImageSource = null;
        _previewInspectStatus = null;
        _isPreviewInspectLoading = false;
        _previewInspectCropWidth = 0;
        _previewInspectCropHeight = 0;
    }

    /// <summary>
    /// The panel shows while a crop is loading, once a crop exists or when there is a status
    /// message.
    /// </summary>
    private bool HasPreviewInspectContent()
        => !string.IsNullOrWhiteSpace(_previewInspectImageSource) || _isPreviewInspectLoading || !string.IsNullOrWhiteSpace(_previewInspectStatus);

    private string GetPreviewInspectPanelStyle()
        => $"width: {PreviewInspectCropSize + 48}px;";

    /// <summary>Cuts a crop around the asked point from the frame's raw pixels and shows it enlarged.</summary>
    private async Task HandleImagePreviewInspectRequestedAsync(ImagePreviewInspectRequest request)
    {
        var pending = _selectedPreviewImage;
        if (pending == null)
            return;
        // Each request bumps the version. Only the latest request applies its crop and clears the
        // loading flag, so a slow earlier crop cannot overwrite a newer one.
        var version = Interlocked.Increment(ref _previewInspectRequestVersion);
        _isPreviewInspectLoading = true;
        _previewInspectStatus = null;
        try
        {
            // Raw pixels are cached per frame key and read again only when the shown frame
            // changes.
            if (_previewInspectRawReviewKey != pending.ReviewKey || _previewInspectRawPixels == null)
            {
                var (pixels, width, height) = await FitsImageService.ReadRawPixelDataAsync(pending.FilePath);
                _previewInspectRawPixels = pixels;
                _previewInspectRawWidth = width;
                _previewInspectRawHeight = height;
                _previewInspectRawReviewKey = pending.ReviewKey;
            }

            // The crop is capped at the frame size, so a frame smaller than PreviewInspectCropSize
            // is cropped whole in that dimension.
            var cropWidth = Math.Min(PreviewInspectCropSize, _previewInspectRawWidth);
            var cropHeight = Math.Min(PreviewInspectCropSize, _previewInspectRawHeight);
            // The normalized point is clamped to 0–1 and scaled to a pixel index. For example 0.5
            // on a width of 4000 gives round(1999.5) = 2000.
            _previewInspectCenterX = (int)Math.Round(Math.Clamp(request.NormalizedX, 0, 1) * (_previewInspectRawWidth - 1));
            _previewInspectCenterY = (int)Math.Round(Math.Clamp(request.NormalizedY, 0, 1) * (_previewInspectRawHeight - 1));
            var crop = await FitsImageService.GeneratePreviewCropFromRawAsync(
                _previewInspectRawPixels!, _previewInspectRawWidth, _previewInspectRawHeight,
                _previewInspectCenterX, _previewInspectCenterY, cropWidth, cropHeight,
                PreviewInspectPreviewSize, PreviewInspectPreviewSize, _previewInspectUsesStretch);
            // A newer request arrived while this crop was being built, so this result is dropped.
            if (version != Interlocked.Read(ref _previewInspectRequestVersion))
                return;
            _previewInspectCropWidth = cropWidth;
            _previewInspectCropHeight = cropHeight;
            _previewInspectImageSource = ToImageDataUrl(crop);
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Inspect crop failed for {File}", pending.FileName);
            _previewInspectStatus = "Inspect failed: " + ex.Message;
        }
        finally
        {
            if (version == Interlocked.Read(ref _previewInspectRequestVersion))
                _isPreviewInspectLoading = false;
        }
    }

    // ─── Field analysis ──────────────────────────────────────────────────────

    private const int ReviewFieldGridSize = 3;

    private static bool ShouldShowReviewFieldAnalysisCard(PendingImageImport pending)
        => !pending.IsCalibrationFrame && (pending.ReviewDetectedStars is { Count: > 0 } || pending.ReviewAnalysisError != null);

    private bool IsReviewFieldAnalysisCollapsed(PendingImageImport pending) => _collapsedFieldAnalysis.Contains(pending.ReviewKey);

    /// <summary>
    /// The error message takes precedence; otherwise the text reports how many stars were found,
    /// counting 0 when none.
    /// </summary>
    private static string GetReviewFieldAnalysisStatusText(PendingImageImport pending)
        => pending.ReviewAnalysisError != null
            ? "Field analysis unavailable: " + pending.ReviewAnalysisError
            : $"Too few stars ({pending.ReviewDetectedStars?.Count ?? 0}) across the field for a curvature map.";

    /// <summary>
    /// Empty input gives null. An even count averages the two middle values; for example {3, 1, 2,
    /// 4} gives (2 + 3) / 2 = 2.5.
    /// </summary>
    private static double? Median(IEnumerable<double> values)
    {
        var sorted = values.OrderBy(v => v).ToList();
        if (sorted.Count == 0)
            return null;
        return sorted.Count % 2 == 1 ? sorted[sorted.Count / 2] : (sorted[sorted.Count / 2 - 1] + sorted[sorted.Count / 2]) / 2.0;
    }

    /// <summary>
    /// Splits the frame into a 3×3 grid and takes the median HFR and eccentricity of the stars in
    /// each cell; centre against corners gives the curvature, left against right the tilt.
    /// </summary>
    private ReviewFieldHeatmap? BuildReviewFieldHeatmap(PendingImageImport pending, ReviewFieldSurfaceValueMode mode)
    {
        var stars = pending.ReviewDetectedStars;
        // Needs at least nine stars, one per cell on average, though a cell can still end up
        // empty, and a positive analysis size.
        if (stars == null || stars.Count < ReviewFieldGridSize * ReviewFieldGridSize
            || pending.ReviewAnalysisWidth is not > 0 || pending.ReviewAnalysisHeight is not > 0)
            return null;

        var width = pending.ReviewAnalysisWidth.Value;
        var height = pending.ReviewAnalysisHeight.Value;
        var cells = new List<ReviewFieldHeatmapCell>();
        for (var row = 0; row < ReviewFieldGridSize; row++)
        {
            for (var column = 0; column < ReviewFieldGridSize; column++)
            {
                // Cell index is floor(x × 3 / width), clamped to 2 so a star on the right or
                // bottom edge lands in the last cell. With width 3000, x = 1500 gives column 1 and
                // x = 2999 gives column 2.
                var inCell = stars.Where(s =>
                    Math.Min(ReviewFieldGridSize - 1, (int)(s.X * ReviewFieldGridSize / width)) == column &&
                    Math.Min(ReviewFieldGridSize - 1, (int)(s.Y * ReviewFieldGridSize / height)) == row).ToList();
                // HFR is taken as half of each star's HFD.
                var hfr = Median(inCell.Select(s => s.Hfd / 2.0));
                // A cell without stars gets null HFR and eccentricity and is left out of every
                // aggregate below.
                var ecc = Median(inCell.Select(s => s.Eccentricity));
                cells.Add(new ReviewFieldHeatmapCell
                {
                    Row = row,
                    Column = column,
                    StarCount = inCell.Count,
                    Hfr = hfr,
                    Eccentricity = ecc,
                    Label = $"{(row == 0 ? "Top" : row == 1 ? "Middle" : "Bottom")} {(column == 0 ? "left" : column == 1 ? "centre" : "right")}",
                    Tooltip = $"{inCell.Count} star(s), HFR {FormatMetric(hfr, "0.00")}, ecc {FormatMetric(ecc, "0.00")}"
                });
            }
        }

        double? Value(ReviewFieldHeatmapCell cell) => mode == ReviewFieldSurfaceValueMode.Hfr ? cell.Hfr : cell.Eccentricity;
        // The centre is the cell at row 1, column 1; the corners are the four cells in neither the
        // middle row nor the middle column.
        var center = cells.First(c => c.Row == 1 && c.Column == 1);
        var corners = cells.Where(c => c.Row != 1 && c.Column != 1).Select(Value).Where(v => v.HasValue).Select(v => v!.Value).ToList();
        var all = cells.Select(Value).Where(v => v.HasValue).Select(v => v!.Value).ToList();
        var left = cells.Where(c => c.Column == 0).Select(Value).Where(v => v.HasValue).Select(v => v!.Value).ToList();
        var right = cells.Where(c => c.Column == 2).Select(Value).Where(v => v.HasValue).Select(v => v!.Value).ToList();
        var centerValue = Value(center);
        // Spread needs at least two cells with values.
        var spread = all.Count > 1 ? all.Max() - all.Min() : (double?)null;
        // Mean of the right column minus mean of the left; for example left 1.8 and right 2.3 give
        // +0.50.
        var bias = left.Count > 0 && right.Count > 0 ? right.Average() - left.Average() : (double?)null;
        // Mean of the corners minus the centre; for example corners 2.4 and centre 1.9 give +0.50
        // px. Missing centre or corners give a dash.
        var curvature = centerValue.HasValue && corners.Count > 0 ? corners.Average() - centerValue.Value : (double?)null;
        var unit = mode == ReviewFieldSurfaceValueMode.Hfr ? " px" : string.Empty;

        return new ReviewFieldHeatmap
        {
            Cells = cells,
            CenterValueLabel = FormatMetric(centerValue, "0.00") + unit,
            CenterSummary = $"Median {GetReviewFieldSurfaceValueModeLabel(mode)} of the centre cell.",
            SpreadLabel = FormatMetric(spread, "0.00") + unit,
            SpreadSummary = "Difference between the best and the worst cell.",
            BiasLabel = bias.HasValue ? bias.Value.ToString("+0.00;-0.00;0.00", CultureInfo.InvariantCulture) + unit : "–",
            BiasSummary = "Right side minus left side; a large value hints at tilt.",
            CurvatureLabel = curvature.HasValue ? curvature.Value.ToString("+0.00;-0.00;0.00", CultureInfo.InvariantCulture) + unit : "–",
            CurvatureSummary = "Corners minus centre; a large value hints at field curvature."
        };
    }

    private string GetReviewFieldHeatmapCellStyle(ReviewFieldHeatmapCell cell, ReviewFieldSurfaceValueMode mode)
    {
        // Cells without a value get a pale grey background.
        var value = mode == ReviewFieldSurfaceValueMode.Hfr ? cell.Hfr : cell.Eccentricity;
        if (!value.HasValue)
            return "background-color: rgba(148,163,184,0.15);";
        // The colour scale spans all cells of a heatmap rebuilt from the selected preview frame,
        // not from the heatmap this cell came from.
        var all = _selectedPreviewImage == null ? null : BuildReviewFieldHeatmap(_selectedPreviewImage, mode);
        var values = all?.Cells.Select(c => mode == ReviewFieldSurfaceValueMode.Hfr ? c.Hfr : c.Eccentricity).Where(v => v.HasValue).Select(v => v!.Value).ToList() ?? new List<double>();
        var min = values.Count > 0 ? values.Min() : value.Value;
        var max = values.Count > 0 ? values.Max() : value.Value;
        // t runs from 0 at the lowest value (green) to 1 at the highest (red); when all values are
        // equal it is 0. At t = 0.5 the colour is red 130 and green 113.
        var t = max - min > 1e-9 ? (value.Value - min) / (max - min) : 0;
        var red = (int)Math.Round(34 + t * (225 - 34));
        var green = (int)Math.Round(197 - t * (197 - 29));
        return $"background-color: rgba({red},{green},94,0.35);";
    }

    private static string GetReviewFieldHeatmapCellPrimaryLabel(ReviewFieldHeatmapCell cell, ReviewFieldSurfaceValueMode mode)
        => mode == ReviewFieldSurfaceValueMode.Hfr ? FormatMetric(cell.Hfr, "0.00") : FormatMetric(cell.Eccentricity, "0.00");

    private static string GetReviewFieldHeatmapCellSecondaryLabel(ReviewFieldHeatmapCell cell, ReviewFieldSurfaceValueMode mode)
        => $"{cell.StarCount} stars";

    private List<ReviewFieldSurfacePlot> GetReviewFieldSurfacePlots(PendingImageImport pending, ReviewFieldHeatmap? heatmap)
    {
        // Without a heatmap there is nothing to plot.
        if (heatmap == null)
            return new();
        // Shows one plot in the current mode unless both plots are switched on.
        if (!_reviewFieldSurfaceShowBothPlots)
            return new() { new ReviewFieldSurfacePlot(GetReviewFieldSurfaceValueModeLabel(_reviewFieldSurfaceValueMode), _reviewFieldSurfaceValueMode, heatmap) };
        var plots = new List<ReviewFieldSurfacePlot>();
        foreach (var mode in new[] { ReviewFieldSurfaceValueMode.Hfr, ReviewFieldSurfaceValueMode.Eccentricity })
        {
            // The heatmap passed in is reused for the current mode, and only the other mode is
            // built, which can yield null and then be left out.
            var modeHeatmap = mode == _reviewFieldSurfaceValueMode ? heatmap : BuildReviewFieldHeatmap(pending, mode);
            if (modeHeatmap != null)
                plots.Add(new ReviewFieldSurfacePlot(GetReviewFieldSurfaceValueModeLabel(mode), mode, modeHeatmap));
        }
        return plots;
    }

    private static string GetReviewFieldSurfacePlotsCssClass(int count)
        => count > 1 ? "image-import-field-surface-plots grid gap-3 md:grid-cols-2" : "image-import-field-surface-plots";

    /// <summary>Draws the cell values as a bar field: one bar per cell, its height the cell's value.</summary>
    private RenderFragment RenderReviewFieldSurfacePlot(ReviewFieldSurfacePlot plot, bool compact) => builder =>
    {
        var values = plot.Heatmap.Cells
            .Select(c => plot.Mode == ReviewFieldSurfaceValueMode.Hfr ? c.Hfr : c.Eccentricity)
            .ToList();
        // Bars are scaled to the largest value. DefaultIfEmpty(1) keeps the maximum defined when
        // every cell is empty.
        var max = values.Where(v => v.HasValue).Select(v => v!.Value).DefaultIfEmpty(1).Max();
        var size = compact ? 150 : 210;
        // Integer division: 210 gives 70 per cell and the compact 150 gives 50.
        var cellSize = size / ReviewFieldGridSize;
        // Sequence numbers are fixed per position in this code, as the Blazor diff expects; the
        // rectangles reuse 9–16 inside the loop and are told apart by SetKey.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "image-import-field-surface-plot");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "text-xs font-semibold text-slate-600");
        builder.AddContent(4, plot.Title);
        builder.CloseElement();
        builder.OpenElement(5, "svg");
        builder.AddAttribute(6, "viewBox", $"0 0 {size} {size}");
        builder.AddAttribute(7, "width", size);
        builder.AddAttribute(8, "height", size);
        for (var i = 0; i < plot.Heatmap.Cells.Count; i++)
        {
            var cell = plot.Heatmap.Cells[i];
            var value = values[i];
            // Bar height is value / max × (cellSize − 6); for example 1.5 of a maximum 3 with
            // cellSize 70 gives 32.
            var barHeight = value.HasValue && max > 0 ? (int)Math.Round(value.Value / max * (cellSize - 6)) : 0;
            builder.OpenElement(9, "rect");
            builder.SetKey(i);
            builder.AddAttribute(10, "x", cell.Column * cellSize + 3);
            // Bars are bottom-aligned inside their cell with a 3-pixel margin on each side.
            builder.AddAttribute(11, "y", cell.Row * cellSize + (cellSize - 3 - barHeight));
            builder.AddAttribute(12, "width", cellSize - 6);
            builder.AddAttribute(13, "height", barHeight);
            // The mesh setting only changes the bar opacity.
            builder.AddAttribute(14, "fill", _reviewFieldSurfaceShowMesh ? "rgba(14,165,233,0.55)" : "rgba(14,165,233,0.25)");
            // The exact value is shown as a hover title only when point values are switched on.
            if (_reviewFieldSurfaceShowPointValues && value.HasValue)
            {
                builder.OpenElement(15, "title");
                builder.AddContent(16, value.Value.ToString("0.00", CultureInfo.InvariantCulture));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // The guide is a horizontal line along the bottom edge.
        if (_reviewFieldSurfaceShowCurvatureGuide)
        {
            builder.OpenElement(17, "line");
            builder.AddAttribute(18, "x1", 0);
            builder.AddAttribute(19, "y1", size - 1);
            builder.AddAttribute(20, "x2", size);
            builder.AddAttribute(21, "y2", size - 1);
            builder.AddAttribute(22, "stroke", "rgba(100,116,139,0.6)");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    };

    private void ToggleReviewFieldSurfaceSettings() => _reviewFieldSurfaceSettingsOpen = !_reviewFieldSurfaceSettingsOpen;

    /// <summary>
    /// Flips between the two value modes.
    /// </summary>
    private void ToggleReviewFieldSurfaceValueMode()
        => _reviewFieldSurfaceValueMode = _reviewFieldSurfaceValueMode == ReviewFieldSurfaceValueMode.Hfr
            ? ReviewFieldSurfaceValueMode.Eccentricity
            : ReviewFieldSurfaceValueMode.Hfr;

    private string GetReviewFieldSurfaceValueModeLabel() => GetReviewFieldSurfaceValueModeLabel(_reviewFieldSurfaceValueMode);

    private static string GetReviewFieldSurfaceValueModeLabel(ReviewFieldSurfaceValueMode mode)
        => mode == ReviewFieldSurfaceValueMode.Hfr ? "HFR" : "Eccentricity";
}
