#nullable enable
using System;
using System.IO;

namespace Elrenex.Core.Download
{
    /// <summary>
    /// Represents a destination for downloaded files
    /// </summary>
    public class DownloadDestination
    {
        /// <summary>
        /// Gets or sets the target directory path
        /// </summary>
        public string Path { get; set; } = null!;

        /// <summary>
        /// Gets or sets the file name (if not using auto naming)
        /// </summary>
        public string FileName { get; set; } = string.Empty;

        /// <summary>
        /// Gets whether the destination uses auto naming
        /// </summary>
        public bool IsAutoNaming { get; private set; }

        /// <summary>
        /// Gets the naming provider function (for auto naming)
        /// </summary>
        public Func<string, string>? NameProvider { get; private set; }

        /// <summary>
        /// Default naming provider using URL-based hash and file extension
        /// </summary>
        private static Func<string, string> DefaultNameProvider
        {
            // Each read builds a new delegate, so instances never share one delegate object.
            get
            {
                return (string url) =>
                {
                    // The hash alone fixes the file name, so the same URL always maps to the same
                    // file and repeated downloads reuse it.
                    var hash = Utils.GenerateSHA256Hash(url);
                    var fileExtension = GetFileExtensionFromUrl(url);
                    // For example, a URL ending in "/archive.zip" gives the hex hash followed by
                    // ".zip"; without a usable extension the name is the hash alone.
                    return hash + fileExtension;
                };
            }
        }

        /// <summary>
        /// A private constructor means every instance comes from a factory that sets IsAutoNaming
        /// and the matching fields together.
        /// </summary>
        private DownloadDestination() { }

        /// <summary>
        /// Creates a destination with auto naming
        /// </summary>
        /// <param name="path">Target directory path</param>
        /// <returns>A new DownloadDestination instance</returns>
        public static DownloadDestination AutoNaming(string path)
        {
            return new DownloadDestination
            {
                IsAutoNaming = true,
                Path = path,
                NameProvider = DefaultNameProvider
            };
        }

        /// <summary>
        /// Creates a destination with custom auto naming
        /// </summary>
        /// <param name="path">Target directory path</param>
        /// <param name="nameProvider">Function to generate file name</param>
        /// <returns>A new DownloadDestination instance</returns>
        public static DownloadDestination AutoNaming(string path, Func<object, string> nameProvider)
        {
            if (nameProvider == null)
            {
                throw new ArgumentNullException(nameof(nameProvider));
            }
            // Func<object, string> is accepted where Func<string, string> is stored because
            // delegate parameters are contravariant, so any provider taking object also takes the
            // URL string.
            return new DownloadDestination
            {
                IsAutoNaming = true,
                Path = path,
                NameProvider = nameProvider
            };
        }

        /// <summary>
        /// Creates a named destination with specific file path and name
        /// </summary>
        /// <param name="path">Target directory path</param>
        /// <param name="fileName">Target file name</param>
        /// <returns>A new DownloadDestination instance</returns>
        public static DownloadDestination Named(string path, string fileName)
        {
            return new DownloadDestination
            {
                IsAutoNaming = false,
                Path = path,
                FileName = fileName
            };
        }

        /// <summary>
        /// Creates a named destination with full file path
        /// </summary>
        /// <param name="filePath">Target file path</param>
        /// <returns>A new DownloadDestination instance</returns>
        public static DownloadDestination Named(string filePath)
        {
            // A bare name such as "report.pdf" yields an empty directory, and a root path yields
            // null; either way ResolveFilePath later rejects the empty Path.
            return new DownloadDestination
            {
                IsAutoNaming = false,
                Path = System.IO.Path.GetDirectoryName(filePath)!,
                FileName = System.IO.Path.GetFileName(filePath)
            };
        }

        /// <summary>
        /// Resolves the complete file path for the destination
        /// </summary>
        /// <param name="sourceUrl">Source URL for naming (optional for non-auto-naming destinations)</param>
        /// <returns>The complete file path</returns>
        public string ResolveFilePath(string? sourceUrl = null)
        {
            // Path is checked first, so it is rejected in both modes before any naming is
            // attempted.
            if (string.IsNullOrEmpty(Path))
            {
                throw new InvalidOperationException("Path cannot be null or empty");
            }

            if (IsAutoNaming)
            {
                // This falls back to the default when NameProvider is unset, so an auto-naming
                // destination always has a provider to call.
                var nameProvider = NameProvider ?? DefaultNameProvider;
                // The null-forgiving operator performs no check, so a null sourceUrl reaches the
                // provider unchanged and each provider decides how to handle it.
                var fileName = nameProvider(sourceUrl!);
                
                // The provider's result is checked here because Path.Combine would otherwise
                // return the bare directory and the download would target a folder rather than a
                // file.
                if (string.IsNullOrEmpty(fileName))
                {
                    throw new InvalidOperationException("Name provider returned null or empty file name");
                }
                
                return System.IO.Path.Combine(Path, fileName);
            }
            else
            {
                // In named mode only FileName is used, and sourceUrl is ignored.
                if (string.IsNullOrEmpty(FileName))
                {
                    throw new InvalidOperationException("FileName cannot be null or empty when auto-naming is disabled");
                }
                
                return System.IO.Path.Combine(Path, FileName);
            }
        }

        /// <summary>
        /// Gets the file extension from source URL
        /// </summary>
        /// <param name="sourceUrl">Source URL</param>
        /// <returns>File extension or empty string</returns>
        private string GetFileExtension(string? sourceUrl)
        {
            try
            {
                return System.IO.Path.GetExtension(Utils.GetFileNameFromUrl(sourceUrl!));
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the file extension from source URL (static version for default name provider)
        /// </summary>
        /// <param name="sourceUrl">Source URL</param>
        /// <returns>File extension or empty string</returns>
        private static string GetFileExtensionFromUrl(string? sourceUrl)
        {
            // Any failure while parsing the URL is treated as having no extension, so naming never
            // fails because of the extension.
            try
            {
                return System.IO.Path.GetExtension(Utils.GetFileNameFromUrl(sourceUrl!));
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
