using System;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Components.Scheduler
{
    public partial class ViewCapturedImagesDialog
    {
        /// <summary>
        /// Handles the change event for the filter list.
        /// </summary>
        /// <param name="__value">The newly selected filter.</param>
        private void OnFilterChange(string __value)
        {
            // Only the stored selection changes here; nothing in this handler refreshes the list.
            _selectedFilter = __value;
        }
        
        /// <summary>
        /// Handles the change event for the goal list.
        /// </summary>
        /// <param name="__value">The newly selected goal ID.</param>
        private void OnGoalFilterChanged(string __value)
        {
            _selectedGoalId = __value;
        }
        
        /// <summary>
        /// Handles the change event for the "Date From" picker.
        /// </summary>
        /// <param name="v">The new DateTime value.</param>
        private void OnDateFromChange(DateTime? v)
        {
            _dateFrom = v;
            // Both date pickers route through the same refresh, so the range is re-applied
            // whichever end changes; a null value leaves that end of the range open.
            OnDateRangeChanged();
        }

        /// <summary>
        /// Handles the change event for the "Date To" picker.
        /// </summary>
        /// <param name="v">The new DateTime value.</param>
        private void OnDateToChange(DateTime? v)
        {
            _dateTo = v;
            OnDateRangeChanged();
        }

        private void OnRegradeCriteriaSetChanged(Guid? __value)
        {
            // A null set ID is stored as is, meaning no criteria set is chosen.
            _regradeCriteriaSetId = __value;
        }

        private void OnIncludeManualOverridesChanged(bool __value)
        {
            _includeManualOverrides = __value;
        }

        private void ToggleIntegrationPreviewBuilder()
        {
            // Flipping the flag shows or hides the preview builder without resetting any of its
            // settings.
            _integrationPreviewBuilderExpanded = !_integrationPreviewBuilderExpanded;
        }

        private Task OnIntegrationPreviewGoalValueChanged(string __value)
        {
            IntegrationPreviewGoalValue = __value;
            // The goal is stored before the handler runs, so the handler reads the new goal; the
            // returned task lets the caller await that work.
            return HandleIntegrationPreviewGoalSelectionChanged();
        }

        private void OnIntegrationPreviewMinimumGradeValueChanged(string __value)
        {
            IntegrationPreviewMinimumGradeValue = __value;
        }

        private void OnIntegrationPreviewRequestedFrameCountValueChanged(int __value)
        {
            IntegrationPreviewRequestedFrameCountValue = __value;
        }

        private void OnIntegrationPreviewScalePercentValueChanged(string __value)
        {
            IntegrationPreviewScalePercentValue = __value;
        }

        private void OnIntegrationPreviewCalibrationModeValueChanged(string __value)
        {
            IntegrationPreviewCalibrationModeValue = __value;
        }

        private void OnIntegrationPreviewRejectionMethodValueChanged(string __value)
        {
            IntegrationPreviewRejectionMethodValue = __value;
        }

        private void OnIntegrationPreviewSigmaClipSigmaValueChanged(double __value)
        {
            IntegrationPreviewSigmaClipSigmaValue = __value;
        }

        private Task OnLocalIntegrationPreviewRequested()
        {
            // Passing false is the only difference from other preview loads shown here; this
            // request is the local variant.
            return LoadIntegrationPreviewsAsync(false);
        }
    }
}
