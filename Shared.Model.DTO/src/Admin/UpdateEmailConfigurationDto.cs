/*
 * Update form for the mail settings. Unlike EmailConfigurationDto, its text fields are nullable,
 * so a value that is not given stays null.
 */
namespace Shared.Model.DTO.Admin;

public class UpdateEmailConfigurationDto
{
    public bool EnableSsl { get; set; }
    public string? Password { get; set; }
    public string? SenderEmail { get; set; }
    public string? SenderName { get; set; }
    public int SmtpPort { get; set; }
    public string? SmtpServer { get; set; }
    public string? Username { get; set; }
}
