// Stand-in for the Syncfusion.Blazor package, which no registry serves: the Inputs namespace.
using System.Globalization;
using System.Linq.Expressions;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AspNetChangeEventArgs = Microsoft.AspNetCore.Components.ChangeEventArgs;

namespace Syncfusion.Blazor.Inputs;

/// <summary>
/// Imitates the Syncfusion Blazor input components with native HTML inputs. The text, text-area and
/// masked boxes share a two-way string value, while the numeric box and slider convert the entered
/// text into their generic value type. The numeric box and slider take their events, and the slider
/// its ticks and tooltip settings, from child tags that register with the component they sit in.
/// </summary>
public enum FloatLabelType { Never, Always, Auto }
public enum Resize { None, Both, Vertical }
public enum InputType { Text, Email, Password }
public enum SliderType { Default, MinRange, Range }
public enum Placement { Before, After, Both, None }
public enum TooltipPlacement { Before, After }
public enum ColorPickerMode { Picker, Palette }

/// <summary>What a text box reports on each keystroke.</summary>
public class InputEventArgs
{
    public string Value { get; set; } = string.Empty;
}

/// <summary>What a numeric text box reports when its value is changed.</summary>
public class ChangeEventArgs<T>
{
    public T Value { get; set; } = default!;
    public T PreviousValue { get; set; } = default!;
}

public class MaskFocusEventArgs
{
    public string Value { get; set; } = string.Empty;
}

public class MaskBlurEventArgs
{
    public string Value { get; set; } = string.Empty;
}

public class ColorPickerEventArgs
{
    public ColorPickerValue CurrentValue { get; set; } = new();
}

public class ColorPickerValue
{
    public string Hex { get; set; } = string.Empty;
}

public class SliderTooltipEventArgs<T>
{
    public T Value { get; set; } = default!;
    public string Text { get; set; } = string.Empty;
}

public class SliderTickEventArgs
{
    public double Value { get; set; }
    public string Text { get; set; } = string.Empty;
}

/// <summary>Shared part of the text inputs: a string value bound two ways.</summary>
public abstract class SfTextInputBase : SfBaseComponent
{
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public Expression<Func<string>>? ValueExpression { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    /// <summary>
    /// FloatLabelType is never read in this stub, so no floating label is drawn; in the Syncfusion
    /// inputs it makes the placeholder float above the box as a label.
    /// </summary>
    [Parameter] public FloatLabelType FloatLabelType { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public string? Width { get; set; }

    protected ElementReference Element;

    public ValueTask FocusAsync() => Element.FocusAsync();

    protected async Task SetValueAsync(string? value)
    {
        if (value == Value) return;
        Value = value;
        await ValueChanged.InvokeAsync(value ?? string.Empty);
    }

    protected void AddCommon(RenderTreeBuilder builder, string rootClass)
    {
        builder.AddAttribute(100, "class", JoinClass(rootClass, CssClass));
        if (!string.IsNullOrEmpty(Width)) builder.AddAttribute(101, "style", "width:" + Width);
        if (!string.IsNullOrEmpty(Placeholder)) builder.AddAttribute(102, "placeholder", Placeholder);
        builder.AddAttribute(103, "disabled", !Enabled);
        AddAttributes(builder, 104);
    }
}

/// <summary>A one-line (or multi-line) text box; ValueChanged on change, Input on each keystroke.</summary>
public class SfTextBox : SfTextInputBase
{
    [Parameter] public EventCallback<InputEventArgs> Input { get; set; }
    [Parameter] public bool Multiline { get; set; }
    [Parameter] public bool Readonly { get; set; }
    [Parameter] public bool ShowClearButton { get; set; }
    [Parameter] public InputType Type { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "e-input-group");
        builder.OpenElement(2, Multiline ? "textarea" : "input");
        if (!Multiline) builder.AddAttribute(3, "type", Type.ToString().ToLowerInvariant());
        AddCommon(builder, "e-input");
        builder.AddAttribute(4, "readonly", Readonly);
        builder.AddAttribute(5, "value", Value);
        builder.AddAttribute(6, "oninput", EventCallback.Factory.Create<AspNetChangeEventArgs>(this,
            e => Input.InvokeAsync(new InputEventArgs { Value = e.Value?.ToString() ?? string.Empty })));
        builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<AspNetChangeEventArgs>(this, e => SetValueAsync(e.Value?.ToString())));
        builder.AddElementReferenceCapture(8, r => Element = r);
        builder.CloseElement();
        if (ShowClearButton && !string.IsNullOrEmpty(Value) && Enabled && !Readonly)
        {
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "class", "e-clear-icon");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetValueAsync(string.Empty)));
            builder.AddContent(13, "×");
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

/// <summary>A text area; ValueChanged on change, OnBlur when it loses focus.</summary>
public class SfTextArea : SfTextInputBase
{
    [Parameter] public EventCallback<FocusEventArgs> OnBlur { get; set; }
    [Parameter] public Resize ResizeMode { get; set; }
    [Parameter] public int Rows { get; set; } = 2;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "textarea");
        AddCommon(builder, "e-input");
        builder.AddAttribute(1, "rows", Rows);
        builder.AddAttribute(2, "style", "resize:" + (ResizeMode == Resize.None ? "none" : ResizeMode.ToString().ToLowerInvariant()));
        builder.AddAttribute(3, "value", Value);
        builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<AspNetChangeEventArgs>(this, e => SetValueAsync(e.Value?.ToString())));
        builder.AddAttribute(5, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, e => OnBlur.InvokeAsync(e)));
        builder.AddElementReferenceCapture(6, r => Element = r);
        builder.CloseElement();
    }
}

/// <summary>A number box for int, double and their nullable forms, kept within Min and Max.</summary>
public class SfNumericTextBox<TValue> : SfBaseComponent
{
    internal readonly List<NumericTextBoxEvents<TValue>> Events = new();

    [Parameter] public TValue Value { get; set; } = default!;
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public int? Decimals { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public FloatLabelType FloatLabelType { get; set; }
    [Parameter] public string? Format { get; set; }
    [Parameter] public TValue Max { get; set; } = default!;
    [Parameter] public TValue Min { get; set; } = default!;
    [Parameter] public string? MaxValue { get; set; }
    [Parameter] public string? MinValue { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public bool ShowSpinButton { get; set; } = true;
    [Parameter] public TValue Step { get; set; } = default!;
    [Parameter] public string? Width { get; set; }

    private static readonly Type NumberType = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);

    private static double? AsDouble(object? value) =>
        value == null ? null : Convert.ToDouble(value, CultureInfo.InvariantCulture);

    private double? Lower => AsDouble(Min) is { } m && (ParameterGiven(nameof(Min)) || m != 0) ? m : ParseText(MinValue);
    private double? Upper => AsDouble(Max) is { } m && (ParameterGiven(nameof(Max)) || m != 0) ? m : ParseText(MaxValue);

    private readonly HashSet<string> _given = new(StringComparer.OrdinalIgnoreCase);

    private bool ParameterGiven(string name) => _given.Contains(name);

    public override Task SetParametersAsync(ParameterView parameters)
    {
        foreach (var p in parameters) _given.Add(p.Name);
        return base.SetParametersAsync(parameters);
    }

    private static double? ParseText(string? text) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;

    private string DisplayValue()
    {
        var value = AsDouble(Value);
        if (value == null) return string.Empty;
        var decimals = Decimals;
        // Only n and f formats yield a decimal count here. Other Syncfusion formats, such as c for
        // currency or p for percent, add no symbol in this stub, which shows the plain number in
        // invariant culture.
        if (decimals == null && !string.IsNullOrEmpty(Format) && Format.Length > 1 && "nNfF".Contains(Format[0])
            && int.TryParse(Format.AsSpan(1), out var fromFormat)) decimals = fromFormat;
        return decimals == null ? value.Value.ToString(CultureInfo.InvariantCulture)
            : Math.Round(value.Value, decimals.Value).ToString("F" + decimals.Value, CultureInfo.InvariantCulture);
    }

    private async Task OnChangeAsync(string? text)
    {
        var previous = Value;
        TValue next;
        var number = ParseText(text?.Replace(',', '.'));
        if (number == null)
        {
            if (Nullable.GetUnderlyingType(typeof(TValue)) == null) { StateHasChanged(); return; }
            next = default!;
        }
        else
        {
            var n = number.Value;
            if (Lower is { } lo && n < lo) n = lo;
            if (Upper is { } hi && n > hi) n = hi;
            if (Decimals is { } d) n = Math.Round(n, d);
            if (NumberType == typeof(int) || NumberType == typeof(long)) n = Math.Round(n);
            next = (TValue)Convert.ChangeType(n, NumberType, CultureInfo.InvariantCulture);
        }
        Value = next;
        await ValueChanged.InvokeAsync(next);
        foreach (var events in Events.ToList())
        {
            await events.ValueChange.InvokeAsync(new ChangeEventArgs<TValue> { Value = next, PreviousValue = previous });
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "number");
        builder.AddAttribute(2, "class", JoinClass(ShowSpinButton ? "e-input e-numerictextbox" : "e-input e-numerictextbox e-hide-spin", CssClass));
        if (!string.IsNullOrEmpty(Width)) builder.AddAttribute(3, "style", "width:" + Width);
        if (!string.IsNullOrEmpty(Placeholder)) builder.AddAttribute(4, "placeholder", Placeholder);
        if (Lower is { } lo) builder.AddAttribute(5, "min", lo.ToString(CultureInfo.InvariantCulture));
        if (Upper is { } hi) builder.AddAttribute(6, "max", hi.ToString(CultureInfo.InvariantCulture));
        var step = AsDouble(Step);
        builder.AddAttribute(7, "step", step is > 0 ? step.Value.ToString(CultureInfo.InvariantCulture) : "any");
        builder.AddAttribute(8, "disabled", !Enabled);
        AddAttributes(builder, 9);
        builder.AddAttribute(10, "value", DisplayValue());
        builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<AspNetChangeEventArgs>(this, e => OnChangeAsync(e.Value?.ToString())));
        builder.CloseElement();
        RenderChildTags(builder, 12, ChildContent);
    }
}

/// <summary>The events of the numeric text box it sits in.</summary>
public class NumericTextBoxEvents<TValue> : SfChildTag
{
    [Parameter] public EventCallback<ChangeEventArgs<TValue>> ValueChange { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfNumericTextBox<TValue> box && !box.Events.Contains(this)) box.Events.Add(this);
    }

    protected override void Unregister(SfBaseComponent owner) => (owner as SfNumericTextBox<TValue>)?.Events.Remove(this);
}

/// <summary>
/// A text box that lays what is typed into a mask: 0 a digit, 9 a digit or blank, # a digit, sign or blank,
/// L a letter, A a letter or digit; every other mask character is a literal.
/// </summary>
public class SfMaskedTextBox : SfTextInputBase
{
    [Parameter] public EventCallback<MaskBlurEventArgs> Blur { get; set; }
    [Parameter] public bool EnableLiterals { get; set; } = true;
    [Parameter] public EventCallback<MaskFocusEventArgs> Focus { get; set; }
    [Parameter] public string? Mask { get; set; }

    private const char Prompt = '_';

    /// <summary>
    /// Only these five mask characters are slots in this stub. Other Syncfusion mask elements, such
    /// as ? for an optional letter or &amp; for any character, are laid out here as literals.
    /// </summary>
    private static bool IsSlot(char m) => m is '0' or '9' or '#' or 'L' or 'A';

    private static bool Fits(char m, char c) => m switch
    {
        '0' => char.IsDigit(c),
        '9' => char.IsDigit(c) || c == ' ',
        '#' => char.IsDigit(c) || c is '+' or '-' or ' ',
        'L' => char.IsLetter(c),
        'A' => char.IsLetterOrDigit(c),
        _ => false
    };

    /// <summary>The typed text laid into the mask, and the characters that filled its slots.</summary>
    internal (string Text, string Raw) Apply(string? typed)
    {
        if (string.IsNullOrEmpty(Mask)) return (typed ?? string.Empty, typed ?? string.Empty);
        var input = typed ?? string.Empty;
        var text = new StringBuilder();
        var raw = new StringBuilder();
        var i = 0;
        foreach (var m in Mask)
        {
            if (!IsSlot(m))
            {
                text.Append(m);
                if (i < input.Length && input[i] == m) i++;
                continue;
            }
            while (i < input.Length && !Fits(m, input[i]) && (input[i] == Prompt || !char.IsLetterOrDigit(input[i]) || m is '0' or '9')) i++;
            if (i < input.Length && Fits(m, input[i]))
            {
                text.Append(input[i]);
                raw.Append(input[i]);
                i++;
            }
            else
            {
                text.Append(Prompt);
            }
        }
        return (text.ToString(), raw.ToString());
    }

    private string Shown => Apply(Value).Text;

    private Task OnChangeAsync(string? typed)
    {
        var (text, raw) = Apply(typed);
        return SetValueAsync(EnableLiterals ? text : raw);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "text");
        AddCommon(builder, "e-input e-maskedtextbox");
        if (string.IsNullOrEmpty(Placeholder) && !string.IsNullOrEmpty(Mask)) builder.AddAttribute(2, "placeholder", Mask);
        builder.AddAttribute(3, "value", Shown);
        builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<AspNetChangeEventArgs>(this, e => OnChangeAsync(e.Value?.ToString())));
        builder.AddAttribute(5, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => Focus.InvokeAsync(new MaskFocusEventArgs { Value = Value ?? string.Empty })));
        builder.AddAttribute(6, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => Blur.InvokeAsync(new MaskBlurEventArgs { Value = Value ?? string.Empty })));
        builder.AddElementReferenceCapture(7, r => Element = r);
        builder.CloseElement();
    }
}

/// <summary>A slider over Min..Max; a double[] value gives a range with two handles.</summary>
public class SfSlider<TValue> : SfBaseComponent
{
    internal SliderTicks? Ticks;
    internal SliderTooltip? Tooltip;
    internal readonly List<SliderEvents<TValue>> Events = new();

    [Parameter] public TValue Value { get; set; } = default!;
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public double Max { get; set; } = 100;
    [Parameter] public double Min { get; set; }
    [Parameter] public double Step { get; set; } = 1;
    /// <summary>
    /// Type is never read in this stub, where a double[] value alone gives two handles; the
    /// Syncfusion slider draws a range from Type and shades the track for MinRange.
    /// </summary>
    [Parameter] public SliderType Type { get; set; }

    private List<(double Value, string Text)> _tickLabels = new();
    private string? _tooltipText;

    protected override async Task OnParametersSetAsync()
    {
        var labels = new List<(double, string)>();
        if (Ticks is { LargeStep: > 0 } ticks && Max > Min)
        {
            for (var v = Min; v <= Max + 1e-9; v += ticks.LargeStep)
            {
                var args = new SliderTickEventArgs { Value = v, Text = v.ToString(CultureInfo.CurrentCulture) };
                foreach (var events in Events.ToList()) await events.TicksRendering.InvokeAsync(args);
                labels.Add((v, args.Text));
            }
        }
        _tickLabels = labels;
        await UpdateTooltipAsync();
    }

    private async Task UpdateTooltipAsync()
    {
        if (Tooltip is not { IsVisible: true }) { _tooltipText = null; return; }
        var args = new SliderTooltipEventArgs<TValue> { Value = Value, Text = Describe(Value) };
        foreach (var events in Events.ToList()) await events.OnTooltipChange.InvokeAsync(args);
        _tooltipText = args.Text;
    }

    private static string Describe(TValue value) => value switch
    {
        double[] range => string.Join(" - ", range.Select(v => v.ToString(CultureInfo.CurrentCulture))),
        IFormattable f => f.ToString(null, CultureInfo.CurrentCulture),
        _ => value?.ToString() ?? string.Empty
    };

    private async Task SetAsync(int handle, string? text)
    {
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) return;
        object next;
        if (Value is double[] range)
        {
            var copy = range.Length >= 2 ? (double[])range.Clone() : new[] { Min, Max };
            copy[handle] = number;
            if (copy[0] > copy[1]) (copy[0], copy[1]) = (copy[1], copy[0]);
            next = copy;
        }
        else
        {
            var type = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
            next = Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
        }
        Value = (TValue)next;
        await ValueChanged.InvokeAsync(Value);
        await UpdateTooltipAsync();
    }

    private void RenderHandle(RenderTreeBuilder builder, int handle, double value)
    {
        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "type", "range");
        builder.AddAttribute(12, "min", Min.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(13, "max", Max.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(14, "step", Step > 0 ? Step.ToString(CultureInfo.InvariantCulture) : "any");
        builder.AddAttribute(15, "value", value.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(16, "onchange", EventCallback.Factory.Create<AspNetChangeEventArgs>(this, e => SetAsync(handle, e.Value?.ToString())));
        builder.CloseElement();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", JoinClass("e-slider", CssClass));
        AddAttributes(builder, 2);
        if (Value is double[] range)
        {
            RenderHandle(builder, 0, range.Length > 0 ? range[0] : Min);
            RenderHandle(builder, 1, range.Length > 1 ? range[1] : Max);
        }
        else
        {
            RenderHandle(builder, 0, Value == null ? Min : Convert.ToDouble(Value, CultureInfo.InvariantCulture));
        }
        if (_tooltipText != null)
        {
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "e-slider-tooltip");
            builder.AddContent(22, _tooltipText);
            builder.CloseElement();
        }
        if (_tickLabels.Count > 0)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "e-scale");
            builder.AddAttribute(25, "style", "display:flex;justify-content:space-between");
            foreach (var (_, text) in _tickLabels)
            {
                builder.OpenElement(26, "span");
                builder.AddContent(27, text);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        RenderChildTags(builder, 30, ChildContent);
    }
}

/// <summary>
/// Only LargeStep is read in this stub, which writes one text label per large step. Placement,
/// ShowSmallTicks and SmallStep are ignored, whereas the Syncfusion slider draws tick marks,
/// including small ticks at SmallStep, on the side Placement names.
/// </summary>
public class SliderTicks : SfChildTag
{
    [Parameter] public double LargeStep { get; set; }
    [Parameter] public Placement Placement { get; set; }
    [Parameter] public bool ShowSmallTicks { get; set; }
    [Parameter] public double SmallStep { get; set; }

    protected override void Register(SfBaseComponent owner) => SliderParts.Set(owner, "Ticks", this);
}

/// <summary>
/// Placement is ignored in this stub, unlike the Syncfusion slider, which puts the tooltip before
/// or after the handle.
/// </summary>
public class SliderTooltip : SfChildTag
{
    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public TooltipPlacement Placement { get; set; }

    protected override void Register(SfBaseComponent owner) => SliderParts.Set(owner, "Tooltip", this);
}

public class SliderEvents<TValue> : SfChildTag
{
    [Parameter] public EventCallback<SliderTooltipEventArgs<TValue>> OnTooltipChange { get; set; }
    [Parameter] public EventCallback<SliderTickEventArgs> TicksRendering { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfSlider<TValue> slider && !slider.Events.Contains(this)) slider.Events.Add(this);
    }

    protected override void Unregister(SfBaseComponent owner) => (owner as SfSlider<TValue>)?.Events.Remove(this);
}

/// <summary>Hands ticks and tooltip settings to a slider of any value type.</summary>
internal static class SliderParts
{
    public static void Set(SfBaseComponent owner, string field, object part)
    {
        var type = owner.GetType();
        if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(SfSlider<>)) return;
        type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.SetValue(owner, part);
    }
}

/// <summary>A colour input; ValueChange reports the chosen colour.</summary>
public class SfColorPicker : SfBaseComponent
{
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool Disabled { get; set; }
    /// <summary>
    /// Mode, ModeSwitcher and ShowButtons are never read in this stub, which draws the browser's
    /// own colour input. The Syncfusion picker draws its own picker or palette, with a mode
    /// switcher and Apply and Cancel buttons.
    /// </summary>
    [Parameter] public ColorPickerMode Mode { get; set; }
    [Parameter] public bool ModeSwitcher { get; set; } = true;
    [Parameter] public bool ShowButtons { get; set; } = true;
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<ColorPickerEventArgs> ValueChange { get; set; }

    /// <summary>
    /// A native colour input takes only #rrggbb, so longer values such as ones carrying alpha are
    /// cut to seven characters, and a value not starting with # is shown as black.
    /// </summary>
    private static string ToInputColour(string? value)
    {
        if (string.IsNullOrEmpty(value) || value[0] != '#') return "#000000";
        return value.Length >= 7 ? value[..7] : value;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "color");
        builder.AddAttribute(2, "class", JoinClass("e-colorpicker", CssClass));
        builder.AddAttribute(3, "disabled", Disabled);
        AddAttributes(builder, 4);
        builder.AddAttribute(5, "value", ToInputColour(Value));
        builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<AspNetChangeEventArgs>(this, async e =>
        {
            Value = e.Value?.ToString();
            await ValueChange.InvokeAsync(new ColorPickerEventArgs { CurrentValue = new ColorPickerValue { Hex = Value ?? string.Empty } });
        }));
        builder.CloseElement();
    }
}
