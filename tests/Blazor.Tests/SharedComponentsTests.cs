/*
 * Renders the shared UI components against the same service registrations the app uses, with every
 * HTTP call answered by an in-memory handler so that each test controls the backend's replies and
 * can inspect what was sent. Register builds the container once per test context and returns the
 * handler; each test then sets canned JSON answers keyed by URL path, renders a component, drives
 * it through clicks, changes or JS interop results, and asserts on markup, callbacks or the
 * recorded requests. Components that load data asynchronously are checked inside WaitForAssertion,
 * because the markup only settles after the service replies.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Blazor.Model.SessionData;
using Blazor.Services.Api.AImage;
using Blazor.Services.Api.AImage.Interfaces;
using Blazor.Services.Api.AUser;
using Blazor.Services.Api.AUser.Interfaces;
using Blazor.Services.Api.Scheduler;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Dashboard;
using Blazor.UI.RCL.Components.Dialogs;
using Blazor.UI.RCL.Services;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.ATarget;

namespace Blazor.Tests;

/// <summary>
/// The shared components (inline editors, coordinate input, bug report dialog, home dashboard
/// widgets) rendered with the services registered the way the app registers them; the backend is
/// an HttpClient handler the test fills.
/// </summary>
public class SharedComponentsTests
{
    /// <summary>
    /// Stands in for the network. Answers maps an absolute path to the JSON to return, and Requests
    /// logs every call in arrival order so tests can check both what was sent and that nothing else
    /// was.
    /// </summary>
    private sealed class Backend : HttpMessageHandler
    {
        public Dictionary<string, string> Answers { get; } = new();
        public List<(HttpMethod Method, string Path, string? Body)> Requests { get; } = new();

        /// <summary>
        /// Matching uses only AbsolutePath, so query strings are ignored and any unknown path gets
        /// a bare 404 with no content. The request is logged before the answer is chosen, so failed
        /// calls are still recorded.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // GET requests carry no content, so their body is logged as null; the body is read
            // here because the request content may not be readable once the call has returned.
            var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            Requests.Add((request.Method, request.RequestUri!.AbsolutePath, body));
            return Answers.TryGetValue(request.RequestUri!.AbsolutePath, out var json)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(HttpStatusCode.NotFound);
        }
    }

    /// <summary>
    /// The registrations the components need, written as the app's AddHttpClientServices and
    /// AddLocalServices write them, with the "WebAPI" client sent to the test's backend.
    /// </summary>
    private static Backend Register(BunitContext ctx)
    {
        var backend = new Backend();
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["BackendUrl"] = "https://backend.test/", ["AppVersion"] = "2.5.0" })
            .Build();
        // Loose mode makes unplanned JS calls return default values instead of throwing, so
        // components that touch JS on render still work; calls a test depends on are set up
        // explicitly.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddSingleton<IConfiguration>(configuration);
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        ctx.Services.AddSingleton<SessionData>();
        // The factory always returns the same backend instance as the primary handler, so every
        // named client shares one Answers table and one Requests log.
        ctx.Services.AddHttpClient("WebAPI", client => client.BaseAddress = new Uri(configuration["BackendUrl"]!))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddScoped<IBugReportApiService>(sp =>
            new BugReportApiService(
                sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                sp.GetRequiredService<ILogger<BugReportApiService>>()));
        ctx.Services.AddScoped<IAstroImageApiService>(sp =>
            new AstroImageApiService(
                sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                sp.GetRequiredService<ILogger<AstroImageApiService>>()));
        ctx.Services.AddScoped<IScheduledTargetApiService>(sp =>
            new ScheduledTargetApiService(
                sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                sp.GetRequiredService<ILogger<ScheduledTargetApiService>>()));
        ctx.Services.AddScoped<IScheduledSessionApiService>(sp =>
            new ScheduledSessionApiService(
                sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                sp.GetRequiredService<ILogger<ScheduledSessionApiService>>()));
        ctx.Services.AddScoped<IClipboardService, BrowserClipboardService>();
        return backend;
    }

    /// <summary>
    /// Each call makes new Guids, so a test must keep the returned list and compare against its ids
    /// rather than calling this again.
    /// </summary>
    private static List<TargetListDto> TwoLists() =>
    [
        new TargetListDto { Id = Guid.NewGuid(), Name = "Winter galaxies" },
        new TargetListDto { Id = Guid.NewGuid(), Name = "Summer nebulae" }
    ];

    [Fact]
    public void InlineTargetListEditor_SavesTheChosenListThroughItsCallback()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        var lists = TwoLists();
        Guid? saved = null;
        var cut = ctx.Render<InlineEditableTargetList>(p => p
            .Add(x => x.TargetListId, lists[0].Id)
            .Add(x => x.AvailableLists, lists)
            .Add(x => x.OnSave, (Guid id) => saved = id));

        // Clicking the read-only display switches the editor into edit mode; the dropdown and the
        // Save button only exist after this.
        cut.Find("div.cursor-pointer").Click();
        cut.Find("div.e-ddl > button").Click();
        // Single throws unless exactly one option carries that text, so a duplicated or missing
        // entry fails here rather than at the assertion.
        cut.FindAll("li[role=option]").Single(li => li.TextContent == "Summer nebulae").Click();
        cut.Find("button[aria-label=Save]").Click();

        Assert.Equal(lists[1].Id, saved);
        // The Save button being gone shows the editor left edit mode after a successful save.
        Assert.Empty(cut.FindAll("button[aria-label=Save]"));
    }

    [Fact]
    public void InlineTargetListEditor_RefusesToSaveWithoutAList()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        var saves = 0;
        var cut = ctx.Render<InlineEditableTargetList>(p => p
            .Add(x => x.TargetListId, Guid.Empty)
            .Add(x => x.AvailableLists, TwoLists())
            .Add(x => x.OnSave, (Guid _) => saves++));

        // Guid.Empty stands for no list chosen, and Save is pressed without opening the dropdown.
        cut.Find("div.cursor-pointer").Click();
        cut.Find("button[aria-label=Save]").Click();

        Assert.Equal(0, saves);
        // The Save button still being present shows the editor stayed in edit mode after the
        // refused save.
        Assert.NotEmpty(cut.FindAll("button[aria-label=Save]"));
    }

    /// <summary>
    /// Renders MaskedEditableCoordinates by its name, so this file builds while the component still
    /// waits in the project's "not yet compiling" group; the tests then fail on the missing type.
    /// </summary>
    private static IRenderedComponent<DynamicComponent> RenderCoordinateInput(BunitContext ctx, double ra, double dec, Action<(double ra, double dec)> onChanged)
    {
        var type = typeof(InlineEditableTargetList).Assembly.GetType("Blazor.UI.RCL.Components.Common.MaskedEditableCoordinates");
        Assert.NotNull(type);
        return ctx.Render<DynamicComponent>(p => p
            .Add(x => x.Type, type!)
            .Add(x => x.Parameters, new Dictionary<string, object?>
            {
                ["RA"] = ra,
                ["Dec"] = dec,
                ["OnCoordinatesChanged"] = EventCallback.Factory.Create<(double ra, double dec)>(new object(), onChanged)
            }));
    }

    [Fact]
    public void CoordinateInput_ParsesPastedRaAndDec()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        var changes = new List<(double ra, double dec)>();
        var cut = RenderCoordinateInput(ctx, 0.0, 0.0, c => changes.Add(c));

        // The trailing newline checks that pasted text is trimmed before parsing.
        ctx.JSInterop.Setup<string>("navigator.clipboard.readText").SetResult("05:35:17.3\n");
        cut.FindAll("div.font-mono")[0].TriggerEvent("onpaste", new Microsoft.AspNetCore.Components.Web.ClipboardEventArgs());
        // The same identifier is set up again with the Dec text, so the second paste reads the new
        // value.
        ctx.JSInterop.Setup<string>("navigator.clipboard.readText").SetResult("-05:23:28");
        cut.FindAll("div.font-mono")[1].TriggerEvent("onpaste", new Microsoft.AspNetCore.Components.Web.ClipboardEventArgs());

        Assert.Equal(2, changes.Count);
        // 05:35:17.3 gives 5 + 0.583333 + 0.004806 = 5.588139 hours, compared to four decimal
        // places; Dec stays at its starting 0.
        Assert.Equal(5 + 35 / 60.0 + 17.3 / 3600.0, changes[0].ra, 4);
        Assert.Equal(0.0, changes[0].dec, 6);
        // The second change carries the RA parsed earlier, showing the component keeps the first
        // paste's value when only Dec changes.
        Assert.Equal(5 + 35 / 60.0 + 17.3 / 3600.0, changes[1].ra, 4);
        // -05:23:28 gives -(5 + 0.383333 + 0.007778) = -5.391111; the sign applies to the whole
        // value, not just the degrees.
        Assert.Equal(-(5 + 23 / 60.0 + 28 / 3600.0), changes[1].dec, 4);
    }

    [Fact]
    public void CoordinateInput_IgnoresAMalformedPaste()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        var changes = 0;
        var cut = RenderCoordinateInput(ctx, 5.5, 22.0, _ => changes++);
        // The markup is saved so the test can show a rejected paste leaves the displayed values
        // unchanged, not just that no callback fired.
        var before = cut.Markup;

        ctx.JSInterop.Setup<string>("navigator.clipboard.readText").SetResult("next to the moon");
        cut.FindAll("div.font-mono")[0].TriggerEvent("onpaste", new Microsoft.AspNetCore.Components.Web.ClipboardEventArgs());

        Assert.Equal(0, changes);
        Assert.Equal(before, cut.Markup);
    }

    [Fact]
    public void BugReportDialog_SendsWhatWasTyped()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        // Any JSON body makes the POST return 200; without this entry the backend answers 404.
        backend.Answers["/api/bug-reports"] = "{}";
        var cut = ctx.Render<BugReportDialog>(p => p.Add(x => x.IsVisible, true));

        cut.Find("input").Change("Scheduler skips a target");
        cut.FindAll("textarea")[0].Change("1. Pause 2. Resume");
        cut.FindAll("textarea")[1].Change("Next target starts");
        cut.FindAll("textarea")[2].Change("Target is skipped");
        cut.FindAll("textarea")[3].Change("Happens every night");
        // Single ensures there is exactly one button with that text, so the click cannot hit the
        // wrong one.
        cut.FindAll("button").Single(b => b.TextContent.Contains("Submit Report")).Click();

        // Submitting awaits the HTTP call, so the confirmation text appears only after the backend
        // answers.
        cut.WaitForAssertion(() => Assert.Contains("Bug report submitted", cut.Markup));
        var request = Assert.Single(backend.Requests);
        Assert.Equal(HttpMethod.Post, request.Method);
        using var sent = JsonDocument.Parse(request.Body!);
        // Property names are matched without regard to case, so the check holds whether the
        // serializer writes PascalCase or camelCase.
        string Field(string name) => sent.RootElement.EnumerateObject()
            .Single(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Value.GetString()!;
        Assert.Equal("Scheduler skips a target", Field("Title"));
        Assert.Equal("1. Pause 2. Resume", Field("StepsToReproduce"));
        Assert.Equal("Next target starts", Field("ExpectedBehavior"));
        Assert.Equal("Target is skipped", Field("ActualBehavior"));
        Assert.Equal("Happens every night", Field("Notes"));
        // The version comes from the AppVersion configuration entry set in Register, not from
        // anything typed into the dialog.
        Assert.Equal("2.5.0", Field("AppVersion"));
    }

    [Fact]
    public void BugReportDialog_WithoutStepsSendsNothing()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var cut = ctx.Render<BugReportDialog>(p => p.Add(x => x.IsVisible, true));

        cut.Find("input").Change("Only a title");
        cut.FindAll("button").Single(b => b.TextContent.Contains("Submit Report")).Click();

        // A title alone fails validation, and the empty request log shows the check runs before
        // any HTTP call.
        Assert.Contains("Please provide at least a title and steps to reproduce.", cut.Markup);
        Assert.Empty(backend.Requests);
    }

    [Fact]
    public void QuickStatsWidget_ShowsTheBackendsCounts()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        // Anonymous objects serialize with their camelCase property names as written. Four targets
        // in total, two with status Active, and one each Completed and Paused.
        backend.Answers["/api/scheduler/targets"] = JsonSerializer.Serialize(new[]
        {
            new { id = Guid.NewGuid(), name = "M31", status = "Active" },
            new { id = Guid.NewGuid(), name = "M42", status = "Active" },
            new { id = Guid.NewGuid(), name = "M45", status = "Completed" },
            new { id = Guid.NewGuid(), name = "M33", status = "Paused" }
        });
        // A bare number is valid JSON, so the count endpoint returns just 137.
        backend.Answers["/api/astroimage/count"] = "137";

        var cut = ctx.Render<QuickStatsWidget>();

        // The expected figures are read in document order: 4 targets, 137 images, 2 Active, and a
        // 1 that either of the single-entry statuses would produce.
        cut.WaitForAssertion(() => Assert.Equal(
            new[] { "4", "137", "2", "1" },
            cut.FindAll("div.text-2xl").Select(d => d.TextContent.Trim()).ToArray()));
    }

    [Fact]
    public void TonightsScheduleWidget_ListsTodaysSessionsFromTheBackend()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        // DateTime.Today is local time, so the path uses the local date while the start times are
        // sent as UTC.
        var today = DateTime.Today;
        // The sessions are given out of order (23:00 before 21:00), so the order check below shows
        // the widget sorts by start time.
        backend.Answers[$"/api/scheduler/sessions/date/{today:yyyy-MM-dd}"] = JsonSerializer.Serialize(new[]
        {
            new { id = Guid.NewGuid(), targetName = "Rosette Nebula", startTimeUtc = today.AddHours(23).ToUniversalTime(), plannedDurationMinutes = 90 },
            new { id = Guid.NewGuid(), targetName = "Horsehead Nebula", startTimeUtc = today.AddHours(21).ToUniversalTime(), plannedDurationMinutes = 120 }
        });

        var cut = ctx.Render<TonightsScheduleWidget>();

        cut.WaitForAssertion(() =>
        {
            var markup = cut.Markup;
            Assert.Contains("Rosette Nebula", markup);
            Assert.Contains("Horsehead Nebula", markup);
            Assert.True(markup.IndexOf("Horsehead Nebula", StringComparison.Ordinal) < markup.IndexOf("Rosette Nebula", StringComparison.Ordinal));
        });
    }

    [Fact]
    public void HomeClientOverview_ShowsTheClientsTheBackendReports()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        // Only this section needs the remote command and captured image services, so they are
        // added on top of the common registrations.
        ctx.Services.AddScoped<Blazor.Services.Api.Client.Interfaces.IRemoteCommandApiService>(sp =>
            new Blazor.Services.Api.Client.RemoteCommandApiService(
                sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                sp.GetRequiredService<ILogger<Blazor.Services.Api.Client.RemoteCommandApiService>>()));
        ctx.Services.AddScoped<ICapturedImageApiService>(sp =>
            new CapturedImageApiService(
                sp.GetRequiredService<IHttpClientFactory>().CreateClient("WebAPI"),
                sp.GetRequiredService<ILogger<CapturedImageApiService>>()));
        // ROOFTOP-PC has no client name, so its machine name is shown; Backyard rig has a name,
        // which hides LAPTOP; Garage scope is offline and is expected not to appear at all.
        backend.Answers["/api/client/commands/clients-status"] = JsonSerializer.Serialize(new object[]
        {
            new { clientLicenseId = Guid.NewGuid(), machineName = "ROOFTOP-PC", isOnline = true, isSequenceRunning = true },
            new { clientLicenseId = Guid.NewGuid(), clientName = "Backyard rig", machineName = "LAPTOP", isOnline = true, isSequenceRunning = true },
            new { clientLicenseId = Guid.NewGuid(), clientName = "Garage scope", isOnline = false, isSequenceRunning = true }
        });
        // An empty list lets the section's second call succeed, so only the client data affects
        // the markup.
        backend.Answers["/api/scheduler/captured-images/recent-goal-assigned"] = "[]";

        var cut = ctx.Render<HomeClientOverviewSection>();

        cut.WaitForAssertion(() =>
        {
            var markup = cut.Markup;
            Assert.Contains("Backyard rig", markup);
            Assert.Contains("ROOFTOP-PC", markup);
            Assert.DoesNotContain("LAPTOP", markup);
            Assert.DoesNotContain("Garage scope", markup);
            // Backyard rig comes after ROOFTOP-PC in the reply but must come first on screen, so
            // the section reorders clients rather than keeping the backend order.
            Assert.True(markup.IndexOf("Backyard rig", StringComparison.Ordinal) < markup.IndexOf("ROOFTOP-PC", StringComparison.Ordinal));
        });
    }

    [Fact]
    public async Task AsyncDatabaseLoader_AfterCancelRaisesNoCompletion()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        ctx.Services.AddScoped<Blazor.Services.Api.AsyncIndexedDbService>();
        // No result is set yet, so the JS initialization call stays pending until SetResult below;
        // the always-true matcher accepts any arguments.
        var initialization = ctx.JSInterop.Setup<bool>("asyncIndexedDb.initializeAsync", _ => true);
        var cancelled = 0;
        var completed = new List<bool>();
        var cut = ctx.Render<AsyncDatabaseLoader>(p => p
            .Add(c => c.OnCancel, () => cancelled++)
            .Add(c => c.OnComplete, result => completed.Add(result)));

        // Started on the renderer's dispatcher but not awaited, so the load is still waiting on
        // the JS call when Cancel is clicked.
        var running = cut.InvokeAsync(() => cut.Instance.InitializeDatabaseAsync());
        cut.Find("button.cancel-button").Click();
        // Completing the JS call after the cancel checks that a late result does not raise
        // OnComplete.
        initialization.SetResult(true);
        await running;

        Assert.Equal(1, cancelled);
        Assert.Empty(completed);
    }
}
