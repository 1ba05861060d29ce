using Blazor.Model.ViewModel;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Settings.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO.Settings;
using System.Text.Json;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Production implementation of card layout service.
/// Persists layouts to user preferences via UserPreferenceService.
/// </summary>
public class PageCardLayoutService : IPageCardLayoutService
{
    private readonly UserPreferenceService _userPreferenceService;
    private readonly IGlobalPageDefaultViewApiService _globalPageDefaultViewApiService;
    private readonly ILogger<PageCardLayoutService> _logger;
    private readonly IJSRuntime _jsRuntime;
    private DeviceType? _currentDeviceType;

    /// <summary>
    /// Event raised when card layout changes for any page.
    /// </summary>
    public event Func<string, Task>? LayoutChanged;

    // In-memory cache of loaded layouts to reduce preference API calls
    private readonly Dictionary<string, CardLayoutSettings> _layoutCache = new();
    
    // In-memory cache of custom view preferences
    private readonly Dictionary<string, CustomViewPreferences> _customViewsCache = new();

    // Pages whose last layout load failed; their fallback layout is not cached
    private readonly HashSet<string> _failedLayoutLoads = new();

    public PageCardLayoutService(
        UserPreferenceService userPreferenceService,
        IGlobalPageDefaultViewApiService globalPageDefaultViewApiService,
        ILogger<PageCardLayoutService> logger,
        IJSRuntime jsRuntime)
    {
        _userPreferenceService = userPreferenceService;
        _globalPageDefaultViewApiService = globalPageDefaultViewApiService;
        _logger = logger;
        _jsRuntime = jsRuntime;
    }

    /// <summary>
    /// Gets the preference key for a page's card layout.
    /// </summary>
    private string GetPreferenceKey(string pageId) => $"cardLayout_{pageId}";
    
    /// <summary>
    /// Gets the preference key for storing custom views for a page.
    /// </summary>
    private string GetCustomViewsKey(string pageId) => $"cardLayout_{pageId}_customViews";

    /// <summary>
    /// Gets the current card layout settings for a page.
    /// <inheritdoc/>
    /// </summary>
    public async Task<CardLayoutSettings> GetLayoutAsync(
        string pageId,
        Func<CardLayoutSettings> defaultLayoutFactory,
        DeviceType? deviceType = null)
    {
        // Return a cached layout if available.
        if (_layoutCache.TryGetValue(pageId, out var cached))
        {
            // Once a page is cached, the device type argument is ignored, so a call for a
            // different device returns the layout loaded for the first one until ClearCache is
            // called.
            return cached;
        }

        // Load and cache the layout.
        var layout = await LoadLayoutAsync(pageId, defaultLayoutFactory, deviceType);
        if (!_failedLayoutLoads.Remove(pageId))
        {
            _layoutCache[pageId] = layout;
        }
        return layout;
    }


    /// <summary>
    /// Saves card layout settings for a page.
    /// </summary>
    public async Task SaveLayoutAsync(string pageId, CardLayoutSettings layout)
    {
        // The cache is updated before serializing and saving, so if persistence throws, the
        // in-memory layout already holds the change while storage does not.
        try {
            // Cache the layout
            _layoutCache[pageId] = layout;

            // Serialize layout to JSON
            var layoutJson = JsonSerializer.Serialize(layout, new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = false
            });

            // Save to user preferences (server-encrypted)
            await _userPreferenceService.SetPreferenceAsync(
                GetPreferenceKey(pageId),
                layoutJson,
                true); // Encrypt for privacy

            // Notify subscribers of layout change
            await NotifyLayoutChangedAsync(pageId);

            _logger.LogDebug("Card layout settings saved for page {PageId}", pageId);
        }
        catch (Exception ex) {
            _logger.LogError(ex, "Failed to save card layout settings for page {PageId}", pageId);
            // The exception is rethrown after logging, so a failed save propagates to the move,
            // toggle, option and reset methods that call this.
            throw;
        }
    }

    /// <summary>
    /// Toggles visibility of a card and saves the layout.
    /// </summary>
    public async Task ToggleCardVisibilityAsync(string pageId, string cardId)
    {
        // use cached only on toggles, ensures no stale data issues
        if (!_layoutCache.TryGetValue(pageId, out var layout))
        {
            _logger.LogWarning("No layout found for page {PageId}", pageId);
            return;
        }

        layout.ToggleCardVisibility(cardId);
        await SaveLayoutAsync(pageId, layout);
    }

    /// <summary>
    /// Moves a card to a different column and saves the layout.
    /// The card is placed at the end of the target column.
    /// </summary>
    public async Task MoveCardToColumnAsync(string pageId, string cardId, int newColumn)
    {
        // Use cached layout to ensure we have the immediate state
        if (!_layoutCache.TryGetValue(pageId, out var layout))
        {
            _logger.LogWarning("No layout found for page {PageId}", pageId);
            return;
        }

        // Check if card currently exists locally
        if (layout.Cards.ContainsKey(cardId))
        {
            // Only move if actually changing column
            if (layout.Cards[cardId].Column != newColumn)
            {
                // Takes the highest Order in the target column, or -1 when the column is empty, so
                // the card lands at Order 0 in an empty column or after the last card otherwise;
                // orders 0, 1, 4 give the new card 5.
                var maxOrderInColumn = layout.Cards.Values
                    .Where(c => c.Column == newColumn)
                    .Select(c => c?.Order ?? -1)
                    .DefaultIfEmpty(-1)
                    .Max();

                layout.MoveCard(cardId, newColumn, maxOrderInColumn + 1);
                await SaveLayoutAsync(pageId, layout);
            }
        }
    }

    /// <summary>
    /// Moves a card to a specific position within a column.
    /// </summary>
    public async Task MoveCardToPositionAsync(string pageId, string cardId, int targetColumn, int targetPosition)
    {
        // Use cached layout to ensure we have the immediate state
        if (!_layoutCache.TryGetValue(pageId, out var layout))
        {
            _logger.LogWarning("No layout found for page {PageId}", pageId);
            return;
        }

        if (layout.Cards.ContainsKey(cardId))
        {
            var card = layout.Cards[cardId];
            var currentColumn = card.Column;
            var currentOrder = card.Order;
            
            // Skip if card is already in the target position
            if (currentColumn == targetColumn && currentOrder == targetPosition)
            {
                // Returning here also skips the save and the LayoutChanged notification, so a drop
                // on the same spot raises no event.
                return;
            }
            
            // Get all cards in target column, excluding the card being moved
            var targetColumnCards = layout.Cards.Values
                .Where(c => c.Column == targetColumn && c.CardId != cardId)
                .OrderBy(c => c.Order)
                .ToList();
            
            // Insert at target position
            targetColumnCards.Insert(Math.Min(targetPosition, targetColumnCards.Count), card);
            
            // Reindex all cards in target column
            for (int i = 0; i < targetColumnCards.Count; i++)
            {
                targetColumnCards[i].Order = i;
                targetColumnCards[i].Column = targetColumn;
            }
            
            // If moving from another column, reindex source column
            if (currentColumn != targetColumn)
            {
                // The moved card is excluded here because its Column has already been changed, and
                // the remaining cards are renumbered from 0 to close the gap it left.
                var sourceColumnCards = layout.Cards.Values
                    .Where(c => c.Column == currentColumn && c.CardId != cardId)
                    .OrderBy(c => c.Order)
                    .ToList();
                
                for (int i = 0; i < sourceColumnCards.Count; i++)
                {
                    sourceColumnCards[i].Order = i;
                }
            }
            
            await SaveLayoutAsync(pageId, layout);
        }
    }

    /// <summary>
    /// Moves a card up in its current column and saves the layout.
    /// <inheritdoc/>
    /// </summary>
    public async Task MoveCardUpAsync(string pageId, string cardId)
    {
        if (!_layoutCache.TryGetValue(pageId, out var layout))
        {
            _logger.LogWarning("No layout found for page {PageId}", pageId);
            return;
        }

        layout.MoveCardUp(cardId);
        await SaveLayoutAsync(pageId, layout);
    }

    /// <summary>
    /// Moves a card down in its current column and saves the layout.
    /// <inheritdoc/>
    /// </summary>
    public async Task MoveCardDownAsync(string pageId, string cardId)
    {
        if (!_layoutCache.TryGetValue(pageId, out var layout))
        {
            _logger.LogWarning("No layout found for page {PageId}", pageId);
            return;
        }

        layout.MoveCardDown(cardId);
        await SaveLayoutAsync(pageId, layout);
    }

    /// <summary>
    /// Resets the page layout to its default configuration.
    /// </summary>
    public async Task ResetToDefaultAsync(
        string pageId,
        Func<CardLayoutSettings> defaultLayoutFactory)
    {
        var defaultLayout = defaultLayoutFactory();
        await SaveLayoutAsync(pageId, defaultLayout);
    }

    /// <summary>
    /// Notifies subscribers that the layout has changed for a page.
    /// </summary>
    public async Task NotifyLayoutChangedAsync(string pageId)
    {
        if (LayoutChanged != null)
        {
            await LayoutChanged(pageId);
        }
    }

    /// <summary>
    /// Clears any in-memory cache for a page.
    /// This should be called if the layout is modified outside of normal save operations.
    /// </summary>
    public void ClearCache(string pageId)
    {
        _layoutCache.Remove(pageId);
        _logger.LogDebug("Cache cleared for page {PageId}", pageId);
    }

    /// <summary>
    /// Sets a card option value and saves the layout.
    /// <inheritdoc/>
    /// </summary>
    public async Task SetCardOptionAsync(string pageId, string cardId, string optionKey, object? value)
    {
        if (!_layoutCache.TryGetValue(pageId, out var layout))
        {
            _logger.LogWarning("Cannot set card option - layout not in cache for page {PageId}", pageId);
            return;
        }

        if (layout.Cards.TryGetValue(cardId, out var card))
        {
            // Options may come back null from storage, so the dictionary is created on first
            // write.
            card.Options ??= new Dictionary<string, object>();
            
            // A null value removes the option rather than storing null, so GetCardOption then
            // returns the caller's default.
            if (value == null)
            {
                card.Options.Remove(optionKey);
            }
            else
            {
                card.Options[optionKey] = value;
            }
            
            await SaveLayoutAsync(pageId, layout);
            _logger.LogDebug("Set card option {OptionKey}={Value} for card {CardId} on page {PageId}", 
                optionKey, value, cardId, pageId);
        }
    }

    /// <summary>
    /// Gets a typed option value from a card layout.
    /// <inheritdoc/>
    /// </summary>
    public T? GetCardOption<T>(CardLayoutSettings layout, string cardId, string optionKey, T? defaultValue = default)
    {
        if (layout.Cards.TryGetValue(cardId, out var card) && 
            card.Options != null && 
            card.Options.TryGetValue(optionKey, out var value))
        {
            try
            {
                // Handle JsonElement deserialization
                if (value is JsonElement jsonElement)
                {
                    // A stored option read back from JSON arrives as a JsonElement rather than its
                    // original type, so it is deserialized into T here; a value set in this
                    // session and not reloaded is still the original object and falls through to
                    // the type checks below.
                    return JsonSerializer.Deserialize<T>(jsonElement);
                }
                
                // Handle direct type match
                if (value is T typedValue)
                {
                    return typedValue;
                }
                
                // Try Convert.ChangeType for primitive types
                var targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                // Converts between primitive types with the invariant culture, so a stored "1.5"
                // string becomes 1.5 regardless of locale; a nullable T converts to its underlying
                // type.
                return (T?)Convert.ChangeType(value, targetType, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                return defaultValue;
            }
        }
        
        return defaultValue;
    }

    #region Private Methods
    
    /// <summary>
    /// Loads layout from preferences or returns default.
    /// </summary>
    private async Task<CardLayoutSettings> LoadLayoutAsync(
        string pageId,
        Func<CardLayoutSettings> defaultLayoutFactory,
        DeviceType? deviceType = null)
    {
        try
        {
            // Check if a default view exists for this device
            // Priority: Default View > Saved Layout > Global Default > Factory Default
            var detectedDeviceType = deviceType ?? DetectDeviceType();
            _currentDeviceType = detectedDeviceType;
            var defaultLayout = defaultLayoutFactory();
            
            var defaultViewId = await GetDefaultViewIdAsync(pageId, detectedDeviceType);
            if (!string.IsNullOrEmpty(defaultViewId))
            {
                // Load the custom view
                var customView = await LoadCustomViewAsync(pageId, defaultViewId);
                if (customView != null)
                {
                    _logger.LogDebug(
                        "Loaded default {DeviceType} view {ViewId} for page {PageId}", 
                        detectedDeviceType,
                        defaultViewId,
                        pageId);
                    
                    // Merge with defaults to ensure all cards are present
                    foreach (var cardId in defaultLayout.Cards.Keys)
                    {
                        if (!customView.Cards.ContainsKey(cardId))
                        {
                            customView.Cards[cardId] = defaultLayout.Cards[cardId];
                        }
                    }
                    
                    // Ensure all new properties are populated from defaults
                    customView.ColumnWidths ??= defaultLayout.ColumnWidths;
                    customView.ColumnVisibility ??= defaultLayout.ColumnVisibility;
                    customView.ColumnWidthLocked ??= defaultLayout.ColumnWidthLocked;
                    
                    return customView;
                }
            }
            
            // Try to load from user preferences
            var layoutJson = await _userPreferenceService.GetPreferenceAsync<string?>(
                GetPreferenceKey(pageId),
                null);

            if (!string.IsNullOrEmpty(layoutJson))
            {
                // Property names are matched case-insensitively, so the camel-case names written
                // by SaveLayoutAsync are read back.
                var layout = JsonSerializer.Deserialize<CardLayoutSettings>(layoutJson, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

                if (layout != null)
                {
                    // Migration: Add new cards from default that might not exist in saved layout
                    var cardsAdded = false;
                    foreach (var kvp in defaultLayout.Cards)
                    {
                        if (!layout.Cards.ContainsKey(kvp.Key))
                        {
                            layout.Cards[kvp.Key] = kvp.Value;
                            cardsAdded = true;
                            _logger.LogDebug("Added new card {CardId} to layout for page {PageId}", kvp.Key, pageId);
                        }
                    }
                    
                    // Ensure all new properties are populated from defaults
                    layout.ColumnWidths ??= defaultLayout.ColumnWidths;
                    layout.ColumnVisibility ??= defaultLayout.ColumnVisibility;
                    layout.ColumnWidthLocked ??= defaultLayout.ColumnWidthLocked;
                    
                    // Save the updated layout if new cards were added
                    if (cardsAdded)
                    {
                        await SaveLayoutAsync(pageId, layout);
                    }

                    _logger.LogDebug(
                        "Loaded card layout from preferences for page {PageId} ({CardCount} cards)",
                        pageId,
                        layout.Cards.Count);
                    return layout;
                }
            }

            // No custom view and no saved layout: apply global default view for this device if present.
            var globalDefaultView = await _globalPageDefaultViewApiService.GetAsync(pageId, detectedDeviceType.ToString());
            if (!string.IsNullOrWhiteSpace(globalDefaultView?.LayoutJson))
            {
                var globalLayout = JsonSerializer.Deserialize<CardLayoutSettings>(globalDefaultView.LayoutJson);
                if (globalLayout != null)
                {
                    var cardsAdded = false;
                    foreach (var kvp in defaultLayout.Cards)
                    {
                        if (!globalLayout.Cards.ContainsKey(kvp.Key))
                        {
                            globalLayout.Cards[kvp.Key] = kvp.Value;
                            cardsAdded = true;
                        }
                    }

                    globalLayout.ColumnWidths ??= defaultLayout.ColumnWidths;
                    globalLayout.ColumnVisibility ??= defaultLayout.ColumnVisibility;
                    globalLayout.ColumnWidthLocked ??= defaultLayout.ColumnWidthLocked;

                    // A global layout is saved to the user's own preference only when cards were
                    // merged in; otherwise later loads keep falling through to the global default,
                    // until a save writes a per-user layout.
                    if (cardsAdded)
                    {
                        await SaveLayoutAsync(pageId, globalLayout);
                    }

                    _logger.LogDebug("Applied global default layout for page {PageId} and device {DeviceType}", pageId, detectedDeviceType);
                    return globalLayout;
                }
            }

            _logger.LogDebug("No saved layout found for page {PageId}, using default", pageId);
            return defaultLayout;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading card layout for page {PageId}, using default", pageId);
            // Any failure in the chain, including malformed JSON or a failing service call, falls
            // back to a fresh factory layout, which the caller does not cache.
            _failedLayoutLoads.Add(pageId);
            return defaultLayoutFactory();
        }
    }

    /// <summary>
    /// Returns the device type used when none is passed in; always Desktop.
    /// </summary>
    private DeviceType DetectDeviceType()
    {
        // Default to Desktop as we're using Blazor Server
        // The device type should be passed explicitly from the Blazor component
        // which can access browser viewport information
        return DeviceType.Desktop;
    }

    #endregion

    #region Custom Views Methods
    
    /// <summary>
    /// Gets all saved custom views for a page.
    /// </summary>
    public async Task<List<CustomView>> GetSavedViewsAsync(string pageId)
    {
        var prefs = await LoadCustomViewPreferencesAsync(pageId);
        return prefs.SavedViews;
    }
    
    /// <summary>
    /// Saves the current layout as a new custom view.
    /// </summary>
    public async Task<CustomView> SaveCustomViewAsync(string pageId, string name, CardLayoutSettings layout)
    {
        var prefs = await LoadCustomViewPreferencesAsync(pageId);
        
        // At most five saved views per page; a sixth save throws before anything is written.
        if (prefs.SavedViews.Count >= 5)
        {
            throw new InvalidOperationException($"Maximum number of saved views ({5}) reached");
        }
        
        var customView = new CustomView
        {
            Id = Guid.NewGuid().ToString(),
            Name = name,
            CreatedAt = DateTime.UtcNow,
            ModifiedAt = DateTime.UtcNow,
            Layout = layout.DeepCopy()
        };
        
        prefs.SavedViews.Add(customView);
        await SaveCustomViewPreferencesAsync(pageId, prefs);
        
        _logger.LogDebug("Saved custom view '{Name}' for page {PageId}", name, pageId);
        return customView;
    }
    
    /// <summary>
    /// Updates an existing custom view.
    /// </summary>
    public async Task UpdateCustomViewAsync(string pageId, string viewId, string name, CardLayoutSettings layout)
    {
        var prefs = await LoadCustomViewPreferencesAsync(pageId);
        
        var view = prefs.SavedViews.FirstOrDefault(v => v.Id == viewId);
        if (view == null)
        {
            throw new ArgumentException($"Custom view with ID {viewId} not found");
        }
        
        view.Name = name;
        view.Layout = layout.DeepCopy();
        view.ModifiedAt = DateTime.UtcNow;
        
        await SaveCustomViewPreferencesAsync(pageId, prefs);
        
        _logger.LogDebug("Updated custom view '{Name}' for page {PageId}", name, pageId);
    }
    
    /// <summary>
    /// Deletes a custom view.
    /// </summary>
    public async Task DeleteCustomViewAsync(string pageId, string viewId)
    {
        var prefs = await LoadCustomViewPreferencesAsync(pageId);
        
        var viewToRemove = prefs.SavedViews.FirstOrDefault(v => v.Id == viewId);
        if (viewToRemove != null)
        {
            prefs.SavedViews.Remove(viewToRemove);
            
            // Clear defaults if this was a default view
            if (prefs.DefaultDesktopViewId == viewId)
            {
                prefs.DefaultDesktopViewId = null;
            }
            if (prefs.DefaultMobileViewId == viewId)
            {
                prefs.DefaultMobileViewId = null;
            }
            
            await SaveCustomViewPreferencesAsync(pageId, prefs);
            
            _logger.LogDebug("Deleted custom view '{Name}' for page {PageId}", viewToRemove.Name, pageId);
        }
    }
    
    /// <summary>
    /// Loads a custom view and returns its layout.
    /// </summary>
    public async Task<CardLayoutSettings?> LoadCustomViewAsync(string pageId, string viewId)
    {
        var prefs = await LoadCustomViewPreferencesAsync(pageId);
        var view = prefs.SavedViews.FirstOrDefault(v => v.Id == viewId);
        
        // A copy is returned so that merging default cards into it while loading leaves the stored
        // view unchanged.
        return view?.Layout.DeepCopy();
    }
    
    /// <summary>
    /// Sets a custom view as the default for a device type.
    /// </summary>
    public async Task SetDefaultViewAsync(string pageId, DeviceType deviceType, string? viewId)
    {
        var prefs = await LoadCustomViewPreferencesAsync(pageId);
        
        // Any device type other than Desktop is stored as the mobile default.
        if (deviceType == DeviceType.Desktop)
        {
            prefs.DefaultDesktopViewId = viewId;
        }
        else
        {
            prefs.DefaultMobileViewId = viewId;
        }
        
        await SaveCustomViewPreferencesAsync(pageId, prefs);
        
        _logger.LogDebug("Set default {DeviceType} view to {ViewId} for page {PageId}", deviceType, viewId ?? "none", pageId);
    }
    
    /// <summary>
    /// Gets the default view ID for a device type.
    /// </summary>
    public async Task<string?> GetDefaultViewIdAsync(string pageId, DeviceType deviceType)
    {
        var prefs = await LoadCustomViewPreferencesAsync(pageId);
        
        return deviceType == DeviceType.Desktop 
            ? prefs.DefaultDesktopViewId 
            : prefs.DefaultMobileViewId;
    }
    
    /// <summary>
    /// Sets a keyboard shortcut for a view (Shift+0-9).
    /// </summary>
    public async Task SetViewShortcutAsync(string pageId, string viewId, int? shortcutKey)
    {
        var prefs = await LoadCustomViewPreferencesAsync(pageId);
        
        // Clear existing shortcut if any view has this key
        if (shortcutKey.HasValue)
        {
            foreach (var view in prefs.SavedViews.Where(v => v.ShortcutKey == shortcutKey.Value))
            {
                view.ShortcutKey = null;
            }
        }
        
        var targetView = prefs.SavedViews.FirstOrDefault(v => v.Id == viewId);
        // When the view id is not found nothing is saved, but the other view's shortcut has
        // already been cleared in the cached preferences and stays cleared in memory until a later
        // save.
        if (targetView != null)
        {
            targetView.ShortcutKey = shortcutKey;
            await SaveCustomViewPreferencesAsync(pageId, prefs);
            
            _logger.LogDebug("Set shortcut {Shortcut} for view {ViewId} on page {PageId}", shortcutKey, viewId, pageId);
        }
    }
    
    /// <summary>
    /// Gets the view ID associated with a keyboard shortcut.
    /// </summary>
    public async Task<string?> GetViewIdByShortcutAsync(string pageId, int shortcutKey)
    {
        var prefs = await LoadCustomViewPreferencesAsync(pageId);
        return prefs.SavedViews.FirstOrDefault(v => v.ShortcutKey == shortcutKey)?.Id;
    }
    
    /// <summary>
    /// Loads custom view preferences from storage.
    /// </summary>
    private async Task<CustomViewPreferences> LoadCustomViewPreferencesAsync(string pageId)
    {
        // Custom view preferences are cached per page and never evicted here; ClearCache clears
        // only the layout cache.
        if (_customViewsCache.TryGetValue(pageId, out var cached))
        {
            return cached;
        }
        
        try
        {
            var json = await _userPreferenceService.GetPreferenceAsync<string?>(
                GetCustomViewsKey(pageId),
                null);
            
            if (!string.IsNullOrEmpty(json))
            {
                var prefs = JsonSerializer.Deserialize<CustomViewPreferences>(json);
                if (prefs != null)
                {
                    _customViewsCache[pageId] = prefs;
                    return prefs;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading custom view preferences for page {PageId}", pageId);
            // Not cached, so the next call reads storage again and a save refuses to write.
            return new CustomViewPreferences();
        }
        
        // Missing or empty stored preferences yield an empty set, which is cached so
        // later calls for the page do not read storage again.
        var defaultPrefs = new CustomViewPreferences();
        _customViewsCache[pageId] = defaultPrefs;
        return defaultPrefs;
    }
    
    /// <summary>
    /// Saves custom view preferences to storage.
    /// </summary>
    private async Task SaveCustomViewPreferencesAsync(string pageId, CustomViewPreferences prefs)
    {
        if (!_customViewsCache.ContainsKey(pageId))
        {
            throw new InvalidOperationException($"Custom view preferences for page {pageId} could not be loaded, so they were not overwritten");
        }

        try
        {
            _customViewsCache[pageId] = prefs;
            
            // Unlike the layout, custom view preferences are serialized with default options, so
            // stored property names keep their C# casing.
            var json = JsonSerializer.Serialize(prefs);
            await _userPreferenceService.SetPreferenceAsync(
                GetCustomViewsKey(pageId),
                json,
                true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving custom view preferences for page {PageId}", pageId);
            throw;
        }
    }
    
    #endregion
}
