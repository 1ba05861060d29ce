// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package, which no registry serves: only the members this program calls.
using Microsoft.Maui.Controls;

// Pages name BlazorWebView and RootComponent in the default MAUI XAML namespace.
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]
