/*
 * Builds the captured-images dialog body by hand with RenderTreeBuilder. It stacks a filter
 * toolbar, a regrade toolbar, an integration-preview section, an image grid and a stats summary.
 * BuildDialogContent is the entry point and calls each section builder in turn. Each builder reads
 * the component's fields, such as the selected filter and goal, the date range, _filteredImages,
 * preview selections and busy flags, and wires controls back to them through two-way bindings and
 * EventCallbacks created with this component as receiver. Sequence numbers are fixed literals, and
 * helpers add fixed offsets to a start number, so each source position keeps its number on every
 * render for Blazor's diff.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using Blazor.UI.RCL.Components.Pages.AImage;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO.CloudStorage;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;

using SchedulerServices = Shared.Services.Scheduler;
using GridTextAlign = Syncfusion.Blazor.Grids.TextAlign;
using static Blazor.UI.RCL.Components.Scheduler.IntegrationPreviewLabels;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class ViewCapturedImagesDialog : IntegrationPreviewDialogBase
{
    /// <summary>
    /// Shared by the filter and regrade toolbars. The preview section and the image summary repeat
    /// the same class list inline with a margin added, so a change to the card look has to be made
    /// in those places too.
    /// </summary>
    private const string ToolbarCardClass = "rounded-2xl border border-slate-200/80 bg-white/75 p-3 shadow-sm dark:border-slate-700/70 dark:bg-slate-900/45";
    /// <summary>
    /// Applied to every preview-builder input, including the numeric boxes, so all builder fields
    /// share one compact look.
    /// </summary>
    private const string BuilderSelectClass = "am-select-control am-select-control--compact am-select-control--dialog w-full";
    /// <summary>
    /// Used both by AddPreviewChip and by the inline "No masters" markup, so the two kinds of chip
    /// look the same.
    /// </summary>
    private const string PreviewChipClass = "rounded-full bg-slate-100 px-2 py-1 text-[11px] font-medium text-slate-700 dark:bg-slate-800 dark:text-slate-200";
    /// <summary>
    /// Styles the value line of each AddPreviewDetail cell, under its grey label.
    /// </summary>
    private const string PreviewDetailValueClass = "font-semibold text-slate-900 dark:text-slate-100";

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        // Nothing is emitted while the dialog is hidden, so no grid, preview viewer or summary is
        // built off screen.
        if (!IsVisible)
        {
            return;
        }

        // The outer div opened here is closed only after all five section builders return, so each
        // of them must leave its own elements balanced. Otherwise later sections would nest inside
        // an unclosed element.
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "id", "view-captured-images-dialog-content");
        builder.AddAttribute(38, "class", "h-full flex flex-col p-1 x-dialog-form am-dialog-form am-settings-surface");

        // Sections render top to bottom in this order, forming the vertical layout of the dialog.
        BuildFilterToolbar(builder);
        // The regrade toolbar is always rendered while the dialog is visible. Its buttons only
        // switch between enabled and disabled and are never removed.
        BuildRegradeToolbar(builder);
        BuildIntegrationPreviewSection(builder);
        BuildImageGrid(builder);
        // The summary builder returns early on an empty list, so the summary row disappears
        // together with the grid's empty state.
        BuildImageSummary(builder);

        builder.CloseElement();
    }

    /// <summary>
    /// The text is inserted as raw markup, so callers pass only fixed label strings.
    /// </summary>
    private static string FieldLabel(string text) =>
        $"<label class=\"text-xs text-gray-500 dark:text-gray-400 mb-1 block\">{text}</label>";

    /// <summary>
    /// Like FieldLabel, the text is emitted as raw markup. This variant uses the preview builder's
    /// own label class and serves the builder fields, while FieldLabel serves the toolbar fields.
    /// </summary>
    private static string BuilderLabel(string text) =>
        $"<label class=\"integration-preview-builder__label\">{text}</label>";

    /// <summary>
    /// This maps dropdown items through their Id and Name properties, so every data source using it
    /// must expose both.
    /// </summary>
    private static void AddIdNameFieldSettings(RenderTreeBuilder builder, int sequence)
    {
        // Only the single sequence number passed in is used in the dropdown's own frame. The
        // field-settings fragment numbers its frames from zero, and callers skip ahead a few
        // numbers before their next element.
        builder.AddAttribute(sequence, "ChildContent", (RenderFragment)(fieldBuilder =>
        {
            fieldBuilder.OpenComponent<DropDownListFieldSettings>(0);
            fieldBuilder.AddComponentParameter(1, "Value", "Id");
            fieldBuilder.AddComponentParameter(2, "Text", "Name");
            fieldBuilder.CloseComponent();
        }));
    }

    /// <summary>
    /// Lays out one flex row holding the filter dropdown, the goal dropdown, the date range picker
    /// and an icon-only refresh button.
    /// </summary>
    private void BuildFilterToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", $"mb-3 flex gap-2 {ToolbarCardClass} items-end");

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "flex-1");
        builder.AddMarkupContent(43, FieldLabel("Filter"));
        // Items and values are both plain strings here, so unlike the goal dropdown this one needs
        // no Id/Name field mapping.
        builder.OpenComponent<SfDropDownList<string, string>>(44);
        builder.AddComponentParameter(45, "DataSource", _filterOptions);
        builder.AddComponentParameter(46, "Placeholder", "All Filters");
        // Two callbacks are wired. ValueChanged stores the selection in _selectedFilter for the
        // two-way binding, and ValueChange hands the full change arguments to OnFilterChanged.
        builder.AddComponentParameter(47, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, string>>(this, OnFilterChanged));
        builder.AddComponentParameter(48, "CssClass", "w-full e-small");
        builder.AddComponentParameter(49, "Value", _selectedFilter);
        builder.AddComponentParameter(50, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _selectedFilter = value));
        builder.AddComponentParameter(51, "ValueExpression", (Expression<Func<string>>)(() => _selectedFilter));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "flex-1");
        builder.AddMarkupContent(55, FieldLabel("Imaging Goal"));
        // Goal items are GoalOption objects keyed by a string Id, so _selectedGoalId holds that Id
        // and AddIdNameFieldSettings maps the display text.
        builder.OpenComponent<SfDropDownList<string, GoalOption>>(56);
        builder.AddComponentParameter(57, "DataSource", _goalOptions);
        // OnGoalFilterChanged receives the change arguments, and the separate ValueChanged lambda
        // keeps _selectedGoalId in step with the picker.
        builder.AddComponentParameter(58, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, GoalOption>>(this, OnGoalFilterChanged));
        builder.AddComponentParameter(59, "CssClass", "w-full e-small");
        builder.AddComponentParameter(60, "Value", _selectedGoalId);
        builder.AddComponentParameter(61, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _selectedGoalId = value));
        builder.AddComponentParameter(62, "ValueExpression", (Expression<Func<string>>)(() => _selectedGoalId));
        AddIdNameFieldSettings(builder, 63);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "flex-1");
        builder.AddMarkupContent(70, FieldLabel("Date Range"));
        // Both ends are nullable DateTime, so either end can be cleared to null. The placeholder
        // "All Dates" reads as no date limit in that case.
        builder.OpenComponent<SfDateRangePicker<DateTime?>>(71);
        builder.AddComponentParameter(72, "StartDate", _dateFrom);
        builder.AddComponentParameter(73, "EndDate", _dateTo);
        // Each end of the date range refreshes the filter on its own, so picking both dates runs
        // OnDateRangeChanged twice.
        builder.AddComponentParameter(74, "StartDateChanged", EventCallback.Factory.Create<DateTime?>(this, value =>
        {
            _dateFrom = value;
            OnDateRangeChanged();
        }));
        builder.AddComponentParameter(75, "EndDateChanged", EventCallback.Factory.Create<DateTime?>(this, value =>
        {
            _dateTo = value;
            OnDateRangeChanged();
        }));
        builder.AddComponentParameter(76, "Placeholder", "All Dates");
        builder.AddComponentParameter(77, "CssClass", "e-small");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(79, "div");
        builder.OpenComponent<SfButton>(80);
        builder.AddComponentParameter(81, "IconCss", "e-icons e-refresh");
        builder.AddComponentParameter(82, "CssClass", "am-action-btn am-action-btn--icon");
        // The refresh button has no text label, only the refresh icon, and clicking it calls
        // LoadImages directly.
        builder.AddComponentParameter(83, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadImages));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the criteria-set picker, the manual-override checkbox, three regrade buttons and an
    /// optional status line in a wrapping flex row.
    /// </summary>
    private void BuildRegradeToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", $"mb-3 flex flex-wrap gap-2 {ToolbarCardClass} items-end");

        builder.OpenElement(87, "div");
        builder.AddAttribute(88, "class", "min-w-[220px]");
        builder.AddMarkupContent(89, FieldLabel("Regrade Criteria Set"));
        builder.OpenComponent<SfDropDownList<Guid?, ImageGradingCriteriaSetDto>>(90);
        // Criteria sets are matched by a nullable Guid, so no selection maps to null rather than
        // an empty Guid.
        builder.AddComponentParameter(91, "DataSource", _criteriaSets);
        builder.AddComponentParameter(92, "Placeholder", "Use target/license default");
        builder.AddComponentParameter(93, "CssClass", "w-full e-small");
        // Clearing the selection sets _regradeCriteriaSetId back to null, which is the state the
        // placeholder text describes.
        builder.AddComponentParameter(94, "ShowClearButton", true);
        builder.AddComponentParameter(95, "Value", _regradeCriteriaSetId);
        builder.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _regradeCriteriaSetId = value));
        builder.AddComponentParameter(97, "ValueExpression", (Expression<Func<Guid?>>)(() => _regradeCriteriaSetId));
        AddIdNameFieldSettings(builder, 98);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(103, "div");
        // The checkbox and the criteria dropdown only write their fields. No handler runs when
        // they change, so their values matter only when a regrade button is clicked.
        builder.OpenComponent<SfCheckBox<bool>>(104);
        builder.AddComponentParameter(105, "Label", "Regrade manually overridden captures too");
        builder.AddComponentParameter(106, "Checked", _includeManualOverrides);
        builder.AddComponentParameter(107, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => _includeManualOverrides = value));
        builder.AddComponentParameter(108, "CheckedExpression", (Expression<Func<bool>>)(() => _includeManualOverrides));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(110, "div");
        builder.OpenComponent<SfButton>(111);
        builder.AddComponentParameter(112, "CssClass", "am-action-btn am-action-btn--primary");
        // Only the single-target regrade depends on _regrading alone.
        builder.AddComponentParameter(113, "Disabled", _regrading);
        // RegradeCurrentTarget is wired directly as the click handler, with no check on the client
        // license that the two client-wide buttons require.
        builder.AddComponentParameter(114, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RegradeCurrentTarget));
        builder.AddComponentParameter(115, "Content", "Regrade this target");
        builder.CloseComponent();
        builder.CloseElement();

        // Both client-wide regrades need a client license for this target and are blocked while
        // any regrade runs.
        var clientRegradeDisabled = _regrading || !_clientLicenseIdForTarget.HasValue;

        builder.OpenElement(117, "div");
        builder.OpenComponent<SfButton>(118);
        builder.AddComponentParameter(119, "CssClass", "am-action-btn");
        builder.AddComponentParameter(120, "Disabled", clientRegradeDisabled);
        // The client-wide buttons differ only in handler and label: one calls
        // RegradeClientActiveTargets and the other RegradeClientNonArchivedTargets.
        builder.AddComponentParameter(121, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RegradeClientActiveTargets));
        builder.AddComponentParameter(122, "Content", "Regrade active targets (client)");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(124, "div");
        builder.OpenComponent<SfButton>(125);
        builder.AddComponentParameter(126, "CssClass", "am-action-btn");
        builder.AddComponentParameter(127, "Disabled", clientRegradeDisabled);
        builder.AddComponentParameter(128, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RegradeClientNonArchivedTargets));
        builder.AddComponentParameter(129, "Content", "Regrade non-archived targets (client)");
        builder.CloseComponent();
        builder.CloseElement();

        // The status line appears only when _regradeStatus holds text other than whitespace, so an
        // empty or null status leaves no blank line under the buttons.
        if (!string.IsNullOrWhiteSpace(_regradeStatus))
        {
            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "text-xs text-gray-600 dark:text-gray-300");
            builder.AddContent(132, _regradeStatus);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void BuildIntegrationPreviewSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(134, "div");
        builder.AddAttribute(135, "class", "mb-3 rounded-2xl border border-slate-200/80 bg-white/75 p-3 shadow-sm dark:border-slate-700/70 dark:bg-slate-900/45");

        // Every preview lookup is resolved once per render and passed down, so each sub-builder
        // sees the same selection state.
        IntegrationPreviewDto selectedPreview = GetSelectedIntegrationPreview();
        List<IntegrationPreviewDto> goalPreviews = GetSelectedGoalIntegrationPreviews();
        List<IntegrationPreviewDto> comparablePreviews = GetComparableIntegrationPreviews();
        IntegrationPreviewDto comparisonPreview = GetComparisonIntegrationPreview();
        GetComparisonIntegrationPreviewStatus();
        int eligibleCount = GetEligibleIntegrationPreviewCount();
        GetResolvedIntegrationPreviewFrameCount();
        // Paid access and the per-goal limit are read once here. The builder then uses them both
        // for the build button's disabled state and for choosing which hint to show.
        bool hasPaidAccess = HasPaidCloudPreviewAccess();
        bool limitReached = HasReachedIntegrationPreviewLimit();

        // The goal preview list is passed in so the limit hint can state how many previews the
        // goal already has.
        BuildIntegrationPreviewBuilder(builder, goalPreviews, eligibleCount, hasPaidAccess, limitReached);

        // The saved-preview list is omitted entirely when no preview can be compared, including
        // its refresh button.
        if (comparablePreviews.Any())
        {
            BuildSavedIntegrationPreviews(builder, comparablePreviews);
        }

        // The viewer is built even when no saved previews are listed, because it shows its own
        // empty-state and loading messages.
        BuildIntegrationPreviewViewer(builder, selectedPreview, goalPreviews, comparisonPreview);

        builder.CloseElement();
    }

    /// <summary>
    /// The header row with the build and toggle buttons is always shown. The controls, the summary
    /// cards and the hint appear only while _integrationPreviewBuilderExpanded is true, so
    /// collapsing hides them without changing any stored selection.
    /// </summary>
    private void BuildIntegrationPreviewBuilder(RenderTreeBuilder builder, List<IntegrationPreviewDto> goalPreviews, int eligibleCount, bool hasPaidAccess, bool limitReached)
    {
        builder.OpenElement(136, "div");
        builder.AddAttribute(137, "class", "integration-preview-builder");

        builder.OpenElement(138, "div");
        builder.AddAttribute(139, "class", "integration-preview-builder__toolbar");
        // The heading is fixed markup with no dynamic text.
        builder.AddMarkupContent(140, "<div><div class=\"text-sm font-semibold text-slate-900 dark:text-slate-100\">Integration Preview Builder</div></div>");
        builder.OpenElement(141, "div");
        builder.AddAttribute(142, "class", "integration-preview-builder__actions");
        builder.OpenComponent<SfButton>(143);
        builder.AddComponentParameter(144, "CssClass", "am-action-btn am-action-btn--primary");
        // Building stays disabled while a request is in flight, when no frames qualify, or when
        // the goal already has its maximum number of saved previews.
        builder.AddComponentParameter(145, "Disabled", _requestingIntegrationPreview || eligibleCount <= 0 || limitReached);
        // The build click goes straight to RequestIntegrationPreviewAsync. The disabled condition
        // on this button is the only check made here before the call.
        builder.AddComponentParameter(146, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestIntegrationPreviewAsync));
        builder.AddComponentParameter(147, "Content", "Build integration preview");
        builder.CloseComponent();
        builder.OpenComponent<SfButton>(149);
        builder.AddComponentParameter(150, "CssClass", "am-action-btn integration-preview-builder__toggle");
        builder.AddComponentParameter(151, "Content", _integrationPreviewBuilderExpanded ? "Hide options" : "Show options");
        // The toggle flips the expanded flag in place, and the button label above is chosen from
        // the flag's value at render time.
        builder.AddComponentParameter(152, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _integrationPreviewBuilderExpanded = !_integrationPreviewBuilderExpanded));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        if (_integrationPreviewBuilderExpanded)
        {
            BuildIntegrationPreviewControls(builder, eligibleCount);
            BuildIntegrationPreviewSummary(builder, eligibleCount);

            // The chosen resolution is held as a string, so it is parsed into a number here to
            // compare with 100.
            var scalePercent = ParseIntegrationPreviewScalePercent();
            // Exactly one hint is shown, with the limit taking priority over access, and access
            // over the 100% notice. A scale of 100 or more with paid access and no limit gives the
            // last message.
            if (limitReached || !hasPaidAccess || scalePercent >= 100)
            {
                // Example: with the limit not reached, no paid access and a 100 scale, the
                // condition is true and the 25% access message is shown. The 100% notice appears
                // only with paid access and no limit.
                builder.OpenElement(296, "div");
                builder.AddAttribute(297, "class", "integration-preview-builder__hint");
                if (limitReached)
                {
                    builder.OpenElement(298, "div");
                    // This wording treats the goal's current preview count as the limit that has
                    // been reached.
                    builder.AddContent(299, $"You already have {goalPreviews.Count} saved preview(s) for this imaging goal. Delete one to create another.");
                    builder.CloseElement();
                }
                else if (!hasPaidAccess)
                {
                    // The access hint is fixed markup, while the limit hint above uses AddContent
                    // because it holds a computed count.
                    builder.AddMarkupContent(302, "<div>25% preview resolution is included here. Higher resolutions need paid cloud access.</div>");
                }
                else
                {
                    builder.AddMarkupContent(303, "<div>100% previews are available now, but if usage gets heavy we may later reserve them for a higher cloud tier or add rate limits.</div>");
                }
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Lays out the builder inputs in order: goal, minimum grade, frame count, resolution,
    /// calibration, rejection, and sigma strength when it applies. Each input is bound two-way to
    /// its property, and only the goal change runs an extra handler.
    /// </summary>
    private void BuildIntegrationPreviewControls(RenderTreeBuilder builder, int eligibleCount)
    {
        builder.OpenElement(153, "div");
        builder.AddAttribute(154, "class", "integration-preview-builder__controls");

        builder.OpenElement(155, "div");
        builder.AddAttribute(156, "class", "integration-preview-builder__field integration-preview-builder__field--goal");
        builder.AddMarkupContent(157, BuilderLabel("Imaging Goal"));
        builder.OpenComponent<SfDropDownList<string, GoalOption>>(158);
        // This goal list and its value are separate from _goalOptions and _selectedGoalId in the
        // filter toolbar, so the goal chosen for a preview is independent of the grid's goal
        // filter.
        builder.AddComponentParameter(159, "DataSource", _integrationPreviewGoalOptions);
        builder.AddComponentParameter(160, "Placeholder", "Choose imaging goal");
        builder.AddComponentParameter(161, "PopupHeight", "280px");
        builder.AddComponentParameter(162, "CssClass", BuilderSelectClass);
        builder.AddComponentParameter(163, "Value", IntegrationPreviewGoalValue);
        // After storing the new goal, dependent state is refreshed through the async handler
        // before the next render uses it.
        builder.AddComponentParameter(164, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
        {
            IntegrationPreviewGoalValue = value;
            await HandleIntegrationPreviewGoalSelectionChanged();
        }));
        builder.AddComponentParameter(165, "ValueExpression", (Expression<Func<string>>)(() => IntegrationPreviewGoalValue));
        AddIdNameFieldSettings(builder, 166);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(171, "div");
        builder.AddAttribute(172, "class", "integration-preview-builder__field integration-preview-builder__field--grade");
        builder.AddMarkupContent(173, BuilderLabel("Min Grade"));
        builder.OpenComponent<SfDropDownList<string, GradeOption>>(174);
        // With no selection the placeholder reads "Any accepted grade", so an empty value applies
        // no minimum grade.
        builder.AddComponentParameter(175, "DataSource", _integrationPreviewGradeOptions);
        builder.AddComponentParameter(176, "Placeholder", "Any accepted grade");
        builder.AddComponentParameter(177, "PopupHeight", "240px");
        builder.AddComponentParameter(178, "CssClass", BuilderSelectClass);
        builder.AddComponentParameter(179, "Value", IntegrationPreviewMinimumGradeValue);
        builder.AddComponentParameter(180, "ValueChanged", EventCallback.Factory.Create<string>(this, value => IntegrationPreviewMinimumGradeValue = value));
        builder.AddComponentParameter(181, "ValueExpression", (Expression<Func<string>>)(() => IntegrationPreviewMinimumGradeValue));
        AddIdNameFieldSettings(builder, 182);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(187, "div");
        builder.AddAttribute(188, "class", "integration-preview-builder__field integration-preview-builder__field--frames");
        builder.AddMarkupContent(189, BuilderLabel("Use Frames"));
        builder.OpenComponent<SfNumericTextBox<int>>(190);
        // Whole frames only: Step 1, zero decimals and the "0" format keep the value an integer,
        // and spin buttons are hidden. Example: with 12 eligible frames the allowed range is 1 to
        // 12.
        builder.AddComponentParameter(191, "Min", 1);
        // The upper bound is kept at 1 or more so the box still has a valid range when no frames
        // qualify; the box itself is disabled in that case.
        builder.AddComponentParameter(192, "Max", Math.Max(eligibleCount, 1));
        builder.AddComponentParameter(193, "Step", 1);
        builder.AddComponentParameter(194, "Decimals", (int?)0);
        builder.AddComponentParameter(195, "ShowSpinButton", false);
        builder.AddComponentParameter(196, "Enabled", eligibleCount > 0);
        builder.AddComponentParameter(197, "Format", "0");
        builder.AddComponentParameter(198, "CssClass", BuilderSelectClass);
        builder.AddComponentParameter(199, "Value", IntegrationPreviewRequestedFrameCountValue);
        builder.AddComponentParameter(200, "ValueChanged", EventCallback.Factory.Create<int>(this, value => IntegrationPreviewRequestedFrameCountValue = value));
        builder.AddComponentParameter(201, "ValueExpression", (Expression<Func<int>>)(() => IntegrationPreviewRequestedFrameCountValue));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(203, "div");
        builder.AddAttribute(204, "class", "integration-preview-builder__field integration-preview-builder__field--scale");
        builder.AddMarkupContent(205, BuilderLabel("Resolution"));
        builder.OpenComponent<SfDropDownList<string, GoalOption>>(206);
        // The allowed scale options come from a method call on each render rather than from a
        // field, so the list is rebuilt every time the controls render.
        builder.AddComponentParameter(207, "DataSource", GetAllowedIntegrationPreviewScaleOptions());
        builder.AddComponentParameter(208, "Placeholder", "Choose resolution");
        builder.AddComponentParameter(209, "PopupHeight", "220px");
        builder.AddComponentParameter(210, "CssClass", BuilderSelectClass);
        // The resolution value is a string Id from the option list.
        // ParseIntegrationPreviewScalePercent is used by the builder to compare it numerically.
        builder.AddComponentParameter(211, "Value", IntegrationPreviewScalePercentValue);
        builder.AddComponentParameter(212, "ValueChanged", EventCallback.Factory.Create<string>(this, value => IntegrationPreviewScalePercentValue = value));
        builder.AddComponentParameter(213, "ValueExpression", (Expression<Func<string>>)(() => IntegrationPreviewScalePercentValue));
        AddIdNameFieldSettings(builder, 214);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(219, "div");
        builder.AddAttribute(220, "class", "integration-preview-builder__field integration-preview-builder__field--calibration");
        builder.AddMarkupContent(221, BuilderLabel("Calibration"));
        builder.OpenComponent<SfDropDownList<string, GoalOption>>(222);
        builder.AddComponentParameter(223, "DataSource", _integrationPreviewCalibrationOptions);
        builder.AddComponentParameter(224, "Placeholder", "Choose calibration");
        builder.AddComponentParameter(225, "PopupHeight", "220px");
        builder.AddComponentParameter(226, "CssClass", BuilderSelectClass);
        builder.AddComponentParameter(227, "Value", IntegrationPreviewCalibrationModeValue);
        builder.AddComponentParameter(228, "ValueChanged", EventCallback.Factory.Create<string>(this, value => IntegrationPreviewCalibrationModeValue = value));
        builder.AddComponentParameter(229, "ValueExpression", (Expression<Func<string>>)(() => IntegrationPreviewCalibrationModeValue));
        AddIdNameFieldSettings(builder, 230);
        builder.CloseComponent();
        // The availability line is shown only for the "auto" calibration mode, matched without
        // regard to case against the backing field rather than the bound property.
        if (string.Equals(_integrationPreviewCalibrationMode, "auto", StringComparison.OrdinalIgnoreCase))
        {
            builder.OpenElement(234, "div");
            builder.AddAttribute(235, "class", "integration-preview-builder__field-meta");
            builder.AddContent(236, GetIntegrationPreviewCalibrationAvailabilityText());
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(238, "div");
        builder.AddAttribute(239, "class", "integration-preview-builder__field integration-preview-builder__field--rejection");
        // The label carries a tooltip explaining rejection, so it is written as raw markup instead
        // of through BuilderLabel.
        builder.AddMarkupContent(240, "<label class=\"integration-preview-builder__label\" title=\"Optional outlier rejection before averaging. Sigma clipping helps suppress trails, hot pixels, and other one-off spikes.\">Rejection</label>");
        builder.OpenComponent<SfDropDownList<string, GoalOption>>(241);
        builder.AddComponentParameter(242, "DataSource", _integrationPreviewRejectionOptions);
        builder.AddComponentParameter(243, "Placeholder", "Choose rejection");
        builder.AddComponentParameter(244, "PopupHeight", "220px");
        builder.AddComponentParameter(245, "CssClass", BuilderSelectClass);
        builder.AddComponentParameter(246, "Value", IntegrationPreviewRejectionMethodValue);
        builder.AddComponentParameter(247, "ValueChanged", EventCallback.Factory.Create<string>(this, value => IntegrationPreviewRejectionMethodValue = value));
        builder.AddComponentParameter(248, "ValueExpression", (Expression<Func<string>>)(() => IntegrationPreviewRejectionMethodValue));
        AddIdNameFieldSettings(builder, 249);
        builder.CloseComponent();
        builder.CloseElement();

        // The sigma strength field exists only while sigma clipping is selected, and its value is
        // limited to 1.0 to 5.0 in steps of 0.1.
        if (string.Equals(_integrationPreviewRejectionMethod, "sigmaClip", StringComparison.OrdinalIgnoreCase))
        {
            builder.OpenElement(253, "div");
            builder.AddAttribute(254, "class", "integration-preview-builder__field integration-preview-builder__field--sigma");
            builder.AddMarkupContent(255, "<label class=\"integration-preview-builder__label\" title=\"Higher values reject fewer samples. 3.0 is a safe default for previews.\">Sigma Clip Strength</label>");
            builder.OpenComponent<SfNumericTextBox<double>>(256);
            builder.AddComponentParameter(257, "Min", 1d);
            builder.AddComponentParameter(258, "Max", 5d);
            builder.AddComponentParameter(259, "Step", 0.1);
            builder.AddComponentParameter(260, "Decimals", (int?)1);
            builder.AddComponentParameter(261, "ShowSpinButton", false);
            // The "0.0" format always shows one decimal place, so a stored 3 is shown as "3.0".
            builder.AddComponentParameter(262, "Format", "0.0");
            builder.AddComponentParameter(263, "CssClass", BuilderSelectClass);
            builder.AddComponentParameter(264, "Value", IntegrationPreviewSigmaClipSigmaValue);
            builder.AddComponentParameter(265, "ValueChanged", EventCallback.Factory.Create<double>(this, value => IntegrationPreviewSigmaClipSigmaValue = value));
            builder.AddComponentParameter(266, "ValueExpression", (Expression<Func<double>>)(() => IntegrationPreviewSigmaClipSigmaValue));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Shows four read-only cards: the eligible frame count, the average grade, the total
    /// integration time and the estimated runtime for the current choices.
    /// </summary>
    private void BuildIntegrationPreviewSummary(RenderTreeBuilder builder, int eligibleCount)
    {
        builder.OpenElement(267, "div");
        builder.AddAttribute(268, "class", "integration-preview-builder__summary");
        // Card starts are 269, 276, 283 and 290, seven apart. Each card uses six numbers, so the
        // first uses 269 to 274 and the last ends at 295, just below the 296 used by the hint
        // wrapper.
        AddSummaryCard(builder, 269, "Eligible", eligibleCount.ToString());
        AddSummaryCard(builder, 276, "Avg Grade", GetSelectedIntegrationPreviewAverageGradeText());
        AddSummaryCard(builder, 283, "Integration", GetSelectedIntegrationPreviewExposureText());
        AddSummaryCard(builder, 290, "Estimated Runtime", GetIntegrationPreviewEstimateText());
        builder.CloseElement();
    }

    /// <summary>
    /// The card takes sequence numbers from sequence through sequence + 5, so the start numbers
    /// passed in must stay at least six apart.
    /// </summary>
    private static void AddSummaryCard(RenderTreeBuilder builder, int sequence, string label, string value)
    {
        // The label goes in as raw markup and the value as text, so only the value is
        // HTML-encoded.
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "integration-preview-builder__summary-card");
        builder.AddMarkupContent(sequence + 2, $"<div class=\"integration-preview-builder__label\">{label}</div>");
        builder.OpenElement(sequence + 3, "div");
        builder.AddAttribute(sequence + 4, "class", "integration-preview-builder__summary-value");
        builder.AddContent(sequence + 5, value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the "Saved Previews" header with its own refresh button, then one card per
    /// comparable preview in a responsive grid of up to three columns.
    /// </summary>
    private void BuildSavedIntegrationPreviews(RenderTreeBuilder builder, List<IntegrationPreviewDto> comparablePreviews)
    {
        builder.OpenElement(304, "div");
        builder.AddAttribute(305, "class", "mt-3 rounded-2xl border border-slate-200/80 bg-white/80 p-3 dark:border-slate-700/70 dark:bg-slate-950/35");

        builder.OpenElement(306, "div");
        builder.AddAttribute(307, "class", "flex items-center justify-between gap-3");
        builder.AddMarkupContent(308, "<div><div class=\"text-sm font-semibold text-slate-800 dark:text-slate-100\">Saved Previews</div></div>");
        builder.OpenComponent<SfButton>(309);
        builder.AddComponentParameter(310, "IconCss", "e-icons e-refresh");
        builder.AddComponentParameter(311, "CssClass", "am-action-btn am-action-btn--icon");
        builder.AddComponentParameter(312, "Disabled", _loadingIntegrationPreviews);
        // Refreshing reloads the preview list with false passed through; the button is disabled
        // while a load is running.
        builder.AddComponentParameter(313, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadIntegrationPreviewsAsync(false)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(315, "div");
        builder.AddAttribute(316, "class", "mt-3 grid gap-2 md:grid-cols-2 xl:grid-cols-3");
        // Every card reuses the same sequence numbers and no key is set, so between renders Blazor
        // matches cards by their position in the list.
        foreach (var preview in comparablePreviews)
        {
            BuildSavedIntegrationPreviewCard(builder, preview);
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The card's upper part is a single button that selects the preview. The Details, Compare,
    /// Cancel and Delete buttons sit in a sibling div after it closes, so pressing them is not a
    /// click on the selecting button.
    /// </summary>
    private void BuildSavedIntegrationPreviewCard(RenderTreeBuilder builder, IntegrationPreviewDto preview)
    {
        builder.OpenElement(317, "div");
        builder.AddAttribute(318, "class", "rounded-xl border border-slate-200/80 bg-slate-50/90 p-2 dark:border-slate-700/70 dark:bg-slate-900/55");

        builder.OpenElement(319, "button");
        builder.AddAttribute(320, "type", "button");
        builder.AddAttribute(321, "class", GetIntegrationPreviewCardClass(preview));
        // Clicking the card makes this preview the primary selection. The false argument is passed
        // through unchanged to SelectIntegrationPreviewAsync.
        builder.AddAttribute(322, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectIntegrationPreviewAsync(preview.Id, false)));

        builder.OpenElement(323, "div");
        builder.AddAttribute(324, "class", "flex items-start justify-between gap-3");
        builder.OpenElement(325, "div");
        builder.AddAttribute(326, "class", "flex flex-wrap items-center gap-2");
        builder.OpenElement(327, "span");
        // The badge colour and the badge text both come from the preview's status string.
        builder.AddAttribute(328, "class", GetIntegrationPreviewStatusBadgeClass(preview.Status));
        builder.AddContent(329, preview.Status);
        builder.CloseElement();
        // A preview can carry both the Primary and the Compare badge if both ids match it.
        if (_selectedIntegrationPreviewId == preview.Id)
        {
            builder.AddMarkupContent(330, "<span class=\"inline-flex rounded-full bg-indigo-100 px-2 py-1 text-[11px] font-semibold text-indigo-700 dark:bg-indigo-900/40 dark:text-indigo-300\">Primary</span>");
        }
        if (_comparisonIntegrationPreviewId == preview.Id)
        {
            builder.AddMarkupContent(331, "<span class=\"inline-flex rounded-full bg-orange-100 px-2 py-1 text-[11px] font-semibold text-orange-700 dark:bg-orange-900/40 dark:text-orange-300\">Compare</span>");
        }
        builder.CloseElement();
        builder.OpenElement(333, "span");
        builder.AddAttribute(334, "class", "text-[11px] text-slate-500 dark:text-slate-400");
        // The card header shows when the preview was requested, formatted by the same helper used
        // for the start and end times in the details.
        builder.AddContent(335, FormatIntegrationPreviewTimestamp(preview.RequestedUtc));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(337, "div");
        builder.AddAttribute(338, "class", "mt-2 text-left text-sm font-semibold text-slate-900 dark:text-slate-100");
        builder.AddContent(339, GetIntegrationPreviewCompactSummary(preview));
        builder.CloseElement();

        // Details are expanded per preview id, so several cards can be open at once.
        if (IsIntegrationPreviewDetailsExpanded(preview.Id))
        {
            BuildIntegrationPreviewDetails(builder, preview);
        }

        builder.CloseElement();

        builder.OpenElement(409, "div");
        builder.AddAttribute(410, "class", "mt-2 flex flex-wrap items-center gap-2");
        builder.OpenComponent<SfButton>(411);
        builder.AddComponentParameter(412, "CssClass", "am-action-btn");
        // The label is chosen with the same expanded check used above, so the button always reads
        // the opposite of the current state.
        builder.AddComponentParameter(413, "Content", IsIntegrationPreviewDetailsExpanded(preview.Id) ? "Hide details" : "Details");
        builder.AddComponentParameter(414, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleIntegrationPreviewDetails(preview.Id)));
        builder.CloseComponent();
        // The compare button is added only for previews that CanCompareIntegrationPreview accepts.
        // Its class and label come from the preview, so the same button can start or end a
        // comparison.
        if (CanCompareIntegrationPreview(preview))
        {
            builder.OpenComponent<SfButton>(415);
            builder.AddComponentParameter(416, "CssClass", GetIntegrationPreviewCompareButtonClass(preview));
            // A preview cannot be compared against itself, so the compare button is disabled on
            // the primary card and while a source is loading.
            builder.AddComponentParameter(417, "Disabled", _loadingIntegrationPreviewSource || IsSelectedIntegrationPreview(preview));
            builder.AddComponentParameter(418, "Content", GetIntegrationPreviewCompareButtonLabel(preview));
            builder.AddComponentParameter(419, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleIntegrationPreviewComparisonAsync(preview.Id)));
            builder.CloseComponent();
        }
        // Cancel and delete each hang off a single shared busy flag, so while one cancel or delete
        // is running that action's button is disabled on every card.
        if (CanCancelIntegrationPreview(preview))
        {
            builder.OpenComponent<SfButton>(420);
            builder.AddComponentParameter(421, "CssClass", "am-action-btn");
            builder.AddComponentParameter(422, "Disabled", _cancelingIntegrationPreview);
            builder.AddComponentParameter(423, "Content", "Cancel");
            builder.AddComponentParameter(424, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CancelIntegrationPreviewAsync(preview.Id)));
            builder.CloseComponent();
        }
        if (CanDeleteIntegrationPreview(preview))
        {
            builder.OpenComponent<SfButton>(425);
            builder.AddComponentParameter(426, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--danger");
            builder.AddComponentParameter(427, "Disabled", _deletingIntegrationPreview);
            builder.AddComponentParameter(428, "IconCss", "e-icons e-trash");
            builder.AddComponentParameter(429, "Title", "Delete integration preview");
            // Delete goes through RequestDeleteIntegrationPreview with only the preview id, while
            // cancel calls CancelIntegrationPreviewAsync directly.
            builder.AddComponentParameter(430, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RequestDeleteIntegrationPreview(preview.Id)));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildIntegrationPreviewDetails(RenderTreeBuilder builder, IntegrationPreviewDto preview)
    {
        builder.OpenElement(340, "div");
        builder.AddAttribute(341, "class", "mt-3 grid grid-cols-2 gap-2 text-left text-xs");
        // The four details fill a two-column grid, giving two rows. Starts six apart fit the five
        // numbers each detail uses, so 342 uses 342 to 346.
        AddPreviewDetail(builder, 342, "Frames", GetIntegrationPreviewFrameProgressLabel(preview));
        AddPreviewDetail(builder, 348, "Integration", FormatIntegrationTime(preview.TotalExposureSeconds));
        AddPreviewDetail(builder, 354, "Runtime", GetIntegrationPreviewRuntimeLabel(preview));
        AddPreviewDetail(builder, 360, "Settings", FormatIntegrationPreviewScale(preview.PreviewScalePercent));
        builder.CloseElement();

        builder.OpenElement(366, "div");
        builder.AddAttribute(367, "class", "mt-3 flex flex-wrap gap-1");
        if (preview.AverageGradeScore.HasValue)
        {
            // The "0.#" format shows at most one decimal place, so 7.25 shows as "7.3" and 7.0 as
            // "7".
            AddPreviewChip(builder, 368, $"Avg {preview.AverageGradeScore.Value.ToString("0.#")}");
        }
        // The minimum-grade chip is always added, while the average chip appears only when a score
        // exists.
        AddPreviewChip(builder, 372, $"Min {GetIntegrationPreviewMinimumGradeLabel(preview)}");
        AddPreviewChip(builder, 377, GetIntegrationPreviewCalibrationModeChip(preview));
        if (HasIntegrationPreviewDarkCalibration(preview))
        {
            // The calibration master's name goes into the chip's title, so it shows on hover while
            // the chip itself reads only "Dark" or "Flat".
            AddPreviewChip(builder, 380, "Dark", GetIntegrationPreviewDarkCalibrationName(preview));
        }
        if (HasIntegrationPreviewFlatCalibration(preview))
        {
            AddPreviewChip(builder, 384, "Flat", GetIntegrationPreviewFlatCalibrationName(preview));
        }
        if (ShouldShowIntegrationPreviewNoCalibrationMatch(preview))
        {
            builder.AddMarkupContent(388, $"<span class=\"{PreviewChipClass}\">No masters</span>");
        }
        AddPreviewChip(builder, 389, FormatIntegrationPreviewRejection(preview.RejectionMethod, preview.SigmaClipSigma));
        if (preview.EstimatedNoiseSigma.HasValue)
        {
            AddPreviewChip(builder, 392, FormatIntegrationPreviewNoise(preview));
        }
        builder.CloseElement();

        builder.OpenElement(396, "div");
        builder.AddAttribute(397, "class", "mt-3 text-left text-[11px] text-slate-500 dark:text-slate-400");
        builder.OpenElement(398, "div");
        builder.AddContent(399, $"Start {FormatIntegrationPreviewTimestamp(preview.StartedUtc)}");
        builder.CloseElement();
        builder.OpenElement(402, "div");
        builder.AddContent(403, $"End {FormatIntegrationPreviewTimestamp(preview.CompletedUtc)}");
        builder.CloseElement();
        // The live status line appears only when its text is not blank, and it is coloured
        // differently from the start and end lines above it.
        var liveStatusDetail = GetIntegrationPreviewLiveStatusDetail(preview);
        if (!string.IsNullOrWhiteSpace(liveStatusDetail))
        {
            builder.OpenElement(405, "div");
            builder.AddAttribute(406, "class", "mt-1 text-sky-700 dark:text-sky-300");
            builder.AddContent(407, liveStatusDetail);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The detail uses sequence through sequence + 4.
    /// </summary>
    private static void AddPreviewDetail(RenderTreeBuilder builder, int sequence, string label, string value)
    {
        builder.OpenElement(sequence, "div");
        builder.AddMarkupContent(sequence + 1, $"<div class=\"text-slate-500 dark:text-slate-400\">{label}</div>");
        builder.OpenElement(sequence + 2, "div");
        builder.AddAttribute(sequence + 3, "class", PreviewDetailValueClass);
        builder.AddContent(sequence + 4, value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The title attribute is added only when one is supplied. The chip uses sequence through
    /// sequence + 3, so later chips must start above that range.
    /// </summary>
    private static void AddPreviewChip(RenderTreeBuilder builder, int sequence, string text, string title = null)
    {
        builder.OpenElement(sequence, "span");
        builder.AddAttribute(sequence + 1, "class", PreviewChipClass);
        if (title != null)
        {
            builder.AddAttribute(sequence + 2, "title", title);
        }
        builder.AddContent(sequence + 3, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Chooses one of three states: the list is loading, there is a selected preview or any preview
    /// for the goal, or nothing has been requested yet. Only the middle state builds the dark
    /// viewer frame.
    /// </summary>
    private void BuildIntegrationPreviewViewer(RenderTreeBuilder builder, IntegrationPreviewDto selectedPreview, List<IntegrationPreviewDto> goalPreviews, IntegrationPreviewDto comparisonPreview)
    {
        builder.OpenElement(431, "div");
        builder.AddAttribute(432, "class", "mt-3");

        // The loading text replaces the whole viewer, so the selected preview is not shown while
        // the list reloads.
        if (_loadingIntegrationPreviews)
        {
            builder.AddMarkupContent(433, "<div class=\"text-sm text-gray-500 dark:text-gray-400\">Loading integration previews...</div>");
        }
        else if (selectedPreview is not null || goalPreviews.Any())
        {
            // The ordinal ignore-case comparison treats a null status (no selected preview) as not
            // succeeded, so the image paths below are skipped.
            var selectedSucceeded = string.Equals(selectedPreview?.Status, "Succeeded", StringComparison.OrdinalIgnoreCase);

            builder.OpenElement(434, "div");
            builder.AddAttribute(435, "class", "space-y-3");
            builder.OpenElement(436, "div");
            builder.AddAttribute(437, "class", "overflow-hidden rounded-2xl border border-slate-200 bg-slate-950/95 dark:border-slate-700");

            // Viewer priority runs from source loading, to decoded linear pixel data, to a
            // data-URL image, to a text message. Linear data wins over the image URL when both are
            // present.
            if (_loadingIntegrationPreviewSource)
            {
                builder.AddMarkupContent(438, "<div class=\"flex min-h-[320px] items-center justify-center px-6 py-10 text-center text-sm text-slate-200/80\">Loading integration preview...</div>");
            }
            else if (selectedPreview is not null && _integrationPreviewLinearData is not null && selectedSucceeded)
            {
                // ImagePreview receives the primary raw pixels and sizes plus an optional
                // comparison set. Without comparison data the compare pixels are null and both
                // compare sizes are 0.
                builder.OpenComponent<ImagePreview>(439);
                builder.AddComponentParameter(440, "SourceRawPixelData", _integrationPreviewLinearData.PixelData);
                builder.AddComponentParameter(441, "SourceRawPixelWidth", _integrationPreviewLinearData.Width);
                builder.AddComponentParameter(442, "SourceRawPixelHeight", _integrationPreviewLinearData.Height);
                // The "N" format writes the Guid as 32 hex digits without hyphens, giving a
                // compact identity string for the primary source.
                builder.AddComponentParameter(443, "SourceIdentity", selectedPreview.Id.ToString("N"));
                builder.AddComponentParameter(444, "CompareSourceRawPixelData", _integrationPreviewComparisonLinearData?.PixelData);
                builder.AddComponentParameter(445, "CompareSourceRawPixelWidth", _integrationPreviewComparisonLinearData?.Width ?? 0);
                builder.AddComponentParameter(446, "CompareSourceRawPixelHeight", _integrationPreviewComparisonLinearData?.Height ?? 0);
                // The compare identity is null when no comparison preview exists, matching the
                // null compare pixel data. The label helpers below also receive that possibly null
                // preview.
                builder.AddComponentParameter(447, "CompareSourceIdentity", comparisonPreview is null ? null : comparisonPreview.Id.ToString("N"));
                builder.AddComponentParameter(448, "PrimaryLabel", GetIntegrationPreviewCompareLabel(selectedPreview));
                builder.AddComponentParameter(449, "CompareLabel", GetIntegrationPreviewCompareLabel(comparisonPreview));
                builder.AddComponentParameter(450, "PrimarySubLabel", GetIntegrationPreviewCompareSubLabel(selectedPreview));
                builder.AddComponentParameter(451, "CompareSubLabel", GetIntegrationPreviewCompareSubLabel(comparisonPreview));
                builder.AddComponentParameter(452, "HideHeading", true);
                builder.AddComponentParameter(453, "FlatShell", true);
                builder.AddComponentParameter(454, "EnableQuickInspect", true);
                builder.CloseComponent();
            }
            else if (selectedPreview is not null
                     && !string.IsNullOrWhiteSpace(_integrationPreviewImageDataUrl)
                     && selectedPreview.StorageObjectId.HasValue
                     && selectedSucceeded)
            {
                // This path also needs a storage object id on the preview, so a data URL alone is
                // not enough to show the image.
                builder.OpenElement(455, "img");
                builder.AddAttribute(456, "src", _integrationPreviewImageDataUrl);
                builder.AddAttribute(457, "alt", "Integration preview");
                builder.AddAttribute(458, "class", "block h-auto w-full object-cover");
                builder.CloseElement();
            }
            else
            {
                // For a preview that has not succeeded, its own message is shown first; the local
                // status text is used only once the preview has succeeded but nothing could be
                // displayed.
                var message = !selectedSucceeded || string.IsNullOrWhiteSpace(_integrationPreviewStatus)
                    ? selectedPreview?.Message ?? "No preview image is available for the selected imaging goal yet."
                    : _integrationPreviewStatus;

                builder.OpenElement(459, "div");
                builder.AddAttribute(460, "class", "flex min-h-[220px] items-center justify-center px-6 py-10 text-center text-sm text-slate-200/80");
                builder.AddContent(461, message);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // This empty state appears only when the list is not loading, no preview is selected
            // and the selected goal has no previews.
            builder.AddMarkupContent(462, "<div class=\"rounded-2xl border border-dashed border-slate-300/80 px-4 py-6 text-sm text-slate-500 dark:border-slate-700 dark:text-slate-400\">No integration preview has been requested for this target's imaging goals yet.</div>");
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Shows a spinner while _loading is set, an empty-state message when the filtered list is
    /// empty, and otherwise the sortable, resizable grid at full height.
    /// </summary>
    private void BuildImageGrid(RenderTreeBuilder builder)
    {
        builder.OpenElement(464, "div");
        builder.AddAttribute(465, "class", "flex-1 overflow-hidden");

        if (_loading)
        {
            builder.AddMarkupContent(466, "<div class=\"flex items-center justify-center h-full\"><div class=\"text-center\"><div class=\"spinner spinner-lg mx-auto mb-2\"></div><p class=\"text-sm text-gray-600 dark:text-gray-400\">Loading images...</p></div></div>");
        }
        else if (!_filteredImages.Any())
        {
            builder.AddMarkupContent(467, "<div class=\"am-empty-state flex items-center justify-center h-full\"><div class=\"text-center text-gray-500 dark:text-gray-400\"><i class=\"e-icons e-image text-4xl mb-2\"></i><p>No captured images found</p></div></div>");
        }
        else
        {
            builder.OpenComponent<SfGrid<CapturedImageDto>>(468);
            // The grid is bound directly to _filteredImages, so what it shows is whatever that
            // list holds when the dialog renders.
            builder.AddComponentParameter(469, "DataSource", _filteredImages);
            builder.AddComponentParameter(470, "AllowSorting", true);
            builder.AddComponentParameter(471, "AllowResizing", true);
            builder.AddComponentParameter(472, "Height", "100%");
            builder.AddComponentParameter(473, "GridLines", GridLine.Default);
            // The grid's child content is a method group, so its selection settings, events and
            // columns live in their own fragment with their own numbering.
            builder.AddAttribute(474, "ChildContent", (RenderFragment)BuildImageGridContent);
            // The grid reference is captured only when the grid is rendered, so _grid still holds
            // nothing while images load or when the list is empty.
            builder.AddComponentReferenceCapture(687, component => _grid = (SfGrid<CapturedImageDto>)component);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void BuildImageGridContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<GridSelectionSettings>(475);
        // Multiple selection lets several rows be selected at once.
        builder.AddComponentParameter(476, "Type", Syncfusion.Blazor.Grids.SelectionType.Multiple);
        builder.CloseComponent();

        builder.OpenComponent<GridEvents<CapturedImageDto>>(478);
        // OnRowDataBound is raised by the grid for each row it binds.
        builder.AddComponentParameter(479, "RowDataBound", EventCallback.Factory.Create<RowDataBoundEventArgs<CapturedImageDto>>(this, OnRowDataBound));
        builder.CloseComponent();

        builder.OpenComponent<GridColumns>(481);
        builder.AddAttribute(482, "ChildContent", (RenderFragment)BuildImageGridColumns);
        builder.CloseComponent();
    }

    private void BuildImageGridColumns(RenderTreeBuilder builder)
    {
        // Columns appear left to right in call order. Their start numbers are at least ten apart,
        // above the six each column uses, and each cell template numbers its own frames from zero.
        AddGridColumn(builder, 483, null, "", "45", GridTextAlign.Center, image => cell =>
        {
            if (!string.IsNullOrWhiteSpace(image?.MicroThumbnailBase64))
            {
                cell.OpenElement(0, "img");
                // The thumbnail is inlined as a JPEG data URL built from the stored base64 text,
                // and the early return skips the placeholder box.
                cell.AddAttribute(1, "src", "data:image/jpeg;base64," + image.MicroThumbnailBase64);
                cell.AddAttribute(2, "class", "w-8 h-8 object-cover rounded");
                cell.AddAttribute(3, "alt", "thumb");
                cell.CloseElement();
                return;
            }

            cell.OpenElement(4, "div");
            cell.AddAttribute(5, "class", "w-8 h-8 bg-gray-200 dark:bg-gray-700 rounded flex items-center justify-center");
            // The spinner appears only while this row's id is in the backfill set; otherwise a
            // placeholder icon stands in for the missing thumbnail.
            if (image != null && _thumbnailBackfillInProgress.Contains(image.Id))
            {
                cell.AddMarkupContent(6, "<span class=\"h-4 w-4 animate-spin rounded-full border-2 border-gray-400 border-t-transparent\" title=\"Generating preview\"></span>");
            }
            else
            {
                cell.AddMarkupContent(7, "<i class=\"e-icons e-image text-xs text-gray-400\"></i>");
            }
            cell.CloseElement();
        });

        AddGridColumn(builder, 497, "CapturedAt", "Date/Time", "130", GridTextAlign.Center, image => cell =>
        {
            // The Field is CapturedAt, so sorting uses the stored value while the cell shows the
            // converted time. "MMM dd" gives a short month and a two-digit day, and "HH:mm:ss" a
            // 24-hour time.
            var capturedAt = ToDisplayTime(image.CapturedAt);
            cell.OpenElement(0, "div");
            cell.AddAttribute(1, "class", "text-xs");
            cell.OpenElement(2, "div");
            // Date and time are formatted after ToDisplayTime converts the stored capture time.
            cell.AddContent(3, capturedAt.ToString("MMM dd"));
            cell.CloseElement();
            cell.OpenElement(4, "div");
            cell.AddAttribute(5, "class", "text-gray-500");
            cell.AddContent(6, capturedAt.ToString("HH:mm:ss"));
            cell.CloseElement();
            cell.CloseElement();
        });

        AddGridColumn(builder, 512, "Filter", "F", "45", GridTextAlign.Center, image => cell =>
        {
            cell.OpenElement(0, "span");
            // The badge colour is chosen from the filter name, and the name itself is the text.
            cell.AddAttribute(1, "class", "px-1.5 py-0.5 text-xs font-medium rounded " + GetFilterBadgeClass(image.Filter));
            cell.AddContent(2, image.Filter);
            cell.CloseElement();
        });

        AddGridColumn(builder, 522, "GradeScore", "Grade", "72", GridTextAlign.Center, image => cell =>
        {
            // The grade badge appears only when a numeric score exists; a missing band shows "-"
            // before the score.
            if (image?.GradeScore is int score)
            {
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", "px-1.5 py-0.5 text-xs font-semibold rounded " + GetGradeBadgeClass(image.GradeBand));
                cell.AddContent(2, $"{image.GradeBand ?? "-"} {score}");
                cell.CloseElement();
                return;
            }

            cell.AddMarkupContent(3, "<span class=\"text-xs text-gray-400\">-</span>");
        });

        AddGridColumn(builder, 533, "ExposureTimeSeconds", "Exp", "55", GridTextAlign.Right, image => cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "text-xs");
            // "F0" rounds to whole seconds, so 299.6 is shown as "300s".
            cell.AddContent(2, image.ExposureTimeSeconds.ToString("F0") + "s");
            cell.CloseElement();
        });

        AddGridColumn(builder, 544, "HfdPixels", "HFR", "55", GridTextAlign.Right, image => cell =>
        {
            var hfd = image.HfdPixels;
            // A missing HFR makes both comparisons false, so a null value falls through to the red
            // class even though the text shows "-". The same holds for SNR below.
            var colorClass = hfd < 2.5 ? "text-green-600" : hfd < 4 ? "text-yellow-600" : "text-red-600";
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "text-xs " + colorClass);
            cell.AddContent(2, hfd?.ToString("F2") ?? "-");
            cell.CloseElement();
        });

        AddGridColumn(builder, 554, "StarCount", "Stars", "55", GridTextAlign.Right, image => cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "text-xs");
            cell.AddContent(2, image.StarCount?.ToString() ?? "-");
            cell.CloseElement();
        });

        AddGridColumn(builder, 564, "Eccentricity", "Ecc", "60", GridTextAlign.Right, image => cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "text-xs text-rose-600 dark:text-rose-300");
            cell.AddContent(2, image.Eccentricity?.ToString("F2") ?? "-");
            cell.CloseElement();
        });

        AddGridColumn(builder, 574, "GuidingRmsArcsec", "RMS", "55", GridTextAlign.Right, image => cell =>
        {
            var rms = image.GuidingRmsArcsec;
            cell.OpenElement(0, "span");
            // The colour comes from GetGuidingRmsClass, which is passed the nullable value. The
            // arcsecond mark is appended after the text, even when that text is "-".
            cell.AddAttribute(1, "class", "text-xs " + GetGuidingRmsClass(rms));
            cell.AddContent(2, rms?.ToString("F2") ?? "-");
            cell.AddMarkupContent(3, "\"");
            cell.CloseElement();
        });

        AddGridColumn(builder, 585, "CameraTemperature", "Temp", "50", GridTextAlign.Right, image => cell =>
        {
            cell.OpenElement(0, "span");
            // The camera temperature is rounded to whole degrees, and the degree sign follows even
            // when the value is "-".
            cell.AddAttribute(1, "class", "text-xs " + GetCameraTempClass(image.CameraTemperature));
            cell.AddContent(2, image.CameraTemperature?.ToString("F0") ?? "-");
            cell.AddMarkupContent(3, "°");
            cell.CloseElement();
        });

        AddGridColumn(builder, 596, "AltitudeDegrees", "Alt", "45", GridTextAlign.Right, image => cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "text-xs");
            cell.AddContent(2, image.AltitudeDegrees?.ToString("F0") ?? "-");
            cell.AddMarkupContent(3, "°");
            cell.CloseElement();
        });

        AddGridColumn(builder, 607, "Gain", "Gain", "45", GridTextAlign.Right, image => cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "text-xs");
            // A gain of zero or less is shown as "-".
            cell.AddContent(2, image.Gain > 0 ? image.Gain.ToString() : "-");
            cell.CloseElement();
        });

        AddGridColumn(builder, 617, "MedianAdu", "Med", "55", GridTextAlign.Right, image => cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "text-xs text-purple-600 dark:text-purple-400");
            cell.AddContent(2, image.MedianAdu?.ToString("F0") ?? "-");
            cell.CloseElement();
        });

        AddGridColumn(builder, 627, "BackgroundMean", "Mean", "55", GridTextAlign.Right, image => cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "text-xs");
            cell.AddContent(2, image.BackgroundMean?.ToString("F0") ?? "-");
            cell.CloseElement();
        });

        AddGridColumn(builder, 637, "Snr", "SNR", "50", GridTextAlign.Right, image => cell =>
        {
            var snr = image.Snr;
            // Colour bands run from above 20 green, to above 10 yellow, to everything else red.
            // For example, 15.0 is yellow and exactly 10 is red.
            var colorClass = snr > 20 ? "text-green-600" : snr > 10 ? "text-yellow-600" : "text-red-600";
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "text-xs " + colorClass);
            cell.AddContent(2, snr?.ToString("F1") ?? "-");
            cell.CloseElement();
        });

        AddGridColumn(builder, 647, "FocuserPosition", "Focus", "55", GridTextAlign.Right, image => cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "text-xs");
            cell.AddContent(2, image.FocuserPosition?.ToString() ?? "-");
            cell.CloseElement();
        });

        AddGridColumn(builder, 657, "IsAccepted", "✓", "35", GridTextAlign.Center, image => cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "text-xs");
            // Every row shows either a tick for an accepted frame or a cross otherwise, so this
            // column has no empty state.
            cell.AddContent(2, image.IsAccepted ? "✓" : "✗");
            cell.CloseElement();
        });

        AddGridColumn(builder, 667, null, "Goal", "100", GridTextAlign.Left, image => cell =>
        {
            // An empty or missing goal name is shown as "Unassigned".
            var goalName = GetGoalName(image.ImagingGoalId);
            if (!string.IsNullOrEmpty(goalName))
            {
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", "text-xs text-green-600");
                cell.AddContent(2, goalName);
                cell.CloseElement();
                return;
            }

            cell.AddMarkupContent(3, "<span class=\"text-xs text-gray-400\">Unassigned</span>");
        });

        AddGridColumn(builder, 677, "FileName", "File", "120", GridTextAlign.Left, image => cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "text-xs truncate");
            // The full file name goes into the title for hover. A null title makes Blazor omit the
            // attribute, while the visible text falls back to "-".
            cell.AddAttribute(2, "title", image.FileName);
            cell.AddContent(3, image.FileName ?? "-");
            cell.CloseElement();
        }, "MinWidth");
    }

    /// <summary>
    /// Each column takes sequence numbers from sequence through sequence + 5, so the start numbers
    /// passed in must stay at least six apart. Field is left unset for template-only columns such
    /// as the thumbnail and goal, which have no single bound property.
    /// </summary>
    private static void AddGridColumn(RenderTreeBuilder builder, int sequence, string field, string headerText, string width, GridTextAlign textAlign, RenderFragment<CapturedImageDto> template, string widthParameter = "Width")
    {
        builder.OpenComponent<GridColumn>(sequence);
        if (field != null)
        {
            builder.AddComponentParameter(sequence + 1, "Field", field);
        }
        // The header text is always set, even when it is empty, as for the thumbnail column.
        builder.AddComponentParameter(sequence + 2, "HeaderText", headerText);
        builder.AddComponentParameter(sequence + 3, widthParameter, width);
        builder.AddComponentParameter(sequence + 4, "TextAlign", textAlign);
        // The grid passes each row as object, so the cast turns any non-CapturedImageDto into
        // null. Templates that dereference the row without a null check depend on the grid only
        // ever binding CapturedImageDto rows.
        builder.AddAttribute(sequence + 5, "Template", (RenderFragment<object>)(context => template(context as CapturedImageDto)));
        builder.CloseComponent();
    }

    private void BuildImageSummary(RenderTreeBuilder builder)
    {
        // Nothing is rendered for an empty filtered list; this also keeps the averages and counts
        // below from running over zero frames.
        if (!_filteredImages.Any())
        {
            return;
        }

        // Enumerable.Average over nullable doubles skips null entries and returns null when every
        // frame lacks the metric, so the summary shows "-" rather than 0 in that case.
        double? averageHfr = _filteredImages.Average(i => i.HfdPixels);
        double? averageRms = _filteredImages.Average(i => i.GuidingRmsArcsec);

        builder.OpenElement(688, "div");
        builder.AddAttribute(689, "class", "mt-2 rounded-2xl border border-slate-200/80 bg-white/75 p-3 shadow-sm dark:border-slate-700/70 dark:bg-slate-900/45");
        builder.OpenElement(690, "div");
        builder.AddAttribute(691, "class", "flex justify-around text-xs");

        AddImageSummaryStat(builder, 692, "font-semibold", _filteredImages.Count.ToString(), "Images");
        // Only accepted frames count toward integration time, while the image count above includes
        // rejected ones too. For example, three 300 s frames with one rejected give 600 s.
        AddImageSummaryStat(builder, 700, "font-semibold",
            FormatIntegrationTime(_filteredImages.Where(i => i.IsAccepted).Sum(i => i.ExposureTimeSeconds)), "Integration");
        // The HFR colour class is added only when an average exists. A "-" value keeps only the
        // bold class.
        AddImageSummaryStat(builder, 708, "font-semibold " + (averageHfr.HasValue ? ImageDisplayHelpers.GetHfrClass(averageHfr) : ""),
            averageHfr.HasValue ? averageHfr.Value.ToString("F2") : "-", "Avg HFR");
        AddImageSummaryStat(builder, 716, "font-semibold",
            averageRms.HasValue ? averageRms.Value.ToString("F2") + "\"" : "-", "Avg RMS");
        // Accepted and rejected are complementary counts over the same list, so they always add up
        // to the image count. For example, 10 images with 7 accepted show 3 rejected.
        AddImageSummaryStat(builder, 724, "font-semibold text-green-600", _filteredImages.Count(i => i.IsAccepted).ToString(), "Accepted");
        AddImageSummaryStat(builder, 732, "font-semibold text-red-600", _filteredImages.Count(i => !i.IsAccepted).ToString(), "Rejected");

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The stat uses sequence through sequence + 5. The label is emitted as raw markup, so only
    /// fixed strings are passed.
    /// </summary>
    private static void AddImageSummaryStat(RenderTreeBuilder builder, int sequence, string valueClass, string value, string label)
    {
        // Each stat puts its value above its label. Starts are eight apart, from 692 to 732, which
        // leaves room for the six numbers each stat uses.
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "text-center");
        builder.OpenElement(sequence + 2, "div");
        builder.AddAttribute(sequence + 3, "class", valueClass);
        builder.AddContent(sequence + 4, value);
        builder.CloseElement();
        builder.AddMarkupContent(sequence + 5, $"<div class=\"text-gray-600 dark:text-gray-400\">{label}</div>");
        builder.CloseElement();
    }
}
