/*
 * Outgoing mail server settings plus the outcome of the last test. Every string defaults to empty,
 * and LastTestedAt is the only nullable field.
 */
namespace Shared.Model.DTO.Admin;

public class EmailConfigurationDto
{
    public bool EnableSsl { get; set; }
    public bool IsConfigured { get; set; }
    public bool LastTestSuccessful { get; set; }
    public DateTime? LastTestedAt { get; set; }
    public string Password { get; set; } = string.Empty;
    public string SenderEmail { get; set; } = string.Empty;
    public string SenderName { get; set; } = string.Empty;
    public int SmtpPort { get; set; }
    public string SmtpServer { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
}
