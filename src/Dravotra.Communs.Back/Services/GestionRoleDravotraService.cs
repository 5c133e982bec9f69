/*
 * Keeps a user's portal manager roles in line with the services they head and the dashboards they
 * manage, and pushes changed agencies, dashboards and users to OMS. Agencies and users are picked
 * by an Update at or after the given time, dashboards come from SynchronisationDravotraService
 * given that time in ticks, and all three go through SendToOms. SendToOms posts the same JSON to
 * each distinct base URI of an active OMS ToolInfo, using one static HttpClient shared across all
 * instances.
 */
using Dravotra.Communs.Models.Entities;
using Dravotra.Utilisateurs.Abstractions.IServices;
using Dravotra.Utilisateurs.Models.Entities;
using Dravotra.Utilisateurs.Models.Roles;
using Hydra.Http;
using Hydra.Http.Extents;
using Hydra.Uri.Extents;
using Nabu.Data;

namespace Dravotra.Communs.Back.Services;

/// <summary>
/// Rôle de manager du portail, et synchronisation vers OMS des agences, tableaux de bord et utilisateurs modifiés.
/// </summary>
public class GestionRoleDravotraService(IDao dao) : IGestionRoleDravotraService
{
    private static readonly HttpClient HttpClient = new();
    private static readonly string ManagerPortailRole = typeof(ManagerPortail).FullName!;

    /// <summary>
    /// L'utilisateur a le rôle de manager du portail sur chaque agence où il est chef d'un service ou manager d'un tableau de bord, et seulement là.
    /// </summary>
    public async Task GestionRoleManagerPortail(string idUser)
    {
        // Union drops repeats: heading a service in A1 and managing dashboards in A1 and A2 gives
        // [A1, A2].
        var agences = (await dao.SelectAsync<Service, string>(s => s.IdChefService == idUser, s => s.IdAgence))
            .Union(await dao.SelectAsync<TableauDeBord, string>(t => t.IdManager == idUser, t => t.IdAgence))
            .ToList();
        var agencesAvecRole = await dao.SelectAsync<Role, string>(r => r.IdUser == idUser && r.RoleFullName == ManagerPortailRole, r => r.RoleIdentityValue);

        // Deletion keeps only roles still in agences, then Except adds the missing ones. For
        // example, holding A1 and A3 against [A1, A2] deletes A3, adds A2 and leaves A1. With no
        // service or dashboard left, every portal manager role of the user is deleted.
        await dao.DeleteAsync<Role>(r => r.IdUser == idUser && r.RoleFullName == ManagerPortailRole && !agences.Contains(r.RoleIdentityValue));
        await dao.AddAsync(agences.Except(agencesAvecRole)
            .Select(agence => new Role { IdUser = idUser, RoleFullName = ManagerPortailRole, RoleIdentityValue = agence, Tool = EDravotraTool.Portail })
            .ToList());
    }

    public async Task SyncAgencesOMS(DateTime lastSucces)
    {
        await SendToOms("Agences", await dao.SelectAsync<Agence, object>(
            a => a.Update >= lastSucces,
            a => new { a.Id, a.Identifiant, a.NumeroBu, a.NomBu }));
    }

    public async Task SyncTableauxDeBordOMS(DateTime lastSucces)
    {
        await SendToOms("TableauxDeBord", await new SynchronisationDravotraService(dao).GetTdbServiceAgenceInfos(lastSucces.Ticks));
    }

    public async Task SyncUsersOms(DateTime lastSucces)
    {
        await SendToOms("Users", await dao.SelectAsync<User, object>(
            u => u.Update >= lastSucces,
            u => new { u.Id, u.Identifiant, u.Nom, u.Prenom, u.IdAgencePrincipale, u.PhoneNumber }));
    }

    private async Task SendToOms<T>(string resource, IEnumerable<T> items)
    {
        var urls = await dao.SelectAsync<ToolInfo, string>(t => t.Tool == EDravotraTool.OMS && t.IsActive, t => t.BaseUri);

        // EnsureSuccessStatusCode throws on the first failing response, so later URLs get nothing
        // for that call.
        foreach (var url in urls.Distinct())
        {
            var request = RequestBuilder.Create()
                .SetUrl(UriExtent.Combine(new Uri(url), false, "api", "Synchronisation", resource))
                .SetHeaders(new Dictionary<string, string> { ["token"] = "<api-token>" })
                .SetMethod(HttpMethod.Post)
                .SetJsonContent(items);

            (await HttpClientExtent.SendAsync(HttpClient, request.Build())).EnsureSuccessStatusCode();
        }
    }
}
