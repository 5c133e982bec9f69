using BlazorParameter.Commons.Interfaces;
using Dravotra.Utilisateurs.Abstractions.IServices;
using Microsoft.Extensions.Logging;
using Nabu.Data;
using Nabu.Data.Models;

namespace Dravotra.Communs.Back.Services;

/// <summary>
/// Service de création générique, avec le contrôle des droits d'AbstractCreateService.
/// </summary>
public class CreateService<TApiData, TEntity>(ILoginService loginService, IDao dao, ILogger<AbstractCreateService<TApiData, TEntity>> logger)
    : AbstractCreateService<TApiData, TEntity>(loginService, dao, logger), ICreateService<TApiData, TEntity>
    where TEntity : class, IEntity, new()
    where TApiData : ICreateModel<TEntity>;
