/*
 * Thin service that answers contract-type queries. It passes the filter and the optional caller
 * principal to a generic IReadService, then copies the returned sequence into a List.
 */
using BlazorParameter.Commons.Interfaces;
using Dravotra.Communs.Abstractions.IServices;
using Dravotra.Communs.Models.Dto.TypeDeContrat;
using Dravotra.Utilisateurs.Models.Entities;
using System.Security.Claims;

namespace Dravotra.Communs.Back.Services
{
    public class TypeDeContratService : ITypeDeContratService
    {
        readonly IReadService<TypeContratReadData, TypeContrat, TypeContratFilter> _readService;
        public TypeDeContratService(IReadService<TypeContratReadData, TypeContrat, TypeContratFilter> communReadService)
        {
            _readService = communReadService;
        }

        public async Task<List<TypeContratReadData>> ReadTypeContrats(TypeContratFilter filter, ClaimsPrincipal? claimsPrincipal = null)
        {
            // ToList turns the awaited sequence into the concrete List that the
            // ITypeDeContratService signature returns.
            return (await _readService.Read(filter, claimsPrincipal)).ToList();
        }
    }
}
