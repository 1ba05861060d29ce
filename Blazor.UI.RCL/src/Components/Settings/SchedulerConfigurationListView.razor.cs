/*
 * Code-behind for a Blazor list of scheduler configurations. The parent passes in the list and a
 * loading flag, and the view sends the chosen configuration back through the edit, delete and copy
 * callbacks. The helper methods turn stored enum and string values into display text, using the
 * injected localizer for some labels and fixed English for others.
 */
using Blazor.UI.RCL.Components.Common;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;

namespace Blazor.UI.RCL.Components.Settings;

public partial class SchedulerConfigurationListView {
    [Inject]
    private IStringLocalizer<LocalizationResources.AppRes> localizer { get; set; }

    [Parameter]
    public List<SchedulerConfigurationDto> Configurations { get; set; } = new();

    [Parameter]
    public EventCallback<SchedulerConfigurationDto> OnEdit { get; set; }

    [Parameter]
    public EventCallback<SchedulerConfigurationDto> OnDelete { get; set; }

    [Parameter]
    public EventCallback<SchedulerConfigurationDto> OnCopy { get; set; }

    [Parameter]
    public bool IsLoading { get; set; }

    /// <summary>
    /// A null strategy, or any value not listed, shows as "-". HighestCompletionFirst returns a
    /// fixed English label rather than a localizer lookup.
    /// </summary>
    private string GetStrategyName(TargetSelectionStrategy? strategy) {
        return strategy switch {
            TargetSelectionStrategy.PriorityFirst => localizer["Strategy_PriorityFirst"],
            TargetSelectionStrategy.AltitudeFirst => localizer["Strategy_AltitudeFirst"],
            TargetSelectionStrategy.TimeFirst => localizer["Strategy_TimeFirst"],
            TargetSelectionStrategy.HighestTimeFirst => localizer["Strategy_HighestTimeFirst"],
            TargetSelectionStrategy.MoonAvoidanceFirst => localizer["Strategy_MoonAvoidanceFirst"],
            TargetSelectionStrategy.HighestCompletionFirst => "Highest Completion First",
            _ => "-"
        };
    }

    /// <summary>
    /// "Loop" is shown with the parallel label and "Complete" with the sequential one. Other
    /// strings are shown unchanged, and null becomes "-".
    /// </summary>
    private string GetPatternDisplayName(string pattern) {
        // Map stored values to localized display names
        return pattern switch {
            "Loop" => localizer["FilterPattern_Parallel"],
            "Batch" => localizer["FilterPattern_Batch"],
            "Complete" => localizer["FilterPattern_Sequential"],
            _ => pattern ?? "-"
        };
    }

    private PrioritizationMode GetPrioritizationMode(SchedulerConfigurationDto config) {
        // A null configuration or a null mode gives the enum's default value, which is its zero
        // member.
        return config?.PrioritizationMode ?? default;
    }

    private List<SchedulerWeightedCriterionDto> GetEnabledWeightedCriteria(
        SchedulerConfigurationDto config
    ) {
        // Criteria with a weight of zero or less are left out, and the rest are sorted by the
        // metric's enum order. A null configuration or a null list gives an empty list.
        return config?.WeightedCriteria?.Where(c => c.Weight > 0).OrderBy(c => c.Metric).ToList() ?? new();
    }

    private string GetWeightedCriterionSummary(SchedulerWeightedCriterionDto criterion) {
        // For example, Altitude with weight 3 gives "Altitude x3".
        return $"{GetMetricDisplayName(criterion.Metric)} x{criterion.Weight}";
    }

    /// <summary>
    /// Values not matched here fall back to the enum member's name.
    /// </summary>
    private string GetMetricDisplayName(SchedulerWeightedMetric metric) {
        return metric switch {
            SchedulerWeightedMetric.Priority => "Priority",
            SchedulerWeightedMetric.Altitude => "Altitude",
            SchedulerWeightedMetric.Observable => "Observable",
            SchedulerWeightedMetric.Remaining => "Remaining",
            SchedulerWeightedMetric.Moon => "Moon",
            SchedulerWeightedMetric.Completion => "Completion",
            _ => metric.ToString()
        };
    }
}
