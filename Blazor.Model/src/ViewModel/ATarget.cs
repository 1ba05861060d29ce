using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;

namespace Blazor.Model.ViewModel;

/// <summary>
/// Request model for updating a target list item with fields matching the editor UI
/// </summary>
public class UpdateTargetListItemRequest
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Defaults to 50 when no priority is supplied.
    /// </summary>
    public int Priority { get; set; } = 50;
    public Guid TargetListId { get; set; }
    public Guid? DeepSkyObjectId { get; set; }
    public double RightAscension { get; set; }
    public double Declination { get; set; }
    public string? ObjectType { get; set; }
    public double? MagnitudeV { get; set; }
    public double? Distance { get; set; }
    public double? SizeMinArcmin { get; set; }
    public double? SizeMaxArcmin { get; set; }
    public double? PA { get; set; }
    public bool IsMosaic { get; set; }
    /// <summary>
    /// Panel counts default to 0 and are copied as they are; this model applies no minimum.
    /// </summary>
    public int MosaicPanelsX { get; set; }
    public int MosaicPanelsY { get; set; }
    public bool MosaicUseRotator { get; set; }
    public double MosaicOverlapPercent { get; set; }
    /// <summary>
    /// Whether the target image should be shown
    /// </summary>
    public bool ShowImage { get; set; } = true;
    /// <summary>
    /// The three lists are passed by reference into the DTO, so editing the request after ToDto
    /// also changes the DTO.
    /// </summary>
    public List<ECameraFilter> RelevantFilters { get; set; } = new();
    public List<Guid> ObservatoryIds { get; set; } = new();
    public List<Guid> EquipmentIds { get; set; } = new();

    /// <summary>
    /// Cached HiPS preview image as Base64 (JPEG or PNG)
    /// </summary>
    public string? HipsImageDataBase64 { get; set; }

    /// <summary>
    /// Content type of the cached HiPS image (image/jpeg or image/png)
    /// </summary>
    public string? HipsImageContentType { get; set; }

    /// <summary>
    /// Converts this request to a TargetListItemDto for database update
    /// </summary>
    public TargetListItemDto ToDto()
    {
        // DeepSkyObjectId is not copied, so any value set on the request is lost in this
        // conversion.
        return new TargetListItemDto
        {
            Id = Id,
            Name = Name,
            Description = Description,
            Notes = Notes,
            Priority = Priority,
            TargetListId = TargetListId,
            // DeepSkyObjectId is not stored on TargetListItem per the current TargetListItemDto shape
            RightAscension = RightAscension,
            Declination = Declination,
            ObjectType = ObjectType,
            MagnitudeV = MagnitudeV,
            Distance = Distance,
            SizeMinArcmin = SizeMinArcmin,
            SizeMaxArcmin = SizeMaxArcmin,
            PA = PA,
            IsMosaic = IsMosaic,
            MosaicPanelsX = MosaicPanelsX,
            MosaicPanelsY = MosaicPanelsY,
            MosaicUseRotator = MosaicUseRotator,
            MosaicOverlapPercent = MosaicOverlapPercent,
            RelevantFilters = RelevantFilters,
            ObservatoryIds = ObservatoryIds,
            EquipmentIds = EquipmentIds,
            HipsImageDataBase64 = HipsImageDataBase64,
            HipsImageContentType = HipsImageContentType,
            ShowImage = ShowImage
        };
    }
}

/// <summary>
/// View model for target search results, including DSO properties and target list info
/// </summary>
public class TargetSearchResult
{
    // Target properties
    public Guid Id { get; set; }
    /// <summary>
    /// These are the fields copied by ToUpdateRequest; changing one here needs a matching change
    /// there.
    /// </summary>
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public string? ObjectType { get; set; }
    public int Priority { get; set; }
    public double? MagnitudeV { get; set; }
    public double RightAscension { get; set; }
    public double Declination { get; set; }

    // Size @ Orientation
    public double? SizeMinArcmin { get; set; }
    public double? SizeMaxArcmin { get; set; }
    /// <summary>
    /// Unlike the update request, PA here is not nullable, so a missing angle reaches the update as
    /// 0.
    /// </summary>
    public double PA { get; set; }

    // Mosaic
    public bool IsMosaic { get; set; }
    public int MosaicPanelsX { get; set; }
    public int MosaicPanelsY { get; set; }
    public bool MosaicUseRotator { get; set; }
    public double MosaicOverlapPercent { get; set; }

    /// <summary>
    /// These may be null in results; ToUpdateRequest replaces null with an empty list.
    /// </summary>
    public List<ECameraFilter>? RelevantFilters { get; set; }
    public List<Guid>? ObservatoryIds { get; set; }
    public List<Guid>? EquipmentIds { get; set; }
    public object? Equipment { get; set; }

    // List relationship properties (singular - constraint to one list)
    public Guid TargetListId { get; set; }
    /// <summary>
    /// This is only for display and is not carried into ToUpdateRequest.
    /// </summary>
    public string TargetListName { get; set; } = "";

    // DSO information (may not exist if DSO not in local library)
    public DeepSkyObjectDto? DeepSkyObject { get; set; }

    // Opposition date for the target (calculated from coordinates)
    public DateTime? NextOppositionDate { get; set; }

    // Cached HiPS preview image (Base64) - stored alongside the target
    public string? HipsImageDataBase64 { get; set; }

    // Cached HiPS preview image content type (image/jpeg or image/png)
    public string? HipsImageContentType { get; set; }

    /// <summary>
    /// Whether the target image should be shown
    /// </summary>
    public bool ShowImage { get; set; } = true;

    /// <summary>
    /// Cached AstroBin DSO thumbnail image identifier for offline access.
    /// </summary>
    public string? AstroBinImageId { get; set; }

    /// <summary>
    /// Cached AstroBin DSO thumbnail image URL for offline access.
    /// </summary>
    public string? AstroBinImageUrl { get; set; }

    /// <summary>
    /// Cached AstroBin DSO thumbnail image as Base64 for offline access.
    /// </summary>
    public string? AstroBinCachedImageDataBase64 { get; set; }

    /// <summary>
    /// Cached AstroBin DSO thumbnail image content type for offline access.
    /// </summary>
    public string? AstroBinCachedImageContentType { get; set; }

    // Notes & reminder
    /// <summary>
    /// The most urgent active reminder tied to this target, or null if none exists.
    /// </summary>
    public TargetReminderDto? ActiveReminder { get; set; }

    /// <summary>
    /// Freeform notes recorded for this target.
    /// </summary>
    public string? Notes { get; set; }

    /// <summary>
    /// Distance to the object in light-years, if known.
    /// </summary>
    public double? Distance { get; set; }

    /// <summary>
    /// Selected equipment profile, if any.
    /// </summary>
    public Guid? SelectedEquipmentId { get; set; }

    /// <summary>
    /// Converts this target search result to an UpdateTargetListItemRequest
    /// </summary>
    public UpdateTargetListItemRequest ToUpdateRequest()
    {
        // The HiPS image fields and ShowImage are copied, so saving the request keeps a cached
        // preview and the image visibility as they are.
        return new UpdateTargetListItemRequest
        {
            Id = Id,
            Name = Name,
            Description = Description,
            Notes = Notes,
            Priority = Priority,
            TargetListId = TargetListId,
            DeepSkyObjectId = DeepSkyObject?.Id,
            RightAscension = RightAscension,
            Declination = Declination,
            ObjectType = ObjectType,
            MagnitudeV = MagnitudeV,
            Distance = Distance,
            SizeMinArcmin = SizeMinArcmin,
            SizeMaxArcmin = SizeMaxArcmin,
            PA = PA,
            IsMosaic = IsMosaic,
            MosaicPanelsX = MosaicPanelsX,
            MosaicPanelsY = MosaicPanelsY,
            MosaicUseRotator = MosaicUseRotator,
            MosaicOverlapPercent = MosaicOverlapPercent,
            RelevantFilters = RelevantFilters ?? new List<ECameraFilter>(),
            ObservatoryIds = ObservatoryIds ?? new List<Guid>(),
            EquipmentIds = EquipmentIds ?? new List<Guid>(),
            HipsImageDataBase64 = HipsImageDataBase64,
            HipsImageContentType = HipsImageContentType,
            ShowImage = ShowImage
        };
    }
}

/// <summary>
/// Option for priority range dropdown
/// </summary>
public class PriorityRangeOption
{
    /// <summary>
    /// Both bounds are plain values; this class does not check that MinValue is not greater than
    /// MaxValue.
    /// </summary>
    public int MinValue { get; set; }
    public int MaxValue { get; set; }
    public string Text { get; set; } = "";
}

/// <summary>
/// Option for object type dropdown
/// </summary>
public class ObjectTypeOption
{
    public string Value { get; set; } = "";
    public string Text { get; set; } = "";
}
