/*
 * Exposes contract types for reading. TypeContratFilter filters by id with optional paging, and
 * TypeContratReadData is tagged ApiRead with the AccesParametrageTypeContrat right.
 */
using System.Linq.Expressions;
using BlazorParameter.Commons.Interfaces;
using Dravotra.Communs.Abstractions.Attributes;
using Dravotra.Utilisateurs.Models.Dto.Filters;
using Dravotra.Utilisateurs.Models.Entities;
using Dravotra.Utilisateurs.Models.Rights;

namespace Dravotra.Communs.Models.Dto.TypeDeContrat;

public class TypeContratFilter : EntityFilter<TypeContrat>;

[ApiRead(typeof(AccesParametrageTypeContrat))]
public class TypeContratReadData : IReadModel<TypeContrat, TypeContratReadData>
{
    public string Id { get; set; } = "";

    /// <summary>
    /// The projection keeps only Id. It is an expression tree, so it can be composed into a query
    /// instead of running as compiled code.
    /// </summary>
    public Expression<Func<TypeContrat, TypeContratReadData>> Mapper => t => new TypeContratReadData { Id = t.Id };
}
