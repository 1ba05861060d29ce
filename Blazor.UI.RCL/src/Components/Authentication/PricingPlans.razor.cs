/*
 * Shows subscription plans and passes a chosen plan to the parent through OnPlanSelected, keeping
 * processing, selection and error state for rendering. Selection checks the plan's price id, marks
 * the plan busy, awaits the callback, and then clears the busy state even if the callback throws.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Users;

namespace Blazor.UI.RCL.Components.Authentication
{
    /// <summary>
    /// Displays subscription plan cards with pricing.
    /// </summary>
    public partial class PricingPlans : ApplicationComponentBase
    {
        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        /// <summary>
        /// List of subscription plans to display
        /// </summary>
        [Parameter]
        public List<SubscriptionPlanDto> Plans { get; set; }

        /// <summary>
        /// Event callback when a plan is selected
        /// </summary>
        [Parameter]
        public EventCallback<SubscriptionPlanDto> OnPlanSelected { get; set; }

        private List<SubscriptionPlanDto>? _plans;
        private bool _isProcessing;
        private string? _selectedPlanId;
        private string? _errorMessage;

        protected override void OnParametersSet()
        {
            // Refreshed on every parameter set, so a new Plans list from the parent replaces the
            // one shown.
            _plans = Plans;
        }

        private async Task SelectPlan(SubscriptionPlanDto plan)
        {
            // Plans without a price id stop here, before any processing state is set.
            if (string.IsNullOrEmpty(plan.StripePriceId))
            {
                _errorMessage = localizer["PlanNotAvailable"];
                return;
            }

            _isProcessing = true;
            _selectedPlanId = plan.Id;
            _errorMessage = null;

            try
            {
                await OnPlanSelected.InvokeAsync(plan);
            }
            catch (Exception)
            {
                // Callback failures become a localized message rather than propagating.
                _errorMessage = localizer["CheckoutError"];
            }
            finally
            {
                _isProcessing = false;
                _selectedPlanId = null;
            }
        }
    }
}
