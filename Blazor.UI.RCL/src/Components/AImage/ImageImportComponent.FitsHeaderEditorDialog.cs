/*
 * Builds the header and body of the dialog that edits FITS headers for the image held in
 * _selectedImageForHeaderEdit, and provides small setters for the editor and preview visibility
 * flags. The header shows a localized title. When an image is selected, it also shows the file
 * name with a copy button, the matching scheduled target if one is found, and a close button. The
 * body hosts a FitsHeaderEditor for the same image. That editor reports saved headers back through
 * HandleHeadersSaved. Both fragments read the selected image only when the dialog renders them, so
 * changing that field before a render changes what appears.
 */
using Syncfusion.Blazor.Popups;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using Blazor.UI.RCL.LocalizationResources;

namespace Blazor.UI.RCL.Components.AImage;

public partial class ImageImportComponent : ApplicationComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Supplies the dialog title and the suggested-target label; the copy and close button texts
    /// are literal strings.
    /// </summary>
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;
    [Inject] private ReviewImportStatusService ReviewImportStatusService { get; set; } = default!;

    /// <summary>
    /// Only assigns the field and makes no StateHasChanged call of its own.
    /// </summary>
    private void SetShowFitsHeaderEditor(bool value)
    {
        _showFitsHeaderEditor = value;
    }

    /// <summary>
    /// Emits a DialogTemplates component with two RenderFragment attributes, Header and Content.
    /// The lambdas capture this, so the state they read is taken at render time, not when this
    /// method runs.
    /// </summary>
    private void RenderFitsHeaderEditorDialogTemplates(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<DialogTemplates>(4383);
        __builder.AddAttribute(4384, "Header", (RenderFragment)(__builder3 =>
        {
            __builder3.OpenElement(4385, "div");
            __builder3.AddAttribute(4386, "class", "am-settings-dialog__header flex items-center justify-between gap-4");

            __builder3.OpenElement(4387, "div");
            __builder3.AddAttribute(4388, "class", "min-w-0");
            __builder3.OpenElement(4389, "h2");
            __builder3.AddAttribute(4390, "class", "am-dialog-title am-settings-dialog__title mb-0");
            __builder3.AddContent(4391, (string)localizer["FitsHeadersDialogTitle"]);
            __builder3.CloseElement();

            // With no image selected, the header shows just the title and the close button.
            if (_selectedImageForHeaderEdit is not null)
            {
                __builder3.OpenElement(4392, "div");
                __builder3.AddAttribute(4393, "class", "mt-1 flex items-center gap-2 text-xs text-slate-500 dark:text-slate-400");

                __builder3.OpenElement(4394, "span");
                __builder3.AddAttribute(4395, "class", "truncate");
                // The title attribute repeats the name so the full text can still be seen on hover
                // when the truncate class cuts it off.
                __builder3.AddAttribute(4396, "title", _selectedImageForHeaderEdit.FileName);
                __builder3.AddContent(4397, _selectedImageForHeaderEdit.FileName);
                __builder3.CloseElement();

                __builder3.AddMarkupContent(4398, "\r\n                            ");

                __builder3.OpenElement(4399, "button");
                __builder3.AddAttribute(4400, "type", "button");
                __builder3.AddAttribute(4401, "class", "inline-flex h-7 w-7 shrink-0 items-center justify-center rounded-full border border-slate-200 bg-white/90 text-slate-600 transition hover:border-sky-300 hover:bg-sky-50 hover:text-sky-700 dark:border-slate-700 dark:bg-slate-900 dark:text-slate-300 dark:hover:border-sky-500/30 dark:hover:bg-sky-500/10 dark:hover:text-sky-200");
                __builder3.AddAttribute(4402, "title", "Copy filename");
                // Creating the callback with this as receiver makes Blazor re-render this
                // component after CopyFitsHeaderEditorFileNameAsync finishes.
                __builder3.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(4403, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Func<Task>(CopyFitsHeaderEditorFileNameAsync)));
                __builder3.AddMarkupContent(4404, "<i class=\"e-icons e-copy text-[11px]\" aria-hidden=\"true\"></i>");
                __builder3.CloseElement();

                // The scheduled target suggested for the image being edited, so a changed OBJECT
                // header can be checked against it.
                if (_selectedImageForHeaderEdit.TargetSuggestion?.Id != null && _scheduledTargets.FirstOrDefault(MatchesHeaderEditTarget) is { } suggestedTarget)
                {
                    // Reached only when the suggestion exists, has a non-null Id, and at least one
                    // scheduled target passes MatchesHeaderEditTarget. FirstOrDefault takes the
                    // first such target, and the is { } pattern skips a null result.
                    __builder3.OpenElement(4419, "span");
                    __builder3.AddAttribute(4420, "class", "fits-header-editor-dialog__target truncate");
                    __builder3.AddContent(4421, $"{localizer["SuggestedTarget"].Value}: {suggestedTarget.Name}");
                    __builder3.CloseElement();
                }
                // Closes the file-name row opened inside the null check, so open and close stay
                // balanced whether or not an image is selected.
                __builder3.CloseElement();
            }

            // Closes the min-w-0 wrapper that holds the title and the file-name row.
            __builder3.CloseElement();

            __builder3.AddMarkupContent(4405, "\r\n                ");

            __builder3.OpenElement(4406, "button");
            __builder3.AddAttribute(4407, "type", "button");
            __builder3.AddAttribute(4408, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
            // Dismissing goes through CloseFitsHeaderEditorAsync rather than
            // SetShowFitsHeaderEditor.
            __builder3.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(4409, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Func<Task>(CloseFitsHeaderEditorAsync)));
            __builder3.AddMarkupContent(4410, "\r\n                    Close\r\n                ");
            __builder3.CloseElement();

            __builder3.CloseElement();
        }));
        __builder.AddAttribute(4411, "Content", (RenderFragment)(__builder3 =>
        {
            __builder3.OpenElement(4412, "div");
            __builder3.AddAttribute(4413, "class", "h-full overflow-hidden x-dialog-form am-dialog-form fits-header-editor-dialog__content");
            // Without a selected image the body is an empty container and no editor is created.
            if (_selectedImageForHeaderEdit is not null)
            {
                __builder3.OpenComponent<FitsHeaderEditor>(4414);
                __builder3.AddComponentParameter(4415, "FilePath", (System.String)(_selectedImageForHeaderEdit.FilePath));
                __builder3.AddComponentParameter(4416, "FileName", (System.String)(_selectedImageForHeaderEdit.FileName));
                // GetFileSize is evaluated on every render of this fragment, and its nullable
                // result is passed through unchanged.
                __builder3.AddComponentParameter(4417, "FileSize", (System.Int64?)(GetFileSize(_selectedImageForHeaderEdit.FilePath)));
                // The editor hands the saved headers back as a string-to-string dictionary, and
                // HandleHeadersSaved receives it on this component.
                __builder3.AddComponentParameter(4418, "OnHeadersSaved", (Microsoft.AspNetCore.Components.EventCallback<Dictionary<string, string>>)(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Dictionary<string, string>>(this, new Func<Dictionary<string, string>, Task>(HandleHeadersSaved))));
                __builder3.CloseComponent();
            }
            __builder3.CloseElement();
        }));
        // Pairs with the OpenComponent call for DialogTemplates at the top of the method.
        __builder.CloseComponent();
    }

    /// <summary>
    /// Assigns the preview dialog flag directly, in the same way as the header editor setter above.
    /// </summary>
    private void SetImagePreviewDialogVisible(bool value)
    {
        ImagePreviewDialogVisible = value;
    }
}
