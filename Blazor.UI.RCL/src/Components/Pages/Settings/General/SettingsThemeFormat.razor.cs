/*
 * Renders a settings card with two panels: one for theme, with a color picker and a grid/list
 * switch, and one for language and date/number formatting, each handled by its own child
 * component. Only the view-mode choice is held here. It is read from the user preference service
 * under the key "isGridView" when the component initializes. It is bound two-way to the switch
 * through the IsGridView property and written back through the same service whenever the switch
 * changes it.
 */
using System.Threading.Tasks;
using Blazor.Services.Api.Settings;
using Blazor.UI.RCL.LocalizationResources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.RCL.Components.Pages.Settings.General
{
    /// <summary>
    /// Component for managing "Theme & Format" configuration.
    /// </summary>
    public class SettingsThemeFormat : Blazor.UI.RCL.Services.ApplicationComponentBase
    {
        #region Dependency Injections

        /// <summary>
        /// Gets or sets the user preference service used to persist
        /// UI-related toggles, such as the default view mode.
        /// </summary>
        [Inject]
        private UserPreferenceService _userPreferenceService { get; set; } = default!;

        /// <summary>
        /// Gets or sets the string localizer for retrieving localized resources.
        /// </summary>
        /// <value>An instance of <see cref="IStringLocalizer{AppRes}"/> used for string localization.</value>
		[Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        #endregion

        #region Methods
        /// <summary>
        /// The integer arguments are sequence numbers the framework uses to match nodes between
        /// renders, so they must stay unique and tied to their position. The subtitles are static
        /// markup, so unlike the localizer-driven headings their text is not localized.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
{
    __builder.OpenElement(0, "section");
    __builder.AddAttribute(1, "class", "w-full am-settings-surface");
    __builder.OpenElement(2, "section");
    __builder.AddAttribute(3, "class", "am-card p-5 md:p-6");
    __builder.OpenElement(4, "div");
    __builder.AddAttribute(5, "class", "am-card__header !p-0");
    __builder.OpenElement(6, "div");
    __builder.OpenElement(7, "h3");
    __builder.AddAttribute(8, "class", "am-card__title am-card__title--workspace");
    __builder.AddContent(9, (string)((Microsoft.Extensions.Localization.IStringLocalizer)localizer)["ThemeAndFormat"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(10, "\n                ");
    __builder.AddMarkupContent(11, "<p class=\"am-card__subtitle am-card__subtitle--compact\">Choose how AstroManager looks and how language, dates, and numbers are displayed.</p>");
    __builder.CloseElement();
    __builder.CloseElement();
    __builder.AddMarkupContent(12, "\n\n        ");
    __builder.OpenElement(13, "div");
    __builder.AddAttribute(14, "class", "mt-5 grid grid-cols-1 gap-6 xl:grid-cols-2");
    __builder.OpenElement(15, "section");
    __builder.AddAttribute(16, "class", "am-card am-card--soft p-5");
    __builder.OpenElement(17, "h4");
    __builder.AddAttribute(18, "class", "am-section-title");
    __builder.AddContent(19, (string)((Microsoft.Extensions.Localization.IStringLocalizer)localizer)["Theme"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(20, "\n                ");
    __builder.AddMarkupContent(21, "<p class=\"am-section-subtitle\">Set the visual accent and the default content layout used across AstroManager.</p>\n\n                ");
    __builder.OpenElement(22, "div");
    __builder.AddAttribute(23, "class", "mt-5 space-y-7");
    __builder.OpenElement(24, "div");
    // The color picker, culture switcher and format culture switcher receive no parameters here,
    // so nothing from this component flows into them.
    __builder.OpenComponent<ThemeColorPicker>(25);
    __builder.CloseComponent();
    __builder.CloseElement();
    __builder.AddMarkupContent(26, "\n\n                    ");
    __builder.OpenElement(27, "div");
    __builder.OpenElement(28, "label");
    __builder.AddAttribute(29, "class", "am-form-label");
    __builder.AddContent(30, (string)((Microsoft.Extensions.Localization.IStringLocalizer)localizer)["DefaultViewMode"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(31, "\n                        ");
    __builder.OpenComponent<GridListSwitch>(32);
    // Checked reads IsGridView on each render. CheckedChanged assigns the switch's new value back
    // through the IsGridView setter, which is where the change gets persisted.
    __builder.AddComponentParameter(33, "Checked", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsGridView));
    __builder.AddComponentParameter(34, "CheckedChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => IsGridView = __value, IsGridView))));
    __builder.CloseComponent();
    __builder.CloseElement();
    __builder.CloseElement();
    __builder.CloseElement();
    __builder.AddMarkupContent(35, "\n\n            ");
    __builder.OpenElement(36, "section");
    __builder.AddAttribute(37, "class", "am-card am-card--soft p-5");
    __builder.OpenElement(38, "h4");
    __builder.AddAttribute(39, "class", "am-section-title");
    __builder.AddContent(40, (string)((Microsoft.Extensions.Localization.IStringLocalizer)localizer)["Language"]);
    // The heading joins two localized strings with a literal " & ", using the same keys as the two
    // form labels below it.
    __builder.AddContent(41, " & ");
    __builder.AddContent(42, (string)((Microsoft.Extensions.Localization.IStringLocalizer)localizer)["DateNumberFormat"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(43, "\n                ");
    __builder.AddMarkupContent(44, "<p class=\"am-section-subtitle\">Choose the language and regional formatting AstroManager should use for dates and numbers.</p>\n\n                ");
    __builder.OpenElement(45, "div");
    __builder.AddAttribute(46, "class", "mt-5 space-y-7");
    __builder.OpenElement(47, "div");
    __builder.OpenElement(48, "label");
    __builder.AddAttribute(49, "class", "am-form-label");
    __builder.AddContent(50, (string)((Microsoft.Extensions.Localization.IStringLocalizer)localizer)["Language"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(51, "\n                        ");
    __builder.OpenComponent<CultureSwitcher>(52);
    __builder.CloseComponent();
    __builder.CloseElement();
    __builder.AddMarkupContent(53, "\n\n                    ");
    __builder.OpenElement(54, "div");
    __builder.OpenElement(55, "label");
    __builder.AddAttribute(56, "class", "am-form-label");
    __builder.AddContent(57, (string)((Microsoft.Extensions.Localization.IStringLocalizer)localizer)["DateNumberFormat"]);
    __builder.CloseElement();
    __builder.AddMarkupContent(58, "\n                        ");
    __builder.OpenComponent<FormatCultureSwitcher>(59);
    __builder.CloseComponent();
    __builder.CloseElement();
    __builder.CloseElement();
    __builder.CloseElement();
    __builder.CloseElement();
    __builder.CloseElement();
    __builder.CloseElement();
}

/// <summary>
/// The setter compares before acting, so assigning the same value again, such as the switch
/// reporting the current state, does not write the preference. A real change updates the field
/// first and then calls SetPreferenceAsync with the key "isGridView", the new value and true.
/// </summary>
private bool IsGridView
        {
            get => _isGridView;
            set
            {
                if (_isGridView != value)
                {
                    _isGridView = value;
                    _userPreferenceService.SetPreferenceAsync<bool>(
                        "isGridView",
                        value: value,
                        true);
                }
            }
        }
        /// <summary>
        /// Backing field. OnInitializedAsync writes it directly, so loading the stored value does
        /// not pass through the setter and save it straight back.
        /// </summary>
        private bool _isGridView;

        /// <summary>
        /// Reads the stored view mode once, passing true as the second argument. Until this read
        /// completes, a render shows the field's default of false; once the read finishes, the
        /// framework renders again with the loaded value.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _isGridView = await _userPreferenceService.GetPreferenceAsync<bool>(
                "isGridView",
                true);
        }
        #endregion
    }
}
