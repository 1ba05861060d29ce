using Blazor.Services.Api.Settings;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Persisted SkyAtlas UI settings
/// </summary>
public class SkyAtlasSettings
{
    /// <summary>
    /// Whether the coordinate grid overlay is shown
    /// </summary>
    public bool ShowGrid { get; set; } = false;

    /// <summary>
    /// Whether the constellations overlay is shown
    /// </summary>
    public bool ShowConstellations { get; set; } = false;

    /// <summary>
    /// Last camera RA center in decimal degrees
    /// </summary>
    public double CenterRa { get; set; } = 0;

    /// <summary>
    /// Last camera Dec center in decimal degrees
    /// </summary>
    public double CenterDec { get; set; } = 0;

    /// <summary>
    /// Last field of view (degrees)
    /// </summary>
    public double CurrentFovDegrees { get; set; } = 3.0;

    /// <summary>
    /// Currently selected survey
    /// </summary>
    public string SelectedSurvey { get; set; } = "https://alasky.cds.unistra.fr/DSS/DSSColor";

    /// <summary>
    /// Label position setting
    /// </summary>
    public string LabelPosition { get; set; } = "center";

    /// <summary>
    /// Whether the reticle is shown
    /// </summary>
    public bool ShowReticle { get; set; } = true;

    /// <summary>
    /// Whether markers are shown
    /// </summary>
    public bool ShowMarkers { get; set; } = true;

    /// <summary>
    /// Whether marker labels are shown
    /// </summary>
    public bool ShowMarkerLabels { get; set; } = true;

    /// <summary>
    /// Whether automatic nearby targets/objects loading is enabled while navigating
    /// </summary>
    public bool AutoNearbyEnabled { get; set; } = true;

    /// <summary>
    /// Whether the Moon overlay is shown
    /// </summary>
    public bool ShowMoonOverlay { get; set; } = true;

    /// <summary>
    /// Whether the custom horizon overlay is shown
    /// </summary>
    public bool ShowHorizonOverlay { get; set; } = true;

    /// <summary>
    /// Whether the main filter UI is collapsed inside SkyAtlas
    /// </summary>
    public bool HideFilterInSkyAtlas { get; set; } = true;

    /// <summary>
    /// Selected date/time for the sky view (universal, used for ShowAllObjects sync)
    /// </summary>
    public DateTime SelectedDateTime { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Desktop width of the right SkyAtlas side panel in rem.
    /// </summary>
    public double DesktopSidePanelWidthRem { get; set; } = 32;
}

/// <summary>
/// Information about an image layer displayed in SkyAtlas
/// </summary>
public class ImageLayerInfo
{
    /// <summary>
    /// Unique identifier for the layer (file path or URL hash)
    /// </summary>
    public string Id { get; set; } = "";

    /// <summary>
    /// Display name of the layer
    /// </summary>
    public string Name { get; set; } = "";

    /// <summary>
    /// URL or path to the image
    /// </summary>
    public string Url { get; set; } = "";

    /// <summary>
    /// Right ascension of the image center in degrees
    /// </summary>
    public double Ra { get; set; }

    /// <summary>
    /// Declination of the image center in degrees
    /// </summary>
    public double Dec { get; set; }

    /// <summary>
    /// Width of the image in pixels
    /// </summary>
    public double Width { get; set; }

    /// <summary>
    /// Height of the image in pixels
    /// </summary>
    public double Height { get; set; }

    /// <summary>
    /// Pixel scale in arcseconds per pixel
    /// </summary>
    public double PixelScale { get; set; }

    /// <summary>
    /// Rotation angle in degrees
    /// </summary>
    public double Rotation { get; set; }

    /// <summary>
    /// Whether the layer is currently visible
    /// </summary>
    public bool IsVisible { get; set; } = true;

    /// <summary>
    /// Opacity of the layer (0-1)
    /// </summary>
    public double Opacity { get; set; }
}

/// <summary>
/// Service for SkyAtlas settings persistence
/// </summary>
public class SkyAtlasService(UserPreferenceService userPreferenceService) : ISkyAtlasService
{
    private const string SkyAtlasSettingsKey = "skyatlas-settings";
    /// <summary>
    /// This key is not used by any method shown here.
    /// </summary>
    private const string FovOverlaysKey = "skyatlas-fov-overlays";

    /// <summary>
    /// Load SkyAtlas settings from database (async)
    /// </summary>
    public async Task<SkyAtlasSettings?> LoadSkyAtlasSettingsAsync()
    {
        try
        {
            // A missing preference yields null rather than a default SkyAtlasSettings, so callers
            // must apply their own defaults.
            var settings = await userPreferenceService.GetPreferenceAsync(SkyAtlasSettingsKey, (SkyAtlasSettings?)null);
            
            // Migrate old survey names to correct format
            if (settings != null && !string.IsNullOrEmpty(settings.SelectedSurvey))
            {
                // Stored values are rewritten on every load but not saved back, so old formats
                // stay in storage until the next save.
                settings.SelectedSurvey = NormalizeSurveyName(settings.SelectedSurvey);
            }
            
            return settings;
        }
        catch (Exception ex)
        {
            // Any failure, including deserialization, is logged and reported as no settings, so
            // callers cannot tell a failure from a missing preference.
            Console.WriteLine($"Error loading SkyAtlas settings: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Normalize survey names to the correct format for hips2fits
    /// </summary>
    private static string NormalizeSurveyName(string surveyName)
    {
        // Empty input maps to the same DSS survey URL that SkyAtlasSettings uses as its default.
        if (string.IsNullOrEmpty(surveyName))
            return "https://alasky.cds.unistra.fr/DSS/DSSColor";

        // Already in CDS/ format - keep as-is
        if (surveyName.StartsWith("CDS/", StringComparison.OrdinalIgnoreCase))
            return surveyName;

        // Full URLs fall back to the default DSS survey
        if (surveyName.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            // Any https URL, including the default itself, is returned as the default DSS URL, so
            // a custom survey URL is never kept on load.
            return "https://alasky.cds.unistra.fr/DSS/DSSColor";
        }

        // Old survey ID format - convert to new CDS/ prefix format
        if (surveyName.StartsWith("P/", StringComparison.OrdinalIgnoreCase))
            return "CDS/" + surveyName;

        // Names matching none of the known prefixes pass through unchanged.
        return surveyName;
    }

    /// <summary>
    /// Save SkyAtlas settings to database (async)
    /// </summary>
    public async Task SaveSkyAtlasSettingsAsync(SkyAtlasSettings settings)
    {
        try
        {
            // Save failures are only logged; the caller gets no signal that the settings were not
            // stored.
            await userPreferenceService.SetPreferenceAsync(SkyAtlasSettingsKey, settings, true);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error saving SkyAtlas settings: {ex.Message}");
        }
    }
}
