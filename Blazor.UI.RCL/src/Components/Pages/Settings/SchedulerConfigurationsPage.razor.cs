/*
 * Code-behind for the authorized scheduler configurations settings page. It loads the
 * configuration list from the API when initialized and again after every save or successful
 * delete. Add, edit and copy all open the same edit dialog, with null, the existing item or a
 * fresh copy. Deletion is a two-step flow: DeleteConfirm stores the target in
 * _currentConfiguration and shows a yes/no dialog, and OnYesNoDialogClose later reads that field.
 * After a save or delete, the state service is notified of the change once the list has been
 * reloaded.
 */
using Blazor.Model.SessionData;
using Blazor.UI.RCL.Components.Common;
using Blazor.Services.View.Logic.Interfaces;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.RCL.Components.Pages.Settings
{
    [Authorize]
    [Route("/settings/scheduler-configurations")]
    public partial class SchedulerConfigurationsPage : ApplicationComponentBase
    {
        /// <summary>
        /// Starts empty so a render before the first load finishes has a list to show. Each load
        /// replaces it wholesale.
        /// </summary>
        private List<SchedulerConfigurationDto> _configurations = new();
        /// <summary>
        /// Edit and delete-confirm set this, and add clears it. OnYesNoDialogClose deletes whatever
        /// it holds, so it must be set before the yes/no dialog is shown.
        /// </summary>
        private SchedulerConfigurationDto _currentConfiguration;
        private SchedulerConfigurationEditDialog _dialog;
        private DialogYesNo dialogYesNo;
        private string yesNoContent = "";
        /// <summary>
        /// Starts true so the first render, which happens before the initial load completes, shows
        /// the loading state.
        /// </summary>
        private bool _loading = true;

        /// <summary>
        /// Injected services
        /// </summary>
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; }
        [Inject] private SessionData _sessionData { get; set; }
        [Inject] private IErrorHandlerService _errorHandler { get; set; }
        [Inject] private ISchedulerConfigurationStateService ConfigStateService { get; set; }
        [Inject] private ISchedulerConfigurationApiService ConfigService { get; set; }

        /// <summary>
        /// Initializes the component and loads configurations
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            await LoadConfigurations();
        }

        /// <summary>
        /// Loads all configurations from the API
        /// </summary>
        private async Task LoadConfigurations()
        {
            try
            {
                _loading = true;
                // Rendering before the await lets the loading state appear while the API call is
                // pending.
                StateHasChanged();

                _configurations = await ConfigService.GetConfigurationsAsync();

                _loading = false;
                StateHasChanged();
            }
            catch (Exception e)
            {
                // Cleared on failure too, so the page does not stay in the loading state.
                // _configurations keeps its earlier contents because the assignment never ran.
                _loading = false;
                await _errorHandler.HandleErrorAsync($"{localizer["Error"]} {localizer["Loading"]} {localizer["SchedulerConfigurations"]}", string.Empty, e, true);
            }
        }

        /// <summary>
        /// Opens the dialog to add a new configuration
        /// </summary>
        private void AddConfiguration()
        {
            _currentConfiguration = null;
            // Opens the dialog with no existing configuration.
            _dialog?.Open(null);
        }

        /// <summary>
        /// Opens the dialog to edit an existing configuration
        /// </summary>
        private void EditConfiguration(SchedulerConfigurationDto config)
        {
            _currentConfiguration = config;
            // Passes the same instance held in _configurations, not a copy.
            _dialog?.Open(config);
        }

        /// <summary>
        /// Creates a copy of an existing configuration
        /// </summary>
        private void CopyConfiguration(SchedulerConfigurationDto config)
        {
            // Id is not carried over and IsDefault is forced to false. Example: "Winter" becomes
            // "Winter (Copy)". Criteria and filter lists are rebuilt, so the copy shares no list
            // instances with the original, and a null WeightedCriteria stays null.
            var copyConfig = new SchedulerConfigurationDto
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
                IsDefault = false
            };
            // _currentConfiguration is left untouched, unlike add and edit.
            _dialog?.Open(copyConfig);
        }

        /// <summary>
        /// Shows delete confirmation dialog
        /// </summary>
        private void DeleteConfirm(SchedulerConfigurationDto config)
        {
            _currentConfiguration = config;
            // The localized question takes the localized entity name as its parameter.
            yesNoContent = localizer["DeleteConfirmQuestionWithParam", localizer["SchedulerConfiguration"]];
            dialogYesNo?.Show();
        }

        /// <summary>
        /// Handles delete confirmation dialog result
        /// </summary>
        private async Task OnYesNoDialogClose(bool result)
        {
            // A "No" answer, or no stored target, does nothing.
            if (result && _currentConfiguration != null)
            {
                try
                {
                    await ConfigService.DeleteConfigurationAsync(_currentConfiguration.Id);
                    // The list is reloaded before notifying, so it already reflects the deletion
                    // when the notification goes out.
                    await LoadConfigurations();
                    await ConfigStateService.NotifyConfigurationsChangedAsync();
                }
                catch (Exception e)
                {
                    // When the delete or reload throws, the notification is skipped. The list also
                    // stays unrefreshed unless the reload's own handler already reported the
                    // error.
                    await _errorHandler.HandleErrorAsync($"{localizer["Error"]} {localizer["Deleting"]} {localizer["SchedulerConfiguration"]}", string.Empty, e, true);
                }
            }
        }

        /// <summary>
        /// Callback when configuration is saved
        /// </summary>
        private async Task OnConfigurationSaved()
        {
            // Same order as after a delete: reload first, then notify.
            await LoadConfigurations();
            await ConfigStateService.NotifyConfigurationsChangedAsync();
        }
    }
}
