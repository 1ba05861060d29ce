namespace Blazor.UI.RCL.Components.Common
{
    /// <summary>
    /// One entry of an AmDropdownMenu: a selectable item, a separator or a section header.
    /// </summary>
    public class AmDropdownItem
    {
        public string Id { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        public string? IconCss { get; set; }
        public string? CssClass { get; set; }
        public bool IsSeparator { get; set; }
        public bool IsSectionHeader { get; set; }
        public bool Disabled { get; set; }
        public bool KeepOpenOnClick { get; set; }
    }
}
