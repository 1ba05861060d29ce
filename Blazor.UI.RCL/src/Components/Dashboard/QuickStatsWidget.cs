/*
 * Shows a dashboard card with four counts: total scheduled targets, captured images, active
 * targets and completed targets. OnInitializedAsync calls LoadStatsAsync once. That method fetches
 * the target list and the image count in parallel, fills the four count fields, and switches
 * _isLoading on before the fetch and off after it. BuildRenderTree reads _isLoading to choose
 * between a spinner and a two-column grid of counts. The fields must therefore be set before
 * _isLoading goes false and the component re-renders. All visible labels come from localizer
 * resource keys.
 */
using Blazor.Services.Api.AImage.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.RCL.Components.Dashboard
{
    /// <summary>
    /// Quick statistics widget showing key metrics at a glance
    /// </summary>
    public class QuickStatsWidget : ApplicationComponentBase
    {
        /// <summary>
        /// Starts true so the first render shows the spinner instead of four zeros, since that
        /// render can happen before the fetch completes.
        /// </summary>
        private bool _isLoading = true;
        /// <summary>
        /// Counts every scheduled target returned, whatever its status. Active and completed are
        /// subsets of it, so targets with any other status are counted only here.
        /// </summary>
        private int _targetCount;
        private int _imageCount;
        private int _activeTargets;
        private int _completedTargets;

        [Inject]
        private IAstroImageApiService ImageService { get; set; } = null!;

        [Inject]
        private IScheduledTargetApiService TargetService { get; set; } = null!;

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = null!;

        /// <summary>
        /// Builds the card by hand with RenderTreeBuilder. Each sequence number is fixed to one
        /// source position so Blazor's diffing can match frames between renders. A new element
        /// needs new numbers rather than reused ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bg-white dark:bg-gray-800 rounded-lg shadow-sm border border-gray-200 dark:border-gray-700 p-4 h-full");

            builder.OpenElement(2, "h3");
            builder.AddAttribute(3, "class", "text-sm font-semibold text-gray-700 dark:text-gray-300 uppercase tracking-wider mb-3 flex items-center gap-2");
            builder.AddMarkupContent(4, "<svg class=\"w-4 h-4\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9 19v-6a2 2 0 00-2-2H5a2 2 0 00-2 2v6a2 2 0 002 2h2a2 2 0 002-2zm0 0V9a2 2 0 012-2h2a2 2 0 012 2v10m-6 0a2 2 0 002 2h2a2 2 0 002-2m0 0V5a2 2 0 012-2h2a2 2 0 012 2v14a2 2 0 01-2 2h-2a2 2 0 01-2-2z\"></path></svg>\r\n        ");
            builder.AddContent(5, localizer["QuickStats"].Value);
            builder.CloseElement();

            // While loading, only the header and spinner render, and none of the count fields are
            // read.
            if (_isLoading)
            {
                builder.AddMarkupContent(6, "<div class=\"flex justify-center py-4\"><div class=\"spinner spinner-md\"></div></div>");
            }
            else
            {
                // Each of the four tiles below repeats one structure: a coloured box holding the
                // number above a localized label. They appear in the order targets, images,
                // active, completed.
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "grid grid-cols-2 gap-3");

                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "bg-gradient-to-br from-blue-50 to-blue-100 dark:from-blue-900/30 dark:to-blue-800/30 rounded-lg p-3 text-center");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "text-2xl font-bold text-blue-600 dark:text-blue-400");
                builder.AddContent(13, _targetCount);
                builder.CloseElement();
                builder.AddMarkupContent(14, "\r\n                ");
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "text-xs text-gray-600 dark:text-gray-400 mt-1");
                builder.AddContent(17, localizer["ScheduledTargets"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(18, "\r\n            ");

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "bg-gradient-to-br from-purple-50 to-purple-100 dark:from-purple-900/30 dark:to-purple-800/30 rounded-lg p-3 text-center");
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "text-2xl font-bold text-purple-600 dark:text-purple-400");
                builder.AddContent(23, _imageCount);
                builder.CloseElement();
                builder.AddMarkupContent(24, "\r\n                ");
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "text-xs text-gray-600 dark:text-gray-400 mt-1");
                builder.AddContent(27, localizer["CapturedImages"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(28, "\r\n            ");

                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "bg-gradient-to-br from-green-50 to-green-100 dark:from-green-900/30 dark:to-green-800/30 rounded-lg p-3 text-center");
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "text-2xl font-bold text-green-600 dark:text-green-400");
                builder.AddContent(33, _activeTargets);
                builder.CloseElement();
                builder.AddMarkupContent(34, "\r\n                ");
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "text-xs text-gray-600 dark:text-gray-400 mt-1");
                builder.AddContent(37, localizer["ActiveTargets"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(38, "\r\n            ");

                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "bg-gradient-to-br from-amber-50 to-amber-100 dark:from-amber-900/30 dark:to-amber-800/30 rounded-lg p-3 text-center");
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "text-2xl font-bold text-amber-600 dark:text-amber-400");
                builder.AddContent(43, _completedTargets);
                builder.CloseElement();
                builder.AddMarkupContent(44, "\r\n                ");
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "text-xs text-gray-600 dark:text-gray-400 mt-1");
                builder.AddContent(47, localizer["CompletedTargets"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Loads once per component instance; nothing in this class refreshes the counts later.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadStatsAsync();
        }

        private async Task LoadStatsAsync()
        {
            // Setting the flag and re-rendering makes any repeated call show the spinner again
            // before the requests go out.
            _isLoading = true;
            StateHasChanged();

            try
            {
                // Both calls start before either is awaited, so the two requests run concurrently
                // instead of one after the other.
                var targetsTask = TargetService.GetScheduledTargetsAsync(false);
                var imagesTask = ImageService.GetImageCountAsync();

                // If either task faults, WhenAll throws and control jumps to the catch. The catch
                // zeroes all four counts, including any value the other call could have supplied.
                await Task.WhenAll(targetsTask, imagesTask);

                // Awaiting a task that has already completed just returns its result without
                // waiting again.
                var targets = await targetsTask;
                // A null list yields zero for all three target counts. For example, five targets
                // with two Active and one Completed give 5, 2 and 1.
                _targetCount = targets?.Count ?? 0;
                _activeTargets = targets?.Count(t => t.Status == Shared.Model.Enums.ScheduledTargetStatus.Active) ?? 0;
                _completedTargets = targets?.Count(t => t.Status == Shared.Model.Enums.ScheduledTargetStatus.Completed) ?? 0;

                _imageCount = await imagesTask;
            }
            catch
            {
                // Use defaults on error
                _targetCount = 0;
                // After an error the grid still renders, showing zeros rather than a message.
                _imageCount = 0;
                _activeTargets = 0;
                _completedTargets = 0;
            }
            finally
            {
                // Runs after both success and failure, so the spinner is always replaced by the
                // grid and the re-render picks up whatever counts were set.
                _isLoading = false;
                StateHasChanged();
            }
        }
    }
}
