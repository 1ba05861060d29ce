#pragma warning disable CS0234
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Shared.Model.DTO.Scheduler;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components.Forms;
using System.Text.Json;
using Shared.Model.DTO.Client;
using System.Security.Cryptography;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Calendars;
using Blazor.UI.RCL.Components.Client;
using Blazor.UI.RCL.Components.Pages.AImage;
using System.Linq.Expressions;
using Shared.Model.DTO.CloudStorage;
using static Blazor.UI.RCL.Components.Scheduler.IntegrationPreviewLabels;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class CapturedImagesDialog : IntegrationPreviewDialogBase
{
    /// <summary>
    /// The integer passed first to every builder call is a fixed sequence number that Blazor's diff
    /// uses to pair frames between renders. Give each new call site its own literal. Inside loops
    /// the same literal repeats on each pass, which is how the diff expects repeated content to
    /// look. The outer div opened below stays open through all three branches and is closed once at
    /// the end, so every branch must leave opens and closes balanced.
    /// </summary>
    private void RenderCapturedImagesContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "id", "captured-images-dialog-content");
        builder.AddAttribute(34, "class", "p-1 x-dialog-form am-dialog-form am-settings-surface");
        // Loading wins over existing data. While _isLoading is true the spinner shows even if
        // _imageHistory still holds items from an earlier load.
        if (_isLoading)
        {
            // AddMarkupContent inserts the string as raw HTML in a single frame. Because the text
            // is constant, the diff treats it as unchanged on every render.
            builder.AddMarkupContent(35, "<div class=\"am-empty-state flex items-center justify-center gap-3 py-8 text-gray-600 dark:text-gray-400\"><div class=\"animate-spin rounded-full h-8 w-8 border-b-2 border-blue-500\"></div>\n                        <span>Loading captured images...</span></div>");
        }
        else if (_imageHistory.Any())
        {
            // View mode switcher
            builder.OpenElement(36, "div");
            // The three switcher buttons pass the literals "classic", "grading" and "integration"
            // both to GetCaptureViewButtonClass and to SetCaptureViewMode. The pane divs below
            // compare _captureViewMode against the same literals, so renaming one spelling without
            // the others leaves a pane that can never be shown.
            builder.AddAttribute(37, "class", "mb-4 flex items-center gap-2");
            // The whitespace-only markup frames here and between controls reproduce the spacing
            // that indented markup would put between inline elements.
            builder.AddMarkupContent(38, "<span class=\"text-[11px] font-semibold uppercase tracking-[0.18em] text-slate-500 dark:text-slate-400\">View</span>\n                         ");
            builder.OpenComponent<SfButton>(39);
            builder.AddComponentParameter(40, "CssClass", GetCaptureViewButtonClass("classic"));
            // Every callback in this method is created with this as its receiver. After a handler
            // returns, Blazor therefore re-renders this component, and the pane display styles
            // pick up the new mode without an explicit StateHasChanged.
            builder.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetCaptureViewMode("classic")));
            builder.AddComponentParameter(42, "Content", "Classic");
            builder.CloseComponent();
            builder.AddMarkupContent(43, "\n                         ");
            builder.OpenComponent<SfButton>(44);
            builder.AddComponentParameter(45, "CssClass", GetCaptureViewButtonClass("grading"));
            builder.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetCaptureViewMode("grading")));
            builder.AddComponentParameter(47, "Content", "Grading");
            builder.CloseComponent();
            builder.AddMarkupContent(48, "\n                         ");
            builder.OpenComponent<SfButton>(49);
            builder.AddComponentParameter(50, "CssClass", GetCaptureViewButtonClass("integration"));
            builder.AddComponentParameter(51, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetCaptureViewMode("integration")));
            builder.AddComponentParameter(52, "Content", "Integration");
            builder.CloseComponent();
            builder.CloseElement();

            // Grading view
            if (_gradingViewInitialized)
            {
                // The grading grid enters the tree only once _gradingViewInitialized is set. After
                // that it stays rendered and is hidden with display:none rather than removed, so
                // switching to another mode and back keeps the grid's loaded data and paging
                // instead of rebuilding it. Its wrapper also gets height:100% so the grid can fill
                // the pane.
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "style", "display:" + (_captureViewMode == "grading" ? "block" : "none") + "; height:100%;");
                builder.OpenComponent<CapturedImagesGridView>(55);
                builder.AddComponentParameter(56, "TargetId", TargetId);
                // ToList builds a new list from the values of _capturedImagesById on every render,
                // so the grid receives a fresh list reference each time this method runs. The list
                // holds the same item objects as the dictionary.
                builder.AddComponentParameter(57, "InitialImages", _capturedImagesById.Values.ToList());
                builder.AddComponentParameter(58, "IsMosaic", CurrentIsMosaic);
                builder.AddComponentParameter(59, "InitialPanelNumber", InitialPanelNumber);
                // _resolvedTimezone is used when it is set, and ObservatoryTimezone is the
                // fallback. RecentCapturesCard in the classic pane gets the same expression, so
                // both views format capture times in the same zone.
                builder.AddComponentParameter(60, "ObservatoryTimezone", _resolvedTimezone ?? ObservatoryTimezone);
                builder.AddComponentParameter(61, "ShowClientActiveRegradeButton", false);
                builder.AddComponentParameter(62, "ShowAssignActions", true);
                builder.AddComponentParameter(63, "EnableManualActions", true);
                // The grid raises two kinds of click: one carrying a CapturedImageDto and one
                // carrying an ImageHistoryItemDto. They go to different handlers, and the
                // ImageHistoryItemDto one shares HandleImageClick with the classic pane.
                builder.AddComponentParameter(64, "OnCapturedImageClick", EventCallback.Factory.Create<CapturedImageDto>(this, HandleCapturedImageDtoClick));
                builder.AddComponentParameter(65, "OnImageClick", EventCallback.Factory.Create<ImageHistoryItemDto>(this, HandleImageClick));
                builder.AddComponentParameter(66, "LoadOnRender", true);
                // A new CapturedImageQueryParams is built on each render with only TargetName
                // filled in. Together with LoadOnRender set to true, the grid is left to fetch its
                // own data for this target name.
                builder.AddComponentParameter(66, "QueryParams", new CapturedImageQueryParams { TargetName = TargetName });
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Integration view
            builder.OpenElement(67, "div");
            // Unlike the grading grid, the integration pane is always built whenever history
            // exists. All of its preview lookups and form controls are evaluated on every render
            // even while the pane is hidden.
            builder.AddAttribute(68, "style", "display:" + (_captureViewMode == "integration" ? "block" : "none") + ";");
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "scheduler-captured-images-card mb-4 p-3");
            // The preview lookups are taken once here and reused further down. That way the
            // toolbar, the hint, the saved-preview list and the viewer all work from the same
            // snapshot within a single render.
            var selectedPreview = GetSelectedIntegrationPreview();
            var goalPreviews = GetSelectedGoalIntegrationPreviews();
            var comparablePreviews = GetComparableIntegrationPreviews();
            var comparisonPreview = GetComparisonIntegrationPreview();
            GetComparisonIntegrationPreviewStatus();
            // eligibleCount feeds four places: the build button's Disabled flag, the frame box's
            // Max and Enabled settings, and the Eligible summary card.
            var eligibleCount = GetEligibleIntegrationPreviewCount();
            GetResolvedIntegrationPreviewFrameCount();
            // hasPaidAccess and reachedLimit decide which hint text appears under the summary
            // cards. reachedLimit also blocks the build button.
            var hasPaidAccess = HasPaidCloudPreviewAccess();
            var reachedLimit = HasReachedIntegrationPreviewLimit();

            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "integration-preview-builder");
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "integration-preview-builder__toolbar");
            builder.AddMarkupContent(75, "<div><div class=\"text-sm font-semibold text-slate-900 dark:text-slate-100\">Integration Preview Builder</div></div>\n                                    ");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "integration-preview-builder__actions");
            builder.OpenComponent<SfButton>(78);
            builder.AddComponentParameter(79, "CssClass", "am-action-btn am-action-btn--primary");
            // The build button is disabled in three cases: a request is already in flight, no
            // frames qualify (eligibleCount of 0 or less), or the saved-preview limit is reached.
            // For example, with 12 eligible frames, no pending request and the limit not reached,
            // it stays enabled.
            builder.AddComponentParameter(80, "Disabled", _requestingIntegrationPreview || eligibleCount <= 0 || reachedLimit);
            builder.AddComponentParameter(81, "Content", "Build integration preview");
            builder.AddComponentParameter(82, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestIntegrationPreviewAsync));
            builder.CloseComponent();
            builder.AddMarkupContent(83, "\n                                        ");
            builder.OpenComponent<SfButton>(84);
            builder.AddComponentParameter(85, "CssClass", "am-action-btn integration-preview-builder__toggle");
            // The toggle label follows _integrationPreviewBuilderExpanded, which the same button
            // flips in the lambda below. The re-render that follows redraws both the label and the
            // options panel.
            builder.AddComponentParameter(86, "Content", _integrationPreviewBuilderExpanded ? "Hide options" : "Show options");
            builder.AddComponentParameter(87, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _integrationPreviewBuilderExpanded = !_integrationPreviewBuilderExpanded; }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // The options panel is removed from the tree when collapsed, not hidden, so its
            // dropdowns are recreated each time it reopens. The chosen values survive because they
            // live in this component's properties, not in the controls.
            if (_integrationPreviewBuilderExpanded)
            {
                builder.OpenElement(88, "div");
                builder.AddAttribute(89, "class", "integration-preview-builder__controls");

                // Imaging goal
                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "integration-preview-builder__field integration-preview-builder__field--goal");
                builder.AddMarkupContent(92, "<label class=\"integration-preview-builder__label\">Imaging Goal</label>\n                                            ");
                // The goal dropdown is typed by a nullable Guid value and ImagingGoalOption items.
                // A null IntegrationPreviewGoalValue leaves the placeholder showing.
                builder.OpenComponent<SfDropDownList<Guid?, ImagingGoalOption>>(93);
                builder.AddComponentParameter(94, "DataSource", (IEnumerable<ImagingGoalOption>)_integrationPreviewGoalOptions);
                builder.AddComponentParameter(95, "Placeholder", "Choose imaging goal");
                builder.AddComponentParameter(96, "PopupHeight", "280px");
                builder.AddComponentParameter(97, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog w-full");
                builder.AddComponentParameter(98, "Value", IntegrationPreviewGoalValue);
                // This is the only field whose change does more than store the value. It assigns
                // IntegrationPreviewGoalValue first and then awaits
                // HandleIntegrationPreviewGoalSelectionChanged, so that handler already sees the
                // new goal.
                builder.AddComponentParameter(99, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, async (Guid? value) =>
                {
                    IntegrationPreviewGoalValue = value;
                    await HandleIntegrationPreviewGoalSelectionChanged();
                }));
                // Passing Value, ValueChanged and ValueExpression together is the hand-written
                // form of @bind-Value. The expression tells the control which property it is bound
                // to. The same triple is repeated for every field below.
                builder.AddComponentParameter(100, "ValueExpression", (Expression<Func<Guid?>>)(() => IntegrationPreviewGoalValue));
                // The ChildContent fragment adds DropDownListFieldSettings, which maps each
                // option's Id property to the selected value and its DisplayName property to the
                // shown text. Every dropdown in this form uses the same mapping, so their option
                // types need both properties.
                builder.AddAttribute(101, "ChildContent", (RenderFragment)(fieldBuilder =>
                {
                    fieldBuilder.OpenComponent<DropDownListFieldSettings>(102);
                    fieldBuilder.AddComponentParameter(103, "Value", "Id");
                    fieldBuilder.AddComponentParameter(104, "Text", "DisplayName");
                    fieldBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(105, "\n                                        ");

                // Minimum grade
                builder.OpenElement(106, "div");
                builder.AddAttribute(107, "class", "integration-preview-builder__field integration-preview-builder__field--grade");
                builder.AddMarkupContent(108, "<label class=\"integration-preview-builder__label\">Min Grade</label>\n                                            ");
                // Minimum grade is a string value. While it is null the control shows "Any
                // accepted grade".
                builder.OpenComponent<SfDropDownList<string, GradeOption>>(109);
                builder.AddComponentParameter(110, "DataSource", (IEnumerable<GradeOption>)_integrationPreviewGradeOptions);
                builder.AddComponentParameter(111, "Placeholder", "Any accepted grade");
                builder.AddComponentParameter(112, "PopupHeight", "240px");
                builder.AddComponentParameter(113, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog w-full");
                builder.AddComponentParameter(114, "Value", IntegrationPreviewMinimumGradeValue);
                // The grade, frame count, resolution, calibration, rejection and sigma handlers
                // only assign their property. Anything derived from them, such as the estimate or
                // the average grade, is recomputed by the re-render that follows.
                builder.AddComponentParameter(115, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { IntegrationPreviewMinimumGradeValue = value; }));
                builder.AddComponentParameter(116, "ValueExpression", (Expression<Func<string>>)(() => IntegrationPreviewMinimumGradeValue));
                builder.AddAttribute(117, "ChildContent", (RenderFragment)(fieldBuilder =>
                {
                    fieldBuilder.OpenComponent<DropDownListFieldSettings>(118);
                    fieldBuilder.AddComponentParameter(119, "Value", "Id");
                    fieldBuilder.AddComponentParameter(120, "Text", "DisplayName");
                    fieldBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(121, "\n                                        ");

                // Frame count
                builder.OpenElement(122, "div");
                builder.AddAttribute(123, "class", "integration-preview-builder__field integration-preview-builder__field--frames");
                builder.AddMarkupContent(124, "<label class=\"integration-preview-builder__label\">Use Frames</label>\n                                            ");
                // The frame count is an integer numeric box without spin buttons.
                builder.OpenComponent<SfNumericTextBox<int>>(125);
                builder.AddComponentParameter(126, "Min", 1);
                // Max is clamped to at least 1 so the range never becomes inverted against Min 1.
                // With eligibleCount 0 the range is 1..1 and the box is disabled by Enabled below.
                // With eligibleCount 40 the user can pick from 1 to 40.
                builder.AddComponentParameter(127, "Max", Math.Max(eligibleCount, 1));
                builder.AddComponentParameter(128, "Step", 1);
                // Decimals 0 and Format "0" keep the value shown as a whole number. The cast
                // supplies the nullable int type the parameter is declared with, since values
                // reach it boxed as object.
                builder.AddComponentParameter(129, "Decimals", (int?)0);
                builder.AddComponentParameter(130, "ShowSpinButton", false);
                builder.AddComponentParameter(131, "Enabled", eligibleCount > 0);
                builder.AddComponentParameter(132, "Format", "0");
                builder.AddComponentParameter(133, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog w-full");
                builder.AddComponentParameter(134, "Value", IntegrationPreviewRequestedFrameCountValue);
                builder.AddComponentParameter(135, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => { IntegrationPreviewRequestedFrameCountValue = value; }));
                builder.AddComponentParameter(136, "ValueExpression", (Expression<Func<int>>)(() => IntegrationPreviewRequestedFrameCountValue));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(137, "\n                                        ");

                // Resolution
                builder.OpenElement(138, "div");
                builder.AddAttribute(139, "class", "integration-preview-builder__field integration-preview-builder__field--scale");
                builder.AddMarkupContent(140, "<label class=\"integration-preview-builder__label\">Resolution</label>\n                                            ");
                builder.OpenComponent<SfDropDownList<string, IntegrationPreviewScaleOption>>(141);
                // Unlike the other dropdowns, the resolution options come from a method call
                // rather than a stored list. The offered set is therefore rebuilt on every render,
                // while the selection stays in IntegrationPreviewScalePercentValue.
                builder.AddComponentParameter(142, "DataSource", (IEnumerable<IntegrationPreviewScaleOption>)GetAllowedIntegrationPreviewScaleOptions());
                builder.AddComponentParameter(143, "Placeholder", "Choose resolution");
                builder.AddComponentParameter(144, "PopupHeight", "220px");
                builder.AddComponentParameter(145, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog w-full");
                builder.AddComponentParameter(146, "Value", IntegrationPreviewScalePercentValue);
                builder.AddComponentParameter(147, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { IntegrationPreviewScalePercentValue = value; }));
                builder.AddComponentParameter(148, "ValueExpression", (Expression<Func<string>>)(() => IntegrationPreviewScalePercentValue));
                builder.AddAttribute(149, "ChildContent", (RenderFragment)(fieldBuilder =>
                {
                    fieldBuilder.OpenComponent<DropDownListFieldSettings>(150);
                    fieldBuilder.AddComponentParameter(151, "Value", "Id");
                    fieldBuilder.AddComponentParameter(152, "Text", "DisplayName");
                    fieldBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(153, "\n                                        ");

                // Calibration
                builder.OpenElement(154, "div");
                builder.AddAttribute(155, "class", "integration-preview-builder__field integration-preview-builder__field--calibration");
                builder.AddMarkupContent(156, "<label class=\"integration-preview-builder__label\">Calibration</label>\n                                            ");
                builder.OpenComponent<SfDropDownList<string, IntegrationPreviewCalibrationOption>>(157);
                // Calibration options come from the stored _integrationPreviewCalibrationOptions
                // list.
                builder.AddComponentParameter(158, "DataSource", (IEnumerable<IntegrationPreviewCalibrationOption>)_integrationPreviewCalibrationOptions);
                builder.AddComponentParameter(159, "Placeholder", "Choose calibration");
                builder.AddComponentParameter(160, "PopupHeight", "220px");
                builder.AddComponentParameter(161, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog w-full");
                builder.AddComponentParameter(162, "Value", IntegrationPreviewCalibrationModeValue);
                builder.AddComponentParameter(163, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { IntegrationPreviewCalibrationModeValue = value; }));
                builder.AddComponentParameter(164, "ValueExpression", (Expression<Func<string>>)(() => IntegrationPreviewCalibrationModeValue));
                builder.AddAttribute(165, "ChildContent", (RenderFragment)(fieldBuilder =>
                {
                    fieldBuilder.OpenComponent<DropDownListFieldSettings>(166);
                    fieldBuilder.AddComponentParameter(167, "Value", "Id");
                    fieldBuilder.AddComponentParameter(168, "Text", "DisplayName");
                    fieldBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                // The availability note shows only when the field
                // _integrationPreviewCalibrationMode equals "auto", ignoring case, so "Auto" also
                // matches. The check reads that field, not the
                // IntegrationPreviewCalibrationModeValue property bound to the dropdown above.
                if (string.Equals(_integrationPreviewCalibrationMode, "auto", StringComparison.OrdinalIgnoreCase))
                {
                    builder.OpenElement(169, "div");
                    builder.AddAttribute(170, "class", "integration-preview-builder__field-meta");
                    // AddContent writes plain text, so the availability string is HTML-encoded
                    // rather than parsed as markup.
                    builder.AddContent(171, GetIntegrationPreviewCalibrationAvailabilityText());
                    builder.CloseElement();
                }
                // The calibration field div is closed only after the optional note, which keeps
                // the note inside the same field block as its dropdown.
                builder.CloseElement();
                builder.AddMarkupContent(172, "\n                                        ");

                // Rejection
                builder.OpenElement(173, "div");
                builder.AddAttribute(174, "class", "integration-preview-builder__field integration-preview-builder__field--rejection");
                // The label's title attribute gives the tooltip that explains rejection. The text
                // is static markup.
                builder.AddMarkupContent(175, "<label class=\"integration-preview-builder__label\" title=\"Optional outlier rejection before averaging. Sigma clipping helps suppress trails, hot pixels, and other one-off spikes.\">\n                                                Rejection\n                                            </label>\n                                            ");
                builder.OpenComponent<SfDropDownList<string, IntegrationPreviewRejectionOption>>(176);
                builder.AddComponentParameter(177, "DataSource", (IEnumerable<IntegrationPreviewRejectionOption>)_integrationPreviewRejectionOptions);
                builder.AddComponentParameter(178, "Placeholder", "Choose rejection");
                builder.AddComponentParameter(179, "PopupHeight", "220px");
                builder.AddComponentParameter(180, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog w-full");
                builder.AddComponentParameter(181, "Value", IntegrationPreviewRejectionMethodValue);
                builder.AddComponentParameter(182, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { IntegrationPreviewRejectionMethodValue = value; }));
                builder.AddComponentParameter(183, "ValueExpression", (Expression<Func<string>>)(() => IntegrationPreviewRejectionMethodValue));
                builder.AddAttribute(184, "ChildContent", (RenderFragment)(fieldBuilder =>
                {
                    fieldBuilder.OpenComponent<DropDownListFieldSettings>(185);
                    fieldBuilder.AddComponentParameter(186, "Value", "Id");
                    fieldBuilder.AddComponentParameter(187, "Text", "DisplayName");
                    fieldBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                // The sigma field appears only when _integrationPreviewRejectionMethod equals
                // "sigmaClip", ignoring case. It is a sibling of the rejection field inside the
                // controls container, not nested in it.
                if (string.Equals(_integrationPreviewRejectionMethod, "sigmaClip", StringComparison.OrdinalIgnoreCase))
                {
                    builder.OpenElement(188, "div");
                    builder.AddAttribute(189, "class", "integration-preview-builder__field integration-preview-builder__field--sigma");
                    builder.AddMarkupContent(190, "<label class=\"integration-preview-builder__label\" title=\"Higher values reject fewer samples. 3.0 is a safe default for previews.\">\n                                                    Sigma Clip Strength\n                                                </label>\n                                                ");
                    builder.OpenComponent<SfNumericTextBox<double>>(191);
                    // The bounds are written as 1d and 5d so that the boxed values are doubles
                    // matching SfNumericTextBox of double. Step 0.1 is already a double literal.
                    builder.AddComponentParameter(192, "Min", 1d);
                    builder.AddComponentParameter(193, "Max", 5d);
                    builder.AddComponentParameter(194, "Step", 0.1);
                    // One decimal place with format "0.0" shows a value such as 3 as "3.0".
                    // Together with Step 0.1, values move in tenths between 1.0 and 5.0.
                    builder.AddComponentParameter(195, "Decimals", (int?)1);
                    builder.AddComponentParameter(196, "ShowSpinButton", false);
                    builder.AddComponentParameter(197, "Format", "0.0");
                    builder.AddComponentParameter(198, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog w-full");
                    builder.AddComponentParameter(199, "Value", IntegrationPreviewSigmaClipSigmaValue);
                    builder.AddComponentParameter(200, "ValueChanged", EventCallback.Factory.Create<double>(this, (double value) => { IntegrationPreviewSigmaClipSigmaValue = value; }));
                    builder.AddComponentParameter(201, "ValueExpression", (Expression<Func<double>>)(() => IntegrationPreviewSigmaClipSigmaValue));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                // This closes the controls container opened at the start of the expanded panel.
                // The summary cards and hint that follow sit beside it inside the builder block.
                builder.CloseElement();

                // Summary cards
                builder.OpenElement(202, "div");
                // The four summary cards show the eligible frame count, the average grade, the
                // total integration time and the estimated runtime. All are recomputed on each
                // render from the current selections.
                builder.AddAttribute(203, "class", "integration-preview-builder__summary");
                builder.OpenElement(204, "div");
                builder.AddAttribute(205, "class", "integration-preview-builder__summary-card");
                builder.AddMarkupContent(206, "<div class=\"integration-preview-builder__label\">Eligible</div>\n                                            ");
                builder.OpenElement(207, "div");
                builder.AddAttribute(208, "class", "integration-preview-builder__summary-value");
                // The raw eligibleCount is shown here, including 0 or a negative value if one is
                // produced.
                builder.AddContent(209, eligibleCount);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(210, "\n                                        ");
                builder.OpenElement(211, "div");
                builder.AddAttribute(212, "class", "integration-preview-builder__summary-card");
                builder.AddMarkupContent(213, "<div class=\"integration-preview-builder__label\">Avg Grade</div>\n                                            ");
                builder.OpenElement(214, "div");
                builder.AddAttribute(215, "class", "integration-preview-builder__summary-value");
                builder.AddContent(216, GetSelectedIntegrationPreviewAverageGradeText());
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(217, "\n                                        ");
                builder.OpenElement(218, "div");
                builder.AddAttribute(219, "class", "integration-preview-builder__summary-card");
                builder.AddMarkupContent(220, "<div class=\"integration-preview-builder__label\">Integration</div>\n                                            ");
                builder.OpenElement(221, "div");
                builder.AddAttribute(222, "class", "integration-preview-builder__summary-value");
                builder.AddContent(223, GetSelectedIntegrationPreviewExposureText());
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(224, "\n                                        ");
                builder.OpenElement(225, "div");
                builder.AddAttribute(226, "class", "integration-preview-builder__summary-card");
                builder.AddMarkupContent(227, "<div class=\"integration-preview-builder__label\">Estimated Runtime</div>\n                                            ");
                builder.OpenElement(228, "div");
                builder.AddAttribute(229, "class", "integration-preview-builder__summary-value");
                builder.AddContent(230, GetIntegrationPreviewEstimateText());
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // The hint block opens when any of three conditions holds, but the inner chain
                // shows only the first one that is true, in this order: limit reached, no paid
                // access, scale at 100 or above. For example, a user without paid access who has
                // also reached the limit sees only the limit message.
                if (reachedLimit || !hasPaidAccess || ParseIntegrationPreviewScalePercent() >= 100)
                {
                    builder.OpenElement(231, "div");
                    builder.AddAttribute(232, "class", "integration-preview-builder__hint");
                    if (reachedLimit)
                    {
                        builder.OpenElement(233, "div");
                        builder.AddContent(234, "You already have ");
                        // goalPreviews.Count is the number of saved previews for the selected
                        // goal. It sits in the middle of the sentence that asks the user to delete
                        // one.
                        builder.AddContent(235, goalPreviews.Count);
                        builder.AddContent(236, " saved preview(s) for this imaging goal. Delete one to create another.");
                        builder.CloseElement();
                    }
                    else if (!hasPaidAccess)
                    {
                        builder.AddMarkupContent(237, "<div>25% preview resolution is included here. Higher resolutions need paid cloud access.</div>");
                    }
                    else if (ParseIntegrationPreviewScalePercent() >= 100)
                    {
                        builder.AddMarkupContent(238, "<div>100% previews are available now, but if heavy demand hits we may later reserve them for a higher cloud tier or add rate limits.</div>");
                    }
                    builder.CloseElement();
                }
            }
            // This closes the builder block. The saved-preview list and the viewer below are still
            // inside the pane's card.
            builder.CloseElement();

            // Saved previews
            if (comparablePreviews.Any())
            {
                // The saved list is drawn only when comparablePreviews has items, and it iterates
                // that collection rather than goalPreviews.
                builder.OpenElement(239, "div");
                builder.AddAttribute(240, "class", "mt-3 rounded-2xl border border-slate-200/80 bg-white/80 p-3 dark:border-slate-700/70 dark:bg-slate-950/35");
                builder.OpenElement(241, "div");
                builder.AddAttribute(242, "class", "flex items-center justify-between gap-3");
                builder.AddMarkupContent(243, "<div><div class=\"text-sm font-semibold text-slate-800 dark:text-slate-100\">Saved Previews</div></div>\n                                        ");
                builder.OpenComponent<SfButton>(244);
                builder.AddComponentParameter(245, "IconCss", "e-icons e-refresh");
                builder.AddComponentParameter(246, "CssClass", "am-action-btn am-action-btn--icon");
                builder.AddComponentParameter(247, "Disabled", _loadingIntegrationPreviews);
                // Refresh calls LoadIntegrationPreviewsAsync(false). It is disabled while
                // _loadingIntegrationPreviews is true, so it cannot be pressed again during a
                // load.
                builder.AddComponentParameter(248, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadIntegrationPreviewsAsync(false)));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(249, "\n                                    ");
                builder.OpenElement(250, "div");
                builder.AddAttribute(251, "class", "mt-3 grid gap-2 md:grid-cols-2 xl:grid-cols-3");
                // Since C# 5 each foreach pass gets its own preview variable, so every lambda
                // below captures the preview of its own card, not the last one in the list.
                foreach (var preview in comparablePreviews)
                {
                    builder.OpenElement(252, "div");
                    builder.AddAttribute(253, "class", "rounded-xl border border-slate-200/80 bg-slate-50/90 p-2 dark:border-slate-700/70 dark:bg-slate-900/55");
                    // The card header is a native button that selects the preview through
                    // SelectIntegrationPreviewAsync. The Details, Compare, Cancel and Delete
                    // buttons are placed in a sibling div after this button closes. A click on
                    // them therefore reaches the card div but never the button's onclick.
                    builder.OpenElement(254, "button");
                    builder.AddAttribute(255, "type", "button");
                    builder.AddAttribute(256, "class", GetIntegrationPreviewCardClass(preview));
                    builder.AddAttribute(257, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectIntegrationPreviewAsync(preview.Id, false)));
                    builder.OpenElement(258, "div");
                    builder.AddAttribute(259, "class", "flex items-start justify-between gap-3");
                    builder.OpenElement(260, "div");
                    builder.AddAttribute(261, "class", "flex flex-wrap items-center gap-2");
                    builder.OpenElement(262, "span");
                    // The badge style comes from GetIntegrationPreviewStatusBadgeClass, and the
                    // raw Status string is printed as the badge text.
                    builder.AddAttribute(263, "class", GetIntegrationPreviewStatusBadgeClass(preview.Status));
                    builder.AddContent(264, preview.Status);
                    builder.CloseElement();
                    // The Primary and Compare badges are tested independently against
                    // _selectedIntegrationPreviewId and _comparisonIntegrationPreviewId, so a card
                    // can show none, one or both.
                    if (_selectedIntegrationPreviewId == preview.Id)
                    {
                        builder.AddMarkupContent(265, "<span class=\"inline-flex rounded-full bg-indigo-100 px-2 py-1 text-[11px] font-semibold text-indigo-700 dark:bg-indigo-900/40 dark:text-indigo-300\">Primary</span>");
                    }
                    if (_comparisonIntegrationPreviewId == preview.Id)
                    {
                        builder.AddMarkupContent(266, "<span class=\"inline-flex rounded-full bg-orange-100 px-2 py-1 text-[11px] font-semibold text-orange-700 dark:bg-orange-900/40 dark:text-orange-300\">Compare</span>");
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(267, "\n                                                        ");
                    builder.OpenElement(268, "span");
                    builder.AddAttribute(269, "class", "text-[11px] text-slate-500 dark:text-slate-400");
                    // The header timestamp is the time the preview was requested. The start and
                    // end times appear only in the details section.
                    builder.AddContent(270, FormatIntegrationPreviewTimestamp(preview.RequestedUtc));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(271, "\n                                                    ");
                    builder.OpenElement(272, "div");
                    builder.AddAttribute(273, "class", "mt-2 text-left text-sm font-semibold text-slate-900 dark:text-slate-100");
                    builder.AddContent(274, GetIntegrationPreviewCompactSummary(preview));
                    builder.CloseElement();

                    // Whether details are shown is tracked per preview id through
                    // IsIntegrationPreviewDetailsExpanded. Toggling one card leaves the others as
                    // they are.
                    if (IsIntegrationPreviewDetailsExpanded(preview.Id))
                    {
                        builder.OpenElement(275, "div");
                        builder.AddAttribute(276, "class", "mt-3 grid grid-cols-2 gap-2 text-left text-xs");
                        builder.OpenElement(277, "div");
                        builder.AddMarkupContent(278, "<div class=\"text-slate-500 dark:text-slate-400\">Frames</div>\n                                                                ");
                        builder.OpenElement(279, "div");
                        builder.AddAttribute(280, "class", "font-semibold text-slate-900 dark:text-slate-100");
                        builder.AddContent(281, GetIntegrationPreviewFrameProgressLabel(preview));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(282, "\n                                                            ");
                        builder.OpenElement(283, "div");
                        builder.AddMarkupContent(284, "<div class=\"text-slate-500 dark:text-slate-400\">Integration</div>\n                                                                ");
                        builder.OpenElement(285, "div");
                        builder.AddAttribute(286, "class", "font-semibold text-slate-900 dark:text-slate-100");
                        // Total exposure is stored in seconds but FormatIntegrationTime takes
                        // minutes, the same unit the classic pane passes it. The double divisor
                        // keeps fractions, so 90 seconds becomes 1.5 minutes and 5400 seconds
                        // becomes 90.
                        builder.AddContent(287, FormatIntegrationTime(preview.TotalExposureSeconds / 60d));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(288, "\n                                                            ");
                        builder.OpenElement(289, "div");
                        builder.AddMarkupContent(290, "<div class=\"text-slate-500 dark:text-slate-400\">Runtime</div>\n                                                                ");
                        builder.OpenElement(291, "div");
                        builder.AddAttribute(292, "class", "font-semibold text-slate-900 dark:text-slate-100");
                        builder.AddContent(293, GetIntegrationPreviewRuntimeLabel(preview));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(294, "\n                                                            ");
                        builder.OpenElement(295, "div");
                        builder.AddMarkupContent(296, "<div class=\"text-slate-500 dark:text-slate-400\">Settings</div>\n                                                                ");
                        builder.OpenElement(297, "div");
                        builder.AddAttribute(298, "class", "font-semibold text-slate-900 dark:text-slate-100");
                        // The Settings cell shows only the preview scale. The other settings
                        // appear as the chips below.
                        builder.AddContent(299, FormatIntegrationPreviewScale(preview.PreviewScalePercent));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(300, "\n                                                        ");

                        builder.OpenElement(301, "div");
                        builder.AddAttribute(302, "class", "mt-3 flex flex-wrap gap-1");
                        // The average-grade chip appears only when a score exists. Format "0.#"
                        // drops a zero decimal, so 7.0 prints as "7" and 6.84 as "6.8".
                        if (preview.AverageGradeScore.HasValue)
                        {
                            builder.OpenElement(303, "span");
                            builder.AddAttribute(304, "class", "rounded-full bg-slate-100 px-2 py-1 text-[11px] font-medium text-slate-700 dark:bg-slate-800 dark:text-slate-200");
                            builder.AddContent(305, "Avg ");
                            builder.AddContent(306, preview.AverageGradeScore.Value.ToString("0.#"));
                            builder.CloseElement();
                        }
                        builder.OpenElement(307, "span");
                        builder.AddAttribute(308, "class", "rounded-full bg-slate-100 px-2 py-1 text-[11px] font-medium text-slate-700 dark:bg-slate-800 dark:text-slate-200");
                        builder.AddContent(309, "Min ");
                        builder.AddContent(310, GetIntegrationPreviewMinimumGradeLabel(preview));
                        builder.CloseElement();
                        builder.AddMarkupContent(311, "\n                                                            ");
                        builder.OpenElement(312, "span");
                        builder.AddAttribute(313, "class", "rounded-full bg-slate-100 px-2 py-1 text-[11px] font-medium text-slate-700 dark:bg-slate-800 dark:text-slate-200");
                        builder.AddContent(314, GetIntegrationPreviewCalibrationModeChip(preview));
                        builder.CloseElement();
                        // The Dark and Flat chips each appear only when that kind of calibration
                        // master applies. Their title attribute carries the master's name as a
                        // hover tooltip.
                        if (HasIntegrationPreviewDarkCalibration(preview))
                        {
                            builder.OpenElement(315, "span");
                            builder.AddAttribute(316, "class", "rounded-full bg-slate-100 px-2 py-1 text-[11px] font-medium text-slate-700 dark:bg-slate-800 dark:text-slate-200");
                            builder.AddAttribute(317, "title", GetIntegrationPreviewDarkCalibrationName(preview));
                            builder.AddContent(318, "Dark");
                            builder.CloseElement();
                        }
                        if (HasIntegrationPreviewFlatCalibration(preview))
                        {
                            builder.OpenElement(319, "span");
                            builder.AddAttribute(320, "class", "rounded-full bg-slate-100 px-2 py-1 text-[11px] font-medium text-slate-700 dark:bg-slate-800 dark:text-slate-200");
                            builder.AddAttribute(321, "title", GetIntegrationPreviewFlatCalibrationName(preview));
                            builder.AddContent(322, "Flat");
                            builder.CloseElement();
                        }
                        // The "No masters" chip is decided separately by
                        // ShouldShowIntegrationPreviewNoCalibrationMatch, not as the simple
                        // absence of the Dark and Flat chips.
                        if (ShouldShowIntegrationPreviewNoCalibrationMatch(preview))
                        {
                            builder.AddMarkupContent(323, "<span class=\"rounded-full bg-slate-100 px-2 py-1 text-[11px] font-medium text-slate-700 dark:bg-slate-800 dark:text-slate-200\">No masters</span>");
                        }
                        builder.OpenElement(324, "span");
                        builder.AddAttribute(325, "class", "rounded-full bg-slate-100 px-2 py-1 text-[11px] font-medium text-slate-700 dark:bg-slate-800 dark:text-slate-200");
                        // The rejection chip formats the method together with the sigma value
                        // stored on the preview, not the value currently in the builder form.
                        builder.AddContent(326, FormatIntegrationPreviewRejection(preview.RejectionMethod, preview.SigmaClipSigma));
                        builder.CloseElement();
                        // The noise chip appears only when EstimatedNoiseSigma has a value.
                        // FormatIntegrationPreviewNoise receives the whole preview.
                        if (preview.EstimatedNoiseSigma.HasValue)
                        {
                            builder.OpenElement(327, "span");
                            builder.AddAttribute(328, "class", "rounded-full bg-slate-100 px-2 py-1 text-[11px] font-medium text-slate-700 dark:bg-slate-800 dark:text-slate-200");
                            builder.AddContent(329, FormatIntegrationPreviewNoise(preview));
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.AddMarkupContent(330, "\n                                                        ");

                        builder.OpenElement(331, "div");
                        builder.AddAttribute(332, "class", "mt-3 text-left text-[11px] text-slate-500 dark:text-slate-400");
                        builder.OpenElement(333, "div");
                        builder.AddContent(334, "Start ");
                        builder.AddContent(335, FormatIntegrationPreviewTimestamp(preview.StartedUtc));
                        builder.CloseElement();
                        builder.AddMarkupContent(336, "\n                                                            ");
                        builder.OpenElement(337, "div");
                        builder.AddContent(338, "End ");
                        builder.AddContent(339, FormatIntegrationPreviewTimestamp(preview.CompletedUtc));
                        builder.CloseElement();
                        // GetIntegrationPreviewLiveStatusDetail is called twice, once to test for
                        // blank text and once to render it. A blank or whitespace result adds no
                        // line.
                        if (!string.IsNullOrWhiteSpace(GetIntegrationPreviewLiveStatusDetail(preview)))
                        {
                            builder.OpenElement(340, "div");
                            builder.AddAttribute(341, "class", "mt-1 text-[11px] text-sky-700 dark:text-sky-300");
                            builder.AddContent(342, GetIntegrationPreviewLiveStatusDetail(preview));
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(343, "\n                                                ");

                    builder.OpenElement(344, "div");
                    builder.AddAttribute(345, "class", "mt-2 flex flex-wrap items-center gap-2");
                    builder.OpenComponent<SfButton>(346);
                    builder.AddComponentParameter(347, "CssClass", "am-action-btn");
                    // The details button label follows the same expanded state that controls the
                    // details section above it.
                    builder.AddComponentParameter(348, "Content", IsIntegrationPreviewDetailsExpanded(preview.Id) ? "Hide details" : "Details");
                    builder.AddComponentParameter(349, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleIntegrationPreviewDetails(preview.Id)));
                    builder.CloseComponent();
                    // Compare is offered only when CanCompareIntegrationPreview allows it. It is
                    // disabled while a preview source is loading or when this card is the selected
                    // primary, so the primary cannot be picked as its own comparison.
                    if (CanCompareIntegrationPreview(preview))
                    {
                        builder.OpenComponent<SfButton>(350);
                        builder.AddComponentParameter(351, "CssClass", GetIntegrationPreviewCompareButtonClass(preview));
                        builder.AddComponentParameter(352, "Disabled", _loadingIntegrationPreviewSource || IsSelectedIntegrationPreview(preview));
                        builder.AddComponentParameter(353, "Content", GetIntegrationPreviewCompareButtonLabel(preview));
                        builder.AddComponentParameter(354, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleIntegrationPreviewComparisonAsync(preview.Id)));
                        builder.CloseComponent();
                    }
                    // _cancelingIntegrationPreview is one flag shared by every card, so while any
                    // cancel is running, all Cancel buttons are disabled. Delete works the same
                    // way with _deletingIntegrationPreview.
                    if (CanCancelIntegrationPreview(preview))
                    {
                        builder.OpenComponent<SfButton>(355);
                        builder.AddComponentParameter(356, "CssClass", "am-action-btn");
                        builder.AddComponentParameter(357, "Disabled", _cancelingIntegrationPreview);
                        builder.AddComponentParameter(358, "Content", "Cancel");
                        builder.AddComponentParameter(359, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CancelIntegrationPreviewAsync(preview.Id)));
                        builder.CloseComponent();
                    }
                    if (CanDeleteIntegrationPreview(preview))
                    {
                        builder.OpenComponent<SfButton>(360);
                        builder.AddComponentParameter(361, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--danger");
                        builder.AddComponentParameter(362, "Disabled", _deletingIntegrationPreview);
                        builder.AddComponentParameter(363, "IconCss", "e-icons e-trash");
                        builder.AddComponentParameter(364, "Title", "Delete integration preview");
                        // The trash button passes the card's id to
                        // RequestDeleteIntegrationPreview. The handler returns nothing awaitable,
                        // unlike the cancel and compare handlers.
                        builder.AddComponentParameter(365, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RequestDeleteIntegrationPreview(preview.Id)));
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // Selected preview display
            builder.OpenElement(366, "div");
            builder.AddAttribute(367, "class", "mt-3");
            // While the preview list is loading, only this message shows, and the checks on
            // selectedPreview and goalPreviews are skipped.
            if (_loadingIntegrationPreviews)
            {
                builder.AddMarkupContent(368, "<div class=\"text-sm text-slate-500 dark:text-slate-400\">Loading integration previews...</div>");
            }
            else if (selectedPreview != null || goalPreviews.Any())
            {
                // The viewer frame appears when a preview is selected or any preview exists for
                // the goal. Otherwise the dashed note further down says nothing has been
                // requested.
                builder.OpenElement(369, "div");
                builder.AddAttribute(370, "class", "space-y-3");
                builder.OpenElement(371, "div");
                builder.AddAttribute(372, "class", "overflow-hidden rounded-2xl border border-slate-200 bg-slate-950/95 dark:border-slate-700");
                // While the selected preview's source is loading, the frame shows a loading
                // message in place of any image.
                if (_loadingIntegrationPreviewSource)
                {
                    builder.AddMarkupContent(373, "<div class=\"flex min-h-[320px] items-center justify-center px-6 py-10 text-center text-sm text-slate-200/80\">\n                                                    Loading integration preview...\n                                                </div>");
                }
                else if (selectedPreview != null && _integrationPreviewLinearData != null && string.Equals(selectedPreview.Status, "Succeeded", StringComparison.OrdinalIgnoreCase))
                {
                    // The preferred display needs three things: a selected preview with status
                    // "Succeeded" (ignoring case), and loaded linear pixel data. ImagePreview then
                    // gets raw pixels, width and height. Ids are passed in Guid "N" format, 32 hex
                    // digits without hyphens, as source identities.
                    builder.OpenComponent<ImagePreview>(374);
                    builder.AddComponentParameter(375, "SourceRawPixelData", _integrationPreviewLinearData.PixelData);
                    builder.AddComponentParameter(376, "SourceRawPixelWidth", _integrationPreviewLinearData.Width);
                    builder.AddComponentParameter(377, "SourceRawPixelHeight", _integrationPreviewLinearData.Height);
                    builder.AddComponentParameter(378, "SourceIdentity", selectedPreview.Id.ToString("N"));
                    // The comparison is optional. With no comparison data loaded, ImagePreview
                    // gets null pixels, a size of 0 by 0, and a null identity.
                    builder.AddComponentParameter(379, "CompareSourceRawPixelData", _integrationPreviewComparisonLinearData?.PixelData);
                    builder.AddComponentParameter(380, "CompareSourceRawPixelWidth", _integrationPreviewComparisonLinearData?.Width ?? 0);
                    builder.AddComponentParameter(381, "CompareSourceRawPixelHeight", _integrationPreviewComparisonLinearData?.Height ?? 0);
                    builder.AddComponentParameter(382, "CompareSourceIdentity", comparisonPreview?.Id.ToString("N"));
                    builder.AddComponentParameter(383, "PrimaryLabel", GetIntegrationPreviewCompareLabel(selectedPreview));
                    // comparisonPreview may be null here, so the label and sub-label helpers are
                    // also called with null for the compare side.
                    builder.AddComponentParameter(384, "CompareLabel", GetIntegrationPreviewCompareLabel(comparisonPreview));
                    builder.AddComponentParameter(385, "PrimarySubLabel", GetIntegrationPreviewCompareSubLabel(selectedPreview));
                    builder.AddComponentParameter(386, "CompareSubLabel", GetIntegrationPreviewCompareSubLabel(comparisonPreview));
                    builder.AddComponentParameter(387, "HideHeading", true);
                    builder.AddComponentParameter(388, "FlatShell", true);
                    builder.AddComponentParameter(389, "EnableQuickInspect", true);
                    builder.CloseComponent();
                }
                else if (selectedPreview != null
                    && !string.IsNullOrWhiteSpace(_integrationPreviewImageDataUrl)
                    && selectedPreview.StorageObjectId.HasValue
                    && string.Equals(selectedPreview.Status, "Succeeded", StringComparison.OrdinalIgnoreCase))
                {
                    // This is the fallback when no linear data is loaded. It needs a succeeded
                    // preview, a non-blank data URL and a StorageObjectId, and it then shows the
                    // encoded image as a plain img element.
                    builder.OpenElement(390, "img");
                    builder.AddAttribute(391, "src", _integrationPreviewImageDataUrl);
                    builder.AddAttribute(392, "alt", "Integration preview");
                    builder.AddAttribute(393, "class", "block h-auto w-full object-cover");
                    builder.CloseElement();
                }
                else
                {
                    // Message choice, worked through. With no selection, Status is null and not
                    // "Succeeded", so the text is the preview Message or the default sentence. A
                    // "Running" preview gives its Message or the default. A succeeded preview with
                    // non-blank _integrationPreviewStatus shows that status. A succeeded preview
                    // with a blank status falls back to its Message or the default.
                    builder.OpenElement(394, "div");
                    builder.AddAttribute(395, "class", "flex min-h-[220px] items-center justify-center px-6 py-10 text-center text-sm text-slate-200/80");
                    var message = !string.Equals(selectedPreview?.Status, "Succeeded", StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(_integrationPreviewStatus)
                        ? selectedPreview?.Message ?? "No preview image is available for the selected imaging goal yet."
                        : _integrationPreviewStatus;
                    builder.AddContent(396, message);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(397, "<div class=\"rounded-2xl border border-dashed border-slate-300/80 px-4 py-6 text-sm text-slate-500 dark:border-slate-700 dark:text-slate-400\">\n                                        No integration preview has been requested for this target's imaging goals yet.\n                                    </div>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Classic view
            builder.OpenElement(398, "div");
            // The classic pane is the third sibling, and its visibility is likewise driven only by
            // _captureViewMode.
            builder.AddAttribute(399, "style", "display:" + (_captureViewMode == "classic" ? "block" : "none") + ";");
            // The stats strip needs _summary to be non-null, yet every figure in it is computed
            // from _filteredImages, so it follows the active filters.
            if (_summary != null)
            {
                builder.OpenElement(400, "div");
                builder.AddAttribute(401, "class", "scheduler-captured-images-card mb-4 p-3");
                builder.OpenElement(402, "div");
                builder.AddAttribute(403, "class", "grid grid-cols-2 gap-3 text-xs md:grid-cols-6");

                builder.OpenElement(404, "div");
                builder.AddAttribute(405, "class", "text-center");
                builder.OpenElement(406, "div");
                builder.AddAttribute(407, "class", "font-semibold text-slate-900 dark:text-white");
                builder.AddContent(408, _filteredImages.Count);
                builder.CloseElement();
                builder.AddMarkupContent(409, "\n                                        ");
                builder.AddMarkupContent(410, "<div class=\"text-slate-500 dark:text-slate-400\">Images</div>");
                builder.CloseElement();
                builder.AddMarkupContent(411, "\n                                    ");

                builder.OpenElement(412, "div");
                builder.AddAttribute(413, "class", "text-center");
                builder.OpenElement(414, "div");
                builder.AddAttribute(415, "class", "font-semibold text-slate-900 dark:text-white");
                // GetFilteredIntegrationMinutes returns minutes, the same unit
                // FormatIntegrationTime receives from the saved preview cards.
                builder.AddContent(416, FormatIntegrationTime(GetFilteredIntegrationMinutes()));
                builder.CloseElement();
                builder.AddMarkupContent(417, "\n                                        ");
                builder.AddMarkupContent(418, "<div class=\"text-slate-500 dark:text-slate-400\">Integration</div>");
                builder.CloseElement();
                builder.AddMarkupContent(419, "\n                                    ");

                builder.OpenElement(420, "div");
                builder.AddAttribute(421, "class", "text-center");
                builder.OpenElement(422, "div");
                // The average covers only images that have an HFR value. For example, 2.0, missing
                // and 3.0 average to 2.5, which colours the value through GetHfrClass and prints
                // it as "2.50". With no values the class is just "font-semibold " and the text is
                // "-".
                builder.AddAttribute(423, "class", "font-semibold " + (_filteredImages.Any(i => i.HFR.HasValue)
                    ? ImageDisplayHelpers.GetHfrClass(_filteredImages.Where(i => i.HFR.HasValue).Average(i => i.HFR!.Value))
                    : ""));
                builder.AddContent(424, _filteredImages.Any(i => i.HFR.HasValue)
                    ? _filteredImages.Where(i => i.HFR.HasValue).Average(i => i.HFR!.Value).ToString("F2")
                    : "-");
                builder.CloseElement();
                builder.AddMarkupContent(425, "\n                                        ");
                builder.AddMarkupContent(426, "<div class=\"text-slate-500 dark:text-slate-400\">Avg HFR</div>");
                builder.CloseElement();
                builder.AddMarkupContent(427, "\n                                    ");

                builder.OpenElement(428, "div");
                builder.AddAttribute(429, "class", "text-center");
                builder.OpenElement(430, "div");
                builder.AddAttribute(431, "class", "font-semibold text-slate-900 dark:text-white");
                // RMS is averaged the same way over images that have a value. A double-quote mark
                // is appended, so 0.8 and 1.2 show as 1.00 followed by the mark.
                builder.AddContent(432, _filteredImages.Any(i => i.GuidingRmsTotal.HasValue)
                    ? _filteredImages.Where(i => i.GuidingRmsTotal.HasValue).Average(i => i.GuidingRmsTotal!.Value).ToString("F2") + "\""
                    : "-");
                builder.CloseElement();
                builder.AddMarkupContent(433, "\n                                        ");
                builder.AddMarkupContent(434, "<div class=\"text-slate-500 dark:text-slate-400\">Avg RMS</div>");
                builder.CloseElement();
                builder.AddMarkupContent(435, "\n                                    ");

                builder.OpenElement(436, "div");
                builder.AddAttribute(437, "class", "text-center");
                builder.OpenElement(438, "div");
                builder.AddAttribute(439, "class", "font-semibold text-green-600");
                // IsAccepted is a plain bool, so the Accepted and Rejected counts always add up to
                // the Images count shown first.
                builder.AddContent(440, _filteredImages.Count(i => i.IsAccepted));
                builder.CloseElement();
                builder.AddMarkupContent(441, "\n                                        ");
                builder.AddMarkupContent(442, "<div class=\"text-slate-500 dark:text-slate-400\">Accepted</div>");
                builder.CloseElement();
                builder.AddMarkupContent(443, "\n                                    ");

                builder.OpenElement(444, "div");
                builder.AddAttribute(445, "class", "text-center");
                builder.OpenElement(446, "div");
                builder.AddAttribute(447, "class", "font-semibold text-red-600");
                builder.AddContent(448, _filteredImages.Count(i => !i.IsAccepted));
                builder.CloseElement();
                builder.AddMarkupContent(449, "\n                                        ");
                builder.AddMarkupContent(450, "<div class=\"text-slate-500 dark:text-slate-400\">Rejected</div>");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            // Toolbar
            builder.OpenElement(451, "div");
            builder.AddAttribute(452, "class", "scheduler-captured-images-card mb-4 flex items-center justify-between gap-2 p-3");
            builder.OpenElement(453, "div");
            builder.AddAttribute(454, "class", "flex items-center gap-2");
            builder.OpenComponent<SfButton>(455);
            builder.AddComponentParameter(456, "IconCss", "e-icons e-filter");
            builder.AddComponentParameter(457, "CssClass", "am-action-btn");
            builder.AddComponentParameter(458, "Content", "Filter");
            // The Filter button and the Done button further down both call ToggleClassicFilters,
            // so each one opens or closes the same filter panel.
            builder.AddComponentParameter(459, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleClassicFilters));
            builder.CloseComponent();
            builder.AddMarkupContent(460, "\n                                ");
            builder.OpenComponent<SfButton>(461);
            builder.AddComponentParameter(462, "IconCss", "e-icons e-refresh");
            builder.AddComponentParameter(463, "CssClass", "am-action-btn am-action-btn--icon");
            builder.AddComponentParameter(464, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadClassicImages));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(465, "\n                            ");
            builder.OpenElement(466, "span");
            builder.AddAttribute(467, "class", "text-xs text-slate-500 dark:text-slate-400");
            // The counter reads filtered images over the full history, for example "12 of 40
            // images".
            builder.AddContent(468, _filteredImages.Count);
            builder.AddContent(469, " of ");
            builder.AddContent(470, _imageHistory.Count);
            builder.AddContent(471, " images");
            builder.CloseElement();
            builder.CloseElement();

            // Filters
            if (_showClassicFilters)
            {
                // The filter panel exists in the tree only while _showClassicFilters is true.
                builder.OpenElement(472, "div");
                builder.AddAttribute(473, "class", "scheduler-captured-images-card mb-4 p-3");
                builder.OpenElement(474, "div");
                builder.AddAttribute(475, "class", "flex flex-wrap items-end gap-3");

                builder.OpenElement(476, "div");
                builder.AddAttribute(477, "class", "min-w-[10rem] flex-1 xl:max-w-[12rem]");
                builder.AddMarkupContent(478, "<label class=\"mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Filter</label>\n                                        ");
                builder.OpenElement(479, "select");
                builder.AddAttribute(480, "class", "am-native-select am-native-select--compact");
                // The native select gets its value from _selectedFilter and reports changes
                // through OnFilterSelectChanged, a one-way value with a manual handler rather than
                // @bind.
                builder.AddAttribute(481, "value", _selectedFilter);
                builder.AddAttribute(482, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnFilterSelectChanged));
                foreach (var filterOption in _filterOptions)
                {
                    builder.OpenElement(483, "option");
                    builder.AddAttribute(484, "value", filterOption);
                    // The "All" option is labelled "All Filters", and a null option prints as
                    // empty text.
                    builder.AddContent(485, (filterOption == "All" ? "All Filters" : filterOption) ?? "");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                // The panel picker appears only for mosaic targets that also have panel options.
                if (CurrentIsMosaic && _panelOptions.Any())
                {
                    builder.OpenElement(486, "div");
                    builder.AddAttribute(487, "class", "min-w-[10rem] flex-1 xl:max-w-[12rem]");
                    builder.AddMarkupContent(488, "<label class=\"mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Panel</label>\n                                            ");
                    builder.OpenElement(489, "select");
                    builder.AddAttribute(490, "class", "am-native-select am-native-select--compact");
                    // A null panel number maps to an empty string. That matches the "All Panels"
                    // option, whose value attribute is added without a value and so is empty.
                    builder.AddAttribute(491, "value", _selectedPanelNumber?.ToString() ?? string.Empty);
                    builder.AddAttribute(492, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPanelNativeChanged));
                    builder.OpenElement(493, "option");
                    builder.AddAttribute(494, "value");
                    builder.AddContent(495, "All Panels");
                    builder.CloseElement();
                    foreach (var panelOption in _panelOptions)
                    {
                        builder.OpenElement(496, "option");
                        // Each panel option's value is its Number, printed as text.
                        builder.AddAttribute(497, "value", panelOption.Number);
                        builder.AddContent(498, panelOption.DisplayName);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(499, "div");
                builder.AddAttribute(500, "class", "min-w-[12rem] flex-[1.2_1_12rem] xl:max-w-[15rem]");
                builder.AddMarkupContent(501, "<label class=\"mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Date Range</label>\n                                        ");
                builder.OpenComponent<SfDateRangePicker<DateTime?>>(502);
                builder.AddComponentParameter(503, "StartDate", _dateFrom);
                builder.AddComponentParameter(504, "EndDate", _dateTo);
                // Each side of the date range assigns its own field before calling
                // OnDateRangeChanged, so that handler always sees the latest value of the side
                // that changed.
                builder.AddComponentParameter(505, "StartDateChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) =>
                {
                    _dateFrom = value;
                    OnDateRangeChanged();
                }));
                builder.AddComponentParameter(506, "EndDateChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) =>
                {
                    _dateTo = value;
                    OnDateRangeChanged();
                }));
                builder.AddComponentParameter(507, "Placeholder", "All Dates");
                builder.AddComponentParameter(508, "CssClass", "am-select-control am-select-control--compact scheduler-captured-images-compact-select w-full");
                builder.CloseComponent();
                builder.CloseElement();

                // The goal picker requires CurrentImagingGoals to be non-null and non-empty, with
                // null treated as empty. The options it lists come from _goalOptions, not from
                // CurrentImagingGoals.
                if (CurrentImagingGoals?.Any() ?? false)
                {
                    builder.OpenElement(509, "div");
                    builder.AddAttribute(510, "class", "min-w-[11rem] flex-[1.1_1_11rem] xl:max-w-[14rem]");
                    builder.AddMarkupContent(511, "<label class=\"mb-1 block text-[11px] font-semibold uppercase tracking-[0.16em] text-slate-500 dark:text-slate-400\">Goal</label>\n                                            ");
                    builder.OpenElement(512, "select");
                    builder.AddAttribute(513, "class", "am-native-select am-native-select--compact");
                    // A null _selectedGoalId selects the "All Goals" option, whose value is empty
                    // in the same way as "All Panels".
                    builder.AddAttribute(514, "value", _selectedGoalId?.ToString() ?? string.Empty);
                    builder.AddAttribute(515, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnGoalNativeChanged));
                    builder.OpenElement(516, "option");
                    builder.AddAttribute(517, "value");
                    builder.AddContent(518, "All Goals");
                    builder.CloseElement();
                    foreach (var goalOption in _goalOptions)
                    {
                        builder.OpenElement(519, "option");
                        builder.AddAttribute(520, "value", goalOption.Id);
                        builder.AddContent(521, goalOption.DisplayName);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(522, "div");
                builder.AddAttribute(523, "class", "ml-auto flex w-full justify-end gap-2 sm:w-auto");
                builder.OpenComponent<SfButton>(524);
                builder.AddComponentParameter(525, "CssClass", "am-action-btn");
                builder.AddComponentParameter(526, "Content", "Reset");
                // Reset goes through ResetClassicFilters and leaves the panel open. Only Done or
                // Filter closes it.
                builder.AddComponentParameter(527, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetClassicFilters));
                builder.CloseComponent();
                builder.AddMarkupContent(528, "\n                                        ");
                builder.OpenComponent<SfButton>(529);
                builder.AddComponentParameter(530, "CssClass", "am-action-btn am-action-btn--primary");
                builder.AddComponentParameter(531, "Content", "Done");
                builder.AddComponentParameter(532, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleClassicFilters));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            // The card receives the filtered list. HasLastImage is false for an empty list, and
            // LastImageTime is the CapturedAt value of the list's first item, or null when the
            // list is empty.
            builder.OpenComponent<RecentCapturesCard>(533);
            builder.AddComponentParameter(534, "ImageHistory", _filteredImages);
            builder.AddComponentParameter(535, "HasLastImage", _filteredImages.Any());
            builder.AddComponentParameter(536, "LastImageTime", _filteredImages.FirstOrDefault()?.CapturedAt);
            builder.AddComponentParameter(537, "OnImageClick", EventCallback.Factory.Create<ImageHistoryItemDto>(this, HandleImageClick));
            builder.AddComponentParameter(538, "OnChartPointClick", EventCallback.Factory.Create<int>(this, HandleChartPointClick));
            // Hover syncing between the chart and the list is turned off here, while chart point
            // clicks still go to HandleChartPointClick as an int.
            builder.AddComponentParameter(539, "EnableChartHoverListSync", false);
            builder.AddComponentParameter(540, "ObservatoryTimezone", _resolvedTimezone ?? ObservatoryTimezone);
            builder.AddComponentParameter(541, "LargeMode", true);
            // _thumbnailBackfillInProgress is handed over as the set of image ids whose previews
            // are still being generated.
            builder.AddComponentParameter(542, "GeneratingPreviewImageIds", _thumbnailBackfillInProgress);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // This empty state shows only when loading has finished and _imageHistory has no
            // items.
            builder.AddMarkupContent(543, "<div class=\"am-empty-state flex flex-col items-center justify-center py-8 text-gray-500\"><i class=\"e-icons e-image text-4xl mb-2\"></i>\n                        <span>No captured images for this target</span></div>");
        }
        // This closes the outer dialog div that all three branches share.
        builder.CloseElement();
    }
}
