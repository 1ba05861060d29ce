namespace Shared.Model.DTO.Users
{
    /// <summary>
    /// User subscription information for the frontend
    /// </summary>
    public class UserSubscriptionDto
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public SubscriptionStatusDto Status { get; set; }
        
        public string PlanName { get; set; } = string.Empty;
        public decimal PriceAmount { get; set; }
        public string Currency { get; set; } = "EUR";
        public bool BillingEnabled { get; set; } = true;
        public int IncludedClientSlots { get; set; } = 1;
        public int AdditionalClientSlots { get; set; }
        public int UsedClientSlots { get; set; }
        public int TotalClientSlots { get; set; }
        public bool CanManageClientSlots { get; set; }
        public bool CanPurchaseAdditionalClientSlots { get; set; }
        public decimal? AdditionalClientSlotPriceAmount { get; set; }
        public string AdditionalClientSlotCurrency { get; set; } = "EUR";
        public string AdditionalClientSlotInterval { get; set; } = string.Empty;
        /// <summary>
        /// When billing is disabled, a slot is always available whatever the counts say. Otherwise
        /// the user needs Used &lt; Total, so 3 used of 3 total means no free slot.
        /// </summary>
        public bool HasAvailableClientSlot => !BillingEnabled || UsedClientSlots < TotalClientSlots;
        public bool HasCloudStorageSubscription { get; set; }
        public bool CanPurchaseCloudStorage { get; set; }
        public long? CloudStorageLimitBytes { get; set; }
        public string CloudStoragePlanId { get; set; } = string.Empty;
        public string CloudStoragePlanName { get; set; } = string.Empty;
        public string CloudStorageStripePriceId { get; set; } = string.Empty;
        public decimal? CloudStoragePriceAmount { get; set; }
        public string CloudStorageCurrency { get; set; } = "EUR";
        public string CloudStorageInterval { get; set; } = string.Empty;
        
        // Active status plan information
        public bool IsActive => Status == SubscriptionStatusDto.Active || 
                               (Status == SubscriptionStatusDto.Trial && HasStripeSubscription);
        
        // Trial-specific plan information
        public bool IsTrial => Status == SubscriptionStatusDto.Trial && !HasStripeSubscription;
        public DateTime? TrialStartDate { get; set; }
        public DateTime? TrialEndDate { get; set; }
        /// <summary>
        /// The days are truncated, so 2.9 days left reports 2. A past end date is clamped to 0, and
        /// the value is null when no end date is set.
        /// </summary>
        public int? TrialDaysRemaining => TrialEndDate.HasValue 
            ? Math.Max(0, (int)(TrialEndDate.Value - DateTime.UtcNow).TotalDays)
            : null;
        
        // Stripe plan information
        public bool HasStripeSubscription { get; set; }
        public bool HasBillingPortalAccess { get; set; }
        public bool IsLifetime { get; set; }
        public DateTime? CurrentPeriodStart { get; set; }
        public DateTime? CurrentPeriodEnd { get; set; }
        public DateTime? CanceledAt { get; set; }

        /// <summary>
        /// Explicit cancellation date set by the user (Stripe cancel_at field).
        /// </summary>
        public DateTime? CancelAt { get; set; }

        /// <summary>
        /// True when cancellation is scheduled to happen at the end of the current plan.
        /// </summary>
        public bool CancelAtPeriodEnd { get; set; }

        /// <summary>
        /// True when this plan is currently scheduled for cancellation.
        /// </summary>
        public bool IsScheduledForCancellation => CancelAt.HasValue || CancelAtPeriodEnd;

        /// <summary>
        /// Effective scheduled cancellation date, independent of whether Stripe used
        /// cancel_at or cancel_at_period_end.
        /// </summary>
        public DateTime? ScheduledCancelDate => CancelAt ?? (CancelAtPeriodEnd ? CurrentPeriodEnd : null);
        
        // Display information
        public string StatusDisplay => Status switch
        {
            SubscriptionStatusDto.None => "No Subscription",
            SubscriptionStatusDto.Trial => $"Trial ({TrialDaysRemaining} days left)",
            SubscriptionStatusDto.Active => "Active",
            SubscriptionStatusDto.PastDue => "Past Due",
            SubscriptionStatusDto.Canceled => "Canceled",
            SubscriptionStatusDto.Expired => "Expired",
            _ => "Unknown"
        };
    }

    /// <summary>
    /// Request DTO for updating the number of purchased client slots.
    /// </summary>
    public class UpdateClientSlotsRequest
    {
        /// <summary>
        /// This holds the total number of slots the user wants, not a change to the current count.
        /// </summary>
        public int DesiredTotalClientSlots { get; set; }
    }

    /// <summary>
    /// Response for creating a portal session
    /// </summary>
    public class CreatePortalSessionResponse
    {
        public string PortalUrl { get; set; } = string.Empty;
    }
}
