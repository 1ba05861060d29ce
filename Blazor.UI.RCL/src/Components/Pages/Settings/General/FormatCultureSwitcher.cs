/*
 * Dropdown that lets the user pick the culture used for date and time formats and saves the choice
 * through UserPreferenceService. OnInitializedAsync builds the options: a leading "use language
 * default" entry with an empty value, followed by each entry from
 * UserPreferenceService.AvailableFormatCultures. It then selects the stored culture. Picking an
 * option saves it, turning empty into null, and shows a banner offering a page reload. The
 * banner's buttons either reload through JavaScript or just hide the banner.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Syncfusion.Blazor.DropDowns;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using Blazor.Services.Api.Settings;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.RCL.Components.Pages.Settings.General;

/// <summary>
///     Component for switching date and time format.
/// </summary>
public class FormatCultureSwitcher : ApplicationComponentBase
{
    /// <summary>
    /// Value of the selected option. An empty string stands for the language-default entry and is
    /// used instead of null.
    /// </summary>
    private string CurrentFormatCulture { get; set; } = "";
    private bool _showReloadMessage;
    /// <summary>
    /// Stays true until OnInitializedAsync has filled FormatCultures and CurrentFormatCulture.
    /// Change events that arrive before then are ignored, so they are neither saved nor answered
    /// with the reload banner.
    /// </summary>
    private bool _isInitializing = true;
    /// <summary>
    /// Starts as an empty list so the first render, which can happen before the async
    /// initialization finishes, has a non-null data source.
    /// </summary>
    private List<FormatCultureItem> FormatCultures { get; set; } = new List<FormatCultureItem>();

    [Inject] private IJSRuntime JSRuntime { get; set; }

    [Inject] private UserPreferenceService PreferenceService { get; set; } 

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "max-w-sm");
        __builder.OpenComponent<Syncfusion.Blazor.DropDowns.SfDropDownList<string, FormatCultureSwitcher.FormatCultureItem>>(2);
        __builder.AddComponentParameter(3, "DataSource", ((System.Collections.Generic.IEnumerable<FormatCultureSwitcher.FormatCultureItem>)(FormatCultures)));
        __builder.AddComponentParameter(4, "CssClass", "am-select-control am-select-control--compact format-culture-dropdown");
        __builder.AddComponentParameter(5, "Width", "100%");
        __builder.AddComponentParameter(6, "PopupWidth", "min(420px, calc(100vw - 2rem))");
        __builder.AddComponentParameter(7, "PopupHeight", "300px");
        __builder.AddComponentParameter(8, "Placeholder", ((string)(localizer["SelectDateFormat"])));
        __builder.AddComponentParameter(9, "Value", ((string)(CurrentFormatCulture)));
        // Two-way binding keeps CurrentFormatCulture in step with the selection; saving happens
        // separately in the ValueChange event below.
        __builder.AddComponentParameter(10, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => CurrentFormatCulture = __value, CurrentFormatCulture)));
        __builder.AddComponentParameter(11, "ValueExpression", ((System.Linq.Expressions.Expression<System.Func<string>>)(() => CurrentFormatCulture)));
        __builder.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            // "Value" and "Text" name the FormatCultureItem properties the dropdown reads, so
            // renaming those properties means updating these strings.
            __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListFieldSettings>(13);
            __builder2.AddComponentParameter(14, "Value", "Value");
            __builder2.AddComponentParameter(15, "Text", "Text");
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(16, "\r\n        ");
            __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListEvents<string, FormatCultureSwitcher.FormatCultureItem>>(17);
            __builder2.AddComponentParameter(18, "ValueChange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, FormatCultureSwitcher.FormatCultureItem>>(this, (args) => {
        return OnFormatCultureChanged(args);
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(19, "\r\n        ");
            __builder2.OpenComponent<Syncfusion.Blazor.DropDowns.DropDownListTemplates<FormatCultureSwitcher.FormatCultureItem>>(20);
            // Each option shows its display text with its example beside it in a monospace span;
            // the default entry has an empty example.
            __builder2.AddAttribute(21, "ItemTemplate", (Microsoft.AspNetCore.Components.RenderFragment<FormatCultureSwitcher.FormatCultureItem>)((context) => (__builder3) => {
                __builder3.OpenElement(22, "div");
                __builder3.AddAttribute(23, "class", "format-culture-item");
                __builder3.OpenElement(24, "span");
                __builder3.AddAttribute(25, "class", "format-culture-name");
                __builder3.AddContent(26, context.Text);
                __builder3.CloseElement();
                __builder3.AddMarkupContent(27, "\r\n                    ");
                __builder3.OpenElement(28, "span");
                __builder3.AddAttribute(29, "class", "format-culture-example text-gray-500 dark:text-gray-400 text-xs ml-2");
                __builder3.AddContent(30, context.Example);
                __builder3.CloseElement();
                __builder3.CloseElement();
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
        // Shown after a saved change until the user reloads or dismisses it.
        if (_showReloadMessage)
        {
            __builder.OpenElement(31, "div");
            __builder.AddAttribute(32, "class", "am-primary-soft-surface mt-3 rounded-2xl border px-4 py-3");
            __builder.OpenElement(33, "div");
            __builder.AddAttribute(34, "class", "flex items-center justify-between");
            __builder.OpenElement(35, "div");
            __builder.AddAttribute(36, "class", "flex items-center");
            __builder.AddMarkupContent(37, "<i class=\"e-icons e-info text-blue-600 dark:text-blue-400 mr-2\"></i>\n                    ");
            __builder.OpenElement(38, "span");
            __builder.AddAttribute(39, "class", "text-sm text-blue-800 dark:text-blue-200");
            __builder.AddContent(40, ((string)(localizer["FormatChangedReloadRequired"])));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(41, "\n                ");
            __builder.OpenElement(42, "div");
            __builder.AddAttribute(43, "class", "ml-2 flex gap-2");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(44);
            __builder.AddComponentParameter(45, "CssClass", "am-action-btn am-action-btn--primary");
            __builder.AddComponentParameter(46, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ReloadPage));
            __builder.AddAttribute(47, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(48, ((string)(localizer["ReloadNow"])));
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(49, "\n                    ");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(50);
            __builder.AddComponentParameter(51, "CssClass", "am-action-btn");
            __builder.AddComponentParameter(52, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DismissMessage));
            __builder.AddAttribute(53, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(54, ((string)(localizer["Later"])));
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.OpenElement(55, "div");
        __builder.AddAttribute(56, "class", "mt-2 text-xs text-gray-500 dark:text-gray-400");
        __builder.AddContent(57, ((string)(localizer["FormatCultureDescription"])));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(58, "\r\n\r\n");
        // Rules apply by class name only. At 768px wide or less, the name and the example stack
        // vertically and long examples wrap.
        __builder.AddMarkupContent(59, "<style>\r\n    .format-culture-item {\r\n        display: flex;\r\n        align-items: center;\r\n        gap: 0.5rem;\r\n        min-width: 0;\r\n        padding: 5px;\r\n    }\r\n    \r\n    .format-culture-name {\r\n        font-weight: 500;\r\n        flex: 1 1 auto;\r\n        min-width: 0;\r\n    }\r\n    \r\n    .format-culture-example {\r\n        font-family: monospace;\r\n        flex: 0 0 auto;\r\n    }\r\n\r\n    @media (max-width: 768px) {\r\n        .format-culture-item {\r\n            align-items: flex-start;\r\n            flex-direction: column;\r\n        }\r\n\r\n        .format-culture-example {\r\n            margin-left: 0;\r\n            white-space: normal;\r\n            word-break: break-word;\r\n        }\r\n    }\r\n</style>");
    }
    /// <summary>
    /// Function to initialize the component when it's first loaded.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // The list is rebuilt from scratch on initialization, with the default entry first so it
        // heads the list.
        FormatCultures = new List<FormatCultureItem>
        {
            new FormatCultureItem
            {
                Value = "", // Empty value for "use language default"
                Text = localizer["UseLanguageDefault"],
                Example = ""
            }
        };

        // Each tuple supplies value, label and example in that order, and the list keeps the
        // source's order.
        foreach (var (value, text, example) in UserPreferenceService.AvailableFormatCultures)
        {
            FormatCultures.Add(new FormatCultureItem
            {
                Value = value,
                Text = text,
                Example = example
            });
        }

        // A null stored culture maps to "" so the default entry is selected.
        var currentFormatCulture = await PreferenceService.GetFormatCultureAsync();
        CurrentFormatCulture = currentFormatCulture ?? "";
        _isInitializing = false;
    }

    /// <summary>
    /// Handle culture change.
    /// </summary>
    private async Task OnFormatCultureChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<string, FormatCultureItem> args)
    {
        if (_isInitializing)
            return;

        // Null from the dropdown becomes "", and "" is saved as null, so choosing the default
        // entry stores null rather than an empty culture name.
        CurrentFormatCulture = args.Value ?? "";
        await PreferenceService.SetFormatCultureAsync(string.IsNullOrEmpty(CurrentFormatCulture) ? null : CurrentFormatCulture);

        _showReloadMessage = true;
        // Requests a render so the banner appears right after saving.
        StateHasChanged();
    }

    private async Task ReloadPage()
    {
        // Full page reload through the browser's location.reload, called via JS interop.
        await JSRuntime.InvokeVoidAsync("location.reload");
    }

    private void DismissMessage()
    {
        // Only hides the banner; the saved culture stays stored.
        _showReloadMessage = false;
        StateHasChanged();
    }

    /// <summary>
    /// Row type for the dropdown. Its Value and Text names are referenced by string in the field
    /// settings, and Example feeds the item template.
    /// </summary>
    public class FormatCultureItem
    {
        public string Value { get; set; } = "";
        public string Text { get; set; } = "";
        public string Example { get; set; } = "";
    }
}
