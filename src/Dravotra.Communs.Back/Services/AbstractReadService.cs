/*
 * Reads entities through the data-access object and returns them mapped to API models, or counts
 * them, while restricting what the connected user can see by agency. Each public method first
 * resolves the user from the claims and rejects anyone not connected. It then collects the
 * resource identities of the user's roles that grant any read right declared by ApiRead attributes
 * on TApiData. When TEntity implements IAgencySpecificEntity, a predicate limiting rows to those
 * identities is added to the filter's specification. The two Read methods log and rethrow query
 * failures, while Total turns off paging and counts.
 */
using Dravotra.Communs.Abstractions.Attributes;
using Dravotra.Utilisateurs.Models.Entities;
using Dravotra.Utilisateurs.Abstractions.IServices;
using Dravotra.Utilisateurs.Models.Rights;
using Dravotra.Utilisateurs.Models.Roles;
using BlazorParameter.Commons.Interfaces;
using Humbaba.Authorization;
using Hydra.LinQ;
using Microsoft.Extensions.Logging;
using Nabu.Data;
using Nabu.Data.Extents;
using Nabu.Data.Models;
using Nabu.Data.Querying;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Claims;

namespace Dravotra.Communs.Back.Services;
/// <summary>
/// Derived services fix the API model, entity and filter types; the login service, data-access
/// object and logger come in through the primary constructor.
/// </summary>
public abstract class AbstractReadService<TApiData, TEntity, TFilter>(ILoginService loginService, IDao dao, ILogger<AbstractReadService<TApiData, TEntity, TFilter>> logger) : BlazorParameter.Back.Services.Implementations.AbstractReadService<TApiData, TEntity, TFilter>
where TApiData : class, IReadModel<TEntity, TApiData>, new()
where TEntity : Entity, new()
where TFilter : BlazorParameter.Commons.Interfaces.IFilter<TEntity>
{
    public override async Task<IEnumerable<TApiData>> Read(TFilter filter, ClaimsPrincipal? claimsPrincipal = null)
    {
        var connectedUser = await loginService.GetConnectedUserInfoByClaim(claimsPrincipal);
        // A null user and a user whose IsConnected is false are both rejected before any query
        // runs.
        if(!(connectedUser?.IsConnected ?? false)) throw new UnauthorizedAccessException($"User {claimsPrincipal} not connected");
        // If TApiData has no ApiRead attribute, no right is ever checked, so the set stays empty
        // and agency-specific entities return nothing.
        var attributes = typeof(TApiData).GetCustomAttributes<ApiReadAttribute>();
        var authorizedAgenceId = new HashSet<string>();
        foreach(var role in connectedUser.Roles.Select(r => r.Role))
        {
            // Each attribute builds a right for this role's resource identity, and the identity is
            // added as soon as the role authorizes any one of them. The HashSet removes
            // duplicates: two roles on agency "A" and one unauthorized role on "B" give {"A"}.
            foreach(var right in attributes.Select(a => a.GetReadRight(role.ResourceValueIdentity)))
            {
                if(role.Authorize(right))
                {
                    authorizedAgenceId.Add(role.ResourceValueIdentity);
                }
            }
        }
        var specification = filter.GetSpecification();
        // Entities that are not agency-specific skip this step and are limited only by the
        // caller's filter.
        if(typeof(IAgencySpecificEntity).IsAssignableFrom(typeof(TEntity)))
        {
            // The lambda captures the set; the data-access layer evaluates the predicate against
            // each entity's IdAgence.
            Expression<Func<TEntity, bool>> boolExp = t => authorizedAgenceId.Contains((t as IAgencySpecificEntity)!.IdAgence!);
            // With no existing criteria the agency predicate is used alone; otherwise both must
            // hold.
            specification.Criteria = specification.Criteria == null ? boolExp : LinQUtils.CombineWithAnd(new[] { specification.Criteria, boolExp });
        }
        try
        {
            return await dao.SelectAsync<TEntity, TApiData>(specification);
        }
        catch(Exception ex)
        {
            // The error is logged and then rethrown unchanged, so callers still receive the
            // original exception and stack.
            logger.LogError(ex, ex.Message);
            throw;
        }
    }
    /// <summary>
    /// Same authorization and filtering as the other Read, but the mapping to TContextApiData is
    /// given the extra mapper context.
    /// </summary>
    public override async Task<IEnumerable<TContextApiData>> Read<TContextApiData, TContext>(TFilter filter, TContext mapperContext, ClaimsPrincipal? claimsPrincipal = null)
    {
        var connectedUser = await loginService.GetConnectedUserInfoByClaim(claimsPrincipal);
        if(!(connectedUser?.IsConnected ?? false)) throw new UnauthorizedAccessException($"User {claimsPrincipal} not connected");
        var attributes = typeof(TApiData).GetCustomAttributes<ApiReadAttribute>();
        var authorizedAgenceId = new HashSet<string>();
        foreach(var role in connectedUser.Roles.Select(r => r.Role))
        {
            foreach(var right in attributes.Select(a => a.GetReadRight(role.ResourceValueIdentity)))
            {
                if(role.Authorize(right))
                {
                    authorizedAgenceId.Add(role.ResourceValueIdentity);
                }
            }
        }
        var specification = filter.GetSpecification();
        if(typeof(IAgencySpecificEntity).IsAssignableFrom(typeof(TEntity)))
        {
            Expression<Func<TEntity, bool>> boolExp = t => authorizedAgenceId.Contains((t as IAgencySpecificEntity)!.IdAgence!);
            specification.Criteria = specification.Criteria == null ? boolExp : LinQUtils.CombineWithAnd(new[] { specification.Criteria, boolExp });
        }
        try
        {
            return await dao.SelectAsync<TEntity, TContextApiData, TContext>(specification, mapperContext);
        }
        catch(Exception ex)
        {
            logger.LogError(ex, ex.Message);
            throw;
        }
    }
    public async Task<int> Total(TFilter filter, ClaimsPrincipal? claimsPrincipal = null)
    {
        var connectedUser = await loginService.GetConnectedUserInfoByClaim(claimsPrincipal);
        if(!(connectedUser?.IsConnected ?? false)) throw new UnauthorizedAccessException($"User {claimsPrincipal} not connected");
        var attributes = typeof(TApiData).GetCustomAttributes<ApiReadAttribute>();
        var authorizedAgenceId = new HashSet<string>();
        foreach(var role in connectedUser.Roles.Select(r => r.Role))
        {
            foreach(var right in attributes.Select(a => a.GetReadRight(role.ResourceValueIdentity)))
            {
                if(role.Authorize(right))
                {
                    authorizedAgenceId.Add(role.ResourceValueIdentity);
                }
            }
        }
        var specification = filter.GetSpecification();
        if(typeof(IAgencySpecificEntity).IsAssignableFrom(typeof(TEntity)))
        {
            Expression<Func<TEntity, bool>> boolExp = t => authorizedAgenceId.Contains((t as IAgencySpecificEntity)!.IdAgence!);
            specification.Criteria = LinQUtils.CombineWithAnd(new[] { specification.Criteria, boolExp });
        }
        // Paging is switched off so the count covers every matching row, not just one page; this
        // changes the specification returned by the filter.
        specification.IsPagingEnabled = false;
        return await dao.CountAsync(specification);
    }
}
