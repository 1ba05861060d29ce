/*
 * Holds the editable fields of one target list entry as a form binds them: sky position, catalog
 * data with units, priority, mosaic layout, relevant filters and linked observatories and
 * equipment. All members are settable auto-properties with no logic. The defaults give a fresh
 * form a priority of 50, a single 1×1 mosaic panel with 10% overlap, and sizes in arcminutes.
 */
using Shared.Model.DTO.Settings;

namespace Shared.Model.ViewModel
{
    public class TargetListItemFormModel
    {
        public string Description { get; set; }
        public string Notes { get; set; }
        public Guid TargetListId { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// Nullable, unlike TargetListId, so an entry can exist without this id; Name defaults to
        /// an empty string rather than null.
        /// </summary>
        public Guid? DeepSkyObjectId { get; set; }
        public double RightAscension { get; set; }
        public double Declination { get; set; }
        public string ObjectType { get; set; }
        public double? MagnitudeV { get; set; }
        public double? Distance { get; set; }
        public DistanceUnit DistanceUnit { get; set; }
        public double? SizeMinArcmin { get; set; }
        public SizeUnit SizeMinUnit { get; set; } = SizeUnit.Arcminutes;
        public double? SizeMaxArcmin { get; set; }
        public SizeUnit SizeMaxUnit { get; set; } = SizeUnit.Arcminutes;
        public double? PA { get; set; }
        public int Priority { get; set; } = 50;

        public bool IsMosaic { get; set; }
        /// <summary>
        /// Panel counts start at 1, so an unchanged form describes a single frame rather than an
        /// empty grid.
        /// </summary>
        public int MosaicPanelsX { get; set; } = 1;
        public int MosaicPanelsY { get; set; } = 1;
        public double MosaicOverlapPercent { get; set; } = 10.0;
        public bool MosaicUseRotator { get; set; }
        public string SizeByEquipment { get; set; }

        public List<ECameraFilter> RelevantFilters { get; set; } = new();

        public List<Guid> ObservatoryIds { get; set; } = new();
        public List<Guid> EquipmentIds { get; set; } = new();
    }
}
