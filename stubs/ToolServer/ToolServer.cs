// Stand-in for a Dravotra tool server (the portal, OMS...): answers whether a user can be disabled,
// and takes the OMS synchronisation posts, keeping and printing what each one brought.
// Start: dotnet run --project stubs/ToolServer -- <port> [identifiant,identifiant... of the users with open items]
using System.Collections.Concurrent;
using System.Text.Json;

namespace Stubs.ToolServer;

public sealed class ToolServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    /// <summary>What each synchronisation post brought: the resource, and the first property (the id) of each item.</summary>
    public ConcurrentQueue<(string Resource, string[] Ids)> Received { get; } = new();

    public string Url => _app.Urls.First();

    public ToolServer(int port, IReadOnlyCollection<string> usersWithOpenItems)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.ClearProviders();
        _app = builder.Build();
        _app.MapGet("api/EditionUserDravotra/CheckUserCanBeDisable", (string identifiant, string idAgence, int tool) =>
            usersWithOpenItems.Contains(identifiant)
                ? new { IsOk = false, TextFormat = $"{identifiant} a encore des éléments ouverts (outil {tool}, agence {idAgence})" }
                : new { IsOk = true, TextFormat = "" });
        _app.MapPost("api/Synchronisation/{resource}", (string resource, JsonElement[] items) =>
        {
            var ids = items.Select(i => i.EnumerateObject().First().Value.ToString()).ToArray();
            Received.Enqueue((resource, ids));
            Console.WriteLine($"{resource} : {ids.Length} reçu(s) [{string.Join(", ", ids)}]");
        });
    }

    public Task StartAsync() => _app.StartAsync();

    public ValueTask DisposeAsync() => _app.DisposeAsync();

    public static async Task Main(string[] args)
    {
        await using var server = new ToolServer(int.Parse(args[0]), args.Length > 1 ? args[1].Split(',') : []);
        await server.StartAsync();
        Console.WriteLine($"Serveur d'outil sur {server.Url}");
        await server._app.WaitForShutdownAsync();
    }
}
