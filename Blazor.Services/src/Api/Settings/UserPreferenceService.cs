/*
 * Keeps user preferences as JSON strings in a local cache backed by a key-value storage API, and
 * applies the theme, culture, format culture and theme colours they describe to the app and the
 * browser page. One of two initializers fills the cache, from an API fetch or from a supplied
 * list, and then applies theme, culture and format culture in that order; only the list-based path
 * also pushes colours to CSS. Reads check the cache before the API, and writes update the cache
 * before the API. The shared _isInitialized flag makes initialization run once and decides whether
 * removals reach the API.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using Blazor.Services.Api.Settings.Interfaces;
using Microsoft.JSInterop;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings
{
    public class UserPreferenceService
    {
        private readonly IUserKeyStorageApiService _keyStorageApiService;
        private readonly IJSRuntime _jsRuntime;
        /// <summary>
        /// Maps each preference key to its raw JSON text, e.g. app-culture to "\"de-DE\"" with the
        /// quotes included; every read and write in the class goes through this map.
        /// </summary>
        private Dictionary<string, string> _cachedPreferences;
        /// <summary>
        /// Set only after a successful load. It makes both initializers one-shot, and while it is
        /// false, removals and the culture and theme writes during initialization stay local.
        /// </summary>
        private bool _isInitialized = false;
        private const string ThemeKey = "app-theme";
        private const string CultureKey = "app-culture";
        private const string FormatCultureKey = "app-format-culture";
        public const string LightTheme = "tailwind3";
        public const string DarkTheme = "tailwind3-dark";
        private const string DefaultCulture = "en-US";
        /// <summary>
        /// Public and mutable. It is used only when no theme-colors preference can be read, and
        /// each key becomes the type part of the CSS variable names built in UpdateCssVariable.
        /// </summary>
        public Dictionary<string, string> DefaultColors = new()
        {
            { "primary", "#4338ca" },
            { "secondary", "#7c3aed" },
            { "accent", "#0ea5e9" }
        };

        public UserPreferenceService(IUserKeyStorageApiService keyStorageApiService, IJSRuntime jsRuntime)
        {
            _keyStorageApiService = keyStorageApiService;
            _jsRuntime = jsRuntime;
            _cachedPreferences = new Dictionary<string, string>();
        }

        public Task<string> GetCurrentThemeAsync()
        {
            return Task.FromResult(DarkTheme);
        }

        public async Task InitializeAsync()
        {
            if (_isInitialized) return;

            try
            {
                // Any failure here, including a network error, lands in the catch below and leaves
                // the service uninitialized, but theme and culture are still applied afterwards.
                var preferences = await _keyStorageApiService.GetAllAsync();
                foreach (var preference in preferences)
                {
                    // Values already in the cache were set locally and are kept so they can be synced
                    _cachedPreferences.TryAdd(preference.Key, preference.Value);
                }
                // Set only after every fetched entry is merged, so an exception part-way through
                // leaves the flag false even though some entries were cached.
                _isInitialized = true;
            }
            catch (Exception)
            {
                // If we can't get preferences from API, stay uninitialized and use defaults
                _isInitialized = false;
            }

            // Initialize theme and culture regardless of API success
            await InitializeThemeAsync();
            // Culture runs before format culture on purpose. ApplyCultureAsync sets both the
            // formatting culture and the UI culture, and a stored format culture then replaces
            // only the formatting one, e.g. German text with ISO dates.
            await InitializeCultureAsync();
            await InitializeFormatCultureAsync();
        }

        /// <summary>
        /// Takes preferences already fetched elsewhere instead of calling the API. Unlike
        /// InitializeAsync, it overwrites cached values and also applies theme colours.
        /// </summary>
        public async Task InitializeFromBulkDataAsync(List<UserKeyStorageDTO> userPreferences)
        {
            // If already initialized, no need to do anything
            if (_isInitialized)
                return;

            try
            {
                // Load preferences from the provided bulk data
                foreach (var preference in userPreferences)
                {
                    // The indexer overwrites, so with duplicate keys in the list the last one
                    // wins, and a value cached earlier is replaced. A null list throws here and is
                    // caught below.
                    _cachedPreferences[preference.Key] = preference.Value;
                }
                _isInitialized = true;
            }
            catch (Exception)
            {
                // If preference processing fails, stay uninitialized
                _isInitialized = false;
            }

            // Initialize theme and culture regardless of success
            await InitializeThemeAsync();
            await InitializeCultureAsync();
            await InitializeFormatCultureAsync();
            // Sits outside any try block, so an API or JavaScript failure while loading or
            // applying colours propagates to the caller.
            await InitThemeColors();
        }

        private async Task InitializeThemeAsync()
        {
            try
            {
                // Update the theme preference if initialized
                if (_isInitialized)
                {
                    // Goes through SetPreferenceAsync with alsoOnline left true, so each
                    // successful initialization sends an update to the API. If that call throws,
                    // the catch still applies the theme.
                    await SetPreferenceAsync(ThemeKey, DarkTheme);
                }

                // Apply theme immediately
                await ApplyThemeAsync(true);
            }
            catch (Exception)
            {
                // Fallback to default theme if something goes wrong
                await ApplyThemeAsync(true);
            }
        }

        public async Task ApplyThemeAsync(bool isDarkMode)
        {
            await _jsRuntime.InvokeVoidAsync("setTheme", DarkTheme, true);
        }

        // Culture management
        private async Task InitializeCultureAsync()
        {
            try
            {
                // A cache miss here calls the API, which is why this read is inside the try. With
                // nothing stored it returns null and the default culture is applied.
                var cultureName = await GetPreferenceAsync<string>(CultureKey);

                // Update the culture preference if initialized
                if (!string.IsNullOrEmpty(cultureName) && _isInitialized)
                {
                    // Writes the value just read back through SetPreferenceAsync, which
                    // re-serializes it and sends it to the API.
                    await SetPreferenceAsync(CultureKey, cultureName);
                }

                // Apply culture
                if (string.IsNullOrEmpty(cultureName))
                {
                    cultureName = DefaultCulture;
                }
                await ApplyCultureAsync(cultureName);
            }
            catch (Exception)
            {
                // Fallback to default culture if something goes wrong
                await ApplyCultureAsync(DefaultCulture);
            }
        }

        /// <summary>
        /// new CultureInfo throws for an unknown name. InitializeCultureAsync catches that and
        /// falls back to en-US, but SetCultureAsync lets it propagate.
        /// </summary>
        private Task ApplyCultureAsync(string cultureName)
        {
            var culture = new System.Globalization.CultureInfo(cultureName);
            // Sets the process-wide defaults that new threads and async contexts pick up, not just
            // the current thread's culture.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
            return Task.CompletedTask;
        }

        public async Task<string> GetCurrentCultureAsync()
        {
            return await GetPreferenceAsync<string>(CultureKey, DefaultCulture);
        }

        public async Task SetCultureAsync(string cultureName)
        {
            // The preference is stored, locally and online, before the culture is built, so a name
            // that ApplyCultureAsync rejects stays saved anyway.
            await SetPreferenceAsync(CultureKey, cultureName);
            await ApplyCultureAsync(cultureName);
        }

        // Format culture management
        public async Task<string> GetFormatCultureAsync()
        {
            // Returns null when nothing is stored, because no default is passed.
            return await GetPreferenceAsync<string>(FormatCultureKey);
        }

        public async Task SetFormatCultureAsync(string formatCultureCode)
        {
            if (string.IsNullOrEmpty(formatCultureCode))
            {
                // An empty code clears the preference instead of storing an empty string. Because
                // ApplyFormatCulture ignores empty input, the culture currently in effect is left
                // as it is.
                await RemovePreferenceAsync(FormatCultureKey);
            }
            else
            {
                await SetPreferenceAsync(FormatCultureKey, formatCultureCode);
            }
            ApplyFormatCulture(formatCultureCode);
        }

        private void ApplyFormatCulture(string formatCultureCode)
        {
            // Null or empty means no override, so whatever ApplyCultureAsync last set stays in
            // effect.
            if (string.IsNullOrEmpty(formatCultureCode)) return;

            try
            {
                CultureInfo culture;
                // ISO is not a real culture name, so it is built by hand from the invariant
                // culture.
                if (formatCultureCode == "ISO")
                {
                    // InvariantCulture itself is read-only, so its patterns can only be changed on
                    // a clone.
                    culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                    culture.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd";
                    culture.DateTimeFormat.LongDatePattern = "yyyy-MM-dd";
                }
                else
                {
                    culture = new CultureInfo(formatCultureCode);
                }
                // Only the formatting culture changes; the UI culture set by ApplyCultureAsync is
                // kept. Invalid codes throw CultureNotFoundException in the constructor, which the
                // catch below swallows.
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
            catch { /* Silently fail for invalid culture codes */ }
        }

        private async Task InitializeFormatCultureAsync()
        {
            try
            {
                // Reads through the cache or the API, so a network failure here is swallowed and
                // the current culture is kept.
                var formatCultureCode = await GetFormatCultureAsync();
                if (!string.IsNullOrEmpty(formatCultureCode))
                {
                    ApplyFormatCulture(formatCultureCode);
                }
            }
            catch (Exception)
            {
                // Keep the current culture if the format culture cannot be loaded
            }
        }

        // General preference management methods
        public async Task<T?> GetPreferenceAsync<T>(string key, T? defaultValue = default)
        {
            // Check cache first
            if (_cachedPreferences.TryGetValue(key, out var valueStr))
            {
                // A cache hit never falls back to the API, even when the cached text is not valid
                // JSON. In that case the default is returned, e.g. a plain de-DE without quotes
                // gives defaultValue.
                try
                {
                    var result = JsonSerializer.Deserialize<T>(valueStr);
                    return result ?? defaultValue;
                }
                catch
                {
                    return defaultValue;
                }
            }

            // Otherwise get from API
            var preference = await _keyStorageApiService.GetByKeyAsync(key);
            if (preference != null)
            {
                // The raw value is cached before it is parsed, so a value that fails to parse
                // keeps returning the default from the cache without a second API call.
                _cachedPreferences[key] = preference.Value;
                try
                {
                    var result = JsonSerializer.Deserialize<T>(preference.Value);
                    return result ?? defaultValue;
                }
                catch
                {
                    return defaultValue;
                }
            }

            // A missing key is not cached, so every later read of that key calls the API again.
            return defaultValue;
        }

        public async Task<bool> SetPreferenceAsync<T>(string key, T value, bool alsoOnline = true)
        {
            // Update local cache
            var serializedValue = JsonSerializer.Serialize(value);
            // The cache is updated before the network call, so the local value stays changed even
            // if the API call fails or throws; exceptions are not caught here.
            _cachedPreferences[key] = serializedValue;

            // Only hit the API when the value should also be stored online
            return (!alsoOnline || (await _keyStorageApiService.UpdateByKeyAsync(key, serializedValue) != null));
        }

        /// <summary>
        /// Returns true when the service is uninitialized or the key is not stored online.
        /// Otherwise it returns the result of the delete, which needs a second call to look up the
        /// entry's Id.
        /// </summary>
        public async Task<bool> RemovePreferenceAsync(string key)
        {
            // Remove from cache
            _cachedPreferences.Remove(key);

            // Remove from API only if initialized (logged in)
            if (_isInitialized)
            {
                var preference = await _keyStorageApiService.GetByKeyAsync(key);
                if (preference != null)
                {
                    return await _keyStorageApiService.DeleteAsync(preference.Id);
                }
            }

            return true;
        }

        // Synchronize all local preferences to the API (when user logs in)
        public async Task SyncPreferencesAsync()
        {
            // InitializeAsync keeps values already cached locally (TryAdd), so anything set before
            // login survives the merge and can be uploaded below.
            if (!_isInitialized)
            {
                // If not initialized, initialize first
                await InitializeAsync();
                if (!_isInitialized)
                    return;
            }

            try
            {
                // Get all preferences from the API
                var apiPreferences = await _keyStorageApiService.GetAllAsync();
                // Keyed by preference key; if the API returns a key twice, the later entry wins.
                var apiPreferenceDict = new Dictionary<string, UserKeyStorageDTO>();
                foreach (var pref in apiPreferences)
                {
                    apiPreferenceDict[pref.Key] = pref;
                }

                // Go through cached preferences and either create or update them in the API
                foreach (var preference in _cachedPreferences)
                {
                    var key = preference.Key;
                    var value = preference.Value;

                    if (!apiPreferenceDict.ContainsKey(key))
                    {
                        // Create new preference in API
                        await _keyStorageApiService.AddAsync(new UserKeyStorageDTO
                        {
                            Key = key,
                            Value = value
                        });
                    }
                    else if (apiPreferenceDict[key].Value != value)
                    {
                        // Update existing preference if value is different
                        await _keyStorageApiService.UpdateByKeyAsync(key, value);
                    }
                }
            }
            catch
            {
                // Silently fail but don't crash the app
            }
        }

        public async Task InitThemeColors()
        {
            // Reads a JSON object mapping colour type to colour, e.g. {"primary":"#4338ca"}. Both
            // a missing value and unparseable JSON give null and fall back to DefaultColors.
            var themeColors = await GetPreferenceAsync<Dictionary<string, string>?>("theme-colors");

            if (themeColors != null)
            {
                foreach (var (type, color) in themeColors)
                {
                    await UpdateCssVariable(type, color);
                }
            }
            else
            {
                foreach (var (type, color) in DefaultColors)
                {
                    await UpdateCssVariable(type, color);
                }
            }
        }

        /// <summary>
        /// Each call costs one JavaScript round trip for the shades plus one per CSS property.
        /// </summary>
        public async Task UpdateCssVariable(string type, string color)
        {
            // Generate shades in JavaScript
            var shades = await _jsRuntime.InvokeAsync<Dictionary<string, string>>("generateColorShades", color);

            // For type primary this sets --color-sf-primary. The bg, border and darker variants
            // below get the same base colour, not a generated shade.
            await SetCssPropertyAsync($"--color-sf-{type}", color);

            await SetCssPropertyAsync($"--color-sf-{type}-bg-color", color);
            await SetCssPropertyAsync($"--color-sf-{type}-border-color", color);
            await SetCssPropertyAsync($"--color-sf-{type}-darker", color);

            // Special case for secondary - add icon colors
            if (type == "secondary")
            {
                // Shade keys are read with the indexer, so if the dictionary from
                // generateColorShades lacks a key, such as 500-contrast, a KeyNotFoundException is
                // thrown.
                await SetCssPropertyAsync("--color-sf-icon-color", shades["500-contrast"]);
                await SetCssPropertyAsync("--color-sf-icon-color-hover", shades["700-contrast"]);
                await SetCssPropertyAsync("--color-sf-icon-color-pressed", shades["800-contrast"]);
                await SetCssPropertyAsync("--color-sf-icon-color-focus", shades["700-contrast"]);
                await SetCssPropertyAsync("--color-sf-icon-color-disabled", shades["300-contrast"]);
            }

            // Special case for secondary - add special text and scrollbar styling
            if (type == "secondary")
            {
                // The script reads the dark class on the root element at the moment it runs. It
                // reuses one style element found by id, so repeated calls replace its rules
                // instead of adding new elements.
                await _jsRuntime.InvokeVoidAsync("eval", @"
        (function() {
            const isDarkMode = document.documentElement.classList.contains('dark');
            document.documentElement.style.setProperty('--color-x-secondary-text-color', isDarkMode ? '#ffffff' : '#000000');
            
            // Apply scrollbar styling using CSS
            const styleId = 'dark-mode-scrollbar-styles';
            let styleElement = document.getElementById(styleId);
            
            if (!styleElement) {
                styleElement = document.createElement('style');
                styleElement.id = styleId;
                document.head.appendChild(styleElement);
            }
            
            if (isDarkMode) {
                // Dark mode scrollbar styling
                styleElement.textContent = `
                    html::-webkit-scrollbar {
                        width: 12px;
                    }
                    html::-webkit-scrollbar-track {
                        background-color: #2d3748;
                    }
                    html::-webkit-scrollbar-thumb {
                        background-color: #4a5568;
                        border-radius: 6px;
                        border: 2px solid #2d3748;
                    }
                    html::-webkit-scrollbar-thumb:hover {
                        background-color: #718096;
                    }
                    /* For Firefox */
                    html {
                        scrollbar-width: thin;
                        scrollbar-color: #4a5568 #2d3748;
                    }
                `;
            } else {
                // Light mode scrollbar styling
                styleElement.textContent = `
                    html::-webkit-scrollbar {
                        width: 12px;
                    }
                    html::-webkit-scrollbar-track {
                        background-color: #f7fafc;
                    }
                    html::-webkit-scrollbar-thumb {
                        background-color: #cbd5e0;
                        border-radius: 6px;
                        border: 2px solid #f7fafc;
                    }
                    html::-webkit-scrollbar-thumb:hover {
                        background-color: #a0aec0;
                    }
                    /* For Firefox */
                    html {
                        scrollbar-width: thin;
                        scrollbar-color: #cbd5e0 #f7fafc;
                    }
                `;
            }
        })();");
            }

            // Common CSS properties for all types
            await SetCssPropertyAsync($"--color-sf-{type}-text-color", shades["500-contrast"]);
            // Hover and focus use the 700 shade and pressed uses 800. Disabled uses 300, and each
            // state's text uses the matching contrast colour.
            await SetCssPropertyAsync($"--color-sf-{type}-bg-color-hover", shades["700"]);
            await SetCssPropertyAsync($"--color-sf-{type}-border-color-hover", shades["700"]);
            await SetCssPropertyAsync($"--color-sf-{type}-text-color-hover", shades["700-contrast"]);
            await SetCssPropertyAsync($"--color-sf-{type}-bg-color-pressed", shades["800"]);
            await SetCssPropertyAsync($"--color-sf-{type}-border-color-pressed", shades["800"]);
            await SetCssPropertyAsync($"--color-sf-{type}-text-color-pressed", shades["800-contrast"]);
            await SetCssPropertyAsync($"--color-sf-{type}-bg-color-focus", shades["700"]);
            await SetCssPropertyAsync($"--color-sf-{type}-border-color-focus", shades["700"]);
            await SetCssPropertyAsync($"--color-sf-{type}-text-color-focus", shades["700-contrast"]);
            await SetCssPropertyAsync($"--color-sf-{type}-bg-color-disabled", shades["300"]);
            await SetCssPropertyAsync($"--color-sf-{type}-border-color-disabled", shades["300"]);
            await SetCssPropertyAsync($"--color-sf-{type}-text-color-disabled", shades["300-contrast"]);
        }

        private ValueTask SetCssPropertyAsync(string name, string value)
        {
            // Calls the DOM setProperty directly through JS interop by its dotted name, so no
            // custom JavaScript function is needed for each CSS variable.
            return _jsRuntime.InvokeVoidAsync("document.documentElement.style.setProperty", name, value);
        }
        // Available culture options for client-side use. Each tuple: (Code, Display Name, Sample Output)
        public static readonly List<(string Code, string Name, string Sample)> AvailableFormatCultures = new List<(string Code, string Name, string Sample)>
    {
        ("en-US", "US (MM/dd/yyyy, 1,234.56)", "02/25/2026"),
        ("en-GB", "UK (dd/MM/yyyy, 1,234.56)", "25/02/2026"),
        ("de-DE", "German (dd.MM.yyyy, 1.234,56)", "25.02.2026"),
        ("fr-FR", "French (dd/MM/yyyy, 1 234,56)", "25/02/2026"),
        ("ISO", "ISO 8601 (yyyy-MM-dd)", "2026-02-25")
    };
    }
}
