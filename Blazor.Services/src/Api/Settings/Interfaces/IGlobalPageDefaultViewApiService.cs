using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings.Interfaces;

/// <summary>
/// Abstraction over the admin-managed global page default view configurations.
/// Lets consumers resolve a per-page fallback when the user has no personal saved view.
/// </summary>
public interface IGlobalPageDefaultViewApiService
{
    /// <summary>
    /// Null means no global default exists for this page and device type, and callers then keep
    /// their own fallback.
    /// </summary>
    Task<GlobalPageDefaultViewDto?> GetAsync(string pageId, string deviceType);
    Task<GlobalPageDefaultViewDto?> SetAsync(GlobalPageDefaultViewDto dto);
    /// <summary>
    /// The page id and device type together identify one stored default.
    /// </summary>
    Task<bool> DeleteAsync(string pageId, string deviceType);
}
