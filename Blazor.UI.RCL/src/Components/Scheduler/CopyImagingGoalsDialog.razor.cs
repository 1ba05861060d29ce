/*
 * Drives a Syncfusion dialog for choosing scheduled targets to copy imaging goals to. ShowAsync
 * opens the dialog with _isLoading set, fills _selectedGoals and _allTargets, then runs
 * FilterTargets, which narrows _allTargets into _availableTargets by the chosen status. Changing
 * the status dropdown re-runs that filter. CopyGoals reads the rows selected in _targetGrid, logs
 * each one, raises OnGoalsCopied and hides the dialog, with _isCopying set for the duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Syncfusion.Blazor.DropDowns;
using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Grids;
using Blazor.UI.RCL.LocalizationResources;

namespace Blazor.UI.RCL.Components.Scheduler
{
    public partial class CopyImagingGoalsDialog : ApplicationComponentBase
    {
        [Inject]
        private ILogger<CopyImagingGoalsDialog> Logger { get; set; } = null!;

        [Inject]
        private IScheduledTargetApiService ScheduledTargetService { get; set; } = null!;

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = null!;

        private SfDialog _dialog = null!;
        private SfGrid<ScheduledTargetDto> _targetGrid = null!;

        private List<ImagingGoalDto> _selectedGoals = new();
        private List<ScheduledTargetDto> _availableTargets = new();
        private List<ScheduledTargetDto> _allTargets = new();

        private bool _isLoading;
        private bool _isCopying;
        private int _selectedTargetCount;

        private string _copyMode = "Replace existing goals";
        private bool _copyFilterPriority = true;
        private bool _skipDuplicateFilters = true;
        private bool _preserveProgress;
        private ScheduledTargetStatus? _selectedStatusFilter;

        [Parameter]
        public EventCallback OnGoalsCopied { get; set; }

        /// <summary>
        /// The leading null entry stands for no status filter: when _selectedStatusFilter has no
        /// value, FilterTargets keeps every target.
        /// </summary>
        private List<ScheduledTargetStatus?> _statusFilter = new()
        {
            null,
            ScheduledTargetStatus.NeverStarted,
            ScheduledTargetStatus.InProgress,
            ScheduledTargetStatus.Completed
        };

        private List<string> _copyModes = new()
        {
            "Replace existing goals",
            "Add to existing goals",
            "Merge with existing goals"
        };

        /// <summary>
        /// The dialog is shown before loading begins so the loading state renders at once. The
        /// finally block clears _isLoading and re-renders even when a load step throws.
        /// </summary>
        public async Task ShowAsync(List<string> selectedGoalIds)
        {
            _isLoading = true;
            await _dialog.ShowAsync();
            StateHasChanged();

            try
            {
                // Load selected goals details
                await LoadSelectedGoals(selectedGoalIds);

                // Load available targets
                await LoadAvailableTargets();

                // Apply initial filter
                FilterTargets();
            }
            finally
            {
                _isLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Discards the old list and leaves _selectedGoals as a new empty list.
        /// </summary>
        private async Task LoadSelectedGoals(List<string> goalIds)
        {
            _selectedGoals.Clear();
            _selectedGoals = new List<ImagingGoalDto>();
        }

        private async Task LoadAvailableTargets()
        {
            try
            {
                // _allTargets becomes an empty list, so FilterTargets yields no rows from it.
                _allTargets = new List<ScheduledTargetDto>();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to load available targets");
            }
        }

        /// <summary>
        /// Rebuilds _availableTargets from _allTargets on every call rather than filtering the
        /// previous result, so switching between filters never loses rows. For example, with
        /// targets NeverStarted, InProgress and InProgress, the InProgress filter yields two rows
        /// and the null filter yields all three. ToList runs the query now, so later changes to
        /// _selectedStatusFilter do not alter the stored list.
        /// </summary>
        private void FilterTargets()
        {
            var targets = _allTargets.AsEnumerable();

            if (_selectedStatusFilter.HasValue)
            {
                targets = targets.Where(t => t.Status == _selectedStatusFilter.Value);
            }

            _availableTargets = targets.ToList();
        }

        /// <summary>
        /// Stores the new value before filtering, because FilterTargets reads the field rather than
        /// the event args.
        /// </summary>
        private async Task HandleStatusFilterChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<ScheduledTargetStatus?, ScheduledTargetStatus?> args)
        {
            _selectedStatusFilter = args.Value;
            FilterTargets();
            StateHasChanged();
        }

        private async Task CopyGoals()
        {
            // Returns without changing _isCopying when the grid reference is not yet set.
            if (_targetGrid == null) return;

            _isCopying = true;
            StateHasChanged();

            try
            {
                // The grid's own selection is the only source of the chosen targets.
                var selectedTargets = await _targetGrid.GetSelectedRecordsAsync();

                foreach (var target in selectedTargets)
                {
                    Logger.LogInformation("Copying goals to target {TargetName}", target.Name);
                }

                // The parent is notified before the dialog hides. If the callback or HideAsync
                // throws, the catch logs the error and the dialog stays open.
                await OnGoalsCopied.InvokeAsync();

                // Close dialog
                await CloseDialog();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to copy goals");
            }
            finally
            {
                // Runs on success and failure alike, so the copying state is always cleared.
                _isCopying = false;
                StateHasChanged();
            }
        }

        private async Task CloseDialog()
        {
            await _dialog.HideAsync();
        }

        private string GetStatusBadgeClass(ScheduledTargetStatus status)
        {
            return Helpers.StatusBadgeHelper.GetStatusBadgeClass(status);
        }

        /// <summary>
        /// Arms are tried top-down and the first match wins. For example, 80 fails the 100 check
        /// and matches 75, giving bg-blue-500. Anything below 25, including negative values, falls
        /// through to bg-red-500.
        /// </summary>
        private string GetProgressBarClass(double percentage)
        {
            return percentage switch
            {
                >= 100 => "bg-green-500",
                >= 75 => "bg-blue-500",
                >= 50 => "bg-indigo-500",
                >= 25 => "bg-yellow-500",
                _ => "bg-red-500"
            };
        }
    }
}
