/*
 * Renders the deep sky objects list page at /objects-list. The browser tab title and the toolbar
 * heading both come from the localized resource key DeepSkyObjects. A compact documentation link
 * button sits in the toolbar actions, and the DeepSkyObjectsSearch component is hosted beneath the
 * toolbar. The only input is the optional filterId query-string value, which is bound to FilterId
 * and passed unchanged to the child as FilterIdFromUrl, so the child decides what a missing or
 * present filter id means.
 */
using System;

using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Search;

[Route("/objects-list")]
public class DeepSkyObjectsSearchPage : ApplicationComponentBase
{
    /// <summary>
    /// Filled from the query-string key filterId when the page is navigated to; with no such key it
    /// stays null, so /objects-list gives null and a filterId holding a Guid gives that Guid.
    /// </summary>
    [SupplyParameterFromQuery(Name = "filterId")]
    public Guid? FilterId { get; set; }
    /// <summary>
    /// Supplies the text for both the page title and the h2 heading, which are looked up under the
    /// same key.
    /// </summary>
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // PageTitle sets the document title from its child content and renders no visible markup
        // here.
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddContent(2, (string)(localizer["DeepSkyObjects"]));
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\n\n");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "am-settings-shell am-settings-surface");
        __builder.OpenElement(6, "section");
        __builder.AddAttribute(7, "class", "am-card am-card--soft am-settings-toolbar");
        __builder.OpenElement(8, "div");
        __builder.AddAttribute(9, "class", "am-settings-toolbar__heading");
        __builder.OpenElement(10, "h2");
        __builder.AddAttribute(11, "class", "am-settings-toolbar__title");
        __builder.AddContent(12, (string)(localizer["DeepSkyObjects"]));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\n        ");
        __builder.OpenElement(14, "div");
        __builder.AddAttribute(15, "class", "am-settings-toolbar__actions");
        __builder.OpenComponent<Blazor.UI.RCL.Components.Common.DocumentationLinkButton>(16);
        __builder.AddComponentParameter(17, "Url", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("https://docs.stargazer.example/web-app/dso-database/"));
        __builder.AddComponentParameter(18, "Tooltip", (object)"Open Deep Sky Objects documentation");
        __builder.AddComponentParameter(19, "Compact", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>((bool)true));
        __builder.AddComponentParameter(20, "Class", (object)"hidden md:inline-flex");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(21, "\n\n    ");
        __builder.OpenElement(22, "div");
        __builder.AddAttribute(23, "class", "mt-4");
        __builder.OpenComponent<Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Search.DeepSkyObjectsSearch>(24);
        // Passes the query value through as a nullable Guid, so a null here reaches the child
        // unchanged.
        __builder.AddComponentParameter(25, "FilterIdFromUrl", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Guid>>((System.Nullable<System.Guid>)(FilterId)));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
