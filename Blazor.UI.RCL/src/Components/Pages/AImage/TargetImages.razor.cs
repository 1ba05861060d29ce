/*
 * Renders a target's image page by building the render tree by hand: a header, a delete
 * confirmation dialog, target details, an exposure summary per filter, and an image table you can
 * sort and select from. On initialization it loads the images for the route's TargetId first and
 * the exposure summary second, because the per-filter averages are computed from the loaded
 * images. Fields such as images, selectedImageIds, selectedImage, showDeleteModal and errorMessage
 * are shared state: event handlers change them and the next render reads them. Deleting images and
 * calculating quality metrics call the API services once per image and then reload the list.
 * Metric calculation reads FITS pixel data from disk, analyzes it, and saves the results through
 * the image service.
 */
using Blazor.Model.AImage;
using Blazor.Services.Api.AImage.Interfaces;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.Services.Core.AImage.Interfaces;
using Blazor.Services.Core.FITS.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.AImage;
using Shared.Model.DTO.ATarget;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Popups;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace Blazor.UI.RCL.Components.Pages.AImage;

/// <summary>
/// The guid route constraint means only a URL segment that parses as a Guid reaches this page. That
/// value is bound to TargetId.
/// </summary>
[Route("/targets/{targetId:guid}")]
public class TargetImages : ApplicationComponentBase
{
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private ILogger<TargetImages> Logger { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    /// <summary>
    /// Used only by CalculateQualityMetrics, which passes it pixel buffers read through
    /// FitsImageService.
    /// </summary>
    [Inject] private IAstroImageAnalyzerService AstroImageAnalyzerService { get; set; } = null!;
    [Inject] private ITargetApiService TargetService { get; set; } = null!;
    [Inject] private IAstroImageApiService AstroImageService { get; set; } = null!;
    [Inject] private IImageStatisticsApiService ImageStatisticsApiService { get; set; } = null!;
    /// <summary>
    /// Returns the raw pixel array and its dimensions for a file path. CalculateQualityMetrics
    /// skips any image whose array comes back null or empty.
    /// </summary>
    [Inject] private IFitsImageService FitsImageService { get; set; } = null!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;
    /// <summary>
    /// Filled from the route. OnInitializedAsync redirects to the target list instead of loading
    /// when it equals Guid.Empty.
    /// </summary>
    [Parameter] public Guid TargetId { get; set; }
    
    /// <summary>
    /// Fetched only once, and only when the first image load returns at least one image. With no
    /// images it stays null, so the title falls back to "Target" and the information card body
    /// stays empty.
    /// </summary>
    private TargetDto? Target { get; set; }
    /// <summary>
    /// Starts on CaptureDate descending so the header arrow agrees with the newest-first order that
    /// LoadTargetAndImagesCore applies on every load.
    /// </summary>
    private string sortColumn = "CaptureDate";
    private bool sortAscending = false;
    /// <summary>
    /// Replaced with a new list on every load and every sort, never sorted in place. Render code
    /// reads whatever order the last assignment left.
    /// </summary>
    private List<AstroImageDto> images = new();
    /// <summary>
    /// Starts true so the first render, before OnInitializedAsync finishes, shows the spinner
    /// instead of an empty table.
    /// </summary>
    private bool isLoading = true;
    private ViewMode viewMode = ViewMode.Table;
    /// <summary>
    /// While this is non-null and loading has finished, BuildRenderTree shows only the alert in
    /// place of the information, summary and image cards.
    /// </summary>
    private string? errorMessage;
    private bool showDeleteModal = false;
    private bool isAllSelected = false;
    /// <summary>
    /// The single image a delete is aimed at. When set, it takes precedence over selectedImageIds
    /// both in the dialog text and in the choice of delete routine.
    /// </summary>
    private AstroImageDto? selectedImage;
    /// <summary>
    /// Holds image ids rather than DTO references, so selection survives a reload that replaces the
    /// images list with new objects.
    /// </summary>
    private HashSet<Guid> selectedImageIds = new();
    private SfGrid<AstroImageDto>? Grid;
    private SfDialog? DeleteDialog;
    /// <summary>
    /// Filter name mapped to exposure time as returned by the statistics service. Its keys decide
    /// which rows the summary table shows.
    /// </summary>
    private Dictionary<string, double> exposureSummary = new();
    private Dictionary<string, double> filterMeans = new(); // Average mean value per filter
    private Dictionary<string, double> filterMedians = new(); // Average median value per filter
    private double totalExposureTime;
    
    // Quality metrics calculation
    private bool isCalculatingMetrics = false;
    /// <summary>
    /// Counts only images that reached the end of the per-image loop in CalculateQualityMetrics.
    /// The button shows it against the selection size as progress.
    /// </summary>
    private int processedImagesCount = 0;
    
    // Image preview
    private AstroImageDto? selectedImageForPreview;
    /// <summary>
    /// Built by Path.Combine from the image's FilePath and FileName when a row is clicked, and
    /// cleared when the same row is clicked again.
    /// </summary>
    private string? selectedImagePath;

    // Columns of the image table; a column without a sort key is not sortable
    private static readonly (string? Column, string Label, string Width, bool AlignEnd)[] ImageColumns =
    {
        ("CaptureDate", "Date", "10%", false),
        ("Filter", "Filter", "5%", false),
        ("ExposureTime", "Exp.", "7%", true),
        ("FileName", "Filename", "10%", false),
        (null, "Path", "20%", false),
        ("Gain", "Gain", "5%", true),
        ("Offset", "Offset", "5%", true),
        ("ReadoutMode", "Readout", "8%", false),
        ("PositionAngle", "PA", "5%", true),
        ("ObjectName", "Object", "10%", false),
        ("MeanValue", "Mean", "7%", true),
        ("MedianValue", "Median", "7%", true)
    };

    /// <summary>
    /// Emitted as raw markup at the end of every render, so the badge and hover rules are present
    /// whatever branch the page took.
    /// </summary>
    private const string PageStyles = @"<style>
    .table-hover tbody tr:hover {
        background-color: rgba(0, 0, 0, 0.075);
    }
    .table-active {
        background-color: rgba(13, 110, 253, 0.1) !important;
    }
    .badge {
        padding: 0.35em 0.65em;
        font-size: 0.75em;
        font-weight: 700;
        line-height: 1;
        text-align: center;
        white-space: nowrap;
        vertical-align: baseline;
        border-radius: 0.25rem;
    }
</style>";

    /// <summary>
    /// The content cards render only after loading ends without an error. The header and dialog
    /// always render, so the dialog can open and close without being rebuilt.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Falls back to "Target" while Target is null, which covers both loading and a target with
        // no images.
        var title = Target?.Name ?? "Target";

        builder.OpenComponent<PageTitle>(0);
        // Passes the tab title as a ChildContent fragment. Its own sequence numbers start at 0
        // because a fragment has a separate builder.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(0, title);
            titleBuilder.AddContent(1, " Images");
        }));
        builder.CloseComponent();

        // Each helper below numbers its frames from 0. Wrapping the call in a region keeps those
        // numbers from clashing with this method's own, which the diffing algorithm needs to match
        // frames between renders.
        builder.OpenRegion(2);
        RenderPageHeader(builder, title);
        builder.CloseRegion();

        builder.OpenRegion(3);
        RenderDeleteDialog(builder);
        builder.CloseRegion();

        if (isLoading)
        {
            // Spinner branch, shown while isLoading is true, including during reloads triggered by
            // delete or metric calculation.
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "d-flex justify-content-center py-4");
            builder.OpenComponent<AstroSpinner>(6);
            builder.AddComponentParameter(7, "Size", AstroSpinner.SpinnerSize.Medium);
            builder.AddComponentParameter(8, "ShowTitle", false);
            builder.AddComponentParameter(9, "Message", "Loading...");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (errorMessage != null)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "alert alert-danger");
            builder.AddContent(12, errorMessage);
            builder.CloseElement();
        }
        else
        {
            builder.OpenRegion(13);
            RenderTargetInformation(builder);
            builder.CloseRegion();

            builder.OpenRegion(14);
            RenderExposureSummary(builder);
            builder.CloseRegion();

            builder.OpenRegion(15);
            RenderImagesCard(builder);
            builder.CloseRegion();
        }

        // Added after the branches with a fixed sequence number, so it is the same frame whichever
        // branch rendered above it.
        builder.AddMarkupContent(16, PageStyles);
    }

    private void RenderPageHeader(RenderTreeBuilder builder, string title)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex justify-content-between align-items-center mb-4");
        builder.OpenElement(2, "h1");
        builder.AddContent(3, title);
        builder.AddContent(4, " Images");
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "class", "btn btn-primary me-2");
        // Both import buttons only navigate to the separate import page. No modal is opened here.
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowImportModal));
        builder.AddMarkupContent(9, "<i class=\"bi bi-upload\"></i> Import Images");
        builder.CloseElement();
        // Rendered as a plain anchor rather than a button, so navigation back to the list is
        // handled by the router.
        builder.AddMarkupContent(10, "<a href=\"/targets\" class=\"btn btn-outline-secondary\"><i class=\"bi bi-arrow-left\"></i> Back to Targets</a>");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderDeleteDialog(RenderTreeBuilder builder)
    {
        // The dialog component stays in the tree at all times, and showDeleteModal drives Visible.
        // Changing that flag and re-rendering is what shows or hides it.
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Width", "500px");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "Visible", showDeleteModal);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(0);
            dialog.AddAttribute(1, "Header", (RenderFragment)(header => header.AddContent(0, "Confirm Delete")));
            // Passes a method group as the content fragment, so the dialog text is rebuilt from
            // the current selectedImage and selectedImageIds on each render.
            dialog.AddAttribute(2, "Content", (RenderFragment)RenderDeleteDialogContent);
            dialog.CloseComponent();

            dialog.OpenComponent<DialogButtons>(3);
            dialog.AddAttribute(4, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<DialogButton>(0);
                buttons.AddComponentParameter(1, "Content", "Cancel");
                buttons.AddComponentParameter(2, "IsPrimary", false);
                // Cancel resets both showDeleteModal and selectedImage, so a later bulk delete
                // does not pick up a stale single target.
                buttons.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDeleteDialog));
                buttons.CloseComponent();

                buttons.OpenComponent<DialogButton>(4);
                buttons.AddComponentParameter(5, "Content", "Delete");
                buttons.AddComponentParameter(6, "IsPrimary", true);
                // Chooses the routine at click time. A set selectedImage goes to DeleteImage;
                // otherwise DeleteSelectedImages deletes every id in selectedImageIds.
                buttons.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => selectedImage != null ? DeleteImage() : DeleteSelectedImages()));
                buttons.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        // Keeps a reference to the rendered dialog instance in DeleteDialog. Visibility itself is
        // still driven by showDeleteModal.
        builder.AddComponentReferenceCapture(5, value => DeleteDialog = (SfDialog)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Picks the wording from the same state the Delete button uses. For example, a null
    /// selectedImage with 3 selected ids gives "delete 3 selected images?". With one id and no
    /// selectedImage it falls back to the generic sentence.
    /// </summary>
    private void RenderDeleteDialogContent(RenderTreeBuilder builder)
    {
        if (selectedImage != null)
        {
            builder.OpenElement(0, "p");
            builder.AddContent(1, "Are you sure you want to delete '");
            builder.AddContent(2, selectedImage.FileName);
            builder.AddContent(3, "'?");
            builder.CloseElement();
        }
        else if (selectedImageIds.Count > 1)
        {
            builder.OpenElement(4, "p");
            builder.AddContent(5, "Are you sure you want to delete ");
            builder.AddContent(6, selectedImageIds.Count);
            builder.AddContent(7, " selected images?");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(8, "<p>Are you sure you want to delete the selected image?</p>");
        }

        builder.AddMarkupContent(9, "<p class=\"text-danger\">This action cannot be undone.</p>");
    }

    private void RenderTargetInformation(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card mb-4");
        builder.AddMarkupContent(2, "<div class=\"card-header\"><h5 class=\"card-title mb-0\">Target Information</h5></div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-body");

        // The card header and body always render. When Target is null only the empty body remains.
        if (Target != null)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "row");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "col-md-6");
            builder.OpenElement(9, "dl");
            builder.AddAttribute(10, "class", "mb-0");

            builder.AddMarkupContent(11, "<dt>Name</dt>");
            builder.OpenElement(12, "dd");
            builder.AddContent(13, Target.Name);
            builder.CloseElement();

            if (!string.IsNullOrEmpty(Target.Description))
            {
                builder.AddMarkupContent(14, "<dt>Description</dt>");
                builder.OpenElement(15, "dd");
                builder.AddContent(16, Target.Description);
                builder.CloseElement();
            }

            builder.AddMarkupContent(17, "<dt>Total Images</dt>");
            builder.OpenElement(18, "dd");
            builder.AddContent(19, images.Count);
            builder.CloseElement();

            // The date range reads the first and last entries in the list's current order. With
            // the default newest-first order the later date is printed first, and after a user
            // sort the range follows that sort.
            if (images.Any())
            {
                var firstImage = images.First();
                var lastImage = images.Last();

                builder.AddMarkupContent(20, "<dt>Date Range</dt>");
                builder.OpenElement(21, "dd");
                builder.AddContent(22, firstImage.CaptureDate.ToShortDateString());
                builder.AddContent(23, " - ");
                builder.AddContent(24, lastImage.CaptureDate.ToShortDateString());
                builder.CloseElement();

                // Distinct uses the default string comparison, so "Ha" and "HA" would be listed
                // separately. Order follows first appearance in the current list.
                var filters = images
                    .Where(i => !string.IsNullOrEmpty(i.Filter))
                    .Select(i => i.Filter)
                    .Distinct()
                    .ToList();

                if (filters.Any())
                {
                    builder.AddMarkupContent(25, "<dt>Filters</dt>");
                    builder.OpenElement(26, "dd");
                    builder.AddContent(27, string.Join(", ", filters));
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderExposureSummary(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card mb-4");
        builder.AddMarkupContent(2, "<div class=\"card-header\"><h5 class=\"card-title mb-0\">Exposure Summary</h5></div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-body");

        // Shows the table only when the statistics call returned at least one filter. A failed
        // call leaves an empty dictionary and shows the fallback text.
        if (exposureSummary != null && exposureSummary.Any())
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "table-responsive");
            builder.OpenElement(7, "table");
            builder.AddAttribute(8, "class", "table table-sm");
            builder.AddMarkupContent(9, "<thead class=\"table-light\"><tr><th>Filter</th><th class=\"text-end\">Exposure Time</th><th class=\"text-end\">Mean</th><th class=\"text-end\">Median</th></tr></thead>");
            builder.OpenElement(10, "tbody");

            foreach (var entry in exposureSummary)
            {
                builder.OpenElement(11, "tr");
                builder.OpenElement(12, "td");
                builder.AddContent(13, entry.Key);
                builder.CloseElement();
                builder.OpenElement(14, "td");
                builder.AddAttribute(15, "class", "text-end");
                builder.AddContent(16, AstroImageService.FormatExposureTime(entry.Value));
                builder.CloseElement();
                builder.OpenElement(17, "td");
                builder.AddAttribute(18, "class", "text-end");
                // Averages exist only for filters whose images all had both statistics loaded, so
                // a filter present in the summary but absent here shows "N/A".
                builder.AddContent(19, filterMeans.TryGetValue(entry.Key, out var mean) ? mean.ToString("N2") : "N/A");
                builder.CloseElement();
                builder.OpenElement(20, "td");
                builder.AddAttribute(21, "class", "text-end");
                builder.AddContent(22, filterMedians.TryGetValue(entry.Key, out var median) ? median.ToString("N2") : "N/A");
                builder.CloseElement();
                builder.CloseElement();
            }

            // The total row is skipped when the total is zero or negative. The two empty cells
            // keep its width aligned with the four-column header.
            if (totalExposureTime > 0)
            {
                builder.OpenElement(23, "tr");
                builder.AddAttribute(24, "class", "table-secondary fw-bold");
                builder.AddMarkupContent(25, "<td>Total</td>");
                builder.OpenElement(26, "td");
                builder.AddAttribute(27, "class", "text-end");
                builder.AddContent(28, AstroImageService.FormatExposureTime(totalExposureTime));
                builder.CloseElement();
                builder.AddMarkupContent(29, "<td></td><td></td>");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(30, "<p class=\"text-muted mb-0\">No exposure data available.</p>");
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Highlights the button whose mode matches the current viewMode and outlines the other. For
    /// example, in Table mode the Table button gets btn-primary.
    /// </summary>
    private string GetViewModeButtonClass(ViewMode mode)
    {
        return "btn " + (viewMode == mode ? "btn-primary" : "btn-outline-secondary") + " d-flex align-items-center gap-1";
    }

    private void RenderImagesCard(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-header d-flex justify-content-between align-items-center");
        builder.AddMarkupContent(4, "<h5 class=\"card-title mb-0\">Images</h5>");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "d-flex gap-2");

        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", GetViewModeButtonClass(ViewMode.Grid));
        // The handler only assigns viewMode. The EventCallback created with this component as
        // receiver re-renders it afterwards, so no explicit StateHasChanged is needed.
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => viewMode = ViewMode.Grid));
        builder.AddMarkupContent(11, "<i class=\"bi bi-grid-3x3-gap-fill\"></i> Grid");
        builder.CloseElement();

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "class", GetViewModeButtonClass(ViewMode.Table));
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => viewMode = ViewMode.Table));
        builder.AddMarkupContent(16, "<i class=\"bi bi-table\"></i> Table");
        builder.CloseElement();

        // Bulk action buttons appear only while at least one image is selected.
        if (selectedImageIds.Count > 0)
        {
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "class", "btn btn-outline-danger d-flex align-items-center gap-1");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteSelected));
            builder.AddAttribute(20, "disabled", selectedImageIds.Count == 0);
            builder.AddMarkupContent(21, "<i class=\"bi bi-trash-fill\"></i> Delete Selected (");
            builder.AddContent(22, selectedImageIds.Count);
            builder.AddMarkupContent(23, ")");
            builder.CloseElement();

            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "class", "btn btn-outline-primary d-flex align-items-center gap-1");
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CalculateQualityMetrics));
            // Disabled while a calculation runs, so a second click cannot start another pass that
            // would share processedImagesCount.
            builder.AddAttribute(27, "disabled", selectedImageIds.Count == 0 || isCalculatingMetrics);
            builder.AddMarkupContent(28, "<i class=\"bi bi-calculator-fill\"></i>");
            if (isCalculatingMetrics)
            {
                builder.AddMarkupContent(29, "<span class=\"spinner-border spinner-border-sm\" role=\"status\" aria-hidden=\"true\"></span>");
                builder.OpenElement(30, "span");
                builder.AddContent(31, "Calculating... (");
                // Shows progress as processed over selected. For example, 2 of 3 selected images
                // finished reads "Calculating... (2/3)".
                builder.AddContent(32, processedImagesCount);
                builder.AddContent(33, "/");
                builder.AddContent(34, selectedImageIds.Count);
                builder.AddContent(35, ")");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(36, "span");
                builder.AddContent(37, "Calculate Quality Metrics (");
                builder.AddContent(38, selectedImageIds.Count);
                builder.AddContent(39, ")");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "card-body");

        if (selectedImageIds.Count > 0)
        {
            builder.OpenRegion(42);
            RenderSelectionToolbar(builder);
            builder.CloseRegion();
        }

        // With no images the card offers an import button instead of the table. Sorting and
        // selection controls are then absent.
        if (!images.Any())
        {
            builder.AddMarkupContent(43, "<div class=\"text-center py-4\"><p class=\"text-muted\">No images found for this target.</p></div>");
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "class", "btn btn-primary");
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowImportModal));
            builder.AddMarkupContent(47, "<i class=\"bi bi-upload\"></i> Import Images");
            builder.CloseElement();
        }
        else
        {
            builder.OpenRegion(48);
            RenderImageTable(builder);
            builder.CloseRegion();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderSelectionToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card-header bg-light py-2");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex justify-content-between align-items-center");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex align-items-center gap-2");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "form-check");
        builder.OpenRegion(8);
        RenderSelectAllCheckbox(builder);
        builder.CloseRegion();
        builder.OpenElement(9, "label");
        builder.AddAttribute(10, "class", "form-check-label fw-medium");
        builder.AddContent(11, selectedImageIds.Count);
        builder.AddMarkupContent(12, " selected");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "btn btn-sm btn-link text-decoration-none");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeselectAll));
        builder.AddMarkupContent(16, "<i class=\"bi bi-x-lg small\"></i> Clear");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "d-flex gap-2");
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "class", "btn btn-sm btn-outline-secondary");
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditSelected));
        builder.AddAttribute(22, "title", "Edit");
        // Edit is enabled only when exactly one image is selected, matching the check in
        // EditSelected.
        builder.AddAttribute(23, "disabled", selectedImageIds.Count != 1);
        builder.AddMarkupContent(24, "<i class=\"bi bi-pencil-fill\"></i> Edit");
        builder.CloseElement();
        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "class", "btn btn-sm btn-outline-danger");
        builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteSelected));
        builder.AddAttribute(28, "title", "Delete");
        builder.AddMarkupContent(29, "<i class=\"bi bi-trash-fill\"></i> Delete");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderSelectAllCheckbox(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "class", "form-check-input");
        builder.AddAttribute(2, "type", "checkbox");
        // ToggleSelectAll flips isAllSelected and rebuilds or clears the selection. The binder on
        // onchange then writes the checkbox's reported value into the same field, so both handlers
        // act on one click.
        builder.AddAttribute(3, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, ToggleSelectAll));
        builder.AddAttribute(4, "checked", BindConverter.FormatValue(isAllSelected));
        builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => isAllSelected = value, isAllSelected));
        // Tells the renderer that the checked attribute is updated by this binding, so the
        // browser-side checked state is reconciled with isAllSelected.
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
    }

    private string GetSortIndicator(string column)
    {
        // Only the active column gets an arrow. For example, sortColumn "Gain" with sortAscending
        // true gives "↑" for Gain and "" for every other column.
        return sortColumn == column ? (sortAscending ? "↑" : "↓") : "";
    }

    private void RenderColumnHeader(RenderTreeBuilder builder, (string? Column, string Label, string Width, bool AlignEnd) column)
    {
        builder.OpenElement(0, "th");
        // A column with a null sort key gets only its width and label. It has no click handler and
        // no indicator.
        if (column.Column == null)
        {
            builder.AddAttribute(1, "style", $"width: {column.Width};");
            builder.AddContent(2, column.Label);
        }
        else
        {
            // Copies the key into a local before it is captured, so each header's lambda sorts by
            // its own column.
            var sortKey = column.Column;
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortBy(sortKey)));
            if (column.AlignEnd)
            {
                builder.AddAttribute(4, "class", "text-end");
            }
            builder.AddAttribute(5, "style", $"cursor: pointer; width: {column.Width};");
            builder.AddContent(6, column.Label + " ");
            builder.AddContent(7, GetSortIndicator(sortKey));
        }
        builder.CloseElement();
    }

    private void RenderImageTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "table-responsive");
        builder.OpenElement(2, "table");
        builder.AddAttribute(3, "class", "table table-sm table-hover w-100");

        builder.OpenElement(4, "thead");
        builder.AddAttribute(5, "class", "table-light");
        builder.OpenElement(6, "tr");
        // Headers come from ImageColumns in order. Each sortable key must match an arm in SortBy,
        // or clicking it leaves the list order unchanged.
        foreach (var column in ImageColumns)
        {
            builder.OpenRegion(7);
            RenderColumnHeader(builder, column);
            builder.CloseRegion();
        }
        builder.OpenElement(8, "th");
        builder.AddAttribute(9, "class", "text-center");
        builder.AddAttribute(10, "style", "width: 40px;");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "form-check");
        builder.OpenRegion(13);
        // The same select-all checkbox rendering is reused here and in the selection toolbar, so
        // both are bound to isAllSelected.
        RenderSelectAllCheckbox(builder);
        builder.CloseRegion();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "tbody");
        // One row per image in the list's current order. The region lets RenderImageRow reuse its
        // sequence numbers 0 to 58 for every row.
        foreach (var image in images)
        {
            builder.OpenRegion(15);
            RenderImageRow(builder, image);
            builder.CloseRegion();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderImageRow(RenderTreeBuilder builder, AstroImageDto image)
    {
        // Compares case-insensitively, so "m31" against target "M31" raises no warning. An empty
        // ObjectName never warns, and with a null Target any non-empty name is marked.
        var objectNameMismatch = !string.IsNullOrEmpty(image.ObjectName)
            && !string.Equals(image.ObjectName, Target?.Name, StringComparison.OrdinalIgnoreCase);

        builder.OpenElement(0, "tr");
        // Clicking anywhere in the row toggles the preview selection through
        // SelectImageForPreview.
        builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectImageForPreview(image)));
        builder.AddAttribute(2, "style", "cursor: pointer;");
        // Highlights rows whose id is in selectedImageIds. The highlight depends on the checkbox
        // selection, not on the preview selection.
        builder.AddAttribute(3, "class", selectedImageIds.Contains(image.Id) ? "table-primary" : "");

        builder.OpenElement(4, "td");
        // Converts to local time before formatting with the "g" short date and time pattern.
        builder.AddContent(5, image.CaptureDate.ToLocalTime().ToString("g"));
        builder.CloseElement();

        builder.OpenElement(6, "td");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "badge");
        builder.AddAttribute(9, "style", GetFilterStyle(image.Filter));
        builder.AddContent(10, image.Filter ?? "N/A");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "td");
        builder.AddAttribute(12, "class", "text-end");
        builder.AddContent(13, AstroImageService.FormatExposureTime(image.ExposureTime));
        builder.CloseElement();

        builder.OpenElement(14, "td");
        // Names over 10 characters are cut to their first 10 plus "...". For example,
        // "Light_0001.fits" (15 characters) shows as "Light_0001...".
        builder.AddContent(15, image.FileName.Length > 10 ? image.FileName.Substring(0, 10) + "..." : image.FileName);
        builder.CloseElement();

        builder.OpenElement(16, "td");
        // Shows only the directory part that Path.GetDirectoryName extracts from FilePath.
        builder.AddContent(17, Path.GetDirectoryName(image.FilePath));
        builder.CloseElement();

        builder.OpenElement(18, "td");
        builder.AddAttribute(19, "class", "text-end");
        builder.AddContent(20, image.Gain.ToString());
        builder.CloseElement();

        builder.OpenElement(21, "td");
        builder.AddAttribute(22, "class", "text-end");
        builder.AddContent(23, image.Offset.ToString());
        builder.CloseElement();

        builder.OpenElement(24, "td");
        builder.AddContent(25, image.ReadoutMode ?? "N/A");
        builder.CloseElement();

        builder.OpenElement(26, "td");
        builder.AddAttribute(27, "class", "text-end");
        builder.AddContent(28, image.PositionAngle.ToString("F1"));
        builder.AddMarkupContent(29, "°");
        builder.CloseElement();

        builder.OpenElement(30, "td");
        builder.AddAttribute(31, "class", objectNameMismatch ? "text-warning" : "");
        builder.AddContent(32, image.ObjectName ?? "N/A");
        if (objectNameMismatch)
        {
            builder.AddMarkupContent(33, "<i class=\"bi bi-exclamation-triangle-fill\" title=\"Object name doesn't match target name\"></i>");
        }
        builder.CloseElement();

        builder.OpenElement(34, "td");
        builder.AddAttribute(35, "class", "text-end");
        // On a null nullable value, ToString returns an empty string, so images without statistics
        // show blank cells.
        builder.AddContent(36, image.MeanValue.ToString());
        builder.CloseElement();

        builder.OpenElement(37, "td");
        builder.AddAttribute(38, "class", "text-end");
        builder.AddContent(39, image.MedianValue.ToString());
        builder.CloseElement();

        builder.OpenElement(40, "td");
        builder.AddAttribute(41, "class", "text-center");
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "form-check");
        builder.OpenElement(44, "input");
        builder.AddAttribute(45, "class", "form-check-input");
        builder.AddAttribute(46, "type", "checkbox");
        // Checked is derived from selectedImageIds on every render, so selection changes made
        // elsewhere, such as select-all or Clear, show up here.
        builder.AddAttribute(47, "checked", selectedImageIds.Contains(image.Id));
        // Passes the browser's checked value and this row's id. ToggleImageSelection adds or
        // removes the id based on that value.
        builder.AddAttribute(48, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => ToggleImageSelection(e, image.Id)));
        builder.AddAttribute(49, "id", $"img-{image.Id}");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(50, "td");
        builder.AddAttribute(51, "class", "text-center");
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "btn-group btn-group-sm");
        builder.AddAttribute(54, "role", "group");
        builder.OpenElement(55, "a");
        // Links straight to the edit route built from TargetId and the image id, the same route
        // that EditImage navigates to.
        builder.AddAttribute(56, "href", $"/targets/{TargetId}/images/{image.Id}/edit");
        builder.AddAttribute(57, "class", "btn btn-outline-secondary");
        builder.AddMarkupContent(58, "<i class=\"bi bi-pencil\"></i> Edit");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
    
    private void ShowDeleteDialog(AstroImageDto image)
    {
        // Sets the single-image target before opening, so the dialog names the file and the Delete
        // button routes to DeleteImage.
        selectedImage = image;
        showDeleteModal = true;
        StateHasChanged();
    }
    
    private void ShowDeleteSelectedDialog()
    {
        // Leaves selectedImage as it is. The dialog then deletes that image if one is still set,
        // or else all selected ids.
        showDeleteModal = true;
        StateHasChanged();
    }
    
    private void CloseDeleteDialog()
    {
        // Also clears selectedImage, so it cannot decide the routine for a later dialog.
        showDeleteModal = false;
        selectedImage = null;
        StateHasChanged();
    }
    
    private string GetFilterStyle(string filter)
    {
        // Null and empty filters get the default badge style without going through the switch.
        if (string.IsNullOrEmpty(filter))
            return "background-color: #f8f9fa; color: #212529;";
            
        // Color coding for common filters
        return filter.ToUpper() switch
        {
            "L" => "background-color: #e9ecef; color: #212529;", // Luminance - light gray
            "R" => "background-color: #ff6b6b; color: white;",   // Red - red
            "G" => "background-color: #51cf66; color: white;",   // Green - green
            "B" => "background-color: #339af0; color: white;",    // Blue - blue
            "HA" or "Ha" => "background-color: #c92a2a; color: white;", // H-alpha - dark red
            "SII" or "Sii" => "background-color: #ff8787; color: white;", // SII - light red
            "OIII" or "Oiii" => "background-color: #74c0fc; color: white;", // OIII - light blue
            _ => "background-color: #f8f9fa; color: #212529;" // Default - light gray
        };
    }
    
    /// <summary>
    /// Clicking the active column flips the direction. Clicking another column switches to it
    /// ascending. For example, from CaptureDate descending, clicking Date gives ascending, and
    /// clicking Gain then gives Gain ascending.
    /// </summary>
    private void SortBy(string column)
    {
        if (sortColumn == column)
        {
            sortAscending = !sortAscending;
        }
        else
        {
            sortColumn = column;
            // A new column always starts ascending, whatever direction the previous column had.
            sortAscending = true;
        }

        // Sort the current images list
        images = sortColumn switch
        {
            "CaptureDate" => sortAscending 
                ? images.OrderBy(i => i.CaptureDate).ToList() 
                : images.OrderByDescending(i => i.CaptureDate).ToList(),
            "Filter" => sortAscending 
                ? images.OrderBy(i => i.Filter).ToList() 
                : images.OrderByDescending(i => i.Filter).ToList(),
            "ExposureTime" => sortAscending 
                ? images.OrderBy(i => i.ExposureTime).ToList() 
                : images.OrderByDescending(i => i.ExposureTime).ToList(),
            "FileName" => sortAscending 
                ? images.OrderBy(i => i.FileName).ToList() 
                : images.OrderByDescending(i => i.FileName).ToList(),
            "Gain" => sortAscending 
                ? images.OrderBy(i => i.Gain).ToList() 
                : images.OrderByDescending(i => i.Gain).ToList(),
            "Offset" => sortAscending 
                ? images.OrderBy(i => i.Offset).ToList() 
                : images.OrderByDescending(i => i.Offset).ToList(),
            "ReadoutMode" => sortAscending 
                ? images.OrderBy(i => i.ReadoutMode).ToList() 
                : images.OrderByDescending(i => i.ReadoutMode).ToList(),
            "PositionAngle" => sortAscending 
                ? images.OrderBy(i => i.PositionAngle).ToList() 
                : images.OrderByDescending(i => i.PositionAngle).ToList(),
            "ObjectName" => sortAscending 
                ? images.OrderBy(i => i.ObjectName).ToList() 
                : images.OrderByDescending(i => i.ObjectName).ToList(),
            "MeanValue" => sortAscending 
                ? images.OrderBy(i => i.MeanValue).ToList() 
                : images.OrderByDescending(i => i.MeanValue).ToList(),
            "MedianValue" => sortAscending 
                ? images.OrderBy(i => i.MedianValue).ToList() 
                : images.OrderByDescending(i => i.MedianValue).ToList(),
            _ => images
        };
        
        // LINQ OrderBy is stable, so rows with equal keys keep their previous relative order. Null
        // strings and null nullable values sort first when ascending.
        StateHasChanged();
    }
    
    private void SelectImageForPreview(AstroImageDto image)
    {
        // Compares by id rather than by reference, so a click still deselects after a reload has
        // replaced the DTO objects.
        if (selectedImageForPreview?.Id == image.Id)
        {
            // Deselect if clicking the same image
            selectedImageForPreview = null;
            selectedImagePath = null;
        }
        else
        {
            // Select new image
            selectedImageForPreview = image;
            // Treats FilePath as a directory and appends FileName, the same way
            // CalculateQualityMetrics builds the path it reads.
            selectedImagePath = Path.Combine(image.FilePath, image.FileName);
        }
    }
    
    protected override async Task OnInitializedAsync()
    {
        // The summary averages read the images field, so the images must be loaded before
        // LoadExposureSummary runs.
        if (TargetId != Guid.Empty)
        {
            await LoadTargetAndImages();
            await LoadExposureSummary();
        }
        else
        {
            // Sends the user back to the target list without a full page reload when no target id
            // was supplied.
            NavigationManager.NavigateTo("/targets", false, false);
        }
    }
    
    private async Task LoadExposureSummary()
    {
        // Returns early on an empty id so no statistics request is made.
        if (TargetId == Guid.Empty)
            return;
            
        try
        {
            // Get exposure time per filter and total
            exposureSummary = await ImageStatisticsApiService.GetExposureSummaryByFilterAsync(TargetId);
            // The total comes from a separate service call, so it may differ from the sum of the
            // per-filter values if the data changes between the two requests.
            totalExposureTime = await ImageStatisticsApiService.GetTotalExposureTimeAsync(TargetId);
            
            // Calculate average mean and median values per filter from loaded images
            filterMeans = new Dictionary<string, double>();
            // Both dictionaries are rebuilt from scratch, so filters no longer present in the
            // images drop out.
            filterMedians = new Dictionary<string, double>();
            
            // Group images by filter and calculate averages
            var imagesWithStats = images
                .Where(i => !string.IsNullOrEmpty(i.Filter) && i.MeanValue.HasValue && i.MedianValue.HasValue)
                .GroupBy(i => i.Filter);
            
            foreach (var filterGroup in imagesWithStats)
            {
                var filter = filterGroup.Key;
                if (!string.IsNullOrEmpty(filter))
                {
                    // MeanValue and MedianValue are known to have values here because the Where
                    // clause above required both.
                    filterMeans[filter] = filterGroup.Average(i => i.MeanValue!.Value);
                    filterMedians[filter] = filterGroup.Average(i => i.MedianValue!.Value);
                }
            }
        }
        catch (Exception ex)
        {
            // A failure here empties the summary but leaves errorMessage untouched, so the rest of
            // the page still renders.
            Logger.LogError(ex, "Error loading exposure summary for target {TargetId}", TargetId);
            // Don't show error to user, just log it
            exposureSummary = new Dictionary<string, double>();
        }
    }

    /// <summary>
    /// Sets isLoading so the spinner shows during the call and always clears it in finally. The
    /// outer catch records an error if the core routine lets an exception escape.
    /// </summary>
    private async Task LoadTargetAndImages()
    {
        try
        {
            isLoading = true;
            await LoadTargetAndImagesCore();
        }
        catch (Exception ex)
        {
            errorMessage = "An error occurred while loading the target images. Please try again.";
            Logger.LogError(ex, "Error loading target images for target ID {TargetId}", TargetId);
        }
        finally
        {
            isLoading = false;
        }
    }
    
    private async Task LoadTargetAndImagesCore()
    {
        try
        {
            isLoading = true;
            // Clears any previous error before loading. Callers that need to keep an earlier
            // message must save it first, as CalculateQualityMetrics does.
            errorMessage = null;
            
            // Use AstroImageService to get images for the target
            images = (await AstroImageService.GetImagesByTargetAsync(TargetId)).ToList();
            
            // Sort by capture date (newest first) as default
            images = images.OrderByDescending(i => i.CaptureDate).ToList();
            
            // Only load target info if we don't have it yet
            if (Target == null && images.Any())
            {
                Target = await TargetService.GetTargetByIdAsync(TargetId);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading target images");
            errorMessage = "Failed to load target images.";
        }
        finally
        {
            isLoading = false;
        }
    }

    private void ShowImportModal()
    {
        // Navigate to the dedicated import page
        NavigationManager.NavigateTo("/import", false);
    }
    
    private void ViewImage(AstroImageDto image)
    {
    }
    
    private void EditImage(AstroImageDto image)
    {
        // Navigates to the same edit route that each row's Edit link uses.
        NavigationManager.NavigateTo($"/targets/{TargetId}/images/{image.Id}/edit", false);
    }
    
    private void ConfirmDelete(AstroImageDto image)
    {
        // Same state change as ShowDeleteDialog: sets the single-image target and opens the
        // dialog.
        selectedImage = image;
        showDeleteModal = true;
        StateHasChanged();
    }
    
    private void ToggleImageSelection(ChangeEventArgs e, Guid imageId)
    {
        // A null event value counts as unchecked, so the id is removed.
        if ((bool)(e.Value ?? false))
        {
            selectedImageIds.Add(imageId);
        }
        else
        {
            selectedImageIds.Remove(imageId);
        }
        
        // Update the select all checkbox state
        isAllSelected = selectedImageIds.Count == images.Count && images.Count > 0;
        StateHasChanged();
    }
    
    private void ToggleSelectAll()
    {
        isAllSelected = !isAllSelected;
        if (isAllSelected)
        {
            // Replaces the set with every id currently listed. Ids of images no longer in the list
            // are dropped.
            selectedImageIds = new HashSet<Guid>(images.Select(i => i.Id));
        }
        else
        {
            selectedImageIds.Clear();
        }
        StateHasChanged();
    }
    
    /// <summary>
    /// Does not call StateHasChanged. The click's EventCallback re-renders the component after this
    /// handler returns.
    /// </summary>
    private void DeselectAll()
    {
        // Simply clear the selection without reloading data
        selectedImageIds.Clear();
        
        // Update the select all checkbox state
        isAllSelected = false;
    }
    
    private void EditSelected()
    {
        if (selectedImageIds.Count == 1)
        {
            // Looks up the image in the loaded list. If the selected id is no longer present,
            // nothing happens.
            var imageToEdit = images.FirstOrDefault(i => i.Id == selectedImageIds.First());
            if (imageToEdit != null)
            {
                EditImage(imageToEdit);
            }
        }
    }
    
    private void ConfirmDeleteSelected()
    {
        if (selectedImageIds.Count == 1)
        {
            // A single selection is routed through selectedImage, so the dialog shows the file
            // name and the Delete button calls DeleteImage. If the id is no longer listed, the
            // dialog does not open.
            selectedImage = images.FirstOrDefault(i => i.Id == selectedImageIds.First());
            if (selectedImage != null)
            {
                showDeleteModal = true;
                StateHasChanged();
            }
        }
        else if (selectedImageIds.Count > 1)
        {
            // A multiple selection leaves selectedImage null, so the Delete button calls
            // DeleteSelectedImages for every id.
            showDeleteModal = true;
            StateHasChanged();
        }
    }
    
    private async Task CalculateQualityMetrics()
    {
        if (selectedImageIds.Count == 0)
            return;

        isCalculatingMetrics = true;
        processedImagesCount = 0;
        errorMessage = null;

        try
        {
            // Copies the ids first because the loop awaits and re-renders. Changing a HashSet
            // while it is being enumerated would throw.
            var imageIdsToProcess = selectedImageIds.ToList();
            
            foreach (var imageId in imageIdsToProcess)
            {
                try
                {
                    // Get image details
                    var image = await AstroImageService.GetImageByIdAsync(imageId);
                    // An id that the service no longer resolves is skipped and not counted in
                    // processedImagesCount.
                    if (image == null) continue;

                    // Build full file path
                    var filePath = Path.Combine(image.FilePath, image.FileName);
                    
                    // Check if file exists
                    if (!File.Exists(filePath))
                    {
                        // The path is checked on the file system of the process running this
                        // component. A missing file is logged and skipped without being counted.
                        Logger.LogWarning("Image file not found: {FilePath}", filePath);
                        continue;
                    }

                    // Read raw pixel data using IFitsImageService
                    var (pixelData, width, height) = await FitsImageService.ReadRawPixelDataAsync(filePath);
                    
                    // An empty or null pixel buffer skips analysis, but the image still reaches
                    // the counter below and is counted as processed.
                    if (pixelData != null && pixelData.Length != 0)
                    {
                        // Analyze image to calculate quality metrics
                        try
                        {
                            // Runs over the whole pixel buffer with a fixed sigma value. The
                            // result fields are copied onto the fetched DTO before saving.
                            var analysisResult = await AstroImageAnalyzerService.AnalyzeImageAsync(
                                pixelData, 
                                width, 
                                height, 
                                sigma: 3.0, 
                                region: null);
                            
                            // Update image with calculated metrics
                            image.StarCount = analysisResult.StarCount;
                            image.AverageFwhm = analysisResult.AverageFwhm;
                            image.AverageEccentricity = analysisResult.AverageEccentricity;
                            image.BackgroundLevel = analysisResult.BackgroundLevel;
                            image.NoiseLevel = analysisResult.NoiseLevel;
                            image.SignalToNoiseRatio = analysisResult.SignalToNoiseRatio;
                            // Stamped in UTC at the time this image's analysis finished.
                            image.LastAnalyzedDate = DateTime.UtcNow;

                            // Save updated image using the existing UpdateImageAsync method
                            await AstroImageService.UpdateImageAsync(image);
                            
                            Logger.LogInformation("Successfully analyzed and updated image {ImageId} with quality metrics", image.Id);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex, "Error analyzing image {ImageId}", image.Id);
                            // Records the failure and skips the counter. A later failure
                            // overwrites this message, so only the last one remains. Once set, the
                            // next render shows the alert in place of the cards.
                            errorMessage = $"Error analyzing image {image.FileName}: {ex.Message}";
                            continue;
                        }
                    }

                    // Re-renders after each image so the button's progress count updates while the
                    // loop is still running.
                    processedImagesCount++;
                    StateHasChanged();
                }
                catch (Exception ex)
                {
                    // Catches failures in fetching, the file check or reading pixels for one
                    // image, so the loop moves on to the next id.
                    Logger.LogError(ex, "Error calculating metrics for image {ImageId}", imageId);
                    errorMessage = $"Error processing image {imageId}: {ex.Message}";
                }
            }

            // Reload images to show updated metrics
            var analysisError = errorMessage;
            await LoadTargetAndImages();
            // A reload error takes precedence. Otherwise the saved analysis error is restored. For
            // example, a failed image followed by a successful reload shows that image's message.
            errorMessage ??= analysisError;
            
            if (string.IsNullOrEmpty(errorMessage))
            {
                Logger.LogInformation("Successfully calculated metrics for {Count} image(s).", processedImagesCount);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error calculating image metrics");
            errorMessage = "Error calculating metrics: " + ex.Message;
        }
        finally
        {
            isCalculatingMetrics = false;
            StateHasChanged();
        }
    }

    private async Task DeleteSelectedImages()
    {
        // Nothing to do when there is neither a single target nor a selection.
        if (selectedImage == null && selectedImageIds.Count == 0)
            return;

        try
        {
            // A set selectedImage limits the delete to that one id, even when more ids are
            // selected.
            var idsToDelete = selectedImage != null 
                ? new List<Guid> { selectedImage.Id } 
                : selectedImageIds.ToList();

            foreach (var imageId in idsToDelete)
            {
                // Deletes one at a time. If a call throws, the ids before it are already deleted
                // and the rest are not attempted.
                await AstroImageService.DeleteImageAsync(imageId);
            }

            // Refresh the image list
            await LoadTargetAndImages();
            // The selection is cleared only after a successful reload. On failure the ids stay
            // selected.
            selectedImageIds.Clear();
            isAllSelected = false;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error deleting images");
            // Reports the count of selected ids. This count can differ from the number attempted
            // when a single selectedImage was the target.
            errorMessage = $"Failed to delete {selectedImageIds.Count} image(s).";
        }
        finally
        {
            // Closes the dialog and clears the single target whether the delete succeeded or
            // failed.
            showDeleteModal = false;
            selectedImage = null;
            StateHasChanged();
        }
    }

    private async Task DeleteImage()
    {
        if (selectedImage == null)
            return;

        try
        {
            // Delete the image from the database
            await AstroImageService.DeleteImageAsync(selectedImage.Id);

            // Refresh the image list
            await LoadTargetAndImages();
            // Removes the deleted id from the selection so the toolbar count and the bulk buttons
            // no longer include it.
            selectedImageIds.Remove(selectedImage.Id);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error deleting image {ImageId}", selectedImage.Id);
            errorMessage = "Failed to delete the image.";
        }
        finally
        {
            // Always closes the dialog and drops the single target, so the next dialog starts from
            // the current selection.
            showDeleteModal = false;
            selectedImage = null;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Values assigned by the Grid and Table buttons. GetViewModeButtonClass reads them to choose
    /// the highlighted button.
    /// </summary>
    private enum ViewMode
    {
        Grid,
        Table
    }
}
