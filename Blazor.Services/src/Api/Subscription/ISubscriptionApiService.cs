using Shared.Model.DTO.Users;

namespace Blazor.Services.Api.Subscription;

/// <summary>
/// Client contract for the paid subscription and plans; every call returns null when no data comes
/// back.
/// </summary>
public interface ISubscriptionApiService
{
    /// <summary>
    /// Gets the current user's subscription details
    /// </summary>
    Task<UserSubscriptionDto?> GetSubscriptionAsync();

    /// <summary>
    /// Gets available subscription plans with current pricing
    /// </summary>
    Task<List<SubscriptionPlanDto>?> GetPlansAsync();
    /// <summary>
    /// Storage plans are listed apart from the main subscription plans.
    /// </summary>
    Task<List<SubscriptionPlanDto>?> GetCloudStoragePlansAsync();

    /// <summary>
    /// Creates a Stripe checkout session for subscription purchase
    /// </summary>
    Task<CreateCheckoutSessionResponse?> CreateCheckoutSessionAsync(string priceId, string successUrl, string cancelUrl, bool isOneTime = false, int quantity = 1);

    /// <summary>
    /// Creates a Stripe customer portal session
    /// </summary>
    Task<CreatePortalSessionResponse?> CreatePortalSessionAsync(string returnUrl);
    /// <summary>
    /// The slot count is the desired total number of client slots, not how many to add.
    /// </summary>
    Task<CreatePortalSessionResponse?> CreateClientSlotManagementSessionAsync(int desiredTotalClientSlots, string returnUrl);
    /// <summary>
    /// Sets the desired total slot count and returns the updated subscription, or null.
    /// </summary>
    Task<UserSubscriptionDto?> UpdateClientSlotsAsync(int desiredTotalClientSlots);
    /// <summary>
    /// Interval picks the billing period; the count again means the desired total of slots.
    /// </summary>
    Task<CreateCheckoutSessionResponse?> CreateAdditionalClientCheckoutSessionAsync(int desiredTotalClientSlots, string interval, string successUrl, string cancelUrl);
}
