/*
 * Writes the markup for one scheduler tree node, choosing a layout from the node's Type and
 * writing straight into a Blazor RenderTreeBuilder that the caller supplies. Group headers and
 * panel goal items read counts from EntityData by property name through reflection, so any entity
 * type that has those property names can feed them. Target and collaboration target cards take
 * their numbers from the GetTargetTemplateDisplay tuple. Panel goal results need EntityData to be
 * a TargetInstructionDto before they draw a progress bar and action buttons. The action icons pass
 * their clicks to component methods for opening, duplicating and deleting, and they stop those
 * clicks from bubbling up to the node.
 */
namespace Blazor.UI.RCL.Components.Scheduler;

using System;
using System.Linq;
using Blazor.Model.Enums;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Navigations;
using SfDialog = Syncfusion.Blazor.Popups.SfDialog;
using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;

/// <summary>
/// The node template that ScheduledTargetTreeView.RenderTree.razor.cs held, for tree nodes of another shape
/// (Type, EntityData, Parent). The tree renders its nodes through RenderNode instead.
/// </summary>
public partial class ScheduledTargetTreeView
{
    /// <summary>
    /// Checks context.Type against seven node types in turn. Each branch that matches writes one
    /// root element, closes everything it opened and then returns, so the later checks never run
    /// for that node. A type that matches none of the checks writes nothing. The integer passed
    /// first to every builder call is the sequence number Blazor uses to match frames between
    /// renders, and within a branch these numbers rise from call to call. When editing, keep each
    /// call site's number fixed and keep every OpenElement paired with a CloseElement.
    /// </summary>
    private void RenderNodeTemplate(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3, TreeNodeData context)
    {
                    // This is only a second name for the caller's builder. Every frame goes into
                    // whatever element the caller has open at this point, so each branch must
                    // leave the open and close depth exactly as it found it.
                    Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4 = __builder3;

                // A summary node gets only an orange calendar icon inside a transparent wrapper.
                // No text, counts or handlers are written, so context.Text never appears for this
                // type.
                if (context.Type == TreeNodeType.PlannedActivitiesSummary)
                    {
                        __builder4.OpenElement(217, "div");
                        __builder4.AddAttribute(218, "style", "background-color: transparent;");
                        __builder4.AddMarkupContent(219, "\r\n                            ");
                        __builder4.OpenElement(220, "i");
                        __builder4.AddAttribute(221, "class", "e-icons e-calendar");
                        __builder4.AddAttribute(222, "style", "color: #EA580C;");
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                        return;
                    }

                // A group header is a single grid row. It holds the emblem, then a block with the
                // label, three counters and a filter indicator, then a trailing info badge.
                if (context.Type == TreeNodeType.GroupByTypeHeader)
                    {
                        // GetGroupTemplateDisplay supplies the emblem URL and the label. The label
                        // is used both as the visible heading and as the image alt text.
                        var (emblemUrl, groupLabel) = GetGroupTemplateDisplay(context);
                        // Reflection finds a public property named TargetCount on the runtime type
                        // of EntityData. If EntityData is null or has no such property, the result
                        // is null, and the badge then shows "0". The value is unboxed to int?, so
                        // the property must hold an int or null. A long, for example, would throw
                        // InvalidCastException at this line.
                        var groupTargetCount = (int?)context.EntityData?.GetType().GetProperty("TargetCount")?.GetValue(context.EntityData);
                        // The collaboration target count and the collaborative session count are
                        // read the same way. A missing property gives null here instead of an
                        // error.
                        var groupCollabTargetCount = (int?)context.EntityData?.GetType().GetProperty("CollaborationTargetCount")?.GetValue(context.EntityData);
                        var groupCollaborativeSessionCount = (int?)context.EntityData?.GetType().GetProperty("CollaborativeSessionCount")?.GetValue(context.EntityData);
                        // Filtered is unboxed to bool?, so it must be a bool property. It is only
                        // read to pick the filter icon's tooltip.
                        var groupFiltered = (bool?)context.EntityData?.GetType().GetProperty("Filtered")?.GetValue(context.EntityData);
                        __builder4.OpenElement(224, "div");
                        // The middle grid column is minmax(0,1fr), so the text block can shrink
                        // below its content width and the label's truncate class can take effect.
                        __builder4.AddAttribute(225, "class", "mt-2 grid grid-cols-[auto_minmax(0,1fr)_auto_auto] items-center gap-3 rounded-xl border border-slate-200/80 bg-slate-50/85 px-3 py-2 shadow-sm dark:border-slate-700/70 dark:bg-slate-900/55 dark:shadow-none");
                        // The tooltip keeps only the text before the first '(' and trims it. For
                        // example, "Galaxies (12)" becomes "Galaxies", and text without '(' is
                        // kept whole. A null Text leaves the name empty, giving "Open grouped
                        // targets for ".
                        __builder4.AddAttribute(226, "title", $"Open grouped targets for {context.Text?.Split('(')[0].Trim()}");
                        __builder4.AddMarkupContent(227, "\r\n                            ");
                        __builder4.OpenElement(228, "span");
                        __builder4.AddAttribute(229, "class", "inline-flex items-center justify-center h-10 w-10 shrink-0 overflow-hidden rounded-xl border border-slate-200 bg-white p-0.5 shadow-sm dark:border-slate-700 dark:bg-slate-800");
                        __builder4.AddMarkupContent(230, "\r\n                                ");
                        __builder4.OpenElement(231, "img");
                        // When GetGroupTemplateDisplay returns no emblem URL, the standard logo
                        // image is used instead.
                        __builder4.AddAttribute(232, "src", emblemUrl ?? "/images/standardimages/astromanager_logo.png");
                        __builder4.AddAttribute(233, "alt", groupLabel);
                        __builder4.AddAttribute(234, "class", "max-h-full max-w-full object-contain object-center");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(235, "\r\n                            ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(236, "\r\n                            ");
                        __builder4.OpenElement(237, "div");
                        __builder4.AddAttribute(238, "class", "min-w-0");
                        __builder4.AddMarkupContent(239, "\r\n                                ");
                        __builder4.OpenElement(240, "div");
                        __builder4.AddAttribute(241, "class", "truncate text-[11px] font-semibold uppercase tracking-[0.14em] text-slate-500 dark:text-slate-400");
                        // The label is written with AddContent, which encodes it as text, so any
                        // markup characters in a label appear literally.
                        __builder4.AddContent(242, groupLabel);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(243, "\r\n                                ");
                        __builder4.OpenElement(244, "div");
                        __builder4.AddAttribute(245, "class", "mt-1 flex items-center gap-1 text-xs text-slate-600 dark:text-slate-300");
                        __builder4.AddMarkupContent(246, "\r\n                                    ");
                        __builder4.OpenElement(247, "i");
                        __builder4.AddAttribute(248, "class", "e-icons e-target shrink-0");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(249, "\r\n                                    ");
                        __builder4.OpenElement(250, "span");
                        __builder4.AddAttribute(251, "class", "inline-flex min-w-[1.5rem] justify-center rounded-full border border-slate-300 px-2 py-0.5 text-[11px] font-semibold leading-none text-slate-600 dark:border-slate-600 dark:text-slate-300");
                        __builder4.AddAttribute(252, "title", "Total targets in this category");
                        // A null count prints "0", so a real zero and a missing value look the
                        // same in the badge.
                        __builder4.AddContent(253, groupTargetCount?.ToString() ?? "0");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(254, "\r\n                                    ");
                        __builder4.OpenElement(255, "i");
                        __builder4.AddAttribute(256, "class", "e-icons e-cloudupload shrink-0");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(257, "\r\n                                    ");
                        __builder4.OpenElement(258, "span");
                        __builder4.AddAttribute(259, "class", "inline-flex min-w-[1.5rem] justify-center rounded-full border border-slate-300 px-2 py-0.5 text-[11px] font-semibold leading-none text-slate-600 dark:border-slate-600 dark:text-slate-300");
                        __builder4.AddAttribute(260, "title", "Collaboration targets in this category");
                        __builder4.AddContent(261, groupCollabTargetCount?.ToString() ?? "0");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(262, "\r\n                                    ");
                        __builder4.OpenElement(263, "i");
                        __builder4.AddAttribute(264, "class", "e-icons e-copy shrink-0");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(265, "\r\n                                    ");
                        __builder4.OpenElement(266, "span");
                        __builder4.AddAttribute(267, "class", "inline-flex min-w-[1.5rem] justify-center rounded-full border border-slate-300 px-2 py-0.5 text-[11px] font-semibold leading-none text-slate-600 dark:border-slate-600 dark:text-slate-300");
                        __builder4.AddAttribute(268, "title", "Collaborative sessions in this category");
                        __builder4.AddContent(269, groupCollaborativeSessionCount?.ToString() ?? "0");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(270, "\r\n                                    ");
                        __builder4.OpenElement(271, "i");
                        __builder4.AddAttribute(272, "class", "e-icons e-nightmode prefix-style shrink-0");
                        // The night-mode icon is always drawn and only its tooltip changes. It
                        // reads "Filtered" only when groupFiltered is exactly true. Both false and
                        // null, from a missing property or null EntityData, give "Not filtered".
                        __builder4.AddAttribute(273, "title", groupFiltered == true ? "Filtered" : "Not filtered");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(274, "\r\n                                ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(275, "\r\n                            ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(276, "\r\n                            ");
                        __builder4.OpenElement(277, "span");
                        // The trailing info badge has no handler of its own, so a click on it goes
                        // on to whatever handles clicks for the node.
                        __builder4.AddAttribute(278, "class", "inline-flex h-8 w-8 items-center justify-center rounded-xl border border-slate-200/80 bg-white/85 text-slate-400 dark:border-slate-700 dark:bg-slate-800/80 dark:text-slate-300");
                        __builder4.AddMarkupContent(279, "\r\n                                ");
                        __builder4.OpenElement(280, "i");
                        __builder4.AddAttribute(281, "class", "e-icons e-info");
                        __builder4.AddAttribute(282, "style", "font-size: 18px;");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(283, "\r\n                            ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(284, "\r\n                        ");
                        __builder4.CloseElement();
                        return;
                    }

                // A collaboration target uses the same card layout as a plain target, with cyan
                // borders and background and a fixed trophy image.
                if (context.Type == TreeNodeType.CollaborationTarget)
                    {
                        // The emblem URL is discarded because this card always shows the trophy.
                        // The tuple is deconstructed by position: emblem, completion, sessions,
                        // collaboration targets. Reordering the helper's tuple would silently swap
                        // the displayed values here and in the Target branch.
                        var (_, completionPercent, sessionCount, collabTargetCount) = GetTargetTemplateDisplay(context);
                        __builder4.OpenElement(285, "div");
                        __builder4.AddAttribute(286, "class", "am-tree-node am-tree-node--target am-tree-node--collab mt-2 flex items-center justify-between gap-3 rounded-xl border border-cyan-200/80 bg-cyan-50/80 px-3 py-2 transition dark:border-cyan-800/70 dark:bg-cyan-900/30");
                        // This tooltip uses the same '(' trimming as the group header, under the
                        // prefix "Open shared target".
                        __builder4.AddAttribute(287, "title", $"Open shared target {context.Text?.Split('(')[0].Trim()}");
                        __builder4.AddMarkupContent(288, "\r\n                            ");
                        __builder4.OpenElement(289, "div");
                        __builder4.AddAttribute(290, "class", "flex min-w-0 items-center gap-4");
                        __builder4.AddMarkupContent(291, "\r\n                                ");
                        __builder4.OpenElement(292, "span");
                        __builder4.AddAttribute(293, "class", "inline-flex h-12 w-12 shrink-0 items-center justify-center overflow-hidden rounded-xl border border-cyan-200 bg-white p-0.5 shadow-sm dark:border-cyan-800 dark:bg-slate-900");
                        __builder4.OpenElement(294, "img");
                        // The trophy path is fixed, so every collaboration target shows the same
                        // image whatever its own emblem is.
                        __builder4.AddAttribute(295, "src", "/images/standardimages/trophy.png");
                        __builder4.AddAttribute(296, "alt", "Collaboration Target");
                        __builder4.AddAttribute(297, "class", "h-10 w-10 object-contain object-center opacity-90 dark:opacity-100");
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(300, "\r\n                                ");
                        __builder4.OpenElement(301, "div");
                        __builder4.AddAttribute(302, "class", "min-w-0");
                        __builder4.AddMarkupContent(303, "\r\n                                    ");
                        __builder4.OpenElement(304, "div");
                        __builder4.AddAttribute(305, "class", "am-tree-node__title truncate text-sm font-semibold text-slate-800 dark:text-slate-100");
                        // The title shows the full Text, including any part in parentheses that
                        // the tooltip drops.
                        __builder4.AddContent(306, context.Text);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(307, "\r\n                                    ");
                        __builder4.OpenElement(308, "div");
                        __builder4.AddAttribute(309, "class", "am-tree-node__subtitle mt-1 flex items-center gap-0.5 text-xs text-slate-600 dark:text-slate-300");
                        __builder4.AddMarkupContent(310, "\r\n                                        ");
                        __builder4.OpenElement(311, "span");
                        __builder4.AddAttribute(312, "class", "inline-flex items-center gap-1");
                        __builder4.AddMarkupContent(313, "\r\n                                            ");
                        __builder4.OpenElement(314, "i");
                        __builder4.AddAttribute(315, "class", "e-icons e-completionhalf");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(316, "\r\n                                            ");
                        __builder4.OpenElement(317, "span");
                        __builder4.AddAttribute(318, "class", "font-semibold text-amber-600 dark:text-amber-300");
                        // The percentage and the "%" sign are written as two text frames that
                        // render side by side, for example 42 followed by "%" shows "42%".
                        __builder4.AddContent(319, completionPercent);
                        __builder4.AddContent(320, "%");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(321, "\r\n                                        ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(322, "\r\n                                        ");
                        __builder4.OpenElement(323, "span");
                        __builder4.AddAttribute(324, "class", "inline-flex items-center gap-1");
                        __builder4.AddMarkupContent(325, "\r\n                                            ");
                        __builder4.OpenElement(326, "i");
                        __builder4.AddAttribute(327, "class", "e-icons e-cloudupload");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(328, "\r\n                                            ");
                        __builder4.OpenElement(329, "span");
                        __builder4.AddAttribute(330, "title", "Collaboration targets");
                        // The fourth tuple element goes under the cloud icon with the
                        // "Collaboration targets" tooltip.
                        __builder4.AddContent(331, collabTargetCount);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(332, "\r\n                                        ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(333, "\r\n                                        ");
                        __builder4.OpenElement(334, "span");
                        __builder4.AddAttribute(335, "class", "inline-flex items-center gap-1");
                        __builder4.AddMarkupContent(336, "\r\n                                            ");
                        __builder4.OpenElement(337, "i");
                        __builder4.AddAttribute(338, "class", "e-icons e-copy prefix-style");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(339, "\r\n                                            ");
                        __builder4.OpenElement(340, "span");
                        __builder4.AddAttribute(341, "title", "Collaborative sessions");
                        // The third tuple element goes under the copy icon as the collaborative
                        // session count.
                        __builder4.AddContent(342, sessionCount);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(343, "\r\n                                        ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(344, "\r\n                                    ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(345, "\r\n                                ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(346, "\r\n                            ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(347, "\r\n                        ");
                        __builder4.CloseElement();
                        return;
                    }

                // A plain target card mirrors the collaboration card frame for frame, with slate
                // colours, the emblem from the helper and the "Open target" tooltip. A layout
                // change made in one card usually needs making in the other.
                if (context.Type == TreeNodeType.Target)
                    {
                        var (emblemUrl, completionPercent, sessionCount, collabTargetCount) = GetTargetTemplateDisplay(context);
                        __builder4.OpenElement(348, "div");
                        // This card has the am-tree-node--target class but not the --collab
                        // modifier. That modifier is the only class hook that tells the two card
                        // kinds apart.
                        __builder4.AddAttribute(349, "class", "am-tree-node am-tree-node--target mt-2 flex items-center justify-between gap-3 rounded-xl border border-slate-200/80 bg-slate-50/85 px-3 py-2 transition dark:border-slate-600/80 dark:bg-slate-900/55");
                        __builder4.AddAttribute(350, "title", $"Open target {context.Text?.Split('(')[0].Trim()}");
                        __builder4.AddMarkupContent(351, "\r\n                            ");
                        __builder4.OpenElement(352, "div");
                        __builder4.AddAttribute(353, "class", "flex min-w-0 items-center gap-4");
                        __builder4.AddMarkupContent(354, "\r\n                                ");
                        __builder4.OpenElement(355, "span");
                        __builder4.AddAttribute(356, "class", "inline-flex h-12 w-12 shrink-0 items-center justify-center overflow-hidden rounded-xl border border-slate-200 bg-white p-0.5 shadow-sm dark:border-slate-600 dark:bg-slate-900");
                        __builder4.OpenElement(357, "img");
                        // When the helper returns no emblem URL, a generic target icon is shown
                        // instead.
                        __builder4.AddAttribute(358, "src", emblemUrl ?? "/images/standardimages/target-icon.png");
                        __builder4.AddAttribute(359, "alt", "Target Emblem");
                        __builder4.AddAttribute(360, "class", "h-10 w-10 object-contain object-center opacity-90 dark:opacity-100");
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(363, "\r\n                                ");
                        __builder4.OpenElement(364, "div");
                        __builder4.AddAttribute(365, "class", "min-w-0");
                        __builder4.AddMarkupContent(366, "\r\n                                    ");
                        __builder4.OpenElement(367, "div");
                        __builder4.AddAttribute(368, "class", "am-tree-node__title truncate text-sm font-semibold text-slate-800 dark:text-slate-100");
                        __builder4.AddContent(369, context.Text);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(370, "\r\n                                    ");
                        __builder4.OpenElement(371, "div");
                        __builder4.AddAttribute(372, "class", "am-tree-node__subtitle mt-1 flex items-center gap-0.5 text-xs text-slate-600 dark:text-slate-300");
                        __builder4.AddMarkupContent(373, "\r\n                                        ");
                        __builder4.OpenElement(374, "span");
                        __builder4.AddAttribute(375, "class", "inline-flex items-center gap-1");
                        __builder4.AddMarkupContent(376, "\r\n                                            ");
                        __builder4.OpenElement(377, "i");
                        __builder4.AddAttribute(378, "class", "e-icons e-completionhalf");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(379, "\r\n                                            ");
                        __builder4.OpenElement(380, "span");
                        __builder4.AddAttribute(381, "class", "font-semibold text-amber-600 dark:text-amber-300");
                        __builder4.AddContent(382, completionPercent);
                        __builder4.AddContent(383, "%");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(384, "\r\n                                        ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(385, "\r\n                                        ");
                        __builder4.OpenElement(386, "span");
                        __builder4.AddAttribute(387, "class", "inline-flex items-center gap-1");
                        __builder4.AddMarkupContent(388, "\r\n                                            ");
                        __builder4.OpenElement(389, "i");
                        __builder4.AddAttribute(390, "class", "e-icons e-cloudupload");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(391, "\r\n                                            ");
                        __builder4.OpenElement(392, "span");
                        __builder4.AddAttribute(393, "title", "Collaboration targets");
                        __builder4.AddContent(394, collabTargetCount);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(395, "\r\n                                        ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(396, "\r\n                                        ");
                        __builder4.OpenElement(397, "span");
                        __builder4.AddAttribute(398, "class", "inline-flex items-center gap-1");
                        __builder4.AddMarkupContent(399, "\r\n                                            ");
                        __builder4.OpenElement(400, "i");
                        __builder4.AddAttribute(401, "class", "e-icons e-copy prefix-style");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(402, "\r\n                                            ");
                        __builder4.OpenElement(403, "span");
                        __builder4.AddAttribute(404, "title", "Collaborative sessions");
                        __builder4.AddContent(405, sessionCount);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(406, "\r\n                                        ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(407, "\r\n                                    ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(408, "\r\n                                ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(409, "\r\n                            ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(410, "\r\n                        ");
                        __builder4.CloseElement();
                        return;
                    }

                // A panel goal item is a header row for a panel. It shows a star, the panel's
                // name, repeat and object counters, and edit, duplicate and delete actions.
                if (context.Type == TreeNodeType.PanelGoalItem)
                    {
                        // Only the panel id is taken, and it stays a string. It is turned into a
                        // Guid only inside the edit and duplicate click handlers.
                        var goalPanelId = GetPanelGoalIds(context).PanelId;
                        __builder4.OpenElement(410, "div");
                        __builder4.AddAttribute(411, "class", "am-tree-node am-tree-node--goal mt-1 flex items-start gap-3 py-1 pr-1 transition dark:[&_.am-tree-node__title]:!text-gray-100 dark:[&_.am-tree-node__subtitle]:!text-gray-300");
                        __builder4.AddMarkupContent(412, "\r\n                            ");
                        __builder4.OpenElement(413, "i");
                        __builder4.AddAttribute(414, "class", "e-icons e-star mt-0.5 shrink-0 text-[14px] text-slate-400 dark:text-slate-300");
                        // The inline colour uses !important, so it wins over the slate text colour
                        // classes and the star stays cyan in both light and dark themes.
                        __builder4.AddAttribute(415, "style", "color: #06b6d4 !important; filter: none !important; text-shadow: none !important;");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(416, "\r\n                            ");
                        __builder4.OpenElement(417, "div");
                        __builder4.AddAttribute(418, "class", "min-w-0 flex-1");
                        __builder4.AddMarkupContent(419, "\r\n                                ");
                        __builder4.OpenElement(420, "div");
                        __builder4.AddAttribute(421, "class", "am-tree-node__text am-tree-node__title text-sm text-slate-700 dark:!text-gray-100");
                        // The tooltip appends "(click to edit)" to the text before the first '('.
                        __builder4.AddAttribute(422, "title", $"{context.Text?.Split('(')[0].Trim()} (click to edit)");
                        __builder4.AddMarkupContent(423, "\r\n                                    ");
                        __builder4.AddContent(424, context.Text);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(425, "\r\n                                ");
                        __builder4.OpenElement(426, "div");
                        __builder4.AddAttribute(427, "class", "am-tree-node__subtitle mt-1 flex items-center gap-2 text-xs text-slate-600 dark:!text-gray-300");
                        __builder4.AddMarkupContent(428, "\r\n                                    ");
                        __builder4.OpenElement(429, "span");
                        __builder4.AddAttribute(430, "class", "inline-flex items-center gap-1 rounded-full border border-slate-300 px-2 py-0.5 font-medium text-slate-500 dark:border-gray-600 dark:text-gray-300");
                        __builder4.AddAttribute(431, "title", "Repeat count");
                        __builder4.AddAttribute(432, "style", "border-color: #06b6d4 !important; color: #06b6d4 !important;");
                        __builder4.AddMarkupContent(433, "\r\n                                        ");
                        __builder4.OpenElement(434, "i");
                        __builder4.AddAttribute(435, "class", "e-icons e-playbackrate");
                        __builder4.AddAttribute(436, "style", "color: #06b6d4 !important;");
                        __builder4.CloseElement();
                        __builder4.AddContent(437, " ");
                        // TargetRepeatCount is read by reflection and rendered through the value's
                        // own ToString. There is no cast, so any property type works. A null
                        // EntityData, a missing property or a null value all show "0".
                        __builder4.AddContent(438, context.EntityData?.GetType().GetProperty("TargetRepeatCount")?.GetValue(context.EntityData) ?? "0");
                        __builder4.AddMarkupContent(439, "\r\n                                    ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(440, "\r\n                                    ");
                        __builder4.OpenElement(441, "span");
                        __builder4.AddAttribute(442, "class", "inline-flex items-center gap-1 rounded-full border border-slate-300 px-2 py-0.5 font-medium text-slate-500 dark:border-gray-600 dark:text-gray-300");
                        __builder4.AddAttribute(443, "title", "Deep sky objects");
                        __builder4.AddAttribute(444, "style", "border-color: #06b6d4 !important; color: #06b6d4 !important;");
                        __builder4.AddMarkupContent(445, "\r\n                                        ");
                        __builder4.OpenElement(446, "i");
                        __builder4.AddAttribute(447, "class", "e-icons e-globe");
                        __builder4.AddAttribute(448, "style", "color: #06b6d4 !important;");
                        __builder4.CloseElement();
                        __builder4.AddContent(449, " ");
                        // NumberofObjects is looked up by exact name. GetProperty(string) is
                        // case-sensitive, so the lower-case "of" must match the entity's property
                        // exactly or the badge falls back to "0".
                        __builder4.AddContent(450, context.EntityData?.GetType().GetProperty("NumberofObjects")?.GetValue(context.EntityData) ?? "0");
                        __builder4.AddMarkupContent(451, "\r\n                                    ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(452, "\r\n                                ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(453, " \r\n                            ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(454, "\r\n                            ");
                        __builder4.OpenElement(455, "div");
                        __builder4.AddAttribute(456, "class", "am-tree-node__actions ml-2 flex shrink-0 items-center gap-1");
                        __builder4.AddMarkupContent(457, "\r\n                                ");
                        __builder4.OpenElement(458, "span");
                        __builder4.AddAttribute(459, "class", "am-tree-node-action");
                        // With role button and tabindex 0, the span is announced as a button and
                        // can be reached with the Tab key.
                        __builder4.AddAttribute(460, "role", "button");
                        __builder4.AddAttribute(461, "tabindex", "0");
                        __builder4.AddAttribute(462, "title", "Edit Panel");
                        // The lambda captures goalPanelId, and Guid.Parse runs only when the icon
                        // is clicked. Rendering therefore succeeds whatever the string holds. A
                        // null or non-GUID id throws from Guid.Parse inside the click handler
                        // instead.
                        __builder4.AddAttribute(463, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenPanelDialog(Guid.Parse(goalPanelId!))));
                        // Stopping propagation keeps this click from bubbling to the node's
                        // enclosing elements. As a result, pressing the action does not also count
                        // as clicking the node row.
                        __builder4.AddEventStopPropagationAttribute(464, "onclick", true);
                        __builder4.AddContent(465, "\r\n                                    ");
                        __builder4.OpenElement(466, "i");
                        __builder4.AddAttribute(467, "class", "e-icons e-edit");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(468, "\r\n                                ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(469, "\r\n                                ");
                        __builder4.OpenElement(470, "span");
                        __builder4.AddAttribute(471, "class", "am-tree-node-action");
                        __builder4.AddAttribute(472, "role", "button");
                        __builder4.AddAttribute(473, "tabindex", "0");
                        __builder4.AddAttribute(474, "title", "Duplicate Panel");
                        // Duplicate parses the same captured panel id at click time, just as edit
                        // does.
                        __builder4.AddAttribute(475, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DuplicatePanelGoals(Guid.Parse(goalPanelId!))));
                        __builder4.AddEventStopPropagationAttribute(476, "onclick", true);
                        __builder4.AddContent(477, "\r\n                                    ");
                        __builder4.OpenElement(478, "i");
                        __builder4.AddAttribute(479, "class", "e-icons e-copy");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(480, "\r\n                                ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(481, "\r\n                                ");
                        __builder4.OpenElement(482, "span");
                        __builder4.AddAttribute(483, "class", "am-tree-node-action am-tree-node-action--danger");
                        __builder4.AddAttribute(484, "role", "button");
                        __builder4.AddAttribute(485, "tabindex", "0");
                        __builder4.AddAttribute(486, "title", "Delete Panel Goals");
                        // Delete sends the raw panel id string, unparsed, with the kind "panel".
                        // The component then records what is to be deleted instead of deleting it
                        // at this point.
                        __builder4.AddAttribute(487, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SetGoalDeleteTarget("panel", goalPanelId)));
                        __builder4.AddEventStopPropagationAttribute(488, "onclick", true);
                        __builder4.OpenElement(489, "i");
                        __builder4.AddAttribute(490, "class", "e-icons e-trash");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(491, "\r\n                                ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(492, "\r\n                            ");
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(493, "\r\n                        ");
                        __builder4.CloseElement();
                        return;
                    }

                // A panel goal result draws its detailed card only when EntityData is a
                // TargetInstructionDto. Null or any other type falls through to the plain row
                // further down.
                if (context.Type == TreeNodeType.PanelGoalResult)
                    {
                        // GetPanelGoalIds is called once. Only the panel id is used, and only by
                        // the details button.
                        var goalIds = GetPanelGoalIds(context);
                        var goalPanelId = goalIds.PanelId;
                        var instruction = context.EntityData as TargetInstructionDto;
                        if (instruction != null)
                        {
                            // The completion percent feeds both the "% Complete" text and the bar
                            // width. The exposure summary string is shown next to the schedule
                            // icon.
                            var goalCompletionPercent = GetGoalCompletionPercent(instruction);
                            var goalExposureSummary = GetGoalExposureSummary(instruction);
                            // The track is fixed at 130px. The fill is 130 × percent / 100,
                            // clamped to between 0 and 130. For example, 42 gives 54.6px, 150
                            // gives 130px and -10 gives 0px.
                            const double progressBarTrackWidth = 130d;
                            var goalProgressWidth = Math.Max(0, Math.Min(progressBarTrackWidth, progressBarTrackWidth * goalCompletionPercent / 100d));
                            // The accent colour cycles on PanelOrderIndex % 4. Index 5 gives
                            // remainder 1 (emerald), 6 gives 2 (amber) and 7 gives 3 (slate),
                            // while 4 or 0 fall to cyan. In C#, negative indices give negative
                            // remainders such as -1, which also land on the cyan default.
                            var goalAccentClass = (instruction.PanelOrderIndex % 4) switch
                        {
                            1 => "bg-emerald-500",
                            2 => "bg-amber-500",
                            3 => "bg-slate-500",
                            _ => "bg-cyan-500"
                        };
                            __builder4.OpenElement(494, "div");
                            // The root class list is built by concatenation with a space on each
                            // side of the accent class. The same accent class is used again on the
                            // bar fill, so the bar and the card share one colour key.
                            __builder4.AddAttribute(495, "class", "am-tree-node am-tree-node--goal mt-1 flex cursor-pointer items-start gap-3 rounded-r-xl border-l-4 py-2 pr-3"  + " " + (goalAccentClass) + " bg-gray-50 shadow-sm dark:!bg-gray-800 dark:[&_.am-tree-node__title]:!text-gray-100 dark:[&_.am-tree-node__subtitle]:!text-gray-300 dark:[&_.am-tree-node__text]:!text-gray-200");
                            // The edit tooltip sits on the whole card root, not just the title.
                            __builder4.AddAttribute(496, "title", $"{context.Text?.Split('(')[0].Trim()} (click to edit)");
                            __builder4.AddMarkupContent(497, "\r\n                            ");
                            __builder4.OpenElement(498, "i");
                            __builder4.AddAttribute(499, "class", "e-icons e-star mt-0.5 shrink-0 text-[14px] text-slate-400 dark:text-slate-300");
                            __builder4.AddAttribute(500, "style", "color: #06b6d4 !important; filter: none !important; text-shadow: none !important;");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(501, "\r\n                            ");
                            __builder4.OpenElement(502, "div");
                            __builder4.AddAttribute(503, "class", "min-w-0 flex-1");
                            __builder4.AddMarkupContent(504, "\r\n                                ");
                            __builder4.OpenElement(505, "div");
                            __builder4.AddAttribute(506, "class", "am-tree-node__text am-tree-node__title text-sm text-slate-700 dark:!text-gray-100");
                            __builder4.AddMarkupContent(507, "\r\n                                    ");
                            // The full Text is written first. The percent and exposure line and
                            // the bar then follow inside the same title div, nested within it
                            // rather than beside it.
                            __builder4.AddContent(508, context.Text);
                            __builder4.AddMarkupContent(509, "\r\n                                    ");
                            __builder4.OpenElement(510, "div");
                            __builder4.AddAttribute(511, "class", "mt-2 flex flex-wrap items-center gap-2 text-[11px] font-medium text-slate-500 dark:text-slate-300");
                            __builder4.AddMarkupContent(512, "\r\n                                        ");
                            __builder4.OpenElement(513, "span");
                            __builder4.AddAttribute(514, "class", "text-amber-600 dark:text-amber-300");
                            // With a percent of 42, this span shows "42% Complete".
                            __builder4.AddContent(515, goalCompletionPercent);
                            __builder4.AddContent(516, "% Complete");
                            __builder4.CloseElement();
                            __builder4.AddContent(517, " ");
                            __builder4.OpenElement(518, "i");
                            __builder4.AddAttribute(519, "class", "e-icons e-dash");
                            __builder4.CloseElement();
                            __builder4.AddContent(520, " ");
                            __builder4.OpenElement(521, "span");
                            __builder4.AddAttribute(522, "class", "inline-flex items-center gap-1");
                            // The schedule span's tooltip is fixed text. The visible value is
                            // whatever GetGoalExposureSummary returned for this instruction.
                            __builder4.AddAttribute(523, "title", "Capture exposures expected for this panel");
                            __builder4.AddMarkupContent(524, "\r\n                                            ");
                            __builder4.OpenElement(525, "i");
                            __builder4.AddAttribute(526, "class", "e-icons e-schedule");
                            __builder4.CloseElement();
                            __builder4.AddContent(527, " ");
                            __builder4.AddContent(528, goalExposureSummary);
                            __builder4.AddMarkupContent(529, "\r\n                                        ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(530, "\r\n                                    ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(531, "\r\n                                    ");
                            __builder4.OpenElement(532, "div");
                            __builder4.AddAttribute(533, "class", "mt-2 flex items-center gap-2");
                            __builder4.AddMarkupContent(534, "\r\n                                        ");
                            __builder4.OpenElement(535, "div");
                            __builder4.AddAttribute(536, "class", "h-1.5 overflow-hidden rounded-full bg-slate-200 dark:bg-slate-700");
                            // The track width comes from the same constant used in the fill
                            // calculation, so the clamp always matches the drawn track.
                            __builder4.AddAttribute(537, "style", $"width: {progressBarTrackWidth}px;");
                            __builder4.OpenElement(538, "div");
                            __builder4.AddAttribute(539, "class", "h-full rounded-full " + goalAccentClass);
                            // The width is formatted with the invariant culture and "0.##", giving
                            // a dot and at most two decimals, for example 54.6 becomes "54.6px"
                            // and 43.3333 becomes "43.33px". Default formatting in a comma-decimal
                            // culture would give "54,6px", which CSS does not accept.
                            __builder4.AddAttribute(540, "style", $"width: {goalProgressWidth.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)}px;");
                            __builder4.CloseElement();
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(543, "\r\n                                    ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(545, "\r\n                                ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(546, "\r\n                            ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(547, " \r\n                            ");
                            __builder4.OpenElement(548, "div");
                            __builder4.AddAttribute(549, "class", "am-tree-node__actions ml-2 flex shrink-0 items-center gap-1 self-start pt-0.5");
                            __builder4.AddMarkupContent(550, "\r\n                                ");
                            __builder4.OpenElement(551, "span");
                            __builder4.AddAttribute(552, "class", "am-tree-node-action");
                            __builder4.AddAttribute(553, "role", "button");
                            __builder4.AddAttribute(554, "tabindex", "0");
                            __builder4.AddAttribute(555, "title", "Panel Details");
                            // Details receives the panel id as a string, with no parsing, so this
                            // button cannot fail at a Guid conversion.
                            __builder4.AddAttribute(556, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenPanelMosaicDetails(goalPanelId)));
                            __builder4.AddEventStopPropagationAttribute(557, "onclick", true);
                            __builder4.AddContent(558, "\r\n                                    ");
                            __builder4.OpenElement(559, "i");
                            __builder4.AddAttribute(560, "class", "e-icons e-info");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(561, "\r\n                                ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(562, "\r\n                                ");
                            __builder4.OpenElement(563, "span");
                            __builder4.AddAttribute(564, "class", "am-tree-node-action");
                            __builder4.AddAttribute(565, "role", "button");
                            __builder4.AddAttribute(566, "tabindex", "0");
                            __builder4.AddAttribute(567, "title", "Edit Goal");
                            // The lambda captures the instruction from this render and reads its
                            // Id when the icon is clicked.
                            __builder4.AddAttribute(568, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnEditGoalRequested(instruction.Id)));
                            __builder4.AddEventStopPropagationAttribute(569, "onclick", true);
                            __builder4.AddContent(570, "\r\n                                    ");
                            __builder4.OpenElement(571, "i");
                            __builder4.AddAttribute(572, "class", "e-icons e-edit");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(573, "\r\n                                ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(574, "\r\n                                ");
                            __builder4.OpenElement(575, "span");
                            __builder4.AddAttribute(576, "class", "am-tree-node-action");
                            __builder4.AddAttribute(577, "role", "button");
                            __builder4.AddAttribute(578, "tabindex", "0");
                            __builder4.AddAttribute(579, "title", "Duplicate Goal");
                            // Duplicate acts on this single goal's Id. The panel-level duplicate
                            // above takes a parsed panel id instead.
                            __builder4.AddAttribute(580, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DuplicateGoal(instruction.Id)));
                            __builder4.AddEventStopPropagationAttribute(581, "onclick", true);
                            __builder4.AddContent(582, "\r\n                                    ");
                            __builder4.OpenElement(583, "i");
                            __builder4.AddAttribute(584, "class", "e-icons e-copy");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(585, "\r\n                                ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(586, "\r\n                                ");
                            __builder4.OpenElement(587, "span");
                            __builder4.AddAttribute(588, "class", "am-tree-node-action am-tree-node-action--danger");
                            __builder4.AddAttribute(589, "role", "button");
                            __builder4.AddAttribute(590, "tabindex", "0");
                            __builder4.AddAttribute(591, "title", "Delete Goal");
                            // Goal delete passes the kind "goal", null for the panel id and the
                            // goal's Id as the third argument. Panel delete passes only a panel
                            // id, which lets SetGoalDeleteTarget tell the two cases apart.
                            __builder4.AddAttribute(592, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SetGoalDeleteTarget("goal", null, instruction.Id)));
                            __builder4.AddEventStopPropagationAttribute(593, "onclick", true);
                            __builder4.OpenElement(594, "i");
                            __builder4.AddAttribute(595, "class", "e-icons e-trash");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(596, "\r\n                                ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(597, "\r\n                            ");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(598, "\r\n                        ");
                            __builder4.CloseElement();
                            return;
                        }
                        else
                        {
                            // The fallback row shows a small star and the full Text only. It has
                            // no progress bar, counts or action buttons.
                            __builder4.OpenElement(600, "div");
                            __builder4.AddAttribute(601, "class", "flex items-center gap-2");
                            __builder4.AddMarkupContent(602, "\r\n                            ");
                            __builder4.OpenElement(603, "i");
                            __builder4.AddAttribute(604, "class", "e-icons e-star text-xs shrink-0");
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(605, "\r\n                            ");
                            __builder4.OpenElement(606, "span");
                            __builder4.AddContent(607, context.Text);
                            __builder4.CloseElement();
                            __builder4.AddMarkupContent(608, "\r\n                        ");
                            __builder4.CloseElement();
                        }
                        // This one return covers both the detailed card and the fallback row.
                        return;
                    }

                // A grouped-by-type node is drawn as an inline span rather than a card. It shows
                // the name before the first '(', then the parent's text and an amber comment icon.
                if (context.Type == TreeNodeType.TargetsGroupedByType)
                    {
                        __builder4.OpenElement(609, "span");
                        __builder4.AddAttribute(610, "class", "flex items-center gap-2");
                        __builder4.AddMarkupContent(611, "\r\n                            ");
                        __builder4.OpenElement(612, "span");
                        __builder4.AddAttribute(613, "class", "font-semibold text-slate-800 dark:text-slate-100");
                        // Unlike the card tooltips, the visible name here is trimmed at '('. For
                        // example, "Nebulae (4)" shows as "Nebulae".
                        __builder4.AddContent(614, context.Text?.Split('(')[0].Trim());
                        __builder4.CloseElement();
                        __builder4.OpenElement(615, "span");
                        __builder4.AddAttribute(616, "class", "inline-flex items-center gap-1 text-sm font-medium text-gray-900 dark:text-gray-100");
                        // The parent's full Text is shown, including any part in parentheses. A
                        // null Parent writes no text but still draws the icon.
                        __builder4.AddContent(617, context.Parent?.Text);
                        __builder4.OpenElement(618, "i");
                        __builder4.AddAttribute(619, "class", "e-icons e-comment-add text-amber-600");
                        __builder4.AddAttribute(620, "style", "font-size: 16px !important;");
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(621, "\r\n                        ");
                        __builder4.CloseElement();
                        // This is the last type handled. Any other node type reaches the end of
                        // the method with no frames written.
                        return;
                    }
    }
}
