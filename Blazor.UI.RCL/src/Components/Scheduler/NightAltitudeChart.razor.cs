/*
 * Draws one night's altitude chart as an inline SVG string, with a shaded curve for each scheduled
 * session's target, a moon altitude curve, hour labels, a dashed minimum-altitude line and a
 * marker for the current time. BuildRenderTree renders the chart only when Preview has both
 * AstronomicalDusk and AstronomicalDawn, and the Preview! dereferences further down rely on that.
 * Every x position comes from GetXForTime, which maps dusk-to-dawn onto the plot width, and every
 * y position comes from GetYForAltitude, which maps 0–90° onto the plot height. Target colours are
 * kept in _targetColors across renders, so a target keeps the colour it got on its first request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Components.Scheduler
{
    public class NightAltitudeChart : ApplicationComponentBase
    {
        [Inject]
        IStringLocalizer<AppRes> localizer { get; set; } = default!;

        [Parameter]
        public SchedulerPreviewDto? Preview { get; set; }

        [Parameter]
        public int Height { get; set; } = 200;

        /// <summary>
        /// Altitude in degrees at which the dashed red line is drawn; the legend labels that line
        /// "Horizon".
        /// </summary>
        private double _minAltitude = 15;
        /// <summary>
        /// With the default Height of 200, the viewBox is 180 high and the plot area (_chartHeight)
        /// is 160, which leaves the strip below the plot for time labels drawn at _chartHeight +
        /// 15.
        /// </summary>
        private int _height => Height - 20;
        private const int _margin = 30;
        private const int _width = 800; // Internal svg canvas width
        /// <summary>
        /// Plot spans x = 30 to 770 of the 800-wide canvas, leaving the left margin for the degree
        /// labels.
        /// </summary>
        private int _chartWidth => 740;
        private int _chartHeight => _height - 20;


        private Dictionary<Guid, string> _targetColors = new();
        private string[] _colorPalette = new[]
        {
        "#4EC9B0", "#569CD6", "#D69D29", "#CE91CE", "#9CDC9C", "#DC9C9C", "#DCDCAA", "#C586C0"
    };

        /// <summary>
        /// Maps a time linearly onto the plot, with dusk at x = 30 and dawn at x = 770. Example:
        /// dusk 20:00 and dawn 04:00 give 480 minutes, so 22:00 is 120 minutes in and x = 30 + 0.25
        /// * 740 = 215. Times outside the night fall outside the plot.
        /// </summary>
        private double GetXForTime(DateTime time)
        {
            if (Preview?.AstronomicalDusk == null || Preview.AstronomicalDawn == null)
            {
                return _margin; // Default to left edge if no data
            }

            var totalMinutes = (Preview.AstronomicalDawn.Value - Preview.AstronomicalDusk.Value).TotalMinutes;
            var timeOffset = (time - Preview.AstronomicalDusk.Value).TotalMinutes;
            return _margin + (timeOffset / totalMinutes) * _chartWidth;
        }

        /// <summary>
        /// 0° sits on the plot's bottom edge and 90° on the top. With _chartHeight = 160, 45° gives
        /// y = 160 - 80 = 80. Negative altitudes land below the plot.
        /// </summary>
        private double GetYForAltitude(double altitude)
        {
            // Align with SVG viewBox 0 0 _width _height
            // y=0 is top, y=_chartHeight is bottom
            return _chartHeight - (altitude / 90.0 * _chartHeight);
        }

        /// <summary>
        /// Builds an SVG polyline ("M x,y L x,y ...") from the session's samples between dusk and
        /// dawn, sorted by time. It returns an empty string when nothing falls in that range, and
        /// the caller then skips the path.
        /// </summary>
        private string GetPathData(SchedulerPreviewSessionDto session)
        {
            if (session.AltitudeData == null || !session.AltitudeData.Any())
                return "";

            // Filter data to night phase only
            var nightData = session.AltitudeData
                .Where(d => d.TimeUtc >= Preview!.AstronomicalDusk &&
                           d.TimeUtc <= Preview.AstronomicalDawn)
                .OrderBy(d => d.TimeUtc)
                .ToList();

            if (!nightData.Any())
                return "";

            var points = nightData
                .Select(d => $"{GetXForTime(d.TimeUtc):F1},{GetYForAltitude(d.Altitude):F1}")
                .ToList();

            if (!points.Any())
                return "";

            return $"M {string.Join(" L ", points)}";
        }

        /// <summary>
        /// Uses the same points as GetPathData, then closes the shape down to the 0° baseline under
        /// the last and first samples so the area under the curve can be filled.
        /// </summary>
        private string GetFillPathData(SchedulerPreviewSessionDto session)
        {
            if (session.AltitudeData == null || !session.AltitudeData.Any())
                return "";

            var nightData = session.AltitudeData
                .Where(d => d.TimeUtc >= Preview!.AstronomicalDusk &&
                           d.TimeUtc <= Preview.AstronomicalDawn)
                .OrderBy(d => d.TimeUtc)
                .ToList();

            if (!nightData.Any())
                return "";

            var points = nightData
                .Select(d => $"{GetXForTime(d.TimeUtc):F1},{GetYForAltitude(d.Altitude):F1}")
                .ToList();

            var startX = GetXForTime(nightData.First().TimeUtc);
            var endX = GetXForTime(nightData.Last().TimeUtc);

            return $"M {string.Join(" L ", points)} L {endX:F1},{_chartHeight} L {startX:F1},{_chartHeight} Z";
        }

        /// <summary>
        /// Merges moon altitudes from all sessions into one curve, because each session carries its
        /// own copy of the moon samples.
        /// </summary>
        private string GetMoonPath()
        {
            if (Preview?.Sessions == null || !Preview.Sessions.Any())
                return "";

            // Collect all moon altitude data points with their X positions
            // to avoid drawing duplicate lines when multiple targets share the same time
            var moonPoints = new List<(DateTime time, double altitude)>();

            foreach (var session in Preview.Sessions)
            {
                if (session.AltitudeData == null)
                    continue;

                foreach (var dp in session.AltitudeData)
                {
                    // Only samples with the moon above the horizon are kept, so when the moon is
                    // down there is no curve.
                    if (dp.MoonAltitude != null && dp.MoonAltitude > 0)
                    {
                        // Avoid duplicates by checking if we already have this timestamp (with some tolerance)
                        if (!moonPoints.Any(p => Math.Abs((p.time - dp.TimeUtc).TotalMinutes) < 5))
                        {
                            moonPoints.Add((dp.TimeUtc, dp.MoonAltitude.Value));
                        }
                    }
                }
            }

            // A path needs at least two points to draw a line.
            if (moonPoints.Count < 2)
                return "";

            var points = moonPoints
                .OrderBy(p => p.time)
                .ToList()
                .Select(p => $"{GetXForTime(p.time):F1},{GetYForAltitude(p.altitude):F1}")
                .ToList();

            return $"M {string.Join(" L ", points)}";
        }

        /// <summary>
        /// Yields hour labels for the time axis, each with its x position.
        /// </summary>
        private IEnumerable<(string label, double x)> GetTimeLabels()
        {
            if (Preview?.AstronomicalDusk == null || Preview.AstronomicalDawn == null)
                yield break;

            var start = Preview.AstronomicalDusk.Value;
            var end = Preview.AstronomicalDawn.Value;
            var totalMinutes = (end - start).TotalMinutes;
            var hourIncrement = 1;

            // Nights longer than 600 minutes (10 hours) get a label every 2 hours, to keep the
            // labels from crowding.
            if (totalMinutes > 600) // More than 10 hours
            {
                hourIncrement = 2;
            }

            // Rounds dusk down to the whole hour and moves forward an hour if that falls before
            // dusk. Example: dusk at 19:42 gives a first label at 20:00. The times are treated as
            // UTC here.
            var current = new DateTime(start.Year, start.Month, start.Day, start.Hour, 0, 0, DateTimeKind.Utc);
            if (current < start) current = current.AddHours(1);

            while (current < end)
            {
                var x = GetXForTime(current);
                if (x >= _margin && x <= _margin + _chartWidth)
                {
                    // The label shows the hour converted to the local time of the process that
                    // renders the component.
                    yield return (current.ToLocalTime().ToString("HH:mm"), x);
                }

                current = current.AddHours(hourIncrement);
            }
        }

        /// <summary>
        /// Gives each new target the next palette entry in the order colours are first requested.
        /// The ninth distinct target wraps back to the first colour.
        /// </summary>
        private string GetColorForTarget(Guid targetId, string targetName)
        {
            if (!_targetColors.ContainsKey(targetId))
            {
                var colorIndex = _targetColors.Count % _colorPalette.Length;
                _targetColors[targetId] = _colorPalette[colorIndex];
            }
            return _targetColors[targetId];
        }

        /// <summary>
        /// Lists each distinct target once, in session order, with its colour and a running index.
        /// </summary>
        private IEnumerable<(string name, string color, int index)> GetTargetColors()
        {
            if (Preview?.Sessions == null) yield break;

            var seen = new HashSet<Guid>();
            var index = 0;
            foreach (var session in Preview.Sessions)
            {
                if (!seen.Contains(session.TargetId))
                {
                    seen.Add(session.TargetId);
                    yield return (session.TargetName, GetColorForTarget(session.TargetId, session.TargetName), index++);
                }
            }
        }

        /// <summary>
        /// Shortens long names so they end in "..". For maxLength 15, a 20-character name keeps its
        /// first 13 characters plus "..", which makes 15 in total.
        /// </summary>
        private string TruncateName(string name, int maxLength)
        {
            if (string.IsNullOrEmpty(name)) return "";
            if (name.Length > maxLength)
            {
                return name.Substring(0, maxLength - 2) + "..";
            }
            return name;
        }

        /// <summary>
        /// Writes the layers in painting order, so later elements sit on top: background, grid,
        /// minimum line, hour labels, then the target fills and curves, then the moon and the "now"
        /// marker.
        /// </summary>
        private string BuildSvgChart()
        {
            var sb = new StringBuilder();

            // Start SVG
            sb.AppendLine($"<svg width=\"100%\" height=\"100%\" viewBox=\"0 0 {_width} {_height}\" preserveAspectRatio=\"none\">");

            // Night gradient background
            sb.AppendLine("<defs>");
            sb.AppendLine("<linearGradient id=\"nightGradient\" x1=\"0%\" y1=\"0%\" x2=\"0%\" y2=\"100%\">");
            sb.AppendLine("<stop offset=\"0%\" style=\"stop-color:#1a1a2e;stop-opacity:1\" />");
            sb.AppendLine("<stop offset=\"100%\" style=\"stop-color:#0f0f1a;stop-opacity:1\" />");
            sb.AppendLine("</linearGradient>");
            sb.AppendLine("</defs>");

            // Background
            sb.AppendLine($"<rect x=\"{_margin}\" y=\"0\" width=\"{_chartWidth}\" height=\"{_chartHeight}\" fill=\"url(#nightGradient)\" />");

            // Horizontal altitude grid lines (30°, 60°, 90°)
            foreach (var alt in new[] { _margin, 60, 90 })
            {
                // With _chartHeight = 160, 60° maps to y ≈ 53.3 and 90° maps to y = 0, the top
                // edge.
                var y = GetYForAltitude(alt);
                sb.AppendLine($"<line x1=\"{_margin}\" y1=\"{y:F1}\" x2=\"{_margin + _chartWidth}\" y2=\"{y:F1}\" " +
                    $"stroke=\"#ffffff\" stroke-opacity=\"0.1\" stroke-width=\"1\" />");
                sb.AppendLine($"<text x=\"{25}\" y=\"{y + 4:F1}\" fill=\"#666\" font-size=\"10\" text-anchor=\"end\">{alt}°</text>");
            }

            // 15° minimum line
            var minY = GetYForAltitude(_minAltitude);
            sb.AppendLine($"<line x1=\"{_margin}\" y1=\"{minY:F1}\" x2=\"{_margin + _chartWidth}\" y2=\"{minY:F1}\" " +
                $"stroke=\"#ff4444\" stroke-opacity=\"0.5\" stroke-width=\"1.5\" stroke-dasharray=\"4,2\" />");

            // Time axis labels
            foreach (var (label, x) in GetTimeLabels())
            {
                // Hour labels sit in the strip below the plot, and each one has a faint vertical
                // gridline.
                sb.AppendLine($"<text x=\"{x:F1}\" y=\"{_chartHeight + 15}\" fill=\"#666\" font-size=\"9\" text-anchor=\"middle\">{label}</text>");
                sb.AppendLine($"<line x1=\"{x:F1}\" y1=\"0\" x2=\"{x:F1}\" y2=\"{_chartHeight}\" " +
                    $"stroke=\"#ffffff\" stroke-opacity=\"0.05\" stroke-width=\"1\" />");
            }

            // Draw altitude curves for each session
            var addedTargets = new HashSet<Guid>();
            // Sessions are drawn in start-time order, so that order also decides which target
            // first claims each palette colour.
            foreach (var session in Preview!.Sessions.OrderBy(s => s.StartTimeUtc))
            {
                if (session.AltitudeData == null || !session.AltitudeData.Any())
                    continue;

                var pathData = GetPathData(session);
                var fillPathData = GetFillPathData(session);
                var color = GetColorForTarget(session.TargetId, session.TargetName);

                // Draw fill (shaded area) first
                if (!string.IsNullOrEmpty(fillPathData))
                {
                    // The fill goes before the curve so the stroke stays visible on top of the
                    // translucent area.
                    sb.AppendLine($"<path d=\"{fillPathData}\" fill=\"{color}\" fill-opacity=\"0.2\" />");
                }

                // Draw the curve
                if (!string.IsNullOrEmpty(pathData))
                {
                    sb.AppendLine($"<path d=\"{pathData}\" fill=\"none\" stroke=\"{color}\" stroke-width=\"2\" stroke-linejoin=\"round\" />");
                }

                // Add target name label (only once per target)
                if (!addedTargets.Contains(session.TargetId))
                {
                    addedTargets.Add(session.TargetId);
                    // The name is placed just right of the session's start. Each new target moves
                    // down 12 units, so the third target's label sits at y = 39.
                    var labelX = GetXForTime(session.StartTimeUtc) + 5;
                    var labelY = 15 + (addedTargets.Count - 1) * 12; // Staggered labels at top
                    var displayName = TruncateName(session.TargetName, 15);
                    if (session.PanelNumber is not null)
                    {
                        displayName += $" P{session.PanelNumber}";
                    }
                    // The name is HTML-encoded because the whole SVG is injected as raw markup.
                    sb.AppendLine($"<text x=\"{labelX:F1}\" y=\"{labelY}\" fill=\"{color}\" font-size=\"10\" font-weight=\"bold\">{System.Net.WebUtility.HtmlEncode(displayName)}</text>");
                }
            }

            // Draw moon altitude curve (collected from all sessions with moon data)
            var moonPath = GetMoonPath();
            if (!string.IsNullOrEmpty(moonPath))
            {
                sb.AppendLine($"<path d=\"{moonPath}\" fill=\"none\" stroke=\"#a0a0a0\" stroke-width=\"1\" stroke-opacity=\"0.5\" />");
            }

            // Draw "now" indicator if within the range
            var now = DateTime.UtcNow;
            // The marker only appears while the current UTC time is between dusk and dawn.
            if (now >= Preview.AstronomicalDusk && now <= Preview.AstronomicalDawn)
            {
                var nowX = GetXForTime(now);
                sb.AppendLine($"<line x1=\"{nowX:F1}\" y1=\"0\" x2=\"{nowX:F1}\" y2=\"{_chartHeight}\" " +
                    $"stroke=\"#ffff00\" stroke-width=\"2\" />");
                sb.AppendLine($"<text x=\"{nowX:F1}\" y=\"{_chartHeight + 15}\" fill=\"#ffff00\" font-size=\"9\" text-anchor=\"middle\">NOW</text>");
            }

            // End SVG            
            sb.AppendLine("</svg>");
            return sb.ToString();
        }
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Blazor uses the fixed sequence numbers 0–5 to diff renders, so each must stay tied
            // to its position in the code.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "bg-gray-900 rounded-lg p-2 relative");
            __builder.AddAttribute(2, "style", "height: " + (((MarkupString)(Height + "px"))) + ";");
            if (Preview != null && Preview.AstronomicalDusk != null && Preview.AstronomicalDawn != null)
            {
                // The SVG string is emitted as raw markup, and with preserveAspectRatio="none" it
                // stretches to fill the container's width and the given height.
                __builder.AddContent(3, (MarkupString)(BuildSvgChart()));
                // A static legend in the top-right corner explains the moon line, the dashed
                // minimum-altitude line and the "now" marker.
                __builder.AddMarkupContent(4, @"<div class=""absolute top-2 right-2 flex flex-wrap gap-2 text-xs""><span class=""flex items-center gap-1""><span class=""w-3 h-0.5 bg-gray-400""></span>
                <span class=""text-gray-400"">Moon</span></span>
            <span class=""flex items-center gap-1""><span class=""w-3 h-0.5 bg-red-500 opacity-50"" style=""border-style: dashed;""></span>
                <span class=""text-gray-400"">Horizon</span></span>
            <span class=""flex items-center gap-1""><span class=""w-0.5 h-3 bg-yellow-400""></span>
                <span class=""text-gray-400"">Now</span></span></div>");
            }
            else
            {
                // Shown when Preview or either twilight time is missing, since without both times
                // no x positions can be computed.
                __builder.AddMarkupContent(5, @"<div class=""flex items-center justify-center h-full text-gray-500"">
            No altitude data available
        </div>");
            }
            __builder.CloseElement();
        }

    }
}
