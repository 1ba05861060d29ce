// Stand-in for the Syncfusion.Blazor package, which no registry serves: the shared base of the components.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor;

/// <summary>
/// Base of every component here. Parameters are matched by name (ignoring case) and converted where the
/// caller passes a near type (a string for a bool, an int for a double, an Action for an EventCallback).
/// Attributes that no parameter takes are kept and put on the component's root element.
/// Container components cascade themselves to the tags inside them (column, template, event and settings tags).
/// </summary>
public abstract class SfBaseComponent : ComponentBase, IDisposable
{
    private static readonly ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>> Properties = new();

    /// <summary>Attributes that match no parameter (class, style, role, aria-*, on* handlers).</summary>
    protected Dictionary<string, object> Attributes { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The nearest container around this tag.</summary>
    [CascadingParameter] protected SfBaseComponent? Owner { get; set; }

    public override Task SetParametersAsync(ParameterView parameters)
    {
        var map = Properties.GetOrAdd(GetType(), FindParameters);
        Attributes.Clear();
        foreach (var parameter in parameters)
        {
            if (map.TryGetValue(parameter.Name, out var property))
            {
                property.SetValue(this, ConvertValue(parameter.Value, property.PropertyType, parameter.Name));
            }
            else if (!parameter.Cascading && parameter.Value is not null)
            {
                Attributes[parameter.Name] = parameter.Value;
            }
        }
        return base.SetParametersAsync(ParameterView.Empty);
    }

    private static Dictionary<string, PropertyInfo> FindParameters(Type type)
    {
        var map = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
        for (var t = type; t != null && t != typeof(object); t = t.BaseType)
        {
            foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (p.SetMethod != null && !map.ContainsKey(p.Name)
                    && (p.IsDefined(typeof(ParameterAttribute)) || p.IsDefined(typeof(CascadingParameterAttribute))))
                {
                    map[p.Name] = p;
                }
            }
        }
        return map;
    }

    private static object? ConvertValue(object? value, Type target, string name)
    {
        var underlying = Nullable.GetUnderlyingType(target) ?? target;
        if (value is null)
        {
            return target.IsValueType && Nullable.GetUnderlyingType(target) == null ? Activator.CreateInstance(target) : null;
        }
        if (target.IsInstanceOfType(value) || underlying.IsInstanceOfType(value))
        {
            return value;
        }
        if (value is MulticastDelegate handler && (underlying == typeof(EventCallback)
            || (underlying.IsGenericType && underlying.GetGenericTypeDefinition() == typeof(EventCallback<>))))
        {
            return Activator.CreateInstance(underlying, handler.Target as IHandleEvent, handler);
        }
        if (underlying.IsEnum)
        {
            return value is string text ? Enum.Parse(underlying, text, true) : Enum.ToObject(underlying, value);
        }
        if (underlying == typeof(string))
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
        {
            return Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
        }
        throw new InvalidOperationException($"Parameter '{name}' takes {target}, not {value.GetType()}.");
    }

    /// <summary>Renders tags inside this component with this component cascaded to them.</summary>
    protected void RenderChildTags(RenderTreeBuilder builder, int sequence, RenderFragment? content)
    {
        if (content == null) return;
        builder.OpenComponent<CascadingValue<SfBaseComponent>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", this);
        builder.AddComponentParameter(sequence + 2, "IsFixed", true);
        builder.AddComponentParameter(sequence + 3, "ChildContent", (RenderFragment)(slot =>
        {
            slot.OpenComponent<ChildTagSlot>(0);
            slot.AddComponentParameter(1, "Content", content);
            slot.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>Called by a tag inside this component when what it describes has changed.</summary>
    internal void ChildTagChanged() => InvokeAsync(StateHasChanged);

    /// <summary>Class attribute made of CssClass and the class attribute the caller passed.</summary>
    protected string JoinClass(string baseClass, string? cssClass)
    {
        var parts = new List<string> { baseClass };
        if (!string.IsNullOrWhiteSpace(cssClass)) parts.Add(cssClass);
        if (Attributes.TryGetValue("class", out var extra) && extra is not null) parts.Add(extra.ToString()!);
        return string.Join(" ", parts);
    }

    /// <summary>Adds the attributes that matched no parameter, except class (joined by JoinClass).</summary>
    protected void AddAttributes(RenderTreeBuilder builder, int sequence)
    {
        builder.AddMultipleAttributes(sequence, Attributes.Where(a => !string.Equals(a.Key, "class", StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>Runs a handler the caller passed as a plain attribute (an EventCallback or a delegate).</summary>
    protected static Task InvokeHandlerAsync(object? handler, object? arg)
    {
        switch (handler)
        {
            case null:
                return Task.CompletedTask;
            case Delegate d:
                return d.Method.GetParameters().Length == 0 ? d.DynamicInvoke() as Task ?? Task.CompletedTask : d.DynamicInvoke(arg) as Task ?? Task.CompletedTask;
            default:
                var invoke = handler.GetType().GetMethods().FirstOrDefault(m => m.Name == "InvokeAsync" && m.GetParameters().Length == 1);
                return invoke?.Invoke(handler, new[] { arg }) as Task ?? Task.CompletedTask;
        }
    }

    public virtual void Dispose() { }
}

/// <summary>Renders the tags inside a container again only when the caller gives new content.</summary>
internal sealed class ChildTagSlot : IComponent
{
    private RenderHandle _handle;
    private RenderFragment? _content;
    private bool _rendered;

    public void Attach(RenderHandle renderHandle) => _handle = renderHandle;

    public Task SetParametersAsync(ParameterView parameters)
    {
        var content = parameters.GetValueOrDefault<RenderFragment>("Content");
        if (_rendered && ReferenceEquals(content, _content)) return Task.CompletedTask;
        _content = content;
        _rendered = true;
        _handle.Render(b => b.AddContent(0, _content));
        return Task.CompletedTask;
    }
}

/// <summary>A tag that renders nothing and describes part of the container it sits in.</summary>
public abstract class SfChildTag : SfBaseComponent
{
    protected override void OnParametersSet()
    {
        if (Owner != null) Register(Owner);
        Owner?.ChildTagChanged();
    }

    /// <summary>Hands what this tag describes to its container.</summary>
    protected abstract void Register(SfBaseComponent owner);

    public override void Dispose()
    {
        if (Owner != null) Unregister(Owner);
    }

    protected virtual void Unregister(SfBaseComponent owner) { }
}

/// <summary>Reads values from data items by property name, as the field settings name them.</summary>
public static class DataField
{
    public static object? Get(object? item, string? field)
    {
        if (item == null || string.IsNullOrEmpty(field)) return item;
        object? current = item;
        foreach (var part in field.Split('.'))
        {
            if (current == null) return null;
            var property = current.GetType().GetProperty(part, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            if (property == null) return null;
            current = property.GetValue(current);
        }
        return current;
    }

    public static string Text(object? item, string? field, string? format = null)
    {
        var value = Get(item, field);
        if (value is IFormattable formattable && !string.IsNullOrEmpty(format)) return formattable.ToString(format, CultureInfo.CurrentCulture);
        return value?.ToString() ?? string.Empty;
    }
}
