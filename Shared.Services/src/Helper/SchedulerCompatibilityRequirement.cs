/*
 * Holds scheduler mode flags plus minimum plugin and manager version strings.
 */
namespace Shared.Services.Helper;

/// <summary>
/// Record semantics make two instances equal when all five values match.
/// </summary>
public sealed record SchedulerCompatibilityRequirement(
    bool RequiresModernPlugin,
    bool UsesWeightedMode,
    bool UsesHighestCompletionFirst,
    string MinimumPluginVersion,
    string MinimumAstroManagerVersion);
