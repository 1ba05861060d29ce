/*
 * Hosts the page containing the Blazor web view. It writes startup log entries around its
 * construction and around the web view's initializing and initialized events.
 */
using Blazor.UI.MauiHybrid.Services;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Blazor.UI.MauiHybrid.Components;
using Microsoft.Maui.Controls;
namespace Blazor.UI.MauiHybrid;

public partial class MainPage : ContentPage
{
    public MainPage()
    {
        StartupDiagnostics.Log("MainPage constructor entered");
        // Builds the controls declared in the page markup. The log lines on either side bracket
        // this step, so a failure inside it shows as an entry with no completion.
        InitializeComponent();
        StartupDiagnostics.Log("MainPage constructor completed");
    }

    private void OnBlazorWebViewInitializing(object? sender, BlazorWebViewInitializingEventArgs e)
    {
        StartupDiagnostics.Log("BlazorWebView initializing");
    }

    private void OnBlazorWebViewInitialized(object? sender, BlazorWebViewInitializedEventArgs e)
    {
        StartupDiagnostics.Log("BlazorWebView initialized");
    }
}
