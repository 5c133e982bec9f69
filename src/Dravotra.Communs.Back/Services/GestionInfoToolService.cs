/*
 * Manages per-agency tool records through the dao: paged listing, switching a tool on or off,
 * editing its base URI and state, listing distinct logout URIs, and seeding records. Both methods
 * that change a record first require the AccesInfoTools right on the agency and throw
 * UnauthorizedAccessException when it is refused. Seeding runs in a transaction. It removes
 * records for tools that are absent from the non-BackOnly set, then adds an inactive record for
 * every agency and tool pair that is still missing.
 */
using System.Security.Claims;
using Dravotra.Communs.Abstractions.IServices;
using Dravotra.Communs.Models.Dto.InfoTools;
using Dravotra.Communs.Models.Entities;
using Dravotra.Utilisateurs.Models.Dto.Filters;
using Dravotra.Utilisateurs.Models.Entities;
using Dravotra.Utilisateurs.Models.Rights;
using Humbaba.Authorization.Services;
using Hydra.Enum.Extents;
using Nabu.Data;
using Nabu.Data.Extents;

namespace Dravotra.Communs.Back.Services;

public class GestionInfoToolService(
   IDao dao,
   IHumbabaAuthorizationService authorizationService)
   : IGestionInfoToolService
{
   public async Task<ApiPaginationContainer<GestionInfoToolData>> GetApiPanigationContainer(GestionInfoToolFilterData filter, CancellationToken cancellationToken, ClaimsPrincipal? claims = null)
   {
      var specification = filter.GetSpecification();

      // The count is taken before Take and Skip are set, so it covers all matching rows. For
      // example, 45 matches with PageSize 10 give Total 45 and at most 10 rows in Datas.
      var total = await dao.CountAsync(specification, cancellationToken);
      specification.Take = filter.PageSize;
      specification.Skip = filter.Skip;
      specification.IsPagingEnabled = true;

      return new()
      {
         Datas = await dao.SelectAsync<ToolInfo, GestionInfoToolData, InfoToolMapper>(specification, cancellationToken),
         Total = total
      };
   }

   public async Task ToggleEtat(bool etat, string idInfoTool, string idAgence, ClaimsPrincipal? claims = null)
   {
      if (!(await authorizationService.AuthorizeAsync<AccesInfoTools>(idAgence, claims)).Succeeded)
      {
         throw new UnauthorizedAccessException();
      }
      // The match needs both the agency and the id, so a record with this id in another agency is
      // left unchanged.
      await dao.UpdateAsync<ToolInfo>(t => t.IdAgence == idAgence && t.Id == idInfoTool, u =>
      {
         u.IsActive = etat;
      });
   }
   public async Task<IEnumerable<LogoutInfoToolData>> GetLogoutUrls()
   {
      var urls = await dao.SelectAsync<ToolInfo, LogoutInfoToolData>(t => t.LogoutUri != null && t.LogoutUri != "");
      // DistinctBy keeps the first record for each logout URI, so tools that share a URI produce
      // one entry.
      return urls.DistinctBy(t => t.LogoutUri);
   }
   public async Task UpdateInfoTool(GestionInfoToolData data, ClaimsPrincipal? claims = null)
   {
      if (!(await authorizationService.AuthorizeAsync<AccesInfoTools>(data.AgenceId, claims)).Succeeded)
      {
         throw new UnauthorizedAccessException();
      }

      await dao.UpdateAsync<ToolInfo>(t => t.IdAgence == data.AgenceId && t.Id == data.Id, u =>
      {
         u.BaseUri = data.BaseUri;
         u.IsActive = data.IsActive;
      });
   }

   public async Task InitInfoTools()
   {
      await dao.TransactionBegin();
      try
      {
         // Only enum values without BackOnlyAttribute count as tools that need records.
         var outils = Enum.GetValues<EDravotraTool>()
            .Where(e => e.GetAttribute<BackOnlyAttribute>() is null);

         // Records whose tool is not in that set are deleted before the existing list is loaded,
         // so they are not counted as present.
         await dao.DeleteAsync<ToolInfo>(t => outils.Contains(t.Tool) == false);

         var toolInfos = await dao.ListAllAsync<ToolInfo>();
         var agences = await dao.SelectAllAsync<Agence, string>(a => a.Id);
         List<ToolInfo> news = [];
         foreach (var agenceId in agences)
         {
            foreach (var eDravotraTool in outils)
            {
               // Each agency needs one record per tool. For example, with 2 agencies, 3 tools and
               // 4 existing records, 2 new records are added.
               if (toolInfos.Any(t => t.Tool == eDravotraTool && t.IdAgence == agenceId) is false)
               {
                  news.Add(new ToolInfo()
                  {
                     IdAgence = agenceId,
                     Tool = eDravotraTool, 
                     BaseUri = "https://localhost:8001",
                     IsActive = false
                  });
               }
            }
         }
         await dao.AddAsync(news);
      }
      catch 
      {
         // Any failure rolls back the deletions and additions together, and the exception is then
         // rethrown to the caller.
         await dao.TransactionRollback();
         throw;
      }

      // The commit is reached only when every step succeeded.
      await dao.TransactionCommit();
   }
}
