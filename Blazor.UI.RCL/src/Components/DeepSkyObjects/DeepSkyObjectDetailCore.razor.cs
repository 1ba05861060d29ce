/*
 * Backs a deep-sky object detail page with several groups of helpers. It resolves a moon-avoidance
 * profile for an equipment filter, trying per-user assignments first and then session-wide
 * standard-filter profiles. It streams nearby objects from a browser worker: a JavaScript call
 * starts the search, and batches of JSON come back through a callback that parses them into DTOs
 * and de-duplicates them. It also persists which cards are shown, moves cards through the page
 * layout service, and builds breadcrumb, opposition-date and name-list text from the loaded object
 * and session data.
 */
using System.Text.Json;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Master;
using Shared.Model.DTO.Settings;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.DeepSkyObjects;

public partial class DeepSkyObjectDetailCore : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Tries four lookups in a fixed order and stops at the first that yields a profile: filter
    /// definition id, standard filter enum, case-insensitive display name, then
    /// SessionData.FilterMoonAvoidanceProfiles keyed by standard filter. If an entry matches but
    /// has no profile, the search moves on to the session map instead of failing.
    /// </summary>
    private bool TryResolveMoonAvoidanceProfile(EquipmentFilterAssignmentDto assignment, out MoonAvoidanceProfileDto profile)
    {
        // Set before any lookup, so every false return leaves the out value null.
        profile = null;

        // 1) Direct assignment lookup by filter id (Guid) or standard filter (enum value).
        var assignments = _moonAvoidanceAssignmentsV2 ?? new List<UserFilterMoonAvoidanceAssignmentDto>();
        // A null assignment list is treated as empty, so all three per-user lookups miss and only
        // the session map can supply a profile.
        UserFilterMoonAvoidanceAssignmentDto entry = null;
        if (assignment.FilterDefinitionId.HasValue)
        {
            entry = assignments.FirstOrDefault(m => m.FilterDefinitionId == assignment.FilterDefinitionId);
        }
        // Runs only when the id lookup found nothing, so a definition-id match wins even when the
        // standard filter would match a different entry.
        if (entry == null && assignment.StandardFilter.HasValue)
        {
            entry = assignments.FirstOrDefault(m => m.StandardFilter == assignment.StandardFilter);
        }
        // Fallback: match by display name (case-insensitive)
        if (entry == null)
        {
            // The name may be the enum name or "Unknown" when the assignment has no name. Entries
            // with a blank FilterName are skipped, so they can never match on name.
            string filterName = GetEquipmentFilterDisplayName(assignment);
            entry = assignments.FirstOrDefault(m =>
                !string.IsNullOrWhiteSpace(m.FilterName) &&
                string.Equals(m.FilterName, filterName, StringComparison.OrdinalIgnoreCase));
        }
        if (entry?.MoonAvoidanceProfile != null)
        {
            profile = entry.MoonAvoidanceProfile;
            return true;
        }

        // The last resort. It is reached only by assignments that carry a StandardFilter, so a
        // custom filter with no enum value can only resolve through the user assignments.
        if (assignment.StandardFilter.HasValue &&
            SessionData.FilterMoonAvoidanceProfiles.TryGetValue(assignment.StandardFilter.Value, out var standardProfileAssignment) &&
            standardProfileAssignment?.MoonAvoidanceProfile != null)
        {
            profile = standardProfileAssignment.MoonAvoidanceProfile;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Resolves a display name for an equipment filter assignment, falling back to the standard filter enum name.
    /// </summary>
    private static string GetEquipmentFilterDisplayName(EquipmentFilterAssignmentDto assignment)
    {
        // A whitespace-only name counts as missing. A real name is trimmed before it is compared
        // or shown.
        if (!string.IsNullOrWhiteSpace(assignment.FilterName))
            return assignment.FilterName.Trim();

        // Example: no name and no standard filter gives "Unknown".
        return assignment.StandardFilter?.ToString() ?? "Unknown";
    }

    /// <summary>
    /// Replaces the assignment list on every call and never throws. On failure the list becomes
    /// empty, so TryResolveMoonAvoidanceProfile can still fall back to session profiles.
    /// </summary>
    private async Task EnsureMoonAvoidanceAssignmentsLoadedAsync()
    {
        try
        {
            _moonAvoidanceAssignmentsV2 = await MoonAvoidanceProfileApiService.GetUserFilterAssignmentsV2Async();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to load v2 moon avoidance assignments for DSO detail");
            _moonAvoidanceAssignmentsV2 = new List<UserFilterMoonAvoidanceAssignmentDto>();
        }
    }

    /// <summary>
    /// Modern view mode uses a slightly shorter altitude chart than the classic layout.
    /// </summary>
    private string GetPreferredModernChartHeight()
    {
        return IsModernViewMode ? "340px" : "360px";
    }

    /// <summary>
    /// In modern mode the atlas card gets a fixed height. Otherwise it fills its container.
    /// </summary>
    private string GetSkyAtlasCardHeight()
    {
        return IsModernViewMode ? "400px" : "100%";
    }

    /// <summary>
    /// Returns true only when the browser worker accepted a streaming search. Results do not arrive
    /// in the return value; they come later through OnNearbyBatch. False tells the caller to run
    /// its own search.
    /// </summary>
    private async Task<bool> TryLoadNearbyObjectsWithWorkerAsync(DeepSkyObjectSearchFilterDto searchFilter)
    {
        // Requires an active nearby search and a loaded object, because the payload excludes the
        // current object's id.
        if (searchFilter.SearchNearby?.IsActive != true || deepSkyObject == null)
            return false;

        try
        {
            // Asks the browser whether the worker exists before building anything, so unsupported
            // environments return false without serializing.
            var isSupported = await JSRuntime.InvokeAsync<bool>("isDsoWorkerSupported");
            if (!isSupported)
                return false;

            // Created once and reused by later searches. The JavaScript side needs this reference
            // to call OnNearbyBatch.
            if (_nearbyWorkerRef == null)
            {
                _nearbyWorkerRef = DotNetObjectReference.Create(this);
            }

            // Copies the search filter into a plain object. IsActive is forced to true.
            // ExcludeIdsCsv holds the current object's id so the object is not listed as its own
            // neighbour.
            var payload = new
            {
                SearchTerm = searchFilter.SearchTerm,
                Catalogs = searchFilter.Catalogs,
                Constellations = searchFilter.Constellations,
                ObjectTypes = searchFilter.ObjectTypes,
                RaRange = searchFilter.RaRange,
                DecRange = searchFilter.DecRange,
                MinMagnitude = searchFilter.MinMagnitude,
                MaxMagnitude = searchFilter.MaxMagnitude,
                MinSize = searchFilter.MinSize,
                MaxSize = searchFilter.MaxSize,
                IncludeUnknownMagnitude = searchFilter.IncludeUnknownMagnitude,
                IncludeUnknownSize = searchFilter.IncludeUnknownSize,
                PageSize = searchFilter.PageSize,
                ExcludeIdsCsv = deepSkyObject.Id.ToString(),
                SearchNearby = new
                {
                    IsActive = true,
                    CenterRA = searchFilter.SearchNearby.CenterRA,
                    CenterDec = searchFilter.SearchNearby.CenterDec,
                    SearchRadiusDegrees = searchFilter.SearchNearby.SearchRadiusDegrees,
                    SortByDistanceAscending = searchFilter.SearchNearby.SortByDistanceAscending
                }
            };

            // Serialized with default options, so property names keep their declared PascalCase.
            var payloadJson = JsonSerializer.Serialize(payload);
            var requestId = await JSRuntime.InvokeAsync<string>("dsoWorkerSearchNearbyStream", payloadJson, _nearbyWorkerRef);

            // An empty or whitespace request id means the worker did not start a search.
            return !string.IsNullOrWhiteSpace(requestId);
        }
        catch (Exception ex)
        {
            // Any interop failure, including the support check, results in false rather than an
            // exception.
            Logger.LogWarning(ex, "Nearby worker streaming unavailable, falling back to default search path");
            return false;
        }
    }

    /// <summary>
    /// Called from JavaScript once per batch. batchJson must be a JSON array of objects; an empty
    /// string is ignored.
    /// </summary>
    [JSInvokable]
    public async Task OnNearbyBatch(string batchJson, int startIndex, int totalCount)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(batchJson))
                return;

            // The parsed document is disposed when the method ends, so no JsonElement from it is
            // kept. Every needed value is copied into the DTO first.
            using var doc = JsonDocument.Parse(batchJson);
            foreach (var item in doc.RootElement.EnumerateArray())
            {
                var dsoDto = ConvertNearbyJsonToDto(item);
                // _nearbyObjectIds persists across batches, so an object sent twice is added once.
                // Items whose Id is missing or unparsable all share Guid.Empty, so only the first
                // of them is kept.
                if (_nearbyObjectIds.Add(dsoDto.Id))
                {
                    nearbyObjects.Add(new NearbyObjectInfo
                    {
                        Object = dsoDto,
                        ImageData = null,
                        DistanceDegrees = GetNearbyDistanceProperty(item)
                    });
                }
            }

            // InvokeAsync marshals the re-render onto the renderer's context, because this
            // callback arrives from JavaScript interop.
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            // Errors are logged and not returned to JavaScript. Items added before the failure
            // stay in the list.
            Logger.LogError(ex, "Error processing nearby worker batch");
        }
    }

    /// <summary>
    /// Each field is read first under its PascalCase name and then under its camelCase name, so
    /// either serializer convention works. Missing values become null, except Id, which becomes
    /// Guid.Empty, and RightAscension and Declination, which become 0.
    /// </summary>
    private DeepSkyObjectDto ConvertNearbyJsonToDto(JsonElement item)
    {
        var baseType = GetNearbyStringProperty(item, "BaseType", "baseType");
        // The base type is taken from a top-level property first. If that is blank, it is read
        // from a nested SimbadObjectType object.
        if (string.IsNullOrWhiteSpace(baseType) &&
            TryGetNearbyProperty(item, "SimbadObjectType", "simbadObjectType", out var nestedSimbadType))
        {
            baseType = GetNearbyNestedStringProperty(nestedSimbadType, "BaseType", "baseType");
        }

        // SimbadObjectType is left null when no base type was found, rather than holding an empty
        // type object.
        return new DeepSkyObjectDto
        {
            Id = GetNearbyGuidProperty(item, "Id", "id"),
            Identifier = GetNearbyStringProperty(item, "Identifier", "identifier") ?? string.Empty,
            ForeignOID = GetNearbyStringProperty(item, "ForeignOID", "foreignOID"),
            PrimaryName = GetNearbyStringProperty(item, "PrimaryName", "primaryName"),
            DisplayName = GetNearbyStringProperty(item, "DisplayName", "displayName"),
            NameList = GetNearbyStringProperty(item, "NameList", "nameList"),
            RightAscension = GetNearbyDoubleProperty(item, "RightAscension", "rightAscension"),
            Declination = GetNearbyDoubleProperty(item, "Declination", "declination"),
            Constellation = GetNearbyStringProperty(item, "Constellation", "constellation"),
            MagnitudeV = GetNearbyNullableDoubleProperty(item, "MagnitudeV", "magnitudeV"),
            MagnitudeP = GetNearbyNullableDoubleProperty(item, "MagnitudeP", "magnitudeP"),
            Distance = GetNearbyNullableDoubleProperty(item, "Distance", "distance"),
            SizeMaxArcmin = GetNearbyNullableDoubleProperty(item, "SizeMaxArcmin", "sizeMaxArcmin"),
            SizeMinArcmin = GetNearbyNullableDoubleProperty(item, "SizeMinArcmin", "sizeMinArcmin"),
            PositionAngle = GetNearbyNullableDoubleProperty(item, "PositionAngle", "positionAngle"),
            MorphType = GetNearbyStringProperty(item, "MorphType", "morphType"),
            Popularity = GetNearbyNullableIntProperty(item, "Popularity", "popularity"),
            Notes = GetNearbyStringProperty(item, "Notes", "notes"),
            SimbadObjectType = string.IsNullOrWhiteSpace(baseType)
                ? null
                : new SimbadObjectTypeDto { BaseType = baseType }
        };
    }

    /// <summary>
    /// The PascalCase name wins when both names are present.
    /// </summary>
    private static bool TryGetNearbyProperty(JsonElement item, string pascal, string camel, out JsonElement property)
    {
        if (item.TryGetProperty(pascal, out property))
            return true;
        if (item.TryGetProperty(camel, out property))
            return true;

        // Reset to default so callers never see a stale element after a miss.
        property = default;
        return false;
    }

    /// <summary>
    /// A nested value that is not a JSON object, such as null, yields null. Non-string values
    /// inside the object are also ignored.
    /// </summary>
    private static string GetNearbyNestedStringProperty(JsonElement item, string pascal, string camel)
    {
        if (item.ValueKind != JsonValueKind.Object)
            return null;

        if (item.TryGetProperty(pascal, out var valuePascal) && valuePascal.ValueKind == JsonValueKind.String)
            return valuePascal.GetString();
        if (item.TryGetProperty(camel, out var valueCamel) && valueCamel.ValueKind == JsonValueKind.String)
            return valueCamel.GetString();

        return null;
    }

    /// <summary>
    /// Any missing, non-string or malformed id gives Guid.Empty.
    /// </summary>
    private static Guid GetNearbyGuidProperty(JsonElement item, string pascal, string camel)
    {
        return Guid.TryParse(GetNearbyStringProperty(item, pascal, camel), out var value) ? value : Guid.Empty;
    }

    /// <summary>
    /// Numbers and booleans come back as their raw JSON text, for example 42 becomes "42". Null,
    /// object and array values return nothing. A PascalCase property of the wrong kind does not
    /// stop the camelCase lookup.
    /// </summary>
    private static string GetNearbyStringProperty(JsonElement item, string pascal, string camel)
    {
        if (item.TryGetProperty(pascal, out var valuePascal))
        {
            if (valuePascal.ValueKind == JsonValueKind.String)
                return valuePascal.GetString();
            if (valuePascal.ValueKind == JsonValueKind.Number || valuePascal.ValueKind == JsonValueKind.True || valuePascal.ValueKind == JsonValueKind.False)
                return valuePascal.ToString();
        }

        if (item.TryGetProperty(camel, out var valueCamel))
        {
            if (valueCamel.ValueKind == JsonValueKind.String)
                return valueCamel.GetString();
            if (valueCamel.ValueKind == JsonValueKind.Number || valueCamel.ValueKind == JsonValueKind.True || valueCamel.ValueKind == JsonValueKind.False)
                return valueCamel.ToString();
        }

        return null;
    }

    /// <summary>
    /// Returns 0 when the value is missing or not numeric, so a true zero and an absent value look
    /// the same.
    /// </summary>
    private static double GetNearbyDoubleProperty(JsonElement item, string pascal, string camel)
    {
        if (item.TryGetProperty(pascal, out var valuePascal) && valuePascal.ValueKind == JsonValueKind.Number)
            return valuePascal.GetDouble();
        if (item.TryGetProperty(camel, out var valueCamel) && valueCamel.ValueKind == JsonValueKind.Number)
            return valueCamel.GetDouble();
        return 0;
    }

    /// <summary>
    /// An explicit JSON null under the PascalCase name returns null at once, without checking the
    /// camelCase name. Other non-number kinds fall through to the camelCase lookup.
    /// </summary>
    private static double? GetNearbyNullableDoubleProperty(JsonElement item, string pascal, string camel)
    {
        if (item.TryGetProperty(pascal, out var valuePascal))
        {
            if (valuePascal.ValueKind == JsonValueKind.Number)
                return valuePascal.GetDouble();
            if (valuePascal.ValueKind == JsonValueKind.Null)
                return null;
        }

        if (item.TryGetProperty(camel, out var valueCamel))
        {
            if (valueCamel.ValueKind == JsonValueKind.Number)
                return valueCamel.GetDouble();
            if (valueCamel.ValueKind == JsonValueKind.Null)
                return null;
        }

        return null;
    }

    /// <summary>
    /// GetInt32 throws for a fractional or out-of-range number such as 3.5. The exception reaches
    /// the catch in OnNearbyBatch and ends processing of that batch.
    /// </summary>
    private static int? GetNearbyNullableIntProperty(JsonElement item, string pascal, string camel)
    {
        if (item.TryGetProperty(pascal, out var valuePascal))
        {
            if (valuePascal.ValueKind == JsonValueKind.Number)
                return valuePascal.GetInt32();
            if (valuePascal.ValueKind == JsonValueKind.Null)
                return null;
        }

        if (item.TryGetProperty(camel, out var valueCamel))
        {
            if (valueCamel.ValueKind == JsonValueKind.Number)
                return valueCamel.GetInt32();
            if (valueCamel.ValueKind == JsonValueKind.Null)
                return null;
        }

        return null;
    }

    /// <summary>
    /// Read under one fixed name only. It defaults to 0 when the worker did not supply a distance.
    /// </summary>
    private static double GetNearbyDistanceProperty(JsonElement item)
    {
        if (item.TryGetProperty("_distanceDegrees", out var valuePrivate) && valuePrivate.ValueKind == JsonValueKind.Number)
            return valuePrivate.GetDouble();

        return 0;
    }

    private void NavigateToObject(Guid objectId)
    {
        NavigationManager.NavigateTo($"/object/{objectId}");
    }

    /// <summary>
    /// Scheduled targets go straight to the scheduler page. Other references first try to open the
    /// bookmark in the edit dialog. If that load fails or returns null, the method navigates to the
    /// linked object, and failing that to a coordinate URL.
    /// </summary>
    private async Task OpenNearbyUserReference(NearbyUserReferenceInfo item)
    {
        if (item.IsScheduledTarget)
        {
            NavigationManager.NavigateTo($"/scheduler/target/{item.Id}");
            return;
        }

        try
        {
            var fullBookmark = await TargetListItemService.GetTargetListItemByIdAsync(item.Id);
            if (fullBookmark != null)
            {
                selectedNearbyBookmarkForEdit = fullBookmark;
                isNearbyBookmarkDialogVisible = true;
                await InvokeAsync(StateHasChanged);
                return;
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to open nearby bookmark {BookmarkId} directly", item.Id);
        }

        if (item.DeepSkyObjectId.HasValue)
        {
            NavigateToObject(item.DeepSkyObjectId.Value);
            return;
        }

        // The invariant culture keeps "." as the decimal separator in the URL segment under any
        // locale. Example: 10.5 becomes "10.500000".
        var raString = item.RightAscensionDegrees.ToString("F6", System.Globalization.CultureInfo.InvariantCulture);
        var decString = item.DeclinationDegrees.ToString("F6", System.Globalization.CultureInfo.InvariantCulture);
        NavigationManager.NavigateTo($"/object/coordinates/{raString}/{decString}");
    }

    private void ShowMoreNearbyObjects()
    {
        // Only expands; nothing here sets the flag back to false.
        showAllNearbyObjects = true;
        StateHasChanged();
    }

    private void ShowMoreNearbyUserReferences()
    {
        showAllNearbyUserReferences = true;
        StateHasChanged();
    }

    /// <summary>
    /// Names are ordered by Priority. When collapsed, every name with a real catalog is shown, then
    /// at most 10 names with no catalog or with "Unknown". Example: 4 catalogued and 15
    /// uncatalogued names show 14 names, and GetHiddenNamesCount reports 5.
    /// </summary>
    private IEnumerable<ObjectNameDto> GetDisplayedNames()
    {
        if (alternativeNames == null)
            return Enumerable.Empty<ObjectNameDto>();

        var allNames = alternativeNames.OrderBy(n => n.Priority).ToList();
        
        if (showAllNames)
            return allNames;

        // Show only the first 10 names by default, but always include those with catalog information
        var namesWithCatalog = allNames.Where(n => !string.IsNullOrEmpty(n.Catalog) && !n.Catalog.Equals("Unknown", StringComparison.OrdinalIgnoreCase)).ToList();
        var namesWithoutCatalog = allNames.Where(n => string.IsNullOrEmpty(n.Catalog) || n.Catalog.Equals("Unknown", StringComparison.OrdinalIgnoreCase)).Take(10).ToList();
        
        // Catalogued names come before the rest, so the Priority order is kept only within each
        // group.
        return namesWithCatalog.Concat(namesWithoutCatalog);
    }

    private int GetHiddenNamesCount()
    {
        if (alternativeNames == null || showAllNames)
            return 0;

        // Counts only uncatalogued names, because catalogued names are never hidden. Math.Max
        // keeps the count at 0 when there are 10 or fewer.
        var totalNames = alternativeNames.Count(n => string.IsNullOrEmpty(n.Catalog) || n.Catalog.Equals("Unknown", StringComparison.OrdinalIgnoreCase));
        return Math.Max(0, totalNames - 10);
    }

    private void ToggleShowAllNames()
    {
        showAllNames = !showAllNames;
        StateHasChanged();
    }

    // Card visibility management methods
    private void ToggleCardSettings()
    {
        showCardSettings = !showCardSettings;
        StateHasChanged();
    }

    /// <summary>
    /// cardName must match a field name exactly. An unknown name changes nothing but still saves
    /// the settings and re-renders.
    /// </summary>
    private void ToggleCardVisibility(string cardName)
    {
        switch (cardName)
        {
            case "showImageCard":
                showImageCard = !showImageCard;
                break;
            case "showAlternativeNamesCard":
                showAlternativeNamesCard = !showAlternativeNamesCard;
                break;
            case "showCurrentPositionCard":
                showCurrentPositionCard = !showCurrentPositionCard;
                break;
            case "showAltitudeChartCard":
                showAltitudeChartCard = !showAltitudeChartCard;
                break;
            case "showSkyAtlasCard":
                showSkyAtlasCard = !showSkyAtlasCard;
                break;
            case "showNearbyObjectsCard":
                showNearbyObjectsCard = !showNearbyObjectsCard;
                break;
            case "showDetailsCard":
                showDetailsCard = !showDetailsCard;
                break;
            case "showImagingPossibilitiesCard":
                showImagingPossibilitiesCard = !showImagingPossibilitiesCard;
                break;
            case "showObservationNotesCard":
                showObservationNotesCard = !showObservationNotesCard;
                break;
        }

        SaveCardVisibilitySettings();
        StateHasChanged();
    }

    private void SaveCardVisibilitySettings()
    {
        // Shorthand members take the field names as JSON keys, and LoadCardVisibilitySettings
        // reads back those same keys.
        var settings = new
        {
            showImageCard,
            showAlternativeNamesCard,
            showCurrentPositionCard,
            showAltitudeChartCard,
            showSkyAtlasCard,
            showNearbyObjectsCard,
            showDetailsCard,
            showImagingPossibilitiesCard
        };

        // The save is started without awaiting, so the UI updates at once and any failure is not
        // seen here.
        _ = userPreferenceService.SetPreferenceAsync("dsoDetailCardSettings", JsonSerializer.Serialize(settings), true);
    }

    private async Task LoadCardVisibilitySettings()
    {
        try
        {
            // A missing or empty preference keeps the current field values.
            var savedSettings = await userPreferenceService.GetPreferenceAsync<string>("dsoDetailCardSettings");
            if (!string.IsNullOrEmpty(savedSettings))
            {
                var settings = JsonSerializer.Deserialize<JsonElement>(savedSettings);
                // Each key is optional, so a partial saved object only overrides the cards it
                // names.
                if (settings.TryGetProperty("showImageCard", out var showImage))
                    showImageCard = showImage.GetBoolean();
                if (settings.TryGetProperty("showAlternativeNamesCard", out var showNames))
                    showAlternativeNamesCard = showNames.GetBoolean();
                if (settings.TryGetProperty("showCurrentPositionCard", out var showPosition))
                    showCurrentPositionCard = showPosition.GetBoolean();
                if (settings.TryGetProperty("showAltitudeChartCard", out var showChart))
                    showAltitudeChartCard = showChart.GetBoolean();
                if (settings.TryGetProperty("showSkyAtlasCard", out var showAtlas))
                    showSkyAtlasCard = showAtlas.GetBoolean();
                if (settings.TryGetProperty("showNearbyObjectsCard", out var showNearby))
                    showNearbyObjectsCard = showNearby.GetBoolean();
                if (settings.TryGetProperty("showDetailsCard", out var showDetails))
                    showDetailsCard = showDetails.GetBoolean();
                if (settings.TryGetProperty("showImagingPossibilitiesCard", out var showImaging))
                    showImagingPossibilitiesCard = showImaging.GetBoolean();
            }
        }
        catch (Exception ex)
        {
            // A value that is not a boolean makes GetBoolean throw. Fields assigned before it keep
            // their new values, and only the message is logged.
            Logger.LogWarning("Failed to load card visibility settings: {Error}", ex.Message);
        }
    }

    // Column and ordering management methods

    /// <summary>
    /// Move a card to a new column
    /// </summary>
    private async Task MoveCardToColumn(string cardId, int newColumn)
    {
        // Layout state lives in PageCardLayoutService under DsoDetailPageId. A re-render follows
        // so the new order is drawn.
        await PageCardLayoutService.MoveCardToColumnAsync(DsoDetailPageId, cardId, newColumn);
        StateHasChanged();
    }

    /// <summary>
    /// Move a card up within its column
    /// </summary>
    private async Task MoveCardUp(string cardId)
    {
        await PageCardLayoutService.MoveCardUpAsync(DsoDetailPageId, cardId);
        StateHasChanged();
    }

    /// <summary>
    /// Move a card down within its column
    /// </summary>
    private async Task MoveCardDown(string cardId)
    {
        await PageCardLayoutService.MoveCardDownAsync(DsoDetailPageId, cardId);
        StateHasChanged();
    }

    /// <summary>
    /// Order of preference: the opposition date from the loaded detail, then a locally calculated
    /// date, then "Calculating..." while an object is loaded and the calculation is not marked
    /// done, and finally "N/A".
    /// </summary>
    private string GetOppositionDateDisplay()
    {
        if (deepSkyObjectDetail?.NextOppositionDate.HasValue == true)
        {
            return deepSkyObjectDetail.NextOppositionDate.Value.ToString("MMM dd, yyyy");
        }
        
        if (_calculatedOppositionDate.HasValue)
        {
            return _calculatedOppositionDate.Value.ToString("MMM dd, yyyy");
        }
        
        if (deepSkyObject != null && !_oppositionDateCalculated)
        {
            return "Calculating...";
        }
        
        return "N/A";
    }

    private string GetDetailBreadcrumbText()
    {
        // An explicit ObjectId takes priority over coordinates.
        if (!string.IsNullOrEmpty(ObjectId))
            return "Object Details";
        if (deepSkyObject != null)
            return $"RA {deepSkyObject.RightAscension / 15.0:F2}h, Dec {deepSkyObject.Declination:F2}°";
        if (RightAscension.HasValue && Declination.HasValue)
            return $"RA {RightAscension.Value / 15.0:F2}h, Dec {Declination.Value:F2}°";
        return "Details";
    }

    /// <summary>
    /// Returns the label for the parent breadcrumb based on navigation context.
    /// </summary>
    private string GetDetailParentBreadcrumbText()
    {
        // A navigation context takes priority over the plain navigation source.
        if (SessionData.NavigationContext != null)
        {
            return SessionData.NavigationContext.SourceTitle;
        }
        if (SessionData.NavigationSource?.Equals("skyatlas", StringComparison.OrdinalIgnoreCase) == true)
        {
            return "Sky Atlas";
        }
        return "Search";
    }

    /// <summary>
    /// Returns the URL for the parent breadcrumb based on navigation context.
    /// </summary>
    private string GetDetailParentBreadcrumbUrl()
    {
        // Uses the same order of checks as GetDetailParentBreadcrumbText, so the label and link
        // always describe the same parent page.
        if (SessionData.NavigationContext != null)
        {
            return SessionData.NavigationContext.SourceUrl;
        }
        if (SessionData.NavigationSource?.Equals("skyatlas", StringComparison.OrdinalIgnoreCase) == true)
        {
            return "/sky-atlas";
        }
        return "/objects-list";
    }

    private void ResetOppositionDateState()
    {
        _calculatedOppositionDate = null;
        // Counts as already calculated when the detail supplies a date, so "Calculating..." is not
        // shown for objects that need no calculation.
        _oppositionDateCalculated = deepSkyObjectDetail?.NextOppositionDate.HasValue == true;
    }

    /// <summary>
    /// Handles completion of chart data loading for the altitude chart component
    /// </summary>
    private void OnChartDataLoaded(bool success)
    {
        if (success)
        {
            Logger.LogInformation("Altitude chart data loaded successfully for DSO {DsoId}", deepSkyObject?.Id);
        }
        else
        {
            Logger.LogWarning("Failed to load altitude chart data for DSO {DsoId}", deepSkyObject?.Id);
        }
        // Re-renders on both success and failure so the chart area reflects the outcome.
        StateHasChanged();
    }

    /// <summary>
    /// Handles object selection from the sky atlas component
    /// Navigates to the selected object's detail page
    /// </summary>
    private async Task OnSkyAtlasObjectSelected(DeepSkyObjectDto selectedObject)
    {
        // Ignores a null selection and a click on the object already shown, so the page does not
        // navigate to itself.
        if (selectedObject != null && selectedObject.Id != deepSkyObject?.Id)
        {
            Logger.LogInformation("Sky atlas object selected: {ObjectName} ({ObjectId})", 
                selectedObject.GetDisplayNameWithMatchingName(), selectedObject.Id);
            
            // Navigate to the selected object's detail page
            NavigationManager.NavigateTo($"/object/{selectedObject.Id}");
        }
    }

    private async Task ResetLayout()
    {
        // The layout reference can still be null before the first render. The page re-renders in
        // either case.
        if (_genericDynamicLayout != null)
        {
            await _genericDynamicLayout.ResetLayout();
        }
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Compared case-insensitively, so a stored mode value in any casing still selects modern mode.
    /// </summary>
    private bool IsModernViewMode => string.Equals(_detailPresentationMode, DetailPresentationModeModern, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The mode is stored separately per platform, for example "dsoDetailPresentationMode.mobile",
    /// so mobile and desktop keep their own choice.
    /// </summary>
    private string PresentationModePreferenceKey => $"dsoDetailPresentationMode.{(_isMobilePlatform ? "mobile" : "desktop")}";
}
