/*
 * Declares the moon avoidance profile contract in four groups: profile create, read, update and
 * delete with system defaults, calculations that each take a request DTO and may return null,
 * per-filter profile mappings keyed by filter name, and initialization of system or user defaults.
 * Filter assignments exist in two shapes, the profile DTO list and a V2 assignment DTO list, with
 * paired get and set calls for each.
 */
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings.Interfaces;

public interface IMoonAvoidanceProfileApiService
{
    Task<IEnumerable<MoonAvoidanceProfileDto>> GetAllProfilesAsync();
    Task<IEnumerable<MoonAvoidanceProfileDto>> GetSystemDefaultProfilesAsync();
    Task<MoonAvoidanceProfileDto?> GetProfileByIdAsync(Guid id);
    Task<MoonAvoidanceProfileDto> CreateProfileAsync(MoonAvoidanceProfileDto profileDto);
    Task<MoonAvoidanceProfileDto?> UpdateProfileAsync(Guid id, MoonAvoidanceProfileDto profileDto);
    Task<bool> DeleteProfileAsync(Guid id);

    // Calculation methods
    Task<MoonAvoidanceCalculationResponseDto?> CalculateAvoidanceDistanceAsync(MoonAvoidanceCalculationRequestDto request);
    Task<MoonAvoidancePhaseTableResponseDto?> GetPhaseTableAsync(MoonAvoidancePhaseTableRequestDto request);
    Task<MoonAvoidanceObservabilityResponseDto?> CheckObservabilityAsync(MoonAvoidanceObservabilityRequestDto request);

    // User filter mapping methods
    Task<UserFilterProfileMappingsResponseDto?> GetUserFilterMappingsAsync();
    Task<MoonAvoidanceProfileDto?> GetProfileForFilterAsync(string filterName);
    Task<UserFilterMoonAvoidanceProfileDto?> SetProfileForFilterAsync(string filterName, Guid profileId);
    Task<bool> RemoveProfileForFilterAsync(string filterName);
    Task<List<UserFilterMoonAvoidanceProfileDto>> GetUserFilterAssignmentsAsync();
    Task<List<UserFilterMoonAvoidanceAssignmentDto>> GetUserFilterAssignmentsV2Async();
    Task<bool> SetUserFilterAssignmentsAsync(List<UserFilterMoonAvoidanceProfileDto> assignments);
    /// <summary>
    /// The V2 setter returns the saved assignment list or null, whereas the older setter only
    /// reports success as a bool.
    /// </summary>
    Task<List<UserFilterMoonAvoidanceAssignmentDto>?> SetUserFilterAssignmentsV2Async(List<UserFilterMoonAvoidanceAssignmentDto> assignments);

    // Initialization methods
    Task<int> InitializeSystemDefaultsAsync();
    Task<int> InitializeUserDefaultsAsync();
}
