/*
 * Shows a modal yes/no confirmation with Syncfusion SfDialog. Visibility is private state, and the
 * dialog opens only when the parent calls Show. The header, content and footer each come from a
 * separate fragment method. The title and button labels fall back to localized defaults when the
 * matching parameter is null, empty or whitespace. The header close button and the cancel button
 * report false through OnClose, the confirm button reports true, and each hides the dialog and
 * re-renders before notifying the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Popups;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.LocalizationResources;

namespace Blazor.UI.RCL.Components.Common;

/// <summary>
/// Used through a component reference: the parent calls Show and receives the answer through
/// OnClose, since no Visible parameter is exposed.
/// </summary>
public class DialogYesNo : ApplicationComponentBase
{
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; }

    /// <summary>
    /// Forwarded unchanged to SfDialog's Target, the element the modal is placed within.
    /// </summary>
    [Parameter]
    public string Target { get; set; } = string.Empty;

    [Parameter]
    public EventCallback<bool> OnClose { get; set; }

    [Parameter]
    public string Title { get; set; }

    [Parameter]
    public string Content { get; set; } = string.Empty;

    [Parameter]
    public string ConfirmText { get; set; }

    [Parameter]
    public string CancelText { get; set; }

    /// <summary>
    /// Not a parameter, so only Show, Cancel, HandleSaveClick and the VisibleChanged callback
    /// change it. A close reported only through VisibleChanged does not raise OnClose.
    /// </summary>
    private bool IsDialogVisible { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Target", Target);
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "AllowDragging", false);
        builder.AddComponentParameter(4, "AllowResizing", false);
        // The built-in close icon is off because BuildHeader supplies its own close button wired
        // to Cancel, which makes closing from the header report false.
        builder.AddComponentParameter(5, "ShowCloseIcon", false);
        builder.AddComponentParameter(6, "Width", "440px");
        builder.AddComponentParameter(7, "CssClass", "am-dialog am-yesno-dialog");
        builder.AddComponentParameter(8, "aria-label", "confirm or cancel action");
        builder.AddComponentParameter(9, "role", "dialog");
        builder.AddComponentParameter(10, "Visible", IsDialogVisible);
        builder.AddComponentParameter(11, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value =>
        {
            IsDialogVisible = value;
        }));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogEvents>(13);
            // Setting MaxHeight to 100% lets tall content use the full height of the target.
            dialog.AddComponentParameter(14, "OnOpen", EventCallback.Factory.Create<BeforeOpenEventArgs>(this, args =>
            {
                args.MaxHeight = "100%";
            }));
            dialog.AddComponentParameter(15, "Opened", EventCallback.Factory.Create<OpenEventArgs>(this, args =>
            {
                // Stops SfDialog from moving focus into the dialog once it has opened.
                args.PreventFocus = true;
            }));
            dialog.CloseComponent();

            dialog.OpenComponent<DialogPositionData>(17);
            dialog.AddComponentParameter(18, "X", "center");
            dialog.AddComponentParameter(19, "Y", "center");
            dialog.CloseComponent();

            dialog.OpenComponent<DialogTemplates>(21);
            // Each template fragment receives its own builder, so the sequence numbers inside
            // BuildHeader, BuildContent and BuildFooter only need to stay stable within each
            // method.
            dialog.AddAttribute(22, "Header", (RenderFragment)BuildHeader);
            dialog.AddAttribute(37, "Content", (RenderFragment)BuildContent);
            dialog.AddAttribute(45, "FooterTemplate", (RenderFragment)BuildFooter);
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder header)
    {
        header.OpenElement(23, "div");
        header.AddAttribute(24, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
        header.OpenElement(25, "div");
        header.AddAttribute(26, "class", "min-w-0");
        header.OpenElement(27, "h2");
        header.AddAttribute(28, "class", "am-dialog-title mb-0");
        header.AddContent(29, GetDialogTitle());
        header.CloseElement();
        header.CloseElement();
        header.OpenElement(31, "button");
        header.AddAttribute(32, "type", "button");
        header.AddAttribute(33, "class", "am-popup-shell__close");
        header.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        // The localized aria-label gives the icon-only button an accessible name.
        header.AddAttribute(35, "aria-label", localizer["Close"].Value);
        header.AddMarkupContent(36, "<span class=\"e-icons e-close\" aria-hidden=\"true\"></span>");
        header.CloseElement();
        header.CloseElement();
    }

    private void BuildContent(RenderTreeBuilder content)
    {
        content.OpenElement(38, "div");
        content.AddAttribute(39, "class", "am-dialog-form");
        content.OpenElement(40, "section");
        content.AddAttribute(41, "class", "am-card am-card--soft p-4");
        content.OpenElement(42, "p");
        content.AddAttribute(43, "class", "mb-0 whitespace-pre-line text-sm leading-6 text-slate-700 dark:text-slate-200");
        // Content is added as text, not markup, and the paragraph's pre-line whitespace keeps its
        // line breaks, so multi-line messages display as written.
        content.AddContent(44, Content);
        content.CloseElement();
        content.CloseElement();
        content.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder footer)
    {
        footer.OpenElement(46, "div");
        footer.AddAttribute(47, "class", "flex flex-wrap justify-end gap-2");
        footer.OpenElement(48, "button");
        footer.AddAttribute(49, "type", "button");
        footer.AddAttribute(50, "class", "am-btn-secondary rounded-xl px-4 py-2 text-sm font-medium");
        footer.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        footer.AddContent(52, GetCancelText());
        footer.CloseElement();
        footer.OpenElement(54, "button");
        footer.AddAttribute(55, "type", "button");
        footer.AddAttribute(56, "class", "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium");
        // The confirm button is the only path that reports true.
        footer.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSaveClick));
        footer.AddContent(58, GetConfirmText());
        footer.CloseElement();
        footer.CloseElement();
    }

    /// <summary>
    /// Shows the dialog.
    /// </summary>
    public async Task Show()
    {
        // Sets the flag and renders through InvokeAsync, so Show also works when called from code
        // outside the renderer's dispatcher. OnClose is not raised here.
        IsDialogVisible = true;
        await InvokeAsync(StateHasChanged);
    }

    private string GetDialogTitle()
    {
        if (!string.IsNullOrWhiteSpace(Title))
            return Title;

        // Without a Title, the localized delete-confirmation header is shown, so dialogs used for
        // other actions need to pass one.
        return localizer["DeleteConfirmHeader"];
    }

    private string GetConfirmText()
    {
        if (!string.IsNullOrWhiteSpace(ConfirmText))
            return ConfirmText;

        return localizer["Yes"];
    }

    private string GetCancelText()
    {
        if (!string.IsNullOrWhiteSpace(CancelText))
            return CancelText;

        return localizer["No"];
    }

    private async Task Cancel()
    {
        // Hides the dialog and re-renders first, then awaits OnClose(false), so the parent's
        // handler runs after the close has been requested.
        IsDialogVisible = false;
        await InvokeAsync(StateHasChanged);
        await OnClose.InvokeAsync(false);
    }

    private async Task HandleSaveClick()
    {
        // Follows the same order as Cancel but reports true.
        IsDialogVisible = false;
        await InvokeAsync(StateHasChanged);
        await OnClose.InvokeAsync(true);
    }
}
