/*
 * Manages services within an agency. Reads go through the generic read service. Create and update
 * first check that the proposed chief holds an enabled link to the service's agency, or on update
 * to that service itself. Delete is refused while business numbers, dashboards or user links still
 * point at the service. ToggleEtat switches the enabled state and, when disabling, detaches chief,
 * links and dashboards inside one transaction. Every save that names a chief ends by passing that
 * user to the role service, and the two user lists feed selection widgets.
 */
using Dravotra.Communs.Abstractions.IServices;
using Dravotra.Communs.Models.Dto.Services;
using BlazorParameter.Commons.Interfaces;
using System.Security.Claims;
using Dravotra.Utilisateurs.Models.Dto.Services;
using Dravotra.Utilisateurs.Models.Entities;
using Nabu.Data;
using Nabu.Data.Extents;
using Nabu.Data.Querying;
using Dravotra.Communs.Models.Entities;
using Dravotra.Utilisateurs.Abstractions.IServices;
using Dravotra.Utilisateurs.Models.Dto;

namespace Dravotra.Communs.Back.Services;

public class ServiceService(IDao dao,
    IReadService<ServiceReadData, Service, ServiceFilter> communReadService,
    ICreateService<ServiceFormData, Service> createService,
    IUpdateService<ServiceFormData, Service, ServiceFilter> updateService,
    IDeleteService<ServiceFilter, Service> deleteService,
    IGestionRoleDravotraService gestionRoleDravotraService) : IServiceService
{
    public async Task<List<ServiceReadData>> ReadServices(ServiceFilter filter,ClaimsPrincipal? claimsPrincipal = null)
    {
        return [.. await communReadService.Read(filter, claimsPrincipal)];
    }

    public async Task AddOrUpdateService(ServiceFormData data,ClaimsPrincipal? claimsPrincipal = null)
    {
        // A blank Id means creation; any other value is treated as an existing service to update
        // by that Id.
        if (string.IsNullOrWhiteSpace(data.Id))
        {
            if (!string.IsNullOrWhiteSpace(data.ChefServiceId))
            {
                // On creation the service has no users yet, so the chief only needs an enabled
                // link to the same agency. GestionDesChefDeService then moves that link onto the
                // new service.
                if (!await dao.AnyAsync<User>(u => u.Id == data.ChefServiceId && u.UserAgenceLinks.Any(l => l.Enabled && l.IdAgence == data.IdAgence)))
                {
                    throw new InvalidDataException("L'utilisateur doit être actif sur l'agence du service en question pour en être le chef");
                }
            }
            await createService.Create(data, claimsPrincipal);
            await GestionDesChefDeService(data);
        }
        else
        {
            if (!string.IsNullOrWhiteSpace(data.ChefServiceId))
            {
                // Stricter than creation: the chief's enabled link must already point at this very
                // service and agency.
                if (!await dao.AnyAsync<User>(u => u.Id == data.ChefServiceId && u.UserAgenceLinks.Any(l => l.Enabled && l.IdService == data.Id && l.IdAgence == data.IdAgence)))
                {
                    throw new InvalidDataException("L'utilisateur doit être du service en question pour en être le chef");
                }
            }
            await updateService.Update(new ServiceFilter
            {
                Ids = [data.Id]
            }, data, claimsPrincipal);
            // Stamps the chief's Update field with the current UTC time so the user row shows as
            // modified, as GestionDesChefDeService does after a creation.
            await dao.UpdateAsync<User>(u => u.Id == data.ChefServiceId, (u) => u.Update = DateTime.UtcNow);
        }

        if (!string.IsNullOrWhiteSpace(data.ChefServiceId))
        {
            await gestionRoleDravotraService.GestionRoleManagerPortail(data.ChefServiceId);
        }
    }

    /// <summary>
    /// Runs only after a creation. It uses data.Id as it stands once Create has returned. The
    /// chief's enabled links for the agency are pointed at that service. Any other service of the
    /// agency that had this user as chief loses its chief, so a user leads at most one service per
    /// agency through this path.
    /// </summary>
    private async Task GestionDesChefDeService(ServiceFormData data)
    {
        if (string.IsNullOrWhiteSpace(data.ChefServiceId)) return;
        // Reads the previous service before any update so the old chief slot can still be cleared
        // afterwards.
        var oldServiceId = await dao.SelectFirstOrDefaultAsync<Service, string>(s => s.IdChefService == data.ChefServiceId && s.IdAgence == data.IdAgence && s.Id != data.Id, s => s.Id);

        await dao.UpdateAsync<UserAgenceLink>(l => l.IdUser == data.ChefServiceId && l.Enabled && l.IdAgence == data.IdAgence, l => l.IdService = data.Id);
        
        if (oldServiceId != null)
        {
            // The filter repeats IdChefService so a chief set by someone else in the meantime is
            // left untouched.
            await dao.UpdateAsync<Service>(s => s.IdAgence == data.IdAgence && s.Id == oldServiceId && s.IdChefService == data.ChefServiceId, s => s.IdChefService = null);
        }
        await dao.UpdateAsync<User>(u => u.Id == data.ChefServiceId, (u) => u.Update = DateTime.UtcNow);
    }

    public async Task DeleteService(string idService,ClaimsPrincipal? claimsPrincipal = null)
    {
        // The checks run from most specific to least. A business number is reached through a
        // dashboard, so a service with one would also fail the dashboard check. This order decides
        // which message the caller sees.
        if (await dao.AnyAsync<NumeroAffaire>(n => n.TableauDeBord.ServiceId == idService))
        {
            throw new InvalidOperationException("Le service ne peut pas être supprimé, il est lié à un numéro d'affaire");
        }
        
        if (await dao.AnyAsync<TableauDeBord>(t => t.ServiceId == idService))
        {
            throw new InvalidOperationException("Le service ne peut pas être supprimé, il a encore des tableaux de bord");
        }
        
        if (await dao.AnyAsync<UserAgenceLink>(l => l.IdService == idService))
        {
            throw new InvalidOperationException("Le service ne peut pas être supprimé, il est utilisé par des utilisateurs");
        }
        
        await deleteService.Delete(new ServiceFilter
        {
            Ids = [idService]
        }, claimsPrincipal);
    }

    public async Task<IEnumerable<SelectData<string>>> GetUserByAgence(string agenceId)
    {
        var users = await dao.SelectAsync<User, SelectData<string>>(
            u => u.EntrepriseExtId==null && u.UserAgenceLinks.Any(l => l.Enabled && l.IdAgence == agenceId),
            s => new SelectData<string>()
            {
                Value = s.Id,
                DisplayName = $"{s.Nom} {s.Prenom}"
            });
        // Sorting happens in memory on "Nom Prenom". Users with an EntrepriseExtId are excluded
        // from this list.
        return users.OrderBy(a => a.DisplayName);
    }

    public async Task<IEnumerable<SelectData<string>>> GetUserByService(string serviceId, string? agenceId = null)
    {
        var users = await dao.SelectAsync<User, SelectData<string>>(
            u =>u.UserAgenceLinks.Any(l=>l.Enabled && l.IdService == serviceId),
            s => new SelectData<string>()
            {
                Value = s.Id,
                DisplayName = $"{s.Nom} {s.Prenom}"
            });
        // The filter ignores the agency and takes any enabled link to the service.
        return users.OrderBy(a=>a.DisplayName);
    }

    public async Task<MontantDelegationInfo> GetMontantDelegationInfo(string tdbId, ClaimsPrincipal? claimsPrincipal = null)
    {
        return await dao.SelectFirstOrDefaultAsync<TableauDeBord, MontantDelegationInfo>(
            tdb => tdb.Id == tdbId,
            tdb => new MontantDelegationInfo
            {
                ChefServiceName = tdb.Service.ChefService != null ? tdb.Service.ChefService.GetNomPrenom() : null,
                MontantMaxDelegation = tdb.Service.MontantMaxDelegation
            });
    }
    
    /// <inheritdoc />
    public async Task<InfoDisabledService> GetCheckInfoDisabled(string idService, string idAgence)
    {
        return await dao.SelectFirstOrDefaultAsync<Service, InfoDisabledService, InfoDisabledServiceMapper>(
            service => service.Id == idService && service.IdAgence == idAgence);
    }

    /// <inheritdoc />
    public async Task ToggleEtat(bool etat, string idService, string idAgence)
    {
        // Only disabling is guarded, and the check counts enabled links to the service in any
        // agency. Enabling skips straight to the update.
        if (!etat && await dao.AnyAsync<UserAgenceLink>(link => link.IdService == idService && link.Enabled))
        {
            throw new NotSupportedException(
                "Le service ne peut être désactivé, des utilisateurs actifs y sont encore attachés.");
        }
        await dao.TransactionBegin();
        try
        {
            await dao.UpdateAsync<Service>(
                service => service.Id == idService && service.IdAgence == idAgence,
                service =>
                {
                    service.Enabled = etat;
                    // Disabling drops the chief. Enabling keeps whatever chief is stored.
                    service.IdChefService = !etat ? null : service.IdChefService;
                });
            if (!etat)
            {
                // Only disabled links remain at this point because of the earlier check. They are
                // detached so they no longer point at the disabled service.
                await dao.UpdateAsync<UserAgenceLink>(
                    link => link.IdService == idService && !link.Enabled,
                    link => link.IdService = null);

                await dao.UpdateAsync<TableauDeBord>(
                    tdb => tdb.ServiceId == idService && tdb.IdAgence == idAgence,
                    tdb =>
                    {
                        tdb.Enabled = false;
                        tdb.IdManager = null;
                        tdb.IdReferent = null;
                    });
                await dao.DeleteAsync<UserTableauDeBordLink>(link =>
                    link.TableauDeBord.ServiceId == idService && link.IdAgence == idAgence);
            }
        }
        catch
        {
            // Any failure in the updates or the delete undoes all of them before the exception is
            // rethrown. The commit happens only once every step has succeeded.
            await dao.TransactionRollback();
            throw;
        }
        await dao.TransactionCommit();
    }
}
