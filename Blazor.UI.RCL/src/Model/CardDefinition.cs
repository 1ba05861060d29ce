/*
 * Holds the layout defaults and display options for one dashboard card as a plain settings object
 * with no behaviour. Unset string fields start empty rather than null.
 */
namespace Blazor.UI.RCL.Model {
    public class CardDefinition {
        public string CardId { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string IconClass { get; set; } = "e-icons e-square";
        public string IconColorClass { get; set; } = "text-blue-500";
        public int DefaultColumn { get; set; } = 1;
        public int DefaultOrder { get; set; }
        public bool DefaultVisible { get; set; } = true;
        public int DefaultColumnSpan { get; set; } = 1;
        public bool SupportsFullscreen { get; set; }
        public bool ChildHandlesScroll { get; set; }
        /// <summary>
        /// CSS height limit for the card body, where "vh" is a share of the viewport height.
        /// </summary>
        public string ContentMaxHeight { get; set; } = "60vh";
    }
}
