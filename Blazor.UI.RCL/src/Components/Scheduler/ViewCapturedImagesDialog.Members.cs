/*
 * Renders a modal dialog of one target's captured images, with filter, goal and date narrowing,
 * regrading, and a browser for integration previews. OnParametersSetAsync loads data only while
 * the dialog is visible and the target differs from the one already loaded. It clears the old
 * selections, then calls LoadImages, LoadCriteriaSetsAsync and LoadIntegrationPreviewsAsync in
 * that order, so LoadImages has already picked the preview goal before a preview is chosen.
 * _images keeps the full newest-first list, and ApplyFilter rebuilds _filteredImages from it
 * whenever a filter control changes or images are reloaded after a regrade. Choosing a preview
 * fetches its linear pixel data, falling back to a rendered image data URL.
 */
using System.Globalization;
using System.Text.Json;
using Blazor.Services.Api.CloudStorage.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.CloudStorage;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Services.Helper;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Popups;
using static Blazor.UI.RCL.Components.Scheduler.IntegrationPreviewLabels;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// The captured images of one target as the backend holds them, with filters, regrading and the
/// cloud integration previews built from them.
/// </summary>
public partial class ViewCapturedImagesDialog
{
    [Inject] private ICapturedImageApiService CapturedImageService { get; set; } = default!;
    [Inject] private IImagingGoalApiService ImagingGoalService { get; set; } = default!;
    [Inject] private IImageGradingCriteriaSetApiService GradingCriteriaSetService { get; set; } = default!;
    [Inject] private ILogger<ViewCapturedImagesDialog> Logger { get; set; } = default!;

    /// <summary>
    /// Two-way binding pair with IsVisibleChanged: HandleVisibleChangedAsync updates the local
    /// value first, then tells the parent, so closing through the dialog's close icon keeps both
    /// sides in step.
    /// </summary>
    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }
    [Parameter] public string? TargetName { get; set; }
    /// <summary>
    /// When blank, ToDisplayTime uses the local time zone instead of this zone, which affects both
    /// the shown times and the date-range filter.
    /// </summary>
    [Parameter] public string? ObservatoryTimezone { get; set; }

    /// <summary>
    /// Used as a generic id and label pair for the goal, calibration, rejection and scale
    /// dropdowns. An empty Id is the "All Goals" entry, which ApplyFilter treats as no goal
    /// condition.
    /// </summary>
    private class GoalOption
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
    }

    /// <summary>
    /// Id is a minimum grade written as text. The empty Id stands for any accepted grade.
    /// </summary>
    private class GradeOption
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
    }

    #region State

    /// <summary>
    /// Target whose data is currently loaded, so repeated parameter sets for the same target skip
    /// reloading. It is reset to Guid.Empty when the dialog hides, so reopening even the same
    /// target fetches fresh data.
    /// </summary>
    private Guid _loadedTargetId;
    private bool _loading;
    /// <summary>
    /// Every capture of the target, sorted newest first. _filteredImages is the subset the grid
    /// shows after ApplyFilter.
    /// </summary>
    private List<CapturedImageDto> _images = new();
    private List<CapturedImageDto> _filteredImages = new();
    /// <summary>
    /// After loading, the first entry is an empty string, which ApplyFilter reads as "all filters".
    /// </summary>
    private List<string> _filterOptions = new();
    private string _selectedFilter = string.Empty;
    private List<ImagingGoalDto> _goals = new();
    private List<GoalOption> _goalOptions = new();
    private string _selectedGoalId = string.Empty;
    private DateTime? _dateFrom;
    private DateTime? _dateTo;
    private SfGrid<CapturedImageDto>? _grid;
    private readonly HashSet<Guid> _thumbnailBackfillInProgress = new();

    private List<ImageGradingCriteriaSetDto> _criteriaSets = new();
    private Guid? _regradeCriteriaSetId;
    private bool _includeManualOverrides;
    private bool _regrading;
    private string? _regradeStatus;
    /// <summary>
    /// Taken from the first loaded image with a non-empty license id, or null when there is none.
    /// Null blocks the client-wide regrade actions.
    /// </summary>
    private Guid? _clientLicenseIdForTarget;

    private List<GoalOption> _integrationPreviewGoalOptions = new();
    /// <summary>
    /// Fixed choices. Only the empty Id has no threshold, and each other Id is the lower bound
    /// shown in its label.
    /// </summary>
    private readonly List<GradeOption> _integrationPreviewGradeOptions =
    [
        new() { Id = "", Name = "Any accepted grade" },
        new() { Id = "50", Name = "50+" },
        new() { Id = "60", Name = "60+" },
        new() { Id = "70", Name = "70+" },
        new() { Id = "80", Name = "80+" },
        new() { Id = "90", Name = "90+" },
    ];
    private readonly List<GoalOption> _integrationPreviewCalibrationOptions =
    [
        new() { Id = "auto", Name = "Auto (matching masters)" },
        new() { Id = "none", Name = "None" },
    ];
    private readonly List<GoalOption> _integrationPreviewRejectionOptions =
    [
        new() { Id = "none", Name = "None (average)" },
        new() { Id = "sigmaClip", Name = "Sigma clip" },
    ];
    private string _integrationPreviewGoalId = string.Empty;

    /// <summary>
    /// Binding target for the preview goal dropdown. The setter turns null into an empty string, so
    /// _integrationPreviewGoalId is never null and SelectedIntegrationGoalId simply yields null for
    /// it.
    /// </summary>
    private string IntegrationPreviewGoalValue { get => _integrationPreviewGoalId; set => _integrationPreviewGoalId = value ?? string.Empty; }

    /// <summary>
    /// Candidate captures come from the full image list, not the filtered grid view, so grid
    /// filters do not narrow what previews can draw on.
    /// </summary>
    private protected override IEnumerable<CapturedImageDto> IntegrationPreviewCandidateCaptures => _images;

    private protected override ILogger IntegrationPreviewLogger => Logger;

    #endregion

    #region Dialog

    /// <summary>
    /// Builds the markup by hand. The header falls back to plain "Captured Images" when TargetName
    /// is blank, and the body is delegated to BuildDialogContent through DialogTemplates.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        RenderFragment header = headerBuilder =>
        {
            headerBuilder.OpenElement(0, "div");
            headerBuilder.AddAttribute(1, "class", "am-dialog-title");
            headerBuilder.AddContent(2, string.IsNullOrWhiteSpace(TargetName) ? "Captured Images" : $"Captured Images - {TargetName}");
            headerBuilder.CloseElement();
        };
        RenderFragment templates = templateBuilder =>
        {
            templateBuilder.OpenComponent<DialogTemplates>(0);
            templateBuilder.AddAttribute(1, "Header", header);
            templateBuilder.AddAttribute(2, "Content", (RenderFragment)BuildDialogContent);
            templateBuilder.CloseComponent();
        };

        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Width", "96%");
        builder.AddComponentParameter(2, "Height", "92vh");
        builder.AddComponentParameter(3, "IsModal", true);
        builder.AddComponentParameter(4, "ShowCloseIcon", true);
        builder.AddComponentParameter(5, "CssClass", "am-dialog am-settings-dialog view-captured-images-dialog");
        builder.AddComponentParameter(6, "Visible", IsVisible);
        // Routing VisibleChanged through HandleVisibleChangedAsync is what propagates a close to
        // the parent's bound IsVisible.
        builder.AddComponentParameter(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, HandleVisibleChangedAsync));
        builder.AddAttribute(8, "ChildContent", templates);
        builder.CloseComponent();
    }

    private async Task HandleVisibleChangedAsync(bool visible)
    {
        IsVisible = visible;
        await IsVisibleChanged.InvokeAsync(visible);
    }

    protected override async Task OnParametersSetAsync()
    {
        // With the dialog hidden or no target set, nothing loads. Only hiding clears
        // _loadedTargetId, so a visible dialog whose target becomes empty keeps the old marker.
        if (!IsVisible || TargetId == Guid.Empty)
        {
            if (!IsVisible)
            {
                _loadedTargetId = Guid.Empty;
            }

            return;
        }

        // Parent re-renders set parameters again. This check stops each of them from refetching
        // everything for the same target.
        if (_loadedTargetId == TargetId)
        {
            return;
        }

        _loadedTargetId = TargetId;
        // Resets every selection and cached preview buffer, so filters, status text or pixels from
        // the previous target never show against the new one.
        _selectedFilter = string.Empty;
        _selectedGoalId = string.Empty;
        _dateFrom = null;
        _dateTo = null;
        _regradeStatus = null;
        _selectedIntegrationPreviewId = null;
        _comparisonIntegrationPreviewId = null;
        _integrationPreviewLinearData = null;
        _integrationPreviewComparisonLinearData = null;
        _integrationPreviewImageDataUrl = null;

        // Order matters: LoadIntegrationPreviewsAsync selects within the goal chosen here, and
        // passing false discards any previous selection.
        await LoadImages();
        await LoadCriteriaSetsAsync();
        await LoadIntegrationPreviewsAsync(false);
    }

    #endregion

    #region Images

    private async Task LoadImages()
    {
        _loading = true;
        try
        {
            // Both requests start before either is awaited, so they run concurrently. A null
            // result from either becomes an empty list.
            var imagesTask = CapturedImageService.GetByTargetAsync(TargetId, includeThumbnails: true);
            var goalsTask = ImagingGoalService.GetByTargetAsync(TargetId);
            _images = (await imagesTask ?? new List<CapturedImageDto>())
                .OrderByDescending(image => image.CapturedAt)
                .ToList();
            _goals = await goalsTask ?? new List<ImagingGoalDto>();

            // Example: if the newest images carry Guid.Empty and an older one carries a real id,
            // that real id is used. If every image has Guid.Empty, or there are none, the result
            // is null.
            _clientLicenseIdForTarget = _images
                .Select(image => image.ClientLicenseId)
                .FirstOrDefault(id => id != Guid.Empty) is var clientId && clientId != Guid.Empty ? clientId : null;

            // Distinct is case-insensitive and keeps the first spelling met. Because images are
            // newest first, "Ha" from the newest capture wins over an older "HA", and blank
            // filters are dropped.
            _filterOptions = _images
                .Select(image => image.Filter)
                .Where(filter => !string.IsNullOrWhiteSpace(filter))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(filter => filter, StringComparer.OrdinalIgnoreCase)
                .ToList();
            _filterOptions.Insert(0, string.Empty);

            // The same goal list serves both dropdowns. Only the grid filter gets the leading "All
            // Goals" entry; the preview goal list has no empty choice.
            var goalOptions = _goals.Select(goal => new GoalOption { Id = goal.Id.ToString(), Name = GetGoalLabel(goal) }).ToList();
            _goalOptions = new List<GoalOption> { new() { Id = string.Empty, Name = "All Goals" } };
            _goalOptions.AddRange(goalOptions);
            _integrationPreviewGoalOptions = goalOptions;
            // The current preview goal is kept while it still exists. Otherwise the goal with the
            // most captures is picked: goals with 12 and 3 images give the first. On a tie the
            // earlier goal in _goals wins, because the sort is stable. With no goals it becomes
            // empty.
            if (!_integrationPreviewGoalOptions.Any(option => option.Id == _integrationPreviewGoalId))
            {
                _integrationPreviewGoalId = _goals
                    .OrderByDescending(goal => _images.Count(image => image.ImagingGoalId == goal.Id))
                    .Select(goal => goal.Id.ToString())
                    .FirstOrDefault() ?? string.Empty;
            }

            // Reapplies whatever filter, goal and date selections are current, so a reload after a
            // regrade keeps the user's view.
            ApplyFilter();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to load captured images for target {TargetId}", TargetId);
            // On failure the grid shows nothing. The error is logged, and goals or options already
            // assigned in the try block are left as they were.
            _images = new List<CapturedImageDto>();
            _filteredImages = new List<CapturedImageDto>();
        }
        finally
        {
            _loading = false;
        }
    }

    private async Task LoadCriteriaSetsAsync()
    {
        try
        {
            // A failure here is logged only as a warning and leaves an empty list, so image
            // loading is unaffected.
            _criteriaSets = (await GradingCriteriaSetService.GetAllAsync()).ToList();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to load grading criteria sets");
            _criteriaSets = new List<ImageGradingCriteriaSetDto>();
        }
    }

    /// <summary>
    /// All active conditions combine with AND. An empty or non-Guid goal id fails TryParse and adds
    /// no goal condition.
    /// </summary>
    private void ApplyFilter()
    {
        IEnumerable<CapturedImageDto> images = _images;
        if (!string.IsNullOrWhiteSpace(_selectedFilter))
        {
            images = images.Where(image => string.Equals(image.Filter, _selectedFilter, StringComparison.OrdinalIgnoreCase));
        }

        if (Guid.TryParse(_selectedGoalId, out var goalId))
        {
            images = images.Where(image => image.ImagingGoalId == goalId);
        }

        if (_dateFrom.HasValue)
        {
            // Dates are compared on the display-time calendar date, inclusive at both ends, and
            // the picker's time of day is ignored. A range from 3 March to 3 March keeps every
            // capture whose displayed date is 3 March, at any hour.
            images = images.Where(image => ToDisplayTime(image.CapturedAt).Date >= _dateFrom.Value.Date);
        }

        if (_dateTo.HasValue)
        {
            images = images.Where(image => ToDisplayTime(image.CapturedAt).Date <= _dateTo.Value.Date);
        }

        _filteredImages = images.ToList();
    }

    /// <summary>
    /// All three change handlers recompute the full filter from _images instead of narrowing the
    /// current result.
    /// </summary>
    private void OnFilterChanged() => ApplyFilter();

    private void OnGoalFilterChanged() => ApplyFilter();

    private void OnDateRangeChanged() => ApplyFilter();

    private void OnRowDataBound(RowDataBoundEventArgs<CapturedImageDto> args)
    {
        // Only rows explicitly marked accepted get the highlight class. A null or false IsAccepted
        // gets none.
        if (args.Data?.IsAccepted == true)
        {
            args.Row?.AddClass("accepted-capture-row");
        }
    }

    private protected override DateTime ToDisplayTime(DateTime inputTime)
        => string.IsNullOrWhiteSpace(ObservatoryTimezone) ? inputTime.ToLocalTime() : TimezoneHelper.ToDisplayTime(inputTime, ObservatoryTimezone);

    private string? GetGoalName(Guid? goalId)
    {
        // Returns null both when no goal id is given and when the id is not among the loaded
        // goals.
        var goal = goalId.HasValue ? _goals.FirstOrDefault(candidate => candidate.Id == goalId.Value) : null;
        return goal == null ? null : GetGoalLabel(goal);
    }

    private static string GetFilterBadgeClass(string? filter) => ImageDisplayHelpers.GetFilterBadgeClass(filter);

    /// <summary>
    /// Trimming and upper-casing let " b" match "B". E and F share the red style, and anything
    /// else, including null, falls to gray.
    /// </summary>
    private static string GetGradeBadgeClass(string? gradeBand) => (gradeBand ?? string.Empty).Trim().ToUpperInvariant() switch
    {
        "A" => "bg-green-100 text-green-800 dark:bg-green-900/40 dark:text-green-300",
        "B" => "bg-emerald-100 text-emerald-800 dark:bg-emerald-900/40 dark:text-emerald-300",
        "C" => "bg-yellow-100 text-yellow-800 dark:bg-yellow-900/40 dark:text-yellow-300",
        "D" => "bg-orange-100 text-orange-800 dark:bg-orange-900/40 dark:text-orange-300",
        "E" or "F" => "bg-red-100 text-red-800 dark:bg-red-900/40 dark:text-red-300",
        _ => "bg-gray-100 text-gray-700 dark:bg-gray-800 dark:text-gray-300",
    };

    private static string GetGuidingRmsClass(double? rms) => ImageDisplayHelpers.GetRmsClass(rms);

    /// <summary>Cooled sensors (at or below -5 °C) show blue, warm ones amber.</summary>
    private static string GetCameraTempClass(double? temperature) => temperature switch
    {
        null => "text-gray-400",
        <= -5 => "text-sky-600",
        <= 5 => "text-slate-600 dark:text-slate-300",
        _ => "text-amber-600",
    };

    private static string FormatIntegrationTime(double totalSeconds) => ImageDisplayHelpers.FormatIntegrationTime(totalSeconds);

    #endregion

    #region Regrade

    /// <summary>
    /// Scoped to the single target. Goal progress is always recalculated, and the scope text feeds
    /// the status message.
    /// </summary>
    private async Task RegradeCurrentTarget()
        => await RunRegradeAsync(new RegradeCapturedImagesRequestDto
        {
            TargetId = TargetId,
            GradingCriteriaSetId = _regradeCriteriaSetId,
            IncludeManualOverrides = _includeManualOverrides,
            RecalculateGoalProgress = true
        }, "this target");

    private async Task RegradeClientActiveTargets() => await RegradeClientTargetsAsync(activeOnly: true);

    private async Task RegradeClientNonArchivedTargets() => await RegradeClientTargetsAsync(activeOnly: false);

    private async Task RegradeClientTargetsAsync(bool activeOnly)
    {
        // A client-wide regrade needs the license id derived from the loaded images. Without it,
        // only the status is set and no request is sent.
        if (!_clientLicenseIdForTarget.HasValue)
        {
            _regradeStatus = "No client session selected.";
            return;
        }

        await RunRegradeAsync(new RegradeCapturedImagesRequestDto
        {
            ClientLicenseId = _clientLicenseIdForTarget,
            GradingCriteriaSetId = _regradeCriteriaSetId,
            IncludeManualOverrides = _includeManualOverrides,
            OnlyActiveTargets = activeOnly,
            RecalculateGoalProgress = true
        }, activeOnly ? "the client's active targets" : "the client's non-archived targets");
    }

    private async Task RunRegradeAsync(RegradeCapturedImagesRequestDto request, string scope)
    {
        _regrading = true;
        _regradeStatus = "Regrading…";
        // Renders before the awaited call, so "Regrading…" and the busy flag are visible while the
        // backend works.
        StateHasChanged();
        try
        {
            var result = await CapturedImageService.RegradeCapturedImagesAsync(request);
            // A null result counts as failure. Missing Updated or Processed counts display as "0",
            // for example "Regraded this target: 0 updated of 14 processed."
            _regradeStatus = result == null
                ? $"Regrade of {scope} failed."
                : $"Regraded {scope}: {result.Updated ?? "0"} updated of {result.Processed ?? "0"} processed.";
            // Reloading makes the grid show the new grades. It does not run when the call throws.
            await LoadImages();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Regrade failed for {Scope}", scope);
            _regradeStatus = $"Regrade failed: {ex.Message}";
        }
        finally
        {
            _regrading = false;
        }
    }

    #endregion

    #region Integration previews: loading and selection

    /// <summary>
    /// Null when no preview goal is chosen or the stored id is not a valid Guid.
    /// </summary>
    private protected override Guid? SelectedIntegrationGoalId => Guid.TryParse(_integrationPreviewGoalId, out var goalId) ? goalId : null;

    private protected override async Task LoadIntegrationPreviewsAsync(bool preserveSelection)
    {
        // With no target, the existing preview list and selection are left untouched.
        if (TargetId == Guid.Empty)
        {
            return;
        }

        _loadingIntegrationPreviews = true;
        try
        {
            _integrationPreviews = (await CloudStorageService.GetIntegrationPreviewsAsync(TargetId, null, 25)).ToList();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to load integration previews for target {TargetId}", TargetId);
            _integrationPreviews = new List<IntegrationPreviewDto>();
            // On failure the list is emptied and the exception text becomes the status. Selection
            // then falls through to clearing it.
            _integrationPreviewStatus = ex.Message;
        }
        finally
        {
            _loadingIntegrationPreviews = false;
        }

        // The current selection survives only when the caller asks for it and the preview is still
        // in the fetched list. Otherwise the first succeeded preview of the selected goal is
        // chosen, then the first of any state, then none.
        var keep = preserveSelection && _selectedIntegrationPreviewId.HasValue
            && _integrationPreviews.Any(preview => preview.Id == _selectedIntegrationPreviewId.Value);
        if (!keep)
        {
            var first = GetSelectedGoalIntegrationPreviews().FirstOrDefault(IsSucceeded) ?? GetSelectedGoalIntegrationPreviews().FirstOrDefault();
            await SelectIntegrationPreviewAsync(first?.Id, false);
        }
    }

    private async Task HandleIntegrationPreviewGoalSelectionChanged()
    {
        // Switching goals drops the comparison and resets the requested frame count before
        // choosing a preview for the new goal.
        _comparisonIntegrationPreviewId = null;
        _integrationPreviewComparisonLinearData = null;
        _integrationPreviewRequestedFrameCount = 0;
        var first = GetSelectedGoalIntegrationPreviews().FirstOrDefault(IsSucceeded) ?? GetSelectedGoalIntegrationPreviews().FirstOrDefault();
        await SelectIntegrationPreviewAsync(first?.Id, false);
    }

    private protected override async Task SelectIntegrationPreviewAsync(Guid? previewId, bool preserveCurrentSource)
    {
        _selectedIntegrationPreviewId = previewId;
        // A preview cannot be compared with itself, so selecting the current comparison preview
        // clears the comparison.
        if (_comparisonIntegrationPreviewId == previewId)
        {
            _comparisonIntegrationPreviewId = null;
            _integrationPreviewComparisonLinearData = null;
        }

        // With preserveCurrentSource, the previous pixels stay visible until new data replaces
        // them. Otherwise the view clears at once.
        if (!preserveCurrentSource)
        {
            _integrationPreviewLinearData = null;
            _integrationPreviewImageDataUrl = null;
        }

        _integrationPreviewStatus = null;
        var preview = GetSelectedIntegrationPreview();
        // Missing or not-yet-succeeded previews are selected without fetching any image data.
        if (preview == null || !IsSucceeded(preview))
        {
            return;
        }

        _loadingIntegrationPreviewSource = true;
        // Renders immediately so the loading state shows during the fetch.
        StateHasChanged();
        try
        {
            _integrationPreviewLinearData = await CloudStorageService.GetIntegrationPreviewLinearDataAsync(preview.Id);
            // Linear pixel data is preferred. Null or zero-length pixel data falls back to the
            // rendered data URL, and a blank URL sets a status message.
            if (_integrationPreviewLinearData == null || _integrationPreviewLinearData.PixelData.Length == 0)
            {
                _integrationPreviewLinearData = null;
                _integrationPreviewImageDataUrl = await CloudStorageService.GetIntegrationPreviewImageDataUrlAsync(preview.Id);
                if (string.IsNullOrWhiteSpace(_integrationPreviewImageDataUrl))
                {
                    _integrationPreviewStatus = "The preview image could not be loaded.";
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to load integration preview {PreviewId}", preview.Id);
            _integrationPreviewStatus = ex.Message;
        }
        finally
        {
            _loadingIntegrationPreviewSource = false;
        }
    }

    private IntegrationPreviewDto? GetSelectedIntegrationPreview()
        => _selectedIntegrationPreviewId.HasValue ? _integrationPreviews.FirstOrDefault(preview => preview.Id == _selectedIntegrationPreviewId.Value) : null;

    private async Task ToggleIntegrationPreviewComparisonAsync(Guid previewId)
    {
        // Choosing the active comparison again turns comparison off.
        if (_comparisonIntegrationPreviewId == previewId)
        {
            _comparisonIntegrationPreviewId = null;
            _integrationPreviewComparisonLinearData = null;
            return;
        }

        _comparisonIntegrationPreviewId = previewId;
        _loadingIntegrationPreviewSource = true;
        try
        {
            // Shares the source loading flag with the main preview. On failure the comparison id
            // is cleared and the error is shown as status.
            _integrationPreviewComparisonLinearData = await CloudStorageService.GetIntegrationPreviewLinearDataAsync(previewId);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to load comparison preview {PreviewId}", previewId);
            _integrationPreviewStatus = ex.Message;
            _comparisonIntegrationPreviewId = null;
        }
        finally
        {
            _loadingIntegrationPreviewSource = false;
        }
    }

    private async Task CancelIntegrationPreviewAsync(Guid previewId)
    {
        _cancelingIntegrationPreview = true;
        try
        {
            // The returned preview replaces the list entry in place. If the id is no longer
            // listed, the result is discarded.
            var updated = await CloudStorageService.CancelIntegrationPreviewAsync(previewId);
            var index = _integrationPreviews.FindIndex(preview => preview.Id == previewId);
            if (index >= 0)
            {
                _integrationPreviews[index] = updated;
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to cancel integration preview {PreviewId}", previewId);
            _integrationPreviewStatus = ex.Message;
        }
        finally
        {
            _cancelingIntegrationPreview = false;
        }
    }

    private async Task RequestDeleteIntegrationPreview(Guid previewId)
    {
        _deletingIntegrationPreview = true;
        try
        {
            // Local removal happens only after the backend delete returns, so a failed delete
            // leaves the list unchanged.
            await CloudStorageService.DeleteIntegrationPreviewAsync(previewId);
            _integrationPreviews.RemoveAll(preview => preview.Id == previewId);
            _expandedIntegrationPreviewIds.Remove(previewId);
            if (_comparisonIntegrationPreviewId == previewId)
            {
                _comparisonIntegrationPreviewId = null;
                _integrationPreviewComparisonLinearData = null;
            }

            // When the deleted preview was selected, only a succeeded preview of the current goal
            // is chosen next. If there is none, the selection becomes empty.
            if (_selectedIntegrationPreviewId == previewId)
            {
                await SelectIntegrationPreviewAsync(GetSelectedGoalIntegrationPreviews().FirstOrDefault(IsSucceeded)?.Id, false);
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to delete integration preview {PreviewId}", previewId);
            _integrationPreviewStatus = ex.Message;
        }
        finally
        {
            _deletingIntegrationPreview = false;
        }
    }

    #endregion

    #region Integration previews: builder

    /// <summary>25% is included; larger previews need paid cloud access.</summary>
    private List<GoalOption> GetAllowedIntegrationPreviewScaleOptions()
    {
        // Ids are percentages as text. "25" is always present and first, and paid access appends
        // "50" and "100" in that order.
        var options = new List<GoalOption> { new() { Id = "25", Name = "25%" } };
        if (HasPaidCloudPreviewAccess())
        {
            options.Add(new GoalOption { Id = "50", Name = "50%" });
            options.Add(new GoalOption { Id = "100", Name = "100%" });
        }

        return options;
    }

    #endregion
}
