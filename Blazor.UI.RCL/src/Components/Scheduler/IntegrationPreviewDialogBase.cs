/*
 * Holds the state and logic that the two captured-image dialogs share for cloud integration
 * previews. This covers listing a target's saved previews by goal, choosing a primary and a
 * comparison preview, and building and sending a new preview request. Derived dialogs supply the
 * selected goal, the candidate captures, a logger, time conversion, and how previews are loaded
 * and selected; the last two are called after a request succeeds. The builder narrows candidates
 * to accepted cloud captures of the goal at or above a minimum grade, orders them by grade and
 * then time, and takes the requested count. The bound value properties normalise input before it
 * reaches the fields the request reads.
 */
using System.Globalization;
using Blazor.Services.Api.CloudStorage.Interfaces;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.CloudStorage;
using Shared.Model.DTO.Scheduler;
using static Blazor.UI.RCL.Components.Scheduler.IntegrationPreviewLabels;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// The cloud integration previews of one target as both captured-image dialogs
/// (CapturedImagesDialog and ViewCapturedImagesDialog) show them: the saved previews, their
/// comparison and the builder that requests a new one from the accepted frames.
/// </summary>
public abstract class IntegrationPreviewDialogBase : ApplicationComponentBase
{
    /// <summary>The backend keeps at most this many saved previews per imaging goal.</summary>
    private protected const int MaxIntegrationPreviewsPerGoal = 5;

    [Inject] private protected ICloudStorageApiService CloudStorageService { get; set; } = default!;
    [Inject] private protected Blazor.Model.SessionData.SessionData SessionData { get; set; } = default!;

    [Parameter] public Guid TargetId { get; set; }

    #region State

    /// <summary>
    /// Holds every preview loaded for the target across all goals; narrowing by goal happens when
    /// the list is read.
    /// </summary>
    private protected List<IntegrationPreviewDto> _integrationPreviews = new();
    private protected bool _loadingIntegrationPreviews;
    private protected bool _loadingIntegrationPreviewSource;
    private protected bool _requestingIntegrationPreview;
    private protected bool _cancelingIntegrationPreview;
    private protected bool _deletingIntegrationPreview;
    private protected bool _integrationPreviewBuilderExpanded;
    /// <summary>
    /// The primary preview being viewed, which must be set before any comparison is possible.
    /// </summary>
    private protected Guid? _selectedIntegrationPreviewId;
    private protected Guid? _comparisonIntegrationPreviewId;
    private protected IntegrationPreviewLinearDataDto? _integrationPreviewLinearData;
    private protected IntegrationPreviewLinearDataDto? _integrationPreviewComparisonLinearData;
    private protected string? _integrationPreviewImageDataUrl;
    private protected string? _integrationPreviewStatus;
    /// <summary>
    /// Ids of previews whose detail rows are open.
    /// </summary>
    private protected readonly HashSet<Guid> _expandedIntegrationPreviewIds = new();

    /// <summary>
    /// Blank means no minimum grade, and any non-integer text is likewise ignored by the builder.
    /// </summary>
    private protected string _integrationPreviewMinimumGrade = string.Empty;
    /// <summary>
    /// Zero or less means every eligible capture is used.
    /// </summary>
    private protected int _integrationPreviewRequestedFrameCount;
    private protected string _integrationPreviewScalePercent = "25";
    private protected string _integrationPreviewCalibrationMode = "auto";
    private protected string _integrationPreviewRejectionMethod = "sigmaClip";
    private protected double _integrationPreviewSigmaClipSigma = 3.0;

    /// <summary>
    /// A null value from a binding becomes empty, which means no minimum grade.
    /// </summary>
    private protected string IntegrationPreviewMinimumGradeValue { get => _integrationPreviewMinimumGrade; set => _integrationPreviewMinimumGrade = value ?? string.Empty; }
    /// <summary>
    /// Negative counts become 0, which the builder treats as all eligible frames.
    /// </summary>
    private protected int IntegrationPreviewRequestedFrameCountValue { get => _integrationPreviewRequestedFrameCount; set => _integrationPreviewRequestedFrameCount = Math.Max(0, value); }
    private protected string IntegrationPreviewScalePercentValue { get => _integrationPreviewScalePercent; set => _integrationPreviewScalePercent = value ?? "25"; }
    private protected string IntegrationPreviewCalibrationModeValue { get => _integrationPreviewCalibrationMode; set => _integrationPreviewCalibrationMode = value ?? "auto"; }
    /// <summary>
    /// A null method becomes "none", unlike the "sigmaClip" default the field starts with.
    /// </summary>
    private protected string IntegrationPreviewRejectionMethodValue { get => _integrationPreviewRejectionMethod; set => _integrationPreviewRejectionMethod = value ?? "none"; }
    /// <summary>
    /// Sigma is held between 1 and 5, so 7 becomes 5 and 0.5 becomes 1.
    /// </summary>
    private protected double IntegrationPreviewSigmaClipSigmaValue { get => _integrationPreviewSigmaClipSigma; set => _integrationPreviewSigmaClipSigma = Math.Clamp(value, 1, 5); }

    #endregion

    #region What each dialog supplies

    /// <summary>The imaging goal the previews and the builder are narrowed to; null for all goals.</summary>
    private protected abstract Guid? SelectedIntegrationGoalId { get; }

    /// <summary>The target's captures as the dialog holds them, before the builder narrows them.</summary>
    private protected abstract IEnumerable<CapturedImageDto> IntegrationPreviewCandidateCaptures { get; }

    private protected abstract ILogger IntegrationPreviewLogger { get; }

    private protected abstract DateTime ToDisplayTime(DateTime inputTime);

    private protected abstract Task LoadIntegrationPreviewsAsync(bool preserveSelection);

    private protected abstract Task SelectIntegrationPreviewAsync(Guid? previewId, bool preserveCurrentSource);

    #endregion

    #region Integration previews: selection and comparison

    /// <summary>
    /// With no goal selected, every preview is listed; either way the newest request comes first.
    /// </summary>
    private protected List<IntegrationPreviewDto> GetSelectedGoalIntegrationPreviews()
        => _integrationPreviews
            .Where(preview => SelectedIntegrationGoalId is not { } goalId || preview.ImagingGoalId == goalId)
            .OrderByDescending(preview => preview.RequestedUtc)
            .ToList();

    private protected List<IntegrationPreviewDto> GetComparableIntegrationPreviews() => GetSelectedGoalIntegrationPreviews();

    /// <summary>
    /// Looks up the comparison among all loaded previews, not only those of the selected goal.
    /// </summary>
    private protected IntegrationPreviewDto? GetComparisonIntegrationPreview()
        => _comparisonIntegrationPreviewId.HasValue ? _integrationPreviews.FirstOrDefault(preview => preview.Id == _comparisonIntegrationPreviewId.Value) : null;

    private protected string GetComparisonIntegrationPreviewStatus()
    {
        var comparison = GetComparisonIntegrationPreview();
        if (comparison == null)
        {
            return "No comparison selected.";
        }

        // A chosen comparison without linear data reports the data as not loaded rather than
        // claiming a comparison.
        return _integrationPreviewComparisonLinearData == null
            ? "Comparison preview data is not loaded."
            : $"Comparing with {GetIntegrationPreviewCompareLabel(comparison)}.";
    }

    private protected bool IsSelectedIntegrationPreview(IntegrationPreviewDto preview) => _selectedIntegrationPreviewId == preview.Id;

    private protected bool IsIntegrationPreviewDetailsExpanded(Guid previewId) => _expandedIntegrationPreviewIds.Contains(previewId);

    private protected void ToggleIntegrationPreviewDetails(Guid previewId)
    {
        // Remove returns false for an id that is not present, so a closed row opens and an open
        // row closes.
        if (!_expandedIntegrationPreviewIds.Remove(previewId))
        {
            _expandedIntegrationPreviewIds.Add(previewId);
        }
    }

    /// <summary>
    /// Only succeeded previews can be compared, and only once a primary is selected.
    /// </summary>
    private protected bool CanCompareIntegrationPreview(IntegrationPreviewDto preview)
        => IsSucceeded(preview) && _selectedIntegrationPreviewId.HasValue;

    private protected string GetIntegrationPreviewCompareButtonClass(IntegrationPreviewDto preview)
        => _comparisonIntegrationPreviewId == preview.Id ? "am-action-btn am-action-btn--active" : "am-action-btn";

    /// <summary>
    /// The primary preview is labelled as such, the current comparison offers to stop, and every
    /// other preview offers to compare.
    /// </summary>
    private protected string GetIntegrationPreviewCompareButtonLabel(IntegrationPreviewDto preview)
        => IsSelectedIntegrationPreview(preview) ? "Primary" : _comparisonIntegrationPreviewId == preview.Id ? "Stop compare" : "Compare";

    #endregion

    #region Integration previews: builder

    private protected List<CapturedImageDto> GetEligibleIntegrationPreviewCaptures()
    {
        var goalId = SelectedIntegrationGoalId;
        // The minimum grade is parsed again on each call, and text that is not an integer means no
        // minimum.
        int? minimumGrade = int.TryParse(_integrationPreviewMinimumGrade, out var grade) ? grade : null;
        // Captures must be accepted and available in the cloud. An ungraded capture counts as
        // grade 0, so any minimum above 0 excludes it.
        return IntegrationPreviewCandidateCaptures
            .Where(image => image.IsAccepted && image.IsCloudAvailable)
            .Where(image => !goalId.HasValue || image.ImagingGoalId == goalId)
            .Where(image => !minimumGrade.HasValue || (image.GradeScore ?? 0) >= minimumGrade.Value)
            .ToList();
    }

    private protected int GetEligibleIntegrationPreviewCount() => GetEligibleIntegrationPreviewCaptures().Count;

    private protected int GetResolvedIntegrationPreviewFrameCount()
    {
        var eligible = GetEligibleIntegrationPreviewCount();
        // With 12 eligible captures, 20 requested gives 12 and 0 requested also gives all 12.
        return _integrationPreviewRequestedFrameCount <= 0 ? eligible : Math.Min(_integrationPreviewRequestedFrameCount, eligible);
    }

    /// <summary>The frames a request would use: the best graded first, newest on ties.</summary>
    private protected List<CapturedImageDto> GetResolvedIntegrationPreviewCaptures()
        => GetEligibleIntegrationPreviewCaptures()
            .OrderByDescending(image => image.GradeScore ?? 0)
            .ThenByDescending(image => image.CapturedAt)
            .Take(GetResolvedIntegrationPreviewFrameCount())
            .ToList();

    private protected bool HasPaidCloudPreviewAccess() => SubscriptionFeatureAccess.HasPaidAccess(SessionData.CurrentUserSubscription);

    /// <summary>
    /// The per-goal cap applies only when a goal is selected; with all goals shown, no limit is
    /// enforced here.
    /// </summary>
    private protected bool HasReachedIntegrationPreviewLimit()
        => SelectedIntegrationGoalId.HasValue && GetSelectedGoalIntegrationPreviews().Count >= MaxIntegrationPreviewsPerGoal;

    /// <summary>
    /// Parses with the invariant culture, clamps to 1-100, and falls back to 25 for anything
    /// unparsable: "150" gives 100 and "abc" gives 25.
    /// </summary>
    private protected int ParseIntegrationPreviewScalePercent()
        => int.TryParse(_integrationPreviewScalePercent, NumberStyles.Integer, CultureInfo.InvariantCulture, out var scale) ? Math.Clamp(scale, 1, 100) : 25;

    private protected string GetIntegrationPreviewCalibrationAvailabilityText()
        => "Matching dark and flat masters from the cloud calibration library are applied when available.";

    private protected string GetSelectedIntegrationPreviewAverageGradeText()
    {
        // Ungraded captures are left out of the average, and with none graded the text is a dash.
        // Grades 6, 7 and 9 give "7.3".
        var grades = GetResolvedIntegrationPreviewCaptures().Where(image => image.GradeScore.HasValue).Select(image => image.GradeScore!.Value).ToList();
        return grades.Count == 0 ? "-" : grades.Average().ToString("0.#", CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Sums the exposure of the frames a request would use, not of every eligible capture.
    /// </summary>
    private protected string GetSelectedIntegrationPreviewExposureText()
        => ImageDisplayHelpers.FormatIntegrationTime(GetResolvedIntegrationPreviewCaptures().Sum(image => image.ExposureTimeSeconds));

    /// <summary>
    /// Estimated from the seconds per frame of this target's finished previews; unknown until one
    /// has finished.
    /// </summary>
    private protected string GetIntegrationPreviewEstimateText()
    {
        // Only succeeded previews with both timestamps and at least one used frame count, so the
        // division below never divides by zero.
        var finished = _integrationPreviews
            .Where(preview => IsSucceeded(preview) && preview.StartedUtc.HasValue && preview.CompletedUtc.HasValue && preview.UsedCaptureCount > 0)
            .ToList();
        if (finished.Count == 0)
        {
            return "Unknown";
        }

        // Each preview contributes its own seconds per frame and these are averaged. For example,
        // 120 s over 40 frames and 300 s over 60 frames give 3 and 5, so 4 s per frame.
        var secondsPerFrame = finished.Average(preview => (preview.CompletedUtc!.Value - preview.StartedUtc!.Value).TotalSeconds / preview.UsedCaptureCount);
        var seconds = secondsPerFrame * GetResolvedIntegrationPreviewFrameCount();
        // At 4 s per frame, 10 frames give "~40s" and 30 frames give 120 s, shown as "~2 min".
        // Minutes round up, so 125 s shows as "~3 min".
        return seconds < 60 ? $"~{Math.Ceiling(seconds):0}s" : $"~{Math.Ceiling(seconds / 60):0} min";
    }

    private protected async Task RequestIntegrationPreviewAsync()
    {
        var captures = GetResolvedIntegrationPreviewCaptures();
        // Nothing to integrate, or a goal already at its cap, returns silently without a status
        // message.
        if (captures.Count == 0 || HasReachedIntegrationPreviewLimit())
        {
            return;
        }

        _requestingIntegrationPreview = true;
        // Clearing the status first keeps an error from an earlier request from lingering.
        _integrationPreviewStatus = null;
        try
        {
            int? minimumGrade = int.TryParse(_integrationPreviewMinimumGrade, out var grade) ? grade : null;
            // The request names the exact frames and caps the count to them, so the backend
            // integrates the frames the builder showed. Sigma is sent only for sigma clipping,
            // matched ignoring case.
            var result = await CloudStorageService.RequestIntegrationPreviewAsync(new RequestIntegrationPreviewDto
            {
                ScheduledTargetId = TargetId,
                ImagingGoalId = SelectedIntegrationGoalId,
                AcceptedOnly = true,
                MinimumGradeScore = minimumGrade,
                MaxFrameCount = captures.Count,
                PreviewScalePercent = ParseIntegrationPreviewScalePercent(),
                RejectionMethod = _integrationPreviewRejectionMethod,
                SigmaClipSigma = string.Equals(_integrationPreviewRejectionMethod, "sigmaClip", StringComparison.OrdinalIgnoreCase) ? _integrationPreviewSigmaClipSigma : null,
                IncludedCapturedImageIds = captures.Select(image => image.Id).ToList(),
                CalibrationMode = _integrationPreviewCalibrationMode
            });
            // Previews are reloaded without preserving the selection, and the new preview is then
            // selected when its id came back.
            await LoadIntegrationPreviewsAsync(false);
            if (result.IntegrationPreviewId.HasValue)
            {
                await SelectIntegrationPreviewAsync(result.IntegrationPreviewId.Value, false);
            }
        }
        catch (Exception ex)
        {
            IntegrationPreviewLogger.LogWarning(ex, "Failed to request integration preview for target {TargetId}", TargetId);
            // The exception message becomes the visible status, and the busy flag is reset in
            // finally either way.
            _integrationPreviewStatus = ex.Message;
        }
        finally
        {
            _requestingIntegrationPreview = false;
        }
    }

    #endregion

    #region Integration previews: labels

    /// <summary>
    /// The stored time is marked as UTC before display conversion, so a value of unspecified kind
    /// is not treated as local time.
    /// </summary>
    private protected string FormatIntegrationPreviewTimestamp(DateTime? utc)
        => utc.HasValue ? ToDisplayTime(DateTime.SpecifyKind(utc.Value, DateTimeKind.Utc)).ToString("MMM dd HH:mm", CultureInfo.CurrentCulture) : "-";

    /// <summary>
    /// The label falls back from filter name to goal label to "All filters".
    /// </summary>
    private protected static string GetIntegrationPreviewCompactSummary(IntegrationPreviewDto preview)
        => $"{preview.FilterName ?? preview.ImagingGoalLabel ?? "All filters"} · {preview.UsedCaptureCount} frames · {ImageDisplayHelpers.FormatIntegrationTime(preview.TotalExposureSeconds)} · {preview.PreviewScalePercent}%";

    private protected string GetIntegrationPreviewCompareLabel(IntegrationPreviewDto? preview)
        => preview == null ? "Compare" : $"{preview.UsedCaptureCount} frames · {FormatIntegrationPreviewTimestamp(preview.RequestedUtc)}";

    private protected static string? GetIntegrationPreviewCompareSubLabel(IntegrationPreviewDto? preview)
        => preview == null ? null : $"{ImageDisplayHelpers.FormatIntegrationTime(preview.TotalExposureSeconds)} · {preview.PreviewScalePercent}%";

    #endregion
}
