/*
 * Renders the bookmark search page and the sky atlas against a fake backend, and checks text
 * search, observatory filtering and the atlas markers. Backend answers three GET routes: one list,
 * two fixed items, and an empty set of moon avoidance assignments. Register adds that handler to
 * both named clients, alongside the program's service extensions and a few services registered
 * directly. RenderLoaded waits until both items show before a test types a query or picks a
 * filter. The last test converts a search result to an update request and then to a DTO, with
 * nothing rendered.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Blazor.UI.LinuxDesktop.Services;
using Blazor.UI.RCL.Components.Pages.ATarget;
using Blazor.UI.RCL.Extensions;
using Blazor.UI.RCL.Services;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.DTO.ATarget;

namespace Blazor.Tests;

/// <summary>
/// The bookmark search page (/targets/search) rendered with the program's registrations; the
/// backend is an HttpClient handler holding the user's target lists and their items.
/// </summary>
public class TargetSearchPageTests
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// Fixed Ids keep the items, their list and the observatory link the same in every test and
    /// every response.
    /// </summary>
    private static readonly Guid ListId = Guid.Parse("6f1c1a7e-3b1d-4b6e-9a59-0d7c9e0a1b01");
    /// <summary>
    /// Only the Flame Nebula item carries this observatory Id, and the filter test depends on that.
    /// </summary>
    private static readonly Guid ObservatoryId = Guid.Parse("6f1c1a7e-3b1d-4b6e-9a59-0d7c9e0a1b04");

    // The list service keeps what it fetched for a few seconds in a static cache, so every test
    // here answers with the same lists and items.
    private static readonly TargetListItemDto[] Items =
    {
        new() { Id = Guid.Parse("6f1c1a7e-3b1d-4b6e-9a59-0d7c9e0a1b02"), TargetListId = ListId, TargetListName = "Winter",
                Name = "Flame Nebula", ObjectType = "Nebula", RightAscension = 5.68, Declination = -1.9, Priority = 20, ObservatoryIds = [ObservatoryId] },
        new() { Id = Guid.Parse("6f1c1a7e-3b1d-4b6e-9a59-0d7c9e0a1b03"), TargetListId = ListId, TargetListName = "Winter",
                Name = "Rosette Nebula", ObjectType = "Nebula", RightAscension = 6.53, Declination = 4.95, Priority = 30 },
    };

    /// <summary>
    /// Picks the answer by method and path. An unmatched pair gets a 404 with an empty JSON body,
    /// because Content is set on every response.
    /// </summary>
    private sealed class Backend : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var path = request.RequestUri!.AbsolutePath;
            string? body = (request.Method.Method, path) switch
            {
                ("GET", "/api/targetlist") => JsonSerializer.Serialize(new[] { new TargetListDto { Id = ListId, Name = "Winter" } }, Json),
                ("GET", "/api/targetlist/items/all") => JsonSerializer.Serialize(Items, Json),
                ("GET", "/api/moonavoidanceprofiles/filter-assignments-v2") => "[]",
                _ => null
            };
            return Task.FromResult(new HttpResponseMessage(body == null ? HttpStatusCode.NotFound : HttpStatusCode.OK)
            {
                Content = new StringContent(body ?? "", Encoding.UTF8, "application/json")
            });
        }
    }

    /// <summary>
    /// Besides the program's extension methods, registers logging, localization, a memory cache, an
    /// empty configuration, both dispatcher interfaces, the Linux platform detection,
    /// SkyAtlasService and FovOverlayService directly. Both named clients share one Backend
    /// instance.
    /// </summary>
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
        ctx.Services.AddScoped<IPlatformDetectionService, LinuxPlatformDetectionService>();
        ctx.Services.AddScoped<ISkyAtlasService, SkyAtlasService>();
        ctx.Services.AddScoped<IFovOverlayService, FovOverlayService>();
        ctx.Services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();
        ctx.AddAuthorization();
        return backend;
    }

    /// <summary>
    /// Waits up to five seconds for both items to appear as cards, so every test starts from the
    /// full list.
    /// </summary>
    private static IRenderedComponent<TargetSearch> RenderLoaded(BunitContext ctx)
    {
        var page = ctx.Render<TargetSearch>();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".bookmark-grid-card").Count), TimeSpan.FromSeconds(5));
        return page;
    }

    private static void Search(IRenderedComponent<TargetSearch> page, string query)
    {
        // The query is set through the change event and takes effect when the button holding the
        // search icon is clicked.
        page.Find("input[placeholder='Search...']").Change(query);
        page.Find("button:has(.e-search)").Click();
    }

    [Fact]
    public void Search_ShowsTheBackendsTargetMatchingTheQuery()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        var page = RenderLoaded(ctx);

        // The lower-case query still finds Rosette Nebula, so matching ignores case.
        Search(page, "rosette");

        page.WaitForAssertion(() =>
        {
            var card = Assert.Single(page.FindAll(".bookmark-grid-card"));
            Assert.Contains("Rosette Nebula", card.TextContent);
        }, TimeSpan.FromSeconds(5));
        // Flame Nebula must be gone from the whole markup, and NoXfound, the localizer key of the
        // empty message, must not be present.
        Assert.DoesNotContain("Flame Nebula", page.Markup);
        Assert.DoesNotContain("NoXfound", page.Markup);
    }

    [Fact]
    public void Search_WithAQueryNoTargetMatchesShowsTheNoResultsMessage()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        var page = RenderLoaded(ctx);

        Search(page, "Horsehead");

        // NoXfound shows as its key because no resource file supplies the text.
        page.WaitForAssertion(() => Assert.Contains("NoXfound", page.Markup), TimeSpan.FromSeconds(5));
        Assert.Empty(page.FindAll(".bookmark-grid-card"));
    }

    [Fact]
    public void Search_WithTheQueryClearedListsEveryTargetAgainWithoutTheNoResultsMessage()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        var page = RenderLoaded(ctx);
        Search(page, "Horsehead");
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".bookmark-grid-card")), TimeSpan.FromSeconds(5));

        // An empty query brings back both cards and removes the empty message.
        Search(page, "");

        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".bookmark-grid-card").Count), TimeSpan.FromSeconds(5));
        Assert.DoesNotContain("NoXfound", page.Markup);
    }

    [Fact]
    public void Filter_InTargetModeKeepsTheTargetsOfTheChosenObservatory()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        // SessionData has to hold the observatory before the page renders, so the picker can offer
        // it by name.
        ctx.Services.GetRequiredService<Blazor.Model.SessionData.SessionData>().Observatories =
            [new Shared.Model.DTO.Settings.ObservatoryDto { Id = ObservatoryId, Name = "Garage" }];
        var page = RenderLoaded(ctx);

        // Opens the observatory picker, chooses Garage and runs the search with the action button,
        // not the icon button that Search uses.
        page.FindAll("button.e-input").First(b => b.TextContent.Contains("Observatories")).Click();
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("li[role=option]"), li => li.TextContent == "Garage"));
        page.FindAll("li[role=option]").Single(li => li.TextContent == "Garage").Click();
        page.FindAll("button.am-action-btn").First(b => b.TextContent == "Search").Click();

        // Flame Nebula carries the observatory Id and Rosette Nebula carries none, so only the
        // first card remains.
        page.WaitForAssertion(() => Assert.Contains("Flame Nebula", Assert.Single(page.FindAll(".bookmark-grid-card")).TextContent),
            TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void SkyAtlasPage_MarksTheBookmarksOnceTheViewerHasStarted()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        // A clipboard service is added for the atlas page, beside what Register provides.
        ctx.Services.AddScoped<IClipboardService, BrowserClipboardService>();
        var module = ctx.JSInterop.SetupModule("./_content/Blazor.UI.RCL/js/sky-atlas.js");
        // initializeSkyAtlas answers true, so the viewer counts as started; other module calls
        // fall under the loose interop mode.
        module.Setup<bool>("initializeSkyAtlas", _ => true).SetResult(true);

        var atlas = ctx.Render<Blazor.UI.RCL.Components.Pages.SkyAtlas>();

        // The last markers drawn are the bookmarks', right ascension in degrees.
        atlas.WaitForAssertion(() =>
        {
            // The second argument of the latest setSkyAtlasMarkers call is serialized and parsed
            // again, so its fields can be read by name whatever its runtime type is.
            using var markers = JsonDocument.Parse(JsonSerializer.Serialize(module.Invocations.Last(i => i.Identifier == "setSkyAtlasMarkers").Arguments[1]));
            Assert.Equal(new[] { "Flame Nebula", "Rosette Nebula" }, markers.RootElement.EnumerateArray().Select(m => m.GetProperty("name").GetString()));
            // Right ascension is converted from hours to degrees at 15 degrees per hour: 5.68 × 15
            // = 85.2, checked to six decimal places.
            Assert.Equal(85.2, markers.RootElement[0].GetProperty("ra").GetDouble(), 6);
        });
    }

    [Fact]
    public void UpdateRequest_KeepsAHiddenImageAndTheCachedPreview()
    {
        // A result whose image is hidden still carries its image data and content type.
        var result = new Blazor.Model.ViewModel.TargetSearchResult { ShowImage = false, HipsImageDataBase64 = "iVBORw0KGgo=", HipsImageContentType = "image/png" };

        // Converting to an update request and then to a DTO must keep ShowImage false and pass
        // both image fields through unchanged.
        var dto = result.ToUpdateRequest().ToDto();

        Assert.False(dto.ShowImage);
        Assert.Equal("iVBORw0KGgo=", dto.HipsImageDataBase64);
        Assert.Equal("image/png", dto.HipsImageContentType);
    }
}
