/*
 * Describes a user's named target list with a color, default flag, display order, item count and
 * an optional list of items.
 */
using System.ComponentModel.DataAnnotations;

namespace Shared.Model.DTO.ATarget;

public class TargetListDto
{
    public Guid Id { get; set; }
    public Guid UserId { get; set; }
    
    [Required]
    [StringLength(100, ErrorMessage = "Target list name cannot exceed 100 characters")]
    public string Name { get; set; } = string.Empty;
    
    [StringLength(500, ErrorMessage = "Description cannot exceed 500 characters")]
    public string? Description { get; set; }
    
    /// <summary>
    /// StringLength(7) checks length only. "#3B82F6" has exactly 7 characters and passes, as would
    /// any other text of up to 7 characters.
    /// </summary>
    [StringLength(7, ErrorMessage = "Color must be a valid hex color code")]
    public string Color { get; set; } = "#3B82F6"; // Default blue color
    
    public bool IsDefault { get; set; }
    public int DisplayOrder { get; set; }
    /// <summary>
    /// ItemCount is separate from Items, so a list can report a count while Items is null.
    /// </summary>
    public int ItemCount { get; set; }
    
    // Audit fields
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    
    // Navigation properties
    public List<TargetListItemDto>? Items { get; set; }
}
