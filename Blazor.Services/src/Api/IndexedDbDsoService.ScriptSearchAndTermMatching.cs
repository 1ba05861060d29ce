/*
 * Reads and writes the offline deep-sky object store as files, runs catalogue searches in a
 * JavaScript worker, and matches and scores search terms against offline search entries. The
 * native store writes gzip-compressed JSON to a temporary file, renames it over the live file,
 * then updates a small manifest and clears the in-memory cache. Both worker search paths serialize
 * the filter to JSON, call a JS function, and turn the returned page of items back into result
 * DTOs with the same pagination and chart-data steps. The term helpers split a query into
 * components, which then drive matching, the 0–4 exact-match rank and the numeric relevance score.
 */
using Blazor.Model.SessionData;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Master;
using Shared.Model.DTO.Settings;
using Shared.Model.Offline;
using System.Collections.Frozen;
using System.IO.Compression;
using System.Text;
using System.Text.Json;

using Microsoft.JSInterop;
using Microsoft.Extensions.Logging;


namespace Blazor.Services.Api
{
    public partial class IndexedDbDsoService : IIndexedDbDsoService
    {
        #region NATIVE STORE I/O

        /// <summary>
        /// Returns true once the data file and the manifest are both written and the cache is
        /// cleared; any exception from directory creation, serialization, renaming or the manifest
        /// step is logged and becomes false.
        /// </summary>
        private async Task<bool> StoreDsoDataNativeAsync(List<OfflineDeepSkyObject> dsoObjects)
        {
            try
            {
                Directory.CreateDirectory(NativeDsoStoreDirectory);

                // Serializing to a side file first means a failure while writing leaves the
                // previous data file in place instead of a half-written one.
                var tempDataPath = NativeDsoDataFilePath + ".tmp";
                if (File.Exists(tempDataPath))
                    File.Delete(tempDataPath);

                await using (var fileStream = File.Create(tempDataPath))
                await using (var gzipStream = new GZipStream(fileStream, CompressionLevel.Optimal))
                {
                    await JsonSerializer.SerializeAsync(gzipStream, dsoObjects, DsoFileJsonOptions);
                }

                // The rename with overwrite happens only after the compressed stream has been
                // disposed and flushed, so the live file is swapped for a complete one.
                File.Move(tempDataPath, NativeDsoDataFilePath, true);

                // Read-modify-write keeps any other manifest fields already stored and only
                // refreshes the object count and the UTC store time; a missing or blank manifest
                // starts from a new instance.
                var manifest = await ReadNativeDsoStoreManifestAsync() ?? new NativeDsoStoreManifest();
                manifest.Count = dsoObjects.Count;
                manifest.StoredUtc = DateTime.UtcNow;

                await WriteNativeDsoStoreManifestAsync(manifest);
                // Runs last so the next read reloads from the file just written instead of serving
                // objects cached before this store.
                ClearCachedDsoData();
                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged by message only and swallowed; callers see just the
                // false result.
                Console.WriteLine($"Failed to store native DSO data: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns null when the manifest file is absent or contains only whitespace; malformed
        /// JSON throws from the deserializer instead.
        /// </summary>
        private async Task<NativeDsoStoreManifest?> ReadNativeDsoStoreManifestAsync()
        {
            if (!File.Exists(NativeDsoManifestFilePath))
                return null;

            var json = await File.ReadAllTextAsync(NativeDsoManifestFilePath);
            return string.IsNullOrWhiteSpace(json)
                ? null
                : JsonSerializer.Deserialize<NativeDsoStoreManifest>(json, DsoFileJsonOptions);
        }

        /// <summary>
        /// Uses the same temp-then-rename pattern as the data file, so the manifest is replaced in
        /// one step rather than rewritten in place.
        /// </summary>
        private async Task WriteNativeDsoStoreManifestAsync(NativeDsoStoreManifest manifest)
        {
            Directory.CreateDirectory(NativeDsoStoreDirectory);

            var tempManifestPath = NativeDsoManifestFilePath + ".tmp";
            var json = JsonSerializer.Serialize(manifest, DsoFileJsonOptions);
            await File.WriteAllTextAsync(tempManifestPath, json);
            File.Move(tempManifestPath, NativeDsoManifestFilePath, true);
        }

        #endregion

        #region JAVASCRIPT SEARCH WITH OBSERVABILITY
        /// <summary>
        /// The worker applies filtering, sorting and paging and returns JSON with "totalCount" and
        /// "results"; this method rebuilds one page of DTOs from it. An empty reply gives an empty
        /// response, while parse or missing-property errors are rethrown after the full object set
        /// is loaded.
        /// </summary>
        private async Task<DeepSkyObjectSearchResponseDto?> SearchWithJavaScriptAsync(DeepSkyObjectSearchFilterDto filterDto, string searchSignature)
        {
            try
            {
                // Serialize filter for JavaScript
                var filterJson = JsonSerializer.Serialize(new
                {
                    filterDto.SearchTerm,
                    filterDto.Catalogs,
                    filterDto.Constellations,
                    filterDto.ObjectTypes,
                    filterDto.RaRange,
                    filterDto.DecRange,
                    filterDto.MinMagnitude,
                    filterDto.MaxMagnitude,
                    filterDto.MinSize,
                    filterDto.MaxSize,
                    filterDto.IncludeUnknownMagnitude,
                    filterDto.IncludeUnknownSize,
                    SortBy = (int)filterDto.SortBy,
                    filterDto.SortAscending,
                    filterDto.Page,
                    filterDto.PageSize
                });

                // Only the first 200 characters of the filter JSON are logged, and Math.Min keeps
                // Substring in range for shorter strings.
                Console.WriteLine($"[JS Search] Calling dsoWorkerSearch with filter: {filterJson.Substring(0, Math.Min(200, filterJson.Length))}...");

                // Call JavaScript in worker
                var resultJson = await InvokeJsAsync<string>("dsoWorkerSearch", filterJson);

                // Null or empty output from the worker is treated as zero matches, not as an
                // error.
                if (string.IsNullOrEmpty(resultJson))
                {
                    Console.WriteLine("[JS Search] Empty result from JavaScript");
                    return CreateEmptyResponse(filterDto);
                }

                // Parse JSON response
                using var doc = JsonDocument.Parse(resultJson);
                var root = doc.RootElement;

                // GetProperty throws if "totalCount" or "results" is missing, which sends control
                // to the catch block below.
                var totalCount = root.GetProperty("totalCount").GetInt32();
                var resultsArray = root.GetProperty("results");

                Console.WriteLine($"[JS Search] JavaScript returned {totalCount} total, {resultsArray.GetArrayLength()} in page");

                // Convert to DTOs
                var pagedResults = new List<DeepSkyObjectSearchResultDto>();
                // The array is already the requested page, so every item is converted and kept as
                // is; popularity doubles as the match priority, with 0 when absent.
                foreach (var item in resultsArray.EnumerateArray())
                {
                    var dso = ConvertJsonToDto(item);
                    pagedResults.Add(new DeepSkyObjectSearchResultDto
                    {
                        Object = dso,
                        MatchingName = dso.Identifier,
                        MatchPriority = dso.Popularity ?? 0
                    });
                }

                // Calculate pagination
                var page = Math.Max(1, filterDto.Page);
                // Page is at least 1 and page size is held to 1–200; for example 45 total matches
                // at page size 20 give Ceiling(45 / 20.0) = 3 pages, and zero matches give 0
                // pages.
                var pageSize = Math.Clamp(filterDto.PageSize, 1, 200);

                var response = new DeepSkyObjectSearchResponseDto
                {
                    Results = pagedResults,
                    TotalCount = totalCount,
                    Page = page,
                    PageSize = pageSize,
                    TotalPages = totalCount > 0 ? (int)Math.Ceiling((double)totalCount / pageSize) : 0,
                    AllMatchingMetadata = new List<DeepSkyObjectMetadataDto>(), // Don't load all metadata
                    HasServerCachedMetadata = false,
                    ChartData = new Dictionary<Guid, BatchChartDataResponseDto>(),
                    SearchId = filterDto.SearchId ?? GenerateSearchId(filterDto)
                };

                // Load chart data if requested
                if (filterDto.ChartDataRequest != null &&
                    filterDto.IncludeChartData &&
                    pagedResults.Any())
                {
                    // Chart data is loaded only when a chart request exists, the include flag is
                    // set and the page is non-empty; otherwise the empty dictionary set above is
                    // returned.
                    response.ChartData = await LoadChartDataForSearchResults(
                        pagedResults.Select(r => r.Object).ToList(),
                        filterDto.ChartDataRequest);
                }

                Console.WriteLine($"[JS Search] Returning {pagedResults.Count} results");
                return response;
            }
            catch (Exception ex)
            {
                // GetAllDsoObjectsAsync runs before the rethrow so the objects are loaded when the
                // caller handles the exception.
                Console.WriteLine($"[JS Search] Error: {ex.Message}, falling back to standard search");
                // Ensure cache is loaded for fallback search
                await GetAllDsoObjectsAsync();
                // Fall through to standard search
                throw;
            }
        }
        #endregion

        #region OBSERVABILITY WORKER SEARCH
        /// <summary>
        /// Same request and response shape as the plain JS search, plus the observatory position,
        /// the observation window, the minimum altitude and a minimum observable duration. Unlike
        /// that path it never throws: no observatory, an empty reply or any exception all return
        /// null.
        /// </summary>
        private async Task<DeepSkyObjectSearchResponseDto?> SearchWithObservabilityWorkerAsync(
            DeepSkyObjectSearchFilterDto filterDto, string searchSignature)
        {
            try
            {
                // The start and end of the observation window come from the filter and are sent as
                // ISO 8601 round-trip strings ("o" format) so the worker gets the full timestamp
                // and offset information.
                var (observationStart, observationEnd) = GetObservationStartEnd(filterDto);

                var observatory = _sessionData.SelectedObservatory;
                // Observability needs a site, so with no selected observatory the search stops
                // before calling the worker.
                if (observatory == null)
                {
                    Console.WriteLine("[Worker Obs Search] No observatory selected");
                    return null;
                }

                // A missing minimum duration is sent as 0 minutes, and the altitude limit comes
                // from the observatory's effective minimum rather than from the filter.
                var filterJson = JsonSerializer.Serialize(new
                {
                    SearchTerm = filterDto.SearchTerm,
                    Catalogs = filterDto.Catalogs,
                    Constellations = filterDto.Constellations,
                    ObjectTypes = filterDto.ObjectTypes,
                    RaRange = filterDto.RaRange,
                    DecRange = filterDto.DecRange,
                    MinMagnitude = filterDto.MinMagnitude,
                    MaxMagnitude = filterDto.MaxMagnitude,
                    MinSize = filterDto.MinSize,
                    MaxSize = filterDto.MaxSize,
                    IncludeUnknownMagnitude = filterDto.IncludeUnknownMagnitude,
                    IncludeUnknownSize = filterDto.IncludeUnknownSize,
                    SortBy = (int)filterDto.SortBy,
                    SortAscending = filterDto.SortAscending,
                    Page = filterDto.Page,
                    PageSize = filterDto.PageSize,
                    Observatory = new
                    {
                        Latitude = observatory.Latitude,
                        Longitude = observatory.Longitude
                    },
                    ObservationStart = observationStart.ToString("o"),
                    ObservationEnd = observationEnd.ToString("o"),
                    MinimumAltitude = observatory.GetEffectiveMinimumAltitude(),
                    MinObservabilityDurationMinutes = filterDto.MinObservabilityDurationMinutes ?? 0
                });

                Console.WriteLine($"[Worker Obs Search] Calling dsoWorkerSearchWithObservability");

                var resultJson = await InvokeJsAsync<string>("dsoWorkerSearchWithObservability", filterJson);

                // Null from this method, unlike the empty response from the plain JS search, hands
                // the search back to the caller.
                if (string.IsNullOrEmpty(resultJson))
                {
                    Console.WriteLine("[Worker Obs Search] Empty result - falling back to C#");
                    return null;
                }

                using var doc = JsonDocument.Parse(resultJson);
                var root = doc.RootElement;

                var totalCount = root.GetProperty("totalCount").GetInt32();
                var resultsArray = root.GetProperty("results");

                Console.WriteLine($"[Worker Obs Search] Worker returned {totalCount} total, {resultsArray.GetArrayLength()} in page");

                var pagedResults = new List<DeepSkyObjectSearchResultDto>();
                foreach (var item in resultsArray.EnumerateArray())
                {
                    var dso = ConvertJsonToDto(item);
                    // The worker adds "_observableMinutes" to each item; the same name is passed
                    // for both lookups, and an absent or non-numeric value gives 0.
                    var observableMinutes = GetIntProperty(item, "_observableMinutes", "_observableMinutes");
                    pagedResults.Add(new DeepSkyObjectSearchResultDto
                    {
                        Object = dso,
                        MatchingName = dso.Identifier,
                        MatchPriority = dso.Popularity ?? 0,
                        ObservableMinutes = observableMinutes
                    });
                }

                // Pagination and the response fields are built exactly as in the plain JS search
                // so both paths return the same shape.
                var page = Math.Max(1, filterDto.Page);
                var pageSize = Math.Clamp(filterDto.PageSize, 1, 200);

                var response = new DeepSkyObjectSearchResponseDto
                {
                    Results = pagedResults,
                    TotalCount = totalCount,
                    Page = page,
                    PageSize = pageSize,
                    TotalPages = totalCount > 0 ? (int)Math.Ceiling((double)totalCount / pageSize) : 0,
                    AllMatchingMetadata = new List<DeepSkyObjectMetadataDto>(),
                    HasServerCachedMetadata = false,
                    ChartData = new Dictionary<Guid, BatchChartDataResponseDto>(),
                    SearchId = filterDto.SearchId ?? GenerateSearchId(filterDto)
                };

                if (filterDto.ChartDataRequest != null &&
                    filterDto.IncludeChartData &&
                    pagedResults.Any())
                {
                    response.ChartData = await LoadChartDataForSearchResults(
                        pagedResults.Select(r => r.Object).ToList(),
                        filterDto.ChartDataRequest);
                }

                Console.WriteLine($"[Worker Obs Search] Returning {pagedResults.Count} results");
                return response;
            }
            catch (Exception ex)
            {
                // Any exception, including missing JSON properties or a failed chart-data load, is
                // logged and turned into null.
                Console.WriteLine($"[Worker Obs Search] Error: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Accepts both PascalCase and camelCase property names for each field. Missing values
        /// become Guid.Empty, an empty identifier, 0 for coordinates or null for optional numbers,
        /// and only BaseType is filled in the nested object type.
        /// </summary>
        private DeepSkyObjectDto ConvertJsonToDto(JsonElement item)
        {
            var idValue = GetGuidProperty(item, "Id", "id");
            var identifierValue = GetStringProperty(item, "Identifier", "identifier") ?? "";
            var rightAscensionValue = GetDoubleProperty(item, "RightAscension", "rightAscension");
            var declinationValue = GetDoubleProperty(item, "Declination", "declination");
            var magnitudeValue = GetNullableDoubleProperty(item, "MagnitudeV", "magnitudeV");
            var sizeMaxArcminValue = GetNullableDoubleProperty(item, "SizeMaxArcmin", "sizeMaxArcmin");
            var sizeMinArcminValue = GetNullableDoubleProperty(item, "SizeMinArcmin", "sizeMinArcmin");
            var constellationValue = GetStringProperty(item, "Constellation", "constellation");
            var baseTypeValue = GetStringProperty(item, "BaseType", "baseType");
            var popularityValue = GetNullableIntProperty(item, "Popularity", "popularity");

            return new DeepSkyObjectDto
            {
                Id = idValue,
                Identifier = identifierValue,
                RightAscension = rightAscensionValue,
                Declination = declinationValue,
                MagnitudeV = magnitudeValue,
                SizeMaxArcmin = sizeMaxArcminValue,
                SizeMinArcmin = sizeMinArcminValue,
                Constellation = constellationValue,
                Popularity = popularityValue,
                SimbadObjectType = new SimbadObjectTypeDto
                {
                    BaseType = baseTypeValue ?? ""
                }
            };
        }

        /// <summary>
        /// The PascalCase name wins when it holds a string; a value that is not a string or cannot
        /// be parsed as a GUID falls back to Guid.Empty, and a PascalCase string that fails to
        /// parse is not retried under the camelCase name.
        /// </summary>
        private Guid GetGuidProperty(JsonElement item, string pascal, string camel)
        {
            if (item.TryGetProperty(pascal, out var p) && p.ValueKind == JsonValueKind.String)
                return Guid.TryParse(p.GetString(), out var g) ? g : Guid.Empty;
            if (item.TryGetProperty(camel, out var c) && c.ValueKind == JsonValueKind.String)
                return Guid.TryParse(c.GetString(), out var g) ? g : Guid.Empty;
            return Guid.Empty;
        }

        /// <summary>
        /// Returns null when neither name holds a JSON string, so numbers or objects under these
        /// names are ignored.
        /// </summary>
        private string? GetStringProperty(JsonElement item, string pascal, string camel)
        {
            if (item.TryGetProperty(pascal, out var p) && p.ValueKind == JsonValueKind.String)
                return p.GetString();
            if (item.TryGetProperty(camel, out var c) && c.ValueKind == JsonValueKind.String)
                return c.GetString();
            return null;
        }

        /// <summary>
        /// Coordinates default to 0 when neither name holds a number, which cannot be told apart
        /// from a real value of 0.
        /// </summary>
        private double GetDoubleProperty(JsonElement item, string pascal, string camel)
        {
            if (item.TryGetProperty(pascal, out var p) && p.ValueKind == JsonValueKind.Number)
                return p.GetDouble();
            if (item.TryGetProperty(camel, out var c) && c.ValueKind == JsonValueKind.Number)
                return c.GetDouble();
            return 0;
        }

        /// <summary>
        /// A JSON null under the PascalCase name returns null at once without checking the
        /// camelCase name, while any other non-number kind falls through to it.
        /// </summary>
        private double? GetNullableDoubleProperty(JsonElement item, string pascal, string camel)
        {
            if (item.TryGetProperty(pascal, out var p))
            {
                if (p.ValueKind == JsonValueKind.Number) return p.GetDouble();
                if (p.ValueKind == JsonValueKind.Null) return null;
            }
            if (item.TryGetProperty(camel, out var c))
            {
                if (c.ValueKind == JsonValueKind.Number) return c.GetDouble();
                if (c.ValueKind == JsonValueKind.Null) return null;
            }
            return null;
        }

        /// <summary>
        /// GetInt32 throws when the number has a fraction or is outside the Int32 range; within the
        /// search methods that exception is caught there.
        /// </summary>
        private int? GetNullableIntProperty(JsonElement item, string pascal, string camel)
        {
            if (item.TryGetProperty(pascal, out var p))
            {
                if (p.ValueKind == JsonValueKind.Number) return p.GetInt32();
                if (p.ValueKind == JsonValueKind.Null) return null;
            }
            if (item.TryGetProperty(camel, out var c))
            {
                if (c.ValueKind == JsonValueKind.Number) return c.GetInt32();
                if (c.ValueKind == JsonValueKind.Null) return null;
            }
            return null;
        }

        /// <summary>
        /// Same lookup order as the nullable version, but an absent value gives 0 instead of null.
        /// </summary>
        private int GetIntProperty(JsonElement item, string pascal, string camel)
        {
            if (item.TryGetProperty(pascal, out var p) && p.ValueKind == JsonValueKind.Number)
                return p.GetInt32();
            if (item.TryGetProperty(camel, out var c) && c.ValueKind == JsonValueKind.Number)
                return c.GetInt32();
            return 0;
        }

        /// <summary>
        /// Page and page size are copied unclamped from the filter, and a missing SearchId becomes
        /// an empty string rather than a generated one.
        /// </summary>
        private DeepSkyObjectSearchResponseDto CreateEmptyResponse(DeepSkyObjectSearchFilterDto filterDto)
        {
            return new DeepSkyObjectSearchResponseDto
            {
                Results = new List<DeepSkyObjectSearchResultDto>(),
                TotalCount = 0,
                Page = filterDto.Page,
                PageSize = filterDto.PageSize,
                TotalPages = 0,
                AllMatchingMetadata = new List<DeepSkyObjectMetadataDto>(),
                HasServerCachedMetadata = false,
                ChartData = new Dictionary<Guid, BatchChartDataResponseDto>(),
                SearchId = filterDto.SearchId ?? ""
            };
        }
        #endregion

        #region OPPOSITION DATES

        /// <summary>
        /// Each object's opposition date is computed concurrently through Task.WhenAll. A failed
        /// calculation becomes null for that object, so one error does not fail the whole batch.
        /// </summary>
        private async Task<Dictionary<Guid, DateTime?>> LoadOppositionDatesForSearchResults(
            List<OfflineDeepSkyObject> searchResults,
            CancellationToken cancellationToken = default)
        {
            var oppositionDates = new Dictionary<Guid, DateTime?>();
            // One start time is captured before the calculations begin, so every object is
            // measured from the same instant.
            var fromDate = DateTime.UtcNow;

            // Fetch opposition dates in parallel
            var results = await Task.WhenAll(
                searchResults.Select(async dso =>
                {
                    try
                    {
                        var next = await _astronomyService.CalculateNextOppositionDateAsync(dso.RightAscension, dso.Declination, fromDate); // Earliest upcoming
                        return (dso.Id, Next: next);
                    }
                    catch
                    {
                        return (dso.Id, Next: (DateTime?)null);
                    }
                }));

            // The indexer assignment means a duplicate Id keeps the last result rather than
            // throwing.
            foreach (var (dsoId, nextDate) in results)
            {
                oppositionDates[dsoId] = nextDate;
            }

            return oppositionDates;
        }
        #endregion

        #region HELPER METHODS

        /// <summary>
        /// The filter argument does not affect the value; the ID comes from a new GUID joined with
        /// the current local time, encoded as UTF-8 and then Base64.
        /// </summary>
        private string GenerateSearchId(DeepSkyObjectSearchFilterDto filterDto)
        {
            try
            {
                var json = $"{Guid.NewGuid()}_{DateTime.Now}";
                var bytes = Encoding.UTF8.GetBytes(json);
                // '+' and '/' become '-' and '_' and '=' padding is removed, giving a URL-safe
                // Base64 variant.
                return Convert.ToBase64String(bytes).Replace("+", "-").Replace("/", "_").Replace("=", "");
            }
            catch
            {
                // If encoding throws, the first 16 hex characters of a new GUID are used instead.
                return Guid.NewGuid().ToString("N").Substring(0, 16);
            }
        }

        #endregion

        #region SPECIFIC SEARCH TERM HANDLING

        /// <summary>
        /// A lower-cased, trimmed term that starts with a known catalogue prefix followed only by
        /// digit parts becomes the prefix plus those parts; for example "NGC 7000" gives ["ngc",
        /// "7000"] when the suffix split yields just "7000". Any other term is split on spaces,
        /// hyphens and underscores, so "Orion-Nebula" gives ["orion", "nebula"].
        /// </summary>
        private List<string> ParseSearchComponents(string searchTerm)
        {
            var components = new List<string>();
            // Prefixes are tried in this order and the first that qualifies wins; "m" is tried
            // before "messier", so "messier 42" reaches the "messier" prefix only because the
            // parts left after "m" are not all digits.
            var knownCatalogPrefixes = new[] { "m", "ngc", "ic", "messier", "sh", "abell", "pk" };

            var normalizedTerm = searchTerm.ToLowerInvariant().Trim();
            var foundCatalog = false;

            foreach (var prefix in knownCatalogPrefixes)
            {
                if (normalizedTerm.StartsWith(prefix, StringComparison.Ordinal))
                {
                    var remainder = normalizedTerm.Substring(prefix.Length).Trim();
                    var catalogParts = SplitCatalogSuffix(remainder);

                    // Requiring every part to be digits keeps words that merely begin with a
                    // prefix, such as "sh" in a name, out of the catalogue path.
                    if (catalogParts.Count > 0 && catalogParts.All(part => part.All(char.IsDigit)))
                    {
                        components.Add(prefix);
                        components.AddRange(catalogParts);
                        foundCatalog = true;
                        break;
                    }
                }
            }

            if (!foundCatalog)
            {
                // RemoveEmptyEntries drops the empty pieces produced by repeated separators such
                // as "a--b".
                components.AddRange(normalizedTerm.Split(new[] { ' ', '-', '_' }, StringSplitOptions.RemoveEmptyEntries));
            }

            return components;
        }

        /// <summary>
        /// An empty component list matches every entry. A compact catalogue match is accepted
        /// first; after that, deep search needs any one component to match (OR), while exact search
        /// needs every component to match (AND).
        /// </summary>
        private bool MatchesSearchTerms(
            OfflineDeepSkyObjectSearchEntry entry,
            List<string> searchComponents,
            bool deepSearch,
            string normalizedCatalogSearchKey)
        {
            if (!searchComponents.Any())
                return true;

            // Compact catalogue queries such as "M42" compare against the combined
            // tag/suffix representation (m42 = M + 42), not just adjacent text.
            if (!string.IsNullOrEmpty(normalizedCatalogSearchKey) &&
                HasCompactCatalogMatch(entry, normalizedCatalogSearchKey))
                return true;

            // In deep search a component may be an identifier prefix, any substring of the
            // lower-cased search vector, or a word prefix in SearchableText; that last test is
            // ordinal, so it depends on the case of that text.
            if (deepSearch)
            {
                return searchComponents.Any(component =>
                    entry.IdentifierLower.StartsWith(component, StringComparison.Ordinal) ||
                    entry.SearchVectorLower.Contains(component, StringComparison.Ordinal) ||
                    HasWordStartingWith(entry.SearchableText, component));
            }
            else
            {
                // Exact mode accepts a component only as the whole identifier or as a whole word
                // of the search vector, so "42" does not match a word "420".
                return searchComponents.All(component =>
                    entry.IdentifierLower == component ||
                    HasExactWord(entry.SearchVectorLower, component));
            }
        }

        /// <summary>
        /// Walks the text once and tests each word against the prefix as it closes; for "orion
        /// nebula" and "neb", "orion" fails and "nebula" returns true. Empty text or prefix gives
        /// false, and the ordinal span comparison is case-sensitive.
        /// </summary>
        private static bool HasWordStartingWith(string? text, string prefix)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(prefix))
                return false;

            var searchableText = text.AsSpan();
            var heldPrefix = prefix.AsSpan();
            var wordStart = -1;

            // The loop runs one step past the last character so that index == Length closes the
            // final word, which has no separator after it.
            for (var index = 0; index <= searchableText.Length; index++)
            {
                var isBoundary = index == searchableText.Length || IsSearchTokenSeparator(searchableText[index]);
                if (!isBoundary)
                {
                    wordStart = wordStart < 0 ? index : wordStart;
                    continue;
                }

                if (wordStart >= 0)
                {
                    var word = searchableText[wordStart..index];
                    // The length check comes before slicing so a word shorter than the prefix is
                    // skipped instead of going out of range.
                    if (word.Length >= heldPrefix.Length && word[..heldPrefix.Length].SequenceEqual(heldPrefix))
                        return true;

                    wordStart = -1;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same word-splitting scan as the prefix check but needs the whole word to equal
        /// the target; in "m 42 orion", "42" matches and "4" does not.
        /// </summary>
        private static bool HasExactWord(string? text, string word)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(word))
                return false;

            var searchableText = text.AsSpan();
            var heldWord = word.AsSpan();
            var wordStart = -1;

            for (var index = 0; index <= searchableText.Length; index++)
            {
                var isBoundary = index == searchableText.Length || IsSearchTokenSeparator(searchableText[index]);
                if (!isBoundary)
                {
                    wordStart = wordStart < 0 ? index : wordStart;
                    continue;
                }

                if (wordStart >= 0)
                {
                    var length = index - wordStart;
                    // Slice(wordStart, length) covers exactly the characters between the word's
                    // start and the current boundary.
                    if (searchableText.Slice(wordStart, length).SequenceEqual(heldWord))
                        return true;

                    wordStart = -1;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the character against each entry of SearchTokenSeparators in turn; any character
        /// not listed there counts as part of a word.
        /// </summary>
        private static bool IsSearchTokenSeparator(char value)
        {
            foreach (var separator in SearchTokenSeparators)
            {
                if (value == separator)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Spaces in the catalogue name become underscores before comparing, so "Sh 2" is looked
        /// for as the term "sh_2" among the whitespace-separated terms of the vector, ignoring
        /// case.
        /// </summary>
        private static bool HasExactCatalogMatch(string searchVector, string catalog)
        {
            if (string.IsNullOrEmpty(searchVector) || string.IsNullOrEmpty(catalog))
                return false;

            var catalogLower = catalog.ToLowerInvariant().Replace(" ", "_");
            var vectorTerms = searchVector.ToLowerInvariant()
                .Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            return vectorTerms.Any(term => term.Equals(catalogLower, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Ranks an entry from 4 down to 0: the compact identifier equals the catalogue key (4), a
        /// compact adjacent-term key equals it (3), the identifier equals the whole term (2), or
        /// the term is a whole word of the search vector (1). The catalogue checks are skipped when
        /// the key is empty.
        /// </summary>
        private int CalculateExactMatchRank(
            OfflineDeepSkyObjectSearchEntry entry,
            string normalizedSearchTerm,
            string normalizedCatalogSearchKey)
        {
            var identifierLower = entry.IdentifierLower;
            var searchVectorLower = entry.SearchVectorLower;

            if (!string.IsNullOrEmpty(normalizedCatalogSearchKey))
            {
                var compactIdentifier = entry.CompactIdentifierKey;

                if (compactIdentifier.Equals(normalizedCatalogSearchKey, StringComparison.Ordinal))
                    return 4;

                if (entry.GetCompactAdjacentTermKeys().Any(key =>
                        key.Equals(normalizedCatalogSearchKey, StringComparison.Ordinal)))
                    return 3;
            }

            // Ranks 2 and 1 compare the full normalized term, not its components, so a multi-word
            // term reaches rank 1 only if the search vector holds it as one word with no separator
            // inside it.
            if (identifierLower.Equals(normalizedSearchTerm, StringComparison.Ordinal))
                return 2;

            if (HasExactWord(searchVectorLower, normalizedSearchTerm))
                return 1;

            return 0;
        }

        #endregion

        #region SEARCH RELEVANCE

        /// <summary>
        /// Builds the score from a phrase bonus, a catalogue bonus and per-component tiers, then
        /// scales it by match coverage and adds popularity and catalogue-prefix boosts. For
        /// example, in deep search with "orion" a whole vector word (3000 + 50) and "nebula" only a
        /// substring (800 + 60), the total is 3910 before the phrase bonus and boosts.
        /// </summary>
        private double CalculateSearchRelevanceScore(
            OfflineDeepSkyObjectSearchEntry entry,
            List<string> searchComponents,
            bool deepSearch,
            string normalizedCatalogSearchKey)
        {
            var score = 0.0;
            var identifierLower = entry.IdentifierLower;
            var searchVectorLower = entry.SearchVectorLower;
            var searchableText = entry.SearchableText;

            // Phrase matching bonus (consecutive components)
            // If multiple components and they appear consecutively in the same order, bonus
            var componentMatches = 0;
            var totalComponents = searchComponents.Count;

            // Check for phrase matching (M 16 should match "M 16" phrase)
            if (searchComponents.Count > 1)
            {
                // Only multi-component queries get the phrase bonus; when the consecutive-match
                // value is positive it is added along with a flat 15000.
                var consecutiveMatches = CalculateConsecutiveMatchBonus(searchableText, searchComponents);
                if (consecutiveMatches > 0)
                {
                    score += consecutiveMatches;
                    score += 15000.0; // Massive bonus for phrase matches
                }
            }

            // Check if matches a catalog identifier using index
            if (!string.IsNullOrEmpty(normalizedCatalogSearchKey) &&
                HasCompactCatalogMatch(entry, normalizedCatalogSearchKey))
            {
                // This is a direct catalog match (like "M16" or "M 16")
                score += 25000.0; // Very high bonus for exact catalog matches
            }

            // Calculate component-level scores
            foreach (var component in searchComponents)
            {
                // Each component earns only its highest tier: identifier equal 10000, identifier
                // prefix 5000, whole vector word 3000, vector word prefix 1500, any vector
                // substring 800.
                var componentMatched = false;
                var componentScore = 0.0;

                // Catalog identifier match (exact)
                if (identifierLower == component)
                {
                    componentScore = 10000.0;
                    componentMatched = true;
                }
                // Catalog identifier match (prefix)
                else if (identifierLower.StartsWith(component, StringComparison.Ordinal))
                {
                    componentScore = 5000.0;
                    componentMatched = true;
                }
                // Check for whole-word exact match in search vector
                else if (HasExactWord(searchVectorLower, component))
                {
                    componentScore = 3000.0;
                    componentMatched = true;
                }
                // Check for whole-word prefix match in search vector
                else if (HasWordStartingWith(searchVectorLower, component))
                {
                    componentScore = 1500.0;
                    componentMatched = true;
                }
                // Partial substring matches (lower score)
                else if (searchVectorLower.Contains(component, StringComparison.Ordinal))
                {
                    componentScore = 800.0;
                    componentMatched = true;
                }

                if (componentMatched)
                {
                    // Components of three or more characters also add 10 per character, so
                    // "nebula" adds 60 while "m" or "16" add nothing.
                    componentMatches++;
                    score += componentScore;

                    // Longer component matches are more meaningful
                    if (component.Length >= 3)
                        score += component.Length * 10;
                }
            }

            // Bonus based on percentage of components matched
            // If ALL components match, much higher bonus
            if (totalComponents > 0)
            {
                // Coverage scaling also applies to the phrase and catalogue bonuses added above,
                // since it multiplies the running total.
                var matchPercentage = (double)componentMatches / totalComponents;

                // Exact search keeps the full score only when every component matched and
                // otherwise cuts it to a tenth; deep search multiplies by 0.5 + 0.5 × coverage, so
                // matching 1 of 2 components keeps 75%.
                if (!deepSearch)
                {
                    // Exact search: penalize if not all components match
                    if (matchPercentage < 1.0)
                    {
                        // Significantly reduce score if only some components match
                        score *= 0.1; // 90% reduction
                    }
                }
                else
                {
                    // Deep search: more lenient scoring
                    score *= (0.5 + (0.5 * matchPercentage)); // 50-100% of score based on match percentage
                }
            }

            // Boost popular objects
            if (entry.DeepSkyObject.Popularity.HasValue)
            {
                // Added after scaling, so it is not reduced by coverage; it is half the
                // popularity, capped at 500, so 400 gives 200 and 1500 gives 500.
                score += Math.Min(entry.DeepSkyObject.Popularity.Value / 2, 500);
            }

            // Boost catalog objects over random objects
            var id = identifierLower;
            // Any identifier beginning with "m", "ngc" or "ic" gets a flat 100, also added after
            // coverage scaling.
            if (id.StartsWith("m") || id.StartsWith("ngc") || id.StartsWith("ic"))
            {
                score += 100.0;
            }

            // Scores have no fixed upper bound and are only meaningful relative to other entries
            // scored for the same query.
            return score;
        }
        #endregion
    }
}
