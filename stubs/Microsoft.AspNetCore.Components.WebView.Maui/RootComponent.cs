// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package, which no registry serves: only the members this program calls.
namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>A component type and the CSS selector of the host page element it is rendered into.</summary>
public class RootComponent
{
    public string? Selector { get; set; }

    public Type? ComponentType { get; set; }
}
