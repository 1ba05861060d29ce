/*
 * Shows a panel of saved filters that the user can click to apply, with optional delete buttons,
 * an auto-search checkbox and an inline panel for naming and saving the current filter. Applying,
 * deleting, saving and toggling auto-search are all handed to the parent through event callbacks,
 * so the parent owns the filter list and must pass an updated SavedFilters back in. The component
 * itself keeps only the save panel's visibility and the name being typed. The panel opens from the
 * header save button or from ToggleSaveMode, which a parent can call through a component
 * reference. Closing it in any way clears the typed name.
 */
using System.Linq.Expressions;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.DSO;
using Shared.Services.Helper;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.SplitButtons;

namespace Blazor.UI.RCL.Components.Common;

public class QuickFilters : ApplicationComponentBase
{
    [Parameter] public List<SavedFilterDto> SavedFilters { get; set; }
#pragma warning disable BL0007
    [Parameter] public bool ShowSaveButton { get; set; } = false;
#pragma warning restore BL0007
    /// <summary>
    /// Lets the save panel appear without the header save button; in that case it can only be
    /// opened through ToggleSaveMode.
    /// </summary>
    [Parameter] public bool EnableSaveInput { get; set; }= false;
    [Parameter] public bool UseButtonStyle { get; set; } = false;
    [Parameter] public bool ShowDeleteButtons { get; set; } = true;
    [Parameter] public bool ShowAutoSearchToggle { get; set; } = true;
    /// <summary>
    /// Sets the checkbox's starting state; the checkbox handler below also writes to it.
    /// </summary>
    [Parameter] public bool AutoSearchOnQuickFilter { get; set; } = false;

    [Parameter] public EventCallback<SavedFilterDto> OnApplyQuickFilter { get; set; }
    [Parameter] public EventCallback<Guid> OnDeleteQuickFilter { get; set; }
    [Parameter] public EventCallback<bool> OnAutoSearchChanged { get; set; }
    [Parameter] public EventCallback<string> OnSaveFilter { get; set; }

    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// True while the name-entry panel is open; shown only if ShowSaveButton or EnableSaveInput is
    /// also set.
    /// </summary>
    private bool _showSaveFilterInput;
    /// <summary>
    /// Name typed in the save panel, bound on every keystroke and reset to empty whenever the panel
    /// closes or a save succeeds.
    /// </summary>
    private string _newFilterName = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null list counts as empty, because the null-conditional result is compared with true.
        bool hasFilters = SavedFilters?.Any() == true;
        // With no filters and no way to save, nothing is rendered at all, not even the outer
        // wrapper.
        if (!hasFilters && !ShowSaveButton && !EnableSaveInput)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "border-b border-slate-100 px-3 py-2 dark:border-slate-800");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex items-center justify-between mb-3");
        builder.OpenElement(4, "h3");
        builder.AddAttribute(5, "class", "text-sm font-medium text-gray-700 dark:text-gray-200");
        // The heading uses the plural resource key whenever saving is possible, and the singular
        // one otherwise.
        builder.AddContent(6, ShowSaveButton || EnableSaveInput ? localizer["QuickFilters"].Value : localizer["QuickFilter"].Value);
        builder.CloseElement(); // Close h3
        builder.AddMarkupContent(7, "\r\n            ");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "flex items-center gap-2");
        if (ShowSaveButton)
        {
            builder.OpenComponent<SfButton>(10);
            builder.AddComponentParameter(11, "CssClass", "e-medium");
            // The button toggles, so a second click closes the panel and discards the typed name.
            builder.AddComponentParameter(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnToggleSaveMode));
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(b =>
            {
                b.AddMarkupContent(14, "<span class=\"e-btn-icon e-icons e-save\"></span>\r\n                        ");
                b.AddContent(15, localizer["SaveWithParam", localizer["Filter"]].Value);
            }));
            builder.CloseComponent();
        }

        if (ShowAutoSearchToggle)
        {
            builder.OpenComponent<SfCheckBox<bool>>(16);
            builder.AddComponentParameter(17, "Label", localizer["AutoSearch"].Value);
            builder.AddComponentParameter(18, "CssClass", "text-xs");
            builder.AddComponentParameter(19, "Checked", AutoSearchOnQuickFilter);
            builder.AddComponentParameter(20, "CheckedChanged",
                EventCallback.Factory.Create<bool>(this, async value =>
                {
                    // The local value is updated before the parent is told, so this component's
                    // next render shows the new state; a parent re-render then supplies its own
                    // value again.
                    AutoSearchOnQuickFilter = value;
                    await OnAutoSearchChanged.InvokeAsync(value);
                }));
            builder.AddComponentParameter(21, "CheckedExpression", (Expression<Func<bool>>)(() => AutoSearchOnQuickFilter));
            builder.CloseComponent();
        }
        builder.CloseElement(); // Close actions div
        builder.CloseElement(); // Close header div

        if (hasFilters)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "flex flex-wrap gap-2 text-xs");
            // Each iteration gets its own savedFilter variable, so every button's lambdas apply or
            // delete that button's own filter.
            foreach (var savedFilter in SavedFilters)
            {
                // All items share sequence 24 and carry no key, so on re-render the buttons are
                // matched by their position in the list.
                builder.AddContent(24, RenderFilterButton(savedFilter.Name,
                    () => OnApplyQuickFilter.InvokeAsync(savedFilter),
                    () => OnDeleteQuickFilter.InvokeAsync(savedFilter.Id)));
            }
            builder.CloseElement();
        }
        else if (!ShowSaveButton)
        {
            // The empty hint appears when there are no filters and no save button, even if
            // EnableSaveInput is set.
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "text-sm text-gray-500 dark:text-gray-300");
            builder.AddContent(27, localizer["NoQuickFiltersHint"].Value);
            builder.CloseElement();
        }

        if ((ShowSaveButton || EnableSaveInput) && _showSaveFilterInput)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "mt-4 max-w-72 rounded-xl border border-slate-200 bg-slate-50 p-3 dark:border-slate-700 dark:bg-slate-900");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "space-y-2");

            builder.OpenElement(32, "label");
            builder.AddAttribute(33, "class", "block text-sm font-medium text-gray-700 dark:text-gray-200");
            builder.AddContent(34, localizer["Filter Name"].Value);
            builder.AddContent(35, ":");
            builder.CloseElement();
            builder.AddMarkupContent(36, "\n                    ");

            builder.OpenElement(37, "input");
            builder.AddAttribute(38, "class", "w-full rounded-xl border border-slate-300 bg-white px-3 py-2 text-sm text-slate-900 outline-none transition focus:border-sky-500 focus:ring-2 focus:ring-sky-200 dark:border-slate-700 dark:bg-slate-950 dark:text-white dark:focus:border-sky-500 dark:focus:ring-sky-900");
            // Value, oninput binder and SetUpdatesAttributeName together form a manual two-way
            // binding: each keystroke writes _newFilterName, and the renderer knows the browser
            // already changed the value, so it does not overwrite the text while the user types.
            builder.AddAttribute(39, "value", BindConverter.FormatValue(_newFilterName));
            builder.AddAttribute(40, "oninput", EventCallback.Factory.CreateBinder(this, value => _newFilterName = value, _newFilterName));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(41, "\n                    ");

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "mt-2 flex gap-2");

            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "type", "button");
            builder.AddAttribute(46, "class", "am-action-btn am-action-btn--primary !h-8");
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveNewFilter));
            builder.AddContent(48, localizer["Save"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(49, "\n                        ");

            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "type", "button");
            builder.AddAttribute(52, "class", "am-action-btn am-action-btn--subtle !h-8");
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelSave));
            builder.AddContent(54, localizer["Cancel"].Value);
            builder.CloseElement();

            builder.CloseElement(); // Close button row
            builder.CloseElement(); // Close space-y div
            builder.CloseElement(); // Close save panel
        }

        builder.CloseElement(); // Close outer div
    }

    /// <summary>
    /// Clearing the name only on close means reopening always starts with an empty field.
    /// </summary>
    private void OnToggleSaveMode()
    {
        _showSaveFilterInput = !_showSaveFilterInput;
        if (!_showSaveFilterInput)
        {
            _newFilterName = string.Empty;
        }
    }

    /// <summary>
    /// Handlers created through EventCallback.Factory with this component re-render it on their
    /// own, but a call from outside does not, hence the explicit StateHasChanged.
    /// </summary>
    public void ToggleSaveMode()
    {
        OnToggleSaveMode();
        StateHasChanged();
    }

    /// <summary>
    /// Blank or whitespace-only names are ignored and the panel stays open. The name is cleared and
    /// the panel closed only after the parent's callback finishes, so if it throws the typed text
    /// stays in place.
    /// </summary>
    private async Task OnSaveNewFilter()
    {
        if (!string.IsNullOrWhiteSpace(_newFilterName))
        {
            await OnSaveFilter.InvokeAsync(_newFilterName);
            _newFilterName = string.Empty;
            _showSaveFilterInput = false;
        }
    }

    private void OnCancelSave()
    {
        _newFilterName = string.Empty;
        _showSaveFilterInput = false;
    }

    /// <summary>
    /// Builds one filter entry as its own fragment, so its sequence numbers restart at 0
    /// independently of the caller. UseButtonStyle picks Syncfusion buttons with a trash icon, or
    /// else a plain chip with a small round delete badge.
    /// </summary>
    private RenderFragment RenderFilterButton(string? name, Func<Task> onApply, Func<Task> onDelete)
    {
        return builder =>
        {
            if (UseButtonStyle)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "flex items-center bg-white dark:bg-gray-800 rounded border px-1 py-1");

                builder.OpenComponent<SfButton>(2);
                builder.AddAttribute(3, "CssClass", "e-medium e-flat");
                builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create(this, onApply));
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(b =>
                {
                    b.AddContent(6, name);
                }));
                builder.CloseComponent();

                if (ShowDeleteButtons)
                {
                    builder.OpenComponent<SfButton>(7);
                    builder.AddAttribute(8, "CssClass", "e-medium e-flat x-self-color !text-red-400");
                    builder.AddAttribute(9, "OnClick", EventCallback.Factory.Create(this, onDelete));
                    builder.AddAttribute(10, "ChildContent", (RenderFragment)(b =>
                    {
                        b.OpenElement(11, "span");
                        b.AddAttribute(12, "class", "e-btn-icon e-icons e-trash");
                        b.CloseElement();
                    }));
                    builder.CloseComponent();
                }

                builder.CloseElement(); // Close outer div
            }
            else
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "relative group");

                builder.OpenElement(2, "button");
                builder.AddAttribute(3, "class",
                    "px-2 py-1 rounded bg-gray-100 dark:bg-gray-700 text-gray-600 dark:text-gray-300 hover:bg-gray-200 dark:hover:bg-gray-600 transition-colors");
                builder.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, onApply));
                builder.AddContent(5, name);
                builder.CloseElement(); // Close button

                // The badge sits in the chip's top-right corner and is invisible until the
                // wrapper, marked as a hover group, is hovered.
                if (ShowDeleteButtons)
                {
                    builder.OpenElement(6, "button");
                    builder.AddAttribute(7, "class",
                        "absolute -top-1 -right-1 w-4 h-4 bg-red-500 text-white rounded-full text-xs opacity-0 group-hover:opacity-100 transition-opacity hover:bg-red-600");
                    builder.AddAttribute(8, "onclick", EventCallback.Factory.Create(this, onDelete));
                    builder.AddAttribute(9, "title", (string)localizer["Delete"]);
                    // Stops the delete click from bubbling to ancestor elements, so only the
                    // delete handler reacts.
                    builder.AddEventStopPropagationAttribute(10, "onclick", true);
                    builder.AddContent(11, "×");
                    builder.CloseElement(); // Close delete button
                }

                builder.CloseElement(); // Close wrapper div
            }
        };
    }
}
