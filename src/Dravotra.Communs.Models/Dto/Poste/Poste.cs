/*
 * Read side of job posts: a filter and a read model that projects only the Id and needs
 * AccesParametragePoste. The entity name is fully qualified because a bare Poste here would name
 * the enclosing namespace.
 */
using System.Linq.Expressions;
using BlazorParameter.Commons.Interfaces;
using Dravotra.Communs.Abstractions.Attributes;
using Dravotra.Utilisateurs.Models.Dto.Filters;
using Dravotra.Utilisateurs.Models.Rights;

namespace Dravotra.Communs.Models.Dto.Poste;

public class PosteFilter : EntityFilter<Utilisateurs.Models.Entities.Poste>;

[ApiRead(typeof(AccesParametragePoste))]
public class PosteReadData : IReadModel<Utilisateurs.Models.Entities.Poste, PosteReadData>
{
    public string Id { get; set; } = "";

    public Expression<Func<Utilisateurs.Models.Entities.Poste, PosteReadData>> Mapper => p => new PosteReadData { Id = p.Id };
}
