/*
 * Account number DTOs that carry nothing but the id: entity filters, a read model, a management
 * view model and an edit model. The read and edit models need AccesParametrageNumeroCompte; the
 * view model has no attribute.
 */
using System.Linq.Expressions;
using BlazorParameter.Commons.Interfaces;
using Dravotra.Communs.Abstractions.Attributes;
using Dravotra.Communs.Models.Entities;
using Dravotra.Utilisateurs.Models.Dto.Filters;
using Dravotra.Utilisateurs.Models.Rights;
using Nabu.Data.Querying;

namespace Dravotra.Communs.Models.Dto.NumeroComptes;

public class NumeroDeCompteFilter : EntityFilter<NumeroDeCompte>;

public class GestionNumeroCompteFilterData : EntityFilter<NumeroDeCompte>;

[ApiRead(typeof(AccesParametrageNumeroCompte))]
public class NumeroDeCompteReadData : IReadModel<NumeroDeCompte, NumeroDeCompteReadData>
{
    public string Id { get; set; } = "";

    public Expression<Func<NumeroDeCompte, NumeroDeCompteReadData>> Mapper => n => new NumeroDeCompteReadData { Id = n.Id };
}

/// <summary>
/// Used by the paging call of IGestionNumeroCompteService; it projects only Id.
/// </summary>
public class GestionNumeroCompteViewModel : ISelectMapper<NumeroDeCompte, GestionNumeroCompteViewModel>
{
    public string Id { get; set; } = "";

    public Expression<Func<NumeroDeCompte, GestionNumeroCompteViewModel>> Mapper => n => new GestionNumeroCompteViewModel { Id = n.Id };
}

[ApiRead(typeof(AccesParametrageNumeroCompte)), ApiCreate(typeof(AccesParametrageNumeroCompte))]
public class EditNumeroCompteData : IReadModel<NumeroDeCompte, EditNumeroCompteData>, ICreateModel<NumeroDeCompte>, IUpdateModel<NumeroDeCompte>
{
    public string? Id { get; set; }

    public Expression<Func<NumeroDeCompte, EditNumeroCompteData>> Mapper => n => new EditNumeroCompteData { Id = n.Id };

    public Task<NumeroDeCompte> GetEntity()
    {
        // A blank or whitespace Id becomes a new GUID, written back to the form, and the entity
        // holds only that id.
        Id = string.IsNullOrWhiteSpace(Id) ? Guid.NewGuid().ToString() : Id;
        return Task.FromResult(new NumeroDeCompte { Id = Id });
    }

    /// <summary>Le numéro de compte n'a pas d'autre champ que son identifiant.</summary>
    public void UpdateEntity(NumeroDeCompte entity)
    {
    }
}
