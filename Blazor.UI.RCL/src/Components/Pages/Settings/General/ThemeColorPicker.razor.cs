/*
 * Renders three palette color pickers for the primary, secondary and accent theme colors, plus a
 * reset button, and keeps them in step with the user's stored preferences. On initialization it
 * loads the saved "theme-colors" dictionary and fills each missing entry from the service
 * defaults. Each picker change goes through OnColorChange, which normalizes the value, updates the
 * matching field, pushes a CSS variable through the preference service and saves all three colors
 * together. Reset replays OnColorChange once for each default entry.
 */
using Blazor.Services.Api.Settings;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Components.Pages.Settings.General
{
    public class ThemeColorPicker: ApplicationComponentBase

    {

        [Inject] private UserPreferenceService PreferenceService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }

        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default;

        /// <summary>
        /// These are fallback values shown until OnInitializedAsync replaces them with stored or
        /// default colors.
        /// </summary>
        private string PrimaryColor { get; set; } = "#4338ca";
        private string SecondaryColor { get; set; } = "#7c3aed";
        private string AccentColor { get; set; } = "#0ea5e9";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "space-y-6");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex flex-wrap gap-4");

            // RenderColorField reuses sequence numbers 0–12 on every call, so each call is wrapped
            // in its own region. The region gives each call a separate sequence scope, which keeps
            // render diffing from mixing up the three pickers.
            builder.OpenRegion(4);
            RenderColorField(builder, "PrimaryColor", PrimaryColor, "primary");
            builder.CloseRegion();

            builder.OpenRegion(5);
            RenderColorField(builder, "SecondaryColor", SecondaryColor, "secondary");
            builder.CloseRegion();

            builder.OpenRegion(6);
            RenderColorField(builder, "AccentColor", AccentColor, "accent");
            builder.CloseRegion();

            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "flex justify-begin");
            builder.OpenComponent<SfButton>(9);
            builder.AddComponentParameter(10, "CssClass", "e-outline");
            // The click's mouse arguments are ignored; the callback wraps the parameterless
            // ResetToDefaults.
            builder.AddComponentParameter(11, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(ResetToDefaults)));
            builder.AddAttribute(12, "ChildContent",
                (RenderFragment)(content => content.AddContent(0, localizer["ResetToDefaults"].Value)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderColorField(RenderTreeBuilder builder, string labelKey, string value, string type)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex-2");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "block text-sm font-medium");
            builder.AddContent(4, localizer[labelKey].Value);
            builder.CloseElement();

            builder.OpenComponent<SfColorPicker>(5);
            builder.AddComponentParameter(6, "Value", value);
            builder.AddComponentParameter(7, "Mode", ColorPickerMode.Palette);
            builder.AddComponentParameter(8, "CssClass", "e-outline");
            builder.AddComponentParameter(9, "ShowButtons", true);
            builder.AddComponentParameter(10, "Disabled", false);
            builder.AddComponentParameter(11, "ModeSwitcher", false);
            // The type string is captured for each picker, so a change from the accent picker
            // reaches OnColorChange as (hex, "accent"). Only the hex form of the new value is
            // passed on.
            builder.AddComponentParameter(12, "ValueChange",
                EventCallback.Factory.Create<ColorPickerEventArgs>(this,
                    new Func<ColorPickerEventArgs, Task>(e => OnColorChange(e.CurrentValue.Hex, type))));
            builder.CloseComponent();

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
             // If the stored value comes back null, the defaults dictionary is used as a whole.
             var themeColors = await PreferenceService.GetPreferenceAsync<Dictionary<string, string>>(
                "theme-colors",
                PreferenceService.DefaultColors
            ) ?? PreferenceService.DefaultColors;

            // A stored dictionary may lack some keys, so each color falls back on its own. For
            // example, {"primary":"#111111"} yields that primary with the default secondary and
            // accent.
            PrimaryColor = themeColors.GetValueOrDefault("primary", PreferenceService.DefaultColors["primary"]);
            SecondaryColor= themeColors.GetValueOrDefault("secondary", PreferenceService.DefaultColors["secondary"]);
            AccentColor = themeColors.GetValueOrDefault("accent", PreferenceService.DefaultColors["accent"]);
        }


        private async Task OnColorChange(string color, string type)
        {
            var cssColor = color;
            // Null or empty input is ignored, so no field, CSS variable or stored preference
            // changes.
            if (string.IsNullOrEmpty(cssColor)) return;

            // Ensure it's a valid CSS color string
            if (!cssColor.StartsWith("#") && !cssColor.StartsWith("rgb"))
            {
                // For example, "0ea5e9" becomes "#0ea5e9", while "#0ea5e9" or "rgb(0,0,0)" pass
                // through unchanged.
                cssColor = "#" + cssColor;
            }

            // Update the field based on type
            switch (type)
            {
                // A type other than these three leaves every field unchanged, yet the CSS variable
                // call and the save below still run with that type.
                case "primary":
                    PrimaryColor = cssColor;
                    break;
                case "secondary":
                    SecondaryColor = cssColor;
                    break;
                case "accent":
                    AccentColor = cssColor;
                    break;
            }

            await PreferenceService.UpdateCssVariable(
                type,
                cssColor
            );


            // The dictionary is built after the switch, so the saved snapshot already holds the
            // new color. All three entries are written together under one key on every change.
            var colors = new Dictionary<string, string>
            {
                ["primary"] = PrimaryColor,
                ["secondary"] = SecondaryColor,
                ["accent"] = AccentColor
            };

            await PreferenceService.SetPreferenceAsync<Dictionary<string, string>>(
                key: "theme-colors",
                value: colors,
                true
            );

        }
        private async Task ResetToDefaults()
        {
            // Each default entry takes the same path as a user's pick, so every color is
            // normalized, applied as a CSS variable and saved. This means one save per entry
            // rather than a single save overall.
            foreach (var (type, color) in PreferenceService.DefaultColors)
            {
                await OnColorChange(
                    color: color,
                    type: type
                );
            }
        }




    }
}
