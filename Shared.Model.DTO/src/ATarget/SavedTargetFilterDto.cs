/*
 * Stores a user's named, reusable target search filter, along with create and update payloads that
 * carry only the name and filter. In all three types Name is required and limited to 100
 * characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Shared.Model.DTO.ATarget;

public class SavedTargetFilterDto
{
    public Guid Id { get; set; }
    /// <summary>
    /// Set explicitly to Guid.Empty, which is also the default value.
    /// </summary>
    public Guid UserId { get; set; } = Guid.Empty;
    
    [Required]
    [MaxLength(100)]
    public string Name { get; set; } = string.Empty;
    
    /// <summary>
    /// Filter starts as a new instance, so Required only fails if a caller sets it to null.
    /// </summary>
    [Required]
    public TargetSearchFilterDto Filter { get; set; } = new();
    
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

/// <summary>
/// The create and update payloads share the same shape, and neither carries Id, UserId or
/// timestamps.
/// </summary>
public class CreateSavedTargetFilterDto
{
    [Required]
    [MaxLength(100)]
    public string Name { get; set; } = string.Empty;
    
    [Required]
    public TargetSearchFilterDto Filter { get; set; } = new();
}

public class UpdateSavedTargetFilterDto
{
    [Required]
    [MaxLength(100)]
    public string Name { get; set; } = string.Empty;
    
    [Required]
    public TargetSearchFilterDto Filter { get; set; } = new();
}
