using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.Json.Serialization;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;

namespace Shared.Model.DTO.ATarget
{
    /// <summary>
    /// Target entry in a user's target list. Coordinates are in hours (RA) and degrees (Dec), and
    /// the validation attributes only apply when the DTO goes through DataAnnotations validation.
    /// </summary>
    public class TargetListItemDto
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public Guid TargetListId { get; set; }
        public string? TargetListName { get; set; }

        [Required]
        [StringLength(200, ErrorMessage = "Target name cannot exceed 100 characters")]
        public string Name { get; set; } = string.Empty;
        
        /// <summary>
        /// RA is in hours, so 0 to 24 covers the full circle. For example, 5.5 means 5h30m.
        /// </summary>
        [Range(0, 24, ErrorMessage = "Right Ascension must be between 0 and 24 hours")]
        public double RightAscension { get; set; }
        
        [Range(-90, 90, ErrorMessage = "Declination must be between -90 and 90 degrees")]
        public double Declination { get; set; }
                
        [StringLength(500, ErrorMessage = "Description cannot exceed 500 characters")]
        public string? Description { get; set; }
        
        [StringLength(50, ErrorMessage = "Object type cannot exceed 50 characters")]
        public string? ObjectType { get; set; }
        
        public double? MagnitudeV { get; set; }
        public double? Distance { get; set; }
        public double? SizeMinArcmin { get; set; }
        public double? SizeMaxArcmin { get; set; }
        public double? PA { get; set; } // Position Angle

        /// <summary>
        /// A single frame uses the 1x1 panel defaults. With 2x3 panels, 6 frames are planned, each
        /// overlapping its neighbour by MosaicOverlapPercent.
        /// </summary>
        public bool IsMosaic { get; set; } = false;
        public int MosaicPanelsX { get; set; } = 1;
        public int MosaicPanelsY { get; set; } = 1;
        [Range(0, 100, ErrorMessage = "Mosaic overlap must be between 0 and 100 percent")]
        public double MosaicOverlapPercent { get; set; } = 10.0;
        public bool MosaicUseRotator { get; set; } = false;
        
        /// <summary>
        /// Filters that can be applied to this specific target
        /// </summary>
        public List<ECameraFilter> RelevantFilters { get; set; } = new List<ECameraFilter>();
        
        /// <summary>
        /// User-defined tags for categorization (e.g., "Narrowband", "Broadband", "Dual Narrowband", "Visual", etc.)
        /// </summary>
        public List<string> UserTags { get; set; } = new List<string>();
        
        public DeepSkyObjectDto? DeepSkyObject { get; set; }
        public List<Guid> ObservatoryIds { get; set; } = new List<Guid>();
        public List<Guid> EquipmentIds { get; set; } = new List<Guid>();
        /// <summary>
        /// Defaults to 50, which matches the default priority that imports use.
        /// </summary>
        public int Priority { get; set; } = 50;
        public string? Notes { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }

        // Image fields
        public string? AstroBinImageId { get; set; }
        public string? AstroBinImageUrl { get; set; }
        /// <summary>
        /// Base64 encoded HiPS image data
        /// </summary>
        public string? HipsImageDataBase64 { get; set; }
        /// <summary>
        /// MIME content type for HiPS image
        /// </summary>
        public string? HipsImageContentType { get; set; }
        /// <summary>
        /// Base64 encoded image data from AstroBin embed linking
        /// </summary>
        public string? AstroBinCachedImageDataBase64 { get; set; }
        /// <summary>
        /// MIME content type for AstroBin image
        /// </summary>
        public string? AstroBinCachedImageContentType { get; set; }
        /// <summary>
        /// Indicates whether the target image should be shown in the UI
        /// </summary>
        public bool ShowImage { get; set; } = true;

        /// <summary>
        /// Shared by reference when this item is copied, so changing it through a copy also changes
        /// the original's reminder.
        /// </summary>
        public TargetReminderDto? ActiveReminder { get; set; }

        /// <summary>
        /// Creates a deep copy of this TargetListItemDto with a new ID using fluent pattern
        /// Allows modification of properties during the copy operation
        /// </summary>
        /// <param name="newId">Optional new ID to assign. If null, generates a new Guid.</param>
        /// <param name="nameModifier">Optional function to modify the name (e.g., add " (Copy)" suffix)</param>
        /// <param name="preserveTimestamps">Whether to preserve original timestamps</param>
        /// <returns>A deep copy of the target list item with optional modifications</returns>
        public TargetListItemDto DeepCopy(Guid? newId = null, Func<string, string>? nameModifier = null, bool preserveTimestamps = false)
        {
            // The copy never keeps the source Id unless the caller passes it in.
            var copyId = newId ?? Guid.NewGuid();
            // With no modifier, the name is copied unchanged.
            var copyName = nameModifier?.Invoke(Name) ?? Name;

            // The lists are rebuilt so that adding or removing entries on the copy leaves the
            // source untouched. The DSO, the reminder and the base64 image strings are shared.
            var copy = new TargetListItemDto
            {
                // Core identification with modifications
                Id = copyId,
                UserId = UserId,
                TargetListId = TargetListId,
                TargetListName = TargetListName,
                Name = copyName,
                
                // Coordinates and basic properties
                RightAscension = RightAscension,
                Declination = Declination,
                Description = Description,
                ObjectType = ObjectType,
                MagnitudeV = MagnitudeV,
                Distance = Distance,
                SizeMinArcmin = SizeMinArcmin,
                SizeMaxArcmin = SizeMaxArcmin,
                PA = PA,
                
                // Mosaic properties
                IsMosaic = IsMosaic,
                MosaicPanelsX = MosaicPanelsX,
                MosaicPanelsY = MosaicPanelsY,
                MosaicOverlapPercent = MosaicOverlapPercent,
                MosaicUseRotator = MosaicUseRotator,
                
                // Filter and tag properties
                RelevantFilters = new List<ECameraFilter>(RelevantFilters),
                UserTags = new List<string>(UserTags),
                
                // Embedded reference data
                DeepSkyObject = DeepSkyObject, // Reference type, shared reference is fine
                ObservatoryIds = ObservatoryIds?.ToList(),
                EquipmentIds = EquipmentIds?.ToList(),
                
                // Metadata and user content
                Priority = Priority,
                Notes = Notes,
                CreatedAt = preserveTimestamps ? CreatedAt : DateTime.UtcNow,
                UpdatedAt = preserveTimestamps ? UpdatedAt : DateTime.UtcNow,
                
                // Image fields
                AstroBinImageId = AstroBinImageId,
                AstroBinImageUrl = AstroBinImageUrl,
                HipsImageDataBase64 = HipsImageDataBase64,
                HipsImageContentType = HipsImageContentType,
                AstroBinCachedImageDataBase64 = AstroBinCachedImageDataBase64,
                AstroBinCachedImageContentType = AstroBinCachedImageContentType,
                ShowImage = ShowImage,
                
                // Active reminder
                ActiveReminder = ActiveReminder // Reference type, shared reference
            };

            return copy;
        }

        /// <summary>
        /// Apply update properties to this target using generic type matching
        /// Copies properties from an update request that have matching names and types
        /// </summary>
        /// <typeparam name="T">Type of the update request</typeparam>
        /// <param name="updateRequest">Object containing the update properties</param>
        /// <param name="observatories">Resolved observatory data (optional)</param>
        /// <param name="equipment">Resolved equipment data (optional)</param>
        /// <param name="deepSkyObject">Resolved DSO data (optional)</param>
        /// <param name="newId">Optional new ID to assign. If null, generates a new Guid.</param>
        /// <param name="preserveTimestamps">Whether to preserve original timestamps</param>
        /// <returns>A deep copy of the target list item with updates applied</returns>
        public TargetListItemDto DeepCopy<T>(
            T updateRequest,
            List<ObservatoryDto>? observatories = null,
            List<EquipmentDto>? equipment = null,
            DeepSkyObjectDto? deepSkyObject = null,
            Guid? newId = null,
            bool preserveTimestamps = false) where T : class
        {
            // This Id can still be replaced below if T has a property named Id, because a Guid
            // value is never null and so is always copied.
            var copyId = newId ?? Guid.NewGuid();
            // Start from a full copy so that properties the request lacks keep their current
            // values.
            var updated = DeepCopy(copyId, preserveTimestamps: preserveTimestamps);

            var updateType = typeof(T);
            var targetType = typeof(TargetListItemDto);

            // Copy properties with matching names and compatible types
            foreach (var updateProp in updateType.GetProperties())
            {
                // Matching is by name only. If the request's property type can't be assigned to
                // the target's type, SetValue throws an ArgumentException.
                var targetProp = targetType.GetProperty(updateProp.Name);
                if (targetProp != null && targetProp.CanWrite)
                {
                    var value = updateProp.GetValue(updateRequest);
                    // Null request values mean "leave unchanged". Non-nullable value types are
                    // never null, so a request's default false or 0 overwrites the current value.
                    // Request lists are assigned by reference, not copied.
                    if (value != null)
                    {
                        targetProp.SetValue(updated, value);
                    }
                }
            }

            // Apply resolved embedded data
            if (deepSkyObject != null)
            {
                // A null DSO argument keeps the copied or request-supplied DSO rather than
                // clearing it.
                updated.DeepSkyObject = deepSkyObject;
            }

            // Handle notes property explicitly if it exists in the update request
            var notesProp = updateType.GetProperty("Notes");
            // Unlike the loop above, this assigns even when the value is null. A request that has
            // a Notes property therefore clears the notes when it sends null.
            if (notesProp != null)
            {
                var notesValue = notesProp.GetValue(updateRequest) as string;
                updated.Notes = notesValue; // Explicitly set to override any mapping issues
            }

            return updated;
        }
    }
    /// <summary>
    /// Cached image for a target entry, stored as base64. Width and Height are in pixels, and the
    /// defaults describe a JPEG.
    /// </summary>
    public class TargetListItemImageDto
    {
        public Guid Id { get; set; }
        public Guid TargetListItemId { get; set; }

        /// <summary>
        /// Base64 encoded image data
        /// </summary>
        public string ImageDataBase64 { get; set; } = string.Empty;

        public int Width { get; set; }
        public int Height { get; set; }
        public double FieldOfView { get; set; }
        public string? SourceUrl { get; set; }
        public string? HipsSurvey { get; set; }
        public string Format { get; set; } = "jpg";
        public string ContentType { get; set; } = "image/jpeg";

        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
