/*
 * Renders the imaging-possibilities card and supporting panels for the deep-sky object detail
 * view, and formats the object's data and imaging statistics for display. The card fragment
 * chooses one of three states: a paid-plan notice, an on-demand load button, or the full
 * `ImagingPossibilitiesCard`. Clicking the button triggers the loader, which fills
 * `imagingPossibilities`. Several helpers (month grouping, filter grouping, tooltips, colour
 * classes) read `imagingPossibilities`, `deepSkyObject` and `SessionData`, which the component
 * shares with its other members. Filter helpers all rely on `GroupFiltersByProfile`, so filters
 * with the same minutes and moon distance appear together under a "/"-joined label.
 */
using Blazor.Model.SessionData;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Detail;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Master;
using Shared.Model.DTO.Settings;
using Shared.Services;
using Shared.Services.Astronomy;
using Shared.Services.Helper;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.DeepSkyObjects
{
    public partial class DeepSkyObjectDetailCore : ApplicationComponentBase, IDisposable
    {
        private RenderFragment ImagingPossibilitiesCardContent => __builder =>
        {
            // Checked first, so a user without access sees only the static notice, even when data
            // is already loaded or loading.
            if (!CanUseDetailImagingPossibilities)
            {
                __builder.AddMarkupContent(0, "<div class=\"rounded-2xl border border-dashed border-slate-300/80 bg-slate-50 px-4 py-6 text-sm text-slate-600 dark:border-slate-700 dark:bg-slate-900/40 dark:text-slate-300\">\r\n                Imaging possibilities are part of the paid plan.\r\n            </div>");
                return;
            }

            // The button shows only while nothing is loaded and no load is running; once loading
            // starts or data arrives, the card branch renders instead.
            if (UseManualImagingLoad && !isLoadingImaging && imagingPossibilities == null)
            {
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "class", "flex min-h-[220px] items-center justify-center");
                __builder.OpenComponent<SfButton>(3);
                __builder.AddComponentParameter(4, "CssClass", "am-action-btn am-action-btn--primary");
                // `EventCallback.Factory.Create` binds the handler to this component, so Blazor
                // re-renders it after the awaited load completes.
                __builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadImagingPossibilitiesOnDemand));
                __builder.AddAttribute(6, "ChildContent", (RenderFragment)(buttonContent =>
                {
                    buttonContent.AddMarkupContent(7, "\r\n                    Load Imaging\r\n                ");
                }));
                __builder.CloseComponent();
                __builder.CloseElement();
                return;
            }

            // The sequence numbers (8–18) are fixed literals so the render-tree diff can match
            // this component across renders.
            __builder.OpenComponent<ImagingPossibilitiesCard>(8);
            __builder.AddComponentParameter(9, "ImagingPossibilities", imagingPossibilities);
            __builder.AddComponentParameter(10, "ChartObjectType", deepSkyObject.SimbadObjectType?.BaseType);
            // Two parameters come from the selected equipment on each render: the filter names the
            // card may show, and the filters that lack moon avoidance.
            __builder.AddComponentParameter(11, "AllowedFilters", GetSelectedEquipmentFilterNames());
            __builder.AddComponentParameter(12, "MissingMoonAvoidanceFilters", GetSelectedEquipmentMissingMoonAvoidanceFilters());
            __builder.AddComponentParameter(13, "IsLoading", isLoadingImaging);
            // `FitToContainer` and `CompactMode` are always opposite, both driven by
            // `IsModernViewMode`.
            __builder.AddComponentParameter(14, "FitToContainer", !IsModernViewMode);
            __builder.AddComponentParameter(15, "CompactMode", IsModernViewMode);
            __builder.AddComponentParameter(16, "ShowInlineFullscreenButtons", !IsModernViewMode);
            __builder.AddComponentParameter(17, "OnDateSelected", EventCallback.Factory.Create<DateTime>(this, OnDateSelected));
            // Keying on `_presentationRenderKey` makes Blazor discard and recreate the card
            // whenever that key changes, rather than reusing the old instance with new parameters.
            __builder.SetKey(_presentationRenderKey + "-imaging-possibilities");
            // Keeps a reference to the rendered card instance so other members can call into it;
            // the reference is replaced each time a new instance is created.
            __builder.AddComponentReferenceCapture(18, value => _imagingPossibilitiesCardComponent = (ImagingPossibilitiesCard)value);
            __builder.CloseComponent();
        };
        private async Task LoadNearbyObjectsOnDemand()
        {
            // The request flag is set before the await, so it is already true while the load is
            // still running.
            _nearbyLoadRequested = true;
            await LoadNearbyObjectsAsync();
        }

        private async Task LoadImagingPossibilitiesOnDemand()
        {
            // Records that the user explicitly asked for imaging data before starting the load,
            // mirroring the nearby-objects path above.
            _imagingLoadRequested = true;
            await LoadImagingPossibilities();
        }

        private RenderFragment RenderObservationNotes() => __builder =>
        {
            __builder.OpenElement(0, "div");
            __builder.OpenComponent<ObservationNotesComponent>(1);
            // The notes component is scoped by `ObjectGuid`, so its content follows whichever
            // object this detail view shows.
            __builder.AddComponentParameter(2, "DeepSkyObjectId", ObjectGuid);
            __builder.CloseComponent();
            __builder.CloseElement();
        };

        private RenderFragment ObservationNotesCardContent => __builder =>
        {
            __builder.AddContent(0, RenderObservationNotes());
        };

        private RenderFragment AstroConditionCardContent => __builder =>
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "space-y-4");
            // Reuses the observatory settings conditions panel in compact form without its
            // additional data section.
            __builder.OpenComponent<Blazor.UI.RCL.Components.Pages.Settings.Observatories.AstroConditions>(2);
            __builder.AddComponentParameter(3, "NavMenuCompactMode", true);
            __builder.AddComponentParameter(4, "ShowAdditionalData", false);
            __builder.CloseComponent();
            __builder.CloseElement();
        };

        private void SelectMonth(int month)
        {
            // Selecting the already-selected month clears the selection, so a second click
            // collapses the month.
            selectedMonth = selectedMonth == month ? null : month;
            // Any expanded day tooltip is reset on every month change, so a day from the previous
            // month does not stay open.
            expandedTooltipDate = null;
            StateHasChanged();
        }

        private void ToggleDayTooltip(DateTime date)
        {
            // Same toggle rule as months: clicking the open day closes it, and clicking another
            // day moves the expansion there.
            expandedTooltipDate = expandedTooltipDate == date ? null : date;
            StateHasChanged();
        }

        private IEnumerable<IGrouping<int, DailyImagingPossibility>> GetOrderedMonthGroups()
        {
            if (imagingPossibilities == null || !imagingPossibilities.Any())
                return Enumerable.Empty<IGrouping<int, DailyImagingPossibility>>();

            // Months before the current one get 12 added to their sort key, so the list starts at
            // the current month and wraps around. Example in October (10): keys 10, 11, 12 stay,
            // and 1–9 become 13–21, giving Oct, Nov, Dec, Jan … Sep. Grouping uses only the month
            // number, so days from different years that share a month fall into one group.
            var currentMonth = DateTime.Now.Month;
            return imagingPossibilities
                .GroupBy(d => d.Date.Month)
                .ToList()
                .OrderBy(g => g.Key < currentMonth ? g.Key + 12 : g.Key)
                .ToList();
        }

        private string GetImagingQualityClass(int totalMinutes)
        {
            // Zero minutes gets its own grey style before the range checks. Example: 150 minutes
            // is not below 120 but is below 300, so it gets the yellow classes.
            if (totalMinutes == 0)
                return "bg-gray-100 dark:bg-gray-800 text-gray-500";

            return totalMinutes switch
            {
                < 120 => "bg-orange-100 dark:bg-orange-900 text-orange-800 dark:text-orange-200",
                < 300 => "bg-yellow-100 dark:bg-yellow-900 text-yellow-800 dark:text-yellow-200",
                _ => "bg-green-100 dark:bg-green-900 text-green-800 dark:text-green-200"
            };
        }

        private string GetMonthCardCssClass(bool isSelected)
        {
            return isSelected
                ? "bg-blue-50 dark:bg-blue-900/30 border-blue-300 dark:border-blue-600 shadow-md"
                : "bg-white dark:bg-gray-800 border-gray-200 dark:border-gray-600 hover:bg-gray-50 dark:hover:bg-gray-700";
        }

        private string GetMonthHoursColorClass(double totalHours)
        {
            // Month thresholds are in hours (50 and 100), much larger than the per-day thresholds
            // below, because they apply to a whole month's total.
            if (totalHours == 0) return "text-gray-400";

            return totalHours switch
            {
                < 50 => "text-orange-600",
                < 100 => "text-yellow-600 dark:text-yellow-500",
                _ => "text-green-600"
            };
        }

        private string GetDayHoursColorClass(double dayHours)
        {
            // Per-day bands: 0 is grey, under 2 hours orange, under 5 yellow, otherwise green.
            // Example: 3.5 hours → yellow.
            if (dayHours == 0) return "text-gray-400";

            return dayHours switch
            {
                < 2 => "text-orange-600",
                < 5 => "text-yellow-600 dark:text-yellow-500",
                _ => "text-green-600"
            };
        }

        private string GetFilterHoursStyleClass(double hours)
        {
            // Arms are tested top-down, so the highest matching floor wins. Example: 1.2 hours
            // fails 4 and 2, matches 0.5 → medium orange. Any positive value below 0.5 is red, and
            // zero or negative values fall to grey.
            return hours switch
            {
                >= 4 => "font-bold text-green-600",
                >= 2 => "font-semibold text-yellow-600 dark:text-yellow-500",
                >= 0.5 => "font-medium text-orange-600",
                > 0 => "font-normal text-red-600",
                _ => "font-light text-gray-400 dark:text-gray-400"
            };
        }

        private string GetRightAscensionDisplay()
        {
            if (deepSkyObject == null)
                return "--";
            
            // Formatting follows the user's session coordinate format, so the same object can
            // display differently per user.
            return CoordinateHelper.FormatRa(deepSkyObject.RightAscension, SessionData.CurrentCoordinateFormat);
        }

        private string GetDeclinationDisplay()
        {
            if (deepSkyObject == null)
                return "--";
            
            return CoordinateHelper.FormatDec(deepSkyObject.Declination, SessionData.CurrentCoordinateFormat);
        }

        // ✨ SMART SIZE FORMATTING: Grad statt nur Bogenminuten
        private string GetSmartSizeDisplay()
        {
            // A null or non-positive major axis yields "N/A" before any unit conversion.
            if (deepSkyObject?.SizeMaxArcmin == null || deepSkyObject.SizeMaxArcmin <= 0)
                return "N/A";

            var majorArcmin = deepSkyObject.SizeMaxArcmin.Value;
            // A missing minor axis is treated as 0, which later suppresses the "×" part.
            var minorArcmin = deepSkyObject.SizeMinArcmin ?? 0;

            // At one degree (60') or more, the major axis is shown in degrees. The minor axis is
            // shown in degrees only if it also reaches 60'. Example: 90' × 45' → "1.5° × 45.0'";
            // 90' × 90' → "1.5°" because equal axes collapse to one value.
            if (majorArcmin >= 60)
            {
                var majorDegrees = majorArcmin / 60.0;
                if (minorArcmin > 0 && minorArcmin != majorArcmin && minorArcmin >= 60)
                {
                    var minorDegrees = minorArcmin / 60.0;
                    return $"{majorDegrees:0.0}° × {minorDegrees:0.0}°";
                }
                else if (minorArcmin > 0 && minorArcmin != majorArcmin)
                {
                    return $"{majorDegrees:0.0}° × {minorArcmin:0.0}'";
                }
                else
                {
                    return $"{majorDegrees:0.0}°";
                }
            }
            else
            {
                // Below one degree, both axes stay in arcminutes. Example: 12' × 8' → "12.0' ×
                // 8.0'"; 12' with no minor → "12.0'".
                if (minorArcmin > 0 && minorArcmin != majorArcmin)
                {
                    return $"{majorArcmin:0.0}' × {minorArcmin:0.0}'";
                }
                else
                {
                    return $"{majorArcmin:0.0}'";
                }
            }
        }

        // ✨ SMART DISTANCE FORMATTING: Millionen/Milliarden-Berechnung
        private string GetSmartDistanceDisplay()
        {
            if (deepSkyObject?.Distance == null || deepSkyObject.Distance <= 0)
                return "N/A";

            // The stored value is multiplied by 1000 before bucketing. Example: 2500 becomes
            // 2,500,000 and renders as "2.5 million ly"; 0.5 becomes 500 and renders as "500 ly".
            var distance = deepSkyObject.Distance.Value * 1000;

            if (distance >= 1_000_000_000)
            {
                var billions = distance / 1_000_000_000;
                return $"{billions:0.0} billion ly";
            }
            else if (distance >= 1_000_000)
            {
                var millions = distance / 1_000_000;
                return $"{millions:0.0} million ly";
            }
            else if (distance >= 1000)
            {
                var thousands = distance / 1000;
                return $"{thousands:0.0} thousand ly";
            }
            else
            {
                return $"{distance:0} ly";
            }
        }

        // ✨ CONSTELLATION VOLLNAME + ABBREVIATION
        private string GetFullConstellationName()
        {
            // An empty or missing abbreviation returns "N/A" without consulting session data.
            if (string.IsNullOrEmpty(deepSkyObject?.Constellation))
                return "N/A";

            // Matching is case-insensitive on the abbreviation; null session data or a null list
            // simply gives no match.
            var constellation = SessionData?.Constellations?.FirstOrDefault(
                c => c.Abbreviation?.Equals(deepSkyObject.Constellation, StringComparison.OrdinalIgnoreCase) == true);

            if (constellation != null)
            {
                return $"{constellation.Name} ({constellation.Abbreviation})";
            }

            // With no match, the raw stored abbreviation is shown as is.
            return deepSkyObject.Constellation;
        }
        // ✅ EXTERNAL LINKS
        private async Task OpenTelescopius()
        {
            if (deepSkyObject != null)
            {
                // Calls the browser's `window.open` through JS interop with "_blank" to open a new
                // tab; nothing happens when no object is loaded.
                await JSRuntime.InvokeVoidAsync("open", deepSkyObject.GetTelescopiusUrl(), "_blank");
            }
        }

        private async Task OpenAstrobin()
        {
            if (deepSkyObject != null)
            {
                var astrobinUrl = deepSkyObject.GetUrlAstrobin();
                await JSRuntime.InvokeVoidAsync("open", astrobinUrl, "_blank");
            }
        }

        // ✅ IMAGING WINDOW DISPLAY
        private string GetImagingWindowDisplay(DailyImagingPossibility day)
        {
            // A window is shown only when there are imaging minutes and both start and end times
            // exist; otherwise the fixed text "No imaging" is returned.
            if (day.TotalImagingMinutes == 0 || !day.ImagingWindowStart.HasValue || !day.ImagingWindowEnd.HasValue)
                return "No imaging";

            var startTime = day.ImagingWindowStart.Value;
            var endTime = day.ImagingWindowEnd.Value;

            return $"{startTime:HH:mm}-{endTime:HH:mm}";
        }

        private void ToggleLockLayout()
        {
            // Only flips the local flag; nothing else is notified here.
            _isLayoutLocked = !_isLayoutLocked;
        }
        private async Task ToggleReorderMode()
        {
            // The layout component may not be rendered yet, so calls to it are skipped while its
            // reference is null.
            if (_genericDynamicLayout != null)
            {
                await _genericDynamicLayout.ToggleReorderModeAsync();
            }
        }
        private async Task ExportLayoutCode()
        {
            if (_genericDynamicLayout != null)
            {
                await _genericDynamicLayout.ExportLayoutAsCode();
            }
        }

        private void ToggleLayoutVisibility()
        {
            // The local visibility flag and the layout component's own visibility are toggled
            // together in one step.
            _showLayoutSection = !_showLayoutSection;
            _genericDynamicLayout?.ToggleLayoutVisibility();
        }

        // 🆕 FILTER-SPEZIFISCHE MONATLICHE TOTALS
        private Dictionary<string, int> GetMonthlyFilterTotals(List<DailyImagingPossibility> monthData)
        {
            var filterTotals = new Dictionary<string, int>();

            // Sammle alle Filter-Daten aus dem Monat
            foreach (var day in monthData)
            {
                if (day.FilterData?.Any() == true)
                {
                    // Gruppiere Filter nach identischem Profil
                    var currentDayFilterGroups = GroupFiltersByProfile(day.FilterData);

                    foreach (var group in currentDayFilterGroups)
                    {
                        // Sorting by the enum value gives a stable label, so the same set of
                        // filters always produces the same key across days.
                        var filterNames = string.Join("/", group.Value.OrderBy(f => f));

                        if (!filterTotals.ContainsKey(filterNames))
                            filterTotals[filterNames] = 0;

                        // All filters in a group share the same minutes, so the group adds one
                        // member's minutes once, not once per filter. Example: Ha and OIII both at
                        // 180 minutes add 180 to "Ha/OIII".
                        filterTotals[filterNames] += day.FilterData[group.Value.First()].ImagingMinutes;
                    }
                }
            }

            return filterTotals;
        }

        private Dictionary<string, List<ECameraFilter>> GroupFiltersByProfile(Dictionary<ECameraFilter, FilterImagingData> filterData)
        {
            var groups = new Dictionary<string, List<ECameraFilter>>();

            foreach (var filter in filterData)
            {
                // The profile key combines the minutes with the required moon distance at one
                // decimal. Example: 180 minutes and 30.0° give "180_30.0". Filters agreeing on
                // both values share a group; differing in either splits them.
                var profile = $"{filter.Value.ImagingMinutes}_{filter.Value.RequiredMinMoonDistance:F1}";

                if (!groups.ContainsKey(profile))
                    groups[profile] = new List<ECameraFilter>();

                groups[profile].Add(filter.Key);
            }

            return groups;
        }

        // ⭐ STAR RATING BASIEREND AUF STUNDEN (nicht Minuten)
        private int GetImagingStarRating(int totalMinutes)
        {
            // Dividing by 60.0 keeps fractional hours. Example: 150 minutes → 2.5 h → 2 stars; 20
            // minutes → 0.33 h → 0 stars.
            var hours = totalMinutes / 60.0;
            return hours switch
            {
                >= 4 => 3,
                >= 2 => 2,
                >= 0.5 => 1,
                _ => 0
            };
        }

        // ✨ ENHANCED MOON DISTANCE TOOLTIPS
        private string GetMoonDistanceTooltip(Dictionary<ECameraFilter, FilterImagingData> filterData)
        {
            // Returns an empty string for null or empty filter data, so no tooltip text is
            // produced.
            if (filterData?.Any() != true) return "";

            var filterGroups = GroupFiltersByProfile(filterData);
            var tooltipParts = new List<string>();

            foreach (var group in filterGroups)
            {
                // Any member can supply the moon distance, because grouping guarantees all members
                // share it.
                var sampleFilter = filterData[group.Value.First()];
                var filterNames = string.Join("/", group.Value.OrderBy(f => f));
                // The distance is rounded to whole degrees here, while the grouping key kept one
                // decimal. Two groups can therefore show the same rounded value.
                tooltipParts.Add($"{filterNames}: {sampleFilter.RequiredMinMoonDistance:F0}° min distance");
            }

            return string.Join("\n", tooltipParts);
        }

        private string GetImagingStatusColor(int totalMinutes)
        {
            var hours = totalMinutes / 60.0;
            // Uses the same hour floors as the star rating, plus a red band for anything above
            // zero but under half an hour.
            return hours switch
            {
                >= 4 => "bg-green-500",
                >= 2 => "bg-yellow-500",
                >= 0.5 => "bg-orange-500",
                > 0 => "bg-red-500",
                _ => "bg-gray-300"
            };
        }
        private string GetCompactDayTooltip(DailyImagingPossibility day)
        {
            var tooltip = new List<string>();

            // The first line is the long date, followed by total time and window, or a no-imaging
            // line.
            tooltip.Add($"{day.Date:dddd, MMMM dd, yyyy}");

            if (day.TotalImagingMinutes > 0)
            {
                var totalHours = day.TotalImagingMinutes / 60.0;
                tooltip.Add($"Total imaging time: {totalHours:F1} hours");
                tooltip.Add($"Imaging window: {GetImagingWindowDisplay(day)}");
            }
            else
            {
                tooltip.Add("No imaging possible");
            }

            // The moon line is added for every day, including days with no imaging. P0 renders the
            // illumination as a whole percentage (0.42 → 42%).
            tooltip.Add($"Moon: {day.MoonIllumination:P0} illuminated, {day.AvgMoonDistance:F0}° average distance");

            if (day.FilterData?.Any() == true)
            {
                var filterGroups = GroupFiltersByProfile(day.FilterData);

                // The empty entry becomes a blank line after joining with "\n", separating the
                // summary from the filter details.
                tooltip.Add("");
                tooltip.Add("Filter details:");

                foreach (var group in filterGroups)
                {
                    var filterData = day.FilterData[group.Value.First()];
                    var filterNames = string.Join("/", group.Value.OrderBy(f => f));
                    var hours = filterData.ImagingMinutes / 60.0;
                    var imagingWindow = GetFilterImagingWindowDisplay(filterData);

                    // Each group gets a hours-and-moon-distance line, plus an indented window
                    // line. Example: 90 minutes → "1.5h".
                    tooltip.Add($"  {filterNames}: {hours:F1}h (min {filterData.RequiredMinMoonDistance:F0}° moon distance)");
                    if (!string.IsNullOrEmpty(imagingWindow))
                    {
                        tooltip.Add($"    Window: {imagingWindow}");
                    }
                }
            }

            return string.Join("\n", tooltip);
        }

        private string GetFilterImagingWindowDisplay(FilterImagingData filterData)
        {
            // Same rule as the day-level window: zero minutes or a missing start or end gives "No
            // imaging".
            if (filterData.ImagingMinutes == 0 || !filterData.ImagingWindowStart.HasValue || !filterData.ImagingWindowEnd.HasValue)
                return "No imaging";

            var startTime = filterData.ImagingWindowStart.Value;
            var endTime = filterData.ImagingWindowEnd.Value;

            return $"{startTime:HH:mm}-{endTime:HH:mm}";
        }

        private Dictionary<string, int> GetDayFilterGroups(DailyImagingPossibility day)
        {
            // Returns an empty dictionary rather than null, so callers can enumerate the result
            // without a null check.
            var displayGroups = new Dictionary<string, int>();

            if (day.FilterData == null || !day.FilterData.Any())
                return displayGroups;

            var filterGroups = GroupFiltersByProfile(day.FilterData);

            foreach (var group in filterGroups)
            {
                var sampleFilter = day.FilterData[group.Value.First()];
                var filterNames = string.Join("/", group.Value.OrderBy(f => f));

                // Each label maps to the minutes shared by its group. Labels are unique per day
                // because each group holds a distinct set of filters.
                displayGroups[filterNames] = sampleFilter.ImagingMinutes;
            }

            return displayGroups;
        }
    }
}
