namespace Shared.Services.Helper;

/// <summary>
/// Describes whether a scheduler client version contains deferred aggressive-mode features.
/// </summary>
/// <param name="RequiresWarning">True when no version could be read or the version is below the planning-request floor.</param>
/// <param name="IsVersionUnknown">True when no scheduler client version could be read from the payload.</param>
/// <param name="MinimumPluginVersion">Lowest recognized version that supports the deferred-aggressive contract.</param>
/// <param name="Summary">Short warning headline suitable for UI banners.</param>
/// <param name="Details">Detailed explanation for logs and expanded warning content.</param>
public sealed record SchedulerClientCompatibilityResult(
    bool RequiresWarning,
    bool IsVersionUnknown,
    string MinimumPluginVersion,
    string Summary,
    string Details)
{
    /// <summary>
    /// Creates a supported compatibility result for a recognized scheduler client version.
    /// </summary>
    /// <param name="minimumPluginVersion">Version formatted for display, when known.</param>
    public static SchedulerClientCompatibilityResult Supported(string minimumPluginVersion = null) =>
        new(false, false, minimumPluginVersion, null, null);
}
