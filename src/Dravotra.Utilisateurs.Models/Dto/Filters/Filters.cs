/*
 * Shared filter and page types. EntityFilter turns Ids, Skip and PageSize into a Specification,
 * and ApiPaginationContainer pairs one page of data with the total count.
 */
using BlazorParameter.Commons.Interfaces;
using Nabu.Data.Models;
using Nabu.Data.Querying;

namespace Dravotra.Utilisateurs.Models.Dto.Filters;

public class ApiPaginationContainer<T>
{
    public IEnumerable<T> Datas { get; set; } = [];
    public int Total { get; set; }
}

/// <summary>Filtre par identifiants, avec la pagination quand PageSize est donné.</summary>
public class EntityFilter<TEntity> : IFilter<TEntity> where TEntity : Entity
{
    public IEnumerable<string>? Ids { get; set; }
    public int Skip { get; set; }
    public int PageSize { get; set; }

    public ISpecification<TEntity> GetSpecification()
    {
        // When Ids is null, Criteria stays null; an empty Ids matches no entity. Paging is enabled
        // only when PageSize is above 0. Example: Skip 20 with PageSize 10 reads items 21 to 30.
        var ids = Ids;
        return new Specification<TEntity>
        {
            Criteria = ids == null ? null : e => ids.Contains(e.Id),
            Skip = Skip,
            Take = PageSize,
            IsPagingEnabled = PageSize > 0
        };
    }
}
