using System.Net;
using System.Text;
using System.Text.Json;
using Blazor.Model.SessionData;
using Blazor.Services.Core.Astrometry;
using Blazor.UI.RCL.Components.Pages.Scheduler;
using Blazor.UI.RCL.Extensions;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;

namespace Blazor.Tests;

/// <summary>
/// The remote-control page (/remote-control), rendered with the services the program registers;
/// the backend is an HttpClient handler the test fills.
/// </summary>
public class RemoteControlDashboardTests
{
    private sealed class Backend : HttpMessageHandler
    {
        public Dictionary<string, string> Answers { get; } = new();
        public List<string> Requests { get; } = new();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var path = request.RequestUri!.AbsolutePath;
            lock (Requests)
                Requests.Add(path);
            return Task.FromResult(request.Method == HttpMethod.Get && Answers.TryGetValue(path, out var answer)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(answer, Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(HttpStatusCode.NotFound));
        }

        public void Get(string path, object value) => Answers[path] = JsonSerializer.Serialize(value);
    }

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
        ctx.Services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.Interfaces.IUiThreadDispatcher, Blazor.UI.RCL.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddAstrometryServices();
        ctx.Services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();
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
        var observatoryId = Guid.NewGuid();
        var equipmentId = Guid.NewGuid();
        var otherEquipmentId = Guid.NewGuid();
        backend.Get("/api/observatories", new[] { new ObservatoryDto { Id = observatoryId, Name = "Backyard" } });
        backend.Get("/api/equipments", new[]
        {
            new EquipmentDto { Id = equipmentId, NameOfEquipment = "Refractor" },
            new EquipmentDto { Id = otherEquipmentId, NameOfEquipment = "Newtonian" }
        });
        backend.Get("/api/client/commands/clients-status-lite", new[]
        {
            new ClientStatusDto { ClientLicenseId = Guid.NewGuid(), ClientName = "Rig One", IsOnline = true, ObservatoryId = observatoryId, EquipmentId = equipmentId }
        });
        backend.Get($"/api/scheduler/targets/by-observatory/{observatoryId}", new[]
        {
            new ScheduledTargetDto { Id = Guid.NewGuid(), Name = "Orion Nebula", ObservatoryId = observatoryId, EquipmentId = equipmentId, Status = ScheduledTargetStatus.Active, ImagingGoals = new() },
            // Same observatory, other equipment: not a target of the selected client.
            new ScheduledTargetDto { Id = Guid.NewGuid(), Name = "Horsehead", ObservatoryId = observatoryId, EquipmentId = otherEquipmentId, Status = ScheduledTargetStatus.Active, ImagingGoals = new() }
        });

        var page = ctx.Render<SchedulerDashboardV2>();
        page.WaitForAssertion(() => Assert.Contains("Rig One", page.Markup));

        page.FindAll("button").First(b => b.TextContent.Trim() == "Targets").Click();

        page.WaitForAssertion(() =>
        {
            Assert.Contains("Orion Nebula", page.Markup);
            Assert.DoesNotContain("Horsehead", page.Markup);
        });
    }
}
