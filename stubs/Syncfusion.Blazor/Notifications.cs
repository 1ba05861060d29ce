// Stand-in for the Syncfusion.Blazor package, which no registry serves: the Notifications namespace.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Notifications;

public enum MessageSeverity { Normal, Success, Info, Warning, Error }

/// <summary>One toast: its title, text or template, and how long it stays (0 keeps it until closed).</summary>
public class ToastModel
{
    public string? Title { get; set; }
    public string? Content { get; set; }
    public RenderFragment? ContentTemplate { get; set; }
    public int Timeout { get; set; } = -1;
    public string? Target { get; set; }
}

/// <summary>
/// Shows each toast ShowAsync is given (or its own Title and Content) at the corner its ToastPosition names,
/// and removes it after its timeout.
/// </summary>
public class SfToast : SfBaseComponent
{
    internal string X = "Right";
    internal string Y = "Top";
    internal RenderFragment? Template;

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Content { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool NewestOnTop { get; set; }
    [Parameter] public bool ShowCloseButton { get; set; }
    /// <summary>
    /// Target (and ToastModel.Target) is stored but never read, so toasts are always fixed to a
    /// corner of the browser window, whereas Syncfusion places them inside the element that Target
    /// selects.
    /// </summary>
    [Parameter] public string? Target { get; set; }
    [Parameter] public int Timeout { get; set; } = 5000;
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Width { get; set; }

    private readonly List<ToastModel> _shown = new();

    /// <summary>Shows a toast of this component's own Title and Content.</summary>
    public Task ShowAsync() => ShowAsync(new ToastModel { Title = Title, Content = Content, ContentTemplate = Template });

    /// <summary>Shows the given toast.</summary>
    public Task ShowAsync(ToastModel toast) => InvokeAsync(() =>
    {
        if (NewestOnTop) _shown.Insert(0, toast); else _shown.Add(toast);
        StateHasChanged();
        var timeout = toast.Timeout >= 0 ? toast.Timeout : Timeout;
        if (timeout > 0) _ = RemoveLaterAsync(toast, timeout);
    });

    /// <summary>Removes every toast shown.</summary>
    public Task HideAsync() => InvokeAsync(() => { _shown.Clear(); StateHasChanged(); });

    private async Task RemoveLaterAsync(ToastModel toast, int timeout)
    {
        await Task.Delay(timeout);
        await InvokeAsync(() => { if (_shown.Remove(toast)) StateHasChanged(); });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var vertical = string.Equals(Y, "Bottom", StringComparison.OrdinalIgnoreCase) ? "bottom:0" : "top:0";
        var horizontal = string.Equals(X, "Left", StringComparison.OrdinalIgnoreCase) ? "left:0"
            : string.Equals(X, "Center", StringComparison.OrdinalIgnoreCase) ? "left:50%;transform:translateX(-50%)" : "right:0";
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", JoinClass("e-toast-container", CssClass));
        builder.AddAttribute(2, "style", $"position:fixed;{vertical};{horizontal};z-index:100000;{(string.IsNullOrEmpty(Width) ? "" : "width:" + Width)}");
        builder.AddAttribute(3, "aria-live", "polite");
        AddAttributes(builder, 4);
        RenderChildTags(builder, 5, ChildContent);
        foreach (var toast in _shown)
        {
            builder.OpenElement(10, "div");
            builder.SetKey(toast);
            builder.AddAttribute(11, "class", "e-toast");
            if (!string.IsNullOrEmpty(toast.Title))
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "e-toast-title");
                builder.AddContent(14, toast.Title);
                builder.CloseElement();
            }
            if (toast.ContentTemplate != null) builder.AddContent(15, toast.ContentTemplate);
            else if (!string.IsNullOrEmpty(toast.Content))
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "e-toast-content");
                builder.AddContent(18, toast.Content);
                builder.CloseElement();
            }
            if (ShowCloseButton)
            {
                builder.OpenElement(19, "button");
                builder.AddAttribute(20, "type", "button");
                builder.AddAttribute(21, "class", "e-toast-close-icon");
                builder.AddAttribute(22, "aria-label", "close");
                builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _shown.Remove(toast)));
                builder.AddContent(24, "×");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

/// <summary>The corner of the toast it sits in: X Left, Center or Right; Y Top or Bottom.</summary>
public class ToastPosition : SfChildTag
{
    [Parameter] public string? X { get; set; }
    [Parameter] public string? Y { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is not SfToast toast) return;
        toast.X = X ?? "Right";
        toast.Y = Y ?? "Top";
    }
}

/// <summary>The template of the toasts of the toast it sits in.</summary>
public class ToastTemplates : SfChildTag
{
    [Parameter] public RenderFragment? Template { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfToast toast) toast.Template = Template;
    }
}

/// <summary>A message box of a severity.</summary>
public class SfMessage : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public MessageSeverity Severity { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", JoinClass("e-message e-" + Severity.ToString().ToLowerInvariant(), null));
        builder.AddAttribute(2, "role", Severity is MessageSeverity.Error or MessageSeverity.Warning ? "alert" : "status");
        AddAttributes(builder, 3);
        // Only the child content is drawn, with no severity icon, whereas the Syncfusion message
        // shows an icon for its severity by default.
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}
