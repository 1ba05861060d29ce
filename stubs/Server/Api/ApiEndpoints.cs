// Stand-in for the backend web API (the app's BackendUrl, HttpClients "WebAPI" and "PublicAPI"):
// routes under the store prefixes keep and give back JSON documents. Billing and subscription
// routes answer "unpaid" unless a test's own call to /stub/billing sets otherwise; client licence
// activation and validation are always refused.
using System.Collections.Concurrent;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StubServer.Api;

public sealed class ApiRules
{
    public required Regex Billing { get; init; }
    public required Regex Licence { get; init; }
    public required Regex LicenceAction { get; init; }
    /// <summary>(pattern, body) pairs a GET on a billing route answers; the first match wins.</summary>
    public required IReadOnlyList<(Regex Match, JsonNode Body)> Unpaid { get; init; }

    public bool IsBilling(string route) => Billing.IsMatch(route);

    public bool IsLicenceCheck(string route) => Licence.IsMatch(route) && LicenceAction.IsMatch(route);
}

public static class ApiEndpoints
{
    /// <summary>What tests set for billing routes through /stub/billing.</summary>
    private static readonly ConcurrentDictionary<string, JsonNode> BillingSet = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Seed entries keyed "POST route": what the backend answers to a POST that asks rather than
    /// stores, or a { "$ref": "route" } to answer with the document there. Such a POST keeps
    /// nothing.
    /// </summary>
    private static readonly ConcurrentDictionary<string, JsonNode> PostAnswers = new(StringComparer.OrdinalIgnoreCase);

    public static ApiRules LoadRules(IConfiguration configuration, string baseDirectory)
    {
        const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        var unpaidPath = Path.Combine(baseDirectory, configuration["Billing:UnpaidFile"] ?? "unpaid.json");
        var unpaid = (JsonNode.Parse(File.ReadAllText(unpaidPath), null, DocumentStore.ReadOptions) as JsonArray ?? [])
            .OfType<JsonObject>()
            .Select(e => (new Regex((string?)e["match"] ?? string.Empty, options), e["body"] ?? new JsonObject()))
            .ToList();

        return new ApiRules
        {
            Billing = new Regex(configuration["Billing:RoutePattern"] ?? "subscription|billing", options),
            Licence = new Regex(configuration["Licence:RoutePattern"] ?? "licen[cs]e", options),
            LicenceAction = new Regex(configuration["Licence:ActionPattern"] ?? "(^|/)((re)?activat|validat|verif)", options),
            Unpaid = unpaid
        };
    }

    /// <summary>Loads the run's seed file (an object of route -> body) into the store.</summary>
    public static void LoadSeed(DocumentStore store, ApiRules rules, string seedFile, ILogger logger)
    {
        var seed = JsonNode.Parse(File.ReadAllText(seedFile), null, DocumentStore.ReadOptions) as JsonObject
            ?? throw new InvalidOperationException($"Seed file {seedFile} must hold a JSON object of route -> body.");
        foreach (var (route, body) in seed)
        {
            if (route.StartsWith("POST ", StringComparison.OrdinalIgnoreCase) && body is not null)
            {
                PostAnswers[DocumentStore.Normalize(route[5..])] = body.DeepClone();
                continue;
            }

            var key = DocumentStore.Normalize(route);
            if (rules.IsBilling(key) || rules.IsLicenceCheck(key))
            {
                logger.LogWarning("Seed entry {Route} left out: billing and licence checks are not set by seed data", key);
                continue;
            }

            if (body is not null)
            {
                store.Seed(key, body.DeepClone());
            }
        }

        logger.LogInformation("Seeded {Count} routes from {SeedFile}", seed.Count, seedFile);
    }

    public static void MapApi(this WebApplication app, DocumentStore store, ApiRules rules, IEnumerable<string> prefixes)
    {
        // Typed as Func so the result is written (a bare lambda would bind as a RequestDelegate).
        Func<HttpContext, Task<IResult>> handler = context => Handle(context, store, rules);
        foreach (var prefix in prefixes.Select(p => p.Trim('/')).Where(p => p.Length > 0))
        {
            app.MapMethods("/" + prefix + "/{**rest}", ["GET", "POST", "PUT", "PATCH", "DELETE"], handler);
        }

        // The calls a run or test makes on its own: set what billing routes answer, list what is kept.
        app.MapPut("/stub/billing/{**route}", async (string route, HttpRequest request) =>
        {
            var body = await ReadBody(request);
            if (body is null)
            {
                return Results.BadRequest("JSON body expected");
            }

            BillingSet[DocumentStore.Normalize(route)] = body;
            return Results.Ok(body);
        });
        app.MapDelete("/stub/billing/{**route}", (string route) =>
            BillingSet.TryRemove(DocumentStore.Normalize(route), out _) ? Results.NoContent() : Results.NotFound());
        app.MapGet("/stub/store", () => Results.Json(store.Routes()));

        // The profile picture: the posted file is kept in the profile as a data URL, which the app
        // shows as the picture; DELETE clears it. Both answer the profile.
        app.MapPost("/api/users/profile/image", async (HttpRequest request) =>
        {
            var file = request.HasFormContentType ? (await request.ReadFormAsync()).Files.GetFile("file") : null;
            if (file is null)
            {
                return Results.BadRequest("A form file \"file\" is expected");
            }

            using var data = new MemoryStream();
            await file.CopyToAsync(data);
            return Json(SetProfileImage(store, $"data:{file.ContentType};base64,{Convert.ToBase64String(data.ToArray())}"));
        });
        app.MapDelete("/api/users/profile/image", () => Json(SetProfileImage(store, null)));
    }

    private static JsonNode SetProfileImage(DocumentStore store, string? url)
    {
        var profile = store.Get("api/users/profile") as JsonObject ?? new JsonObject();
        profile["profileImageUrl"] = url;
        return store.Put("api/users/profile", profile, merge: false);
    }

    private static async Task<IResult> Handle(HttpContext context, DocumentStore store, ApiRules rules)
    {
        var request = context.Request;
        var route = DocumentStore.Normalize(request.Path.Value ?? string.Empty);

        if (rules.IsLicenceCheck(route))
        {
            return Results.Problem(statusCode: StatusCodes.Status403Forbidden,
                title: "Client licence activation and validation are refused by this server.");
        }

        if (rules.IsBilling(route))
        {
            if (!HttpMethods.IsGet(request.Method))
            {
                return Results.Problem(statusCode: StatusCodes.Status402PaymentRequired,
                    title: "No payment can be made on this server.");
            }

            return Billing(rules, route) is { } billing ? Json(billing) : Results.NotFound();
        }

        if (HttpMethods.IsPost(request.Method) && PostAnswers.TryGetValue(route, out var answer))
        {
            var answered = DocumentStore.Reference(answer) is { } target ? store.Get(target) : answer;
            return answered is null ? Results.NotFound() : Json(answered);
        }

        if (HttpMethods.IsGet(request.Method))
        {
            var document = store.Get(route);
            // A "count" route beside a collection answers how many of its items the query keeps.
            if (document is null && route.EndsWith("/count", StringComparison.OrdinalIgnoreCase) && store.Get(route[..^6]) is JsonArray counted)
            {
                return Json(JsonValue.Create(Query(counted, request.Query, page: false).Count));
            }

            return document is null ? Results.NotFound() : Json(document is JsonArray list ? Query(list, request.Query, page: true) : document);
        }

        if (HttpMethods.IsDelete(request.Method))
        {
            return store.Delete(route) ? Results.NoContent() : Results.NotFound();
        }

        JsonNode? body;
        try
        {
            body = await ReadBody(request);
        }
        catch (JsonException)
        {
            return Results.BadRequest("Body is not JSON");
        }

        if (body is null)
        {
            // Nothing to keep (e.g. a POST with no body).
            return Results.NoContent();
        }

        if (HttpMethods.IsPost(request.Method))
        {
            var kept = store.Post(route, body);
            return Json(kept, StatusCodes.Status201Created);
        }

        if (HttpMethods.IsPut(request.Method) && body is JsonObject update)
        {
            return Json(Update(store, route, update));
        }

        return Json(store.Put(route, body, merge: HttpMethods.IsPatch(request.Method)));
    }

    /// <summary>What a GET on a billing route answers: what a test set there, else the unpaid answer.</summary>
    internal static JsonNode? Billing(ApiRules rules, string route) =>
        BillingSet.TryGetValue(route, out var set) ? set : rules.Unpaid.FirstOrDefault(u => u.Match.IsMatch(route)).Body;

    /// <summary>
    /// A PUT updates what is kept, as the app's update DTOs mean it: the fields it sets replace
    /// the kept ones, and a field it leaves null, empty (a list) or out keeps its kept value; so do
    /// the fields of the listed items that carry a kept item's id.
    /// </summary>
    internal static JsonNode Update(DocumentStore store, string route, JsonObject update)
    {
        static void DropUnset(JsonObject sent)
        {
            foreach (var name in sent.Where(p => p.Value is null or JsonArray { Count: 0 }).Select(p => p.Key).ToList())
            {
                sent.Remove(name);
            }

            foreach (var item in sent.Select(p => p.Value).OfType<JsonArray>().SelectMany(a => a).OfType<JsonObject>())
            {
                DropUnset(item);
            }
        }

        DropUnset(update);
        return store.Put(route, update, merge: true);
    }

    /// <summary>
    /// The items of a collection a GET's query keeps: with a search text (searchText, searchTerm or
    /// query) those any of whose string fields hold it, ignoring case; paged by skip and take, or by
    /// pageNumber (or page) and pageSize.
    /// </summary>
    private static JsonArray Query(JsonArray items, IQueryCollection query, bool page)
    {
        var text = new[] { "searchText", "searchTerm", "query" }.Select(k => query[k].ToString()).FirstOrDefault(t => t.Length > 0);
        var kept = items.Where(i => text is null || (i is JsonObject o && o.Any(p =>
            p.Value is JsonValue v && v.TryGetValue<string>(out var s) && s.Contains(text, StringComparison.OrdinalIgnoreCase))));
        if (page)
        {
            int Number(params string[] keys) => keys.Select(k => int.TryParse(query[k], out var n) ? n : -1).FirstOrDefault(n => n >= 0, -1);
            var (skip, take, size) = (Number("skip"), Number("take"), Number("pageSize"));
            if (size > 0)
            {
                (skip, take) = ((Math.Max(1, Number("pageNumber", "page")) - 1) * size, size);
            }

            kept = kept.Skip(Math.Max(0, skip)).Take(take >= 0 ? take : int.MaxValue);
        }

        return new JsonArray(kept.Select(i => i?.DeepClone()).ToArray());
    }

    private static async Task<JsonNode?> ReadBody(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        var text = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text, null, DocumentStore.ReadOptions);
    }

    private static readonly JsonSerializerOptions WriteOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private static IResult Json(JsonNode node, int status = StatusCodes.Status200OK) =>
        Results.Text(node.ToJsonString(WriteOptions), "application/json", statusCode: status);
}
