/*
 * Shows a string value as clickable text and, in edit mode, a Syncfusion drop-down list of
 * AvailableOptions with save and cancel buttons. Editing works on a private copy, editValue, which
 * the drop-down updates through two-way binding. SaveEdit hands that copy to OnSave, and
 * CancelEdit reseeds it from Value. Filtering in the list is turned off when the injected platform
 * service reports a mobile platform; that check runs once, during initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Common
{
    /// <summary>
    /// Inline-editable dropdown component for text values.
    /// Displays text as a cell with an edit button that opens a dropdown.
    /// </summary>
    public class InlineEditableDropdown : ApplicationComponentBase
    {
        [Parameter] public string Value { get; set; }
        /// <summary>
        /// Passed straight to the drop-down as its DataSource; the default empty list gives an
        /// editor with nothing to choose.
        /// </summary>
        [Parameter] public List<string> AvailableOptions { get; set; } = [];
        /// <summary>
        /// Also shown in read mode whenever Value is null, empty or whitespace.
        /// </summary>
        [Parameter] public string Placeholder { get; set; } = "Select...";
        [Parameter] public string Width { get; set; } = "200px";
        [Parameter] public string TextClass { get; set; } = "";
        /// <summary>
        /// Receives editValue when Save is pressed. If the user saves without picking anything,
        /// that is Value, or "" when Value was null.
        /// </summary>
        [Parameter] public EventCallback<string> OnSave { get; set; }

        private bool IsEditing { get; set; }
        private bool isHovered { get; set; }

        private string editValue = "";

        [Inject] private IPlatformDetectionService PlatformDetectionService { get; set; }
        [Inject] private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; }

        /// <summary>
        /// Stays false until OnInitializedAsync finishes, so any render before that treats the
        /// platform as non-mobile and allows filtering.
        /// </summary>
        private bool _isMobilePlatform;
        private bool AllowMobileSafeFiltering => !_isMobilePlatform;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "inline-editable-dropdown relative");
            builder.AddAttribute(2, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => isHovered = true));
            builder.AddAttribute(3, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => isHovered = false));

            if (IsEditing)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "relative z-50 inline-flex flex-wrap items-center gap-2 rounded-2xl border border-slate-200 bg-white/95 p-2 shadow-xl backdrop-blur dark:border-slate-700 dark:bg-slate-900/95");
                builder.AddEventStopPropagationAttribute(6, "onclick", true);

                builder.OpenComponent<SfDropDownList<string, string>>(7);
                builder.AddComponentParameter(8, "DataSource", (IEnumerable<string>)AvailableOptions);
                builder.AddComponentParameter(9, "Width", Width);
                builder.AddComponentParameter(10, "CssClass", "am-select-control am-select-control--compact");
                builder.AddComponentParameter(11, "Placeholder", Placeholder);
                builder.AddComponentParameter(12, "AllowFiltering", AllowMobileSafeFiltering);
                builder.AddComponentParameter(13, "Value", editValue);
                // ValueChanged together with the ValueExpression on the next line is the manual
                // form of two-way binding; it writes each selection into editValue and rerenders
                // this component.
                builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => editValue = value));
                builder.AddComponentParameter(15, "ValueExpression", (Expression<Func<string>>)(() => editValue));
                builder.CloseComponent();

                builder.AddMarkupContent(16, "\n            ");

                builder.OpenComponent<SfButton>(17);
                builder.AddComponentParameter(18, "IconCss", "e-icons e-check");
                builder.AddComponentParameter(19, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--primary");
                builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEdit));
                // The buttons show only icons, so a localized aria-label gives them an accessible
                // name.
                builder.AddComponentParameter(21, "aria-label", localizer["Save"]);
                builder.CloseComponent();

                builder.AddMarkupContent(22, "\n            ");

                builder.OpenComponent<SfButton>(23);
                builder.AddComponentParameter(24, "IconCss", "e-icons e-close");
                builder.AddComponentParameter(25, "CssClass", "am-action-btn am-action-btn--icon");
                builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
                builder.AddComponentParameter(27, "aria-label", localizer["Cancel"]);
                builder.CloseComponent();

                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "inline-flex min-h-[1.7rem] cursor-pointer items-center gap-1 rounded-lg px-1.5 py-0.5 transition-colors hover:bg-transparent dark:hover:bg-transparent");
                builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartEdit));

                builder.OpenElement(31, "span");
                builder.AddAttribute(32, "class", TextClass);
                builder.AddContent(33, string.IsNullOrWhiteSpace(Value) ? Placeholder : Value);
                builder.CloseElement();

                if (isHovered)
                {
                    builder.AddMarkupContent(34, "<span class=\"e-icons e-edit text-[10px] text-slate-300\"></span>");
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // Awaited once per component instance; Blazor rerenders after this task completes,
            // which applies the filtering setting.
            _isMobilePlatform = await PlatformDetectionService.IsMobilePlatformAsync();
        }

        private void StartEdit()
        {
            // A null Value is turned into "", so the drop-down is never given a null starting
            // value.
            editValue = Value ?? "";
            IsEditing = true;
        }

        private async Task SaveEdit()
        {
            // Edit mode ends before the parent is notified. Without a handler the choice is
            // discarded and Value is displayed unchanged.
            IsEditing = false;
            if (OnSave.HasDelegate)
            {
                await OnSave.InvokeAsync(editValue);
            }
        }

        private void CancelEdit()
        {
            IsEditing = false;
            // Discards the selection by reloading the working copy from the current parameter.
            editValue = Value ?? "";
        }
    }
}
