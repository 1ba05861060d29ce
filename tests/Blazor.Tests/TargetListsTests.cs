/*
 * Renders the target lists page against a fake backend and checks what the page shows and what it
 * posts. Store stands in for the server behind both named clients: it records each request and
 * answers the list GET and POST from an in-memory list. Register wires that handler and the
 * program's own service extensions into a bUnit context. The constructor and Dispose clear the
 * list service's static cache around every test, so one test's lists never answer another test's
 * requests.
 */
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Blazor.Services.Api.Targets;
using Blazor.UI.RCL.Components.Pages.ATarget;
using Blazor.UI.RCL.Extensions;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.DTO.ATarget;

namespace Blazor.Tests;

// TargetListApiService keeps the fetched lists for ten seconds in a static cache shared by every
// instance, so these tests run on their own and leave the cache empty before and after.
[CollectionDefinition(nameof(TargetListsTests), DisableParallelization = true)]
public class TargetListsTestsCollection
{
}

/// <summary>
/// The target lists page (/target-lists) rendered with the program's registrations; the backend is
/// an in-memory store behind the "WebAPI" client that keeps the posted lists and lists them back.
/// </summary>
[Collection(nameof(TargetListsTests))]
public class TargetListsTests : IDisposable
{
    /// <summary>
    /// Web defaults write camelCase names and read case-insensitively, which is why the posted body
    /// is read back below as name, description and displayOrder.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Matches on the path alone, so a query string does not change the route. GET returns every
    /// held list, and POST assigns an Id, keeps the list and echoes it back. Any other request gets
    /// a 404 with no content.
    /// </summary>
    private sealed class Store : HttpMessageHandler
    {
        public List<TargetListDto> Lists { get; } = new();
        public List<(HttpMethod Method, string Path, string? Body)> Requests { get; } = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var path = request.RequestUri!.AbsolutePath;
            // The body is read once into a string so it can be both recorded and deserialized; a
            // request without content is recorded with a null body.
            var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            Requests.Add((request.Method, path, body));
            if (path == "/api/targetlist" && request.Method == HttpMethod.Get)
            {
                return Answer(JsonSerializer.Serialize(Lists, Json));
            }
            if (path == "/api/targetlist" && request.Method == HttpMethod.Post && body != null)
            {
                var created = JsonSerializer.Deserialize<TargetListDto>(body, Json)!;
                // Every posted list gets a new Id, so a created list stays distinct from the held
                // ones even if the page sent an empty Id.
                created.Id = Guid.NewGuid();
                Lists.Add(created);
                return Answer(JsonSerializer.Serialize(created, Json));
            }
            return new HttpResponseMessage(HttpStatusCode.NotFound);
        }

        private static HttpResponseMessage Answer(string json) =>
            new(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor runs before every test and
    /// Dispose runs after it.
    /// </summary>
    public TargetListsTests() => ClearListCache();

    public void Dispose() => ClearListCache();

    /// <summary>
    /// InvalidateTargetListCaches is private and static, so it is found by reflection. If that name
    /// changes, GetMethod returns null and every test fails in its constructor.
    /// </summary>
    private static void ClearListCache() =>
        typeof(TargetListApiService).GetMethod("InvalidateTargetListCaches", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, null);

    /// <summary>
    /// Both named clients get the same Store, so the calls made through either client land in one
    /// request log. Loose JS interop answers unplanned JavaScript calls with default values instead
    /// of failing the render.
    /// </summary>
    private static Store Register(BunitContext ctx, params TargetListDto[] lists)
    {
        var store = new Store();
        store.Lists.AddRange(lists);
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        ctx.Services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddHttpClient("WebAPI", c => c.BaseAddress = new Uri("http://api.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => store);
        ctx.Services.AddHttpClient("PublicAPI", c => c.BaseAddress = new Uri("http://api.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => store);
        // The same extension methods the app uses add the page's services, so the page reaches
        // Store through the real API services.
        ctx.Services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();
        ctx.AddAuthorization();
        return store;
    }

    /// <summary>
    /// Each list gets a fresh Id, so two lists with the same name stay distinct.
    /// </summary>
    private static TargetListDto List(string name, string? description, int itemCount, bool isDefault = false) =>
        new() { Id = Guid.NewGuid(), Name = name, Description = description, ItemCount = itemCount, IsDefault = isDefault };

    [Fact]
    public void Page_ShowsTheListsTheBackendHoldsWithTheirItemCounts()
    {
        using var ctx = new BunitContext();
        Register(ctx, List("Spring galaxies", "Leo and Virgo", 4, isDefault: true), List("Narrowband", null, 2));

        var page = ctx.Render<TargetLists>();

        // The lists load after the first render, so the count is retried until both cards appear.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("article").Count));
        var cards = page.FindAll("article");
        Assert.Contains("Spring galaxies", cards[0].QuerySelector("h3")!.TextContent);
        Assert.Contains("Default", cards[0].QuerySelector("h3")!.TextContent);
        Assert.Contains("Leo and Virgo", cards[0].TextContent);
        // With no resource files, the localizer returns the key itself, so the label shows as
        // ItemCount after the count. NoTargetListsYet would likewise show as its key if the empty
        // message were rendered.
        Assert.Contains("4 ItemCount", cards[0].TextContent);
        Assert.Contains("Narrowband", cards[1].QuerySelector("h3")!.TextContent);
        Assert.DoesNotContain("Default", cards[1].TextContent);
        Assert.Contains("2 ItemCount", cards[1].TextContent);
        Assert.DoesNotContain("NoTargetListsYet", page.Markup);
    }

    [Fact]
    public void Create_PostsTheNewListAndShowsItBackFromTheBackend()
    {
        using var ctx = new BunitContext();
        var store = Register(ctx, List("Spring galaxies", null, 4, isDefault: true), List("Narrowband", null, 2));
        var page = ctx.Render<TargetLists>();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("article").Count));

        // The primary toolbar button opens the create dialog, and its Save button starts disabled
        // while the name is empty.
        page.Find(".am-settings-toolbar__actions button.am-action-btn--primary").Click();
        var save = page.Find("button.am-primary-btn");
        Assert.True(save.HasAttribute("disabled"));
        // Change raises the field's change event, as typing a value and leaving the field would.
        page.Find("input.e-input").Change("Autumn planetary nebulae");
        page.Find("textarea.e-input").Change("Ring and Dumbbell");
        page.Find("button.am-primary-btn").Click();

        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("article").Count));
        // Exactly one POST must have been made, and its body is checked as the page serialized it.
        var post = Assert.Single(store.Requests, r => r.Method == HttpMethod.Post);
        Assert.Equal("/api/targetlist", post.Path);
        var sent = JsonDocument.Parse(post.Body!).RootElement;
        Assert.Equal("Autumn planetary nebulae", sent.GetProperty("name").GetString());
        Assert.Equal("Ring and Dumbbell", sent.GetProperty("description").GetString());
        // With two lists already held, the new list is sent with a display order of 2.
        Assert.Equal(2, sent.GetProperty("displayOrder").GetInt32());
        Assert.Contains("Autumn planetary nebulae", page.FindAll("article")[2].TextContent);
        // The dialog is hidden again once the save has succeeded.
        Assert.True(page.Find(".am-settings-dialog").HasAttribute("hidden"));
    }
}
