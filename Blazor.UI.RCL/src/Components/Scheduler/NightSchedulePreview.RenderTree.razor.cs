/*
 * Builds the night-schedule preview directly on a RenderTreeBuilder rather than from markup.
 * BuildRenderTree writes a page-wide style block, then a container that either wraps the preview
 * in a Syncfusion accordion (header from BuildHeaderTemplate, body from BuildContentTemplate) or
 * writes BuildContentTemplate straight into it, then five dialogs that are always in the tree.
 * BuildContentTemplate draws the toolbar and night statistics, then exactly one of four states: a
 * spinner, an error box, a placeholder, or the result. The result is an altitude chart, a session
 * timeline with expandable details and a list of targets that were not scheduled. Everything shown
 * is read from the component's fields, properties and helper methods. Inline lambdas assign fields
 * directly, and the named handlers receive the new values through EventCallbacks on the same
 * instance.
 */
using System.Linq.Expressions;
using System.Security.Claims;
using Blazor.Model;
using Blazor.Services;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Dialogs;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;
using Shared.Model.DTO;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Services;
using Shared.Services.Astronomy;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Horizontal observability chart for scheduled sessions.
/// Shows target altitude curves vs time with start/end vertical lines.
/// </summary>
public partial class NightSchedulePreview : global::Blazor.UI.RCL.Services.ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// EventCallback parameter that a parent can bind to receive a DateTime. Nothing in the render
    /// tree below invokes it; the date picker's own change event goes to OnDateChanged instead.
    /// </summary>
    [Parameter]
    public EventCallback<DateTime> OnPreviewDateChanged { get; set; }

    /// <summary>
    /// Replaces the base rendering with explicit frames. Each integer passed to the builder is a
    /// sequence number that Blazor's diff uses to match frames between renders, so a given call
    /// must keep the same number on every render. Gaps between numbers are harmless, but reusing or
    /// reordering them across calls can make the diff update the wrong element or component.
    /// Elements and components must be closed in exactly the reverse order in which they were
    /// opened.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The style block is inserted as raw markup, so its rules are not scoped to this
        // component. They apply to the whole page while it is rendered, and a broad selector such
        // as [class*="tooltip"] raises and unclips every element whose class contains "tooltip".
        // Rules under .dark or .e-dark switch the accordion and toolbar to dark colours when
        // either class sits on an ancestor. Below 640px the toolbar controls become a two-column
        // grid and the refresh button stretches to full width; below 430px the grid drops to a
        // single column.
        builder.AddMarkupContent(0, """
            <style>
                /* Force Syncfusion chart tooltip to be visible and on top */
                .e-chart-tooltip-wrap,
                .e-tooltip-wrap,
                .e-chart-tooltip,
                .e-control.e-tooltip,
                [class*="tooltip"] {
                    z-index: 100000 !important;
                    overflow: visible !important;
                }

                /* Prevent accordion from clipping - target Syncfusion accordion classes */
                .night-schedule-chart-container .e-acrdn-content,
                .night-schedule-chart-container .e-acrdn-panel,
                .night-schedule-chart-container .e-content,
                .night-schedule-chart-container .e-acrdn-item {
                    overflow: visible !important;
                }

                /* Ensure chart and its containers don't clip */
                .night-schedule-chart-container .e-chart,
                .night-schedule-chart-container .e-chart-container,
                .night-schedule-chart-container [id*="container"] {
                    overflow: visible !important;
                }

                /* SVG tooltip group must be visible */
                .night-schedule-chart-container svg {
                    overflow: visible !important;
                }

                /* Min height for chart area to give tooltip room */
                .night-schedule-chart-container .chart-wrapper {
                    min-height: 320px;
                }

                .night-schedule-chart-container .e-accordion {
                    border-radius: 1.35rem;
                    overflow: hidden;
                    border: 1px solid rgba(226, 232, 240, 0.92);
                    background: linear-gradient(180deg, rgba(255, 255, 255, 0.94), rgba(248, 250, 252, 0.92));
                    box-shadow: 0 18px 36px rgba(15, 23, 42, 0.07);
                }

                .night-schedule-chart-container .e-acrdn-header {
                    background: rgba(255, 255, 255, 0.72);
                }

                .night-schedule-chart-container .e-acrdn-header-content,
                .night-schedule-chart-container .e-acrdn-content {
                    color: rgb(15 23 42);
                }

                .night-schedule-chart-container .e-acrdn-content {
                    background: transparent;
                }

                .dark .night-schedule-chart-container .e-accordion,
                .e-dark .night-schedule-chart-container .e-accordion {
                    border-color: rgba(51, 65, 85, 0.95);
                    background: linear-gradient(180deg, rgba(15, 23, 42, 0.94), rgba(2, 6, 23, 0.92));
                    box-shadow: 0 22px 42px rgba(2, 6, 23, 0.26);
                }

                .dark .night-schedule-chart-container .e-acrdn-header,
                .e-dark .night-schedule-chart-container .e-acrdn-header {
                    background: rgba(15, 23, 42, 0.72);
                }

                .dark .night-schedule-chart-container .e-acrdn-header-content,
                .dark .night-schedule-chart-container .e-acrdn-content,
                .e-dark .night-schedule-chart-container .e-acrdn-header-content,
                .e-dark .night-schedule-chart-container .e-acrdn-content {
                    color: rgb(226 232 240);
                }

                .night-preview-toolbar {
                    display: flex;
                    flex-wrap: wrap;
                    align-items: flex-start;
                    width: 100%;
                    min-width: 0;
                    gap: 0.9rem;
                    border: 1px solid rgba(226, 232, 240, 0.84);
                    border-radius: 1.2rem;
                    background: linear-gradient(180deg, rgba(248, 250, 252, 0.94), rgba(241, 245, 249, 0.88));
                    padding: 0.9rem;
                }

                .night-preview-toolbar__controls {
                    display: flex;
                    flex: 1 1 32rem;
                    min-width: 0;
                    flex-wrap: wrap;
                    align-items: flex-end;
                    gap: 0.75rem;
                }

                .night-preview-toolbar__field {
                    display: flex;
                    min-width: 0;
                    flex: 1 1 9rem;
                    flex-direction: column;
                    gap: 0.35rem;
                }

                .night-preview-toolbar__field--config {
                    flex-basis: 14rem;
                }

                .night-preview-toolbar__field--date {
                    flex-basis: 8.25rem;
                }

                .night-preview-toolbar__field--start {
                    flex-basis: 7.5rem;
                }

                .night-preview-toolbar__label {
                    margin: 0;
                    padding-left: 0.1rem;
                    color: rgb(100 116 139);
                    font-size: 0.68rem;
                    font-weight: 700;
                    letter-spacing: 0.14em;
                    text-transform: uppercase;
                    line-height: 1.1;
                }

                .night-preview-toolbar__action {
                    display: flex;
                    flex: 0 0 auto;
                    align-items: flex-end;
                }

                .night-preview-toolbar__refresh-btn,
                .night-preview-toolbar__refresh-btn.e-btn {
                    min-width: 2.55rem !important;
                    width: 2.55rem;
                    min-height: 2.55rem;
                    height: 2.55rem;
                }

                .night-preview-toolbar__control.e-control-wrapper,
                .night-preview-toolbar__control.e-input-group,
                .night-preview-toolbar__control.e-datepicker.e-input-group,
                .night-preview-toolbar__control.e-dropdownlist.e-input-group {
                    min-height: 2.55rem !important;
                    height: 2.55rem !important;
                    border-radius: 0.95rem !important;
                    border: 1px solid rgba(148, 163, 184, 0.34) !important;
                    background: rgba(255, 255, 255, 0.92) !important;
                    box-shadow: inset 0 1px 0 rgba(255, 255, 255, 0.55);
                }

                .night-preview-toolbar__control input,
                .night-preview-toolbar__control .e-input,
                .night-preview-toolbar__control input.e-input,
                .night-preview-toolbar__control .e-input-value,
                .night-preview-toolbar__control .e-ddl .e-input {
                    min-height: calc(2.55rem - 2px) !important;
                    height: calc(2.55rem - 2px) !important;
                    line-height: calc(2.55rem - 2px) !important;
                    padding-top: 0 !important;
                    padding-bottom: 0 !important;
                    color: rgb(15 23 42) !important;
                    font-size: 0.82rem !important;
                    font-weight: 600 !important;
                }

                .night-preview-toolbar__control .e-input-group-icon,
                .night-preview-toolbar__control .e-date-icon,
                .night-preview-toolbar__control .e-ddl-icon {
                    min-height: calc(2.55rem - 2px) !important;
                    display: inline-flex !important;
                    align-items: center !important;
                    color: rgb(100 116 139) !important;
                }

                .night-preview-toolbar__stats {
                    display: flex;
                    flex: 1 1 100%;
                    flex-wrap: wrap;
                    align-items: center;
                    gap: 0.4rem 0.95rem;
                    min-width: 0;
                    padding-top: 0.15rem;
                }

                .night-preview-toolbar__stat {
                    display: inline-flex;
                    align-items: center;
                    min-width: 0;
                    gap: 0.35rem;
                    padding: 0;
                    text-align: left;
                    white-space: nowrap;
                }

                .night-preview-toolbar__stat-label {
                    color: rgb(100 116 139);
                    font-size: 0.68rem;
                    font-weight: 700;
                    letter-spacing: 0.1em;
                    text-transform: uppercase;
                    line-height: 1.1;
                }

                .night-preview-toolbar__stat-value {
                    color: rgb(51 65 85);
                    display: inline-flex;
                    align-items: center;
                    gap: 0.25rem;
                    font-size: 0.8rem;
                    font-weight: 700;
                    line-height: 1.2;
                }

                .night-preview-toolbar__stat-value--accent {
                    color: rgb(217 119 6);
                }

                .dark .night-preview-toolbar,
                .e-dark .night-preview-toolbar {
                    border-color: rgba(51, 65, 85, 0.86);
                    background: linear-gradient(180deg, rgba(15, 23, 42, 0.86), rgba(2, 6, 23, 0.78));
                }

                .dark .night-preview-toolbar__label,
                .e-dark .night-preview-toolbar__label,
                .dark .night-preview-toolbar__stat-label,
                .e-dark .night-preview-toolbar__stat-label {
                    color: rgb(148 163 184);
                }

                .dark .night-preview-toolbar__control.e-control-wrapper,
                .dark .night-preview-toolbar__control.e-input-group,
                .dark .night-preview-toolbar__control.e-datepicker.e-input-group,
                .dark .night-preview-toolbar__control.e-dropdownlist.e-input-group,
                .e-dark .night-preview-toolbar__control.e-control-wrapper,
                .e-dark .night-preview-toolbar__control.e-input-group,
                .e-dark .night-preview-toolbar__control.e-datepicker.e-input-group,
                .e-dark .night-preview-toolbar__control.e-dropdownlist.e-input-group {
                    border-color: rgba(71, 85, 105, 0.82) !important;
                    background: rgba(15, 23, 42, 0.92) !important;
                    box-shadow: inset 0 1px 0 rgba(148, 163, 184, 0.05);
                }

                .dark .night-preview-toolbar__control input,
                .dark .night-preview-toolbar__control .e-input,
                .dark .night-preview-toolbar__control input.e-input,
                .dark .night-preview-toolbar__control .e-input-value,
                .dark .night-preview-toolbar__control .e-ddl .e-input,
                .e-dark .night-preview-toolbar__control input,
                .e-dark .night-preview-toolbar__control .e-input,
                .e-dark .night-preview-toolbar__control input.e-input,
                .e-dark .night-preview-toolbar__control .e-input-value,
                .e-dark .night-preview-toolbar__control .e-ddl .e-input {
                    color: rgb(226 232 240) !important;
                }

                .dark .night-preview-toolbar__control .e-input-group-icon,
                .dark .night-preview-toolbar__control .e-date-icon,
                .dark .night-preview-toolbar__control .e-ddl-icon,
                .e-dark .night-preview-toolbar__control .e-input-group-icon,
                .e-dark .night-preview-toolbar__control .e-date-icon,
                .e-dark .night-preview-toolbar__control .e-ddl-icon {
                    color: rgb(148 163 184) !important;
                }

                .dark .night-preview-toolbar__stat-value,
                .e-dark .night-preview-toolbar__stat-value {
                    color: rgb(226 232 240);
                }

                .dark .night-preview-toolbar__stat-value--accent,
                .e-dark .night-preview-toolbar__stat-value--accent {
                    color: rgb(251 191 36);
                }

                @media (max-width: 640px) {
                    .night-preview-toolbar {
                        padding: 0.8rem;
                    }

                    .night-preview-toolbar__controls {
                        display: grid;
                        grid-template-columns: repeat(2, minmax(0, 1fr));
                    }

                    .night-preview-toolbar__field,
                    .night-preview-toolbar__field--config,
                    .night-preview-toolbar__field--date,
                    .night-preview-toolbar__field--start {
                        flex-basis: auto;
                    }

                    .night-preview-toolbar__action {
                        justify-content: stretch;
                    }

                    .night-preview-toolbar__refresh-btn,
                    .night-preview-toolbar__refresh-btn.e-btn {
                        width: 100%;
                    }

                    .night-preview-toolbar__stats {
                        gap: 0.35rem 0.75rem;
                    }
                }

                @media (max-width: 430px) {
                    .night-preview-toolbar__controls {
                        grid-template-columns: 1fr;
                    }

                    .night-preview-toolbar__stats {
                        gap: 0.3rem 0.6rem;
                    }
                }

            </style>
            """);
        // Most of the style rules above are written under this container class, so the overflow,
        // min-height and accordion styling take effect only inside it.
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "night-schedule-chart-container am-settings-surface");
        // Two layouts. With the accordion, the header and body come from BuildHeaderTemplate and
        // BuildContentTemplate. Otherwise the same toolbar, stats, chart, timeline and unscheduled
        // list from BuildContentTemplate are rendered without the accordion around them.
        if (!ShowWithoutAccordion)
        {
            // SfAccordion receives its items through nested ChildContent fragments. Each lambda
            // gets its own builder when the accordion invokes it, so the sequence numbers inside a
            // lambda only need to stay consistent within that lambda.
            builder.OpenComponent<SfAccordion>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(accordionBuilder =>
            {
                accordionBuilder.OpenComponent<AccordionItems>(5);
                accordionBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(itemsBuilder =>
                {
                    itemsBuilder.OpenComponent<AccordionItem>(7);
                    // The single item's initial state follows the inverse of CollapsedByDefault:
                    // true starts it closed, false starts it open.
                    itemsBuilder.AddComponentParameter(8, "Expanded", !CollapsedByDefault);
                    // Both templates are passed as method groups converted to RenderFragment. The
                    // accordion calls them with its own builders whenever it draws the header and
                    // the content area.
                    itemsBuilder.AddAttribute(9, "HeaderTemplate", (RenderFragment)BuildHeaderTemplate);
                    // BuildContentTemplate is also written directly into the outer builder in the
                    // else branch below. Its sequence numbers, 616 and above, do not overlap those
                    // BuildRenderTree uses around that call (0 to 29, 613 to 615, and 1195
                    // onward), so the same body works in both layouts.
                    itemsBuilder.AddAttribute(29, "ContentTemplate", (RenderFragment)BuildContentTemplate);
                    itemsBuilder.CloseComponent();
                }));
                accordionBuilder.CloseComponent();
                // Single-space markup frames like this one only reproduce the whitespace between
                // sibling nodes and carry no behaviour.
                accordionBuilder.AddMarkupContent(613, " ");
                // AccordionEvents sits beside AccordionItems inside the accordion's content.
                // Expanding the item calls OnAccordionExpanded with Syncfusion's
                // ExpandedEventArgs.
                accordionBuilder.OpenComponent<AccordionEvents>(614);
                accordionBuilder.AddComponentParameter(615, "Expanded", EventCallback.Factory.Create<Syncfusion.Blazor.Navigations.ExpandedEventArgs>(this, OnAccordionExpanded));
                accordionBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else
        {
            // Without the accordion the content is always visible and OnAccordionExpanded is never
            // triggered from this tree. Any work that handler performs therefore does not happen
            // in this layout.
            BuildContentTemplate(builder);
        }
        builder.CloseElement();
        builder.AddMarkupContent(1195, " ");

        // Target card dialog. The width resolves in CSS: on a 1000px-wide viewport min(96vw,
        // 1200px) gives 960px, and on a 1600px one it caps at 1200px. The height is 85% of the
        // viewport height. ShowCloseIcon is off; the header fragment below supplies its own close
        // button instead.
        builder.OpenComponent<SfDialog>(1196);
        builder.AddComponentParameter(1197, "Width", "min(96vw, 1200px)");
        builder.AddComponentParameter(1198, "Height", "85vh");
        builder.AddComponentParameter(1199, "IsModal", true);
        builder.AddComponentParameter(1200, "ShowCloseIcon", false);
        builder.AddComponentParameter(1201, "CssClass", "x-form-dialog am-dialog am-settings-dialog");
        // Visible and VisibleChanged form a two-way binding on _targetCardDialogVisible. When the
        // dialog hides itself, the field is set to false; setting the field to true elsewhere
        // opens the dialog on the next render.
        builder.AddComponentParameter(1202, "Visible", _targetCardDialogVisible);
        builder.AddComponentParameter(1203, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _targetCardDialogVisible = value));
        builder.AddAttribute(1204, "ChildContent", (RenderFragment)(dialogBuilder =>
        {
            dialogBuilder.OpenComponent<DialogTemplates>(1205);
            dialogBuilder.AddAttribute(1206, "Header", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenElement(1207, "div");
                headerBuilder.AddAttribute(1208, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
                headerBuilder.OpenElement(1209, "div");
                headerBuilder.AddAttribute(1210, "class", "min-w-0");
                headerBuilder.OpenElement(1211, "h2");
                headerBuilder.AddAttribute(1212, "class", "am-dialog-title am-settings-dialog__title mb-0");
                headerBuilder.AddMarkupContent(1213, "Target Card ");
                // With a display name the heading reads "Target Card - Name". With a null, empty
                // or whitespace-only name it reads just "Target Card " and no dash is written.
                headerBuilder.AddContent(1214, !string.IsNullOrWhiteSpace(_targetCardDisplayName) ? "- " + _targetCardDisplayName : string.Empty);
                headerBuilder.CloseElement();
                headerBuilder.CloseElement();
                headerBuilder.AddMarkupContent(1215, " ");
                headerBuilder.OpenComponent<SfButton>(1216);
                headerBuilder.AddComponentParameter(1217, "IconCss", "e-icons e-close");
                headerBuilder.AddComponentParameter(1218, "CssClass", "am-action-btn am-action-btn--icon");
                // EventCallback.Factory.Create with this as the receiver re-renders this component
                // after the lambda runs, so clearing the flag is enough to hide the dialog without
                // an explicit StateHasChanged. The same holds for every callback created this way
                // in both methods.
                headerBuilder.AddComponentParameter(1219, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _targetCardDialogVisible = false));
                headerBuilder.AddComponentParameter(1220, "Type", "Button");
                headerBuilder.CloseComponent();
                headerBuilder.CloseElement();
            }));
            dialogBuilder.AddAttribute(1221, "Content", (RenderFragment)(contentBuilder =>
            {
                // Content precedence: while _isLoadingTargetCard is true, the loading text is
                // shown even if _targetCardTarget is already set. The early return keeps the card
                // from also rendering.
                if (_isLoadingTargetCard)
                {
                    contentBuilder.AddMarkupContent(1222, "<div class=\"py-8 text-center text-gray-500\">Loading target card...</div>");
                    return;
                }
                // ScheduledTargetCard is created only when a target object is present. With
                // neither a load in progress nor a target, the fallback message at the end of this
                // fragment is shown.
                if (_targetCardTarget != null)
                {
                    contentBuilder.OpenComponent<ScheduledTargetCard>(1223);
                    contentBuilder.AddComponentParameter(1224, "Target", _targetCardTarget);
                    // Each card action routes to a handler on this component. Edit, updated,
                    // captures, imaging goals, AstroBin and sky-atlas actions receive the full
                    // ScheduledTargetDto, while delete and view-sessions receive only the target's
                    // Guid.
                    contentBuilder.AddComponentParameter(1225, "OnEdit", EventCallback.Factory.Create<ScheduledTargetDto>(this, HandleTargetCardEditAsync));
                    contentBuilder.AddComponentParameter(1226, "OnDelete", EventCallback.Factory.Create<Guid>(this, HandleTargetCardDeleteAsync));
                    contentBuilder.AddComponentParameter(1227, "OnViewSessions", EventCallback.Factory.Create<Guid>(this, HandleTargetCardViewSessionsAsync));
                    contentBuilder.AddComponentParameter(1228, "OnViewCaptures", EventCallback.Factory.Create<ScheduledTargetDto>(this, HandleTargetCardViewCapturesAsync));
                    contentBuilder.AddComponentParameter(1229, "OnTargetUpdated", EventCallback.Factory.Create<ScheduledTargetDto>(this, HandleTargetCardUpdatedAsync));
                    contentBuilder.AddComponentParameter(1230, "OnEditImagingGoals", EventCallback.Factory.Create<ScheduledTargetDto>(this, HandleEditImagingGoals));
                    contentBuilder.AddComponentParameter(1231, "OnAssignAstroBinImage", EventCallback.Factory.Create<ScheduledTargetDto>(this, HandleAssignAstroBinImage));
                    contentBuilder.AddComponentParameter(1232, "OnViewInSkyAtlas", EventCallback.Factory.Create<ScheduledTargetDto>(this, HandleViewInSkyAtlas));
                    // Image history comes straight from _targetCardImageHistory. The deep-sky
                    // object, imaging possibilities, their loading flag and the full-year button
                    // visibility are recomputed by getter methods every time this fragment
                    // renders.
                    contentBuilder.AddComponentParameter(1233, "ImageHistory", _targetCardImageHistory);
                    contentBuilder.AddComponentParameter(1234, "DeepSkyObject", GetTargetCardDeepSkyObject());
                    contentBuilder.AddComponentParameter(1235, "ImagingPossibilities", GetTargetCardImagingPossibilities());
                    contentBuilder.AddComponentParameter(1236, "IsLoadingImagingPossibilities", IsTargetCardImagingPossibilitiesLoading());
                    contentBuilder.AddComponentParameter(1237, "ShowLoadFullYearButton", ShouldShowTargetCardLoadFullYearButton());
                    // Loading imaging possibilities is requested by the card, which raises one of
                    // these two callbacks with a Guid. The getters above are read again on the
                    // following render, so they present whatever state the handlers leave behind.
                    contentBuilder.AddComponentParameter(1238, "OnLoadImagingPossibilitiesNeeded", EventCallback.Factory.Create<Guid>(this, HandleTargetCardLoadInitialImagingPossibilities));
                    contentBuilder.AddComponentParameter(1239, "OnLoadFullYear", EventCallback.Factory.Create<Guid>(this, HandleTargetCardLoadFullYear));
                    // This callback carries a value tuple, so its handler receives the target and
                    // the chosen DateTime together as a single argument.
                    contentBuilder.AddComponentParameter(1240, "OnImagingDateSelected", EventCallback.Factory.Create<(ScheduledTargetDto, DateTime)>(this, HandleTargetCardImagingDateSelected));
                    // The display flags are fixed for this dialog: full rather than compact
                    // layout, with charts and the imaging-possibilities section always enabled.
                    contentBuilder.AddComponentParameter(1241, "CompactMode", false);
                    contentBuilder.AddComponentParameter(1242, "ShowCharts", true);
                    contentBuilder.AddComponentParameter(1243, "ShowImagingPossibilities", true);
                    contentBuilder.CloseComponent();
                    return;
                }
                contentBuilder.AddMarkupContent(1244, "<div class=\"py-8 text-center text-gray-500\">Target details are not available.</div>");
            }));
            dialogBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(1245, " ");

        // The captured-images dialog is always in the tree. With no target chosen it receives
        // Guid.Empty, an empty name, null goals and panels, and IsMosaic false; whether it shows
        // depends only on _capturedImagesDialogVisible.
        builder.OpenComponent<CapturedImagesDialog>(1246);
        builder.AddComponentParameter(1247, "IsVisible", _capturedImagesDialogVisible);
        // Unlike the other inline visibility bindings, changes here go through
        // OnCapturedImagesDialogVisibleChanged, so closing the dialog runs that handler rather
        // than a plain assignment.
        builder.AddComponentParameter(1248, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, OnCapturedImagesDialogVisibleChanged));
        builder.AddComponentParameter(1249, "TargetId", _targetToViewCapturedImages?.Id ?? Guid.Empty);
        builder.AddComponentParameter(1250, "TargetName", _targetToViewCapturedImages?.Name ?? string.Empty);
        builder.AddComponentParameter(1251, "ImagingGoals", _targetToViewCapturedImages?.ImagingGoals);
        builder.AddComponentParameter(1252, "Panels", _targetToViewCapturedImages?.Panels);
        builder.AddComponentParameter(1253, "IsMosaic", _targetToViewCapturedImages?.IsMosaic ?? false);
        // The timezone is null whenever _observatory is null, and the dialog receives that null
        // as-is.
        builder.AddComponentParameter(1254, "ObservatoryTimezone", _observatory?.Timezone);
        builder.CloseComponent();
        builder.AddMarkupContent(1255, " ");

        // The edit dialog receives _editTargetDialogTarget as-is, null included. Saving passes the
        // updated DTO to HandleEditTargetDialogUpdatedAsync; cancelling calls
        // HandleEditTargetDialogCanceledAsync through a non-generic EventCallback that carries no
        // argument.
        builder.OpenComponent<EditScheduledTargetDialog>(1256);
        builder.AddComponentParameter(1257, "Target", _editTargetDialogTarget);
        builder.AddComponentParameter(1258, "OnTargetUpdated", EventCallback.Factory.Create<ScheduledTargetDto>(this, HandleEditTargetDialogUpdatedAsync));
        builder.AddComponentParameter(1259, "OnCancel", EventCallback.Factory.Create(this, HandleEditTargetDialogCanceledAsync));
        builder.AddComponentParameter(1260, "IsVisible", _editTargetDialogVisible);
        builder.AddComponentParameter(1261, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => _editTargetDialogVisible = value));
        builder.CloseComponent();
        builder.AddMarkupContent(1262, " ");

        // The imaging-goals and AstroBin dialogs get no visibility parameter and are driven
        // through the component references captured below. Those fields stay null until the first
        // render has completed, so any code calling them must run after that.
        builder.OpenComponent<EditImagingGoalsDialog>(1263);
        builder.AddComponentParameter(1264, "OnGoalsUpdated", EventCallback.Factory.Create<ScheduledTargetDto>(this, HandleImagingGoalsUpdated));
        // The capture lambda stores the live dialog instance after rendering. The cast is needed
        // because the reference arrives typed as object.
        builder.AddComponentReferenceCapture(1265, value => _editImagingGoalsDialog = (EditImagingGoalsDialog)value);
        builder.CloseComponent();
        builder.AddMarkupContent(1266, " ");

        builder.OpenComponent<AssignAstroBinImageDialog>(1267);
        // An assigned AstroBin image reaches HandleAstroBinImageAssigned as a single string; the
        // callback itself carries no target.
        builder.AddComponentParameter(1268, "OnAssign", EventCallback.Factory.Create<string>(this, HandleAstroBinImageAssigned));
        builder.AddComponentReferenceCapture(1269, value => _astroBinDialog = (AssignAstroBinImageDialog)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the preview body: toolbar, stats, status, chart, timeline and unscheduled list.
    /// </summary>
    private void BuildContentTemplate(RenderTreeBuilder builder)
    {
            // Outer padded wrapper for the whole body. The final CloseElement at the end of the
            // method closes it, after whichever state branch has rendered.
            builder.OpenElement(616, "div");
            builder.AddAttribute(617, "class", "p-3");
            builder.OpenElement(618, "div");
            // The toolbar, control-group and stats class strings come from PreviewToolbarClass,
            // PreviewControlGroupClass and PreviewStatsClass. The control widths come from
            // ConfigurationWidth, DateWidth and StartWidth, so those layout choices are made
            // outside this builder.
            builder.AddAttribute(619, "class", PreviewToolbarClass);
            builder.OpenElement(620, "div");
            builder.AddAttribute(621, "class", PreviewControlGroupClass);
            // The configuration picker is omitted entirely when _configurations is empty. The date
            // and start fields then become the first controls in the group.
            if (_configurations.Any())
            {
                builder.OpenElement(622, "div");
                builder.AddAttribute(623, "class", "night-preview-toolbar__field night-preview-toolbar__field--config");
                builder.OpenElement(624, "label");
                builder.AddAttribute(625, "class", "night-preview-toolbar__label");
                builder.AddContent(626, localizer["Configuration"]);
                builder.CloseElement();
                builder.AddMarkupContent(627, " ");
                // The selected value is a nullable Guid and the items are
                // SchedulerConfigurationDto. Value, ValueChanged and ValueExpression together form
                // the two-way binding to _selectedConfigId. ValueExpression identifies the bound
                // field for form validation.
                builder.OpenComponent<SfDropDownList<Guid?, SchedulerConfigurationDto>>(628);
                builder.AddComponentParameter(629, "DataSource", (IEnumerable<SchedulerConfigurationDto>)_configurations);
                builder.AddComponentParameter(630, "CssClass", "e-small night-preview-toolbar__control");
                builder.AddComponentParameter(631, "Width", ConfigurationWidth);
                builder.AddComponentParameter(632, "Value", _selectedConfigId);
                builder.AddComponentParameter(633, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _selectedConfigId = value));
                builder.AddComponentParameter(634, "ValueExpression", (Expression<Func<Guid?>>)(() => _selectedConfigId));
                builder.AddAttribute(635, "ChildContent", (RenderFragment)(dropDownBuilder =>
                {
                    // Field settings map item properties by name. The list shows each
                    // configuration's Name and stores its Id as the value, so renaming either DTO
                    // property breaks the list without any build error.
                    dropDownBuilder.OpenComponent<DropDownListFieldSettings>(636);
                    dropDownBuilder.AddComponentParameter(637, "Text", "Name");
                    dropDownBuilder.AddComponentParameter(638, "Value", "Id");
                    dropDownBuilder.CloseComponent();
                    dropDownBuilder.AddMarkupContent(639, " ");
                    // A selection therefore does two things: the binding writes _selectedConfigId,
                    // and DropDownListEvents calls OnConfigChanged with Syncfusion's change
                    // arguments.
                    dropDownBuilder.OpenComponent<DropDownListEvents<Guid?, SchedulerConfigurationDto>>(640);
                    dropDownBuilder.AddComponentParameter(641, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<Guid?, SchedulerConfigurationDto>>(this, OnConfigChanged));
                    dropDownBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.OpenElement(642, "div");
            builder.AddAttribute(643, "class", "night-preview-toolbar__field night-preview-toolbar__field--date");
            builder.OpenElement(644, "label");
            builder.AddAttribute(645, "class", "night-preview-toolbar__label");
            builder.AddContent(646, localizer["Date"]);
            builder.CloseElement();
            builder.AddMarkupContent(647, " ");
            // The date picker is bound to _previewDate in the same way. It is typed as
            // non-nullable DateTime, so the field always holds a date. Picking a day also raises
            // OnDateChanged through DatePickerEvents.
            builder.OpenComponent<SfDatePicker<DateTime>>(648);
            builder.AddComponentParameter(649, "CssClass", "e-small night-preview-toolbar__control");
            builder.AddComponentParameter(650, "Width", DateWidth);
            builder.AddComponentParameter(651, "Value", _previewDate);
            builder.AddComponentParameter(652, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => _previewDate = value));
            builder.AddComponentParameter(653, "ValueExpression", (Expression<Func<DateTime>>)(() => _previewDate));
            builder.AddAttribute(654, "ChildContent", (RenderFragment)(datePickerBuilder =>
            {
                datePickerBuilder.OpenComponent<DatePickerEvents<DateTime>>(655);
                datePickerBuilder.AddComponentParameter(656, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Calendars.ChangedEventArgs<DateTime>>(this, OnDateChanged));
                datePickerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(657, " ");
            builder.OpenElement(658, "div");
            builder.AddAttribute(659, "class", "night-preview-toolbar__field night-preview-toolbar__field--start");
            builder.OpenElement(660, "label");
            builder.AddAttribute(661, "class", "night-preview-toolbar__label");
            builder.AddContent(662, localizer["Start"]);
            builder.CloseElement();
            builder.AddMarkupContent(663, " ");
            // The start-time list binds a string value to _selectedStartTime. Its items are
            // StartTimeOption objects, and OnStartTimeChanged receives each change through
            // DropDownListEvents.
            builder.OpenComponent<SfDropDownList<string, StartTimeOption>>(664);
            builder.AddComponentParameter(665, "DataSource", (IEnumerable<StartTimeOption>)_startTimeOptions);
            builder.AddComponentParameter(666, "CssClass", "e-small night-preview-toolbar__control");
            builder.AddComponentParameter(667, "Width", StartWidth);
            builder.AddComponentParameter(668, "Value", _selectedStartTime);
            builder.AddComponentParameter(669, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _selectedStartTime = value));
            builder.AddComponentParameter(670, "ValueExpression", (Expression<Func<string>>)(() => _selectedStartTime));
            builder.AddAttribute(671, "ChildContent", (RenderFragment)(dropDownBuilder =>
            {
                // StartTimeOption is read by property name: Display supplies the visible text and
                // Value supplies the stored string.
                dropDownBuilder.OpenComponent<DropDownListFieldSettings>(672);
                dropDownBuilder.AddComponentParameter(673, "Text", "Display");
                dropDownBuilder.AddComponentParameter(674, "Value", "Value");
                dropDownBuilder.CloseComponent();
                dropDownBuilder.AddMarkupContent(675, " ");
                dropDownBuilder.OpenComponent<DropDownListEvents<string, StartTimeOption>>(676);
                dropDownBuilder.AddComponentParameter(677, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, StartTimeOption>>(this, OnStartTimeChanged));
                dropDownBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(678, " ");
            builder.OpenElement(679, "div");
            builder.AddAttribute(680, "class", "night-preview-toolbar__action");
            // Refresh calls GeneratePreview(true). Disabled follows _loading, so this button
            // cannot start a second run while one is in progress.
            builder.OpenComponent<SfButton>(681);
            builder.AddComponentParameter(682, "IconCss", "e-icons e-refresh");
            builder.AddComponentParameter(683, "CssClass", "am-action-btn am-action-btn--icon-sm night-preview-toolbar__refresh-btn");
            builder.AddComponentParameter(684, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GeneratePreview(true)));
            builder.AddComponentParameter(685, "Disabled", _loading);
            builder.AddComponentParameter(686, "title", localizer["RefreshPreview"]);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            // The statistics row appears only for a successful preview. The null-conditional with
            // "?? false" treats a missing preview as unsuccessful, so the row is hidden while
            // _preview is null and after a failed run.
            if (_preview?.Success ?? false)
            {
                builder.OpenElement(687, "div");
                builder.AddAttribute(688, "class", PreviewStatsClass);

                builder.OpenElement(689, "div");
                builder.AddAttribute(690, "class", "night-preview-toolbar__stat");
                builder.OpenElement(691, "span");
                builder.AddAttribute(692, "class", "night-preview-toolbar__stat-label");
                builder.AddContent(693, localizer["NightStart"]);
                builder.CloseElement();
                builder.AddMarkupContent(694, " ");
                builder.OpenElement(695, "span");
                builder.AddAttribute(696, "class", "night-preview-toolbar__stat-value");
                builder.AddAttribute(697, "title", localizer["AstronomicalDusk"]);
                builder.AddMarkupContent(698, "<i class=\"bi bi-sunset mr-1\"></i>");
                // Dusk is converted with ToObservatoryTime before being formatted as 24-hour
                // HH:mm, so a value that converts to 21:07 shows "21:07". A missing dusk shows
                // "--".
                builder.AddContent(699, _preview.AstronomicalDusk.HasValue
                    ? ToObservatoryTime(_preview.AstronomicalDusk.Value).ToString("HH:mm")
                    : "--");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(700, " ");

                builder.OpenElement(701, "div");
                builder.AddAttribute(702, "class", "night-preview-toolbar__stat");
                builder.OpenElement(703, "span");
                builder.AddAttribute(704, "class", "night-preview-toolbar__stat-label");
                builder.AddContent(705, localizer["Moon"]);
                builder.CloseElement();
                builder.AddMarkupContent(706, " ");
                builder.OpenElement(707, "span");
                builder.AddAttribute(708, "class", "night-preview-toolbar__stat-value");
                builder.AddAttribute(709, "title", localizer["MoonIllumination"]);
                builder.AddMarkupContent(710, "<i class=\"bi bi-moon-stars mr-1\"></i>");
                // Moon illumination is rounded to a whole percent: 47.6 becomes "48", followed by
                // the % markup.
                builder.AddContent(711, _preview.MoonPhasePercent.ToString("F0"));
                builder.AddMarkupContent(712, "%");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(713, " ");

                builder.OpenElement(714, "div");
                builder.AddAttribute(715, "class", "night-preview-toolbar__stat");
                builder.OpenElement(716, "span");
                builder.AddAttribute(717, "class", "night-preview-toolbar__stat-label");
                builder.AddContent(718, localizer["NightEnd"]);
                builder.CloseElement();
                builder.AddMarkupContent(719, " ");
                builder.OpenElement(720, "span");
                builder.AddAttribute(721, "class", "night-preview-toolbar__stat-value");
                builder.AddAttribute(722, "title", localizer["AstronomicalDawn"]);
                builder.AddMarkupContent(723, "<i class=\"bi bi-sunrise mr-1\"></i>");
                // Dawn uses the same conversion and "--" placeholder as dusk. The same converted
                // dawn value later sets the chart's right-hand edge.
                builder.AddContent(724, _preview.AstronomicalDawn.HasValue
                    ? ToObservatoryTime(_preview.AstronomicalDawn.Value).ToString("HH:mm")
                    : "--");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(725, " ");

                builder.OpenElement(726, "div");
                builder.AddAttribute(727, "class", "night-preview-toolbar__stat");
                builder.OpenElement(728, "span");
                builder.AddAttribute(729, "class", "night-preview-toolbar__stat-label");
                builder.AddContent(730, localizer["Imaging"]);
                builder.CloseElement();
                builder.AddMarkupContent(731, " ");
                builder.OpenElement(732, "span");
                builder.AddAttribute(733, "class", "night-preview-toolbar__stat-value night-preview-toolbar__stat-value--accent");
                builder.AddAttribute(734, "title", localizer["TotalPlannedImagingTime"]);
                // Total planned hours are shown to one decimal, so 6.47 becomes "6.5h". If
                // Statistics is null, the null-conditional yields null, nothing is written, and
                // the cell reads just "h".
                builder.AddContent(735, _preview.Statistics?.TotalPlannedHours.ToString("F1"));
                builder.AddMarkupContent(736, "h");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(737, " ");

                builder.OpenElement(738, "div");
                builder.AddAttribute(739, "class", "night-preview-toolbar__stat");
                builder.OpenElement(740, "span");
                builder.AddAttribute(741, "class", "night-preview-toolbar__stat-label");
                builder.AddContent(742, localizer["Empty"]);
                builder.CloseElement();
                builder.AddMarkupContent(743, " ");
                builder.OpenElement(744, "span");
                builder.AddAttribute(745, "class", "night-preview-toolbar__stat-value");
                builder.AddAttribute(746, "title", localizer["UnscheduledTime"]);
                // Unscheduled hours use the same one-decimal format and likewise show only "h"
                // when Statistics is null.
                builder.AddContent(747, _preview.Statistics?.UnscheduledHours.ToString("F1"));
                builder.AddMarkupContent(748, "h");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            // Closes the toolbar; the hint and the state blocks that follow sit below it inside
            // the padded wrapper.
            builder.CloseElement();
            // The manual-filter hint does not depend on the state branches below. It shows during
            // loading, on error and alongside results whenever the property is not null, empty or
            // whitespace.
            if (!string.IsNullOrWhiteSpace(ManualFilterPreviewHint))
            {
                builder.OpenElement(749, "div");
                builder.AddAttribute(750, "class", "mb-3 rounded-lg border border-sky-200 bg-sky-50 px-3 py-2 text-xs text-sky-900 dark:border-sky-800 dark:bg-sky-900/20 dark:text-sky-200");
                builder.AddContent(751, ManualFilterPreviewHint);
                builder.CloseElement();
            }
            // State precedence: _loading wins over everything, then a non-null _error, then a
            // missing or unsuccessful preview. Only when none of these apply are the chart,
            // timeline and unscheduled list rendered. An _error that is still set is hidden while
            // loading and shows again once _loading turns false.
            if (_loading)
            {
                builder.OpenElement(752, "div");
                builder.AddAttribute(753, "class", "flex items-center justify-center py-6");
                builder.OpenComponent<AstroSpinner>(754);
                builder.AddComponentParameter(755, "Size", AstroSpinner.SpinnerSize.Small);
                builder.AddComponentParameter(756, "ShowTitle", false);
                builder.AddComponentParameter(757, "Message", _loadingMessage);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (_error != null)
            {
                // The error text is written as plain content, so any markup in _error appears
                // literally rather than being interpreted.
                builder.OpenElement(758, "div");
                builder.AddAttribute(759, "class", "bg-red-50 dark:bg-red-900/20 border border-red-200 dark:border-red-800 rounded p-3 text-sm");
                builder.AddMarkupContent(760, "<i class=\"bi bi-exclamation-triangle text-red-500 mr-1\"></i> ");
                builder.OpenElement(761, "span");
                builder.AddAttribute(762, "class", "text-red-700 dark:text-red-300");
                builder.AddContent(763, _error);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (_preview == null || !_preview.Success)
            {
                // This placeholder covers both a preview that was never produced and one that came
                // back with Success false while _error stayed null.
                builder.OpenElement(764, "div");
                builder.AddAttribute(765, "class", "text-center py-6 text-gray-500 dark:text-gray-400 text-sm");
                builder.AddMarkupContent(766, "<i class=\"bi bi-calendar-x text-2xl mb-2 block\"></i> ");
                builder.AddContent(767, localizer["SelectObservatoryAndEquipmentToPreview"]);
                builder.CloseElement();
            }
            else
            {
                // The chart needs at least one session and at least one prepared series in
                // _chartData. If either is empty the chart is skipped, but the timeline and
                // unscheduled list below still render.
                if (_preview.Sessions.Any() && _chartData.Any())
                {
                    builder.OpenElement(768, "div");
                    builder.AddAttribute(769, "class", GetChartWrapperClass());
                    // Stops click events inside the chart area from bubbling further, so clicks on
                    // points or the legend do not reach onclick handlers on enclosing elements.
                    builder.AddEventStopPropagationAttribute(770, "onclick", true);
                    builder.AddMarkupContent(771, "<div class=\"mb-2 text-xs font-medium uppercase tracking-[0.14em] text-gray-400\">Altitude Preview</div> ");
                    builder.OpenComponent<SfChart>(772);
                    builder.AddComponentParameter(773, "Height", ChartHeight);
                    builder.AddComponentParameter(774, "Width", "100%");
                    builder.AddComponentParameter(775, "Theme", _chartTheme);
                    builder.AddAttribute(776, "ChildContent", (RenderFragment)(chartBuilder =>
                    {
                        // The X axis is a DateTime axis whose left edge comes from
                        // GetChartStartTime().
                        chartBuilder.OpenComponent<ChartPrimaryXAxis>(777);
                        chartBuilder.AddComponentParameter(778, "ValueType", Syncfusion.Blazor.Charts.ValueType.DateTime);
                        chartBuilder.AddComponentParameter(779, "Minimum", GetChartStartTime());
                        // The right edge is dawn in observatory time. Without a dawn value a null
                        // maximum is passed and the chart picks the bound itself.
                        DateTime? chartEnd = _preview.AstronomicalDawn.HasValue
                            ? ToObservatoryTime(_preview.AstronomicalDawn.Value)
                            : null;
                        chartBuilder.AddComponentParameter(780, "Maximum", chartEnd);
                        // Labels show day.month and 24-hour time every two hours. Shift moves the
                        // first and last labels inward instead of letting them be cut at the plot
                        // edges.
                        chartBuilder.AddComponentParameter(781, "LabelFormat", "dd.MM HH:mm");
                        chartBuilder.AddComponentParameter(782, "IntervalType", IntervalType.Hours);
                        chartBuilder.AddComponentParameter(783, "Interval", 2d);
                        chartBuilder.AddComponentParameter(784, "EdgeLabelPlacement", EdgeLabelPlacement.Shift);
                        chartBuilder.AddAttribute(785, "ChildContent", (RenderFragment)(axisBuilder =>
                        {
                            axisBuilder.OpenComponent<ChartAxisMajorGridLines>(786);
                            axisBuilder.AddComponentParameter(787, "Width", 0.5);
                            axisBuilder.AddComponentParameter(788, "Color", "#333");
                            axisBuilder.CloseComponent();
                        }));
                        chartBuilder.CloseComponent();
                        chartBuilder.AddMarkupContent(789, " ");
                        // The altitude axis is fixed at 0 to 90 degrees, with labels at 0°, 30°,
                        // 60° and 90°. Points below the horizon fall outside the plotted range
                        // instead of stretching the axis.
                        chartBuilder.OpenComponent<ChartPrimaryYAxis>(790);
                        chartBuilder.AddComponentParameter(791, "Minimum", 0);
                        chartBuilder.AddComponentParameter(792, "Maximum", 90);
                        chartBuilder.AddComponentParameter(793, "Interval", 30d);
                        chartBuilder.AddComponentParameter(794, "LabelFormat", "{value}°");
                        chartBuilder.AddAttribute(795, "ChildContent", (RenderFragment)(axisBuilder =>
                        {
                            axisBuilder.OpenComponent<ChartAxisMajorGridLines>(796);
                            axisBuilder.AddComponentParameter(797, "Width", 0.5);
                            axisBuilder.AddComponentParameter(798, "Color", "#333");
                            axisBuilder.CloseComponent();
                        }));
                        chartBuilder.CloseComponent();
                        chartBuilder.AddMarkupContent(799, " ");
                        // Series are added in a fixed order: session curves, moon, horizon area,
                        // the selected unscheduled target, then the now line. Later series paint
                        // over earlier ones, and the legend lists them in the same order.
                        chartBuilder.OpenComponent<ChartSeriesCollection>(800);
                        chartBuilder.AddAttribute(801, "ChildContent", (RenderFragment)(seriesBuilder =>
                        {
                            // One line is drawn per entry in _chartData. The series whose TargetId
                            // equals _selectedSessionTargetId is drawn gold at width 4; every
                            // other series keeps its own Color at width 2.
                            foreach (var sessionSeries in _chartData)
                            {
                                var isSelected = _selectedSessionTargetId == sessionSeries.TargetId;
                                seriesBuilder.OpenComponent<ChartSeries>(802);
                                // Points are read by property name, so each object in DataPoints
                                // must expose Time and Altitude. Renaming either property breaks
                                // the series without any build error. The same names are used for
                                // the moon, horizon, selected and now series.
                                seriesBuilder.AddComponentParameter(803, "DataSource", (IEnumerable<object>)sessionSeries.DataPoints);
                                seriesBuilder.AddComponentParameter(804, "XName", "Time");
                                seriesBuilder.AddComponentParameter(805, "YName", "Altitude");
                                seriesBuilder.AddComponentParameter(806, "Type", ChartSeriesType.Line);
                                seriesBuilder.AddComponentParameter(807, "Name", sessionSeries.TargetName);
                                seriesBuilder.AddComponentParameter(808, "Fill", isSelected ? "#FFD700" : sessionSeries.Color);
                                seriesBuilder.AddComponentParameter(809, "Width", isSelected ? 4d : 2d);
                                // Animation is disabled on each series, so a re-render after a
                                // selection or refresh draws the lines at once instead of
                                // replaying the entry animation.
                                seriesBuilder.AddAttribute(810, "ChildContent", (RenderFragment)(animationBuilder =>
                                {
                                    animationBuilder.OpenComponent<ChartSeriesAnimation>(811);
                                    animationBuilder.AddComponentParameter(812, "Enable", false);
                                    animationBuilder.CloseComponent();
                                }));
                                seriesBuilder.CloseComponent();
                            }
                            // Moon altitude is drawn as a thin grey dashed line. DashArray "4,2"
                            // means four units drawn and two left blank, repeated along the line.
                            if (_moonData.Any())
                            {
                                seriesBuilder.OpenComponent<ChartSeries>(813);
                                seriesBuilder.AddComponentParameter(814, "DataSource", (IEnumerable<object>)_moonData);
                                seriesBuilder.AddComponentParameter(815, "XName", "Time");
                                seriesBuilder.AddComponentParameter(816, "YName", "Altitude");
                                seriesBuilder.AddComponentParameter(817, "Type", ChartSeriesType.Line);
                                seriesBuilder.AddComponentParameter(818, "Name", "Moon");
                                seriesBuilder.AddComponentParameter(819, "Fill", "#888888");
                                seriesBuilder.AddComponentParameter(820, "Width", 1d);
                                seriesBuilder.AddComponentParameter(821, "DashArray", "4,2");
                                seriesBuilder.AddAttribute(822, "ChildContent", (RenderFragment)(animationBuilder =>
                                {
                                    animationBuilder.OpenComponent<ChartSeriesAnimation>(823);
                                    animationBuilder.AddComponentParameter(824, "Enable", false);
                                    animationBuilder.CloseComponent();
                                }));
                                seriesBuilder.CloseComponent();
                            }
                            // The horizon profile is an Area series at 15% opacity with a solid
                            // red border, so the region below the horizon is shaded while the
                            // target curves drawn earlier remain visible through it.
                            if (_horizonData.Any())
                            {
                                seriesBuilder.OpenComponent<ChartSeries>(825);
                                seriesBuilder.AddComponentParameter(826, "DataSource", (IEnumerable<object>)_horizonData);
                                seriesBuilder.AddComponentParameter(827, "XName", "Time");
                                seriesBuilder.AddComponentParameter(828, "YName", "Altitude");
                                seriesBuilder.AddComponentParameter(829, "Type", ChartSeriesType.Area);
                                seriesBuilder.AddComponentParameter(830, "Name", "Horizon");
                                seriesBuilder.AddComponentParameter(831, "Fill", "#ff4444");
                                seriesBuilder.AddComponentParameter(832, "Opacity", 0.15);
                                seriesBuilder.AddComponentParameter(833, "Width", 1d);
                                seriesBuilder.AddAttribute(834, "ChildContent", (RenderFragment)(horizonBuilder =>
                                {
                                    horizonBuilder.OpenComponent<ChartSeriesAnimation>(835);
                                    horizonBuilder.AddComponentParameter(836, "Enable", false);
                                    horizonBuilder.CloseComponent();
                                    horizonBuilder.AddMarkupContent(837, " ");
                                    horizonBuilder.OpenComponent<ChartSeriesBorder>(838);
                                    horizonBuilder.AddComponentParameter(839, "Width", 1d);
                                    horizonBuilder.AddComponentParameter(840, "Color", "#ff4444");
                                    horizonBuilder.CloseComponent();
                                }));
                                seriesBuilder.CloseComponent();
                            }
                            // The extra gold curve for a chosen unscheduled target needs both a
                            // selected id and points in _selectedTargetAltitudeData. With an id
                            // but no points, no series is added.
                            if (_selectedSkippedTargetId.HasValue && _selectedTargetAltitudeData.Any())
                            {
                                seriesBuilder.OpenComponent<ChartSeries>(841);
                                seriesBuilder.AddComponentParameter(842, "DataSource", (IEnumerable<object>)_selectedTargetAltitudeData);
                                seriesBuilder.AddComponentParameter(843, "XName", "Time");
                                seriesBuilder.AddComponentParameter(844, "YName", "Altitude");
                                seriesBuilder.AddComponentParameter(845, "Type", ChartSeriesType.Line);
                                seriesBuilder.AddComponentParameter(846, "Name", "Selected");
                                seriesBuilder.AddComponentParameter(847, "Fill", "#FFD700");
                                seriesBuilder.AddComponentParameter(848, "Width", 3d);
                                seriesBuilder.AddAttribute(849, "ChildContent", (RenderFragment)(animationBuilder =>
                                {
                                    animationBuilder.OpenComponent<ChartSeriesAnimation>(850);
                                    animationBuilder.AddComponentParameter(851, "Enable", false);
                                    animationBuilder.CloseComponent();
                                }));
                                seriesBuilder.CloseComponent();
                            }
                            // The now marker appears only while _showNowLine is set. Its points
                            // come from _nowLineData, and it is drawn as a green dashed line.
                            if (_showNowLine)
                            {
                                seriesBuilder.OpenComponent<ChartSeries>(852);
                                seriesBuilder.AddComponentParameter(853, "DataSource", (IEnumerable<object>)_nowLineData);
                                seriesBuilder.AddComponentParameter(854, "XName", "Time");
                                seriesBuilder.AddComponentParameter(855, "YName", "Altitude");
                                seriesBuilder.AddComponentParameter(856, "Type", ChartSeriesType.Line);
                                seriesBuilder.AddComponentParameter(857, "Name", "Now");
                                seriesBuilder.AddComponentParameter(858, "Fill", "#00ff00");
                                seriesBuilder.AddComponentParameter(859, "Width", 2d);
                                seriesBuilder.AddComponentParameter(860, "DashArray", "4,2");
                                seriesBuilder.AddAttribute(861, "ChildContent", (RenderFragment)(animationBuilder =>
                                {
                                    animationBuilder.OpenComponent<ChartSeriesAnimation>(862);
                                    animationBuilder.AddComponentParameter(863, "Enable", false);
                                    animationBuilder.CloseComponent();
                                }));
                                seriesBuilder.CloseComponent();
                            }
                        }));
                        chartBuilder.CloseComponent();
                        chartBuilder.AddMarkupContent(864, " ");
                        chartBuilder.OpenComponent<ChartTooltipSettings>(865);
                        chartBuilder.AddComponentParameter(866, "Enable", true);
                        // A shared tooltip shows all series at the hovered time together.
                        // GetChartTooltipTemplate renders the tooltip context for that point.
                        chartBuilder.AddComponentParameter(867, "Shared", true);
                        chartBuilder.AddAttribute(868, "Template", (RenderFragment<object>)(context => GetChartTooltipTemplate(context)));
                        chartBuilder.CloseComponent();
                        chartBuilder.AddMarkupContent(927, " ");
                        // A vertical crosshair follows the pointer across the time axis, lining up
                        // with the shared tooltip at the same instant.
                        chartBuilder.OpenComponent<ChartCrosshairSettings>(928);
                        chartBuilder.AddComponentParameter(929, "Enable", true);
                        chartBuilder.AddComponentParameter(930, "LineType", LineType.Vertical);
                        chartBuilder.CloseComponent();
                        chartBuilder.AddMarkupContent(931, " ");
                        chartBuilder.OpenComponent<ChartLegendSettings>(932);
                        chartBuilder.AddComponentParameter(933, "Visible", true);
                        chartBuilder.AddComponentParameter(934, "Position", LegendPosition.Bottom);
                        chartBuilder.CloseComponent();
                    }));
                    // The key includes _isMobilePlatform, so when that flag changes, Blazor
                    // discards the SfChart instance and builds a new one instead of updating the
                    // existing chart. SetKey applies to the component currently open, so it must
                    // come before CloseComponent.
                    builder.SetKey($"night-preview-chart-inline-{_isMobilePlatform}");
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                // The timeline list caps its height and scrolls. It renders every entry of
                // _timelineItems, gaps and sessions alike, in list order. Rows carry no key, so
                // across renders they are matched by position.
                builder.OpenElement(935, "div");
                builder.AddAttribute(936, "class", "space-y-1 max-h-64 overflow-y-auto");
                foreach (var item in _timelineItems)
                {
                    // Gap rows are non-clickable yellow strips showing the time range, title and
                    // duration, with item.Tooltip as the hover text. The continue skips the
                    // session markup for them.
                    if (item.IsGap)
                    {
                        builder.OpenElement(937, "div");
                        builder.AddAttribute(938, "class", "flex items-center gap-2 py-1 px-2 bg-yellow-50 dark:bg-yellow-900/20 rounded text-xs");
                        builder.AddAttribute(939, "title", item.Tooltip);
                        builder.OpenElement(940, "span");
                        builder.AddAttribute(941, "class", "text-gray-500 w-20 font-mono text-[11px]");
                        builder.AddContent(942, item.StartTime);
                        builder.AddContent(943, "-");
                        builder.AddContent(944, item.EndTime);
                        builder.CloseElement();
                        builder.AddMarkupContent(945, " <i class=\"bi bi-pause-circle text-yellow-500\"></i> ");
                        builder.OpenElement(946, "span");
                        builder.AddAttribute(947, "class", "flex-1 text-yellow-700 dark:text-yellow-300 italic");
                        builder.AddContent(948, item.Title);
                        builder.CloseElement();
                        builder.AddMarkupContent(949, " ");
                        builder.OpenElement(950, "span");
                        builder.AddAttribute(951, "class", "text-gray-400");
                        builder.AddContent(952, item.Duration);
                        builder.CloseElement();
                        builder.CloseElement();
                        continue;
                    }

                    // Highlighting compares the row session's TargetId with
                    // _selectedSessionTargetId, the same test that turns the matching chart series
                    // gold, so both views mark the same selection.
                    var isSelectedSession = _selectedSessionTargetId == item.Session?.TargetId;
                    builder.OpenElement(953, "div");
                    builder.AddAttribute(954, "class", "rounded border-2 overflow-hidden transition-colors "
                        + (isSelectedSession
                            ? "border-yellow-500 dark:border-yellow-400"
                            : "border-indigo-400/60 dark:border-indigo-500/50 hover:border-indigo-500 dark:hover:border-indigo-400"));
                    builder.OpenElement(955, "div");
                    // item.BorderColor is appended to the class list, so it has to be a CSS class
                    // name rather than a raw colour value.
                    builder.AddAttribute(956, "class", "flex items-center gap-2 py-1.5 px-2 bg-gray-50 dark:bg-gray-900 text-xs cursor-pointer hover:bg-indigo-50 dark:hover:bg-indigo-900/30 transition-colors border-l-4 " + item.BorderColor);
                    // A row click first toggles the expanded state, then selects the session when
                    // the row has one. Because foreach declares a fresh item on each pass, every
                    // row's lambda refers to its own item.
                    builder.AddAttribute(957, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        ToggleSessionExpand(item);
                        if (item.Session != null)
                        {
                            SelectSession(item.Session);
                        }
                    }));
                    builder.OpenElement(958, "span");
                    builder.AddAttribute(959, "class", "text-gray-500 w-20 font-mono text-[11px]");
                    builder.AddContent(960, item.StartTime);
                    builder.AddContent(961, "-");
                    builder.AddContent(962, item.EndTime);
                    builder.CloseElement();
                    builder.AddMarkupContent(963, " ");
                    builder.OpenElement(964, "span");
                    builder.AddAttribute(965, "class", "flex-1 font-medium text-gray-800 dark:text-gray-200 truncate");
                    builder.AddContent(966, item.Title);
                    builder.CloseElement();
                    builder.AddMarkupContent(967, " ");
                    builder.OpenElement(968, "span");
                    builder.AddAttribute(969, "class", "px-1.5 py-0.5 rounded text-[10px] font-medium font-mono text-blue-600 dark:text-blue-400");
                    builder.AddContent(970, item.FilterSummary);
                    builder.CloseElement();
                    builder.AddMarkupContent(971, " ");
                    builder.OpenElement(972, "span");
                    builder.AddAttribute(973, "class", "text-gray-400 text-[10px]");
                    builder.AddContent(974, "Moon ");
                    builder.AddContent(975, item.MoonDistance);
                    builder.AddMarkupContent(976, "°");
                    builder.CloseElement();
                    builder.AddMarkupContent(977, " ");
                    builder.OpenElement(978, "span");
                    builder.AddAttribute(979, "class", "text-green-600 dark:text-green-400 font-medium");
                    builder.AddContent(980, item.Duration);
                    builder.CloseElement();
                    builder.AddMarkupContent(981, " ");
                    builder.OpenElement(982, "button");
                    builder.AddAttribute(983, "type", "button");
                    builder.AddAttribute(984, "class", "e-small e-round e-outline p-1");
                    builder.AddAttribute(985, "title", localizer["ViewTarget"]);
                    // Propagation is stopped on the eye button, so opening the sky atlas does not
                    // also run the row's toggle-and-select handler underneath it.
                    builder.AddEventStopPropagationAttribute(986, "onclick", true);
                    builder.AddAttribute(987, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewSessionTargetInSkyAtlas(item.Session)));
                    builder.AddMarkupContent(988, "<i class=\"e-icons e-eye\"></i>");
                    builder.CloseElement();
                    builder.AddMarkupContent(989, " ");
                    builder.OpenElement(990, "i");
                    // The chevron points down while the row is expanded and right while it is
                    // collapsed.
                    builder.AddAttribute(991, "class", "bi " + (item.IsExpanded ? "bi-chevron-down" : "bi-chevron-right") + " text-gray-400 transition-transform");
                    builder.CloseElement();
                    builder.CloseElement();

                    // Details render only for an expanded row that has a session; an expanded row
                    // without one shows only its header line.
                    if (item.IsExpanded && item.Session != null)
                    {
                        var session = item.Session;
                        builder.OpenElement(992, "div");
                        builder.AddAttribute(993, "class", "p-3 bg-white dark:bg-gray-800 border-t border-gray-200 dark:border-gray-700 text-xs space-y-2");

                        builder.OpenElement(994, "div");
                        builder.AddAttribute(995, "class", "grid grid-cols-4 gap-2");
                        builder.OpenElement(996, "div");
                        builder.OpenElement(997, "span");
                        builder.AddAttribute(998, "class", "text-gray-500");
                        builder.AddContent(999, localizer["Start"]);
                        builder.AddContent(1000, ":");
                        builder.CloseElement();
                        builder.AddMarkupContent(1001, " ");
                        builder.OpenElement(1002, "span");
                        builder.AddAttribute(1003, "class", "font-mono ml-1");
                        // Start and end come from the session's own local-time properties,
                        // formatted as HH:mm. The flip window below is instead converted from UTC
                        // with ToObservatoryTime.
                        builder.AddContent(1004, session.StartTimeLocal.ToString("HH:mm"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(1005, " ");
                        builder.OpenElement(1006, "div");
                        builder.OpenElement(1007, "span");
                        builder.AddAttribute(1008, "class", "text-gray-500");
                        builder.AddContent(1009, localizer["End"]);
                        builder.AddContent(1010, ":");
                        builder.CloseElement();
                        builder.AddMarkupContent(1011, " ");
                        builder.OpenElement(1012, "span");
                        builder.AddAttribute(1013, "class", "font-mono ml-1");
                        builder.AddContent(1014, session.EndTimeLocal.ToString("HH:mm"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(1015, " ");
                        builder.OpenElement(1016, "div");
                        builder.OpenElement(1017, "span");
                        builder.AddAttribute(1018, "class", "text-gray-500");
                        builder.AddContent(1019, localizer["Duration"]);
                        builder.AddContent(1020, ":");
                        builder.CloseElement();
                        builder.AddMarkupContent(1021, " ");
                        builder.OpenElement(1022, "span");
                        builder.AddAttribute(1023, "class", "ml-1");
                        // Duration is shown in whole minutes: 95.6 becomes "96m".
                        builder.AddContent(1024, session.DurationMinutes.ToString("F0"));
                        builder.AddContent(1025, "m");
                        builder.CloseElement();
                        builder.CloseElement();
                        // The score cell is added only when ShouldShowWeightedScores() returns
                        // true; otherwise the four-column grid holds three cells.
                        if (ShouldShowWeightedScores())
                        {
                            builder.OpenElement(1026, "div");
                            builder.AddMarkupContent(1027, "<span class=\"text-gray-500\">Score:</span> ");
                            builder.OpenElement(1028, "span");
                            builder.AddAttribute(1029, "class", "ml-1 font-semibold");
                            builder.AddContent(1030, session.PriorityScore.ToString("F1"));
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.AddMarkupContent(1031, " ");

                        builder.OpenElement(1032, "div");
                        builder.AddAttribute(1033, "class", "flex gap-4 text-gray-600 dark:text-gray-400");
                        builder.OpenElement(1034, "span");
                        builder.AddContent(1035, "RA: ");
                        builder.OpenElement(1036, "span");
                        builder.AddAttribute(1037, "class", "font-mono");
                        // RA and Dec text comes from FormatRA and FormatDec, the same helpers used
                        // for unscheduled targets, so coordinates read identically in both lists.
                        builder.AddContent(1038, FormatRA(session.RaHours));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(1039, " ");
                        builder.OpenElement(1040, "span");
                        builder.AddContent(1041, "Dec: ");
                        builder.OpenElement(1042, "span");
                        builder.AddAttribute(1043, "class", "font-mono");
                        builder.AddContent(1044, FormatDec(session.DecDegrees));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(1045, " ");

                        builder.OpenElement(1046, "div");
                        builder.AddAttribute(1047, "class", "grid grid-cols-2 gap-2 bg-gray-50 dark:bg-gray-900 rounded p-2");
                        builder.OpenElement(1048, "div");
                        builder.OpenElement(1049, "span");
                        builder.AddAttribute(1050, "class", "text-gray-500");
                        builder.AddContent(1051, localizer["Altitude"]);
                        builder.AddContent(1052, ":");
                        builder.CloseElement();
                        builder.AddMarkupContent(1053, " ");
                        builder.OpenElement(1054, "span");
                        builder.AddAttribute(1055, "class", "ml-1 font-mono");
                        // Average altitude is shown to one decimal, so 41.26 becomes "41.3°".
                        builder.AddContent(1056, session.AverageAltitude.ToString("F1"));
                        builder.AddMarkupContent(1057, "°");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(1058, " ");
                        builder.OpenElement(1059, "div");
                        builder.AddMarkupContent(1060, "<span class=\"text-gray-500\">Moon dist:</span> ");
                        builder.OpenElement(1061, "span");
                        builder.AddAttribute(1062, "class", "ml-1 font-mono");
                        // Moon distance and illumination are both rounded to whole numbers, giving
                        // text such as "62° (48%)".
                        builder.AddContent(1063, session.MoonDistance.ToString("F0"));
                        builder.AddMarkupContent(1064, "°");
                        builder.CloseElement();
                        builder.AddMarkupContent(1065, " ");
                        builder.OpenElement(1066, "span");
                        builder.AddAttribute(1067, "class", "text-gray-400");
                        builder.AddContent(1068, "(");
                        builder.AddContent(1069, session.MoonIllumination.ToString("F0"));
                        builder.AddContent(1070, "%)");
                        builder.CloseElement();
                        builder.CloseElement();
                        // The required minimum is listed only when it has a value above zero, so a
                        // stored 0 is treated the same as no requirement.
                        if (session.RequiredMoonDistance.HasValue && session.RequiredMoonDistance.Value > 0)
                        {
                            builder.OpenElement(1071, "div");
                            builder.AddAttribute(1072, "class", "col-span-2");
                            builder.AddMarkupContent(1073, "<span class=\"text-gray-500\">Min required:</span> ");
                            builder.OpenElement(1074, "span");
                            builder.AddAttribute(1075, "class", "ml-1 font-mono");
                            builder.AddContent(1076, session.RequiredMoonDistance.Value.ToString("F0"));
                            builder.AddMarkupContent(1077, "°");
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.CloseElement();

                        // The meridian block is gated on TransitTimeUtc but prints
                        // TransitTimeLocal. If the local value is null, the transit time is left
                        // blank.
                        if (session.TransitTimeUtc.HasValue)
                        {
                            builder.OpenElement(1078, "div");
                            builder.AddAttribute(1079, "class", "bg-purple-50 dark:bg-purple-900/20 rounded p-2");
                            builder.AddMarkupContent(1080, "<span class=\"text-purple-600 dark:text-purple-400 font-semibold\">Meridian:</span> ");
                            builder.OpenElement(1081, "span");
                            builder.AddAttribute(1082, "class", "ml-2");
                            builder.AddContent(1083, "Transit: ");
                            builder.OpenElement(1084, "span");
                            builder.AddAttribute(1085, "class", "font-mono font-semibold");
                            builder.AddContent(1086, session.TransitTimeLocal?.ToString("HH:mm"));
                            builder.CloseElement();
                            builder.CloseElement();
                            // The flip window appears only when both its start and end are
                            // present; each is converted to observatory time.
                            if (session.MeridianFlipStartUtc.HasValue && session.MeridianFlipEndUtc.HasValue)
                            {
                                builder.OpenElement(1087, "span");
                                builder.AddAttribute(1088, "class", "ml-2 text-gray-500");
                                builder.AddMarkupContent(1089, " (Flip: ");
                                builder.AddContent(1090, ToObservatoryTime(session.MeridianFlipStartUtc.Value).ToString("HH:mm"));
                                builder.AddContent(1091, "-");
                                builder.AddContent(1092, ToObservatoryTime(session.MeridianFlipEndUtc.Value).ToString("HH:mm"));
                                builder.AddMarkupContent(1093, ")");
                                builder.CloseElement();
                            }
                            // The red warning depends only on HasMeridianFlip, whether or not a
                            // flip window was printed.
                            if (session.HasMeridianFlip)
                            {
                                builder.AddMarkupContent(1094, "<span class=\"ml-2 text-red-500 font-semibold\">FLIP IN SESSION</span>");
                            }
                            builder.CloseElement();
                        }

                        // Each filter chip reads "Filter: current→estimated end/goal". For
                        // example, 12 current, 20 expected at the end and a goal of 30 on an Ha
                        // filter gives "Ha: 12→20/30". A null or empty list hides the block.
                        if (session.FilterProgressList?.Any() ?? false)
                        {
                            builder.OpenElement(1095, "div");
                            builder.AddAttribute(1096, "class", "bg-green-50 dark:bg-green-900/20 rounded p-2");
                            builder.AddMarkupContent(1097, "<div class=\"font-semibold text-green-700 dark:text-green-400 mb-1\">Filter Progress (current→end/goal):</div> ");
                            builder.OpenElement(1098, "div");
                            builder.AddAttribute(1099, "class", "flex flex-wrap gap-1");
                            foreach (var progress in session.FilterProgressList)
                            {
                                builder.OpenElement(1100, "span");
                                builder.AddAttribute(1101, "class", "px-2 py-0.5 bg-white dark:bg-gray-800 border border-gray-200 dark:border-gray-600 rounded text-[10px] font-mono");
                                builder.AddContent(1102, progress.Filter);
                                builder.AddContent(1103, ": ");
                                builder.AddContent(1104, progress.CurrentExposures);
                                builder.AddMarkupContent(1105, "→");
                                builder.AddContent(1106, progress.EstimatedEndExposures);
                                builder.AddContent(1107, "/");
                                builder.AddContent(1108, progress.GoalExposures);
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        // The sequence text goes into a pre element with whitespace-pre-wrap, so
                        // its line breaks are kept while long lines still wrap.
                        if (!string.IsNullOrEmpty(session.ExposurePlan))
                        {
                            builder.OpenElement(1109, "div");
                            builder.AddAttribute(1110, "class", "bg-blue-50 dark:bg-blue-900/20 rounded p-2");
                            builder.AddMarkupContent(1111, "<div class=\"font-semibold text-blue-700 dark:text-blue-400 mb-1\">Sequence:</div> ");
                            builder.OpenElement(1112, "pre");
                            builder.AddAttribute(1113, "class", "font-mono text-[10px] whitespace-pre-wrap text-gray-700 dark:text-gray-300");
                            builder.AddContent(1114, session.ExposurePlan);
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        // The selection reason closes the detail panel behind a top border and is
                        // shown only when it is not null or empty.
                        if (!string.IsNullOrEmpty(session.SelectionReason))
                        {
                            builder.OpenElement(1115, "div");
                            builder.AddAttribute(1116, "class", "text-gray-500 italic border-t border-gray-200 dark:border-gray-700 pt-2");
                            builder.AddContent(1117, session.SelectionReason);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();

                // The unscheduled list appears only when SkippedTargets has entries; a null list
                // counts as empty. The header count uses the list's Count and is followed by the
                // localized Targets label.
                if (_preview.SkippedTargets?.Any() ?? false)
                {
                    builder.OpenElement(1118, "div");
                    builder.AddAttribute(1119, "class", "mt-4 bg-amber-50 dark:bg-amber-900/20 border border-amber-200 dark:border-amber-800 rounded-lg p-3");
                    builder.OpenElement(1120, "div");
                    builder.AddAttribute(1121, "class", "flex items-center gap-2 mb-2");
                    builder.OpenElement(1122, "span");
                    builder.AddAttribute(1123, "class", "text-amber-600 dark:text-amber-400 font-semibold text-sm");
                    builder.AddContent(1124, localizer["NotScheduled"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(1125, " ");
                    builder.OpenElement(1126, "span");
                    builder.AddAttribute(1127, "class", "text-amber-500 dark:text-amber-500 text-xs");
                    builder.AddContent(1128, "(");
                    builder.AddContent(1129, _preview.SkippedTargets.Count);
                    builder.AddContent(1130, " ");
                    builder.AddContent(1131, localizer["Targets"]);
                    builder.AddContent(1132, ")");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(1133, " ");
                    builder.OpenElement(1134, "div");
                    builder.AddAttribute(1135, "class", "space-y-2 max-h-48 overflow-y-auto");
                    foreach (var skipped in _preview.SkippedTargets)
                    {
                        // A selected entry gets a blue ring. Clicking anywhere on the card calls
                        // SelectSkippedTarget. The ring and the chart's gold Selected curve both
                        // test _selectedSkippedTargetId.
                        var isSelectedSkipped = _selectedSkippedTargetId == skipped.TargetId;
                        builder.OpenElement(1136, "div");
                        builder.AddAttribute(1137, "class", "bg-white dark:bg-gray-800 rounded p-2 text-xs border border-gray-200 dark:border-gray-700 cursor-pointer hover:bg-gray-100 dark:hover:bg-gray-700 "
                            + (isSelectedSkipped ? "ring-2 ring-blue-500" : ""));
                        builder.AddAttribute(1138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectSkippedTarget(skipped)));
                        builder.OpenElement(1139, "div");
                        builder.AddAttribute(1140, "class", "flex justify-between items-start");
                        builder.OpenElement(1141, "span");
                        builder.AddAttribute(1142, "class", "font-medium text-gray-800 dark:text-gray-200");
                        builder.AddContent(1143, skipped.TargetName);
                        // Mosaic panels get a suffix: PanelNumber 3 appends " P3" after the name,
                        // and a null panel number appends nothing.
                        builder.AddContent(1144, skipped.PanelNumber.HasValue ? $" P{skipped.PanelNumber}" : "");
                        builder.CloseElement();
                        builder.AddMarkupContent(1145, " ");
                        builder.OpenElement(1146, "button");
                        builder.AddAttribute(1147, "type", "button");
                        builder.AddAttribute(1148, "class", "e-small e-round e-outline p-1");
                        builder.AddAttribute(1149, "title", localizer["ViewTarget"]);
                        // As in the timeline, the eye button stops propagation, so viewing in the
                        // sky atlas does not also select the card.
                        builder.AddEventStopPropagationAttribute(1150, "onclick", true);
                        builder.AddAttribute(1151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewSkippedTargetInSkyAtlas(skipped)));
                        builder.AddMarkupContent(1152, "<i class=\"e-icons e-eye\"></i>");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(1153, " ");
                        builder.OpenElement(1154, "span");
                        builder.AddAttribute(1155, "class", "px-1.5 py-0.5 rounded text-[10px] bg-amber-100 dark:bg-amber-900 text-amber-700 dark:text-amber-300");
                        builder.AddContent(1156, skipped.Reason);
                        builder.CloseElement();

                        // The score row is opened when either score exists, but the "Lost to" chip
                        // also needs a non-blank winner name. With only a winning score and no
                        // name, the row renders empty.
                        if (ShouldShowWeightedScores() && (skipped.PriorityScore.HasValue || skipped.WinningTargetScore.HasValue))
                        {
                            builder.OpenElement(1157, "div");
                            builder.AddAttribute(1158, "class", "mt-1 flex flex-wrap gap-2 text-[10px]");
                            if (skipped.PriorityScore.HasValue)
                            {
                                builder.OpenElement(1159, "span");
                                builder.AddAttribute(1160, "class", "px-1.5 py-0.5 rounded bg-slate-100 dark:bg-slate-700 text-slate-700 dark:text-slate-200");
                                builder.AddContent(1161, "Score ");
                                builder.AddContent(1162, skipped.PriorityScore.Value.ToString("F1"));
                                builder.CloseElement();
                            }
                            if (skipped.WinningTargetScore.HasValue && !string.IsNullOrWhiteSpace(skipped.WinningTargetName))
                            {
                                builder.OpenElement(1163, "span");
                                builder.AddAttribute(1164, "class", "px-1.5 py-0.5 rounded bg-amber-100 dark:bg-amber-950/60 text-amber-700 dark:text-amber-300");
                                // For a winner named M42 with score 7.28, the chip reads "Lost to
                                // M42 (7.3)".
                                builder.AddContent(1165, "Lost to ");
                                builder.AddContent(1166, skipped.WinningTargetName);
                                builder.AddContent(1167, " (");
                                builder.AddContent(1168, skipped.WinningTargetScore.Value.ToString("F1"));
                                builder.AddContent(1169, ")");
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                        }

                        // Breakdown chips are sorted by WeightedScore from highest to lowest, so
                        // contributions of 4.2, -0.3 and 1.5 appear as 4.2, 1.5, -0.3. Each chip's
                        // text comes from GetScoreContributionLabel.
                        if (ShouldShowWeightedScores() && (skipped.ScoreBreakdown?.Any() ?? false))
                        {
                            builder.OpenElement(1170, "div");
                            builder.AddAttribute(1171, "class", "mt-1 flex flex-wrap gap-1");
                            foreach (var contribution in skipped.ScoreBreakdown.OrderByDescending(c => c.WeightedScore))
                            {
                                builder.OpenElement(1172, "span");
                                builder.AddAttribute(1173, "class", "px-1.5 py-0.5 rounded-full bg-amber-100 dark:bg-amber-900/40 text-[10px] font-medium text-amber-700 dark:text-amber-200");
                                builder.AddContent(1174, GetScoreContributionLabel(contribution));
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                        }

                        // The detailed explanation line is added only when the text is not null or
                        // empty.
                        if (!string.IsNullOrEmpty(skipped.DetailedExplanation))
                        {
                            builder.OpenElement(1175, "div");
                            builder.AddAttribute(1176, "class", "mt-1 text-gray-500 dark:text-gray-400 text-[10px]");
                            builder.AddContent(1177, skipped.DetailedExplanation);
                            builder.CloseElement();
                        }

                        // Coordinate footer: RA and Dec always appear. Maximum altitude and moon
                        // distance at transit appear only when they have values, each to one
                        // decimal.
                        builder.OpenElement(1178, "div");
                        builder.AddAttribute(1179, "class", "mt-1 flex gap-3 text-gray-400 text-[10px]");
                        builder.OpenElement(1180, "span");
                        builder.AddContent(1181, "RA: ");
                        builder.AddContent(1182, FormatRA(skipped.RaHours));
                        builder.CloseElement();
                        builder.AddMarkupContent(1183, " ");
                        builder.OpenElement(1184, "span");
                        builder.AddContent(1185, "Dec: ");
                        builder.AddContent(1186, FormatDec(skipped.DecDegrees));
                        builder.CloseElement();
                        if (skipped.MaxAltitude.HasValue)
                        {
                            builder.OpenElement(1187, "span");
                            builder.AddContent(1188, "Max: ");
                            builder.AddContent(1189, skipped.MaxAltitude.Value.ToString("F1"));
                            builder.AddMarkupContent(1190, "°");
                            builder.CloseElement();
                        }
                        if (skipped.MoonDistanceAtTransit.HasValue)
                        {
                            builder.OpenElement(1191, "span");
                            builder.AddContent(1192, "Moon ");
                            builder.AddContent(1193, skipped.MoonDistanceAtTransit.Value.ToString("F1"));
                            builder.AddMarkupContent(1194, "°");
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            // Closes the padded wrapper opened at the top of the method.
            builder.CloseElement();
    }
}
