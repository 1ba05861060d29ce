/*
 * Subscription states with None as the default; Trialing and Cancelled have values distinct from
 * Trial and Canceled.
 */
namespace Shared.Model.DTO.Users;

public enum SubscriptionStatusDto
{
    None,
    Trial,
    Active,
    PastDue,
    Canceled,
    Expired,
    Trialing,
    Cancelled
}
