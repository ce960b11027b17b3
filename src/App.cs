using System.Net;
using System.Security.Cryptography;

using Microsoft.Win32;
using Microsoft.Identity.Client;

namespace TorleVio
{
    /// <summary>
    /// This is a shared client application that other classes use. 
    /// </summary>
    public class App
    {
        // Below are the clientId (Application Id) and Tenant (Priletec Organization Identifier) of your app registration.
        private static string ClientId = "YOUR_CLIENT_ID";
        private static string Tenant = "organizations";
        // Less commonly, you might choose to use a different authentication service in national clouds, such as the following:
        // - https://login.microsoftonline.us/common/ (US Government)
        // - https://login.microsoftonline.de/common/ (Germany)
        // - https://login.partner.microsoftonline.cn/common/ (China)
        private static string Instance = "https://login.microsoftonline.com/";

        // This is default to false but will be set to true once app.InitiateTokenCache is called.
        private static bool TokenCacheIsInitiated = false;

        /// <summary>
        /// The MSAL Public client application.
        /// </summary>
        private static IPublicClientApplication _clientApp;
        /// <summary>
        /// Runs once, before PublicClientApp is first read, so TLS 1.2 is set before the client is
        /// built.
        /// </summary>
        static App()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            _clientApp = PublicClientApplicationBuilder.Create(ClientId)
                .WithAuthority($"{Instance}{Tenant}", true)
                .WithDefaultRedirectUri()
                .Build()
                ;
        }

        public static IPublicClientApplication PublicClientApp { get { return _clientApp; } }

        /// <summary>
        /// Only the first call sets the cache path; later calls with another path still use the
        /// first file.
        /// </summary>
        public static void InitiateTokenCache(string _cacheFilePath)
        {
            if (!TokenCacheIsInitiated)
            {
                TokenCacheIsInitiated = true;
                TokenCacheHelper.EnableSerialization(_clientApp.UserTokenCache, _cacheFilePath);
            }
        }
    }
}
