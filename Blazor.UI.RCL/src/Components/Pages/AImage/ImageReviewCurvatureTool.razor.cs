/*
 * Draws an interactive 3D perspective surface of star quality (HFR or eccentricity) across the
 * image field, and also builds the inline styles for the flat heatmap cells. GetSurfacePlots calls
 * BuildSurfacePlot, which gets sample values from BuildSurfaceGrid, normalises them to heights,
 * projects each grid node through ProjectPoint and derives the filled quads, the flattened guide
 * plate, the grid polylines and the corner markers. BuildSurfaceGrid builds a 7×7 grid from
 * detected stars with a distance-weighted median, or falls back to the summary cells laid out
 * three per row. The mouse and wheel handlers change only the yaw, tilt and field-of-view fields,
 * which ProjectPoint reads when the plots are next built.
 */
using System.Globalization;
using Blazor.UI.RCL.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.Model.AImage;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Pages.AImage
{
    public partial class ImageReviewCurvatureTool : ApplicationComponentBase
    {
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;
        [Parameter] public ReviewFieldHeatmapSummary Summary { get; set; } = default!;
        /// <summary>
        /// Star X and Y are divided by AnalysisWidth and AnalysisHeight, so they must be in the
        /// same pixel space as those sizes.
        /// </summary>
        [Parameter] public IReadOnlyList<StarInfo> DetectedStars { get; set; } = default!;
        /// <summary>
        /// A null or non-positive width or height turns off the star-based grid, and the summary
        /// cells are used instead.
        /// </summary>
        [Parameter] public int? AnalysisWidth { get; set; }
        [Parameter] public int? AnalysisHeight { get; set; }
        [Parameter] public bool IsLoading { get; set; }
        [Parameter] public bool CanRefresh { get; set; }
        [Parameter] public EventCallback OnRefresh { get; set; }

        /// <summary>
        /// Only the label clamping in ProjectPoint reads these; the projection itself uses a fixed
        /// centre of (160, 164).
        /// </summary>
        private const double ViewBoxWidth = 320;
        private const double ViewBoxHeight = 236;

        private bool _showValues;
        private bool _showBothPlots;
        private bool _settingsOpen;
        /// <summary>
        /// Set only by a primary-button press and cleared by EndSurfaceInteraction; while it is
        /// false, mouse moves are ignored.
        /// </summary>
        private bool _isDragging;
        private double _lastClientX;
        private double _lastClientY;
        /// <summary>
        /// Starting camera: the drag keeps yaw in (-180, 180] and clamps tilt to [-180, 180], and
        /// the wheel keeps the field of view in [24, 74] degrees.
        /// </summary>
        private double _yawDegrees = -28;
        private double _tiltDegrees = 57;
        private double _fovDegrees = 46;
        private bool _showMesh = true;
        private bool _showGuide = true;
        private ReviewFieldMetricMode _metricMode = ReviewFieldMetricMode.Hfr;

        private string MetricModeLabel => _metricMode == ReviewFieldMetricMode.Eccentricity ? "Ecc" : "HFR";
        private string SurfaceSvgClass => _isDragging
            ? "image-import-field-heatmap__surface-svg image-import-field-heatmap__surface-svg--dragging"
            : "image-import-field-heatmap__surface-svg";

        private void ToggleMetricMode()
        {
            _metricMode = _metricMode == ReviewFieldMetricMode.Hfr
                ? ReviewFieldMetricMode.Eccentricity
                : ReviewFieldMetricMode.Hfr;
        }

        private void ToggleSettings()
        {
            _settingsOpen = !_settingsOpen;
        }

        /// <summary>
        /// Only the primary button (0) starts a rotation; the start position is stored so each
        /// later move gives a relative delta.
        /// </summary>
        private void BeginSurfaceInteraction(MouseEventArgs args)
        {
            if (args.Button != 0)
                return;

            _isDragging = true;
            _lastClientX = args.ClientX;
            _lastClientY = args.ClientY;
        }

        /// <summary>
        /// Each move uses the change since the previous event, not since the press. For example,
        /// moving 50 px right adds 34° of yaw, and moving 100 px up (deltaY −100) adds 28° of tilt.
        /// </summary>
        private void TrackSurfaceInteraction(MouseEventArgs args)
        {
            if (!_isDragging)
                return;

            var deltaX = args.ClientX - _lastClientX;
            var deltaY = args.ClientY - _lastClientY;
            _lastClientX = args.ClientX;
            _lastClientY = args.ClientY;

            _yawDegrees = NormalizeAngle(_yawDegrees + deltaX * 0.68);
            _tiltDegrees = Math.Clamp(_tiltDegrees - deltaY * 0.28, -180, 180);
        }

        private void EndSurfaceInteraction()
        {
            _isDragging = false;
        }

        /// <summary>
        /// The wheel zooms only while Shift is held. Each event moves the angle a fixed 2.5°
        /// whatever the scroll amount, and scrolling up (negative DeltaY) narrows the field of
        /// view, which enlarges the surface.
        /// </summary>
        private void HandleSurfaceWheel(WheelEventArgs args)
        {
            if (!args.ShiftKey)
                return;

            _fovDegrees = Math.Clamp(_fovDegrees + (args.DeltaY < 0 ? -2.5 : 2.5), 24, 74);
        }

        /// <summary>
        /// Returns nothing when the summary has no cells, even if enough detected stars are
        /// present. Plots that end up with no points are dropped, so the caller may get zero, one
        /// or two plots.
        /// </summary>
        private IReadOnlyList<SurfacePlot> GetSurfacePlots()
        {
            if (Summary?.Cells == null || Summary.Cells.Count == 0)
                return Array.Empty<SurfacePlot>();

            if (_showBothPlots)
            {
                return new[]
                    {
                        BuildSurfacePlot("HFR", ReviewFieldMetricMode.Hfr),
                        BuildSurfacePlot("Ecc", ReviewFieldMetricMode.Eccentricity)
                    }
                    .Where(plot => plot.Points.Count > 0)
                    .ToArray();
            }

            var singlePlot = BuildSurfacePlot("Surface", _metricMode);
            return singlePlot.Points.Count > 0
                ? new[] { singlePlot }
                : Array.Empty<SurfacePlot>();
        }

        /// <summary>
        /// Turns grid samples into one drawable plot. The lowest value maps to height 0 and the
        /// highest to 1, and every geometry list comes from the same projected grid, so all layers
        /// line up.
        /// </summary>
        private SurfacePlot BuildSurfacePlot(string title, ReviewFieldMetricMode mode)
        {
            var gridSamples = BuildSurfaceGrid(mode);
            if (gridSamples.Count == 0)
            {
                return new SurfacePlot(
                    title,
                    mode,
                    Array.Empty<SurfacePoint>(),
                    Array.Empty<SurfacePolygon>(),
                    Array.Empty<SurfacePolygon>(),
                    Array.Empty<string>(),
                    Array.Empty<CornerLabel>(),
                    "Field surface unavailable.");
            }

            // The grid size comes from the largest row and column index, so gaps inside the grid
            // are allowed and are filled below.
            var rows = gridSamples.Max(sample => sample.Row) + 1;
            var cols = gridSamples.Max(sample => sample.Col) + 1;
            var values = gridSamples.Select(sample => sample.Value).OrderBy(value => value).ToList();
            var minHfr = values.First();
            var maxHfr = values.Last();
            // A floor of 0.001 avoids division by zero on a flat field; if every value is 2.5,
            // every height comes out 0.
            var range = Math.Max(0.001, maxHfr - minHfr);

            var grid = new SurfacePoint[rows, cols];
            for (var row = 0; row < rows; row++)
            {
                for (var col = 0; col < cols; col++)
                {
                    // A linear search for each node, which is fine at 49 nodes at most. A missing
                    // node takes the minimum value and a placeholder tooltip, so it sits flat on
                    // the base.
                    var sample = gridSamples.FirstOrDefault(candidate => candidate.Row == row && candidate.Col == col);
                    var value = sample?.Value ?? minHfr;
                    var normalizedHeight = Math.Clamp((value - minHfr) / range, 0, 1);
                    // Nodes span 0 to 1 on each axis; a single row or column is centred at 0.5.
                    var x = cols <= 1 ? 0.5 : (double)col / (cols - 1);
                    var y = rows <= 1 ? 0.5 : (double)row / (rows - 1);

                    grid[row, col] = ProjectPoint(x, y, normalizedHeight, value, sample?.Hfr, sample?.Ecc, sample?.Tooltip ?? "No usable star sample", mode);
                }
            }

            var polygons = BuildSurfacePolygons(grid, mode);
            var guidePolygons = BuildGuidePolygons(grid);
            var gridLines = BuildGridLines(grid);
            // Row 0 maps to y = 0, which ProjectPoint turns into the far (+Y) edge, so grid[0,0]
            // is the image's top-left corner.
            var corners = new[]
            {
                CreateCorner(grid[0, 0], "TL", "Top left corner", -20, -15),
                CreateCorner(grid[0, cols - 1], "TR", "Top right corner", -4, -15),
                CreateCorner(grid[rows - 1, 0], "BL", "Bottom left corner", -20, 7),
                CreateCorner(grid[rows - 1, cols - 1], "BR", "Bottom right corner", -4, 7)
            };

            // Sorted by ascending depth. A larger Depth shrinks the perspective denominator, so
            // nearer points come last and are painted over farther ones.
            var points = grid.Cast<SurfacePoint>().OrderBy(point => point.Depth).ToArray();
            var metricLabel = Blazor.UI.RCL.Helpers.ReviewFieldHeatmapSummaryHelper.GetMetricLabel(mode);
            var ariaLabel = $"{metricLabel} field surface. Left-drag rotates and tilts. Shift + wheel zooms.";
            return new SurfacePlot(title, mode, points, polygons, guidePolygons, gridLines, corners, ariaLabel);
        }

        /// <summary>
        /// Uses the interpolated 7×7 star grid only when there are at least 9 stars, both analysis
        /// sizes are positive, and at least 9 stars have a usable value for the chosen metric.
        /// Otherwise it falls back to the summary cells.
        /// </summary>
        private IReadOnlyList<GridSurfaceSample> BuildSurfaceGrid(ReviewFieldMetricMode mode)
        {
            if ((DetectedStars?.Count ?? 0) >= 9 && AnalysisWidth > 0 && AnalysisHeight > 0)
            {
                // Star positions are scaled into the unit square and clamped, so stars outside the
                // analysed area land on the nearest edge.
                var rawSamples = DetectedStars!
                    .Select(star => new RawSurfaceSample(
                        Math.Clamp(star.X / AnalysisWidth!.Value, 0, 1),
                        Math.Clamp(star.Y / AnalysisHeight!.Value, 0, 1),
                        GetStarMetric(star, ReviewFieldMetricMode.Hfr),
                        GetStarMetric(star, ReviewFieldMetricMode.Eccentricity)))
                    .ToList();

                if (rawSamples.Count(sample => GetMetricValue(sample, mode).HasValue) >= 9)
                {
                    // Nodes sit at col/6 and row/6, covering 0 to 1 in steps of about 0.167.
                    var interpolated = new List<GridSurfaceSample>(7 * 7);

                    for (var row = 0; row < 7; row++)
                    {
                        for (var col = 0; col < 7; col++)
                        {
                            var x = col / 6d;
                            var y = row / 6d;
                            // Both metrics are interpolated at every node so the tooltip can show
                            // HFR and Ecc, whichever one drives the height.
                            var interpolatedHfr = InterpolateMetric(rawSamples, x, y, sample => sample.Hfr);
                            var interpolatedEcc = InterpolateMetric(rawSamples, x, y, sample => sample.Ecc);
                            var value = mode == ReviewFieldMetricMode.Eccentricity ? interpolatedEcc : interpolatedHfr;

                            if (!value.HasValue)
                                continue;

                            interpolated.Add(new GridSurfaceSample(
                                col,
                                row,
                                value.Value,
                                interpolatedHfr,
                                interpolatedEcc,
                                BuildSurfacePointTooltip(x, y, interpolatedHfr, interpolatedEcc)));
                        }
                    }

                    if (interpolated.Count > 0)
                        return interpolated;
                }
            }

            // Fallback: each cell keeps its position from its index even when it is skipped for
            // lacking a value. For example, index 5 becomes column 2, row 1, and a skipped cell
            // leaves a gap that BuildSurfacePlot fills.
            return (Summary?.Cells ?? new List<ReviewFieldHeatmapCellSummary>())
                .Select((cell, index) =>
                {
                    var hfr = cell.AverageHfr;
                    var ecc = cell.AverageEccentricity;
                    var value = mode == ReviewFieldMetricMode.Eccentricity ? ecc : hfr;
                    return value.HasValue
                        ? new GridSurfaceSample(index % 3, index / 3, value.Value, hfr, ecc, cell.Tooltip)
                        : (GridSurfaceSample?)null;
                })
                .Where(sample => sample != null)
                .Select(sample => sample!)
                .ToArray();
        }

        /// <summary>
        /// Maps the unit square to world coordinates [-1, 1], with y flipped and height scaled to
        /// 1.45. It rotates about the vertical axis by yaw, then about the horizontal axis by tilt,
        /// and applies perspective. At the defaults, the centre node at height 0 has zoom 2.356 /
        /// 4.667 ≈ 0.505 and lands at (160, 164).
        /// </summary>
        private SurfacePoint ProjectPoint(double x, double y, double normalizedHeight, double value, double? hfr, double? ecc, string tooltip, ReviewFieldMetricMode mode)
        {
            var yawRadians = _yawDegrees * (Math.PI / 180);
            var tiltRadians = _tiltDegrees * (Math.PI / 180);
            var fovRadians = _fovDegrees * (Math.PI / 180);
            var focalLength = 1 / Math.Tan(fovRadians / 2);
            // A narrower field of view also moves the camera back: 4.2 at 74° and about 5.03 at
            // 24°.
            var cameraDistance = 4.2 + ((74 - _fovDegrees) / 60);

            var worldX = (x - 0.5) * 2;
            var worldY = (0.5 - y) * 2;
            var worldZ = normalizedHeight * 1.45;

            var rotatedX = worldX * Math.Cos(yawRadians) - worldY * Math.Sin(yawRadians);
            var rotatedYawY = worldX * Math.Sin(yawRadians) + worldY * Math.Cos(yawRadians);

            var rotatedTiltY = rotatedYawY * Math.Cos(tiltRadians) - worldZ * Math.Sin(tiltRadians);
            var rotatedTiltZ = rotatedYawY * Math.Sin(tiltRadians) + worldZ * Math.Cos(tiltRadians);

            // The 0.75 floor keeps the divisor positive when a rotated point comes close to or
            // behind the camera.
            var zoom = focalLength / Math.Max(0.75, cameraDistance - rotatedTiltY);
            var projectedX = 160 + rotatedX * 92 * zoom;
            var projectedY = 164 - rotatedTiltZ * 80 * zoom;
            // Keeps the label anchor inside the view box, with x in [1, 283] and y in [1, 222].
            var labelX = Math.Clamp(projectedX - 18, 1, ViewBoxWidth - 37);
            var labelY = Math.Clamp(projectedY - 14, 1, ViewBoxHeight - 14);
            // With these bounds the connector always resolves to (labelX + 18, labelY + 12).
            var labelConnectorX = Math.Clamp(labelX + 18, labelX + 4, labelX + 32);
            var labelConnectorY = Math.Clamp(labelY + 13, labelY + 2, labelY + 12);

            return new SurfacePoint(
                projectedX,
                projectedY,
                rotatedTiltY,
                tooltip,
                value.ToString("F2", CultureInfo.CurrentCulture),
                labelX,
                labelY,
                labelConnectorX,
                labelConnectorY,
                normalizedHeight);
        }

        /// <summary>
        /// Builds one quad for each 2×2 block of nodes, with corners ordered around the cell, which
        /// gives 36 quads for 7×7 and none for a single row or column. The colour follows the mean
        /// height and the sort key is the mean depth, drawn far to near.
        /// </summary>
        private static IReadOnlyList<SurfacePolygon> BuildSurfacePolygons(SurfacePoint[,] points, ReviewFieldMetricMode mode)
        {
            var rows = points.GetLength(0);
            var cols = points.GetLength(1);
            var polygons = new List<SurfacePolygon>(Math.Max(0, (rows - 1) * (cols - 1)));

            for (var row = 0; row < rows - 1; row++)
            {
                for (var col = 0; col < cols - 1; col++)
                {
                    var a = points[row, col];
                    var b = points[row, col + 1];
                    var c = points[row + 1, col + 1];
                    var d = points[row + 1, col];
                    var averageHeight = (a.Height + b.Height + c.Height + d.Height) / 4;
                    polygons.Add(new SurfacePolygon(
                        CreatePointString(a, b, c, d),
                        GetSurfaceFill(averageHeight),
                        GetSurfaceStroke(averageHeight),
                        0.9,
                        $"Interpolated {Blazor.UI.RCL.Helpers.ReviewFieldHeatmapSummaryHelper.GetMetricLabel(mode)} field region",
                        (a.Depth + b.Depth + c.Depth + d.Depth) / 4));
                }
            }

            return polygons.OrderBy(polygon => polygon.SortKey).ToArray();
        }

        /// <summary>
        /// Builds a plate at the average height for comparison. Only Y moves, by (height − average)
        /// × 18 screen units, and X and depth stay the same. For example, a node at height 1 with
        /// an average of 0.4 shifts down 10.8 units.
        /// </summary>
        private static IReadOnlyList<SurfacePolygon> BuildGuidePolygons(SurfacePoint[,] points)
        {
            var rows = points.GetLength(0);
            var cols = points.GetLength(1);
            var flattenedHeight = points.Cast<SurfacePoint>().Average(point => point.Height);
            var guidePoints = new SurfacePoint[rows, cols];

            for (var row = 0; row < rows; row++)
            {
                for (var col = 0; col < cols; col++)
                {
                    var point = points[row, col];
                    guidePoints[row, col] = point with
                    {
                        Height = flattenedHeight,
                        Y = point.Y + ((point.Height - flattenedHeight) * 18)
                    };
                }
            }

            var polygons = new List<SurfacePolygon>(Math.Max(0, (rows - 1) * (cols - 1)));
            for (var row = 0; row < rows - 1; row++)
            {
                for (var col = 0; col < cols - 1; col++)
                {
                    var a = guidePoints[row, col];
                    var b = guidePoints[row, col + 1];
                    var c = guidePoints[row + 1, col + 1];
                    var d = guidePoints[row + 1, col];

                    polygons.Add(new SurfacePolygon(
                        CreatePointString(a, b, c, d),
                        "rgba(125, 211, 252, 0.13)",
                        "rgba(125, 211, 252, 0.34)",
                        0.8,
                        "Estimated curved reference plate",
                        (a.Depth + b.Depth + c.Depth + d.Depth) / 4));
                }
            }

            return polygons.OrderBy(polygon => polygon.SortKey).ToArray();
        }

        /// <summary>
        /// Returns one polyline per row followed by one per column, rows + cols strings in total.
        /// </summary>
        private static IReadOnlyList<string> BuildGridLines(SurfacePoint[,] points)
        {
            var rows = points.GetLength(0);
            var cols = points.GetLength(1);
            var lines = new List<string>();

            for (var row = 0; row < rows; row++)
            {
                lines.Add(CreatePointString(Enumerable.Range(0, cols).Select(col => points[row, col]).ToArray()));
            }

            for (var col = 0; col < cols; col++)
            {
                lines.Add(CreatePointString(Enumerable.Range(0, rows).Select(row => points[row, col]).ToArray()));
            }

            return lines;
        }

        private static CornerLabel CreateCorner(SurfacePoint point, string label, string title, double offsetX, double offsetY)
            => new(point.X, point.Y, point.X + offsetX, point.Y + offsetY, label, title);

        /// <summary>
        /// Writes invariant one-decimal coordinates so a comma decimal separator can never break
        /// the "x,y x,y" SVG point syntax.
        /// </summary>
        private static string CreatePointString(params SurfacePoint[] points)
            => string.Join(" ",
                points.Select(point => $"{point.X.ToString("F1", CultureInfo.InvariantCulture)},{point.Y.ToString("F1", CultureInfo.InvariantCulture)}"));

        private static string GetSurfacePlotsCssClass(int plotCount)
            => plotCount <= 1
                ? "image-import-field-heatmap__surface-plots image-import-field-heatmap__surface-plots--single"
                : "image-import-field-heatmap__surface-plots image-import-field-heatmap__surface-plots--dual";

        private static double? GetMetricValue(RawSurfaceSample sample, ReviewFieldMetricMode mode)
            => mode == ReviewFieldMetricMode.Eccentricity ? sample.Ecc : sample.Hfr;

        /// <summary>
        /// HFR mode prefers a positive finite Hfd and falls back to Fwhm; eccentricity accepts
        /// zero, while negative or non-finite values give null.
        /// </summary>
        private static double? GetStarMetric(StarInfo star, ReviewFieldMetricMode mode)
        {
            if (mode == ReviewFieldMetricMode.Eccentricity)
                return star.Eccentricity >= 0 && !double.IsNaN(star.Eccentricity) && !double.IsInfinity(star.Eccentricity)
                    ? star.Eccentricity
                    : null;

            if (star.Hfd > 0 && !double.IsNaN(star.Hfd) && !double.IsInfinity(star.Hfd))
                return star.Hfd;

            return star.Fwhm > 0 && !double.IsNaN(star.Fwhm) && !double.IsInfinity(star.Fwhm)
                ? star.Fwhm
                : null;
        }

        /// <summary>
        /// Weights each valid sample by the inverse squared distance, with the floor capping the
        /// weight at 2500 (distance 0.02). A star 0.1 away weighs 100 and one 0.5 away weighs 4, so
        /// nearby stars dominate the median.
        /// </summary>
        private static double? InterpolateMetric(
            IReadOnlyList<RawSurfaceSample> samples,
            double x,
            double y,
            Func<RawSurfaceSample, double?> selector)
        {
            var weightedValues = new List<(double Value, double Weight)>(samples.Count);

            foreach (var sample in samples)
            {
                var metricValue = selector(sample);
                if (!metricValue.HasValue)
                    continue;

                var dx = sample.X - x;
                var dy = sample.Y - y;
                var distanceSquared = (dx * dx) + (dy * dy);
                var weight = 1 / Math.Max(0.0004, distanceSquared);
                weightedValues.Add((metricValue.Value, weight));
            }

            return GetWeightedMedian(weightedValues);
        }

        /// <summary>
        /// Sorts by value and returns the first value whose running weight reaches half the total.
        /// For example, values 2 (w1), 3 (w1) and 10 (w2) give a total of 4, a midpoint of 2, and
        /// the result 3. The final return covers rounding in the running sum.
        /// </summary>
        private static double? GetWeightedMedian(IReadOnlyList<(double Value, double Weight)> weightedValues)
        {
            var orderedValues = weightedValues
                .Where(entry => !double.IsNaN(entry.Value) && !double.IsInfinity(entry.Value) && entry.Weight > 0 && !double.IsNaN(entry.Weight) && !double.IsInfinity(entry.Weight))
                .OrderBy(entry => entry.Value)
                .ToList();

            if (orderedValues.Count == 0)
                return null;

            var totalWeight = orderedValues.Sum(entry => entry.Weight);
            var midpoint = totalWeight / 2;
            var runningWeight = 0.0;

            foreach (var entry in orderedValues)
            {
                runningWeight += entry.Weight;
                if (runningWeight >= midpoint)
                    return entry.Value;
            }

            return orderedValues[^1].Value;
        }

        private static string BuildSurfacePointTooltip(
            double x,
            double y,
            double? hfr,
            double? ecc)
        {
            var region = GetRegionLabel(x, y);
            var hfrText = hfr?.ToString("F2", CultureInfo.InvariantCulture) ?? "-";
            var eccText = ecc?.ToString("F2", CultureInfo.InvariantCulture) ?? "-";
            return $"{region}: HFR {hfrText}, Ecc {eccText}";
        }

        /// <summary>
        /// Splits each axis into thirds, with 0.33 and 0.66 themselves counted as Center. For
        /// example, (0.1, 0.5) gives "Left" and (0.9, 0.1) gives "Top Right".
        /// </summary>
        private static string GetRegionLabel(double x, double y)
        {
            var horizontal = x < 0.33 ? "Left" : x > 0.66 ? "Right" : "Center";
            var vertical = y < 0.33 ? "Top" : y > 0.66 ? "Bottom" : "Center";

            if (vertical == "Center" && horizontal == "Center")
                return "Center";
            if (vertical == "Center")
                return horizontal;
            if (horizontal == "Center")
                return vertical;

            return $"{vertical} {horizontal}";
        }

        /// <summary>
        /// Hue goes from 166 at height 0 to 24 at height 1, and lightness from 58% to 44%.
        /// </summary>
        private static string GetSurfaceFill(double normalizedHeight)
        {
            var hue = 166 - normalizedHeight * 142;
            var lightness = 58 - normalizedHeight * 14;
            return $"hsl({hue.ToString("F0", CultureInfo.InvariantCulture)}, 78%, {lightness.ToString("F0", CultureInfo.InvariantCulture)}%)";
        }

        /// <summary>
        /// Hue goes from 175 at height 0 to 37 at height 1, with fixed saturation, lightness and
        /// alpha.
        /// </summary>
        private static string GetSurfaceStroke(double normalizedHeight)
        {
            var hue = 175 - normalizedHeight * 138;
            return $"hsla({hue.ToString("F0", CultureInfo.InvariantCulture)}, 62%, 22%, 0.62)";
        }

        /// <summary>
        /// Maps any angle into (-180, 180]. For example, 190 becomes -170 and -180 becomes 180.
        /// </summary>
        private static double NormalizeAngle(double degrees)
        {
            var remainder = degrees % 360;
            if (remainder <= -180)
                return remainder + 360;
            if (remainder > 180)
                return remainder - 360;
            return remainder;
        }

        /// <summary>
        /// Colour follows the cell's clamped Intensity, and the metric value adds a smaller shift.
        /// Eccentricity 0.36–0.64 or HFR 2.4–6.2 maps to a metric intensity of 0–1. Values with two
        /// decimals are formatted invariantly so the alpha never gets a comma.
        /// </summary>
        private static string GetHeatmapCellStyle(ReviewFieldHeatmapCellSummary cell, ReviewFieldMetricMode mode)
        {
            var qualityIntensity = Math.Clamp(cell.Intensity, 0.0, 1.0);
            var metricIntensity = mode == ReviewFieldMetricMode.Eccentricity
                ? (cell.AverageEccentricity.HasValue
                    ? Math.Clamp((cell.AverageEccentricity.Value - 0.36) / 0.28, 0.0, 1.0)
                    : 0.0)
                : (cell.AverageHfr.HasValue
                    ? Math.Clamp((cell.AverageHfr.Value - 2.4) / 3.8, 0.0, 1.0)
                    : 0.0);

            var hue = 152 - (qualityIntensity * 142);
            var saturation = (mode == ReviewFieldMetricMode.Hfr ? 78.0 : 74.0) + (metricIntensity * 6.0);
            var lightness = 54 - (qualityIntensity * (mode == ReviewFieldMetricMode.Hfr ? 10.0 : 9.0)) - (metricIntensity * 3.0);
            var backgroundAlpha = 0.12 + (qualityIntensity * 0.16) + (metricIntensity * 0.10);
            var signalHue = 156 - (qualityIntensity * 152);
            var labelAccent = $"hsl({signalHue:F0}, {Math.Max(42, saturation - 8):F0}%, {64 - (metricIntensity * 6):F0}%)";
            var labelText = $"hsla({signalHue:F0}, 52%, 92%, 0.92)";
            var valueLightness = 97 - (qualityIntensity * 9) - (metricIntensity * 4);
            var valueText = $"hsl({signalHue:F0}, 84%, {valueLightness:F0}%)";
            var metaText = FormattableString.Invariant($"hsla({signalHue:F0}, 58%, 90%, {0.82 + (metricIntensity * 0.06):F2})");

            return FormattableString.Invariant($"background: hsla({hue:F0}, {saturation:F0}%, {lightness:F0}%, {backgroundAlpha:F2});") +
                   $" --field-heatmap-accent: {labelAccent};" +
                   $" --field-heatmap-label: {labelText};" +
                   $" --field-heatmap-value: {valueText};" +
                   $" --field-heatmap-meta: {metaText};";
        }

        /// <summary>
        /// X and Y are normalised to [0, 1], and a null metric means that star had no usable value.
        /// </summary>
        private sealed record RawSurfaceSample(double X, double Y, double? Hfr, double? Ecc);
        private sealed record GridSurfaceSample(int Col, int Row, double Value, double? Hfr, double? Ecc, string Tooltip);
        /// <summary>
        /// Depth is the rotated depth used for paint order; Height is the normalised 0–1 height
        /// used for colour.
        /// </summary>
        private sealed record SurfacePoint(double X, double Y, double Depth, string Tooltip, string ValueLabel, double LabelX, double LabelY, double LabelConnectorX, double LabelConnectorY, double Height);
        private sealed record SurfacePolygon(string Points, string Fill, string Stroke, double StrokeWidth, string Tooltip, double SortKey);
        private sealed record CornerLabel(double X, double Y, double LabelX, double LabelY, string Label, string Title);
        private sealed record SurfacePlot(string Title, ReviewFieldMetricMode MetricMode, IReadOnlyList<SurfacePoint> Points, IReadOnlyList<SurfacePolygon> Polygons, IReadOnlyList<SurfacePolygon> GuidePolygons, IReadOnlyList<string> GridLines, IReadOnlyList<CornerLabel> Corners, string AriaLabel);
    }
}
