/*
 * Wraps the browser's geolocation calls through JS interop: each method calls a function on a
 * global geolocationService script object and maps its reply to .NET types. The support check and
 * the permission request turn any failure into a fallback value. A failed position request is
 * rethrown as an InvalidOperationException, so only that call needs error handling by the caller.
 */
using Microsoft.JSInterop;

namespace Blazor.Services.View.Helper;

public interface IGeolocationService
{
    Task<bool> IsGeolocationSupportedAsync();
    Task<string> RequestPermissionAsync();
    Task<GeolocationResult> GetCurrentPositionAsync();
}

public class GeolocationResult
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double Accuracy { get; set; }
    public long Timestamp { get; set; }
}

public class GeolocationService : IGeolocationService
{
    private readonly IJSRuntime _jsRuntime;

    public GeolocationService(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    public async Task<bool> IsGeolocationSupportedAsync()
    {
        try
        {
            return await _jsRuntime.InvokeAsync<bool>("geolocationService.isSupported");
        }
        catch
        {
            return false;
        }
    }

    public async Task<string> RequestPermissionAsync()
    {
        try
        {
            return await _jsRuntime.InvokeAsync<string>("geolocationService.requestPermission");
        }
        catch
        {
            return "unsupported";
        }
    }

    public async Task<GeolocationResult> GetCurrentPositionAsync()
    {
        try
        {
            var result = await _jsRuntime.InvokeAsync<GeolocationResult>("geolocationService.getCurrentPosition");
            return result;
        }
        catch (JSException ex)
        {
            // Only JSException is wrapped here; exceptions of any other type pass through
            // unchanged.
            throw new InvalidOperationException($"Failed to get current position: {ex.Message}", ex);
        }
    }
}
