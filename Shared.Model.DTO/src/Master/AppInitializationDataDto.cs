using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.Users;

namespace Shared.Model.DTO.Master;

/// <summary>
/// Application startup data consolidating user context and reference data catalogs.
/// </summary>
/// <remarks>
/// Provides all data required to initialize a session including current user identity,
/// DSO catalogs, astronomical reference data (object types, constellations),
/// equipment profiles, observatory definitions, working directories, and UI preferences in a single payload.
/// Eliminates multiple round-trips during critical startup phase.
/// Distinct from UserBaseDTO (user identity only) by providing complete
/// application environment context including equipment, observatory, and preference data.
/// </remarks>
public class AppInitializationDataDto
{
    /// <summary>
    /// User identity and permission data.
    /// </summary>
    /// <remarks>
    /// <para><strong>Populated on app startup.</strong> Server sends user profile with permissions 
    /// and usage data. Client uses for authorization decisions and quota enforcement.</para>
    /// </remarks>
    public UserBaseDTO UserBaseData { get; set; } = new UserBaseDTO();

    /// <summary>
    /// List of available DSO catalogs.
    /// </summary>
    /// <remarks>
    /// <para><strong>Populated on app startup.</strong> Server sends list of installed catalogs
    /// (e.g., Messier, NGC, IC, Caldwell).</para>
    /// </remarks>
    public List<string> DSOCatalogs { get; set; } = new List<string>();

    /// <summary>
    /// List of constellations with display names.
    /// </summary>
    /// <remarks>
    /// <para><strong>Populated on app startup.</strong> Server sends constellation list for
    /// search autocomplete and filtering in Planner.</para>
    /// </remarks>
    public List<ConstellationDisplayDto> DSOConstellationsDisplay { get; set; } = new List<ConstellationDisplayDto>();

    /// <summary>
    /// List of object types with display names.
    /// </summary>
    /// <remarks>
    /// <para><strong>Populated on app startup.</strong> Server sends full object type list for
    /// reference data and reporting.</para>
    /// </remarks>
    public List<ObjectTypeDisplayDto> DSOObjectTypesAll { get; set; } = new List<ObjectTypeDisplayDto>();

    /// <summary>
    /// List of base object types (subset of DSOObjectTypesAll).
    /// </summary>
    /// <remarks>
    /// <para><strong>Populated on app startup.</strong> Server sends only primary object types
    /// for Planner filter dropdown.</para>
    /// </remarks>
    public List<ObjectTypeDisplayDto> DSOObjectTypesBaseOnly { get; set; } = new List<ObjectTypeDisplayDto>();

    /// <summary>
    /// List of all constellations in the sky.
    /// </summary>
    /// <remarks>
    /// <para><strong>Populated on app startup.</strong> Server sends full constellation dataset
    /// with coordinates and metadata.</para>
    /// </remarks>
    public List<ConstellationDto> Constellations { get; set; } = new List<ConstellationDto>();

    /// <summary>
    /// List of target types (e.g., "Galaxy", "Emission Nebula", "Star Cluster").
    /// </summary>
    /// <remarks>
    /// <para><strong>Populated on app startup.</strong> Server sends all target types for
    /// planner categorization and UI dropdowns.</para>
    /// </remarks>
    public List<TargetTypeDto> TargetTypes { get; set; } = new List<TargetTypeDto>();

    /// <summary>
    /// List of path placeholders for dynamic path resolution.
    /// </summary>
    /// <remarks>
    /// <para><strong>Populated on app startup.</strong> Server sends placeholders like "{WorkingDirectory}",
    /// "{UserHome}" for safe path resolution in user settings.</para>
    /// </remarks>
    public List<PathPlaceholderDto> Placeholders { get; set; } = new List<PathPlaceholderDto>();

    /// <summary>
    /// List of equipment profiles (cameras, telescopes, filters).
    /// </summary>
    /// <remarks>
    /// <para><strong>Populated on app startup.</strong> Server sends user's configured equipment
    /// for Planner scheduling and Scheduler generation.</para>
    /// </remarks>
    public List<EquipmentDto> Equipments { get; set; } = new List<EquipmentDto>();

    /// <summary>
    /// List of observatory locations.
    /// </summary>
    /// <remarks>
    /// <para><strong>Populated on app startup.</strong> Server sends observatory data for
    /// location picker and horizon calculations.</para>
    /// </remarks>
    public List<ObservatoryDto> Observatories { get; set; } = new List<ObservatoryDto>();

    /// <summary>
    /// List of user working directories for imaging output and workspace.
    /// </summary>
    /// <remarks>
    /// <para><strong>Populated on app startup.</strong> Server sends user's working directories
    /// for scheduler output and file browsing.</para>
    /// </remarks>
    public List<WorkingDirectoryDto> WorkingDirectories { get; set; } = new List<WorkingDirectoryDto>();

    /// <summary>
    /// List of user preferences (key-value pairs).
    /// </summary>
    /// <remarks>
    /// <para><strong>Populated on app startup.</strong> Server sends all user settings for
    /// UI state restoration (language, theme, last-used paths).</para>
    /// </remarks>
    public List<UserKeyStorageDTO> UserPreferences { get; set; } = new List<UserKeyStorageDTO>();
}
