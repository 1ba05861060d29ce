// Stand-in for the Syncfusion.Blazor package, which no registry serves: the ProgressBar namespace.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.ProgressBar;

public enum ProgressType { Linear, Circular }
public enum CornerType { Auto, Round, Square }

/// <summary>A bar filled to Value percent, with the percentage shown when asked.</summary>
public class SfProgressBar : SfBaseComponent
{
    [Parameter] public CornerType CornerRadius { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public string? ProgressColor { get; set; }
    [Parameter] public bool ShowProgressValue { get; set; }
    [Parameter] public string? TrackColor { get; set; }
    /// <summary>
    /// Type is ignored, so Circular still draws a straight bar here, whereas Syncfusion draws a
    /// ring.
    /// </summary>
    [Parameter] public ProgressType Type { get; set; }
    [Parameter] public double Value { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var percent = Math.Clamp(Value, 0, 100);
        var height = string.IsNullOrEmpty(Height) ? "8px" : Height.All(c => char.IsDigit(c) || c == '.') ? Height + "px" : Height;
        var radius = CornerRadius == CornerType.Round ? "border-radius:999px;" : "";
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", JoinClass("e-progressbar", null));
        builder.AddAttribute(2, "role", "progressbar");
        builder.AddAttribute(3, "aria-valuemin", "0");
        builder.AddAttribute(4, "aria-valuemax", "100");
        builder.AddAttribute(5, "aria-valuenow", percent.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(6, "style", $"position:relative;height:{height};background:{TrackColor ?? "#eee"};{radius}overflow:hidden");
        AddAttributes(builder, 7);
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "style", $"width:{percent.ToString(CultureInfo.InvariantCulture)}%;height:100%;background:{ProgressColor ?? "currentColor"};{radius}");
        builder.CloseElement();
        if (ShowProgressValue)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "style", "position:absolute;inset:0;text-align:center;font-size:smaller");
            builder.AddContent(12, Math.Round(percent).ToString(CultureInfo.CurrentCulture) + "%");
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
