// Stand-in for the Cropper.Blazor package, which no registry serves: only the members this program calls.
using Cropper.Blazor.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Cropper.Blazor.Services;

/// <summary>
/// Loads the cropper script (wwwroot/cropper.js) once per scope and starts croppers on elements.
/// The module stays loaded for the life of the page.
/// </summary>
public sealed class CropperJsInterop
{
    private const string ModulePath = "./_content/Cropper.Blazor/cropper.js";

    private readonly IJSRuntime _jsRuntime;
    private Task<IJSObjectReference>? _module;

    public CropperJsInterop(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    internal async ValueTask<IJSObjectReference> InitCropperAsync(ElementReference root, ElementReference image, Options options)
    {
        _module ??= _jsRuntime.InvokeAsync<IJSObjectReference>("import", ModulePath).AsTask();
        var module = await _module;
        return await module.InvokeAsync<IJSObjectReference>("init", root, image, options);
    }
}
