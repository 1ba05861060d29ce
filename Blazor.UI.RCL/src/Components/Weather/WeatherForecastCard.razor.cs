/*
 * Shows a weather forecast for one observatory as a card, either as a compact two-column table or
 * as a row of detailed daily tiles. Each time parameters are set, LoadWeatherForecast first asks
 * the injected SessionData for a cached forecast keyed by observatory id and day count. If there
 * is none, it calls the weather service and stores the result back in SessionData. The fields
 * _loading, _weatherForecast and _error are written by the load and read by BuildRenderTree, which
 * picks one of the spinner, forecast or error branches from them. A version counter makes
 * overlapping loads harmless, because only the most recently started load may write results or
 * clear the spinner.
 */
using Blazor.Model.SessionData;
using Blazor.Services.Api.Weather.Interfaces;
using Blazor.Services.View.Helper;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.Weather;

namespace Blazor.UI.RCL.Components.Weather;

/// <summary>
/// A failed load clears the forecast, so the forecast and error branches of the render never
/// compete. A null or empty forecast with no error shows only the attribution line.
/// </summary>
public class WeatherForecastCard : ApplicationComponentBase
{
    /// <summary>
    /// Holds the forecast accepted by the newest load or a cache hit. It is null before any load,
    /// after a failure, or when there is no observatory.
    /// </summary>
    private WeatherForecastResponseDto? _weatherForecast;
    /// <summary>
    /// Holds the exception message of the newest failed load. It is reset to null at the start of
    /// each load that has an observatory.
    /// </summary>
    private string? _error;

    /// <summary>
    /// Renders by state in a fixed order: while _loading is true only the spinner shows, even if an
    /// older forecast or error is still held. Otherwise a forecast with at least one entry wins,
    /// then an error message. The integer passed with each builder call is a constant sequence
    /// number for that spot in the markup, reused on every loop pass, which lets the renderer diff
    /// one render against the next.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
#nullable restore
#line 1 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
         // _loading starts true, so any render before the first load finishes shows this spinner.
         if (_loading)
{
        
#line default
#line hidden
#nullable disable
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "bg-white dark:bg-gray-800 rounded-lg shadow-sm border border-gray-200 dark:border-gray-700 p-6 text-center");
            __builder.AddMarkupContent(2, "<div class=\"spinner spinner-lg mr-2\"></div>\r\n        ");
            __builder.OpenElement(3, "span");
            __builder.AddAttribute(4, "class", "text-sm text-gray-700 dark:text-gray-300");
#nullable restore
#line 8 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
            // The localizer indexer looks the text up by key in the AppRes resources for the
            // current UI culture.
            __builder.AddContent(5, Localizer["LoadingWeatherForecast"]);

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (_weatherForecast != null && _weatherForecast.Forecasts.Any())
        {
#nullable restore
#line 13 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
             // Compact is the only value that selects the table; Full and any other value fall
             // through to the tile layout below.
             if (DisplayMode == WeatherDisplayMode.Compact)
            {
#nullable disable
                // The compact layout is a header row with Date and Quality columns, then one body
                // row per forecast entry.
                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "bg-white dark:bg-gray-800 rounded-lg shadow-sm border border-gray-200 dark:border-gray-700");
                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "p-2");
                __builder.OpenElement(10, "table");
                __builder.AddAttribute(11, "class", "w-full text-xs");
                __builder.OpenElement(12, "thead");
                __builder.OpenElement(13, "tr");
                __builder.AddAttribute(14, "class", "border-b border-gray-200 dark:border-gray-700");
                __builder.OpenElement(15, "th");
                __builder.AddAttribute(16, "class", "text-left py-1 px-2 text-gray-600 dark:text-gray-400");
#nullable restore
#line 20 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                __builder.AddContent(17, Localizer["Date"]);

#line default
#line hidden
#nullable disable
                __builder.CloseElement();
                __builder.AddMarkupContent(18, "\r\n                            ");
                __builder.OpenElement(19, "th");
                __builder.AddAttribute(20, "class", "text-center py-1 px-2 text-gray-600 dark:text-gray-400");
#nullable restore
#line 23 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                __builder.AddContent(21, Localizer["Quality"]);

#line default
#line hidden
#nullable disable
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(22, "\r\n                    ");
                __builder.OpenElement(23, "tbody");
#nullable restore
#line 27 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                     // Rows follow the order of the Forecasts collection as returned; nothing here
                     // sorts or filters them.
                     foreach (var forecast in _weatherForecast.Forecasts)
                        {

#line default
#line hidden
#nullable disable
                    __builder.OpenElement(24, "tr");
                    __builder.AddAttribute(25, "class", "border-b border-gray-100 dark:border-gray-700 last:border-0");
                    __builder.OpenElement(26, "td");
                    __builder.AddAttribute(27, "class", "py-1 px-2 text-gray-700 dark:text-gray-300");
                    __builder.OpenElement(28, "span");
                    __builder.AddAttribute(29, "class", "font-medium");
#nullable restore
#line 30 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                    // "ddd" gives the abbreviated day name in the current culture, and the next
                    // span adds "d MMM". In an English culture, an entry for 5 March reads "Mon 5
                    // Mar".
                    __builder.AddContent(30, forecast.Date.ToString("ddd"));

#line default
#line hidden
#nullable disable
                    __builder.CloseElement();
                    __builder.AddMarkupContent(31, "\r\n                                    ");
                    __builder.OpenElement(32, "span");
                    __builder.AddAttribute(33, "class", "text-gray-500 dark:text-gray-400 ml-1");
#nullable restore
#line 31 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                    __builder.AddContent(34, forecast.Date.ToString("d MMM"));

#line default
#line hidden
#nullable disable
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(35, "\r\n                                ");
                    __builder.OpenElement(36, "td");
                    __builder.AddAttribute(37, "class", "py-1 px-2");
                    __builder.OpenElement(38, "div");
                    __builder.AddAttribute(39, "class", "flex justify-center");
                    __builder.OpenElement(40, "div");
                    __builder.AddAttribute(41, "class", "w-6 h-6 rounded-full flex items-center justify-center");
                    // The quality color string goes straight into inline CSS. If it were null, C#
                    // string concatenation would leave just "background-color: ".
                    __builder.AddAttribute(42, "style", "background-color: " + 
#nullable restore
#line 35 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                                                                                      forecast.QualityColor

#line default
#line hidden
#nullable disable
                    );
                    // The title attribute makes the browser show the quality description as a
                    // tooltip when hovering over the circle.
                    __builder.AddAttribute(43, "title", 
#nullable restore
#line 35 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                                                                                                           forecast.QualityDescription

#line default
#line hidden
#nullable disable
                    );
                    __builder.OpenElement(44, "span");
                    __builder.AddAttribute(45, "class", "text-white text-xs font-bold");
                    // The dark text shadow keeps the white number readable on whatever background
                    // color the quality sets.
                    __builder.AddAttribute(46, "style", "text-shadow: 0 1px 2px rgba(0,0,0,0.8);");
#nullable restore
#line 36 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                    // "F0" rounds to a whole number, so an ObservingQuality of 72.6 shows as "73".
                    __builder.AddContent(47, forecast.ObservingQuality.ToString("F0"));

#line default
#line hidden
#nullable disable
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
#nullable restore
#line 41 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                        }

#line default
#line hidden
#nullable disable
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
            }
            else
            {
#nullable restore
#line 49 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
             
                // In the full layout, tiles wrap onto new lines and each is at least 120px wide. A
                // tile holds the date, the quality circle and four weather lines.
                __builder.OpenElement(48, "div");
                __builder.AddAttribute(49, "class", "bg-white dark:bg-gray-800 rounded-lg shadow-sm border border-gray-200 dark:border-gray-700");
                __builder.OpenElement(50, "div");
                __builder.AddAttribute(51, "class", "p-4");
                __builder.OpenElement(52, "div");
                __builder.AddAttribute(53, "class", "flex flex-wrap gap-2");
#nullable restore
#line 53 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                     foreach (var forecast in _weatherForecast.Forecasts)
                    {

#line default
#line hidden
#nullable disable
                    __builder.OpenElement(54, "div");
                    __builder.AddAttribute(55, "class", "bg-gray-50 dark:bg-gray-900 rounded p-2 text-center border border-gray-200 dark:border-gray-700 flex-shrink-0");
                    __builder.AddAttribute(56, "style", "min-width: 120px;");
                    __builder.OpenElement(57, "div");
                    __builder.AddAttribute(58, "class", "text-xs font-semibold text-gray-700 dark:text-gray-300 mb-1");
#nullable restore
#line 57 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                    __builder.AddContent(59, forecast.Date.ToString("ddd"));

#line default
#line hidden
#nullable disable
                    // Together with the next two calls this builds "Mon (5 Mar)", with the closing
                    // bracket coming from the markup text that follows.
                    __builder.AddContent(60, " (");
#nullable restore
#line 57 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                                                        __builder.AddContent(61, forecast.Date.ToString("d MMM"));

#line default
#line hidden
#nullable disable
                    __builder.AddMarkupContent(62, ")\r\n                            ");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(63, "\r\n                            ");
                    __builder.OpenElement(64, "div");
                    __builder.AddAttribute(65, "class", "w-8 h-8 rounded-full mx-auto mb-2 flex items-center justify-center");
                    __builder.AddAttribute(66, "style", "background-color: " + 
#nullable restore
#line 61 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                                                                                      forecast.QualityColor

#line default
#line hidden
#nullable disable
                    );
                    __builder.AddAttribute(67, "title", 
#nullable restore
#line 61 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                                                                                                           forecast.QualityDescription

#line default
#line hidden
#nullable disable
                    );
                    __builder.OpenElement(68, "span");
                    __builder.AddAttribute(69, "class", "text-white text-xs font-bold");
                    __builder.AddAttribute(70, "style", "text-shadow: 0 1px 2px rgba(0,0,0,0.8);");
#nullable restore
#line 62 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                    __builder.AddContent(71, forecast.ObservingQuality.ToString("F0"));

#line default
#line hidden
#nullable disable
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(72, "\r\n                            ");
                    __builder.OpenElement(73, "div");
                    __builder.AddAttribute(74, "class", "space-y-1");
                    __builder.OpenElement(75, "div");
                    __builder.AddAttribute(76, "class", "text-xs");
                    __builder.OpenElement(77, "span");
                    __builder.AddAttribute(78, "class", "text-gray-500 dark:text-gray-400");
#nullable restore
#line 66 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                    // Each of the four weather lines follows one pattern: a grey localized label
                    // with a colon, then the value in a span. That span's class comes from the
                    // matching wrapper method plus " font-medium".
                    __builder.AddContent(79, Localizer["Cloud"]);

#line default
#line hidden
#nullable disable
                    __builder.AddContent(80, ":");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(81, "\r\n                                    ");
                    __builder.OpenElement(82, "span");
                    // The class string returned by the helper is joined with " font-medium", so
                    // the color depends on the cloud cover value while the font weight stays
                    // fixed.
                    __builder.AddAttribute(83, "class", 
#nullable restore
#line 67 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                                              GetCloudColorClass(forecast.CloudCoverPercent) + " font-medium"

#line default
#line hidden
#nullable disable
                    );
#nullable restore
#line 67 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                    // Cloud cover is rounded with "F0" and given a "%" suffix, so 37.8 shows as
                    // "38%".
                    __builder.AddContent(84, forecast.CloudCoverPercent.ToString("F0"));

#line default
#line hidden
#nullable disable
                    __builder.AddContent(85, "%");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(86, "\r\n                                ");
                    __builder.OpenElement(87, "div");
                    __builder.AddAttribute(88, "class", "text-xs");
                    __builder.OpenElement(89, "span");
                    __builder.AddAttribute(90, "class", "text-gray-500 dark:text-gray-400");
#nullable restore
#line 70 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                    __builder.AddContent(91, Localizer["Rain"]);

#line default
#line hidden
#nullable disable
                    __builder.AddContent(92, ":");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(93, "\r\n                                    ");
                    __builder.OpenElement(94, "span");
                    __builder.AddAttribute(95, "class", 
#nullable restore
#line 71 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                                              GetRainColorClass(forecast.PrecipitationProbability) + " font-medium"

#line default
#line hidden
#nullable disable
                    );
#nullable restore
#line 71 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                    // Precipitation probability uses the same rounding and "%" suffix, and its
                    // color comes from the rain wrapper.
                    __builder.AddContent(96, forecast.PrecipitationProbability.ToString("F0"));

#line default
#line hidden
#nullable disable
                    __builder.AddContent(97, "%");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(98, "\r\n                                ");
                    __builder.OpenElement(99, "div");
                    __builder.AddAttribute(100, "class", "text-xs");
                    __builder.OpenElement(101, "span");
                    __builder.AddAttribute(102, "class", "text-gray-500 dark:text-gray-400");
#nullable restore
#line 74 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                    __builder.AddContent(103, Localizer["Wind"]);

#line default
#line hidden
#nullable disable
                    __builder.AddContent(104, ":");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(105, "\r\n                                    ");
                    __builder.OpenElement(106, "span");
                    __builder.AddAttribute(107, "class", 
#nullable restore
#line 75 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                                              GetWindColorClass(forecast.WindSpeed) + " font-medium"

#line default
#line hidden
#nullable disable
                    );
#nullable restore
#line 75 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                    // Wind speed is followed by "km/h" with no space, so 12.4 shows as "12km/h".
                    // The value is displayed as received, with no unit conversion.
                    __builder.AddContent(108, forecast.WindSpeed.ToString("F0"));

#line default
#line hidden
#nullable disable
                    __builder.AddContent(109, "km/h");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(110, "\r\n                                ");
                    __builder.OpenElement(111, "div");
                    __builder.AddAttribute(112, "class", "text-xs");
                    __builder.OpenElement(113, "span");
                    __builder.AddAttribute(114, "class", "text-gray-500 dark:text-gray-400");
#nullable restore
#line 78 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                    __builder.AddContent(115, Localizer["Humidity"]);

#line default
#line hidden
#nullable disable
                    __builder.AddContent(116, ":");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(117, "\r\n                                    ");
                    __builder.OpenElement(118, "span");
                    __builder.AddAttribute(119, "class", 
#nullable restore
#line 79 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                                              GetHumidityColorClass(forecast.Humidity) + " font-medium"

#line default
#line hidden
#nullable disable
                    );
#nullable restore
#line 79 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                    // Humidity uses the same "F0" rounding and "%" suffix as cloud cover and rain.
                    __builder.AddContent(120, forecast.Humidity.ToString("F0"));

#line default
#line hidden
#nullable disable
                    __builder.AddContent(121, "%");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
#nullable restore
#line 86 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
                    }

#line default
#line hidden
#nullable disable
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
#nullable restore
#line 88 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
            
            }

#line default
#line hidden
#nullable disable
        }
        else if (_error != null)
        {
            // Reached only when not loading and no forecast with entries is held; a failed load
            // sets the forecast to null alongside _error.
            __builder.OpenElement(122, "div");
            __builder.AddAttribute(123, "class", "bg-red-50 dark:bg-red-900/20 border border-red-200 dark:border-red-800 rounded-lg p-4");
            __builder.OpenElement(124, "div");
            __builder.AddAttribute(125, "class", "flex items-center text-red-800 dark:text-red-200");
            __builder.AddMarkupContent(126, "<i class=\"bi bi-exclamation-triangle mr-2\"></i>\r\n            ");
            __builder.OpenElement(127, "span");
            __builder.AddAttribute(128, "class", "text-sm");
#nullable restore
#line 96 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
            __builder.AddContent(129, Localizer["FailedToLoadWeatherForecast"]);

#line default
#line hidden
#nullable disable
            __builder.AddContent(130, ": ");
#nullable restore
#line 96 "Blazor.UI.RCL/Components/Weather/WeatherForecastCard.razor"
            // The raw exception message follows the localized prefix and ": ".
            __builder.AddContent(131, _error);

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

#line default
#line hidden
#nullable disable
        // This sits outside every branch, so the Open-Meteo attribution renders in the loading,
        // forecast, error and empty states alike.
        __builder.AddMarkupContent(132, "<p class=\"text-xs text-gray-400\">provided by Open-Meteo</p>");
    }
    #pragma warning restore 1998
    /// <summary>
    /// The framework assigns injected services before lifecycle methods run; "default!" only
    /// silences nullable warnings until then.
    /// </summary>
    [Microsoft.AspNetCore.Components.Inject]
    private SessionData SessionData { get; set; } = default!;
    [Microsoft.AspNetCore.Components.Inject]
    private IStringLocalizer<AppRes> Localizer { get; set; } = default!;
    [Microsoft.AspNetCore.Components.Inject]
    private IWeatherApiService WeatherService { get; set; } = default!;
    [Microsoft.AspNetCore.Components.Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// EditorRequired only makes tooling warn when a parent omits this parameter. At runtime it can
    /// still be null, which LoadWeatherForecast handles by showing no forecast.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    [Microsoft.AspNetCore.Components.EditorRequired]
    public ObservatoryDto? Observatory { get; set; }

    /// <summary>
    /// Chooses between the tile layout, which is the default, and the compact table.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public WeatherDisplayMode DisplayMode { get; set; } = WeatherDisplayMode.Full;

    /// <summary>
    /// Sets the number of days requested from the service, also used with the observatory id for
    /// the cache lookup. It is 7 unless the parent sets it.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public int Days { get; set; } = 7;

    /// <summary>
    /// Set true at the start of every load that has an observatory. Set false either by the
    /// no-observatory path or by the finally block of the newest load.
    /// </summary>
    private bool _loading = true;

    /// <summary>
    /// Counts loads so that only the newest one writes its result.
    /// </summary>
    private int _loadVersion;

    /// <summary>
    /// Runs after the component first receives parameters and again whenever the parent re-renders
    /// it, so each of those starts a load that may be answered from the session cache. The
    /// framework renders again once the returned task completes.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await LoadWeatherForecast();
    }

    private async Task LoadWeatherForecast()
    {
        // Incremented before the null check, so even a load with no observatory invalidates any
        // fetch still in flight. For example, load A takes version 1 and awaits the service, then
        // parameters change and load B takes version 2. When A's fetch returns, 1 != 2, so A
        // neither writes its forecast nor clears the spinner, leaving both to B.
        var version = ++_loadVersion;
        // With no observatory there is nothing to fetch, so the forecast is cleared and the
        // spinner dropped. The render after OnParametersSetAsync then shows no forecast.
        if (Observatory == null)
        {
            _weatherForecast = null;
            _loading = false;
            return;
        }

        _loading = true;
        _error = null;
        // Renders the spinner right away, before the first await, rather than only after the load
        // completes.
        StateHasChanged();

        try
        {
            // Try to get from session cache first
            var cachedForecast = SessionData.GetCachedWeatherForecast(Observatory.Id, Days);
            // A cache hit returns before any await, so no newer load can have started. The finally
            // block still runs and clears the spinner.
            if (cachedForecast != null)
            {
                _weatherForecast = cachedForecast;
                return;
            }

            // Fetch from API if not cached
            var observatory = Observatory;
            // The local copy of Observatory is used both for this request and for the later cache
            // write. Both therefore refer to the same observatory even if the parameter changes
            // during the await.
            var forecast = await WeatherService.GetForecastAsync(
                observatory.Latitude,
                observatory.Longitude,
                Days);
            // A newer load started during the await, so this result is dropped. The finally block
            // also skips the spinner reset for this stale version.
            if (version != _loadVersion)
            {
                return;
            }
            _weatherForecast = forecast;

            // Cache the result
            if (_weatherForecast != null)
            {
                // Only a non-null result is stored, keyed by the id of the observatory captured
                // before the await.
                SessionData.CacheWeatherForecast(observatory.Id, _weatherForecast);
            }
        }
        catch (Exception ex)
        {
            // A failure from a stale load is ignored so it cannot overwrite a newer load's state.
            // For the current load, the message is kept for display and the forecast cleared so
            // the error branch renders.
            if (version == _loadVersion)
            {
                _error = ex.Message;
                _weatherForecast = null;
            }
        }
        finally
        {
            // Runs on success, cache hit and failure alike; the newest load removes the spinner.
            if (version == _loadVersion)
            {
                _loading = false;
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// These wrappers pass the raw value to WeatherQualityHelper and return its CSS class string
    /// unchanged, so the markup can call them for each forecast entry.
    /// </summary>
    private string GetCloudColorClass(double cloudPercent) => WeatherQualityHelper.GetCloudColorClass(cloudPercent);
    private string GetWindColorClass(double windSpeed) => WeatherQualityHelper.GetWindColorClass(windSpeed);
    private string GetHumidityColorClass(double humidity) => WeatherQualityHelper.GetHumidityColorClass(humidity);
    private string GetRainColorClass(double rainPercent) => WeatherQualityHelper.GetRainColorClass(rainPercent);

    /// <summary>
    /// Nested in the component, so parents refer to it as WeatherForecastCard.WeatherDisplayMode.
    /// </summary>
    public enum WeatherDisplayMode
    {
        /// <summary>
        /// The default for DisplayMode, rendering one detailed tile per day.
        /// </summary>
        Full,
        /// <summary>
        /// The only value that switches rendering to the two-column table.
        /// </summary>
        Compact
    }
}
