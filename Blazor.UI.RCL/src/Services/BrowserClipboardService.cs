/*
 * Reads and writes the browser clipboard through JS interop. If the browser rejects the promise,
 * for example because access is denied, the call throws JSException.
 */
using Microsoft.JSInterop;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Reads and writes the clipboard through the browser's navigator.clipboard.
/// </summary>
public class BrowserClipboardService : IClipboardService
{
    private readonly IJSRuntime _jsRuntime;

    public BrowserClipboardService(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    public async Task SetTextAsync(string text)
    {
        await _jsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", text);
    }

    public async Task<string> GetTextAsync()
    {
        // A null result from readText comes back as an empty string, so callers never get null.
        return await _jsRuntime.InvokeAsync<string>("navigator.clipboard.readText") ?? string.Empty;
    }
}
