/*
 * Renders the community collaboration hub, the community target detail page and the community
 * targets list under bUnit with the app's registrations, using one recording handler as the
 * backend. The handler logs each request's method, trimmed path and body, plus its path with
 * query. It then answers from explicit Routes first, then the hub object, then the Details map for
 * detail reads and comment posts, then the hub's message threads for message posts, and returns
 * 404 otherwise. Posted comments and messages are appended to the shared DTOs, so later fetches
 * include them. Tests seed Hub, Details or Routes before rendering and assert on both the recorded
 * requests and the markup.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Blazor.UI.RCL.Components.Pages.ATarget;
using Blazor.UI.RCL.Extensions;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.DTO.ATarget;

namespace Blazor.Tests;

/// <summary>
/// The community pages rendered with the app's own registrations; the backend is a handler that
/// answers from the data the test puts in and keeps what the page posts.
/// </summary>
public class CommunityTargetsTests
{
    /// <summary>
    /// Web options shared by every answer and by the deserialization of posted bodies, in the
    /// handler and in the assertions.
    /// </summary>
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// One instance serves as the primary handler for both named clients and holds all seeded data
    /// and the request log for a test.
    /// </summary>
    private sealed class Backend : HttpMessageHandler
    {
        /// <summary>
        /// Returned as-is for every GET of the hub path; tests add threads to it before rendering,
        /// and message posts change it in place.
        /// </summary>
        public CommunityTargetCollaborationHubDto Hub { get; } = new();
        /// <summary>
        /// Detail DTOs keyed by target id. One entry answers both detail paths and receives that
        /// target's posted comments.
        /// </summary>
        public Dictionary<Guid, CommunityTargetDetailDto> Details { get; } = new();
        /// <summary>
        /// Every request in arrival order: method, path without query or trailing slash, and body
        /// text or null.
        /// </summary>
        public List<(HttpMethod Method, string Path, string? Body)> Requests { get; } = new();
        /// <summary>
        /// Path with query string, kept separately because Requests drops the query; list searches
        /// are checked here.
        /// </summary>
        public List<string> Queries { get; } = new();
        /// <summary>Answers by "METHOD /path", given the request body.</summary>
        public Dictionary<string, Func<string?, object>> Routes { get; } = new();

        /// <summary>
        /// Requests are logged before any matching. Unmatched requests and routes that throw are
        /// therefore still recorded and can be asserted on.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Removing a trailing slash lets "x/" and "x" hit the same route key and detail path.
            var path = request.RequestUri!.AbsolutePath.TrimEnd('/');
            // The body is read once here and handed to routes and deserializers; it is null when
            // the request has no content.
            var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            Requests.Add((request.Method, path, body));
            Queries.Add(request.RequestUri.PathAndQuery);

            // Routes take precedence over every built-in answer, so a test can replace a detail
            // path or add endpoints the defaults lack. A route that throws fails the request with
            // that exception.
            if (Routes.TryGetValue($"{request.Method} {path}", out var route))
            {
                return Json(route(body));
            }

            // Any GET of the hub path returns the same Hub object, including threads and messages
            // added by earlier posts.
            if (request.Method == HttpMethod.Get && path == "/api/communitytarget/collaboration/hub")
            {
                return Json(Hub);
            }

            // Each seeded target id is checked in turn. Both the core and the full detail path
            // return the same DTO.
            foreach (var (id, detail) in Details)
            {
                if (request.Method == HttpMethod.Get
                    && (path == $"/api/communitytarget/public/{id}/detail-core" || path == $"/api/communitytarget/public/{id}/detail"))
                {
                    return Json(detail);
                }

                // A comment post with a body is appended to that target's detail as a new comment
                // by "me" and echoed back. The page gets the created comment, and a later detail
                // fetch includes it; a post without a body gets a 404.
                if (request.Method == HttpMethod.Post && path == $"/api/communitytarget/{id}/comments" && body != null)
                {
                    var posted = JsonSerializer.Deserialize<CommunityTargetCommentUpsertDto>(body, Web)!;
                    var comment = new CommunityTargetCommentDto { Id = Guid.NewGuid(), CommunityTargetId = id, UserName = "me", Body = posted.Body, CreatedAt = DateTime.UtcNow };
                    detail.Comments.Add(comment);
                    return Json(comment);
                }
            }

            // Message posts are matched against the seeded threads' ids; a post to an unknown
            // thread id gets a 404.
            foreach (var thread in Hub.DirectMessageThreads)
            {
                if (request.Method == HttpMethod.Post && path == $"/api/communitytarget/messages/threads/{thread.Id}/messages" && body != null)
                {
                    var sent = JsonSerializer.Deserialize<CommunityDirectMessageSendDto>(body, Web)!;
                    var message = new CommunityDirectMessageDto
                    {
                        Id = Guid.NewGuid(),
                        ThreadId = thread.Id,
                        SenderUserName = "me",
                        Body = sent.Body,
                        CreatedAt = DateTime.UtcNow
                    };
                    // Appending the message and setting the preview on the shared hub object means
                    // the next hub fetch reflects the reply.
                    thread.Messages.Add(message);
                    thread.LastMessagePreview = sent.Body;
                    return Json(message);
                }
            }

            // Anything unmatched gets a 404 with no content, for example a target id that was
            // never seeded.
            return new HttpResponseMessage(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Serializes with the Web options into a 200 response with a UTF-8 JSON body.
        /// </summary>
        private static HttpResponseMessage Json<T>(T value) =>
            new(HttpStatusCode.OK) { Content = new StringContent(JsonSerializer.Serialize(value, Web), Encoding.UTF8, "application/json") };
    }

    /// <summary>
    /// Both named clients share the one handler created here, which is returned so the test can
    /// seed Hub, Details or Routes before rendering. It also registers ImmediateUiThreadDispatcher
    /// for IUiThreadDispatcher and adds the validation and misc service groups.
    /// </summary>
    private static Backend Register(BunitContext ctx)
    {
        var backend = new Backend();
        // Loose mode makes unplanned JS interop calls return default values instead of failing the
        // render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        // Both client names resolve to the same base address and handler, so whichever client a
        // service uses, the request reaches this backend.
        ctx.Services.AddHttpClient("WebAPI", c => c.BaseAddress = new Uri("http://api.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClient("PublicAPI", c => c.BaseAddress = new Uri("http://api.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        // The application's own registration extensions, chained, so the pages get the services
        // they use in the app.
        ctx.Services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();
        return backend;
    }

    /// <summary>
    /// Seeds one thread with one message, sends a reply, and checks there was exactly one POST, to
    /// that thread's messages path, carrying the typed text, and that the reply shows on the page.
    /// </summary>
    [Fact]
    public void CollaborationHub_ReplyInAPrivateChatIsPostedAndShownBack()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var threadId = Guid.NewGuid();
        backend.Hub.DirectMessageThreads.Add(new CommunityDirectMessageThreadDto
        {
            Id = threadId,
            OtherUserId = Guid.NewGuid(),
            OtherUserName = "vega",
            OtherUserDisplayName = "Vega Observer",
            CreatedAt = DateTime.UtcNow.AddDays(-1),
            LastMessageAt = DateTime.UtcNow.AddHours(-1),
            Messages =
            [
                new CommunityDirectMessageDto { Id = Guid.NewGuid(), ThreadId = threadId, SenderUserName = "vega", Body = "Clear skies tonight?", CreatedAt = DateTime.UtcNow.AddHours(-1) }
            ]
        });

        // Takes no parameters; its data comes from the GET hub path, which returns backend.Hub.
        var page = ctx.Render<CommunityCollaborationHub>();
        page.WaitForAssertion(() => Assert.Contains("Clear skies tonight?", page.Markup));

        // Input raises the textarea's input event with this text, as typing would, so the bound
        // value changes before Send is clicked.
        page.Find("textarea[placeholder='Write a message']").Input("Forecast looks good, starting at 22:00.");
        page.FindAll("button").First(b => b.TextContent.Contains("Send Message")).Click();

        page.WaitForAssertion(() =>
        {
            // Assert.Single also proves that no second POST, such as a duplicate send, was made.
            var post = Assert.Single(backend.Requests, r => r.Method == HttpMethod.Post);
            Assert.Equal($"/api/communitytarget/messages/threads/{threadId}/messages", post.Path);
            Assert.Equal("Forecast looks good, starting at 22:00.", JsonSerializer.Deserialize<CommunityDirectMessageSendDto>(post.Body!, Web)!.Body);
            Assert.Contains("Forecast looks good, starting at 22:00.", page.Markup);
        });
    }

    /// <summary>
    /// Whitespace-only text must leave Send disabled, and no POST may reach the backend.
    /// </summary>
    [Fact]
    public void CollaborationHub_BlankReplyIsNotPosted()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var threadId = Guid.NewGuid();
        backend.Hub.DirectMessageThreads.Add(new CommunityDirectMessageThreadDto
        {
            Id = threadId,
            OtherUserName = "vega",
            LastMessageAt = DateTime.UtcNow,
            Messages = [new CommunityDirectMessageDto { Id = Guid.NewGuid(), ThreadId = threadId, Body = "Hi", CreatedAt = DateTime.UtcNow }]
        });

        var page = ctx.Render<CommunityCollaborationHub>();
        page.WaitForAssertion(() => Assert.Contains("Hi", page.Markup));
        page.Find("textarea[placeholder='Write a message']").Input("   ");
        var send = page.FindAll("button").First(b => b.TextContent.Contains("Send Message"));
        Assert.True(send.HasAttribute("disabled"));

        // Checked right after input; no click was made, so any POST would have come from the page
        // itself.
        Assert.DoesNotContain(backend.Requests, r => r.Method == HttpMethod.Post);
    }

    /// <summary>
    /// Opens the Groups tab and then the create-group dialog, and checks how the cancel event
    /// modifier is rendered on the dialog element.
    /// </summary>
    [Fact]
    public void CollaborationHub_CreateGroupDialogPreventsItsCancelEvent()
    {
        using var ctx = new BunitContext();
        Register(ctx);

        var page = ctx.Render<CommunityCollaborationHub>();
        // Each click is inside WaitForAssertion, which retries until the button can be found,
        // because the tabs and the group button appear only after the hub has loaded.
        page.WaitForAssertion(() => page.FindAll("button").First(b => b.TextContent.Contains("Groups")).Click());
        page.WaitForAssertion(() => page.FindAll("button").First(b => b.TextContent.Contains("Create new group")).Click());

        var dialog = page.WaitForElement("dialog.community-group-dialog");
        // bUnit renders an applied event modifier as an attribute in the "blazor:" form.
        Assert.True(dialog.HasAttribute("blazor:oncancel:preventDefault"));
        // A literal "@oncancel:preventDefault" attribute would mean the markup carried the
        // directive text through instead of applying it.
        Assert.False(dialog.HasAttribute("@oncancel:preventDefault"));
    }

    /// <summary>
    /// Seeds a detail DTO, then checks the heading, the owner, the object identifier and the goal
    /// line "Ha: 40", built from the filter name and goal count. It also checks that the page
    /// fetched the core detail path.
    /// </summary>
    [Fact]
    public void CommunityTargetDetail_ShowsTheTargetTheBackendReturns()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var id = Guid.NewGuid();
        backend.Details[id] = new CommunityTargetDetailDto
        {
            Target = new CommunityTargetDto
            {
                Id = id,
                Name = "Heart Nebula wide field",
                OwnerDisplayName = "Vega Observer",
                DeepSkyObjectIdentifier = "IC 1805",
                Constellation = "Cassiopeia",
                RightAscension = 2.55,
                Declination = 61.45
            },
            ImagingGoals = [new CommunityTargetImagingGoalDto { Id = Guid.NewGuid(), FilterName = "Ha", GoalExposureCount = 40, ExposureTimeSeconds = 300 }]
        };

        var page = ctx.Render<CommunityTargetDetail>(p => p.Add(c => c.CommunityTargetId, id));

        page.WaitForAssertion(() =>
        {
            Assert.Contains("Heart Nebula wide field", page.Find("h1").TextContent);
            Assert.Contains("Vega Observer", page.Markup);
            Assert.Contains("IC 1805", page.Markup);
            Assert.Contains("Ha: 40", page.Markup);
        });
        // Only detail-core is required; the handler would answer the full detail path as well.
        Assert.Contains(backend.Requests, r => r.Method == HttpMethod.Get && r.Path == $"/api/communitytarget/public/{id}/detail-core");
    }

    /// <summary>
    /// Opens the discuss workspace, posts a comment containing an @-name, and checks the POST body
    /// and the mention element.
    /// </summary>
    [Fact]
    public void CommunityTargetDetail_CommentWithAMentionIsPostedAndListed()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var id = Guid.NewGuid();
        backend.Details[id] = new CommunityTargetDetailDto { Target = new CommunityTargetDto { Id = id, Name = "M 31" } };

        // Workspace "discuss" selects the view in which the comment textarea is rendered.
        var page = ctx.Render<CommunityTargetDetail>(p => p.Add(c => c.CommunityTargetId, id).Add(c => c.Workspace, "discuss"));
        page.WaitForElement("textarea[placeholder='Write a comment']").Input("Clear skies @stellar-sam");
        page.FindAll("button").First(b => b.TextContent == "Post comment").Click();

        page.WaitForAssertion(() =>
        {
            var post = Assert.Single(backend.Requests, r => r.Method == HttpMethod.Post);
            Assert.Equal($"/api/communitytarget/{id}/comments", post.Path);
            Assert.Equal("Clear skies @stellar-sam", JsonSerializer.Deserialize<CommunityTargetCommentUpsertDto>(post.Body!, Web)!.Body);
            // The mention element holds exactly the @-name, so the rest of the body is rendered
            // outside it.
            Assert.Equal("@stellar-sam", page.Find(".community-comment__mention").TextContent);
        });
    }

    /// <summary>
    /// Loads a first target, then re-renders with a second id whose core detail route throws. The
    /// page must request the second target and stop showing the first target's name.
    /// </summary>
    [Fact]
    public void CommunityTargetDetail_SwitchingToATargetThatFailsToLoadNoLongerShowsThePreviousOne()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var (first, second) = (Guid.NewGuid(), Guid.NewGuid());
        backend.Details[first] = new CommunityTargetDetailDto { Target = new CommunityTargetDto { Id = first, Name = "Heart Nebula wide field" } };
        // The route overrides the default detail handling for the second id only; the first id is
        // still served from Details.
        backend.Routes[$"GET /api/communitytarget/public/{second}/detail-core"] = _ => throw new HttpRequestException("offline");

        var page = ctx.Render<CommunityTargetDetail>(p => p.Add(c => c.CommunityTargetId, first));
        page.WaitForAssertion(() => Assert.Contains("Heart Nebula wide field", page.Markup));
        // Re-renders the same component instance with a new parameter, so state from the first
        // load persists unless the page replaces it.
        page.Render(p => p.Add(c => c.CommunityTargetId, second));

        // Waits for the request first, so the name check below runs after the page has reacted to
        // the new id.
        page.WaitForAssertion(() => Assert.Contains(backend.Requests, r => r.Path == $"/api/communitytarget/public/{second}/detail-core"));
        page.WaitForAssertion(() => Assert.DoesNotContain("Heart Nebula wide field", page.Markup));
    }

    /// <summary>
    /// Nothing is seeded, so every request gets a 404. The page must leave the loading state and
    /// render no heading.
    /// </summary>
    [Fact]
    public void CommunityTargetDetail_UnknownTargetShowsNotFound()
    {
        using var ctx = new BunitContext();
        Register(ctx);

        var page = ctx.Render<CommunityTargetDetail>(p => p.Add(c => c.CommunityTargetId, Guid.NewGuid()));

        page.WaitForAssertion(() => Assert.DoesNotContain("Loading", page.Markup));
        Assert.Empty(page.FindAll("h1"));
    }

    /// <summary>
    /// Navigating before rendering gives the page the mine=true query, and its list request must
    /// ask for own targets only.
    /// </summary>
    [Fact]
    public void CommunityTargets_MineQuerySearchesOwnTargetsOnly()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/targets/community?mine=true");

        ctx.Render<CommunityTargets>();

        // Checks Queries because Requests keeps paths without their query strings.
        Assert.Contains(backend.Queries, q => q.StartsWith("/api/communitytarget/public?") && q.Contains("onlyOwnTargets=true"));
    }

    /// <summary>
    /// Seeds a project the user can apply to and routes the extra data the collaboration workspace
    /// loads. The application POST route updates the project and returns a pending application.
    /// </summary>
    [Fact]
    public async Task CommunityTargetDetail_ApplyingToTheProjectPostsTheApplicationAndShowsItPending()
    {
        using var ctx = new BunitContext();
        var backend = Register(ctx);
        var id = Guid.NewGuid();
        var clientId = Guid.NewGuid();
        var project = new CommunityTargetCollaborationProjectDto { Id = Guid.NewGuid(), CommunityTargetId = id, Title = "Andromeda mosaic", CanView = true, CanApply = true, HasCapacity = true };
        backend.Details[id] = new CommunityTargetDetailDto
        {
            Target = new CommunityTargetDto { Id = id, Name = "M 31", OwnerUserId = Guid.NewGuid(), HasOpenCollaborationProject = true },
            CollaborationProject = project
        };
        // The project route returns the same object the POST route changes, so a fetch after
        // applying sees the new state.
        backend.Routes[$"GET /api/communitytarget/{id}/collaboration-project"] = _ => project;
        // A single client configuration; its id must appear in the posted application, and its
        // imaging software text on the page.
        backend.Routes["GET /api/client/configurations"] = _ => new[] { new Shared.Model.DTO.Client.ClientConfigurationDto { Id = clientId, ImagingSoftware = "NINA" } };
        // Observatories and equipment answer as empty JSON arrays instead of 404s.
        backend.Routes["GET /api/observatories"] = _ => Array.Empty<object>();
        backend.Routes["GET /api/equipments"] = _ => Array.Empty<object>();
        backend.Routes[$"POST /api/communitytarget/{id}/collaboration-project/applications"] = body =>
        {
            // Parses the posted application with the Web options, then turns off CanApply and
            // stores a withdrawable application holding the sent message.
            var sent = JsonSerializer.Deserialize<CommunityTargetCollaborationApplicationUpsertDto>(body!, Web)!;
            (project.CanApply, project.MyApplication) = (false, new CommunityTargetCollaborationApplicationDto { Id = Guid.NewGuid(), Message = sent.Message, CanWithdraw = true });
            return project.MyApplication;
        };

        var page = ctx.Render<CommunityTargetDetail>(p => p.Add(c => c.CommunityTargetId, id).Add(c => c.Workspace, "collaboration"));
        // Waiting for the client's imaging software text ensures the client list has loaded before
        // the form is used.
        page.WaitForAssertion(() => Assert.Contains("NINA", page.Markup));
        // The chosen client's rig may still be loading: each element is found and used in one dispatch.
        await page.InvokeAsync(() => page.Find(".community-target-collaboration__apply textarea").Input("My refractor can add Ha."));
        await page.InvokeAsync(() => page.FindAll("button").First(b => b.TextContent == "Apply").Click());

        page.WaitForAssertion(() =>
        {
            // Exactly one POST was made; its body is read back to check what the page sent.
            var post = Assert.Single(backend.Requests, r => r.Method == HttpMethod.Post);
            var sent = JsonSerializer.Deserialize<CommunityTargetCollaborationApplicationUpsertDto>(post.Body!, Web)!;
            // The application carries the only client's id, selected without user action, and the
            // typed message.
            Assert.Equal((clientId, "My refractor can add Ha."), (sent.ClientConfigurationId!.Value, sent.Message));
            // The pending state and the message are read from the my-application panel, the part
            // rendered from the returned application.
            var pending = page.Find(".community-target-collaboration__my-application").TextContent;
            Assert.Contains("Pending", pending);
            Assert.Contains("My refractor can add Ha.", pending);
        });
    }
}
