/*
 * bUnit tests that render the deep-sky object search page, the object detail page (by id and by
 * coordinates) and the observation notes component against a fake HTTP handler. Register builds
 * the service collection and returns that handler. Each test fills Backend.Answers with JSON keyed
 * by request path before rendering, then checks the rendered markup and the requests the handler
 * recorded. SelectObservatory writes an observatory and a night into the SessionData singleton
 * that the detail page reads. Tests that compare formatted numbers set CurrentCulture before
 * rendering.
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using Blazor.Model.SessionData;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Detail;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Search;
using Blazor.UI.RCL.Extensions;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;

namespace Blazor.Tests;

/// <summary>
/// The deep-sky object search page and the detail routes /object/{ObjectId} and
/// /object/coordinates/{RaStr}/{DecStr}, rendered with the services the program registers; the
/// backend is an HttpClient handler the test fills.
/// </summary>
public class DeepSkyObjectDetailTests
{
    /// <summary>
    /// Matches requests by URI path alone, ignoring method and query string, so a GET, POST or PUT
    /// to the same path gets the same answer; any path without an answer gets a 404 with no
    /// content.
    /// </summary>
    private sealed class Backend : HttpMessageHandler
    {
        /// <summary>
        /// Keys are absolute paths such as "/api/DeepSkyObjectSearch/search", so a query string can
        /// never take part in the match.
        /// </summary>
        public Dictionary<string, string> Answers { get; } = new();
        /// <summary>
        /// Every request is appended in arrival order, including those that got a 404; tests use
        /// Single, First or Last on it to pick the call they care about.
        /// </summary>
        public List<(HttpMethod Method, string Path, string? Body)> Requests { get; } = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The body is read before taking the lock because an await cannot sit inside a lock
            // block; requests without content, such as GETs, record null.
            var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            // The lock serialises appends from requests that may be in flight at the same time
            // while components load.
            lock (Requests)
            {
                Requests.Add((request.Method, request.RequestUri!.AbsolutePath, body));
            }
            return Answers.TryGetValue(request.RequestUri!.AbsolutePath, out var json)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(HttpStatusCode.NotFound);
        }
    }

    /// <summary>
    /// The registration calls of Program.AddServices, with the offline store switched off so the
    /// hybrid search goes to the backend, and the "WebAPI" client sent to the test's backend.
    /// </summary>
    private static Backend Register(BunitContext ctx)
    {
        var backend = new Backend();
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["BackendUrl"] = "https://backend.test/",
                ["OfflineDatabase:EnableOfflineDatabase"] = "false",
                ["Keycloak:ClientId"] = "desktop-client",
                ["Keycloak:Authority"] = "https://auth.test/realms/test",
            })
            .Build();
        // In loose mode, JS interop calls that no test has set up return default values instead of
        // failing the render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddSingleton<IConfiguration>(configuration);
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        // This dispatcher and the one registered further down implement different interfaces in
        // different namespaces, so both are needed; each runs work immediately.
        ctx.Services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        // These extension methods register the client, local, validation and misc services the
        // program uses; the two named clients below send their traffic to the test handler.
        ctx.Services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.ISidebarStateService, Blazor.UI.RCL.Services.SidebarStateService>();
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.OfflineDatabaseConfigService>();
        ctx.Services.AddScoped<Blazor.UI.RCL.Services.BackgroundDatabaseInitializationService>();
        ctx.Services.AddScoped<Blazor.UI.RCL.Services.ISkyAtlasService, Blazor.UI.RCL.Services.SkyAtlasService>();
        ctx.Services.AddScoped<Blazor.UI.RCL.Services.IFovOverlayService, Blazor.UI.RCL.Services.FovOverlayService>();
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.Interfaces.IUiThreadDispatcher, Blazor.UI.RCL.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddSingleton<SessionData>();
        AddDesktopAuth(ctx.Services);
        // Both named clients get the same Backend instance as their primary handler, so calls
        // through either name land in one Requests list.
        ctx.Services.AddHttpClient("WebAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClient("PublicAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        return backend;
    }

    /// <summary>The sign-in services, as the desktop app registers them (the Keycloak settings come from the configuration).</summary>
    internal static void AddDesktopAuth(IServiceCollection services)
    {
        services.AddSingleton<Blazor.UI.RCL.Services.Auth.IPlatformAuthService, Blazor.UI.LinuxDesktop.Services.LinuxPlatformAuthService>();
        // The factory hands the service provider itself to AuthService as its last argument, along
        // with the configuration that carries the Keycloak keys set above.
        services.AddSingleton<Blazor.UI.RCL.Services.Auth.IAuthService>(sp => new Blazor.UI.RCL.Services.Auth.AuthService(
            sp.GetRequiredService<IConfiguration>(),
            sp.GetRequiredService<Blazor.UI.RCL.Services.Auth.IPlatformAuthService>(),
            sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<Blazor.UI.RCL.Services.Auth.AuthService>>(),
            sp));
    }

    [Fact]
    public void Search_ByName_ShowsTheObjectTheBackendHolds()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var m31 = new DeepSkyObjectDto
        {
            Id = Guid.NewGuid(), Identifier = "M 31", PrimaryName = "M 31", DisplayName = "Andromeda Galaxy",
            RightAscension = 10.6847, Declination = 41.2688, Constellation = "And",
        };
        // The answer is serialised with default JsonSerializer options, so property names stay as
        // declared on the DTOs.
        backend.Answers["/api/DeepSkyObjectSearch/search"] = JsonSerializer.Serialize(new DeepSkyObjectSearchResponseDto
        {
            Results = [new DeepSkyObjectSearchResultDto { Object = m31, MatchingName = "M 31" }],
            TotalCount = 1, TotalPages = 1, Page = 1, PageSize = 20,
        });
        // The page searches only once the offline database reports ready, as the background
        // initialisation does at start.
        ctx.Services.GetRequiredService<SessionData>().IsOfflineDatabaseAvailable = true;

        var page = ctx.Render<DeepSkyObjectsSearchPage>();
        page.Find("input[type=search]").Input("M31");
        // The button is picked by trimmed text, so surrounding whitespace in the markup does not
        // matter.
        page.FindAll("button").First(b => b.TextContent.Trim() == "Search").Click();

        // The search runs asynchronously after the click, so the markup is polled for up to five
        // seconds.
        page.WaitForAssertion(() => Assert.Contains("Andromeda Galaxy", page.Markup), TimeSpan.FromSeconds(5));
        // Single also asserts that one click produced exactly one search call.
        var request = backend.Requests.Single(r => r.Path == "/api/DeepSkyObjectSearch/search");
        Assert.Equal(HttpMethod.Post, request.Method);
        // The typed text "M31" has no space, unlike the stored "M 31", so this checks that the
        // query is sent as typed.
        Assert.Contains("M31", request.Body);
    }

    [Fact]
    public void Search_IsBlockedUntilTheOfflineDatabaseIsReady()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);

        // SessionData is left as registered, so the offline-database flag is not set to true as it
        // is in the previous test.
        var page = ctx.Render<DeepSkyObjectsSearchPage>();
        page.Find("input[type=search]").Input("M31");
        page.FindAll("button").First(b => b.TextContent.Trim() == "Search").Click();

        // Checked right after the click without waiting; no search request should have been made
        // at that point.
        Assert.DoesNotContain(backend.Requests, r => r.Path == "/api/DeepSkyObjectSearch/search");
    }

    /// <summary>
    /// Latitude 50 is what the pole test expects to see as altitude; Timezone "UTC" and the given
    /// date become the session's current night.
    /// </summary>
    private static ObservatoryDto SelectObservatory(BunitContext ctx, DateTime night)
    {
        var session = ctx.Services.GetRequiredService<SessionData>();
        var observatory = new ObservatoryDto { Id = Guid.NewGuid(), Name = "Backyard", Latitude = 50, Longitude = 8, Timezone = "UTC" };
        session.Observatories = [observatory];
        session.SetSelectedObservatory(observatory);
        session.CurrentAstronomicalData = new AstronomicalData { Date = night };
        return observatory;
    }

    [Fact]
    public void Detail_ShowsTheObjectAndItsAltitudeComputedForTheObservatoryAndNight()
    {
        // The invariant culture makes the altitude render with a dot, as "50.0°", rather than a
        // culture's decimal comma.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var observatory = SelectObservatory(ctx, new DateTime(2026, 3, 15));
        var id = Guid.NewGuid();
        // At declination +90 an object stands at the observatory's latitude whatever the time.
        var pole = new DeepSkyObjectDto
        {
            Id = id, Identifier = "NCP", DisplayName = "Celestial Pole Field", RightAscension = 37.95, Declination = 90, Constellation = "UMi",
        };
        backend.Answers[$"/api/deepskyobjects/detail/{id}"] = JsonSerializer.Serialize(new DeepSkyObjectDetailDto
        {
            DSO = pole, ChartData = new BatchChartDataResponseDto(),
        });

        // Only ObjectId is set, which selects the id route rather than the coordinates route.
        var page = ctx.Render<DeepSkyObjectDetail>(p => p.Add(x => x.ObjectId, id.ToString()));

        page.WaitForAssertion(() => Assert.Contains("Celestial Pole Field", page.Find("h1").TextContent), TimeSpan.FromSeconds(5));
        // The position card: altitude first, then azimuth.
        page.WaitForAssertion(() => Assert.Equal("50.0°", page.FindAll("div.text-2xl.font-bold.text-blue-600")[0].TextContent), TimeSpan.FromSeconds(5));
        var request = backend.Requests.First(r => r.Path == $"/api/deepskyobjects/detail/{id}");
        Assert.Equal(HttpMethod.Post, request.Method);
        // The night's chart window (16:00 to 10:00 the next day) at the selected observatory.
        Assert.Contains("2026-03-15T16:00:00", request.Body);
        Assert.Contains("2026-03-16T10:00:00", request.Body);
        // The observatory is identified in the request body by its id.
        Assert.Contains(observatory.Id.ToString(), request.Body);
    }

    [Fact]
    public void CardSettings_ACardHiddenThereStaysHiddenInTheSavedLayout()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        SelectObservatory(ctx, new DateTime(2026, 3, 15));
        var id = Guid.NewGuid();
        backend.Answers[$"/api/deepskyobjects/detail/{id}"] = JsonSerializer.Serialize(new DeepSkyObjectDetailDto
        {
            DSO = new DeepSkyObjectDto { Id = id, Identifier = "M 42", DisplayName = "Orion Nebula", RightAscension = 83.8, Declination = -5.4 },
            ChartData = new BatchChartDataResponseDto(),
        });
        // An empty object lets the stored layout load; the same path also answers the PUT that
        // saves it.
        backend.Answers["/api/userkeystorage/key/cardLayout_dsoDetail"] = "{}";
        var page = ctx.Render<DeepSkyObjectDetail>(p => p.Add(x => x.ObjectId, id.ToString()));
        page.WaitForAssertion(() => Assert.Contains("Orion Nebula", page.Find("h1").TextContent), TimeSpan.FromSeconds(5));

        // Exact text match without trimming, unlike the search buttons.
        page.FindAll("button").First(b => b.TextContent == "Cards").Click();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".am-dso-card-settings label")), TimeSpan.FromSeconds(5));
        // Unticking the checkbox in the "Altitudechart" label hides that card and should trigger a
        // save.
        page.FindAll(".am-dso-card-settings label").First(l => l.TextContent == "Altitudechart").QuerySelector("input")!.Change(false);

        page.WaitForAssertion(() =>
        {
            // Last picks the most recent save, since the layout may be written more than once
            // while the settings are open.
            var saved = backend.Requests.Last(r => r.Method == HttpMethod.Put && r.Path == "/api/userkeystorage/key/cardLayout_dsoDetail").Body;
            // The preference holds the layout as JSON text in a JSON string.
            var layout = JsonDocument.Parse(JsonDocument.Parse(JsonDocument.Parse(saved!).RootElement.GetProperty("value").GetString()!).RootElement.GetString()!);
            Assert.False(layout.RootElement.GetProperty("cards").GetProperty("AltitudeChartCard").GetProperty("isVisible").GetBoolean());
            // A hidden card must also drop out of the order list, not only be marked invisible.
            Assert.DoesNotContain(page.FindAll(".am-dso-card-order"), row => row.TextContent.Contains("Altitudechart"));
        }, TimeSpan.FromSeconds(5));
    }

    /// <summary>The detail page on the coordinates route at M 42's position, with M 42 as the nearest catalogued object.</summary>
    private static (IRenderedComponent<DeepSkyObjectDetail> Page, Backend Backend) RenderPositionNearM42(BunitContext ctx)
    {
        var backend = Register(ctx);
        SelectObservatory(ctx, new DateTime(2026, 1, 10));
        // The search returns one object carrying constellation "Ori", which the page shows for the
        // position.
        backend.Answers["/api/DeepSkyObjectSearch/search"] = JsonSerializer.Serialize(new DeepSkyObjectSearchResponseDto
        {
            Results = [new DeepSkyObjectSearchResultDto { Object = new DeepSkyObjectDto { Id = Guid.NewGuid(), Identifier = "M 42", Constellation = "Ori" } }],
            TotalCount = 1, TotalPages = 1, Page = 1, PageSize = 1,
        });

        // Only RaStr and DecStr are set, both as dotted decimal strings, which selects the
        // coordinates route.
        var page = ctx.Render<DeepSkyObjectDetail>(p => p
            .Add(x => x.RaStr, "83.8221")
            .Add(x => x.DecStr, "-5.3911"));
        return (page, backend);
    }

    [Fact]
    public void CoordinatesRoute_ShowsThePositionWithTheConstellationOfTheNearestObject()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        using var ctx = new BunitContext();
        var (page, backend) = RenderPositionNearM42(ctx);

        page.WaitForAssertion(() => Assert.Contains("Position 83.8221, -5.3911", page.Find("h1").TextContent), TimeSpan.FromSeconds(5));
        // "Ori" can only come from the search answer, since the route carries just two numbers.
        page.WaitForAssertion(() => Assert.Contains("Ori", page.Find(".am-dso-detail-coordinates").TextContent), TimeSpan.FromSeconds(5));
        // A bare position is not looked up as a catalogued object.
        Assert.DoesNotContain(backend.Requests, r => r.Path.StartsWith("/api/deepskyobjects/detail/"));
    }

    [Fact]
    public void CoordinatesRoute_UnderACommaDecimalCulture_ReadsTheDottedRoute()
    {
        // Under de-DE the decimal separator is a comma, yet the header must read exactly as under
        // the invariant culture.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        using var ctx = new BunitContext();
        var (page, _) = RenderPositionNearM42(ctx);

        page.WaitForAssertion(() => Assert.Contains("Position 83.8221, -5.3911", page.Find("h1").TextContent), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void CoordinatesRoute_Malformed_LoadsNoObject()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        SelectObservatory(ctx, new DateTime(2026, 1, 10));

        // "83h50m" is not a plain decimal number, so the position cannot be read.
        var page = ctx.Render<DeepSkyObjectDetail>(p => p
            .Add(x => x.RaStr, "83h50m")
            .Add(x => x.DecStr, "-5.3911"));

        // The test matches the key name "NoDataAvailable" as it appears in the markup, not a
        // translated sentence.
        page.WaitForAssertion(() => Assert.Contains("NoDataAvailable", page.Markup), TimeSpan.FromSeconds(5));
        // Without a readable position the header falls back to "Details" instead of a "Position
        // ..." title.
        Assert.Equal("Details", page.Find("h1").TextContent.Trim());
        // Neither a detail call nor a nearest-object search may be made for a malformed position.
        Assert.DoesNotContain(backend.Requests, r => r.Path.StartsWith("/api/deepskyobjects") || r.Path == "/api/DeepSkyObjectSearch/search");
    }

    [Fact]
    public void ObservationNotes_ANoteWithScriptMarkup_ShowsItsTextWithoutTheScript()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var id = Guid.NewGuid();
        // The note body mixes allowed formatting with a script element and an image carrying an
        // onerror attribute.
        backend.Answers[$"/api/observationnotes/deepskyobject/{id}"] = JsonSerializer.Serialize(new[]
        {
            new ObservationNoteDto { Id = Guid.NewGuid(), Title = "Seeing", Content = "<p>Good <strong>seeing</strong></p><script>alert(1)</script><img src=x onerror=alert(1)>" },
        });

        var notes = ctx.Render<ObservationNotesComponent>(p => p.Add(x => x.DeepSkyObjectId, id));

        // Notes load asynchronously, so the test waits until the formatted text has been rendered.
        notes.WaitForAssertion(() => Assert.NotNull(notes.Find(".prose strong")), TimeSpan.FromSeconds(5));
        var body = notes.Find(".prose");
        // Formatting tags survive, so the strong element keeps its text "seeing".
        Assert.Equal("seeing", body.QuerySelector("strong")!.TextContent);
        Assert.Empty(body.QuerySelectorAll("script"));
        // InnerHtml is searched as text, so the attribute must be gone from the rendered markup,
        // not just inactive.
        Assert.DoesNotContain("onerror", body.InnerHtml);
    }
}
