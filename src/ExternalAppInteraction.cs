using System;
using System.Linq;
using System.Threading.Tasks;
using System.Dynamic;

using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Identity.Client;


namespace TorleVio
{
    public class ExternalAppInteraction
    {
        /// <summary>
        /// Acquire token via AAD. This method is called by WN main html upon invokechrome(). We use MSAL to implement the procedure.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<object> AcquireAzureToken(dynamic input)
        {
            // The dynamic casts throw at run time if a member is missing or has another type.
            IntPtr hwnd = (IntPtr)input.hwnd;
            string accessTokenCacheFilePath = (string)input.cacheFilePath;
            bool promptConsent = (bool)input.promptConsent;

            // Must precede GetAccountsAsync so the cache file is loaded and earlier accounts are
            // found.
            App.InitiateTokenCache(accessTokenCacheFilePath);

            string[] scopes = new string[] { "https://priletec.example/YOUR_API_APP_ID/.default" };

            AuthenticationResult authResult = null;
            IPublicClientApplication app = App.PublicClientApp;
            var accounts = await app.GetAccountsAsync();
            // Null when nothing is cached; the silent call then fails as UI-required and falls
            // through to the prompt.
            IAccount acc = accounts.FirstOrDefault();

            // When set, the silent attempt is skipped and the user is asked to consent again.
            if (promptConsent)
            {
                try
                {
                    authResult = await app.AcquireTokenInteractive(scopes)
                                        .WithAccount(acc)
                                        .WithParentActivityOrWindow(hwnd)
                                        .WithPrompt(Prompt.Consent)
                                        .ExecuteAsync();
                }
                catch (MsalException msalEx)
                {
                    // Only the MSAL error code is passed on; the message and inner exception are
                    // not.
                    throw new System.Exception(msalEx.ErrorCode);
                }
            }
            else
            {
                try // check if a token has been cached for the APP silently first
                {
                    authResult = await app.AcquireTokenSilent(scopes, acc)
                                            .ExecuteAsync();
                }
                catch (MsalUiRequiredException)
                {
                    try
                    {
                        authResult = await app.AcquireTokenInteractive(scopes)
                                            .WithAccount(acc)
                                            .WithParentActivityOrWindow(hwnd)
                                            .WithPrompt(Prompt.SelectAccount)
                                            .ExecuteAsync();
                    }
                    catch (MsalException msalEx)
                    {
                        // Exceptions thrown here leave the method; the Exception handler below
                        // does not catch them.
                        throw new System.Exception(msalEx.ErrorCode);
                    }
                }
                catch (Exception ex)
                {
                    // Other silent failures, including MsalExceptions that are not UI-required,
                    // keep only their message.
                    throw new System.Exception(ex.Message);
                }
            }

            if (authResult != null)
            {
                return new AuthResult(authResult);
            }
            return null;
        }


        /// <summary>
        /// This method signs out the session for a WN project, and clears the access token cache for that session
        /// As MSAL does not store any accesstoken in the local token cache file, the only way to "refresh" an access token is to remove all token cache in memory.
        /// </summary>
        /// <param name="input"></param>
        /// <returns>"OK" if sign-out is successful, error message otherwise</returns>
        public async Task<object> SignOut(dynamic input)
        {
            App.InitiateTokenCache((string)input.cacheFilePath);
            var accounts = await App.PublicClientApp.GetAccountsAsync();
            if (accounts.Any())
            {
                try
                {
                    // Only the first account is removed; any others stay in the cache.
                    await App.PublicClientApp.RemoveAsync(accounts.FirstOrDefault());
                    return "OK";
                }
                catch (MsalException ex)
                {
                    throw new System.Exception(ex.Message);
                }
            }
            // With no accounts, sign-out still reports success.
            return "OK";
        }
    }
}
