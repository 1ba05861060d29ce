/*
 * Renders sky atlas, client status and settings components with bUnit against the program's own
 * service registrations. HTTP calls are answered by an in-memory handler, and JavaScript calls are
 * recorded by loose JS interop. Each test calls Register before anything else. The atlas tests
 * then set up the module's calls and assert on what the component sent to JavaScript: start
 * coordinates, overlay frames, a CSV download and the number of start attempts. The status test
 * pushes an update through the hub service's private handler and waits for the markup to change.
 */
using System.Net;
using System.Reflection;
using System.Text.Json;
using Blazor.Services.Api.Client;
using Blazor.UI.RCL.Components.Client;
using Blazor.UI.RCL.Components.Pages;
using Blazor.UI.RCL.Extensions;
using Blazor.UI.RCL.Services;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.DTO.Client;

namespace Blazor.Tests;

public class SkyAtlasTests
{
    /// <summary>
    /// The module path the atlas imports. SetupModule on this path lets a test answer and record
    /// the module's calls.
    /// </summary>
    private const string SkyAtlasModule = "./_content/Blazor.UI.RCL/js/sky-atlas.js";

    /// <summary>Answers GET requests by path with the JSON the test put there; anything else is 404.</summary>
    private sealed class Backend : HttpMessageHandler
    {
        /// <summary>
        /// Keys combine method and path, for example "GET /api/...". The query string is not part
        /// of the key.
        /// </summary>
        public readonly Dictionary<string, string> Routes = new();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The response always carries JSON content, which is empty for a 404.
            var found = Routes.TryGetValue($"{request.Method} {request.RequestUri!.AbsolutePath}", out var body);
            return Task.FromResult(new HttpResponseMessage(found ? HttpStatusCode.OK : HttpStatusCode.NotFound)
            {
                Content = new StringContent(found ? body! : "", System.Text.Encoding.UTF8, "application/json")
            });
        }
    }

    /// <summary>The program's registrations, with the "WebAPI" client sent to the test's backend.</summary>
    private static Backend Register(BunitContext ctx)
    {
        var backend = new Backend();
        // Loose mode returns default results for JavaScript calls that no test set up, instead of
        // failing the render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        ctx.Services.AddMemoryCache();
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        // Both dispatcher interfaces, one from each project, are registered with their Immediate
        // implementation.
        ctx.Services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.Interfaces.IUiThreadDispatcher, Blazor.UI.RCL.Services.ImmediateUiThreadDispatcher>();
        // Both named clients use the same Backend instance, so a route added once answers calls
        // made through either name.
        ctx.Services.AddHttpClient("WebAPI", c => c.BaseAddress = new Uri("http://api.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClient("PublicAPI", c => c.BaseAddress = new Uri("http://api.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddScoped<IPlatformDetectionService, PlatformDetectionService>();
        ctx.Services.AddScoped<IClipboardService, BrowserClipboardService>();
        ctx.Services.AddScoped<ISkyAtlasService, SkyAtlasService>();
        ctx.Services.AddScoped<IFovOverlayService, FovOverlayService>();
        // The program's own extension registrations are added on top of the services registered
        // above.
        ctx.Services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();
        ctx.AddAuthorization();
        // The backend is returned so a test can add routes before it renders.
        return backend;
    }

    [Fact]
    public void SkyAtlasPage_StartsTheViewerAtTheTargetFromTheAddress()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        var module = ctx.JSInterop.SetupModule(SkyAtlasModule);
        // Answering true for any arguments counts as a successful viewer start.
        module.Setup<bool>("initializeSkyAtlas", _ => true).SetResult(true);
        // Navigation happens before rendering, so the page reads ra, dec and name from the query.
        // The %20 decodes to "M 42".
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/sky-atlas?ra=83.8221&dec=-5.3911&name=M%2042");

        var cut = ctx.Render<SkyAtlas>();

        cut.WaitForAssertion(() => Assert.Single(module.Invocations, i => i.Identifier == "initializeSkyAtlas"));
        var init = module.Invocations.Single(i => i.Identifier == "initializeSkyAtlas");
        // The first argument is the container element id, and that element must exist in the
        // rendered markup.
        var containerId = Assert.IsType<string>(init.Arguments[0]);
        Assert.NotNull(cut.Find($"#{containerId}"));
        // The options object is serialized and parsed again, so its ra and dec can be read by
        // property name whatever its runtime type is.
        using var options = JsonDocument.Parse(JsonSerializer.Serialize(init.Arguments[1]));
        Assert.Equal(83.8221, options.RootElement.GetProperty("ra").GetDouble(), 4);
        Assert.Equal(-5.3911, options.RootElement.GetProperty("dec").GetDouble(), 4);
        cut.WaitForAssertion(() => Assert.Contains("M 42", cut.Markup));
    }

    [Fact]
    public void SkyAtlasPage_AViewerThatDoesNotStartIsTriedAgainThenReported()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        var module = ctx.JSInterop.SetupModule(SkyAtlasModule);
        // A false result counts as a failed start and leads to a retry.
        module.Setup<bool>("initializeSkyAtlas", _ => true).SetResult(false);

        var cut = ctx.Render<SkyAtlas>();

        // The first start and three retries, then the error is shown.
        cut.WaitForAssertion(() => Assert.Equal(4, module.Invocations.Count(i => i.Identifier == "initializeSkyAtlas")));
        // The markup is checked for the resource key itself, not for translated text.
        cut.WaitForAssertion(() => Assert.Contains("SkyAtlasCouldNotBeLoaded", cut.Markup));
    }

    [Fact]
    public void SkyAtlas_InSessionModeStartsAtTheMountAndAsksToSlewInHours()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        var module = ctx.JSInterop.SetupModule(SkyAtlasModule);
        module.Setup<bool>("initializeSkyAtlas", _ => true).SetResult(true);
        // The current view centre is RA 90°, Dec 20°. The slew request below is taken from it.
        module.Setup<double[]?>("getSkyAtlasCenter", _ => true).SetResult(new[] { 90.0, 20.0 });
        (double Ra, double Dec, bool Sync)? slew = null;

        // The mount position is given in RA hours, but the atlas options use degrees.
        var cut = ctx.Render<Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common.SkyAtlasComponent>(p => p
            .Add(c => c.SessionMode, true)
            .Add(c => c.ShowSidePanel, false)
            .Add(c => c.MountRaHours, 5.5)
            .Add(c => c.MountDec, -5.0)
            .Add(c => c.FieldOfViewDegrees, 5d)
            .Add(c => c.OnSlewRequested, args => slew = args));

        cut.WaitForAssertion(() => Assert.Single(module.Invocations, i => i.Identifier == "initializeSkyAtlas"));
        using var options = JsonDocument.Parse(JsonSerializer.Serialize(module.Invocations.Single(i => i.Identifier == "initializeSkyAtlas").Arguments[1]));
        // 5.5 h × 15 = 82.5°.
        Assert.Equal(82.5, options.RootElement.GetProperty("ra").GetDouble(), 6);
        Assert.Equal(-5.0, options.RootElement.GetProperty("dec").GetDouble(), 6);
        Assert.Equal(5.0, options.RootElement.GetProperty("fov").GetDouble(), 6);

        cut.Find("button.sky-atlas__slew").Click();

        // The 90° centre converts back to 90 / 15 = 6 h, Dec stays at 20°, and the request asks
        // for no sync.
        cut.WaitForAssertion(() => Assert.Equal((6.0, 20.0, false), slew));
    }

    [Fact]
    public void SkyAtlas_TheEquipmentPanelAddsTheEquipmentAsOneFrameOnTheMap()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        var module = ctx.JSInterop.SetupModule(SkyAtlasModule);
        module.Setup<bool>("initializeSkyAtlas", _ => true).SetResult(true);
        // Equipment comes from the session data service, so setting it before rendering puts it in
        // the panel.
        ctx.Services.GetRequiredService<Blazor.Model.SessionData.SessionData>().Equipments = new()
        {
            new()
            {
                Id = Guid.NewGuid(),
                NameOfEquipment = "Refractor 80/480 + mono camera",
                Camera = new() { Name = "Mono camera", PixelSize = 3.76, PixelX = 6248, PixelY = 4176 },
                Telescope = new() { NameTelescope = "Refractor 80/480", FocalLength = 480 }
            }
        };

        var cut = ctx.Render<Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common.SkyAtlasComponent>(p => p.Add(c => c.ShowSidePanel, false));
        cut.WaitForAssertion(() => Assert.Single(module.Invocations, i => i.Identifier == "initializeSkyAtlas"));
        // Opens the equipment panel, chooses to add an overlay, then confirms with the Add button.
        cut.Find("button.sky-atlas__toggle--equipment").Click();
        cut.Find("button[title='Add Equipment as Overlay']").Click();
        cut.FindAll("button").Single(b => b.TextContent.Contains("Add") && b.ClassList.Contains("whitespace-nowrap")).Click();

        // The last overlay call carries the final set of frames, passed as its second argument.
        using var overlays = JsonDocument.Parse(JsonSerializer.Serialize(module.Invocations.Last(i => i.Identifier == "setSkyAtlasEquipmentOverlays").Arguments[1]));
        var frame = Assert.Single(overlays.RootElement.EnumerateArray());
        // Plate scale 3.76 µm × 206.265 / 480 mm ≈ 1.616″ per pixel, × 6248 px ≈ 10095″, / 60 ≈
        // 168.3′. A precision of 0 compares the values rounded to whole units.
        Assert.Equal(6248 * 3.76 / 480 * 206.265 / 60, frame.GetProperty("Width").GetDouble(), 0);
    }

    [Fact]
    public void SkyAtlas_TheFrameEditorExportsTheMosaicPanelsDrawnAsCsv()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        var module = ctx.JSInterop.SetupModule(SkyAtlasModule);
        module.Setup<bool>("initializeSkyAtlas", _ => true).SetResult(true);
        // The atlas's panel type is its own, so its four panels are answered through reflection.
        var panelType = typeof(Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common.SkyAtlasComponent).GetNestedType("MosaicPanel", BindingFlags.NonPublic)!;
        // A List of the nested type is built so the answer matches the type the component asks
        // for.
        var panels = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(panelType))!;
        // Four panels at RA 311.4° plus a tenth per index, Dec 30.7° and 45° rotation.
        for (var i = 0; i < 4; i++) panels.Add(Activator.CreateInstance(panelType, i, 311.4 + i / 10d, 30.7, 45d));
        // Setup<T> is generic in its result type, so it is found and closed over the runtime list
        // type through reflection.
        var handler = typeof(BunitJSInteropSetupExtensions).GetMethod("Setup", new[] { typeof(BunitJSInterop), typeof(string), typeof(InvocationMatcher) })!
            .MakeGenericMethod(panels.GetType()).Invoke(null, new object[] { ctx.JSInterop, "calculateMosaicPanels", (InvocationMatcher)(_ => true) })!;
        // SetResult is also called through reflection, on the handler that Setup returned.
        handler.GetType().GetMethod("SetResult")!.Invoke(handler, new object[] { panels });
        ctx.Services.GetRequiredService<Blazor.Model.SessionData.SessionData>().Equipments = new()
        {
            new()
            {
                // The overlay is locked at RA 311.4°, Dec 30.7°, with 45° rotation and a 2 × 2
                // mosaic, which matches the four panels answered above.
                Id = Guid.NewGuid(), NameOfEquipment = "Refractor", ShowAsOverlay = true, IsOverlayVisible = true,
                IsPositionLocked = true, LockedRA = 311.4, LockedDec = 30.7, OverlayRotationDegrees = 45,
                EnableMosaic = true, MosaicPanelsX = 2, MosaicPanelsY = 2,
                Camera = new() { PixelSize = 3.76, PixelX = 6248, PixelY = 4176 },
                Telescope = new() { FocalLength = 480 }
            }
        };

        var cut = ctx.Render<Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common.SkyAtlasComponent>(p => p.Add(c => c.ShowSidePanel, false));
        cut.WaitForAssertion(() => Assert.Single(module.Invocations, i => i.Identifier == "initializeSkyAtlas"));
        cut.Find("button.sky-atlas__toggle--equipment").Click();
        cut.Find("button[title='Edit overlay']").Click();
        // The export goes through downloadFile, whose second argument is the file content in
        // Base64.
        cut.FindAll("button").Single(b => b.TextContent.Contains("Export CSV")).Click();

        cut.WaitForAssertion(() => Assert.Contains(ctx.JSInterop.Invocations, i => i.Identifier == "downloadFile"));
        var download = ctx.JSInterop.Invocations.Single(i => i.Identifier == "downloadFile");
        var rows = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)download.Arguments[1]!)).Trim().Split('\n');
        Assert.Equal(5, rows.Length);
        // One header plus four panel rows. The last panel has RA 311.7° / 15 = 20.78 h = 20:46:48,
        // Dec 30.7° = +30:42:00 and rotation 45.00, with fields separated by semicolons.
        Assert.Equal("4;1;1;20:46:48;+30:42:00;45.00", rows[4].Trim());
    }

    [Fact]
    public async Task StatusDashboard_AStatusPushedByTheHubServiceChangesTheShownState()
    {
        // The hub service only disposes asynchronously.
        await using var ctx = new BunitContext();
        // The backend is kept so the status route can be added before rendering.
        var backend = Register(ctx);
        var licenseId = Guid.NewGuid();
        // Web defaults write camelCase property names.
        var web = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        // The dashboard's first load reads this route, so the client starts out shown as Idle.
        backend.Routes["GET /api/client/commands/clients-status"] = JsonSerializer.Serialize(new List<ClientStatusDto>
        {
            new() { ClientLicenseId = licenseId, ClientName = "Backyard rig", State = ClientState.Idle }
        }, web);

        var cut = ctx.Render<ClientStatusDashboard>();
        cut.WaitForAssertion(() => Assert.Contains("Backyard rig", cut.Markup));
        Assert.Contains("Idle", cut.Markup);
        Assert.DoesNotContain("Exposing", cut.Markup);

        // What the hub connection hands to the service for a "ClientStatusUpdated" message.
        var signalR = ctx.Services.GetRequiredService<IClientStatusSignalRService>();
        // The private handler receives the same license id with state Exposing, and the dashboard
        // must render that new state.
        signalR.GetType()
            .GetMethod("HandleClientStatusUpdated", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(signalR, new object[] { new ClientStatusDto { ClientLicenseId = licenseId, ClientName = "Backyard rig", State = ClientState.Exposing } });

        cut.WaitForAssertion(() => Assert.Contains("Exposing", cut.Markup));
    }

    [Fact]
    public void SettingsPage_OpensOnTheGeneralSettingsWithTheirTabIcons()
    {
        using var ctx = new BunitContext();
        Register(ctx);

        var cut = ctx.Render<Blazor.UI.RCL.Components.Pages.Settings.Settings>();

        // Waiting on the first icon gives the page time to render. The other icons are then
        // checked once.
        cut.WaitForAssertion(() => Assert.NotNull(cut.Find("svg.astro-icon--telescope")));
        Assert.NotNull(cut.Find("svg.astro-icon--moon"));
        Assert.NotNull(cut.Find("svg.astro-icon--monitor"));
        Assert.Contains("Observatories", cut.Markup);
    }
}
