// Stand-in for the three servers the desktop app talks to, in one app on 127.0.0.1: the backend
// web API (Api/), the OpenID Connect sign-in server (SignIn/, on https with a self-signed
// certificate) and the backend's SignalR hubs (Hubs/). Settings: server.settings.json, which any
// command line argument overrides (e.g. --Urls, --Store:SeedFile, --Certificates:Directory).
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.FileProviders;
using StubServer;
using StubServer.Api;
using StubServer.Hubs;
using StubServer.SignIn;

var builder = WebApplication.CreateBuilder(args);

// appsettings.json beside this project is the desktop app's; this server reads server.settings.json.
var sources = builder.Configuration.Sources;
foreach (var source in sources.OfType<JsonConfigurationSource>().Where(s => s.Path?.StartsWith("appsettings", StringComparison.OrdinalIgnoreCase) == true).ToList())
{
    sources.Remove(source);
}

sources.Insert(0, new JsonConfigurationSource
{
    Path = "server.settings.json",
    Optional = false,
    FileProvider = new PhysicalFileProvider(AppContext.BaseDirectory)
});

var configuration = builder.Configuration;
var urls = (configuration["Urls"] ?? "https://127.0.0.1:7443").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
foreach (var url in urls)
{
    if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.IsLoopback)
    {
        throw new InvalidOperationException($"Urls must be 127.0.0.1 or localhost addresses: {url}");
    }
}

builder.WebHost.UseUrls(urls);

var certificateDirectory = configuration["Certificates:Directory"] is { Length: > 0 } dir
    ? Path.GetFullPath(dir)
    : Path.Combine(builder.Environment.ContentRootPath, "certs");
using (var loggerFactory = LoggerFactory.Create(l => l.AddConsole()))
{
    var certificate = ServerCertificate.LoadOrCreate(certificateDirectory, loggerFactory.CreateLogger("StubServer"));
    builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));
}

var signIn = configuration.GetSection("SignIn").Get<SignInSettings>() ?? new SignInSettings();
var tokens = new TokenIssuer(certificateDirectory);

builder.Services.AddSignalR();
builder.Services.AddSingleton<HubConnections>();
builder.Services.AddSingleton<IUserIdProvider, SubjectUserIdProvider>();

var app = builder.Build();

var store = new DocumentStore();
var rules = ApiEndpoints.LoadRules(configuration, AppContext.BaseDirectory);
if (configuration["Store:SeedFile"] is { Length: > 0 } seedFile)
{
    ApiEndpoints.LoadSeed(store, rules, Path.GetFullPath(seedFile), app.Logger);
}

// Bearer tokens: one this server's sign-in part issued (and still in date) is taken; any other is
// refused with 401. Requests without one go on unsigned, as the app's "PublicAPI" calls do.
// SignalR clients may give theirs as the access_token query value.
app.Use(async (context, next) =>
{
    string? token = null;
    var header = context.Request.Headers.Authorization.ToString();
    if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
    {
        token = header["Bearer ".Length..].Trim();
    }
    else if (context.Request.Query["access_token"].ToString() is { Length: > 0 } queryToken)
    {
        token = queryToken;
    }

    if (token is not null)
    {
        var payload = tokens.ReadAccessToken(token, signIn.Realm);
        if (payload is null)
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            context.Response.Headers.WWWAuthenticate = "Bearer error=\"invalid_token\"";
            return;
        }

        context.User = TokenIssuer.ToPrincipal(payload);
    }

    await next(context);
});

app.MapGet("/stub/health", () => Results.Json(new { status = "ok", certificate = Path.Combine(certificateDirectory, ServerCertificate.CrtName) }));
// A blank image the example seed's entries point at where the backend holds pictures from outside.
app.MapGet("/stub/placeholder.svg", () => Results.Text(
    "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1280\" height=\"720\"><rect width=\"100%\" height=\"100%\" fill=\"#1e293b\"/></svg>",
    "image/svg+xml"));
app.MapSignIn(signIn, tokens);
app.MapComputed(store, rules);
app.MapApi(store, rules, configuration.GetSection("Store:RoutePrefixes").Get<string[]>() ?? ["api"]);
app.MapStubHubs(configuration["SignalR:ClientStatusHubPath"] ?? "/hubs/clientstatus",
    configuration["SignalR:SearchHubPath"] ?? "/hubs/search");

app.Logger.LogInformation("Stand-in server on {Urls}; certificate {Certificate}", string.Join(", ", urls),
    Path.Combine(certificateDirectory, ServerCertificate.CrtName));
app.Run();

/// <summary>SignalR users are told apart by the token's "sub".</summary>
internal sealed class SubjectUserIdProvider : IUserIdProvider
{
    public string? GetUserId(HubConnectionContext connection) => connection.User?.FindFirst("sub")?.Value;
}
