/*
 * Tests the client pages for equipment control, configuration and the active session. Each one
 * renders a component against a fake backend that answers by HTTP method and path and records each
 * request. Register adds the program's services and sends the "WebAPI" client to that backend.
 * Toasts records the notification events, so a test can check the message a user would see. A test
 * fills the routes first, then renders and clicks, and waits until the asynchronous handler has
 * sent its request or shown its toast.
 */
using System.Net;
using Blazor.Model.SessionData;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.Components.Client.Equipment;
using Blazor.UI.RCL.Components.Pages.Client;
using Blazor.UI.RCL.Extensions;
using Blazor.UI.RCL.Services;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.Common;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Settings;

namespace Blazor.Tests;

public class ImagingClientTests
{
    /// <summary>Answers by method and path; records every request with its body.</summary>
    private sealed class Backend : HttpMessageHandler
    {
        /// <summary>
        /// Keys have the form "METHOD /path", for example "POST /api/client/commands", so GET and
        /// PUT on the same path can return different answers.
        /// </summary>
        public readonly Dictionary<string, (HttpStatusCode Status, string Body)> Routes = new();
        public readonly List<(HttpMethod Method, string Path, string? Body)> Requests = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var path = request.RequestUri!.AbsolutePath;
            Requests.Add((request.Method, path, request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken)));
            // A key that has no route gets 404 with an empty body, so any call a test does not
            // prepare fails as not found.
            var (status, body) = Routes.TryGetValue($"{request.Method} {path}", out var answer)
                ? answer
                : (HttpStatusCode.NotFound, "");
            // Content is set even when the body is empty, so callers that read the content never
            // get a null.
            return new HttpResponseMessage(status) { Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json") };
        }
    }

    /// <summary>The program's registrations, with the "WebAPI" client sent to the test's backend.</summary>
    private static Backend Register(BunitContext ctx)
    {
        var backend = new Backend();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        // An empty configuration, so the registered services fall back to their own defaults.
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        ctx.Services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        // Only "WebAPI" goes to the fake backend, because the components tested here use only that
        // client.
        ctx.Services.AddHttpClient("WebAPI", c => c.BaseAddress = new Uri("http://api.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.Interfaces.IUiThreadDispatcher, Blazor.UI.RCL.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddScoped<IPlatformDetectionService, PlatformDetectionService>();
        ctx.Services.AddScoped<IClipboardService, BrowserClipboardService>();
        ctx.Services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();
        return backend;
    }

    /// <summary>
    /// Starts recording only when called, so a toast raised while the component first renders is
    /// missed. Call it before the action under test.
    /// </summary>
    private static List<(EToastType Type, string Message)> Toasts(BunitContext ctx)
    {
        var toasts = new List<(EToastType, string)>();
        // Keeps only the toast type and message and drops the other two event arguments.
        ctx.Services.GetRequiredService<INotificationEventService>().OnShow += (type, message, _, _) => toasts.Add((type, message));
        return toasts;
    }

    [Fact]
    public void EquipmentControl_StopAllPostsTheRemoteCommandForTheClient()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        // The command endpoint answers with a JSON object that holds a new id.
        backend.Routes["POST /api/client/commands"] = (HttpStatusCode.OK, $"{{\"id\":\"{Guid.NewGuid()}\"}}");
        var licenseId = Guid.NewGuid();
        var sent = 0;
        var cut = ctx.Render<EquipmentControlSection>(p => p
            .Add(c => c.ClientLicenseId, licenseId)
            .Add(c => c.Client, new ClientStatusDto())
            .Add(c => c.OnCommandSent, () => sent++));
        var toasts = Toasts(ctx);

        // Matches on the trimmed button text; First throws if no "Stop All" button is rendered.
        cut.FindAll("button").First(b => b.TextContent.Trim() == "Stop All").Click();

        // The click handler runs asynchronously, so WaitForAssertion retries until the
        // OnCommandSent callback has run once.
        cut.WaitForAssertion(() => Assert.Equal(1, sent));
        // Exactly one POST is allowed, so the button must not send a command per device.
        var post = Assert.Single(backend.Requests, r => r.Method == HttpMethod.Post);
        Assert.Equal("/api/client/commands", post.Path);
        // The command body must carry the client's license id, which tells the backend which
        // client receives it.
        Assert.Contains(licenseId.ToString(), post.Body);
        Assert.Contains((EToastType.Success, "'Stop All' command sent"), toasts);
    }

    [Fact]
    public void EquipmentControl_ACommandRefusedByTheBackendShowsTheFailureMessage()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        // A 403 with no body stands for a command the backend refuses.
        backend.Routes["POST /api/client/commands"] = (HttpStatusCode.Forbidden, "");
        var sent = 0;
        var cut = ctx.Render<EquipmentControlSection>(p => p
            .Add(c => c.ClientLicenseId, Guid.NewGuid())
            .Add(c => c.Client, new ClientStatusDto())
            .Add(c => c.OnCommandSent, () => sent++));
        var toasts = Toasts(ctx);

        cut.FindAll("button").First(b => b.TextContent.Trim() == "Connect All").Click();

        // Waits for the single toast, because the failure appears only after the request returns.
        cut.WaitForAssertion(() => Assert.Single(toasts));
        Assert.Equal(EToastType.Error, toasts[0].Type);
        Assert.Equal("Failed to send 'Connect All' command", toasts[0].Message);
        // OnCommandSent must not run when the backend refuses the command.
        Assert.Equal(0, sent);
    }
    [Fact]
    public void EquipmentControl_ACameraSetForDirectInputOffersTheManualCurrentFilter()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        // The equipment editor keeps the direct-input choice as DirectInput; the section asks for AstroManager.
        var equipment = new Shared.Model.DTO.Settings.EquipmentDto
        {
            Camera = new Shared.Model.DTO.Settings.CameraDto { ManualFilterChanges = true, ManualFilterChangeSource = Shared.Model.DTO.Settings.EManualFilterChangeSource.DirectInput }
        };

        var cut = ctx.Render<EquipmentControlSection>(p => p
            .Add(c => c.ClientLicenseId, Guid.NewGuid())
            .Add(c => c.Client, new ClientStatusDto())
            .Add(c => c.Equipment, equipment));

        // The text shows that the manual filter control is offered for the DirectInput source.
        Assert.Contains("Manual current filter", cut.Markup);
    }

    [Fact]
    public void ClientConfigurationPage_ShowsTheStoredConfigurationAndSavesItBack()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var license = new ClientLicenseDto { Id = Guid.NewGuid(), ClientName = "Backyard rig" };
        var configuration = new ClientConfigurationDto
        {
            Id = Guid.NewGuid(),
            ClientLicenseId = license.Id,
            ObservatoryId = Guid.NewGuid(),
            EquipmentId = Guid.NewGuid(),
            ImagingSoftware = "NINA",
            EnableCloudCaptureUploads = true,
            DeferredCloudUploadOffsetMinutes = 45
        };
        // Web defaults use camelCase names and case-insensitive reading, which matches the JSON
        // format the page's services send and read.
        var web = new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web);
        // The license list, its configuration, the night-report settings and both lookup lists are
        // the calls the page makes to load and save. Without any one of them, that call gets 404.
        backend.Routes["GET /api/ClientLicense"] = (HttpStatusCode.OK, System.Text.Json.JsonSerializer.Serialize(new[] { license }, web));
        backend.Routes[$"GET /api/client/configurations/license/{license.Id}"] = (HttpStatusCode.OK, System.Text.Json.JsonSerializer.Serialize(configuration, web));
        backend.Routes[$"PUT /api/client/configurations/{configuration.Id}"] = (HttpStatusCode.OK, System.Text.Json.JsonSerializer.Serialize(configuration, web));
        backend.Routes[$"GET /api/night-reports/{license.Id}/settings"] = (HttpStatusCode.OK, "{}");
        backend.Routes[$"PUT /api/night-reports/{license.Id}/settings"] = (HttpStatusCode.OK, "{}");
        backend.Routes["GET /api/imagegradingcriteriasets"] = (HttpStatusCode.OK, "[]");
        backend.Routes["GET /api/runtime-stop-safety-policies"] = (HttpStatusCode.OK, "[]");

        var cut = ctx.Render<ClientConfiguration>();
        // The page loads its data asynchronously, so the test waits until the license name has
        // rendered.
        cut.WaitForAssertion(() => Assert.Contains("Backyard rig", cut.Markup));

        cut.Find("button[title=Edit]").Click();
        // The form fields appear only after Edit, and the deferred-upload offset of 45 must be
        // filled in from the stored configuration.
        cut.WaitForAssertion(() => Assert.NotNull(cut.FindAll("input").FirstOrDefault(i => i.GetAttribute("value") == "45")));
        Assert.NotNull(cut.FindAll("input").FirstOrDefault(i => i.GetAttribute("value") == "Backyard rig"));

        cut.FindAll("button").First(b => b.TextContent.Trim() == "Save").Click();

        // Waits until Save has sent its PUT to the configuration's own id.
        cut.WaitForAssertion(() => Assert.Contains(backend.Requests, r => r.Method == HttpMethod.Put && r.Path == $"/api/client/configurations/{configuration.Id}"));
        // Reads the last PUT body back as a DTO, to check what the form actually sent.
        var saved = System.Text.Json.JsonSerializer.Deserialize<ClientConfigurationDto>(
            backend.Requests.Last(r => r.Method == HttpMethod.Put && r.Path.StartsWith("/api/client/configurations/")).Body!, web)!;
        // Saving must keep the license, observatory and equipment links and the offset, even
        // though the form edited none of them.
        Assert.Equal(license.Id, saved.ClientLicenseId);
        Assert.Equal(configuration.ObservatoryId, saved.ObservatoryId);
        Assert.Equal(configuration.EquipmentId, saved.EquipmentId);
        Assert.Equal(45, saved.DeferredCloudUploadOffsetMinutes);
    }

    [Fact]
    public void ActiveSessionStatus_ShowsOnlyTheSessionOfTheGivenObservatory()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var web = new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web);
        var now = DateTime.UtcNow;
        var ours = Guid.NewGuid();
        // Two sessions run now, for one hour either side; only the second ("Horsehead Nebula")
        // belongs to the observatory under test.
        var sessions = new[] { ("Rosette Nebula", Guid.NewGuid()), ("Horsehead Nebula", ours) }.Select(s => new
        {
            Session = new { id = Guid.NewGuid(), targetName = s.Item1, scheduledTargetId = Guid.NewGuid(), startTimeUtc = now.AddHours(-1), endTimeUtc = now.AddHours(1) },
            ObservatoryId = s.Item2
        }).ToList();
        // The day's session list is looked up by today's UTC date in yyyy-MM-dd form and returns
        // both sessions, so the component has to do the filtering itself.
        backend.Routes[$"GET /api/scheduler/sessions/date/{now:yyyy-MM-dd}"] = (HttpStatusCode.OK, System.Text.Json.JsonSerializer.Serialize(sessions.Select(s => s.Session), web));
        foreach (var s in sessions)
        {
            // Each session's scheduled target gives its observatory id, and the component uses
            // that id to tell the sessions apart.
            backend.Routes[$"GET /api/scheduler/targets/{s.Session.scheduledTargetId}"] = (HttpStatusCode.OK,
                System.Text.Json.JsonSerializer.Serialize(new { id = s.Session.scheduledTargetId, observatoryId = s.ObservatoryId, equipmentId = Guid.NewGuid() }, web));
            // Each session has one running log entry, so both would count as active if they were
            // not filtered.
            backend.Routes[$"GET /api/client/sessions/{s.Session.id}/logs"] = (HttpStatusCode.OK,
                System.Text.Json.JsonSerializer.Serialize(new[] { new SessionExecutionLogDto { IsRunning = true, StartedAt = now.AddMinutes(-30), ExposuresPlanned = 40 } }, web));
        }

        var cut = ctx.Render<Blazor.UI.RCL.Components.Client.ActiveSessionStatus>(p => p.Add(c => c.ObservatoryId, ours));

        cut.WaitForAssertion(() => Assert.Contains("Horsehead Nebula", cut.Markup));
        // The other observatory's session must be left out.
        Assert.DoesNotContain("Rosette Nebula", cut.Markup);
    }
}
