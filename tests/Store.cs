/*
 * Builds a test fixture: one Dao over an in-memory SQLite database, a dependency-injection
 * container that registers that Dao and the back-end services as singletons, and a seed of two
 * agencies, one administrator, one service and one board. Tests get services through Get and
 * callers through As. They can add users or roles with AddUser and Grant. Disposing releases the
 * container, then the Dao.
 */
using System.Security.Claims;
using BlazorParameter.Back.Services.Implementations;
using BlazorParameter.Commons.Interfaces;
using Dravotra.Communs.Back.Services;
using Dravotra.Utilisateurs.Abstractions.IServices;
using Dravotra.Utilisateurs.Models.Entities;
using Dravotra.Utilisateurs.Models.Roles;
using Humbaba.Authorization.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Nabu.Data;

namespace Dravotra.Communs.Back.Tests;

/// <summary>
/// A SQLite store in memory with the services joined as a host joins them, and a small seed:
/// agency A1 (and A2), user "admin" administrator of A1, service S1 of A1 and board T1 of S1.
/// </summary>
public sealed class Store : IDisposable
{
    private readonly ServiceProvider _provider;

    public Dao Dao { get; } = new("Data Source=:memory:", typeof(LoginService).Assembly);

    public Store()
    {
        _provider = new ServiceCollection()
            .AddSingleton<IDao>(Dao)
            .AddSingleton(typeof(ILogger<>), typeof(NullLogger<>))
            .AddSingleton<LoginService>()
            .AddSingleton<ILoginService>(sp => sp.GetRequiredService<LoginService>())
            .AddSingleton<IHumbabaRoleProvider>(sp => sp.GetRequiredService<LoginService>())
            .AddSingleton<IHumbabaAuthorizationService, HumbabaAuthorizationService>()
            .AddSingleton(typeof(IReadService<,,>), typeof(ReadService<,,>))
            .AddSingleton(typeof(ICreateService<,>), typeof(CreateService<,>))
            .AddSingleton(typeof(IUpdateService<,,>), typeof(UpdateService<,,>))
            .AddSingleton(typeof(IDeleteService<,>), typeof(DeleteService<,>))
            .AddSingleton<IGestionRoleDravotraService, GestionRoleDravotraService>()
            .BuildServiceProvider();
        // Seeding blocks with Wait because a constructor cannot await, so the rows exist before
        // any test body runs.
        Dao.AddAsync(new List<Agence>
        {
            new() { Id = "A1", Identifiant = "agence-1", NomBu = "Nord", NumeroBu = "01" },
            new() { Id = "A2", Identifiant = "agence-2", NomBu = "Sud", NumeroBu = "02" }
        }).Wait();
        AddUser("admin", "A1").Wait();
        Grant<AdministrateurAgence>("admin", "A1").Wait();
        Dao.AddAsync(new Service { Id = "S1", Name = "Travaux", IdAgence = "A1", Enabled = true }).Wait();
        Dao.AddAsync(new TableauDeBord { Id = "T1", Code = "TDB1", Name = "Chantiers", IdAgence = "A1", ServiceId = "S1", Enabled = true }).Wait();
    }

    /// <summary>
    /// Returns a registered service, or builds a new instance of an unregistered class, taking its
    /// constructor arguments from the container.
    /// </summary>
    public T Get<T>() => ActivatorUtilities.GetServiceOrCreateInstance<T>(_provider);

    /// <summary>
    /// The principal carries only a Name claim; giving an authentication type marks the identity as
    /// authenticated.
    /// </summary>
    public static ClaimsPrincipal As(string identifiant) => new(new ClaimsIdentity([new Claim(ClaimTypes.Name, identifiant)], "test"));

    /// <summary>
    /// The user Id equals the identifier, with one enabled agency link; AddUser("chef", "A1", "S1")
    /// gives link Id "chef-A1" with IdService "S1".
    /// </summary>
    public Task AddUser(string identifiant, string agence, string? service = null) =>
        Dao.AddAsync(new User
        {
            Id = identifiant, Identifiant = identifiant, Nom = identifiant.ToUpper(), Prenom = "P", IdAgencePrincipale = agence,
            UserAgenceLinks = [new() { Id = $"{identifiant}-{agence}", IdAgence = agence, IdService = service, Enabled = true }]
        });

    /// <summary>
    /// Stores the role by its type's full name, with the agency as identity value, for the Portail
    /// tool.
    /// </summary>
    public Task Grant<TRole>(string identifiant, string agence) where TRole : AbstractDravotraRole =>
        Dao.AddAsync(new Role { IdUser = identifiant, RoleFullName = typeof(TRole).FullName!, RoleIdentityValue = agence, Tool = EDravotraTool.Portail });

    public void Dispose()
    {
        // The container does not dispose instances handed to it, so the Dao is disposed explicitly
        // afterwards.
        _provider.Dispose();
        Dao.Dispose();
    }
}
