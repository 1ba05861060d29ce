/*
 * Renders the scheduler dashboard, its night preview, the run dialog and the timeline summary with
 * bUnit and the app's own service registrations. An in-memory HttpMessageHandler answers both
 * named HTTP clients by method and path. Register wires the services, clears a static status cache
 * by reflection and seeds canned GET answers. Each test may add its own answers, then renders a
 * component, drives it through CSS selectors and button text, and waits on its asynchronous loads.
 * The handler records every request, so the assertions check both what is shown and what was sent.
 */
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Client;
using Blazor.UI.RCL.Components.Pages.Scheduler;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Extensions;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;

namespace Blazor.Tests;

// The list of client statuses is kept for two seconds process-wide by RemoteCommandApiService, so
// these tests run on their own rather than beside other classes that fill the backend with other clients.
[CollectionDefinition(nameof(SchedulerDashboardTests), DisableParallelization = true)]
public class SchedulerDashboardTestsCollection
{
}

/// <summary>
/// The night preview of the remote-control dashboard, rendered with the services the program
/// registers: it runs the scheduling algorithm on the targets and configuration the backend
/// (an HttpClient handler the test fills) holds. A winter night (10-11 January 2024) at 50° N on
/// the Greenwich meridian: declination +75° stays up all night, declination -60° never rises.
/// </summary>
[Collection(nameof(SchedulerDashboardTests))]
public class SchedulerDashboardTests
{
    /// <summary>
    /// Fake backend: replies are looked up by method and absolute path, and every request is logged
    /// with its query and body. An unmatched request gets 404 rather than an exception, so a
    /// service calling an endpoint the test did not seed sees an ordinary failure status.
    /// </summary>
    private sealed class Backend : HttpMessageHandler
    {
        /// <summary>
        /// Keyed on the path without the query string, so one answer serves every query variant.
        /// The function receives the request body (null for a GET) and returns the JSON text to
        /// send back.
        /// </summary>
        public Dictionary<(HttpMethod, string), Func<string?, string>> Answers { get; } = new();
        /// <summary>
        /// Unlike the Answers key, this keeps PathAndQuery, which lets tests check query parameters
        /// such as observatoryId.
        /// </summary>
        public List<(HttpMethod Method, string Path, string? Body)> Requests { get; } = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // AbsolutePath drops the query, e.g.
            // "/api/scheduler/targets/for-scheduling?observatoryId=…" matches the key
            // "/api/scheduler/targets/for-scheduling".
            var path = request.RequestUri!.AbsolutePath;
            // The body is read before taking the lock, because an await is not allowed inside a
            // lock block.
            var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            // List<T> is not thread-safe, and several components may load through this handler at
            // the same time.
            lock (Requests)
            {
                Requests.Add((request.Method, request.RequestUri.PathAndQuery, body));
            }
            // The answer function runs once per request, so a seeded value is serialized again on
            // each call.
            return Answers.TryGetValue((request.Method, path), out var answer)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(answer(body), Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Serializes with default System.Text.Json options, so property names keep their declared
        /// casing. Assigning by key means a later call for the same path replaces an earlier
        /// answer, which lets a test override what Register seeded.
        /// </summary>
        public void Get(string path, object value) => Answers[(HttpMethod.Get, path)] = _ => JsonSerializer.Serialize(value);
    }

    /// <summary>
    /// Static, so the ids are created once per test run and shared by Register, Target and the
    /// assertions; every seeded target then belongs to the seeded observatory and equipment.
    /// </summary>
    private static readonly Guid ObservatoryId = Guid.NewGuid();
    private static readonly Guid EquipmentId = Guid.NewGuid();

    /// <summary>
    /// Right ascension is given in hours and declination in degrees. The single enabled L goal asks
    /// for 40 × 300 s = 12000 s, i.e. 200 minutes of imaging, which leaves the scheduler work to
    /// plan.
    /// </summary>
    private static ScheduledTargetDto Target(string name, double raHours, double decDegrees, int priority) => new()
    {
        Id = Guid.NewGuid(),
        Name = name,
        RightAscension = raHours,
        Declination = decDegrees,
        Priority = priority,
        Status = ScheduledTargetStatus.Active,
        ObservatoryId = ObservatoryId,
        EquipmentId = EquipmentId,
        ImagingGoals = new List<ImagingGoalDto>
        {
            new()
            {
                Id = Guid.NewGuid(),
                IsEnabled = true,
                Filter = ECameraFilter.L,
                FilterName = "L",
                ExposureTimeSeconds = 300,
                GoalExposureCount = 40,
                ExposureTemplate = new ExposureTemplateDto()
            }
        }
    };

    /// <summary>
    /// The registration calls of Program.AddServices, with the "WebAPI" client sent to the test's
    /// backend, which holds the observatory, the equipment, a default scheduler configuration and
    /// the given targets.
    /// </summary>
    private static Backend Register(BunitContext ctx, List<ScheduledTargetDto> targets)
    {
        // One handler instance serves both named clients, so Requests holds the calls of both.
        var backend = new Backend();
        // Drops the client statuses an earlier test left in the service's process-wide snapshot.
        typeof(RemoteCommandApiService).GetField("_clientsStatusLiteCacheExpiresAt", BindingFlags.NonPublic | BindingFlags.Static)!
            .SetValue(null, DateTimeOffset.MinValue);
        // Loose mode makes JS interop calls the test did not set up return default values instead
        // of throwing.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // BackendUrl carries the same address as the named clients' base addresses.
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["BackendUrl"] = "https://backend.test/" })
            .Build());
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        ctx.Services.AddMemoryCache();
        // Two dispatcher interfaces of the same name exist in different namespaces; each gets its
        // immediate implementation so services from either assembly can be resolved.
        ctx.Services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.Interfaces.IUiThreadDispatcher, Blazor.UI.RCL.Services.ImmediateUiThreadDispatcher>();
        // The named clients are configured after these app registrations, so their base address
        // and primary handler settings are applied last.
        ctx.Services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();
        // A singleton SessionData lets a test and the rendered components share one instance, as
        // the timeline tests rely on.
        ctx.Services.AddSingleton<SessionData>();
        ctx.Services.AddHttpClient("WebAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClient("PublicAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);

        // Latitude 50°, longitude 0, UTC: the site described in the class summary.
        backend.Get($"/api/observatories/{ObservatoryId}", new ObservatoryDto
        {
            Id = ObservatoryId, Name = "Greenwich test site", Latitude = 50, Longitude = 0, Elevation = 100, Timezone = "UTC"
        });
        backend.Get($"/api/equipments/{EquipmentId}", new EquipmentDto
        {
            Id = EquipmentId, NameOfEquipment = "Refractor 80", Camera = new CameraDto(), Telescope = new TelescopeDto()
        });
        // MinAltitudeDegrees 30 decides the two targets. The +75° target's lowest altitude is 50 −
        // (90 − 75) = 35°, still above 30° all night. The −60° target peaks at 90 − |50 − (−60)| =
        // −20°, so it never rises.
        backend.Get("/api/scheduler/configurations", new[]
        {
            new SchedulerConfigurationDto
            {
                Id = Guid.NewGuid(),
                Name = "Default",
                IsDefault = true,
                PrioritizationMode = PrioritizationMode.Simple,
                PrimaryStrategy = TargetSelectionStrategy.PriorityFirst,
                MinAltitudeDegrees = 30,
                MinSessionDurationMinutes = 30,
                ImagingEfficiencyPercent = 100,
                FilterShootingPattern = "Loop",
                GoalCompletionBehavior = "Stop",
                NoTargetBehavior = NoTargetBehavior.WaitAndRetry,
                NoTargetWaitMinutes = 15,
                UseMoonAvoidance = true
            }
        });
        // Served for any query string, since the key holds only the path.
        backend.Get("/api/scheduler/targets/for-scheduling", targets);
        // Empty arrays answer the lists the services fetch while loading, so those calls succeed
        // with nothing in them.
        backend.Get("/api/moonavoidanceprofiles/filter-assignments", Array.Empty<object>());
        backend.Get("/api/moonavoidanceprofiles/filter-assignments-v2", Array.Empty<object>());
        backend.Get("/api/client/configurations", Array.Empty<object>());
        // One equipment object backs both the observatory's assigned equipment and the equipment
        // list.
        var equipment = new EquipmentDto { Id = EquipmentId, NameOfEquipment = "Refractor 80", Camera = new CameraDto(), Telescope = new TelescopeDto() };
        backend.Get("/api/observatories", new[]
        {
            new ObservatoryDto
            {
                Id = ObservatoryId, Name = "Greenwich test site", Latitude = 50, Longitude = 0, Elevation = 100, Timezone = "UTC",
                AssignedEquipment = new List<EquipmentDto> { equipment }
            }
        });
        backend.Get("/api/equipments", new[] { equipment });
        return backend;
    }

    /// <summary>
    /// Binds the preview to the seeded observatory and equipment ids so its requests hit the seeded
    /// answers.
    /// </summary>
    private static IRenderedComponent<NightSchedulePreview> RenderPreview(BunitContext ctx) =>
        ctx.Render<NightSchedulePreview>(p => p
            .Add(x => x.ObservatoryId, ObservatoryId)
            .Add(x => x.EquipmentId, EquipmentId)
            .Add(x => x.ShowWithoutAccordion, true)
            .Add(x => x.CollapsedByDefault, true));

    /// <summary>Picks the night in the date field and a fixed evening start in the start field.</summary>
    private static void ChooseNight(IRenderedComponent<NightSchedulePreview> preview, DateTime night, string start)
    {
        // The start-time dropdown button appears only once the component has loaded, so the steps
        // below wait for it.
        preview.WaitForAssertion(() => Assert.NotNull(preview.Find(".night-preview-toolbar__field--start button.e-input")));
        // The date input takes the ISO yyyy-MM-dd form, e.g. "2024-01-10".
        preview.Find(".night-preview-toolbar__field--date input").Change(night.ToString("yyyy-MM-dd"));
        // The refresh button stays disabled while the new date is being processed; up to 30 s is
        // allowed for that.
        preview.WaitForAssertion(() => Assert.Empty(preview.FindAll(".night-preview-toolbar__refresh-btn[disabled]")), TimeSpan.FromSeconds(30));
        // Opens the dropdown; its items are rendered only after this click.
        preview.Find(".night-preview-toolbar__field--start button.e-input").Click();
        // Picks the item whose trimmed text equals the start, e.g. "18:00". First throws if no
        // item matches.
        preview.FindAll(".night-preview-toolbar__field--start li").First(li => li.TextContent.Trim() == start).Click();
    }

    [Fact]
    public void Preview_ShowsTheScheduleComputedForTheChosenNightAndObservatory()
    {
        // Disposing the context tears down the renderer and the service provider after the test.
        using var ctx = new BunitContext();
        var backend = Register(ctx, new List<ScheduledTargetDto>
        {
            Target("Circumpolar North", 3.0, 75, priority: 1),
            Target("Deep South", 12.0, -60, priority: 1)
        });
        var preview = RenderPreview(ctx);

        // The night starting on 10 January 2024, with the plan beginning at 18:00.
        ChooseNight(preview, new DateTime(2024, 1, 10), "18:00");

        // Running the scheduling algorithm can be slow, hence the 60 s wait. The
        // .space-y-1.max-h-64 container is the planned-session list.
        preview.WaitForAssertion(() => Assert.Contains("Circumpolar North", preview.Find(".space-y-1.max-h-64").TextContent), TimeSpan.FromSeconds(60));
        // The planned session starts once the night has begun (astronomical dusk is about 18:10 UTC
        // there) and the stats show the dusk and dawn of that night at that site.
        var stats = preview.Find(".night-preview-toolbar__stats").TextContent;
        // The labels are matched as their localization keys ("NightStart"), and the pattern
        // accepts a 17:xx or 18:xx dusk.
        Assert.Matches(@"NightStart\s*1[78]:\d\d", stats);
        // Dawn is accepted at 05:xx or 06:xx UTC.
        Assert.Matches(@"NightEnd\s*0[56]:\d\d", stats);
        // The target that never rises there is listed as not scheduled, not planned.
        var skipped = preview.Find(".bg-amber-50.border-amber-200");
        Assert.Contains("Deep South", skipped.TextContent);
        // The never-rising target must be absent from the planned list as well as present in the
        // amber list.
        Assert.DoesNotContain("Deep South", preview.Find(".space-y-1.max-h-64").TextContent);
        // The targets were asked for the observatory and equipment the preview was given.
        Assert.Contains(backend.Requests, r => r.Path.StartsWith("/api/scheduler/targets/for-scheduling")
            && r.Path.Contains($"observatoryId={ObservatoryId}") && r.Path.Contains($"equipmentId={EquipmentId}"));
    }

    /// <summary>
    /// With an empty target list the preview reports the NoTargetsAvailable key and renders no
    /// session list.
    /// </summary>
    [Fact]
    public void Preview_WithNoTargets_SaysSo()
    {
        using var ctx = new BunitContext();
        Register(ctx, new List<ScheduledTargetDto>());
        var preview = RenderPreview(ctx);

        ChooseNight(preview, new DateTime(2024, 1, 10), "18:00");

        // Matched on the localization key, as the labels are.
        preview.WaitForAssertion(() => Assert.Contains("NoTargetsAvailable", preview.Markup), TimeSpan.FromSeconds(30));
        Assert.Empty(preview.FindAll(".space-y-1.max-h-64"));
    }

    [Fact]
    public async Task RunDialog_SendsTheComputedSessionsToTheBackend()
    {
        using var ctx = new BunitContext();
        var north = Target("Circumpolar North", 3.0, 75, priority: 1);
        var south = Target("Deep South", 12.0, -60, priority: 1);
        var backend = Register(ctx, new List<ScheduledTargetDto> { north, south });
        // The range delete must succeed before the save posts the new sessions.
        backend.Answers[(HttpMethod.Delete, "/api/scheduler/sessions/range")] = _ => "true";
        // Echoes the posted sessions, so what the dialog gets back equals what it sent.
        backend.Answers[(HttpMethod.Post, "/api/scheduler/sessions/batch")] = body => body!;
        // Collects each OnSessionsSaved invocation, one list per save.
        var saved = new List<List<ScheduledSessionDto>>();
        var dialog = ctx.Render<SchedulerRunDialog>(p => p
            .Add(d => d.OnSessionsSaved, (List<ScheduledSessionDto> sessions) => saved.Add(sessions)));

        // ShowAsync is invoked on the renderer's dispatcher, as component code must be.
        await dialog.InvokeAsync(() => dialog.Instance.ShowAsync());
        // Waits until the run button exists and is enabled, i.e. the dialog finished loading its
        // inputs.
        dialog.WaitForAssertion(() => Assert.Contains(dialog.FindAll("button"), b => b.TextContent.Contains("RunScheduler") && !b.HasAttribute("disabled")));
        dialog.FindAll("button").First(b => b.TextContent.Contains("RunScheduler")).Click();
        // Generous 120 s wait, since the Save button appears only after the scheduler run
        // completes.
        dialog.WaitForAssertion(() => Assert.Contains(dialog.FindAll("button"), b => b.TextContent.Contains("SaveSessions")), TimeSpan.FromSeconds(120));
        dialog.FindAll("button").First(b => b.TextContent.Contains("SaveSessions")).Click();

        // Exactly one save callback is required.
        dialog.WaitForAssertion(() => Assert.Single(saved));
        // Assert.Single also proves that only one POST was made.
        var post = Assert.Single(backend.Requests, r => r.Method == HttpMethod.Post);
        Assert.Equal("/api/scheduler/sessions/batch", post.Path);
        // Web defaults match property names case-insensitively, so the body parses whatever casing
        // the client used.
        var sent = JsonSerializer.Deserialize<List<ScheduledSessionDto>>(post.Body!, new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
        Assert.NotEmpty(sent);
        // Every session belongs to the northern target, since the −60° target never clears the 30°
        // minimum.
        Assert.All(sent, s => Assert.Equal(north.Id, s.ScheduledTargetId));
        // The callback received the same start times, in the same order, as the backend was sent
        // (the POST answer is an echo).
        Assert.Equal(sent.Select(s => s.StartTimeUtc), saved[0].Select(s => s.StartTimeUtc));
        // The sessions of the chosen range were cleared first, for the chosen observatory and equipment.
        Assert.Contains(backend.Requests, r => r.Method == HttpMethod.Delete && r.Path.Contains($"observatoryId={ObservatoryId}"));
    }

    /// <summary>
    /// Two clients are offered, one offline and one online with an observatory and equipment; the
    /// dashboard must pick the online one.
    /// </summary>
    [Fact]
    public void Dashboard_OpensOnTheOnlineClient_WithItsObservatoryAndTheTargetsTheBackendHolds()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx, new List<ScheduledTargetDto> { Target("Circumpolar North", 3.0, 75, priority: 1) });
        var onlineClient = Guid.NewGuid();
        // The offline client carries no observatory or equipment, so only the online one can
        // supply the header text.
        backend.Get("/api/client/commands/clients-status-lite", new[]
        {
            new ClientStatusDto { ClientLicenseId = Guid.NewGuid(), ClientName = "Garage rig", IsOnline = false },
            new ClientStatusDto { ClientLicenseId = onlineClient, ClientName = "Backyard rig", IsOnline = true, ObservatoryId = ObservatoryId, EquipmentId = EquipmentId }
        });
        backend.Get("/api/moonavoidanceprofiles", Array.Empty<object>());
        // The online client's configuration points at the seeded observatory and equipment.
        backend.Get($"/api/client/configurations/license/{onlineClient}", new ClientConfigurationDto
        {
            Id = Guid.NewGuid(), ClientLicenseId = onlineClient, ObservatoryId = ObservatoryId, EquipmentId = EquipmentId
        });
        backend.Get($"/api/scheduler/targets/by-observatory/{ObservatoryId}", new[] { Target("Circumpolar North", 3.0, 75, priority: 1) });

        // Rendered with no parameters; everything it shows comes from the backend answers above.
        var page = ctx.Render<SchedulerDashboard>();

        // Both clients are offered; the online one is chosen and its observatory and equipment
        // head the remote-control view.
        page.WaitForAssertion(() => Assert.Matches(@"Greenwich test site\s*•\s*Refractor 80", page.Find("#sched-dialog-container").TextContent), TimeSpan.FromSeconds(10));
        Assert.Contains("Garage rig", page.Markup);
        Assert.Contains("Backyard rig", page.Markup);
        // The targets of that observatory are fetched from the backend for the dashboard.
        page.WaitForAssertion(() => Assert.Contains(backend.Requests, r => r.Path.StartsWith($"/api/scheduler/targets/by-observatory/{ObservatoryId}")));
    }

    /// <summary>
    /// Feeds a status update into the SignalR client service without a hub connection and checks
    /// the page re-renders it.
    /// </summary>
    [Fact]
    public async Task Dashboard_ShowsTheClientStatusTheHubServiceRaises()
    {
        // The hub service only disposes asynchronously.
        await using var ctx = new BunitContext();
        var backend = Register(ctx, new List<ScheduledTargetDto>());
        // Both status endpoints return the same single idle client.
        var client = Guid.NewGuid();
        var status = new[]
        {
            new ClientStatusDto { ClientLicenseId = client, ClientName = "Backyard rig", IsOnline = true, State = ClientState.Idle, ObservatoryId = ObservatoryId, EquipmentId = EquipmentId }
        };
        backend.Get("/api/client/commands/clients-status-lite", status);
        backend.Get("/api/client/commands/clients-status", status);
        backend.Get("/api/moonavoidanceprofiles", Array.Empty<object>());
        backend.Get($"/api/client/configurations/license/{client}", new ClientConfigurationDto
        {
            Id = Guid.NewGuid(), ClientLicenseId = client, ObservatoryId = ObservatoryId, EquipmentId = EquipmentId
        });
        backend.Get($"/api/scheduler/targets/by-observatory/{ObservatoryId}", Array.Empty<object>());

        // The page's own loading decides the tab; the test switches tabs by button text.
        var page = ctx.Render<SchedulerDashboard>();
        // A new session opens on the targets tab; the client's live status is on the remote-control tab.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("button"), b => b.TextContent.Trim() == "RemoteControl"), TimeSpan.FromSeconds(10));
        // Switches to the remote-control tab, where the live status is rendered.
        page.FindAll("button").First(b => b.TextContent.Trim() == "RemoteControl").Click();
        // The first status comes from the HTTP answer: Idle.
        page.WaitForAssertion(() => Assert.Contains("Idle", page.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("Exposing", page.Markup);

        // What the hub connection hands to the service for a "ClientStatusUpdated" message.
        var signalR = ctx.Services.GetRequiredService<IClientStatusSignalRService>();
        // Calls the private handler the hub connection would invoke, passing a status with State
        // Exposing, so the page should react as to a real message.
        signalR.GetType()
            .GetMethod("HandleClientStatusUpdated", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(signalR, new object[] { new ClientStatusDto { ClientLicenseId = client, ClientName = "Backyard rig", IsOnline = true, State = ClientState.Exposing } });

        // The page re-rendered from the service's event, replacing Idle with Exposing.
        page.WaitForAssertion(() => Assert.Contains("Exposing", page.Markup));
    }

    /// <summary>
    /// A success 10 minutes ago and a failure 2 minutes ago: the more recent CompletedAt wins, so
    /// the result is a failure.
    /// </summary>
    [Fact]
    public void LastOperationResult_ShowsAFailureNewerThanTheLastSuccess()
    {
        var client = Guid.NewGuid();
        var history = new[]
        {
            new RemoteCommandDto { ClientLicenseId = client, CommandType = RemoteCommandType.StartAutofocus, Status = RemoteCommandStatus.Completed, CompletedAt = DateTime.UtcNow.AddMinutes(-10) },
            new RemoteCommandDto { ClientLicenseId = client, CommandType = RemoteCommandType.StartAutofocus, Status = RemoteCommandStatus.Failed, CompletedAt = DateTime.UtcNow.AddMinutes(-2) },
        };

        // The state service is built directly with a null logger; no rendering or DI is involved.
        var result = new Blazor.Services.Core.Scheduler.SchedulerDashboardStateService(
            Microsoft.Extensions.Logging.Abstractions.NullLogger<Blazor.Services.Core.Scheduler.SchedulerDashboardStateService>.Instance)
            .GetLastOperationResult(history, client);

        // The null-forgiving operator makes a null result fail with an exception instead of a
        // separate check.
        Assert.False(result!.Success);
    }
    /// <summary>
    /// The summary must show the dusk-to-dawn length of the session's planning night in minutes.
    /// </summary>
    [Fact]
    public async Task TimelineSummary_ShowsTheAstronomicalNightFromEveningDuskToMorningDawn()
    {
        using var ctx = new BunitContext();
        Register(ctx, new List<ScheduledTargetDto>());
        var observatory = new ObservatoryDto { Id = ObservatoryId, Name = "Greenwich test site", Latitude = 50, Longitude = 0, Elevation = 100, Timezone = "UTC" };
        var night = new DateTime(2024, 1, 10);
        // The app's planning night, loaded as the session holds it.
        var sessionData = ctx.Services.GetRequiredService<SessionData>();
        sessionData.SelectedObservatory = observatory;
        // The astronomy service from DI computes dusk and dawn for the site and date; stored in
        // SessionData, it plays the app's current planning night.
        sessionData.CurrentAstronomicalData = await ctx.Services.GetRequiredService<Shared.Services.Astronomy.Interfaces.IAstronomyService>()
            .GetAstronomicalDataAsync(observatory, night);
        var dark = sessionData.CurrentAstronomicalData;

        var summary = ctx.Render<SessionTimelineSummary>(p => p
            .Add(s => s.Date, night)
            .Add(s => s.Sessions, new List<ScheduledSessionDto>()));

        // About twelve hours of dark night in January at 50° N, counted from dusk to dawn.
        Assert.True(dark.AstronomicalEnd > dark.AstronomicalBegin);
        // The expected text is the dusk-to-dawn span rounded to whole minutes by "F0", e.g. 720.4
        // → "720 min astro night".
        summary.WaitForAssertion(() => Assert.Equal((dark.AstronomicalEnd!.Value - dark.AstronomicalBegin!.Value).TotalMinutes.ToString("F0") + " min astro night",
            summary.Find(".text-indigo-600").TextContent));
    }

    /// <summary>
    /// The session data holds January, while the summary's Date is in April; the minutes shown must
    /// be April's.
    /// </summary>
    [Fact]
    public async Task TimelineSummary_ForAnotherNightThanTheSessions_ShowsTheAstronomicalNightOfItsOwnDate()
    {
        using var ctx = new BunitContext();
        Register(ctx, new List<ScheduledTargetDto>());
        var observatory = new ObservatoryDto { Id = ObservatoryId, Name = "Greenwich test site", Latitude = 50, Longitude = 0, Elevation = 100, Timezone = "UTC" };
        var astronomy = ctx.Services.GetRequiredService<Shared.Services.Astronomy.Interfaces.IAstronomyService>();
        // The app's planning night is in January; the summary is for a night in April, as when a
        // session of that day is opened in the session calendar.
        var sessionData = ctx.Services.GetRequiredService<SessionData>();
        sessionData.SelectedObservatory = observatory;
        // The planning night held in the session is 10 January, deliberately different from the
        // summary's date.
        sessionData.CurrentAstronomicalData = await astronomy.GetAstronomicalDataAsync(observatory, new DateTime(2024, 1, 10));
        var night = new DateTime(2024, 4, 20);
        // Computed with the same service so the expected minutes match the site's April night.
        var april = await astronomy.GetAstronomicalDataAsync(observatory, night);
        var aprilMinutes = (april.AstronomicalEnd!.Value - april.AstronomicalBegin!.Value).TotalMinutes.ToString("F0");

        var summary = ctx.Render<SessionTimelineSummary>(p => p
            .Add(s => s.Date, night)
            .Add(s => s.Sessions, new List<ScheduledSessionDto>
            {
                new()
                {
                    // One two-hour session, 21:00–23:00 UTC on 20 April, matching
                    // PlannedDurationMinutes 120.
                    Id = Guid.NewGuid(), ScheduledTargetId = Guid.NewGuid(), TargetName = "M 51", EffectiveFilterName = "L", SessionDate = night,
                    StartTimeUtc = new DateTime(2024, 4, 20, 21, 0, 0, DateTimeKind.Utc), EndTimeUtc = new DateTime(2024, 4, 20, 23, 0, 0, DateTimeKind.Utc),
                    PlannedDurationMinutes = 120
                }
            }));

        // The astronomical night reported is that of 20-21 April at the site, not January's.
        summary.WaitForAssertion(() => Assert.Equal(aprilMinutes + " min astro night", summary.Find(".text-indigo-600").TextContent));
    }
}
