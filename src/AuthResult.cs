using Microsoft.Identity.Client;

namespace TorleVio
{
    /// <summary>
    /// Simple structure to store authenticated user's username and accessToken
    /// </summary>
    public struct AuthResult
    {
        /// <summary>
        /// Keeps only the username and token; Account must be non-null or this throws.
        /// </summary>
        public AuthResult(AuthenticationResult authResult)
        {
            username = authResult.Account.Username;
            accessToken = authResult.AccessToken;
        }

        public string username; // The email-address the person used in login prompt
        public string accessToken; // azure access token

        public override string ToString()
        {
            return "username: " + username + "; accessToken: " + accessToken;
        }
    }
}
