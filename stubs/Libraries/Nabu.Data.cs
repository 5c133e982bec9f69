// Stand-in for the Nabu.Data library (IDao, entities, specifications, mappers): a data access
// layer that stores through EF Core over SQLite, with the schema made from the entity classes.
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Nabu.Data.Models;
using Nabu.Data.Querying;

namespace Nabu.Data.Models
{
    public interface IEntity;

    public abstract class Entity : IEntity
    {
        [Key]
        public string Id { get; set; } = "";
    }
}

namespace Nabu.Data.Querying
{
    public interface ISelectMapper<T, TSelect>
    {
        Expression<Func<T, TSelect>> Mapper { get; }
    }

    /// <summary>Mapper whose projection depends on a context value given at the select.</summary>
    public interface IContextSelectMapper<T, TSelect, TContext>
    {
        Expression<Func<T, TSelect>> GetMapper(TContext context);
    }

    public interface ISelectGroupByMapper<T, TKey, TSelect>
    {
        Expression<Func<IGrouping<TKey, T>, TSelect>> GroupByMapper { get; }
    }

    public interface ISpecification<T>
    {
        Expression<Func<T, bool>>? Criteria { get; set; }
        int Skip { get; set; }
        int Take { get; set; }
        bool IsPagingEnabled { get; set; }
        IQueryable<T> Apply(IQueryable<T> query);
    }

    public class Specification<T> : ISpecification<T>
    {
        private Func<IQueryable<T>, IQueryable<T>>? _orderBy;

        public Expression<Func<T, bool>>? Criteria { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
        public bool IsPagingEnabled { get; set; }

        public Specification<T> OrderBy<TKey>(Expression<Func<T, TKey>> key, bool descending)
        {
            _orderBy = q => descending ? q.OrderByDescending(key) : q.OrderBy(key);
            return this;
        }

        public IQueryable<T> Apply(IQueryable<T> query)
        {
            if (Criteria != null) query = query.Where(Criteria);
            if (_orderBy != null) query = _orderBy(query);
            return IsPagingEnabled ? query.Skip(Skip).Take(Take) : query;
        }
    }
}

namespace Nabu.Data.Extents
{
    public static class DaoExtents
    {
        public static Task<IReadOnlyList<T>> ListAllAsync<T>(this IDao dao) where T : class, IEntity =>
            dao.SelectAllAsync<T, T>(t => t);
    }
}

namespace Nabu.Data
{
    public interface IDao
    {
        Task<bool> AnyAsync<T>(Expression<Func<T, bool>> criteria) where T : class, IEntity;
        Task<int> CountAsync<T>(ISpecification<T> spec, CancellationToken cancellationToken = default) where T : class, IEntity;
        Task<IReadOnlyList<TSelect>> SelectAllAsync<T, TSelect>(Expression<Func<T, TSelect>> mapper, CancellationToken cancellationToken = default) where T : class, IEntity;
        Task<IReadOnlyList<TSelect>> SelectAsync<T, TSelect>(Expression<Func<T, bool>> criteria, Expression<Func<T, TSelect>> mapper, CancellationToken cancellationToken = default) where T : class, IEntity;
        Task<IReadOnlyList<TSelect>> SelectAsync<T, TSelect>(ISpecification<T> spec, Expression<Func<T, TSelect>> mapper, CancellationToken cancellationToken = default) where T : class, IEntity;
        Task<TSelect?> SelectFirstOrDefaultAsync<T, TSelect>(Expression<Func<T, bool>> criteria, Expression<Func<T, TSelect>> mapper, CancellationToken cancellationToken = default) where T : class, IEntity;
        Task<TSelect?> SelectFirstOrDefaultAsync<T, TSelect>(ISpecification<T> spec, Expression<Func<T, TSelect>> mapper, CancellationToken cancellationToken = default) where T : class, IEntity;
        Task<TSelect> SelectByIdAsync<T, TSelect>(string id, Expression<Func<T, TSelect>> mapper) where T : Entity;
        Task<IReadOnlyList<TSelect>> SelectGroupBy<T, TKey, TSelect>(ISpecification<T> spec, Expression<Func<T, TKey>> groupBy, Expression<Func<IGrouping<TKey, T>, TSelect>> mapper, CancellationToken cancellationToken = default) where T : class, IEntity;
        Task AddAsync<T>(T entity) where T : class, IEntity;
        Task AddAsync<T>(IEnumerable<T> entities) where T : class, IEntity;
        Task UpdateAsync<T>(Expression<Func<T, bool>> criteria, Action<T> update) where T : class, IEntity;
        Task DeleteAsync<T>(Expression<Func<T, bool>> criteria) where T : class, IEntity;
        Task TransactionBegin();
        Task TransactionCommit();
        Task TransactionRollback();

        // Selects with the mapper that TSelect gives, itself or for a context value.
        Task<IReadOnlyList<TSelect>> SelectAllAsync<T, TSelect>() where T : class, IEntity where TSelect : ISelectMapper<T, TSelect>, new() =>
            SelectAllAsync(new TSelect().Mapper);

        Task<IReadOnlyList<TSelect>> SelectAsync<T, TSelect>(Expression<Func<T, bool>> criteria) where T : class, IEntity where TSelect : ISelectMapper<T, TSelect>, new() =>
            SelectAsync(criteria, new TSelect().Mapper);

        Task<IReadOnlyList<TSelect>> SelectAsync<T, TSelect>(ISpecification<T> spec) where T : class, IEntity where TSelect : ISelectMapper<T, TSelect>, new() =>
            SelectAsync(spec, new TSelect().Mapper);

        Task<TSelect?> SelectFirstOrDefaultAsync<T, TSelect>(Expression<Func<T, bool>> criteria) where T : class, IEntity where TSelect : ISelectMapper<T, TSelect>, new() =>
            SelectFirstOrDefaultAsync(criteria, new TSelect().Mapper);

        Task<IReadOnlyList<TSelect>> SelectAsync<T, TSelect, TContext>(Expression<Func<T, bool>> criteria, TContext context) where T : class, IEntity =>
            SelectAsync(criteria, ContextMapper<T, TSelect, TContext>(context));

        Task<IReadOnlyList<TSelect>> SelectAsync<T, TSelect, TContext>(ISpecification<T> spec, TContext context) where T : class, IEntity =>
            SelectAsync(spec, ContextMapper<T, TSelect, TContext>(context));

        private static Expression<Func<T, TSelect>> ContextMapper<T, TSelect, TContext>(TContext context) =>
            Activator.CreateInstance<TSelect>() is IContextSelectMapper<T, TSelect, TContext> mapper
                ? mapper.GetMapper(context)
                : throw new InvalidOperationException($"{typeof(TSelect).Name} has no mapper for a {typeof(TContext).Name} context");
    }

    /// <summary>
    /// IDao over a SQLite store: one open connection for the Dao's life, the tables created from
    /// every IEntity class of the given assemblies (and of this one) when the store is opened.
    /// </summary>
    public class Dao : DbContext, IDao
    {
        private readonly SqliteConnection _connection;
        private readonly Assembly[] _assemblies;

        public Dao(string connectionString, params Assembly[] assemblies)
        {
            _connection = new SqliteConnection(connectionString);
            _connection.Open();
            _assemblies = [.. assemblies.Append(typeof(Dao).Assembly).Distinct()];
            Database.EnsureCreated();
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) =>
            optionsBuilder.UseSqlite(_connection);

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            foreach (var type in _assemblies.SelectMany(a => a.GetTypes())
                         .Where(t => t is { IsClass: true, IsAbstract: false } && typeof(IEntity).IsAssignableFrom(t)))
            {
                modelBuilder.Entity(type);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            _connection.Dispose();
        }

        private IQueryable<T> Query<T>() where T : class => Set<T>().AsNoTracking();

        public Task<bool> AnyAsync<T>(Expression<Func<T, bool>> criteria) where T : class, IEntity =>
            Query<T>().AnyAsync(criteria);

        public Task<int> CountAsync<T>(ISpecification<T> spec, CancellationToken cancellationToken = default) where T : class, IEntity =>
            (spec.Criteria == null ? Query<T>() : Query<T>().Where(spec.Criteria)).CountAsync(cancellationToken);

        public async Task<IReadOnlyList<TSelect>> SelectAllAsync<T, TSelect>(Expression<Func<T, TSelect>> mapper, CancellationToken cancellationToken = default) where T : class, IEntity =>
            await Query<T>().Select(mapper).ToListAsync(cancellationToken);

        public async Task<IReadOnlyList<TSelect>> SelectAsync<T, TSelect>(Expression<Func<T, bool>> criteria, Expression<Func<T, TSelect>> mapper, CancellationToken cancellationToken = default) where T : class, IEntity =>
            await Query<T>().Where(criteria).Select(mapper).ToListAsync(cancellationToken);

        public async Task<IReadOnlyList<TSelect>> SelectAsync<T, TSelect>(ISpecification<T> spec, Expression<Func<T, TSelect>> mapper, CancellationToken cancellationToken = default) where T : class, IEntity =>
            await spec.Apply(Query<T>()).Select(mapper).ToListAsync(cancellationToken);

        public Task<TSelect?> SelectFirstOrDefaultAsync<T, TSelect>(Expression<Func<T, bool>> criteria, Expression<Func<T, TSelect>> mapper, CancellationToken cancellationToken = default) where T : class, IEntity =>
            Query<T>().Where(criteria).Select(mapper).FirstOrDefaultAsync(cancellationToken);

        public Task<TSelect?> SelectFirstOrDefaultAsync<T, TSelect>(ISpecification<T> spec, Expression<Func<T, TSelect>> mapper, CancellationToken cancellationToken = default) where T : class, IEntity =>
            spec.Apply(Query<T>()).Select(mapper).FirstOrDefaultAsync(cancellationToken);

        public async Task<TSelect> SelectByIdAsync<T, TSelect>(string id, Expression<Func<T, TSelect>> mapper) where T : Entity =>
            (await Query<T>().Where(e => e.Id == id).Select(mapper).FirstOrDefaultAsync())!;

        public async Task<IReadOnlyList<TSelect>> SelectGroupBy<T, TKey, TSelect>(ISpecification<T> spec, Expression<Func<T, TKey>> groupBy, Expression<Func<IGrouping<TKey, T>, TSelect>> mapper, CancellationToken cancellationToken = default) where T : class, IEntity =>
            await spec.Apply(Query<T>()).GroupBy(groupBy).Select(mapper).ToListAsync(cancellationToken);

        public new Task AddAsync<T>(T entity) where T : class, IEntity => AddAsync([entity]);

        public async Task AddAsync<T>(IEnumerable<T> entities) where T : class, IEntity
        {
            foreach (var entity in entities)
            {
                if (entity is Entity { Id: null or "" } withoutId) withoutId.Id = Guid.NewGuid().ToString();
                Set<T>().Add(entity);
            }
            await SaveAsync();
        }

        public async Task UpdateAsync<T>(Expression<Func<T, bool>> criteria, Action<T> update) where T : class, IEntity
        {
            foreach (var entity in await Set<T>().Where(criteria).ToListAsync()) update(entity);
            await SaveAsync();
        }

        public Task DeleteAsync<T>(Expression<Func<T, bool>> criteria) where T : class, IEntity =>
            Set<T>().Where(criteria).ExecuteDeleteAsync();

        private async Task SaveAsync()
        {
            try
            {
                await SaveChangesAsync();
            }
            finally
            {
                ChangeTracker.Clear();
            }
        }

        public Task TransactionBegin() => Database.BeginTransactionAsync();

        public Task TransactionCommit() => Database.CommitTransactionAsync();

        public Task TransactionRollback() => Database.RollbackTransactionAsync();
    }
}
