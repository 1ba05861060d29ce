using Shared.Model.DTO.Settings;
using Shared.Model.Services;

namespace Blazor.Model.Services.Settings;

/// <summary>
/// The image-grading criteria sets the user keeps, as the settings page keeps them.
/// </summary>
public static class ImageGradingClientSettings
{
    /// <summary>
    /// Reads the criteria sets kept at api/imagegradingcriteriasets; a set listed more than once counts once.
    /// </summary>
    public static async Task<ResolvedImageGradingSettings> LoadResolvedAsync(SettingsClient settingsClient, IEnumerable<string> settingsKeys)
    {
        var sets = (await settingsClient.GetRouteAsync<List<ImageGradingCriteriaSetDto>>("api/imagegradingcriteriasets") ?? []).DistinctBy(set => set.Id).ToList();
        return new ResolvedImageGradingSettings { Sets = sets };
    }
}

public class ResolvedImageGradingSettings
{
    public List<ImageGradingCriteriaSetDto> Sets { get; set; } = [];
}
