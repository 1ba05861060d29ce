/*
 * Renders the create and edit-goal dialogs, the target card and the session views in bUnit on the
 * program's registrations. A handler answers requests by method and path, using delegates that
 * receive the sent body. The handler records every request with its body. Register also fills
 * SessionData with one observatory that owns one piece of equipment, and answers the
 * exposure-template lookup with a single Ha 300 s template. Tests open dialogs through ShowAsync
 * on the renderer's dispatcher and press buttons whose text is the resource key. They then inspect
 * only the non-GET requests through Writes.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Blazor.Model.SessionData;
using Blazor.Model.ViewModel;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Core.Astrometry;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Extensions;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;

namespace Blazor.Tests;

/// <summary>
/// The scheduled-target dialogs, the imaging-goal editor and the session views, rendered with the
/// services the program registers; the backend is an HttpClient handler the test fills.
/// </summary>
public class ScheduledTargetDialogsTests
{
    private sealed class Backend : HttpMessageHandler
    {
        /// <summary>
        /// Keyed by method and path. The delegate gets the request body, or null when there is
        /// none, so an answer can echo fields that were sent.
        /// </summary>
        public Dictionary<(HttpMethod, string), Func<string?, string>> Answers { get; } = new();
        /// <summary>
        /// Every request is recorded, GETs included, with its body. Writes filters the GETs out.
        /// </summary>
        public List<(HttpMethod Method, string Path, string? Body)> Requests { get; } = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var path = request.RequestUri!.AbsolutePath;
            // A request without content is recorded with a null body, not an empty string.
            var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            lock (Requests)
            {
                Requests.Add((request.Method, path, body));
            }
            // A method and path pair with no answer gets 404 with no content.
            return Answers.TryGetValue((request.Method, path), out var answer)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(answer(body), Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// The value is serialized once, when Get is called. Later changes to the object do not
        /// reach the answer.
        /// </summary>
        public void Get(string path, object value) => Answers[(HttpMethod.Get, path)] = _ => JsonSerializer.Serialize(value);
    }

    private static readonly Guid ObservatoryId = Guid.NewGuid();
    private static readonly Guid EquipmentId = Guid.NewGuid();

    /// <summary>
    /// The only exposure template the backend knows. Goals created or edited in the tests are
    /// expected to refer to its Id.
    /// </summary>
    private static readonly ExposureTemplateDto HaTemplate = new()
    {
        Id = Guid.NewGuid(),
        Name = "Ha 300s",
        Filter = ECameraFilter.Ha,
        ExposureTimeSeconds = 300,
        IsActive = true,
        EquipmentId = EquipmentId,
        ObservatoryId = ObservatoryId
    };

    /// <summary>
    /// The registration calls of Program.AddServices, with the "WebAPI" client sent to the test's
    /// backend, and the observatory and equipment the app keeps in SessionData after sign-in.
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
        ctx.Services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.Interfaces.IUiThreadDispatcher, Blazor.UI.RCL.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddAstrometryServices();
        ctx.Services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();
        ctx.Services.AddSingleton<SessionData>();
        ctx.Services.AddHttpClient("WebAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClient("PublicAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);

        var equipment = new EquipmentDto { Id = EquipmentId, NameOfEquipment = "Refractor 80", Camera = new CameraDto(), Telescope = new TelescopeDto() };
        // SessionData is filled before any render, and because it is a singleton the dialogs read
        // this observatory and equipment.
        var sessionData = ctx.Services.GetRequiredService<SessionData>();
        sessionData.Equipments = new List<EquipmentDto> { equipment };
        // The observatory lists the same equipment instance as assigned, with a UTC timezone.
        sessionData.Observatories = new List<ObservatoryDto>
        {
            new() { Id = ObservatoryId, Name = "Backyard", Latitude = 48, Longitude = 11, Timezone = "UTC", AssignedEquipment = new List<EquipmentDto> { equipment } }
        };

        // No client licenses are answered, while the template lookups return the Ha template and
        // empty lists.
        backend.Get("/api/ClientLicense", Array.Empty<object>());
        backend.Get("/api/scheduler/exposure-templates", new[] { HaTemplate });
        backend.Get($"/api/ImagingGoalTemplate/by-equipment/{EquipmentId}", Array.Empty<object>());
        backend.Get("/api/scheduler/target-templates", Array.Empty<object>());
        return backend;
    }

    /// <summary>
    /// Keeps only non-GET requests. The query is lazy, so it reflects the requests recorded by the
    /// time it is enumerated.
    /// </summary>
    private static IEnumerable<(HttpMethod Method, string Path, string? Body)> Writes(Backend backend) =>
        backend.Requests.Where(r => r.Method != HttpMethod.Get);

    [Fact]
    public async Task CreateDialog_SendsTheNewTargetWithItsGoalToTheBackend()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var createdId = Guid.NewGuid();
        // Echoes the sent name with a fixed id, so the test can tell that the callback received
        // the backend's answer.
        backend.Answers[(HttpMethod.Post, "/api/scheduler/targets")] = body =>
        {
            var sent = JsonSerializer.Deserialize<JsonElement>(body!);
            return JsonSerializer.Serialize(new ScheduledTargetDto { Id = createdId, Name = sent.GetProperty("name").GetString() });
        };
        var created = new List<ScheduledTargetDto>();
        var dialog = ctx.Render<CreateScheduledTargetDialog>(p => p
            .Add(d => d.OnTargetCreated, (ScheduledTargetDto t) => created.Add(t)));

        // Opens the dialog pre-filled from a search result, for the given observatory and
        // equipment.
        await dialog.InvokeAsync(() => dialog.Instance.ShowAsync(
            new TargetSearchResult { Name = "M 42", ObjectType = "Nebula", RightAscension = 5.588, Declination = -5.39, PA = 12, Priority = 3 },
            ObservatoryId, EquipmentId));
        // Waits until AddGoal is present and not disabled before clicking it.
        dialog.WaitForAssertion(() => Assert.Contains(dialog.FindAll("button"), b => b.TextContent.Contains("AddGoal") && !b.HasAttribute("disabled")));
        dialog.FindAll("button").First(b => b.TextContent.Contains("AddGoal")).Click();
        dialog.FindAll("button").First(b => b.TextContent.Contains("AddToScheduler")).Click();

        dialog.WaitForAssertion(() => Assert.Single(created));
        Assert.Equal(createdId, created[0].Id);
        // Exactly one write, the POST of the new target with its single goal.
        var post = Assert.Single(Writes(backend));
        Assert.Equal("/api/scheduler/targets", post.Path);
        var sent = JsonSerializer.Deserialize<JsonElement>(post.Body!);
        Assert.Equal("M 42", sent.GetProperty("name").GetString());
        Assert.Equal(EquipmentId, sent.GetProperty("equipmentId").GetGuid());
        Assert.Equal(ObservatoryId, sent.GetProperty("observatoryId").GetGuid());
        var goal = Assert.Single(sent.GetProperty("imagingGoals").EnumerateArray());
        Assert.Equal(HaTemplate.Id, goal.GetProperty("exposureTemplateId").GetGuid());
    }

    [Fact]
    public async Task CreateDialog_WithoutANameOrGoal_NamesWhatIsMissingAndSendsNothing()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var dialog = ctx.Render<CreateScheduledTargetDialog>();

        // The overload without a search result leaves the name empty, and no goal is added.
        await dialog.InvokeAsync(() => dialog.Instance.ShowAsync(ObservatoryId, EquipmentId));
        dialog.WaitForAssertion(() => Assert.Contains(dialog.FindAll("button"), b => b.TextContent.Contains("AddToScheduler")));
        dialog.FindAll("button").First(b => b.TextContent.Contains("AddToScheduler")).Click();

        // The validation texts are resource keys: a general one, then one each for the name and
        // the goals.
        dialog.WaitForAssertion(() => Assert.Contains("PleaseFillInAllRequiredFields", dialog.Markup));
        Assert.Contains("TargetName", dialog.Markup);
        Assert.Contains("AtLeastOneImagingGoal", dialog.Markup);
        Assert.Empty(Writes(backend));
    }

    /// <summary>
    /// Builds one goal per count, all on the Ha template. Two counts therefore give two goals with
    /// the same filter and exposure.
    /// </summary>
    private static ScheduledTargetDto TargetWithGoals(params int[] goalCounts) => new()
    {
        Id = Guid.NewGuid(),
        Name = "M 31",
        ObjectType = "Galaxy",
        RightAscension = 0.712,
        Declination = 41.27,
        PA = 35,
        Priority = 2,
        RepeatCount = 1,
        Status = Shared.Model.Enums.ScheduledTargetStatus.Active,
        ObservatoryId = ObservatoryId,
        EquipmentId = EquipmentId,
        ImagingGoals = goalCounts.Select(count => new ImagingGoalDto
        {
            Id = Guid.NewGuid(),
            ExposureTemplateId = HaTemplate.Id,
            ExposureTemplate = HaTemplate,
            GoalExposureCount = count,
            IsEnabled = true
        }).ToList()
    };

    [Fact]
    public async Task EditGoalsDialog_SavesTheChangedExposureCount()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var target = TargetWithGoals(20);
        // The PUT answer returns the target unchanged. The test checks what was sent, not what
        // came back.
        backend.Answers[(HttpMethod.Put, $"/api/scheduler/targets/{target.Id}")] = _ => JsonSerializer.Serialize(target);
        var updated = new List<ScheduledTargetDto>();
        var dialog = ctx.Render<EditImagingGoalsDialog>(p => p
            .Add(d => d.OnGoalsUpdated, (ScheduledTargetDto t) => updated.Add(t)));

        await dialog.InvokeAsync(() => dialog.Instance.ShowAsync(target));
        dialog.WaitForAssertion(() => Assert.Contains(dialog.FindAll("input"), i => i.GetAttribute("value") == "20"));
        // Finds the count input by its current value 20 and sets it to 45.
        dialog.FindAll("input").First(i => i.GetAttribute("value") == "20").Change("45");
        dialog.FindAll("button").First(b => b.TextContent.Contains("SaveChanges")).Click();

        dialog.WaitForAssertion(() => Assert.Single(updated));
        var put = Assert.Single(Writes(backend));
        Assert.Equal(HttpMethod.Put, put.Method);
        var sent = JsonSerializer.Deserialize<JsonElement>(put.Body!);
        var goal = Assert.Single(sent.GetProperty("imagingGoals").EnumerateArray());
        // The goal keeps its id and template, and only the count changes.
        Assert.Equal(45, goal.GetProperty("goalExposureCount").GetInt32());
        Assert.Equal(target.ImagingGoals[0].Id, goal.GetProperty("id").GetGuid());
        Assert.Equal(HaTemplate.Id, goal.GetProperty("exposureTemplateId").GetGuid());
    }

    [Fact]
    public async Task EditGoalsDialog_WithTwoGoalsOfTheSameFilterAndExposure_ShowsTheMessageAndSendsNothing()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var dialog = ctx.Render<EditImagingGoalsDialog>();

        // Counts 20 and 30 give two Ha 300 s goals, which the dialog rejects as duplicates before
        // sending anything.
        await dialog.InvokeAsync(() => dialog.Instance.ShowAsync(TargetWithGoals(20, 30)));
        dialog.WaitForAssertion(() => Assert.Contains(dialog.FindAll("button"), b => b.TextContent.Contains("SaveChanges")));
        dialog.FindAll("button").First(b => b.TextContent.Contains("SaveChanges")).Click();

        dialog.WaitForAssertion(() => Assert.Contains("Duplicate imaging goals detected", dialog.Markup));
        Assert.Empty(Writes(backend));
    }

    [Fact]
    public async Task TargetCard_StatusPickedOnTheCardIsSavedAndReported()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var target = TargetWithGoals(20);
        // Parses the sent status name back into the enum, so the returned target carries the
        // status the card sent.
        backend.Answers[(HttpMethod.Put, $"/api/scheduler/targets/{target.Id}")] = body =>
        {
            var sent = JsonSerializer.Deserialize<JsonElement>(body!);
            return JsonSerializer.Serialize(new ScheduledTargetDto
            {
                Id = target.Id,
                Name = target.Name,
                Status = Enum.Parse<Shared.Model.Enums.ScheduledTargetStatus>(sent.GetProperty("status").GetString()!)
            });
        };
        var updated = new List<ScheduledTargetDto>();
        var card = ctx.Render<ScheduledTargetCard>(p => p
            .Add(c => c.Target, target)
            .Add(c => c.CompactMode, true)
            .Add(c => c.OnTargetUpdated, (ScheduledTargetDto t) => updated.Add(t)));

        var statusEditor = card.FindComponent<Blazor.UI.RCL.Components.Common.InlineEditableEnum<Shared.Model.Enums.ScheduledTargetStatus>>();
        // Calls the status editor's OnSave directly with Paused instead of going through the
        // dropdown.
        await card.InvokeAsync(() => statusEditor.Instance.OnSave.InvokeAsync(Shared.Model.Enums.ScheduledTargetStatus.Paused));

        card.WaitForAssertion(() => Assert.Single(updated));
        Assert.Equal(Shared.Model.Enums.ScheduledTargetStatus.Paused, updated[0].Status);
        var put = Assert.Single(Writes(backend));
        Assert.Equal($"/api/scheduler/targets/{target.Id}", put.Path);
        // The body carries the status as its name, "Paused", not as a number.
        Assert.Equal("Paused", JsonSerializer.Deserialize<JsonElement>(put.Body!).GetProperty("status").GetString());
    }

    [Fact]
    public async Task SessionViews_ShowTheSessionsReadFromTheBackend_AndOpenTheDayOfAClickedOne()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        // The night is today's local date, and start and end are converted to UTC from local 21:00
        // and 23:00.
        var night = DateTime.Today;
        var targetId = Guid.NewGuid();
        backend.Get("/api/scheduler/sessions", new[]
        {
            new ScheduledSessionDto
            {
                Id = Guid.NewGuid(), ScheduledTargetId = targetId, TargetName = "NGC 7000", EffectiveFilterName = "Ha",
                SessionDate = night, StartTimeUtc = night.AddHours(21).ToUniversalTime(), EndTimeUtc = night.AddHours(23).ToUniversalTime(),
                PlannedDurationMinutes = 120, Status = "Planned"
            }
        });
        // Reads the sessions through the app's API service, so the view gets them as the service
        // returns them. The date window does not affect the handler, which ignores the query.
        var sessions = await ctx.Services.GetRequiredService<IScheduledSessionApiService>()
            .GetSessionsAsync(night.AddDays(-1), night.AddDays(1));
        var selected = new List<ScheduledSessionDto>();

        var view = ctx.Render<SessionScheduleView>(p => p
            .Add(v => v.AllSessions, sessions)
            .Add(v => v.OnSessionSelected, (ScheduledSessionDto s) => selected.Add(s)));

        var appointment = view.Find(".e-appointment");
        Assert.Contains("NGC 7000 - Ha", appointment.TextContent);
        // The inline style of the appointment carries the colour value expected for this session.
        Assert.Contains("#8B0000", appointment.GetAttribute("style"));
        appointment.Click();

        // Clicking opens the day view: its heading key appears, the calendar element is gone, and
        // a SessionItem shows the clicked session.
        view.WaitForAssertion(() => Assert.Contains("SessionsFor", view.Markup));
        Assert.Equal(targetId, Assert.Single(selected).ScheduledTargetId);
        Assert.Empty(view.FindAll(".e-schedule"));
        var item = view.FindComponent<SessionItem>();
        Assert.Equal("NGC 7000", item.Instance.Session.TargetName);
    }
}
