/*
 * Manages dashboards (TableauDeBord): it reads, creates, updates, deletes, enables and disables
 * them, and builds the option lists used to pick their service, referent dashboard and manager.
 * Writes go through AddOrUpdateTableauDeBord, which checks manager, referent and code rules
 * against the data layer. It then hands the form data to the injected create or update service and
 * adjusts related records. Deletion refuses dashboards that other records still point to, while
 * disabling clears those links instead. Every query and update goes through the shared IDao, and
 * ToggleEtat is the only method that wraps its writes in a transaction.
 */
using Dravotra.Communs.Abstractions.IServices;
using Dravotra.Communs.Models.Dto.TableauxDeBord;
using Dravotra.Utilisateurs.Abstractions.IServices;
using Dravotra.Utilisateurs.Models.Dto;
using Dravotra.Utilisateurs.Models.Entities;
using BlazorParameter.Commons.Interfaces;
using Nabu.Data;
using System.Security.Claims;

namespace Dravotra.Communs.Back.Services
{
    /// <summary>
    /// Combines the generic read, create, update and delete services for dashboards with direct
    /// IDao queries for the cross-entity rules checked here.
    /// </summary>
    public class TableauDeBordService : ITableauDeBordService
    {
        /// <summary>
        /// Used for existence checks, targeted bulk updates and the transaction in ToggleEtat.
        /// </summary>
        private readonly IDao _dao;
        private readonly IReadService<TableauDeBordReadData, TableauDeBord, TableauDeBordFilter> _readService;
        private readonly ICreateService<TableauDeBordFormData, TableauDeBord> _createService;
        private readonly IUpdateService<TableauDeBordFormData, TableauDeBord, TableauDeBordFilter> _updateService;
        private readonly IDeleteService<TableauDeBordFilter, TableauDeBord> _deleteService;
        /// <summary>
        /// Called after a successful save to refresh the portal manager role of the chosen manager.
        /// </summary>
        private readonly IGestionRoleDravotraService _gestionRoleDravotraService;

        public TableauDeBordService(IDao dao,
                                    IReadService<TableauDeBordReadData, TableauDeBord, TableauDeBordFilter> readService,
                                    ICreateService<TableauDeBordFormData, TableauDeBord> createService,
                                    IUpdateService<TableauDeBordFormData, TableauDeBord, TableauDeBordFilter> updateService,
                                    IDeleteService<TableauDeBordFilter, TableauDeBord> deleteService,
                                    IGestionRoleDravotraService gestionRoleDravotraService)
        {
            _dao = dao;
            _readService = readService;
            _createService = createService;
            _updateService = updateService;
            _deleteService = deleteService;
            _gestionRoleDravotraService = gestionRoleDravotraService;
        }

        /// <summary>
        /// Materialises the read service's result into a list; the filter and caller identity are
        /// passed through unchanged.
        /// </summary>
        public async Task<List<TableauDeBordReadData>> ReadTableauxDeBord(TableauDeBordFilter filter,
                                                                          ClaimsPrincipal? claimsPrincipal = null)
        {
            return (await _readService.Read(filter, claimsPrincipal)).ToList();
        }

        /// <summary>
        /// All validation runs before any write, so a rejected form leaves the data untouched; a
        /// blank Id means creation, any other value means an update of that Id.
        /// </summary>
        public async Task AddOrUpdateTableauDeBord(TableauDeBordFormData data,
                                                   ClaimsPrincipal? claimsPrincipal = null)
        {
            // First manager rule: the user must hold an enabled agency link whose service and
            // agency both match the form.
            if (!string.IsNullOrWhiteSpace(data.ManagerId))
            {
                // Un manager ne peut pas manager plusieurs tableaux de bord
                if (!await _dao.AnyAsync<User>(u => u.Id == data.ManagerId
                                              && u.UserAgenceLinks.Any(l => l.Enabled
                                                                       && l.IdService == data.ServiceId
                                                                       && l.IdAgence == data.IdAgence)))
                    throw new InvalidOperationException("L'utilisateur doit être du service pour en être manager d'un tableau de bord");

                // Second manager rule: the user must not already manage another dashboard in the
                // same agency; the dashboard being edited is excluded by Id, so saving dashboard A
                // again with its current manager passes.
                if (await _dao.AnyAsync<User>(u => u.Id == data.ManagerId
                                              && u.TableauDeBords.Any(t => t.Id != data.Id
                                                                      && t.IdManager == data.ManagerId
                                                                      && t.IdAgence == data.IdAgence)))
                    throw new InvalidOperationException("L'utilisateur ne peut pas être manager de plusieurs tableaux de bord");
            }

            // Un tableau de bord qui est manager d'un autre ne peut pas être référent
            if (!string.IsNullOrWhiteSpace(data.ReferentId))
                if (await _dao.AnyAsync<TableauDeBord>(t => t.Id == data.ReferentId && t.IdReferent != null))
                    throw new InvalidOperationException("Le tdB Manager ne peut pas être TdB Manager car celui-ci en a déjà un");

            // Le code de tableau de bord doit être unique
            if (await _dao.AnyAsync<TableauDeBord>(t => t.Id != data.Id && t.Code == data.Code))
                throw new InvalidOperationException("Le code de ce tableau de bord est déjà existant, le code de tableau de bord est unique.");

            if (string.IsNullOrWhiteSpace(data.Id))
            {
                // new
                var createResult = await _createService.Create(data, claimsPrincipal);
                // Errors from the create service are raised as InvalidOperationException, the same
                // type as the validation errors above, so callers handle a single exception type.
                if (!createResult.Succeed)
                    throw new InvalidOperationException(createResult.ErrorDetails);

                // Runs only on creation, after Create has succeeded, to move the manager away from
                // any other dashboard they managed in this agency.
                await GestionDesManagers(data);
            }
            else
            {
                // update
                var oldService = await _dao.SelectFirstOrDefaultAsync<TableauDeBord, string>(t => t.Id == data.Id,
                                                                                             t => t.ServiceId);
                // oldService is read before this call on purpose: afterwards the stored ServiceId
                // would already equal data.ServiceId, and GestionDesReferents could not tell that
                // the service changed.
                var updateResult = await _updateService.Update(new() { Ids = new[] { data.Id } }, data, claimsPrincipal);

                if (!updateResult.Succeed)
                    throw new InvalidOperationException(updateResult.ErrorDetails);

                // Referent cleanup runs only on update, where a service change can invalidate
                // dashboards that point to this one.
                await GestionDesReferents(data, oldService);
            }

            // Runs for both creation and update, after the save succeeded, whenever a manager is
            // set.
            if (!string.IsNullOrWhiteSpace(data.ManagerId))
                await _gestionRoleDravotraService.GestionRoleManagerPortail(data.ManagerId);
        }

        /// <summary>
        /// Returns at once when no manager is given. Otherwise it looks up one other dashboard in
        /// the same agency with this manager and clears its IdManager, so the manager stays
        /// attached only to this dashboard. It then sets the user's Update to the current UTC time.
        /// </summary>
        private async Task GestionDesManagers(TableauDeBordFormData data)
        {
            if (string.IsNullOrWhiteSpace(data.ManagerId))
                return;

            // Pour un nouveau tableau de bord, le manager est retiré des autres tableaux de bords managés a l'avenir
            var oldTdbId = await _dao.SelectFirstOrDefaultAsync<TableauDeBord, string>(t => t.IdManager == data.ManagerId && t.IdAgence == data.IdAgence && t.Id != data.Id,
                                                                                       t => t.Id);

            // dissociation du manager sur lientdb autre que l'actuel au cas où il est déjà TdB Manager
            await _dao.UpdateAsync<TableauDeBord>(t => t.Id == oldTdbId && t.IdManager == data.ManagerId,
                                                          t => t.IdManager = null);

            // The user row is stamped even when no other managed dashboard was found.
            await _dao.UpdateAsync<User>(u => u.Id == data.ManagerId,
                                                 u => u.Update = DateTime.UtcNow);
        }

        /// <summary>
        /// Nothing is written if the service is unchanged. Otherwise dashboards of the old service
        /// that used this one as referent lose that link, matching the referent picker, which lists
        /// only dashboards of the chosen service. Example: R moves from S1 to S2; an S1 dashboard
        /// with IdReferent R gets null.
        /// </summary>
        private async Task GestionDesReferents(TableauDeBordFormData data,
                                               string oldService)
        {
            if (data.ServiceId == oldService)
                return;

            await _dao.UpdateAsync<TableauDeBord>(t => t.ServiceId == oldService && t.IdReferent == data.Id,
                                                          t => t.IdReferent = null);
        }

        /// <summary>
        /// Refuses deletion while another dashboard uses this one as referent or a NumeroAffaire
        /// points to it; only then does it pass a single-Id filter to the delete service.
        /// </summary>
        public async Task DeleteTableauDeBord(string idTableauDeBord,
                                               ClaimsPrincipal? claimsPrincipal = null)
        {
            if (await _dao.AnyAsync<TableauDeBord>(t => t.IdReferent == idTableauDeBord))
                throw new InvalidOperationException("Le tableau de bord ne peut pas être supprimer, il est TdB Manager d'un autre tableau de bord");

            if (await _dao.AnyAsync<Communs.Models.Entities.NumeroAffaire>(n => n.TableauDeBordId == idTableauDeBord))
                throw new InvalidOperationException("Le tableau de bord ne peut pas être supprimer, il est utilisé dans un numéro d'affaire");

            await _deleteService.Delete(new TableauDeBordFilter { Ids = new[] { idTableauDeBord } },
                                        claimsPrincipal);
        }

        /// <summary>
        /// Lists the agency's enabled services as value/label pairs; the sort by name runs in
        /// memory after the query.
        /// </summary>
        public async Task<IEnumerable<SelectData<string>>> GetServiceSelectDatasByAgence(string agenceId)
        {
            return (await _dao.SelectAsync<Service, SelectData<string>>(s => s.Enabled && s.IdAgence == agenceId,
                                                                        s => new SelectData<string> { Value = s.Id, DisplayName = s.Name }))
                              .OrderBy(a => a.DisplayName);
        }

        /// <summary>
        /// Candidate referents are enabled dashboards of the service that have no referent
        /// themselves, excluding the dashboard being edited. Each label is the code followed by the
        /// name.
        /// </summary>
        public async Task<IEnumerable<SelectData<string>>> GetTdbReferentSelectDatasByService(string serviceId, 
                                                                                              string? tdbId = null,
                                                                                              string? agenceId = null)
        {
            return (await _dao.SelectAsync<TableauDeBord, SelectData<string>>(t => t.Enabled
                                                                              && t.Id != tdbId
                                                                              && t.ServiceId == serviceId 
                                                                              && t.IdReferent == null,
                                                                              t => new SelectData<string> { Value = t.Id, 
                                                                                                            DisplayName = $"{t.Code} {t.Name}" }))
                              .OrderBy(a => a.DisplayName);
        }

        /// <summary>
        /// Candidate managers are users with an enabled link to both the agency and the service,
        /// and with no dashboard of that service in TableauDeBords other than tdbId, so the current
        /// manager stays selectable while editing. Each label is the last name followed by the
        /// first name.
        /// </summary>
        public async Task<IEnumerable<SelectData<string>>> GetManagerSelectDatasByService(string serviceId,
                                                                                          string agenceId,
                                                                                          string? tdbId = null)
        {
            return (await _dao.SelectAsync<User, SelectData<string>>(u => u.UserAgenceLinks.Any(l => l.Enabled
                                                                                              && l.IdAgence == agenceId
                                                                                              && l.IdService == serviceId)
                                                                        && !u.TableauDeBords.Any(t => t.ServiceId == serviceId
                                                                                                 && t.Id != tdbId),
                                                                     s => new SelectData<string> { Value = s.Id, DisplayName = $"{s.Nom} {s.Prenom}" }))
                              .OrderBy(a => a.DisplayName);
        }

        /// <summary>
        /// Both the id and the agency must match, so an id from another agency yields the default
        /// result of the mapper query.
        /// </summary>
        public async Task<InfoToggleTdB> GetCheckToggleInfo(string idTdb, string idAgence)
        {
            return await _dao.SelectFirstOrDefaultAsync<TableauDeBord, InfoToggleTdB, InfoToggleTdBMapper>(tdb => tdb.Id == idTdb && tdb.IdAgence == idAgence);
        }

        /// <summary>
        /// Enabling is refused while the dashboard's service is disabled; this check runs before
        /// the transaction opens. Disabling first detaches, within the agency, the dashboards using
        /// this one as referent and deletes its user links. The dashboard itself is then switched,
        /// and any failure rolls back all of these writes and rethrows.
        /// </summary>
        public async Task ToggleEtat(bool etat, string idTdb, string idAgence)
        {
            if(etat && await _dao.AnyAsync<Service>(s => !s.Enabled && s.TableauDeBords.Any(tdb => tdb.Id == idTdb)))
                throw new NotSupportedException("Le tableau de bord ne peut être activé, son service étant désactivé");

            await _dao.TransactionBegin();

            try
            {
                if (!etat)
                {
                    await _dao.UpdateAsync<TableauDeBord>(tdb => tdb.IdReferent == idTdb && tdb.Referent.IdAgence == idAgence,
                                                          tdb => tdb.IdReferent = null);

                    await _dao.DeleteAsync<UserTableauDeBordLink>(link => link.IdTableauDeBord == idTdb && link.IdAgence ==  idAgence);
                }

                await _dao.UpdateAsync<TableauDeBord>(tdb => tdb.Id == idTdb && tdb.IdAgence == idAgence,
                                                      tdb =>
                                                      {
                                                          tdb.Enabled = etat;
                                                          // Disabling clears the manager and referent;
                                                          // enabling keeps their current values, so links
                                                          // cleared by an earlier disable are not restored.
                                                          tdb.IdManager = !etat ? null : tdb.IdManager;
                                                          tdb.IdReferent = !etat ? null : tdb.IdReferent;
                                                      });
            }
            catch
            {
                await _dao.TransactionRollback();
                throw;
            }

            await _dao.TransactionCommit();
        }
    }
}
