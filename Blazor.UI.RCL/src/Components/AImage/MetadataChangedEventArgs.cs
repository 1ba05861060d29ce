using System.Linq;

namespace Blazor.UI.RCL.Components.AImage
{
    /// <summary>
    /// Event args providing the user-edited metadata values from the overlay form.
    /// </summary>
    public class MetadataChangedEventArgs
    {
        /// <summary>
        /// All values are nullable so a field the user left blank or cleared stays null rather than
        /// a default like zero.
        /// </summary>
        public string? ObjectName { get; set; }
        public string? Camera { get; set; }
        public string? Telescope { get; set; }
        /// <summary>
        /// Units and angle format are not fixed here, so sender and receivers must agree on them.
        /// </summary>
        public double? RightAscension { get; set; }
        public double? Declination { get; set; }
        public double? FocalLength { get; set; }
        public double? SiteLatitude { get; set; }
        public double? SiteLongitude { get; set; }
    }
}
