/*
 * Contracts for three tasks: resolving the connected user's info from claims; managing the manager
 * role and syncing agencies, tableaux de bord and users from OMS since a given time; and checking
 * that a user can be disabled.
 */
using System.Security.Claims;
using Dravotra.Utilisateurs.Models.Dto.Login;

namespace Dravotra.Utilisateurs.Abstractions.IServices;

public interface ILoginService
{
    Task<UserInfo?> GetConnectedUserInfoByClaim(ClaimsPrincipal? claimsPrincipal);
}

public interface IGestionRoleDravotraService
{
    Task GestionRoleManagerPortail(string idUser);
    Task SyncAgencesOMS(DateTime lastSucces);
    Task SyncTableauxDeBordOMS(DateTime lastSucces);
    Task SyncUsersOms(DateTime lastSucces);
}

public interface IInfoUsertoolService
{
    Task CheckCanDisabledUser(string identifiant, string idAgence);
}
