// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package, which no registry serves: only the members this program calls.
using System.Collections.ObjectModel;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>The root components of one <see cref="BlazorWebView"/>.</summary>
public class RootComponentsCollection : ObservableCollection<RootComponent>
{
}
