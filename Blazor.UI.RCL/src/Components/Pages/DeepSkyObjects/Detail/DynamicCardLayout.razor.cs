/*
 * Lays out a detail page's cards in up to three grid columns, using a CardLayoutSettings object
 * from ICardLayoutService to decide each column's visibility, width on a 12-unit scale and card
 * placement. On initialization it loads the layout, subscribes to the service's LayoutChanged
 * event and maps each card id string to the matching RenderFragment parameter; a card is drawn
 * only when its id maps to a non-null fragment. An optional configuration panel lets the user hide
 * column 3, edit widths and lock them. Width and visibility edits spread the leftover units across
 * the unlocked visible columns and then save the layout. Card moves go through the service, and
 * Dispose removes the event subscription.
 */
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Cards;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Blazor.Model.ViewModel;
using Blazor.UI.RCL.Components.Library.Cards;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.LocalizationResources;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Detail
{
    /// <summary>
    /// Markup is produced by hand in BuildRenderTree, where each sequence number marks a fixed
    /// source position; Blazor's diffing depends on that, so numbers repeated inside loops are
    /// expected and must not be renumbered per iteration.
    /// </summary>
    public class DynamicCardLayout : ApplicationComponentBase, IDisposable
    {
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; }
        /// <summary>
        /// These card parameters are copied into _cardFragments once, in OnInitializedAsync, and
        /// rendering reads only that copy.
        /// </summary>
        [Parameter] public RenderFragment? DsoImageCard { get; set; }
        [Parameter] public RenderFragment? AlternativeNamesCard { get; set; }
        [Parameter] public RenderFragment? CurrentPositionCard { get; set; }
        [Parameter] public RenderFragment? AltitudeChartCard { get; set; }
        [Parameter] public RenderFragment? SkyAtlasCard { get; set; }
        [Parameter] public RenderFragment? NearbyObjectsCard { get; set; }
        [Parameter] public RenderFragment? ObjectDetailsCard { get; set; }
        [Parameter] public RenderFragment? ImagingPossibilitiesCard { get; set; }
        [Parameter] public RenderFragment? ObservationNotesCard { get; set; }
        [Parameter] public RenderFragment? AstroConditionCard { get; set; }
        /// <summary>
        /// Raised only after a width edit from the configuration panel has been saved and
        /// re-rendered.
        /// </summary>
        [Parameter] public EventCallback OnColumnWidthChanged { get; set; } // used to notify when column width changed
        /// <summary>
        /// When true, no card gets CardReorderControls; the configuration panel and the move
        /// callbacks wired into each AdvancedToggleableCard stay active.
        /// </summary>
        [Parameter] public bool IsLocked { get; set; } = false; // Optional per-page lock override

        [Inject] private ICardLayoutService CardLayoutService { get; set; } = null!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;

        /// <summary>
        /// Null until the first GetLayoutAsync call completes, and replaced on every LayoutChanged.
        /// While it is null, every column counts as hidden and nothing is rendered.
        /// </summary>
        private CardLayoutSettings? _cardLayout;
        private bool _showConfigurationPanel;

        /// <summary>
        /// Keyed by the same strings that CardConfig.CardId holds, so a card whose id has no entry,
        /// or a null entry, is filtered out.
        /// </summary>
        private Dictionary<string, RenderFragment?> _cardFragments = new();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The panel sits above the grid and appears only after ToggleLayoutVisibility has
            // switched it on.
            if (_showConfigurationPanel)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "mb-4 p-4 bg-gray-50 dark:bg-gray-800 rounded-lg border");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "grid grid-cols-1 md:grid-cols-3 gap-4");
                for (int i = 1; i <= 3; i++)
                {
                    // The copy is needed because a for loop shares one i across all iterations;
                    // lambdas capturing i would all see 4 by the time they run.
                    var column = i;
                    var columnLabel = $"{localizer["Column"]} {column}";
                    builder.OpenElement(4, "div");
                    builder.AddAttribute(5, "class", "flex items-center space-x-3 p-3 bg-white dark:bg-gray-700 rounded border");
                    // Only column 3 gets a visibility checkbox. Columns 1 and 2 get a plain label,
                    // so the panel offers no way to hide them.
                    if (column == 3)
                    {
                        builder.OpenComponent<SfCheckBox<bool>>(6);
                        builder.AddComponentParameter(7, "Checked", GetColumnVisibilityBinding(column));
                        builder.AddComponentParameter(8, "Label", columnLabel);
                        builder.AddComponentParameter(9, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(this, args => OnColumnVisibilityChanged(column, args.Checked)));
                        builder.CloseComponent();
                    }
                    else
                    {
                        builder.OpenElement(10, "label");
                        builder.AddAttribute(11, "class", "text-sm font-medium");
                        builder.AddContent(12, columnLabel);
                        builder.CloseElement();
                    }

                    // Width controls appear only for visible columns, so a hidden column 3 shows
                    // just its checkbox.
                    if (_cardLayout?.IsColumnVisible(column) ?? false)
                    {
                        builder.OpenElement(13, "div");
                        builder.AddAttribute(14, "class", "flex items-center space-x-2");
                        builder.OpenElement(15, "label");
                        builder.AddAttribute(16, "class", "text-sm");
                        builder.AddContent(17, localizer["Width"].Value);
                        builder.AddContent(18, ":");
                        builder.CloseElement();

                        builder.OpenComponent<SfNumericTextBox<int>>(19);
                        builder.AddComponentParameter(20, "Value", GetColumnWidthBinding(column));
                        // The 1 to 12 range matches the lg:grid-cols-12 grid below, where a
                        // column's width is the number of grid tracks it spans.
                        builder.AddComponentParameter(21, "Min", 1);
                        builder.AddComponentParameter(22, "Max", 12);
                        builder.AddComponentParameter(23, "Step", 1);
                        builder.AddComponentParameter(24, "Width", "80px");
                        builder.AddComponentParameter(25, "CssClass", "e-small");
                        // Routes every edit to OnColumnWidthChangedInternal, which resizes the
                        // other unlocked columns before saving.
                        builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<int>(this, value => OnColumnWidthChangedInternal(column, value)));
                        builder.CloseComponent();

                        // Static suffix telling the user that widths are twelfths of the row.
                        builder.AddMarkupContent(27, "<span class=\"text-xs text-gray-500\">/12</span>");

                        builder.OpenComponent<SfButton>(28);
                        // Uses the per-iteration column copy, so each lock button toggles its own
                        // column.
                        builder.AddComponentParameter(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleColumnWidthLock(column)));
                        builder.AddComponentParameter(30, "CssClass", GetLockButtonCssClass(column));
                        builder.AddComponentParameter(31, "IconCss", GetLockIconCss(column));
                        builder.AddComponentParameter(32, "IsPrimary", false);
                        builder.AddComponentParameter(33, "title", GetLockTooltip(column));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // One column on small screens and 12 tracks from the lg breakpoint up; each visible
            // column's col-span class takes a share of those tracks.
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "dynamic-card-layout-grid grid grid-cols-1 lg:grid-cols-12 gap-2");
            // Columns are emitted in the fixed order 1, 2, 3, and a hidden column emits nothing,
            // so the next visible column moves left in the grid.
            BuildCardColumn(builder, 1);
            BuildCardColumn(builder, 2);
            BuildCardColumn(builder, 3);
            builder.CloseElement();

            // Below 768px this forces every column div to span the whole row, overriding the
            // col-span classes with !important so columns stack.
            builder.AddMarkupContent(36, "<style>@media (max-width: 768px) {\n    .dynamic-card-layout-grid > div {\n        grid-column: 1 / -1 !important;\n    }\n}\n</style>");
        }

        private void BuildCardColumn(RenderTreeBuilder builder, int column)
        {
            // Also returns early while the layout is still null.
            if (!(_cardLayout?.IsColumnVisible(column) ?? false))
            {
                return;
            }

            // Each column gets its own region, so the sequence numbers 0 to 20 reused in all three
            // calls are compared only within their own column when diffing.
            builder.OpenRegion(column);
            builder.OpenElement(0, "div");
            // Falls back to lg:col-span-4 when GetColumnCssClass gives null; three such columns
            // exactly fill the 12 tracks.
            builder.AddAttribute(1, "class", "min-h-[200px] p-1 " + (_cardLayout?.GetColumnCssClass(column) ?? "lg:col-span-4") + " rounded-lg border-2 border-transparent space-y-2");

            // Already filtered to cards that have a fragment, so the empty-column placeholder
            // below also covers columns whose cards the page did not supply.
            var cards = GetCardsForColumn(column);
            foreach (var card in cards)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "card-container relative group");
                // A stable DOM id built from the card id, for example "card-SkyAtlasCard".
                builder.AddAttribute(4, "id", "card-" + card.CardId);
                if (!IsLocked)
                {
                    builder.OpenComponent<CardReorderControls>(5);
                    builder.AddComponentParameter(6, "CardId", card.CardId);
                    builder.AddComponentParameter(7, "CurrentColumn", card.Column);
                    builder.AddComponentParameter(8, "IsVisible", card.IsVisible);
                    // The reorder controls get the currently visible columns, or an empty list
                    // while no layout is loaded.
                    builder.AddComponentParameter(9, "VisibleColumns", _cardLayout?.GetVisibleColumns() ?? new List<int>());
                    builder.AddComponentParameter(10, "OnMoveUp", EventCallback.Factory.Create<string>(this, MoveCardUp));
                    builder.AddComponentParameter(11, "OnMoveDown", EventCallback.Factory.Create<string>(this, MoveCardDown));
                    builder.AddComponentParameter(12, "OnMoveLeft", EventCallback.Factory.Create<string>(this, MoveCardLeft));
                    builder.AddComponentParameter(13, "OnMoveRight", EventCallback.Factory.Create<string>(this, MoveCardRight));
                    builder.AddComponentParameter(14, "OnToggleColumn", EventCallback.Factory.Create<string>(this, ToggleColumn));
                    builder.AddComponentParameter(15, "OnToggleVisibility", EventCallback.Factory.Create<string>(this, ToggleCardVisibility));
                    builder.CloseComponent();
                }
                // The card body is rendered through RenderCard, which wraps the page's fragment in
                // an AdvancedToggleableCard.
                builder.AddContent(16, RenderCard(card));
                builder.CloseElement();
            }

            // Shown when the filtered list is empty, even if the layout places cards in this
            // column whose fragments are missing.
            if (!cards.Any())
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "text-center py-8 text-gray-400 italic");
                builder.OpenElement(19, "p");
                builder.AddContent(20, localizer["NoCardsInThisColumn"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // Awaiting here lets Blazor render once with _cardLayout still null, which shows
            // neither panel content nor columns. A second render follows after the method
            // completes.
            _cardLayout = await CardLayoutService.GetLayoutAsync();
            // This subscription is matched by the removal in Dispose.
            CardLayoutService.LayoutChanged += OnLayoutChanged;

            // Populate card fragments dictionary
            _cardFragments = new Dictionary<string, RenderFragment?>
            {
                ["DsoImageCard"] = DsoImageCard,
                ["AlternativeNamesCard"] = AlternativeNamesCard,
                ["CurrentPositionCard"] = CurrentPositionCard,
                ["AltitudeChartCard"] = AltitudeChartCard,
                ["SkyAtlasCard"] = SkyAtlasCard,
                ["NearbyObjectsCard"] = NearbyObjectsCard,
                ["ObjectDetailsCard"] = ObjectDetailsCard,
                ["ImagingPossibilitiesCard"] = ImagingPossibilitiesCard,
                ["ObservationNotesCard"] = ObservationNotesCard,
                ["AstroConditionCard"] = AstroConditionCard
            };
        }

        /// <summary>
        /// Ignores whatever changed and refetches the whole layout. InvokeAsync moves the re-render
        /// onto the renderer's context, because the event may be raised from elsewhere.
        /// </summary>
        private async Task OnLayoutChanged()
        {
            _cardLayout = await CardLayoutService.GetLayoutAsync();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Returns an empty list while the layout is null. Otherwise it keeps the layout's cards
        /// for this column, in the order the settings return them, that have a non-null fragment.
        /// </summary>
        private List<CardConfig> GetCardsForColumn(int column)
        {
            if (_cardLayout == null) return new List<CardConfig>();
            
            return _cardLayout.GetCardsForColumn(column)
                .Where(card => _cardFragments.ContainsKey(card.CardId) && _cardFragments[card.CardId] != null)
                .ToList();
        }

        private RenderFragment RenderCard(CardConfig cardConfig) => builder =>
        {
            // Renders nothing if the id has no fragment, so the wrapper div still appears but
            // stays empty.
            if (_cardFragments.TryGetValue(cardConfig.CardId, out var fragment) && fragment != null)
            {
                builder.OpenComponent<AdvancedToggleableCard>(0);
                builder.AddAttribute(1, "IsVisible", cardConfig.IsVisible);
                builder.AddAttribute(3, "CurrentColumn", cardConfig.Column);
                builder.AddAttribute(4, "CurrentOrder", cardConfig.Order);
                builder.AddAttribute(5, "CardId", cardConfig.CardId);
                builder.AddAttribute(6, "Title", GetCardTitle(cardConfig.CardId));
                builder.AddAttribute(7, "IconClass", GetCardIcon(cardConfig.CardId));
                builder.AddAttribute(8, "IconColorClass", GetCardIconColor(cardConfig.CardId));
                // The column change goes through MoveCardToColumn, which neither refetches the
                // layout nor triggers a render itself.
                builder.AddAttribute(9, "OnColumnChanged", EventCallback.Factory.Create<int>(this, async (int newColumn) => 
                {
                    await MoveCardToColumn(cardConfig.CardId, newColumn);
                }));
                // Up and down moves reuse the same handlers as the reorder controls, which
                // re-render after the service call.
                builder.AddAttribute(10, "OnMoveUp", EventCallback.Factory.Create(this, async () => await MoveCardUp(cardConfig.CardId)));
                builder.AddAttribute(11, "OnMoveDown", EventCallback.Factory.Create(this, async () => await MoveCardDown(cardConfig.CardId)));
                builder.AddAttribute(13, "ChildContent", fragment);
                builder.CloseComponent();
            }
        };

        private string GetCardTitle(string cardId)
        {
            // Titles are localized per card id. AstroConditionCard joins two localized strings
            // with " & ", and an unknown id is shown unchanged.
            return cardId switch
            {
                "DsoImageCard" => localizer["DSOImage"],
                "AlternativeNamesCard" => localizer["AlternativeNames"],
                "CurrentPositionCard" => localizer["Position"],
                "AltitudeChartCard" => localizer["Altitudechart"],
                "SkyAtlasCard" => localizer["SkyAtlas"],
                "NearbyObjectsCard" => localizer["NearbyObjects"],
                "ObjectDetailsCard" => localizer["Details"],
                "ImagingPossibilitiesCard" => localizer["ImagingPossibilities"],
                "ObservationNotesCard" => localizer["ObservationNotes"],
                "AstroConditionCard" => $"{localizer["Observatory"]} & {localizer["Date"]}",
                _ => cardId
            };
        }

        private string GetCardIcon(string cardId)
        {
            // Syncfusion icon classes per card id; any unlisted id gets the generic square icon.
            return cardId switch
            {
                "DsoImageCard" => "e-icons e-image",
                "AlternativeNamesCard" => "e-icons e-blockquote",
                "CurrentPositionCard" => "e-icons e-location",
                "AltitudeChartCard" => "e-icons e-chart-2d-line",
                "SkyAtlasCard" => "e-icons e-area",
                "NearbyObjectsCard" => "e-icons e-between",
                "ObjectDetailsCard" => "e-icons e-description",
                "ImagingPossibilitiesCard" => "e-icons e-month-agenda",
                "ObservationNotesCard" => "e-icons e-notes",
                "AstroConditionCard" => "e-icons e-weather",
                _ => "e-icons e-square"
            };
        }

        private string GetCardIconColor(string cardId)
        {
            // Tailwind text colours for the icon. Some cards share a colour, and unlisted ids get
            // blue.
            return cardId switch
            {
                "DsoImageCard" => "text-purple-500",
                "AlternativeNamesCard" => "text-yellow-500",
                "CurrentPositionCard" => "text-red-500",
                "AltitudeChartCard" => "text-blue-500",
                "SkyAtlasCard" => "text-purple-500",
                "NearbyObjectsCard" => "text-green-500",
                "ObjectDetailsCard" => "text-gray-500",
                "ImagingPossibilitiesCard" => "text-green-500",
                "ObservationNotesCard" => "text-orange-500",
                "AstroConditionCard" => "text-indigo-500",
                _ => "text-blue-500"
            };
        }

        /// <summary>
        /// Fetches the layout again after the toggle, so the next render reflects the new
        /// visibility.
        /// </summary>
        private async Task ToggleCardVisibility(string cardId)
        {
            await CardLayoutService.ToggleCardVisibilityAsync(cardId);
            _cardLayout = await CardLayoutService.GetLayoutAsync();
            await InvokeAsync(StateHasChanged);
        }

        private async Task MoveCardToColumn(string cardId, int newColumn)
        {
            // Only delegates to the service. The view updates through LayoutChanged or a later
            // render, because nothing here refreshes _cardLayout.
            await CardLayoutService.MoveCardToColumnAsync(cardId, newColumn);
        }

        private async Task MoveCardUp(string cardId)
        {
            // Unlike ToggleCardVisibility, this does not refetch _cardLayout before re-rendering.
            await CardLayoutService.MoveCardUpAsync(cardId);
            await InvokeAsync(StateHasChanged);
        }

        private async Task MoveCardDown(string cardId)
        {
            await CardLayoutService.MoveCardDownAsync(cardId);
            await InvokeAsync(StateHasChanged);
        }

        private async Task MoveCardLeft(string cardId)
        {
            // Move card to previous visible column
            var card = _cardLayout?.Cards.Values.FirstOrDefault(c => c.CardId == cardId);
            // Nothing happens when the card id is unknown or the layout is not loaded.
            if (card != null)
            {
                var visibleColumns = _cardLayout.GetVisibleColumns();
                // The position is taken in the list of visible columns, not the raw column number.
                // With visible [1, 3], a card in column 3 has index 1 and moves to column 1. A
                // card in the first visible column (index 0), or in a hidden column (index -1),
                // stays put.
                var currentIndex = visibleColumns.IndexOf(card.Column);
                if (currentIndex > 0)
                {
                    var targetColumn = visibleColumns[currentIndex - 1];
                    await CardLayoutService.MoveCardToColumnAsync(cardId, targetColumn);
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        private async Task MoveCardRight(string cardId)
        {
            // Move card to next visible column
            var card = _cardLayout?.Cards.Values.FirstOrDefault(c => c.CardId == cardId);
            if (card != null)
            {
                var visibleColumns = _cardLayout.GetVisibleColumns();
                // With visible [1, 2, 3], a card in column 2 moves to 3, and a card in column 3
                // stays. A card whose column is hidden has index -1, which the first condition
                // rejects.
                var currentIndex = visibleColumns.IndexOf(card.Column);
                if (currentIndex >= 0 && currentIndex < visibleColumns.Count - 1)
                {
                    var targetColumn = visibleColumns[currentIndex + 1];
                    await CardLayoutService.MoveCardToColumnAsync(cardId, targetColumn);
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        private async Task ToggleColumn(string cardId)
        {
            // Move card to next visible column (cycle through)
            var card = _cardLayout?.Cards.Values.FirstOrDefault(c => c.CardId == cardId);
            if (card != null)
            {
                var visibleColumns = _cardLayout.GetVisibleColumns();
                // Cycles through the visible columns with wrap-around. With visible [1, 2, 3], a
                // card in column 3 has index 2, (2 + 1) % 3 = 0, and it goes to column 1. A card
                // in a hidden column has index -1, so (-1 + 1) % 3 = 0 sends it to the first
                // visible column.
                var currentIndex = visibleColumns.IndexOf(card.Column);
                var nextIndex = (currentIndex + 1) % visibleColumns.Count;
                var nextColumn = visibleColumns[nextIndex];
                
                // Keeps the card's current order number for the target column, clamping a negative
                // order to 0.
                var newOrder = Math.Max(0, card.Order);
                
                await CardLayoutService.MoveCardToPositionAsync(cardId, nextColumn, newOrder);
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task ResetLayout()
        {
            await CardLayoutService.ResetToDefaultAsync();
            _cardLayout = await CardLayoutService.GetLayoutAsync();
            await InvokeAsync(StateHasChanged);
        }

        private void ToggleConfigurationPanel()
        {
            _showConfigurationPanel = !_showConfigurationPanel;
        }

        public void ToggleLayoutVisibility()
        {
            // Public, so a holder of this component's reference can open or close the panel. It
            // calls StateHasChanged directly instead of through InvokeAsync, so it should be
            // called from the renderer's context.
            _showConfigurationPanel = !_showConfigurationPanel;
            StateHasChanged();
        }

        // Column visibility methods
        private bool GetColumnVisibilityBinding(int column)
        {
            // Defaults to checked while no layout is loaded.
            return _cardLayout?.IsColumnVisible(column) ?? true;
        }

        private int GetColumnWidthBinding(int column)
        {
            // Defaults to 4, one third of the 12 tracks, while no layout is loaded.
            return _cardLayout?.GetColumnWidth(column) ?? 4;
        }

        private async Task OnColumnVisibilityChanged(int column, bool isVisible)
        {
            // The visibility flag is changed first, so the visible and unlocked lists below
            // already include or exclude this column.
            if (_cardLayout != null)
            {
                _cardLayout.SetColumnVisibility(column, isVisible);
                
                // Redistribute widths to fill 12 columns (locked columns keep their width)
                var visibleColumns = _cardLayout.GetVisibleColumns();
                // Worked case: all columns unlocked and column 3 hidden leaves visible [1, 2],
                // locked width 0 and 12 available, so each column gets 6. Showing column 3 again
                // while column 1 is locked at 5 leaves 7 for [2, 3]: a base of 3 with remainder 1,
                // giving column 2 a width of 4 and column 3 a width of 3.
                var unlockedVisibleColumns = _cardLayout.GetUnlockedVisibleColumns();
                // When every visible column is locked, no width changes, but the layout is still
                // saved below.
                if (unlockedVisibleColumns.Count > 0)
                {
                    var totalWidth = 12;
                    // Width of columns that are visible but locked
                    var lockedWidth = visibleColumns.Where(c => _cardLayout.IsColumnWidthLocked(c)).Sum(c => _cardLayout.GetColumnWidth(c));
                    var availableWidth = totalWidth - lockedWidth;
                    
                    // Distribute available width among unlocked columns
                    var baseWidth = availableWidth / unlockedVisibleColumns.Count;
                    var remainder = availableWidth % unlockedVisibleColumns.Count;
                    
                    for (int i = 0; i < unlockedVisibleColumns.Count; i++)
                    {
                        // Extra units from the remainder go to the earliest columns in the
                        // unlocked list. Math.Max keeps each width at least 1 even when locked
                        // widths use up 12 or more, in which case the total exceeds 12.
                        var width = baseWidth + (i < remainder ? 1 : 0);
                        _cardLayout.SetColumnWidth(unlockedVisibleColumns[i], Math.Max(1, width));
                    }
                }
                
                // Saves the settings object that was just changed in place, then re-renders.
                await CardLayoutService.SaveLayoutAsync(_cardLayout);
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task OnColumnWidthChangedInternal(int column, int width)
        {
            if (_cardLayout != null)
            {
                var visibleColumns = _cardLayout.GetVisibleColumns();
                // Other columns that are locked, or hidden, keep their width.
                var otherColumns = visibleColumns.Where(c => c != column && !_cardLayout.IsColumnWidthLocked(c)).ToList();
                
                if (otherColumns.Count > 0)
                {
                    // Calculate remaining width for other unlocked columns
                    var remainingWidth = 12 - width;
                    
                    // Include locked column widths in calculation
                    var lockedWidth = visibleColumns.Where(c => c != column && _cardLayout.IsColumnWidthLocked(c)).Sum(c => _cardLayout.GetColumnWidth(c));
                    remainingWidth -= lockedWidth;
                    
                    // When the edited width plus locked widths reach 12 or more, the other columns
                    // keep their old widths, so the total can pass 12.
                    if (remainingWidth > 0 && otherColumns.Count > 0)
                    {
                        // Distribute remaining width among other unlocked columns
                        var baseWidth = remainingWidth / otherColumns.Count;
                        var remainder = remainingWidth % otherColumns.Count;
                        
                        for (int i = 0; i < otherColumns.Count; i++)
                        {
                            var distributedWidth = baseWidth + (i < remainder ? 1 : 0);
                            _cardLayout.SetColumnWidth(otherColumns[i], Math.Max(1, distributedWidth));
                        }
                    }
                }
                
                // The edited column takes the requested width last, whether or not its own width
                // is locked.
                _cardLayout.SetColumnWidth(column, width);
                await CardLayoutService.SaveLayoutAsync(_cardLayout);
                await InvokeAsync(StateHasChanged);

                // The parent is notified only after the new widths have been saved and rendered.
                if (OnColumnWidthChanged.HasDelegate)
                {
                    await OnColumnWidthChanged.InvokeAsync();
                }
            }
        }

        private async Task ToggleColumnWidthLock(int column)
        {
            if (_cardLayout != null)
            {
                // A lock only excludes the column from the redistribution in the two width
                // handlers; the column's own width box stays editable.
                var currentLockState = _cardLayout.IsColumnWidthLocked(column);
                _cardLayout.SetColumnWidthLocked(column, !currentLockState);
                await CardLayoutService.SaveLayoutAsync(_cardLayout);
                await InvokeAsync(StateHasChanged);
            }
        }

        // Lock icon helper methods
        private string GetLockButtonCssClass(int column)
        {
            // With no layout loaded, every column is shown as unlocked.
            var isLocked = _cardLayout?.IsColumnWidthLocked(column) ?? false;
            return isLocked ? "e-small e-primary" : "e-small e-outline";
        }

        private string GetLockIconCss(int column)
        {
            var isLocked = _cardLayout?.IsColumnWidthLocked(column) ?? false;
            return isLocked ? "e-icons e-lock" : "e-icons e-unlock";
        }

        private string GetLockTooltip(int column)
        {
            var isLocked = _cardLayout?.IsColumnWidthLocked(column) ?? false;
            // The tooltip names the action a click will perform, so a locked column offers to
            // unlock.
            return isLocked ? localizer["UnlockWidth"] : localizer["LockWidth"];
        }

        public void Dispose()
        {
            // Removes the handler added in OnInitializedAsync, so the service no longer calls
            // OnLayoutChanged on this component after it has been disposed.
            CardLayoutService.LayoutChanged -= OnLayoutChanged;
        }
    }
}
