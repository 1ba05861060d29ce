/*
 * Declares the injected services and mutable view state of a deep-sky-object detail component,
 * along with a handler that saves an edited nearby bookmark as a new target list item and a
 * clipboard helper. The copy handler relies on selectedNearbyBookmarkForEdit already being set. It
 * builds the copy through GetUpdatedNearbyBookmarkDeepSkyObject, and once the create call succeeds
 * it clears that selection and reloads the nearby references. Nested DTO-style classes carry
 * nearby catalogue objects, nearby user references and altitude/azimuth samples.
 */
using Blazor.Model.ViewModel;
using Blazor.Services.Api.Astronomy.Interfaces;
using Blazor.Services.Api.DSO.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Model;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Services.Astronomy;
using Shared.Services.Astronomy.Interfaces;

namespace Blazor.UI.RCL.Components.DeepSkyObjects;

public partial class DeepSkyObjectDetailCore : ApplicationComponentBase, IDisposable
{
    #region Dependency Injection

    [Inject] private IClipboardService ClipboardService { get; set; } = null!;
    [Inject] private IPlatformDetectionService PlatformDetectionService { get; set; } = null!;
    [Inject] private IGlobalPageDefaultViewApiService GlobalPageDefaultViewApiService { get; set; } = null!;
    [Inject] private IScheduledTargetApiService ScheduledTargetService { get; set; } = null!;
    [Inject] private ITargetListItemApiService TargetListItemService { get; set; } = null!;
    [Inject] private ITargetApiService TargetService { get; set; } = null!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private IPageCardLayoutService PageCardLayoutService { get; set; } = null!;
    [Inject] private ILogger<DeepSkyObjectDetailCore> Logger { get; set; } = null!;
    [Inject] private Blazor.Model.SessionData.SessionData SessionData { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IMoonAvoidanceProfileApiService MoonAvoidanceProfileApiService { get; set; } = null!;
    [Inject] private IImagingPossibilitiesExecutionService ImagingPossibilitiesExecutionService { get; set; } = null!;
    [Inject] private IAstronomyApiService AstronomyApiService { get; set; } = null!;
    [Inject] private IAstronomyService AstronomyService { get; set; } = null!;
    /// <summary>
    /// Unlike the other injected properties, this one is declared nullable and has no
    /// null-forgiving initialiser, so code that uses it should check it for null.
    /// </summary>
    [Inject] private UserPreferenceService? userPreferenceService { get; set; }
    [Inject] private IDeepSkyObjectSearchApiService DSOSearchService { get; set; } = null!;
    [Inject] private IDeepSkyObjectApiService DeepSkyObjectService { get; set; } = null!;
    [Inject] IStringLocalizer<AppRes> localizer { get; set; } = null!;

    #endregion

    #region Fields

    /// <summary>
    /// Starts true, so the component begins in its loading state until something clears this flag.
    /// </summary>
    private bool isLoading = true;
    private DateTime lastUpdateTime = DateTime.Now;
    private List<NearbyObjectInfo> nearbyObjects = new();
    private readonly HashSet<Guid> _nearbyObjectIds = new();
    private List<NearbyUserReferenceInfo> nearbyUserReferences = new();

    // Card visibility flags
    private bool showImageCard = true;
    /// <summary>
    /// Every card flag defaults to true, which means all cards are visible until a layout or
    /// preference changes them.
    /// </summary>
    private bool showAlternativeNamesCard = true;
    private bool showCurrentPositionCard = true;
    private bool showAltitudeChartCard = true;
    private bool showSkyAtlasCard = true;
    private bool showNearbyObjectsCard = true;
    private bool showDetailsCard = true;
    private bool showImagingPossibilitiesCard = true;

    private bool _showLayoutSection = true;
    private bool _isLayoutLocked = true;
    /// <summary>
    /// Plain string mode keys; the defaults are "classic" presentation and the "overview"
    /// workspace.
    /// </summary>
    private string _detailPresentationMode = "classic";
    private string _modernWorkspace = "overview";
    /// <summary>
    /// Initialised to a fresh GUID string, so each component instance starts with its own unique
    /// key value.
    /// </summary>
    private string _presentationRenderKey = Guid.NewGuid().ToString();

    // Card layout service integration
    private List<CardDefinition> _cardDefinitions = new();
    private Dictionary<string, RenderFragment> _cardContents = new();
    private List<CustomView> _customViews = new();
    private string _newViewName = string.Empty;
    private string _saveViewError = string.Empty;

    // V2 equipment-filter-centric moon avoidance
    private List<UserFilterMoonAvoidanceAssignmentDto> _moonAvoidanceAssignmentsV2 = new();

    #endregion

    /// <summary>
    /// The request's TargetListId, ObservatoryIds and EquipmentIds are assigned after DeepCopy, so
    /// the copy takes the request's values for these fields whatever DeepCopy did with them.
    /// </summary>
    private async Task HandleNearbyBookmarkCreateCopy(UpdateTargetListItemRequest request)
    {
        // With no bookmark selected there is nothing to copy, so the request is ignored without
        // any error.
        if (selectedNearbyBookmarkForEdit is null)
        {
            return;
        }

        try
        {
            // The DSO comes from GetUpdatedNearbyBookmarkDeepSkyObject, so the copy keeps the full
            // DSO object when the request still points at the original object.
            var copiedBookmark = selectedNearbyBookmarkForEdit.DeepCopy(
                request,
                deepSkyObject: GetUpdatedNearbyBookmarkDeepSkyObject(request.DeepSkyObjectId));
            copiedBookmark.TargetListId = request.TargetListId;
            copiedBookmark.ObservatoryIds = request.ObservatoryIds;
            copiedBookmark.EquipmentIds = request.EquipmentIds;
            await TargetListItemService.CreateTargetListItemAsync(copiedBookmark);
            // The selection is cleared and the list is reloaded only after the create succeeds. If
            // the create throws, the exception is logged and the bookmark stays selected.
            selectedNearbyBookmarkForEdit = null;
            await LoadNearbyUserReferences();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to create copy of nearby bookmark {BookmarkId}", request.Id);
        }
    }

    /// <summary>
    /// Chooses the DSO to attach to a bookmark copy. A null id gives null. An id matching the
    /// selected bookmark's current DSO gives back that full object. Any other id, for example when
    /// the request switches from object A to object B, gives a new DTO that carries only B's Id.
    /// </summary>
    private DeepSkyObjectDto? GetUpdatedNearbyBookmarkDeepSkyObject(Guid? dsoId)
    {
        if (dsoId is null)
        {
            return null;
        }

        if (selectedNearbyBookmarkForEdit?.DeepSkyObject?.Id == dsoId.Value)
        {
            return selectedNearbyBookmarkForEdit.DeepSkyObject;
        }

        return new DeepSkyObjectDto { Id = dsoId.Value };
    }

    #region Private Methods

    /// <summary>
    /// Tries the clipboard service first. If that throws, it falls back to a JavaScript prompt
    /// showing the text so the user can copy it by hand. Any failure in the fallback is swallowed,
    /// so this method never throws.
    /// </summary>
    private async Task CopyToClipboard(string text)
    {
        try
        {
            await ClipboardService.SetTextAsync(text);
        }
        catch
        {
            // Final fallback - prompt user to copy manually
            try
            {
                await JSRuntime.InvokeVoidAsync("prompt", "Copy this text:", text);
            }
            catch
            {
                // Give up - clipboard operations aren't critical for functionality
            }
        }
    }

    #endregion

    #region Helper Classes

    /// <summary>
    /// One sample of a target's sky position at a given time, with altitude and azimuth stored as
    /// doubles.
    /// </summary>
    private class AltAzDataPoint
    {
        public DateTime Time { get; set; }
        public double Altitude { get; set; }
        public double Azimuth { get; set; }
    }

    /// <summary>
    /// A nearby catalogue object, its optional image data, and its angular separation in degrees.
    /// </summary>
    public class NearbyObjectInfo
    {
        public DeepSkyObjectDto Object { get; set; } = new();
        public DeepSkyObjectImageDto? ImageData { get; set; }
        public double DistanceDegrees { get; set; }
    }

    /// <summary>
    /// A user's own nearby entry, either a scheduled target (IsScheduledTarget) or a target list
    /// item. It carries display text, a badge and its coordinates in degrees. TargetListId and
    /// DeepSkyObjectId are nullable, so callers must handle entries that have neither value.
    /// </summary>
    public class NearbyUserReferenceInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public double DistanceDegrees { get; set; }
        public string BadgeText { get; set; } = string.Empty;
        public string BadgeCssClass { get; set; } = string.Empty;
        public string SecondaryText { get; set; } = string.Empty;
        public bool IsScheduledTarget { get; set; }
        public Guid? TargetListId { get; set; }
        public Guid? DeepSkyObjectId { get; set; }
        public double RightAscensionDegrees { get; set; }
        public double DeclinationDegrees { get; set; }
    }

    #endregion
}
