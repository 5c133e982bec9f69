/*
 * Case number DTOs: outward shapes with a string creation date or a creator identifiant, a paging
 * filter with search and ordering, entity filters, a read model, a management view model and the
 * edit model. The read and edit models require AccesParametrageNumeroAffaire on the agency; the
 * view model carries no attribute. The edit model stamps the creation time on create and leaves
 * the agency and creation date untouched on update.
 */
using System.Linq.Expressions;
using BlazorParameter.Commons.Interfaces;
using Dravotra.Communs.Abstractions.Attributes;
using Dravotra.Communs.Models.Entities;
using Dravotra.Utilisateurs.Models.Dto.Filters;
using Dravotra.Utilisateurs.Models.Rights;
using Nabu.Data.Querying;

namespace Dravotra.Communs.Models.Dto.NumeroAffaires;

public class NumeroAffaireSynKroDataDto
{
    public string Id { get; set; } = "";
    public string Numero { get; set; } = "";
    public string Description { get; set; } = "";
    public string AgenceId { get; set; } = "";
    public string IdentifiantCreateur { get; set; } = "";
}

public class NumeroAffaireDto
{
    public string Id { get; set; } = "";
    public string Numero { get; set; } = "";
    public string Description { get; set; } = "";
    /// <summary>
    /// Creation is a string here, unlike the DateTime in the read and view models.
    /// </summary>
    public string Creation { get; set; } = "";
}

/// <summary>
/// Skip and PageSize set the page window, for example Skip 20 with PageSize 10 for the third page
/// of ten, while OrderedBy and IsOrderByDescending set the sort.
/// </summary>
public class NumeroAffaireKelpieFilter
{
    public string? Search { get; set; }
    public int Skip { get; set; }
    public int PageSize { get; set; }
    public string? OrderedBy { get; set; }
    public bool IsOrderByDescending { get; set; }
}

public class NumeroAffaireFilter : EntityFilter<NumeroAffaire>;

public class GestionNumeroAffaireFilterData : EntityFilter<NumeroAffaire>;

[ApiRead(typeof(AccesParametrageNumeroAffaire))]
public class NumeroAffaireReadData : IReadModel<NumeroAffaire, NumeroAffaireReadData>
{
    public string Id { get; set; } = "";
    public string Numero { get; set; } = "";
    public string Description { get; set; } = "";
    public string AgenceId { get; set; } = "";
    public string IdentifiantCreateur { get; set; } = "";
    public DateTime Creation { get; set; }
    public string TableauDeBordId { get; set; } = "";

    public Expression<Func<NumeroAffaire, NumeroAffaireReadData>> Mapper => n => new NumeroAffaireReadData
    {
        Id = n.Id, Numero = n.Numero, Description = n.Description, AgenceId = n.AgenceId,
        IdentifiantCreateur = n.IdentifiantCreateur, Creation = n.Creation, TableauDeBordId = n.TableauDeBordId
    };
}

public class GestionNumeroAffaireViewModel : ISelectMapper<NumeroAffaire, GestionNumeroAffaireViewModel>
{
    public string Id { get; set; } = "";
    public string Numero { get; set; } = "";
    public string Description { get; set; } = "";
    public DateTime Creation { get; set; }
    public string CodeTableauDeBord { get; set; } = "";

    /// <summary>
    /// CodeTableauDeBord is read through the TableauDeBord navigation, so in the example the number
    /// on T1 lists as TRX.
    /// </summary>
    public Expression<Func<NumeroAffaire, GestionNumeroAffaireViewModel>> Mapper => n => new GestionNumeroAffaireViewModel
    {
        Id = n.Id, Numero = n.Numero, Description = n.Description, Creation = n.Creation, CodeTableauDeBord = n.TableauDeBord.Code
    };
}

[ApiRead(typeof(AccesParametrageNumeroAffaire)), ApiCreate(typeof(AccesParametrageNumeroAffaire))]
public class EditNumeroAffaireData : IReadModel<NumeroAffaire, EditNumeroAffaireData>, ICreateModel<NumeroAffaire>, IUpdateModel<NumeroAffaire>
{
    public string? Id { get; set; }
    public string Numero { get; set; } = "";
    public string Description { get; set; } = "";
    public string AgenceId { get; set; } = "";
    public string TableauDeBordId { get; set; } = "";

    public Expression<Func<NumeroAffaire, EditNumeroAffaireData>> Mapper => n => new EditNumeroAffaireData
    {
        Id = n.Id, Numero = n.Numero, Description = n.Description, AgenceId = n.AgenceId, TableauDeBordId = n.TableauDeBordId
    };

    public Task<NumeroAffaire> GetEntity()
    {
        // A blank or whitespace Id becomes a new GUID, stored back on the form; Creation is UTC
        // now and is set only here.
        Id = string.IsNullOrWhiteSpace(Id) ? Guid.NewGuid().ToString() : Id;
        return Task.FromResult(new NumeroAffaire
        {
            Id = Id, Numero = Numero, Description = Description, AgenceId = AgenceId, TableauDeBordId = TableauDeBordId, Creation = DateTime.UtcNow
        });
    }

    /// <summary>
    /// AgenceId and Creation are not copied, so an update keeps the agency and creation date of the
    /// stored number.
    /// </summary>
    public void UpdateEntity(NumeroAffaire entity)
    {
        entity.Numero = Numero;
        entity.Description = Description;
        entity.TableauDeBordId = TableauDeBordId;
    }
}
