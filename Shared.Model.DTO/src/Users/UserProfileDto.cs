/*
 * Carries editable profile fields for one user: username, handle and URL strings default to empty
 * rather than null, while bio, names and profile image URL stay nullable.
 */
namespace Shared.Model.DTO.Users;

public class UserProfileDto
{
    public string AstroBinHandleOrUrl { get; set; } = string.Empty;
    public string? Bio { get; set; }
    public string? FirstName { get; set; }
    public string InstagramHandleOrUrl { get; set; } = string.Empty;
    public bool IsNewsletterSubscribed { get; set; }
    public string? LastName { get; set; }
    public string PicastroUserName { get; set; } = string.Empty;
    public string? ProfileImageUrl { get; set; }
    public string UserName { get; set; } = string.Empty;
    public string WebsiteUrl { get; set; } = string.Empty;
}
