/*
 * Works out whether a scheduler configuration needs a newer plugin, then turns that into a verdict
 * for one client. EvaluateRequirement comes first: it flags weighted prioritization, or
 * HighestProgress in any of the three strategy slots. Its result goes to
 * EvaluateClientCompatibility, which compares the client's reported version with the minimum
 * through TryParseVersion. BuildFeatureSummary supplies the feature wording used in the warning
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Model.Enums;

namespace Shared.Services.Helper;

public static class SchedulerCompatibilityHelper
{
    public const string MinimumPluginVersion = "1.0.0.2";
    public const string MinimumAstroManagerVersion = "1.0.2";

    public static SchedulerCompatibilityRequirement EvaluateRequirement(
        PrioritizationMode? prioritizationMode,
        TargetSelectionStrategy primaryStrategy,
        TargetSelectionStrategy? secondaryStrategy,
        TargetSelectionStrategy? tertiaryStrategy)
    {
        var usesWeightedMode = prioritizationMode == PrioritizationMode.Weight;
        var usesHighestCompletionFirst =
            primaryStrategy == TargetSelectionStrategy.HighestProgress ||
            secondaryStrategy == TargetSelectionStrategy.HighestProgress ||
            tertiaryStrategy == TargetSelectionStrategy.HighestProgress;

        // With neither feature in use, the requirement carries no minimum versions, so
        // EvaluateClientCompatibility returns a plain supported result for it.
        if (!usesWeightedMode && !usesHighestCompletionFirst)
        {
            return new SchedulerCompatibilityRequirement(false, false, false, null, null);
        }

        return new SchedulerCompatibilityRequirement(
            true,
            usesWeightedMode,
            usesHighestCompletionFirst,
            MinimumPluginVersion,
            MinimumAstroManagerVersion);
    }

    public static SchedulerClientCompatibilityResult EvaluateClientCompatibility(
        SchedulerCompatibilityRequirement requirement,
        string? clientVersion,
        string? schedulerConfigurationName)
    {
        // A requirement with no modern features, or with a blank minimum, is supported whatever
        // the client reports.
        if (!requirement.RequiresModernPlugin ||
            string.IsNullOrWhiteSpace(requirement.MinimumPluginVersion))
        {
            return SchedulerClientCompatibilityResult.Supported(null);
        }

        var featureSummary = BuildFeatureSummary(requirement);
        var configLabel = string.IsNullOrWhiteSpace(schedulerConfigurationName)
            ? "The default scheduler configuration"
            : $"Default scheduler config '{schedulerConfigurationName}'";

        // A blank or unparseable client version gets its own "version unknown" result, kept apart
        // from the "too old" result further down.
        if (!TryParseVersion(clientVersion, out var actualVersion))
        {
            return new SchedulerClientCompatibilityResult(
                true,
                true,
                requirement.MinimumPluginVersion,
                "Scheduler plugin version unknown",
                $"{configLabel} requires N.I.N.A. Plugin {requirement.MinimumPluginVersion} or newer for {featureSummary}. This client did not report a plugin version, so support cannot be verified.");
        }

        if (!TryParseVersion(requirement.MinimumPluginVersion, out var requiredVersion) ||
            actualVersion >= requiredVersion)
        {
            return SchedulerClientCompatibilityResult.Supported(requirement.MinimumPluginVersion);
        }

        return new SchedulerClientCompatibilityResult(
            true,
            false,
            requirement.MinimumPluginVersion,
            $"Default scheduler config needs N.I.N.A. Plugin {requirement.MinimumPluginVersion}+",
            $"{configLabel} requires N.I.N.A. Plugin {requirement.MinimumPluginVersion} or newer for {featureSummary}. This client reports {actualVersion}, so older plugins may ignore these options or schedule differently.");
    }

    public static string BuildFeatureSummary(SchedulerCompatibilityRequirement requirement)
    {
        var features = new List<string>();
        if (requirement.UsesWeightedMode)
        {
            features.Add("Weighted Mode");
        }

        if (requirement.UsesHighestCompletionFirst)
        {
            features.Add("Highest Completion First");
        }

        // One feature gives its bare name; both flags give "Weighted Mode and Highest Completion
        // First". With none set, generic wording is used.
        return features.Count switch
        {
            0 => "modern scheduler features",
            1 => features[0],
            2 => $"{features[0]} and {features[1]}",
            _ => string.Join(", ", features),
        };
    }

    public static bool TryParseVersion(string? value, out Version version)
    {
        // Blank input returns false with the version left at 0.0.
        version = new Version(0, 0);
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var trimmed = value.Trim();
        // Version.TryParse needs two to four numeric components, so a lone "2" fails here and
        // reaches the fallback below.
        if (Version.TryParse(trimmed, out version))
        {
            return true;
        }

        var segments = trimmed
            .Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Take(4)
            .ToList();

        if (segments.Count == 0 || segments.Any(segment => !int.TryParse(segment, out _)))
        {
            return false;
        }

        while (segments.Count < 4)
        {
            segments.Add("0");
        }

        return Version.TryParse(string.Join(".", segments), out version);
    }
}
