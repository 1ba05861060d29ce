/*
 * Carries one purchasable plan as settable data: price, billing interval, currency, badge and
 * display flags, and optional monthly-equivalent and savings figures, with no logic.
 */
namespace Shared.Model.DTO.Users;

public class SubscriptionPlanDto
{
    public string? Badge { get; set; }
    public string? Currency { get; set; }
    public string? Id { get; set; }
    public string Interval { get; set; } = string.Empty;
    public bool IsOneTime { get; set; }
    public bool IsPopular { get; set; }
    public double? MonthlyEquivalent { get; set; }
    public string? Name { get; set; }
    public double Price { get; set; }
    public int? SavesPercent { get; set; }
    public string? StripePriceId { get; set; }
}
