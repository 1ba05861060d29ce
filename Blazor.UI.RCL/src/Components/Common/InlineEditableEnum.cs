/*
 * Edits an enum value inline. Read mode shows the member name as a badge, styled by
 * GetBadgeClassFunc or a grey default. Edit mode shows a drop-down of AvailableValues with save
 * and cancel buttons. The working copy, editValue, is seeded in OnParametersSet whenever the
 * component is not editing and again in StartEdit, so a parent rerender during editing does not
 * overwrite the user's pick. Save passes the pick to OnSave; cancel discards it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// Inline-editable enum component with Syncfusion SfDropDownList.
    /// Displays enum as a colored badge that becomes a dropdown on edit click.
    /// </summary>
    /// <typeparam name="TEnum">The enum type.</typeparam>
    public class InlineEditableEnum<TEnum> : ApplicationComponentBase where TEnum : struct, Enum
    {
        /// <summary>
        /// Shown with Enum.ToString, so an undefined numeric value appears as its number, for
        /// example "7".
        /// </summary>
        [Parameter] public TEnum Value { get; set; }
        /// <summary>
        /// Defaults to every defined member of TEnum, built separately for each instance. Passing a
        /// narrower list limits only what can be picked, not what Value may hold.
        /// </summary>
        [Parameter] public List<TEnum> AvailableValues { get; set; } = Enum.GetValues<TEnum>().ToList();
        /// <summary>
        /// Called with the saved Value, not the pending selection, so the badge reflects what the
        /// parent holds.
        /// </summary>
        [Parameter] public Func<TEnum, string> GetBadgeClassFunc { get; set; }
        [Parameter] public string Placeholder { get; set; } = "Select...";
        [Parameter] public string Width { get; set; } = "150px";
        /// <summary>
        /// Replaces the whole class string of the read-mode container; it is not appended to a
        /// default.
        /// </summary>
        [Parameter] public string ContainerClass { get; set; } = "inline-flex min-h-[1.7rem] items-center gap-1 cursor-pointer rounded-lg px-1.5 py-0.5 transition-colors hover:bg-transparent dark:hover:bg-transparent";
        [Parameter] public EventCallback<TEnum> OnSave { get; set; }
        
        private bool IsEditing { get; set; }
        private bool isHovered { get; set; }

        [Inject] private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; }

        /// <summary>
        /// Holds default(TEnum) until OnParametersSet first copies Value into it.
        /// </summary>
        private TEnum editValue;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "inline-editable-enum relative");
            builder.AddAttribute(2, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => isHovered = true));
            builder.AddAttribute(3, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => isHovered = false));

            if (IsEditing)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "relative z-50 inline-flex flex-wrap items-center gap-2 rounded-2xl border border-slate-200 bg-white/95 p-2 shadow-xl backdrop-blur dark:border-slate-700 dark:bg-slate-900/95");
                builder.AddEventStopPropagationAttribute(6, "onclick", true);

                // Both type arguments are TEnum, so each enum member serves as its own value and
                // its own displayed text.
                builder.OpenComponent<SfDropDownList<TEnum, TEnum>>(7);
                builder.AddComponentParameter(8, "DataSource", (IEnumerable<TEnum>)AvailableValues);
                builder.AddComponentParameter(9, "Width", Width);
                builder.AddComponentParameter(10, "CssClass", "am-select-control am-select-control--compact");
                builder.AddComponentParameter(11, "Placeholder", Placeholder);
                builder.AddComponentParameter(12, "Value", editValue);
                builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<TEnum>(this, (TEnum value) => editValue = value));
                builder.AddComponentParameter(14, "ValueExpression", (Expression<Func<TEnum>>)(() => editValue));
                builder.CloseComponent();

                builder.AddMarkupContent(15, "\n            ");

                builder.OpenComponent<SfButton>(16);
                builder.AddComponentParameter(17, "IconCss", "e-icons e-check");
                builder.AddComponentParameter(18, "CssClass", "am-action-btn am-action-btn--icon am-action-btn--primary");
                builder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEdit));
                builder.AddComponentParameter(20, "aria-label", localizer["Save"]);
                builder.CloseComponent();

                builder.AddMarkupContent(21, "\n            ");

                builder.OpenComponent<SfButton>(22);
                builder.AddComponentParameter(23, "IconCss", "e-icons e-close");
                builder.AddComponentParameter(24, "CssClass", "am-action-btn am-action-btn--icon");
                builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
                builder.AddComponentParameter(26, "aria-label", localizer["Cancel"]);
                builder.CloseComponent();

                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", ContainerClass);
                builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartEdit));

                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", GetBadgeClass());
                builder.AddContent(32, Value.ToString());
                builder.CloseElement();

                if (isHovered)
                {
                    // The !text-white class forces the icon white, so it stays visible on top of a
                    // coloured badge.
                    builder.AddMarkupContent(33, "<span class=\"e-icons e-edit text-xs !text-white\"></span>");
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Blazor calls this before the first render and after each later parameter update, so
        /// editValue already matches Value when the editor opens.
        /// </summary>
        protected override void OnParametersSet()
        {
            // Sync editValue only when not editing.
            // Cannot use != operator in generic context without EqualityComparer.
            if (!IsEditing)
            {
                editValue = Value;
            }
        }

        private void StartEdit()
        {
            editValue = Value;
            IsEditing = true;
        }
        
        private async Task SaveEdit()
        {
            // Closing before the await keeps the component out of edit mode even while the
            // parent's handler runs, and lets OnParametersSet resync afterwards.
            IsEditing = false;
            if (OnSave.HasDelegate)
            {
                await OnSave.InvokeAsync(editValue);
            }
        }
        
        private void CancelEdit()
        {
            IsEditing = false;
            // Restores the parent's value so the next edit starts clean.
            editValue = Value;
        }

        private string GetBadgeClass()
        {
            if (GetBadgeClassFunc != null)
            {
                return GetBadgeClassFunc(Value);
            }
            // Fallback grey badge used when no class function is supplied.
            return "inline-flex min-h-[1.7rem] items-center rounded-full px-2.5 py-0.5 text-xs font-medium bg-gray-100 dark:bg-gray-700 text-gray-700 dark:text-gray-300";
        }
    }
}
