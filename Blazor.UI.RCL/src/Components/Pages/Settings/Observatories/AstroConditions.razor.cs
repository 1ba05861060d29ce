/*
 * Shows astronomical conditions for a selected observatory and date, keeping the observatory, the
 * loaded data and the observatory list in the shared SessionData object instead of in private
 * fields. On initialization it subscribes to three SessionData events and loads the user's
 * observatories. It picks the default or first observatory when none is selected, then loads data
 * only if the held data is for another day. Dropdown and date picker changes call
 * LoadAstronomicalData, which stores the result in SessionData.CurrentAstronomicalData and sets
 * IsLoading and ErrorMessage for the view. Calendar day cells fetch and cache moon illumination
 * per date and map it to CSS classes, and Dispose removes the three event handlers.
 */
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Blazor.Services.View.Helper.Interfaces;
using Blazor.Services.Api.Astronomy.Interfaces;
using Blazor.Services.Api.Settings.Interfaces;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Settings;
using Blazor.Services.View.Logic.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Blazor.UI.RCL.Services.Auth;
using Microsoft.Extensions.Logging;
using Blazor.Model.SessionData;
using System.Text.Json;
using Shared.Services.Astronomy.Interfaces;

namespace Blazor.UI.RCL.Components.Pages.Settings.Observatories;

public partial class AstroConditions : ApplicationComponentBase, IDisposable
{

    [Inject] private IErrorHandlerService _errorHandler { get; set; }
    [Inject] private ILogger<AstroConditions> Logger { get; set; }
    [Inject] private IAuthService AuthService { get; set; }

    [Inject]
    private SessionData SessionData { get; set; }

    [Inject]
    private ITimeZoneService TimeZoneService { get; set; }

    [Inject]
    private IObservatoryApiService ObservatoryService { get; set; }

    [Inject]
    private IAstronomyApiService AstronomyApiService { get; set; }

    [Inject]
    private IAstronomyService AstronomyService { get; set; }

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; }

    [Parameter]
    public bool AllowEdit { get; set; } = true;

    /// <summary>
    /// Whether to show additional data (moon phases, weather, etc.) or just the basic date picker
    /// </summary>
    [Parameter]
    public bool ShowAdditionalData { get; set; } = true;

    /// <summary>
    /// Whether the parent navigation is in compact mode.
    /// </summary>
    [Parameter]
    public bool NavMenuCompactMode { get; set; }

    /// <summary>
    /// Bound to the observatory dropdown; replaced by the SessionData list instance whenever the
    /// observatory events fire.
    /// </summary>
    private List<ObservatoryDto> Observatories { get; set; } = new();
    /// <summary>
    /// Compared with the loaded data by date part only, so its time of day never affects whether a
    /// reload happens.
    /// </summary>
    private DateTime SelectedDate { get; set; } = DateTime.Today;
    private bool IsLoading { get; set; } = false;
    private string ErrorMessage { get; set; }
    /// <summary>
    /// Indices of open accordion panels, kept by the expand and collapse handlers and restored
    /// after an observatory change reloads data.
    /// </summary>
    private int[] expandedIndices = Array.Empty<int>();

    // Calendar reference for navigation
    private SfDatePicker<DateTime> DatePicker;

    // Accordion state fields
    private bool _weatherExpanded = false;

    // Store moon phases for the calendar
    private Dictionary<DateTime, double> moonPhaseCache = new();

    // State fields and toggle methods
    private bool _showDetails = false;
    private bool _showNightDetails = false;
    private bool _showWeatherDetails = false;

    /// <summary>
    /// The event subscriptions are made before any await, and Dispose removes exactly these three
    /// handlers.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            // Subscribe to astronomical data updates to refresh calendar when data changes
            SessionData.OnAstronomicalDataUpdated += OnAstroDataUpdated;
            SessionData.OnObservatoriesUpdated += OnObservatoriesUpdated;
            SessionData.OnObservatoryChanged += OnObservatoryChangedExternal;

            // The result is copied into a new List, which the dropdown binds to until a
            // SessionData event replaces it.
            Observatories = (await ObservatoryService.GetUserObservatoriesAsync()).ToList();

            // With an observatory already chosen, the picker adopts the date of the data already
            // held, so EnsureAstronomicalDataLoadedAsync finds it current and skips the request;
            // with no data held it falls back to today.
            if (SessionData.SelectedObservatory != null)
            {
                SelectedDate = SessionData.CurrentAstronomicalData?.Date ?? DateTime.Today;
            }
            else
            {
                // Default observatory first, else the first one; with an empty list nothing is
                // selected and EnsureAstronomicalDataLoadedAsync returns without loading.
                var observatory = Observatories.FirstOrDefault(o => o.IsDefault) ?? Observatories.FirstOrDefault();
                if (observatory != null)
                    SessionData.SetSelectedObservatory(observatory);
            }

            await EnsureAstronomicalDataLoadedAsync();
        }
        catch (Exception ex)
        {
            // Any failure in subscribing, fetching observatories or loading data ends here and is
            // both shown through the error handler and logged.
            await _errorHandler.HandleErrorAsync($"{localizer["Error"]} {localizer["Loading"]}  {localizer["Observatories"]}", string.Empty, ex, true);
            Logger.LogError(ex, "Error loading observatories");
        }
    }

    /// <summary>
    /// A selection without item data is ignored. Otherwise the reload is forced, because the held
    /// data may carry the same date while belonging to the previous observatory.
    /// </summary>
    private async Task SelectedObservatoryChanged(SelectEventArgs<ObservatoryDto> args)
    {
        try
        {
            if (args?.ItemData == null)
                return;

            SessionData.SetSelectedObservatory(args.ItemData);

            // Save current accordion state before reloading
            var currentExpanded = expandedIndices;

            await EnsureAstronomicalDataLoadedAsync(forceReload: true);

            // Restore accordion state after reload
            expandedIndices = currentExpanded;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error changing observatory to {Observatory}", args?.ItemData?.Name);
            ErrorMessage = $"{localizer["Error"]} changing observatory: {ex.Message}";
            StateHasChanged();
        }
    }

    /// <summary>
    /// IsLoading and a cleared ErrorMessage are rendered before the await so the view shows
    /// progress; the finally block resets IsLoading and renders again whether the call returned
    /// data, returned null or threw.
    /// </summary>
    private async Task LoadAstronomicalData()
    {
        if (SessionData.SelectedObservatory == null)
            return;

        IsLoading = true;
        ErrorMessage = "";
        StateHasChanged();

        try
        {
            var observatory = SessionData.SelectedObservatory;
            var data = await AstronomyService.GetAstronomicalDataAsync(observatory, SelectedDate);

            if (data != null)
            {
                SessionData.CurrentAstronomicalData = data;
            }
            else
            {
                ErrorMessage = "No astronomical data available for the selected date.";
            }
        }
        catch (Exception ex)
        {
            // A missing browser access token starts sign-in instead of showing an error; every
            // other exception is logged and its message shown.
            if (!await TryRedirectToLoginAsync(ex))
            {
                Logger.LogError(ex, "Error loading astronomical data for {Observatory}", SessionData.SelectedObservatory?.Name);
                ErrorMessage = $"{localizer["Error"]} loading astronomical data: {ex.Message}";
            }
        }
        finally
        {
            IsLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Returns early without a selected observatory. Unless forceReload is set, it also skips the
    /// request when the held data is for the same calendar day, e.g. data dated 21:00 matches a
    /// SelectedDate of midnight on that day.
    /// </summary>
    private async Task EnsureAstronomicalDataLoadedAsync(bool forceReload = false)
    {
        if (SessionData.SelectedObservatory == null)
            return;

        if (!forceReload &&
            SessionData.CurrentAstronomicalData != null &&
            SessionData.CurrentAstronomicalData.Date.Date == SelectedDate.Date)
        {
            return;
        }

        await LoadAstronomicalData();
    }

    /// <summary>
    /// Returns true only when running in a browser and the exception's full type name equals the
    /// WebAssembly AccessTokenNotAvailableException exactly; derived types do not match. Comparing
    /// the name as a string needs no reference to that type. Only in that case does it start
    /// sign-in through AuthService.
    /// </summary>
    private async Task<bool> TryRedirectToLoginAsync(Exception ex)
    {
        if (!OperatingSystem.IsBrowser())
        {
            return false;
        }

        if (!string.Equals(ex.GetType().FullName,
                "Microsoft.AspNetCore.Components.WebAssembly.Authentication.AccessTokenNotAvailableException",
                StringComparison.Ordinal))
        {
            return false;
        }

        Logger.LogInformation("Browser access token is unavailable while loading astro conditions; redirecting to sign-in.");
        await AuthService.SignInAsync();
        return true;
    }

    /// <summary>
    /// Nothing happens until an observatory is selected. A picked date then always reloads,
    /// bypassing the same-day check in EnsureAstronomicalDataLoadedAsync.
    /// </summary>
    private async Task SelectedDateChanged(ChangedEventArgs<DateTime> args)
    {
        try
        {
            if (args?.Value == null || SessionData?.SelectedObservatory == null)
                return;

            SelectedDate = args.Value;
            await LoadAstronomicalData();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error handling date change to {Date}", args?.Value);
            ErrorMessage = $"{localizer["Error"]} updating date: {ex.Message}";
            StateHasChanged();
        }
    }

    /// <summary>
    /// DatePicker must already hold the rendered picker reference when focus arrives.
    /// </summary>
    public async void FocusHandler(FocusEventArgs args)
    {
        await DatePicker.ShowPopupAsync();
    }

    /// <summary>
    /// Toggle details visibility
    /// </summary>
    private void ToggleDetails()
    {
        _showDetails = !_showDetails;
    }

    private void ToggleNightDetails()
    {
        _showNightDetails = !_showNightDetails;
    }

    private void ToggleWeatherDetails()
    {
        _showWeatherDetails = !_showWeatherDetails;
    }

    /// <summary>
    /// Converts a UTC value into the observatory's time zone and formats hours and minutes, adding
    /// day and month when withDate is set; e.g. 21:30 UTC in a UTC+2 zone gives 23:30. Without an
    /// observatory the value is formatted unconverted with day and month. ConvertTimeFromUtc throws
    /// for a value whose Kind is Local.
    /// </summary>
    private string FormatTime(DateTime? dateTime, bool withDate)
    {
        if (dateTime == null) return "N/A";

        // Use the observatory's time zone info if available
        if (SessionData.SelectedObservatory == null)
        {
            return dateTime.Value.ToString("HH:mm (dd.MM.)");
        }

        var timeZoneInfo = SessionData.SelectedObservatory.ObservatoryTimeZoneInfo;
        var convertedTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime.Value, timeZoneInfo);

        if (withDate)
            return convertedTime.ToString("HH:mm" + (withDate ? " (dd.MM)" : ""));

        return convertedTime.ToString("HH:mm");
    }

    /// <summary>
    /// Like FormatTime with withDate set, but the converted time always carries the full date with
    /// year; without an observatory only hours and minutes are returned.
    /// </summary>
    private string FormatTimeWithDate(DateTime? dateTime)
    {
        if (dateTime == null) return "N/A";

        // Use the observatory's time zone info if available
        if (SessionData.SelectedObservatory == null)
        {
            return dateTime.Value.ToString("HH:mm");
        }

        var timeZoneInfo = SessionData.SelectedObservatory.ObservatoryTimeZoneInfo;
        var convertedTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime.Value, timeZoneInfo);
        return convertedTime.ToString("HH:mm (dd.MM.yyyy)");
    }

    /// <summary>
    /// Subtracts sunrise from sunset and prints the TimeSpan's hour and minute components, dropping
    /// seconds; e.g. sunrise 06:10 and sunset 20:45 give 14h 35m.
    /// </summary>
    private string GetDaylightDuration(DateTime? sunrise, DateTime? sunset)
    {
        if (sunrise == null || sunset == null) return "N/A";

        var duration = sunset.Value - sunrise.Value;
        return $"{duration.Hours}h {duration.Minutes}m";
    }

    /// <summary>
    /// Derives the label from the enum member name: lowered, moon prefixed with a space, then
    /// title-cased by the current culture; e.g. FullMoon becomes fullmoon, then full Moon, then
    /// Full Moon.
    /// </summary>
    private string GetMoonPhaseName(MoonPhase phase)
    {
        return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(phase.ToString().ToLower().Replace("moon", " Moon"));
    }

    /// <summary>
    /// Index 2 also sets _weatherExpanded and re-renders; the flag stays true after the panel
    /// closes, since the collapse handler never clears it.
    /// </summary>
    private void OnAccordionExpanded(ExpandedEventArgs args)
    {
        expandedIndices = expandedIndices.Append(args.Index).ToArray();

        // Set the weather flag when the weather accordion opens
        if (args.Index == 2) // Weather Forecast item (third item, index 2)
        {
            _weatherExpanded = true;
            StateHasChanged();
        }
    }

    private void OnAccordionCollapsed(CollapsedEventArgs args)
    {
        // Removes every occurrence of the closed index, so an index appended more than once is
        // cleared in one collapse.
        expandedIndices = expandedIndices.Where(i => i != args.Index).ToArray();
    }

    /// <summary>
    /// Handle observatory list updates from SessionData
    /// </summary>
    private void OnObservatoriesUpdated()
    {
        // The event may fire outside the component's render context, so the re-render is
        // dispatched through InvokeAsync.
        Observatories = SessionData.Observatories;

        // Refresh the component to reflect changes
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Updates the local Observatories list when SessionData fires OnObservatoryChanged
    /// so the dropdown stays in sync.
    /// </summary>
    private void OnObservatoryChangedExternal()
    {
        // A null or empty SessionData list leaves the current dropdown items in place rather than
        // clearing them.
        if (SessionData.Observatories != null && SessionData.Observatories.Count > 0)
        {
            Observatories = SessionData.Observatories;
        }

        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Handle astronomical data updates from SessionData
    /// </summary>
    private void OnAstroDataUpdated()
    {
        // Update local SelectedDate to match the new data
        SelectedDate = SessionData.CurrentAstronomicalData?.Date ?? DateTime.Today;

        // Refresh the calendar to show updated moon phases
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Cleanup event subscriptions
    /// </summary>
    public void Dispose()
    {
        // Unsubscribe from SessionData events
        SessionData.OnAstronomicalDataUpdated -= OnAstroDataUpdated;
        // Each removal must match a subscription in OnInitializedAsync, or SessionData keeps
        // calling into this component after it is disposed.
        SessionData.OnObservatoriesUpdated -= OnObservatoriesUpdated;
        SessionData.OnObservatoryChanged -= OnObservatoryChangedExternal;
    }

    /// <summary>
    /// Render day cell with moon phase information
    /// </summary>
    private async Task OnRenderDayCell(RenderDayCellEventArgs args)
    {
        // Runs for every rendered day cell. A date missing from moonPhaseCache costs one
        // GetAstronomicalDataAsync call; a null result or an exception leaves it uncached, so that
        // date is requested again on the next render. The cache is keyed by date without time.
        try
        {
            if (args?.Date == null || args.CellData == null || SessionData?.SelectedObservatory == null)
                return;

            var date = args.Date;

            // Get moon phase data for this date
            if (!moonPhaseCache.ContainsKey(date.Date))
            {
                try
                {
                    var astroData = await AstronomyService.GetAstronomicalDataAsync(SessionData.SelectedObservatory, date);
                    if (astroData != null)
                    {
                        moonPhaseCache[date.Date] = astroData.MoonIlluminatedFraction;
                    }
                }
                catch
                {
                    // Ignore errors for individual dates
                }
            }

            // Add CSS class for styling
            if (moonPhaseCache.TryGetValue(date.Date, out var moonPhase))
            {
                var cssClass = GetMoonPhaseClass(moonPhase);
                var tooltipClass = GetTooltipClass(moonPhase);
                // Appends with a leading space to keep existing classes; e.g. a fraction of 0.5
                // adds moon-phase-cell moon-first-quarter tooltip-first-quarter.
                if (!string.IsNullOrEmpty(cssClass) && !string.IsNullOrEmpty(tooltipClass))
                {
                    args.CellData.ClassList += $" moon-phase-cell {cssClass} {tooltipClass}";
                }
            }
        }
        catch (Exception ex)
        {
            // Errors outside the per-date fetch are logged only, so one failing cell does not stop
            // the calendar from rendering.
            Logger.LogError(ex, "Error rendering moon phase for date {Date}", args?.Date);
        }
    }

    /// <summary>
    /// Get simple moon phase icon based on illuminated fraction
    /// </summary>
    private string GetMoonPhaseIcon(double illuminatedFraction)
    {
        // Arms are tested top to bottom, so each bound covers only values above the previous one;
        // e.g. 0.50 fails the 0.02 and 0.48 arms and matches 0.52. No arm names a waning phase,
        // since the fraction alone carries no direction. NaN fails every comparison and reaches
        // the default arm.
        return illuminatedFraction switch
        {
            <= 0.02 => "NM",                              // New Moon (very dark)
            <= 0.48 => "Cr",                              // Waxing Crescent
            <= 0.52 => "Q",                               // First Quarter (half)
            <= 0.98 => "Gb",                              // Waxing Gibbous
            > 0.98 => "Full",                              // Full Moon (very bright)
            _ => "NM"
        };
    }

    /// <summary>
    /// Get CSS class for glowing moon phase styling
    /// </summary>
    private string GetMoonPhaseClass(double illuminatedFraction)
    {
        // Uses the same thresholds as the icon, tooltip class and tooltip text methods; changing
        // one range alone would make a cell's glow and tooltip classes describe different phases.
        return illuminatedFraction switch
        {
            <= 0.02 => "moon-new-moon",                 // New Moon (green glow)
            <= 0.48 => "moon-waxing-crescent",           // Waxing Crescent
            <= 0.52 => "moon-first-quarter",              // First Quarter (half moon)
            <= 0.98 => "moon-waxing-gibbous",            // Waxing Gibbous
            > 0.98 => "moon-full-moon",                 // Full Moon (red glow)
            _ => "moon-new-moon"
        };
    }

    /// <summary>
    /// Get CSS class for CSS-only tooltip on hover
    /// </summary>
    private string GetTooltipClass(double illuminatedFraction)
    {
        // Yields a tooltip class for every input, including NaN through the default arm, so the
        // emptiness check in OnRenderDayCell always passes.
        return illuminatedFraction switch
        {
            <= 0.02 => "tooltip-new-moon",
            <= 0.48 => "tooltip-waxing-crescent",
            <= 0.52 => "tooltip-first-quarter",
            <= 0.98 => "tooltip-waxing-gibbous",
            > 0.98 => "tooltip-full-moon",
            _ => "tooltip-new-moon"
        };
    }

    /// <summary>
    /// Get tooltip text for the moon phase
    /// </summary>
    private string GetMoonPhaseTooltip(double illuminatedFraction)
    {
        var phaseName = illuminatedFraction switch
        {
            <= 0.02 => "New Moon",
            <= 0.48 => "Waxing Crescent",
            <= 0.52 => "First Quarter",
            <= 0.98 => "Waxing Gibbous",
            > 0.98 => "Full Moon",
            _ => "New Moon"
        };

        // P0 formats the fraction as a whole percentage in the current culture; e.g. 0.734 gives
        // Waxing Gibbous - 73% illuminated under en-US.
        return $"{phaseName} - {illuminatedFraction:P0} illuminated";
    }
}
