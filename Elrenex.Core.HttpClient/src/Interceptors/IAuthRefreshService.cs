using System.Net.Http;
using System.Threading.Tasks;

namespace Elrenex.Core.HttpClient.Interceptors;

/// <summary>
/// Service for refreshing authentication tokens used by the AuthHandler.
/// </summary>
public interface IAuthRefreshService
{
    /// <summary>
    /// Refreshes authentication tokens asynchronously.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation. The task result is the refreshed tokens.</returns>
    Task<Tokens> RefreshAsync();
}
