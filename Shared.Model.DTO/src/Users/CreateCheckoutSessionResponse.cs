/*
 * Response to creating a checkout session, holding the optional checkout URL.
 */
namespace Shared.Model.DTO.Users;

public class CreateCheckoutSessionResponse
{
    public string? CheckoutUrl { get; set; }
}
