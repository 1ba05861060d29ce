/*
 * Builds the markup for a single node of the scheduled-target tree by writing Blazor render frames
 * directly, choosing the layout from the node's NodeType: a full target card, a group folder, the
 * base-goals container, one of three goal kinds, a mosaic panel, or a captured-images entry. Every
 * inline editor and button is wired through EventCallback.Factory.Create, so edits flow back to
 * the component's handler methods together with ids read from the node. Rendering reads shared
 * component state such as Targets, HighlightedTargetId, _treeDetailChartMode,
 * _schedulerTargetTemplates and _copiedGoals, plus optional delegates for imaging data. Each
 * OpenElement or OpenComponent must be matched by a Close call in the same branch, because the
 * outer node div and the menu container close at the end for all node types.
 */
#nullable enable
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Syncfusion.Blazor.Buttons;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;
using Shared.Model.DTO.DSO;
using Shared.Services.Astronomy;

namespace Blazor.UI.RCL.Components.Scheduler
{
    /// <summary>
    /// Component for the scheduled target tree view in the scheduler.
    /// </summary>
    public partial class ScheduledTargetTreeView : ApplicationComponentBase, IAsyncDisposable
    {
        // Render tree nodes
        private void RenderNode(RenderTreeBuilder builder, TreeNodeData? node)
        {
            // Determine node type class for styling
            var isTarget = node?.NodeType == TreeNodeType.Target;
            var isPanelHeaderNode = node?.NodeType == TreeNodeType.Panel;
            // Imaging goals, panel goals and base goals share one row style; the same three-way
            // test picks the goal branch further down.
            var isGoalNode = node?.NodeType == TreeNodeType.ImagingGoal ||
                node?.NodeType == TreeNodeType.PanelGoal ||
                node?.NodeType == TreeNodeType.BaseGoal;

            // Picks one of five class strings: collaboration target, ordinary target, panel
            // header, goal, or plain for everything else. A null node makes every NodeType
            // comparison false, so it falls through to the plain style, as do Group,
            // BaseGoalsContainer and CapturedImages nodes.
            var nodeClass = isTarget
                ? (node?.IsCollaborationTarget == true
                    ? "am-tree-node am-tree-node--target am-tree-node--collab w-full py-2.5 px-3 my-1 rounded-2xl shadow-sm hover:shadow-md transition-all duration-200 bg-cyan-50/80 dark:bg-cyan-950/30 border border-cyan-200/70 dark:border-cyan-700/50"
                    : "am-tree-node am-tree-node--target w-full py-2.5 px-3 my-1 rounded-2xl shadow-sm hover:shadow-md transition-all duration-200 bg-slate-50/95 dark:bg-slate-900/40 border border-slate-200/80 dark:border-slate-700/70")
                : isPanelHeaderNode
                    ? "am-tree-node am-tree-node--panel flex items-center justify-between w-full py-1.5 px-2.5 my-1 rounded-xl border border-slate-200/70 bg-slate-50/80 dark:border-slate-700/60 dark:bg-slate-900/35"
                    : isGoalNode
                        ? "am-tree-node am-tree-node--goal flex items-center justify-between w-full py-1.5 px-2.5 rounded-xl hover:bg-slate-50 dark:hover:bg-slate-800/50 transition-colors"
                        : "am-tree-node am-tree-node--plain flex items-center justify-between w-full py-1";

            // Add highlighting class for target selected from table row click
            var isHighlighted = isTarget && HighlightedTargetId.HasValue && node?.TargetId == HighlightedTargetId.Value;
            // Only target nodes can be highlighted, and only when HighlightedTargetId has a value
            // equal to the node's TargetId; the ring classes are appended after the base classes
            // so they land on the same outer div.
            if (isHighlighted)
            {
                nodeClass += " am-tree-node--highlighted ring-2 ring-blue-500 dark:ring-blue-400 bg-blue-50/70 dark:bg-blue-900/25";
            }

            // This outer div stays open through both branches and is closed by the last call of
            // the method. The integer first argument of each builder call is the frame sequence
            // number Blazor's diff uses to match frames between renders; keep them as constant
            // literals and give any new call its own number rather than reusing one.
            builder.OpenElement(216, "div");
            builder.AddAttribute(217, "class", nodeClass);

            // Everything up to the matching else renders the target card; all other node types,
            // and a null node, go to the else branch.
            if (node?.NodeType == TreeNodeType.Target)
            {
                // Target node - main container with top row and bottom row
                builder.OpenElement(219, "div");
                // Top row: a left group with priority, name, badges and mosaic size, and a right
                // group with the action buttons.
                builder.AddAttribute(220, "class", "flex items-start justify-between gap-2 mb-1");

                // Left side: title and status
                builder.OpenElement(222, "div");
                builder.AddAttribute(223, "class", "flex items-center gap-2 flex-wrap");

                // Priority
                builder.OpenElement(225, "div");
                builder.AddAttribute(226, "class", "inline-flex items-center");
                // Stops clicks on the priority editor from bubbling to enclosing elements, so a
                // click here is not also seen by handlers further up the tree markup.
                builder.AddEventStopPropagationAttribute(227, "onclick", true);
                builder.OpenComponent<Blazor.UI.RCL.Components.Common.InlineEditablePriority>(229);
                builder.AddComponentParameter(230, "Priority", node.Priority);
                // capturedNode refers to the same node object; the lambdas below read its TargetId
                // only when their callback fires, not when the row is rendered.
                var capturedNode = node;
                // Passing this as the receiver makes Blazor re-render this component after
                // HandlePrioritySave completes, so the tree reflects whatever the handler changed.
                builder.AddComponentParameter(231, "OnSave", EventCallback.Factory.Create<int>(this, (newPriority) => HandlePrioritySave(capturedNode.TargetId, newPriority)));
                builder.CloseComponent();
                builder.CloseElement();

                // Target name
                builder.AddMarkupContent(232, "\r\n                                        ");
                builder.OpenElement(233, "span");
                builder.AddAttribute(234, "class", "font-semibold text-gray-900 dark:text-white truncate");
                // AddContent writes the target name as text, so characters such as < or & in a
                // name are HTML-encoded rather than interpreted.
                builder.AddContent(236, node.Text);
                builder.CloseElement();
                // Collaboration targets get a static badge in addition to the cyan card style
                // chosen above.
                if (node.IsCollaborationTarget)
                {
                    // The badge is a fixed HTML string inserted by AddMarkupContent, so it is
                    // parsed as markup rather than shown as text.
                    builder.AddMarkupContent(237, "<span class=\"inline-flex items-center gap-1 rounded-full bg-cyan-100 px-2 py-0.5 text-[11px] font-semibold text-cyan-800 dark:bg-cyan-900/50 dark:text-cyan-200\">\r\n                                                Collab\r\n                                            </span>");
                }

                // Status badge
                builder.OpenElement(238, "div");
                builder.AddAttribute(239, "class", "inline-flex items-center");
                builder.AddEventStopPropagationAttribute(240, "onclick", true);
                // The status editor is generic over ScheduledTargetStatus; it receives the current
                // value and returns the chosen one through OnSave.
                builder.OpenComponent<Blazor.UI.RCL.Components.Common.InlineEditableEnum<Shared.Model.Enums.ScheduledTargetStatus>>(242);
                builder.AddComponentParameter(243, "Value", node.Status);
                builder.AddComponentParameter(244, "Width", "120px");
                // The method group is cast to Func so the editor can look up a badge class for a
                // status value.
                builder.AddComponentParameter(245, "GetBadgeClassFunc", (Func<Shared.Model.Enums.ScheduledTargetStatus, string>)GetStatusBadgeClass);
                // HandleStatusChanged receives the target id and the new status; the displayed
                // Value comes from node.Status again on the next render.
                builder.AddComponentParameter(246, "OnSave", EventCallback.Factory.Create<Shared.Model.Enums.ScheduledTargetStatus>(this, (newStatus) => HandleStatusChanged(capturedNode.TargetId, newStatus)));
                builder.CloseComponent();
                builder.CloseElement();

                // Mosaic indicator
                if (node.IsMosaic)
                {
                    // Mosaic targets show their panel grid; for MosaicPanelsX 3 and MosaicPanelsY
                    // 2 the badge reads 3×2.
                    builder.OpenElement(247, "span");
                    builder.AddAttribute(248, "class", "px-2 py-0.5 text-xs rounded-full bg-sky-100 text-sky-800 dark:bg-sky-900/50 dark:text-sky-200");
                    builder.AddContent(250, node.MosaicPanelsX);
                    builder.AddMarkupContent(251, "×");
                    builder.AddContent(252, node.MosaicPanelsY);
                    builder.CloseElement();
                }

                builder.CloseElement(); // End left side

                // Right side: actions
                builder.AddMarkupContent(253, "\r\n                                    ");
                builder.OpenElement(254, "div");
                builder.AddAttribute(255, "class", "flex items-center gap-1 flex-shrink-0");
                // Stopping propagation on the whole action group covers every button inside it,
                // including the edit dropdown.
                builder.AddEventStopPropagationAttribute(256, "onclick", true);

                // Navigate to Sky Atlas button
                var sourceTarget = Targets.FirstOrDefault(t => t.Id == node.TargetId);
                builder.OpenComponent<SfButton>(258);
                builder.AddComponentParameter(259, "IconCss", "e-icons e-location");
                builder.AddComponentParameter(260, "CssClass", "am-action-btn am-action-btn--icon-sm");
                // Each button passes only the target id to its handler.
                builder.AddComponentParameter(261, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewInSkyAtlas(capturedNode.TargetId)));
                builder.AddComponentParameter(262, "Title", "Open in Sky Atlas");
                builder.CloseComponent();

                // View details button
                builder.AddMarkupContent(263, "\r\n                                        ");
                builder.OpenComponent<SfButton>(264);
                builder.AddComponentParameter(265, "IconCss", "e-icons e-eye");
                builder.AddComponentParameter(266, "CssClass", "am-action-btn am-action-btn--icon-sm");
                // ViewDsoDetails receives node.TargetId; node and capturedNode are the same
                // reference, so either gives the same id.
                builder.AddComponentParameter(267, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewDsoDetails(node.TargetId)));
                builder.AddComponentParameter(268, "Title", "View Details");
                builder.CloseComponent();

                builder.AddMarkupContent(269, "\r\n                                        ");
                // Edit dropdown
                builder.OpenComponent<Blazor.UI.RCL.Components.Common.AmDropdownMenu>(270);
                builder.AddComponentParameter(271, "IconCss", "e-icons e-edit !ml-0");
                builder.AddComponentParameter(272, "ButtonCssClass", "am-dropdown-btn am-dropdown-btn--icon");
                builder.AddComponentParameter(273, "Title", "Edit");
                builder.AddComponentParameter(274, "ShowCaret", false);
                // GetEditMenuItems is called on each render of each target node; the string chosen
                // in the dropdown is handed to HandleEditMenuSelected together with the target id.
                builder.AddComponentParameter(275, "Items", GetEditMenuItems());
                builder.AddComponentParameter(276, "OnItemSelected", EventCallback.Factory.Create<string>(this, action => HandleEditMenuSelected(action, capturedNode.TargetId)));
                builder.CloseComponent();

                // Captured images button
                builder.AddMarkupContent(277, "\r\n                                        ");
                builder.OpenComponent<SfButton>(278);
                builder.AddComponentParameter(279, "IconCss", "e-icons e-image");
                builder.AddComponentParameter(280, "CssClass", "am-action-btn am-action-btn--primary am-action-btn--icon-sm");
                // ViewCapturedImages is also bound to the button on CapturedImages nodes, so both
                // buttons open the same handler for the target.
                builder.AddComponentParameter(281, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewCapturedImages(capturedNode.TargetId)));
                builder.AddComponentParameter(282, "Title", "View Captured Images");
                builder.CloseComponent();

                // Delete button
                builder.AddMarkupContent(283, "\r\n                                        ");
                builder.OpenComponent<SfButton>(284);
                builder.AddComponentParameter(285, "IconCss", "e-icons e-trash");
                builder.AddComponentParameter(286, "CssClass", "am-action-btn am-action-btn--danger am-action-btn--icon-sm");
                // DeleteTarget receives only the target id, unlike goal deletion below, which
                // passes the whole node to ShowGoalDeleteConfirmation.
                builder.AddComponentParameter(287, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteTarget(capturedNode.TargetId)));
                builder.AddComponentParameter(288, "Title", "Delete Target");
                builder.CloseComponent();

                builder.CloseElement(); // End right side
                builder.CloseElement(); // End top row

                // Bottom row: coordinates and repeat count
                builder.OpenElement(289, "div");
                // Coordinate line: RA, Dec and PA with fixed decimals, then the object type if one
                // is set.
                builder.AddAttribute(290, "class", "text-xs text-gray-500 dark:text-gray-400 mb-1");
                builder.AddMarkupContent(292, "\r\n                                    RA: ");
                // RA is held in hours, as the target holds it. A null RA renders nothing, but the
                // "h" suffix still follows.
                builder.AddContent(293, node.RightAscension?.ToString("F2"));
                builder.AddContent(294, "h | Dec: ");
                // Dec and PA follow the RA pattern: a null value renders nothing between its label
                // and its degree sign. For Dec -23.4 and PA 90 the line reads Dec: -23.40° | PA:
                // 90.0°; ToString uses the current culture, so the decimal separator follows it.
                builder.AddContent(295, node.Declination?.ToString("F2"));
                builder.AddMarkupContent(296, "° | PA: ");
                builder.AddContent(297, node.PA?.ToString("F1"));
                builder.AddMarkupContent(298, "°");
                // The separator and type are added only when ObjectType is neither null nor empty,
                // so targets without a type end at the PA degree sign.
                builder.AddContent(299, !string.IsNullOrEmpty(node.ObjectType) ? " | " + node.ObjectType : "");
                builder.CloseElement();

                builder.AddMarkupContent(300, "\r\n                                ");
                // Goal Multiplier and Template in a bottom row
                builder.OpenElement(301, "div");
                builder.AddAttribute(302, "class", "flex flex-wrap items-center gap-3 text-xs");
                // The bottom row holds two inline editors, so clicks anywhere in it are kept from
                // bubbling to enclosing elements.
                builder.AddEventStopPropagationAttribute(303, "onclick", true);

                // Goal multiplier
                builder.OpenElement(305, "div");
                builder.AddAttribute(306, "class", "flex items-center gap-1");
                builder.AddMarkupContent(308, "<span class=\"text-gray-600 dark:text-gray-400\">Goal Multiplier:</span>\r\n                                        ");
                builder.AddMarkupContent(309, "<span class=\"text-gray-600 dark:text-gray-400\">×</span>\r\n                                        ");
                builder.OpenComponent<Blazor.UI.RCL.Components.Common.InlineEditableInteger>(310);
                // The goal multiplier is the node's RepeatCount, editable from 1 to 100 in whole
                // steps; goal rows below multiply their shot totals and goal hours by this value.
                builder.AddComponentParameter(311, "Value", node.RepeatCount);
                builder.AddComponentParameter(312, "Min", 1);
                builder.AddComponentParameter(313, "Max", 100);
                builder.AddComponentParameter(314, "Step", 1);
                builder.AddComponentParameter(315, "TextClass", "text-xs font-semibold text-gray-900 dark:text-white");
                // The new multiplier goes to HandleRepeatCountSave with the target id.
                builder.AddComponentParameter(316, "OnSave", EventCallback.Factory.Create<int>(this, (newValue) => HandleRepeatCountSave(capturedNode.TargetId, newValue)));
                builder.CloseComponent();
                builder.CloseElement();

                // Template selector
                builder.AddMarkupContent(317, "\r\n                                    ");
                builder.OpenElement(318, "div");
                builder.AddAttribute(319, "class", "flex items-center gap-1 min-w-[180px] max-w-[280px]");
                builder.AddMarkupContent(321, "<span class=\"text-gray-600 dark:text-gray-400 whitespace-nowrap\">Template:</span>\r\n                                        ");
                builder.OpenComponent<SchedulerTargetTemplateSelector>(322);
                // Value is a nullable template id; with ShowClearButton set, the selector can
                // report a cleared value, and ValueChanged passes the Guid?, which can be null, on
                // to HandleTargetTemplateChanged.
                builder.AddComponentParameter(323, "Value", node.SchedulerTargetTemplateId);
                builder.AddComponentParameter(324, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, (newValue) => HandleTargetTemplateChanged(capturedNode.TargetId, newValue)));
                // EquipmentId and the component's _schedulerTargetTemplates list are passed
                // together; every target card receives the same template list.
                builder.AddComponentParameter(325, "EquipmentId", node.EquipmentId);
                builder.AddComponentParameter(326, "Templates", _schedulerTargetTemplates);
                builder.AddComponentParameter(327, "ShowDetailsButton", true);
                builder.AddComponentParameter(328, "ShowClearButton", true);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement(); // End bottom row

                // Progress summary section
                builder.AddMarkupContent(329, "\r\n                                ");
                // TargetProgressSummary gets the Targets entry whose Id matches the node, or null
                // when none matches.
                builder.OpenComponent<TargetProgressSummary>(330);
                builder.AddComponentParameter(331, "Target", Targets.FirstOrDefault(t => t.Id == node.TargetId));
                builder.CloseComponent();

                // Detail chart section (altitude or imaging)
                var targetForChart = Targets.FirstOrDefault(t => t.Id == node.TargetId);
                // The chart section needs the matching Targets entry; without it nothing is
                // rendered below the progress summary. The same lookup by TargetId is repeated for
                // the progress summary and here.
                if (targetForChart != null)
                {
                    // Only the exact string imaging selects the imaging-possibilities view; any
                    // other value of _treeDetailChartMode, including null, shows the altitude
                    // chart.
                    if (_treeDetailChartMode == "imaging")
                    {
                        builder.OpenElement(332, "div");
                        builder.AddAttribute(333, "class", "mt-2");
                        builder.AddEventStopPropagationAttribute(334, "onclick", true);
                        // Both delegates are optional: when GetImagingPossibilitiesForTarget is
                        // null, imgPoss is null, and when IsLoadingImagingPossibilities is null,
                        // imgLoading is false.
                        var imgPoss = GetImagingPossibilitiesForTarget?.Invoke(targetForChart);
                        var imgLoading = IsLoadingImagingPossibilities?.Invoke(node.TargetId) ?? false;
                        // EnsureDesktopTreeImagingLoadRequested runs during render with the
                        // current data and loading state; its boolean result is treated as loading
                        // for the card below, so a request made in this render already counts as
                        // loading.
                        var autoLoadRequested = EnsureDesktopTreeImagingLoadRequested(targetForChart, imgPoss, imgLoading);

                        // Cases: manual loading on, no data and not loading gives a Load Imaging
                        // button; in every other case, including manual mode once data exists or a
                        // load is running, the card is rendered, possibly with null data.
                        if (UseManualImagingLoad && imgPoss == null && !imgLoading)
                        {
                            builder.OpenElement(336, "div");
                            builder.AddAttribute(337, "class", "flex justify-center py-4");
                            builder.OpenComponent<SfButton>(339);
                            builder.AddComponentParameter(340, "CssClass", "am-action-btn am-action-btn--primary");
                            // The click asks HandleLoadImagingPossibilitiesNeeded for this
                            // target's data by its id.
                            builder.AddComponentParameter(341, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await HandleLoadImagingPossibilitiesNeeded(targetForChart.Id)));
                            // The button label is passed as a ChildContent render fragment; its
                            // inner builder keeps its own sequence numbering.
                            builder.AddAttribute(342, "ChildContent", (RenderFragment)((__builder4) =>
                            {
                                __builder4.AddMarkupContent(343, "\r\n                                                        Load Imaging\r\n                                                    ");
                            }));
                            builder.CloseComponent();
                            builder.CloseElement();
                        }
                        else
                        {
                            // The card renders in compact form at a fixed 250 pixel height so it
                            // fits inside the tree row.
                            builder.OpenComponent<Blazor.UI.RCL.Components.Common.ImagingPossibilitiesCard>(344);
                            builder.AddComponentParameter(345, "CompactMode", true);
                            builder.AddComponentParameter(346, "CompactHeightClass", "h-[250px]");
                            builder.AddComponentParameter(347, "ImagingPossibilities", imgPoss);
                            builder.AddComponentParameter(348, "ChartObjectType", targetForChart.ObjectType);
                            // Loading is shown when the delegate reports a load in progress or
                            // when a load was just requested during this render.
                            builder.AddComponentParameter(349, "IsLoading", imgLoading || autoLoadRequested);
                            // Filters offered by the card are limited to those returned by
                            // GetDefinedImagingFilters for this target.
                            builder.AddComponentParameter(350, "AllowedFilters", GetDefinedImagingFilters(targetForChart));
                            // The full-year button appears only when ShouldShowLoadFullYearButton
                            // is set and returns true for this target id.
                            builder.AddComponentParameter(351, "ShowLoadFullYearButton", ShouldShowLoadFullYearButton?.Invoke(node.TargetId) ?? false);
                            builder.AddComponentParameter(352, "OnLoadFullYear", EventCallback.Factory.Create(this, async () => await HandleLoadFullYear(targetForChart.Id)));
                            // A date picked in the card is passed with the whole target object to
                            // HandleImagingDateSelected.
                            builder.AddComponentParameter(353, "OnDateSelected", EventCallback.Factory.Create<DateTime>(this, date => HandleImagingDateSelected(targetForChart, date)));
                            builder.CloseComponent();
                        }

                        // Closes the mt-2 wrapper opened for the imaging section, whichever of the
                        // two branches above rendered.
                        builder.CloseElement();
                    }
                    else
                    {
                        // The altitude chart needs both coordinates.
                        if (node.RightAscension.HasValue && node.Declination.HasValue)
                        {
                            builder.OpenElement(354, "div");
                            builder.AddAttribute(355, "class", "mt-2");
                            builder.AddEventStopPropagationAttribute(356, "onclick", true);
                            builder.OpenComponent<LightweightAltitudeChart>(358);
                            // The chart takes a deep-sky object built from the target by
                            // CreateDsoFromTarget, plus the component's Observatory.
                            builder.AddComponentParameter(359, "DeepSkyObject", CreateDsoFromTarget(targetForChart));
                            builder.AddComponentParameter(360, "Observatory", Observatory);
                            // FilterProfilesByName is null when GetFilterProfilesByNameForTarget
                            // is not set.
                            builder.AddComponentParameter(361, "FilterProfilesByName", GetFilterProfilesByNameForTarget?.Invoke(targetForChart));
                            builder.AddComponentParameter(362, "ExcludeUnmappedFiltersFromObservability", true);
                            builder.AddComponentParameter(363, "Height", "120px");
                            // The chart title is the node text, the same name shown in the top
                            // row.
                            builder.AddComponentParameter(364, "ChartTitle", node.Text);
                            builder.AddComponentParameter(365, "ShowMoonData", true);
                            builder.CloseComponent();
                            builder.CloseElement();
                        }
                    }
                }
            }
            else
            {
                // Left flex area for the non-target node types; its content depends on NodeType,
                // and for a null node or an unmatched type it stays empty. It is closed after the
                // type branches.
                builder.OpenElement(366, "div");
                builder.AddAttribute(367, "class", "flex items-center gap-2 min-w-0 flex-1");

                // Group nodes show a folder icon, their text and a child count; ChildCount 4
                // renders as (4 items).
                if (node?.NodeType == TreeNodeType.Group)
                {
                    builder.AddMarkupContent(369, "<i class=\"e-icons e-folder text-blue-500\"></i>\r\n                                    ");
                    builder.OpenElement(370, "span");
                    builder.AddAttribute(371, "class", "font-medium text-gray-900 dark:text-white");
                    builder.AddContent(373, node.Text);
                    builder.CloseElement();
                    builder.AddMarkupContent(374, "\r\n                                    ");
                    builder.OpenElement(375, "span");
                    builder.AddAttribute(376, "class", "text-xs text-gray-500 dark:text-gray-400");
                    builder.AddContent(378, "(");
                    builder.AddContent(379, node.ChildCount);
                    builder.AddContent(380, " items)");
                    builder.CloseElement();
                }
                else if (node?.NodeType == TreeNodeType.BaseGoalsContainer)
                {
                    // The base-goals container has fixed text only; its add, copy and paste
                    // buttons are rendered in the menu container after the type branches.
                    builder.AddMarkupContent(381, "<i class=\"e-icons e-folder-open text-blue-500\"></i>\r\n                                    ");
                    builder.AddMarkupContent(382, "<div class=\"min-w-0 flex-1\"><div class=\"flex items-center gap-2\"><span class=\"font-medium text-gray-900 dark:text-white\">Base Goals</span>\r\n                                            <span class=\"text-xs text-gray-500 dark:text-gray-400 italic\">(applied to all panels)</span></div></div>");
                }
                else if (node?.NodeType == TreeNodeType.ImagingGoal ||
                         node?.NodeType == TreeNodeType.PanelGoal ||
                         node?.NodeType == TreeNodeType.BaseGoal)
                {
                    // Goal node - shared UI for all goal types
                    var goalIcon = node.NodeType == TreeNodeType.ImagingGoal
                        ? "e-icons e-video text-orange-500"
                        : (node.NodeType == TreeNodeType.PanelGoal ? "e-icons e-video text-pink-500" : "e-icons e-video text-teal-500");

                    // Parse filter
                    _ = Enum.TryParse<ECameraFilter>(node.Filter, out var filterEnum);

                    // Disabled goals are dimmed by adding opacity-60 to the icon and the content
                    // block; enabled goals add an empty class.
                    var goalOpacityClass = node.IsEnabled ? "" : "opacity-60";
                    var goalTextClass = node.IsEnabled ? "" : "line-through";

                    builder.OpenElement(383, "i");
                    builder.AddAttribute(384, "class", $"{goalIcon} {goalOpacityClass}");
                    builder.CloseElement();

                    builder.AddMarkupContent(386, "\r\n                                    ");
                    builder.OpenElement(387, "div");
                    builder.AddAttribute(388, "class", $"min-w-0 flex-1 {goalOpacityClass}");
                    builder.OpenElement(390, "div");
                    // A BaseGoal with a non-empty PanelId is rendered read-only here, while a
                    // BaseGoal with PanelId Guid.Empty is edited like an imaging goal. The same
                    // test recurs for the totals cell, the progress section and the action buttons
                    // below.
                    builder.AddAttribute(391, "class", "flex items-center gap-2");

                    // Type-specific first cell
                    if (node.NodeType == TreeNodeType.BaseGoal && node.PanelId != Guid.Empty)
                    {
                        // Individual panel base goal - cell 1: Filter/Goal Text
                        builder.OpenElement(393, "span");
                        builder.AddAttribute(394, "class", "font-medium text-gray-900 dark:text-white");
                        // Per-panel base goals show the filter name as text instead of a template
                        // editor.
                        builder.AddContent(396, node.Filter);
                        builder.CloseElement();

                        // Cell 2: Exposure Time
                        builder.OpenElement(397, "span");
                        builder.AddAttribute(398, "class", "font-medium text-gray-900 dark:text-white");
                        builder.AddContent(400, "(");
                        // For ExposureTimeSeconds 300 this cell reads (300s).
                        builder.AddContent(401, node.ExposureTimeSeconds);
                        builder.AddContent(402, "s)");
                        builder.CloseElement();
                    }
                    else
                    {
                        // Imaging goal or applies-to-all base goal
                        builder.OpenElement(403, "div");
                        builder.AddAttribute(404, "class", "inline-flex items-center min-w-[220px]");
                        builder.AddEventStopPropagationAttribute(405, "onclick", true);

                        // The selector offers only the templates returned by GetTemplatesForTarget
                        // for this target.
                        var compatibleTemplates = GetTemplatesForTarget(node.TargetId);
                        // ExposureTemplateId is held as a string; when it is null or not a valid
                        // Guid, Guid.Empty is passed as the selected value.
                        Guid selectedTemplateId = Guid.TryParse(node.ExposureTemplateId, out var templateGuid) ? templateGuid : Guid.Empty;
                        builder.OpenComponent<ExposureTemplateSelector>(407);
                        builder.AddComponentParameter(408, "Templates", compatibleTemplates);
                        builder.AddComponentParameter(409, "Value", selectedTemplateId);
                        // The new template id goes to HandleExposureTemplateChange with target,
                        // panel and goal ids; GoalId uses the null-forgiving operator, so goal
                        // nodes are expected to carry a goal id.
                        builder.AddComponentParameter(410, "ValueChanged", EventCallback.Factory.Create<Guid>(this, (newValue) => HandleExposureTemplateChange(node.TargetId, node.PanelId, node.GoalId!, newValue)));
                        builder.AddComponentParameter(411, "ShowDetailsButton", true);
                        builder.CloseComponent();

                        builder.CloseElement();
                    }

                    // Cell 3: Filter Priority
                    builder.OpenElement(412, "span");
                    builder.AddAttribute(413, "class", "px-1.5 py-0.5 text-xs bg-blue-100 dark:bg-blue-900 text-blue-800 dark:text-blue-200 rounded");
                    builder.AddAttribute(414, "title", "Filter Priority (from Exposure Template)");
                    builder.AddMarkupContent(416, "\r\n                                                P");
                    // FilterPriority 2 renders as P2.
                    builder.AddContent(417, node.FilterPriority);
                    builder.CloseElement();

                    // Cell for type badge
                    if (node.NodeType == TreeNodeType.BaseGoal)
                    {
                        // Only base goals get the Base badge, whether per panel or applies-to-all.
                        builder.AddMarkupContent(418, "<span class=\"px-1.5 py-0.5 text-xs bg-teal-100 dark:bg-teal-900 text-teal-800 dark:text-teal-200 rounded\">Base</span>");
                    }

                    // Cell for Disabled badge
                    if (!node.IsEnabled)
                    {
                        // Disabled goals also get a red Disabled badge besides the dimming.
                        builder.AddMarkupContent(419, "<span class=\"px-1.5 py-0.5 text-xs bg-red-100 dark:bg-red-900 text-red-800 dark:text-red-200 rounded\">Disabled</span>");
                    }

                    // Multiplication separator
                    builder.AddMarkupContent(420, "<span class=\"text-sm text-gray-600 dark:text-gray-300 ml-1\">x</span>");

                    // Cell: Total Exposures (editable for applies-to-all goals, read-only for individual panel)
                    if (node.NodeType == TreeNodeType.BaseGoal && node.PanelId != Guid.Empty)
                    {
                        // Individual panel base goal - read-only
                        builder.OpenElement(421, "span");
                        builder.AddAttribute(422, "class", "text-sm text-gray-600 dark:text-gray-300");
                        // Per-panel base goals show TotalExposures as plain text, so their count
                        // can't be changed from this row.
                        builder.AddContent(424, node.TotalExposures);
                        builder.CloseElement();
                    }
                    else
                    {
                        // Imaging goal or applies-to-all base goal - editable
                        builder.OpenElement(425, "div");
                        builder.AddAttribute(426, "class", "inline-flex items-center");
                        builder.AddEventStopPropagationAttribute(427, "onclick", true);
                        builder.OpenComponent<Blazor.UI.RCL.Components.Common.InlineEditableInteger>(429);
                        // Editable total exposures per repeat, limited to 1 through 10000 in whole
                        // steps.
                        builder.AddComponentParameter(430, "Value", node.TotalExposures);
                        builder.AddComponentParameter(431, "Min", 1);
                        builder.AddComponentParameter(432, "Max", 10000);
                        builder.AddComponentParameter(433, "Step", 1);
                        builder.AddComponentParameter(434, "TextClass", "text-sm text-gray-600 dark:text-gray-300");
                        var capturedNodeForTotal = node;
                        // This handler is keyed by PanelId and GoalId, not TargetId; for an
                        // applies-to-all base goal the PanelId passed is Guid.Empty.
                        builder.AddComponentParameter(435, "OnSave", EventCallback.Factory.Create<int>(this, (newExposures) => HandleGoalExposureCountSave(capturedNodeForTotal.PanelId, capturedNodeForTotal.GoalId!, newExposures)));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }

                    // Multiplication label
                    builder.AddMarkupContent(436, "<span class=\"text-sm text-gray-600 dark:text-gray-300\">shots/repeat</span>");

                    // Show shot count controls for all goals except applies-to-all base goals
                    if (node.NodeType != TreeNodeType.BaseGoal || node.PanelId != Guid.Empty)
                    {
                        // Panel shoot count control (editable)
                        builder.OpenElement(437, "div");
                        // Reached by imaging goals, panel goals and per-panel base goals; only the
                        // applies-to-all base goal skips the completed count, shot total, progress
                        // bar and time.
                        builder.AddAttribute(438, "class", "ml-4 inline-flex items-center");
                        builder.AddEventStopPropagationAttribute(439, "onclick", true);
                        builder.OpenComponent<Blazor.UI.RCL.Components.Common.InlineEditableInteger>(441);
                        // Completed exposures may be edited from 0 to 10000; 0 is allowed here
                        // while the total editor starts at 1.
                        builder.AddComponentParameter(442, "Value", node.CompletedExposures);
                        builder.AddComponentParameter(443, "Min", 0);
                        builder.AddComponentParameter(444, "Max", 10000);
                        builder.AddComponentParameter(445, "Step", 1);
                        builder.AddComponentParameter(446, "TextClass", "text-sm text-gray-600 dark:text-gray-300");
                        var capturedNodeForSave = node;
                        // HandleCompletedExposuresSave takes target and goal ids only, with no
                        // panel id.
                        builder.AddComponentParameter(447, "OnSave", EventCallback.Factory.Create<int>(this, (newExposures) => HandleCompletedExposuresSave(capturedNodeForSave.TargetId, capturedNodeForSave.GoalId!, newExposures)));
                        builder.CloseComponent();
                        builder.CloseElement();

                        builder.AddMarkupContent(448, "\r\n                                                ");
                        builder.AddMarkupContent(449, "<span class=\"text-sm text-gray-600 dark:text-gray-300\">shots</span>\r\n                                                ");
                        builder.AddMarkupContent(450, "<span class=\"text-sm text-gray-600 dark:text-gray-300 ml-1 mr-1\">/</span>\r\n                                                \r\n                                                ");
                        // Show total shots (TotalExposures × RepeatCount) for clarity
                        builder.OpenElement(451, "span");
                        builder.AddAttribute(452, "class", "text-sm text-gray-600 dark:text-gray-300 ml-1");
                        // Total shots is TotalExposures times RepeatCount; 20 shots per repeat
                        // with a multiplier of 3 renders as 60 shots.
                        builder.AddContent(454, node.TotalExposures * node.RepeatCount);
                        builder.AddContent(455, " shots");
                        builder.CloseElement();

                        // Progress bar
                        builder.OpenElement(456, "div");
                        builder.AddAttribute(457, "class", "flex items-center gap-2 flex-1 min-w-0");
                        builder.OpenElement(459, "div");
                        builder.AddAttribute(460, "class", "flex-1 min-w-[50px] max-w-[100px]");
                        builder.OpenComponent<Blazor.UI.RCL.Components.Common.ProgressBar>(462);
                        // GetGoalCompletionPercentageWithRepeat is called once for the bar and
                        // again for the label, so both use the same node values within one render.
                        builder.AddComponentParameter(463, "Percentage", GetGoalCompletionPercentageWithRepeat(node));
                        builder.CloseComponent();
                        builder.CloseElement();
                        builder.AddMarkupContent(464, "\r\n                                                    ");
                        builder.OpenElement(465, "span");
                        builder.AddAttribute(466, "class", "text-xs text-gray-600 dark:text-gray-400 whitespace-nowrap");
                        // F0 rounds to a whole number: 66.67 renders as 67%.
                        builder.AddContent(468, GetGoalCompletionPercentageWithRepeat(node).ToString("F0"));
                        builder.AddContent(469, "%");
                        builder.CloseElement();
                        builder.CloseElement(); // End progress bar container

                        // Time display (completed / total with repeat)
                        builder.OpenElement(470, "span");
                        builder.AddAttribute(471, "class", "text-xs text-gray-500 dark:text-gray-400");
                        builder.AddContent(473, "(");
                        // Completed hours are set against goal hours times RepeatCount; 2.5
                        // completed with a 1.5 hour goal and multiplier 3 renders (2.5h / 4.5h).
                        builder.AddContent(474, node.CompletedTimeHours.ToString("F1"));
                        builder.AddContent(475, "h / ");
                        builder.AddContent(476, (node.GoalTimeHours * node.RepeatCount).ToString("F1"));
                        builder.AddContent(477, "h)");
                        builder.CloseElement();
                    }

                    builder.CloseElement(); // End flex
                    builder.CloseElement(); // End main content div

                    // Action buttons (only for goal nodes)
                    // Hide copy/delete buttons for individual panel base goals (they are read-only)
                    if (node.NodeType == TreeNodeType.ImagingGoal ||
                        (node.NodeType == TreeNodeType.BaseGoal && node.PanelId == Guid.Empty))
                    {
                        // Imaging goals and applies-to-all base goals get copy, delete and an
                        // enable switch; panel goals get a separate block whose switch calls the
                        // panel-goal handler.
                        builder.OpenElement(478, "div");
                        builder.AddAttribute(479, "class", "flex items-center gap-1");
                        builder.AddEventStopPropagationAttribute(480, "onclick", true);

                        // Copy button
                        builder.OpenElement(482, "button");
                        builder.AddAttribute(483, "type", "button");
                        builder.AddAttribute(484, "class", "am-tree-node-action");
                        // Copy tooltips come from the localizer under CopyGoal, while the delete
                        // and toggle labels are fixed English strings.
                        builder.AddAttribute(485, "title", localizer["CopyGoal"]);
                        // CopyGoal receives the nullable GoalId as is, without the null-forgiving
                        // operator used by the other goal handlers.
                        builder.AddAttribute(486, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyGoal(node.TargetId, node.GoalId)));
                        builder.AddMarkupContent(488, "<i class=\"e-icons e-copy text-sm\"></i>");
                        builder.CloseElement();

                        builder.AddMarkupContent(489, "\r\n                                                    \r\n                                                    \r\n                                                    ");
                        // Delete button
                        builder.OpenElement(490, "button");
                        builder.AddAttribute(491, "type", "button");
                        builder.AddAttribute(492, "class", "am-tree-node-action am-tree-node-action--danger");
                        builder.AddAttribute(493, "title", "Delete Goal");
                        // Deletion passes the whole node to ShowGoalDeleteConfirmation instead of
                        // separate ids.
                        builder.AddAttribute(494, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowGoalDeleteConfirmation(node)));
                        builder.AddMarkupContent(496, "<i class=\"e-icons e-trash text-sm text-red-500\"></i>");
                        builder.CloseElement();

                        builder.AddMarkupContent(497, "\r\n                                                    \r\n                                                    \r\n                                                    ");
                        // Enable/Disable toggle
                        builder.OpenComponent<SfSwitch<bool>>(498);
                        builder.AddComponentParameter(499, "CssClass", "e-small");
                        // The switch label names the action it would take: an enabled goal reads
                        // Disable Goal.
                        builder.AddComponentParameter(500, "Label", node.IsEnabled ? "Disable Goal" : "Enable Goal");
                        builder.AddComponentParameter(501, "Checked", node.IsEnabled);
                        // Toggling calls HandleGoalEnabledChange with the target and goal ids and
                        // the new state.
                        builder.AddComponentParameter(502, "CheckedChanged", EventCallback.Factory.Create<bool>(this, async (isEnabled) => await HandleGoalEnabledChange(node.TargetId, node.GoalId!, isEnabled)));
                        // Checked, CheckedChanged and CheckedExpression are the three parameters a
                        // @bind-Checked binding produces; here they are supplied by hand, with the
                        // expression pointing at node.IsEnabled.
                        builder.AddComponentParameter(503, "CheckedExpression", (Expression<Func<bool>>)(() => node.IsEnabled));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                    else if (node.NodeType == TreeNodeType.PanelGoal)
                    {
                        // Copy button
                        builder.OpenElement(504, "div");
                        // Panel goals get the same copy and delete buttons; the switch differs in
                        // calling HandlePanelGoalEnabledChange, which also receives PanelId.
                        builder.AddAttribute(505, "class", "flex items-center gap-1");
                        builder.AddEventStopPropagationAttribute(506, "onclick", true);
                        builder.OpenElement(508, "button");
                        builder.AddAttribute(509, "type", "button");
                        builder.AddAttribute(510, "class", "am-tree-node-action");
                        builder.AddAttribute(511, "title", localizer["CopyGoal"]);
                        builder.AddAttribute(512, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyGoal(node.TargetId, node.GoalId)));
                        builder.AddMarkupContent(514, "<i class=\"e-icons e-copy text-sm\"></i>");
                        builder.CloseElement();

                        builder.AddMarkupContent(515, "\r\n                                                    \r\n                                                    \r\n                                                    ");
                        // Delete button
                        builder.OpenElement(516, "button");
                        builder.AddAttribute(517, "type", "button");
                        builder.AddAttribute(518, "class", "am-tree-node-action am-tree-node-action--danger");
                        // Same confirmation path as imaging goals; only the tooltip differs.
                        builder.AddAttribute(519, "title", "Delete Panel Goal");
                        builder.AddAttribute(520, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowGoalDeleteConfirmation(node)));
                        builder.AddMarkupContent(522, "<i class=\"e-icons e-trash text-sm text-red-500\"></i>");
                        builder.CloseElement();

                        builder.AddMarkupContent(523, "\r\n                                                    \r\n                                                    \r\n                                                    ");
                        // Enable/Disable toggle
                        builder.OpenComponent<SfSwitch<bool>>(524);
                        builder.AddComponentParameter(525, "CssClass", "e-small");
                        builder.AddComponentParameter(526, "Label", node.IsEnabled ? "Disable Goal" : "Enable Goal");
                        builder.AddComponentParameter(527, "Checked", node.IsEnabled);
                        builder.AddComponentParameter(528, "CheckedChanged", EventCallback.Factory.Create<bool>(this, async (isEnabled) => await HandlePanelGoalEnabledChange(node.TargetId, node.PanelId, node.GoalId!, isEnabled)));
                        builder.AddComponentParameter(529, "CheckedExpression", (Expression<Func<bool>>)(() => node.IsEnabled));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                }
                else if (node?.NodeType == TreeNodeType.Panel)
                {
                    // Panel node - collapsible panel
                    var panelTextClass = node.PanelIsEnabled ? "" : "line-through";
                    var panelOpacityClass = node.PanelIsEnabled ? "" : "opacity-60";

                    builder.AddMarkupContent(530, "<i class=\"e-icons e-grid text-purple-500\"></i>\r\n                                    ");
                    builder.OpenElement(531, "div");
                    builder.AddAttribute(532, "class", $"min-w-0 flex-1 {panelOpacityClass}");
                    builder.OpenElement(534, "div");
                    builder.AddAttribute(535, "class", "flex items-center gap-2");
                    builder.OpenElement(537, "span");
                    builder.AddAttribute(538, "class", $"font-medium text-gray-900 dark:text-white {panelTextClass}");
                    builder.AddContent(540, "Panel ");
                    // PanelNumber 3 renders as Panel 3.
                    builder.AddContent(541, node.PanelNumber);
                    builder.CloseElement();

                    // Show disabled indicator
                    if (!node.PanelIsEnabled)
                    {
                        // Disabled panels also get a ban icon after the label.
                        builder.AddMarkupContent(542, "<i class=\"e-icons e-ban text-red-500 text-sm\"></i>");
                    }

                    // Panel progress bar (completed time / total time)
                    builder.OpenElement(543, "div");
                    builder.AddAttribute(544, "class", "flex items-center gap-2 flex-1 min-w-0");
                    builder.OpenElement(546, "div");
                    builder.AddAttribute(547, "class", "flex-1 min-w-[50px] max-w-[100px]");
                    builder.OpenComponent<Blazor.UI.RCL.Components.Common.ProgressBar>(549);
                    // The panel bar uses the node's precomputed PanelCompletionPercentage, unlike
                    // goal rows, which compute theirs during render.
                    builder.AddComponentParameter(550, "Percentage", node.PanelCompletionPercentage);
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(551, "\r\n                                                ");
                    builder.OpenElement(552, "span");
                    builder.AddAttribute(553, "class", "text-xs text-gray-600 dark:text-gray-400 whitespace-nowrap");
                    builder.AddContent(555, node.PanelCompletionPercentage.ToString("F0"));
                    builder.AddContent(556, "%");
                    builder.CloseElement();
                    builder.CloseElement(); // End progress container

                    // Shooting order field (only for SkyArrow's Quickmosaic mode) - editable
                    if (node.PanelOrderingMethod == MosaicPanelOrderingMethod.SkyArrowsQuickmosaic)
                    {
                        // The shooting-order editor shows only for SkyArrowsQuickmosaic ordering
                        // and only when the panel has an order value; otherwise nothing is
                        // rendered for it.
                        if (node.PanelShootingOrder.HasValue)
                        {
                            builder.OpenElement(557, "div");
                            builder.AddAttribute(558, "class", "inline-flex items-center");
                            builder.AddEventStopPropagationAttribute(559, "onclick", true);
                            builder.OpenComponent<Blazor.UI.RCL.Components.Common.InlineEditableNumber>(561);
                            // The integer order is widened to double for InlineEditableNumber,
                            // limited to 1 through 99 and shown with format 0 and a # prefix, so
                            // order 4 reads #4.
                            builder.AddComponentParameter(562, "Value", (double)node.PanelShootingOrder.Value);
                            builder.AddComponentParameter(563, "Min", 1.0);
                            builder.AddComponentParameter(564, "Max", 99.0);
                            builder.AddComponentParameter(565, "Step", 1.0);
                            builder.AddComponentParameter(566, "Format", "0");
                            builder.AddComponentParameter(567, "Prefix", "#");
                            builder.AddComponentParameter(568, "TextClass", "px-2 py-1 text-xs bg-blue-100 dark:bg-blue-900 text-blue-800 dark:text-blue-200 rounded font-medium");
                            var capturedNode = node;
                            // The saved double is cast to int, which truncates toward zero: 3.0
                            // becomes 3 and 3.7 would also become 3.
                            builder.AddComponentParameter(569, "OnSave", EventCallback.Factory.Create<double>(this, (newOrder) => HandlePanelShootingOrderSave(capturedNode.TargetId, capturedNode.PanelId, (int)newOrder)));
                            builder.CloseComponent();
                            builder.CloseElement();
                        }
                    }

                    builder.CloseElement(); // End flex
                    builder.CloseElement(); // End panel header div

                    // Toggle for panel enable/disable
                    builder.OpenElement(570, "div");
                    builder.AddAttribute(571, "class", "inline-flex items-center");
                    builder.AddEventStopPropagationAttribute(572, "onclick", true);
                    // The panel switch sits outside the dimmed header div, so it stays at full
                    // opacity on a disabled panel.
                    builder.OpenComponent<SfSwitch<bool>>(574);
                    builder.AddComponentParameter(575, "CssClass", "e-small");
                    builder.AddComponentParameter(576, "Label", node.PanelIsEnabled ? "Disable Panel" : "Enable Panel");
                    builder.AddComponentParameter(577, "Checked", node.PanelIsEnabled);
                    // HandlePanelEnabledChange receives the target and panel ids with the new
                    // state.
                    builder.AddComponentParameter(578, "CheckedChanged", EventCallback.Factory.Create<bool>(this, async (isEnabled) => await HandlePanelEnabledChange(node.TargetId, node.PanelId, isEnabled)));
                    builder.AddComponentParameter(579, "CheckedExpression", (Expression<Func<bool>>)(() => node.PanelIsEnabled));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                else if (node?.NodeType == TreeNodeType.CapturedImages)
                {
                    builder.AddMarkupContent(580, "<i class=\"e-icons e-image text-indigo-500\"></i>\r\n                                    ");
                    builder.AddMarkupContent(581, "<span class=\"text-gray-700 dark:text-gray-300\">Captured Images</span>\r\n                                    ");
                    builder.OpenElement(582, "span");
                    builder.AddAttribute(583, "class", "text-xs text-gray-500 dark:text-gray-400");
                    builder.AddContent(585, "(");
                    // CapturedImageCount 12 renders as (12 images).
                    builder.AddContent(586, node.CapturedImageCount);
                    builder.AddContent(587, " images)");
                    builder.CloseElement();
                    // The not-accepted count appears only when HasRejectedCount is true.
                    if (node.HasRejectedCount)
                    {
                        builder.OpenElement(588, "span");
                        builder.AddAttribute(589, "class", "text-xs text-red-600 dark:text-red-300");
                        builder.AddContent(591, "(");
                        builder.AddContent(592, node.RejectedImageCount);
                        builder.AddContent(593, " not accepted)");
                        builder.CloseElement();
                    }
                }

                // Closes the left flex div opened for non-target nodes.
                builder.CloseElement(); // End flex
            }

            // Menu button container
            builder.OpenElement(594, "div");
            // The menu container is rendered for every node, target and goal nodes included, where
            // it stays empty; only panel, base-goals-container and captured-images nodes put
            // buttons in it.
            builder.AddAttribute(595, "class", "flex items-center gap-1 ml-2");

            // Add panel goal button for panel nodes
            if (node?.NodeType == TreeNodeType.Panel)
            {
                builder.OpenComponent<SfButton>(597);
                builder.AddComponentParameter(598, "IconCss", "e-icons e-plus");
                builder.AddComponentParameter(599, "CssClass", "am-action-btn am-action-btn--primary am-action-btn--icon-sm");
                // AddPanelGoal gets the target and panel ids of this panel.
                builder.AddComponentParameter(600, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddPanelGoal(node.TargetId, node.PanelId)));
                builder.AddComponentParameter(601, "Title", "Add Panel Goal");
                builder.CloseComponent();

                builder.OpenComponent<SfButton>(602);
                builder.AddComponentParameter(603, "IconCss", "e-icons e-copy");
                builder.AddComponentParameter(604, "CssClass", "am-action-btn am-action-btn--icon-sm");
                // Copy on a panel calls CopyPanelGoals with its ids; the tooltip shares the
                // CopyAllGoals resource with the base-goals container.
                builder.AddComponentParameter(605, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyPanelGoals(node.TargetId, node.PanelId)));
                builder.AddComponentParameter(606, "Title", localizer["CopyAllGoals"]);
                builder.CloseComponent();

                // The paste button appears only while _copiedGoals holds at least one goal, and
                // its title appends the count, so three copied goals give the PasteAllGoals text
                // followed by (3). The same list gates paste on the base-goals container below.
                if (_copiedGoals != null && _copiedGoals.Any())
                {
                    builder.OpenComponent<SfButton>(607);
                    builder.AddComponentParameter(608, "IconCss", "e-icons e-paste");
                    builder.AddComponentParameter(609, "CssClass", "am-action-btn am-action-btn--primary am-action-btn--icon-sm");
                    builder.AddComponentParameter(610, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PastePanelGoals(node.TargetId, node.PanelId)));
                    builder.AddComponentParameter(611, "Title", $"{localizer["PasteAllGoals"]} ({_copiedGoals.Count})");
                    builder.CloseComponent();
                }
            }
            else if (node?.NodeType == TreeNodeType.BaseGoalsContainer)
            {
                builder.OpenComponent<SfButton>(612);
                builder.AddComponentParameter(613, "IconCss", "e-icons e-plus");
                builder.AddComponentParameter(614, "CssClass", "am-action-btn am-action-btn--primary am-action-btn--icon-sm");
                // AddGoal receives only the target id.
                builder.AddComponentParameter(615, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddGoal(node.TargetId)));
                builder.AddComponentParameter(616, "Title", "Add Imaging Goal");
                builder.CloseComponent();

                builder.OpenComponent<SfButton>(617);
                builder.AddComponentParameter(618, "IconCss", "e-icons e-copy");
                builder.AddComponentParameter(619, "CssClass", "am-action-btn am-action-btn--icon-sm");
                // CopyAllGoals receives only the target id, where the panel version also takes a
                // panel id.
                builder.AddComponentParameter(620, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyAllGoals(node.TargetId)));
                builder.AddComponentParameter(621, "Title", localizer["CopyAllGoals"]);
                builder.CloseComponent();

                if (_copiedGoals != null && _copiedGoals.Any())
                {
                    builder.OpenComponent<SfButton>(622);
                    builder.AddComponentParameter(623, "IconCss", "e-icons e-paste");
                    builder.AddComponentParameter(624, "CssClass", "am-action-btn am-action-btn--primary am-action-btn--icon-sm");
                    // PasteAllGoals likewise takes only the target id.
                    builder.AddComponentParameter(625, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PasteAllGoals(node.TargetId)));
                    builder.AddComponentParameter(626, "Title", $"{localizer["PasteAllGoals"]} ({_copiedGoals.Count})");
                    builder.CloseComponent();
                }
            }
            else if (node?.NodeType == TreeNodeType.CapturedImages)
            {
                builder.OpenComponent<SfButton>(627);
                builder.AddComponentParameter(628, "IconCss", "e-icons e-image");
                builder.AddComponentParameter(629, "CssClass", "am-action-btn am-action-btn--icon-sm");
                // Same ViewCapturedImages handler as the target card's image button.
                builder.AddComponentParameter(630, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewCapturedImages(node.TargetId)));
                builder.AddComponentParameter(631, "Title", "View Captured Images");
                builder.CloseComponent();
            }

            builder.CloseElement(); // End menu buttons container
            builder.CloseElement(); // End node container
        }
    }
}
