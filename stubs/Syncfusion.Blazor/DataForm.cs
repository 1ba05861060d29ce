// Stand-in for the Syncfusion.Blazor package, which no registry serves: the DataForm namespace.
using System.Globalization;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using AspNetChangeEventArgs = Microsoft.AspNetCore.Components.ChangeEventArgs;

namespace Syncfusion.Blazor.DataForm;

public enum FormValidationDisplay { Inline, Tooltip, None }

/// <summary>
/// An edit form over Model laid out in ColumnCount columns; each FormItem shows its label and its Template,
/// or a text input bound to the model's Field. OnValidSubmit is raised when the validators pass.
/// </summary>
public class SfDataForm : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public int ColumnCount { get; set; } = 1;
    [Parameter] public string? ColumnSpacing { get; set; }
    [Parameter] public object? Model { get; set; }
    [Parameter] public EventCallback<EditContext> OnValidSubmit { get; set; }
    /// <summary>
    /// ValidationDisplayMode is never read, so messages always appear as inline divs under each
    /// item, unlike Syncfusion, where Tooltip and None change how they show.
    /// </summary>
    [Parameter] public FormValidationDisplay ValidationDisplayMode { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "Model", Model);
        builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, context => OnValidSubmit.InvokeAsync(context)));
        builder.AddComponentParameter(3, "class", JoinClass("e-data-form", null));
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment<EditContext>)(_ => form =>
        {
            form.OpenComponent<CascadingValue<SfDataForm>>(0);
            form.AddComponentParameter(1, "Value", this);
            form.AddComponentParameter(2, "IsFixed", true);
            form.AddComponentParameter(3, "ChildContent", ChildContent);
            form.CloseComponent();
        }));
        builder.CloseComponent();
    }
}

/// <summary>Lays out the FormItem tags of the form it sits in.</summary>
public class FormItems : SfBaseComponent
{
    [CascadingParameter] private SfDataForm? Form { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-data-form-items");
        builder.AddAttribute(2, "style", $"display:grid;grid-template-columns:repeat({Math.Max(1, Form?.ColumnCount ?? 1)},minmax(0,1fr));gap:{Form?.ColumnSpacing ?? "8px"}");
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}

/// <summary>A field of the form: its label, and its Template or a text input bound to Field.</summary>
public class FormItem : SfBaseComponent
{
    [CascadingParameter] private EditContext? EditContext { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public int? ColumnSpan { get; set; }
    [Parameter] public string? Field { get; set; }
    [Parameter] public string? LabelText { get; set; }

    private PropertyInfo? Property => EditContext?.Model.GetType().GetProperty(Field ?? string.Empty);

    private void SetField(object? text)
    {
        var property = Property;
        if (property == null || EditContext == null) return;
        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        var raw = text?.ToString();
        object? value = string.IsNullOrEmpty(raw) && (!type.IsValueType || Nullable.GetUnderlyingType(property.PropertyType) != null) ? null
            : type == typeof(string) ? raw : Convert.ChangeType(raw, type, CultureInfo.CurrentCulture);
        property.SetValue(EditContext.Model, value);
        EditContext.NotifyFieldChanged(new FieldIdentifier(EditContext.Model, property.Name));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-data-form-item");
        if (ColumnSpan is > 1) builder.AddAttribute(2, "style", $"grid-column:span {ColumnSpan}");
        builder.OpenElement(3, "label");
        builder.AddContent(4, LabelText ?? Field);
        builder.CloseElement();
        if (ChildContent != null)
        {
            builder.AddContent(5, ChildContent);
        }
        else if (Property is { } property && EditContext != null)
        {
            // Every property gets a plain text input here. Syncfusion instead picks an editor by
            // the property's type, such as a numeric box, date picker or check box.
            builder.OpenElement(6, "input");
            builder.AddAttribute(7, "class", "e-input");
            builder.AddAttribute(8, "value", Convert.ToString(property.GetValue(EditContext.Model), CultureInfo.CurrentCulture));
            builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<AspNetChangeEventArgs>(this, e => SetField(e.Value)));
            builder.CloseElement();
        }
        if (EditContext != null && Property is { } p)
        {
            foreach (var message in EditContext.GetValidationMessages(new FieldIdentifier(EditContext.Model, p.Name)))
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "validation-message");
                builder.AddContent(12, message);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }
}

/// <summary>The content that stands for a form item's input.</summary>
public class Template : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>The buttons of the form it sits in.</summary>
public class FormButtons : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-data-form-buttons");
        builder.AddContent(2, ChildContent);
        builder.CloseElement();
    }
}

/// <summary>Holds the validator components of the form it sits in.</summary>
public class FormValidator : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}
