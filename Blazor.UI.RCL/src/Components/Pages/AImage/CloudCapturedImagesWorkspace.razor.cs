/*
 * Runs a paged browser for cloud-stored captures, with filters, thumbnails, a fullscreen viewer,
 * per-capture download and delete, and an optional full-resolution preview. LoadWorkspaceAsync
 * fills the target list, storage usage and the first page at start-up, and later paging, filter
 * and delete actions reload only the page through LoadCapturesPageAsync and the usage through
 * ReloadUsageAsync. BuildRenderTree hands these fields to a browser shell, an ImageViewer and a
 * yes/no dialog, whose callbacks route back into the handlers here. Full-resolution previews are
 * downloaded to temporary files under one cancellation source, cached per capture id, rendered to
 * data URLs, and deleted on Dispose.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Blazor.Services.Api.CloudStorage.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Core.FITS.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.Services.View.Logic.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Shared.Model.Common;
using Shared.Model.DTO.CloudStorage;
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Components.Pages.AImage;

/// <summary>
/// Standalone capture library for cloud-backed general captures.
/// </summary>
public class CloudCapturedImagesWorkspace : Blazor.UI.RCL.Services.ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Forwards download progress to a callback at most about once per MinimumUpdateIntervalMs, so
    /// a fast transfer does not trigger a UI re-render for every chunk. Reports that reach or pass
    /// the known total always get through, so the final state is never dropped.
    /// </summary>
    private sealed class ThrottledDownloadProgressReporter : IProgress<CloudDownloadProgressInfo>
    {
        /// <summary>
        /// Milliseconds measured against Environment.TickCount64; reports arriving sooner than this
        /// after the last forwarded one are dropped unless they are terminal.
        /// </summary>
        private const long MinimumUpdateIntervalMs = 200;
        private readonly Func<CloudDownloadProgressInfo, Task> _onProgressAsync;
        /// <summary>
        /// Tick of the last forwarded report, read and written with Interlocked because progress
        /// may be reported from a thread other than the one that created the reporter.
        /// </summary>
        private long _lastUpdateTick;

        public ThrottledDownloadProgressReporter(Func<CloudDownloadProgressInfo, Task> onProgressAsync)
        {
            _onProgressAsync = onProgressAsync;
            // Starting one interval in the past makes the very first report pass the throttle
            // check at once instead of being swallowed.
            _lastUpdateTick = Environment.TickCount64 - MinimumUpdateIntervalMs;
        }

        public void Report(CloudDownloadProgressInfo value)
        {
            var currentTick = Environment.TickCount64;
            // Terminal needs a known total: with TotalBytes null every report is throttled, and a
            // report with 1000 of 1000 bytes is forwarded even 10 ms after the previous one.
            var isTerminalProgress = value.TotalBytes.HasValue &&
                                     value.BytesTransferred >= value.TotalBytes.Value;

            if (!isTerminalProgress)
            {
                // Example: last forward at tick 5000, a report at 5150 is 150 ms later, under 200,
                // so it is dropped; a report at 5210 passes.
                var lastUpdateTick = Interlocked.Read(ref _lastUpdateTick);
                if (currentTick - lastUpdateTick < MinimumUpdateIntervalMs)
                {
                    return;
                }
            }

            // The tick is recorded before the callback is started, so a report racing in right
            // behind this one sees the new time and is throttled.
            Interlocked.Exchange(ref _lastUpdateTick, currentTick);
            // The callback's Task is discarded so Report stays synchronous; its errors are not
            // observed here, which is why the callback passed in only sets a status string and
            // re-renders.
            _ = _onProgressAsync(value);
        }
    }

    /// <summary>
    /// Shared Tailwind class strings reused by the render helpers below so the desktop table and
    /// the mobile cards stay visually consistent.
    /// </summary>
    private const string StatCardClass = "rounded-2xl border border-slate-200 bg-white px-4 py-3 shadow-sm dark:border-slate-800 dark:bg-slate-900";
    private const string StatLabelClass = "text-[11px] font-semibold uppercase tracking-[0.18em] text-slate-500 dark:text-slate-400";
    private const string FieldCaptionClass = "mb-1 block text-xs font-semibold uppercase tracking-[0.2em] text-slate-500 dark:text-slate-400";
    private const string FieldInputClass = "w-full rounded-xl border border-slate-300 bg-white px-3 py-2.5 text-sm text-slate-900 outline-none transition focus:border-sky-500 focus:ring-2 focus:ring-sky-200 dark:border-slate-700 dark:bg-slate-950 dark:text-white dark:focus:border-sky-500 dark:focus:ring-sky-900";
    private const string ChipBaseClass = "rounded-full px-3 py-1.5 text-sm font-medium transition ";
    private const string InactiveChipClass = "border border-slate-300 bg-white text-slate-700 hover:border-slate-400 dark:border-slate-700 dark:bg-slate-950 dark:text-slate-200";
    private const string TableCellClass = "px-4 py-3 align-top";
    private const string TableTextCellClass = "px-4 py-3 align-top text-slate-700 dark:text-slate-200";
    /// <summary>
    /// Static markup added with AddMarkupContent, so it is inserted as raw HTML and must contain no
    /// user data.
    /// </summary>
    private const string CloudBadgeMarkup = "<span class=\"inline-flex rounded-full bg-sky-100 px-2 py-1 text-[11px] font-semibold text-sky-700 dark:bg-sky-900/30 dark:text-sky-300\">Cloud</span>";
    private const string AcceptedBadgeColors = "bg-emerald-100 text-emerald-700 dark:bg-emerald-900/30 dark:text-emerald-300";
    private const string RejectedBadgeColors = "bg-amber-100 text-amber-700 dark:bg-amber-900/30 dark:text-amber-300";

    /// <summary>
    /// Built once per type: seven left-aligned header cells from the label array, then a
    /// right-aligned Actions cell. The order must match the td cells emitted per row in
    /// RenderDesktopContent.
    /// </summary>
    private static readonly string DesktopTableHeaderMarkup =
        "<thead class=\"bg-slate-50 dark:bg-slate-950/60\"><tr>" +
        string.Concat(new[] { "Preview", "Capture", "Target", "Captured", "Filter", "Camera", "Status" }
            .Select(header => $"<th class=\"px-4 py-3 text-left font-semibold text-slate-600 dark:text-slate-300\">{header}</th>")) +
        "<th class=\"px-4 py-3 text-right font-semibold text-slate-600 dark:text-slate-300\">Actions</th></tr></thead>";

    /// <summary>
    /// Choices offered in the page-size select; _take starts at 24, which is one of them.
    /// </summary>
    private static readonly int[] PageSizeOptions = { 12, 24, 48, 96 };

    [Inject]
    protected ICapturedImageApiService CapturedImageApiService { get; set; } = default!;

    [Inject]
    protected IScheduledTargetApiService ScheduledTargetApiService { get; set; } = default!;

    [Inject]
    protected ICloudStorageApiService CloudStorageApiService { get; set; } = default!;

    [Inject]
    protected IFitsImageService FitsImageService { get; set; } = default!;

    [Inject]
    protected IFileInteropService FileInteropService { get; set; } = default!;

    [Inject]
    protected INotificationEventService NotificationService { get; set; } = default!;

    [Inject]
    protected ILogger<CloudCapturedImagesWorkspace> Logger { get; set; } = default!;

    [Inject]
    private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes>? localizer { get; set; }

    /// <summary>
    /// Captures on the current page only; cleared and refilled on every load, and the source for
    /// both the desktop and mobile layouts.
    /// </summary>
    private readonly List<CapturedImageDto> _captures = new();
    /// <summary>
    /// Maps a capture id to the temporary file its full-resolution original was downloaded to, so
    /// reopening the preview for that capture skips the download.
    /// </summary>
    private readonly Dictionary<Guid, string> _cachedFullResolutionFiles = new();
    /// <summary>
    /// Every temporary file path that Dispose must delete; compared case-insensitively so a path
    /// differing only in letter case is not tracked twice.
    /// </summary>
    private readonly HashSet<string> _tempFilesScheduledForCleanup = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Scheduled targets used for the target filter options and as a name lookup when a capture
    /// carries only a target id.
    /// </summary>
    private List<ScheduledTargetDto> _targets = new();
    /// <summary>
    /// Storage totals for the stats cards; null until the first successful usage call, when the
    /// cards show zero.
    /// </summary>
    private CloudStorageUsageDto? _usage;
    /// <summary>
    /// Capture shown in the viewer; changing it invalidates any full-resolution state, which
    /// OpenViewerAsync and CloseViewer reset.
    /// </summary>
    private CapturedImageDto? _selectedCapture;
    private CapturedImageDto? _capturePendingDelete;
    private DialogYesNo? _deleteConfirmDialog;
    /// <summary>
    /// Cancels the single in-flight full-resolution download. At most one exists; starting a new
    /// one cancels and disposes the old.
    /// </summary>
    private CancellationTokenSource? _fullResolutionDownloadCts;

    /// <summary>
    /// Starts true so the first render shows the loading state before OnInitializedAsync completes.
    /// </summary>
    private bool _isLoading = true;
    private bool _isDeleting;
    private bool _showViewer;
    private bool _showFullResolutionPreview;
    private bool _isLoadingFullResolutionPreview;
    /// <summary>
    /// Paging offset and size sent to the API; after a successful load both are overwritten with
    /// the values the server echoes back.
    /// </summary>
    private int _skip;
    private int _take = 24;
    private int _totalCount;
    /// <summary>
    /// Id of the capture whose save-to-disk download is running; only that capture's Download
    /// button is disabled and relabelled.
    /// </summary>
    private Guid? _downloadingCaptureId;
    private bool _acceptedOnly;
    private string _searchText = string.Empty;
    private string _selectedTargetIdText = string.Empty;
    private string? _statusText;
    private string? _deleteConfirmMessage;
    private string? _fullResolutionPreviewFilePath;
    private string? _fullResolutionPreviewImageDataUrl;
    private string? _fullResolutionPreviewStatus;
    private string? _fullResolutionPreviewRenderedSourcePath;

    /// <summary>
    /// Drives the Clear filters button: true when accepted-only is set or the search or target text
    /// is non-blank.
    /// </summary>
    private bool HasActiveFilters => _acceptedOnly || !string.IsNullOrWhiteSpace(_searchText) || !string.IsNullOrWhiteSpace(_selectedTargetIdText);
    /// <summary>
    /// One-based page number. Example: _skip 48 with _take 24 gives 48 / 24 + 1 = 3; a non-positive
    /// _take falls back to page 1.
    /// </summary>
    private int CurrentPage => _take > 0 ? (_skip / _take) + 1 : 1;
    /// <summary>
    /// Rounds up and never goes below 1. Example: 50 captures at 24 per page gives ceil(2.083) = 3;
    /// 0 captures still reports 1 page.
    /// </summary>
    private int TotalPages => Math.Max(1, (int)Math.Ceiling(_totalCount / (double)Math.Max(1, _take)));

    /// <summary>
    /// Blazor renders once with _isLoading true, then again after this load finishes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadWorkspaceAsync();
    }

    /// <summary>
    /// Builds three siblings by hand: the library shell with its slot fragments, the viewer bound
    /// to _selectedCapture, and the delete confirmation dialog. Sequence numbers are fixed per
    /// source position so Blazor's diff can match elements between renders; the gaps between the
    /// three blocks leave room for new parameters without renumbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each slot is a method group cast to RenderFragment, so the shell calls back into the
        // Render* methods below whenever it renders.
        builder.OpenComponent<ImageLibraryBrowserShell>(0);
        builder.AddComponentParameter(1, "EyebrowText", "Capture Library");
        builder.AddComponentParameter(2, "EyebrowIcon", "e-image");
        builder.AddComponentParameter(3, "Title", "Cloud captures, tuned for browsing");
        builder.AddComponentParameter(4, "Description", "Browse cloud-backed captures with fast paging, fullscreen preview, and per-image download or delete actions.");
        builder.AddComponentParameter(5, "StatusText", _statusText);
        builder.AddComponentParameter(6, "IsLoading", _isLoading);
        builder.AddComponentParameter(7, "IsEmpty", !_captures.Any());
        builder.AddComponentParameter(8, "LoadingText", "Loading cloud captures...");
        builder.AddComponentParameter(9, "EmptyText", "No cloud captures match the current filters yet.");
        builder.AddComponentParameter(10, "StatsContent", (RenderFragment)RenderStatsContent);
        builder.AddComponentParameter(11, "FiltersContent", (RenderFragment)RenderFiltersContent);
        builder.AddComponentParameter(12, "DesktopContent", (RenderFragment)RenderDesktopContent);
        builder.AddComponentParameter(13, "MobileContent", (RenderFragment)RenderMobileContent);
        builder.AddComponentParameter(14, "FooterContent", (RenderFragment)RenderFooterContent);
        builder.CloseComponent();

        // All capture metadata is read through _selectedCapture with null-propagation, so the
        // viewer can stay in the tree while closed and nothing is selected.
        builder.OpenComponent<ImageViewer>(20);
        // Closing through OnClose runs CloseViewer, which also cancels any full-resolution
        // download and clears the preview fields.
        builder.AddComponentParameter(21, "OnClose", EventCallback.Factory.Create(this, CloseViewer));
        builder.AddComponentParameter(22, "ImageBase64", _selectedCapture?.ThumbnailBase64);
        builder.AddComponentParameter(23, "FileName", _selectedCapture?.FileName);
        builder.AddComponentParameter(24, "CapturedAt", _selectedCapture?.CapturedAt);
        builder.AddComponentParameter(25, "Filter", GetFilterLabel(_selectedCapture));
        builder.AddComponentParameter(26, "ExposureTime", _selectedCapture?.ExposureTimeSeconds);
        builder.AddComponentParameter(27, "HFR", _selectedCapture?.HfdPixels);
        builder.AddComponentParameter(28, "DetectedStars", _selectedCapture?.StarCount);
        builder.AddComponentParameter(29, "Eccentricity", _selectedCapture?.Eccentricity);
        builder.AddComponentParameter(30, "GradeScore", _selectedCapture?.GradeScore);
        builder.AddComponentParameter(31, "GradeBand", _selectedCapture?.GradeBand);
        builder.AddComponentParameter(32, "Gain", _selectedCapture?.Gain);
        builder.AddComponentParameter(33, "Offset", _selectedCapture?.Offset);
        builder.AddComponentParameter(34, "CameraTemp", _selectedCapture?.CameraTemperature);
        builder.AddComponentParameter(35, "Binning", _selectedCapture?.Binning);
        builder.AddComponentParameter(36, "Median", _selectedCapture?.MedianAdu);
        builder.AddComponentParameter(37, "TargetName", GetTargetName(_selectedCapture));
        builder.AddComponentParameter(38, "Altitude", _selectedCapture?.AltitudeDegrees);
        builder.AddComponentParameter(39, "Azimuth", _selectedCapture?.AzimuthDegrees);
        builder.AddComponentParameter(40, "CameraName", _selectedCapture?.CameraName);
        builder.AddComponentParameter(41, "TelescopeName", _selectedCapture?.TelescopeName);
        builder.AddComponentParameter(42, "FocalLength", _selectedCapture?.FocalLength);
        builder.AddComponentParameter(43, "PixelScale", _selectedCapture?.PixelScale);
        builder.AddComponentParameter(44, "FocuserPosition", _selectedCapture?.FocuserPosition);
        builder.AddComponentParameter(45, "ImageWidth", _selectedCapture?.ImageWidth);
        builder.AddComponentParameter(46, "ImageHeight", _selectedCapture?.ImageHeight);
        builder.AddComponentParameter(47, "BitDepth", _selectedCapture?.BitDepth);
        builder.AddComponentParameter(48, "WeatherTemperature", _selectedCapture?.WeatherTemperature);
        builder.AddComponentParameter(49, "WeatherHumidity", _selectedCapture?.WeatherHumidity);
        builder.AddComponentParameter(50, "WeatherDewPoint", _selectedCapture?.WeatherDewPoint);
        builder.AddComponentParameter(51, "WeatherPressure", _selectedCapture?.WeatherPressure);
        builder.AddComponentParameter(52, "WeatherCloudCover", _selectedCapture?.WeatherCloudCover);
        builder.AddComponentParameter(53, "WeatherWindSpeed", _selectedCapture?.WeatherWindSpeed);
        builder.AddComponentParameter(54, "WeatherSkyQuality", _selectedCapture?.WeatherSkyQuality);
        builder.AddComponentParameter(55, "GuidingRmsRA", _selectedCapture?.GuidingRmsRa);
        builder.AddComponentParameter(56, "GuidingRmsDec", _selectedCapture?.GuidingRmsDec);
        builder.AddComponentParameter(57, "GuidingRmsTotal", _selectedCapture?.GuidingRmsArcsec);
        // Full-resolution controls: the toggle is always shown, enabled only per
        // CanToggleFullResolutionPreview, and mode changes and cancel requests come back to the
        // handlers below.
        builder.AddComponentParameter(58, "ShowFullResolutionToggle", true);
        // Evaluated on every render, so enabling follows the selected capture and the current
        // preview state.
        builder.AddComponentParameter(59, "FullResolutionEnabled", CanToggleFullResolutionPreview());
        builder.AddComponentParameter(60, "IsFullResolutionActive", _showFullResolutionPreview);
        builder.AddComponentParameter(61, "IsFullResolutionLoading", _isLoadingFullResolutionPreview);
        builder.AddComponentParameter(62, "FullResolutionFilePath", _fullResolutionPreviewFilePath);
        builder.AddComponentParameter(63, "FullResolutionImageUrl", _fullResolutionPreviewImageDataUrl);
        builder.AddComponentParameter(64, "FullResolutionStatusText", _fullResolutionPreviewStatus);
        builder.AddComponentParameter(65, "FullResolutionUnavailableReason", GetFullResolutionUnavailableReason());
        // The viewer passes the requested on/off state; turning it on may start a cloud download
        // that continues after this callback returns.
        builder.AddComponentParameter(66, "FullResolutionModeChangeRequested", EventCallback.Factory.Create<bool>(this, HandleFullResolutionModeChangeRequested));
        builder.AddComponentParameter(67, "CancelFullResolutionLoadRequested", EventCallback.Factory.Create(this, CancelFullResolutionDownloadAsync));
        builder.AddComponentParameter(68, "IsVisible", _showViewer);
        // Two-way binding for visibility: the viewer can hide itself by setting _showViewer
        // directly, without going through CloseViewer.
        builder.AddComponentParameter(69, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showViewer = value));
        builder.CloseComponent();

        // Confirmation dialog for deletes; ConfirmDeleteAsync fills the message and shows it, and
        // its result arrives in HandleDeleteConfirmAsync.
        builder.OpenComponent<DialogYesNo>(80);
        builder.AddComponentParameter(81, "Target", "#images-dashboard-page");
        builder.AddComponentParameter(82, "Content", _deleteConfirmMessage);
        builder.AddComponentParameter(83, "OnClose", EventCallback.Factory.Create<bool>(this, HandleDeleteConfirmAsync));
        // Stores the dialog instance once it is created; before the first render completes the
        // field is still null.
        builder.AddComponentReferenceCapture(84, value => _deleteConfirmDialog = (DialogYesNo)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Three stat cards: used bytes and object count from _usage, each 0 when usage is missing, and
    /// the total size of the filtered result set.
    /// </summary>
    private void RenderStatsContent(RenderTreeBuilder builder)
    {
        // Counts use the N0 format, so 12345 objects show with group separators in the current
        // culture.
        var stats = new (string Label, string Value)[]
        {
            ("Cloud used", FormatBytes(_usage?.TotalReadyBytes ?? 0)),
            ("Cloud objects", (_usage?.ReadyObjectCount ?? 0).ToString("N0")),
            ("Result set", $"{_totalCount} capture(s)")
        };

        foreach (var (label, value) in stats)
        {
            builder.OpenElement(0, "article");
            builder.AddAttribute(1, "class", StatCardClass);
            builder.AddMarkupContent(2, $"<div class=\"{StatLabelClass}\">{label}</div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "mt-2 text-lg font-semibold text-slate-900 dark:text-white");
            builder.AddContent(5, value);
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Renders the search box, target picker, page-size picker, accepted chips, Clear filters,
    /// Apply and Refresh. Editing a field only changes the bound field; nothing is fetched until
    /// Apply or Refresh is pressed.
    /// </summary>
    private void RenderFiltersContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-col gap-4");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex flex-col gap-3 xl:flex-row xl:items-end");

        builder.OpenElement(4, "label");
        builder.AddAttribute(5, "class", "block xl:flex-[1.8]");
        builder.AddMarkupContent(6, BuildFieldCaption("Search"));
        builder.OpenElement(7, "input");
        builder.AddAttribute(8, "class", FieldInputClass);
        builder.AddAttribute(9, "placeholder", "File, target, camera, filter, grade...");
        builder.AddAttribute(10, "value", BindConverter.FormatValue(_searchText));
        // Binds on every keystroke ("oninput"), not on blur, so _searchText is current when Apply
        // is clicked.
        builder.AddAttribute(11, "oninput", EventCallback.Factory.CreateBinder(this, value => _searchText = value!, _searchText));
        // Tells the renderer which attribute the binder updates, so the diff does not overwrite
        // the value the user is typing.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(12, "label");
        builder.AddAttribute(13, "class", "block xl:flex-1");
        builder.AddMarkupContent(14, BuildFieldCaption("Target"));
        builder.OpenElement(15, "select");
        builder.AddAttribute(16, "class", FieldInputClass);
        builder.AddAttribute(17, "value", BindConverter.FormatValue(_selectedTargetIdText));
        // The chosen option's value is kept as text and parsed to a Guid only when querying; the
        // empty "All targets" value parses to no target.
        builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, value => _selectedTargetIdText = value!, _selectedTargetIdText));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(19, "option");
        builder.AddAttribute(20, "value");
        builder.AddContent(21, "All targets");
        builder.CloseElement();
        // Options are sorted by name here on each render; _targets itself keeps the server order.
        foreach (var target in _targets.OrderBy(t => t.Name))
        {
            builder.OpenElement(22, "option");
            // The option value is the target id, which ParseSelectedTargetId later turns back into
            // a Guid.
            builder.AddAttribute(23, "value", target.Id);
            builder.AddContent(24, target.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(25, "label");
        builder.AddAttribute(26, "class", "block xl:w-40");
        builder.AddMarkupContent(27, BuildFieldCaption("Page size"));
        builder.OpenElement(28, "select");
        builder.AddAttribute(29, "class", FieldInputClass);
        builder.AddAttribute(30, "value", BindConverter.FormatValue(_take));
        // The binder converts the option text to int; the new size is used on the next Apply or
        // Refresh, with _skip left as it is until Apply resets it.
        builder.AddAttribute(31, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _take = value, _take));
        builder.SetUpdatesAttributeName("value");
        foreach (var pageSize in PageSizeOptions)
        {
            var pageSizeText = pageSize.ToString();
            builder.OpenElement(32, "option");
            builder.AddAttribute(33, "value", pageSizeText);
            builder.AddContent(34, pageSizeText);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "flex flex-col gap-3 lg:flex-row lg:items-center lg:justify-between");

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "flex flex-wrap items-center gap-2");

        builder.OpenElement(39, "button");
        builder.AddAttribute(40, "type", "button");
        // The two chips act as a toggle pair: whichever matches _acceptedOnly gets the filled
        // style, the other the shared inactive style.
        builder.AddAttribute(41, "class", ChipBaseClass + (!_acceptedOnly ? "bg-slate-900 text-white dark:bg-white dark:text-slate-950" : InactiveChipClass));
        builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAcceptedOnly(false)));
        builder.AddContent(43, "All captures");
        builder.CloseElement();

        builder.OpenElement(44, "button");
        builder.AddAttribute(45, "type", "button");
        builder.AddAttribute(46, "class", ChipBaseClass + (_acceptedOnly ? "bg-emerald-600 text-white dark:bg-emerald-500 dark:text-white" : InactiveChipClass));
        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAcceptedOnly(true)));
        builder.AddContent(48, "Accepted only");
        builder.CloseElement();

        // Shown only while some filter differs from its default; clicking it resets the fields
        // without reloading.
        if (HasActiveFilters)
        {
            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "type", "button");
            builder.AddAttribute(51, "class", "rounded-full border border-slate-300 bg-white px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:border-slate-400 dark:border-slate-700 dark:bg-slate-950 dark:text-slate-200");
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilters));
            builder.AddContent(53, "Clear filters");
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "flex flex-wrap gap-2");

        builder.OpenElement(56, "button");
        builder.AddAttribute(57, "class", "am-action-btn am-action-btn--primary");
        // Apply and Refresh are both disabled during any load so two page requests cannot overlap
        // from these buttons.
        builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFiltersAsync));
        builder.AddAttribute(59, "disabled", _isLoading);
        builder.AddContent(60, "Apply");
        builder.CloseElement();

        builder.OpenElement(61, "button");
        builder.AddAttribute(62, "class", "am-action-btn");
        // Refresh keeps the current offset and filters and first re-reads storage usage.
        builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
        builder.AddAttribute(64, "disabled", _isLoading);
        builder.AddContent(65, "Refresh");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Desktop layout: a table hidden below the lg breakpoint, with one row per capture in page
    /// order. The mobile layout is rendered at the same time and hidden by CSS instead.
    /// </summary>
    private void RenderDesktopContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "hidden overflow-hidden rounded-2xl border border-slate-200 dark:border-slate-800 lg:block");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "overflow-x-auto");
        builder.OpenElement(4, "table");
        builder.AddAttribute(5, "class", "min-w-full divide-y divide-slate-200 text-sm dark:divide-slate-800");
        // Static header markup is inserted once; its column order must stay in step with the cells
        // below.
        builder.AddMarkupContent(6, DesktopTableHeaderMarkup);
        builder.OpenElement(7, "tbody");
        builder.AddAttribute(8, "class", "divide-y divide-slate-200 bg-white dark:divide-slate-800 dark:bg-slate-900");

        // Sequence numbers inside the loop repeat for each row, which Blazor accepts because each
        // row opens with the same tr sequence.
        foreach (var capture in _captures)
        {
            builder.OpenElement(9, "tr");

            builder.OpenElement(10, "td");
            builder.AddAttribute(11, "class", TableCellClass);
            // Helpers take a single sequence number and open a region, so their inner numbering
            // cannot collide with the numbers used here.
            RenderThumbnailButton(builder, 12, capture, "overflow-hidden rounded-xl border border-slate-200 bg-slate-100 dark:border-slate-800 dark:bg-slate-950", "h-14 w-14");
            builder.CloseElement();

            builder.OpenElement(13, "td");
            builder.AddAttribute(14, "class", TableCellClass);
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "font-medium text-slate-900 dark:text-white");
            builder.AddContent(17, capture.FileName);
            builder.CloseElement();
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "mt-1 flex flex-wrap gap-1");
            builder.AddMarkupContent(20, CloudBadgeMarkup);
            // The accepted or rejected badge is built as a markup string; only fixed text and
            // class constants go into it.
            builder.AddMarkupContent(21, capture.IsAccepted
                ? $"<span class=\"inline-flex rounded-full px-2 py-1 text-[11px] font-semibold {AcceptedBadgeColors}\">Accepted</span>"
                : $"<span class=\"inline-flex rounded-full px-2 py-1 text-[11px] font-semibold {RejectedBadgeColors}\">Rejected</span>");
            RenderGradeBadge(builder, 22, capture);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(23, "td");
            builder.AddAttribute(24, "class", TableTextCellClass);
            builder.AddContent(25, GetTargetName(capture));
            builder.CloseElement();

            builder.OpenElement(26, "td");
            builder.AddAttribute(27, "class", TableTextCellClass);
            builder.AddContent(28, FormatCapturedAt(capture));
            builder.CloseElement();

            builder.OpenElement(29, "td");
            builder.AddAttribute(30, "class", TableCellClass);
            RenderFilterBadge(builder, 31, capture, "text-xs");
            builder.CloseElement();

            builder.OpenElement(32, "td");
            builder.AddAttribute(33, "class", TableTextCellClass);
            builder.AddContent(34, GetCameraLabel(capture));
            builder.CloseElement();

            builder.OpenElement(35, "td");
            builder.AddAttribute(36, "class", TableTextCellClass);
            builder.AddContent(37, GetStatusLabel(capture));
            builder.CloseElement();

            builder.OpenElement(38, "td");
            builder.AddAttribute(39, "class", TableCellClass);
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "flex justify-end gap-2");
            builder.OpenElement(42, "button");
            builder.AddAttribute(43, "class", "am-action-btn");
            // Each lambda captures its own loop variable, so the button opens the viewer for the
            // capture in that row.
            builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenViewerAsync(capture)));
            builder.AddContent(45, "View");
            builder.CloseElement();
            RenderDownloadButton(builder, 46, capture, "am-action-btn");
            RenderDeleteButton(builder, 47, capture);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Mobile layout shown below the lg breakpoint: captures are grouped by target label, each
    /// group with a heading and a count of captures on the current page.
    /// </summary>
    private void RenderMobileContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "space-y-5 lg:hidden");

        // Grouping only covers the current page, so the same target can appear on several pages
        // with different counts.
        foreach (var group in GetGroupedCaptures())
        {
            builder.OpenElement(2, "section");
            builder.AddAttribute(3, "class", "space-y-3");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex items-center justify-between");
            builder.OpenElement(6, "div");
            builder.OpenElement(7, "h3");
            builder.AddAttribute(8, "class", "text-sm font-semibold text-slate-900 dark:text-white");
            builder.AddContent(9, group.Key);
            builder.CloseElement();
            builder.OpenElement(10, "p");
            builder.AddAttribute(11, "class", "text-xs text-slate-500 dark:text-slate-400");
            // Count() enumerates the group; since groups hold only the current page this stays
            // small.
            builder.AddContent(12, $"{group.Count()} capture(s) on this page");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "grid gap-3");

            foreach (var capture in group)
            {
                builder.OpenElement(15, "article");
                builder.AddAttribute(16, "class", "rounded-3xl border border-slate-200 bg-white p-4 shadow-sm dark:border-slate-800 dark:bg-slate-900");

                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "flex gap-3");
                RenderThumbnailButton(builder, 19, capture, "h-16 w-16 shrink-0 overflow-hidden rounded-2xl border border-slate-200 bg-slate-100 dark:border-slate-800 dark:bg-slate-950", "h-full w-full");

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "min-w-0 flex-1");

                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "flex items-start justify-between gap-2");
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "min-w-0");
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "truncate text-sm font-semibold text-slate-900 dark:text-white");
                builder.AddContent(28, capture.FileName);
                builder.CloseElement();
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "mt-1 text-xs text-slate-500 dark:text-slate-400");
                builder.AddContent(31, FormatCapturedAt(capture));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(32, "button");
                builder.AddAttribute(33, "class", "am-action-btn shrink-0");
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenViewerAsync(capture)));
                builder.AddContent(35, "View");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "mt-2 flex flex-wrap gap-1.5");
                builder.AddMarkupContent(38, CloudBadgeMarkup);
                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "inline-flex rounded-full px-2 py-1 text-[11px] font-semibold " + (capture.IsAccepted ? AcceptedBadgeColors : RejectedBadgeColors));
                builder.AddContent(41, GetStatusLabel(capture));
                builder.CloseElement();
                RenderGradeBadge(builder, 42, capture);
                RenderFilterBadge(builder, 43, capture, "text-[11px]");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(44, "dl");
                builder.AddAttribute(45, "class", "mt-3 grid grid-cols-2 gap-x-3 gap-y-2 text-xs");
                builder.OpenElement(46, "div");
                builder.AddMarkupContent(47, "<dt class=\"text-slate-500 dark:text-slate-400\">Camera</dt>");
                builder.OpenElement(48, "dd");
                builder.AddAttribute(49, "class", "mt-0.5 truncate text-slate-800 dark:text-slate-200");
                builder.AddContent(50, GetCameraLabel(capture));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(51, "div");
                builder.AddMarkupContent(52, "<dt class=\"text-slate-500 dark:text-slate-400\">Status</dt>");
                builder.OpenElement(53, "dd");
                builder.AddAttribute(54, "class", "mt-0.5 text-slate-800 dark:text-slate-200");
                builder.AddContent(55, GetStatusLabel(capture));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "mt-3 flex gap-2");
                RenderDownloadButton(builder, 58, capture, "am-action-btn flex-1");
                RenderDeleteButton(builder, 59, capture);
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Footer with the shown range, page position and previous/next buttons; the buttons use the
    /// same bounds checks as the handlers they call.
    /// </summary>
    private void RenderFooterContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-col gap-3 rounded-2xl border border-slate-200 bg-slate-50 px-4 py-3 text-sm text-slate-600 dark:border-slate-800 dark:bg-slate-950/60 dark:text-slate-300 lg:flex-row lg:items-center lg:justify-between");

        builder.OpenElement(2, "div");
        // Example: _skip 24, 24 captures loaded, 60 total gives "Showing 25 - 48 of 60".
        builder.AddContent(3, $"Showing {GetRangeStart()} - {GetRangeEnd()} of {_totalCount} cloud capture(s).");
        builder.CloseElement();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "flex gap-2");

        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "class", "am-action-btn");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPageAsync));
        // Previous is disabled on the first page; PreviousPageAsync also returns early when _skip
        // is 0.
        builder.AddAttribute(9, "disabled", _isLoading || _skip == 0);
        builder.AddContent(10, "Previous");
        builder.CloseElement();

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "inline-flex items-center rounded-xl border border-slate-200 px-3 py-2 dark:border-slate-800");
        builder.AddContent(13, $"Page {CurrentPage} of {TotalPages}");
        builder.CloseElement();

        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "class", "am-action-btn");
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPageAsync));
        // Next is disabled once the last loaded item reaches the total. Example: _skip 48, 12
        // loaded, total 60 gives range end 60, so it is disabled.
        builder.AddAttribute(17, "disabled", _isLoading || GetRangeEnd() >= _totalCount);
        builder.AddContent(18, "Next");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Thumbnail button that opens the viewer. An image is shown when either thumbnail string is
    /// non-blank; otherwise a "No preview" placeholder fills the same size class.
    /// </summary>
    private void RenderThumbnailButton(RenderTreeBuilder builder, int sequence, CapturedImageDto capture, string buttonClass, string sizeClass)
    {
        // The region gives this helper its own sequence space, so callers only reserve one number
        // for it.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", buttonClass);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenViewerAsync(capture)));
        builder.AddAttribute(4, "title", "View capture fullscreen");
        // Checks both the micro and regular thumbnail; GetThumbnailSource then picks which one to
        // use.
        if (!string.IsNullOrWhiteSpace(capture.MicroThumbnailBase64) || !string.IsNullOrWhiteSpace(capture.ThumbnailBase64))
        {
            builder.OpenElement(5, "img");
            builder.AddAttribute(6, "class", $"{sizeClass} object-cover");
            builder.AddAttribute(7, "src", GetThumbnailSource(capture));
            builder.AddAttribute(8, "alt", capture.FileName);
            builder.CloseElement();
        }
        else
        {
            // The size class is reused on the placeholder so rows keep the same height with or
            // without an image.
            builder.AddMarkupContent(9, $"<div class=\"flex {sizeClass} items-center justify-center text-[10px] font-semibold uppercase tracking-[0.2em] text-slate-500 dark:text-slate-400\">No preview</div>");
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Emits nothing when GradeBand is blank; otherwise a colored badge with the band and, when
    /// present, the score after a non-breaking space. Example: band "B" with score 78 shows "B 78".
    /// </summary>
    private static void RenderGradeBadge(RenderTreeBuilder builder, int sequence, CapturedImageDto capture)
    {
        builder.OpenRegion(sequence);
        // The region is opened even when empty, so the caller's sequence slot stays stable whether
        // or not a badge appears.
        if (!string.IsNullOrWhiteSpace(capture.GradeBand))
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", GetGradeBadgeClass(capture.GradeBand) + " inline-flex rounded-full px-2 py-1 text-[11px] font-semibold");
            builder.AddContent(2, capture.GradeBand);
            if (capture.GradeScore.HasValue)
            {
                builder.OpenElement(3, "span");
                // The non-breaking space keeps the band and score together when the badge wraps.
                builder.AddContent(4, $"\u00A0{capture.GradeScore.Value}");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseRegion();
    }

    /// <summary>
    /// Filter badge whose color comes from the shared helper; the key is FilterName, or the Filter
    /// value's string form when FilterName is null.
    /// </summary>
    private static void RenderFilterBadge(RenderTreeBuilder builder, int sequence, CapturedImageDto capture, string textSizeClass)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        // The color key can differ from the shown label: a blank but non-null FilterName is passed
        // to the color helper as is, while GetFilterLabel falls back to the Filter value.
        builder.AddAttribute(1, "class", GetFilterBadgeClass(capture.FilterName ?? capture.Filter.ToString()) + $" inline-flex rounded-full px-2 py-1 {textSizeClass} font-semibold");
        builder.AddContent(2, GetFilterLabel(capture));
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Download button for one capture; it is disabled and reads "Downloading..." only while
    /// _downloadingCaptureId matches this capture.
    /// </summary>
    private void RenderDownloadButton(RenderTreeBuilder builder, int sequence, CapturedImageDto capture, string buttonClass)
    {
        // Only one id is tracked, so while one capture downloads, Download buttons on other
        // captures stay enabled.
        var isDownloading = _downloadingCaptureId == capture.Id;
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", buttonClass);
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadCaptureAsync(capture)));
        builder.AddAttribute(3, "disabled", isDownloading);
        builder.AddContent(4, isDownloading ? "Downloading..." : "Download");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Delete button for one capture; all delete buttons are disabled together while any delete is
    /// running.
    /// </summary>
    private void RenderDeleteButton(RenderTreeBuilder builder, int sequence, CapturedImageDto capture)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "am-action-btn am-action-btn--danger");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDeleteAsync(capture)));
        // _isDeleting is page-wide, not per capture.
        builder.AddAttribute(3, "disabled", _isDeleting);
        builder.AddContent(4, "Delete");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Caption markup for a form field; the text goes into raw HTML, so only fixed labels are
    /// passed in.
    /// </summary>
    private static string BuildFieldCaption(string text)
    {
        return $"<span class=\"{FieldCaptionClass}\">{text}</span>";
    }

    /// <summary>
    /// Converts the stored timestamp to the machine's local time before formatting, for example
    /// "2024-03-05 21:40" style output.
    /// </summary>
    private static string FormatCapturedAt(CapturedImageDto capture)
    {
        return capture.CapturedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
    }

    /// <summary>
    /// Blank or missing camera names show as "-".
    /// </summary>
    private static string GetCameraLabel(CapturedImageDto capture)
    {
        return string.IsNullOrWhiteSpace(capture.CameraName) ? "-" : capture.CameraName;
    }

    /// <summary>
    /// Initial load: targets, storage usage and the first page are requested together and awaited
    /// with Task.WhenAll. If any call fails, the catch clears the page and zeroes the total, so a
    /// partial result is not shown next to a failure message.
    /// </summary>
    private async Task LoadWorkspaceAsync()
    {
        _isLoading = true;
        _statusText = "Loading cloud capture library...";

        try
        {
            // All three calls are started before any await so they run concurrently.
            var targetsTask = ScheduledTargetApiService.GetScheduledTargetsAsync(false);
            var usageTask = CloudStorageApiService.GetUsageAsync();
            var capturesTask = CapturedImageApiService.GetCloudCapturedImagesAsync(
                _skip,
                _take,
                true,
                _searchText,
                ParseSelectedTargetId(),
                _acceptedOnly);

            // WhenAll rethrows the first failure, which sends control to the catch with the
            // already-started tasks left as they are.
            await Task.WhenAll(targetsTask, usageTask, capturesTask);

            // Awaiting the completed tasks again just unwraps their results; the first await
            // already waited for all three.
            _targets = (await targetsTask).ToList();
            _usage = await usageTask;

            var result = await capturesTask;
            _captures.Clear();
            if (result?.Items != null)
            {
                _captures.AddRange(result.Items);
                _totalCount = result.TotalCount;
                // The server's echoed paging replaces the local values, so a clamped offset or
                // size from the server is what the footer shows.
                _skip = result.Skip;
                _take = result.Take;
            }
            else
            {
                // A null result or item list counts as an empty page; _skip and _take keep their
                // previous values.
                _totalCount = 0;
            }

            _statusText = _totalCount == 0
                ? "No cloud captures are available for the current filters."
                : $"Loaded {_totalCount} cloud capture(s).";
        }
        catch (Exception ex)
        {
            // The error text from the exception goes into both the status line and an error toast.
            Logger.LogError(ex, "Failed to load cloud capture workspace");
            _captures.Clear();
            _totalCount = 0;
            _statusText = $"Failed to load cloud captures: {ex.Message}";
            ShowToast(EToastType.Error, _statusText, "Cloud Service");
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Reloads just the current page with the current filters and paging. Unlike LoadWorkspaceAsync
    /// it does not refresh targets or usage, and on failure it keeps the previously loaded captures
    /// and total.
    /// </summary>
    private async Task LoadCapturesPageAsync()
    {
        _isLoading = true;
        _statusText = "Refreshing cloud captures...";

        try
        {
            // The third argument is passed as true here just as in LoadWorkspaceAsync, so both
            // loads send the same query shape.
            var result = await CapturedImageApiService.GetCloudCapturedImagesAsync(
                _skip,
                _take,
                true,
                _searchText,
                ParseSelectedTargetId(),
                _acceptedOnly);

            // The list is cleared only after the call returns, so the old page stays visible while
            // the request is in flight.
            _captures.Clear();
            if (result?.Items != null)
            {
                _captures.AddRange(result.Items);
                _totalCount = result.TotalCount;
                // Server values win; for example, if the server returns fewer items than
                // requested, the range end follows _captures.Count.
                _skip = result.Skip;
                _take = result.Take;
            }
            else
            {
                _totalCount = 0;
            }

            _statusText = _totalCount == 0
                ? "No cloud captures are available for the current filters."
                : $"Showing cloud captures {GetRangeStart()} - {GetRangeEnd()} of {_totalCount}.";
        }
        catch (Exception ex)
        {
            // Captures and total are deliberately left untouched here, so the previous page
            // remains on screen.
            Logger.LogError(ex, "Failed to load cloud capture page");
            _statusText = $"Failed to load cloud captures: {ex.Message}";
            ShowToast(EToastType.Error, _statusText, "Cloud Service");
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Refreshes storage usage; failures are logged as warnings and the old usage stays, so the
    /// page reload that follows still runs.
    /// </summary>
    private async Task ReloadUsageAsync()
    {
        try
        {
            _usage = await CloudStorageApiService.GetUsageAsync();
        }
        catch (Exception ex)
        {
            // No toast here; callers go on to the page reload, which reports its own errors.
            Logger.LogWarning(ex, "Failed to refresh cloud storage usage");
        }
    }

    /// <summary>
    /// Filter changes go back to the first page, since the old offset may lie beyond the new result
    /// set.
    /// </summary>
    private async Task ApplyFiltersAsync()
    {
        _skip = 0;
        await LoadCapturesPageAsync();
    }

    /// <summary>
    /// Only sets the flag; the chip restyles on the re-render after the click, but the list changes
    /// only on Apply.
    /// </summary>
    private void SetAcceptedOnly(bool acceptedOnly)
    {
        _acceptedOnly = acceptedOnly;
    }

    /// <summary>
    /// Resets the search, target and accepted-only fields to defaults without fetching; the next
    /// Apply or Refresh uses them.
    /// </summary>
    private void ClearFilters()
    {
        _searchText = string.Empty;
        _selectedTargetIdText = string.Empty;
        _acceptedOnly = false;
    }

    /// <summary>
    /// Usage is refreshed first and awaited, then the page; a usage failure does not stop the page
    /// reload.
    /// </summary>
    private async Task ReloadAsync()
    {
        await ReloadUsageAsync();
        await LoadCapturesPageAsync();
    }

    /// <summary>
    /// Steps back one page, clamped at zero. Example: _skip 10 with _take 24 becomes 0, not -14.
    /// </summary>
    private async Task PreviousPageAsync()
    {
        if (_skip == 0)
        {
            return;
        }

        // Clamping also covers an offset that is not a multiple of the page size after the page
        // size changed.
        _skip = Math.Max(0, _skip - _take);
        await LoadCapturesPageAsync();
    }

    /// <summary>
    /// Steps forward by one page size unless the current page already reaches the total.
    /// </summary>
    private async Task NextPageAsync()
    {
        // Same bound the Next button uses, checked again in case the handler runs while the button
        // state is stale.
        if (GetRangeEnd() >= _totalCount)
        {
            return;
        }

        _skip += _take;
        await LoadCapturesPageAsync();
    }

    /// <summary>
    /// Opens the viewer for a capture. Selecting a different capture first cancels any
    /// full-resolution download and clears all preview fields, while reselecting the same capture
    /// keeps them so an already rendered preview is reused.
    /// </summary>
    private async Task OpenViewerAsync(CapturedImageDto capture)
    {
        // Comparison is by id, so a fresh DTO for the same capture after a reload still counts as
        // the same selection.
        if (_selectedCapture?.Id != capture.Id)
        {
            CancelAndDisposeFullResolutionDownload();
            _showFullResolutionPreview = false;
            _isLoadingFullResolutionPreview = false;
            _fullResolutionPreviewFilePath = null;
            _fullResolutionPreviewImageDataUrl = null;
            _fullResolutionPreviewStatus = null;
            _fullResolutionPreviewRenderedSourcePath = null;
        }

        _selectedCapture = capture;
        _showViewer = true;
        // Re-renders through InvokeAsync so the call is marshalled to the renderer's context.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Cancels and disposes any download, hides the viewer, clears every preview field and the
    /// selection. Cached files stay on disk and in the cache for a later reopen.
    /// </summary>
    private void CloseViewer()
    {
        CancelAndDisposeFullResolutionDownload();
        _showViewer = false;
        _showFullResolutionPreview = false;
        _isLoadingFullResolutionPreview = false;
        _fullResolutionPreviewFilePath = null;
        _fullResolutionPreviewImageDataUrl = null;
        _fullResolutionPreviewStatus = null;
        _fullResolutionPreviewRenderedSourcePath = null;
        _selectedCapture = null;
    }

    /// <summary>
    /// Saves a capture's original to a user-chosen file. The save dialog runs first; a blank path
    /// ends the method without touching state. Success, missing original and failure each set the
    /// status line and show a toast, and the downloading marker is always cleared.
    /// </summary>
    private async Task DownloadCaptureAsync(CapturedImageDto capture)
    {
        // Path.GetFileName strips any folders from the stored name, so "night1/M31.fits" is
        // suggested as "M31.fits"; with no name the id in N format plus ".fits" is used.
        var suggestedName = string.IsNullOrWhiteSpace(capture.FileName)
            ? $"{capture.Id:N}.fits"
            : Path.GetFileName(capture.FileName);
        // The filter string is derived from the suggested name's extension so the dialog offers
        // the matching file type first.
        var destinationPath = await FileInteropService.PickSaveFileAsync(
            suggestedName,
            BuildSaveFileFilters(suggestedName));

        // A blank path from the picker is treated as no destination chosen, and nothing is
        // downloaded.
        if (string.IsNullOrWhiteSpace(destinationPath))
        {
            return;
        }

        // Set before the download so the next render shows this capture's button as busy.
        _downloadingCaptureId = capture.Id;
        _statusText = $"Downloading '{suggestedName}'...";

        try
        {
            // No progress reporter or token is passed here, so this save cannot be cancelled from
            // this component.
            var result = await CloudStorageApiService.DownloadCapturedImageOriginalAsync(capture.Id, destinationPath);
            // A null result means the service found no original for this id, reported as a warning
            // rather than an error.
            if (result == null)
            {
                _statusText = $"'{suggestedName}' is not available in cloud storage.";
                ShowToast(EToastType.Warning, _statusText, "Cloud Service");
                return;
            }

            _statusText = $"Downloaded '{result.FileName}' ({FormatBytes(result.BytesDownloaded)}).";
            ShowToast(EToastType.Success, _statusText, "Cloud Service");
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to download cloud capture {CapturedImageId}", capture.Id);
            _statusText = $"Failed to download '{suggestedName}': {ex.Message}";
            ShowToast(EToastType.Error, _statusText, "Cloud Service");
        }
        finally
        {
            // Cleared in finally so the button re-enables after success, absence or failure.
            _downloadingCaptureId = null;
        }
    }

    /// <summary>
    /// Remembers the capture and builds the prompt, then shows the dialog; the answer is handled in
    /// HandleDeleteConfirmAsync. If the dialog reference has not been captured yet, nothing is
    /// shown.
    /// </summary>
    private async Task ConfirmDeleteAsync(CapturedImageDto capture)
    {
        _capturePendingDelete = capture;
        _deleteConfirmMessage = $"Delete '{capture.FileName}' from AstroManager Cloud and remove its capture record?";
        if (_deleteConfirmDialog != null)
        {
            // Show returns once the dialog is shown; the user's answer arrives separately through
            // the OnClose callback.
            await _deleteConfirmDialog.Show();
        }
    }

    /// <summary>
    /// Deletes the pending capture when confirmed. The pending capture is cleared first so a second
    /// callback cannot delete it twice, then the cloud object and any cached preview file are
    /// removed, the viewer closes if it showed this capture, and usage and page are reloaded.
    /// </summary>
    private async Task HandleDeleteConfirmAsync(bool confirmed)
    {
        // A cancelled dialog, or a callback without a pending capture, just clears the pending
        // reference.
        if (!confirmed || _capturePendingDelete == null)
        {
            _capturePendingDelete = null;
            return;
        }

        // Copied to a local before clearing the field, so the rest of the method works on this
        // capture even if another delete is requested meanwhile.
        var capture = _capturePendingDelete;
        _capturePendingDelete = null;

        _isDeleting = true;
        _statusText = $"Deleting '{capture.FileName}'...";

        try
        {
            // Only after this call succeeds are the cached file and viewer state cleaned up; a
            // failure leaves them as they were.
            await CloudStorageApiService.DeleteCloudCapturedImageAsync(capture.Id);
            // The temporary full-resolution file for this capture is deleted now rather than
            // waiting for Dispose.
            RemoveCachedFullResolutionFile(capture.Id);

            // Closing the viewer for the deleted capture also cancels any full-resolution download
            // for it.
            if (_selectedCapture?.Id == capture.Id)
            {
                CloseViewer();
            }

            // Deleting the only item on a later page steps back one page so the reload does not
            // land on an empty page. Example: _skip 24, _take 24, one capture left gives _skip 0.
            if (_captures.Count == 1 && _skip > 0)
            {
                _skip = Math.Max(0, _skip - _take);
            }

            // Usage is reloaded before the page so the stats cards reflect the freed storage on
            // the same re-render.
            await ReloadUsageAsync();
            await LoadCapturesPageAsync();
            ShowToast(EToastType.Success, $"Deleted '{capture.FileName}' from cloud storage.", "Cloud Service");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to delete cloud capture {CapturedImageId}", capture.Id);
            _statusText = $"Failed to delete '{capture.FileName}': {ex.Message}";
            ShowToast(EToastType.Error, _statusText, "Cloud Service");
        }
        finally
        {
            _isDeleting = false;
        }
    }

    /// <summary>
    /// The toggle is enabled when the selected capture has a cloud original, or while a preview
    /// from a file is already showing so it can still be switched off.
    /// </summary>
    private bool CanToggleFullResolutionPreview() =>
        _selectedCapture?.IsCloudAvailable == true
        || (_showFullResolutionPreview && !string.IsNullOrWhiteSpace(_fullResolutionPreviewFilePath));

    /// <summary>
    /// Chooses the text shown when full resolution cannot be used: one message with no selection,
    /// one when the capture is marked cloud-available, and one when it is not.
    /// </summary>
    private string GetFullResolutionUnavailableReason()
    {
        if (_selectedCapture == null)
        {
            return "No full-resolution source is available for this capture.";
        }

        if (_selectedCapture.IsCloudAvailable)
        {
            return "The full-resolution original is not currently available.";
        }

        return "This capture does not currently have a cloud original available.";
    }

    /// <summary>
    /// Handles the viewer's full-resolution toggle. Turning it off only hides the preview and keeps
    /// the rendered data for reuse. Turning it on tries the cache first, then refuses when the
    /// capture has no cloud original, and otherwise starts a background download.
    /// </summary>
    private async Task HandleFullResolutionModeChangeRequested(bool enabled)
    {
        // Switching off leaves the file path and data URL in place, so turning it on again for the
        // same capture re-shows it without re-rendering.
        if (!enabled)
        {
            _showFullResolutionPreview = false;
            await InvokeAsync(StateHasChanged);
            return;
        }

        if (_selectedCapture == null)
        {
            return;
        }

        // The cache check also drops entries whose file has disappeared, so a deleted temp file
        // falls through to a fresh download.
        if (TryGetCachedFullResolutionPath(_selectedCapture.Id, out var cachedPath))
        {
            // The loading flag and status are shown before rendering because turning a large file
            // into a data URL can take noticeable time.
            _isLoadingFullResolutionPreview = true;
            _fullResolutionPreviewStatus = "Preparing cached full resolution image...";
            await InvokeAsync(StateHasChanged);

            try
            {
                await ShowFullResolutionPreviewFromFileAsync(cachedPath, "Showing cached full resolution image.");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(
                    ex,
                    "Failed to prepare cached full resolution image for cloud capture {CapturedImageId}",
                    _selectedCapture.Id);
                _showFullResolutionPreview = false;
                _fullResolutionPreviewStatus = $"Failed to load full resolution image: {ex.Message}";
            }
            finally
            {
                _isLoadingFullResolutionPreview = false;
            }

            await InvokeAsync(StateHasChanged);
            return;
        }

        // Without a cloud original there is nothing to download; the status explains why and the
        // preview stays off.
        if (!_selectedCapture.IsCloudAvailable)
        {
            _fullResolutionPreviewStatus = "The full-resolution original is not available for this capture.";
            await InvokeAsync(StateHasChanged);
            return;
        }

        // Returns without awaiting the download; progress and completion reach the UI through
        // status updates and re-renders.
        StartCloudFullResolutionDownload(_selectedCapture);
    }

    /// <summary>
    /// Replaces any running full-resolution download with a new one for this capture. The new token
    /// source is stored before the task starts, so the task's finally can recognise whether it is
    /// still the current download.
    /// </summary>
    private void StartCloudFullResolutionDownload(CapturedImageDto capture)
    {
        // Cancelling first means at most one full-resolution download runs at a time.
        CancelAndDisposeFullResolutionDownload();
        _isLoadingFullResolutionPreview = true;
        _fullResolutionPreviewStatus = "Preparing full resolution download...";
        // Each download gets its own source, passed to the task, so a stale task never cancels or
        // disposes a newer download's source.
        var cts = new CancellationTokenSource();
        _fullResolutionDownloadCts = cts;
        // Fire-and-forget re-render so the loading state appears right away without awaiting.
        _ = InvokeAsync(() => StateHasChanged());
        // The task handles its own errors and cancellation, so the discarded Task does not carry
        // exceptions out.
        _ = DownloadCloudFullResolutionPreviewAsync(capture, cts);
    }

    /// <summary>
    /// Requests cancellation of the running full-resolution download; the download task itself sets
    /// the final status and disposes the source. Does nothing when no download is loading.
    /// </summary>
    private Task CancelFullResolutionDownloadAsync()
    {
        // Both checks are needed: the source can be cleared by the finished task while the loading
        // flag is still set, and the reverse.
        if (!_isLoadingFullResolutionPreview || _fullResolutionDownloadCts == null)
        {
            return Task.CompletedTask;
        }

        _fullResolutionPreviewStatus = "Canceling full resolution download...";
        // Only cancels; disposal stays with the download task's finally or with
        // CancelAndDisposeFullResolutionDownload.
        _fullResolutionDownloadCts.Cancel();
        return InvokeAsync(() => StateHasChanged());
    }

    /// <summary>
    /// Background worker for one full-resolution download. It reuses a cached file if one appeared,
    /// otherwise downloads into a unique temp file with throttled progress, records the file in the
    /// cache and cleanup set, and renders it unless cancelled. Every exit clears the loading flag
    /// and re-renders; the token source is disposed only if it is still the current one.
    /// </summary>
    private async Task DownloadCloudFullResolutionPreviewAsync(CapturedImageDto capture, CancellationTokenSource cts)
    {
        try
        {
            // Checked again here because a cached file may exist by the time this task runs.
            if (TryGetCachedFullResolutionPath(capture.Id, out var cachedPath))
            {
                await ShowFullResolutionPreviewFromFileAsync(cachedPath, "Showing cached full resolution image.");
                return;
            }

            // A new unique path per download, so an earlier partial file never collides with this
            // one.
            var tempFilePath = BuildTempFullResolutionPath(capture);
            // Progress only rewrites the status line and re-renders; the reporter drops most
            // intermediate updates.
            var progress = CreateThrottledDownloadProgress(async info =>
            {
                _fullResolutionPreviewStatus = BuildFullResolutionDownloadStatus(info);
                await InvokeAsync(() => StateHasChanged());
            });

            var result = await CloudStorageApiService.DownloadCapturedImageOriginalAsync(
                capture.Id,
                tempFilePath,
                progress,
                cts.Token);

            // A null result means no original in cloud storage; the finally still clears the
            // loading flag and re-renders.
            if (result == null)
            {
                _fullResolutionPreviewStatus = "Full resolution image is not available in cloud storage.";
                return;
            }

            // Removes and deletes any older cached file for this capture before recording the new
            // one, so one capture keeps at most one cached file.
            RemoveCachedFullResolutionFile(capture.Id);
            _cachedFullResolutionFiles[capture.Id] = result.FilePath;
            // Registered for deletion on Dispose even if the preview is never shown.
            _tempFilesScheduledForCleanup.Add(result.FilePath);
            // The file is kept for later even when cancellation came in after the transfer
            // finished; only the rendering is skipped.
            if (cts.IsCancellationRequested)
            {
                return;
            }

            await ShowFullResolutionPreviewFromFileAsync(
                result.FilePath,
                $"Downloaded {FormatBytes(result.BytesDownloaded)} full resolution image.");
        }
        catch (OperationCanceledException)
        {
            // Cancellation through the token ends here with a status message instead of an error
            // log.
            _fullResolutionPreviewStatus = "Full resolution download canceled.";
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to download full resolution image for cloud capture {CapturedImageId}", capture.Id);
            _fullResolutionPreviewStatus = $"Failed to load full resolution image: {ex.Message}";
        }
        finally
        {
            // The loading flag is cleared on every exit path: success, absence, cancel and
            // failure.
            _isLoadingFullResolutionPreview = false;
            // A newer download may have replaced the source; disposing only when it is still this
            // task's source leaves the newer one untouched.
            if (ReferenceEquals(_fullResolutionDownloadCts, cts))
            {
                _fullResolutionDownloadCts.Dispose();
                _fullResolutionDownloadCts = null;
            }

            // Final re-render so the last status, the preview or the error becomes visible.
            await InvokeAsync(() => StateHasChanged());
        }
    }

    /// <summary>
    /// Wraps the callback in the throttling reporter; static because the reporter keeps its own
    /// state.
    /// </summary>
    private static IProgress<CloudDownloadProgressInfo> CreateThrottledDownloadProgress(
        Func<CloudDownloadProgressInfo, Task> onProgressAsync)
    {
        return new ThrottledDownloadProgressReporter(onProgressAsync);
    }

    /// <summary>
    /// Looks up a cached full-resolution file for a capture and checks it still exists on disk. A
    /// stale entry whose file is gone is removed from both the cache and the cleanup set, and the
    /// out path is set to empty.
    /// </summary>
    private bool TryGetCachedFullResolutionPath(Guid captureId, out string cachedPath)
    {
        // The null-forgiving out lets the lookup fill cachedPath; a missing key leaves it null,
        // which the next check skips.
        if (_cachedFullResolutionFiles.TryGetValue(captureId, out cachedPath!) && File.Exists(cachedPath))
        {
            return true;
        }

        // Reached when the key exists but the file is gone, in which case both maps are pruned so
        // the next lookup is a plain miss.
        if (!string.IsNullOrWhiteSpace(cachedPath))
        {
            _cachedFullResolutionFiles.Remove(captureId);
            _tempFilesScheduledForCleanup.Remove(cachedPath);
        }

        // Callers get an empty string rather than null on a miss.
        cachedPath = string.Empty;
        return false;
    }

    /// <summary>
    /// Builds a unique temp file path for a capture's original, keeping the stored file's extension
    /// and defaulting to ".fits". Example: FileName "M31_L.xisf" with id 1a2b... gives
    /// "&lt;temp&gt;/AstroManager/CloudCaptureLibrary/1a2b...-&lt;new guid&gt;.xisf".
    /// </summary>
    private string BuildTempFullResolutionPath(CapturedImageDto capture)
    {
        // Same fallback name as the save dialog, so a capture without a file name also ends up
        // with ".fits".
        var extension = Path.GetExtension(string.IsNullOrWhiteSpace(capture.FileName)
            ? $"{capture.Id:N}.fits"
            : Path.GetFileName(capture.FileName));
        if (string.IsNullOrWhiteSpace(extension))
        {
            extension = ".fits";
        }

        // The directory is created on demand; CreateDirectory does nothing if it already exists.
        var tempDir = Path.Combine(Path.GetTempPath(), "AstroManager", "CloudCaptureLibrary");
        Directory.CreateDirectory(tempDir);
        // The extra random Guid keeps repeated downloads of the same capture in separate files.
        return Path.Combine(tempDir, $"{capture.Id:N}-{Guid.NewGuid():N}{extension}");
    }

    /// <summary>
    /// Formats a progress line. Example: 524288 of 2097152 bytes with Percent 25 gives "512 KB / 2
    /// MB (25%)"; with an unknown or zero total only the transferred bytes are shown.
    /// </summary>
    private static string BuildFullResolutionDownloadStatus(CloudDownloadProgressInfo info)
    {
        // A zero total is treated like an unknown one.
        if (info.TotalBytes.HasValue && info.TotalBytes.Value > 0)
        {
            var percent = info.Percent ?? 0;
            return $"Downloading full resolution image: {FormatBytes(info.BytesTransferred)} / {FormatBytes(info.TotalBytes.Value)} ({percent:F0}%)";
        }

        return $"Downloading full resolution image: {FormatBytes(info.BytesTransferred)}";
    }

    /// <summary>
    /// Reads a FITS file's raw pixel data and produces an encoded preview image as a data URL,
    /// returning null when the read yields no pixels or non-positive dimensions.
    /// </summary>
    private async Task<string?> GenerateFullResolutionDataUrlAsync(string filePath)
    {
        var (rawData, width, height) = await FitsImageService.ReadRawPixelDataAsync(filePath);
        // Empty data or a zero dimension means nothing can be rendered; callers then show the
        // could-not-render status.
        if (rawData.Length == 0 || width <= 0 || height <= 0)
        {
            return null;
        }

        // The source width and height are passed for both pairs of size arguments, together with
        // fixed arguments for the remaining parameters.
        var (imageBytes, _, _) = await FitsImageService.GenerateStretchedPreviewFromRawAsync(
            rawData,
            width,
            height,
            width,
            height,
            0.3,
            0.1,
            99.95,
            true,
            null,
            null,
            null);

        return BuildImageDataUrl(imageBytes);
    }

    /// <summary>
    /// Shows a local file as the full-resolution preview. It re-renders the data URL only when the
    /// path differs from the last rendered source or no data URL exists, and drops the result if
    /// the selected capture changed during rendering. The preview is enabled only when a data URL
    /// exists.
    /// </summary>
    private async Task ShowFullResolutionPreviewFromFileAsync(string filePath, string successStatus)
    {
        // The selection is captured before any await so a later switch to another capture can be
        // detected.
        var selectedCapture = _selectedCapture;
        _fullResolutionPreviewFilePath = filePath;
        // Path comparison ignores case, so the same file under differently cased paths is not
        // rendered twice.
        if (!string.Equals(_fullResolutionPreviewRenderedSourcePath, filePath, StringComparison.OrdinalIgnoreCase) ||
            string.IsNullOrWhiteSpace(_fullResolutionPreviewImageDataUrl))
        {
            _fullResolutionPreviewStatus = "Rendering full resolution image...";
            await InvokeAsync(() => StateHasChanged());
            var dataUrl = await GenerateFullResolutionDataUrlAsync(filePath);
            // If the user opened another capture while rendering, this result belongs to the old
            // one and is discarded.
            if (!ReferenceEquals(selectedCapture, _selectedCapture))
            {
                return;
            }

            _fullResolutionPreviewImageDataUrl = dataUrl;
        }
        // Recorded even when rendering produced no URL; the blank-URL check above still forces a
        // retry next time.
        _fullResolutionPreviewRenderedSourcePath = filePath;
        // Example: a file that yields a null data URL leaves the preview off and sets the
        // could-not-render status.
        _showFullResolutionPreview = !string.IsNullOrWhiteSpace(_fullResolutionPreviewImageDataUrl);
        _fullResolutionPreviewStatus = _showFullResolutionPreview
            ? successStatus
            : "The full-resolution image could not be rendered for fullscreen viewing.";
    }

    /// <summary>
    /// Wraps encoded image bytes as a data URL, returning null for an empty array. When the first
    /// four bytes match the fixed values checked below the MIME type is image/png, otherwise
    /// image/jpeg.
    /// </summary>
    private static string? BuildImageDataUrl(byte[] imageBytes)
    {
        if (imageBytes.Length == 0)
        {
            return null;
        }

        // The length check of 8 guards the indexed reads; any array shorter than 8 bytes is
        // labelled JPEG.
        var mimeType = imageBytes.Length >= 8 &&
                       imageBytes[0] == 0x89 &&
                       imageBytes[1] == 0x50 &&
                       imageBytes[2] == 0x4E &&
                       imageBytes[3] == 0x47
            ? "image/png"
            : "image/jpeg";

        return $"data:{mimeType};base64,{Convert.ToBase64String(imageBytes)}";
    }

    /// <summary>
    /// Cancels and disposes the current full-resolution token source and clears the field. The
    /// running task then sees the field no longer points to its source and skips its own disposal.
    /// </summary>
    private void CancelAndDisposeFullResolutionDownload()
    {
        if (_fullResolutionDownloadCts == null)
        {
            return;
        }

        // Cancel can throw if the source was disposed elsewhere; that case is swallowed so
        // disposal and clearing still happen.
        try
        {
            _fullResolutionDownloadCts.Cancel();
        }
        catch (ObjectDisposedException)
        {
            // Already disposed/canceled by the owning download task.
        }

        // Disposing after cancel is what the download task's ReferenceEquals check relies on to
        // avoid a second dispose.
        _fullResolutionDownloadCts.Dispose();
        _fullResolutionDownloadCts = null;
    }

    /// <summary>
    /// Removes a capture's cached full-resolution file from the cache and the cleanup set, then
    /// deletes it from disk. Missing entries do nothing, and delete failures are logged at debug
    /// level only.
    /// </summary>
    private void RemoveCachedFullResolutionFile(Guid captureId)
    {
        // Remove with out both takes the entry and returns its path in one step.
        if (!_cachedFullResolutionFiles.Remove(captureId, out var cachedPath) || string.IsNullOrWhiteSpace(cachedPath))
        {
            return;
        }

        // Dropped from the cleanup set before deleting, so Dispose will not retry this path even
        // if the delete fails.
        _tempFilesScheduledForCleanup.Remove(cachedPath);
        try
        {
            if (File.Exists(cachedPath))
            {
                File.Delete(cachedPath);
            }
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Unable to delete cached cloud capture preview file {TempFilePath}", cachedPath);
        }
    }

    /// <summary>
    /// Returns null for empty or unparsable target text, meaning no target filter.
    /// </summary>
    private Guid? ParseSelectedTargetId()
    {
        return Guid.TryParse(_selectedTargetIdText, out var parsed) ? parsed : null;
    }

    /// <summary>
    /// Builds the save-dialog filter string as description|pattern pairs, picked by the lowercased
    /// extension. Example: "M31.FIT" becomes ".fit" and gets the FITS filter; unknown extensions
    /// only offer all files.
    /// </summary>
    private static string BuildSaveFileFilters(string suggestedName)
    {
        // The null-conditional covers a null extension, which falls to the default arm.
        var extension = Path.GetExtension(suggestedName)?.ToLowerInvariant();
        return extension switch
        {
            ".fits" or ".fit" => "FITS files|*.fits;*.fit|All files|*.*",
            ".xisf" => "XISF files|*.xisf|All files|*.*",
            ".tif" or ".tiff" => "TIFF files|*.tif;*.tiff|All files|*.*",
            _ => "All files|*.*"
        };
    }

    /// <summary>
    /// Picks a thumbnail through the shared helper and wraps it as a JPEG data URL, or returns null
    /// when the helper returns blank.
    /// </summary>
    private static string? GetThumbnailSource(CapturedImageDto capture)
    {
        var thumbnail = Blazor.UI.RCL.Helpers.ImageDisplayHelpers.GetPreferredThumbnail(
            capture.ThumbnailBase64,
            capture.MicroThumbnailBase64,
            true);
        // Always labelled image/jpeg, whichever of the two thumbnails was chosen.
        return string.IsNullOrWhiteSpace(thumbnail) ? null : $"data:image/jpeg;base64,{thumbnail}";
    }

    /// <summary>
    /// Resolves a capture's target label: the stored target name first, then a lookup of the
    /// scheduled id in _targets, then "Unknown target" when that id is not found, "Unassigned" with
    /// no id, and "-" for no capture.
    /// </summary>
    private string GetTargetName(CapturedImageDto? capture)
    {
        if (capture == null) return "-";
        if (!string.IsNullOrWhiteSpace(capture.TargetName)) return capture.TargetName!;
        if (capture.ScheduledTargetId.HasValue)
        {
            // The lookup uses the loaded target list, so a target missing from it shows as
            // "Unknown target" even with a valid id.
            return _targets.FirstOrDefault(target => target.Id == capture.ScheduledTargetId.Value)?.Name ?? "Unknown target";
        }

        return "Unassigned";
    }

    /// <summary>
    /// Label for the filter: FilterName when non-blank, else the Filter value as text, else "-".
    /// </summary>
    private static string GetFilterLabel(CapturedImageDto? capture)
    {
        if (capture == null) return "-";
        if (!string.IsNullOrWhiteSpace(capture.FilterName)) return capture.FilterName;
        // ToString on the Filter value gives its name or numeric text; a blank result becomes "-".
        var value = capture.Filter.ToString();
        return string.IsNullOrWhiteSpace(value) ? "-" : value;
    }

    /// <summary>
    /// Every capture is either accepted or rejected here; there is no third state.
    /// </summary>
    private static string GetStatusLabel(CapturedImageDto capture)
    {
        return capture.IsAccepted ? "Accepted" : "Rejected";
    }

    /// <summary>
    /// Groups the current page by the same target label shown in the table and sorts groups
    /// case-insensitively, so "m31" and "M42" sort as if both were upper case.
    /// </summary>
    private IEnumerable<IGrouping<string, CapturedImageDto>> GetGroupedCaptures()
    {
        // Using GetTargetName as the key puts captures with no target under "Unassigned" and
        // unresolved ids under "Unknown target".
        return _captures.GroupBy(GetTargetName).OrderBy(group => group.Key, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Delegates to the shared helper so badge colors match other image views.
    /// </summary>
    private static string GetFilterBadgeClass(string? filter)
    {
        return Blazor.UI.RCL.Helpers.ImageDisplayHelpers.GetFilterBadgeClass(filter);
    }

    /// <summary>
    /// Maps a grade band to colors after trimming and upper-casing, so " b " gets the B colors.
    /// Null, blank or any other band gets the neutral gray.
    /// </summary>
    private static string GetGradeBadgeClass(string? gradeBand)
    {
        return (gradeBand ?? string.Empty).Trim().ToUpperInvariant() switch
        {
            "A" => "bg-emerald-100 text-emerald-800 dark:bg-emerald-900/30 dark:text-emerald-300",
            "B" => "bg-blue-100 text-blue-800 dark:bg-blue-900/30 dark:text-blue-300",
            "C" => "bg-amber-100 text-amber-800 dark:bg-amber-900/30 dark:text-amber-300",
            "D" => "bg-orange-100 text-orange-800 dark:bg-orange-900/30 dark:text-orange-300",
            "E" => "bg-red-100 text-red-800 dark:bg-red-900/30 dark:text-red-300",
            _ => "bg-gray-100 text-gray-700 dark:bg-gray-700 dark:text-gray-300"
        };
    }

    /// <summary>
    /// One-based first item shown; 0 for an empty result so the footer reads "0 - 0 of 0".
    /// </summary>
    private int GetRangeStart() => _totalCount == 0 ? 0 : _skip + 1;
    /// <summary>
    /// Last item shown, capped at the total. Example: _skip 48, 12 loaded, total 60 gives 60; used
    /// by the Next button to detect the last page.
    /// </summary>
    private int GetRangeEnd() => _totalCount == 0 ? 0 : Math.Min(_skip + _captures.Count, _totalCount);

    /// <summary>
    /// Sends all toasts with the same fixed fourth argument; the title groups them under one source
    /// label.
    /// </summary>
    private void ShowToast(EToastType type, string message, string title)
    {
        NotificationService.ShowToast(type, message, title, 5000);
    }

    /// <summary>
    /// Formats a byte count by dividing by 1024 until under 1024 or at TB, with up to two decimals.
    /// Example: 1536 becomes "1.5 KB", 1048576 becomes "1 MB", 0 stays "0 B".
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        string[] sizes = ["B", "KB", "MB", "GB", "TB"];
        double len = bytes;
        var order = 0;

        // The order bound stops at TB, so larger sizes show as thousands of TB instead of reading
        // past the array.
        while (len >= 1024 && order < sizes.Length - 1)
        {
            order++;
            len /= 1024;
        }

        // The "0.##" format drops trailing zeros, so 2.50 prints as "2.5".
        return $"{len:0.##} {sizes[order]}";
    }

    /// <summary>
    /// Cancels any running full-resolution download, then tries to delete every tracked temp file
    /// and clears both maps. Delete failures are logged at debug level and do not stop the loop.
    /// </summary>
    public void Dispose()
    {
        CancelAndDisposeFullResolutionDownload();
        // Iterates a snapshot, so changes to the set during cleanup cannot break the enumeration.
        foreach (var tempFilePath in _tempFilesScheduledForCleanup.ToList())
        {
            try
            {
                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex, "Unable to delete temporary cloud capture file {TempFilePath}", tempFilePath);
            }
        }

        // Cleared after the loop so a later lookup finds no paths to files that were just deleted.
        _cachedFullResolutionFiles.Clear();
        _tempFilesScheduledForCleanup.Clear();
    }
}
