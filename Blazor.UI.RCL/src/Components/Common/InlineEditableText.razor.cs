/*
 * Shows a piece of text that turns into an editor when clicked: it displays Value, or Placeholder
 * when Value is blank, and on click swaps in a Syncfusion text box with save and cancel buttons.
 * StartEdit copies Value into a private buffer, and typing changes only that buffer. SaveEdit
 * passes the buffer to OnSave, while CancelEdit throws it away. The component never assigns Value
 * itself, so the shown text changes only when the parent supplies a new Value. Mouse-over and
 * mouse-out events toggle a hover flag, and the flag decides whether a small edit icon appears
 * next to the text.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Components.Common {
    public class InlineEditableText : ApplicationComponentBase {
        [Parameter] public string Value { get; set; }
        [Parameter] public string Placeholder { get; set; } = "";
        [Parameter] public EventCallback<string> OnSave { get; set; }
        [Parameter] public string Width { get; set; } = "200px";
        [Parameter] public string TextClass { get; set; } = "";

        /// <summary>
        /// Switches rendering between the read-only label and the editor panel.
        /// </summary>
        private bool IsEditing { get; set; }
        private bool isHovered { get; set; }
        /// <summary>
        /// Holds the text being edited, kept apart from Value so cancelling leaves the parameter
        /// untouched.
        /// </summary>
        private string editValue = "";

        [Inject] private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "inline-editable-text relative");
            // The hover flag matters only in the read-only branch, where it adds the edit icon.
            builder.AddAttribute(2, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => { isHovered = true; }));
            builder.AddAttribute(3, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => { isHovered = false; }));

            if (IsEditing) {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "relative z-50 inline-flex flex-wrap items-center gap-2 rounded-2xl border border-slate-200 bg-white/95 p-2 shadow-xl backdrop-blur dark:border-slate-700 dark:bg-slate-900/95");
                // Stops clicks on the text box and buttons from reaching click handlers on any
                // enclosing element.
                builder.AddEventStopPropagationAttribute(6, "onclick", true);

                builder.OpenComponent<SfTextBox>(7);
                builder.AddComponentParameter(8, "CssClass", "am-select-control am-select-control--compact");
                builder.AddComponentParameter(9, "Placeholder", Placeholder);
                builder.AddComponentParameter(10, "Width", Width);
                builder.AddComponentParameter(11, "Value", editValue);
                // Each keystroke commit updates only the buffer, so nothing reaches the parent
                // until save.
                builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, (string newValue) => { editValue = newValue; }));
                // Gives the text box the expression for the bound field, alongside Value and
                // ValueChanged.
                builder.AddComponentParameter(13, "ValueExpression", (Expression<Func<string>>)(() => editValue));
                builder.CloseComponent();
                builder.AddMarkupContent(14, "\n            ");

                builder.OpenComponent<SfButton>(15);
                builder.AddComponentParameter(16, "IconCss", "e-icons e-check");
                builder.AddComponentParameter(17, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--primary");
                // Save hands the current buffer to the parent through OnSave.
                builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEdit));
                builder.AddComponentParameter(19, "aria-label", localizer["Save"]);
                builder.CloseComponent();
                builder.AddMarkupContent(20, "\n            ");

                builder.OpenComponent<SfButton>(21);
                builder.AddComponentParameter(22, "IconCss", "e-icons e-close");
                builder.AddComponentParameter(23, "CssClass", "am-action-btn am-action-btn--icon");
                builder.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
                builder.AddComponentParameter(25, "aria-label", localizer["Cancel"]);
                builder.CloseComponent();

                builder.CloseElement();
            } else {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "inline-flex min-h-[1.7rem] cursor-pointer items-center gap-1 rounded-lg px-1.5 py-0.5 transition-colors hover:bg-transparent dark:hover:bg-transparent");
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartEdit));

                builder.OpenElement(29, "span");
                builder.AddAttribute(30, "class", TextClass);
                // Whitespace-only text counts as empty, so a Value of "   " shows Placeholder
                // instead.
                builder.AddContent(31, string.IsNullOrWhiteSpace(Value) ? Placeholder : Value);
                builder.CloseElement();

                if (isHovered) {
                    builder.AddMarkupContent(32, "<span class=\"e-icons e-edit text-[10px] text-slate-300\"></span>");
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Reloads the buffer from Value on every open, so earlier unsaved typing never carries
        /// over.
        /// </summary>
        private void StartEdit() {
            // A null Value becomes an empty string, so the text box starts blank rather than null.
            editValue = Value ?? "";
            IsEditing = true;
        }

        private async Task SaveEdit() {
            // Editing is switched off before awaiting OnSave, so the panel closes even if the
            // callback throws.
            IsEditing = false;
            // With no OnSave handler the edited text is dropped and the label keeps showing the
            // old Value.
            if (OnSave.HasDelegate) {
                await OnSave.InvokeAsync(editValue);
            }
        }

        private void CancelEdit() {
            IsEditing = false;
            // Discards unsaved typing by resetting the buffer to the current Value.
            editValue = Value ?? "";
        }
    }
}
