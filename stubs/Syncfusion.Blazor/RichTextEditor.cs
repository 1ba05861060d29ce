// Stand-in for the Syncfusion.Blazor package, which no registry serves: the RichTextEditor namespace.
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AspNetChangeEventArgs = Microsoft.AspNetCore.Components.ChangeEventArgs;

namespace Syncfusion.Blazor.RichTextEditor;

/// <summary>
/// Stands in for Syncfusion's rich text editor with a plain textarea that holds the raw HTML, where
/// Syncfusion shows formatted, editable content. Toolbar settings hand their items to the editor,
/// which draws buttons only for Undo, Redo and ClearFormat. Those buttons replay the editor's own
/// undo and redo stacks or strip every tag, while Syncfusion also gives working buttons for the
/// other commands.
/// </summary>
public enum ToolbarCommand
{
    Alignments, BackgroundColor, Blockquote, Bold, ClearFormat, CreateLink, FontColor, FontName, FontSize, Formats,
    FullScreen, Image, InsertCode, Italic, OrderedList, Redo, Separator, SourceCode, StrikeThrough, Underline, Undo, UnorderedList
}

/// <summary>An item of the editor's toolbar.</summary>
public class ToolbarItemModel
{
    public ToolbarCommand Command { get; set; }
}

/// <summary>
/// Edits its HTML Value as text. Of the toolbar items, Undo, Redo and ClearFormat (which drops the tags)
/// act on the value; the plain editor offers no others.
/// </summary>
public class SfRichTextEditor : SfBaseComponent
{
    internal List<ToolbarItemModel>? ToolbarItems;

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public Expression<Func<string>>? ValueExpression { get; set; }

    private readonly Stack<string?> _undo = new();
    private readonly Stack<string?> _redo = new();

    private async Task SetAsync(string? value, bool record = true)
    {
        if (value == Value) return;
        if (record) { _undo.Push(Value); _redo.Clear(); }
        Value = value;
        await ValueChanged.InvokeAsync(value ?? string.Empty);
    }

    private Task RunAsync(ToolbarCommand command)
    {
        switch (command)
        {
            case ToolbarCommand.Undo when _undo.Count > 0:
                _redo.Push(Value);
                return SetAsync(_undo.Pop(), false);
            case ToolbarCommand.Redo when _redo.Count > 0:
                _undo.Push(Value);
                return SetAsync(_redo.Pop(), false);
            case ToolbarCommand.ClearFormat:
                return SetAsync(Regex.Replace(Value ?? string.Empty, "<[^>]+>", string.Empty));
            default:
                return Task.CompletedTask;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", JoinClass("e-richtexteditor", null));
        AddAttributes(builder, 2);
        RenderChildTags(builder, 3, ChildContent);
        var commands = (ToolbarItems ?? new List<ToolbarItemModel>())
            .Select(i => i.Command)
            .Where(c => c is ToolbarCommand.Undo or ToolbarCommand.Redo or ToolbarCommand.ClearFormat)
            .ToList();
        if (commands.Count > 0)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "e-toolbar");
            builder.AddAttribute(12, "role", "toolbar");
            foreach (var command in commands)
            {
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "type", "button");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunAsync(command)));
                builder.AddContent(16, command.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.OpenElement(20, "textarea");
        builder.AddAttribute(21, "class", "e-input");
        builder.AddAttribute(22, "style", $"width:100%;height:{Height ?? "200px"}");
        if (!string.IsNullOrEmpty(Placeholder)) builder.AddAttribute(23, "placeholder", Placeholder);
        builder.AddAttribute(24, "value", Value);
        builder.AddAttribute(25, "onchange", EventCallback.Factory.Create<AspNetChangeEventArgs>(this, e => SetAsync(e.Value?.ToString())));
        builder.CloseElement();
        builder.CloseElement();
    }
}

/// <summary>The toolbar items of the editor it sits in.</summary>
public class RichTextEditorToolbarSettings : SfChildTag
{
    [Parameter] public List<ToolbarItemModel>? Items { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfRichTextEditor editor) editor.ToolbarItems = Items;
    }
}
