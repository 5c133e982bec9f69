// Opens a SQLite store, adds an agency and its administrator, then uses two parameter services
// as that user and one as a user without the right. Given the URL of a started tool-server stand-in,
// it also runs the OMS agency bot once against it.
using System.Security.Claims;
using BlazorParameter.Back.Services.Implementations;
using BlazorParameter.Commons.Interfaces;
using Dravotra.Communs.Back.Services;
using Dravotra.Communs.Back.Services.Bots;
using Dravotra.Communs.Models.Entities;
using Dravotra.Utilisateurs.Abstractions.IServices;
using Dravotra.Utilisateurs.Models.Entities;
using Dravotra.Utilisateurs.Models.Roles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Nabu.Data;

// In-memory SQLite store; it and the provider below are disposed when the program ends.
using var dao = new Dao("Data Source=:memory:", typeof(LoginService).Assembly);
// Open generic registrations cover every entity and model pairing the CRUD services are resolved
// for, and ILogger<> maps to NullLogger<>, which discards all logs. The two parameter services are
// registered by concrete type, which is how they are fetched below.
using var services = new ServiceCollection()
    .AddSingleton<IDao>(dao)
    .AddSingleton(typeof(ILogger<>), typeof(NullLogger<>))
    .AddSingleton<ILoginService, LoginService>()
    .AddSingleton(typeof(IReadService<,,>), typeof(ReadService<,,>))
    .AddSingleton(typeof(ICreateService<,>), typeof(CreateService<,>))
    .AddSingleton(typeof(IUpdateService<,,>), typeof(UpdateService<,,>))
    .AddSingleton(typeof(IDeleteService<,>), typeof(DeleteService<,>))
    .AddSingleton<GestionClientService>()
    .AddSingleton<GestionNumeroAffaireService>()
    .BuildServiceProvider();

await dao.AddAsync(new Agence { Id = "A1", Identifiant = "lyon", NomBu = "Lyon", NumeroBu = "69" });
await dao.AddAsync(new List<User>
{
    new() { Id = "U1", Identifiant = "mdurand", Nom = "Durand", Prenom = "Marie", IdAgencePrincipale = "A1" },
    new() { Id = "U2", Identifiant = "pmartin", Nom = "Martin", Prenom = "Paul", IdAgencePrincipale = "A1" }
});
// Only U1 gets a role: AdministrateurAgence, scoped to A1 through RoleIdentityValue. U2 has none,
// and that is what separates the two runs below.
await dao.AddAsync(new Role { IdUser = "U1", RoleFullName = typeof(AdministrateurAgence).FullName!, RoleIdentityValue = "A1" });
await dao.AddAsync(new Service { Id = "S1", Name = "Travaux", IdAgence = "A1", Enabled = true });
// The case numbers below point at T1, so the listing shows its code TRX.
await dao.AddAsync(new TableauDeBord { Id = "T1", Code = "TRX", Name = "Chantiers", IdAgence = "A1", ServiceId = "S1", Enabled = true });

// LoginService finds the User whose Identifiant equals the name claim, and the non-empty
// authentication type makes the identity count as authenticated.
ClaimsPrincipal As(string identifiant) => new(new ClaimsIdentity([new Claim(ClaimTypes.Name, identifiant)], "example"));

var clients = services.GetRequiredService<GestionClientService>();
// An empty EditClientData has a blank Id, so GetEntity gives the client a new GUID.
await clients.AddOrUpdateClient(new(), "A1", As("mdurand"));
foreach (var client in await clients.ReadClients(new(), As("mdurand")))
    Console.WriteLine($"Client {client.Id} créé par {client.Createur}");

var numeros = services.GetRequiredService<GestionNumeroAffaireService>();
var result = await numeros.AddOrUpdateNumeroAffaire(new() { Numero = "NA-2026-001", Description = "Pont", AgenceId = "A1", TableauDeBordId = "T1" }, As("mdurand"));
Console.WriteLine($"Numéro d'affaire ajouté : {result.Succeed}");
foreach (var numero in (await numeros.GetApiPanigationContainer(new() { PageSize = 10 })).Datas)
    Console.WriteLine($"Numéro d'affaire {numero.Numero} ({numero.Description}) sur {numero.CodeTableauDeBord}, créé le {numero.Creation:d}");

// Same agency and dashboard as the first number, but acting as pmartin, who has no role on A1.
var refused = await numeros.AddOrUpdateNumeroAffaire(new() { Numero = "NA-2026-002", AgenceId = "A1", TableauDeBordId = "T1" }, As("pmartin"));
Console.WriteLine($"Pour pmartin : {refused.ErrorDetails}");

if (args.Length > 0)
{
    // SendToOms posts to the BaseUri of each active OMS ToolInfo, so this row must exist before
    // the bot runs.
    await dao.AddAsync(new ToolInfo { IdAgence = "A1", Tool = EDravotraTool.OMS, BaseUri = args[0], IsActive = true });
    // The bot and its role service share this dao, so they see the row just added.
    await new SyncOMSAgenciesBotService(dao, new GestionRoleDravotraService(dao)).RunOnce();
    Console.WriteLine($"Agences envoyées à OMS ({args[0]})");
}
