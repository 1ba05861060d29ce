/*
 * Renders the settings and admin pages with the app's own registrations and an in-memory backend
 * behind the "WebAPI" client. Register creates an empty JSON list for each path it is given. The
 * Store handler returns a list on GET and appends the posted object on POST, assigning an id when
 * none is given; any other request gets 404. Tests drive the pages through buttons, inputs and
 * component callbacks, then check both the markup and the recorded requests.
 */
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Blazor.UI.RCL.Components.Pages.Settings.Admin;
using Blazor.UI.RCL.Components.Pages.Settings.Equipment;
using Blazor.UI.RCL.Components.Pages.Settings.MoonAvoidanceProfiles;
using Blazor.UI.RCL.Components.Pages.Settings.Observatories;
using Blazor.UI.RCL.Extensions;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.DTO.Settings;

namespace Blazor.Tests;

/// <summary>
/// The settings and admin pages rendered with the app's own registrations; the backend is an
/// in-memory store behind the "WebAPI" client that keeps what is posted and lists it back.
/// </summary>
public class SettingsPagesTests
{
    /// <summary>
    /// Store replies from in-memory lists per path; anything that is not a GET or POST on a
    /// registered path gets 404.
    /// </summary>
    private sealed class Store : HttpMessageHandler
    {
        /// <summary>
        /// Case-insensitive keys, so "/api/Equipments" and "/api/equipments" name the same list.
        /// </summary>
        public Dictionary<string, List<JsonNode>> Lists { get; } = new(StringComparer.OrdinalIgnoreCase);
        public List<(HttpMethod Method, string Path, string? Body)> Requests { get; } = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The trailing slash is trimmed and the query is dropped, so "/api/observatories/" and
            // "/api/observatories" share one list.
            var path = request.RequestUri!.AbsolutePath.TrimEnd('/');
            var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            Requests.Add((request.Method, path, body));
            if (request.Method == HttpMethod.Get && Lists.TryGetValue(path, out var list))
            {
                // Each node is cloned because a JsonNode can belong to only one parent; clones
                // also keep the stored nodes unchanged by the response.
                return Json(new JsonArray(list.Select(n => n.DeepClone()).ToArray()).ToJsonString());
            }
            if (request.Method == HttpMethod.Post && Lists.TryGetValue(path, out var target) && body != null)
            {
                // AsObject throws if the posted body is not a JSON object.
                var node = JsonNode.Parse(body)!.AsObject();
                // Follows the casing the client sent: "Id" when present, otherwise "id" (also used
                // when no id property exists).
                var idName = node.ContainsKey("Id") ? "Id" : "id";
                // A missing id, or one equal to the empty Guid's string, is replaced by a fresh
                // Guid, as a backend assigning keys would.
                if (!node.ContainsKey(idName) || node[idName]!.GetValue<string>() == Guid.Empty.ToString())
                {
                    node[idName] = Guid.NewGuid().ToString();
                }
                // The stored node is the same object whose JSON is returned, so the page receives
                // the id it will later see listed.
                target.Add(node);
                return Json(node.ToJsonString());
            }
            // A DELETE gets 404 too; the delete test only checks that the request was recorded.
            return new HttpResponseMessage(HttpStatusCode.NotFound);
        }

        private static HttpResponseMessage Json(string json) =>
            new(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
    }

    /// <summary>
    /// Each path in collections becomes an empty list; with none, every request gets 404.
    /// </summary>
    private static Store Register(BunitContext ctx, params string[] collections)
    {
        var store = new Store();
        foreach (var path in collections)
        {
            store.Lists[path] = new List<JsonNode>();
        }
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // An empty configuration, so no settings are read from it.
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        // Only "WebAPI" is routed to the store here.
        ctx.Services.AddHttpClient("WebAPI", c => c.BaseAddress = new Uri("http://api.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => store);
        ctx.Services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();
        return store;
    }

    [Fact]
    public void MoonAvoidanceProfile_CreatedInTheEditorIsSentAndListedBack()
    {
        using var ctx = new BunitContext();
        // Both lists the profile page reads are registered, so its loads succeed empty.
        var store = Register(ctx, "/api/moonavoidanceprofiles", "/api/moonavoidanceprofiles/filter-assignments-v2");
        var page = ctx.Render<MoonAvoidanceProfileManager>();

        page.FindAll("button").First(b => b.TextContent.Contains("Add Profile")).Click();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".e-dialog input")));
        // The first input in the dialog receives the new profile's name.
        page.FindAll(".e-dialog input").First().Change("Narrowband wide");
        page.FindAll("button").First(b => b.TextContent.Trim() == "Save").Click();

        page.WaitForAssertion(() => Assert.Contains("Narrowband wide", page.Markup));
        // Assert.Single also proves the name was posted once, to the profile list path.
        var post = Assert.Single(store.Requests, r => r.Method == HttpMethod.Post && r.Path == "/api/moonavoidanceprofiles");
        Assert.Contains("Narrowband wide", post.Body);
    }

    [Fact]
    public void MoonAvoidanceProfile_DeleteIsSentOnlyAfterTheUserConfirmsIt()
    {
        using var ctx = new BunitContext();
        var store = Register(ctx, "/api/moonavoidanceprofiles", "/api/moonavoidanceprofiles/filter-assignments-v2");
        var id = Guid.NewGuid();
        // Seeded with lower-case property names, as a JSON API would return them.
        store.Lists["/api/moonavoidanceprofiles"].Add(new JsonObject { ["id"] = id.ToString(), ["name"] = "Narrowband wide" });
        var page = ctx.Render<MoonAvoidanceProfileManager>();
        page.WaitForAssertion(() => Assert.Contains("Narrowband wide", page.Markup));

        // The click only raises the confirmation, so no DELETE may be recorded yet.
        page.Find("button[title='Delete']").Click();
        Assert.DoesNotContain(store.Requests, r => r.Method == HttpMethod.Delete);

        page.FindAll("button").First(b => b.TextContent.Trim() == "Yes").Click();
        // After confirming, the DELETE targets the profile's own id path.
        page.WaitForAssertion(() => Assert.Contains(store.Requests, r => r.Method == HttpMethod.Delete && r.Path == $"/api/moonavoidanceprofiles/{id}"));
    }

    [Fact]
    public async Task Observatory_SavedFromItsEditorIsSentAndListedBack()
    {
        using var ctx = new BunitContext();
        var store = Register(ctx, "/api/observatories");
        var page = ctx.Render<ObservatoryManager>();

        // Invokes the editor's OnSave callback directly, bypassing the form fields, so the test
        // covers the page's save-and-reload path.
        var editor = page.FindComponent<EditObservatory>();
        await page.InvokeAsync(() => editor.Instance.OnSave.InvokeAsync(
            new ObservatoryDto { Name = "Backyard Ridge", Latitude = 47.1, Longitude = 8.2, Timezone = "Europe/Zurich" }));

        page.WaitForAssertion(() => Assert.Contains("Backyard Ridge", page.Markup));
        var post = Assert.Single(store.Requests, r => r.Method == HttpMethod.Post && r.Path == "/api/observatories");
        Assert.Contains("Backyard Ridge", post.Body);
    }

    [Fact]
    public async Task Equipment_SavedFromItsEditorIsSentAndListedBack()
    {
        using var ctx = new BunitContext();
        var store = Register(ctx, "/api/equipments");
        var page = ctx.Render<EquipmentManager>();

        var editor = page.FindComponent<EditEquipment>();
        await page.InvokeAsync(() => editor.Instance.OnSave.InvokeAsync(
            new EquipmentDto { NameOfEquipment = "Newtonian 200", Camera = new CameraDto { Name = "Mono cam" }, Telescope = new TelescopeDto { NameTelescope = "N200" } }));

        page.WaitForAssertion(() => Assert.Contains("Newtonian 200", page.Markup));
        var post = Assert.Single(store.Requests, r => r.Method == HttpMethod.Post && r.Path == "/api/equipments");
        Assert.Contains("Newtonian 200", post.Body);
    }

    [Fact]
    public void Observatory_HorizonPointsKeepTheirValuesWhenTheEditorSwitchesToTheGrid()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        // Set by ValueChanged; stays null if the component never reports a value.
        List<Shared.Model.DTO.Common.AltAzCoordDto>? reported = null;
        var input = ctx.Render<Blazor.UI.RCL.Components.Library.Common.CustomHorizonInput>(p => p
            .Add(c => c.Value, [new() { Azimuth = 123.6, Altitude = 25.27 }])
            .Add(c => c.ValueChanged, (List<Shared.Model.DTO.Common.AltAzCoordDto> points) => reported = points));

        // Switching to the grid must report the points back through ValueChanged.
        input.FindAll("button").First(b => b.TextContent.Contains("Grid")).Click();

        var point = Assert.Single(reported!);
        // Values must come back unrounded, e.g. 123.6 and not 124.
        Assert.Equal((123.6, 25.27), (point.Azimuth, point.Altitude));
    }

    [Fact]
    public void Observatory_WithTheNameLeftEmptyShowsTheValidationMessageAndSendsNothing()
    {
        using var ctx = new BunitContext();
        Register(ctx, "/api/observatories");
        var saved = new List<ObservatoryDto>();
        var dialog = ctx.Render<EditObservatory>(p => p
            .Add(d => d.Observatory, new ObservatoryDto())
            .Add(d => d.OnSave, (ObservatoryDto o) => saved.Add(o)));
        // Wait() blocks until Show completes, since this test method is synchronous.
        dialog.InvokeAsync(() => dialog.Instance.Show()).Wait();

        // Saving with an empty name must stop at validation.
        dialog.FindAll("button").First(b => b.TextContent.Trim() == "Save Observatory").Click();

        dialog.WaitForAssertion(() => Assert.NotEmpty(dialog.FindAll(".validation-message")));
        // OnSave was never invoked, so nothing would be sent.
        Assert.Empty(saved);
    }

    [Fact]
    public void Equipment_UnpaidUserWithOneSetupMeetsTheFreeLimit()
    {
        using var ctx = new BunitContext();
        var store = Register(ctx, "/api/equipments");
        // One setup is already stored, and no authorization is added in this test.
        store.Lists["/api/equipments"].Add(JsonNode.Parse($"{{\"Id\":\"{Guid.NewGuid()}\",\"NameOfEquipment\":\"Refractor\"}}")!);

        var page = ctx.Render<EquipmentManager>();

        page.WaitForAssertion(() => Assert.Contains("Refractor", page.Markup));
        Assert.Contains("Free accounts include 1 equipment setup", page.Markup);
        // The Add Equipment button must be present but disabled.
        var add = page.FindAll("button").First(b => b.TextContent.Contains("Add Equipment"));
        Assert.True(add.HasAttribute("disabled"));
    }

    [Fact]
    public async Task Equipment_EditingOneTheBackendNoLongerHoldsOpensNoEditorOnAnother()
    {
        using var ctx = new BunitContext();
        var store = Register(ctx, "/api/equipments");
        var refractor = new EquipmentDto { Id = Guid.NewGuid(), NameOfEquipment = "Refractor" };
        store.Lists["/api/equipments"].Add(JsonNode.Parse($"{{\"Id\":\"{refractor.Id}\",\"NameOfEquipment\":\"Refractor\"}}")!);
        var page = ctx.Render<EquipmentManager>();
        page.WaitForAssertion(() => Assert.Contains("Refractor", page.Markup));

        // The refractor is marked for deletion (the question left open), then a setup removed
        // elsewhere is chosen for editing.
        var grid = page.FindComponent<EquipmentGridView>().Instance;
        // Deleting through the grid callback leaves the confirmation open; the edit then names an
        // id the store does not hold.
        await page.InvokeAsync(() => grid.OnDelete.InvokeAsync(refractor));
        await page.InvokeAsync(() => grid.OnEdit.InvokeAsync(new EquipmentDto { Id = Guid.NewGuid(), NameOfEquipment = "Removed" }));

        // The settings dialog stays hidden: no editor opened for the unknown setup.
        Assert.True(page.Find(".am-settings-dialog").HasAttribute("hidden"));
    }

    [Fact]
    public void Admin_PagesStayHiddenFromAUserWithoutTheAdminRole()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        // bUnit's fake authorization: an authenticated "observer" whose only role is User.
        var auth = ctx.AddAuthorization();
        auth.SetAuthorized("observer");
        auth.SetRoles("User");

        foreach (var pageType in new[] { typeof(Admin), typeof(AdminDiagnostics), typeof(AdminLicenseManagement) })
        {
            // AuthorizeRouteView applies each page's authorization requirements; the NotAuthorized
            // fragment renders the #denied marker when access is refused.
            var view = ctx.Render<AuthorizeRouteView>(p => p
                .Add(v => v.RouteData, new RouteData(pageType, new Dictionary<string, object?>()))
                .Add(v => v.NotAuthorized, (RenderFragment<AuthenticationState>)(_ => b => b.AddMarkupContent(0, "<p id=\"denied\">denied</p>"))));

            Assert.NotNull(view.Find("#denied"));
            // The admin container must not be rendered.
            Assert.DoesNotContain("admin-container", view.Markup);
        }
    }

    [Fact]
    public void Admin_ImportStatusStaysVisibleAfterTheImportEnds()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        var page = ctx.Render<Admin>();

        // No collections are registered, so every request the import makes gets 404.
        page.FindAll("button").First(b => b.TextContent.Contains("Import All Deep Sky Catalogs")).Click();

        // Once the import stops, the Cancel button is gone and the error status is still shown.
        page.WaitForAssertion(() =>
        {
            Assert.DoesNotContain("Cancel Import", page.Markup);
            Assert.Contains("Status: Error", page.Markup);
        });
    }
}
