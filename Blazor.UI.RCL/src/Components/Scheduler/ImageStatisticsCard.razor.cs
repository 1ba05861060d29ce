/*
 * Shows captured-image statistics for one target as a card with a refresh button. The summary
 * comes either from the Summary parameter or from ICapturedImageApiService for TargetId.
 * OnParametersSetAsync prefers the parameter and loads only when AutoLoad is on and TargetId is
 * set. BuildRenderTree picks one of three states from the private _isLoading and _summary fields:
 * a spinner, a "no images" message, or the statistics grids. LoadStatistics toggles _isLoading
 * around the service call and forces re-renders before and after it. GetAcceptanceRate and
 * GetAcceptanceRateClass work out the accepted share shown in the grid and the colour used for it.
 */
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Statistics card displaying captured image statistics for a target.
/// </summary>
public class ImageStatisticsCard : ApplicationComponentBase
{
    [Inject]
    private ICapturedImageApiService CapturedImageService { get; set; } = default!;

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    [Parameter]
    public Guid TargetId { get; set; }

    /// <summary>
    /// When set, this summary is shown as given and no fetch happens during parameter updates.
    /// </summary>
    [Parameter]
    public Shared.Model.DTO.Scheduler.CapturedImageSummaryDto? Summary { get; set; }

    /// <summary>
    /// Defaults to true; when false and no Summary is given, data appears only after the Refresh
    /// button is pressed.
    /// </summary>
    [Parameter]
    public bool AutoLoad { get; set; } = true;

    /// <summary>
    /// The summary actually rendered; it holds either the Summary parameter or the last service
    /// result.
    /// </summary>
    private Shared.Model.DTO.Scheduler.CapturedImageSummaryDto? _summary;
    /// <summary>
    /// True only while LoadStatistics awaits the service; it switches the body to a spinner.
    /// </summary>
    private bool _isLoading;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-4 pt-3 border-t border-gray-200 dark:border-gray-700");

        // Header with refresh button
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex justify-between items-center mb-2");
        builder.AddMarkupContent(4,
            "<span class=\"text-sm font-semibold text-gray-900 dark:text-white flex items-center gap-2\">" +
            "<svg class=\"w-4 h-4\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\">" +
            "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9 19v-6a2 2 0 00-2-2H5a2 2 0 00-2 2v6a2 2 0 002 2h2a2 2 0 002-2zm0 0V9a2 2 0 012-2h2a2 2 0 012 2v10m-6 0a2 2 0 002 2h2a2 2 0 002-2m0 0V5a2 2 0 012-2h2a2 2 0 012 2v14a2 2 0 01-2 2h-2a2 2 0 01-2-2z\"></path>" +
            "</svg> Image Statistics </span>");
        builder.OpenElement(5, "button");
        // The callback is created with this component as receiver, so Blazor re-renders the card
        // after LoadStatistics completes. Refresh always calls the service, even when a Summary
        // parameter was supplied.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadStatistics));
        builder.AddAttribute(7, "class", "text-xs text-blue-600 dark:text-blue-400 hover:underline");
        builder.AddAttribute(8, "title", "Refresh statistics");
        builder.AddMarkupContent(9, " ⟳ Refresh ");
        builder.CloseElement();
        builder.CloseElement();

        // Loading takes precedence: during a refresh the spinner replaces any summary already
        // loaded.
        if (_isLoading)
        {
            builder.AddMarkupContent(10, "<div class=\"flex justify-center py-4\"><div class=\"spinner spinner-sm\"></div></div>");
        }
        else if (_summary is null || _summary.TotalImages == 0)
        {
            builder.AddMarkupContent(11,
                "<div class=\"text-center py-4 text-gray-500 dark:text-gray-400 text-sm\"><p>No captured images yet</p>" +
                "<p class=\"text-xs mt-1\">Statistics will appear after images are captured by NINA</p></div>");
        }
        else
        {
            // Main statistics
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "grid grid-cols-4 gap-3 mb-3");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "text-center");
            builder.AddMarkupContent(16, "<div class=\"text-xs text-gray-500 dark:text-gray-400\">Integration</div>");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "text-lg font-bold text-teal-600 dark:text-teal-400");
            // Minutes are shown as hours with one decimal: 90 minutes gives 1.5 and is rendered as
            // "1.5h".
            builder.AddContent(19, (_summary.TotalIntegrationMinutes / 60d).ToString("F1"));
            builder.AddMarkupContent(20, "h");
            builder.CloseElement();
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "text-xs text-gray-400");
            builder.AddContent(24, _summary.AcceptedImages);
            builder.AddContent(25, " frames");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "text-center");
            builder.AddMarkupContent(29, "<div class=\"text-xs text-gray-500 dark:text-gray-400\">Avg FWHM</div>");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "text-lg font-bold text-gray-900 dark:text-white");
            // The FWHM cells show "-" when the summary has no value, and otherwise two decimals,
            // e.g. 2.5 gives "2.50".
            builder.AddContent(32, _summary.AverageFwhm?.ToString("F2") ?? "-");
            builder.CloseElement();
            builder.AddMarkupContent(34, "<div class=\"text-xs text-gray-400\">arcsec</div>");
            builder.CloseElement();

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "text-center");
            builder.AddMarkupContent(38, "<div class=\"text-xs text-gray-500 dark:text-gray-400\">Best FWHM</div>");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "text-lg font-bold text-green-600 dark:text-green-400");
            builder.AddContent(41, _summary.BestFwhm?.ToString("F2") ?? "-");
            builder.CloseElement();
            builder.AddMarkupContent(43, "<div class=\"text-xs text-gray-400\">arcsec</div>");
            builder.CloseElement();

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "text-center");
            builder.AddMarkupContent(47, "<div class=\"text-xs text-gray-500 dark:text-gray-400\">Accept Rate</div>");
            builder.OpenElement(48, "div");
            // The colour class and the text come from separate helpers that compute the same
            // ratio.
            builder.AddAttribute(49, "class", "text-lg font-bold " + GetAcceptanceRateClass());
            builder.AddContent(50, GetAcceptanceRate());
            builder.AddMarkupContent(51, "%");
            builder.CloseElement();
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "text-xs text-gray-400");
            builder.AddContent(55, _summary.RejectedImages);
            builder.AddContent(56, " rejected");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Secondary statistics
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "grid grid-cols-5 gap-2 text-center text-xs");

            builder.OpenElement(59, "div");
            builder.AddMarkupContent(60, "<span class=\"text-gray-500 dark:text-gray-400\">HFD</span>");
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "font-medium text-gray-900 dark:text-white");
            // The cast makes the value nullable so that "?." and "?? \"-\"" can be used the same
            // way as in the other cells.
            builder.AddContent(63, ((double?)_summary.AverageHfd)?.ToString("F2") ?? "-");
            builder.AddContent(64, " px");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(66, "div");
            builder.AddMarkupContent(67, "<span class=\"text-gray-500 dark:text-gray-400\">SNR</span>");
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "font-medium text-gray-900 dark:text-white");
            builder.AddContent(70, _summary.AverageSnr?.ToString("F1") ?? "-");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(72, "div");
            builder.AddMarkupContent(73, "<span class=\"text-gray-500 dark:text-gray-400\">Stars</span>");
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "font-medium text-gray-900 dark:text-white");
            builder.AddContent(76, _summary.AverageStarCount?.ToString("F0") ?? "-");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(78, "div");
            builder.AddMarkupContent(79, "<span class=\"text-gray-500 dark:text-gray-400\">Eccentricity</span>");
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "font-medium text-gray-900 dark:text-white");
            // Eccentricity gets three decimals, e.g. 0.4 gives "0.400", and "-" when there is no
            // value.
            builder.AddContent(82, ((double?)_summary.AverageEccentricity)?.ToString("F3") ?? "-");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(84, "div");
            builder.AddMarkupContent(85, "<span class=\"text-gray-500 dark:text-gray-400\">Total</span>");
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "font-medium text-gray-900 dark:text-white");
            builder.AddContent(88, _summary.TotalImages);
            builder.AddContent(89, " img");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Per-filter breakdown
            if (_summary.FilterStats != null && _summary.FilterStats.Any())
            {
                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "mt-3 pt-3 border-t border-gray-200 dark:border-gray-600");
                builder.AddMarkupContent(92, "<div class=\"text-xs text-gray-500 dark:text-gray-400 mb-2\">Per Filter</div>");
                builder.OpenElement(93, "div");
                builder.AddAttribute(94, "class", "flex flex-wrap gap-2");

                foreach (var filterStats in _summary.FilterStats)
                {
                    builder.OpenElement(95, "div");
                    builder.AddAttribute(96, "class", "bg-gray-100 dark:bg-gray-700 rounded px-2 py-1 text-xs");

                    builder.OpenElement(97, "span");
                    builder.AddAttribute(98, "class", "font-medium text-blue-600 dark:text-blue-400");
                    builder.AddContent(99, filterStats.Filter);
                    builder.CloseElement();

                    builder.OpenElement(101, "span");
                    builder.AddAttribute(102, "class", "text-gray-600 dark:text-gray-300");
                    // Each filter renders as "accepted/total (hours h)", e.g. 12 of 15 frames and
                    // 48 minutes give "12/15 (0.8h)", followed by the FWHM when it has a value.
                    builder.AddContent(103, filterStats.AcceptedCount);
                    builder.AddContent(104, "/");
                    builder.AddContent(105, filterStats.ImageCount);
                    builder.AddContent(106, " (");
                    builder.AddContent(107, (filterStats.IntegrationMinutes / 60d).ToString("F1"));
                    builder.AddMarkupContent(108, "h) ");
                    builder.CloseElement();

                    if (filterStats.AverageFwhm.HasValue)
                    {
                        builder.OpenElement(109, "span");
                        builder.AddAttribute(110, "class", "text-gray-500");
                        builder.AddContent(111, "FWHM: ");
                        builder.AddContent(112, filterStats.AverageFwhm.Value.ToString("F2"));
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            // Capture date range
            if (_summary.FirstCaptureDate.HasValue && _summary.LastCaptureDate.HasValue)
            {
                builder.OpenElement(113, "div");
                builder.AddAttribute(114, "class", "mt-2 text-xs text-gray-400 text-center");
                builder.AddContent(115, _summary.FirstCaptureDate.Value.ToString("MMM dd"));
                builder.AddContent(116, " - ");
                builder.AddContent(117, _summary.LastCaptureDate.Value.ToString("MMM dd, yyyy"));
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// On each parameter update, a supplied Summary overwrites _summary, so a result fetched by
    /// Refresh lasts only until the next update. If Summary becomes null and AutoLoad is false, the
    /// previous _summary stays on screen.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (Summary is not null)
        {
            _summary = Summary;
            return;
        }

        if (AutoLoad && TargetId != Guid.Empty)
        {
            await LoadStatistics();
        }
    }

    /// <summary>
    /// Does nothing for an empty TargetId. The first StateHasChanged shows the spinner before the
    /// await; the finally block clears the flag and re-renders even if the service throws. The
    /// exception still propagates, and _summary keeps its previous value in that case.
    /// </summary>
    private async Task LoadStatistics()
    {
        if (TargetId == Guid.Empty) return;

        _isLoading = true;
        StateHasChanged();

        try
        {
            // A null result leaves _summary null, which renders the "no captured images" message.
            _summary = await CapturedImageService.GetCapturedImageSummaryAsync(TargetId);
        }
        finally
        {
            _isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Returns the accepted share as a whole-number percent string: 2 accepted of 3 gives 66.67,
    /// rendered as "67". It returns "0" when there is no summary or no images, so it never divides
    /// by zero.
    /// </summary>
    private string GetAcceptanceRate()
    {
        if (_summary is null || _summary.TotalImages == 0) return "0";
        return ((double)_summary.AcceptedImages / _summary.TotalImages * 100).ToString("F0");
    }

    /// <summary>
    /// Uses the same ratio as GetAcceptanceRate but unrounded. For 50 images, 45 accepted (90) is
    /// green, 35 (70) is yellow and 30 (60) is red. It returns a grey class when there is nothing
    /// to divide by.
    /// </summary>
    private string GetAcceptanceRateClass()
    {
        if (_summary is null || _summary.TotalImages == 0) return "text-gray-500";

        var rate = (double)_summary.AcceptedImages / _summary.TotalImages * 100;
        return rate switch
        {
            >= 90 => "text-green-600 dark:text-green-400",
            >= 70 => "text-yellow-600 dark:text-yellow-400",
            _ => "text-red-600 dark:text-red-400"
        };
    }
}
