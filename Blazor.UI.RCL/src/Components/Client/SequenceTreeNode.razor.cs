/*
 * Renders one row of a sequence tree and, while expanded, renders a SequenceTreeNode for each
 * child, so a whole subtree is drawn by nested instances of this component. Each row shows a
 * chevron for containers with children, a status icon, the name with a tooltip and an optional
 * progress badge, all styled by the node's Status. Expansion is held per instance in _isExpanded.
 * It is taken from the cascading ExpandState whenever that state's Version changes, and it is
 * forced open while the node or any descendant is Running. Clicking the row toggles expansion for
 * containers.
 */
using System.Linq;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Shared.Model.DTO;
using Shared.Model.DTO.Client;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
namespace Blazor.UI.RCL.Components.Client
{
    public class SequenceTreeNode : ApplicationComponentBase
    {
        [Parameter] public SequenceTreeNodeDto Node { get; set; } = new();
        /// <summary>
        /// Supplied by an enclosing SequenceTreeView's CascadingValue; when it is null, the node
        /// starts collapsed and only Running status opens it.
        /// </summary>
        [CascadingParameter] public SequenceTreeView.ExpandState? ExpandState { get; set; }

        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        private bool _isExpanded;
        /// <summary>
        /// -1 cannot match the initial Version of 0, so the first OnParametersSet always adopts the
        /// cascading AllExpanded value.
        /// </summary>
        private int _lastExpandStateVersion = -1;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sequence-node");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex min-w-0 items-start gap-1 px-2 py-1 hover:bg-gray-50 dark:hover:bg-gray-800/50 cursor-pointer " + GetStatusBgClass());
            // Indents 16px per level on top of an 8px base; Level 2 gives 8 + 2 * 16 = 40px.
            builder.AddAttribute(4, "style", $"padding-left: {8 + Node.Level * 16}px");
            // The whole row is clickable; ToggleExpanded ignores clicks on leaves.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleExpanded));

            if (Node.IsContainer && Node.Children.Any())
            {
                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "class", "inline-flex w-4 shrink-0 items-center justify-center text-gray-400");
                builder.OpenComponent<UiIcon>(8);
                builder.AddComponentParameter(9, "Name", _isExpanded ? "chevron-down" : "chevron-right");
                builder.AddComponentParameter(10, "CssClass", "h-3 w-3");
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // An empty spacer of the chevron's width keeps leaf icons and names aligned with
                // their container siblings.
                builder.AddMarkupContent(11, "<span class=\"w-4 shrink-0\"></span>");
            }

            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "inline-flex w-4 shrink-0 items-center justify-center text-center " + GetStatusIconClass());
            builder.AddAttribute(14, "title", Node.Status);
            builder.OpenElement(15, "i");
            builder.AddAttribute(16, "class", "e-icons " + GetStatusIconCss() + " text-[10px]");
            builder.AddAttribute(17, "aria-hidden", "true");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "span");
            // min-w-0 together with flex-1 lets long names wrap inside the row instead of widening
            // it.
            builder.AddAttribute(19, "class", "min-w-0 flex-1 break-words text-xs " + GetStatusTextClass());
            builder.AddAttribute(20, "title", GetTooltip());
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", (Node.Status == SequenceItemStatus.Running ? "font-semibold " : string.Empty) + "break-words whitespace-normal");
            builder.AddContent(23, Node.Name);
            builder.CloseElement();
            builder.CloseElement();

            if (!string.IsNullOrEmpty(Node.Progress))
            {
                builder.OpenElement(24, "span");
                builder.AddAttribute(25, "class", "shrink-0 rounded bg-gray-100 px-1 text-[10px] text-gray-600 dark:bg-gray-700 dark:text-gray-400");
                builder.AddContent(26, Node.Progress);
                builder.CloseElement();
            }

            builder.CloseElement();

            // Children exist only while the node is expanded, so a reopened subtree gets new node
            // instances that rebuild their expansion from ExpandState and Running status.
            if (_isExpanded && Node.Children.Any())
            {
                foreach (var child in Node.Children)
                {
                    builder.OpenComponent<SequenceTreeNode>(27);
                    builder.AddComponentParameter(28, "Node", child);
                    builder.CloseComponent();
                }
            }

            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            // Only apply cascading expand state when its version changes (expand/collapse was triggered).
            // Without this guard, every re-render would revert
            // manually expanded nodes back to the cascading state.
            if (ExpandState != null && ExpandState.Version != _lastExpandStateVersion)
            {
                _lastExpandStateVersion = ExpandState.Version;
                _isExpanded = ExpandState.AllExpanded;
            }

            // Always ensure nodes with Running status are expanded (also on explicit expand/collapse all).
            if (Node.Status == SequenceItemStatus.Running || HasRunningChild(Node))
            {
                // This runs on every parameter set, after the version check, so a running node, or
                // one with a running descendant, reopens even after a manual collapse or Collapse
                // All.
                _isExpanded = true;
            }
        }

        /// <summary>
        /// Depth-first search over descendants only, not the node itself, that returns true at the
        /// first Running one; a Running grandchild makes both its parent and its grandparent
        /// expand.
        /// </summary>
        private bool HasRunningChild(SequenceTreeNodeDto node)
        {
            foreach (var child in node.Children)
            {
                if (child.Status == SequenceItemStatus.Running) return true;
                if (HasRunningChild(child)) return true;
            }
            return false;
        }

        private void ToggleExpanded()
        {
            // Leaves and empty containers have no chevron and keep their current state.
            if (Node.IsContainer && Node.Children.Any())
            {
                _isExpanded = !_isExpanded;
            }
        }

        private string GetStatusIconCss()
        {
            // Statuses not listed fall to the clock icon, which GetStatusIconClass colours amber.
            return Node.Status switch
            {
                SequenceItemStatus.Running => "e-refresh",
                SequenceItemStatus.Completed => "e-check",
                SequenceItemStatus.Pending => "e-chevron-right",
                SequenceItemStatus.Failed => "e-close",
                SequenceItemStatus.Skipped => "e-stop",
                _ => "e-clock"
            };
        }

        private string GetStatusIconClass()
        {
            return Node.Status switch
            {
                SequenceItemStatus.Running => "text-blue-500 animate-pulse",
                SequenceItemStatus.Completed => "text-green-500",
                SequenceItemStatus.Pending => "text-gray-400",
                SequenceItemStatus.Failed => "text-red-500",
                SequenceItemStatus.Skipped => "text-gray-400",
                _ => "text-amber-500"
            };
        }

        private string GetStatusTextClass()
        {
            return Node.Status switch
            {
                SequenceItemStatus.Running => "text-blue-600 dark:text-blue-400",
                SequenceItemStatus.Completed => "text-green-600 dark:text-green-400",
                SequenceItemStatus.Pending => "text-gray-400 dark:text-gray-500",
                SequenceItemStatus.Failed => "text-red-600 dark:text-red-400",
                SequenceItemStatus.Skipped => "text-gray-400 dark:text-gray-500 line-through",
                _ => "text-gray-700 dark:text-gray-300"
            };
        }

        private string GetStatusBgClass()
        {
            return Node.Status == SequenceItemStatus.Running
                ? "bg-blue-50 dark:bg-blue-900/20"
                : "";
        }

        private string GetTooltip()
        {
            // With ItemType "Step", Name "Init" and Progress "2/5" this gives "Step: Init (2/5)";
            // when ItemType is empty or equal to Name, only "Init (2/5)" remains.
            var tooltip = Node.Name;
            if (!string.IsNullOrEmpty(Node.ItemType) && Node.ItemType != Node.Name)
            {
                tooltip = $"{Node.ItemType}: {Node.Name}";
            }
            if (!string.IsNullOrEmpty(Node.Progress))
            {
                tooltip += $" ({Node.Progress})";
            }
            return tooltip;
        }
    }
}
