/*
 * Builds the bodies of five cards for the deep-sky object detail view as hand-written render-tree
 * fragments: an object image, grouped alternative names, a live position summary, an altitude
 * chart and a sky atlas centred on the target. Each fragment reads the component's fields
 * (deepSkyObject, deepSkyObjectDetail, isLoading, alternativeNames, the current position values
 * and the chart time window) only when it renders, so it shows whatever state the rest of the
 * component set beforehand. When the data a card needs is null, its fragment falls back to a
 * loading or empty placeholder. Clicks and switch changes go back through EventCallbacks bound to
 * this component, so each handler triggers a re-render.
 */
#nullable disable
namespace Blazor.UI.RCL.Components.DeepSkyObjects;

using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using Blazor.Model.SessionData;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Cards;

/// <summary>
/// Core DSO detail component containing all shared logic between modern and legacy views.
/// </summary>
public partial class DeepSkyObjectDetailCore : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// RenderFragment for DeepSkyObjectImage card content.
    /// </summary>
    /// <value>The render fragment.</value>
    private RenderFragment DsoImageCardContent => __builder =>
    {
        // The sequence numbers are literals that stay fixed for each position inside this lambda,
        // which lets Blazor's diff match frames between renders; reusing a number in another
        // branch or computing it would break that matching.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "flex items-center justify-center h-full min-h-0 overflow-hidden am-rounded-lg");
        __builder.OpenComponent<DsoImageDisplay>(2);
        __builder.AddComponentParameter(3, "DeepSkyObject", deepSkyObject);
        // Before the details have loaded, deepSkyObjectDetail can be null; the null-conditional
        // then passes null ImageData to the image component instead of throwing.
        __builder.AddComponentParameter(4, "ImageData", deepSkyObjectDetail?.ImageData);
        __builder.AddComponentParameter(5, "ShowCaption", false);
        __builder.AddComponentParameter(6, "FitToContainer", true);
        __builder.AddComponentParameter(7, "CssClass", "w-full h-full object-cover am-rounded-lg");
        // The wrapper's overflow-hidden clips the image after it is scaled by 2.5, so only the
        // central part of the picture shows inside the card.
        __builder.AddComponentParameter(8, "Style", "transform: scale(2.5); object-fit: cover;");
        __builder.CloseComponent();
        __builder.CloseElement();
    };

    /// <summary>
    /// RenderFragment for Alternative Names card content.
    /// </summary>
    /// <value>The render fragment.</value>
    private RenderFragment AlternativeNamesCardContent => __builder =>
    {
        // Loading takes precedence: while isLoading is true the spinner shows even if
        // alternativeNames still holds entries from an earlier load.
        if (isLoading)
        {
            __builder.OpenComponent<LoadingSpinner>(0);
            __builder.CloseComponent();
        }
        else if (alternativeNames?.Any() == true)
        {
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "space-y-2.5");
            // Groups come from GetDisplayedNames rather than alternativeNames directly, so
            // collapsing hides names here. A null Catalog falls into the "Unknown" group, and the
            // groups are sorted by key.
            foreach (var catalogGroup in GetDisplayedNames().GroupBy(n => n.Catalog ?? "Unknown").OrderBy(g => g.Key))
            {
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "w-full");
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "mb-1 flex flex-wrap items-center text-xs font-semibold uppercase tracking-wide text-gray-500 dark:text-gray-400");
                __builder.OpenElement(7, "span");
                __builder.AddAttribute(8, "class", "mr-2");
                __builder.AddContent(9, catalogGroup.Key);
                __builder.CloseElement();
                // The count hint appears only on the Unknown group, and only while the list is
                // collapsed and names are hidden. The total is that group's count plus the hidden
                // count, so 10 shown and 25 hidden give "(showing 10 of 35)".
                if (catalogGroup.Key.Equals("Unknown", StringComparison.OrdinalIgnoreCase) && GetHiddenNamesCount() > 0 && !showAllNames)
                {
                    __builder.OpenElement(10, "span");
                    __builder.AddAttribute(11, "class", "text-xs text-gray-500");
                    __builder.AddContent(12, $"(showing 10 of {catalogGroup.Count() + GetHiddenNamesCount()})");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "flex flex-wrap gap-1 max-w-full overflow-hidden");
                // Within one catalog, names are ordered by ascending Priority, so lower values
                // come first.
                foreach (var name in catalogGroup.OrderBy(n => n.Priority))
                {
                    __builder.OpenElement(15, "span");
                    __builder.AddAttribute(16, "class", "px-2 py-1 bg-blue-100 dark:bg-blue-900 text-blue-800 dark:text-blue-200 text-xs rounded-md whitespace-nowrap flex-shrink-0");
                    __builder.AddContent(17, name.Name);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // The toggle button renders whenever any names are hidden, whether or not the list is
            // expanded. The same check also decides which label it shows.
            if (GetHiddenNamesCount() > 0)
            {
                __builder.OpenElement(18, "div");
                __builder.AddAttribute(19, "class", "mt-3 text-center");
                __builder.OpenElement(20, "button");
                // Because the callback is created with this component as receiver,
                // ToggleShowAllNames is followed by a re-render that reads the flipped
                // showAllNames value.
                __builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleShowAllNames));
                __builder.AddAttribute(22, "class", "am-action-btn");
                if (showAllNames)
                {
                    __builder.AddMarkupContent(23, "<i class=\"fas fa-chevron-up mr-1\"></i>");
                    __builder.AddContent(24, localizer["ShowLess"].Value);
                }
                else
                {
                    __builder.AddMarkupContent(25, "<i class=\"fas fa-chevron-down mr-1\"></i>");
                    // The hidden count is passed as the format argument of the localized
                    // "Show0More" string.
                    __builder.AddContent(26, localizer["Show0More", GetHiddenNamesCount()].Value);
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // Closes the outer container opened for the groups, after the button, so the button
            // sits inside the same spaced block.
            __builder.CloseElement();
        }
        else
        {
            // Reached when nothing is loading and alternativeNames is null or empty.
            __builder.OpenElement(27, "div");
            __builder.AddAttribute(28, "class", "text-center py-4 text-gray-500");
            __builder.AddMarkupContent(29, "<i class=\"fas fa-search text-2xl mb-2\"></i>");
            __builder.OpenElement(30, "p");
            __builder.AddContent(31, localizer["NotAvailable"].Value);
            __builder.CloseElement();
            __builder.CloseElement();
        }
    };

    /// <summary>
    /// RenderFragment for Current Position card content.
    /// </summary>
    /// <value>The render fragment.</value>
    private RenderFragment CurrentPositionCardContent => __builder =>
    {
        // Four cells in a grid of two columns on narrow screens and four columns from the md
        // breakpoint up.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "grid grid-cols-2 md:grid-cols-4 gap-4");

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "text-center");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "text-sm text-gray-500");
        __builder.AddContent(6, localizer["Altitude"].Value);
        __builder.CloseElement();
        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "text-2xl font-bold text-blue-600");
        // "F1" rounds to one decimal in the current culture, so 45.678 shows as "45.7°" (or with a
        // comma separator in some cultures); the azimuth below uses the same format.
        __builder.AddContent(9, currentAltitude.ToString("F1") + "°");
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(10, "div");
        __builder.AddAttribute(11, "class", "text-center");
        __builder.OpenElement(12, "div");
        __builder.AddAttribute(13, "class", "text-sm text-gray-500");
        __builder.AddContent(14, localizer["Azimuth"].Value);
        __builder.CloseElement();
        __builder.OpenElement(15, "div");
        __builder.AddAttribute(16, "class", "text-2xl font-bold text-blue-600");
        __builder.AddContent(17, currentAzimuth.ToString("F1") + "°");
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(18, "div");
        __builder.AddAttribute(19, "class", "text-center");
        __builder.OpenElement(20, "div");
        __builder.AddAttribute(21, "class", "text-sm text-gray-500");
        __builder.AddContent(22, localizer["Status"].Value);
        __builder.CloseElement();
        __builder.OpenElement(23, "div");
        // Both the colour class and the label come from currentObservableStatus; false shows the
        // rose colour with the "BelowHorizon" text.
        __builder.AddAttribute(24, "class", "text-lg font-semibold " + (currentObservableStatus ? "text-sky-600 dark:text-sky-300" : "text-rose-600 dark:text-rose-300"));
        __builder.AddContent(25, (currentObservableStatus ? localizer["Observable"] : localizer["BelowHorizon"]).Value);
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(26, "div");
        __builder.AddAttribute(27, "class", "text-center");
        __builder.OpenElement(28, "div");
        __builder.AddAttribute(29, "class", "text-sm text-gray-500");
        __builder.AddContent(30, localizer["LastUpdated"].Value);
        __builder.CloseElement();
        __builder.OpenElement(31, "div");
        __builder.AddAttribute(32, "class", "text-sm text-gray-600");
        // "T" is the current culture's long time pattern, so only the time of the last update
        // shows, not its date.
        __builder.AddContent(33, lastUpdateTime.ToString("T", CultureInfo.CurrentCulture));
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.CloseElement();
    };

    /// <summary>
    /// RenderFragment for Altitude Chart card content.
    /// </summary>
    /// <value>The render fragment.</value>
    private RenderFragment AltitudeChartCardContent => __builder =>
    {
        // The chart needs both a selected observatory and chart data. If the observatory and
        // object are known but the chart data is not there yet, the loading branch shows;
        // otherwise a no-data message appears.
        if (SessionData?.SelectedObservatory != null && deepSkyObjectDetail?.ChartData != null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "h-full min-h-0 flex flex-col");
            // The warning banner renders only when some filters of the selected equipment have no
            // moon avoidance profile. The list is fetched again below to build the comma-separated
            // names.
            if (GetSelectedEquipmentMissingMoonAvoidanceFilters().Any())
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "mb-3 rounded-lg border border-amber-300 bg-amber-50 px-3 py-2 text-sm text-amber-900 dark:border-amber-700 dark:bg-amber-950/40 dark:text-amber-100");
                __builder.AddContent(4, "Moon avoidance profiles missing for: ");
                __builder.AddContent(5, string.Join(", ", GetSelectedEquipmentMissingMoonAvoidanceFilters()));
                __builder.CloseElement();
            }
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "min-h-[18rem] flex-1");
            __builder.OpenComponent<LightweightAltitudeChart>(8);
            __builder.AddComponentParameter(9, "DeepSkyObject", deepSkyObject);
            __builder.AddComponentParameter(10, "Observatory", SessionData.SelectedObservatory);
            __builder.AddComponentParameter(11, "FilterProfilesByName", GetSelectedEquipmentMoonProfilesIncludingUnmapped());
            // The profiles map includes unmapped filters so the chart can draw them, but this flag
            // keeps those filters out of the observability result.
            __builder.AddComponentParameter(12, "ExcludeUnmappedFiltersFromObservability", true);
            // In modern view mode the chart neither fits its container nor offers fullscreen;
            // Height comes from GetPreferredModernChartHeight in both modes.
            __builder.AddComponentParameter(13, "FitToContainer", !IsModernViewMode);
            __builder.AddComponentParameter(14, "AllowFullscreen", !IsModernViewMode);
            __builder.AddComponentParameter(15, "Height", GetPreferredModernChartHeight());
            // Both ends of the chart window pass through ToWallClockUnspecified before they reach
            // the chart.
            __builder.AddComponentParameter(16, "StartTime", ToWallClockUnspecified(_chartStartTime));
            __builder.AddComponentParameter(17, "EndTime", ToWallClockUnspecified(_chartEndTime));
            __builder.AddComponentParameter(18, "ShowMoonData", true);
            __builder.AddComponentParameter(19, "ShowMoonDistance", false);
            __builder.AddComponentParameter(20, "ChartTitle", string.Empty);
            __builder.AddComponentParameter(21, "ChartData", deepSkyObjectDetail.ChartData);
            // The key ties the chart instance to _presentationRenderKey: when that key changes,
            // Blazor disposes the old chart and builds a new one instead of only updating its
            // parameters.
            __builder.SetKey(_presentationRenderKey + "-altitude-chart");
            // _altitudeChartComponent is set once this render attaches the chart, which lets other
            // members of the component call the chart instance directly.
            __builder.AddComponentReferenceCapture(22, component => _altitudeChartComponent = (LightweightAltitudeChart)component);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (SessionData?.SelectedObservatory != null && deepSkyObject != null)
        {
            __builder.OpenElement(23, "div");
            __builder.AddAttribute(24, "class", "text-center py-8 text-gray-500");
            __builder.AddMarkupContent(25, "<i class=\"fas fa-spinner fa-spin text-3xl mb-2\"></i>");
            __builder.AddMarkupContent(26, "<p>Loading chart data...</p>");
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(27, "div");
            __builder.AddAttribute(28, "class", "text-center py-8 text-gray-500");
            __builder.AddMarkupContent(29, "<i class=\"fas fa-map-marker-alt text-3xl mb-2\"></i>");
            __builder.OpenElement(30, "p");
            __builder.AddContent(31, localizer["NoDataAvailable"].Value);
            __builder.CloseElement();
            __builder.CloseElement();
        }
    };

    /// <summary>
    /// RenderFragment for target-centered Sky Atlas content.
    /// </summary>
    /// <value>The render fragment.</value>
    private RenderFragment SkyAtlasCardContent => __builder =>
    {
        // Unlike the chart, the atlas needs only an observatory and an object, not loaded chart
        // data.
        if (SessionData?.SelectedObservatory != null && deepSkyObject != null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "h-full min-h-0 flex flex-col");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "flex items-center gap-2 mb-1 text-xs text-gray-600 dark:text-gray-400 flex-shrink-0");
            __builder.OpenElement(4, "span");
            __builder.AddContent(5, localizer["SkyAtlasShowTabs"].Value);
            __builder.CloseElement();
            __builder.OpenComponent<SfSwitch<bool>>(6);
            __builder.AddComponentParameter(7, "CssClass", "e-small");
            // The switch's Checked value and the atlas's ShowSidePanel both read
            // GetSkyAtlasShowSidePanel, so the switch and the panel agree after each change
            // handled by OnSkyAtlasShowTabsChanged.
            __builder.AddComponentParameter(8, "Checked", GetSkyAtlasShowSidePanel());
            __builder.AddComponentParameter(9, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(this, OnSkyAtlasShowTabsChanged));
            __builder.CloseComponent();
            __builder.CloseElement();

            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "flex-1 min-h-[24rem]");
            __builder.OpenComponent<SkyAtlasComponent>(12);
            // Right ascension and declination are cast to nullable doubles to match the atlas
            // parameters, and they centre the view on this object.
            __builder.AddComponentParameter(13, "CenterRa", (double?)deepSkyObject.RightAscension);
            __builder.AddComponentParameter(14, "CenterDec", (double?)deepSkyObject.Declination);
            // A two-degree field with grid and constellation lines turned off keeps the compact
            // card focused on the highlighted target.
            __builder.AddComponentParameter(15, "FieldOfViewDegrees", 2d);
            __builder.AddComponentParameter(16, "ShowGrid", false);
            __builder.AddComponentParameter(17, "ShowConstellations", false);
            __builder.AddComponentParameter(18, "ShowSidePanel", (bool?)GetSkyAtlasShowSidePanel());
            __builder.AddComponentParameter(19, "Compact", true);
            __builder.AddComponentParameter(20, "HighlightObject", deepSkyObject);
            __builder.AddComponentParameter(21, "Height", GetSkyAtlasCardHeight());
            // Picking another object in the atlas calls OnSkyAtlasObjectSelected with that
            // object's DTO.
            __builder.AddComponentParameter(22, "OnObjectSelected", EventCallback.Factory.Create<DeepSkyObjectDto>(this, OnSkyAtlasObjectSelected));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            // Fallback used when there is no selected observatory or no object.
            __builder.OpenElement(23, "div");
            __builder.AddAttribute(24, "class", "text-center py-8 text-gray-500");
            __builder.AddMarkupContent(25, "<i class=\"fas fa-map-marker-alt text-3xl mb-2\"></i>");
            __builder.OpenElement(26, "p");
            __builder.AddContent(27, localizer["NotAvailable"].Value);
            __builder.CloseElement();
            __builder.CloseElement();
        }
    };
}
