/*
 * Declares the dashboard's view-mode enums and two async helpers for the focused library row. The
 * first helper gathers FITS headers, a plate-solve summary, a star-field curvature heatmap and an
 * optional preferred-versus-original pixel comparison for one row. It caches the result in
 * _focusedLibraryDiagnostics and raises _isFocusedLibraryDiagnosticsLoading while it works.
 * Renders are requested through InvokeAsync(StateHasChanged) before and after the work so the
 * loading state shows. The second helper picks a host-relative position for a floating inspect
 * panel near the pointer and writes it to _libraryPreviewInspectPanelLeft and
 * _libraryPreviewInspectPanelTop.
 */
using Blazor.Model;
using Blazor.Model.AImage;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Services;
using Cropper.Blazor.Components;
using Cropper.Blazor.Extensions;
using Cropper.Blazor.Models;
using Cropper.Blazor.Services;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Microsoft.IdentityModel.Tokens;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.DataForm;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Notifications;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Schedule;
using Syncfusion.Blazor.SplitButtons;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Lists;
using Blazored.FluentValidation;
using System.IO;
using System.Web;

namespace Blazor.UI.RCL.Components.Pages.AImage
{
    public partial class ImagesDashboard : ApplicationComponentBase
    {
        #region Private Types
        protected enum ImagesDashboardWorkspaceTab
        {
            Import,
            Library,
            CloudService
        }

        protected enum LibraryContentMode
        {
            Lights,
            Masters
        }

        protected enum LocalCalibrationGroupMode
        {
            None,
            Equipment,
            FrameType,
            Filter,
            Status
        }

        protected enum GroupMode
        {
            None,
            Target,
            TargetAndGoal,
            Filter,
            Grade,
            Night,
            Acceptance,
            Camera,
        }

        protected enum SortMode
        {
            Newest,
            Oldest,
            Target,
            Grade,
            Hfr,
            Filter,
            Camera,
        }

        protected enum LibrarySourceFilter
        {
            All,
            LocalOnly,
            CloudBacked,
            CloudOnly,
            MissingLocal
        }

        protected enum LibraryReviewMode
        {
            Classic,
            Grading,
            Compact
        }

        /// <summary>
        /// Values are powers of two so several sections can be combined with bitwise OR, e.g. Image
        /// | Metrics is 5, while None (0) means no section is selected.
        /// </summary>
        [Flags]
        protected enum LibraryDetailReviewSection
        {
            None = 0,
            Image = 1,
            Curvature = 2,
            Metrics = 4,
            PlateSolve = 8,
            Compare = 16,
            Manage = 32
        }
        #endregion

        /// <summary>
        /// Builds diagnostics for the row and caches them under the row's selection id. A repeat
        /// call for the id already cached returns at once unless forceReload is true.
        /// </summary>
        private async Task RefreshFocusedLibraryDiagnosticsAsync(Row? row, bool forceReload = false)
        {
            var rowId = ResolveLibrarySelectionId(row);

            // Skipping on a matching cached RowId avoids reading and analysing the same file again
            // each time the same row regains focus.
            if (!forceReload
                && _focusedLibraryDiagnostics?.RowId == rowId)
            {
                return;
            }

            // The flag is set and a render requested before any awaited file work so the loading
            // state can appear, and the finally block always clears it.
            _isFocusedLibraryDiagnosticsLoading = true;
            await InvokeAsync(StateHasChanged);

            try
            {
                var diagnostics = new LibraryFocusedDiagnostics
                {
                    RowId = rowId
                };

                // Headers, plate solve and star analysis run only when the resolved source path is
                // non-blank and exists on disk; otherwise both summaries get placeholder text.
                var sourcePath = await EnsureFocusedLibraryReviewSourcePathAsync(row);

                if (!string.IsNullOrWhiteSpace(sourcePath)
                    && File.Exists(sourcePath))
                {
                    diagnostics.Headers = await FitsMetadataService.ReadEmbeddedHeadersAsync(sourcePath);
                    diagnostics.PlateSolve = BuildLibraryPlateSolveSummary(diagnostics.Headers, row);

                    var (pixelData, width, height) = await FitsImageService.ReadRawPixelDataAsync(sourcePath);

                    // Star analysis needs non-empty pixels and positive dimensions, otherwise a
                    // curvature summary explaining the unreadable data is stored instead.
                    if (pixelData.Length > 0 && width > 0 && height > 0)
                    {
                        var analysis = await AstroImageAnalyzerService.AnalyzeImageForReviewAsync(
                            pixelData,
                            width,
                            height,
                            sigma: 3.0);

                        // The same detected stars feed both the heatmap and the stored star list,
                        // and the decoded width and height are recorded with them as the source
                        // dimensions.
                        diagnostics.Curvature = BuildLibraryCurvatureHeatmap(analysis.DetectedStars, width, height);
                        diagnostics.DetectedStars = analysis.DetectedStars;
                        diagnostics.DetectedStarsSourceWidth = width;
                        diagnostics.DetectedStarsSourceHeight = height;
                    }
                    else
                    {
                        diagnostics.Curvature = new ReviewFieldHeatmapSummary
                        {
                            CenterSummary = "No field analysis available yet.",
                            SpreadSummary = "No readable pixel data was available from the local file.",
                            CurvatureSummary = "No readable pixel data was available from the local file."
                        };
                    }
                }
                else
                {
                    // Succeeded stays null rather than true or false, so the summary shows the
                    // solve as not attempted instead of passed or failed.
                    diagnostics.PlateSolve = new LibraryPlateSolveSummary
                    {
                        Succeeded = null,
                        Label = "Source unavailable",
                        Message = "Plate solve and curvature tools require a local file or full-quality cloud source."
                    };
                    diagnostics.Curvature = new ReviewFieldHeatmapSummary
                    {
                        CenterSummary = "No source file available yet.",
                        SpreadSummary = "No source file available yet.",
                        CurvatureSummary = "No source file available yet."
                    };
                }

                // Comparison data is loaded only when an original variant can be offered and both
                // variant paths resolve to existing files. The two paths must also differ, and any
                // failed check leaves the compare fields at their defaults.
                if (CanOfferLibraryOriginalVariant(row)
                    && TryGetLibraryPreviewVariantPaths(row, out var preferredComparePath, out var originalComparePath)
                    && !string.IsNullOrWhiteSpace(preferredComparePath)
                    && File.Exists(preferredComparePath)
                    && !string.IsNullOrWhiteSpace(originalComparePath)
                    && File.Exists(originalComparePath)
                    && !PathsEqual(preferredComparePath, originalComparePath))
                {
                    var (preferredPixels, preferredHeight, preferredWidth) = await FitsImageService.ReadRawPixelDataAsync(preferredComparePath);
                    var (originalPixels, originalHeight, originalWidth) = await FitsImageService.ReadRawPixelDataAsync(originalComparePath);

                    // Both decodes must be non-empty and agree on both returned dimensions,
                    // otherwise nothing is stored for the comparison.
                    if (preferredPixels.Length > 0
                        && originalPixels.Length > 0
                        && preferredHeight == originalHeight
                        && preferredWidth == originalWidth
                        && preferredHeight > 0
                        && preferredWidth > 0)
                    {
                        diagnostics.PreferredComparePixelData = preferredPixels;
                        diagnostics.OriginalComparePixelData = originalPixels;
                        diagnostics.CompareWidth = preferredHeight;
                        diagnostics.CompareHeight = preferredWidth;
                        // Each identity joins the file name with the two decoded dimensions in
                        // tuple order, e.g. "a.fits" decoded as 3000 and 2000 gives
                        // "a.fits:3000x2000".
                        diagnostics.PreferredCompareIdentity = $"{Path.GetFileName(preferredComparePath)}:{preferredHeight}x{preferredWidth}";
                        diagnostics.OriginalCompareIdentity = $"{Path.GetFileName(originalComparePath)}:{originalHeight}x{originalWidth}";
                    }
                }

                // Another row may have been focused during the awaits. Results are kept only if
                // the focused row, or the passed row when none is focused, still resolves to the
                // same id, so an outdated load never overwrites the current row's diagnostics.
                if (ResolveLibrarySelectionId(GetFocusedLibraryRow() ?? row) == rowId)
                {
                    _focusedLibraryDiagnostics = diagnostics;
                }
            }
            catch (Exception ex)
            {
                // On failure the result is a minimal object holding only the exception message
                // under the plate-solve summary. It still carries RowId, so a later call for the
                // same row without forceReload returns early instead of retrying.
                Logger.LogWarning(ex, "Failed to load focused library diagnostics for {RowId}", rowId);

                if (ResolveLibrarySelectionId(GetFocusedLibraryRow() ?? row) == rowId)
                {
                    _focusedLibraryDiagnostics = new LibraryFocusedDiagnostics
                    {
                        RowId = rowId,
                        PlateSolve = new LibraryPlateSolveSummary
                        {
                            Succeeded = null,
                            Label = "Diagnostics unavailable",
                            Message = ex.Message
                        }
                    };
                }
            }
            finally
            {
                // Runs after success and failure alike, so the loading indicator cannot stay stuck
                // on.
                _isFocusedLibraryDiagnosticsLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Positions the inspect panel, in host-relative coordinates, beside the pointer without
        /// covering it while keeping it inside the host with a margin. Any exception, including a
        /// failed JS call, is logged at debug level and leaves the previous position untouched.
        /// </summary>
        private async Task RefreshLibraryPreviewInspectPanelPlacementAsync(
            ElementRect? hostRect,
            ElementRect? panelRect,
            double clientX,
            double clientY)
        {
            try
            {
                // Without a caller-supplied host rectangle, it is measured by the getElementRect
                // JS function on the host element reference. A null or zero-sized result ends the
                // method without moving the panel.
                if (hostRect is null)
                {
                    hostRect = await JSRuntime.InvokeAsync<ElementRect?>(
                        "getElementRect",
                        _libraryPreviewInspectHostRef);
                }

                if (hostRect is null ||
                    hostRect.Width <= 0 ||
                    hostRect.Height <= 0)
                {
                    return;
                }

                const double margin = 10d;
                const double pointerGap = 18d;
                const double fallbackPanelWidth = 248d;
                const double fallbackPanelHeight = 320d;
                const double pointerPadding = 32d;
                const double containmentShiftPenalty = 2d;
                const double overlapPenaltyMultiplier = 1000d;

                // A missing or zero-sized panel measurement falls back to 248 by 320 so that a
                // position can still be computed.
                var panelWidth = panelRect is not null && panelRect.Width > 0
                    ? panelRect.Width
                    : fallbackPanelWidth;
                var panelHeight = panelRect is not null && panelRect.Height > 0
                    ? panelRect.Height
                    : fallbackPanelHeight;
                // Pointer client coordinates become offsets from the host's top-left corner, the
                // same space the stored panel position uses.
                var pointerOffsetX = clientX - hostRect.Left;
                var pointerOffsetY = clientY - hostRect.Top;

                // These are the largest positions that still leave a 10-unit margin on the far
                // side. Math.Max keeps them at least at the margin, e.g. a 200-wide host and a
                // 248-wide panel give max(10, -58) = 10.
                var maxLeft = Math.Max(margin, hostRect.Width - panelWidth - margin);
                var maxTop = Math.Max(margin, hostRect.Height - panelHeight - margin);

                // Each candidate edge sits 18 units from the pointer on one side, e.g. a pointer
                // at x = 100 with a 248-wide panel gives 118 for right and -166 for left.
                var rightCandidate = pointerOffsetX + pointerGap;
                var leftCandidate = pointerOffsetX - panelWidth - pointerGap;
                var bottomCandidate = pointerOffsetY + pointerGap;
                var topCandidate = pointerOffsetY - panelHeight - pointerGap;

                // Right is preferred when it fits or when the pointer is in the host's left half,
                // and below is chosen the same way vertically. The opposite side becomes the
                // alternate.
                var placeRight = rightCandidate <= maxLeft
                    || pointerOffsetX < (hostRect.Width / 2.0);
                var placeBelow = bottomCandidate <= maxTop
                    || pointerOffsetY < (hostRect.Height / 2.0);

                var preferredLeft = placeRight ? rightCandidate : leftCandidate;
                var alternateLeft = placeRight ? leftCandidate : rightCandidate;
                var preferredTop = placeBelow ? bottomCandidate : topCandidate;
                var alternateTop = placeBelow ? topCandidate : bottomCandidate;

                // Order matters, because the first acceptable entry wins: both preferred sides
                // first, then flipping only vertically, then only horizontally, then both.
                var candidates = new[]
                {
                    (Left: preferredLeft, Top: preferredTop),
                    (Left: preferredLeft, Top: alternateTop),
                    (Left: alternateLeft, Top: preferredTop),
                    (Left: alternateLeft, Top: alternateTop)
                };

                // First pass: the first candidate lying fully within the margins and not
                // overlapping the 32-unit padded zone around the pointer is used unchanged.
                foreach (var candidate in candidates)
                {
                    if (candidate.Left < margin
                        || candidate.Left > maxLeft
                        || candidate.Top < margin
                        || candidate.Top > maxTop)
                    {
                        continue;
                    }

                    if (GetPointerOverlapArea(
                            candidate.Left,
                            candidate.Top,
                            panelWidth,
                            panelHeight,
                            pointerOffsetX,
                            pointerOffsetY,
                            pointerPadding) <= 0)
                    {
                        _libraryPreviewInspectPanelLeft = candidate.Left;
                        _libraryPreviewInspectPanelTop = candidate.Top;
                        return;
                    }
                }

                // Reached only when no candidate fits as is. Each candidate is clamped into range
                // and scored by GetPointerDistanceScore plus twice its clamping shift, e.g. a
                // 20-unit horizontal shift adds 40.
                double? bestScore = null;
                (double Left, double Top) bestCandidate = default;
                double? bestContainedScore = null;
                (double Left, double Top) bestContainedCandidate = default;

                foreach (var candidate in candidates)
                {
                    var containedLeft = Math.Clamp(candidate.Left, margin, maxLeft);
                    var containedTop = Math.Clamp(candidate.Top, margin, maxTop);
                    var overlapArea = GetPointerOverlapArea(
                        containedLeft,
                        containedTop,
                        panelWidth,
                        panelHeight,
                        pointerOffsetX,
                        pointerOffsetY,
                        pointerPadding);
                    var deltaX = Math.Abs(containedLeft - candidate.Left);
                    var deltaY = Math.Abs(containedTop - candidate.Top);
                    var score = GetPointerDistanceScore(
                        containedLeft,
                        containedTop,
                        panelWidth,
                        panelHeight,
                        pointerOffsetX,
                        pointerOffsetY) + (deltaX + deltaY) * containmentShiftPenalty;

                    // Clamped positions clear of the pointer zone are tracked apart from
                    // overlapping ones and, when any exists, one of them is chosen over every
                    // overlapping candidate.
                    if (overlapArea <= 0)
                    {
                        if (!bestScore.HasValue || score < bestScore.Value)
                        {
                            bestScore = score;
                            bestCandidate = (containedLeft, containedTop);
                        }

                        continue;
                    }

                    // Multiplying overlap by 1000 makes less overlap dominate the choice, with
                    // distance only settling close cases, e.g. 10 square units of overlap adds
                    // 10000.
                    var effectiveScore = overlapArea * overlapPenaltyMultiplier + score;
                    if (!bestContainedScore.HasValue || effectiveScore < bestContainedScore.Value)
                    {
                        bestContainedScore = effectiveScore;
                        bestContainedCandidate = (containedLeft, containedTop);
                    }
                }

                // Each of the four candidates updates one of the two bests, so when no clear
                // position exists, the least-penalised overlapping candidate is guaranteed to be
                // set.
                if (bestScore.HasValue)
                {
                    _libraryPreviewInspectPanelLeft = bestCandidate.Left;
                    _libraryPreviewInspectPanelTop = bestCandidate.Top;
                    return;
                }

                _libraryPreviewInspectPanelLeft = bestContainedCandidate.Left;
                _libraryPreviewInspectPanelTop = bestContainedCandidate.Top;
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex, "Unable to reposition library preview inspect panel");
            }
        }
    }
}
