/*
 * Gathers user-facing operations: listing the dashboards a user can reach in an agency, reading
 * users through a generic read service, and two updates, phone number and role. Each update first
 * checks the caller's rights and then writes through IDao with an expression filter. When a check
 * fails, the update throws UnauthorizedAccessException before any write.
 */
using Dravotra.Communs.Abstractions.IServices;
using Dravotra.Communs.Models.Dto.Users;
using Dravotra.Utilisateurs.Models.Entities;
using Dravotra.Utilisateurs.Abstractions.IServices;
using System.Security.Claims;
using Nabu.Data;
using System.Linq.Expressions;
using Dravotra.Utilisateurs.Models.Dto.Login;
using Dravotra.Communs.Models.Dto.TableauxDeBord;
using Dravotra.Utilisateurs.Models.Rights;
using BlazorParameter.Commons.Interfaces;
using Humbaba.Authorization.Services;
using Dravotra.Utilisateurs.Models.Rights.CommunsRights;
using Doppelganger.Formator.Implementations;
using Nabu.Data.Extents;
using Dravotra.Utilisateurs.Models.Roles;

namespace Dravotra.Communs.Back.Services
{
    public class UserService : IUserService
    {
        readonly IReadService<UserReadData, User, UserFilter> _readService;
        readonly ILoginService _loginService;
        readonly IDao _dao;
        readonly IHumbabaAuthorizationService _authorizationService;
        public UserService(IReadService<UserReadData, User, UserFilter> communReadService, ILoginService loginService, IDao dao, IHumbabaAuthorizationService authorizationService)
        {
            _readService = communReadService;
            _loginService = loginService;
            _dao = dao;
            _authorizationService = authorizationService;
        }

        public async Task<IEnumerable<TableauDeBordUserData>> GetTableauDeBordByUser(string userIdentifiant, string idAgence, ClaimsPrincipal? claimsPrincipal = null)
        {
            // A dashboard is reachable when it is enabled, belongs to idAgence, and the user is
            // its service head, its manager, the manager of its referent dashboard, or is linked
            // to it by a UserTableauDeBordLinks entry for the same agency.
            Expression<Func<TableauDeBord, bool>> filterAccesTdbTo = tdb => 
                tdb.Enabled == true
                && tdb.IdAgence == idAgence
                && (
                    (tdb.Service.ChefService.Identifiant == userIdentifiant)
                    || (tdb.Manager.Identifiant == userIdentifiant)
                    || (tdb.Referent.Manager.Identifiant == userIdentifiant)
                    || (tdb.UserTableauDeBordLinks.Any(l => l.User.Identifiant == userIdentifiant && l.IdAgence == idAgence))
                );

            var idsAcces = await this._dao.SelectAsync<TableauDeBord, string>(filterAccesTdbTo, tdb => tdb.Id);
            // The HashSet removes duplicate ids before they feed the second query's Contains
            // filter. When nothing matches, the set is empty and no dashboard is selected.
            var idsAccesMax = new HashSet<string>(idsAcces);

            Expression<Func<TableauDeBord, bool>> filter = tdb => idsAccesMax.Contains(tdb.Id);

            // The second select projects each dashboard to TableauDeBordUserData and passes
            // userIdentifiant along for that projection.
            return await this._dao.SelectAsync<TableauDeBord, TableauDeBordUserData, string>(filter, userIdentifiant);
        }

        public async Task<List<UserReadData>> ReadUsers(UserFilter filter, ClaimsPrincipal? claimsPrincipal = null)
        {
            return (await _readService.Read(filter, filter, claimsPrincipal)).ToList();
        }

        public async Task UpdateUserPhoneNumber(string identifiant, string phoneNumber, string agenceId, ClaimsPrincipal? claimsPrincipal = null)
        {
            var connectedUserInfo = await _loginService.GetConnectedUserInfoByClaim(claimsPrincipal);
            if (connectedUserInfo?.IsConnected != true)
            {
                throw new UnauthorizedAccessException($"User {identifiant} not connected");
            }

            var right = new EditUserPortail(agenceId);
            // One role of the connected user that authorizes EditUserPortail for agenceId is
            // enough.
            if (!connectedUserInfo.Roles.Any(r => r.Role.Authorize(right)))
            {
                throw new UnauthorizedAccessException($"User {identifiant} doesn't have {right.IdentityName} on {right.ResourceValue}");
            }

            // Only non-blank numbers are formatted. A null or whitespace number is written as
            // given, which clears or blanks the stored value.
            if (!string.IsNullOrWhiteSpace(phoneNumber))
            {
                phoneNumber = PhoneNumberFormatter.FormatePhoneNumber(phoneNumber)!;
            }

            // Only a user with this identifiant, AllowPhoneEdit false and a main agency equal to
            // agenceId is updated. Every other user is left unchanged.
            Expression<Func<User, bool>> filter = u => u.Identifiant == identifiant && u.AllowPhoneEdit == false && u.IdAgencePrincipale == agenceId;
            await _dao.UpdateAsync(filter, u => u.PhoneNumber = phoneNumber);
        }

        public async Task UpdateUserRole(string identifiant, AbstractDravotraRole role, ClaimsPrincipal? claimsPrincipal = null)
        {
            var authorization = await _authorizationService.AuthorizeAsync<UpdateUserRights>(role.ResourceValueIdentity, claimsPrincipal);
            if (!authorization.Succeeded)
            {
                throw new UnauthorizedAccessException("Unauthorized");
            }

            // Targets the user's role rows whose identity value and tool match the given role,
            // then rewrites their full name from it.
            Expression<Func<Role, bool>> filter = r => r.User.Identifiant == identifiant && role.ResourceValueIdentity == r.RoleIdentityValue  && r.Tool == role.Tool;
            await _dao.UpdateAsync(filter, r =>
            {
                r.RoleFullName = role.IdentityName;
                r.RoleIdentityValue = role.ResourceValueIdentity;
            });
        }
    }
}
