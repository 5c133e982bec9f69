// Stand-in for the BlazorParameter libraries: the generic CRUD interfaces and models of a parameter
// screen, the base create and read services, and working generic update and delete services.
using System.Security.Claims;
using BlazorParameter.Commons.Interfaces;
using Nabu.Data;
using Nabu.Data.Models;
using Nabu.Data.Querying;

namespace BlazorParameter.Commons.Interfaces
{
    public interface IReadModel<TEntity, TApiData> : ISelectMapper<TEntity, TApiData>;

    public interface ICreateModel<TEntity>
    {
        Task<TEntity> GetEntity();
    }

    public interface IUpdateModel<TEntity>
    {
        void UpdateEntity(TEntity entity);
    }

    public interface IFilter<TEntity>
    {
        ISpecification<TEntity> GetSpecification();
    }

    public class CRUDResult
    {
        public bool Succeed { get; private init; }
        public Exception? Exception { get; private init; }
        public string? ErrorDetails => Exception?.Message;

        public static CRUDResult Success() => new() { Succeed = true };

        public static CRUDResult Error(Exception exception) => new() { Exception = exception };
    }

    public interface IReadService<TApiData, TEntity, TFilter>
    {
        Task<IEnumerable<TApiData>> Read(TFilter filter, ClaimsPrincipal? claimsPrincipal = null);
        Task<IEnumerable<TApiData>> Read<TContext>(TFilter filter, TContext mapperContext, ClaimsPrincipal? claimsPrincipal = null);
        Task<int> Total(TFilter filter, ClaimsPrincipal? claimsPrincipal = null);
    }

    public interface ICreateService<TApiData, TEntity>
    {
        Task<CRUDResult> Create(TApiData data, ClaimsPrincipal? claimsPrincipal = null);
    }

    public interface IUpdateService<TApiData, TEntity, TFilter>
    {
        Task<CRUDResult> Update(TFilter filter, TApiData data, ClaimsPrincipal? claimsPrincipal = null);
    }

    public interface IDeleteService<TFilter, TEntity>
    {
        Task<CRUDResult> Delete(TFilter filter, ClaimsPrincipal? claimsPrincipal = null);
    }
}

namespace BlazorParameter.Back.Services.Implementations
{
    public abstract class AbstractCreateService<TApiData, TEntity>
        where TEntity : class, IEntity, new()
        where TApiData : ICreateModel<TEntity>
    {
        public abstract Task<CRUDResult> Create(TApiData data, ClaimsPrincipal? claimsPrincipal = null);
    }

    public abstract class AbstractReadService<TApiData, TEntity, TFilter>
        where TApiData : class, IReadModel<TEntity, TApiData>, new()
        where TEntity : Entity, new()
        where TFilter : IFilter<TEntity>
    {
        public abstract Task<IEnumerable<TApiData>> Read(TFilter filter, ClaimsPrincipal? claimsPrincipal = null);

        public abstract Task<IEnumerable<TContextApiData>> Read<TContextApiData, TContext>(TFilter filter, TContext mapperContext, ClaimsPrincipal? claimsPrincipal = null);

        public Task<IEnumerable<TApiData>> Read<TContext>(TFilter filter, TContext mapperContext, ClaimsPrincipal? claimsPrincipal = null) =>
            Read<TApiData, TContext>(filter, mapperContext, claimsPrincipal);
    }

    public class UpdateService<TApiData, TEntity, TFilter>(IDao dao) : IUpdateService<TApiData, TEntity, TFilter>
        where TApiData : IUpdateModel<TEntity>
        where TEntity : class, IEntity
        where TFilter : IFilter<TEntity>
    {
        public async Task<CRUDResult> Update(TFilter filter, TApiData data, ClaimsPrincipal? claimsPrincipal = null)
        {
            try
            {
                await dao.UpdateAsync(filter.GetSpecification().Criteria ?? (_ => true), data.UpdateEntity);
                return CRUDResult.Success();
            }
            catch (Exception exception)
            {
                return CRUDResult.Error(exception);
            }
        }
    }

    public class DeleteService<TFilter, TEntity>(IDao dao) : IDeleteService<TFilter, TEntity>
        where TEntity : class, IEntity
        where TFilter : IFilter<TEntity>
    {
        public async Task<CRUDResult> Delete(TFilter filter, ClaimsPrincipal? claimsPrincipal = null)
        {
            try
            {
                await dao.DeleteAsync(filter.GetSpecification().Criteria ?? (_ => true));
                return CRUDResult.Success();
            }
            catch (Exception exception)
            {
                return CRUDResult.Error(exception);
            }
        }
    }
}
