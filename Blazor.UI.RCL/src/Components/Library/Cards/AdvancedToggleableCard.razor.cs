/*
 * Renders a dashboard card in one of three layouts: the normal card with header and content, a
 * compact placeholder when IsVisible is false, and a fixed fullscreen overlay that can be entered
 * from either. The fullscreen state lives in _isFullscreen, which OnParametersSet seeds from
 * StartFullscreen and the header and placeholder buttons flip; the class and style helpers read it
 * to choose markup for the current layout. After each render, OnAfterRenderAsync matches the page
 * scroll lock to that state and attaches or detaches the cardMasonry height resizer by element id.
 * A [JSInvokable] callback passes finished drags to the parent, and DisposeAsync releases the lock
 * and the resizer.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Blazor.UI.RCL.Components.Library.Cards;

/// <summary>
/// Implements IAsyncDisposable so Blazor calls DisposeAsync when the card leaves the render tree,
/// which is where page scroll and the script-side resizer are released.
/// </summary>
public class AdvancedToggleableCard : ApplicationComponentBase, IAsyncDisposable
{
    #region Parameters - AdvancedToggleableCard Specific
    
    /// <summary>
    /// Used for the scroll-lock script and for the cardMasonry resizer init and dispose calls.
    /// </summary>
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    /// <summary>
    /// Supplies the localized "Hidden" label shown in the placeholder.
    /// </summary>
    [Inject] private IStringLocalizer<LocalizationResources.AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// Controls visibility of the card content
    /// </summary>
    [Parameter] public bool IsVisible { get; set; } = true;
    
    [Parameter] public int CurrentOrder { get; set; }
    /// <summary>
    /// Current column position (1 or 2 for two-column layout)
    /// </summary>
    [Parameter] public int CurrentColumn { get; set; } = 1;
    
    /// <summary>
    /// Called when the column changes
    /// </summary>
    [Parameter] public EventCallback<int> OnColumnChanged { get; set; }

    /// <summary>
    /// Callback for moving the card up
    /// </summary>
    [Parameter] public EventCallback OnMoveUp { get; set; }
    
    /// <summary>
    /// Callback for moving the card down
    /// </summary>
    [Parameter] public EventCallback OnMoveDown { get; set; }
    
    /// <summary>
    /// Called when visibility toggled (Hide/Show)
    /// </summary>
    [Parameter] public EventCallback OnVisibilityToggle { get; set; }

    /// <summary>
    /// Card title
    /// </summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>
    /// Card title customization
    /// </summary>
    [Parameter] public RenderFragment? TitleFragment { get; set; }

    /// <summary>
    /// Card subtitle
    /// </summary>
    [Parameter] public string? Subtitle { get; set; }

    /// <summary>
    /// Icon CSS class
    /// </summary>
    [Parameter] public string? IconClass { get; set; }

    /// <summary>
    /// Icon color class
    /// </summary>
    [Parameter] public string IconColorClass { get; set; } = "text-blue-500";

    /// <summary>
    /// Additional CSS classes for the card
    /// </summary>
    [Parameter] public string? CssClass { get; set; }

    /// <summary>
    /// Card content
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Enables showing or hiding the fullscreen expander icon in the header
    /// </summary>
    [Parameter] public bool SupportsFullscreen { get; set; } = false;

    /// <summary>
    /// Card ID
    /// </summary>
    [Parameter] public string CardId { get; set; } = string.Empty;

    /// <summary>
    /// Maximum height for content area (CSS value)
    /// </summary>
    [Parameter] public string ContentMaxHeight { get; set; } = "60vh";

    /// <summary>
    /// When true, do not wrap content in an extra scrollable pane; child fills the card (e.g. virtualized grid).
    /// </summary>
    [Parameter] public bool ChildHandlesScroll { get; set; } = false;

    /// <summary>
    /// Explicit height in pixels for the content area. Takes priority over ContentMaxHeight.
    /// </summary>
    [Parameter] public int? ContentHeightPx { get; set; } = null;

    /// <summary>
    /// Minimum allowed content height during drag and clamping (px).
    /// </summary>
    [Parameter] public int MinContentHeightPx { get; set; } = 120;

    /// <summary>
    /// Maximum allowed content height during drag and clamping (px).
    /// </summary>
    [Parameter] public int MaxContentHeightPx { get; set; } = 1200;

    /// <summary>
    /// Shows a drag handle at the bottom of the card to manually resize the content area height.
    /// </summary>
    [Parameter] public bool EnableHeightResize { get; set; } = false;

    /// <summary>
    /// Fired after the user finishes dragging the resize handle.
    /// </summary>
    [Parameter] public EventCallback<int> OnContentHeightChanged { get; set; }

    /// <summary>
    /// Open in fullscreen overlay mode. Set true to start in fullscreen, or control via code.
    /// </summary>
    [Parameter] public bool StartFullscreen { get; set; } = false;
    /// <summary>
    /// Decides the layout on every render, even over IsVisible. It changes on button clicks and on
    /// a change of StartFullscreen, not on every parameter pass.
    /// </summary>
    private bool _isFullscreen = false;
    /// <summary>
    /// Last StartFullscreen value applied. OnParametersSet compares against it so an unchanged
    /// parameter doesn't undo a user's toggle.
    /// </summary>
    private bool _lastStartFullscreen = false;

    /// <summary>
    /// Called when fullscreen state changes (via maximize or close button)
    /// </summary>
    [Parameter] public EventCallback<bool> OnFullscreenChanged { get; set; }

    #endregion

    /// <summary>
    /// Generated once per instance and readonly, so the id stays the same across renders and two
    /// cards on one page never share it; the resizer script finds the content element by this id.
    /// </summary>
    private readonly string _contentContainerId = $"card-content-{Guid.NewGuid():N}";
    /// <summary>
    /// Id of the drag handle element, passed to both initCardHeightResizer and
    /// disposeCardHeightResizer so each call targets this card's handle.
    /// </summary>
    private readonly string _resizeHandleId = $"card-resize-{Guid.NewGuid():N}";
    private bool _isHeightResizerInitialized;
    /// <summary>
    /// Created on the first render and handed to the resizer script, which can use it to call
    /// OnContentHeightDragEnded; DisposeAsync releases it.
    /// </summary>
    private DotNetObjectReference<AdvancedToggleableCard>? _dotNetRef;

    /// <summary>
    /// Shared by every icon button in the header and the placeholder so they look the same.
    /// </summary>
    private const string IconButtonClass = "am-action-btn am-action-btn--icon-sm";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetCardWrapperClass());

        // The backdrop sits behind the fullscreen card. Clicking outside the card closes
        // fullscreen through CloseFullscreen.
        if (_isFullscreen)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "fullscreen-backdrop");
            // An EventCallback created with this component as receiver makes Blazor re-render the
            // card after the handler finishes, so the new _isFullscreen value shows at once.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseFullscreen));
            builder.CloseElement();
        }

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", GetCardContainerClass());

        // Fullscreen beats hiding: a hidden card opened from the placeholder's fullscreen button
        // renders its full header and content inside the overlay.
        if (IsVisible || _isFullscreen)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", GetCardInnerClass());

            // Header
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", GetHeaderClass());

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "flex min-w-0 items-center");
            if (!string.IsNullOrEmpty(IconClass))
            {
                builder.OpenElement(13, "i");
                builder.AddAttribute(14, "class", $"{IconClass} {IconColorClass} mr-1.5 text-sm");
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(Title))
            {
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", GetTitleClass());
                builder.AddContent(17, Title);
                builder.CloseElement();
            }
            if (TitleFragment != null)
            {
                builder.AddContent(18, TitleFragment);
            }
            // The subtitle is dropped in fullscreen, where the header shows only icon and title.
            // For example, Subtitle "Q3" renders as "(Q3)" only in the normal layout.
            if (!string.IsNullOrEmpty(Subtitle) && !_isFullscreen)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "ml-2 text-xs text-gray-500");
                builder.AddContent(21, "(");
                builder.AddContent(22, Subtitle);
                builder.AddContent(23, ")");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "ml-3 flex flex-shrink-0 items-center gap-1.5");
            // The header never shows both buttons together: maximize appears only in the normal
            // layout of a card that opts in with SupportsFullscreen, and close appears only in
            // fullscreen.
            if (SupportsFullscreen && !_isFullscreen)
            {
                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "class", IconButtonClass);
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFullscreen));
                builder.AddAttribute(29, "title", "Fullscreen");
                builder.AddMarkupContent(30, "<i class=\"e-icons e-full-screen\"></i>");
                builder.CloseElement();
            }
            if (_isFullscreen)
            {
                builder.OpenElement(31, "button");
                builder.AddAttribute(32, "class", IconButtonClass);
                builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseFullscreen));
                builder.AddAttribute(34, "title", "Close");
                builder.AddMarkupContent(35, "<i class=\"e-icons e-close\"></i>");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();

            // Content
            builder.OpenElement(36, "div");
            // In the normal layout the body class has relative positioning, which anchors the
            // absolutely positioned resize handle to the bottom of the content area.
            builder.AddAttribute(37, "class", GetContentHostClass());

            builder.OpenElement(38, "div");
            // The resizer script looks up this element by the id, so the id must stay on the
            // element that holds ChildContent.
            builder.AddAttribute(39, "id", _contentContainerId);
            builder.AddAttribute(40, "class", GetContentContainerClass());
            // Gives an explicit or maximum height in the normal layout, or no style in fullscreen,
            // where the flex layout fills the overlay.
            builder.AddAttribute(41, "style", GetContentContainerStyle());
            builder.AddContent(42, ChildContent);
            builder.CloseElement();

            // Same conditions as shouldAttachResizer in OnAfterRenderAsync, except IsVisible is
            // implied by this branch. Keeping them aligned means the script is attached only while
            // the handle element exists.
            if (EnableHeightResize && !_isFullscreen)
            {
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "id", _resizeHandleId);
                builder.AddAttribute(45, "class", "card-height-resize-handle");
                builder.AddAttribute(46, "title", "Drag to resize card height");
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(47, "div");
            // The placeholder replaces the card body while IsVisible is false. CssClass is
            // appended here as well as on the visible card, so caller styling also reaches the
            // collapsed form.
            builder.AddAttribute(48, "class", "am-hidden-card-placeholder " + CssClass);

            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "flex flex-wrap items-start justify-between gap-2");

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "flex min-w-0 flex-1 items-start gap-2 text-gray-600 dark:text-gray-400");
            if (!string.IsNullOrEmpty(IconClass))
            {
                builder.OpenElement(53, "i");
                builder.AddAttribute(54, "class", $"{IconClass} {IconColorClass} mt-0.5 shrink-0");
                builder.CloseElement();
            }
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "min-w-0 flex-1");
            if (!string.IsNullOrEmpty(Title))
            {
                builder.OpenElement(57, "span");
                builder.AddAttribute(58, "class", "block min-w-0 break-words font-medium");
                builder.AddContent(59, Title);
                builder.CloseElement();
            }
            if (TitleFragment != null)
            {
                builder.OpenElement(60, "span");
                builder.AddAttribute(61, "class", "block min-w-0 break-words font-medium");
                builder.AddContent(62, TitleFragment);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "flex flex-shrink-0 flex-col items-end gap-1 self-start");

            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "flex items-center gap-1");
            builder.OpenElement(67, "button");
            builder.AddAttribute(68, "class", IconButtonClass);
            // This button is always offered in the placeholder. It sets _isFullscreen, so the
            // hidden card's content opens in the overlay without IsVisible changing.
            builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFullscreen));
            builder.AddAttribute(70, "title", "View fullscreen");
            builder.AddMarkupContent(71, "<i class=\"e-icons e-full-screen\"></i>");
            builder.CloseElement();
            // The "Show card" button appears only when a parent handles OnVisibilityToggle. The
            // card never sets IsVisible itself; the parent must pass the new value back.
            if (OnVisibilityToggle.HasDelegate)
            {
                builder.OpenElement(72, "button");
                builder.AddAttribute(73, "class", IconButtonClass);
                builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnVisibilityToggle.InvokeAsync()));
                builder.AddAttribute(75, "title", "Show card");
                builder.AddMarkupContent(76, "<i class=\"e-icons e-eye\"></i>");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(77, "span");
            builder.AddAttribute(78, "class", "text-right text-xs text-gray-500 dark:text-gray-400");
            builder.AddContent(79, "(");
            // Shown as "(Hidden)" in the current culture, from the AppRes resources.
            builder.AddContent(80, localizer["Hidden"].Value);
            builder.AddContent(81, ")");
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Keep child content mounted while the card is hidden
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "hidden");
            // While the placeholder is up, ChildContent is still rendered, inside an element with
            // the hidden class, so it keeps being built and receiving parameters.
            builder.AddContent(84, ChildContent);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // The style block is emitted after the card markup on every render of each instance, so
        // the card needs no separate stylesheet.
        builder.AddMarkupContent(85, CardStyles);
    }

    /// <summary>
    /// StartFullscreen acts as an edge trigger. If the parent keeps passing false after the user
    /// opened fullscreen, _lastStartFullscreen is also false, nothing changes and the overlay stays
    /// open; only a switch to true (or back to false) overrides the current state.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (StartFullscreen != _lastStartFullscreen)
        {
            _isFullscreen = StartFullscreen;
            _lastStartFullscreen = StartFullscreen;
        }
    }

    private string GetCardWrapperClass()
    {
        return "";
    }

    /// <summary>
    /// Returns the fixed overlay class in fullscreen, which is positioned to cover the viewport
    /// above the backdrop, or no class in the normal layout.
    /// </summary>
    private string GetCardContainerClass()
    {
        // Container holds both normal and fullscreen states
        if (_isFullscreen)
        {
            // Use a dedicated overlay class to maximize available window area.
            return "card-fullscreen-container";
        }
        return "";
    }

    private string GetCardInnerClass()
    {
        // The actual card element styling
        if (_isFullscreen)
        {
            return "card-fullscreen-inner";
        }
        // Trim drops the trailing space left when CssClass is null, giving exactly the four base
        // classes.
        return ("e-card am-card am-settings-surface am-rc-dashboard-card " + (CssClass ?? string.Empty)).Trim();
    }

    private string GetHeaderClass()
    {
        if (_isFullscreen)
        {
            return "card-fullscreen-header";
        }
        return "e-card-header am-rc-dashboard-card__header";
    }

    private string GetTitleClass()
    {
        if (_isFullscreen)
        {
            return "font-semibold text-lg text-gray-900 dark:text-white";
        }
        return "am-rc-dashboard-card__title";
    }

    /// <summary>
    /// Chooses between overflow-y auto, where the card scrolls its content, and overflow hidden
    /// with ChildHandlesScroll, where the child such as a virtualized grid scrolls itself.
    /// Fullscreen uses its own scrolling content class regardless.
    /// </summary>
    private string GetContentContainerClass()
    {
        if (_isFullscreen)
        {
            return "card-fullscreen-content";
        }

        if (!ChildHandlesScroll)
        {
            return "am-rc-dashboard-card__content";
        }

        return "am-rc-dashboard-card__content--child-scroll";
    }

    private string GetContentHostClass()
    {
        if (_isFullscreen)
        {
            return "relative flex-1 min-h-0 flex flex-col";
        }

        return "am-rc-dashboard-card__body";
    }

    /// <summary>
    /// Order of priority: fullscreen gives no style, then ContentHeightPx, then ContentMaxHeight.
    /// </summary>
    private string? GetContentContainerStyle()
    {
        if (_isFullscreen)
        {
            return null;
        }

        if (ContentHeightPx.HasValue)
        {
            // Math.Clamp keeps the height between the two bounds and throws if MinContentHeightPx
            // exceeds MaxContentHeightPx. With the defaults 120 and 1200, a value of 50 gives
            // "height: 120px;" and 2000 gives "height: 1200px;".
            var clamped = Math.Clamp(ContentHeightPx.Value, MinContentHeightPx, MaxContentHeightPx);
            return $"height: {clamped}px;";
        }

        // An empty value or the literal "none" leaves the height unbounded. The default "60vh"
        // gives "max-height: 60vh;".
        if (!string.IsNullOrEmpty(ContentMaxHeight) && ContentMaxHeight != "none")
        {
            return $"max-height: {ContentMaxHeight};";
        }

        return null;
    }

    /// <summary>
    /// Flips the state and reports the new value. From the header it only ever opens the overlay,
    /// because that button is rendered only outside fullscreen; from the placeholder it opens a
    /// hidden card.
    /// </summary>
    private async Task ToggleFullscreen()
    {
        _isFullscreen = !_isFullscreen;
        await OnFullscreenChanged.InvokeAsync(_isFullscreen);
    }

    private async Task CloseFullscreen()
    {
        // Always ends fullscreen and reports false, whether called from the close button or the
        // backdrop.
        _isFullscreen = false;
        await OnFullscreenChanged.InvokeAsync(false);
    }

    private void OnDialogBackdropClick(MouseEventArgs e)
    {
        _ = CloseFullscreen();
    }

    private async Task OnColumnChangedInternal(ChangeEventArgs e)
    {
        if (int.TryParse(e.Value?.ToString(), out var newColumn))
        {
            CurrentColumn = newColumn;
            await OnColumnChanged.InvokeAsync(newColumn);
        }
    }

    // ============================================================================
    // FULLSCREEN SCROLL LOCK
    // ============================================================================

    private bool? _appliedScrollLock;

    /// <summary>
    /// Runs after every render, so the script-side effects (scroll lock and resizer) follow
    /// whatever layout was just rendered.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The reference is created before the resizer can be initialized below, so the first
        // initCardHeightResizer call already receives a live reference.
        if (firstRender)
            _dotNetRef = DotNetObjectReference.Create(this);

        // _appliedScrollLock starts as null, so the first render always makes one call: null
        // differs from false, SetPageScrollLockAsync(false) clears any leftover overflow, and the
        // field becomes false. After that the script runs only when fullscreen actually changes.
        if (_appliedScrollLock != _isFullscreen)
        {
            await SetPageScrollLockAsync(_isFullscreen);
            _appliedScrollLock = _isFullscreen;
        }

        // The handle is rendered only when resizing is enabled, the card is visible and not
        // fullscreen, so this flag says whether the handle element exists in the current render.
        var shouldAttachResizer = EnableHeightResize && !_isFullscreen && IsVisible;

        if (shouldAttachResizer && !_isHeightResizerInitialized)
        {
            // Passes the handle id, the content container id, the .NET reference and the same
            // height bounds used for clamping, so the script and the component agree on limits.
            // The initialized flag ensures it runs once per appearance of the handle.
            await JSRuntime.InvokeVoidAsync(
                "cardMasonry.initCardHeightResizer",
                _resizeHandleId,
                _contentContainerId,
                _dotNetRef,
                MinContentHeightPx,
                MaxContentHeightPx);
            _isHeightResizerInitialized = true;
        }
        else if (!shouldAttachResizer && _isHeightResizerInitialized)
        {
            // Runs when the handle has just disappeared (card hidden, fullscreen opened or
            // resizing disabled). Resetting the flag lets the next appearance initialize again.
            await JSRuntime.InvokeVoidAsync("cardMasonry.disposeCardHeightResizer", _resizeHandleId);
            _isHeightResizerInitialized = false;
        }

    }

    /// <summary>
    /// Reports a finished drag to the parent after clamping again, so a value outside the bounds
    /// never escapes. For example, 1500 with the defaults is reported as 1200. The card stores
    /// nothing itself; the height persists in the rendered style only if the parent passes it back
    /// through ContentHeightPx.
    /// </summary>
    [JSInvokable]
    public async Task OnContentHeightDragEnded(int heightPx)
    {
        var clamped = Math.Clamp(heightPx, MinContentHeightPx, MaxContentHeightPx);
        await OnContentHeightChanged.InvokeAsync(clamped);
    }

    /// <summary>
    /// Unlocks page scroll and disposes the resizer even if this card was never fullscreen or
    /// resizable, so a closed card cannot leave the page unscrollable.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _dotNetRef?.Dispose();
        try
        {
            await SetPageScrollLockAsync(false);
            await JSRuntime.InvokeVoidAsync("cardMasonry.disposeCardHeightResizer", _resizeHandleId);
            _isHeightResizerInitialized = false;
        }
        catch { /* circuit already gone */ }
    }

    /// <summary>
    /// Locking sets overflow to hidden on both the html and body elements and adds the
    /// am-card-fullscreen-active class to each. Unlocking clears the inline overflow and removes
    /// the class, so page styles keyed on that class apply only while an overlay is open.
    /// </summary>
    private Task SetPageScrollLockAsync(bool lockScroll)
    {
        var js = lockScroll
            ? "document.documentElement.style.overflow='hidden';document.body.style.overflow='hidden';document.documentElement.classList.add('am-card-fullscreen-active');document.body.classList.add('am-card-fullscreen-active');"
            : "document.documentElement.style.overflow='';document.body.style.overflow='';document.documentElement.classList.remove('am-card-fullscreen-active');document.body.classList.remove('am-card-fullscreen-active');";
        return JSRuntime.InvokeVoidAsync("eval", js).AsTask();
    }

    /// <summary>
    /// The backdrop's z-index of 10038 sits one below the container's 10039, so the fullscreen card
    /// always stacks above the dimming layer. The html.maui-android rule widens the top and bottom
    /// insets to at least 24px and 16px in that environment.
    /// </summary>
    private const string CardStyles = """
<style>
    .fullscreen-backdrop {
        position: fixed;
        inset: 0;
        background: rgba(0, 0, 0, 0.5);
        z-index: 10038;
    }

    .card-fullscreen-container {
        position: fixed;
        top: max(env(safe-area-inset-top, 0px), 0px);
        right: 0;
        bottom: max(env(safe-area-inset-bottom, 0px), 0px);
        left: 0;
        display: flex;
        align-items: center;
        justify-content: center;
        padding: 1rem;
        z-index: 10039;
    }

    .card-fullscreen-inner {
        width: min(96vw, 82rem);
        max-width: 100%;
        height: min(88dvh, 60rem);
        max-height: 100%;
        min-height: 0;
        background: linear-gradient(180deg, rgba(255, 255, 255, 0.98), rgba(248, 250, 252, 0.96));
        border: 1px solid rgba(148, 163, 184, 0.24);
        border-radius: 1.5rem;
        box-shadow: 0 30px 65px rgba(15, 23, 42, 0.24);
        display: flex;
        flex-direction: column;
        overflow: hidden;
    }

    .dark .card-fullscreen-inner,
    .e-dark .card-fullscreen-inner {
        background: linear-gradient(180deg, rgba(2, 6, 23, 0.96), rgba(15, 23, 42, 0.94));
        border-color: rgba(71, 85, 105, 0.42);
        box-shadow: 0 34px 70px rgba(2, 6, 23, 0.52);
    }

    .card-fullscreen-header {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 0.75rem;
        padding: 1rem 1.15rem;
        border-bottom: 1px solid rgba(226, 232, 240, 0.9);
        background: rgba(255, 255, 255, 0.72);
        backdrop-filter: blur(18px);
        flex-shrink: 0;
    }

    .dark .card-fullscreen-header,
    .e-dark .card-fullscreen-header {
        border-bottom-color: rgba(51, 65, 85, 0.95);
        background: rgba(2, 6, 23, 0.72);
    }

    .card-fullscreen-content {
        flex: 1;
        min-height: 0;
        overflow: auto;
        padding: 1rem 1.15rem 1.15rem;
        overscroll-behavior: contain;
    }

    html.maui-android .card-fullscreen-container {
        top: max(env(safe-area-inset-top, 0px), 24px);
        bottom: max(env(safe-area-inset-bottom, 0px), 16px);
        padding: 1rem 0.75rem;
    }

    .card-height-resize-handle {
        position: absolute;
        left: 0.75rem;
        right: 0.75rem;
        bottom: 0.125rem;
        height: 8px;
        cursor: ns-resize;
        border-radius: 999px;
        background: linear-gradient(to right, transparent, rgba(148, 163, 184, 0.45), transparent);
        opacity: 0.75;
        transition: opacity 0.15s ease;
        z-index: 5;
    }

    .card-height-resize-handle:hover {
        opacity: 1;
        background: linear-gradient(to right, transparent, rgba(59, 130, 246, 0.65), transparent);
    }

    .am-hidden-card-placeholder {
        min-width: 0;
        border: 1px dashed rgba(148, 163, 184, 0.45);
        border-radius: 1.35rem;
        background: linear-gradient(180deg, rgba(248, 250, 252, 0.92), rgba(241, 245, 249, 0.9));
        padding: 0.95rem 1rem;
        box-shadow: inset 0 1px 0 rgba(255, 255, 255, 0.75);
    }

    .am-hidden-card-placeholder .font-medium {
        overflow-wrap: anywhere;
    }

    .dark .am-hidden-card-placeholder,
    .e-dark .am-hidden-card-placeholder {
        border-color: rgba(71, 85, 105, 0.65);
        background: linear-gradient(180deg, rgba(15, 23, 42, 0.9), rgba(15, 23, 42, 0.82));
        box-shadow: inset 0 1px 0 rgba(148, 163, 184, 0.06);
    }

    .am-rc-dashboard-card {
        position: relative;
        display: flex;
        min-height: 0;
        flex-direction: column;
        overflow: hidden;
        border: 1px solid rgba(226, 232, 240, 0.95) !important;
        border-radius: 1.4rem !important;
        background:
            radial-gradient(circle at top right, rgba(14, 165, 233, 0.12), transparent 34%),
            linear-gradient(180deg, rgba(255, 255, 255, 0.96), rgba(248, 250, 252, 0.96)) !important;
        box-shadow: 0 18px 40px rgba(15, 23, 42, 0.08) !important;
        backdrop-filter: blur(18px);
    }

    .dark .am-rc-dashboard-card,
    .e-dark .am-rc-dashboard-card {
        border-color: rgba(51, 65, 85, 0.95) !important;
        background:
            radial-gradient(circle at top right, rgba(34, 211, 238, 0.12), transparent 34%),
            linear-gradient(180deg, rgba(15, 23, 42, 0.96), rgba(2, 6, 23, 0.94)) !important;
        box-shadow: 0 22px 46px rgba(2, 6, 23, 0.3) !important;
    }

    .am-rc-dashboard-card__header {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 0.75rem;
        padding: 0.95rem 1rem 0.85rem;
        border-bottom: 1px solid rgba(226, 232, 240, 0.78);
        background: rgba(255, 255, 255, 0.56);
        backdrop-filter: blur(18px);
    }

    .dark .am-rc-dashboard-card__header,
    .e-dark .am-rc-dashboard-card__header {
        border-bottom-color: rgba(51, 65, 85, 0.85);
        background: rgba(15, 23, 42, 0.58);
    }

    .am-rc-dashboard-card__title {
        color: rgb(15 23 42);
        font-size: 0.86rem;
        font-weight: 700;
        letter-spacing: 0.02em;
    }

    .dark .am-rc-dashboard-card__title,
    .e-dark .am-rc-dashboard-card__title {
        color: rgb(241 245 249);
    }

    .am-rc-dashboard-card__body {
        position: relative;
        flex: 1 1 auto;
        min-height: 0;
    }

    .am-rc-dashboard-card__content {
        padding: 1rem;
        overflow-y: auto;
        overscroll-behavior: contain;
    }

    .am-rc-dashboard-card__content--child-scroll {
        padding: 1rem;
        overflow: hidden;
    }
</style>
""";
    
}
