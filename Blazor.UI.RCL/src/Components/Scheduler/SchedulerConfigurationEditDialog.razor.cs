/*
 * Drives a dialog for creating or editing a scheduler configuration. `Open` prepares a working
 * copy: defaults or the caller's object for a new one, a copy for an existing one. For an existing
 * configuration it also starts a background load of the collaboration-target exclusion flag.
 * `SaveConfig` sends either a create or an update, then stores that flag under the id the service
 * returns, hides the dialog and raises `OnSaved`. `_editingConfig`, `_isEditing` and
 * `_excludeCollaborationTargets` are the state shared between these steps, so `Open` must run
 * before a save does anything.
 */
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.Common;
using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class SchedulerConfigurationEditDialog : ApplicationComponentBase
{
    [Inject]
    private ILogger<SchedulerConfigurationEditDialog> Logger { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    [Inject]
    private ISchedulerConfigurationApiService ConfigService { get; set; } = null!;

    [Parameter]
    public EventCallback OnSaved { get; set; }

    private bool _isVisible;
    private bool _saving;
    private bool _isEditing;
    private string? _errorMessage;
    private SchedulerConfigurationDto? _editingConfig;
    private bool _excludeCollaborationTargets;

    /// <summary>
    /// True while a save is running or when the name is empty or whitespace. With no working config
    /// the name reads as null, which also disables saving.
    /// </summary>
    private bool _isSaveDisabled => _saving || string.IsNullOrWhiteSpace(_editingConfig?.Name);

    private List<StrategyOption> _strategyOptions = new();
    private List<StrategyOption> _optionalStrategyOptions = new();
    private List<BehaviorOption> _goalCompletionBehaviorOptions = new();
    private List<FilterPatternOption> _filterPatterns = new();

    /// <summary>
    /// Replaces the whole working object with the instance passed in and re-renders, so the save
    /// button state follows the new name.
    /// </summary>
    private void OnConfigChanged(SchedulerConfigurationDto config)
    {
        Logger.LogDebug("OnConfigChanged called, Name={Name}", config?.Name);
        _editingConfig = config;
        StateHasChanged();
    }

    /// <summary>
    /// The dropdown lists are built once, using the localizer as it resolves at initialization.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeDropdownOptions();
    }

    private void InitializeDropdownOptions()
    {
        _strategyOptions = new List<StrategyOption>
        {
            new() { Value = TargetSelectionStrategy.PriorityFirst, DisplayName = localizer["Strategy_PriorityFirst"] },
            new() { Value = TargetSelectionStrategy.AltitudeFirst, DisplayName = localizer["Strategy_AltitudeFirst"] },
            new() { Value = TargetSelectionStrategy.TimeFirst, DisplayName = localizer["Strategy_TimeFirst"] },
            new() { Value = TargetSelectionStrategy.HighestTimeFirst, DisplayName = localizer["Strategy_HighestTimeFirst"] },
            new() { Value = TargetSelectionStrategy.MoonAvoidanceFirst, DisplayName = localizer["Strategy_MoonAvoidanceFirst"] },
            new() { Value = TargetSelectionStrategy.HighestCompletionFirst, DisplayName = "Highest Completion First" }
        };

        // The optional list begins with a null-valued "None" entry so an optional strategy can be
        // left unset. The remaining entries are the same option instances held in
        // `_strategyOptions`.
        _optionalStrategyOptions = new List<StrategyOption>
        {
            new() { Value = null, DisplayName = localizer["None"] }
        };
        _optionalStrategyOptions.AddRange(_strategyOptions);

        _goalCompletionBehaviorOptions = new List<BehaviorOption>
        {
            new() { Value = GoalCompletionBehavior.Stop, DisplayName = localizer["Behavior_Stop"] },
            new() { Value = GoalCompletionBehavior.LowerPriority, DisplayName = localizer["Behavior_LowerPriority"] },
            new() { Value = GoalCompletionBehavior.Continue, DisplayName = localizer["Behavior_Continue"] }
        };

        // The stored values are not the label keys: "Loop" shows the Parallel label and "Complete"
        // shows the Sequential label. These strings are what `FilterShootingPattern` holds, and a
        // new configuration defaults to "Loop".
        _filterPatterns = new List<FilterPatternOption>
        {
            new() { Value = "Loop", DisplayName = localizer["FilterPattern_Parallel"] },
            new() { Value = "Batch", DisplayName = localizer["FilterPattern_Batch"] },
            new() { Value = "Complete", DisplayName = localizer["FilterPattern_Sequential"] }
        };
    }

    public void Open(SchedulerConfigurationDto? config)
    {
        _errorMessage = null;

        // A null config or one whose Id is `Guid.Empty` counts as new. Only null gets a fresh
        // default object. A passed object with an empty Id is used as-is, so edits change the
        // caller's instance directly. The defaults span from today to the same day next month, for
        // example a start on the 10th ends on the 10th of the following month.
        if (config == null || config.Id == Guid.Empty)
        {
            _editingConfig = config ?? new SchedulerConfigurationDto
            {
                Name = "",
                Description = "",
                StartDate = DateTime.Today,
                EndDate = DateTime.Today.AddMonths(1),
                PrimaryStrategy = TargetSelectionStrategy.PriorityFirst,
                PrioritizationMode = PrioritizationMode.WeightedCriteria,
                FilterShootingPattern = "Loop",
                FilterBatchSize = 20,
                GoalCompletionBehavior = "Stop",
                LowerPriorityTo = 90,
                ImagingEfficiencyPercent = 75.0,
                MinAltitudeDegrees = 30,
                UseMoonAvoidance = true,
                MinSessionDurationMinutes = 30,
                IsDefault = false
            };
            _isEditing = false;
            _excludeCollaborationTargets = false;
        }
        else
        {
            // An existing configuration is copied field by field. The weighted criteria are
            // rebuilt as new objects and the filter lists are copied with `ToList`, so dialog
            // edits do not alter the caller's object or its collections.
            _editingConfig = new SchedulerConfigurationDto
            {
                Id = config.Id,
                UserId = config.UserId,
                Name = config.Name,
                Description = config.Description,
                StartDate = config.StartDate,
                EndDate = config.EndDate,
                PrimaryStrategy = config.PrimaryStrategy,
                SecondaryStrategy = config.SecondaryStrategy,
                TertiaryStrategy = config.TertiaryStrategy,
                PrioritizationMode = config.PrioritizationMode,
                WeightedCriteria = config.WeightedCriteria?.Select(c => new SchedulerWeightedCriterionDto
                {
                    Metric = c.Metric,
                    Weight = c.Weight,
                    PreferHigherValues = c.PreferHigherValues,
                    ZeroScoreThreshold = c.ZeroScoreThreshold,
                    FullScoreThreshold = c.FullScoreThreshold
                }).ToList(),
                ObjectTypeFilter = config.ObjectTypeFilter.ToList(),
                FilterPriority = config.FilterPriority.ToList(),
                FilterShootingPattern = config.FilterShootingPattern,
                FilterBatchSize = config.FilterBatchSize,
                MaxHoursPerTargetPerNight = config.MaxHoursPerTargetPerNight,
                MaxTotalHoursPerTarget = config.MaxTotalHoursPerTarget,
                GoalCompletionBehavior = config.GoalCompletionBehavior,
                LowerPriorityTo = config.LowerPriorityTo,
                ImagingEfficiencyPercent = config.ImagingEfficiencyPercent,
                MinAltitudeDegrees = config.MinAltitudeDegrees,
                UseMoonAvoidance = config.UseMoonAvoidance,
                MinSessionDurationMinutes = config.MinSessionDurationMinutes,
                MaxSequenceTimeMinutes = config.MaxSequenceTimeMinutes,
                NoTargetBehavior = config.NoTargetBehavior,
                NoTargetWaitMinutes = config.NoTargetWaitMinutes,
                ErrorBehavior = config.ErrorBehavior,
                ErrorWaitMinutes = config.ErrorWaitMinutes,
                ErrorSkipDurationMinutes = config.ErrorSkipDurationMinutes,
                MaxErrorRetries = config.MaxErrorRetries,
                AlwaysStopWhenNoTargetsForNight = config.AlwaysStopWhenNoTargetsForNight,
                EnableSafetyMonitorCheck = config.EnableSafetyMonitorCheck,
                EnableGuidingRmsCheck = config.EnableGuidingRmsCheck,
                MaxGuidingRmsArcSec = config.MaxGuidingRmsArcSec,
                EnableCloudCoverCheck = config.EnableCloudCoverCheck,
                MaxCloudCoverPercent = config.MaxCloudCoverPercent,
                EnableRainRateCheck = config.EnableRainRateCheck,
                MaxRainRate = config.MaxRainRate,
                EnableMountAltitudeCheck = config.EnableMountAltitudeCheck,
                MinMountAltitudeDegrees = config.MinMountAltitudeDegrees,
                EnableCoolerPowerCheck = config.EnableCoolerPowerCheck,
                MaxCoolerPowerPercent = config.MaxCoolerPowerPercent,
                ReduceCoolingOnHighCoolerPower = config.ReduceCoolingOnHighCoolerPower,
                CoolerWarmupDeltaDegrees = config.CoolerWarmupDeltaDegrees,
                ViolationAction = config.ViolationAction,
                ViolationRetryMinutes = config.ViolationRetryMinutes,
                IsDefault = config.IsDefault,
                CreatedAt = config.CreatedAt,
                UpdatedAt = config.UpdatedAt
            };
            _isEditing = true;
            // The flag is reset before the load begins, so a value from a previously opened
            // configuration is not shown. The load overwrites it only if a policy comes back.
            _excludeCollaborationTargets = false;
            // Not awaited, so the dialog opens immediately. Load failures are caught and logged
            // inside the method.
            _ = LoadCollaborationTargetPolicyAsync(config.Id);
        }

        _isVisible = true;
        StateHasChanged();
    }

    /// <summary>
    /// Drops the working copy without saving, so the next `Open` starts from the passed-in config.
    /// </summary>
    private void Close()
    {
        _isVisible = false;
        _editingConfig = null;
        _errorMessage = null;
    }

    private async Task SaveConfig()
    {
        // Nothing to save when the dialog was never opened or was already closed.
        if (_editingConfig == null) return;

        _saving = true;
        _errorMessage = null;

        try
        {
            // Update only when the dialog was opened for an existing configuration that still has
            // an id; every other case creates. The policy is written under the id returned by the
            // service, so a newly created configuration gets its policy under the id the service
            // assigned.
            if (_isEditing && _editingConfig.Id != Guid.Empty)
            {
                var updated = await ConfigService.UpdateConfigurationAsync(_editingConfig);
                await SaveCollaborationTargetPolicyAsync(updated.Id);
            }
            else
            {
                var created = await ConfigService.CreateConfigurationAsync(_editingConfig);
                await SaveCollaborationTargetPolicyAsync(created.Id);
            }

            // Reached only after both calls succeed. On an exception the dialog stays open with
            // the message shown and the working copy intact for another attempt. If the
            // configuration call succeeds and only the policy call throws, the configuration
            // change is already stored while the error is displayed.
            _isVisible = false;
            _editingConfig = null;
            await OnSaved.InvokeAsync();
        }
        catch (Exception ex)
        {
            _errorMessage = ex.Message;
            Logger.LogError(ex, "Error saving scheduler configuration");
        }
        finally
        {
            // Runs on success and failure alike so the save button is enabled again.
            _saving = false;
        }
    }

    /// <summary>
    /// Copies the stored exclusion flag into the dialog for an existing configuration. Any error is
    /// logged as a warning and the flag stays false.
    /// </summary>
    private async Task LoadCollaborationTargetPolicyAsync(Guid configId)
    {
        try
        {
            var policy = await ConfigService.GetCollaborationTargetPolicyAsync(configId);
            // A missing policy keeps the false value set in `Open`.
            if (policy is null) return;
            _excludeCollaborationTargets = policy.ExcludeCollaborationTargets;
            // This continues after an await in a call that `Open` did not await, so the re-render
            // is dispatched through `InvokeAsync` rather than called directly.
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Could not load collaboration target policy for scheduler configuration {ConfigId}", configId);
        }
    }

    /// <summary>
    /// Sends the current checkbox state as the whole policy. Exceptions are not caught here, so
    /// they reach `SaveConfig`'s handler and keep the dialog open.
    /// </summary>
    private async Task SaveCollaborationTargetPolicyAsync(Guid configId)
    {
        await ConfigService.UpdateCollaborationTargetPolicyAsync(configId, new SchedulerCollaborationTargetPolicyDto
        {
            ExcludeCollaborationTargets = _excludeCollaborationTargets
        });
    }
}
