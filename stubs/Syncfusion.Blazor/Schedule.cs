// Stand-in for the Syncfusion.Blazor package, which no registry serves: the Schedule namespace.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Schedule;

public enum View { Day, Week, Month, Agenda }

public class EventRenderedArgs<T>
{
    public T Data { get; set; } = default!;
    public Dictionary<string, object> Attributes { get; set; } = new();
}

public class EventClickArgs<T>
{
    public T Event { get; set; } = default!;
}

public class PopupOpenEventArgs<T>
{
    public T Data { get; set; } = default!;
    public bool Cancel { get; set; }
}

/// <summary>
/// A calendar of appointments (items with Subject, StartTime and EndTime) in the views its ScheduleView tags
/// name: Month as a grid of days, Day and Week as lists of days, Agenda as the coming appointments.
/// </summary>
public class SfSchedule<TValue> : SfBaseComponent
{
    internal readonly List<View> Views = new();
    internal ScheduleEventSettings<TValue>? EventSettings;
    internal ScheduleEvents<TValue>? Events;

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public View CurrentView { get; set; } = View.Week;
    [Parameter] public EventCallback<View> CurrentViewChanged { get; set; }
    [Parameter] public bool EnableAutoRowHeight { get; set; }
    /// <summary>
    /// EnablePersistence is ignored, whereas Syncfusion keeps the schedule's state in the browser's
    /// local storage when it is set.
    /// </summary>
    [Parameter] public bool EnablePersistence { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public string? ID { get; set; }
    [Parameter] public DateTime SelectedDate { get; set; } = DateTime.Today;
    [Parameter] public bool ShowQuickInfo { get; set; } = true;
    [Parameter] public bool ShowWeekend { get; set; } = true;

    private readonly Dictionary<object, Dictionary<string, object>> _attributes = new(ReferenceEqualityComparer.Instance);
    private ScheduleEvents<TValue>? _boundEvents;
    private DateTime? _shownDate;
    private DateTime Shown => _shownDate ?? SelectedDate;

    protected override async Task OnParametersSetAsync()
    {
        _shownDate = null;
        await BindAsync();
    }

    /// <summary>
    /// EventRendered is raised once per appointment (again when the events tag changes), so a host
    /// that re-renders from the callback does not start the binding over and over.
    /// </summary>
    internal async Task BindAsync()
    {
        if (!ReferenceEquals(_boundEvents, Events)) { _attributes.Clear(); _boundEvents = Events; }
        var items = Items().ToList();
        foreach (var stale in _attributes.Keys.Where(k => !items.Contains((TValue)k)).ToList()) _attributes.Remove(stale);
        foreach (var item in items)
        {
            if (_attributes.ContainsKey(item!)) continue;
            var args = new EventRenderedArgs<TValue> { Data = item };
            if (Events != null) await Events.EventRendered.InvokeAsync(args);
            _attributes[item!] = args.Attributes;
        }
    }

    internal void PartsChanged() => _ = InvokeAsync(async () => { await BindAsync(); StateHasChanged(); });

    private IEnumerable<TValue> Items() => (EventSettings?.DataSource ?? Enumerable.Empty<TValue>()).Where(i => i != null);

    private static DateTime Start(TValue item) => DataField.Get(item, "StartTime") as DateTime? ?? DateTime.MinValue;
    private static DateTime End(TValue item) => DataField.Get(item, "EndTime") as DateTime? ?? Start(item);

    private IEnumerable<TValue> On(DateTime day) => Items().Where(i => Start(i).Date <= day && End(i).Date >= day).OrderBy(Start);

    private async Task ClickAsync(TValue item)
    {
        if (Events == null) return;
        await Events.OnEventClick.InvokeAsync(new EventClickArgs<TValue> { Event = item });
        if (ShowQuickInfo) await Events.OnPopupOpen.InvokeAsync(new PopupOpenEventArgs<TValue> { Data = item });
    }

    private async Task SetViewAsync(View view)
    {
        CurrentView = view;
        await CurrentViewChanged.InvokeAsync(view);
    }

    private void Move(int direction)
    {
        _shownDate = CurrentView switch
        {
            View.Month => Shown.AddMonths(direction),
            View.Week => Shown.AddDays(7 * direction),
            _ => Shown.AddDays(direction)
        };
    }

    private void RenderItem(RenderTreeBuilder builder, TValue item)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-appointment");
        builder.AddAttribute(2, "style", "cursor:pointer");
        if (_attributes.TryGetValue(item!, out var attributes)) builder.AddMultipleAttributes(3, attributes);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickAsync(item)));
        builder.AddContent(5, $"{Start(item):t} {DataField.Text(item, "Subject")}");
        builder.CloseElement();
    }

    private void RenderDay(RenderTreeBuilder builder, DateTime day, string tag)
    {
        builder.OpenElement(0, tag);
        builder.AddAttribute(1, "class", day == DateTime.Today ? "e-work-cells e-current-day" : "e-work-cells");
        builder.AddAttribute(2, "style", "vertical-align:top");
        builder.OpenElement(3, "div");
        builder.AddContent(4, CurrentView == View.Month ? day.Day.ToString(CultureInfo.CurrentCulture) : day.ToString("D", CultureInfo.CurrentCulture));
        builder.CloseElement();
        foreach (var item in On(day)) builder.AddContent(5, b => RenderItem(b, item));
        builder.CloseElement();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        if (!string.IsNullOrEmpty(ID)) builder.AddAttribute(1, "id", ID);
        builder.AddAttribute(2, "class", JoinClass("e-schedule", null));
        builder.AddAttribute(3, "style", $"overflow:auto;{(string.IsNullOrEmpty(Height) ? "" : "max-height:" + Height)}");
        AddAttributes(builder, 4);
        RenderChildTags(builder, 5, ChildContent);

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "e-schedule-toolbar");
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(-1)));
        builder.AddContent(15, "‹");
        builder.CloseElement();
        builder.OpenElement(16, "span");
        builder.AddContent(17, Shown.ToString(CurrentView == View.Month ? "Y" : "D", CultureInfo.CurrentCulture));
        builder.CloseElement();
        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "type", "button");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(1)));
        builder.AddContent(21, "›");
        builder.CloseElement();
        // Without ScheduleView tags the toolbar shows no view buttons, whereas Syncfusion then
        // offers its default set of views.
        foreach (var view in Views)
        {
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "aria-pressed", view == CurrentView ? "true" : "false");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetViewAsync(view)));
            builder.AddContent(26, view.ToString());
            builder.CloseElement();
        }
        builder.CloseElement();

        var culture = CultureInfo.CurrentCulture;
        switch (CurrentView)
        {
            case View.Month:
            {
                var first = new DateTime(Shown.Year, Shown.Month, 1);
                var start = first.AddDays(-(((int)first.DayOfWeek - (int)culture.DateTimeFormat.FirstDayOfWeek + 7) % 7));
                builder.OpenElement(30, "table");
                builder.AddAttribute(31, "style", "width:100%;table-layout:fixed");
                for (var week = start; week <= first.AddMonths(1).AddDays(-1); week = week.AddDays(7))
                {
                    builder.OpenElement(32, "tr");
                    for (var d = 0; d < 7; d++)
                    {
                        var day = week.AddDays(d);
                        if (!ShowWeekend && day.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) continue;
                        builder.AddContent(33, b => RenderDay(b, day, "td"));
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
                break;
            }
            case View.Agenda:
                // Agenda lists every appointment that ends on or after the shown date, whereas
                // Syncfusion limits it to a number of days set by AgendaDaysCount, seven by
                // default.
                foreach (var item in Items().Where(i => End(i).Date >= Shown.Date).OrderBy(Start))
                {
                    builder.OpenElement(40, "div");
                    builder.AddContent(41, Start(item).ToString("d", culture) + " ");
                    builder.AddContent(42, b => RenderItem(b, item));
                    builder.CloseElement();
                }
                break;
            default:
            {
                var days = CurrentView == View.Day ? 1 : 7;
                var start = CurrentView == View.Day ? Shown.Date
                    : Shown.Date.AddDays(-(((int)Shown.DayOfWeek - (int)culture.DateTimeFormat.FirstDayOfWeek + 7) % 7));
                for (var d = 0; d < days; d++)
                {
                    var day = start.AddDays(d);
                    if (!ShowWeekend && day.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) continue;
                    builder.AddContent(50, b => RenderDay(b, day, "div"));
                }
                break;
            }
        }
        builder.CloseElement();
    }
}

public class ScheduleViews : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>A view offered by the schedule it sits in.</summary>
public class ScheduleView : SfChildTag
{
    [Parameter] public View Option { get; set; }

    private static List<View>? ViewsOf(SfBaseComponent owner) =>
        owner.GetType().GetField("Views", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(owner) as List<View>;

    protected override void Register(SfBaseComponent owner)
    {
        var views = ViewsOf(owner);
        if (views != null && !views.Contains(Option)) views.Add(Option);
    }

    protected override void Unregister(SfBaseComponent owner) => ViewsOf(owner)?.Remove(Option);
}

/// <summary>The time slots of the schedule; the plain schedule lists appointments by day.</summary>
public class ScheduleTimeScale : SfChildTag
{
    [Parameter] public int Interval { get; set; }
    [Parameter] public int SlotCount { get; set; }

    protected override void Register(SfBaseComponent owner) { }
}

/// <summary>The appointments of the schedule it sits in.</summary>
public class ScheduleEventSettings<TValue> : SfChildTag
{
    [Parameter] public IEnumerable<TValue>? DataSource { get; set; }
    /// <summary>
    /// EnableTooltip is ignored, whereas Syncfusion shows a tooltip of an appointment's details on
    /// hover when it is set.
    /// </summary>
    [Parameter] public bool EnableTooltip { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is not SfSchedule<TValue> schedule) return;
        schedule.EventSettings = this;
        schedule.PartsChanged();
    }
}

/// <summary>The appointment events of the schedule it sits in.</summary>
public class ScheduleEvents<TValue> : SfChildTag
{
    [Parameter] public EventCallback<EventRenderedArgs<TValue>> EventRendered { get; set; }
    [Parameter] public EventCallback<EventClickArgs<TValue>> OnEventClick { get; set; }
    [Parameter] public EventCallback<PopupOpenEventArgs<TValue>> OnPopupOpen { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is not SfSchedule<TValue> schedule) return;
        schedule.Events = this;
        schedule.PartsChanged();
    }
}
