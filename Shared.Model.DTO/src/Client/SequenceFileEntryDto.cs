/*
 * One sequence file listing with its name, full and relative paths, and last-modified time.
 */
namespace Shared.Model.DTO.Client;

public class SequenceFileEntryDto
{
    public string? FileName { get; set; }
    public string? FullPath { get; set; }
    public DateTime LastModified { get; set; }
    public string? RelativePath { get; set; }
}
