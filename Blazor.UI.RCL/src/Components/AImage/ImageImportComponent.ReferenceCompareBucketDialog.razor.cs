/*
 * Renders the body of the reference-compare bucket dialog as a render fragment that is part of
 * ImageImportComponent. The header shows the frame count and, when
 * _referenceCompareBucketDialogDecision holds a value, an apply button. The body has one row per
 * frame from GetReferenceCompareBucketDialogImages, with a batch checkbox, capture details,
 * decision and comparison badges, and action buttons. A row expands into Image, Metrics and
 * Compare sections only when its frame is the focused image of the group that contains it, so
 * expansion state lives in the group, not here. The _reviewSwipeCompareSource* fields feed the
 * swipe overlay for the one frame where swipe compare is active, and every event hands control
 * back to component methods that change that state and trigger a re-render.
 */
using Blazor.Model.AImage;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Cropper.Blazor.Services;
using Shared.Model;
using Syncfusion.Blazor.Grids;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Blazor.Model;
using Cropper.Blazor.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.DataForm;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.ProgressBar;
using Syncfusion.Blazor.Inputs;
using Microsoft.JSInterop;
using Microsoft.Extensions.Logging;

namespace Blazor.UI.RCL.Components.AImage;

public partial class ImageImportComponent : ApplicationComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Returns a delegate rather than building anything, so all the helper calls inside run each
    /// time Blazor renders the fragment, not when this method is called. The integer passed to each
    /// builder call is a fixed sequence number tied to its position in the code, which Blazor's
    /// diffing uses to match old and new output. A new element needs its own unused constant, and a
    /// number must never be computed at runtime or shared between two positions.
    /// </summary>
    private RenderFragment RenderReferenceCompareBucketDialog() => __builder3 =>
    {
        // The outer wrapper opened here and the column opened at 40 stay open for the whole
        // fragment and are closed by the last two calls, in reverse order.
        __builder3.OpenElement(4137, "div");
        __builder3.AddAttribute(4138, "class", "h-full overflow-hidden x-dialog-form am-dialog-form am-settings-surface");

        __builder3.OpenElement(4139, "div");
        __builder3.AddAttribute(4140, "class", "flex h-full flex-col gap-4 p-4");

        // The header row holds the count block on the left and the action buttons on the right,
        // and closes at 81 before the scrolling list starts.
        __builder3.OpenElement(4141, "div");
        __builder3.AddAttribute(4142, "class", "flex flex-wrap items-center justify-between gap-3 rounded-2xl border border-slate-200/80 bg-white/80 p-3 dark:border-slate-700/70 dark:bg-slate-950/60");

        __builder3.OpenElement(4143, "div");

        __builder3.OpenElement(4144, "div");
        __builder3.AddAttribute(4145, "class", "text-sm font-semibold text-slate-900 dark:text-white");
        // The bucket list is fetched again at 67, 87 and 92 in the same render. The count, the
        // disabled flag, the empty check and the loop all assume each call returns the same
        // frames.
        __builder3.AddContent(4146, GetReferenceCompareBucketDialogImages().Count);
        __builder3.AddMarkupContent(4147, " frame(s)\n                            ");
        __builder3.CloseElement();

        __builder3.AddMarkupContent(4148, "\n                            ");
        __builder3.AddMarkupContent(4149, "<div class=\"mt-0.5 text-xs text-slate-500 dark:text-slate-400\">\n                                Listed at the frame that started the comparison.\n                            </div>");
        __builder3.CloseElement();

        __builder3.AddMarkupContent(4150, "\n                        ");
        __builder3.OpenElement(4151, "div");
        __builder3.AddAttribute(4152, "class", "flex flex-wrap gap-2");

        // The apply button exists only while the nullable decision field has a value. Otherwise
        // the action container still renders, but it is empty.
        if (_referenceCompareBucketDialogDecision.HasValue)
        {
            __builder3.OpenElement(4153, "button");
            __builder3.AddAttribute(4154, "type", "button");
            __builder3.AddAttribute(4155, "class", "am-action-btn am-action-btn--primary");
            // Blazor leaves a boolean attribute out when it is false, so the button is enabled
            // exactly when the bucket has at least one frame. An empty bucket cannot be applied
            // from here.
            __builder3.AddAttribute(4156, "disabled", !GetReferenceCompareBucketDialogImages().Any());
            // The apply method is wrapped as a parameterless Action, so the MouseEventArgs is
            // discarded. Because the callback is created with this component as receiver, the
            // component re-renders after the method returns.
            __builder3.AddAttribute(4157, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(ApplyReferenceCompareBucketDialogDecision)));
            __builder3.OpenElement(4158, "i");
            // The "bi " prefix is joined to the helper's class name to form the Bootstrap Icons
            // class list. The label at 76 comes from a sibling helper, so the icon and text can be
            // changed together there.
            __builder3.AddAttribute(4159, "class", string.Concat("bi ", GetReferenceCompareBucketApplyIconCss()));
            __builder3.AddAttribute(4160, "aria-hidden", "true");
            __builder3.CloseElement();

            __builder3.AddMarkupContent(4161, "\n                                    ");
            __builder3.OpenElement(4162, "span");
            __builder3.AddContent(4163, GetReferenceCompareBucketApplyLabel());
            __builder3.CloseElement();
            __builder3.CloseElement();
        }
        __builder3.CloseElement();
        __builder3.CloseElement();

        __builder3.AddMarkupContent(4164, "\n\n                    ");
        __builder3.OpenElement(4165, "div");
        __builder3.AddAttribute(4166, "class", "min-h-0 flex-1 overflow-y-auto pr-1");

        // An empty bucket skips the list and falls through to the dashed placeholder at 465. The
        // header above still shows "0 frame(s)".
        if (GetReferenceCompareBucketDialogImages().Any())
        {
            __builder3.OpenElement(4167, "div");
            __builder3.AddAttribute(4168, "class", "image-import-review-list space-y-2");

            foreach (var compareItem in GetReferenceCompareBucketDialogImages())
            {
                var comparison = compareItem.ReferenceComparison;
                // Each render scans every group from GetGroupedImages for the one whose Images
                // contains this frame, so the cost grows with groups times images for each row.
                // Contains uses the item type's equality. When no group holds the frame,
                // compareGroup is null, and the row falls back to fixed styling and can never
                // expand.
                var compareGroup = GetGroupedImages().FirstOrDefault(item => item.Images.Contains(compareItem));
                var reviewContextLine = GetReferenceCompareFrameMetadataLine(compareItem);
                var reviewMetricLine = GetReferenceCompareFrameMetricLine(compareItem);
                // Expansion is derived rather than stored. A row is expanded only when its frame
                // is the focused image of its own group, so focusing another image in that group
                // collapses this row on the next render.
                var isDetailExpanded = compareGroup is not null && IsFocusedImage(compareGroup, compareItem);
                // Collapsed rows get DetailReviewSection.Image only so the three show flags below
                // have a value. Those flags are read only inside the expanded block at 250.
                var detailSections = isDetailExpanded ? GetDetailReviewSections(compareItem) : DetailReviewSection.Image;
                // The three section checks are independent, and the layout below renders whatever
                // combination HasDetailReviewSection reports. For example, Compare and Metrics can
                // sit side by side in the grid under the image.
                var showDetailImage = HasDetailReviewSection(detailSections, DetailReviewSection.Image);
                var showDetailMetrics = HasDetailReviewSection(detailSections, DetailReviewSection.Metrics);
                var showDetailCompare = HasDetailReviewSection(detailSections, DetailReviewSection.Compare);
                // Metric items are computed only for expanded rows. Collapsed rows get an empty
                // collection expression, so GetCurrentMetricItems does not run for every frame on
                // every render.
                var detailMetricItems = isDetailExpanded ? GetCurrentMetricItems(compareItem) : [];

                __builder3.OpenElement(4169, "div");
                __builder3.AddAttribute(4170, "class", "image-import-review-list__item space-y-1.5");

                // The row is a div with role="button" and tabindex 0, so it takes keyboard focus
                // while still containing the nested buttons and checkbox below. Native button
                // elements cannot nest.
                __builder3.OpenElement(4171, "div");
                __builder3.AddAttribute(4172, "role", "button");
                __builder3.AddAttribute(4173, "tabindex", "0");
                // When the frame belongs to a group, the row style comes from the group-aware
                // helper. The literal class list is only the fallback for a frame with no group.
                __builder3.AddAttribute(4174, "class", compareGroup is not null ? GetCompactImageRowCss(compareGroup, compareItem) : "w-full rounded-[20px] border border-slate-200/80 bg-white/90 px-3 py-2 text-left shadow-sm transition-all hover:border-slate-300 hover:bg-slate-50 dark:border-slate-700/70 dark:bg-slate-900/80 dark:hover:border-slate-600 dark:hover:bg-slate-800/80");
                // A single click toggles detail expansion through the same method as the Details
                // button at 229. A browser sends two click events before a dblclick, so a
                // double-click runs the toggle twice and then opens the frame at 113.
                __builder3.AddAttribute(4175, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ToggleReviewDetailExpansionAsync(compareItem)));
                __builder3.AddAttribute(4176, "ondblclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenReferenceCompareBucketImage(compareItem)));
                __builder3.OpenElement(4177, "div");
                __builder3.AddAttribute(4178, "class", "flex items-start gap-3");

                __builder3.OpenElement(4179, "div");
                __builder3.AddAttribute(4180, "class", "pt-0.5");
                // Stopping click propagation on the checkbox wrapper keeps a tick from also
                // reaching the row's click handler and toggling expansion.
                Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder3, 4181, "onclick", true);
                __builder3.OpenComponent<Syncfusion.Blazor.Buttons.SfCheckBox<bool>>(4182);
                // This pair forms a two-way binding. Checked supplies the current value, and
                // CheckedChanged writes the new value straight into the frame's IsBatchSelected,
                // so the selection lives on the frame object and outlasts this dialog.
                __builder3.AddComponentParameter(4183, "Checked", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(compareItem.IsBatchSelected));
                __builder3.AddComponentParameter(4184, "CheckedChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Boolean>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => compareItem.IsBatchSelected = __value, compareItem.IsBatchSelected))));
                // CheckedExpression identifies the bound property for form and validation
                // integration. It must point at the same member that CheckedChanged assigns.
                __builder3.AddComponentParameter(4185, "CheckedExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Boolean>>>(() => compareItem.IsBatchSelected));
                __builder3.CloseComponent();
                __builder3.CloseElement();

                __builder3.AddMarkupContent(4186, "\n\n                                                ");
                __builder3.OpenElement(4187, "div");
                __builder3.AddAttribute(4188, "class", "min-w-0 flex-1");

                __builder3.OpenElement(4189, "div");
                __builder3.AddAttribute(4190, "class", "flex items-start justify-between gap-3");

                __builder3.OpenElement(4191, "div");
                __builder3.AddAttribute(4192, "class", "min-w-0");

                __builder3.OpenElement(4193, "div");
                __builder3.AddAttribute(4194, "class", "flex flex-wrap items-center gap-x-2 gap-y-1 text-[11px]");

                __builder3.OpenElement(4195, "span");
                __builder3.AddAttribute(4196, "class", "font-mono font-medium text-slate-700 dark:text-slate-200");
                // The invariant culture keeps the pattern identical in every locale: two-digit
                // month and day, then 24-hour hours and minutes, with no year or seconds shown.
                __builder3.AddContent(4197, compareItem.CaptureDate.ToString("MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture));
                __builder3.CloseElement();

                __builder3.AddMarkupContent(4198, "\n                                                                ");
                __builder3.OpenElement(4199, "span");
                __builder3.AddAttribute(4200, "class", "font-medium text-slate-500 dark:text-slate-400");
                // The "0.#" format keeps at most one decimal and drops a trailing zero, so 120
                // becomes "120", 0.5 becomes "0.5" and 30.04 becomes "30". The "s" suffix is added
                // as separate content.
                __builder3.AddContent(4201, compareItem.ExposureTime.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture));
                __builder3.AddContent(4202, "s");
                __builder3.CloseElement();

                // The filter chip appears only when Filter has non-whitespace text, so a null,
                // empty or blank filter leaves no empty pill.
                if (!string.IsNullOrWhiteSpace(compareItem.Filter))
                {
                    __builder3.OpenElement(4203, "span");
                    __builder3.AddAttribute(4204, "class", "inline-flex items-center rounded-full border border-sky-200 bg-sky-50 px-2 py-0.5 font-semibold text-sky-700 dark:border-sky-500/20 dark:bg-sky-500/10 dark:text-sky-200");
                    __builder3.AddContent(4205, compareItem.Filter);
                    __builder3.CloseElement();
                }

                // The decision badge takes its container classes, icon class and compact label
                // from three helpers keyed on the same frame, so a new decision state has to be
                // handled in all three.
                __builder3.OpenElement(4206, "span");
                __builder3.AddAttribute(4207, "class", GetReviewDecisionBadgeCss(compareItem, false));
                __builder3.OpenElement(4208, "i");
                __builder3.AddAttribute(4209, "class", string.Concat("bi ", GetReviewDecisionIconCss(compareItem)));
                __builder3.CloseElement();

                __builder3.AddMarkupContent(4210, "\n                                                                    ");
                __builder3.AddContent(4211, GetCompactReviewDecisionLabel(compareItem));
                __builder3.CloseElement();

                // The comparison badge appears only for frames that carry a ReferenceComparison.
                // Frames without one show no badge rather than a placeholder.
                if (comparison is not null)
                {
                    __builder3.OpenElement(4212, "span");
                    __builder3.AddAttribute(4213, "class", GetReferenceComparisonBadgeCss(comparison));
                    __builder3.AddContent(4214, comparison.ShortLabel);
                    __builder3.CloseElement();
                }

                __builder3.CloseElement();

                __builder3.AddMarkupContent(4215, "\n                                                            ");
                __builder3.OpenElement(4216, "div");
                __builder3.AddAttribute(4217, "class", "mt-1 space-y-0.5 text-[11px] leading-5");

                __builder3.OpenElement(4218, "div");
                __builder3.AddAttribute(4219, "class", "truncate text-slate-500 dark:text-slate-400");
                // The context line is also set as the tooltip, because the truncate class cuts it
                // off with an ellipsis and the title is then the only way to read it in full.
                __builder3.AddAttribute(4220, "title", reviewContextLine);
                __builder3.AddContent(4221, reviewContextLine);
                __builder3.CloseElement();

                // The metric line is optional. A null or blank result omits the second line
                // entirely instead of leaving an empty div.
                if (!string.IsNullOrWhiteSpace(reviewMetricLine))
                {
                    __builder3.OpenElement(4222, "div");
                    __builder3.AddAttribute(4223, "class", "truncate text-slate-500 dark:text-slate-400");
                    __builder3.AddAttribute(4224, "title", reviewMetricLine);
                    __builder3.AddContent(4225, reviewMetricLine);
                    __builder3.CloseElement();
                }
                __builder3.CloseElement();
                __builder3.CloseElement();

                __builder3.AddMarkupContent(4226, "\n\n                                                        ");
                __builder3.OpenElement(4227, "div");
                __builder3.AddAttribute(4228, "class", "flex items-center gap-1.5");
                // Propagation is stopped on the whole action cluster. Otherwise the Details button
                // would toggle expansion and then the row's click would toggle it back, cancelling
                // out, and the fullscreen and menu clicks would also collapse or expand the row.
                Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder3, 4229, "onclick", true);

                __builder3.OpenElement(4230, "button");
                __builder3.AddAttribute(4231, "type", "button");
                __builder3.AddAttribute(4232, "class", "inline-flex h-7 w-7 items-center justify-center rounded-full border border-slate-200 bg-white text-slate-600 transition-colors hover:border-sky-300 hover:bg-sky-50 hover:text-sky-700 dark:border-slate-700 dark:bg-slate-900 dark:text-slate-300 dark:hover:border-sky-500/30 dark:hover:bg-sky-500/10 dark:hover:text-sky-200");
                __builder3.AddAttribute(4233, "title", "Open fullscreen preview");
                // The lambda captures this row's loop variable, so the fullscreen preview opens
                // the frame the button sits beside.
                __builder3.AddAttribute(4234, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(() => OpenReviewFullscreenPreview(compareItem))));
                __builder3.AddMarkupContent(4235, "<i class=\"e-icons e-full-screen text-xs\"></i>");
                __builder3.CloseElement();

                __builder3.AddMarkupContent(4236, "\n                                                            ");
                __builder3.OpenComponent<Blazor.UI.RCL.Components.Common.AmDropdownMenu>(4237);
                __builder3.AddComponentParameter(4238, "ButtonCssClass", "am-dropdown-btn am-dropdown-btn--icon");
                __builder3.AddComponentParameter(4239, "IconCss", "e-icons e-menu");
                __builder3.AddComponentParameter(4240, "Title", "Image actions");
                __builder3.AddComponentParameter(4241, "AriaLabel", "Image actions");
                __builder3.AddComponentParameter(4242, "ShowCaret", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                // The menu items are built per frame, but the selection handler receives only the
                // chosen string. Whatever identifies the frame for HandleImageReviewActionSelected
                // has to travel in that string or in component state.
                __builder3.AddComponentParameter(4243, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<Blazor.UI.RCL.Components.Common.AmDropdownItem>>(GetImageReviewActionMenuItems(compareItem)));
                __builder3.AddComponentParameter(4244, "OnItemSelected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, HandleImageReviewActionSelected)));
                __builder3.CloseComponent();

                __builder3.AddMarkupContent(4245, "\n                                                            ");
                __builder3.OpenElement(4246, "button");
                __builder3.AddAttribute(4247, "type", "button");
                __builder3.AddAttribute(4248, "class", "inline-flex items-center gap-1 rounded-full border border-slate-200 bg-white/80 px-2 py-1 text-[10px] font-semibold uppercase tracking-[0.14em] text-slate-500 transition-colors hover:border-sky-300 hover:bg-sky-50 hover:text-sky-700 dark:border-slate-700 dark:bg-slate-900 dark:text-slate-300 dark:hover:border-sky-500/30 dark:hover:bg-sky-500/10 dark:hover:text-sky-200");
                // This button calls the same toggle as clicking the row body. Its label and caret
                // at 231 and 237 flip between "Details" with ▾ and "Open" with ▴ according to
                // isDetailExpanded.
                __builder3.AddAttribute(4249, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ToggleReviewDetailExpansionAsync(compareItem)));
                __builder3.OpenElement(4250, "span");
                __builder3.AddContent(4251, isDetailExpanded ? "Open" : "Details");
                __builder3.CloseElement();

                __builder3.AddMarkupContent(4252, "\n                                                                ");
                __builder3.OpenElement(4253, "span");
                __builder3.AddAttribute(4254, "aria-hidden", "true");
                __builder3.AddContent(4255, isDetailExpanded ? "▴" : "▾");
                __builder3.CloseElement();
                __builder3.CloseElement();

                // These closes run in order: the action cluster, the row's justify layout, the
                // text column, the flex line, and finally the clickable row at 248.
                __builder3.CloseElement();
                __builder3.CloseElement();

                __builder3.CloseElement();
                __builder3.CloseElement();


                // The clickable row closes before the detail panel opens. Clicks on tabs, preview
                // and chips therefore never reach the row's click and double-click handlers,
                // though the panel stays inside the same list item.
                __builder3.CloseElement();

                // Expansion at 98 already needs a group, so this block renders only for a grouped
                // frame that is focused in its group.
                if (isDetailExpanded && compareGroup is not null)
                {
                    __builder3.OpenElement(4256, "div");
                    __builder3.AddAttribute(4257, "class", "space-y-3 pt-1.5");

                    __builder3.OpenElement(4258, "div");
                    __builder3.AddAttribute(4259, "class", "image-import-detail-tabs");
                    // The tab strip's role comes from the GroupToolScopeGroup member rather than a
                    // literal. Its aria-label names the strip for screen readers.
                    __builder3.AddAttribute(4260, "role", GroupToolScopeGroup);
                    __builder3.AddAttribute(4261, "aria-label", "Image detail sections");

                    __builder3.OpenElement(4262, "button");
                    __builder3.AddAttribute(4263, "type", "button");
                    __builder3.AddAttribute(4264, "class", GetDetailReviewTabButtonCss(detailSections, DetailReviewSection.Image));
                    // aria-pressed mirrors whether each section currently shows. Each click passes
                    // the frame and one section to ActivateReviewDetailSectionAsync, which decides
                    // how the shown set changes.
                    __builder3.AddAttribute(4265, "aria-pressed", showDetailImage);
                    __builder3.AddAttribute(4266, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ActivateReviewDetailSectionAsync(compareItem, DetailReviewSection.Image)));
                    __builder3.AddMarkupContent(4267, "<i class=\"e-icons e-image\" aria-hidden=\"true\"></i>\n                                                        ");
                    __builder3.AddMarkupContent(4268, "<span>Image</span>");
                    __builder3.CloseElement();

                    __builder3.AddMarkupContent(4269, "\n                                                    ");
                    __builder3.OpenElement(4270, "button");
                    __builder3.AddAttribute(4271, "type", "button");
                    __builder3.AddAttribute(4272, "class", GetDetailReviewTabButtonCss(detailSections, DetailReviewSection.Metrics));
                    __builder3.AddAttribute(4273, "aria-pressed", showDetailMetrics);
                    __builder3.AddAttribute(4274, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ActivateReviewDetailSectionAsync(compareItem, DetailReviewSection.Metrics)));
                    __builder3.AddMarkupContent(4275, "<i class=\"e-icons e-chart-2d-line\" aria-hidden=\"true\"></i>\n                                                        ");
                    __builder3.AddMarkupContent(4276, "<span>Metrics</span>");
                    __builder3.CloseElement();

                    __builder3.AddMarkupContent(4277, "\n                                                    ");
                    __builder3.OpenElement(4278, "button");
                    __builder3.AddAttribute(4279, "type", "button");
                    __builder3.AddAttribute(4280, "class", GetDetailReviewTabButtonCss(detailSections, DetailReviewSection.Compare));
                    __builder3.AddAttribute(4281, "aria-pressed", showDetailCompare);
                    __builder3.AddAttribute(4282, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ActivateReviewDetailSectionAsync(compareItem, DetailReviewSection.Compare)));
                    __builder3.AddMarkupContent(4283, "<i class=\"e-icons e-copy\" aria-hidden=\"true\"></i>\n                                                        ");
                    __builder3.AddMarkupContent(4284, "<span>Compare</span>");
                    __builder3.CloseElement();
                    __builder3.CloseElement();

                    // The preview stage is built only when the Image section is on, so a frame's
                    // pixels are loaded only for expanded rows showing that tab.
                    if (showDetailImage)
                    {
                        __builder3.OpenComponent<Blazor.UI.RCL.Components.Pages.AImage.ImageReviewPreviewStage>(4285);
                        __builder3.AddComponentParameter(4286, "FilePath", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(compareItem.FilePath));
                        __builder3.AddComponentParameter(4287, "TargetId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Guid>>(compareItem.TargetId));
                        __builder3.AddComponentParameter(4288, "AltText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(compareItem.FileName));
                        __builder3.AddComponentParameter(4289, "EnableQuickInspect", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                        // The pixel array, width, height and identity are all gated on the same
                        // IsReferenceSwipeCompareActive check. The stage therefore gets either a
                        // full reference set from the _reviewSwipeCompareSource* fields or null
                        // and 0 for all four, and never a mix, such as pixels with a zero width.
                        __builder3.AddComponentParameter(4290, "CompareSourceRawPixelData", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.UInt16[]?>(IsReferenceSwipeCompareActive(compareItem) ? _reviewSwipeCompareSourcePixels : null));
                        __builder3.AddComponentParameter(4291, "CompareSourceRawPixelWidth", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(IsReferenceSwipeCompareActive(compareItem) ? _reviewSwipeCompareSourceWidth : 0));
                        __builder3.AddComponentParameter(4292, "CompareSourceRawPixelHeight", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(IsReferenceSwipeCompareActive(compareItem) ? _reviewSwipeCompareSourceHeight : 0));
                        __builder3.AddComponentParameter(4293, "CompareSourceIdentity", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String?>(IsReferenceSwipeCompareActive(compareItem) ? _reviewSwipeCompareSourceIdentity : null));
                        __builder3.AddComponentParameter(4294, "CompareLabel", "Reference");
                        // The detected star list is passed together with the width and height of
                        // the analysis that produced it. Those dimensions are nullable, so the
                        // stage may receive stars without a known source size.
                        __builder3.AddComponentParameter(4295, "DetectedStars", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<Blazor.Model.AImage.StarInfo>>(compareItem.ReviewDetectedStars));
                        __builder3.AddComponentParameter(4296, "DetectedStarsSourceWidth", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(compareItem.ReviewAnalysisWidth));
                        __builder3.AddComponentParameter(4297, "DetectedStarsSourceHeight", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(compareItem.ReviewAnalysisHeight));
                        // This fragment is injected into the stage's top bar and uses its own
                        // nested builder. Its view-options menu and handler apply to the
                        // component-wide swipe compare view, not to one frame.
                        __builder3.AddAttribute(4298, "TopbarActionsPrefix", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.OpenComponent<Blazor.UI.RCL.Components.Common.AmDropdownMenu>(4299);
                            __builder4.AddComponentParameter(4300, "ButtonCssClass", "am-stage-actions__toggle");
                            __builder4.AddComponentParameter(4301, "IconCss", "bi bi-aspect-ratio");
                            __builder4.AddComponentParameter(4302, "Title", "View options");
                            __builder4.AddComponentParameter(4303, "AriaLabel", "View options");
                            __builder4.AddComponentParameter(4304, "ShowCaret", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                            __builder4.AddComponentParameter(4305, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<Blazor.UI.RCL.Components.Common.AmDropdownItem>>(GetCompactReferenceSwipeCompareViewMenuItems()));
                            __builder4.AddComponentParameter(4306, "OnItemSelected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, HandleCompactReferenceSwipeCompareViewMenuSelected)));
                            __builder4.CloseComponent();
                        }));
                        __builder3.CloseComponent();
                    }

                    __builder3.OpenElement(4309, "div");
                    // On extra-large screens the grid has two columns: a flexible first one and a
                    // second one at least 20rem wide. Compare fills the first cell when shown, and
                    // Metrics takes the next free cell. If only one section shows, it lands in the
                    // first column.
                    __builder3.AddAttribute(4310, "class", "grid gap-3 xl:grid-cols-[minmax(0,1fr)_minmax(20rem,0.6fr)]");

                    if (showDetailCompare)
                    {
                        __builder3.OpenElement(4311, "div");
                        __builder3.AddAttribute(4312, "class", "rounded-[22px] border border-slate-200/80 bg-white/85 p-4 dark:border-slate-700/70 dark:bg-slate-900/70");

                        __builder3.OpenElement(4313, "div");
                        __builder3.AddAttribute(4314, "class", "flex flex-wrap items-center justify-between gap-3");
                        __builder3.AddMarkupContent(4315, "<div class=\"text-sm font-semibold text-slate-900 dark:text-white\">Frame comparison</div>");

                        if (comparison is not null)
                        {
                            var compareReferenceImage = GetReferenceCompareReferenceImage();
                            // The swipe button is hidden for the frame that is itself the
                            // reference, matched by ReviewKey. When no reference image is found,
                            // the null-conditional gives null. That differs from any non-null key,
                            // so the button still shows.
                            var isCompareReferenceImage = compareReferenceImage?.ReviewKey == compareItem.ReviewKey;
                            if (!isCompareReferenceImage)
                            {
                                __builder3.OpenElement(4316, "button");
                                __builder3.AddAttribute(4317, "type", "button");
                                __builder3.AddAttribute(4318, "class", "am-action-btn");
                                __builder3.AddAttribute(4319, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SetReferenceSwipeCompareAsync(compareItem)));
                                // SetReferenceSwipeCompareAsync is bound in both states. Only the
                                // label follows IsReferenceSwipeCompareActive, so turning the
                                // overlay on or off is left to that method.
                                __builder3.AddContent(4320, IsReferenceSwipeCompareActive(compareItem) ? "Hide swipe compare" : "Swipe compare");
                                __builder3.CloseElement();
                            }
                        }
                        __builder3.CloseElement();

                        // The chips read the comparison's figures: the reference file name and
                        // confidence, three ratio metrics formatted by one helper, and two sigma
                        // deltas formatted by another. Each chip's text comes from these helpers,
                        // not from the raw numbers.
                        if (comparison is not null)
                        {
                            __builder3.OpenElement(4321, "div");
                            __builder3.AddAttribute(4322, "class", "mt-3 flex flex-wrap gap-2 text-[11px]");

                            __builder3.OpenElement(4323, "span");
                            __builder3.AddAttribute(4324, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                            __builder3.AddContent(4325, "Ref ");
                            __builder3.AddContent(4326, comparison.ReferenceFileName);
                            __builder3.CloseElement();

                            __builder3.AddMarkupContent(4327, "\n                                                                    ");
                            __builder3.OpenElement(4328, "span");
                            __builder3.AddAttribute(4329, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                            __builder3.AddContent(4330, GetReferenceComparisonConfidenceChipLabel(comparison));
                            __builder3.CloseElement();

                            __builder3.AddMarkupContent(4331, "\n                                                                    ");
                            __builder3.OpenElement(4332, "span");
                            __builder3.AddAttribute(4333, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                            __builder3.AddContent(4334, GetReferenceComparisonMetricLabel("Stars", comparison.StarRatio));
                            __builder3.CloseElement();

                            __builder3.AddMarkupContent(4335, "\n                                                                    ");
                            __builder3.OpenElement(4336, "span");
                            __builder3.AddAttribute(4337, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                            __builder3.AddContent(4338, GetReferenceComparisonMetricLabel("SNR", comparison.SnrRatio));
                            __builder3.CloseElement();

                            __builder3.AddMarkupContent(4339, "\n                                                                    ");
                            __builder3.OpenElement(4340, "span");
                            __builder3.AddAttribute(4341, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                            __builder3.AddContent(4342, GetReferenceComparisonMetricLabel("Noise", comparison.NoiseRatio));
                            __builder3.CloseElement();

                            __builder3.AddMarkupContent(4343, "\n                                                                    ");
                            __builder3.OpenElement(4344, "span");
                            __builder3.AddAttribute(4345, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                            __builder3.AddContent(4346, GetReferenceComparisonSigmaLabel("Gradient", comparison.GradientDeltaSigma));
                            __builder3.CloseElement();

                            __builder3.AddMarkupContent(4347, "\n                                                                    ");
                            __builder3.OpenElement(4348, "span");
                            __builder3.AddAttribute(4349, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                            __builder3.AddContent(4350, GetReferenceComparisonSigmaLabel("Background", comparison.BackgroundDeltaSigma));
                            __builder3.CloseElement();

                            // The airmass chip is optional. A null from the helper omits the chip,
                            // while any string, even an empty one, still renders a pill.
                            var airmassLabel = GetReferenceComparisonAirmassChipLabel(comparison);
                            if (airmassLabel is not null)
                            {
                                __builder3.OpenElement(4351, "span");
                                __builder3.AddAttribute(4352, "class", "rounded-full border border-slate-200/80 bg-white/85 px-2 py-1 text-slate-700 dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                                __builder3.AddContent(4353, airmassLabel);
                                __builder3.CloseElement();
                            }

                            __builder3.CloseElement();
                        }
                        else
                        {
                            // Frames without a ReferenceComparison still get the Compare panel,
                            // with this message in place of the chips, so selecting the tab never
                            // leaves an empty box.
                            __builder3.AddMarkupContent(4354, "<div class=\"mt-3 text-xs text-slate-500 dark:text-slate-400\">No detailed comparison metrics are attached to this frame yet.</div>");
                        }
                        __builder3.CloseElement();
                    }

                    if (showDetailMetrics)
                    {
                        __builder3.OpenElement(4355, "div");
                        __builder3.AddAttribute(4356, "class", "rounded-[22px] border border-slate-200/80 bg-white/85 p-4 dark:border-slate-700/70 dark:bg-slate-900/70");

                        __builder3.AddMarkupContent(4357, "<div class=\"text-sm font-semibold text-slate-900 dark:text-white\">Metrics</div>");

                        // An expanded row's metrics come from GetCurrentMetricItems at 103. An
                        // empty result shows the fallback message at 450 instead of an empty grid.
                        if (detailMetricItems.Any())
                        {
                            __builder3.OpenElement(4358, "div");
                            __builder3.AddAttribute(4359, "class", "image-import-metric-comparison-grid mt-3 text-xs");

                            foreach (var metricItem in detailMetricItems)
                            {
                                __builder3.OpenElement(4360, "div");
                                // Each metric cell takes its container classes from
                                // GetMetricComparisonItemCss and shows only the label and
                                // DisplayValue. The single unchanged-value span means no
                                // old-versus-new pair is shown here.
                                __builder3.AddAttribute(4361, "class", GetMetricComparisonItemCss(metricItem));

                                __builder3.OpenElement(4362, "span");
                                __builder3.AddAttribute(4363, "class", "image-import-metric-comparison-label");
                                __builder3.AddContent(4364, metricItem.Label);
                                __builder3.CloseElement();

                                __builder3.AddMarkupContent(4365, "\n                                                                            ");
                                __builder3.OpenElement(4366, "span");
                                __builder3.AddAttribute(4367, "class", "image-import-metric-comparison-values");
                                __builder3.OpenElement(4368, "span");
                                __builder3.AddAttribute(4369, "class", "image-import-metric-comparison-unchanged-value");
                                __builder3.AddContent(4370, metricItem.DisplayValue);
                                __builder3.CloseElement();
                                __builder3.CloseElement();

                                __builder3.CloseElement();
                            }

                            __builder3.CloseElement();
                        }
                        else
                        {
                            __builder3.AddMarkupContent(4371, "<div class=\"mt-3 text-xs text-slate-500 dark:text-slate-400\">No review metrics are available for this frame.</div>");
                        }
                        __builder3.CloseElement();
                    }

                    // This pair closes the section grid from 319 and the detail panel from 252.
                    // Both must stay inside the expanded-only block so their opens and closes
                    // remain balanced.
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }

                // This closes the list item opened at 105, which wraps both the row and its
                // optional detail panel.
                __builder3.CloseElement();
            }
            __builder3.CloseElement();
        }
        else
        {
            // The placeholder replaces the whole list when the bucket is empty, while the header
            // above still renders the zero count.
            __builder3.AddMarkupContent(4372, "<div class=\"rounded-2xl border border-dashed border-slate-300/80 bg-white/70 p-8 text-center dark:border-slate-700/80 dark:bg-slate-950/50\"><div class=\"text-sm font-semibold text-slate-900 dark:text-white\">No frames in this compare bucket.</div></div>");
        }
        // The scroll area from 84 closes here. The last two calls close the column from 40 and the
        // wrapper from 37, balancing every open in this fragment.
        __builder3.CloseElement();

        __builder3.CloseElement();
        __builder3.CloseElement();
    };
}
