/*
 * Puts the same store, read and clear sequence through LocalStorageAuthStorage and
 * SecureLocalStorageAuthStorage, both given one temporary folder. It then inspects the secure
 * store's file on disk: whether the token's text appears in it, and what a second instance built
 * with a different key reads back. Last it checks whether the file remains after an empty token is
 * stored. The folder is removed in finally even when a step throws.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Elrenex.Core.HttpClient;
using Elrenex.Core.HttpClient.AuthStorages;

namespace Examples;

public static class AuthExample
{
    public static async Task Run()
    {
        var folder = Directory.CreateTempSubdirectory("auth-example").FullName;
        try
        {
            await Show("LocalStorageAuthStorage", new LocalStorageAuthStorage(folder));
            var secure = new SecureLocalStorageAuthStorage("example key", folder);
            await Show("SecureLocalStorageAuthStorage", secure);

            await secure.StoreAccessTokenAsync("secret-access-token");
            var file = Path.Combine(folder, "auth_token.enc");
            var onDisk = File.ReadAllBytes(file);
            // Decoding the file as UTF-8 and searching for the token shows whether the token sits
            // in the file as plain text.
            Console.WriteLine($"Encrypted file is {onDisk.Length} bytes and holds the token's text: {Encoding.UTF8.GetString(onDisk).Contains("secret-access-token")}");
            // A second instance over the same folder, built from a different key string, reads the
            // same file; "(no token)" is printed when it gives null.
            var otherKey = new SecureLocalStorageAuthStorage("another key", folder);
            Console.WriteLine($"Read with another key: {await otherKey.GetAccessTokenAsync() ?? "(no token)"}");
            await secure.StoreAccessTokenAsync("");
            Console.WriteLine($"After storing an empty token the file exists: {File.Exists(file)}");
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }

    private static async Task Show(string name, IAuthStorage storage)
    {
        Console.WriteLine($"{name}:");
        await storage.StoreTokensAsync(new Tokens { AccessToken = "access-1", RefreshToken = "refresh-1" });
        Console.WriteLine($"  access: {await storage.GetAccessTokenAsync()}, refresh: {await storage.GetRefreshTokenAsync()}, has refresh: {await storage.HasRefreshTokenAsync()}");
        // Access and refresh tokens are cleared by separate calls, so both are made before the
        // check.
        await storage.ClearTokenAsync();
        await storage.ClearRefreshTokenAsync();
        Console.WriteLine($"  after clear - access: {await storage.GetAccessTokenAsync() ?? "(none)"}, has refresh: {await storage.HasRefreshTokenAsync()}");
    }
}
