using System.Security.Claims;
using Dravotra.Utilisateurs.Abstractions.IServices;
using Dravotra.Utilisateurs.Models.Dto.Login;
using Dravotra.Utilisateurs.Models.Entities;
using Dravotra.Utilisateurs.Models.Rights;
using Humbaba.Authorization.Services;
using Nabu.Data;

namespace Dravotra.Communs.Back.Services;

/// <summary>
/// L'utilisateur connecté est le User dont l'Identifiant est le nom du principal, que la connexion a déjà authentifié.
/// Donne aussi à Humbaba les agences où les rôles de l'utilisateur accordent un droit.
/// </summary>
public class LoginService(IDao dao) : ILoginService, IHumbabaRoleProvider
{
    public async Task<UserInfo?> GetConnectedUserInfoByClaim(ClaimsPrincipal? claimsPrincipal)
    {
        var identifiant = claimsPrincipal?.Identity?.Name;
        var userInfo = identifiant == null ? null : await dao.SelectFirstOrDefaultAsync<User, UserInfo>(
            u => u.Identifiant == identifiant,
            u => new UserInfo { IsConnected = true, DisplayName = u.Nom + " " + u.Prenom, AgencePrincipaleId = u.IdAgencePrincipale });
        if (userInfo == null)
        {
            return new UserInfo();
        }
        var roles = await dao.SelectAsync<Role, Role>(r => r.User.Identifiant == identifiant, r => r);
        userInfo.Roles = roles.Select(r => new UserRoleInfo(r)).ToList();
        return userInfo;
    }

    public async Task<IEnumerable<string>> GetAuthorizedResources(Type right, ClaimsPrincipal? claimsPrincipal)
    {
        var userInfo = await GetConnectedUserInfoByClaim(claimsPrincipal);
        return userInfo!.Roles.Select(r => r.Role)
            .Where(r => r.Authorize((AbstractDravotraRight)Activator.CreateInstance(right, r.RoleIdentityValue)!))
            .Select(r => r.RoleIdentityValue)
            .Distinct()
            .ToList();
    }
}
