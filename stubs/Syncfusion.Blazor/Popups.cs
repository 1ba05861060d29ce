// Stand-in for the Syncfusion.Blazor package, which no registry serves: the Popups namespace.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Popups;

public enum Position { TopLeft, TopCenter, TopRight, BottomLeft, BottomCenter, BottomRight, LeftCenter, RightCenter }

/// <summary>Raised before a dialog opens; Cancel keeps it closed, MaxHeight caps its height.</summary>
public class BeforeOpenEventArgs
{
    public bool Cancel { get; set; }
    public string MaxHeight { get; set; } = "90vh";
}

/// <summary>Raised after a dialog has opened.</summary>
public class OpenEventArgs
{
    public bool PreventFocus { get; set; }
}

/// <summary>Raised after a dialog has closed.</summary>
public class CloseEventArgs
{
}

/// <summary>
/// A dialog drawn over the page while shown. Visible (two-way) or ShowAsync/HideAsync open and close it;
/// the DialogTemplates tag gives its header, content and footer, DialogButtons its buttons.
/// </summary>
public class SfDialog : SfBaseComponent
{
    internal RenderFragment? HeaderTemplate;
    internal RenderFragment? ContentTemplate;
    internal RenderFragment? FooterTemplate;
    internal DialogEvents? Events;
    internal readonly List<DialogButton> Buttons = new();
    internal DialogPositionData? PositionData;

    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? CssClass { get; set; }
    /// <summary>
    /// AllowDragging, AllowResizing and EnableResize are accepted but do nothing in this stub,
    /// whereas Syncfusion lets the user drag the dialog by its header or resize it when they are
    /// set.
    /// </summary>
    [Parameter] public bool AllowDragging { get; set; }
    [Parameter] public bool AllowResizing { get; set; }
    [Parameter] public bool EnableResize { get; set; }
    [Parameter] public string? Header { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public string? ID { get; set; }
    [Parameter] public bool IsModal { get; set; }
    [Parameter] public bool ShowCloseIcon { get; set; }
    /// <summary>
    /// Target is ignored, so the dialog is always fixed to the browser window, whereas Syncfusion
    /// positions it within the element that Target selects.
    /// </summary>
    [Parameter] public string? Target { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public double ZIndex { get; set; } = 1000;

    private bool _shown;
    private bool? _lastVisible;
    private bool _openedPending;
    private string _maxHeight = "90vh";

    protected override async Task OnParametersSetAsync()
    {
        // The parameter opens or closes the dialog only when it changes, so ShowAsync and HideAsync
        // keep their effect while the caller passes the same value again.
        if (_lastVisible != Visible)
        {
            _lastVisible = Visible;
            if (Visible && !_shown) await OpenAsync(false);
            else if (!Visible && _shown) await CloseAsync(false);
        }
    }

    private async Task OpenAsync(bool report)
    {
        var args = new BeforeOpenEventArgs();
        if (Events != null) await Events.OnOpen.InvokeAsync(args);
        if (args.Cancel) return;
        _maxHeight = args.MaxHeight;
        _shown = true;
        _openedPending = true;
        if (report) await VisibleChanged.InvokeAsync(true);
        StateHasChanged();
    }

    private async Task CloseAsync(bool report)
    {
        _shown = false;
        if (report) await VisibleChanged.InvokeAsync(false);
        if (Events != null) await Events.Closed.InvokeAsync(new CloseEventArgs());
        StateHasChanged();
    }

    /// <summary>Opens the dialog.</summary>
    public Task ShowAsync() => _shown ? Task.CompletedTask : InvokeAsync(() => OpenAsync(true));
    // Callers pass whether the dialog should fill the screen (on mobile); the stand-in shows it in place either way.
    public Task ShowAsync(bool isFullScreen) => ShowAsync();

    /// <summary>Closes the dialog.</summary>
    public Task HideAsync() => _shown ? InvokeAsync(() => CloseAsync(true)) : Task.CompletedTask;

    /// <summary>Places the dialog again; the plain dialog is always centred, so it only redraws.</summary>
    public Task RefreshPositionAsync() => InvokeAsync(StateHasChanged);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_openedPending && _shown)
        {
            _openedPending = false;
            if (Events != null) await Events.Opened.InvokeAsync(new OpenEventArgs());
        }
    }

    private string Place()
    {
        var x = PositionData?.X?.ToLowerInvariant() ?? "center";
        var y = PositionData?.Y?.ToLowerInvariant() ?? "center";
        var horizontal = x == "left" ? "left:0;" : x == "right" ? "right:0;" : "left:50%;";
        var vertical = y == "top" ? "top:0;" : y == "bottom" ? "bottom:0;" : "top:50%;";
        var shift = $"transform:translate({(x == "center" ? "-50%" : "0")},{(y == "center" ? "-50%" : "0")});";
        return horizontal + vertical + shift;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var z = ZIndex.ToString(CultureInfo.InvariantCulture);
        if (_shown && IsModal)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "e-dlg-overlay");
            builder.AddAttribute(2, "style", $"position:fixed;inset:0;background:rgba(0,0,0,0.4);z-index:{z}");
            builder.CloseElement();
        }
        builder.OpenElement(3, "div");
        if (!string.IsNullOrEmpty(ID)) builder.AddAttribute(4, "id", ID);
        builder.AddAttribute(5, "class", JoinClass("e-dialog", CssClass));
        // No key handling is attached, so Escape does not close the dialog here, whereas
        // Syncfusion closes it on Escape by default.
        builder.AddAttribute(6, "role", "dialog");
        AddAttributes(builder, 7);
        builder.AddAttribute(8, "hidden", !_shown);
        builder.AddAttribute(9, "style", $"position:fixed;{Place()}z-index:{z};background:Canvas;color:CanvasText;border:1px solid GrayText;"
            + $"overflow:auto;max-width:100vw;max-height:{_maxHeight};width:{Width ?? "auto"};{(string.IsNullOrEmpty(Height) ? "" : "height:" + Height)}");
        if (_shown)
        {
            if (HeaderTemplate != null || !string.IsNullOrEmpty(Header) || ShowCloseIcon)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "e-dlg-header-content");
                builder.AddAttribute(12, "style", "display:flex;justify-content:space-between;gap:8px");
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "e-dlg-header");
                if (HeaderTemplate != null) builder.AddContent(15, HeaderTemplate);
                else builder.AddContent(16, Header);
                builder.CloseElement();
                if (ShowCloseIcon)
                {
                    builder.OpenElement(17, "button");
                    builder.AddAttribute(18, "type", "button");
                    builder.AddAttribute(19, "class", "e-dlg-closeicon-btn");
                    builder.AddAttribute(20, "aria-label", "close");
                    builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideAsync));
                    builder.AddContent(22, "×");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "e-dlg-content");
            builder.AddContent(25, ContentTemplate);
            builder.CloseElement();
        }
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "hidden", !_shown);
        RenderChildTags(builder, 28, ChildContent);
        builder.CloseElement();
        if (_shown && (FooterTemplate != null || Buttons.Count > 0))
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "e-footer-content");
            builder.AddContent(42, FooterTemplate);
            foreach (var button in Buttons)
            {
                builder.OpenElement(43, "button");
                builder.AddAttribute(44, "type", "button");
                builder.AddAttribute(45, "class", button.IsPrimary ? "e-btn e-primary" : "e-btn");
                builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => button.OnClick.InvokeAsync(e)));
                builder.AddContent(47, button.Content);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

/// <summary>The header, content and footer of the dialog it sits in.</summary>
public class DialogTemplates : SfChildTag
{
    [Parameter] public RenderFragment? Header { get; set; }
    [Parameter] public RenderFragment? Content { get; set; }
    [Parameter] public RenderFragment? FooterTemplate { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is not SfDialog dialog) return;
        dialog.HeaderTemplate = Header;
        dialog.ContentTemplate = Content;
        dialog.FooterTemplate = FooterTemplate;
    }

    protected override void Unregister(SfBaseComponent owner)
    {
        if (owner is not SfDialog dialog) return;
        dialog.HeaderTemplate = dialog.ContentTemplate = dialog.FooterTemplate = null;
    }
}

/// <summary>The events of the dialog it sits in.</summary>
public class DialogEvents : SfChildTag
{
    [Parameter] public EventCallback<CloseEventArgs> Closed { get; set; }
    [Parameter] public EventCallback<BeforeOpenEventArgs> OnOpen { get; set; }
    [Parameter] public EventCallback<OpenEventArgs> Opened { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfDialog dialog) dialog.Events = this;
    }

    protected override void Unregister(SfBaseComponent owner)
    {
        if (owner is SfDialog dialog && dialog.Events == this) dialog.Events = null;
    }
}

/// <summary>Holds the DialogButton tags of a dialog.</summary>
public class DialogButtons : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>A button in the dialog's footer.</summary>
public class DialogButton : SfChildTag
{
    [Parameter] public string? Content { get; set; }
    [Parameter] public bool IsPrimary { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfDialog dialog && !dialog.Buttons.Contains(this)) dialog.Buttons.Add(this);
    }

    protected override void Unregister(SfBaseComponent owner) => (owner as SfDialog)?.Buttons.Remove(this);
}

/// <summary>Where the dialog it sits in is placed: X left, center or right; Y top, center or bottom.</summary>
public class DialogPositionData : SfChildTag
{
    [Parameter] public string? X { get; set; }
    [Parameter] public string? Y { get; set; }

    protected override void Register(SfBaseComponent owner)
    {
        if (owner is SfDialog dialog) dialog.PositionData = this;
    }
}

/// <summary>Shows Content as the tooltip of what it wraps.</summary>
public class SfTooltip : SfBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Content { get; set; }
    /// <summary>
    /// Position is ignored and Content becomes the browser's native title tip, whereas Syncfusion
    /// draws its own tooltip popup on the side that Position names.
    /// </summary>
    [Parameter] public Position Position { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", JoinClass("e-tooltip", null));
        builder.AddAttribute(2, "title", Content);
        AddAttributes(builder, 3);
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}
