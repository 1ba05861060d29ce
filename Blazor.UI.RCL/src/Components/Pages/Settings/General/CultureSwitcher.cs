/*
 * Renders a culture dropdown and saves the picked culture as a user preference, then shows a
 * banner that offers a page reload or dismissal. OnInitializedAsync fills the option list with two
 * English cultures and reads the stored culture into CurrentCulture, which is two-way bound to the
 * dropdown. The _isInitializing flag makes OnCultureChanged ignore selection events until that
 * read has returned. A new culture is only applied after ReloadPage asks the browser to reload;
 * DismissMessage hides the banner and keeps the saved value.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;

namespace Blazor.UI.RCL.Components.Pages.Settings.General;

public class CultureSwitcher : ApplicationComponentBase
{
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;

    [Inject]
    private Blazor.Services.Api.Settings.UserPreferenceService PreferenceService { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    /// <summary>
    /// Shown until the stored preference replaces it in OnInitializedAsync. The dropdown's
    /// ValueChanged binding also writes to it.
    /// </summary>
    private string CurrentCulture { get; set; } = "en-US";
    private List<CultureItem> Cultures { get; set; } = [];
    /// <summary>
    /// Controls the reload banner. It is set to true after a successful save and back to false by
    /// DismissMessage.
    /// </summary>
    private bool _showReloadMessage = false;
    /// <summary>
    /// Starts true and is cleared only after the preference read in OnInitializedAsync returns.
    /// Selection events that arrive earlier neither save nor show the banner.
    /// </summary>
    private bool _isInitializing = true;

    // Define the CultureItem class
    public class CultureItem
    {
        public string Value { get; set; } = null!;
        public string Text { get; set; } = null!;
    }

    /// <summary>
    /// Frame sequence numbers let the renderer match frames between renders, so each must stay
    /// unique and fixed for its position when markup is edited. The dropdown has two change paths:
    /// the ValueChanged binding updates CurrentCulture, and the ValueChange event calls
    /// OnCultureChanged, which does the saving.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "max-w-sm");
        __builder.OpenComponent<SfDropDownList<string, CultureItem>>(2);
        __builder.AddComponentParameter(3, "DataSource", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IEnumerable<CultureItem>>(Cultures));
        __builder.AddComponentParameter(4, "CssClass", (object?)"am-select-control am-select-control--compact");
        __builder.AddComponentParameter(5, "Width", (object?)"100%");
        __builder.AddComponentParameter(6, "PopupHeight", (object?)"300px");
        __builder.AddComponentParameter(7, "Placeholder", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string)localizer["SelectLanguage"]));
        __builder.AddComponentParameter(8, "Value", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(CurrentCulture));
        // Only copies the selection into CurrentCulture. Persisting and the banner are handled by
        // the ValueChange event further down.
        __builder.AddComponentParameter(9, "ValueChanged", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => CurrentCulture = __value, CurrentCulture))));
        __builder.AddComponentParameter(10, "ValueExpression", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<Func<string>>>(() => CurrentCulture));
        __builder.AddAttribute(11, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<DropDownListFieldSettings>(12);
            // These strings name CultureItem properties. Renaming Value or Text on the class
            // requires changing them here as well.
            __builder2.AddComponentParameter(13, "Value", (object?)"Value");
            __builder2.AddComponentParameter(14, "Text", (object?)"Text");
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(15, "\r\n        ");
            __builder2.OpenComponent<DropDownListEvents<string, CultureItem>>(16);
            __builder2.AddComponentParameter(17, "ValueChange", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, CultureItem>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, CultureItem>>(this, OnCultureChanged)));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(18, "\r\n        ");
            __builder2.OpenComponent<DropDownListTemplates<CultureItem>>(19);
            // Each option renders as its Text inside a span. The culture-item class from the style
            // block lays it out.
            __builder2.AddAttribute(20, "ItemTemplate", (Microsoft.AspNetCore.Components.RenderFragment<CultureItem>)((context) => (__builder3) => {
                __builder3.OpenElement(21, "div");
                __builder3.AddAttribute(22, "class", "culture-item");
                __builder3.OpenElement(23, "span");
                __builder3.AddAttribute(24, "class", "culture-text");
                __builder3.AddContent(25, context.Text);
                __builder3.CloseElement();
                __builder3.CloseElement();
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
        // The banner with the Reload Now and Later buttons exists in the tree only while
        // _showReloadMessage is true.
        if (_showReloadMessage)
        {
            __builder.OpenElement(26, "div");
            __builder.AddAttribute(27, "class", "am-primary-soft-surface mt-3 rounded-2xl border px-4 py-3");
            __builder.OpenElement(28, "div");
            __builder.AddAttribute(29, "class", "flex items-center justify-between");
            __builder.OpenElement(30, "div");
            __builder.AddAttribute(31, "class", "flex items-center");
            __builder.AddMarkupContent(32, "<i class=\"e-icons e-info text-blue-600 dark:text-blue-400 mr-2\"></i>\n                    ");
            __builder.OpenElement(33, "span");
            __builder.AddAttribute(34, "class", "text-sm text-blue-800 dark:text-blue-200");
            __builder.AddContent(35, (string)localizer["LanguageChangedReloadRequired"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(36, "\n                ");
            __builder.OpenElement(37, "div");
            __builder.AddAttribute(38, "class", "ml-2 flex gap-2");
            __builder.OpenComponent<SfButton>(39);
            __builder.AddComponentParameter(40, "CssClass", (object?)"am-action-btn am-action-btn--primary");
            __builder.AddComponentParameter(41, "OnClick", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ReloadPage)));
            __builder.AddAttribute(42, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(43, (string)localizer["ReloadNow"]);
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(44, "\n                    ");
            __builder.OpenComponent<SfButton>(45);
            __builder.AddComponentParameter(46, "CssClass", (object?)"am-action-btn");
            __builder.AddComponentParameter(47, "OnClick", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DismissMessage)));
            __builder.AddAttribute(48, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(49, (string)localizer["Later"]);
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(50, "\r\n\r\n");
        __builder.AddMarkupContent(51, "<style>\r\n    .culture-item {\r\n        display: flex;\r\n        align-items: center;\r\n        padding: 5px;\r\n    }\r\n    \r\n    .flag-icon {\r\n        width: 24px;\r\n        height: 16px;\r\n        margin-right: 10px;\r\n        background-size: contain;\r\n        background-repeat: no-repeat;\r\n        background-position: center;\r\n    }\r\n    \r\n    .flag-us { background-image: url('/svg/flags/us.svg'); }\r\n    .flag-gb { background-image: url('/svg/flags/uk.svg'); }\r\n    .flag-de { background-image: url('/svg/flags/germany.svg'); }\r\n    .flag-fr { background-image: url('/svg/flags/france.svg'); }\r\n    .flag-es { background-image: url('/svg/flags/spain.svg'); }\r\n    .flag-it { background-image: url('/svg/flags/italy.svg'); }\r\n    .flag-jp { \r\n        background-image: url('/svg/flags/japan.svg'); \r\n        border: 1px solid #ddd; /* Adding border for better visibility */\r\n    }\r\n    .flag-cn { background-image: url('/svg/flags/china.svg'); }\r\n</style>");
    }

    /// <summary>
    /// The options are assigned before the first await, so the render Blazor performs while the
    /// preference call is pending already lists them. CurrentCulture then changes from its "en-US"
    /// default to the stored value.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Initialize the available cultures
        Cultures =
        [
            new CultureItem { Value = "en-US", Text = "English (US)" },
            new CultureItem { Value = "en-GB", Text = "English (UK)" }
        ];

        // Get the current culture from user preferences
        CurrentCulture = await PreferenceService.GetCurrentCultureAsync();

        // Cleared only after the stored culture has been read, which opens OnCultureChanged to
        // real user choices.
        _isInitializing = false;
    }

    /// <summary>
    /// Ignores events raised during initialization. Otherwise it writes the chosen culture to
    /// preferences, then shows the reload banner.
    /// </summary>
    private async Task OnCultureChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, CultureItem> args)
    {
        if (_isInitializing)
        {
            return;
        }

        // Takes the culture name from the event arguments. This repeats the write already made by
        // the ValueChanged binding.
        CurrentCulture = args.Value!;

        // Save the selected culture to user preferences
        await PreferenceService.SetCultureAsync(CurrentCulture);

        // Show the reload message
        _showReloadMessage = true;
        // Requests a render so the banner appears with the new culture already saved.
        StateHasChanged();
    }

    /// <summary>
    /// Calls the browser's location.reload through JS interop, which reloads the whole page rather
    /// than only this component.
    /// </summary>
    private async Task ReloadPage()
    {
        // Reload the entire application to apply the new culture
        await JSRuntime.InvokeVoidAsync("location.reload");
    }

    /// <summary>
    /// Hides the banner only. The culture saved by OnCultureChanged stays stored.
    /// </summary>
    private void DismissMessage()
    {
        _showReloadMessage = false;
        StateHasChanged();
    }

    /// <summary>
    /// Maps a culture name to a flag CSS class from the style block. For example "ja-JP" gives
    /// "flag-jp", while an unlisted name such as "pt-BR" falls to the default and gives an empty
    /// string.
    /// </summary>
    private string GetFlagClass(string cultureName)
    {
        return cultureName switch
        {
            "en-US" => "flag-us",
            "en-GB" => "flag-gb",
            "de-DE" => "flag-de",
            "fr-FR" => "flag-fr",
            "es-ES" => "flag-es",
            "it-IT" => "flag-it",
            "ja-JP" => "flag-jp",
            "zh-CN" => "flag-cn",
            _ => ""
        };
    }
}
