using System;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System.Globalization;

namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// Modern progress bar component using Tailwind CSS
/// </summary>
public class ProgressBar : ApplicationComponentBase
{
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; }

    /// <summary>
    /// The completion percentage (0-100)
    /// </summary>
    [Parameter] public double Percentage { get; set; }

    /// <summary>
    /// Whether to show the label inside the bar
    /// </summary>
    [Parameter] public bool ShowLabel { get; set; }

    /// <summary>
    /// Optional label to display inside the bar (nothing is shown if empty)
    /// </summary>
    [Parameter] public string Label { get; set; }

    /// <summary>
    /// Height of the progress bar (default: "h-2" for 8px)
    /// </summary>
    [Parameter] public string Height { get; set; } = "h-2";

    /// <summary>
    /// Width of the progress bar (default: "w-full")
    /// </summary>
    [Parameter] public string Width { get; set; } = "w-full";

    /// <summary>
    /// Additional CSS classes for the label
    /// </summary>
    [Parameter] public string LabelClass { get; set; } = "text-white text-[10px] font-medium px-1";

    /// <summary>
    /// Additional CSS classes for the progress bar fill
    /// </summary>
    [Parameter] public string AdditionalBarClass { get; set; } = "";

    /// <summary>
    /// Gets the container CSS classes for the progress bar
    /// </summary>
    private string ContainerClass => $"bg-gray-200 dark:bg-gray-700 rounded-full border border-gray-300 dark:border-gray-600 overflow-hidden {Height} {Width}";

    /// <summary>
    /// Gets the bar fill CSS classes based on the percentage
    /// </summary>
    private string BarClass
    {
        get
        {
            // The fill colour depends on the raw Percentage, not the clamped width.
            var colorClass = Blazor.UI.RCL.Helpers.ProgressDisplayHelper.GetProgressFillClass(Percentage);

            return $"{colorClass} {Height} rounded-full transition-all duration-300 {(ShowLabel ? "flex items-center justify-center" : "")} {AdditionalBarClass}";
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Formatted with the invariant culture so the CSS width always uses a dot decimal.
        // Example: 45.67 gives "45.7". Values above 100 are clamped to 100, while negative values
        // pass through unchanged.
        var fillWidth = Math.Min(Percentage, 100d).ToString("F1", CultureInfo.InvariantCulture);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", ContainerClass);
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", BarClass);
        builder.AddAttribute(4, "style", $"width: {fillWidth}%");
        // ShowLabel alone shows nothing; a non-empty Label is also needed.
        if (ShowLabel && !string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", LabelClass);
            builder.AddContent(7, Label);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}
