/*
 * Shows a dashboard card with one fact from the injected facts service. The fact is fetched once
 * when the component initializes and kept in a field. The render method then draws a tinted box
 * with an icon, a heading localized at render time, and the stored fact text.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.RCL.Components.Dashboard;

public class AstroFactWidget : ApplicationComponentBase
{
    [Inject]
    private Blazor.Services.AstroFacts.IAstroFactsService FactsService { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    private string _currentFact = "";

    /// <summary>
    /// This runs once per component instance, so the fact stays the same across re-renders until a
    /// new instance is created.
    /// </summary>
    protected override void OnInitialized()
    {
        _currentFact = FactsService.GetFactOfTheDay();
    }

    /// <summary>
    /// The sequence numbers 0–12 are fixed per call site so the renderer can match elements between
    /// renders. New elements need their own unique, increasing numbers.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "bg-gradient-to-r from-indigo-500/10 to-purple-500/10 dark:from-indigo-900/30 dark:to-purple-900/30 rounded-lg border border-indigo-200 dark:border-indigo-800 p-4 h-full");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "flex items-start gap-3");
        __builder.AddMarkupContent(4, "<div class=\"shrink-0 text-indigo-500 dark:text-indigo-300\" aria-hidden=\"true\"><svg class=\"h-7 w-7\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.8\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M9 18h6\"></path>\n                <path d=\"M10 22h4\"></path>\n                <path d=\"M8.5 14.5c-1.3-1-2-2.5-2-4.2A5.5 5.5 0 0 1 12 4.8a5.5 5.5 0 0 1 5.5 5.5c0 1.7-.8 3.3-2.1 4.3-.8.6-1.4 1.5-1.4 2.4h-4c0-1-.6-1.9-1.5-2.5Z\"></path></svg></div>\n        ");
        __builder.OpenElement(5, "div");
        __builder.OpenElement(6, "h4");
        __builder.AddAttribute(7, "class", "text-sm font-semibold text-indigo-700 dark:text-indigo-300 mb-1");
        __builder.AddContent(8, localizer["AstroFact"]);
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\n            ");
        __builder.OpenElement(10, "p");
        __builder.AddAttribute(11, "class", "text-sm text-gray-700 dark:text-gray-300 leading-relaxed");
        // AddContent inserts the fact as plain text, not as markup.
        __builder.AddContent(12, _currentFact);
        __builder.CloseElement();
        // These three closes end the inner div, then the flex row, then the outer card. Each one
        // must pair with an earlier OpenElement in order.
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
