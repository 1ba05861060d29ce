/*
 * Describes a user's target with its name, sky coordinates, description, type and optional links
 * to a deep sky object, working directory, observatory and equipment.
 */
using System.ComponentModel.DataAnnotations;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.ATarget;

public class TargetDto
{
    public Guid Id { get; set; }
    public Guid UserId { get; set; }
    
    /// <summary>
    /// Required rejects null, empty or whitespace names. Name has no initializer, so a new instance
    /// fails validation until it is set.
    /// </summary>
    [Required]
    [StringLength(100, ErrorMessage = "Target name cannot exceed 100 characters")]
    public string Name { get; set; }
    
    /// <summary>
    /// The range is inclusive: 0 and 24 both pass, while 24.5 fails.
    /// </summary>
    [Range(0, 24, ErrorMessage = "Right Ascension must be between 0 and 24 hours")]
    public double RightAscension { get; set; }
    
    /// <summary>
    /// Likewise, -90 and 90 pass while -90.5 fails.
    /// </summary>
    [Range(-90, 90, ErrorMessage = "Declination must be between -90 and 90 degrees")]
    public double Declination { get; set; }
    
    /// <summary>
    /// Null passes StringLength, so only descriptions over 500 characters fail.
    /// </summary>
    [StringLength(500, ErrorMessage = "Description cannot exceed 500 characters")]
    public string? Description { get; set; }
    
    public TargetTypeDto Type { get; set; }
    
    // Navigation properties
    public DeepSkyObjectDto? DeepSkyObject { get; set; }
    public WorkingDirectoryDto? WorkingDirectory { get; set; }
    public ObservatoryDto? Observatory { get; set; }
    public EquipmentDto? Equipment { get; set; }
    
    // Audit fields
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}
