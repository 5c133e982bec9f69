/*
 * Exposes AbstractReadService as IReadService for one API model, entity and filter: the
 * constructor hands the login service, DAO and logger to the base, and no member is added.
 */
using BlazorParameter.Commons.Interfaces;
using Dravotra.Utilisateurs.Abstractions.IServices;
using Microsoft.Extensions.Logging;
using Nabu.Data;
using Nabu.Data.Models;

namespace Dravotra.Communs.Back.Services;

public class ReadService<TApiData, TEntity, TFilter>(ILoginService loginService, IDao dao, ILogger<AbstractReadService<TApiData, TEntity, TFilter>> logger)
    : AbstractReadService<TApiData, TEntity, TFilter>(loginService, dao, logger), IReadService<TApiData, TEntity, TFilter>
where TApiData : class, IReadModel<TEntity, TApiData>, new()
where TEntity : Entity, new()
where TFilter : IFilter<TEntity>;
