/*
 * Renders the deep-sky object pages and the altitude chart under bUnit, with the program's service
 * registrations and a fake HTTP handler in place of the backend. Register builds that setup and
 * returns the handler, so a test can fill its answers and read back the requests its component
 * sent. The home test checks which widgets a signed-out user sees. The chart test checks the
 * settings the lazy chart gets from its parent and the JavaScript observer call it makes.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Blazor.Model.SessionData;
using Blazor.UI.RCL.Components.Pages;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Search;
using Blazor.UI.RCL.Extensions;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;

namespace Blazor.Tests;

/// <summary>
/// The deep-sky object pages (search, home) rendered with the services the program registers;
/// the backend is an HttpClient handler the test fills.
/// </summary>
public class DeepSkyObjectsTests
{
    /// <summary>
    /// Fake backend that answers by request path alone, so a GET and a POST to the same path get
    /// the same answer.
    /// </summary>
    private sealed class Backend : HttpMessageHandler
    {
        /// <summary>
        /// Maps an absolute path to the JSON returned with status 200; a path missing here gets 404
        /// with no content.
        /// </summary>
        public Dictionary<string, string> Answers { get; } = new();
        public List<(HttpMethod Method, string Path, string? Body)> Requests { get; } = new();

        /// <summary>
        /// Reads the body before recording, so Requests keeps what was sent even when the path has
        /// no answer.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            Requests.Add((request.Method, request.RequestUri!.AbsolutePath, body));
            return Answers.TryGetValue(request.RequestUri!.AbsolutePath, out var json)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(HttpStatusCode.NotFound);
        }
    }

    /// <summary>
    /// The four registration calls of Program.AddServices, with the offline store switched off so
    /// the hybrid search goes to the backend, and the "WebAPI" client sent to the test's backend.
    /// </summary>
    private static Backend Register(BunitContext ctx)
    {
        var backend = new Backend();
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["BackendUrl"] = "https://backend.test/",
                ["OfflineDatabase:EnableOfflineDatabase"] = "false",
            })
            .Build();
        // In loose mode bUnit answers JavaScript calls nobody set up with default values instead
        // of throwing, and it still records each call for the chart test to inspect.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddSingleton<IConfiguration>(configuration);
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        // Two dispatcher interfaces from different namespaces (here and below) both get the
        // immediate implementation, so code that goes through either one runs at once on the test
        // thread.
        ctx.Services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        // The same four extension calls that ImagingClientTests makes.
        ctx.Services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();
        // Added by Program.AddServices next to the four calls.
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.ISidebarStateService, Blazor.UI.RCL.Services.SidebarStateService>();
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.OfflineDatabaseConfigService>();
        ctx.Services.AddScoped<Blazor.UI.RCL.Services.BackgroundDatabaseInitializationService>();
        ctx.Services.AddScoped<Blazor.UI.RCL.Services.ISkyAtlasService, Blazor.UI.RCL.Services.SkyAtlasService>();
        ctx.Services.AddScoped<Blazor.UI.RCL.Services.IFovOverlayService, Blazor.UI.RCL.Services.FovOverlayService>();
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.Interfaces.IUiThreadDispatcher, Blazor.UI.RCL.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddSingleton<SessionData>();
        // Both named clients get the same Backend instance, so requests through either one go into
        // a single Requests list.
        ctx.Services.AddHttpClient("WebAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClient("PublicAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        return backend;
    }

    [Fact]
    public void Home_SignedOut_ShowsTheFactWidgetAndTheApodSlideshow()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        // Signed out.
        ctx.AddAuthorization();

        // Renders Home without any Answers set, so any call it makes to the backend gets 404.
        var home = ctx.Render<Home>();

        Assert.Contains("AstroManager", home.Find("h1").TextContent);
        Assert.NotEmpty(home.FindComponents<Blazor.UI.RCL.Components.Dashboard.AstroFactWidget>());
        Assert.NotEmpty(home.FindComponents<Blazor.UI.RCL.Components.Library.Common.NasaApodDiashow>());
        // With the user signed out, the client status widget must not be rendered.
        Assert.Empty(home.FindComponents<Blazor.UI.RCL.Components.Dashboard.ClientStatusWidget>());
    }

    [Fact]
    public void ConfigurableAltitudeChart_LazyMode_WaitsForVisibilityWithTheParentsThreshold()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        var observatory = new ObservatoryDto { Id = Guid.NewGuid(), Name = "Backyard", Latitude = 50, Longitude = 8, Timezone = "UTC" };
        var m31 = new DeepSkyObjectDto { Id = Guid.NewGuid(), Identifier = "M 31", RightAscension = 10.6847, Declination = 41.2688 };

        // As the search grid renders it: lazy loading, no mode selector.
        var chart = ctx.Render<ConfigurableAltitudeChart>(p => p
            .Add(x => x.DeepSkyObject, m31)
            .Add(x => x.Observatory, observatory)
            .Add(x => x.Height, "250px")
            .Add(x => x.StartTime, new DateTime(2026, 3, 15, 16, 0, 0))
            .Add(x => x.EndTime, new DateTime(2026, 3, 16, 10, 0, 0))
            .Add(x => x.LoadThreshold, 0.2)
            .Add(x => x.LoadDelayMs, 500)
            .Add(x => x.DefaultLoadingMode, "lazy")
            .Add(x => x.ShowConfigToggle, false));

        // FindComponent throws if the wrapper rendered no LazyAltitudeChart, so this also checks
        // that the "lazy" mode was chosen.
        var lazy = chart.FindComponent<LazyAltitudeChart>();
        // The wrapper must pass its LoadThreshold and LoadDelayMs through unchanged.
        Assert.Equal(0.2, lazy.Instance.LoadThreshold);
        Assert.Equal(500, lazy.Instance.LoadDelayMs);
        // The placeholder text shows that the chart has not loaded yet, because no visibility
        // event has come in.
        Assert.Contains("Chart will load when visible", chart.Markup);
        Assert.Empty(chart.FindComponents<LightweightAltitudeChart>());
        // Single fails unless the observer was set up exactly once, and its third argument must be
        // the 0.2 threshold from the parent.
        Assert.Equal(0.2, ctx.JSInterop.Invocations["setupIntersectionObserver"].Single().Arguments[2]);
    }
}
