/*
 * Declares the back-end service contracts for the parameter screens: tool settings, dashboards,
 * case numbers, account numbers, services, job posts, tool information, clients, contract types
 * and users. Many operations take an optional ClaimsPrincipal as their last argument, defaulting
 * to null, so callers such as the example can leave the acting user out. Read methods return whole
 * lists, while GetApiPanigationContainer methods return an ApiPaginationContainer whose Datas
 * holds one page of view models. The read and edit models named here carry ApiRead or ApiCreate
 * attributes that name the right needed on an agency.
 */
using System.Security.Claims;
using BlazorParameter.Commons.Interfaces;
using Dravotra.Communs.Models.Dto.Clients;
using Dravotra.Communs.Models.Dto.InfoTools;
using Dravotra.Communs.Models.Dto.NumeroAffaires;
using Dravotra.Communs.Models.Dto.NumeroComptes;
using Dravotra.Communs.Models.Dto.Poste;
using Dravotra.Communs.Models.Dto.Services;
using Dravotra.Communs.Models.Dto.TableauxDeBord;
using Dravotra.Communs.Models.Dto.TypeDeContrat;
using Dravotra.Communs.Models.Dto.Users;
using Dravotra.Utilisateurs.Models.Dto;
using Dravotra.Utilisateurs.Models.Dto.Filters;
using Dravotra.Utilisateurs.Models.Dto.Services;
using Dravotra.Utilisateurs.Models.Entities;
using Dravotra.Utilisateurs.Models.Roles;

namespace Dravotra.Communs.Abstractions.IServices;

public interface IToolService
{
    /// <summary>
    /// The nullable result leaves callers to handle an agency that has no settings for that tool.
    /// </summary>
    Task<ToolInfoData?> GetInfoTool(EDravotraTool tool, string idAgence);
    Task<IEnumerable<ToolInfoData>> GetInfoTools();
}

public interface ITableauDeBordService
{
    Task<List<TableauDeBordReadData>> ReadTableauxDeBord(TableauDeBordFilter filter, ClaimsPrincipal? claimsPrincipal = null);
    Task AddOrUpdateTableauDeBord(TableauDeBordFormData data, ClaimsPrincipal? claimsPrincipal = null);
    Task DeleteTableauDeBord(string idTableauDeBord, ClaimsPrincipal? claimsPrincipal = null);
    /// <summary>
    /// Select-data methods take no principal, only the agency, service or dashboard ids that narrow
    /// the list.
    /// </summary>
    Task<IEnumerable<SelectData<string>>> GetServiceSelectDatasByAgence(string agenceId);
    Task<IEnumerable<SelectData<string>>> GetTdbReferentSelectDatasByService(string serviceId, string? tdbId = null, string? agenceId = null);
    Task<IEnumerable<SelectData<string>>> GetManagerSelectDatasByService(string serviceId, string agenceId, string? tdbId = null);
    /// <summary>
    /// InfoToggleTdB gives the dashboard's state, its service's state, the manager's name and the
    /// count of linked users, describing what a call to ToggleEtat would affect.
    /// </summary>
    Task<InfoToggleTdB> GetCheckToggleInfo(string idTdb, string idAgence);
    Task ToggleEtat(bool etat, string idTdb, string idAgence);
}

public interface IGestionNumeroAffaireService
{
    /// <summary>
    /// Datas holds GestionNumeroAffaireViewModel rows, each with the code of its dashboard read
    /// through the TableauDeBord navigation.
    /// </summary>
    Task<ApiPaginationContainer<GestionNumeroAffaireViewModel>> GetApiPanigationContainer(GestionNumeroAffaireFilterData filter, ClaimsPrincipal? claimsPrincipal = null);
    Task<IEnumerable<SelectData<string>>> GetServiceSelectDatasByAgence(string agenceId);
    Task<IEnumerable<SelectData<string>>> GetTdbSelectDatasByAgence(string agenceId);
    Task<List<NumeroAffaireReadData>> ReadNumeroAffaires(NumeroAffaireFilter filter, ClaimsPrincipal? claimsPrincipal = null);
    Task<EditNumeroAffaireData> GetNumeroAffaireEditData(string idNumeroAffaire, ClaimsPrincipal? claimsPrincipal = null);
    /// <summary>
    /// Unlike the other add-or-update methods, this one returns a CRUDResult; the example reads
    /// Succeed from it and prints ErrorDetails for a user without the right.
    /// </summary>
    Task<CRUDResult> AddOrUpdateNumeroAffaire(EditNumeroAffaireData data, ClaimsPrincipal? claimsPrincipal = null);
    Task AddExternalNumeroAffaire(EditNumeroAffaireData data, ClaimsPrincipal? claimsPrincipal = null);
    Task DeleteNumeroAffaire(string idNumeroAffaire, ClaimsPrincipal? claimsPrincipal = null);
}

public interface IGestionNumeroCompteService
{
    Task<ApiPaginationContainer<GestionNumeroCompteViewModel>> GetApiPanigationContainer(GestionNumeroCompteFilterData filter, ClaimsPrincipal? claimsPrincipal = null);
    Task<IEnumerable<SelectData<string>>> GetServiceSelectDatasByAgence(string agenceId);
    Task<IEnumerable<SelectData<string>>> GetTdbSelectDatasByAgence(string agenceId);
    Task<List<NumeroDeCompteReadData>> ReadNumeroComptes(NumeroDeCompteFilter filter, ClaimsPrincipal? claimsPrincipal = null);
    Task<EditNumeroCompteData> GetNumeroCompteEditData(string idNumeroDeCompte, ClaimsPrincipal? claimsPrincipal = null);
    /// <summary>
    /// Account numbers return a plain Task here, with no CRUDResult for the caller to read.
    /// </summary>
    Task AddOrUpdateNumeroDeCompte(EditNumeroCompteData data, ClaimsPrincipal? claimsPrincipal = null);
    Task AddExternalNumeroDeCompte(EditNumeroCompteData data, ClaimsPrincipal? claimsPrincipal = null);
    Task DeleteNumeroCompte(string idNumeroDeCompte, ClaimsPrincipal? claimsPrincipal = null);
}

public interface IServiceService
{
    Task<List<ServiceReadData>> ReadServices(ServiceFilter filter, ClaimsPrincipal? claimsPrincipal = null);
    Task AddOrUpdateService(ServiceFormData data, ClaimsPrincipal? claimsPrincipal = null);
    Task DeleteService(string idService, ClaimsPrincipal? claimsPrincipal = null);
    Task<IEnumerable<SelectData<string>>> GetUserByAgence(string agenceId);
    Task<IEnumerable<SelectData<string>>> GetUserByService(string serviceId, string? agenceId = null);
    Task<MontantDelegationInfo> GetMontantDelegationInfo(string tdbId, ClaimsPrincipal? claimsPrincipal = null);

    /// <summary>Ce que la désactivation du service va changer.</summary>
    Task<InfoDisabledService> GetCheckInfoDisabled(string idService, string idAgence);

    /// <summary>
    /// Active ou désactive le service ; la désactivation est refusée tant que des utilisateurs actifs y sont
    /// attachés, et retire le chef, détache les liens inactifs et désactive ses tableaux de bord.
    /// </summary>
    Task ToggleEtat(bool etat, string idService, string idAgence);
}

public interface IPosteService
{
    Task<List<PosteReadData>> ReadPostes(PosteFilter filter, ClaimsPrincipal? claimsPrincipal = null);
}

public interface IGestionInfoToolService
{
    /// <summary>
    /// Here the CancellationToken comes before the optional principal, which is named claims.
    /// </summary>
    Task<ApiPaginationContainer<GestionInfoToolData>> GetApiPanigationContainer(GestionInfoToolFilterData filter, CancellationToken cancellationToken, ClaimsPrincipal? claims = null);
    Task ToggleEtat(bool etat, string idInfoTool, string idAgence, ClaimsPrincipal? claims = null);
    /// <summary>
    /// LogoutInfoToolData.LogoutUri is nullable, so entries may carry no URL.
    /// </summary>
    Task<IEnumerable<LogoutInfoToolData>> GetLogoutUrls();
    Task UpdateInfoTool(GestionInfoToolData data, ClaimsPrincipal? claims = null);
    Task InitInfoTools();
}

public interface IGestionClientService
{
    /// <summary>
    /// EditClientData holds only Id and Createur, so the agency travels as the separate idAgence
    /// argument, as it does for DeleteClient and GetClient.
    /// </summary>
    Task AddOrUpdateClient(EditClientData form, string idAgence, ClaimsPrincipal? claims = null);
    Task DeleteClient(string idClient, string idAgence, ClaimsPrincipal? claims = null);
    Task<List<ClientReadData>> ReadClients(ClientFilter filter, ClaimsPrincipal? claimsPrincipal = null);
    Task<ApiPaginationContainer<GestionClientViewModel>> GetApiPanigationContainer(GestionClientFilterData filter, ClaimsPrincipal? claimsPrincipal = null);
    Task<EditClientData> GetClient(string idClient, string idAgence, ClaimsPrincipal? claims = null);
}

public interface ITypeDeContratService
{
    Task<List<TypeContratReadData>> ReadTypeContrats(TypeContratFilter filter, ClaimsPrincipal? claimsPrincipal = null);
}

public interface IUserService
{
    /// <summary>
    /// The user is given by identifiant; TableauDeBordUserData's mapper takes such an identifiant
    /// as context to set EstManager and EstChefService.
    /// </summary>
    Task<IEnumerable<TableauDeBordUserData>> GetTableauDeBordByUser(string userIdentifiant, string idAgence, ClaimsPrincipal? claimsPrincipal = null);
    Task<List<UserReadData>> ReadUsers(UserFilter filter, ClaimsPrincipal? claimsPrincipal = null);
    Task UpdateUserPhoneNumber(string identifiant, string phoneNumber, string agenceId, ClaimsPrincipal? claimsPrincipal = null);
    /// <summary>
    /// The role is passed as an AbstractDravotraRole object rather than an id.
    /// </summary>
    Task UpdateUserRole(string identifiant, AbstractDravotraRole role, ClaimsPrincipal? claimsPrincipal = null);
}
