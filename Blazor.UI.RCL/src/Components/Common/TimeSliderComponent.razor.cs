/*
 * Lets the user pick a time of day on a slider measured in milliseconds since midnight, and
 * reports that time on the date of CurrentDateTime through OnTimeChanged. The component never
 * assigns CurrentDateTime itself. OnParametersSet rebuilds the slider position from it, so the
 * parent must pass reported values back for the slider and label to move. Optional quick-time
 * buttons pass their DateTime straight through. An optional play control starts a one-second timer
 * that reports CurrentDateTime plus the chosen number of minutes on each tick. After the first
 * render, a JavaScript width check picks coarse or fine slider ticks, and Dispose stops the timer.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using System.Linq.Expressions;

namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// DateTime selector with SfSlider for time-of-day selection
/// Users can select time without digging through dates
/// </summary>
public partial class TimeSliderComponent : ApplicationComponentBase, IDisposable
{
    #region Injections

    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private IStringLocalizer<TimeSliderComponent> localizer { get; set; } = null!;

    #endregion

    #region Parameters

    [Parameter]
    public DateTime CurrentDateTime { get; set; } = DateTime.UtcNow;

    [Parameter]
    public EventCallback<DateTime> OnTimeChanged { get; set; }

    [Parameter]
    public string Label { get; set; } = "Time";

    [Parameter]
    public bool ShowAnimationControls { get; set; } = false;

    [Parameter]
    public bool ShowQuickTimeButtons { get; set; } = false;

    #endregion

    #region Private Properties

    /// <summary>
    /// Slider position in milliseconds after midnight, from 0 up to 86,399,000 for 23:59:59. This
    /// initializer is replaced by OnParametersSet before the first render.
    /// </summary>
    private double TimeSliderMilliseconds { get; set; } = DateTime.UtcNow.TimeOfDay.TotalMilliseconds;
    /// <summary>
    /// Created by StartAnimation and released by StopAnimation, so it is null while animation is
    /// off.
    /// </summary>
    private System.Threading.Timer? _animationTimer;
    private bool _isAnimating;
    /// <summary>
    /// Read on every timer tick, so a change from the speed slider takes effect on the next tick
    /// without restarting the timer. The speed slider keeps it between 10 and 240.
    /// </summary>
    private int _animationSpeed = 30; // minutes per second
    /// <summary>
    /// Starts true so the coarse tick layout is used until DetectScreenSize has measured the
    /// window.
    /// </summary>
    private bool _isSmallScreen = true; // Default to small screen

    #endregion

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per source position, including inside the conditional blocks,
        // so Blazor's diff can match elements between renders when controls appear or disappear.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bg-white dark:bg-gray-800 rounded-lg border border-gray-200 dark:border-gray-600 p-3");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex justify-between items-center mb-3 gap-3");
        builder.OpenElement(4, "label");
        builder.AddAttribute(5, "class", "block text-sm font-medium text-gray-700 dark:text-gray-300");
        builder.AddContent(6, Label);
        builder.AddContent(7, " (");
        // Shows the parameter's time, not the slider position, so the label only changes when the
        // parent passes a new CurrentDateTime.
        builder.AddContent(8, CurrentDateTime.ToString("HH:mm"));
        builder.AddContent(9, ")");
        builder.CloseElement();

        if (ShowAnimationControls)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "flex-1 flex items-center gap-2");

            builder.OpenComponent<SfButton>(12);
            // Red pause style while animating and green play style otherwise. The callback's
            // receiver is this component, so each toggle re-renders it and swaps the icon.
            builder.AddComponentParameter(13, "CssClass", (_isAnimating ? "e-danger" : "e-success") + " e-small");
            builder.AddComponentParameter(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAnimation));
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(16, _isAnimating
                    ? "<span class=\"e-icons e-pause\"></span>"
                    : "<span class=\"e-icons e-play\"></span>");
            }));
            builder.CloseComponent();

            // The speed readout and speed slider appear only while the animation is running.
            if (_isAnimating)
            {
                builder.OpenElement(17, "span");
                builder.AddAttribute(18, "class", "flex-1 text-xs text-gray-500");
                builder.AddContent(19, _animationSpeed);
                builder.AddContent(20, " minutes");
                builder.CloseElement();

                // Animation speed in minutes per step
                builder.OpenComponent<SfSlider<int>>(21);
                builder.AddComponentParameter(22, "Min", 10d);
                builder.AddComponentParameter(23, "Max", 240d);
                builder.AddComponentParameter(24, "Step", 10d);
                builder.AddComponentParameter(25, "Type", SliderType.MinRange);
                builder.AddComponentParameter(26, "Value", _animationSpeed);
                // Only stores the speed; the running timer picks it up on its next tick.
                builder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<int>(this, value =>
                {
                    _animationSpeed = value;
                }));
                builder.AddComponentParameter(28, "ValueExpression", (Expression<Func<int>>)(() => _animationSpeed));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenComponent<SfSlider<double>>(29);
        builder.AddComponentParameter(30, "Min", MinTimeValue());
        builder.AddComponentParameter(31, "Max", MaxTimeValue());
        builder.AddComponentParameter(32, "Step", 900000d); // 15 minutes
        builder.AddComponentParameter(33, "Type", SliderType.MinRange);
        builder.AddComponentParameter(34, "CssClass", "w-full");
        builder.AddComponentParameter(35, "Value", TimeSliderMilliseconds);
        // Stores the dragged value first because OnTimeSliderValueChanged reads
        // TimeSliderMilliseconds, not the callback argument.
        builder.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<double>(this, async value =>
        {
            TimeSliderMilliseconds = value;
            await OnTimeSliderValueChanged();
        }));
        builder.AddComponentParameter(37, "ValueExpression", (Expression<Func<double>>)(() => TimeSliderMilliseconds));
        // The slider's children are handlers that format tick and tooltip text as HH:mm, tick
        // spacing that depends on screen size, and a tooltip kept visible.
        builder.AddAttribute(38, "ChildContent", (RenderFragment)(slider =>
        {
            slider.OpenComponent<SliderEvents<double>>(39);
            slider.AddComponentParameter(40, "OnTooltipChange", EventCallback.Factory.Create<SliderTooltipEventArgs<double>>(this, TooltipChange));
            slider.AddComponentParameter(41, "TicksRendering", EventCallback.Factory.Create<SliderTickEventArgs>(this, TicksRendering));
            slider.CloseComponent();

            slider.OpenComponent<SliderTicks>(42);
            slider.AddComponentParameter(43, "Placement", Placement.After);
            // The tick getters are re-read on each render, so the re-render requested by
            // DetectScreenSize switches the layout.
            slider.AddComponentParameter(44, "LargeStep", GetLargeTickStep());
            slider.AddComponentParameter(45, "SmallStep", GetSmallTickStep());
            slider.AddComponentParameter(46, "ShowSmallTicks", GetShowSmallTicks());
            slider.CloseComponent();

            slider.OpenComponent<SliderTooltip>(47);
            slider.AddComponentParameter(48, "Placement", TooltipPlacement.After);
            slider.AddComponentParameter(49, "IsVisible", true);
            slider.CloseComponent();
        }));
        builder.CloseComponent();

        if (ShowQuickTimeButtons)
        {
            // Quick buttons receive the same CurrentDateTime and report through
            // OnQuickTimeChanged.
            builder.OpenComponent<QuickTimeButtonsComponent>(50);
            builder.AddComponentParameter(51, "CurrentDateTime", CurrentDateTime);
            builder.AddComponentParameter(52, "OnTimeChanged", EventCallback.Factory.Create<DateTime>(this, OnQuickTimeChanged));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    #endregion

    /// <summary>
    /// Runs whenever the parent supplies parameters, so a slider position the parent has not echoed
    /// back through CurrentDateTime is reset to the parameter's time of day.
    /// </summary>
    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        // Update slider value when CurrentDateTime changes externally
        TimeSliderMilliseconds = CurrentDateTime.TimeOfDay.TotalMilliseconds;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Measured once, after the first render; later window resizes are not tracked.
            await DetectScreenSize();
        }
    }

    private async Task DetectScreenSize()
    {
        try
        {
            // Use JS interop to detect screen width
            var width = await JSRuntime.InvokeAsync<int>("eval", "window.innerWidth");
            // Widths below 640 pixels count as small. For example, 600 gives 6-hour large and
            // 3-hour small ticks, while 1024 gives 4-hour and 1-hour ticks with small ticks shown.
            _isSmallScreen = width < 640; // sm breakpoint
            // Needed because the ticks were already rendered with the default small-screen layout.
            StateHasChanged();
        }
        catch
        {
            // Fallback to small screen assumption if JS fails
            _isSmallScreen = true;
        }
    }

    private async Task OnTimeSliderValueChanged()
    {
        // Convert time slider milliseconds to DateTime (time only)
        var timeSpan = TimeSpan.FromMilliseconds(TimeSliderMilliseconds);
        // Keeps the date and replaces the time. For example, CurrentDateTime at 10:20 with a
        // slider value of 54,000,000 reports 15:00 on the same date.
        var newDateTime = CurrentDateTime.Date.Add(timeSpan);

        if (OnTimeChanged.HasDelegate)
        {
            await OnTimeChanged.InvokeAsync(newDateTime);
        }
    }

    /// <summary>
    /// Quick buttons already produce a full DateTime, so it is forwarded unchanged. Nothing is
    /// reported when the parent has no handler.
    /// </summary>
    private async Task OnQuickTimeChanged(DateTime newDateTime)
    {
        if (OnTimeChanged.HasDelegate)
        {
            await OnTimeChanged.InvokeAsync(newDateTime);
        }
    }

    private async Task ToggleAnimation()
    {
        // The flag flips before the branch, so StartAnimation runs only on the off-to-on
        // transition and StopAnimation only on on-to-off.
        _isAnimating = !_isAnimating;

        if (_isAnimating)
        {
            StartAnimation();
        }
        else
        {
            StopAnimation();
        }
    }

    private void StartAnimation()
    {
        var period = TimeSpan.FromSeconds(1);

        // The callback runs on a thread-pool thread, so InvokeAsync moves the work onto the
        // component's dispatcher before state is read and the callback is raised. The first tick
        // comes one second after start, then one every second.
        _animationTimer = new System.Threading.Timer(async _ =>
        {
            await InvokeAsync(async () =>
            {
                // Steps from the current parameter: 10:00 with speed 30 reports 10:30. Time only
                // keeps advancing if the parent passes each reported value back as
                // CurrentDateTime. Unlike the slider, AddMinutes can cross midnight into the next
                // date.
                var newDateTime = CurrentDateTime.AddMinutes(_animationSpeed);
                if (OnTimeChanged.HasDelegate)
                {
                    await OnTimeChanged.InvokeAsync(newDateTime);
                }
            });
        }, null, period, period);
    }

    private void StopAnimation()
    {
        // Disposing stops further ticks, and clearing the field lets a later StartAnimation create
        // a fresh timer.
        _animationTimer?.Dispose();
        _animationTimer = null;
    }

    public void Dispose()
    {
        // Stops the timer so ticks no longer call into a component that has been removed.
        StopAnimation();
    }

    #region Slider Event Handlers

    public double MinTimeValue()
    {
        // Only TimeOfDay is used, so the date part has no effect; midnight gives 0.
        return new DateTime(2023, 1, 1, 0, 0, 0).TimeOfDay.TotalMilliseconds;
    }

    public double MaxTimeValue()
    {
        // 23:59:59 gives 86,399,000 milliseconds, the time slider's upper bound.
        return new DateTime(2023, 1, 1, 23, 59, 59).TimeOfDay.TotalMilliseconds;
    }

    public void TicksRendering(SliderTickEventArgs args)
    {
        // Convert milliseconds to hours:minutes for display
        var totalHours = args.Value / 3600000d;
        // For example, 2,700,000 ms is 0.75 hours, which gives 0 hours and 45 minutes, so the tick
        // reads 00:45. Truncating instead of rounding keeps 86,399,000 at 23:59.
        var hours = (int)totalHours;
        var minutes = (int)((totalHours - hours) * 60);
        args.Text = $"{hours:00}:{minutes:00}";
    }

    public void TooltipChange(SliderTooltipEventArgs<double> args)
    {
        // Convert milliseconds to hours:minutes for tooltip display
        var totalHours = args.Value / 3600000d;
        // Same conversion as TicksRendering, applied to the tooltip text while the thumb moves.
        var hours = (int)totalHours;
        var minutes = (int)((totalHours - hours) * 60);
        args.Text = $"{hours:00}:{minutes:00}";
    }

    #endregion

    #region Tick Methods

    private double GetLargeTickStep()
    {
        return IsSmallScreen() ? 21600000 : 14400000; // 6 hours for small, 4 hours for large
    }

    private double GetSmallTickStep()
    {
        return IsSmallScreen() ? 10800000 : 3600000; // 3 hours for small, 1 hour for large
    }

    private bool GetShowSmallTicks()
    {
        return !IsSmallScreen(); // Hide small ticks on small screens
    }

    private bool IsSmallScreen()
    {
        // Initial state based on first detection
        return _isSmallScreen;
    }

    #endregion
}
