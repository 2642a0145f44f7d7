using System.Collections.Generic;

namespace Elrenex.Core.HttpClient.Interceptors;

/// <summary>
/// Interface for GraphQL errors
/// </summary>
public interface IGraphQLError
{
    /// <summary>
    /// Gets the error message
    /// </summary>
    string Message { get; }

    /// <summary>
    /// Gets the error code
    /// </summary>
    string? Code { get; }

    /// <summary>
    /// Gets the path to the error
    /// </summary>
    IReadOnlyList<object?>? Path { get; }
}
