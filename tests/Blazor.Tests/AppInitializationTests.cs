/*
 * Checks, through bUnit renders, what the app loads into SessionData after sign-in and how the
 * desktop App gates a route on the subscription. Each test builds a fresh BunitContext and calls
 * Register, which sends the "WebAPI" client to an in-memory Backend that answers by "METHOD path"
 * and logs every request, and wires a FakeAuthService whose SignInAsync raises the state change.
 * The test then renders, signs in and waits until SessionData, the notification event or the
 * markup reflects the backend's answers. Routes must be set before the request they answer goes
 * out; the subscription test swaps its answer mid-test and navigates again.
 */
using System.Net;
using System.Security.Claims;
using Blazor.Model.SessionData;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.LinuxDesktop;
using Blazor.UI.RCL.Authentication;
using Blazor.UI.RCL.Components.Authentication;
using Blazor.UI.RCL.Components.Pages.Scheduler;
using Blazor.UI.RCL.Extensions;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Auth;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Identity.Client;
using Shared.Model.DTO.Settings;

namespace Blazor.Tests;

/// <summary>
/// The session's startup data: after sign-in the authentication state provider (which both heads
/// register) loads the bulk initialization data once and copies it into SessionData; the desktop
/// app loads the user's subscription and holds the paid routes behind it.
/// </summary>
public class AppInitializationTests
{
    private const string BulkRoute = "/api/AppInitialization/bulk-data";

    /// <summary>Answers by method and path; records every request.</summary>
    private sealed class Backend : HttpMessageHandler
    {
        /// <summary>
        /// Keyed in the same "METHOD path" form SendAsync builds; tests may replace an entry
        /// between steps.
        /// </summary>
        public readonly Dictionary<string, (HttpStatusCode Status, string Body)> Routes = new();
        /// <summary>
        /// Holds unanswered requests too, in arrival order, so tests can check that a call was
        /// absent or made exactly once.
        /// </summary>
        public readonly List<string> Requests = new();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Only the method and the path form the key, so the base address host and any query
            // string do not matter, e.g. "GET /api/AppInitialization/bulk-data".
            var key = $"{request.Method} {request.RequestUri!.AbsolutePath}";
            Requests.Add(key);
            // Any route not set answers 404 with an empty body, so a test only sets the routes it
            // checks.
            var (status, body) = Routes.TryGetValue(key, out var answer) ? answer : (HttpStatusCode.NotFound, "");
            // Every reply is labelled UTF-8 JSON, including the empty 404 body.
            return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json") });
        }
    }

    /// <summary>Signed out until SignInAsync, which raises the state change as the real service does.</summary>
    private sealed class FakeAuthService : IAuthService
    {
        /// <summary>
        /// Null means signed out; IsAuthenticated, AccessToken and UserName all follow from it.
        /// </summary>
        private ClaimsPrincipal? _user;

        public event EventHandler<AuthStateChangedEventArgs>? AuthenticationStateChanged;
        public bool IsAuthenticated => _user != null;
        public string? AccessToken => IsAuthenticated ? "token" : null;
        public string? UserName => _user?.Identity?.Name;
        public string? UserId => null;
        public Task<bool> TryRestoreSessionAsync() => Task.FromResult(IsAuthenticated);
        public Task<AuthenticationResult> SignInAsync()
        {
            // The non-empty authentication type makes the identity report itself as authenticated.
            _user = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "deneb")], "test"));
            // Raised after _user is set, so handlers that read AccessToken or UserName see the
            // signed-in values.
            AuthenticationStateChanged?.Invoke(this, new AuthStateChangedEventArgs(true, AccessToken, "test", UserName));
            // The result is null; nothing in these tests reads it.
            return Task.FromResult<AuthenticationResult>(null!);
        }
        public Task SignOutAsync() => Task.CompletedTask;
        public Task<ClaimsPrincipal?> GetUserClaimsAsync() => Task.FromResult(_user ?? new ClaimsPrincipal());
        public Task RefreshTokenAsync() => Task.CompletedTask;
        public Task<string?> GetValidAccessTokenAsync() => Task.FromResult(AccessToken);
    }

    /// <summary>
    /// The program's registrations with the "WebAPI" client sent to the test's backend, and the
    /// authentication state provider registered as the heads register it.
    /// </summary>
    private static (Backend Backend, FakeAuthService Auth) Register(BunitContext ctx)
    {
        var backend = new Backend();
        var auth = new FakeAuthService();
        // Loose mode lets unplanned JS interop calls return defaults instead of failing the
        // render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        ctx.Services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        ctx.Services.AddSingleton<Blazor.UI.RCL.Services.Interfaces.IUiThreadDispatcher, Blazor.UI.RCL.Services.ImmediateUiThreadDispatcher>();
        // One Backend instance serves every client the factory creates, so all requests land in
        // the same Routes and Requests.
        ctx.Services.AddHttpClient("WebAPI", c => c.BaseAddress = new Uri("http://api.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddScoped<IPlatformDetectionService, PlatformDetectionService>();
        ctx.Services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();
        // A factory is used because the provider needs the fake auth service, the container's
        // SessionData and the service provider itself.
        ctx.Services.AddScoped<AuthenticationStateProvider>(sp =>
            new CustomAuthenticationStateProvider(auth, sp.GetRequiredService<SessionData>(), NullLogger<CustomAuthenticationStateProvider>.Instance, sp));
        return (backend, auth);
    }

    /// <summary>
    /// Renders only the cascading authentication state around placeholder markup, which is enough
    /// to resolve the provider and react to sign-in without any real page.
    /// </summary>
    private static IRenderedComponent<CascadingAuthenticationState> RenderApp(BunitContext ctx) =>
        ctx.Render<CascadingAuthenticationState>(p => p
            .Add(c => c.ChildContent, (RenderFragment)(builder => builder.AddMarkupContent(0, "<p>page</p>"))));

    [Fact]
    public async Task AfterSignIn_TheBulkDataReachesSessionDataOnce()
    {
        using var ctx = new BunitContext();
        var (backend, auth) = Register(ctx);
        backend.Routes[$"GET {BulkRoute}"] = (HttpStatusCode.OK, """
            {
              "dsoObjectTypesBaseOnly": [ { "label": "Galaxy", "value": "Galaxy" }, { "label": "Open cluster", "value": "Open cluster" } ],
              "observatories": [ { "id": "a1f4c2d8-6b3e-4f5a-8c7d-2e9b0f1a3c41", "name": "Garage", "isDefault": true } ],
              "equipments": [ { "id": "3b0e8c55-0d64-4f43-9d2a-6f0b1b8e2a11", "nameOfEquipment": "Refractor 80/480" } ],
              "targetTypes": [], "placeholders": [], "workingDirectories": [], "constellations": []
            }
            """);
        // Resolved from the same container the provider uses, so the test reads the data the
        // provider writes.
        var session = ctx.Services.GetRequiredService<SessionData>();
        var cut = RenderApp(ctx);

        // Signed out: nothing is asked for.
        Assert.DoesNotContain($"GET {BulkRoute}", backend.Requests);

        await auth.SignInAsync();

        // The load runs after sign-in, so the assertion is retried on renders until it passes or
        // times out.
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Galaxy", "Open cluster" }, session.DSOObjectTypesBaseOnly?.Select(t => t.Value)));
        Assert.Equal("Garage", session.SelectedObservatory?.Name);
        Assert.Equal("Refractor 80/480", Assert.Single(session.Equipments!).NameOfEquipment);
        // Asking for the state again after the load must not send a second bulk request, which the
        // next line counts.
        await ctx.Services.GetRequiredService<AuthenticationStateProvider>().GetAuthenticationStateAsync();
        Assert.Single(backend.Requests, r => r == $"GET {BulkRoute}");
    }

    [Fact]
    public async Task AfterSignIn_TheNightOfTheSelectedObservatoryAndTheFilterMoonProfilesReachSessionData()
    {
        using var ctx = new BunitContext();
        var (backend, auth) = Register(ctx);
        // The bulk answer carries only a default observatory; the test expects that to trigger the
        // astronomy request below.
        backend.Routes[$"GET {BulkRoute}"] = (HttpStatusCode.OK, """{ "observatories": [ { "id": "a1f4c2d8-6b3e-4f5a-8c7d-2e9b0f1a3c41", "name": "Garage", "isDefault": true } ] }""");
        // With $$ raw strings, doubled braces interpolate the enum's integer value while single
        // braces stay JSON.
        backend.Routes["POST /api/astronomy/astronomical-data-with-moon-avoidance"] = (HttpStatusCode.OK, $$"""
            {
              "astronomicalData": { "date": "2026-12-14T00:00:00", "astronomicalBegin": "2026-12-14T17:14:00Z" },
              "filterAssignments": [ { "standardFilter": {{(int)ECameraFilter.L}}, "moonAvoidanceProfile": { "name": "Broadband" } } ]
            }
            """);
        var session = ctx.Services.GetRequiredService<SessionData>();
        // TrySetResult keeps a second raise of the event from throwing.
        var loaded = new TaskCompletionSource();
        session.OnAstronomicalDataUpdated += () => loaded.TrySetResult();
        RenderApp(ctx);

        await auth.SignInAsync();

        // The timeout makes a missing event fail the test instead of hanging it.
        await loaded.Task.WaitAsync(BunitContext.DefaultWaitTimeout);
        Assert.Equal("Broadband", session.FilterMoonAvoidanceProfiles[ECameraFilter.L].MoonAvoidanceProfile?.Name);
        // The JSON time carries a Z, so both sides are compared in UTC.
        Assert.Equal(new DateTime(2026, 12, 14, 17, 14, 0, DateTimeKind.Utc), session.CurrentAstronomicalData.AstronomicalBegin?.ToUniversalTime());
    }

    [Fact]
    public async Task WhenTheBulkRequestFails_TheServersMessageIsShownAsAnErrorAndTheSessionKeepsItsData()
    {
        using var ctx = new BunitContext();
        var (backend, auth) = Register(ctx);
        // The error body has a detail field; the test expects exactly that text as the shown
        // message.
        backend.Routes[$"GET {BulkRoute}"] = (HttpStatusCode.ServiceUnavailable, """{"detail":"The catalogue database is offline."}""");
        // The test expects the failure to also be posted here, so this route must answer.
        backend.Routes["POST /api/notifications"] = (HttpStatusCode.OK, "{}");
        var toasts = new List<string>();
        // Only the message argument of the four the event passes is recorded.
        ctx.Services.GetRequiredService<INotificationEventService>().OnShow += (_, message, _, _) => toasts.Add(message);
        var session = ctx.Services.GetRequiredService<SessionData>();
        var cut = RenderApp(ctx);

        await auth.SignInAsync();

        cut.WaitForAssertion(() => Assert.Equal(new[] { "The catalogue database is offline." }, toasts));
        Assert.Contains("POST /api/notifications", backend.Requests);
        // Still null, so the failed load wrote nothing into the session.
        Assert.Null(session.DSOObjectTypesBaseOnly);
    }

    [Fact]
    public void TheDesktopAppHoldsRemoteControlBehindTheLockedPanelUntilTheSubscriptionIsPaid()
    {
        using var ctx = new BunitContext();
        var (backend, _) = Register(ctx);
        // First subscription answer, with which the route must show the locked panel.
        backend.Routes["GET /api/subscription"] = (HttpStatusCode.OK, """{ "status": 0 }""");
        var authorization = ctx.AddAuthorization();
        ctx.Services.AddSingleton<ISidebarStateService, SidebarStateService>();
        // Stubs keep these components' own services out of the test; the dashboard stub's presence
        // shows the route's content was rendered.
        ctx.ComponentFactories.AddStub<LoginDisplay>();
        ctx.ComponentFactories.AddStub<SchedulerDashboardV2>();
        var navigation = ctx.Services.GetRequiredService<NavigationManager>();
        // Navigating before the render makes App start on the gated route.
        navigation.NavigateTo("/remote-control");

        var app = ctx.Render<App>();
        // Signing in on the page loads the subscription and checks the route with it.
        authorization.SetAuthorized("observer");

        app.WaitForAssertion(() => Assert.Equal("Remote Control requires a subscription", app.Find("main h2").TextContent));
        Assert.False(app.HasComponent<Stub<SchedulerDashboardV2>>());

        // The answer is changed and the same route visited again; the test expects the
        // subscription to be fetched anew and the content to replace the locked panel.
        backend.Routes["GET /api/subscription"] = (HttpStatusCode.OK, """{ "status": 2 }""");
        navigation.NavigateTo("/remote-control");

        app.WaitForAssertion(() => Assert.True(app.HasComponent<Stub<SchedulerDashboardV2>>()));
        Assert.Empty(app.FindAll("main h2"));
    }
}
