/*
 * Exercises the Settings page's DSO database tab in bUnit: it opens the tab, presses download, and
 * checks the status text and the session flag, then renders the deep-sky object search page and
 * checks that it answers from the stored catalogue. Register wires the app's services and two
 * named HttpClients that send to an in-memory Backend, plus three JS interop handlers that stand
 * in for the browser store. Two of those handlers share a captured counter:
 * completeDsoObjectsStore writes it and getDsoObjectCount reads it back. Each test builds its own
 * BunitContext, so no state carries over between tests.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Blazor.Model.SessionData;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Search;
using Blazor.UI.RCL.Components.Pages.Settings;
using Blazor.UI.RCL.Extensions;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.DTO.DSO;
using Shared.Model.Offline;

namespace Blazor.Tests;

/// <summary>
/// The "DSODatabase" settings tab fills the offline store from the backend's catalogue, after which
/// the DSO search runs instead of refusing; the program's registrations, a test backend, and the
/// dso-store.js calls answered from what was stored.
/// </summary>
public class DsoDatabaseSettingsTests
{
    /// <summary>
    /// Answers each request by its absolute path from Answers, or with 404 when the path has no
    /// entry. It records every path in Paths so a test can prove a call was never made.
    /// </summary>
    private sealed class Backend : HttpMessageHandler
    {
        /// <summary>
        /// Keys are absolute paths such as "/api/admin/dso-static/dso-data.json"; AbsolutePath
        /// leaves out any query string, so a query never changes which answer is picked.
        /// </summary>
        public Dictionary<string, string> Answers { get; } = new();
        public List<string> Paths { get; } = new();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The lock keeps adds from overlapping requests from racing on the list.
            lock (Paths) Paths.Add(request.RequestUri!.AbsolutePath);
            // A missing key gives a 404 with no body; the failed-download test relies on this by
            // leaving Answers empty.
            return Task.FromResult(Answers.TryGetValue(request.RequestUri!.AbsolutePath, out var json)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(HttpStatusCode.NotFound));
        }
    }

    /// <summary>A dso-store.js function whose answer is computed from the call.</summary>
    private sealed class Js<T>(string identifier, Func<JSRuntimeInvocation, T> answer)
        : JSRuntimeInvocationHandlerBase<T>(i => i.Identifier == identifier, false)
    {
        /// <summary>
        /// The answer is computed synchronously from each matching invocation and returned as a
        /// completed task.
        /// </summary>
        protected override Task<T> HandleAsync(JSRuntimeInvocation invocation) => Task.FromResult(answer(invocation));
    }

    /// <summary>
    /// As DeepSkyObjectsTests registers, with the offline search on: the local store is the
    /// test's, and its script answers with what the test put there.
    /// </summary>
    private static Backend Register(BunitContext ctx, string storedJson = "")
    {
        var backend = new Backend();
        // In Loose mode, interop calls that have no handler return default values instead of
        // failing the render, so only the store functions below need answers.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // Shared by the first two handlers, so getDsoObjectCount reports 0 until
        // completeDsoObjectsStore has been called with a count.
        var stored = 0;
        // The first argument is cast to int and stored; the assignment's value is also what the
        // call returns.
        ctx.JSInterop.AddInvocationHandler(new Js<int>("completeDsoObjectsStore", i => stored = (int)i.Arguments[0]!));
        ctx.JSInterop.AddInvocationHandler(new Js<int>("getDsoObjectCount", _ => stored));
        // Returns the whole storedJson whatever the arguments are, so any narrowing the tests
        // assert must be done by the search page itself. With the default argument it returns "".
        ctx.JSInterop.AddInvocationHandler(new Js<string>("getDsoObjects", _ => storedJson));
        // The configuration gives the backend address and switches the offline database on.
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["BackendUrl"] = "https://backend.test/",
                ["OfflineDatabase:EnableOfflineDatabase"] = "true",
            }).Build());
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        ctx.Services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.ISidebarStateService, Blazor.UI.RCL.Services.SidebarStateService>();
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.OfflineDatabaseConfigService>();
        ctx.Services.AddScoped<Blazor.UI.RCL.Services.BackgroundDatabaseInitializationService>();
        ctx.Services.AddScoped<Blazor.UI.RCL.Services.ISkyAtlasService, Blazor.UI.RCL.Services.SkyAtlasService>();
        ctx.Services.AddScoped<Blazor.UI.RCL.Services.IFovOverlayService, Blazor.UI.RCL.Services.FovOverlayService>();
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.Interfaces.IUiThreadDispatcher, Blazor.UI.RCL.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddSingleton<SessionData>();
        // Both named clients use the same Backend instance, so Paths records calls made through
        // either one.
        ctx.Services.AddHttpClient("WebAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClient("PublicAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        // Renders everything as an authorized user named "observer".
        ctx.AddAuthorization().SetAuthorized("observer");
        return backend;
    }

    private static IRenderedComponent<Settings> OpenDsoDatabaseTab(BunitContext ctx)
    {
        var settings = ctx.Render<Settings>();
        // Selects the tab by its exact trimmed text; First throws if no button has that text.
        settings.FindAll("button").First(b => b.TextContent.Trim() == "DSODatabase").Click();
        return settings;
    }

    [Fact]
    public void Download_FillsTheOfflineStore_AndTheSearchThenRuns()
    {
        using var ctx = new BunitContext();
        // Only M 31's search vector contains "Andromeda", so a search for that word should match
        // exactly one of the two objects.
        var catalogue = JsonSerializer.Serialize(new[]
        {
            new OfflineDeepSkyObject { Id = Guid.NewGuid(), Identifier = "M 31", RightAscension = 10.68, Declination = 41.27, Constellation = "And", BaseType = "Galaxy", CombinedSearchVector = "M 31 NGC 224 Andromeda Galaxy" },
            new OfflineDeepSkyObject { Id = Guid.NewGuid(), Identifier = "M 42", RightAscension = 83.82, Declination = -5.39, Constellation = "Ori", BaseType = "Nebula", CombinedSearchVector = "M 42 NGC 1976 Orion Nebula" },
        });
        var backend = Register(ctx, catalogue);
        // The backend serves the same JSON the JS store hands back, so what is downloaded is also
        // what the search later reads.
        backend.Answers["/api/admin/dso-static/dso-data.json"] = catalogue;
        var session = ctx.Services.GetRequiredService<SessionData>();

        var settings = OpenDsoDatabaseTab(ctx);
        // WaitForAssertion retries after each re-render, which covers a status that appears only
        // after asynchronous loading.
        settings.WaitForAssertion(() => Assert.Contains("OfflineDatabaseNotAvailable", settings.Find(".dso-database-status").TextContent));
        settings.FindAll("button").First(b => b.TextContent.Trim() == "DownloadDSODatabase").Click();

        settings.WaitForAssertion(() => Assert.Contains("OfflineDatabaseAvailable", settings.Find(".dso-database-status").TextContent));
        // The download must also set the session-wide flag, not just change the tab's text.
        Assert.True(session.IsOfflineDatabaseAvailable);

        var search = ctx.Render<DeepSkyObjectsSearchPage>();
        search.Find("input[type=search]").Input("Andromeda");
        search.FindAll("button").First(b => b.TextContent.Trim() == "Search").Click();

        // Found in the local store, without asking the backend.
        search.WaitForAssertion(() => Assert.Contains("M 31", search.Markup), TimeSpan.FromSeconds(5));
        Assert.DoesNotContain("M 42", search.Markup);
        // The server search path never appearing in the recorded paths shows the result came from
        // the local store.
        Assert.DoesNotContain("/api/DeepSkyObjectSearch/search", backend.Paths);
    }

    [Fact]
    public void Search_WithAConstellationChosenInTheFilter_FindsOnlyItsObjects()
    {
        using var ctx = new BunitContext();
        var catalogue = JsonSerializer.Serialize(new[]
        {
            new OfflineDeepSkyObject { Id = Guid.NewGuid(), Identifier = "M 31", RightAscension = 10.68, Declination = 41.27, Constellation = "And", BaseType = "Galaxy", CombinedSearchVector = "M 31" },
            new OfflineDeepSkyObject { Id = Guid.NewGuid(), Identifier = "NGC 7000", RightAscension = 314.7, Declination = 44.3, Constellation = "Cyg", BaseType = "Nebula", CombinedSearchVector = "NGC 7000" },
        });
        // The catalogue is both passed to the JS store and served at the download path.
        Register(ctx, catalogue).Answers["/api/admin/dso-static/dso-data.json"] = catalogue;
        // The filter's options come from the session; "Cyg" matches NGC 7000's Constellation and
        // no other object.
        ctx.Services.GetRequiredService<SessionData>().DSOConstellationsDisplay = [new() { Label = "Andromeda", Value = "And" }, new() { Label = "Cygnus", Value = "Cyg" }];
        var settings = OpenDsoDatabaseTab(ctx);
        // Waits only until the status element exists, since the initial status text is not under
        // test here.
        settings.WaitForAssertion(() => Assert.NotEmpty(settings.FindAll(".dso-database-status")));
        settings.FindAll("button").First(b => b.TextContent.Trim() == "DownloadDSODatabase").Click();
        settings.WaitForAssertion(() => Assert.Contains("OfflineDatabaseAvailable", settings.Find(".dso-database-status").TextContent));

        var search = ctx.Render<DeepSkyObjectsSearchPage>();
        // Opens the constellation dropdown, then chooses Cygnus by its exact option text.
        search.FindAll("button.e-input").First(b => b.TextContent.Trim() == "Constellations").Click();
        search.FindAll("li[role=option]").First(o => o.TextContent == "Cygnus").Click();
        search.FindAll("button").First(b => b.TextContent.Trim() == "Search").Click();

        search.WaitForAssertion(() => Assert.Contains("NGC 7000", search.Markup), TimeSpan.FromSeconds(5));
        Assert.DoesNotContain("M 31", search.Markup);
    }

    [Fact]
    public void Download_WithoutACatalogueOnTheBackend_ShowsTheErrorAndLeavesTheDatabaseUnavailable()
    {
        using var ctx = new BunitContext();
        // With no storedJson and no Answers, the catalogue request gets a 404.
        Register(ctx);

        var settings = OpenDsoDatabaseTab(ctx);
        settings.WaitForAssertion(() => Assert.NotEmpty(settings.FindAll(".dso-database-status")));
        settings.FindAll("button").First(b => b.TextContent.Trim() == "DownloadDSODatabase").Click();

        settings.WaitForAssertion(() => Assert.Contains("DSODatabaseDownloadFailed", settings.Find(".dso-database-error").TextContent));
        // After the failure the session flag must still be false.
        Assert.False(ctx.Services.GetRequiredService<SessionData>().IsOfflineDatabaseAvailable);
    }
}
