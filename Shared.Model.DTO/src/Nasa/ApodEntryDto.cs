namespace Shared.Model.DTO.Nasa;

/// <summary>
/// Mirrors an APOD entry. Every text field is nullable because some entries leave fields out.
/// </summary>
public class ApodEntryDto
{
    public string? Copyright { get; set; }
    public DateTime Date { get; set; }
    public string? Explanation { get; set; }
    public string? HdUrl { get; set; }
    public string? MediaType { get; set; }
    public string? ThumbnailUrl { get; set; }
    public string? Title { get; set; }
    public string? Url { get; set; }
}
