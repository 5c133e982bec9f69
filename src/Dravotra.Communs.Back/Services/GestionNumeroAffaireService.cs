/*
 * Exposes NumeroAffaire operations: a paged list, select lists of enabled services and dashboards
 * for one agency, reads, create-or-update, create and delete. Paging and select lists query the
 * injected IDao directly. Reads and writes go to the injected generic read, create, update and
 * delete services, passing along the optional ClaimsPrincipal. Single-record calls build a
 * NumeroAffaireFilter holding only the given id. The fields are set once in the constructor, and
 * no method depends on another having run first.
 */
using BlazorParameter.Commons.Interfaces;
using Nabu.Data;
using Nabu.Data.Extents;
using Nabu.Data.Querying;
using Dravotra.Communs.Abstractions.IServices;
using Dravotra.Communs.Models.Dto.NumeroAffaires;
using Dravotra.Communs.Models.Entities;
using Dravotra.Utilisateurs.Models.Dto;
using Dravotra.Utilisateurs.Models.Dto.Filters;
using Dravotra.Utilisateurs.Models.Entities;
using System.Linq;
using System.Security.Claims;

namespace Dravotra.Communs.Back.Services
{
    public class GestionNumeroAffaireService : IGestionNumeroAffaireService
    {
        #region Fields

        private readonly IDao _dao;
        private readonly IReadService<EditNumeroAffaireData, NumeroAffaire, NumeroAffaireFilter> _editModelReadService;
        private readonly ICreateService<EditNumeroAffaireData, NumeroAffaire> _createService;
        private readonly IUpdateService<EditNumeroAffaireData, NumeroAffaire, NumeroAffaireFilter> _updateService;
        private readonly IDeleteService<NumeroAffaireFilter, NumeroAffaire> _deleteService;
        private readonly IReadService<NumeroAffaireReadData, NumeroAffaire, NumeroAffaireFilter> _communReadService;
        #endregion
        #region Constructors

        public GestionNumeroAffaireService(IDao dao, IReadService<EditNumeroAffaireData, NumeroAffaire, NumeroAffaireFilter> editModelReadService, ICreateService<EditNumeroAffaireData, NumeroAffaire> createService, IUpdateService<EditNumeroAffaireData, NumeroAffaire, NumeroAffaireFilter> updateService, IDeleteService<NumeroAffaireFilter, NumeroAffaire> deleteService, IReadService<NumeroAffaireReadData, NumeroAffaire, NumeroAffaireFilter> communReadService)
        {
            _dao = dao;
            _editModelReadService = editModelReadService;
            _createService = createService;
            _updateService = updateService;
            _deleteService = deleteService;
            _communReadService = communReadService;
        }

        #endregion

        #region METHODS

        public async Task<ApiPaginationContainer<GestionNumeroAffaireViewModel>> GetApiPanigationContainer(GestionNumeroAffaireFilterData filter, ClaimsPrincipal? claimsPrincipal = null)
        {
            var specification = filter.GetSpecification();

            // The count runs before Take, Skip and IsPagingEnabled are set on the same
            // specification, so Total covers every match, not just one page; with 53 matches,
            // PageSize 20 and Skip 40, Total is 53 while Datas holds at most 20 rows.
            var total = await _dao.CountAsync(specification);

            specification.Take = filter.PageSize;
            specification.Skip = filter.Skip;
            specification.IsPagingEnabled = true;

            // The same specification object, now with paging enabled, drives the page query, so
            // its filter matches the count above.
            var datas = await _dao.SelectAsync<NumeroAffaire, GestionNumeroAffaireViewModel>(specification);

            return new ApiPaginationContainer<GestionNumeroAffaireViewModel> { Datas = datas, Total = total };
        }

        public async Task<IEnumerable<SelectData<string>>> GetServiceSelectDatasByAgence(string agenceId)
        {
            // Only enabled services of the given agency are returned; Metadata carries the
            // agency's NomBu.
            var serviceData = await _dao.SelectAsync<Service, SelectData<string>>(s => s.Enabled && s.IdAgence == agenceId, s => new SelectData<string>
            {
                Value = s.Id,
                DisplayName = $"{s.Name}",
                Metadata = s.Agence.NomBu
            });

            // Sorting runs in memory after the query; because every row comes from one agency,
            // Metadata is normally the same throughout and the order falls to DisplayName.
            return serviceData.OrderBy(a => a.Metadata).ThenBy(a => a.DisplayName);
        }

        public async Task<IEnumerable<SelectData<string>>> GetTdbSelectDatasByAgence(string agenceId)
        {
            // Here Metadata holds the dashboard's ServiceId rather than a display label.
            var tdbData = await _dao.SelectAsync<TableauDeBord, SelectData<string>>(tdb => tdb.Enabled && tdb.IdAgence == agenceId, tdb => new SelectData<string>
            {
                Value = tdb.Id,
                DisplayName = $"{tdb.Name}",
                Metadata = tdb.ServiceId
            });

            // Dashboards come out grouped by ServiceId, then by name within each service.
            return tdbData.OrderBy(a => a.Metadata).ThenBy(a => a.DisplayName);
        }

        public async Task<List<NumeroAffaireReadData>> ReadNumeroAffaires(NumeroAffaireFilter filter, ClaimsPrincipal? claimsPrincipal = null)
        {
            // The read result is materialized into a List before returning.
            return (await _communReadService.Read(filter, claimsPrincipal)).ToList();
        }

        public async Task<EditNumeroAffaireData> GetNumeroAffaireEditData(string idNumeroAffaire, ClaimsPrincipal? claimsPrincipal = null)
        {
            var affaireEditFilter = new NumeroAffaireFilter() { Ids = [idNumeroAffaire] };
            // If no record has this id, a fresh empty EditNumeroAffaireData is returned instead of
            // null, so callers always get a model to bind.
            return (await _editModelReadService.Read(affaireEditFilter, claimsPrincipal)).FirstOrDefault() ?? new EditNumeroAffaireData();
        }

        public async Task<CRUDResult> AddOrUpdateNumeroAffaire(EditNumeroAffaireData data, ClaimsPrincipal? claimsPrincipal = null)
        {
            // A null, empty or whitespace Id means a new record, so it goes to creation; any other
            // Id updates the record with that id.
            if (string.IsNullOrWhiteSpace(data.Id))
            {
                return await _createService.Create(data, claimsPrincipal);
            }

            else
            {
                return await _updateService.Update(new NumeroAffaireFilter() { Ids = [data.Id] }, data, claimsPrincipal);
            }
        }
        
        public async Task AddExternalNumeroAffaire(EditNumeroAffaireData data, ClaimsPrincipal? claimsPrincipal = null)
        {
            // Unlike AddOrUpdateNumeroAffaire, this always creates, whatever Id holds, and the
            // CRUDResult is not returned.
            await _createService.Create(data, claimsPrincipal);
        }
        

        public Task DeleteNumeroAffaire(string idNumeroAffaire, ClaimsPrincipal? claimsPrincipal = null)
        {
            // The delete task is returned without awaiting, so the caller observes its completion
            // and any exception.
            return _deleteService.Delete(new NumeroAffaireFilter() { Ids = [idNumeroAffaire] }, claimsPrincipal);
        }

        #endregion
    }
}
