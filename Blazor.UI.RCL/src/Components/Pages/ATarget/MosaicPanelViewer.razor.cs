/*
 * Shows the calculated mosaic panel layout for one target, loaded either as a scheduled target or
 * as a saved target-list item depending on the "source" query value. OnInitializedAsync calls
 * LoadTarget, which fills one of two nullable DTO fields plus the display name while isLoading is
 * true. BuildRenderTree then renders a loading card, a not-found card, or summary cards and a
 * MosaicPanelCoordinatesList, reading each field from whichever DTO isFromScheduler selects. The
 * back button's label and destination come from two parallel lookups over SessionData navigation
 * state.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Components.Pages.ATarget
{
    /// <summary>
    /// The :guid constraint means a path segment that is not a GUID does not match this page at
    /// all, so TargetId is always a parsed Guid here.
    /// </summary>
    [Route("/target/mosaic/{TargetId:guid}")]
    public class MosaicPanelViewer : ApplicationComponentBase
    {
        [Parameter]
        public Guid TargetId { get; set; }

        /// <summary>
        /// Bound from the query string, for example "?source=scheduler"; only that value switches
        /// to the scheduler service, and any other value or an absent one uses the target list.
        /// </summary>
        [SupplyParameterFromQuery(Name = "source")]
        public string? Source { get; set; }

        [Inject]
        private SessionData SessionData { get; set; } = null!;
        [Inject]
        private IScheduledTargetApiService ScheduledTargetService { get; set; } = null!;
        [Inject]
        private ITargetListItemApiService TargetListItemService { get; set; } = null!;
        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;
        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = null!;

        /// <summary>
        /// Only one of these two fields is loaded per visit, chosen by isFromScheduler; the other
        /// stays null.
        /// </summary>
        private TargetListItemDto? target;
        private ScheduledTargetDto? scheduledTarget;
        /// <summary>
        /// Starts empty, so the header title renders blank until LoadTarget assigns a name.
        /// </summary>
        private string targetName = "";
        /// <summary>
        /// Starts true so the first render, which can happen before LoadTarget finishes, shows the
        /// spinner instead of the not-found card.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// A null Source makes Source?.ToLower() null, which is not equal to "scheduler", so the
        /// result is false; "Scheduler" or "SCHEDULER" give true.
        /// </summary>
        private bool isFromScheduler => Source?.ToLower() == "scheduler";

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diffing can match frames between
        /// renders; they rise in source order, and new frames need their own unused, increasing
        /// literals.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "am-page-shell space-y-4");

            // Header card with back button and title
            builder.OpenElement(2, "section");
            builder.AddAttribute(3, "class", "am-card am-card--hero overflow-hidden");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "am-card__header");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "space-y-3");

            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "am-btn-secondary inline-flex rounded-xl px-3 py-2 text-sm font-medium");
            // Passing this as the receiver makes Blazor re-render this component after the click
            // handler runs; the handler resolves the back URL at click time.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateBack));
            builder.AddMarkupContent(12, "<i class=\"e-icons e-arrow-left\" aria-hidden=\"true\"></i> ");
            // The label comes from the same SessionData precedence as the URL used by
            // NavigateBack, so both normally point at the same source page.
            builder.AddContent(13, GetSecondBreadcrumbText());
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.OpenElement(16, "p");
            builder.AddAttribute(17, "class", "text-xs font-semibold uppercase tracking-[0.24em] text-slate-500 dark:text-slate-300");
            builder.AddContent(18, localizer["MosaicPanels"].Value);
            builder.CloseElement();
            builder.OpenElement(20, "h1");
            builder.AddAttribute(21, "class", "am-card__title am-card__title--workspace");
            builder.AddContent(22, targetName);
            builder.CloseElement();
            builder.AddMarkupContent(24, "<p class=\"am-card__subtitle am-card__subtitle--compact\">Review the calculated panel layout, overlap, rotation, and panel coordinates before imaging.</p>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The header above is rendered in every state; only this body section changes between
            // loading, not found and loaded.
            if (isLoading)
            {
                builder.OpenElement(25, "section");
                builder.AddAttribute(26, "class", "am-card am-card--soft p-6");
                builder.OpenComponent<LoadingSpinner>(27);
                builder.AddComponentParameter(28, "LoadingText", localizer["LoadingTargetData"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (target is null && scheduledTarget is null)
            {
                // Reached when LoadTarget threw, or when the service returned null for the
                // requested id.
                builder.OpenElement(29, "section");
                builder.AddAttribute(30, "class", "am-card am-card--attention p-6");
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "space-y-2");
                builder.OpenElement(33, "h2");
                builder.AddAttribute(34, "class", "am-section-title");
                builder.AddContent(35, localizer["TargetNotFound"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(37, "<p class=\"am-section-subtitle\">The requested target or scheduled target could not be loaded.</p>");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // LoadTarget fills only the field matching isFromScheduler, and the previous
                // branch excludes both being null, so these ! operators read the DTO that was
                // loaded.
                var rightAscension = isFromScheduler ? scheduledTarget!.RightAscension : target!.RightAscension;
                var declination = isFromScheduler ? scheduledTarget!.Declination : target!.Declination;
                // PA may be null; the summary card shows "N/A" for it, while the coordinates list
                // receives 0 through GetValueOrDefault.
                double? positionAngle = isFromScheduler ? scheduledTarget!.PA : target!.PA;
                var panelsX = isFromScheduler ? scheduledTarget!.MosaicPanelsX : target!.MosaicPanelsX;
                var panelsY = isFromScheduler ? scheduledTarget!.MosaicPanelsY : target!.MosaicPanelsY;
                var overlapPercent = isFromScheduler ? scheduledTarget!.MosaicOverlapPercent : target!.MosaicOverlapPercent;
                var useRotator = isFromScheduler ? scheduledTarget!.MosaicUseRotator : target!.MosaicUseRotator;
                // A scheduled target carries one EquipmentId, so it is wrapped in a one-element
                // list to give the coordinates list the same shape as a target's EquipmentIds.
                List<Guid> equipmentIds = isFromScheduler
                    ? new List<Guid> { scheduledTarget!.EquipmentId }
                    : target!.EquipmentIds;

                // Summary cards
                builder.OpenElement(38, "section");
                builder.AddAttribute(39, "class", "grid grid-cols-1 gap-3 sm:grid-cols-2 xl:grid-cols-4");

                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "am-card am-card--soft p-4");
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "text-xs font-semibold uppercase tracking-wide text-slate-500 dark:text-slate-400");
                builder.AddContent(44, localizer["TotalPanels"].Value);
                builder.CloseElement();
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "mt-2 text-2xl font-semibold text-slate-950 dark:text-white");
                // Total panels is the grid product, for example 3 columns by 2 rows shows 6 with
                // "3 × 2" underneath.
                builder.AddContent(48, panelsX * panelsY);
                builder.CloseElement();
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "mt-1 text-sm text-slate-600 dark:text-slate-300");
                builder.AddContent(52, panelsX);
                builder.AddMarkupContent(53, " × ");
                builder.AddContent(54, panelsY);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "am-card am-card--soft p-4");
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "text-xs font-semibold uppercase tracking-wide text-slate-500 dark:text-slate-400");
                builder.AddContent(60, localizer["Overlap"].Value);
                builder.CloseElement();
                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "mt-2 text-2xl font-semibold text-slate-950 dark:text-white");
                builder.AddContent(64, overlapPercent);
                builder.AddContent(65, "%");
                builder.CloseElement();
                builder.AddMarkupContent(67, "<div class=\"mt-1 text-sm text-slate-600 dark:text-slate-300\">Configured panel overlap</div>");
                builder.CloseElement();

                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "am-card am-card--soft p-4");
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "text-xs font-semibold uppercase tracking-wide text-slate-500 dark:text-slate-400");
                builder.AddContent(73, localizer["Rotator"].Value);
                builder.CloseElement();
                builder.OpenElement(75, "div");
                builder.AddAttribute(76, "class", "mt-2 text-2xl font-semibold text-slate-950 dark:text-white");
                builder.AddContent(77, (useRotator ? localizer["Yes"] : localizer["No"]).Value);
                builder.CloseElement();
                builder.AddMarkupContent(79, "<div class=\"mt-1 text-sm text-slate-600 dark:text-slate-300\">Rotation-aware panel layout</div>");
                builder.CloseElement();

                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "am-card am-card--soft p-4");
                builder.AddMarkupContent(83, "<div class=\"text-xs font-semibold uppercase tracking-wide text-slate-500 dark:text-slate-400\">PA</div>");
                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "mt-2 text-2xl font-semibold text-slate-950 dark:text-white");
                // "F1" keeps one decimal, so 12.345 renders as 12.3 using the current culture's
                // decimal separator.
                builder.AddContent(86, positionAngle?.ToString("F1") ?? "N/A");
                builder.AddMarkupContent(87, "°");
                builder.CloseElement();
                builder.AddMarkupContent(89, "<div class=\"mt-1 text-sm text-slate-600 dark:text-slate-300\">Target position angle</div>");
                builder.CloseElement();

                builder.CloseElement();

                // Panel coordinates
                builder.OpenElement(90, "section");
                builder.AddAttribute(91, "class", "am-card overflow-hidden p-3 sm:p-5");
                builder.OpenElement(92, "div");
                builder.AddAttribute(93, "class", "mb-4 flex flex-wrap items-center justify-between gap-3");
                builder.OpenElement(94, "div");
                builder.OpenElement(95, "h2");
                builder.AddAttribute(96, "class", "am-section-title");
                builder.AddContent(97, localizer["MosaicPanelCoordinates"].Value);
                builder.CloseElement();
                builder.OpenElement(99, "p");
                builder.AddAttribute(100, "class", "am-section-subtitle");
                builder.AddContent(101, "Panel-by-panel framing details for ");
                builder.AddContent(102, targetName);
                builder.AddContent(103, ".");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // All layout computation happens inside this component; this page only supplies
                // the target's coordinates and mosaic settings.
                builder.OpenComponent<MosaicPanelCoordinatesList>(105);
                builder.AddComponentParameter(106, "TargetRA", rightAscension);
                builder.AddComponentParameter(107, "TargetDec", declination);
                builder.AddComponentParameter(108, "TargetPA", positionAngle.GetValueOrDefault());
                builder.AddComponentParameter(109, "MosaicPanelsX", panelsX);
                builder.AddComponentParameter(110, "MosaicPanelsY", panelsY);
                builder.AddComponentParameter(111, "MosaicOverlapPercent", overlapPercent);
                builder.AddComponentParameter(112, "MosaicUseRotator", useRotator);
                builder.AddComponentParameter(113, "AssignedEquipmentIds", equipmentIds);
                builder.AddComponentParameter(114, "TargetName", targetName);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Runs once per component instance, so the target is loaded once and later parameter
        /// changes do not trigger a reload.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadTarget();
        }

        private async Task LoadTarget()
        {
            // Set again so any later call also shows the spinner while the request is in flight.
            isLoading = true;
            try
            {
                if (isFromScheduler)
                {
                    // With the scheduler source, TargetId is treated as a scheduled target id
                    // rather than a target-list id.
                    scheduledTarget = await ScheduledTargetService.GetScheduledTargetByIdAsync(TargetId);
                    // "Unknown" covers a null result; if the call throws instead, targetName keeps
                    // its empty initial value.
                    targetName = scheduledTarget?.Name ?? "Unknown";
                }
                else
                {
                    target = await TargetListItemService.GetTargetListItemByIdAsync(TargetId);
                    targetName = target?.Name ?? "Unknown";
                }
            }
            catch (Exception ex)
            {
                // The exception is logged to the console and swallowed, leaving both DTO fields
                // null so the page renders the not-found card.
                Console.WriteLine($"Error loading target: {ex.Message}");
            }
            finally
            {
                // Cleared in finally so the spinner goes away on success and failure alike; Blazor
                // re-renders once OnInitializedAsync completes.
                isLoading = false;
            }
        }

        /// <summary>
        /// Precedence: a NavigationContext title wins, then a known NavigationSource mapped to a
        /// localized name, and anything else, including an unrecognised non-empty source, falls
        /// back to Home.
        /// </summary>
        private string GetSecondBreadcrumbText()
        {
            if (SessionData.NavigationContext is not null)
            {
                return SessionData.NavigationContext.SourceTitle;
            }

            if (!string.IsNullOrEmpty(SessionData.NavigationSource))
            {
                var text = SessionData.NavigationSource switch
                {
                    "skyatlas" => localizer["SkyAtlas"],
                    "TargetSearch" => localizer["SavedTargets"],
                    "search" => localizer["Search"],
                    _ => localizer["Home"]
                };
                // The switch yields a LocalizedString, which converts implicitly to string on
                // return.
                return text;
            }

            return localizer["Home"];
        }

        /// <summary>
        /// Mirrors GetSecondBreadcrumbText, but a NavigationContext is used only when its SourceUrl
        /// is non-empty; for example a context with an empty SourceUrl and NavigationSource
        /// "search" labels the button with the context title yet navigates to "/search".
        /// </summary>
        private string GetSecondBreadcrumbUrl()
        {
            if (SessionData.NavigationContext is not null && !string.IsNullOrEmpty(SessionData.NavigationContext.SourceUrl))
            {
                return SessionData.NavigationContext.SourceUrl;
            }

            if (!string.IsNullOrEmpty(SessionData.NavigationSource))
            {
                var url = SessionData.NavigationSource switch
                {
                    "skyatlas" => "/sky-atlas",
                    "TargetSearch" => "/targets/search",
                    "search" => "/search",
                    _ => "/"
                };
                return url;
            }

            return "/";
        }

        /// <summary>
        /// Bound to the header button; the target is computed at click time, so SessionData changes
        /// after rendering are respected.
        /// </summary>
        private void NavigateBack()
        {
            var backUrl = GetSecondBreadcrumbUrl();
            NavigationManager.NavigateTo(backUrl);
        }
    }
}
