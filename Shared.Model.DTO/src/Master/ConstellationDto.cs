namespace Shared.Model.DTO.Master
{
    using System;
    using System.ComponentModel.DataAnnotations;
    public class ConstellationDto
    {
        public Guid Id { get; set; }

        [Required]
        [MaxLength(20)]
        public string Name { get; set; } // Ursa Minor

        [Required]
        [MaxLength(3)]
        public string Abbreviation { get; set; } // UMi

        [Required]
        [MaxLength(20)]
        public string GenitiveForm { get; set; } // Ursae Minoris

        [MaxLength(20)]
        public string? Family { get; set; } // "Northern sky", "Northern zodiac",...

        /// <summary>
        /// Hours, so 18.5 means 18h30m, not degrees.
        /// </summary>
        public double RightAscension { get; set; } //  the decimal format (0 to 24)

        public double Declination { get; set; } // the decimal format (-90 to +90)

        /// <summary>
        /// Fraction of the whole sky; for example 0.05 is five percent.
        /// </summary>
        public double Area { get; set; } // the area of a constellation relative to the whole sky (88 in total), values are 0 to 1 - 1 full sky

        public int MainStars { get; set; } // main stars for Constellation
        /// <summary>
        /// Produces text like "Ursa Minor (UMi.)", with the period inside the parentheses.
        /// </summary>
        public override string ToString()
        {
            return $"{this.Name} ({this.Abbreviation}.)";
        }
    }
}
