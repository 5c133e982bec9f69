/*
 * Manages account-number records: a paged listing read straight through the data access object,
 * service and dashboard pick lists for one agency, and read, create, update and delete work handed
 * to injected generic services. Create and update results are checked, and a failure becomes an
 * InvalidOperationException carrying the error details. Delete returns the delete service's task
 * unchanged. Operations on an existing record build a filter holding only its id. The methods
 * share no state beyond the injected services, so they can be called in any order.
 */
using Dravotra.Communs.Abstractions.IServices;
using Dravotra.Communs.Models.Dto.Clients;
using Dravotra.Communs.Models.Dto.NumeroComptes;
using Dravotra.Utilisateurs.Models.Dto.Filters;
using Dravotra.Utilisateurs.Models.Entities;
using BlazorParameter.Commons.Interfaces;
using Humbaba.Authorization;
using Nabu.Data;
using System.Security.Claims;
using Dravotra.Utilisateurs.Models.Dto;

namespace Dravotra.Communs.Back.Services
{
	public class GestionNumeroCompteService : IGestionNumeroCompteService
	{
		private readonly IDao _dao;
		private readonly IReadService<EditNumeroCompteData, Dravotra.Communs.Models.Entities.NumeroDeCompte, NumeroDeCompteFilter> _editModelReadService;
		private readonly ICreateService<EditNumeroCompteData, Dravotra.Communs.Models.Entities.NumeroDeCompte> _createService;
		private readonly IUpdateService<EditNumeroCompteData, Dravotra.Communs.Models.Entities.NumeroDeCompte, NumeroDeCompteFilter> _updateService;
		private readonly IDeleteService<NumeroDeCompteFilter, Dravotra.Communs.Models.Entities.NumeroDeCompte> _deleteService;
		/// <summary>
		/// Projects records to the listing shape, while _editModelReadService projects the same
		/// entities to the edit form shape.
		/// </summary>
		private readonly IReadService<NumeroDeCompteReadData, Dravotra.Communs.Models.Entities.NumeroDeCompte, NumeroDeCompteFilter> _communReadService;
		
		public GestionNumeroCompteService(IDao dao, IReadService<EditNumeroCompteData, Dravotra.Communs.Models.Entities.NumeroDeCompte, NumeroDeCompteFilter> editModelReadService, ICreateService<EditNumeroCompteData, Dravotra.Communs.Models.Entities.NumeroDeCompte> createService, IUpdateService<EditNumeroCompteData, Dravotra.Communs.Models.Entities.NumeroDeCompte, NumeroDeCompteFilter> updateService, IDeleteService<NumeroDeCompteFilter, Dravotra.Communs.Models.Entities.NumeroDeCompte> deleteService, IReadService<NumeroDeCompteReadData, Dravotra.Communs.Models.Entities.NumeroDeCompte, NumeroDeCompteFilter> communReadService)
		{
			_dao = dao;
			_editModelReadService = editModelReadService;
			_createService = createService;
			_updateService = updateService;
			_deleteService = deleteService;
			_communReadService = communReadService;
		}

		public async Task<ApiPaginationContainer<GestionNumeroCompteViewModel>> GetApiPanigationContainer(GestionNumeroCompteFilterData filter, ClaimsPrincipal? claimsPrincipal = null)
		{
			var specification = filter.GetSpecification();
			// The count runs before Take and Skip are set on the same specification object, so
			// Total covers every match, not one page; e.g. 57 matches with PageSize 20 give Total
			// 57 and at most 20 Datas.
			int total = await _dao.CountAsync(specification);
			specification.Take = filter.PageSize;
			specification.Skip = filter.Skip;
			specification.IsPagingEnabled = true;
			return new ApiPaginationContainer<GestionNumeroCompteViewModel>
			{
				Datas = await _dao.SelectAsync<Dravotra.Communs.Models.Entities.NumeroDeCompte, GestionNumeroCompteViewModel>(specification),
				Total = total
			};
		}

		public async Task<IEnumerable<SelectData<string>>> GetServiceSelectDatasByAgence(string agenceId)
		{
			// Every row is filtered to one agency, so Metadata, the agency's NomBu, is normally
			// the same for all of them and the order falls to DisplayName.
			var serviceData = await _dao.SelectAsync<Service, SelectData<string>>(s => s.IdAgence == agenceId, s => new SelectData<string>
			{
				Value = s.Id,
				DisplayName = $"{s.Name}",
				Metadata = s.Agence.NomBu
			});
			return serviceData.OrderBy(a => a.Metadata).ThenBy(a => a.DisplayName);
		}


		public async Task<IEnumerable<SelectData<string>>> GetTdbSelectDatasByAgence(string agenceId)
		{
			// Metadata holds ServiceId here, so the ordering below groups dashboards by service,
			// then sorts each group by name.
			var tdbData = await _dao.SelectAsync<TableauDeBord, SelectData<string>>(tdb => tdb.IdAgence == agenceId, tdb => new SelectData<string>
			{
				Value = tdb.Id,
				DisplayName = $"{tdb.Name}",
				Metadata = tdb.ServiceId
			});
			return tdbData.OrderBy(a => a.Metadata).ThenBy(a => a.DisplayName);
		}

		public async Task<List<NumeroDeCompteReadData>> ReadNumeroComptes(NumeroDeCompteFilter filter, ClaimsPrincipal? claimsPrincipal = null)
		{
			return (await _communReadService.Read(filter, claimsPrincipal)).ToList();
		}

		public async Task<EditNumeroCompteData> GetNumeroCompteEditData(string idNumeroDeCompte, ClaimsPrincipal? claimsPrincipal = null)
		{
			var filter = new NumeroDeCompteFilter { Ids = [idNumeroDeCompte] };
			// When no record matches, a blank EditNumeroCompteData is returned instead of null, so
			// callers can show an empty form.
			return (await _editModelReadService.Read(filter, claimsPrincipal)).FirstOrDefault() ?? new EditNumeroCompteData();
		}

		public async Task AddOrUpdateNumeroDeCompte(EditNumeroCompteData data, ClaimsPrincipal? claimsPrincipal = null)
		{
			// A null, empty or whitespace Id marks a new record; any other Id is treated as an
			// existing record and updated through a filter on that id.
			if (string.IsNullOrWhiteSpace(data.Id))
			{
				var createResult = await _createService.Create(data, claimsPrincipal);
				if (!createResult.Succeed)
					throw new InvalidOperationException(createResult.ErrorDetails);
				return;
			}
			var updateResult = await _updateService.Update(new NumeroDeCompteFilter { Ids = [data.Id] }, data, claimsPrincipal);
			if (!updateResult.Succeed)
				throw new InvalidOperationException(updateResult.ErrorDetails);
		}
		
		/// <summary>
		/// Unlike AddOrUpdateNumeroDeCompte, this path always creates, whatever Id the data
		/// carries.
		/// </summary>
		public async Task AddExternalNumeroDeCompte(EditNumeroCompteData data, ClaimsPrincipal? claimsPrincipal = null)
		{
			var createResult = await _createService.Create(data, claimsPrincipal);
			if (!createResult.Succeed)
				throw new InvalidOperationException(createResult.ErrorDetails);
		}

		public Task DeleteNumeroCompte(string idNumeroDeCompte, ClaimsPrincipal? claimsPrincipal = null)
		{
			// The delete service's task is returned as is, so any outcome it reports is not
			// checked here.
			return _deleteService.Delete(new NumeroDeCompteFilter { Ids = [idNumeroDeCompte] }, claimsPrincipal);
		}
	}
}
