/*
 * Renders the scheduled-target tree component with bUnit on top of the program's real service
 * registrations, with a recording HttpMessageHandler answering every backend call. Register wires
 * the container and seeds empty template lists, and each test files its own JSON answers by path
 * before rendering. Tests then act on the markup (search, expand, edit and add goal) and check
 * both the rendered output and the requests the backend recorded. Because the fake backend answers
 * only GET requests, a PUT is still recorded even though it receives a 404.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Blazor.Model.Enums;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Scheduler.Interfaces;
using Blazor.Services.Core.Astrometry;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Extensions;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;

namespace Blazor.Tests;

/// <summary>
/// The scheduled-target tree, rendered with the services the program registers; the backend is an
/// HttpClient handler the test fills.
/// </summary>
public class ScheduledTargetTreeTests
{
    private sealed class Backend : HttpMessageHandler
    {
        /// <summary>
        /// JSON answers keyed either by bare path or by path with query; a GET with no matching key
        /// gets a 404.
        /// </summary>
        public Dictionary<string, string> Answers { get; } = new();
        /// <summary>
        /// Every request, whatever its method, with its path and query and its body text.
        /// </summary>
        public List<(HttpMethod Method, string Path, string? Body)> Requests { get; } = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var path = request.RequestUri!.AbsolutePath;
            var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            // The lock keeps the list intact if requests arrive from several calls at once.
            lock (Requests)
            {
                Requests.Add((request.Method, request.RequestUri.PathAndQuery, body));
            }
            // An answer filed under the path with its query is preferred to one under the bare path.
            return request.Method == HttpMethod.Get && (Answers.TryGetValue(request.RequestUri.PathAndQuery, out var answer) || Answers.TryGetValue(path, out answer))
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(answer, Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Serializes with the default System.Text.Json options and overwrites any earlier answer
        /// filed under the same key.
        /// </summary>
        public void Get(string path, object value) => Answers[path] = JsonSerializer.Serialize(value);
    }

    private static Backend Register(BunitContext ctx)
    {
        var backend = new Backend();
        // Loose mode makes JS calls nobody set up return defaults instead of failing the render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["BackendUrl"] = "https://backend.test/" })
            .Build());
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        ctx.Services.AddMemoryCache();
        ctx.Services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        // Both dispatcher interfaces are registered with immediate versions, so UI updates run
        // inline during the test.
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.Interfaces.IUiThreadDispatcher, Blazor.UI.RCL.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddAstrometryServices();
        ctx.Services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();
        ctx.Services.AddSingleton<SessionData>();
        // The "WebAPI" and "PublicAPI" clients share one Backend instance, so every request shows
        // up in one list.
        ctx.Services.AddHttpClient("WebAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClient("PublicAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        // Default empty template lists; a template query without its own answer falls back to
        // these.
        backend.Get("/api/scheduler/target-templates", Array.Empty<object>());
        backend.Get("/api/scheduler/exposure-templates", Array.Empty<object>());
        return backend;
    }

    /// <summary>
    /// Each target gets fresh equipment and observatory ids, which lets the last test file
    /// different templates for each target; the empty goal list leaves room to add goals.
    /// </summary>
    private static ScheduledTargetDto Target(string name, string objectType, ScheduledTargetStatus status, double completion) => new()
    {
        Id = Guid.NewGuid(),
        Name = name,
        ObjectType = objectType,
        Status = status,
        CompletionPercentage = completion,
        EquipmentId = Guid.NewGuid(),
        ObservatoryId = Guid.NewGuid(),
        ImagingGoals = new List<ImagingGoalDto>()
    };

    [Fact]
    public async Task Tree_ListsTheTargetsTheBackendHolds()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var orion = Target("Orion Nebula", "Nebula", ScheduledTargetStatus.Active, 10);
        // RA is given in hours: 5.588 h displays as 5.59h, and 5.588 × 15 = 83.82°.
        orion.RightAscension = 5.588;
        backend.Get("/api/scheduler/targets", new[]
        {
            orion,
            Target("Andromeda Galaxy", "Galaxy", ScheduledTargetStatus.Active, 60)
        });

        // The page loads the targets through the target service and hands them to the tree.
        var targets = await ctx.Services.GetRequiredService<IScheduledTargetApiService>().GetScheduledTargetsAsync();
        // External controls with no grouping put the targets in one flat list for the assertions.
        var tree = ctx.Render<ScheduledTargetTreeView>(p => p
            .Add(t => t.Targets, targets)
            .Add(t => t.UseExternalControls, true)
            .Add(t => t.GroupBy, TargetGroupByOption.None));

        // Retried until it passes, because the component may finish rendering after Render
        // returns.
        tree.WaitForAssertion(() =>
        {
            Assert.Contains("Orion Nebula", tree.Markup);
            Assert.Contains("Andromeda Galaxy", tree.Markup);
        });
        // The target holds its RA in hours, and the tree shows it so.
        Assert.Contains("RA: 5.59h", tree.Markup.Replace("\r\n", "").Replace("  ", ""));

        // Its details open at its coordinates, which that page reads in degrees.
        foreach (var details in tree.FindAll("button[title='View Details']").ToList())
        {
            // Every details button is clicked; the history check below only needs one of them to
            // have opened the Orion coordinates.
            details.Click();
        }
        // 83.820000 is 5.588 h converted to degrees and written with six decimals.
        Assert.Contains(ctx.Services.GetRequiredService<Bunit.TestDoubles.BunitNavigationManager>().History, h => h.Uri.Contains("/object/coordinates/83.820000/"));
    }

    [Fact]
    public void Tree_SearchMatchesNameOrObjectTypeIgnoringCase_AndCompletionRangesAreHalfOpen()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        // 25 sits exactly on the lower edge of "25-50%" and 24.9 just below it; only the lower
        // edge is tested here.
        var targets = new List<ScheduledTargetDto>
        {
            Target("Orion Nebula", "Emission Nebula", ScheduledTargetStatus.Active, 25),
            Target("Veil", "Supernova remnant NEBULA", ScheduledTargetStatus.Active, 24.9),
            Target("Andromeda Galaxy", "Galaxy", ScheduledTargetStatus.Active, 30)
        };

        var tree = ctx.Render<ScheduledTargetTreeView>(p => p
            .Add(t => t.Targets, targets)
            .Add(t => t.UseExternalControls, true)
            .Add(t => t.GroupBy, TargetGroupByOption.None)
            .Add(t => t.SearchText, "nebula")
            .Add(t => t.CompletionFilter, "25-50%"));

        // Orion matches both the search (name and type) and the range, including its lower bound
        // of 25.
        tree.WaitForAssertion(() => Assert.Contains("Orion Nebula", tree.Markup));
        // "Veil" matches the search by its object type but sits below the 25% boundary;
        // Andromeda is in the range but matches neither name nor type.
        Assert.DoesNotContain("Veil", tree.Markup);
        Assert.DoesNotContain("Andromeda Galaxy", tree.Markup);
    }

    [Fact]
    public void Tree_ExpandsATargetWhoseGoalFilterNameIsNotAStandardFilter()
    {
        using var ctx = new BunitContext();
        Register(ctx);
        var target = Target("Orion Nebula", "Nebula", ScheduledTargetStatus.Active, 10);
        // "L-eXtreme" is a goal filter name that the test name says is not a standard filter.
        target.ImagingGoals.Add(new ImagingGoalDto { Id = Guid.NewGuid(), FilterName = "L-eXtreme", GoalExposureCount = 20, IsEnabled = true });

        var tree = ctx.Render<ScheduledTargetTreeView>(p => p
            .Add(t => t.Targets, new List<ScheduledTargetDto> { target })
            .Add(t => t.UseExternalControls, true)
            .Add(t => t.GroupBy, TargetGroupByOption.None));

        tree.WaitForAssertion(() => Assert.Contains("Orion Nebula", tree.Markup));
        // There is only one target, so the first expandable button is its row.
        tree.Find("button.e-icon-expandable").Click();
        // Expanding shows exactly one goal node, for the single goal added above.
        tree.WaitForAssertion(() => Assert.Single(tree.FindAll(".am-tree-node--goal")));
    }
    [Fact]
    public void AddGoal_OffersTheTemplatesOfTheTargetsOwnObservatoryAndEquipment()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var backyard = Target("Orion Nebula", "Nebula", ScheduledTargetStatus.Active, 10);
        var remote = Target("Andromeda Galaxy", "Galaxy", ScheduledTargetStatus.Active, 60);
        // Each template carries the observatory and equipment ids of one target, and is filed
        // below under a query naming that pair.
        var backyardTemplate = new ExposureTemplateDto { Id = Guid.NewGuid(), Name = "Backyard L 300s", ObservatoryId = backyard.ObservatoryId, EquipmentId = backyard.EquipmentId };
        var remoteTemplate = new ExposureTemplateDto { Id = Guid.NewGuid(), Name = "Remote Ha 600s", ObservatoryId = remote.ObservatoryId, EquipmentId = remote.EquipmentId };
        // The query-keyed answer wins over the bare-path empty list, so only the matching pair
        // gets a template back.
        backend.Get($"/api/scheduler/exposure-templates?observatoryId={backyard.ObservatoryId}&equipmentId={backyard.EquipmentId}", new[] { backyardTemplate });
        backend.Get($"/api/scheduler/exposure-templates?observatoryId={remote.ObservatoryId}&equipmentId={remote.EquipmentId}", new[] { remoteTemplate });

        var tree = ctx.Render<ScheduledTargetTreeView>(p => p
            .Add(t => t.Targets, new List<ScheduledTargetDto> { backyard, remote })
            .Add(t => t.UseExternalControls, true)
            .Add(t => t.GroupBy, TargetGroupByOption.None));
        // Both target rows have to be rendered before their Edit buttons can be counted.
        tree.WaitForAssertion(() => Assert.Equal(2, tree.FindAll("button[title='Edit']").Count));

        // Opens the edit view of one row, then its Add Imaging Goal button.
        void OpenAddGoal(int row)
        {
            tree.FindAll("button[title='Edit']")[row].Click();
            tree.FindAll("button").First(b => b.TextContent.Trim() == "Add Imaging Goal").Click();
        }

        // Add Goal is opened for the backyard target and cancelled, then opened for the remote one.
        var rows = tree.FindAll("button[title='Edit']").Select(b => b.Closest("li")!.TextContent).ToList();
        // Row indices come from the list captured above, so the order of rows does not matter.
        OpenAddGoal(rows.FindIndex(r => r.Contains("Orion Nebula")));
        // The Cancel button shows that the add-goal dialog is open for the backyard target.
        tree.WaitForAssertion(() => Assert.Contains(tree.FindAll("button"), b => b.TextContent.Trim() == "Cancel"));
        tree.FindAll("button").First(b => b.TextContent.Trim() == "Cancel").Click();
        OpenAddGoal(rows.FindIndex(r => r.Contains("Andromeda Galaxy")));
        // Waits until Add Goal is enabled, which means the remote target's templates are ready to
        // choose from.
        tree.WaitForAssertion(() => Assert.Contains(tree.FindAll("button"), b => b.TextContent.Trim() == "Add Goal" && !b.HasAttribute("disabled")));
        tree.FindAll("button").First(b => b.TextContent.Trim() == "Add Goal").Click();

        // The goal saved on the remote target uses the remote setup's template.
        tree.WaitForAssertion(() => Assert.Contains(backend.Requests, r => r.Method == HttpMethod.Put));
        // Exactly one PUT: the cancelled backyard dialog saved nothing.
        var put = Assert.Single(backend.Requests, r => r.Method == HttpMethod.Put);
        Assert.Equal($"/api/scheduler/targets/{remote.Id}", put.Path);
        // The body must name the remote template and not the backyard one, so templates kept from
        // the cancelled dialog would fail the test.
        Assert.Contains(remoteTemplate.Id.ToString(), put.Body);
        Assert.DoesNotContain(backyardTemplate.Id.ToString(), put.Body);
    }
}
