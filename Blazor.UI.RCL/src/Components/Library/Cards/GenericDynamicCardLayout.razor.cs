/*
 * Renders a page's cards as items in a six-column masonry grid built from a stored per-page
 * layout, and lets the user hide, resize, reorder and move cards between columns. The layout lives
 * in _cardLayout, fetched from IPageCardLayoutService; each edit either calls the service or
 * changes the held CardConfig objects, then saves, re-renders and asks the browser-side
 * cardMasonry script to refresh or rebind drag-and-drop. When ForceSingleColumnOnMobile applies to
 * a narrow viewport, every card stacks in one column, and that sequence is kept in each card's
 * SingleColumnOrder option so the multi-column Order values stay unchanged. Masonry starts after a
 * render whenever _masonryInitialized is false, so clearing that flag makes the next render
 * rebuild it. The reorder mode and the hand preference are stored per user in key storage.
 */
using System.Runtime.CompilerServices;
using Blazor.Model.ViewModel;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.UI.RCL.Model;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;
using System.Text.Json;

namespace Blazor.UI.RCL.Components.Library.Cards;

public class GenericDynamicCardLayout : ApplicationComponentBase, IAsyncDisposable, IDisposable
{
    [Inject]
    private IStringLocalizer<LocalizationResources.AppRes> localizer { get; set; }
    /// <summary>
    /// Raised only by OnColumnWidthChangedInternal, after the new widths have been saved and the
    /// component has re-rendered, so the parent can refresh whatever depends on the column widths.
    /// </summary>
    [Parameter]
    public EventCallback OnColumnWidthChanged { get; set; }

    #region Parameters

    /// <summary>
    /// Unique identifier for this page's card layout configuration
    /// </summary>
    [Parameter, EditorRequired]
    public string PageId { get; set; } = string.Empty;

    /// <summary>
    /// Card definitions available for this page
    /// </summary>
    [Parameter, EditorRequired]
    public List<CardDefinition> CardDefinitions { get; set; } = [];

    /// <summary>
    /// RenderFragments for each card's content, keyed by CardId
    /// </summary>
    [Parameter, EditorRequired]
    public Dictionary<string, RenderFragment> CardContents { get; set; } = new();

    /// <summary>
    /// When true, no drag handle, width buttons or arrow controls are rendered, drag-and-drop is
    /// never bound, and height resizing is switched off for each card; only the hide button
    /// remains. Going from true back to false rebinds drag-and-drop in OnParametersSetAsync.
    /// </summary>
    [Parameter]
    public bool IsLocked { get; set; } = false;

    /// <summary>
    /// Switches on the stacked single-column layout for mobile viewports. When false,
    /// _isMobileViewport is forced to false and the viewport callback from the browser is ignored.
    /// </summary>
    [Parameter]
    public bool ForceSingleColumnOnMobile { get; set; } = false;

    /// <summary>
    /// Passed through NormalizeHandMode, so only "left" in any letter case selects the left-hand
    /// layout, and any other value, including null, gives "right". A value from user storage
    /// overrides it once that value has loaded.
    /// </summary>
    [Parameter]
    public string DefaultSingleColumnHandMode { get; set; } = "right";

    /// <summary>
    /// When set, it decides mobile mode outright: no viewport width is read, no viewport watcher is
    /// registered, and a change in this value between parameter sets forces masonry to start again.
    /// </summary>
    [Parameter]
    public bool? IsMobilePlatform { get; set; }

    #endregion

    #region Services

    [Inject]
    private IPageCardLayoutService LayoutService { get; set; } = null!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;

    [Inject]
    private IUserKeyStorageApiService UserKeyStorage { get; set; } = null!;

    #endregion

    #region State

    /// <summary>
    /// The layout currently shown. Single-column moves and service-driven moves replace it with a
    /// fresh copy from the service, while drag drops into columns and span changes edit its
    /// CardConfig objects in place and then save the whole object.
    /// </summary>
    private CardLayoutSettings? _cardLayout;
    private bool _showConfigurationPanel;
    /// <summary>
    /// Callback handle given to cardMasonry.initDragDrop. Each rebind disposes the old handle first
    /// and creates a new one, so the browser only holds the current reference.
    /// </summary>
    private DotNetObjectReference<GenericDynamicCardLayout>? _dotNetRef;
    /// <summary>
    /// Separate handle for the viewport watcher, so drag-and-drop rebinds, which dispose
    /// _dotNetRef, never cut off the resize notifications.
    /// </summary>
    private DotNetObjectReference<GenericDynamicCardLayout>? _viewportDotNetRef;
    /// <summary>
    /// Passed to each card as StartFullscreen; OnCardFullscreenChanged clears it when that card
    /// leaves fullscreen.
    /// </summary>
    private string? _fullscreenCardId;

    /// <summary>
    /// Layout mode: "dragdrop" for drag and drop with Masonry, "arrows" for classic arrow buttons
    /// </summary>
    private string _reorderMode = "dragdrop";
    /// <summary>
    /// Always "left" or "right", because every assignment goes through NormalizeHandMode;
    /// GetContainerClass maps it to a CSS class.
    /// </summary>
    private string _singleColumnHandMode = "right";
    /// <summary>
    /// User storage keys for the two per-user preferences; the option key below is stored inside
    /// each card's Options instead.
    /// </summary>
    private const string ReorderModeKey = "cardLayout_reorderMode";
    private const string SingleColumnHandModeKey = "cardLayout_singleColumnHandMode";
    /// <summary>
    /// Key in CardConfig.Options that holds a card's position in the stacked layout. It is written
    /// by SaveSingleColumnSequenceAsync and read by TryGetSingleColumnOrder.
    /// </summary>
    private const string SingleColumnOrderOptionKey = "SingleColumnOrder";
    /// <summary>
    /// IsLocked as of the previous parameter set, used to detect the move from locked to unlocked.
    /// </summary>
    private bool _wasLocked = false;

    /// <summary>
    /// Tracks if Masonry has been initialized to prevent re-entrancy issues
    /// </summary>
    private bool _masonryInitialized = false;
    /// <summary>
    /// Part of each card's render key; RefreshLayout increments it, which makes every
    /// AdvancedToggleableCard get discarded and created again instead of being reused.
    /// </summary>
    private int _layoutRenderVersion = 0;

    /// <summary>
    /// Key in CardConfig.Options for a card's resized content height in pixels; a missing key means
    /// no stored height.
    /// </summary>
    private const string CardContentHeightOptionKey = "ContentHeightPx";
    /// <summary>
    /// True when the stacked layout should be used. It is set by DetectMobileViewportAsync on first
    /// render, by OnViewportWidthChanged, and by IsMobilePlatform changes.
    /// </summary>
    private bool _isMobileViewport = false;

    // Container ID for JS interop
    private string _containerId => $"masonry-{PageId}";

    #endregion

    #region Rendering

    /// <summary>
    /// Builds the markup by hand. Each card becomes a keyed wrapper div carrying data attributes
    /// for span, zero-based column and sort order, followed by a style block and, when no columns
    /// are visible, an empty-state message. Sequence numbers are fixed per source position, as
    /// Blazor's diffing requires, so the same number must not be reused for a different call site.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Includes hidden cards, but only those whose column is visible and which have an entry in
        // CardContents, sorted by GetMasonrySortOrder.
        var orderedCards = GetAllCardsOrdered();

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", _containerId);
        builder.AddAttribute(2, "class", GetContainerClass());

        // One wrapper per card, keyed by CardId at the end of its attributes. Reordering therefore
        // moves the existing DOM elements instead of rewriting their contents, which keeps the
        // element ids used by the JS stable.
        foreach (var card in orderedCards)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "id", $"card-{card.CardId}");
            builder.AddAttribute(5, "class", "masonry-item");
            builder.AddAttribute(6, "data-card-id", card.CardId);
            // Hidden cards report a span of 1 whatever their stored ColumnSpan, so they take up no
            // more than one column in the grid.
            builder.AddAttribute(7, "data-span", card.IsVisible ? GetEffectiveSpan(card) : 1);
            builder.AddAttribute(8, "data-column", GetEffectiveColumnIndex(card));
            builder.AddAttribute(9, "data-order", GetMasonrySortOrder(card));
            builder.SetKey(card.CardId);

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "card-container relative group");

            if (card.IsVisible)
            {
                // Controls render only for visible, unlocked cards. Drag mode gets a hover drag
                // handle plus hide and width buttons, while arrows mode delegates everything to
                // CardReorderControls with every move callback wired in.
                if (!IsLocked)
                {
                    if (_reorderMode == "dragdrop")
                    {
                        // Drag handle
                        builder.OpenElement(12, "div");
                        builder.AddAttribute(13, "class", "drag-handle absolute top-2 left-2 z-20 opacity-0 pointer-events-none group-hover:opacity-100 group-hover:pointer-events-auto transition-opacity duration-200 cursor-grab active:cursor-grabbing touch-none select-none");
                        builder.OpenComponent<SfButton>(14);
                        builder.AddAttribute(15, "CssClass", "am-action-btn am-action-btn--icon-sm");
                        builder.AddAttribute(16, "IconCss", "e-icons e-drag-and-drop");
                        builder.AddAttribute(17, "IsPrimary", false);
                        builder.AddAttribute(18, "title", "Drag to reorder");
                        builder.CloseComponent();
                        builder.CloseElement();

                        // Hide and width controls
                        builder.OpenElement(20, "div");
                        builder.AddAttribute(21, "class", "absolute top-2 right-2 z-10 opacity-0 pointer-events-none group-hover:opacity-100 group-hover:pointer-events-auto transition-opacity duration-200");
                        builder.OpenElement(22, "div");
                        builder.AddAttribute(23, "class", "am-card-layout-controls");

                        builder.OpenComponent<SfButton>(24);
                        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleCardVisibility(card.CardId)));
                        builder.AddAttribute(26, "CssClass", "am-action-btn am-action-btn--icon-sm am-action-btn--primary");
                        builder.AddAttribute(27, "IconCss", "e-icons e-eye");
                        builder.AddAttribute(28, "IsPrimary", false);
                        builder.AddAttribute(29, "title", "Hide card");
                        builder.CloseComponent();

                        builder.AddMarkupContent(30, "<div class=\"am-card-layout-controls__divider\"></div>");

                        builder.OpenElement(31, "div");
                        builder.AddAttribute(32, "class", "flex items-center gap-1 px-1");
                        builder.AddMarkupContent(33, "<span class=\"text-[11px] font-semibold uppercase tracking-wide text-slate-500 dark:text-slate-400\">Width</span>");

                        builder.OpenComponent<SfButton>(34);
                        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DecreaseCardSpan(card.CardId)));
                        builder.AddAttribute(36, "CssClass", "am-action-btn am-action-btn--icon-sm");
                        builder.AddAttribute(37, "IconCss", "e-icons e-circle-remove");
                        builder.AddAttribute(38, "IsPrimary", false);
                        // The enable limits 1 and 6 match the checks in DecreaseCardSpan and
                        // IncreaseCardSpan, so a disabled button corresponds to a no-op handler.
                        builder.AddAttribute(39, "Disabled", card.ColumnSpan <= 1);
                        builder.AddAttribute(40, "title", "Decrease width");
                        builder.CloseComponent();

                        builder.OpenElement(42, "span");
                        builder.AddAttribute(43, "class", "w-5 text-center text-xs font-semibold text-slate-700 dark:text-slate-200");
                        builder.AddContent(44, card.ColumnSpan);
                        builder.CloseElement();

                        builder.OpenComponent<SfButton>(46);
                        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => IncreaseCardSpan(card.CardId)));
                        builder.AddAttribute(48, "CssClass", "am-action-btn am-action-btn--icon-sm");
                        builder.AddAttribute(49, "IconCss", "e-icons e-plus");
                        builder.AddAttribute(50, "IsPrimary", false);
                        builder.AddAttribute(51, "Disabled", card.ColumnSpan >= 6);
                        builder.AddAttribute(52, "title", "Increase width");
                        builder.CloseComponent();

                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenComponent<CardReorderControls>(53);
                        builder.AddAttribute(54, "CardId", card.CardId);
                        builder.AddAttribute(55, "CurrentColumn", card.Column);
                        builder.AddAttribute(56, "CurrentColumnSpan", card.ColumnSpan);
                        builder.AddAttribute(57, "IsVisible", card.IsVisible);
                        // An empty list is passed when no layout has loaded yet, so
                        // CardReorderControls always gets a non-null list.
                        builder.AddAttribute(58, "VisibleColumns", _cardLayout?.GetVisibleColumns() ?? new List<int>());
                        builder.AddAttribute(59, "OnMoveUp", EventCallback.Factory.Create<string>(this, MoveCardUp));
                        builder.AddAttribute(60, "OnMoveDown", EventCallback.Factory.Create<string>(this, MoveCardDown));
                        builder.AddAttribute(61, "OnMoveLeft", EventCallback.Factory.Create<string>(this, MoveCardLeft));
                        builder.AddAttribute(62, "OnMoveRight", EventCallback.Factory.Create<string>(this, MoveCardRight));
                        builder.AddAttribute(63, "OnToggleColumn", EventCallback.Factory.Create<string>(this, ToggleColumn));
                        builder.AddAttribute(64, "OnToggleVisibility", EventCallback.Factory.Create<string>(this, ToggleCardVisibility));
                        builder.AddAttribute(65, "OnIncreaseSpan", EventCallback.Factory.Create<string>(this, IncreaseCardSpan));
                        builder.AddAttribute(66, "OnDecreaseSpan", EventCallback.Factory.Create<string>(this, DecreaseCardSpan));
                        builder.CloseComponent();
                    }
                }
                else
                {
                    // Locked but visible cards keep only a plain hide button, so a card can still
                    // be hidden even when the layout cannot be rearranged.
                    builder.OpenElement(67, "div");
                    builder.AddAttribute(68, "class", "absolute top-2 right-2 z-10 opacity-0 pointer-events-none group-hover:opacity-100 group-hover:pointer-events-auto transition-opacity duration-200");
                    builder.OpenElement(69, "button");
                    builder.AddAttribute(70, "class", "am-action-btn am-action-btn--icon-sm");
                    builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleCardVisibility(card.CardId)));
                    builder.AddAttribute(72, "title", "Hide card");
                    builder.AddMarkupContent(73, "<i class=\"e-icons e-eye\"></i>");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.AddContent(74, RenderCard(card));
            }
            else
            {
                // Hidden cards still render through RenderCard, with IsVisible false and no
                // overlay controls.
                builder.AddContent(75, RenderCard(card));
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        // Emitted on every render next to the container. In single-column mode, hand-right aligns
        // cards to the start with the wide scroll gutter on the right, and hand-left aligns them
        // to the end with the gutter on the left. The drag classes are toggled outside this
        // component.
        builder.AddMarkupContent(77, """
            <style>
                .masonry-container {
                    position: relative;
                    min-height: 100px;
                    width: 100%;
                }
                .masonry-item {
                    box-sizing: border-box;
                    transition: transform 0.15s ease;
                }
                .single-column-container {
                    --single-column-edge-padding: 0.2rem;
                    --single-column-scroll-gutter: 2.5rem;
                    width: 100%;
                    min-height: 100px;
                    display: flex;
                    flex-direction: column;
                    gap: 1rem;
                    box-sizing: border-box;
                }
                .single-column-container .masonry-item {
                    position: relative;
                    width: min(100%, 44rem);
                    max-width: 100%;
                    left: auto;
                    top: auto;
                    margin-left: 0;
                    margin-right: 0;
                }
                .single-column-container.single-column-hand-right {
                    align-items: flex-start;
                    padding-left: var(--single-column-edge-padding);
                    padding-right: var(--single-column-scroll-gutter);
                }
                .single-column-container.single-column-hand-left {
                    align-items: flex-end;
                    padding-left: var(--single-column-scroll-gutter);
                    padding-right: var(--single-column-edge-padding);
                }
                .masonry-item.dragging {
                    opacity: 0.5;
                    transform: scale(0.98);
                }
                .masonry-item.drop-above {
                    box-shadow: 0 -3px 0 0 #6366f1;
                }
                .masonry-item.drop-below {
                    box-shadow: 0 3px 0 0 #6366f1;
                }
                .masonry-item-focused {
                    z-index: 100 !important;
                    position: relative;
                }
                .single-column-container .masonry-item-focused {
                    z-index: 20 !important;
                }
                .drag-handle {
                    cursor: grab;
                }
                .drag-handle:active {
                    cursor: grabbing;
                }
                .am-card-layout-controls {
                    display: flex;
                    align-items: center;
                    gap: 0.35rem;
                    padding: 0.35rem 0.45rem;
                    border: 1px solid rgba(148, 163, 184, 0.28);
                    border-radius: 0.95rem;
                    background: rgba(255, 255, 255, 0.9);
                    box-shadow: 0 10px 24px rgba(15, 23, 42, 0.12);
                    backdrop-filter: blur(14px);
                }
                .am-card-layout-controls__divider {
                    width: 1px;
                    height: 1.4rem;
                    background: rgba(148, 163, 184, 0.35);
                }
                .dark .am-card-layout-controls {
                    border-color: rgba(71, 85, 105, 0.62);
                    background: rgba(15, 23, 42, 0.92);
                    box-shadow: 0 14px 28px rgba(2, 6, 23, 0.35);
                }
                .dark .am-card-layout-controls__divider {
                    background: rgba(71, 85, 105, 0.7);
                }
            </style>
            """);

        // When no layout has loaded, GetVisibleColumnsOrdered falls back to all six columns, so
        // this message appears only for a loaded layout whose columns are all hidden.
        if (!GetVisibleColumnsOrdered().Any())
        {
            builder.AddMarkupContent(78, "<div class=\"text-center py-8 text-gray-400 italic\"><p>No columns configured</p></div>");
        }
    }

    #endregion

    #region Properties for External Access

    /// <summary>
    /// Gets the current layout settings
    /// </summary>
    public CardLayoutSettings? CurrentLayout => _cardLayout;

    /// <summary>
    /// Gets the current reorder mode ("dragdrop" or "arrows")
    /// </summary>
    public string ReorderMode => _reorderMode;

    /// <summary>
    /// Always "left" or "right"; change it through SetSingleColumnHandModeAsync so that it is also
    /// persisted.
    /// </summary>
    public string SingleColumnHandMode => _singleColumnHandMode;

    #endregion

    #region Lifecycle

    /// <summary>
    /// The hand mode is seeded from the parameter before anything is loaded, so a failed or empty
    /// storage lookup leaves the parameter's value in place. GetDefaultLayout is handed to the
    /// service as the builder for a default layout. The LayoutChanged subscription made here is
    /// removed in both dispose paths.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _singleColumnHandMode = NormalizeHandMode(DefaultSingleColumnHandMode);
        _cardLayout = await LayoutService.GetLayoutAsync(PageId, GetDefaultLayout);
        LayoutService.LayoutChanged += OnLayoutChanged;

        await LoadReorderModeAsync();
        await LoadSingleColumnHandModeAsync();
    }

    /// <summary>
    /// Loads the reorder mode preference from server storage
    /// </summary>
    private async Task LoadReorderModeAsync()
    {
        // Only the exact value "arrows" selects arrows mode; any other non-empty stored value
        // becomes "dragdrop", and a missing value or a failed load keeps the "dragdrop" default.
        try
        {
            var setting = await UserKeyStorage.GetByKeyAsync(ReorderModeKey);
            if (setting != null && !string.IsNullOrEmpty(setting.Value))
            {
                _reorderMode = setting.Value == "arrows" ? "arrows" : "dragdrop";
            }
        }
        catch
        {
            // Default to dragdrop if loading fails
        }
    }

    /// <summary>
    /// A blank or missing stored value leaves the seeded mode unchanged, and a failed lookup resets
    /// it to the normalized parameter default.
    /// </summary>
    private async Task LoadSingleColumnHandModeAsync()
    {
        try
        {
            var setting = await UserKeyStorage.GetByKeyAsync(SingleColumnHandModeKey);
            if (!string.IsNullOrWhiteSpace(setting?.Value))
            {
                _singleColumnHandMode = NormalizeHandMode(setting.Value);
            }
        }
        catch
        {
            _singleColumnHandMode = NormalizeHandMode(DefaultSingleColumnHandMode);
        }
    }

    /// <summary>
    /// For example, "LEFT" and "left" give "left", while null, "" or "up" give "right".
    /// </summary>
    private static string NormalizeHandMode(string? mode) =>
        string.Equals(mode, "left", StringComparison.OrdinalIgnoreCase) ? "left" : "right";

    /// <summary>
    /// Toggles the reorder mode between "dragdrop" and "arrows"
    /// </summary>
    public async Task ToggleReorderModeAsync()
    {
        // The in-memory mode flips before saving, so the switch still takes effect when storage
        // fails, because the catch below swallows the error.
        _reorderMode = _reorderMode == "dragdrop" ? "arrows" : "dragdrop";

        // Save preference
        try
        {
            // Looks the key up first so that an existing entry is updated and a missing one is
            // added.
            var existing = await UserKeyStorage.GetByKeyAsync(ReorderModeKey);
            if (existing != null)
            {
                await UserKeyStorage.UpdateByKeyAsync(ReorderModeKey, _reorderMode);
            }
            else
            {
                await UserKeyStorage.AddAsync(new UserKeyStorageDTO { Key = ReorderModeKey, Value = _reorderMode });
            }
        }
        catch { }

        // Re-initialize masonry if switching back to drag/drop
        if (_reorderMode == "dragdrop" && _masonryInitialized && !IsLocked)
        {
            await Task.Delay(100);
            _dotNetRef?.Dispose();
            _dotNetRef = DotNetObjectReference.Create(this);
            await JSRuntime.InvokeAsync<bool>("cardMasonry.initDragDrop", 
                _containerId, _dotNetRef);
        }

        // Layout structure changed - force full StateHasChanged to ensure CSS grid applies
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Reloads the layout whenever one is already held, which includes the first parameter set
    /// after OnInitializedAsync completes, so layouts saved elsewhere or a new PageId show up here.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Reload layout when PageId changes or layout is replaced externally (e.g., from server storage)
        // This handles cases where a new layout was loaded or saved from the server
        if (_cardLayout != null)
        {
            var newLayout = await LayoutService.GetLayoutAsync(PageId, GetDefaultLayout);
            _cardLayout = newLayout;
        }

        // A new IsMobilePlatform value flips the mode and clears _masonryInitialized, so the next
        // render restarts masonry with 1 or 6 columns as the new mode needs.
        if (ForceSingleColumnOnMobile &&
            IsMobilePlatform.HasValue &&
            _isMobileViewport != IsMobilePlatform.Value)
        {
            _isMobileViewport = IsMobilePlatform.Value;
            _masonryInitialized = false;
        }

        // Only the locked-to-unlocked transition rebinds drag-and-drop here, and only once masonry
        // exists; _wasLocked is updated afterwards so the transition is seen once.
        if (_wasLocked && !IsLocked && _masonryInitialized)
        {
            // Unlocked after being locked - init drag/drop
            await Task.Delay(100);
            _dotNetRef?.Dispose();
            _dotNetRef = DotNetObjectReference.Create(this);
            await JSRuntime.InvokeAsync<bool>("cardMasonry.initDragDrop",
                _containerId, _dotNetRef);
        }
        _wasLocked = IsLocked;
    }

    /// <summary>
    /// On first render it settles the viewport mode and, with no fixed platform, registers a resize
    /// watcher. If the mode changed, it re-renders and returns, so masonry starts on the following
    /// render with the right column count. After that, each render starts masonry only while
    /// _masonryInitialized is false, after a 150 ms wait.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            var previousIsMobileViewport = _isMobileViewport;
            await DetectMobileViewportAsync();

            if (ForceSingleColumnOnMobile && !IsMobilePlatform.HasValue)
            {
                // Register for live viewport changes (browser resize, mobile orientation)
                _viewportDotNetRef = DotNetObjectReference.Create(this);
                await JSRuntime.InvokeVoidAsync(
                    "cardMasonry.registerViewportWatcher",
                    _containerId,
                    _viewportDotNetRef);
            }

            if (previousIsMobileViewport != _isMobileViewport)
            {
                await InvokeAsync(StateHasChanged);
                return;
            }
        }

        // Skip if already initialized
        if (_masonryInitialized) return;
        
        // Initialize Masonry after render
        await Task.Delay(150);
        await InitMasonryAsync();
    }

    /// <summary>
    /// IsMobilePlatform takes priority over the measured width, and with ForceSingleColumnOnMobile
    /// off the result is always false. The threshold is 1024 pixels: a width of 1023 counts as
    /// mobile and 1024 does not. A failed JS call falls back to the multi-column layout.
    /// </summary>
    private async Task DetectMobileViewportAsync()
    {
        if (!ForceSingleColumnOnMobile)
        {
            _isMobileViewport = false;
            return;
        }

        if (IsMobilePlatform.HasValue)
        {
            _isMobileViewport = IsMobilePlatform.Value;
            return;
        }

        try
        {
            var viewportWidth = await JSRuntime.InvokeAsync<int>("cardMasonry.getViewportWidth");
            _isMobileViewport = viewportWidth < 1024;
        }
        catch
        {
            _isMobileViewport = false;
        }
    }

    /// <summary>
    /// Called by the viewport watcher registered in OnAfterRenderAsync. It only acts when the width
    /// crosses 1024: going from 1200 to 900 switches to single-column and clears the masonry flag
    /// so the next render restarts it, while going from 900 to 800 changes nothing.
    /// </summary>
    [JSInvokable]
    public Task OnViewportWidthChanged(int viewportWidth)
    {
        if (!ForceSingleColumnOnMobile || IsMobilePlatform.HasValue)
        {
            return Task.CompletedTask;
        }

        var isMobile = viewportWidth < 1024;
        if (isMobile == _isMobileViewport)
        {
            return Task.CompletedTask;
        }

        _isMobileViewport = isMobile;
        _masonryInitialized = false;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The stacked layout needs both the opt-in parameter and a mobile viewport; every ordering,
    /// span and column helper below checks this first.
    /// </summary>
    private bool UseSingleColumnLayout => ForceSingleColumnOnMobile && _isMobileViewport;

    private string GetContainerClass()
    {
        if (!UseSingleColumnLayout)
        {
            return "masonry-container";
        }

        var handClass = _singleColumnHandMode == "left"
            ? "single-column-hand-left"
            : "single-column-hand-right";

        return $"single-column-container {handClass}";
    }

    /// <summary>
    /// In stacked mode every card spans 1. Otherwise the stored span is clamped to 1..6, so 0 gives
    /// 1 and 9 gives 6.
    /// </summary>
    private int GetEffectiveSpan(CardConfig card)
    {
        if (UseSingleColumnLayout)
        {
            return 1;
        }

        return Math.Max(1, Math.Min(card.ColumnSpan, 6));
    }

    /// <summary>
    /// Turns the 1-based Column into a 0-based index, so column 1 gives 0; values of 0 or below
    /// also give 0, and the stacked layout always uses 0.
    /// </summary>
    private int GetEffectiveColumnIndex(CardConfig card)
    {
        if (UseSingleColumnLayout)
        {
            return 0;
        }

        return Math.Max(0, card.Column - 1);
    }

    private int? GetCardContentHeightPx(string cardId)
    {
        if (_cardLayout is null)
        {
            return null;
        }

        // Reads the stored ContentHeightPx option through the service; null means the card has no
        // saved height.
        return LayoutService.GetCardOption<int?>(_cardLayout, cardId, CardContentHeightOptionKey);
    }

    private async Task OnCardContentHeightChanged(string cardId, int heightPx)
    {
        await SetCardContentHeight(cardId, heightPx);
    }

    /// <summary>
    /// The service persists the option first, and then the held layout's matching card is patched
    /// the same way, so the next render shows the new height without reloading the layout. A null
    /// height removes the key, which clears the stored value.
    /// </summary>
    private async Task SetCardContentHeight(string cardId, int? heightPx)
    {
        await LayoutService.SetCardOptionAsync(PageId, cardId, CardContentHeightOptionKey, heightPx);

        if (_cardLayout is not null && _cardLayout.Cards.TryGetValue(cardId, out var card))
        {
            card.Options ??= new();
            if (heightPx.HasValue)
            {
                card.Options[CardContentHeightOptionKey] = heightPx.Value;
            }
            else
            {
                card.Options.Remove(CardContentHeightOptionKey);
            }
        }

        await InvokeAsync(StateHasChanged);
        // Masonry is refreshed only after the re-render has been queued, so the JS sees the card's
        // new height.
        await RefreshMasonryAsync();
    }

    /// <summary>
    /// Initializes Masonry layout via JS interop.
    /// </summary>
    private async Task InitMasonryAsync()
    {
        // 1 column in stacked mode and 6 otherwise. _masonryInitialized takes the JS result, so a
        // false result, or an exception that leaves the flag false, lets the next
        // OnAfterRenderAsync try again.
        try
        {
            // Use 1 column in single-column layout, 6 columns otherwise
            // This ensures dragging works properly on mobile by using single-column layout
            var columns = UseSingleColumnLayout ? 1 : 6;
            Console.WriteLine($"InitMasonryAsync: containerId={_containerId}, columns={columns}");
            var result = await JSRuntime.InvokeAsync<bool>("cardMasonry.init", _containerId, columns, 16);
            _masonryInitialized = result;
            Console.WriteLine($"InitMasonryAsync result: {result}");

            // Initialize drag/drop
            if (result && !IsLocked)
            {
                // Drag-and-drop is bound only after a successful start and never while locked.
                _dotNetRef = DotNetObjectReference.Create(this);
                await JSRuntime.InvokeAsync<bool>("cardMasonry.initDragDrop", 
                    _containerId, _dotNetRef);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Masonry init error: {ex.Message}");
            // Masonry init failed, cards will stack but still be visible
        }
    }

    /// <summary>
    /// Refreshes the Masonry layout (call after DOM changes)
    /// </summary>
    private async Task RefreshMasonryAsync()
    {
        // Errors from the JS side are swallowed, so a failed refresh never interrupts the state
        // change that triggered it.
        try
        {
            await JSRuntime.InvokeVoidAsync("cardMasonry.refresh", _containerId);
        }
        catch { }
    }

    /// <summary>
    /// Forces a full refresh by disposing and re-initializing Masonry.
    /// Use this when settings change and the layout needs a complete rebuild.
    /// </summary>
    public async Task RefreshLayout()
    {
        // Dispose first
        try
        {
            // Tears down the JS instance first, then reloads the layout and bumps
            // _layoutRenderVersion so that all card components are rebuilt. After a render and a
            // 100 ms wait, the flag is cleared and masonry starts again from scratch.
            await JSRuntime.InvokeVoidAsync("cardMasonry.dispose", _containerId);
        }
        catch { }

        // Reload layout from service
        _cardLayout = await LayoutService.GetLayoutAsync(PageId, GetDefaultLayout);
        _layoutRenderVersion++;

        // Trigger re-render
        await InvokeAsync(StateHasChanged);

        // Wait for DOM to update
        await Task.Delay(100);

        // Re-init masonry
        _masonryInitialized = false;
        await InitMasonryAsync();
    }

    #endregion

    #region JS Interop Callbacks

    /// <summary>
    /// Called from JS when a card is dropped after drag
    /// </summary>
    [JSInvokable]
    public async Task OnCardReordered(string sourceCardId, string targetCardId, bool insertBefore)
    {
        // In stacked mode the drop is turned into a full sequence. Example: with [A,B,C,D],
        // dropping A before C removes A to give [B,C,D], lowers the target index from 2 to 1
        // because the source was earlier, and inserts to give [B,A,C,D]; dropping A after C gives
        // [B,C,A,D]. Unknown ids, or a card dropped on itself, do nothing.
        if (_cardLayout is null) return;

        if (UseSingleColumnLayout)
        {
            var orderedCards = GetAllCardsOrdered();
            var sourceIndex = orderedCards.FindIndex(c => c.CardId == sourceCardId);
            var targetIndex = orderedCards.FindIndex(c => c.CardId == targetCardId);

            if (sourceIndex < 0 || targetIndex < 0 || sourceIndex == targetIndex)
            {
                return;
            }

            var movingCard = orderedCards[sourceIndex];
            orderedCards.RemoveAt(sourceIndex);

            if (sourceIndex < targetIndex)
            {
                targetIndex--;
            }
            if (!insertBefore)
            {
                targetIndex++;
            }

            targetIndex = Math.Clamp(targetIndex, 0, orderedCards.Count);
            orderedCards.Insert(targetIndex, movingCard);

            // The sequence is written into each card's SingleColumnOrder option, including hidden
            // cards in the list. The layout is then read back from the service before rendering
            // and rebinding.
            await SaveSingleColumnSequenceAsync(orderedCards);
            _cardLayout = await LayoutService.GetLayoutAsync(PageId, GetDefaultLayout);
            StateHasChanged();
            await RefreshMasonryAsync();

            if (!IsLocked)
            {
                _dotNetRef?.Dispose();
                _dotNetRef = DotNetObjectReference.Create(this);
                await JSRuntime.InvokeAsync<bool>("cardMasonry.initDragDrop",
                    _containerId, _dotNetRef);
            }
            return;
        }

        // Multi-column drop: both ids must exist in the layout, and the source card takes the
        // target card's column.
        if (!_cardLayout.Cards.TryGetValue(sourceCardId, out var sourceCard) ||
            !_cardLayout.Cards.TryGetValue(targetCardId, out var targetCard))
            return;

        var sourceColumn = sourceCard.Column;
        var targetColumn = targetCard.Column;
        var crossColumn = sourceColumn != targetColumn;

        // Get cards in target column ordered by current Order
        var targetCards = _cardLayout.Cards.Values
            .Where(c => c.Column == targetColumn && c.CardId != sourceCardId)
            .OrderBy(c => c.Order)
            .ToList();

        // Find where to insert
        var insertIndex = targetCards.IndexOf(targetCard);
        if (insertIndex < 0) insertIndex = 0;
        if (!insertBefore) insertIndex++;

        // Clamp to valid range
        if (insertIndex > targetCards.Count) insertIndex = targetCards.Count;

        // Insert source card at the target position (preserving column span).
        targetCards.Insert(insertIndex, sourceCard);

        // This must come before the source-column reindex below, so that query no longer finds the
        // moved card in its old column.
        sourceCard.Column = targetColumn;

        // Reindex every card in the target column
        for (int i = 0; i < targetCards.Count; i++)
        {
            targetCards[i].Order = i;
        }

        // Only reindex the source column if the drop crossed columns
        // (so the removed card doesn't leave a gap in its old column).
        if (crossColumn)
        {
            var sourceCards = _cardLayout.Cards.Values
                .Where(c => c.Column == sourceColumn)
                .OrderBy(c => c.Order)
                .ToList();

            for (int i = 0; i < sourceCards.Count; i++)
            {
                sourceCards[i].Order = i;
            }
        }

        // Save
        await LayoutService.SaveLayoutAsync(PageId, _cardLayout);
        StateHasChanged();
        await RefreshMasonryAsync();

        // Re-init drag/drop after DOM update to reflect new order
        if (!IsLocked)
        {
            _dotNetRef?.Dispose();
            _dotNetRef = DotNetObjectReference.Create(this);
            await JSRuntime.InvokeAsync<bool>("cardMasonry.initDragDrop", 
                _containerId, _dotNetRef);
        }
    }

    /// <summary>
    /// Called from JS when a card is dropped directly onto a column's empty area (below all cards)
    /// </summary>
    [JSInvokable]
    public async Task OnCardMovedToColumn(string cardId, int targetColumn, int insertAtOrder = -1, string? insertBeforeSpanCard = null)
    {
        // In stacked mode the card moves to the slot given by insertAtOrder, clamped to the
        // remaining cards; a negative value appends it. For example, with [A,B,C], moving A with
        // insertAtOrder 5 removes it to give [B,C] and clamps 5 to 2, giving [B,C,A].
        if (_cardLayout is null) return;

        if (UseSingleColumnLayout)
        {
            var orderedCards = GetAllCardsOrdered();
            var sourceIndex = orderedCards.FindIndex(c => c.CardId == cardId);
            if (sourceIndex < 0)
            {
                return;
            }

            var movingCard = orderedCards[sourceIndex];
            orderedCards.RemoveAt(sourceIndex);

            var targetIndex = insertAtOrder < 0
                ? orderedCards.Count
                : Math.Clamp(insertAtOrder, 0, orderedCards.Count);

            orderedCards.Insert(targetIndex, movingCard);
            await SaveSingleColumnSequenceAsync(orderedCards);
            _cardLayout = await LayoutService.GetLayoutAsync(PageId, GetDefaultLayout);
            StateHasChanged();
            await RefreshMasonryAsync();

            if (!IsLocked)
            {
                _dotNetRef?.Dispose();
                _dotNetRef = DotNetObjectReference.Create(this);
                await JSRuntime.InvokeAsync<bool>("cardMasonry.initDragDrop",
                    _containerId, _dotNetRef);
            }
            return;
        }

        if (!_cardLayout.Cards.TryGetValue(cardId, out var card)) return;

        var sourceColumn = card.Column;

        // If insertBeforeSpanCard is specified, insert before that card
        if (!string.IsNullOrEmpty(insertBeforeSpanCard))
        {
            var targetCardsForSpan = _cardLayout.Cards.Values
                .Where(c => c.Column == targetColumn && c.CardId != cardId)
                .OrderBy(c => c.Order)
                .ToList();

            // Calculate position (at the start if no position is given)
            var spanInsertOrder = insertAtOrder < 0 
                ? 0 
                : Math.Clamp(insertAtOrder, 0, targetCardsForSpan.Count);

            // Move the card using the layout service
            await LayoutService.MoveCardToPositionAsync(PageId, cardId, targetColumn, spanInsertOrder);
            _cardLayout = await LayoutService.GetLayoutAsync(PageId, GetDefaultLayout);

            StateHasChanged();
            await RefreshMasonryAsync();

            if (!IsLocked)
            {
                _dotNetRef?.Dispose();
                _dotNetRef = DotNetObjectReference.Create(this);
                await JSRuntime.InvokeAsync<bool>("cardMasonry.initDragDrop",
                    _containerId, _dotNetRef);
            }
            return;
        }

        // Get cards in target column ordered by current Order
        var targetCards = _cardLayout.Cards.Values
            .Where(c => c.Column == targetColumn && c.CardId != cardId)
            .OrderBy(c => c.Order)
            .ToList();

        // Calculate insert position (before the specified order)
        int newOrder;
        // A negative or out-of-range position appends the card. For example, with three other
        // cards, both -1 and 5 give position 3, while 1 places it second.
        if (insertAtOrder < 0 || insertAtOrder > targetCards.Count)
        {
            // If position not specified or is beyond range, append at end
            newOrder = targetCards.Count;
        }
        else
        {
            newOrder = insertAtOrder;
        }

        // Insert the card at the calculated position
        targetCards.Insert(newOrder, card);

        // Update the card's column
        card.Column = targetColumn;
        
        // Reorder the target column - assign sequential orders starting from 0
        for (int i = 0; i < targetCards.Count; i++)
        {
            targetCards[i].Order = i;
        }

        // Also normalize source column orders if it changed
        if (sourceColumn != targetColumn)
        {
            var sourceCards = _cardLayout.Cards.Values
                .Where(c => c.Column == sourceColumn)
                .OrderBy(c => c.Order)
                .ToList();
            
            for (int i = 0; i < sourceCards.Count; i++)
            {
                sourceCards[i].Order = i;
            }
        }

        // Save
        await LayoutService.SaveLayoutAsync(PageId, _cardLayout);

        Console.WriteLine($"OnCardMovedToColumn: Moved {cardId} to column {targetColumn} at position {insertAtOrder}");

        StateHasChanged();
        await RefreshMasonryAsync();

        // Re-init drag/drop after DOM update
        if (!IsLocked)
        {
            _dotNetRef?.Dispose();
            _dotNetRef = DotNetObjectReference.Create(this);
            await JSRuntime.InvokeAsync<bool>("cardMasonry.initDragDrop", 
                _containerId, _dotNetRef);
        }
    }

    #endregion

    #region Layout Management

    /// <summary>
    /// Builds the fallback layout: six visible, unlocked columns of width 2, totalling 12, and one
    /// CardConfig per definition with its defaults. If two definitions share a CardId, the later
    /// one wins.
    /// </summary>
    private CardLayoutSettings GetDefaultLayout()
    {
        var layout = new CardLayoutSettings
        {
            Cards = new Dictionary<string, CardConfig>(),
            ColumnWidths = new Dictionary<int, int>
            {
                { 1, 2 }, { 2, 2 }, { 3, 2 }, { 4, 2 }, { 5, 2 }, { 6, 2 }
            },
            ColumnVisibility = new Dictionary<int, bool>
            {
                { 1, true }, { 2, true }, { 3, true }, { 4, true }, { 5, true }, { 6, true }
            },
            ColumnWidthLocked = new Dictionary<int, bool>
            {
                { 1, false }, { 2, false }, { 3, false }, { 4, false }, { 5, false }, { 6, false }
            }
        };

        foreach (var definition in CardDefinitions)
        {
            layout.Cards[definition.CardId] = new CardConfig
            {
                CardId = definition.CardId,
                IsVisible = definition.DefaultVisible,
                Column = definition.DefaultColumn,
                Order = definition.DefaultOrder,
                ColumnSpan = definition.DefaultColumnSpan
            };
        }

        return layout;
    }

    /// <summary>
    /// Handles the service's LayoutChanged event for any page, ignores other page ids, and
    /// dispatches the re-render through InvokeAsync.
    /// </summary>
    private async Task OnLayoutChanged(string pageId)
    {
        if (pageId == PageId)
        {
            _cardLayout = await LayoutService.GetLayoutAsync(PageId, GetDefaultLayout);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Visible cards of one column that also have content, sorted by Order.
    /// </summary>
    private List<CardConfig> GetCardsForColumn(int column)
    {
        if (_cardLayout is null) return new List<CardConfig>();
        
        return _cardLayout.GetCardsForColumn(column)
            .Where(card => CardContents.ContainsKey(card.CardId) && card.IsVisible)
            .OrderBy(c => c.Order)
            .ToList();
    }

    /// <summary>
    /// Gets visible columns ordered for masonry layout.
    /// Columns are ordered by their column number.
    /// </summary>
    private List<int> GetVisibleColumnsOrdered()
    {
        return _cardLayout?.GetVisibleColumns().OrderBy(c => c).ToList() ?? [1, 2, 3, 4, 5, 6];
    }

    /// <summary>
    /// Gets all cards ordered by column position (for correct masonry rendering order)
    /// This ensures cards are rendered left-to-right, top-to-bottom to match drag/drop order
    /// </summary>
    private List<CardConfig> GetAllCardsOrderedByColumnAndOrder()
    {
        if (_cardLayout is null) return new List<CardConfig>();
        
        var visibleColumns = GetVisibleColumnsOrdered();
        
        return _cardLayout.Cards.Values
            .Where(card => CardContents.ContainsKey(card.CardId) && card.IsVisible)
            .Where(card => visibleColumns.Contains(card.Column))
            .OrderBy(c => visibleColumns.IndexOf(c.Column)) // Sort by column position first
            .ThenBy(c => c.Order)                            // Then by order within column
            .ToList();
    }

    /// <summary>
    /// Generates CSS grid style for dense packing of cards.
    /// Each column uses its configured width directly - NO scaling or equalization.
    /// Dense packing will fill gaps by letting smaller cards flow around larger ones.
    /// </summary>
    private string GetGridStyleDense(List<int> visibleColumns)
    {
        // With no visible columns, it returns a single-track grid.
        if (!visibleColumns.Any())
        {
            return "display: grid; grid-template-columns: 1fr;";
        }

        // Each visible column becomes a fraction track of its configured width, 4 when no layout
        // exists. Widths 2, 4 and 6 give "2fr 4fr 6fr".
        var columnDefs = visibleColumns.Select(col => 
        {
            var width = _cardLayout?.GetColumnWidth(col) ?? 4;
            return $"{width}fr";
        });

        return $"display: grid; grid-template-columns: {string.Join(" ", columnDefs)}; " +
               "grid-auto-flow: dense; grid-auto-rows: auto; align-items: start; gap: 1rem;";
    }

    /// <summary>
    /// Hidden cards are kept here so they still render in place, while cards in hidden columns or
    /// without content are dropped. Sorting by order first and column second interleaves columns
    /// row by row: A(col 1, 0), B(col 3, 0) and C(col 1, 1) give [A, B, C].
    /// </summary>
    private List<CardConfig> GetAllCardsOrdered()
    {
        if (_cardLayout is null) return new List<CardConfig>();
        
        var visibleColumns = GetVisibleColumnsOrdered();
        
        return _cardLayout.Cards.Values
            .Where(card => CardContents.ContainsKey(card.CardId) && _cardLayout.IsColumnVisible(card.Column))
            .OrderBy(c => GetMasonrySortOrder(c))
            .ThenBy(c => visibleColumns.IndexOf(c.Column))
            .ToList();
    }

    /// <summary>
    /// The stacked layout uses its own saved sequence, and the grid uses the per-column Order.
    /// </summary>
    private int GetMasonrySortOrder(CardConfig card)
    {
        if (UseSingleColumnLayout)
        {
            return GetSingleColumnOrder(card);
        }

        return card.Order;
    }

    /// <summary>
    /// A stored SingleColumnOrder wins. Otherwise the card's index in the column-then-order list is
    /// used. Cards missing from that list, such as hidden cards, get int.MaxValue and sort last.
    /// </summary>
    private int GetSingleColumnOrder(CardConfig card)
    {
        if (_cardLayout is null)
        {
            return int.MaxValue;
        }

        if (TryGetSingleColumnOrder(card, out var configuredOrder))
        {
            return configuredOrder;
        }

        var fallbackIndex = GetAllCardsOrderedByColumnAndOrder()
            .FindIndex(c => c.CardId == card.CardId);
        if (fallbackIndex >= 0)
        {
            return fallbackIndex;
        }

        return int.MaxValue;
    }

    /// <summary>
    /// Accepts an int (as written by SaveSingleColumnSequenceAsync), a long within int range, and a
    /// numeric JsonElement, which is what System.Text.Json produces for object-typed values.
    /// Anything else is parsed from its text, so the string "3" gives 3. An out-of-range long falls
    /// through to parsing, and that parse fails.
    /// </summary>
    private static bool TryGetSingleColumnOrder(CardConfig card, out int order)
    {
        order = int.MaxValue;

        if (card.Options is null ||
            !card.Options.TryGetValue(SingleColumnOrderOptionKey, out var rawValue) ||
            rawValue is null)
        {
            return false;
        }

        switch (rawValue)
        {
            case int intValue:
                order = intValue;
                return true;
            case long longValue when longValue >= int.MinValue && longValue <= int.MaxValue:
                order = (int)longValue;
                return true;
            case JsonElement jsonElement when jsonElement.ValueKind == JsonValueKind.Number && jsonElement.TryGetInt32(out var jsonInt):
                order = jsonInt;
                return true;
        }

        return int.TryParse(rawValue.ToString(), out order);
    }

    /// <summary>
    /// The cards in the list are the layout's own CardConfig objects, so writing each list index
    /// into its options updates _cardLayout directly, and saving the whole layout persists the new
    /// sequence.
    /// </summary>
    private async Task SaveSingleColumnSequenceAsync(List<CardConfig> orderedCards)
    {
        if (_cardLayout is null) return;

        for (var index = 0; index < orderedCards.Count; index++)
        {
            var card = orderedCards[index];
            card.Options ??= new();
            card.Options[SingleColumnOrderOptionKey] = index;
        }

        await LayoutService.SaveLayoutAsync(PageId, _cardLayout);
    }

    /// <summary>
    /// The card's span, capped at 6, is multiplied by its column width, and the product is capped
    /// at 12. For example, span 3 with width 2 gives lg:col-span-6, while span 6 with width 4 gives
    /// 24, capped to lg:col-span-12. With no layout it returns lg:col-span-4.
    /// </summary>
    private string GetCardColSpanClass(CardConfig card)
    {
        if (_cardLayout is null) return "lg:col-span-4";
        
        // Get the column width
        var columnWidth = _cardLayout.GetColumnWidth(card.Column);
        // Calculate col-span: card spans (cardSpan) × column width, max 12 for full grid
        var colSpan = Math.Min(card.ColumnSpan, 6) * columnWidth;
        // Cap at 12 for grid overflow protection
        colSpan = Math.Min(colSpan, 12);
        return $"lg:col-span-{colSpan}";
    }

    /// <summary>
    /// Raises the span by one, up to 6; at 6 nothing is saved or re-rendered. The change is made in
    /// place on the held card, and the whole layout is saved.
    /// </summary>
    private async Task IncreaseCardSpan(string cardId)
    {
        if (_cardLayout?.Cards.TryGetValue(cardId, out var card) == true)
        {
            if (card.ColumnSpan < 6)
            {
                card.ColumnSpan++;
                await LayoutService.SaveLayoutAsync(PageId, _cardLayout);
                await InvokeAsync(StateHasChanged);
                await RefreshMasonryAsync();
            }
        }
    }

    /// <summary>
    /// Lowers the span by one, down to 1; at 1 the call is a no-op.
    /// </summary>
    private async Task DecreaseCardSpan(string cardId)
    {
        if (_cardLayout?.Cards.TryGetValue(cardId, out var card) == true)
        {
            if (card.ColumnSpan > 1)
            {
                card.ColumnSpan--;
                await LayoutService.SaveLayoutAsync(PageId, _cardLayout);
                await InvokeAsync(StateHasChanged);
                await RefreshMasonryAsync();
            }
        }
    }

    /// <summary>
    /// Renders nothing for a card without a content fragment. Title and icons come from the
    /// matching definition, with the card id and stock icon classes as fallbacks when there is
    /// none. The key combines CardId with _layoutRenderVersion, so a version bump recreates the
    /// card component.
    /// </summary>
    private RenderFragment RenderCard(CardConfig cardConfig) => builder =>
    {
        if (!CardContents.TryGetValue(cardConfig.CardId, out var contentFragment)) return;

        var definition = CardDefinitions.FirstOrDefault(d => d.CardId == cardConfig.CardId);
        
        builder.OpenComponent<AdvancedToggleableCard>(0);
        builder.SetKey($"{cardConfig.CardId}:{_layoutRenderVersion}");
        builder.AddAttribute(1, "IsVisible", cardConfig.IsVisible);
        builder.AddAttribute(2, "CurrentColumn", cardConfig.Column);
        builder.AddAttribute(3, "CurrentOrder", cardConfig.Order);
        builder.AddAttribute(4, "CardId", cardConfig.CardId);
        builder.AddAttribute(5, "Title", definition?.Title ?? cardConfig.CardId);
        builder.AddAttribute(6, "IconClass", definition?.IconClass ?? "e-icons e-square");
        builder.AddAttribute(7, "IconColorClass", definition?.IconColorClass ?? "text-blue-500");
        builder.AddAttribute(8, "SupportsFullscreen", definition?.SupportsFullscreen ?? false);
        builder.AddAttribute(9, "ContentMaxHeight", definition?.ContentMaxHeight ?? "60vh");
        builder.AddAttribute(10, "ChildHandlesScroll", definition?.ChildHandlesScroll ?? false);
        builder.AddAttribute(11, "ContentHeightPx", GetCardContentHeightPx(cardConfig.CardId));
        // Only allow card resize in drag/drop mode (not in classic arrows mode) and when not locked
        builder.AddAttribute(12, "EnableHeightResize", !IsLocked && _reorderMode == "dragdrop");
        builder.AddAttribute(13, "OnContentHeightChanged", EventCallback.Factory.Create<int>(this, (int heightPx) => OnCardContentHeightChanged(cardConfig.CardId, heightPx)));
        builder.AddAttribute(14, "StartFullscreen", _fullscreenCardId == cardConfig.CardId);
        builder.AddAttribute(15, "OnFullscreenChanged", EventCallback.Factory.Create<bool>(this, isFullscreen => OnCardFullscreenChanged(cardConfig.CardId, isFullscreen)));
        builder.AddAttribute(16, "OnColumnChanged", EventCallback.Factory.Create<int>(this, (int newColumn) => MoveCardToColumn(cardConfig.CardId, newColumn)));
        builder.AddAttribute(17, "OnMoveUp", EventCallback.Factory.Create(this, () => MoveCardUp(cardConfig.CardId)));
        builder.AddAttribute(18, "OnMoveDown", EventCallback.Factory.Create(this, () => MoveCardDown(cardConfig.CardId)));
        builder.AddAttribute(19, "OnVisibilityToggle", EventCallback.Factory.Create(this, () => ToggleCardVisibility(cardConfig.CardId)));
        builder.AddAttribute(20, "ChildContent", contentFragment);
        builder.CloseComponent();
    };

    /// <summary>
    /// The service toggles the card, then the layout is reloaded, re-rendered and refreshed, and
    /// drag-and-drop is rebound so that the newly shown or hidden element is picked up.
    /// </summary>
    private async Task ToggleCardVisibility(string cardId)
    {
        await LayoutService.ToggleCardVisibilityAsync(PageId, cardId);
        _cardLayout = await LayoutService.GetLayoutAsync(PageId, GetDefaultLayout);
        await InvokeAsync(StateHasChanged);
        await RefreshMasonryAsync();

        // Re-init drag/drop after DOM update
        if (!IsLocked)
        {
            _dotNetRef?.Dispose();
            _dotNetRef = DotNetObjectReference.Create(this);
            await JSRuntime.InvokeAsync<bool>("cardMasonry.initDragDrop", 
                _containerId, _dotNetRef);
        }
    }

    /// <summary>
    /// Opens fullscreen mode for a card.
    /// </summary>
    private void OpenFullscreen(string cardId)
    {
        // Setting the id makes that card receive StartFullscreen true on the next render.
        _fullscreenCardId = cardId;
        StateHasChanged();
    }

    /// <summary>
    /// Closes fullscreen mode.
    /// </summary>
    private void CloseFullscreen()
    {
        _fullscreenCardId = null;
        StateHasChanged();
    }

    /// <summary>
    /// Only a matching card leaving fullscreen clears the id. Entering fullscreen is driven by the
    /// card itself through StartFullscreen, so a true value is ignored here.
    /// </summary>
    private void OnCardFullscreenChanged(string cardId, bool isFullscreen)
    {
        // Only close if it's currently fullscreen and we're exiting
        // Don't open fullscreen from parent state - let the child drive opening via StartFullscreen parameter
        if (!isFullscreen && _fullscreenCardId == cardId)
        {
            _fullscreenCardId = null;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Delegates entirely to the service, with no local reload or re-render.
    /// </summary>
    private async Task MoveCardToColumn(string cardId, int newColumn) =>
        await LayoutService.MoveCardToColumnAsync(PageId, cardId, newColumn);

    /// <summary>
    /// In stacked mode it moves one step earlier in the saved sequence; otherwise the service moves
    /// the card within its column and the layout is reloaded.
    /// </summary>
    private async Task MoveCardUp(string cardId)
    {
        if (UseSingleColumnLayout)
        {
            await MoveCardInSingleColumnAsync(cardId, -1);
            return;
        }

        await LayoutService.MoveCardUpAsync(PageId, cardId);
        _cardLayout = await LayoutService.GetLayoutAsync(PageId, GetDefaultLayout);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// After normalizing, the call returns early when nothing changes, so storage is touched only
    /// on a real change. The mode stays in effect even if saving fails.
    /// </summary>
    public async Task SetSingleColumnHandModeAsync(string mode)
    {
        var normalizedMode = NormalizeHandMode(mode);
        if (string.Equals(_singleColumnHandMode, normalizedMode, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        _singleColumnHandMode = normalizedMode;

        try
        {
            var existing = await UserKeyStorage.GetByKeyAsync(SingleColumnHandModeKey);
            if (existing is not null)
            {
                await UserKeyStorage.UpdateByKeyAsync(SingleColumnHandModeKey, _singleColumnHandMode);
            }
            else
            {
                await UserKeyStorage.AddAsync(new UserKeyStorageDTO
                {
                    Key = SingleColumnHandModeKey,
                    Value = _singleColumnHandMode
                });
            }
        }
        catch { }

        await InvokeAsync(StateHasChanged);
        await RefreshMasonryAsync();
    }

    /// <summary>
    /// Same split as MoveCardUp, one step later in the sequence.
    /// </summary>
    private async Task MoveCardDown(string cardId)
    {
        if (UseSingleColumnLayout)
        {
            await MoveCardInSingleColumnAsync(cardId, 1);
            return;
        }

        await LayoutService.MoveCardDownAsync(PageId, cardId);
        _cardLayout = await LayoutService.GetLayoutAsync(PageId, GetDefaultLayout);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Moves a card by direction steps in the stacked sequence. For example, with [A,B,C], moving C
    /// by -1 gives [A,C,B]. Moves past either end, unknown cards and a direction of 0 are no-ops.
    /// </summary>
    private async Task MoveCardInSingleColumnAsync(string cardId, int direction)
    {
        if (_cardLayout is null || direction == 0)
        {
            return;
        }

        var orderedCards = GetAllCardsOrdered();
        var currentIndex = orderedCards.FindIndex(c => c.CardId == cardId);
        if (currentIndex < 0)
        {
            return;
        }

        var targetIndex = currentIndex + direction;
        if (targetIndex < 0 || targetIndex >= orderedCards.Count)
        {
            return;
        }

        var movingCard = orderedCards[currentIndex];
        orderedCards.RemoveAt(currentIndex);
        orderedCards.Insert(targetIndex, movingCard);

        await SaveSingleColumnSequenceAsync(orderedCards);
        _cardLayout = await LayoutService.GetLayoutAsync(PageId, GetDefaultLayout);
        await InvokeAsync(StateHasChanged);
        await RefreshMasonryAsync();
    }

    /// <summary>
    /// Moves to the previous visible column, so with visible columns [1,3,4] a card in 3 goes to 1.
    /// A card already leftmost, or in a column not in the list (index -1), stays where it is.
    /// </summary>
    private async Task MoveCardLeft(string cardId)
    {
        // Get the card's current column
        var card = _cardLayout?.Cards.Values.FirstOrDefault(c => c.CardId == cardId);
        if (card is null || _cardLayout is null) return;
        
        var visibleColumns = _cardLayout.GetVisibleColumns();
        var currentIndex = visibleColumns.IndexOf(card.Column);
        if (currentIndex <= 0) return; // Already at leftmost column
        
        var targetColumn = visibleColumns[currentIndex - 1];
        await LayoutService.MoveCardToColumnAsync(PageId, cardId, targetColumn);
        _cardLayout = await LayoutService.GetLayoutAsync(PageId, GetDefaultLayout);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Moves to the next visible column, so with visible columns [1,3,4] a card in 3 goes to 4. The
    /// rightmost column and columns not in the list do nothing.
    /// </summary>
    private async Task MoveCardRight(string cardId)
    {
        // Get the card's current column
        var card = _cardLayout?.Cards.Values.FirstOrDefault(c => c.CardId == cardId);
        if (card is null || _cardLayout is null) return;
        
        var visibleColumns = _cardLayout.GetVisibleColumns();
        var currentIndex = visibleColumns.IndexOf(card.Column);
        if (currentIndex < 0 || currentIndex >= visibleColumns.Count - 1) return; // Already at rightmost column
        
        var targetColumn = visibleColumns[currentIndex + 1];
        await LayoutService.MoveCardToColumnAsync(PageId, cardId, targetColumn);
        _cardLayout = await LayoutService.GetLayoutAsync(PageId, GetDefaultLayout);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Cycles through visible columns, keeping the card's Order as its target position. With
    /// [1,3,4], a card in 4 has index 2, and (2+1) % 3 is 0, giving column 1. A card outside the
    /// list returns before the modulo, so an empty list never divides by zero.
    /// </summary>
    private async Task ToggleColumn(string cardId)
    {
        // Get the card's current column
        var card = _cardLayout?.Cards.Values.FirstOrDefault(c => c.CardId == cardId);
        if (card is null || _cardLayout is null) return;

        var visibleColumns = _cardLayout.GetVisibleColumns();
        var currentIndex = visibleColumns.IndexOf(card.Column);
        if (currentIndex < 0) return;

        // Toggle to next visible column (cycle back to start at end)
        var targetIndex = (currentIndex + 1) % visibleColumns.Count;
        var targetColumn = visibleColumns[targetIndex];

        await LayoutService.MoveCardToPositionAsync(PageId, cardId, targetColumn, card.Order);
        _cardLayout = await LayoutService.GetLayoutAsync(PageId, GetDefaultLayout);
        await InvokeAsync(StateHasChanged);
    }

    #endregion

    #region Reset and Export

    /// <summary>
    /// Disposes the JS instance, lets the service reset the layout to GetDefaultLayout, reloads and
    /// renders, waits 100 ms, then clears the flag and starts masonry again.
    /// </summary>
    public async Task ResetLayout()
    {
        // Dispose Masonry before reset
        try
        {
            await JSRuntime.InvokeVoidAsync("cardMasonry.dispose", _containerId);
        }
        catch { }

        await LayoutService.ResetToDefaultAsync(PageId, GetDefaultLayout);
        _cardLayout = await LayoutService.GetLayoutAsync(PageId, GetDefaultLayout);
        await InvokeAsync(StateHasChanged);

        // Re-init Masonry
        await Task.Delay(100);
        _masonryInitialized = false;
        await InitMasonryAsync();
    }

    /// <summary>
    /// Writes the current layout to the browser console as a C# list initializer, sorted by column
    /// and then by order. bool.ToString gives "True", so it is lowercased to produce valid C#
    /// literals.
    /// </summary>
    public async Task ExportLayoutAsCode()
    {
        if (_cardLayout is null) return;

        var code = new System.Text.StringBuilder();
        code.AppendLine("// Generated CardDefinitions from current layout:");
        code.AppendLine("_cardDefinitions = new List<CardDefinition>");
        code.AppendLine("{");

        var orderedCards = _cardLayout.Cards.Values
            .OrderBy(c => c.Column)
            .ThenBy(c => c.Order);

        foreach (var card in orderedCards)
        {
            var definition = CardDefinitions.FirstOrDefault(d => d.CardId == card.CardId);
            var title = definition?.Title ?? card.CardId;
            var iconClass = definition?.IconClass ?? "";
            var iconColorClass = definition?.IconColorClass ?? "";

            code.AppendLine($"    new() {{ CardId = \"{card.CardId}\", Title = \"{title}\", IconClass = \"{iconClass}\", IconColorClass = \"{iconColorClass}\", DefaultColumn = {card.Column}, DefaultOrder = {card.Order}, DefaultColumnSpan = {card.ColumnSpan}, DefaultVisible = {card.IsVisible.ToString().ToLower()} }},");
        }

        code.AppendLine("};");

        await JSRuntime.InvokeVoidAsync("console.log", code.ToString());
    }

    #endregion

    #region Column Management

    /// <summary>
    /// Flips the configuration panel flag and re-renders.
    /// </summary>
    public void ToggleLayoutVisibility()
    {
        _showConfigurationPanel = !_showConfigurationPanel;
        StateHasChanged();
    }

    /// <summary>
    /// Without a layout, columns read as visible with width 4.
    /// </summary>
    private bool GetColumnVisibilityBinding(int column) => _cardLayout?.IsColumnVisible(column) ?? true;
    private int GetColumnWidthBinding(int column) => _cardLayout?.GetColumnWidth(column) ?? 4;

    /// <summary>
    /// Changing visibility also redistributes the unlocked widths over the new set of visible
    /// columns before saving.
    /// </summary>
    private async Task OnColumnVisibilityChanged(int column, bool isVisible)
    {
        if (_cardLayout is not null)
        {
            _cardLayout.SetColumnVisibility(column, isVisible);
            RecalculateColumnWidths();
            await LayoutService.SaveLayoutAsync(PageId, _cardLayout);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// The other unlocked columns are rebalanced around the new width before it is stored, then
    /// everything is saved, re-rendered and reported through OnColumnWidthChanged.
    /// </summary>
    private async Task OnColumnWidthChangedInternal(int column, int width)
    {
        if (_cardLayout is not null)
        {
            // Auto-balance other unlocked columns BEFORE setting the new width
            AutoBalanceColumnWidths(column, width);
            
            // Set the new width cleanly
            _cardLayout.SetColumnWidth(column, width);
            await LayoutService.SaveLayoutAsync(PageId, _cardLayout);
            await InvokeAsync(StateHasChanged);
            
            // Notify parent that column width changed (for refresh)
            if (OnColumnWidthChanged.HasDelegate)
            {
                await OnColumnWidthChanged.InvokeAsync();
            }
        }
    }

    /// <summary>
    /// Divides 12 minus the widths of the locked visible columns among the unlocked ones, giving
    /// the remainder to the first columns. Example: five unlocked columns give 12/5 = 2 with
    /// remainder 2, so [3,3,2,2,2]. A share below 1, including one from a negative remainder, is
    /// raised to 1.
    /// </summary>
    private void RecalculateColumnWidths()
    {
        if (_cardLayout is null) return;
        
        var visibleColumns = _cardLayout.GetVisibleColumns();
        var unlockedColumns = _cardLayout.GetUnlockedVisibleColumns();
        
        if (unlockedColumns.Count > 0)
        {
            // Distribute 12 columns based on actual column count (DO NOT clamp to 1-6 range)
            const int totalColumnWidth = 12;

            // Calculate total width used by locked columns only
            var lockedVisibleColumns = visibleColumns.Where(c => _cardLayout.IsColumnWidthLocked(c)).ToList();
            var totalLockedWidth = lockedVisibleColumns.Sum(c => _cardLayout.GetColumnWidth(c));

            // Remaining width for unlocked columns (can be negative if too many columns)
            var remainingWidth = totalColumnWidth - totalLockedWidth;

            // Distribute remaining width equally among unlocked columns
            int widthPerUnlocked = remainingWidth / unlockedColumns.Count;
            int extraWidth = remainingWidth % unlockedColumns.Count;
            
            for (int i = 0; i < unlockedColumns.Count; i++)
            {
                var column = unlockedColumns[i];
                var width = widthPerUnlocked + (i < extraWidth ? 1 : 0);
                // Ensure minimum width of 1
                _cardLayout.SetColumnWidth(column, Math.Max(1, width));
            }
        }
    }

    /// <summary>
    /// Example: visible [1,2,3], all unlocked, column 1 set to 6: 12 - 6 = 6 is left, so columns 2
    /// and 3 get 3 each. Locked columns are subtracted first, and when nothing positive remains the
    /// other columns keep their widths.
    /// </summary>
    private void AutoBalanceColumnWidths(int changedColumn, int newWidth)
    {
        if (_cardLayout is null) return;
        
        var visibleColumns = _cardLayout.GetVisibleColumns();
        var otherUnlockedVisible = visibleColumns.Where(c => c != changedColumn && !_cardLayout.IsColumnWidthLocked(c)).ToList();
        
        if (otherUnlockedVisible.Count > 0)
        {
            // Use actual column count - DO NOT clamp to 1-6 range
            const int totalColumnWidth = 12;
            
            // Calculate remaining width after the changed column
            var remainingWidth = totalColumnWidth - newWidth;
            
            // Subtract widths of locked columns
            var lockedWidth = visibleColumns.Where(c => c != changedColumn && _cardLayout.IsColumnWidthLocked(c))
                                            .Sum(c => _cardLayout.GetColumnWidth(c));
            remainingWidth -= lockedWidth;
            
            // Distribute remaining width among other unlocked visible columns
            if (remainingWidth > 0 && otherUnlockedVisible.Count > 0)
            {
                int widthPerOther = remainingWidth / otherUnlockedVisible.Count;
                int extraWidth = remainingWidth % otherUnlockedVisible.Count;
                
                for (int i = 0; i < otherUnlockedVisible.Count; i++)
                {
                    var column = otherUnlockedVisible[i];
                    var width = widthPerOther + (i < extraWidth ? 1 : 0);
                    // Ensure minimum width of 1
                    _cardLayout.SetColumnWidth(column, Math.Max(1, width));
                }
            }
        }
    }

    /// <summary>
    /// Flips the lock for one column and saves; widths are not recalculated here.
    /// </summary>
    private async Task ToggleColumnWidthLock(int column)
    {
        if (_cardLayout is not null)
        {
            var currentLock = _cardLayout.IsColumnWidthLocked(column);
            _cardLayout.SetColumnWidthLocked(column, !currentLock);
            await LayoutService.SaveLayoutAsync(PageId, _cardLayout);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// The ?? binds tighter than ?:, so a missing layout counts as unlocked. The two helpers below
    /// follow the same pattern.
    /// </summary>
    private string GetLockButtonCssClass(int column) =>
        _cardLayout?.IsColumnWidthLocked(column) ?? false ? "e-small e-primary" : "e-small e-outline";

    private string GetLockIconCss(int column) =>
        _cardLayout?.IsColumnWidthLocked(column) ?? false ? "e-icons e-lock" : "e-icons e-unlock";

    private string GetLockTooltip(int column) =>
        _cardLayout?.IsColumnWidthLocked(column) ?? false ? "Unlock width" : "Lock width";

    #endregion

    #region IAsyncDisposable

    /// <summary>
    /// Unsubscribes, releases both callback handles, then asks the JS to drop the viewport watcher
    /// and the masonry instance. JS errors are ignored.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        LayoutService.LayoutChanged -= OnLayoutChanged;
        _dotNetRef?.Dispose();
        _viewportDotNetRef?.Dispose();

        try
        {
            await JSRuntime.InvokeVoidAsync("cardMasonry.unregisterViewportWatcher", _containerId);
            await JSRuntime.InvokeVoidAsync("cardMasonry.dispose", _containerId);
        }
        catch { /* Ignore dispose errors - JS may already be torn down */ }
    }

    /// <summary>
    /// The synchronous path only unsubscribes and releases the handles, with no JS calls. Removing
    /// the handler a second time is a no-op, so running both dispose paths does no harm.
    /// </summary>
    void IDisposable.Dispose()
    {
        LayoutService.LayoutChanged -= OnLayoutChanged;
        _dotNetRef?.Dispose();
        _viewportDotNetRef?.Dispose();
    }

    #endregion
}
