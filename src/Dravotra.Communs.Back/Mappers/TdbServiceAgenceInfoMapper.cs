/*
 * Describes, as an expression tree, how one TableauDeBord row becomes a flat
 * TdbServiceAgenceInfoDto that joins the dashboard with its referent dashboard, its service and
 * its agency. Because it is an Expression rather than a delegate, it can be handed to a query
 * layer through ISelectMapper instead of only being run in memory.
 */
using Dravotra.Synchronisation.Abstractions.Models.Dtos;
using Dravotra.Utilisateurs.Models.Entities;

using Nabu.Data.Querying;

using System.Linq.Expressions;

namespace Dravotra.Communs.Back.Mappers;

public class TdbServiceAgenceInfoMapper : ISelectMapper<TableauDeBord, TdbServiceAgenceInfoDto>
{
    /// <summary>
    /// Each display field is "Nom Prenom" joined by one space, so Nom "A" and Prenom "B" give "A
    /// B". A missing manager or service head gives null instead of a string.
    /// </summary>
    public Expression<Func<TableauDeBord, TdbServiceAgenceInfoDto>> Mapper =>
        (TableauDeBord tdb) => new TdbServiceAgenceInfoDto
        {
            IdTdb = tdb.Id,
            CodeTdb = tdb.Code,
            NameTdb = tdb.Name,
            EnableTdb = tdb.Enabled,
            DisplayManagerTdb = tdb.Manager == null ? null : $"{tdb.Manager.Nom} {tdb.Manager.Prenom}",
            IdentifiantManagerTdb = tdb.Manager.Identifiant,

            IdTdbReferent = tdb.IdReferent,
            CodeTdbReferent = tdb.Referent.Code,
            NameTdbReferent = tdb.Referent.Name,
            EnableTdbReferent = tdb.Referent.Enabled,
            DisplayManagerPlusTdb = tdb.Referent.Manager == null ? null : $"{tdb.Referent.Manager.Nom} {tdb.Referent.Manager.Prenom}",
            IdentifiantManagerPlusTdb = tdb.Referent.Manager.Identifiant,

            IdService = tdb.ServiceId,
            NameService = tdb.Service.Name,
            MontantMaxDelegationService = tdb.Service.MontantMaxDelegation,
            EnableService = tdb.Service.Enabled,
            DisplayChefService = tdb.Service.ChefService == null ? null : $"{tdb.Service.ChefService.Nom} {tdb.Service.ChefService.Prenom}",
            IdentifiantChefService = tdb.Service.ChefService.Identifiant,

            IdAgence = tdb.IdAgence,
            IdentifiantAgence = tdb.Agence.Identifiant,
            NumeroBuAgence = tdb.Agence.NumeroBu,
            NomBuAgence = tdb.Agence.NomBu,
        };
}
