using System.Security.Cryptography;
using System.Text;

namespace Elrenex.Core.Download;

public static class Utils
{
    /// <summary>
    /// Lower-case hex SHA-256 of the UTF-8 text.
    /// </summary>
    public static string GenerateSHA256Hash(string text)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }

    /// <summary>
    /// The last segment of the URL's path, without its query.
    /// </summary>
    public static string GetFileNameFromUrl(string url)
    {
        return Path.GetFileName(new Uri(url).AbsolutePath);
    }
}
