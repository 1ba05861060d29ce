/*
 * Reads an optional eccentricity value from image history items by reflection, so the code runs
 * whether or not the DTO type has that property.
 */
using System.Reflection;
using Shared.Model.DTO.Client;

namespace Blazor.UI.RCL.Services {
    public static class ImageHistoryItemCompat {
        /// <summary>
        /// Looked up once when the type loads. It is null when the property does not exist, and
        /// then every call returns null.
        /// </summary>
        private static readonly PropertyInfo? EccentricityProperty =
            typeof(ImageHistoryItemDto).GetProperty("Eccentricity");

        public static double? GetOptionalEccentricity(this ImageHistoryItemDto image) {
            if (image is null || EccentricityProperty is null) {
                return null;
            }

            object? rawValue = EccentricityProperty.GetValue(image);
            return rawValue switch {
                null => null,
                double value => value,
                float value => value,
                decimal value => (double)value,
                int value => value,
                long value => value,
                _ => TryConvertToDouble(rawValue)
            };
        }

        private static double? TryConvertToDouble(object? rawValue) {
            try {
                return Convert.ToDouble(rawValue);
            } catch {
                return null;
            }
        }
    }
}
