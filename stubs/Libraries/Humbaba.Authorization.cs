// Stand-in for the Humbaba.Authorization library: decides a right on a resource from the roles
// that the application gives for the principal, through IHumbabaRoleProvider.
using System.Security.Claims;

namespace Humbaba.Authorization.Services
{
    /// <summary>Hook of the application: the resources on which the principal's roles grant a right.</summary>
    public interface IHumbabaRoleProvider
    {
        Task<IEnumerable<string>> GetAuthorizedResources(Type right, ClaimsPrincipal? claimsPrincipal);
    }

    public record HumbabaAuthorizationResult(bool Succeeded);

    public interface IHumbabaAuthorizationService
    {
        Task<IEnumerable<string>> GetAuthorizedResources<TRight>(ClaimsPrincipal? claimsPrincipal) where TRight : class;
        Task<HumbabaAuthorizationResult> AuthorizeAsync<TRight>(string resource, ClaimsPrincipal? claimsPrincipal) where TRight : class;
    }

    public class HumbabaAuthorizationService(IHumbabaRoleProvider roleProvider) : IHumbabaAuthorizationService
    {
        public Task<IEnumerable<string>> GetAuthorizedResources<TRight>(ClaimsPrincipal? claimsPrincipal) where TRight : class =>
            roleProvider.GetAuthorizedResources(typeof(TRight), claimsPrincipal);

        public async Task<HumbabaAuthorizationResult> AuthorizeAsync<TRight>(string resource, ClaimsPrincipal? claimsPrincipal) where TRight : class =>
            new((await GetAuthorizedResources<TRight>(claimsPrincipal)).Contains(resource));
    }
}
