/*
 * Opens another window showing a new MainPage, only on Windows; on other platforms the call
 * completes at once and does nothing.
 */
using Blazor.UI.RCL.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace Blazor.UI.MauiHybrid.Services;

public sealed class MauiAppWindowService : IAppWindowService
{
    public bool CanOpenAdditionalWindows =>
        DeviceInfo.Platform == DevicePlatform.WinUI;

    public Task OpenNewWindowAsync()
    {
        if (!CanOpenAdditionalWindows)
            return Task.CompletedTask;

        // The window is built and opened on the main thread, and if no application is current it
        // is not opened.
        return MainThread.InvokeOnMainThreadAsync(() =>
        {
            var window = new Microsoft.Maui.Controls.Window(new MainPage())
            {
                Title = "AstroManager"
            };

            Microsoft.Maui.Controls.Application.Current?.OpenWindow(window);
        });
    }
}
