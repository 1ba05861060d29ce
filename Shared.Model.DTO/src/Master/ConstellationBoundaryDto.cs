using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Model.DTO.Master
{
    /// <summary>
    /// DTO for constellation boundaries (polygons)
    /// </summary>
    public class ConstellationBoundaryDto
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Allows up to 10 characters, while ConstellationDto.Abbreviation allows 3.
        /// </summary>
        [Required]
        [MaxLength(10)]
        public string Abbreviation { get; set; } // unique constellation identifier
        [Required]
        [MaxLength(50)]
        public string Name { get; set; } // Ophiuchus

        /// <summary>
        /// On non-nullable doubles, [Required] never fails, since a default of 0 always counts as
        /// present.
        /// </summary>
        [Required]
        public double MinRightAscension { get; set; } // RA bounds
        [Required]
        public double MaxRightAscension { get; set; }
        /// <summary>
        /// A simple min/max box around the boundary; the polygon itself is not carried.
        /// </summary>
        [Required]
        public double MinDeclination { get; set; } // Dec bounds
        [Required]
        public double MaxDeclination { get; set; }
    }
}
