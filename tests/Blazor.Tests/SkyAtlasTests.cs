using System.Net;
using System.Text.Json;
using Blazor.UI.RCL.Extensions;
using Blazor.UI.RCL.Services;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Blazor.Tests;

public class SkyAtlasTests
{
    /// <summary>Answers GET requests by path with the JSON the test put there; anything else is 404.</summary>
    private sealed class Backend : HttpMessageHandler
    {
        public readonly Dictionary<string, string> Routes = new();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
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
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        ctx.Services.AddMemoryCache();
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        ctx.Services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.Interfaces.IUiThreadDispatcher, Blazor.UI.RCL.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddHttpClient("WebAPI", c => c.BaseAddress = new Uri("http://api.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClient("PublicAPI", c => c.BaseAddress = new Uri("http://api.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddScoped<IPlatformDetectionService, PlatformDetectionService>();
        ctx.Services.AddScoped<IClipboardService, BrowserClipboardService>();
        ctx.Services.AddScoped<ISkyAtlasService, SkyAtlasService>();
        ctx.Services.AddScoped<IFovOverlayService, FovOverlayService>();
        ctx.Services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();
        ctx.AddAuthorization();
        return backend;
    }

    [Fact]
    public void SettingsPage_OpensOnTheGeneralSettingsWithTheirTabIcons()
    {
        using var ctx = new BunitContext();
        Register(ctx);

        var cut = ctx.Render<Blazor.UI.RCL.Components.Pages.Settings.Settings>();

        cut.WaitForAssertion(() => Assert.NotNull(cut.Find("svg.astro-icon--telescope")));
        Assert.NotNull(cut.Find("svg.astro-icon--moon"));
        Assert.NotNull(cut.Find("svg.astro-icon--monitor"));
        Assert.Contains("Observatories", cut.Markup);
    }
}
