/*
 * Holds an access token and a refresh token as settable string properties.
 */
namespace Elrenex.Core.HttpClient {
	public class Tokens {
		public string AccessToken { get; set; }
		public string RefreshToken { get; set; }
	}
}
