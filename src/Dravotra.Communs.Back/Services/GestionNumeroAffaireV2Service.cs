/*
 * Serves read access to NumeroAffaire records in two forms: a single record by id, and a filtered,
 * sorted, paged list. Both reads first check that the caller holds at least one authorized
 * resource for the AccesParametrageNumeroAffaire right, and throw UnauthorizedKelpieException if
 * none is found. Each read then maps entities straight into DTOs through the data access object.
 */
using Dravotra.Communs.Models.Dto.NumeroAffaires;
using Dravotra.Communs.Models.Entities;
using Dravotra.Utilisateurs.Models.Rights;
using Humbaba.Authorization.Services;
using Kelpie.Abstractions.Exceptions;
using Kelpie.Abstractions.Interfaces;
using Nabu.Data;
using Nabu.Data.Querying;
using System;
using System.Linq;
using System.Security.Claims;

namespace Dravotra.Communs.Back.Services;

public class GestionNumeroAffaireV2Service(IDao dao, IHumbabaAuthorizationService authorizationService) :
    IKelpieRead<NumeroAffaireSynKroDataDto>,
    IKelpieRead<NumeroAffaireDto, NumeroAffaireKelpieFilter>
{
    private readonly IDao _dao = dao;
    private readonly IHumbabaAuthorizationService _authorizationService = authorizationService;

    async Task<NumeroAffaireSynKroDataDto> IKelpieRead<NumeroAffaireSynKroDataDto>.Read(
        string id,
        ClaimsPrincipal claimsPrincipal,
        CancellationToken cancellationToken)
    {
        // Only whether this list is empty matters. The returned resources do not narrow which
        // record can be read, so any authorized resource grants access to every id.
        var rights = await this._authorizationService.GetAuthorizedResources<AccesParametrageNumeroAffaire>(claimsPrincipal);

        if (!rights.Any())
        {
            throw new UnauthorizedKelpieException("Vous n'avez pas les droits pour accès aux numéros d'affaires");
        }

        // Unlike the list view, this projection includes the agency and creator fields.
        return await this._dao.SelectByIdAsync<NumeroAffaire, NumeroAffaireSynKroDataDto>(
            id,
            n => new NumeroAffaireSynKroDataDto
            {
                Id = n.Id,
                Numero = n.Numero,
                Description = n.Description,
                AgenceId = n.AgenceId,
                IdentifiantCreateur = n.IdentifiantCreateur
            });
    }

    async Task<Kelpie.Abstractions.Models.PaginationContainer<NumeroAffaireDto>> IKelpieRead<NumeroAffaireDto, NumeroAffaireKelpieFilter>.Read(
        NumeroAffaireKelpieFilter filter,
        ClaimsPrincipal claimsPrincipal,
        CancellationToken cancellationToken)
    {
        var rights = await this._authorizationService.GetAuthorizedResources<AccesParametrageNumeroAffaire>(claimsPrincipal);
        
        if (!rights.Any())
        {
            throw new UnauthorizedKelpieException("Vous n'avez pas les droits pour accès aux numéros d'affaires");
        }

        // The search is uppercased, then trimmed, so " ab12 " becomes "AB12". A whitespace-only
        // search becomes an empty string rather than null, and Contains with an empty string
        // matches every row, just like no search.
        var normalizeSearch = filter.Search?.ToUpper().Trim();

        Specification<NumeroAffaire> specification = new()
        {
            Criteria = (n) =>
                    normalizeSearch == null
                    || n.Numero.Contains(normalizeSearch)
        };

        // The count runs before Skip, Take and paging are set, so Total is the size of the whole
        // filtered set, not of the returned page.
        var total = await this._dao.CountAsync(specification);
        specification.Skip = filter.Skip;
        specification.Take = filter.PageSize;
        specification.IsPagingEnabled = true;

        // OrderedBy is matched against DTO property names. A null or unknown value falls to the
        // default case, which sorts by Id ascending and ignores IsOrderByDescending.
        switch (filter.OrderedBy)
        {
            case nameof(NumeroAffaireDto.Numero):
                specification.OrderBy(n => n.Numero, filter.IsOrderByDescending);
                break;
            case nameof(NumeroAffaireDto.Description):
                specification.OrderBy(n => n.Description, filter.IsOrderByDescending);
                break;
            case nameof(NumeroAffaireDto.Creation):
                // This sorts on the entity's date, not on the dd/MM/yyyy string built below, so
                // the order stays chronological across months and years.
                specification.OrderBy(n => n.Creation, filter.IsOrderByDescending);
                break;
            default:
                specification.OrderBy(n => n.Id, false);
                break;
        }

        var numerosAffaire = await this._dao.SelectAsync<NumeroAffaire, NumeroAffaireDto>(
            specification,
            n => new NumeroAffaireDto
            {
                Id = n.Id,
                Numero = n.Numero,
                Description = n.Description,
                Creation = n.Creation.ToString("dd/MM/yyyy")
            });

        return new Kelpie.Abstractions.Models.PaginationContainer<NumeroAffaireDto>
        {
            Datas = numerosAffaire,
            Total = total
        };
    }
}
