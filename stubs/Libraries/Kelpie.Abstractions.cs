// Stand-in for the Kelpie.Abstractions library: the read contracts of a Kelpie data source.
using System.Security.Claims;

namespace Kelpie.Abstractions.Interfaces
{
    public interface IKelpieRead<T>
    {
        Task<T> Read(string id, ClaimsPrincipal claimsPrincipal, CancellationToken cancellationToken);
    }

    public interface IKelpieRead<T, TFilter>
    {
        Task<Models.PaginationContainer<T>> Read(TFilter filter, ClaimsPrincipal claimsPrincipal, CancellationToken cancellationToken);
    }
}

namespace Kelpie.Abstractions.Models
{
    public class PaginationContainer<T>
    {
        public IEnumerable<T> Datas { get; set; } = [];
        public int Total { get; set; }
    }
}

namespace Kelpie.Abstractions.Exceptions
{
    public class UnauthorizedKelpieException(string message) : Exception(message);
}
