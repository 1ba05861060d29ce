// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package, which no registry serves: only the members this program calls.
namespace Microsoft.AspNetCore.Components.WebView;

/// <summary>Raised once the platform web view is set up.</summary>
public class BlazorWebViewInitializedEventArgs : EventArgs
{
}
