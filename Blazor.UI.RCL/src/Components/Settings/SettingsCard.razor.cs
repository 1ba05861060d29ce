/*
 * Renders a clickable settings card with an icon, a title and a description, where a click
 * anywhere on the card raises the parent's OnClick callback. All content comes from parameters.
 * Only the icon's CSS classes and the two text strings vary; the layout, hover styling and
 * trailing chevron are fixed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazor.UI.RCL.Services;


namespace Blazor.UI.RCL.Components.Settings;


/// <summary>
/// Reusable card component for settings overview with hover effects.
/// </summary>
public class SettingsCard : ApplicationComponentBase
{
    /// <summary>
    /// Title and Description default to empty strings, so an unset parameter renders an empty
    /// heading or paragraph rather than failing.
    /// </summary>
    [Parameter] public string Title { get; set; } = "";
    [Parameter] public string Description { get; set; } = "";
    /// <summary>
    /// A parent that sets IconCss replaces this default completely; the blue colour classes are
    /// added separately at render time.
    /// </summary>
    [Parameter] public string IconCss { get; set; } = "e-icons e-settings";
    [Parameter] public EventCallback OnClick { get; set; }

    [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bg-gray-50 dark:bg-gray-700/50 rounded-lg p-4 hover:bg-gray-100 dark:hover:bg-gray-700 transition-all duration-200 cursor-pointer border border-gray-200 dark:border-gray-600 hover:border-blue-300 dark:hover:border-blue-500 hover:shadow-md group");
        // The handler sits on the outermost div, so clicks on the icon, the text or the chevron
        // all raise OnClick. When no callback is assigned, a click has no effect.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "flex items-start gap-3");

        // Icon
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "flex-shrink-0 w-10 h-10 rounded-lg bg-blue-100 dark:bg-blue-900/30 flex items-center justify-center group-hover:bg-blue-200 dark:group-hover:bg-blue-800/40 transition-colors");
        builder.OpenElement(7, "i");
        // The colour classes are always appended, so an IconCss of "e-icons e-edit" gives "e-icons
        // e-edit text-blue-600 dark:text-blue-400".
        builder.AddAttribute(8, "class", IconCss + " text-blue-600 dark:text-blue-400");
        builder.CloseElement();
        builder.CloseElement();

        // Text
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "flex-1 min-w-0");
        builder.OpenElement(12, "h4");
        builder.AddAttribute(13, "class", "font-semibold text-gray-900 dark:text-white text-sm mb-1");
        builder.AddContent(14, Title);
        builder.CloseElement();
        builder.OpenElement(16, "p");
        // line-clamp-2 cuts long descriptions to two visible lines. The full text still goes into
        // the markup.
        builder.AddAttribute(17, "class", "text-xs text-gray-500 dark:text-gray-400 line-clamp-2");
        builder.AddContent(18, Description);
        builder.CloseElement();
        builder.CloseElement();

        // Chevron
        builder.AddMarkupContent(20, "<div class=\"flex-shrink-0 text-gray-400 dark:text-gray-500 group-hover:text-blue-500 transition-colors\"><i class=\"e-icons e-chevron-right-double\"></i></div>");

        builder.CloseElement();
        builder.CloseElement();
    }
}
