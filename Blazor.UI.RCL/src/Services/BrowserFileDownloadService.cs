using Microsoft.JSInterop;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Hands the bytes to the browser as a download (window.downloadFile in wwwroot/js/app.js); the
/// browser decides where the file goes and whether it is opened.
/// </summary>
public class BrowserFileDownloadService : IFileDownloadService
{
    private readonly IJSRuntime _jsRuntime;

    public BrowserFileDownloadService(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    /// <summary>
    /// Returns false when the browser side refused the download.
    /// </summary>
    public async Task<bool> SaveAndOpenFileAsync(string fileName, byte[] content, string mimeType)
    {
        try
        {
            await _jsRuntime.InvokeVoidAsync("downloadFile", fileName, Convert.ToBase64String(content), mimeType);
            return true;
        }
        catch (JSException)
        {
            return false;
        }
    }
}
