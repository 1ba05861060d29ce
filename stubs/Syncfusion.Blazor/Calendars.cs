// Stand-in for the Syncfusion.Blazor package, which no registry serves: the Calendars namespace.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AspNetChangeEventArgs = Microsoft.AspNetCore.Components.ChangeEventArgs;

namespace Syncfusion.Blazor.Calendars;

/// <summary>What a date picker reports when its date is changed.</summary>
public class ChangedEventArgs<TValue>
{
    public TValue Value { get; set; } = default!;
}

/// <summary>A day cell of a calendar popup, as the day-cell event describes it.</summary>
public class CellDetails
{
    public string ClassList { get; set; } = string.Empty;
}

/// <summary>Raised for each day a calendar popup draws; the plain date input draws no day cells.</summary>
public class RenderDayCellEventArgs
{
    public DateTime Date { get; set; }
    public CellDetails? CellData { get; set; }
    public bool IsDisabled { get; set; }
}

internal static class DateText
{
    public static string ToInput(object? value) => value is DateTime d ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : string.Empty;

    public static DateTime? Parse(object? text) =>
        DateTime.TryParseExact(text?.ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

    public static T As<T>(DateTime? date, T keep)
    {
        if (date is { } d) return (T)(object)d;
        return Nullable.GetUnderlyingType(typeof(T)) != null || !typeof(T).IsValueType ? default! : keep;
    }
}

/// <summary>A date input kept within Min and Max; ValueChanged and the ValueChange event report the date.</summary>
public class SfDatePicker<TValue> : SfBaseComponent
{
    internal DatePickerEvents<TValue>? Events;

    [Parameter] public TValue Value { get; set; } = default!;
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
    [Parameter] public bool AllowEdit { get; set; } = true;
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    /// <summary>
    /// FloatLabelType is never read here, so no floating label appears. Syncfusion uses it to float
    /// the placeholder above the input.
    /// </summary>
    [Parameter] public Syncfusion.Blazor.Inputs.FloatLabelType FloatLabelType { get; set; }
    /// <summary>
    /// Format is never read. The native date input shows dates in the browser's own form, while
    /// Syncfusion displays and parses dates with this pattern.
    /// </summary>
    [Parameter] public string? Format { get; set; }
    [Parameter] public DateTime Max { get; set; } = new(2099, 12, 31);
    [Parameter] public DateTime Min { get; set; } = new(1900, 1, 1);
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public string? Width { get; set; }

    private ElementReference _input;

    /// <summary>Moves focus to the date input, where the browser offers its calendar.</summary>
    public Task ShowPopupAsync() => _input.FocusAsync().AsTask();

    private async Task OnChangeAsync(object? text)
    {
        var date = DateText.Parse(text);
        // Out-of-range dates are clamped to Min or Max here. By default Syncfusion keeps such a
        // date and marks the input with an error class.
        if (date is { } d) date = d < Min.Date ? Min.Date : d > Max.Date ? Max.Date : d;
        Value = DateText.As(date, Value);
        await ValueChanged.InvokeAsync(Value);
        if (Events != null) await Events.ValueChange.InvokeAsync(new ChangedEventArgs<TValue> { Value = Value });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "date");
        builder.AddAttribute(2, "class", JoinClass("e-input e-datepicker", CssClass));
        if (!string.IsNullOrEmpty(Width)) builder.AddAttribute(3, "style", "width:" + Width);
        if (!string.IsNullOrEmpty(Placeholder)) builder.AddAttribute(4, "placeholder", Placeholder);
        builder.AddAttribute(5, "min", DateText.ToInput(Min));
        builder.AddAttribute(6, "max", DateText.ToInput(Max));
        builder.AddAttribute(7, "disabled", !Enabled);
        builder.AddAttribute(8, "readonly", !AllowEdit);
        AddAttributes(builder, 9);
        builder.AddAttribute(10, "value", DateText.ToInput(Value));
        builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<AspNetChangeEventArgs>(this, e => OnChangeAsync(e.Value)));
        builder.AddAttribute(12, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, e => Events?.Focus.InvokeAsync(e) ?? Task.CompletedTask));
        builder.AddElementReferenceCapture(13, r => _input = r);
        builder.CloseElement();
        RenderChildTags(builder, 14, ChildContent);
    }
}

/// <summary>The events of the date picker it sits in.</summary>
public class DatePickerEvents<TValue> : SfChildTag
{
    [Parameter] public EventCallback<FocusEventArgs> Focus { get; set; }
    /// <summary>
    /// Nothing in this stub invokes OnRenderDayCell. Syncfusion raises it for each day cell its
    /// popup calendar draws.
    /// </summary>
    [Parameter] public EventCallback<RenderDayCellEventArgs> OnRenderDayCell { get; set; }
    [Parameter] public EventCallback<ChangedEventArgs<TValue>> ValueChange { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfDatePicker<TValue> picker) picker.Events = this;
    }
}

/// <summary>Two date inputs for the start and end of a range, each bound two ways.</summary>
public class SfDateRangePicker<TValue> : SfBaseComponent
{
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public DateTime? EndDate { get; set; }
    [Parameter] public EventCallback<DateTime?> EndDateChanged { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public DateTime? StartDate { get; set; }
    [Parameter] public EventCallback<DateTime?> StartDateChanged { get; set; }

    private void RenderInput(RenderTreeBuilder builder, int seq, DateTime? value, string label, Func<DateTime?, Task> set)
    {
        builder.OpenElement(seq, "input");
        builder.AddAttribute(seq + 1, "type", "date");
        builder.AddAttribute(seq + 2, "class", "e-input");
        builder.AddAttribute(seq + 3, "aria-label", label);
        builder.AddAttribute(seq + 4, "value", DateText.ToInput(value));
        builder.AddAttribute(seq + 5, "onchange", EventCallback.Factory.Create<AspNetChangeEventArgs>(this, e => set(DateText.Parse(e.Value))));
        builder.CloseElement();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The start and end each get their own native date input. Syncfusion's range picker uses
        // one text input with a popup for picking both dates.
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", JoinClass("e-daterangepicker", CssClass));
        if (!string.IsNullOrEmpty(Placeholder)) builder.AddAttribute(2, "title", Placeholder);
        AddAttributes(builder, 3);
        RenderInput(builder, 10, StartDate, "start", async d =>
        {
            StartDate = d;
            if (d != null && EndDate != null && EndDate < d) { EndDate = d; await EndDateChanged.InvokeAsync(d); }
            await StartDateChanged.InvokeAsync(d);
        });
        builder.AddContent(20, " – ");
        RenderInput(builder, 30, EndDate, "end", async d =>
        {
            EndDate = d;
            if (d != null && StartDate != null && StartDate > d) { StartDate = d; await StartDateChanged.InvokeAsync(d); }
            await EndDateChanged.InvokeAsync(d);
        });
        builder.CloseElement();
    }
}
