/*
 * Tests the shared Blazor UI library's foundations directly, without rendering pages: the
 * bearer-token handler, target search filtering and sorting, scheduler target paging, service
 * registrations, card layout, subscription gating, display helpers and the typed API clients. Most
 * tests pair a small fake with the real class under test. For HTTP, a fake handler sits at the end
 * of an HttpClient pipeline and records each request, so a test can check what was sent as well as
 * what came back. Each test builds its own fakes, so no state is shared between tests.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using Blazor.Model.SessionData;
using Blazor.Model.ViewModel;
using Blazor.Services.Api.Client;
using Blazor.Services.Api.Scheduler;
using Blazor.Services.Api.Subscription;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.UI.RCL.Extensions;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Auth;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Identity.Client;
using Microsoft.JSInterop;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.Users;
using Shared.Model.Enums;

namespace Blazor.Tests;

/// <summary>
/// Test fixtures in this class are created fresh for each test; the nested fakes replace only the
/// collaborators each class under test needs.
/// </summary>
public class RclFoundationTests
{
    // ---------------------------------------------------------------- auth header handler

    private sealed class FakeAuthService : IAuthService
    {
        /// <summary>
        /// The token GetValidAccessTokenAsync hands out; a null token stands for a user who is not
        /// signed in.
        /// </summary>
        public string? ValidToken;
        /// <summary>
        /// The token that a sign-in produces; SignInAsync copies it into ValidToken so a later
        /// GetValidAccessTokenAsync returns the new token.
        /// </summary>
        public string? TokenAfterSignIn;
        /// <summary>
        /// Counts SignInAsync calls, so tests can prove a sign-in happened exactly once or never.
        /// </summary>
        public int SignInCalls;

        /// <summary>
        /// Raised only by SignInAsync, carrying the new token.
        /// </summary>
        public event EventHandler<AuthStateChangedEventArgs>? AuthenticationStateChanged;
        /// <summary>
        /// Depends only on AccessToken, which stays null until SignInAsync sets it.
        /// </summary>
        public bool IsAuthenticated => AccessToken != null;
        public string? AccessToken { get; private set; }
        public string? UserName => null;
        public string? UserId => null;
        public Task<bool> TryRestoreSessionAsync() => Task.FromResult(false);
        /// <summary>
        /// Simulates a successful interactive sign-in: it replaces both token fields with
        /// TokenAfterSignIn and raises AuthenticationStateChanged. The returned result is null, so
        /// only the token fields and the event carry the outcome.
        /// </summary>
        public Task<AuthenticationResult> SignInAsync()
        {
            SignInCalls++;
            AccessToken = TokenAfterSignIn;
            ValidToken = TokenAfterSignIn;
            AuthenticationStateChanged?.Invoke(this, new AuthStateChangedEventArgs(true, AccessToken, "test", null));
            return Task.FromResult<AuthenticationResult>(null!);
        }
        public Task SignOutAsync() => Task.CompletedTask;
        public Task<ClaimsPrincipal?> GetUserClaimsAsync() => Task.FromResult<ClaimsPrincipal?>(null);
        public Task RefreshTokenAsync() => Task.CompletedTask;
        public Task<string?> GetValidAccessTokenAsync() => Task.FromResult(ValidToken);
    }

    /// <summary>
    /// Platform policy stub in which only ShouldAutoStartInteractiveSignIn varies between tests;
    /// every other answer is a fixed value.
    /// </summary>
    private sealed class FakePlatformAuth(bool autoSignIn) : IPlatformAuthService
    {
        public string GetRedirectUri(string clientId) => "http://localhost";
        public string GetTokenCacheDirectory() => Path.GetTempPath();
        public string GetAppleKeychainSecurityGroup() => string.Empty;
        public bool ShouldEnableFileTokenCacheSerialization() => false;
        public bool ShouldAutoStartInteractiveSignIn() => autoSignIn;
        public bool ShouldUseEmbeddedWebViewForInteractiveAuth() => false;
        public Task<bool> IsMobilePlatformAsync() => Task.FromResult(false);
        public bool IsAndroid() => false;
        public object? GetParentActivity() => null;
        public Task CompleteLogoutAsync(string logoutUrl, string callbackUrl) => Task.CompletedTask;
    }

    /// <summary>Answers each request with the next status and records the bearer token it carried.</summary>
    private sealed class RecordingHandler(params HttpStatusCode[] statuses) : HttpMessageHandler
    {
        /// <summary>
        /// Authorization parameters in arrival order; a null entry means a request went out without
        /// an Authorization header.
        /// </summary>
        public readonly List<string?> Tokens = new();

        /// <summary>
        /// The token is recorded before the status is chosen, so the list count doubles as the
        /// one-based request number.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Tokens.Add(request.Headers.Authorization?.Parameter);
            // The request number picks the status, and the last status repeats once the list runs
            // out. Example: statuses (401, 200) answer the first request 401, the second 200 and
            // any third 200.
            var status = statuses[Math.Min(Tokens.Count - 1, statuses.Length - 1)];
            return Task.FromResult(new HttpResponseMessage(status) { RequestMessage = request });
        }
    }

    /// <summary>
    /// Puts the real AuthHeaderHandler in front of the recording handler, so every request passes
    /// through the token logic before it is counted.
    /// </summary>
    private static HttpClient ClientWith(FakeAuthService auth, bool autoSignIn, RecordingHandler inner) =>
        new(new AuthHeaderHandler(auth, new FakePlatformAuth(autoSignIn), NullLogger<AuthHeaderHandler>.Instance) { InnerHandler = inner });

    [Fact]
    public async Task AuthHeaderHandler_SendsTheValidTokenAsBearer()
    {
        // With a valid token present, the expected result is exactly one request carrying that
        // token.
        var auth = new FakeAuthService { ValidToken = "token-1" };
        var inner = new RecordingHandler(HttpStatusCode.OK);

        var response = await ClientWith(auth, autoSignIn: false, inner).GetAsync("http://api.test/targets");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(new[] { "token-1" }, inner.Tokens);
    }

    [Fact]
    public async Task AuthHeaderHandler_WithoutTokenAndNoAutoSignIn_AnswersUnauthorizedWithoutSending()
    {
        // Neither token is set, so the handler has nothing to attach.
        var auth = new FakeAuthService();
        var inner = new RecordingHandler(HttpStatusCode.OK);

        var response = await ClientWith(auth, autoSignIn: false, inner).GetAsync("http://api.test/targets");

        // The test expects the 401 to be made up locally: the inner handler records nothing and no
        // sign-in is attempted.
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Empty(inner.Tokens);
        Assert.Equal(0, auth.SignInCalls);
    }

    [Fact]
    public async Task AuthHeaderHandler_On401_SignsInAndRetriesOnceWithTheNewToken()
    {
        // The server rejects the stale token once; a sign-in then supplies the fresh one.
        var auth = new FakeAuthService { ValidToken = "stale", TokenAfterSignIn = "fresh" };
        var inner = new RecordingHandler(HttpStatusCode.Unauthorized, HttpStatusCode.OK);

        var response = await ClientWith(auth, autoSignIn: true, inner).GetAsync("http://api.test/targets");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The stale token is sent first and the fresh token on the single retry, so exactly two
        // requests reach the server.
        Assert.Equal(new[] { "stale", "fresh" }, inner.Tokens);
        Assert.Equal(1, auth.SignInCalls);
    }

    [Fact]
    public async Task AuthHeaderHandler_On401_WhenThePlatformForbidsAutoSignIn_ReturnsTheServerAnswer()
    {
        var auth = new FakeAuthService { ValidToken = "stale", TokenAfterSignIn = "fresh" };
        var inner = new RecordingHandler(HttpStatusCode.Unauthorized, HttpStatusCode.OK);

        // Same setup as the retry test, except that the platform refuses to start an interactive
        // sign-in.
        var response = await ClientWith(auth, autoSignIn: false, inner).GetAsync("http://api.test/targets");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        // The server's 401 is passed back unchanged and no retry is sent.
        Assert.Single(inner.Tokens);
        Assert.Equal(0, auth.SignInCalls);
    }

    // ---------------------------------------------------------------- target search

    private static TargetListItemDto Target(string name, double? magnitude = null, int priority = 50,
        string? identifier = null, double ra = 10, string? objectType = null) => new()
    {
        Id = Guid.NewGuid(),
        Name = name,
        MagnitudeV = magnitude,
        Priority = priority,
        RightAscension = ra,
        ObjectType = objectType,
        DeepSkyObject = identifier == null ? null : new DeepSkyObjectDto { Identifier = identifier }
    };

    /// <summary>
    /// The two service calls receive different inputs on purpose: one checks the text filter, the
    /// other checks the sort.
    /// </summary>
    [Fact]
    public async Task TargetSearchExecution_FiltersThenProjectsSortedByMagnitudeWithUnknownLast()
    {
        var service = new TargetSearchExecutionService();
        var targets = new List<TargetListItemDto>
        {
            Target("Orion Nebula", 4.0),
            Target("Horsehead", null),
            Target("Orion Belt", 2.0),
            Target("Andromeda", 3.4),
        };

        // The upper-case term still matches both Orion names, so the search ignores case.
        // Horsehead is dropped by the term alone, even though unknown magnitudes are allowed here.
        var filtered = await service.FilterAsync(targets, new TargetSearchFilterDto { SearchTerm = "ORION", IncludeUnknownMagnitude = true });
        // A descending magnitude sort gives 4.0 before 2.0, and the target with no magnitude still
        // comes last rather than first.
        var projected = await service.ProjectAsync(targets.Where(t => t.Name != "Andromeda").ToList(), TargetSortField.Magnitude, sortAscending: false);

        Assert.Equal(new[] { "Orion Nebula", "Orion Belt" }, filtered.Select(t => t.Name));
        Assert.Equal(new[] { "Orion Nebula", "Orion Belt", "Horsehead" }, projected.Select(t => t.Name));
    }

    [Fact]
    public void TargetSearchProjection_AllCriteriaMustHold()
    {
        // Each target fails a different criterion: M 31 fails the type, M 45 fails the priority,
        // and only M 42 passes both.
        var targets = new List<TargetListItemDto>
        {
            Target("M 42", 4.0, priority: 80, objectType: "Nebula"),
            Target("M 31", 3.4, priority: 80, objectType: "Galaxy"),
            Target("M 45", 1.6, priority: 10, objectType: "nebula"),
        };

        // The object type filter ignores case ("NEBULA" matches "Nebula"), yet M 45 is dropped
        // because its priority of 10 is below 50.
        var result = TargetSearchProjectionService.FilterTargetsStatic(targets,
            new TargetSearchFilterDto { ObjectTypes = new() { "NEBULA" }, MinPriority = 50 });

        Assert.Equal(new[] { "M 42" }, result.Select(t => t.Name));
    }

    [Fact]
    public void TargetSearchProjection_UnknownMagnitudePassesOnlyWithIncludeFlag()
    {
        // With a magnitude bound set, the null magnitude passes only when IncludeUnknownMagnitude
        // is true.
        var targets = new List<TargetListItemDto> { Target("Known", 5.0), Target("Unknown", null) };

        var excluded = TargetSearchProjectionService.FilterTargetsStatic(targets, new TargetSearchFilterDto { MaxMagnitude = 8, IncludeUnknownMagnitude = false });
        var included = TargetSearchProjectionService.FilterTargetsStatic(targets, new TargetSearchFilterDto { MaxMagnitude = 8, IncludeUnknownMagnitude = true });

        Assert.Equal(new[] { "Known" }, excluded.Select(t => t.Name));
        Assert.Equal(new[] { "Known", "Unknown" }, included.Select(t => t.Name));
    }

    [Fact]
    public void TargetSearchProjection_CatalogMatchesIdentifierPrefixOrTheNameWithoutIdentifier()
    {
        // The IC identifier has a leading space and lower case, and NGC 7000 has no identifier, so
        // its name is what gets tested.
        var targets = new List<TargetListItemDto>
        {
            Target("Heart Nebula", identifier: " ic 1805"),
            Target("NGC 7000"),
            Target("Veil", identifier: "NGC 6960"),
        };

        // "ic" matches " ic 1805", so the prefix check trims and ignores case.
        var ic = TargetSearchProjectionService.FilterTargetsStatic(targets, new TargetSearchFilterDto { Catalogs = new() { "ic" } });
        var ngc = TargetSearchProjectionService.FilterTargetsStatic(targets, new TargetSearchFilterDto { Catalogs = new() { "NGC" } });

        Assert.Equal(new[] { "Heart Nebula" }, ic.Select(t => t.Name));
        // NGC 7000 matches by its name because it has no identifier, and Veil matches by its
        // identifier; list order is kept.
        Assert.Equal(new[] { "NGC 7000", "Veil" }, ngc.Select(t => t.Name));
    }

    [Fact]
    public void TargetSearchProjection_MessierAndCaldwellLeaveOutMelotteAndCollinder()
    {
        // The pairs are chosen so a bare first-letter prefix would fail: "Mel 111" starts with M
        // and "Cr 399" starts with C.
        var targets = new List<TargetListItemDto>
        {
            Target("Pleiades", identifier: "M 45"),
            Target("Coma Star Cluster", identifier: "Mel 111"),
            Target("Hyades", identifier: "C 41"),
            Target("Coathanger", identifier: "Cr 399"),
        };

        var messier = TargetSearchProjectionService.FilterTargetsStatic(targets, new TargetSearchFilterDto { Catalogs = new() { "Messier" } });
        var caldwell = TargetSearchProjectionService.FilterTargetsStatic(targets, new TargetSearchFilterDto { Catalogs = new() { "Caldwell" } });

        Assert.Equal(new[] { "Pleiades" }, messier.Select(t => t.Name));
        Assert.Equal(new[] { "Hyades" }, caldwell.Select(t => t.Name));
    }

    [Fact]
    public void TargetSearchProjection_RaRangeAppliesOnlyWithTwoBounds()
    {
        // East at RA 5 lies inside [0, 10] and West at 20 lies outside.
        var targets = new List<TargetListItemDto> { Target("East", ra: 5), Target("West", ra: 20) };

        var ranged = TargetSearchProjectionService.FilterTargetsStatic(targets, new TargetSearchFilterDto { RaRange = new[] { 0.0, 10.0 } });
        // A one-element RaRange is expected to be ignored, so both targets pass.
        var ignored = TargetSearchProjectionService.FilterTargetsStatic(targets, new TargetSearchFilterDto { RaRange = new[] { 0.0 } });

        Assert.Equal(new[] { "East" }, ranged.Select(t => t.Name));
        Assert.Equal(2, ignored.Count);
    }

    [Fact]
    public async Task TargetSearchService_MagnitudeBoundDropsTargetsWithoutMagnitude()
    {
        // null! is passed for the other two constructor arguments; the test only works while this
        // search path never uses them.
        var service = new TargetSearchService(new SessionData(), null!, null!);
        var targets = new[] { Target("Bright", 3.0), Target("Faint", 12.0), Target("Unknown", null) };

        // Unlike FilterTargetsStatic, this path is expected to drop the unknown magnitude despite
        // IncludeUnknownMagnitude being true; Faint fails the bound of 10.
        var result = await service.SearchAndFilterTargetsAsync(targets, new TargetSearchFilterDto { MaxMagnitude = 10, IncludeUnknownMagnitude = true });

        Assert.Equal(new[] { "Bright" }, result.Select(t => t.Name));
    }

    // ---------------------------------------------------------------- scheduler target projection

    [Fact]
    public async Task SchedulerTargetProjection_FiltersByStatusSortsAndClampsThePage()
    {
        // T1 to T4 are InProgress with priorities 1 to 4, and T5 is Success, so the status filter
        // leaves four targets.
        var targets = Enumerable.Range(1, 5)
            .Select(i => new ScheduledTargetDto { Name = $"T{i}", Priority = i, Status = i == 5 ? ScheduledTargetStatus.Success : ScheduledTargetStatus.InProgress })
            .ToList();
        // Priority sort, descending, asks for page 7 with three per page.
        var request = new SchedulerTargetProjectionRequest(targets, "", nameof(ScheduledTargetStatus.InProgress), "Priority", false, 7, 3);

        var result = await new SchedulerTargetProjectionExecutionService().ExecuteAsync(request, CancellationToken.None);

        Assert.Equal(new[] { "T4", "T3", "T2", "T1" }, result.DisplayedTargets.Select(t => t.Name));
        // Four targets at three per page give ceil(4/3) = 2 pages; the requested page 7 is clamped
        // to the last page, 2.
        Assert.Equal(2, result.TotalPages);
        Assert.Equal(2, result.CurrentPage);
        // Page 2 holds what is left after T4, T3 and T2, which is only T1.
        Assert.Equal(new[] { "T1" }, result.PagedTargets.Select(t => t.Name));
    }

    // ---------------------------------------------------------------- service registrations

    private sealed class TestNavigation : NavigationManager
    {
        /// <summary>
        /// NavigationManager must be initialized before use; base URI and current URI are the same
        /// fixed test address.
        /// </summary>
        public TestNavigation() => Initialize("http://app.test/", "http://app.test/");
    }

    [Fact]
    public async Task Registrations_EveryServiceResolvesWithTheHostInfrastructure()
    {
        // What the desktop host adds around the four registration calls of Program.AddServices.
        var services = new ServiceCollection();
        // These registrations stand in for what the host would add: logging, the named "WebAPI"
        // client, JS runtime, navigation, configuration and a UI dispatcher.
        services.AddLogging();
        services.AddHttpClient("WebAPI", c => c.BaseAddress = new Uri("http://api.test/"));
        services.AddSingleton<IJSRuntime, NoJsRuntime>();
        services.AddSingleton<NavigationManager, TestNavigation>();
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        services.AddSingleton<Blazor.Services.Interfaces.IUiThreadDispatcher, Blazor.Services.ImmediateUiThreadDispatcher>();
        services.AddHttpClientServices().AddLocalServices().AddValidationServices().AddMiscServices();

        // ValidateScopes makes the provider throw when a scoped service is taken from the root or
        // captured by a singleton, so those mistakes show up as failures.
        await using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true });
        await using var scope = provider.CreateAsyncScope();
        var failures = new List<string>();
        // Open generic definitions are skipped because GetRequiredService cannot resolve an
        // unbound generic type.
        foreach (var descriptor in services.Where(d => !d.ServiceType.IsGenericTypeDefinition))
        {
            try
            {
                scope.ServiceProvider.GetRequiredService(descriptor.ServiceType);
            }
            catch (InvalidOperationException ex)
            {
                // Failures are collected instead of thrown, so one run lists every registration
                // that cannot resolve.
                failures.Add($"{descriptor.ServiceType.Name}: {ex.Message}");
            }
        }

        Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
        Assert.IsType<ObservatoryApiService>(scope.ServiceProvider.GetRequiredService<IObservatoryApiService>());
        // The root provider and the scope return the same instance, which means the projection
        // service is registered as a singleton.
        Assert.Same(provider.GetRequiredService<SchedulerTargetProjectionService>(), scope.ServiceProvider.GetRequiredService<SchedulerTargetProjectionService>());
    }

    // ---------------------------------------------------------------- card layout

    private sealed class NoJsRuntime : IJSRuntime
    {
        /// <summary>
        /// Every JS call completes at once with the default value, so code that needs JS runs
        /// without a browser.
        /// </summary>
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => ValueTask.FromResult<TValue>(default!);
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) => ValueTask.FromResult<TValue>(default!);
    }

    [Fact]
    public async Task CardLayout_MovingACardToAnotherColumnRenumbersBothColumnsAndSaves()
    {
        var storage = new MemoryKeyStorage();
        // Both the preference service and the layout service get the no-op JS runtime; persistence
        // goes to the in-memory storage, which is then inspected.
        var service = new CardLayoutService(new UserPreferenceService(storage, new NoJsRuntime()), NullLogger<CardLayoutService>.Instance, new NoJsRuntime());

        await service.MoveCardToPositionAsync("CurrentPositionCard", 1, 1);
        var layout = await service.GetLayoutAsync();

        // Shows a column as "id:order" in order, so gaps or duplicates in the renumbering would
        // show up in the comparison.
        string[] Column(int column) => layout.Cards.Values.Where(c => c.Column == column).OrderBy(c => c.Order).Select(c => $"{c.CardId}:{c.Order}").ToArray();
        // The moved card takes order 1 and the cards after it shift down, so column 1 runs 0 to 3
        // without gaps.
        Assert.Equal(new[] { "DsoImageCard:0", "CurrentPositionCard:1", "ObjectDetailsCard:2", "AlternativeNamesCard:3" }, Column(1));
        // Column 3 is expected to hold its remaining two cards renumbered 0 and 1.
        Assert.Equal(new[] { "AltitudeChartCard:0", "SkyAtlasCard:1" }, Column(3));
        // Finding the layout key in storage shows the move was saved without a separate save call.
        Assert.Contains("dsoDetailCardLayout", storage.Values.Keys);
    }

    // ---------------------------------------------------------------- subscription gate

    [Fact]
    public void SubscriptionAccess_OnlyAPaidStateOpensPaidRoutes()
    {
        // The dates are relative to now, so the past and future cases stay valid whenever the test
        // runs.
        var ended = new UserSubscriptionDto { Status = SubscriptionStatusDto.Cancelled, CurrentPeriodEnd = DateTime.UtcNow.AddDays(-1) };
        var expiredTrial = new UserSubscriptionDto { Status = SubscriptionStatusDto.Trial, TrialEndDate = DateTime.UtcNow.AddDays(-1) };
        var cancelledInPeriod = new UserSubscriptionDto { Status = SubscriptionStatusDto.Cancelled, CurrentPeriodEnd = DateTime.UtcNow.AddDays(3) };

        Assert.False(SubscriptionFeatureAccess.HasPaidAccess(null));
        Assert.False(SubscriptionFeatureAccess.HasPaidAccess(ended));
        Assert.False(SubscriptionFeatureAccess.HasPaidAccess(expiredTrial));
        // PastDue is denied even with no end date set.
        Assert.False(SubscriptionFeatureAccess.HasPaidAccess(new UserSubscriptionDto { Status = SubscriptionStatusDto.PastDue }));
        // A cancelled plan still grants access until its current period ends, here three days
        // ahead.
        Assert.True(SubscriptionFeatureAccess.HasPaidAccess(cancelledInPeriod));
        // With no subscription, even a second observatory (current count 1) is refused.
        Assert.False(SubscriptionFeatureAccess.CanCreateAdditionalObservatory(null, currentCount: 1));
        // The settings route is allowed despite capital letters, a trailing slash and a query
        // string.
        Assert.True(SubscriptionFeatureAccess.IsAllowedWithoutPaidAccess("/Settings/?tab=1"));
        Assert.False(SubscriptionFeatureAccess.IsAllowedWithoutPaidAccess("/targets/community/project/42"));
        // A path without its leading slash is expected not to match the free routes.
        Assert.False(SubscriptionFeatureAccess.IsAllowedWithoutPaidAccess("client/sessions"));
    }

    // ---------------------------------------------------------------- status and progress helpers

    [Theory]
    [InlineData(100, "bg-green-500 dark:bg-green-600")]
    [InlineData(99.9, "bg-yellow-500 dark:bg-yellow-600")]
    [InlineData(66, "bg-yellow-500 dark:bg-yellow-600")]
    [InlineData(33, "bg-orange-500 dark:bg-orange-600")]
    [InlineData(32.9, "bg-red-500 dark:bg-red-600")]
    public void ProgressFill_BandsStartAtTheirLowerBound(double percentage, string expected)
    {
        // Each band includes its lower bound: 100 is green, 66 to just under 100 yellow, 33 to
        // just under 66 orange, below 33 red (99.9 yellow, 32.9 red).
        Assert.Equal(expected, ProgressDisplayHelper.GetProgressFillClass(percentage));
    }

    [Fact]
    public void StatusBadges_AcceptBothInProgressSpellingsAndMatchCaseExactly()
    {
        // The badge for an unknown status, used as the fallback class to compare against.
        string gray = StatusBadgeHelper.GetSessionStatusBadgeClass("unknown");

        Assert.Equal(StatusBadgeHelper.GetSessionStatusBadgeClass("InProgress"), StatusBadgeHelper.GetSessionStatusBadgeClass("In Progress"));
        Assert.Contains("green", StatusBadgeHelper.GetSessionStatusBadgeClass("InProgress"));
        // Lower-case "completed" gets the fallback class, so the status match is case-sensitive.
        Assert.Equal(gray, StatusBadgeHelper.GetSessionStatusBadgeClass("completed"));
        Assert.Contains("green", StatusBadgeHelper.GetStatusBadgeClass(ScheduledTargetStatus.Success));
    }

    [Fact]
    public void GuiderStatus_TelemetryCountsAsConnected()
    {
        // A reported total RMS of 0.6 counts as connected even though the first flag is false and
        // the second is null.
        Assert.True(GuiderStatusHelper.IsEffectivelyConnected(false, null, totalRms: 0.6));
        Assert.False(GuiderStatusHelper.IsEffectivelyConnected(false, false, null));
        // A null client status is handled and counts as not connected.
        Assert.False(GuiderStatusHelper.IsEffectivelyConnected((ClientStatusDto?)null));
    }

    [Fact]
    public void SequenceControl_WarnsToRestartOnlyWhenTheNestedSchedulerFinishedAndNothingRuns()
    {
        // The scheduler node is nested one level below "Start", so the helper must search child
        // nodes, not only root nodes.
        var scheduler = new SequenceTreeNodeDto { Name = "Target Scheduler", ItemType = "AstroManager.Scheduler", Status = SequenceItemStatus.Success };
        var tree = new SequenceTreeDto
        {
            SequenceName = "Night",
            RootNodes = new() { new SequenceTreeNodeDto { Name = "Start", Children = new List<SequenceTreeNodeDto> { scheduler } } }
        };

        // The first argument is null, and the warning still follows from the tree alone when
        // nothing is running.
        Assert.True(SequenceControlHelper.ShouldWarnToRestartForAmScheduler(null, tree, isSequenceRunning: false));
        // A running sequence suppresses the warning.
        Assert.False(SequenceControlHelper.ShouldWarnToRestartForAmScheduler(null, tree, isSequenceRunning: true));

        // The shared node object is changed in place, so the same tree now reports a running
        // scheduler.
        scheduler.Status = SequenceItemStatus.Running;
        Assert.False(SequenceControlHelper.ShouldWarnToRestartForAmScheduler(null, tree, isSequenceRunning: false));
        Assert.True(SequenceControlHelper.IsAstroManagerSchedulerRunning(tree));
    }

    // ---------------------------------------------------------------- API services registered by ServiceCollectionExtensions

    /// <summary>Answers every request with one status and JSON body, and records method, path and body.</summary>
    private sealed class ApiHandler(HttpStatusCode status, string body = "") : HttpMessageHandler
    {
        /// <summary>
        /// One entry per request in arrival order; the body is null when the request had no
        /// content.
        /// </summary>
        public readonly List<(HttpMethod Method, string PathAndQuery, string? Body)> Requests = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The body is read inside SendAsync, so tests can inspect it after the response
            // returns.
            Requests.Add((request.Method, request.RequestUri!.PathAndQuery,
                request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken)));
            return new HttpResponseMessage(status) { Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json") };
        }
    }

    /// <summary>
    /// The base address lets each service use relative routes, which show up in PathAndQuery.
    /// </summary>
    private static HttpClient Api(ApiHandler handler) => new(handler) { BaseAddress = new Uri("http://api.test/") };

    [Fact]
    public async Task ObservatoryApi_NoDefaultIsNullAndSettingOnePutsItsRoute()
    {
        var handler = new ApiHandler(HttpStatusCode.NotFound);
        var service = new ObservatoryApiService(Api(handler), NullLogger<ObservatoryApiService>.Instance);
        var id = Guid.NewGuid();

        // A 404 on the default lookup gives null rather than an exception.
        Assert.Null(await service.GetDefaultObservatoryAsync());
        // The same 404 on the PUT is expected to throw HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => service.SetDefaultObservatoryAsync(id));

        // Request 0 is the GET and request 1 the PUT, in call order.
        Assert.Equal((HttpMethod.Get, "/api/observatories/default"), (handler.Requests[0].Method, handler.Requests[0].PathAndQuery));
        Assert.Equal((HttpMethod.Put, $"/api/observatories/{id}/default"), (handler.Requests[1].Method, handler.Requests[1].PathAndQuery));
    }

    [Fact]
    public async Task SubscriptionApi_ARefusedPaymentGivesNoCheckoutAndReadsTheSubscriptionAsSent()
    {
        // A 402 answer; the checkout call is expected to give null.
        var refused = new ApiHandler(HttpStatusCode.PaymentRequired);
        var checkout = await new SubscriptionApiService(Api(refused), NullLogger<SubscriptionApiService>.Instance)
            .CreateCheckoutSessionAsync("price_1", "http://ok", "http://cancel");

        Assert.Null(checkout);
        Assert.Equal("/api/subscription/checkout", refused.Requests.Single().PathAndQuery);
        // The request body uses a camel-case "priceId" JSON property.
        Assert.Contains("\"priceId\":\"price_1\"", refused.Requests.Single().Body);

        // A numeric status of 0 in the JSON is expected to read back as
        // SubscriptionStatusDto.None.
        var unpaid = new ApiHandler(HttpStatusCode.OK, "{\"status\":0,\"isLifetime\":false}");
        var subscription = await new SubscriptionApiService(Api(unpaid), NullLogger<SubscriptionApiService>.Instance).GetSubscriptionAsync();
        Assert.NotNull(subscription);
        Assert.Equal(SubscriptionStatusDto.None, subscription!.Status);
    }

    [Fact]
    public async Task ClientLicenseApi_RefusedActivationGivesNullAndRevokeFalse()
    {
        // A 403 answer to every call: activation gives null and revoke gives false, with no
        // exception.
        var handler = new ApiHandler(HttpStatusCode.Forbidden);
        var service = new ClientLicenseApiService(Api(handler), NullLogger<ClientLicenseApiService>.Instance);
        var id = Guid.NewGuid();

        Assert.Null(await service.ActivateLicenseAsync(id, new ActivateClientLicenseDto()));
        Assert.False(await service.RevokeLicenseAsync(id));
        // Only the activate route is checked, since it is the first recorded request.
        Assert.Equal($"/api/ClientLicense/{id}/activate", handler.Requests[0].PathAndQuery);
    }

    [Fact]
    public async Task ScheduledSessionApi_DateRangeGoesAsIsoQueryAndMissingListIsEmpty()
    {
        // A 404 answer is expected to produce an empty list, not null.
        var handler = new ApiHandler(HttpStatusCode.NotFound);
        var service = new ScheduledSessionApiService(Api(handler), NullLogger<ScheduledSessionApiService>.Instance);

        var sessions = await service.GetSessionsAsync(new DateTime(2026, 1, 2, 20, 0, 0, DateTimeKind.Utc), new DateTime(2026, 1, 3, 6, 0, 0, DateTimeKind.Utc));

        Assert.Empty(sessions);
        // Both UTC instants go out in round-trip ISO 8601 form with seven fractional digits and a
        // trailing Z, with colons escaped as %3A.
        Assert.Equal("/api/scheduler/sessions?startDate=2026-01-02T20%3A00%3A00.0000000Z&endDate=2026-01-03T06%3A00%3A00.0000000Z",
            handler.Requests.Single().PathAndQuery);
    }
}
