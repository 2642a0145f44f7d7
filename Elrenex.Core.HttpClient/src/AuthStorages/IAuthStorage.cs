using Elrenex.Core.HttpClient.Interceptors;
using System.Threading.Tasks;

namespace Elrenex.Core.HttpClient.AuthStorages;

/// <summary>
/// Interface for authentication storage implementations
/// Allows different storage backends while maintaining the same interface
/// All implementations must be thread-safe
/// </summary>
public interface IAuthStorage
{
    /// <summary>
    /// Retrieves the access token from storage
    /// </summary>
    /// <returns>The access token or null if not stored</returns>
    Task<string?> GetAccessTokenAsync();

    /// <summary>
    /// Stores the access token in storage
    /// </summary>
    /// <param name="token">The access token to store, or null to remove</param>
    /// <returns>Task</returns>
    Task StoreAccessTokenAsync(string? token);

    /// <summary>
    /// Retrieves the refresh token from storage
    /// </summary>
    /// <returns>The refresh token or null if not stored</returns>
    Task<string?> GetRefreshTokenAsync();

    /// <summary>
    /// Stores the refresh token in storage
    /// </summary>
    /// <param name="refreshToken">The refresh token to store, or null to remove</param>
    /// <returns>Task</returns>
    Task StoreRefreshTokenAsync(string? refreshToken);

    /// <summary>
    /// Stores both access and refresh tokens
    /// </summary>
    /// <param name="tokens">The tokens to store</param>
    /// <returns>Task</returns>
    Task StoreTokensAsync(Tokens tokens);

    /// <summary>
    /// Clears the access token from storage
    /// </summary>
    /// <returns>Task</returns>
    Task ClearTokenAsync();

    /// <summary>
    /// Clears the refresh token from storage
    /// </summary>
    /// <returns>Task</returns>
    Task ClearRefreshTokenAsync();

    /// <summary>
    /// Checks if a refresh token is available in storage
    /// </summary>
    /// <returns>True if refresh token exists, false otherwise</returns>
    Task<bool> HasRefreshTokenAsync();
}
