/*
 * Renders the scheduler dashboard in bUnit on the program's registrations. The page talks to a
 * handler that answers GETs from a path-keyed dictionary and POSTs from path-keyed factories built
 * from the sent body. The handler records every request path and every POST body in order.
 * Register answers the template and configuration lists with empty arrays. Each test adds the
 * observatory, equipment, client-status and target answers before rendering, then drives the page
 * through its buttons. The tests check both the markup and what reached the handler.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Blazor.Model.SessionData;
using Blazor.Services.Core.Astrometry;
using Blazor.UI.RCL.Components.Pages.Scheduler;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Extensions;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Syncfusion.Blazor.DropDowns;

namespace Blazor.Tests;

/// <summary>
/// The remote-control page (/remote-control), rendered with the services the program registers;
/// the backend is an HttpClient handler the test fills.
/// </summary>
public class RemoteControlDashboardTests
{
    private sealed class Backend : HttpMessageHandler
    {
        /// <summary>
        /// Answers GETs only, keyed by AbsolutePath. Replacing an entry partway through a test
        /// changes what later reads return.
        /// </summary>
        public Dictionary<string, string> Answers { get; } = new();
        /// <summary>
        /// Every request path is recorded whatever its method, under a lock because requests can
        /// arrive concurrently.
        /// </summary>
        public List<string> Requests { get; } = new();
        /// <summary>Answers to POSTs by path, made from the body sent; the POSTs sent, in order.</summary>
        public Dictionary<string, Func<string, string>> PostAnswers { get; } = new();
        public List<(string Path, string Body)> Posts { get; } = new();

        /// <summary>
        /// A method other than GET or POST, such as DELETE, is only recorded in Requests and then
        /// gets 404.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var path = request.RequestUri!.AbsolutePath;
            lock (Requests)
                Requests.Add(path);
            if (request.Method == HttpMethod.Post)
            {
                // A POST without content passes an empty string to its factory.
                var body = request.Content == null ? string.Empty : await request.Content.ReadAsStringAsync(cancellationToken);
                lock (Posts)
                    Posts.Add((path, body));
                return PostAnswers.TryGetValue(path, out var make)
                    ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(make(body), Encoding.UTF8, "application/json") }
                    : new HttpResponseMessage(HttpStatusCode.NotFound);
            }
            // The query is not part of the key, so a GET with any query string gets the answer for
            // its path.
            return request.Method == HttpMethod.Get && Answers.TryGetValue(path, out var answer)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(answer, Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Uses default serializer options, so property names keep their C# casing. A later call
        /// for the same path replaces the earlier answer.
        /// </summary>
        public void Get(string path, object value) => Answers[path] = JsonSerializer.Serialize(value);
    }

    // RemoteCommandApiService keeps the list of client statuses for two seconds process-wide, so the
    // tests here, run one after the other, name the same client with the same setup.
    private static readonly Guid ClientId = Guid.NewGuid();
    /// <summary>
    /// These ids are static for the same reason: a status list cached by an earlier test still
    /// names this observatory and equipment.
    /// </summary>
    private static readonly Guid ObservatoryId = Guid.NewGuid();
    private static readonly Guid EquipmentId = Guid.NewGuid();

    /// <summary>
    /// Registers the program's service groups, the in-memory configuration and both named clients
    /// pointed at the handler. It answers the template and configuration lists with empty arrays,
    /// so the dashboard's loads of those lists succeed.
    /// </summary>
    private static Backend Register(BunitContext ctx)
    {
        var backend = new Backend();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["BackendUrl"] = "https://backend.test/" })
            .Build());
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        ctx.Services.AddMemoryCache();
        // Both dispatcher interfaces get their immediate implementation, so a component resolving
        // either one finds it.
        ctx.Services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.Interfaces.IUiThreadDispatcher, Blazor.UI.RCL.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddAstrometryServices();
        ctx.Services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();
        // SessionData is a singleton, so a test can fill it through the provider and the page sees
        // the same instance.
        ctx.Services.AddSingleton<SessionData>();
        ctx.Services.AddHttpClient("WebAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClient("PublicAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        backend.Get("/api/scheduler/target-templates", Array.Empty<object>());
        backend.Get("/api/scheduler/exposure-templates", Array.Empty<object>());
        backend.Get("/api/scheduler/configurations", Array.Empty<object>());
        return backend;
    }

    [Fact]
    public async Task Dashboard_OpensWithTheSelectedClientsTargetsFromTheBackend()
    {
        // The client status hub service is only asynchronously disposable.
        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        var observatoryId = ObservatoryId;
        var equipmentId = EquipmentId;
        // A second piece of equipment at the same observatory shows that targets are filtered by
        // equipment, not only by observatory.
        var otherEquipmentId = Guid.NewGuid();
        backend.Get("/api/observatories", new[] { new ObservatoryDto { Id = observatoryId, Name = "Backyard" } });
        backend.Get("/api/equipments", new[]
        {
            new EquipmentDto { Id = equipmentId, NameOfEquipment = "Refractor" },
            new EquipmentDto { Id = otherEquipmentId, NameOfEquipment = "Newtonian" }
        });
        // One online client bound to the observatory and equipment. Its name appearing in the
        // markup shows the status list has loaded.
        backend.Get("/api/client/commands/clients-status-lite", new[]
        {
            new ClientStatusDto { ClientLicenseId = ClientId, ClientName = "Rig One", IsOnline = true, ObservatoryId = observatoryId, EquipmentId = equipmentId }
        });
        backend.Get($"/api/scheduler/targets/by-observatory/{observatoryId}", new[]
        {
            new ScheduledTargetDto { Id = Guid.NewGuid(), Name = "Orion Nebula", ObservatoryId = observatoryId, EquipmentId = equipmentId, Status = ScheduledTargetStatus.Active, ImagingGoals = new() },
            // Same observatory, other equipment: not a target of the selected client.
            new ScheduledTargetDto { Id = Guid.NewGuid(), Name = "Horsehead", ObservatoryId = observatoryId, EquipmentId = otherEquipmentId, Status = ScheduledTargetStatus.Active, ImagingGoals = new() }
        });

        var page = ctx.Render<SchedulerDashboardV2>();
        page.WaitForAssertion(() => Assert.Contains("Rig One", page.Markup));

        // The tab is found by its trimmed text, which is the resource key.
        page.FindAll("button").First(b => b.TextContent.Trim() == "Targets").Click();

        page.WaitForAssertion(() =>
        {
            Assert.Contains("Orion Nebula", page.Markup);
            Assert.DoesNotContain("Horsehead", page.Markup);
        });
    }

    [Fact]
    public async Task AddTarget_OpensTheCreateDialog_AndTheTargetAddedThereIsSentToTheBackend()
    {
        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        var exposureTemplateId = Guid.NewGuid();
        backend.Get("/api/observatories", new[] { new ObservatoryDto { Id = ObservatoryId, Name = "Backyard" } });
        backend.Get("/api/equipments", new[] { new EquipmentDto { Id = EquipmentId, NameOfEquipment = "Refractor" } });
        backend.Get("/api/client/commands/clients-status-lite", new[]
        {
            new ClientStatusDto { ClientLicenseId = ClientId, ClientName = "Rig One", IsOnline = true, ObservatoryId = ObservatoryId, EquipmentId = EquipmentId }
        });
        backend.Get($"/api/scheduler/targets/by-observatory/{ObservatoryId}", Array.Empty<ScheduledTargetDto>());
        // What the create dialog reads: the client's setup, the equipment's exposure templates.
        backend.Get("/api/ClientLicense", new[] { new ClientLicenseDto { Id = ClientId, ClientName = "Rig One", ObservatoryId = ObservatoryId, EquipmentId = EquipmentId } });
        // This overwrites the empty exposure-template answer from Register with a single Ha 300 s
        // template for the client's equipment.
        backend.Get("/api/scheduler/exposure-templates", new[]
        {
            new ExposureTemplateDto { Id = exposureTemplateId, Name = "Ha 300s", Filter = ECameraFilter.Ha, ExposureTimeSeconds = 300, IsActive = true, EquipmentId = EquipmentId, ObservatoryId = ObservatoryId }
        });
        backend.Get($"/api/ImagingGoalTemplate/by-equipment/{EquipmentId}", Array.Empty<object>());
        // The created target is returned whatever the body was, so the dialog's create call
        // succeeds.
        backend.PostAnswers["/api/scheduler/targets"] = _ => JsonSerializer.Serialize(new ScheduledTargetDto { Id = Guid.NewGuid(), Name = "M 42" });
        // One object type is supplied, so the dropdown has an item to select.
        ctx.Services.GetRequiredService<SessionData>().DSOObjectTypesBaseOnly = new() { new() { Label = "Nebula", Value = "Nebula" } };

        var page = ctx.Render<SchedulerDashboardV2>();
        page.WaitForAssertion(() => Assert.Contains("Rig One", page.Markup));
        page.FindAll("button").First(b => b.TextContent.Trim() == "Targets").Click();
        // The AddTarget button exists only after the Targets tab has rendered.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("button"), b => b.TextContent.Trim() == "AddTarget"));
        // Awaited, so the dialog has loaded the client's setup and exposure templates when it returns.
        await page.FindAll("button").First(b => b.TextContent.Trim() == "AddTarget").ClickAsync(new());

        var dialog = page.FindComponent<CreateScheduledTargetDialog>();
        Assert.Contains("AddTargetToScheduler", dialog.Markup);
        // The input is found by its placeholder, which shows the resource key.
        dialog.Find("input[placeholder='TargetName']").Change("M 42");
        var objectType = dialog.FindComponent<SfDropDownList<string, ObjectTypeDisplayDto>>();
        // Selection is invoked on the renderer's dispatcher, because component methods must run
        // there.
        await dialog.InvokeAsync(() => objectType.Instance.SelectItemAsync(objectType.Instance.DataSource!.First()));
        dialog.FindAll("button").First(b => b.TextContent.Contains("AddGoal")).Click();
        await dialog.FindAll("button").First(b => b.TextContent.Contains("AddToScheduler")).ClickAsync(new());

        // Exactly one POST reached the backend, and it went to the targets path with a camelCase
        // body.
        Assert.Single(backend.Posts);
        var sent = JsonSerializer.Deserialize<JsonElement>(backend.Posts[0].Body);
        Assert.Equal("/api/scheduler/targets", backend.Posts[0].Path);
        Assert.Equal("M 42", sent.GetProperty("name").GetString());
        Assert.Equal(EquipmentId, sent.GetProperty("equipmentId").GetGuid());
        Assert.Equal(ObservatoryId, sent.GetProperty("observatoryId").GetGuid());
    }

    [Fact]
    public async Task DeleteOnACard_AndYes_DeletesTheTargetAtTheBackend_AndReloadsTheTargets()
    {
        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        var targetId = Guid.NewGuid();
        // The path is kept so the same answer can be swapped before the reload.
        var targetsPath = $"/api/scheduler/targets/by-observatory/{ObservatoryId}";
        backend.Get("/api/observatories", new[] { new ObservatoryDto { Id = ObservatoryId, Name = "Backyard" } });
        backend.Get("/api/equipments", new[] { new EquipmentDto { Id = EquipmentId, NameOfEquipment = "Refractor" } });
        backend.Get("/api/client/commands/clients-status-lite", new[]
        {
            new ClientStatusDto { ClientLicenseId = ClientId, ClientName = "Rig One", IsOnline = true, ObservatoryId = ObservatoryId, EquipmentId = EquipmentId }
        });
        backend.Get(targetsPath, new[] { new ScheduledTargetDto { Id = targetId, Name = "Orion Nebula", ObservatoryId = ObservatoryId, EquipmentId = EquipmentId, ImagingGoals = new() } });

        var page = ctx.Render<SchedulerDashboardV2>();
        page.WaitForAssertion(() => Assert.Contains("Rig One", page.Markup));
        page.FindAll("button").First(b => b.TextContent.Trim() == "Targets").Click();
        page.WaitForAssertion(() => Assert.Contains("Orion Nebula", page.Markup));
        // The card's delete button is found by its title.
        page.Find("button[title='Delete']").Click();
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("button"), b => b.TextContent.Trim() == "Yes"));
        // The answer is swapped before confirming, so the reload that follows the delete reads the
        // empty list. Swapping after the click could let the reload still see the old target.
        backend.Get(targetsPath, Array.Empty<ScheduledTargetDto>());
        await page.FindAll("button").First(b => b.TextContent.Trim() == "Yes").ClickAsync(new());

        // Requests holds paths only, so this shows a request for the target's own path was sent,
        // without checking its method.
        Assert.Contains($"/api/scheduler/targets/{targetId}", backend.Requests);
        // The target leaves the markup once the targets are read again.
        page.WaitForAssertion(() => Assert.DoesNotContain("Orion Nebula", page.Markup));
    }
}
