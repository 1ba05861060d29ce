/*
 * Drives the card layout, header menus and dialogs of a deep-sky-object detail page. Card
 * definitions (id, title, icon, default column, order, span and visibility) are built first and
 * paired with render fragments by id. They are then merged into a layout fetched from
 * PageCardLayoutService, with GetDefaultLayout handed over as a six-column fallback. Cards missing
 * from a saved layout are backfilled, and default heights are applied, saving only when a height
 * changed. Visibility checks feature flags first, then the saved layout, then definition defaults;
 * the modern view also filters by the selected workspace. The two header menus share flags so that
 * at most one is open, and add-menu choices route to the target-list or scheduler dialog.
 */
using Blazor.UI.RCL.Model;
using Blazor.UI.RCL.Services;
using Blazor.Model.ViewModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

#nullable enable
namespace Blazor.UI.RCL.Components.DeepSkyObjects;

public partial class DeepSkyObjectDetailCore : ApplicationComponentBase, IDisposable
{
    #region Moon Avoidance Helpers

    /// <summary>
    /// Gets a consistent color class for a filter/color value based on its string hash
    /// </summary>
    private string GetMoonAvoidanceColorClass(string filterName)
    {
        // Define a list of distinct colors for different filters - using Tailwind CSS utility classes
        var colorClasses = new[]
        {
            "bg-blue-100 dark:bg-blue-900 text-blue-800 dark:text-blue-200",      // Blue
            "bg-green-100 dark:bg-green-900 text-green-800 dark:text-green-200",   // Green
            "bg-purple-100 dark:bg-purple-900 text-purple-800 dark:text-purple-200",   // Purple
            "bg-orange-100 dark:bg-orange-900 text-orange-800 dark:text-orange-200",   // Orange
            "bg-pink-100 dark:bg-pink-900 text-pink-800 dark:text-pink-200",   // Pink
            "bg-gray-100 dark:bg-gray-900 text-gray-800 dark:text-gray-200",     // Gray
        };
        
        // Use hash code to get consistent color for same filter name
        var colorIndex = Math.Abs(filterName.GetHashCode()) % colorClasses.Length;
        // Math.Abs of the hash, modulo the six entries, gives an index from 0 to 5. For example, a
        // hash of -13 becomes 13 % 6 = 1, the green entry. .NET string hashes are stable only
        // within one process run, so a given name keeps its color for that run.
        return colorClasses[colorIndex];
    }

    /// <summary>
    /// Gets the moon phase display string with percentage formatting
    /// </summary>
    private string GetMoonPhaseDisplay(double illumination)
    {
        // The input is treated as a fraction: 0.734 becomes 73.4, and the F0 format prints it with
        // no decimals as "73%".
        double percentage = illumination * 100.0;
        return $"{percentage:F0}%";
    }

    #endregion

    #region Resize and Layout
    /// <summary>
    /// Hands JavaScript a DotNetObjectReference to this component, stored in _dotNetRef, through
    /// which script can call [JSInvokable] members such as OnWindowResize.
    /// </summary>
    private async Task SetupResizeListener()
    {
        try
        {
            _dotNetRef = DotNetObjectReference.Create(this);
            await JSRuntime.InvokeVoidAsync("setupResizeListener", _dotNetRef);
        }
        catch (Exception ex)
        {
            // Failures are logged rather than rethrown, so a missing script function does not
            // abort the caller's initialization.
            Logger.LogError(ex, "Error setting up resize listener");
        }
    }
    
    /// <summary>
    /// JavaScript callback method for window resize events
    /// </summary>
    [JSInvokable]
    public async Task OnWindowResize()
    {
        try
        {
            // Determine if mobile view should be used
            await JSRuntime.InvokeAsync<bool>("eval", "window.innerWidth < 768");
        }
        catch (Exception ex)
        {
            // Exceptions from the interop call are caught here, so none propagates back to the
            // JavaScript caller of this callback.
            Logger.LogError(ex, "Error handling window resize");
        }
    }
    
    /// <summary>
    /// Scrolls to a specific modern section.
    /// </summary>
    private async Task ScrollToCard(string cardId)
    {
        try
        {
            // The id is passed unchanged to the script function scrollToElement.
            await JSRuntime.InvokeVoidAsync("scrollToElement", cardId);
        }
        catch (Exception ex)
        {
            // Errors are logged with the card id as a structured property, and the scroll is
            // simply skipped.
            Logger.LogError(ex, "Error scrolling to card {CardId}", cardId);
        }
    }

    /// <summary>
    /// Gets the list of cards that should appear in the modern overview.
    /// </summary>
    private IEnumerable<CardDefinition> GetVisibleModernCards()
    {
        // DsoImageCard is always left out of the modern overview, whatever its visibility. The
        // remaining cards keep the order of _cardDefinitions, not the layout's column order.
        return _cardDefinitions.Where(card => card.CardId != "DsoImageCard" && IsCardCurrentlyVisible(card.CardId));
    }

    /// <summary>
    /// Determines whether a card should currently be displayed.
    /// </summary>
    private bool IsCardCurrentlyVisible(string cardId)
    {
        // Feature checks run before the saved layout, so a stored IsVisible=true cannot show notes
        // or bookmarks when the feature is unavailable.
        if (cardId == "ObservationNotesCard" && !CanUseDetailObservationNotes)
        {
            return false;
        }

        if (cardId == "NearbyUserReferencesCard" && !CanUseDetailBookmarks)
        {
            return false;
        }

        // A stored per-card setting wins over the definition default.
        if (_currentCardLayout?.Cards != null && _currentCardLayout.Cards.TryGetValue(cardId, out var config))
        {
            return config.IsVisible;
        }

        // Fallback for cards absent from the layout: the definition's DefaultVisible. An id
        // unknown to both is treated as visible (true).
        return _cardDefinitions.FirstOrDefault(card => card.CardId == cardId)?.DefaultVisible ?? true;
    }

    /// <summary>
    /// Builds the anchor id used for modern content sections.
    /// </summary>
    private string GetModernCardAnchor(string cardId)
    {
        // For example, "SkyAtlasCard" yields "modern-card-SkyAtlasCard".
        return "modern-card-" + cardId;
    }

    /// <summary>
    /// Returns the CSS class for a platform default view button.
    /// </summary>
    private string GetPlatformDefaultViewButtonCssClass(string viewId)
    {
        // Adds the primary modifier only to the button of the view that is currently the platform
        // default, so exactly that button stands out.
        return IsCurrentPlatformDefaultView(viewId)
            ? "am-action-btn" + " " + "am-action-btn--primary"
            : "am-action-btn";
    }

    private string GetGlobalDefaultViewButtonCssClass(string viewId)
    {
        // Same styling rule as the platform-default button, but keyed on the global default view.
        return IsCurrentPlatformGlobalDefaultView(viewId)
            ? "am-action-btn" + " " + "am-action-btn--primary"
            : "am-action-btn";
    }

    /// <summary>
    /// Returns the shared shell class for a modern DSO section.
    /// </summary>
    private string GetModernSectionClass(string cardId)
    {
        // Chart cards share a chart shell, the atlas gets a wide shell, notes get their own, and
        // every other id gets the base class.
        return cardId switch
        {
            "AltitudeChartCard" or "ImagingPossibilitiesCard" => "am-modern-section am-modern-section--chart",
            "SkyAtlasCard" => "am-modern-section am-modern-section--wide",
            "ObservationNotesCard" => "am-modern-section am-modern-section--notes",
            _ => "am-modern-section"
        };
    }

    private bool ShouldShowModernSection(string cardId)
    {
        // Each workspace shows a fixed group of cards. The default branch covers the overview
        // workspace and any unrecognized _modernWorkspace value.
        switch (_modernWorkspace)
        {
            case ModernWorkspacePlanning:
                return cardId is "AltitudeChartCard" or "ImagingPossibilitiesCard";
            case ModernWorkspaceAtlas:
                // The bookmark card appears only in the atlas workspace and only when bookmarks
                // are enabled, matching the check in IsCardCurrentlyVisible.
                return cardId is "SkyAtlasCard" or "NearbyObjectsCard"
                       || (cardId == "NearbyUserReferencesCard" && CanUseDetailBookmarks);
            default:
                // Notes appear in the default workspace only with the notes feature. DsoImageCard,
                // AstroConditionCard and any unknown id show in no workspace.
                return cardId is "CurrentPositionCard" or "ObjectDetailsCard" or "AlternativeNamesCard"
                       || (cardId == "ObservationNotesCard" && CanUseDetailObservationNotes);
        }
    }

    private RenderFragment RenderModernSectionHeader(string title, string iconClass, Func<Task>? fullscreenAction = null)
    {
        // Builds the markup by hand. Each position has a fixed literal sequence number, because
        // RenderTreeBuilder diffing relies on stable numbers. The optional button uses 14–19 only
        // when present.
        return builder =>
        {
            // Resulting structure: header div > [min-w-0 div > title div > (icon span > i) + (div
            // > h2)] + optional fullscreen button.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "am-modern-section-header");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "min-w-0");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "am-modern-section-title");

            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "am-modern-section-icon");
            builder.OpenElement(8, "i");
            builder.AddAttribute(9, "class", iconClass);
            // The first close ends the i element; the second ends the icon span.
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.OpenElement(11, "h2");
            builder.AddAttribute(12, "class", "text-lg font-semibold text-slate-900 dark:text-slate-50");
            builder.AddContent(13, title);
            // These four closes end, in order, the h2, its wrapper div, the title div and the
            // min-w-0 div, leaving only the outer header open.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The button is rendered only when a fullscreen action is supplied.
            if (fullscreenAction is not null)
            {
                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "type", "button");
                builder.AddAttribute(16, "class", "am-modern-section-fullscreen inline-flex h-10 w-10 flex-shrink-0 items-center justify-center rounded-full border border-slate-200 bg-white/80 text-slate-700 shadow-sm transition-colors hover:bg-white dark:border-slate-700 dark:bg-slate-900/80 dark:text-slate-200");
                builder.AddAttribute(17, "title", "Open fullscreen");
                // Creating the callback with this as receiver makes Blazor re-render the component
                // after the awaited fullscreen action completes.
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, fullscreenAction));
                builder.AddMarkupContent(19, "<i class=\"e-icons e-full-screen text-sm\"></i>");
                builder.CloseElement();
            }

            // Closes the outer am-modern-section-header div opened first.
            builder.CloseElement();
        };
    }

    /// <summary>
    /// Gets the list of visible cards ordered by column and order
    /// </summary>
    private List<CardConfig> GetOrderedVisibleCards()
    {
        // Without a loaded layout there is nothing to order, so an empty list is returned.
        if (_currentCardLayout == null)
        {
            return new List<CardConfig>();
        }

        try
        {
            var orderedCards = new List<CardConfig>();
            
            // Determine max column from layout (use 6 as minimum, but respect actual layout)
            var maxColumnFromLayout = _currentCardLayout.ColumnVisibility?.Keys.DefaultIfEmpty(0).Max() ?? 0;
            // At least six columns are scanned. If ColumnVisibility keys reach 8, columns 1..8 are
            // scanned; a null or empty dictionary yields 0 and still scans 1..6. Keys below 1 are
            // never visited.
            var maxColumn = Math.Max(6, maxColumnFromLayout);
            
            // Iterate through each column (1 to max column)
            for (int column = 1; column <= maxColumn; column++)
            {
                // A hidden column drops all its cards, even those marked visible.
                if (_currentCardLayout.IsColumnVisible(column))
                {
                    // Within a column, cards are filtered to visible ones and sorted by ascending
                    // Order. Columns are appended left to right: column 1's cards at orders 0, 8,
                    // 11, then column 2's, and so on.
                    var columnCards = _currentCardLayout.GetCardsForColumn(column)
                                                      ?.Where(c => c.IsVisible)
                                                      .OrderBy(c => c.Order);
                    
                    // The null-conditional above yields null when the layout returns no list for a
                    // column; such columns are skipped.
                    if (columnCards != null)
                    {
                        orderedCards.AddRange(columnCards);
                    }
                }
            }
            
            return orderedCards;
        }
        catch (Exception ex)
        {
            // Any failure yields an empty list, so the page renders no cards instead of throwing
            // during render.
            Logger.LogError(ex, "Error getting ordered visible cards");
            return new List<CardConfig>();
        }
    }
    
    /// <summary>
    /// Loads the card layout for the page
    /// </summary>
    private async Task LoadCardLayout()
    {
        // Order matters here: definitions must exist before contents are built, before the default
        // factory runs, and before backfilling reads them.
        try
        {
            // Initialize card definitions
            InitializeCardDefinitions();

            // Build card contents dictionary
            BuildCardContents();

            // GetDefaultLayout is passed as a delegate, not a prebuilt layout, so the service
            // receives a way to produce the six-column default.
            var layout = await PageCardLayoutService.GetLayoutAsync(
                DsoDetailPageId,
                GetDefaultLayout);
            _currentCardLayout = layout;
            // Backfilling only changes the in-memory layout; only the height step below can
            // trigger a save.
            EnsureLayoutContainsAllCards(_currentCardLayout);
            await EnsureDefaultCardHeightsAsync(_currentCardLayout);
        }
        catch (Exception ex)
        {
            // On failure, the error is logged and the method returns normally. _currentCardLayout
            // is left as it was if the fetch itself failed.
            Logger.LogError(ex, "Error loading card layout");
        }
    }

    /// <summary>
    /// Gets the default card layout with 6 columns
    /// </summary>
    private CardLayoutSettings GetDefaultLayout()
    {
        // Create a new layout instead of using cached _currentCardLayout to ensure proper 6-column structure
        var layout = new CardLayoutSettings
        {
            Cards = new Dictionary<string, CardConfig>(),
            ColumnWidths = new Dictionary<int, int>
            {
                [1] = 2, [2] = 2, [3] = 2, [4] = 2, [5] = 2, [6] = 2
            },
            ColumnVisibility = new Dictionary<int, bool>
            {
                [1] = true, [2] = true, [3] = true, [4] = true, [5] = true, [6] = true
            },
            ColumnWidthLocked = new Dictionary<int, bool>
            {
                [1] = false, [2] = false, [3] = false, [4] = false, [5] = false, [6] = false
            }
        };

        // Ensure card definitions are initialized
        if (_cardDefinitions == null || !_cardDefinitions.Any())
        {
            // This method is also handed out as a factory, so it builds the definitions itself
            // when they are null or empty.
            InitializeCardDefinitions();
        }

        // Add all cards with default configurations
        foreach (var cardDef in _cardDefinitions)
        {
            // Every definition becomes a layout entry with its default column, order, span and
            // visibility. The indexer means a repeated id would overwrite the earlier entry.
            layout.Cards[cardDef.CardId] = new CardConfig
            {
                CardId = cardDef.CardId,
                IsVisible = cardDef.DefaultVisible,
                Column = cardDef.DefaultColumn,
                Order = cardDef.DefaultOrder,
                ColumnSpan = cardDef.DefaultColumnSpan
            };
        }

        return layout;
    }

    /// <summary>
    /// Ensures the saved layout still contains cards introduced by later page versions.
    /// </summary>
    private void EnsureLayoutContainsAllCards(CardLayoutSettings? layout)
    {
        // A null layout or null Cards dictionary is left untouched.
        if (layout?.Cards == null)
        {
            return;
        }

        foreach (var cardDef in _cardDefinitions)
        {
            // Only ids missing from the saved layout are added, so a user's existing settings,
            // including hidden cards, are kept.
            if (!layout.Cards.ContainsKey(cardDef.CardId))
            {
                layout.Cards[cardDef.CardId] = new CardConfig
                {
                    CardId = cardDef.CardId,
                    IsVisible = cardDef.DefaultVisible,
                    Column = cardDef.DefaultColumn,
                    Order = cardDef.DefaultOrder,
                    ColumnSpan = cardDef.DefaultColumnSpan
                };
            }
        }
    }

    /// <summary>
    /// Gives the large default graphics enough room without overriding a user-selected size.
    /// </summary>
    private async Task EnsureDefaultCardHeightsAsync(CardLayoutSettings? layout)
    {
        // Collects whether any card height was set, so the layout is saved at most once per call.
        var changed = false;
        if (layout?.Cards == null)
        {
            return;
        }

        // The altitude chart gets 360 px when unset or when it still holds 420. Atlas and imaging
        // cards list no old values, so only unset heights are filled.
        changed |= EnsureCardHeightOption(layout, "AltitudeChartCard", 360, 420);
        changed |= EnsureCardHeightOption(layout, "SkyAtlasCard", 520);
        changed |= EnsureCardHeightOption(layout, "ImagingPossibilitiesCard", 440);

        if (changed)
        {
            // Saving only on change avoids writing the layout on every page load.
            await PageCardLayoutService.SaveLayoutAsync(DsoDetailPageId, layout);
        }
    }

    /// <summary>
    /// Returns true only when it wrote ContentHeightPx. migrateFrom lists stored values that count
    /// as old defaults and may be replaced.
    /// </summary>
    private static bool EnsureCardHeightOption(CardLayoutSettings layout, string cardId, int heightPx, params int[] migrateFrom)
    {
        // A card absent from the layout is skipped and reports no change.
        if (!layout.Cards.TryGetValue(cardId, out var config))
        {
            return false;
        }

        // A null Options dictionary is created first, so the height can be stored.
        config.Options ??= new Dictionary<string, object>();
        if (config.Options.TryGetValue("ContentHeightPx", out var existingValue))
        {
            // The stored value may be a plain int or a JsonElement number after deserialization.
            // Any other type, or a non-integer number, becomes null and is left alone.
            var existingHeight = existingValue switch
            {
                int value => (int?)value,
                JsonElement json when json.ValueKind == JsonValueKind.Number && json.TryGetInt32(out var value) => value,
                _ => null
            };

            // Only heights listed in migrateFrom are overwritten, so a stored 420 for the altitude
            // chart becomes 360 while a user-chosen 500 stays.
            if (existingHeight.HasValue && migrateFrom.Contains(existingHeight.Value))
            {
                config.Options["ContentHeightPx"] = heightPx;
                return true;
            }

            return false;
        }

        // No stored height at all: the default is written and a change is reported.
        config.Options["ContentHeightPx"] = heightPx;
        return true;
    }

    /// <summary>
    /// Initializes all card definitions for DSO detail page
    /// </summary>
    private void InitializeCardDefinitions()
    {
        // Eleven cards are defined. Their ids must match the keys in BuildCardContents and
        // GetCardDisplayInfo. DefaultOrder values are compared only within a column, so gaps such
        // as 0, 8 and 11 in column 1 are fine.
        _cardDefinitions = new List<CardDefinition>
        {
            new()
            {
                // This card is part of the layout but is always excluded from the modern overview
                // list.
                CardId = "DsoImageCard",
                Title = localizer["DSOImage"],
                IconClass = "e-icons e-image",
                IconColorClass = "text-pink-500",
                DefaultColumn = 1,
                DefaultOrder = 0,
                DefaultColumnSpan = 1,
                DefaultVisible = true
            },
            new()
            {
                CardId = "ObjectDetailsCard",
                Title = localizer["Details"],
                IconClass = "e-icons e-description",
                IconColorClass = "text-gray-500",
                DefaultColumn = 1,
                DefaultOrder = 8,
                DefaultColumnSpan = 1,
                DefaultVisible = true
            },
            new()
            {
                CardId = "AlternativeNamesCard",
                Title = localizer["AlternativeNames"],
                IconClass = "e-icons e-blockquote",
                IconColorClass = "text-purple-500",
                DefaultColumn = 1,
                DefaultOrder = 11,
                DefaultColumnSpan = 1,
                DefaultVisible = true
            },
            new()
            {
                CardId = "AltitudeChartCard",
                Title = localizer["Altitudechart"],
                IconClass = "e-icons e-chart-2d-line",
                IconColorClass = "text-blue-500",
                DefaultColumn = 2,
                DefaultOrder = 0,
                DefaultColumnSpan = 2,
                DefaultVisible = true,
                SupportsFullscreen = true
            },
            new()
            {
                CardId = "SkyAtlasCard",
                Title = localizer["SkyAtlas"],
                IconClass = "e-icons e-area",
                IconColorClass = "text-violet-500",
                DefaultColumn = 2,
                DefaultOrder = 4,
                DefaultColumnSpan = 3,
                DefaultVisible = true,
                SupportsFullscreen = true
            },
            new()
            {
                CardId = "ObservationNotesCard",
                Title = localizer["ObservationNotes"],
                IconClass = "e-icons e-edit",
                IconColorClass = "text-amber-500",
                DefaultColumn = 2,
                DefaultOrder = 5,
                DefaultColumnSpan = 1,
                DefaultVisible = true
            },
            new()
            {
                CardId = "CurrentPositionCard",
                Title = localizer["Position"],
                IconClass = "e-icons e-location",
                IconColorClass = "text-green-500",
                DefaultColumn = 3,
                DefaultOrder = 6,
                DefaultColumnSpan = 2,
                DefaultVisible = true
            },
            new()
            {
                CardId = "ImagingPossibilitiesCard",
                Title = localizer["ImagingPossibilities"],
                IconClass = "e-icons e-month-agenda",
                IconColorClass = "text-teal-500",
                DefaultColumn = 4,
                DefaultOrder = 1,
                DefaultColumnSpan = 2,
                DefaultVisible = true,
                SupportsFullscreen = true
            },
            new()
            {
                CardId = "NearbyObjectsCard",
                Title = localizer["NearbyObjects"],
                IconClass = "e-icons e-between",
                IconColorClass = "text-orange-500",
                DefaultColumn = 5,
                DefaultOrder = 3,
                DefaultColumnSpan = 2,
                DefaultVisible = true
            },
            new()
            {
                CardId = "NearbyUserReferencesCard",
                Title = "Nearby Bookmarks / Targets",
                IconClass = "e-icons e-bookmark",
                IconColorClass = "text-amber-500",
                DefaultColumn = 5,
                DefaultOrder = 4,
                DefaultColumnSpan = 2,
                DefaultVisible = true
            },
            new()
            {
                CardId = "AstroConditionCard",
                Title = $"{localizer["Observatory"]} & {localizer["Date"]}",
                IconClass = "e-icons e-weather",
                IconColorClass = "text-sky-500",
                DefaultColumn = 6,
                DefaultOrder = 2,
                DefaultColumnSpan = 1,
                DefaultVisible = true
            }
        };
    }

    /// <summary>
    /// Builds the card contents dictionary mapping card IDs to their RenderFragments
    /// </summary>
    private void BuildCardContents()
    {
        // Maps each of the eleven card ids to its content fragment. A card id without an entry
        // here has no content to look up.
        _cardContents = new Dictionary<string, RenderFragment>
        {
            ["DsoImageCard"] = DsoImageCardContent,
            ["AlternativeNamesCard"] = AlternativeNamesCardContent,
            ["CurrentPositionCard"] = CurrentPositionCardContent,
            ["AltitudeChartCard"] = AltitudeChartCardContent,
            ["SkyAtlasCard"] = SkyAtlasCardContent,
            ["NearbyObjectsCard"] = NearbyObjectsCardContent,
            ["NearbyUserReferencesCard"] = NearbyUserReferencesCardContent,
            ["ObjectDetailsCard"] = ObjectDetailsCardContent,
            ["ImagingPossibilitiesCard"] = ImagingPossibilitiesCardContent,
            ["ObservationNotesCard"] = ObservationNotesCardContent,
            ["AstroConditionCard"] = AstroConditionCardContent
        };
    }

    /// <summary>
    /// Handles card layout changes from other components
    /// </summary>
    private async Task OnPageCardLayoutChanged(string pageId)
    {
        // Layout-change notifications for other pages are ignored.
        if (pageId != DsoDetailPageId)
        {
            return;
        }

        // Reload the layout when it changes
        try
        {
            // Unlike the initial load, a reload re-fetches and backfills but does not apply
            // default heights or rebuild definitions.
            var layout = await PageCardLayoutService.GetLayoutAsync(
                DsoDetailPageId,
                GetDefaultLayout);
            _currentCardLayout = layout;
            EnsureLayoutContainsAllCards(_currentCardLayout);

            // Trigger UI refresh
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            // Errors are logged; the previously loaded layout stays in use.
            Logger.LogError(ex, "Error handling card layout change");
        }
    }
    /// <summary>
    /// Mirrors the titles and icons in the definitions. An unknown id falls back to the id itself
    /// as title, with a generic card icon.
    /// </summary>
    private (string Title, string IconClass) GetCardDisplayInfo(string cardId)
    {
        return cardId switch
        {
            "DsoImageCard" => (localizer["DSOImage"], "e-icons e-image"),
            "AlternativeNamesCard" => (localizer["AlternativeNames"], "e-icons e-blockquote"),
            "CurrentPositionCard" => (localizer["Position"], "e-icons e-location"),
            "AltitudeChartCard" => (localizer["Altitudechart"], "e-icons e-chart-2d-line"),
            "SkyAtlasCard" => (localizer["SkyAtlas"], "e-icons e-area"),
            "NearbyObjectsCard" => (localizer["NearbyObjects"], "e-icons e-between"),
            "NearbyUserReferencesCard" => ("Nearby Bookmarks / Targets", "e-icons e-bookmark"),
            "ObjectDetailsCard" => (localizer["Details"], "e-icons e-description"),
            "ImagingPossibilitiesCard" => (localizer["ImagingPossibilities"], "e-icons e-month-agenda"),
            "ObservationNotesCard" => (localizer["ObservationNotes"], "e-icons e-edit"),
            "AstroConditionCard" => ($"{localizer["Observatory"]} & {localizer["Date"]}", "e-icons e-weather"),
            _ => (cardId, "e-icons e-card")
        };
    }
    #endregion

    #region Dialog Management

    /// <summary>
    /// Opens the Altitude Chart card in fullscreen mode by triggering the fullscreen on the AltitudeChartCard
    /// component.
    /// </summary>
    private Task OpenAltitudeChartFullscreen()
    {
        // Trigger fullscreen mode on the AltitudeChartCard component
        if (_altitudeChartComponent != null)
        {
            // Returns the child's task, so the caller awaits the fullscreen opening. Before the
            // component reference is captured, the call does nothing.
            return _altitudeChartComponent.OpenFullscreenAsync();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Opens the Imaging Possibilities card in fullscreen mode by triggering the fullscreen on the
    /// ImagingPossibilitiesCard component.
    /// </summary>
    private Task OpenImagingPossibilitiesFullscreen()
    {
        // Trigger fullscreen mode on the ImagingPossibilitiesCard component
        if (_imagingPossibilitiesCardComponent != null)
        {
            // Same pattern as the altitude chart: delegates to the child component, and completes
            // immediately when the reference is not set.
            return _imagingPossibilitiesCardComponent.OpenFullscreenAsync();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles the selection event for the Add menu dropdown.
    /// Opens the appropriate dialog based on the selected menu item.
    /// </summary>
    /// <param name="args">The menu event arguments containing the selected item</param>
    private async Task HandleAddMenuSelected(Syncfusion.Blazor.SplitButtons.MenuEventArgs args)
    {
        // Routes the menu item's Id into the same handler the header add menu uses.
        await HandleAddMenuSelectionAsync(args.Item.Id);
    }

    private async Task HandleAddMenuSelectionAsync(string itemId)
    {
        // Ids other than these two are ignored without error.
        if (itemId == "add-to-target-list")
        {
            await ShowAddDsoDialog();
        }
        else if (itemId == "add-to-scheduler")
        {
            await ShowAddToSchedulerDialog();
        }
    }

    private void ToggleHeaderViewsMenu()
    {
        // Opening or toggling the views menu always closes the add menu, so the two never show
        // together.
        _showHeaderAddMenu = false;
        _showHeaderViewsMenu = !_showHeaderViewsMenu;
    }

    private void ToggleHeaderAddMenu()
    {
        // Without target actions, the add menu cannot open at all.
        if (!CanUseDetailTargetActions)
        {
            return;
        }

        _showHeaderViewsMenu = false;
        // Mirrors ToggleHeaderViewsMenu: the views menu is closed first.
        _showHeaderAddMenu = !_showHeaderAddMenu;
    }

    private void CloseHeaderMenus()
    {
        _showHeaderViewsMenu = false;
        _showHeaderAddMenu = false;
    }

    private async Task HandleHeaderViewMenuActionAsync(string itemId, string itemText)
    {
        // Menus close before the selection is awaited, so they disappear even while the view
        // change is running.
        CloseHeaderMenus();
        await HandleCustomViewSelectionAsync(itemId, itemText);
    }

    private async Task HandleHeaderAddMenuActionAsync(string itemId)
    {
        // Even when the action is not allowed, the menus are closed so the header does not stay
        // open.
        if (!CanUseDetailTargetActions)
        {
            CloseHeaderMenus();
            return;
        }

        CloseHeaderMenus();
        await HandleAddMenuSelectionAsync(itemId);
    }

    private string GetHeaderMenuItemClass(bool isActive)
    {
        // Active items get the extra modifier class for highlighting.
        return isActive
            ? "am-dso-header-menu__item am-dso-header-menu__item--active"
            : "am-dso-header-menu__item";
    }

    /// <summary>
    /// Shows the Add DSO dialog for adding new targets.
    /// </summary>
    private async Task ShowAddDsoDialog()
    {
        // Requires a loaded object. The visibility flag is set even when the dialog reference is
        // still null.
        if (deepSkyObject is not null)
        {
            if (editTargetDialog != null)
            {
                // Prepares the edit dialog for a new target built from the current object before
                // it is shown.
                await editTargetDialog.ShowForNewTargetAsync(deepSkyObject);
            }
            isEditTargetDialogVisible = true;
        }
    }

    /// <summary>
    /// Shows the Add DSO to Scheduler dialog for adding new scheduled targets.
    /// </summary>
    private async Task ShowAddToSchedulerDialog()
    {
        // Nothing happens without a loaded object. Guid.Empty marks a new target. RA is divided by
        // 15 because 24 hours span 360°, so 83.82° becomes 5.588 hours.
        if (deepSkyObject is not null)
        {
            // Convert DeepSkyObject to TargetSearchResult format
            var targetSearchResult = new TargetSearchResult
            {
                Id = Guid.Empty, // New target, no ID
                Name = deepSkyObject.Identifier ?? "Unknown",
                ObjectType = deepSkyObject.SimbadObjectType?.BaseType ?? "Unknown",
                RightAscension = deepSkyObject.RightAscension / 15.0, // Convert degrees to hours
                Declination = deepSkyObject.Declination,
                PA = 0.0, // Default PA
                Priority = 50, // Default priority
            };

            // When the dialog reference is not yet set, the converted target is discarded
            // silently.
            if (_createScheduledTargetDialog != null)
            {
                await _createScheduledTargetDialog.ShowAsync(targetSearchResult, null, null, null, true, false);
            }
        }
    }
    /// <summary>
    /// Handle dialog cancel event
    /// </summary>
    private void HandleDialogCancel()
    {
    }

    private void HandleNearbyBookmarkDialogCancel()
    {
        // Hides the dialog and clears the selection, so a later update cannot apply to this
        // bookmark.
        isNearbyBookmarkDialogVisible = false;
        selectedNearbyBookmarkForEdit = null;
    }

    private async Task HandleNearbyBookmarkUpdate(UpdateTargetListItemRequest request)
    {
        // Without a selected bookmark, the update is ignored.
        if (selectedNearbyBookmarkForEdit is null)
        {
            return;
        }

        try
        {
            // Builds the updated item from the selected bookmark and the request, resolving the
            // object from the request's DeepSkyObjectId and keeping the id given in the request.
            var updatedItem = selectedNearbyBookmarkForEdit.DeepCopy(
                request,
                observatories: null,
                equipment: null,
                deepSkyObject: GetUpdatedNearbyBookmarkDeepSkyObject(request.DeepSkyObjectId),
                newId: request.Id,
                preserveTimestamps: true);

            // Stamps the update in UTC, then copies the list, observatory and equipment ids from
            // the request onto the copy.
            updatedItem.UpdatedAt = DateTime.UtcNow;
            updatedItem.TargetListId = request.TargetListId;
            updatedItem.ObservatoryIds = request.ObservatoryIds;
            updatedItem.EquipmentIds = request.EquipmentIds;

            // The selection is cleared and nearby references reloaded only after a successful
            // save. On failure, both stay as they were and the error is logged with the bookmark
            // id.
            await TargetListItemService.UpdateTargetListItemAsync(updatedItem);

            selectedNearbyBookmarkForEdit = null;
            await LoadNearbyUserReferences();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to update nearby bookmark {BookmarkId}", request.Id);
        }
    }

    #endregion
}
