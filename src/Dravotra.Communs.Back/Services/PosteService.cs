/*
 * Passes a Poste filter and the optional caller identity to the generic read service, then copies
 * whatever that returns into a new list for the caller.
 */
using Dravotra.Communs.Abstractions.IServices;
using Dravotra.Communs.Models.Dto.Poste;
using BlazorParameter.Commons.Interfaces;
using System.Security.Claims;
using Dravotra.Utilisateurs.Models.Entities;

namespace Dravotra.Communs.Back.Services;

public class PosteService(IReadService<PosteReadData, Poste, PosteFilter> communReadService) : IPosteService
{
    public async Task<List<PosteReadData>> ReadPostes(PosteFilter filter,ClaimsPrincipal? claimsPrincipal = null)
    {
        return [.. await communReadService.Read(filter, claimsPrincipal)];
    }
}
