/*
 * Runs the same token contract against plain and encrypted file storage. Storing, reading, partial
 * and full clearing all round-trip, and a fresh instance on the same folder sees what another
 * wrote. Clearing, or storing an empty access token, leaves no files. The plain store keeps the
 * raw text in auth_token.txt. The secure store's refresh_token.enc does not contain the token, and
 * it reads back as null under a different key or after a single bit is changed. Bad keys are
 * rejected when the store is built.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Elrenex.Core.HttpClient;
using Elrenex.Core.HttpClient.AuthStorages;
using Xunit;

namespace Tests;

public sealed class AuthStorageTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("auth-tests").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// Each theory case builds its storage through Create, so both kinds must pass identical steps.
    /// </summary>
    public static TheoryData<string> Kinds => new() { "plain", "secure" };

    private IAuthStorage Create(string kind) =>
        kind == "plain" ? new LocalStorageAuthStorage(_dir) : new SecureLocalStorageAuthStorage("key", _dir);

    [Theory]
    [MemberData(nameof(Kinds))]
    public async Task TokensRoundTripAndClear(string kind)
    {
        var storage = Create(kind);
        await storage.StoreTokensAsync(new Tokens { AccessToken = "a1", RefreshToken = "r1" });
        Assert.Equal("a1", await storage.GetAccessTokenAsync());
        // A new instance reads the refresh token, so tokens must persist in the folder and not
        // only in memory.
        Assert.Equal("r1", await Create(kind).GetRefreshTokenAsync());
        Assert.True(await storage.HasRefreshTokenAsync());

        await storage.ClearRefreshTokenAsync();
        Assert.False(await storage.HasRefreshTokenAsync());
        // Clearing the refresh token leaves the access token in place.
        Assert.Equal("a1", await storage.GetAccessTokenAsync());
        await storage.ClearTokenAsync();
        Assert.Null(await storage.GetAccessTokenAsync());
        Assert.Empty(Directory.GetFiles(_dir));

        await storage.StoreAccessTokenAsync("a2");
        await storage.StoreAccessTokenAsync("");
        // Storing an empty access token after "a2" removes the file instead of writing an empty
        // one.
        Assert.Empty(Directory.GetFiles(_dir));
    }

    [Fact]
    public async Task PlainStorageKeepsTheTextAndSecureStorageDoesNot()
    {
        await new LocalStorageAuthStorage(_dir).StoreAccessTokenAsync("visible-token");
        Assert.Equal("visible-token", File.ReadAllText(Path.Combine(_dir, "auth_token.txt")));

        var secure = new SecureLocalStorageAuthStorage("key", _dir);
        await secure.StoreRefreshTokenAsync("hidden-token");
        var file = Path.Combine(_dir, "refresh_token.enc");
        Assert.DoesNotContain("hidden-token", File.ReadAllText(file));

        var otherKey = new SecureLocalStorageAuthStorage("other key", _dir);
        Assert.Null(await otherKey.GetRefreshTokenAsync());
        Assert.False(await otherKey.HasRefreshTokenAsync());

        var bytes = File.ReadAllBytes(file);
        // Flipping one bit of the stored file must make the secure read give null instead of
        // throwing.
        bytes[14] ^= 1;
        File.WriteAllBytes(file, bytes);
        Assert.Null(await secure.GetRefreshTokenAsync());
    }

    [Fact]
    public void KeysMustBe32BytesOrANonEmptyString()
    {
        // A 16-byte key is rejected.
        Assert.Throws<ArgumentException>(() => new SecureLocalStorageAuthStorage(new byte[16], _dir));
        Assert.Throws<ArgumentException>(() => new SecureLocalStorageAuthStorage("", _dir));
    }
}
