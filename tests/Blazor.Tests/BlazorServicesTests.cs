/*
 * Tests the app's HTTP API client services by giving each one an HttpClient over a
 * RecordingHandler, which answers with queued statuses and JSON bodies and records every request
 * it receives. Each test queues its answers in the same order as the service calls that will use
 * them. It then checks the method, path and query, the JSON property names in the body, and what
 * each failing status becomes: null, a default value, an empty list, a failed result or an
 * exception. Other tests use hand-written fakes instead: an offline DSO store, a weather source, a
 * bUnit JS runtime for tutorials, and a real in-process ASP.NET Core SignalR host for the client
 * status hub.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Blazor.Model.SessionData;
using Blazor.Services.Api;
using Blazor.Services.Api.Admin;
using Blazor.Services.Api.AppInitialization;
using Blazor.Services.Api.Astronomy;
using Blazor.Services.Api.ATarget;
using Blazor.Services.Api.AUser;
using Blazor.Services.Api.Client;
using Blazor.Services.Api.Common;
using Blazor.Services.Api.DSO;
using Blazor.Services.Api.Master;
using Blazor.Services.Api.Scheduler;
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Targets;
using Blazor.Services.Api.Weather;
using Blazor.Services.Api.Weather.Interfaces;
using Blazor.Services.TelescopeSync;
using Blazor.Services.View.Helper;
using Blazor.Services.View.Logic;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Shared.Model.DTO.Admin;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.TelescopeSync;
using Shared.Model.DTO.Users;
using Shared.Model.DTO.Weather;
using Shared.Model.Enums;
using Shared.Model.Offline;

namespace Blazor.Tests;

public class BlazorServicesTests
{
    /// <summary>
    /// Records each request (method, path and query, body) and answers with the next queued
    /// status and JSON body.
    /// </summary>
    private sealed class RecordingHandler : HttpMessageHandler
    {
        /// <summary>
        /// A first-in, first-out queue: each request takes the next answer. The order of the Answer
        /// calls must therefore match the order in which the test calls the service.
        /// </summary>
        private readonly Queue<(HttpStatusCode Status, string Body)> _answers = new();
        /// <summary>
        /// Requests are kept in the order they arrive, so Requests[i] is the i-th request sent. The
        /// tests index into it on that basis.
        /// </summary>
        public List<(HttpMethod Method, string PathAndQuery, string? Body)> Requests { get; } = new();

        /// <summary>
        /// Returns the handler itself so that answers can be chained. A null body gives empty
        /// content. Any other body goes through JsonSerializer with default options, so property
        /// names stay exactly as written in the anonymous objects, whether camelCase or PascalCase.
        /// </summary>
        public RecordingHandler Answer(HttpStatusCode status, object? body = null)
        {
            // A plain string body is serialized too. For example, "No rows" becomes the JSON text
            // "\"No rows\"", quotes included, which is why the Telescopius test expects quotes in
            // ErrorMessage.
            _answers.Enqueue((status, body == null ? string.Empty : JsonSerializer.Serialize(body)));
            return this;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The body is read before the request is recorded. Requests without content, such as
            // GETs and DELETEs, record null.
            var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            // PathAndQuery leaves out the scheme and host, so assertions compare strings such as
            // "/api/ErrorLogs?count=5".
            Requests.Add((request.Method, request.RequestUri!.PathAndQuery, body));
            // Once the queue is empty, every further request gets 200 with the JSON literal null.
            // A call the test did not plan for therefore does not fail at the transport level.
            var (status, json) = _answers.Count > 0 ? _answers.Dequeue() : (HttpStatusCode.OK, "null");
            return new HttpResponseMessage(status)
            {
                RequestMessage = request,
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
        }

        /// <summary>
        /// Each call builds a new HttpClient over this same handler, so every client records into
        /// one list. The trailing slash in BaseAddress makes a relative URI append to the root
        /// instead of replacing its last segment.
        /// </summary>
        public HttpClient Client() => new(this) { BaseAddress = new Uri("https://backend.test/") };
    }

    /// <summary>
    /// Parses a recorded body so the test can check its JSON properties. The null-forgiving
    /// operator assumes the request had content; a null body would make the parse throw.
    /// </summary>
    private static JsonElement Json(string? body) => JsonDocument.Parse(body!).RootElement;

    [Fact]
    public async Task FilterApiService_lists_by_type_creates_and_maps_missing_and_failing_answers()
    {
        var filterId = Guid.NewGuid();
        // Four answers, used in order by list, create, get and delete. The NotFound answer goes to
        // the GET of the single filter, which is Requests[2] and is not checked further.
        var handler = new RecordingHandler()
            .Answer(HttpStatusCode.OK, new[] { new { id = filterId, name = "Nebulae" } })
            .Answer(HttpStatusCode.OK, new { id = filterId, name = "Mine" })
            .Answer(HttpStatusCode.NotFound)
            .Answer(HttpStatusCode.InternalServerError);
        var service = new FilterApiService(handler.Client(), NullLogger<FilterApiService>.Instance);

        var listed = await service.GetSavedFiltersAsync(QuickFilterType.SearchFilter);
        var created = await service.CreateSavedFilterAsync(new CreateSavedFilterDto { Name = "Mine", FilterType = QuickFilterType.CommunityTargets });
        var missing = await service.GetSavedFilterAsync(filterId);
        // The test expects the 500 answer to the delete to surface as an ApplicationException.
        await Assert.ThrowsAsync<ApplicationException>(() => service.DeleteSavedFilterAsync(filterId));

        Assert.Equal(filterId, Assert.Single(listed).Id);
        // In the query string the filter type is sent as its integer value. In the POST body it is
        // sent by name.
        Assert.Equal((HttpMethod.Get, $"/api/deepskyobjectsearch/saved-filters?filterType={(int)QuickFilterType.SearchFilter}"),
            (handler.Requests[0].Method, handler.Requests[0].PathAndQuery));
        Assert.Equal(HttpMethod.Post, handler.Requests[1].Method);
        Assert.Equal("/api/deepskyobjectsearch/saved-filters", handler.Requests[1].PathAndQuery);
        // Like the saved-filter calls of DeepSkyObjectSearchApiService: names as declared, enums by name.
        Assert.Equal("Mine", Json(handler.Requests[1].Body).GetProperty("Name").GetString());
        Assert.Equal("CommunityTargets", Json(handler.Requests[1].Body).GetProperty("FilterType").GetString());
        Assert.Equal("Mine", created.Name);
        // The test expects a 404 to be read as "no such filter" and returned as null, not thrown.
        Assert.Null(missing);
        // The delete is Requests[3] because the unchecked GET of the missing filter took index 2.
        Assert.Equal((HttpMethod.Delete, $"/api/deepskyobjectsearch/saved-filters/{filterId}"),
            (handler.Requests[3].Method, handler.Requests[3].PathAndQuery));
    }

    [Fact]
    public async Task DeepSkyObjectSearchApiService_posts_the_filter_and_wraps_an_error_status()
    {
        // The answer uses camelCase names, and the test expects them to reach the PascalCase
        // TotalCount property.
        var handler = new RecordingHandler()
            .Answer(HttpStatusCode.OK, new { totalCount = 2, page = 1, pageSize = 20, results = Array.Empty<object>() })
            .Answer(HttpStatusCode.BadGateway);
        var service = new DeepSkyObjectSearchApiService(handler.Client(), NullLogger<DeepSkyObjectSearchApiService>.Instance);

        var response = await service.SearchDeepSkyObjectsAsync(new DeepSkyObjectSearchFilterDto { SearchTerm = "M 31" });
        // A BadGateway answer is expected to arrive as an ApplicationException that wraps an
        // HttpRequestException, as checked at the end of the test.
        var error = await Assert.ThrowsAsync<ApplicationException>(() => service.SearchDeepSkyObjectsAsync(new DeepSkyObjectSearchFilterDto()));

        Assert.Equal(2, response.TotalCount);
        Assert.Equal((HttpMethod.Post, "/api/DeepSkyObjectSearch/search"), (handler.Requests[0].Method, handler.Requests[0].PathAndQuery));
        // Unlike the saved-filter body, this search body is expected in camelCase ("searchTerm").
        Assert.Equal("M 31", Json(handler.Requests[0].Body).GetProperty("searchTerm").GetString());
        Assert.IsType<HttpRequestException>(error.InnerException);
    }

    [Fact]
    public async Task ErrorLogApiService_posts_a_log_and_answers_an_empty_list_when_the_server_fails()
    {
        // Created answers the log POST. The 500 answers the later log query.
        var handler = new RecordingHandler()
            .Answer(HttpStatusCode.Created)
            .Answer(HttpStatusCode.InternalServerError);
        var service = new ErrorLogApiService(handler.Client(), NullLogger<ErrorLogApiService>.Instance);

        await service.LogErrorAsync(new ErrorLogDto { Level = "Error", Message = "boom" });
        // Here a server error is expected to produce an empty list, not an exception.
        var logs = await service.GetLogsAsync(5);

        Assert.Equal((HttpMethod.Post, "/api/ErrorLogs"), (handler.Requests[0].Method, handler.Requests[0].PathAndQuery));
        Assert.Equal("boom", Json(handler.Requests[0].Body).GetProperty("message").GetString());
        // The requested count travels as a query parameter.
        Assert.Equal("/api/ErrorLogs?count=5", handler.Requests[1].PathAndQuery);
        Assert.Empty(logs);
    }

    [Fact]
    public async Task UserPreferenceService_reads_a_stored_value_and_the_default_when_the_backend_refuses()
    {
        // The stored value is itself JSON text, a quoted string. The preference service is
        // expected to decode it to the plain string "tree".
        var handler = new RecordingHandler()
            .Answer(HttpStatusCode.OK, new { key = "view-mode", value = "\"tree\"" })
            .Answer(HttpStatusCode.Unauthorized);
        // The JS runtime is passed as null!, so neither preference read in this test may need it.
        var preferences = new UserPreferenceService(new UserKeyStorageApiService(handler.Client(), NullLogger<UserKeyStorageApiService>.Instance), null!);

        Assert.Equal("tree", await preferences.GetPreferenceAsync("view-mode", "cards"));
        // A signed-out page reads its preferences before any sign-in: the default, not a failure.
        Assert.Equal("cards", await preferences.GetPreferenceAsync("sort", "cards"));
        Assert.Equal("/api/userkeystorage/key/sort", handler.Requests[1].PathAndQuery);
    }

    [Fact]
    public async Task TargetReminderApiService_saves_a_reminder_and_reads_404_as_no_reminder()
    {
        var itemId = Guid.NewGuid();
        // Three answers, used in order: the saved reminder, a 404 for the lookup and a 401 for the
        // list.
        var handler = new RecordingHandler()
            .Answer(HttpStatusCode.OK, new { id = Guid.NewGuid(), targetListItemId = itemId, customMessage = "Orion rises" })
            .Answer(HttpStatusCode.NotFound)
            .Answer(HttpStatusCode.Unauthorized);
        var service = new TargetReminderApiService(handler.Client());

        var saved = await service.SaveReminderAsync(new TargetReminderDto { TargetListItemId = itemId, CustomMessage = "Orion rises" });
        var none = await service.GetReminderForTargetAsync(itemId);
        // An Unauthorized answer is expected to escape as a raw HttpRequestException. Several
        // other services in this file wrap such failures in ApplicationException instead.
        await Assert.ThrowsAsync<HttpRequestException>(() => service.GetUserRemindersAsync());

        Assert.Equal((HttpMethod.Post, "/api/targetreminder"), (handler.Requests[0].Method, handler.Requests[0].PathAndQuery));
        Assert.Equal(itemId, Json(handler.Requests[0].Body).GetProperty("targetListItemId").GetGuid());
        Assert.Equal(itemId, saved.TargetListItemId);
        Assert.Equal($"/api/targetreminder/target/{itemId}", handler.Requests[1].PathAndQuery);
        // The 404 for a target with no reminder is expected to give null.
        Assert.Null(none);
    }

    [Fact]
    public async Task SimbadObjectTypeApiService_reads_the_types_and_wraps_an_http_failure()
    {
        // The first answer is a one-element array of types; the second is a 503 for the repeated
        // call.
        var handler = new RecordingHandler()
            .Answer(HttpStatusCode.OK, new[] { new { label = "GxyCl", baseType = "Galaxy" } })
            .Answer(HttpStatusCode.ServiceUnavailable);
        var service = new SimbadObjectTypeApiService(handler.Client(), NullLogger<SimbadObjectTypeApiService>.Instance);

        var types = (await service.GetAllObjectTypesAsync()).ToList();
        // Calling the same method again uses the 503, which must come back wrapped with an
        // HttpRequestException inside.
        var error = await Assert.ThrowsAsync<ApplicationException>(() => service.GetAllObjectTypesAsync());

        Assert.Equal((HttpMethod.Get, "/api/simbad-object-types"), (handler.Requests[0].Method, handler.Requests[0].PathAndQuery));
        Assert.Equal("Galaxy", Assert.Single(types).BaseType);
        Assert.IsType<HttpRequestException>(error.InnerException);
    }

    [Fact]
    public async Task EquipmentApiService_posts_the_equipment_with_enum_names_and_wraps_an_error_status()
    {
        var id = Guid.NewGuid();
        var handler = new RecordingHandler()
            .Answer(HttpStatusCode.OK, new { id, nameOfEquipment = "Refractor" })
            .Answer(HttpStatusCode.InternalServerError);
        var service = new EquipmentApiService(handler.Client(), NullLogger<EquipmentApiService>.Instance);

        // Filters is filled through a collection initializer, which adds to the list the DTO
        // already holds.
        var created = await service.CreateEquipmentAsync(new EquipmentDto { NameOfEquipment = "Refractor", Filters = { ECameraFilter.Blue } });
        var error = await Assert.ThrowsAsync<ApplicationException>(() => service.GetAllEquipmentAsync());

        Assert.Equal((HttpMethod.Post, "/api/equipments"), (handler.Requests[0].Method, handler.Requests[0].PathAndQuery));
        Assert.Equal("Refractor", Json(handler.Requests[0].Body).GetProperty("nameOfEquipment").GetString());
        // Enum values inside the camelCase "filters" array are expected by name, for example
        // "Blue".
        Assert.Equal("Blue", Json(handler.Requests[0].Body).GetProperty("filters")[0].GetString());
        Assert.Equal(id, created!.Id);
        // The error answer belongs to the list GET, which is Requests[1].
        Assert.Equal((HttpMethod.Get, "/api/equipments"), (handler.Requests[1].Method, handler.Requests[1].PathAndQuery));
        Assert.IsType<HttpRequestException>(error.InnerException);
    }

    [Fact]
    public async Task UserApiService_updates_the_base_data_and_throws_the_servers_message()
    {
        var userId = Guid.NewGuid();
        var handler = new RecordingHandler()
            .Answer(HttpStatusCode.OK, new { UserId = userId, DisplayName = "Vega" })
            .Answer(HttpStatusCode.BadRequest, new { errors = new { DisplayName = new[] { "Name is taken." } }, title = "Invalid" });
        var service = new UserApiService(handler.Client(), NullLogger<UserApiService>.Instance);

        var updated = await service.UpdateUserBaseData(new UserBaseDTO { UserId = userId, DisplayName = "Vega" });
        var error = await Assert.ThrowsAsync<ApplicationException>(() => service.GetUserBaseData());

        // The user id from the DTO becomes a segment of the update path.
        Assert.Equal((HttpMethod.Post, $"/api/Users/{userId}/basedata/update"), (handler.Requests[0].Method, handler.Requests[0].PathAndQuery));
        Assert.Equal("Vega", Json(handler.Requests[0].Body).GetProperty("displayName").GetString());
        Assert.Equal("Vega", updated.DisplayName);
        Assert.Equal((HttpMethod.Get, "/api/Users/auth"), (handler.Requests[1].Method, handler.Requests[1].PathAndQuery));
        Assert.Equal("Name is taken.", error.Message);
    }

    [Fact]
    public async Task TelescopiusImportApiService_posts_the_csv_and_turns_an_error_status_into_a_failed_result()
    {
        var listId = Guid.NewGuid();
        var handler = new RecordingHandler()
            .Answer(HttpStatusCode.OK, new { Success = true, ImportedCount = 2, TargetListId = listId })
            .Answer(HttpStatusCode.BadRequest, "No rows");
        var service = new TelescopiusImportApiService(handler.Client());

        var imported = await service.ImportAsync(new TelescopiusImportRequestDto { CsvContent = "Catalogue Entry\nM 31", NewTargetListName = "Autumn" });
        // The second import uses the BadRequest answer and is expected to return a failed result
        // rather than throw.
        var failed = await service.ImportAsync(new TelescopiusImportRequestDto { CsvContent = "" });

        Assert.Equal((HttpMethod.Post, "/api/TargetListItem/import/telescopius"), (handler.Requests[0].Method, handler.Requests[0].PathAndQuery));
        Assert.Equal("Autumn", Json(handler.Requests[0].Body).GetProperty("newTargetListName").GetString());
        Assert.True(imported.Success);
        Assert.Equal(2, imported.ImportedCount);
        Assert.False(failed.Success);
        // The error message keeps the raw response text, JSON quotes included.
        Assert.Equal("\"No rows\"", failed.ErrorMessage);
    }

    [Fact]
    public async Task TelescopiusImportApiService_throws_when_the_preview_fails_instead_of_answering_no_rows()
    {
        // A single 500 answer for the preview POST.
        var handler = new RecordingHandler().Answer(HttpStatusCode.InternalServerError);
        var service = new TelescopiusImportApiService(handler.Client());

        // The import dialog shows a thrown preview failure as an error, not as "no valid targets".
        await Assert.ThrowsAsync<HttpRequestException>(() => service.PreviewAsync("Catalogue Entry\nM 31"));
        Assert.Equal((HttpMethod.Post, "/api/TargetListItem/import/telescopius/preview"), (handler.Requests[0].Method, handler.Requests[0].PathAndQuery));
    }

    /// <summary>
    /// A signed-in user's tutorials: preferences loaded at sign-in and kept in the key storage.
    /// </summary>
    private static async Task<TutorialService> Tutorials(BunitContext ctx)
    {
        // Loose mode makes JS interop calls that no test planned for return default values instead
        // of failing.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        var preferences = new UserPreferenceService(new MemoryKeyStorage(), ctx.JSInterop.JSRuntime);
        // Preferences are loaded before the tutorial service is built, as they would be at
        // sign-in.
        await preferences.InitializeAsync();
        return new TutorialService(preferences, ctx.JSInterop.JSRuntime, NullLogger<TutorialService>.Instance);
    }

    [Fact]
    public async Task TutorialService_keeps_offering_a_first_visit_tutorial_on_every_check_until_it_is_started()
    {
        using var ctx = new BunitContext();
        var tutorials = await Tutorials(ctx);

        // Two checks in a row with no start between them. The test expects the first-visit
        // tutorial in both results, so checking alone must not mark it as seen.
        var first = await tutorials.GetPendingTutorialsAsync();
        // A page re-rendering checks again before the user starts anything.
        var again = await tutorials.GetPendingTutorialsAsync();
        // Starting the tutorial is what removes it from the pending list.
        await tutorials.StartTutorialAsync("observatory_setup");
        var afterStart = await tutorials.GetPendingTutorialsAsync();

        Assert.Contains(first, t => t.Id == "observatory_setup");
        Assert.Contains(again, t => t.Id == "observatory_setup");
        Assert.DoesNotContain(afterStart, t => t.Id == "observatory_setup");
    }

    [Fact]
    public async Task TutorialService_offers_a_first_visit_tutorial_again_after_it_is_reset()
    {
        using var ctx = new BunitContext();
        var tutorials = await Tutorials(ctx);

        Assert.True(await tutorials.ShouldShowTutorialAsync("observatory_setup"));
        await tutorials.StartTutorialAsync("observatory_setup");
        // Starting and then resetting must bring the tutorial back, as the final assertion checks.
        await tutorials.ResetTutorialAsync("observatory_setup");

        Assert.True(await tutorials.ShouldShowTutorialAsync("observatory_setup"));
    }

    [Fact]
    public async Task RemoteCommandApiService_sends_a_command_and_answers_null_when_the_server_refuses()
    {
        var clientId = Guid.NewGuid();
        var commandId = Guid.NewGuid();
        // The first answer confirms the command; the Forbidden answer belongs to the second send.
        var handler = new RecordingHandler()
            .Answer(HttpStatusCode.OK, new { Id = commandId, ClientLicenseId = clientId })
            .Answer(HttpStatusCode.Forbidden);
        var service = new RemoteCommandApiService(handler.Client(), NullLogger<RemoteCommandApiService>.Instance);

        // ExpiresInMinutes is sent here but not checked; the test only checks clientLicenseId and
        // note in the camelCase body.
        var sent = await service.SendCommandAsync(new CreateRemoteCommandDto { ClientLicenseId = clientId, Note = "park", ExpiresInMinutes = 5 });
        var refused = await service.SendCommandAsync(new CreateRemoteCommandDto { ClientLicenseId = clientId });

        Assert.Equal((HttpMethod.Post, "/api/client/commands"), (handler.Requests[0].Method, handler.Requests[0].PathAndQuery));
        Assert.Equal(clientId, Json(handler.Requests[0].Body).GetProperty("clientLicenseId").GetGuid());
        Assert.Equal("park", Json(handler.Requests[0].Body).GetProperty("note").GetString());
        Assert.Equal(commandId, sent!.Id);
        // A refusal is expected to give null rather than an exception.
        Assert.Null(refused);
    }

    [Fact]
    public async Task WeatherApiService_reads_the_forecast_and_falls_back_to_neutral_days_on_an_error_status()
    {
        // Coordinates of their own: the service keeps forecasts in a cache shared by all instances.
        var handler = new RecordingHandler()
            .Answer(HttpStatusCode.OK, new { Latitude = 12.3456, Longitude = 7.5, Forecasts = new[] { new { Date = DateTime.UtcNow.Date, CloudCoverPercent = 35.0 } } })
            .Answer(HttpStatusCode.InternalServerError);
        var service = new WeatherApiService(handler.Client(), NullLogger<WeatherApiService>.Instance);

        // The caller asks for 30 days, but the expected query below carries days=14.
        var forecast = await service.GetForecastAsync(12.3456, 7.5, 30);
        // On an error status the test expects a neutral fallback: one day for each day asked for
        // (3 here), each with 0 cloud cover.
        var fallback = await service.GetForecastAsync(-33.8765, 151.25, 3);
        // The first coordinates again. Only two requests are recorded, so this answer has to come
        // from the cache.
        await service.GetForecastAsync(12.3456, 7.5, 30);

        Assert.Equal((HttpMethod.Get, "/api/weather/forecast?latitude=12.3456&longitude=7.5&days=14"), (handler.Requests[0].Method, handler.Requests[0].PathAndQuery));
        Assert.Equal(35.0, Assert.Single(forecast.Forecasts).CloudCoverPercent);
        Assert.Equal(3, fallback.Forecasts.Count);
        Assert.All(fallback.Forecasts, day => Assert.Equal(0, day.CloudCoverPercent));
        Assert.Equal(2, handler.Requests.Count);
    }

    /// <summary>
    /// Answers as the backend does: one day per requested day, from today.
    /// </summary>
    private sealed class ForecastFromToday : IWeatherApiService
    {
        /// <summary>
        /// Returns exactly `days` entries, dated from DateTime.Today onward, each rated 80.
        /// </summary>
        public Task<WeatherForecastResponseDto?> GetForecastAsync(double latitude, double longitude, int days = 7) =>
            Task.FromResult<WeatherForecastResponseDto?>(new WeatherForecastResponseDto
            {
                Forecasts = Enumerable.Range(0, days).Select(i => new WeatherForecastDto { Date = DateTime.Today.AddDays(i), ObservingQuality = 80 }).ToList()
            });
    }

    [Fact]
    public async Task WeatherDataService_rates_nights_that_lie_several_days_ahead()
    {
        var service = new WeatherDataService(new ForecastFromToday(), new SessionData());
        var nights = new[] { DateTime.Today.AddDays(5), DateTime.Today.AddDays(6) };

        // The nights lie 5 and 6 days ahead. Enumerable.Range(0, days) only reaches day 6 when
        // days is at least 7, so both nights appear only if the service asks the source for at
        // least 7 days.
        var quality = await service.LoadWeatherDataForDatesAsync(new ObservatoryDto { Id = Guid.NewGuid() }, nights);

        Assert.Equal(new double?[] { 80, 80 }, nights.Select(night => quality[night]));
    }

    [Fact]
    public async Task TelescopeStatusMonitorService_keeps_an_update_file_the_backend_refused()
    {
        // A fresh temporary directory, so the file layout below is the only content the monitor
        // sees.
        var syncDirectory = Directory.CreateTempSubdirectory().FullName;
        // The monitor is expected to look for update files under FromTelescope/updates inside the
        // sync directory.
        var updates = Directory.CreateDirectory(Path.Combine(syncDirectory, "FromTelescope", "updates")).FullName;
        File.WriteAllText(Path.Combine(updates, "m31.json"), JsonSerializer.Serialize(new TargetProgressUpdateDto { TargetName = "M 31" }));
        var handler = new RecordingHandler().Answer(HttpStatusCode.InternalServerError);
        var services = new ServiceCollection();
        // The service gets its client from IHttpClientFactory under the name "WebAPI". The
        // recording handler is plugged in as that client's primary handler.
        services.AddHttpClient("WebAPI", client => client.BaseAddress = new Uri("https://backend.test/")).ConfigurePrimaryHttpMessageHandler(() => handler);
        var service = new TelescopeStatusMonitorService(NullLogger<TelescopeStatusMonitorService>.Instance, services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>());

        var result = await service.ProcessPendingStatusFilesAsync(syncDirectory);

        // Exactly one POST is expected, for the one update file.
        Assert.Equal("/api/telescope-sync/target-update", Assert.Single(handler.Requests).PathAndQuery);
        Assert.Equal(1, result.FilesFailed);
        // The backend answered 500, so the file must still be on disk to be sent again later.
        Assert.True(File.Exists(Path.Combine(updates, "m31.json")));
        Directory.Delete(syncDirectory, true);
    }

    [Fact]
    public async Task AppInitializationApiService_reads_the_bulk_data_and_throws_the_servers_detail()
    {
        var handler = new RecordingHandler()
            .Answer(HttpStatusCode.OK, new { userBaseData = new { displayName = "Deneb" }, dsoCatalogs = new[] { "Messier", "NGC" } })
            .Answer(HttpStatusCode.ServiceUnavailable, new { title = "Unavailable", detail = "Database is starting." });
        var service = new AppInitializationApiService(handler.Client(), NullLogger<AppInitializationApiService>.Instance);

        var data = await service.GetBulkInitializationDataAsync();
        var error = await Assert.ThrowsAsync<ApplicationException>(() => service.GetBulkInitializationDataAsync());

        Assert.Equal((HttpMethod.Get, "/api/AppInitialization/bulk-data"), (handler.Requests[0].Method, handler.Requests[0].PathAndQuery));
        Assert.Equal("Deneb", data.UserBaseData.DisplayName);
        Assert.Equal(new[] { "Messier", "NGC" }, data.DSOCatalogs);
        Assert.Equal("Database is starting.", error.Message);
    }

    [Fact]
    public async Task ExposureTemplateApiService_reads_back_a_template_without_filter_definition_profile_equipment_or_observatory()
    {
        // All four optional ids are null in the answer. The test checks that such a template still
        // deserializes and keeps its nulls.
        var handler = new RecordingHandler().Answer(HttpStatusCode.OK, new[]
        {
            new { id = Guid.NewGuid(), name = "Ha 600s", filterDefinitionId = (Guid?)null, moonAvoidanceProfileId = (Guid?)null, equipmentId = (Guid?)null, observatoryId = (Guid?)null }
        });
        var service = new ExposureTemplateApiService(handler.Client(), NullLogger<ExposureTemplateApiService>.Instance);

        var template = Assert.Single((await service.GetTemplatesAsync())!);

        Assert.Equal("Ha 600s", template.Name);
        Assert.Null(template.FilterDefinitionId);
        Assert.Null(template.MoonAvoidanceProfileId);
    }

    [Fact]
    public async Task AstronomyApiService_loads_the_night_of_the_date_at_the_session_observatory_into_the_session()
    {
        var observatory = new ObservatoryDto { Id = Guid.NewGuid(), Name = "Backyard" };
        var night = new DateTime(2025, 3, 14);
        var handler = new RecordingHandler()
            .Answer(HttpStatusCode.OK, new { astronomicalData = new { date = night, moonIlluminatedFraction = 0.97 } });
        var session = new SessionData();
        var service = new AstronomyApiService(handler.Client(), NullLogger<AstronomyApiService>.Instance, session);

        // No observatory is selected yet, so this call is expected to send nothing at all.
        await service.LoadSingleAstronomicalDataPointForCurrentObservatoryAndSessionDate(night);
        Assert.Empty(handler.Requests);

        session.SelectedObservatory = observatory;
        await service.LoadSingleAstronomicalDataPointForCurrentObservatoryAndSessionDate(night);

        Assert.Equal((HttpMethod.Post, "/api/astronomy/astronomical-data-with-moon-avoidance"), (handler.Requests[0].Method, handler.Requests[0].PathAndQuery));
        // The whole observatory travels in the body; the test checks only its id.
        Assert.Equal(observatory.Id, Json(handler.Requests[0].Body).GetProperty("observatory").GetProperty("id").GetGuid());
        Assert.Equal(night, Json(handler.Requests[0].Body).GetProperty("selectedDate").GetDateTime());
        Assert.Equal(night, session.CurrentAstronomicalData.Date);
        Assert.Equal(0.97, session.CurrentAstronomicalData.MoonIlluminatedFraction);
        // After the load, the session must report that it already holds data for this date and
        // observatory.
        Assert.False(session.HasDifferentAstroData(night, observatory.Id));
    }

    /// <summary>
    /// An offline store whose readiness the test sets; it answers every search with its one
    /// response and counts the calls.
    /// </summary>
    private sealed class FakeOfflineStore : IIndexedDbDsoService
    {
        /// <summary>
        /// Set by the test, and returned as-is from InitializeAsync.
        /// </summary>
        public bool Ready { get; set; }
        public int InitializeCalls { get; private set; }
        public List<DeepSkyObjectSearchFilterDto> Searches { get; } = new();
        public DeepSkyObjectSearchResponseDto Response { get; } = new() { TotalCount = 7 };

        public Task<bool> InitializeAsync()
        {
            InitializeCalls++;
            return Task.FromResult(Ready);
        }

        /// <summary>
        /// Returns the same Response instance every time. Assert.Same can then prove that an answer
        /// came from the store and not from the backend.
        /// </summary>
        public Task<DeepSkyObjectSearchResponseDto> SearchAsync(DeepSkyObjectSearchFilterDto filterDto)
        {
            Searches.Add(filterDto);
            return Task.FromResult(Response);
        }

        /// <summary>
        /// Every other member throws NotSupportedException, so a test fails loudly if the hybrid
        /// service reaches any of them.
        /// </summary>
        public IDisposable UseInteractiveJsContext() => throw new NotSupportedException();
        public Task WarmupAsync() => throw new NotSupportedException();
        public Task<bool> StoreDsoDataAsync(List<OfflineDeepSkyObject> dsoObjects) => throw new NotSupportedException();
        public Task<List<OfflineDeepSkyObject>> GetAllDsoObjectsAsync() => throw new NotSupportedException();
        public Task<OfflineDeepSkyObject> GetByIdAsync(Guid id) => throw new NotSupportedException();
        public Task<bool> ClearDataAsync() => throw new NotSupportedException();
        public Task<int> GetCountAsync() => throw new NotSupportedException();
        public Task<string> GetDatabaseVersionAsync() => throw new NotSupportedException();
        public Task<bool> SetDatabaseVersionAsync(string version) => throw new NotSupportedException();
        public Task<bool> EnsureSeasonalObservabilityCacheAsync(DeepSkyObjectSearchFilterDto filterDto, bool forceRefresh = false, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task QueueSeasonalObservabilityCacheBuildAsync(ObservatoryDto observatory, int coverageDays, SeasonalObservabilityBuildOptions? buildOptions = null, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task DeleteSeasonalObservabilityCacheAsync(ObservatoryDto observatory, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<SeasonalObservabilityCacheInfo> GetSeasonalObservabilityCacheInfoAsync(ObservatoryDto observatory, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<IReadOnlyDictionary<DateTime, SeasonalCachedImagingDay>> GetCachedImagingDayLookupAsync(DeepSkyObjectDto dso, ObservatoryDto observatory, DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public IReadOnlyList<DsoPerformanceDiagnosticEntry> GetPerformanceDiagnostics() => throw new NotSupportedException();
        public void ClearPerformanceDiagnostics() => throw new NotSupportedException();
        public void CancelSeasonalObservabilityCacheBuild() => throw new NotSupportedException();
    }

    private static (HybridDsoSearchService Service, FakeOfflineStore Store, RecordingHandler Http) Hybrid(bool storeReady, string? enableOffline)
    {
        // One online answer with totalCount 3, used only when the search goes to the backend.
        var http = new RecordingHandler().Answer(HttpStatusCode.OK, new { totalCount = 3, results = Array.Empty<object>() });
        var store = new FakeOfflineStore { Ready = storeReady };
        var settings = new Dictionary<string, string?>();
        // The setting is added only when a value is given. A null therefore leaves the
        // configuration key absent, which tests the default.
        if (enableOffline != null)
        {
            settings["OfflineDatabase:EnableOfflineDatabase"] = enableOffline;
        }

        var service = new HybridDsoSearchService(
            new DeepSkyObjectSearchApiService(http.Client(), NullLogger<DeepSkyObjectSearchApiService>.Instance),
            store,
            new ConfigurationBuilder().AddInMemoryCollection(settings).Build(),
            NullLogger<HybridDsoSearchService>.Instance);
        return (service, store, http);
    }

    [Fact]
    public async Task HybridDsoSearchService_answers_from_the_ready_offline_store_without_calling_the_backend()
    {
        // A ready store with the setting absent is expected to answer offline. This implies the
        // offline path is on unless configured "false".
        var (service, store, http) = Hybrid(storeReady: true, enableOffline: null);

        var response = await service.SearchDeepSkyObjectsAsync(new DeepSkyObjectSearchFilterDto { SearchTerm = "NGC 7000" });

        Assert.Same(store.Response, response);
        Assert.Equal("NGC 7000", Assert.Single(store.Searches).SearchTerm);
        Assert.Empty(http.Requests);
    }

    /// <summary>
    /// Two ways to go online: a store that is not ready with default settings, and a ready store
    /// with the setting "false".
    /// </summary>
    [Theory]
    [InlineData(false, null)]
    [InlineData(true, "false")]
    public async Task HybridDsoSearchService_goes_online_when_the_store_is_not_ready_or_offline_search_is_off(bool storeReady, string? enableOffline)
    {
        var (service, store, http) = Hybrid(storeReady, enableOffline);

        var response = await service.SearchDeepSkyObjectsAsync(new DeepSkyObjectSearchFilterDto { SearchTerm = "M 42" });

        Assert.Equal(3, response.TotalCount);
        // In both cases the store must not be searched at all; the count of 3 comes from the
        // backend.
        Assert.Empty(store.Searches);
        Assert.Equal((HttpMethod.Post, "/api/DeepSkyObjectSearch/search"), (http.Requests.Single().Method, http.Requests.Single().PathAndQuery));
    }

    /// <summary>
    /// The hub the service connects to; it keeps the access token each connection brought.
    /// </summary>
    private sealed class ClientStatusTestHub : Hub
    {
        /// <summary>
        /// Static because SignalR creates a new hub instance for each invocation. The list outlives
        /// the tests in the process, so the test checks it with Contains rather than Single.
        /// </summary>
        public static readonly List<string?> Tokens = new();

        public override Task OnConnectedAsync()
        {
            var http = Context.GetHttpContext()!;
            lock (Tokens)
            {
                // The token is taken from the access_token query parameter if present; otherwise
                // it comes from the Authorization header with the "Bearer " prefix removed.
                Tokens.Add(http.Request.Query["access_token"].FirstOrDefault()
                           ?? http.Request.Headers.Authorization.FirstOrDefault()?.Replace("Bearer ", string.Empty));
            }

            return base.OnConnectedAsync();
        }
    }

    /// <summary>
    /// "WebAPI" clients on the test server, signed in the way the app's handlers sign requests in.
    /// </summary>
    private sealed class SignedInClientFactory(Uri backend, string token) : IHttpClientFactory
    {
        /// <summary>
        /// The requested name is ignored: every client points at the test server and signs its
        /// requests with the fixed token.
        /// </summary>
        public HttpClient CreateClient(string name) =>
            new(new BearerHandler(token) { InnerHandler = new HttpClientHandler() }) { BaseAddress = backend };

        private sealed class BearerHandler(string token) : DelegatingHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Sets the Authorization header on every outgoing request before passing it to the
                // inner HttpClientHandler.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                return base.SendAsync(request, cancellationToken);
            }
        }
    }

    [Fact]
    public async Task ClientStatusSignalRService_raises_its_events_for_hub_messages_and_connects_with_the_access_token()
    {
        var builder = WebApplication.CreateBuilder();
        // Port 0 lets the OS choose a free port. The chosen address is read back after start.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Services.AddSignalR();
        await using var app = builder.Build();
        // The hub is mapped at the path the service itself exposes, so the client connects to it.
        app.MapHub<ClientStatusTestHub>("/" + ClientStatusSignalRService.HubPath);
        await app.StartAsync();
        var address = new Uri(app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First() + "/");

        // The token reaches the hub only through this provider and the factory's "token-123".
        var tokenProvider = new SignalRAccessTokenProvider(new SignedInClientFactory(address, "token-123"));
        await using var service = new ClientStatusSignalRService(
            NullLogger<ClientStatusSignalRService>.Instance, new SessionData(), tokenProvider);

        // RunContinuationsAsynchronously keeps the test's continuations off the thread that
        // delivers the hub messages.
        var single = new TaskCompletionSource<ClientStatusDto>(TaskCreationOptions.RunContinuationsAsynchronously);
        var all = new TaskCompletionSource<List<ClientStatusDto>>(TaskCreationOptions.RunContinuationsAsynchronously);
        var command = new TaskCompletionSource<Guid>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The handlers are attached before connecting so that no message sent after the connection
        // can be missed.
        service.OnClientStatusUpdated += status => single.TrySetResult(status);
        service.OnAllClientStatusesUpdated += statuses => all.TrySetResult(statuses);
        service.OnCommandStatusUpdated += (clientId, _) => command.TrySetResult(clientId);

        await service.ConnectAsync();
        Assert.True(service.IsConnected);

        var clientId = Guid.NewGuid();
        var hub = app.Services.GetRequiredService<IHubContext<ClientStatusTestHub>>();
        // The method names sent here must match the names the service listens for. Otherwise the
        // completion sources never complete and the ten-second waits throw.
        await hub.Clients.All.SendAsync("ClientStatusUpdated", new ClientStatusDto { ClientLicenseId = clientId, ClientName = "Rig 1" });
        await hub.Clients.All.SendAsync("AllClientStatusesUpdated", new List<ClientStatusDto> { new() { ClientName = "A" }, new() { ClientName = "B" } });
        // Sent with two arguments, the client id and the update. The handler completes with the
        // client id only.
        await hub.Clients.All.SendAsync("CommandStatusUpdated", clientId, new CommandStatusUpdateDto());

        var timeout = TimeSpan.FromSeconds(10);
        var received = await single.Task.WaitAsync(timeout);
        Assert.Equal(clientId, received.ClientLicenseId);
        Assert.Equal("Rig 1", received.ClientName);
        Assert.Equal(new[] { "A", "B" }, (await all.Task.WaitAsync(timeout)).Select(s => s.ClientName));
        Assert.Equal(clientId, await command.Task.WaitAsync(timeout));
        // Taken under the same lock the hub uses when it adds tokens.
        lock (ClientStatusTestHub.Tokens)
        {
            Assert.Contains("token-123", ClientStatusTestHub.Tokens);
        }

        // After disconnecting, IsConnected must be false again.
        await service.DisconnectAsync();
        Assert.False(service.IsConnected);
    }
}
