/*
 * Shows a modal dialog with one target's captured images in a classic filtered list, a grading
 * view and saved integration previews. When the dialog becomes visible for a new target, every
 * view's state is reset, the caller's initial captures are shown at once, and then the backend
 * result is loaded. Captures are held in a dictionary keyed by id, from which a newest-first
 * history list is built; ApplyFilters must run after that list or any filter changes to rebuild
 * the filtered list the classic view shows. Integration previews load only when the integration
 * view is first opened, and each preview's pixel data or image is cached by preview id.
 */
using System.Globalization;
using System.Text.Json;
using Blazor.Services.Api.CloudStorage.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.CloudStorage;
using Shared.Model.DTO.Scheduler;
using Shared.Services.Helper;
using Syncfusion.Blazor.Popups;
using static Blazor.UI.RCL.Components.Scheduler.IntegrationPreviewLabels;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// The captured images of one target as the backend holds them: a classic list with filters, the
/// grading grid and the cloud integration previews built from the accepted frames.
/// </summary>
public partial class CapturedImagesDialog
{
    [Inject] private ICapturedImageApiService CapturedImageService { get; set; } = default!;
    [Inject] private IScheduledTargetApiService ScheduledTargetService { get; set; } = default!;
    [Inject] private ILogger<CapturedImagesDialog> Logger { get; set; } = default!;

    /// <summary>
    /// Bound two-way with IsVisibleChanged; hiding the dialog clears the loaded target, so
    /// reopening it reloads even the same target.
    /// </summary>
    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }
    [Parameter] public string? TargetName { get; set; }
    [Parameter] public List<ImagingGoalDto>? ImagingGoals { get; set; }
    [Parameter] public List<ScheduledTargetPanelDto>? Panels { get; set; }
    [Parameter] public bool IsMosaic { get; set; }
    [Parameter] public List<CapturedImageDto>? InitialCapturedImages { get; set; }
    [Parameter] public CapturedImageSummaryDto? InitialSummary { get; set; }
    /// <summary>
    /// Becomes the panel filter each time a new target is loaded, so the dialog can open already
    /// narrowed to one panel.
    /// </summary>
    [Parameter] public int? InitialPanelNumber { get; set; }
    /// <summary>
    /// Used for display times only while no resolved timezone has been set.
    /// </summary>
    [Parameter] public string? ObservatoryTimezone { get; set; }
    [Parameter] public EventCallback<CapturedImageDto> OnCapturedImageClick { get; set; }
    [Parameter] public EventCallback<ImageHistoryItemDto> OnImageClick { get; set; }

    private sealed class ImagingGoalOption
    {
        public Guid? Id { get; set; }
        public string DisplayName { get; set; } = "";
    }

    private sealed class GradeOption
    {
        /// <summary>
        /// Holds the minimum grade as text, with an empty string meaning any accepted grade.
        /// </summary>
        public string Id { get; set; } = "";
        public string DisplayName { get; set; } = "";
    }

    private sealed class IntegrationPreviewScaleOption
    {
        public string Id { get; set; } = "";
        public string DisplayName { get; set; } = "";
    }

    private sealed class IntegrationPreviewCalibrationOption
    {
        public string Id { get; set; } = "";
        public string DisplayName { get; set; } = "";
    }

    private sealed class IntegrationPreviewRejectionOption
    {
        public string Id { get; set; } = "";
        public string DisplayName { get; set; } = "";
    }

    private sealed class PanelOption
    {
        public int Number { get; set; }
        public string DisplayName { get; set; } = "";
    }

    /// <summary>What is shown for one saved preview: the linear pixels, or the stored image.</summary>
    private sealed record IntegrationPreviewSource(IntegrationPreviewLinearDataDto? LinearData, string? ImageDataUrl);

    #region State

    /// <summary>
    /// The target whose data is loaded, or Guid.Empty for none; OnParametersSetAsync compares it
    /// with TargetId so re-renders for the same target don't reload.
    /// </summary>
    private Guid _loadedTargetId;
    private bool _isLoading;
    private CapturedImageSummaryDto? _summary;
    private string? _resolvedTimezone;
    /// <summary>
    /// Keyed by capture id, so a duplicate id in the input keeps only the last capture with that
    /// id.
    /// </summary>
    private readonly Dictionary<Guid, CapturedImageDto> _capturedImagesById = new();
    private List<ImageHistoryItemDto> _imageHistory = new();
    /// <summary>
    /// A subset of _imageHistory that only ApplyFilters rebuilds; the chart indexes into it.
    /// </summary>
    private List<ImageHistoryItemDto> _filteredImages = new();
    private Guid? _selectedImageId;
    private readonly HashSet<Guid> _thumbnailBackfillInProgress = new();
    /// <summary>
    /// Stays null until the prefill finds a set, and once set the prefill leaves it alone.
    /// </summary>
    private Guid? _regradeCriteriaSetId;

    /// <summary>
    /// Holds one of "classic", "grading" or "integration"; a new target switches it back to
    /// "classic".
    /// </summary>
    private string _captureViewMode = "classic";
    /// <summary>
    /// Set on the first switch to the grading view and cleared only when a new target is loaded.
    /// </summary>
    private bool _gradingViewInitialized;
    private bool _showClassicFilters;
    private List<string> _filterOptions = new() { "All" };
    private string _selectedFilter = "All";
    private List<PanelOption> _panelOptions = new();
    /// <summary>
    /// Null means no panel filter.
    /// </summary>
    private int? _selectedPanelNumber;
    private DateTime? _dateFrom;
    private DateTime? _dateTo;
    private List<ImagingGoalOption> _goalOptions = new();
    private Guid? _selectedGoalId;

    /// <summary>
    /// Set only after a successful fetch, so a failed fetch is retried on the next switch to the
    /// integration view.
    /// </summary>
    private bool _integrationPreviewsLoaded;
    /// <summary>
    /// Cleared when a new target loads and trimmed when a preview is deleted; entries are never
    /// refreshed otherwise.
    /// </summary>
    private readonly Dictionary<Guid, IntegrationPreviewSource> _integrationPreviewSources = new();

    private List<ImagingGoalOption> _integrationPreviewGoalOptions = new();
    private readonly List<GradeOption> _integrationPreviewGradeOptions =
    [
        new() { Id = "", DisplayName = "Any accepted grade" },
        new() { Id = "50", DisplayName = "50+" },
        new() { Id = "60", DisplayName = "60+" },
        new() { Id = "70", DisplayName = "70+" },
        new() { Id = "80", DisplayName = "80+" },
        new() { Id = "90", DisplayName = "90+" },
    ];
    private readonly List<IntegrationPreviewCalibrationOption> _integrationPreviewCalibrationOptions =
    [
        new() { Id = "auto", DisplayName = "Auto (matching masters)" },
        new() { Id = "none", DisplayName = "None" },
    ];
    private readonly List<IntegrationPreviewRejectionOption> _integrationPreviewRejectionOptions =
    [
        new() { Id = "none", DisplayName = "None (average)" },
        new() { Id = "sigmaClip", DisplayName = "Sigma clip" },
    ];
    private Guid? _integrationPreviewGoalId;

    private Guid? IntegrationPreviewGoalValue { get => _integrationPreviewGoalId; set => _integrationPreviewGoalId = value; }

    private bool CurrentIsMosaic => IsMosaic;

    private List<ImagingGoalDto>? CurrentImagingGoals => ImagingGoals;

    private protected override Guid? SelectedIntegrationGoalId => _integrationPreviewGoalId;

    /// <summary>
    /// Every loaded capture is offered, whatever the classic filters currently hide.
    /// </summary>
    private protected override IEnumerable<CapturedImageDto> IntegrationPreviewCandidateCaptures => _capturedImagesById.Values;

    private protected override ILogger IntegrationPreviewLogger => Logger;

    #endregion

    #region Dialog

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Falls back to a plain title when the target name is blank.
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
            templateBuilder.AddAttribute(2, "Content", (RenderFragment)(contentBuilder =>
            {
                // Content is built only while visible, so a hidden dialog renders no image lists.
                if (IsVisible)
                {
                    RenderCapturedImagesContent(contentBuilder);
                }
            }));
            templateBuilder.CloseComponent();
        };

        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Width", "96%");
        builder.AddComponentParameter(2, "Height", "92vh");
        builder.AddComponentParameter(3, "IsModal", true);
        builder.AddComponentParameter(4, "ShowCloseIcon", true);
        builder.AddComponentParameter(5, "CssClass", "am-dialog am-settings-dialog captured-images-dialog");
        builder.AddComponentParameter(6, "Visible", IsVisible);
        // Visibility changes from the dialog pass through HandleVisibleChangedAsync so the local
        // flag and the parent's binding stay in step.
        builder.AddComponentParameter(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, HandleVisibleChangedAsync));
        builder.AddAttribute(8, "ChildContent", templates);
        builder.CloseComponent();
    }

    private async Task HandleVisibleChangedAsync(bool visible)
    {
        // The local flag is updated before the parent is told, so a render in between already sees
        // the new state.
        IsVisible = visible;
        await IsVisibleChanged.InvokeAsync(visible);
    }

    protected override async Task OnParametersSetAsync()
    {
        // A visible dialog with an empty target keeps its loaded id and state; only hiding clears
        // the id.
        if (!IsVisible || TargetId == Guid.Empty)
        {
            if (!IsVisible)
            {
                _loadedTargetId = Guid.Empty;
            }

            return;
        }

        if (_loadedTargetId == TargetId)
        {
            return;
        }

        // Every filter, selection and preview field is reset here so nothing from the previous
        // target leaks into the new one.
        _loadedTargetId = TargetId;
        _captureViewMode = "classic";
        _gradingViewInitialized = false;
        _selectedImageId = null;
        _selectedFilter = "All";
        _selectedPanelNumber = InitialPanelNumber;
        _selectedGoalId = null;
        _dateFrom = null;
        _dateTo = null;
        _integrationPreviews = new List<IntegrationPreviewDto>();
        _integrationPreviewsLoaded = false;
        _integrationPreviewSources.Clear();
        _selectedIntegrationPreviewId = null;
        _comparisonIntegrationPreviewId = null;
        _integrationPreviewLinearData = null;
        _integrationPreviewComparisonLinearData = null;
        _integrationPreviewImageDataUrl = null;
        _integrationPreviewStatus = null;

        // What the caller already holds is shown at once; the backend answer replaces it.
        _summary = InitialSummary;
        // Options are rebuilt from the initial data; the backend answer replaces both the captures
        // and the options.
        SetCapturedImages(InitialCapturedImages ?? new List<CapturedImageDto>(), true);
        ApplyFilters();

        await LoadImagesAsync();
    }

    #endregion

    #region Classic view

    /// <summary>
    /// Replaces all captures and rebuilds the newest-first history, for example captures at 22:00
    /// and 23:00 list 23:00 first. With rebuildOptions false the dropdown options and preview goal
    /// are left as they are.
    /// </summary>
    private void SetCapturedImages(IEnumerable<CapturedImageDto> images, bool rebuildOptions)
    {
        _capturedImagesById.Clear();
        foreach (var image in images)
        {
            _capturedImagesById[image.Id] = image;
        }

        _imageHistory = _capturedImagesById.Values
            .OrderByDescending(image => image.CapturedAt)
            .Select(image => image.ToImageHistoryItem())
            .ToList();

        if (!rebuildOptions)
        {
            return;
        }

        _filterOptions = new List<string> { "All" };
        // Filter names are merged case-insensitively, keeping the first spelling met in
        // newest-first order, so "Ha" and "HA" give one option.
        _filterOptions.AddRange(_imageHistory
            .Select(image => image.Filter)
            .Where(filter => !string.IsNullOrWhiteSpace(filter))
            .Select(filter => filter!)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(filter => filter, StringComparer.OrdinalIgnoreCase));
        // List.Contains compares exactly, so a selection differing only in case from the surviving
        // option falls back to "All".
        if (!_filterOptions.Contains(_selectedFilter))
        {
            _selectedFilter = "All";
        }

        // Declared panels are merged with panel numbers seen on captures. Panels 1 and 2 plus a
        // capture on panel 3 give 1, 2, 3, with panel 3 shown as "Panel 3" because it has no
        // declared name.
        _panelOptions = (Panels ?? new List<ScheduledTargetPanelDto>())
            .Select(panel => panel.PanelNumber)
            .Concat(_capturedImagesById.Values.Where(image => image.PanelNumber.HasValue).Select(image => image.PanelNumber!.Value))
            .Distinct()
            .OrderBy(number => number)
            .Select(number => new PanelOption
            {
                Number = number,
                DisplayName = Panels?.FirstOrDefault(panel => panel.PanelNumber == number) is { PanelName.Length: > 0 } panel
                    ? panel.PanelName
                    : $"Panel {number}"
            })
            .ToList();

        var goalOptions = (ImagingGoals ?? new List<ImagingGoalDto>())
            .Select(goal => new ImagingGoalOption { Id = goal.Id, DisplayName = GetGoalLabel(goal) })
            .ToList();
        _goalOptions = goalOptions;
        // Both dropdowns share the same list instance.
        _integrationPreviewGoalOptions = goalOptions;
        // Ties keep ImagingGoals order, since OrderByDescending is stable; with no goals the
        // preview goal becomes null.
        if (!goalOptions.Any(option => option.Id == _integrationPreviewGoalId))
        {
            // The goal with the most captures is the one a preview is most likely wanted for.
            _integrationPreviewGoalId = goalOptions
                .OrderByDescending(option => _capturedImagesById.Values.Count(image => image.ImagingGoalId == option.Id))
                .Select(option => option.Id)
                .FirstOrDefault();
        }
    }

    /// <summary>
    /// Takes the grading criteria set the captures were last graded with, so a regrade starts from
    /// the same set.
    /// </summary>
    private Task TryPrefillRegradeCriteriaSetAsync()
    {
        if (_regradeCriteriaSetId is null)
        {
            // Captures with an empty set id are ignored; on a tie, the group enumerated first
            // wins.
            _regradeCriteriaSetId = _capturedImagesById.Values
                .Where(image => image.GradingCriteriaSetId != Guid.Empty)
                .GroupBy(image => image.GradingCriteriaSetId)
                .OrderByDescending(group => group.Count())
                .Select(group => (Guid?)group.Key)
                .FirstOrDefault();
        }

        return Task.CompletedTask;
    }

    private void ApplyFilters()
    {
        // The filters combine with AND; the deferred Where calls run at the ToList below, using
        // the field values at that moment.
        IEnumerable<ImageHistoryItemDto> images = _imageHistory;
        if (!string.IsNullOrWhiteSpace(_selectedFilter) && _selectedFilter != "All")
        {
            images = images.Where(image => string.Equals(image.Filter, _selectedFilter, StringComparison.OrdinalIgnoreCase));
        }

        if (_selectedPanelNumber.HasValue)
        {
            images = images.Where(image => image.PanelNumber == _selectedPanelNumber.Value);
        }

        if (_selectedGoalId.HasValue)
        {
            // The goal comes from the capture in the dictionary; history items with no matching
            // capture are dropped while a goal is selected.
            images = images.Where(image => _capturedImagesById.TryGetValue(image.Id, out var capture) && capture.ImagingGoalId == _selectedGoalId.Value);
        }

        if (_dateFrom.HasValue)
        {
            // Dates compare by calendar day in display time, so a capture shown at 00:30 on the
            // 5th passes a From date of the 5th even if its stored time falls on the 4th.
            images = images.Where(image => ToDisplayTime(image.CapturedAt).Date >= _dateFrom.Value.Date);
        }

        if (_dateTo.HasValue)
        {
            images = images.Where(image => ToDisplayTime(image.CapturedAt).Date <= _dateTo.Value.Date);
        }

        _filteredImages = images.ToList();
    }

    private protected override DateTime ToDisplayTime(DateTime inputTime)
    {
        var timezone = _resolvedTimezone ?? ObservatoryTimezone;
        // Without any timezone the machine's local time is used, so results depend on where the
        // app runs.
        return string.IsNullOrWhiteSpace(timezone) ? inputTime.ToLocalTime() : TimezoneHelper.ToDisplayTime(inputTime, timezone);
    }

    private void OnFilterSelectChanged(ChangeEventArgs e)
    {
        _selectedFilter = e.Value?.ToString() ?? "All";
        ApplyFilters();
    }

    private void OnPanelNativeChanged(ChangeEventArgs e)
    {
        // A value that isn't a number, such as an empty option, clears the panel filter.
        _selectedPanelNumber = int.TryParse(e.Value?.ToString(), out var number) ? number : null;
        ApplyFilters();
    }

    private void OnGoalNativeChanged(ChangeEventArgs e)
    {
        // A value that isn't a GUID clears the goal filter.
        _selectedGoalId = Guid.TryParse(e.Value?.ToString(), out var goalId) ? goalId : null;
        ApplyFilters();
    }

    private void OnDateRangeChanged() => ApplyFilters();

    private void ToggleClassicFilters() => _showClassicFilters = !_showClassicFilters;

    private Task ReloadClassicImages() => LoadImagesAsync();

    private void ResetClassicFilters()
    {
        _selectedFilter = "All";
        _selectedPanelNumber = null;
        _selectedGoalId = null;
        _dateFrom = null;
        _dateTo = null;
        ApplyFilters();
    }

    /// <summary>
    /// Captures without an exposure time count as zero. For example, 120 frames of 300 seconds give
    /// 36000 / 60 = 600 minutes.
    /// </summary>
    private double GetFilteredIntegrationMinutes() => _filteredImages.Sum(image => image.ExposureTime ?? 0) / 60d;

    /// <summary>
    /// Turns the minutes back into seconds because that is what the helper formats.
    /// </summary>
    private static string FormatIntegrationTime(double minutes) => ImageDisplayHelpers.FormatIntegrationTime(minutes * 60d);

    private string GetCaptureViewButtonClass(string mode)
        => _captureViewMode == mode ? "am-action-btn am-action-btn--primary" : "am-action-btn";

    /// <summary>
    /// Previews are fetched only on the first switch to integration; later switches reuse the
    /// loaded list.
    /// </summary>
    private async Task SetCaptureViewMode(string mode)
    {
        _captureViewMode = mode;
        if (mode == "grading")
        {
            _gradingViewInitialized = true;
        }
        else if (mode == "integration" && !_integrationPreviewsLoaded)
        {
            await LoadIntegrationPreviewsAsync(false);
        }
    }

    private async Task HandleCapturedImageDtoClick(CapturedImageDto image)
    {
        _selectedImageId = image.Id;
        await OnCapturedImageClick.InvokeAsync(image);
    }

    private async Task HandleImageClick(ImageHistoryItemDto image)
    {
        _selectedImageId = image.Id;
        await OnImageClick.InvokeAsync(image);
    }

    private async Task HandleChartPointClick(int index)
    {
        // Chart indices refer to _filteredImages, so out-of-range indices are ignored instead of
        // throwing.
        if (index >= 0 && index < _filteredImages.Count)
        {
            await HandleImageClick(_filteredImages[index]);
        }
    }

    #endregion

    #region Integration previews: loading and selection

    private protected override async Task LoadIntegrationPreviewsAsync(bool preserveSelection)
    {
        if (TargetId == Guid.Empty)
        {
            return;
        }

        // On failure the list is emptied and the error shown, but the loaded flag stays false so a
        // later switch retries.
        _loadingIntegrationPreviews = true;
        try
        {
            _integrationPreviews = (await CloudStorageService.GetIntegrationPreviewsAsync(TargetId, null, 25)).ToList();
            _integrationPreviewsLoaded = true;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to load integration previews for target {TargetId}", TargetId);
            _integrationPreviews = new List<IntegrationPreviewDto>();
            _integrationPreviewStatus = ex.Message;
        }
        finally
        {
            _loadingIntegrationPreviews = false;
        }

        // The current selection survives only if it was asked for and the preview is still in the
        // fresh list; otherwise the goal's default preview is chosen, even after a failed fetch.
        var keep = preserveSelection && _selectedIntegrationPreviewId.HasValue
            && _integrationPreviews.Any(preview => preview.Id == _selectedIntegrationPreviewId.Value);
        await EnsureSelectedIntegrationPreviewReadyAsync(keep ? _selectedIntegrationPreviewId : GetDefaultGoalIntegrationPreviewId(), keep);
    }

    private Guid? GetDefaultGoalIntegrationPreviewId()
    {
        // Prefers the goal's first succeeded preview, else its first preview of any state, else
        // null.
        var goalPreviews = GetSelectedGoalIntegrationPreviews();
        return (goalPreviews.FirstOrDefault(IsSucceeded) ?? goalPreviews.FirstOrDefault())?.Id;
    }

    private async Task HandleIntegrationPreviewGoalSelectionChanged()
    {
        // A new goal drops the comparison, the selection and the requested frame count before the
        // goal's default preview is selected.
        _comparisonIntegrationPreviewId = null;
        _integrationPreviewComparisonLinearData = null;
        _integrationPreviewRequestedFrameCount = 0;
        _selectedIntegrationPreviewId = null;
        await EnsureSelectedIntegrationPreviewReadyAsync(GetDefaultGoalIntegrationPreviewId());
    }

    private protected override Task SelectIntegrationPreviewAsync(Guid? previewId, bool preserveCurrentSource)
        => EnsureSelectedIntegrationPreviewReadyAsync(previewId, preserveCurrentSource);

    /// <summary>Loads a preview's pixels (or, without them, its stored image) once and keeps it.</summary>
    private async Task<IntegrationPreviewSource> EnsureIntegrationPreviewSourceLoadedAsync(IntegrationPreviewDto preview)
    {
        // A cached entry is returned even when it holds neither pixels nor an image, so such a
        // preview isn't fetched again until its entry is removed.
        if (_integrationPreviewSources.TryGetValue(preview.Id, out var cached))
        {
            return cached;
        }

        var linear = await CloudStorageService.GetIntegrationPreviewLinearDataAsync(preview.Id);
        string? dataUrl = null;
        // Null or empty pixel data falls back to the stored image; an exception here propagates
        // and nothing is cached.
        if (linear == null || linear.PixelData.Length == 0)
        {
            linear = null;
            dataUrl = await CloudStorageService.GetIntegrationPreviewImageDataUrlAsync(preview.Id);
        }

        var source = new IntegrationPreviewSource(linear, dataUrl);
        _integrationPreviewSources[preview.Id] = source;
        return source;
    }

    private void ApplySelectedIntegrationPreviewSource(IntegrationPreviewDto preview, IntegrationPreviewSource source)
    {
        // Drops a result that arrives after the selection has moved to another preview.
        if (_selectedIntegrationPreviewId != preview.Id)
        {
            return;
        }

        _integrationPreviewLinearData = source.LinearData;
        _integrationPreviewImageDataUrl = source.ImageDataUrl;
        _integrationPreviewStatus = source.LinearData == null && string.IsNullOrWhiteSpace(source.ImageDataUrl)
            ? "The preview image could not be loaded."
            : null;
    }

    private async Task LoadIntegrationPreviewComparisonSourceAsync()
    {
        var comparison = GetComparisonIntegrationPreview();
        // Only succeeded previews are compared, and only their pixel data is used; a preview that
        // has only a stored image gives no comparison data.
        if (comparison == null || !IsSucceeded(comparison))
        {
            _integrationPreviewComparisonLinearData = null;
            return;
        }

        var source = await EnsureIntegrationPreviewSourceLoadedAsync(comparison);
        _integrationPreviewComparisonLinearData = source.LinearData;
    }

    /// <summary>
    /// Falls back from the selected id to the goal's first succeeded preview, then to its first
    /// preview of any state.
    /// </summary>
    private IntegrationPreviewDto? GetSelectedIntegrationPreview()
        => (_selectedIntegrationPreviewId.HasValue ? _integrationPreviews.FirstOrDefault(preview => preview.Id == _selectedIntegrationPreviewId.Value) : null)
           ?? GetSelectedGoalIntegrationPreviews().FirstOrDefault(IsSucceeded)
           ?? GetSelectedGoalIntegrationPreviews().FirstOrDefault();

    private async Task ToggleIntegrationPreviewComparisonAsync(Guid previewId)
    {
        // Clicking the preview already being compared turns comparison off; any other id becomes
        // the new comparison.
        _comparisonIntegrationPreviewId = _comparisonIntegrationPreviewId == previewId ? null : previewId;
        _integrationPreviewComparisonLinearData = null;
        if (_comparisonIntegrationPreviewId == null)
        {
            return;
        }

        _loadingIntegrationPreviewSource = true;
        try
        {
            await LoadIntegrationPreviewComparisonSourceAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to load comparison preview {PreviewId}", previewId);
            _integrationPreviewStatus = ex.Message;
            // A failed load turns comparison off instead of leaving a comparison with no data.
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
            // The server's updated preview replaces the local entry; a null answer or an id no
            // longer listed leaves the list unchanged.
            var updated = await CloudStorageService.CancelIntegrationPreviewAsync(previewId);
            var index = _integrationPreviews.FindIndex(preview => preview.Id == previewId);
            if (index >= 0 && updated != null)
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
            // Local state is trimmed only after the server delete succeeds; a failure leaves the
            // list, cache and selection intact.
            await CloudStorageService.DeleteIntegrationPreviewAsync(previewId);
            _integrationPreviews.RemoveAll(preview => preview.Id == previewId);
            _integrationPreviewSources.Remove(previewId);
            _expandedIntegrationPreviewIds.Remove(previewId);
            if (_comparisonIntegrationPreviewId == previewId)
            {
                _comparisonIntegrationPreviewId = null;
                _integrationPreviewComparisonLinearData = null;
            }

            // Deleting the selected preview moves the selection to the goal's default preview.
            if (_selectedIntegrationPreviewId == previewId)
            {
                _selectedIntegrationPreviewId = null;
                await EnsureSelectedIntegrationPreviewReadyAsync(GetDefaultGoalIntegrationPreviewId());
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
    private List<IntegrationPreviewScaleOption> GetAllowedIntegrationPreviewScaleOptions()
    {
        // The 25% scale is always offered; 50% and 100% are added only with paid cloud preview
        // access.
        var options = new List<IntegrationPreviewScaleOption> { new() { Id = "25", DisplayName = "25%" } };
        if (HasPaidCloudPreviewAccess())
        {
            options.Add(new IntegrationPreviewScaleOption { Id = "50", DisplayName = "50%" });
            options.Add(new IntegrationPreviewScaleOption { Id = "100", DisplayName = "100%" });
        }

        return options;
    }

    #endregion
}
