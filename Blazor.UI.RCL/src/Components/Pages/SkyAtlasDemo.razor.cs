/*
 * Runs a browser-side sky-viewer demo inside one page element by importing a JavaScript module
 * once and calling its destroy and initialize functions. After the first render, and again on
 * reload or version switch, the component shows a loading result, tears down any earlier viewer in
 * its container, initializes with the selected version, and keeps either the returned result or
 * the exception message. That result drives the status text and an indented JSON diagnostics dump
 * that can be copied to the clipboard. Disposal destroys the viewer before releasing the module
 * reference.
 */
using System.Text.Json;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Buttons;

namespace Blazor.UI.RCL.Components.Pages;

public partial class SkyAtlasDemo : ApplicationComponentBase, IAsyncDisposable
{
    private const string StableVersion = "3.6.5";
    private const string BetaVersion = "v3.7.1-beta";
    /// <summary>The aladin-lite package the start puts beside the library's scripts (Styles/package.json).</summary>
    private const string LocalVersion = "3.8.2";
    private const string LocalBuildUrl = "./_content/Blazor.UI.RCL/lib/aladin-lite/aladin.js";

    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    /// <summary>
    /// A new GUID in "N" format gives a hyphen-free suffix, so each component instance targets its
    /// own element; both destroy and initialize receive this same id.
    /// </summary>
    private readonly string _containerId = $"aladin-v3-demo-{Guid.NewGuid():N}";
    private string _selectedVersion = LocalVersion;
    private IJSObjectReference? _module;
    private DemoResult? _result;
    private bool _isLoading;
    private string? _copyFeedback;

    private bool IsSuccess => _result?.Success ?? false;
    private string CurrentStateText => _isLoading ? "Initializing demo..." : _result?.Message ?? "Not initialized";
    /// <summary>
    /// Before any initialization, a default-valued placeholder is serialized, so the diagnostics
    /// panel always has content.
    /// </summary>
    private string DiagnosticsText => JsonSerializer.Serialize(_result ?? DemoResult.CreatePlaceholder(), new JsonSerializerOptions { WriteIndented = true });

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only the first render starts the demo; later renders would otherwise re-run
        // initialization on every state change.
        if (!firstRender) return;
        await EnsureModuleAsync();
        await InitializeDemoAsync();
    }

    private async Task ReloadDemoAsync()
    {
        await EnsureModuleAsync();
        await InitializeDemoAsync();
    }

    private async Task SwitchVersionAsync(string version)
    {
        // Selecting the version that is already active does nothing, so no reload happens.
        if (_selectedVersion == version) return;

        _selectedVersion = version;
        // Any earlier copy message described the previous version's diagnostics, so it is cleared.
        _copyFeedback = null;
        await ReloadDemoAsync();
    }

    private string GetVersionButtonClass(string version)
        => string.Equals(_selectedVersion, version, StringComparison.Ordinal) ? "is-active" : string.Empty;

    private async Task EnsureModuleAsync()
    {
        // The import runs only while the reference is null, so every later reload reuses the same
        // module.
        _module ??= await JSRuntime.InvokeAsync<IJSObjectReference>(
            "import",
            "./_content/Blazor.UI.RCL/js/aladin-v3-demo.js?v=20260519-1");
    }

    private async Task InitializeDemoAsync()
    {
        if (_module == null)
        {
            return;
        }

        _isLoading = true;
        _result = DemoResult.CreateLoading();
        // Rendering here, before the awaited interop calls, lets the loading text show while
        // initialization runs.
        await InvokeAsync(StateHasChanged);

        try
        {
            // Destroying first means re-initializing the same container never stacks a second
            // viewer; on the first load the container is still empty.
            await _module.InvokeVoidAsync("destroyAladinV3Demo", _containerId);
            _result = await _module.InvokeAsync<DemoResult>("initializeAladinV3Demo", _containerId, new { version = _selectedVersion });
        }
        catch (Exception ex)
        {
            // Any interop failure becomes a failed result that carries the exception text, which
            // then appears as the current state and in the diagnostics.
            _result = DemoResult.CreateFailure(ex.Message);
        }
        finally
        {
            // This runs in finally, so the loading flag is cleared on success and on failure
            // alike.
            _isLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task CopyDiagnosticsAsync()
    {
        try
        {
            // A rejected clipboard write arrives here as an exception and is shown as feedback
            // instead of propagating.
            await JSRuntime.InvokeVoidAsync("navigator.clipboard.writeText", DiagnosticsText);
            _copyFeedback = "Diagnostics copied to clipboard.";
        }
        catch (Exception ex)
        {
            _copyFeedback = "Copy failed: " + ex.Message;
        }

        await InvokeAsync(StateHasChanged);
    }

    public async ValueTask DisposeAsync()
    {
        if (_module == null)
        {
            return;
        }

        try
        {
            // The viewer is destroyed while the module is still usable, and only then is the
            // module reference disposed.
            await _module.InvokeVoidAsync("destroyAladinV3Demo", _containerId);
            await _module.DisposeAsync();
        }
        catch
        {
        }
    }

    /// <summary>
    /// The object returned by the initialize call is deserialized into this type; its initializer
    /// defaults fill any field that the returned object leaves out, and they also form the
    /// placeholder.
    /// </summary>
    private sealed class DemoResult
    {
        public bool Success { get; set; }
        public string Version { get; set; } = LocalVersion;
        public string Message { get; set; } = "Not initialized";
        public string BuildUrl { get; set; } = LocalBuildUrl;
        public string JqueryUrl { get; set; } = "https://code.jquery.com/jquery-1.12.1.min.js";
        public string Survey { get; set; } = "P/DSS2/color";
        public string Target { get; set; } = "10.6847083 41.26875";
        public double Fov { get; set; } = 4;
        public string UserAgent { get; set; } = string.Empty;
        public string Platform { get; set; } = string.Empty;
        public bool HasNamespace { get; set; }
        public bool HasAladinFactory { get; set; }
        public bool HasInitPromise { get; set; }
        public string HiddenAladinError { get; set; } = string.Empty;

        public static DemoResult CreateLoading() => new()
        {
            Message = "Initializing demo..."
        };

        public static DemoResult CreateFailure(string message) => new()
        {
            Success = false,
            Message = message
        };

        public static DemoResult CreatePlaceholder() => new();
    }
}
