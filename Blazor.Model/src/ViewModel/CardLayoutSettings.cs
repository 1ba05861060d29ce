namespace Blazor.Model.ViewModel;

/// <summary>
/// Represents the complete card layout configuration.
/// Supports cards in up to 6 independent columns, each with configurable width.
/// </summary>
public class CardLayoutSettings
{
    /// <summary>
    /// Map of card IDs to their configuration
    /// </summary>
    public Dictionary<string, CardConfig> Cards { get; set; } = new();

    /// <summary>
    /// Column width configurations (1 - 6 columns). Values are 1 - 12 columns.
    /// Total should not exceed 12 columns (CSS Grid limitation).
    /// </summary>
    public Dictionary<int, int> ColumnWidths { get; set; } = new()
    {
        { 1, 2 },
        { 2, 2 },
        { 3, 2 },
        { 4, 2 },
        { 5, 2 },
        { 6, 2 }
    };

    /// <summary>
    /// Column visibility settings (1 - 6 columns). Hidden columns have all their cards moved to visible columns.
    /// </summary>
    public Dictionary<int, bool> ColumnVisibility { get; set; } = new()
    {
        { 1, true },
        { 2, true },
        { 3, true },
        { 4, true },
        { 5, true },
        { 6, true }
    };

    /// <summary>
    /// Column width lock settings (1 - 6 columns). Locked columns cannot be resized via drag-and-drop.
    /// When true, the column gutter is disabled (cursor-default, no resize handle).
    /// </summary>
    public Dictionary<int, bool> ColumnWidthLocked { get; set; } = new()
    {
        { 1, false },
        { 2, false },
        { 3, false },
        { 4, false },
        { 5, false },
        { 6, false }
    };

    /// <summary>
    /// Create a deep copy of this layout settings
    /// </summary>
    public CardLayoutSettings DeepCopy()
    {
        // Options gets a new dictionary but its values are shared, so a mutable option object is
        // still aliased between the copy and the original.
        return new CardLayoutSettings
        {
            Cards = Cards.ToDictionary(kvp => kvp.Key, kvp => new CardConfig
            {
                CardId = kvp.Value.CardId,
                IsVisible = kvp.Value.IsVisible,
                Column = kvp.Value.Column,
                Order = kvp.Value.Order,
                ColumnSpan = kvp.Value.ColumnSpan,
                Options = kvp.Value.Options != null ? new Dictionary<string, object>(kvp.Value.Options) : null
            }),
            ColumnWidths = new Dictionary<int, int>(ColumnWidths),
            ColumnVisibility = new Dictionary<int, bool>(ColumnVisibility),
            ColumnWidthLocked = new Dictionary<int, bool>(ColumnWidthLocked)
        };
    }

    /// <summary>
    /// Get the default desktop card layout
    /// </summary>
    public static CardLayoutSettings GetDefaultDesktop()
    {
        // Only columns 1 to 3 get entries, so GetColumnWidth falls back to 4 for columns 4 to 6
        // and IsColumnVisible reports them as hidden.
        return new CardLayoutSettings
        {
            Cards = new Dictionary<string, CardConfig>
            {
                // Column 1 - Object identity
                { "DsoImageCard", new CardConfig { CardId = "DsoImageCard", IsVisible = true, Column = 1, Order = 0 } },
                { "ObjectDetailsCard", new CardConfig { CardId = "ObjectDetailsCard", IsVisible = true, Column = 1, Order = 1 } },
                { "AlternativeNamesCard", new CardConfig { CardId = "AlternativeNamesCard", IsVisible = true, Column = 1, Order = 2 } },

                // Column 2 - Imaging planning
                { "ImagingPossibilitiesCard", new CardConfig { CardId = "ImagingPossibilitiesCard", IsVisible = true, Column = 2, Order = 0 } },
                { "AstroConditionCard", new CardConfig { CardId = "AstroConditionCard", IsVisible = true, Column = 2, Order = 1 } },
                { "NearbyObjectsCard", new CardConfig { CardId = "NearbyObjectsCard", IsVisible = true, Column = 2, Order = 2 } },
                { "ObservationNotesCard", new CardConfig { CardId = "ObservationNotesCard", IsVisible = true, Column = 2, Order = 3 } },

                // Column 3 - Position and sky context
                { "CurrentPositionCard", new CardConfig { CardId = "CurrentPositionCard", IsVisible = true, Column = 3, Order = 0 } },
                { "AltitudeChartCard", new CardConfig { CardId = "AltitudeChartCard", IsVisible = true, Column = 3, Order = 1 } },
                { "SkyAtlasCard", new CardConfig { CardId = "SkyAtlasCard", IsVisible = true, Column = 3, Order = 2 } }
            },
            // Desktop defaults: column 1 (2/12), columns 2+3 split the rest
            ColumnWidths = new Dictionary<int, int>
            {
                { 1, 2 },
                { 2, 5 },
                { 3, 5 }
            },
            // Desktop: all columns visible, width locks default to false
            ColumnVisibility = new Dictionary<int, bool>
            {
                { 1, true },
                { 2, true },
                { 3, true }
            },
            ColumnWidthLocked = new Dictionary<int, bool>
            {
                { 1, false },
                { 2, false },
                { 3, false }
            }
        };
    }

    /// <summary>
    /// Get the default mobile card layout (single column, space-efficient)
    /// </summary>
    public static CardLayoutSettings GetDefaultMobile()
    {
        // Hidden cards stay in column 1 with orders 6 to 9, so MoveCardDown on a visible card can
        // swap it past them rather than skipping them.
        return new CardLayoutSettings
        {
            Cards = new Dictionary<string, CardConfig>
            {
                // Essential cards for mobile - single column
                { "DsoImageCard", new CardConfig { CardId = "DsoImageCard", IsVisible = true, Column = 1, Order = 0 } },
                { "ObjectDetailsCard", new CardConfig { CardId = "ObjectDetailsCard", IsVisible = true, Column = 1, Order = 1 } },
                { "CurrentPositionCard", new CardConfig { CardId = "CurrentPositionCard", IsVisible = true, Column = 1, Order = 2 } },
                { "ImagingPossibilitiesCard", new CardConfig { CardId = "ImagingPossibilitiesCard", IsVisible = true, Column = 1, Order = 3 } },
                { "AltitudeChartCard", new CardConfig { CardId = "AltitudeChartCard", IsVisible = true, Column = 1, Order = 4 } },
                { "AstroConditionCard", new CardConfig { CardId = "AstroConditionCard", IsVisible = true, Column = 1, Order = 5 } },

                // Secondary cards hidden by default on mobile
                { "AlternativeNamesCard", new CardConfig { CardId = "AlternativeNamesCard", IsVisible = false, Column = 1, Order = 6 } },
                { "NearbyObjectsCard", new CardConfig { CardId = "NearbyObjectsCard", IsVisible = false, Column = 1, Order = 7 } },
                { "ObservationNotesCard", new CardConfig { CardId = "ObservationNotesCard", IsVisible = false, Column = 1, Order = 8 } },
                { "SkyAtlasCard", new CardConfig { CardId = "SkyAtlasCard", IsVisible = false, Column = 1, Order = 9 } }
            },
            // Mobile: only column 1 visible and width-locked (single scrollable column)
            ColumnWidths = new Dictionary<int, int> { { 1, 12 } },
            ColumnVisibility = new Dictionary<int, bool>
            {
                { 1, true },
                { 2, false },
                { 3, false }
            },
            ColumnWidthLocked = new Dictionary<int, bool>
            {
                { 1, true },
                { 2, false },
                { 3, false }
            }
        };
    }

    /// <summary>
    /// Get the default card layout
    /// </summary>
    public static CardLayoutSettings GetDefault()
    {
        return GetDefaultDesktop();
    }

    /// <summary>
    /// Get all cards for a specific column, sorted by order
    /// </summary>
    public List<CardConfig> GetCardsForColumn(int column)
    {
        // Hidden cards are included; filtering by IsVisible is up to the caller.
        return Cards
            .Where(c => c.Value.Column == column)
            .OrderBy(c => c.Value.Order)
            .Select(c => c.Value)
            .ToList();
    }

    /// <summary>
    /// Update card column and order
    /// </summary>
    public void MoveCard(string cardId, int newColumn, int newOrder)
    {
        // Unknown card ids are ignored silently rather than throwing.
        if (!Cards.ContainsKey(cardId)) return;

        var card = Cards[cardId];
        var oldColumn = card.Column;
        var oldOrder = card.Order;

        // The card is updated first so the new-column pass can exclude it by reference.
        card.Column = newColumn;
        card.Order = newOrder;

        // Adjust orders in old column
        if (oldColumn != newColumn || oldOrder != newOrder)
        {
            // Closing the gap left behind, e.g. moving order 1 out of a column holding 0, 1, 2
            // turns the old 2 into 1.
            foreach (var c in Cards.Values.Where(c => c.Column == oldColumn && c != card && c.Order > oldOrder))
            {
                c.Order--;
            }
        }

        // Adjust orders in new column
        foreach (var c in Cards.Values.Where(c => c.Column == newColumn && c != card && c.Order >= newOrder))
        {
            // This shifts every card at or below the target slot down by one. The old slot has
            // already been closed up above, so orders stay contiguous.
            c.Order++;
        }
    }

    /// <summary>
    /// Move card up in its column
    /// </summary>
    public void MoveCardUp(string cardId)
    {
        if (!Cards.ContainsKey(cardId)) return;

        var card = Cards[cardId];
        // Order 0 is treated as the top. If orders have gaps, there is no card at Order - 1 and
        // the swap does nothing.
        if (card.Order <= 0) return; // Already at top

        // Find card above
        var cardAbove = Cards.Values.FirstOrDefault(c => c.Column == card.Column && c.Order == card.Order - 1);
        if (cardAbove != null)
        {
            // Swapping two adjacent orders keeps the column's order values unchanged as a set.
            cardAbove.Order++;
            card.Order--;
        }
    }

    /// <summary>
    /// Move card down in its column
    /// </summary>
    public void MoveCardDown(string cardId)
    {
        if (!Cards.ContainsKey(cardId)) return;

        var card = Cards[cardId];
        // The card itself is in this set, so Max never runs on an empty sequence.
        var maxOrder = Cards.Values.Where(c => c.Column == card.Column).Max(c => c.Order);
        if (card.Order >= maxOrder) return; // Already at bottom

        // Find card below
        var cardBelow = Cards.Values.FirstOrDefault(c => c.Column == card.Column && c.Order == card.Order + 1);
        // With a gap below the card, no card matches Order + 1 and the move is skipped even though
        // maxOrder is larger.
        if (cardBelow != null)
        {
            cardBelow.Order--;
            card.Order++;
        }
    }

    /// <summary>
    /// Toggle card visibility
    /// </summary>
    public void ToggleCardVisibility(string cardId)
    {
        if (Cards.ContainsKey(cardId))
        {
            Cards[cardId].IsVisible = !Cards[cardId].IsVisible;
        }
    }

    /// <summary>
    /// Set column width (1 - 12)
    /// </summary>
    public void SetColumnWidth(int column, int width)
    {
        // Out-of-range input is dropped without feedback, and the 12-unit total across columns is
        // not checked here.
        if (column >= 1 && column <= 6 && width >= 1 && width <= 12)
        {
            ColumnWidths[column] = width;
        }
    }

    /// <summary>
    /// Get column width (1 - 12, defaults to 4)
    /// </summary>
    public int GetColumnWidth(int column)
    {
        // The fallback of 4 applies to any column missing from the map, including columns that are
        // not in a default layout.
        return ColumnWidths.TryGetValue(column, out var width) ? width : 4;
    }

    /// <summary>
    /// Get CSS class for column width
    /// Uses native Tailwind colspan classes
    /// </summary>
    public string GetColumnCssClass(int column)
    {
        var width = GetColumnWidth(column);
        // Produces a class such as "lg:col-span-5"; only widths 1 to 12 map to real grid spans.
        return $"lg:col-span-{width}";
    }

    /// <summary>
    /// Set column visibility and handle auto-moving cards
    /// </summary>
    public void SetColumnVisibility(int column, bool isVisible)
    {
        if (column >= 1 && column <= 6)
        {
            // Visibility is recorded before the first visible column is looked up, so the column
            // being hidden is never chosen as the target.
            ColumnVisibility[column] = isVisible;

            // If hiding a column, move all its cards to the first visible column
            if (!isVisible)
            {
                // FirstOrDefault yields 0 when no column is visible; in that case the cards stay
                // where they are, in a hidden column.
                var firstVisibleColumn = GetVisibleColumns().FirstOrDefault();
                if (firstVisibleColumn > 0)
                {
                    MoveAllCardsFromColumn(column, firstVisibleColumn);
                }
            }
        }
    }

    /// <summary>
    /// Check if a column is visible
    /// </summary>
    public bool IsColumnVisible(int column)
    {
        // A column missing from the map counts as hidden.
        return ColumnVisibility.TryGetValue(column, out var isVisible) && isVisible;
    }

    /// <summary>
    /// Get all visible column numbers (sorted)
    /// </summary>
    public List<int> GetVisibleColumns()
    {
        return ColumnVisibility
            .Where(kv => kv.Value)
            .Select(kv => kv.Key)
            .OrderBy(k => k)
            .ToList();
    }

    /// <summary>
    /// Set column width lock state
    /// </summary>
    public void SetColumnWidthLocked(int column, bool isLocked)
    {
        if (column >= 1 && column <= 6)
        {
            ColumnWidthLocked[column] = isLocked;
        }
    }

    /// <summary>
    /// Check if a column's width is locked
    /// </summary>
    public bool IsColumnWidthLocked(int column)
    {
        // A column missing from the map counts as unlocked.
        return ColumnWidthLocked.TryGetValue(column, out var isLocked) && isLocked;
    }

    /// <summary>
    /// Get all visible, unlocked column numbers (for drag-and-drop)
    /// These are the columns whose widths can be adjusted during resize operations
    /// </summary>
    public List<int> GetUnlockedVisibleColumns()
    {
        return ColumnVisibility
            .Where(kv => kv.Value && !IsColumnWidthLocked(kv.Key))
            .Select(kv => kv.Key)
            .OrderBy(k => k)
            .ToList();
    }

    /// <summary>
    /// Move all cards from one column to another column, maintaining their order
    /// </summary>
    private void MoveAllCardsFromColumn(int fromColumn, int toColumn)
    {
        // Cards are appended in dictionary enumeration order, not by their old Order, so their
        // relative order can change.
        var cardsToMove = Cards.Values.Where(c => c.Column == fromColumn).ToList();
        // The nullable cast makes Max return null for an empty target column, so numbering starts
        // at 0.
        var maxOrderInTarget = Cards.Values.Where(c => c.Column == toColumn).Max(c => (int?)c.Order) ?? -1;

        foreach (var card in cardsToMove)
        {
            card.Column = toColumn;
            // Pre-increment gives consecutive orders after the current last card, e.g. a target
            // with max 3 receives 4, 5, and so on.
            card.Order = ++maxOrderInTarget;
        }
    }
}

/// <summary>
/// Configuration for a single card
/// </summary>
public class CardConfig
{
    /// <summary>
    /// Unique identifier for the card
    /// Examples: "DsoImageCard", "ObjectDetailsCard", "SkyAtlasCard"
    /// </summary>
    public string CardId { get; set; } = string.Empty;

    /// <summary>
    /// Whether the card is visible
    /// </summary>
    public bool IsVisible { get; set; } = true;

    /// <summary>
    /// Which column this card is in (1 - 6)
    /// </summary>
    public int Column { get; set; } = 1;

    /// <summary>
    /// Order within the column (0 = top, higher = lower)
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Optional column span (1 - 6, default is 1)
    /// </summary>
    public int ColumnSpan { get; set; } = 1;

    /// <summary>
    /// Optional user preferences for this card (e.g., zoom level)
    /// </summary>
    public Dictionary<string, object>? Options { get; set; }
}
