/*
 * Defines nine base object type names as constants and gathers them in All for listing and lookup;
 * IsValid checks a string against that array.
 */
using System;

namespace Shared.Model.DTO.Master
{
    /// <summary>
    /// Static list of DSO base types
    /// </summary>
    public static class DSOBaseType
    {
        public const string DarkNebula = "Dark Nebula";
        public const string EmissionNebula = "Emission Nebula";
        public const string Galaxy = "Galaxy";
        public const string GroupOfGalaxies = "Group of Galaxies";
        public const string GlobularCluster = "Globular Cluster";
        public const string OpenCluster = "Open Cluster";
        public const string PlanetaryNebula = "Planetary Nebula";
        public const string ReflectionNebula = "Reflection Nebula";
        public const string SupernovaRemnant = "Supernova Remnant";

        /// <summary>
        /// All must list every constant above, since IsValid searches only this array.
        /// </summary>
        public static readonly string[] All =
        [
            DarkNebula,
            EmissionNebula,
            Galaxy,
            GroupOfGalaxies,
            GlobularCluster,
            OpenCluster,
            PlanetaryNebula,
            ReflectionNebula,
            SupernovaRemnant
        ];

        /// <summary>
        /// The ordinal comparison is case-sensitive, so "galaxy" fails while "Galaxy" passes; a
        /// null type returns false because no entry equals null.
        /// </summary>
        public static bool IsValid(string type)
        {
            return Array.Exists(All, t => t.Equals(type, StringComparison.Ordinal));
        }
    }
}
