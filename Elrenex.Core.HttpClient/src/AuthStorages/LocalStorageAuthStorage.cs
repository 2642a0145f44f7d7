using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Elrenex.Core.HttpClient.AuthStorages;

/// <summary>
/// Local storage implementation for authentication tokens, kept as plain text in two files under
/// one storage folder
/// </summary>
public class LocalStorageAuthStorage : IAuthStorage
{
    private readonly string _accessTokenFilePath;
    private readonly string _refreshTokenFilePath;
    private readonly ILogger<LocalStorageAuthStorage> _logger;
    private readonly object _lockObject = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="LocalStorageAuthStorage"/> class.
    /// </summary>
    /// <param name="storagePath">The directory path where token files will be stored; it is created if missing</param>
    /// <param name="accessTokenFileName">The filename for the access token file</param>
    /// <param name="refreshTokenFileName">The filename for the refresh token file</param>
    /// <param name="logger">Optional logger instance</param>
    public LocalStorageAuthStorage(
        string storagePath,
        string accessTokenFileName = "auth_token.txt",
        string refreshTokenFileName = "refresh_token.txt",
        ILogger<LocalStorageAuthStorage>? logger = null)
    {
        Directory.CreateDirectory(storagePath);
        _accessTokenFilePath = Path.Combine(storagePath, accessTokenFileName);
        _refreshTokenFilePath = Path.Combine(storagePath, refreshTokenFileName);
        _logger = logger ?? new Logger<LocalStorageAuthStorage>(new LoggerFactory());
    }

    /// <summary>
    /// Gets the path of the access token file
    /// </summary>
    protected string GetTokenFilePath() => _accessTokenFilePath;

    /// <summary>
    /// Gets the path of the refresh token file
    /// </summary>
    protected string GetRefreshTokenFilePath() => _refreshTokenFilePath;

    public virtual Task<string?> GetAccessTokenAsync() => Task.FromResult(ReadToken(_accessTokenFilePath));

    public virtual Task StoreAccessTokenAsync(string? token)
    {
        WriteToken(_accessTokenFilePath, token);
        return Task.CompletedTask;
    }

    public virtual Task<string?> GetRefreshTokenAsync() => Task.FromResult(ReadToken(_refreshTokenFilePath));

    public virtual Task StoreRefreshTokenAsync(string? refreshToken)
    {
        WriteToken(_refreshTokenFilePath, refreshToken);
        return Task.CompletedTask;
    }

    public virtual Task StoreTokensAsync(Tokens tokens)
    {
        lock (_lockObject)
        {
            WriteToken(_accessTokenFilePath, tokens.AccessToken);
            WriteToken(_refreshTokenFilePath, tokens.RefreshToken);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Deletes the access token file, whatever its content
    /// </summary>
    public Task ClearTokenAsync()
    {
        WriteToken(_accessTokenFilePath, null);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Deletes the refresh token file, whatever its content
    /// </summary>
    public Task ClearRefreshTokenAsync()
    {
        WriteToken(_refreshTokenFilePath, null);
        return Task.CompletedTask;
    }

    /// <summary>
    /// True when the refresh token reads back, through the overridable reader, as a token
    /// </summary>
    public async Task<bool> HasRefreshTokenAsync() => await GetRefreshTokenAsync() != null;

    private string? ReadToken(string filePath)
    {
        lock (_lockObject)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    return null;
                }

                // A file that holds an empty string counts the same as a missing token.
                var token = File.ReadAllText(filePath);
                return string.IsNullOrEmpty(token) ? null : token;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to read token from file: {FilePath}", filePath);
                return null;
            }
        }
    }

    private void WriteToken(string filePath, string? token)
    {
        lock (_lockObject)
        {
            try
            {
                // Null or empty means remove; the file is deleted instead of being written with an
                // empty token.
                if (string.IsNullOrEmpty(token))
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                else
                {
                    File.WriteAllText(filePath, token);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to store token to file: {FilePath}", filePath);
            }
        }
    }
}
