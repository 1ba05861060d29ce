/*
 * Renders the bug-reports page by hand with RenderTreeBuilder calls rather than Razor markup.
 * BuildRenderTree opens a wrapper div and places a breadcrumb, whose items come from the static
 * BuildBreadcrumbItems fragment. It then adds the panel with Embedded set and appends a style
 * block. Sequence numbers are fixed literals, so Blazor's diff can match frames from one render to
 * the next.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Navigations;

namespace Blazor.UI.RCL.Components.Pages.Settings.Admin
{
    /// <summary>
    /// Standalone admin page for reviewing end-user beta bug reports.
    /// Hosts the <see cref="AdminBugReportsPanel"/> in embedded mode, reachable
    /// as its own route (<c>/admin/bug-reports</c>) and decorated with its own breadcrumb.
    /// Restricted to the Admin Role.
    /// </summary>
    [Route("/admin/bug-reports")]
    [Authorize(Roles = "Admin")]
    public class AdminBugReports : ApplicationComponentBase
    {
        /// <summary>Standard string localizer.</summary>
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // This class is what the style block appended at the end targets, giving the page 20px
            // of padding.
            builder.AddAttribute(1, "class", "admin-detail-page");

            builder.OpenComponent<SfBreadcrumb>(2);
            // The nested fragments use sequence numbers 4–15 and the outer builder resumes at 16,
            // so every literal on the page stays distinct and in source order.
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(breadcrumb =>
            {
                breadcrumb.OpenComponent<BreadcrumbItems>(4);
                breadcrumb.AddAttribute(5, "ChildContent", (RenderFragment)BuildBreadcrumbItems);
                breadcrumb.CloseComponent();
            }));
            builder.CloseComponent();
            // Whitespace-only markup that mirrors source formatting and carries no layout.
            builder.AddMarkupContent(16, "\r\n\r\n    ");

            builder.OpenComponent<AdminBugReportsPanel>(17);
            // Embedded is passed as true; what it changes is decided inside AdminBugReportsPanel.
            builder.AddComponentParameter(18, "Embedded", true);
            builder.CloseComponent();

            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n\r\n");
            // The style block is emitted after the div closes, so it is a sibling of the wrapper
            // rather than a child.
            builder.AddMarkupContent(20,
                "<style>\r\n    .admin-detail-page {\r\n        padding: 20px;\r\n    }\r\n</style>");
        }

        private static void BuildBreadcrumbItems(RenderTreeBuilder items)
        {
            // Home
            items.OpenComponent<BreadcrumbItem>(6);
            // This item has an icon and a Url but no Text, so it is an icon-only link to the site
            // root.
            items.AddComponentParameter(7, "IconCss", "e-icons e-home");
            items.AddComponentParameter(8, "Url", "/");
            items.CloseComponent();
            items.AddMarkupContent(9, "\r\n            ");

            // Admin area
            items.OpenComponent<BreadcrumbItem>(10);
            items.AddComponentParameter(11, "IconCss", "e-icons e-settings");
            items.AddComponentParameter(12, "Url", "/admin");
            items.CloseComponent();
            items.AddMarkupContent(13, "\r\n            ");

            // Current page
            items.OpenComponent<BreadcrumbItem>(14);
            // The last item has Text but no Url, so it marks the current page rather than linking
            // anywhere.
            items.AddComponentParameter(15, "Text", "Beta Bug Reports");
            items.CloseComponent();
        }
    }
}
