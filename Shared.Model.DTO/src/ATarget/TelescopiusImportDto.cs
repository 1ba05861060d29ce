/*
 * Describes a CSV target import: a request with the raw CSV text and placement options, a row type
 * whose fields hold one entry's values, and a response with counts and failed items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Shared.Model.DTO.ATarget
{
    public class TelescopiusImportRowDto
    {
        public string CatalogueEntry { get; set; } = string.Empty;
        public string? FamiliarName { get; set; }
        public string? AlternativeEntries { get; set; }
        public string? ObjectType { get; set; }
        public string? Constellation { get; set; }
        public string? RightAscensionJ2000 { get; set; }
        public string? DeclinationJ2000 { get; set; }
        public double? Magnitude { get; set; }
        public string? Size { get; set; }
        public double? SurfaceBrightness { get; set; }
        public double? PositionAngle { get; set; }
        public string? Notes { get; set; }
        public string? Label { get; set; }
        /// <summary>
        /// Decimal coordinates sit beside the text forms RightAscensionJ2000 and DeclinationJ2000;
        /// both are optional.
        /// </summary>
        public double? RightAscensionDecimal { get; set; }
        public double? DeclinationDecimal { get; set; }
        public double? SizeArcmin { get; set; }
    }

    public class TelescopiusImportRequestDto
    {
        /// <summary>
        /// With DataAnnotations validation, Required rejects an empty string by default, so the
        /// string.Empty initializer fails unless CSV text is supplied.
        /// </summary>
        [Required]
        public string CsvContent { get; set; } = string.Empty;
        /// <summary>
        /// Both the existing list id and a new list name are optional; nothing here requires
        /// either.
        /// </summary>
        public Guid? TargetListId { get; set; }
        public string? NewTargetListName { get; set; }
        public bool ImportAsActiveTargets { get; set; }
        public Guid? ObservatoryId { get; set; }
        public Guid? EquipmentId { get; set; }
        public int DefaultPriority { get; set; } = 50;
    }

    public class TelescopiusImportResponseDto
    {
        public bool Success { get; set; }
        public int ImportedCount { get; set; }
        public int FailedCount { get; set; }
        public int MatchedCount { get; set; }
        public Guid TargetListId { get; set; }
        public string TargetListName { get; set; } = string.Empty;
        public List<string> FailedItems { get; set; } = new();
        public string? ErrorMessage { get; set; }
    }
}
