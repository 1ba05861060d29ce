/*
 * Builds the tooltip content for the night schedule chart and loads meridian flip settings for the
 * current observatory and equipment. The tooltip reads the X value of the first hovered chart
 * point, turns it into a time, and looks up the session scheduled then. With a session it shows
 * target, filter, altitude, azimuth and moon details; without one it lists only the values of any
 * hovered "Moon" series points. Meridian flip settings come from the client configuration matching
 * the observatory and equipment, and are cached per pair in _meridianFlipSettingsCache, null
 * results included, until a forced reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Charts;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Night schedule preview for a single night.
/// </summary>
public partial class NightSchedulePreview : ApplicationComponentBase, IDisposable
{
    #region Private Classes

    private partial class ChartDataPoint
    {
    }

    /// <summary>
    /// Pairs a stored value with its display text; both default to an empty string rather than
    /// null.
    /// </summary>
    private class StartTimeOption
    {
        public string Value { get; set; } = "";
        public string Display { get; set; } = "";
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// The context is read only when the chart renders the fragment; anything other than a
    /// non-empty List&lt;ChartTooltipInfo&gt; renders nothing.
    /// </summary>
    private RenderFragment GetChartTooltipTemplate(object context) => builder =>
    {
        var tooltipItems = context as List<ChartTooltipInfo>;
        if (tooltipItems == null || !tooltipItems.Any())
            return;

        var firstItem = tooltipItems.FirstOrDefault();
        // Only the first hovered item's X value sets the time; if it cannot be resolved, the
        // tooltip shows the current observatory time.
        var pointTime = ResolveTooltipPointTime(firstItem?.PointX) ?? GetObservatoryNow();
        var timeStr = pointTime.ToString("HH:mm");
        // A null session selects the "No target scheduled" branch below.
        var session = GetSessionAtTime(pointTime);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "background: #1a1a2e; color: #fff; padding: 8px; border-radius: 4px; font-size: 11px; min-width: 180px; box-shadow: 0 4px 6px rgba(0,0,0,0.3);");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "style", "font-weight: bold; color: #ffd700; border-bottom: 1px solid #333; padding-bottom: 4px; margin-bottom: 4px;");
        builder.AddContent(4, "Time ");
        builder.AddContent(5, timeStr);
        builder.CloseElement();

        if (session != null)
        {
            // The altitude point is optional; each value below falls back to session-level data
            // when it is missing.
            var altitudePoint = GetAltitudeDataAtTime(session, pointTime);
            var sessionFilter = altitudePoint?.Filter ?? session.EffectiveFilterName;
            // Use session's moon distance when the altitude point has none
            var sessionMoonDist = altitudePoint?.MoonDistance ?? session.MoonDistance;
            // Get azimuth from altitude point (valid even outside session execution phase)
            var azimuth = altitudePoint?.Azimuth ?? 0d;
            // Without an altitude point the session's average altitude is shown, and azimuth is
            // shown as 0°.
            var altitude = altitudePoint == null ? session.AverageAltitude : altitudePoint.Altitude;
            double moonIllumination = session.MoonIllumination;

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", "color: #4ec9b0; font-weight: 600; margin-bottom: 4px;");
            builder.AddContent(8, "Target ");
            builder.AddContent(9, session.TargetName);
            // A panel number of 3, for example, appends " (P3)"; sessions without a panel get no
            // suffix.
            builder.AddContent(10, session.PanelNumber.HasValue ? $" (P{session.PanelNumber})" : "");
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "style", "display: grid; gap: 2px;");

            builder.OpenElement(13, "div");
            builder.AddContent(14, "Filter: ");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "style", "color: #569cd6; font-family: monospace;");
            builder.AddContent(17, sessionFilter);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddContent(19, "Altitude: ");
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "style", "font-family: monospace;");
            // F1 rounds to one decimal in the current culture, so 45.678 displays as "45.7".
            builder.AddContent(22, altitude.ToString("F1"));
            builder.AddContent(23, "°");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddContent(25, "Azimuth: ");
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "style", "font-family: monospace;");
            // F0 rounds to a whole degree, so 179.6 displays as "180".
            builder.AddContent(28, azimuth.ToString("F0"));
            builder.AddContent(29, "°");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddContent(31, "Moon: ");
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "style", "font-family: monospace;");
            builder.AddContent(34, sessionMoonDist.ToString("F0"));
            builder.AddContent(35, "°");
            builder.CloseElement();
            builder.AddContent(36, " ");
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "style", "color: #888;");
            builder.AddContent(39, "(");
            builder.AddContent(40, moonIllumination.ToString("F0"));
            builder.AddContent(41, "%)");
            builder.CloseElement();
            builder.CloseElement();

            // The minimum moon distance row appears only for a positive requirement; null or zero
            // omits it.
            if (session.RequiredMoonDistance.HasValue && session.RequiredMoonDistance.Value > 0)
            {
                builder.OpenElement(42, "div");
                builder.AddContent(43, "Min req: ");
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "style", "font-family: monospace;");
                builder.AddContent(46, session.RequiredMoonDistance.Value.ToString("F0"));
                builder.AddContent(47, "°");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the grid div opened at sequence 11.
            builder.CloseElement();
        }
        else
        {
            // Inserted as raw markup because the text is constant.
            builder.AddMarkupContent(48, "<div style=\"color: #888;\">No target scheduled</div>");
            // Only items whose series name is exactly "Moon" add a row, one per matching item;
            // PointY is written as the chart supplied it.
            foreach (var item in tooltipItems.Where(p => p.SeriesName == "Moon"))
            {
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "style", "color: #888;");
                builder.AddContent(51, "Moon: ");
                builder.AddContent(52, item.PointY);
                builder.AddContent(53, "°");
                builder.CloseElement();
            }
        }

        // Closes the outer tooltip div opened at sequence 0.
        builder.CloseElement();
    };

    /// <summary>
    /// Returns cached settings unless forceReload is set; otherwise queries client configurations
    /// and stores the outcome for the observatory and equipment pair.
    /// </summary>
    private async Task<MeridianFlipSettingsDto?> GetMeridianFlipSettingsAsync(bool forceReload = false)
    {
        // Without an observatory id or equipment id there is no key, so null is returned and
        // nothing is cached.
        if (_observatory?.Id == null || EquipmentId == null)
            return null;

        // Settings are cached per observatory and equipment, so switching either one triggers a
        // new lookup.
        var cacheKey = (_observatory.Id, EquipmentId.Value);

        // Check cache first (unless force reload is requested)
        if (!forceReload && _meridianFlipSettingsCache.TryGetValue(cacheKey, out var cachedSettings))
        {
            return cachedSettings;
        }

        // Try to get from client configuration (which IS observatory+equipment specific)
        MeridianFlipSettingsDto? settings = null;
        try
        {
            // Loads every configuration and filters here; the first one matching both ids is used.
            var allConfigs = await ClientConfigService.GetAllConfigurationsAsync();
            var clientConfig = allConfigs?.FirstOrDefault(c =>
                c.ObservatoryId == _observatory.Id &&
                c.EquipmentId == EquipmentId.Value);
            
            // Settings are built only when flip is enabled; a missing or disabled configuration
            // leaves the result null.
            if (clientConfig?.MeridianFlipEnabled == true)
            {
                settings = new MeridianFlipSettingsDto
                {
                    Enabled = clientConfig.MeridianFlipEnabled,
                    MinutesAfterMeridian = clientConfig.MeridianFlipMinutesAfterMeridian,
                    PauseTimeBeforeFlipMinutes = clientConfig.MeridianFlipPauseMinutes,
                    MaxMinutesToMeridian = clientConfig.MeridianFlipMaxMinutesToMeridian
                };
            }
        }
        catch (Exception ex)
        {
            // A failed load is logged and treated as no settings; that null is then cached, so
            // later calls skip the service until forceReload is passed.
            Logger.LogWarning(ex, "Failed to load client configuration for meridian flip settings");
        }

        // Cache the result (even null, to avoid repeated API calls)
        _meridianFlipSettingsCache[cacheKey] = settings;
        // Null means meridian flip is disabled, unconfigured or could not be loaded.
        return settings;
    }

    #endregion
}
