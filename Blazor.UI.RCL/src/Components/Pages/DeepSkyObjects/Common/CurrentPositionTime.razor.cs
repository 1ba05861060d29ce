/*
 * Renders a panel for one sky position. It has an editable coordinate box, an altitude chart for
 * that position at the effective observatory, optional sky conditions with a time slider, and a
 * menu that hands the position to a target-list dialog or a scheduler dialog. Coordinates flow
 * both ways. Parent values arrive through CurrentRA/CurrentDec and are copied into
 * _gotoRa/_gotoDec in OnParametersSet. Edits return through OnCoordinatesChanged and go out via
 * OnPositionChanged, unless isCoordUpdateFromParent marks them as echoes of a parent update. The
 * selected time lives in _currentDateTime, which the slider, chart clicks and SessionData events
 * update, and several of these report it through OnTimeChanged. SessionData handlers added in
 * OnInitializedAsync are removed again in Dispose.
 */
using Blazor.Model.SessionData;
using Blazor.Model.ViewModel;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.Services.View.Helper.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Pages.Settings.Observatories;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy.Interfaces;
using Syncfusion.Blazor.Buttons;
using Console = System.Console;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;

/// <summary>
/// Builds its markup by hand in BuildRenderTree rather than from a template, so every element and
/// component is opened with a fixed sequence number that must stay constant for Blazor's diffing to
/// match the same nodes between renders.
/// </summary>
public class CurrentPositionTimeComponent : ApplicationComponentBase
{
    /// <summary>
    /// Current position DSO data
    /// </summary>
    [Parameter] public DeepSkyObjectDto? CurrentPosDSO { get; set; }

    /// <summary>
    /// Current position chart data request
    /// </summary>
    [Parameter] public Shared.Model.DTO.Astro.BatchChartDataRequestDto? CurrentPosChartRequest { get; set; }

    /// <summary>
    /// Current Right Ascension value (for reactivity)
    /// </summary>
    [Parameter] public double CurrentRA { get; set; }

    /// <summary>
    /// Current Declination value (for reactivity)
    /// </summary>
    [Parameter] public double CurrentDec { get; set; }

    /// <summary>
    /// Observatory data for calculating sunrise/sunset times
    /// </summary>
    [Parameter] public ObservatoryDto? Observatory { get; set; }

    /// <summary>
    /// Filter profiles for moon avoidance calculations
    /// </summary>
    [Parameter] public Dictionary<string, MoonAvoidanceProfileDto>? FilterProfilesByName { get; set; }

    /// <summary>
    /// Callback for viewing details
    /// </summary>
    [Parameter] public EventCallback<(double RA, double Dec)> OnViewDetails { get; set; }

    /// <summary>
    /// Callback for triggering goto coordinates
    /// </summary>
    [Parameter] public EventCallback<(double RA, double Dec)> OnGoToCoordinates { get; set; }

    /// <summary>
    /// Callback for time changes
    /// </summary>
    [Parameter] public EventCallback<DateTime> OnTimeChanged { get; set; }

    /// <summary>
    /// Callback for position changes (when set to current or coordinates change)
    /// </summary>
    [Parameter] public EventCallback<(double RA, double Dec)> OnPositionChanged { get; set; }

    /// <summary>
    /// When true, the conditions card and the time slider are left out of the render, leaving only
    /// the coordinates and the altitude chart.
    /// </summary>
    [Parameter] public bool ShowOnlyCurrentPosComponents { get; set; } = false;
    /// <summary>
    /// Gates the bookmark button and its two menu actions; when false the button is rendered
    /// disabled, and the toggle and both show methods return early even if invoked.
    /// </summary>
    [Parameter] public bool AllowPaidActions { get; set; } = true;

    /// <summary>
    /// Resolves the observatory in order: the parameter, then the session's selected observatory,
    /// then the first observatory in the session list. It is null only when all three are absent or
    /// the list is empty.
    /// </summary>
    private ObservatoryDto? EffectiveObservatory => Observatory
        ?? SessionData.SelectedObservatory
        ?? SessionData.Observatories?.FirstOrDefault();

    /// <summary>
    /// The chart needs all three inputs; if any is null the render tree shows the text from
    /// GetAltitudeChartUnavailableMessage instead.
    /// </summary>
    private bool CanRenderAltitudeChart
        => EffectiveObservatory is not null && CurrentPosDSO is not null && CurrentPosChartRequest is not null;

    /// <summary>
    /// Checks the missing inputs in the same order as CanRenderAltitudeChart and returns the
    /// message for the first one found, so a missing observatory always takes precedence over a
    /// missing position or request.
    /// </summary>
    private string GetAltitudeChartUnavailableMessage()
    {
        // Only this message is localized, and it is assembled from separate resource keys joined
        // by spaces.
        if (EffectiveObservatory is null)
        {
            return $"{localizer["Select"]} {localizer["observatory"]} {localizer["to"]} {localizer["view"]} {localizer["altitude"]} {localizer["chart"]}";
        }

        if (CurrentPosDSO is null)
        {
            return "Waiting for current sky position...";
        }

        if (CurrentPosChartRequest is null)
        {
            return "Preparing altitude chart...";
        }

        return "Altitude chart is temporarily unavailable.";
    }

    [Inject] private ITimeZoneService TimeZoneService { get; set; } = null!;
    [Inject] private IScheduledTargetApiService ScheduledTargetService { get; set; } = null!;
    [Inject] private ITargetListItemApiService TargetListItemService { get; set; } = null!;
    [Inject] private ITargetApiService TargetService { get; set; } = null!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private IAstronomyService AstronomyService { get; set; } = null!;
    [Inject] private SessionData SessionData { get; set; } = null!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    // Current UTC time for default
    private int _timeSliderValue { get; set; } = DateTime.UtcNow.Hour * 60 + DateTime.UtcNow.Minute;
    /// <summary>
    /// Time of day in milliseconds used to sync the slider. For example 14:30 is 52,200,000 ms.
    /// _timeSliderValue above holds the same moment as minutes since midnight, so 14:30 is 870.
    /// </summary>
    private double TimeSliderMilliseconds { get; set; } = DateTime.UtcNow.TimeOfDay.TotalMilliseconds;
    /// <summary>
    /// Used as the chart component's render key; assigning a new GUID makes Blazor discard the old
    /// chart instance and build a fresh one.
    /// </summary>
    private string _chartKey = Guid.NewGuid().ToString();
    /// <summary>
    /// The single selected moment shared by the slider, the chart marker (SetTime) and the
    /// OnTimeChanged callback; it defaults to now in UTC until OnInitializedAsync reads the
    /// session's date.
    /// </summary>
    private DateTime _currentDateTime = DateTime.UtcNow;

    // Coordinate input tracking fields
    private double _gotoRa = 0;
    /// <summary>
    /// Working copy of the position. OnCoordinatesChanged stores the editor's RA times 15, and the
    /// editor and the scheduler dialog receive it divided by 15. For example, 5.5 from the editor
    /// is kept as 82.5 and sent back out as 5.5.
    /// </summary>
    private double _gotoDec = 0;
    private string _lastRaText = "";
    private string _lastDecText = "";
    private bool _isUpdatingFromInput = false;
    /// <summary>
    /// Open state of the bookmark dropdown; it is closed by ClosePositionMenus on any click in the
    /// panel, and by both menu actions before they open a dialog.
    /// </summary>
    private bool _showPositionBookmarkMenu = false;

    // Reference to the MaskedEditableCoordinates component
    private MaskedEditableCoordinates? coordinatesComponent;

    /// <summary>
    /// Layout from top to bottom is the coordinates card with the Details and bookmark buttons, the
    /// chart or its placeholder, then the optional conditions and slider. The two dialogs sit
    /// outside the panel div, followed by a scoped style block.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "skyatlas-position-panel h-full overflow-auto max-h-[calc(80vh-50px)] p-2");
        // A click anywhere inside the panel closes the bookmark menu, which gives
        // click-outside-to-close behavior.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePositionMenus));
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "space-y-2");

        // Coordinates card
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "bg-white dark:bg-gray-800 rounded-xl border border-gray-200 dark:border-gray-600 p-2.5");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "flex flex-col gap-1.5");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "flex flex-wrap items-center justify-between gap-1.5");
        builder.OpenElement(11, "h4");
        builder.AddAttribute(12, "class", "text-xs font-semibold uppercase tracking-[0.14em] text-gray-500 dark:text-gray-300");
        builder.AddContent(13, localizer["Coordinates"].Value);
        builder.CloseElement();
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "flex items-center gap-1.5");

        // The Details button reports the position of CurrentPosDSO through OnViewDetails, not the
        // coordinates currently typed in the editor.
        builder.OpenComponent<SfButton>(17);
        builder.AddComponentParameter(18, "CssClass", "skyatlas-position-action-btn am-action-btn");
        builder.AddComponentParameter(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDetailsClick));
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(21, localizer["Details"].Value)));
        builder.CloseComponent();

        // Bookmark menu
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "relative");
        // Stops clicks inside the bookmark wrapper from reaching the panel's onclick. Without it,
        // the toggle would open the menu and the panel handler would close it again in the same
        // click.
        builder.AddEventStopPropagationAttribute(25, "onclick", true);
        builder.OpenElement(26, "button");
        builder.AddAttribute(27, "type", "button");
        builder.AddAttribute(28, "class", "am-action-btn am-action-btn--icon am-action-btn--primary");
        builder.AddAttribute(29, "title", GetAddActionTooltip());
        // Disabling the button is backed up by the AllowPaidActions checks inside the handlers
        // themselves.
        builder.AddAttribute(30, "disabled", !AllowPaidActions);
        builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePositionBookmarkMenu));
        builder.AddMarkupContent(32, "<span class=\"e-icons e-bookmark\" aria-hidden=\"true\"></span>");
        builder.CloseElement();

        // The menu exists in the tree only while open, so its items have no state to keep between
        // openings.
        if (_showPositionBookmarkMenu)
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "am-menu absolute right-0 top-[calc(100%+0.35rem)] z-20 min-w-[13rem] p-2");
            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "type", "button");
            builder.AddAttribute(37, "class", "am-menu__item");
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddDsoDialog));
            builder.AddContent(39, localizer["AddToTargetList"].Value);
            builder.CloseElement();
            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "type", "button");
            builder.AddAttribute(43, "class", "am-menu__item");
            builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddToSchedulerDialog));
            builder.AddContent(45, localizer["AddToScheduler"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The editor receives RA in hours and Dec as is. With AlwaysUpdateOnCoordChange set it
        // reports changes back through OnCoordinatesChanged, and the captured reference lets
        // ClearInputFocus reach it.
        builder.OpenComponent<MaskedEditableCoordinates>(47);
        // Converts the stored degrees back to hours, e.g. 82.5 / 15 = 5.5.
        builder.AddComponentParameter(48, "RA", _gotoRa / 15);
        builder.AddComponentParameter(49, "Dec", _gotoDec);
        builder.AddComponentParameter(50, "AlwaysUpdateOnCoordChange", true);
        builder.AddComponentParameter(51, "OnCoordinatesChanged", EventCallback.Factory.Create<(double, double)>(this, OnCoordinatesChanged));
        builder.AddComponentParameter(52, "Compact", true);
        builder.AddComponentParameter(53, "ShowFormatToggle", true);
        builder.AddComponentReferenceCapture(54, value => coordinatesComponent = (MaskedEditableCoordinates)value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Altitude chart
        if (CanRenderAltitudeChart)
        {
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "bg-white dark:bg-gray-800 rounded-xl border border-gray-200 dark:border-gray-600 p-2");
            builder.OpenComponent<LightweightAltitudeChart>(57);
            builder.AddComponentParameter(58, "DeepSkyObject", CurrentPosDSO);
            builder.AddComponentParameter(59, "Height", "150px");
            // The null-forgiving operator holds because this branch runs only when
            // CanRenderAltitudeChart has confirmed the request is non-null.
            builder.AddComponentParameter(60, "StartTime", (DateTime?)CurrentPosChartRequest!.StartTime);
            builder.AddComponentParameter(61, "EndTime", (DateTime?)CurrentPosChartRequest.EndTime);
            builder.AddComponentParameter(62, "TimeStep", CurrentPosChartRequest.TimeStep);
            builder.AddComponentParameter(63, "ShowMoonData", true);
            builder.AddComponentParameter(64, "ShowMoonDistance", false);
            builder.AddComponentParameter(65, "Observatory", EffectiveObservatory);
            builder.AddComponentParameter(66, "FilterProfilesByName", FilterProfilesByName);
            builder.AddComponentParameter(67, "ExcludeUnmappedFiltersFromObservability", true);
            builder.AddComponentParameter(68, "SetTime", (DateTime?)_currentDateTime);
            builder.AddComponentParameter(69, "SetTimeLabel", localizer["Time"].Value);
            // Tying the chart to _chartKey means ReloadChartData can force a full rebuild by
            // replacing the key, not just updating parameters.
            builder.SetKey(_chartKey);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // Placeholder card shown whenever the chart lacks the observatory, the position or the
            // request.
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "bg-white dark:bg-gray-800 rounded-xl border border-gray-200 dark:border-gray-600 p-2.5");
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "text-xs text-gray-500 dark:text-gray-400");
            builder.AddContent(74, GetAltitudeChartUnavailableMessage());
            builder.CloseElement();
            builder.CloseElement();
        }

        // Conditions and time slider
        if (!ShowOnlyCurrentPosComponents)
        {
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "space-y-2 border-gray-200 dark:border-gray-600");
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "bg-white dark:bg-gray-800 rounded-xl border border-gray-200 dark:border-gray-600 p-1.5");
            builder.OpenComponent<AstroConditions>(79);
            builder.AddComponentParameter(80, "ShowAdditionalData", false);
            builder.CloseComponent();
            builder.CloseElement();
            // The slider receives _currentDateTime and reports its picks to OnTimeSliderChanged,
            // which forwards them to the parent.
            builder.OpenComponent<TimeSliderComponent>(82);
            builder.AddComponentParameter(83, "CurrentDateTime", _currentDateTime);
            builder.AddComponentParameter(84, "Label", localizer["Time"].Value);
            builder.AddComponentParameter(85, "OnTimeChanged", EventCallback.Factory.Create<DateTime>(this, OnTimeSliderChanged));
            builder.AddComponentParameter(86, "ShowAnimationControls", true);
            builder.AddComponentParameter(87, "ShowQuickTimeButtons", true);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // Dialogs
        builder.OpenComponent<EditTargetListItemDialog>(89);
        // IsVisible and IsVisibleChanged form a two-way binding, so closing the dialog from inside
        // clears isEditTargetDialogVisible here.
        builder.AddComponentParameter(90, "OnCancel", EventCallback.Factory.Create(this, HandleDialogCancel));
        builder.AddComponentParameter(91, "IsVisible", isEditTargetDialogVisible);
        builder.AddComponentParameter(92, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => isEditTargetDialogVisible = value));
        builder.AddComponentReferenceCapture(93, value => editTargetDialog = (EditTargetListItemDialog)value);
        builder.CloseComponent();

        builder.OpenComponent<CreateScheduledTargetDialog>(95);
        // Both callbacks are empty, so closing the scheduler dialog or creating a target causes no
        // change in this panel.
        builder.AddComponentParameter(96, "OnClose", EventCallback.Factory.Create(this, () => { }));
        builder.AddComponentParameter(97, "OnTargetCreated", EventCallback.Factory.Create<ScheduledTargetDto>(this, (ScheduledTargetDto dto) => { }));
        builder.AddComponentReferenceCapture(98, value => _createScheduledTargetDialog = (CreateScheduledTargetDialog)value);
        builder.CloseComponent();

        // Styles are scoped under the panel class so the compact sizes apply only to inputs and
        // buttons inside this component.
        builder.AddMarkupContent(100, "<style>\n    .skyatlas-position-panel .e-input-group,\n    .skyatlas-position-panel .e-input-group.e-control-wrapper,\n    .skyatlas-position-panel .e-control-wrapper {\n        min-height: 2rem;\n    }\n\n    .skyatlas-position-panel input,\n    .skyatlas-position-panel .e-input,\n    .skyatlas-position-panel .e-input-group input {\n        font-size: 0.82rem;\n    }\n\n    .skyatlas-position-panel .e-btn {\n        min-height: 1.9rem;\n        font-size: 0.72rem;\n    }\n\n    .skyatlas-position-panel .skyatlas-position-action-btn {\n        padding: 0.28rem 0.55rem;\n    }\n\n    .skyatlas-position-panel .font-mono,\n    .skyatlas-position-panel .text-sm {\n        font-size: 0.82rem;\n    }\n\n    .skyatlas-position-panel .text-xs {\n        font-size: 0.68rem;\n    }\n\n    .skyatlas-position-panel .e-dropdown-btn .e-caret,\n    .skyatlas-position-panel .e-dropdown-btn .e-btn-icon,\n    .skyatlas-position-panel .e-btn .e-btn-icon {\n        font-size: 0.72rem;\n    }\n</style>");
    }

    /// <summary>
    /// Subscribes first and then seeds the time from the session's astronomical data, when present,
    /// so the slider and chart start on the session date, not the default UTC now.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Subscribe to changes
        SessionData.OnAstronomicalDataUpdated += OnAstronomicalDataUpdated;
        // These subscriptions must be paired with the removals in Dispose; otherwise SessionData
        // keeps a reference to this component through its handlers.
        SessionData.OnObservatoryOrDateChanged += OnObservatoriesUpdated;

        // Initialize current time
        if (SessionData.CurrentAstronomicalData != null)
        {
            // Both slider representations are derived from the same value so they agree. For
            // example 21:45 gives 1305 minutes and 78,300,000 ms.
            _currentDateTime = SessionData.CurrentAstronomicalData.Date;
            _timeSliderValue = _currentDateTime.Hour * 60 + _currentDateTime.Minute;
            TimeSliderMilliseconds = _currentDateTime.TimeOfDay.TotalMilliseconds;
        }

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Runs when the session's astronomical data changes. It moves _currentDateTime to the new
    /// calendar day while keeping the time of day, and it re-renders whether or not the date moved.
    /// </summary>
    private void OnAstronomicalDataUpdated()
    {
        if (SessionData.CurrentAstronomicalData != null)
        {
            // Only the date part is compared. A new value on the same day with a different time
            // leaves _currentDateTime untouched, so slider time is not overwritten by each
            // refresh.
            var newDate = SessionData.CurrentAstronomicalData.Date;

            // Only update if the date actually changed (avoid infinite loop)
            if (newDate.Date != _currentDateTime.Date)
            {
                // Keep the current time but update to new date
                _currentDateTime = newDate.Date.Add(_currentDateTime.TimeOfDay);

                // Trigger parent notification
                if (OnTimeChanged.HasDelegate)
                {
                    // Fire-and-forget: the handler is synchronous, so the parent callback is
                    // started but not awaited, and its exceptions are not observed here.
                    _ = OnTimeChanged.InvokeAsync(_currentDateTime);
                }
            }
        }

        // Re-renders even when nothing local changed, so session-driven parts such as the
        // conditions card pick up the new data.
        StateHasChanged();
    }

    /// <summary>
    /// Event handler for observatory and date changes - re-renders the component
    /// </summary>
    private void OnObservatoriesUpdated()
    {
        // Observatory or date changes can alter EffectiveObservatory, so a re-render is enough to
        // re-evaluate the chart inputs.
        StateHasChanged();
    }

    /// <summary>
    /// Points the chart request at the calendar day of _currentDateTime and the effective
    /// observatory, then rebuilds the chart through a new key. It does nothing without a position
    /// and an observatory.
    /// </summary>
    private async Task ReloadChartData()
    {
        if (CurrentPosDSO != null && EffectiveObservatory != null)
        {
            try
            {
                // The fallback can itself return null when the session has no astronomical data;
                // the second check then stops before the request is dereferenced.
                if (CurrentPosChartRequest == null)
                {
                    CurrentPosChartRequest = CreateFallbackChartRequest();
                }

                if (CurrentPosChartRequest == null)
                {
                    return;
                }
                // The window spans midnight to midnight. For example, a selected time of 22:10 on
                // day D gives StartTime D 00:00 and EndTime D+1 00:00.
                CurrentPosChartRequest.StartTime = _currentDateTime.Date;
                CurrentPosChartRequest.EndTime = _currentDateTime.Date.AddDays(1);
                CurrentPosChartRequest.Observatory = EffectiveObservatory;

                // Changing the key is what makes the chart drop its previous series and reload for
                // the new window.
                _chartKey = Guid.NewGuid().ToString();

                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // Errors are only written to the console; the chart keeps its previous state.
                Console.WriteLine($"Error reloading chart data: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Builds a request through SessionData for the position's stored RA and Dec over the day of
    /// _currentDateTime. It returns null if the observatory, the position or the session's
    /// astronomical data is missing.
    /// </summary>
    private Shared.Model.DTO.Astro.BatchChartDataRequestDto? CreateFallbackChartRequest()
    {
        if (EffectiveObservatory == null || CurrentPosDSO == null || SessionData.CurrentAstronomicalData == null)
        {
            return null;
        }

        return SessionData.GetChartDataRequestDto(
            _currentDateTime.Date,
            _currentDateTime.Date.AddDays(1),
            CurrentPosDSO.RightAscension,
            CurrentPosDSO.Declination);
    }

    /// <summary>
    /// Stores the slider's value as is and forwards it to the parent. It does not re-render itself,
    /// relying on the event handling to refresh the component.
    /// </summary>
    private async Task OnTimeSliderChanged(DateTime newDateTime)
    {
        // Simple time update for current position - no complex time zone handling needed
        _currentDateTime = newDateTime;

        if (OnTimeChanged.HasDelegate)
        {
            await OnTimeChanged.InvokeAsync(newDateTime);
        }
    }

    /// <summary>
    /// Receives RA in hours from the editor and stores it in degrees; Dec is stored unchanged.
    /// </summary>
    private async Task OnCoordinatesChanged((double RA, double Dec) coordinates)
    {

        // Update current position coordinates
        _gotoRa = coordinates.RA * 15;
        // When isCoordUpdateFromParent is set, the change is the editor echoing values the parent
        // just pushed, so it is not sent back. This stops a parent-child update loop.
        _gotoDec = coordinates.Dec;
        
        // Only propagate to parent if this is a user-initiated change, not a parent-initiated update
        if (!isCoordUpdateFromParent)
        {
            // Trigger OnPositionChanged callback to notify parent components
            if (OnPositionChanged.HasDelegate)
            {
                // The parent receives the editor's raw tuple, with RA still in hours, not the
                // degree value stored above.
                await OnPositionChanged.InvokeAsync(coordinates);
            }
        }
    }

    /// <summary>
    /// Jumps to the current UTC instant, notifies the parent, then re-renders.
    /// </summary>
    private async Task ResetToNow()
    {
        _currentDateTime = DateTime.UtcNow;

        if (OnTimeChanged.HasDelegate)
        {
            await OnTimeChanged.InvokeAsync(_currentDateTime);
        }
        StateHasChanged();
    }

    /// <summary>
    /// Turns the slider's millisecond value into hour and minute on the current date, then runs the
    /// crossover check and notifies the parent.
    /// </summary>
    private async Task OnTimeSliderValueChanged()
    {
        // Parse HH:MM from milliseconds
        var timeSpan = TimeSpan.FromMilliseconds(TimeSliderMilliseconds);
        // Seconds and milliseconds are dropped. For example 52,245,000 ms is 14:30:45 and becomes
        // 870 minutes, so 14:30.
        _timeSliderValue = (int)(timeSpan.Hours * 60 + timeSpan.Minutes);

        var newHour = _timeSliderValue / 60;
        var newMinute = _timeSliderValue % 60;
        // The prior value is kept so HandleMidnightCrossover can compare the old and new moments.
        var previousDateTime = _currentDateTime;

        // Update the time component
        _currentDateTime = _currentDateTime.Date.AddHours(newHour).AddMinutes(newMinute);

        // Check for midnight crossover and handle date progression
        await HandleMidnightCrossover(previousDateTime, _currentDateTime);

        // Update the component immediately for UI responsiveness
        if (OnTimeChanged.HasDelegate)
        {
            await OnTimeChanged.InvokeAsync(_currentDateTime);
        }

        StateHasChanged();
    }

    /// <summary>
    /// Decides whether a time change crossed into another day and, if so, rebuilds _currentDateTime
    /// on the right date and refreshes the session's astronomical data for it. If the dates match
    /// it does nothing.
    /// </summary>
    private async Task HandleMidnightCrossover(DateTime previousDateTime, DateTime currentDateTime)
    {
        // Check if we've crossed midnight from previous to current day
        if (previousDateTime.Date != currentDateTime.Date)
        {
            // Positive when moving forward, negative when moving back; the later branches use its
            // size in hours and days.
            TimeSpan timeDiff = currentDateTime - previousDateTime;

            // First crossover (initial jump to next day)
            if (previousDateTime.TimeOfDay > new TimeSpan(23, 0, 0) && currentDateTime.TimeOfDay < new TimeSpan(1, 0, 0))
            {
                // Crossing from late night to early morning - increment day by 1
                _currentDateTime = previousDateTime.Date.AddDays(1).Add(currentDateTime.TimeOfDay);

                // Automatically update astronomical data for the new date
                await SessionData.UpdateAstronomicalDataAsync(_currentDateTime);
            }
            // Second crossover (every additional 24h)
            else if (timeDiff.TotalHours >= 23 && currentDateTime.TimeOfDay >= previousDateTime.TimeOfDay)
            {
                // Continuing forward through time - keep incrementing days
                var daysToAdd = (int)Math.Ceiling(timeDiff.TotalDays);
                // Forward by whole days, rounded up. For example, previous D 10:00 and current D+1
                // 10:00 give 24 h, so 1 day, and the result is D+1 10:00.
                _currentDateTime = previousDateTime.Date.AddDays(daysToAdd).Add(currentDateTime.TimeOfDay);

                // Automatically update astronomical data for the new date
                await SessionData.UpdateAstronomicalDataAsync(_currentDateTime);
            }
            // Third crossover (every additional 24h)
            else if (timeDiff.TotalHours <= -23 && currentDateTime.TimeOfDay <= previousDateTime.TimeOfDay)
            {
                // Going backward through time - decrement days
                var daysToSubtract = (int)Math.Floor(timeDiff.TotalDays);
                // Backward, rounded down. For example, previous D 10:00 and current D-1 10:00 give
                // -24 h, Floor(-1) = -1, so the result is D-1 10:00.
                _currentDateTime = previousDateTime.Date.AddDays(daysToSubtract).Add(currentDateTime.TimeOfDay);

                // Automatically update astronomical data for the new date
                await SessionData.UpdateAstronomicalDataAsync(_currentDateTime);
            }
        }
    }

    /// <summary>
    /// Runs on each parameter update from the parent. It fills in a missing chart request, forces
    /// the request onto the effective observatory, resyncs the slider to _currentDateTime and
    /// copies new parent coordinates.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (CurrentPosDSO != null && EffectiveObservatory != null)
        {
            if (CurrentPosChartRequest == null)
            {
                // Only a missing request is replaced; a request from the parent is kept and just
                // has its observatory overwritten below.
                CurrentPosChartRequest = CreateFallbackChartRequest();
            }

            if (CurrentPosChartRequest != null)
            {
                // Overwriting the observatory keeps the chart on the same fallback chain used by
                // CanRenderAltitudeChart, even if the parent built the request for another one.
                CurrentPosChartRequest.Observatory = EffectiveObservatory;
            }
        }

        base.OnParametersSet();
        // Sync time slider with current time when parent updates DateTime
        TimeSliderMilliseconds = _currentDateTime.TimeOfDay.TotalMilliseconds;

        // Update coordinate input fields when external parameters change
        UpdateCoordinateInputFields();
    }

    /// <summary>
    /// Does nothing when CurrentPosDSO is null or no parent listens.
    /// </summary>
    private async Task OnDetailsClick()
    {
        // Use CurrentPosDSO coordinates if available
        if (CurrentPosDSO != null)
        {
            if (OnViewDetails.HasDelegate)
            {
                await OnViewDetails.InvokeAsync((CurrentPosDSO.RightAscension, CurrentPosDSO.Declination));
            }
        }
    }

    /// <summary>
    /// Returns false when there is no request. Otherwise it is true when the selected time falls
    /// before StartTime or after EndTime; both bounds count as inside.
    /// </summary>
    private bool IsTimeOutsideChartRange()
    {
        if (CurrentPosChartRequest == null) return false;

        return _currentDateTime < CurrentPosChartRequest.StartTime ||
               _currentDateTime > CurrentPosChartRequest.EndTime;
    }

    /// <summary>
    /// Clears the parent-update flag after each render. By then the editor has received the
    /// parent's values, so later editor changes count as user edits again.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // MaskedEditableCoordinates component handles its own coordinate initialization
        isCoordUpdateFromParent = false;
        await base.OnAfterRenderAsync(firstRender);
    }

    // Method to clear input focus from coordinate fields
    public async Task ClearInputFocus()
    {
        // Does nothing until the editor has rendered and its reference has been captured.
        if (coordinatesComponent != null)
        {
            await coordinatesComponent.ClearInputFocus();
        }
    }

    // Method to update coordinate input fields when parameters change
    public void UpdateCoordinateInputFields()
    {
        // Check if coordinates have actually changed
        if (CurrentRA != _gotoRa || CurrentDec != _gotoDec)
        {
            // Copies the parent values only when they differ, so re-rendering with unchanged
            // parameters never sets the flag.
            _gotoRa = CurrentRA;
            _gotoDec = CurrentDec;
            
            // Set flag to prevent feedback loop before StateHasChanged
            isCoordUpdateFromParent = true;
            StateHasChanged();
            // StateHasChanged only queues the render, so the flag stays set until
            // OnAfterRenderAsync clears it once the editor has received the new values.
        }
    }

    // Method to update time directly when user clicks on chart
    public async Task UpdateTimeDirectlyAsync(DateTime newDateTime)
    {
        // Used for times picked on the chart. It updates both slider representations but does not
        // call OnTimeChanged, unlike the slider handlers.
        try
        {
            // Update the time directly without timezone conversion logic
            // Chart provides time in display timezone context, we just need to sync the slider
            _currentDateTime = newDateTime;

            // Update the time slider
            _timeSliderValue = _currentDateTime.Hour * 60 + _currentDateTime.Minute;
            TimeSliderMilliseconds = _currentDateTime.TimeOfDay.TotalMilliseconds;

            // Trigger UI refresh
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error updating time directly: {ex.Message}");
        }
    }

    // Flag to track if coordinate update is from parent component (to prevent feedback loop)
    private bool isCoordUpdateFromParent = false;

    /// <summary>
    /// Returns early without paid actions, so the menu can never open in that case.
    /// </summary>
    private void TogglePositionBookmarkMenu()
    {
        if (!AllowPaidActions)
        {
            return;
        }

        _showPositionBookmarkMenu = !_showPositionBookmarkMenu;
    }

    private void ClosePositionMenus()
    {
        _showPositionBookmarkMenu = false;
    }

    /// <summary>
    /// The tooltip text is fixed English, not taken from the localizer.
    /// </summary>
    private string GetAddActionTooltip()
    {
        return AllowPaidActions
            ? "Add to bookmarks or scheduler"
            : "This action is part of the paid plan.";
    }

    // Edit target dialog State for adding current position to target list
    bool isEditTargetDialogVisible = false;
    /// <summary>
    /// Set by reference capture during rendering, so it stays null until the first render has
    /// finished.
    /// </summary>
    EditTargetListItemDialog? editTargetDialog;
    CreateScheduledTargetDialog? _createScheduledTargetDialog;
    
    // DSO data for adding to target list
    private DeepSkyObjectDto? currentPositionDso = null;

    /// <summary>
    /// Builds an unsaved object (empty Id) for the current position, with RA kept in degrees. It
    /// opens the target-list dialog if the reference exists and then marks it visible.
    /// </summary>
    private async Task ShowAddDsoDialog()
    {
        if (!AllowPaidActions)
        {
            return;
        }

        _showPositionBookmarkMenu = false;
        // The identifier uses four decimals of the stored values. For example 82.5 and -5.39 give
        // "Position 82.5000, -5.3900".
        currentPositionDso = new DeepSkyObjectDto
        {
            Id = Guid.Empty, // New object
            Identifier = $"Position {_gotoRa:F4}, {_gotoDec:F4}",
            RightAscension = _gotoRa, // Use decimal degrees
            Declination = _gotoDec,
            SimbadObjectType = new() { BaseType = "Position" }
        };

        // Open the EditTargetListItemDialog for adding/editing the target list item
        if (editTargetDialog != null)
        {
            await editTargetDialog.ShowForNewTargetAsync(currentPositionDso);
        }

        // Set even when the dialog reference is still null, so only the visibility binding, not
        // ShowForNewTargetAsync, reaches the dialog in that case.
        isEditTargetDialogVisible = true;
    }

    /// <summary>
    /// Unlike the target-list path, this passes RA in hours. For example, stored 82.5 is sent as
    /// 5.5 and named "Position 5.5000, …".
    /// </summary>
    private async Task ShowAddToSchedulerDialog()
    {
        if (!AllowPaidActions)
        {
            return;
        }

        _showPositionBookmarkMenu = false;
        var searchResult = new TargetSearchResult
        {
            Id = Guid.Empty,
            Name = $"Position {_gotoRa/15:F4}, {_gotoDec:F4}",
            ObjectType = "Position",
            RightAscension = _gotoRa / 15,
            Declination = _gotoDec,
            PA = 0,
            Priority = 50
        };
        
        if (_createScheduledTargetDialog != null)
        {
            // Nothing happens if the dialog has not been captured yet; the remaining arguments are
            // passed exactly as shown.
            await _createScheduledTargetDialog.ShowAsync(searchResult, null, null, null, true, false);
        }
    }

    /// <summary>
    /// Drops the unsaved position object so a later add starts from a fresh one.
    /// </summary>
    private void HandleDialogCancel()
    {
        // Clear the DSO data when dialog is cancelled
        currentPositionDso = null;
    }

    /// <summary>
    /// Creates a list item directly from the stored coordinates, using the name, lists, priority
    /// and notes from the request. Any exception from the service is passed on to the caller
    /// unchanged.
    /// </summary>
    private async Task HandleOldCreateTargetListFromDialog(Blazor.UI.RCL.Components.Common.AddDsoDialog.CreateTargetListRequest request)
    {
        try
        {
            // request.Name already contains the formatted position name
            await TargetListItemService.CreateTargetListItemFromCoordinatesAsync(request.Name, _gotoRa, _gotoDec, request.TargetListIds, request.Priority, request.Notes, "Created from current position coordinates");
        }
        catch (Exception)
        {
            throw;
        }
    }

    // Cleanup when component is disposed
    public void Dispose()
    {
        try
        {
            // Removes the two handlers added in OnInitializedAsync; failures are swallowed so
            // disposal never throws.
            SessionData.OnAstronomicalDataUpdated -= OnAstronomicalDataUpdated;
            SessionData.OnObservatoryOrDateChanged -= OnObservatoriesUpdated;
        }
        catch (Exception)
        {
            // Ignore errors during cleanup - object might already be disposed
        }
    }
}
