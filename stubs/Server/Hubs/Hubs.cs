// Stand-in for the backend's SignalR hubs (used by ClientStatusSignalRService and
// GlobalSignalRService): the hubs the clients connect to, and a stand-in endpoint through which a
// run or test pushes a message (e.g. a client status update) to the connected clients.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace StubServer.Hubs;

/// <summary>Client status updates; the server only pushes to it.</summary>
public sealed class ClientStatusHub : CountedHub
{
    public ClientStatusHub(HubConnections connections) : base(connections) { }
}

/// <summary>Background search progress; clients join and leave the group of a search.</summary>
public sealed class SearchHub : CountedHub
{
    public SearchHub(HubConnections connections) : base(connections) { }

    public Task JoinSearchGroup(string searchId) => Groups.AddToGroupAsync(Context.ConnectionId, searchId);

    public Task LeaveSearchGroup(string searchId) => Groups.RemoveFromGroupAsync(Context.ConnectionId, searchId);
}

public abstract class CountedHub : Hub
{
    private readonly HubConnections _connections;

    protected CountedHub(HubConnections connections) => _connections = connections;

    public override Task OnConnectedAsync()
    {
        _connections.Add(GetType().Name, Context.ConnectionId);
        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        _connections.Remove(GetType().Name, Context.ConnectionId);
        return base.OnDisconnectedAsync(exception);
    }
}

/// <summary>The connections open on each hub, so a run can wait until the app is connected.</summary>
public sealed class HubConnections
{
    private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, byte>> _byHub = new();

    public void Add(string hub, string connectionId) => _byHub.GetOrAdd(hub, _ => new())[connectionId] = 0;

    public void Remove(string hub, string connectionId)
    {
        if (_byHub.TryGetValue(hub, out var set))
        {
            set.TryRemove(connectionId, out _);
        }
    }

    public int Count(string hub) => _byHub.TryGetValue(hub, out var set) ? set.Count : 0;
}

public static class HubEndpoints
{
    public static void MapStubHubs(this WebApplication app, string clientStatusPath, string searchPath)
    {
        app.MapHub<ClientStatusHub>(clientStatusPath);
        app.MapHub<SearchHub>(searchPath);

        // POST /stub/hubs/{clientstatus|search}/{method}[?group=G][&user=U] with a JSON body: an
        // array is the method's arguments, any other value its one argument, no body none.
        app.MapPost("/stub/hubs/{hub}/{method}", async (string hub, string method, HttpRequest request, IServiceProvider services) =>
        {
            var clients = Clients(hub, services);
            if (clients is null)
            {
                return Results.NotFound($"No hub named {hub}");
            }

            object?[] arguments;
            try
            {
                using var reader = new StreamReader(request.Body);
                var text = await reader.ReadToEndAsync();
                arguments = string.IsNullOrWhiteSpace(text)
                    ? []
                    : JsonDocument.Parse(text).RootElement.Clone() switch
                    {
                        { ValueKind: JsonValueKind.Array } array => array.EnumerateArray().Select(e => (object?)e).ToArray(),
                        var single => [single]
                    };
            }
            catch (JsonException)
            {
                return Results.BadRequest("Body is not JSON");
            }

            string group = request.Query["group"].ToString();
            string user = request.Query["user"].ToString();
            var target = group.Length > 0 ? clients.Group(group) : user.Length > 0 ? clients.User(user) : clients.All;
            await target.SendCoreAsync(method, arguments);

            var connections = services.GetRequiredService<HubConnections>().Count(HubTypeName(hub)!);
            return Results.Json(new { hub, method, arguments = arguments.Length, connections }, statusCode: StatusCodes.Status202Accepted);
        });

        app.MapGet("/stub/hubs/{hub}", (string hub, HubConnections connections) =>
            HubTypeName(hub) is { } name ? Results.Json(new { hub, connections = connections.Count(name) }) : Results.NotFound());
    }

    private static string? HubTypeName(string hub) => hub.ToLowerInvariant() switch
    {
        "clientstatus" => nameof(ClientStatusHub),
        "search" => nameof(SearchHub),
        _ => null
    };

    private static IHubClients? Clients(string hub, IServiceProvider services) => hub.ToLowerInvariant() switch
    {
        "clientstatus" => services.GetRequiredService<IHubContext<ClientStatusHub>>().Clients,
        "search" => services.GetRequiredService<IHubContext<SearchHub>>().Clients,
        _ => null
    };
}
