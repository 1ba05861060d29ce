namespace Shared.Model.DTO.Users;

public class SubscriptionPlanDto
{
    public string? Id { get; set; }
    public string Interval { get; set; } = string.Empty;
    public bool IsOneTime { get; set; }
    public string? StripePriceId { get; set; }
}
