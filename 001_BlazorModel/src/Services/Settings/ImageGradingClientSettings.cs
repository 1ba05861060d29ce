using Shared.Model.DTO.Settings;
using Shared.Model.Services;

namespace Blazor.Model.Services.Settings;

/// <summary>
/// The image-grading criteria sets the user keeps in settings, read from one or more setting keys.
/// </summary>
public static class ImageGradingClientSettings
{
    /// <summary>
    /// Reads every key and joins the sets found; a set stored under more than one key counts once
    /// (the first key holding it wins).
    /// </summary>
    public static async Task<ResolvedImageGradingSettings> LoadResolvedAsync(SettingsClient settingsClient, IEnumerable<string> settingsKeys)
    {
        var sets = new List<ImageGradingCriteriaSetDto>();
        foreach (var key in settingsKeys)
        {
            var stored = await settingsClient.GetValueAsync<List<ImageGradingCriteriaSetDto>>(key);
            if (stored is null)
            {
                continue;
            }

            sets.AddRange(stored.Where(set => sets.All(existing => existing.Id != set.Id)));
        }

        return new ResolvedImageGradingSettings { Sets = sets };
    }
}

public class ResolvedImageGradingSettings
{
    public List<ImageGradingCriteriaSetDto> Sets { get; set; } = [];
}
