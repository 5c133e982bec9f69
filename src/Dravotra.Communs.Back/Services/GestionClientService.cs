/*
 * Routes client management to generic read, create, update and delete services, always identifying
 * a client by putting its id alone in a filter's Ids list. A form with a blank Id creates a client
 * stamped with the connected user's display name, and a form with an Id updates that client. Reads
 * return either a plain list, a paged container with a total, or a single edit form.
 */
using System.Security.Claims;
using Dravotra.Communs.Abstractions.IServices;
using Dravotra.Communs.Models.Dto.Clients;
using Dravotra.Communs.Models.Entities;
using Dravotra.Utilisateurs.Abstractions.IServices;
using Dravotra.Utilisateurs.Models.Dto.Filters;
using BlazorParameter.Commons.Interfaces;
using Nabu.Data;

namespace Dravotra.Communs.Back.Services;

public class GestionClientService(
   IDao dao,
   IReadService<GestionClientViewModel, Client, GestionClientFilterData> readViewModelService,
   IReadService<EditClientData, Client, GestionClientFilterData> readEditModelService,
   IUpdateService<EditClientData, Client, GestionClientFilterData> updateService,
   ICreateService<EditClientData, Client> createService,
   IDeleteService<GestionClientFilterData, Client> deleteService,
   IReadService<ClientReadData, Client, ClientFilter> communReadService,
   ILoginService loginService)
   : IGestionClientService
{
   /// <summary>
   /// Whether the client is new is decided only by Form.Id: null, empty or whitespace means create,
   /// and anything else means update.
   /// </summary>
   public async Task AddOrUpdateClient(EditClientData form, string idAgence, ClaimsPrincipal? claims = null)
   {
      if (string.IsNullOrWhiteSpace(form.Id))
      {
         var user = await loginService.GetConnectedUserInfoByClaim(claims);
         // A null DisplayName is stored as an empty string, so Createur is never null when Create
         // runs.
         form.Createur = user.DisplayName ?? "";
         await createService.Create(form, claims);
      }
      else
      {
         // The update filter holds only form.Id, so only that client is targeted.
         await updateService.Update(new() { Ids = [ form.Id ] }, form, claims);
      }
   }
   public Task DeleteClient(string idClient, string idAgence, ClaimsPrincipal? claims = null)
   {
      return deleteService.Delete(new GestionClientFilterData() { Ids = [idClient] } , claims);
   }

   public async Task<List<ClientReadData>> ReadClients(ClientFilter filter, ClaimsPrincipal? claimsPrincipal = null)
   {
      return (await communReadService.Read(filter, claimsPrincipal))
         .ToList();
   }

   public async Task<ApiPaginationContainer<GestionClientViewModel>> GetApiPanigationContainer(GestionClientFilterData filter, ClaimsPrincipal? claimsPrincipal = null)
   {
      // Datas and Total come from two separate calls with the same filter, so Total counts every
      // client matching the filter, not only the returned rows.
      return new()
      {
         Datas = await readViewModelService.Read(filter, claimsPrincipal),
         Total = await readViewModelService.Total(filter, claimsPrincipal)
      };
   }

   public async Task<EditClientData> GetClient(string idClient, string idAgence, ClaimsPrincipal? claims = null)
   {
      // An unknown id yields a new, empty EditClientData rather than null, so callers always get a
      // form object.
      return (await readEditModelService.Read(filter: new()
         {
            Ids = [idClient]
         },
         claimsPrincipal: claims))
      .FirstOrDefault() ?? new();
   }
}
