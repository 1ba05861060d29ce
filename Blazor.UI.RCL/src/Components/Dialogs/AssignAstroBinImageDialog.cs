/*
 * A modal dialog, rendered through Syncfusion's SfDialog, that collects an image URL or id and
 * passes the trimmed value to the parent through OnAssign. A caller opens it with Show(), which
 * clears the earlier input, error and loading state before making it visible. Assign validates the
 * input, shows a spinner and disables Save, then awaits the parent's callback. On success the
 * dialog closes; if the callback throws, the exception message is shown and the form stays open
 * for another try. The header, content and footer are separate render methods that read the same
 * private fields, so any change to those fields shows up in all three on the next render.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Dialogs
{
    public class AssignAstroBinImageDialog : ApplicationComponentBase
    {
        /// <summary>
        /// Supplies every visible label, and the validation and error prefixes, from the shared
        /// application resource set.
        /// </summary>
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        private bool IsVisible;
        private string AstroBinImageId = "";
        private string ErrorMessage = "";
        private bool IsLoading;
        /// <summary>
        /// Set by the reference capture in BuildRenderTree once the SfDialog instance exists; it
        /// stays null before the first render.
        /// </summary>
        private SfDialog? Dialog;

        [Parameter]
        public EventCallback<string> OnAssign { get; set; }

        [Parameter]
        public string DialogTarget { get; set; } = "body";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are constant literals per fragment so Blazor's diffing can match
            // frames between renders; each nested RenderFragment restarts its own numbering at 0.
            builder.OpenComponent<SfDialog>(0);
            builder.AddComponentParameter(1, "Width", "560px");
            builder.AddComponentParameter(2, "IsModal", true);
            builder.AddComponentParameter(3, "ShowCloseIcon", false);
            builder.AddComponentParameter(4, "CssClass", "x-form-dialog am-dialog am-settings-dialog");
            builder.AddComponentParameter(5, "Target", DialogTarget);
            builder.AddComponentParameter(6, "Visible", IsVisible);
            // Keeps IsVisible in step when SfDialog changes its own visibility, so the Visible
            // value passed on the next render does not undo that change.
            builder.AddComponentParameter(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => IsVisible = value));
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(templates =>
            {
                templates.OpenComponent<DialogTemplates>(0);
                // The three template slots are filled by method-group fragments, so they re-run
                // against the current field values whenever the dialog re-renders.
                templates.AddComponentParameter(1, "Header", (RenderFragment)BuildHeader);
                templates.AddComponentParameter(2, "Content", (RenderFragment)BuildContent);
                templates.AddComponentParameter(3, "FooterTemplate", (RenderFragment)BuildFooter);
                templates.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(9, value => Dialog = (SfDialog)value);
            builder.CloseComponent();
        }

        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "am-settings-dialog__header flex items-center justify-between gap-4");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "min-w-0");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "am-dialog-title am-settings-dialog__title mb-0");
            builder.AddContent(6, localizer["AssignAstroBinImage"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
            // Both this header button and the footer Cancel button call the same Cancel method,
            // which only hides the dialog and leaves the typed value in place until the next
            // Show().
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddContent(11, "Close");
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-1 x-dialog-form am-dialog-form");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "x-form-section");
            builder.OpenElement(4, "h6");
            builder.AddAttribute(5, "class", "x-form-section-title");
            builder.OpenElement(6, "span");
            builder.AddContent(7, localizer["AssignAstroBinImage"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "form-row mb-0");
            builder.OpenElement(10, "label");
            builder.AddAttribute(11, "class", "am-dialog-label");
            builder.AddContent(12, localizer["AstroBinImageUrlOrId"].Value);
            builder.CloseElement();

            builder.OpenComponent<SfTextBox>(13);
            builder.AddComponentParameter(14, "Placeholder", localizer["AstroBinImageUrlOrId"].Value);
            builder.AddComponentParameter(15, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog w-full");
            // Value, ValueChanged and ValueExpression together form the two-way binding that input
            // components expect: typed text is written back to AstroBinImageId, and the expression
            // identifies which field is bound.
            builder.AddComponentParameter(16, "Value", AstroBinImageId);
            builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => AstroBinImageId = value));
            builder.AddComponentParameter(18, "ValueExpression", (Expression<Func<string>>)(() => AstroBinImageId));
            builder.CloseComponent();

            builder.OpenElement(19, "p");
            builder.AddAttribute(20, "class", "mt-2 text-xs text-slate-500 dark:text-slate-400");
            builder.AddContent(21, localizer["AstroBinImageExample"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The error block and the loading block have fixed sequence numbers, so either can
            // appear or disappear without disturbing how the surrounding frames are matched.
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "rounded-2xl border border-rose-200 bg-rose-50 p-4 text-rose-700 dark:border-rose-900/60 dark:bg-rose-950/20 dark:text-rose-300");
                builder.OpenElement(24, "p");
                builder.AddAttribute(25, "class", "text-sm");
                builder.AddContent(26, ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }

            if (IsLoading)
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "rounded-2xl border border-slate-200 bg-slate-50 p-4 dark:border-slate-800 dark:bg-slate-900/40");
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "flex items-center justify-center gap-3 py-2 text-sm text-slate-600 dark:text-slate-300");
                builder.AddMarkupContent(31, "<div class=\"spinner spinner-lg\"></div>");
                builder.OpenElement(32, "span");
                builder.AddContent(33, localizer["FetchingAndCachingImage"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex w-full items-center justify-end gap-2");

            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "am-btn-secondary rounded-xl px-4 py-2 text-sm font-medium");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddContent(6, localizer["Cancel"].Value);
            builder.CloseElement();

            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "am-primary-btn inline-flex items-center gap-2 rounded-xl px-4 py-2 text-sm font-medium");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Assign));
            // Disabling Save while IsLoading is true stops a second click from invoking OnAssign
            // again while the first call is still awaited.
            builder.AddAttribute(11, "disabled", IsLoading);
            builder.AddMarkupContent(12, "<i class=\"e-icons e-check text-sm\" aria-hidden=\"true\"></i>");
            builder.AddContent(13, localizer["Save"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Public entry point for callers holding a reference to this component; StateHasChanged is
        /// needed because this call does not come from one of the component's own event handlers.
        /// </summary>
        public void Show()
        {
            AstroBinImageId = "";
            ErrorMessage = "";
            IsLoading = false;
            IsVisible = true;
            StateHasChanged();
        }

        private void Cancel()
        {
            IsVisible = false;
        }

        private async Task Assign()
        {
            // Whitespace-only input such as "   " counts as empty here, sets the localized prompt
            // and returns before any loading state is set.
            if (string.IsNullOrWhiteSpace(AstroBinImageId))
            {
                ErrorMessage = localizer["PleaseEnterAstroBinImageId"];
                return;
            }

            IsLoading = true;
            ErrorMessage = "";
            // Renders the spinner and the disabled Save button before the await, so they appear
            // while the parent's callback is still running.
            StateHasChanged();

            try
            {
                // Surrounding whitespace is trimmed before handing the value over; for example "
                // 12345 " reaches the parent as "12345". Exceptions from the callback surface here
                // and are caught below.
                await OnAssign.InvokeAsync(AstroBinImageId.Trim());
                // IsLoading is left true after success; the next Show() resets it before the
                // dialog reappears.
                IsVisible = false;
            }
            catch (Exception ex)
            {
                // Builds text such as "<localized Error>: <exception message>" and clears
                // IsLoading, so the spinner disappears and Save can be pressed again.
                ErrorMessage = $"{localizer["Error"]}: {ex.Message}";
                IsLoading = false;
            }
        }
    }
}
