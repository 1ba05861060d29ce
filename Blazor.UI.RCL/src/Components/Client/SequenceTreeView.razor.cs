/*
 * Renders a sequence tree: a header with the sequence name, a Running badge, a completed/total
 * counter and Expand All / Collapse All buttons, followed by a SequenceTreeNode for each root
 * node. Expansion is coordinated through one ExpandState instance, which a CascadingValue passes
 * down to the nodes. The buttons change that instance in place and bump its Version. Each node
 * compares the Version with the last one it applied to decide whether to overwrite its own
 * expansion. When Tree is null or has no root nodes, only a placeholder message is shown.
 */
using System.Linq;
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
    public class SequenceTreeView : ApplicationComponentBase
    {
        [Parameter] public SequenceTreeDto? Tree { get; set; }
        /// <summary>
        /// When true, the node list is capped in height and scrolls on its own; see
        /// GetTreeContainerClass.
        /// </summary>
        [Parameter] public bool UseInternalScroll { get; set; } = true;

        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        /// <summary>
        /// One shared instance for the component's lifetime; because it starts with AllExpanded
        /// true and Version 0, nodes are expanded on first render.
        /// </summary>
        private ExpandState _expandState = new() { AllExpanded = true };

        /// <summary>
        /// Version works as a change counter rather than a value: nodes reapply AllExpanded only
        /// when it differs from the Version they last saw, so pressing Expand All twice still
        /// reopens nodes collapsed by hand in between.
        /// </summary>
        public class ExpandState
        {
            public int Version { get; set; }
            public bool AllExpanded { get; set; }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sequence-tree");

            if (Tree == null || !Tree.RootNodes.Any())
            {
                builder.AddMarkupContent(2, "<div class=\"text-xs text-gray-500 dark:text-gray-400 italic py-2\">\r\n            No sequence loaded or unable to read sequence structure\r\n        </div>");
            }
            else
            {
                // This local is captured so that the ChildContent lambda uses the tree checked
                // above.
                var tree = Tree;

                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "mb-2 flex flex-wrap items-start gap-2 text-xs");

                builder.OpenElement(5, "span");
                builder.AddAttribute(6, "class", "min-w-0 break-words font-medium text-gray-700 dark:text-gray-300");
                builder.AddContent(7, tree.SequenceName);
                builder.CloseElement();

                if (tree.IsRunning)
                {
                    builder.AddMarkupContent(8, "<span class=\"px-1.5 py-0.5 bg-green-100 dark:bg-green-900/30 text-green-700 dark:text-green-300 rounded text-[10px]\">Running</span>");
                }

                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "shrink-0 text-[10px] text-gray-500");
                // Together with the next two lines this renders, for example, "3/10" for 3
                // completed of 10 total items.
                builder.AddContent(11, tree.CompletedItems);
                builder.AddContent(12, "/");
                builder.AddContent(13, tree.TotalItems);
                builder.CloseElement();

                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "ml-auto flex shrink-0 items-center gap-1");

                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "class", "p-1 text-gray-400 hover:text-gray-600 dark:hover:text-gray-200 rounded transition-colors");
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExpandAll));
                builder.AddAttribute(19, "title", "Expand All");
                builder.AddMarkupContent(20, "<svg class=\"w-3.5 h-3.5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M4 8V4m0 0h4M4 4l5 5m11-1V4m0 0h-4m4 0l-5 5M4 16v4m0 0h4m-4 0l5-5m11 5l-5-5m5 5v-4m0 4h-4\"></path></svg>");
                builder.CloseElement();

                builder.OpenElement(21, "button");
                builder.AddAttribute(22, "class", "p-1 text-gray-400 hover:text-gray-600 dark:hover:text-gray-200 rounded transition-colors");
                builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CollapseAll));
                builder.AddAttribute(24, "title", "Collapse All");
                builder.AddMarkupContent(25, "<svg class=\"w-3.5 h-3.5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9 9V4.5M9 9H4.5M9 9L3.75 3.75M9 15v4.5M9 15H4.5M9 15l-5.25 5.25M15 9h4.5M15 9V4.5M15 9l5.25-5.25M15 15h4.5M15 15v4.5m0-4.5l5.25 5.25\"></path></svg>");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                // The CascadingValue makes _expandState available to the root nodes and to the
                // child nodes they render in turn, since all of them are descendants.
                builder.OpenComponent<CascadingValue<ExpandState>>(26);
                builder.AddComponentParameter(27, "Value", _expandState);
                builder.AddComponentParameter(28, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.OpenElement(29, "div");
                    childBuilder.AddAttribute(30, "class", GetTreeContainerClass());
                    foreach (var node in tree.RootNodes)
                    {
                        childBuilder.OpenComponent<SequenceTreeNode>(31);
                        childBuilder.AddComponentParameter(32, "Node", node);
                        childBuilder.CloseComponent();
                    }
                    childBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        private string GetTreeContainerClass()
        {
            // max-h-64 with overflow-y-auto gives the inner scroll; without it the list grows to
            // its full height.
            return UseInternalScroll
                ? "min-w-0 overflow-hidden rounded border border-gray-200 dark:border-gray-700 max-h-64 overflow-y-auto"
                : "min-w-0 overflow-hidden rounded border border-gray-200 dark:border-gray-700";
        }

        private void ExpandAll()
        {
            // Both fields are set before the event callback re-renders the component; nodes then
            // see a new Version and take AllExpanded = true.
            _expandState.Version++;
            _expandState.AllExpanded = true;
        }

        private void CollapseAll()
        {
            // Each rendered node becomes collapsed, except those that are Running or have a
            // Running descendant, which OnParametersSet keeps open.
            _expandState.Version++;
            _expandState.AllExpanded = false;
        }
    }
}
