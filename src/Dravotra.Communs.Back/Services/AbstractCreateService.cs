using System.Reflection;
using System.Security.Claims;
using Dravotra.Communs.Abstractions.Attributes;
using Dravotra.Utilisateurs.Abstractions.IServices;
using Dravotra.Utilisateurs.Models.Dto.Login;
using Dravotra.Utilisateurs.Models.Entities;
using BlazorParameter.Back.Services.Implementations;
using BlazorParameter.Commons.Interfaces;
using Humbaba.Authorization;
using Microsoft.Extensions.Logging;
using Nabu.Data;
using Nabu.Data.Models;

namespace Dravotra.Communs.Back.Services;

/// <summary>
/// Classe abstraite pour l'implémentation des services de création.
/// </summary>
/// <typeparam name="TApiData">Type de l'API de données.</typeparam>
/// <typeparam name="TEntity">Type de l'entité.</typeparam>
public abstract class AbstractCreateService<TApiData, TEntity> : BlazorParameter.Back.Services.Implementations.AbstractCreateService<TApiData, TEntity>
    where TEntity : class, IEntity, new()
    where TApiData : BlazorParameter.Commons.Interfaces.ICreateModel<TEntity>
{
    /// <summary>
    /// Service de connexion de l'utilisateur.
    /// </summary>
    private ILoginService _loginService;
    
    /// <summary>
    /// DAO pour l'accès aux données.
    /// </summary>
    private IDao _dao;
    
    /// <summary>
    /// Logger pour les messages d'erreur et d'information.
    /// </summary>
    private ILogger<AbstractCreateService<TApiData, TEntity>> _logger;

    /// <summary>
    /// Constructeur avec les services utilisés à la création.
    /// </summary>
    protected AbstractCreateService(ILoginService loginService, IDao dao, ILogger<AbstractCreateService<TApiData, TEntity>> logger)
    {
        _loginService = loginService;
        _dao = dao;
        _logger = logger;
    }

    /// <summary>
    /// Méthode pour créer une nouvelle entité.
    /// </summary>
    /// <param name="data">Données à créer.</param>
    /// <param name="claimsPrincipal">Identifiant du principal de sécurité.</param>
    /// <returns>Résultat de l'opération CRUD.</returns>
    public override async Task<CRUDResult> Create(TApiData data, ClaimsPrincipal? claimsPrincipal = null)
    {
        var userInfo = await _loginService.GetConnectedUserInfoByClaim(claimsPrincipal);
        
        // A null user info counts as not connected. The request is rejected before any entity is
        // built.
        if(!(userInfo?.IsConnected ?? false))
        {
            return CRUDResult.Error(new UnauthorizedAccessException($"User {claimsPrincipal} not connected"));
        }
        var validations = typeof(TApiData).GetCustomAttributes<ApiCreateAttribute>();
        TEntity newData = await data.GetEntity();
        // Rights are checked against the user's main agency by default. An agency-specific entity
        // overrides this with its own agency, so the check targets the agency the entity will
        // belong to.
        string agenceId = userInfo.AgencePrincipaleId!;
        if (newData is IAgencySpecificEntity agencySpecificEntity)
        {
            agenceId = agencySpecificEntity.IdAgence;
        }

        // Any single ApiCreate right granted by any one of the user's roles is enough. If TApiData
        // carries no ApiCreateAttribute, the loop never runs and creation is always refused with
        // an empty message.
        bool isAuthorized = false;
        string roleInfo = "";
        foreach (var right in validations.Select(a => a.GetCreateRight(agenceId)))
        {
            if (userInfo.Roles.Any(r => r.Role.Authorize(right)))
            {
                isAuthorized = true;
                break;
            }
            // One line is added per refused right. The message is only returned when no right
            // matched.
            roleInfo += $"User {claimsPrincipal} don't have {right.DisplayName} on {right.ResourceValueIdentity}\n";
        }

        if (!isAuthorized)
        {
            return CRUDResult.Error(new UnauthorizedAccessException(roleInfo));
        }

        // DAO failures are logged and returned as an error result, not rethrown.
        try
        {
            await _dao.AddAsync(newData);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, exception.Message);
            return CRUDResult.Error(exception);
        }

        return CRUDResult.Success();
    }
}
