using Microsoft.Extensions.Logging;
using Elrenex.Core.HttpClient.Interceptors;
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Threading.Tasks;

namespace Elrenex.Core.HttpClient.AuthStorages;

/// <summary>
/// Secure local storage implementation for authentication tokens with AES 256 encryption
/// </summary>
public class SecureLocalStorageAuthStorage : LocalStorageAuthStorage
{
    private readonly byte[] _encryptionKey;
    private readonly ILogger<SecureLocalStorageAuthStorage> _logger;
    private readonly object _lockObject = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="SecureLocalStorageAuthStorage"/> class.
    /// </summary>
    /// <param name="encryptionKey">The encryption key as byte array (must be 32 bytes for AES 256)</param>
    /// <param name="storagePath">The directory path where encrypted token files will be stored</param>
    /// <param name="accessTokenFileName">The filename for the encrypted access token file</param>
    /// <param name="refreshTokenFileName">The filename for the encrypted refresh token file</param>
    /// <param name="logger">Optional logger instance</param>
    public SecureLocalStorageAuthStorage(
        byte[] encryptionKey, 
        string storagePath, 
        string accessTokenFileName = "secure_auth_token.enc",
        string refreshTokenFileName = "secure_refresh_token.enc",
        ILogger<SecureLocalStorageAuthStorage>? logger = null) 
        : base(storagePath, accessTokenFileName, refreshTokenFileName, null)
    {
        // AesGcm takes a 16, 24 or 32-byte key; this check pins the key to 32 bytes so that
        // AES-256 is always used.
        if (encryptionKey == null || encryptionKey.Length != 32)
        {
            throw new ArgumentException("Encryption key must be exactly 32 bytes for AES 256", nameof(encryptionKey));
        }

        // The array is kept by reference, so the caller's array is the live key.
        _encryptionKey = encryptionKey;
        // Without a logger, an instance built from a fresh LoggerFactory with no providers is
        // used, so nothing is written out.
        _logger = logger ?? new Logger<SecureLocalStorageAuthStorage>(new LoggerFactory());
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SecureLocalStorageAuthStorage"/> class with string key.
    /// </summary>
    /// <param name="encryptionKey">The encryption key as string (hashed with SHA256 into a 32-byte array)</param>
    /// <param name="storagePath">The directory path where encrypted token files will be stored</param>
    /// <param name="accessTokenFileName">The filename for the encrypted access token file</param>
    /// <param name="refreshTokenFileName">The filename for the encrypted refresh token file</param>
    /// <param name="logger">Optional logger instance</param>
    public SecureLocalStorageAuthStorage(
        string encryptionKey, 
        string storagePath, 
        string accessTokenFileName = "auth_token.enc",
        string refreshTokenFileName = "refresh_token.enc",
        ILogger<SecureLocalStorageAuthStorage>? logger = null)
        : this(ConvertStringToKey(encryptionKey), storagePath, accessTokenFileName, refreshTokenFileName, logger)
    {
    }

    /// <summary>
    /// Retrieves and decrypts the access token from encrypted local storage file
    /// </summary>
    /// <returns>The decrypted access token or null if no token stored</returns>
    public override Task<string?> GetAccessTokenAsync()
    {
        // One lock per instance serializes file access within this object only; other instances or
        // processes that use the same files are not coordinated.
        lock (_lockObject)
        {
            try
            {
                if (!File.Exists(GetTokenFilePath()))
                {
                    return Task.FromResult<string?>(null);
                }

                var encryptedData = File.ReadAllBytes(GetTokenFilePath());
                if (encryptedData.Length == 0)
                {
                    return Task.FromResult<string?>(null);
                }

                var decryptedToken = Decrypt(encryptedData);
                // A file that decrypts to an empty string counts the same as a missing token.
                return Task.FromResult<string?>(string.IsNullOrEmpty(decryptedToken) ? null : decryptedToken);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to read encrypted access token from file: {FilePath}", GetTokenFilePath());
                return Task.FromResult<string?>(null);
            }
        }
    }

    /// <summary>
    /// Encrypts and stores the access token in encrypted local storage file
    /// </summary>
    /// <param name="token">The access token to encrypt and store</param>
    /// <returns>Task</returns>
    public override Task StoreAccessTokenAsync(string? token)
    {
        lock (_lockObject)
        {
            try
            {
                // Null or empty means remove; the file is deleted instead of being written with an
                // empty token.
                if (string.IsNullOrEmpty(token))
                {
                    if (File.Exists(GetTokenFilePath()))
                    {
                        File.Delete(GetTokenFilePath());
                    }
                }
                else
                {
                    var encryptedData = Encrypt(token);
                    File.WriteAllBytes(GetTokenFilePath(), encryptedData);
                }

                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to store encrypted access token to file: {FilePath}", GetTokenFilePath());
                return Task.CompletedTask;
            }
        }
    }

    /// <summary>
    /// Retrieves and decrypts the refresh token from encrypted local storage file
    /// </summary>
    /// <returns>The decrypted refresh token or null if no refresh token stored</returns>
    public override Task<string?> GetRefreshTokenAsync()
    {
        lock (_lockObject)
        {
            try
            {
                if (!File.Exists(GetRefreshTokenFilePath()))
                {
                    return Task.FromResult<string?>(null);
                }

                var encryptedData = File.ReadAllBytes(GetRefreshTokenFilePath());
                if (encryptedData.Length == 0)
                {
                    return Task.FromResult<string?>(null);
                }

                var decryptedToken = Decrypt(encryptedData);
                return Task.FromResult<string?>(string.IsNullOrEmpty(decryptedToken) ? null : decryptedToken);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to read encrypted refresh token from file: {FilePath}", GetRefreshTokenFilePath());
                return Task.FromResult<string?>(null);
            }
        }
    }

    /// <summary>
    /// Encrypts and stores the refresh token in encrypted local storage file
    /// </summary>
    /// <param name="refreshToken">The refresh token to encrypt and store</param>
    /// <returns>Task</returns>
    public override Task StoreRefreshTokenAsync(string? refreshToken)
    {
        lock (_lockObject)
        {
            try
            {
                if (string.IsNullOrEmpty(refreshToken))
                {
                    if (File.Exists(GetRefreshTokenFilePath()))
                    {
                        File.Delete(GetRefreshTokenFilePath());
                    }
                }
                else
                {
                    var encryptedData = Encrypt(refreshToken);
                    File.WriteAllBytes(GetRefreshTokenFilePath(), encryptedData);
                }

                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to store encrypted refresh token to file: {FilePath}", GetRefreshTokenFilePath());
                return Task.CompletedTask;
            }
        }
    }

    /// <summary>
    /// Encrypts and stores both access and refresh tokens to dedicated encrypted files
    /// </summary>
    /// <param name="tokens">The tokens containing both access and refresh tokens</param>
    /// <returns>Task</returns>
    public override Task StoreTokensAsync(Tokens tokens)
    {
        lock (_lockObject)
        {
            // The two files are written one after the other without rollback, so a failure on the
            // refresh token can leave a new access token paired with an old refresh token.
            try
            {
                // Store access token
                if (!string.IsNullOrEmpty(tokens.AccessToken))
                {
                    var encryptedAccessData = Encrypt(tokens.AccessToken);
                    File.WriteAllBytes(GetTokenFilePath(), encryptedAccessData);
                }
                else if (File.Exists(GetTokenFilePath()))
                {
                    File.Delete(GetTokenFilePath());
                }

                // Store refresh token
                if (!string.IsNullOrEmpty(tokens.RefreshToken))
                {
                    var encryptedRefreshData = Encrypt(tokens.RefreshToken);
                    File.WriteAllBytes(GetRefreshTokenFilePath(), encryptedRefreshData);
                }
                else if (File.Exists(GetRefreshTokenFilePath()))
                {
                    File.Delete(GetRefreshTokenFilePath());
                }

                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to store encrypted tokens to files: AccessToken={AccessTokenPath}, RefreshToken={RefreshTokenPath}", 
                    GetTokenFilePath(), GetRefreshTokenFilePath());
                return Task.CompletedTask;
            }
        }
    }

    /// <summary>
    /// Encrypts plaintext using AES 256-GCM
    /// </summary>
    /// <param name="plaintext">The plaintext to encrypt</param>
    /// <returns>The encrypted data including nonce and authentication tag</returns>
    protected virtual byte[] Encrypt(string plaintext)
    {
        // Stored layout is nonce (12 bytes) + ciphertext + tag (16 bytes); GCM ciphertext is the
        // same length as the plaintext, so a 20-byte token becomes 12 + 20 + 16 = 48 bytes on
        // disk.
        try
        {
            var plaintextBytes = Encoding.UTF8.GetBytes(plaintext);
            
            using var aesGcm = new AesGcm(_encryptionKey);
            
            // Generate random nonce (12 bytes for GCM)
            var nonce = new byte[12];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(nonce);
            }

            var ciphertext = new byte[plaintextBytes.Length];
            var tag = new byte[16]; // GCM tag is 16 bytes
            
            // The tag authenticates the ciphertext, so Decrypt fails on any changed byte or wrong
            // key instead of returning garbage text.
            aesGcm.Encrypt(nonce, plaintextBytes, ciphertext, tag);

            // Combine nonce + ciphertext + tag
            var result = new byte[nonce.Length + ciphertext.Length + tag.Length];
            Array.Copy(nonce, 0, result, 0, nonce.Length);
            Array.Copy(ciphertext, 0, result, nonce.Length, ciphertext.Length);
            Array.Copy(tag, 0, result, nonce.Length + ciphertext.Length, tag.Length);

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to encrypt data");
            // Rethrows after logging so callers see the failure; the store methods catch it, so a
            // failed encryption leaves the old file in place.
            throw;
        }
    }

    /// <summary>
    /// Decrypts ciphertext using AES 256-GCM
    /// </summary>
    /// <param name="encryptedData">The encrypted data</param>
    /// <returns>The decrypted plaintext</returns>
    protected virtual string Decrypt(byte[] encryptedData)
    {
        try
        {
            // Anything under 28 bytes cannot hold both nonce and tag; exactly 28 bytes decrypts to
            // an empty string, which the readers turn into null.
            if (encryptedData.Length < 12 + 16) // nonce + tag
            {
                throw new ArgumentException("Encrypted data is too short");
            }

            using var aesGcm = new AesGcm(_encryptionKey);

            // Extract components
            var nonce = new byte[12];
            var tag = new byte[16];
            // The slicing offsets must match Encrypt's layout exactly: nonce from 0 to 11,
            // ciphertext from 12, tag in the last 16 bytes.
            var ciphertext = new byte[encryptedData.Length - nonce.Length - tag.Length];

            Array.Copy(encryptedData, 0, nonce, 0, nonce.Length);
            Array.Copy(encryptedData, nonce.Length, ciphertext, 0, ciphertext.Length);
            Array.Copy(encryptedData, nonce.Length + ciphertext.Length, tag, 0, tag.Length);

            var plaintext = new byte[ciphertext.Length];
            // Throws if the tag does not verify, for example after the key changes; the readers
            // catch this and return null, so a key change reads as "no token stored".
            aesGcm.Decrypt(nonce, ciphertext, tag, plaintext);

            return Encoding.UTF8.GetString(plaintext);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to decrypt data");
            throw;
        }
    }

    /// <summary>
    /// Converts a string key to a 32-byte array using SHA256
    /// </summary>
    /// <param name="keyString">The key string</param>
    /// <returns>32-byte key array</returns>
    private static byte[] ConvertStringToKey(string keyString)
    {
        // Runs inside the constructor chain, so a null or empty string throws here, before the
        // length check.
        if (string.IsNullOrEmpty(keyString))
        {
            throw new ArgumentException("Key string cannot be null or empty");
        }

        // SHA-256 always gives 32 bytes, so any non-empty string passes the key-length check in
        // the byte[] constructor; the same string always gives the same key.
        using var sha256 = SHA256.Create();
        var keyBytes = Encoding.UTF8.GetBytes(keyString);
        return sha256.ComputeHash(keyBytes);
    }

    /// <summary>
    /// Gets the encryption key as base64 string
    /// </summary>
    /// <returns>Base64 encoded key</returns>
    public string GetEncryptionKeyBase64()
    {
        // Returns the raw key material, so the result must be handled as carefully as the key
        // itself.
        return Convert.ToBase64String(_encryptionKey);
    }
}
