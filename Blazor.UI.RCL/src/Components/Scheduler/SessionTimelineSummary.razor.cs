/*
 * Draws one night's timeline for Date: a header with an optional weather badge, a bar on which the
 * astronomical night, session blocks, separators and hour ticks are placed, hour labels sized to
 * the screen width, and a summary line. OnParametersSetAsync stores the night's astronomical data
 * in _astroData, and BuildRenderTree reads that field, so the dusk and dawn markers appear only
 * after the data has loaded. Every position on the bar is the minutes from nightStart divided by
 * the window's total minutes, times 100, and Percent writes it as a CSS percentage. CalculateGaps
 * adds up the minutes of the window that no session covers.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Scheduler;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Blazor.Model.SessionData;
using Shared.Model.DTO.Astro;
using Shared.Services.Astronomy.Interfaces;

namespace Blazor.UI.RCL.Components.Scheduler;

public class SessionTimelineSummary : ApplicationComponentBase
{
    /// <summary>
    /// Its date part anchors both the default window and the astronomical lookup, so any time of
    /// day in Date is ignored there.
    /// </summary>
    [Parameter, EditorRequired]
    public DateTime Date { get; set; }

    [Parameter, EditorRequired]
    public List<ScheduledSessionDto> Sessions { get; set; } = new();

    /// <summary>
    /// Null hides the weather badge; otherwise the value picks a color in GetWeatherColor and is
    /// shown rounded to a whole number.
    /// </summary>
    [Parameter]
    public double? WeatherQuality { get; set; }

    /// <summary>
    /// When null, the window starts at 18:00 on Date.
    /// </summary>
    [Parameter]
    public DateTime? NightStart { get; set; }

    /// <summary>
    /// When null, the window ends at 06:00 on the day after Date.
    /// </summary>
    [Parameter]
    public DateTime? NightEnd { get; set; }

    [Inject]
    private SessionData SessionData { get; set; } = default!;

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    [Inject]
    private IAstronomyService AstronomyService { get; set; } = default!;

    /// <summary>
    /// The night of Date at the selected observatory; null while it is loading or without an
    /// observatory.
    /// </summary>
    private AstronomicalData? _astroData;

    /// <summary>
    /// SessionData holds a single night, so it is taken as is only when it is the night of Date;
    /// any other Date, as in a list of several nights, has its own night computed.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var observatory = SessionData.SelectedObservatory;
        // Cached data is reused only when SessionData reports no difference for this Date and
        // observatory; otherwise, with no observatory selected, the field is null and the bar
        // shows no night band. The date is passed with Unspecified kind, which drops any UTC or
        // local marking from Date.
        _astroData = !SessionData.HasDifferentAstroData(Date, observatory?.Id)
            ? SessionData.CurrentAstronomicalData
            : observatory is null
                ? null
                : await AstronomyService.GetAstronomicalDataAsync(observatory, DateTime.SpecifyKind(Date.Date, DateTimeKind.Unspecified));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-4 p-4 bg-gray-50 dark:bg-gray-900 rounded-lg border border-gray-200 dark:border-gray-700");

        // Header with weather badge
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex items-center justify-between mb-3");
        builder.AddMarkupContent(4, "<h6 class=\"text-sm font-semibold text-gray-900 dark:text-white\">Night Timeline</h6>");
        if (WeatherQuality.HasValue)
        {
            var quality = WeatherQuality.Value;
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "flex items-center gap-2");
            builder.AddMarkupContent(7, "<span class=\"text-xs text-gray-600 dark:text-gray-400\">Weather:</span>");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "w-8 h-8 rounded-full flex items-center justify-center");
            builder.AddAttribute(10, "style", "background-color: " + GetWeatherColor(quality));
            builder.AddAttribute(11, "title", "Weather Quality: " + quality.ToString("F0"));
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "text-white text-xs font-bold");
            builder.AddContent(14, quality.ToString("F0"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Sorting by start puts the blocks in time order and lets the separator loop treat each
        // next element as the following session.
        var sortedSessions = Sessions.OrderBy(s => s.StartTimeUtc).ToList();
        // With both defaults the window is 12 hours, so totalMinutes is 720 and hourCount is 12.
        var nightStart = NightStart ?? Date.Date.AddHours(18);
        var nightEnd = NightEnd ?? Date.Date.AddDays(1).AddHours(6);
        var totalMinutes = (nightEnd - nightStart).TotalMinutes;
        // Rounds up, so a 9.5 hour window gives hourCount 10 and the final tick and label beyond
        // the end are dropped by the later checks.
        var hourCount = (int)Math.Ceiling((nightEnd - nightStart).TotalHours);

        // Timeline bar
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "relative h-16 bg-gray-200 dark:bg-gray-800 rounded overflow-hidden");

        // Dusk and dawn are those of the night of Date, loaded in OnParametersSetAsync.
        var astroData = _astroData;
        var astroDusk = astroData?.AstronomicalBegin;
        var astroDawn = astroData?.AstronomicalEnd;
        // The band and both markers need dusk and dawn together; if either is missing, none of
        // them is drawn.
        if (astroDusk.HasValue && astroDawn.HasValue)
        {
            // Converted to local time so these values share an axis with nightStart, which is a
            // local clock time.
            var duskLocal = astroDusk.Value.ToLocalTime();
            var dawnLocal = astroDawn.Value.ToLocalTime();
            // With the default window and dusk at 20:30, nightLeft is 150 / 720 * 100 ≈ 20.83
            // percent.
            var nightLeft = (duskLocal - nightStart).TotalMinutes / totalMinutes * 100;
            var nightWidth = (dawnLocal - duskLocal).TotalMinutes / totalMinutes * 100;

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "absolute top-0 h-full bg-indigo-900 dark:bg-indigo-950 opacity-30");
            builder.AddAttribute(20, "style", "left: " + Percent(nightLeft) + "%; width: " + Percent(nightWidth) + "%;");
            builder.AddAttribute(21, "title", "Astronomical Night: " + duskLocal.ToString("HH:mm") + " - " + dawnLocal.ToString("HH:mm"));
            builder.CloseElement();

            // The dusk marker sits on the left edge of the band.
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "absolute top-0 h-full w-0.5 bg-indigo-500 dark:bg-indigo-400");
            builder.AddAttribute(24, "style", "left: " + Percent(nightLeft) + "%;");
            builder.AddAttribute(25, "title", "Astronomical Dusk: " + duskLocal.ToString("HH:mm"));
            builder.AddMarkupContent(26, "<div class=\"absolute -top-1 -left-2 w-4 h-4 rotate-45 bg-indigo-500 dark:bg-indigo-400\"></div>");
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "absolute top-0 h-full w-0.5 bg-indigo-500 dark:bg-indigo-400");
            // The dawn marker sits at the band's right edge, nightLeft plus nightWidth.
            builder.AddAttribute(29, "style", "left: " + Percent(nightLeft + nightWidth) + "%;");
            builder.AddAttribute(30, "title", "Astronomical Dawn: " + dawnLocal.ToString("HH:mm"));
            builder.AddMarkupContent(31, "<div class=\"absolute -bottom-1 -left-2 w-4 h-4 rotate-45 bg-indigo-500 dark:bg-indigo-400\"></div>");
            builder.CloseElement();
        }

        // Session blocks
        foreach (var session in sortedSessions)
        {
            // The start is shifted to local time to match nightStart, while the width takes the
            // UTC difference, since a duration is the same in any zone. A session from 22:00 to
            // 23:30 local in the default window gives left 240 / 720 ≈ 33.33 percent and width 90
            // / 720 = 12.5 percent. Blocks outside the window get negative or over-100 offsets and
            // are cut off by the bar's overflow-hidden class.
            var left = (session.StartTimeUtc.ToLocalTime() - nightStart).TotalMinutes / totalMinutes * 100;
            var width = (session.EndTimeUtc - session.StartTimeUtc).TotalMinutes / totalMinutes * 100;

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "absolute top-0 h-full flex items-center justify-center text-xs font-medium text-white overflow-hidden z-10");
            // The block color comes from the filter name, so blocks on the same target can differ
            // in color.
            builder.AddAttribute(34, "style", "left: " + Percent(left) + "%; width: " + Percent(width) + "%; background-color: " + GetFilterColor(session.EffectiveFilterName) + ";");
            builder.AddAttribute(35, "title", session.TargetName + " - " + session.EffectiveFilterName + " (" + session.StartTimeUtc.ToLocalTime().ToString("HH:mm") + ")-(" + session.EndTimeUtc.ToLocalTime().ToString("HH:mm") + ")");
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "truncate px-1");
            builder.AddContent(38, session.TargetName);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Separators between sessions
        for (int i = 0; i < sortedSessions.Count - 1; i++)
        {
            var session = sortedSessions[i];
            var left = (session.StartTimeUtc.ToLocalTime() - nightStart).TotalMinutes / totalMinutes * 100;
            var width = (session.EndTimeUtc - session.StartTimeUtc).TotalMinutes / totalMinutes * 100;

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "absolute top-0 h-full w-0.5 bg-white dark:bg-gray-900 z-20");
            builder.AddAttribute(41, "style", "left: " + Percent(left + width) + "%;");
            builder.CloseElement();
        }

        // Hour ticks
        for (int hour = 1; hour < hourCount; hour++)
        {
            var tickTime = nightStart.AddHours(hour);
            if (tickTime <= nightEnd)
            {
                var tickLeft = (tickTime - nightStart).TotalMinutes / totalMinutes * 100;
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "absolute bottom-0 w-px h-4 bg-gray-600 dark:bg-gray-300 z-30");
                builder.AddAttribute(44, "style", "left: " + Percent(tickLeft) + "%;");
                builder.AddAttribute(45, "title", tickTime.ToString("HH:mm"));
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        // Hour labels
        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "mt-1");

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "hidden lg:flex justify-between text-xs text-gray-600 dark:text-gray-400");
        // On large screens every hour gets a label, from hour 0 to hourCount, and even hours are
        // bold; the check against nightEnd drops a last label that would fall past the end of the
        // window.
        for (int hour = 0; hour <= hourCount; hour++)
        {
            var labelTime = nightStart.AddHours(hour);
            if (labelTime <= nightEnd)
            {
                builder.OpenElement(50, "span");
                builder.AddAttribute(51, "class", hour % 2 == 0 ? "font-semibold" : "");
                builder.AddContent(52, labelTime.ToString("HH:mm"));
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "hidden md:flex lg:hidden justify-between text-xs text-gray-600 dark:text-gray-400");
        // On medium screens only every second hour is labeled.
        for (int hour = 0; hour <= hourCount; hour += 2)
        {
            var labelTime = nightStart.AddHours(hour);
            if (labelTime <= nightEnd)
            {
                builder.OpenElement(56, "span");
                builder.AddAttribute(57, "class", "font-semibold");
                builder.AddContent(58, labelTime.ToString("HH:mm"));
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        // On small screens five labels are always shown, at +0, +3, +6 and +9 hours and at
        // nightEnd, whatever the window's length, and are spread evenly by justify-between rather
        // than by time.
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "flex md:hidden justify-between text-xs text-gray-600 dark:text-gray-400");
        builder.OpenElement(62, "span");
        builder.AddAttribute(63, "class", "font-semibold");
        builder.AddContent(64, nightStart.ToString("HH:mm"));
        builder.CloseElement();
        builder.OpenElement(66, "span");
        builder.AddContent(67, nightStart.AddHours(3).ToString("HH:mm"));
        builder.CloseElement();
        builder.OpenElement(69, "span");
        builder.AddContent(70, nightStart.AddHours(6).ToString("HH:mm"));
        builder.CloseElement();
        builder.OpenElement(72, "span");
        builder.AddContent(73, nightStart.AddHours(9).ToString("HH:mm"));
        builder.CloseElement();
        builder.OpenElement(75, "span");
        builder.AddAttribute(76, "class", "font-semibold");
        builder.AddContent(77, nightEnd.ToString("HH:mm"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Summary
        var gapMinutes = CalculateGaps(sortedSessions, nightStart, nightEnd);

        builder.OpenElement(78, "div");
        builder.AddAttribute(79, "class", "mt-3 flex flex-wrap gap-4 text-xs text-gray-600 dark:text-gray-400");

        builder.OpenElement(80, "span");
        builder.OpenElement(81, "strong");
        // Counts every session passed in, including any that fall outside the window.
        builder.AddContent(82, Sessions.Count);
        builder.CloseElement();
        builder.AddMarkupContent(83, " sessions");
        builder.CloseElement();

        builder.OpenElement(85, "span");
        builder.OpenElement(86, "strong");
        // Sums the planned durations, which need not match the lengths of the drawn blocks.
        builder.AddContent(87, Sessions.Sum(s => s.PlannedDurationMinutes).ToString("F0"));
        builder.CloseElement();
        builder.AddMarkupContent(88, " min planned");
        builder.CloseElement();

        builder.OpenElement(90, "span");
        builder.OpenElement(91, "strong");
        // Several sessions on the same ScheduledTargetId count as one target.
        builder.AddContent(92, Sessions.Select(s => s.ScheduledTargetId).Distinct().Count());
        builder.CloseElement();
        builder.AddMarkupContent(93, " targets");
        builder.CloseElement();

        // The gap figure is left out when the sessions cover the whole window.
        if (gapMinutes > 0)
        {
            builder.OpenElement(94, "span");
            builder.AddAttribute(95, "class", "text-yellow-600 dark:text-yellow-400");
            builder.OpenElement(96, "strong");
            builder.AddContent(97, gapMinutes.ToString("F0"));
            builder.CloseElement();
            builder.AddMarkupContent(98, " min gaps");
            builder.CloseElement();
        }

        // Reads the same _astroData snapshot as the night band, so the summary and the band agree.
        if (astroData != null && astroData.AstronomicalEnd.HasValue && astroData.AstronomicalBegin.HasValue)
        {
            // End minus Begin, because the night runs from the evening Begin to the following
            // morning's End.
            var astroNightMinutes = (astroData.AstronomicalEnd.Value - astroData.AstronomicalBegin.Value).TotalMinutes;
            builder.OpenElement(99, "span");
            builder.AddAttribute(100, "class", "text-indigo-600 dark:text-indigo-400");
            builder.OpenElement(101, "strong");
            builder.AddContent(102, astroNightMinutes.ToString("F0"));
            builder.CloseElement();
            builder.AddMarkupContent(103, " min astro night");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// InvariantCulture keeps a dot as the decimal separator in the style string, which CSS
    /// requires even when the current culture writes decimals with a comma.
    /// </summary>
    private static string Percent(double value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Bands are checked from the top, so the first match wins: 65 gives lime, 20 gives orange, and
    /// anything below 20, including negatives, gives red.
    /// </summary>
    private string GetWeatherColor(double quality)
    {
        return quality switch
        {
            >= 80 => "#10b981", // Green
            >= 60 => "#84cc16", // Lime
            >= 40 => "#eab308", // Yellow
            >= 20 => "#f97316", // Orange
            _ => "#ef4444"      // Red
        };
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so "ha" or "LUM" get the default gray, as does a null
    /// name, which falls to the discard arm.
    /// </summary>
    private string GetFilterColor(string filter)
    {
        return filter switch
        {
            "Lum" or "Luminance" or "L" => "#9ca3af", // Gray
            "Red" or "R" => "#ef4444",                 // Red
            "Green" or "G" => "#10b981",               // Green
            "Blue" or "B" => "#3b82f6",                // Blue
            "Ha" or "Halpha" => "#dc2626",             // Dark Red
            "OIII" or "O3" => "#06b6d4",               // Cyan
            "SII" or "S2" => "#f59e0b",                // Amber
            "Sho" => "#a855f7",                        // Purple
            "Hoo" => "#ec4899",                        // Pink
            _ => "#6b7280"                             // Default gray
        };
    }

    /// <summary>
    /// Returns 0 for an empty list, otherwise the sum of the lead-in, between-session and trailing
    /// gaps, adding only positive differences. For the window 18:00 to 06:00 with sessions from
    /// 19:00 to 21:00 and 20:30 to 23:00, this gives 60 + 0 (overlap) + 420 = 480 minutes.
    /// </summary>
    private double CalculateGaps(List<ScheduledSessionDto> sessions, DateTime nightStart, DateTime nightEnd)
    {
        if (!sessions.Any())
            return 0;

        double totalGaps = 0;
        // Sorts again on its own, so the result does not depend on the order the caller passes in.
        var sortedSessions = sessions.OrderBy(s => s.StartTimeUtc).ToList();

        // Gap at start
        var firstSession = sortedSessions.First();
        // A first session that starts at or before nightStart adds no lead-in gap.
        if (firstSession.StartTimeUtc.ToLocalTime() > nightStart)
        {
            totalGaps += (firstSession.StartTimeUtc.ToLocalTime() - nightStart).TotalMinutes;
        }

        // Gaps between sessions
        for (int i = 0; i < sortedSessions.Count - 1; i++)
        {
            var currentEnd = sortedSessions[i].EndTimeUtc.ToLocalTime();
            var nextStart = sortedSessions[i + 1].StartTimeUtc.ToLocalTime();

            if (nextStart > currentEnd)
            {
                totalGaps += (nextStart - currentEnd).TotalMinutes;
            }
        }

        // Gap at end
        var lastSession = sortedSessions.Last();
        // A last session that ends at or after nightEnd adds no trailing gap.
        if (lastSession.EndTimeUtc.ToLocalTime() < nightEnd)
        {
            totalGaps += (nightEnd - lastSession.EndTimeUtc.ToLocalTime()).TotalMinutes;
        }

        return totalGaps;
    }
}
