// Stand-in for the Syncfusion.Blazor package, which no registry serves: the Charts namespace.
using System.Collections;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Charts;

/// <summary>
/// Only Line, Spline and Area exist in this stub, while Syncfusion's ChartSeriesType has many more
/// kinds.
/// </summary>
public enum ChartSeriesType { Line, Spline, Area }
public enum ValueType { Double, DateTime, Category }
public enum IntervalType { Auto, Hours, Minutes, Days }
public enum EdgeLabelPlacement { None, Hide, Shift }
public enum LegendPosition { Auto, Top, Left, Bottom, Right }
public enum LineType { None, Both, Vertical, Horizontal }
public enum ChartShape { Circle, Rectangle, Triangle, Diamond }
public enum Units { Pixel, Point }
public enum Regions { Chart, Series }

public class ChartAxisLabelStyle
{
    public string? Size { get; set; }
    public string? Color { get; set; }
}

public class ChartAxisTitleStyle
{
    public string? Size { get; set; }
    public string? Color { get; set; }
}

/// <summary>A tag inside a chart part that also passes itself on to the tags inside it.</summary>
public abstract class ChartPart : SfChildTag
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => RenderChildTags(builder, 0, ChildContent);

    protected static SfChart? ChartOf(SfBaseComponent owner) => owner as SfChart;

    internal static SfChart? ChartOfOwner(SfBaseComponent owner) => owner as SfChart;
}

/// <summary>
/// A chart drawn as plain SVG: each series of its ChartSeriesCollection as a polyline (an area as a filled
/// polygon), points as circles where a marker is visible, the axes' bounds as labels, the series names as a legend.
/// </summary>
public class SfChart : SfBaseComponent
{
    internal readonly List<ChartSeries> Series = new();
    internal readonly List<ChartAnnotation> Annotations = new();
    internal ChartPrimaryXAxis? XAxis;
    internal ChartPrimaryYAxis? YAxis;
    internal ChartLegendSettings? Legend;

    [Parameter] public string? Background { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Height { get; set; }
    /// <summary>
    /// Theme is never read, so the chart takes its colours from the page's current colour and each
    /// series' Fill, not from a Syncfusion theme.
    /// </summary>
    [Parameter] public Theme Theme { get; set; }
    [Parameter] public string? Width { get; set; }

    /// <summary>
    /// The plot is always 600 units wide and is stretched to the element by the viewBox with
    /// preserveAspectRatio none, so text and markers stretch along with it.
    /// </summary>
    private const double PlotWidth = 600;

    private static double? Number(object? value) => value switch
    {
        null => null,
        DateTime d => d.Ticks,
        DateTimeOffset o => o.UtcTicks,
        TimeSpan t => t.Ticks,
        IConvertible c => double.TryParse(Convert.ToString(c, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : null,
        _ => null
    };

    private static List<(double X, double Y)> Points(ChartSeries series)
    {
        var points = new List<(double, double)>();
        if (series.DataSource is not IEnumerable items || series.DataSource is string) return points;
        foreach (var item in items)
        {
            var x = Number(DataField.Get(item, series.XName));
            var y = Number(DataField.Get(item, series.YName));
            if (x is { } px && y is { } py && !double.IsNaN(px) && !double.IsNaN(py)) points.Add((px, py));
        }
        return points;
    }

    private static double PlotHeight(string? height) =>
        height != null && double.TryParse(height.Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out var h) && h > 40 ? h - 30 : 270;

    private static string Label(double value, bool isDate, string? format)
    {
        if (isDate) return new DateTime((long)Math.Clamp(value, DateTime.MinValue.Ticks, DateTime.MaxValue.Ticks)).ToString(string.IsNullOrEmpty(format) ? "g" : format, CultureInfo.CurrentCulture);
        var text = value.ToString("0.##", CultureInfo.CurrentCulture);
        return string.IsNullOrEmpty(format) ? text : format.Replace("{value}", text);
    }

    private static string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var all = Series.Select(s => (Series: s, Points: Points(s))).ToList();
        var xs = all.SelectMany(s => s.Points.Select(p => p.X)).ToList();
        var ys = all.SelectMany(s => s.Points.Select(p => p.Y)).ToList();
        var xMin = Number(XAxis?.Minimum) ?? (xs.Count > 0 ? xs.Min() : 0);
        var xMax = Number(XAxis?.Maximum) ?? (xs.Count > 0 ? xs.Max() : 1);
        var yMin = Number(YAxis?.Minimum) ?? (ys.Count > 0 ? ys.Min() : 0);
        var yMax = Number(YAxis?.Maximum) ?? (ys.Count > 0 ? ys.Max() : 1);
        if (xMax <= xMin) xMax = xMin + 1;
        if (yMax <= yMin) yMax = yMin + 1;
        var height = PlotHeight(Height);
        double SX(double x) => (x - xMin) / (xMax - xMin) * PlotWidth;
        double SY(double y) => height - (y - yMin) / (yMax - yMin) * height;
        var isDate = XAxis?.ValueType == ValueType.DateTime || all.Any(s => s.Series.DataSource is IEnumerable e && e.Cast<object?>().Select(i => DataField.Get(i, s.Series.XName)).FirstOrDefault() is DateTime);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", JoinClass("e-chart", null));
        builder.AddAttribute(2, "style", $"width:{Width ?? "100%"};{(string.IsNullOrEmpty(Background) ? "" : "background:" + Background)}");
        AddAttributes(builder, 3);
        RenderChildTags(builder, 4, ChildContent);

        builder.OpenElement(10, "svg");
        builder.AddAttribute(11, "viewBox", $"-40 -10 {F(PlotWidth + 60)} {F(height + 40)}");
        builder.AddAttribute(12, "width", "100%");
        builder.AddAttribute(13, "height", Height ?? "300px");
        builder.AddAttribute(14, "preserveAspectRatio", "none");
        builder.AddAttribute(15, "role", "img");

        // Axes and their bounds.
        builder.OpenElement(16, "g");
        builder.AddAttribute(17, "font-size", "10");
        builder.AddAttribute(18, "fill", "currentColor");
        builder.AddMarkupContent(19, $"<line x1=\"0\" y1=\"{F(height)}\" x2=\"{F(PlotWidth)}\" y2=\"{F(height)}\" stroke=\"currentColor\" stroke-width=\"0.5\"></line>");
        builder.AddMarkupContent(20, $"<line x1=\"0\" y1=\"0\" x2=\"0\" y2=\"{F(height)}\" stroke=\"currentColor\" stroke-width=\"0.5\"></line>");
        // Only the axis bounds get labels here. Interval, IntervalType, EdgeLabelPlacement,
        // LabelStyle and TitleStyle are never read, whereas Syncfusion labels each axis at every
        // interval and styles the labels and titles.
        RenderText(builder, 21, 0, height + 14, "start", Label(xMin, isDate, XAxis?.LabelFormat));
        RenderText(builder, 22, PlotWidth, height + 14, "end", Label(xMax, isDate, XAxis?.LabelFormat));
        RenderText(builder, 23, -4, height, "end", Label(yMin, false, YAxis?.LabelFormat));
        RenderText(builder, 24, -4, 8, "end", Label(yMax, false, YAxis?.LabelFormat));
        if (!string.IsNullOrEmpty(XAxis?.Title)) RenderText(builder, 25, PlotWidth / 2, height + 26, "middle", XAxis.Title);
        if (!string.IsNullOrEmpty(YAxis?.Title)) RenderText(builder, 26, -30, height / 2, "middle", YAxis.Title);
        builder.CloseElement();

        foreach (var (series, points) in all)
        {
            if (points.Count == 0) continue;
            var colour = string.IsNullOrEmpty(series.Fill) ? "currentColor" : series.Fill;
            // Spline series get the same straight polyline as Line series, unlike Syncfusion,
            // which draws a smooth curve through the points.
            var line = string.Join(" ", points.OrderBy(p => p.X).Select(p => F(SX(p.X)) + "," + F(SY(p.Y))));
            builder.OpenElement(30, "g");
            builder.OpenElement(31, "title");
            builder.AddContent(32, series.Name);
            builder.CloseElement();
            if (series.Type == ChartSeriesType.Area)
            {
                var first = points.Min(p => p.X);
                var last = points.Max(p => p.X);
                builder.OpenElement(33, "polygon");
                builder.AddAttribute(34, "points", $"{F(SX(first))},{F(height)} {line} {F(SX(last))},{F(height)}");
                builder.AddAttribute(35, "fill", colour);
                builder.AddAttribute(36, "fill-opacity", F(series.Opacity));
                if (series.Border != null)
                {
                    builder.AddAttribute(37, "stroke", series.Border.Color ?? colour);
                    builder.AddAttribute(38, "stroke-width", F(series.Border.Width));
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(39, "polyline");
                builder.AddAttribute(40, "points", line);
                builder.AddAttribute(41, "fill", "none");
                builder.AddAttribute(42, "stroke", colour);
                builder.AddAttribute(43, "stroke-width", F(series.Width));
                builder.AddAttribute(44, "stroke-opacity", F(series.Opacity));
                if (!string.IsNullOrEmpty(series.DashArray)) builder.AddAttribute(45, "stroke-dasharray", series.DashArray);
                builder.CloseElement();
            }
            if (series.Marker is { Visible: true } marker)
            {
                foreach (var (x, y) in points)
                {
                    // Every marker is a circle, because Shape is never read, unlike Syncfusion,
                    // which draws the chosen ChartShape.
                    builder.OpenElement(46, "circle");
                    builder.AddAttribute(47, "cx", F(SX(x)));
                    builder.AddAttribute(48, "cy", F(SY(y)));
                    builder.AddAttribute(49, "r", F(Math.Max(marker.Width, marker.Height) / 2));
                    builder.AddAttribute(50, "fill", marker.Fill ?? colour);
                    if (marker.Border != null)
                    {
                        builder.AddAttribute(51, "stroke", marker.Border.Color ?? colour);
                        builder.AddAttribute(52, "stroke-width", F(marker.Border.Width));
                    }
                    builder.OpenElement(53, "title");
                    builder.AddContent(54, $"{Label(x, isDate, null)}: {Label(y, false, null)}");
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        foreach (var annotation in Annotations)
        {
            // Only X is used, to draw a dashed vertical line. ContentTemplate, Region and
            // CoordinateUnits are ignored, unlike Syncfusion, which renders the ContentTemplate at
            // the annotation's position.
            if (Number(annotation.X) is not { } ax) continue;
            builder.OpenElement(60, "line");
            builder.AddAttribute(61, "x1", F(SX(ax)));
            builder.AddAttribute(62, "x2", F(SX(ax)));
            builder.AddAttribute(63, "y1", "0");
            builder.AddAttribute(64, "y2", F(height));
            builder.AddAttribute(65, "stroke", "currentColor");
            builder.AddAttribute(66, "stroke-dasharray", "4,2");
            builder.CloseElement();
        }
        builder.CloseElement();

        if (Legend?.Visible == true && Series.Count > 0)
        {
            // Position is never read. The legend is always a row of spans under the plot, whereas
            // Syncfusion places it by LegendPosition.
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "e-chart-legend");
            foreach (var series in Series)
            {
                builder.OpenElement(72, "span");
                builder.AddAttribute(73, "style", $"margin-right:8px;color:{(string.IsNullOrEmpty(series.Fill) ? "inherit" : series.Fill)}");
                builder.AddContent(74, "■ " + series.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private static void RenderText(RenderTreeBuilder builder, int sequence, double x, double y, string anchor, string? text)
    {
        builder.OpenElement(sequence, "text");
        builder.AddAttribute(sequence + 1, "x", F(x));
        builder.AddAttribute(sequence + 2, "y", F(y));
        builder.AddAttribute(sequence + 3, "text-anchor", anchor);
        builder.AddContent(sequence + 4, text);
        builder.CloseElement();
    }
}

public class ChartArea : ChartPart
{
    internal ChartAreaBorder? Border;

    /// <summary>
    /// The chart area and the border that registers with it are never drawn, unlike Syncfusion,
    /// which draws that border around the plot area.
    /// </summary>
    protected override void Register(SfBaseComponent owner) { }
}

public class ChartAreaBorder : SfChildTag
{
    [Parameter] public string? Color { get; set; }
    [Parameter] public double Width { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is ChartArea area) area.Border = this;
    }
}

/// <summary>Shared settings of the two axes.</summary>
public abstract class ChartAxis : ChartPart
{
    internal ChartAxisMajorGridLines? GridLines;

    [Parameter] public double Interval { get; set; }
    [Parameter] public string? LabelFormat { get; set; }
    [Parameter] public ChartAxisLabelStyle? LabelStyle { get; set; }
    [Parameter] public ChartAxisMajorGridLines? MajorGridLines { get; set; }
    [Parameter] public object? Maximum { get; set; }
    [Parameter] public object? Minimum { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public ChartAxisTitleStyle? TitleStyle { get; set; }
}

public class ChartPrimaryXAxis : ChartAxis
{
    [Parameter] public EdgeLabelPlacement EdgeLabelPlacement { get; set; }
    [Parameter] public IntervalType IntervalType { get; set; }
    [Parameter] public ValueType ValueType { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (ChartOf(owner) is { } chart) chart.XAxis = this;
    }
}

public class ChartPrimaryYAxis : ChartAxis
{
    protected override void Register(SfBaseComponent owner)
    {
        if (ChartOf(owner) is { } chart) chart.YAxis = this;
    }
}

/// <summary>Grid lines of the axis it sits in; also given as an object to the axis' MajorGridLines.</summary>
public class ChartAxisMajorGridLines : SfChildTag
{
    [Parameter] public string? Color { get; set; }
    [Parameter] public double Width { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        // Grid lines are stored on the axis, but the chart never draws them, while Syncfusion
        // draws major grid lines at each interval.
        if (owner is ChartAxis axis) axis.GridLines = this;
    }
}

public class ChartSeriesCollection : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>A series of the chart it sits in: the XName and YName properties of each DataSource item.</summary>
public class ChartSeries : ChartPart
{
    internal ChartSeriesBorder? Border;
    internal ChartMarker? Marker;

    [Parameter] public string? DashArray { get; set; }
    [Parameter] public object? DataSource { get; set; }
    [Parameter] public string? Fill { get; set; }
    [Parameter] public string? Name { get; set; }
    [Parameter] public double Opacity { get; set; } = 1;
    [Parameter] public ChartSeriesType Type { get; set; }
    [Parameter] public double Width { get; set; } = 1;
    [Parameter] public string? XName { get; set; }
    [Parameter] public string? YName { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (ChartOf(owner) is { } chart && !chart.Series.Contains(this)) chart.Series.Add(this);
    }

    protected override void Unregister(SfBaseComponent owner) => ChartOf(owner)?.Series.Remove(this);
}

public class ChartSeriesAnimation : SfChildTag
{
    [Parameter] public bool Enable { get; set; }

    /// <summary>
    /// Enable is ignored and series always appear at once, with no animation.
    /// </summary>
    protected override void Register(SfBaseComponent owner) { }
}

public class ChartSeriesBorder : SfChildTag
{
    [Parameter] public string? Color { get; set; }
    [Parameter] public double Width { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is ChartSeries series) series.Border = this;
    }
}

/// <summary>How the points of the series it sits in are marked.</summary>
public class ChartMarker : ChartPart
{
    internal ChartMarkerBorder? Border;

    [Parameter] public string? Fill { get; set; }
    [Parameter] public double Height { get; set; } = 5;
    [Parameter] public ChartShape Shape { get; set; }
    [Parameter] public bool Visible { get; set; }
    [Parameter] public double Width { get; set; } = 5;

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is ChartSeries series) series.Marker = this;
    }
}

public class ChartMarkerBorder : SfChildTag
{
    [Parameter] public string? Color { get; set; }
    [Parameter] public double Width { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is ChartMarker marker) marker.Border = this;
    }
}

/// <summary>Tooltip settings; the plain chart names each series and point in SVG titles.</summary>
public class ChartTooltipSettings : SfChildTag
{
    [Parameter] public bool Enable { get; set; }
    [Parameter] public bool EnableMarker { get; set; }
    [Parameter] public string? Format { get; set; }
    [Parameter] public bool Shared { get; set; }
    [Parameter] public RenderFragment<object>? Template { get; set; }

    /// <summary>
    /// The tooltip settings register nothing, so Enable, Format, Template and Shared are never
    /// used, unlike Syncfusion, which shows a tooltip popup built from them.
    /// </summary>
    protected override void Register(SfBaseComponent owner) { }
}

/// <summary>One series point under the pointer, as a shared tooltip template receives them in a list.</summary>
public class ChartTooltipInfo
{
    public object? PointX { get; set; }
    public object? PointY { get; set; }
    public string? SeriesName { get; set; }
}

public class ChartLegendSettings : SfChildTag
{
    [Parameter] public LegendPosition Position { get; set; }
    [Parameter] public bool Visible { get; set; } = true;

    protected override void Register(SfBaseComponent owner)
    {
        if (ChartPart.ChartOfOwner(owner) is { } chart) chart.Legend = this;
    }
}

public class ChartCrosshairSettings : SfChildTag
{
    [Parameter] public bool Enable { get; set; }
    [Parameter] public LineType LineType { get; set; }

    /// <summary>
    /// No crosshair is ever drawn, whatever Enable and LineType say.
    /// </summary>
    protected override void Register(SfBaseComponent owner) { }
}

public class ChartAnnotations : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>Marks the X value on the chart it sits in with a dashed line.</summary>
public class ChartAnnotation : SfChildTag
{
    [Parameter] public RenderFragment? ContentTemplate { get; set; }
    [Parameter] public Units CoordinateUnits { get; set; }
    [Parameter] public Regions Region { get; set; }
    [Parameter] public object? X { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfChart chart && !chart.Annotations.Contains(this)) chart.Annotations.Add(this);
    }

    protected override void Unregister(SfBaseComponent owner) => (owner as SfChart)?.Annotations.Remove(this);
}
