/*
 * Renders the scheduler's captured-images dialog and its grid view under bUnit with the
 * application's own service registrations, and answers every HTTP call from one in-memory handler.
 * Each test creates a fresh context, calls Register to point both named HttpClients at that
 * handler, then sets Answer to a lambda that matches method and path and returns a status and JSON
 * body; null means 404. Tests that open the grading or grid view also call AddAuth after Register,
 * so AddAuth's IConfiguration is the one resolved. Assertions wait on rendered markup because the
 * components load their data after the first render.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Extensions;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.DTO.Scheduler;

namespace Blazor.Tests;

/// <summary>
/// The scheduler's captured-images dialog rendered with the app's own registrations; the backend
/// is an HttpClient handler the test fills.
/// </summary>
public sealed class CapturedImagesTests
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading; the same options
    /// serialize every answer and deserialize the posted regrade body, so both sides agree on the
    /// names.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Primary handler for both named clients, so no request leaves the process; one instance is
    /// shared by every client the context creates, and whatever Answer holds at request time
    /// decides the reply.
    /// </summary>
    private sealed class Backend : HttpMessageHandler
    {
        /// <summary>
        /// Defaults to null for every request, which SendAsync turns into a 404, so a test only
        /// lists the paths that should succeed and everything else fails.
        /// </summary>
        public Func<HttpRequestMessage, (HttpStatusCode, string)?> Answer { get; set; } = _ => null;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Answer runs synchronously for each request. A tuple becomes that status with a UTF-8
            // application/json body; null becomes a 404 with no content.
            var answer = Answer(request);
            return Task.FromResult(answer is { } a
                ? new HttpResponseMessage(a.Item1) { Content = new StringContent(a.Item2, Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(HttpStatusCode.NotFound));
        }
    }

    /// <summary>
    /// Wires the app's HTTP and local services over two named clients that share one base address
    /// and the handler created here. It returns the handler so the test can set Answer after the
    /// context exists but before rendering. Loose JS interop makes unplanned JS calls return
    /// default values instead of failing the render.
    /// </summary>
    private static Backend Register(BunitContext ctx)
    {
        var backend = new Backend();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // Empty configuration, so services that ask for IConfiguration resolve it and find no
        // settings; AddAuth registers a populated one later.
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        // ConfigurePrimaryHttpMessageHandler hands back the same backend instance for both names.
        // An Answer set after registration therefore applies to every client the components
        // create.
        ctx.Services.AddHttpClient("WebAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClient("PublicAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        // The application's own registration extensions, so the components resolve the same
        // services they use in the app, over the test transport.
        ctx.Services.AddHttpClientServices();
        ctx.Services.AddLocalServices();
        // Every render runs as a signed-in user named "observer".
        ctx.AddAuthorization().SetAuthorized("observer");
        return backend;
    }

    /// <summary>The sign-in services the grid view asks for, as the desktop app registers them.</summary>
    private static void AddAuth(BunitContext ctx)
    {
        // Registered after Register's empty configuration, so this one is resolved when a single
        // IConfiguration is requested. It gives the desktop sign-in setup a client id and an
        // authority.
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Keycloak:ClientId"] = "desktop-client",
            ["Keycloak:Authority"] = "https://auth.test/realms/test",
        }).Build());
        // Reuses the desktop sign-in registrations defined with the deep-sky object detail tests,
        // so both test classes render against the same auth setup.
        DeepSkyObjectDetailTests.AddDesktopAuth(ctx.Services);
    }

    /// <summary>
    /// Uses the shared Web options, so answer bodies carry camelCase names.
    /// </summary>
    private static string Serialize<T>(T value) => JsonSerializer.Serialize(value, Json);

    /// <summary>
    /// Matches GET only and compares AbsolutePath, which excludes the query string. A GET with
    /// query parameters still matches; a POST to the same path does not.
    /// </summary>
    private static bool Is(HttpRequestMessage request, string path)
        => request.Method == HttpMethod.Get && request.RequestUri!.AbsolutePath == path;

    /// <summary>
    /// Loads the target, the full capture list, the summary and the micro thumbnails, then checks
    /// the image count line and the totals card.
    /// </summary>
    [Fact]
    public async Task The_dialog_lists_the_target_captures_the_backend_holds()
    {
        var targetId = Guid.NewGuid();
        // This capture and the next share target, filter and 600 s exposure and differ only in
        // acceptance and capture time. That gives exactly one accepted and one rejected frame and
        // 1200 s in total.
        var accepted = new CapturedImageDto
        {
            Id = Guid.NewGuid(), ScheduledTargetId = targetId, FileName = "NGC7000_Ha_0001.fits", Filter = "Ha",
            ExposureTimeSeconds = 600, IsAccepted = true, CapturedAt = new DateTime(2026, 7, 1, 23, 0, 0, DateTimeKind.Utc)
        };
        var rejected = new CapturedImageDto
        {
            Id = Guid.NewGuid(), ScheduledTargetId = targetId, FileName = "NGC7000_Ha_0002.fits", Filter = "Ha",
            ExposureTimeSeconds = 600, IsAccepted = false, CapturedAt = new DateTime(2026, 7, 1, 23, 10, 0, DateTimeKind.Utc)
        };

        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        backend.Answer = request =>
        {
            // Each branch answers one GET the dialog makes on load; the order does not matter
            // because the paths are distinct.
            if (Is(request, $"/api/scheduler/targets/{targetId}"))
                return (HttpStatusCode.OK, Serialize(new ScheduledTargetDto { Id = targetId, Name = "North America" }));
            if (Is(request, $"/api/scheduler/captured-images/target/{targetId}/all"))
                return (HttpStatusCode.OK, Serialize(new[] { accepted, rejected }));
            // An empty summary DTO. If the card read its figures from here they would be zero, so
            // the 20m, 1 and 1 below show they come from the two listed captures.
            if (Is(request, $"/api/scheduler/captured-images/target/{targetId}/summary"))
                return (HttpStatusCode.OK, Serialize(new CapturedImageSummaryDto()));
            // An empty JSON object: the call succeeds but supplies no thumbnails.
            if (Is(request, $"/api/scheduler/captured-images/target/{targetId}/micro-thumbnails"))
                return (HttpStatusCode.OK, "{}");
            // Any other request falls through to a 404.
            return null;
        };

        // Rendered with IsVisible already true and a TargetId set, so the dialog starts loading
        // right after the first render.
        var dialog = ctx.Render<CapturedImagesDialog>(p => p
            .Add(d => d.IsVisible, true)
            .Add(d => d.TargetId, targetId)
            .Add(d => d.TargetName, "North America")
            .Add(d => d.ObservatoryTimezone, "UTC"));

        // Polls for up to ten seconds because the loads finish asynchronously. "2 of 2 images"
        // shows both captures were listed and counted.
        dialog.WaitForAssertion(() => Assert.Contains("2 of 2 images", dialog.Markup), TimeSpan.FromSeconds(10));
        // The summary counts accepted and rejected frames of the loaded list; 2 x 600 s is 20 minutes.
        var summary = dialog.Find(".scheduler-captured-images-card .grid").TextContent;
        // 2 x 600 s = 1200 s, shown as 20m.
        Assert.Contains("20m", summary);
        // The green cell holds the accepted count and the red cell the rejected count; each is 1
        // for the two captures above.
        Assert.Equal("1", dialog.Find(".scheduler-captured-images-card .grid .text-green-600").TextContent.Trim());
        Assert.Equal("1", dialog.Find(".scheduler-captured-images-card .grid .text-red-600").TextContent.Trim());
    }

    /// <summary>
    /// Opens the Grading view, presses Regrade All Captures, and checks that the POST carried the
    /// open target's id and that the confirmation appears.
    /// </summary>
    [Fact]
    public async Task The_grading_view_regrades_the_open_target()
    {
        var targetId = Guid.NewGuid();
        // Set from inside the handler, so the test can inspect what the dialog posted after the
        // click.
        RegradeCapturedImagesRequestDto? sent = null;
        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        AddAuth(ctx);
        backend.Answer = request =>
        {
            // The regrade POST is matched by method and path directly because Is only accepts GET.
            if (request.Method == HttpMethod.Post && request.RequestUri!.AbsolutePath == "/api/scheduler/captured-images/regrade")
            {
                // Read with .Result because Answer is a synchronous delegate; the body is parsed
                // with the same Web options used for answers.
                sent = JsonSerializer.Deserialize<RegradeCapturedImagesRequestDto>(request.Content!.ReadAsStringAsync().Result, Json);
                // Processed and Updated are strings in this DTO; both say 2.
                return (HttpStatusCode.OK, Serialize(new RegradeCapturedImagesResultDto { Processed = "2", Updated = "2" }));
            }

            if (Is(request, $"/api/scheduler/captured-images/target/{targetId}/all"))
                return (HttpStatusCode.OK, Serialize(new[] { new CapturedImageDto { Id = Guid.NewGuid(), ScheduledTargetId = targetId, FileName = "NGC7000_Ha_0001.fits" } }));
            // Only the target lookup remains; every other request gets null and so a 404.
            return Is(request, $"/api/scheduler/targets/{targetId}") ? (HttpStatusCode.OK, Serialize(new ScheduledTargetDto { Id = targetId, Name = "North America" })) : null;
        };

        var dialog = ctx.Render<CapturedImagesDialog>(p => p.Add(d => d.IsVisible, true).Add(d => d.TargetId, targetId).Add(d => d.TargetName, "North America"));
        // Labels are clicked in order. Each click waits until a button with that exact trimmed
        // text exists, because the regrade button appears only after the Grading view has
        // rendered.
        foreach (var label in new[] { "Grading", "Regrade All Captures" })
        {
            dialog.WaitForState(() => dialog.FindAll("button").Any(b => b.TextContent.Trim() == label));
            dialog.FindAll("button").First(b => b.TextContent.Trim() == label).Click();
        }

        // Waits for the confirmation, which appears only after the POST has returned.
        dialog.WaitForAssertion(() => Assert.Contains("Regraded 2 captured image(s) for this target.", dialog.Markup));
        // sent is set only when the POST reached the handler; if it never did, the null-forgiving
        // access throws instead of passing.
        Assert.Equal(targetId, sent!.TargetId);
    }

    /// <summary>
    /// Answers only the criteria-set list, the captures and the target. The "Strict" option can
    /// therefore only come from GET /api/imagegradingcriteriasets.
    /// </summary>
    [Fact]
    public async Task The_grading_view_offers_the_criteria_sets_the_settings_page_keeps()
    {
        var targetId = Guid.NewGuid();
        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        AddAuth(ctx);
        backend.Answer = request =>
        {
            if (Is(request, "/api/imagegradingcriteriasets"))
                return (HttpStatusCode.OK, Serialize(new[] { new Shared.Model.DTO.Settings.ImageGradingCriteriaSetDto { Id = Guid.NewGuid(), Name = "Strict" } }));
            if (Is(request, $"/api/scheduler/captured-images/target/{targetId}/all"))
                return (HttpStatusCode.OK, Serialize(new[] { new CapturedImageDto { Id = Guid.NewGuid(), ScheduledTargetId = targetId, FileName = "M42_L_0001.fits" } }));
            return Is(request, $"/api/scheduler/targets/{targetId}") ? (HttpStatusCode.OK, Serialize(new ScheduledTargetDto { Id = targetId, Name = "M 42" })) : null;
        };

        var dialog = ctx.Render<CapturedImagesDialog>(p => p.Add(d => d.IsVisible, true).Add(d => d.TargetId, targetId).Add(d => d.TargetName, "M 42"));
        dialog.WaitForState(() => dialog.FindAll("button").Any(b => b.TextContent.Trim() == "Grading"));
        dialog.FindAll("button").First(b => b.TextContent.Trim() == "Grading").Click();

        // Compares the option's whole text, so the set's name must be rendered alone as the option
        // label.
        dialog.WaitForAssertion(() => Assert.Contains(dialog.FindAll("option"), o => o.TextContent == "Strict"));
    }

    /// <summary>
    /// The target lookup fails with 500 while the captures endpoint would succeed. The dialog must
    /// leave the loading state and show the empty state without listing the capture.
    /// </summary>
    [Fact]
    public async Task A_target_the_backend_cannot_read_ends_the_load_with_the_empty_state()
    {
        var targetId = Guid.NewGuid();
        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        backend.Answer = request =>
        {
            if (Is(request, $"/api/scheduler/targets/{targetId}"))
                return (HttpStatusCode.InternalServerError, "{}");
            // The captures exist, but the load stops at the failed target lookup.
            if (Is(request, $"/api/scheduler/captured-images/target/{targetId}/all"))
                return (HttpStatusCode.OK, Serialize(new[] { new CapturedImageDto { Id = Guid.NewGuid(), FileName = "x.fits" } }));
            return null;
        };

        // No TargetName or timezone is passed; only visibility and the id.
        var dialog = ctx.Render<CapturedImagesDialog>(p => p
            .Add(d => d.IsVisible, true)
            .Add(d => d.TargetId, targetId));

        dialog.WaitForAssertion(() => Assert.Contains("No captured images for this target", dialog.Markup), TimeSpan.FromSeconds(10));
        // The loading text must be gone, so the failed lookup ended the load instead of leaving it
        // pending; the missing x.fits shows the list was never filled.
        Assert.DoesNotContain("Loading captured images", dialog.Markup);
        Assert.DoesNotContain("x.fits", dialog.Markup);
    }

    /// <summary>
    /// Renders the grid view on its own, with the sign-in services AddAuth supplies, and checks one
    /// row per capture, the order and the accepted-row class.
    /// </summary>
    [Fact]
    public async Task The_grid_view_shows_a_row_per_capture_the_backend_holds()
    {
        var targetId = Guid.NewGuid();
        var captures = new[]
        {
            new CapturedImageDto
            {
                // The two captures are ten minutes apart, one accepted and one rejected, so a
                // single render tests both the ordering and the row marking.
                Id = Guid.NewGuid(), ScheduledTargetId = targetId, FileName = "M31_L_0001.fits", Filter = "L",
                ExposureTimeSeconds = 300, IsAccepted = true, HfdPixels = 2.1, CapturedAt = new DateTime(2026, 9, 2, 22, 0, 0, DateTimeKind.Utc)
            },
            new CapturedImageDto
            {
                Id = Guid.NewGuid(), ScheduledTargetId = targetId, FileName = "M31_R_0002.fits", Filter = "R",
                ExposureTimeSeconds = 300, IsAccepted = false, HfdPixels = 4.5, CapturedAt = new DateTime(2026, 9, 2, 22, 10, 0, DateTimeKind.Utc)
            }
        };

        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        AddAuth(ctx);
        backend.Answer = request =>
        {
            // Only the list and the summary are answered; the grid does not need the target
            // lookup.
            if (Is(request, $"/api/scheduler/captured-images/target/{targetId}/all"))
                return (HttpStatusCode.OK, Serialize(captures));
            if (Is(request, $"/api/scheduler/captured-images/target/{targetId}/summary"))
                return (HttpStatusCode.OK, Serialize(new CapturedImageSummaryDto()));
            return null;
        };

        var grid = ctx.Render<CapturedImagesGridView>(p => p
            .Add(g => g.TargetId, targetId)
            .Add(g => g.ObservatoryTimezone, "UTC"));

        // Counts body rows of the grid's table. Waiting for exactly two avoids reading the rows
        // before the data is bound.
        grid.WaitForAssertion(() => Assert.Equal(2, grid.FindAll("table.e-table tbody tr").Count), TimeSpan.FromSeconds(10));
        var rows = grid.FindAll("table.e-table tbody tr");
        // Newest first.
        Assert.Contains("M31_R_0002.fits", rows[0].TextContent);
        // The later capture, at 22:10, comes first and the 22:00 one second.
        Assert.Contains("M31_L_0001.fits", rows[1].TextContent);
        // The accepted capture is marked when its row is bound; the rejected one is not.
        Assert.DoesNotContain("accepted-capture-row", rows[0].GetAttribute("class"));
        // The row class is checked on the tr element itself, so the marking is on the whole row.
        Assert.Contains("accepted-capture-row", rows[1].GetAttribute("class"));
    }
}
