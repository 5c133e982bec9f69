/*
 * Adds generic query overloads to any IDao that take a mapper type instead of a mapper object.
 * Each method builds a new TMapper through its parameterless constructor and reads its Mapper or
 * GroupByMapper member. It passes that member, with the criteria, specification or grouping key
 * and the token, to the IDao method of the same name and returns that task without awaiting it. No
 * state is kept between calls.
 */
using System.Linq.Expressions;
using Nabu.Data;
using Nabu.Data.Extents;
using Nabu.Data.Models;
using Nabu.Data.Querying;

namespace Dravotra.Communs.Back.Services
{
	public static class DaoExtent
	{
		/// <summary>
		/// The extension block lets these methods be called on an IDao value as if they were its
		/// own members, with dao as the receiver.
		/// </summary>
		extension (IDao dao)
		{
			// Callers must give all three type arguments, since no argument lets TSelect or
			// TMapper be inferred.
			public Task<IReadOnlyList<TSelect>> SelectAllAsync<T, TSelect, TMapper>(
				CancellationToken cancellationToken = default
			)
				where TMapper : ISelectMapper<T, TSelect>,
					new()
				where T : class,
					IEntity,
					new()
			{
				var mapper = new TMapper();
				return dao.SelectAllAsync(mapper.Mapper, cancellationToken);
			}

			// Filters with an expression over T, while the next overload takes an ISpecification
			// instead.
			public Task<IReadOnlyList<TSelect>> SelectAsync<T, TSelect, TMapper>(
				Expression<Func<T, bool>> criteria,
				CancellationToken cancellationToken = default
			)
				where TMapper :
					ISelectMapper<T, TSelect>,
					new()
				where T : class,
					IEntity,
					new()
			{
				var mapper = new TMapper();
				return dao.SelectAsync(criteria, mapper.Mapper, cancellationToken);
			}

			public Task<IReadOnlyList<TSelect>> SelectAsync<T, TSelect, TMapper>(
				ISpecification<T> spec,
				CancellationToken cancellationToken = default
			)
				where TMapper :
					ISelectMapper<T, TSelect>,
					new()
				where T : class,
					IEntity,
					new()
			{
				var mapper = new TMapper();
				return dao.SelectAsync(spec, mapper.Mapper, cancellationToken);
			}

			// Returns the inner call's nullable TSelect as it comes back.
			public Task<TSelect?> SelectFirstOrDefaultAsync<T, TSelect, TMapper>(
				ISpecification<T> spec,
				CancellationToken cancellationToken = default
			)
				where TMapper :
					ISelectMapper<T, TSelect>,
					new()
				where T : class,
					IEntity,
					new()
			{
				var mapper = new TMapper();
				return dao.SelectFirstOrDefaultAsync(spec, mapper.Mapper, cancellationToken);
			}

			public Task<TSelect?> SelectFirstOrDefaultAsync<T, TSelect, TMapper>(
				Expression<Func<T, bool>> criteria,
				CancellationToken cancellationToken = default
			)
				where TMapper :
					ISelectMapper<T, TSelect>,
					new()
				where T : class,
					IEntity,
					new()
			{
				var mapper = new TMapper();
				return dao.SelectFirstOrDefaultAsync(criteria, mapper.Mapper, cancellationToken);
			}

			// TMapper here must supply GroupByMapper, typed over the grouping key TKey that
			// groupBy yields, rather than Mapper.
			public Task<IReadOnlyList<TSelect>> SelectGroupBy<T, TKey, TSelect, TMapper>(
				ISpecification<T> spec,
				Expression<Func<T, TKey>> groupBy,
				CancellationToken cancellationToken = default
			)
				where TMapper :
					ISelectGroupByMapper<T, TKey, TSelect>,
					new()
				where T : class,
					IEntity,
					new()
			{
				var mapper = new TMapper();
				return dao.SelectGroupBy(spec, groupBy, mapper.GroupByMapper, cancellationToken);
			}
		}
	}
}
