using System.Net.Http;
using System.Threading.Tasks;

namespace Elrenex.Core.HttpClient.Interceptors;

/// <summary>
/// Configuration interface for the AuthExchangeHandler.
/// </summary>
public interface IAuthExchangeDelegatingHandlerConfiguration
{
    /// <summary>
    /// Asynchronously modifies the request to add authentication information.
    /// </summary>
    /// <param name="request">The HTTP request message to modify.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    Task AddAuthToRequestAsync(HttpRequestMessage request);

    /// <summary>
    /// Asynchronously checks if the request will result in an authentication error
    /// (i.e., if a token refresh is needed *before sending*).
    /// </summary>
    /// <param name="request">The HTTP request message to check.</param>
    /// <returns>A task that represents the asynchronous operation. The task result is true if an auth error is anticipated, false otherwise.</returns>
    Task<bool> WillAuthErrorAsync(HttpRequestMessage request);

    /// <summary>
    /// Asynchronously checks if the response indicates an authentication error
    /// (e.g., HTTP 401 Unauthorized).
    /// </summary>
    /// <param name="response">The HTTP response message to check.</param>
    /// <returns>A task that represents the asynchronous operation. The task result is true if an auth error occurred, false otherwise.</returns>
    Task<bool> DidAuthErrorAsync(HttpResponseMessage response);

    /// <summary>
    /// Asynchronously refreshes the authentication information.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation. The task result is the refreshed tokens, or null if refresh failed.</returns>
    Task<Tokens?> RefreshAuthAsync();

    /// <summary>
    /// Gets the maximum number of retries for authentication.
    /// </summary>
    /// <returns>The maximum number of retries.</returns>
    int GetMaxRetries();

    /// <summary>
    /// Gets the delay between retries.
    /// </summary>
    /// <returns>The retry delay, or null to use no delay.</returns>
    System.TimeSpan? GetRetryDelay();

    /// <summary>
    /// Gets whether the request should be automatically retried after refreshing authentication.
    /// </summary>
    /// <returns>True if the request should be retried automatically, false otherwise.</returns>
    bool GetAutoRetryAfterAuth();
}
