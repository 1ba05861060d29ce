/*
 * Builds an admin-only diagnostics page by hand in the render tree: a breadcrumb, then a card
 * holding a header with two toggle buttons and one of two embedded panels. BuildRenderTree passes
 * RenderBreadcrumb and RenderContent in as render fragments, and RenderContent calls
 * RenderSectionButton once per button. A click stores the chosen section in the single shared
 * field. The event callback then re-renders the component, which swaps the panel and the button
 * styles. The page's style block is emitted as raw markup after the page element.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.Navigations;

namespace Blazor.UI.RCL.Components.Pages.Settings.Admin;

/// <summary>
/// Diagnostics workspace that combines server error logs with beta issue reports.
/// </summary>
[Route("/admin/diagnostics")]
[Authorize(Roles = "Admin")]
public class AdminDiagnostics : ApplicationComponentBase
{
    /// <summary>
    /// Written as raw markup, so these rules are not scoped to the component. The admin-diagnostics
    /// prefixes keep them from touching other elements. Below 768px the header stacks vertically
    /// and the buttons move to the left.
    /// </summary>
    private const string PageStyles = @"<style>
    .admin-diagnostics-page {
        padding: 20px;
    }

    .admin-diagnostics-shell {
        margin-top: 16px;
    }

    .admin-diagnostics-header {
        display: flex;
        justify-content: space-between;
        align-items: flex-start;
        gap: 20px;
        margin-bottom: 20px;
    }

    .admin-diagnostics-header h2 {
        margin: 0 0 8px;
        font-size: 1.5rem;
        font-weight: 600;
    }

    .admin-diagnostics-header p {
        margin: 0;
        color: var(--text-muted);
    }

    .admin-diagnostics-toggle {
        display: flex;
        flex-wrap: wrap;
        gap: 10px;
        justify-content: flex-end;
    }

    @media (max-width: 768px) {
        .admin-diagnostics-header {
            flex-direction: column;
        }

        .admin-diagnostics-toggle {
            width: 100%;
            justify-content: flex-start;
        }
    }
</style>";

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    /// <summary>
    /// Starts on error logs, so that panel shows on first render. Only SelectSection changes it
    /// afterwards.
    /// </summary>
    private DiagnosticsSection _selectedSection = DiagnosticsSection.ErrorLogs;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "admin-diagnostics-page");
        // The method group fits the RenderFragment delegate. Its frames come from its own
        // fragment, so its sequence numbers start again at 0 without clashing with this method's.
        builder.AddContent(2, (RenderFragment)RenderBreadcrumb);
        builder.OpenComponent<SfCard>(3);
        builder.AddComponentParameter(4, "CssClass", "admin-diagnostics-shell");
        // The card content is a nested fragment, so sequence numbers start again at 0 inside it.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<CardContent>(0);
            card.AddAttribute(1, "ChildContent", (RenderFragment)RenderContent);
            card.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        // Sequence 6 comes after the page div is closed, so the style element sits beside the page
        // rather than inside it.
        builder.AddMarkupContent(6, PageStyles);
    }

    private static void RenderBreadcrumb(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfBreadcrumb>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(breadcrumb =>
        {
            breadcrumb.OpenComponent<BreadcrumbItems>(0);
            breadcrumb.AddAttribute(1, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<BreadcrumbItem>(0);
                items.AddComponentParameter(1, "IconCss", "e-icons e-home");
                items.AddComponentParameter(2, "Url", "/");
                items.CloseComponent();

                items.OpenComponent<BreadcrumbItem>(3);
                items.AddComponentParameter(4, "IconCss", "e-icons e-settings");
                items.AddComponentParameter(5, "Url", "/admin");
                items.CloseComponent();

                items.OpenComponent<BreadcrumbItem>(6);
                items.AddComponentParameter(7, "Text", "Diagnostics");
                items.CloseComponent();
            }));
            breadcrumb.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "admin-diagnostics-header");
        builder.AddMarkupContent(2, "<div><h2>Diagnostics</h2>\r\n<p>Review system errors and beta feedback from one place.</p></div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "admin-diagnostics-toggle");
        builder.AddAttribute(5, "role", "tablist");
        builder.AddAttribute(6, "aria-label", "Diagnostics sections");
        // Sequences 7 and 8 mark separate regions. Numbering restarts inside each region, so both
        // buttons can reuse sequences 0 to 3.
        RenderSectionButton(builder, 7, DiagnosticsSection.ErrorLogs, "Error Logs");
        RenderSectionButton(builder, 8, DiagnosticsSection.BugReports, "Bug Reports");
        builder.CloseElement();
        builder.CloseElement();

        // Exactly one panel is rendered. Switching replaces the component at sequence 9 with a
        // different component type at 11, or back. So the old panel is disposed and a new one is
        // created, and panel state is not kept across switches.
        if (_selectedSection == DiagnosticsSection.ErrorLogs)
        {
            builder.OpenComponent<AdminErrorLogsPanel>(9);
            builder.AddComponentParameter(10, "Embedded", true);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<AdminBugReportsPanel>(11);
            builder.AddComponentParameter(12, "Embedded", true);
            builder.CloseComponent();
        }
    }

    private void RenderSectionButton(RenderTreeBuilder builder, int sequence, DiagnosticsSection section, string label)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfButton>(0);
        // The selected section gets the filled primary style and the other gets the outline style.
        // This is worked out again on every render.
        builder.AddComponentParameter(1, "CssClass", IsSectionSelected(section) ? "e-primary" : "e-outline");
        // The lambda captures this call's section. Because the callback's receiver is this
        // component, it re-renders after SelectSection runs.
        builder.AddComponentParameter(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectSection(section)));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, label)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Calls StateHasChanged nowhere; the re-render comes from the EventCallback that invokes this
    /// method.
    /// </summary>
    private void SelectSection(DiagnosticsSection section)
    {
        _selectedSection = section;
    }

    private bool IsSectionSelected(DiagnosticsSection section) => _selectedSection == section;

    private enum DiagnosticsSection
    {
        ErrorLogs,
        BugReports
    }
}
