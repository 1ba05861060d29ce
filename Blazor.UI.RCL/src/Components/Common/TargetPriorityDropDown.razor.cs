/*
 * Two-way bindable priority picker built on ApplicationComponentBase. OnValueChanged stores the
 * chosen number locally, then raises ValueChanged so a bound parent receives it. Two helpers turn
 * a priority into a CSS class and a localized label, using the same five bands over 1–99.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.Extensions;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components.Web;
using Blazor.UI.RCL.LocalizationResources;

namespace Blazor.UI.RCL.Components.Common
{
    public partial class TargetPriorityDropDown : ApplicationComponentBase
    {

        [Inject]
        IStringLocalizer<AppRes> localizer { get; set; }

        /// <summary>
        /// The default of 50 falls in the 26–75 band, so an unbound instance shows as medium.
        /// </summary>
        [Parameter]
        public int Value { get; set; } = 50;

        [Parameter]
        public EventCallback<int> ValueChanged { get; set; }

        [Parameter]
        public bool Enabled { get; set; } = true;

        [Parameter]
        public string Placeholder { get; set; }

        [Parameter]
        public string CssClass { get; set; }

        private async Task OnValueChanged(int newValue)
        {
            // Assigned before the callback so the component renders the new value even when no
            // parent handler is attached.
            Value = newValue;
            await ValueChanged.InvokeAsync(newValue);
        }

        private string GetPriorityColorClass(int priority)
        {
            // Values outside 1–99, such as 0 or 100, fall to the default arm and render as medium.
            return priority switch
            {
                >= 1 and <= 10 => "priority-critical",
                >= 11 and <= 25 => "priority-high",
                >= 26 and <= 75 => "priority-medium",
                >= 76 and <= 90 => "priority-low",
                >= 91 and <= 99 => "priority-very-low",
                _ => "priority-medium"
            };
        }

        private string GetPriorityLabel(int priority)
        {
            // Keep these bands identical to GetPriorityColorClass, or the label and its colour
            // will disagree.
            return priority switch
            {
                >= 1 and <= 10 => localizer["Priority_Critical_Range"],
                >= 11 and <= 25 => localizer["Priority_High_Range"],
                >= 26 and <= 75 => localizer["Priority_Medium_Range"],
                >= 76 and <= 90 => localizer["Priority_Low_Range"],
                >= 91 and <= 99 => localizer["Priority_VeryLow_Range"],
                _ => localizer["Priority_Medium_Range"]
            };
        }
    }
}
