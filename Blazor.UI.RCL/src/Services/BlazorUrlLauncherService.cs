using Microsoft.JSInterop;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Opens a URL in a new browser tab through window.open.
/// </summary>
public class BlazorUrlLauncherService : IUrlLauncherService
{
    private readonly IJSRuntime _jsRuntime;

    public BlazorUrlLauncherService(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    public async Task OpenUrlAsync(string url)
    {
        await _jsRuntime.InvokeVoidAsync("open", url, "_blank");
    }
}
