/*
 * Shows a localized dark-mode switch whose state is read from and saved to the "app-theme"
 * preference, as either the light or the dark theme name. On initialization the stored name is
 * read, defaulting to the light theme, and only an exact match with the dark name turns the switch
 * on. Toggling saves the new theme name, asks the preference service to apply it and rerenders. It
 * then sets a secondary text color CSS variable based on the page's dark class.
 */
using Blazor.Services.Api.Settings;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Popups;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Components.Pages.Settings.General
{
    public class ThemeToggle : ApplicationComponentBase
    {
        private const string ThemeKey = "app-theme";
        private const string LightTheme = "tailwind3";
        private const string DarkTheme = "tailwind3-dark";


        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private UserPreferenceService PreferenceService { get; set; }

        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default;
        private bool IsDarkMode { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dark:text-white");

            builder.OpenElement(2, "div");
            builder.AddContent(3, localizer["DarkMode"].Value);
            builder.CloseElement();

            builder.OpenComponent<SfSwitch<bool>>(4);
            builder.AddComponentParameter(5, "ValueChange",
                EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(this,
                    new Func<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>, Task>(OnThemeChanged)));
            // Checked is two-way bound through CheckedChanged and CheckedExpression, while
            // ValueChange separately triggers saving and applying the theme.
            builder.AddComponentParameter(6, "Checked", IsDarkMode);
            builder.AddComponentParameter(7, "CheckedChanged",
                EventCallback.Factory.Create<bool>(this, new Action<bool>(value => IsDarkMode = value)));
            builder.AddComponentParameter(8, "CheckedExpression", (Expression<Func<bool>>)(() => IsDarkMode));
            builder.CloseComponent();

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            var theme = await PreferenceService.GetPreferenceAsync<string>(ThemeKey, LightTheme);
            // Any stored value other than the dark theme name, including unknown names, shows as
            // light mode.
            IsDarkMode = theme == DarkTheme;
            StateHasChanged();
        }

        private async Task OnThemeChanged(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
        {
            IsDarkMode = args.Checked;
            var theme = IsDarkMode ? DarkTheme : LightTheme;

            // The theme name is saved before it is applied, so the stored preference is already
            // updated even if ApplyThemeAsync throws.
            await PreferenceService.SetPreferenceAsync(ThemeKey, theme, true);
            await PreferenceService.ApplyThemeAsync(IsDarkMode);



            StateHasChanged();

            // This runs last, after ApplyThemeAsync, and reads the 'dark' class from the document
            // root rather than IsDarkMode. It chooses white text when the class is present and
            // black otherwise.
            await JSRuntime.InvokeVoidAsync("eval", $@"
                (function() {{
                    const isDarkMode = document.documentElement.classList.contains('dark');
                    document.documentElement.style.setProperty('--color-x-secondary-text-color', isDarkMode ? '#ffffff' : '#000000');
                }})();");

        }
    }
}
