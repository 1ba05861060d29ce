/*
 * Renders a trigger button that opens a menu of items and reports the chosen item's Id to the
 * parent through OnItemSelected. Opening only flips _isOpen. The next render draws a transparent
 * full-screen backdrop, the trigger and the menu. OnAfterRenderAsync then passes the menu and
 * wrapper ids and the element references to browser functions through JS interop, once per
 * opening, as tracked by _menuPrepared. Every way of closing (the backdrop, the trigger or a
 * selected item) goes through CloseMenuAsync, which calls the browser-side teardown only if setup
 * ran; DisposeAsync does the same when the component is removed.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Blazor.UI.RCL.Components.Common
{
    public class AmDropdownMenu : ApplicationComponentBase, IAsyncDisposable
    {
        #region Injections

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        #endregion

        #region Fields

        /// <summary>
        /// _isOpen decides what BuildRenderTree emits. _menuPrepared records that the interop setup
        /// for the current opening has run, and every path that opens or closes the menu resets it
        /// to false.
        /// </summary>
        private bool _isOpen;
        private bool _menuPrepared;
        private ElementReference _triggerRef;
        private ElementReference _menuRef;
        /// <summary>
        /// Each instance gets a fresh Guid in N format (32 hex digits, no hyphens), so several
        /// dropdowns on one page do not share the ids the interop calls receive.
        /// </summary>
        private readonly string _wrapperId = $"am-dropdown-wrapper-{Guid.NewGuid():N}";
        private readonly string _menuId = $"am-dropdown-menu-{Guid.NewGuid():N}";

        /// <summary>
        /// Three consecutive z-index values stack the layers while open: backdrop 2147483645,
        /// trigger 2147483646 (from GetButtonClass and GetButtonStyle) and menu 2147483647. This
        /// keeps the trigger clickable above the backdrop and the menu above both. The inline style
        /// constants carry the same values as the class lists.
        /// </summary>
        private const string BackdropCssClass = "fixed inset-0 z-[2147483645] cursor-default border-0 bg-transparent p-0";
        private const string MenuLayerCssClass = "am-menu fixed z-[2147483647] p-2";
        private const string BackdropStyle = "position:fixed;inset:0;z-index:2147483645;background:transparent;border:0;padding:0;";
        private const string MenuStyle = "position:fixed;z-index:2147483647;";

        #endregion

        #region Parameters

        [Parameter]
        public string ButtonCssClass { get; set; } = "am-dropdown-btn";

        [Parameter]
        public string WrapperCssClass { get; set; } = string.Empty;

        /// <summary>
        /// Also read by GetHorizontalAlignment: any value containing "left-" aligns the menu left,
        /// and anything else aligns it right.
        /// </summary>
        [Parameter]
        public string MenuCssClass { get; set; } = "right-0 top-[calc(100%+0.45rem)] min-w-[14rem]";

        [Parameter]
        public string? Content { get; set; }

        [Parameter]
        public string? IconCss { get; set; }

        [Parameter]
        public string? Title { get; set; }

        [Parameter]
        public string? AriaLabel { get; set; }

        /// <summary>
        /// Rendered in the given order, and each item becomes a separator, a section header or a
        /// clickable button.
        /// </summary>
        [Parameter]
        public IEnumerable<AmDropdownItem> Items { get; set; } = Array.Empty<AmDropdownItem>();

        [Parameter]
        public bool ShowCaret { get; set; } = true;

        [Parameter]
        public EventCallback<string> OnItemSelected { get; set; }

        [Parameter]
        public RenderFragment? TriggerContent { get; set; }

        [Parameter]
        public bool Disabled { get; set; }

        #endregion

        #region Rendering

        /// <summary>
        /// Sequence numbers are fixed literals, as the render-tree diff expects, and each loop
        /// iteration reuses the same numbers for its item.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", _wrapperId);
            builder.AddAttribute(2, "class", GetWrapperClass());
            // Stopping propagation keeps clicks on the backdrop, trigger or menu from reaching
            // click handlers on ancestor elements.
            builder.AddEventStopPropagationAttribute(3, "onclick", true);

            // The backdrop exists only while open and covers the viewport beneath the trigger, so
            // a click anywhere else lands on it and closes the menu. aria-hidden and tabindex -1
            // keep it out of the accessibility tree and the tab order.
            if (_isOpen)
            {
                builder.OpenElement(4, "button");
                builder.AddAttribute(5, "type", "button");
                builder.AddAttribute(6, "class", BackdropCssClass);
                builder.AddAttribute(7, "style", BackdropStyle);
                builder.AddAttribute(8, "aria-hidden", "true");
                builder.AddAttribute(9, "tabindex", "-1");
                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMenuAsync));
                builder.CloseElement();
            }

            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "class", GetButtonClass());
            builder.AddAttribute(14, "style", GetButtonStyle());
            // A null Title or AriaLabel omits the attribute, and Blazor omits disabled when it is
            // false, so an enabled button carries no disabled attribute.
            builder.AddAttribute(15, "title", Title);
            builder.AddAttribute(16, "aria-label", AriaLabel);
            builder.AddAttribute(17, "aria-haspopup", "menu");
            builder.AddAttribute(18, "aria-expanded", _isOpen);
            builder.AddAttribute(19, "disabled", Disabled);
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMenu));
            // _triggerRef is filled during rendering and used by the interop setup after render;
            // it holds nothing usable before the first render.
            builder.AddElementReferenceCapture(21, value => _triggerRef = value);

            // TriggerContent replaces the built-in icon, text and caret entirely. Otherwise each
            // of those three parts is emitted only when set: IconCss and Content must be
            // non-blank, and ShowCaret must be true.
            if (TriggerContent != null)
            {
                builder.AddContent(22, TriggerContent);
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(IconCss))
                {
                    builder.OpenElement(23, "i");
                    builder.AddAttribute(24, "class", IconCss);
                    builder.AddAttribute(25, "aria-hidden", "true");
                    builder.CloseElement();
                }

                if (!string.IsNullOrWhiteSpace(Content))
                {
                    builder.OpenElement(26, "span");
                    builder.AddContent(27, Content);
                    builder.CloseElement();
                }

                if (ShowCaret)
                {
                    builder.AddMarkupContent(28, "<i class=\"e-icons e-chevron-down text-[0.72rem] opacity-80\" aria-hidden=\"true\"></i>");
                }
            }

            builder.CloseElement();

            // The menu is emitted after the trigger and only while open, so its element and
            // _menuRef exist by the time OnAfterRenderAsync runs the setup.
            if (_isOpen)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "id", _menuId);
                builder.AddAttribute(31, "class", GetMenuClass());
                builder.AddAttribute(32, "style", MenuStyle);
                builder.AddAttribute(33, "role", "menu");
                builder.AddEventStopPropagationAttribute(34, "onclick", true);
                builder.AddElementReferenceCapture(35, value => _menuRef = value);

                foreach (var item in Items)
                {
                    // IsSeparator is checked first, so an item flagged as both separator and
                    // section header renders as a separator; only items that are neither become
                    // buttons.
                    if (item.IsSeparator)
                    {
                        builder.AddMarkupContent(36, "<div class=\"am-menu__separator\" role=\"separator\"></div>");
                    }
                    else if (item.IsSectionHeader)
                    {
                        builder.OpenElement(37, "div");
                        builder.AddAttribute(38, "class", "am-menu__section-header");
                        builder.AddAttribute(39, "role", "presentation");
                        builder.AddContent(40, item.Text);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(41, "button");
                        builder.AddAttribute(42, "type", "button");
                        builder.AddAttribute(43, "class", GetItemClass(item));
                        builder.AddAttribute(44, "role", "menuitem");
                        builder.AddAttribute(45, "disabled", item.Disabled);
                        // The lambda captures this iteration's item, so each button passes its own
                        // item to SelectItemAsync.
                        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectItemAsync(item)));

                        if (!string.IsNullOrWhiteSpace(item.IconCss))
                        {
                            builder.OpenElement(47, "i");
                            builder.AddAttribute(48, "class", item.IconCss);
                            builder.AddAttribute(49, "aria-hidden", "true");
                            builder.CloseElement();
                        }

                        builder.OpenElement(50, "span");
                        builder.AddContent(51, item.Text);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        #endregion

        #region Private Methods

        private string GetWrapperClass()
        {
            return string.IsNullOrWhiteSpace(WrapperCssClass)
                ? "relative inline-flex"
                : $"relative inline-flex {WrapperCssClass}";
        }

        /// <summary>
        /// Examples: the default ButtonCssClass gives "am-dropdown-btn" when closed and
        /// "am-dropdown-btn relative z-[2147483646]" when open. A blank ButtonCssClass gives ""
        /// when closed and only the overlay classes when open.
        /// </summary>
        private string GetButtonClass()
        {
            string openOverlayClasses = _isOpen
                ? "relative z-[2147483646]"
                : string.Empty;

            if (string.IsNullOrWhiteSpace(ButtonCssClass))
            {
                return string.IsNullOrWhiteSpace(openOverlayClasses)
                    ? string.Empty
                    : openOverlayClasses;
            }

            return string.IsNullOrWhiteSpace(openOverlayClasses)
                ? ButtonCssClass
                : $"{ButtonCssClass} {openOverlayClasses}";
        }

        private string? GetButtonStyle()
        {
            return _isOpen
                ? "position:relative;z-index:2147483646;"
                : null;
        }

        /// <summary>
        /// Trim only removes the trailing space left when MenuCssClass is empty, which yields
        /// "am-menu fixed z-[2147483647] p-2".
        /// </summary>
        private string GetMenuClass()
        {
            return $"am-menu fixed z-[2147483647] p-2 {MenuCssClass}".Trim();
        }

        /// <summary>
        /// Example: CssClass "danger" on a disabled item gives "am-menu__item danger
        /// am-menu__item--disabled".
        /// </summary>
        private static string GetItemClass(AmDropdownItem item)
        {
            string css = "am-menu__item";

            if (!string.IsNullOrWhiteSpace(item.CssClass))
            {
                css += $" {item.CssClass}";
            }

            if (item.Disabled)
            {
                css += " am-menu__item--disabled";
            }

            return css;
        }

        #endregion

        #region Interaction

        /// <summary>
        /// Runs after every render but acts only on the first render after an opening.
        /// _menuPrepared is set before the awaits, so a render triggered while the interop calls
        /// are pending does not repeat them. moveElementToBody is awaited before
        /// setupAmDropdownMenu, which receives the trigger and menu references, the result of
        /// GetHorizontalAlignment and the literal 8.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (_isOpen && !_menuPrepared)
            {
                _menuPrepared = true;

                await JSRuntime.InvokeVoidAsync("moveElementToBody", _menuId, _wrapperId);
                await JSRuntime.InvokeVoidAsync(
                    "setupAmDropdownMenu",
                    _triggerRef,
                    _menuRef,
                    GetHorizontalAlignment(),
                    8);
            }
        }

        /// <summary>
        /// Opening only sets state: the re-render that follows the event callback draws the menu,
        /// and OnAfterRenderAsync then does the interop. When Disabled is true, a click that still
        /// arrives does nothing.
        /// </summary>
        private async Task ToggleMenu()
        {
            if (Disabled)
            {
                return;
            }

            if (_isOpen)
            {
                await CloseMenuAsync();
                return;
            }

            _isOpen = true;
            _menuPrepared = false;
        }

        /// <summary>
        /// State is reset after the try whether teardown ran, was skipped or threw, so the next
        /// render removes the backdrop and the menu. When this is called from a click, that
        /// re-render comes from the event callback.
        /// </summary>
        private async Task CloseMenuAsync()
        {
            try
            {
                if (_menuPrepared)
                {
                    await JSRuntime.InvokeVoidAsync("teardownAmDropdownMenu", _menuId, _wrapperId);
                }
            }
            catch
            {
                // Teardown can legitimately fail during disconnect/reconciliation.
            }

            _isOpen = false;
            _menuPrepared = false;
        }

        /// <summary>
        /// Without KeepOpenOnClick, it closes the menu, requests a render, yields and waits 50 ms,
        /// then raises OnItemSelected, so the render that removes the menu is requested before the
        /// parent handles the Id. With KeepOpenOnClick, the parent is told first and the still-open
        /// menu re-renders afterwards, showing any changes the parent made to Items.
        /// </summary>
        private async Task SelectItemAsync(AmDropdownItem item)
        {
            if (item.Disabled)
            {
                return;
            }

            if (!item.KeepOpenOnClick)
            {
                await CloseMenuAsync();
                await InvokeAsync(StateHasChanged);

                await Task.Yield();
                await Task.Delay(50);

                await OnItemSelected.InvokeAsync(item.Id);
            }
            else
            {
                await OnItemSelected.InvokeAsync(item.Id);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Example: the default "right-0 top-[calc(100%+0.45rem)] min-w-[14rem]" gives "right", and
        /// "left-0 top-full" gives "left". The test is a case-insensitive substring match, so
        /// "md:left-4" also counts as left.
        /// </summary>
        private string GetHorizontalAlignment()
        {
            return MenuCssClass.Contains("left-", StringComparison.OrdinalIgnoreCase)
                ? "left"
                : "right";
        }

        /// <summary>
        /// Tears down only if setup ran for a menu that is still open. Any exception from the
        /// interop call is swallowed, so this call never makes disposal throw.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (_menuPrepared)
            {
                try
                {
                    await JSRuntime.InvokeVoidAsync("teardownAmDropdownMenu", _menuId, _wrapperId);
                }
                catch
                {
                }
            }
        }

        #endregion
    }
}
