// Stand-in for the Syncfusion.Blazor package, which no registry serves: the SplitButtons namespace.
namespace Syncfusion.Blazor.SplitButtons;

/// <summary>A menu item as the menu event reports it.</summary>
public class DropDownMenuItem
{
    public string? Id { get; set; }
    public string? Text { get; set; }
}

/// <summary>What a drop-down menu reports when an item is chosen.</summary>
public class MenuEventArgs
{
    public DropDownMenuItem Item { get; set; } = new();
}

/// <summary>What a menu reports when an item is clicked.</summary>
public class ItemClickEventArgs
{
    public bool IsInteracted { get; set; }
}
