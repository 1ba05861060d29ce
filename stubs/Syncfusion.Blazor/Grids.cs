// Stand-in for the Syncfusion.Blazor package, which no registry serves: the Grids namespace.
using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AspNetChangeEventArgs = Microsoft.AspNetCore.Components.ChangeEventArgs;

namespace Syncfusion.Blazor.Grids;

/// <summary>
/// Imitates the Syncfusion Blazor data grid with plain Blazor markup: SfGrid renders a table from
/// DataSource. The child tags GridColumn, GridEvents, GridPageSettings and GridSelectionSettings
/// hand their parts to the grid they sit in when they register; the settings tags do so by writing
/// its non-public fields through reflection. Selection, sorting by header click, paging and the
/// Search toolbar are all worked out inside the grid on the rows given.
/// </summary>
public enum TextAlign { Left, Right, Center, Justify }
public enum SelectionType { Single, Multiple }
public enum GridLine { Default, Both, None, Horizontal, Vertical }
public enum ColumnType { None, CheckBox }

/// <summary>An element of the grid as its events describe it: its classes and the element around it.</summary>
public class GridElement
{
    public GridElement(string className, GridElement? parent = null)
    {
        ClassList = new List<string> { className };
        Parent = parent;
    }

    public List<string> ClassList { get; }
    public GridElement? Parent { get; }

    public void AddClass(string className)
    {
        if (!ClassList.Contains(className)) ClassList.Add(className);
    }

    /// <summary>This element or the nearest one around it that has the class named by ".class".</summary>
    public GridElement? ClosestMatch(string selector)
    {
        var name = selector.TrimStart('.');
        for (var e = this; e != null; e = e.Parent)
        {
            if (e.ClassList.Contains(name)) return e;
        }
        return null;
    }
}

public class RowDataBoundEventArgs<TValue>
{
    public TValue Data { get; set; } = default!;
    public GridElement Row { get; set; } = new("e-row");
}

public class RowSelectEventArgs<TValue>
{
    public TValue Data { get; set; } = default!;
    public TValue RowData { get; set; } = default!;
    public int RowIndex { get; set; }
    public bool IsCtrlPressed { get; set; }
    public GridElement? Target { get; set; }
    public GridElement? Row { get; set; }
}

public class RowDeselectEventArgs<TValue>
{
    public TValue Data { get; set; } = default!;
    public TValue RowData { get; set; } = default!;
    public int RowIndex { get; set; }
    public GridElement? Target { get; set; }
    public GridElement? Row { get; set; }
}

/// <summary>
/// A table of DataSource rows with the columns its GridColumn tags give (field text or template). Rows are
/// chosen by click (ctrl-click or the check box column adds rows when selection is Multiple); sorting by header
/// click, paging and the Search toolbar work on the rows given.
/// </summary>
public class SfGrid<TValue> : SfBaseComponent
{
    internal readonly List<GridColumn> Columns = new();
    internal GridEvents<TValue>? Events;
    internal int PageSize = 12;
    internal SelectionType SelectionMode = SelectionType.Single;
    internal bool CheckboxOnly;

    [Parameter] public IEnumerable<TValue>? DataSource { get; set; }
    /// <summary>
    /// AllowFiltering, AllowResizing, GridLines and ShowColumnMenu are accepted but never read in
    /// this stub, whereas the Syncfusion grid uses them for its filter bar, column resizing, cell
    /// borders and column menu.
    /// </summary>
    [Parameter] public bool AllowFiltering { get; set; }
    [Parameter] public bool AllowPaging { get; set; }
    [Parameter] public bool AllowResizing { get; set; }
    [Parameter] public bool AllowSelection { get; set; } = true;
    [Parameter] public bool AllowSorting { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public GridLine GridLines { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public bool ShowColumnMenu { get; set; }
    [Parameter] public List<string>? Toolbar { get; set; }
    [Parameter] public string? Width { get; set; }

    private readonly List<TValue> _selected = new();
    private readonly Dictionary<object, GridElement> _rowElements = new(ReferenceEqualityComparer.Instance);
    private GridColumn? _sortColumn;
    private bool _sortDescending;
    private int _page;
    private string _search = string.Empty;

    /// <summary>Draws the grid again from its data source.</summary>
    public void Refresh() => InvokeAsync(StateHasChanged);

    /// <summary>The rows chosen now.</summary>
    public Task<List<TValue>> GetSelectedRecordsAsync() => Task.FromResult(_selected.ToList());

    /// <summary>The rows chosen now, read at once.</summary>
    public List<TValue> GetSelectedRecords() => _selected.ToList();

    /// <summary>Unselects every row.</summary>
    public Task ClearRowSelectionAsync()
    {
        _selected.Clear();
        return InvokeAsync(StateHasChanged);
    }

    private IEnumerable<TValue>? _boundSource;
    private int _boundCount = -1;

    /// <summary>
    /// In this stub RowDataBound fires for every row of the source across all pages at once. It
    /// fires again only when the source reference or its row count changes, or when the events tag
    /// first registers. The Syncfusion grid raises it as each row is rendered.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var rows = DataSource?.ToList() ?? new List<TValue>();
        _selected.RemoveAll(s => !rows.Any(r => Equals(r, s)));
        // Rows are bound (and RowDataBound raised) when the data changes, not on every render of
        // the owner: the event re-renders the owner, which would set the parameters again.
        if (ReferenceEquals(_boundSource, DataSource) && _boundCount == rows.Count) return;
        _boundSource = DataSource;
        _boundCount = rows.Count;
        await BindRowsAsync(rows);
    }

    internal async Task BindRowsAsync(List<TValue> rows)
    {
        _rowElements.Clear();
        foreach (var row in rows)
        {
            if (row == null) continue;
            var element = new GridElement("e-row");
            if (Events != null) await Events.RowDataBound.InvokeAsync(new RowDataBoundEventArgs<TValue> { Data = row, Row = element });
            _rowElements[row] = element;
        }
    }

    internal void EventsRegistered() => _ = InvokeAsync(async () =>
    {
        await BindRowsAsync(DataSource?.ToList() ?? new List<TValue>());
        StateHasChanged();
    });

    private IEnumerable<TValue> VisibleRows()
    {
        IEnumerable<TValue> rows = DataSource ?? Enumerable.Empty<TValue>();
        if (!string.IsNullOrWhiteSpace(_search))
        {
            rows = rows.Where(r => Columns.Any(c => !string.IsNullOrEmpty(c.Field)
                && DataField.Text(r, c.Field).Contains(_search.Trim(), StringComparison.CurrentCultureIgnoreCase)));
        }
        if (_sortColumn?.Field is { Length: > 0 } field)
        {
            rows = _sortDescending ? rows.OrderByDescending(r => DataField.Get(r, field), Comparer<object?>.Default)
                : rows.OrderBy(r => DataField.Get(r, field), Comparer<object?>.Default);
        }
        return rows;
    }

    private async Task ToggleRowAsync(TValue row, int index, bool additive, bool fromCheckbox)
    {
        if (!AllowSelection) return;
        var element = row != null && _rowElements.TryGetValue(row, out var e) ? e : new GridElement("e-row");
        var target = new GridElement(fromCheckbox ? "e-checkbox" : "e-rowcell", element);
        var multi = SelectionMode == SelectionType.Multiple && (additive || fromCheckbox || HasCheckboxColumn);
        if (CheckboxOnly && !fromCheckbox) return;
        if (_selected.Contains(row))
        {
            _selected.Remove(row);
            if (Events != null) await Events.RowDeselected.InvokeAsync(new RowDeselectEventArgs<TValue> { Data = row, RowData = row, RowIndex = index, Target = target, Row = element });
            return;
        }
        if (!multi)
        {
            foreach (var old in _selected.ToList())
            {
                _selected.Remove(old);
                if (Events != null) await Events.RowDeselected.InvokeAsync(new RowDeselectEventArgs<TValue> { Data = old, RowData = old, Row = old != null && _rowElements.TryGetValue(old, out var oe) ? oe : null });
            }
        }
        _selected.Add(row);
        if (Events != null) await Events.RowSelected.InvokeAsync(new RowSelectEventArgs<TValue> { Data = row, RowData = row, RowIndex = index, IsCtrlPressed = additive, Target = target, Row = element });
    }

    private bool HasCheckboxColumn => Columns.Any(c => c.Type == ColumnType.CheckBox);

    private static string Align(TextAlign align) => align switch
    {
        TextAlign.Right => "text-align:right",
        TextAlign.Center => "text-align:center",
        TextAlign.Justify => "text-align:justify",
        _ => "text-align:left"
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var rows = VisibleRows().ToList();
        var pageSize = PageSize > 0 ? PageSize : 12;
        var pageCount = AllowPaging ? Math.Max(1, (rows.Count + pageSize - 1) / pageSize) : 1;
        if (_page >= pageCount) _page = pageCount - 1;
        var shown = AllowPaging ? rows.Skip(_page * pageSize).Take(pageSize).ToList() : rows;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", JoinClass("e-grid", CssClass));
        builder.AddAttribute(2, "style", $"overflow:auto;{(string.IsNullOrEmpty(Width) ? "" : "width:" + Width + ";")}{(string.IsNullOrEmpty(Height) ? "" : "max-height:" + Height)}");
        AddAttributes(builder, 3);
        RenderChildTags(builder, 4, ChildContent);

        if (Toolbar?.Contains("Search") == true)
        {
            builder.OpenElement(10, "input");
            builder.AddAttribute(11, "class", "e-input e-search");
            builder.AddAttribute(12, "placeholder", "Search");
            builder.AddAttribute(13, "value", _search);
            builder.AddAttribute(14, "oninput", EventCallback.Factory.Create<AspNetChangeEventArgs>(this, e => { _search = e.Value?.ToString() ?? string.Empty; _page = 0; }));
            builder.CloseElement();
        }

        builder.OpenElement(20, "table");
        builder.AddAttribute(21, "class", "e-table");
        builder.AddAttribute(22, "style", "width:100%;border-collapse:collapse");
        builder.OpenElement(23, "thead");
        builder.OpenElement(24, "tr");
        foreach (var column in Columns)
        {
            builder.OpenElement(25, "th");
            builder.AddAttribute(26, "class", "e-headercell");
            builder.AddAttribute(27, "style", $"{Align(column.TextAlign)};{(string.IsNullOrEmpty(column.Width) ? "" : "width:" + Px(column.Width) + ";")}{(string.IsNullOrEmpty(column.MinWidth) ? "" : "min-width:" + Px(column.MinWidth))}");
            if (AllowSorting && column.AllowSorting && !string.IsNullOrEmpty(column.Field))
            {
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _sortDescending = _sortColumn == column && !_sortDescending;
                    _sortColumn = column;
                }));
                builder.AddAttribute(29, "aria-sort", _sortColumn == column ? (_sortDescending ? "descending" : "ascending") : "none");
            }
            builder.AddContent(30, column.HeaderText);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(31, "tbody");
        for (var i = 0; i < shown.Count; i++)
        {
            var row = shown[i];
            var index = i;
            var element = row != null && _rowElements.TryGetValue(row, out var e) ? e : null;
            var isSelected = _selected.Contains(row);
            builder.OpenElement(32, "tr");
            builder.SetKey(row);
            builder.AddAttribute(33, "class", string.Join(" ", (element?.ClassList ?? new List<string> { "e-row" }).Append(isSelected ? "e-selected" : "")).Trim());
            builder.AddAttribute(34, "aria-selected", isSelected ? "true" : "false");
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, m => ToggleRowAsync(row, index, m.CtrlKey || m.MetaKey, false)));
            foreach (var column in Columns)
            {
                builder.OpenElement(36, "td");
                builder.AddAttribute(37, "class", "e-rowcell");
                builder.AddAttribute(38, "style", Align(column.TextAlign));
                if (column.Type == ColumnType.CheckBox)
                {
                    builder.OpenElement(39, "input");
                    builder.AddAttribute(40, "type", "checkbox");
                    builder.AddAttribute(41, "checked", isSelected);
                    builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleRowAsync(row, index, true, true)));
                    builder.AddEventStopPropagationAttribute(43, "onclick", true);
                    builder.CloseElement();
                }
                else if (column.Template != null)
                {
                    builder.AddContent(44, column.Template(row!));
                }
                else
                {
                    builder.AddContent(45, DataField.Text(row, column.Field, column.Format));
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        if (shown.Count == 0)
        {
            builder.OpenElement(46, "tr");
            builder.OpenElement(47, "td");
            builder.AddAttribute(48, "colspan", Math.Max(1, Columns.Count));
            builder.AddContent(49, "No records to display");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // This stub's pager is only a row of page-number buttons and is left out when there is a
        // single page; the Syncfusion pager also has first, previous, next and last buttons.
        if (AllowPaging && pageCount > 1)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "e-pager");
            for (var p = 0; p < pageCount; p++)
            {
                var page = p;
                builder.OpenElement(52, "button");
                builder.AddAttribute(53, "type", "button");
                builder.AddAttribute(54, "disabled", page == _page);
                builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _page = page));
                builder.AddContent(56, page + 1);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private static string Px(string size) => size.All(char.IsDigit) ? size + "px" : size;
}

/// <summary>Holds the GridColumn tags of a grid.</summary>
public class GridColumns : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>A column of the grid it sits in: the row's Field as text (with Format), or the Template.</summary>
public class GridColumn : SfChildTag
{
    [Parameter] public bool AllowSorting { get; set; } = true;
    [Parameter] public string? Field { get; set; }
    [Parameter] public string? Format { get; set; }
    [Parameter] public string? HeaderText { get; set; }
    [Parameter] public string? MinWidth { get; set; }
    [Parameter] public RenderFragment<object>? Template { get; set; }
    [Parameter] public TextAlign TextAlign { get; set; }
    [Parameter] public ColumnType Type { get; set; }
    [Parameter] public string? Width { get; set; }

    private List<GridColumn>? Owned(SfBaseComponent owner) =>
        owner.GetType().GetField("Columns", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(owner) as List<GridColumn>;

    protected override void Register(SfBaseComponent owner)
    {
        var columns = Owned(owner);
        if (columns != null && !columns.Contains(this)) columns.Add(this);
    }

    protected override void Unregister(SfBaseComponent owner) => Owned(owner)?.Remove(this);
}

/// <summary>The row events of the grid it sits in.</summary>
public class GridEvents<TValue> : SfChildTag
{
    [Parameter] public EventCallback<RowDataBoundEventArgs<TValue>> RowDataBound { get; set; }
    [Parameter] public EventCallback<RowDeselectEventArgs<TValue>> RowDeselected { get; set; }
    [Parameter] public EventCallback<RowSelectEventArgs<TValue>> RowSelected { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is not SfGrid<TValue> grid) return;
        var first = grid.Events == null;
        grid.Events = this;
        if (first) grid.EventsRegistered();
    }

    protected override void Unregister(SfBaseComponent owner)
    {
        if (owner is SfGrid<TValue> grid && grid.Events == this) grid.Events = null;
    }
}

/// <summary>How many rows a page of the grid it sits in shows.</summary>
public class GridPageSettings : SfChildTag
{
    [Parameter] public int PageSize { get; set; } = 12;

    protected override void Register(SfBaseComponent owner) => GridSetting.Set(owner, "PageSize", PageSize);
}

/// <summary>Whether one or several rows of the grid it sits in can be chosen.</summary>
public class GridSelectionSettings : SfChildTag
{
    [Parameter] public bool CheckboxOnly { get; set; }
    [Parameter] public SelectionType Type { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        GridSetting.Set(owner, "SelectionMode", Type);
        GridSetting.Set(owner, "CheckboxOnly", CheckboxOnly);
    }
}

/// <summary>The filter kind of the grid it sits in; the plain grid filters through its Search toolbar only.</summary>
public class GridFilterSettings : SfChildTag
{
    [Parameter] public FilterType Type { get; set; }

    /// <summary>
    /// The filter type is ignored in this stub, unlike the Syncfusion grid, which uses it to choose
    /// its filter UI.
    /// </summary>
    protected override void Register(SfBaseComponent owner) { }
}

internal static class GridSetting
{
    public static void Set(SfBaseComponent owner, string field, object value) =>
        owner.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.SetValue(owner, value);
}
