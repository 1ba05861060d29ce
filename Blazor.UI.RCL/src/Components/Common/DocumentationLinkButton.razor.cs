/*
 * Renders a rounded button with a book icon and a text label that opens a documentation URL
 * through the injected launcher service. The click handler skips blank URLs. If launching throws,
 * the handler logs the error and shows an error toast instead of letting the exception escape.
 * Compact and Class only change the CSS class string built for the button.
 */
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// Compact reusable link button that opens a documentation URL.
/// </summary>
public class DocumentationLinkButton : ApplicationComponentBase
{
    [Inject] private ILogger<DocumentationLinkButton> Logger { get; set; } = default!;
    [Inject] private INotificationEventService NotificationService { get; set; } = default!;
    [Inject] private IUrlLauncherService UrlLauncherService { get; set; } = default!;
    [Inject] private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// Defaults to empty, and in that case a click does nothing.
    /// </summary>
    [Parameter][EditorRequired] public string Url { get; set; } = string.Empty;
    [Parameter] public string Label { get; set; } = "Docs";
    [Parameter] public string Tooltip { get; set; } = "Open documentation";
    [Parameter] public bool Compact { get; set; }
    /// <summary>
    /// Extra classes appended after the built-in ones, separated by a space.
    /// </summary>
    [Parameter] public string Class { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", GetButtonClass());
        // Tooltip serves as both the hover title and the accessible name, so changing it changes
        // both.
        builder.AddAttribute(3, "title", Tooltip);
        builder.AddAttribute(4, "aria-label", Tooltip);
        // Wrapping the handler with this component as receiver means Blazor re-renders the button
        // after the click completes.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDocsAsync));
        builder.AddMarkupContent(6, "<svg class=\"h-3.5 w-3.5 shrink-0\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\" stroke-width=\"1.8\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M12 6.253v13m0-13C10.832 5.477 9.246 5 7.5 5 4.963 5 3 6.01 3 7.5v11C3 17.01 4.963 16 7.5 16c1.746 0 3.332.477 4.5 1.253m0-11C13.168 5.477 14.754 5 16.5 5c2.537 0 4.5 1.01 4.5 2.5v11c0-1.49-1.963-2.5-4.5-2.5-1.746 0-3.332.477-4.5 1.253\"></path></svg>\r\n    ");
        builder.OpenElement(7, "span");
        builder.AddContent(8, Label);
        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task OpenDocsAsync()
    {
        // Empty or whitespace-only URLs return before the launcher is called, so no error toast
        // appears for them.
        if (string.IsNullOrWhiteSpace(Url))
        {
            return;
        }

        try
        {
            await UrlLauncherService.OpenUrlAsync(Url);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to open documentation link: {Url}", Url);
            NotificationService.ShowToast(Shared.Model.Common.EToastType.Error, "Unable to open the documentation link.", "Open Docs", 5000);
        }
    }

    private string GetButtonClass()
    {
        // Compact uses smaller padding and 11px text; the two strings otherwise differ only in
        // background opacity.
        var baseClasses = Compact
            ? "inline-flex items-center gap-1.5 rounded-full border border-slate-300/80 dark:border-slate-600 bg-white/85 dark:bg-slate-800/85 px-2.5 py-1 text-[11px] font-medium text-slate-700 dark:text-slate-200 shadow-sm transition-colors hover:border-sky-400 hover:text-sky-600 dark:hover:text-sky-300"
            : "inline-flex items-center gap-1.5 rounded-full border border-slate-300/80 dark:border-slate-600 bg-white/90 dark:bg-slate-800/90 px-3 py-1.5 text-xs font-medium text-slate-700 dark:text-slate-200 shadow-sm transition-colors hover:border-sky-400 hover:text-sky-600 dark:hover:text-sky-300";

        // Example: Class "ml-2" yields the base classes followed by " ml-2"; a blank Class adds
        // nothing.
        return string.IsNullOrWhiteSpace(Class)
            ? baseClasses
            : $"{baseClasses} {Class}";
    }
}
