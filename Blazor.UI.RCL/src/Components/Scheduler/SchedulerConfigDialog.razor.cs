/*
 * Runs a modal dialog that lists the user's scheduler configurations and lets them create, edit,
 * copy and delete them through the configuration API. ShowAsync fills the list from preloaded
 * data, then the session cache, then the API, in that order. Every successful save or delete
 * reloads from the API, refreshes the session cache and notifies the shared state service so other
 * components can refresh. Edit and copy work on a detached copy of the chosen configuration, so
 * the listed item only changes after a save reloads the list. Each configuration also has a
 * collaboration-target policy stored separately; it is loaded when an existing config is opened
 * and written right after the configuration itself is saved.
 */
namespace Blazor.UI.RCL.Components.Scheduler;

using Blazor.Model.SessionData;
using Blazor.Services.Api.DSO.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.Common;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

/// <summary>
/// Dialog for managing scheduler configurations - list, create, edit, delete and copy
/// </summary>
public partial class SchedulerConfigDialog
{
    /// <summary>
    /// Raised by Close after the dialog hides itself, so the parent can react; if no handler is
    /// bound, invoking it does nothing.
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    [Inject]
    IStringLocalizer<AppRes> localizer { get; set; }

    [Inject]
    private ILogger<SchedulerConfigDialog> Logger { get; set; }

    [Inject]
    private SessionData SessionData { get; set; }

    [Inject]
    private ISchedulerConfigurationStateService ConfigStateService { get; set; }

    [Inject]
    private IDeepSkyObjectSearchApiService DSOSearchService { get; set; }

    [Inject]
    private ISchedulerConfigurationApiService ConfigService { get; set; }

    private SfDialog _dialog;
    /// <summary>
    /// Visibility flag for the main dialog; ShowAsync sets it before any loading so the dialog
    /// appears at once, and Close clears it.
    /// </summary>
    private bool _isVisible = false;
    /// <summary>
    /// Starts true and is cleared only once ShowAsync or LoadConfigurations has settled on a list.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// True for the duration of SaveConfig, and reset in its finally block even when saving fails.
    /// </summary>
    private bool _saving = false;
    /// <summary>
    /// Last error from loading, saving or deleting, built as a fixed prefix plus the exception
    /// message; cleared at the start of each load or save and on cancel.
    /// </summary>
    private string _errorMessage;
    /// <summary>
    /// List shown in the dialog; it is replaced wholesale, never edited in place, and after a load
    /// the same instance is stored as the session cache.
    /// </summary>
    private List<SchedulerConfigurationDto> _configurations = new();

    /// <summary>
    /// Controls the nested edit form; create, edit and copy open it, and a successful save or a
    /// cancel closes it.
    /// </summary>
    private bool _showEditDialog = false;
    /// <summary>
    /// True only when an existing record is open. Together with _editingConfigId it makes
    /// SaveConfig update rather than create, so create and copy leave it false.
    /// </summary>
    private bool _isEditing = false;
    /// <summary>
    /// Working copy bound to the edit form. It is never the instance held in _configurations, so
    /// abandoned edits leave the list untouched.
    /// </summary>
    private SchedulerConfigurationDto? _editingConfig = null;
    /// <summary>
    /// Id of the record being edited, set only by EditConfig.
    /// </summary>
    private Guid? _editingConfigId = null;
    /// <summary>
    /// Collaboration-target exclusion for the open configuration. It is not part of the DTO and is
    /// saved through its own API call after the config is saved.
    /// </summary>
    private bool _excludeCollaborationTargets = false;

    // Delete confirmation
    private DialogYesNo _deleteDialog;
    /// <summary>
    /// Id picked for deletion, held between opening the yes/no dialog and receiving its answer.
    /// </summary>
    private Guid? _configToDelete = null;

    private int _defaultSchedulingDays = 7;
    private TargetSelectionStrategy[] _availableStrategies = Enum.GetValues<TargetSelectionStrategy>();
    private List<FilterPatternOption> _filterPatterns = new();

    // Data for dropdowns
    private List<StrategyOption> _strategyOptions = new();
    /// <summary>
    /// Same choices as _strategyOptions plus a leading null entry, so the secondary and tertiary
    /// strategies can be set back to none.
    /// </summary>
    private List<StrategyOption> _optionalStrategyOptions = new();
    /// <summary>
    /// Behavior choices whose Value is the enum, while the DTO stores the behavior as a string;
    /// _selectedGoalBehavior converts between the two.
    /// </summary>
    private List<BehaviorOption> _goalCompletionBehaviorOptions = new();
    private List<ObjectTypeDisplayDto> _objectTypesDisplay = new();

    // Convenience property for the goal completion behavior of the config being edited
    private GoalCompletionBehavior _selectedGoalBehavior
    {
        // Parses the stored string back to the enum: "Continue" gives Continue, while a null
        // config, a null string or unknown text all fall back to Stop.
        get => Enum.TryParse<GoalCompletionBehavior>(_editingConfig?.GoalCompletionBehavior, out var behavior) ? behavior : GoalCompletionBehavior.Stop;
        set
        {
            // Writes are dropped when no configuration is open, instead of dereferencing null.
            if (_editingConfig != null)
            {
                // Stored as the enum name, e.g. ContinueWithReducedPriority becomes
                // "ContinueWithReducedPriority", which the getter parses back.
                _editingConfig.GoalCompletionBehavior = value.ToString();
            }
        }
    }

    /// <summary>
    /// Show the dialog and load configurations
    /// </summary>
    /// <param name="preloadedConfigurations">Optional pre-loaded configurations from parent component</param>
    /// <param name="forceRefresh">Force refresh from database, ignore all caches</param>
    public async Task ShowAsync(IEnumerable<SchedulerConfigurationDto>? preloadedConfigurations = null, bool forceRefresh = false)
    {
        // Reset state
        _loading = true;
        // Clears leftovers from an earlier opening, including an unfinished edit, so the dialog
        // reopens on the list view.
        _saving = false; // Reset saving state
        _errorMessage = null;
        _showEditDialog = false;
        _isEditing = false;
        _editingConfig = null;
        _editingConfigId = null;

        // Show dialog immediately so user gets instant feedback
        _isVisible = true;
        // Renders the visible dialog with the loading flag set before any awaited work.
        StateHasChanged();

        // First priority: Use preloaded configs if available and not forcing refresh
        if (!forceRefresh && preloadedConfigurations != null)
        {
            // Copies into a new list so later changes to the caller's sequence do not alter what
            // is shown. A non-null but empty preloaded collection is accepted as is and does not
            // fall through to the cache or the API.
            _configurations = preloadedConfigurations.ToList();
            // Update session cache with preloaded data
            SessionData.CachedSchedulerConfigurations = _configurations;
            _loading = false;
            StateHasChanged(); // Update UI
            return;
        }

        // Second priority: Use cached configs if available and not forcing refresh
        if (!forceRefresh && SessionData.CachedSchedulerConfigurations?.Any() == true)
        {
            // Unlike the preloaded branch, an empty cache is treated as missing, so zero cached
            // configurations leads to an API call.
            _configurations = SessionData.CachedSchedulerConfigurations.ToList();
            _loading = false;
            StateHasChanged(); // Update UI
            return;
        }

        // Last resort: Load configurations from database
        await LoadConfigurations();
        _loading = false;
        StateHasChanged(); // Update UI after loading
    }

    /// <summary>
    /// Runs once when the component initializes: the dropdown lists are built synchronously first,
    /// then the object types are loaded.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        InitializeDropdownOptions();
        await LoadObjectTypesDisplay();
    }

    /// <summary>
    /// Fills the object type list from the session's base-type cache when it has entries, otherwise
    /// from the DSO search API with baseTypesOnly; the API result is not written back to the
    /// session.
    /// </summary>
    private async Task LoadObjectTypesDisplay()
    {
        try
        {
            // Check cache first
            if (SessionData.DSOObjectTypesBaseOnly != null && SessionData.DSOObjectTypesBaseOnly.Any())
            {
                // Uses the session list instance itself rather than a copy.
                _objectTypesDisplay = SessionData.DSOObjectTypesBaseOnly;
                return;
            }

            var objectTypes = await DSOSearchService.GetObjectTypesDisplayAsync(baseTypesOnly: true);
            _objectTypesDisplay = objectTypes.ToList();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading object types display");
            // A failure is logged and leaves an empty list; unlike configuration loading, no error
            // message is set for the user.
            _objectTypesDisplay = new List<ObjectTypeDisplayDto>();
        }
    }

    /// <summary>
    /// Builds the display lists for the edit form's dropdowns from localized resource keys. It runs
    /// only at initialization, so the display names use the culture that was active then.
    /// </summary>
    private void InitializeDropdownOptions()
    {
        // Initialize Strategy options using localization resources
        _strategyOptions = new List<StrategyOption>
        {
            new() { Value = TargetSelectionStrategy.PriorityFirst, DisplayName = localizer["Strategy_PriorityFirst"] },
            new() { Value = TargetSelectionStrategy.AltitudeFirst, DisplayName = localizer["Strategy_AltitudeFirst"] },
            new() { Value = TargetSelectionStrategy.TimeFirst, DisplayName = localizer["Strategy_TimeFirst"] },
            new() { Value = TargetSelectionStrategy.HighestTimeFirst, DisplayName = localizer["Strategy_HighestTimeFirst"] },
            new() { Value = TargetSelectionStrategy.MoonAvoidanceFirst, DisplayName = localizer["Strategy_MoonAvoidanceFirst"] },
            new() { Value = TargetSelectionStrategy.HighestCompletionFirst, DisplayName = "Highest Completion First" }
        };

        // Initialize Optional Strategy options with "None" option using localization resources
        _optionalStrategyOptions = new List<StrategyOption>
        {
            new() { Value = null, DisplayName = localizer["None"] },
            new() { Value = TargetSelectionStrategy.PriorityFirst, DisplayName = localizer["Strategy_PriorityFirst"] },
            new() { Value = TargetSelectionStrategy.AltitudeFirst, DisplayName = localizer["Strategy_AltitudeFirst"] },
            new() { Value = TargetSelectionStrategy.TimeFirst, DisplayName = localizer["Strategy_TimeFirst"] },
            new() { Value = TargetSelectionStrategy.HighestTimeFirst, DisplayName = localizer["Strategy_HighestTimeFirst"] },
            new() { Value = TargetSelectionStrategy.MoonAvoidanceFirst, DisplayName = localizer["Strategy_MoonAvoidanceFirst"] },
            new() { Value = TargetSelectionStrategy.HighestCompletionFirst, DisplayName = "Highest Completion First" }
        };

        // Initialize Goal Completion Behavior options using localization resources
        _goalCompletionBehaviorOptions = new List<BehaviorOption>
        {
            new() { Value = GoalCompletionBehavior.Stop, DisplayName = localizer["Behavior_Stop"] },
            new() { Value = GoalCompletionBehavior.ContinueWithReducedPriority, DisplayName = localizer["Behavior_LowerPriority"] },
            new() { Value = GoalCompletionBehavior.Continue, DisplayName = localizer["Behavior_Continue"] }
        };

        // Initialize Filter Pattern options using localization resources
        _filterPatterns = new List<FilterPatternOption>
        {
            new() { Value = "Loop", DisplayName = localizer["FilterPattern_Parallel"] },
            new() { Value = "Batch", DisplayName = localizer["FilterPattern_Batch"] },
            new() { Value = "Complete", DisplayName = localizer["FilterPattern_Sequential"] }
        };
    }

    /// <summary>
    /// Fetches the full list from the API and mirrors it into the session cache, so the next
    /// ShowAsync without forceRefresh can skip the call.
    /// </summary>
    private async Task LoadConfigurations()
    {
        _loading = true;
        // Cleared before the attempt so an old message does not outlive a successful reload.
        _errorMessage = null;

        try
        {
            // Load configurations via API
            _configurations = await ConfigService.GetConfigurationsAsync();
            // The cache is only refreshed on success; a failed call leaves both the cache and the
            // current list unchanged.
            SessionData.CachedSchedulerConfigurations = _configurations;
        }
        catch (Exception ex)
        {
            _errorMessage = "Error loading configurations: " + ex.Message;
        }
        finally
        {
            // Reset in finally so a failed load does not leave the dialog in its loading state.
            _loading = false;
        }
    }

    /// <summary>
    /// Opens the edit form on a fresh configuration without setting an Id; with _isEditing false,
    /// SaveConfig sends it to CreateConfigurationAsync. Fields not set here keep the DTO's own
    /// initial values. EndDate uses AddMonths, which clamps to the end of a shorter month: a start
    /// on the 31st, followed by a 30-day month, ends on the 30th.
    /// </summary>
    private void CreateNewConfig()
    {
        // Create new config with defaults
        _editingConfig = new SchedulerConfigurationDto
        {
            Name = "",
            Description = "",
            StartDate = DateTime.Today,
            EndDate = DateTime.Today.AddMonths(1),
            PrimaryStrategy = TargetSelectionStrategy.PriorityFirst,
            PrioritizationMode = PrioritizationMode.AfterEvaluation,
            SecondaryStrategy = null,
            TertiaryStrategy = null,
            FilterShootingPattern = "Loop",
            FilterBatchSize = 20,
            MaxHoursPerTargetPerNight = 0, // Unlimited
            MaxTotalHoursPerTarget = 0, // Unlimited
            GoalCompletionBehavior = "Stop",
            LowerPriorityTo = 90,
            ImagingEfficiencyPercent = 75,
            MinAltitudeDegrees = 30,
            UseMoonAvoidance = true,
            MinSessionDurationMinutes = 30,
            IsDefault = false
        };

        // New configurations start with collaboration targets included, since there is no stored
        // policy to load yet.
        _excludeCollaborationTargets = false;
        _isEditing = false;
        _showEditDialog = true;
    }

    /// <summary>
    /// Maps the stored pattern value to its localized description. The stored values differ from
    /// the resource key names: "Loop" uses the Parallel keys and "Complete" the Sequential keys,
    /// matching InitializeDropdownOptions. Any other value, including null, yields an empty string.
    /// </summary>
    private string GetFilterPatternDescription(string pattern)
    {
        return pattern switch
        {
            "Loop" => localizer["FilterPattern_Parallel_Description"],
            "Batch" => localizer["FilterPattern_Batch_Description"],
            "Complete" => localizer["FilterPattern_Sequential_Description"],
            _ => ""
        };
    }

    /// <summary>
    /// Enum values with no arm, such as a number cast to the enum, fall to the discard arm and give
    /// an empty string.
    /// </summary>
    private string GetStrategyDescription(TargetSelectionStrategy strategy)
    {
        return strategy switch
        {
            TargetSelectionStrategy.PriorityFirst => localizer["Strategy_PriorityFirst_Description"],
            TargetSelectionStrategy.AltitudeFirst => localizer["Strategy_AltitudeFirst_Description"],
            TargetSelectionStrategy.TimeFirst => localizer["Strategy_TimeFirst_Description"],
            TargetSelectionStrategy.HighestTimeFirst => localizer["Strategy_HighestTimeFirst_Description"],
            TargetSelectionStrategy.MoonAvoidanceFirst => localizer["Strategy_MoonAvoidanceFirst_Description"],
            TargetSelectionStrategy.HighestCompletionFirst => "Prefers targets that are already closest to finishing their imaging goals.",
            _ => ""
        };
    }

    /// <summary>
    /// Same mapping for goal completion behaviors; the resource keys use LowerPriority for
    /// ContinueWithReducedPriority.
    /// </summary>
    private string GetGoalCompletionBehaviorDescription(GoalCompletionBehavior behavior)
    {
        return behavior switch
        {
            GoalCompletionBehavior.Stop => localizer["GoalCompletionBehavior_Stop_Description"],
            GoalCompletionBehavior.ContinueWithReducedPriority => localizer["GoalCompletionBehavior_LowerPriority_Description"],
            GoalCompletionBehavior.Continue => localizer["GoalCompletionBehavior_Continue_Description"],
            _ => ""
        };
    }

    /// <summary>
    /// Opens the edit form on a field-by-field copy of the selected configuration.
    /// WeightedCriteria, ObjectTypeFilter and FilterPriority are copied into new lists, with new
    /// criterion objects, so edits cannot leak into the listed item before saving. A field added to
    /// the DTO must also be added here and in CopyConfig, or the update will carry its default
    /// value instead of the stored one.
    /// </summary>
    private void EditConfig(SchedulerConfigurationDto config)
    {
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
        // Marks the record as existing, which together with _isEditing routes SaveConfig to
        // UpdateConfigurationAsync.
        _editingConfigId = config.Id;
        // Reset first so the previous config's setting is not shown while this one's policy loads.
        _excludeCollaborationTargets = false;
        // Not awaited: the form opens immediately, and the exclusion flag is updated from the
        // stored policy when the request completes. Failures there are only logged.
        _ = LoadCollaborationTargetPolicyAsync(config.Id);
        _isEditing = true;
        _showEditDialog = true;
    }

    /// <summary>
    /// Opens the edit form on a duplicate with " (Copy)" appended to the name. Id, UserId and the
    /// timestamps are left unset and IsDefault is false, and with _isEditing false SaveConfig
    /// creates a new record.
    /// </summary>
    private void CopyConfig(SchedulerConfigurationDto config)
    {
        _editingConfig = new SchedulerConfigurationDto
        {
            Name = config.Name + " (Copy)",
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
            IsDefault = false // Don't copy default status
        };
        _excludeCollaborationTargets = false;
        // Loads the source configuration's policy, so the copy starts with the same exclusion
        // setting and SaveConfig writes it for the new record's id.
        _ = LoadCollaborationTargetPolicyAsync(config.Id);
        _isEditing = false;
        _showEditDialog = true;
    }

    /// <summary>
    /// First step of deletion: remember the id, then show the yes/no dialog, whose answer arrives
    /// in HandleDeleteConfirmation.
    /// </summary>
    private async Task ShowDeleteConfirmation(Guid configId)
    {
        _configToDelete = configId;
        await _deleteDialog.Show();
    }

    private async Task HandleDeleteConfirmation(bool confirmed)
    {
        // Acts only on a yes with an id pending; a no or a missing id just clears the pending id
        // below.
        if (confirmed && _configToDelete.HasValue)
        {
            try
            {
                // Delete via API
                await ConfigService.DeleteConfigurationAsync(_configToDelete.Value);
                // Reloads only after the delete succeeded, refreshing both the list and the
                // session cache before other components are told.
                await LoadConfigurations();

                // Notify that configurations have changed so calling components can refresh
                await ConfigStateService.NotifyConfigurationsChangedAsync();
            }
            catch (Exception ex)
            {
                // A failed delete or notification ends up here; LoadConfigurations reports its own
                // failures in _errorMessage.
                _errorMessage = "Error deleting configuration: " + ex.Message;
            }
        }

        // Cleared on every path, so a later confirmation cannot act on a stale id.
        _configToDelete = null;
    }

    /// <summary>
    /// Saves the working copy, then its collaboration policy, then reloads and notifies, in that
    /// order. The policy is saved with the id returned by the server, because a newly created
    /// configuration only has an id after CreateConfigurationAsync returns.
    /// </summary>
    private async Task SaveConfig()
    {
        if (_editingConfig == null)
        {
            // There is nothing to save when no form is open.
            return;
        }

        _saving = true;
        _errorMessage = null;

        try
        {
            // Both flags must be set for an update; create and copy leave _isEditing false and
            // fall to the create branch.
            if (_isEditing && _editingConfigId.HasValue)
            {
                // Update existing via API
                var updated = await ConfigService.UpdateConfigurationAsync(_editingConfig);
                await SaveCollaborationTargetPolicyAsync(updated.Id);
            }
            else
            {
                // Create new via API
                var created = await ConfigService.CreateConfigurationAsync(_editingConfig);
                await SaveCollaborationTargetPolicyAsync(created.Id);
            }

            // Reloads from the API rather than patching the list, so the shown list and the
            // session cache reflect what the server stored.
            await LoadConfigurations();

            // Notify that configurations have changed so calling components can refresh
            await ConfigStateService.NotifyConfigurationsChangedAsync();

            // The form closes only after every step above completed without throwing. On an
            // exception it stays open with _editingConfig intact, so the user can retry.
            _showEditDialog = false;
            _editingConfig = null;
            _editingConfigId = null;
        }
        catch (Exception ex)
        {
            // Any exception from the config save, the policy save or the notification lands here.
            _errorMessage = "Error saving configuration: " + ex.Message;
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>
    /// Discards the working copy; nothing was sent to the API, so the listed configurations are
    /// unchanged. _isEditing is left as is and is reset by the next create, edit, copy or
    /// ShowAsync.
    /// </summary>
    private void CancelEdit()
    {
        _showEditDialog = false;
        _editingConfig = null;
        _editingConfigId = null;
        _errorMessage = null;
    }

    /// <summary>
    /// Fetches the stored exclusion flag for a config. A null policy leaves the current value,
    /// which callers reset to false first.
    /// </summary>
    private async Task LoadCollaborationTargetPolicyAsync(Guid configId)
    {
        try
        {
            var policy = await ConfigService.GetCollaborationTargetPolicyAsync(configId);
            if (policy != null)
            {
                _excludeCollaborationTargets = policy.ExcludeCollaborationTargets;
                // InvokeAsync runs the re-render on the component's dispatcher, since this method
                // runs unawaited from EditConfig and CopyConfig.
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception ex)
        {
            // Logged as a warning only, so the edit form stays usable with the flag at its reset
            // value.
            Logger.LogWarning(ex, "Could not load collaboration target policy for scheduler configuration {ConfigId}", configId);
        }
    }

    /// <summary>
    /// Writes the flag as currently set in the form. Exceptions are not caught here and propagate
    /// to SaveConfig's handler.
    /// </summary>
    private async Task SaveCollaborationTargetPolicyAsync(Guid configId)
    {
        await ConfigService.UpdateCollaborationTargetPolicyAsync(configId, new SchedulerCollaborationTargetPolicyDto
        {
            ExcludeCollaborationTargets = _excludeCollaborationTargets
        });
    }

    /// <summary>
    /// Hides the dialog without resetting the list or the edit state; ShowAsync does that on the
    /// next opening.
    /// </summary>
    private async Task Close()
    {
        _isVisible = false;
        await OnClose.InvokeAsync();
    }
}
