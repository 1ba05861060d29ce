/*
 * One logged error entry. Level and Source default to empty, while the message, stack trace, URL,
 * user agent and user id may be null.
 */
namespace Shared.Model.DTO.Admin;

public class ErrorLogDto
{
    public int Id { get; set; }
    public string Level { get; set; } = string.Empty;
    public string? Message { get; set; }
    public string Source { get; set; } = string.Empty;
    public string? StackTrace { get; set; }
    public DateTime Timestamp { get; set; }
    public string? Url { get; set; }
    public string? UserAgent { get; set; }
    public string? UserId { get; set; }
}
