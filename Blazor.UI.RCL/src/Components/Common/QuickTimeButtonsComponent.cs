/*
 * Renders a row of eight buttons that turn CurrentDateTime into a new date and time and report it
 * through OnTimeChanged. The component never stores the result, so the parent must pass the new
 * value back as CurrentDateTime for further clicks to build on it. "Now" uses the selected
 * observatory's timezone via TimezoneHelper. With no handler attached, every button does nothing.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.ViewModel;
using Shared.Services.Helper;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// A reusable component that provides quick time adjustment buttons for date/time inputs.
/// </summary>
public class QuickTimeButtonsComponent : ApplicationComponentBase
{
    /// <summary>
    /// The default is taken once, at construction, in UTC, and stays unchanged until the parent
    /// supplies a value.
    /// </summary>
    [Parameter] public DateTime CurrentDateTime { get; set; } = DateTime.UtcNow;
    [Parameter] public EventCallback<DateTime> OnTimeChanged { get; set; }

    [Inject] private Blazor.Model.SessionData.SessionData SessionData { get; set; } = null!;
    [Inject] private IStringLocalizer<QuickTimeButtonsComponent> localizer { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-wrap gap-2");

        // Only the "Now" label is localized; the remaining labels and every tooltip are fixed
        // strings.
        AddTimeButton(builder, localizer["Now"], "Now", ResetToNow);
        AddTimeButton(builder, "00:00", "Midnight", SetMidnight);
        AddTimeButton(builder, "-1M", "-1 Month", () => OnTimeChange(-1, TimeUnit.Month));
        AddTimeButton(builder, "-1D", "-1 Day", () => OnTimeChange(-1, TimeUnit.Day));
        AddTimeButton(builder, "-1h", "-1 Hour", () => OnTimeChange(-1, TimeUnit.Hour));
        AddTimeButton(builder, "+1h", "+1 Hour", () => OnTimeChange(1, TimeUnit.Hour));
        AddTimeButton(builder, "+1D", "+1 Day", () => OnTimeChange(1, TimeUnit.Day));
        AddTimeButton(builder, "+1M", "+1 Month", () => OnTimeChange(1, TimeUnit.Month));

        builder.CloseElement();
    }

    private void AddTimeButton(RenderTreeBuilder builder, string text, string title, Func<Task> onClick)
    {
        // Every button reuses sequence numbers 2 to 7, which works because the renderer matches
        // siblings by their fixed order in BuildRenderTree.
        builder.OpenComponent<SfButton>(2);
        builder.AddComponentParameter(3, "CssClass", "e-small");
        builder.AddComponentParameter(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(5, "Title", title);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(b => b.AddContent(7, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The DateTime Add methods give the result. AddMonths clamps to the month's last day, so 31
    /// Jan plus one month gives 28 or 29 Feb, and minus one month from 31 Mar gives the same. Any
    /// other unit leaves the value unchanged.
    /// </summary>
    private async Task OnTimeChange(int amount, TimeUnit unit)
    {
        DateTime newDateTime = unit switch
        {
            TimeUnit.Minute => CurrentDateTime.AddMinutes(amount),
            TimeUnit.Hour => CurrentDateTime.AddHours(amount),
            TimeUnit.Day => CurrentDateTime.AddDays(amount),
            TimeUnit.Month => CurrentDateTime.AddMonths(amount),
            _ => CurrentDateTime
        };

        if (OnTimeChanged.HasDelegate)
            await OnTimeChanged.InvokeAsync(newDateTime);
    }

    private async Task SetMidnight()
    {
        // Date keeps the day and drops the time of day, so 14:35 on 5 March becomes 00:00 on 5
        // March.
        DateTime midnight = CurrentDateTime.Date;
        if (OnTimeChanged.HasDelegate)
            await OnTimeChanged.InvokeAsync(midnight);
    }

    private async Task ResetToNow()
    {
        // Use the observatory's timezone to get current time
        string? timezone = SessionData.SelectedObservatory?.Timezone;
        // The timezone is null when no observatory is selected, and it is passed to the helper as
        // it is.
        DateTime now = TimezoneHelper.ToDisplayTime(DateTime.UtcNow, timezone);

        if (OnTimeChanged.HasDelegate)
            await OnTimeChanged.InvokeAsync(now);
    }
}
